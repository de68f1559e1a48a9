using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Views.Achievements;
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Renders.Services.Achieves;
using GARLEZO.Renders.WebItems.Profiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace GARLEZO.Tests
{
    /// <summary>
    /// The achievements page's job (AchieveUC): the badges from the list and the user's state, and
    /// claiming the reward of a completed one.
    /// </summary>
    [Collection("StandIn")]
    public class AchievementTests : IClassFixture<StandInService>
    {
        private readonly StandInService service;

        public AchievementTests(StandInService service)
        {
            this.service = service;
        }

        /// <summary>
        /// The badges as AchieveUC.Refresh builds them.
        /// </summary>
        private static async Task<AchievementVM> Badge(long id)
        {
            var list = await new GetAchieveListItem().StartAsync();
            var mine = await new GetMyAchieveListItem().StartAsync();
            return AchievementVM.BuildList(list.Data, mine.Data.achievement_info, DateTime.Now.GetServerTime()).Single(m => m.Id == id);
        }

        /// <summary>
        /// A claim as AchieveUC.ClaimBtn_Click sends it.
        /// </summary>
        private static Task<ApiResultBasic> Claim(long id)
        {
            var item = new GetCompletedRewardItem { SendData = new IdModel { Id = id } };
            item.Errored += (s, e) => { };
            return item.StartAsync();
        }

        [Fact]
        public async Task CompletedAchievementIsClaimedOnceForItsCoupon()
        {
            var owner = await service.SignIn("achiever");
            var coupon = (long)service.Stub("stub/coupons", new[] { new { name = "体验卡", type = 2, amount = 1000, status = 1 } })[0]["id"];
            var id = (long)service.Stub("stub/achievements", new[]
            {
                new
                {
                    name = "累计渲染2次", type = 0, status = 1,
                    rewards = new[] { new { name = "体验卡", type = 1, coupon_id = coupon, num = 1 } },
                    conds = new { cond = new { cate = 2, check = new { type = 1, name = "render", attr = new { count = new { value = 2 } } } } },
                },
            })[0]["id"];
            service.Stub("stub/tasks", new { owner, tasks = new[] { new { name = "a", status = 2 }, new { name = "b", status = 1 } } });

            var badge = await Badge(id);
            Assert.Equal("未达成 1/2", badge.StatusText);
            Assert.Equal(3, (await Claim(id)).Code);

            service.Stub("stub/tasks", new { owner, tasks = new[] { new { name = "c", status = 2 } } });
            Assert.True((await Badge(id)).CanClaim);
            Assert.Equal(0, (await Claim(id)).Code);
            Assert.Equal(2, (await Badge(id)).Status);
            Assert.Equal(4, (await Claim(id)).Code);
            var mine = await new GetMyCouponListItem().StartAsync();
            Assert.Single(mine.Data, m => m.CoupondbId == coupon);
        }
    }
}
