/*
 * Wraps FtpWebRequest for an FTP transfer client. It checks logins, lists, creates and removes
 * remote directories, reads remote file sizes, and uploads and downloads files, resuming from the
 * byte count already present at the other end. Tasks come in through the overloads that take a
 * TaskInfo or UcTaskPanel plus an error message; these decrypt and deserialize the task's stored
 * credentials, then call the overload that does the transfer, which moves UDCount to the resume
 * point and streams 2048-byte blocks while StatusId stays at the executing value. Connect replaces
 * the shared reqFTP field, and the caller then sets Method and calls GetResponse, so that pair
 * must finish before the next Connect on the same instance. Local helpers cover a shell icon
 * lookup, a recursive directory copy and a drive list.
 */
using System;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Collections.Generic;
using ElneTor.Entities;
using ElneTor.Views;

namespace ElneTor.Utils
{
    class FtpHelper
    {
        /// <summary>
        /// Static, so one value is shared by every FtpHelper instance; Mpath returns it.
        /// </summary>
        public static string AllPath = "";

        /// <summary>
        /// Optional progress callback. The UcTaskPanel upload and download loops call it with the
        /// panel's task info each time another 3 MiB has been moved, on whichever thread runs the
        /// transfer.
        /// </summary>
        public DeleUtils.UpdateTaskInfo UpdateTaskInfo;

        /// <summary>
        /// P/Invoke declarations for the shell32 and User32 icon functions; GetIconByFileType uses
        /// ExtractIconEx and DestroyIcon from this set.
        /// </summary>
        public class Win32
        {
            /// <summary>
            /// Flag values for the Flags argument of SHGetFileInfo: SHGFI_ICON asks for an icon
            /// handle in hIcon, and the large or small flag picks its size.
            /// </summary>
            public const uint SHGFI_ICON = 0x000000100;     // get icon
            public const uint SHGFI_LARGEICON = 0x000000000;     // get large icon
            public const uint SHGFI_SMALLICON = 0x000000001;     // get small icon

            /// <summary>
            /// Sequential layout mirrors the native SHFILEINFO record so SHGetFileInfo can fill it
            /// through ref; the two inline strings are fixed at 260 and 80 characters to match the
            /// native buffer sizes.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct SHFILEINFO
            {
                public IntPtr hIcon;
                public IntPtr iIcon;
                public uint dwAttributes;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
                public string szDisplayName;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public string szTypeName;
            };



            [DllImport("shell32.dll")]
            public static extern int ExtractIcon(IntPtr hInst, string lpFileName, int nIndex);

            [DllImport("shell32.dll")]
            public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttribute, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint Flags);

            [DllImport("User32.dll")]
            public static extern int DestroyIcon(IntPtr hIcon);

            /// <summary>
            /// Writes up to nIcons icon handles, starting at nIconIndex, into the two arrays; each
            /// non-zero handle written must later be released with DestroyIcon.
            /// </summary>
            [DllImport("shell32.dll")]
            public static extern uint ExtractIconEx(string lpszFile, int nIconIndex, int[] phiconLarge, int[] phiconSmall, uint nIcons);
        }
        /// <summary>
        /// Finds an icon for a file type. For a value starting with '.', the default value of
        /// HKCR\&lt;ext&gt; gives a type name, and the default value of
        /// HKCR\&lt;type&gt;\DefaultIcon gives a "file,index" location. Any other value takes
        /// shell32.dll icon 3. Null or empty input returns null, and the returned Icon is a clone
        /// whose handle the caller owns.
        /// </summary>
        public Icon GetIconByFileType(string fileType, bool isLarge)
        {
            if (fileType == null || fileType.Equals(string.Empty))
                return null;

            // theKey is reused for both registry lookups; each key is closed before the next one
            // is opened.
            Microsoft.Win32.RegistryKey theKey = null;
            string typeName = null;
            string iconKey = null;
            // Environment.SystemDirectory is the system folder, so every fallback names
            // shell32.dll there by its full path.
            string sysdir = Environment.SystemDirectory + "\\";

            if (fileType[0] == '.')
            {
                // The keys are only read, so they are opened read-only; accounts without write
                // access to HKCR can look icons up too.
                theKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(fileType, false);
                if (theKey != null)
                {
                    // The key's default value names the registered type; a missing or non-string
                    // value yields null through the as cast.
                    typeName = theKey.GetValue("") as string;

                    theKey.Close();

                    // The second lookup reads the type's DefaultIcon subkey, whose default value
                    // holds the icon location.
                    theKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(typeName + "\\DefaultIcon", false);
                    if (theKey != null)
                    {

                        iconKey = theKey.GetValue("") as string;
                        theKey.Close();
                    }
                }
                // An extension with no registration or no DefaultIcon value falls back to
                // shell32.dll icon 0.
                if (iconKey == null)
                    iconKey = sysdir + "shell32.dll,0";
            }
            else
            {

                iconKey = sysdir + "shell32.dll,3";

            }
            // Example: "C:\app\viewer.exe,1" splits into the file and the index text "1". A
            // location with no comma, or with a comma inside the file path, does not give exactly
            // two parts and is replaced below with shell32.dll icon 2.
            string[] pathArray = iconKey.Split(',');

            //图标的地址有可能有问题，这时候就使用一个默认系统图片

            if (pathArray.Length != 2)
            {
                pathArray = new string[] { sysdir + "shell32.dll", "2" };
            }

            Icon icon = null;
            try
            {
                // One-element arrays receive the two handles; an entry stays 0 when nothing was
                // extracted for that size.
                int[] large = new int[] { 0 }, small = new int[] { 0 };
                // Requests one icon of each size and keeps a copy of the requested one, which owns
                // its handle. Both extracted handles are destroyed.
                Win32.ExtractIconEx(pathArray[0], int.Parse(pathArray[1]), large, small, 1);

                IntPtr iconHandle = new IntPtr(isLarge ? large[0] : small[0]);

                icon = (Icon)Icon.FromHandle(iconHandle).Clone();
                Win32.DestroyIcon(new IntPtr(large[0]));
                Win32.DestroyIcon(new IntPtr(small[0]));
            }
            catch
            {
                // Reached when int.Parse rejects the index text or the icon cannot be created. The
                // extraction is repeated with shell32.dll icon 2, and a second failure propagates
                // to the caller.
                pathArray = new string[] { sysdir + "shell32.dll", "2" };
                int[] large = new int[] { 0 }, small = new int[] { 0 };
                Win32.ExtractIconEx(pathArray[0], int.Parse(pathArray[1]), large, small, 1);

                IntPtr iconHandle = new IntPtr(isLarge ? large[0] : small[0]);

                icon = (Icon)Icon.FromHandle(iconHandle).Clone();
                Win32.DestroyIcon(new IntPtr(large[0]));
                Win32.DestroyIcon(new IntPtr(small[0]));
            }
            return icon;
        }
        /// <summary>
        /// Copies the directory Sdir, with its files and subdirectories, into the parent folder of
        /// Ddir under Sdir's own name; the last segment of Ddir is not used as the target name.
        /// Example: Ddir D:\out\x and Sdir C:\src create D:\out\src and copy the files of C:\src
        /// there. Files already at the target are overwritten, and a missing Sdir returns without a
        /// message.
        /// </summary>
        public void  Files_Copy(string Ddir,string Sdir)
        {
            DirectoryInfo dir = new DirectoryInfo(Sdir);
            string wz = Ddir;

            try
            {
                if (!dir.Exists) return;
                DirectoryInfo d = dir;
                // For a root Ddir such as D:\, GetParent gives null, the FullName access throws,
                // and the catch shows the failure message.
                string mulu = GetParentDir(Ddir);
                if (d == null)
                {
                    System.IO.Directory.CreateDirectory(mulu + "\\" + d.Name);
                }
                else
                {
                    System.IO.Directory.CreateDirectory(mulu + "\\" + d.Name);
                    // wz becomes the new target folder with a trailing separator; both the file
                    // copies and the recursion build on it.
                    wz = mulu + "\\" + d.Name + "\\";

                    FileSystemInfo[] dirinfo = d.GetFileSystemInfos();
                    foreach (FileSystemInfo s in dirinfo)
                    {
                        FileInfo f = s as FileInfo;
                        if (f != null)
                        {
                            FileInfo f1 = new FileInfo(f.DirectoryName + "\\" + f.Name);
                            f1.CopyTo(wz + "\\" + f.Name, true);
                        }
                        else
                        {
                            // The recursion passes wz plus the entry's string form as the
                            // destination, so that destination's parent is wz and the next level
                            // creates the subdirectory inside the copy. With wz D:\out\src\ and an
                            // entry whose string form is sub, the call creates D:\out\src\sub.
                            Files_Copy(wz + s.ToString(), Sdir + "\\" + s.ToString());

                        }
                    }
                }


            }
            catch
            {
                // Each recursion level has its own catch. A failure inside a subdirectory shows
                // this message there while the parent level goes on with its remaining entries; a
                // failure at this level skips the rest of its entries.
                MessageBox.Show("文件制复失败。");
            }
        }


        /// <summary>
        /// Throws for an empty string, and for a root path GetParent gives null, so the FullName
        /// access throws.
        /// </summary>
        public string GetParentDir(string dir)
        {
            return Directory.GetParent(dir).FullName;
        }

        /// <summary>
        /// Adds every logical drive name to the combo box without clearing earlier items, then
        /// selects the first item; with no drives nothing is selected.
        /// </summary>
        public void listFolders(System.Windows.Forms.ToolStripComboBox tscb)
        {
            string[] str = Directory.GetLogicalDrives();
            for (int i = 0; i < str.Length; i++)
            {
                tscb.Items.Add(str[i]);
                tscb.SelectedIndex = 0;
            }
        }

        public string Mpath()
        {
            return AllPath;
        }
        /// <summary>
        /// Shared request slot. Connect replaces it, and GetFileSize, MakeDir and delDir then set
        /// its Method and call GetResponse on it; DeleteFileName assigns it directly. Methods that
        /// declare a local reqFTP shadow this field and leave it untouched.
        /// </summary>
        private FtpWebRequest reqFTP;
        /// <summary>
        /// Tests a login by listing the directory at DomainName, which may carry a port or a path
        /// after the host. Any failure, whether bad credentials, an unreachable host or a malformed
        /// address, gives false; a listing that answers gives true.
        /// </summary>
        public bool CheckFtp(string DomainName, string FtpUserName, string FtpUserPwd)
        {
            bool flag = true;
            try
            {
                // This local variable shadows the field, so the check does not disturb a request
                // prepared by Connect.
                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create("ftp://" + DomainName);
                reqFTP.Credentials = new System.Net.NetworkCredential(FtpUserName, FtpUserPwd);
                reqFTP.Method = WebRequestMethods.Ftp.ListDirectory;
                FtpWebResponse ftpWebResponse = (FtpWebResponse)reqFTP.GetResponse();
                ftpWebResponse.Close();
            }
            catch
            {
                flag = false;
            }
            return flag;
        }



        /// <summary>
        /// 获取指定文件大小
        /// </summary>
        /// <param name="filename">用户选定的本机文件</param>
        /// <param name="ftpserver">服务器地址</param>	
        /// <param name="ftpUserID">用户名</param>
        /// <param name="ftpPassword">密码</param>
        /// <param name="path">文件存放在服务器上的相对路径</param>
        /// <returns>成功返回文件大小，失败返回0</returns>
        public long GetFileSize(string filename, string ftpserver, string ftpUserID, string ftpPassword, string path, string port = "")
        {
            long fileSize = 0;
            try
            {
                // Only the name part of filename is used and its directory part is dropped, so a
                // local path and a bare remote name give the same URL.
                FileInfo fileInf = new FileInfo(filename);
                string uri;
                if (path.Length == 0)
                {   

                    if (string.IsNullOrEmpty(port))
                    {
                        uri = "ftp://" + ftpserver + "/" + fileInf.Name;
                    }
                    else
                    {
                        uri = "ftp://" + ftpserver + ":"+ port +"/" + fileInf.Name;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(port))
                    {
                        uri = "ftp://" + ftpserver + "/" + path + (path.EndsWith("/") ? "" : "/") + fileInf.Name;
                    }
                    else
                    {
                        uri = "ftp://" + ftpserver + ":" + port + "/" + path + (path.EndsWith("/") ? "" : "/") + fileInf.Name;
                    }
                }
                // Connect must come before the Method assignment, because it replaces reqFTP with
                // a fresh request for uri.
                Connect(uri, ftpUserID, ftpPassword);//连接 
                reqFTP.Method = WebRequestMethods.Ftp.GetFileSize;
                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                // The server's SIZE reply is delivered as the response's ContentLength.
                fileSize = response.ContentLength;
                response.Close();
                return fileSize;
            }
            catch
            {
                // Any failure, including a remote file that does not exist yet, gives 0, so Upload
                // treats it as nothing uploaded and starts at byte 0.
                return 0;
            }
        }

        public long GetFileSize(string fileUrl, string ftpUserID, string ftpPassword)
        {
            long fileSize = 0;
            try
            {
                Connect(fileUrl, ftpUserID, ftpPassword);//连接 
                reqFTP.Method = WebRequestMethods.Ftp.GetFileSize;
                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                fileSize = response.ContentLength;
                response.Close();
                return fileSize;
            }
            catch
            {
                return 0;
            }
        }



        /// <summary>
        /// 获取当前目录下明细(包含文件和文件夹)
        /// </summary>
        /// <returns></returns>
        public string[] GetFileList(string ftpServerIP, string ftpUserID, string ftpPassword)
        {
            StringBuilder result = new StringBuilder();
            FtpWebRequest reqFTP;
            WebResponse response = null;
            try
            {
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP ));
                reqFTP.UseBinary = true;
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                reqFTP.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                response = reqFTP.GetResponse();
                // Listing bytes are decoded as GB2312, the same encoding the other listing methods
                // use.
                StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("GB2312"));

                string line = reader.ReadLine();
                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = reader.ReadLine();
                }
                // Drops the final '\n' so Split gives no trailing empty entry: lines a and b
                // become "a\nb" and then {"a","b"}. An empty listing has no '\n', so LastIndexOf
                // gives -1, Remove throws, and the catch returns null; callers get null for both
                // an empty directory and a failure.
                result.Remove(result.ToString().LastIndexOf('\n'), 1);
                reader.Close();
                response.Close();
                return result.ToString().Split('\n');
            }
            catch (Exception ex)
            {
                if (response != null)
                    response.Close();
                return null;
            }
        }

        public string[] GetFileListAll(string ftpServerIP, string ftpUserID, string ftpPassword, string filename,string path)
        {
            if (path == null)
                path = "";
            if (path.Length == 0)
            {
                StringBuilder result = new StringBuilder();
                try
                {
                    FtpWebRequest reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + "/" + filename));
                    reqFTP.UseBinary = true;
                    reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                    reqFTP.Method = WebRequestMethods.Ftp.ListDirectory;
                    WebResponse response = reqFTP.GetResponse();
                    StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("GB2312"));

                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        result.Append(line);
                        result.Append("\n");
                        line = reader.ReadLine();
                    }
                    result.Remove(result.ToString().LastIndexOf('\n'), 1);
                    reader.Close();
                    response.Close();
                    return result.ToString().Split('\n');
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                StringBuilder result = new StringBuilder();
                try
                {
                    FtpWebRequest reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + "/" + path + filename));
                    reqFTP.UseBinary = true;
                    reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                    reqFTP.Method = WebRequestMethods.Ftp.ListDirectory;
                    WebResponse response = reqFTP.GetResponse();
                    StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("GB2312"));

                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        result.Append(line);
                        result.Append("\n");
                        line = reader.ReadLine();
                    }
                    result.Remove(result.ToString().LastIndexOf('\n'), 1);
                    reader.Close();
                    response.Close();
                    return result.ToString().Split('\n');
                }
                catch 
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Removes every space and returns the last two dot-separated parts: " my file.tar.gz"
        /// gives "myfile.tar.gz" and then "tar.gz", while "a.txt" stays "a.txt". With no dot the
        /// split has one part, the index Length - 2 is -1, and the array access throws.
        /// </summary>
        private string QCKG(string str)
        {
            string strqc = "";//不包括字符串中所有的空格
            foreach (char c in str)
            {
                // Only the ASCII space (byte 32) is removed; a character outside ASCII encodes to
                // '?' and is kept.
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(c.ToString());
                int n = bytes[0];
                if (n != 32)
                {
                    strqc += c;
                }
            }
            return strqc.Split('.')[strqc.Split('.').Length - 2] + "." + strqc.Split('.')[strqc.Split('.').Length - 1];
        }

        /// <summary>
        /// Resumable upload of info.LocalFile to the URL in info.RemoteFile. It creates the remote
        /// directory chain, asks how many bytes of the file the server already has and, if that is
        /// fewer than the local length, appends the rest from that offset. It returns false without
        /// sending when the local file is missing or the remote size is at least the local size. It
        /// returns true when the loop ends, whether at end of file or because StatusId left the
        /// executing value.
        /// </summary>
        public bool Upload(string ftpServerIP, string ftpUserID, string ftpPassword, ref TaskInfo info, string port = "")
        {
            if (!File.Exists(info.LocalFile))
                return false;
            bool success = true;
          
            FileInfo fileInf = new FileInfo(info.LocalFile);
            long totalSize = fileInf.Length;
            string path = string.Empty;
            int i = info.RemoteFile.IndexOf("ftp://");
            path = info.RemoteFile.Substring(i + "ftp://".Length);

            int index = path.IndexOf("/");
            if (index != -1)
            {
                path = path.Substring(index+1);
            }
            index = path.LastIndexOf("/");
            if (index != -1)
            {
                path = path.Substring(0,index);
            }

            // The port argument selects the chain-building MakeDir overload, which tries a and
            // then a/b; a level that cannot be created, for example one that already exists, is
            // logged and skipped.
            this.MakeDir(path, ftpServerIP, ftpUserID, ftpPassword, port);

            // Queries the size of the name after the last '/' inside that directory; an absent or
            // unreachable remote file yields 0, so the upload starts at byte 0.
            long remoteSize = GetFileSize(info.RemoteFile.Substring(info.RemoteFile.LastIndexOf("/") + 1), 
                ftpServerIP, ftpUserID, ftpPassword, path,port);
            // Example: a 10,000-byte local file with 4,096 bytes on the server continues from
            // offset 4,096; 10,000 or more bytes on the server returns false here.
            if (remoteSize >= totalSize)
                return false;
            // UDCount moves to the server's count, so progress restarts from what is actually
            // stored.
            if (System.Convert.ToUInt64(remoteSize) != info.UDCount)
            {
                info.UDCount = System.Convert.ToUInt64(remoteSize);
            }           
            FtpWebRequest request = (FtpWebRequest)FtpWebRequest.Create(new Uri(info.RemoteFile));
            request.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
            request.KeepAlive = false;
            // APPE adds to the end of the remote file, which matches the local seek to remoteSize
            // below; ContentLength is still set to the full local length.
            request.Method = WebRequestMethods.Ftp.AppendFile;//APPE
            request.UseBinary = true;
            request.ContentLength = fileInf.Length;
            int buffLength = 2048;
            byte[] buff = new byte[buffLength];
            FileStream fs = null;
            Stream strm = null;
            try
            {
                fs = fileInf.OpenRead();
                strm = request.GetRequestStream();
                // Skips the bytes the server already holds, so the first block read starts at the
                // resume point.
                fs.Seek(remoteSize, SeekOrigin.Begin);
                int contentLen = fs.Read(buff, 0, buffLength);
                // A StatusId change made elsewhere ends the loop after the current block. The
                // streams are then closed in finally and true is returned, so the next run resumes
                // from the remote size.
                while (contentLen != 0 && info.StatusId == HelperConfig.ExecutingStatusId)
                {
                    strm.Write(buff, 0, contentLen);
                    info.UDCount += System.Convert.ToUInt64(contentLen);
                    contentLen = fs.Read(buff, 0, buffLength);
                }             
            }
            catch
            {
                success = false;
            }
            finally
            {
                if (strm != null)
                    strm.Close();

                if (fs != null)
                    fs.Close();
            }
            return success;
        }


        /// <summary>
        /// Same resumable append as the TaskInfo overload, working on panel.UcTaskInfo. It adds
        /// progress callbacks, sets the finished status, and puts a user-facing message in errMsg
        /// for each kind of failure.
        /// </summary>
        public bool Upload(string ftpServerIP, string ftpUserID, string ftpPassword, ref UcTaskPanel panel, ref string errMsg, string port = "")
        {
            if (!File.Exists(panel.UcTaskInfo.LocalFile))
            {
                errMsg = "文件不存在,请确认未被删除或移动";
                return false;
            }
            bool success = true;
            FileInfo fileInf = new FileInfo(panel.UcTaskInfo.LocalFile);
            long totalSize = fileInf.Length;
            string path = string.Empty;
            int i = panel.UcTaskInfo.RemoteFile.IndexOf("ftp://");
            path = panel.UcTaskInfo.RemoteFile.Substring(i + "ftp://".Length);
          
            int index = path.IndexOf("/");
            if (index != -1)
            {
                path = path.Substring(index + 1);
            }
            index = path.LastIndexOf("/");
            if (index != -1)
            {
                path = path.Substring(0, index);
            }

            this.MakeDir(path, ftpServerIP, ftpUserID, ftpPassword, port);

            long remoteSize = GetFileSize(panel.UcTaskInfo.RemoteFile.Substring(panel.UcTaskInfo.RemoteFile.LastIndexOf("/") + 1),
                ftpServerIP, ftpUserID, ftpPassword, path,port);
            if (remoteSize >= totalSize)
                return false;
            if (System.Convert.ToUInt64(remoteSize) != panel.UcTaskInfo.UDCount)
            {
                panel.UcTaskInfo.UDCount = System.Convert.ToUInt64(remoteSize);
            }       
            FtpWebRequest request = (FtpWebRequest)FtpWebRequest.Create(new Uri(panel.UcTaskInfo.RemoteFile));
            request.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
            request.KeepAlive = false;
            request.Method = WebRequestMethods.Ftp.AppendFile;//APPE
            request.UseBinary = true;
            request.ContentLength = fileInf.Length;
            int buffLength = 2048;
            byte[] buff = new byte[buffLength];
            FileStream fs = null;
            Stream strm = null;
            try
            {
                // A FileStream opened with only FileAccess.Read uses FileShare.Read, so a file
                // another process holds open for writing fails here with an IOException that goes
                // to the general catch below.
                fs = new FileStream(panel.UcTaskInfo.LocalFile, FileMode.Open, FileAccess.Read);
                strm = request.GetRequestStream();
                fs.Seek(remoteSize, SeekOrigin.Begin);
                int contentLen = fs.Read(buff, 0, buffLength);
                // Bytes sent since the last progress callback.
                long udcount = 0;
                while (contentLen != 0 && panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId)
                {
                    strm.Write(buff, 0, contentLen);
                    udcount += contentLen;
                    // udcount / 1024 / 1024 / 3 > 0 is true once udcount reaches 3,145,728 bytes.
                    // With 2048-byte blocks that happens on the 1,536th block, and the %= leaves
                    // the remainder, here 0, for the next interval. The callback runs before
                    // UDCount is raised by this block, so the reported count trails by one block.
                    if (UpdateTaskInfo != null && udcount / 1024 / 1024 / 3 > 0)
                    {
                        udcount %= 3 * 1024 * 1024;
                        UpdateTaskInfo(panel.UcTaskInfo);
                    }
                    panel.UcTaskInfo.UDCount += System.Convert.ToUInt64(contentLen);
                    contentLen = fs.Read(buff, 0, buffLength);
                }

                // The task is marked finished only when the byte count equals UDTotal exactly; a
                // stop by status change, or a UDTotal that differs from the bytes counted, leaves
                // StatusId unchanged.
                if (panel.UcTaskInfo.UDCount == panel.UcTaskInfo.UDTotal)
                {
                    panel.UcTaskInfo.StatusId = HelperConfig.FinishedStatusId;
                }

            }
            catch (WebException ex)
            {
                // WebException covers request and transfer errors from the FTP classes; it is
                // logged and reported as a network problem.
                InfoLog.write("上传文件: " + ex.Message, true);
                errMsg = "网络异常,请稍后重试";
                success = false;
            }
            catch (Exception ex)
            {
                // Other exceptions are classified by their message text. A message naming the
                // local file is a file problem, and if it also contains the in-use wording it is
                // reported as the file being locked; anything else is reported as a network
                // problem.
                if (ex.Message.IndexOf(panel.UcTaskInfo.LocalFile) != -1)
                {
                    if (ex.Message.IndexOf("占用") != -1)
                    {
                        errMsg = "文件被占用，请关闭后重试";
                    }
                    else
                    {
                        errMsg = "文件读写异常，请稍后重试";
                    }
                }
                else
                {
                    errMsg = "网络异常，请稍后重试";
                }
                success = false;
            }
            finally
            {
                if (strm != null)
                    strm.Close();

                if (fs != null)
                    fs.Close();
            }
            return success;
        }

        /// <summary>
        /// Entry point for a TaskInfo upload. It decrypts UserInfoCrypted with a fixed key,
        /// deserializes the result into UploadInfo, and passes its host, user, password and port to
        /// the resumable upload. Null info or empty encrypted data return false at once.
        /// Decryption, deserialization or empty-host failures are logged and give false, with
        /// errMsg set only by the deserializer.
        /// </summary>
        public bool Upload(TaskInfo info, ref string errMsg)
        {
            if (info == null)
                return false;
            bool flag = false;
            if (string.IsNullOrEmpty(info.UserInfoCrypted))
                return flag;
            try
            {
                string infostr = AESEncode.Decrypt(info.UserInfoCrypted, "YOUR-16-CHAR-KEY");
                UploadInfo uploadInfo = null;
                Object uploadObj = null;
                int ret = SerializeUtils.Deserialize(infostr, typeof(UploadInfo), ref uploadObj, ref errMsg);
                // Deserialize reports failure by a non-zero result; the thrown message carries
                // errMsg into the log.
                if (ret != 0)
                    throw new Exception("序列化信息出错: " + errMsg);
                // The as cast gives null for an object of another type, and the next line then
                // throws into the catch.
                uploadInfo = uploadObj as UploadInfo;
                if (string.IsNullOrEmpty(uploadInfo.Upload_ip))
                {
                    throw new Exception("ftp信息为空");
                }
                // Returns the result of the transfer, so an upload that failed or was skipped
                // because the remote file was already complete gives false.
                flag = Upload(uploadInfo.Upload_ip, uploadInfo.Upload_username, uploadInfo.Upload_pass, ref info,uploadInfo.Upload_port);
            }
            catch (Exception exp)
            {
                InfoLog.write("局域上传异常： " + exp.Message,true);
            }
            return flag;
        }

        /// <summary>
        /// Panel version of the entry point: the same decrypt and deserialize steps, then the panel
        /// upload, which fills errMsg for transfer failures. Decrypt and parse failures are only
        /// logged, so errMsg holds whatever the deserializer left in it.
        /// </summary>
        public bool Upload(UcTaskPanel panel, ref string errMsg)
        {
            if (panel == null)
                return false;
            bool flag = false;
            if (string.IsNullOrEmpty(panel.UcTaskInfo.UserInfoCrypted))
                return flag;
            try
            {
                string infostr = AESEncode.Decrypt(panel.UcTaskInfo.UserInfoCrypted, "YOUR-16-CHAR-KEY");
                UploadInfo uploadInfo = null;
                Object uploadObj = null;
                int ret = SerializeUtils.Deserialize(infostr, typeof(UploadInfo), ref uploadObj, ref errMsg);
                if (ret != 0)
                    throw new Exception("序列化信息出错: " + errMsg);
                uploadInfo = uploadObj as UploadInfo;
                if (string.IsNullOrEmpty(uploadInfo.Upload_ip))
                {
                    throw new Exception("ftp信息为空");
                }

                if (Upload(uploadInfo.Upload_ip, uploadInfo.Upload_username, uploadInfo.Upload_pass, ref panel, ref errMsg, uploadInfo.Upload_port))
                {
                    flag = true;
                }
            }
            catch (Exception exp)
            {
                InfoLog.write("局域上传异常： " + exp.Message, true);
            }
            return flag;
        }


        public void Connect(String path, string ftpUserID, string ftpPassword)
        {
            reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(path));
            reqFTP.UseBinary = true;
            reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="fileName"></param>
        public void DeleteFileName(string fileName, string ftpServerIP, string ftpUserID, string ftpPassword, string path)
        {
            try
            {
                string uri;
                FtpWebResponse response = null;
                if (path.Length == 0)
                {
                    uri = "ftp://" + ftpServerIP + "/" + fileName;
                }
                else
                {
                    uri = "ftp://" + ftpServerIP + "/" + path + fileName;
                }
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(uri));
                reqFTP.UseBinary = true;
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                // With KeepAlive false, the control connection is closed after this one command.
                reqFTP.KeepAlive = false;
                reqFTP.Method = WebRequestMethods.Ftp.DeleteFile;
                response = (FtpWebResponse)reqFTP.GetResponse();
                response.Close();
            }
            catch (Exception ex)
            {
                InfoLog.write("DeleteFileName发生异常: " + ex.Message, true);
            }
        }


        /// <summary>
        /// 从ftp服务器上下载文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="fileName">文件名</param>
        /// <returns>下载成功则返回true，下载失败则返回false</returns>
        public bool Download(string filePath, string fileName, string ftpServerIP, string ftpUserID, string ftpPassword, string path)
        {
            bool flag = true;
            string uri;
            if (path.Length == 0)
                uri = "ftp://" + ftpServerIP + "/" + fileName;
            else
                uri = "ftp://" + ftpServerIP + "/" + path + fileName;
            FileStream outputStream = null;
            FtpWebResponse response = null;
            try
            {
                // Always overwrites the local file and offers no resume. On a failure the output
                // file and the response are closed in the catch.
                outputStream = new FileStream(filePath + "\\" + fileName, FileMode.Create);
                FtpWebRequest reqFtp = (FtpWebRequest)FtpWebRequest.Create(new Uri(uri));
                reqFtp.Method = WebRequestMethods.Ftp.DownloadFile;
                reqFtp.UseBinary = true;
                reqFtp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                response = (FtpWebResponse)reqFtp.GetResponse();
                Stream ftpStream = response.GetResponseStream();
                int bufferSize = 2048;
                int readCount;
                byte[] buffer = new byte[bufferSize];
                readCount = ftpStream.Read(buffer, 0, bufferSize);
                while (readCount > 0)
                {
                    outputStream.Write(buffer, 0, readCount);
                    readCount = ftpStream.Read(buffer, 0, bufferSize);
                }
                ftpStream.Close();
                outputStream.Close();
                response.Close();
            }
            catch
            {
                flag = false;
                if (outputStream != null)
                    outputStream.Close();
                if (response != null)
                    response.Close();
            }
            return flag;
        }


        /// <summary>
        /// 下载文件（支持断点续传）
        /// </summary>
        /// <param name="fileFtpUrl">ftp服务器文件地址</param>
        /// <param name="filePath">本地文件存放路径</param>
        /// <param name="fileName">下载到客户端文件名称</param>
        /// <param name="ftpUserID">ftpUserID</param>
        /// <param name="ftpPassword">ftpPassword</param>
        /// <returns></returns>
        public bool Download(string fileFtpUrl, string filePath, string fileName, string ftpUserID, string ftpPassword)
        {
            // Resumable download. When the local file exists, its current length becomes
            // ContentOffset, so the server starts sending from that byte, and the new bytes are
            // appended. Example: a 5,000-byte partial file requests data from offset 5,000 on.
            // With no local file the download starts at 0, and any failure returns false.
            bool success = true;
            FtpWebRequest reqFtp = null;
            FileStream outputStream = null;
            long lStartPos = -1;
            try
            {
                if (File.Exists(filePath.EndsWith("\\") ? filePath + fileName : filePath + "\\" + fileName))
                {
                    // FileMode.Append already opens at the end; after the seek, Position equals
                    // the file length, which is the number of bytes already downloaded.
                    outputStream = new FileStream(filePath + "\\" + fileName, FileMode.Append);
                    outputStream.Seek(0, SeekOrigin.End); //指定文件指针
                    lStartPos = outputStream.Position;
                }
                else
                {
                    outputStream = new FileStream(filePath + "\\" + fileName, FileMode.Create);
                }
                reqFtp = (FtpWebRequest)FtpWebRequest.Create(new Uri(fileFtpUrl));
                reqFtp.Method = WebRequestMethods.Ftp.DownloadFile;
                // -1 marks a newly created file, so no offset is sent and the whole file is
                // requested.
                if (lStartPos != -1)
                {
                    reqFtp.ContentOffset = lStartPos;
                }
                reqFtp.UseBinary = true;
                reqFtp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);

                FtpWebResponse response = (FtpWebResponse)reqFtp.GetResponse();
                Stream ftpStream = response.GetResponseStream();
                int bufferSize = 2048;
                int readCount;
                byte[] buffer = new byte[bufferSize];
                while ((readCount = ftpStream.Read(buffer, 0, bufferSize)) > 0)
                {
                    outputStream.Write(buffer, 0, readCount);
                }
                ftpStream.Close();
                response.Close();
            }
            catch
            {
                success = false;
            }
            finally
            {
                if (outputStream != null)
                {
                    outputStream.Close();
                    outputStream = null;
                }
            }
            return success;
        }


        /// <summary>
        /// 下载文件（支持断点续传）
        /// </summary>
        /// <param name="fileFtpUrl">ftp服务器文件地址</param>
        /// <param name="filePath">本地文件存放路径</param>
        /// <param name="fileName">下载到客户端文件名称</param>
        /// <param name="ftpUserID">ftpUserID</param>
        /// <param name="ftpPassword">ftpPassword</param>
        /// <returns></returns>
        public bool Download(string fileFtpUrl, string filePath, string fileName, string ftpUserID, string ftpPassword, 
            ref TaskInfo info)
        {
            bool success = true;
            FtpWebRequest reqFtp = null;
            FileStream outputStream = null;
            long lStartPos = -1;
            try
            {
                // Same resume rule as the overload above: an existing local file is extended from
                // its current length, and a missing one is created and filled from byte 0.
                if (File.Exists(filePath.EndsWith("\\") ? filePath + fileName : filePath + "\\" + fileName))
                {
                    outputStream = new FileStream(filePath + "\\" + fileName, FileMode.Append);
                    outputStream.Seek(0, SeekOrigin.End); //指定文件指针
                    lStartPos = outputStream.Position;
                }
                else
                {
                    outputStream = new FileStream(filePath + "\\" + fileName, FileMode.Create);
                }
                reqFtp = (FtpWebRequest)FtpWebRequest.Create(new Uri(fileFtpUrl));
                reqFtp.Method = WebRequestMethods.Ftp.DownloadFile;
                if (lStartPos != -1)
                {
                    reqFtp.ContentOffset = lStartPos;
                }
                reqFtp.UseBinary = true;
                reqFtp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);

                FtpWebResponse response = (FtpWebResponse)reqFtp.GetResponse();
                Stream ftpStream = response.GetResponseStream();
                int bufferSize = 2048;
                int readCount;
                byte[] buffer = new byte[bufferSize];
                while ((readCount = ftpStream.Read(buffer, 0, bufferSize)) > 0)
                {
                    outputStream.Write(buffer, 0, readCount);
                }
                ftpStream.Close();
                response.Close();
            }
            catch
            {
                success = false;
            }
            finally
            {
                if (outputStream != null)
                {
                    outputStream.Close();
                    outputStream = null;
                }
            }
            return success;
        }


        /// <summary>
        /// 下载文件（支持断点续传）
        /// </summary>
        /// <param name="fileFtpUrl">ftp服务器文件地址</param>
        /// <param name="filePath">将本地文件生成指定路径和名称</param>
        /// <param name="ftpUserID">ftpUserID</param>
        /// <param name="ftpPassword">ftpPassword</param>
        /// <returns></returns>
        public bool Download(string fileFtpUrl, string filePath, string ftpUserID, string ftpPassword,
            ref TaskInfo info)
        {
            // Resumable download into the full path filePath that also tracks progress in info. An
            // existing file's length becomes both ContentOffset and UDCount, UDTotal is filled
            // from the response length when it is still 0, and each block adds to UDCount. The
            // loop stops after the current block when StatusId leaves the executing value, and
            // true is still returned in that case.
            bool success = true;
            FtpWebRequest reqFtp = null;
            FileStream outputStream = null;
            long lStartPos = -1;
            try
            {
                if (File.Exists(filePath))
                {
                    outputStream = new FileStream(filePath, FileMode.Append);
                    outputStream.Seek(0, SeekOrigin.End); //指定文件指针
                    lStartPos = outputStream.Position;
                }
                else
                {
                    outputStream = new FileStream(filePath, FileMode.Create);
                }
                reqFtp = (FtpWebRequest)FtpWebRequest.Create(new Uri(fileFtpUrl));
                reqFtp.Method = WebRequestMethods.Ftp.DownloadFile;
                if (lStartPos != -1)
                {
                    reqFtp.ContentOffset = lStartPos;
                    // UDCount starts at the bytes already on disk, e.g. 5,000, so progress
                    // continues from there instead of from 0.
                    info.UDCount = System.Convert.ToUInt64(lStartPos);
                }
                reqFtp.UseBinary = true;
                reqFtp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);

                FtpWebResponse response = (FtpWebResponse)reqFtp.GetResponse();
                Stream ftpStream = response.GetResponseStream();
                long cl = response.ContentLength;
                // UDTotal is filled only while it is unset; a total the task already holds is
                // kept.
                if (info.UDTotal == 0)
                {
                    info.UDTotal = System.Convert.ToUInt64(cl);
                }
                int bufferSize = 2048;
                int readCount;
                byte[] buffer = new byte[bufferSize];
                while ((readCount = ftpStream.Read(buffer, 0, bufferSize)) >0 && info.StatusId == HelperConfig.ExecutingStatusId)
                {
                    outputStream.Write(buffer, 0, readCount);
                    info.UDCount += System.Convert.ToUInt64(readCount);
                }
                ftpStream.Close();
                response.Close();
            }
            catch
            {
                success = false;
            }
            finally
            {
                if (outputStream != null)
                {
                    outputStream.Close();
                    outputStream = null;
                }
            }
            return success;
        }


        /// <summary>
        /// 下载文件（支持断点续传）
        /// </summary>
        /// <param name="ftpUserID">ftpUserID</param>
        /// <param name="ftpPassword">ftpPassword</param>
        /// <returns></returns>
        public bool Download(string ftpUserID, string ftpPassword,ref UcTaskPanel panel, ref string errMsg)
        {
            if (panel == null)
            {
                return false;
            }
            bool success = true;
            FtpWebRequest reqFtp = null;
            FileStream outputStream = null;
            FtpWebResponse response = null;
            long lStartPos = -1;
            try
            {
                if (File.Exists(panel.UcTaskInfo.RemoteFile))
                {
                    outputStream = new FileStream(panel.UcTaskInfo.RemoteFile, FileMode.Append);
                    outputStream.Seek(0, SeekOrigin.End); //指定文件指针
                    lStartPos = outputStream.Position;
                }
                else
                {
                    outputStream = new FileStream(panel.UcTaskInfo.RemoteFile, FileMode.Create);
                }
                reqFtp = (FtpWebRequest)FtpWebRequest.Create(new Uri(panel.UcTaskInfo.LocalFile));
                reqFtp.Method = WebRequestMethods.Ftp.DownloadFile;
                if (panel.UcTaskInfo.UDTotal == 0)
                {
                    // GetFileSize goes through Connect and the shared reqFTP, not through reqFtp,
                    // the local request built just above. A failed query gives 0, so UDTotal stays
                    // 0 and the finished check below passes only if UDCount is 0 as well.
                    panel.UcTaskInfo.UDTotal = System.Convert.ToUInt64(GetFileSize(panel.UcTaskInfo.LocalFile, ftpUserID, ftpPassword));
                }
                if (lStartPos != -1)
                {
                    reqFtp.ContentOffset = lStartPos;
                    // UDCount is set to the existing file length, so progress and the finished
                    // check include the bytes already on disk.
                    panel.UcTaskInfo.UDCount = System.Convert.ToUInt64(lStartPos);
                   
                }
                reqFtp.UseBinary = true;
                reqFtp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);

                response = (FtpWebResponse)reqFtp.GetResponse();
                Stream ftpStream = response.GetResponseStream();
                int bufferSize = 2048;
                int readCount;
                byte[] buffer = new byte[bufferSize];
                long udcount = 0;
                while ((readCount = ftpStream.Read(buffer, 0, bufferSize)) > 0 && panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId)
                {
                    outputStream.Write(buffer, 0, readCount);
                    udcount += readCount;
                    // Same 3 MiB callback rule as the panel upload: the 1,536th 2048-byte block
                    // triggers it, and udcount drops back to the remainder.
                    if (UpdateTaskInfo != null && udcount / 1024 / 1024 / 3 > 0)
                    {
                        udcount %= 3 * 1024 * 1024;
                        UpdateTaskInfo(panel.UcTaskInfo);
                    }
                    panel.UcTaskInfo.UDCount += System.Convert.ToUInt64(readCount);
                }

                if (panel.UcTaskInfo.UDCount == panel.UcTaskInfo.UDTotal)
                {
                    panel.UcTaskInfo.StatusId = HelperConfig.FinishedStatusId;
                }
                ftpStream.Close();
                response.Close();
            }
            catch (WebException ex)
            {
                InfoLog.write(ex.Message, true);
                errMsg = "网络异常,请稍后重试";
                success = false;
            }
            catch (Exception)
            {
                // Any non-network failure, such as a local file that cannot be opened or written,
                // is reported as a file error.
                errMsg = "文件读写异常,请稍后重试";
                success = false;
            }
            finally
            {
                if (outputStream != null)
                {
                    outputStream.Close();
                    outputStream = null;
                }

                // Closing the response in finally releases it on the failure paths too, where the
                // Close inside the try was never reached.
                if (response != null)
                {
                    response.Close();
                }
            }
            return success;
        }

        /// <summary>
        /// TaskInfo download entry: the same decrypt and deserialize steps as Upload(TaskInfo),
        /// then the resumable download that records progress in info. Failures in those steps are
        /// logged under the same log text as the uploads and give false.
        /// </summary>
        public bool Download(TaskInfo info, ref string errMsg)
        {
            if (info == null)
                return false;
            bool flag = false;
            if (string.IsNullOrEmpty(info.UserInfoCrypted))
                return flag;
            try
            {
                string infostr = AESEncode.Decrypt(info.UserInfoCrypted, "YOUR-16-CHAR-KEY");
                UploadInfo uploadInfo = null;
                Object uploadObj = null;
                int ret = SerializeUtils.Deserialize(infostr, typeof(UploadInfo), ref uploadObj, ref errMsg);
                if (ret != 0)
                    throw new Exception("序列化信息出错: " + errMsg);
                uploadInfo = uploadObj as UploadInfo;
                if (string.IsNullOrEmpty(uploadInfo.Upload_ip))
                {
                    throw new Exception("ftp信息为空");
                }
                // The first two arguments are TaskInfo.LocalFile as the FTP URL and RemoteFile as
                // the local path, in the order of the overload that takes the parameters
                // fileFtpUrl and filePath. The server address in uploadInfo is not used, because
                // the URL already contains it. flag is the result of the transfer.
                flag = Download(info.LocalFile, info.RemoteFile, uploadInfo.Upload_username, uploadInfo.Upload_pass, ref info);
            }
            catch (Exception exp)
            {
                InfoLog.write("局域上传异常： " + exp.Message,true);
            }
            return flag;
        }


        /// <summary>
        /// Panel download entry. Unlike the other entry points, its failures also set errMsg: a
        /// deserialization failure becomes a short fixed message, and any other exception passes
        /// its own message, such as the empty-host one.
        /// </summary>
        public bool Download(UcTaskPanel panel, ref string errMsg)
        {
            if (panel == null)
                return false;
            bool flag = false;
            if (string.IsNullOrEmpty(panel.UcTaskInfo.UserInfoCrypted))
                return flag;
            try
            {
                string infostr = AESEncode.Decrypt(panel.UcTaskInfo.UserInfoCrypted, "YOUR-16-CHAR-KEY");
                UploadInfo uploadInfo = null;
                Object uploadObj = null;
                int ret = SerializeUtils.Deserialize(infostr, typeof(UploadInfo), ref uploadObj, ref errMsg);
                if (ret != 0)
                    throw new Exception("序列化信息出错: " + errMsg);
                uploadInfo = uploadObj as UploadInfo;
                if (string.IsNullOrEmpty(uploadInfo.Upload_ip))
                {
                    throw new Exception("ftp信息为空");
                }

                if (Download(uploadInfo.Upload_username, uploadInfo.Upload_pass, ref panel, ref errMsg))
                {
                    flag = true;
                }

            }
            catch (Exception exp)
            {
                // The exception thrown above starts with the serialization prefix, so matching
                // that prefix keeps the deserializer's detail out of errMsg.
                if (exp.Message.IndexOf("序列化信息出错") != -1)
                {
                    errMsg = "序列化信息出错";
                }
                else
                {
                    errMsg = exp.Message;
                }
                 InfoLog.write("局域上传异常： " + exp.Message, true);
            }
            return flag;
        }


        /// <summary>
        /// 建立目录
        /// </summary>
        /// <param name="dirName"></param>
        public void MakeDir(string dirName, string ftpServerIP, string ftpUserID, string ftpPassword)
        {
            try
            {
                string uri = "ftp://" + ftpServerIP + "/" + dirName;
                Connect(uri, ftpUserID, ftpPassword);//连接 
                reqFTP.Method = WebRequestMethods.Ftp.MakeDirectory;
                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                response.Close();
            }
            catch
            {

            }
        }

        public void MakeDir(string dirName, string ftpServerIP, string ftpUserID, string ftpPassword,string port = "")
        {
            try
            {
                string uri = string.Empty;
                if (string.IsNullOrEmpty(port))
                {
                    uri = "ftp://" + ftpServerIP + "/" ;
                }
                else
                {
                    uri = "ftp://" + ftpServerIP + ":"+ port +"/";
                }
                if (dirName.StartsWith("/"))
                {
                    dirName = dirName.Substring(1);
                }
                if (dirName.EndsWith("/"))
                {
                    dirName = dirName.Substring(0,dirName.Length - 1);
                }
                string[] paths = dirName.Split('/');
                FtpWebResponse response = null;
                foreach (string path in paths)
                {
                    // The base URL ends in '/', so the first segment is appended directly and each
                    // later one gets a separator.
                    if (uri.EndsWith("/"))
                    {
                        uri += path;
                    }
                    else
                    {
                        uri = uri +"/"+ path;
                    }
                    try
                    {
                        Connect(uri, ftpUserID, ftpPassword);//连接  
                        reqFTP.Method = WebRequestMethods.Ftp.MakeDirectory;
                        response = (FtpWebResponse)reqFTP.GetResponse();
                    }
                    catch (Exception ex)
                    {
                        InfoLog.write("reqFTP.GetResponse发生异常: " + ex.Message, true);
                    }
                    finally
                    {
                        if (response != null)
                            response.Close();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 删除目录
        /// </summary>
        /// <param name="dirName"></param>

        public void delDir(string dirName, string ftpServerIP, string ftpUserID, string ftpPassword)
        {
            try
            {
                string uri = "ftp://" + ftpServerIP + "/" + dirName;
                Connect(uri, ftpUserID, ftpPassword);//连接 
                reqFTP.Method = WebRequestMethods.Ftp.RemoveDirectory;
                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                response.Close();
            }
            catch(Exception ex)
            {
                InfoLog.write("reqFTP.delDir发生异常: " + ex.Message, true);
            }
        }
        public string[] GetFTPList(string ftpServerIP, string ftpUserID, string ftpPassword, string path)
        {
            if (path == null)
                path = "";
            StringBuilder result = new StringBuilder();
            FtpWebRequest reqFTP;
            try
            {
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + "/" + path.Remove(path.LastIndexOf("/"))));
                reqFTP.UseBinary = true;
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                reqFTP.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                WebResponse response = reqFTP.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("GB2312"));

                string line = reader.ReadLine();
                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = reader.ReadLine();
                }
                result.Remove(result.ToString().LastIndexOf('\n'), 1);
                reader.Close();
                response.Close();
                return result.ToString().Split('\n');
            }
            catch (Exception ex)
            {
                return null;
            }
        }


    }
}
