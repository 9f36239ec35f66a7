/*
 * Small file helpers that turn I/O exceptions into sentinel results: -1 for a size and an empty
 * string for contents.
 */
using System;
using System.IO;
using System.Text;

namespace ElneTor.Utils
{
    public class FileUtil
    {
        /// <summary>
        /// 文件大小,失败返回-1
        /// </summary>
        public static long GetFileSize(string path, ref string errMsg)
        {
            try
            {
                return new FileInfo(path).Length;
            }
            catch (Exception ex)
            {
                // errMsg is written only on failure, so on success it keeps whatever the caller
                // passed in.
                errMsg = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// 以UTF-8读出全部内容,失败返回空串
        /// </summary>
        public static string ReadToEnd(string path)
        {
            try
            {
                return File.ReadAllText(path, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // An empty file and a failed read both return an empty string, and only the log
                // tells them apart.
                InfoLog.write("读取文件异常: " + ex.Message, true);
                return string.Empty;
            }
        }
    }
}
