/*
 * Checks that the special-line appenders write no exception log file while the debug flag is off.
 */
using System.IO;
using IXVEVO.SupportFramework.Common.Utilities;
using Xunit;

namespace LordaRix.Tests
{
    // DebugLog's settings are shared with ParserTests, so the two do not run at once
    [Collection("DebugLog")]
    public class DebugLogTests
    {
        [Fact]
        public void SpecialLinesAreDroppedWhileDebugIsOff()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // A fresh empty folder means that a file left by other runs cannot make the assertion
            // fail.
            DebugLog.LogFolder = folder;

            DebugLog.AppendSpeicalLineInLog("line");
            DebugLog.AppendSpeicalPreLineInLog("previous line");

            Assert.False(File.Exists(Path.Combine(folder, "DebugLogException.txt")));
            Directory.Delete(folder, true);
        }
    }
}
