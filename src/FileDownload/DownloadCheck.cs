/*
 * Decides whether a download can resume by checking the target file and a side txt that holds the
 * md5 of the content being fetched; WriteToFile writes that txt.
 */
using System;
using System.IO;
using ElneTor.Utils;

namespace ElneTor.FileDownload
{
    /// <summary>
    /// 续传检查: 下载中的文件旁有一个txt,记着所下载内容的md5,下载完成后删除
    /// </summary>
    public class DownloadCheck
    {
        /// <summary>
        /// -1 检查出错; 0 文件不存在; 1 文件存在但不是要的内容; 2 同一内容未下载完,可续传;
        /// 3 文件是其他内容未下载完的部分; 4 文件已完整存在
        /// </summary>
        public static int CheckFileExists(string filePath, string txtPath, string md5)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    return 0;
                }
                if (File.Exists(txtPath))
                {
                    // A leftover txt marks an unfinished download; the comparison ignores letter
                    // case and surrounding whitespace, so a txt holding "ABC" plus a newline
                    // matches md5 "abc".
                    return string.Compare(File.ReadAllText(txtPath).Trim(), md5, true) == 0 ? 2 : 3;
                }
                // With no txt, the file counts as complete only if Md5Check accepts it against
                // md5.
                return new Md5Check().IsValidFile(filePath, md5) ? 4 : 1;
            }
            catch (Exception ex)
            {
                InfoLog.write("检查下载文件异常: " + ex.Message, true);
                return -1;
            }
        }

        public static void WriteToFile(string txtPath, string content)
        {
            File.WriteAllText(txtPath, content);
        }
    }
}
