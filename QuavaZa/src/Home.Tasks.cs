using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Common;
using Control;
using DSkin.DirectUI;

namespace QuavaZa
{
    public partial class Home
    {
        /// <summary>
        /// 设置页的选项(设置本身在 PubliConfig 载入时读自设置文件)
        /// </summary>
        private void LoadConfig()
        {
            speedCheckBox.Checked = PubliConfig.SpeedLimit;
            speedTextBox.Text = PubliConfig.SpeedKB;
            using (Microsoft.Win32.RegistryKey run = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                autoStartCheckBox.Tag = 1;
                autoStartCheckBox.Checked = run != null && run.GetValue(Application.ProductName) != null;
                autoStartCheckBox.Tag = null;
            }
            isInitialized = true;
        }

        /// <summary>
        /// 搜索框回车: 文本中的av号的每个分P加为一个下载任务
        /// </summary>
        private void SearchKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) return;
            e.SuppressKeyPress = true;
            string text = searchBox.Text.Trim();
            Match av = Regex.Match(text, @"^(\d+)$|av(\d+)", RegexOptions.IgnoreCase);
            if (!av.Success)
            {
                searchHintLabel.Text = Language.GetMsg("没有找到av号");
                return;
            }
            List<Mode.BilibiliPInfo> pages;
            try
            {
                pages = Dal.Bilibili.GetPages(int.Parse(av.Groups[1].Success ? av.Groups[1].Value : av.Groups[2].Value));
            }
            catch (Exception ex)
            {
                LogError(ex.Message, "SearchKeyDown", false);
                pages = new List<Mode.BilibiliPInfo>();
            }
            if (pages.Count == 0)
            {
                searchHintLabel.Text = Language.GetMsg("找不到这个视频");
                return;
            }
            int type = downloadModeCheckBox.Checked ? 2 : 0;
            foreach (Mode.BilibiliPInfo page in pages)
            {
                Mode.bilibiliDownInfo streams = Dal.Bilibili.GetDownInfo(page);
                page.IsMp4 = streams.IsMp4;
                page.Type = type;
                page.Mp3Url = type == 2 ? streams.AudioUrl : "";
                Download row = new Download { Tag = page, Width = PublicVar.Download_Complete_Width - 25 };
                Download_Downloading.Controls.Add(row);
                row.Start();
            }
            AddHistory(type, text);
            searchHintLabel.Text = "";
            searchBox.Text = "";
        }

        /// <summary>
        /// 限速选项更改: KB/s 换算为 MiB/s, 并存入设置文件
        /// </summary>
        private void SpeedLimitChanged(object sender, EventArgs e)
        {
            if (!isInitialized) return;
            double kb;
            if (!double.TryParse(speedTextBox.Text, out kb))
            {
                hintLabel.Text = Language.GetMsg("限速请输入数字");
                return;
            }
            hintLabel.Text = "";
            PubliConfig.NewMaxSpeed = speedCheckBox.Checked ? (float)kb / 1024 : 0;
            PubliConfig.Save("SpeedLimit", PubliConfig.SpeedLimit = speedCheckBox.Checked);
            PubliConfig.Save("SpeedKB", PubliConfig.SpeedKB = speedTextBox.Text);
        }

        /// <summary>
        /// 开机启动选项被用户更改; 传入点击前的状态
        /// </summary>
        private void AutoStartChanged(object sender, EventArgs e)
        {
            if (autoStartCheckBox.Tag == null) SetAutoStart(!autoStartCheckBox.Checked);
        }

        /// <summary>
        /// 显示历史记录; items 为 null 时先从历史文件读取
        /// </summary>
        private void BindHistory(Dictionary<string, string> items)
        {
            if (items == null)
            {
                try
                {
                    historyItems = JsonToDictionary.JSONToDictionary(File.ReadAllText(PubliConfig.HistoryPath));
                }
                catch (FileNotFoundException)
                {
                    historyItems = new Dictionary<string, string>();
                }
                items = historyItems;
            }
            itemListBox.Items.Clear();
            foreach (string key in items.Keys.Reverse())
            {
                // The part before the first '-' is the entry's history key.
                itemListBox.Items.Add(new DuiLabel { Text = string.Format("{0} - {1}", key, key.EndsWith("|2") ? Language.GetMsg("音频") : Language.GetMsg("视频")) });
            }
        }

        /// <summary>
        /// 载入保存的任务: 已完成的移到已完成列表, 未完成的显示为暂停
        /// </summary>
        private void LoadTasks()
        {
            foreach (Mode.JJ_DownInfo info in DownListInfo.List.ToList())
            {
                Download row = new Download { Loading = true, DownInfo = info, Width = PublicVar.Download_Complete_Width - 25 };
                Download_Downloading.Controls.Add(row);
                row.Init();
            }
        }

        private void LogError(string message, string place, bool show)
        {
            lock (PubliConfig.LogLock)
            {
                PubliConfig.LogData += string.Format("\n[{0}] {1}", place, message);
            }
            if (show) MessageBox.Show(message, place, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// 消息对话框
        /// </summary>
        private void FrmMessage(string text, string hint, bool isError)
        {
            MessageBox.Show(text + "\n" + hint, Language.GetMsg("提示"), MessageBoxButtons.OK, isError ? MessageBoxIcon.Error : MessageBoxIcon.Information);
        }

        /// <summary>
        /// 已登录用户的名称和会员状态
        /// </summary>
        private void LoadUserInfo()
        {
            try
            {
                currentUser = Dal.bi.User.Load();
                this.BeginInvoke(new MethodInvoker(delegate
                {
                    userLabel.Text = currentUser.Name;
                    vipLabel.Text = Language.GetMsg(currentUser.IsVip ? "大会员" : "普通会员");
                    LayoutControls();
                }));
            }
            catch (Exception e)
            {
                LogError(e.Message, "LoadUserInfo", false);
            }
        }

        /// <summary>
        /// 每秒在窗口线程上做一次, 直到窗口关闭
        /// </summary>
        private void EverySecond(Action duty, [CallerMemberName] string place = null)
        {
            while (!IsDisposed)
            {
                try
                {
                    this.Invoke(duty);
                }
                catch (Exception e)
                {
                    if (!IsDisposed) LogError((e is TargetInvocationException ? e.InnerException : e).Message, place, false);
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// 有空位时开始等待中的任务
        /// </summary>
        private void StartWaitingTasks()
        {
            EverySecond(delegate
            {
                foreach (Download row in Download_Downloading.Controls.OfType<Download>().Where(d => d.isWait).ToList())
                {
                    if (PubliConfig.NowTask >= PubliConfig.MaxTask) break;
                    row.Start();
                }
            });
        }

        /// <summary>
        /// 在浏览器中打开任务标题点出的视频页
        /// </summary>
        private void OpenRequestedUrl()
        {
            EverySecond(delegate
            {
                string url = PubliConfig.OpenUrl;
                if (string.IsNullOrEmpty(url)) return;
                PubliConfig.OpenUrl = "";
                Process.Start(url);
            });
        }

        /// <summary>
        /// 强制窗体在前台
        /// </summary>
        private void KeepInFront()
        {
            EverySecond(delegate
            {
                if (PubliConfig.ForcedEnabled)
                {
                    TopMost = true;
                    Activate();
                }
            });
        }

        /// <summary>
        /// 时钟
        /// </summary>
        private void TickClock()
        {
            EverySecond(delegate { clockLabel.Text = DateTime.Now.ToString("HH:mm:ss"); });
        }
    }
}
