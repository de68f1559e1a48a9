namespace GARLEZO.Renders.Services.Extends
{
    using GARLEZO.Basic.Services.Extends;
    using GARLEZO.Basic.Services.Languages;
    using GARLEZO.Basic.Services.WebApis;
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;

    /// <summary>
    /// 时间范围选择更新扩展方法
    /// </summary>
    public static class TimeSpanQueryEx
    {
        /// <summary>
        /// True for any choice other than the first item (Tag -1). Assumes the selected item is a
        /// ComboBoxItem with an int Tag, as FillTimeSpanItems creates.
        /// </summary>
        public static bool IsUseCoolHost(this ComboBox comboBox)
        {
            return (int)(comboBox.SelectedItem as ComboBoxItem).Tag != -1;
        }

        /// <summary>
        /// 构建字段过滤器
        /// </summary>
        public static ColumnModel BuildColumnModel(this ComboBox comboBox, string column)
        {
            // Upper bound shared by the month and three-month ranges, converted through
            // GetServerTime.
            string now = DateTimeEx.GetServerTime(DateTime.Now).ToString();
            ColumnModel cm = null;
            int selectedTag = (int)(comboBox.SelectedItem as ComboBoxItem).Tag;
            switch (selectedTag)
            {
                // Tag -1 sets only a lower bound: midnight five days ago, with no upper limit.
                case -1:
                    cm = new ColumnModel()
                    {
                        Data = column,
                        Operator = new List<OperatorModel>()
                        {
                            new OperatorModel()
                            {
                                Name = "ge",
                                Value =  DateTimeEx.GetServerTime(DateTime.Now.AddDays(-5).Date).ToString(),
                            }
                        }
                    };
                    break;

                // Lower bound is midnight 31 days back; on March 31 that is February 28 or 29
                // rather than a calendar month.
                case 0: //最近一个月
                    cm = new ColumnModel()
                    {
                        Data = column,
                        Operator = new List<OperatorModel>()
                        {
                            new OperatorModel()
                            {
                                Name = "ge",
                                Value =  DateTimeEx.GetServerTime(DateTime.Now.AddDays(-31).Date).ToString(),
                            },
                            new OperatorModel()
                            {
                                Name = "le",
                                Value =  now,
                            }
                        }
                    };
                    break;
                // 90 days back from midnight today, not three calendar months.
                case 1: //最近三个月
                    cm = new ColumnModel()
                    {
                        Data = column,
                        Operator = new List<OperatorModel>()
                        {
                            new OperatorModel()
                            {
                                Name = "ge",
                                Value =  DateTimeEx.GetServerTime(DateTime.Now.AddDays(-90).Date).ToString(),
                            },
                            new OperatorModel()
                            {
                                Name = "le",
                                Value =  now,
                            }
                        }
                    };
                    break;
                // From January 1 of the current year up to now.
                case 2: //今年
                    cm = new ColumnModel()
                    {
                        Data = column,
                        Operator = new List<OperatorModel>()
                        {
                            new OperatorModel()
                            {
                                Name = "ge",
                                Value = DateTimeEx.GetServerTime(new DateTime(DateTime.Now.Year, 1, 1)).ToString()
                            },
                            new OperatorModel()
                            {
                                Name = "le",
                                Value = DateTimeEx.GetServerTime(DateTime.Now).ToString()
                            }
                        }
                    };
                    break;
                // Any other tag is a year number; the range runs from January 1 of that year to
                // January 1 of the next, for example 2020 gives 2020-01-01 to 2021-01-01, with le
                // making the closing midnight inclusive.
                default: // 按年
                    cm = new ColumnModel()
                    {
                        Data = column,
                        Operator = new List<OperatorModel>()
                        {
                            new OperatorModel()
                            {
                                Name = "ge",
                                Value = DateTimeEx.GetServerTime(new DateTime(selectedTag, 1, 1)).ToString()
                            },
                            new OperatorModel()
                            {
                                Name = "le",
                                Value = DateTimeEx.GetServerTime(new DateTime(selectedTag + 1, 1, 1)).ToString()
                            }
                        }
                    };
                    break;
            }
            return cm;
        }

        /// <summary>
        /// 更新时间范围
        /// </summary>
        public static void FillTimeSpanItems(this ComboBox comboBox, SelectionChangedEventHandler timeSelectionChanged)
        {
            // The handler is detached while items are rebuilt so that clearing and reselecting do
            // not fire it; it is reattached at the end.
            comboBox.SelectionChanged -= timeSelectionChanged;
            comboBox.Items.Clear();
            comboBox.Items.Add(new ComboBoxItem() { Content = LanguageS.GetConstText("UserCenter.HotTime"), Tag = -1 });
            comboBox.Items.Add(new ComboBoxItem() { Content = LanguageS.GetConstText("UserCenter.LastLookTime"), Tag = 0 });
            comboBox.Items.Add(new ComboBoxItem() { Content = LanguageS.GetConstText("UserCenter.LastLookTime2"), Tag = 1 });
            comboBox.Items.Add(new ComboBoxItem() { Content = LanguageS.GetConstText("UserCenter.CurrentYear"), Tag = 2 });
            // Whole-year entries run from last year down to 2019; in 2024 that adds 2023, 2022,
            // 2021, 2020 and 2019. The current year is covered by Tag 2.
            for (int i = DateTime.Now.Year - 1; i >= 2019; --i)
            {
                comboBox.Items.Add(new ComboBoxItem() { Content = i + LanguageS.GetConstText("UserCenter.Year"), Tag = i });
            }

            // Starts on the five-day choice without raising the handler.
            comboBox.SelectedIndex = 0;

            comboBox.SelectionChanged += timeSelectionChanged;
        }
    }
}
