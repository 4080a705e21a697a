using System.Drawing;
using System.Windows.Forms;
using DSkin.Controls;

namespace QuavaZa
{
    public partial class Home
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.headerPanel = new DSkinPanel { Dock = DockStyle.Top, Height = 36, BackColor = Color.FromArgb(60, 148, 212) };
            this.userLabel = Label(0, 10);
            this.vipLabel = Label(0, 10);
            this.clockLabel = Label(0, 10);
            this.closeLabel = Label(0, 10);
            this.closeLabel.Text = "×";
            this.clockLabel.Text = "00:00:00";
            this.headerPanel.Controls.AddRange(new System.Windows.Forms.Control[] { this.userLabel, this.vipLabel, this.clockLabel, this.closeLabel });

            // 主页: 搜索框, 历史记录, 下载模式
            this.Tab_Home = new DSkinTabPage();
            this.searchBox = new DSkinTextBox { Width = 500 };
            this.searchHintLabel = Label(0, 0);
            this.searchHintLabel.Left = 20;
            this.searchHintLabel.ForeColor = Color.OrangeRed;
            this.itemListBox = new DSkinListBox();
            this.deleteItem = new ToolStripMenuItem("删除");
            this.downloadMenu = new ContextMenuStrip(this.components);
            this.downloadMenu.Items.Add(this.deleteItem);
            this.itemListBox.ContextMenuStrip = this.downloadMenu;
            this.queueLabel = Label(0, 0);
            this.downloadModeCheckBox = Check(20, 20);
            this.settingsButton = new DSkinButton { Top = 16, AutoSize = true };
            this.browser = new WebBrowser { Left = 20, Top = 60, Size = new Size(200, 60), ScriptErrorsSuppressed = true };
            this.debugTextBox = new DSkinTextBox { Dock = DockStyle.Bottom, Height = 120, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Visible = false };
            this.Tab_Home.Controls.AddRange(new System.Windows.Forms.Control[] { this.searchBox, this.searchHintLabel, this.itemListBox, this.queueLabel, this.downloadModeCheckBox, this.settingsButton, this.browser, this.debugTextBox });

            // 下载页: 下载中和已完成两个列表
            this.tabDownloads = new DSkinTabPage();
            this.speedLabel = Label(0, 6);
            this.pathLabel = Label(0, 6);
            this.helpLabel = Label(0, 6);
            this.helpLabel.Cursor = Cursors.Hand;
            this.Tab_DownloadMain = new DSkinTabControl { Left = 10, Top = 28, Height = 560, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left };
            this.Tab_Downloading = new DSkinTabPage();
            this.Download_Downloading = new DSkinFlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            this.Tab_Downloading.Controls.Add(this.Download_Downloading);
            this.tabCompleted = new DSkinTabPage();
            this.completedPanel = new DSkinFlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, Name = "已完成列表" };
            this.tabCompleted.Controls.Add(this.completedPanel);
            this.Tab_DownloadMain.TabPages.AddRange(new TabPage[] { this.Tab_Downloading, this.tabCompleted });
            this.tabDownloads.Controls.AddRange(new System.Windows.Forms.Control[] { this.speedLabel, this.pathLabel, this.helpLabel, this.Tab_DownloadMain });

            // 设置页
            this.tabSettings = new DSkinTabPage();
            this.autoStartCheckBox = Check(20, 20);
            this.speedCheckBox = Check(20, 50);
            this.speedCheckBox.Text = "限速(KB/s)";
            this.speedTextBox = new DSkinTextBox { Left = 250, Top = 50, Width = 80 };
            this.proxyCheckBox = Check(20, 80);
            this.speedLimitBox = Check(20, 110);
            this.notifyCheckBox = Check(20, 140);
            this.resumeBox = Check(20, 170);
            this.overwriteBox = Check(20, 200);
            this.threadBox = Check(20, 230);
            this.debugBox = Check(20, 260);
            this.autoSaveBox = Check(20, 290);
            this.autoUpdateBox = Check(20, 320);
            this.browseButton = new DSkinButton { Left = 20, Top = 360, AutoSize = true };
            this.hintLabel = Label(200, 0);
            this.clearButton = new DSkinButton { Left = 20, Top = 400, AutoSize = true };
            this.versionLabel = Label(20, 440);
            this.titleLabel = Label(450, 20);
            this.userNameLabel = Label(450, 50);
            this.emailLabel = Label(450, 80);
            this.memberLabel = Label(450, 110);
            this.expireLabel = Label(450, 140);
            this.tabSettings.Controls.AddRange(new System.Windows.Forms.Control[] { this.autoStartCheckBox, this.speedCheckBox, this.speedTextBox, this.proxyCheckBox, this.speedLimitBox, this.notifyCheckBox, this.resumeBox, this.overwriteBox, this.threadBox, this.debugBox, this.autoSaveBox, this.autoUpdateBox, this.browseButton, this.hintLabel, this.clearButton, this.versionLabel, this.titleLabel, this.userNameLabel, this.emailLabel, this.memberLabel, this.expireLabel });

            this.Tab_Main = new DSkinTabControl { Dock = DockStyle.Fill };
            this.Tab_Main.TabPages.AddRange(new TabPage[] { this.Tab_Home, this.tabDownloads, this.tabSettings });

            this.notifyIcon = new NotifyIcon(this.components);
            this.debugTimer = new Timer(this.components) { Interval = 1000 };

            this.ClientSize = new Size(1100, 680);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Controls.Add(this.Tab_Main);
            this.Controls.Add(this.headerPanel);

            this.Load += new System.EventHandler(this.HomeLoad);
            this.SizeChanged += new System.EventHandler(this.HomeSizeChanged);
            this.debugTimer.Tick += new System.EventHandler(this.AppendLog);
            this.deleteItem.Click += new System.EventHandler(this.RemoveSelectedItem);
            this.helpLabel.Click += new System.EventHandler(this.ShowMessageDialog);
            this.headerPanel.DoubleClick += new System.EventHandler(this.OnMaximizeRestoreClick);
            this.searchBox.KeyDown += new KeyEventHandler(this.SearchKeyDown);
            this.speedCheckBox.CheckedChanged += new System.EventHandler(this.SpeedLimitChanged);
            this.speedTextBox.TextChanged += new System.EventHandler(this.SpeedLimitChanged);
            this.autoStartCheckBox.CheckedChanged += new System.EventHandler(this.AutoStartChanged);
        }

        private static DSkinLabel Label(int left, int top)
        {
            return new DSkinLabel { Left = left, Top = top, AutoSize = true, BackColor = Color.Transparent };
        }

        private static DSkinCheckBox Check(int left, int top)
        {
            return new DSkinCheckBox { Left = left, Top = top, Width = 220 };
        }
    }
}
