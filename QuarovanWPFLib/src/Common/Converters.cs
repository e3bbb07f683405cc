/*
 * Converts between the text kept in stored data and typed values for WPF bindings. Each Convert
 * parses a string into the value, and each ConvertBack formats the value back into text, so the
 * string is the source side of the binding. Non-string input to Convert, and input of the wrong
 * type to ConvertBack, fall back to a fixed default, while malformed text throws. Numbers are
 * written with InvariantCulture. The compound types share NumberList, which joins and splits on
 * commas and requires an exact count of values.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Quarovan.WPFLib.Common
{
    #region Number
    /// <summary>
    /// bool値コンバーター文字列 ←→ bool
    /// </summary>
    public class BoolConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        private static readonly bool Default = false;
        #endregion

        #region コンバーター関数
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Stored as "True" or "False".
            return (value is bool ? (bool)value : Default).ToString();
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null and non-string values give false instead of throwing.
            if (!(value is string))
            {
                return Default;
            }
            // bool.Parse ignores case and throws FormatException on any other text.
            return bool.Parse(value as string);
        }
        #endregion
    }

    /// <summary>
    /// int値コンバーター文字列 ←→ int
    /// </summary>
    public class IntConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        private static readonly int Default = 0;
        #endregion

        #region コンバーター関数
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Any value that is not a boxed int, including a boxed long or null, is stored as "0".
            return (value is int ? (int)value : Default).ToString(CultureInfo.InvariantCulture);
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return Default;
            }
            // InvariantCulture keeps the text the same on every machine. Text with a group
            // separator such as "1,000" throws FormatException, and a number outside int's range
            // throws OverflowException.
            return int.Parse(value as string, CultureInfo.InvariantCulture);
        }
        #endregion
    }

    /// <summary>
    /// long値コンバーター文字列 ←→ long
    /// </summary>
    public class LongConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        private static readonly long Default = 0L;
        #endregion

        #region コンバーター関数
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Only a boxed long is written as itself; a boxed int fails the type test and is
            // stored as "0".
            return (value is long ? (long)value : Default).ToString(CultureInfo.InvariantCulture);
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return Default;
            }
            // Same parsing rules as IntConverter, over the range of long.
            return long.Parse(value as string, CultureInfo.InvariantCulture);
        }
        #endregion
    }
    #endregion

    #region Time
    /// <summary>
    /// 時間値コンバーター文字列(TimeSpan形式) ←→ long(100ns単位)
    /// </summary>
    public class TimeToLongConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        private static readonly long Default = 0L;
        #endregion

        #region コンバーター関数
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // TimeSpan's own format is invariant: 10,000,000 ticks become "00:00:01".
            return new TimeSpan(value is long ? (long)value : Default).ToString();
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null gives 0 ticks; any other string is passed to
            // RefferenceTimeParameter.ConvertTime, whose format rules apply.
            if (!(value is string))
            {
                return Default;
            }
            return RefferenceTimeParameter.ConvertTime(value as string);
        }
        #endregion
    }

    /// <summary>
    /// 時間パラメータコンバーター文字列 ←→ AnimationTimeParameter
    /// 時間は"00:00:01"、比率は"0.5"の形で保存する
    /// </summary>
    public class TimeToParamConverter : IValueConverter
    {
        #region コンバーター関数
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or a value of another type is written as AnimationTimeParameter.Default.
            var param = value as AnimationTimeParameter ?? AnimationTimeParameter.Default;
            if (param.IsTimeRate)
            {
                // "R" keeps the rate exact when it is read back, so 0.5 becomes "0.5". That text
                // has no ':', so Convert reads it back as a rate.
                return param.TimeRate.ToString("R", CultureInfo.InvariantCulture);
            }
            // A time is written in TimeSpan's constant form, so 15,000,000 ticks become
            // "00:00:01.5000000". That text always contains ':', so Convert reads it back as a
            // time.
            return new TimeSpan(param.TimeValue).ToString();
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (text == null)
            {
                return AnimationTimeParameter.Default;
            }
            // A time always has a ':'; without one the text is a rate, so "0.5" is never read as
            // a TimeSpan (which would be half a day).
            if (text.IndexOf(':') < 0)
            {
                // Parsed with InvariantCulture, so the decimal point is always '.'.
                return new AnimationTimeParameter(double.Parse(text, CultureInfo.InvariantCulture));
            }
            return new AnimationTimeParameter(RefferenceTimeParameter.ConvertTime(text));
        }
        #endregion
    }
    #endregion

    #region Shared
    /// <summary>
    /// 列挙型値コンバーター文字列 ←→ T
    /// </summary>
    public class EnumConverter<T> : IValueConverter where T : struct
    {
        #region コンバーター関数
        /// <summary>
        /// When T has several names for one value, ToString may write any of them, and each name
        /// parses back to the same value.
        /// </summary>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or any other type is stored as the name of default(T).
            return (value is T ? (T)value : default(T)).ToString();
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                // Null or non-string input gives default(T), the enum value 0.
                return default(T);
            }
            // Case-sensitive; an unknown name throws ArgumentException.
            return Enum.Parse(typeof(T), value as string);
        }
        #endregion
    }

    /// <summary>
    /// 色値コンバーター文字列"Red,Green,Blue,Alpha" ←→ DesignColor
    /// 各要素は1.0を超えてもよい
    /// </summary>
    public class ColorParameterConverter : IValueConverter
    {
        #region コンバーター関数
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or a value of another type is written as DesignColor.Black.
            var c = value as DesignColor ?? DesignColor.Black;
            // The order is Red, Green, Blue, Alpha, which matches the indexes Convert reads.
            return NumberList.Join(c.Red, c.Green, c.Blue, c.Alpha);
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return DesignColor.Black;
            }
            // Exactly four values are required; "1,0.5,0,1" gives Red 1, Green 0.5, Blue 0 and
            // Alpha 1.
            var v = NumberList.Parse(value as string, 4);
            return new DesignColor() { Red = v[0], Green = v[1], Blue = v[2], Alpha = v[3] };
        }
        #endregion
    }

    /// <summary>
    /// 4x4行列コンバーター文字列(MT11からMT44まで行順の16値) ←→ DesignMatrix4x4
    /// </summary>
    public class Design4x4MatrixConverter : IValueConverter
    {
        #region コンバーター関数
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or a value of another type is written as DesignMatrix4x4.Normalize.
            var m = value as DesignMatrix4x4 ?? DesignMatrix4x4.Normalize;
            // Values are written row by row, so position 4 is MT21 and position 15 is MT44;
            // Convert reads the same order.
            return NumberList.Join(m.MT11, m.MT12, m.MT13, m.MT14, m.MT21, m.MT22, m.MT23, m.MT24,
                                   m.MT31, m.MT32, m.MT33, m.MT34, m.MT41, m.MT42, m.MT43, m.MT44);
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return DesignMatrix4x4.Normalize;
            }
            // Fifteen or seventeen values throw FormatException from NumberList.Parse.
            var v = NumberList.Parse(value as string, 16);
            return new DesignMatrix4x4()
            {
                MT11 = v[0], MT12 = v[1], MT13 = v[2], MT14 = v[3],
                MT21 = v[4], MT22 = v[5], MT23 = v[6], MT24 = v[7],
                MT31 = v[8], MT32 = v[9], MT33 = v[10], MT34 = v[11],
                MT41 = v[12], MT42 = v[13], MT43 = v[14], MT44 = v[15]
            };
        }
        #endregion
    }

    /// <summary>
    /// 座標値コンバーター文字列"X,Y" ←→ Point
    /// </summary>
    public class PointConverter : IValueConverter
    {
        #region コンバーター関数
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // A value that is not a Point is written as "0,0".
            var pt = value is Point ? (Point)value : new Point();
            return NumberList.Join(pt.X, pt.Y);
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return new Point();
            }
            // Exactly two values are required; "3.5,-2" gives X 3.5 and Y -2.
            var v = NumberList.Parse(value as string, 2);
            return new Point(v[0], v[1]);
        }
        #endregion
    }

    /// <summary>
    /// 矩形値コンバーター文字列"X,Y,Width,Height" ←→ Rect
    /// </summary>
    public class RectConverter : IValueConverter
    {
        #region コンバーター関数
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // A value that is not a Rect becomes a zero-size Rect at the origin, which is not
            // Empty and is written as "0,0,0,0".
            var rc = value is Rect ? (Rect)value : new Rect();
            // Rect.Empty has negative infinite sizes, which the Rect constructor refuses.
            return rc.IsEmpty ? "Empty" : NumberList.Join(rc.X, rc.Y, rc.Width, rc.Height);
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return new Rect();
            }
            // An exact, case-sensitive match with what ConvertBack writes for Rect.Empty. It is
            // checked before parsing because "Empty" is not four numbers.
            if ((string)value == "Empty")
            {
                return Rect.Empty;
            }
            // A negative width or height makes the Rect constructor throw ArgumentException.
            var v = NumberList.Parse(value as string, 4);
            return new Rect(v[0], v[1], v[2], v[3]);
        }
        #endregion
    }

    /// <summary>
    /// カンマ区切りの数値列(InvariantCulture)
    /// </summary>
    internal static class NumberList
    {
        /// <summary>
        /// "R" writes each double so that it parses back to the same value; Join(0.1, 2) gives
        /// "0.1,2".
        /// </summary>
        public static string Join(params double[] values)
        {
            var list = new string[values.Length];
            for (int i = 0; i < values.Length; ++i)
            {
                list[i] = values[i].ToString("R", CultureInfo.InvariantCulture);
            }
            return string.Join(",", list);
        }

        /// <summary>
        /// A count other than the expected one, or a piece that is not a number, throws
        /// FormatException.
        /// </summary>
        public static double[] Parse(string text, int count)
        {
            // The text is split before any number is parsed, so a comma is never read as a group
            // separator. An empty text gives one empty piece, which fails either the count check
            // or double.Parse.
            var list = text.Split(',');
            if (list.Length != count)
            {
                throw new FormatException(text);
            }
            var ret = new double[count];
            for (int i = 0; i < count; ++i)
            {
                // double.Parse allows whitespace around a piece, so "1, 2" reads as 1 and 2.
                ret[i] = double.Parse(list[i], CultureInfo.InvariantCulture);
            }
            return ret;
        }
    }
    #endregion
}
