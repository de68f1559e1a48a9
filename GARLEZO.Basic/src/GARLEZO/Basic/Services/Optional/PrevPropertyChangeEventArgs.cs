/*
 * Arguments for the before-change event; a handler that sets Revert keeps the old value.
 */
namespace GARLEZO.Basic.Services.Optional
{
    public class PrevPropertyChangeEventArgs : PropertyChangedEventArgs
    {
        public bool Revert { get; set; }
    }
}
