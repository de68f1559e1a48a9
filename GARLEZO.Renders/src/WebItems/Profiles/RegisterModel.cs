/*
 * Register request body. Every public getter is serialized, including the computed registerclient.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Renders.Services.Extends;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Windows;

    public class RegisterModel
    {
        public string Phone { get; set; }
        public string Password { get; set; }
        public string SmsCode { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }
        public int Type { get; set; }
        public string FullName { get; set; }
        public string Company { get; set; }
        public string Industry { get; set; }
        public string Position { get; set; }
        public string Weixin { get; set; }
        public string Agent { get; set; }
        public string introducername { get; set; }
        /// <summary>
        /// Read-only and recomputed on each read from the application's client type: 1 stays 1, and
        /// any other value, such as 0, becomes 2. Application.Current must be available when the
        /// model is serialized.
        /// </summary>
        public int registerclient
        {
            get
            {
                if (Application.Current.GetApp().GetClientType() == 1)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
        }

        public List<string> SoftwaresUsed { get; set; }
    }
}
