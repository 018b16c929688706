using System;
using System.IO;
using System.Threading;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Utilities
{
#pragma warning disable

    /// <summary>
    /// Base class for logging output to text file.
    /// </summary>
    public class DebugLog
    {
        #region Private fields and constructor

        // Debug flag management code to:
        // 1. Support "live update" - no app restart needed to change it due to use of registry to store debug flag
        // 2. Enable/disable logging in all debug DLLs using only ONE debug flag
        // This uses registry debug flag cached in the IXVEVO Support Framework key
        // The registry location can be specified and must be the same for all DLLs that use this class

        // IMPORTANT: This version is suitable only for use from HPSA!
        // Objective was to not impact any other users of this class. If more apps will use this class, then the HPSA code must be moved and
        // tested by those applications, and at their risk, otherwise.

        // Code allows all DLL projects to:
        // - Call Init with location of log to be created for that project
        // - Use these Properties:
        //   - IsDebug - returns True if debug settings are in effect, and False if debug flag is in effect
        //     - Set by adding the debug flag entry under registry key during Init, or explicitly setting a property here
        //   - LogFile - returns the log file name specified during the Init call
        //   - IsNewLogFileCreated - returns True when Flush call causes log file to be created, and False otherwise
        // - Use multiple LogDebugMessage methods for different string output formats - see Test Console project for an example
        // - Use "indent" feature in LogDebugMessage call to increase or decrease the indenting for log file entries

        #region Version of this class

        static readonly string version = "2.8";

        #endregion

        /// <summary>
        /// Debug flag
        /// </summary>
        static bool m_IsDebug = false;

        /// <summary>
        /// Flag to indicate whether or not a new log file was created
        /// </summary>
        static bool m_IsNewLogFileCreated = false;

        /// <summary>
        /// Folder for output file
        /// </summary>
        static string m_LogFolder = String.Empty;

        /// <summary>
        /// Registry key
        /// </summary>
        static RegistryKey m_DebugFlagRegkey;

        /// <summary>
        /// Full name of the log file produced by this object
        /// </summary>
        static string m_logFileFullName;

        /// <summary>
        /// Buffered messages for writing to log file, the messages in the log file are in the same order as in this collection
        /// </summary>
        static ObservableCollection<string> m_Messages;

        /// <summary>
        /// Added to support the new overloaded methods
        /// </summary>
        static int m_IndentCount = 0;

        /// <summary>
        /// Added to support the new overloaded methods
        /// </summary>
        static string m_IndentStr = String.Empty;

        // IMPORTANT: This version is suitable only for use from HPSA!
        static object MessageLock = new object();
        /// <summary>
        /// Guards m_FlushEntered only. MessageLock guards the buffer, the indent state and the file
        /// write.
        /// </summary>
        static object FlushEnterLock = new object();
        /// <summary>
        /// True while one Flush owns the file write. Other flushes either return at once or wait
        /// for it to clear.
        /// </summary>
        static volatile bool m_FlushEntered = false;
        /// <summary>
        /// A path under HKEY_LOCAL_MACHINE. It stays empty until Init fills in a default or the
        /// property sets it.
        /// </summary>
        static string m_DebugFlagRegKeyPath = String.Empty;
        /// <summary>
        /// Empty unless InitializeLog runs with usePIDPrefix true while debug is on. Once set it is
        /// never cleared, so later Init calls without the option keep the prefix.
        /// </summary>
        static string PIDPrefix = String.Empty;

        #region Constants

        /// <summary>
        /// Indent options for new LogDebugMessage overload
        /// </summary>
        public enum IndentType
        {
            /// <summary>
            /// Indent and Outdent move the indent shared by all threads by two spaces.
            /// </summary>
            None,
            Indent,
            Outdent
        }

        #endregion

        #endregion

        #region Public Properties

        /// <summary>
        /// Registry path in the format: "Software\ IXVEVO\HPSA"
        /// Defaults to: Software\MellaDor\HPSATest, if not specified
        /// </summary>
        public static string DebugFlagRegKeyPath
        {
            // Init uses whatever value is stored here and fills in a default only when it is
            // empty. Init's own path argument is ignored, so set this before calling Init to use
            // another key.
            set { m_DebugFlagRegKeyPath = value; }
            get { return m_DebugFlagRegKeyPath; }
        }

        /// <summary>
        /// Log file folder
        /// </summary>
        public static string LogFolder
        {
            set
            {
                // Follows the same rule as DebugFlagRegKeyPath: Init uses this folder and ignores
                // its logFolder argument.
                m_LogFolder = value;
            }
            get
            {
                return m_LogFolder;
            }
        }

        /// <summary>
        /// Full name of log file
        /// </summary>
        public static string LogFile
        {
            get
            {
                // Null until Init has run.
                return m_logFileFullName;
            }
        }

        /// <summary>
        /// Returns True if a new log file was created, and False if an existing log file appended
        /// </summary>
        public static bool IsNewLogFileCreated
        {
            // Recomputed on every flush attempt, so it is true only when the latest flush created
            // the file.
            get { return m_IsNewLogFileCreated; }
            set { m_IsNewLogFileCreated = value; }
        }

        /// <summary>
        /// Property to get and set debug flag using registry value
        /// </summary>
        public static bool IsDebug
        {
            get { return m_IsDebug; }
            set
            {
                m_IsDebug = value;
                // Without a key opened by Init, only the in-memory flag changes and InitializeLog
                // is not called.
                if (m_DebugFlagRegkey != null)
                {
                    try
                    {
                        // Update registry debug flag as well
                        m_DebugFlagRegkey.SetValue("debug", m_IsDebug.ToString());
                        // The flag is written as "True" or "False", which Init reads back through
                        // Convert.ToBoolean. A key opened read-only throws here, and only the
                        // in-memory flag changes.
                        m_DebugFlagRegkey.Flush();
                    }
                    catch (Exception)
                    {
                        // Ignore
                    }

                    // Call Init with the current debug flag 
                    InitializeLog(); // false
                }
            }
        }
 
        /// <summary>
        /// Read and written only while holding FlushEnterLock.
        /// </summary>
        static bool FlushEntered
        {
            get { lock(FlushEnterLock){ return m_FlushEntered; } }
            set { lock(FlushEnterLock){ m_FlushEntered = value; } }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds the text as given, without timestamp, process id or indent. Does nothing while
        /// debug is off.
        /// </summary>
        public static void AppendSpeicalLineInLog(string str)
        {
            if (!m_IsDebug)
            {
                return;
            }

            try
            {
                lock (MessageLock)
                {
                    m_Messages.Add(str);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    recordDebuglogExceptions("AppendSpeicalLineInLog", ex);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes to DebugLogException.txt beside the log. Callers wrap it in their own try because
        /// the folder may be missing or unwritable.
        /// </summary>
        private static void recordDebuglogExceptions(string context, Exception exp)
        {
            File.AppendAllText(Path.Combine(m_LogFolder, "DebugLogException.txt"), DateTime.Now.ToString("yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture) + " in " + context + ": " + exp.ToString() + "; m_LogFolder=" + m_LogFolder);
        }


        public static void AppendSpeicalPreLineInLog(string str)
        {
            if (!m_IsDebug)
            {
                return;
            }

            try
            {
                lock (MessageLock)
                {
                    if (m_Messages.Count >= 1)
                    {
                        // Inserts before the newest buffered message. Flush threads start on every
                        // change and drain the buffer, so it is often already empty; the text is
                        // then appended with a note instead.
                        m_Messages.Insert(m_Messages.Count - 1, str);
                    }
                    else
                    {
                        m_Messages.Add(str + " (Failed to Append to the previous line)");
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    recordDebuglogExceptions("AppendSpeicalPreLineInLog", ex);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Used for initializing the problem log for HPSA
        /// </summary>
        /// <param name="logFileName">The log file name.</param>
        /// <param name="clearLog">if set to <c>true</c> [clear log].</param>
        public static void Init(string logFileName, bool clearLog)
        {
            // Empty path and folder arguments make no difference, because Init uses the stored
            // values anyway.
            Init(String.Empty, String.Empty, logFileName, clearLog, false);
        }

        /// <summary>
        /// Used for initializing the problem log for HPSA
        /// </summary>
        /// <param name="debugFlagRegKeyPath">The registry path for enabling debug mode, .(E.g. Software[\Wow6432Node]\MellaDor\HPSA)</param>
        /// <param name="logFolder">The log file location.E.g. "IXVEVO Support Assistant\Debug".</param>
        /// <param name="logFileName">The log file name.</param>
        /// <param name="clearLog">if set to <c>true</c> [clear log].</param>
        public static void Init(string debugFlagRegKeyPath, string logFolder, string logFileName, bool clearLog)
        {
            Init(debugFlagRegKeyPath, logFolder, logFileName, clearLog, false);
        }

        /// <summary>
        /// Used for initializing the problem log for different application
        /// </summary>
        public static void Init(string logFileName, bool clearLog = false, bool usePIDPrefix = false)
        {
            Init(String.Empty, String.Empty, logFileName, clearLog, usePIDPrefix);
        }

        public static void LogWithProductInfo(string entryAssemblyName, string executingAssemblyName, string productVersion, bool isBegin = true)
        {
            string strLogMsgBegin = isBegin ? "Begin" : "End";
            // The End marker gets a line break appended, which leaves a blank line before the next
            // session's output.
            string lineBreaker = isBegin ? "" : Environment.NewLine;
            DebugLog.LogDebugMessage(string.Format("===== {0}: [Entry assembly: {1}]; [Executing assembly: {2}, Ver {3}] =====" + lineBreaker, strLogMsgBegin, entryAssemblyName, executingAssemblyName, productVersion));
        }

        /// <summary>
        /// Used for basic initialization of the problem log
        /// </summary>
        /// <param name="debugFlagRegKeyPath">The registry path.Such as: "Software\MellaDor\HPSA".</param>
        /// <param name="logFolder">The log file name.  Ignored if no "debug" flag is enabled in debugFlagRegKeyPath</param>
        /// <param name="logFileName">The log file name without path (determined by DebugFlagRegKeyPath)</param>
        /// <param name="clearLog">if set to <c>true</c> [clear log].</param>
        /// <param name="usePIDPrefix">if set to <c>true</c> [PID prefix].</param>
        public static void Init(string debugFlagRegKeyPath, string logFolder, string logFileName, bool clearLog = false, bool usePIDPrefix = false)
        {           
            // Get debug flag registry path (5.3.9 version reference)
            if (m_DebugFlagRegKeyPath == String.Empty)
            {
                // A system that has syswow64\notepad.exe is taken as 64-bit, and the Wow6432Node
                // path is used.
                m_DebugFlagRegKeyPath = "Software\\" + (File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + "windows\\syswow64\\notepad.exe") ? "Wow6432Node\\" : String.Empty) + "MellaDor\\HPSATest";
            }
            // The caller's path is replaced by the stored one, so only DebugFlagRegKeyPath chooses
            // the key.
            debugFlagRegKeyPath = m_DebugFlagRegKeyPath;

            // Get debug log path
            if (m_LogFolder == String.Empty)
            {
                // The default folder is under CommonApplicationData, which all users share.
                m_LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MellaDor\\IXVEVO Support Framework\\Debug");
            }
            logFolder = m_LogFolder;
            
            // Debug flag management code:
            // 1. Support "live update" - no app restart needed to change it due to use of registry to store debug flag
            // 2. Enable/disable logging in all debug DLLs using only ONE debug flag

            // This uses registry debug flag cached in the IXVEVO Support Framework key, (registry location may be different for different projects)

            if (m_DebugFlagRegkey != null)
            {
                // The old key is closed before reopening, so repeated Init calls do not keep
                // several handles open.
                m_DebugFlagRegkey.Close();
                m_DebugFlagRegkey = null;
            }
            // Write access lets the IsDebug setter store the flag. When that is refused, the key
            // is opened read-only. A missing key yields null, and the debug flag keeps its
            // previous value.
            try { m_DebugFlagRegkey = Registry.LocalMachine.OpenSubKey(debugFlagRegKeyPath, true); }
            catch (Exception)
            {
                // Read-only access
                try { m_DebugFlagRegkey = Registry.LocalMachine.OpenSubKey(debugFlagRegKeyPath, false); }
                catch (Exception)
                {
                }
            }

            // Read the registry debug flag
            if (m_DebugFlagRegkey != null)
            {
                // A missing value reads as "False". Convert.ToBoolean accepts "True" and "False"
                // in any letter case.
                m_IsDebug = Convert.ToBoolean(m_DebugFlagRegkey.GetValue("debug", "False"));
            }
            // Prepend the path and file extension, if specified
            // Debug log file name is always the same, overwritten each time during sessions
            m_logFileFullName = Path.Combine(logFolder, logFileName + ".log");

            // Now create the debug folder if it does not exist
            // Note: all above validations are effectively "covering" for the user's lack of permission to read the keys
            //     or create the folders used by the Support Framework for logging and storing status data, and for the user
            if (m_IsDebug)
            {
                try
                {
                    // The folder is created only when debug is on. If creation fails, Init returns
                    // before the clearLog step and before InitializeLog, so no buffer is created.
                    if (!Directory.Exists(logFolder))
                    {
                        Directory.CreateDirectory(logFolder);
                    }
                }
                catch (Exception)
                {
                    // Ignore - debug flag will ensure no logging happens
                    return;
                }
            }

            // Delete the log file if asked to do so
            if (clearLog && File.Exists(m_logFileFullName))
            {
                // The delete runs whether or not debug is on.
                try
                {
                    File.Delete(m_logFileFullName);
                }
                catch (Exception)
                {
                    // Ignore
                }
            }

            // Initialize the debug log
            InitializeLog(usePIDPrefix);
        }

        /// <summary>
        /// Initialize log messages class
        /// </summary>
        /// <param name="usePIDPrefix">Flag for usePIDPrefix</param>
        private static void InitializeLog(bool usePIDPrefix = false)
        {
            // Create the buffer once; messages still pending when the log file path changes go to the new file
            if (m_IsDebug)
            {
                if (usePIDPrefix)
                {
                    // The process id is read once here. The prefix sits between the timestamp and
                    // the colon, e.g. "<time> pid(1234): message".
                    PIDPrefix = " pid(" + System.Diagnostics.Process.GetCurrentProcess().Id + ")";
                }
                lock (MessageLock)
                {
                    // The buffer is created only once, so running Init again keeps unwritten
                    // messages, which then go to the new file path.
                    if (m_Messages == null)
                    {
                        // Subscribed once. Every Add, Insert or RemoveAt raises CollectionChanged
                        // and starts a new thread running FlushNoWait. Removals during a flush
                        // start more threads too, and most of them return at once because
                        // FlushEntered is set.
                        m_Messages = new ObservableCollection<string>();

                        // Subscribe to message buffer changes and create thread to pump events upon change of the collection
                        m_Messages.CollectionChanged += _messages_CollectionChanged;
                    }
                }

                // Write debug session marker at the head of the debug log
                LogDebugMessage(null);
                // A null message adds nothing and changes no indent. This step only writes
                // messages still buffered from before to the current file.
                FlushNoWait();

                // This message goes through the buffer like any other and is written by the flush
                // thread that its Add starts.
                LogDebugMessage("============ DebugLog version: " + version + " ============");
            }
        }

        /// <summary>
        /// The NotifyCollectionChangedEventHandler method that fires the append to the log file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void _messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Start a thread to quickly flush the messages buffer
            new Thread(FlushNoWait).Start();
        }

        /// <summary>
        /// Flush method sets MessageEvent to cause log messages to be written to file, but does not wait
        /// </summary>
        private static void FlushNoWait()
        {
            // Never waits: it returns whenever another flush is running.
            Flush(false);
        }

        /// <summary>
        /// Flush method sets MessageEvent to cause log messages to be written to file, and waits for flush to complete if waitForFlush flag is true
        /// </summary>
        /// <param name="waitForFlush">flag indicates whether to wait for flush to complete</param>
        public static void Flush(bool waitForFlush = true)
        {
            // Does nothing while debug is off, even when messages are buffered.
            if (m_IsDebug)
            {
                // Synchronization with writer - if writer has been signaled, no need to set the event again, just wait for Log file queue to empty
                if (FlushEntered)
                {
                    // Wait until writer has finished, but timeout after 5 seconds to prevent permanent hang
                    int maxWaitMilliseconds = 0;
                    if (waitForFlush)
                    {
                        // Each wait step pumps the Windows Forms message queue with DoEvents, so
                        // Flush(true) on a UI thread keeps it responsive. It also lets other
                        // queued events run in between.
                        while (FlushEntered)
                        {
                            Thread.Sleep(5);

                            // Brings the BeginningGroupScan message(with an heat time=4.3 seconds) to UI display instantly.
                            System.Windows.Forms.Application.DoEvents();

                            maxWaitMilliseconds += 5;
                            // The limit is 1000 sleeps of 5 ms, at least 5 seconds. It takes
                            // longer in practice because Sleep and DoEvents exceed their nominal
                            // time.
                            if (maxWaitMilliseconds >= 5000)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                // After a timed-out wait the writer may still be busy. This flush then returns
                // without writing, and the messages stay buffered for the next flush.
                if (FlushEntered)
                {
                    return;    // Writer still busy, don't trigger event
                }

                // Synchronization with writer - set the event if it is not set 
                FlushEntered = true;
                // Up to 15 attempts 5 ms apart ride out the file being briefly locked, for example
                // by another process writing the same log.
                int maxRetry = 15;
                int retry = 0;
                bool failWriteToFile = false;
                while (retry < maxRetry)
                {
                    failWriteToFile = false;
                    try
                    {
                        // The write runs under MessageLock, so no message is added while the file
                        // is open and the file order matches the buffer order.
                        lock (MessageLock)
                        {
                            m_IsNewLogFileCreated = !File.Exists(m_logFileFullName);
                            using (StreamWriter writer = new StreamWriter(m_logFileFullName, true))
                            {
                                // Each message leaves the buffer right before it is written, so a
                                // retry after an exception resumes with the remaining messages.
                                int totalMessages = m_Messages.Count;
                                while (totalMessages > 0)
                                {
                                    string message = m_Messages[0];
                                    m_Messages.RemoveAt(0);
                                    writer.WriteLine(message);
                                    totalMessages = m_Messages.Count;
                                }

                                writer.Flush();
                                writer.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            failWriteToFile = true;
                            Thread.Sleep(5);
                            // Only the last failed attempt is recorded, so failures followed by a
                            // successful attempt leave no trace.
                            if (retry == maxRetry - 1)
                            {
                                recordDebuglogExceptions("Flush", ex);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if (!failWriteToFile)
                    {
                        break;
                    }
                    retry++;
                }

                // Cleared even after all attempts have failed, so the next flush can try again.
                FlushEntered = false;
            }
        }

        //Work item 8564075: If a file exist. Add modify file for Users.
        public static void AddFileSecurity(string FileOrFolderName)
        {
            // Grants the built-in Users group full control over an existing file, or else over an
            // existing directory. A path that is neither is left alone. Any failure, such as
            // lacking the right to change the ACL, is swallowed.
            try
            {
                // Setting for Builtin Users to avoid MRMK user case that can't edit the log file.
                FileSystemAccessRule accessRule = new FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null),
                                                 FileSystemRights.FullControl, AccessControlType.Allow);
                if (File.Exists(FileOrFolderName))
                {
                    FileSecurity fileSecurity = File.GetAccessControl(FileOrFolderName);

                    //Add the fileSystemAccessRule to the securityDescriptor
                    fileSecurity.AddAccessRule(accessRule);

                    //Set the new access settings.
                    File.SetAccessControl(FileOrFolderName, fileSecurity);
                }
                else if (Directory.Exists(FileOrFolderName))
                {
                    DirectorySecurity dirSecurity = Directory.GetAccessControl(FileOrFolderName);

                    //Add the fileSystemAccessRule to the securityDescriptor
                    dirSecurity.AddAccessRule(accessRule);

                    //Set the new access settings.
                    Directory.SetAccessControl(FileOrFolderName, dirSecurity);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Log a message to file. This method supports two new options from the original:
        /// 1. A logfile message can be written with a string only, if required/used
        /// 2. The new Indent feature can be used to increase (Indent.IndentType.Indent) or decrease (Indent.Outdent) the indentation
        ///    for the log message output.  
        /// By using the new Indent feature, each log message will be correctly indented (work item 9512_v01_m01).
        /// Note that other features of the logfile remain intact, and the original logfile message format is unchanged, but preceded
        /// by the indent feature trailing spaces or none (when using Indent.None)
        /// </summary>
        /// <param name="logMessage"></param>
        /// <param name="indent"></param>
        public static void LogDebugMessage(string logMessage, IndentType indent = IndentType.None)
        {
            // Check if debug flag is set
            if (!m_IsDebug)
            {
                // Nothing is buffered while debug is off, so messages logged before Init turns
                // debug on are lost.
                return;
            }

            // The indent state is shared by all threads, so it changes with the message under the lock
            lock (MessageLock)
            {
                // New indent options - support indenting underlying debug message by pre-pending spaces
                if (indent == IndentType.Indent)
                {
                    // Indent takes effect from the next message: at count 0 this message has no
                    // indent and later ones get two spaces.
                    m_IndentCount += 2;
                }
                else if (indent == IndentType.Outdent)
                {
                    // Outdent already applies to this message: going from 2 to 0 writes this
                    // message without indent. The count never drops below zero, so extra Outdents
                    // are absorbed.
                    m_IndentCount -= 2;
                    if (m_IndentCount < 0)
                    { m_IndentCount = 0; }
                    m_IndentStr = m_IndentCount > 0 ?
                      String.Empty.PadRight(m_IndentCount) : String.Empty;
                }

                // Add the log message if it is not null
                try
                {
                    if (logMessage != null)
                    {
                        // DateTime.Now.ToString uses the current culture, so the timestamp format
                        // follows the machine's regional settings.
                        m_Messages.Add(DateTime.Now.ToString() + PIDPrefix + ": " + m_IndentStr + logMessage);
                    }
                }
                catch
                { }

                // Any debug message AFTER the "indent" needs to start with the added number of spaces to indent the message
                // so neither "Indent" nor "Outdent" needs "reset" after being called - the number of spaces being pre-added to
                // the message will correctly indent it
                if (indent == IndentType.Indent)
                {
                    // Recomputed only after the message was added, which is what delays an Indent
                    // by one message.
                    m_IndentStr = String.Empty.PadRight(m_IndentCount);
                }
            }
        }

        #endregion
    }
}
