/*
 * Provides the process-wide ILogger, backed by log4net. The static constructor loads
 * log4net.config from the application base folder and points the error, info and debug appenders
 * at new files for this run. It then configures log4net from the edited XML and routes
 * System.Diagnostics.Trace output to the debug level. Instance is created lazily, and the static
 * constructor has already run by the time it is first used.
 */
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using VZUtils;
using NortaRix.Lib.WPF.Interfaces;
using PriviRel.Core.Constants;

namespace PriviRel.Core.Helper
{
    /// <summary>
    /// 日志由log4net输出
    ///日志目录/(类型)/(进程名)(版本)_(类型)_[Time].txt
    /// </summary>
    public class LogImpl : ILogger
    {
        #region 单例

        private static readonly Lazy<LogImpl> _lazy = new Lazy<LogImpl>(() => new LogImpl());

        public static LogImpl Instance { get { return _lazy.Value; } }

        private LogImpl()
        {
        }

        #endregion
        /// <summary>
        /// This is set only by the static constructor and shared by every log call.
        /// </summary>
        private static readonly ILog log;

        static LogImpl()
        {

            var content = FileUtil.ReadTextFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config"));
            var xmlDoc = new XmlDocument();

            xmlDoc.LoadXml(content);

            // Each name must match an appender called "{name}Appender" in the config. A missing
            // node makes SelectSingleNode return null, and the static constructor then throws, so
            // every later use of LogImpl fails with TypeInitializationException.
            var fileNames = new string[] { "error", "info", "debug" };//取文件名的话必须和log4net.config里面的文件保持一致
            var foldNames = new string[] { "error", "info", "debug" };
            var processname = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().ProcessName);
            var count = 0;
            foreach (var item in fileNames)
            {
                // The result takes the form
                // {LogFolderPath}\error\{process}{version}_error_{time}.txt, with time as
                // yyyyMMddHHmmssfff, so each start writes new files. A null version adds nothing.
                var logFilePath = FilePaths.LogFolderPath + $"\\{foldNames[count]}\\{processname}{Root.Instance.Version?.ToString()}_{item}_{DateTime.Now.ToString("yyyyMMddHHmmssfff")}.txt";
                xmlDoc.SelectSingleNode($"/log4net/appender[@name='{item}Appender']/file").Attributes["value"].Value = logFilePath;
                count++;
            }



            log4net.Config.XmlConfigurator.Configure(xmlDoc.DocumentElement);
            // The logger is named after the LogImpl type.
            log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            // After this, Trace.Write and Trace.WriteLine calls anywhere in the process are logged
            // at Debug level.
            Trace.Listeners.Add(new Log4netTraceListener(log));
        }

        class Log4netTraceListener : TraceListener
        {
            private readonly ILog _log;

            public Log4netTraceListener(ILog log)
            {
                _log = log;
            }

            public override void Write(string message)
            {
                _log?.Debug(message);
            }

            public override void WriteLine(string message)
            {
                _log?.Debug(message);
            }
        }

        /// <summary>
        /// Only the exception message is written: the stack trace and title are dropped.
        /// </summary>
        public void LogFatal(Exception ex, string title = "")
        {
            log?.Error(ex.Message);
        }

        /// <summary>
        /// The title is ignored here and in LogInfo.
        /// </summary>
        public void LogFatal(string error, string title = "")
        {
            log.Error(error);
        }

        public void LogInfo(string info, string title = "")
        {
            log.Info(info);
        }
    }
}
