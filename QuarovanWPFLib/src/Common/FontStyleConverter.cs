/*
 * Converts between font style text such as "Italic" and a FontStyle, handing parsing and
 * formatting to WPF's System.Windows.FontStyleConverter. This class has the same short name, so
 * the WPF type must be written out in full. Null or empty text gives Normal, and a value that is
 * not a FontStyle is written back as "Normal".
 */
using System;
using System.Windows.Data;
using Quarovan.WPFLib.Common.PhotoMovie;
using System.Windows;

namespace Quarovan.WPFLib.Common
{
    public class FontStyleConverter : IValueConverter
    {
        #region IValueConverter メンバ
        private static readonly FontStyle Default = FontStyles.Normal;

        public object ConvertBack(Object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var fc = new System.Windows.FontStyleConverter();
            if (value is FontStyle)
            {
                return (fc.ConvertToString((FontStyle)value));
            }
            else
            {
                return ("Normal");
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var fc = new System.Windows.FontStyleConverter();
            var val = value as string;
            // The second check only asks whether the string type can be converted, not whether
            // this text names a valid style.
            if (string.IsNullOrEmpty(val) || !fc.CanConvertFrom(val.GetType()))
            {
                return Default;
            }
            else
            {
                return ((FontStyle)fc.ConvertFrom(val));
            }
        }

        #endregion
    }
}
