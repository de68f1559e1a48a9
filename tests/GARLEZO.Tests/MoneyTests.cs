using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Renders.Models.TimeSpans;
using GARLEZO.Renders.Services.TimeSpans;
using GARLEZO.Renders.WebItems.PayInfos;
using GARLEZO.Renders.WebItems.Profiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace GARLEZO.Tests
{
    [Collection("StandIn")]
    public class MoneyTests : IClassFixture<StandInService>
    {
        private const string Password = "abc12345";

        private readonly StandInService service;

        public MoneyTests(StandInService service)
        {
            this.service = service;
        }

        private void AddUser(string username, string phone)
        {
            service.Stub("stub/user", new { username, password = Password, phone });
        }

        private static async Task Login(string username)
        {
            Assert.Equal(0, (await new LoginItem { SendData = new LoginModel { Username = username, Password = Password } }.StartAsync()).Code);
        }

        /// <summary>
        /// Redeems a code as the user center does, with its handlers attached.
        /// </summary>
        private static Task<ApiResultBasic> Redeem(string code, int appType)
        {
            var item = new ActivateRedeemCodeItem { SendData = new ActivateRedeemCodeModel { Code = code, AppType = appType } };
            item.Errored += (s, e) => { };
            return item.StartAsync();
        }

        private static Task<ApiResultBasic> Transfer(long id, string phone)
        {
            var item = new TranferCouponItem { SendData = new TranferCouponModel { Id = id, Phone = phone } };
            item.Errored += (s, e) => { };
            return item.StartAsync();
        }

        /// <summary>
        /// The first page of the coupon pack as the user center asks for it: 20 rows of the client
        /// type, newest first.
        /// </summary>
        private static Task<DataTablesResult<List<MyCouponResultModel>>> CouponPage(DataTablesWebApiBasic<MyCouponResultModel> item, int clientType)
        {
            item.SendData = new DatatablesSenderModel
            {
                Start = 0,
                Length = 20,
                Columns = new List<ColumnModel> { ColumnModel.CreateColumn("id"), ColumnModel.CreateColumn("apptype", false, false, clientType.ToString()) },
                Order = OrderModel.BuildDefaultOrderList()
            };
            return item.StartAsync();
        }

        /// <summary>
        /// A page of the recharge list as the recharge screen asks for it, in the time range chosen
        /// in its time block.
        /// </summary>
        private static Task<DataTablesResult<List<PayModel>>> PayPage(SelectorItemModel range, int length)
        {
            var item = new GetPayListItem
            {
                SendData = new DatatablesSenderModel
                {
                    Length = length,
                    Start = 0,
                    Columns = new List<ColumnModel>
                    {
                        new ColumnModel { Data = "time", Orderable = true, Search = new SearchModel("") },
                        new ColumnModel { Data = "action", Search = new SearchModel("1"), Searchable = true },
                        new ColumnModel { Data = "apptype", Search = new SearchModel("0") }
                    },
                    Order = OrderModel.BuildDefaultOrderList(),
                    Search = new SearchModel("")
                }
            };
            range.FillPageItem(item, "time");
            item.AutoHistory();
            return item.StartAsync();
        }

        [Fact]
        public async Task RedeemedCodeCreditsTheClientBalanceAndIsInTheHistory()
        {
            AddUser("money_redeem", "13700000011");
            await Login("money_redeem");
            var code = (string)service.Stub("stub/redeemcodes", new { balance = 5000 })[0];

            var redeemed = await Redeem(code, 1);
            var history = await new GetRedeemCodeHisItem().StartAsync();
            var user = await new GetUserInfoItem().StartAsync();

            Assert.Equal(0, redeemed.Code);
            Assert.Equal(1, history.Data.TotalCount);
            Assert.Equal(code, history.Data.List.Single().Code);
            Assert.Equal(5000, user.Data.balancepicture);
        }

        [Fact]
        public async Task ClaimedRenderCardIsListedThenActivatedIntoUse()
        {
            AddUser("money_card", "13700000013");
            await Login("money_card");
            var id = (int)service.Stub("stub/coupons", new[] { new { name = "渲染券", type = 4, amount = 2000, status = 1, apptype = 1 } })[0]["id"];

            var claimable = await new GetCanCouponListItem().StartAsync();
            var claimed = await new GetCouponFromIdItem { SendData = new List<int> { id } }.StartAsync();
            var valid = await CouponPage(new GetValidCouponListItem(), 1);
            var activated = await new ActiveRenderCardItem { SendData = new IdModel { Id = valid.Data.Single().Id } }.StartAsync();
            var inUse = await new GetUsedCouponListItem().StartAsync();
            var count = await new GetCouponCountItem().StartAsync();

            Assert.Contains(claimable.Data, m => m.Id == id);
            Assert.Equal(0, claimed.Code);
            Assert.Equal(1, valid.RecordsFiltered);
            Assert.Equal(id, valid.Data[0].CoupondbId);
            Assert.Equal(0, activated.Code);
            Assert.Equal(2000, inUse.Data.Single().CurrentAmount);
            Assert.Equal(1, count.Data.RenderCouponActiveCount);
            Assert.Equal(0, count.Data.RenderCouponValidCount);
        }

        [Fact]
        public async Task GivenCouponMovesToTheReceiver()
        {
            AddUser("money_receiver", "13700000015");
            AddUser("money_giver", "13700000014");
            await Login("money_giver");
            var code = (string)service.Stub("stub/redeemcodes", new { coupons = new[] { new { name = "VIP周卡", type = 3, viplevel = 2, vipdays = 7 } } })[0];
            await Redeem(code, 1);
            var mine = (await new GetMyCouponListItem().StartAsync()).Data.Single();

            var given = await Transfer(mine.Id, "13700000015");
            var invalid = await CouponPage(new GetInvalidCouponListItem(), 1);
            await Login("money_receiver");
            var received = (await new GetMyCanUsedVipCouponListItem().StartAsync()).Data.Single();

            Assert.Equal(0, given.Code);
            Assert.Equal(4, invalid.Data.Single().Status);
            Assert.Equal(mine.CouponID, received.CouponID);
            Assert.Equal(1, received.TransferCount);
        }

        [Fact]
        public async Task PayRecordPageKeepsTheChosenTimeRange()
        {
            AddUser("money_records", "13700000018");
            await Login("money_records");
            foreach (var code in (JArray)service.Stub("stub/redeemcodes", new { count = 2, balance = 1000 }))
            {
                await Redeem((string)code, 0);
            }

            var live = await PayPage(TimeSpanBuilder.Build(null, 2019, 1).Single(m => m.IsRealTime), 1);
            var monthHistory = await PayPage(new SelectorItemModel { UrlSub = string.Empty, Content = "本月历史" }, 20);

            Assert.Equal(2, live.RecordsFiltered);
            Assert.Equal(1000, live.Data.Single().Gross);
            Assert.Equal(0, monthHistory.RecordsFiltered);
            Assert.Empty(monthHistory.Data);
        }

        /// <summary>
        /// The WeChat pay job as WxPayQrCodeWnd runs it: the trade's QR code is a picture, and the
        /// status query keeps the window polling until it reads "SUCCESS".
        /// </summary>
        [Fact]
        public async Task WeixinPayShowsAPictureAndPollsUntilTheTradeIsPaid()
        {
            AddUser("money_wx", "13700000019");
            await Login("money_wx");

            var trade = await new WxPayItem { Money = "100" }.StartAsync();
            var before = await new WxQueryStatusItem { TradeNo = trade.Data.TradeNo }.StartAsync();
            service.Stub("stub/weixinpay/paid", new { tradeno = trade.Data.TradeNo });
            var after = await new WxQueryStatusItem { TradeNo = trade.Data.TradeNo }.StartAsync();

            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, System.Convert.FromBase64String(trade.Data.QrCode).Take(4));
            Assert.NotEqual("SUCCESS", before.Data);
            Assert.Equal("SUCCESS", after.Data);
        }
    }
}
