/*
 * Appends timestamped, thread-tagged lines to a log file beside the executable, and can also echo
 * them to the console.
 */
using System;
using System.IO;

namespace ElneTor.Utils
{
    /// <summary>
    /// 运行日志: 每行带时间,追加到程序目录下的ElneTor.log
    /// </summary>
    public class InfoLog
    {
        /// <summary>
        /// Serializes writers so that lines from concurrent threads never interleave in the file.
        /// </summary>
        private static readonly object lockLog = new object();

        public static string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ElneTor.log");

        /// <summary>
        /// toConsole为true的行另写到标准输出,便于在控制台跟踪
        /// </summary>
        public static void write(string msg, bool toConsole = false)
        {
            // Each line holds the local time to the millisecond, then the managed thread id in
            // brackets, then the message.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now,
                System.Threading.Thread.CurrentThread.ManagedThreadId, msg);
            lock (lockLog)
            {
                // Any I/O failure is swallowed so logging never throws, and the console echo is
                // skipped when the append fails.
                try
                {
                    File.AppendAllText(LogPath, line + Environment.NewLine);
                    if (toConsole)
                    {
                        Console.WriteLine(line);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
