/*
 * Converts between a TextBrushingType name and the enum value: Convert parses the string and
 * ConvertBack returns the member's name. Line stands in for null text or a value that is not a
 * TextBrushingType.
 */
using System;
using System.Windows.Data;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Common
{
    public class TextBrusingTypeConverter : IValueConverter
    {
        #region IValueConverter メンバ
        private static readonly TextBrushingType Default = TextBrushingType.Line;
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is TextBrushingType)
            {
                return (((TextBrushingType)value).ToString());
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
                return Enum.Parse(typeof(TextBrushingType), val);
            }
        }

        #endregion
    }
}
