using System.Collections.Generic;
using Newtonsoft.Json;

namespace Common
{
    /// <summary>
    /// JSON 与字典的转换
    /// </summary>
    public static class JsonToDictionary
    {
        public static string ObjectToJSON(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static Dictionary<string, string> JSONToDictionary(string json)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
        }
    }

    public static class PublicVar
    {
        /// <summary>
        /// 任务列表的宽度
        /// </summary>
        public static int Download_Complete_Width = 800;
    }
}
