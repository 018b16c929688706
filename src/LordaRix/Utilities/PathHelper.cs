/*
 * Builds machine-specific paths and picks the 32-bit locations on 64-bit Windows. It returns the
 * Program Files folder, a registry path prefix and the OEM scripts folder under the Windows
 * directory.
 */
using System;
using System.IO;

namespace LordaRix.Utilities
{
    class PathHelper
    {
        internal static string getProgramFilesPath()
        {
            try
            {
                string returnStr = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

                // Strips the suffix, so "C:\Program Files (x86)" becomes "C:\Program Files"; on a
                // 64-bit OS the next step replaces the result anyway.
                if (returnStr.IndexOf(" (x86)") > 0)
                {
                    returnStr = returnStr.Replace(" (x86)", "");
                }

                // On a 64-bit OS use the x86 Program Files folder.
                if (is64Bit())
                {
                    returnStr = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                }

                return returnStr;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns "Wow6432Node\\" on a 64-bit OS and an empty string otherwise, for insertion
        /// right after "Software\\" in HKLM key paths.
        /// </summary>
        internal static string set64BitPath()
        {
            try
            {
                string path64bit = "";

                // Did the OS is 64bit, we need add the Wow6432Node
                if (is64Bit())
                {
                    path64bit = "Wow6432Node\\";
                }

                return path64bit;
            }
            catch
            {
                return "";
            }
        }

        private static bool is64Bit()
        {
            // Treats the OS as 64-bit when the SysWOW64 folder on the system drive contains
            // notepad.exe.
            return File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"\windows\syswow64\notepad.exe");
        }

        internal static string getScriptsDir()
        {
            return Environment.GetEnvironmentVariable("windir") + "\\help\\oem\\scripts\\";
        }
    }
}
