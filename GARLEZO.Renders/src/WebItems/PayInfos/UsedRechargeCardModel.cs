/*
 * Recharge card request body. The lower-case property names are serialized exactly as written.
 */
namespace GARLEZO.Renders.WebItems.PayInfos
{
    using Newtonsoft.Json;

    public class UsedRechargeCardModel
    {
        public string cardid { get; set; }

        public string password { get; set; }
    }
}
