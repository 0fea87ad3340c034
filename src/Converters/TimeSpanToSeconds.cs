using System;
using System.Windows.Data;

namespace ElraTec.Converters
{
    /// <summary>
    /// 时间与秒数互转，用于播放进度条
    /// </summary>
    [ValueConversion(typeof(TimeSpan), typeof(double))]
    public class TimeSpanToSeconds : IValueConverter
    {
        public static TimeSpanToSeconds Default { get; } = new TimeSpanToSeconds();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is TimeSpan t ? t.TotalSeconds : 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return TimeSpan.FromSeconds(System.Convert.ToDouble(value));
        }
    }
}
