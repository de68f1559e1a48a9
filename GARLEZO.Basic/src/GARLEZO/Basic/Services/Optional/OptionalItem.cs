/*
 * Base for a settings group whose typed properties read and write a string-keyed body, using the
 * calling property's name as the key. New instances start marked as current, which makes the
 * setters ignore writes. Only copies made by CopyEditObject are editable. Such a copy is deep for
 * nested groups and shallow for other values. Getters convert the numeric types produced by JSON
 * loading into each property's declared type.
 */
namespace GARLEZO.Basic.Services.Optional
{
    using System.Runtime.CompilerServices;
    using System.Collections.Generic;
    using System.Reflection;
    using System;
    using System.Windows.Controls;
    using System.Windows;

    public class OptionalItem<TOptionalItem> : IOptionalItem where TOptionalItem : IOptionalItem, new()
    {
        protected bool IsCurrentItem = true;
        protected Dictionary<string, object> dataBody { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// A long 5 read by an int property returns 5 through Convert.ChangeType, and a double read
        /// as float is narrowed. A missing key, or a value of another type, returns
        /// default(TValue). A long too large for the target type throws OverflowException.
        /// </summary>
        protected TValue GetParamters<TValue>([CallerMemberName] string propName = null)
        {
            if (dataBody.ContainsKey(propName))
            {
                var value = dataBody[propName];
                if (value is long)
                {
                    var t = typeof(TValue);
                    if (t == typeof(int) || t== typeof(uint) || t == typeof(short) || t == typeof(ushort) || t == typeof(byte) || t == typeof(sbyte) || t == typeof(long) || t == typeof(ulong))
                    {
                        return (TValue)Convert.ChangeType(value, t);
                    }
                }
                if(value is double)
                {
                    var t = typeof(TValue);
                    if (t==typeof(double) || t == typeof(float))
                    {
                        return (TValue)Convert.ChangeType(value, t);
                    }
                }
                if (value is TValue)
                {
                    return (TValue)value;
                }
            }
            return default(TValue);
        }

        protected void SetParamters<TValue>(TValue value, [CallerMemberName] string propName = null)
        {
            // Writes are dropped on the current item, so it changes only through the merge and the
            // reset, which write the body directly.
            if (this != null && this.IsCurrent())
                return;
            dataBody[propName] = value;
        }

        public virtual IOptionalItem CopyEditObject()
        {
            // Needs a public parameterless constructor. For a settings type, that constructor
            // loads the file first, so keys found only in the file remain after the copy below.
            var newOption = typeof(TOptionalItem).Assembly.CreateInstance(typeof(TOptionalItem).FullName) as OptionalItem<TOptionalItem>;
            newOption.IsCurrentItem = false;
            foreach (var item in dataBody)
            {
                if (item.Value is IOptionalItem)
                {
                    // Nested groups are copied recursively, so edits to the copy never reach the
                    // current item's groups.
                    newOption.dataBody[item.Key] = (item.Value as IOptionalItem).CopyEditObject();
                    continue;
                }
                newOption.dataBody[item.Key] = item.Value;
            }
            return newOption;
        }

        public bool IsCurrent()
        {
            return IsCurrentItem;
        }

        Dictionary<string, object> IOptionalItem.GetBodyData()
        {
            return dataBody;
        }
    }
}
