/*
 * Renders a source texture through the AlphaBlend pixel-shader resource along one of two paths.
 * With no mask texture and no DirectTex, a uniform AlphaValue drives a render at index 0.
 * Otherwise a mask texture, BiasValue, Force and an optional mask matrix drive a render at index
 * 5, 4 or 1. SetupShader fetches the effect variables that Render later writes, so it has to run
 * before any Render. CalcShaderResultBody applies the same mask test as Render to report
 * Transparent or Skip at the extreme values.
 */
using System.Linq;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLibCore;
using System.Windows;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// アルファブレンドエフェクト
    /// <div lang="ja">
    /// アルファブレンドエフェクト
    /// </div>
    /// </summary>
    public class AlphaBlendPixelShader : PixelShaderBase
    {
        /// <summary>
        /// アルファ値依存性プロパティ
        /// <div lang="ja">
        /// アルファ値依存性プロパティ
        /// </div>
        /// </summary>
        /// <seealso cref="AlphaValue"/>
        public static readonly DependencyProperty AlphaValueProperty = DependencyProperty.Register(
            "AlphaValue", typeof(double), typeof(AlphaBlendPixelShader), new PropertyMetadata(0.5));

        /// <summary>
        /// 強制依存性プロパティ
        /// <div lang="ja">
        /// 強制依存性プロパティ
        /// </div>
        /// </summary>
        /// <seealso cref="Force"/>
        public static readonly DependencyProperty ForceProperty = DependencyProperty.Register(
            "Force", typeof(double), typeof(AlphaBlendPixelShader), new PropertyMetadata(0.0));

        /// <summary>
        /// DirectTex依存性プロパティ
        /// <div lang="ja">
        /// DirectTex依存性プロパティ
        /// </div>
        /// </summary>
        /// <seealso cref="DirectTex"/>
        public static readonly DependencyProperty DirectTexProperty = DependencyProperty.Register(
            "DirectTex", typeof(DesignTexture), typeof(AlphaBlendPixelShader), new PropertyMetadata());

        /// <summary>
        /// _alphavalue, _maskmat and _force hold effect variables fetched by name in SetupShader,
        /// and they stay null until it runs.
        /// </summary>
        private CD3D10EffectScalarVar _alphavalue;
        private CD3D10EffectScalarArrayVar _maskmat;
        private CD3D10EffectScalarVar _force;
        private object _source;

        /// <summary>
        /// コンストラクタ
        /// <div lang="ja">
        /// コンストラクタ
        /// </div>
        /// </summary>
        public AlphaBlendPixelShader()
            : base()
        { }

        /// <summary>
        /// シェーダーのセットアップ
        /// <div lang="ja">
        /// シェーダーのセットアップ
        /// </div>
        /// </summary>
        protected override void SetupShader()
        {
            // AlphaMaskPixelShader attaches the same resource name, so both classes drive one
            // effect file.
            AttachResource("WPFLibCS.PixelShader.AlphaBlend.ps", EffectBody);
            // MaskTexture and Bias are base-class members, assigned here so that the masked branch
            // of Render can write them.
            MaskTexture = EffectBody.GetResourceVar("g_opacitymask");
            Bias = EffectBody.GetScalarValueVar("g_biasvalue");
            _alphavalue = EffectBody.GetScalarValueVar("g_alphavalue");
            // g_maskmat is fetched as an array variable, and Render writes six doubles into it.
            _maskmat = EffectBody.GetScalarValueArrayVar("g_maskmat");
            _force = EffectBody.GetScalarValueVar("g_force");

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
            // This class binds its three properties before the base binds its own.
            BasicChildControlBase.DoBind(this, AlphaValueProperty, source);
            BasicChildControlBase.DoBind(this, ForceProperty, source);
            BasicChildControlBase.DoBind(this, DirectTexProperty, source);
            _source = source;
            base.DataBinding(source);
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
            // up receives the finished texture, and down holds it while rendering. A texture moves
            // from down to up only after DoHLSLRender returns, so the finally block disposes it
            // only when a render throws.
            DesignTexture up = null;
            DesignTexture down = null;
            // The mask texture is read once, so the test below and the later mask assignment use
            // the same texture.
            DesignTexture masktexture = MaskPatternTexture;

            try
            {
                SrcTexture.Set(src);
                // DirectTex counts in this test, so setting it alone switches to the masked path
                // even when MaskPatternTexture is null.
                if (masktexture == null && DirectTex == null)
                {
                    // g_alphavalue is written only on this path, and the masked path leaves it
                    // unchanged, just as Force is written only on the masked path.
                    _alphavalue.Set(AlphaValue);
                    down = CreateDestTexture(dest, szDest);

                    CD3D10Wrapper.DoHLSLRender(Technique, 0, down, rcSrc, poly, RenderAlpha);
                    up = down;
                    down = null;
                }
                else
                {
                    Bias.Set(BiasValue);
                    _force.Set(Force);

                    if (MaskArea != null)
                    {
                        _maskmat.Set(new double[] { MaskArea.MT11, MaskArea.MT12, MaskArea.MT21, MaskArea.MT22, MaskArea.MT41, MaskArea.MT42 });
                    }

                    //入力テクスチャの設定
                    if (DirectTex != null)
                    {
                        // When both DirectTex and MaskPatternTexture are set, DirectTex is the one
                        // bound.
                        MaskTexture.Set(DirectTex);
                    }
                    else
                    {
                        MaskTexture.Set(masktexture);
                    }

                    down = CreateDestTexture(dest, szDest);

                    // MaskUseAlpha is checked first, so it selects index 5 even when MaskRev is
                    // also true. Index 1 is used when neither flag is set.
                    if (MaskUseAlpha)
                    {
                        CD3D10Wrapper.DoHLSLRender(Technique, 5, down, rcSrc, poly, RenderAlpha);
                    }
                    else if (MaskRev)
                    {
                        CD3D10Wrapper.DoHLSLRender(Technique, 4, down, rcSrc, poly, RenderAlpha);
                    }
                    else
                    {
                        CD3D10Wrapper.DoHLSLRender(Technique, 1, down, rcSrc, poly, RenderAlpha);
                    }
                    up = down;
                    down = null;
                }

                return up;
            }
            finally
            {
                // The mask is unbound on every exit, including a throw, so a later render does not
                // inherit it.
                MaskTexture.Set(null);
                if (down != null)
                {
                    down.Dispose();
                }
            }
        }

        /// <summary>
        /// アルファ値
        /// <div lang="ja">
        /// アルファ値
        /// </div>
        /// </summary>
        public double AlphaValue
        {
            // AlphaValue and Force are read through GetAnimateValue, while DirectTex below reads
            // the plain value with GetValue.
            get { return (double)GetAnimateValue(AlphaValueProperty); }
            set { SetValue(AlphaValueProperty, value); }
        }

        /// <summary>
        /// 強制値
        /// <div lang="ja">
        /// 強制値
        /// </div>
        /// </summary>
        public double Force
        {
            get { return (double)GetAnimateValue(ForceProperty); }
            set { SetValue(ForceProperty, value); }
        }

        /// <summary>
        /// マスクテクスチャ
        /// <div lang="ja">
        /// マスクテクスチャ
        /// </div>
        /// </summary>
        public DesignTexture DirectTex
        {
            get { return (DesignTexture)GetValue(DirectTexProperty); }
            set { SetValue(DirectTexProperty, value); }
        }

        /// <summary>
        /// シェーダーの実行結果を決めます
        /// <div lang="ja">
        /// シェーダーの実行結果を決めます
        /// </div>
        /// </summary>
        /// <returns><div lang="ja">入力された画像が出力される場合は ShaderResult.Skip, 透明な画像が出力される場合は ShaderResult.Transparent, それ以外は基底クラスの結果</div></returns>
        protected override ShaderResult CalcShaderResultBody()
        {
            // The same mask test as in Render is used here, so the short-circuit decision matches
            // the path that would render.
            if (MaskPatternTexture == null && DirectTex == null)
            {
                double av = AlphaValue;
                // Example: an AlphaValue of -0.2 or 0.0 gives Transparent, 1.0 or 1.5 gives Skip,
                // and the default 0.5 falls through to the base result.
                if (av <= 0.0) 
                {
                    return ShaderResult.Transparent; 
                }
                if (av >= 1.0) 
                {
                    return ShaderResult.Skip; 
                }
            }
            else
            {
                // On the masked path only BiasValue decides and AlphaValue is ignored. For
                // example, a BiasValue of -1.0 gives Transparent and 0.3 falls through.
                double biasv = BiasValue;
                if (biasv <= -1.0)
                {
                    return ShaderResult.Transparent;
                }
                if (biasv >= 1.0)
                {
                    return ShaderResult.Skip;
                }
            }

            return base.CalcShaderResultBody();
        }
    }
}
