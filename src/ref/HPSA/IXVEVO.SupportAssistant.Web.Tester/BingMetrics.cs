/*
 * Builds a one-line report of which Bing parts are missing in the installed Chrome and Firefox
 * browsers. For each installed browser, AddMissingParts adds a "name:part,part" entry only when
 * the extension or the home page check fails. If no entry results, the report is empty; otherwise
 * the default browser is appended and all entries are joined with semicolons.
 */
namespace IXVEVO.SupportAssistant.Web.Tester {
    using System.Collections.Generic;
    using BingPopup;
    using IXVEVO.SupportFramework.Common.Utilities;
    internal static class BingMetrics {
        /// <summary>
        /// Method to tell which Bing parts are missing in the installed browsers
        /// </summary>
        /// <returns>e.g. "Mozilla Firefox:SearchEngine,HomePage;DefaultBrowser:Mozilla Firefox", or empty when nothing is missing</returns>
        internal static string GetBrowserErrorInfo() {
            List<string> browserInfos = new List<string>();
            if (BingCheckCommon.IsChromeInstalled()) {
                AddMissingParts(browserInfos, BingCheckCommon.CHROME_BROWSER_NAME, BingCheckCommon.IsExtensionExists_Chrome(), BingCheckCommon.IsBingHomePageExists_Chrome());
            }

            if (BingCheckCommon.IsFirefoxInstalled()) {
                AddMissingParts(browserInfos, BingCheckCommon.FIREFOX_BROWSER_NAME, BingCheckCommon.IsExtensionExists_FireFox(), BingCheckCommon.IsBingHomePageExists_FireFox());
            }

            // Returning here means that when nothing is missing, the default browser is never
            // looked up.
            if (browserInfos.Count == 0) {
                return string.Empty;
            }

            // The default browser is added after the empty test, so on its own it never makes the
            // report non-empty.
            browserInfos.Add("DefaultBrowser:" + BingCheckCommon.GetDefaultBrowser());
            string browserErrorInfo = string.Join(";", browserInfos);
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Browser error info: " + browserErrorInfo);
            return browserErrorInfo;
        }

        private static void AddMissingParts(List<string> browserInfos, string browserName, bool isExtensionExists, bool isHomePageExists) {
            List<string> missingParts = new List<string>();
            if (!isExtensionExists) {
                missingParts.Add("SearchEngine");
            }

            if (!isHomePageExists) {
                missingParts.Add("HomePage");
            }

            // Example: extension present and home page missing gives "name:HomePage"; both present
            // adds nothing.
            if (missingParts.Count > 0) {
                browserInfos.Add(browserName + ":" + string.Join(",", missingParts));
            }
        }
    }
}
