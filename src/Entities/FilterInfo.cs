/*
 * Stores comma-separated extension lists for nine file categories and builds one combined filter
 * string from them. Data-contract serialization fills the private Chinese-named fields, so those
 * names are the expected keys, and the English-named properties read and write the fields
 * directly. OutputFilterFormat walks the categories in a fixed order (pictures, text, audio,
 * video, animation, PPT, archives, exe, other), skips any list that is null or empty, and emits
 * one label(ext)|*.ext entry per extension, joined by commas.
 */
using System;

using System.Runtime.Serialization;

using ElneTor.Utils;

namespace ElneTor.Entities
{
    /// <summary>
    /// 文件格式类型实体
    /// </summary>
    [DataContract]
    public class FilterInfo
    {
        /// <summary>
        /// 过滤器内容：图片文件
        /// </summary>
        [DataMember]
        private string 图片文件;
        /// <summary>
        /// 过滤器内容：文本文件
        /// </summary>
        [DataMember]
        private string 文本文件;
        /// <summary>
        /// 过滤器内容：音频文件
        /// </summary>
        [DataMember]
        private string 音频文件;
        /// <summary>
        /// 过滤器内容：视频文件
        /// </summary>
        [DataMember]
        private string 视频文件;
        /// <summary>
        /// 过滤器内容：动画文件
        /// </summary>
        [DataMember]
        private string 动画文件;
        /// <summary>
        /// 过滤器内容：PPT文件
        /// </summary>
        [DataMember]
        private string PPT文件;
        /// <summary>
        /// 过滤器内容：压缩包文件
        /// </summary>
        [DataMember]
        private string 压缩包文件;
        /// <summary>
        /// 过滤器内容：Exe文件
        /// </summary>
        [DataMember]
        private string exe文件;
        /// <summary>
        /// 过滤器内容：其他文件
        /// </summary>
        [DataMember]
        private string 其他文件;
        /// <summary>
        /// 图片文件过滤器
        /// </summary>
        public string PictureFiles
        {
            // No property validates or normalizes its value; OutputFilterFormat expects
            // comma-separated extensions, each written either bare, as jpg, or with a leading
            // "*.", as *.jpg.
            get { return 图片文件; }
            set { 图片文件 = value; }
        }
        /// <summary>
        /// 文本文件过滤器
        /// </summary>
        public string TxtFiles
        {
            get { return 文本文件; }
            set { 文本文件 = value; }
        }
        /// <summary>
        /// 音频文件过滤器
        /// </summary>
        public string AudioFiles
        {
            get { return 音频文件; }
            set { 音频文件= value; }
        }
        /// <summary>
        /// 视频文件过滤器
        /// </summary>
        public string VideoFiles
        {
            get { return 视频文件; }
            set { 视频文件 = value; }
        }
        /// <summary>
        /// 动画文件过滤器
        /// </summary>
        public string FlashFiles
        {
            get { return 动画文件; }
            set { 动画文件 = value; }
        }
        /// <summary>
        /// PPT文件过滤器
        /// </summary>
        public string PPTFiles
        {
            get { return PPT文件; }
            set { PPT文件 = value; }
        }
        /// <summary>
        /// 压缩包文件过滤器
        /// </summary>
        public string ZipFiles
        {
            get { return 压缩包文件; }
            set { 压缩包文件 = value; }
        }
        /// <summary>
        /// exe文件过滤器
        /// </summary>
        public string ExeFiles
        {
            get { return exe文件; }
            set { exe文件 = value; }
        }
        /// <summary>
        /// 其他文件过滤器
        /// </summary>
        public string OtherFiles
        {
            get { return 其他文件; }
            set { 其他文件 = value; }
        }

        /// <summary>
        /// 输出文件格式字符串
        /// </summary>
        /// <returns>文件格式字符串</returns>
        public string OutputFilterFormat()
        {
            // fileType accumulates the result by repeated concatenation; it stays empty when every
            // list is null or empty, and that empty string is what gets returned.
            string fileType = string.Empty;
            string[] filters;
            string temp = string.Empty;

            try
            {

                // Worked example: PictureFiles "*.jpg,png" splits into "*.jpg" and "png", both
                // reduce to the bare extension, and this block appends
                // 图片文件(jpg)|*.jpg,图片文件(png)|*.png, whose trailing comma is removed at the end.
                if (!string.IsNullOrEmpty(PictureFiles))
                {
                    //输出图片文件过滤器
                    filters = PictureFiles.Split(',');
                    // A list without commas splits into a single item, and consecutive commas give
                    // empty items, which still add an entry with an empty extension such as
                    // 图片文件()|*.,
                    foreach (var item in filters)
                    {
                        // Only an exact leading "*." is stripped; items are not trimmed, so a
                        // space after a comma stays inside both the label and the pattern.
                        temp = item.StartsWith("*.") ? item.Substring(2) : item;

                        // The readable label goes before the pipe and the glob pattern after it,
                        // with the same extension in both halves.
                        fileType += "图片文件(";
                        fileType += temp;
                        fileType += ")|";
                        fileType += "*." + temp + ",";
                    }
                }

                // Each later block repeats the picture logic with its own label, so category order
                // in the output is set by block order, not by the order the data arrives in.
                if (!string.IsNullOrEmpty(TxtFiles))
                {
                    //输出文本文件过滤器
                    filters = TxtFiles.Split(',');
                    foreach (var item in filters)
                    {
                        temp = item.StartsWith("*.") ? item.Substring(2) : item;

                        fileType += "文本文件(";
                        fileType += temp;
                        fileType += ")|";
                        fileType += "*." + temp + ",";
                    }
                }

                if (!string.IsNullOrEmpty(AudioFiles))
                {
                    //输出音频文件过滤器
                    filters = AudioFiles.Split(',');
                    foreach (var item in filters)
                    {
                        temp = item.StartsWith("*.") ? item.Substring(2) : item;

                        fileType += "音频文件(";
                        fileType += temp;
                        fileType += ")|";
                        fileType += "*." + temp + ",";
                    }
                }

                if (!string.IsNullOrEmpty(VideoFiles))
                {
                    //输出视频文件过滤器
                    filters = VideoFiles.Split(',');
                    foreach (var item in filters)
                    {
                        temp = item.StartsWith("*.") ? item.Substring(2) : item;

                        fileType += "视频文件(";
                        fileType += temp;
                        fileType += ")|";
                        fileType += "*." + temp + ",";
                    }
                }

                if (!string.IsNullOrEmpty(FlashFiles))
                {
                    //输出动画文件过滤器
                    filters = FlashFiles.Split(',');
                    foreach (var item in filters)
                    {
                        temp = item.StartsWith("*.") ? item.Substring(2) : item;

                        fileType += "动画文件(";
                        fileType += temp;
                        fileType += ")|";
                        fileType += "*." + temp + ",";
                    }
                }

                if (!string.IsNullOrEmpty(PPTFiles))
                {
                    //输出PPT文件过滤器
                    filters = PPTFiles.Split(',');
                    foreach (var item in filters)
                    {
                        temp = item.StartsWith("*.") ? item.Substring(2) : item;

                        fileType += "PPT文件(";
                        fileType += temp;
                        fileType += ")|";
                        fileType += "*." + temp + ",";
                    }
                }

                if (!string.IsNullOrEmpty(ZipFiles))
                {
                    //输出压缩包文件过滤器
                    filters = ZipFiles.Split(',');
                    foreach (var item in filters)
                    {
                        temp = item.StartsWith("*.") ? item.Substring(2) : item;

                        fileType += "压缩包文件(";
                        fileType += temp;
                        fileType += ")|";
                        fileType += "*." + temp + ",";
                    }
                }

                if (!string.IsNullOrEmpty(ExeFiles))
                {
                    //输出Exe文件过滤器
                    filters = ExeFiles.Split(',');
                    foreach (var item in filters)
                    {
                        temp = item.StartsWith("*.") ? item.Substring(2) : item;

                        fileType += "Exe文件(";
                        fileType += temp;
                        fileType += ")|";
                        fileType += "*." + temp + ",";
                    }
                }

                // Other files use a separately declared tempStr but the same strip-and-append
                // steps; this block runs last, so when present its entries end the string.
                if (!string.IsNullOrEmpty(OtherFiles))
                {
                    //输出其它文件过滤器
                    string tempStr;
                    filters = OtherFiles.Split(',');
                    foreach (var item in filters)
                    {
                        tempStr = item.StartsWith("*.") ? item.Substring(2) : item;

                        fileType += "其他文件(";
                        fileType += tempStr;
                        fileType += ")|";
                        fileType += "*." + tempStr + ",";
                    }
                }

                // Every entry ends in a comma, so dropping the final character leaves comma-joined
                // entries; for example 图片文件(jpg)|*.jpg, becomes 图片文件(jpg)|*.jpg.
                if (fileType.EndsWith(","))
                {
                    fileType = fileType.Substring(0, fileType.Length - 1);
                } 
            }
            catch (Exception ex)
            {
                // On any exception the message is logged through InfoLog and fileType is cleared,
                // so callers receive an empty string rather than a partial list.
                InfoLog.write("输出文件格式过滤器异常: " + ex.Message, true);
                fileType = string.Empty;
            }

            return fileType;
        }
    }//end of FilterInfo
}
