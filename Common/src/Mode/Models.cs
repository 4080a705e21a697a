using System.Collections.Generic;

namespace Mode
{
    /// <summary>
    /// 一个分P的信息
    /// </summary>
    public class BilibiliPInfo
    {
        public int Av;
        public int Cid;
        public int P;
        public string Name = "";
        public string PName = "";
        /// <summary>0 视频, 2 音频</summary>
        public int Type;
        public bool IsMp4;
        public int Qu = 80;
        public string Mp3Url = "";
        public string dirPath = "";
        public string Provinces = "";
    }

    /// <summary>
    /// 分P的下载地址
    /// </summary>
    public class bilibiliDownInfo
    {
        public List<DownInfoDurl> Durls = new List<DownInfoDurl>();
        public bool IsMp4;
        public string AudioUrl = "";
    }

    /// <summary>
    /// 一段视频的地址: 主地址, 然后是备用地址
    /// </summary>
    public class DownInfoDurl
    {
        public string[] Urls = new string[0];
    }

    /// <summary>
    /// 保存的任务信息
    /// </summary>
    public class JJ_DownInfo
    {
        public string Name = "";
        public int Type;
        public BilibiliPInfo Pinfo = new BilibiliPInfo();
        public bool isComplete;
        public bool isError;
        public bool getAudio;
        public string SubText = "";
        public double Progress;
        public string FolderPath = "";
        public string Path = "";
    }
}
