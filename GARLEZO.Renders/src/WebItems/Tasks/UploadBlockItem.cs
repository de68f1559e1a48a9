using GARLEZO.Basic.Services.Third;
using GARLEZO.Basic.Services.WebApis;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// One block of an UploadFileItem's package: posts up to BlockSize bytes of the file from
    /// SendLength, with the block's CRC32, to the task upload address. The reply's data is the
    /// number of bytes the server took.
    /// </summary>
    public class UploadBlockItem : ApiBasicItem<ApiResultBasic<long?>>
    {
        public string FileGuid { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// True when the upload the block belongs to has been paused.
        /// </summary>
        public Func<bool> ParentPaused { get; set; }

        public List<string> Id { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// The saved resume offset of the upload.
        /// </summary>
        public string Position { get; set; }

        /// <summary>
        /// Bytes of the file the server has before this block.
        /// </summary>
        public long SendLength { get; set; }

        /// <summary>
        /// Bytes of the file the server has after this block.
        /// </summary>
        public long SendLength2 { get; private set; }

        public long FileSize { get; set; }

        /// <summary>
        /// Progress of the upload (0 to 1) and speed in bytes per second, while the block is sent.
        /// </summary>
        public Action<double, double> ProcessChange { get; set; }

        public bool IsTransfing { get; set; }

        public long BlockSize { get; set; }

        public string BlockIndex { get; set; }

        /// <summary>
        /// The server has the whole file.
        /// </summary>
        public bool IsEnd => SendLength >= FileSize;

        private long Length => Math.Max(0, Math.Min(BlockSize, FileSize - SendLength));

        public UploadBlockItem()
        {
            Url = "api/v1/quavera/task/upload";
            Method = "POST";
            IsUpload = true;
            UsedSystemThreadPool = true;
            Complated += (s, e) => SendLength2 = SendLength + (e.ResultData.Data ?? 0);
        }

        /// <summary>
        /// The CRC32 of the block to send, for the server to check what it got.
        /// </summary>
        public void InitHash()
        {
            var crc = new CRC32Hash();
            crc.InitCrc32();
            var buffer = new byte[1024 * 1024];
            using (var f = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                f.Position = SendLength;
                long left = Length;
                while (left > 0)
                {
                    int read = f.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                    if (read <= 0)
                    {
                        break;
                    }
                    crc.AppendBuffer(buffer, read);
                    left -= read;
                }
            }
            SetParamter("hasher", "crc32");
            SetParamter("hashvalue", crc.CalcCrcValue().ToString("X8"));
        }

        protected override void PreStart()
        {
            base.PreStart();
            SetParamterObject("id", Id);
            SetParamter("filename", FileName);
            SetParamter("fileguid", FileGuid);
            SetParamter("position", SendLength.ToString());
            SetParamter("__block_index", BlockIndex);
        }

        protected override void RewriteRequest(HttpWebRequest request)
        {
            var length = Length;
            request.ContentType = "application/octet-stream";
            request.ContentLength = length;
            request.AllowWriteStreamBuffering = false;
            var watch = Stopwatch.StartNew();
            using (var stream = request.GetRequestStream())
            using (var f = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                f.Position = SendLength;
                var buffer = new byte[64 * 1024];
                long written = 0;
                while (written < length)
                {
                    if (!IsTransfing || ParentPaused?.Invoke() == true)
                    {
                        // The request is left short: the server refuses it and the block is sent
                        // again when the upload goes on.
                        request.Abort();
                        return;
                    }
                    int read = f.Read(buffer, 0, (int)Math.Min(buffer.Length, length - written));
                    if (read <= 0)
                    {
                        break;
                    }
                    stream.Write(buffer, 0, read);
                    written += read;
                    ProcessChange?.Invoke(FileSize == 0 ? 1 : (double)(SendLength + written) / FileSize, written / Math.Max(watch.Elapsed.TotalSeconds, 0.001));
                }
            }
        }
    }
}
