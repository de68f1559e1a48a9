/*
 * A dialog for adding or editing one version config: a software version, a main renderer and its
 * version, and a list of plugin versions that can include a second renderer. On load it fetches a
 * JSON config once per process, builds a tree from it (software version, then renderers and
 * plugins, then their versions), and InitData fills the software combo and attaches the handlers.
 * Selections cascade: software version feeds the renderer and plugin combos, renderer type feeds
 * renderer versions and rebuilds the second-renderer menu, and plugin feeds the wait list.
 * pluginVersionList collects the chosen entries, and OK writes everything into CurrentVM.
 */
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Pictures.Views.UCs;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Pictures.Views.Wnds
{
    /// <summary>
    /// AddOrEditVersionConfigWnd.xaml 的交互逻辑
    /// </summary>
    public partial class AddOrEditVersionConfigWnd : Window
    {
        /// <summary>
        /// Config keys found here become renderers and all other keys become plugins; case is
        /// ignored, so "VRay" counts as a renderer.
        /// </summary>
        private static readonly HashSet<string> RenderNameHashSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "vray", "corona", "fstorm", "octane", "redshift", "arnold"
        };

        public AddOrEditVersionConfigWnd()
        {
            InitializeComponent();
            // Loading waits for Loaded, so the caller can set CurrentVM after construction and
            // before the window is shown.
            Loaded += AddOrEditVersionConfigWnd_Loaded;
        }

        /// <summary>
        /// Null when adding. When editing, it supplies the initial selections. After OK it holds
        /// the result, either newly created or updated in place.
        /// </summary>
        public VersionConfigVM CurrentVM { get; set; } = null;
        public List<ObservableCollection<VersionConfigVM>> RawList { get; set; } = null;

        /// <summary>
        /// Static, so only a window that finds it null fetches the config; later windows reuse it.
        /// A failed fetch stores an empty list, which later windows reuse as well.
        /// </summary>
        private static List<SoftTreeItem> SoftVersionList = null;

        private void AddOrEditVersionConfigWnd_Loaded(object sender, RoutedEventArgs e)
        {
            if (SoftVersionList == null)
            {
                GetSoftTreeItem getSoftTreeItem = new GetSoftTreeItem();
                // The handler passes all of its UI work through Dispatcher.Invoke.
                getSoftTreeItem.Complated += GetSoftTreeItem_Complated;
                getSoftTreeItem.Start();
            }
            else
            {
                InitData();
            }
        }

        /// <summary>
        /// Handlers are attached after the software items are added, and in edit mode each
        /// selection made below runs through them. The 200 ms waits separate one cascade step from
        /// the next.
        /// </summary>
        private async void InitData()
        {
            foreach (var item in SoftVersionList)
            {
                // Content holds the version text that edit mode and OK compare against. Tag holds
                // the SoftTreeItem that the selection handlers read back.
                comSoftVersion.Items.Add(new ComboBoxItem()
                {
                    Content = item.Version,
                    Tag = item,
                });
            }
            comSoftVersion.SelectionChanged += ComSoftVersion_SelectionChanged;

            lstSelected.ItemsSource = pluginVersionList;
            comRenderType.SelectionChanged += ComRenderType_SelectionChanged;
            comPlugin.SelectionChanged += ComPlugin_SelectionChanged;
            comRenderVersion.SelectionChanged += ComRenderVersion_SelectionChanged;

            if (CurrentVM != null)
            {
                //软件版本
                foreach (ComboBoxItem ci in comSoftVersion.Items)
                {
                    // If no item matches, comRenderType.ItemsSource stays null and the check below
                    // ends the method without loading CurrentVM's plugins.
                    if (ci.Content as string == CurrentVM.SoftVersion)
                    {
                        ci.IsSelected = true;
                        break;
                    }
                }
                await Task.Delay(200);
                //渲染器版本
                List<PluginTreeItem> renderListVm
                    = comRenderType.ItemsSource as List<PluginTreeItem>;
                if (renderListVm is null)
                {
                    return;
                }
                for (int i = 0; i < renderListVm.Count; i++)
                {
                    if (renderListVm[i].Name == CurrentVM.RenderName)
                    {
                        // Setting the index runs ComRenderType_SelectionChanged. That fills
                        // comRenderVersion and removes any entry with this renderer's name from
                        // the list then in use.
                        comRenderType.SelectedIndex = i;
                        await Task.Delay(200);
                        for (int j = 0; j < renderListVm[i].VersionList.Count; j++)
                        {
                            if (renderListVm[i].VersionList[j].Version == CurrentVM.RenderVersion)
                            {
                                comRenderVersion.SelectedIndex = j;
                                break;
                            }
                        }
                        break;
                    }
                }
                // The copy is taken after the renderer selection, so the removal above works on
                // the old list and leaves the loaded entries alone. Edits change only the copy
                // until OK writes them back.
                lstSelected.ItemsSource = pluginVersionList = new ObservableCollection<PluginVersionModel>(CurrentVM.PluginList);
            }
        }

        
        /// <summary>
        /// 渲染器版本更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComRenderVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Refills the plugin combo from the selected software version. With nothing selected,
            // null?.Count > 0 evaluates to false and the combo is disabled.
            SoftTreeItem selectedVersion = (comSoftVersion.SelectedItem as ComboBoxItem)?.Tag as SoftTreeItem;
            comPlugin.ItemsSource = selectedVersion?.PluginList;
            comPlugin.IsEnabled = selectedVersion?.PluginList?.Count > 0;
        }

        private void GetSoftTreeItem_Complated(object? sender, ApiEventArgs<ApiResultBasic<string>> e)
        {
            try
            {
                // A missing or unsuccessful result stores an empty list and shows the server's
                // message, or a default one.
                if (e.ResultData == null || !e.ResultData.IsSuccess())
                {
                    SoftVersionList = new List<SoftTreeItem>();
                    Dispatcher.Invoke(() =>
                    {
                        this.ShowMsg(e.ResultData?.GetErrorMsg() ?? "获取渲染环境配置失败");
                    });
                    return;
                }

                SoftVersionList = BuildSoftTreeItems(e.ResultData.Data);
                // An empty tree shows a message but skips InitData, so the combos stay empty and
                // no handlers are attached.
                if (SoftVersionList.Count == 0)
                {
                    Dispatcher.Invoke(() =>
                    {
                        this.ShowMsg("渲染环境配置为空");
                    });
                    return;
                }

                Dispatcher.Invoke(InitData);
            }
            catch
            {
                SoftVersionList = new List<SoftTreeItem>();
                Dispatcher.Invoke(() =>
                {
                    this.ShowMsg("解析渲染环境配置失败");
                });
            }
        }

        /// <summary>
        /// Expects software family → software version → plugin name → {enabled, versions}. For
        /// example,
        /// {"3dsmax":{"2020":{"vray":{"enabled":true,"versions":["5.0"]},"forest":{"enabled":true,"versions":["7"]}}}}
        /// yields one item "2020" with RenderList [vray] and PluginList [forest].
        /// </summary>
        private static List<SoftTreeItem> BuildSoftTreeItems(string configJson)
        {
            if (string.IsNullOrWhiteSpace(configJson))
            {
                return new List<SoftTreeItem>();
            }

            Dictionary<string, Dictionary<string, Dictionary<string, PluginJsonItem>>>? root
                = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Dictionary<string, PluginJsonItem>>>>(configJson);
            if (root == null || root.Count == 0)
            {
                return new List<SoftTreeItem>();
            }

            // When no key matches, FirstOrDefault returns a default pair whose Value is null, so
            // control falls through to the first group.
            Dictionary<string, Dictionary<string, PluginJsonItem>>? maxGroup = root
                .FirstOrDefault(m => string.Equals(m.Key, "3dsmax", StringComparison.OrdinalIgnoreCase))
                .Value;
            if (maxGroup == null)
            {
                maxGroup = root.Values.FirstOrDefault();
            }
            if (maxGroup == null)
            {
                return new List<SoftTreeItem>();
            }

            // Versions are sorted as text, so "10" comes before "9". Software versions without any
            // enabled renderer are dropped.
            return maxGroup
                .OrderBy(m => m.Key, StringComparer.OrdinalIgnoreCase)
                .Select(BuildSoftTreeItem)
                .Where(m => m.RenderList != null && m.RenderList.Count > 0)
                .ToList();
        }

        private static SoftTreeItem BuildSoftTreeItem(KeyValuePair<string, Dictionary<string, PluginJsonItem>> softItem)
        {
            // Keeps only entries that are enabled and have at least one version. The
            // case-insensitive comparer makes ToDictionary throw when two keys differ only in
            // case.
            Dictionary<string, PluginJsonItem> softPluginDic = (softItem.Value ?? new Dictionary<string, PluginJsonItem>())
                .Where(m => m.Value != null && m.Value.Enabled && m.Value.Versions != null && m.Value.Versions.Count > 0)
                .ToDictionary(m => m.Key, m => m.Value, StringComparer.OrdinalIgnoreCase);

            List<PluginTreeItem> pluginList = softPluginDic
                .Where(m => !IsRenderName(m.Key))
                .OrderBy(m => m.Key, StringComparer.OrdinalIgnoreCase)
                .Select(BuildPluginTreeItem)
                .ToList();

            // Every version of every renderer here shares the same pluginList reference.
            List<PluginTreeItem> renderList = softPluginDic
                .Where(m => IsRenderName(m.Key))
                .OrderBy(m => m.Key, StringComparer.OrdinalIgnoreCase)
                .Select(m => new PluginTreeItem()
                {
                    Name = m.Key,
                    VersionList = (m.Value.Versions ?? new List<string>())
                        .OrderBy(v => v, StringComparer.OrdinalIgnoreCase)
                        .Select(v => new PluginVersionItem()
                        {
                            Version = v,
                            PluginList = pluginList
                        }).ToList()
                }).ToList();

            return new SoftTreeItem()
            {
                Version = softItem.Key,
                PluginList = pluginList,
                RenderList = renderList
            };
        }

        /// <summary>
        /// Unlike renderer versions, plugin versions leave PluginList null.
        /// </summary>
        private static PluginTreeItem BuildPluginTreeItem(KeyValuePair<string, PluginJsonItem> pluginItem)
        {
            return new PluginTreeItem()
            {
                Name = pluginItem.Key,
                VersionList = (pluginItem.Value?.Versions ?? new List<string>())
                    .OrderBy(v => v, StringComparer.OrdinalIgnoreCase)
                    .Select(v => new PluginVersionItem()
                    {
                        Version = v
                    }).ToList()
            };
        }

        private static bool IsRenderName(string pluginName)
        {
            // A null name is checked as an empty string, which is not in the set.
            return RenderNameHashSet.Contains(pluginName ?? string.Empty);
        }

        private void ShowRender2Select_Click(object sender, EventArgs e)
        {
            // Opens the second-renderer menu that ComRenderType_SelectionChanged builds.
            cmRender2.IsOpen = true;
        }

        /// <summary>
        /// 版本更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComSoftVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no software version selected, both dependent combos are cleared and disabled.
            if (comSoftVersion.SelectedIndex == -1)
            {
                comRenderType.ItemsSource = null;
                comPlugin.ItemsSource = null;
                comPlugin.IsEnabled = false;
                comRenderType.IsEnabled = false;
                return;
            }
            SoftTreeItem selectedVersion = (comSoftVersion.SelectedItem as ComboBoxItem).Tag as SoftTreeItem;
            comRenderType.ItemsSource = selectedVersion.RenderList;
            comPlugin.ItemsSource = selectedVersion.PluginList;
            comPlugin.IsEnabled = selectedVersion.PluginList != null && selectedVersion.PluginList.Count > 0;
            comRenderType.IsEnabled = true;
        }

        /// <summary>
        /// 插件更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComPlugin_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comPlugin.SelectedIndex == -1)
            {
                lstWaitList.ItemsSource = null;
                return;
            }
            PluginTreeItem plugin = comPlugin.SelectedItem as PluginTreeItem;
            // Tag carries the plugin name, because PluginUsed_Click gets only a version from its
            // button.
            lstWaitList.Tag = plugin.Name;
            lstWaitList.ItemsSource = plugin.VersionList;
        }

        /// <summary>
        /// 插件版本移除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PluginRemove_Click(object sender, RoutedEventArgs e)
        {
            PluginVersionModel curItem = (sender as Button).DataContext as PluginVersionModel;
            // The entry is removed only when the confirm button's callback runs; cancel leaves the
            // list as it is.
            this.ShowMsg($"确定要移除 {curItem.PluginName} {curItem.Version} 吗？", "",
                new List<MsgHandler>()
                {
                                new MsgHandler("移除",()=>
                                {
                                    pluginVersionList.Remove(curItem);
                                }),
                                new MsgHandler("取消"),
                });
        }

        /// <summary>
        /// 插件使用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PluginUsed_Click(object sender, RoutedEventArgs e)
        {
            // The DataContext is a PluginVersionItem from lstWaitList, read through its base type.
            // An existing entry for the same plugin is replaced at its position, so [forest 1.0,
            // vray 5] with forest 2.0 becomes [forest 2.0, vray 5]. A plugin not in the list is
            // appended.
            VersionItemModel curItem = (sender as Button).DataContext as VersionItemModel;
            string pluginName = lstWaitList.Tag as string;
            int i = 0;
            foreach (var pvItem in pluginVersionList)
            {
                if (pvItem.PluginName == pluginName)
                {
                    pluginVersionList.RemoveAt(i);
                    pluginVersionList.Insert(i, new PluginVersionModel()
                    {
                        PluginName = pluginName,
                        Version = curItem.Version
                    });
                    // Returning right after changing the collection keeps the foreach from
                    // advancing over a modified ObservableCollection, which would throw.
                    return;
                }
                i++;
            }
            pluginVersionList.Add(new PluginVersionModel() { PluginName = pluginName, Version = curItem.Version });
        }

        /// <summary>
        /// The chosen plugin and second-renderer versions shown in lstSelected. InitData may swap
        /// in a copy of CurrentVM.PluginList.
        /// </summary>
        ObservableCollection<PluginVersionModel>? pluginVersionList = new ObservableCollection<PluginVersionModel>();
        /// <summary>
        /// 渲染器类型更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComRenderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comRenderType.SelectedIndex == -1)
            {
                comRenderVersion.ItemsSource = null;
                comRenderVersion.IsEnabled = false;
                return;
            }

            PluginTreeItem curSelect = comRenderType.SelectedItem as PluginTreeItem;
            comRenderVersion.ItemsSource = curSelect.VersionList;
            comRenderVersion.IsEnabled = true;

            //第二个渲染器支持
            RemoveRender2FromList(curSelect.Name);
            cmRender2.Items.Clear();
            foreach (PluginTreeItem r in comRenderType.ItemsSource)
            {
                if (r.Name == curSelect.Name)
                {
                    // The main renderer is listed but disabled, so it cannot be picked as its own
                    // second renderer.
                    cmRender2.Items.Add(new MenuItem()
                    {
                        IsEnabled=false,
                        Header=r.Name+"[主]",
                    });
                }
                else
                {
                    // Each other renderer becomes a submenu with one clickable item per version.
                    MenuItem mi = new MenuItem()
                    {
                        Header = r.Name,
                    };
                    foreach (PluginVersionItem pvi in r.VersionList)
                    {
                        MenuItem vmi = new MenuItem()
                        {
                            Header = pvi.Version,
                            Tag = r.Name,//保存渲染器名称
                        };
                        vmi.Click += Vmi_Click;
                        mi.Items.Add(vmi);
                    }
                    cmRender2.Items.Add(mi);
                }
            }
        }

        /// <summary>
        /// Removes only the first entry with this name and stops.
        /// </summary>
        private void RemoveRender2FromList(string renderType)
        {
            for (int i = 0; i < pluginVersionList.Count; i++)
            {
                if (pluginVersionList[i].PluginName == renderType)
                {
                    pluginVersionList.RemoveAt(i);
                    return;
                }
            }
        }

        private void Vmi_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            string name = mi.Tag as string;
            string version = mi.Header as string;
            // Any earlier version of this renderer is removed first, then the new one goes to the
            // end; [vray 5, forest 7] with vray 6 becomes [forest 7, vray 6].
            RemoveRender2FromList(name);
            pluginVersionList.Add(new PluginVersionModel()
            {
                PluginName = name,
                Version = version,
            });
        }

        /// <summary>
        /// 点击确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // Plugins are optional, but the software version, renderer and renderer version must
            // all be chosen.
            if (comRenderType.SelectedIndex == -1
                || comRenderVersion.SelectedIndex == -1
                || comSoftVersion.SelectedIndex == -1)
            {
                this.ShowMsg("请选择必选的MAX、渲染器及版本");
                return;
            }
            string softVersion = (comSoftVersion.SelectedItem as ComboBoxItem).Content as string;
            string renderName = (comRenderType.SelectedItem as PluginTreeItem).Name;
            // comRenderVersion holds PluginVersionItem objects, read here through their base type.
            string renderVersion = (comRenderVersion.SelectedItem as VersionItemModel).Version;
            if (CurrentVM == null)
            {
                //最终返回的值
                CurrentVM = new VersionConfigVM()
                {
                    SoftVersion = softVersion,
                    RenderName = renderName,
                    RenderVersion = renderVersion,
                    PluginList = pluginVersionList,
                };
            }
            else
            {
                CurrentVM.SoftVersion = softVersion;
                CurrentVM.RenderName = renderName;
                CurrentVM.RenderVersion = renderVersion;
                // The existing PluginList collection is refilled in place rather than replaced.
                CurrentVM.PluginList.Clear();
                foreach (PluginVersionModel p in pluginVersionList)
                {
                    CurrentVM.PluginList.Add(p);
                }
            }
            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // caller.
            DialogResult = true;
        }
    }
    #region 模型
    /// <summary>
    /// 版本模型
    /// </summary>
    public class VersionItemModel
    {
        /// <summary>
        /// 版本号
        /// </summary>
        public string Version { get; set; }
    }
    /// <summary>
    /// 软件版本模型
    /// </summary>
    public class SoftTreeItem : VersionItemModel
    {
        /// <summary>
        /// 渲染器集合
        /// </summary>
        public List<PluginTreeItem> RenderList { get; set; }
        /// <summary>
        /// 插件集合
        /// </summary>
        public List<PluginTreeItem> PluginList { get; set; }
    }

    /// <summary>
    /// 插件版本模型
    /// </summary>
    public class PluginVersionItem : VersionItemModel
    {
        /// <summary>
        /// 该插件支持的插件集合
        /// </summary>
        public List<PluginTreeItem> PluginList { get; set; }
    }

    /// <summary>
    /// Describes both renderers and plugins: a name plus its sorted versions.
    /// </summary>
    public class PluginTreeItem
    {
        /// <summary>
        /// 插件名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 插件版本集合
        /// </summary>
        public List<PluginVersionItem> VersionList { get; set; }
    }

    /// <summary>
    /// The request asks the host for the JSON file at the path given in SendData.
    /// </summary>
    public class GetSoftTreeItem : ApiBasicItemJson<string, GetSoftTreeRequestModel>
    {
        public GetSoftTreeItem()
        {
            Url = $"api/v1/quavera/task/json/get";
            Host = GARLEZO.Renders.Services.App.ConstText.DefaultAliyunHost;
            SendData = new GetSoftTreeRequestModel()
            {
                Filepath = "/plugin_setup/plugin_data_picture.json"
            };
        }
    }
    public class GetSoftTreeRequestModel
    {
        /// <summary>
        /// Sent under the JSON key "filepath".
        /// </summary>
        [JsonProperty("filepath")]
        public string Filepath { get; set; }
    }

    /// <summary>
    /// 插件JSON节点
    /// </summary>
    public class PluginJsonItem
    {
        /// <summary>
        /// 是否启用
        /// </summary>
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }
        /// <summary>
        /// 支持版本列表
        /// </summary>
        [JsonProperty("versions")]
        public List<string> Versions { get; set; }
    }
    #endregion 模型
}
