// Stand-in for the rendering service (not the real service): accounts. Image captcha, SMS code,
// name and phone checks, registration, login (sets the cookie "Session"), logout, the signed-in
// user, password change and the forgotten-password reset, answered from the users it holds, and
// the test routes that read a captcha's answer and the last SMS code of a phone.
using System.Text.Json.Nodes;

namespace RenderService
{
    public static class AccountRoutes
    {
        /// <summary>
        /// Reply code of a wrong captcha answer or SMS code (the registration window shows its text as it is).
        /// </summary>
        public const int WrongCode = 4;

        /// <summary>
        /// Reply code of a wrong password (the password window reads it as "wrong old password").
        /// </summary>
        public const int WrongPassword = 5;

        public class RegisterBody
        {
            public string UserName { get; set; }
            public string Password { get; set; }
            public string Phone { get; set; }
            public string SmsCode { get; set; }
            public string Email { get; set; }
            public string FullName { get; set; }
            public string Company { get; set; }
            public string Industry { get; set; }
            public string Position { get; set; }
            public string Weixin { get; set; }
            public List<string> SoftwaresUsed { get; set; }

            /// <summary>
            /// The user who referred the new one (its referral list shows it).
            /// </summary>
            public string Introducername { get; set; }
        }

        public class LoginBody
        {
            public string Username { get; set; }
            public string Password { get; set; }
        }

        public class ChangePwdBody
        {
            public string Password { get; set; }
            public string PasswordNew { get; set; }
        }

        public class ForgotPwdBody
        {
            public string Username { get; set; }
            public string Phone { get; set; }
            public string CaptchaId { get; set; }
            public string CaptchaValue { get; set; }
        }

        public class ResetPwdBody
        {
            public string Username { get; set; }
            public string Phone { get; set; }
            public string SmsCode { get; set; }
            public string Password { get; set; }
        }

        public static void MapAccountRoutes(this WebApplication app, Store store)
        {
            // An image captcha: its id and the image as a data URI.
            app.MapGet("/api/v1/aaa/captcha", () =>
            {
                var captcha = store.NewCaptcha();
                return Reply.Ok(new { CaptchaID = captcha.Id, CaptchaImage = "data:image/png;base64," + Convert.ToBase64String(captcha.Png) });
            });

            // An SMS code to the phone, once the captcha is answered: phone, captchaid, captchavalue.
            app.MapGet("/api/v1/aaa/sms", (HttpRequest req) =>
            {
                string phone = req.Query["phone"];
                if (string.IsNullOrEmpty(phone))
                {
                    return Reply.Error(1, "缺少参数 phone");
                }
                if (!store.UseCaptcha(req.Query["captchaid"], req.Query["captchavalue"]))
                {
                    return Reply.Error(WrongCode, "图形验证码错误或已过期");
                }
                store.SendSmsCode(phone);
                return Reply.Ok(null);
            });

            app.MapGet("/api/v1/aaa/checkusername", (HttpRequest req) =>
            {
                string username = req.Query["username"];
                return Reply.Ok(new { valid = Store.UsernameValid(username), exist = store.AccountTaken(username, null, null) == "user" });
            });

            app.MapGet("/api/v1/aaa/checkphone", (HttpRequest req) =>
            {
                string phone = req.Query["phone"];
                return Reply.Ok(new { exist = !string.IsNullOrEmpty(phone) && store.AccountTaken(null, phone, null) == "phone" });
            });

            // A new account; the SMS code sent to its phone proves the phone.
            app.MapPost("/api/v1/aaa/register", (RegisterBody body) =>
            {
                if (string.IsNullOrEmpty(body.UserName) || string.IsNullOrEmpty(body.Password) || string.IsNullOrEmpty(body.Phone) || string.IsNullOrEmpty(body.SmsCode))
                {
                    return Reply.Error(1, "缺少参数");
                }
                if (!Store.UsernameValid(body.UserName))
                {
                    return Reply.Error(WrongCode, "用户名不合法");
                }
                if (!Store.PasswordValid(body.Password))
                {
                    return Reply.Error(WrongCode, "密码不合法");
                }
                var taken = store.AccountTaken(body.UserName, body.Phone, body.Email);
                if (taken != null)
                {
                    return Reply.Error(3, taken + " already exists");
                }
                if (!store.UseSmsCode(body.Phone, body.SmsCode))
                {
                    return Reply.Error(WrongCode, "短信验证码错误或已失效");
                }
                var user = store.AddUser(body.UserName, body.Password, body.Phone);
                store.SetInfo(user, "email", body.Email);
                store.SetInfo(user, "registertime", DateTimeOffset.Now.ToUnixTimeSeconds());
                store.SetInfo(user, "FullName", body.FullName);
                store.SetInfo(user, "Company", body.Company);
                store.SetInfo(user, "Industry", body.Industry);
                store.SetInfo(user, "Position", body.Position);
                store.SetInfo(user, "Weixin", body.Weixin);
                store.SetInfo(user, "SoftwaresUsed", body.SoftwaresUsed == null ? null : new JsonArray(body.SoftwaresUsed.Select(m => (JsonNode)m).ToArray()));
                store.SetInfo(user, "introducername", body.Introducername);
                return Reply.Ok(null);
            });

            // Signs in by user name or phone; the session goes back as the cookie "Session".
            app.MapPost("/api/v1/aaa/login", (LoginBody body, HttpResponse resp) =>
            {
                var user = string.IsNullOrEmpty(body.Username) ? null : store.FindUser(body.Username);
                if (user == null || user.Password != body.Password)
                {
                    return Reply.Error(WrongPassword, "用户名或密码错误");
                }
                resp.Cookies.Append("Session", store.NewSession(user), new CookieOptions { Path = "/", HttpOnly = true });
                store.SetInfo(user, "lastlogintime", DateTimeOffset.Now.ToUnixTimeSeconds());
                return Reply.Ok(null);
            });

            app.MapGet("/api/v1/aaa/logout", (HttpRequest req, HttpResponse resp) =>
            {
                store.EndSession(req);
                resp.Cookies.Delete("Session", new CookieOptions { Path = "/" });
                return Reply.Ok(null);
            });

            app.MapGet("/api/v1/aaa/user/self", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? Reply.Error(Store.NotLogin, "未登录") : Reply.Ok(user.Info);
            });

            app.MapPost("/api/v1/aaa/password/change", (ChangePwdBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return Reply.Error(Store.NotLogin, "未登录");
                }
                if (user.Password != body.Password)
                {
                    return Reply.Error(WrongPassword, "旧密码错误");
                }
                if (!Store.PasswordValid(body.PasswordNew))
                {
                    return Reply.Error(WrongCode, "密码不合法");
                }
                store.SetPassword(user, body.PasswordNew);
                return Reply.Ok(null);
            });

            // Sends a reset code to the account's phone: user name (or email), phone, captcha.
            app.MapPost("/api/v1/aaa/password/forgot", (ForgotPwdBody body) =>
            {
                if (!store.UseCaptcha(body.CaptchaId, body.CaptchaValue))
                {
                    return Reply.Error(WrongCode, "图形验证码错误或已过期");
                }
                var user = AccountOf(store, body.Username, body.Phone);
                if (user == null)
                {
                    return Reply.Error(2, "用户名与手机号不匹配");
                }
                store.SendSmsCode(user.Phone);
                return Reply.Ok(null);
            });

            app.MapPost("/api/v1/aaa/password/reset", (ResetPwdBody body) =>
            {
                var user = AccountOf(store, body.Username, body.Phone);
                if (user == null)
                {
                    return Reply.Error(2, "用户名与手机号不匹配");
                }
                if (!Store.PasswordValid(body.Password))
                {
                    return Reply.Error(WrongCode, "密码不合法");
                }
                if (!store.UseSmsCode(user.Phone, body.SmsCode))
                {
                    return Reply.Error(WrongCode, "短信验证码错误或已失效");
                }
                store.SetPassword(user, body.Password);
                return Reply.Ok(null);
            });

            // Test route: the answer of an open captcha, {"captchaid"}.
            app.MapPost("/stub/captcha", (JsonObject body) =>
            {
                var answer = store.CaptchaAnswer((string)body["captchaid"]);
                return answer == null ? Reply.Error(2, "no such captcha") : Reply.Ok(answer);
            });

            // Test route: the last SMS code sent to a phone, {"phone"}.
            app.MapPost("/stub/sms", (JsonObject body) =>
            {
                var code = store.LastSmsCode((string)body["phone"]);
                return code == null ? Reply.Error(2, "no code for this phone") : Reply.Ok(code);
            });
        }

        /// <summary>
        /// The account of the user name (or email) whose phone is the given one, or null.
        /// </summary>
        private static UserRecord AccountOf(Store store, string usernameOrEmail, string phone)
        {
            var user = string.IsNullOrEmpty(usernameOrEmail) ? null : store.FindUser(usernameOrEmail) ?? store.FindUserByEmail(usernameOrEmail);
            return user != null && user.Phone == phone ? user : null;
        }
    }
}
