using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Commons;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GARLEZO.Renders.Services.Achieves
{
    /// <summary>
    /// 查询成就列表
    /// </summary>
    public class GetAchieveListItem : ApiBasicItemResultData<List<AAchItem>>
    {
        public GetAchieveListItem()
        {
            Url = "api/v1/aaa/achievement/list";
        }
    }

    /// <summary>
    /// Achievement definition as returned by the list request. Start_Time and End_Time mark the
    /// window in which it can be reached or granted.
    /// </summary>
    public class AAchItem : IdModel
    {
        /// <summary>
        /// 成就名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 成就图片 URL
        /// </summary>
        public string Image { get; set; }
        /// <summary>
        /// 成就类型
        /// 0 - 普通，1 - 挑战
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 成就描述 URL
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 是否允许之前完成这个成就的人
        /// 重置后再次完成
        /// </summary>
        public bool Auth_Reset { get; set; }
        /// <summary>
        /// 成就状态
        /// 0 - 下架，1 - 上架
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 是否仅后台发放
        /// 如自有用户
        /// </summary>
        public bool Grant_Only { get; set; }
        /// <summary>
        /// 开始可达成时间
        /// </summary>
        public long Start_Time { get; set; }
        /// <summary>
        /// 达成 / 发放截止时间
        /// </summary>
        public long End_Time { get; set; }
        /// <summary>
        /// 关联成就的系列 key
        /// 会传递给前端进行展示
        /// </summary>
        public string Related { get; set; }
        /// <summary>
        /// 奖励内容
        /// 数组形式支持多项奖励
        /// </summary>
        public List<AReward> rewards { get; set; }
        /// <summary>
        /// 成就达成限制条件
        /// </summary>
        public AAchCond Conds { get; set; }
        /// <summary>
        /// 关联成就显示的图片标题
        /// </summary>
        public string Image_Title { get; set; }
        /// <summary>
        /// 奖励领取类型
        /// 0：有效期内一次奖励；1：按时间周期发放
        /// </summary>
        public int reward_claim_type { get; set; }
        /// <summary>
        /// 有效期内一次奖励，单位秒
        /// </summary>
        public long reward_claim_split_time { get; set; }
        /// <summary>
        /// Not documented. These values are passed through from the server as received.
        /// </summary>
        public int display_type { get; set; }
        public long display_type_split_time { get; set; }
    }

    /// <summary>
    /// 成就发放的条件信息
    /// </summary>
    public class AAchCond
    {
        /// <summary>
        /// Conditions form a chain through Next, and each link holds one condition tree.
        /// </summary>
        public AAchCondItem Cond { get; set; }
        public AAchCond Next { get; set; }
    }

    /// <summary>
    /// 成就发放的条件信息
    /// </summary>
    public class AAchCondItem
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
        public List<AAchCondItem> Children { get; set; }
        /// <summary>
        /// 校验信息
        /// cate为2或4时必有，引用key名
        /// </summary>
        public AAchCheck Check { get; set; }
    }

    /// <summary>
    /// Check for a leaf condition (Cate 2 or 4). Name is the key that is checked, and Attr holds
    /// the numeric thresholds.
    /// </summary>
    public class AAchCheck
    {
        /// <summary>
        /// 检查类型标记（已完成或非已完成）
        /// 1 - 已完成  2 - 未完成
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 检查key
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 校验的属性列表
        /// key - 属性key  value - 属性值为数字
        /// </summary>
        public AttCheckMap Attr { get; set; }
    }

    /// <summary>
    /// 校验的属性列表
    /// </summary>
    public class AttCheckMap
    {
        /// <summary>
        /// 需要达成的数量，如累计渲染10次
        /// </summary>
        public AttCheck Count { get; set; }
        /// <summary>
        /// 附属数据
        /// </summary>
        public AttCheck Type { get; set; }
    }

    /// <summary>
    /// Holds a single numeric attribute value.
    /// </summary>
    public class AttCheck
    {
        public int Value { get; set; }
    }

    /// <summary>
    /// 奖励内容
    /// </summary>
    public class AReward
    {
        /// <summary>
        /// 奖励展示名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 奖励类型 1 - 体验卡
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 奖励ID
        /// </summary>
        public long Coupon_Id { get; set; }
        /// <summary>
        /// 奖励个数/周期时间长度
        /// </summary>
        public int Num { get; set; }
        /// <summary>
        /// 是否自动激活 
        /// </summary>
        public bool Aut_Active { get; set; }
    }
}
