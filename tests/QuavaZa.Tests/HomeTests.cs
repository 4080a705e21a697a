using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Common;
using Dal;
using Mode;
using Xunit;
using Row = Control.Download;

namespace QuavaZa.Tests
{
    [Collection("site")]
    public class HomeTests : IDisposable
    {
        private readonly SiteFixture site;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "quavaza-home-" + Guid.NewGuid().ToString("N"));
        private RowHost host;
        private Home home;
        private Process windowManager;

        public HomeTests(SiteFixture site)
        {
            this.site = site;
            Directory.CreateDirectory(dir);
            PubliConfig.DownloadDir = Path.Combine(dir, "Download");
            PubliConfig.TempDir = Path.Combine(dir, "Temp");
            PubliConfig.HistoryPath = Path.Combine(dir, "History.json");
            PubliConfig.LoginPath = Path.Combine(dir, "User.json");
            PubliConfig.ConfigPath = Path.Combine(dir, "Config.json");
            PubliConfig.Danmu2AssFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "danmaku2ass.py");
            PubliConfig.NowTask = 0;
            PubliConfig.MaxTask = 3;
            PubliConfig.ShowLog = false;
            PubliConfig.GetBarrage = PubliConfig.ShowDownTips = PubliConfig.PlayDownedSound = false;
            DownListInfo.List.Clear();
        }

        private void Open()
        {
            host = new RowHost(() => home = new Home());
        }

        private T Field<T>(string name)
        {
            return (T)typeof(Home).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(home);
        }

        private T Ui<T>(Func<T> work)
        {
            return host.Run(work);
        }

        public void Dispose()
        {
            if (host != null) host.Dispose();
            if (windowManager != null) windowManager.Kill();
        }

        [Fact]
        public void StartOpensTheWindowWithItsTextsFoldersAndUser()
        {
            File.WriteAllText(PubliConfig.LoginPath, "{\"Name\":\"测试用户\",\"IsVip\":true}");
            DownListInfo.List.Add(new JJ_DownInfo { Name = "完成", Pinfo = Bilibili.GetPages(170001)[0], isComplete = true, SubText = "任务完成" });
            Open();
            Assert.Equal("S12 1.0.0", Ui(() => home.Text));
            Assert.Equal(new[] { "S2", "S27", "S29" }, Ui(() => home.Tab_Main.TabPages.Cast<TabPage>().Select(p => p.Text).ToArray()));
            Assert.Equal("S6_0128", Ui(() => Field<DSkin.Controls.DSkinTextBox>("searchBox").WaterText));
            Assert.True(Directory.Exists(PubliConfig.DownloadDir) && Directory.Exists(PubliConfig.TempDir));
            Assert.True(SiteFixture.WaitFor(() => Ui(() => Field<Label>("userLabel").Text) == "测试用户"));
            Assert.Equal("大会员", Ui(() => Field<Label>("vipLabel").Text));
            Assert.True(Ui(() => Field<Label>("vipLabel").Right <= Field<Label>("userLabel").Left && Field<Label>("userLabel").Right <= Field<Label>("clockLabel").Left));
            Assert.True(SiteFixture.WaitFor(() => Ui(() => Field<Label>("clockLabel").Text) != "00:00:00"));
        }

        [Fact]
        public void SavedTasksAreRestoredFinishedErroredAndPaused()
        {
            BilibiliPInfo info = Bilibili.GetPages(170001)[0];
            DownListInfo.List.Add(new JJ_DownInfo { Name = "完成", Pinfo = info, isComplete = true, SubText = "任务完成" });
            DownListInfo.List.Add(new JJ_DownInfo { Name = "暂停", Pinfo = info, SubText = "已下载" });
            DownListInfo.List.Add(new JJ_DownInfo { Name = "错误", Pinfo = info, isError = true, SubText = "x" });
            Open();
            Row[] rows = Ui(() => home.Download_Downloading.Controls.OfType<Row>().ToArray());
            Assert.Equal(new[] { "暂停", "错误" }, rows.Select(r => r.DownInfo.Name));
            Assert.True(rows[0].isPause);
            Assert.StartsWith("发生错误", Ui(() => rows[1].Controls.Find("状态", true)[0].Text));
            Assert.Equal("完成", Ui(() => Field<Panel>("completedPanel").Controls.OfType<Row>().Single().DownInfo.Name));
        }

        [Fact]
        public void HistoryIsShownAndAnEntryRemoved()
        {
            File.WriteAllText(PubliConfig.HistoryPath, "{\"av1|0\":\"\",\"av2|2\":\"\"}");
            Open();
            DSkin.Controls.DSkinListBox list = Field<DSkin.Controls.DSkinListBox>("itemListBox");
            Assert.Equal(2, Ui(() => list.Items.Count));
            host.Run(() =>
            {
                list.SelectedIndex = list.Items.Cast<object>().ToList().FindIndex(i => i.ToString().StartsWith("av1|0"));
                Field<ToolStripMenuItem>("deleteItem").PerformClick();
            });
            Assert.Equal(new[] { "av2|2" }, JsonToDictionary.JSONToDictionary(File.ReadAllText(PubliConfig.HistoryPath)).Keys);
            Assert.Equal(1, Ui(() => list.Items.Count));
        }

        [Fact]
        public void HistoryDropsTheOldestEntryPast100AfterARepeatedSearch()
        {
            // 100 entries, oldest first; the oldest is searched again, then a new text.
            File.WriteAllText(PubliConfig.HistoryPath, "{" + string.Join(",", new[] { "\"av170004|0\":\"\"" }.Concat(Enumerable.Range(1, 99).Select(i => "\"h" + i + "|0\":\"\""))) + "}");
            Open();
            Search("av170004");
            Search("170004");
            string[] keys = History().Keys.ToArray();
            Assert.Equal(100, keys.Length);
            Assert.Equal(new[] { "av170004|0", "170004|0" }, keys.Skip(98));
            Assert.DoesNotContain("h1|0", keys);
            Assert.StartsWith("170004|0", Ui(() => Field<DSkin.Controls.DSkinListBox>("itemListBox").Items[0].ToString()));
        }

        [Fact]
        public void MissingHistoryFileShowsNoHistory()
        {
            Open();
            Assert.Equal(0, Ui(() => Field<DSkin.Controls.DSkinListBox>("itemListBox").Items.Count));
        }

        [Fact]
        public void DebugLogBoxShowsTheLogWhenShowLog()
        {
            PubliConfig.ShowLog = true;
            Open();
            NewC.SetLog(1, 2, 0, "日志测试");
            Assert.True(Ui(() => Field<TextBox>("debugTextBox").Visible));
            Assert.True(SiteFixture.WaitFor(() => Ui(() => Field<TextBox>("debugTextBox").Text).Contains("日志测试")));
        }

        [Fact]
        public void DutiesOpenTheClickedPageAndStartAWaitingRow()
        {
            Open();
            PubliConfig.MaxTask = 0;
            Row row = Ui(() =>
            {
                Row r = new Row { Tag = Bilibili.GetPages(170001)[0], Width = 1000 };
                home.Download_Downloading.Controls.Add(r);
                r.Start();
                return r;
            });
            Assert.True(row.isWait);
            PubliConfig.MaxTask = 3;
            Assert.True(SiteFixture.WaitFor(() => !row.isWait));
            Assert.True(SiteFixture.WaitFor(() => Ui(() => row.Parent == Field<Panel>("completedPanel"))));

            // The title click sets the page; a duty takes it and hands it to the shell.
            host.Run(() => RowHost.Raise(row.Controls.Find("标题", true)[0], "OnClick", EventArgs.Empty));
            Assert.True(SiteFixture.WaitFor(() => PubliConfig.OpenUrl == ""));
        }

        [Fact]
        public void HeaderDoubleClickMaximizesAndHelpShowsTheMessageDialog()
        {
            // Maximizing is the window manager's work.
            string ready = Path.Combine(dir, "wm-ready");
            windowManager = Process.Start(new ProcessStartInfo("openbox", "--startup \"touch '" + ready + "'\"") { UseShellExecute = false });
            Assert.True(SiteFixture.WaitFor(() => File.Exists(ready), 20));
            Open();
            int width = Ui(() => home.Width);
            host.Run(() => RowHost.Raise(Field<Panel>("headerPanel"), "OnDoubleClick", EventArgs.Empty));
            // The window fills the screen and the header's layout follows the new width.
            Assert.True(SiteFixture.WaitFor(() => Ui(() => home.Width > width && Field<Label>("closeLabel").Right == home.Width - 6), 10));
            host.Form.BeginInvoke((Action)(() => RowHost.Raise(Field<Label>("helpLabel"), "OnClick", EventArgs.Empty)));
            RowHost.Answer("提示", "OK");
        }

        private Row[] Search(string text, bool audio = false)
        {
            return Ui(() =>
            {
                Field<CheckBox>("downloadModeCheckBox").Checked = audio;
                TextBox box = Field<TextBox>("searchBox");
                box.Text = text;
                RowHost.Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                return home.Download_Downloading.Controls.OfType<Row>().ToArray();
            });
        }

        private Dictionary<string, string> History()
        {
            return JsonToDictionary.JSONToDictionary(File.ReadAllText(PubliConfig.HistoryPath));
        }

        [Fact]
        public void SearchAddsARowPerPageAndStartsThem()
        {
            Open();
            Row[] rows = Search("av170001");
            Assert.Equal(new[] { 1, 2 }, rows.Select(r => ((BilibiliPInfo)r.Tag).P));
            Assert.Equal(new[] { false, true }, rows.Select(r => ((BilibiliPInfo)r.Tag).IsMp4));
            Assert.All(rows, r => Assert.Equal(17000100 + ((BilibiliPInfo)r.Tag).P, ((BilibiliPInfo)r.Tag).Cid));
            Assert.Equal("标题", ((BilibiliPInfo)rows[0].Tag).Name);
            Assert.Equal("第二P", ((BilibiliPInfo)rows[1].Tag).PName);
            Assert.All(rows, r => Assert.False(r.isPause));
            Assert.Contains("av170001|0", History().Keys);
            Assert.True(SiteFixture.WaitFor(() => Ui(() => Field<Panel>("completedPanel").Controls.Count) == 2));
        }

        [Fact]
        public void SearchOfALinkInAudioModeAddsAnAudioRow()
        {
            Open();
            Row row = Search("https://www.bilibili.com/video/av170004/?p=1", true).Single();
            BilibiliPInfo info = (BilibiliPInfo)row.Tag;
            Assert.Equal(2, info.Type);
            Assert.EndsWith("/media/170004/1/a.mp3", info.Mp3Url);
            Assert.Contains("https://www.bilibili.com/video/av170004/?p=1|2", History().Keys);
        }

        [Fact]
        public void SearchWithoutAKnownAvNumberShowsAHintAndAddsNothing()
        {
            Open();
            foreach (string text in new[] { "", "没有号码", "av999" })
            {
                Assert.Empty(Search(text));
                Assert.NotEqual("", Ui(() => Field<Label>("searchHintLabel").Text));
                host.Run(() => Field<Label>("searchHintLabel").Text = "");
            }
            Assert.False(File.Exists(PubliConfig.HistoryPath));
        }

        [Fact]
        public void SpeedLimitIsAppliedAndKeptInTheSettingsFile()
        {
            Open();
            host.Run(() =>
            {
                Field<TextBox>("speedTextBox").Text = "512";
                Field<CheckBox>("speedCheckBox").Checked = true;
            });
            Assert.Equal(0.5f, PubliConfig.NewMaxSpeed);
            Assert.Contains("\"SpeedKB\": \"512\"", File.ReadAllText(PubliConfig.ConfigPath));
            host.Run(() => Field<TextBox>("speedTextBox").Text = "快");
            Assert.Equal(0.5f, PubliConfig.NewMaxSpeed);
            Assert.NotEqual("", Ui(() => Field<Label>("hintLabel").Text));
            host.Run(() => Field<CheckBox>("speedCheckBox").Checked = false);
            host.Run(() => Field<TextBox>("speedTextBox").Text = "512");
            Assert.Equal(0f, PubliConfig.NewMaxSpeed);
            Assert.Contains("\"SpeedLimit\": false", File.ReadAllText(PubliConfig.ConfigPath));
            PubliConfig.NewMaxSpeed = 0;
        }

        [Fact]
        public void StartWithSystemWritesTheRunKeyOrPutsTheBoxBack()
        {
            Open();
            CheckBox box = Field<CheckBox>("autoStartCheckBox");
            bool before = Ui(() => box.Checked);
            host.Form.BeginInvoke((Action)(() => box.Checked = !before));
            RowHost.Answer("S6_0006", "No");
            Assert.True(SiteFixture.WaitFor(() => Ui(() => box.Checked) == before));

            // Checking names the program's command line in the Run key; unchecking removes it.
            foreach (bool on in new[] { !before, before })
            {
                host.Form.BeginInvoke((Action)(() => box.Checked = on));
                RowHost.Answer("S6_0006", "Yes");
                RowHost.Answer("", "OK");
                using (Microsoft.Win32.RegistryKey run = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                {
                    Assert.Equal(on ? "\"" + Application.ExecutablePath + "\" -mini" : null, run.GetValue("QuavaZa"));
                }
                Assert.Equal(on, Ui(() => box.Checked));
            }
        }
    }
}
