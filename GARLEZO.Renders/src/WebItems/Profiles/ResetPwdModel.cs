/*
 * Reset body: the new password together with the username, SMS code and phone.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    public class ResetPwdModel
    {
        public string Password { get; set; }
        public string Username { get; set; }
        public string SmsCode { get; set; }
        public string Phone { get; set; }
    }
}
