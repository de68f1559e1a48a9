/*
 * Describes one entry of a time-range selector, which may be a group with children, and applies it
 * to a page request. FillPageItem picks a case from IsRealTime and UrlSub. It then adds date
 * filters on the columnTime column or extends the request Url, and records the month and year the
 * range belongs to.
 */
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using System;
using System.Collections.Generic;

namespace GARLEZO.Renders.Models.TimeSpans
{
    public class SelectorItemModel
    {
        public string Content { get; set; }
        public string UrlSub { get; set; }
        public List<SelectorItemModel> Children { get; set; }
        public bool IsGroupItem => Children != null;

        public bool IsRealTime { get; set; }

        public SelectorItemModel()
        {
        }

        /// <summary>
        /// Always resets DataCenter to -1 first. The null case must be tested before the last
        /// branch, because that branch reads UrlSub.Length.
        /// </summary>
        public void FillPageItem(IPageListItem pageListItem, string columnTime)
        {
            pageListItem.DataCenter = -1;
            DateTime month;
            if (IsRealTime)
            {
                // Real-time ranges append UrlSub to the Url and filter from midnight four days
                // before today onward.
                pageListItem.Url += UrlSub;
                pageListItem.SendData.Columns.Add(new ColumnModel()
                {
                    Data = columnTime,
                    Operator = new List<OperatorModel>()
                {
                    new OperatorModel(){ Name="GE",Value=DateTime.Now.Date.Add(TimeSpan.FromDays(-4)).GetServerTime().ToString()}
                },
                });
                month = DateTime.Now;
            }
            else if (string.Empty == UrlSub)
            {
                // Current month so far, from the first of this month up to today's midnight; for
                // example, on the 17th, 1 - 17 = -16 days back reaches the 1st.
                pageListItem.SendData.Columns.Add(new ColumnModel()
                {
                    Data = columnTime,
                    Operator = new List<OperatorModel>()
                    {
                        new OperatorModel(){ Name="LE",Value=DateTime.Now.Date.GetServerTime().ToString()},
                        new OperatorModel(){ Name="GE",Value=DateTime.Now.Date.Add(TimeSpan.FromDays(1-DateTime.Now.Day)).GetServerTime().ToString()}
                    },
                }); ;

                month = DateTime.Now;
            }
            else if (UrlSub == "d5")
            {
                // Spans the first of last month through the first of this month and reports last
                // month as the selection.
                DateTime now = DateTime.Now.Date, lastby = now.Date.AddMonths(-1);//给服务端的数据需要带日期（当月01号），服务端要求这样
                pageListItem.SendData.Columns.Add(new ColumnModel()
                {
                    Data = columnTime,
                    Operator = new List<OperatorModel>()
                    {
                        new OperatorModel(){ Name="LE",Value=(new DateTime(now.Year,now.Month,1)).GetServerTime().ToString()},
                        new OperatorModel(){ Name="GE",Value=(new DateTime(lastby.Year,lastby.Month,1)).GetServerTime().ToString()}
                    },
                });
                month = new DateTime(lastby.Year, lastby.Month, 1);
            }
            else if (UrlSub == null)// 上月
            {
                // Rolling month, from the same date a month ago up to today's midnight.
                pageListItem.SendData.Columns.Add(new ColumnModel()
                {
                    Data = columnTime,
                    Operator = new List<OperatorModel>()
                    {
                        new OperatorModel(){ Name="GE",Value=DateTime.Now.Date.AddMonths(-1).GetServerTime().ToString()},
                        new OperatorModel(){ Name="LE",Value=DateTime.Now.Date.GetServerTime().ToString()}
                    },
                });
                month = DateTime.Now.Date.AddMonths(-1);
            }
            else
            {
                pageListItem.Url += UrlSub;
                // Any other value is appended to the Url. A value longer than five characters
                // supplies the year from characters 1-4 and the month from characters 5-6, so
                // "x202403" gives March 2024. Non-digits in those positions make int.Parse throw,
                // and shorter values fall back to a fixed month.
                if (UrlSub.Length > 5)
                {
                    month = new DateTime(int.Parse(UrlSub.Substring(1, 4)), int.Parse(UrlSub.Substring(5, 2)), 1);
                }
                else
                {
                    month = new DateTime(2019, 1, 1);
                }
            }

            pageListItem.Month = month.Month;
            pageListItem.Year = month.Year;
        }
    }
}
