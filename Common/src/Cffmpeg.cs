using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Common
{
    /// <summary>
    /// 通过 ffmpeg 处理视频
    /// </summary>
    public static class Cffmpeg
    {
        /// <summary>
        /// 按顺序合并分段文件; Inputs 形如 -iE"a.flv"-iE"b.flv"
        /// </summary>
        public static void Merge(string Inputs, string OutPath, long TotalLength)
        {
            List<string> lines = new List<string>();
            foreach (Match m in Regex.Matches(Inputs, "-iE\"([^\"]*)\""))
            {
                lines.Add("file '" + Native(m.Groups[1].Value).Replace("'", @"'\''") + "'");
            }
            string list = Native(OutPath) + ".txt";
            File.WriteAllLines(list, lines);
            Run(string.Format("-f concat -safe 0 -i \"{0}\" -c copy \"{1}\"", list, Native(OutPath)));
            File.Delete(list);
        }

        /// <summary>
        /// flv 转为 Path + ".mp4"
        /// </summary>
        public static void FlvToMp4(string Path)
        {
            Run(string.Format("-i \"{0}\" -c copy \"{0}.mp4\"", Native(Path)));
        }

        /// <summary>
        /// 从视频中提取音频
        /// </summary>
        public static void GetAudio(string VideoPath, string AudioPath, long Length)
        {
            Run(string.Format("-i \"{0}\" -vn \"{1}\"", Native(VideoPath), Native(AudioPath)));
        }

        private static void Run(string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(PubliConfig.FfmpegPath, "-y -loglevel error " + args);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardError = true;
            using (Process p = Process.Start(info))
            {
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (err != "") NewC.SetLog(0, 0, 0, "ffmpeg: " + err);
            }
        }

        /// <summary>
        /// ffmpeg 是本机程序, 路径用本机的分隔符
        /// </summary>
        private static string Native(string path)
        {
            return path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
        }
    }
}
