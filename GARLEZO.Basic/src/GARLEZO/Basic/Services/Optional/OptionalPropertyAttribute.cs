/*
 * Marks a settings property with an event tag that is passed to change events, and an optional
 * default used when settings are reset.
 */
namespace GARLEZO.Basic.Services.Optional
{
    using System;

    [AttributeUsage(AttributeTargets.Property,Inherited =false,AllowMultiple =true)]
    public sealed class OptionalPropertyAttribute : Attribute
    {
        public OptionalPropertyAttribute(string eventType)
        {
            this.EventType = eventType;
        }

        public string EventType { get; set; }
        public object Default { get; set; }
    }
}
