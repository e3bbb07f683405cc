/*
 * Maps weight text to a FontWeight through WPF's System.Windows.FontWeightConverter, like the
 * plain font weight converter. It returns null instead of Normal for null or empty text, and
 * writes anything that is not a FontWeight back as an empty string.
 */
using System;
using System.Windows.Data;
using Quarovan.WPFLib.Common.PhotoMovie;
using System.Windows;

namespace Quarovan.WPFLib.Common
{
    public class NullableFontWeightConverter : IValueConverter
    {
        #region IValueConverter メンバ

        public object ConvertBack(Object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var fc = new System.Windows.FontWeightConverter();
            if (value is FontWeight)
            {
                return (fc.ConvertToString((FontWeight)value));
            }
            else
            {
                return (string.Empty);
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var fc = new System.Windows.FontWeightConverter();
            var val = value as string;
            if (string.IsNullOrEmpty(val) || !fc.CanConvertFrom(val.GetType()))
            {
                // The result is null, not a FontWeight, so callers must accept a missing value.
                return (null);
            }
            else
            {
                return ((FontWeight)fc.ConvertFrom(val));
            }
        }

        #endregion
    }
}
