/*
 * Builds a left navigation menu from group models and switches pages inside a separate content
 * panel when an entry is chosen. RebuildMenuGroup fills the stack panel sp with one header per
 * visible group, followed by that group's visible children. Each child's Visibility is bound to
 * its header's IsChecked, so a group's entries show and hide together. Checking a radio button
 * runs Cb_Checked, which shows the page of the matching type in ContentPanel, hides the others and
 * creates pages on first use. GotoRechargeUC reuses that path from outside, and the remaining
 * handlers drive the achievement badge, the zipped task button and two contact buttons.
 */
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Basic.Services.Third;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Models.MenuGroups;
using GARLEZO.Client.Views.Achievements;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// LeftMenuGroupUC.xaml 的交互逻辑
    /// </summary>
    [ContentProperty("MenuGroupList")]
    public partial class LeftMenuGroupUC : UserControl
    {
        /// <summary>
        /// Optional filter: when set, any child for which CalcHidden returns true is skipped during
        /// rebuild and does not count toward the group's shownCount.
        /// </summary>
        public IMenuItemModelHiddenCallback HiddenMenuItemCallback { get; set; }
        #region DependencyProperty

        /// <summary>
        /// Groups to render; ContentProperty makes this the XAML content, and the constructor gives
        /// each instance its own empty list because the registered default is null.
        /// </summary>
        public List<GroupItemModel> MenuGroupList
        {
            get { return (List<GroupItemModel>)GetValue(MenuGroupListProperty); }
            set { SetValue(MenuGroupListProperty, value); }
        }

        public static readonly DependencyProperty MenuGroupListProperty =
            DependencyProperty.Register("MenuGroupList", typeof(List<GroupItemModel>), typeof(LeftMenuGroupUC), new PropertyMetadata(null));


        /// <summary>
        /// 需要切换内容的，内容容器
        /// </summary>
        public Panel ContentPanel
        {
            get { return (Panel)GetValue(ContentPanelProperty); }
            set { SetValue(ContentPanelProperty, value); }
        }

        /// <summary>
        /// Pages created on demand are added here; Cb_Checked and AddChildrenContent use it
        /// directly, so it must be assigned before any menu radio button gets checked, including
        /// the default checked at the end of RebuildMenuGroup.
        /// </summary>
        public static readonly DependencyProperty ContentPanelProperty =
            DependencyProperty.Register("ContentPanel", typeof(Panel), typeof(LeftMenuGroupUC), new PropertyMetadata(null));
        #endregion

        public LeftMenuGroupUC()
        {
            InitializeComponent();
            MenuGroupList = new List<GroupItemModel>();
            // Removing before adding keeps exactly one subscription of this instance's handler on
            // the static FirstZipped event.
            ZippedTaskListWnd.FirstZipped -= ZippedTaskListWnd_FirstZipped;
            ZippedTaskListWnd.FirstZipped += ZippedTaskListWnd_FirstZipped;
        }

        /// <summary>
        /// Returns true when the item must be hidden: a null key always shows it, otherwise the
        /// item is hidden when the user's status for that key is false.
        /// </summary>
        private bool NoShowThis(string propKey, UserInfoModel user)
        {
            if (propKey == null) return false;
            return !user.GetPropKeyStatus(propKey);
        }

        /// <summary>
        /// 根据数据重新生成界面内容
        /// 目前只支持单级的级联
        /// </summary>
        public void RebuildMenuGroup()
        {
            // Only the menu controls are cleared; pages already in ContentPanel stay, so
            // Cb_Checked finds them again by type after a rebuild. A null list or user therefore
            // leaves an empty menu.
            sp.Children.Clear();
            // Collects the radio button to check once everything is built; checking it last fires
            // Cb_Checked so its page appears.
            ToggleButton defaultBtn = null;
            var user = Application.Current.GetApp().CurrentUser;
            if (MenuGroupList == null || user == null) return;
            foreach (var item in MenuGroupList)
            {
                ToggleButton header = null;
                if (item.Deleted) continue;
                if (NoShowThis(item.TestPropKey, user))
                    continue;

                // Three header kinds: a group with UCType is itself a page entry and can be the
                // default; one with ClickEvent only runs an action; any other group gets a check
                // box that only expands or collapses its children.
                if (item.UCType != null)
                {
                    header = new MenuItemRadioButton()
                    {
                        Content = item.Title,
                        ToolTip = item.Tooltip,
                        Tag = item.UCType,
                        Icon = item.Icon,
                    };
                    header.Checked += Cb_Checked;
                    if (defaultBtn == null)
                    {
                        defaultBtn = header;
                    }
                }
                else if (item.ClickEvent != null)
                {
                    header = new MenuItemRadioButton()
                    {
                        Content = item.Title,
                        ToolTip = item.Tooltip,
                        Icon = item.Icon,
                    };
                    // Marking the preview mouse-down as handled keeps the radio button from being
                    // checked, so a click runs the group's action without changing the selected
                    // page or toggling its children.
                    header.PreviewMouseLeftButtonDown += (ss, ee) =>
                    {
                        ee.Handled = true;
                        item.ClickEvent();
                    };

                }
                else
                {
                    header = new MenuGroupCheckBox()
                    {
                        Content = item.Title,
                        ToolTip = item.Tooltip,
                        Icon = item.Icon,
                    };
                }

                sp.Children.Add(header);



                // Counts children that pass both filters, even ones of a model type for which no
                // control gets created below.
                int shownCount = 0;
                foreach (var mi in item.Children)
                {

                    if (HiddenMenuItemCallback != null && HiddenMenuItemCallback.CalcHidden(mi)) continue;
                    if (NoShowThis(mi.TestPropKey, user))
                        continue;
                    shownCount++;
                    var ucItem = mi as MenuItem2UCModel;
                    if (ucItem != null)
                    {
                        var uctype = ucItem.UserControlType;
                        var cb = new MenuItemRadioButton()
                        {
                            Content = mi.Title,
                            ToolTip = mi.Tooltip,
                            Tag = uctype,
                            Icon = mi.Icon,
                            Tail = ucItem.Tail,
                        };
                        cb.Checked += Cb_Checked;
                        // The converter turns the header's IsChecked into this entry's Visibility,
                        // tying every child of the group to the header's state.
                        Binding bind = new Binding()
                        {
                            Path = new PropertyPath("IsChecked"),
                            Source = header,
                            Converter = new Basic.Converters.NoBoolean2VisibilityConverter(),
                        };
                        BindingOperations.SetBinding(cb, Button.VisibilityProperty,bind);
                        sp.Children.Add(cb);



                        // Default choice: if the last login is more than 15 days ago, the
                        // UserCenterUC entry becomes default, overriding any earlier pick;
                        // otherwise the first child radio button wins only when nothing was picked
                        // yet. Example: last login 20 days ago picks the user-center entry, 3 days
                        // ago picks the first page entry; in the 20-day case no other child
                        // becomes default.
                        if (DateTime.Now - user.LastLoginTime.GetDateTime() > TimeSpan.FromDays(15))
                        {
                            if (uctype == typeof(UserCenterUC))
                            {
                                defaultBtn = cb;
                            }
                        }
                        else
                        {
                            if (defaultBtn == null)
                            {
                                defaultBtn = cb;
                            }
                        }

                        // The achievements page is created right away and hidden, so it already
                        // sits in ContentPanel and Cb_Checked later reuses it by type instead of
                        // making a second one; its static count event is re-subscribed the same
                        // way as in the constructor.
                        if (uctype == typeof(AchieveUC))
                        {
                            AchieveMI = cb;
                            AchieveUC.WaitGetCountChanged -= AchieveUC_WaitGetCountChanged;
                            AchieveUC.WaitGetCountChanged += AchieveUC_WaitGetCountChanged;
                            var uc = AddChildrenContent(uctype, cb);
                            uc.Visibility = Visibility.Hidden;
                        }
                    }
                    else if (mi is MenuItem2LinkModel)
                    {
                        // Link entries are plain buttons; Btn_Click opens their Url.
                        MenuItemButton btn = new MenuItemButton()
                        {
                            Content = mi.Title,
                            ToolTip = mi.Tooltip,
                            Url = (mi as MenuItem2LinkModel).Url
                        };
                        btn.Click += Btn_Click;

                        Binding bind = new Binding()
                        {
                            Path = new PropertyPath("IsChecked"),
                            Source = header,
                            Converter = new Basic.Converters.NoBoolean2VisibilityConverter(),
                        };
                        BindingOperations.SetBinding(btn, Button.VisibilityProperty, bind);

                        sp.Children.Add(btn);

                    }
                    else
                    {
                        var clickItem = mi as MenuItem2ClickEventModel;
                        if (clickItem != null)
                        {
                            MenuItemButton btn = new MenuItemButton()
                            {
                                Content = mi.Title,
                                ToolTip = mi.Tooltip,
                            };
                            // clickItem is declared inside the loop, so each button calls its own
                            // model's DoClick.
                            btn.Click += (ss, ee) =>
                            {
                                clickItem.DoClick();
                            };

                            Binding bind = new Binding()
                            {
                                Path = new PropertyPath("IsChecked"),
                                Source = header,
                                Converter = new Basic.Converters.NoBoolean2VisibilityConverter(),
                            };
                            BindingOperations.SetBinding(btn, Button.VisibilityProperty, bind);

                            sp.Children.Add(btn);
                        }
                    }
                }

                // The header was added before its children, so it is removed afterwards when the
                // group asks for it and no child survived the filters.
                if (item.ChildrenEmptyRemoveThis && shownCount == 0)
                {
                    sp.Children.Remove(header);
                }
            }
            // Setting IsChecked raises Checked, which shows or creates the default page through
            // Cb_Checked.
            if (defaultBtn != null)
            {
                defaultBtn.IsChecked = true;
            }
        }

        /// <summary>
        /// Achievements radio button from the latest rebuild; the badge handler writes its Tail.
        /// </summary>
        private MenuItemRadioButton AchieveMI;
        /// <summary>
        /// A count of 0 clears the badge; any other value puts a red rounded badge of fixed 20 by
        /// 14 size showing the number, for example 3 shows "3".
        /// </summary>
        private void AchieveUC_WaitGetCountChanged(object sender, int e)
        {
            if (e == 0)
            {
                AchieveMI.Tail = null;
                return;
            }
            AchieveMI.Tail = new Border
            {
                Background = Brushes.Red,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(4, 0, 0, 0),
                CornerRadius = new CornerRadius(7),
                Height = 14,
                Width = 20,
                Child = new TextBlock
                {
                    Text = e.ToString(),
                    Foreground = Brushes.White,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center
                }
            };
        }

        /// <summary>
        /// The button's Tag holds the page Type. With an empty panel the page is simply created;
        /// otherwise every child is walked, the one with exactly that runtime type is shown and, if
        /// it implements IContentUC, cached on the button, and all others are hidden. If none
        /// matched, a new page is created, which is visible while the rest were just hidden.
        /// </summary>
        private void Cb_Checked(object sender, RoutedEventArgs e)
        {
            var cb = sender as MenuItemRadioButton;
            var type = cb.Tag as Type;
            if (ContentPanel.Children.Count == 0)
            {
                AddChildrenContent(type, cb);
                return;
            }
            bool hasType = false;
            foreach (var child in ContentPanel.Children)
            {
                if (child.GetType() == type)
                {
                    (child as UserControl).Visibility = Visibility.Visible;
                    hasType = true;
                    if (cb.UserControl == null)
                    {
                        if (child is IContentUC)
                        {
                            cb.UserControl = child as IContentUC;
                        }
                    }
                }
                else
                {
                    (child as UserControl).Visibility = Visibility.Hidden;
                }
            }
            if (!hasType)
            {
                AddChildrenContent(type, cb);
            }

        }


        /// <summary>
        /// Creates the page by reflection from its own assembly and full name, which needs a public
        /// parameterless constructor, adds it to ContentPanel and caches it on the button when it
        /// implements IContentUC and none is cached yet.
        /// </summary>
        UserControl AddChildrenContent(Type uctype, MenuItemRadioButton ucRB)
        {
            var page = uctype.Assembly.CreateInstance(uctype.FullName);
            ContentPanel.Children.Add(page as UserControl);
            if (ucRB.UserControl == null)
            {
                if (page is IContentUC)
                {
                    ucRB.UserControl = page as IContentUC;
                }
            }

            return (UserControl)page;
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as MenuItemButton;
            // The button text, when it is a string, is passed along with the Url; the two flags
            // are passed as they stand.
            WebSiteStart.Start(btn.Url, btn.Content as string, true, false);
        }

        /// <summary>
        /// Checks every radio button in sp whose Tag equals type. IsChecked is set first, so on a
        /// first visit Cb_Checked creates and caches the page before Change receives param. If
        /// nothing matches, nothing happens.
        /// </summary>
        public void GotoRechargeUC(Type type, string param)
        {
            foreach (var child in sp.Children)
            {
                var cb = child as MenuItemRadioButton;
                if (cb != null)
                {

                    if ((cb.Tag as Type) == type)
                    {
                        cb.IsChecked = true;
                        if (param != null && cb.UserControl != null)
                        {
                            cb.UserControl.Change(param);
                        }
                    }
                }
            }
        }


        private void ZippedTaskListWnd_FirstZipped(object sender, EventArgs e)
        {
            btnZipped.IsChecked = true;
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            CurrentZippedTaskListWnd.Update();
        }

        private void Wechat_Click(object sender, RoutedEventArgs e)
        {
            new GARLEZO.Basic.Services.Third.WeChat().Call();
        }

        private void QQCall_Click(object sender, RoutedEventArgs e)
        {
            // Before 08:00 local time a message box comes first, and its first button proceeds
            // with the call while the other only closes it; from 08:00 on the call runs at once.
            // Example: 07:30 shows the box, 09:00 calls directly.
            if (DateTime.Now.TimeOfDay < TimeSpan.FromHours(8))
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("TitleBar.QQTimeoutTip"), null, new List<MsgHandler>()
                {
                    new MsgHandler(LanguageS.GetConstText("TitleBar.QQBtn"), ()=> {
                    CallQQ();
                }),
                    new MsgHandler(LanguageS.GetConstText("MsgBox.Close")),
                });
            }
            else
            {
                CallQQ();
            }
        }

        private void CallQQ()
        {
            QQ qq = new QQ();
            qq.CallQQ();
        }

        
    }
}
