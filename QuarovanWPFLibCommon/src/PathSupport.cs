/*
 * Resolves path strings that may carry '?'-separated option suffixes into absolute paths, and
 * provides string converters that store text as Base64 of its UTF-16 bytes. GetOptionString splits
 * a path into its base and its options. GetFullPath then anchors the base in one of three ways: a
 * leading '?' anchors it to the entry assembly's folder, SetCurrentPath's stored directory anchors
 * other relative paths, and the process current directory is the fallback. It can re-attach the
 * options afterwards. The converters chain so that whatever a wrapped converter produces is always
 * persisted as a Base64 string.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Data;

namespace Quarovan.WPFLib.Common {
    /// <summary>
    /// カレントパスからの絶対パスを求める
    /// PathOption("str/str/str?option)
    /// カレントディレクトリ対応版
    /// HACK:アプリケーション以外のAppDomainから呼ばれた場合の動作は未保証
    /// </summary>
    public static class PathSupport {
        /// <summary>
        /// Guards _currentpath, so that SetCurrentPath's write and GetFullPath's read of it do not
        /// interleave across threads.
        /// </summary>
        private static object _thislock = new object();

        /// <summary>
        /// カレントパスからのパス取得
        /// </summary>
        /// <param name="path">取得したいパス</param>
        public static string GetFullPath(string path) {
            // Keeps the option suffix, so "a.png?x" resolves to the absolute path with "?x"
            // appended.
            return GetFullPath(path, true);
        }

        //パスを取得する時にオプションを残すかどうか
        public static string GetFullPath(string path, bool remainoptions) {
            try {
                // Null or empty input is returned as is, without wrapping in ResourceException.
                if (string.IsNullOrEmpty(path)) return path;
                string option = string.Empty;
                // For example, "?img/a.png?big" gives fullpath "?img/a.png" and option "big",
                // because an empty first segment keeps the leading '?'.
                string fullpath = GetOptionString(path, out option);

                if (fullpath[0] == '?') {
                    // The '?' marks a path relative to the entry assembly's directory. If the
                    // remainder is already rooted, the method returns the caller's original
                    // string, options included, even when remainoptions is false.
                    fullpath = fullpath.Substring(1);
                    //リソースのカレントディレクトリの取得
                    if (Path.IsPathRooted(fullpath)) return path; //AssemblyLocationからパスを取得

                    string assamblypath = System.Reflection.Assembly.GetEntryAssembly().Location;
                    if (!string.IsNullOrEmpty(assamblypath)) {
                        assamblypath = Path.GetDirectoryName(assamblypath);
                        // For example, with the entry assembly in C:\app, "?img\a.png" becomes
                        // C:\app\img\a.png. If the location is empty, the method falls back to the
                        // process current directory.
                        fullpath = Path.GetFullPath(Path.Combine(assamblypath, fullpath));
                    } else fullpath = Path.GetFullPath(fullpath);
                }
                lock (_thislock) {
                    Uri targeturi = new Uri(fullpath, UriKind.RelativeOrAbsolute);
                    // Only strings that Uri cannot parse as absolute get anchored. Absolute ones,
                    // including "?"-resolved paths from above, pass through unchanged.
                    if (!targeturi.IsAbsoluteUri) {
                        //絶対パスじゃなかったらカレントを見てから、通常ディレクトリ
                        if (!string.IsNullOrEmpty(_currentpath)) fullpath = UriHelper.CombineFileName(_currentpath, fullpath);
                        else fullpath = Path.GetFullPath(fullpath);
                    }
                }

                // The options string is joined back with a single '?', so "x?y" becomes
                // "path?x?y".
                if (remainoptions && !string.IsNullOrEmpty(option)) fullpath = fullpath + '?' + option;

                return fullpath;
            } catch (Exception e) {
                // Every failure, including a null entry assembly or an invalid path, surfaces as
                // ResourceException carrying the input path.
                throw new ResourceException("Failed to GetFullPath (" + path + ")", e);
            }
        }

        private static string RemoveOption(string path) {
            // Keeps everything before the first '?'. A path starting with '?' yields an empty
            // string here, unlike GetOptionString.
            return path.Split('?')[0];
        }

        /// <summary>
        /// Returns the path part and outputs everything after it, joined back with '?'. For
        /// example, "a?x?y" returns "a" with options "x?y", and "?b?x" returns "?b" with options
        /// "x".
        /// </summary>
        public static string GetOptionString(string path, out string options) {
            options = string.Empty;

            if (string.IsNullOrEmpty(path)) return path;

            string[] splitted = path.Split('?');
            string ret = splitted[0];
            int startindex = 1;

            // An empty first segment means the input began with '?'. The next segment is merged
            // into the path so that GetFullPath can detect the assembly-relative marker.
            if (string.IsNullOrEmpty(ret)) {//strings.Emptyの場合は?として取り扱う
                ret = "?";
                if (splitted.Length > 1) {
                    ret = ret + splitted[1];
                    startindex++;
                }
            }
            // startindex skips the segments already consumed as the path: one normally, two for a
            // '?'-prefixed input.
            for (int i = 0; (i + startindex) < splitted.Length; i++) {
                if (i != 0) options += '?';
                options += splitted[i + startindex];
            }

            return ret;
        }

        public static bool Exist(string path) {
            // The options are dropped before the existence check, so "a.png?x" tests a.png.
            return UriHelper.Exists(GetFullPath(path, false));
        }

        //最後のファイル位置などの情報を覚えておく
        private static string _currentpath = null;

        public static void SetCurrentPath(string path) {
            lock (_thislock) {
                // The constructor without a UriKind is used, and only an absolute path is
                // accepted. The stored value is the directory part, so passing a file path makes
                // its folder the base for later relative lookups.
                Uri uri = new Uri(path);

                if (!uri.IsAbsoluteUri) throw new ResourceException(BasicErrorCode.FailedToExecute, "SetCurrentPath Argument is not FullPath :" + path, typeof(PathSupport));
                _currentpath = UriHelper.GetDirectoryName(path);
            }
        }
        /// <summary>
        /// Entries are upper case and have no leading dot. IsImageExt compares them against the
        /// upper-cased extension.
        /// </summary>
        static string[] _imageext = new string[] { "JPG", "BMP", "JPEG", "JFIF", "GIF", "TIF", "TIFF", "PNG" };

        public static bool IsImageExt(string path) {
            // ToUpper uses the current culture. The comparison is exact, so an extension that
            // still has its dot would not match these entries.
            string ext = UriHelper.GetExtension(path).ToUpper();

            foreach (string extlist in _imageext) {
                if (extlist == ext) return true;
            }
            return false;
        }

        //AvalonではMovieExtensionが決まっていない?
        public static bool IsMovieExt(string path) {
            // Every path that is not one of the listed image types counts as a movie, including
            // paths with no extension.
            return !IsImageExt(path);
        }
    }

    /// <summary>
    /// byte[]形式として保存するための変換機
    /// Shift-JISを使うと、epsilonのような文字を保存できないので注意
    /// </summary>
    public class SerializeBase64Converter : IValueConverter {
        /// <summary>
        /// string->base64 文字列
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            //Unicodeに変更
            Encoding encode = Encoding.GetEncoding("utf-16");
            string ret = value as string;
            string convb64 = "";

            if (ret != null) {
                // "utf-16" is little-endian UTF-16, so "A" becomes bytes 41 00, which encode to
                // "QQA=". A non-string value yields an empty string rather than null.
                convb64 = System.Convert.ToBase64String(encode.GetBytes(ret));
            }

            return convb64;
        }

        /// <summary>
        /// base64文字列->string
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            string val = value as string;

            //Unicodeに変更
            Encoding encode = Encoding.GetEncoding("utf-16");

            string convs = "";
            if (val != null) {
                // This reverses ConvertBack. Input that is not valid Base64 throws
                // FormatException, and a non-string value yields "".
                convs = encode.GetString(System.Convert.FromBase64String(val));
            }

            return convs;
        }
    }

    /// <summary>
    /// SerializeBase64Converterと任意のConvertを繋げたものをIValueConverterにする。
    /// SerializeBase64Converterを中間に噛ますため、型を任意に定めることは出来ない。
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Base64Wrapper<T> : IValueConverter {
        public Base64Wrapper() {
            // If T does not implement IValueConverter, _myconverter stays null and the wrapper
            // behaves as a plain SerializeBase64Converter. T needs a public parameterless
            // constructor.
            _myconverter = Activator.CreateInstance<T>() as IValueConverter;
            _base64converter = new SerializeBase64Converter();
        }

        #region IValueConverter メンバ

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            object inter = null;

            if (_myconverter != null) {//割と有り得る。
                inter = _myconverter.ConvertBack(value, targetType, parameter, culture);
            } else inter = value;

            // Saving order: the inner converter runs first, and its result is then Base64-encoded.
            // The result is a Base64 string only if the inner result is a string, otherwise it is
            // "".
            return _base64converter.ConvertBack(inter, typeof(string), null, culture);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Loading runs in reverse order: the value is Base64-decoded to a string first, and
            // the inner converter receives that string.
            object inter = _base64converter.Convert(value, typeof(string), null, culture);

            if (_myconverter != null) {//割と有り得る。
                inter = _myconverter.Convert(inter, targetType, parameter, culture);
            }
            return inter;
        }

        #endregion

        #region フィールド

        private IValueConverter _myconverter;
        private SerializeBase64Converter _base64converter;

        #endregion
    }

    public class StringConverter : IValueConverter {
        #region IValueConverter メンバ

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // A pass-through in both directions, usable wherever a converter type is required but
            // the value needs no change.
            return value;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value;
        }

        #endregion
    }
}
