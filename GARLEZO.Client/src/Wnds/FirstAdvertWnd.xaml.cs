/*
 * Shows an advert in an owned window and keeps the most recent advert in static fields so it can
 * be reopened later. ShowMe stores the advert, builds its grid through FillAdvertToPanel and opens
 * a window that counts down and closes itself. ShowLast reopens the cached grid with no countdown,
 * rebuilding it first until some window has stayed open longer than 2.5 seconds. The static
 * Showing flag allows one window at a time, and each window removes the shared grid on close so
 * the next window can insert it.
 */
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Renders.Services.Extends;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// FirstAdvertWnd.xaml 的交互逻辑
    /// </summary>
    public partial class FirstAdvertWnd : Window
    {
        /// <summary>
        /// Set by ShowGrid and Loaded and cleared on Closed; while true, ShowGrid opens no further
        /// window.
        /// </summary>
        static bool Showing = false;
        static Grid LastGrid;
        static GARLEZO.Renders.WebItems.Kx.AdvertModel LastAdvert;
        /// <summary>
        /// Becomes true once a window has stayed open more than 2.5 seconds; until then, ShowLast
        /// rebuilds the grid before showing it.
        /// </summary>
        static bool isInited = false;
        static string LastTitle;
        public static bool CanShowLastFirstAdvert
        {
            get
            {
                // True once InitGrid has completed at least once.
                return LastGrid != null;
            }
        }
        public FirstAdvertWnd()
        {
            InitializeComponent();
            this.Loaded += FirstAdvertWnd_Loaded;
            this.Closed += FirstAdvertWnd_Closed;
        }

        private void FirstAdvertWnd_Closed(object sender, EventArgs e)
        {
            if (!isInited)
            {
                if (DateTime.Now - tbegin > TimeSpan.FromSeconds(2.5))
                {
                    isInited = true;
                }
            }
            // The same grid instance is reused by every window, and a WPF element can have only
            // one logical parent, so it must be detached here before another window inserts it.
            this.main.Children.Remove(LastGrid);
            FirstAdvertWnd.Showing = false;
            if (Application.Current?.MainWindow != null)
            {
                Application.Current.MainWindow.Focus();
            }
        }

        public long AutoCloseTime { get; set; }
        public Grid AdvertGrid { get; set; }
        DateTime tbegin;
        /// <summary>
        /// AutoCloseTime is in milliseconds and ticks down once a second, pausing while the mouse
        /// is over the countdown area. For 5000 the text shows 4, 3, 2, 1, then 0, and the window
        /// closes half a second later. With 0, no countdown is shown and this handler does not
        /// close the window.
        /// </summary>
        private async void FirstAdvertWnd_Loaded(object sender, RoutedEventArgs e)
        {
            tbegin = DateTime.Now;
            FirstAdvertWnd.Showing = true;
            this.main.Children.Insert(0, AdvertGrid);
            if (AutoCloseTime != 0)
            {
                this.show.Visibility = Visibility.Visible;
                while (this.AutoCloseTime > 1000)
                {
                    this.txt.Text = string.Format(LanguageS.GetConstText("FirstAdvert.AutoClosedTipFormat"), AutoCloseTime / 1000 - 1);
                    await Task.Delay(1000);
                    if (!this.show.IsMouseOver)
                    {
                        AutoCloseTime -= 1000;
                    }
                }
                this.txt.Text = string.Format(LanguageS.GetConstText("FirstAdvert.AutoClosedTipFormat"), AutoCloseTime / 1000 - 1);
                await Task.Delay(500);
                this.Close();
            }
        }

        /// <summary>
        /// Reopens the last advert without auto-close; InitGrid reads LastAdvert, so an earlier
        /// ShowMe must have set it.
        /// </summary>
        public async static void ShowLast()
        {
            if (!isInited)
            {
                await InitGrid();
            }
            ShowGrid(0);
        }

        /// <summary>
        /// Builds a new grid from LastAdvert and sizes it to the advert's height and width. Only
        /// after that does it replace the cached grid and title.
        /// </summary>
        private static async Task InitGrid()
        {
            Grid grid = new Grid();
            await Application.Current.FillAdvertToPanel(grid, LastAdvert);
            grid.Height = LastAdvert.Height;
            grid.Width = LastAdvert.Width;
            LastGrid = grid;
            LastTitle = LastAdvert.Title;
        }

        private static void ShowGrid(long autoCloseTime)
        {
            if (LastGrid == null) { return; }
            // Showing is also set below, before Show, so a second call made before the first
            // window has loaded is still blocked.
            if (Showing) { return; }
            FirstAdvertWnd window = new FirstAdvertWnd();
            window.Owner = Application.Current.MainWindow;
            window.AdvertGrid = LastGrid;
            window.Title = LastTitle;
            window.AutoCloseTime = autoCloseTime;
            Showing = true;
            window.Show();
        }
        /// <summary>
        /// Exceptions from building or showing are swallowed. LastAdvert is already replaced even
        /// if building fails, while LastGrid keeps its earlier value.
        /// </summary>
        public async static void ShowMe(GARLEZO.Renders.WebItems.Kx.AdvertModel obj)
        {
            LastAdvert = obj;
            try
            {
                await InitGrid();
                ShowGrid(obj.ShowTimeSpan);
            }
            catch (Exception)
            {
            }
        }
    }
}
