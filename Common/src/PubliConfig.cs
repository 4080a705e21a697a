using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace Common
{
    /// <summary>
    /// 程序设置(读自程序目录下的 Config.json)和运行时状态
    /// </summary>
    public static class PubliConfig
    {
        public static string ConfigPath = Path.Combine(Application.StartupPath, "Config.json");
        private static readonly JObject Settings = File.Exists(ConfigPath) ? JObject.Parse(File.ReadAllText(ConfigPath)) : new JObject();

        #region 设置
        public static string Language = Read("Language", "zh-CN");
        /// <summary>站点接口地址, 以 / 结尾</summary>
        public static string ApiUrl = Read("ApiUrl", "http://127.0.0.1:8400/");
        public static string CNZZUrl = Read("CNZZUrl", "http://127.0.0.1:8400/");
        public static string HttpProt = Read("HttpProt", "https");
        public static string FfmpegPath = Read("FfmpegPath", "ffmpeg");
        public static string Danmu2AssFilePath = FullPath(Read("Danmu2AssFilePath", "danmaku2ass.py"));
        public static string DownloadDir = FullPath(Read("DownloadDir", "Download"));
        public static string TempDir = FullPath(Read("TempDir", "Temp"));
        public static string BgImagePath = FullPath(Read("BgImagePath", "bg.jpg"));
        public static string HistoryPath = FullPath(Read("HistoryPath", "History.json"));
        public static string TaskListPath = FullPath(Read("TaskListPath", "DownList.json"));
        public static string LoginPath = FullPath(Read("LoginPath", "User.json"));
        public static string CloseFIPSPath = FullPath(Read("CloseFIPSPath", "CloseFIPS.exe"));
        public static string CloseFIPSUrl = Read("CloseFIPSUrl", "");
        public static bool ShowLog = Read("ShowLog", false);
        public static bool Debug = Read("Debug", false);
        public static bool LowProfile = Read("LowProfile", false);
        /// <summary>超过此大小(MiB)的文件分段下载</summary>
        public static int DDurlsLength = Read("DDurlsLength", 100);
        public static int MaxTask = Read("MaxTask", 3);
        public static Color DownloadBackColor = Color.FromArgb(Convert.ToInt32(Read("DownloadBackColor", "#503C94D4").TrimStart('#'), 16));
        public static Color DownloadBackColor_Error = Color.FromArgb(Convert.ToInt32(Read("DownloadBackColor_Error", "#50D43C3C").TrimStart('#'), 16));
        public static string VideoFormat = Read("VideoFormat", "mp4");
        public static string FlvFormat = Read("FlvFormat", "flv");
        public static string AudioFormat = Read("AudioFormat", "mp3");
        public static bool AutoFlvToMp4 = Read("AutoFlvToMp4", false);
        public static bool GetBarrage = Read("GetBarrage", true);
        public static bool PlayDownedSound = Read("PlayDownedSound", true);
        public static bool ShowDownTips = Read("ShowDownTips", true);
        public static bool SpeedLimit = Read("SpeedLimit", false);
        /// <summary>限速, KB/s</summary>
        public static string SpeedKB = Read("SpeedKB", "1024");
        #endregion

        #region 运行时状态
        public static int NowTask = 0;
        public static readonly object NowTask_lock = new object();
        /// <summary>限速, MiB/s, 0 不限速</summary>
        public static float NewMaxSpeed = 0;
        public static string downTime = "";
        public static long downLength = 0;
        public static bool ForcedEnabled = false;
        public static string OpenUrl = "";
        public static readonly object LogLock = new object();
        private static string logData = "";
        /// <summary>待显示的日志; 读取时交出并清空</summary>
        public static string LogData
        {
            get { lock (LogLock) { string s = logData; logData = ""; return s; } }
            set { lock (LogLock) { logData = value; } }
        }
        #endregion

        /// <summary>
        /// 保存一项设置到设置文件
        /// </summary>
        public static void Save(string key, object value)
        {
            lock (Settings)
            {
                Settings[key] = JToken.FromObject(value);
                File.WriteAllText(ConfigPath, Settings.ToString());
            }
        }

        private static T Read<T>(string key, T def)
        {
            JToken token = Settings[key];
            return token == null ? def : token.ToObject<T>();
        }

        private static string FullPath(string path)
        {
            return path == "" ? "" : Path.Combine(Application.StartupPath, path);
        }
    }
}
