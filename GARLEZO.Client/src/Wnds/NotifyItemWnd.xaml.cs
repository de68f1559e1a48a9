/*
 * Pops up one notification window near the lower right, slides it in from the right screen edge
 * and stacks it above any that are already showing. The static list Notifies holds the open
 * windows in arrival order. Each window's target top is worked out in the constructor from the
 * heights of the windows before it. When one slides out and closes, every window after it in the
 * list moves down by its height plus spacing. Model must be set before the window loads, because
 * Loaded reads its title, content, delay and handlers. A countdown timer or a short delay can end
 * the window by itself, running the default handler when one applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using GARLEZO.Basic;
using GARLEZO.Basic.Services.Languages;
using System.Windows.Input;
using Application = System.Windows.Application;
using GARLEZO.Basic.Models.ShowMsg;
using System.Timers;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// NotifyItemWnd.xaml 的交互逻辑
    /// </summary>
    public partial class NotifyItemWnd : Window
    {
        /// <summary>
        /// This holds the bottom edge the window should sit at until Loaded subtracts Height from
        /// it; after that it holds the target top, and moves adjust it.
        /// </summary>
        double WantTopOffset;
        static List<NotifyItemWnd> Notifies = new();
        private const double NotifySpace = 10;
        public NotifyItemWnd()
        {
            InitializeComponent();
            Loaded += NotifyItemWnd_Loaded;
            // The offset starts at the work area bottom less spacing, and each window already open
            // subtracts its height plus spacing. Example: work area 1040 high and one open window
            // 120 high give 1040 - 10 - 130 = 900; Loaded then sets Top to 900 - Height.
            WantTopOffset = SystemParameters.WorkArea.Height - NotifySpace; //托盘稍微大一点
            // The window starts just past the right edge of the primary screen, so the Left
            // animation slides it into view.
            Left = SystemParameters.PrimaryScreenWidth;
            foreach (var item in Notifies)
            {
                WantTopOffset -= item.Height + NotifySpace;
            }
            Notifies.Add(this);
            Closing += NotifyItemWnd_Closing;
        }

        /// <summary>
        /// 窗口被关闭的处理，不是自己通过按钮关闭的，则执行默认处理器
        /// </summary>
        private void NotifyItemWnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The default handler runs only when a handler button did not close the window,
            // DefaultHandler is above zero and it indexes into HandlerList, so a handler at index
            // 0 never runs from here.
            if (!isMeClosed && Model.DefaultHandler > 0 && Model.HandlerList.Count > Model.DefaultHandler)
                Model.HandlerList[Model.DefaultHandler].Handler();
        }

        private async void NotifyItemWnd_Loaded(object sender, RoutedEventArgs e)
        {
            //标题内容相关的
            Title = txtTitle.Text = Model.Title;
            content.Text = Model.Content;
            // This places the window and also turns WantTopOffset into the top position, which
            // later moves add to.
            Top = WantTopOffset -= Height;
            //添加通知框的“划入”效果
            DoubleAnimation da = new DoubleAnimation();
            // The animation slides Left over one second to a fixed offset from the right screen
            // edge; DaLeftInto_Completed then releases the animated value.
            da.To = SystemParameters.PrimaryScreenWidth - 420 - 20;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(1000));
            da.AutoReverse = false;
            da.Completed += DaLeftInto_Completed;
            this.BeginAnimation(LeftProperty, da);

            //按钮相关
            bool autoClose = false;
            // Delays above two seconds get a per-second countdown shown in the title; for example,
            // a 5 s delay first shows "Title - 5". Shorter positive delays end the window once
            // after the delay, and a zero delay never ends it automatically.
            if (Model.Delay > TimeSpan.Zero)
            {
                //启动定时处理
                if(Model.Delay > TimeSpan.FromSeconds(2))
                {
                    //需要一个秒计数器
                    txtTitle.Text = Model.Title + " - " + ((int)(Model.Delay.TotalSeconds - DelayIndex)).ToString();
                    DelayIndex = 0;
                    // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
                    // Timer_Elapsed goes through the Dispatcher to touch controls.
                    var timer = DelayTimer = new System.Timers.Timer();
                    timer.Elapsed += Timer_Elapsed;
                    timer.Interval = 1000;
                    autoClose = true;
                    timer.Start();
                }
                else
                {
                    //两秒内直接关闭
                    _ = Task.Delay(Model.Delay).ContinueWith(_ => { if (Notifies.Contains(this)) EndNotify(); }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
            if (Model.HandlerList == null || Model.HandlerList.Count == 0)
                handles.Visibility = Visibility.Collapsed;
            else
            {
                var btnStyle = Application.Current.FindResource("BtnDefault") as Style;
                handles.Visibility = Visibility.Visible;
                // With a countdown, the button at index DefaultHandler shows the remaining
                // seconds, for example "OK[5]", and becomes DefaultButton. The timer then updates
                // that button instead of the title.
                if (autoClose)
                {
                    for (int i = 0; i < Model.HandlerList.Count; i++)
                    {
                        var item = Model.HandlerList[i];
                        var btn = new Button
                        {
                            Content = item.Title,
                            ToolTip = item.Tooltip,
                            Tag = item.Handler,
                            Style = btnStyle,
                            Padding = new Thickness(20, 5, 20, 5),
                        };
                        if (i==Model.DefaultHandler)
                        {
                            DefaultButtonTitle = item.Title;
                            btn.Content = DefaultButtonTitle + "["+((int)Model.Delay.TotalSeconds).ToString()+"]";
                            DefaultButton = btn;
                        }
                        btn.Click += Button_Click;
                        handles.Children.Add(btn);
                        // Last() is compared by reference, so spacer rectangles go only between
                        // buttons and never after the final one.
                        if (item != Model.HandlerList.Last())
                            handles.Children.Add(new Rectangle { Width = NotifySpace });
                    }
                }
                else
                {
                    for (int i = 0; i < Model.HandlerList.Count; i++)
                    {
                        var item = Model.HandlerList[i];
                        var btn = new Button
                        {
                            Content = item.Title,
                            ToolTip = item.Tooltip,
                            Tag = item.Handler,
                            Style = btnStyle,
                            Padding = new Thickness(20, 5, 20, 5),
                        };
                        btn.Click += Button_Click;
                        handles.Children.Add(btn);
                        if (item != Model.HandlerList.Last())
                            handles.Children.Add(new Rectangle { Width = NotifySpace });
                    }
                }
                // With more than one handler the last child is always a button, because no spacer
                // follows it; it is drawn gray.
                if(Model.HandlerList.Count>1)
                {
                    var btn = handles.Children[handles.Children.Count - 1] as Button;
                    btn.BorderBrush = Brushes.Gray;
                    btn.Foreground = Brushes.Gray;
                }
            }
        }
        private int NCount = 1;
        /// <summary>
        /// NCount starts at 1, and each call shows the next count, so the first call displays
        /// "(2)".
        /// </summary>
        internal void AppendIndex()
        {
            NCount++;
            txtNCount.Text = $"({NCount})";
        }
        private int DelayIndex = 0;
        private System.Timers.Timer DelayTimer;
        private string DefaultButtonTitle = "";
        private Button DefaultButton;
        /// <summary>
        /// Each tick adds one to DelayIndex and shows Delay minus DelayIndex. Example: with a 5 s
        /// delay, ticks 1 to 5 show 4 down to 0. At tick 5 it clicks the default button, or calls
        /// EndNotify if there is none, and stops the timer. Dispatcher.Invoke holds the timer
        /// thread until the UI work is done.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DelayIndex++;
            this.Dispatcher.Invoke(() =>
            {
                if(DefaultButton != null)
                    DefaultButton.Content = DefaultButtonTitle + "[" + ((int)(Model.Delay.TotalSeconds - DelayIndex)).ToString() + "]";
                else
                    txtTitle.Text = Model.Title + " - " + ((int)(Model.Delay.TotalSeconds - DelayIndex)).ToString();
                //到截止时间则自动执行操作
                if((int)Model.Delay.TotalSeconds == DelayIndex)
                {
                    if (DefaultButton != null)
                        Button_Click(DefaultButton, null);
                    else
                        EndNotify();
                    (sender as System.Timers.Timer).Stop();
                }
            });
        }

        /// <summary>
        /// The button's Tag holds the handler Action. Setting isMeClosed before the slide-out stops
        /// the Closing handler from running the default handler a second time.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var action = btn.Tag as Action;
            action?.Invoke();
            isMeClosed = true;
            EndNotify();
        }

        /// <summary>
        /// While an animation holds Left, setting the property has no visible effect. The final
        /// value is copied, the animation removed, and the value written back so DragMove can move
        /// the window.
        /// </summary>
        private void DaLeftInto_Completed(object sender, EventArgs e)
        {
            //置空动画，保证可拉动窗口
            double finalLeft = Left;
            BeginAnimation(LeftProperty, null);
            Left = finalLeft;
        }

        /// <summary>
        /// This stops any countdown and slides the window off the right edge in 300 ms; the window
        /// leaves Notifies and closes only when that animation completes.
        /// </summary>
        public void EndNotify()
        {
            DelayTimer?.Stop();
            //添加通知框的“拨出”效果
            DoubleAnimation da = new DoubleAnimation();
            da.To = SystemParameters.PrimaryScreenWidth;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(300));
            da.AutoReverse = false;
            da.Completed += DaLeftOuto_Completed;
            this.BeginAnimation(LeftProperty, da);
        }
        /// <summary>
        /// Windows later in Notifies sit above this one. Each moves down by this window's height
        /// plus spacing before this one is removed and closed.
        /// </summary>
        private void DaLeftOuto_Completed(object sender, EventArgs e)
        {
            var myIndex = Notifies.IndexOf(this);
            double spaceSize = Height + NotifySpace;
            for (int i = myIndex + 1; i < Notifies.Count; i++)
            {
                Notifies[i].MoveToPosition(spaceSize);
            }
            Notifies.Remove(this);
            Close();
        }

        /// <summary>
        /// The shift is added to WantTopOffset rather than to the current Top, so a second move
        /// that starts mid-animation still aims for the correct final spot.
        /// </summary>
        private void MoveToPosition(double size)
        {
            WantTopOffset += size;
            DoubleAnimation da = new DoubleAnimation();
            da.To = WantTopOffset;
            da.Completed += (s, e) =>
            {
                double finalTop = Top;
                BeginAnimation(TopProperty, null);//置空动画，避免影响用户对窗体的拖拽操作
                Top = finalTop;
            };
            da.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            this.BeginAnimation(TopProperty, da);
        }

        /// <summary>
        /// This must be assigned before Show, because the Loaded and Closing handlers read it.
        /// </summary>
        public MsgBoxModel Model { get; set; }

        private bool isMeClosed = false;
        //鼠标的相关操作
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // The close button slides the window out without setting isMeClosed, so on Closing the
            // default handler may run.
            EndNotify();
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only while the left button is pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }
    }
}
