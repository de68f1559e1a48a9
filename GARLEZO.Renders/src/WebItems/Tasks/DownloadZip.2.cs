/*
 * Downloads a server file in blocks through the transfer base and keeps a CRC result for each
 * block. DoTest checks the disk by writing the file's last byte, builds the encoded download URL
 * and starts; BuildCurrentTransferItem then creates one DownloadZip2Item per block with a crc32
 * hasher. As each block finishes, OnTransferItemToNext stores its hash under its range key and
 * passes its timing to a static block-size tuner that every instance shares. When all blocks are
 * done, DoThisCompleted fetches the server's .kxhash.json and hands it to CheckValidKxhashJson
 * with the hash maps; a code 2 reply drops hashing and completes normally. ConfigToTransfer and
 * TransfreToConfig carry the zip id, server filename, user fields and the serialized hash map
 * through OtherParamters, so a resumed task keeps them.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Services;
using GARLEZO.Basic.Services.WebApis;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class DownloadZip : TransferItemBase
    {
        /// <summary>
        /// 允许同时处理任务项的最大数量;
        /// </summary>
        public static int OneTransferMaxItemCount
        {
            get;
            set;
        } = 3;

        /// <summary>
        /// Shared by every DownloadZip. Each finished item adds its timing here, and
        /// CurrentBlockSize is passed by ref beside it so the tuner can change it.
        /// </summary>
        static List<decimal> UsedTimeSpanList = new List<decimal>(22);
        /// <summary>
        /// Block size in MB, shared by all instances and read by GetNextBlockSize; the starting
        /// value 20 gives blocks of 20 × 1024 × 1024 = 20,971,520 bytes.
        /// </summary>
        static decimal CurrentBlockSize = 20;
        protected override void OnTransferItemToNext(ITransferItem sender,bool f)
        {
            // A null map means hash checking is off (for example after a code 2 reply), so no
            // block results are recorded.
            if (HashMap != null)
            {
                // The cast expects the DownloadZip2Item built by BuildCurrentTransferItem. Test
                // items are left out of the map so they never take part in the final check.
                var t = sender as DownloadZip2Item;
                if(!t.IsTest)
                    HashMap[t.RangeKey] = new HashObj() { BlockIndex = t.BlockIndex, Value = t.HashValue, BlockSize = t.BlockSize, Position = t.StartPosition };
            }
            // Timing is recorded for every item, test items included, before the base moves the
            // transfer on.
            AddTimeSpanToList(ref UsedTimeSpanList, sender, ref CurrentBlockSize,DataCenter.GetValueOrDefault(), false);
            base.OnTransferItemToNext(sender,f);
        }
        protected override async void DoThisCompleted()
        {
            if (HashMap != null)
            {
                await Task.Delay(1000);
                // Waits 1 s before asking for the hash file, plus another 1.5 s when the map holds
                // no more entries than MaxThreadCount (for example 3 or fewer blocks with 3
                // threads).
                if(HashMap.Count <= this.MaxThreadCount)
                {
                    await Task.Delay(1500);
                }
                // The hash file's URL is the download URL with .kxhash.json appended. The request
                // runs on its own and its handlers carry completion on, so this path returns
                // without calling base.DoThisCompleted.
                var t = new GetDownloadHashJsonItem()
                {
                    DataCenter = DataCenter,//必须要
                    Url = this.myUrl + ".kxhash.json"
                };
                t.Errored += GetDownloadHashJsonItem_Errored;
                // A transport exception fails the download, with the task ids in the error tag.
                t.Exception += (s, ev) => DoError("下载出错", "校验文件获取失败", "hasherror" + string.Join(",", TaskIdList));
                t.Complated += GetDownloadHashJsonItem_Complated;
                t.Start();
                return;
            }

            base.DoThisCompleted();
        }

        private void GetDownloadHashJsonItem_Errored(object sender, ApiEventArgs<ApiResultBasic<object>> e)
        {
            // Code 2 turns hash checking off and re-enters DoThisCompleted, which then takes the
            // base completion path; any other code fails the download with the code in the
            // message.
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

       
        /// <summary>
        /// Keyed by each block's range key, holding the block index, hash, size and start position.
        /// It is created empty in the constructor, may be replaced from saved config, and null
        /// means skip verification.
        /// </summary>
        Dictionary<string, HashObj> HashMap;
        /// <summary>
        /// lastHashMap and HashSameCount are passed by ref to CheckValidKxhashJson, so its state
        /// carries over between successive checks of this download.
        /// </summary>
        Dictionary<string, string> lastHashMap;
        int HashSameCount = 0;
        private void GetDownloadHashJsonItem_Complated(object sender, ApiEventArgs<ApiResultBasic<object>> e)
        {
            // The raw hash JSON is checked against HashMap; the ref arguments let the checker
            // update the map and the comparison state in place.
            CheckValidKxhashJson(this.TaskShow, e.RawData, ref HashMap, ref this.lastHashMap, ref this.HashSameCount);
        }

        protected virtual void OnTransferCompleted()
        {
            // Transfers with a UsedTimespan under 1000 ms are not reported. Otherwise status is 1
            // for Completed and 2 for anything else, and totaltime is whole seconds (65,400 ms
            // gives 65). DataCenter must have a value here.
            if (this.UsedTimespan < 1000)
                return;
            new AddTransferTimeSpanRecordItem()
            {
                SendData = new TransferTimeSpanRecordModel()
                {
                    group = "",
                    taskids = string.Join(",", this.TaskIdList),
                    size = this.FileSize,
                    status = this.Status == TransferStatus.Completed ? 1 : 2,/*1 完成 2 失败*/
                    totaltime = (int)(this.UsedTimespan / 1000),
                    datacenter = this.DataCenter.Value,
                    isp = GARLEZO.Renders.Services.Extends.ApiBasicItemChooseIpEx.LastTransferLineCate.ToString(),
                    method = 3
                }
            }.Start();
        }


        /// <summary>
        /// Stays empty until DoTest builds it, and both BuildCurrentTransferItem and
        /// DoThisCompleted read it, so DoTest has to run first.
        /// </summary>
        string myUrl = "";
        protected override void DoTest()
        {
            //快速判断 是否磁盘满了
            try
            {
                // Writing one zero byte at FileSize - 1 makes the file reach its full length up
                // front, so a full disk shows up as an IOException before any block is fetched.
                // With FileSize 0 the position would be -1; that exception is absorbed by the
                // second catch and the download goes on.
                using (System.IO.FileStream fs =
                System.IO.File.OpenWrite(this.Filename))
                {
                    fs.Position = FileSize - 1;
                    fs.WriteByte(0x00);
                }

            }
            catch (System.IO.IOException ioe)
            {
                DoError($"下载出错{ioe}", "IO错误", "ioerror" + string.Join(",", TaskIdList));
                return;
            }
            catch (Exception e)
            {
                //可能文件大小问题导致下载出错;
            }
            myUrl = "api/v1/quavera/task/download";
            // Each non-empty path segment is encoded on its own so the slashes stay. UrlEncode
            // turns spaces into + and a literal + into %2B, so the Replace only affects spaces: "a
            // b/c.zip" becomes ".../a%20b/c.zip".
            foreach (var t in this.ServerFilename.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                myUrl += "/" + System.Net.WebUtility.UrlEncode(t);
            }
            myUrl = myUrl.Replace("+", "%20");
            this.StartOrContinue();
        }


        public string ZipId
        {
            get;
            set;
        }
        string sfn;
        public string ServerFilename
        {
            get
            {
                return sfn;
            }
            set
            {
                sfn = value;
            }
        }

        public string Username { get; set; }
        public long UserId { get; set; }
        public string SubuserId { get; set; }

        public DownloadZip()
        {
            // The thread count is fixed at construction from the static setting, so later changes
            // to OneTransferMaxItemCount only affect new downloads.
            MaxThreadCount = OneTransferMaxItemCount;
            Cate = TransferType.DownloadZip;
            // Starting with an empty map turns hash checking on by default; ConfigToTransfer may
            // replace it with the saved state.
            this.HashMap = new Dictionary<string, HashObj>();
        }
        public override void Start()
        {
          
            base.Start();
        }


        protected override long GetNextBlockSize()
        {
            //注意此处类型转换 如果直接 decimal*int;因为长度19会被削断;
            return (long)(CurrentBlockSize * new decimal(1024) * 1024);
        }
        protected override void ConfigToTransfer()
        {
            base.ConfigToTransfer();
            // These indexer lookups throw if a key is missing, so saved configs must hold zipid,
            // serverfilename, subuserid, userid and username, and userid must parse as a long.
            this.ZipId = this.TransferConfig.OtherParamters["zipid"];
            ServerFilename = this.TransferConfig.OtherParamters["serverfilename"];
            if (string.IsNullOrEmpty(ServerFilename))
            {
                Logger.Error.LogFastV("server file name empty 1", this.ZipId);
            }
            this.SubuserId = this.TransferConfig.OtherParamters["subuserid"];
            UserId = long.Parse(this.TransferConfig.OtherParamters["userid"]);
            Username = this.TransferConfig.OtherParamters["username"];

            // The hash entry is optional. A stored value replaces the constructor's empty map, and
            // a stored "null" turns checking off.
            if (TransferConfig.OtherParamters.TryGetValue("hash", out string s))
            {
                HashMap = JsonConvert.DeserializeObject<Dictionary<string, HashObj>>(s);
            }
        }
        protected override void TransfreToConfig()
        {
            base.TransfreToConfig();
            if (string.IsNullOrEmpty(ServerFilename))
            {
                Logger.Error.LogFastV("server file name empty 2", this.ZipId);
            }

            this.TransferConfig.OtherParamters["zipid"] = this.ZipId;
            this.TransferConfig.OtherParamters["serverfilename"] = this.ServerFilename;
            this.TransferConfig.OtherParamters["subuserid"] = this.SubuserId;
            this.TransferConfig.OtherParamters["userid"] = this.UserId.ToString();
            this.TransferConfig.OtherParamters["username"] = this.Username;
            // A null map is saved as "null", so ConfigToTransfer restores the same checking state.
            TransferConfig.OtherParamters["hash"] = JsonConvert.SerializeObject(HashMap);
        }

        protected override ITransferItem BuildCurrentTransferItem()
        {
            // Every block item reuses the user fields and the URL built by DoTest, and asks the
            // server for a crc32 hash.
            return new DownloadZip2Item()
            {
                SubUserId = this.SubuserId,
                Username = this.Username,
                UserId = this.UserId,
                Url = myUrl,
                QueryParamters =
                {
                    [ "hasher"] = "crc32"
                }
            };
        }
    }
}
