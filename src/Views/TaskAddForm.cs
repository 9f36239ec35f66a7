/*
 * Collects local files for an upload into a list view and hands back their paths when the user
 * starts the upload. Files arrive from a multi-select open dialog or by drag and drop, and both
 * paths run similar checks in the same order: extension against Filter, case-insensitive duplicate
 * path, then a non-empty file. Each accepted file becomes a ListViewItem tagged with its full path
 * and, when one is available, a 32x32 icon. UpdateListViewIcon rebuilds the large-icon ImageList
 * before each batch, so new icons go into the list the view is showing. The upload button copies
 * the tagged paths into TaskFiles and sets AddTask only when they fit the remaining
 * MaxCountForUpload allowance.
 */
using ElneTor.Entities;
using ElneTor.Utils;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace ElneTor.Views
{
    /// <summary>
    /// 上传添加文件
    /// </summary>
    public partial class TaskAddForm : Form
    {
        /// <summary>
        /// Created by InitializeComponent and set as the list view's first LargeImageList;
        /// UpdateListViewIcon disposes it on its first run and swaps in a new list, after which
        /// this field still refers to the disposed one.
        /// </summary>
        public ImageList imageList1;

        /// <summary>
        /// Sets a Filter that contains "*.*", so the dialog offers all files and both add paths
        /// skip the extension check.
        /// </summary>
        public TaskAddForm()
        {
            InitializeComponent();
            this.MaximizeBox = false;
            this.Filter = "所有文件*.*|*.*";
        }

        /// <summary>
        /// Filter is a comma-separated list of "Name|*.ext" entries, in the form parsed by
        /// button1_Click and the drop handler.
        /// </summary>
        public TaskAddForm(string filter)
        {
            InitializeComponent();
            this.MaximizeBox = false;
            this.Filter = filter;
        }

        /// <summary>
        /// Only FilterUrl is set here, so Filter keeps its empty default and the open dialog falls
        /// back to its SWF filter.
        /// </summary>
        public TaskAddForm(string filters, string filterUrl)
        {
            InitializeComponent();
            this.FilterUrl = filterUrl;           
        }

        /// <summary>
        /// 获取支持上传格式
        /// </summary>
        public string Filter = "";
        public string FilterUrl = "";

        /// <summary>
        /// Filled from the list's item tags by button2_Click and cleared again whenever the form
        /// stays open, so a repeat click does not add the same paths twice.
        /// </summary>
        public List<string> TaskFiles = new List<string>();
        /// <summary>
        /// Starting folder for the open dialog, used only if it still exists; otherwise the dialog
        /// opens at the C drive root. After each dialog batch it becomes the folder of the last
        /// file added.
        /// </summary>
        public string LastChooseDir = "";

        /// <summary>
        /// 是上传还是下载
        /// </summary>
        public bool UploadOrDownload = false;
        public List<Icon> Icons = new List<Icon>();
        public ImageList ImgLists = new ImageList();
        /// <summary>
        /// Becomes true only when button2_Click accepts a non-empty set within the limit; it stays
        /// false if the form is closed any other way.
        /// </summary>
        public bool AddTask = false;

        /// <summary>
        /// 资源包最多上传文件个数
        /// </summary>
        public int MaxCountForUpload = 0;

        /// <summary>
        /// Files already used against MaxCountForUpload; a negative value is reset to 0 on load.
        /// The remaining allowance is MaxCountForUpload minus this value.
        /// </summary>
        public int CurrentCountForUpload = 0;

        /// <summary>
        /// Called with the new LastChooseDir after a dialog batch, if set; drag and drop does not
        /// update the folder.
        /// </summary>
        public Utils.DeleUtils.UpdateLastChooseDir DeleUpdateLastChooseDir;
        /// <summary>
        /// Assigned to ProcGetMediaTypes when the form loads, replacing any earlier value.
        /// </summary>
        public Utils.DeleUtils.GetMediaTypes DeleGetMediaTypes;

        /// <summary>
        /// 添加文件
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // The check runs only when a positive maximum is set, and only on an exact match.
            // Example: MaxCountForUpload 5 and CurrentCountForUpload 5 asks whether to close the
            // window instead of opening the dialog, and returns either way.
            if (MaxCountForUpload > 0 &&
                MaxCountForUpload == CurrentCountForUpload)
            {
                var ret = MessageBox.Show(string.Format("已达到上传文件最大个数({0})限制,是否关闭上传文件窗口?", MaxCountForUpload), "提示", MessageBoxButtons.YesNo);
                if (ret == DialogResult.Yes)
                {
                    this.Close();
                }
                return;
            }

            OpenFileDialog ofd = new OpenFileDialog();
            // A remembered folder that has since been deleted also falls back to the C drive root.
            if (string.IsNullOrEmpty(LastChooseDir))
            {
                ofd.InitialDirectory = "c:\\";
            }
            else
            {
                if (!Directory.Exists(LastChooseDir))
                {
                    ofd.InitialDirectory = "c:\\";
                }
                else
                {
                    ofd.InitialDirectory = LastChooseDir;
                }
            }

            // An empty Filter limits the dialog to SWF files; any Filter containing "*.*" shows
            // everything.
            if (string.IsNullOrEmpty(Filter))
            {
                ofd.Filter = "动画文件(.SWF)|*.swf";
            }
            else
            {
                if (Filter.IndexOf("*.*") != -1)
                {
                    ofd.Filter = "所有文件|*.*";
                }
                else
                {
                    // Builds a combined first entry plus one entry per type. Example: Filter
                    // "Flash|*.swf,Video|*.mp4" gives tmpStr "Flash|*.swf|Video|*.mp4" and
                    // tmpStrAll "*.swf;*.mp4;", so the dialog lists the all-supported entry with
                    // "*.swf;*.mp4;" followed by the two single entries.
                    var tmp = Filter.Split(',');
                    var tmpStr = string.Empty;
                    var tmpStrAll = string.Empty;
                    foreach (var t in tmp)
                    {
                        tmpStr += t + "|";
                        // The text after the last '|' of each entry is taken as its pattern; an
                        // entry with no '|' is taken whole.
                        tmpStrAll += t.Substring(t.LastIndexOf("|") + 1) + ";";
                    }
                    // Drops the separator left after the final entry, since dialog filters need an
                    // even number of '|'-separated parts.
                    if (tmpStr.EndsWith("|"))
                    {
                        tmpStr = tmpStr.Substring(0, tmpStr.Length - 1);
                    }
                    if (string.IsNullOrEmpty(tmpStrAll))
                    {
                        ofd.Filter = tmpStr;
                    }
                    else
                    {
                        ofd.Filter = ("所有支持文件|" + tmpStrAll + "|" + tmpStr);
                    }
                }
            }

            ofd.RestoreDirectory = true;
            // FilterIndex is 1-based, so the combined all-supported entry is preselected.
            ofd.FilterIndex = 1;
            ofd.Multiselect = true;
            var dir = string.Empty;
            int shownCount = -1;
            bool isRepeat = false;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // UpdateListViewIcon puts this list in as the view's LargeImageList and refills it
                // for items already present, so icons added below land in the list the view
                // displays.
                var iconList = new ImageList();
                this.UpdateListViewIcon(listView1, ref iconList);

                bool filterMatch = false;
                // Split again because the extension check below needs the raw Filter entries, not
                // the dialog filter string.
                var tmp = Filter.Split(',');
                var ignoreFilesForDiff = new List<string>();
                var repeatFile = new List<string>();
                this.listView1.SuspendLayout();
                foreach (string fileName in ofd.FileNames)
                {
                    if (File.Exists(fileName))
                    {
                        #region 不被助手支持的文件类型
                        //不被助手支持的文件类型
                        if (ofd.Filter != "所有文件|*.*")
                        {
                            // The extension check is reached unless the dialog was showing all
                            // files. With an empty Filter the split yields one empty entry, whose
                            // suffix is empty and matches every name, so nothing is rejected.
                            filterMatch = false;
                            foreach (var t in tmp)
                            {
                                // Each entry's last four characters (after trailing spaces) are taken
                                // as its extension, so "动画|*.swf" yields ".swf"; a shorter entry is
                                // taken whole. The file name is lower-cased but the entry is not, so
                                // entries must be written in lower case to match.
                                if (fileName.ToLower().EndsWith(t.TrimEnd(' ').Substring(Math.Max(0, t.TrimEnd(' ').Length - 4))))
                                {
                                    filterMatch = true;
                                    break;
                                }
                            }
                            if (!filterMatch)
                            {
                                // Rejected names are gathered for one summary message instead of
                                // being reported one by one.
                                ignoreFilesForDiff.Add(fileName);
                                continue;
                            }
                        }
                        #endregion 不被助手支持的文件类型
                        #region 文件重复
                        // Tags hold full paths, so the same file name from another folder is not a
                        // duplicate; the comparison ignores case.
                        isRepeat = false;
                        foreach (ListViewItem item in listView1.Items)
                        {
                            if (string.Compare(item.Tag.ToString(), fileName, true) == 0)
                            {
                                isRepeat = true;
                                break;
                            }
                        }
                        if (isRepeat)
                        {
                            repeatFile.Add(fileName);
                            continue;
                        }
                        #endregion //文件重复
                        #region 添加文件
                        try
                        {
                            FileInfo fileInfo = new FileInfo(fileName);
                            // Zero-length files get a message each and are not counted in the
                            // summary.
                            if (fileInfo.Length == 0)
                            {
                                MessageBox.Show("文件<" + fileName + ">为空文件，不能使用客户端上传!", "提示");
                                continue;
                            }
                            ListViewItem item = new ListViewItem();
                            item.Tag = fileName;
                            // Set only for files that get this far, so LastChooseDir ends up as
                            // the folder of the last file actually added.
                            dir = Path.GetDirectoryName(fileName);
                            var shortName = Path.GetFileName(fileName);
                            // Icons are keyed by short file name; when no icon comes back the item
                            // is still added, without an image.
                            var icon = IconUtil.GetFileIcon(fileName);
                            if (icon != null && !string.IsNullOrEmpty(shortName))
                            {
                                var resizedIcon = new Icon(icon, new Size(32, 32));
                                iconList.Images.Add(shortName, resizedIcon);
                                item.ImageKey = shortName;
                                resizedIcon.Dispose();
                                icon.Dispose();
                            }
                            item.Text = shortName;

                            listView1.Items.Add(item);

                            // Lets the window repaint and respond while a large selection is being
                            // added.
                            Application.DoEvents();
                        }
                        catch (Exception ex)
                        {
                            // A failing file is logged and skipped; the remaining files are still
                            // processed.
                            InfoLog.write("添加新的上传文件失败: " + ex.Message, true);
                        }
                        #endregion    
                    }
                }
                this.listView1.ResumeLayout(true);
                #region 提示
                // One message covers duplicates and unsupported files. Each group lists at most
                // three names and adds a "......" line when there are more. Example: five
                // duplicates give the count 5, names 1 to 3, then the ellipsis.
                if (repeatFile.Count > 0 || ignoreFilesForDiff.Count > 0)
                {
                    shownCount = 0;
                    string showText = string.Empty;
                    if (repeatFile.Count > 0)
                    {
                        showText = string.Format("文件重复: {0}个\r", repeatFile.Count);
                        if (repeatFile.Count > 3)
                        {
                            foreach (var filePath in repeatFile)
                            {
                                if (shownCount == 3)
                                {
                                    break;
                                }
                                var name = Path.GetFileName(filePath);
                                showText = showText + (++shownCount).ToString() + ": " + name + "\r";
                            }
                            showText += "......\r\r";
                        }
                        else
                        {
                            foreach (var filePath in repeatFile)
                            {
                                var name = Path.GetFileName(filePath);
                                showText = showText + (++shownCount).ToString() + ": " + name + "\r";
                            }
                        }

                    }

                    if (ignoreFilesForDiff.Count > 0)
                    {
                        // Numbering restarts at 1 for the unsupported group.
                        shownCount = 0;
                        string unsupportedText = string.Format("不被助手支持文件： {0}个\r", ignoreFilesForDiff.Count);
                        if (ignoreFilesForDiff.Count > 3)
                        {
                            foreach (var filePath in ignoreFilesForDiff)
                            {
                                if (shownCount == 3)
                                {
                                    break;
                                }
                                var name = Path.GetFileName(filePath);
                                unsupportedText = unsupportedText + (++shownCount).ToString() + ": " + name + "\r";
                            }
                            unsupportedText += "......\r\r";
                        }
                        else
                        {
                            foreach (var filePath in ignoreFilesForDiff)
                            {
                                var name = Path.GetFileName(filePath);
                                unsupportedText = unsupportedText + (++shownCount).ToString() + ": " + name + "\r";
                            }
                        }
                        if (!string.IsNullOrEmpty(showText))
                        {
                            showText += unsupportedText;
                        }
                        else
                        {
                            showText = unsupportedText;
                        }
                    }

                    MessageBox.Show(showText, "提示");
                }
                #endregion

                // dir stays empty when no file was added, which leaves LastChooseDir and the
                // delegate untouched.
                if (!string.IsNullOrEmpty(dir))
                {
                    if (Directory.Exists(dir))
                    {
                        this.LastChooseDir = dir;

                        if (this.DeleUpdateLastChooseDir != null)
                        {
                            this.DeleUpdateLastChooseDir(LastChooseDir);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 开始上传
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            // Starts true so the finally block closes the form unless a check below clears it; an
            // exception therefore also closes the form, with AddTask still false.
            bool closeForm = true;//是否关闭窗口
            try
            {
                // Each item's Tag holds the full path stored when it was added.
                foreach (ListViewItem item in listView1.Items)
                {
                    TaskFiles.Add(item.Tag.ToString());
                }
                if (TaskFiles.Count == 0)
                {
                    MessageBox.Show("您没有选择要上传的文件!");
                    closeForm = false;
                    return;
                }

                // A maximum below 1 means no limit applies.
                if (MaxCountForUpload < 1)
                {
                    if (TaskFiles.Count > 0)
                    {
                        AddTask = true;
                    }
                }
                else
                {
                    // Example: MaxCountForUpload 10, CurrentCountForUpload 7 and five files give
                    // an allowance of 3, so the message asks the user to remove 2 files and the
                    // form stays open.
                    if ((TaskFiles.Count > (MaxCountForUpload - CurrentCountForUpload)))
                    {
                        #region 限制上传个数
                        var limitMessage = string.Format("您要上传的文件个数({0})超出当前资源包可上传文件个数({1})限制,\r\n可在列表中删除({2})个文件后再进行上传",
                            TaskFiles.Count,
                            MaxCountForUpload - CurrentCountForUpload,
                             TaskFiles.Count - (MaxCountForUpload - CurrentCountForUpload));

                        MessageBox.Show(limitMessage, "提示");
                        closeForm = false;
                        #endregion
                    }
                    else
                    {
                        if (TaskFiles.Count > 0)
                        {
                            AddTask = true;
                        }
                    }
                }               
            }
            catch (Exception ex)
            {
                 InfoLog.write("button2_Click发生异常: " + ex.Message, true);
            }
            finally
            {
                if (closeForm)
                {
                    this.Close();
                }
                else
                {
                    // Keeps TaskFiles in step with the list, since the next click adds every tag
                    // again.
                    TaskFiles.Clear();
                }
            }
        }

        /// <summary>
        /// Shows the context menu only when a right click lands on an item; clicks on empty space
        /// do nothing.
        /// </summary>
        private void listView1_MouseClick(object sender, MouseEventArgs e)
        {
            System.Windows.Forms.ListView listView = (System.Windows.Forms.ListView)sender;
            if ((e.Button == MouseButtons.Right))
            {
                if (listView.GetItemAt(e.X, e.Y) != null)
                {
                    // Mouse coordinates are relative to the list view, while
                    // ContextMenuStrip.Show(int, int) takes screen coordinates.
                    Point screenPoint = listView.PointToScreen(new Point(e.X, e.Y));
                    this.contextMenuStrip1.Show(screenPoint.X, screenPoint.Y);
                }
            }
        }

        /// <summary>
        /// Removes the selected items like button3_Click, but without a message when nothing is
        /// selected.
        /// </summary>
        private void 删除任务DToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count > 0)
            {
                foreach (ListViewItem item in listView1.SelectedItems)
                {
                    listView1.Items.Remove(item);
                }
            }
        }

        #region 新建上传任务窗口Load
        private void TaskAddForm_Load(object sender, EventArgs e)
        {
            this.listView1.Items.Clear();

            // Only the delegate is assigned here; ProcGetMediaTypes is not called by the form
            // itself.
            DeleGetMediaTypes = this.ProcGetMediaTypes;

            if (CurrentCountForUpload < 0)
            {
                CurrentCountForUpload = 0;
            }

            // Setting the index raises SelectedIndexChanged, which switches to large icons and
            // rebuilds the icon list.
            this.comboBox1.SelectedIndex = 0;

            // Centres the form within the full bounds of the screen that contains it.
            SetBounds((Screen.GetBounds(this).Width / 2) - (this.Width / 2), (Screen.GetBounds(this).Height / 2) - (this.Height / 2), this.Width, this.Height);
        }
        #endregion

        /// <summary>
        ///  文件拖动进来添加
        /// </summary>
        private void TaskAddForm_DragDrop(object sender, DragEventArgs e)
        {
            // With autoConvert true the file-drop data comes back as the array of dropped paths;
            // folders among them fail File.Exists below and are skipped without a message.
            string[] path = (string[])e.Data.GetData(DataFormats.FileDrop, true);

            bool filterMatch = false;

            bool isRepeat = false;

            var iconList = new ImageList();
            // Same list swap as in the dialog path, so icons added below show up at once.
            this.UpdateListViewIcon(listView1, ref iconList);

            var repeatFile = new List<string>();
            var ignoreFilesForDiff = new List<string>();
            var shownCount = 0;
            foreach (string s in path)
            {
                if (File.Exists(s))
                {
                    #region 不被助手支持的文件类型
                    //不被助手支持的文件类型
                    if (Filter.IndexOf("*.*") == -1)
                    {
                        // Unlike the dialog path, the check is skipped by "*.*" in Filter itself
                        // rather than by the dialog filter; with an empty Filter the single empty
                        // entry matches every file.
                        var tmp = Filter.Split(',');
                        filterMatch = false;
                        foreach (var t in tmp)
                        {
                            // Same four-character suffix rule as the dialog path.
                            if (s.ToLower().EndsWith(t.TrimEnd(' ').Substring(Math.Max(0, t.TrimEnd(' ').Length - 4))))
                            {
                                filterMatch = true;
                                break;
                            }
                        }
                        if (!filterMatch)
                        {
                            ignoreFilesForDiff.Add(s);
                            continue;
                        }
                    }
                    #endregion 不被助手支持的文件类型
                    #region 文件重复
                    isRepeat = false;
                    foreach (ListViewItem item in listView1.Items)
                    {
                        if (string.Compare(item.Tag.ToString(), s, true) == 0)
                        {
                            isRepeat = true;
                            break;
                        }
                    }
                    if (isRepeat)
                    {
                        repeatFile.Add(s);
                        continue;
                    }
                    #endregion //文件重复
                    #region 添加文件
                    try
                    {
                       // This path neither calls DoEvents nor updates LastChooseDir.
                       FileInfo fileInfo = new FileInfo(s);
                        if (fileInfo.Length == 0)
                        {
                            MessageBox.Show("文件<" + s + ">为空文件，不能使用客户端上传!", "提示");
                            continue;
                        }
                        ListViewItem item = new ListViewItem();
                        item.Tag = s;
                        var shortName = Path.GetFileName(s);
                        var icon = IconUtil.GetFileIcon(s);
                        if (icon != null && !string.IsNullOrEmpty(shortName))
                        {
                            var resizedIcon = new Icon(icon, new Size(32, 32));
                            iconList.Images.Add(shortName, resizedIcon);
                            item.ImageKey = shortName;
                            resizedIcon.Dispose();
                            icon.Dispose();
                        }
                        item.Text = shortName;

                        listView1.Items.Add(item);                        
                    }
                    catch (Exception ex)
                    {
                        InfoLog.write("添加新的上传文件失败: " + ex.Message, true);
                    }
                    #endregion 
                }
            }
            #region 提示
            // Builds the same summary message as the dialog path, three names per group at most.
            if (repeatFile.Count > 0 || ignoreFilesForDiff.Count > 0)
            {
                shownCount = 0;
                string showText = string.Empty;
                if (repeatFile.Count > 0)
                {
                    showText = string.Format("文件重复: {0}个\r", repeatFile.Count);
                    if (repeatFile.Count > 3)
                    {
                        foreach (var filePath in repeatFile)
                        {
                            if (shownCount == 3)
                            {
                                break;
                            }
                            var name = Path.GetFileName(filePath);
                            showText = showText + (++shownCount).ToString() + ": " + name + "\r";
                        }
                        showText += "......\r\r";
                    }
                    else
                    {
                        foreach (var filePath in repeatFile)
                        {
                            var name = Path.GetFileName(filePath);
                            showText = showText + (++shownCount).ToString() + ": " + name + "\r";
                        }
                    }

                }

                if (ignoreFilesForDiff.Count > 0)
                {
                    shownCount = 0;
                    string unsupportedText = string.Format("不被助手支持文件： {0}个\r", ignoreFilesForDiff.Count);
                    if (ignoreFilesForDiff.Count > 3)
                    {
                        foreach (var filePath in ignoreFilesForDiff)
                        {
                            if (shownCount == 3)
                            {
                                break;
                            }
                            var name = Path.GetFileName(filePath);
                            unsupportedText = unsupportedText + (++shownCount).ToString() + ": " + name + "\r";
                        }
                        unsupportedText += "......\r\r";
                    }
                    else
                    {
                        foreach (var filePath in ignoreFilesForDiff)
                        {
                            var name = Path.GetFileName(filePath);
                            unsupportedText = unsupportedText + (++shownCount).ToString() + ": " + name + "\r";
                        }
                    }
                    if (!string.IsNullOrEmpty(showText))
                    {
                        showText += unsupportedText;
                    }
                    else
                    {
                        showText = unsupportedText;
                    }
                }

                MessageBox.Show(showText, "提示");
            }
            #endregion 提示
        }

        private void TaskAddForm_DragEnter(object sender, DragEventArgs e)
        {
            // Accepting only FileDrop data means TaskAddForm_DragDrop only receives file lists;
            // any other data gets the None effect and is refused.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Link;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// 删除文件列表中文件信息
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            // Removes every selected item; the message appears only when nothing is selected.
            if (listView1.SelectedItems.Count > 0)
            {
                foreach (ListViewItem item in listView1.SelectedItems)
                {
                    listView1.Items.Remove(item);
                }
            }
            else
            {
                MessageBox.Show("您没有选择要删除的文件","提示");
            }
        }

        /// <summary>
        /// 修改显示方式，图标或者列表
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Switches on the displayed text, so the cases must match the combo items set in the
            // designer.
            switch (comboBox1.Text)
            {
                case "图标":
                    listView1.View = View.LargeIcon;
                    // Passing null makes UpdateListViewIcon create a fresh list, since no local
                    // reference is needed afterwards.
                    ImageList imgList = null;
                    this.UpdateListViewIcon(this.listView1, ref imgList);
                    break;
                case "列表":
                    // List view draws from SmallImageList, which this form never sets, so items
                    // show text only.
                    listView1.View = View.List;
                    break;
            }
        }

        /// <summary>
        /// 修改ListView,使每个ListItem都使用文件图标
        /// </summary>
        private void UpdateListViewIcon(System.Windows.Forms.ListView listView, ref ImageList imgList)
        {
            // A null view is ignored.
            if (listView == null)
            {
                return;
            }
            var shortName = string.Empty;
            try
            {
                // Reuses and empties the caller's list if one is given, otherwise creates one and
                // hands it back through ref.
                if (imgList == null)
                {
                    imgList = new ImageList();
                }
                else
                {
                    imgList.Images.Clear();
                }
                // Size and colour depth are set while the new list is still empty, before any icon
                // is added.
                imgList.ImageSize = new Size(32, 32);
                listView.LargeImageList.Images.Clear();                                
                imgList.ColorDepth = ColorDepth.Depth32Bit;
                // The view is pointed at the new list before the old one is disposed, so it never
                // holds a disposed list.
                ImageList oldList = listView.LargeImageList;
                listView.LargeImageList = imgList;
                oldList.Dispose();
                // The whole rebuild shares one try, so a single bad item stops icons for the rest
                // and is only logged.
                foreach (ListViewItem item in listView.Items)
                {
                    // Items are re-keyed by short name, the same keys the add paths use.
                    var fileName = (item.Tag as string);
                    shortName = Path.GetFileName(fileName);
                    var icon = IconUtil.GetFileIcon(fileName);
                    if (icon != null && !string.IsNullOrEmpty(shortName))
                    {
                        var resizedIcon = new Icon(icon, new Size(32, 32));
                        imgList.Images.Add(shortName, resizedIcon);
                        item.ImageKey = shortName;
                        resizedIcon.Dispose();
                        icon.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the view keeps whatever icons were added before the
                // failure.
                InfoLog.write(ex.Message,true);
            }
        }

        #region 获取支持上传类型对照表

        /// <summary>
        /// 异步处理函数
        /// </summary>
        private int ProcGetMediaTypes(string url, bool useCookie, string cookie)
        {
            // Fetches the supported-type table with a GET and, on success, replaces Filter with
            // it. Returns 0 on success, the nonzero code from WebUtil or SerializeUtils when they
            // fail, or 4 when the response parses but has no filter or is not marked successful.
            int reVal = 0;
            string responseStr = string.Empty;
            string returnMsg = string.Empty;
            try
            {
                reVal = WebUtil.WebMessageEx(url, cookie, ref responseStr, ref returnMsg, "GET", "",10000,"utf-8", "");
                if (reVal == 0)
                {
                    MediaTypes mediaTypesModel = null;
                    object obj = null;
                    // The deserialize result replaces reVal, so its own failure code is what gets
                    // returned.
                    if ((reVal = SerializeUtils.Deserialize(responseStr, typeof(MediaTypes), ref obj, ref returnMsg)) == 0)
                    {
                        mediaTypesModel = obj as MediaTypes;
                        if (mediaTypesModel != null && 
                            (!string.IsNullOrEmpty(mediaTypesModel.Filter)) &&
                            mediaTypesModel.Success)
                        {
                            // Both add paths read Filter at the time of each add, so the new value
                            // applies to the next dialog or drop.
                            this.Filter = mediaTypesModel.Filter;
                        }
                        else
                        {
                            reVal = 4;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After logging, reVal is returned as it stood when the exception was thrown.
                InfoLog.write("异步获取Media异常: " + ex.Message, true);
            }
            return reVal;
        }
        #endregion 获取支持上传类型对照表
    }
}
