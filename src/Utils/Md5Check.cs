/*
 * Computes a file's MD5 as lowercase hex and compares it with an expected digest, returning empty
 * or false instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ElneTor.Utils
{
    public class Md5Check
    {
        /// <summary>
        /// 文件的MD5(小写十六进制),失败返回空串
        /// </summary>
        public static string getMD5Hash(string path)
        {
            try
            {
                // FileShare.ReadWrite lets the hash be taken while another process still has the
                // file open for writing.
                using (MD5 md5 = MD5.Create())
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (byte b in md5.ComputeHash(fs))
                    {
                        // Two lowercase hex digits per byte give a 32-character digest.
                        sb.Append(b.ToString("x2"));
                    }
                    return sb.ToString();
                }
            }
            catch (Exception ex)
            {
                InfoLog.write("计算文件MD5异常: " + ex.Message, true);
                return string.Empty;
            }
        }

        /// <summary>
        /// 文件存在且MD5与md5相同(不区分大小写)
        /// </summary>
        public bool IsValidFile(string path, string md5)
        {
            string hash = getMD5Hash(path);
            // An empty hash means the read failed and counts as invalid, and a null expected value
            // becomes empty, so it cannot match.
            return !string.IsNullOrEmpty(hash) && string.Compare(hash, (md5 ?? string.Empty).Trim(), true) == 0;
        }
    }
}
