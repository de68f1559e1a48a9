// Stand-in for the rendering service (not the real service): money. Redeem codes and their
// history, the coupon pack (claim, lists, count, activate, give away, use), pay and VIP records,
// WeChat Pay trades (also of the 96 render pack) and their state, recharge cards, promotions and charge gifts, answered from the
// data in Store.Money.cs for the signed-in user. A refusal of the rules answers code 1 with the
// reason in "extra", as the client's coupon windows read it. No trade is ever paid here: only the
// test route /stub/weixinpay/paid marks one paid.
using System.Globalization;
using System.Text.Json.Nodes;

namespace RenderService
{
    public static class MoneyRoutes
    {
        public class RedeemBody
        {
            public int AppType { get; set; }
            public string Code { get; set; }
        }

        public class IdBody
        {
            public long Id { get; set; }
        }

        public class TransferBody
        {
            public long Id { get; set; }
            public string Phone { get; set; }
        }

        public class CardBody
        {
            public string CardId { get; set; }
            public string Password { get; set; }
        }

        private static IResult NotLogin() => Reply.Error(Store.NotLogin, "未登录");

        private static IResult Refuse(Refusal r) => Results.Json(new Dictionary<string, object> { ["error"] = r.Code, ["errormsg"] = r.Msg, ["extra"] = r.Extra, ["data"] = null });

        private static IResult Done(Refusal r, object data = null) => r == null ? Reply.Ok(data) : Refuse(r);

        private static IResult Table((List<JsonObject> Page, int Filtered, string Error) page) => page.Error != null
            ? Refuse(new Refusal(1, 0, page.Error))
            : Results.Json(new Dictionary<string, object> { ["error"] = 0, ["errormsg"] = "", ["data"] = page.Page, ["recordsFiltered"] = page.Filtered });

        /// <summary>
        /// The client type of a call that does not name one: the header x-client-type, else 0.
        /// </summary>
        private static int ClientType(HttpRequest req) => int.TryParse(req.Headers["x-client-type"], out var t) ? t : 0;

        public static void MapMoneyRoutes(this WebApplication app, Store store)
        {
            app.MapPost("/api/v1/pay/redeemcode/activate", (RedeemBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Done(store.RedeemCode(user, body.Code, body.AppType));
            });

            // The user's redeemed codes: page (from 1, default 1), count (default 20).
            app.MapGet("/api/v1/pay/redeemcode/history", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                int page = int.TryParse(req.Query["page"], out var p) && p > 0 ? p : 1;
                int count = int.TryParse(req.Query["count"], out var c) && c > 0 ? c : 20;
                return Reply.Ok(store.RedeemCodeHistory(user, page, count));
            });

            app.MapGet("/api/v1/pay/coupon/my/get", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Reply.Ok(store.Coupons(user, null));
            });

            app.MapPost("/api/v1/pay/coupon/my/datatables/valid", (JsonObject body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Table(store.CouponPage(user, true, body));
            });

            app.MapPost("/api/v1/pay/coupon/my/datatables/invalid", (JsonObject body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Table(store.CouponPage(user, false, body));
            });

            app.MapGet("/api/v1/pay/coupon/my/using", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Reply.Ok(store.UsingCoupons(user));
            });

            app.MapGet("/api/v1/pay/coupon/my/count", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Reply.Ok(store.CouponCount(user));
            });

            app.MapGet("/api/v1/pay/coupon/vip/my/get", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Reply.Ok(store.VipCoupons(user));
            });

            app.MapGet("/api/v1/pay/coupon/all/get", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Reply.Ok(store.ClaimableCoupons(user, false));
            });

            app.MapGet("/api/v1/pay/registercode/coupon/get", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Reply.Ok(store.ClaimableCoupons(user, true));
            });

            // Claims claimable coupons by their ids: a JSON array of ids; answers the new coupons.
            app.MapPost("/api/v1/pay/coupon/all/request", (List<long> ids, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Reply.Ok(store.ClaimCoupons(user, ids));
            });

            app.MapPost("/api/v1/pay/coupon/my/activate", (IdBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Done(store.ActivateCoupon(user, body.Id));
            });

            app.MapPost("/api/v1/pay/coupon/my/transfer", (TransferBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Done(store.TransferCoupon(user, body.Id, body.Phone));
            });

            // Uses a money coupon: id.
            app.MapGet("/api/v1/pay/coupon/my/trade", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                return long.TryParse(req.Query["id"], out var id) ? Done(store.UseMoneyCoupon(user, id)) : Refuse(new Refusal(1, 0, "缺少参数 id"));
            });

            // Pay records: the user's, "subaccount" for the sub-accounts', each optionally of a
            // period "/yyyyMM" or "/2019" (the history pages).
            app.MapPost("/api/v1/pay/payrecord/datatables/{*rest}", (string rest, JsonObject body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var parts = (rest ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).ToList();
                bool sub = parts.Remove("subaccount");
                return Table(store.PayRecords(user, sub, parts.FirstOrDefault(), body));
            });

            app.MapPost("/api/v1/pay/payrecord/vip/datatables", (JsonObject body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Table(store.VipRecords(user, body));
            });

            // A WeChat Pay trade: form amount (yuan), [coupon]; query [chargegift]. Answers the
            // picture to show (base64 PNG) and the trade number to ask about.
            app.MapPost("/api/v1/pay/weixinpay/trade", async (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var form = await req.ReadFormAsync();
                if (!decimal.TryParse(form["amount"], NumberStyles.Number, CultureInfo.InvariantCulture, out var yuan))
                {
                    return Refuse(new Refusal(1, 0, "缺少参数 amount"));
                }
                long? coupon = long.TryParse(form["coupon"], out var cp) ? cp : null;
                long? gift = long.TryParse(req.Query["chargegift"], out var g) ? g : null;
                var refused = store.NewTrade(user, (long)(yuan * 100), coupon, gift, ClientType(req), out var trade);
                if (refused != null)
                {
                    return Refuse(refused);
                }
                var tradeNo = (string)trade["tradeno"];
                return Reply.Ok(new { QrCode = Convert.ToBase64String(Store.TradePicture(tradeNo)), TradeNo = tradeNo });
            });

            // A WeChat Pay trade that buys 100 hours of the 96 render pack: form apptype, amount
            // (yuan). Answers as the recharge trade does; once paid the hours go to the pack.
            app.MapPost("/api/v1/pay/weixinpay/buyrender96time", async (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var form = await req.ReadFormAsync();
                if (!decimal.TryParse(form["amount"], NumberStyles.Number, CultureInfo.InvariantCulture, out var yuan))
                {
                    return Refuse(new Refusal(1, 0, "缺少参数 amount"));
                }
                int appType = int.TryParse(form["apptype"], out var at) ? at : ClientType(req);
                var refused = store.NewTrade(user, (long)(yuan * 100), null, null, appType, out var trade, Store.Render96PackHours);
                if (refused != null)
                {
                    return Refuse(refused);
                }
                var tradeNo = (string)trade["tradeno"];
                return Reply.Ok(new { QrCode = Convert.ToBase64String(Store.TradePicture(tradeNo)), TradeNo = tradeNo });
            });

            // The state of a trade: form tradeno. "SUCCESS" once paid, "NOTPAY" before.
            app.MapPost("/api/v1/pay/weixinpay/query", async (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var form = await req.ReadFormAsync();
                var state = store.TradeState(user, form["tradeno"]);
                return state == null ? Reply.Error(2, "交易不存在") : Reply.Ok(state);
            });

            app.MapPost("/api/v1/pay/card/trade", (CardBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Done(store.UseRechargeCard(user, body.CardId, body.Password));
            });

            app.MapGet("/api/v1/pay/charge/gift/get", (HttpRequest req) =>
            {
                return store.SessionUser(req) == null ? NotLogin() : Reply.Ok(store.ChargeGifts());
            });

            app.MapPost("/api/v1/pay/promotion", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Reply.Ok(store.Promotions(user, false));
            });

            app.MapGet("/api/v1/pay/registercode/promotion/get", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Reply.Ok(store.Promotions(user, true));
            });

            // Test route: redeem codes, {count | code, balance, viplevel, vipdays, coupons: [...]};
            // answers the codes.
            app.MapPost("/stub/redeemcodes", (JsonObject body) => Reply.Ok(store.AddRedeemCodes(body)));

            // Test route: claimable coupons, [{name, type, amount, minchargevalue, condrequired,
            // status, validdate, expirydate, apptype, autoget, registercode, viplevel, vipdays,
            // disabletransfer, activatetransfercount}]; answers them with their ids.
            app.MapPost("/stub/coupons", (JsonArray body) => Reply.Ok(store.AddCouponDefs(body)));

            // Test route: recharge cards, [{cardid, password, amount, apptype}].
            app.MapPost("/stub/rechargecards", (JsonArray body) => Reply.Ok(store.AddRechargeCards(body)));

            // Test route: promotions, [{PromotionModel fields, registercode}].
            app.MapPost("/stub/promotions", (JsonArray body) => Reply.Ok(store.AddPromotions(body)));

            // Test route: charge gifts, [{ChargeGiftModel fields with rewards}].
            app.MapPost("/stub/chargegifts", (JsonArray body) => Reply.Ok(store.AddChargeGifts(body)));

            // Test route: the trade {tradeno} has been paid.
            app.MapPost("/stub/weixinpay/paid", (JsonObject body) => Done(store.MarkTradePaid((string)body["tradeno"])));
        }
    }
}
