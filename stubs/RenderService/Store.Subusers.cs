// Stand-in for the rendering service (not the real service): sub-accounts, kept in memory. A
// sub-account is a user whose Info names its parent ("ParentId"); its settings live in its Info
// under the names the client reads (UserInfoModel), and funding moves balance between parent and
// sub-account.
using System.Text.Json.Nodes;

namespace RenderService
{
    public partial class Store
    {
        /// <summary>
        /// Values of UserType (UserInfoModel.Type) that the sub-accounts need.
        /// </summary>
        public const int TypeCompanyMain = 2, TypeCompanySub = 3, TypeAgentMain = 4, TypeAgentSub = 5, TypeVoucherUser = 10;

        /// <summary>
        /// Status of a sub-account: 1 frozen, 2 active.
        /// </summary>
        public const int SubuserFrozen = 1, SubuserActive = 2;

        /// <summary>
        /// The permission text that bars a user from downloading packed source files.
        /// </summary>
        public const string DisabledDownloadZip = "DisabledDownloadZip";

        /// <summary>
        /// A sub-account of the parent, active, of the sub type that matches the parent's type.
        /// </summary>
        public UserRecord AddSubuser(UserRecord parent, string username, string password, string phone)
        {
            var sub = AddUser(username, password, phone);
            lock (sync)
            {
                sub.Info["ParentId"] = parent.Id;
                sub.Info["Type"] = LongInfo(parent, "Type") == TypeAgentMain ? TypeAgentSub : TypeCompanySub;
                sub.Info["status"] = SubuserActive;
                sub.Info["balancepicture"] = 0L;
                sub.Info["balancevideo"] = 0L;
                sub.Info["TaskPriority"] = 0;
            }
            return sub;
        }

        public List<UserRecord> SubusersOf(UserRecord parent)
        {
            lock (sync)
            {
                return users.Where(m => AsLong(m.Info["ParentId"]) == parent.Id).ToList();
            }
        }

        /// <summary>
        /// The parent's sub-account of that id, or null.
        /// </summary>
        public UserRecord SubuserOf(UserRecord parent, long id)
        {
            lock (sync)
            {
                return users.FirstOrDefault(m => m.Id == id && AsLong(m.Info["ParentId"]) == parent.Id);
            }
        }

        public void Rename(UserRecord user, string username)
        {
            lock (sync)
            {
                user.Username = username;
                user.Info["Username"] = username;
            }
        }

        public void SetPhone(UserRecord user, string phone)
        {
            lock (sync)
            {
                user.Phone = phone;
                user.Info["Phone"] = phone;
            }
        }

        /// <summary>
        /// A number of the user's Info, 0 when it is not there.
        /// </summary>
        public long LongInfo(UserRecord user, string key)
        {
            lock (sync)
            {
                return AsLong(user.Info[key]) ?? 0;
            }
        }

        /// <summary>
        /// A JSON number as a long, whether it was parsed or put in as an int or a long; else null.
        /// </summary>
        private static long? AsLong(JsonNode node)
        {
            if (node is not JsonValue value)
            {
                return null;
            }
            if (value.TryGetValue<long>(out var l))
            {
                return l;
            }
            if (value.TryGetValue<int>(out var i))
            {
                return i;
            }
            return value.TryGetValue<double>(out var d) ? (long)d : null;
        }

        /// <summary>
        /// The user's permission text (Properties.permission), or null.
        /// </summary>
        public string Permission(UserRecord user)
        {
            lock (sync)
            {
                return (string)user.Info["Properties"]?["permission"];
            }
        }

        public void SetPermission(UserRecord user, string permission)
        {
            lock (sync)
            {
                if (user.Info["Properties"] is not JsonObject properties)
                {
                    user.Info["Properties"] = properties = new JsonObject();
                }
                properties["permission"] = permission;
            }
        }

        /// <summary>
        /// Moves picture and video balance from one user to another, both or nothing: false when
        /// the giver holds less than either amount.
        /// </summary>
        public bool MoveBalance(UserRecord from, UserRecord to, long picture, long video)
        {
            lock (sync)
            {
                long fromPicture = LongInfo(from, "balancepicture"), fromVideo = LongInfo(from, "balancevideo");
                if (fromPicture < picture || fromVideo < video)
                {
                    return false;
                }
                from.Info["balancepicture"] = fromPicture - picture;
                from.Info["balancevideo"] = fromVideo - video;
                to.Info["balancepicture"] = LongInfo(to, "balancepicture") + picture;
                to.Info["balancevideo"] = LongInfo(to, "balancevideo") + video;
                return true;
            }
        }
    }
}
