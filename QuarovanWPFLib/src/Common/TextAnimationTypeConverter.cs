/*
 * Maps between a TextAnimationType name held as a string and the enum value, with Convert turning
 * text into the enum and ConvertBack turning the enum back into its name. Null text, or a value of
 * another type, falls back to one shared default.
 */
using System;
using System.Windows.Data;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Common
{
    public class TextAnimationTypeConverter : IValueConverter
    {
        #region IValueConverter メンバ
        /// <summary>
        /// Never assigned, so it holds the enum's zero value.
        /// </summary>
        private static readonly TextAnimationType Default;
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is TextAnimationType)
            {
                return (((TextAnimationType)value).ToString());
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
                // Enum.Parse throws for an unknown or wrongly cased name.
                return Enum.Parse(typeof(TextAnimationType), val);
            }
        }

        #endregion
    }
}
