/*
 * Defines request items and models for adding a subuser, editing one, and updating flags on many
 * subusers at once. Each item fixes its endpoint path in its constructor and sends the paired
 * model.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Kx
{
    public class EditSubuserItem : ApiBasicItemJson<ModifySubuserModel>
    {
        public EditSubuserItem()
        {
            Url = "/api/v1/aaa/affiliateaccount/updatesubuserinfo";
        }
    }


    /// <summary>
    /// Extends the add model with Status and SubAccountID, so an edit carries every add field as
    /// well.
    /// </summary>
    public class ModifySubuserModel : AddSubuserModel
    {
        public int Status { get; set; }
        public long SubAccountID { get; set; }
    }
    public class AddSubuserItem : ApiBasicItemJson<AddSubuserModel>
    {
        public AddSubuserItem()
        {
            Url = "api/v1/aaa/affiliateaccount/addsubuser";
        }
    }



    public class UpdateSubuserInfosItem : ApiBasicItemJson<UpdateSubuserInfosModel>
    {
        public UpdateSubuserInfosItem()
        {
            Url = "api/v1/aaa/affiliateaccount/updatesubuserinfos";
        }
    }
    /// <summary>
    /// Uses the same JSON names as the boolean flags in AddSubuserModel, but as ints defaulting to
    /// 0, applied to every ID in Ids.
    /// </summary>
    public class UpdateSubuserInfosModel
    {
        [JsonProperty("subaccountids")]
        public List<long> Ids { get; set; }


        [JsonProperty("use_coupon")]
        public int UseCoupon { get; set; } = 0;

        [JsonProperty("download_source_file")]
        public int DownloadZipFile { get; set; } = 0;

        [JsonProperty("use_free_coupon")]
        public int UseFree { get; set; } = 0;

        [JsonProperty("use_render96_time")]
        public int UseRender96Time { get; set; } = 0;
    }


    public class AddSubuserModel
    {
        /// <summary>
        /// With NullValueHandling.Ignore, a property left null is left out of the serialized body
        /// entirely, so an edit can send only the fields that are set.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Phone { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Password { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long? PictureQuota { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long? VideoQuota { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SMSCode { get; set; }


        /// <summary>
        /// These flags are non-nullable and not ignored, so they are always serialized, as false
        /// unless set.
        /// </summary>
        [JsonProperty("use_coupon")]
        public bool UseCoupon { get; set; } = false;

        [JsonProperty("use_free_coupon")]
        public bool UseFree { get; set; } = false;

        [JsonProperty("use_render96_time")]
        public bool UseRender96Time { get; set; } = false;

        [JsonProperty("download_source_file")]
        public bool DownloadSourceFile { get; set; } = false;
    }
}
