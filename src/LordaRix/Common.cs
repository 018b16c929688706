using System;
using IXVEVO.SupportFramework.Common.Utilities;
using LordaRix.Utilities;
using Microsoft.Win32;

namespace LordaRix
{
    static class Common
    {
        internal static string ProgramDataPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        internal static string GetShortcutTarget(string lnkPath)
        {
            try
            {
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                // CreateShortcut on an existing .lnk path loads that shortcut without saving it,
                // so reading TargetPath leaves the file unchanged.
                return shell.CreateShortcut(lnkPath).TargetPath;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetShortcutTarget for " + lnkPath + ": " + ex.ToString(), DebugLog.IndentType.None);
                }

                return string.Empty;
            }
        }

        // the versions are recorded by the iswindiaguwpexist action
        internal static string GetWindiagVersion(bool isUWP = false)
        {
            try
            {
                using (RegistryKey hpaKey = Registry.LocalMachine.OpenSubKey("Software\\" + PathHelper.set64BitPath() + @"HP\HPActiveSupport"))
                {
                    return hpaKey.GetValue(isUWP ? "WindiagUWPVersion" : "WindiagVersion", "0.0.0.0").ToString();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetWindiagVersion: " + ex.ToString(), DebugLog.IndentType.None);
                }

                return "0.0.0.0";
            }
        }
    }
}
