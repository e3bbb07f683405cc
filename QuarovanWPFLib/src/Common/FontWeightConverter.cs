/*
 * Converts between font weight text such as "Bold" and a FontWeight, handing parsing and
 * formatting to WPF's System.Windows.FontWeightConverter. This class has the same short name, so
 * the WPF type must be written out in full. Null or empty text gives Normal, and a value that is
 * not a FontWeight is written back as "Normal".
 */
using System;
using System.Windows.Data;
using Quarovan.WPFLib.Common.PhotoMovie;
using System.Windows;

namespace Quarovan.WPFLib.Common
{
    public class FontWeightConverter : IValueConverter
    {
        #region IValueConverter メンバ
        private static readonly FontWeight Default = FontWeights.Normal;

        public object ConvertBack(Object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var fc = new System.Windows.FontWeightConverter();
            if (value is FontWeight)
            {
                return (fc.ConvertToString((FontWeight)value));
            }
            else
            {
                return ("Normal");
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var fc = new System.Windows.FontWeightConverter();
            var val = value as string;
            // The second check only asks whether the string type can be converted, not whether
            // this text names a valid weight.
            if (string.IsNullOrEmpty(val) || !fc.CanConvertFrom(val.GetType()))
            {
                return Default;
            }
            else
            {
                return ((FontWeight)fc.ConvertFrom(val));
            }
        }

        #endregion
    }
}
