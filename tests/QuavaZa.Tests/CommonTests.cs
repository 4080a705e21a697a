using System;
using System.IO;
using System.Linq;
using Common;
using Dal;
using Mode;
using Resources;
using Xunit;

namespace QuavaZa.Tests
{
    [Collection("site")]
    public class CommonTests
    {
        private readonly SiteFixture site;

        public CommonTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void GetMsgGivesTheConfiguredTableTextOrTheKey()
        {
            string old = PubliConfig.Language;
            try
            {
                PubliConfig.Language = "en-US";
                Assert.Equal(StringTable.Get(32022), Language.GetMsg(StringTable.Get(31998)));
                Assert.Equal("没有的键", Language.GetMsg("没有的键"));
                PubliConfig.Language = "ja-JP";
                Assert.Equal("Reload", Language.GetMsg("Common.Button.Reload"));
                PubliConfig.Language = "zh-CN";
                Assert.Equal("Common.Button.Reload", Language.GetMsg("Common.Button.Reload"));
            }
            finally
            {
                PubliConfig.Language = old;
            }
        }

        private NewMultiThreadDownload Download(int aid, Func<bilibiliDownInfo, string[]> urls, string save, Action<NewMultiThreadDownload> started = null)
        {
            BilibiliPInfo info = Bilibili.GetPages(aid)[0];
            NewMultiThreadDownload down = new NewMultiThreadDownload(0, urls(Bilibili.GetDownInfo(info)), save, info.Cid, 0, info);
            down.Start();
            if (started != null) started(down);
            Assert.True(SiteFixture.WaitFor(() => down.IsComplete));
            return down;
        }

        [Fact]
        public void SmallFileIsDownloadedInChunksByteIdentical()
        {
            string save = Path.Combine(site.Root, "small.flv");
            NewMultiThreadDownload down = Download(170001, d => d.Durls[0].Urls, save);
            Assert.False(down.Error);
            Assert.Equal(File.ReadAllBytes(site.MediaPath(170001, 1, "a.flv")), File.ReadAllBytes(save));
            Assert.Equal(down.FileSize, down.DownloadSize);
        }

        [Fact]
        public void ResumedDownloadKeepsACompleteChunkAndCountsItOnce()
        {
            string save = Path.Combine(site.Root, "resumed.mp4");
            byte[] source = File.ReadAllBytes(site.MediaPath(170003, 1, "big.mp4"));
            string chunk = Path.Combine(System.Windows.Forms.Application.StartupPath, "TempVideos", "resumed.mp4_HSDU_0");
            Directory.CreateDirectory(Path.GetDirectoryName(chunk));
            File.WriteAllBytes(chunk, new ArraySegment<byte>(source, 0, source.Length / 2).ToArray());
            NewMultiThreadDownload down = Download(170003, d => d.Durls[0].Urls, save);
            Assert.Equal(source, File.ReadAllBytes(save));
            Assert.Equal(down.FileSize, down.DownloadSize);
        }

        [Fact]
        public void FileOverDDurlsLengthIsFetchedInPartsAndJoined()
        {
            int old = PubliConfig.DDurlsLength;
            PubliConfig.DDurlsLength = 1;
            try
            {
                string save = Path.Combine(site.Root, "big.mp4");
                byte[] source = File.ReadAllBytes(site.MediaPath(170003, 1, "big.mp4"));
                Assert.True(source.Length > 3 * 1024 * 1024);
                NewMultiThreadDownload down = Download(170003, d => d.Durls[0].Urls, save);
                Assert.False(down.Error);
                Assert.Equal(source, File.ReadAllBytes(save));
            }
            finally
            {
                PubliConfig.DDurlsLength = old;
            }
        }

        [Fact]
        public void FailingAddressFallsBackToTheBackup()
        {
            string save = Path.Combine(site.Root, "backup.flv");
            NewMultiThreadDownload down = Download(170001, d => new[] { site.BaseUrl + "media/170001/1/missing.flv", d.Durls[0].Urls[1] }, save);
            Assert.False(down.Error);
            Assert.Equal(File.ReadAllBytes(site.MediaPath(170001, 1, "a.flv")), File.ReadAllBytes(save));
        }

        [Fact]
        public void NoReachableAddressSetsError()
        {
            NewMultiThreadDownload down = Download(170001, d => new[] { site.BaseUrl + "media/170001/1/missing.flv" }, Path.Combine(site.Root, "none.flv"));
            Assert.True(down.Error);
            Assert.NotEqual("", down.ErrorStr);
        }

        [Fact]
        public void PausedOrUnfinishableDownloadEndsAsAnError()
        {
            // Paused before its first chunk: nothing is written.
            string save = Path.Combine(site.Root, "paused.flv");
            Assert.True(Download(170001, d => d.Durls[0].Urls, save, d => d.Pause = true).Error);
            Assert.False(File.Exists(save));

            // The output folder is missing, so the merge cannot write the file.
            Assert.True(Download(170001, d => d.Durls[0].Urls, Path.Combine(site.Root, "missing", "unwritable.flv")).Error);

            // A large file whose next part cannot get a fresh address while the site is offline.
            int old = PubliConfig.DDurlsLength;
            string api = PubliConfig.ApiUrl;
            PubliConfig.DDurlsLength = 1;
            try
            {
                NewMultiThreadDownload down = Download(170003, d => d.Durls[0].Urls, Path.Combine(site.Root, "offline.mp4"), d =>
                {
                    PubliConfig.ApiUrl = string.Format("http://127.0.0.1:{0}/", SiteFixture.FreePort());
                    d.Pause = true;
                });
                Assert.True(down.Error);
            }
            finally
            {
                PubliConfig.DDurlsLength = old;
                PubliConfig.ApiUrl = api;
            }
        }

        [Fact]
        public void UnknownVideoHasNoPagesAndNoStreams()
        {
            Assert.Empty(Bilibili.GetPages(999));
            Assert.Empty(Bilibili.GetDownInfo(new BilibiliPInfo { Av = 999, Cid = 99901 }).Durls);
        }
    }
}
