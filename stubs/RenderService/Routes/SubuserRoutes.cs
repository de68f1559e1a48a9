// Stand-in for the rendering service (not the real service): the sub-accounts of the signed-in
// user. SMS code for a new sub-account, add, edit (and freeze/activate), batch settings, list,
// funding and withdrawing, task priority and permission, answered from the users it holds; and the
// test route that puts a user in (as the service's back office would).
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace RenderService
{
    public static class SubuserRoutes
    {
        /// <summary>
        /// Reply code of a transfer beyond the balance of the account that gives.
        /// </summary>
        public const int NotEnoughBalance = 6;

        public class SmsBody
        {
            public string SubAccountPhone { get; set; }
            public string CaptchaId { get; set; }
            public string CaptchaValue { get; set; }
        }

        public class AddBody
        {
            public string Name { get; set; }
            public string Phone { get; set; }
            public string Password { get; set; }
            public long? PictureQuota { get; set; }
            public long? VideoQuota { get; set; }
            public string SMSCode { get; set; }

            [JsonPropertyName("use_coupon")]
            public bool UseCoupon { get; set; }

            [JsonPropertyName("use_free_coupon")]
            public bool UseFree { get; set; }

            [JsonPropertyName("download_source_file")]
            public bool DownloadSourceFile { get; set; }
        }

        public class EditBody : AddBody
        {
            public int Status { get; set; }
            public long SubAccountID { get; set; }
        }

        /// <summary>
        /// Each flag: 0 leaves it, 1 allows, 2 denies.
        /// </summary>
        public class InfosBody
        {
            [JsonPropertyName("subaccountids")]
            public List<long> Ids { get; set; }

            [JsonPropertyName("use_coupon")]
            public int UseCoupon { get; set; }

            [JsonPropertyName("download_source_file")]
            public int DownloadZipFile { get; set; }

            [JsonPropertyName("use_free_coupon")]
            public int UseFree { get; set; }
        }

        public class MoneyBody
        {
            public long SubAccountID { get; set; }
            public long BalancePicture { get; set; }
            public long BalanceVideo { get; set; }
            public string Note { get; set; }
        }

        public class PriorityBody
        {
            public long ID { get; set; }
            public int TaskPriority { get; set; }
        }

        public class PermissionBody
        {
            public long SubAccountId { get; set; }
            public string Permission { get; set; }
        }

        public class StubUserBody
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public string Phone { get; set; }
            public JsonObject Info { get; set; }
        }

        public static void MapSubuserRoutes(this WebApplication app, Store store)
        {
            // An SMS code to the new sub-account's phone, once the captcha is answered.
            app.MapPost("/api/v1/aaa/affiliateaccount/addsubusersendmsg", (SmsBody body, HttpRequest req) =>
            {
                if (store.SessionUser(req) == null)
                {
                    return Reply.Error(Store.NotLogin, "未登录");
                }
                if (string.IsNullOrEmpty(body.SubAccountPhone))
                {
                    return Reply.Error(1, "缺少参数 SubAccountPhone");
                }
                if (!store.UseCaptcha(body.CaptchaId, body.CaptchaValue))
                {
                    return Reply.Error(AccountRoutes.WrongCode, "图形验证码错误或已过期");
                }
                if (store.AccountTaken(null, body.SubAccountPhone, null) != null)
                {
                    return Reply.Error(3, "phone already exists");
                }
                store.SendSmsCode(body.SubAccountPhone);
                return Reply.Ok(null);
            });

            // A new sub-account of the user; its phone is proven by the SMS code (a voucher user's
            // sub-accounts have no phone). Answers the sub-account's id.
            app.MapPost("/api/v1/aaa/affiliateaccount/addsubuser", (AddBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return Reply.Error(Store.NotLogin, "未登录");
                }
                bool withPhone = store.LongInfo(user, "Type") != Store.TypeVoucherUser;
                var phone = withPhone ? body.Phone : null;
                if (string.IsNullOrEmpty(body.Name) || string.IsNullOrEmpty(body.Password) || (withPhone && (string.IsNullOrEmpty(phone) || string.IsNullOrEmpty(body.SMSCode))))
                {
                    return Reply.Error(1, "缺少参数");
                }
                if (!NameValid(body.Name))
                {
                    return Reply.Error(AccountRoutes.WrongCode, "用户名不合法");
                }
                if (!Store.PasswordValid(body.Password))
                {
                    return Reply.Error(AccountRoutes.WrongCode, "密码不合法");
                }
                var taken = store.AccountTaken(body.Name, phone, null);
                if (taken != null)
                {
                    return Reply.Error(3, taken + " already exists");
                }
                if (withPhone && !store.UseSmsCode(phone, body.SMSCode))
                {
                    return Reply.Error(AccountRoutes.WrongCode, "短信验证码错误或已失效");
                }
                var sub = store.AddSubuser(user, body.Name, body.Password, phone);
                SetSettings(store, sub, body);
                return Reply.Ok(sub.Id);
            });

            // Changes one of the user's sub-accounts: the fields given, and status 1 (freeze) or
            // 2 (activate). A call without a name only changes the status: the flags, which the
            // client always sends, are taken from the edit form's calls alone.
            app.MapPost("/api/v1/aaa/affiliateaccount/updatesubuserinfo", (EditBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return Reply.Error(Store.NotLogin, "未登录");
                }
                var sub = store.SubuserOf(user, body.SubAccountID);
                if (sub == null)
                {
                    return Reply.Error(2, "子账号不存在");
                }
                if (body.Name != null && body.Name != sub.Username)
                {
                    if (!NameValid(body.Name))
                    {
                        return Reply.Error(AccountRoutes.WrongCode, "用户名不合法");
                    }
                    if (store.AccountTaken(body.Name, null, null) != null)
                    {
                        return Reply.Error(3, "user already exists");
                    }
                }
                if (!string.IsNullOrEmpty(body.Phone) && body.Phone != sub.Phone && store.AccountTaken(null, body.Phone, null) != null)
                {
                    return Reply.Error(3, "phone already exists");
                }
                if (body.Password != null && !Store.PasswordValid(body.Password))
                {
                    return Reply.Error(AccountRoutes.WrongCode, "密码不合法");
                }
                if (body.Name != null)
                {
                    store.Rename(sub, body.Name);
                    SetSettings(store, sub, body);
                }
                if (!string.IsNullOrEmpty(body.Phone))
                {
                    store.SetPhone(sub, body.Phone);
                }
                if (body.Password != null)
                {
                    store.SetPassword(sub, body.Password);
                }
                if (body.Status == Store.SubuserFrozen || body.Status == Store.SubuserActive)
                {
                    store.SetInfo(sub, "status", body.Status);
                }
                return Reply.Ok(null);
            });

            // The same flags for several of the user's sub-accounts; all of them are the user's, or
            // none is changed.
            app.MapPost("/api/v1/aaa/affiliateaccount/updatesubuserinfos", (InfosBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return Reply.Error(Store.NotLogin, "未登录");
                }
                if (body.Ids == null || body.Ids.Count == 0)
                {
                    return Reply.Error(1, "缺少参数 subaccountids");
                }
                var subs = body.Ids.Select(m => store.SubuserOf(user, m)).ToList();
                if (subs.Contains(null))
                {
                    return Reply.Error(2, "子账号不存在");
                }
                foreach (var sub in subs)
                {
                    if (body.UseCoupon != 0)
                    {
                        store.SetInfo(sub, "use_coupon", body.UseCoupon == 1);
                    }
                    if (body.UseFree != 0)
                    {
                        store.SetInfo(sub, "use_free_coupon", body.UseFree == 1);
                    }
                    if (body.DownloadZipFile != 0)
                    {
                        store.SetPermission(sub, body.DownloadZipFile == 1 ? "" : Store.DisabledDownloadZip);
                    }
                }
                return Reply.Ok(null);
            });

            // The user's sub-accounts.
            app.MapGet("/api/v1/aaa/affiliateaccount/getsubuserinfo", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return Reply.Error(Store.NotLogin, "未登录");
                }
                return Reply.Ok(store.SubusersOf(user).Select(m => new
                {
                    UserId = m.Id,
                    Name = m.Username,
                    m.Phone,
                    TaskPriority = store.LongInfo(m, "TaskPriority"),
                    PictureQuota = store.LongInfo(m, "PictureQuota"),
                    VideoQuota = store.LongInfo(m, "VideoQuota"),
                    BalancePicture = store.LongInfo(m, "balancepicture"),
                    BalanceVideo = store.LongInfo(m, "balancevideo"),
                    Permission = store.Permission(m),
                    use_coupon = (bool?)m.Info["use_coupon"] ?? false,
                    use_free_coupon = (bool?)m.Info["use_free_coupon"] ?? false,
                    Status = store.LongInfo(m, "status"),
                }).ToList());
            });

            // Funding: balance goes from the user to the sub-account.
            app.MapPost("/api/v1/aaa/affiliateaccount/subuserbalanceadd", (MoneyBody body, HttpRequest req) =>
                Transfer(store, req, body, true));

            // Withdrawing: balance goes from the sub-account back to the user.
            app.MapPost("/api/v1/aaa/affiliateaccount/subuserbalancesub", (MoneyBody body, HttpRequest req) =>
                Transfer(store, req, body, false));

            // Task priorities (0 to 100) of the user's sub-accounts; all are set, or none.
            app.MapPost("/api/v1/aaa/subaccount/task/priority/set", (List<PriorityBody> body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return Reply.Error(Store.NotLogin, "未登录");
                }
                if (body == null || body.Count == 0)
                {
                    return Reply.Error(1, "缺少参数");
                }
                if (body.Any(m => m.TaskPriority < 0 || m.TaskPriority > 100))
                {
                    return Reply.Error(1, "优先级须在0-100之间");
                }
                var subs = body.Select(m => store.SubuserOf(user, m.ID)).ToList();
                if (subs.Contains(null))
                {
                    return Reply.Error(2, "子账号不存在");
                }
                for (int i = 0; i < subs.Count; i++)
                {
                    store.SetInfo(subs[i], "TaskPriority", body[i].TaskPriority);
                }
                return Reply.Ok(null);
            });

            // The permission text of one of the user's sub-accounts ("" clears it).
            app.MapPost("/api/v1/aaa/subaccount/setpermission", (PermissionBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return Reply.Error(Store.NotLogin, "未登录");
                }
                var sub = store.SubuserOf(user, body.SubAccountId);
                if (sub == null)
                {
                    return Reply.Error(2, "子账号不存在");
                }
                store.SetPermission(sub, body.Permission ?? "");
                return Reply.Ok(null);
            });

            // Test route: a user, {username, password, phone, info}; info holds fields of the user
            // as the service sends them (Type, balancepicture, balancevideo, ...). Answers its id.
            app.MapPost("/stub/user", (StubUserBody body) =>
            {
                if (string.IsNullOrEmpty(body.Username) || store.AccountTaken(body.Username, string.IsNullOrEmpty(body.Phone) ? null : body.Phone, null) != null)
                {
                    return Reply.Error(3, "user already exists");
                }
                var user = store.AddUser(body.Username, body.Password, body.Phone);
                foreach (var item in body.Info ?? new JsonObject())
                {
                    store.SetInfo(user, item.Key, item.Value?.DeepClone());
                }
                return Reply.Ok(user.Id);
            });
        }

        /// <summary>
        /// The sub-account form's rule for a name: 6 to 32 letters, digits or '_'.
        /// </summary>
        private static bool NameValid(string name)
        {
            return name.Length >= 6 && name.Length <= 32 && name.All(m => char.IsLetterOrDigit(m) || m == '_');
        }

        /// <summary>
        /// The quotas given and the three flags of the add and edit forms.
        /// </summary>
        private static void SetSettings(Store store, UserRecord sub, AddBody body)
        {
            if (body.PictureQuota != null)
            {
                store.SetInfo(sub, "PictureQuota", body.PictureQuota.Value);
            }
            if (body.VideoQuota != null)
            {
                store.SetInfo(sub, "VideoQuota", body.VideoQuota.Value);
            }
            store.SetInfo(sub, "use_coupon", body.UseCoupon);
            store.SetInfo(sub, "use_free_coupon", body.UseFree);
            store.SetPermission(sub, body.DownloadSourceFile ? "" : Store.DisabledDownloadZip);
        }

        /// <summary>
        /// Moves the amounts between the user and one of the user's sub-accounts, refused beyond
        /// the balance of the side that gives.
        /// </summary>
        private static IResult Transfer(Store store, HttpRequest req, MoneyBody body, bool toSubuser)
        {
            var user = store.SessionUser(req);
            if (user == null)
            {
                return Reply.Error(Store.NotLogin, "未登录");
            }
            if (body.BalancePicture < 0 || body.BalanceVideo < 0)
            {
                return Reply.Error(1, "金额不可为负数");
            }
            var sub = store.SubuserOf(user, body.SubAccountID);
            if (sub == null)
            {
                return Reply.Error(2, "子账号不存在");
            }
            bool moved = toSubuser ? store.MoveBalance(user, sub, body.BalancePicture, body.BalanceVideo) : store.MoveBalance(sub, user, body.BalancePicture, body.BalanceVideo);
            return moved ? Reply.Ok(null) : Reply.Error(NotEnoughBalance, toSubuser ? "余额不足" : "子账号余额不足");
        }
    }
}
