/*
 * Writes both version values under the key that Common.GetWindiagVersion reads and checks that
 * each flag value returns its own.
 */
using Microsoft.Win32;
using Xunit;

namespace LordaRix.Tests
{
    // /launchhphwdiagshortdst picks the test's arguments from the version that iswindiaguwpexist records
    public class WindiagVersionTests
    {
        /// <summary>
        /// This path leaves out the segment that set64BitPath inserts, so the test matches only
        /// where that segment is empty.
        /// </summary>
        private const string HPActiveSupport = @"Software\HP\HPActiveSupport";

        [Fact]
        public void EachKindOfDiagnosticsHasItsOwnVersion()
        {
            using (RegistryKey hpaKey = Registry.LocalMachine.CreateSubKey(HPActiveSupport))
            {
                try
                {
                    hpaKey.SetValue("WindiagVersion", "1.6.1.0");
                    hpaKey.SetValue("WindiagUWPVersion", "1.5.6.0");

                    Assert.Equal("1.6.1.0", Common.GetWindiagVersion());
                    Assert.Equal("1.5.6.0", Common.GetWindiagVersion(true));
                }
                finally
                {
                    // The values are removed but the key is kept. Passing false means a missing
                    // value does not throw.
                    hpaKey.DeleteValue("WindiagVersion", false);
                    hpaKey.DeleteValue("WindiagUWPVersion", false);
                }
            }
        }
    }
}
