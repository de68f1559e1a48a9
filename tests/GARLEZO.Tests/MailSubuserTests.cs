using GARLEZO.Basic.Services.Extends;
using GARLEZO.Renders.WebItems.Kx;
using GARLEZO.Renders.WebItems.Mails;
using GARLEZO.Renders.WebItems.Profiles;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using AgentMoneyAddItem = GARLEZO.Renders.WebItems.Subusers.AgentMoneyAddItem;
using AgentMoneySubItem = GARLEZO.Renders.WebItems.Subusers.AgentMoneySubItem;
using MoneyHandleModel = GARLEZO.Renders.WebItems.Subusers.MoneyHandleModel;

namespace GARLEZO.Tests
{
    [Collection("StandIn")]
    public class MailSubuserTests : IClassFixture<StandInService>
    {
        private const string Password = "abc12345";

        private readonly StandInService service;

        public MailSubuserTests(StandInService service)
        {
            this.service = service;
        }

        /// <summary>
        /// Adds a sub-account as AddSubuserWnd does: captcha, SMS code to its phone, then the form.
        /// </summary>
        private async Task<long> AddSubuser(string name, string phone)
        {
            var captcha = await new GetSmsCaptchaItem().StartAsync();
            var answer = (string)service.Stub("stub/captcha", new { captchaid = captcha.Data.CaptchaID });
            var sms = await new AddSubuserSmsCodeItem { SendData = new AddSubuserSmsCodeModel { SubAccountPhone = phone, captchaid = captcha.Data.CaptchaID, captchavalue = answer } }.StartAsync();
            var code = (string)service.Stub("stub/sms", new { phone });
            var added = await new AddSubuserItem { SendData = new AddSubuserModel { Name = name, Phone = phone, Password = Password, PictureQuota = 1234, VideoQuota = 0, SMSCode = code, UseCoupon = true } }.StartAsync();

            Assert.Equal(0, sms.Code);
            Assert.Equal(0, added.Code);
            return (await new GetSubuserListItem().StartAsync()).Data.Single(m => m.Name == name).UserId;
        }

        [Fact]
        public async Task MailsAreCountedListedReadAnsweredAndDeleted()
        {
            await service.SignIn("mail_user");
            var first = (long)service.Stub("stub/mail", new { username = "mail_user", title = "发票", content = "请提供发票抬头" });
            var second = (long)service.Stub("stub/mail", new { username = "mail_user", title = "渲染失败", content = "已为您重新渲染" });

            var count = await new GetInitMailInfosItem().StartAsync();
            var page = await new GetMailListItem { Page = "0", Count = "1" }.StartAsync();
            var read = await new GetMailMsgListItem { MailId = first.ToString() }.StartAsync();
            var sent = await new SendMsgToMailItem { SendData = new ReplayMailModel { MailId = first, ContentType = 1, Content = "某某有限公司" } }.StartAsync();
            var thread = await new GetMailMsgListItem { MailId = first.ToString() }.StartAsync();
            var countAfterRead = await new GetInitMailInfosItem().StartAsync();
            var deleted = await new DelMailItem { SendData = new DelMailModel { MailId = new List<long> { second } } }.StartAsync();
            var left = await new GetMailListItem { Page = "0", Count = "20" }.StartAsync();

            Assert.Equal(2, count.Data.TotalCount);
            Assert.Equal(new[] { second, first }, count.Data.List.Select(m => m.Id));
            Assert.Equal(2, page.Data.TotalCount);
            Assert.Equal(2, page.Data.TotalPage);
            Assert.Equal("渲染失败", Assert.Single(page.Data.List).Title);
            Assert.Equal("请提供发票抬头", Assert.Single(read.Data.List).Content);
            Assert.Equal(0, sent.Code);
            // Newest first: MailMsgWnd walks the list from its end.
            Assert.Equal(new[] { "某某有限公司", "请提供发票抬头" }, thread.Data.List.Select(m => m.Content));
            // A mail once read no longer pops up, but still counts while it waits for a reply.
            Assert.Equal(2, countAfterRead.Data.TotalCount);
            Assert.Equal(second, Assert.Single(countAfterRead.Data.List).Id);
            Assert.Equal(0, deleted.Code);
            Assert.Equal(first, Assert.Single(left.Data.List).Id);
        }

        [Fact]
        public async Task SubAccountIsAddedEditedFrozenAndItsRightsSet()
        {
            await service.SignIn("company_main", new { Type = (int)UserType.CompanyMain });
            var id = await AddSubuser("designer_01", "13800000011");
            var added = Assert.Single((await new GetSubuserListItem().StartAsync()).Data);

            var edited = await new EditSubuserItem { SendData = new ModifySubuserModel { SubAccountID = id, Name = "designer_02", Phone = "13800000011", Password = "xyz12345", PictureQuota = 5000, VideoQuota = 100, UseCoupon = true, DownloadSourceFile = true } }.StartAsync();
            // SubuserListUC.HandStatus_Click: status only.
            var frozen = await new EditSubuserItem { SendData = new ModifySubuserModel { SubAccountID = id, Status = 1 } }.StartAsync();
            var priority = await new SetSubuserPriorityItem { SendData = new List<SetSubuserPriorityModel> { new SetSubuserPriorityModel { ID = id, TaskPriority = 60 } } }.StartAsync();
            // SubuserChangePWnd: 0 leaves a right, 1 allows it, 2 denies it.
            var batch = await new UpdateSubuserInfosItem { SendData = new UpdateSubuserInfosModel { Ids = new List<long> { id }, UseCoupon = 2, UseFree = 1 } }.StartAsync();
            var permission = await new ChangeSubuserPermisionItem { SendData = new ChangeSubuserPermisionModel { SubAccountId = id, Permission = "DisabledDownloadZip" } }.StartAsync();
            var sub = Assert.Single((await new GetSubuserListItem().StartAsync()).Data);
            var subLogin = await new LoginItem { SendData = new LoginModel { Username = "designer_02", Password = "xyz12345" } }.StartAsync();

            Assert.Equal(1234, added.PictureQuota);
            Assert.True(added.UseCoupon);
            Assert.False(added.CanDownloadZip);
            Assert.Equal(new[] { 0, 0, 0, 0, 0 }, new[] { edited.Code, frozen.Code, priority.Code, batch.Code, permission.Code });
            Assert.Equal("designer_02", sub.Name);
            Assert.Equal(5000, sub.PictureQuota);
            Assert.Equal(100, sub.VideoQuota);
            Assert.Equal(1, sub.Status);
            Assert.Equal(60, sub.TaskPriority);
            Assert.False(sub.UseCoupon);
            Assert.True(sub.UseFree);
            Assert.False(sub.CanDownloadZip);
            Assert.Equal(0, subLogin.Code);
        }

        [Fact]
        public async Task FundingMovesBalanceToTheSubAccountAndWithdrawingBack()
        {
            await service.SignIn("agent_main", new { Type = (int)UserType.AgentMain, balancepicture = 10000, balancevideo = 500 });
            var id = await AddSubuser("agent_sub01", "13800000021");

            var funded = await new AgentMoneyAddItem { SendData = new MoneyHandleModel { SubAccountID = id, BalancePicture = 3000, BalanceVideo = 200, Note = "月度" } }.StartAsync();
            var withdrawn = await new AgentMoneySubItem { SendData = new MoneyHandleModel { SubAccountID = id, BalancePicture = 1000, BalanceVideo = 0 } }.StartAsync();
            var sub = Assert.Single((await new GetSubuserListItem().StartAsync()).Data);
            var parent = (await new GetUserInfoItem().StartAsync()).Data;

            Assert.Equal(0, funded.Code);
            Assert.Equal(0, withdrawn.Code);
            Assert.Equal(2000, sub.BalancePicture);
            Assert.Equal(200, sub.BalanceVideo);
            Assert.Equal(8000, parent.balancepicture);
            Assert.Equal(300, parent.balancevideo);
        }
    }
}
