using System;
using IXVEVO.SupportFramework.Common.Utilities;
using LordaRix.Utilities;

namespace LordaRix.Actions
{
    /// <summary>
    /// Opens a redirector page for a context string. Any failure is only logged, so a caller gets
    /// no signal that nothing opened.
    /// </summary>
    class RegURL
    {
        /// <summary>
        /// Open the support web page of the context through the redirector.
        /// </summary>
        public void OpenRegURL(string context, string serialNumber, string search)
        {
            try
            {
                // An empty search leaves the earlier Parser.search in place rather than clearing
                // it.
                if (!string.IsNullOrEmpty(search))
                {
                    Parser.search = search;
                }

                // the redirector query ends with the context, so the state data follows it as its own parameter
                if (Parser.IsSendStateData)
                {
                    // GetEncodedStateData URL-encodes the whole block, so its inner '&' separators
                    // stay inside this one parameter.
                    context += "&StateData=" + Parser.GetEncodedStateData();
                }

                if (DebugLog.IsDebug)
                {
                    // serialNumber only feeds this log line. The state data reads
                    // Parser.serialNumber instead.
                    DebugLog.LogDebugMessage("In RegURL, open the web page of context " + context + " for serial number " + serialNumber, DebugLog.IndentType.None);
                }

                ProcessLauncherHelper.LaunchRedirector(context);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in OpenRegURL: " + ex.ToString(), DebugLog.IndentType.None);
                }
            }
        }
    }
}
