using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.WebItems.Kx;
using GARLEZO.Renders.WebItems.Profiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace GARLEZO.Tests
{
    [Collection("StandIn")]
    public class AccountTests : IClassFixture<StandInService>
    {
        private readonly StandInService service;

        public AccountTests(StandInService service)
        {
            this.service = service;
        }

        /// <summary>
        /// RegisterModel.registerclient reads the client type of the running WPF application, which
        /// Mono cannot load: the registrations of these tests are sent without it.
        /// </summary>
        private class WithoutRegisterClient : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Ignored |= member.DeclaringType == typeof(RegisterModel) && member.Name == nameof(RegisterModel.registerclient);
                return property;
            }
        }

        /// <summary>
        /// A captcha's id and, read from the stand-in, the answer its image shows.
        /// </summary>
        private async Task<(string Id, string Answer)> Captcha()
        {
            var captcha = await new GetSmsCaptchaItem().StartAsync();
            return (captcha.Data.CaptchaID, (string)service.Stub("stub/captcha", new { captchaid = captcha.Data.CaptchaID }));
        }

        private async Task<string> SmsCode(string phone)
        {
            var (id, answer) = await Captcha();
            var sent = await new SendSmsItem { Phone = phone, CaptchaID = id, CaptchaValue = answer }.StartAsync();
            Assert.Equal(0, sent.Code);
            return (string)service.Stub("stub/sms", new { phone });
        }

        private static async Task<ApiResultBasic> Register(string username, string phone, string smsCode)
        {
            var item = new RegisterAccountItem { SendData = new RegisterModel { UserName = username, Password = "abc12345", Phone = phone, SmsCode = smsCode, Email = username + "@mail.test" } };
            var previous = JsonConvert.DefaultSettings;
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings { ContractResolver = new WithoutRegisterClient() };
            try
            {
                return await item.StartAsync();
            }
            finally
            {
                JsonConvert.DefaultSettings = previous;
            }
        }

        private static Task<ApiResultBasic> Login(string username, string password)
        {
            return new LoginItem { SendData = new LoginModel { Username = username, Password = password } }.StartAsync();
        }

        [Fact]
        public async Task RegisteredUserLogsInWithItsPasswordOnlyAndReadsItself()
        {
            Assert.Equal(0, (await Register("acct_login", "13900000001", await SmsCode("13900000001"))).Code);

            var wrong = new LoginItem { SendData = new LoginModel { Username = "acct_login", Password = "abc12346" } };
            ApiEventArgs<ApiResultBasic> errored = null;
            wrong.Errored += (s, e) => errored = e;
            await wrong.StartAsync();
            var login = new LoginItem { SendData = new LoginModel { Username = "acct_login", Password = "abc12345" } };
            Assert.Equal(LoginCondition.Pass, await login.WaitIfCondition());
            var result = await login.StartAsync();
            var user = await new GetUserInfoItem().StartAsync();

            Assert.Equal(5, errored.ResultData.Code);
            Assert.Equal("用户名或密码错误", errored.ResultData.GetErrorMsg());
            Assert.Equal(0, result.Code);
            Assert.False(LogoutItem.LogoutComplate);
            Assert.StartsWith("Session=", ApiBasic.Cookies);
            Assert.Equal("acct_login", user.Data.Username);
            Assert.Equal("13900000001", user.Data.Phone);
            Assert.Equal("acct_login@mail.test", user.Data.Email);
        }

        [Fact]
        public async Task ChangedPasswordReplacesTheOldOne()
        {
            await Register("acct_change", "13900000002", await SmsCode("13900000002"));
            await Login("acct_change", "abc12345");

            var wrongOld = await new ChangePwdItem { SendData = new ChangePwdSenderModel { Pwd = "abc12399", PwdNew = "new12345" } }.StartAsync();
            var changed = await new ChangePwdItem { SendData = new ChangePwdSenderModel { Pwd = "abc12345", PwdNew = "new12345" } }.StartAsync();

            Assert.Equal(5, wrongOld.Code);
            Assert.Equal(0, changed.Code);
            Assert.Equal(5, (await Login("acct_change", "abc12345")).Code);
            Assert.Equal(0, (await Login("acct_change", "new12345")).Code);
        }

        [Fact]
        public async Task ForgottenPasswordIsResetWithTheCodeSentToThePhone()
        {
            await Register("acct_reset", "13900000003", await SmsCode("13900000003"));
            var (id, answer) = await Captcha();

            var forgot = await new ForgotPwdItem { SendData = new ForgotPwdModel { Username = "acct_reset", Phone = "13900000003", captchaid = id, captchavalue = answer } }.StartAsync();
            var code = (string)service.Stub("stub/sms", new { phone = "13900000003" });
            var reset = await new ResetPwdItem { SendData = new ResetPwdModel { Username = "acct_reset", Phone = "13900000003", SmsCode = code, Password = "reset123" } }.StartAsync();

            Assert.Equal(0, forgot.Code);
            Assert.Equal(0, reset.Code);
            Assert.Equal(0, (await Login("acct_reset", "reset123")).Code);
        }

        [Fact]
        public async Task LogoutEndsTheSession()
        {
            await Register("acct_logout", "13900000004", await SmsCode("13900000004"));
            await Login("acct_logout", "abc12345");
            Assert.Equal(0, (await new GetUserInfoItem().StartAsync()).Code);

            await LogoutItem.Logout();
            var after = await new GetUserInfoItem().StartAsync();

            Assert.True(LogoutItem.LogoutComplate);
            Assert.Equal(10, after.Code);
            Assert.Equal("未登录", after.Msg);
            // A cancelled attempt does not go on to sign in.
            Assert.Equal(LoginCondition.Cancel, await new LoginItem { IsCancel = true }.WaitIfCondition());
        }

        [Fact]
        public async Task TakenUsernameAndPhoneAreReportedAndRefused()
        {
            await Register("acct_taken", "13900000005", await SmsCode("13900000005"));

            var name = await new CheckUsernameItem { Username = "acct_taken" }.StartAsync();
            var phone = await new CheckPhoneItem { Phone = "13900000005" }.StartAsync();
            var again = await Register("acct_taken", "13900000006", await SmsCode("13900000006"));

            Assert.True(name.Data.valid);
            Assert.True(name.Data.exist);
            Assert.True(phone.Data.exist);
            Assert.Equal(3, again.Code);
            Assert.Contains("user", again.Msg);
        }
    }
}
