/*
 * Sends the size of a produced zip and its task ids as JSON to the zip-size endpoint. Only ZipSize
 * is numeric; ziptimespan, zipcate, zipsrcsize and zipmd5 are sent as strings.
 */
using GARLEZO.Basic.Services.WebApis;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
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
