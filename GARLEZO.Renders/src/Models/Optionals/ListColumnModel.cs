/*
 * Serializable UI layout settings. They cover column widths, visibility and headers grouped under
 * a list name, the main window's position, size and state, and two string-to-string lookup maps.
 * The types only nest inside UIConfigs and hold no logic.
 */
using System.Collections.Generic;
using System.Windows;

namespace GARLEZO.Renders.Models.Optionals
{
    public class ListColumnModel
    {
        public double Width { get; set; }
        public bool Show { get; set; }
        public string Header { get; set; }
    }

    public class ListViewModel
    {
        public List<ListColumnModel> Columns { get; set; }
        public string Name { get; set; }
    }

    public class MainWndModel
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        /// <summary>
        /// Stored as the WPF enum, so Normal, Minimized or Maximized is restored together with the
        /// bounds above.
        /// </summary>
        public WindowState WindowState { get; set; }
    }
    public class UIConfigs
    {
        /// <summary>
        /// 顶部菜单列表宽度
        /// </summary>
        public List<ListViewModel> ListViewModels { set; get; }

        /// <summary>
        /// 主窗口的
        /// </summary>
        public MainWndModel MainWndModel { get; set; }

        /// <summary>
        /// 状态译码
        /// </summary>
        public Dictionary<string, string> FlagMap { get; set; }
        /// <summary>
        /// 渲染参数译码
        /// </summary>
        public Dictionary<string, string> PropertyMap { get; set; }

    }
}
