/*
 * Converts WPF media values. KeySplineConverter writes a KeySpline's two control points as four
 * comma-separated numbers and reads them back through the shared NumberList. DesignConverter maps
 * a byte-based Color to DesignColor components in the range 0 to 1.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Quarovan.WPFLib.Common
{
    /// <summary>
    /// スプライン値コンバーター文字列"X1,Y1,X2,Y2" ←→ KeySpline
    /// </summary>
    public class KeySplineConverter : IValueConverter
    {
        #region コンバーター関数
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or a value of another type is written as a default KeySpline, whose control
            // points are (0,0) and (1,1).
            var ks = value as KeySpline ?? new KeySpline();
            return NumberList.Join(ks.ControlPoint1.X, ks.ControlPoint1.Y, ks.ControlPoint2.X, ks.ControlPoint2.Y);
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return new KeySpline();
            }
            // An X outside 0..1 makes the KeySpline constructor throw ArgumentException.
            var v = NumberList.Parse(value as string, 4);
            return new KeySpline(v[0], v[1], v[2], v[3]);
        }
        #endregion
    }

    /// <summary>
    /// WPFの型からデザイン用の型への変換
    /// </summary>
    public static class DesignConverter
    {
        /// <summary>
        /// 0..255の各要素を0..1のDesignColorにする
        /// </summary>
        public static DesignColor ColorConvert(Color color)
        {
            // Each byte is divided by 255, so 255 maps to 1.0 and 128 to about 0.502.
            return new DesignColor() { Red = color.R / 255.0, Green = color.G / 255.0, Blue = color.B / 255.0, Alpha = color.A / 255.0 };
        }
    }
}
