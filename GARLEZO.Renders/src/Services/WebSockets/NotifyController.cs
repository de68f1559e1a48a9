using GARLEZO.Basic.Services.WebSockets;
using System;

namespace GARLEZO.Renders.Services.WebSockets
{
    /// <summary>
    /// Server pushes of the render clients: the night discount settings and the changes of the
    /// user's tasks. Routed as "notify", like the client views' NotifyController, whose actions
    /// have other names.
    /// </summary>
    public class NotifyController : ControllerBasic
    {
        /// <summary>
        /// Night discount settings last pushed by the server or fetched by GetNightModeItem; null
        /// until one arrives.
        /// </summary>
        public static NightModeModel NightMode { get; set; }

        /// <summary>
        /// Whether the night discount is given by data center, as last pushed by the server.
        /// </summary>
        public static bool NightModeDataCenter { get; set; }

        /// <summary>
        /// Raised on the socket's thread after either push, with the current settings (may be null).
        /// </summary>
        public static event EventHandler<NightModeModel> NightModeChanged;

        [Action("nightmode.change")]
        public object NightModeChange(NightModeModel model)
        {
            NightMode = model;
            NightModeChanged?.Invoke(this, NightMode);
            return Success();
        }

        [Action("nightmode.datacenter")]
        public object NightModeDataCenterChange(bool enabled)
        {
            NightModeDataCenter = enabled;
            NightModeChanged?.Invoke(this, NightMode);
            return Success();
        }

        /// <summary>
        /// Changes of a task (ID) pushed by the server; raised on the socket's thread, so the
        /// screens hand them to their dispatcher.
        /// </summary>
        public static event EventHandler<NotifyTaskStatusModel> TaskStatusChanged;
        public static event EventHandler<TaskRenderingInfoModel> TaskInfoChanged;
        public static event EventHandler<TaskLightJobInfoModel> TaskLightJobChanged;
        public static event EventHandler<UserForceStopModel> TaskStopped;
        public static event EventHandler<TaskSwitchModel> TaskSwitchModelChanged;

        [Action("task.status")]
        public object TaskStatusChange(NotifyTaskStatusModel model)
        {
            TaskStatusChanged?.Invoke(this, model);
            return Success();
        }

        [Action("task.info")]
        public object TaskInfoChange(TaskRenderingInfoModel model)
        {
            TaskInfoChanged?.Invoke(this, model);
            return Success();
        }

        [Action("task.lightjob")]
        public object TaskLightJobChange(TaskLightJobInfoModel model)
        {
            TaskLightJobChanged?.Invoke(this, model);
            return Success();
        }

        [Action("task.stop")]
        public object TaskStop(UserForceStopModel model)
        {
            TaskStopped?.Invoke(this, model);
            return Success();
        }

        [Action("task.switch")]
        public object TaskSwitchModelChange(TaskSwitchModel model)
        {
            TaskSwitchModelChanged?.Invoke(this, model);
            return Success();
        }
    }
}
