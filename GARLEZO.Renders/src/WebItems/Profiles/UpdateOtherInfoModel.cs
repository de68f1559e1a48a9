/*
 * Editable profile fields. Fullname, Company, Industry, Position, Weixin and SoftwaresUsed are the
 * same fields GetUserInfoItem checks to compute FillAllInfos.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using System.Collections.Generic;

    public class UpdateOtherInfoModel
    {
        public long Id { get; set; }
        public string Email { get; set; }
        public string Fullname { get; set; }
        public string Company { get; set; }
        public string Industry { get; set; }
        public string Position { get; set; }
        public string Weixin { get; set; }

        public List<string> SoftwaresUsed { get; set; }
    }
}
