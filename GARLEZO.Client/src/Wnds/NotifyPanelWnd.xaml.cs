/*
 * Hosts notification item controls in a single panel window near the lower right that grows with
 * its content. A static field holds that panel. AddNewNotify creates and shows it when needed,
 * adds a new item control, subscribes to its ItemRemove and animates the window up so its bottom
 * meets the work area. Removing an item repositions the panel. Removing the last item closes it
 * and clears the static field, so the next notification builds a new panel.
 */
using GARLEZO.Client.Views.UCs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// 通知窗口 位于桌面右下角
    /// 会变化大小，不是固定的窗口大小
    /// </summary>
    public partial class NotifyPanelWnd : Window
    {
        private static NotifyPanelWnd notifyWnd;
        public NotifyPanelWnd()
        {
            // The field is assigned before InitializeComponent, so it refers to this instance even
            // while the XAML loads.
            notifyWnd = this;
            InitializeComponent();
            Loaded += NotifyPanelWnd_Loaded;
        }

        private void NotifyPanelWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // The panel starts below the screen, so ChangeThisPosition visibly slides it up.
            Top = SystemParameters.PrimaryScreenHeight;
            Left = SystemParameters.PrimaryScreenWidth - 496;//496=MinWIdth+24
        }

        /// <summary>
        /// 移动当前窗口的y坐标到比较合适的位置
        /// </summary>
        private void ChangeThisPosition()
        {
            DoubleAnimation da = new DoubleAnimation();
            // The PrimaryScreenHeight terms cancel, leaving WorkArea.Height - Height. Example:
            // work area 1040 and window 300 high give a target Top of 740.
            da.To = SystemParameters.PrimaryScreenHeight - (SystemParameters.PrimaryScreenHeight- SystemParameters.WorkArea.Height)-this.Height;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(300));
            da.AutoReverse = false;
            da.Completed += DaLeftInto_Completed;
            this.BeginAnimation(TopProperty, da);
        }

        private void DaLeftInto_Completed(object sender, EventArgs e)
        {
            //置空动画，保证可拉动窗口
            double finalTop = Top;
            // The animation is removed after the final Top is copied, so the window keeps its
            // place and can be dragged.
            BeginAnimation(TopProperty, null);
            Top = finalTop;
        }
        /// <summary>
        /// 添加新通知
        /// </summary>
        internal static async void AddNewNotify<TItemUC>(object content) where TItemUC : UIElement, INotifyItemUC, new()
        {
            // The panel is created lazily, and CloseMe clears the field, so at most one panel is
            // tracked at a time.
            if (notifyWnd == null)
            {
                notifyWnd = new NotifyPanelWnd();
            }
            notifyWnd.Show();
            var uc = new TItemUC();
            uc.NotifyContent = content;
            uc.ItemRemove += notifyWnd.Item_ItemRemove;
            notifyWnd.spMain.Children.Add(uc);
            // The short delay gives the new item time to be laid out before the position, which
            // uses Height, is worked out.
            await Task.Delay(30);
            //每次添加/删除（内部需要操作的）后均应重新定位面板窗口的位置
            notifyWnd.ChangeThisPosition();
        }

        /// <summary>
        /// 关闭本窗口
        /// </summary>
        private void CloseMe()
        {
            Close();
            // Clearing the field makes the next AddNewNotify build a fresh window instead of
            // showing a closed one.
            notifyWnd = null;
        }

        async private void Item_ItemRemove(object sender, EventArgs e)
        {
            //此时客户还未完全释放掉
            spMain.Children.Remove(sender as UIElement);
            // An empty panel closes itself; otherwise it slides to a new position for its reduced
            // height.
            if (spMain.Children.Count == 0)
            {
                //关闭自身
                CloseMe();
            }
            else
            {
                await Task.Delay(20);
                //这里依然为添加时的slide操作
                notifyWnd.ChangeThisPosition();
            }
        }

        /// <summary>
        /// 手动关闭按钮事件
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseMe();
        }
    }
}
