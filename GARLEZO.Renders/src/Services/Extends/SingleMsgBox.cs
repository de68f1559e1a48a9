namespace GARLEZO.Renders.Services.Extends
{
    using GARLEZO.Basic.Models.ShowMsg;
    using GARLEZO.Basic.Services.Languages;
    using System;
    using System.Collections.Generic;
    using System.Windows;

    public static class SingleMsgBox
    {
        /// <summary>
        /// Holds the categories whose box is open; at most one box per category is shown at a time.
        /// </summary>
        static HashSet<string> ShowingSet = new HashSet<string>();

        public static void Show(string cate, string content)
        {
            bool isShow = true;

            lock (ShowingSet)
            {
                // A duplicate request while a box of this category is open is dropped rather than
                // queued.
                if (ShowingSet.Contains(cate))
                {
                    isShow = false;
                    return;
                }
                else
                    ShowingSet.Add(cate);
            }

            // The box is shown on the UI thread; the category is released only when Ok is pressed,
            // so a box closed any other way keeps further ones of that category suppressed.
            if (isShow)
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    MsgBoxEx.ShowMsg(0, content, null, new List<MsgHandler>() {
                    new MsgHandler(LanguageS.GetConstText("MsgBox.Ok"), () => {
                            lock (ShowingSet)
                            {
                                ShowingSet.Remove(cate);
                            }
                        })
                    });
                });
        }
    }
}
