/*
 * Parses comma-separated text of exactly eight numbers into a CD3DSquarePoly. Corner pairs are
 * read in the order left-top, right-top, right-bottom, left-bottom. ConvertBack always yields an
 * empty string.
 */
using System;
using System.Windows.Data;
using Quarovan.WPFLib.Common.PhotoMovie;
using System.Windows;

namespace Quarovan.WPFLib.Common
{
    public class PolyConverter : IValueConverter
    {
        #region IValueConverter メンバ
        public object ConvertBack(Object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (string.Empty);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var val = value as string;
            if (string.IsNullOrEmpty(val))
            {
                return (null);
            }
            else
            {
                var list = val.Split(',');
                var data = new double[list.Length];
                for (int i = 0; i < list.Length; i++)
                {
                    // Numbers are parsed with the binding's culture. Any piece that is not a
                    // number makes double.Parse throw instead of returning null.
                    data[i] = double.Parse(list[i], culture);
                }
                // For example, "0,0,1,0,1,1,0,1" fills a unit square going around from its
                // top-left corner. Seven or nine values give null.
                if (data != null && data.Length == 8)
                {
                    var ret = new CD3DSquarePoly();
                    ret.Normalize();
                    ret.LTx = data[0];
                    ret.LTy = data[1];
                    ret.RTx = data[2];
                    ret.RTy = data[3];
                    ret.RBx = data[4];
                    ret.RBy = data[5];
                    ret.LBx = data[6];
                    ret.LBy = data[7];
                    return (ret);
                }
                else
                {
                    return (null);
                }
            }
        }

        #endregion
    }
}
