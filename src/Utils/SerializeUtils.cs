/*
 * Deserializes UTF-8 JSON into a DataContract type and reports 0 on success, or 4 with the
 * exception message on any failure.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace ElneTor.Utils
{
    public class SerializeUtils
    {
        /// <summary>
        /// 把json反序列化为type的实例(实体都是DataContract),成功返回0
        /// </summary>
        public static int Deserialize(string json, Type type, ref object obj, ref string errMsg)
        {
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(type);
                // A null json throws inside the try, so it is reported as 4 like any other error.
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    obj = serializer.ReadObject(ms);
                }
                return 0;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                // obj is assigned only after ReadObject returns, so on failure the caller gets
                // null and never a partly built object.
                obj = null;
                return 4;
            }
        }
    }
}
