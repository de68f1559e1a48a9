using GARLEZO.Basic.ViewModels;
using GARLEZO.Renders.Services.Achieves;
using System.Collections.Generic;
using System.Linq;

namespace GARLEZO.Client.Views.Achievements
{
    /// <summary>
    /// One badge of the achievements page: the definition from the achievement list joined with
    /// the user's own record of it.
    /// Status: 1 completed with the reward still to claim, 2 completed and claimed, 3 not yet
    /// completed, 4 not completed and past its end time (3 and 4 show greyed).
    /// </summary>
    public class AchievementVM : VmBase
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string ImageUrl { get; set; }
        /// <summary>
        /// 0 normal, 1 challenge; the page's tabs filter by it.
        /// </summary>
        public int AType { get; set; }
        public long BeginTime { get; set; }
        public long EndTime { get; set; }
        public int Status { get; set; }
        public string RewardText { get; set; }
        /// <summary>
        /// "current/count" of a single counted condition, else empty.
        /// </summary>
        public string ProgressText { get; set; }

        public bool CanClaim => Status == 1;

        public string StatusText
        {
            get
            {
                switch (Status)
                {
                    case 1: return "已达成，可领取奖励";
                    case 2: return "已领取";
                    case 4: return "已过期";
                    default: return string.IsNullOrEmpty(ProgressText) ? "未达成" : "未达成 " + ProgressText;
                }
            }
        }

        /// <summary>
        /// Joins a definition with the user's record (null when the user has none); now is the
        /// current time in the service's seconds.
        /// </summary>
        public static AchievementVM Build(AAchItem item, AchieveInfoItem info, long now)
        {
            int status;
            if (info != null && info.Completed)
            {
                status = info.Reward_Claimed ? 2 : 1;
            }
            else if (item.End_Time != 0 && now > item.End_Time)
            {
                status = 4;
            }
            else
            {
                status = 3;
            }
            var attr = info?.Cond?.Check?.Attr;
            return new AchievementVM
            {
                Id = item.Id,
                Title = item.Name,
                ImageUrl = item.Image,
                AType = item.Type,
                BeginTime = item.Start_Time,
                EndTime = item.End_Time,
                Status = status,
                RewardText = item.rewards == null ? "" : string.Join("、", item.rewards.Select(m => m.Name)),
                ProgressText = attr?.Count != null && attr.Current != null ? attr.Current.Value + "/" + attr.Count.Value : "",
            };
        }

        /// <summary>
        /// The badges to show: every listed achievement that is on the shelf, and any other one the
        /// user has completed. The user's records are keyed by achievement id.
        /// </summary>
        public static List<AchievementVM> BuildList(List<AAchItem> items, Dictionary<string, AchieveInfoItem> infos, long now)
        {
            var list = new List<AchievementVM>();
            if (items == null) return list;
            foreach (var item in items)
            {
                AchieveInfoItem info = null;
                infos?.TryGetValue(item.Id.ToString(), out info);
                if (item.Status != 1 && (info == null || !info.Completed)) continue;
                list.Add(Build(item, info, now));
            }
            return list;
        }
    }
}
