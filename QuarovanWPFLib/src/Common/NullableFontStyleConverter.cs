/*
 * Maps style text to a FontStyle through WPF's System.Windows.FontStyleConverter, like the plain
 * font style converter. It returns null instead of Normal for null or empty text, and writes
 * anything that is not a FontStyle back as an empty string.
 */
using System;
using System.Windows.Data;
using Quarovan.WPFLib.Common.PhotoMovie;
using System.Windows;

namespace Quarovan.WPFLib.Common
{
    public class NullableFontStyleConverter : IValueConverter
    {
        #region IValueConverter メンバ

        public object ConvertBack(Object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var fc = new System.Windows.FontStyleConverter();
            if (value is FontStyle)
            {
                return (fc.ConvertToString((FontStyle)value));
            }
            else
            {
                return (string.Empty);
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var fc = new System.Windows.FontStyleConverter();
            var val = value as string;
            if (string.IsNullOrEmpty(val) || !fc.CanConvertFrom(val.GetType()))
            {
                // The result is null, not a FontStyle, so callers must accept a missing value.
                return (null);
            }
            else
            {
                return ((FontStyle)fc.ConvertFrom(val));
            }
        }

        #endregion
    }
}
