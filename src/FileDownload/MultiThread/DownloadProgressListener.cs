  

/*
 * Turns download-size callbacks into DownMsg messages and forwards them through the doSendMsg
 * delegate when one is attached. All three callbacks build the same message, tag 1 with the
 * reported size, and leave speed at its default of zero.
 */
namespace ElneTor.FileDownload.MultiThread
{
    public class DownloadProgressListener : IDownloadProgressListener
    {
        public dlgSendMsg doSendMsg;

        public void OnDownloadSize(long size)
        {
            DownMsg msg = new DownMsg();
            msg.size = size;
            msg.tag = 1;

            // With no subscriber the message is built and dropped, so doSendMsg must be set to
            // receive progress.
            if (doSendMsg != null)
            {
                doSendMsg(msg);
            }
        }

        public void OnDownloadSize1(long size)//子线程1
        {
            DownMsg msg = new DownMsg();
            msg.size = size;
            msg.tag = 1;

            if (doSendMsg != null)
            {
                doSendMsg(msg);
            }
        }
        public void OnDownloadSize2(long size)//子线程2
        {
            DownMsg msg = new DownMsg();
            msg.size = size;
            msg.tag = 1;

            if (doSendMsg != null)
            {
                doSendMsg(msg);
            }
        }
        public delegate void dlgSendMsg(DownMsg msg);
    }

    /// <summary>
    /// 于下传输过程中界面的消息通知
    /// </summary>
    public class DownMsg
    {
        public int tag { get; set; }
        public long size { get; set; }
        public float speed { get; set; }
    }
}
