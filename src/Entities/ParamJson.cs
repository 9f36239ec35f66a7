using System.Runtime.Serialization;

namespace ElneTor.Entities
{
    /// <summary>
    /// 请求键值对
    /// </summary>
    [DataContract]
    public class ParamJson
    {
        /// <summary>
        /// 媒体类型
        /// </summary>
        [DataMember]
        private string media_type;
        /// <summary>
        /// 结构ID
        /// </summary>
        [DataMember]
        private string structure_ids;
        /// <summary>
        /// 方案
        /// </summary>
        [DataMember]
        private string scheme_id;
        /// <summary>
        /// 科目
        /// </summary>
        [DataMember]
        private string subject_id;
        /// <summary>
        /// 分享类型
        /// </summary>
        [DataMember]
        private string share_type;
        /// <summary>
        /// 分享ID
        /// </summary>
        [DataMember]
        private string share_ids;
        /// <summary>
        /// Checkbox键
        /// </summary>
        [DataMember]
        private string checkboxids;
        /// <summary>
        /// 资源类型
        /// </summary>
        [DataMember]
        private string res_type;
        /// <summary>
        /// 页面类型
        /// </summary>
        [DataMember]
        private string bk_type;
        /// <summary>
        /// 页面类型名称
        /// </summary>
        [DataMember]
        private string bk_type_name;
        /// <summary>
        /// 班级ID
        /// </summary>
        [DataMember]
        private string group_id;
        /// <summary>
        /// 人员ID
        /// </summary>
        [DataMember]
        private string person_id;
        /// <summary>
        /// 视频转码状态
        /// </summary>
        [DataMember]
        private string m3u8_status;
        /// <summary>
        /// 发布类型
        /// </summary>
        [DataMember]
        private string pub_type;
        /// <summary>
        /// 目标类型
        /// </summary>
        [DataMember]
        private string obj_type;
        /// <summary>
        /// 发布的目标
        /// </summary>
        [DataMember]
        private string pub_target;
        /// <summary>
        /// 结构ID
        /// </summary>
        [DataMember]
        private string structure_id;
        /// <summary>
        /// 父结构名称
        /// </summary>
        [DataMember]
        private string parent_structure_name;
        /// <summary>
        /// 文库ID
        /// </summary>
        [DataMember]
        private string wkds_id;
        /// <summary>
        ///  个人资源库
        /// </summary>
        [DataMember]
        private string paper_source;
        /// <summary>
        /// Serialized under the key "uploadto_type", as its field name stands.
        /// </summary>
        [DataMember]
        private string uploadto_type;
        /// <summary>
        /// 文件路径
        /// </summary>
        [DataMember]
        private string wk_url;

        /// <summary>
        /// 媒体类型
        /// </summary>
        public string MediaType
        {
            get { return media_type; }
            set { media_type = value; }
        }

        /// <summary>
        /// 结构ID
        /// </summary>
        public string StructureIds
        {
            get { return structure_ids; }
            set { structure_ids = value; }
        }

        /// <summary>
        /// 方案
        /// </summary>
        public string SchemeId
        {
            get { return scheme_id; }
            set { scheme_id = value; }
        }

        /// <summary>
        /// 科目
        /// </summary>
        public string subjectId
        {
            get { return subject_id; }
            set { subject_id = value; }
        }

        /// <summary>
        /// 分享类型
        /// </summary>
        public string ShareType
        {
            get { return share_type; }
            set { share_type = value; }
        }

        /// <summary>
        /// 分享ID
        /// </summary>
        public string ShareIds
        {
            get { return share_ids; }
            set { share_ids = value; }
        }

        /// <summary>
        /// Checkbox键
        /// </summary>
        public string CheckboxIds
        {
            get { return checkboxids; }
            set { checkboxids = value; }
        }

        /// <summary>
        /// 资源类型
        /// </summary>
        public string ResType
        {
            get { return res_type; }
            set { res_type = value; }
        }

        /// <summary>
        /// 页面类型
        /// </summary>
        public string BkType
        {
            get { return bk_type; }
            set { bk_type = value; }
        }

        /// <summary>
        /// 页面类型名字
        /// </summary>
        public string BkTypeName
        {
            get { return bk_type_name; }
            set { bk_type_name = value; }
        }

        /// <summary>
        /// 班级ID
        /// </summary>
        public string GroupId
        {
            get { return group_id; }
            set { group_id = value; }
        }

        /// <summary>
        /// 人员ID
        /// </summary>
        public string PersonId
        {
            get { return person_id; }
            set { person_id = value; }
        }

        /// <summary>
        /// 视频转码状态
        /// </summary>
        public string M3u8Status
        {
            get { return m3u8_status; }
            set { m3u8_status = value; }
        }

        /// <summary>
        /// 发布类型
        /// </summary>
        public string PubType
        {
            get { return pub_type; }
            set { pub_type = value; }
        }

        /// <summary>
        /// 目标类型
        /// </summary>
        public string ObjType
        {
            get { return obj_type; }
            set { obj_type = value; }
        }

        /// <summary>
        /// 发布的目标
        /// </summary>
        public string PubTarget
        {
            get { return pub_target; }
            set { pub_target = value; }
        }

        /// <summary>
        /// 结构ID
        /// </summary>
        public string StructureId
        {
            get { return structure_id; }
            set { structure_id = value; }
        }

        /// <summary>
        /// 父结构名称
        /// </summary>
        public string ParentStructureName
        {
            get { return parent_structure_name; }
            set { parent_structure_name = value; }
        }

        /// <summary>
        /// 文库ID
        /// </summary>
        public string WkdsId
        {
            get { return wkds_id; }
            set { wkds_id = value; }
        }

        /// <summary>
        /// 个人资源库
        /// </summary>
        public string PaperSource
        {
            get { return paper_source; }
            set { paper_source = value; }
        }

        /// <summary>
        /// Exposes uploadto_type without any conversion.
        /// </summary>
        public string UploadtoType
        {
            get { return uploadto_type; }
            set { uploadto_type = value; }
        }

        /// <summary>
        /// 文件访问路径
        /// </summary>
        public string WkUrl
        {
            get { return wk_url; }
            set { wk_url = value; }
        }
    }
}
