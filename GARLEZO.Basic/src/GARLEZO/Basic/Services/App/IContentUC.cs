/*
 * One method, Change, taking a single string whose meaning implementers define.
 */
namespace GARLEZO.Basic.Services.App
{
    public interface IContentUC
    {
        void Change(string param);
    }
}
