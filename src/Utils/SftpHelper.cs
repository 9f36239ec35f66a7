/*
 * Uploads a local file over SFTP and resumes from the length already on the server. The client is
 * created once, connects on the first Upload, and stays open until Close disposes it.
 */
using System;
using System.IO;
using Renci.SshNet;

namespace ElneTor.Utils
{
    /// <summary>
    /// sftp上传(SSH.NET): 远端已有的部分保留,从其后续传
    /// </summary>
    public class SftpHelper
    {
        private readonly SftpClient client;

        public SftpHelper(string host, int port, string userName, string password)
        {
            client = new SftpClient(host, port, userName, password);
        }

        /// <summary>
        /// 上传localFile到remoteFile(相对登录目录),goOn返回false时停止; 传完返回true
        /// </summary>
        public bool Upload(string localFile, string remoteFile, DeleUtils.DssftpUpdateProgress progress, Func<bool> goOn)
        {
            if (!client.IsConnected)
            {
                client.Connect();
            }
            string dir = string.Empty;
            string[] parts = remoteFile.Split('/');
            // Creates each missing parent folder in turn. For a/b/f.bin it checks a and then a/b,
            // and the last part is the file name.
            for (int i = 0; i < parts.Length - 1; i++)
            {
                dir += (i == 0 ? "" : "/") + parts[i];
                if (!client.Exists(dir))
                {
                    client.CreateDirectory(dir);
                }
            }

            using (FileStream local = new FileStream(localFile, FileMode.Open, FileAccess.Read))
            using (Stream remote = client.Open(remoteFile, FileMode.OpenOrCreate, FileAccess.Write))
            {
                long done = remote.Length;
                // A remote file longer than the local one cannot be a prefix of it, so it is
                // emptied and sent again from the start.
                if (done > local.Length)
                {
                    remote.SetLength(0);
                    done = 0;
                }
                remote.Seek(done, SeekOrigin.Begin);
                local.Seek(done, SeekOrigin.Begin);
                byte[] buffer = new byte[32 * 1024];
                int nRead = 0;
                // goOn is checked before each 32 KB read, so a stop request takes effect at most
                // one chunk late.
                while (goOn() && (nRead = local.Read(buffer, 0, buffer.Length)) > 0)
                {
                    remote.Write(buffer, 0, nRead);
                    done += nRead;
                    // The percentage covers the whole file, including the part sent earlier. With
                    // 60 of 100 bytes already remote, one read sends the last 40 and reports 100.
                    progress(local.Length == 0 ? 100 : done * 100.0 / local.Length);
                }
                // False means goOn stopped the loop early, and the partial remote file is left in
                // place for the next resume.
                return done == local.Length;
            }
        }

        public void Close()
        {
            client.Dispose();
        }
    }
}
