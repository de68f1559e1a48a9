/*
 * Builds the period choices for a selector: a live entry, this month's history, earlier months of
 * this year, one grouped entry per year back to 2020, and a catch-all for 2019 and before. Build
 * stores the begin year and month in static fields that AddModel reads to drop anything dated
 * earlier. Afterwards a recursive search may retarget last month's entry to the LastMonthLessDay5
 * marker.
 */
using GARLEZO.Renders.Models.TimeSpans;
using System;
using System.Collections.Generic;

namespace GARLEZO.Renders.Services.TimeSpans
{
    public static class TimeSpanBuilder
    {
        public const string LastMonthLessDay5 = "d5";
        /// <summary>
        /// Set at the start of each Build and read by AddModel.
        /// </summary>
        static int SBeginYear, SBeginMonth;
        /// <summary>
        /// Searches depth-first, checking a parent before its children, and returns the first match
        /// at any depth, or null when nothing matches.
        /// </summary>
        static SelectorItemModel GetFirstFromFunc(List<SelectorItemModel> items, Func<SelectorItemModel, bool> func)
        {
            foreach (var item in items)
            {
                if (func(item))
                {
                    return item;
                }
                if (item.Children != null)
                {
                    var item2 = GetFirstFromFunc(item.Children, func);
                    if (item2 != null)
                    {
                        return item2;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Keeps the item unless it falls before the begin month: with begin 2021-06, 2021-05 is
        /// dropped and 2021-06 kept. Year entries pass month 13, so they survive for any begin
        /// month in that year.
        /// </summary>
        static void AddModel(this List<SelectorItemModel> items, SelectorItemModel item, int year, int month)
        {
            if (year > SBeginYear || (year == SBeginYear && month >= SBeginMonth))
            {
                items.Add(item);
            }
        }

        public static List<SelectorItemModel> Build(DateTime? date, int beginyear, int beginmonth)
        {
            SBeginMonth = beginmonth;
            SBeginYear = beginyear;
            var now = date ?? DateTime.Now;
            var items = new List<SelectorItemModel>
            {
                new SelectorItemModel { UrlSub = string.Empty, Content = "实时",IsRealTime = true }
            };

            bool thismonth = now.Day > 1;
            if (thismonth)
            {
                items.Add(new SelectorItemModel { UrlSub = string.Empty, Content = "本月历史" });
            }
            var children = new List<SelectorItemModel>();
            // i is the zero-based month, counting from last month back to January; in January
            // nothing is added.
            for (int i = now.Month - 2; i >= 0; i--)
            {
                children.AddModel(new SelectorItemModel
                {
                    Content = $"{now.Year}-{i + 1:D2}",
                    UrlSub = $"/{now.Year}{1 + i:D2}"
                }, now.Year, i + 1);
            }
            if (children.Count != 0)
            {
                // On March 10th, 1 > 0 groups January and February under a year entry; on April
                // 1st, 2 > 2 fails and the three months are listed flat.
                if (now.Month - 2 > (thismonth ? 0 : 2))
                {
                    items.AddModel(new SelectorItemModel
                    {
                        Content = now.Year + "年",
                        Children = children
                    }, now.Year, 13);
                }
                else
                {
                    items.AddRange(children);
                }
            }
            // Earlier years down to 2020 list December to January, filtered by the begin month; a
            // year left empty is skipped.
            for (int i = now.Year - 1; i > 2019; i--)
            {
                var model = new SelectorItemModel
                {
                    Content = i + "年",
                    Children = new List<SelectorItemModel>()
                };
                for (int j = 11; j >= 0; j--)
                {
                    if (now.Year != i || j < now.Month - 1)
                    {
                        model.Children.AddModel(new SelectorItemModel
                        {
                            Content = $"{i}-{j + 1:D2}",
                            UrlSub = $"/{i}{j + 1:D2}"
                        }, i, j + 1);
                    }
                }
                if (model.Children.Count > 0)
                {
                    items.AddModel(model, i, 13);
                }
            }
            // Month 13 keeps this entry for any begin month of 2019.
            items.AddModel(new SelectorItemModel { Content = "2019年及以前", UrlSub = "/2019" }, 2019, 13);
            // Until 06:00 on the 4th, last month's entry points at the marker; an account that
            // began this month has no such entry.
            if (now.Day < 4 || (now.Day == 4 && now.Hour < 6))
            {
                // In January, last month is the previous year's December, nested in that year's
                // children, hence the recursive search.
                var lastMonth = GetFirstFromFunc(items, m => m.UrlSub == "/" + now.AddMonths(-1).ToString("yyyyMM"));
                if (lastMonth != null)
                {
                    lastMonth.UrlSub = LastMonthLessDay5;
                }
            }
            return items;
        }
    }
}
