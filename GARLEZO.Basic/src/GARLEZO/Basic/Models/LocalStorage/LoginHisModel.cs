using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace GARLEZO.Basic.Models.LocalStorage
{
    /// <summary>
    /// A login remembered on this machine; the password is kept encrypted for the current
    /// Windows user.
    /// </summary>
    public class LoginHisModel
    {
        public string Username { get; set; }

        /// <summary>
        /// The remembered password, encrypted, in base64; empty when none is remembered.
        /// </summary>
        [JsonProperty]
        private string Password { get; set; }

        /// <summary>
        /// 自动登录
        /// </summary>
        public bool Auto { get; set; }

        /// <summary>
        /// What the client keeps about the user, such as "level".
        /// </summary>
        public Dictionary<string, string> Properties { get; set; }

        internal void SetRPassword(string password)
        {
            Password = string.IsNullOrEmpty(password) ? "" :
                Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// The remembered password in plain text, or "" when there is none or it cannot be read.
        /// </summary>
        public string GetRPassword()
        {
            if (string.IsNullOrEmpty(Password))
            {
                return "";
            }
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(Password), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
