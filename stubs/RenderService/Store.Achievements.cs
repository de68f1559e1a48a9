// Stand-in for the rendering service (not the real service): the achievements, kept in memory. A
// test puts the definitions in (the service's back office does that); each user's progress is
// computed from the data the stand-in holds, and claiming a completed one gives its rewards as
// coupons of the coupon pack.
using System.Text.Json.Nodes;

namespace RenderService
{
    /// <summary>
    /// A user's record of an achievement: when it was completed, and when its reward was claimed.
    /// </summary>
    public class AchievementRecord
    {
        public long CompletedTime { get; set; }
        public long ClaimTime { get; set; }
    }

    public partial class Store
    {
        /// <summary>
        /// The counted key of a condition that the stand-in can compute: "render", the user's
        /// completed render tasks. Any other key counts 0.
        /// </summary>
        public const string AchieveRenderKey = "render";

        /// <summary>
        /// Reply codes of a claim: not completed, claimed already.
        /// </summary>
        public const int AchievementNotCompleted = 3;
        public const int AchievementClaimed = 4;

        private readonly List<JsonObject> achievements = new List<JsonObject>();
        private readonly Dictionary<(long User, long Id), AchievementRecord> achievementRecords = new Dictionary<(long, long), AchievementRecord>();
        private long lastAchievementId = 0;

        /// <summary>
        /// New definitions, in the fields of the list (AAchItem); an id is given when absent.
        /// </summary>
        public List<JsonObject> AddAchievements(JsonArray array)
        {
            lock (sync)
            {
                var added = new List<JsonObject>();
                foreach (var item in array.OfType<JsonObject>())
                {
                    var row = (JsonObject)LowerKeys(item);
                    row["id"] ??= ++lastAchievementId;
                    lastAchievementId = Math.Max(lastAchievementId, Num(row["id"]));
                    achievements.Add(row);
                    added.Add(row);
                }
                return Copies(added);
            }
        }

        public List<JsonObject> Achievements()
        {
            lock (sync)
            {
                return Copies(achievements);
            }
        }

        /// <summary>
        /// The user's state of every achievement, keyed by its id (achievement_info): the state of
        /// its conditions, and whether it is completed and its reward claimed.
        /// </summary>
        public JsonObject AchievementInfos(UserRecord user)
        {
            lock (sync)
            {
                var infos = new JsonObject();
                foreach (var def in achievements)
                {
                    var record = AchievementRecordOf(user, def);
                    var info = ChainState(user, def["conds"] as JsonObject, out _) ?? new JsonObject();
                    info["start_time"] = Num(def["start_time"]);
                    info["completed"] = record != null;
                    info["completed_time"] = record?.CompletedTime ?? 0;
                    info["reward_claimed"] = record != null && !CanClaimAgain(def, record);
                    info["claim_time"] = record?.ClaimTime ?? 0;
                    infos[Num(def["id"]).ToString()] = info;
                }
                return new JsonObject { ["achievement_info"] = infos };
            }
        }

        /// <summary>
        /// Claims the reward of a completed achievement: each reward's coupon (coupon_id, a
        /// claimable coupon) goes num times (at least once) into the user's coupons. A reward given
        /// once is claimed once; one given by period (reward_claim_type 1) again after
        /// reward_claim_split_time seconds.
        /// </summary>
        public Refusal ClaimAchievement(UserRecord user, long id, out List<JsonObject> coupons)
        {
            lock (sync)
            {
                coupons = new List<JsonObject>();
                var def = achievements.FirstOrDefault(m => Num(m["id"]) == id);
                if (def == null)
                {
                    return new Refusal(FileNotExists, 0, "成就不存在");
                }
                var record = AchievementRecordOf(user, def);
                if (record == null)
                {
                    return new Refusal(AchievementNotCompleted, 0, "成就未达成");
                }
                if (!CanClaimAgain(def, record))
                {
                    return new Refusal(AchievementClaimed, 0, "奖励已领取");
                }
                foreach (var reward in (def["rewards"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    var coupon = couponDefs.FirstOrDefault(m => Num(m["id"]) == Num(reward["coupon_id"]));
                    if (coupon == null)
                    {
                        continue;
                    }
                    for (long i = 0; i < Math.Max(1, Num(reward["num"])); i++)
                    {
                        var fields = (JsonObject)coupon.DeepClone();
                        fields["coupondbid"] = Num(coupon["id"]);
                        coupons.Add(NewCoupon(user, fields, 0, 0));
                    }
                }
                record.ClaimTime = Now();
                coupons = Copies(coupons);
                return null;
            }
        }

        private static bool CanClaimAgain(JsonObject def, AchievementRecord record)
        {
            return record.ClaimTime == 0 || (Num(def["reward_claim_type"]) == 1 && Now() - record.ClaimTime >= Num(def["reward_claim_split_time"]));
        }

        /// <summary>
        /// The user's record, made when an achievement on the shelf (status 1) that is not only
        /// granted by the back office (grant_only) has its conditions met between start_time and
        /// end_time (0: open); null while it is not completed.
        /// </summary>
        private AchievementRecord AchievementRecordOf(UserRecord user, JsonObject def)
        {
            var key = (user.Id, Num(def["id"]));
            if (achievementRecords.TryGetValue(key, out var record))
            {
                return record;
            }
            long now = Now();
            if (Num(def["status"]) != 1 || Num(def["grant_only"]) != 0
                || now < Num(def["start_time"]) || (Num(def["end_time"]) != 0 && now > Num(def["end_time"])))
            {
                return null;
            }
            ChainState(user, def["conds"] as JsonObject, out bool met);
            if (!met)
            {
                return null;
            }
            record = new AchievementRecord { CompletedTime = now };
            achievementRecords[key] = record;
            return record;
        }

        /// <summary>
        /// The state of a chain of conditions ({cond, next}) as the user's record shows it
        /// ({cond, next}); met when every condition of the chain is. No chain is met.
        /// </summary>
        private JsonObject ChainState(UserRecord user, JsonObject chain, out bool met)
        {
            met = true;
            if (chain == null)
            {
                return null;
            }
            var state = new JsonObject { ["cond"] = CondState(user, chain["cond"] as JsonObject, out bool condMet) };
            var next = ChainState(user, chain["next"] as JsonObject, out bool nextMet);
            if (next != null)
            {
                state["next"] = next;
            }
            met = condMet && nextMet;
            return state;
        }

        /// <summary>
        /// A condition: cate 1 holds when all children do, 3 when any does; 2 and 4 check a counted
        /// key, met when its current value reaches attr.count (check type 1, completed) or stays
        /// below it (check type 2, not completed).
        /// </summary>
        private JsonObject CondState(UserRecord user, JsonObject cond, out bool met)
        {
            met = true;
            if (cond == null)
            {
                return null;
            }
            long cate = Num(cond["cate"]);
            var state = new JsonObject { ["cate"] = cate };
            if (cate == 1 || cate == 3)
            {
                var children = new JsonArray();
                var results = new List<bool>();
                foreach (var child in (cond["children"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    children.Add(CondState(user, child, out bool childMet));
                    results.Add(childMet);
                }
                state["children"] = children;
                met = cate == 1 ? results.All(m => m) : results.Any(m => m);
                return state;
            }
            var check = cond["check"] as JsonObject ?? new JsonObject();
            long count = Num(check["attr"]?["count"]?["value"]);
            long current = AchieveCount(user, (string)check["name"]);
            met = Num(check["type"]) == 2 ? current < count : current >= count;
            state["check"] = new JsonObject
            {
                ["type"] = Num(check["type"]),
                ["attr"] = new JsonObject { ["count"] = new JsonObject { ["value"] = count }, ["current"] = new JsonObject { ["value"] = current } },
                ["completed"] = met,
            };
            return state;
        }

        private long AchieveCount(UserRecord user, string key)
        {
            return key == AchieveRenderKey ? tasks.Count(m => m.Owner == user.Id && m.Status == TaskCompleted) : 0;
        }
    }
}
