/*
 * Parses the launcher's command line into an action string and a serial number, then dispatches
 * that action to registry updates, diagnostic runs, browser or viewer launches, recovery tools or
 * a URL opener. ParseArguments must run first: it fills the static fields (context, serialNumber,
 * search and the switch flags) that ActionDispatcher, GetEncodedStateData and the helpers read
 * later. The antivirus path runs from the /mcafee case through SetNoAVKey into SetMcAfeeKeys,
 * which rewrites the NoAV, vendor and Defender values under the Devices key. The short disk test
 * path uses a global mutex so that only one instance runs the diagnostic. After the diagnostic,
 * ParseCeementLogForTest merges event-log records, battery results and the previous Events.json
 * into a deduplicated new Events.json. Most steps catch and log their own exceptions, so failures
 * usually leave the registry or files partly updated rather than ending the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using ContactTechnicalSupport.Model;
using IXVEVO.SupportAssistant.Engine.Utils;
using IXVEVO.SupportAssistant.Web.Tester;
using IXVEVO.SupportFramework.Common.Utilities;
using LordaRix.Actions;
using LordaRix.ScheduleTask;
using LordaRix.Security;
using Microsoft.Win32;
using static LordaRix.Common;
using Environment = System.Environment;

namespace LordaRix
{
	/// <summary>
	/// Parse results live in static fields so the static helpers can read them, while the relaunch
	/// state (_launcherArgs, _isLaunchedByTask) is per instance and only meaningful on the instance
	/// whose ParseArguments ran.
	/// </summary>
	internal class Parser
	{
		// for Start-HPSupportSolutionUI.ps1 -SerialNumber SerialNumber  "learnhpnotifications"
		internal static string context = string.Empty;

		/// <summary>
		/// Set from the second argument or from a SerialNumber= pair in the first. It keeps the
		/// caller's case when the single-argument URL form supplied it. GetEncodedStateData reads
		/// an empty value as the local PC, and the printer case builds its device registry path
		/// from it.
		/// </summary>
		internal static string serialNumber = string.Empty;
		/// <summary>
		/// Filled only from a /Search= switch. The text after the prefix keeps its original case,
		/// because it is cut from the trimmed original argument rather than the lowercased copy.
		/// </summary>
		public static string search = string.Empty;
		public static string replacedSearch = string.Empty;
		public static bool doNotneedencode = false;
		/// <summary>
		/// Appended to the relaunch arguments when an elevated instance hands off to a scheduled
		/// task. ParseArguments removes it again, ignoring case, and sets _isLaunchedByTask, so the
		/// relaunched process opens the page directly instead of creating another task.
		/// </summary>
		private static string _launchedByTaskFlag = "/LaunchedByInstantTask";
		/// <summary>
		/// Every argument except the task flag, each followed by a space, e.g. "/learnx ABC123 ".
		/// Because of that trailing space, appending _launchedByTaskFlag needs no separator and
		/// yields "/learnx ABC123 /LaunchedByInstantTask".
		/// </summary>
		private string _launcherArgs;
		private bool _isLaunchedByTask;

		/// <summary>
		/// These switch flags are combined with |= over all arguments, so one matching switch
		/// anywhere after the first argument turns them on for the rest of the process.
		/// </summary>
		public static bool IsSendingSerialNumber = false;
		/// <summary>
		/// When true, GetEncodedStateData takes the CC field from the two-letter registry Country
		/// value (GetCCC) instead of from PCStateData.
		/// </summary>
		public static bool IsUsingCCC = false;

		public static bool IsSendStateData = false;

		private static string Location = string.Empty;

		/// <summary>
		/// Recomputed on every access. Is64BitSystem decides whether WOW6432Node\ is inserted,
		/// giving "SOFTWARE\WOW6432Node\HP\" on a 64-bit OS and "SOFTWARE\HP\" otherwise.
		/// Devices_HKLM, HPSA_HKLM and HPSF_HKLM all build on this value.
		/// </summary>
		public static string HP_HKLM => "SOFTWARE\\" + Set64BitPath() + @"HP\";

		public static string Devices_HKLM => HP_HKLM + @"HPActiveSupport\Devices"; // SOFTWARE\\HP\HPActiveSupport\Devices

		public static string HPSA_HKLM => HP_HKLM + @"HPActiveSupport"; // SOFTWARE\\HP\HPActiveSupport

		public static string HPSF_HKLM => HPSA_HKLM + @"\HPSF";

		/// <summary>
		/// Returns the registry Country value only when it is exactly two characters long; a
		/// missing key, a missing value or any other length gives "". The process bitness picks the
		/// node: a 64-bit process names Wow6432Node explicitly, and a 32-bit process is redirected
		/// there by Windows, so both read the same 32-bit view.
		/// </summary>
		public static string GetCCC()
		{
			string wowNode = string.Empty;
			if (IntPtr.Size == 8)
			{
				wowNode = @"Wow6432Node\";
			}
			else
			{
				wowNode = "";
			}

			using (RegistryKey hpsfKey = Registry.LocalMachine.OpenSubKey("Software\\" + wowNode + @"HP\HPActiveSupport\HPSF"))
			{
				if (hpsfKey != null)
				{
					object country = hpsfKey.GetValue("Country");
					if (country != null && !string.IsNullOrEmpty(country.ToString()) && country.ToString().Length == 2)
					{
						return country.ToString();
					}
				}
			}

			return "";
		}

		/// <summary>
		/// Builds one name=value&amp;... query string from PCStateData, passing serialNumber so the
		/// fields describe the target device. The whole string is URL-encoded once more at the end,
		/// so separators survive as data: "&amp;" becomes %26, "=" becomes %3d, and a product name
		/// "A B", already encoded to "A+B", ends up as "A%2bB".
		/// </summary>
		public static string GetEncodedStateData()
		{
			PCStateData stateData = new PCStateData();
			StringBuilder builder = new StringBuilder();
			builder.Append("HpsaVersion=" + stateData.HpsaVersion);
			builder.Append("&HpsaUpdateMode=" + stateData.HpsaUpdateMode);
			builder.Append("&HpsaLastRun=" + stateData.HpsaLastRun);
			builder.Append("&HpsaUpdateNb=" + stateData.HpsaUpdateNb);
			builder.Append("&PL=" + stateData.GetProductLineCode(serialNumber));
			builder.Append("&Memory=" + stateData.Memory);
			builder.Append("&ProductNumber=" + stateData.GetProductNumber(serialNumber));
			builder.Append("&ProductName=" + HttpUtility.UrlEncode(stateData.GetProductName(serialNumber)));
			builder.Append("&ProductNameOID=" + stateData.GetProductNameOID(serialNumber));
			// The HostPC_* fields appear only when a serial number was given and it differs from
			// the local PC's own. The getters are then called with an empty serial to describe the
			// machine the launcher runs on.
			if (!string.IsNullOrEmpty(serialNumber) && serialNumber != stateData.GetLocalPCSn())
			{
				builder.Append("&HostPC_PL=" + stateData.GetProductLineCode(""));
				builder.Append("&HostPC_Pn=" + stateData.GetProductNumber(""));
				builder.Append("&HostPC_Pname=" + HttpUtility.UrlEncode(stateData.GetProductName("")));
				builder.Append("&HostPC_OID=" + stateData.GetProductNameOID(""));
			}

			builder.Append("&LC=" + stateData.LC);
			if (IsUsingCCC)
			{
				builder.Append("&CC=" + GetCCC());
			}
			else
			{
				builder.Append("&CC=" + stateData.CC);
			}

			builder.Append("&WSD=" + stateData.GetWSD(serialNumber));
			builder.Append("&WED=" + stateData.GetValue("WED", serialNumber));
			builder.Append("&CED=" + stateData.GetValue("CED", serialNumber));
			builder.Append("&OS=" + stateData.OS);
			builder.Append("&OSUpdateMode=" + stateData.OSUpdateMode);
			builder.Append("&UAC=" + stateData.UAC);
			builder.Append("&WifiStatus=" + stateData.WifiStatus);
			builder.Append("&WifiStrength=" + stateData.WifiStrength);
			builder.Append("&BluetoothStatus=" + stateData.BluetoothStatus);
			builder.Append("&HDUsage=" + stateData.HDUsage);
			builder.Append("&HDSmartStatus=" + stateData.HDSmartStatus);
			builder.Append("&RcvrMedia=" + stateData.RcvrMedia);
			builder.Append("&RcvrPart=" + stateData.RcvrPart);
			builder.Append("&diags=" + stateData.GetAlldiags());

			string stateDataText = builder.ToString();
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
					stateDataText,
					DebugLog.IndentType.None);
			}

			// The empty check matters only in principle, since the builder always contains at
			// least the field names. The debug log above records the readable string before it is
			// encoded.
			if (!string.IsNullOrEmpty(stateDataText))
			{
				stateDataText = HttpUtility.UrlEncode(stateDataText);
			}

			return stateDataText;
		}

		/// <summary>
		/// Chooses between a direct verdict and the full check. If the ObjectState key exists and
		/// either of its two NoAV marker values is present, whatever the value holds, NoAV is set
		/// to true and the vendor flag to false without a security-center query. Otherwise
		/// SetMcAfeeKeys runs. A null devicesKey throws inside the try and is only logged.
		/// </summary>
		private static void SetNoAVKey(RegistryKey devicesKey)
		{
			try
			{
				RegistryKey objectState =
					Registry.LocalMachine.OpenSubKey(HPSF_HKLM + @"\ObjectState");

				if (objectState == null)
				{
					// this means the  query result is null,then need to query the security
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
							"In SetNoAVKey, ObjectState reg key not exists, enter SetMcAfeeKeys",
							DebugLog.IndentType.None);
					}

					SetMcAfeeKeys(devicesKey);
				}
				else
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"In SetNoAVKey, ObjectState reg key exists",
						DebugLog.IndentType.None);
					if (objectState.GetValue("McAfeeNoAV_A") != null ||
						objectState.GetValue("McAfeeNoAV_B") != null)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
							"McAfeeNoAV_A or McAfeeNoAV_B is not null, so set NoAV key=true and McAfee=false directly",
							DebugLog.IndentType.None);

						// SetValue with a bool stores the text "True" or "False" as a string
						// value, not a DWORD. Readers of these values therefore compare strings.
						devicesKey.SetValue("NoAV", true);
						devicesKey.SetValue("McAfee", false);
					}
					else
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
							"both McAfeeNoAV_A and McAfeeNoAV_B are null, enter SetMcAfeeKeys",
							DebugLog.IndentType.None);

						SetMcAfeeKeys(devicesKey);
					}
				}
			}
			catch (Exception exception)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"Exception in SetNoAVKey method: " + exception.ToString(),
						DebugLog.IndentType.None);
				}
			}
		}

		/// <summary>
		/// Starts by deleting the NoAV, vendor and Defender values, so that any value not rewritten
		/// below ends up absent rather than stale. It then branches on the security center's
		/// ANTIVIRUS health text. A poor state decides from the product list alone. A good state
		/// also reads the vendor's subscription status to set the vendor flag and its companion
		/// date value.
		/// </summary>
		private static void SetMcAfeeKeys(RegistryKey devicesKey)
		{
			try
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"Begin SetMcAfeeKey",
						DebugLog.IndentType.None);
				}

				devicesKey.DeleteValue("NoAV", false);
				devicesKey.DeleteValue("McAfee", false);
				devicesKey.DeleteValue("Defender", false);

				// Indexing the status dictionary throws if ANTIVIRUS is missing, and the catch
				// below then swallows it with the three values already deleted. The /mcafee caller
				// checks ContainsKey first to avoid this.
				if (SecCenter.GetComputerStatus()["ANTIVIRUS"] != "WSC_SECURITY_PROVIDER_HEALTH_GOOD")
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"PC security health is poor",
						DebugLog.IndentType.None);
					var mcAfeeApi = new McAfeeAPI();
					var avProducts = mcAfeeApi.GetAVProducts();
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"avProducts count=" + avProducts.Length,
						DebugLog.IndentType.None);
					// With no registered products at all, the machine is marked as having no
					// antivirus.
					if (avProducts.Length == 0)
					{
						devicesKey.SetValue("NoAV", true);
						devicesKey.SetValue("McAfee", false);
					}
					else
					{
						// Detected by security center,but not include mcafee,like norton and symantec,would set NoAV key
						bool containMacfee = false;
						foreach (var avProduct in avProducts)
						{
							// This branch matches the vendor name ignoring case. The good-health
							// branch further down matches the exact-case "McAfee" instead.
							if (avProduct.Name.ToLower().Contains("mcafee")) // checking for mcafee, lowercase m
							{
								containMacfee = true;
							}
						}

						// NoAV is set when the vendor is absent, or when it is present and
						// CheckMcAfeeClause reports the machine older than its day limit. If the
						// vendor is present on a younger machine, nothing is written, so NoAV and
						// the vendor flag stay deleted.
						if (!containMacfee /* mcafee is not present */ ||
						    (containMacfee && CheckMcAfeeClause())
						    /* mcafee is present but the machine is past the clause period */)
						{
							devicesKey.SetValue("NoAV", true);
							devicesKey.SetValue("McAfee", false);
						}

						// Defender counts as on only for a product whose status text lowercases to
						// "on" and whose name contains "Windows Defender" with exact case.
						var defenderProducts =
							avProducts.Where(e => e.Status.ToString().ToLower() == "on" &&
							                      e.Name.Contains("Windows Defender"));

						if (defenderProducts != null && defenderProducts.Count() > 0)
						{
							devicesKey.SetValue("Defender", "on");
						}
						else
						{
							devicesKey.DeleteValue("Defender", false);
						}
					}

					IXVEVO.SupportFramework.Common.Utilities.DebugLog.Flush(true);
				}
				else
				{
					// Mcfee check begin
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"PC security health is good",
						DebugLog.IndentType.None);
					// Good-health branch. The product list is read again, and the vendor's
					// subscription status decides the vendor flag.
					var mcAfeeApi = new McAfeeAPI();
					var avProducts = mcAfeeApi.GetAVProducts();

					foreach (var avProduct in avProducts)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
							"Status.ToString().ToLower()=" + avProduct.Status.ToString().ToLower(),
							DebugLog.IndentType.None);
					}

					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
							"the count of aVProducts is: " + avProducts.Count(),
							DebugLog.IndentType.None);
					}

					if (avProducts != null && avProducts.Count() > 0)
					{
						// get the av products which display 
						var tmp = avProducts.Where(e =>
							e.Status.ToString().ToLower() == "on" || !e.Name.Contains("Windows Defender"));

						// the security center query result contains the AV result and contains mcafee(At present, mcafee version can not support 
						// AntivirusProduct in annexE, only can rely on security center result).we rely on Security center result to get the av list
						if (tmp != null && tmp.Count() > 0)
						{
							// The filter above keeps every product except a Windows Defender entry
							// whose status is not on. If anything remains, the machine is treated
							// as protected: NoAV stays absent, and the vendor status below decides
							// the flag. The Where query is lazy, so each Count() and ElementAt
							// call re-runs it over avProducts.
							devicesKey.DeleteValue("NoAV", false);
							devicesKey.DeleteValue("McAfee", false);

							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
								"tmp count=" + tmp.Count(),
								DebugLog.IndentType.None);
							for (int i = 0; i < tmp.Count(); i++)
							{
								McAfeeAPI.AVProduct av = tmp.ElementAt(i);
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
									"av name:" + av.Name,
									DebugLog.IndentType.None);
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
									"av name contains McAfee:" +
									av.Name.Contains("McAfee")
										.ToString(),
									DebugLog.IndentType.None);
							}

							// The first product whose name contains "McAfee" (case-sensitive)
							// supplies the status, and the loop stops there. A null status means
							// either that no such product was found or that the product carried
							// none.
							McAfeeAPI.McAfeeStatusInfo mcStatus = null;
							for (int i = 0; i < tmp.Count(); i++)
							{
								McAfeeAPI.AVProduct av = tmp.ElementAt(i);
								if (av.Name.Contains("McAfee"))
								{
									if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
									{
										IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
											"one of the antivirus Product is McAfee",
											DebugLog.IndentType.None);
									}

									mcStatus = av.McAfeeStatus;
									break;
								}
								else
								{
									if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
									{
										IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
											"this antivirus Product is not McAfee",
											DebugLog.IndentType.None);
									}
								}
							}

							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
								"McAfee status is null: " + (mcStatus == null).ToString(),
								DebugLog.IndentType.None);

							// even not get the mcstatus from the warranty receipt, but the av product contains mcafee, and it is in warranty, would consider the mcafee valid.
							if (mcStatus == null)
							{
								// the mcafee status info rely on the warranty receipt api call
								if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
										"check if macfee is present through registrykey",
										DebugLog.IndentType.None);
								}

								// When the product list gave no status, the uninstall-registry
								// check can still find the vendor installed, and a status is then
								// requested from the API directly. If both fail, mcStatus stays
								// null and no vendor value is written.
								if (IsMcafeePresent())
								{
									if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
									{
										IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
											"macfee is present on this machine",
											DebugLog.IndentType.None);
									}

									mcStatus = mcAfeeApi.GetMcAfeeStatus();
								}
							}

							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
								"McAfee status is null: " + (mcStatus == null).ToString(),
								DebugLog.IndentType.None);

							if (mcStatus != null)
							{
								if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
										"McAfee status：" + mcStatus.IsActive + "," +
										mcStatus.DaysLeft + "," +
										mcStatus.DaysSinceExpiry,
										DebugLog.IndentType.None);
								}

								// An active subscription sets the flag and stores the expiry as
								// UTC today plus DaysLeft, formatted as eight digits
								// year-month-day. For example, DaysLeft 30 writes the date thirty
								// days ahead. Any negative DaysLeft skips the date, not only -1.
								if (mcStatus.IsActive)
								{
									devicesKey.SetValue("McAfee", true);

									int daysLeft = mcStatus.DaysLeft;
									string date = "";
									if (daysLeft >= 0) // when daysleft=-1,just no result,do not need set date
									{
										DateTime timeNow = DateTime.UtcNow;
										timeNow = timeNow.AddDays(daysLeft);
										date = timeNow.ToString("yyyyMMdd", new CultureInfo("en-US"));
										devicesKey.SetValue("McAfeeSub", date);
									}
								}
								else
								{
									// An inactive subscription clears the flag. The companion date
									// is written only when DaysLeft is exactly 0, as UTC today
									// minus DaysSinceExpiry; DaysSinceExpiry 10 writes the date
									// ten days back.
									devicesKey.SetValue("McAfee", false);

									int daysLeft = mcStatus.DaysLeft;
									string date = "";
									if (daysLeft == 0)
									{
										int daysSinceExpiry = mcStatus.DaysSinceExpiry;
										DateTime timeNow = DateTime.UtcNow;
										timeNow = timeNow.AddDays(-daysSinceExpiry);
										date = timeNow.ToString("yyyyMMdd", new CultureInfo("en-US"));
										devicesKey.SetValue("McAfeeSub", date);
									}
								}
							}

							IXVEVO.SupportFramework.Common.Utilities.DebugLog.Flush(true);

							// mcafee check end
						}
						else
						{
							// Products exist, but the only ones are Windows Defender entries that
							// are not on, so the machine is marked as having no antivirus.
							devicesKey.SetValue("NoAV", true);
							devicesKey.SetValue("McAfee", false);
						}

						// Same Defender rule as in the poor-health branch: status "on" and an
						// exact-case name match are required to write "on". Otherwise the value is
						// deleted.
						var defenderProducts =
							avProducts.Where(e => e.Status.ToString().ToLower() == "on" &&
							                      e.Name.Contains("Windows Defender"));

						if (defenderProducts != null && defenderProducts.Count() > 0)
						{
							devicesKey.SetValue("Defender", "on");
						}
						else
						{
							devicesKey.DeleteValue("Defender", false);
						}
					}
					else
					{
						// The branch also runs when GetAVProducts returns an empty array.
						devicesKey.SetValue("NoAV", true);
						devicesKey.SetValue("McAfee", false);
					}
				}
			}
			catch (Exception exception)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"Exception in SetMcAfeeKeys method" + exception.ToString(),
						DebugLog.IndentType.None);
				}
			}
		}

		/// <summary>
		/// Returns the registry sub-path prefix for the 32-bit view on a 64-bit OS, and nothing on
		/// a 32-bit OS. The HP_HKLM family, IsMcafeePresent, getDateFromReg and several dispatcher
		/// cases build their paths from it.
		/// </summary>
		public static string Set64BitPath()
		{
			if (!Is64BitSystem)
			{
				return string.Empty;
			}

			return @"WOW6432Node\";
		}

		/// <summary>
		/// Looks for the vendor in two uninstall entries. The second entry is consulted only when
		/// the first key does not exist at all: a first key whose Publisher does not match gives
		/// false without checking the second. A non-string Publisher makes the cast throw, and the
		/// caller's catch handles it.
		/// </summary>
		private static bool IsMcafeePresent()
		{
			bool isMcAfeePresent = false;
			string mscKey = "SOFTWARE\\" + Set64BitPath() +
			                @"Microsoft\Windows\CurrentVersion\Uninstall\MSC";
			RegistryKey stack = Registry.LocalMachine.OpenSubKey(mscKey);
			if (stack != null)
			{
				string publisher = (string)stack.GetValue("Publisher", string.Empty);
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"Publisher for Mcafee in mscKey:" + publisher,
						DebugLog.IndentType.None);
				}

				if (!string.IsNullOrEmpty(publisher) && publisher.ToLowerInvariant().Contains("mcafee"))
				{
					isMcAfeePresent = true;
				}
			}
			else
			{
				string mscAgentKey = "SOFTWARE\\" + Set64BitPath() +
				                     @"Microsoft\Windows\CurrentVersion\Uninstall\McAfeeAgent";
				RegistryKey mcafeeAgentStack = Registry.LocalMachine.OpenSubKey(mscAgentKey);
				if (mcafeeAgentStack != null)
				{
					string publisher = (string)mcafeeAgentStack.GetValue("Publisher", string.Empty);

					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
							"Publisher for Mcafee in mscAgentKey:" + publisher,
							DebugLog.IndentType.None);
					}

					if (!string.IsNullOrEmpty(publisher) &&
					    publisher.ToLowerInvariant().Contains("mcafee"))
					{
						isMcAfeePresent = true;
					}
				}
			}

			return isMcAfeePresent;
		}

		// check whether the os is 64 bit
		public static bool Is64BitSystem
		{
			// Detects a 64-bit OS by the presence of syswow64\notepad.exe on the system drive. The
			// drive root comes from the system directory, e.g. "C:\" +
			// "Windows\syswow64\notepad.exe", so the OS folder is assumed to be named Windows.
			get
			{
				return File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"Windows\syswow64\notepad.exe");
			}
		}

		/// <summary>
		/// Expects the first eight characters to be year, month and day digits, and returns the
		/// whole days from that date up to local today; a future date gives a negative number. A
		/// string that is empty, short or invalid (including the "" that getDateFromReg returns on
		/// failure) throws inside the try and yields 0.
		/// </summary>
		private static int calculateAge(string dateStr)
		{
			try
			{
				int iTotalNumberOfDaysFromLastBirthday = 0;
				var year = int.Parse(dateStr.Substring(0, 4));
				var month = int.Parse(dateStr.Substring(4, 2));
				var day = int.Parse(dateStr.Substring(6, 2));
				DateTime dtDateOfBirth = new DateTime(year, month, day);
				iTotalNumberOfDaysFromLastBirthday =
					DateTime.Today.Subtract(dtDateOfBirth).Days;
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"The machine has been alive for " + iTotalNumberOfDaysFromLastBirthday +
						" days  \r\n",
						DebugLog.IndentType.None);
				}

				return iTotalNumberOfDaysFromLastBirthday;
			}
			catch (Exception exc)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						$"Exception getting days from BOD: {exc.Message} \r\n",
						DebugLog.IndentType.None);
				}

				return 0;
			}
		}

		/// <summary>
		/// Returns the WSD string from the Warranty key, or "". A missing key makes statusKey null,
		/// and the resulting exception is caught and turns into "". A value of any type other than
		/// string fails the cast and also gives "".
		/// </summary>
		private static string getDateFromReg()
		{
			try
			{
				string dateFromReg = string.Empty;
				RegistryKey statusKey =
					Registry.LocalMachine.OpenSubKey("Software\\" + Set64BitPath() +
					                                 @"HP\HPActiveSupport\HPSF\Warranty");
				if ((string)statusKey.GetValue("WSD") != null)
				{
					dateFromReg = (string)statusKey.GetValue("WSD");
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
							"The born on date for this machine is " + dateFromReg + " \r\n",
							DebugLog.IndentType.None);
					}

					return dateFromReg;
				}

				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"The born on date for this machine is " + dateFromReg + " \r\n",
						DebugLog.IndentType.None);
				}

				return dateFromReg;
			}
			catch (Exception exc)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						$"Exception getting date from registry: {exc.Message} \r\n",
						DebugLog.IndentType.None);
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// True only when the stored date lies more than 94 days in the past. A missing or
		/// unparsable date makes calculateAge return 0, so the result is false. The caller in
		/// SetMcAfeeKeys then leaves NoAV unset for a machine that has the vendor installed.
		/// </summary>
		private static bool CheckMcAfeeClause()
		{
			bool isInClause = false;
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
					"Starting ***  Check McAfee exclusivity clause  ****",
					DebugLog.IndentType.None);
			}

			try
			{
				int ageMachineFromBOD = calculateAge(getDateFromReg());
				if (ageMachineFromBOD > 94)
				{
					isInClause = true;
				}
				else
				{
					isInClause = false;
				}

				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"Is the Machine age is upper than 94 days? " + isInClause.ToString(),
						DebugLog.IndentType.None);
				}
			}
			catch (Exception exception)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"An exception occurred while Checking McAfee exclusivity clause: " +
						exception.ToString(),
						DebugLog.IndentType.None);
				}
			}

			return isInClause;
		}

		private bool IfUWPWindiagInstalled()
		{
			bool IsInstallUWP = false;
			RegistryKey regKeyFilter = Registry.ClassesRoot.OpenSubKey(
				@"Local Settings\Software\Microsoft\Windows\CurrentVersion\" +
				@"AppModel\Repository\Packages");
			if (regKeyFilter != null)
			{
				string[] strPackageName = regKeyFilter.GetSubKeyNames();
				if (strPackageName != null && strPackageName.Length > 0)
				{
					foreach (string strPkgName in strPackageName)
					{
						if (strPkgName.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows"))
						{
							int begain = strPkgName.IndexOf("_");
							int end = strPkgName.IndexOf("_", begain + 1);
							if (begain > 0 && end > 0 && begain < end)
							{
								var windiagversionstr = strPkgName.Substring(begain + 1, end - begain - 1);
								var version = new Version(windiagversionstr);
								var minversion = new Version("1.5.6.0");
								if (version >= minversion)
								{
									IsInstallUWP = true;
								}
								else
								{
									DebugLog.LogDebugMessage(
										"windiag version is lower than 1.5.6.0",
										DebugLog.IndentType.None);
								}
							}
						}
					}
				}
			}

			return IsInstallUWP;
		}

		/// <summary>
		/// Routes the already lowercased action. A 64-bit process picks the x86 Program Files
		/// folder and a 32-bit process the plain one, so both resolve the same 32-bit install
		/// folder. Labels without a leading slash, such as iswindiaguwpexist, match only when the
		/// argument was passed without one. Anything unmatched goes to the default case, which
		/// handles the /cb_ and /hp_ prefixes or opens a URL.
		/// </summary>
		private void ActionDispatcher(string action)
		{
			string mainAppPath = string.Empty;
			if (IntPtr.Size == 8)
			{
				mainAppPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
			}
			else
			{
				mainAppPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
			}

			mainAppPath += @"\HP\HP Support Framework\";

			if (DebugLog.IsDebug)
			{
				DebugLog.LogDebugMessage(
					$"In launcher mainAPPPath is {mainAppPath} and action is {action}",
					DebugLog.IndentType.None);
			}

			switch (action)
			{
				// Clears all four diagnostics values first, so each run reports only what is found
				// now. The key is opened writable and created if missing. The Win32 entries come
				// from the Start Menu shortcut and its target's ProductVersion. The package loop
				// does not stop, so when several packages match, the last one's version wins.
				case "iswindiaguwpexist":
				{
					try
					{
						string hpaRegisterPath = "Software\\" + Set64BitPath() + @"HP\HPActiveSupport";
						RegistryKey hpaKey = Registry.LocalMachine.OpenSubKey(hpaRegisterPath, true);
						if (hpaKey == null)
						{
							hpaKey = Registry.LocalMachine.CreateSubKey(hpaRegisterPath);
						}

						hpaKey.DeleteValue("IsWindiagExist", false);
						hpaKey.DeleteValue("WindiagVersion", false);
						hpaKey.DeleteValue("IsWindiagUWPExist", false);
						hpaKey.DeleteValue("WindiagUWPVersion", false);

						string shortcutpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
						shortcutpath += @"\Microsoft\Windows\Start Menu\Programs\HP Help and Support\HP PC Hardware Diagnostics Windows.lnk";
						if (File.Exists(shortcutpath))
						{
							if (DebugLog.IsDebug)
							{
								DebugLog.LogDebugMessage(
									"Windiag win32 exist",
									DebugLog.IndentType.None);
							}

							hpaKey.SetValue("IsWindiagExist", "true");
							var info = FileVersionInfo.GetVersionInfo(Common.GetShortcutTarget(shortcutpath));
							hpaKey.SetValue("WindiagVersion", info.ProductVersion);
						}

						RegistryKey regKeyFilter = Registry.ClassesRoot.OpenSubKey(
							@"Local Settings\Software\Microsoft\Windows\CurrentVersion\" +
							@"AppModel\Repository\Packages");
						if (regKeyFilter != null)
						{
							string[] strPackageName = regKeyFilter.GetSubKeyNames();
							if (strPackageName != null && strPackageName.Length > 0)
							{
								foreach (string strPkgName in strPackageName)
								{
									//  "AD2F1837.HPPCHardwareDiagnosticsWindows_1.5.5.0_x64__v10z8vjag6ts6"
									if (strPkgName.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows"))
									{
										hpaKey.SetValue("IsWindiagUWPExist", "true");
										int begain = strPkgName.IndexOf("_");
										int end = strPkgName.IndexOf("_", begain + 1);
										if (begain > 0 && end > 0 && begain < end)
										{
											var version = strPkgName.Substring(begain + 1, end - begain - 1);
											hpaKey.SetValue("WindiagUWPVersion", version);
										}
									}
								}
							}
						}

						if (hpaKey != null)
						{
							hpaKey.Close();
						}

					}
					catch (Exception ex)
					{
						if (DebugLog.IsDebug)
						{
							DebugLog.LogDebugMessage(
								"Exception when try to check if windiag exist: " +
								ex.ToString(),
								DebugLog.IndentType.None);
						}
					}
				}
					break;
				// Returns early when the security center reports no ANTIVIRUS entry, leaving the
				// Devices values untouched. A Devices key that fails to open passes null on, and
				// SetNoAVKey logs the resulting exception.
				case "/mcafee":
				{
					try
					{
						// complement the new logic that check if the security provider is good
						DebugLog.LogDebugMessage(
							"Check Computer Status from SecurityCenter Class",
							DebugLog.IndentType.None);
						var result = SecCenter.GetComputerStatus();

						foreach (var key in result.Keys)
						{
							DebugLog.LogDebugMessage(
								"key=" + key + ", value=" + result[key],
								DebugLog.IndentType.None);
						}

						if (!result.ContainsKey("ANTIVIRUS"))
						{
							DebugLog.LogDebugMessage(
								"security center does not contains ANTIVIRUS, so return directly",
								DebugLog.IndentType.None);
							return;
						}

						var devicesKey =
							Registry.LocalMachine.OpenSubKey(Devices_HKLM,
								true); // SOFTWARE\\HP\HPActiveSupport\Devices
						SetNoAVKey(devicesKey);
					}
					catch (Exception exception)
					{
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
								"Exception when run McAfee: " + exception.ToString(),
								DebugLog.IndentType.None);
						}
					}
				}
					break;

				case "/chrome":
					UpdateRegistryForChromePlugin(mainAppPath);
					break;

				// The access rule grants Modify and Synchronize to the world SID, so launchers
				// running under different accounts share one Global mutex. If opening the existing
				// mutex fails, this instance creates it already owned. IsNewInstance then reports
				// whether it really was new, which also covers two processes racing to create it.
				case "/launchhphwdiagshortdst":
				{
					if (DebugLog.IsDebug)
					{
						DebugLog.LogDebugMessage("enter the /launchhphwdiagshortdst case",
							DebugLog.IndentType.None);
					}

					var sec = new MutexSecurity();
					var rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
						MutexRights.Modify | MutexRights.Synchronize,
						AccessControlType.Allow);
					sec.AddAccessRule(rule);
					Mutex mutex = null;
					bool IsNewInstance;
					try
					{
						mutex = Mutex.OpenExisting("Global\\launchhphwdiagshortdst", MutexRights.FullControl);
						IsNewInstance = false;
					}
					catch (Exception)
					{
						mutex = new Mutex(true, @"Global\launchhphwdiagshortdst", out IsNewInstance, sec);
					}

					try
					{
						if (IsNewInstance)
						{
							if (DebugLog.IsDebug)
							{
								DebugLog.LogDebugMessage(
									"Begin Run Hdd Test",
									DebugLog.IndentType.None);
							}

							IsExistHDWiags();
							// Set running test time.
							var timeNowUct = DateTime.Now.ToUniversalTime();
							var time = string.Format("{0}-{1}-{2}T{3}:{4}:{5}.000000000Z",
								timeNowUct.Year, timeNowUct.Month.ToString("D2"), timeNowUct.Day.ToString("D2"),
								timeNowUct.Hour.ToString("D2"), timeNowUct.Minute.ToString("D2"), timeNowUct.Second.ToString("D2"));
							if (DebugLog.IsDebug)
							{
								DebugLog.LogDebugMessage(
									"the running test time is:" + time,
									DebugLog.IndentType.None);
							}

							if (IsExistHDWExe())
							{
								if (DebugLog.IsDebug)
								{
									DebugLog.LogDebugMessage(
										"begin run windiags exe version in launchhphwdiagshortdst",
										DebugLog.IndentType.None);
								}

								string shortcutpath = Common.ProgramDataPath() +
								                      @"\Microsoft\Windows\Start Menu\Programs\HP Help and Support\HP PC Hardware Diagnostics Windows.lnk";
								string fileName = Common.GetShortcutTarget(shortcutpath);
								var windiagversion = new Version(Common.GetWindiagVersion());
								if (windiagversion >= new Version("1.5.6.0"))
								{
									var timeout = 600000;

									string argv = "-shortdst";
									if (windiagversion >= new Version("1.6.1.0"))
									{
										argv = "-shortdst -launchpoint=76";
									}

									var task = Task.Run(() => RunTestWithArguments(argv, fileName,
										false)); // wait for at most 10 minutes
									// If the wait times out, the log is not parsed and the task
									// keeps running in the background. The mutex is still released
									// below.
									if (task.Wait(timeout))
									{
										if (DebugLog.IsDebug)
										{
											DebugLog.LogDebugMessage(
												"run windiags exe version::HDDTest is finished",
												DebugLog.IndentType.None);
										}

										// parse the ceementlog for cancel scenario for logo test.
										ParseCeementLogForTest(time);
									}
								}
							}
							else
							{
								if (IfUWPWindiagInstalled())
								{
									if (DebugLog.IsDebug)
									{
										DebugLog.LogDebugMessage(
											"begin run windiags uwp version in launchhphwdiagshortdst",
											DebugLog.IndentType.None);
									}

									var timeout = 600000;
									var windiagversion = new Version(Common.GetWindiagVersion(true));
									string argu = "hpdiags://shortdst";
									if (windiagversion >= new Version("1.6.1.0"))
									{
										argu = "hpdiags://shortdst&launchpoint=76";
									}

									// For the UWP build, the protocol URI goes in the fileName
									// slot and the argument slot stays empty. RunTestWithArguments
									// then starts it through the shell.
									var task = Task.Run(() =>
										RunTestWithArguments("", argu,
											true)); // wait for at most 10 minutes
									if (task.Wait(timeout))
									{
										if (DebugLog.IsDebug)
										{
											DebugLog.LogDebugMessage(
												"run windiags uwp version::HDDTest is finished",
												DebugLog.IndentType.None);
										}

										// parse the ceementlog for cancel scenario for logo test.
										ParseCeementLogForTest(time);
									}
								}
								else
								{
									DebugLog.LogDebugMessage(
										"windiag UWP not exist. so do nothing.",
										DebugLog.IndentType.None);
								}
							}

							if (DebugLog.IsDebug)
							{
								DebugLog.LogDebugMessage("End Run Hdd Test", DebugLog.IndentType.None);
							}

							// Only the owning instance releases, after the test and the log parse,
							// so a waiting instance proceeds only once Events.json has been
							// rewritten.
							mutex.ReleaseMutex();
							DebugLog.LogDebugMessage("Release the Mutex", DebugLog.IndentType.None);
						}
						else
						{
							DebugLog.LogDebugMessage(

								"try to run windiag again, wait until the first one exist",
								DebugLog.IndentType.None);
							// A second caller runs no test. It blocks until the owner releases the
							// mutex and then just disposes its handle in finally.
							mutex.WaitOne();
						}
					}
					catch (Exception exception)
					{
						if (DebugLog.IsDebug)
						{
							DebugLog.LogDebugMessage(
								"Exception in RunHDDTestSilently:" + exception.ToString(),
								DebugLog.IndentType.None);
						}
					}
					finally
					{
						if (mutex != null)
						{
							mutex.Dispose();
							mutex = null; // set to null after dispose
						}
					}
				}

					break;
				case "/launchhphwdiag":
				{
					if (DebugLog.IsDebug)
					{
						DebugLog.LogDebugMessage("enter the /launchhphwdiag case",
							DebugLog.IndentType.None);
					}

					string pathOfWindiagShortcut = string.Empty;
					string shortcutpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
					shortcutpath += @"\Microsoft\Windows\Start Menu\Programs\HP Help and Support\HP PC Hardware Diagnostics Windows.lnk";
					if (File.Exists(shortcutpath))
					{
						pathOfWindiagShortcut = shortcutpath;
						if (DebugLog.IsDebug)
						{
							DebugLog.LogDebugMessage("run desktop shortcut:" + pathOfWindiagShortcut,
								DebugLog.IndentType.None);
						}

						Process.Start(shortcutpath).WaitForExit();
					}

					if (string.IsNullOrEmpty(pathOfWindiagShortcut))
					{
						RegistryKey regKeyFilter = Registry.ClassesRoot.OpenSubKey(
							@"Local Settings\Software\Microsoft\Windows\CurrentVersion\" +
							@"AppModel\Repository\Packages");
						if (regKeyFilter != null)
						{
							string[] strPackageName = regKeyFilter.GetSubKeyNames();
							if (strPackageName != null && strPackageName.Length > 0)
							{
								foreach (string strPkgName in strPackageName)
								{
									if (strPkgName.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows"))
									{
										int begain = strPkgName.IndexOf("_");
										int end = strPkgName.IndexOf("_", begain + 1);
										if (begain > 0 && end > 0 && begain < end)
										{
											var windiagversionstr = strPkgName.Substring(begain + 1, end - begain - 1);
											var version = new Version(windiagversionstr);
											var minversion = new Version("1.5.5.0");
											if (version >= minversion)
											{
												try
												{
													// platform:UWP run the command  "hpdiags://
													if (DebugLog.IsDebug)
													{
														DebugLog.LogDebugMessage(
															"the received windiag param is:" + action,
															DebugLog.IndentType.None);
													}

													if (action.EndsWith("shortdst"))
													{
														Process.Start("hpdiags://shortdst");
													}
													else if (action.EndsWith("batterytest"))
													{
														Process.Start("hpdiags://batterytest");
													}
													else
													{
														Process.Start("hpdiags://").WaitForExit();
													}

													// A label rather than a path, set only so that the
													// later fallbacks see a non-empty marker and are
													// skipped.
													pathOfWindiagShortcut = "HP PC Hardware Diagnostics Windows UWP";
												}
												catch (Exception ex)
												{
													if (DebugLog.IsDebug)
													{
														DebugLog.LogDebugMessage(

															"Exception to start the hpdiags:// by cmd.exe:" +
															ex.ToString(),
															DebugLog.IndentType.None);
													}
												}

												// Leaves the package loop after the first package
												// that meets the version minimum, even when
												// Process.Start threw and the marker is still empty.
												break;
											}
										}
									}
								}
							}
						}
					}

					try
					{
						// this code is to request the windiag with the solution file(let it open the view entry point)
						// means here only to try to send the solution file to windiag
						if (string.IsNullOrEmpty(pathOfWindiagShortcut))
						{
							// send solution file and let it launch itself
							if (DebugLog.IsDebug)
							{
								DebugLog.LogDebugMessage(
									"Windiag run HPSFViewer.exe to show Solution_WinDiags.html",
									DebugLog.IndentType.None);
							}

							// get solutions path and solution path
							string solutionsDirectory = string.Empty;
							try
							{
								solutionsDirectory = mainAppPath + @"solutions\";
							}
							catch (Exception exc)
							{
								if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
										"in launcher, exception when get SolutionsDirectory :" + exc.ToString(),
										DebugLog.IndentType.None);
								}
							}

							// If reading the Lang value fails for any reason, locale stays "". The
							// solution path then becomes solutions\\Solution_WinDiags.html instead
							// of, for example, solutions\en\Solution_WinDiags.html.
							string locale = string.Empty;
							try
							{
								locale = "";
								try
								{
									locale = (string)Registry.LocalMachine
										.OpenSubKey("Software\\" + (IntPtr.Size == 8 ? @"Wow6432Node\" : "") +
												"HP\\HPActiveSupport\\HPHC").GetValue("Lang");
								}
								catch
								{
								}
							}
							catch (Exception exc)
							{
								if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
										"in launcher, exception when get Locale :" + exc.ToString(),
										DebugLog.IndentType.None);
								}
							}

							string solutionFile = solutionsDirectory + locale + @"\Solution_WinDiags.html";
							if (File.Exists(solutionFile))
							{
								if (DebugLog.IsDebug)
								{
									DebugLog.LogDebugMessage(
										"Send the solution file in following location:" + solutionFile,
										DebugLog.IndentType.None);
								}

								try
								{
									// The marker is set before the viewer starts and cleared again
									// on failure, so a failed start still reaches the URL
									// fallback.
									pathOfWindiagShortcut = solutionFile;
									var proc = new Process();
									ProcessStartInfo processInfo = new ProcessStartInfo()
									{
										FileName = mainAppPath + @"Resources\HPSFViewer.exe",
										Arguments = "Solution_WinDiags.html",
										WindowStyle = ProcessWindowStyle.Hidden,
										WorkingDirectory = mainAppPath
									};
									proc.StartInfo = processInfo;
									proc.Start();
								}
								catch (Exception exc)
								{
									if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
									{
										IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
											"Exception when HPSFViewer.exe run, will let redirect user to install file page, the exception:" +
											pathOfWindiagShortcut + Environment.NewLine +
											exc.ToString(), DebugLog.IndentType.None);
									}

									pathOfWindiagShortcut = string.Empty;
								}
							}
						}
					}
					catch
					{
					}

					if (string.IsNullOrEmpty(pathOfWindiagShortcut))
					{
						// fall back to webpage
						new RegURL().OpenRegURL("learnwindiags", serialNumber, string.Empty);
					}
				}

					break;
				case "/launchprinterhome":
				{
					string printerPath = string.Empty;
					string registryKeyPath = @"Software\HP\HPSF\Devices\" + serialNumber;
					RegistryKey deviceKey = null;
					try
					{
						deviceKey = Registry.CurrentUser.OpenSubKey(registryKeyPath);
						if (deviceKey != null)
						{
							var value = deviceKey.GetValue("Location", null);
							if (value != null)
							{
								printerPath = value.ToString();
							}
						}

						if (string.IsNullOrEmpty(printerPath))
						{
							registryKeyPath = "Software\\" + ((IntPtr.Size == 8) ? @"Wow6432Node\" : "") +
											  @"HP\HPActiveSupport\Devices\" +
											  serialNumber;
							deviceKey = Registry.LocalMachine.OpenSubKey(registryKeyPath);
							if (deviceKey != null)
							{
								var value = deviceKey.GetValue("Location", null);
								if (value != null)
								{
									printerPath = value.ToString();
								}
							}
						}

						if (!string.IsNullOrEmpty(printerPath))
						{
							bool isPingFailed = false;

							try
							{
								Ping pingSender = new Ping();
								int timeout = 3000;
								PingReply reply;
								reply = pingSender.Send(printerPath, timeout);
								if (reply.Status == IPStatus.Success)
								{
									var uri = "http://" + printerPath;
									//in some case,the printer ip address with query string,need to remove it try first
									Uri myUri = new Uri(uri);
									if (string.IsNullOrEmpty(myUri.Query))
									{
										if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
										{
											IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
												"No query string valid = true",
												DebugLog.IndentType.None);
										}

										Process.Start(uri);
									}
								}
								else
								{
									isPingFailed = true;
								}
							}
							catch
							{
								isPingFailed = true;
							}

							// Add error dialog based on the ping result.
							if (isPingFailed)
							{
								string caption = "Printer Home Page";
								string message =
									"Because the printer is not responding, the printer home page is unavailable at this time. Check the printer power and if printer is connected and try again.";
								System.Windows.MessageBox.Show(message, caption,
									System.Windows.MessageBoxButton.OK,
									System.Windows.MessageBoxImage.Exclamation);
							}
						}
					}
					catch (Exception ex)
					{
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
								"In Parser.cs, Exception when get location of device:" + Environment.NewLine +
								ex.ToString(), DebugLog.IndentType.None);
						}
					}
					finally
					{
						if (deviceKey != null)
						{
							deviceKey.Close();
						}
					}
				}
					break;

				case "/hpuserguide":
				{
					var hpUserGuide = new Actions.UserGuide();
					hpUserGuide.LaunchUserGuide();
				}

					break;
				case "/eventsjsondelete":
					DeleteEventsJsonFile();
					break;
				case "/bingmetricscollect":
				{
					// Deletes the old BrowserInfos value first, so an empty result from
					// GetBrowserErrorInfo leaves no value at all. This case has no try: a key that
					// fails to open throws into ParseArguments' catch.
					var browserInfosKey = Registry.LocalMachine.OpenSubKey(HPSA_HKLM, true); // SOFTWARE\\HP\\HPActiveSupport
					browserInfosKey.DeleteValue("BrowserInfos", false);

					string browserErrInfos = BingMetrics.GetBrowserErrorInfo();
					if (string.IsNullOrEmpty(browserErrInfos))
					{
						return;
					}

					browserInfosKey.SetValue("BrowserInfos", browserErrInfos);
				}
					break;

				//QFE--DMPOSWSUP-387
				case "/ispsdrpresent":
				{
					// Writes IsPSDRPresent from the installed module's version; see
					// SetIsPSDRPresentKey.
					SetIsPSDRPresentKey(mainAppPath);
					break;
				}

				default:
					try
					{
						if (!string.IsNullOrEmpty(action))
						{
							// The tool argument is rebuilt from the stored context, not from the
							// lowercased action. Everything after the first four characters keeps
							// its original case and gets a leading slash. Only the RecoveryMgr.exe
							// candidate receives it.
							if (action.StartsWith("/cb_"))
							{
								action = "/" + context.Substring("/cb_".Length);
								try
								{
									//rebecca.exe
									// ESD3.0 sample : "C:\Program Files\Hewlett-Packard\HP Recovery Manager\rebecca.exe" -f Driver_TPM
									string strProgFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

									//If machine type is wow64 will use c:\Program Files (x86)
									//In 32bit machine will get the rebecca.exe two way way 
									//1.%ProgramFiles%\HP\HP Recovery Manager\rebecca.exe
									//2.%ProgramFiles%\Hewlett - Packard\Recovery\RecoveryMgr.exe
									if ((bool)DynamicInvoke.Invoke("HP.SupportFramework.Common",
											"HP.SupportFramework.Common.AppProperties.SharedCommon", "Is64BitSystem",
											null) /*SharedCommon.Is64BitSystem*/
										&& strProgFiles.IndexOf(" (x86)") == -1)
									{
										// The " (x86)" suffix is added only when the reflected
										// check reports a 64-bit system and the path does not
										// already contain it. A 32-bit process on a 64-bit OS
										// already receives the suffixed folder.
										strProgFiles += @" (x86)";
									}

									string rebeccaPath = string.Empty;
									string rebeccaPath2 = strProgFiles + @"\HP\HP Recovery Manager\rebecca.exe";
									string rebeccaPath3 =
										strProgFiles + @"\Hewlett-Packard\HP Recovery Manager\rebecca.exe";
									string rmPath = strProgFiles + @"\Hewlett-Packard\Recovery\RecoveryMgr.exe";

									// Candidates are tried in a fixed order, and the first
									// existing file wins. Only the third, RecoveryMgr.exe, sets
									// isRecoveryMgr, and with it the argument passing.
									bool isRecoveryMgr = false;
									if (File.Exists(rebeccaPath2))
									{
										rebeccaPath = rebeccaPath2;
									}
									else if (File.Exists(rebeccaPath3))
									{
										rebeccaPath = rebeccaPath3;
									}
									else if (File.Exists(rmPath))
									{
										rebeccaPath = rmPath;
										isRecoveryMgr = true;
									}

									if (string.IsNullOrEmpty(rebeccaPath) || !File.Exists(rebeccaPath))
									{
										// exit directly
										return;
									}

									// verify rebecca.exe(cyberlink) signature before running:
									// For folder hashtype ('ESD3.0') it can be either Cyberlink ('ESD3.0' vendor) or HP Inc.,
									// since is becomes a criproc-signed standard HP driver update ('aa' vendor)
									// For TPM hashtype its ('ESD3.0') will remain signed by Cyberlink
									if (Security.Validation.VerifyHPSignature(rebeccaPath, "cyberlink")
									    || Security.Validation.VerifyHPSignature(rebeccaPath, "hewlett-packard")
									    || Security.Validation.VerifyHPSignature(rebeccaPath, "hewlett packard")
									    || Security.Validation.VerifyHPSignature(rebeccaPath, "hp inc"))
									{
										// The tool starts only if its signature matches one of the
										// four accepted signer names. Otherwise the case ends
										// silently, and any exception is swallowed by the empty
										// catch.
										ProcessStartInfo processInfo = new ProcessStartInfo();
										if (isRecoveryMgr)
										{
											processInfo.Arguments = action; // param like -a ClarityGUI
										}

										processInfo.FileName = rebeccaPath;
										Process p = new Process { StartInfo = processInfo };
										p.Start();
									}
								}
								catch
								{
								}
							}
							else if (action.StartsWith("/hp_"))
							{
								// Here the text after "/hp_" in context is used as a file name
								// inside the recovery folder, with its original case. The serial
								// number, when present, is the only argument passed.
								action = context.Substring("/hp_".Length);
								try
								{
									//For rm_tools_t11 path is %ProgramFiles%\Hewlett-Packard\HP Recovery Manager\
									string strProgFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
									string progFilePath = strProgFiles + @"\Hewlett-Packard\HP Recovery Manager\" + action;
									//If machine type is wow64 will use c:\Program Files (x86)
									//In 32bit machine will get the rebecca.exe from %programfiles(x86)%\HP\HP Recovery Manager\
									if (File.Exists(progFilePath) == false)
									{
										// The x86 folder is tried only when the plain Program
										// Files path lacks the file and the reflected check
										// reports a 64-bit system. A missing file in either place
										// ends the case without any message.
										if ((bool)DynamicInvoke.Invoke("HP.SupportFramework.Common",
												"HP.SupportFramework.Common.AppProperties.SharedCommon",
												"Is64BitSystem", null)
										) //SharedCommon.Is64BitSystem
										{
											if (strProgFiles.IndexOf(" (x86)") > 0)
											{
												progFilePath = strProgFiles + @"\Hewlett-Packard\HP Recovery Manager\" +
															   action;
											}
											else
											{
												progFilePath = strProgFiles + @" (x86)\Hewlett-Packard\HP Recovery Manager\" +
															   action;
											}

											if (File.Exists(progFilePath) == false)
											{
												return;
											}
										}
										else
										{
											return;
										}
									}

									// verify the recovery tool signature before running
									if (Security.Validation.VerifyHPSignature(progFilePath, "hewlett-packard") ||
										Security.Validation.VerifyHPSignature(progFilePath, "hewlett packard") ||
										Security.Validation.VerifyHPSignature(progFilePath, "hp inc"))
									{
										ProcessStartInfo processInfo = new ProcessStartInfo();
										if (!string.IsNullOrEmpty(serialNumber))
										{
											processInfo.Arguments = serialNumber; // param like SerialNumber
										}

										processInfo.FileName = progFilePath;
										Process p = new Process { StartInfo = processInfo };
										p.Start();
									}
								}
								catch
								{
								}
							}
							else
							{
								// Strips one leading slash so the URL opener receives the bare
								// key, e.g. "/learnfoo" becomes "learnfoo".
								if (action[0] == '/')
								{
									action = action.Substring(1, action.Length - 1);
								}

								// An administrator instance does not open the page itself unless
								// it is already the task-launched copy. It relaunches through a
								// scheduled task instead, so the page opens without elevation.
								if (IsAdministrator())
								{
									if (DebugLog.IsDebug)
									{
										DebugLog.LogDebugMessage(
											"LordaRix - Parser.cs - ActionDispatcher() - LordaRix was launched as administrator.",
											DebugLog.IndentType.None);
									}

									// This code is necessary to solve HPEHUB-66956. Repackage HPSA Launcher is necessary to solve HPEHUB-77231
									// The process scope loss admin privileges when it's created by local admin. 
									// We're creating a one-time task and setting the "Run as the user logged in" setting.
									// This allows the task to run as non-admin.
									if (_isLaunchedByTask)
									{
										if (DebugLog.IsDebug)
										{
											DebugLog.LogDebugMessage(
												"LordaRix - Parser.cs - ActionDispatcher() - HPSA Launcher was launched by instant task. Open the web page directly.",
												DebugLog.IndentType.None);
										}

										new RegURL().OpenRegURL(action, serialNumber, string.Empty);
									}
									else
									{
										if (DebugLog.IsDebug)
										{
											DebugLog.LogDebugMessage(
												"LordaRix - Parser.cs - ActionDispatcher() - Create task to open web page without elevated.",
												DebugLog.IndentType.None);
										}

										string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
											AppDomain.CurrentDomain.FriendlyName);

										// The relaunch uses the same executable and the original
										// arguments plus the flag. After starting the task,
										// removal waits a fixed 5 seconds.
										TaskCreator.CreateInstantTask("HPSA Launcher", "Run HPSA Launcher", exePath,
											_launcherArgs + _launchedByTaskFlag);
										TaskCreator.StartTask("HPSA Launcher");
										Thread.Sleep(5000);
										TaskCreator.RemoveTask("HPSA Launcher");
									}
								}
								else
								{
									new RegURL().OpenRegURL(action, serialNumber, string.Empty);
								} // if not admin
							} // if not cb or hp case
						} // if string empty arguments for action
					}
					catch
					{
					}

					break;
			}
		}

		private bool IsAdministrator()
		{
			var identity = new WindowsPrincipal(WindowsIdentity.GetCurrent());
			return identity.IsInRole(WindowsBuiltInRole.Administrator);
		}

		// clear the event.json when need to regen new.
		private void DeleteEventsJsonFile()
		{
			// Deletes the same Events.json that ParseCeementLogForTest reads as its previous
			// events. After this, the next test run carries nothing over and starts from the
			// current results only.
			try
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage(
						"Delete Events Json File in Launcher",
						DebugLog.IndentType.None);
				}

				string devicePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				devicePath += @"\HP\HP Support Framework\Devices";
				var eventsJsonPath = devicePath + "\\Events.json";
				if (File.Exists(eventsJsonPath))
				{
					File.Delete(eventsJsonPath);
				}
			}
			catch (Exception exc)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"Exception DeleteEventsJsonFile in launcher:" + exc.ToString(),
						DebugLog.IndentType.None);
				}
			}
		}

		/// <summary>
		/// Points the browser's native-messaging host entry at the manifest file, choosing the x64
		/// manifest on a 64-bit OS. The registry view is opened explicitly to match the OS bitness,
		/// so the key is written without WOW redirection. An existing key is updated in place;
		/// otherwise it is created.
		/// </summary>
		private void UpdateRegistryForChromePlugin(string mainAPPPath)
		{
			try
			{
				string regAppPath = mainAPPPath + @"Resources\HPNetworkCheck\Resources\ProcessHolder\" +
				                    "com.hp.network.check." +
				                    (Is64BitSystem ? "x64.json" : "json");
				RegistryKey localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
					Is64BitSystem ? RegistryView.Registry64 : RegistryView.Registry32);

				// update chrome registry key
				RegistryKey chromeKey =
					localMachine.OpenSubKey(@"SOFTWARE\Google\Chrome\NativeMessagingHosts\com.hp.network.check",
						true);

				if (chromeKey != null)
				{
					DebugLog.LogDebugMessage(
						"chrome sub key com.hp.network.check is existed and update its value",
						DebugLog.IndentType.None);
					chromeKey.SetValue("", regAppPath);
				}
				else
				{
					DebugLog.LogDebugMessage(
						"create sub key com.hp.network.check for Chrome",
						DebugLog.IndentType.None);
					chromeKey =
						localMachine.CreateSubKey(@"SOFTWARE\Google\Chrome\NativeMessagingHosts\com.hp.network.check");
					chromeKey.SetValue("", regAppPath);
				}
			}
			catch (Exception exc)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"Exception UpdateRegistryForChromePlugin in launcher:" + exc.ToString(),
						DebugLog.IndentType.None);
				}
			}
		}

		//QFE--DMPOSWSUP-387
		private static void SetIsPSDRPresentKey(string mainAppPath)
		{
			bool isPSDRPresent = false;
			try
			{
				string psdrPath = mainAppPath + @"Modules\PSDR\PrintScanDoctor.dll";
				if (File.Exists(psdrPath))
				{
					FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(psdrPath);
					//3.2.0.0(febm13) or 3.2.0(prev fw version)
					string versionString = fileVersion.FileVersion;
					int numNumbers = versionString.Split('.').Count();

					if (DebugLog.IsDebug)
					{
						DebugLog.LogDebugMessage(
							"print scan doctor dll fileversion is:" + versionString + "_" + numNumbers,
							DebugLog.IndentType.None);
					}

					var version = new Version(fileVersion.FileVersion);
					if ((numNumbers == 4 && version >= new Version("3.2.0.0")) /*Major.Minor.Build.Revision*/ ||
						(numNumbers == 3 && version >= new Version("3.2.0"))) /*Major.Minor.Build*/
					{
						isPSDRPresent = true;
						if (DebugLog.IsDebug)
						{
							DebugLog.LogDebugMessage("set PSDRPresent key Successfully:",
								DebugLog.IndentType.None);
						}
					}
					else
					{
						if (DebugLog.IsDebug)
						{
							DebugLog.LogDebugMessage("not set PSDRPresent key",
								DebugLog.IndentType.None);
						}
					}
				}
				else
				{
					if (DebugLog.IsDebug)
					{
						DebugLog.LogDebugMessage("print scan doctor dll is not present",
							DebugLog.IndentType.None);
					}
				}

				var regKey =
					Registry.LocalMachine.OpenSubKey(HPSA_HKLM, true); // SOFTWARE\\HP\\HPActiveSupport
				regKey.SetValue("IsPSDRPresent", isPSDRPresent);
			}
			catch (Exception exc)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"Exception in SetPSDRPresentKey method:" + exc.Message,
						DebugLog.IndentType.None);
				}
			}
		}

		/// <summary>
		/// Enables TLS 1.0 through 1.2 for later web requests. It then removes the task flag from
		/// the arguments and starts the debug log under a name that depends on that flag. The rest
		/// runs only when the first argument is non-empty. There the code sets context, the serial
		/// number and the switches, normalizes the first argument into an action, and dispatches
		/// it.
		/// </summary>
		public void ParseArguments(string[] appArgs)
		{
			try
			{
				System.Net.ServicePointManager.SecurityProtocol =
					System.Net.SecurityProtocolType.Tls |
					System.Net.SecurityProtocolType.Tls11 |
					System.Net.SecurityProtocolType.Tls12; //TLS 1.2
			}
			catch
			{
			}

			List<string> args = new List<string>();
			StringBuilder builder = new StringBuilder(); // to log all the arguments. we do the double loop on purpose

			for (int i = 0; i < appArgs.Length; i++)
			{
				builder.Append(appArgs[i] + " ");
			}

			for (int i = 0; i < appArgs.Length; i++)
			{
				// The flag is removed before _launcherArgs is built, so a relaunch never carries
				// it twice. Its position in the list does not matter.
				if (string.Compare(appArgs[i], _launchedByTaskFlag, true) == 0)
				{
					_isLaunchedByTask = true;
					continue;
				}

				_launcherArgs += $"{appArgs[i]} ";
				args.Add(appArgs[i]);
			}

			// The task-launched instance writes to a separate log name, so its trace does not mix
			// with the elevated instance's log.
			if (_isLaunchedByTask)
			{
				DebugLog.Init("LordaRix_InstantTask", false, false);
			}
			else
			{
				DebugLog.Init("LordaRix", false, false);
			}

			try
			{
				if (args.Count > 0 && !string.IsNullOrEmpty(args[0]))
				{
					// employee usage cases and also event logs
					if (args[0] != null && !string.IsNullOrEmpty(args[0].Trim()))
					{
						context = args[0].Trim();
					}

					// The second argument becomes the serial number unless it is one of the known
					// switches, compared ignoring case. For example, ["learnx", "ABC123", "/Sn"]
					// gives serialNumber "ABC123" and IsSendingSerialNumber true.
					if (args.Count > 1 && args[1] != null && !string.IsNullOrEmpty(args[1].Trim()) &&
						args[1].Trim().ToLowerInvariant() != "/UseCCC".ToLowerInvariant() &&
						args[1].Trim().ToLowerInvariant() != "/StateData".ToLowerInvariant() &&
						args[1].Trim().ToLowerInvariant() != "/Sn".ToLowerInvariant() &&
						args[1].Trim().ToLowerInvariant() != "/Ci".ToLowerInvariant() &&
						!args[1].Trim().ToLowerInvariant().StartsWith("/Search=".ToLowerInvariant()))
					{
						serialNumber = args[1].Trim();
					}

					for (int i = 1; i < args.Count; i++)
					{
						string switchToLower = args[i].Trim().ToLowerInvariant();
						IsSendingSerialNumber |= switchToLower == "/Sn".ToLowerInvariant();
						IsSendStateData |= switchToLower == "/StateData".ToLowerInvariant();
						IsUsingCCC |= switchToLower == "/UseCCC".ToLowerInvariant();
						if (switchToLower.StartsWith("/Search=".ToLowerInvariant()))
						{
							search = args[i].Trim().Substring("/Search=".Length);
						}
					}

					// deactivate scenario when enters LordaRix://learnhpsupportsolutionframework&SerialNumber=SerialNumberWithCase/
					string serialNumberWithCase = string.Empty;
					if (args.Count == 1 && args[0].Contains("&"))
					{
						foreach (string paraItem in args[0].Split('&'))
						{
							// has prefix checking
							if (paraItem.ToLowerInvariant().Contains("SerialNumber=".ToLowerInvariant()))
							{
								string[] kvp = paraItem.Split('=');
								if (kvp.Length >= 2 && !string.IsNullOrEmpty(kvp[1]))
								{
									serialNumberWithCase = kvp[1].Trim();
									if (serialNumberWithCase[serialNumberWithCase.Length - 1] == '/')
									{
										serialNumberWithCase =
											serialNumberWithCase.Substring(0, serialNumberWithCase.Length - 1);
									}

									if (DebugLog.IsDebug)
									{
										DebugLog.LogDebugMessage(
											"The SerialNumberWithCase value is:" + serialNumberWithCase,
											DebugLog.IndentType.None);
									}
								}
							}
						}
					}

					#region Normalization of Context.0 and SerialNumber

					// The action is lowercased and loses one trailing slash, so "Learnx/" and
					// "learnx" dispatch alike.
					string paramToLower = args[0].ToLowerInvariant();
					if (paramToLower.EndsWith("/"))
					{
						paramToLower = paramToLower.Substring(0, paramToLower.Length - 1);
					}

					// we need to remove the scheme
					string textToRemove = ("LordaRix://").ToLowerInvariant();
					if (paramToLower.Contains(textToRemove))
					{
						var len = paramToLower.Length;
						var lenstart = textToRemove.Length;

						if (len > lenstart)
						{
							paramToLower = paramToLower.Substring(lenstart - 1);
						}
					}

					// adding for the normalization of the call firstAction&SerialNumber=SerialNumber
					if (paramToLower.Contains("&"))
					{
						// The part before the first "&" becomes both the action and context,
						// overwriting the trimmed first argument. A serialnumber=value pair sets
						// serialNumber, lowercased here because it comes from the lowercased copy.
						string[] strArr = paramToLower.Split('&');
						if (strArr != null && strArr.Length >= 2)
						{
							paramToLower = strArr[0].Trim();
							context = paramToLower;
							for (int i = 1; i < strArr.Length; i++)
							{
								if (strArr[i].Contains("="))
								{
									string[] keyValPair = strArr[i].Split('=');
									if (keyValPair != null && keyValPair.Length >= 2 &&
									    keyValPair[0].ToLowerInvariant() == "serialnumber".ToLowerInvariant())
									{
										serialNumber = keyValPair[1];
									}
								}
							}
						}
					}

					if (!string.IsNullOrEmpty(serialNumberWithCase) &&
					    serialNumber.ToLowerInvariant() == serialNumberWithCase.ToLowerInvariant())
					{
						serialNumber = serialNumberWithCase;
					}

					#endregion

					if (DebugLog.IsDebug)
					{
						DebugLog.LogDebugMessage(
							"The parameter value is:" + paramToLower, DebugLog.IndentType.None);
						DebugLog.LogDebugMessage(
							"The context value is:" + context,
							DebugLog.IndentType.None);
						DebugLog.LogDebugMessage(
							"The serial number value is:" + serialNumber,
							DebugLog.IndentType.None);
					}

					// Runs inside this method's try, so exceptions from dispatcher cases without
					// their own handling are logged here.
					ActionDispatcher(paramToLower);
				}
			}
			catch (Exception exc)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"Exception when Parse the arguments in LordaRix " + exc.ToString(),
						DebugLog.IndentType.None);
				}
			}
		}

		/// <summary>
		/// Blocks until the started process exits; the callers bound the wait through Task.Run and
		/// Wait. With isUWP, fileName is a protocol URI started through the shell, and argu is
		/// ignored. Otherwise fileName is an executable and argu its command line. Start failures
		/// are logged and swallowed.
		/// </summary>
		private static void RunTestWithArguments(string argu, string fileName, bool isUWP = false)
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
					"Enter the RunTestWithArguments,fileName is: " + fileName + " isUWP is: " + isUWP.ToString(),
					DebugLog.IndentType.None);
			}

			try
			{
				var proc = new Process();
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage(
						"1",
						DebugLog.IndentType.None);
				}

				proc.StartInfo.FileName = fileName;
				// this is a workaround:hpdiags:// is coming from WINDIAGS UWP, HPSA tries to invoke hpdiags:// protocol. UseShellExecute must be set to true to invoke the protocol without a specified application. 
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage(
						"2",
						DebugLog.IndentType.None);
				}

				if (isUWP)
				{
					if (DebugLog.IsDebug)
					{
						DebugLog.LogDebugMessage(
							"3",
							DebugLog.IndentType.None);
					}

					proc.StartInfo.UseShellExecute = true;
				}
				else
				{
					if (DebugLog.IsDebug)
					{
						DebugLog.LogDebugMessage(
							"4",
							DebugLog.IndentType.None);
					}

					proc.StartInfo.Arguments = argu;
				}

				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage(
						"5",
						DebugLog.IndentType.None);
				}

				proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage(
						"6",
						DebugLog.IndentType.None);
				}

				proc.Start();
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage(
						"7",
						DebugLog.IndentType.None);
				}

				proc.WaitForExit();
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage(
						"8",
						DebugLog.IndentType.None);
				}

				proc.Close();
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage(
						"9",
						DebugLog.IndentType.None);
				}
			}
			catch (Exception exc)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"Exception in RunTestWithArguments: " + exc.ToString(),
						DebugLog.IndentType.None);
				}
			}

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
					"End the RunTestWithArguments",
					DebugLog.IndentType.None);
			}
		}

		/// <summary>
		/// Every "^" in the stored text is turned back into "," before deserializing. Empty text
		/// gives an empty list. A deserialization failure propagates to ParseCeementLogForTest's
		/// outer catch, which then ends the run without rewriting Events.json.
		/// </summary>
		private static IList<Event> GetPreviousEvents(string previousEvents)
		{
			IList<Event> eventList = new List<Event>();
			if (!string.IsNullOrEmpty(previousEvents))
			{
				previousEvents = previousEvents.Replace("^", ",");
				eventList = SerializeUtil.Deserialize<BatteryHDDEvents>(previousEvents).Events;
			}

			return eventList;
		}

		/// <summary>
		/// Queries the diagnostics event log for records from the given UTC time onward and stops
		/// early on a cancel marker. It then reads battery results from BCROut.xml and, when the
		/// Devices key opens, merges them with the previous Events.json into a new event list. That
		/// list is deduplicated and written back. New events carry the current UTC time, while
		/// carried-over events keep their stored dates.
		/// </summary>
		private static void ParseCeementLogForTest(string dateTime)
		{
			try
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"Enter the ParseCeementLog method",
						DebugLog.IndentType.None);
				}

				string devicePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				devicePath += @"\HP\HP Support Framework\Devices";
				if (!Directory.Exists(devicePath))
				{
					Directory.CreateDirectory(devicePath);
				}

				string filePath = devicePath + "\\Events.json";

				// Get Event Lists
				IList<Event> eventList = new List<Event>();
				// get all event records
				var events =
					ProductConfig.EventRecords.GetEventRecords(@"HP Diagnostics",
						"*[System/Provider/@Name=\"CEEment\"] and " +
						"*[System/EventID=\"134\"] and " +
						"*[System/TimeCreated/@SystemTime >='" + dateTime + "']");

				int eventCount = events.Count();
				if (eventCount >= 0)
				{
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
							string.Format("the event records count is {0}", eventCount),
							DebugLog.IndentType.None);
					}

					int diskCount = 0;
					IList<Dictionary<string, string>> batteryAttributes =
						new List<Dictionary<string, string>>();
					IList<Dictionary<string, string>> hddAttributes =
						new List<Dictionary<string, string>>();
					foreach (var item in events)
					{
						// Only records that have a d5 attribute are counted as disks and kept as
						// storage attributes. Other records are skipped.
						Dictionary<string, string> retDic = ProductConfig.EventRecords.GetCEEmentAttributes(item);

						if (retDic.Keys.Contains("d5"))
						{
							diskCount++;

							hddAttributes.Add(retDic);

							// Returns before reading or deleting Events.json, so a record whose d5
							// equals "52" leaves the previous file exactly as it was.
							if (retDic["d5"] == "52")
							{
								if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
										"hdd test cancel not run test",
										DebugLog.IndentType.None);
								}

								return;
							}
						}
					}

					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
							string.Format("diskCount is:{0}", diskCount),
							DebugLog.IndentType.None);
					}

					batteryAttributes = ProductConfig.EventRecords.GetBCROutAttributes(Common
						.ProgramDataPath() +
						@"\Hewlett-Packard\HP Support Framework\Logs\Application\BatteryCheck\BCROut.xml");
					RegistryKey hostPcKey = Registry.LocalMachine.OpenSubKey(Devices_HKLM,
						true); //"SOFTWARE\\HP\HPActiveSupport\Devices"
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
							"hostPcKey=" + hostPcKey,
							DebugLog.IndentType.None);
					}

					// Everything from here on, including the file rewrite, runs only when the
					// Devices key opens writable. Otherwise the method just flushes the log.
					if (hostPcKey != null)
					{
						// Simulate
						if ((string)hostPcKey.GetValue("SimulateEvent", "") == "True")
						{
							// When the SimulateEvent value is exactly "True", both attribute lists
							// are replaced by simulated data before any merging.
							hddAttributes = ProductConfig.EventRecords.GetSimulateCEEmentAttributes();
							batteryAttributes =
								ProductConfig.EventRecords.GetSimulateCEEmentAttributes(true);
							if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
							{
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
									string.Format(
										"enter into the simulate mode,hddcount is:{0},batterycount is:{1}",
										hddAttributes.Count, batteryAttributes.Count),
									DebugLog.IndentType.None);
							}
						}

						#region Get Existing Events

						// Read Event.json
						string previousEvents = "";
						if (File.Exists(filePath))
						{
							try
							{
								using (var reader = new StreamReader(filePath))
								{
									previousEvents = reader.ReadToEnd();
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
										"UnDecrypted previousEvents=" + previousEvents,
										DebugLog.IndentType.None);
								}
							}
							catch (Exception exc)
							{
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
									"exception when try to read " + filePath +
									", details: " + exc.ToString(),
									DebugLog.IndentType.None);
							}
						}
						else
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
								"events json is not existed",
								DebugLog.IndentType.None);
						}

						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
							"Decrypted previousEvents=" + previousEvents,
							DebugLog.IndentType.None);
						IList<Event> previousEventList =
							GetPreviousEvents(previousEvents); // Get previous events list

						#endregion

						// LogEvent Start
						bool isCancel = false;

						// Counts batteries whose FailureID is anything but "OK". When that count
						// is exactly 2, the carry-over of the other instance's previous event is
						// skipped below.
						int failCount =
							batteryAttributes.Where(
								attribute => attribute["FailureID"] != "OK").Count();
						// Check Battery and BBP
						foreach (var item in batteryAttributes)
						{
							if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
							{
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
									"begin parse the batteryAttributes",
									DebugLog.IndentType.None);
							}

							var bCategory = "Battery.Health";
							var date = DateTime.Now;
							var dateUct = date.ToUniversalTime();
							var bEventDate = string.Format("{0}-{1}-{2}T{3}:{4}:{5}Z", dateUct
									.Year, dateUct.Month.ToString("D2"), dateUct.Day.ToString("D2"),
								dateUct.Hour.ToString("D2"), dateUct.Minute.ToString("D2"),
								dateUct.Second.ToString("D2"));
							var bFailureId = item["FailureID"];
							// ResultCode is hex text with h characters removed. "1Ah" becomes
							// "1A", which is 26, and "40h" is 64.
							var bResultCode = Convert.ToInt32(item["ResultCode"].Replace("h",
									""),
								16);
							var isEventExist = previousEventList.Where(
								e => e.Category == "Battery.Health").Count() != 0;
							// Result codes 0 through 4 produce no event in this loop. Any other
							// code sets isCancel and adds an event. ErrorId stays null for 32–36,
							// 48–52 and uncovered codes, and becomes "601" for instance "0" or
							// "602" otherwise for 64–66, 68–73 and 112–116. For example, 64 on
							// instance 0 gives "601".
							if (!(bResultCode >= 0 && bResultCode <= 4))
							{
								isCancel = true;

								string bErrId = null;
								string bIndex = item["instance"];
								if (bResultCode >= 32 && bResultCode <= 36 ||
									bResultCode >= 48 && bResultCode <= 52)
								{
									bErrId = null;
								}
								else if (bResultCode >= 64 && bResultCode <= 66 ||
										 bResultCode >= 68 && bResultCode <= 73 ||
										 bResultCode >= 112 && bResultCode <= 116)
								{
									bErrId = (bIndex == "0") ? "601" : "602";
								}

								// Instance 0 adds its own event with Index "0" and then copies
								// previous battery events whose Index contains "1".
								if (bIndex == "0")
								{
									string bComponentSN = item["SerialNumber"];

									string bValue = bResultCode.ToString();
									string bData = "0";
									eventList.Add(new Event()
									{
										Category = bCategory,
										Value = bValue,
										EventDate = bEventDate,
										ErrorId = bErrId,
										FailureId = bFailureId,
										ComponentSN = bComponentSN,
										Index = bData
									});

									// carry over the previous event of battery instance 1
									if (isEventExist && failCount != 2)
									{
										foreach (var previousEvent in previousEventList.Where(
											e => e.Category ==
												"Battery.Health").ToList())
										{
											var index = previousEvent.Index;
											if (index.Contains("1"))
											{
												// A copied event keeps its previous ErrorId and
												// FailureId only when no current instance-1 battery
												// has a FailureID containing "OK". Otherwise both
												// are written as "0".
												bool isBatteryInstance1Exist =
													batteryAttributes.Where(
														b => b["instance"] == "1" &&
															 b["FailureID"].Contains("OK"))
														.Count() != 0;

												string errId = "0";
												string failureId = "0";

												if (!isBatteryInstance1Exist)
												{
													errId = previousEvent.ErrorId;
													failureId = previousEvent.FailureId;
												}

												var category = previousEvent.Category;
												var value = previousEvent.Value;
												var eventDate = previousEvent.EventDate;
												var componentSN = previousEvent.ComponentSN;
												eventList.Add(new Event()
												{
													Category = category,
													Value = value,
													EventDate = eventDate,
													ErrorId = errId,
													FailureId = failureId,
													ComponentSN = componentSN,
													Index = index
												});
											}
										}
									}
								}
								else if (bIndex == "1")
								{
									// Instance 1 mirrors the instance 0 handling in reverse order:
									// it first copies previous events whose Index contains "0",
									// then adds its own event with Index "1".
									if (isEventExist && failCount != 2)
									{
										foreach (var previousEvent in previousEventList.Where(
											e => e.Category ==
												"Battery.Health").ToList())
										{
											var index = previousEvent.Index;
											if (index.Contains("0"))
											{
												bool isBatteryInstance0Exist =
													batteryAttributes.Where(
														b => b["instance"] == "0" &&
															 b["FailureID"].Contains("OK"))
														.Count() != 0;

												string errId = "0";
												string failureId = "0";

												if (!isBatteryInstance0Exist)
												{
													errId = previousEvent.ErrorId;
													failureId = previousEvent.FailureId;
												}

												var category = previousEvent.Category;
												var value = previousEvent.Value;
												var eventDate = previousEvent.EventDate;
												var componentSN = previousEvent.ComponentSN;
												eventList.Add(new Event()
												{
													Category = category,
													Value = value,
													EventDate = eventDate,
													ErrorId = errId,
													FailureId = failureId,
													ComponentSN = componentSN,
													Index = index
												});
											}
										}
									}

									string bData = "1";

									string bValue = bResultCode.ToString();
									string bComponentSN1 = item["SerialNumber"];

									eventList.Add(new Event()
									{
										Category = bCategory,
										Value = bValue,
										EventDate = bEventDate,
										ErrorId = bErrId,
										FailureId = bFailureId,
										ComponentSN = bComponentSN1,
										Index = bData
									});
								}
							}
						}

						// Runs when every battery code was in 0–4, or when there were no
						// batteries. Each previous battery event is re-emitted with the current
						// time and ErrorId "0". Index text containing "0" maps to instance 0, and
						// anything else to instance 1. Without a matching current battery, the old
						// value and serial remain and FailureId is empty.
						if (!isCancel)
						{
							var batteryPreviousEvents =
								previousEventList.Where(
									e => e.Category == "Battery.Health").ToList();
							string category = "Battery.Health";
							var date = DateTime.Now;
							var dateUct = date.ToUniversalTime();
							var eventDate = string.Format("{0}-{1}-{2}T{3}:{4}:{5}Z", dateUct.Year,
								dateUct.Month.ToString("D2"), dateUct.Day.ToString("D2"), dateUct.Hour.ToString("D2"),
								dateUct.Minute.ToString("D2"), dateUct.Second.ToString("D2")); //"yyyy-MM-dd’T’HH:mm:ss’Z’"
							foreach (var previousEvent in batteryPreviousEvents)
							{
								var value = previousEvent.Value;
								var componentSN = previousEvent.ComponentSN;
								var data = previousEvent.Index;
								var failureId = string.Empty;

								if (data.Contains("0"))
								{
									Dictionary<string, string> thisBattery = batteryAttributes.FirstOrDefault(
										b => b.Keys.Contains("instance") && b["instance"] == "0");
									if (thisBattery != null)
									{
										componentSN = thisBattery["SerialNumber"];
										value = Convert.ToInt32(thisBattery["ResultCode"]
												.Replace("h", ""),
											16).ToString();
										failureId = thisBattery["FailureID"];
									}
								}
								else
								{
									Dictionary<string, string> thisBattery = batteryAttributes.FirstOrDefault(
										b => b.Keys.Contains("instance") && b["instance"] == "1");
									if (thisBattery != null)
									{
										componentSN = thisBattery["SerialNumber"];
										value = Convert.ToInt32(thisBattery["ResultCode"]
												.Replace("h", ""),
											16).ToString();
										failureId = thisBattery["FailureID"];
									}
								}

								eventList.Add(new Event()
								{
									Category = category,
									Value = value,
									EventDate = eventDate,
									ErrorId = "0",
									FailureId = failureId,
									ComponentSN = componentSN,
									Index = data
								});
							}
						}

						// Check Hdd
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
								"begin parse the hddAttributes",
								DebugLog.IndentType.None);
						}

						bool isEventExistForHdd =
							previousEventList.Where(e => e.Category == "Storage.Health").Count() !=
							0;
						bool bHddErrExist = false;
						// Counts storage results carrying a z0 key. As with the batteries, a count
						// of exactly 2 skips carrying over the other drive's previous event.
						int badHddCount =
							hddAttributes.Where(
								attribute => attribute.Keys.Contains(
									"z0")).Count();

						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
								"the bad hdd count is " + badHddCount,
								DebugLog.IndentType.None);
						}

						foreach (var item in hddAttributes)
						{
							var hCategory = "Storage.Health";
							// Missing keys default to "0", and only results whose z0 value differs
							// from "0" produce storage events. The serial comes from z32 and the
							// value from z38, each only when z0 is present. The drive index comes
							// from z31.
							var hFailureId = (item.Keys.Contains("z0")) ? item["z0"] : "0";
							var hErrId = (item.Keys.Contains("e0")) ? item["e0"] : "0";
							DateTime dt = DateTime.Now;

							var dtUct = dt.ToUniversalTime();
							var hEventDate = string.Format("{0}-{1}-{2}T{3}:{4}:{5}Z", dtUct.Year,
								dtUct.Month.ToString("D2"), dtUct.Day.ToString("D2"), dtUct.Hour.ToString("D2"),
								dtUct.Minute.ToString("D2"), dtUct.Second.ToString("D2")); //"yyyy-MM-dd’T’HH:mm:ss’Z’"
							var hComponentSN = "0";
							if (item.Keys.Contains("z0") && item.Keys.Contains(
									"z32"))
							{
								hComponentSN = item["z32"];
							}

							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
								"hComponentSN =" + hComponentSN,
								DebugLog.IndentType.None);
							var hIndex = (item.Keys.Contains("z31")) ? item["z31"] : "0";

							if (hFailureId != "0")
							{
								if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
										string.Format("bad hdd is:{0}", hComponentSN),
										DebugLog.IndentType.None);
								}

								bHddErrExist = true;

								if (hIndex == "0")
								{
									var hValue = "0";
									if (item.Keys.Contains("z0") && item.Keys.Contains(
											"z38"))
									{
										hValue = item["z38"];
									}

									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
										"hValue=" + hValue,
										DebugLog.IndentType.None);
									eventList.Add(new Event()
									{
										Category = hCategory,
										Value = hValue,
										EventDate = hEventDate,
										ErrorId = hErrId,
										FailureId = hFailureId,
										ComponentSN = hComponentSN,
										Index = hIndex
									});

									if (isEventExistForHdd && badHddCount != 2)
									{
										foreach (var previousEvent in previousEventList.Where(
											e => e.Category ==
												"Storage.Health").ToList())
										{
											var index = previousEvent.Index;
											if (index.Contains("1"))
											{
												// The flag is true when no current result has z31
												// "1". The previous event's value, error and failure
												// IDs are copied only when such a result exists.
												// When none exists, the event is kept with zeros.
												// The check for index "0" below follows the same
												// rule.
												bool isHddErrInstance1Exist =
													hddAttributes.Where(
															h => h.Keys.Contains(
																	 "z31") &&
																 h["z31"] == "1")
														.Count() == 0;

												string errId = "0";
												string failureId = "0";
												string value = "0";

												if (!isHddErrInstance1Exist)
												{
													value = previousEvent.Value;
													errId = previousEvent.ErrorId;
													failureId = previousEvent.FailureId;
												}

												var category = previousEvent.Category;
												var eventDate = previousEvent.EventDate;
												var componentSN = previousEvent.ComponentSN;
												eventList.Add(new Event()
												{
													Category = category,
													Value = value,
													EventDate = eventDate,
													ErrorId = errId,
													FailureId = failureId,
													ComponentSN = componentSN,
													Index = index
												});
											}
										}
									}
								}
								else if (hIndex == "1")
								{
									if (isEventExistForHdd && badHddCount != 2)
									{
										foreach (var previousEvent in previousEventList.Where(
											e => e.Category ==
												"Storage.Health").ToList())
										{
											var index = previousEvent.Index;
											if (index.Contains("0"))
											{
												bool isHddErrInstance0Exist =
													hddAttributes.Where(
															h => h.Keys.Contains(
																	 "z31") &&
																 h["z31"] == "0")
														.Count() == 0;

												string errId = "0";
												string failureId = "0";
												string value = "0";

												if (!isHddErrInstance0Exist)
												{
													value = previousEvent.Value;
													errId = previousEvent.ErrorId;
													failureId = previousEvent.FailureId;
												}

												var category = previousEvent.Category;
												var eventDate = previousEvent.EventDate;
												var componentSN = previousEvent.ComponentSN;
												eventList.Add(new Event()
												{
													Category = category,
													Value = value,
													EventDate = eventDate,
													ErrorId = errId,
													FailureId = failureId,
													ComponentSN = componentSN,
													Index = index
												});
											}
										}
									}

									string hvalue = "0";
									if (item.Keys.Contains("z0") && item.Keys.Contains(
											"z38"))
									{
										hvalue = item["z38"];
									}

									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
										"hValue=" + hvalue,
										DebugLog.IndentType.None);
									eventList.Add(new Event()
									{
										Category = hCategory,
										Value = hvalue,
										EventDate = hEventDate,
										ErrorId = hErrId,
										FailureId = hFailureId,
										ComponentSN = hComponentSN,
										Index = "1"
									});
								}
							}
						}

						// check if there is no error exist for hdd, need to create for all HardDrives.
						if (!bHddErrExist)
						{
							if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
							{
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
									"no error existed for hdd",
									DebugLog.IndentType.None);
							}

							// When no drive reported a failure, every previous storage event is
							// rewritten with zero value, error and failure IDs and its stored
							// date. Its serial is looked up by matching Win32_DiskDrive.Index to
							// the stored Index, and no match leaves the serial empty. The WMI
							// query runs once per previous event, and any exception stops the
							// remaining entries.
							string hCategory = "Storage.Health";
							var hddPreviousEvents =
								previousEventList.Where(e => e.Category == "Storage.Health").ToList();

							if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
							{
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
									"no error existed for hdd",
									DebugLog.IndentType.None);
							}

							try
							{
								foreach (var hd in hddPreviousEvents)
								{
									string hSerial = string.Empty;
									string hIndex = hd.Index;
									// all HDDInstance
									ManagementObjectSearcher diskDrives = new ManagementObjectSearcher(@"root\CIMV2",
										"SELECT * FROM Win32_DiskDrive");
									foreach (ManagementObject diskDrive in diskDrives.Get())
									{
										if (diskDrive["Index"].ToString().Trim() == hIndex)
										{
											hSerial = diskDrive["SerialNumber"].ToString().Trim();
											break;
										}
									}

									string hEventDate = hd.EventDate;
									string hValue = "0";
									string hErrId = "0";
									string hFailureId = "0";
									eventList.Add(new Event()
									{
										Category = hCategory,
										Value = hValue,
										EventDate = hEventDate,
										ErrorId = hErrId,
										FailureId = hFailureId,
										ComponentSN = hSerial,
										Index = hIndex
									});
								}
							}
							catch (Exception exc)
							{
								if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
										"Exception in query wmi for storage:" + exc.ToString(),
										DebugLog.IndentType.None);
								}
							}
						}

						// LogEvent End

						// Save File
						BatteryHDDEvents events2File = new BatteryHDDEvents();
						events2File.Events = eventList;

						string eventData = SerializeUtil.Serialize(events2File);

						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
								string.Format("final event data is:{0}", eventData),
								DebugLog.IndentType.None);
						}

						//remove the existed one

						try
						{
							// The old file is deleted before the empty check below. A run that
							// builds no events therefore leaves no Events.json at all.
							if (File.Exists(filePath))
							{
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
									"remove the " + filePath +
									" before write new one",
									DebugLog.IndentType.None);
								File.Delete(filePath);
							}
						}
						catch (Exception exc)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
								"Exception to remove the " + filePath +
								": " + exc.ToString(),
								DebugLog.IndentType.None);
						}

						if (eventList.Count() != 0
						) // only do event.json generate when the eventlist count is not 0
						{
							// merge the datas, remove duplicate event
							List<string> distinctList = new List<string>();
							IList<Event> distinctEventList = new List<Event>();
							for (int i = 0; i < eventList.Count(); i++)
							{
								Event e = eventList[i];
								// The duplicate key concatenates all eight fields, with null taken
								// as "". The first event with a given key is kept, in list order,
								// and later exact copies, such as a carried-over event also
								// emitted by another branch, are dropped.
								var cur = (e.Index == null ? "" : e.Index) + (e.Category == null
									? ""
									: e.Category) + (e.ComponentSN == null ? "" : e.ComponentSN) +
									(e.Data == null
										? ""
										: e.Data) + (e.ErrorId == null ? "" : e.ErrorId) +
									(e.EventDate == null ? "" : e.EventDate) +
									(e.FailureId == null ? "" : e.FailureId) +
									(e.Value == null ? "" : e.Value);
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
									"current p=" + cur,
									DebugLog.IndentType.None);
								if (!distinctList.Contains(cur))
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
										"add p since it is not exist," + cur,
										DebugLog.IndentType.None);

									distinctList.Add(cur);
									distinctEventList.Add(e);
								}
							}

							events2File.Events = distinctEventList;
							eventData = SerializeUtil.Serialize(events2File);
							if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
							{
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
									"event Data after distinct : " + eventData,
									DebugLog.IndentType.None);
							}

							try
							{
								if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
										"eventData will be written to : " + filePath,
										DebugLog.IndentType.None);
								}

								// Writes the deduplicated JSON unchanged; the "^" replacement is
								// applied only when reading. A write failure is logged, and the
								// file stays deleted.
								using (StreamWriter sw =
									new StreamWriter(filePath))
								{
									sw.Write(eventData);
								}
							}
							catch (Exception exc)
							{
								if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
										"exception when write eventData: " + exc.ToString(),
										DebugLog.IndentType.None);
								}
							}
						}
					}
				}

				IXVEVO.SupportFramework.Common.Utilities.DebugLog.Flush(true);
			}
			catch (Exception exc)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
						"Exception in ParseCeementLogForTest:" + exc.ToString(),
						DebugLog.IndentType.None);
				}
			}

			IXVEVO.SupportFramework.Common.Utilities.DebugLog.Flush(true);
		}

		private static bool IsExistHDWiags()
		{
			bool IsInstallUWP = false;
			RegistryKey regKeyFilter = Registry.ClassesRoot.OpenSubKey(
				@"Local Settings\Software\Microsoft\Windows\CurrentVersion\" +
				@"AppModel\Repository\Packages", true);
			if (regKeyFilter != null)
			{
				string[] strPackageName = regKeyFilter.GetSubKeyNames();
				if (strPackageName != null && strPackageName.Length > 0)
				{
					foreach (string strPkgName in strPackageName)
					{
						if (strPkgName.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows"))
						{
							int begain = strPkgName.IndexOf("_");
							int end = strPkgName.IndexOf("_", begain + 1);
							if (begain > 0 && end > 0 && begain < end)
							{
								var windiagversionstr = strPkgName.Substring(begain + 1, end - begain - 1);
								var version = new Version(windiagversionstr);
								var minversion = new Version("1.5.5.0");
								if (version >= minversion)
								{
									RegistryKey regkey = regKeyFilter.OpenSubKey(strPkgName +
										@"\HPPCHardwareDiagnosticsWindows\Capabilities\URLAssociations");
									if (regkey != null &&
										!string.IsNullOrEmpty((string)regkey.GetValue("hpdiags", "")))
									{
										IsInstallUWP = true;
									}
								}
							}

							break;
						}
					}
				}
			}

			return IsExistHDWExe() || IsInstallUWP;
		}

		/// <summary>
		/// The Win32 diagnostics count as installed when their Start Menu shortcut exists under the
		/// common program data folder. The target itself is not checked.
		/// </summary>
		private static bool IsExistHDWExe()
		{
			var shortcut = Common.ProgramDataPath() +
						   @"\Microsoft\Windows\Start Menu\Programs\HP Help and Support\HP PC Hardware Diagnostics Windows.lnk";
			return File.Exists(shortcut);
		}
	}
}
