namespace GARLEZO.Renders.Services.App
{
    using System;

    /// <summary>
    /// Adds navigation to a user control type with an optional parameter.
    /// </summary>
    public interface IMainWnd : GARLEZO.Basic.Services.App.IMainWnd
    {
        void GotoUC(Type type, string param = null);

        void ShowToTaskListCurrent(int cate = 0);
    }
}
