/*
 * Appends timestamped error entries to error.log beside the executable, and serialises writers
 * through one lock.
 */
using System;
using System.IO;

namespace Common
{
    public class LogHelper
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// 错误日志写入程序目录下的 error.log
        /// </summary>
        public static void Error(string title, Exception ex)
        {
            lock (_lock)
            {
                // Each entry holds the local time, the title, a newline, the exception's ToString
                // text and a closing newline.
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "error.log"),
                    string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}{3}{2}", DateTime.Now, title, Environment.NewLine, ex));
            }
        }
    }
}
