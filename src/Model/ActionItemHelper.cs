/*
 * Counts outstanding critical and recommended items and returns them as a "critical-recommended"
 * string such as "2-1". GetActiveCheckCount reads the host application's version and paths through
 * DynamicInvoke and then picks one of three sources. From version 8.5 it asks a service interface
 * for update action items and counts them by reflected properties. For 8.4 it decrypts a health
 * check XML through that service, and for older versions it loads the same XML directly. In the
 * XML paths each issue passes through IsIgnoredIssue, which checks persistence, failed and pending
 * XML files in a fixed folder plus a retry limit from GetRetryTimes. These helpers reload their
 * files on every call, so nothing is cached between issues.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace ContactTechnicalSupport.Model
{
    internal class ActionItemHelper
    {
        /// <summary>
        /// Folder for the persistence, failed and pending files. It is separate from the logs path
        /// obtained at run time, which is where the health check XML is read.
        /// </summary>
        private static String _LogsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\HP\\HP Support Framework\\";

        #region

        private static bool Is64BitSystem
        {
            get
            {
                // Detects a 64-bit Windows by whether a file exists in the WOW64 system folder.
                return File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\syswow64\notepad.exe");
            }
        }

        private static String Set64BitPath()
        {
            try
            {
                // Returns a registry subkey prefix on 64-bit systems, and an empty string
                // otherwise or on any error. In this class only its emptiness is tested.
                return Is64BitSystem ? @"Wow6432Node\" : "";
            }
            catch
            {
                return "";
            }
        }

        #endregion

        //Summary:Get the issue's count base on the HP Support Assistant version
        internal static string GetActiveCheckCount()
        {
            int iMajor = 0;
            int iMinor = 0;
            List<string> listCritical = new List<string>();
            List<string> listRecommend = new List<string>();
            string strHPSAVersion = string.Empty;
            string strLogsPath = string.Empty;
            string actionLogsPath = string.Empty;
            try
            {
                // Each value is read from a static property of a type in another assembly through
                // DynamicInvoke. If any call throws, paths read so far are kept and the version
                // falls back to a fixed 8.7 value, which selects the service branch below.
                strLogsPath = DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "LogsPath", null, null, true, true).ToString();
                actionLogsPath = DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "ActionLogsPath", null, null, true, true).ToString();
                // The version is the file version of the executable found under the main
                // application path.
                strHPSAVersion = FileVersionInfo.GetVersionInfo((DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "MainAppPath", null, null, true, true)).ToString() + "HPSF.exe").FileVersion;
            }
            catch
            {
                strHPSAVersion = "8.7.1.1";
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In PCStateData, The HPSA version is " + strHPSAVersion, DebugLog.IndentType.None);
            }

            // strHPSAVersion is expected to be in the form w.x, w.x.y, or w.x.y.z
            // so the first array item is the major and the second array item is minor
            string[] strVersions = strHPSAVersion.Split('.');
            // A version with fewer than two dot-separated parts skips all counting, so the method
            // returns "0-0".
            if (strVersions.Length >= 2)
            {
                // An unparsable major part defaults to 8 and an unparsable minor part to 5. With
                // both defaulted, the service branch is taken.
                if (!System.Int32.TryParse(strVersions[0], out iMajor))
                {
                    iMajor = 8;  // this may not be the correct version
                }

                if (!System.Int32.TryParse(strVersions[1], out iMinor))
                {
                    iMinor = 5;  // this may not be the correct version
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, The Major version of HPSA is " + iMajor.ToString() + ", The Minor version of HPSA is " + iMinor.ToString(), DebugLog.IndentType.None);
                }

                int iCriticalCount = 0;
                int iRecommendedCount = 0;

                // Example: "9.0" and "8.5" take this branch, "8.4" takes the next one, and "8.3"
                // and "7.9" take the last one.
                if (iMajor > 8 || (iMajor == 8 && iMinor >= 5))
                {
                    try
                    {
                        string serviceManager = "HP.SupportFramework.ServiceManager";
                        string serviceInterface = "HP.SupportFramework.ServiceManager.Interfaces.ServiceInterface";
                        object objServiceManager;
                        // Instance is read first and passed as the target of GetAllActionItems, so
                        // the list comes from that one instance.
                        objServiceManager = DynamicInvoke.Invoke(serviceManager, serviceInterface, "Instance", null, null, false, false);
                        IList actionList = (IList)DynamicInvoke.Invoke(serviceManager, serviceInterface, "GetAllActionItems", new object[] { (int)AppProperties.ActionTypes.UPDATEACTION }, objServiceManager, true, false);
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage(@"In PCStateData, The actions's count is " + actionList.Count, DebugLog.IndentType.None);
                        }

                        // Properties are looked up by reflection on each item's own type. A
                        // missing or null property leaves its string empty, which can stop the
                        // item from being counted.
                        foreach (var item in actionList)
                        {
                            string strActionType = "";
                            var itemActionType = item.GetType().GetProperty("ActionType");
                            if (itemActionType != null && itemActionType.GetValue(item) != null)
                            {
                                strActionType = itemActionType.GetValue(item).ToString();
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage(@"In PCStateData, the ActionType is " + strActionType, DebugLog.IndentType.None);
                                }
                            }

                            string strActionCanbedetected = "";
                            var itemActionCanbedetected = item.GetType().GetProperty("CanBeDetected");
                            if (itemActionCanbedetected != null && itemActionCanbedetected.GetValue(item) != null)
                            {
                                strActionCanbedetected = itemActionCanbedetected.GetValue(item).ToString();
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage(@"In PCStateData, the CanBeDetected is " + strActionCanbedetected, DebugLog.IndentType.None);
                                }
                            }

                            var itemActivity = item.GetType().GetProperty("Activity");
                            string strActivity = "";
                            if (itemActivity != null && itemActivity.GetValue(item) != null)
                            {
                                strActivity = itemActivity.GetValue(item).ToString();
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage(@"In PCStateData, the Activity is " + strActivity, DebugLog.IndentType.None);
                                }
                            }

                            var itemActionImportance = item.GetType().GetProperty("ActionImportance");
                            string strActionImportance = "";
                            if (itemActionImportance != null && itemActionImportance.GetValue(item) != null)
                            {
                                strActionImportance = itemActionImportance.GetValue(item).ToString();
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage(@"In PCStateData, the ActionImportance is " + strActionImportance, DebugLog.IndentType.None);
                                }
                            }

                            // An item counts only if all of these hold: its trimmed activity is
                            // empty, deleted or postponed (any case); ActionType is exactly
                            // Update; CanBeDetected reads true in any case; and the trimmed
                            // importance is exactly Critical or Recommended.
                            if (String.IsNullOrEmpty(strActivity.Trim()) || strActivity.Trim().ToLower() == "deleted" || strActivity.Trim().ToLower() == "postponed")
                            {
                                if (strActionType == "Update" && strActionCanbedetected.ToLower() == "true")
                                {

                                    if (strActionImportance.Trim() == "Critical")
                                    {
                                        iCriticalCount++;
                                    }

                                    if (strActionImportance.Trim() == "Recommended")
                                    {
                                        iRecommendedCount++;
                                    }
                                }
                            }
                        }
                        // This branch returns raw counts and skips the duplicate-title removal
                        // that the XML branches get at the end.
                        var result = iCriticalCount.ToString() + "-" + iRecommendedCount.ToString();
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage(@"In PCStateData, The HPSA is 8.5 the result is " + result, DebugLog.IndentType.None);
                        }
                        return result;
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage(@"In PCStateData, Exception when get the Active counts for 8.5+:" + ex.ToString(), DebugLog.IndentType.None);
                        }

                        // On an exception the counts gathered before it are still returned, so the
                        // result may be partial.
                        return iCriticalCount.ToString() + "-" + iRecommendedCount.ToString();
                    }
                }
                else if (iMajor >= 8 && iMinor >= 4)
                {
                    try
                    {
                        if (File.Exists(strLogsPath + "HealthCheckAC.xml"))
                        {
                            string strServiceManager = "HP.SupportFramework.ServiceManager";
                            string strServiceInterface = "HP.SupportFramework.ServiceManager.Interfaces.ServiceInterface";
                            object objServiceManager;
                            objServiceManager = DynamicInvoke.Invoke(strServiceManager, strServiceInterface, "Instance", null, null, false, false);
                            // Here the file is encrypted. The service's DecryptFile returns XML
                            // text, which is then parsed with LoadXml.
                            string strACMemoryDoc = (string)DynamicInvoke.Invoke(strServiceManager, strServiceInterface, "DecryptFile", new string[] { strLogsPath + "HealthCheckAC.xml" }, objServiceManager, true, false);

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage(@"The decrypted HealthCheckAC.xml for 8.4:" + strACMemoryDoc, DebugLog.IndentType.None);
                            }
                            XmlDocument xmlDocument = new XmlDocument();
                            // A null XmlResolver stops the parser from resolving external
                            // resources such as DTDs during loading.
                            xmlDocument.XmlResolver = null;
                            xmlDocument.LoadXml(strACMemoryDoc);

                            XmlDocument persistanceFileTmp = null;
                            // The persistence file is optional. When it is absent, null is passed
                            // on and IsIgnoredIssue skips the persistence checks.
                            if (File.Exists(_LogsPath + "HC_Persistance.xml"))
                            {
                                persistanceFileTmp = new XmlDocument();
                                persistanceFileTmp.XmlResolver = null;
                                persistanceFileTmp.Load(_LogsPath + "HC_Persistance.xml");
                            }
                            XmlNodeList xnlIssueList = xmlDocument.SelectNodes("HC_ACheck/ISSUE");
                            for (int i = 0; i < xnlIssueList.Count; i++)
                            {
                                // An ISSUE with no GUID attribute or no STATUS child throws, which
                                // ends the loop. The titles collected so far still reach the final
                                // count.
                                string strGUID = xnlIssueList[i].Attributes["GUID"].Value;
                                string strStatus = xnlIssueList[i].SelectSingleNode("STATUS").InnerText;
                                if (!IsIgnoredIssue(strGUID, persistanceFileTmp, false))
                                {
                                    bool isFreeInfo = xnlIssueList[i].SelectSingleNode("FREEINFO/TYPE") != null;
                                    // a freeinfo issue has its severity and title under FREEINFO, a detected issue has them on itself
                                    string strInfoPath = isFreeInfo ? "FREEINFO/" : "";
                                    // An issue counts when its status is Detected or when it has
                                    // FREEINFO/TYPE. SEVERITY Alert adds its title to the critical
                                    // list and Warning to the recommended list; any other severity
                                    // is skipped.
                                    if (strStatus == "Detected" | isFreeInfo)
                                    {
                                        // freeinfo issues are also threated as unhandled issue
                                        if (xnlIssueList[i].SelectSingleNode(strInfoPath + "SEVERITY") != null && xnlIssueList[i].SelectSingleNode(strInfoPath + "SEVERITY").InnerText == "Alert")
                                        {
                                            listCritical.Add(xnlIssueList[i].SelectSingleNode(strInfoPath + "TITLE").InnerText);
                                        }
                                        else if (xnlIssueList[i].SelectSingleNode(strInfoPath + "SEVERITY") != null && xnlIssueList[i].SelectSingleNode(strInfoPath + "SEVERITY").InnerText == "Warning")
                                        {
                                            listRecommend.Add(xnlIssueList[i].SelectSingleNode(strInfoPath + "TITLE").InnerText);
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
                            DebugLog.LogDebugMessage(@"In PCStateData, Exception when get the Active counts for 8.4:" + ex.ToString(), DebugLog.IndentType.None);
                        }
                    }
                }
                else
                {
                    try
                    {
                        if (File.Exists(strLogsPath + "HealthCheckAC.xml"))
                        {
                            XmlDocument xmlDocument = new XmlDocument();
                            xmlDocument.XmlResolver = null;
                            // In this branch the file is loaded straight from disk, without the
                            // decryption step used for 8.4.
                            xmlDocument.Load(strLogsPath + "HealthCheckAC.xml");

                            XmlDocument persistanceFileTmp = null;
                            if (File.Exists(_LogsPath + "HC_Persistance.xml"))
                            {
                                persistanceFileTmp = new XmlDocument();
                                persistanceFileTmp.XmlResolver = null;
                                persistanceFileTmp.Load(_LogsPath + "HC_Persistance.xml");
                            }
                            XmlNodeList xnlIssueList = xmlDocument.SelectNodes("HC_ACheck/ISSUE");
                            for (int i = 0; i < xnlIssueList.Count; i++)
                            {
                                string strGUID = xnlIssueList[i].Attributes["GUID"].Value;
                                string strStatus = xnlIssueList[i].SelectSingleNode("STATUS").InnerText;
                                if (!IsIgnoredIssue(strGUID, persistanceFileTmp, false))
                                {
                                    bool isFreeInfo = xnlIssueList[i].SelectSingleNode("FREEINFO/TYPE") != null;
                                    // a freeinfo issue has its severity and title under FREEINFO, a detected issue has them on itself
                                    string strInfoPath = isFreeInfo ? "FREEINFO/" : "";
                                    if (strStatus == "Detected" | isFreeInfo)
                                    {
                                        // freeinfo issues are also threated as unhandled issue
                                        if (xnlIssueList[i].SelectSingleNode(strInfoPath + "SEVERITY") != null && xnlIssueList[i].SelectSingleNode(strInfoPath + "SEVERITY").InnerText == "Alert")
                                        {
                                            listCritical.Add(xnlIssueList[i].SelectSingleNode(strInfoPath + "TITLE").InnerText);
                                        }
                                        else if (xnlIssueList[i].SelectSingleNode(strInfoPath + "SEVERITY") != null && xnlIssueList[i].SelectSingleNode(strInfoPath + "SEVERITY").InnerText == "Warning")
                                        {
                                            listRecommend.Add(xnlIssueList[i].SelectSingleNode(strInfoPath + "TITLE").InnerText);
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
                            DebugLog.LogDebugMessage(@"In PCStateData, Exception when get the Active counts for version before 8.4:" + ex.ToString(), DebugLog.IndentType.None);
                        }
                    }

                }
            }
            // Duplicate titles count once. Example: critical titles A, A, B and recommended title
            // C give "2-1".
            var listCriticalNoDup = (from d in listCritical select d).Distinct();
            var listRecommendNoDup = (from d in listRecommend select d).Distinct();
            return listCriticalNoDup.Count() + "-" + listRecommendNoDup.Count();
        }



        //Summary:Check the issue is Ignored
        private static bool IsIgnoredIssue(string guid, XmlDocument persistanceFile, bool includePending)
        {
            // An issue is ignored if any of three checks holds: it is failed; it is pending
            // (checked only when includePending is false); or the persistence file defers or
            // removes it.
            bool rtn = false;
            bool isFailed = false;
            bool isPending = false;
            // The retry limit comes from GetRetryTimes, which yields 3 when the configuration
            // can't be read.
            System.Nullable<int> nRetryTimes = GetRetryTimes();
            int iMaxRetryTimes = 2;

            if (nRetryTimes.HasValue)
            {
                iMaxRetryTimes = nRetryTimes.Value;
            }
            // isFailed is true when the GUID is listed in the failed file, or when its Retry
            // attribute there reaches the limit.
            isFailed = IsFailedIssue(guid) || GetFailedIssueRetryCount(guid) >= iMaxRetryTimes;

            if (!includePending)
            {
                isPending = IsPendingIssue(guid);
            }

            // Matches a GUID element whose Value attribute is exactly equal to the given GUID
            // string.
            if (persistanceFile != null && persistanceFile.DocumentElement.SelectSingleNode("GUID[@Value='" + guid + "']") != null)
            {
                XmlNode node = persistanceFile.DocumentElement.SelectSingleNode("GUID[@Value='" + guid + "']");
                var dtfi = new CultureInfo("en-US").DateTimeFormat;
                // today is midnight of the local date, so the comparison below works in whole
                // days.
                var today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, dtfi.Calendar);
                // The date is parsed with the invariant culture. A missing or unparsable Date
                // throws out to the caller's catch.
                var persistanceDate = DateTime.Parse(node.Attributes["Date"].Value, System.Globalization.CultureInfo.InvariantCulture);
                string activity = node.Attributes["Activity"] == null || string.IsNullOrEmpty(node.Attributes["Activity"].Value) ? "" : node.Attributes["Activity"].Value.ToLowerInvariant();
                // An entry with no Activity attribute and a date more than five years ahead is
                // treated as deleted.
                if ((node.Attributes["Activity"] == null) && (persistanceDate > today.AddYears(5)))
                {
                    activity = "deleted";
                }
                if (activity == "installedinpostponedlist" && IsFailedIssue(guid))
                {
                    isFailed = true;
                }
                // Example: an entry dated tomorrow stays ignored until that day passes. An entry
                // dated today or earlier is ignored only when its activity is deleted or
                // installedinpostponedlist.
                rtn = (new DateTime(persistanceDate.Year, persistanceDate.Month, persistanceDate.Day) > today || activity == "deleted" || activity == "installedinpostponedlist");
            }
            return rtn || isFailed || isPending;
        }

        /// <summary>
        /// Reads the retry limit from an XML resource embedded in a configuration assembly. Any
        /// failure returns 3, including a missing assembly, resource or element, or a non-numeric
        /// value.
        /// </summary>
        public static System.Nullable<int> GetRetryTimes()
        {
            try
            {
                string strConfigDLLPath = "";
                string strAppPath = DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "MainAppPath", null, null, true, true).ToString();
                if (!String.IsNullOrEmpty(strAppPath))
                {
                    strConfigDLLPath = Path.Combine(strAppPath, "Resources\\HPSF_Config.dll");
                }

                // With no application path, the assembly is looked for under Program Files. On a
                // 32-bit system that is the ProgramFiles folder with " (x86)" stripped; on a
                // 64-bit system it is the x86 Program Files folder.
                if (string.IsNullOrEmpty(strConfigDLLPath))
                {
                    string strCommonProgramFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                    if (String.IsNullOrEmpty(Set64BitPath()))
                    {
                        strCommonProgramFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                        if (strCommonProgramFilesPath.IndexOf(" (x86)") > 0)
                        {
                            strCommonProgramFilesPath = strCommonProgramFilesPath.Replace(" (x86)", "");
                        }
                    }
                    strConfigDLLPath = Path.Combine(strCommonProgramFilesPath, @"HP\HP Support Framework\Resources\HPSF_Config.dll");

                }
                // Assembly.LoadFile loads the configuration assembly into this process, and its
                // embedded XML resource is read as text.
                Stream strmHPSF_Config = Assembly.LoadFile(strConfigDLLPath).GetManifestResourceStream("HPSF_Config.HPSF_CONFIG.xml");
                StreamReader srHPSF_CONFIG = new StreamReader(strmHPSF_Config);
                XmlDocument xmlHPSF_CONFIG = new XmlDocument();
                xmlHPSF_CONFIG.LoadXml(srHPSF_CONFIG.ReadToEnd());
                srHPSF_CONFIG.Close();
                srHPSF_CONFIG.Dispose();
                strmHPSF_Config.Close();
                strmHPSF_Config.Dispose();
                // Takes the retry element under Analysis in the first MAINTAIN element and
                // converts its text to an int.
                return Convert.ToInt32(xmlHPSF_CONFIG.SelectNodes("/HPSF_CONFIG/MAINTAIN")[0]["Analysis"]["HPSFRetry"].InnerText);
            }
            catch { }
            return 3;
        }

        /// <summary>
        /// Loads the failed file again on each call. A load error is not caught here and reaches
        /// the caller.
        /// </summary>
        private static bool IsFailedIssue(string strGuid)
        {
            if (File.Exists(_LogsPath + "HPSF_Failed.xml"))
            {
                XmlDocument xdFailed = new XmlDocument();
                xdFailed.XmlResolver = null;
                xdFailed.Load(_LogsPath + "HPSF_Failed.xml");
                if (xdFailed.DocumentElement.SelectSingleNode("GUID[@Value='" + strGuid + "']") != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the Retry attribute for the GUID. Returns 0 when the file or entry is missing,
        /// the attribute is absent, or it is not a number.
        /// </summary>
        private static int GetFailedIssueRetryCount(string strGuid)
        {
            try
            {
                if (File.Exists(_LogsPath + "HPSF_Failed.xml"))
                {
                    XmlDocument xdFailed = new XmlDocument();
                    xdFailed.XmlResolver = null;
                    xdFailed.Load(_LogsPath + "HPSF_Failed.xml");
                    if (xdFailed.DocumentElement.SelectSingleNode("GUID[@Value='" + strGuid + "']") != null)
                    {
                        return Convert.ToInt32(xdFailed.DocumentElement.SelectSingleNode("GUID[@Value='" + strGuid + "']").Attributes["Retry"].Value);
                    }
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Same lookup as IsFailedIssue, but against the pending file; load errors propagate to the
        /// caller.
        /// </summary>
        private static bool IsPendingIssue(string strGuid)
        {
            if (File.Exists(_LogsPath + "HPSF_Pending.xml"))
            {
                XmlDocument xdPending = new XmlDocument();
                xdPending.XmlResolver = null;
                xdPending.Load(_LogsPath + "HPSF_Pending.xml");
                if (xdPending.DocumentElement.SelectSingleNode("GUID[@Value='" + strGuid + "']") != null)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
