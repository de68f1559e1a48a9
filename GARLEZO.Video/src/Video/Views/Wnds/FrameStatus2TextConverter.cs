/*
 * Picks a localized status text for a frame from three bound integers. When values[2] is 1 and
 * values[0] is 0, the text is keyed on values[1] under "TaskDetail.LightStatus"; otherwise it is
 * keyed on values[0] under "TaskDetail.Status". Codes 2, 3 and 8 give "TaskDetail.StatusX" while
 * the render model of TaskDetailWnd.Current has SuspendInsufficientBalance set, so that window
 * must be current when those codes are converted.
 */
using GARLEZO.Basic.Services.Languages;
using System;
using System.Globalization;
using System.Windows.Data;

namespace GARLEZO.Video.Views.Wnds
{
    internal class FrameStatus2TextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Each value is unboxed straight to int, so all three bindings must supply boxed ints.
            // Example: {0, 5, 1} takes this branch and yields the text for
            // "TaskDetail.LightStatus5".
            if((int)values[2] == 1 && (int)values[0] == 0)
            {
                switch((int)values[1])
                {
                    // Any code other than 2 to 6 and 8, such as 0, 1 or 7, falls here.
                    default:
                        {
                            return LanguageS.GetConstText("TaskDetail.LightStatusUnkown");
                        }

                    case 2:
                    case 3:
                    case 8:
                        {
                            if(TaskDetailWnd.Current.RenderModel.SuspendInsufficientBalance) return LanguageS.GetConstText("TaskDetail.StatusX");
                            
                            return LanguageS.GetConstText("TaskDetail.LightStatus" + (int)values[1]);
                        }

                    case 4:
                    case 5:
                    case 6:
                        {
                            return LanguageS.GetConstText("TaskDetail.LightStatus" + (int)values[1]);
                        }
                }

            }
            else
            {
                switch((int)values[0])
                {
                    default:
                        {
                            return LanguageS.GetConstText("TaskDetail.StatusUnkown");
                        }

                    case 4:
                    case 5:
                    case 6:
                        {
                            return LanguageS.GetConstText("TaskDetail.Status" + (int)values[0]);
                        }

                    case 2:
                    case 3:
                    case 8:
                        {
                            // Example: {3, 0, 0} yields "TaskDetail.Status3" with the flag clear
                            // and "TaskDetail.StatusX" with it set.
                            if(TaskDetailWnd.Current.RenderModel.SuspendInsufficientBalance) return LanguageS.GetConstText("TaskDetail.StatusX");
                            return LanguageS.GetConstText("TaskDetail.Status" + (int)values[0]);
                        }
                }

            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
