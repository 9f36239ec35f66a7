/*
 * Gzip-compresses a string with Ionic.Zlib and returns the compressed bytes.
 */
using Ionic.Zlib;

namespace ElneTor.Utils
{
    public class ZipUtils
    {
        /// <summary>
        /// 字符串(UTF-8)的gzip压缩字节
        /// </summary>
        public static byte[] GZipCompressString(string text)
        {
            return GZipStream.CompressString(text);
        }
    }
}
