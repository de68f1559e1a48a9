namespace GARLEZO.Renders.WebItems.Servers
{
    /// <summary>
    /// 服务商类型
    /// </summary>
    internal enum ISPCate
    {
        其它 = 0,
        电信 = 1,
        联通 = 2,
        移动 = 3,
        教育网 = 4,
        铁通 = 5,
        广电 = 6,
    }
}
