using System;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// An item of the notification panel: it shows NotifyContent and raises ItemRemove when it
    /// wants to leave the panel.
    /// </summary>
    public interface INotifyItemUC
    {
        object NotifyContent { get; set; }

        event EventHandler ItemRemove;
    }
}
