/*
 * Defines a request item that checks whether a phone number exists, with the result read into
 * PhoneCheckModel.exist.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Kx
{
    public class CheckPhoneItem : ApiBasicItemResultData<PhoneCheckModel>
    {
        /// <summary>
        /// Stored as the request parameter "phone" rather than as a field.
        /// </summary>
        public string Phone
        {
            get => GetParamter("phone");
            set => SetParamter("phone", value);
        }
        public CheckPhoneItem()
        {
            Url = "api/v1/aaa/checkphone";
        }
    }

    public class PhoneCheckModel
    {
        public bool exist { get; set; }
    }
}
