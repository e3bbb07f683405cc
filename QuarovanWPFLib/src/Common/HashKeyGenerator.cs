/*
 * Hands out sequential short keys by counting in base 62 over the character table, one digit per
 * list entry, with the lowest digit first.
 */
using System.Collections.Generic;

namespace Quarovan.WPFLib.Common
{
    /// <summary>
    /// ハッシュキーの生成クラス
    /// </summary>
    public static class HashKeyGenerator
    {
        private static List<int> _keycode = new List<int>() { 0 };
        private static string _words = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

        public static string HashKey()
        {
            lock ( _thisLock )
            {
                char[] buf = new char[_keycode.Count];
                for ( int i = 0; i < _keycode.Count; ++i )
                    buf[i] = _words[_keycode[i]];

                // The counter advances under the same lock as the read, so two callers never get
                // the same key.
                Update( 0 );

                return new string( buf );
            }
        }

        private static void Update( int index )
        {
            // A carry past the top digit appends a new digit of 0, not 1: the 62nd call returns
            // "z", the 63rd "00" and the 64th "10".
            if ( index >= _keycode.Count )
            {
                _keycode.Add( 0 );
                return;
            }

            ++_keycode[index];
            if ( _keycode[index] < _words.Length )
                return;

            _keycode[index] = 0;
            Update(index + 1);
        }

        private static object _thisLock = new object();
    }
}
