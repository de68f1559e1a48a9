/*
 * Request body for the subaccount permission change: the subaccount's numeric id and its
 * permission as a string.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Profiles
{
    public class ChangeSubuserPermisionModel
    {
        /// <summary>
        /// 子账户id
        /// </summary>
        public long SubAccountId { get; set; }
        /// <summary>
        /// 权限
        /// </summary>
        public string Permission { get; set; }
    }
}
