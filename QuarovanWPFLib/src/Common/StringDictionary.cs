using System.Collections.Generic;

namespace Quarovan.WPFLib.Utility
{
    /// <summary>
    /// "key=value;key=value"形式の文字列の辞書
    /// </summary>
    public class StringDictionary : Dictionary<string, string>
    {
        /// <summary>
        /// Items are split on ';' and each at its first '='. Items without '=' are skipped, and a
        /// later key replaces an earlier one. Null gives an empty dictionary.
        /// </summary>
        public static StringDictionary Create(string text)
        {
            var ret = new StringDictionary();
            foreach (var item in (text ?? string.Empty).Split(';'))
            {
                int pos = item.IndexOf('=');
                if (pos >= 0)
                {
                    ret[item.Substring(0, pos)] = item.Substring(pos + 1);
                }
            }
            return ret;
        }
    }
}
