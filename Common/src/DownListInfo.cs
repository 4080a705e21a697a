using System.Collections.Generic;
using System.IO;
using Mode;
using Newtonsoft.Json;

namespace Common
{
    /// <summary>
    /// 保存的任务列表
    /// </summary>
    public static class DownListInfo
    {
        private static List<JJ_DownInfo> list;

        /// <summary>
        /// 保存的任务(首次读取时从文件载入)
        /// </summary>
        public static List<JJ_DownInfo> List
        {
            get
            {
                lock (typeof(DownListInfo))
                {
                    if (list == null)
                    {
                        list = File.Exists(PubliConfig.TaskListPath) ? JsonConvert.DeserializeObject<List<JJ_DownInfo>>(File.ReadAllText(PubliConfig.TaskListPath)) : null;
                        if (list == null) list = new List<JJ_DownInfo>();
                    }
                    return list;
                }
            }
        }

        /// <summary>
        /// 添加或更新任务
        /// </summary>
        public static void Set(JJ_DownInfo Info)
        {
            lock (typeof(DownListInfo))
            {
                if (!List.Contains(Info)) List.Add(Info);
                Save();
            }
        }

        /// <summary>
        /// 删除任务
        /// </summary>
        public static void Del(JJ_DownInfo Info)
        {
            lock (typeof(DownListInfo))
            {
                List.Remove(Info);
                Save();
            }
        }

        private static void Save()
        {
            File.WriteAllText(PubliConfig.TaskListPath, JsonConvert.SerializeObject(list, Formatting.Indented));
        }
    }
}
