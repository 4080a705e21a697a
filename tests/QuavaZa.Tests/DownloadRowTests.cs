using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Common;
using Dal;
using Mode;
using Xunit;
using Row = Control.Download;

namespace QuavaZa.Tests
{
    [Collection("site")]
    public class DownloadRowTests : IDisposable
    {
        private readonly SiteFixture site;
        private readonly RowHost host = new RowHost();
        private readonly string dir = Path.Combine(Path.GetTempPath(), "quavaza-rows-" + Guid.NewGuid().ToString("N"));

        public DownloadRowTests(SiteFixture site)
        {
            this.site = site;
            PubliConfig.DownloadDir = Path.Combine(dir, "Download");
            PubliConfig.TempDir = Path.Combine(dir, "Temp");
            PubliConfig.TaskListPath = Path.Combine(dir, "DownList.json");
            PubliConfig.Danmu2AssFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "danmaku2ass.py");
            Directory.CreateDirectory(PubliConfig.DownloadDir);
            Directory.CreateDirectory(PubliConfig.TempDir);
            PubliConfig.NowTask = 0;
            PubliConfig.MaxTask = 3;
            PubliConfig.NewMaxSpeed = 0;
            PubliConfig.GetBarrage = PubliConfig.AutoFlvToMp4 = PubliConfig.ShowDownTips = PubliConfig.PlayDownedSound = false;
        }

        public void Dispose()
        {
            host.Dispose();
            PubliConfig.NewMaxSpeed = 0;
        }

        private Row Start(int av, int page, bool isMp4, int type = 0, string mp3Url = "")
        {
            BilibiliPInfo info = Bilibili.GetPages(av).First(p => p.P == page);
            info.IsMp4 = isMp4;
            info.Type = type;
            info.Mp3Url = mp3Url;
            return host.Run(() =>
            {
                Row row = new Row { Tag = info, Width = 1000 };
                host.Downloading.Controls.Add(row);
                row.Start();
                return row;
            });
        }

        private string Status(Row row)
        {
            return host.Run(() => row.Controls.Find("状态", true)[0].Text);
        }

        private void WaitCompleted(Row row)
        {
            Assert.True(SiteFixture.WaitFor(() => host.Run(() => row.Parent == host.Completed)), Status(row));
        }

        private static string VideoPath(string ext, int av = 170001, int page = 1, string name = "标题", string part = "第一P")
        {
            return string.Format("{0}/{1} - {2}.av({3})第({4}).{5}", PubliConfig.DownloadDir, name, part, av, page, ext);
        }

        [Fact]
        public void VideoIsDownloadedMovedToCompletedWithCommentsAndTip()
        {
            PubliConfig.GetBarrage = PubliConfig.ShowDownTips = PubliConfig.PlayDownedSound = true;
            Row row = Start(170001, 1, false);
            WaitCompleted(row);
            string path = VideoPath("flv");
            Assert.Equal(File.ReadAllBytes(site.MediaPath(170001, 1, "a.flv")), File.ReadAllBytes(path));
            Assert.Equal(path.Replace('/', '\\'), row.DownInfo.Path.Replace('/', '\\'));
            Assert.True(row.isComplete);
            Assert.Equal(100, row.DownInfo.Progress);
            Assert.Equal("标题 - 第一P", host.Run(() => row.Controls.Find("标题", true)[0].Text));
            Assert.Contains("弹幕一", File.ReadAllText(Path.ChangeExtension(path, "xml")));
            Assert.True(SiteFixture.WaitFor(() => File.Exists(Path.ChangeExtension(path, "ass"))));
            Assert.Contains("弹幕一", File.ReadAllText(Path.ChangeExtension(path, "ass")));
            Assert.True(SiteFixture.WaitFor(() => host.Run(() => Application.OpenForms.OfType<Control.Tips>().Any())));
            Assert.Contains(row.DownInfo, DownListInfo.List);
            Assert.True(DownListInfo.List.First(i => i == row.DownInfo).isComplete);
        }

        [Fact]
        public void SegmentedVideoIsJoinedAndItsPartsDeleted()
        {
            PubliConfig.GetBarrage = true;
            Row row = Start(170002, 1, false);
            WaitCompleted(row);
            string path = VideoPath("flv", 170002, 1, "分段", "P1");
            Assert.True(new FileInfo(path).Length > new FileInfo(site.MediaPath(170002, 1, "1.flv")).Length);
            Assert.Empty(Directory.GetFiles(PubliConfig.TempDir, "17000201_*"));
            // Saved as finished, so the next start puts it in the completed list.
            Assert.True(Newtonsoft.Json.JsonConvert.DeserializeObject<JJ_DownInfo[]>(File.ReadAllText(PubliConfig.TaskListPath))[DownListInfo.List.IndexOf(row.DownInfo)].isComplete);
        }

        [Fact]
        public void FlvIsConvertedToMp4WhenAutoFlvToMp4()
        {
            PubliConfig.AutoFlvToMp4 = true;
            Row row = Start(170001, 1, false);
            WaitCompleted(row);
            Assert.True(new FileInfo(VideoPath("flv.mp4")).Length > 0);
            Assert.EndsWith(".flv.mp4", row.DownInfo.Path);
        }

        [Fact]
        public void AudioRowTakesTheAudioAddress()
        {
            string url = Bilibili.GetDownInfo(Bilibili.GetPages(170004)[0]).AudioUrl;
            Row row = Start(170004, 1, true, 2, url);
            Assert.True(SiteFixture.WaitFor(() => Status(row) == "任务完成" && row.isComplete), Status(row));
            string path = VideoPath("COVER.mp3", 170004, 1, "音频", "P1");
            Assert.Equal(File.ReadAllBytes(site.MediaPath(170004, 1, "a.mp3")), File.ReadAllBytes(path));
            Assert.Equal(path.Replace('/', '\\'), row.DownInfo.Path.Replace('/', '\\'));
        }

        [Fact]
        public void AudioRowWithoutAudioAddressExtractsItFromTheVideo()
        {
            Row row = Start(170001, 2, true, 2);
            Assert.True(SiteFixture.WaitFor(() => Status(row) == "音频提取完成"), Status(row));
            WaitCompleted(row);
            string path = VideoPath("mp3", 170001, 2, "标题", "第二P");
            Assert.True(new FileInfo(path).Length > 0);
            Assert.Empty(Directory.GetFiles(PubliConfig.TempDir));
        }

        [Fact]
        public void RowsPastMaxTaskWaitAndARowPausesAndResumes()
        {
            PubliConfig.MaxTask = 1;
            PubliConfig.NewMaxSpeed = 0.2f;
            Row first = Start(170003, 1, true);
            Row second = Start(170001, 1, false);
            Assert.True(second.isWait);
            Assert.Equal("已超过最大任务数", Status(second));
            Assert.True(SiteFixture.WaitFor(() => Status(first).Contains("速度")), Status(first));

            host.Run(() => first.PauseOrStart(null, null));
            Assert.True(first.isPause);
            Assert.True(SiteFixture.WaitFor(() => Status(first).Contains("已暂停")), Status(first));
            Assert.True(SiteFixture.WaitFor(() => PubliConfig.NowTask == 0));

            PubliConfig.NewMaxSpeed = 0;
            host.Run(() => first.PauseOrStart(null, null));
            Assert.False(first.isPause);
            WaitCompleted(first);
            Assert.Equal(File.ReadAllBytes(site.MediaPath(170003, 1, "big.mp4")), File.ReadAllBytes(VideoPath("mp4", 170003, 1, "大文件", "P1")));
        }

        [Fact]
        public void DeleteAsksThenRemovesTempPartsAndTheSavedEntry()
        {
            Row row = Start(170002, 1, false);
            WaitCompleted(row);
            File.WriteAllText(Path.Combine(PubliConfig.TempDir, "17000201_9.flv"), "part");
            host.Form.BeginInvoke((Action)(() => row.DelDownloadingTask(row.Controls.Find("删除图标", true)[0], new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0))));
            RowHost.Answer("询问", "OK");
            Assert.True(SiteFixture.WaitFor(() => row.IsDisposed));
            Assert.Empty(Directory.GetFiles(PubliConfig.TempDir));
            Assert.DoesNotContain(row.DownInfo, DownListInfo.List);
        }

        [Fact]
        public void DeletingARunningRowFreesOnlyItsOwnSlot()
        {
            PubliConfig.NewMaxSpeed = 0.2f;
            Row kept = Start(170003, 1, true);
            Row deleted = Start(170006, 1, true);
            Assert.Equal(2, PubliConfig.NowTask);
            host.Form.BeginInvoke((Action)(() => deleted.DelDownloadingTask(deleted.Controls.Find("删除图标", true)[0], new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0))));
            RowHost.Answer("询问", "OK");
            Assert.True(SiteFixture.WaitFor(() => deleted.IsDisposed));
            SiteFixture.WaitFor(() => PubliConfig.NowTask != 1, 2);
            Assert.Equal(1, PubliConfig.NowTask);
            Assert.False(kept.isPause || kept.isComplete);
            host.Run(() => kept.PauseOrStart(null, null));
            Assert.True(SiteFixture.WaitFor(() => PubliConfig.NowTask == 0));
        }

        [Fact]
        public void InitOfSavedEntriesMovesFinishedOnesAndPausesTheOthers()
        {
            BilibiliPInfo info = Bilibili.GetPages(170001)[0];
            Row done = null, open = null;
            host.Run(() =>
            {
                done = new Row { Loading = true, DownInfo = new JJ_DownInfo { Name = "a", Pinfo = info, isComplete = true, SubText = "任务完成" } };
                open = new Row { Loading = true, DownInfo = new JJ_DownInfo { Name = "b", Pinfo = info, SubText = "已下载" } };
                host.Downloading.Controls.Add(done);
                host.Downloading.Controls.Add(open);
                Assert.True(done.Init());
                Assert.True(open.Init());
            });
            Assert.True(host.Run(() => done.Parent == host.Completed));
            Assert.True(host.Run(() => open.Parent == host.Downloading && open.isPause && open.Controls.Find("暂停图标", true)[0].Visible));
            Assert.Equal("已下载", Status(open));
            Assert.Equal("标题 - 第一P", host.Run(() => open.Controls.Find("标题", true)[0].Text));
        }

        [Fact]
        public void TitleClickSetsThePageAndDoubleClickOpensTheFinishedFile()
        {
            Row row = Start(170001, 1, false);
            WaitCompleted(row);
            host.Run(() => RowHost.Raise(row.Controls.Find("标题", true)[0], "OnClick", EventArgs.Empty));
            Assert.Equal("https://www.bilibili.com/video/av170001", PubliConfig.OpenUrl);

            // The shell opens the finished file; an executable file shows that it was handed on.
            string marker = Path.Combine(dir, "opened");
            row.DownInfo.Path = Path.Combine(dir, "open.sh");
            File.WriteAllText(row.DownInfo.Path, "#!/bin/sh\ntouch '" + marker + "'\n");
            SiteFixture.Run("chmod", "+x \"" + row.DownInfo.Path + "\"");
            host.Run(() => RowHost.Raise(row, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0)));
            Assert.True(SiteFixture.WaitFor(() => File.Exists(marker)));
        }

        [Fact]
        public void NoStreamAddressShowsTheError()
        {
            Row row = host.Run(() =>
            {
                Row r = new Row { Tag = new BilibiliPInfo { Av = 999, Cid = 99901, P = 1, Name = "无" }, Width = 1000 };
                host.Downloading.Controls.Add(r);
                r.Start();
                return r;
            });
            RowHost.Answer("错误", "OK");
            Assert.True(row.isPause);
            Assert.StartsWith("发生错误", Status(row));
        }

        [Fact]
        public void MergeThatCannotRunShowsTheError()
        {
            string ffmpeg = PubliConfig.FfmpegPath;
            PubliConfig.FfmpegPath = Path.Combine(dir, "no-ffmpeg");
            try
            {
                Row row = Start(170002, 1, false);
                Assert.True(SiteFixture.WaitFor(() => Status(row).StartsWith("发生错误")), Status(row));
                Assert.True(row.isPause);
            }
            finally
            {
                PubliConfig.FfmpegPath = ffmpeg;
            }
        }

        [Fact]
        public void FailedDownloadMarksTheRowErrored()
        {
            Row row = Start(170005, 1, false);
            Assert.True(SiteFixture.WaitFor(() => Status(row).StartsWith("发生错误")), Status(row));
            Assert.True(row.DownInfo.isError);
            Assert.True(host.Run(() => row.Parent == host.Downloading));
        }
    }
}
