/*
 * Describes one transfer task for data-contract serialization: local and remote paths, direction,
 * the OSS-or-SFTP choice, authorization and info URLs, cookie and request parameters, file filters
 * and several further string fields. The private fields carry DataMember, so their names are the
 * serialized keys and the nested CookieInfoEx and ParamJson objects travel with them; public
 * properties only pass values through. Several properties are named differently from their fields,
 * which matters when matching incoming data to code.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;


namespace ElneTor.Entities
{
    [DataContract]
    public class TaskStringEx
    {
        //文件过滤器类型
        [DataMember]
        private List<Filter> filter;
        //绝对的本地文件路径和视屏文件路径
        [DataMember]
        private string localFile;
        //绝对的远端文件路径和视屏文件路径
        [DataMember]
        private string remoteFile;
        //是否来自OSS云平台true 云 false sftp
        [DataMember]
        private bool ossCloudOrSftp;
        //true上传，false下载
        [DataMember]
        private bool uploadOrDownload;
        //OSS上传资源的授权信息
        [DataMember]
        private string confirmUploadInfo; 
        //Cookie信息包括userId, userName,和token
        [DataMember]
        private CookieInfoEx cookieJson;
        //请求中传递的参数
        [DataMember]
        private ParamJson paramJson;
        //sftp资源信息Url
        [DataMember]
        private string sftpInfoUrl;
        //OSS资源信息Url
        [DataMember]
        private string ossInfoUrl;
        //OSS服务器地址和Bucket信息
        [DataMember]
        private string ossServer;
        //任务ID
        [DataMember]
        private string taskId;
        //文件名称
        [DataMember]
        private string file_name;

        /// <summary>
        /// The fields from here on carry no descriptions; their keys are upload, type, url,
        /// upload_type, obj_id_int, xpath and secTranster, exposed as Upload, Type, Url,
        /// UploadType, ObjIdInt, BasePath and SecTranser.
        /// </summary>
        [DataMember]
        private string upload;

        [DataMember]
        private string type;

        [DataMember]
        private string url;

        [DataMember]
        private string upload_type;

        [DataMember]
        private string obj_id_int;

        [DataMember]
        private string xpath;

        [DataMember]
        private string secTranster;

        /// <summary>
        /// Filters is null after deserialization when the filter key is missing; nothing here
        /// creates an empty list.
        /// </summary>
        public List<Filter> Filters
        {
            get { return filter; }
            set { filter = value; }
        }

        public string LocalFile
        {
            get { return localFile; }
            set { localFile = value; }
        }

        public string RemoteFile
        {
            get { return remoteFile; }
            set { remoteFile = value; }
        }

        /// <summary>
        /// Both bools default to false when their keys are absent, which by the field comments
        /// reads as SFTP and download.
        /// </summary>
        public bool OssCloudOrSftp
        {
            get { return ossCloudOrSftp; }
            set { ossCloudOrSftp = value; }
        }

        public bool UploadOrDownload
        {
            get { return uploadOrDownload; }
            set { uploadOrDownload = value; }
        }

        public string ConfirmUploadInfo
        {
            get { return confirmUploadInfo; }
            set { confirmUploadInfo = value; }
        }

        /// <summary>
        /// Cookie and ParamJsonEx expose the keys cookieJson and paramJson; their contents follow
        /// the CookieInfoEx and ParamJson contracts.
        /// </summary>
        public CookieInfoEx Cookie
        {
            get { return cookieJson; }
            set { cookieJson = value; }
        }

        public ParamJson ParamJsonEx
        {
            get { return paramJson; }
            set { paramJson = value; }
        }

        public string Sftpinfourl
        {
            get { return sftpInfoUrl; }
            set { sftpInfoUrl = value; }
        }

        public string OssInfoUrl
        {
            get { return ossInfoUrl; }
            set { ossInfoUrl = value; }
        }

        public string OssServer
        {
            get { return ossServer; }
            set { ossServer = value; }
        }

        public string TaskId
        {
            get { return taskId; }
            set { taskId = value; }
        }

        public string FileName
        {
            get { return file_name; }
            set { file_name = value; }
        }

        public string Upload
        {
            get { return upload; }
            set { upload = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }
        public string UploadType
        {
            get { return upload_type; }
            set { upload_type = value; }
        }
        public string ObjIdInt
        {
            get { return obj_id_int; }
            set { obj_id_int = value; }
        }

        /// <summary>
        /// BasePath reads and writes the xpath key, so serialized data must use xpath, not
        /// BasePath.
        /// </summary>
        public string BasePath
        {
            get { return xpath; }
            set { xpath = value; }
        }

        /// <summary>
        /// SecTranser is backed by the secTranster key; the serializer matches that field name, so
        /// renaming the field changes the expected key while renaming the property does not.
        /// </summary>
        public string SecTranser
        {
            get { return secTranster; }
            set { secTranster = value; }
        }

    }//end of class
}
