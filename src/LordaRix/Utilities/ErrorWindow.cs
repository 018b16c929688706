/*
 * Shows a message box saying the user guide is missing. The title and message are looked up by key
 * at run time through DynamicInvoke, with fixed English text as a fallback. Every callback handed
 * to the box clears the visibility flag and ends the process, so dismissing the box exits the
 * application.
 */
using System;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Windows;

namespace LordaRix.Utilities
{
    class ErrorWindow
    {
        /// <summary>
        /// Returns false in all cases, so SetErrorWindow always sets the GAC lookup flag before
        /// invoking.
        /// </summary>
        public static bool isHPSA7
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Set only after the Show invocation returns without throwing and cleared just before
        /// exit, so it stays false if showing the box fails.
        /// </summary>
        public static bool IsErrorWindowVisible = false;

        public static void SetErrorWindow()
        {
            try
            {
                string strTitle = "";
                string strMsg = "";

                try
                {
                    if (!isHPSA7)
                    {
                        DynamicInvoke.GACFromMicrosoftNET = true;
                    }

                    strTitle = DynamicInvoke.Invoke("HP.SupportFramework.Localization", "HP.SupportFramework.Localization.Translations", "GetTranslationFromKey", new object[] { "PRF_AccelStatusNotIns" }, null, true, true).ToString();
                    strMsg = DynamicInvoke.Invoke("HP.SupportFramework.Localization", "HP.SupportFramework.Localization.Translations", "GetTranslationFromKey", new object[] { "HPUserGuideMissing" }, null, true, true).ToString();
                }
                catch
                {
                    // If either lookup throws, both title and message fall back, even when the
                    // title was already translated.
                    strTitle = "User Guide Not Installed";
                    strMsg = "User Guide Not Installed";
                }

                DynamicInvoke.Invoke("HP.SupportFramework.UI", "HP.SupportFramework.UI.Utilities.MessageBox", "Show", new object[] { strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand, new Action<object>(ExitApplication), new Action<object>(ExitApplication), new Action<object>(ExitApplication), new Action<object>(ExitApplication), "", "", "", "" }, null, true, true);
                IsErrorWindowVisible = true;
            }
            catch
            {}
        }

        static void ExitApplication(object param)
        {
            try
            {
                IsErrorWindowVisible = false;
                Environment.Exit(0);
            }
            catch
            {}
        }
    }
}
