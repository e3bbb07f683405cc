using System;
using System.Windows.Data;
using System.Globalization;
using System.Collections.Generic;
using System.Windows;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Common
{
    #region Picture
    /// <summary>
    /// 水平オブジェクト整列の値コンバーター文字列 ←→ ObjectAlignHorz
    /// </summary>
    public class ObjectAlignHorzConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        private static readonly ObjectAlignHorz Default = ObjectAlignHorz.Left;
        #endregion

        #region コンバーター関数
        /// <summary>
        /// ConvertBack関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or any other type is stored as the name of Default ("Left"), so the stored text
            // is always a member name.
            if (!(value is ObjectAlignHorz))
            {
                return Default.ToString();
            }
            else
            {
                return ((ObjectAlignHorz)value).ToString();
            }
        }
        
        /// <summary>
        /// 変換関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Only a non-string input, null included, falls back to Default. An unknown name is
            // not turned into Default.
            if (!(value is string))
            {
                return Default;
            }
            else
            {
                // Enum.Parse is case-sensitive and throws ArgumentException on "" or an unknown
                // name. It also accepts a numeric string and returns that value even when no
                // member has it.
                return Enum.Parse(typeof(ObjectAlignHorz), value as string);
            }
        }
        #endregion
    }


    /// <summary>
    /// 垂直オブジェクト整列の値コンバーター文字列 ←→ ObjectAlignVert
    /// </summary>
    public class ObjectAlignVertConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        private static readonly ObjectAlignVert Default = ObjectAlignVert.Top;
        #endregion

        #region コンバーター関数
        /// <summary>
        /// ConvertBack関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or any other type is stored as the name of Default ("Top").
            if (!(value is ObjectAlignVert))
            {
                return Default.ToString();
            }
            else
            {
                return ((ObjectAlignVert)value).ToString();
            }
        }

        /// <summary>
        /// 変換関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Only non-string input falls back to Default. Bad text goes on to Enum.Parse.
            if (!(value is string))
            {
                return Default;
            }
            else
            {
                // A name that does not match exactly, case included, throws ArgumentException.
                return Enum.Parse(typeof(ObjectAlignVert), value as string);
            }
        }
        #endregion
    }
    #endregion

    #region Program
    /// <summary>
    /// Base64文字列値コンバーター
    /// </summary>
    public class Base64Converter : IValueConverter
    {
        #region コンバーター関数
        /// <summary>
        /// ConvertBack関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // UTF-16 here means little-endian with no byte order mark from GetBytes, so "ab"
            // becomes the bytes 61 00 62 00 and the Base64 text "YQBiAA==". Convert must use the
            // same encoding or the text will not round-trip.
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding("utf-16");
            string str = value as string;
            string result = "";

            // Null or non-string input gives an empty string rather than null, so the stored value
            // is never null.
            if (str != null)
            {
                // This direction turns the plain text shown on screen into the Base64 form that is
                // stored.
                result = System.Convert.ToBase64String(enc.GetBytes(str));
            }
            return result;
        }

        /// <summary>
        /// 変換関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // This direction reads the stored Base64 form and gives back plain text, so "YQBiAA=="
            // becomes "ab".
            string str = value as string;
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding("utf-16");
            string result = ""; 

            // Non-string input gives an empty string. A string that is not valid Base64 makes
            // FromBase64String throw FormatException, and nothing here catches it.
            if (str != null)
            {
                result = enc.GetString(System.Convert.FromBase64String(str));
            }

            return result;            
        }
        #endregion
    }


    /// <summary>
    /// Python拡張式Base64文字列値コンバーター
    /// </summary>
    public class ExtBase64Converter : IValueConverter
    {

        #region コンバーター関数
        /// <summary>
        /// ConvertBack関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Text edited on screen goes back to the source untouched, so a "##" prefix removed by
            // Convert is not put back here.
            return value;
        }

        /// <summary>
        /// 変換関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Only this direction changes the text. ConvertBack hands the value back as it is.
            string code = value as string;
            string result = string.Empty;

            if (code != null)
            {
                // The length check comes first so that a one-character string like "#" is not
                // indexed past its end.
                if ((code.Length >= 2) &&
                    (code[0] == '#') && (code[1] == '#'))
                {
                    // Only a leading "##" is removed, so "##abc" becomes "abc". "#abc" and "a##b"
                    // pass through unchanged.
                    result = code.Substring(2);
                }
                else
                {
                    result = code;
                }
            }
            return result;
        }
        #endregion
    }


    /// <summary>
    /// double[]値コンバーター文字列 ←→ double[]
    /// </summary>
    public class DoubleArrayConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        public static readonly double[] Default = { };
        #endregion

        #region コンバーター関数
        /// <summary>
        /// ConvertBack関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Anything that is not a double array, null included, is written as if it were empty.
            if (!(value is double[]))
            {
                value = Default;
            }

            double[] list = value as double[];
            // An empty array is stored as an empty string, which Convert reads back as the empty
            // Default.
            if (list.Length == 0)
            {
                return string.Empty;
            }

            // Items are joined with "," and no spaces, so {1.5, 2} becomes "1.5,2". ToString uses
            // the culture argument, as Convert does.
            string result = list[0].ToString(culture);
            for (int i = 1; i < list.Length; ++i)
            {
                result += "," + list[i].ToString(culture);
            }

            return result;
        }

        /// <summary>
        /// 変換関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null, non-string and empty input all return the shared Default array. That instance
            // is shared by every caller, so it must not be written to.
            if (!(value is string) || (value as string == string.Empty))
            {
                return Default;
            }
            else
            {
                // Each piece between commas must be a whole number that parses in the given
                // culture. An empty piece, as in "1,,2", makes double.Parse throw FormatException.
                var list = (value as string).Split(',');
                var converted = new double[list.Length];
                for (int i = 0; i < list.Length; ++i)
                {
                    converted[i] = double.Parse(list[i], culture);
                }
                return converted;
            }
        }
        #endregion
    }

    /// <summary>
    /// string集合値コンバーター文字列 ←→ ICollection&lt;string&gt;
    /// </summary>
    public class StringCollectionConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        public static readonly ICollection<string> Default = new List<string> { };
        #endregion

        #region コンバーター関数
        /// <summary>
        /// ConvertBack関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // nullチェック
            if (!(value is ICollection<string>))
            {
                // Anything that is not a string collection, null included, is written as if it
                // were empty.
                value = Default;
            }

            ICollection<string> collection = value as ICollection<string>;
            // An empty collection is stored as an empty string, which Convert reads back as the
            // shared Default.
            if (collection.Count == 0)
            {
                return string.Empty;
            }

            string result = string.Empty;
            // Every item is followed by "\n" and the last "\n" is cut off, so ["a","b"] becomes
            // "a\nb", which Convert splits back into the same two items.
            foreach (string s in collection)
            {
                result += s + "\n";
            }
            return result.Substring(0, result.Length - 1);
        }

        /// <summary>
        /// 変換関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // nullチェック
            if (!(value is string) || (value as string == string.Empty))
            {
                return Default;
            }

            // Split keeps empty pieces, so "a\nb\n" gives three items: "a", "b" and "". A "\r"
            // before each "\n" stays on the end of its item.
            var list = (value as string).Split(new char[] { '\n' });
            // A new list is built each time, so the caller may change it without touching Default.
            List<string> result = new List<string>();
            foreach (string s in list)
            {
                result.Add(s);
            }
            return result;
        }
        #endregion
    }
    #endregion

    #region Effect
    /// <summary>
    /// ティルト・シフトフォーカスタイプの値コンバーター文字列 ←→ TiltShiftFocusType
    /// </summary>
    public class TiltShiftFocusTypeConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        private static readonly TiltShiftFocusType Default = TiltShiftFocusType.Linear;
        #endregion

        #region コンバーター関数
        /// <summary>
        /// ConvertBack関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or any other type is stored as the name of Default ("Linear").
            if (!(value is TiltShiftFocusType))
            {
                return Default.ToString();
            }
            else
            {
                return ((TiltShiftFocusType)value).ToString();
            }
        }

        /// <summary>
        /// 変換関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return Default;
            }
            else
            {
                // A stored name that does not match a TiltShiftFocusType member throws and is not
                // replaced by Default.
                return Enum.Parse(typeof(TiltShiftFocusType), value as string);
            }
        }
        #endregion
    }


    /// <summary>
    /// ティルト・シフトブラータイプの値コンバーター文字列 ←→ TiltShiftBlurType
    /// </summary>
    public class TiltShiftBlurTypeConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        private static readonly TiltShiftBlurType Default = TiltShiftBlurType.Linear;
        #endregion

        #region コンバーター関数
        /// <summary>
        /// ConvertBack関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or any other type is stored as the name of Default ("Linear").
            if (!(value is TiltShiftBlurType))
            {
                return Default.ToString();
            }
            else
            {
                return ((TiltShiftBlurType)value).ToString();
            }
        }

        /// <summary>
        /// 変換関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return Default;
            }
            else
            {
                // A stored name that does not match a TiltShiftBlurType member throws and is not
                // replaced by Default.
                return Enum.Parse(typeof(TiltShiftBlurType), value as string);
            }
        }
        #endregion
    }


    /// <summary>
    /// ValueEdgeの値コンバーター文字列 ←→ ValueEdgeParamater
    /// </summary>
    public class ValueEdgeConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        private static readonly ValueEdgeParamater Default = ValueEdgeParamater.Default;
        #endregion

        #region コンバーター関数
        /// <summary>
        /// ConvertBack関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or any other type is written using the Value and Edge of Default.
            var param = value as ValueEdgeParamater;
            if (param == null)
            {
                param = Default;
            }

            // The stored form is "Value,Edge", for example "0.5,Left". The number is formatted
            // with the given culture, as Convert parses it.
            return string.Format(culture, "{0},{1}", param.Value, param.Edge);
        }

        /// <summary>
        /// 変換関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or non-string input gives Default.
            if (!(value is string))
            {
                return Default;
            }
            else
            {
                // The text must split into exactly two pieces on ",". Any other count gives
                // Default, so "" and "1,Left,x" are both read as Default.
                var arg = (value as string).Split(new char[] { ',' });
                if (arg.Length != 2)
                {
                    return Default;
                }
                // A bad number or an unknown edge name throws here and is not caught. A text with
                // the wrong count of pieces returns Default instead.
                return new ValueEdgeParamater() { Value = double.Parse(arg[0], culture), Edge = (EdgeParam)Enum.Parse(typeof(EdgeParam), arg[1]) };
            }
        }
        #endregion
    }


    /// <summary>
    /// テキスト取得タイプの値コンバーター文字列 ←→ TextPickupType
    /// </summary>
    public class TextPickupTypeConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        private static readonly TextPickupType Default = TextPickupType.Word;
        #endregion

        #region コンバーター関数
        /// <summary>
        /// ConvertBack関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or any other type is stored as the name of Default ("Word").
            if (!(value is TextPickupType))
            {
                return Default.ToString();
            }
            else
            {
                return ((TextPickupType)value).ToString();
            }
        }

        /// <summary>
        /// 変換関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return Default;
            }
            else
            {
                // Renaming a TextPickupType member breaks reading of text already stored under the
                // old name.
                return Enum.Parse(typeof(TextPickupType), value as string);
            }
        }
        #endregion
    }

    /// <summary>
    /// テキスト遅延方式の値コンバーター文字列 ←→ TextDelayType
    /// </summary>
    public class TextDelayTypeConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        private static readonly TextDelayType Default = TextDelayType.Monospace;
        #endregion

        #region コンバーター関数
        /// <summary>
        /// ConvertBack関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or any other type is stored as the name of Default ("Monospace").
            if (!(value is TextDelayType))
            {
                return Default.ToString();
            }
            else
            {
                return ((TextDelayType)value).ToString();
            }
        }

        /// <summary>
        /// 変換関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return Default;
            }
            else
            {
                // Renaming a TextDelayType member breaks reading of text already stored under the
                // old name.
                return Enum.Parse(typeof(TextDelayType), value as string);
            }
        }
        #endregion
    }

    /// <summary>
    /// ピクセルシェーダーオーバーレイモードの値コンバーター文字列 ←→ PixelShaderOverlayMode
    /// </summary>
    public class PixelShaderOverlayModeConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        private static readonly PixelShaderOverlayMode Default = PixelShaderOverlayMode.Blend;
        #endregion

        #region コンバーター関数
        /// <summary>
        /// ConvertBack関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or any other type is stored as the name of Default ("Blend").
            if (!(value is PixelShaderOverlayMode))
            {
                return Default.ToString();
            }
            else
            {
                return ((PixelShaderOverlayMode)value).ToString();
            }
        }

        /// <summary>
        /// 変換関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return Default;
            }
            else
            {
                // Renaming a PixelShaderOverlayMode member breaks reading of text already stored
                // under the old name.
                return Enum.Parse(typeof(PixelShaderOverlayMode), value as string);
            }
        }
        #endregion
    }
    #endregion

    #region Render
    /// <summary>
    /// 動画フォーマットの値コンバーター文字列 ←→ MovieFormat
    /// </summary>
    public class MovieFormatConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        private static readonly MovieFormat Default = MovieFormat.AVI;
        #endregion

        #region コンバーター関数
        /// <summary>
        /// ConvertBack関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or any other type is stored as the name of Default ("AVI").
            if (!(value is MovieFormat))
            {
                return Default.ToString();
            }
            else
            {
                return ((MovieFormat)value).ToString();
            }
        }

        /// <summary>
        /// 変換関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return Default;
            }
            else
            {
                // Case must match the member name exactly, so "avi" throws rather than giving AVI.
                return Enum.Parse(typeof(MovieFormat), value as string);
            }
        }
        #endregion
    }


    /// <summary>
    /// シンク拡張方式の値コンバーター文字列 ←→ SinkExtendParamType
    /// </summary>
    public class SinkExtendConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        private static readonly SinkExtendParamType Default = SinkExtendParamType.Symmetry;
        #endregion

        #region コンバーター関数

        /// <summary>
        /// ConvertBack関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or any other type is stored as the name of Default ("Symmetry").
            if (!(value is SinkExtendParamType))
            {
                return Default.ToString();
            }
            else
            {
                return ((SinkExtendParamType)value).ToString();
            }
        }

        /// <summary>
        /// 変換関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return Default;
            }
            else
            {
                // Renaming a SinkExtendParamType member breaks reading of text already stored
                // under the old name.
                return Enum.Parse(typeof(SinkExtendParamType), value as string);
            }
        }
        #endregion
    }
    #endregion

    #region Shared

    /// <summary>
    /// エッジパラメータの値コンバーター文字列 ←→ EdgeParam
    /// </summary>
    public class EdgeParamConverter : IValueConverter
    {
        #region 定数
        /// <summary>
        /// 標準値
        /// </summary>
        private static readonly EdgeParam Default = EdgeParam.Left;
        #endregion

        #region コンバーター関数
        /// <summary>
        /// ConvertBack関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Null or any other type is stored as the name of Default ("Left"). ValueEdgeConverter
            // writes the same names in the second part of its text.
            if (!(value is EdgeParam))
            {
                return Default.ToString();
            }
            else
            {
                return ((EdgeParam)value).ToString();
            }
        }

        /// <summary>
        /// 変換関数
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">変換後のデータ型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>出力値</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return Default;
            }
            else
            {
                // This parses the same names as the Edge part of ValueEdgeConverter, so both
                // converters break together if an EdgeParam member is renamed.
                return Enum.Parse(typeof(EdgeParam), value as string);
            }
        }
        #endregion
    }
    #endregion
}
