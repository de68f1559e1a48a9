/*
 * Pages through payment records using the DataTables base, with each row read as PayModel. It also
 * implements IPageListItem, so code that holds only the interface can set the data center and the
 * send data. GetSubuserPayListItem inherits all of this and changes only the endpoint, to
 * subaccount records. PayModel gives explicit JSON names where the server's lowercase keys differ
 * from the property names.
 */
using System.Collections.Generic;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.WebItems.Servers;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 获取账户支付记录
    /// </summary>
    public class GetPayListItem : DataTablesWebApiBasic<PayModel>, IPageListItem
    {
        public GetPayListItem() : base()
        {
            Url = "api/v1/pay/payrecord/datatables";
        }
        /// <summary>
        /// Public wrapper that passes the history flag unchanged to SetHistoryEx.
        /// </summary>
        public void SetHistory(bool his)
        {
            this.SetHistoryEx(his);
        }
        public int Year { get; set; }
        public int Month { get; set; }

        #region IPageListItem 接口实现
        /// <summary>
        /// Explicit interface member: reads and writes the base DataCenter, so the interface view
        /// and the class view share one value.
        /// </summary>
        int? IPageListItem.DataCenter { get => base.DataCenter; set => base.DataCenter = value; }

        /// <summary>
        /// The interface exposes the same DatatablesSenderModel reference that the base holds, so
        /// changes made through either view reach the request.
        /// </summary>
        DatatablesSenderModel IPageListItem.SendData { get => base.SendData; set => base.SendData = value; }
        #endregion
    }

    /// <summary>
    /// 获取子账户支付记录项
    /// </summary>
    public class GetSubuserPayListItem : GetPayListItem
    {
        /// <summary>
        /// The base constructor runs first, so this assignment replaces the parent's payment record
        /// Url. Nothing else differs.
        /// </summary>
        public GetSubuserPayListItem() : base() {
            Url = "api/v1/pay/payrecord/datatables/subaccount";
        }
    }

    /// <summary>
    /// One payment record row. Properties without JsonProperty, such as Owner, Note and Action,
    /// bind through Newtonsoft's case-insensitive name matching when read.
    /// </summary>
    public class PayModel
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public long Id { get; set; }
        [Newtonsoft.Json.JsonProperty("payid")]
        public string PayId { get; set; }
        [Newtonsoft.Json.JsonProperty("time")]
        public long Time { get; set; }
        [Newtonsoft.Json.JsonProperty("gross")]
        public long Gross { get; set; }

        /// <summary>
        /// OGross is read from the originalgross key. Gross and NetGross come from their own keys,
        /// and no relation among the three is computed here.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("originalgross")]
        public long OGross { get; set; }

        [Newtonsoft.Json.JsonProperty("netgross")]
        public long NetGross { get; set; }
        [Newtonsoft.Json.JsonProperty("method")]
        public int Method { get; set; }

        [Newtonsoft.Json.JsonProperty("rendertaskname")]
        public string RenderTaskName { get; set; }

        [Newtonsoft.Json.JsonProperty("camera")]
        public string Camera { get; set; }


        [Newtonsoft.Json.JsonProperty("renderframeindex")]
        public string RenderFrameIndex { get; set; }
        /// <summary>
        /// 被插入代金券/订单所属用户id
        /// </summary>
        public long Owner { get; set; }
        /// <summary>
        /// 被插入代金券/订单所属用户名称
        /// 允许为空
        /// </summary>
        public string Ownername { get; set; }
        /// <summary>
        /// 记录说明
        /// </summary>
        public string Note { get; set; }
        /// <summary>
        /// 记录的动作 0在支付完成后插入 1在订单开始渲染时插入 2在渲染完成给订单开票时插入 
        /// 具体含义取决于：d_method的值。
        /// </summary>
        public int Action { get; set; }

        /// <summary>
        /// 代金券抵消金额
        /// 区间为0～Gross
        /// </summary>
        public long coupongross { get; set; }

        /// <summary>
        /// 充值赠送活动名
        /// </summary>
        public string chargegiftname { get; set; }
        /// <summary>
        /// 标签集合
        /// </summary>
        public List<string> Labels { get; set; }

        /// <summary>
        /// 96速渲耗时, shown in the recharge and consumption lists.
        /// </summary>
        public double task96timecost { get; set; }
    }
}
