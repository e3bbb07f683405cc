/*
 * Renders a source texture through the same AlphaBlend pixel-shader resource as
 * AlphaBlendPixelShader, but builds the mask at render time. It draws a frame image set named by
 * MaskPattern into a temporary render target. The set is created on the first Render and again
 * after each MaskPattern change, because MaskPatternChanged disposes and clears the cached set.
 * Render sizes the mask from the destination size and the polygon, draws it, binds it, and renders
 * at index 5, 4 or 1 depending on MaskUseAlpha and MaskRev. ResourceCheck reports a MaskPattern
 * that FrameImageSet.IsValid rejects.
 */
using System.Collections.Generic;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLibCore;
using System.Windows;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// アルファマスクエフェクト
    /// <div lang="ja">
    /// アルファマスクエフェクト
    /// </div>
    /// </summary>
    public class AlphaMaskPixelShader : PixelShaderBase
    {
        /// <summary>
        /// マスクパターン依存性プロパティ
        /// <div lang="ja">
        /// マスクパターン依存性プロパティ
        /// </div>
        /// </summary>
        /// <seealso cref="MaskPattern"/>
        public static readonly DependencyProperty MaskPatternProperty = DependencyProperty.Register(
            "MaskPattern", typeof(string), typeof(AlphaMaskPixelShader), new PropertyMetadata(
                string.Empty, new PropertyChangedCallback(MaskPatternChanged)));

        private CD3D10EffectScalarVar _alphavalue;
        /// <summary>
        /// _frameimageset caches the set built from MaskPattern, and null means it must be rebuilt
        /// on the next Render.
        /// </summary>
        private FrameImageSet _frameimageset;

        /// <summary>
        /// シェーダーのセットアップ
        /// <div lang="ja">
        /// シェーダーのセットアップ
        /// </div>
        /// </summary>
        protected override void SetupShader()
        {
            AttachResource("WPFLibCS.PixelShader.AlphaBlend.ps", EffectBody);
            // MaskTexture and Bias are base-class members that Render writes after the mask has
            // been drawn.
            MaskTexture = EffectBody.GetResourceVar("g_opacitymask");
            Bias = EffectBody.GetScalarValueVar("g_biasvalue");
            _alphavalue = EffectBody.GetScalarValueVar("g_alphavalue");

            base.SetupShader();
        }

        /// <summary>
        /// データのバインド
        /// <div lang="ja">
        /// データのバインド
        /// </div>
        /// </summary>
        /// <param name="source"><div lang="ja">ソースオブジェクト</div></param>
        protected override void DataBinding(object source)
        {
            // Only MaskPattern is bound here, and the base binds its own properties afterwards.
            BasicChildControlBase.DoBind(this, MaskPatternProperty, source);
            base.DataBinding(source);
        }

        /// <summary>
        /// リソースの検索
        /// <div lang="ja">
        /// リソースの検索
        /// </div>
        /// </summary>
        /// <param name="checklist"><div lang="ja">問題のある場合に結果が入力されます</div></param>
        public override void ResourceCheck(List<string> checklist)
        {
            // The base checks run first, so their entries come before this class's entry in
            // checklist.
            base.ResourceCheck(checklist);

            // When IsValid rejects MaskPattern, one entry is added: the header from
            // GetResourceCheckHeader followed by the message and the pattern name.
            if (!FrameImageSet.IsValid(MaskPattern))
            {
                string err = GetResourceCheckHeader();
                err += "FrameMaskPattern is not found " + MaskPattern;
                checklist.Add(err);
            }
        }

        /// <summary>
        /// The frame image set is built only when none is cached, so repeated renders reuse one set
        /// until MaskPatternChanged clears it.
        /// </summary>
        private void SetFrameImage()
        {
            if (_frameimageset != null) { return; }

            _frameimageset = new FrameImageSet();
            _frameimageset.Init(MaskPattern);
        }

        /// <summary>
        /// レンダリング
        /// <div lang="ja">
        /// レンダリング
        /// </div>
        /// </summary>
        /// <param name="src"><div lang="ja">ソーステクスチャ</div></param>
        /// <param name="dest"><div lang="ja">デスティネーションテクスチャ</div></param>
        /// <param name="rcSrc"><div lang="ja">ソース矩形</div></param>
        /// <param name="poly"><div lang="ja">表示ポリゴン</div></param>
        /// <param name="szInter"><div lang="ja">インターサーフェイスサイズ</div></param>
        /// <param name="cansrcdispose"><div lang="ja">ソース破棄の是非</div></param>
        /// <param name="szDest"><div lang="ja">デスティネーションサイズ</div></param>
        /// <returns><div lang="ja">デスティネーションテクスチャ</div></returns>
        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
        {
            // up owns the output, down the mask texture, and tex the render target drawn into it.
            // The finally block disposes whichever of them is still non-null, and up is nulled
            // before the return so the caller keeps the output.
            DesignTexture up = null;
            DesignTexture down = null;
            CD2DRenderTarget tex = null;

            try
            {
                SrcTexture.Set(src);
                // The output texture is created before the mask is built.
                up = CreateDestTexture(dest, szDest);
                SetFrameImage();
                if (_frameimageset != null)
                {
                    down = new DesignTexture();
                    tex = new CD2DRenderTarget();
                    // Example: a 1000x500 destination with a polygon length of 0.5 by 1.0 gives
                    // 500x500 before SizeCalculator.AdjustSize is applied with 2048. The width and
                    // height are then truncated to int for texture creation.
                    Size sz = dest.GetSize();
                    Size length = PolyCalculator.CalcPolyLength2D(poly, sz);
                    sz.Width *= length.Width;
                    sz.Height *= length.Height;
                    sz = SizeCalculator.AdjustSize(sz, 2048);
                    down.CreateTexture(D3DTextureType.Texture2DRenderTarget, (int)sz.Width, (int)sz.Height);
                    tex.CreateRenderTarget(down);
                    // The target is cleared to DesignColor.Blank and flushed before the frame
                    // image set draws into it, so areas the mask leaves undrawn hold the clear
                    // color.
                    tex.ClearScreen(DesignColor.Blank);
                    tex.FlushRenderTarget();
                    _frameimageset.DoRenderMaskFrame(tex);
                    // The mask texture is bound for this render only, and the finally block
                    // disposes it once Render returns.
                    MaskTexture.Set(down);

                    Bias.Set(BiasValue);

                    // MaskUseAlpha takes priority over MaskRev, matching the index choice in
                    // AlphaBlendPixelShader.
                    if (MaskUseAlpha)
                    {
                        CD3D10Wrapper.DoHLSLRender(Technique, 5, up, rcSrc, poly, RenderAlpha);
                    }
                    else if (MaskRev)
                    {
                        CD3D10Wrapper.DoHLSLRender(Technique, 4, up, rcSrc, poly, RenderAlpha);
                    }
                    else
                    {
                        CD3D10Wrapper.DoHLSLRender(Technique, 1, up, rcSrc, poly, RenderAlpha);
                    }
                }
                else
                {
                    TextureBltPixelShader.Create().TextureCopy(src, up, rcSrc, poly);
                }
                DesignTexture ret = up;
                up = null;
                return ret;
            }
            finally
            {
                if (up != null)
                {
                    up.Dispose();
                }
                if (down != null)
                {
                    down.Dispose();
                }
                if (tex != null)
                {
                    tex.Dispose();
                }
            }
        }

        /// <summary>
        /// マスクパターン
        /// <div lang="ja">
        /// マスクパターン
        /// </div>
        /// </summary>
        public string MaskPattern
        {
            get { return (string)GetValue(MaskPatternProperty); }
            set { SetValue(MaskPatternProperty, value); }
        }

        /// <summary>
        /// MaskPattern 依存性プロパティが更新した時のトリガー
        /// <div lang="ja">
        /// MaskPattern 依存性プロパティが更新した時のトリガー
        /// </div>
        /// </summary>
        /// <param name="dp">
        /// <div lang="ja">
        /// MaskPattern 依存性プロパティを持っている AlphaMaskPixelShader です
        /// </div>
        /// </param>
        /// <param name="arg"><div lang="ja">引数</div></param>
        public static void MaskPatternChanged(DependencyObject dp, DependencyPropertyChangedEventArgs arg)
        {
            // The cached set is disposed and the field is cleared, so the next Render rebuilds it
            // from the new MaskPattern. A DependencyObject of any other type is ignored.
            var pst = dp as AlphaMaskPixelShader;
            if (pst != null)
            {
                if (pst._frameimageset != null)
                {
                    pst._frameimageset.Dispose();
                }
                pst._frameimageset = null;
            }
        }

        /// <summary>
        /// シェーダーの実行結果を決めます
        /// <div lang="ja">
        /// シェーダーの実行結果を決めます
        /// </div>
        /// </summary>
        /// <returns>
        /// <div lang="ja">
        /// 基底クラスの結果
        /// </div>
        /// </returns>
        protected override ShaderResult CalcShaderResultBody()
        {
            return base.CalcShaderResultBody();
        }

        /// <summary>
        /// コンストラクタ
        /// <div lang="ja">
        /// コンストラクタ
        /// </div>
        /// </summary>
        public AlphaMaskPixelShader()
            : base()
        { }
    }
}
