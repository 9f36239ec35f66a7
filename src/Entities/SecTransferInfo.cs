/*
 * Carries a data-contract response holding a success flag, a file ID and an info text, read
 * through Success, FileId and TransferInfo; the text's serialized key is info.
 */
using System.Runtime.Serialization;


namespace ElneTor.Entities
{
    [DataContract]
    class SecTransferInfo
    {
        [DataMember]
        private bool success;
        [DataMember]
        private string file_id;
        [DataMember]
        private string info;

        public bool Success
        {
            get { return success; }
            set { success = value; }
        }

        public string FileId
        {
            get { return file_id; }
            set { file_id = value; }
        }

        public string TransferInfo
        {
            get { return info; }
            set { info = value; }
        }
    }
}
