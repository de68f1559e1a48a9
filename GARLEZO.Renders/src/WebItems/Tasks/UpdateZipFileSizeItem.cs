/*
 * Declares the API call that sets a zip package's actual size for a list of task ids, and its
 * request model, which carries the size as a long plus timing, category, source size and MD5
 * values as strings.
 */
using GARLEZO.Basic.Services.WebApis;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// 1.8.17 开始支持断点续传 更新zip包实际大小;
    /// 以便下载支持断点续传
    /// </summary>
    public class UpdateZipFileSizeItem : ApiBasicItemJson<UpdateZipFileModel>
    {
        public UpdateZipFileSizeItem()
        {
            Url = "api/v1/quavera/task/zipfile/size/set";
        }
    }
    public class UpdateZipFileModel
    {
        public List<long> TaskIds { get; set; }
        public long ZipSize { get; set; }
        public string ziptimespan { get; set; }
        public string zipcate { get; set; }
        public string zipsrcsize { get; set; }
        public string zipmd5 { get; set; }
    }
}
