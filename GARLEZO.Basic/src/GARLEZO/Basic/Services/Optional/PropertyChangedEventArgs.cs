/*
 * Describes one settings change: the property name, its attribute's event tag, and the old and new
 * values. The merge leaves ValueType null.
 */
namespace GARLEZO.Basic.Services.Optional
{
    using System;

    public class PropertyChangedEventArgs : EventArgs
    {
        public string PropertyName { get; set; }
        public string EventType { get; set;}
        public object PropertyOldValue { get; set; }
        public object PropertyNewValue { get; set; }
        public Type ValueType { get; set; }
    }
}
