/*
 * An interface despite the name lacking an I: two settable flags, IsMouseOver and IsMouseSelected.
 */
namespace GARLEZO.Basic.ViewModels
{
    public interface CanMouseOverVM
    {
        bool IsMouseOver { get; set; }

        bool IsMouseSelected { get; set; }
    }
}
