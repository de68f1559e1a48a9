/*
 * Login request body with explicit lower-case JSON keys.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Renders.Services.Extends;
    using Newtonsoft.Json;

    public class LoginModel
    {
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
        /// <summary>
        /// DefaultValueHandling.Ignore leaves these keys out of the JSON when they are null.
        /// Username and password carry no such setting, so they are always written, even when null.
        /// </summary>
        [JsonProperty("machineid", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string MachineId { get; set; }
        [JsonProperty("machinename", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string MachineName { get; set; }
        [JsonProperty("machineos", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string MachineOs { get; set; }

        /// <summary>
        /// These flags are strings, not bools, so the JSON carries them as text.
        /// </summary>
        [JsonProperty("ishashedpassword", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string IsHashedPassword { get; set; }
        [JsonProperty("agencyid", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string AgencyId { get; set; }
        [JsonProperty("killexist", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string KillExist { get; set; }
    }
}
