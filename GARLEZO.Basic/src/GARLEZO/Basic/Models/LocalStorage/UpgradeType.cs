namespace GARLEZO.Basic.Models.LocalStorage
{
    /// <summary>
    /// Whether an upgrade targets the main program or a plugin.
    /// </summary>
    public enum UpgradeType
    {
        MainApp,
        Plugin,
        /// <summary>
        /// The same as Plugin.
        /// </summary>
        Right = Plugin
    }
}
