using System.Collections.Generic;
using Common.lang;

namespace Common
{
    /// <summary>
    /// 界面语言
    /// </summary>
    public static class Language
    {
        /// <summary>
        /// 取设置语言的文本; 表中没有或未设语言时返回键本身
        /// </summary>
        public static string GetMsg(string key)
        {
            Dictionary<string, string> table = null;
            switch (PubliConfig.Language)
            {
                case "zh-HK": table = ChineseHongKongStrings.Default; break;
                case "en-US": table = EnglishUs.Default; break;
                case "ja-JP": table = JapaneseStrings.Default; break;
            }
            string text;
            return table != null && table.TryGetValue(key, out text) ? text : key;
        }
    }
}
