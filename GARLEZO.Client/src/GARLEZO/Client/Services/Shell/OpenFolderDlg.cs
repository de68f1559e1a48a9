/*
 * Shows a folder picker with CommonOpenFileDialog and returns the chosen folder path, or null
 * unless the user confirms with OK.
 */
namespace GARLEZO.Client.Services.Shell
{
    /// <summary>
    /// 用VISTSA式样的FolderBrowserDialog对话框
    /// </summary>
    public static class OpenFolderDlg
    {
        public static
        string OpenDialog()
        {
            var of = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
                of.IsFolderPicker = true;
            if(of.ShowDialog()== Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                return of.FileName;
            }
            return null;
        }
    }
}
