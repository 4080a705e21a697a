using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Common;
using Xunit;

namespace QuavaZa.Tests
{
    /// <summary>
    /// Media made with ffmpeg in a temporary folder, served by stubs/site_server.py on a free
    /// 127.0.0.1 port that PubliConfig.ApiUrl points at.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "quavaza-site-" + Guid.NewGuid().ToString("N"));
        public readonly string BaseUrl;
        private readonly Process server;

        public SiteFixture()
        {
            Video(170001, 1, "a.flv", "testsrc", 2, "-c:v libx264 -c:a aac -f flv", "标题", "第一P");
            File.WriteAllText(Path.Combine(Root, "170001", "1", "danmaku.xml"), "<?xml version=\"1.0\" encoding=\"UTF-8\"?><i><d p=\"1.5,1,25,16777215,0,0,0,0\">弹幕一</d></i>");
            Video(170001, 2, "b.mp4", "testsrc", 1, "-c:v libx264 -c:a aac", "标题", "第二P");
            Video(170002, 1, "1.flv", "testsrc", 1, "-c:v libx264 -c:a aac -f flv", "分段", "");
            Video(170002, 1, "2.flv", "testsrc2", 1, "-c:v libx264 -c:a aac -f flv", "分段", "");
            Video(170003, 1, "big.mp4", "testsrc2=size=640x360", 8, "-an -c:v mpeg4 -q:v 1", "大文件", "");
            Directory.CreateDirectory(Path.Combine(Root, "170006", "1"));
            File.WriteAllText(Path.Combine(Root, "170006", "title.txt"), "大文件二");
            File.Copy(MediaPath(170003, 1, "big.mp4"), MediaPath(170006, 1, "big.mp4"));
            Video(170004, 1, "v.mp4", "testsrc", 1, "-c:v libx264 -c:a aac", "音频", "");
            Ffmpeg("-f lavfi -i sine=duration=1 \"" + Path.Combine(Root, "170004", "1", "a.mp3") + "\"");
            // A stream whose address answers 404.
            Directory.CreateDirectory(Path.Combine(Root, "170005", "1", "broken.flv"));
            File.WriteAllText(Path.Combine(Root, "170005", "title.txt"), "坏");

            int port = FreePort();
            BaseUrl = string.Format("http://127.0.0.1:{0}/", port);
            string script = Path.Combine(RepoRoot, "stubs", "site_server.py");
            server = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" --port {1} --root \"{2}\"", script, port, Root)) { UseShellExecute = false });
            for (int i = 0; i < 100; i++)
            {
                try { new WebClient().DownloadString(BaseUrl + "stat.html"); break; }
                catch (WebException) { Thread.Sleep(100); }
            }
            PubliConfig.ApiUrl = BaseUrl;
        }

        public static string RepoRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "QuavaZa.sln"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        public string MediaPath(int aid, int page, string file)
        {
            return Path.Combine(Root, aid.ToString(), page.ToString(), file);
        }

        private void Video(int aid, int page, string file, string source, int seconds, string codec, string title, string part)
        {
            string dir = Path.Combine(Root, aid.ToString(), page.ToString());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(Root, aid.ToString(), "title.txt"), title);
            if (part != "") File.WriteAllText(Path.Combine(dir, "part.txt"), part);
            Ffmpeg(string.Format("-f lavfi -i {0} -f lavfi -i sine -t {1} {2} \"{3}\"", source, seconds, codec, Path.Combine(dir, file)));
        }

        public static void Ffmpeg(string args)
        {
            Run("ffmpeg", "-loglevel error -y " + args);
        }

        public static void Run(string program, string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo(program, args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Polls until the condition holds or the time runs out.</summary>
        public static bool WaitFor(Func<bool> done, int seconds = 60)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.Elapsed.TotalSeconds > seconds) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        public void Dispose()
        {
            try { server.Kill(); } catch { }
            try { Directory.Delete(Root, true); } catch { }
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture> { }
}
