/*
 * Signature of a work item: one object argument, nothing returned.
 */
namespace GARLEZO.Basic.Services.Third
{
    public delegate void ThreadWorkPoolAction(object param);
}
