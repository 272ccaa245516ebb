/*
 * Appends log lines, tagged INFO, WARNING or ERROR, to a per-day file in Logs/ResCenter under the
 * application base directory. The file name is fixed once in the static constructor, so a process
 * running past midnight keeps writing to the first day's file. A lock serialises writers from all
 * threads, and each line is written by opening, appending to and closing the file.
 */
using System;
using System.IO;

namespace VLabResource
{
    /// <summary>
    /// 日志实用类
    /// </summary>
    internal sealed class LogUtility
    {
        /// <summary>
        /// 同步对象
        /// </summary>
        private static readonly object locker;

        /// <summary>
        /// 日志文件路径
        /// </summary>
        private static string logFile;

        static LogUtility()
        {
            locker = new object();

            string logPath = string.Format(@"{0}/Logs/ResCenter/", AppDomain.CurrentDomain.BaseDirectory);
            logFile = string.Format("{0}/{1}-res.log", logPath, DateTime.Now.ToString("yyyy-MM-dd"));
            if (!Directory.Exists(logPath))
            {
                try
                {
                    Directory.CreateDirectory(logPath);
                }
                catch (Exception e)
                {
                    // An exception here escapes the static constructor, so every later use of
                    // LogUtility throws TypeInitializationException.
                    throw e;
                }
            }
        }

        /// <summary>
        /// 记录正常日志
        /// </summary>
        /// <param name="format">输出格式信息，支持传入参数</param>
        /// <param name="args">参数集合</param>
        public static void LogInfo(string format, params object[] args)
        {
            LogToFile("INFO", format, args);
        }

        /// <summary>
        /// 记录告警日志
        /// </summary>
        /// <param name="format">输出格式信息，支持传入参数</param>
        /// <param name="args">参数集合</param>
        public static void LogWarning(string format, params object[] args)
        {
            LogToFile("WARNING", format, args);
        }

        /// <summary>
        /// 记录错误日志
        /// </summary>
        /// <param name="format">输出格式信息，支持传入参数</param>
        /// <param name="args">参数集合</param>
        public static void LogError(string format, params object[] args)
        {
            LogToFile("ERROR", format, args);
        }

        private static void LogToFile(string tag, string format, params object[] args)
        {
            lock (locker)
            {
                // Follows string.Format rules, so literal braces in format must be doubled, and a
                // placeholder with no matching argument throws FormatException.
                string strMessage = string.Format(format, args);
                // ToShortDateString gives the date only, so lines carry no time of day.
                string strContent = string.Format("{0}-{1}-{2}",
                    DateTime.Now.ToShortDateString(), tag, strMessage);

                // AppendText creates the file if it is missing. The writer is disposed after each
                // line, so the file is not held open between calls.
                using (StreamWriter tw = File.AppendText(logFile))
                {
                    tw.WriteLine(strContent);
                }
            }
        }
    }
}
