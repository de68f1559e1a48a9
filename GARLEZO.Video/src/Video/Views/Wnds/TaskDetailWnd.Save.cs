/*
 * Fields and properties of TaskDetailWnd: isinitedsize records whether the preview's pixel size
 * has been read from a first local image, and IsCoolHost and UrlSub are publicly settable
 * properties.
 */
using UI = GARLEZO.Video.Properties.Resources;
namespace GARLEZO.Video.Views.Wnds
{
    using Basic.Services.Extends;
    using Basic.Services.Languages;
    using Basic.Views;
    using GARLEZO.Client.Views.UCs;
    using GARLEZO.Renders.Services;
    using GARLEZO.Renders.Services.ListViewHandlers;
    using GARLEZO.Renders.WebItems.Tasks;
    using GARLEZO.Video.Lib.Services;
    using System.Windows;
    using System.Windows.Controls;

    public partial class TaskDetailWnd : Window
    {
        private bool isinitedsize;

        public bool IsCoolHost { get; set; }
        public string UrlSub { get; set; }
    }
}
