namespace GARLEZO.Renders.WebItems.Subusers
{
    /// <summary>
    /// 编辑子账户实体类
    /// </summary>
    public class ModifySubuserModel : AddSubuserModel
    {
        /// <summary>
        /// 状态：0为普通；1为冻结，2为激活；-1为删除
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 子账户ID
        /// </summary>
        public long SubAccountID { get; set; }

    }
}
