/*
 * Converts between a StretchMode name and the enum value: Convert parses the string and
 * ConvertBack returns the member's name. Uniform stands in for null text or a value of another
 * type.
 */
using System;
using System.Windows.Data;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Common
{
    public class StretchModeConverter : IValueConverter
    {
        #region IValueConverter メンバ
        private static readonly StretchMode  Default = StretchMode.Uniform;
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is StretchMode)
            {
                return (((StretchMode)value).ToString());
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
                // Enum.Parse throws for an unknown or wrongly cased name, and it also accepts a
                // numeric string.
                return Enum.Parse(typeof(StretchMode), val);
            }
        }

        #endregion
    }
}
