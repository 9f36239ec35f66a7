/*
 * Defines two data-contract types: Signature, one entry with file name, signature text and
 * date-time, and SignatureReturn, which holds a count, a method, an info string and a list of
 * Signature entries. Serialized keys are the private field names, such as file_name,
 * signature_count and signature_list, while code reads the properties.
 */
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace ElneTor.Entities
{
    [DataContract]
    public class Signature
    {
        [DataMember]
        private string file_name;
        [DataMember]
        private string signature;
        [DataMember]
        private string date_time;

        public string FileName
        {
            get { return file_name; }
            set { file_name = value; }
        }

        public string SignatureDetail
        {
            get { return signature; }
            set { signature = value; }
        }

        public string Date_Time
        {
            get { return date_time; }
            set { date_time = value; }
        }
    }

    [DataContract]
    public class SignatureReturn
    {
        /// <summary>
        /// signature_count is deserialized on its own, separately from signature_list, so nothing
        /// here keeps it equal to the list's length.
        /// </summary>
        [DataMember]
        private int signature_count;
        [DataMember]
        private string method;
        /// <summary>
        /// signature_list is left null when its key is absent, since nothing in this class creates
        /// an empty list.
        /// </summary>
        [DataMember]
        private List<Signature> signature_list;
        [DataMember]
        private string info;

        public int SignatureCount
        {
            get { return signature_count; }
            set { signature_count = value; }
        }

        public string Method
        {
            get { return method; }
            set { method = value; }
        }

        public List<Signature> SignatureList
        {
            get { return signature_list; }
            set { signature_list = value; }
        }

        public string Info
        {
            get { return info; }
            set { info = value; }
        }
    }
}
