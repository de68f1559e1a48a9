// Stand-in for the rendering service (not the real service): what the user centre changes of a
// user beside the account itself, kept in memory. The profile details, the VIP recharge day, the
// users a user referred (those registered with the user as introducer), the applications to join
// a company (a company is a company main account, its id the account's id) and the one-time
// jump tokens of the web pages opened signed in.
using System.Text.Json.Nodes;

namespace RenderService
{
    public partial class Store
    {
        /// <summary>
        /// Reply codes of the company application, as the join window reads them: already a member,
        /// applied less than 7 days ago.
        /// </summary>
        public const int AlreadyMember = 85, AppliedRecently = 86;

        /// <summary>
        /// The recharge day can be changed once in this many days.
        /// </summary>
        public const int RechargeDayChangeDays = 180;

        /// <summary>
        /// The list the client sends when no software is chosen.
        /// </summary>
        public const string NoSoftwareMarker = "__empty__";

        private readonly List<JsonObject> companyApplications = new List<JsonObject>();
        private readonly Dictionary<string, long> jumpTokens = new Dictionary<string, long>();

        /// <summary>
        /// Changes the user's profile details (fields of the user as the service sends them); an
        /// email held by another account is refused.
        /// </summary>
        public (int Code, string Msg)? UpdateProfile(UserRecord user, string email, Dictionary<string, JsonNode> fields)
        {
            lock (sync)
            {
                var holder = string.IsNullOrEmpty(email) ? null : FindUserByEmail(email);
                if (holder != null && holder != user)
                {
                    return (3, "email already exists");
                }
                user.Info["email"] = email;
                foreach (var item in fields)
                {
                    user.Info[item.Key] = item.Value;
                }
                return null;
            }
        }

        /// <summary>
        /// The day of the month (1 to 28, 0 the last day) on which a VIP user's level is charged,
        /// kept in Properties with the time of the change; changed once in RechargeDayChangeDays.
        /// </summary>
        public (int Code, string Msg)? SetRechargeDay(UserRecord user, int day)
        {
            lock (sync)
            {
                if (Num(user.Info["picturelevel2"]) <= 1)
                {
                    return (TaskStateError, "仅VIP用户可设置充值日");
                }
                if (day < 0 || day > 28)
                {
                    return (MissingParameter, "充值日须在0-28之间");
                }
                if (user.Info["Properties"] is not JsonObject properties)
                {
                    user.Info["Properties"] = properties = new JsonObject();
                }
                if (Now() - Num(properties["recharge_day_last_modify_time"]) < RechargeDayChangeDays * 86400L)
                {
                    return (TaskStateError, "充值日180天内只能修改一次");
                }
                properties["recharge_day"] = day.ToString();
                properties["recharge_day_last_modify_time"] = Now().ToString();
                return null;
            }
        }

        /// <summary>
        /// The users registered with this user as their introducer, with what they recharged.
        /// </summary>
        public (List<JsonObject> Page, int Filtered, string Error) Referees(UserRecord user, JsonObject sender)
        {
            lock (sync)
            {
                var rows = users.Where(m => (string)m.Info["introducername"] == user.Username).Select(m => new JsonObject
                {
                    ["id"] = m.Id,
                    ["username"] = m.Username,
                    ["registertime"] = Num(m.Info["registertime"]),
                    ["referrergiftperiodcharge"] = payRecords.Where(r => Num(r["owner"]) == m.Id && Num(r["action"]) == ActionCharge).Sum(r => Num(r["gross"])),
                    ["referrergiftamount"] = 0,
                    ["refereetotaldouble11days"] = 0,
                });
                return TablePage(rows, sender);
            }
        }

        /// <summary>
        /// The company main account of that id, or null.
        /// </summary>
        public UserRecord FindCompany(long id)
        {
            lock (sync)
            {
                return users.FirstOrDefault(m => m.Id == id && Num(m.Info["Type"]) == TypeCompanyMain);
            }
        }

        /// <summary>
        /// The user applies to join the company; the company answers later, in its own office.
        /// </summary>
        public (int Code, string Msg)? ApplyToCompany(UserRecord user, long companyId)
        {
            lock (sync)
            {
                if (FindCompany(companyId) == null)
                {
                    return (FileNotExists, "公司不存在");
                }
                if (Num(user.Info["companyid"]) == companyId || Num(user.Info["ParentId"]) == companyId)
                {
                    return (AlreadyMember, "用户已入职，无需再次申请");
                }
                if (companyApplications.Any(m => Num(m["owner"]) == user.Id && Now() - Num(m["time"]) < 7 * 86400L))
                {
                    return (AppliedRecently, "用户申请时间小于7天，不能再次申请");
                }
                companyApplications.Add(new JsonObject { ["owner"] = user.Id, ["company_id"] = companyId, ["time"] = Now() });
                return null;
            }
        }

        /// <summary>
        /// A new one-time token that signs the user in on the web site.
        /// </summary>
        public string NewJumpToken(UserRecord user)
        {
            lock (sync)
            {
                var token = Guid.NewGuid().ToString("N");
                jumpTokens[token] = user.Id;
                return token;
            }
        }
    }
}
