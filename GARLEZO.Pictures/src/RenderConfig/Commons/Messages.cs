/*
 * Lists which set of buttons a message prompt shows and which choice the user picked.
 */
namespace GARLEZO.RenderConfig.Commons
{
    public enum MessageShowCategory
    {
        /// <summary>
        /// "继续","取消"
        /// </summary>
        ContinueAndCancel,
        /// <summary>
        /// "AutoChange","PeopleChange","CancelChange"
        /// </summary>
        AutoChangeAndPeopleChangeAndContinue,
        /// <summary>
        ///  跳转修改
        /// </summary>
        GotoChange,

        OnlyOK
    }

    /// <summary>
    /// Holds the choice a prompt reports back. It has no member for OK.
    /// </summary>
    public enum MessageResult
    {
        AutoChange,
        MeChange,
        Continue,
        Cancel,

    }

}
