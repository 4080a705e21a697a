using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
                autoStartCheckBox.Checked = run != null && run.GetValue(Application.ExecutablePath) != null;
                autoStartCheckBox.Tag = null;
            }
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
                Download row = new Download { Loadding = true, DownInfo = info, Width = PublicVar.Download_Complete_Width - 25 };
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
                this.Invoke(new MethodInvoker(delegate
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
        private void EverySecond(Action duty)
        {
            while (!IsDisposed)
            {
                try
                {
                    this.Invoke(duty);
                }
                catch (Exception e)
                {
                    if (!IsDisposed) LogError(e.Message, duty.Method.Name, false);
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// 有空位时开始等待中的任务
        /// </summary>
        private void BackgroundTask1()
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
        private void BackgroundTask2()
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
        private void BackgroundTask3()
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
        private void BackgroundTask4()
        {
            EverySecond(delegate { clockLabel.Text = DateTime.Now.ToString("HH:mm:ss"); });
        }
    }
}
