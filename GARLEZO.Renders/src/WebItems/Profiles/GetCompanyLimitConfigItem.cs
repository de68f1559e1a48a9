/*
 * Loads a JSON list of agent ids from company_limit.json into the static CompanyList. Every
 * instance shares that list, and the latest completed load replaces it. A missing file is flagged
 * through IsGnore404.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.Renders;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Renders.WebItems.Servers;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 获取代理商限制配置
    /// </summary>
    public class GetCompanyLimitConfigItem : ApiBasicItemResultData<List<long>>
    {
        public GetCompanyLimitConfigItem()
        {
            Url = "company_limit.json";
            IsGnore404 = true;

            // The list is filled only in the Complated handler, so until a load completes
            // CompanyList is the empty list from its initializer.
            Complated += GetCompanyLimitConfigItem_Complated;
        }

        private void GetCompanyLimitConfigItem_Complated(object sender, ApiEventArgs<ApiResultBasic<List<long>>> e)
        {
            CompanyList = e.ResultData.Data;
            // A response with no data gives an empty list, never null.
            if (CompanyList == null)
            {
                CompanyList = new List<long>();
            }
        }

        /// <summary>
        /// 代理商白名单列表
        /// 在该列表内的代理商不受限制
        /// </summary>
        public static List<long> CompanyList { get; set; } = new List<long>();
    }
}
