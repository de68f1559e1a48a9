// Stand-in, not the real thing: the AI extend task list ("AI扩图管理") is not in this tree. Only
// the flag the task list sets after an AI extend job was submitted is kept, so the list can reload
// when it is shown next.
namespace GARLEZO.Pictures.Views.UCs
{
    public static class AITaskListUC
    {
        /// <summary>
        /// Set when a new AI extend job was submitted: the list reloads the next time it is shown.
        /// </summary>
        public static bool NextShowToRefresh { get; set; }
    }
}
