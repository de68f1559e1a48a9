/*
 * Pairs an event name with a typed argument; two subclasses fix that argument to a cache tree or
 * to a text model.
 */
using GARLEZO.Render.Shared.Models;

namespace GARLEZO.RenderConfig.Commons
{
    public class EventBaseModel<T>
    {
        public string EventName { get; set; }

        public T Arg { get; set; }
    }

    /// <summary>
    /// 发送消息实体类
    /// </summary>
    public class EventMsgModel : EventBaseModel<ICacheTree>
    {
    }

    /// <summary>
    /// 文本渲染实体类
    /// </summary>
    public class EventTextModel : EventBaseModel<Text2Model>
    {
    }
}
