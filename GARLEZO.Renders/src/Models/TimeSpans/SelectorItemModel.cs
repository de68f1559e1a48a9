/*
 * Turns one time-span selector entry into a date filter on a page list. FillPageItem adds a range
 * filter on the column named by columnTime, may append UrlSub to the item's Url, and sets the
 * item's Month and Year. The range is chosen by testing IsRealTime first, then whether UrlSub is
 * empty, "d5", null or anything else, in that order. Entries with Children act as groups of
 * further entries.
 */
using System;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Services.Extends;
using System.Collections.Generic;

namespace GARLEZO.Renders.Models.TimeSpans
{
    public class SelectorItemModel
    {
        public string Content { get; set; }
        public string UrlSub { get; set; }
        public List<SelectorItemModel> Children { get; set; }
        /// <summary>
        /// Any non-null list, even an empty one, makes the entry a group.
        /// </summary>
        public bool IsGroupItem => Children != null;
        public bool IsRealTime { get; set; }
        public void FillPageItem(IPageListItem pageListItem, string columnTime)
        {
            pageListItem.DataCenter = -1;
            DateTime timeNow;
            // This is tested first, so a real-time entry always appends UrlSub and never reaches
            // the special UrlSub cases below. Its filter keeps rows from four days before today's
            // midnight onward.
            if (IsRealTime)
            {
                pageListItem.Url += UrlSub;
                pageListItem.SendData.Columns.Add(new ColumnModel
                {
                    Data = columnTime,
                    Operator = new List<OperatorModel> {
                            new OperatorModel(){
                                Name = "GE",
                                Value = (DateTime.Now.Date - TimeSpan.FromDays(4)).GetServerTime().ToString(),
                            }
                        }
                });
                timeNow = DateTime.Now;
            }
            else if (string.Empty == UrlSub)
            {
                // Month to date: the lower bound is today minus (Day - 1) days, so on the 15th it
                // goes back 14 days to the 1st. The upper bound is today's midnight.
                pageListItem.SendData.Columns.Add(new ColumnModel
                {
                    Data = columnTime,
                    Operator = new List<OperatorModel> {
                        new OperatorModel(){
                            Name = "LE",
                            Value = (DateTime.Now.Date).GetServerTime().ToString(),
                        },
                        new OperatorModel(){
                            Name = "GE",
                            Value = (DateTime.Now.Date - TimeSpan.FromDays(DateTime.Now.Day - 1)).GetServerTime().ToString(),
                        }
                    }
                });
                timeNow = DateTime.Now;
            }
            else if (UrlSub == "d5")
            {
                // Last full month runs from the 1st of last month to the 1st of this month.
                // AddMonths(-1) rolls January back into the previous year.
                DateTime timeFinish = DateTime.Now.Date;
                DateTime timeBegin = DateTime.Now.Date.AddMonths(-1);
                pageListItem.SendData.Columns.Add(new ColumnModel
                {
                    Data = columnTime,
                    Operator = new List<OperatorModel>
                    {
                        new OperatorModel
                        {
                            Name = "LE",
                            Value = new DateTime(timeFinish.Year, timeFinish.Month, 1).GetServerTime().ToString()
                        },
                        new OperatorModel
                        {
                            Name = "GE",
                            Value = new DateTime(timeBegin.Year, timeBegin.Month, 1).GetServerTime().ToString()
                        }
                    }
                });
                timeNow = new DateTime(timeBegin.Year, timeBegin.Month, 1);
            }
            else if (UrlSub == null)
            {
                // Null gives the span from one month back up to today's midnight. Month and Year
                // then report the month of the lower bound.
                pageListItem.SendData.Columns.Add(new ColumnModel
                {
                    Data = columnTime,
                    Operator = new List<OperatorModel> {
                        new OperatorModel(){
                            Name = "GE",
                            Value = (DateTime.Now.Date.AddMonths(-1)).GetServerTime().ToString(),
                        },
                        new OperatorModel(){
                            Name = "LE",
                            Value = (DateTime.Now.Date).GetServerTime().ToString(),
                        }
                    }
                });
                timeNow = DateTime.Now.Date.AddMonths(-1);
            }
            else
            {
                pageListItem.Url += UrlSub;
                if (UrlSub.Length > 5)
                {
                    // Index 1 to 4 is read as the year and index 5 to 6 as the month, skipping the
                    // first character. Non-digits make int.Parse throw, and a length of exactly 6
                    // runs past the end of the string.
                    timeNow = new DateTime(int.Parse(UrlSub.Substring(1, 4)), int.Parse(UrlSub.Substring(5, 2)), 1);
                }
                else
                {
                    // Codes of five characters or fewer fall back to a fixed month.
                    timeNow =  new DateTime(2019, 1, 1);
                }
            }
            pageListItem.Month = timeNow.Month;
            pageListItem.Year = timeNow.Year;
        }
    }
}
