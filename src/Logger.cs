using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Runtime.CompilerServices;

namespace WayfinderConfig
{
    /// <summary>
    /// Logging methods
    /// </summary>
    public sealed class Logger
    {

        /// <summary>
        /// Returns the path to save the log file
        /// </summary>
        /// <returns></returns>
        private static string GetDefaultFilename() {
            // The log is written beside the running executable, not in a per-user folder.
            return (Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\LogFile.log");
        }

        /// <summary>
        /// Logging levels
        /// </summary>
        [DefaultValue(Logger.ELogLevel.eInfo)]
        public enum ELogLevel
        {
            /// <summary>
            /// Values are not contiguous, but ordering is all the filter in LogMessage relies on.
            /// Description text is what appears in each log line.
            /// </summary>
            [Description("Verbose")] eVerbose = 0,
            [Description("Debug")] eDebug = 1,
            [Description("Info")] eInfo = 2,
            [Description("Warning")] eWarning = 4,
            [Description("Error")] eError = 8,
            [Description("Fatal")] eFatal = 16
        }

        /// <summary>
        /// Logg codes for log messages, for indexing and filtering
        /// </summary>
        public enum ELogCode
        {
            eUnknownCode = 0,
            eGeneralDebug = 1,
            eVersionInformation = 2,
            eNetworkTest = 3,
            eOperation = 4,
            eNetworkError = 5,
            eButtonPressed = 6,
            eBadResponse = 7,
            eRegistryError = 8,
            eUpdaterError = 9
        }

        /// <summary>
        /// Called only from inside creationLock while m_LogFile is still null. The level name is
        /// read from the "AppLogLevel" setting, defaulting to "Info".
        /// </summary>
        private static ELogLevel GetDefaultShowLevel() {
            return EnumHelper.GetValue<Logger.ELogLevel>(App.GetAppDataNoLog("AppLogLevel", "Info"));
        }

        /// <summary>
        /// Initialise the logging and make a new file
        /// </summary>
        /// <param name="_filepath">The filepath for the logging file</param>
        /// <param name="minimumShowLevel">We only log messages of this message level, or above</param>
        /// <returns>void</returns>
        public static void Initialise(string _filepath, ELogLevel minimumShowLevel) {
            try {
                // CreateText overwrites any existing file, so each run starts a fresh log.
                m_LogFile = File.CreateText(_filepath);
                m_MinimumShowLevel = minimumShowLevel;
            }
            catch {
                // We cant logg the close error becuase we couldnt start logging
                Environment.Exit(-1);
            }
        }

        //threading locks
        private static readonly object creationLock = new object();
        private static readonly object printLock = new object();

        //static holders
        static StreamWriter m_LogFile = null;
        /// <summary>
        /// This value is only in effect until Initialise sets the real level.
        /// </summary>
        static ELogLevel m_MinimumShowLevel = ELogLevel.eError;

        /// <summary>
        /// Log a message to the designated log file with timestamping and log code classification
        /// </summary>
        /// <param name="level">The log level of this message</param>
        /// <param name="_code">The log code related to the log content</param>
        /// <param name="_message">The message to log to file</param>
        /// <param name="_file">Add in the file containing this message</param>
        /// <param name="_line">Add in the line number of this message</param>
        /// <returns>void</returns>
        public static void LogMessage(ELogLevel level, ELogCode _code, string _message, [CallerFilePath] string _file = "", [CallerLineNumber] int _line = 0) {
            //Lock the creation function and make the logger
            lock (creationLock) {
                // The first message creates the file if Initialise was never called. The lock
                // stops two threads from both creating it.
                if (m_LogFile == null) Initialise(GetDefaultFilename(), GetDefaultShowLevel());
            }

            //Lock the print sequence, add metadata, and log the message
            if (m_LogFile != null) {
                // Example: with minimum Info (2), Warning (4) is written and Debug (1) is dropped.
                if (level >= m_MinimumShowLevel) {
                    lock (printLock) {
                        // Produces date digits, "@", the time to milliseconds, then the local
                        // offset, such as "+01:00".
                        string time = DateTime.Now.ToString("yyyyMMdd@HHmmssfffK"); //K is timezone offset
                        // Line layout: time : level : [caller file | line] : code name : message.
                        m_LogFile.WriteLine("{0} : {1} : [{2} | {3}] : {4} : {5}", time, EnumHelper.GetDescription<Logger.ELogLevel>(level), _file, _line, _code, _message);
                        // Flushing every line keeps the file complete if the process ends
                        // abruptly, for example through Environment.Exit.
                        m_LogFile.Flush();
                    }
                }
            }
        }
    }
}
