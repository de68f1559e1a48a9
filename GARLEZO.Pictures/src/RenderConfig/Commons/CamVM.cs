/*
 * A bindable camera row whose backed properties are written through the inherited Set helper,
 * while Key and IsFull are plain auto-properties. Three converters turn a row into display text
 * for its resolution, its aspect ratio and its gross amount, showing "[默认]" for cameras still on
 * the default resolution.
 */
using GARLEZO.Basic.Models;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.ViewModels;
using System;
using System.Windows;
using System.Windows.Data;

namespace GARLEZO.RenderConfig.Commons
{
    public class CamVM : CanSelectedVM
    {
        private string _Name_private;
        private Size _Resolution_private;
        private string _Note_private;
        private bool _IsChangedResolution_private;
        private bool _LockProc_private;
        private int? _TimeLimit_private;
        private long _Gross_private;
        private int? _FrameIndex_private;

        public string Key { get; set; }
        public string Name { get => _Name_private; set => Set(ref _Name_private, value); }
        public Size Resolution { get => _Resolution_private; set => Set(ref _Resolution_private, value); }
        public string Note { get => _Note_private; set => Set(ref _Note_private, value); }
        public bool IsChangedResolution { get => _IsChangedResolution_private; set => Set(ref _IsChangedResolution_private, value); }
        public bool LockProc { get => _LockProc_private; set => Set(ref _LockProc_private, value); }
        public int? TimeLimit { get => _TimeLimit_private; set => Set(ref _TimeLimit_private, value); }
        public long Gross { get => _Gross_private; set => Set(ref _Gross_private, value); }
        public int? FrameIndex { get => _FrameIndex_private; set => Set(ref _FrameIndex_private, value); }
        public string IsFull { get; set; }
    }
    /// <summary>
    /// Uses only values[0] and returns null when it is not a CamVM. The ".##" format drops trailing
    /// zeros, so 1920 by 1080 shows as "1920*1080" and 1280.5 keeps ".5".
    /// </summary>
    public class ResolutionShowConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] is CamVM item)
            {
                if (item.IsChangedResolution)
                    return $"{item.Resolution.Width:.##}*{item.Resolution.Height:.##}";
                else
                    return "[默认]";
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }



    }

    /// <summary>
    /// A long goes through GrossToFloatMoneyText. A double is divided by 100 and formatted in the
    /// current culture, so 1234.0 gives "12.34". Any other value shows "-".
    /// </summary>
    public class GrossConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            if (value is long l)
            {

                return l.GrossToFloatMoneyText();
            }
            else if (value is double d)
            {
                return (d / 100).ToString();
            }
            return "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shows width divided by height with "0.0##": 1920 by 1080 gives "1.778", and 1000 by 1000
    /// gives "1.0".
    /// </summary>
    public class ResolutionProcShowConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] is CamVM item)
            {
                if (item.IsChangedResolution)
                    return (item.Resolution.Width / item.Resolution.Height).ToString("0.0##");
                else
                    return "[默认]";
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
