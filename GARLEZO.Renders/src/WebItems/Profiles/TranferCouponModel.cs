/*
 * Transfer body: the coupon Id from IdModel and a phone number.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Renders.Models.Commons;
    
    public class TranferCouponModel : IdModel
    {
        public string Phone { get; set; }
    }
}
