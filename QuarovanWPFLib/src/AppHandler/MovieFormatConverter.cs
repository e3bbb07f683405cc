namespace Quarovan.WPFLib.AppHandler
{
    using System;
    using System.Diagnostics.Contracts;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;
    using Quarovan.WPFLibCore;
    using Quarovan.WPFLib.Common;


    /// <summary>
    /// Converter
    /// XMLデータのMovieFomatはStringだが、アプリケーションはMovieFormat型。
    /// Bindingのタイミングでの変換をサポートする
    /// </summary>
    public class MovieFormatConverter : IValueConverter
    {
        /// <summary>
        /// 取り出し時のデフォルトの値
        /// </summary>
        private static readonly MovieFormat Default;

        /// <summary>
        /// ターゲット側からソース側への値の変換を行います。
        /// アプリケーション値からXMLデータへの変換
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-MovieFormat value is written back as the default name rather than
            // failing.
            if ( !(value is MovieFormat) )
            {
                return Default.ToString();
            }

            return ((MovieFormat)value).ToString();
        }

        /// <summary>
        /// ソース側からターゲット側への値の変換を行います
        /// XMLのデータからアプリケーション値への変換
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = value as string;
            if (str == null)
            {
                // A missing text yields the default, so absent data still binds to a valid value.
                return Default;
            }

            // An unknown or empty name falls back to the default.
            MovieFormat result;
            return Enum.TryParse(str, out result) ? result : Default;
        }
    }
}
