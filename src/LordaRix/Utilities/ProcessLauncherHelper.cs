/*
 * Opens web pages in the user's browser and builds the support redirector link. LaunchRedirector
 * gathers product data, language and country into a query string and appends it to the redirector
 * base address from getRedirectorURL. LaunchRedirectorProcess and LaunchURL instead run the
 * browser found by getDefaultBrowser with the address as its argument. The base address comes from
 * the registry when set, with a fixed default otherwise. Every public method swallows all
 * exceptions, so a failed launch is silent to callers.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Globalization;
using System.Diagnostics;
using Microsoft.Win32;
using ContactTechnicalSupport.Model;
using IXVEVO.SupportFramework.Common.Utilities;

namespace LordaRix.Utilities
{
    class ProcessLauncherHelper
    {
        /// <summary>
        /// Launch local process.
        /// </summary>
        /// <param name="info"></param>
        public static void LaunchProcess(ProcessStartInfo info)
        {
            try
            {
                // A null info does nothing, and a failed start is ignored, so the caller gets no
                // sign in either case.
                if (info != null)
                {
                    Process localprocess = new Process();
                    localprocess.StartInfo = info;
                    localprocess.Start();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Open the redirector URL with the given arguments in the default browser.
        /// The URL is read from the registry if set, otherwise the global URL is used.
        /// </summary>
        /// <param name="args"></param>
        public static void LaunchRedirectorProcess(string args)
        {
            try
            {
                // args is appended directly after the base address, so it is expected to carry the
                // query part, for example "?PNumber=...". Null or empty args launch nothing.
                if (!string.IsNullOrEmpty(args))
                {
                  
                    Process subProc = new Process();
                    // The browser executable is started with the full address as its command-line
                    // argument.
                    subProc.StartInfo.FileName = getDefaultBrowser();
                    subProc.StartInfo.Arguments = getRedirectorURL() + args;
                    subProc.Start();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Get the redirector URL
        /// </summary>
        /// <returns></returns>
        internal static string getRedirectorURL()
        {
            //try to get redirect location from registry
            try
            {
                // The RedirectServer value under this HKLM key overrides the built-in address; the
                // key path gets the Wow6432Node prefix on a 64-bit OS.
                RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\" + PathHelper.set64BitPath() + "HP\\DORDALIOTest");
                if (key != null)
                {
                    object value = key.GetValue("RedirectServer");
                    key.Close();
                    if (value == null)
                    {
                        return "https://redirector.example/Common/npcRedirectorPage.asp";
                    }
                    else
                    {
                        // A value that is not a string makes this cast throw, and the catch then
                        // returns the default address.
                        return (string)value;
                    }
                }
                else
                {
                    return "https://redirector.example/Common/npcRedirectorPage.asp";
                }
            }
            catch
            {
                return "https://redirector.example/Common/npcRedirectorPage.asp";
            }
        }

        /// <summary>
        /// Gets the default browser.
        /// </summary>
        /// <returns>Returns the default browser name to be executed</returns>
        private static string getDefaultBrowser()
        {
            // Reads the command registered for the HTTP protocol, lowercases it and drops its
            // quotes, then keeps everything up to and including the last ".exe".
            string browserPath = string.Empty;
            RegistryKey browserKey = null;

            try
            {
                browserKey = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false);
                browserPath = browserKey.GetValue(null).ToString().ToLowerInvariant().Replace("\"", "");

                if (browserPath.Contains(".exe"))
                {
                    // For example, "C:\Apps\Browser\browser.exe" -- "%1" becomes
                    // c:\apps\browser\browser.exe, which cuts off the switches and the
                    // placeholder.
                    browserPath = browserPath.Substring(0, browserPath.LastIndexOf(".exe") + 4);
                }
                else
                {
                    browserPath = "iexplore";
                }
            }
            catch
            {
                // A missing key makes GetValue throw on null, which lands here with the same
                // fallback as a command without ".exe".
                browserPath = "iexplore";
            }
            finally
            {
                // Closed in finally so the key handle is released on both the success path and the
                // fallback paths.
                if (browserKey != null)
                {
                    browserKey.Close();
                }
            }

            return browserPath;
        }

        /// <summary>
        /// Maps the current UI culture to one of a fixed set of language-country codes, keyed on
        /// the two-letter prefix of the lowercased culture name.
        /// </summary>
        public static string UILanguageFromThread
        {
            get
            {
                string cultureName = System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower();

                // The invariant culture has an empty name, which takes the else branch and yields
                // "en-US".
                if (!string.IsNullOrEmpty(cultureName))
                {
                    switch (cultureName.Substring(0, 2))
                    {
                        case "ar": { return "ar-SA"; }
                        case "bg": { return "bg-BG"; }
                        // Catalan, Galician and Basque all map to Spanish (Spain).
                        case "ca":
                        case "gl":
                        case "eu": { return "es-ES"; }
                        case "pt":
                            {
                                // Only Brazilian Portuguese keeps its region; "pt-pt" or a bare
                                // "pt" gives "pt-PT".
                                if (cultureName == "pt-br")
                                {
                                    return "pt-BR";
                                }
                                else
                                {
                                    return "pt-PT";
                                }
                            }
                        case "cs": { return "cs-CZ"; }
                        case "da": { return "da-DK"; }
                        case "et": { return "et-EE"; }
                        case "nl": { return "nl-NL"; }
                        case "en": { return "en-US"; }
                        case "fi": { return "fi-FI"; }
                        case "fr": { return "fr-FR"; }
                        case "de": { return "de-DE"; }
                        case "el": { return "el-GR"; }
                        case "he": { return "he-IL"; }
                        case "hr": { return "hr-HR"; }
                        case "hu": { return "hu-HU"; }
                        case "it": { return "it-IT"; }
                        case "ja": { return "ja-JP"; }
                        case "ko": { return "ko-KR"; }
                        case "lt": { return "lt-LT"; }
                        case "lv": { return "lv-LV"; }
                        // All Norwegian variants, including Nynorsk, map to "nb-NO".
                        case "nb":
                        case "no":
                        case "nn": { return "nb-NO"; }
                        case "pl": { return "pl-PL"; }
                        case "ro": { return "ro-RO"; }
                        case "ru": { return "ru-RU"; }
                        case "sk": { return "sk-SK"; }
                        case "sl": { return "sl-SI"; }
                        case "sr": { return "sr-BA"; }
                        case "zh":
                            {
                                // Mainland, Hong Kong and Taiwan keep their regions; other names
                                // such as "zh-sg" or "zh-hans" fall back to "zh-CN".
                                if (cultureName == "zh-cn")
                                {
                                    return "zh-CN";
                                }
                                else if (cultureName == "zh-hk")
                                {
                                    return "zh-HK";
                                }
                                else if (cultureName == "zh-tw")
                                {
                                    return "zh-TW";
                                }
                                else
                                {
                                    return "zh-CN";
                                }
                            }
                        case "es": { return "es-ES"; }
                        case "sv": { return "sv-SE"; }
                        case "th": { return "th-TH"; }
                        case "tr": { return "tr-TR"; }
                        case "uk": { return "uk-UA"; }
                        // Any language not listed here, for example "vi-vn", falls back to
                        // "en-US".
                        default: { return "en-US"; }
                    }
                }
                else
                {
                    return "en-US";
                }
            }
        }

        /// <summary>
        /// Launch new Redirector
        /// </summary>
        /// <param name="Context"></param>
        public static void LaunchRedirector(string Context)
        {
            // Builds the redirector query and opens it. Nothing happens when Context is null or
            // empty or when no system-information object is returned. Any exception, including a
            // missing ProductNumber or ProductName property, abandons the launch silently.
            string PNumber = string.Empty;
            string PName = string.Empty;
            string LangCode = string.Empty;
            string CountryCode = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(Context))
                {
                    // The returned object is read only through reflection below, so its type is
                    // never referenced at compile time.
                    object hpsi = DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.SystemInformation.HPSystemInformation", null, null, null, false, true);

                    if (hpsi != null)
                    {
                        string lang = string.Empty;

                        // Get the language.
                        try
                        {
                            // This path adds Wow6432Node when the process itself is 64-bit,
                            // whereas set64BitPath checks the operating system.
                            RegistryKey hphcKey = Registry.LocalMachine.OpenSubKey("Software\\" + (IntPtr.Size == 8 ? "Wow6432Node\\" : "") + "HP\\HPActiveSupport\\HPHC");
                            if (hphcKey != null)
                            {
                                lang = hphcKey.GetValue("Lang", "").ToString();
                                hphcKey.Close();
                            }

                            Regex re = new Regex(@"[a-zA-Z0-9]{2}-[a-zA-Z0-9]{2}");
                            // The registry language must be exactly five characters in the xx-yy
                            // shape, for example "de-DE". Anything else, including the empty value
                            // left by a missing key, switches to the thread's UI language.
                            if (lang.Length != 5 || !re.IsMatch(lang))
                            {
                                lang = UILanguageFromThread;
                            }
                        }
                        catch
                        {
                            lang = UILanguageFromThread;
                        }

                        // Get the product number.
                        PNumber = hpsi.GetType().GetProperty("ProductNumber").GetValue(hpsi, null).ToString();

                        // Get the product name.
                        PName = hpsi.GetType().GetProperty("ProductName").GetValue(hpsi, null).ToString();

                        // Get the LangCode.
                        LangCode = lang.Substring(0, lang.IndexOf("-"));

                        // Get the CountryCode.
                        CountryCode = lang.Substring(lang.LastIndexOf("-") + 1, 2);

                        // Get the product line.
                        string productLine = "";
                        try
                        {
                            RegistryKey hpaKey = Registry.LocalMachine.OpenSubKey("Software\\" + PathHelper.set64BitPath() + "HP\\HPActiveSupport");
                            if (hpaKey != null)
                            {
                                string strPL = (string)hpaKey.GetValue("ProductLine", "");
                                hpaKey.Close();
                                // ProductLine must have at least 11 characters; the two characters
                                // at positions 9 and 10 become PL, and otherwise PL stays empty.
                                if (!string.IsNullOrEmpty(strPL) && strPL.Length >= 11)
                                {
                                    productLine = strPL.Substring(9, 2);
                                }
                            }
                        }
                        catch (System.Exception)
                        { }

                        try
                        {
                            // A two-letter user location from the support framework replaces the
                            // country taken from the language code.
                            string strCC = DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SharedCommon", "UserLocation", null, null, true, true).ToString();
                            if (!string.IsNullOrEmpty(strCC) && strCC.Length == 2)
                            {
                                CountryCode = strCC;
                            }
                        }
                        catch
                        { }

                        // A country code from Parser takes precedence over both earlier sources,
                        // so the order of these overrides decides which country is sent.
                        if (Parser.IsUsingCCC && !string.IsNullOrEmpty(Parser.GetCCC()))
                        {
                            CountryCode = Parser.GetCCC();
                        }

                        // Product number and name are URL-encoded so that spaces or symbols in
                        // them do not break the query.
                        string qstring = "?PNumber=" + HttpUtility.UrlEncode(PNumber);

                        if (Parser.IsSendingSerialNumber)
                        {
                            // An explicit serial number from Parser is used when present;
                            // otherwise it is read from PCStateData.
                            if (string.IsNullOrEmpty(Parser.serialNumber))
                            {
                                qstring += "&SerialNumber=" + new PCStateData().SerialNumber;
                            }
                            else
                            {
                                qstring += "&SerialNumber=" + Parser.serialNumber;
                            }
                        }

                        qstring += "&PName=" + HttpUtility.UrlEncode(PName) + "&PL=" + productLine + "&Country=" + CountryCode + "&Lang=" + LangCode + "&Context=" + Context;

                        if (!string.IsNullOrEmpty(Parser.search))
                        {
                            // Search text is URL-encoded unless Parser.doNotneedencode is set, in
                            // which case it is appended as given.
                            qstring += "&Search=" + (Parser.doNotneedencode ? Parser.search : HttpUtility.UrlEncode(Parser.search));
                        }

                        // The full query, including any serial number, is written to the debug log
                        // only when debug logging is on.
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In ProcessLauncherHelper, the query is:" + qstring, DebugLog.IndentType.None);
                        }

                        // Passing an address string to Process.Start lets the shell open it with
                        // the registered handler, unlike LaunchURL, which starts the browser
                        // executable by name.
                        Process.Start(getRedirectorURL() + qstring);
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Launch the URL.
        /// </summary>
        /// <param name="url"></param>
        public static void LaunchURL(string url)
        {
            try
            {
                // Passes url to the browser from getDefaultBrowser as its command-line argument; a
                // null or empty url does nothing.
                if (!string.IsNullOrEmpty(url))
                {
                    string browserPath = getDefaultBrowser();
                    Process subProc = new Process();
                    subProc.StartInfo.FileName = browserPath;
                    subProc.StartInfo.Arguments = url;
                    subProc.Start();
                }
            }
            catch
            { }
        }
    }
}
