/*
 * Tests LaunchURL by registering a shell script as the HTTP open command. The script records the
 * arguments it receives in a file. The test then polls for that file and expects it to hold only
 * the URL.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using LordaRix.Utilities;
using Microsoft.Win32;
using Xunit;

namespace LordaRix.Tests
{
    // LaunchURL opens the page in the browser that HKCR\HTTP\shell\open\command names, under Mono's registry
    public class DefaultBrowserTests
    {
        private const string BrowserCommand = @"HTTP\shell\open\command";

        [Fact]
        public void CommandWithArgumentsStartsThatBrowser()
        {
            string folder = Path.Combine(Path.GetTempPath(), "lordarix-browser");
            string browser = Path.Combine(folder, "browser.exe");
            string received = Path.Combine(folder, "received");
            try
            {
                Directory.CreateDirectory(folder);
                // The script echoes every argument separated by spaces, so any extra switch passed
                // on would appear in the file.
                File.WriteAllText(browser, "#!/bin/sh\necho \"$@\" > " + received + "\n");
                // Process.Start needs the execute bit on Unix. WaitForExit makes sure chmod has
                // finished before the launch.
                Process.Start("chmod", "+x " + browser).WaitForExit();
                using (RegistryKey command = Registry.ClassesRoot.CreateSubKey(BrowserCommand))
                {
                    // The null name sets the key's default value. The quoted path is followed by
                    // an extra switch and %1, yet the assertion below expects neither.
                    command.SetValue(null, "\"" + browser + "\" --single-argument %1");
                }

                ProcessLauncherHelper.LaunchURL("https://support.example/drivers");

                // The launch does not wait for the browser, so the test polls up to 50 times at
                // 100 ms, about 5 seconds in all.
                for (int i = 0; i < 50 && !File.Exists(received); i++)
                {
                    Thread.Sleep(100);
                }
                // The file can exist before echo has finished writing it, so the test waits once
                // more before reading.
                Thread.Sleep(100);
                Assert.Equal("https://support.example/drivers", File.ReadAllText(received).Trim());
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(BrowserCommand, false);
                Directory.Delete(folder, true);
            }
        }
    }
}
