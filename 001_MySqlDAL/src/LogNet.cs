/*
 * Sends log text to named log4net loggers, whose output is set by log4net.config, which
 * LogNetAutoOpen loads. Plain messages go to loginfo or to a loginfo_* logger picked by
 * LogNetType. Messages with an exception go to logerror at Error level, or to a logerror_* logger
 * at Warn level. LogNetNewLine joins a CRLF with two HTML breaks, so the same text reads both as a
 * plain file and as a page.
 */
using System;
using System.IO;

namespace MySqlDAL
{
    /// <summary>
    /// log4net包装的类，用以记录网站日志
    /// </summary>
    public class LogNet
    {
        /// <summary>
        /// 记录错误时的换行
        /// </summary>
        public static readonly string LogNetNewLine = "\r\n<br/><br/>";

        /// <summary>
        /// 自动加载
        /// </summary>
        public static void LogNetAutoOpen()
        {
            // Reads log4net.config from the application base directory and keeps watching it, so
            // edits take effect without a restart; it must run before the WriteLog calls for their
            // loggers to get this configuration.
            log4net.Config.XmlConfigurator.ConfigureAndWatch(
                new FileInfo(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "log4net.config")
                );
        }
        /// <summary>
        /// 记录文本日志
        /// </summary>
        /// <param name="info"></param>
        public static void WriteLog(string info)
        {
            log4net.ILog log = log4net.LogManager.GetLogger("loginfo");
            log.Info(info);
        }

        /// <summary>
        /// 记录错误日志
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ex"></param>
        public static void WriteLog(string info, Exception ex)
        {
            log4net.ILog log = log4net.LogManager.GetLogger("logerror");
            log.Error(info, ex);
        }

        /// <summary>
        /// 记录文本日志
        /// </summary>
        /// <param name="info"></param>
        /// <param name="logNetType">日志类型，区分一个项目不同的日志文件</param>
        public static void WriteLog(string info, LogNetType logNetType)
        {
            // Each type picks its own logger name; a type that none of these branches matches
            // writes nothing.
            if (logNetType == LogNetType.Commom)
            {
                log4net.ILog log = log4net.LogManager.GetLogger("loginfo_Commom");
                log.Info(info);
            }
            else if (logNetType == LogNetType.OnlinePay)
            {
                log4net.ILog log = log4net.LogManager.GetLogger("loginfo_zf");
                log.Info(info);
            }
            else if (logNetType == LogNetType.Sql)
            {
                log4net.ILog log = log4net.LogManager.GetLogger("loginfo_sql");
                log.Info(info);
            }
            else if (logNetType == LogNetType.INFO)
            {
                // INFO has no separate logger and reuses the plain loginfo overload.
                WriteLog(info);
            }
        }

        /// <summary>
        /// 记录错误日志
        /// </summary>
        /// <param name="info">错误信息</param>
        /// <param name="ex">错误对象</param>
        /// <param name="logNetType">日志类型，区分一个项目不同的日志文件</param>
        public static void WriteLog(string info, Exception ex, LogNetType logNetType)
        {
            // Written at Warn, not Error, and there is no INFO branch here, so INFO or any other
            // unmatched type drops both the message and the exception.
            if (logNetType == LogNetType.Commom)
            {
                log4net.ILog log = log4net.LogManager.GetLogger("logerror_Commom");
                log.Warn(info, ex);
            }
            else if (logNetType == LogNetType.OnlinePay)
            {
                log4net.ILog log = log4net.LogManager.GetLogger("logerror_zf");
                log.Warn(info, ex);
            }
            else if (logNetType == LogNetType.Sql)
            {
                log4net.ILog log = log4net.LogManager.GetLogger("logerror_sql");
                log.Warn(info, ex);
            }
        }
    }
}
