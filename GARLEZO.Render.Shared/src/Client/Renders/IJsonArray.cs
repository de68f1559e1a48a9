/*
 * Declares a mutable JSON array built on IJsonBase: appending or inserting at an index a null,
 * decimal, text, boolean or nested JSON value, and removing one element or a range.
 */
using Newtonsoft.Json.Linq;

namespace GARLEZO.Client.Renders
{
    public interface IJsonArray : IJsonBase
    {
        void AddNull();

        void AddNumber(decimal num);

        void AddText(string text);

        void AddBoolean(bool b);

        void AddJson(IJsonBase obj);

        void InsertNull(int index);

        void InsertNumber(int index, decimal num);

        void InsertText(int index, string text);

        void InsertBoolean(int index, bool b);

        void InsertJson(int index, IJsonBase obj);

        void Remove(int index);

        void RemoveRange(int index, int count);
    }
}
