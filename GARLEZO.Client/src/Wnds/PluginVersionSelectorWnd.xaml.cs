/*
 * Lets the user pick a version for each plugin in ListVM, remembering past choices per plugin name
 * in a JSON file in the app's local data folder. On load, the saved lists are read once into a
 * static dictionary shared by all instances, and each item gets its dropdown and a default
 * version. Selecting an item binds the editor to it, and each edit updates that item and rechecks
 * every version so the OK button and its tooltip stay current. Confirming moves each chosen
 * version to the front of its list and rewrites the file, while closing with blank versions first
 * asks for confirmation.
 */
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.ViewModels;
using GARLEZO.Renders.Services.Extends;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// PluginVersionSelectorWnd.xaml 的交互逻辑
    /// </summary>
    public partial class PluginVersionSelectorWnd : Window
    {
        /// <summary>
        /// Cache keyed by plugin name, each list ordered most recent first; it is null until a
        /// window loads, and static so later windows skip the file read.
        /// </summary>
        private static Dictionary<string, List<string>> CostumPluginVersionList = null;
        /// <summary>
        /// Stays true until the user confirms closing despite blank versions, so the second Close
        /// skips the prompt.
        /// </summary>
        bool first = true;
        const string CPVL = "cpvl.json";
        public PluginVersionSelectorWnd()
        {
            InitializeComponent();
            Loaded += PluginVersionSelectorWnd_Loaded;
            Closing += PluginVersionSelectorWnd_Closing;
        }

        private void PluginVersionSelectorWnd_Closing(object sender, CancelEventArgs e)
        {
            // Only a close with a false dialog result is checked, and only while the flag is set;
            // a blank version on any item cancels this close and shows a prompt saying the system
            // will match a version, with options to go back and edit or to continue.
            if (this.DialogResult == false && first)
            {
                bool showError = false;
                foreach (var vm in this.ListVM)
                {
                    if (string.IsNullOrEmpty(vm.Version))
                    {
                        showError = true;
                    }
                }
                if (!showError)
                {
                    return;
                }
                e.Cancel = true;
                this.ShowMsg("有未选择的插件版本\n系统会为你匹配一个插件版本，效果可能出现偏差", null, new List<MsgHandler> {
                    new MsgHandler("返回修改"),
                    new MsgHandler("继续提交", async ()=>{
                        // Continuing clears the flag, waits 100 ms, then closes again, and that
                        // close passes straight through.
                        first = false;
                        await System.Threading.Tasks.Task.Delay(100);
                        this.Close();
                    })
                });
            }
        }

        private void PluginVersionSelectorWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // The file is read only while the static cache is still null; a missing file or any
            // read or parse failure leaves it null and is ignored.
            if (CostumPluginVersionList == null)
            {
                try
                {
                    var appData = Application.Current.GetApp().LocalAppData;
                    var versionListFile = Path.Combine(appData, CPVL);
                    if (File.Exists(versionListFile))
                    {
                        using (StreamReader reader = new StreamReader(versionListFile))
                        {
                            CostumPluginVersionList = this.JsonDeserialize<Dictionary<string, List<string>>>(reader.ReadToEnd());
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }
            // Falls back to an empty cache so the lookups below and later saves have a dictionary.
            if(CostumPluginVersionList == null)
            {
                CostumPluginVersionList = new Dictionary<string, List<string>>();
            }
            foreach (var vm in ListVM)
            {
                // A plugin with no history gets an empty list; a blank version takes the most
                // recent entry, e.g. history ["2.1","2.0"] gives "2.1", or "" when there is none,
                // so Version is non-null afterwards for UpdateVersionError.
                var versionList = CostumPluginVersionList.ContainsKey(vm.Name) ? CostumPluginVersionList[vm.Name] : new List<string>();
                if (string.IsNullOrEmpty(vm.Version))
                {
                    vm.Version = versionList.Count > 0 ? versionList.First<string>() : "";
                }
                // The dropdown gets its own copy of the history, assigned before ItemsSource is
                // set since VersionList raises no change notification.
                vm.VersionList = new ObservableCollection<string>(versionList);
            }
            pluginList.ItemsSource = ListVM;
            UpdateVersionError();
        }

        /// <summary>
        /// 插件列表
        /// </summary>
        public List<PluginListVM> ListVM { get; set; }

        private void pluginList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With nothing selected the version editor and its labels are hidden.
            if(pluginList.SelectedItem == null)
            {
                this.txtVersion.Visibility = Visibility.Collapsed;
                this.txtTip.Visibility = Visibility.Collapsed;
                this.txtTitle.Visibility = Visibility.Collapsed;
                return;
            }
            this.txtVersion.Visibility = Visibility.Visible;
            this.txtTip.Visibility = Visibility.Visible;
            this.txtTitle.Visibility = Visibility.Visible;
            // CurrentVM is set before the text so any text-change event this raises writes to the
            // newly selected item.
            CurrentVM = pluginList.SelectedItem as PluginListVM;
            txtVersion.Text = CurrentVM.Version;
            this.txtVersion.ItemsSource = CurrentVM.VersionList;
            this.txtTitle.Content = CurrentVM.Name + LanguageS.GetConstText("PluginVersionSelector.VersionNO");
        }
        private PluginListVM CurrentVM;
        /// <summary>
        /// Recomputes the OK button state from all items: each version is lowercased and a trailing
        /// edition suffix dropped, then accepted if it parses as an unsigned integer or a
        /// System.Version.
        /// </summary>
        void UpdateVersionError()
        {
            var nameErrList = new List<string>();
            var itemCount = 0;
            foreach (var vm in ListVM)
            {
                var version = vm.Version.ToLower();
                // For fstorm one trailing lowercase letter is dropped, e.g. "1.4.3v" becomes
                // "1.4.3".
                if (vm.Name.ToLower() == "fstorm")
                {
                    if (version.Length > 1 && Char.IsLower(version[version.Length - 1]))
                    {
                        version = version.Substring(0, version.Length - 1);
                    }
                }
                else if ((version.EndsWith("a") && !version.EndsWith("ga")) || version.EndsWith("b") || version.EndsWith("c"))
                {
                    // Other plugins drop a single a, b or c, e.g. "2020a" becomes "2020"; a ga
                    // ending is left to the next branch.
                    version = version.Substring(0, version.Length - 1);
                }
                else if (version.EndsWith("ga") || version.EndsWith("en") || version.EndsWith("cn"))
                {
                    // Two-letter ga, en or cn endings are dropped, e.g. "5.2ga" becomes "5.2".
                    version = version.Substring(0, version.Length - 2);
                }
                // A bare number such as "2020" needs the uint test because System.Version needs at
                // least two parts; an empty version fails both and is reported.
                if(!uint.TryParse(version,out uint _) && !System.Version.TryParse(version, out System.Version _)) 
                {
                    nameErrList.Add(vm.Name);
                }
                else
                {
                    itemCount += 1;
                }
            }
            // OK stays enabled while at least one version is valid; invalid ones are only listed
            // by name in the tooltip.
            okBtn.IsEnabled = itemCount > 0;
            if (nameErrList.Count > 0)
            {
                okBtn.ToolTip = LanguageS.GetConstText("PluginVersionSelector.VersionError") + string.Join(",", nameErrList);
            }
            else
            {
                okBtn.ToolTip = null;
            }
        }
        private void txtVersion_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CurrentVM != null)
            {
                // Edits go straight into the selected item and revalidate all items.
                CurrentVM.Version = txtVersion.Text;
                UpdateVersionError();
            }
        }

        /// <summary>
        /// Records each chosen version as the newest for its plugin, removing it from its earlier
        /// position, e.g. ["2.0","2.1"] with 2.1 chosen becomes ["2.1","2.0"]; the whole cache then
        /// overwrites the file, and setting DialogResult closes the window.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            foreach (var vm in ListVM)
            {
                if (CostumPluginVersionList.ContainsKey(vm.Name))
                {
                    var index = CostumPluginVersionList[vm.Name].IndexOf(vm.Version);
                    if (index != -1)
                    {
                        CostumPluginVersionList[vm.Name].RemoveAt(index);
                    }
                    CostumPluginVersionList[vm.Name].Insert(0, vm.Version);
                }
                else
                {
                    CostumPluginVersionList[vm.Name] = new List<string>() { vm.Version };
                }
            }
            var appData = Application.Current.GetApp().LocalAppData;
            var versionListFile = Path.Combine(appData, CPVL);
            using (System.IO.StreamWriter file =
                    new System.IO.StreamWriter(versionListFile))
            {
                file.WriteLine(JsonConvert.SerializeObject(CostumPluginVersionList));
            }
            this.DialogResult = true;
        }

        private void RemoveCurrentBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the version string of its dropdown row; removal affects
            // only the selected item's copy, not the cache or the file.
            var ver = (sender as Button).DataContext as string;
            CurrentVM.VersionList.Remove(ver); 
        }
    }

    /// <summary>
    /// Row of the plugin list: Name and Version notify through the base class's Set helper, while
    /// VersionList is a plain property.
    /// </summary>
    public class PluginListVM: VmBase
    {
        string _Name_private;

        public string Name
        {
            get
            {
                return this._Name_private;
            }
            set
            {
                this.Set<string>(ref this._Name_private, value, "Name");
            }
        }
        string _Version_private;

        public string Version
        {
            get
            {
                return this._Version_private;
            }
            set
            {
                this.Set<string>(ref this._Version_private, value, "Version");
            }
        }

        public ObservableCollection<string> VersionList { get; set; }
    }
}
