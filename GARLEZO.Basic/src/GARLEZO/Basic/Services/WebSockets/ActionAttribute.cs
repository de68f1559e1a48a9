using System;

namespace GARLEZO.Basic.Services.WebSockets
{
    /// <summary>
    /// Tags a controller method; ActionName is the key messages are routed by. A method without it
    /// is routed by its own name.
    /// </summary>
    public class ActionAttribute : Attribute
    {
        public string ActionName { get; private set; }

        public ActionAttribute(string action)
        {
            this.ActionName = action;
        }
    }
}
