/*
 * Checks that both signature checks refuse a file. WinTrust and Validation, given the expected
 * subject "hp inc", must reject an unsigned copy of the application assembly. They must also
 * reject the same copy signed with a freshly made self-signed certificate. The test needs openssl
 * and osslsigncode on the PATH, runs them in a temp folder, and deletes that folder at the end.
 */
using System.Diagnostics;
using System.IO;
using IXVEVO.SupportFramework.Common.Security;
using LordaRix.Security;
using Xunit;

namespace LordaRix.Tests
{
    // DynamicInvoke loads the suite's assemblies, and the recovery actions start their tools, only past this gate
    public class SignatureTests
    {
        [Fact]
        public void FileWithoutTrustedSignatureIsRefused()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                string unsigned = Path.Combine(folder, "unsigned.exe");
                // The assembly of the test build serves here as an input with no signature.
                File.Copy(typeof(Parser).Assembly.Location, unsigned);

                // a signature whose subject names HP, from a certificate that nobody trusts
                string selfSigned = Path.Combine(folder, "selfsigned.exe");
                // -nodes leaves the private key unencrypted, so osslsigncode can read it without a
                // passphrase. The relative output names resolve inside the folder.
                Run(folder, "openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj \"/CN=HP Inc./O=HP Inc.\"");
                Run(folder, "osslsigncode", "sign -certs cert.pem -key key.pem -in unsigned.exe -out selfsigned.exe");

                Assert.False(WinTrust.VerifyHPSignature(unsigned));
                Assert.False(Validation.VerifyHPSignature(unsigned, "hp inc"));
                Assert.False(WinTrust.VerifyHPSignature(selfSigned));
                Assert.False(Validation.VerifyHPSignature(selfSigned, "hp inc"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Runs a tool in the given folder and fails the test, showing the tool's error output,
        /// when its exit code is not 0.
        /// </summary>
        private static void Run(string folder, string fileName, string arguments)
        {
            // Redirecting standard error requires UseShellExecute to be false.
            using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true }))
            {
                // Reading standard error to the end before WaitForExit keeps a full pipe from
                // blocking the child process.
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, fileName + ": " + error);
            }
        }
    }
}
