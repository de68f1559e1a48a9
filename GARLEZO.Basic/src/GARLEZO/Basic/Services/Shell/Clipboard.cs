/*
 * Puts a string on the Windows clipboard, retrying on exceptions up to ten times with 10 ms
 * between attempts, and shows a completion message once it succeeds.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Services.Languages;
using System;
using System.Threading.Tasks;

namespace GARLEZO.Basic.Services.Shell
{
    public class Clipboard
    {
        /// <summary>
        /// Being async void, it cannot be awaited: it returns to the caller at the first delay, and
        /// later attempts run afterwards.
        /// </summary>
        public static async void Copy(string data)
        {
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    System.Windows.Clipboard.SetDataObject(data);
                    MsgBoxEx.ShowMsg(0, LanguageS.GetConstText("CopyComplete"));
                    break;
                }
                catch (Exception exception)
                {
                    Logger.Error.LogRaw(exception.ToString());
                    // A failed set call is logged, but if the clipboard text already equals data,
                    // the completion message is still shown.
                    try
                    {
                        if (System.Windows.Clipboard.GetText() == data)
                        {
                            MsgBoxEx.ShowMsg(0, LanguageS.GetConstText("CopyComplete"));
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error.LogRaw(ex.ToString());
                    }
                }
                await Task.Delay(10);
            }
        }
    }
}
