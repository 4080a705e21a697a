/*
 * Downloads one media file from a set of candidate URLs on a worker thread: it cuts the file into
 * byte ranges, fetches them one after another into temporary files, and joins them in order. Start
 * launches GetFileSizeAndDownload, which probes the URLs for the length and Accept-Ranges header,
 * then either fetches the whole range at once or splits it into parts of about
 * PubliConfig.DDurlsLength MiB. Each part goes through DownloadSingleFile, which cuts it into
 * chunks of about 2 MiB. RequestChunk fetches each chunk with retries and mirror rotation, and
 * once the last chunk is counted it calls MergeChunks to build the part file. Parts are then
 * merged into SavePath, and progress and outcome are read from DownloadSize, IsComplete, Error and
 * ErrorStr.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using RestSharp;
using Mode;

namespace Common
{
    public class NewMultiThreadDownload
    {
        /// <summary>
        /// Source of the four random digits added to a temp path when the usual name is held open
        /// by another stream.
        /// </summary>
        private Random random = new Random();
        /// <summary>  
        /// 状态  
        /// </summary>  
        public BilibiliPInfo Pinfo = new BilibiliPInfo();

        /// <summary>
        /// Set to true as soon as a merge attempt starts, and never reset afterwards.
        /// </summary>
        public bool merge = false;
        /// <summary>
        /// Set by setError or after five failed merge attempts. IsComplete can be true at the same
        /// time, so callers must check this flag to tell failure from success.
        /// </summary>
        public bool Error = false;
        public string ErrorStr = "";

        public string FileName { get; set; }
        /// <summary>
        /// One-based index into the Durls list returned by Dal.Bilibili.GetDownInfo. A value of 0
        /// passed to the constructor becomes 1, which selects the first entry.
        /// </summary>
        private int NowPlayDurls = 0;

        /// <summary>  
        /// 视频cid  
        /// </summary>  
        private int CID;
        /// <summary>  
        /// 文件大小  
        /// </summary>  
        public long FileSize { get { return fileSize; } }
        /// <summary>  
        /// 下载大小  
        /// </summary>  
        public long DownloadSize { get { return downloadSize; } }
        /// <summary>  
        /// 是否下载完成  
        /// </summary>  
        public bool IsComplete { get { return isComplete; } }
        /// <summary>
        /// Only setError changes this flag.
        /// </summary>
        public bool IsStop { get { return isStop; } }
        /// <summary>  
        /// 暂停下载  
        /// </summary>  
        public bool Pause = false;
        /// <summary>  
        /// 线程数  
        /// </summary>  
        public int ThreadNum { get { return threadNum; } }
        /// <summary>
        /// Chunk count for the range being fetched. DownloadSingleFile recomputes it for each
        /// range, and RequestChunk compares completeCount against it to decide when to merge.
        /// </summary>
        private int threadNum;
        /// <summary>  
        /// 当前下载目标文件路径  
        /// </summary>  
        private string tempFilePath;
        /// <summary>  
        /// 保存路径  
        /// </summary>  
        public string SavePath { get { return savePath; } set { savePath = value; } }
        /// <summary>
        /// Final output path. A file already here with exactly the probed length makes the download
        /// finish with no transfer.
        /// </summary>
        private string savePath;
        /// <summary>  
        /// 文件地址  
        /// </summary>  
        private string[] fileUrls;
        /// <summary>  
        /// 字节  
        /// </summary>  
        private long downloadSize = 0;
        /// <summary>  
        /// 是否下载完成  
        /// </summary>  
        private bool isComplete = false;
        /// <summary>  
        /// 线程完成数  
        /// </summary>  
        private short completeCount = 0;
        /// <summary>  
        /// 文件总大小  
        /// </summary>  
        private long fileSize = 0;
        /// <summary>  
        /// 是否停止  
        /// </summary>  
        private bool isStop = false;
        /// <summary>  
        /// 正在下载的分块数  
        /// </summary>  
        private int runningChunks = 0;
        /// <summary>  
        /// 当前下载地址  
        /// </summary>  
        private string currentUrl;
        /// <summary>  
        /// Accept-Ranges 响应头  
        /// </summary>  
        private string acceptRanges = "";
        /// <summary>  
        /// 备用下载地址  
        /// </summary>  
        private List<string> mirrorUrls = new List<string>();
        /// <summary>  
        /// 待合并的分块文件  
        /// </summary>  
        private List<string> FileNeedDelete = new List<string>();
        /// <summary>
        /// Guards only the increment of completeCount.
        /// </summary>
        private object completeLock = new object();

        /// <summary>  
        /// 设置值  
        /// </summary>  
        /// <param name="header">Header </param>  
        /// <param name="name">名字</param>  
        /// <param name="value">值</param>  
        public static void SetHeaderValue(WebHeaderCollection header, string name, string value)
        {
            // Writes straight into the header collection's non-public inner name/value store
            // instead of calling Add. If the property is not found, the header is silently not
            // set.
            var property = typeof(WebHeaderCollection).GetProperty("InnerCollection",
                BindingFlags.Instance | BindingFlags.NonPublic);
            if (property != null)
            {
                var collection = property.GetValue(header, null) as System.Collections.Specialized.NameValueCollection;
                collection[name] = value;
            }
        }

        /// <summary>  
        /// 构造函数  
        /// </summary>  
        /// <param name="threadNum">线程数目</param>  
        /// <param name="fileUrl">下载URI</param>  
        /// <param name="savePath">保存路径</param>  
        public NewMultiThreadDownload(int threadNum, string[] fileUrl, string savePath,int CID, int NowDurls,BilibiliPInfo PInfo)
        {
            Pinfo = PInfo;
            // Example: NowDurls 0 becomes 1, so Durls[NowPlayDurls - 1] later reads index 0.
            this.NowPlayDurls = NowDurls == 0  ? 1 : NowDurls;
            this.CID = CID;
            threadNum = 0;   //强制修改，不给用户修改权限
            // This static setting applies process-wide to ServicePoints created after it, not only
            // to this downloader.
            System.Net.ServicePointManager.DefaultConnectionLimit = 1024; //连接限制暂时改为一次性最大连接1024个，由于非异步说一个连接就无法继续执行了，所以要改大一些，但是同时增加会增加系统CPU的负担
            this.threadNum = threadNum;
            this.fileUrls = fileUrl;
            this.savePath = savePath;
        }


        /// <summary>  
        /// 开始  
        /// </summary>  
        public void Start()
        {
            // Start returns at once. All work, including probing, downloading and merging, runs on
            // this new foreground thread, and its results appear only through the public state.
            Thread thread = new Thread(new ThreadStart(GetFileSizeAndDownload));
            thread.Start();
        }


        /// <summary>  
        /// 获取文件大小  
        /// </summary>  
        private void GetFileSizeAndDownload()
        {
            List<string> cosUrls = new List<string>();
            List<string> probeUrls = new List<string>();

            foreach (string url in fileUrls)
            {
                Uri uri = new Uri(url);
                // Hosts whose name contains "cos" go to the end of the probe order, so one of them
                // becomes currentUrl only if no other host answers first.
                if (uri.Host.ToLower().Contains("cos"))
                {
                    cosUrls.Add(url);
                } else probeUrls.Add(url);
            }
            //注意判断顺序
            foreach(string url in cosUrls)
            {
                probeUrls.Add(url);
            }


            bool firstAnswer  = true;
            acceptRanges = "";
            foreach (string url in probeUrls) 
            {
                try
                {

                    // The probe is a plain GET that reads only the response headers; it is aborted
                    // before any body is read.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Referer = "https://www.bilibili.com/";
                    request.Headers.Add("Origin", "https://www.bilibili.com");
                    request.Headers.Add("Accept-Language", "zh-CN,zh;q=0.9");
                    request.Headers.Add("x-backup-request-id", Guid.NewGuid().ToString()); //这个名字不能改成全小写，建议检查其他Headers的Key的大小写
                    request.Accept = "*/*";
                    request.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64; rv:56.0) Gecko/20100101 Firefox/56.0";
                    SetHeaderValue(request.Headers, "sec-fetch-mode", "cors");
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    // Only the first host that responds sets fileSize, currentUrl and Accept-Ranges.
                    // Every host whose length matches, including that first one, becomes a
                    // fallback mirror.
                    if (firstAnswer)
                    {
                        fileSize = response.ContentLength;
                        currentUrl = url;
                        acceptRanges = response.Headers["Accept-Ranges"];
                    }
                    // The first answer always matches its own length, so mirrorUrls[0] is the
                    // initial currentUrl. A later host with a different length is not used as a
                    // fallback.
                    if (response.ContentLength == fileSize)
                    {
                        mirrorUrls.Add(url);
                    }
                    request.Abort();
                    response.Close();
                    //检验本地文件是否正确
                    FileInfo file = new FileInfo(savePath);
                    // This check runs after every successful probe, so a complete file at savePath
                    // ends the method before anything is fetched.
                    if (file.Exists && file.Length == fileSize)
                    {
                        downloadSize = fileSize;
                        isComplete = true;
                        return;
                    }
                    firstAnswer = false;
                } catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    continue;
                }
            }


            // fileSize stays 0 when every probe throws, because the catch only logs and moves on.
            if(fileSize == 0)
            {
                ErrorStr = Language.GetMsg("无法获得最高预览视频，可能是ffmpeg问题或是个会员预览视频导致的");
                setError();
            }
            else if (fileSize / 1024 / 1024 <= PubliConfig.DDurlsLength)
            {
                // The threshold uses whole MiB from integer division. With DDurlsLength 100, a
                // size of 105906175 bytes gives 101 and is split into parts, while 104857599 gives
                // 99 and is fetched here as one range. The range end is exclusive, and its chunks
                // are merged into savePath.
                DownloadSingleFile(currentUrl, new long[] { 0, fileSize }, savePath);
                // A pause, or a chunk out of retries, stops before the merge: that is an error.
                if (Pause) setError();
                else isComplete = true;
            }
            else
            {
                // Example: with DDurlsLength 100, a 262144000-byte file gives 2.5, so 2 + 1 = 3
                // parts. An exact multiple also adds one, so a 200 MiB file gives 3 parts.
                int partCount = (int)(fileSize / (PubliConfig.DDurlsLength * 1024.00 * 1024.00)) + 1;
                string base_path = Application.StartupPath + @"\TempVideos";
                if (!Directory.Exists(base_path)) Directory.CreateDirectory(base_path);
                // This local list of part files hides the field of the same name.
                // DownloadSingleFile clears that field and refills it with chunk files for each
                // part.
                List<string> FileNeedDelete = new List<string>();
                string fullPath = "";
                for (int i = 0; i < partCount; i++)
                {
                    // The retry count is per part, so each part gets its own 100 retries.
                    int ErrorTryNum = 0;
                    while (true)
                    {
                        try
                        {
                            long[] averages = new long[2];
                            fullPath = String.Format(@"{0}\{1}", base_path, this.CID + "_HSDU_" + i.ToString());
                            // IsInUseOrCreate also creates the file empty when it is missing. If
                            // the name is locked, a suffix such as "4821.ttvideo" is added, and
                            // that path is rebuilt on every retry.
                            if(IsInUseOrCreate(fullPath)) fullPath = fullPath + random.NextDouble().ToString().Substring(2, 4) + ".ttvideo";
                            // A retry that reuses the same path does not list the part twice, so
                            // the final merge does not copy it twice.
                            if (!FileNeedDelete.Contains(fullPath)) FileNeedDelete.Add(fullPath);
                    
                            // Example: fileSize 262144003 and partCount 3 give averageSize
                            // 87381334 and remainSize 1. Part 2 then spans 174762668 to 262144003,
                            // with the end exclusive, unlike the inclusive chunk ranges.
                            long averageSize = fileSize / partCount;
                            long remainSize = fileSize % partCount;
                            List<long> sizes = new List<long>();
                            sizes.Add(i * averageSize);

                            if (remainSize != 0 && partCount - 1 == i)
                                sizes.Add(i * (averageSize) + (averageSize) + remainSize);
                            else
                                sizes.Add(i * (averageSize) + (averageSize));
                            averages = new long[] { sizes[0], sizes[1]};


                            // This resumes from an earlier run. A part file already holding
                            // exactly its byte count is counted as downloaded and skipped. The
                            // empty file created above has length 0, so it fails this test.
                            if (File.Exists(fullPath) && new FileInfo(fullPath).Length == (averages[1] - averages[0]))
                            {
                                downloadSize += (averages[1] - averages[0]);
                                break;
                            }

                            // Part 0 uses the probed currentUrl. Each later part asks for a fresh
                            // address and takes the first URL of the selected Durls entry, and
                            // this also replaces the current address for chunk requests.
                            if (i > 0)
                            {
                                bilibiliDownInfo DownInfo = Dal.Bilibili.GetDownInfo(Pinfo);
                                currentUrl = DownInfo.Durls[NowPlayDurls - 1].Urls[0];
                            }
                            // DownloadSingleFile merges this part's chunks into fullPath itself.
                            // If a chunk gives up and sets Pause, it returns without throwing, so
                            // the remaining parts return at once and the merge below is skipped.
                            DownloadSingleFile(currentUrl, averages, fullPath);
                        }
                        catch
                        {
                            // Any failure drops this path and retries the same part, a second
                            // apart, up to 100 times; a pause or the last failure ends the download
                            // as an error.
                            if (FileNeedDelete.Contains(fullPath)) FileNeedDelete.Remove(fullPath);
                            // The part is retried a second later, with its path recomputed from
                            // scratch.
                            Thread.Sleep(1000);
                            if (!Pause && ErrorTryNum++ < 100) continue;
                            setError();
                            return;
                        }
                        break;
                    }
                }
                // The parts are joined into savePath in index order, which is byte order.
                // MergeChunks does nothing if Pause is set.
                MergeChunks(FileNeedDelete,savePath);
                if (Pause) setError();
                else isComplete = true;
            }
        }


        /// <summary>  
        /// 检查文件是否可独占访问，不存在则创建  
        /// </summary>  
        /// <param name="path">文件路径</param>  
        /// <returns>文件被占用时返回true</returns>  
        private bool IsInUseOrCreate(string path) {
            // The method starts from "in use", so any exception, including a missing folder or
            // denied access, reports the path as unusable.
            bool inUse = true;
            FileStream fs = null;
            try
            {
                if (File.Exists(path))
                {
                    // An existing file is opened read-only and not truncated, so any partial or
                    // complete content stays for the resume checks.
                    fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);
                }
                else
                {
                    // A missing file is created empty at this point, as a side effect of the
                    // check.
                    fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                inUse = false;
            }
            catch
            {
            }
            finally
            {
                if (fs != null) fs.Close();
            }
            return inUse;
        }



        /// <summary>  
        /// 下载  
        /// </summary>  
        /// <param name="sourceUrl">下载地址</param>  
        /// <param name="averages">下载范围</param>  
        /// <param name="target">保存文件</param>  
        private void DownloadSingleFile(string sourceUrl,long[] averages,string target)
        {
            // One instance fetches several parts in a row, so the chunk counters and the chunk
            // list are reset for each range.
            completeCount = 0;
            FileNeedDelete.Clear();
            threadNum = 0;

            // MergeChunks, called with no arguments from RequestChunk, writes to this path.
            tempFilePath = target;
            long range = averages[1] - averages[0];

            // Chunks are about 2 MiB (2097152 bytes) each. For example, a range of 5242880 gives
            // threadNum 3, chunkSize 1747626 and remainder 2. The chunks are then 0-1747625, 1747626-3495251 and
            // 3495252-5242879, with the last one taking the remainder.
            threadNum = (int)(range / 2097152) + 1;
            int chunkSize = (int)(range / threadNum);
            int remainder = (int)(range % threadNum);
            // Chunk names come from the target name. For example, a part named "{CID}_HSDU_0" gets
            // chunks named "{CID}_HSDU_0_HSDU_2".
            string fileName = new FileInfo(target).Name;
            for (int i = 0; i < threadNum; i++)
            {
                // Pause is checked between chunks, so a chunk that gives up stops all later chunks
                // of this range.
                if (Pause)
                {
                    return;           
                }
                List<long> ranges = new List<long>();
                // Chunk bounds are inclusive and offset by the range start, to match the HTTP
                // Range header.
                ranges.Add(i * chunkSize + averages[0]);

                if (remainder != 0 && threadNum - 1 == i)
                    ranges.Add(i * chunkSize + chunkSize + remainder -1 + averages[0]);
                else
                    ranges.Add(i * chunkSize + chunkSize -1 + averages[0]);
                long[] chunkRange = new long[] { ranges[0], ranges[1] };


                string tempPath;

                string base_path = Application.StartupPath + @"\TempVideos";
                if (!Directory.Exists(base_path)) Directory.CreateDirectory(base_path);
                tempPath = String.Format(@"{0}\{1}", base_path,fileName + "_HSDU_" + i.ToString() );

                // runningChunks only rises here and falls when a chunk is counted; nothing in this
                // class reads it.
                runningChunks++;
                // RequestChunk blocks until its chunk is fetched or abandoned, so chunks are
                // transferred one at a time in order, and FileNeedDelete fills in byte order.
                RequestChunk(chunkRange, tempPath);
            }
        }
        private void RequestChunk(long[] range,string target)
        {

            ChunkDownloader chunk = new ChunkDownloader(); //由于遍历线程的不确定性，某些情况用等于导致文件名错乱
            chunk.Owner = this;
            chunk.FilePath = target;
            // IsOK marks the chunk as counted toward completion in the finally block. This covers
            // a chunk fetched, a chunk kept from a previous run, or a chunk abandoned after its
            // retries.
            bool IsOK = false;
            int ErrorTryNum = 0;

            while (true)
            {
                try
                {
                    string base_path = Application.StartupPath + @"\TempVideos";
                    if (!Directory.Exists(base_path)) Directory.CreateDirectory(base_path);
                    // A continue inside try still runs the finally block, which adds the path
                    // again on every attempt. These two removals keep each path listed only once
                    // before the next Add.
                    FileNeedDelete.Remove(chunk.FilePath);
                    if (IsInUseOrCreate(chunk.FilePath))
                    {
                        // If another stream holds the file, this attempt and later ones use a new
                        // randomly suffixed name. The merge then reads that name.
                        chunk.FilePath = chunk.FilePath + random.NextDouble().ToString().Substring(2, 4) + ".ttvideo";
                    }
                    FileNeedDelete.Remove(chunk.FilePath);

                    FileInfo file = new FileInfo(chunk.FilePath);
                    // An existing chunk with the full inclusive length, end minus start plus one,
                    // is reused without a request.
                    if (file.Exists && file.Length == range[1] - range[0] + 1)
                    {
                        IsOK = true;
                        break;
                    }


                    // The request goes to currentUrl, which the mirror rotation below may change
                    // between attempts.
                    RestClient rc = new RestClient(currentUrl);
                    // Both timeouts are 15 seconds, given in milliseconds.
                    rc.ReadWriteTimeout = 15 * 1000;
                    rc.Timeout = 15 * 1000;
                    rc.UserAgent = @"Mozilla/5.0 (Windows NT 10.0; WOW64; rv:56.0) Gecko/20100101 Firefox/56.0";
                    RestRequest request = new RestRequest(Method.GET);
                    request.AddHeader("Referer", "https://www.bilibili.com/");
                    // The Range header is inclusive at both ends. For example, "bytes=0-1747625"
                    // asks for 1747626 bytes.
                    request.AddHeader("Range", string.Format("bytes={0}-{1}", range[0], range[1]));
                    request.AddHeader("sec-fetch-site", "cross-site");
                    request.AddHeader("Origin", "https://www.bilibili.com");
                    request.AddHeader("Sec-Fetch-Mode", "cors");
                    request.AddHeader("Cache-Control", "no-cache");
                    request.AddHeader("Pragma", "no-cache");
                    request.AddHeader("Referrer-Policy", "no-referrer-when-downgrade");

                    if (acceptRanges != "") request.AddHeader("Accept-Ranges", acceptRanges);
                    
                    request.AddHeader("sec-fetch-mode", "cors");
                    request.AddHeader("Accept-Language", "zh-CN,zh;q=0.9");
                    request.AddHeader("x-backup-request-id", Guid.NewGuid().ToString());
                    // The response stream goes straight to WriteResponse, which writes it to
                    // chunk.FilePath. Success is judged only by the size of that file, not by the
                    // response.
                    request.ResponseWriter = new Action<Stream>(chunk.WriteResponse);
                    IRestResponse response = rc.Execute(request);

                    FileInfo written = new FileInfo(chunk.FilePath);
                    if (written.Exists && written.Length - 1 == range[1] - range[0])
                    {
                        IsOK = true;
                        break;
                    }
                    else
                    {
                        // On a short file, the first mirror moves to the end of the list and
                        // becomes currentUrl. Later chunks keep using it, and with one mirror the
                        // address never changes.
                        if (mirrorUrls.Count > 0)
                        {

                            currentUrl = mirrorUrls[0];
                            mirrorUrls.Remove(currentUrl);
                            mirrorUrls.Add(currentUrl);
                        }
                        Thread.Sleep(1000); //给个早起机会
                        // The counter is checked before it is incremented, so there are up to 100
                        // retries (101 attempts) per chunk.
                        if(ErrorTryNum++ < 100)
                        {
                            continue;
                        }
                        // Giving up sets Pause, which halts every later chunk, part and merge.
                        // Because IsOK is true, this chunk is still counted, and if it is the last
                        // one, MergeChunks is called but does nothing.
                        Pause = true;
                        IsOK = true; //强行中断
                    }
                    IsOK = true;
                }
                catch(Exception)
                {
                    // Like a short file: retried a second apart, then Pause stops the download.
                    Thread.Sleep(1000);
                    if (ErrorTryNum++ < 100)
                    {
                        continue;
                    }
                    // After an exception-driven give-up, IsOK stays false, so this chunk is not
                    // counted and no merge starts from here.
                    Pause = true;
                }
                finally
                {
                    // This runs on every attempt, including each retry that ends with continue.
                    FileNeedDelete.Add(chunk.FilePath);
                    if (IsOK)
                    {
                        // Each chunk, fetched or kept, counts its inclusive length once, here.
                        downloadSize += (range[1] - range[0] + 1);
                        if (runningChunks > 0) runningChunks--;
                        lock (completeLock)
                        {
                            completeCount++;
                        }
                        // When the count reaches threadNum, the chunks are merged into
                        // tempFilePath. Because chunks run one at a time, this is the last chunk
                        // of the current range.
                        if (completeCount == threadNum)
                        {
                            MergeChunks();
                        }
                    }
                }
                break;
            }
        }


        /// <summary>
        /// 设置合并成单一文件
        /// </summary>
        private void MergeChunks(List<string> tempVideos = null,string mergePath = "")
        {

            // With no arguments, the method merges the current range's chunk list into the path
            // set by DownloadSingleFile. The part-level call passes its own list and savePath
            // instead.
            if (tempVideos == null) tempVideos = FileNeedDelete;
            if (mergePath == "") mergePath = tempFilePath;

            int ErrTime = 0;
            while (true) {
                try
                {
                    // When paused, nothing is written and the temp files stay for a later resume.
                    if (Pause) break;
                    merge = true;
                    // FileMode.Create truncates the target, so each retry rewrites the output from
                    // the start.
                    Stream stream = new FileStream(mergePath, FileMode.Create);
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        // The list order is the byte order, so the output is a plain concatenation
                        // of the files.
                        foreach (string key in tempVideos)
                        {
                            using (FileStream fs = new FileStream(key, FileMode.Open))
                            {
                                using (BinaryReader reader = new BinaryReader(fs))
                                {
                                    // Each input is read whole into memory in one call, so peak
                                    // memory is the size of the largest part file.
                                    writer.Write(reader.ReadBytes((int)fs.Length));
                                }
                            }
                        }
                    }
                    // The chunks are deleted only once all are written, so a retry after an IO
                    // error still has them.
                    foreach (string key in tempVideos)
                    {
                        try
                        {
                            // A chunk that cannot be deleted is left behind.
                            File.Delete(key);
                        }
                        catch
                        {
                        }
                    }
                }
                catch(Exception E)
                {
                    Thread.Sleep(2000);
                    ErrTime++;
                    // There are up to five attempts, two seconds apart. For example, the fifth
                    // consecutive failure sets Error and stops.
                    if(ErrTime >= 5)
                    {
                        Console.WriteLine(E.ToString()+ "  文件操作IO错误");
                        // The output is missing or partial, so the download has failed.
                        ErrorStr = E.Message;
                        Error = true;
                        break;
                    }
                    continue;
                }
                break;
            }
        }



        /// <summary>  
        /// 设置为出错  
        /// </summary>  
        private void setError()
        {
            // An error also marks the download as complete and stopped, so only Error separates
            // failure from success.
            isComplete = isStop = Error = true;
        }

        /// <summary>
        /// 分块写入器
        /// </summary>
        private sealed class ChunkDownloader
        {
            /// <summary>
            /// RequestChunk may change this path to a suffixed name before the request is sent.
            /// </summary>
            public string FilePath;
            /// <summary>
            /// This gives the writer access to the downloader's Pause flag.
            /// </summary>
            public NewMultiThreadDownload Owner;
            /// <summary>
            /// 限速计数的锁, 各下载共用
            /// </summary>
            private static readonly object SpeedLock = new object();

            /// <summary>
            /// 将响应流写入文件，支持暂停和限速
            /// </summary>
            internal void WriteResponse(Stream stream)
            {
                // The buffer is 100 KiB, so each write and each speed-limit step covers at most
                // 102400 bytes.
                int bufferSize = 102400;
                byte[] buffer = new byte[bufferSize];
                // The first read happens before the file is opened. FileMode.Create then truncates
                // any earlier partial copy of the chunk.
                int readCount = stream.Read(buffer, 0, bufferSize);
                using (FileStream fs = new FileStream(FilePath, FileMode.Create))
                {
                    while (readCount > 0)
                    {
                        // A pause leaves a short file behind, which fails RequestChunk's length
                        // check on the next attempt.
                        if (Owner.Pause)
                        {
                            stream.Close();
                            fs.Close();
                            return;
                        }
                        // The speed limit is shared across all downloads through PubliConfig, with
                        // a window that resets each second. The window key is a timestamp to the
                        // second. NewMaxSpeed is in MiB/s: a value of 2 allows about 2097152 bytes
                        // per second. Once that is exceeded, the writer polls every 100 ms until
                        // the second changes. The window is read, reset and counted under one lock.
                        if (PubliConfig.NewMaxSpeed > 0f)
                        {
                            while (true)
                            {
                                lock (SpeedLock)
                                {
                                    string now = DateTime.Now.ToString("yyyyMMddHHmmss");
                                    if (PubliConfig.downTime != now)
                                    {
                                        PubliConfig.downTime = now;
                                        PubliConfig.downLength = 0L;
                                    }
                                    // A read is allowed while the window is not yet over the cap,
                                    // so one second can run up to one buffer past the limit.
                                    if (!(PubliConfig.downLength > PubliConfig.NewMaxSpeed * 1024f * 1024f))
                                    {
                                        PubliConfig.downLength += readCount;
                                        break;
                                    }
                                }
                                Thread.Sleep(100);
                            }
                        }
                        // The write happens outside the lock, after this read has been counted.
                        fs.Write(buffer, 0, readCount);
                        readCount = stream.Read(buffer, 0, bufferSize);
                    }
                }
            }
        }
    }
}
