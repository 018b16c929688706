/*
 * Opens the first user guide found on disk, or shows the error window when none is present. The
 * candidates are checked in array order, so the documentation launcher under Program Files wins
 * over the script whenever both exist. Any exception is caught and written to the debug log only
 * while debugging is on, so the caller never sees a failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXVEVO.SupportFramework.Common.Utilities;
using LordaRix.Utilities;

namespace LordaRix.Actions
{
    class UserGuide
    {
        /// <summary>
        /// Open the user guide of the PC, or tell that it is not installed.
        /// </summary>
        public void LaunchUserGuide()
        {
            try
            {
                string[] userGuidePaths = new string[]
                {
                    Path.Combine(PathHelper.getProgramFilesPath(), @"HP\Documentation\Doc_Launcher.exe"),
                    PathHelper.getScriptsDir() + "checkmui.vbs"
                };

                // FirefoxOrDefault passes each path to File.Exists and returns null when no
                // candidate exists.
                string userGuidePath = userGuidePaths.FirstOrDefault(File.Exists);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In UserGuide, the user guide is: " + userGuidePath, DebugLog.IndentType.None);
                }

                if (userGuidePath == null)
                {
                    ErrorWindow.SetErrorWindow();
                    return;
                }

                ProcessLauncherHelper.LaunchProcess(new ProcessStartInfo(userGuidePath));
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in LaunchUserGuide: " + ex.ToString(), DebugLog.IndentType.None);
                }
            }
        }
    }
}
