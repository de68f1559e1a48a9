/*
 * Posts the raw bytes of a local file as the body of a POST to a fixed upload endpoint in data
 * center 1. The "filename" request parameter names the file, and the server's reply is read as an
 * UploadFileToPathModel. LocalFile must be set before the request is sent.
 */
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using System;
using System.IO;
using System.Net;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class UploadFileToPathItem : ApiBasicItem<ApiResultBasic<UploadFileToPathModel>>
    {
        public string FileName { get { return GetParamter("filename"); } set { SetParamter("filename", value); } }

        public string LocalFile { get; set; }

        public UploadFileToPathItem()
        {
            Url = "api/v1/quavera/task/miscfile/upload";
            Method = "POST";
            DataCenter = 1;
        }

        /// <summary>
        /// A ReadWriteTimeout of -1 means no timeout, so writing a large body is not cut off.
        /// WebException and ProtocolViolationException raised while writing are swallowed here;
        /// other errors, such as a missing LocalFile, propagate.
        /// </summary>
        protected override void RewriteRequest(HttpWebRequest request)
        {
            request.ReadWriteTimeout = -1;

            try
            {
                using (BinaryWriter bw = new BinaryWriter(request.GetRequestStream()))
                {
                    using (FileStream fs = File.OpenRead(LocalFile))
                    {
                        using (BinaryReader br = new BinaryReader(fs))
                        {
                            // The file is copied to the request stream in chunks, so its size is
                            // not limited to about 2 GB.
                            fs.CopyTo(bw.BaseStream);
                        }
                    }
                }
            }
            catch (WebException)
            {
            }
            catch (ProtocolViolationException)
            {
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// The server's reply: where the file was stored, its size, and the byte count written.
    /// </summary>
    public class UploadFileToPathModel
    {
        public string FilePath { get; set; }

        public long FileSize { get; set; }

        public long BytesWritten { get; set; }
    }
}
