/*
 * Draws an inner-glow effect on top of BlurPixelShader's effect variables, adding a glow color and
 * a second binding of the source texture. SetupShader lets the base run first and then looks up
 * the two extra variables. CalcWeight supplies a blur kernel whose center tap is zero. Render
 * draws pass 0 into a texture sized to szInter and pass 4 from that texture into the destination,
 * keeping g_srctexture bound to the original source for the whole call.
 */
namespace Quarovan.WPFLib.Effect
{
	using System;
	using System.Windows;
    using Quarovan.WPFLibCore;
    using Quarovan.WPFLib.Common;
    using Quarovan.WPFLib.Common.PhotoMovie;
    using Quarovan.WPFLib.Control;

    /// <summary>
    /// 内側発光効果を行います。
    /// </summary>
    /// <Date>
    /// 2011/09/08
    /// </Date>
    public class InnerGrowPixelShader : BlurPixelShader
    {
        /// <summary>
        /// GrowColorのためのプロパティです。
        /// </summary>
        public static readonly DependencyProperty GrowColorProperty =
            DependencyProperty.Register(
            "GrowColor",
            typeof(DesignColor),
            typeof(InnerGrowPixelShader),
            new PropertyMetadata(
        		new DesignColor()
                {
                    Red = 0.0,
                    Green = 0.0,
                    Blue = 0.0,
                    Alpha = 1.0
                }));

        /// <summary>
        /// GrowColorを取得または設定します。
        /// </summary>
        /// <Date>
        /// 2011/09/08
        /// </Date>
        public DesignColor GrowColor
        {
            // Render sends this color to g_shadowcolor as a four-element RGBA vector; the default
            // is opaque black.
            get { return (DesignColor)GetAnimateValue(GrowColorProperty); }
            set { SetValue(GrowColorProperty, value); }
        }

        /// <summary>
        /// 表現するシェーダーを初期化し、
        /// 依存プロパティの取得を行います。
        /// </summary>
        /// <Date>2011/09/01</Date>
        protected override void SetupShader()
        {
            // base.SetupShader runs first, and the two extra handles are then fetched from the
            // same EffectBody.
            base.SetupShader();
            _shadowcolor = EffectBody.GetVectorValueVar("g_shadowcolor");
            _basetexture = EffectBody.GetResourceVar("g_srctexture");


        }
        /// <summary>
        /// データとエンジンの接続を表現します。
        /// </summary>
        /// <param name="source">データ接続のデータです。</param>
        /// <Date>2011/03/28</Date>
        protected override void DataBinding(object source)
        {
            // GrowColor is bound to the source before the base class binds its own properties.
            BasicChildControlBase.DoBind(this, InnerGrowPixelShader.GrowColorProperty, source);
            base.DataBinding(source);
        }
        /// <summary>
        /// ガウシアンの重みの計算を行います。
        /// </summary>
        /// <returns>データの配列です。</returns>
        protected override double[] CalcWeight()
        {
            // ガウシアン フィルターの作成

            double[] weights = new double[7];

            // ガウシアン関数により重みを計算
            double factor = Factor;
            // weights[1..6] are evaluated at x = 5, 7, ..., 15.
            double wt = 0;
            double sample = 5.0;

            //値が小さいとき、あるいは、factorが0のときは無限大になるので、特別処理
            if (factor < 0.1f)
            {
                // Because wt is doubled below, this case ends with weights[0] = 0.5 and every
                // other weight 0.
                weights[0] = 1.0;
                wt = weights[0];
                for (int i = 1; i < weights.Length; i++)
                {
                    weights[i] = 0.0;
                }
            }
            else
            {
                // The center tap is zero, so only the side taps contribute, and after dividing by
                // twice their sum weights[1..6] total 0.5. With factor 16 the raw taps are about
                // 0.458, 0.216, 0.080, 0.023, 0.005 and 0.001, so weights[1] ≈ 0.458/1.565 ≈
                // 0.293.
                weights[0] = 0.0;
                for (int i = 1; i < weights.Length; i++)
                {
                    weights[i] = (float)System.Math.Exp(-0.5 * sample * sample / factor);
                    wt += weights[i];
                    sample += 2.0;
                }
            }
            wt *= 2;
            for (int i = 0; i < weights.Length; i++)
            {
                weights[i] = weights[i] / wt;
            }

            return weights;
        }
        /// <summary>
        /// InnerGrowの描画を行います。
        /// </summary>
        /// <param name="dest">描画するデバイスです。</param>
        /// <Date>2011/04/04</Date>
        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
        {
            DesignTexture newdest = null; 
            try
            {
                if (src == null)
                {
                    throw new PhotoMovieException(BasicErrorCode.DataIgnobleError, "src", this.GetType());
                }
                double[] weights;
                CD3DSquarePoly poly1 = new CD3DSquarePoly();
                Rect rcSrc2 = new Rect(0, 0, 1, 1);
                poly1.Normalize();

                Size sz = src.GetSize();

                weights = CalcWeight();

                //エフェクトに重みの値を設定する。
                Gaussian.Set(weights);
                // Height-based scale: 1400 px at Scale 1 gives 1.0. It is recomputed from szInter
                // before pass 4.
                double shader_scale = sz.Height * Scale / 1400.0;
                DesignTexture shadow_texture = new DesignTexture();
                _basetexture.Set(src);
                try
                {
                    DesignColor sc = this.GrowColor;
                    // The color is sent as red, green, blue and alpha, in that order.
                    _shadowcolor.Set(new double[] { sc.Red, sc.Green, sc.Blue, sc.Alpha });
                    this.SrcTexture.Set(src);
                    ResX.Set(1 / sz.Width);
                    ResY.Set(1 / sz.Height);
                    ShaderScale.Set(shader_scale);
                    shadow_texture.CreateFloatingTexture(D3DTextureType.ScreenTexture,
                            (int)szInter.Width, (int)szInter.Height);
                    // Pass 0 reads src at the source resolution and writes shadow_texture at
                    // szInter, using rcSrc.
                    CD3D10Wrapper.DoHLSLRender(this.Technique, 0,
                        shadow_texture, rcSrc, poly1, false);
                    this.SrcTexture.Set(shadow_texture);
                    // Texel size and scale switch to szInter because pass 4 samples
                    // shadow_texture.
                    ResX.Set(1 / szInter.Width);
                    ResY.Set(1 / szInter.Height);
                    shader_scale = szInter.Height * Scale / 1400.0;
                    ShaderScale.Set(shader_scale);
                    newdest = this.CreateDestTexture(dest, szDest);
                    CD3D10Wrapper.DoHLSLRender(this.Technique, 4,
                        newdest, rcSrc2, poly, this.RenderAlpha);
                    DesignTexture outdest = newdest;
                    // Clearing newdest hands ownership to the caller so the outer finally does not
                    // dispose the result.
                    newdest = null;
                    return outdest;
                }
                finally
                {
                    // The scratch texture is disposed and g_srctexture is unbound whether the
                    // passes succeed or throw.
                    shadow_texture.Dispose();
                    _basetexture.Set(null);
                }
            }
            finally
            {
                if (newdest != null)
                {
                    newdest.Dispose();
                }
            }
        }
        /// <summary>
        /// エフェクトのデータです。
        /// </summary>
        private CD3D10EffectResourceVar _basetexture;
        /// <summary>
        /// 影の色です。
        /// </summary>
        private CD3D10EffectVectorVar _shadowcolor;

    }
}
