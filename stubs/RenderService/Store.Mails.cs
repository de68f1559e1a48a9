// Stand-in for the rendering service (not the real service): the support mails of the users, kept
// in memory. A mail is a conversation that support opens with a user (a /stub/ route plays
// support); the user reads it, replies into it and deletes it; support may close it.
namespace RenderService
{
    /// <summary>
    /// A support mail: Status 0 waits for a reply, 1 is closed; UserStatus 0 holds messages the
    /// user has not read yet, 1 is read.
    /// </summary>
    public class MailRecord
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public int AppType { get; set; }
        public string Title { get; set; }
        public long CreateTime { get; set; }
        public long LastUpdateTime { get; set; }
        public int Status { get; set; }
        public int UserStatus { get; set; }
        public List<MailMsgRecord> Msgs { get; } = new List<MailMsgRecord>();
    }

    /// <summary>
    /// A message of a mail: Type is the content type the client sent, Direction who wrote it.
    /// </summary>
    public class MailMsgRecord
    {
        public long Id { get; set; }
        public int Type { get; set; }
        public string Content { get; set; }
        public long CreateTime { get; set; }
        public int Direction { get; set; }
    }

    public partial class Store
    {
        /// <summary>
        /// Direction of a message the user (the customer) wrote.
        /// </summary>
        public const int MailFromCustomer = 0;

        /// <summary>
        /// Direction of a message support wrote.
        /// </summary>
        public const int MailFromSupport = 1;

        public const int MailOpen = 0;
        public const int MailClosed = 1;

        private readonly List<MailRecord> mails = new List<MailRecord>();
        private long lastMailId = 0;
        private long lastMailMsgId = 0;

        /// <summary>
        /// Support opens a mail to the user with its first message.
        /// </summary>
        public MailRecord AddMail(UserRecord user, int appType, string title, int type, string content)
        {
            lock (sync)
            {
                var now = DateTimeOffset.Now.ToUnixTimeSeconds();
                var mail = new MailRecord { Id = ++lastMailId, UserId = user.Id, AppType = appType, Title = title, CreateTime = now, LastUpdateTime = now, Status = MailOpen, UserStatus = 0 };
                mails.Add(mail);
                AddMailMsg(mail, MailFromSupport, type, content);
                return mail;
            }
        }

        /// <summary>
        /// A new message in an open mail: null when the mail is closed. A message of support makes
        /// the mail unread.
        /// </summary>
        public MailMsgRecord AddMailMsg(MailRecord mail, int direction, int type, string content)
        {
            lock (sync)
            {
                if (mail.Status == MailClosed)
                {
                    return null;
                }
                var msg = new MailMsgRecord { Id = ++lastMailMsgId, Type = type, Content = content, CreateTime = DateTimeOffset.Now.ToUnixTimeSeconds(), Direction = direction };
                mail.Msgs.Add(msg);
                mail.LastUpdateTime = msg.CreateTime;
                if (direction == MailFromSupport)
                {
                    mail.UserStatus = 0;
                }
                return msg;
            }
        }

        /// <summary>
        /// The mail of that id, and of that user when one is given; null when there is none.
        /// </summary>
        public MailRecord GetMail(long id, UserRecord user)
        {
            lock (sync)
            {
                return mails.FirstOrDefault(m => m.Id == id && (user == null || m.UserId == user.Id));
            }
        }

        /// <summary>
        /// The user's mails, the latest changed first.
        /// </summary>
        public List<MailRecord> MailsOf(UserRecord user)
        {
            lock (sync)
            {
                return mails.Where(m => m.UserId == user.Id).OrderByDescending(m => m.LastUpdateTime).ThenByDescending(m => m.Id).ToList();
            }
        }

        /// <summary>
        /// The messages of a mail, the newest first; the user has now read the mail.
        /// </summary>
        public List<MailMsgRecord> ReadMail(MailRecord mail)
        {
            lock (sync)
            {
                mail.UserStatus = 1;
                return mail.Msgs.OrderByDescending(m => m.CreateTime).ThenByDescending(m => m.Id).ToList();
            }
        }

        public void CloseMail(MailRecord mail)
        {
            lock (sync)
            {
                mail.Status = MailClosed;
            }
        }

        /// <summary>
        /// Deletes those of the mails that are the user's; returns how many went.
        /// </summary>
        public int DeleteMails(UserRecord user, IEnumerable<long> ids)
        {
            lock (sync)
            {
                var set = new HashSet<long>(ids);
                return mails.RemoveAll(m => m.UserId == user.Id && set.Contains(m.Id));
            }
        }
    }
}
