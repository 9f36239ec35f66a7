/*
 * Loads an XML file into a DataSet and returns null instead of throwing when reading fails or no
 * table results.
 */
using System;
using System.IO;
using System.Text;
using System.Data;

namespace ElneTor.Utils
{
    class XmlUtil
    {
        /// <summary>
        /// 根据xml文件路径获取DataSet
        /// </summary>
        /// <param name="strXmlPath">xml路径</param>
        /// <returns>DataSet</returns>
        public static DataSet GetDataSetByXmlpath(string strXmlPath)
        {
            try
            {
                DataSet ds = new DataSet();
                // The text is decoded by this reader's Encoding.Default, not by the XML
                // declaration. A missing file or malformed XML ends in the catch and returns null.
                using (StreamReader sr = new StreamReader(strXmlPath, Encoding.Default))
                {
                    ds.ReadXml(sr);
                    if (ds.Tables.Count > 0)
                    {
                        return ds;
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
