/*
 * Returns the application's base directory, and the out message is always set to an empty string.
 */
using System;

namespace ElneTor.Utils
{
    public class DirUtil
    {
        /// <summary>
        /// 程序所在目录
        /// </summary>
        public static string GetCurrentDir(out string message)
        {
            message = string.Empty;
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
