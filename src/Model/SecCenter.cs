/*
 * Reads Windows Security Center health for each provider type through wscapi.dll and maps it to
 * enum values or short status strings. GetSecurityProviderHealth is the one place that calls the
 * native function. GetComputerStatus, GetUACStatus and GetOSUpdateStatus all build on it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ContactTechnicalSupport.Model
{
    internal static class SecCenter
    {
        [System.Flags]
        public enum WSC_SECURITY_PROVIDER_HEALTH : int
        {
            WSC_SECURITY_PROVIDER_HEALTH_GOOD = 0,
            WSC_SECURITY_PROVIDER_HEALTH_NOTMONITORED = 1,
            WSC_SECURITY_PROVIDER_HEALTH_POOR = 2,
            WSC_SECURITY_PROVIDER_HEALTH_SNOOZE = 3,
            WSC_SECURITY_PROVIDER_HEALTH_UNKNOWN = 4
        }

        /// <summary>
        /// Each provider value is a single bit and is passed to the native call one at a time.
        /// </summary>
        public enum WSC_SECURITY_PROVIDER : int
        {
            FIREWALL = 0x1,
            AUTOUPDATE_SETTINGS = 0x2,
            ANTIVIRUS = 0x4,
            ANTISPYWARE = 0x8,
            INTERNET_SETTINGS = 0x10,
            USER_ACCOUNT_CONTROL = 0x20,
            SERVICE = 0x40
        }

        [DllImport("wscapi.dll", EntryPoint = "WscGetSecurityProviderHealth")]
        public static extern int WscGetSecurityProviderHealth(int inValue, ref int outValue);

        public static WSC_SECURITY_PROVIDER_HEALTH GetSecurityProviderHealth(int inputValue)
        {
            // The native return code is ignored. If the call leaves -1 in place or returns a
            // number outside the enum, the result is UNKNOWN.
            int outputValue = -1;
            WscGetSecurityProviderHealth(inputValue, ref outputValue);
            foreach (WSC_SECURITY_PROVIDER_HEALTH status in Enum.GetValues(typeof(WSC_SECURITY_PROVIDER_HEALTH)))
            {
                if ((int)status == outputValue)
                {
                    return status;
                }
            }
            return WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_UNKNOWN;
        }

        public static Dictionary<string, string> GetComputerStatus()
        {
            Dictionary<string, string> status = new Dictionary<string, string>();
            // Adds one entry per provider, seven in all, keyed by the provider enum name with the
            // health enum name as the value.
            foreach (WSC_SECURITY_PROVIDER provider in Enum.GetValues(typeof(WSC_SECURITY_PROVIDER)))
            {
                status.Add(provider.ToString(), GetSecurityProviderHealth((int)provider).ToString());
            }
            return status;
        }

        public static string GetUACStatus()
        {
            WSC_SECURITY_PROVIDER_HEALTH health = GetSecurityProviderHealth((int)WSC_SECURITY_PROVIDER.USER_ACCOUNT_CONTROL);
            // Returns "1" for good and "0" for poor or snooze. Not monitored and unknown give an
            // empty string.
            if (health == WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_GOOD)
            {
                return "1";
            }
            else if (health == WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_POOR || health == WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_SNOOZE)
            {
                return "0";
            }
            else
            {
                return "";
            }
        }

        public static string GetOSUpdateStatus()
        {

            WSC_SECURITY_PROVIDER_HEALTH health = GetSecurityProviderHealth((int)WSC_SECURITY_PROVIDER.AUTOUPDATE_SETTINGS);
            // Unlike the UAC check, not monitored also counts as "1" here.
            if (health == WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_GOOD ||
                health == WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_NOTMONITORED)
            {
                return "1";
            }
            else if (health == WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_POOR || health == WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_SNOOZE)
            {
                return "0";
            }
            else
            {
                return "";
            }
        }
    }
}
