/*
 * Carries the ftp/sftp server address, port, user name and password for an upload, read and
 * written through DataContract serialization.
 */
using System.Runtime.Serialization;

namespace ElneTor.Entities
{
    /// <summary>
    /// 局域(ftp/sftp)服务器信息,由sftpInfoUrl返回的AES密文解出
    /// </summary>
    [DataContract]
    public class UploadInfo
    {
        /// <summary>
        /// Only the private fields carry DataMember, so the serialized names are upload_ip,
        /// upload_port, upload_username and upload_pass; the public properties are plain accessors
        /// over those fields and are not serialized themselves.
        /// </summary>
        [DataMember]
        private string upload_ip;
        /// <summary>
        /// The port is kept as text, so callers must parse it.
        /// </summary>
        [DataMember]
        private string upload_port;
        [DataMember]
        private string upload_username;
        [DataMember]
        private string upload_pass;

        public string Upload_ip
        {
            get { return upload_ip; }
            set { upload_ip = value; }
        }

        public string Upload_port
        {
            get { return upload_port; }
            set { upload_port = value; }
        }

        public string Upload_username
        {
            get { return upload_username; }
            set { upload_username = value; }
        }

        public string Upload_pass
        {
            get { return upload_pass; }
            set { upload_pass = value; }
        }
    }
}
