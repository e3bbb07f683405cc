/*
 * Converts between four comma-separated numbers and a Thickness, reading and writing them in the
 * same order (Top, Left, Bottom, Right) with the binding's culture. Null text, or a count of parts
 * other than four, gives a zero Thickness.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Quarovan.WPFLib.Common
{
    public class ThicknessConverter : IValueConverter
    {
        #region IValueConverter メンバ
        private static readonly Thickness Default = new Thickness(0,0,0,0);
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Thickness)
            {
                Thickness th = (Thickness)value;
                // For example, a Thickness with Left 1, Top 2, Right 3, Bottom 4 is written as
                // "2,1,4,3".
                return (string.Format(culture, "{0},{1},{2},{3}", th.Top,th.Left,th.Bottom,th.Right));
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
                var list = val.Split(',');
                var ret = new Thickness();
                if (list.Length != 4)
                {
                    ret = Default;
                }
                else
                {
                    // A part that is not a number makes double.Parse throw.
                    ret.Top    = double.Parse(list[0], culture);
                    ret.Left   = double.Parse(list[1], culture);
                    ret.Bottom = double.Parse(list[2], culture);
                    ret.Right  = double.Parse(list[3], culture);
                }
                return (ret);
            }
        }

        #endregion
    }
}
