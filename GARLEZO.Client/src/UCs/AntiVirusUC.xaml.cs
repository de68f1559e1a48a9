/*
 * Runs a virus scan shown in three panels, initing, checking and resulted, with one visible at a
 * time. Starting a scan plays a 25-frame animation from a timer while the scanner reports each
 * file it looks at. It then lists the found files as VirusVM rows grouped by type. Deleting one
 * row or all rows first offers to close running 3dsmax processes, then removes the files and
 * refreshes the list. The timer and the frame index are shared by the scan handler, the tick
 * handler and the stop button.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// AntiVirusUC.xaml 的交互逻辑
    /// </summary>
    public partial class AntiVirusUC : UserControl
    {
        /// <summary>
        /// Frames are loaded on the first scan and reused by later scans.
        /// </summary>
        List<BitmapImage> imgList = null;
        System.Timers.Timer anitimer = new System.Timers.Timer();
        public AntiVirusUC()
        {
            InitializeComponent();
            this.Loaded += AntiVirusUC_Loaded;
        }

        private void AntiVirusUC_Loaded(object sender, RoutedEventArgs e)
        {
            checking.Visibility = System.Windows.Visibility.Collapsed;
            resulted.Visibility = System.Windows.Visibility.Collapsed;
            initing.Visibility = System.Windows.Visibility.Visible;
        }
        async private void ToChecking_Click(object sender, RoutedEventArgs e)
        {
            checking.Visibility = System.Windows.Visibility.Visible;
            initing.Visibility = System.Windows.Visibility.Collapsed;
            bool isloading = true;
            if (imgList == null)
            {
                imgList = new List<BitmapImage>();
                // Frames "a (0).png" through "a (24).png" are pack resources of the client
                // assembly.
                for (int i = 0; i < 25; i++)
                {
                    imgList.Add(new BitmapImage(new Uri(string.Format("pack://application:,,,/GARLEZO.Client;component/Content/AntiVirus/a ({0}).png", i), UriKind.RelativeOrAbsolute)));
                }
            }
            // 40 ms per frame is 25 frames per second, so the 25 frames make one loop each second.
            anitimer.Interval = 40;
            // Removing the handler before adding it keeps repeated scans from attaching it twice,
            // which would advance two frames per tick.
            anitimer.Elapsed -= Timer_Elapsed;
            anitimer.Elapsed += Timer_Elapsed;
            anitimer.Start();
            txtCheckingFileName.Text = Basic.Services.Languages.LanguageS.GetConstText("AntiVirus.Init");
            // The progress callback updates the text through the Dispatcher, so it works even when
            // called off the UI thread. Each report first sleeps a random 100 to 300 ms.
            var files = await GARLEZO.Renders.Services.AntiVirus.Checking.Do((m) => {
                System.Threading.Thread.Sleep(new Random().Next(100, 300));
                this.Dispatcher.Invoke(() =>
                {
                    if (isloading)
                    {
                        isloading = false;
                    }
                    txtCheckingFileName.Text = Basic.Services.Languages.LanguageS.GetConstText("AntiVirus.Lookuping") + "：" + m;
                });
            });
            anitimer.Stop();
            // An empty result shows the no-virus view instead of the list.
            if (files.Count == 0)
            {
                resulted_no.Visibility = System.Windows.Visibility.Visible;
                resulted_list.Visibility = System.Windows.Visibility.Collapsed;
                resulted.Visibility = System.Windows.Visibility.Visible;
                checking.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            resulted_no.Visibility = System.Windows.Visibility.Collapsed;
            resulted_list.Visibility = System.Windows.Visibility.Visible;
            List<VirusVM> vms = new List<VirusVM>();
            foreach (var item in files)
            {
                string type = "";
                // A key other than Fixed or Virused leaves the type column empty. Every path under
                // a key becomes its own row, marked unhandled.
                switch (item.Key)
                {
                    case GARLEZO.Renders.Services.AntiVirus.VirusType.Fixed:
                        type = Basic.Services.Languages.LanguageS.GetConstText("AntiVirus.TypeFixed");
                        break;
                    case GARLEZO.Renders.Services.AntiVirus.VirusType.Virused:
                        type = Basic.Services.Languages.LanguageS.GetConstText("AntiVirus.TypeVirused");
                        break;
                    default:
                        break;
                }
                foreach (var path in item.Value)
                {
                    vms.Add(new VirusVM
                    {
                        FileName = path,
                        VirusType = type,
                        Status = Basic.Services.Languages.LanguageS.GetConstText("AntiVirus.StatusUnhandle"),
                    });
                }
            }
            virusList.ItemsSource = vms;
            resulted.Visibility = System.Windows.Visibility.Visible;
            checking.Visibility = System.Windows.Visibility.Collapsed;
        }

        
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, hence the Dispatcher call.
        /// Errors in a tick are swallowed so the animation keeps going.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                currentIndex++;
                this.Dispatcher.Invoke(() => {
                    try
                    {
                        // currentIndex starts at -1, so the first tick shows frame 0, and tick 27
                        // shows frame 27 % 25 = 2.
                        img.Source = imgList[currentIndex % imgList.Count];
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            catch (Exception)
            {
            }
        }
        int currentIndex = -1;
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The clicked row's VirusVM comes from the button's DataContext.
            Handle(new List<VirusVM>() { (sender as Button).DataContext as VirusVM });
        }

        /// <summary>
        /// Kills each 3dsmax process found, then polls until none is listed, so files they hold can
        /// be deleted. The work runs on a pool thread, so the UI is not blocked while it waits.
        /// </summary>
        async Task KillMax()
        {
            await Task.Run(() =>
            {
                var max = Process.GetProcessesByName("3dsmax");
                foreach (var item in max)
                {
                    item.Kill();
                }
                do
                {
                }
                while (Process.GetProcessesByName("3dsmax").Length > 0);
            }); 
        }
        /// <summary>
        /// files is either a single row or the ItemsSource list itself. Only files that exist and
        /// delete without error leave the view. A failed delete changes the row's status and hides
        /// its handle button, and a path that no longer exists stays listed as it was.
        /// </summary>
        void Handle(List<VirusVM> files)
        {
            Action deleteFiles = () =>
            {
                List<VirusVM> deleted = new List<VirusVM>();
                foreach (var item in files)
                {
                    if (File.Exists(item.FileName))
                    {
                        try
                        {
                            File.Delete(item.FileName);
                            deleted.Add(item);
                        }
                        catch (Exception)
                        {
                            item.Status = Basic.Services.Languages.LanguageS.GetConstText("AntiVirus.StatusDelFail");
                            item.HandleVisibility = Visibility.Collapsed;
                        }
                    }
                }
                // When files is the ItemsSource list, files and all are one object, so the second
                // Remove finds nothing to remove.
                var all = virusList.ItemsSource as List<VirusVM>;
                foreach (var item in deleted)
                {
                    files.Remove(item);
                    all.Remove(item);
                }
                // Once no rows are left, the no-virus view replaces the list.
                if (all.Count == 0)
                {
                    resulted_no.Visibility = System.Windows.Visibility.Visible;
                    resulted_list.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
                // A plain List raises no change events, so ItemsSource is cleared and set again to
                // show the removals and the changed statuses.
                virusList.ItemsSource = null;
                virusList.ItemsSource = all;
            };
            // While any 3dsmax process runs, deletion waits for the user's answer. OK kills them
            // all first, and Cancel leaves the files untouched. The return keeps deleteFiles from also
            // running now.
            if (Process.GetProcessesByName("3dsmax").Length != 0)
            {
                MsgBoxEx.ShowMsg(this, Basic.Services.Languages.LanguageS.GetConstText("AntiVirus.MaxRunningAsk"), "", new List<Basic.Models.ShowMsg.MsgHandler>()
                {
                    new Basic.Models.ShowMsg.MsgHandler(Basic.Services.Languages.LanguageS.GetConstText("MsgBox.Ok"), async ()=>{
                        await KillMax();
                        deleteFiles();
                    }),
                    new Basic.Models.ShowMsg.MsgHandler(Basic.Services.Languages.LanguageS.GetConstText("MsgBox.Cancel"), ()=>{
                      
                    }),
                });
                return;
            }
            deleteFiles();
        }
        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            var vm = (sender as Button).DataContext as VirusVM;
            // Copies the folder that holds the file, not the file path.
            Basic.Services.Shell.Clipboard.Copy(Path.GetDirectoryName(vm.FileName));
        }

        private void HandleAll_Click(object sender, RoutedEventArgs e)
        {
            Handle(virusList.ItemsSource as List<VirusVM>);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the start panel so a new scan can be run.
            initing.Visibility = System.Windows.Visibility.Visible;
            resulted.Visibility = System.Windows.Visibility.Collapsed;
            checking.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ToStopChecking_Click(object sender, RoutedEventArgs e)
        {
            // Stops both the scanner and the frame animation.
            GARLEZO.Renders.Services.AntiVirus.Checking.Stop();
            anitimer.Stop();
        }
    }
    /// <summary>
    /// Row model for the result list. Its properties raise no change notifications, which is why
    /// Handle reassigns ItemsSource after changing them.
    /// </summary>
    class VirusVM
    {
        public string VirusType { get; set; }
        public string FileName { get; set; }
        public string Status { get; set; }
        public Visibility HandleVisibility { get; set; }
        public Visibility OpenVisibility { get; set; }
    }
}
