namespace BingPopup {
    using System;
    using System.Text;
    using Microsoft.Win32;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Linq;
    using IXVEVO.SupportFramework.Common.Utilities;
    /// <summary>
    /// Static probes of the local machine: which browsers are installed, the current user's default
    /// browser, and whether the v1 or v2 Bing search or homepage extensions are present for Chrome
    /// and Firefox. Each public probe logs and swallows its own exceptions and falls back to false,
    /// "Other", "" or "0".
    /// </summary>
    internal class BingCheckCommon {
        internal const string CHROME_BROWSER_NAME = "Google Chrome";
        internal const string EDGE_BROWSER_NAME = "Microsoft EDGE";
        internal const string EXPLORER_BROWSER_NAME = "Internet Explorer";
        internal const string FIREFOX_BROWSER_NAME = "Mozilla Firefox";
        internal const string OTHER = "Other";
        /// <summary>
        /// Chrome extension IDs, used as folder names under the Default profile's Extensions
        /// directory. Each feature has a v1 and a v2 ID, and both are probed.
        /// </summary>
        internal const string homePageAndEngineReg_v1 = "nfedoihopcjdfjihhhojdclnfdgomdho";    //V1: Extension for both home page and engine, registry key in the PC is nfedoihopcjdfjihhhojdclnfdgomdho
        internal const string homePageAndEngineReg_v2 = "cflanjgoamglnnocilcllegbbbfogfjc";    //V2: Extension for both home page and engine, new registry key in the PC is cflanjgoamglnnocilcllegbbbfogfjc
        internal const string engineReg_v1 = "bmkckgpgekmanipelfidlhmkfcjicion";               //V1: Extension for engine, registry key in the PC is bmkckgpgekmanipelfidlhmkfcjicion
        internal const string engineReg_v2 = "gaialadjjkjjkdhfmehfgmgkoeniabam";               //V2: Extension for engine, new registry key in the PC is gaialadjjkjjkdhfmehfgmgkoeniabam
        internal const string homepageReg_v1 = "cdldbgojabdbiapkfeldpfmbecmcaoec";            //V1: Extension for just homepage, registry key in the PC is cdldbgojabdbiapkfeldpfmbecmcaoec
        internal const string homepageReg_v2 = "obkbegmlhbcannjaipgolkppiccljkof";            //V2: Extension for just homepage, new registry key in the PC is obkbegmlhbcannjaipgolkppiccljkof
        /// <summary>
        /// The xpi names are looked for in the Firefox profile's extensions folder. The homepage
        /// strings are matched as substrings of the browser.startup.homepage line in prefs.js.
        /// </summary>
        internal const string firefox_searchEngine_v1 = "bingsearchwebinline_HIBF@microsoft.com.xpi";   //V1: name of search engine extension xpi file
        internal const string firefox_searchEngine_v2 = "bingsearch_HIBF@microsoft.com.xpi";            //V2: name of search engine extension xpi file
        internal const string firefox_homepage_v1 = "https://www.bing.com/?pc=HIBF";                    //V1: part of the homepage url
        internal const string firefox_homepage_v2 = "https://www.bing.com/?pc=HI2F";                    //V2: part of the homepage url

        /// <summary>
        /// CharSet.Unicode lets the StringBuilder receive wide characters. The section-names import
        /// declares no CharSet, so it binds to the ANSI export, which is why GetSectionNames
        /// decodes its buffer with PtrToStringAnsi.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern uint GetPrivateProfileSectionNames(IntPtr pszReturnBuffer, uint nSize, string lpFileName);

        //path of install program locations in registry
        internal static String AppPath_HKLM { get { return @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\"; } }

        /// <summary>
        /// Read under HKCU. Its ProgId value names the handler for http links.
        /// </summary>
        internal static String UserChoice { get { return @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"; } }
        
        //Registry location where Firefox version number is stored
        internal static string FF_Version_RegPath { get { return @"SOFTWARE\Mozilla\Mozilla Firefox"; } }

        /// <summary>
        /// Method to check if google chrome is installed
        /// </summary>
        /// <returns>true if google chrome is installed else false.</returns>
        internal static bool IsChromeInstalled() {
            bool isChromeInstalled = false;
            try {
                string userFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                // Any one of three locations is enough: the 32-bit Program Files on 64-bit Windows
                // (or Program Files otherwise), the process's own Program Files, and the per-user
                // install under AppData\Local.
                if (File.Exists(Path.Combine(GetProgramFilesPath, @"Google\Chrome\Application\chrome.exe")) ||
                    File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Google\Chrome\Application\chrome.exe")) ||
                    File.Exists(Path.Combine(userFolder, @"AppData\Local\Google\Chrome\application\chrome.exe"))) {
                    isChromeInstalled = true;
                }
            }
            catch (Exception exp) {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in IsChromeInstalled method: " + exp.Message);
            }

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("isChromeInstalled: " + isChromeInstalled);
            return isChromeInstalled;
        }

        /// <summary>
        /// Method to check if firefox is installed
        /// </summary>
        /// <returns>true if firefox is installed else false.</returns>
        internal static bool IsFirefoxInstalled() {
            bool isFFInstalled = false;
            try {
                // Only the presence of the App Paths key counts, not whether firefox.exe exists.
                // The same relative path is tried under HKLM first, then under HKCU for per-user
                // installs.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(AppPath_HKLM + "firefox.exe")) {
                    if (key != null) {
                        isFFInstalled = true;
                    }
                }

                if (!isFFInstalled) {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AppPath_HKLM + "firefox.exe")) {
                        if (key != null) {
                            isFFInstalled = true;
                        }
                    }
                }
            }
            catch (Exception exp) {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in IsFirefoxInstalled method: " + exp.Message);
            }

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("IsFirefoxInstalled: " + isFFInstalled);
            return isFFInstalled;
        }

        /// <summary>
        /// Method to get the default browser of the current user
        /// </summary>
        /// <returns>name of the default browser, or Other if it is neither chrome nor firefox.</returns>
        internal static string GetDefaultBrowser() {
            // Only Chrome and Firefox are recognised. Edge, Internet Explorer and everything else
            // are reported as OTHER.
            string defaultBrowser = OTHER;
            try {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UserChoice)) {
                    if (key != null) {
                        // A missing ProgId yields "", which matches neither test below.
                        string progId = key.GetValue("ProgId", "").ToString();
                        // The Chrome match is exact, while any ProgId containing FirefoxURL counts
                        // as Firefox.
                        if (progId == "ChromeHTML") {
                            defaultBrowser = CHROME_BROWSER_NAME;
                        }
                        if (defaultBrowser == OTHER && progId.Contains("FirefoxURL")) {
                            defaultBrowser = FIREFOX_BROWSER_NAME;
                        }
                    }
                }
            }
            catch (Exception exp) {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetDefaultBrowser method: " + exp.Message);
            }

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Default browser is: " + defaultBrowser);
            return defaultBrowser;
        }


        /// <summary>
        /// Method to check if one of the Bing search engine extension is exists on the machine
        /// </summary>
        /// <returns>true if bing extension exists else false</returns>
        internal static bool IsExtensionExists_Chrome() {
            // The v1 check runs first. Because || short-circuits, v2 is probed, and its log line
            // written, only when v1 is absent.
            return IsSpecificExtensionExist_Chrome(true) || IsSpecificExtensionExist_Chrome(false);
        }

        /// <summary>
        /// Method to check if one of the Bing search engine extension is exists on the machine for firefox.
        /// </summary>
        /// <returns>true if bing extension exists else false</returns>
        internal static bool IsExtensionExists_FireFox() {
            return IsSpecificExtensionExists_FireFox(true) || IsSpecificExtensionExists_FireFox(false);
        }

        /// <summary>
        /// Method to check if one of the Bing home page extension exists on the machine.
        /// </summary>
        /// <returns>true if bing extension exists else false</returns>
        internal static bool IsBingHomePageExists_Chrome() {
            return IsSpecificHomePageExists_Chrome(true) || IsSpecificHomePageExists_Chrome(false);
        }

        /// <summary>
        /// Method to check if one of the bing home page extension exists on the machine for firefox.
        /// </summary>
        /// <returns>true if bing extension exists else false</returns>
        internal static bool IsBingHomePageExists_FireFox() {
            return IsSpecificHomePageExists_FireFox(true) || IsSpecificHomePageExists_FireFox(false);
        }

        /// <summary>
        /// Method to check if one of the Bing extension is exists on the machine.
        /// </summary>
        /// <returns>true if bing extension exists else false</returns>
        internal static bool IsSpecificExtensionExist_Chrome(bool isVersion1) {
            bool isBingAdded = false;
            try {
                // Only Chrome's Default profile is inspected, so extensions in other profiles are
                // not seen.
                string chromeExtensionFilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"Google\Chrome\User Data\Default\Extensions\");

                if (isVersion1) {
                    //Check if Bing extension folder exists because once added and removed, folder is not deleted but no longer on the machine.
                    if (Directory.Exists(chromeExtensionFilePath + homePageAndEngineReg_v1) || Directory.Exists(chromeExtensionFilePath + engineReg_v1)) {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Chrome: Old(V1) search engine extension exists on this machine.");
                        isBingAdded = true;
                    }
                }
                else {
                    //Check if Bing extension folder exists because once added and removed, folder is not deleted but no longer on the machine.
                    if (Directory.Exists(chromeExtensionFilePath + homePageAndEngineReg_v2) || Directory.Exists(chromeExtensionFilePath + engineReg_v2)) {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Chrome: New(V2) search engine extension exists on this machine.");
                        isBingAdded = true;
                    }
                }
                
            }
            catch (Exception exp) {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in IsSpecificExtensionExist_Chrome method: " + exp.Message);
            }

            return isBingAdded;
        }

        /// <summary>
        /// Method to check if one of the Bing extension is exists on the machine for firefox.
        /// </summary>
        /// <returns>true if bing extension exists else false</returns>
        internal static bool IsSpecificExtensionExists_FireFox(bool isVersion1) {
            bool isBingAdded = false;
            try {
                string appDataFilePath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Mozilla\\Firefox");
                // The profile path from profiles.ini is normally relative to Mozilla\Firefox. If
                // it is absolute, Path.Combine returns it unchanged.
                string fireFoxExtensionFilePath = Path.Combine(appDataFilePath, GetCurrentFFProfilePath() + "\\extensions\\");

                if (isVersion1) {
                    //Check if Bing extension file exists.
                    if (File.Exists(fireFoxExtensionFilePath + firefox_searchEngine_v1)) {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Firefox: Old(V1) search engine extension exists on this machine.");
                        isBingAdded = true;
                    }                   
                }
                else {
                    //Check if Bing extension file exists.
                    if (File.Exists(fireFoxExtensionFilePath + firefox_searchEngine_v2)) {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Firefox: New(V2) search engine extension exists on this machine.");
                        isBingAdded = true;
                    }
                }
                
            }
            catch (Exception exp) {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in IsSpecificExtensionExists_FireFox method: " + exp.Message);
            }

            return isBingAdded;
        }


        /// <summary>
        /// Method to check if one of the Bing homepage extension is exists on the machine.
        /// </summary>
        /// <returns>true if bing extension exists else false</returns>
        internal static bool IsSpecificHomePageExists_Chrome(bool isVersion1) {
            bool isBingAdded = false;
            try {
                string chromeExtensionFilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"Google\Chrome\User Data\Default\Extensions\");

                if (isVersion1) {
                    //Check if Bing extension folder exists because once added and removed, folder is not deleted but no longer on the machine.
                    if (Directory.Exists(chromeExtensionFilePath + homePageAndEngineReg_v1) || Directory.Exists(chromeExtensionFilePath + homepageReg_v1)) {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Chrome: Old(V1) homepage extension exists on this machine.");
                        isBingAdded = true;
                    }
                }
                else {
                    //Check if Bing extension folder exists because once added and removed, folder is not deleted but no longer on the machine.
                    if (Directory.Exists(chromeExtensionFilePath + homePageAndEngineReg_v2) || Directory.Exists(chromeExtensionFilePath + homepageReg_v2)) {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Chrome: New(V2) homepage extension exists on this machine.");
                        isBingAdded = true;
                    }
                }
                
            }
            catch (Exception exp) {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in IsSpecificHomePageExists_Chrome method: " + exp.Message);
            }

            return isBingAdded;
        }

        /// <summary>
        /// Method to check if one of the Bing extension is exists on the machine for firefox.
        /// </summary>
        /// <returns>true if bing extension exists else false</returns>
        internal static bool IsSpecificHomePageExists_FireFox(bool isVersion1) {
            bool isBingAdded = false;
            StreamReader streamReader = null;
            try {               
                string appDataFilePath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Mozilla\\Firefox");
                string fireFoxExtensionFilePath = Path.Combine(appDataFilePath, GetCurrentFFProfilePath() + "\\prefs.js");               

                if (File.Exists(fireFoxExtensionFilePath)) {
                    streamReader = new StreamReader(fireFoxExtensionFilePath);
                    while (!streamReader.EndOfStream) {
                        string sLine = streamReader.ReadLine();
                        // Only lines mentioning browser.startup.homepage are inspected. The URL is
                        // matched as a substring, so a homepage list with extra pages still
                        // counts.
                        if (sLine.Contains("browser.startup.homepage")) {     
                            if (isVersion1) {
                                if (sLine.Contains(firefox_homepage_v1)) {
                                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Firefox: Old(V1) homepage extension exists on this machine.");
                                    isBingAdded = true;
                                    break;
                                }
                            }
                            else {
                                if (sLine.Contains(firefox_homepage_v2)) {
                                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Firefox: New(V2) homepagee extension exists on this machine.");
                                    isBingAdded = true;
                                }
                            }                            
                        }
                    }

                    streamReader.Close();
                }
            }
            catch (Exception exp) {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in IsSpecificHomePageExists_FireFox method: " + exp.Message);
            }
            finally {
                if (streamReader != null) streamReader.Close();
            }

            return isBingAdded;
        }

        /// <summary>
        /// Method to get active firefox profile path
        /// </summary>
        /// <returns>firefox profile value</returns>
        internal static string GetCurrentFFProfilePath() {
            string profilePath = "";
            try {
                string appDataFilePath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Mozilla\\Firefox");
                string fireFoxExtensionFilePath = Path.Combine(appDataFilePath, "profiles.ini");
                if (File.Exists(fireFoxExtensionFilePath)) {
                    // GetFirefoxMajorVersion returns "0" when the version is unknown, which sends
                    // an unknown version down the pre-67 branch.
                    int majorVersion = Convert.ToInt32(GetFirefoxMajorVersion());
                    string[] sectionName = GetSectionNames(fireFoxExtensionFilePath);
                    if ((sectionName != null) && (fireFoxExtensionFilePath.Length > 0)) {
                        // From 67 on, the Default key of the Install section holds the profile
                        // path itself rather than a flag.
                        if (majorVersion >= 67) {
                            //To get currently active profile path from the profiles.ini
                            //Ref: http://kb.mozillazine.org/Profile_folder_-_Firefox#Finding_the_current_profile
                            string installSectionName = "";
                            for (int i = 0; i < sectionName.Length; i++) {
                                // The first section whose name contains "Install" is used. With
                                // several installs, the others are ignored.
                                if (sectionName[i].Contains("Install")) {
                                    installSectionName = sectionName[i];
                                    break;
                                }
                            }

                            if (!string.IsNullOrEmpty(installSectionName)) {
                                profilePath = ReadINISetting(fireFoxExtensionFilePath, installSectionName, "Default");
                            }
                        }
                        else {
                            //'Default' key is removed from all 'Profile' section and added to the corresponding 'Install' section if the currently used profile is not the default profile.
                            //Ref: https://support.mozilla.org/en-US/questions/1102254
                            for (int i = 0; i < sectionName.Length; i++) {
                                // In the older layout, the profile section marked Default=1 is the
                                // active one.
                                if (ReadINISetting(fireFoxExtensionFilePath, sectionName[i], "Default") == "1") {
                                    profilePath = ReadINISetting(fireFoxExtensionFilePath, sectionName[i], "Path");
                                    break;
                                }
                            }
                        }

                        // If neither lookup found a path, fall back to the profile whose Name is
                        // "default".
                        if (string.IsNullOrEmpty(profilePath)) {
                            for (int i = 0; i < sectionName.Length; i++) {
                                if (ReadINISetting(fireFoxExtensionFilePath, sectionName[i], "Name") == "default") {
                                    profilePath = ReadINISetting(fireFoxExtensionFilePath, sectionName[i], "Path");
                                    break;
                                }
                            }
                        }

                        // profiles.ini stores forward slashes, so "Profiles/x.default" becomes
                        // "Profiles\x.default" before it is combined with Windows paths.
                        profilePath = profilePath.Replace("/", "\\");
                    }
                }
            }
            catch (Exception exp) {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetCurrentFFProfilePath method: " + exp.Message);
            }

            return profilePath;
        }

        /// <summary>
        /// Method to get firefox version number
        /// </summary>
        /// <returns>firefox major version number</returns>
        private static string GetFirefoxMajorVersion() {
            // Returns the major version as a string. It stays "0" when the install path is not
            // found, the file has no version, or the version cannot be split.
            string ffVersion = "0";
            try {
                String ffCurrVerNo = "";
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(AppPath_HKLM + "firefox.exe")) {
                    if (key != null) {
                        // The App Paths "Path" value is the install folder, and firefox.exe is
                        // appended to it to read the file version.
                        ffCurrVerNo = key.GetValue("Path", "").ToString();
                    }
                }
                if (string.IsNullOrEmpty(ffCurrVerNo)) {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AppPath_HKLM + "firefox.exe")) {
                        if (key != null) {
                            ffCurrVerNo = key.GetValue("Path", "").ToString();
                        }
                    }
                }

                if (!string.IsNullOrEmpty(ffCurrVerNo)) {
                    string cFFVer = System.Diagnostics.FileVersionInfo.GetVersionInfo(Path.Combine(ffCurrVerNo, "firefox.exe")).FileVersion;
                    // For example, FileVersion "115.0.2" gives "115". With no dot, IndexOf returns
                    // -1 and Substring throws, and the catch leaves "0".
                    int charLocation = cFFVer.IndexOf(".", StringComparison.Ordinal);
                    ffVersion = cFFVer.Substring(0, charLocation);
                }                
            }
            catch (Exception exp) {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetFirefoxVersion method: " + exp.Message);
            }
            return ffVersion;
        }

        internal static bool Is64BitSystem {
            get {
                // The presence of notepad.exe under SysWOW64 is taken to mean 64-bit Windows.
                return File.Exists(Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), @"Windows\syswow64\notepad.exe"));
            }
        }

        internal static string GetProgramFilesPath {
            get {
                // On 64-bit Windows this returns the x86 Program Files, where 32-bit applications
                // install.
                if (!Is64BitSystem) {
                    return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
                }
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
            }
        }

        /// <summary>
        /// To read a value from an INI file.
        /// </summary>
        /// <param name="iniFilePath">INI file path</param>
        /// <param name="section">Sectionname to search</param>
        /// <param name="key">Key value</param>
        internal static string ReadINISetting(string iniFilePath, string section, string key) {
            // Values longer than 255 characters are truncated. A missing section or key returns
            // the "" default.
            StringBuilder result = new StringBuilder(255);
            GetPrivateProfileString(section, key, "", result, 255, iniFilePath);
            return result.ToString();
        }

        /// <summary>
        ///  Method to get section-names in the profiles.ini
        /// </summary>
        /// <param name="iniFilePath">ProfilesName.ini path</param>
        /// <returns>The list of section-names in the ini file</returns>
        public static string[] GetSectionNames(string iniFilePath) {
            // 32767 bytes. The names come back null-separated, with an extra null at the end of
            // the list.
            uint MAX_BUFFER = 32767;
            IntPtr returnBuffer = Marshal.AllocCoTaskMem((int)MAX_BUFFER);
            uint bytesReturned = GetPrivateProfileSectionNames(returnBuffer, MAX_BUFFER, iniFilePath);
            // Zero means the file is missing or has no sections. The buffer is freed and null is
            // returned, which the caller checks for.
            if (bytesReturned == 0) {
                Marshal.FreeCoTaskMem(returnBuffer);
                return null;
            }
            string result = Marshal.PtrToStringAnsi(returnBuffer, (int)bytesReturned);
            Marshal.FreeCoTaskMem(returnBuffer);
            // The returned count excludes the final extra null. For example, "General\0Profile0\0"
            // drops its trailing null and splits into ["General", "Profile0"].
            return result.Substring(0, result.Length - 1).Split('\0');
        }
    }
}
