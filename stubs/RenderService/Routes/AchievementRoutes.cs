// Stand-in for the rendering service (not the real service): the achievements of the signed-in
// user (the list, the user's state of each, claiming a reward), answered from Store.Achievements.cs,
// and the test route through which the back office puts definitions in.
using System.Text.Json.Nodes;

namespace RenderService
{
    public static class AchievementRoutes
    {
        public class IdBody
        {
            public long Id { get; set; }
        }

        public static void MapAchievementRoutes(this WebApplication app, Store store)
        {
            // Every definition; the client keeps those on the shelf and those the user completed.
            app.MapGet("/api/v1/aaa/achievement/list", (HttpRequest req) =>
            {
                return store.SessionUser(req) == null ? Reply.Error(Store.NotLogin, "未登录") : Reply.Ok(store.Achievements());
            });

            // The user's state of each achievement: {achievement_info: {id: {...}}}.
            app.MapGet("/api/v1/aaa/achievement/get", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? Reply.Error(Store.NotLogin, "未登录") : Reply.Ok(store.AchievementInfos(user));
            });

            // Claims the reward of a completed achievement, {id}; answers the coupons given.
            app.MapPost("/api/v1/pay/achievement/claim", (IdBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return Reply.Error(Store.NotLogin, "未登录");
                }
                var refusal = store.ClaimAchievement(user, body.Id, out var coupons);
                return refusal == null ? Reply.Ok(coupons) : Reply.Error(refusal.Code, refusal.Msg);
            });

            // Test route: achievement definitions, [{AAchItem fields}].
            app.MapPost("/stub/achievements", (JsonArray body) => Reply.Ok(store.AddAchievements(body)));
        }
    }
}
