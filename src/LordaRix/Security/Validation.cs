/*
 * Accepts a file only if its embedded signature passes WinTrust verification and its signer
 * certificate's subject contains the given text, ignoring case. Any exception, including a null
 * argument, yields false.
 */
using System;
using IXVEVO.SupportFramework.Common.Security;
using System.Security.Cryptography.X509Certificates;
using LordaRix.Utilities;
using System.Linq;

namespace LordaRix.Security
{
    public class Validation
    {
        public static bool VerifyHPSignature(string fileName, string signature)
        {
            try
            {
                // check the embedded file signature
                if (!WinTrust.VerifyEmbeddedSignature(fileName))
                {
                    return false;
                }

                X509Certificate cert = X509Certificate.CreateFromSignedFile(fileName);
                // This is a substring match, so "acme" accepts a subject such as "CN=Acme Corp,
                // O=Acme Corp".
                if (cert.Subject.ToLowerInvariant().Contains(signature.ToLowerInvariant()))
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
