/*
 * Loads a per-user version configuration from a JSON file in local app data, shows it as three
 * editable lists grouped by renderer, and writes the whole model back after every change. A static
 * constructor reads the file once per process and guarantees the three per-renderer lists exist.
 * On each Loaded, a legacy flat VersionList is split into the per-renderer lists and the control's
 * observable collections are refilled from the model. The add, edit, set-default and delete
 * handlers change only those collections, and SaveVersion then rebuilds the model's lists from
 * them before serializing.
 */
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.ViewModels;
using GARLEZO.Pictures.Views.Wnds;
using GARLEZO.Renders.Services.Extends;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Pictures.Views.UCs
{
    /// <summary>
    /// VersionConfigsUC.xaml 的交互逻辑
    /// </summary>
    public partial class VersionConfigsUC : UserControl
    {
        /// <summary>
        /// Shared by every instance of the control and rewritten wholesale by SaveVersionModel, so
        /// all instances read and write one model and one file.
        /// </summary>
        public static ClientVersionConfigModel ClientVersionConfigModel { get; private set; }
        static readonly string verConfigFilename;
        static VersionConfigsUC()
        {
            verConfigFilename = Path.Combine(App.Current.GetApp().LocalAppData, "version_config.json");
            if (File.Exists(verConfigFilename))
            {
                // A missing file, unreadable text or invalid JSON all end the same way: the model
                // stays null and the default below is used.
                try
                {
                    ClientVersionConfigModel = JsonConvert.DeserializeObject<ClientVersionConfigModel>(File.ReadAllText(verConfigFilename));
                }
                catch (Exception) { }
            }
            if (ClientVersionConfigModel == null)
            {
                ClientVersionConfigModel = new ClientVersionConfigModel
                {
                    UsedConfig = false,
                };
            }
            // Each of the three lists is replaced with an empty one when absent so later foreach
            // loops never meet null; VersionList is left as read.
            if (ClientVersionConfigModel.VrVersionList == null)
            {
                ClientVersionConfigModel.VrVersionList = new List<VersionConfigBaseVM>();
            }
            if (ClientVersionConfigModel.CrVersionList == null)
            {
                ClientVersionConfigModel.CrVersionList = new List<VersionConfigBaseVM>();
            }
            if (ClientVersionConfigModel.FsVersionList == null)
            {
                ClientVersionConfigModel.FsVersionList = new List<VersionConfigBaseVM>();
            }
        }

	    /// <summary>
	    /// These collections are bound once as ItemsSource and then only cleared and refilled, so
	    /// the ListBoxes keep their binding across reloads.
	    /// </summary>
	    ObservableCollection<VersionConfigVM> listvm_vr = new ObservableCollection<VersionConfigVM>();
        ObservableCollection<VersionConfigVM> listvm_cr = new ObservableCollection<VersionConfigVM>();
        ObservableCollection<VersionConfigVM> listvm_fs = new ObservableCollection<VersionConfigVM>();
        public VersionConfigsUC()
        {
            InitializeComponent();
            this.Loaded += VersionConfigsUC_Loaded;
        }

        private void VersionConfigsUC_Loaded(object sender, RoutedEventArgs e)
        {
            bool needsave = false;
            // Migrates the legacy flat list: when it has entries, the three per-renderer lists are
            // discarded and rebuilt from it alone, and a save follows so SaveVersionModel clears
            // VersionList and the split runs only once.
            if(ClientVersionConfigModel.VersionList != null && ClientVersionConfigModel.VersionList.Count > 0)
            {
                ClientVersionConfigModel.VrVersionList = new List<VersionConfigBaseVM>();
                ClientVersionConfigModel.CrVersionList = new List<VersionConfigBaseVM>();
                ClientVersionConfigModel.FsVersionList = new List<VersionConfigBaseVM>();
                foreach (var item in ClientVersionConfigModel.VersionList)
                {
                    // RenderName must be non-null here; matching is case-insensitive, so "VRay"
                    // goes to the Vr list, "CR" to the Cr list, and any other name, including an
                    // empty one, to the Fs list.
                    switch (item.RenderName.ToLower())
                    {
                        case "vray":
                        case "vr":
	                        ClientVersionConfigModel.VrVersionList.Add(item);
                            break;
                        case "corona":
                        case "cr":
	                        ClientVersionConfigModel.CrVersionList.Add(item);
                            break;
                        default:
	                        ClientVersionConfigModel.FsVersionList.Add(item);
                            break;
                    }
                }

                needsave = true;
            }
            // Loaded can fire more than once, so InitVersionList clears each collection before
            // copying the model's items into it.
            InitVersionList(ClientVersionConfigModel.VrVersionList, listvm_vr, lstVersionConfigs);
            InitVersionList(ClientVersionConfigModel.CrVersionList, listvm_cr, lstVersionConfigs_CR);
            InitVersionList(ClientVersionConfigModel.FsVersionList, listvm_fs, lstVersionConfigs_FS);
	        
            // The handlers are detached while IsChecked is set from the model, so loading the
            // stored value does not trigger a save.
            ckDefaultUsed.Checked -= CkDefaultUsed_Checked;
            ckDefaultUsed.Unchecked -= CkDefaultUsed_Checked;
            ckDefaultUsed.IsChecked = ClientVersionConfigModel.UsedConfig;
            ckDefaultUsed.Checked += CkDefaultUsed_Checked;
            ckDefaultUsed.Unchecked += CkDefaultUsed_Checked;

            if (needsave)
            {
                SaveVersion();
            }
        }

        /// <summary>
        /// Copies each model entry into a new VersionConfigVM; PluginList is assigned by reference,
        /// so the view item and the model entry share that collection.
        /// </summary>
        private void InitVersionList(List<VersionConfigBaseVM> versionlist,  ObservableCollection<VersionConfigVM> listvm, ListBox listConfigs)
        {
            listvm.Clear();
            foreach (var item in versionlist)
            {
                listvm.Add(new VersionConfigVM
                {
                    SoftVersion = item.SoftVersion,
                    PluginList = item.PluginList,
                    RenderName = item.RenderName,
                    RenderVersion = item.RenderVersion,
                });
            }
            listConfigs.ItemsSource = listvm;
        }

        private void CkDefaultUsed_Checked(object sender, RoutedEventArgs e)
        {
            SaveVersion();
        }

        private void AddNewBtn_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets all three collections; on acceptance its CurrentVM goes into the
            // collection that matches its renderer name, at the end.
            var addOrEditWnd = new AddOrEditVersionConfigWnd();
            addOrEditWnd.Owner = Window.GetWindow(this);
            addOrEditWnd.RawList = new List<ObservableCollection<VersionConfigVM>>
            { listvm_cr, listvm_fs, listvm_vr, };
            if (addOrEditWnd.ShowDialog() == true)
            {
                var list = GetListVM(addOrEditWnd.CurrentVM.RenderName);
                list.Add(addOrEditWnd.CurrentVM);
                UpdateListVM(list);
                SaveVersion();
            }
        }

        /// <summary>
        /// Writes the Update property of every item in the given collection; each add, move and
        /// removal calls it on every collection it changed.
        /// </summary>
        private void UpdateListVM(ObservableCollection<VersionConfigVM> listvm)
        {
            var i = 0;
            foreach (var item in listvm)
            {
                item.Update = i.ToString();
            }
        }
        /// <summary>
        /// Uses the same case-insensitive mapping as the Loaded migration, so an item is always
        /// looked up in the collection it was sorted into; a null name throws.
        /// </summary>
        private ObservableCollection<VersionConfigVM> GetListVM(string rendername)
        {
            switch (rendername.ToLower())
            {
                case "corona":
                case "cr":
                   return listvm_cr;
                case "vray":
                case "vr":
	                return listvm_vr;

                default:
                    return listvm_fs;
            }
        }

        private void ChangeBtn_Click(object sender, RoutedEventArgs e)
        {
            var addOrEditWnd = new AddOrEditVersionConfigWnd();
            // CurrentVM is the very object held in the list, so edits made through the dialog act
            // on the list entry itself.
            addOrEditWnd.CurrentVM = (sender as Button).DataContext as VersionConfigVM;
            addOrEditWnd.RawList = new List<ObservableCollection<VersionConfigVM>>
            { listvm_cr, listvm_fs, listvm_vr, };
            addOrEditWnd.Owner = Window.GetWindow(this);
            // Captured before ShowDialog because the dialog may change RenderName, and the old
            // value is needed to find the collection that still holds the item.
            var oldrendername = addOrEditWnd.CurrentVM.RenderName;
            if (addOrEditWnd.ShowDialog() == true)
            {
                // When the renderer changes, the item moves to the front of the new renderer's
                // collection; otherwise it keeps its place and only a save follows.
                if (oldrendername != addOrEditWnd.CurrentVM.RenderName)
                {
                    var oldList = GetListVM(oldrendername);
                    oldList.Remove(addOrEditWnd.CurrentVM);
                    UpdateListVM(oldList);
	                
                    var newList = GetListVM(addOrEditWnd.CurrentVM.RenderName);
                    newList.Insert(0, addOrEditWnd.CurrentVM);
                    UpdateListVM(newList);
                }
	           
                SaveVersion();
            }
        }

        private void OnSetThisToDefault_Click(object sender, RoutedEventArgs e)
        {
            // The change runs only in the confirm handler; choosing cancel leaves the list and the
            // file untouched.
            MsgBoxEx.ShowMsg(this, "确定要设置为默认吗？", "提示",
                new List<MsgHandler>
                {
                    new MsgHandler("确定", () =>
                    {
                        var item = (sender as Button).DataContext as VersionConfigVM;
                        var list = GetListVM(item.RenderName);
                        // Removing then inserting at index 0 moves the item to the front of its
                        // renderer's collection, which is the position this action assigns to the
                        // default.
                        list.Remove(item);
                        list.Insert(0, item);
                        UpdateListVM(list);
                        SaveVersion();
                    }),
                    new MsgHandler("取消"),
                });
        }

        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            MsgBoxEx.ShowMsg(this, "确定删除吗？", "提示",
                new List<MsgHandler>
                {
                    new MsgHandler("确定", () =>
                    {
                        var item = (sender as Button).DataContext as VersionConfigVM;
                        // The collection is found by the item's current RenderName, which matches
                        // where ChangeBtn_Click last placed it.
                        var list = GetListVM(item.RenderName);
                        list.Remove(item);
                        UpdateListVM(list);
                        SaveVersion();
                    }),
                    new MsgHandler("取消"),
                });
        }

	    /// <summary>
	    /// Projects the view items back to the base type, so Update is not written to the file.
	    /// </summary>
	    static List<VersionConfigBaseVM> BuildList(ObservableCollection<VersionConfigVM> listvm)
	    {
		    return listvm.Select(m =>
			    new VersionConfigBaseVM
			    {
				    PluginList = m.PluginList,
				    RenderName = m.RenderName,
				    RenderVersion = m.RenderVersion,
				    SoftVersion = m.SoftVersion
			    }).ToList();
	    }
        static void SaveVersionModel(ObservableCollection<VersionConfigVM> listvm_vr, ObservableCollection<VersionConfigVM> listvm_cr, ObservableCollection<VersionConfigVM> listvm_fs, bool check)
        {
            ClientVersionConfigModel.VrVersionList = BuildList(listvm_vr);
            ClientVersionConfigModel.CrVersionList = BuildList(listvm_cr);
            ClientVersionConfigModel.FsVersionList = BuildList(listvm_fs);
            // Clearing the legacy list here keeps the Loaded migration from running again on the
            // saved data.
            ClientVersionConfigModel.VersionList = null;
            ClientVersionConfigModel.UsedConfig = check;

            // The whole model, including UsedConfig, is serialized and overwrites the file on
            // every save.
            File.WriteAllText(verConfigFilename, JsonConvert.SerializeObject(ClientVersionConfigModel));
        }

        private void SaveVersion()
        {
			// A null checkbox state is saved as false.
			SaveVersionModel(listvm_vr, listvm_cr, listvm_fs, ckDefaultUsed.IsChecked.GetValueOrDefault());
        }
    }

    public class VersionConfigBaseVM : VmBase
    {
        string _SoftVersion_private;
        string _RenderName_private;
        string _RenderVersion_private;
        public string SoftVersion { get => _SoftVersion_private; set => Set(ref _SoftVersion_private, value); }
        public string RenderName { get => _RenderName_private; set => Set(ref _RenderName_private, value); }
        public string RenderVersion { get => _RenderVersion_private; set => Set(ref _RenderVersion_private, value); }
        /// <summary>
        /// A plain auto-property, so replacing the collection raises no change notification, unlike
        /// the three string properties above.
        /// </summary>
        public ObservableCollection<PluginVersionModel> PluginList { get; set; }
    }

    public class VersionConfigVM : VersionConfigBaseVM
    {
        public string Update { get => _Update_private; set => Set(ref _Update_private, value); }
        string _Update_private = string.Empty;
    }

    /// <summary>
    /// 版本配置对应的 云渲染插件的版本号模型
    /// </summary>
    public class PluginVersionModel
    {
        /// <summary>
        /// 插件名称
        /// </summary>
        public string PluginName { get; set; }
        /// <summary>
        /// 版本号
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gives a display form of name and version separated by one space, for example "Plugin
        /// 1.2".
        /// </summary>
        public override string ToString()
        {
            return PluginName + " " + Version;
        }
    }

    /// <summary>
    /// 客户端的版本配置model
    /// </summary>
    public class ClientVersionConfigModel
    {
        /// <summary>
        /// 是否使用了配置
        /// </summary>
        public bool UsedConfig { get; set; }

        /// <summary>
        /// Legacy flat list read only by the Loaded migration; every save sets it to null.
        /// </summary>
        public List<VersionConfigBaseVM> VersionList { get; set; }
        public List<VersionConfigBaseVM> VrVersionList { get; set; }
        public List<VersionConfigBaseVM> CrVersionList { get; set; }
        public List<VersionConfigBaseVM> FsVersionList { get; set; }
        
    }
}
