/*
 * Wraps a struct in a class so several holders share one changeable value; converts implicitly
 * back to T.
 */
namespace GARLEZO.Basic.Shared.Models.Commons
{
    public class CanReference<T> where T : struct
    {
        public T Value { get; set; }
        public CanReference()
        {
        }

        public CanReference(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Converting a null wrapper throws NullReferenceException.
        /// </summary>
        public static implicit operator T(CanReference<T> value)
        {
            return value.Value;
        }
    }
}
