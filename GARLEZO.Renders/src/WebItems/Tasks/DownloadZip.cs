/*
 * Downloads a zip in ranged blocks and can then check those blocks against a hash file on the
 * server. DoTest sizes the local file and builds the encoded download path, and every block item
 * reuses that path. Each finished block stores the hash it got back (requested with hasher=crc32)
 * in HashMap under its range key. When all blocks are done, DoThisCompleted fetches the path plus
 * ".kxhash.json" and passes the raw reply to CheckValidKxhashJson. The block size and timing list
 * are static, so every zip download in the process tunes the same values, and the zip-specific
 * fields, HashMap included, are saved to and restored from the config's string parameters.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.Extends;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class DownloadZip : TransferItemBase
    {
        private string sfn;

        public string ZipId { get; set; }

        public string ServerFilename
        {
            get
            {
                return this.sfn;
            }
            set
            {
                this.sfn = value;
            }
        }

        public string Username { get; set; }

        public long UserId { get; set; }

        public string SubuserId { get; set; }

        /// <summary>
        /// Stays empty until DoTest builds it, so DoTest must run before BuildCurrentTransferItem
        /// and DoThisCompleted read it.
        /// </summary>
        private string myUrl = "";
        public DownloadZip()
        {
            // Read once here, so a later change to OneTransferMaxItemCount only affects tasks
            // constructed afterwards.
            this.MaxThreadCount = OneTransferMaxItemCount;
            Cate = TransferType.DownloadZip;
            // An empty map turns the hash check on. ConfigToTransfer may replace it with the saved
            // map, and a null map skips the check in DoThisCompleted.
            this.HashMap = new Dictionary<string, HashObj>();
        }
        public static int OneTransferMaxItemCount { get; set; } = 3;

        /// <summary>
        /// Shared by every DownloadZip in the process. AddTimeSpanToList gets it and
        /// CurrentBlockSize by ref, so it can change the size used for later blocks.
        /// </summary>
        static List<decimal> UsedTimeSpanList = new List<decimal>(22);
        /// <summary>
        /// Size in MiB of the next block: 20 gives 20 * 1024 * 1024 = 20,971,520 bytes in
        /// GetNextBlockSize.
        /// </summary>
        static decimal CurrentBlockSize = 20M;
        protected override void OnTransferItemToNext(ITransferItem sender, bool succeeded)
        {
            if (HashMap != null)
            {
                // Senders are expected to be DownloadZip2Item. Test items stay out of the map, so
                // only real data blocks are compared, and a block that runs again for the same
                // RangeKey overwrites its earlier entry.
                var downloadItem = sender as DownloadZip2Item;
                if (!downloadItem.IsTest)
                {
                    HashMap[downloadItem.RangeKey] = new HashObj
                    {
                        BlockIndex = downloadItem.BlockIndex,
                        Value = downloadItem.HashValue,
                        BlockSize = downloadItem.BlockSize,
                        Position = downloadItem.StartPosition,
                    };
                }
            }
            // Timing is recorded for each finished item, test items included, before the base
            // class moves on to the next block.
            AddTimeSpanToList(ref UsedTimeSpanList, sender, ref CurrentBlockSize, this.DataCenter.GetValueOrDefault(), false);
            base.OnTransferItemToNext(sender, succeeded);
        }


        protected override async void DoThisCompleted()
        {
            if (HashMap != null)
            {
                await Task.Delay(1000);//必须保证最后完成的几个hash已经加入到hashmap并且只比较一轮
                if (HashMap.Count <= MaxThreadCount)
                {
                    await Task.Delay(1500);//在已经写了很长了，如果之前没有等到hashmap列表更新是必须等待一会
                }
                // The hash file has the same path as the download with ".kxhash.json" appended,
                // and it is requested from the same data center.
                var item = new GetDownloadHashJsonItem
                {
                    DataCenter = this.DataCenter,
                    Url = myUrl + ".kxhash.json"
                };
                item.Errored += Item_Errored;
                // An Exception event ends the download with an error, while API errors go to
                // Item_Errored, which may drop the check instead.
                item.Exception += (s, ev) => DoError("下载出错", "校验文件获取失败", "hasherror" + string.Join(",", TaskIdList));
                item.Complated += Item_Complated;
                item.Start();
            }
            else
            {
                base.DoThisCompleted();
            }

        }

        private void Item_Errored(object sender, ApiEventArgs<ApiResultBasic<object>> e)
        {
            // Only code 2 drops the hash check. HashMap becomes null, and the rerun goes straight
            // to base completion. Other error codes end the download with an error.
            if (e.ResultData.Code == 2)
            {
                HashMap = null;
                DoThisCompleted();
            }
            else
            {
                DoError($"下载出错{e.ResultData.Code}", "校验文件获取失败", "hasherror" + string.Join(",", TaskIdList));
            }
        }

        private Dictionary<string, HashObj> HashMap;
        private Dictionary<string, string> lastHashMap;
        private int HashSameCount = 0;
        /// <summary>
        /// The three fields are passed by ref, so CheckValidKxhashJson can replace them and keep
        /// its state between repeated checks.
        /// </summary>
        private void Item_Complated(object sender, ApiEventArgs<ApiResultBasic<object>> e)
        {
            CheckValidKxhashJson(TaskShow, e.RawData, ref HashMap, ref lastHashMap, ref HashSameCount);
        }


        protected virtual void OnTransferCompleted()
        {
            // Reports are sent only for transfers that took at least 1000 ms. totaltime is whole
            // seconds, so 65,400 ms is sent as 65, and status is 1 for Completed and 2 for any
            // other status.
            if (UsedTimespan < 1000)
            {
                return;
            }
            var item = new AddTransferTimeSpanRecordItem
            {
                SendData = new TransferTimeSpanRecordModel
                {
                    group = "",
                    taskids = string.Join(",", TaskIdList),
                    size = FileSize,
                    status = Status == TransferStatus.Completed ? 1 : 2,
                    totaltime = (int)(this.UsedTimespan / 1000),
                    datacenter = this.DataCenter.Value,
                    isp = ApiBasicItemChooseIpEx.LastTransferLineCate.ToString(),
                    method = 3
                }
            };
            item.Start();
        }

        protected override void DoTest()
        {
            try
            {
                using (var fs = File.OpenWrite(Filename))
                {
                    // Writing one zero byte at FileSize - 1 extends the file to its full length up
                    // front. With FileSize 0 the position would be -1, which throws a non-IO
                    // exception that the second catch ignores.
                    fs.Position = FileSize - 1;
                    fs.WriteByte(0);
                }
            }
            catch (IOException ex)
            {
                // Only an IOException stops the task. Any other exception is swallowed and the
                // download goes on.
                DoError("下载出错" + ex.ToString(), "IO错误", "ioerror" + string.Join(",", TaskIdList));
                return;
            }
            catch (Exception)
            {
            }
            this.myUrl = "api/v1/quavera/task/download";
            // Each non-empty '/' segment is encoded on its own, so the slashes stay as separators.
            var sfnss = this.ServerFilename.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in sfnss)
            {
                this.myUrl += "/" + WebUtility.UrlEncode(item);
            }
            // WebUtility.UrlEncode turns a space into '+' and a literal '+' into %2B, so this
            // swaps only the encoded spaces; "my file/a.zip" ends as
            // ".../download/my%20file/a.zip".
            this.myUrl = this.myUrl.Replace("+", "%20");
            base.StartOrContinue();
        }


        public override void Start()
        {
            base.Start();
        }

        protected override long GetNextBlockSize()
        {
            return (long)(CurrentBlockSize * 1024 * 1024);
        }

        protected override void ConfigToTransfer()
        {
            base.ConfigToTransfer();
            // The indexer throws if a key is missing, so zipid, serverfilename, subuserid, userid
            // and username must all be present. userid must also parse as a long.
            this.ZipId = this.TransferConfig.OtherParamters["zipid"];

            this.ServerFilename = this.TransferConfig.OtherParamters["serverfilename"];
            if (string.IsNullOrEmpty(ServerFilename))
            {
                GARLEZO.Basic.Output.Log.FastV(SolreRa.Shared.Recorder.Logger.Error, "server file name empty 1", this.ZipId);
            }
            this.SubuserId = this.TransferConfig.OtherParamters["subuserid"];

            this.UserId = long.Parse(this.TransferConfig.OtherParamters["userid"]);

            this.Username = this.TransferConfig.OtherParamters["username"];
            // hash is optional, and without it the map from the constructor stays. A saved "null"
            // deserializes to null, so a download that dropped the check keeps it off after
            // reload.
            if (this.TransferConfig.OtherParamters.TryGetValue("hash", out var hash))
            {
                HashMap = JsonConvert.DeserializeObject<Dictionary<string, HashObj>>(hash);
            }
        }

        protected override void TransfreToConfig()
        {
            base.TransfreToConfig();
            if (string.IsNullOrEmpty(ServerFilename))
            {
                GARLEZO.Basic.Output.Log.FastV(SolreRa.Shared.Recorder.Logger.Error, "server file name empty 2", this.ZipId);
            }
            this.TransferConfig.OtherParamters["zipid"] = this.ZipId;
            this.TransferConfig.OtherParamters["serverfilename"] = this.ServerFilename;
            this.TransferConfig.OtherParamters["subuserid"] = this.SubuserId;
            this.TransferConfig.OtherParamters["userid"] = this.UserId.ToString();
            this.TransferConfig.OtherParamters["username"] = this.Username;
            // A null HashMap is written as "null", which ConfigToTransfer reads back as null.
            this.TransferConfig.OtherParamters["hash"] = JsonConvert.SerializeObject(HashMap);
        }

        protected override ITransferItem BuildCurrentTransferItem()
        {
            var downloadItem = new DownloadZip2Item
            {
                SubUserId = this.SubuserId,
                Username = this.Username,
                UserId = this.UserId
            };
            downloadItem.Url = this.myUrl;
            ((Dictionary<string, object>)downloadItem.QueryParamters)["hasher"] = "crc32";
            return downloadItem;
        }

    }


}
