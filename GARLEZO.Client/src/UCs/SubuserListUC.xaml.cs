/*
 * Lists sub-users and lets the user filter them, select them and edit them singly or in batches.
 * ReloadList disables the filter controls and starts a GetSubuserListItem request. Its completion
 * handler maps the results into SubuserVM rows in AllUsers, rebuilds the static SubuserList of ids
 * and names, and runs FilterSubuserList through the Dispatcher; that method applies the status and
 * name filters and re-enables the controls. Row buttons open dialogs or send a status change, and
 * a successful dialog result or a completed status request leads to another ReloadList. The
 * converters at the end turn status values and the current user's type into text or visibility.
 */
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Kx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// Id and name pair, used for the shared SubuserList and for the selection passed to
    /// SubuserChangePWnd.
    /// </summary>
    public class NameIdModel
    {
        public Int64 Id { get; set; }
        public string Name { get; set; }
    }
    /// <summary>
    /// SubuserListUC.xaml 的交互逻辑
    /// </summary>
    public partial class SubuserListUC : UserControl
    {
        /// <summary>
        /// Static, so every instance and RefreshSubuserList share it; each completed load replaces
        /// it with a new list instead of changing it in place.
        /// </summary>
        public static List<NameIdModel> SubuserList { get; set; }

        /// <summary>
        /// Full, unfiltered list from the last load; it is null until the first request completes.
        /// </summary>
        private List<SubuserVM> AllUsers;
        /// <summary>
        /// Status value to keep; 0 means no status filtering, and StatusFilter_Click sets 1 or 2.
        /// </summary>
        private int statusFilterIndex = 0;
        public SubuserListUC()
        {
            InitializeComponent();            
            this.Loaded += SubuserListUC_Loaded;
        }

        private void SubuserListUC_Loaded(object sender, RoutedEventArgs e)
        {
            var currUser = Application.Current.GetApp().CurrentUser;
            if (!currUser.VpsEnabled)
            {
                // If Loaded fires again, the column is already gone and Remove just returns false.
                mainListGridView.Columns.Remove(cTaskPriority);
            }
            ReloadList();
        }
        public void ReloadList()
        {
            // The filter controls stay disabled until FilterSubuserList runs, so no filtering
            // happens on a stale or null AllUsers while the request is pending.
            ChangeControlStatus(false);
            btnPChange.IsEnabled = false;
            allchecked.IsChecked = false;

            var apiItem = new GetSubuserListItem();
            apiItem.Complated += GetSubuserListItem_Complated;
            apiItem.Start();
        }

        private void GetSubuserListItem_Complated(object sender, ApiEventArgs<ApiResultBasic<List<SubuserModel>>> e)
        {
            // A null Data becomes an empty list through ?. and ??, so AllUsers is never null after
            // a completion and the grid simply shows no rows.
            AllUsers = e.ResultData.Data?.Select(m => new SubuserVM
            {
                Id = m.UserId,
                Name = m.Name,
                Status = m.Status,
                CanDownloadZip = m.CanDownloadZip,
                UseCoupon = m.UseCoupon,
                UseFree = m.UseFree,
                UseRender96Time = m.UseRender96Time,
                Phone = m.Phone,
                VideoQuota = m.VideoQuota,
                PictureQuota = m.PictureQuota,
                TaskPriority = m.TaskPriority,
                BalancePicture = m.BalancePicture,
                BalanceVideo = m.BalanceVideo
            }).ToList() ?? new List<SubuserVM>();


            SubuserList = new List<NameIdModel>();
            foreach (var item in AllUsers)
            {
                SubuserList.Add(new NameIdModel { Id = item.Id, Name = item.Name });
            }

            // Filtering touches controls, so it runs through the Dispatcher; Invoke blocks this
            // handler until it finishes.
            Dispatcher.Invoke(FilterSubuserList);
        }
        private void ChangeControlStatus(bool isEnabled)
        {
            ckStatusFilter.IsEnabled = isEnabled;
            txtSearchTxt.IsEnabled = isEnabled;
        }

        private void FilterSubuserList()
        {
            ChangeControlStatus(true);

            List<SubuserVM> filteredList = new List<SubuserVM>();
            // Every user is deselected and the batch button disabled on each refilter, so a
            // selection never includes rows that the new filter hides.
            AllUsers.ForEach(m => { m.IsSelected = false; });
            btnPChange.IsEnabled = false;
            //status filter
            if (statusFilterIndex == 0)
            {
                // With no status filter this is AllUsers itself, not a copy; the search step below
                // builds a new list instead of changing it.
                filteredList = AllUsers;
            }
            else
            {
                foreach (var item in AllUsers)
                {
                    if (item.Status == statusFilterIndex)
                    {
                        filteredList.Add(item);
                    }
                }
            }

            //search text filter
            if (!string.IsNullOrEmpty(txtSearchTxt.Text))
            {
                // Case-insensitive substring match on Name; for example, "an" keeps "Anna" and
                // "Dan".
                var searchTxtFilterList = filteredList;
                filteredList = new List<SubuserVM>();
                foreach (var item in searchTxtFilterList)
                {
                    if (item.Name.IndexOf(txtSearchTxt.Text, StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        filteredList.Add(item);
                    }
                }
            }

            // The shown rows are the same SubuserVM objects that are in AllUsers, so selection
            // flags set in the grid are seen by btnPChange_Click.
            mainList.ItemsSource = filteredList;
        }
        private void AddSubuserBtn_Click(object sender, RoutedEventArgs e)
        {
            AddSubuserWnd addSubuserWnd = new AddSubuserWnd
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            var showResult = addSubuserWnd.ShowDialog();
            // Only an explicit true result reloads; closing the dialog any other way leaves the
            // list as it is.
            if (showResult == null || showResult == false)
                return;
            else
                ReloadList();
        }

        private void EditSubuserClick(object sender, RoutedEventArgs e)
        {
            // The row's button carries that row's SubuserVM as its DataContext.
            SubuserVM subuserVM = (sender as Button).DataContext as SubuserVM;

            AddSubuserWnd addSubuserWnd = new AddSubuserWnd
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                UserModel = subuserVM
            };
            var showResult = addSubuserWnd.ShowDialog();
            if (showResult == null || showResult == false)
                return;
            else
                ReloadList();
        }

        private void HandStatus_Click(object sender, RoutedEventArgs e)
        {
            SubuserVM subuserVM = (sender as Button).DataContext as SubuserVM;

            EditSubuserItem editSubuserItem = new EditSubuserItem();
            // The status toggles: 1 is sent as 2, and any other value is sent as 1.
            editSubuserItem.SendData = new ModifySubuserModel
            {
                SubAccountID = subuserVM.Id,
                Status = subuserVM.Status == 1 ? 2 : 1
            };
            editSubuserItem.Complated += EditSubuserItem_Complated;
            editSubuserItem.Start();
        }

        private void EditSubuserItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            // Reloads after the request completes whatever its result, on the UI thread because
            // ReloadList touches controls.
            Dispatcher.Invoke(() => { ReloadList(); });
        }

        private void HandleMoney_Click(object sender, RoutedEventArgs e)
        {
            HandleMoneyWnd handleMoneyWnd = new HandleMoneyWnd
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                SubuserId = ((sender as Button).DataContext as SubuserVM).Id,
            };
            var showResult = handleMoneyWnd.ShowDialog();
            if (showResult == true)
            {
                ReloadList();

                //refresh main wnd
                var mainWnd = Application.Current.MainWindow as IMainWnd;
                mainWnd.RefreshMainWnd();
            }
        }

        private async void txtSearchTxt_TextChanged(object sender, TextChangedEventArgs e)
        {
            var curtxt = txtSearchTxt.Text;
            // Debounce: each keystroke waits 400 ms and filters only if the text still matches
            // what it was then, so typing "abc" quickly filters once, on "abc".
            await Task.Delay(400);
            if (curtxt != txtSearchTxt.Text)
                return;

            FilterSubuserList();
        }


        /// <summary>
        /// Refreshes only the static SubuserList, without touching any instance's grid, so other
        /// code can update the ids and names without this control.
        /// </summary>
        public static void RefreshSubuserList()
        {
            var apiItem = new GetSubuserListItem();
            apiItem.Complated += GetSubuserListItem_ComplatedStatic;
            apiItem.Start();
        }

        private static void GetSubuserListItem_ComplatedStatic(object sender, ApiEventArgs<ApiResultBasic<List<SubuserModel>>> e)
        {
            // A null payload keeps the previous SubuserList, whereas the instance handler treats
            // null as an empty list.
            if (e.ResultData.Data == null)
                return;
            SubuserList = new List<NameIdModel>();
            foreach (var item in e.ResultData.Data)
            {
                SubuserList.Add(new NameIdModel { Id = item.UserId, Name = item.Name });
            }
        }

        private void StatusFilter_Click(object sender, RoutedEventArgs e)
        {
            var statusFilter = 0;
            var btn = (Button)sender;
            // The Tag strings "0", "1" and "2" select that status filter; any other Tag falls back
            // to 0.
            switch ((string)btn.Tag)
            {
                case "0":
                    statusFilter = 0;
                    break;
                case "1":
                    statusFilter = 1;
                    break;
                case "2":
                    statusFilter = 2;
                    break;
                default:
                    break;
            }

            // Refiltering only when the value changes keeps the current selection on repeated
            // clicks. The toggle is unchecked in either case, which closes the dropdown.
            if (statusFilterIndex != statusFilter)
            {
                statusFilterIndex = statusFilter;
                FilterSubuserList();

                ckStatusFilter.Content = btn.Content;
            }
            ckStatusFilter.IsChecked = false;
        }

        private void PermissionBtn_Click(object sender, RoutedEventArgs e)
        {
            var subuser = ((Button)sender).DataContext as SubuserVM;
            var wnd = new SubuserPermissionWnd
            {
                Owner = Window.GetWindow(this),
                UserId = subuser.Id,
                CanDownloadZip = subuser.CanDownloadZip
            };

            if (wnd.ShowDialog() == true)
            {
                ReloadList();
            }
        }

        /// <summary>
        /// Tri-state summary over the selected users: false when none has the flag, true when all
        /// do, and null when mixed. For example, 2 of 3 gives null, and 0 of 0 gives false because
        /// the first check wins.
        /// </summary>
        private bool? CalcBoolean(int count, int setCount)
        {
            if (setCount == 0)
                return false;
            if (setCount == count)
                return true;
            else
                return null;
        }
        private void btnPChange_Click(object sender, RoutedEventArgs e)
        {
            SubuserChangePWnd wnd = new SubuserChangePWnd
            {
                Owner = Window.GetWindow(this)
            };
            // This is a deferred query over AllUsers; each Select and Count below re-runs it
            // before the dialog opens, so all of them see the same selection.
            var selectUsers = from m in AllUsers where m.IsSelected select m;
            wnd.SelectUserList = selectUsers.Select(m => new NameIdModel { Id = m.Id, Name = m.Name }).ToList();
            var count = selectUsers.Count();
            wnd.UseCoupon = CalcBoolean(count, (from m in selectUsers where m.UseCoupon select m).Count());
            wnd.DownloadZip = CalcBoolean(count, (from m in selectUsers where m.CanDownloadZip select m).Count());
            wnd.UseFree = CalcBoolean(count, (from m in selectUsers where m.UseFree select m).Count());
            wnd.UseRender96Time = CalcBoolean(count, (from m in selectUsers where m.UseRender96Time select m).Count());

            var result = wnd.ShowDialog();
            if(result==true)
            {
                this.ReloadList();
            }
        }
        private void btnPChangeStatusChanged()
        {
            // The batch button is enabled while at least one user in AllUsers is selected.
            btnPChange.IsEnabled = (from m in AllUsers where m.IsSelected select m).Count()>0;
        }
        private void allchecked_Click(object sender, RoutedEventArgs e)
        {
            // Only the rows currently shown change; an indeterminate header checkbox counts as
            // unchecked here.
            foreach (SubuserVM item in mainList.ItemsSource)
            {
                item.IsSelected = allchecked.IsChecked == true;
            }
            btnPChangeStatusChanged();
        }

        private void SubuserSelected_Click(object sender, RoutedEventArgs e)
        {
            var shownUsers = mainList.ItemsSource as List<SubuserVM>;
            var selectedUsers = from m in shownUsers where m.IsSelected select m;
            // The header becomes false, true or indeterminate (null) from the shown rows, by the
            // same rule as CalcBoolean.
            allchecked.IsChecked = selectedUsers.Count() == 0 ? false : selectedUsers.Count() == shownUsers.Count ? true : new Nullable<bool>();
            btnPChangeStatusChanged();
        }
    }


    class Int2StatusTextConverter : IValueConverter
    {
        /// <summary>
        /// Status 1 maps to the disabled text key and any other value to the enabled one;
        /// conversion is one-way.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return LanguageS.GetConstText((int)value == 1 ? "Subuser.StatusDisabled" : "Subuser.StatusEnabled");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    class CompanyVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The bound value is ignored; visibility depends only on whether the current user's Type
        /// is Company.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var currUser = Application.Current.GetApp().CurrentUser;
            return currUser.Type == GARLEZO.Renders.WebItems.Profiles.UserType.Company ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class AgentVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The bound value is ignored; visibility depends only on whether the current user's Type
        /// is Agent.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var currUser = Application.Current.GetApp().CurrentUser;
            return currUser.Type == GARLEZO.Renders.WebItems.Profiles.UserType.Agent ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
