/*
 * Static pass-through points for engine settings: quality mode, a stored texture size and hash-key
 * comparison, each forwarded to native or effect code.
 */
using System.Windows;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Effect;

namespace Quarovan.WPFLib.Common
{
    /// <summary>
    /// 処理のコントロールを行うための雑クラス。
    /// </summary>
    public static class EngineControler
    {
        public static void SetQualityMode(bool value)
        {
            // The native layer and the effect classes get the same flag, native first.
            CD3D10Wrapper.SetQualityMode( value );
            EffectBase.SetQualityMode( value );
        }

        private static Size _texturequalitysize = new Size( 0, 0 );

        public static Size TextureQualitySize
        {
            get { return _texturequalitysize; }
            set { _texturequalitysize = value; }
        }

        public static int CompareHashKey(string path, string key)
        {
            return CHashChecker.CompareHashKey( path, key );
        }
    }
}
