/*
 * Three outcomes; NonVM equals NoVm, zero, which is also the default.
 */
namespace GARLEZO.Basic.Services.VisualMachine
{
    public enum CheckedStatus
    {
        NoVm = 0,
        HasVmTools = 1,
        HasSystemInfoVM = 2,
        NonVM = NoVm
    }
}
