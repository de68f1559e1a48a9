/*
 * A row's settable hover and selection flags and its integer RowIndex.
 */
namespace GARLEZO.Basic.Views
{
    public interface IDataTableItem
    {
        bool IsMouseOver { get; set; }

        bool IsLineSelected { get; set; }

        int RowIndex { get; set; }
    }
}
