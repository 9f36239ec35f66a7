/*
 * Holds one upload part's target object, upload ID, part index, start and end positions and task
 * panel.
 */
using ElneTor.Views;

namespace ElneTor.Entities
{
    class AliyunOssUploadInfo
    {
        public string TargetObject;
        public string UploadId;
        public int PartIndex;
        public long StartPos;
        public long EndPos;
        public UcTaskPanel TaskPanel;
    }
}
