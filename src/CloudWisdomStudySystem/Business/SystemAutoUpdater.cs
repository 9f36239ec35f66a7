/*
 * Checks an HTTP(S) update server for a newer version and, if the user agrees, starts the
 * downloaded package. A base URL is built from the config, and index.json is fetched into a temp
 * folder named after UpdateGuid. That file is deserialized into VersionInfo and its version is
 * compared with the installed one. The package named by VersionInfo.Url is downloaded, or reused
 * from the temp folder when its MD5 matches. Any failure text is collected in one message and
 * logged once in the finally block.
 */
using System;
using ElneTor.FileDownload;
using ElneTor.Entities;
using ElneTor.Utils;
using System.IO;
using System.Diagnostics;
using ElneTor.Properties;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace CloudWisdomStudySystem.Business
{
    using ElneTor;
    public class SystemAutoUpdater
    {
        /// <summary>
        /// Returns true only when the user confirmed and the package process was started. Every
        /// failure, and a declined prompt, leaves it false.
        /// </summary>
        public Boolean Update(UpdateConfig config)
        {
            Boolean startUpdate = false;
            string httpUrlPath = "";//Http下载路径
            string httpUrlName = "";//Http下载文件名称
            string tempFolderPath = string.Empty;//临时目录路径
            string tempFilePath = string.Empty;//临时文件路径
            string message = string.Empty;//调试信息
            object serObj = null;
            VersionInfo updateInfo = null;
            try
            {
                FileDownload fDownload = new FileDownload();
                fDownload.SetDownloadBehavior(new HttpDownload());

                httpUrlPath = string.Format("{0}{1}{2}{3}{4}{5}{6}", (config.UseHttps?"https://":"http://"), config.UpdateServer.StartsWith("http") ? config.UpdateServer.Substring(config.UpdateServer.IndexOf(@":") + @"://".Length) : config.UpdateServer, string.IsNullOrEmpty(config.UpdatePort) ? "" : @":" + config.UpdatePort, 
                    config.UpdatePath.StartsWith("/") ? config.UpdatePath : @"/" + config.UpdatePath, config.UpdatePath.EndsWith("/") ? "" : "/", config.UpdateGuid + "/", config.UpdateAreaGuid + "/");
                httpUrlName = httpUrlPath;
                httpUrlName += (httpUrlName.EndsWith("/") ? "" : "/") + "index.json";

                // Each UpdateGuid gets its own subfolder of the system temp path, so index.json
                // and packages for different GUIDs do not overwrite each other.
                tempFolderPath = Path.GetTempPath();
                tempFolderPath += tempFolderPath.EndsWith(@"\") ? "" : @"\";
                tempFolderPath = tempFolderPath + config.UpdateGuid + @"\";
                DirectoryInfo dir = new DirectoryInfo(tempFolderPath);

                if (!dir.Exists)
                {
                    dir.Create();
                }
                tempFilePath = tempFolderPath + (tempFolderPath.EndsWith("\\") ? "" : "\\") + "index.json";

                // A non-zero result means the download failed. The index is fetched with an empty
                // third argument, while package downloads pass updateInfo.MD5.
                if (fDownload.PerformDownload(httpUrlName, tempFilePath, "", config.UrlAppend) != 0)
                {
                    message = "下载版本信息文件失败";//下载失败则退出
                }
                else
                {
                    string versionJson = FileUtil.ReadToEnd(tempFilePath);
                    if (string.IsNullOrEmpty(versionJson))
                    {
                        message = "版本信息文件内容为空";
                    }
                    else if (SerializeUtils.Deserialize(versionJson, typeof(VersionInfo), ref serObj, ref message) == 0)
                    {
                        updateInfo = serObj as VersionInfo;
                        // CompareVersion returns 1 only when the server version is strictly
                        // higher. It also returns -1 for strings not shaped "major.minor", so
                        // those never trigger an update.
                        if (VersionCompareUtil.CompareVersion(config.VersionCode, updateInfo.VersionCode) > 0)
                        {

                            httpUrlName = httpUrlPath;//Http下载路径
                            httpUrlName += (httpUrlName.EndsWith("/") ? "" : "/") + updateInfo.Url;

                            // Url comes from the server and is appended to the temp folder path,
                            // so the IsInsideFolder check below is what keeps values like "..\x"
                            // or rooted paths from writing outside that folder.
                            tempFilePath = tempFolderPath + (tempFolderPath.EndsWith("\\") ? "" : "\\") + updateInfo.Url;
                            bool downloaded = true;
                            if (!IsInsideFolder(tempFolderPath, tempFilePath))
                            {
                                message = "新版本文件路径无效";
                                downloaded = false;
                            }
                            else if (!File.Exists(tempFilePath))
                            {
                                if (fDownload.PerformDownload(httpUrlName, tempFilePath, updateInfo.MD5, config.UrlAppend) != 0)
                                {
                                    message = "下载新版本文件失败";
                                    downloaded = false;//下载失败则退出
                                }
                            }
                            else
                            {
                                // A package left by an earlier run is reused only when its MD5
                                // matches the index. Otherwise it is downloaded again over the old
                                // file.
                                if (!new Md5Check().IsValidFile(tempFilePath, updateInfo.MD5))
                                {
                                    if (fDownload.PerformDownload(httpUrlName, tempFilePath, updateInfo.MD5, config.UrlAppend) != 0)
                                    {
                                        message = "下载新版本文件失败";
                                        downloaded = false;//下载失败则退出
                                    }
                                }
                            }
                            if (downloaded)
                            {
                                // The current directory is passed as the command-line argument of
                                // the started package. Any text GetCurrentDir puts in message is
                                // logged by the finally block.
                                string currentDirPath = DirUtil.GetCurrentDir(out message);

                                if (System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show(Resources.WhetherUpdate, Resources.TooltipString, MessageBoxButtons.YesNo))
                                {
                                    Process.Start(tempFilePath, currentDirPath);
                                    startUpdate = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                InfoLog.write("更新时发生异常: " + ex.Message, true);//更新时发生异常
            }
            finally
            {
                // Runs on every path, so a single failure message is logged whether the method
                // returned normally or after an exception.
                if (!string.IsNullOrEmpty(message))
                {
                    InfoLog.write(message, true);
                }
            }
            return startUpdate;
        }

        /// <summary>
        /// Both paths are normalized with GetFullPath before comparing. The trailing separator
        /// stops "C:\tmp\ab" from matching "C:\tmp\abc\f". The length test rejects the folder
        /// itself, and the match ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folderPath, string filePath)
        {
            string fullFolder = Path.GetFullPath(folderPath);
            if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullFolder += Path.DirectorySeparatorChar;
            }
            string fullFile = Path.GetFullPath(filePath);
            return fullFile.Length > fullFolder.Length && fullFile.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }
    }
}
