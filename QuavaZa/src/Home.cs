/*
 * Main skinned WinForms window of a downloader: the constructor reads login state, publishes the
 * form through a static reference, builds the controls, loads configuration and sets the
 * background. On Load it runs the startup sequence in order: localised texts, a stats page visit,
 * a FIPS/CredSSP check, history binding, temp cleanup, layout, title, saved tasks, folder creation
 * and worker threads. Search history lives in a dictionary keyed "text|type", capped at 100
 * entries, written to disk as JSON and rebound to the list after every change. Autostart is
 * toggled through the current user's Run registry key after the user confirms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Common;
using Control;
using Mode;
using System.Threading;
using Dal;
using System.Reflection;
using System.Diagnostics;

namespace QuavaZa
{
    public partial class Home : DSkin.Forms.DSkinForm
    {
        /// <summary>
        /// Set in the constructor before InitializeComponent, so other code can reach the form
        /// while it is still being built; a second Home instance would overwrite it.
        /// </summary>
        public static Home Access;

        private Dal.bi.User currentUser;

        /// <summary>
        /// Read once at construction from a fresh User object; StartUp uses it to decide whether to
        /// fetch user info on a worker thread.
        /// </summary>
        private bool isLoggedIn;
        /// <summary>
        /// Keys have the form "text|type" and values are always empty, so the dictionary is used
        /// only for its keys and their insertion order, oldest first.
        /// </summary>
        private Dictionary<string, string> historyItems = new Dictionary<string, string>();
        private int downloadCount = 0;
        private string lastKeyword = "";
        private bool isInitialized = false;

        #region 控件
        private System.ComponentModel.IContainer components = null;
        private DSkin.Controls.DSkinPen borderPen;
        private DSkin.Controls.DSkinTabPage tabDownloads;
        private DSkin.Controls.DSkinTextBox searchBox;
        public DSkin.Controls.DSkinTabControl Tab_Main;
        public DSkin.Controls.DSkinTabPage Tab_Home;
        private DSkin.Controls.DSkinTabPage tabSettings;
        public DSkin.Controls.DSkinTabControl Tab_DownloadMain;
        public DSkin.Controls.DSkinTabPage Tab_Downloading;
        private DSkin.Controls.DSkinTabPage tabCompleted;
        private DSkin.Controls.DSkinFlowLayoutPanel completedPanel;
        private DSkin.Controls.DSkinLabel statusLabel;
        private WebBrowser browser;
        private DSkin.Controls.DSkinCheckBox autoStartCheckBox;
        private DSkin.Controls.DSkinCheckBox downloadModeCheckBox;
        private DSkin.Controls.DSkinButton settingsButton;
        private DSkin.Controls.DSkinButton browseButton;
        private DSkin.Controls.DSkinLabel hintLabel;
        private DSkin.Controls.DSkinCheckBox proxyCheckBox;
        private System.Windows.Forms.Timer refreshTimer;
        private DSkin.Controls.DSkinCheckBox speedLimitBox;
        private DSkin.Controls.DSkinCheckBox notifyCheckBox;
        private System.Windows.Forms.Timer pollTimer;
        private DSkin.Controls.DSkinLabel searchHintLabel;
        private DSkin.Controls.DSkinListBox itemListBox;
        private DSkin.DirectUI.DuiLabel infoLabel;
        private DSkin.Controls.DSkinCheckBox overwriteBox;
        private DSkin.Controls.DSkinCheckBox resumeBox;
        private NotifyIcon notifyIcon;
        private DSkin.Controls.DSkinButton clearButton;
        private DSkin.Controls.DSkinLabel versionLabel;
        private DSkin.Controls.DSkinCheckBox debugBox;
        private DSkin.Controls.DSkinLabel userLabel;
        private DSkin.Controls.DSkinLabel vipLabel;
        private DSkin.Controls.DSkinLabel queueLabel;
        private System.Windows.Forms.Timer uiTimer;
        private DSkin.Controls.DSkinCheckBox autoSaveBox;
        private System.Windows.Forms.TextBox logBox;
        private DSkin.Controls.DSkinCheckBox threadBox;
        private System.Windows.Forms.Timer statusTimer;
        private DSkin.Controls.DSkinLabel pathLabel;
        private DSkin.Controls.DSkinLabel speedLabel;
        private DSkin.Controls.DSkinLabel helpLabel;
        private DSkin.Controls.DSkinLabel closeLabel;
        private DSkin.Controls.DSkinCheckBox autoUpdateBox;
        private DSkin.Controls.DSkinContextMenuStrip taskMenu;
        private System.Windows.Forms.ToolStripMenuItem openItem;
        private DSkin.Controls.DSkinPanel headerPanel;
        private DSkin.Controls.DSkinLabel titleLabel;
        private DSkin.Controls.DSkinLabel emailLabel;
        private DSkin.Controls.DSkinLabel userNameLabel;
        private DSkin.Controls.DSkinLabel memberLabel;
        private DSkin.Controls.DSkinLabel expireLabel;
        private DSkin.Controls.DSkinCheckBox speedCheckBox;
        private DSkin.Controls.DSkinTextBox speedTextBox;
        private DSkin.Controls.DSkinLabel balanceLabel;
        private DSkin.Controls.DSkinLabel clockLabel;
        private System.Windows.Forms.Timer clockTimer;
        private DSkin.Controls.DSkinCheckBox minimizeBox;
        private DSkin.Controls.DSkinLabel noticeLabel;
        private System.Windows.Forms.Timer debugTimer;
        private DSkin.Controls.DSkinTextBox debugTextBox;
        private DSkin.Controls.DSkinCheckBox trayBox;
        private DSkin.Controls.DSkinLabel footerLabel;
        private System.Windows.Forms.ContextMenuStrip downloadMenu;
        private System.Windows.Forms.ToolStripMenuItem deleteItem;
        public DSkin.Controls.DSkinFlowLayoutPanel Download_Downloading;

        private PictureBox avatarBox;
        private PictureBox bannerBox;
        private PictureBox sideBox;
        private PictureBox closeBox;
        #endregion

        /// <summary>
        /// Login state is read before anything else, and Access is assigned before the controls
        /// exist. LoadConfig and ApplyBackground run after InitializeComponent because they work on
        /// the built form.
        /// </summary>
        public Home()
        {
            isLoggedIn = new Dal.bi.User().IsLogin;

            Access = this;
            InitializeComponent();

            LoadConfig();

            ApplyBackground();
        }

        #region 窗口加载完成
        /// <summary>
        /// Debug logging is shown only when ShowLog is set. Selecting page 1 and then page 0 leaves
        /// the downloading page selected after both pages have been selected once.
        /// </summary>
        private void HomeLoad(object sender, EventArgs e)
        {
            if (PubliConfig.ShowLog)
            {
                debugTextBox.Visible = true;
                debugTimer.Enabled = true;
            }

            ApplyDebugColors();
            StartUp();
            searchBox.Select();
            Tab_DownloadMain.SelectedIndex = 1;
            Tab_DownloadMain.SelectedIndex = 0;
        }

        private void ApplyDebugColors()
        {
            if (PubliConfig.Debug)
            {
                Download_Downloading.Borders.AllColor = Color.Blue;
                completedPanel.Borders.AllColor = Color.Blue;
            }
        }

        /// <summary>
        /// Every step shares one outer try, so an exception in any step skips all later ones,
        /// including folder creation and the worker threads, and is only logged.
        /// </summary>
        private void StartUp()
        {
            try
            {
                ApplyLanguage();
                browser.Navigate(PubliConfig.CNZZUrl + "stat.html?v=" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3));
                // The returned flag is ignored here; on a successful repair the method ends the
                // process itself.
                CheckFipsPolicy();

                // Null is passed at startup, whereas SaveHistory passes the live dictionary.
                BindHistory(null);

                ClearTempDir();

                LayoutControls();
                UpdateTitle();

                LoadTasks();


                // Ends leftover processes with this name before any download thread is started.
                NewC.KillProcess("flvmerge");

                // Both folders are ensured before the threads below start.
                if (!Directory.Exists(PubliConfig.DownloadDir))
                {
                    Directory.CreateDirectory(PubliConfig.DownloadDir);
                }


                if (!Directory.Exists(PubliConfig.TempDir))
                {
                    Directory.CreateDirectory(PubliConfig.TempDir);
                }

                new Thread(new ThreadStart(StartWaitingTasks)).Start();

                new Thread(new ThreadStart(OpenRequestedUrl)).Start();

                new Thread(new ThreadStart(KeepInFront)).Start();

                new Thread(new ThreadStart(TickClock)).Start();

                hintLabel.Top = browseButton.Top + 10;
                // Low profile draws a solid white underline; otherwise white at alpha 80 of 255.
                searchBox.Borders.BottomColor = PubliConfig.LowProfile ? Color.White : Color.FromArgb(80, Color.White);
                if (isLoggedIn)
                {
                    userLabel.Text = Common.Language.GetMsg("S6_0125");
                    new Thread(new ThreadStart(LoadUserInfo)).Start();
                }

                try
                {
                    double kb = Convert.ToDouble(speedTextBox.Text);
                    PubliConfig.NewMaxSpeed = speedCheckBox.Checked ? (float)kb / 1024 : 0;
                }
                catch
                {

                }
            }
            catch (Exception ex)
            {
                LogError(Common.Language.GetMsg("S6_0126") + ex.Message, "Home_Load", true);
            }
        }

        private void ApplyLanguage()
        {
            searchBox.WaterText = Common.Language.GetMsg("S6_0128");
            queueLabel.Text = Common.Language.GetMsg("S9");

            Tab_Home.Text = Common.Language.GetMsg("S2");
            tabDownloads.Text = Common.Language.GetMsg("S27");

            tabSettings.Text = Common.Language.GetMsg("S29");
            Tab_Downloading.Text = Common.Language.GetMsg("S30");

            tabCompleted.Text = Common.Language.GetMsg("S34");
            userLabel.Text = Common.Language.GetMsg("S35");
            autoStartCheckBox.Text = Common.Language.GetMsg("S36");
            downloadModeCheckBox.Text = Common.Language.GetMsg("S38");
            proxyCheckBox.Text = Common.Language.GetMsg("S41");
            speedLimitBox.Text = Common.Language.GetMsg("S42");

            notifyCheckBox.Text = Common.Language.GetMsg("S39");
            resumeBox.Text = Common.Language.GetMsg("S43");
            overwriteBox.Text = Common.Language.GetMsg("S44");

            threadBox.Text = Common.Language.GetMsg("S45");
            debugBox.Text = Common.Language.GetMsg("S46");

            autoSaveBox.Text = Common.Language.GetMsg("S47");
            autoUpdateBox.Text = Common.Language.GetMsg("S48");
            emailLabel.Text = Common.Language.GetMsg("S49");

            titleLabel.Text = Common.Language.GetMsg("S50");
            userNameLabel.Text = Common.Language.GetMsg("S51");

            memberLabel.Text = Common.Language.GetMsg("S53");
            expireLabel.Text = Common.Language.GetMsg("S59");
            browseButton.Text = Common.Language.GetMsg("S60");

            clearButton.Text = Common.Language.GetMsg("S56");
            versionLabel.Text = Common.Language.GetMsg("S57");

            speedLabel.Text = Common.Language.GetMsg("S61");
            pathLabel.Text = Common.Language.GetMsg("S62");
            helpLabel.Text = Common.Language.GetMsg("S63");
        }

        /// <summary>
        /// A probe request is made only to see whether it throws. Only an exception whose message
        /// contains "netfx-credssp" in any casing triggers the repair prompt. Any other exception,
        /// or none, returns true, and Cancel returns false.
        /// </summary>
        private bool CheckFipsPolicy()
        {
            try
            {
                NewC.Get_MD5("http://files.example/change/filejson.html?s=123456", false);
            }
            catch (Exception err)
            {
                if (err.Message.ToLower().Contains("netfx-credssp"))
                {
                    if (MessageBox.Show(Common.Language.GetMsg("S6_0129"), Common.Language.GetMsg("S6_0130"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                    {

                        Process p = new Process();
                        // Counts download attempts while the tool file is missing. Attempts 1 to 5
                        // each call DownFile; if the file is still absent at the sixth check, the
                        // counter reaches 6, an error is shown and false is returned.
                        int down_count = 0;
                        while (!File.Exists(Common.PubliConfig.CloseFIPSPath))
                        {
                            if (++down_count > 5)
                            {
                                MessageBox.Show(Common.Language.GetMsg("S6_0131"), Common.Language.GetMsg("S6_0132"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }
                            NewC.DownFile(Common.PubliConfig.CloseFIPSUrl, Common.PubliConfig.CloseFIPSPath);
                        }
                        p.StartInfo.FileName = Common.PubliConfig.CloseFIPSPath;
                        p.Start();
                        // Blocks the UI thread until the tool exits. Exit code 0 counts as
                        // success; any other code shows the failure message.
                        p.WaitForExit();
                        if (p.ExitCode == 0)
                        {
                            MessageBox.Show(Common.Language.GetMsg("S6_0133"));
                            // A new instance is started and the tray icon is hidden before
                            // Environment.Exit, so the running process ends here.
                            Process.Start(Application.ExecutablePath);
                            notifyIcon.Visible = false;
                            Environment.Exit(0);
                            return true;
                        }
                        else
                        {
                            MessageBox.Show(Common.Language.GetMsg("S6_0134"));
                            return false;
                        }
                    }
                    else
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Low profile replaces any image with plain gray. Otherwise the image is copied to a
        /// ".jpg" sibling, overwriting it, and loaded from the copy. Image.FromFile keeps its file
        /// locked while the image is in use, so the original path stays free to be replaced. A
        /// missing file or any error leaves the current background.
        /// </summary>
        private void ApplyBackground()
        {
            try
            {
                if (PubliConfig.LowProfile)
                {
                    this.BackColor = Color.Gray;
                    this.BackgroundImage = null;
                }
                else
                {
                    if (File.Exists(PubliConfig.BgImagePath))
                    {
                        File.Copy(PubliConfig.BgImagePath, PubliConfig.BgImagePath + ".jpg", true);
                        this.BackgroundImage = Image.FromFile(PubliConfig.BgImagePath + ".jpg");
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Produces "&lt;name&gt; major.minor.build", for example "Name 1.2.3", with a marker
        /// appended in debug mode.
        /// </summary>
        private void UpdateTitle()
        {
            //主窗体标题
            this.Text = string.Format("{0} {1}", Common.Language.GetMsg("S12"), System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3));

            if (Common.PubliConfig.Debug)
            {
                this.Text += " --开发者模式--";
            }
        }

        /// <summary>
        /// Recursively deletes the history subfolder of the temp directory. A missing folder
        /// throws, and the exception is ignored.
        /// </summary>
        private void ClearTempDir()
        {
            try
            {
                string tempDir = PubliConfig.TempDir + @"\历史记录";
                Directory.Delete(tempDir, true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Positions depend on the current sizes of the form and tab pages, so this runs after the
        /// controls exist. Any exception aborts the remaining placements silently.
        /// </summary>
        private void LayoutControls()
        {
            try
            {
                // The user label sits 105 px from the right edge, and the VIP label sits 3 px to
                // its left.
                userLabel.Left = this.Width - userLabel.Width - 105;
                vipLabel.Left = userLabel.Left - vipLabel.Width - 3;
                closeLabel.Left = this.Width - closeLabel.Width - 6;

                searchBox.Left = (Tab_Home.Width - searchBox.Width) / 2;
                // The box is centred vertically, then raised by 5% of the page height. With page
                // height 600 and box height 30: (600-30)/2 = 285, minus 30 gives 255; the hint
                // label gets the same top.
                searchHintLabel.Top = searchBox.Top = (Tab_Home.Height - searchBox.Height) / 2 - (int)(Tab_Home.Height * 0.05);
                // The suggestion list hangs 5 px under the search box, matches its width and left,
                // and is a third of the page tall.
                itemListBox.Top = searchBox.Top + searchBox.Height + 5;
                itemListBox.Width = searchBox.Width;
                itemListBox.Left = searchBox.Left;
                itemListBox.Height = Tab_Home.Height / 3;
                itemListBox.Template = typeof(DSkin.Controls.DSkinListItemTemplate);

                settingsButton.Left = Tab_Home.Width - settingsButton.Width - 20;
                queueLabel.Top = itemListBox.Top;
                queueLabel.Left = itemListBox.Left + itemListBox.Width + 10;


                Tab_DownloadMain.Width = tabDownloads.Width - 30;

                helpLabel.Left = Tab_DownloadMain.Width - helpLabel.Width;
                pathLabel.Left = helpLabel.Left - pathLabel.Width - 10;
                speedLabel.Left = pathLabel.Left - speedLabel.Width - 10;
                clockLabel.Left = headerPanel.Width - clockLabel.Width - 25;
                foreach (object item in headerPanel.Controls)
                {
                    // Exact type comparison, so PictureBox subclasses are skipped; only boxes
                    // whose name starts with "bgpic" are stretched to the header width minus 70.
                    if (item.GetType() == typeof(PictureBox))
                    {
                        if ((item as PictureBox).Name.StartsWith("bgpic"))
                        {
                            (item as PictureBox).Width = headerPanel.Width - 70;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The completed panel's width is stored in the shared PublicVar first and used for both
        /// panels. Every Download control in either panel gets that width minus 25, so a 600 px
        /// panel gives 575 px items. Only controls whose exact type is Download are touched.
        /// </summary>
        private void ResizeDownloadItems()
        {
            PublicVar.Download_Complete_Width = completedPanel.Width;
            foreach (object item in Download_Downloading.Controls)
            {
                if (item.GetType() == typeof(Download))
                {
                    Download down = item as Download;
                    down.Width = PublicVar.Download_Complete_Width - 25;
                }
            }
            foreach (object item in completedPanel.Controls)
            {
                if (item.GetType() == typeof(Download))
                {
                    Download down = item as Download;
                    down.Width = PublicVar.Download_Complete_Width - 25;
                }
            }
        }

        /// <summary>
        /// Nothing is changed unless the user answers Yes. CreateSubKey opens the Run key under
        /// HKEY_CURRENT_USER, creating it if absent. DeleteValue with false does not throw when the
        /// value is missing, and any other failure shows an error message. The written command
        /// quotes the executable path and adds "-mini".
        /// </summary>
        private void SetAutoStart(bool bChecked)
        {
            if (MessageBox.Show(Common.Language.GetMsg("S6_0135"), Common.Language.GetMsg("S6_0006"), MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                try
                {
                    Microsoft.Win32.RegistryKey userKey = Microsoft.Win32.Registry.CurrentUser;
                    Microsoft.Win32.RegistryKey rg = userKey.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
                    // The Run value is named after the program and holds its command line;
                    // unchecking removes it.
                    if (bChecked) rg.DeleteValue(Application.ProductName, false);
                    else rg.SetValue(Application.ProductName, "\"" + Application.ExecutablePath + "\" -mini");
                    rg.Close();

                    userKey.Close();
                    MessageBox.Show(Common.Language.GetMsg("S6_0136"));
                }
                catch
                {
                    MessageBox.Show(Common.Language.GetMsg("S6_0137"), Common.Language.GetMsg("S6_0006"));
                }
            }
            else
            {
                // On No the box is put back to bChecked. Tag holds 1 only during that assignment,
                // so a handler running because of the change can recognise it as a programmatic
                // restore; Tag is then cleared.
                autoStartCheckBox.Tag = 1;
                autoStartCheckBox.Checked = bChecked;
                autoStartCheckBox.Tag = null;
            }
        }

        /// <summary>
        /// A repeated search is removed and re-added, so it moves to the newest position instead of
        /// appearing twice. For text "abc" and type 2 the key is "abc|2". Any exception is
        /// swallowed, which can leave the change unsaved.
        /// </summary>
        private void AddHistory(int type, string text)
        {
            try
            {
                string key = string.Format("{0}|{1}", text, type);
                if (historyItems.ContainsKey(key))
                {
                    historyItems.Remove(key);
                }
                // Copied in order first, so the add does not reuse a slot that a removal freed and
                // the first key stays the oldest.
                historyItems = new Dictionary<string, string>(historyItems);
                historyItems.Add(key, "");
                //添加历史限制在100以内
                if (historyItems.Count > 100)
                {
                    // Only the first enumerated key, the oldest, is dropped, so a 101st entry
                    // brings the count back to 100. The break stops enumeration right after the
                    // removal changes the collection.
                    foreach (string first in historyItems.Keys)
                    {
                        historyItems.Remove(first);
                        break;
                    }
                }
                // Each add rewrites the whole history file and rebinds the list.
                SaveHistory();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Has no exception handling of its own. Removing a missing key does nothing, but the
        /// history is still saved and rebound.
        /// </summary>
        private void RemoveHistory(string key)
        {
            historyItems.Remove(key);
            SaveHistory();
        }

        /// <summary>
        /// Serialises the whole dictionary and overwrites the history file as UTF-8. The list is
        /// rebound only after a successful write, so a failed write leaves both the file and the
        /// list as they were.
        /// </summary>
        private void SaveHistory()
        {
            try
            {
                string json = JsonToDictionary.ObjectToJSON(historyItems);
                File.WriteAllText(PubliConfig.HistoryPath, json, Encoding.UTF8);

                BindHistory(historyItems);
            }
            catch
            {

            }
        }
        #endregion

    }
}
