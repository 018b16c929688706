/*
 * Gathers machine and device state from the registry, WMI, files, network adapters and an engine
 * reached through DynamicInvoke, and returns it as strings. The State getter reads every other
 * public string property of a fresh instance by reflection and joins the non-empty ones as
 * name+value pairs split by |, then appends recent guide sessions. Methods that take a serial
 * number treat an empty one, or GetLocalPCSn's value, as this PC; otherwise they search registry
 * keys through GetValue. GetAlldiags collects tool names per device through Getdiags, and the XML
 * helpers pick recent failing test elements and format their attributes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Management;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;
using System.Reflection;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Globalization;
using ContactTechnicalSupport.Model;
namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// Every public property here returns string, and State depends on that. It reads all of them
    /// by reflection and casts each value to string. A public property of any other type makes that
    /// cast throw, and State then returns an empty string.
    /// </summary>
    public class PCStateData
    {
        /// <summary>
        /// Lazily filled by LoadProductInfo together with the two fields below. An empty string
        /// means "not loaded yet", so a lookup that finds nothing is simply retried on the next
        /// read.
        /// </summary>
        private string _serialNumber = "";
        /// <summary>
        /// Filled from the WMI SKUNumber of the computer system product, or from root\wmi SystemSKU
        /// when SKUNumber is empty.
        /// </summary>
        private string _productNumber = "";
        /// <summary>
        /// Filled only from the WMI Name of the computer system product; it has no registry source.
        /// </summary>
        private string _productName = "";

        #region System

        /// <summary>
        /// Win32 INI reader bound to the Unicode entry point. It copies at most nSize characters of
        /// the value into lpReturnString, or lpDefault when the key is absent. RcvrMedia uses it to
        /// read one flag from an INI file.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(
          string lpAppName,
          string lpKeyName,
          string lpDefault,
          StringBuilder lpReturnString,
          int nSize,
          string lpFilename);

        #endregion

        #region State

        public string State
        {
            get
            {
                try
                {
                    // A new instance is used, so the cached product fields of the calling instance
                    // are not reused. Each property getter runs its own registry, WMI or file
                    // lookups again.
                    PCStateData pcsd = new PCStateData();
                    // GetProperties with no binding flags returns only public instance properties.
                    // So the private Is64BitSystem and SessionNumber, and the static Wow6432Node
                    // field, never appear in the output.
                    PropertyInfo[] properties = pcsd.GetType().GetProperties();
                    StringBuilder sbState = new StringBuilder();
                    foreach (PropertyInfo info in properties)
                    {
                        // State is skipped because reading it here would call this getter again
                        // without end. The two guide properties are skipped because
                        // GetGuideSessions appends up to five sessions in a numbered form further
                        // down.
                        if (info.Name != "State" && info.Name != "dguidesession" && info.Name != "guidetitle")
                        {
                            // The cast throws InvalidCastException for any non-string value, which
                            // drops the whole result into the catch below. A null value passes
                            // through and is then skipped as empty.
                            string value = (string)info.GetValue(pcsd, null);// pc sd is based on property name, then get the value which is coresponding to property name.
                            // Properties whose value is empty are left out completely, name
                            // included. A reader of this string cannot tell an empty value from a
                            // property that does not exist.
                            if (!String.IsNullOrEmpty(value))// if not null or empty also is no use
                            {
                                if (info.Name != "UEFIDiagResult")
                                {
                                    // '+' separates name from value, so a value "a+b" is written
                                    // as "a#b" to keep the pair unambiguous. UEFIDiagResult is
                                    // exempt: it is written as its bare value, with no name prefix
                                    // and its '+' signs kept.
                                    value = value.Replace('+', '#');// to be avoided the puls signal is using for delimiters
                                }
                                // The '|' separator is added only before entries after the first,
                                // which is found by checking whether the builder already holds
                                // text.
                                if (!String.IsNullOrEmpty(sbState.ToString()))
                                {
                                    if (info.Name != "UEFIDiagResult")
                                    {
                                        sbState.Append("|" + info.Name + "+" + value);// formate stateid=value|
                                    }
                                    else
                                    {
                                        sbState.Append("|" + value);// formate stateid=value|
                                    }
                                }
                                else
                                {
                                    if (info.Name != "UEFIDiagResult")
                                    {
                                        sbState.Append(info.Name + "+" + value);//the first is not need the | as the delimiters
                                    }
                                    else
                                    {
                                        sbState.Append(value);//the first is not need the | as the delimiters
                                    }

                                }
                            }
                        }
                    }
                    // Guide sessions always come last. They are joined with the same '|' rule, so
                    // the string has no leading separator when no property produced a value.
                    string guidestate = GetGuideSessions();
                    if (!String.IsNullOrEmpty(guidestate))
                    {
                        if (!String.IsNullOrEmpty(sbState.ToString()))
                        {
                            sbState.Append("|" + guidestate);// formate stateid=value|
                        }
                        else
                        {
                            sbState.Append(guidestate);//the first is not need the | as the delimiters
                        }
                    }
                    return sbState.ToString();
                }
                catch (Exception ex)
                {
                    // Any exception, from a property getter or the cast, discards what was built
                    // so far, and the method falls through to return an empty string.
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData, Get State with error: " + ex.ToString());
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// For this PC the UUID comes from the shared properties through DynamicInvoke. For another
        /// device it is the "UUID" value found by GetValue's registry chain. Failures are logged,
        /// and the result is then an empty string.
        /// </summary>
        internal string GetUUID(string serialNumber)
        {
            string uuid = "";
            try
            {
                if (String.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
                {
                    uuid = DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SharedCommon", "UUID").ToString();
                }
                else
                {
                    uuid = GetValue("UUID", serialNumber);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Get UUID with error: " + ex.ToString());
                }
            }
            return uuid;
        }

        /// <summary>
        /// The sign-in check is only whether a Profile.json file exists under the user's local
        /// application data folder; the file is not read.
        /// </summary>
        internal bool IsUserLoggedIn()
        {
            bool result = false;
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\HP\HP Support Framework\Profile\Profile.json"))
            {
                result = true;
            }
            return result;
        }

        internal bool IsHPSAHasNickProfile()
        {
            bool isNickProfilePath = false;
            try
            {
                int majorVersion = 0;
                int minorVersion = 0;
                //"9.0.1.1"
                string hpsaVersion = FileVersionInfo.GetVersionInfo(DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "MainAppPath").ToString() + "HPSF.exe").FileVersion;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, The HPSA version is " + hpsaVersion);
                }
                // With fewer than two dot-separated parts, both numbers stay 0 and the check
                // fails. A part that is present but not numeric defaults to 8 or 5, which on its
                // own makes the check pass.
                string[] stringSplit = hpsaVersion.Split('.');
                if (stringSplit.Length >= 2)// default one is 8.5.x.x which support nickprofile
                {
                    if (Int32.TryParse(stringSplit[0], out majorVersion) == false)
                    {
                        majorVersion = 8;
                    }
                    if (Int32.TryParse(stringSplit[1], out minorVersion) == false)
                    {
                        minorVersion = 5;
                    }
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData, The Major version of HPSA is " + majorVersion + ", The Minor version of HPSA is " + minorVersion);
                    }
                }
                // The condition reads "newer major, or same major with a high enough minor". So
                // 10.0 passes while 8.4 does not.
                if (majorVersion > 8 || (majorVersion == 8 && minorVersion >= 5))
                {
                    isNickProfilePath = true;
                }
            }
            catch
            {

            }
            return isNickProfilePath;
        }

        /// <summary>
        /// Returns a comma list of distinct diagnostic tool names across this PC and registered
        /// devices, or an empty string when none are found. Tools for this PC are collected first.
        /// Then come per-user devices that have a NickName value, and then machine devices,
        /// filtered differently depending on sign-in state and version.
        /// </summary>
        internal string GetAlldiags()
        {
            StringBuilder sbtoolsname = new StringBuilder();
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In Get all diags, current: Local machine. Time: " + DateTime.Now.ToLongTimeString());
            }
            // When the user is signed in with a new enough version, local tools are listed only if
            // the machine Devices key itself has a NickProfile value. Otherwise local tools are
            // always listed.
            if (IsUserLoggedIn() && IsHPSAHasNickProfile())
            {
                //to make LocalPC (registryKeyText start with HP) to be front of list
                string registryKeyPath = @"Software\" + Set64BitPath() + @"HP\HPActiveSupport\Devices";
                using (RegistryKey subscription_dev = Registry.LocalMachine.OpenSubKey(registryKeyPath))
                {
                    if (subscription_dev != null && subscription_dev.GetValue("NickProfile", null) != null)
                    {
                        // Passing an empty serial makes Getdiags, and the lookups it calls, treat
                        // the target as this PC.
                        sbtoolsname.Append(Getdiags(""));
                    }
                }
            }
            else
            {
                sbtoolsname.Append(Getdiags(""));
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In Get all diags, current: Local machine. Time: " + DateTime.Now.ToLongTimeString());
            }
            //Look for devices to be listed |Series|PL|Printers|Require remediation -> Installed.
            string regText_user = @"Software\HP\HPSF\Devices\";
            RegistryKey subscription = null;
            try
            {
                //From HPSF user
                subscription = Registry.CurrentUser.OpenSubKey(regText_user);
                if (subscription != null)
                {
                    // Each subkey name under the per-user Devices key is used as a device serial
                    // number for Getdiags.
                    var subDeviceSNs = subscription.GetSubKeyNames();
                    if (subDeviceSNs != null && subDeviceSNs.Length > 0)
                    {
                        for (int i = 0; i < subDeviceSNs.Length; i++)
                        {
                            RegistryKey deviceSN = Registry.CurrentUser.OpenSubKey(regText_user + "\\" + subDeviceSNs[i]);
                            // Only devices with a NickName value are included. Each result is
                            // prefixed with a comma, so an empty tool list adds a lone comma that
                            // the final filter removes.
                            if (deviceSN != null && deviceSN.GetValue("NickName", null) != null)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("In Get all diags, current: " + subDeviceSNs[i] + " Time: " + DateTime.Now.ToLongTimeString());
                                }
                                sbtoolsname.Append("," + Getdiags(subDeviceSNs[i]));
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("In Get all diags, current: " + subDeviceSNs[i] + " Time: " + DateTime.Now.ToLongTimeString());
                                }
                            }
                            // Subkeys are opened one by one and closed on each pass, because only
                            // the parent key is covered by the finally block.
                            if (deviceSN != null) deviceSN.Close();
                        }
                    }
                }
                //From HPSA local machine
                regText_user = @"Software\" + Set64BitPath() + @"HP\HPActiveSupport\Devices";
                // The per-user key is closed before the variable is reused for the machine key, so
                // the finally block only has to close the last key opened.
                if (subscription != null) subscription.Close();
                subscription = Registry.LocalMachine.OpenSubKey(regText_user);
                if (subscription != null)
                {
                    var subDeviceSNs = subscription.GetSubKeyNames();
                    if (subDeviceSNs != null && subDeviceSNs.Length > 0)
                    {
                        for (int i = 0; i < subDeviceSNs.Length; i++)
                        {
                            RegistryKey deviceSN = Registry.LocalMachine.OpenSubKey(regText_user + "\\" + subDeviceSNs[i]);

                            // Both checks are evaluated again for every subkey, which means the
                            // profile file is checked and the executable's version read once per
                            // device. Without sign-in or on an older version, NickName selects
                            // devices; otherwise NickProfile does.
                            if (!IsUserLoggedIn() || !IsHPSAHasNickProfile())// if not login, one old condition, new HPSA(>9.0.1.0) has change old condition
                            {
                                if (deviceSN != null && deviceSN.GetValue("NickName", null) != null)
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("In Get all diags, current: " + subDeviceSNs[i] + " Time: " + DateTime.Now.ToLongTimeString());
                                    }
                                    sbtoolsname.Append("," + Getdiags(subDeviceSNs[i]));
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("In Get all diags, current: " + subDeviceSNs[i] + " Time: " + DateTime.Now.ToLongTimeString());
                                    }
                                }
                            }
                            else if (deviceSN != null && deviceSN.GetValue("NickProfile", null) != null)// if logined
                            {
                                //from HPSA. filter devices which only use for upload scan data
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("In Get all diags, current: " + subDeviceSNs[i] + " Time: " + DateTime.Now.ToLongTimeString());
                                }
                                sbtoolsname.Append("," + Getdiags(subDeviceSNs[i]));
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("In Get all diags, current: " + subDeviceSNs[i] + " Time: " + DateTime.Now.ToLongTimeString());
                                }
                            }
                            // Closing here keeps one handle open at most per device, even if
                            // Getdiags throws later in the loop.
                            if (deviceSN != null) deviceSN.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Exception when get ProductType of device:" + Environment.NewLine + ex.ToString());
                }
            }
            finally
            {
                // Whichever of the two parent keys was opened last is closed here, on both the
                // normal path and the exception path.
                if (subscription != null)
                {
                    subscription.Close();
                }
            }
            if (String.IsNullOrEmpty(sbtoolsname.ToString()))//If there are no devices found, the publicaition should show LocalPCSRU
            {
                return string.Empty;
            }
            else//remove the repeat devices
            {
                // The combined text is split on commas, duplicates are removed and blank entries
                // dropped. For example, "ToolA,ToolB" plus ",ToolB,ToolC" plus "," becomes
                // "ToolA,ToolB,ToolC". Duplicates are removed across all devices, so the result is
                // a set of tool names.
                string tempValue = string.Join(",", sbtoolsname.ToString().Split(',').Distinct().Where(e => !String.IsNullOrEmpty(e.Trim())));
                for (; tempValue.Length > 0 && tempValue[(tempValue.Length - 1)] == ','; tempValue = tempValue.Substring(0, tempValue.Length - 1)) ;
                return tempValue;
            }
        }
        /// <summary>
        /// Asks the engine assembly for a device's diagnostic tools and returns their Name values
        /// joined with commas. An empty serial means this PC. Any exception leaves the result
        /// empty, because the string is assigned only at the end.
        /// </summary>
        internal string Getdiags(string SerialNumber)
        {

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In PCStateData, get diags for :" + SerialNumber);
            }
            string toolsname = string.Empty;
            try
            {
                // The engine DLL path and its resource manager type name are used for every
                // reflective call below. Instance is read first so that the later calls run
                // against that object.
                string HPSAEngine = DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "MainAppPath").ToString() + @"\HP.SupportAssistant.Engine.dll";
                string HPSAEngineResourceMgr = "HP.SupportAssistant.Engine.Resources.ResourceMgr";
                var resourceMgrInstance = DynamicInvoke.Invoke(HPSAEngine, HPSAEngineResourceMgr, "Instance", null, null, false, false);
                int majorVersion = 0;
                int minorVersion = 0;
                //"9.0.1.1"
                string hpsaVersion = FileVersionInfo.GetVersionInfo(DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "MainAppPath").ToString() + "HPSF.exe").FileVersion;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, The HPSA version is " + hpsaVersion);
                }
                // Same version parse as the sign-in check, but the threshold below is 8.4 rather
                // than 8.5. A version with fewer than two parts stays 0.0 and uses the older call
                // path.
                string[] stringSplit = hpsaVersion.Split('.');
                if (stringSplit.Length >= 2)
                {
                    if (Int32.TryParse(stringSplit[0], out majorVersion) == false)
                    {
                        majorVersion = 8;
                    }
                    if (Int32.TryParse(stringSplit[1], out minorVersion) == false)
                    {
                        minorVersion = 5;
                    }
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData's Getdiags, The Major version of HPSA is " + majorVersion + ", The Minor version of HPSA is " + minorVersion);
                    }
                }
                IList hpsadiags = null;
                // Newer engines take the serial, product type and remote flag in one call. Older
                // ones need the current device serial set on the manager first, followed by a call
                // that takes only a local flag.
                if (majorVersion > 8 || (majorVersion == 8 && minorVersion >= 4))
                {
                    // Both values come from the registry. For this PC they short-circuit to the
                    // type "2" and not remote.
                    string productType = GetProductType(SerialNumber);
                    bool isRemote = IsDeviceRemote(SerialNumber);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData Getdiags,The ProductType is " + productType + ", the IsRemote is " + isRemote.ToString());
                    }
                    // The result is used as a non-generic IList, so the items can be of any type.
                    // Their Name is read by reflection below.
                    hpsadiags = (IList)DynamicInvoke.Invoke(HPSAEngine, HPSAEngineResourceMgr, "LoadDiagnosticTools", new object[] { SerialNumber, productType, isRemote }, resourceMgrInstance, true, false);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData Getdiags 8.4+, diags count is " + hpsadiags.Count);
                    }
                }
                else
                {
                    bool isLocalpc = false;
                    // The local test compares the serial to GetLocalPCSn exactly, including case,
                    // unlike IsDeviceRemote, which ignores case.
                    if (String.IsNullOrEmpty(SerialNumber) || GetLocalPCSn() == SerialNumber)
                    {
                        isLocalpc = true;
                    }
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData Getdiags, IsLocalPC is " + isLocalpc.ToString());
                    }
                    // Setting CurrentDeviceSN must come before LoadDiagnosticTools on this path,
                    // because the older call receives only the local flag.
                    DynamicInvoke.Invoke(HPSAEngine, HPSAEngineResourceMgr, "set_CurrentDeviceSN", new object[] { SerialNumber }, resourceMgrInstance, true, false);
                    hpsadiags = (IList)DynamicInvoke.Invoke(HPSAEngine, HPSAEngineResourceMgr, "LoadDiagnosticTools", new object[] { isLocalpc }, resourceMgrInstance, true, false);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData Getdiags 8.3-, diags count is " + hpsadiags.Count);
                    }
                }

                if (hpsadiags != null)//diags.DiagnosticTools
                {
                    StringBuilder debugmessagenames = new StringBuilder();
                    String hpMachine = String.Empty;
                    try
                    {
                        hpMachine = DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "IsHPMachine").ToString();
                    }
                    catch { }

                    foreach (var item in hpsadiags)
                    {
                        String hptooname = "";
                        // The Name property is looked up on each item's own runtime type. Items
                        // without a Name property, or with a null Name, contribute nothing.
                        PropertyInfo toolname = item.GetType().GetProperty("Name");
                        if (toolname != null && toolname.GetValue(item) != null)
                        {
                            hptooname = toolname.GetValue(item).ToString();
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("In PCStateData, the Resource name is " + hptooname);
                            }
                        }
                        // Names that are empty or only whitespace are skipped. Names are kept
                        // untrimmed and are prefixed with a comma.
                        if (!String.IsNullOrEmpty(hptooname.Trim()))
                        {
                            debugmessagenames.Append("," + hptooname);
                        }
                    }
                    string toolsnames = debugmessagenames.ToString();
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData, the Resource name list is: " + toolsnames);
                    }
                    // Substring(1) drops the leading comma. So ",Tool A,Tool B" becomes "Tool
                    // A,Tool B", and a list with no names stays empty.
                    if (!String.IsNullOrEmpty(toolsnames))
                    {
                        toolsname = toolsnames.Substring(1);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Exception when get diags of device:" + Environment.NewLine + ex.ToString());
                }
            }
            return toolsname;
        }
        /// <summary>
        /// A device counts as remote only when its serial matches, ignoring case, a subkey of the
        /// per-user Devices key. Devices known only under the machine key are reported as not
        /// remote, and so is this PC.
        /// </summary>
        internal bool IsDeviceRemote(string SerialNumber)
        {
            if (String.IsNullOrEmpty(SerialNumber) || GetLocalPCSn() == SerialNumber)
            {
                return false;
            }
            bool isremote = false;
            //Look for devices in HPSF
            string regText_user = @"Software\HP\HPSF\Devices\";
            RegistryKey subscription = null;
            try
            {
                subscription = Registry.CurrentUser.OpenSubKey(regText_user);
                if (subscription != null)
                {
                    var subDeviceSNs = subscription.GetSubKeyNames();
                    if (subDeviceSNs != null && subDeviceSNs.Length > 0)
                    {
                        foreach (var sn in subDeviceSNs)
                        {
                            // There is no break, so the loop always scans all subkeys. The result
                            // is still just true or false.
                            if (sn.ToLower() == SerialNumber.ToLower())
                            {
                                isremote = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Exception when check if device is remote:" + Environment.NewLine + ex.ToString());
                }
            }
            finally
            {
                if (subscription != null)
                {
                    subscription.Close();
                }
            }
            return isremote;
        }

        /// <summary>
        /// Returns a device's ProductType string, searching first the per-user Devices key, then
        /// the machine Devices key. It returns "2" for this PC, and an empty string when the device
        /// is not found or an error occurs.
        /// </summary>
        internal string GetProductType(string SerialNumber)
        {
            if (String.IsNullOrEmpty(SerialNumber) || GetLocalPCSn() == SerialNumber)
            {
                return "2";// if is local pc, is a printer driver
            }
            string productType = "";
            //Look for devices in HPSF
            string regText_user = @"Software\HP\HPSF\Devices\";
            RegistryKey subscription = null;
            try
            {
                subscription = Registry.CurrentUser.OpenSubKey(regText_user);
                if (subscription != null)
                {
                    var subDeviceSNs = subscription.GetSubKeyNames();
                    if (subDeviceSNs != null && subDeviceSNs.Length > 0)
                    {
                        foreach (var sn in subDeviceSNs)
                        {
                            if (sn.ToLower() == SerialNumber.ToLower())
                            {
                                using (RegistryKey deviceKey = subscription.OpenSubKey(sn))
                                {
                                    // When a matching subkey has no ProductType value, "1" is
                                    // used. The value is trimmed, and if it is stored as an empty
                                    // string the machine key is searched next.
                                    productType = deviceKey.GetValue("ProductType", "1").ToString().Trim();// If the product type is unknown then assume it is a printer type.
                                }
                            }
                        }
                    }
                }
                // The machine key is searched only when the per-user search produced nothing.
                if (String.IsNullOrEmpty(productType))
                {
                    //Look for devices in HPSA
                    regText_user = @"Software\" + Set64BitPath() + @"HP\HPActiveSupport\Devices";
                    if (subscription != null) subscription.Close();
                    subscription = Registry.LocalMachine.OpenSubKey(regText_user);
                    if (subscription != null)
                    {
                        // The machine Devices key may describe a device in its own values. Its
                        // SerialNumber is compared, ignoring case, before its subkeys are
                        // searched, and a match there defaults to "2".
                        string ssn = subscription.GetValue("SerialNumber", "").ToString();
                        if (SerialNumber.ToLower() == ssn.ToLower())
                        {
                            productType = subscription.GetValue("ProductType", "2").ToString();// If the product type is unknown then assume it is a printer type.
                        }
                        else
                        {
                            // Subkeys of the machine key are matched by name, ignoring case, with
                            // "1" as the default. With no match anywhere the result stays empty.
                            var subDeviceSNs = subscription.GetSubKeyNames();
                            if (subDeviceSNs != null && subDeviceSNs.Length > 0)
                            {
                                foreach (var sn in subDeviceSNs)
                                {
                                    if (sn.ToLower() == SerialNumber.ToLower())
                                    {
                                        using (RegistryKey deviceKey = subscription.OpenSubKey(sn))
                                        {
                                            productType = deviceKey.GetValue("ProductType", "1").ToString().Trim();// If the product type is unknown then assume it is a printer type.
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Exception when get ProductType of device:" + Environment.NewLine + ex.ToString());
                }
            }
            finally
            {
                if (subscription != null)
                {
                    subscription.Close();
                }
            }
            return productType;
        }
        /// <summary>
        /// The version comes from the shared properties through DynamicInvoke. If that call throws,
        /// the failure is logged unconditionally and the fixed fallback "9.4.0" is returned
        /// instead.
        /// </summary>
        public string HpsaVersion
        {
            get
            {
                try
                {
                    return DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "ApplicationVersion").ToString();
                }
                catch (Exception ex)
                {
                    DebugLog.LogDebugMessage("HpsaVersion exception" + ex.ToString());
                }

                //default HPSA version
                return "9.4.0";
            }
        }
        /// <summary>
        /// Read logs from xml string, find out the requested nodes, the nodes/test results coud be helping to determinate wheather the hardware failure or not
        /// </summary>
        /// <param name="originalXml">xml string from log file</param>
        /// <param name="ResultNumber">the count of the nodes user equired in the xml string</param>
        /// <param name="DayRangeBeforeLastCheckDate">defined the number of last Range in the xml string</param>
        /// <returns></returns>
        public List<XmlNode> GetEligibleElements(string originalXml, int ResultNumber = 5, int DayRangeBeforeLastCheckDate = 100)
        {

            //source/HP.HPSF.Parsers/Parsers/HPDiagnosticsParser.cs-->
            //DateTime getTestStartTimeForNode(XmlNode xn)
            //bool IsElementHDOrAC(XmlNode xn)
            //var GetEligibleNodes(XmlDocument xdoc, int ResultNumber = 5, int DayRangeBeforeLastCheckDate = 100)
            //var GetEligibleNodes(string path, int ResultNumber = 5, int DayRangeBeforeLastCheckDate = 100)
            List<XmlNode> elementList = new List<XmlNode>();
            // Parses diagnostic log XML and returns up to ResultNumber "payload/element" nodes
            // with a failing result, newest first. Only elements within
            // DayRangeBeforeLastCheckDate days before the last element's start time are
            // considered.
            XmlDocument doc = new XmlDocument();
            // With a null XmlResolver, the document's external references such as DTDs or entities
            // are not fetched while loading.
            doc.XmlResolver = null;

            try
            {
                // Malformed XML throws here, and the catch returns the list as it stands, which at
                // this point is empty.
                doc.LoadXml(originalXml);
                var xnList = doc.SelectNodes("payload/element");
                // The cutoff comes from the last element. If the last test started at time T and
                // the range is 100, the cutoff is T minus 100 days. An empty element list makes
                // the index -1 throw, and the result is then empty.
                var firstTestTimeFromLastCheck = GetTestStartTimeForNode(xnList[xnList.Count - 1]).AddDays(-1 * DayRangeBeforeLastCheckDate);

                //find the result needs, caz we need to find out the desired results nearest from current date time.
                for (int i = xnList.Count - 1; i >= 0; i--)
                {
                    // The walk runs backwards from the last element and stops at the first one
                    // older than the cutoff. This relies on elements being stored in ascending
                    // start-time order; an older element in the middle ends the search early.
                    var element = xnList[i];
                    if (GetTestStartTimeForNode(element) < firstTestTimeFromLastCheck)
                    {
                        break;
                    }
                    // An element qualifies on its first matching attribute. The attribute's name
                    // must start with "d" and its value end in "3", or end in "7" while the
                    // element's a0 names a hard drive or AC adapter test. So "d3"="13" qualifies,
                    // while "d3"="17" qualifies only for those tests.
                    foreach (XmlNode child in element.SelectNodes("attribute"))
                    {
                        //result3
                        if (child.Attributes["name"].Value == "d0" && child.Attributes["value"].Value == "3")
                        {
                            // The inner break stops checking attributes once the element has been
                            // added, so each element is added at most once.
                            elementList.Add(element);
                            break;
                        }//refer to HPSAAPI.cs/GetOutcome
                        //result3
                        if (child.Attributes["name"].Value.StartsWith("d") && child.Attributes["value"].Value.EndsWith("3"))
                        {
                            elementList.Add(element);
                            break;
                        }
                        //result2
                        if (child.Attributes["name"].Value.StartsWith("d") && child.Attributes["value"].Value.EndsWith("7") && IsElementHDOrAC(element))
                        {
                            elementList.Add(element);
                            break;
                        }
                    }
                    // Counting happens after each element, so at most ResultNumber elements are
                    // returned. A ResultNumber of 0 or less still returns the first qualifying
                    // element found.
                    if (elementList.Count >= ResultNumber)
                    {
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception, such as an attribute without a name or value, or an unparsable p0
                // date, ends the search. The elements collected up to that point are still
                // returned.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Throw error when Try to get the elements from  the log files, The details is like following:" + Environment.NewLine + ex.ToString());
                }
            }

            return elementList;
        }

        /// <summary>
        /// Reads the "p0" attribute as the element's start time; if several p0 attributes exist,
        /// the last one wins. An element without p0 gets the current time minus one month, so
        /// whether it falls inside the window depends on when the code runs.
        /// </summary>
        private static DateTime GetTestStartTimeForNode(XmlNode xn)
        {
            DateTime result = DateTime.Now.AddMonths(-1);
            foreach (XmlNode child in xn.SelectNodes("attribute"))
            {
                if (child.Attributes["name"].Value == "p0")// p0=testStarttime
                {
                    // DateTime.Parse uses the current culture and throws on text it cannot read,
                    // so callers must handle that exception.
                    result = DateTime.Parse(child.Attributes["value"].Value);
                }
            }
            return result;
        }

        /// <summary>
        ///according to the testStarttime, to find out of the eligible Nodes
        /// </summary>
        /// <param name="xdoc"></param>
        /// <param name="ResultNumber">the number of hardware checkup results in the reports--aka date size</param>
        /// <param name="DayRangeBeforeLastCheckDate">the time of range before the last check</param>
        /// <returns></returns>
        private static List<XmlNode> GetEligibleNodes(XmlDocument xdoc, int ResultNumber = 5, int DayRangeBeforeLastCheckDate = 100)
        {
            // Same selection as GetEligibleElements but on an already loaded document and without
            // a try block. Parse errors, missing attributes and an empty element list all throw to
            // the caller instead of returning a partial list.
            List<XmlNode> nodelist = new List<XmlNode>();
            var xnList = xdoc.SelectNodes("payload/element");
            // The cutoff is the last element's start time minus DayRangeBeforeLastCheckDate days.
            // This index throws when "payload/element" matches nothing.
            var firstTestTimeFromLastCheck = GetTestStartTimeForNode(xnList[xnList.Count - 1]).AddDays(-1 * DayRangeBeforeLastCheckDate);

            // Walks from newest to oldest and stops at the first element older than the cutoff, so
            // newer results come first in the list.
            for (int i = xnList.Count - 1; i >= 0; i--)
            {
                var element = xnList[i];
                if (GetTestStartTimeForNode(element) < firstTestTimeFromLastCheck)
                {
                    break;
                }
                // An element qualifies through a "d" attribute whose value ends in "3", or ends in
                // "7" for hard drive or AC adapter tests. The break keeps each element from being
                // added twice.
                foreach (XmlNode child in element.SelectNodes("attribute"))
                {
                    if (child.Attributes["name"].Value == "d0" && child.Attributes["value"].Value == "3")
                    {
                        nodelist.Add(element);
                        break;
                    }
                    if (child.Attributes["name"].Value.StartsWith("d") && child.Attributes["value"].Value.EndsWith("3"))
                    {
                        nodelist.Add(element);
                        break;
                    }
                    if (child.Attributes["name"].Value.StartsWith("d") && child.Attributes["value"].Value.EndsWith("7") && IsElementHDOrAC(element))
                    {
                        nodelist.Add(element);
                        break;
                    }
                }
                // The limit is checked after each element, so the list never exceeds ResultNumber.
                if (nodelist.Count >= ResultNumber)
                {
                    break;
                }
            }
            return nodelist;
        }

        /// <summary>
        /// Returns the value of the first "a0" attribute, or an empty string when the element has
        /// none.
        /// </summary>
        private static string GetTestNameForNode(XmlNode xn)
        {
            foreach (XmlNode child in xn.SelectNodes("attribute"))
            {
                if (child.Attributes["name"].Value == "a0")
                {
                    return child.Attributes["value"].Value;
                }
            }
            return "";
        }

        /// <summary>
        /// True when any "a0" value contains "HardDrive" or "ACAdapter". The match is
        /// case-sensitive and finds the text anywhere in the value.
        /// </summary>
        public static bool IsElementHDOrAC(XmlNode xn)
        {

            foreach (XmlNode child in xn.SelectNodes("attribute"))
            {
                if (child.Attributes["name"].Value == "a0")
                {
                    if (child.Attributes["value"].Value.Contains("HardDrive") || child.Attributes["value"].Value.Contains("ACAdapter"))
                    {
                        //hard drive check or ac adapter check results, "d7"
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Concatenates "|index-name+value" segments for a0, a1, p0, p12, z0, z70, z105 and every
        /// attribute whose name starts with "d". Segments follow the element's attribute order, and
        /// other attributes are ignored.
        /// </summary>
        private static string GetBatteryProperties(XmlNode xn, int index)
        {
            StringBuilder sb = new StringBuilder();
            foreach (XmlNode child in xn.SelectNodes("attribute"))
            {
                if (child.Attributes["name"].Value == "a0")
                {
                    sb.Append(GetSeparateValue("a0", index, child));
                }
                if (child.Attributes["name"].Value == "a1")
                {
                    sb.Append(GetSeparateValue("a1", index, child));
                }
                if (child.Attributes["name"].Value == "p0")
                {
                    sb.Append(GetSeparateValue("p0", index, child));
                }
                if (child.Attributes["name"].Value == "p12")
                {
                    sb.Append(GetSeparateValue("p12", index, child));
                }
                if (child.Attributes["name"].Value == "z0")
                {
                    sb.Append(GetSeparateValue("z0", index, child));
                }
                if (child.Attributes["name"].Value == "z70")
                {
                    sb.Append(GetSeparateValue("z70", index, child));
                }
                if (child.Attributes["name"].Value == "z105")
                {
                    sb.Append(GetSeparateValue("z105", index, child));
                }
                // Attributes starting with "d" are written under their own names, such as "d0",
                // "d12" or "d7". The fixed names above do not start with "d", so nothing is
                // written twice.
                if (child.Attributes["name"].Value.StartsWith("d"))
                {
                    sb.Append(GetSeparateValue(child.Attributes["name"].Value, index, child));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// With index 2, name "a0" and value "Battery+Test", this returns "|2-a0+Battery#Test". The
        /// '+' in the value is replaced because '+' separates name from value.
        /// </summary>
        private static string GetSeparateValue(string name, int index, XmlNode xn)
        {
            return "|" + index.ToString() + "-" + name + "+" + xn.Attributes["value"].Value.Replace('+', '#');
        }

        /// <summary>
        /// Same format as the battery variant, but the extra fixed attributes are z30 through z34
        /// instead of z70 and z105.
        /// </summary>
        private static string GetHardDriveProperties(XmlNode xn, int index)
        {
            StringBuilder sb = new StringBuilder();
            foreach (XmlNode child in xn.SelectNodes("attribute"))
            {
                if (child.Attributes["name"].Value == "a0")
                {
                    sb.Append(GetSeparateValue("a0", index, child));
                }
                if (child.Attributes["name"].Value == "a1")
                {
                    sb.Append(GetSeparateValue("a1", index, child));
                }
                if (child.Attributes["name"].Value == "p0")
                {
                    sb.Append(GetSeparateValue("p0", index, child));
                }
                if (child.Attributes["name"].Value == "p12")
                {
                    sb.Append(GetSeparateValue("p12", index, child));
                }
                if (child.Attributes["name"].Value == "z0")
                {
                    sb.Append(GetSeparateValue("z0", index, child));
                }
                if (child.Attributes["name"].Value == "z30")
                {
                    sb.Append(GetSeparateValue("z30", index, child));
                }
                if (child.Attributes["name"].Value == "z31")
                {
                    sb.Append(GetSeparateValue("z31", index, child));
                }
                if (child.Attributes["name"].Value == "z32")
                {
                    sb.Append(GetSeparateValue("z32", index, child));
                }
                if (child.Attributes["name"].Value == "z33")
                {
                    sb.Append(GetSeparateValue("z33", index, child));
                }
                if (child.Attributes["name"].Value == "z34")
                {
                    sb.Append(GetSeparateValue("z34", index, child));
                }
                if (child.Attributes["name"].Value.StartsWith("d"))
                {
                    sb.Append(GetSeparateValue(child.Attributes["name"].Value, index, child));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only the attributes common to every test type are kept: a0, a1, p0, p12, z0 and the "d"
        /// results.
        /// </summary>
        private static string GetNormalProperties(XmlNode xn, int index)
        {
            StringBuilder sb = new StringBuilder();
            foreach (XmlNode child in xn.SelectNodes("attribute"))
            {
                if (child.Attributes["name"].Value == "a0")
                {
                    sb.Append(GetSeparateValue("a0", index, child));
                }
                if (child.Attributes["name"].Value == "a1")
                {
                    sb.Append(GetSeparateValue("a1", index, child));
                }
                if (child.Attributes["name"].Value == "p0")
                {
                    sb.Append(GetSeparateValue("p0", index, child));
                }
                if (child.Attributes["name"].Value == "p12")
                {
                    sb.Append(GetSeparateValue("p12", index, child));
                }
                if (child.Attributes["name"].Value == "z0")
                {
                    sb.Append(GetSeparateValue("z0", index, child));
                }
                if (child.Attributes["name"].Value.StartsWith("d"))
                {
                    sb.Append(GetSeparateValue(child.Attributes["name"].Value, index, child));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the machine registry's Install value only when it is made entirely of digits;
        /// any other text, or a missing key, gives an empty string.
        /// </summary>
        public string HpsaUpdateMode
        {
            get
            {
                string strUpdateMode = string.Empty;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + @"HP\HPActiveSupport\HPHC"))
                {
                    if (key != null)
                    {
                        // The value is cast to string, so it must be stored as a string value. The
                        // default "" covers a missing value.
                        string m = (string)key.GetValue("Install", "");
                        if (Regex.IsMatch(m, "^[0-9]+$"))
                            strUpdateMode = m;
                    }
                }
                return strUpdateMode;
            }
        }

        /// <summary>
        /// Converts a LastRun value of the form month+day+year into a compact year-month-day
        /// string, or returns empty. For "3+7+" followed by a four-digit year Y, the result is Y
        /// followed by "0307".
        /// </summary>
        public string HpsaLastRun
        {
            get
            {
                string strLastRun = string.Empty;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + @"HP\HPActiveSupport\HPHC"))
                {
                    if (key != null)
                    {
                        string lastRun = (string)key.GetValue("LastRun", "");
                        // The pattern allows only digits and '+', so any other separator yields an
                        // empty result.
                        if (!string.IsNullOrEmpty(lastRun) && Regex.IsMatch(lastRun, "^[0-9+]+$"))//"mmddyyyy" to "yyyymmdd"
                        {
                            try
                            {
                                int first = lastRun.IndexOf('+');
                                // The second '+' is searched for after the first one. A value
                                // without two plus signs makes a Substring length go negative, and
                                // the catch leaves the result empty.
                                int second = lastRun.IndexOf('+', first + 1);
                                int month = Convert.ToInt32(lastRun.Substring(0, first));
                                int day = Convert.ToInt32(lastRun.Substring(first + 1, second - first - 1));
                                // Exactly four year characters are taken after the second '+'.
                                // Fewer than four makes Substring throw, and the result stays
                                // empty.
                                int year = Convert.ToInt32(lastRun.Substring(second + 1, 4));
                                // D2 pads month and day to two digits, so 3 and 7 become "03" and
                                // "07".
                                strLastRun = string.Format("{0:D4}{1:D2}{2:D2}", year, month, day);
                            }
                            catch (Exception) { }
                        }
                    }
                }
                return strLastRun;
            }
        }

        public string HpsaUpdateNb
        {
            get
            {
                try
                {
                    // The count comes from ActionItemHelper; any exception there returns an empty
                    // string.
                    return ActionItemHelper.GetActiveCheckCount();
                }
                catch { }
                return "";
            }
        }

        /// <summary>
        /// Returns two characters at positions 9 and 10 of the shared ProductLine string. An 11 or
        /// more character code "ABCDEFGHIJKL" yields "JK", and shorter or missing codes yield an
        /// empty string.
        /// </summary>
        public string PL
        {
            get
            {
                try
                {
                    string code = DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SharedCommon", "ProductLine").ToString();
                    if (!string.IsNullOrEmpty(code) && code.Length >= 11) return code.Substring(9, 2);
                }
                catch { }
                return "";
            }
        }

        /// <summary>
        /// For this PC, the code is taken from positions 9 and 10 of the machine ProductLine
        /// registry value, as PL does. For other devices it is the stored "ProductLineCode" value
        /// found by GetValue. Errors are logged and return an empty string.
        /// </summary>
        internal string GetProductLineCode(string serialNumber = "")
        {
            string result = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
                {
                    string pl = "";
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + @"HP\HPActiveSupport");
                    if (key != null)
                    {
                        pl = key.GetValue("ProductLine", "").ToString();
                        // Fewer than 11 characters leaves the result empty instead of throwing on
                        // Substring.
                        if (!string.IsNullOrEmpty(pl) && pl.Length >= 11) result = pl.Substring(9, 2);
                    }
                }
                else
                {
                    result = GetValue("ProductLineCode", serialNumber);
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception when getting Productlinecode for " + serialNumber + ", The details is:" + e.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Sums the Capacity of all physical memory modules and scales the total by 1024 until it
        /// is below 1024. For example, two 4294967296-byte modules total 8589934592 and give "8GB".
        /// No modules gives "0B", and any error gives an empty string.
        /// </summary>
        public string Memory
        {
            get
            {
                try
                {
                    //package:<Memory>128MB</Memory>
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                        "SELECT Capacity FROM Win32_PhysicalMemory");
                    double ramsize = 0;
                    foreach (ManagementObject item in searcher.Get())
                    {
                        ramsize += Convert.ToDouble(item.Properties["Capacity"].Value);
                    }
                    string[] sizes = { "B", "KB", "MB", "GB", "TB" };
                    double len = ramsize;
                    int order = 0;
                    // Each pass divides by 1024 and moves to the next unit. After three passes
                    // 8589934592 becomes 8 with the unit "GB".
                    while (order < sizes.Length && ramsize >= 1024)
                    {
                        len = ramsize / 1024;
                        order++;
                        ramsize = ramsize / 1024;
                    }
                    searcher.Dispose();
                    // The {0:0} format rounds to a whole number, so 1.5 GB is shown as "2GB".
                    return string.Format("{0:0}{1}", len, sizes[order]);
                }
                catch (Exception) { return ""; }
            }
        }

        /// <summary>
        /// The value is cached after the first non-empty load. LoadProductInfo also fills the
        /// product number and name, so reading any one of the three can fill all of them.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                //SerialNumber
                if (string.IsNullOrEmpty(_serialNumber))
                {
                    LoadProductInfo();
                }
                return _serialNumber;
            }
        }

        public string ProductNumber
        {
            get
            {

                //ProductNumber
                if (string.IsNullOrEmpty(_productNumber))
                {
                    LoadProductInfo();
                }
                return _productNumber;
            }
        }

        /// <summary>
        /// Returns the product number without any suffix from '#' on. For example, "ABC123#XYZ"
        /// becomes "ABC123". This PC uses the cached WMI value, and other devices use GetValue's
        /// registry chain.
        /// </summary>
        internal string GetProductNumber(string serialNumber = "")
        {
            string result = string.Empty;
            // Detecting this PC costs a GetLocalPCSn call, which reads the registry and may query
            // WMI on every call.
            if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
            {
                if (string.IsNullOrEmpty(_productNumber))
                {
                    LoadProductInfo();
                }
                result = _productNumber;
            }
            else
            {
                result = GetValue("ProductNumber", serialNumber);
            }

            //check cp03868: productNumber= "M7R21AA#AC3"   Only get M7R21AA
            int seperatorPos = result.IndexOf(@"#");
            // The check is greater than zero, so a '#' at position 0 is left in place, while any
            // later '#' cuts the string there.
            if (seperatorPos > 0)
            {
                result = result.Substring(0, seperatorPos);
            }
            return result;
        }

        /// <summary>
        /// Reads a named value for a device from registry keys, returning the first non-empty one
        /// found, or an empty string. For this PC only the machine Warranty key is read. The
        /// registry prefix comes from the static Wow6432Node field, while several other members use
        /// Set64BitPath instead.
        /// </summary>
        internal string GetValue(string type, string serialNumber)
        {
            string result = string.Empty;
            if (string.IsNullOrEmpty(serialNumber) || serialNumber == GetLocalPCSn())
            {
                //to get local PC SN, WED, WSD, LDD, NickProfile
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"HP\HPActiveSupport\HPSF\Warranty"))
                {
                    if (key != null)
                    {
                        // The cast requires a string value; the default "" covers a missing value.
                        // This local branch has no try block, so a failure here reaches the
                        // caller.
                        result = (string)key.GetValue(type, "");
                    }
                }
            }
            else
            {
                // The same key variable is reused across all the fallbacks. Each reassignment
                // closes the previous handle first, and the finally block closes the last one.
                RegistryKey key = null;
                try
                {
                    //to get remote pc WED,WSD,LDD.
                    if (type == "WSD" || type == "WED" || type == "CED")
                    {
                        // For the three date types, the device may be stored under a full serial
                        // number. That full serial is looked up first, and the short serial is
                        // used only as a fallback.
                        string UseFullSerial = string.Empty;
                        string FullSerialNumber = string.Empty;
                        //get FullSerialNumber from fullserialnubmer key.
                        key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"HP\HPActiveSupport\Devices\" + serialNumber);
                        // When the device's machine subkey has UseFullSerial equal to "true" (case
                        // ignored), its FullSerialNumber names the Warranty subkey to read.
                        if (key != null)
                        {
                            UseFullSerial = (string)key.GetValue("UseFullSerial", "");
                        }
                        // If the subkey is missing, UseFullSerial stays "", so the test is false
                        // and the null key is never read.
                        if (UseFullSerial.ToLowerInvariant() == "True".ToLowerInvariant())
                        {
                            FullSerialNumber = (string)key.GetValue("FullSerialNumber", "");
                        }
                        // This point is reached only with a full serial number; otherwise the
                        // lookup moves on to the per-user step.
                        if (!string.IsNullOrEmpty(FullSerialNumber))
                        {
                            if (key != null) key.Close();
                            key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"HP\HPActiveSupport\HPSF\Warranty\" + FullSerialNumber);
                            if (key != null)
                            {
                                result = (string)key.GetValue(type, "");
                            }
                        }
                        //for 	HPA on remote devices
                        if (string.IsNullOrEmpty(result))
                        {
                            if (key != null) key.Close();
                            // The per-user Devices subkey gets the same UseFullSerial test. It
                            // sends its own full serial number to the machine Warranty key.
                            key = Registry.CurrentUser.OpenSubKey(@"Software\HP\HPSF\Devices\" + serialNumber);
                            if (key != null)
                            {
                                UseFullSerial = (string)key.GetValue("UseFullSerial", "");
                            }
                            if (key != null && UseFullSerial.ToLowerInvariant() == "True".ToLowerInvariant())
                            {
                                FullSerialNumber = (string)key.GetValue("FullSerialNumber", "");
                            }
                            if (!string.IsNullOrEmpty(FullSerialNumber))
                            {
                                if (key != null) key.Close();
                                key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"HP\HPActiveSupport\HPSF\Warranty\" + FullSerialNumber);
                                if (key != null)
                                {
                                    result = (string)key.GetValue(type, "");
                                }
                            }
                        }
                        //get from shortserial key
                        if (string.IsNullOrEmpty(result))
                        {
                            if (key != null) key.Close();
                            // The last resort tries the value under the short serial number in
                            // three places, in order: machine Warranty, machine Devices, then
                            // per-user Devices.
                            key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"HP\HPActiveSupport\HPSF\Warranty\" + serialNumber);
                            if (key != null)
                            {
                                result = (string)key.GetValue(type, "");
                            }
                            if (string.IsNullOrEmpty(result))
                            {
                                if (key != null) key.Close();
                                key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"HP\HPActiveSupport\Devices\" + serialNumber);
                                if (key != null)
                                {
                                    result = (string)key.GetValue(type, "");
                                }
                            }
                            if (string.IsNullOrEmpty(result))
                            {
                                if (key != null) key.Close();
                                key = Registry.CurrentUser.OpenSubKey(@"Software\HP\HPSF\Devices\" + serialNumber);
                                if (key != null)
                                {
                                    result = (string)key.GetValue(type, "");
                                }
                            }
                        }
                    }
                    else
                    {
                        //to type of SerialNumber, ProductNumber, ProductName, ProductNameOID
                        key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"HP\HPActiveSupport\HPSF\Warranty\" + serialNumber);
                        // All other types, such as ProductNumber, ProductName or UUID, skip the
                        // full-serial step. They search the machine Warranty, machine Devices and
                        // per-user Devices subkeys for the serial, in that order.
                        if (key != null)
                        {
                            result = (string)key.GetValue(type, "");
                        }
                        if (string.IsNullOrEmpty(result))
                        {
                            if (key != null) key.Close();
                            key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"HP\HPActiveSupport\Devices\" + serialNumber);
                            if (key != null)
                            {
                                result = (string)key.GetValue(type, "");
                            }
                        }
                        if (string.IsNullOrEmpty(result))
                        {
                            if (key != null) key.Close();
                            key = Registry.CurrentUser.OpenSubKey(@"Software\HP\HPSF\Devices\" + serialNumber);
                            if (key != null)
                            {
                                result = (string)key.GetValue(type, "");
                            }
                        }
                    }
                }
                catch
                {
                    // Only the requested type is logged, not the exception. Whatever was found
                    // before the error is still returned.
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCState.cs of LordaRix, exception in Getvalue of device:" + type);
                    }
                }
                finally
                {
                    // Closes whichever key the fallbacks left open, on success or error.
                    if (key != null)
                    {
                        key.Close();
                    }
                }
            }
            return result;
        }

        public string ProductName
        {
            get
            {
                if (string.IsNullOrEmpty(_productName))
                {
                    LoadProductInfo();
                }
                return _productName;
            }
        }

        /// <summary>
        /// For this PC the cached WMI product name is returned. For other devices the "ProductName"
        /// value is found through GetValue, giving an empty string when nothing is stored.
        /// </summary>
        internal string GetProductName(string serialNumber = "")
        {
            string result = string.Empty;
            if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
            {
                if (string.IsNullOrEmpty(_productName))
                {
                    LoadProductInfo();
                }
                return _productName;
            }
            result = GetValue("ProductName", serialNumber);
            return result;
        }

        //productNameOid
        public string ProductNameOID
        {
            // Tries two machine registry locations in order and returns the first value made
            // entirely of digits, or an empty string.
            get
            {
                string oid = "";
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + @"HP\HPActiveSupport\Resources\HPWarrantyChecker");
                if (key != null)
                {
                    oid = (string)key.GetValue("ProductOID", "");
                    key.Close();
                    if (!string.IsNullOrEmpty(oid))
                    {
                        // A value with any non-digit character is rejected here, and the lookup
                        // falls through to the second key instead of returning it.
                        if (Regex.IsMatch(oid, "^[0-9]+$"))
                        {
                            return oid;
                        }
                    }
                }

                key = Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + @"HP\HPActiveSupport\Devices");
                if (key != null)
                {
                    oid = (string)key.GetValue("ProductNameOid", "");
                    key.Close();
                    if (!string.IsNullOrEmpty(oid))
                    {
                        if (Regex.IsMatch(oid, "^[0-9]+$"))
                        {
                            return oid;
                        }
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// Finds this PC's serial number: first the machine Devices key, then WMI
        /// IdentifyingNumber, then the BIOS SerialNumber. An error is logged and returns whatever
        /// was found before it, possibly an empty string.
        /// </summary>
        public string GetLocalPCSn()
        {
            string sn = string.Empty;
            try
            {
                //serial number
                RegistryKey key = null;
                // The registry prefix here depends on whether the process is 64-bit (IntPtr.Size
                // 8), not on the OS check that Set64BitPath uses. So a 32-bit process on a 64-bit
                // OS reads the path without the prefix.
                string wowNode = IntPtr.Size == 8 ? @"WOW6432Node\" : "";
                string HpActiveSupportKey = @"Software\" + wowNode
                                                    + @"HP\HPActiveSupport\Devices\";

                key = Registry.LocalMachine.OpenSubKey(HpActiveSupportKey);
                if (key != null)
                {
                    sn = (string)key.GetValue("SerialNumber", string.Empty);
                    key.Close();
                }
                if (string.IsNullOrEmpty(sn))
                {
                    ManagementObjectSearcher wmibios = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_ComputerSystemProduct"));

                    // If WMI returns several rows, the last row's value is kept.
                    foreach (ManagementObject wmibios_instance in wmibios.Get())
                    {
                        sn = wmibios_instance["IdentifyingNumber"].ToString();
                    }
                    wmibios.Dispose();

                    //For some machines, the serial number will show in other place.
                    if (string.IsNullOrEmpty(sn))
                    {
                        // This second WMI query runs only when the first gave no serial. An
                        // instance with a null SerialNumber throws on ToString, and the catch then
                        // ends the lookup.
                        ManagementObjectSearcher wmibios2 = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_BIOS"));

                        foreach (ManagementObject wmibios_instance in wmibios2.Get())
                        {
                            sn = wmibios_instance["SerialNumber"].ToString();
                        }
                        wmibios2.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception when get the local pc serial number:" + e.ToString());
                }
            }

            return sn;
        }

        /// <summary>
        /// Same two-step digits-only lookup as the ProductNameOID property, but with the
        /// Wow6432Node field as the prefix. For other devices the "ProductNameOid" value is found
        /// through GetValue.
        /// </summary>
        internal string GetProductNameOID(string serialNumber = "")
        {
            string result = string.Empty;
            if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
            {
                RegistryKey key = null;
                try
                {
                    string oid = "";
                    key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"HP\HPActiveSupport\Resources\HPWarrantyChecker");
                    if (key != null)
                    {
                        oid = (string)key.GetValue("ProductOID", "");
                        if (!string.IsNullOrEmpty(oid))
                        {
                            if (Regex.IsMatch(oid, "^[0-9]+$"))
                            {
                                // Returning from inside the try still runs the finally block, so
                                // the open key is closed.
                                return oid;
                            }
                        }
                    }

                    if (key != null) key.Close();
                    // This fallback is reached when the first value is missing or not all digits.
                    // If neither value qualifies, the result stays empty.
                    key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"HP\HPActiveSupport\Devices");
                    if (key != null)
                    {
                        oid = (string)key.GetValue("ProductNameOid", "");
                        if (!string.IsNullOrEmpty(oid))
                        {
                            if (Regex.IsMatch(oid, "^[0-9]+$"))
                            {
                                return oid;
                            }
                        }
                    }
                }
                catch
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In The Parser of LordaRix, Exception when Get the productNameOID");
                    }
                }
                finally
                {
                    if (key != null)
                    {
                        key.Close();
                    }
                }
            }
            else
            {
                result = GetValue("ProductNameOid", serialNumber);
            }
            return result;
        }

        /// <summary>
        /// The current UI culture's name, for example "en-US" or an empty string for the invariant
        /// culture.
        /// </summary>
        public string LC
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture.Name; }
        }

        /// <summary>
        /// The location string comes from the shared properties through DynamicInvoke, with an
        /// empty string on any exception.
        /// </summary>
        public string CC
        {
            get
            {
                try
                {
                    return DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SharedCommon", "UserLocation").ToString();
                }
                catch { }
                return "";
            }
        }

        /// <summary>
        /// WSD is returned only when both WED and WSD are non-empty and made entirely of digits.
        /// Otherwise the result is an empty string, even if WSD alone is valid.
        /// </summary>
        public string WSD
        {
            get
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + @"HP\HPActiveSupport\HPSF\Warranty");
                if (key != null)
                {
                    string wed = (string)key.GetValue("WED", "");
                    if (!string.IsNullOrEmpty(wed))
                    {
                        if (Regex.IsMatch(wed, "^[0-9]+$"))
                        {
                            string wsd = (string)key.GetValue("WSD", "");
                            // WSD must also be all digits. The regex fails on an empty string, so
                            // a missing WSD also gives an empty result.
                            if (Regex.IsMatch(wsd, "^[0-9]+$"))
                            {
                                return wsd;
                            }
                        }
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// For this PC, the digits-only WSD is read directly, without the WED check the WSD
        /// property applies. For other devices the value comes from GetValue's full-serial-aware
        /// chain.
        /// </summary>
        internal string GetWSD(string serialNumber)
        {
            string result = string.Empty;
            //getLocal pc
            if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
            {
                RegistryKey key = null;
                try
                {
                    // Any error here is swallowed silently, and the result stays an empty string.
                    key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"HP\HPActiveSupport\HPSF\Warranty");
                    if (key != null)
                    {
                        string wsd = (string)key.GetValue("WSD", "");
                        if (Regex.IsMatch(wsd, "^[0-9]+$"))
                        {
                            result = wsd;
                        }
                    }
                }
                catch { }
                finally
                {
                    if (key != null)
                    {
                        key.Close();
                    }
                }
            }
            //get remote pc
            else
            {
                result = GetValue("WSD", serialNumber);
            }

            return result;
        }

        public string OS
        {
            get
            {
                string os = string.Empty;
                try
                {
                    string stbSKU = "";
                    string stbArchitecture = "";
                    string stbSP = "";
                    string stbBuild = "";
                    // wmiCall returns null when the query cannot be set up. The foreach then
                    // throws, and the outer catch returns an empty string. With several rows, the
                    // last row's values win.
                    foreach (ManagementObject objMO in wmiCall("cimv2", "Select * from Win32_OperatingSystem"))
                    {
                        stbSKU = objMO["OperatingSystemSKU"].ToString();
                        stbArchitecture = objMO["OSArchitecture"].ToString();
                        stbSP = objMO["ServicePackMajorVersion"].ToString();
                        stbBuild = objMO["Version"].ToString();
                    }
                    //'NOTE: Get Fail when running the OS in Virtual Machine
                    int intMajor = 99;
                    // 99 marks a part that could not be read.
                    int intMinor = 99;
                    int intSP = 99;
                    int intOSBit = 99;
                    // These values from Environment.OSVersion are used only when the WMI Version
                    // string cannot be split and parsed below.
                    int oshwOSVerMajor = System.Environment.OSVersion.Version.Major;
                    int oshwOSVerMinor = System.Environment.OSVersion.Version.Minor;
                    try
                    {
                        //'If the wmi failled then try to use the latter method.
                        string[] arrVer = stbBuild.Split('.');
                        oshwOSVerMajor = Convert.ToInt32(arrVer[0]);
                        oshwOSVerMinor = Convert.ToInt32(arrVer[1]);
                    }
                    catch (Exception)
                    {
                    }
                    // The major code maps version 6.0 to 1, 6.1 to 2, 6.2 to 3 and 6.3 to 4.
                    // Anything below 6 gives 0, and any other version, such as 6.4 or 10.0, gives
                    // 5.
                    if (oshwOSVerMajor < 6)
                    {
                        intMajor = 0;
                    }
                    else if (oshwOSVerMajor == 6 && oshwOSVerMinor == 0)
                    {
                        intMajor = 1;
                    }
                    else if (oshwOSVerMajor == 6 && oshwOSVerMinor == 1)
                    {
                        intMajor = 2;
                    }
                    else if (oshwOSVerMajor == 6 && oshwOSVerMinor == 2)
                    {
                        intMajor = 3;
                    }
                    else if (oshwOSVerMajor == 6 && oshwOSVerMinor == 3)
                    {
                        intMajor = 4;
                    }
                    else
                    {
                        intMajor = 5;
                    }
                    // "32" is tested before "64". So "64-bit" gives 64, and text with neither
                    // gives 99.
                    if (stbArchitecture.Contains("32"))
                    {
                        intOSBit = 32;
                    }
                    else if (stbArchitecture.Contains("64"))
                    {
                        intOSBit = 64;
                    }
                    else
                    {
                        intOSBit = 99;
                    }
                    try
                    {
                        // The service pack number fills the last part, except for major code 5.
                        intSP = Convert.ToInt32(stbSP);
                    }
                    catch
                    {
                        intSP = 99;
                    }
                    try
                    {
                        // The SKU is used as the second part without any mapping, so SKU 48 gives
                        // "48".
                        intMinor = Convert.ToInt32(stbSKU);
                    }
                    catch
                    {
                        intMinor = 99;
                    }
                    os = intMajor.ToString() + "." + intMinor.ToString() + "." + intOSBit.ToString() + ".";
                    if (intMajor.ToString().Trim() == "5") // Win10 OSVersion
                    {
                        string osversion = "0";
                        // For major code 5, the last part is the ReleaseId from the CurrentVersion
                        // key instead of the service pack. It is "0" when the key or value is
                        // missing.
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + Wow6432Node + @"Microsoft\Windows NT\CurrentVersion"))
                        {
                            if (key != null)
                            {
                                osversion = key.GetValue("ReleaseId", "0").ToString();
                            }
                        }
                        os += osversion; //need to be covert to aligh with CVA to version
                    }
                    else
                    {
                        os += intSP.ToString();
                    }
                }
                catch { }
                return os;
            }
        }

        public string OSUpdateMode
        {
            get
            {
                return SecCenter.GetOSUpdateStatus();
            }
        }

        public string UAC
        {
            get { return SecCenter.GetUACStatus(); }
        }

        /// <summary>
        /// Returns "1" when at least one 802.11 adapter is not Down, is not loopback, and supports
        /// IPv4 with readable IPv4 properties. It returns "0" when there is none, or on any error.
        /// </summary>
        public string WifiStatus
        {
            get
            {
                //MSUTIL/HPUtility.bindex.bas->IsComputerHasWirelessDevice()
                try
                {
                    NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                    if (adapters == null || adapters.Length < 1) return "0";
                    foreach (NetworkInterface adapter in adapters)
                    {
                        // "Not Down" also admits adapters in the Unknown, Dormant or Testing
                        // states, not only those that are Up.
                        if (adapter.OperationalStatus != OperationalStatus.Down
                            && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback
                            && adapter.Supports(NetworkInterfaceComponent.IPv4)
                            && adapter.GetIPProperties().GetIPv4Properties() != null
                            && adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        {
                            return "1";
                        }
                    }
                }
                catch (Exception) { }
                return "0";
            }
        }

        /// <summary>
        /// Returns the signal quality of a connected wireless network with a non-empty SSID as
        /// text, or an empty string when none is found or anything throws.
        /// </summary>
        public string WifiStrength
        {
            //MSUTIL/HPUtility.bindex.bas
            get
            {
                string strength = "";
                try
                {
                    ManagedWlan w = new ManagedWlan();
                    if (w.OpenHandle())
                    {
                        var interfaces = w.EnumInterfaces();
                        if (interfaces != null && interfaces.Length >= 1)
                        {
                            foreach (var ifs in interfaces)
                            {
                                bool cachedInfo = false;
                                // Each interface is queried separately by its GUID. The cachedInfo
                                // flag is passed by reference and is not used afterwards.
                                var networks = w.GetAvailableNetworkList(ifs.interfaceGuid, ref cachedInfo);
                                if (networks != null && networks.Length >= 1)
                                {
                                    foreach (var network in networks)
                                    {
                                        // Null characters are removed from the SSID text before
                                        // the emptiness test, so a padded empty SSID counts as
                                        // empty.
                                        if (!string.IsNullOrEmpty(ManagedWlan.GetStringForSSID(network.dot11Ssid).Replace("\0", ""))
                                            && (network.flags & Wlan.WlanAvailableNetworkFlags.Connected) == Wlan.WlanAvailableNetworkFlags.Connected)
                                        {
                                            var quality = network.wlanSignalQuality;
                                            strength = quality.ToString();
                                            // The break ends only the network loop for this
                                            // interface. A connected network found on a later
                                            // interface replaces the value.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    w.CloseHandle();
                }
                catch (Exception) { }
                return strength;
            }
        }

        /// <summary>
        /// Returns "1" if a registry State value of 1 marks Bluetooth as installed, or if a WMI
        /// network adapter's connection id contains "bluetooth" (case ignored). It returns "0"
        /// otherwise.
        /// </summary>
        public string BluetoothStatus
        {
            get
            {
                //Method 1
                //SYSTEM\CurrentControlSet\Services\bthserv\Parameters\BluetoothControlPanelTasks REG_NAME BluetoothInstalled  [REG_DWORD]
                //SYSTEM\CurrentControlSet\Enum\USB  SubKey
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\bthserv\Parameters\BluetoothControlPanelTasks");
                if (key != null)
                {
                    object o = key.GetValue("State");
                    key.Close();
                    // The value is unboxed as int, so it must be stored as a DWORD. This first
                    // check runs outside the try block.
                    if (o != null && (int)o == 1)
                    {
                        return "1";
                    }
                }
                //Method 2
                try
                {
                    // The WMI fallback runs only when the registry check did not already return
                    // "1". Adapters without a connection id are excluded by the query itself.
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery("SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionId != NULL"));
                    foreach (ManagementObject item in searcher.Get())
                    {
                        string name = (string)item["NetConnectionId"];
                        if (name.ToLowerInvariant().Contains("bluetooth"))
                        {
                            return "1";
                        }
                    }
                }
                catch (Exception) { }
                return "0";
            }
        }

        /// <summary>
        /// Totals the size and free space of ready fixed drives, then formats them as size-unit
        /// plus free percentage. For example, 536870912000 bytes with 107374182400 free gives
        /// "500GB-20". No drives gives "0B-0", and any error gives an empty string.
        /// </summary>
        public string HDUsage
        {
            get
            {
                try
                {
                    long total = 0;
                    long free = 0;

                    foreach (var item in DriveInfo.GetDrives())
                    {
                        if (item.IsReady && item.DriveType == DriveType.Fixed)
                        {
                            total += item.TotalSize;
                            free += item.TotalFreeSpace;
                        }
                    }
                    // Integer division truncates the percentage, so 19.9 percent free is reported
                    // as 19. The zero test avoids dividing by zero when no fixed drive is ready.
                    long freePercentage = total != 0 ? free * 100 / total : 0;
                    string[] sizes = { "B", "KB", "MB", "GB", "TB" };
                    double len = total;
                    int order = 0;
                    // total is divided as a long, which drops the remainder, while len keeps the
                    // fractional value for display. So 1.5 TB still shows as "2TB".
                    while (order < sizes.Length && total >= 1024)
                    {
                        len = total / 1024d;
                        order++;
                        total = total / 1024;
                    }
                    return string.Format("{0:0}{1}-{2:0}", len, sizes[order], freePercentage);
                }
                catch (Exception) { return ""; }
            }
        }

        /// <summary>
        /// Lists each disk's WMI Status as text, for example "OK,Pred Fail". Disks with an empty
        /// Model are skipped, and "NA" is written when the Status is null.
        /// </summary>
        public string HDSmartStatus
        {
            get
            {
                string status = string.Empty;
                StringBuilder sb = new StringBuilder();

                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_Diskdrive");

                    foreach (ManagementObject hd in searcher.Get())
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In HDSmartStatus, model is:" + (hd["Model"] == null ? "" : hd["Model"].ToString()));
                            DebugLog.LogDebugMessage("In HDSmartStatus, Status is:" + (hd["Status"] == null ? "" : hd["Status"].ToString()));
                        }

                        object model = hd["Model"];
                        if (model != null && !String.IsNullOrEmpty(model.ToString()))
                        {
                            // Each entry gets a leading comma, and the Substring below removes the
                            // first one.
                            sb.Append("," + (hd["Status"] == null ? "NA" : hd["Status"].ToString()));
                        }
                    }
                    searcher.Dispose();
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in HDSmartStatus:" + ex.ToString());
                    }
                }

                string hdsmart = sb.ToString();
                // Only text longer than one character is trimmed, so with no disks the status
                // stays empty.
                if (hdsmart.Length > 1)
                {
                    status = hdsmart.Substring(1);
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("At last, the HDSmartStatus is:" + status);
                }
                return status;
            }
        }

        /// <summary>
        /// Returns "1" when recovery media appear to exist: either a marker file in System32, or an
        /// INI flag under Program Files whose MediaCreated value is "yes". Otherwise, or on error,
        /// it returns "0".
        /// </summary>
        public string RcvrMedia
        {
            get
            {
                string rm = "0";
                try
                {
                    if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"System32\Rebecca.dat")))
                    {
                        rm = "1";
                    }
                    else
                    {
                        string strProgram86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                        // An empty prefix from Set64BitPath means no 32-bit layer on this OS. The
                        // plain Program Files folder is then used, with any " (x86)" suffix
                        // removed from the name.
                        if (string.IsNullOrEmpty(Set64BitPath()))
                        {
                            strProgram86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                            if (strProgram86.IndexOf(" (x86)") > 0)
                            {
                                strProgram86 = strProgram86.Replace(" (x86)", "");
                            }
                        }
                        string tempPath = Path.Combine(strProgram86, @"Velvito-Packard\Recovery\RM.ini");
                        if (File.Exists(tempPath))
                        {
                            // The buffer holds 128 characters, which is the size passed to the INI
                            // read, so longer values are cut off.
                            StringBuilder defaultValue = new StringBuilder(128);
                            GetPrivateProfileString(
                               "RMCreator",
                               "MediaCreated",
                               "",
                               defaultValue,
                               128,
                               tempPath);
                            if (!string.IsNullOrEmpty(defaultValue.ToString()))
                            {
                                // The text is cut at the first null character, and only "yes" in
                                // any case sets the flag.
                                string value = defaultValue.ToString().Split('\0')[0];
                                if (!string.IsNullOrEmpty(value) && value.ToLowerInvariant() == "yes")
                                {
                                    rm = "1";
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }
                return rm;
            }
        }

        /// <summary>
        /// Returns "1" if any volume label contains "RECOVERY" or is exactly "FACTORY_IMAGE", with
        /// case ignored. It returns "0" otherwise or on error.
        /// </summary>
        public string RcvrPart
        {
            get
            {
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_Volume");
                    foreach (ManagementObject volume in searcher.Get())
                    {
                        string label = (string)volume["Label"];
                        if (!string.IsNullOrEmpty(label))
                        {
                            // The search stops at the first match.
                            if (label.ToUpper().Contains("RECOVERY") || label.ToUpper() == "FACTORY_IMAGE")
                            {
                                return "1";
                            }
                        }
                    }
                    searcher.Dispose();
                }
                catch (Exception) { }
                return "0";
            }
        }

        //Get the pcount value.
        /*
            ProductUsageDyn.xml is located under
                resources\Devices\<LocalPCSN>
            or
                LogFiles\Devices\<LocalPCSN>
             depending on HPHC's version

            e.g

            <?xml version="1.0" encoding="utf-8"?>
            <ProductUsageDyn>
                <PrinterSubunit>
                    <dd:PrintedImpressions>99</dd:PrintedImpressions>
                    <dd:TotalImpressions>176</dd:TotalImpressions>
                </PrinterSubunit>
            </ProductUsageDyn>


            In return:  Localpcount=176

        */

        public string Getpcount(string SerialNumber)
        {
            // The count stays 0 when the file is missing, the node is absent, the text is not an
            // integer, or anything throws. The result is always a decimal string.
            int pcount = 0;

            try
            {
                string commonLogFilesPath = DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "CommonLogPath").ToString();

                string filePath = string.Empty;
                // This PC reads the file directly under Devices in the common log folder. Other
                // devices read it from a subfolder named after their serial number.
                if (string.IsNullOrEmpty(SerialNumber) || GetLocalPCSn() == SerialNumber)
                {
                    //This is the local PC
                    filePath = commonLogFilesPath + @"Devices\ProductUsageDyn.xml";
                }
                else
                {
                    filePath = commonLogFilesPath + @"Devices\" + SerialNumber + @"\ProductUsageDyn.xml";
                }

                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With a null XmlResolver, the file's external references are not fetched
                    // during Load.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(filePath);

                    // The XPath matches only if the document's root and PrinterSubunit elements
                    // are in the namespace bound to the pudyn prefix. TotalImpressions must be in
                    // the one bound to dd.
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                    nsmgr.AddNamespace("pudyn", "http://www.hp.com/schemas/imaging/con/ledm/productusagedyn/2007/12/11");
                    nsmgr.AddNamespace("dd", "http://www.hp.com/schemas/imaging/con/dictionaries/1.0/");

                    XmlNodeList nodeList = xmlDoc.SelectNodes(@"pudyn:ProductUsageDyn/pudyn:PrinterSubunit/dd:TotalImpressions", nsmgr);
                    if (nodeList != null && nodeList.Count > 0)
                    {
                        // Only the first TotalImpressions node is read. If TryParse fails, it sets
                        // pcount back to 0.
                        Int32.TryParse(nodeList[0].InnerText, out pcount);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Throw exception when Try to get the pcount information:" + Environment.NewLine + ex.ToString());
                }
            }

            return pcount.ToString();
        }

        #region Dezide

        /// <summary>
        /// Returns the value named "dguidesession" plus the current session number from the
        /// per-user guide key. It returns empty when the number is negative or the key is missing.
        /// </summary>
        public string dguidesession
        {
            get
            {
                int dgNumber = SessionNumber;
                if (dgNumber < 0) return "";
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\HP\HPSF\Dezide");
                if (key != null)
                {
                    string value = (string)key.GetValue("dguidesession" + dgNumber, "");
                    key.Close();
                    return value;
                }
                return "";
            }
        }
        /// <summary>
        /// Same lookup as dguidesession, but for the "guidetitle" value with the current session
        /// number.
        /// </summary>
        public string guidetitle
        {
            get
            {
                int dgNumber = SessionNumber;
                if (dgNumber < 0) return "";
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\HP\HPSF\Dezide");
                if (key != null)
                {
                    string value = (string)key.GetValue("guidetitle" + dgNumber, "");
                    key.Close();
                    return value;
                }
                return "";
            }
        }
        /// <summary>
        /// Emits up to five recent sessions, numbered from newest. For example, a session number of
        /// 6 reads entries 6 down to 2 as guidesession0..4 and guidetitle0..4, while a number of 1
        /// gives only pairs 0 and 1.
        /// </summary>
        private string GetGuideSessions()
        {
            int dgNumber = SessionNumber;
            if (dgNumber < 0) return "";
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\HP\HPSF\Dezide");
            if (key == null) return "";
            StringBuilder sb = new StringBuilder();
            // i counts down through the stored indexes while c numbers the output. The loop stops
            // at index 0 or after five entries, whichever comes first.
            for (int i = dgNumber, c = 0; i >= 0 && c < 5; i--, c++)
            {
                string dguidesession = (string)key.GetValue("dguidesession" + i, "");
                string guidetitle = (string)key.GetValue("guidetitle" + i, "");
                // '+' is replaced as in State because it separates names from values. Missing
                // values are still written, as an empty value after '+'.
                dguidesession = dguidesession.Replace('+', '#');
                guidetitle = guidetitle.Replace('+', '#');
                // Only the first pair goes without a leading '|'. State adds its own separator
                // before this whole block.
                if (c == 0)
                {
                    sb.Append("guidesession" + c + "+" + dguidesession);
                    sb.Append("|guidetitle" + c + "+" + guidetitle);
                }
                else
                {
                    sb.Append("|guidesession" + c + "+" + dguidesession);
                    sb.Append("|guidetitle" + c + "+" + guidetitle);
                }
            }
            key.Close();
            return sb.ToString();
        }
        /// <summary>
        /// Returns the per-user "sessionnumber" value, or -1 when the key or value is missing.
        /// Every guide member treats a negative number as "no sessions".
        /// </summary>
        private int SessionNumber
        {
            get
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\HP\HPSF\Dezide");
                if (key != null)
                {
                    // The value is unboxed as int, so it must be stored as a DWORD.
                    int number = (int)key.GetValue("sessionnumber", -1);
                    key.Close();
                    return number;
                }
                return -1;
            }
        }

        #endregion

        #region HPHC = DC/HPA

        /// <summary>
        /// Registry prefix read from the shared properties once, when the class is first used. It
        /// is placed right after "Software\" in paths used by GetValue, GetProductNameOID, GetWSD
        /// and the OS property.
        /// </summary>
        public static string Wow6432Node = DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SharedCommon", "Set64BitPath").ToString();

        #endregion

        private bool Is64BitSystem
        {
            get
            {
                // Treats the OS as 64-bit when a notepad.exe exists in the Windows SysWOW64
                // folder.
                return File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\syswow64\notepad.exe");
            }
        }

        /// <summary>
        /// Returns the "Wow6432Node\" prefix on a 64-bit OS and an empty string otherwise, or on
        /// any error. Registry paths append "HP\..." right after it.
        /// </summary>
        private string Set64BitPath()
        {
            try
            {
                return Is64BitSystem ? "Wow6432Node\\" : "";
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Fills the serial number, product number and product name fields together. The serial
        /// comes from the registry first (SimulateSerial, then SerialNumber), then from WMI. The
        /// name and number come from WMI only.
        /// </summary>
        private void LoadProductInfo()
        {
            //try to get productname & SN from local reg
            RegistryKey key = null;
            try
            {
                string registryKeyPath = @"Software\" + Set64BitPath() + @"HP\HPActiveSupport\Devices";
                key = Registry.LocalMachine.OpenSubKey(registryKeyPath);
                if (key != null)
                {
                    // A non-empty SimulateSerial value takes priority over the real SerialNumber.
                    object v = key.GetValue("SimulateSerial");
                    if (v != null && !string.IsNullOrEmpty(v.ToString()))
                    {
                        _serialNumber = v.ToString();
                    }
                }
                // This check runs even when the key could not be opened. Registry errors are
                // logged, and the WMI lookup below still runs.
                if (string.IsNullOrEmpty(_serialNumber))
                {
                    object v = key.GetValue("SerialNumber");
                    if (v != null && !string.IsNullOrEmpty(v.ToString()))
                    {
                        _serialNumber = v.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Get SerialNumber with error: " + e.ToString());
                }
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
            //try to get productname & SN from wmi
            ManagementObjectSearcher wmi = new ManagementObjectSearcher("Select * from Win32_ComputerSystemProduct");
            try
            {
                foreach (ManagementObject o in wmi.Get())
                {
                    // With several WMI rows, the last non-null Name wins.
                    if (o["Name"] != null)
                    {
                        _productName = o["Name"].ToString();
                    }
                    // WMI is consulted for the serial only when the registry supplied none. The
                    // BIOS query is tried when IdentifyingNumber is empty.
                    if (string.IsNullOrEmpty(_serialNumber))
                    {
                        if (o["IdentifyingNumber"] != null && !string.IsNullOrEmpty(o["IdentifyingNumber"].ToString()))
                        {
                            _serialNumber = o["IdentifyingNumber"].ToString();
                        }
                        else
                        {
                            ManagementObjectSearcher wmi2 = new ManagementObjectSearcher("Select * from Win32_BIOS");
                            foreach (ManagementObject o2 in wmi2.Get())
                            {
                                _serialNumber = o2["SerialNumber"].ToString();
                            }
                            wmi2.Dispose();
                        }
                    }
                    // When SKUNumber is empty, SystemSKU is read from root\wmi instead, with the
                    // last row winning.
                    if (o["SKUNumber"] != null && !string.IsNullOrEmpty(o["SKUNumber"].ToString()))
                    {
                        _productNumber = o["SKUNumber"].ToString();
                    }
                    else
                    {
                        ManagementObjectSearcher wmi3 = new ManagementObjectSearcher(@"root\wmi", "Select * from MS_SystemInformation");
                        foreach (ManagementObject o3 in wmi3.Get())
                        {
                            _productNumber = o3["SystemSKU"].ToString();
                        }
                        wmi3.Dispose();
                    }
                }
            }
            catch (Exception e2)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Get SerialNumber/ProductName/ProductNumber with error: " + e2.ToString());
                }
            }
            finally
            {
                // The searcher is disposed in the finally block even when a query inside the loop
                // throws.
                if (wmi != null)
                {
                    wmi.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs a WMI query in root\&lt;nSpace&gt; on the local machine and returns the collection,
        /// or null when setting up the query throws.
        /// </summary>
        private ManagementObjectCollection wmiCall(string nSpace, string query)
        {
            try
            {
                ManagementScope ms = new ManagementScope("\\\\localhost\\root\\" + nSpace);
                ObjectQuery oq = new ObjectQuery(query);
                ManagementObjectSearcher mos = new ManagementObjectSearcher(ms, oq);
                // Errors found only while the collection is enumerated are not caught here; they
                // surface in the caller's foreach.
                return mos.Get();
            }
            catch { return null; }
        }

        #endregion
    }
}
