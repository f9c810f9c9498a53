using System.Collections.Generic;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;

namespace UnfoldSettings
{
    /// <summary>
    /// The program's own text log, Unfold.log in the user folder, written through log4net.
    /// </summary>
    public static class LogCustomManager
    {
        #region Fields

        private const string sRepositoryName = "UnfoldCustomLog";
        private static readonly object _lock = new object();
        private static ILog _log;

        #endregion

        #region Properties

        /// <summary>Path of the log file.</summary>
        public static string LogFilePath => Path.Combine(SettingsManager.GetPathUser(), "Unfold.log");

        #endregion

        #region Methods

        /// <summary>True when every message is logged (settings option UseLog).</summary>
        public static bool NeedLog()
        {
            return SettingsManager._options.UseLog;
        }

        /// <summary>
        /// Logs sMessage when NeedLog() is true, or always with bAlways.
        /// </summary>
        public static void WriteLog(string sMessage, bool bAlways = false)
        {
            if (bAlways || NeedLog())
            {
                Log.Info(sMessage);
            }
        }

        /// <summary>
        /// Logs every line of lLines (the callers check NeedLog()).
        /// </summary>
        public static void WriteLog(List<string> lLines)
        {
            foreach (string sLine in lLines)
            {
                Log.Info(sLine);
            }
        }

        private static ILog Log
        {
            get
            {
                lock (_lock)
                {
                    if (_log != null)
                    {
                        return _log;
                    }
                    ILoggerRepository repository = LogManager.CreateRepository(sRepositoryName);
                    PatternLayout layout = new PatternLayout("%date %message%newline");
                    layout.ActivateOptions();
                    FileAppender appender = new FileAppender
                    {
                        File = LogFilePath,
                        AppendToFile = true,
                        Layout = layout,
                        LockingModel = new FileAppender.MinimalLock()
                    };
                    appender.ActivateOptions();
                    BasicConfigurator.Configure(repository, appender);
                    _log = LogManager.GetLogger(sRepositoryName, "Unfold");
                    return _log;
                }
            }
        }

        #endregion
    }
}
