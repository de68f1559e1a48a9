// Stand-in for the rendering service (not the real service): money. Redeem codes, coupons (the
// claimable ones and the users' own), pay records, VIP records, WeChat Pay trades, recharge cards,
// promotions and charge gifts, kept in memory. No payment provider is called: a trade stays unpaid
// until a test marks it paid through a /stub/ route. Amounts are in hundredths of a yuan, times
// in seconds since 1970 (UTC).
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace RenderService
{
    /// <summary>
    /// Why the rules refuse a request: the reply code, the finer reason in "extra" (0 when there
    /// is none), and the text.
    /// </summary>
    public class Refusal
    {
        public int Code { get; set; }
        public int Extra { get; set; }
        public string Msg { get; set; }

        public Refusal(int code, int extra, string msg)
        {
            Code = code;
            Extra = extra;
            Msg = msg;
        }
    }

    public partial class Store
    {
        /// <summary>
        /// Pay record methods of this stand-in. 9 is WeChat Pay, as in the recharge screen's
        /// promotion check (8 Alipay, 9 otherwise); the others are the stand-in's own numbers.
        /// </summary>
        public const int MethodWeixinPay = 9;
        public const int MethodRechargeCard = 10;
        public const int MethodMoneyCoupon = 12;
        public const int MethodRedeemCode = 22;
        public const int MethodVipCoupon = 23;

        /// <summary>
        /// Action of the pay records that add money: the recharge list asks for action 1.
        /// </summary>
        public const int ActionCharge = 1;

        /// <summary>
        /// Action of the pay records that take money (the user centre's consumption list asks for
        /// action 2): a render by balance (method 1) or a source download (method 16, which the
        /// list shows as the download's name).
        /// </summary>
        public const int ActionConsume = 2, MethodRender = 1, MethodSourceDownload = 16;

        /// <summary>
        /// States of a user's coupon, as the coupon pack reads them: 1 not yet used or activated,
        /// 2 used, 3 a render card in use, 4 given away.
        /// </summary>
        public const int CouponValid = 1, CouponUsed = 2, CouponUsing = 3, CouponTransferred = 4;

        /// <summary>
        /// What the WeChat Pay query answers until the trade is paid.
        /// </summary>
        public const string TradeUnpaid = "NOTPAY";
        public const string TradePaid = "SUCCESS";

        /// <summary>
        /// Hours of the 96 render pack that the pack trade buys.
        /// </summary>
        public const int Render96PackHours = 100;

        /// <summary>
        /// The characters of a redeem code: 2-9 and ASCII letters without o, O, l and L.
        /// </summary>
        private const string RedeemCodeChars = "23456789abcdefghijkmnpqrstuvwxyzABCDEFGHIJKMNPQRSTUVWXYZ";

        private long lastMoneyId = 100;
        private readonly List<JsonObject> redeemCodes = new List<JsonObject>();
        private readonly List<JsonObject> couponDefs = new List<JsonObject>();
        private readonly List<JsonObject> coupons = new List<JsonObject>();
        private readonly List<JsonObject> payRecords = new List<JsonObject>();
        private readonly List<JsonObject> vipRecords = new List<JsonObject>();
        private readonly List<JsonObject> rechargeCards = new List<JsonObject>();
        private readonly List<JsonObject> promotions = new List<JsonObject>();
        private readonly List<JsonObject> chargeGifts = new List<JsonObject>();
        private readonly Dictionary<string, JsonObject> trades = new Dictionary<string, JsonObject>();

        public static long Now() => DateTimeOffset.Now.ToUnixTimeSeconds();

        /// <summary>
        /// A number field of a row (0 when absent); booleans count 1 and 0.
        /// </summary>
        public static long Num(JsonNode node)
        {
            if (node == null)
            {
                return 0;
            }
            return node.GetValueKind() switch
            {
                JsonValueKind.Number => (long)decimal.Parse(node.ToJsonString(), CultureInfo.InvariantCulture),
                JsonValueKind.True => 1,
                JsonValueKind.String => long.TryParse((string)node, out var v) ? v : 0,
                _ => 0,
            };
        }

        /// <summary>
        /// The balance a client type's money goes to: video (0) or picture (1).
        /// </summary>
        public static string BalanceKey(int appType) => appType == 1 ? "balancepicture" : "balancevideo";

        private static List<JsonObject> Copies(IEnumerable<JsonObject> rows) => rows.Select(m => (JsonObject)m.DeepClone()).ToList();

        /// <summary>
        /// A copy of the data with its field names in lower case, as the rows keep them.
        /// </summary>
        private static JsonNode LowerKeys(JsonNode node)
        {
            return node switch
            {
                JsonObject o => new JsonObject(o.Select(m => KeyValuePair.Create(m.Key.ToLowerInvariant(), LowerKeys(m.Value)))),
                JsonArray a => new JsonArray(a.Select(LowerKeys).ToArray()),
                _ => node?.DeepClone(),
            };
        }

        private List<JsonObject> AddRows(List<JsonObject> list, JsonArray array)
        {
            lock (sync)
            {
                var added = new List<JsonObject>();
                foreach (var item in array.OfType<JsonObject>())
                {
                    var row = (JsonObject)LowerKeys(item);
                    row["id"] ??= ++lastMoneyId;
                    list.Add(row);
                    added.Add(row);
                }
                return Copies(added);
            }
        }

        /// <summary>
        /// A page of the rows as a DataTables request asks for it (see DataTablePage), copied; an
        /// error text instead when the request cannot be answered.
        /// </summary>
        private static (List<JsonObject> Page, int Filtered, string Error) TablePage(IEnumerable<JsonObject> rows, JsonObject sender)
        {
            var page = DataTablePage(rows.ToList(), sender ?? new JsonObject(), out var filtered, out var error);
            return (page == null ? null : Copies(page), filtered, error);
        }

        #region 支付记录

        private JsonObject AddPayRecord(UserRecord user, int method, string payId, long gross, int appType, string note)
        {
            var row = new JsonObject
            {
                ["id"] = ++lastMoneyId,
                ["payid"] = payId,
                ["time"] = Now(),
                ["gross"] = gross,
                ["originalgross"] = gross,
                ["netgross"] = gross,
                ["coupongross"] = 0,
                ["method"] = method,
                ["action"] = ActionCharge,
                ["apptype"] = appType,
                ["owner"] = user.Id,
                ["ownername"] = user.Username,
                ["note"] = note,
            };
            payRecords.Add(row);
            return row;
        }

        private void AddBalance(UserRecord user, int appType, long amount)
        {
            var key = BalanceKey(appType);
            user.Info[key] = Num(user.Info[key]) + amount;
        }

        /// <summary>
        /// Whether a time falls in a history period of the lists: "yyyyMM" one month, any other
        /// text (as "2019") the times before 2020.
        /// </summary>
        public static bool InPeriod(long time, string period)
        {
            DateTime from, to;
            if (period.Length == 6 && DateTime.TryParseExact(period, "yyyyMM", CultureInfo.InvariantCulture, DateTimeStyles.None, out from))
            {
                to = from.AddMonths(1);
            }
            else
            {
                from = DateTime.MinValue;
                to = new DateTime(2020, 1, 1);
            }
            long fromTime = from == DateTime.MinValue ? long.MinValue : new DateTimeOffset(from).ToUnixTimeSeconds();
            return time >= fromTime && time < new DateTimeOffset(to).ToUnixTimeSeconds();
        }

        /// <summary>
        /// Charges the user an amount of a client type's balance, with a pay record of action 2
        /// (the consumption list); fields go into the record (rendertaskname, camera, ...).
        /// </summary>
        private void Consume(UserRecord user, int method, string payId, long gross, int appType, string note, JsonObject fields)
        {
            AddBalance(user, appType, -gross);
            var record = AddPayRecord(user, method, payId, gross, appType, note);
            record["action"] = ActionConsume;
            foreach (var item in fields)
            {
                record[item.Key] = item.Value?.DeepClone();
            }
        }

        /// <summary>
        /// Pay records of the user, or of the user's sub-accounts; a period "yyyyMM" keeps one
        /// month, "2019" the records before 2020.
        /// </summary>
        public (List<JsonObject> Page, int Filtered, string Error) PayRecords(UserRecord user, bool subAccounts, string period, JsonObject sender)
        {
            lock (sync)
            {
                var owners = subAccounts
                    ? users.Where(m => Num(m.Info["ParentId"]) == user.Id).Select(m => m.Id).ToHashSet()
                    : new HashSet<long> { user.Id };
                IEnumerable<JsonObject> rows = payRecords.Where(m => owners.Contains(Num(m["owner"])));
                if (!string.IsNullOrEmpty(period))
                {
                    rows = rows.Where(m => InPeriod(Num(m["time"]), period));
                }
                return TablePage(rows, sender);
            }
        }

        public (List<JsonObject> Page, int Filtered, string Error) VipRecords(UserRecord user, JsonObject sender)
        {
            lock (sync)
            {
                return TablePage(vipRecords.Where(m => Num(m["owner"]) == user.Id), sender);
            }
        }

        #endregion

        #region VIP

        /// <summary>
        /// Gives the user VIP days of a level for a client type: a higher level starts now, the same
        /// level lasts longer; a lower level than the user's running one is refused.
        /// </summary>
        private Refusal GrantVip(UserRecord user, int appType, int level, int days, int method)
        {
            var prefix = appType == 1 ? "picturelevel2" : "videolevel2";
            long now = Now();
            long current = Num(user.Info[prefix]);
            long end = Num(user.Info[prefix + "endtime"]);
            bool running = current > 0 && end > now;
            if (running && current > level)
            {
                return new Refusal(1, 4, "您当前账号等级不可使用此券");
            }
            if (running && current == level)
            {
                user.Info[prefix + "endtime"] = end + days * 86400L;
            }
            else
            {
                user.Info[prefix] = level;
                user.Info[prefix + "type"] = 1;
                user.Info[prefix + "begintime"] = now;
                user.Info[prefix + "endtime"] = now + days * 86400L;
            }
            vipRecords.Add(new JsonObject
            {
                ["id"] = ++lastMoneyId,
                ["method"] = method,
                ["time"] = now,
                ["gross"] = 0,
                ["apptype"] = appType,
                ["viplevel"] = level,
                ["vipleveltype"] = 1,
                ["viplevelcount"] = days.ToString(),
                ["owner"] = user.Id,
            });
            return null;
        }

        #endregion

        #region 兑换码

        /// <summary>
        /// New redeem codes, each giving {balance, viplevel, vipdays, coupons:[...]}: "count" codes
        /// (1 when absent), or the one "code" given.
        /// </summary>
        public List<string> AddRedeemCodes(JsonObject body)
        {
            lock (sync)
            {
                var codes = new List<string>();
                int count = body["code"] != null ? 1 : Math.Max(1, (int)Num(body["count"]));
                for (int i = 0; i < count; i++)
                {
                    var code = (string)body["code"] ?? new string(Enumerable.Range(0, 20).Select(m => RedeemCodeChars[Random.Shared.Next(RedeemCodeChars.Length)]).ToArray());
                    redeemCodes.Add(new JsonObject
                    {
                        ["id"] = ++lastMoneyId,
                        ["code"] = code,
                        ["balance"] = Num(body["balance"]),
                        ["viplevel"] = Num(body["viplevel"]),
                        ["vipdays"] = Num(body["vipdays"]),
                        ["coupons"] = LowerKeys(body["coupons"]) ?? new JsonArray(),
                    });
                    codes.Add(code);
                }
                return codes;
            }
        }

        /// <summary>
        /// Redeems a code for the client type: its balance goes to that client's balance (with a pay
        /// record), its coupons to the user's coupons and its VIP days to the user's level. A code
        /// is redeemed once.
        /// </summary>
        public Refusal RedeemCode(UserRecord user, string code, int appType)
        {
            lock (sync)
            {
                if (string.IsNullOrEmpty(code))
                {
                    return new Refusal(1, 0, "请输入兑换码");
                }
                var row = redeemCodes.FirstOrDefault(m => (string)m["code"] == code);
                if (row == null)
                {
                    return new Refusal(2, 0, "兑换码不存在");
                }
                if (row["usedby"] != null)
                {
                    return new Refusal(1, 0, "此兑换码已被使用");
                }
                int vipDays = (int)Num(row["vipdays"]);
                if (vipDays > 0)
                {
                    var refused = GrantVip(user, appType, (int)Num(row["viplevel"]), vipDays, MethodRedeemCode);
                    if (refused != null)
                    {
                        return refused;
                    }
                }
                row["usedby"] = user.Id;
                row["activate_time"] = Now();
                long balance = Num(row["balance"]);
                AddBalance(user, appType, balance);
                AddPayRecord(user, MethodRedeemCode, code, balance, appType, "兑换码");
                foreach (var fields in ((JsonArray)row["coupons"]).OfType<JsonObject>())
                {
                    NewCoupon(user, fields, appType, 0);
                }
                return null;
            }
        }

        /// <summary>
        /// The codes the user redeemed, newest first: a page of "count" (page from 1), with the
        /// total count and number of pages.
        /// </summary>
        public JsonObject RedeemCodeHistory(UserRecord user, int page, int count)
        {
            lock (sync)
            {
                var used = redeemCodes.Where(m => Num(m["usedby"]) == user.Id).OrderByDescending(m => Num(m["activate_time"])).ThenByDescending(m => Num(m["id"])).ToList();
                var list = new JsonArray(used.Skip((page - 1) * count).Take(count)
                    .Select(m => (JsonNode)new JsonObject { ["id"] = Num(m["id"]), ["code"] = (string)m["code"], ["activate_time"] = Num(m["activate_time"]) }).ToArray());
                return new JsonObject
                {
                    ["total_page"] = (used.Count + count - 1) / count,
                    ["total_count"] = used.Count,
                    ["list"] = list,
                };
            }
        }

        #endregion

        #region 代金券

        public List<JsonObject> AddCouponDefs(JsonArray array) => AddRows(couponDefs, array);

        /// <summary>
        /// A new coupon of the user from the fields of a claimable coupon, a redeem code or a gift.
        /// Its id is its own; "coupondbid" names the claimable coupon it came from.
        /// </summary>
        private JsonObject NewCoupon(UserRecord user, JsonObject fields, int appType, int source)
        {
            long id = ++lastMoneyId;
            long amount = Num(fields["amount"]);
            var row = new JsonObject
            {
                ["id"] = id,
                ["coupondbid"] = Num(fields["coupondbid"]),
                ["couponid"] = id.ToString("D8"),
                ["name"] = (string)fields["name"],
                ["type"] = Num(fields["type"]),
                ["status"] = CouponValid,
                ["amount"] = amount,
                ["currentamount"] = amount,
                ["condrequired"] = Num(fields["condrequired"]),
                ["minchargevalue"] = Num(fields["minchargevalue"]),
                ["validdate"] = fields["validdate"] != null ? Num(fields["validdate"]) : Now(),
                ["expirydate"] = Num(fields["expirydate"]),
                ["owner"] = 1,
                ["ownername"] = user.Id.ToString(),
                ["gotdate"] = Now(),
                ["chargedate"] = int.Parse(DateTime.Now.ToString("yyyyMMdd")),
                ["apptype"] = fields["apptype"] != null ? Num(fields["apptype"]) : appType,
                ["distributor"] = 10000,
                ["source"] = source,
                ["activated"] = false,
                ["viplevel"] = Num(fields["viplevel"]),
                ["vipdays"] = Num(fields["vipdays"]),
                ["activatetransfercount"] = Num(fields["activatetransfercount"]),
                ["transfercount"] = 0,
                ["disabletransfer"] = Num(fields["disabletransfer"]) != 0,
                ["taskmode"] = Num(fields["taskmode"]),
            };
            coupons.Add(row);
            return row;
        }

        private static bool Expired(JsonObject coupon) => Num(coupon["expirydate"]) > 0 && Num(coupon["expirydate"]) < Now();

        private IEnumerable<JsonObject> CouponsOf(UserRecord user) => coupons.Where(m => (string)m["ownername"] == user.Id.ToString());

        private static bool Usable(JsonObject coupon) => (Num(coupon["status"]) == CouponValid || Num(coupon["status"]) == CouponUsing) && !Expired(coupon);

        private static bool IsVip(JsonObject coupon) => Num(coupon["vipdays"]) > 0;

        /// <summary>
        /// Money coupons are types 0 and 1; the user turns them into balance at once.
        /// </summary>
        private static bool IsMoney(JsonObject coupon) => !IsVip(coupon) && Num(coupon["type"]) <= 1;

        private static bool IsRenderCard(JsonObject coupon) => !IsVip(coupon) && !IsMoney(coupon);

        /// <summary>
        /// The user's coupons: all, the usable ones (valid) or the others (invalid).
        /// </summary>
        public List<JsonObject> Coupons(UserRecord user, bool? usable)
        {
            lock (sync)
            {
                return Copies(CouponsOf(user).Where(m => usable == null || Usable(m) == usable));
            }
        }

        public (List<JsonObject> Page, int Filtered, string Error) CouponPage(UserRecord user, bool usable, JsonObject sender)
        {
            lock (sync)
            {
                return TablePage(CouponsOf(user).Where(m => Usable(m) == usable).OrderByDescending(m => Num(m["id"])), sender);
            }
        }

        /// <summary>
        /// Render cards in use, with what is left on them.
        /// </summary>
        public List<JsonObject> UsingCoupons(UserRecord user)
        {
            lock (sync)
            {
                return Copies(CouponsOf(user).Where(m => Num(m["status"]) == CouponUsing && !Expired(m)));
            }
        }

        public List<JsonObject> VipCoupons(UserRecord user)
        {
            lock (sync)
            {
                return Copies(CouponsOf(user).Where(m => IsVip(m) && Num(m["status"]) == CouponValid && !Expired(m)));
            }
        }

        public JsonObject CouponCount(UserRecord user)
        {
            lock (sync)
            {
                var usable = CouponsOf(user).Where(Usable).ToList();
                return new JsonObject
                {
                    ["RenderCouponActiveCount"] = usable.Count(m => IsRenderCard(m) && Num(m["status"]) == CouponUsing),
                    ["RenderCouponValidCount"] = usable.Count(m => IsRenderCard(m) && Num(m["status"]) == CouponValid),
                    ["OtherCouponValidCount"] = usable.Count(m => !IsRenderCard(m)),
                };
            }
        }

        /// <summary>
        /// Claimable coupons: the open ones, or those of the user's registration code.
        /// </summary>
        public List<JsonObject> ClaimableCoupons(UserRecord user, bool ofRegisterCode)
        {
            lock (sync)
            {
                var registerCode = (string)user.Info["RegisterCode"];
                return Copies(couponDefs.Where(m => Num(m["status"]) == 1 && !Expired(m)
                    && (ofRegisterCode ? !string.IsNullOrEmpty(registerCode) && (string)m["registercode"] == registerCode : m["registercode"] == null)));
            }
        }

        /// <summary>
        /// Claims coupons by the ids of claimable coupons; a coupon the user already holds, or one
        /// that cannot be claimed, is passed over. Returns the new coupons.
        /// </summary>
        public List<JsonObject> ClaimCoupons(UserRecord user, List<long> ids)
        {
            lock (sync)
            {
                var claimable = ClaimableCoupons(user, false).Concat(ClaimableCoupons(user, true)).ToList();
                var added = new List<JsonObject>();
                foreach (var id in (ids ?? new List<long>()).Distinct())
                {
                    var def = claimable.FirstOrDefault(m => Num(m["id"]) == id);
                    if (def == null || CouponsOf(user).Any(m => Num(m["coupondbid"]) == id))
                    {
                        continue;
                    }
                    def["coupondbid"] = id;
                    added.Add(NewCoupon(user, def, 0, 0));
                }
                return Copies(added);
            }
        }

        private JsonObject OwnCoupon(UserRecord user, long id) => CouponsOf(user).FirstOrDefault(m => Num(m["id"]) == id);

        /// <summary>
        /// Activates a coupon: a VIP coupon gives its days and is used up, a render card goes into
        /// use with its amount. Money coupons are used, not activated.
        /// </summary>
        public Refusal ActivateCoupon(UserRecord user, long id)
        {
            lock (sync)
            {
                var coupon = OwnCoupon(user, id);
                if (coupon == null)
                {
                    return new Refusal(2, 0, "券不存在");
                }
                if (Num(coupon["status"]) != CouponValid || Expired(coupon) || IsMoney(coupon))
                {
                    return new Refusal(1, 0, "此券不可激活");
                }
                if (Num(coupon["transfercount"]) < Num(coupon["activatetransfercount"]))
                {
                    return new Refusal(1, 1, "转赠次数不足");
                }
                int appType = (int)Num(coupon["apptype"]);
                if (IsVip(coupon))
                {
                    var refused = GrantVip(user, appType, (int)Num(coupon["viplevel"]), (int)Num(coupon["vipdays"]), MethodVipCoupon);
                    if (refused != null)
                    {
                        return refused;
                    }
                    coupon["status"] = CouponUsed;
                }
                else
                {
                    if (CouponsOf(user).Any(m => Num(m["status"]) == CouponUsing && Num(m["apptype"]) == appType && !Expired(m)))
                    {
                        return new Refusal(1, 2, "您的账户已有正在使用的渲染券");
                    }
                    coupon["status"] = CouponUsing;
                }
                coupon["activated"] = true;
                return null;
            }
        }

        /// <summary>
        /// Gives a coupon to the user of a phone (or user name): the receiver gets it with one more
        /// transfer, the giver's coupon is marked given away. Only an unused coupon that allows it
        /// can be given, and not to someone who holds it already.
        /// </summary>
        public Refusal TransferCoupon(UserRecord user, long id, string phone)
        {
            lock (sync)
            {
                var coupon = OwnCoupon(user, id);
                if (coupon == null)
                {
                    return new Refusal(2, 0, "券不存在");
                }
                if (Num(coupon["status"]) != CouponValid || Expired(coupon) || Num(coupon["disabletransfer"]) != 0)
                {
                    return new Refusal(1, 1, "此券不可转赠");
                }
                var receiver = string.IsNullOrEmpty(phone) ? null : FindUser(phone);
                if (receiver == null)
                {
                    return new Refusal(2, 0, "接收人不存在");
                }
                if (CouponsOf(receiver).Any(m => (string)m["couponid"] == (string)coupon["couponid"] && Num(m["status"]) != CouponTransferred))
                {
                    return new Refusal(1, 3, "您的账户中已存在此券");
                }
                var given = (JsonObject)coupon.DeepClone();
                given["id"] = ++lastMoneyId;
                given["ownername"] = receiver.Id.ToString();
                given["gotdate"] = Now();
                given["transfercount"] = Num(coupon["transfercount"]) + 1;
                coupons.Add(given);
                coupon["status"] = CouponTransferred;
                return null;
            }
        }

        /// <summary>
        /// Uses a money coupon: its amount goes to its client's balance, with a pay record.
        /// </summary>
        public Refusal UseMoneyCoupon(UserRecord user, long id)
        {
            lock (sync)
            {
                var coupon = OwnCoupon(user, id);
                if (coupon == null)
                {
                    return new Refusal(2, 0, "券不存在");
                }
                if (Num(coupon["status"]) != CouponValid || Expired(coupon) || !IsMoney(coupon))
                {
                    return new Refusal(1, 0, "此券不可使用");
                }
                coupon["status"] = CouponUsed;
                coupon["currentamount"] = 0;
                long amount = Num(coupon["amount"]);
                int appType = (int)Num(coupon["apptype"]);
                AddBalance(user, appType, amount);
                var record = AddPayRecord(user, MethodMoneyCoupon, (string)coupon["couponid"], amount, appType, (string)coupon["name"]);
                record["coupongross"] = amount;
                return null;
            }
        }

        #endregion

        #region 充值

        public List<JsonObject> AddRechargeCards(JsonArray array) => AddRows(rechargeCards, array);

        public List<JsonObject> AddPromotions(JsonArray array) => AddRows(promotions, array);

        public List<JsonObject> AddChargeGifts(JsonArray array) => AddRows(chargeGifts, array);

        public List<JsonObject> ChargeGifts()
        {
            lock (sync)
            {
                return Copies(chargeGifts);
            }
        }

        /// <summary>
        /// Promotions: those of the user's registration code, or the open ones.
        /// </summary>
        public List<JsonObject> Promotions(UserRecord user, bool ofRegisterCode)
        {
            lock (sync)
            {
                var registerCode = (string)user?.Info["RegisterCode"];
                return Copies(promotions.Where(m => ofRegisterCode
                    ? !string.IsNullOrEmpty(registerCode) && (string)m["registercode"] == registerCode
                    : m["registercode"] == null));
            }
        }

        /// <summary>
        /// A recharge card's amount goes to the balance of the card's client type, once.
        /// </summary>
        public Refusal UseRechargeCard(UserRecord user, string cardId, string password)
        {
            lock (sync)
            {
                var card = rechargeCards.FirstOrDefault(m => (string)m["cardid"] == cardId && (string)m["password"] == password);
                if (card == null)
                {
                    return new Refusal(2, 0, "卡号或密码错误");
                }
                if (card["usedby"] != null)
                {
                    return new Refusal(1, 0, "此卡已被使用");
                }
                card["usedby"] = user.Id;
                long amount = Num(card["amount"]);
                int appType = (int)Num(card["apptype"]);
                AddBalance(user, appType, amount);
                AddPayRecord(user, MethodRechargeCard, cardId, amount, appType, "充值卡");
                return null;
            }
        }

        /// <summary>
        /// Opens a WeChat Pay trade of an amount (hundredths) for the user, with an optional
        /// coupon of the user and charge gift, or one that buys hours of the 96 render pack; it
        /// stays unpaid until MarkTradePaid.
        /// </summary>
        public Refusal NewTrade(UserRecord user, long amount, long? couponId, long? giftId, int appType, out JsonObject trade, int render96Hours = 0)
        {
            lock (sync)
            {
                trade = null;
                if (amount <= 0)
                {
                    return new Refusal(1, 0, "金额不合法");
                }
                if (couponId != null)
                {
                    var coupon = OwnCoupon(user, couponId.Value);
                    if (coupon == null || Num(coupon["status"]) != CouponValid || Expired(coupon) || Num(coupon["minchargevalue"]) > amount)
                    {
                        return new Refusal(1, 0, "此券不可用于本次充值");
                    }
                }
                if (giftId != null && !chargeGifts.Any(m => Num(m["id"]) == giftId))
                {
                    return new Refusal(2, 0, "充值活动不存在");
                }
                var tradeNo = DateTime.Now.ToString("yyyyMMddHHmmss") + (++lastMoneyId).ToString("D6");
                trade = new JsonObject
                {
                    ["tradeno"] = tradeNo,
                    ["owner"] = user.Id,
                    ["amount"] = amount,
                    ["coupon"] = couponId,
                    ["chargegift"] = giftId,
                    ["apptype"] = appType,
                    ["state"] = TradeUnpaid,
                    ["render96hours"] = render96Hours,
                };
                trades[tradeNo] = trade;
                trade = (JsonObject)trade.DeepClone();
                return null;
            }
        }

        /// <summary>
        /// The picture the client shows for a trade: here the trade number drawn as digits, as
        /// there is no payment provider behind the stand-in.
        /// </summary>
        public static byte[] TradePicture(string tradeNo) => CaptchaPng(tradeNo);

        /// <summary>
        /// The state of the user's trade (TradeUnpaid or TradePaid), or null when it has none of
        /// that number.
        /// </summary>
        public string TradeState(UserRecord user, string tradeNo)
        {
            lock (sync)
            {
                return tradeNo != null && trades.TryGetValue(tradeNo, out var trade) && Num(trade["owner"]) == user.Id ? (string)trade["state"] : null;
            }
        }

        /// <summary>
        /// Test side: the trade is paid. A 96 render pack trade gives its hours to the user's pack,
        /// with a pay record. Otherwise the amount, the best promotion's bonus and a bonus coupon
        /// (types 3 and 4; other coupons were taken off the price) go to the balance, with one pay
        /// record; the coupon is used and the charge gift's rewards become coupons.
        /// </summary>
        public Refusal MarkTradePaid(string tradeNo)
        {
            lock (sync)
            {
                if (tradeNo == null || !trades.TryGetValue(tradeNo, out var trade))
                {
                    return new Refusal(2, 0, "交易不存在");
                }
                if ((string)trade["state"] == TradePaid)
                {
                    return new Refusal(1, 0, "交易已支付");
                }
                var user = GetUser(Num(trade["owner"]));
                long amount = Num(trade["amount"]);
                int appType = (int)Num(trade["apptype"]);
                long packSeconds = Num(trade["render96hours"]) * 3600;
                if (packSeconds > 0)
                {
                    trade["state"] = TradePaid;
                    user.Info["render96time"] = Num(user.Info["render96time"]) + packSeconds;
                    user.Info["render96timetotal"] = Num(user.Info["render96timetotal"]) + packSeconds;
                    AddPayRecord(user, MethodWeixinPay, tradeNo, amount, appType, "96速渲包" + Num(trade["render96hours"]) + "H");
                    return null;
                }
                long bonus = PromotionBonus(user, amount);
                long couponGross = 0;
                long paid = amount;
                if (trade["coupon"] != null)
                {
                    var coupon = OwnCoupon(user, Num(trade["coupon"]));
                    if (coupon != null && Num(coupon["status"]) == CouponValid)
                    {
                        couponGross = Num(coupon["amount"]);
                        if (Num(coupon["type"]) == 3 || Num(coupon["type"]) == 4)
                        {
                            bonus += couponGross;
                        }
                        else
                        {
                            paid = Math.Max(0, amount - couponGross);
                        }
                        coupon["status"] = CouponUsed;
                    }
                }
                var gift = trade["chargegift"] == null ? null : chargeGifts.FirstOrDefault(m => Num(m["id"]) == Num(trade["chargegift"]));
                trade["state"] = TradePaid;
                AddBalance(user, appType, amount + bonus);
                var record = AddPayRecord(user, MethodWeixinPay, tradeNo, amount + bonus, appType, "微信支付");
                record["originalgross"] = amount;
                record["netgross"] = paid;
                record["coupongross"] = couponGross;
                if (gift != null)
                {
                    record["chargegiftname"] = (string)gift["name"];
                    foreach (var reward in (gift["rewards"] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                    {
                        NewCoupon(user, new JsonObject
                        {
                            ["coupondbid"] = Num(reward["coupon_id"]),
                            ["name"] = (string)reward["coupon_name"],
                            ["type"] = Num(reward["coupon_type"]),
                            ["amount"] = Num(reward["amount"]),
                            ["viplevel"] = Num(reward["viplevel"]),
                            ["vipdays"] = Num(reward["vipdays"]),
                            ["apptype"] = reward["apptype"] != null ? Num(reward["apptype"]) : appType,
                        }, appType, 15);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The largest bonus of the promotions that apply to a WeChat payment of the amount, as the
        /// recharge screen shows it: a fixed GiftAmount, or GiftRate percent of the amount.
        /// </summary>
        private long PromotionBonus(UserRecord user, long amount)
        {
            long now = Now();
            var registerCode = (string)user.Info["RegisterCode"];
            long best = 0;
            foreach (var p in promotions)
            {
                bool ofCode = p["registercode"] != null;
                if ((ofCode && (string)p["registercode"] != registerCode) || (!ofCode && Num(p["type"]) == 1))
                {
                    continue;
                }
                if (Num(p["status"]) == 0 || Num(p["validdate"]) > now || (Num(p["expirydate"]) != 0 && Num(p["expirydate"]) < now)
                    || Num(p["minchargeamount"]) > amount || (Num(p["paymethod"]) != 0 && Num(p["paymethod"]) != MethodWeixinPay)
                    || (Num(p["registertime"]) != 0 && Num(user.Info["registertime"]) + Num(p["registertime"]) <= now))
                {
                    continue;
                }
                long gift = Num(p["giftamount"]) != 0 ? Num(p["giftamount"]) : amount * Num(p["giftrate"]) / 100;
                best = Math.Max(best, gift);
            }
            return best;
        }

        #endregion
    }
}
