// Stand-in for the rendering service (not the real service): the user centre's calls beside the
// account. The profile details (POST on the user), the VIP recharge day, the referred users, the
// company search and application and the jump token of the web pages opened signed in, answered
// from the users the stand-in holds (Store.Profile.cs).
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace RenderService
{
    public static class ProfileRoutes
    {
        public class ProfileBody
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

        public class DayBody
        {
            public int Day { get; set; }
        }

        public class CompanyBody
        {
            [JsonPropertyName("company_id")]
            public long CompanyId { get; set; }
        }

        private static IResult NotLogin() => Reply.Error(Store.NotLogin, "未登录");

        private static IResult Result((int Code, string Msg)? error, object data = null)
        {
            return error == null ? Reply.Ok(data) : Reply.Error(error.Value.Code, error.Value.Msg);
        }

        public static void MapProfileRoutes(this WebApplication app, Store store)
        {
            // The signed-in user's profile details; the software list "__empty__" stands for none.
            app.MapPost("/api/v1/aaa/user/self", (ProfileBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                if (body.Id != 0 && body.Id != user.Id)
                {
                    return Reply.Error(Store.FileNotExists, "用户不存在");
                }
                var softwares = (body.SoftwaresUsed ?? new List<string>()).Where(m => m != Store.NoSoftwareMarker).Select(m => (JsonNode)m).ToArray();
                return Result(store.UpdateProfile(user, body.Email, new Dictionary<string, JsonNode>
                {
                    ["FullName"] = body.Fullname,
                    ["Company"] = body.Company,
                    ["Industry"] = body.Industry,
                    ["Position"] = body.Position,
                    ["Weixin"] = body.Weixin,
                    ["SoftwaresUsed"] = new JsonArray(softwares),
                }));
            });

            // The VIP recharge day {"Day"}: 1 to 28, 0 the month's last day.
            app.MapPost("/api/v1/aaa/rechargeday/modify", (DayBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Result(store.SetRechargeDay(user, body?.Day ?? -1));
            });

            // A page of the users registered with the signed-in user as their introducer.
            app.MapPost("/api/v1/aaa/user/referee/datatables", (JsonObject body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var page = store.Referees(user, body);
                return page.Error != null
                    ? Reply.Error(Store.MissingParameter, page.Error)
                    : Results.Json(new Dictionary<string, object> { ["error"] = 0, ["errormsg"] = "", ["data"] = page.Page, ["recordsFiltered"] = page.Filtered });
            });

            // The company of an id ("company_id"): company_id 0 when there is none.
            app.MapGet("/api/v1/aaa/company/search", (HttpRequest req) =>
            {
                if (store.SessionUser(req) == null)
                {
                    return NotLogin();
                }
                var company = long.TryParse(req.Query["company_id"], out var id) ? store.FindCompany(id) : null;
                return Reply.Ok(new Dictionary<string, object>
                {
                    ["company_id"] = company?.Id ?? 0,
                    ["company_name"] = company == null ? "" : (string)company.Info["Company"] ?? company.Username,
                });
            });

            // An application to join a company {"company_id"}: 85 already a member, 86 applied
            // less than 7 days ago.
            app.MapPost("/api/v1/aaa/company/apply", (CompanyBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Result(store.ApplyToCompany(user, body?.CompanyId ?? 0));
            });

            // A one-time token that opens the web site signed in as the user.
            app.MapGet("/api/v1/aaa/token/create", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Reply.Ok(store.NewJumpToken(user));
            });
        }
    }
}
