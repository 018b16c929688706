/*
 * Checks that GetBrowserErrorInfo reads the current user's registry. With neither key present it
 * returns an empty string. Once the App Paths key exists and UserChoice names that browser's
 * ProgId, the result lists the browser with both settings and names it as the default.
 */
using IXVEVO.SupportAssistant.Web.Tester;
using Microsoft.Win32;
using Xunit;

namespace LordaRix.Tests
{
    // /bingmetricscollect stores what GetBrowserErrorInfo gives, under Mono's registry
    public class BingMetricsTests
    {
        private const string FirefoxAppPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\firefox.exe";
        private const string UserChoice = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";

        [Fact]
        public void FirefoxWithoutBingIsNamedWithTheDefaultBrowser()
        {
            try
            {
                // This baseline expects no leftover keys from earlier runs.
                Assert.Equal(string.Empty, BingMetrics.GetBrowserErrorInfo());

                // Only the existence of the key matters here, so it is created with no values and
                // closed at once.
                Registry.CurrentUser.CreateSubKey(FirefoxAppPath).Close();
                using (RegistryKey userChoice = Registry.CurrentUser.CreateSubKey(UserChoice))
                {
                    userChoice.SetValue("ProgId", "FirefoxURL-308046B0AF4A39CB");
                }

                Assert.Equal("Mozilla Firefox:SearchEngine,HomePage;DefaultBrowser:Mozilla Firefox", BingMetrics.GetBrowserErrorInfo());
            }
            finally
            {
                // Passing false lets the cleanup run even when an earlier step failed before
                // creating the key.
                Registry.CurrentUser.DeleteSubKeyTree(FirefoxAppPath, false);
                Registry.CurrentUser.DeleteSubKeyTree(UserChoice, false);
            }
        }
    }
}
