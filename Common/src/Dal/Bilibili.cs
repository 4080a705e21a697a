using System.Collections.Generic;
using Common;
using Mode;
using Newtonsoft.Json.Linq;

namespace Dal
{
    /// <summary>
    /// 站点接口(地址为设置 ApiUrl)
    /// </summary>
    public static class Bilibili
    {
        /// <summary>
        /// 视频的各分P(Av, Cid, P, Name, PName); 站点不认识的av号返回空列表
        /// </summary>
        public static List<BilibiliPInfo> GetPages(int Av)
        {
            List<BilibiliPInfo> pages = new List<BilibiliPInfo>();
            JObject json = JObject.Parse(NewC.GET_HTTP(string.Format("{0}x/web-interface/view?aid={1}", PubliConfig.ApiUrl, Av), "", true));
            if ((int)json["code"] != 0) return pages;
            foreach (JToken page in json["data"]["pages"])
            {
                pages.Add(new BilibiliPInfo
                {
                    Av = Av,
                    Cid = (int)page["cid"],
                    P = (int)page["page"],
                    Name = (string)json["data"]["title"],
                    PName = (string)page["part"]
                });
            }
            return pages;
        }

        /// <summary>
        /// 分P的下载地址, 每段一项(主地址, 然后是备用地址); 失败时没有任何一段
        /// </summary>
        public static bilibiliDownInfo GetDownInfo(BilibiliPInfo Info)
        {
            bilibiliDownInfo DownInfo = new bilibiliDownInfo();
            try
            {
                JObject json = JObject.Parse(NewC.GET_HTTP(string.Format("{0}x/player/playurl?avid={1}&cid={2}&qn={3}", PubliConfig.ApiUrl, Info.Av, Info.Cid, Info.Qu), "", true));
                if ((int)json["code"] != 0) return DownInfo;
                JToken data = json["data"];
                DownInfo.IsMp4 = (string)data["format"] == "mp4";
                DownInfo.AudioUrl = (string)data["audio"] ?? "";
                foreach (JToken durl in data["durl"])
                {
                    List<string> urls = new List<string> { (string)durl["url"] };
                    urls.AddRange(durl["backup_url"].ToObject<string[]>());
                    DownInfo.Durls.Add(new DownInfoDurl { Urls = urls.ToArray() });
                }
            }
            catch
            {
            }
            return DownInfo;
        }
    }
}

namespace Dal.bi
{
    /// <summary>
    /// 登录用户: 登录不在此重建, 有保存的登录文件即为已登录
    /// </summary>
    public class User
    {
        public bool IsLogin { get { return System.IO.File.Exists(PubliConfig.LoginPath); } }
        public string Name = "";
        public bool IsVip;

        /// <summary>
        /// 读取保存的登录文件 {"Name":..,"IsVip":..}
        /// </summary>
        public static User Load()
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<User>(System.IO.File.ReadAllText(PubliConfig.LoginPath));
        }
    }
}
