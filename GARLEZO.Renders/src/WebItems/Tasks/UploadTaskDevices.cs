/*
 * Uploads one whole local file as the body of a POST and receives a model with the server path,
 * file size and bytes written. FileName lives in the request parameters rather than in a field,
 * and LocalFile is opened only when RewriteRequest writes the body.
 */
using GARLEZO.Basic.Services.WebApis;
using System;
using System.Runtime.CompilerServices;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class UploadFileToPathItem : ApiBasicItem<ApiResultBasic<UploadFileToPathModel>>
    {
        public string FileName
        {
            get
            {
                return GetParamter("filename");
            }
            set
            {
                SetParamter("filename", value);
            }
        }
        public string LocalFile { get; set; }
        public UploadFileToPathItem()
        {
            Url = "api/v1/quavera/task/miscfile/upload";
            Method = "POST";
            DataCenter = 1;/*这样服务器可以并行处理*/
        }
        protected override void RewriteRequest(System.Net.HttpWebRequest request)
        {
            // -1 removes the read/write timeout, so a large file is not cut off partway through
            // the body.
            request.ReadWriteTimeout = -1;

            try
            {
                using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(request.GetRequestStream()))
                {
                    using (System.IO.FileStream fs = System.IO.File.OpenRead(this.LocalFile))
                    {
                        using (System.IO.BinaryReader br = new System.IO.BinaryReader(fs))
                        {
                            // The file is copied to the request stream in chunks,
                            // so its size is not limited to about 2 GB.
                            fs.CopyTo(bw.BaseStream);
                        }
                    }
                }
            }
            catch (System.Net.WebException e)
            {
            }
            catch (System.Net.ProtocolViolationException p)
            {
            }
            catch (Exception e)
            {
                // Any other exception is rethrown with its stack unchanged.
                throw;
            }
        }
    }
    public class UploadFileToPathModel
    {
        public string FilePath { get; set; }

        public long FileSize { get; set; }

        public long BytesWritten { get; set; }
    }
}
