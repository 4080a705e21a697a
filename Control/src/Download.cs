/*
 * A WinForms panel that shows one download task as a row and runs that task. The constructor
 * builds named child controls, which every other method finds again through Controls.Find. Init
 * restores a saved task from DownInfo, and Start takes a slot in the shared PubliConfig.NowTask
 * count and begins DownFile or DownMP3 on a background thread. Those call DownloadFile, which
 * polls a NewMultiThreadDownload once a second and sends every UI change to the UI thread through
 * Invoke. Multi-part videos are downloaded into TempDir, joined by Cffmpeg.Merge and then the
 * parts are deleted; audio tasks without a usable direct link download the video to a temp path
 * and extract the audio from it. The flags isPause, isError, isComplete and DownloadAudio are read
 * and written from both threads, and setting isPause is how a running download is told to stop.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Taskbar;
using System.Drawing;
using System.Threading;
using System.Media;
using System.IO;
using System.Diagnostics;
using Common;
using Dal;
using Mode;
using DSkin.Controls;
using MS.WindowsAPICodePack.Internal;
namespace Control
{
    /// <summary>
    /// 任务的控制
    /// </summary>
    public class Download : DSkinPanel
    {
        /// <summary>
        /// The record that is saved for this task. Init reads it, Start overwrites Name,
        /// FolderPath, Type and Pinfo, and Status_TextChanged saves it again each time the status
        /// text changes.
        /// </summary>
        public Mode.JJ_DownInfo DownInfo = new Mode.JJ_DownInfo();//任务信息
        /// <summary>
        /// 是否暂停
        /// </summary>
        public bool isPause = true;//暂停
        /// <summary>
        /// 是否是等待状态
        /// </summary>
        public bool isWait = false;//等待

        /// <summary>
        /// An errored task has isComplete cleared by Start, so it downloads again from scratch.
        /// While set, it also makes PicDoubleClick ignore double-clicks on child controls.
        /// </summary>
        private bool isError = false;//是否是错误的任务
        /// <summary>
        /// True while an audio task downloads the video to TempVideoPath so the audio can be
        /// extracted. While it is set, Completed, the sound and the tip window are all held back.
        /// </summary>
        private bool DownloadAudio = false;//是否是下载音频
        /// <summary>
        /// Blocks delete, pause/start and double-click for as long as DownloadWithAudio runs the
        /// extraction.
        /// </summary>
        private bool isExtractingAudio = false;
        /// <summary>
        /// 是否下载完成
        /// </summary>
        public bool isComplete = false;//是否下载完毕
        /// <summary>
        /// 是否正在加载中
        /// </summary>
        public bool Loading = false;//是否正在加载
        /// <summary>
        /// 错误原因
        /// </summary>
        public string errorData = "";//错误的原因

        /// <summary>
        /// Goes up by one on each pass of the DownloadFile polling loop, and each pass sleeps 1000
        /// ms. The count carries on across segments and is passed to Tips as the time.
        /// </summary>
        public int DownTime = 0;

        /// <summary>
        /// 下载的名称
        /// </summary>
        public string _Name = "";
        /// <summary>
        /// 下载的目录
        /// </summary>
        public string DirPath = "";
        /// <summary>
        /// An empty string means the path has not been worked out yet. DownMP3 and
        /// DownloadWithAudio overwrite it so that later reads point to the audio file.
        /// </summary>
        private string _FilePath = "";
        private string _AudioPath = "";
        /// <summary>
        /// Cache for TempVideoPath; an empty string means it has not been worked out yet.
        /// </summary>
        private string TempPath = "";
        /// <summary>
        /// Each call to DownloadFile replaces this with a new downloader. Del sets its Pause so the
        /// current transfer stops.
        /// </summary>
        NewMultiThreadDownload Downloader = null;//下载类
        /// <summary>
        /// 下载速度
        /// </summary>
        public List<double> AllSpeed = new List<double>();
        /// <summary>
        /// 下载线程
        /// </summary>
        Thread DownThread;
        /// <summary>
        /// 最近一次的进度
        /// </summary>
        double newProg = 0;
        /// <summary>
        /// 当前与前一个时间的下载大小差
        /// </summary>
        private List<double> tmpSpeed = new List<double>();

        /// <summary>
        /// 构造
        /// </summary>
        public Download()
        {
            // Creates the context menu and hooks Resize to Download_Resize, which calls Reset to
            // line up the icons on the right edge.
            InitializeComponent();
            // Each child control below gets a Name, and the rest of the class finds it again with
            // Controls.Find(name, true)[0]. If a name is changed, those lookups find nothing and
            // the [0] throws.
            this.Margin = new Padding(3, 0, 3, 0);
            // In LowProfile mode the bottom border is solid white; otherwise it is white at alpha
            // 50.
            this.Borders.BottomColor = Common.PubliConfig.LowProfile ? Color.White : Color.FromArgb(50, Color.White);
            //下载进度
            DSkinPictureBox Progress = AddPic("下载进度");
            // The progress bar is a picture box as tall as the panel. SetProgress sets its width
            // as a share of the panel width, and it stays hidden until the progress is above zero.
            Progress.BackColor = Common.PubliConfig.DownloadBackColor;
            Progress.Height = this.Height;
            Progress.Visible = false;
            Progress.MouseDoubleClick += PicDoubleClick;
            this.Controls.Add(Progress);
            //类型
            DSkinPictureBox TypePic = AddPic("类型");
            TypePic.Width = TypePic.Height = 60;
            TypePic.SizeMode = PictureBoxSizeMode.Zoom;
            TypePic.Location = new Point(16, 19);
            // A placeholder image; Init replaces it according to DownInfo.Type.
            TypePic.Image = Properties.Resources.v;
            TypePic.MouseDoubleClick += PicDoubleClick;
            this.Controls.Add(TypePic);
            //暂停图标
            DSkinPictureBox Pause = AddPic("暂停图标");
            Pause.Width = Pause.Height = 30;
            Pause.SizeMode = PictureBoxSizeMode.Zoom;
            // The x position is only a starting value, since Reset moves this icon to 20 px left
            // of the delete icon on every resize.
            Pause.Location = new Point(1000, 35);
            Pause.Image = Properties.Resources.d;
            // A click on this icon starts the task, pauses it, or (once the task is complete)
            // deletes it, as PauseOrStart decides.
            Pause.MouseClick += PauseOrStart;
            Pause.Cursor = Cursors.Hand;
            this.Controls.Add(Pause);
            //删除图标 
            DSkinPictureBox Del = AddPic("删除图标");
            Del.Width = Del.Height = 30;
            Del.SizeMode = PictureBoxSizeMode.Zoom;
            Del.Location = new Point(950, 35);
            Del.Image = Properties.Resources.Del;
            // Asks for confirmation, because a mouse click passes a non-null sender.
            Del.MouseClick += DelDownloadingTask;
            Del.Cursor = Cursors.Hand;
            this.Controls.Add(Del);
            //标题
            DSkinLabel Title = AddLabel("标题");
            Title.Location = new Point(100, 19);
            Title.Font = new Font("微软雅黑", 9);
            Title.ForeColor = Color.WhiteSmoke;
            Title.MouseDoubleClick += PicDoubleClick;
            // A click only stores the video page address in PubliConfig.OpenUrl.
            Title.Click += TitleClick;
            Title.Cursor = Cursors.Hand;
            Title.Text = "标题";
            this.Controls.Add(Title);
            //文件目录
            DSkinLabel Local = AddLabel("文件目录");
            Local.Location = new Point(100, 42);
            Local.Font = new Font("微软雅黑", 9);
            Local.Cursor = Cursors.Hand;
            // Opens the folder shown in the label, or selects the expected video file in it if
            // that file exists.
            Local.MouseClick += Local_MouseClick;
            Local.MouseEnter += Label_MouseEnter;
            Local.MouseLeave += Label_MouseLeave;
            Local.ForeColor = Color.Silver;
            Local.Text = "文件目录";
            this.Controls.Add(Local);
            //状态
            Local = AddLabel("状态");
            Local.Location = new Point(100, 60);
            Local.Font = new Font("微软雅黑", 9);
            Local.ForeColor = Color.Silver;
            Local.Text = "等待...";
            Local.MouseDoubleClick += PicDoubleClick;
            // Every status text change saves the whole record, so each progress refresh is saved
            // as well.
            Local.TextChanged += Status_TextChanged;
            this.Controls.Add(Local);
            //错误
            Local = AddLabel("错误");
            // Placed at the same spot as the status label; DelDownloadingTask hides the status
            // label and shows this one.
            Local.Location = new Point(100, 60);
            Local.Font = new Font("微软雅黑", 9);
            Local.ForeColor = Color.Silver;
            Local.Visible = false;
            Local.Text = "发生一些错误";
            Local.MouseDoubleClick += PicDoubleClick;
            this.Controls.Add(Local);

            // Sends the progress bar to the back so the icons and labels are drawn over it.
            this.Controls.Find("下载进度", true)[0].SendToBack();

        }

        /// <summary>
        /// 文件名称
        /// </summary>
        string FilePath
        {
            get
            {
                // Worked out once and then cached. The first read needs Tag to hold a
                // BilibiliPInfo.
                if (_FilePath != "") return _FilePath;
                BilibiliPInfo Info = this.Tag as BilibiliPInfo;
                // The extension is VideoFormat when IsMp4 is set and FlvFormat otherwise; the
                // folder is Info.dirPath.
                _FilePath = NewC.GetFilePath(Info.P, Info.Name, Info.PName, Info.Av, Info.IsMp4 ? PubliConfig.VideoFormat : PubliConfig.FlvFormat, Info.dirPath);
                return _FilePath;
            }
        }

        /// <summary>
        /// 音频的存放地址
        /// </summary>
        string AudioPath
        {
            get
            {
                if (_AudioPath != "") return _AudioPath;
                BilibiliPInfo Info = this.Tag as BilibiliPInfo;
                // Uses the same P, Name, PName, Av and dirPath as FilePath, but with AudioFormat
                // as the extension.
                _AudioPath = NewC.GetFilePath(Info.P, Info.Name, Info.PName, Info.Av, PubliConfig.AudioFormat, Info.dirPath);
                return _AudioPath;
            }
        }
        /// <summary>
        /// 临时视频文件的存放地址
        /// </summary>
        string TempVideoPath
        {
            get
            {
                if (TempPath != "") return TempPath;
                BilibiliPInfo Info = this.Tag as BilibiliPInfo;
                // The same name as FilePath, but placed in PubliConfig.TempDir.
                TempPath = NewC.GetFilePath(Info.P, Info.Name, Info.PName, Info.Av, Info.IsMp4 ? PubliConfig.VideoFormat : PubliConfig.FlvFormat, PubliConfig.TempDir);
                return TempPath;
            }
        }

        /// <summary>
        /// 初始化任务信息
        /// </summary>
        /// <returns></returns>
        public bool Init()
        {
            // Runs only once for each time the caller sets Loading; clearing it here makes any
            // later call return false.
            if (!Loading) return false;
            Loading = false;
            // If a marker file sits in the startup folder, PubliConfig.ForcedEnabled is switched
            // on.
            if (File.Exists(Application.StartupPath + "\\强制窗体在前台.txt"))
            {
                PubliConfig.ForcedEnabled = true;
            }
            if (!string.IsNullOrEmpty(DownInfo.Name))
            {
                // Type 0 gets the video icon, 2 gets the music icon, and any other value gets the
                // picture icon.
                switch (DownInfo.Type)
                {
                    case 0:
                        (this.Controls.Find("类型", true)[0] as DSkinPictureBox).Image = Properties.Resources.video;
                        break;
                    case 2:
                        (this.Controls.Find("类型", true)[0] as DSkinPictureBox).Image = Properties.Resources.Music;
                        break;
                    default:
                        (this.Controls.Find("类型", true)[0] as DSkinPictureBox).Image = Properties.Resources.Pic;
                        break;
                }
                // Tag must hold the BilibiliPInfo before any path property is read, since
                // FilePath, AudioPath and TempVideoPath all cast Tag.
                this.Tag = DownInfo.Pinfo;
                _Name = DownInfo.Name;
                isComplete = DownInfo.isComplete;
                isError = DownInfo.isError;
                DownloadAudio = DownInfo.getAudio;
                // An empty dirPath falls back to PubliConfig.DownloadDir.
                DirPath = string.IsNullOrEmpty(DownInfo.Pinfo.dirPath) ? PubliConfig.DownloadDir : DownInfo.Pinfo.dirPath;
                this.Controls.Find("文件目录", true)[0].Text = DirPath;
                this.Controls.Find("标题", true)[0].Text = NewC.GetFileName(DownInfo.Pinfo);
                // Setting this text fires Status_TextChanged, which saves the record straight
                // back.
                this.Controls.Find("状态", true)[0].Text = DownInfo.SubText;
                // Progress is restored before the state is chosen; an error takes priority over
                // completion.
                SetProgress(DownInfo.Progress);
                if (DownInfo.isError)
                {
                    Error();
                }
                else if (DownInfo.isComplete)
                {
                    DownInfo.isComplete = true;
                    Completed();
                }
                else
                {
                    // A task that is neither errored nor complete is shown as paused. isPause is
                    // still true, so a click or double-click calls Start.
                    ShowPaused();
                }
                return true;
            }
            else return false;


        }
        #region 内部事件
        /// <summary>
        /// 状态标签文本更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Status_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Any failure, such as DownListInfo.Set throwing, is ignored so that a UI update
                // never throws.
                DownInfo.SubText = (sender as DSkinLabel).Text;
                Common.DownListInfo.Set(DownInfo);//保存任务列表
            }
            catch { }

        }
        /// <summary>
        /// 删除当前任务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DelDownloadingTask(object sender, MouseEventArgs e)
        {
            // A delete is refused while audio extraction runs.
            if (isExtractingAudio) return;
            // A null sender means a delete from code, which gets no confirmation; a click asks the
            // user first.
            if (sender == null) sender = this.Controls.Find("删除图标", true)[0];
            else
            {
                if (MessageBox.Show("你确定要删除当前任务?", "询问", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1) != DialogResult.OK) return;
            }
            // A running task's slot is freed by its download thread once it sees the pause flag
            // set below; waiting and paused tasks hold none.
            (sender as DSkinPictureBox).Visible = false;
            // isPause makes a running DownloadFile loop return on its next pass. isError stops
            // child double-clicks from restarting the row.
            isPause = true;
            isWait = false;
            isError = true;
            // The progress bar and pause icon are moved off-screen rather than hidden.
            this.Controls.Find("下载进度", true)[0].Location = new Point(-9999, 0);
            this.Controls.Find("状态", true)[0].Visible = false;
            this.Controls.Find("暂停图标", true)[0].Location = new Point(-9999, 0);
            this.Controls.Find("错误", true)[0].Visible = true;
            // Waits 2 s so the download thread can stop, then deletes the TempDir files that start
            // with "{Cid}_". Each file is tried up to 15 times, 300 ms apart, so one locked file
            // can hold the thread for about 4.5 s.
            new Thread(() =>
            {
                System.Threading.Thread.Sleep(2000);
                int i = 0;
                BilibiliPInfo Info = this.Tag as BilibiliPInfo;
                // Segment files are named Cid_index.ext by DownFile, so this prefix matches every
                // part of this Cid.
                String Name = String.Format("{0}_", Info.Cid);

                DirectoryInfo folder = new DirectoryInfo(PubliConfig.TempDir);
                FileInfo[] fileInfoArr = folder.GetFiles();
                foreach (FileInfo file in fileInfoArr)
                {
                    if (file.Name.StartsWith(Name))
                    {
                        i = 0;
                        while (i < 15)
                        {
                            try
                            {
                                file.Delete();
                            }
                            catch
                            {
                                i++;
                                System.Threading.Thread.Sleep(300);
                                continue;
                            }
                            break;
                        }
                    }
                }

                // Goes back to the UI thread to clear the taskbar and call Del, which removes the
                // saved record and disposes this panel.
                this.Invoke(new System.EventHandler(delegate
                {
                    SetTaskbarProgress(-1, TaskbarProgressBarState.NoProgress);
                    Del();//删除当前任务 
                }));
            }).Start();
        }
        /// <summary>
        /// 打开原视频地址
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TitleClick(object sender, EventArgs e)
        {
            Common.PubliConfig.OpenUrl = string.Format("{0}://www.bilibili.com/video/av{1}", PubliConfig.HttpProt, (this.Tag as BilibiliPInfo).Av);
        }
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="msg"></param>
        private void SetLog(string msg)
        {
            // Needs Tag to be a BilibiliPInfo, as every SetLog caller assumes.
            NewC.SetLog((this.Tag as BilibiliPInfo).Av, (this.Tag as BilibiliPInfo).P, (this.Tag as BilibiliPInfo).Type, msg);
        }
        /// <summary>
        /// 开始执行任务
        /// </summary>
        public void Start()
        {
            // A row built with a Tag but never run through Init gets its folder and title filled
            // in here.
            if (DirPath == "")
            {
                DirPath = string.IsNullOrEmpty((this.Tag as BilibiliPInfo).dirPath) ? PubliConfig.DownloadDir : (this.Tag as BilibiliPInfo).dirPath;
                this.Controls.Find("文件目录", true)[0].Text = DirPath;
                this.Controls.Find("标题", true)[0].Text = NewC.GetFileName(this.Tag as BilibiliPInfo);
            }
            // An errored task always downloads again, even if it was marked complete.
            if (isError) isComplete = false;
            // A completed task is only shown as completed, unless audio extraction is still
            // pending.
            if (isComplete && !DownloadAudio)
            {
                Completed();
            }
            else
            {
                // For example, Name "A" and PName "B" give "A - B" after FormatFileName.
                _Name = string.Format("{0} - {1}", NewC.FormatFileName((this.Tag as BilibiliPInfo).Name), NewC.FormatFileName((this.Tag as BilibiliPInfo).PName));
                DownInfo.Name = _Name;
                DownInfo.FolderPath = DirPath;
                DownInfo.Type = (this.Tag as BilibiliPInfo).Type;
                DownInfo.Pinfo = new BilibiliPInfo()
                {
                    Av = (this.Tag as BilibiliPInfo).Av,
                    Cid = (this.Tag as BilibiliPInfo).Cid,
                    IsMp4 = (this.Tag as BilibiliPInfo).IsMp4,
                    Type = (this.Tag as BilibiliPInfo).Type,
                    Name = (this.Tag as BilibiliPInfo).Name,
                    PName = (this.Tag as BilibiliPInfo).PName,
                    Mp3Url = (this.Tag as BilibiliPInfo).Mp3Url,
                    Qu = (this.Tag as BilibiliPInfo).Qu,
                    dirPath = (this.Tag as BilibiliPInfo).dirPath,
                    P = (this.Tag as BilibiliPInfo).P
                };
                // isPause is cleared before the slot check, so a waiting task counts as running
                // and a click on it pauses it instead of starting it.
                isPause = false;
                (this.Controls.Find("暂停图标", true)[0] as DSkinPictureBox).Image = Properties.Resources.d;
                // When every slot is in use, the task is marked waiting and no thread starts.
                if (PubliConfig.NowTask >= PubliConfig.MaxTask)
                {
                    SetStatus("已超过最大任务数");
                    isWait = true;
                    return;
                }

                // The shared count changes under NowTask_lock because download threads decrement
                // it when they finish.
                lock (Common.PubliConfig.NowTask_lock)
                {
                    Common.PubliConfig.NowTask++;
                }

                isWait = false;
                ParameterizedThreadStart DThreadStart;
                // Type 2 is audio and goes through DownMP3; every other type downloads the video
                // file.
                if ((this.Tag as BilibiliPInfo).Type == 2)
                {
                    DThreadStart = new ParameterizedThreadStart(DownMP3);
                }
                else
                {
                    DThreadStart = new ParameterizedThreadStart(DownFile);
                }

                // Kept in DownThread so that Error can Join this run before it starts a retry.
                DownThread = new Thread(DThreadStart);
                DownThread.Start(this.Tag);
                (this.Controls.Find("下载进度", true)[0] as DSkinPictureBox).BackColor = Common.PubliConfig.DownloadBackColor;
            }
        }

        /// <summary>
        /// Only sets flags and the icon. The running thread sees isPause on its next pass, within
        /// about one second, then updates the status and returns.
        /// </summary>
        public void Pause(object sender)
        {
            isPause = true;
            isWait = false;
            if (sender == null)
            {
                sender = this.Controls.Find("暂停图标", true)[0];
            }
            (sender as DSkinPictureBox).Visible = true;
            (sender as DSkinPictureBox).Image = Properties.Resources.p;
            SetLog("任务已被暂停");
        }

        public void Del(bool disp = true)
        {
            // Removes the saved record first and then tells the active downloader to stop. With
            // disp false the panel is kept and only the record is dropped.
            Common.DownListInfo.Del(DownInfo);
            if (Downloader != null) Downloader.Pause = true;
            if (disp) this.Dispose();//释放内存
        }
        #endregion
        #region 内部 线程回调方法

        /// <summary>
        /// 设置状态文本
        /// </summary>
        private void SetStatus(String e)
        {
            // Control.Invoke runs the delegate on the UI thread and waits for it to finish, so
            // background threads can call this.
            MainThreadAction I;
            I = new MainThreadAction(delegate
            {
                this.Controls.Find("状态", true)[0].Text = e;
            });
            this.Invoke(I);
        }

        /// <summary> 
        /// 设置为下载完成的状态
        /// </summary> 
        private void Completed()
        {
            // Does nothing while DownloadAudio is set, so the video phase of an audio task does
            // not move the row into the completed list.
            if (DownloadAudio) return;
            MainThreadAction I = new MainThreadAction(delegate
            {
                SetProgress(100);
                (this.Controls.Find("暂停图标", true)[0] as DSkinPictureBox).Image = Properties.Resources.Del;
                (this.Controls.Find("暂停图标", true)[0] as DSkinPictureBox).Visible = true;
                (this.Controls.Find("删除图标", true)[0] as DSkinPictureBox).Visible = false;
                // Moves this panel into the control named 已完成列表, looked up from three parents
                // above. This relies on that nesting depth.
                this.Parent = this.Parent.Parent.Parent.Controls.Find("已完成列表", true)[0];
                SetTaskbarProgress(0, TaskbarProgressBarState.NoProgress);
            });
            this.Invoke(I);
        }

        /// <summary>
        /// 视频下载
        /// </summary>
        /// <param name="e">视频信息</param>
        private void DownFile(object e)
        {
            try
            {
                SetStatus("正在分析视频链接");
                // When an audio task is run again and the video already exists, the file is copied
                // to the temp path and marked complete with no network access. The finally block
                // still frees the slot.
                if (DownloadAudio && File.Exists(this.FilePath))
                {
                    File.Copy(this.FilePath, TempVideoPath, true);
                    isComplete = true;
                    DownInfo.isComplete = true;
                    isError = false;
                    isPause = false;
                    return;
                }
                SetTaskbarProgress(-1, TaskbarProgressBarState.Indeterminate);
                this.SetLog("开始检查文件大小");
                BilibiliPInfo Info = e as BilibiliPInfo;
                // Returns the list of segments for this entry; each segment has its own URL array.
                bilibiliDownInfo PlayInfo = Bilibili.GetDownInfo(Info);
                // Zero segments puts the row into its error state and tells the user to restart.
                if (PlayInfo.Durls.Count == 0)
                {
                    this.SetLog(String.Format("无法下载音频文件", "文件大小为0KB"));
                    MainThreadAction I = new MainThreadAction(delegate
                    {
                        isPause = true;
                        isWait = false;
                        (this.Controls.Find("暂停图标", true)[0] as DSkinPictureBox).Visible = true;
                        (this.Controls.Find("暂停图标", true)[0] as DSkinPictureBox).Image = Properties.Resources.p;
                        (this.Controls.Find("下载进度", true)[0] as DSkinPictureBox).BackColor = Common.PubliConfig.DownloadBackColor_Error;//设置为暂停颜色
                        Error("");
                    });
                    Invoke(I);
                    MessageBox.Show("链接服务器失败,请重新开始任务尝试", "错误");
                }

                // Several segments are downloaded one after another into TempDir, then merged into
                // one file.
                if (PlayInfo.Durls.Count > 1)
                {
                    this.SetLog("分段视频,创建链接");
                    StringBuilder mergeInputs = new StringBuilder();
                    List<string> files = new List<string>();
                    int i = 0;//当前段数
                    long LenCount = 0;//文件大小
                    foreach (Mode.DownInfoDurl Item in PlayInfo.Durls)
                    {
                        // Checked between segments; a pause returns before the merge, and the
                        // finally block frees the slot.
                        if (isPause) return;
                        // For example, Cid 12345 and part 2 give TempDir\12345_2.flv when IsMp4 is
                        // false.
                        string partPath = String.Format(@"{0}\{1}_{2}.{3}",
                            Common.PubliConfig.TempDir,
                            Info.Cid,
                            ++i,
                            ((this.Tag as BilibiliPInfo).IsMp4 ? PubliConfig.VideoFormat : PubliConfig.FlvFormat));
                        // Each part is added as -iE"path" with no separator; the whole string is
                        // what Cffmpeg.Merge receives.
                        mergeInputs.Append(string.Format("-iE\"{0}\"", partPath));//拼接地址
                        files.Add(partPath);
                        SetLog(String.Format("分段文件存放位置:{0}", partPath));

                        // Passing the part number and the total lets the progress bar show overall
                        // progress. The returned sizes are added up for Merge.
                        LenCount += DownloadFile(Item.Urls, partPath, Info.Cid, i, PlayInfo.Durls.Count);//分段文件下载
                    }
                    if (!isPause)
                    {
                        this.Invoke(new System.EventHandler(delegate
                        {
                            this.Controls.Find("状态", true)[0].Text = "文件下载完成，删除临时文件..";
                        }));
                        // An audio task merges into the temp video path, which DownloadWithAudio
                        // extracts from later.
                        Common.Cffmpeg.Merge(mergeInputs.ToString(), (DownloadAudio ? TempVideoPath : this.FilePath), LenCount);
                        // Video tasks with AutoFlvToMp4 are converted and ".mp4" is appended:
                        // "x.flv" is recorded as "x.flv.mp4".
                        if (DownInfo.Type == 0 && PubliConfig.AutoFlvToMp4)
                        {
                            this.SetLog("已启动精灵内置flv转Mp4格式模块");
                            this.Invoke(new System.EventHandler(delegate
                            {
                                this.Controls.Find("状态", true)[0].Text = "文件下载完成，转码Mp4格式中..";
                            }));
                            Common.Cffmpeg.FlvToMp4(FilePath);
                            DownInfo.Path = this.FilePath + ".mp4";
                        }
                        else
                        {
                            this.DownInfo.Path = this.FilePath;
                        }
                        // Barrage comments are fetched only for tasks that keep the video.
                        if (!DownloadAudio)
                        {
                            this.DownXmlBarrage(Info.Cid, DownInfo.Path);
                        }

                        isComplete = true;
                        this.DownInfo.isComplete = true;
                        // Saved here: the status may already read 任务完成, and then no change saves it.
                        Common.DownListInfo.Set(DownInfo);//保存任务列表
                        MainThreadAction Done = new MainThreadAction(delegate
                        {
                            AllCompleted();
                            this.Controls.Find("状态", true)[0].Text = "任务完成";
                            (this.Controls.Find("暂停图标", true)[0] as DSkinPictureBox).Image = Properties.Resources.Del;
                            (this.Controls.Find("暂停图标", true)[0] as DSkinPictureBox).Visible = true;
                            (this.Controls.Find("删除图标", true)[0] as DSkinPictureBox).Visible = false;
                            this.Parent = this.Parent.Parent.Parent.Controls.Find("已完成列表", true)[0];
                        });
                        this.Invoke(Done);
                        //删除垃圾数据
                        foreach (string item in files)
                        {
                            try
                            {
                                // Each part is deleted on its own; a part that cannot be deleted
                                // is left and the rest still go.
                                File.Delete(item);
                            }
                            catch { }
                        }
                    }
                }
                else if (PlayInfo.Durls.Count == 1)
                {
                    // A single segment is written straight to its final path, and DownloadFile
                    // finishes the task itself because MaxDurls is 0.
                    this.SetLog("非分段视频,开始下载");
                    DownloadFile(PlayInfo.Durls[0].Urls, DownloadAudio ? TempVideoPath : this.FilePath, Info.Cid);
                }
            }
            catch (Exception ex)
            {
                // A running task shows why it stopped; a paused, deleted or closed one ends quietly.
                if (!isPause && !IsDisposed)
                {
                    // Setting isPause first keeps any later segment or step from running.
                    isPause = true;
                    Error(ex.Message);
                }
            }
            finally
            {
                // Runs on every way out of the method, including the pause return and the copy
                // shortcut, so the slot taken in Start or in an Error retry is always given back.
                this.SetLog("关闭任务中..");
                // The count is checked and decremented under the lock, so it never goes below 0.
                lock (Common.PubliConfig.NowTask_lock)
                {
                    if (Common.PubliConfig.NowTask > 0) Common.PubliConfig.NowTask--;
                }

            }
        }

        /// <summary>
        /// 音频下载
        /// </summary>
        /// <param name="e"></param>
        private void DownMP3(object e)
        {
            this.SetLog("正在分析音频链接");
            Mode.BilibiliPInfo Info = e as Mode.BilibiliPInfo;
            // The direct audio link is used only when it is non-empty and reports a positive
            // length; otherwise the audio is extracted from the video.
            if (Info.Mp3Url != "" && NewC.GetFileLength(Info.Mp3Url) > 0)
            {
                FileInfo File = new FileInfo(this.FilePath);
                string audioPath = File.FullName;
                // For example, D:\v\a.flv with AudioFormat "mp3" becomes D:\v\a.COVER.mp3.
                audioPath = audioPath.Replace(File.Extension, ".COVER." + PubliConfig.AudioFormat);
                DownInfo.Path = audioPath;
                // Set before the download so that its completion records the audio file as the
                // task's path.
                _FilePath = audioPath;
                // MaxDurls is 0 here, so DownloadFile runs the completion steps itself once the
                // transfer ends.
                DownloadFile(new string[] { Info.Mp3Url }, audioPath, Info.Cid);
                // A paused or failed download keeps its own status.
                if (isComplete) this.Invoke(new System.EventHandler(delegate
                {
                    this.Controls.Find("状态", true)[0].Text = "任务完成";
                }));
                // This branch frees its own slot because it does not go through DownFile, which
                // frees it for the fallback branch.
                lock (Common.PubliConfig.NowTask_lock)
                {
                    if (Common.PubliConfig.NowTask > 0) Common.PubliConfig.NowTask--;
                }
            }
            else
            {
                this.DownloadWithAudio(Info);
            }
        }

        /// <summary>
        /// 下载音频文件
        /// </summary>
        /// <param name="Info"></param>
        private void DownloadWithAudio(BilibiliPInfo Info)
        {
            // getAudio is saved with the record so a restored task still knows it has to extract
            // audio.
            DownInfo.getAudio = true;
            DownloadAudio = true;
            this.Invoke(new System.EventHandler(delegate
            {
                this.Controls.Find("状态", true)[0].Text = "正在获取视频信息";
            }));
            // Runs synchronously on this thread. With DownloadAudio set, the video goes to
            // TempVideoPath and the completion UI is held back.
            DownFile(this.Tag);
            // Extraction goes ahead only after a video download that finished, was not paused and
            // did not fail.
            if (isComplete && !isPause && !isError)
            {
                // isExtractingAudio blocks delete, pause and double-click while the extraction runs.
                isExtractingAudio = true;
                this.Invoke(new System.EventHandler(delegate
                {
                    this.Controls.Find("状态", true)[0].Text = "正在合并音频和视频文件..";
                }));
                SetLog("开始合并音频文件与视频文件");
                MainThreadAction I = new MainThreadAction(delegate
                {
                    this.Controls.Find("暂停图标", true)[0].Visible = false;
                    this.Controls.Find("删除图标", true)[0].Visible = false;
                });
                this.Invoke(I);
                FileInfo TempInfo = new FileInfo(TempVideoPath);
                // The temp file length is passed along with both paths.
                Common.Cffmpeg.GetAudio(TempVideoPath, AudioPath, TempInfo.Length);
                try
                {
                    if (File.Exists(TempVideoPath))
                        File.Delete(TempVideoPath);
                }
                catch { }

                // Switches the task to the audio file, so completion, double-click and the saved
                // record all point to it.
                _FilePath = AudioPath;
                DownInfo.getAudio = false;
                this.DownloadAudio = false;
                isExtractingAudio = false;
                // Completed only acts once DownloadAudio is false, which is why the flag is
                // cleared first.
                Completed();
                DownInfo.Path = _FilePath;
                Common.DownListInfo.Set(DownInfo);//保存任务列表
                SetStatus("音频提取完成");
                AllCompleted();
            }

        }
        /// <summary>
        /// 下载ASS弹幕文件
        /// </summary>
        /// <param name="CID"></param>
        /// <param name="VideoFilePath"></param>
        public void DownXmlBarrage(int CID, string VideoFilePath)
        {
            // Does nothing when barrage download is turned off in the settings.
            if (!Common.PubliConfig.GetBarrage) return;
            this.Invoke(new System.EventHandler(delegate
            {
                this.Controls.Find("状态", true)[0].Text = "正在下载弹幕..";
            }));
            // The comment list is fetched by CID from PubliConfig.ApiUrl.
            string XmlURL = string.Format("{0}x/v1/dm/list.so?oid={1}", Common.PubliConfig.ApiUrl, CID);
            string xml = Common.NewC.GET_HTTP(XmlURL, "", false);
            FileInfo FileInfo = new FileInfo(VideoFilePath);
            // Only the last extension is replaced: "a.flv.mp4" gives "a.flv.xml" and "a.flv.ass".
            string Filedanmu = VideoFilePath.Substring(0, VideoFilePath.Length - FileInfo.Extension.Length) + ".xml";
            string Fileass = VideoFilePath.Substring(0, VideoFilePath.Length - FileInfo.Extension.Length) + ".ass";
            File.WriteAllText(Filedanmu, xml, Encoding.UTF8);//写入弹幕文件
            // Waits for the converter to exit before the status changes to 任务完成.
            GetAss(Filedanmu);//转为Ass弹幕文件
            this.Invoke(new System.EventHandler(delegate
            {
                this.Controls.Find("状态", true)[0].Text = "任务完成";
            }));
        }

        public void GetAss(string XmlPath)
        {
            try
            {
                // Runs the external converter hidden, with the quoted XML path, and waits for it
                // to exit. Any failure, such as the program being missing, is ignored.
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = Common.PubliConfig.Danmu2AssFilePath;
                    process.StartInfo.Arguments = string.Format("\"{0}\"", XmlPath);
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.Start();
                    process.WaitForExit();
                }
            }
            catch { }
        }
        /// <summary> 
        /// 所有下载完成后的处理方法
        /// </summary> 
        private void AllCompleted()
        {
            // Falls back to the cached file path when no path has been recorded yet.
            if (string.IsNullOrEmpty(DownInfo.Path)) DownInfo.Path = _FilePath;
            MainThreadAction I = new MainThreadAction(delegate
            {
                // The sound and the tip window are skipped while DownloadAudio is set;
                // DownloadWithAudio clears it before calling this.
                if (PubliConfig.PlayDownedSound && !DownloadAudio)
                {
                    SoundPlayer player = new SoundPlayer(Properties.Resources.mp3);
                    player.Play();
                }
                //显示下载完成提示
                if (PubliConfig.ShowDownTips && !DownloadAudio)
                {
                    // The tip window gets the final path, every speed sample, the tick count and
                    // the display name.
                    Tips win = new Tips();
                    win.FilePath = DownInfo.Path;
                    win.SpeedList = this.AllSpeed;
                    win.Time = this.DownTime;
                    win._Name = this._Name;
                    win.Show();
                }
            });
            this.Invoke(I);
        }

        /// <summary> 
        /// 下载过程中发生错误后，显示错误的原因
        /// </summary> 
        /// <param name="ErrorMsg">错误原因</param>
        private void Error(string ErrorMsg = "")
        {
            BilibiliPInfo Info = this.Tag as BilibiliPInfo;
            // A region-restriction error on a task with no Provinces yet looks up provinces and
            // retries instead of showing the error.
            if (ErrorMsg == Common.Language.GetMsg("地区限制") && string.IsNullOrEmpty(Info.Provinces))
            {
                Info.Provinces = Common.NewC.GetProvinces(Info.Name);
                if (Info.Provinces == "")
                {
                    // When no province is found, the value falls back to PinYinConverter.Get of
                    // 北京.
                    Info.Provinces = Common.PinYinConverter.Get("北京");
                }
                // The failed run stops on its pause flag and frees its slot; the retry waits for it
                // to end, then takes a slot of its own.
                Thread Failed = DownThread;
                ParameterizedThreadStart DThreadStart = new ParameterizedThreadStart(delegate (object o)
                {
                    Failed.Join();
                    isPause = false;
                    lock (Common.PubliConfig.NowTask_lock)
                    {
                        Common.PubliConfig.NowTask++;
                    }
                    DownFile(o);
                });
                DownThread = new Thread(DThreadStart);
                DownThread.Start(this.Tag);
            }
            else
            {
                MainThreadAction I = new MainThreadAction(delegate
                {
                    // The localized prefix is followed by the message; an empty message leaves
                    // only the prefix.
                    this.Controls.Find("状态", true)[0].Text = string.Format("{0}{1}", Common.Language.GetMsg("发生错误，错误原因:"), ErrorMsg);
                    (this.Controls.Find("暂停图标", true)[0] as DSkinPictureBox).Image = Properties.Resources.p;
                    (this.Controls.Find("下载进度", true)[0] as DSkinPictureBox).BackColor = Common.PubliConfig.DownloadBackColor_Error;//设置为暂停颜色
                    this.Controls.Find("暂停图标", true)[0].Visible = true;
                    // Error can be called from the UI thread, as DownloadFile does; Invoke then
                    // runs the delegate right away.
                    SetTaskbarProgress(-1, TaskbarProgressBarState.Error);
                });
                this.Invoke(I);
            }
        }
        /// <summary> 
        /// 显示为已暂停的状态
        /// </summary> 
        private void ShowPaused()
        {
            MainThreadAction I = new MainThreadAction(delegate
            {
                (this.Controls.Find("暂停图标", true)[0] as DSkinPictureBox).Image = Properties.Resources.p;
                this.Controls.Find("暂停图标", true)[0].Visible = true;
                // Any UI that would show as paused also updates the taskbar.
                SetTaskbarProgress(-1, TaskbarProgressBarState.Paused);
            });
            this.Invoke(I);
        }

        #endregion
        #region 下载方法

        /// <summary>
        /// 下载指定地址的文件
        /// </summary>
        /// <param name="Url">文件地址</param>
        /// <param name="FilePath">存放地址</param>
        long DownloadFile(string[] Url, string FilePath, int CID, int Now = 0, int MaxDurls = 0)
        {
            // The size at the previous refresh; the speed is the difference from it.
            double LastLength = 0;
            string Progress = "";
            double NowLength = 0;
            double AllLength = 0;
            double Speed = 0;
            // Counts refreshes whose averaged speed was at or below 10240 while the download was
            // running and not merging.
            int LowSpeedNum = 0;//低速次数 
            // A new downloader is made for each file or segment. Now is the part number, and
            // MaxDurls is 0 for a single file.
            this.Downloader = new NewMultiThreadDownload(0, Url, FilePath, CID, Now, this.Tag as BilibiliPInfo);
            this.Downloader.Start();
            // Polls about once a second until the downloader reports that it is complete.
            while (this.Downloader.IsComplete == false)
            {
                // On pause, the downloader is stopped, its error flag is recorded, the status is
                // drawn one last time and 0 is returned, so a paused part adds nothing to
                // LenCount.
                if (this.isPause)
                {
                    this.Downloader.Pause = this.isPause;
                    this.DownInfo.isError = this.Downloader.Error;
                    MainThreadAction I = new MainThreadAction(delegate
                    {
                        // The MB conversions cancel out: 5 MB of 20 MB gives "25".
                        Progress = ((this.Downloader.DownloadSize / 1024.00) / 1024) / (this.Downloader.FileSize / 1024.00 / 1024) * 100 + "";
                        NowLength = this.Downloader.DownloadSize;
                        AllLength = this.Downloader.FileSize;
                        this.Controls.Find("状态", true)[0].Text = string.Format("已下载:{0}/{1},{2}%{3}", Common.NewC.FormatSize(NowLength), Common.NewC.FormatSize(AllLength), Progress, isPause ? "  (已暂停)" : "");
                        // For segments the bar shows overall progress: part 2 of 4 at 50% gives
                        // 25·1 + 25·0.5 = 37.5.
                        if (MaxDurls == 0)
                            SetProgress(Convert.ToDouble(Progress));
                        else
                            SetProgress((100.0 / MaxDurls) * (Now - 1) + (100.0 / MaxDurls) * (Convert.ToDouble(Progress) / 100));
                        ShowPaused();
                        SetLog("  (已暂停)");
                    });
                    Invoke(I);
                    return 0;
                }

                // Runs on the UI thread, and any exception in the refresh is ignored so the loop
                // carries on.
                MainThreadAction Refresh = new MainThreadAction(delegate
                {
                    try
                    {
                        // Nothing is drawn until the total size is known, which avoids dividing by
                        // zero.
                        if (Downloader.FileSize > 0)
                        {
                            Progress = ((this.Downloader.DownloadSize / 1024.00) / 1024) / (this.Downloader.FileSize / 1024.00 / 1024) * 100 + "";
                            NowLength = this.Downloader.DownloadSize;
                            // Averages the growth since the last refresh over the last 15
                            // refreshes; for example, differences of 100 and 300 average to 200.
                            Speed = GetAverageSpeed(NowLength - LastLength, 15);//获得15次数据平均速度
                            AllSpeed.Add(Speed);
                            if (Speed <= 10240 && (!isPause && !Downloader.merge)) LowSpeedNum++;
                            this.Controls.Find("状态", true)[0].Text =
                            string.Format(@"{0}已下载:{1}/{2}  速度:{3}/S  {4}%{5}{6}",
                            (MaxDurls > 0 ? string.Format("分段下载 第({0}/{1})..", Now, MaxDurls) : ""),
                            Common.NewC.FormatSize(NowLength),
                            Common.NewC.FormatSize(Downloader.FileSize),
                            Common.NewC.FormatSize(Speed),
                            Progress,
                            isPause && LowSpeedNum < 3 ? "  (中途以暂停)" : "",
                            PubliConfig.Debug ? "  速度低于限制次数:" + LowSpeedNum + "次" : ""
                            );
                            //显示回传
                            if (MaxDurls == 0)
                                SetProgress(Convert.ToDouble(Progress));
                            else
                                SetProgress((100.0 / MaxDurls) * (Now - 1) + (100.0 / MaxDurls) * (Convert.ToDouble(Progress) / 100));
                            // LastLength moves only when a refresh was drawn, so the next
                            // difference covers all growth since then.
                            LastLength = NowLength;

                        }
                    }
                    catch
                    {
                    }
                });
                //显示进度
                Invoke(Refresh);
                this.DownTime++;
                System.Threading.Thread.Sleep(1000);
            }
            // A failed downloader marks the task errored, stops further segments and shows the
            // reason.
            if (Downloader.Error)
            {
                this.DownInfo.isError = true;
                // A failed download is also marked complete in the saved record; isPause stops the
                // segment loop in DownFile from starting the next part.
                this.DownInfo.isComplete = true;
                this.isPause = true;
                MainThreadAction I = new MainThreadAction(delegate
                {
                    Error(Downloader.ErrorStr);
                });
                Invoke(I);
                // Returns the bytes downloaded so far, even on failure.
                return Downloader.DownloadSize;
            }
            else
            {
                this.DownInfo.isError = false;
                MainThreadAction I = new MainThreadAction(delegate
                {
                    try
                    {
                        if (Downloader.FileSize > 0)
                        {
                            // When not paused, a finished download shows "100" whatever the size
                            // ratio.
                            Progress = this.isPause ? ((this.Downloader.DownloadSize / 1024.00) / 1024) / (this.Downloader.FileSize / 1024.00 / 1024) * 100 + "" : "100";
                            NowLength = this.Downloader.DownloadSize;
                            AllLength = this.Downloader.FileSize;
                            this.Controls.Find("状态", true)[0].Text = string.Format("已下载:{0}/{1},{2}%{3}", Common.NewC.FormatSize(NowLength), Common.NewC.FormatSize(AllLength), Progress, isPause ? "  (已暂停)" : "");
                            if (MaxDurls == 0)
                                SetProgress(Convert.ToDouble(Progress));
                            else
                                SetProgress((100.0 / MaxDurls) * (Now - 1) + (100.0 / MaxDurls) * (Convert.ToDouble(Progress) / 100));
                            if (this.isPause)
                            {
                                (this.Controls.Find("暂停图标", true)[0] as DSkinPictureBox).Image = Properties.Resources.p;
                                this.Controls.Find("暂停图标", true)[0].Visible = true;
                            }
                            else if (MaxDurls == 0)
                            {

                                // AllCompleted runs before isComplete is set and before the
                                // conversion, so the tip window shows the path known at that
                                // moment.
                                AllCompleted();
                                // Set after AllCompleted and before any conversion, so a
                                // double-click during conversion treats the task as complete.
                                this.isComplete = true;
                                if (this.DownInfo.Type == 0 && PubliConfig.AutoFlvToMp4)
                                {
                                    this.SetLog("已启动精灵内置flv转Mp4格式模块");
                                    this.Controls.Find("状态", true)[0].Text = "文件下载完成，转码Mp4格式中..";
                                    // The conversion runs synchronously on the UI thread, inside
                                    // this Invoke.
                                    Common.Cffmpeg.FlvToMp4(this.FilePath);
                                    DownInfo.Path = this.FilePath + ".mp4";
                                    this.Controls.Find("状态", true)[0].Text = "任务完成";
                                }
                                else
                                {
                                    // An audio task records the temp video, which
                                    // DownloadWithAudio extracts from next.
                                    DownInfo.Path = this.DownloadAudio ? TempVideoPath : this.FilePath;
                                    Common.DownListInfo.Set(DownInfo);//保存任务列表
                                }
                                if (!isPause)
                                {
                                    this.DownXmlBarrage(DownInfo.Pinfo.Cid, DownInfo.Path);
                                }
                                // Completed is called on the UI thread here, so its Invoke runs
                                // straight away; while DownloadAudio is set it does nothing.
                                this.Completed();
                                this.DownInfo.isComplete = true;
                                Common.DownListInfo.Set(DownInfo);//保存任务列表
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        this.SetLog(string.Format("发生错误,错误原因{0}", e.Message));
                    }
                });
                Invoke(I);
                // Returns the downloaded size, which DownFile adds up for Merge.
                return Downloader.DownloadSize;
            }


        }
        #endregion

        #region 任务的界面控件方法
        /// <summary>
        /// 设置下载的进度(0-100)
        /// </summary>
        /// <param name="Value"></param>
        public void SetProgress(double Value = 0)
        {
            // A value of zero or less redraws at the last positive progress, which is how Reset
            // redraws the bar after a resize.
            if (Value > 0) newProg = Value;
            else Value = newProg;
            DSkinPictureBox Progress = this.Controls.Find("下载进度", true)[0] as DSkinPictureBox;
            Progress.Visible = Value != 0;
            // For example, 40 on an 800 px wide panel gives a 320 px bar.
            Progress.Width = (int)(this.Width * (Value / 100));
            DownInfo.Progress = Value;
            SetTaskbarProgress((int)Value, TaskbarProgressBarState.Normal);
        }

        /// <summary>
        /// 设置任务栏进度
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="State"></param>
        private void SetTaskbarProgress(int Value, TaskbarProgressBarState State)
        {
            try
            {
                // Throws below Windows 7; the catch turns the whole method into a no-op there.
                CoreHelpers.ThrowIfNotWin7();
                TaskbarManager.Instance.SetProgressState(State);
                // Values from 0 to 99 are shown; 100 and negative values clear the taskbar
                // progress.
                if (Value >= 0 && Value < 100)
                    TaskbarManager.Instance.SetProgressValue(Value, 100);
                else
                {
                    TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.NoProgress);
                }
            }
            catch { }
        }

        /// <summary>
        /// 获取平均速度
        /// </summary>
        /// <param name="Number">传入的数据</param>
        /// <param name="Time">计算次数</param>
        /// <returns></returns>
        private double GetAverageSpeed(double Number, int Time = 15)
        {
            // Keeps at most Time samples by dropping the oldest, then returns their mean; with
            // Time 15, the 16th sample pushes out the first.
            tmpSpeed.Add(Number);
            if (tmpSpeed.Count > Time)
            {
                tmpSpeed.RemoveAt(0);
            }
            double sum = 0;
            foreach (double sample in tmpSpeed)
            {
                sum += sample;
            }
            return sum / tmpSpeed.Count;
        }

        #endregion

        #region 内部方法

        /// <summary>
        /// 重新排列图标位置
        /// </summary>
        private void Reset()
        {
            try
            {
                // For example, a width of 1100 and 30 px icons put the delete icon at 1060 and the
                // pause icon at 1010.
                int DelLeft = this.Width - this.Controls.Find("删除图标", true)[0].Width - 10;
                this.Controls.Find("删除图标", true)[0].Left = DelLeft;
                this.Controls.Find("暂停图标", true)[0].Left = DelLeft - this.Controls.Find("暂停图标", true)[0].Width - 20;
                // Passing 0 redraws the bar at its last value for the new width.
                SetProgress(0);
            }
            catch { }
        }

        //大小更改
        protected override void OnSizeChanged(EventArgs e)
        {
            // Keeps the progress bar as tall as the panel.
            this.Controls.Find("下载进度", true)[0].Height = this.Height;
            base.OnSizeChanged(e);
        }

        //鼠标进入
        protected override void OnMouseEnter(EventArgs e)
        {
            // LowProfile uses solid greys; otherwise a translucent blue shows hover and press.
            this.BackColor = Common.PubliConfig.LowProfile ? Color.FromArgb(150, 150, 150) : Color.FromArgb(50, 213, 232, 244);
            base.OnMouseEnter(e);
        }
        //鼠标离开
        protected override void OnMouseLeave(EventArgs e)
        {
            this.BackColor = Common.PubliConfig.LowProfile ? Color.FromArgb(128, 128, 128) : Color.Transparent;
            base.OnMouseLeave(e);
        }
        //鼠标按下
        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.BackColor = Common.PubliConfig.LowProfile ? Color.FromArgb(165, 165, 165) : Color.FromArgb(80, 213, 232, 244);
            base.OnMouseDown(e);
        }
        //鼠标松开
        protected override void OnMouseUp(MouseEventArgs e)
        {
            this.BackColor = Common.PubliConfig.LowProfile ? Color.FromArgb(150, 150, 150) : Color.FromArgb(50, 213, 232, 244);
            base.OnMouseUp(e);
        }
        //鼠标双击
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            try
            {
                // Right-button double-clicks, and any double-click during extraction, are ignored.
                if (e.Button == MouseButtons.Right || isExtractingAudio) return;
            }
            catch
            { }
            // A task that finished cleanly opens its file. It tries the recorded path first, then
            // the audio or video path according to Type.
            if (isComplete && !isError && !DownloadAudio)
            {
                if (!string.IsNullOrEmpty(DownInfo.Path) && File.Exists(DownInfo.Path))
                {
                    System.Diagnostics.Process.Start(DownInfo.Path);
                }
                else if (File.Exists(FilePath) || File.Exists(AudioPath))
                {
                    System.Diagnostics.Process.Start(DownInfo.Type == 2 ? AudioPath : FilePath);
                }
            }
            else
            {
                // Any other task toggles between start and pause, as a click on the pause icon
                // does.
                PauseOrStart(this.Controls.Find("暂停图标", true)[0], null);
            }

            base.OnMouseDoubleClick(e);
        }
        //更改大小时触发
        private void Download_Resize(object sender, EventArgs e)
        {
            Reset();
        }

        #endregion

        #region 任务的界面事件
        //子控件的双击
        private void PicDoubleClick(object sender, MouseEventArgs e)
        {
            // Child controls of an errored row ignore double-clicks; the panel's own override
            // still handles them.
            if (isError) return;
            try
            {
                if (e.Button == MouseButtons.Right) return;
            }
            catch
            { }
            OnMouseDoubleClick(e);
        }

        //暂停并开始的事件
        public void PauseOrStart(object sender, MouseEventArgs e)
        {
            // A call from code passes a null sender, which means the pause icon, and a null e.
            if (sender == null) sender = this.Controls.Find("暂停图标", true)[0];
            try
            {
                if ((e != null && e.Button == MouseButtons.Right) ||
                isExtractingAudio) return;
            }
            catch
            {

            }
            // A task that completed cleanly shows the delete image on this icon, so a click on it
            // deletes the row.
            if (isComplete && !DownloadAudio && !DownInfo.isError)
            {
                Del();
            }
            else
            {
                // Start is used both to resume and to retry, since it clears isComplete for
                // errored tasks.
                if (isPause) Start();
                else Pause(sender);
            }
        }

        //标签失去焦点时触发
        private void Label_MouseLeave(object sender, EventArgs e)
        {
            (sender as DSkinLabel).Font = new Font("微软雅黑", 9);
        }
        //标签获得焦点时触发
        private void Label_MouseEnter(object sender, EventArgs e)
        {
            (sender as DSkinLabel).Font = new Font("微软雅黑", 9, FontStyle.Underline);
        }
        //文件目录被点击时的事件 
        private void Local_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                try
                {
                    if (e.Button == MouseButtons.Right) return;
                }
                catch
                { }

                BilibiliPInfo Info = this.Tag as BilibiliPInfo;
                // Rebuilds the expected file name in the label's folder; for example, Name "A",
                // PName "B", Av 1, P 2 and flv give "A - B.av(1)第(2).flv".
                String filePath = (sender as DSkinLabel).Text + string.Format(@"\{0} - {1}.av({2})第({3}).{4}", NewC.FormatFileName(Info.Name), NewC.FormatFileName(Info.PName), Info.Av, Info.P, Info.IsMp4 ? PubliConfig.VideoFormat : PubliConfig.FlvFormat);
                // Selects the file in Explorer when it exists; otherwise opens the folder itself.
                if (File.Exists(filePath)) System.Diagnostics.Process.Start("explorer.exe", " /select," + filePath + "");
                else System.Diagnostics.Process.Start((sender as DSkinLabel).Text);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing folder, is shown to the user.
                MessageBox.Show(ex.ToString());
            }
        }
        #endregion
        #region 创建控件
        //创建图片控件
        private DSkinPictureBox AddPic(string Name)
        {
            // Mouse events are forwarded so that hovering or pressing a child control highlights
            // the whole row.
            DSkinPictureBox Return = new DSkinPictureBox();
            Return.Name = Name;
            Return.MouseEnter += OnLabelEnter;
            Return.MouseLeave += OnLabelLeave;
            Return.MouseDown += OnPanelDown;
            Return.MouseUp += OnLabelUp;
            return Return;
        }
        //创建标签控件
        private DSkinLabel AddLabel(string Name)
        {
            // Gets the same forwarding as AddPic, so labels also highlight the row.
            DSkinLabel Return = new DSkinLabel();
            Return.Name = Name;
            Return.MouseEnter += OnLabelEnter;
            Return.MouseLeave += OnLabelLeave;
            Return.MouseDown += OnPanelDown;
            Return.MouseUp += OnLabelUp;
            return Return;
        }

        /// <summary>
        /// These forwarders pass child events to the panel's own overrides, which set the row's
        /// background colour.
        /// </summary>
        private void OnLabelUp(object sender, MouseEventArgs e)
        {
            OnMouseUp(e);
        }
        private void OnPanelDown(object sender, MouseEventArgs e)
        {
            OnMouseDown(e);
        }
        private void OnLabelLeave(object sender, EventArgs e)
        {
            OnMouseLeave(e);
        }
        private void OnLabelEnter(object sender, EventArgs e)
        {
            OnMouseEnter(e);
        }
        #endregion

        #region 回收处理

        /// <summary>
        /// 内部容器
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// 右键菜单
        /// </summary>
        private DSkinContextMenuStrip RightMenu;
        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; child controls go through the base
            // Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 窗体控件创建初始化
        /// </summary>
        private void InitializeComponent()
        {
            this.RightMenu = new DSkinContextMenuStrip();
            this.SuspendLayout();
            this.RightMenu.Arrow = System.Drawing.Color.Black;
            this.RightMenu.Back = System.Drawing.Color.White;
            this.RightMenu.BackRadius = 4;
            this.RightMenu.Base = System.Drawing.Color.FromArgb(((int)(((byte)(105)))), ((int)(((byte)(200)))), ((int)(((byte)(254)))));
            this.RightMenu.DropDownImageSeparator = System.Drawing.Color.FromArgb(((int)(((byte)(197)))), ((int)(((byte)(197)))), ((int)(((byte)(197)))));
            this.RightMenu.Fore = System.Drawing.Color.Black;
            this.RightMenu.HoverFore = System.Drawing.Color.White;
            this.RightMenu.ItemAnamorphosis = true;
            this.RightMenu.ItemBorder = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(148)))), ((int)(((byte)(212)))));
            this.RightMenu.ItemBorderShow = true;
            this.RightMenu.ItemHover = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(148)))), ((int)(((byte)(212)))));
            this.RightMenu.ItemPressed = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(148)))), ((int)(((byte)(212)))));
            this.RightMenu.ItemRadius = 4;
            this.RightMenu.ItemRadiusStyle = DSkin.Common.RoundStyle.All;
            this.RightMenu.ItemSplitter = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(148)))), ((int)(((byte)(212)))));
            this.RightMenu.Name = "右键菜单";
            this.RightMenu.RadiusStyle = DSkin.Common.RoundStyle.All;
            this.RightMenu.Size = new System.Drawing.Size(61, 4);
            this.RightMenu.SkinAllColor = true;
            this.RightMenu.TitleAnamorphosis = true;
            this.RightMenu.TitleColor = System.Drawing.Color.FromArgb(((int)(((byte)(209)))), ((int)(((byte)(228)))), ((int)(((byte)(236)))));
            this.RightMenu.TitleRadius = 4;
            this.RightMenu.TitleRadiusStyle = DSkin.Common.RoundStyle.All;
            this.Resize += new System.EventHandler(this.Download_Resize);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// A parameterless delegate used to hand closures to Control.Invoke.
        /// </summary>
        private delegate void MainThreadAction();
    }
}
