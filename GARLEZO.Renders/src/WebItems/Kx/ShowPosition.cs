namespace GARLEZO.Renders.WebItems.Kx
{
    /// <summary>
    /// Places in the UI where promotional content can be shown.
    /// </summary>
    public enum ShowPosition
    {
        /// <summary>
        /// 调用任务列表界面时的主界面底部通知栏
        /// </summary>
        MainWndBottomLine,
        /// <summary>
        /// 客户端第一次使用时，引导界面推广
        /// </summary>
        FirstAdvertWnd,
        /// <summary>
        /// 消费记录界面右侧广告位置
        /// </summary>
        PayInfoRightPart,
        // Names the screens use for the places above.
        AppShow = MainWndBottomLine,
        LoginFirstTimeShow = FirstAdvertWnd,
        充值展示 = PayInfoRightPart
    }
}
