// Stand-in for the rendering service (not the real service): the support mails of the signed-in
// user (count, list, messages, reply, delete), answered from the mails it holds, and the test
// routes through which support opens a mail, writes into it and closes it.
using System.Text.Json.Serialization;

namespace RenderService
{
    public static class MailRoutes
    {
        /// <summary>
        /// Page size of the lists when the client names none.
        /// </summary>
        public const int DefaultPageCount = 20;

        public class SendBody
        {
            [JsonPropertyName("mail_id")]
            public long MailId { get; set; }

            [JsonPropertyName("content_type")]
            public int ContentType { get; set; }

            public string Content { get; set; }
        }

        public class DelBody
        {
            [JsonPropertyName("mail_id")]
            public List<long> MailId { get; set; }
        }

        public class StubMailBody
        {
            public string Username { get; set; }
            public string Title { get; set; }
            public int AppType { get; set; }
            public int Type { get; set; }
            public string Content { get; set; }
        }

        public class StubMsgBody
        {
            [JsonPropertyName("mail_id")]
            public long MailId { get; set; }

            public int Type { get; set; }
            public string Content { get; set; }
        }

        public static void MapMailRoutes(this WebApplication app, Store store)
        {
            // The user's open mails (the title bar's badge) and, among them, those with unread
            // messages (the windows that pop up).
            app.MapGet("/api/v1/aaa/mail/count", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return Reply.Error(Store.NotLogin, "未登录");
                }
                var open = store.MailsOf(user).Where(m => m.Status == Store.MailOpen).ToList();
                return Reply.Ok(new { total_count = open.Count, List = open.Where(m => m.UserStatus == 0).Select(MailItem).ToList() });
            });

            // A page of the user's mails: page (from 0), count.
            app.MapGet("/api/v1/aaa/mail/list", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return Reply.Error(Store.NotLogin, "未登录");
                }
                return Reply.Ok(Page(store.MailsOf(user).Select(MailItem).ToList(), req));
            });

            // A page of the messages of one of the user's mails, the newest first: id, page, count.
            app.MapGet("/api/v1/aaa/mail/msg", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return Reply.Error(Store.NotLogin, "未登录");
                }
                if (!long.TryParse(req.Query["id"], out var id))
                {
                    return Reply.Error(1, "缺少参数 id");
                }
                var mail = store.GetMail(id, user);
                if (mail == null)
                {
                    return Reply.Error(2, "邮件不存在");
                }
                return Reply.Ok(Page(store.ReadMail(mail).Select(m => (object)new { m.Id, m.Type, m.Content, create_time = m.CreateTime, m.Direction }).ToList(), req));
            });

            // The user's reply into one of the user's open mails; answers the new message's id.
            app.MapPost("/api/v1/aaa/mail/send", (SendBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return Reply.Error(Store.NotLogin, "未登录");
                }
                if (string.IsNullOrEmpty(body.Content))
                {
                    return Reply.Error(1, "缺少参数 content");
                }
                var mail = store.GetMail(body.MailId, user);
                if (mail == null)
                {
                    return Reply.Error(2, "邮件不存在");
                }
                var msg = store.AddMailMsg(mail, Store.MailFromCustomer, body.ContentType, body.Content);
                return msg == null ? Reply.Error(3, "会话已关闭") : Reply.Ok(msg.Id);
            });

            // Deletes the user's mails among the ids; answers how many went.
            app.MapPost("/api/v1/aaa/mail/del", (DelBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return Reply.Error(Store.NotLogin, "未登录");
                }
                if (body.MailId == null || body.MailId.Count == 0)
                {
                    return Reply.Error(1, "缺少参数 mail_id");
                }
                return Reply.Ok(store.DeleteMails(user, body.MailId));
            });

            // Test route: support opens a mail to a user, {username, title, apptype, type, content};
            // answers the mail's id.
            app.MapPost("/stub/mail", (StubMailBody body) =>
            {
                var user = string.IsNullOrEmpty(body.Username) ? null : store.FindUser(body.Username);
                if (user == null)
                {
                    return Reply.Error(2, "no such user");
                }
                return Reply.Ok(store.AddMail(user, body.AppType, body.Title, body.Type, body.Content).Id);
            });

            // Test route: support writes into a mail, {mail_id, type, content}.
            app.MapPost("/stub/mail/msg", (StubMsgBody body) =>
            {
                var mail = store.GetMail(body.MailId, null);
                if (mail == null)
                {
                    return Reply.Error(2, "no such mail");
                }
                var msg = store.AddMailMsg(mail, Store.MailFromSupport, body.Type, body.Content);
                return msg == null ? Reply.Error(3, "mail closed") : Reply.Ok(msg.Id);
            });

            // Test route: support closes a mail, {mail_id}.
            app.MapPost("/stub/mail/close", (StubMsgBody body) =>
            {
                var mail = store.GetMail(body.MailId, null);
                if (mail == null)
                {
                    return Reply.Error(2, "no such mail");
                }
                store.CloseMail(mail);
                return Reply.Ok(null);
            });
        }

        private static object MailItem(MailRecord m)
        {
            return new { m.Id, m.AppType, m.Title, create_time = m.CreateTime, last_update_time = m.LastUpdateTime, m.Status, user_status = m.UserStatus };
        }

        /// <summary>
        /// The page "page" (from 0) of "count" rows, in the mails' page envelope.
        /// </summary>
        private static object Page(List<object> rows, HttpRequest req)
        {
            int page = int.TryParse(req.Query["page"], out var p) && p > 0 ? p : 0;
            int count = int.TryParse(req.Query["count"], out var c) && c > 0 ? c : DefaultPageCount;
            return new
            {
                total_page = (rows.Count + count - 1) / count,
                total_count = rows.Count,
                Page = page,
                Count = count,
                List = rows.Skip(page * count).Take(count).ToList(),
            };
        }
    }
}
