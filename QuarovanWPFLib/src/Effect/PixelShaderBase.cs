using System.Windows;
using Microsoft.Practices.Prism.ViewModel;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// ピクセルシェーダーの(一部の)エフェクト処理を行うエフェクトオブジェクトの基本クラスです。
    /// </summary>
    /// <remarks>
    /// このクラスは <see cref="EffectBase"/> を継承する標準的なエフェクトに関するすべてのフレームワークを実装するほか、
    /// (コードの共有のために) 派生クラスが HLSL のピクセルシェーダーを利用できるようになっています。<br/>
    /// シェーダー固有の設定は派生クラスの <see cref="SetupShader"/> メソッドで行ってください。<br/>
    /// エフェクトの描画は派生クラスの <see cref="Render"/> メソッド中で行ってください。<br/>
    /// <see cref="FillPixelShader"/> は最も簡潔なシェーダーの例であり参考になります。<br/>
    /// </remarks>
    public abstract class PixelShaderBase : EffectBase
    {

        /// <summary>
        /// ピクセルシェーダーの本体となる <see cref="CD3D10Effect"/> を取得/設定します。
        /// </summary>
        public CD3D10Effect EffectBody
        {
            get;
            set;
        }

        /// <summary>
        /// ピクセルシェーダーの本体上のテクニック(テクニックごとに使用するピクセルシェーダーを変更することができます)を取得/設定します。
        /// </summary>
        public CD3D10EffectTechnique Technique
        {
            get;
            set;
        }

        /// <summary>
        /// ピクセルシェーダー上で使われるテクスチャ変数を取得/設定します。
        /// </summary>
        public CD3D10EffectResourceVar SrcTexture
        {
            get;
            set;
        }

        /// <summary>
        /// 派生クラスが HLSL ピクセルシェーダーのインスタンスを作成する際に利用可能な基本クラスのコンストラクタです。
        /// </summary>
        protected PixelShaderBase()
        {
            // Scales start at 1.0 and alpha output is off until a caller or binding changes them.
            ScaleHorz = 1.0;
            ScaleVert = 1.0;
            RenderAlpha = false;
            // The effect object is created here, but the technique and texture variable are looked
            // up only in SetupShader, after a derived class has attached its shader source.
            EffectBody = new CD3D10Effect();
        }

        /// <summary>
        /// 引数に <see langword="true" /> が指定された場合に <see cref="EffectBody"/> の解放を行います。
        /// </summary>
        /// <param name="disposing"><see langword="true" /> の場合、アンマネージド リソースとマネージド リソースの両方を解放 (破棄) できることを意味します。<br/><see langword="false" /> の場合、アンマネージド リソースのみを解放できることを意味します。</param>
        protected override void Dispose(bool disposing)
        {
            // The effect is released only on an explicit dispose. Clearing the reference makes a
            // second call skip it.
            if (disposing && EffectBody != null)
            {
                EffectBody.Dispose();
                EffectBody = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// エフェクトをレンダリングします。
        /// </summary>
        /// <param name="src">入力元のテクスチャ</param>
        /// <param name="dest">出力先のテクスチャ</param>
        /// <param name="rcSrc">入力元のテクスチャで利用する領域</param>
        /// <param name="poly">出力用の多辺形情報</param>
        /// <param name="szInter">出力先のテクスチャのサイズ</param>
        /// <param name="currenttime">現在のタイムカウンター(ミリ秒)</param>
        /// <param name="cansrcdispose"><paramref name="src"/> を再利用しても良いのであれば <see langword="true"/></param>
        /// <param name="szDest"><paramref name="dest"/> が NULL の場合に作成する結果テクスチャのサイズ</param>
        /// <returns>エフェクトによって作成した結果テクスチャ</returns>
        /// <remarks>
        /// エフェクトが無効な場合は <paramref name="dest"/> をそのまま返します。<br/>
        /// それ以外の場合は引数をそのまま <see cref="Render"/> メソッドに指定し、描画後にテクスチャ変数の設定を解除します。<br/>
        /// </remarks>
        public override DesignTexture DoRender(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, long currenttime, bool cansrcdispose, Size szDest)
        {
            // An inactive effect does no work and returns dest unchanged, which may be null. It
            // does not fall back to src.
            if (!Active)
            {
                return dest;
            }
            // The current time is stored before rendering so animated values read in Render
            // resolve at this frame's time.
            CurrentTime = currenttime;
            try
            {
                // Render receives every argument except currenttime, which it reads back through
                // CurrentTime.
                return Render(src, dest, rcSrc, poly, szInter, cansrcdispose, szDest);
            }
            finally
            {
                // SrcTexture stays null for shaders whose SetupShader never calls this base, such
                // as BltPixelShader, so the unbind must be guarded.
                if (SrcTexture != null)
                {
                    // Unbinding the source texture even when Render throws keeps the effect from
                    // holding a texture that the caller may dispose or reuse.
                    SrcTexture.Set(null);
                }
            }
        }

        /// <summary>
        /// HLSL ピクセルシェーダーのテクニックとテクスチャ変数を取得します。
        /// </summary>
        protected override void SetupShader()
        {
            // Every shader source attached by a derived class must define a technique with this
            // name and a texture variable with the next name.
            Technique = EffectBody.GetTechnique("BasicTech");
            SrcTexture = EffectBody.GetResourceVar("g_texture");
            base.SetupShader();
        }

        /// <summary>
        /// <see cref="DoRender"/> メソッドの出力先のテクスチャが NULL の場合に行われるテクスチャ作成処理を行います。
        /// </summary>
        /// <param name="dest"><see cref="DoRender"/> メソッドに渡された <paramref name="dest"/> の値</param>
        /// <param name="szDest"><see cref="DoRender"/> メソッドに渡された <paramref name="szDest"/> の値</param>
        /// <returns>作成した出力先のテクスチャまたは渡された <paramref name="dest"/> の値(NULL 以外の場合)</returns>
        protected DesignTexture CreateDestTexture(DesignTexture dest, Size szDest)
        {
            // A texture supplied by the caller is reused as is, and szDest is then ignored.
            if (dest != null)
            {
                return dest;
            }
            DesignTexture destT = new DesignTexture();
            try
            {
                // The size is truncated, not rounded. For example, 99.7 x 50.2 becomes a 99 x 50
                // texture.
                destT.CreateFloatingTexture(D3DTextureType.Default, (int)szDest.Width, (int)szDest.Height);
                DesignTexture result = destT;
                // Ownership passes to the caller from here on. If creation throws, destT is still
                // set and the finally block disposes it.
                destT = null; // to no dispose
                return result;
            }
            finally
            {
                if (destT != null)
                {
                    destT.Dispose();
                }
            }
        }

        /// <summary>
        /// シェーダー本体を描画します。
        /// </summary>
        /// <param name="src"><see cref="DoRender"/> に指定された <paramref name="src"/> の値</param>
        /// <param name="dest"><see cref="DoRender"/> に指定された <paramref name="dest"/> の値</param>
        /// <param name="rcSrc"><see cref="DoRender"/> に指定された <paramref name="rcSrc"/> の値</param>
        /// <param name="poly"><see cref="DoRender"/> に指定された <paramref name="poly"/> の値</param>
        /// <param name="szInter"><see cref="DoRender"/> に指定された <paramref name="szInter"/> の値</param>
        /// <param name="cansrcdispose"><see cref="DoRender"/> に指定された <paramref name="cansrcdispose"/> の値</param>
        /// <param name="szDest"><see cref="DoRender"/> に指定された <paramref name="szDest"/> の値</param>
        /// <returns>出力結果のテクスチャ</returns>
        protected abstract DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest);

    }
}
