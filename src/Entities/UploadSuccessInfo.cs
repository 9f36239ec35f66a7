/*
 * Records one part's result: index, ETag, success flag and error message.
 */
namespace ElneTor.Entities
{
    class UploadSuccessInfo
    {
        public int PartIndex;
        public string ETag;
        public bool Succeded;
        public string ErrMsg;
    }
}
