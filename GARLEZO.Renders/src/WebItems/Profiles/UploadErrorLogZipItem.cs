/*
 * Uploads a log file to the crash report endpoint by POST. Username, filename and time are sent as
 * request parameters, and the file's raw bytes are streamed as the body. RewriteRequest opens
 * LogFileName and copies it into the request stream in 4096-byte blocks, using chunked encoding
 * and no timeouts, then deletes the file.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Basic.Services.WebApis;
    using System.IO;
    using System.Net;

    public class UploadErrorLogZipItem : ApiBasicItem<ApiResultBasic>
    {
        public string Username
        {
            get
            {
                return this.GetParamter("username");
            }
            set
            {
                this.SetParamter("username", value);
            }
        }

        public string Filename
        {
            get
            {
                return this.GetParamter("filename");
            }
            set
            {
                this.SetParamter("filename", value);
            }
        }

        public string Time
        {
            get
            {
                return this.GetParamter("time");
            }
            set
            {
                this.SetParamter("time", value);
            }
        }

        /// <summary>
        /// Local path of the file to send. The file must exist when the request is written, because
        /// File.OpenRead opens it then.
        /// </summary>
        public string LogFileName { get; set; }

        public UploadErrorLogZipItem()
        {
            this.Url = "/api/v1/crashreport/upload";
            this.Method = "POST";
        }

        protected override void RewriteRequest(HttpWebRequest request)
        {
            request.KeepAlive = true;
            // With buffering off and chunked sending on, the body streams without its length being
            // known up front and without holding the whole file in memory.
            request.AllowWriteStreamBuffering = false;
            request.SendChunked = true;
            // A value of -1 means no limit for both timeouts, so a slow upload of a large file is
            // not cut off.
            request.ReadWriteTimeout = -1;
            request.Timeout = -1;
            using (BinaryWriter bw = new BinaryWriter(request.GetRequestStream()))
            {
                using (BinaryReader br = new BinaryReader(File.OpenRead(this.LogFileName)))
                {
                    const int cachesize = 4096;
                    byte[] cache = new byte[cachesize];
                    int count = 0;
                    while ((count = br.Read(cache, 0, cachesize)) > 0)
                    {
                        bw.Write(cache, 0, count);
                    }
                }
            }
            // Runs only after both streams close without an exception, so a failed read or write
            // leaves the file in place.
            File.Delete(this.LogFileName);
        }
    }
}
