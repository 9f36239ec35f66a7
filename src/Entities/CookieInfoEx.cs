/*
 * Carries person ID, identity ID, person name and token through data-contract serialization. The
 * private fields are the serialized members, so their names (person_id, identity_id, person_name,
 * token) are the keys read and written, and the public properties only pass values through.
 */
using System.Runtime.Serialization;

namespace ElneTor.Entities
{
    /// <summary>
    /// 定制Cookie实体
    /// </summary>
    [DataContract]
    public class CookieInfoEx
    {
        [DataMember]
        private string person_id;
        [DataMember]
        private string identity_id;
        [DataMember]
        private string person_name;
        [DataMember]
        private string token;

        public string PersonId
        {
            get { return person_id; }
            set { person_id = value; }
        }

        public string IdentityId
        {
            get { return identity_id; }
            set { identity_id = value; }
        }

        public string PersonName
        {
            get { return person_name; }
            set { person_name = value; }
        }

        public string Token
        {
            get { return token; }
            set { token = value; }
        }
    }
}
