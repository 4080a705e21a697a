using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Mode;

namespace Common
{
    /// <summary>
    /// 常用方法
    /// </summary>
    public static class NewC
    {
        /// <summary>
        /// 文件保存路径: 目录\名称 - 分P名称.av(号)第(P).后缀
        /// </summary>
        public static string GetFilePath(int P, string Name, string PName, int Av, string ext, string dir)
        {
            return string.Format(@"{0}\{1} - {2}.av({3})第({4}).{5}", string.IsNullOrEmpty(dir) ? PubliConfig.DownloadDir : dir, FormatFileName(Name), FormatFileName(PName), Av, P, ext);
        }

        /// <summary>
        /// 任务的标题
        /// </summary>
        public static string GetFileName(BilibiliPInfo Info)
        {
            return string.Format("{0} - {1}", Info.Name, Info.PName);
        }

        /// <summary>
        /// 去掉文件名中不能用的字符
        /// </summary>
        public static string FormatFileName(string Name)
        {
            foreach (char c in @"\/:*?""<>|")
            {
                Name = Name.Replace(c, '_');
            }
            return Name.Trim();
        }

        /// <summary>
        /// 字节数转为可读的大小
        /// </summary>
        public static string FormatSize(double Size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            int i = 0;
            while (Size >= 1024 && i < units.Length - 1)
            {
                Size /= 1024;
                i++;
            }
            return string.Format("{0:0.##}{1}", Size, units[i]);
        }

        /// <summary>
        /// 记录日志, 由主窗口的日志框显示
        /// </summary>
        public static void SetLog(int Av, int P, int Type, string msg)
        {
            lock (PubliConfig.LogLock)
            {
                PubliConfig.LogData += string.Format("\n[av{0} P{1} {2}] {3}", Av, P, Type == 2 ? "音频" : "视频", msg);
            }
        }

        /// <summary>
        /// GET 请求, 返回文本
        /// </summary>
        public static string GET_HTTP(string Url, string Cookie, bool Decompress)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            if (!string.IsNullOrEmpty(Cookie)) request.Headers.Add("Cookie", Cookie);
            if (Decompress) request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 远程文件的大小, 失败时为0
        /// </summary>
        public static long GetFileLength(string Url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return response.ContentLength;
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 下载文件到指定位置
        /// </summary>
        public static void DownFile(string Url, string Path)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(Url, Path);
                }
            }
            catch { }
        }

        /// <summary>
        /// 文本的MD5
        /// </summary>
        public static string Get_MD5(string Text, bool Upper)
        {
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(Text)))
                {
                    sb.Append(b.ToString(Upper ? "X2" : "x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// 结束指定名称的进程
        /// </summary>
        public static void KillProcess(string Name)
        {
            foreach (Process p in Process.GetProcessesByName(Name))
            {
                try { p.Kill(); } catch { }
            }
        }

        /// <summary>
        /// 名称中出现的省份(拼音), 没有时为空
        /// </summary>
        public static string GetProvinces(string Name)
        {
            foreach (string province in PinYinConverter.Provinces.Keys)
            {
                if (Name.Contains(province)) return PinYinConverter.Get(province);
            }
            return "";
        }
    }
}
