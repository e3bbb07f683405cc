/*
 * Converts between a text name and an EasingMode value: Convert parses the string and ConvertBack
 * writes the enum's name. Both directions fall back to EaseOut when the input is null or is not an
 * EasingMode.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace Quarovan.WPFLib.Common
{
    public class EasingModeConverter : IValueConverter
    {
        #region IValueConverter メンバ
        private static readonly EasingMode Default = EasingMode.EaseOut;
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is EasingMode)
            {
                return (((EasingMode)value).ToString());
            }
            else
            {
                return (Default.ToString());
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var val = value as string;
            if (val == null)
            {
                return Default;
            }
            else
            {
                // Enum.Parse is case-sensitive here and throws for a name that is not a member,
                // such as "easeout".
                return Enum.Parse(typeof(EasingMode), val);
            }
        }

        #endregion
    }
}
