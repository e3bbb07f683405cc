/*
 * Turns a type name into a new easing-function instance, and an easing object back into a type
 * name. Convert builds a fully qualified name and hands it to AssemblyHandler.CreateInstance.
 * ConvertBack shortens the names of built-in easing types, so they come back in the same short
 * form.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace Quarovan.WPFLib.Common
{
    public class EasingTypeConverter : IValueConverter
    {
        #region IValueConverter メンバ
        /// <summary>
        /// Namespace and assembly of the built-in WPF easing functions, used to qualify short
        /// names.
        /// </summary>
        private static readonly string _basenamespace = typeof(EasingFunctionBase).Namespace;
        private static readonly string _assemblyname = typeof(EasingFunctionBase).Assembly.FullName;
        public object ConvertBack(Object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return (string.Empty);
            }
            else
            {
                if (value.GetType().Namespace == _basenamespace)
                {
                    return (value.GetType().Name);
                }
                else
                {
                    // Types outside that namespace are written with their full name but no
                    // assembly part.
                    return (value.GetType().FullName);
                }
            }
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
                string type_text;

                // A name with no dot, such as "CubicEase", becomes
                // System.Windows.Media.Animation.CubicEase followed by a comma and that assembly's
                // full name. A dotted name is passed on unchanged.
                if (val.IndexOf('.') < 0)
                {
                    type_text = _basenamespace + "." + val + "," + _assemblyname;
                }
                else
                {
                    type_text = val;
                }

                return (AssemblyHandler.CreateInstance(type_text));
            }
        }

        #endregion
    }
}
