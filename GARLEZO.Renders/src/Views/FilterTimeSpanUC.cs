using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.TimeSpans;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.TimeSpans;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Renders.Views
{
    /// <summary>
    /// Chooses the time range of a paged list (real time, this month, earlier months and years
    /// since the account began) and puts it into the list's request.
    /// </summary>
    public class FilterTimeSpanUC : UserControl
    {
        private readonly ComboBox comRanges = new ComboBox() { MinWidth = 120 };
        private Action refresh;

        public FilterTimeSpanUC()
        {
            Content = comRanges;
            comRanges.DisplayMemberPath = nameof(SelectorItemModel.Content);
            comRanges.SelectionChanged += (s, e) => refresh?.Invoke();
        }

        private SelectorItemModel Selected => comRanges.SelectedItem as SelectorItemModel;

        /// <summary>
        /// The chosen range's address suffix.
        /// </summary>
        public string UrlSub => Selected?.UrlSub;

        public bool IsRealTime => Selected?.IsRealTime ?? true;

        /// <summary>
        /// Fills the ranges from the user's registration and calls refresh when another is chosen.
        /// </summary>
        public void InitRefresh(Action refresh)
        {
            var begin = (Application.Current.GetApp()?.CurrentUser?.RegisterTime ?? 0).GetDateTime();
            var items = new List<SelectorItemModel>();
            foreach (var item in TimeSpanBuilder.Build(null, begin.Year, begin.Month))
            {
                items.Add(item);
                if (item.IsGroupItem)
                {
                    items.AddRange(item.Children);
                }
            }
            this.refresh = null;
            comRanges.ItemsSource = items.Where(m => !m.IsGroupItem).ToList();
            comRanges.SelectedIndex = 0;
            this.refresh = refresh;
        }

        /// <summary>
        /// Puts the chosen range into the list request, on its time column.
        /// </summary>
        public void FillPageListItem(IPageListItem pageListItem, string columnTime = "time")
        {
            (Selected ?? new SelectorItemModel() { IsRealTime = true, UrlSub = "" }).FillPageItem(pageListItem, columnTime);
        }

        /// <summary>
        /// Goes back to the real-time range.
        /// </summary>
        public void ChangeToReadTime()
        {
            comRanges.SelectedIndex = 0;
        }
    }
}
