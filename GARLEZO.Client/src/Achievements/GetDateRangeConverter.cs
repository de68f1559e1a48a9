/*
 * Turns an AchievementVM into one line of text giving the date window in which the achievement can
 * be earned, or an empty string when there is none. A zero BeginTime or EndTime counts as unset.
 */
using GARLEZO.Basic.Services.Extends;
using System;
using System.Globalization;
using System.Windows.Data;

namespace GARLEZO.Client.Views.Achievements
{
    public class GetDateRangeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var vm = value as AchievementVM;
            if (vm != null)
            {
                if (vm.BeginTime == 0 && vm.EndTime == 0)
                {
                    return "";
                }
                // With both dates set, both are formatted as yyyy-MM-dd and joined by a hyphen.
                // The two checks below are reached only when exactly one date is zero.
                if (vm.EndTime != 0 && vm.BeginTime != 0)
                {
                    return "限制" + vm.BeginTime.GetDateTime().ToString("yyyy-MM-dd") + "-" + vm.EndTime.GetDateTime().ToString("yyyy-MM-dd") + "获得";
                }
                if (vm.EndTime != 0)
                {
                    return "限制" + vm.EndTime.GetDateTime().ToString("yyyy-MM-dd") + "之前获得";
                }
                if (vm.BeginTime != 0)
                {
                    return "限制" + vm.BeginTime.GetDateTime().ToString("yyyy-MM-dd") + "之后获得";
                }
            }
            // Also reached for null input or for a value that is not an AchievementVM.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
