/*
 * Lets the user pick a software version, a main renderer and its version, plus optional secondary
 * renderers and plugins with versions, then writes the choice into CurrentVM on OK. The option
 * tree is fetched through GetSoftTreeItem, converted into SoftTreeItem, PluginTreeItem and
 * PluginVersionItem levels, and cached in a static list shared by later windows. Each combo box's
 * SelectionChanged handler fills the next level's ItemsSource, so choices cascade from software to
 * renderer to renderer version to plugin. Picked plugins and secondary renderers gather in
 * pluginVersionList, where a new pick replaces an existing entry of the same name.
 */
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Pictures.Views.UCs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Pictures.Views.Wnds
{
    /// <summary>
    /// AddOrEditVersionConfig.xaml 的交互逻辑
    /// </summary>
    public partial class AddOrEditVersionConfigWnd : Window
    {
        /// <summary>
        /// Entry being edited. When it is null the window is in add mode, and OkBtn_Click assigns a
        /// newly built VersionConfigVM here.
        /// </summary>
        public VersionConfigVM CurrentVM { get; set; }
        public List<System.Collections.ObjectModel.ObservableCollection<VersionConfigVM>> RawList { get; set; }

        public AddOrEditVersionConfigWnd()
        {
            InitializeComponent();
            Loaded += AddOrEditVersionConfigWnd_Loaded;
        }



        /// <summary>
        /// Secondary renderers and plugins chosen so far, shown in lstSelected. In edit mode
        /// InitData swaps in a copy of CurrentVM.PluginList, so the handlers always go through this
        /// field.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<PluginVersionModel> pluginVersionList = new System.Collections.ObjectModel.ObservableCollection<PluginVersionModel>();
        /// <summary>
        /// Static, so once a response with data has been cached, later windows skip the request and
        /// go straight to InitData.
        /// </summary>
        static List<SoftTreeItem> SoftVersionList;
        private void AddOrEditVersionConfigWnd_Loaded(object sender, RoutedEventArgs e)
        {
            if (SoftVersionList == null)
            {
                GetSoftTreeItem item = new GetSoftTreeItem();
                item.Complated += GetSoftTreeItem_Complated;
                item.Start();
            }
            else InitData();
        }
        /// <summary>
        /// Fills the software combo from the cache and wires the cascade handlers. In edit mode it
        /// also replays the saved selections one level at a time.
        /// </summary>
        private async void InitData()
        {
            foreach (var item in SoftVersionList)
                comSoftVersion.Items.Add(new ComboBoxItem() { Content = item.Version, Tag = item });
            comSoftVersion.SelectionChanged += ComSoftVersion_SelectionChanged;
            lstSelected.ItemsSource = pluginVersionList;
            comRenderType.SelectionChanged += ComRenderType_SelectionChanged;
            comPlugin.SelectionChanged += ComPlugin_SelectionChanged;
            comRenderVersion.SelectionChanged += ComRenderVersion_SelectionChanged;
            if (CurrentVM != null)
            {
                //先选soft version
                foreach (ComboBoxItem cbi in comSoftVersion.Items)
                {
                    if (cbi.Content as string == CurrentVM.SoftVersion)
                    {
                        cbi.IsSelected = true;
                        break;
                    }
                }
                // Selecting the software item runs ComSoftVersion_SelectionChanged, which assigns
                // the comRenderType.ItemsSource read below. A pause is placed between each
                // cascading step before the next level is read.
                await Task.Delay(200);
                //选渲染器
                var renderListVm = comRenderType.ItemsSource as List<PluginTreeItem>;
                // With no renderer list, the method returns before the saved plugins are copied,
                // so pluginVersionList stays empty.
                if (renderListVm == null) return;
                for (int i = 0; i < renderListVm.Count; i++)
                {
                    if (renderListVm[i].Name == CurrentVM.RenderName)
                    {
                        // This runs ComRenderType_SelectionChanged, which fills comRenderVersion
                        // with this renderer's versions and rebuilds the secondary-renderer menu.
                        comRenderType.SelectedIndex = i;
                        await Task.Delay(200);
                        for (int j1 = 0; j1 < renderListVm[i].VersionList.Count; j1++)
                        {
                            if (renderListVm[i].VersionList[j1].Version == CurrentVM.RenderVersion)
                            {
                                comRenderVersion.SelectedIndex = j1;
                                break;
                            }
                        }
                        break;
                    }
                }
                //渲染2和插件
                lstSelected.ItemsSource = pluginVersionList = new System.Collections.ObjectModel.ObservableCollection<PluginVersionModel>(CurrentVM.PluginList);
            }
        }


        /// <summary>
        /// A chosen renderer version supplies the plugins offered in comPlugin. No selection
        /// empties and disables it.
        /// </summary>
        private void ComRenderVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comRenderVersion.SelectedIndex == -1)
            {
                comPlugin.ItemsSource = null;
                comPlugin.IsEnabled = false;
            }
            else
            {
                var rendertag = comRenderVersion.SelectedItem as PluginVersionItem;
                comPlugin.ItemsSource = rendertag.PluginList;
                comPlugin.IsEnabled = true;
            }
        }


        /// <summary>
        /// Converts the nested TreeItemModel response into the cache and then builds the controls.
        /// Only the first dictionary value is read, and every level is sorted by its Value string
        /// with string comparison.
        /// </summary>
        private void GetSoftTreeItem_Complated(object sender, ApiEventArgs<ApiResultBasic<Dictionary<string, List<TreeItemModel>>>> e)
        {
            var softVersionList = new List<SoftTreeItem>();
            // Nothing is cached when the response carries no data, so the next open requests again.
            if (e.ResultData?.Data == null || e.ResultData.Data.Count == 0 || e.ResultData.Data.Values.First() == null) return;
            var softList = e.ResultData.Data.Values.First();
            softList.Sort((l, r) => l.Value.CompareTo(r.Value));
            // A node is kept only if its child list is non-null: a software version needs
            // renderers, a renderer needs versions, a renderer version needs plugins, and a plugin
            // needs versions. A non-null but empty list still counts.
            foreach (var item in softList)
            {
                var st = new SoftTreeItem() { Version = item.Value, RenderList = new List<PluginTreeItem>() };
                if (item.Next != null)
                {
                    item.Next.Sort((l, r) => l.Value.CompareTo(r.Value));
                    foreach (var plugin in item.Next)
                    {
                        var pti = new PluginTreeItem() { Name = plugin.Value, VersionList = new List<PluginVersionItem>() };
                        if (plugin.Next != null)
                        {
                            plugin.Next.Sort((l, r) => l.Value.CompareTo(r.Value));
                            foreach (var vitem in plugin.Next)
                            {
                                var pv = new PluginVersionItem() { Version = vitem.Value, PluginList = new List<PluginTreeItem>() };
                                if (vitem.Next != null)
                                {
                                    vitem.Next.Sort((l, r) => l.Value.CompareTo(r.Value));
                                    foreach (var plugin2 in vitem.Next)
                                    {
                                        var pti2 = new PluginTreeItem() { Name = plugin2.Value, VersionList = new List<PluginVersionItem>() };
                                        if (plugin2.Next != null)
                                        {
                                            plugin2.Next.Sort((l, r) => l.Value.CompareTo(r.Value));
                                            foreach (var vitem2 in plugin2.Next)
                                            {
                                                pti2.VersionList.Add(new PluginVersionItem() { Version = vitem2.Value });
                                            }
                                            pv.PluginList.Add(pti2);
                                        }
                                    }
                                    pti.VersionList.Add(pv);
                                }
                            }
                            st.RenderList.Add(pti);
                        }
                    }
                    softVersionList.Add(st);
                }
            }
            SoftVersionList = softVersionList;
            // InitData touches controls, so it runs through the window's Dispatcher.
            Dispatcher.Invoke(InitData);
        }


        /// <summary>
        /// 显示渲染2选项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowRender2Select_Click(object sender, EventArgs e)
        {
            // Opens the menu of other renderers that ComRenderType_SelectionChanged builds.
            cmRender2.IsOpen = true;
        }

        #region Combo相关
        #region Action
        /// <summary>
        /// comselect改变后可根据级联描述获取渲染器列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComSoftVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no software chosen, the renderer and plugin combos are cleared and disabled.
            // Otherwise the item's Tag, set in InitData, supplies the renderers.
            if (comSoftVersion.SelectedIndex == -1)
            {
                comRenderType.ItemsSource = null;
                comPlugin.ItemsSource = null;
                comPlugin.IsEnabled = false;
                comRenderType.IsEnabled = false;
                return;
            }
            var softtag = (comSoftVersion.SelectedItem as ComboBoxItem).Tag as SoftTreeItem;
            comRenderType.ItemsSource = softtag.RenderList;
            comRenderType.IsEnabled = true;
        }

        /// <summary>
        /// 比如选了Vray后，就出现vray的所有版本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComPlugin_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // lstWaitList.Tag keeps the plugin name, so PluginUsed_Click can pair it with the
            // version button pressed in that list.
            if (comPlugin.SelectedIndex == -1)
                lstWaitList.ItemsSource = null;
            else
            {
                var tag = comPlugin.SelectedItem as PluginTreeItem;
                lstWaitList.Tag = tag.Name;
                lstWaitList.ItemsSource = tag.VersionList;
            }
        }

        /// <summary>
        /// 移除插件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PluginRemove_Click(object sender, RoutedEventArgs e)
        {
            var im = (sender as Button).DataContext as PluginVersionModel;
            // Removal happens only in the confirm button's callback, and the cancel button has a
            // null handler.
            MsgBoxEx.ShowMsg(this, $"确定要移除 {im.PluginName} {im.Version} 吗？", "", new List<MsgHandler>() { new MsgHandler("移除", () => { pluginVersionList.Remove(im); }), new MsgHandler("取消", null) });

        }

        /// <summary>
        /// Replaces the first entry with the same plugin name in place, keeping its position. For
        /// example, with [A 1.0, B 2.0], choosing B 3.0 gives [A 1.0, B 3.0], while choosing C 1.0
        /// appends C.
        /// </summary>
        private void PluginUsed_Click(object sender, RoutedEventArgs e)
        {
            var w_im = (sender as Button).DataContext as VersionItemModel;
            var w_p = lstWaitList.Tag as string;
            int index = 0;
            foreach (var item in pluginVersionList)
            {
                if (item.PluginName == w_p)
                {
                    pluginVersionList.RemoveAt(index);
                    pluginVersionList.Insert(index, new PluginVersionModel() { PluginName = w_p, Version = w_im.Version });
                    return;
                }
                index++;
            }
            //如果没找到，就添加一个
            pluginVersionList.Add(new PluginVersionModel() { PluginName = w_p, Version = w_im.Version });
        }

        /// <summary>
        /// 改变渲染器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComRenderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comRenderType.SelectedIndex == -1)
            {
                comRenderVersion.ItemsSource = null;
                comRenderVersion.IsEnabled = false;
            }
            else
            {
                var rendertag = comRenderType.SelectedItem as PluginTreeItem;
                comRenderVersion.ItemsSource = rendertag.VersionList;
                comRenderVersion.IsEnabled = true;
                // The renderer now used as main is dropped from the secondary list, so it is not
                // listed twice.
                RemoveRender2FromList(rendertag.Name);
                //重新生成渲染器
                cmRender2.Items.Clear();
                // Rebuilds the secondary menu from all renderers of the chosen software. The main
                // renderer appears disabled with a [主] suffix, and every other renderer gets a
                // submenu of its versions whose Tag carries the renderer name for Vmi_Click.
                foreach (PluginTreeItem item in comRenderType.ItemsSource)
                {
                    if (item.Name == rendertag.Name)
                    {
                        cmRender2.Items.Add(new MenuItem() { IsEnabled = false, Header = item.Name + "[主]" });//添加主渲染器
                    }
                    else
                    {
                        MenuItem mi = new MenuItem() { Header = item.Name };
                        foreach (var v in item.VersionList)
                        {
                            var vmi = new MenuItem() { Header = v.Version, Tag = item.Name };
                            vmi.Click += Vmi_Click;
                            mi.Items.Add(vmi);
                        }
                        cmRender2.Items.Add(mi);
                    }
                }
            }
        }

        /// <summary>
        /// Stops after the first entry with that name.
        /// </summary>
        void RemoveRender2FromList(string renderType)
        {
            for (int i = 0; i < pluginVersionList.Count; i++)
            {
                if (pluginVersionList[i].PluginName == renderType)
                {
                    pluginVersionList.RemoveAt(i);
                    break;
                }
            }
        }

        private void Vmi_Click(object sender, RoutedEventArgs e)
        {
            var vmi = sender as MenuItem;
            var rendername = vmi.Tag as string;
            var renderversion = vmi.Header as string;
            // Removes any entry for this renderer and then appends the new one, so unlike
            // PluginUsed_Click the entry moves to the end.
            RemoveRender2FromList(rendername);
            pluginVersionList.Add(new PluginVersionModel() { PluginName = rendername, Version = renderversion });
        }
        #endregion   
        #endregion


        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // Software, renderer and renderer version are required, and the plugin list may be
            // empty.
            if (comRenderType.SelectedIndex == -1 || comRenderVersion.SelectedIndex == -1 || comSoftVersion.SelectedIndex == -1)
            {
                MsgBoxEx.ShowMsg(this, "请选择必选的MAX、渲染器及版本");
                return;
            }
            var tag_soft = (comSoftVersion.SelectedItem as ComboBoxItem).Content as string;
            var tag_render = (comRenderType.SelectedItem as PluginTreeItem).Name;
            var tag_rendertag = (comRenderVersion.SelectedItem as VersionItemModel).Version;
            // In add mode the new model takes pluginVersionList itself. In edit mode the existing
            // PluginList instance is kept and refilled, so other references to it see the new
            // contents.
            if (CurrentVM == null)
                CurrentVM = new VersionConfigVM()
                {
                    SoftVersion = tag_soft,
                    RenderName = tag_render,
                    RenderVersion = tag_rendertag,
                    PluginList = pluginVersionList,
                };
            else
            {
                CurrentVM.SoftVersion = tag_soft;
                CurrentVM.RenderName = tag_render;
                CurrentVM.RenderVersion = tag_rendertag;
                CurrentVM.PluginList.Clear();
                foreach (var item in pluginVersionList)
                {
                    CurrentVM.PluginList.Add(item);
                }
            }

            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // caller.
            this.DialogResult = true;
        }
    }

    public class VersionItemModel
    {
        /// <summary>
        /// 版本
        /// </summary>
        public string Version { get; set; }
    }

    /// <summary>
    /// Software version node whose RenderList holds the renderers available for it.
    /// </summary>
    public class SoftTreeItem : VersionItemModel
    {
        public List<PluginTreeItem> RenderList { get; set; }
    }
    /// <summary>
    /// Renderer version node whose PluginList holds the plugins usable with it. Plugin version
    /// leaves are built without a PluginList, so it stays null.
    /// </summary>
    public class PluginVersionItem : VersionItemModel
    {
        public List<PluginTreeItem> PluginList { get; set; }

    }
    public class PluginTreeItem
    {
        public string Name { get; set; }
        /// <summary>
        /// 选项
        /// </summary>
        public List<PluginVersionItem> VersionList { get; set; }
    }
    /// <summary>
    /// Request for the option tree. The response maps keys to TreeItemModel lists, and the
    /// converter reads only the first value.
    /// </summary>
    public class GetSoftTreeItem : ApiBasicItemResultData<Dictionary<string, List<TreeItemModel>>>
    {
        public GetSoftTreeItem()
        {
            this.Url = "api/v1/quavera/task/plugin/tree/get";
        }

    }
    /// <summary>
    /// Response tree node, where Value is the label at each level and Next, when present, holds the
    /// children.
    /// </summary>
    public class TreeItemModel
    {
        public string Value { get; set; }
        public List<TreeItemModel> Next { get; set; }
    }
}
