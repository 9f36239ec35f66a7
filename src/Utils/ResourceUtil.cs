/*
 * Writes a byte array to a file and returns a status code: 0 success, 1 null bytes or empty path,
 * 26 target exists without overwrite, 27 write failure, 4 any other exception. The four-argument
 * overload writes to a unique temp .zip through the two-argument overload, then copies that file
 * to the target.
 */
using System;
using System.IO;

namespace ElneTor.Utils
{
    public class ResourceUtil
    {
        /// <summary>
        /// 利用字节数组中的内容生成文件
        /// </summary>
        /// <param name="resourceBytes">资源文件二进制流</param>
        /// <param name="resourcePath">生成的文件路径</param>
        public static int UseResource(byte[] resourceBytes, string resourcePath, ref string errMsg, bool overwrite = false)
        {
            if (resourceBytes == null || string.IsNullOrEmpty(resourcePath)) return 1;
            int nRet = 0;
            string tempFile = string.Empty;
            try
            {
                if (!overwrite && File.Exists(resourcePath))
                {
                    // Set before throwing so the catch block keeps 26 instead of replacing it with
                    // 4.
                    nRet = 26;
                    throw new Exception("文件已存在");
                }

                tempFile = Path.GetTempPath();
                tempFile += (tempFile.EndsWith(@"\") ? "" : @"\");
                tempFile = tempFile + Guid.NewGuid().ToString() + ".zip";
                // The inner call's code (1 or 27) is kept in nRet, and the catch does not
                // overwrite a non-zero code.
                if ((nRet = UseResource(resourceBytes, tempFile)) != 0)//使用资源文件到临时目录
                {
                    throw new Exception("使用资源文件异常");
                }
                File.Copy(tempFile, resourcePath, overwrite);
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                if(nRet==0) nRet = 4;
            }
            finally
            {
                try
                {
                    // The temp file is removed on every path. If an earlier step threw, tempFile
                    // may still be empty, and the resulting Delete exception is ignored.
                    File.Delete(tempFile);
                }
                catch { }
            }
            return nRet;
        }

        /// <summary>
        /// 利用字节数组中的内容生成文件
        /// </summary>
        /// <param name="resourceBytes">资源文件二进制流</param>
        /// <param name="resourcePath">生成的临时文件路径</param>
        public static int UseResource(byte[] resourceBytes, string resourcePath)
        {
            if (resourceBytes == null || string.IsNullOrEmpty(resourcePath)) return 1;
            int nRet = 0;
            FileStream fStream = null;
            try
            {
                // The directory is the text before the last backslash. A path with no backslash
                // makes Substring throw, which the catch turns into 27.
                DirectoryInfo resDir = new DirectoryInfo(resourcePath.Substring(0, resourcePath.LastIndexOf(@"\")));
                if (!resDir.Exists)
                    resDir.Create();

                fStream = new FileStream(resourcePath, FileMode.Create, FileAccess.Write);
                fStream.Write(resourceBytes, 0, resourceBytes.Length);
            }
            catch (Exception e)
            {
                nRet = 27;
                InfoLog.write("使用资源文件出错: " + e.Message, true);
            }
            finally
            {
                // Closing in finally releases the file even when Write throws.
                if (fStream != null) fStream.Close();
            }

            return nRet;
        }
    }
}
