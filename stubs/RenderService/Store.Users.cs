// Users and sessions of the stand-in service (see Program.cs), kept in memory.
using System.Text.Json.Nodes;

namespace RenderService
{
    /// <summary>
    /// A user of the stand-in: the login data, and Info, the fields the service sends as the user
    /// (api/v1/aaa/user/self), which the routes of each area read and change.
    /// </summary>
    public class UserRecord
    {
        public long Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Phone { get; set; }
        public JsonObject Info { get; set; } = new JsonObject();
    }

    public partial class Store
    {
        /// <summary>
        /// Reply code of a call that needs a session and has none.
        /// </summary>
        public const int NotLogin = 10;

        private readonly List<UserRecord> users = new List<UserRecord>();
        private readonly Dictionary<string, long> sessions = new Dictionary<string, long>();
        private long lastUserId = 1000;

        public UserRecord AddUser(string username, string password, string phone)
        {
            lock (sync)
            {
                var user = new UserRecord { Id = ++lastUserId, Username = username, Password = password, Phone = phone };
                user.Info["Id"] = user.Id;
                user.Info["Username"] = username;
                user.Info["Phone"] = phone;
                users.Add(user);
                return user;
            }
        }

        public UserRecord FindUser(string usernameOrPhone)
        {
            lock (sync)
            {
                return users.FirstOrDefault(m => m.Username == usernameOrPhone || (m.Phone != null && m.Phone == usernameOrPhone));
            }
        }

        public UserRecord GetUser(long id)
        {
            lock (sync)
            {
                return users.FirstOrDefault(m => m.Id == id);
            }
        }

        /// <summary>
        /// Opens a session for the user; the token goes to the client as the cookie "Session".
        /// </summary>
        public string NewSession(UserRecord user)
        {
            lock (sync)
            {
                var token = Guid.NewGuid().ToString("N");
                sessions[token] = user.Id;
                return token;
            }
        }

        public void EndSession(HttpRequest req)
        {
            lock (sync)
            {
                if (req.Cookies.TryGetValue("Session", out var token))
                {
                    sessions.Remove(token);
                }
            }
        }

        /// <summary>
        /// The user of the request's "Session" cookie, or null.
        /// </summary>
        public UserRecord SessionUser(HttpRequest req)
        {
            lock (sync)
            {
                return req.Cookies.TryGetValue("Session", out var token) && sessions.TryGetValue(token, out var id) ? users.FirstOrDefault(m => m.Id == id) : null;
            }
        }
    }
}
