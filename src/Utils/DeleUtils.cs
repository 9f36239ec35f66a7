/*
 * Declares the delegate types used as callbacks between task panels, downloads, uploads and
 * windows; the class holds no state or logic.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using ElneTor.Views;
using System.Drawing;
using ElneTor.Entities;

namespace ElneTor.Utils
{
    public class DeleUtils
    {
        public delegate int ShowWindowWhenIsDownload();

        public delegate int BagDealPause();

        public delegate bool UpdateSelectedPanel(UcTaskPanel panel);

        public delegate void UpdateSelectedPanelEx(UcTaskPanel panel, MouseEventArgs mouseEventArgs, bool shiftKeyPressed);

        public delegate void UpdateUcTaskPanel();

        /// <summary>
        /// Because of the default value, callers invoking through this delegate may omit the
        /// argument, which then passes false.
        /// </summary>
        public delegate bool UpdatePanelLabel(bool selected = false);

        /// <summary>
        /// Type of HttpDownload.UpdateTaskInfo, called with the task's TaskInfo during downloads to
        /// report progress; its result is ignored there.
        /// </summary>
        public delegate bool UpdateTaskInfo(TaskInfo info);

        public delegate bool AssignToPanel(List<TaskInfo> taskInfos, Panel panel);

        public delegate bool AssignTaskToPanel(TaskInfo taskInfo, Panel panel);

        public delegate bool TooltipShowNewTask(bool upload);

        public delegate void RemoveFinishedTaskPanel(FlowLayoutPanel panel);

        public delegate void ChangeControl();

        public delegate void CenterWindow();

        /// <summary>
        /// Takes the Bag to update, a length given as text, and a flag for whether the total is
        /// updated as well.
        /// </summary>
        public delegate int UpdateBagTotalInfo(Bag bagInfo, string fileLength, bool updateTotal);

        public delegate bool DeleteTaskPanel(UcTaskPanel panel);

        public delegate int GetMediaTypes(string url, bool useCookie, string cookie);

        public delegate bool DeleAutoUpdate(UpdateConfig config);

        public delegate bool SelectUploadFile(TaskInfo taskInfo);

        public delegate void ShowSelectUploadFile();

        public delegate bool DeleContinueDownloadWhenExist(TaskInfo info);

        /// <summary>
        /// Receives a progress value as a double.
        /// </summary>
        public delegate void DssftpUpdateProgress(double percent);

        public delegate bool QueueWorkItem(UcTaskPanel panel);

        public delegate bool UpdateLastChooseDir(string currChooseDir);

        public delegate bool UpdateOssUploadInfo(int nTaskId, int nPartNumber, string eTag, string uploadId);

        public delegate void UcTaskPanelUpdateMouseEvent(int nIndex, System.Windows.Forms.MouseEventArgs mouseEventArgs);

        public delegate void UcTaskPanelUpdateMouseEventEx(UcTaskPanel panel, EnumMouseEventType mouseEventType, MouseEventArgs mouseEventArgs);

        public delegate void EnableSpeedCountingDelegate();

        public delegate void UpdateConnMsgDelegate(string connMsg);

        /// <summary>
        /// Draws a rectangle at x, y of width by height on graphics, with frameColor for the border
        /// and rectColor for the fill.
        /// </summary>
        public delegate void DrawTipRectangle(Graphics graphics, int x, int y, int width, int height,
            Color frameColor, Color rectColor);
    }
}
