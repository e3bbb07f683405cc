/*
 * Declares an attribute that names the value converter used to turn a property into a string. Also
 * defines DoubleConverter, which converts between string and double in the invariant culture. It
 * returns 0.0 or its string form when the input has the wrong type.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Quarovan.WPFLib.Common
{
    /// <summary>
    /// プロパティの文字列変換に使う値コンバーターを指定する
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConverterAttribute : Attribute
    {
        public ConverterAttribute(Type converter)
        {
            Converter = converter;
        }

        public Type Converter { get; private set; }
    }

    /// <summary>
    /// double値コンバーター文字列 ←→ double
    /// </summary>
    public class DoubleConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        private static readonly double Default = 0.0;
        #endregion

        #region コンバーター関数
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is double))
            {
                return Default.ToString(CultureInfo.InvariantCulture);
            }
            // The "R" format round-trips, so Convert parses the string back to the same double.
            return ((double)value).ToString("R", CultureInfo.InvariantCulture);
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return Default;
            }
            // Parses with the invariant culture, so "1.5" gives 1.5 whatever the current culture
            // is. A malformed string makes double.Parse throw FormatException.
            return double.Parse(value as string, CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
