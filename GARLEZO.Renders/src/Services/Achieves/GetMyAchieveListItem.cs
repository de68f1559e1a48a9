using GARLEZO.Basic.Services.WebApis;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GARLEZO.Renders.Services.Achieves
{
    /// <summary>
    /// 用户自己的成就数据
    /// </summary>
    public class GetMyAchieveListItem : ApiBasicItemResultData<AchieveAllInfoModel>
    {
        /// <summary>
        /// Fetches the current user's progress, keyed by achievement.
        /// </summary>
        public GetMyAchieveListItem()
        {
            Url = "api/v1/aaa/achievement/get";
        }
    }

    /// <summary>
    /// 成就信息
    /// </summary>
    public class AchieveAllInfoModel
    {
        /// <summary>
        /// 成就信息列表 key
        /// </summary>
        [JsonProperty("achievement_info")]
        public Dictionary<string,AchieveInfoItem> achievement_info { get; set; }
    }

    /// <summary>
    /// 成就信息
    /// </summary>
    public class AchieveInfoItem
    {

        /// <summary>
        /// 成就条件状态
        /// </summary>
        public AchieveCondModel Cond { get; set; }

        /// <summary>
        /// 下一个成就
        /// </summary>
        public AchieveInfoItem Next { get; set; }

        /// <summary>
        /// 达成开始时间
        /// </summary>
        public long Start_Time { get; set; }

        /// <summary>
        /// 达成完成时间
        /// </summary>
        public long Completed_Time { get; set; }

        /// <summary>
        /// 是否已领奖
        /// </summary>
        public bool Reward_Claimed { get; set; }

        /// <summary>
        /// 是否已完成
        /// </summary>
        public bool Completed { get; set; }
        /// <summary>
        /// 最近一次领取时间
        /// </summary>
        public long Claim_Time { get; set; }

        /// <summary>
        /// Not documented. It is passed through from the server as received.
        /// </summary>
        public string Error_Info { get; set; }

    }
    /// <summary>
    /// 成就条件
    /// </summary>
    public class AchieveCondModel
    {
        /// <summary>
        /// Cond类型
        /// 1 - && / 2 自满足判定 / 3 || / 4 自满足判定
        /// </summary>
        public int Cate { get; set; }
        /// <summary>
        /// 子条件
        /// cate为1或3类型时必有
        /// </summary>
        public List<AchieveCondModel> Children { get; set; }
        /// <summary>
        /// 校验信息
        /// cate为2或4时必有，引用key名
        /// </summary>
        public AchieveCheckModel Check { get; set; }
    }


    /// <summary>
    /// Per-user state of a leaf condition. Attr.Current compared with Attr.Count shows progress,
    /// and Completed says whether it is met.
    /// </summary>
    public class AchieveCheckModel
    {
        /// <summary>
        /// 检查类型标记（已完成或非已完成）
        /// 1 - 已完成  2 - 未完成
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 校验的属性列表
        /// key - 属性key  value - 属性值为数字
        /// </summary>
        public AttributeCheckModel Attr { get; set; }

        public Boolean Completed { get; set; }
    }

    /// <summary>
    /// 校验的属性
    /// </summary>
    public class AttributeCheckModel
    {
        /// <summary>
        /// 成就阈值
        /// 需要达成的数量，累计信息，如累计渲染10次
        /// </summary>
        public AttributeModel Count { get; set; }
        /// <summary>
        /// 当前完成度
        /// </summary>
        public AttributeModel Current { get; set; }
    }

    /// <summary>
    /// 属性
    /// </summary>
    public class AttributeModel
    {
        /// <summary>
        /// Holds a single numeric attribute value, such as a threshold or current progress.
        /// </summary>
        public int Value { get; set; }
    }
}
