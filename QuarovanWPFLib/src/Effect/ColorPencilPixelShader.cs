/*
 * Renders a colored-pencil look from one source texture by running several passes of one HLSL
 * effect and then combining their results. SetupShader attaches the effect and caches handles to
 * its variables. DataBinding ties the five tuning properties to a data source. Render reads those
 * properties and pushes them, together with a normalized 7-tap blur kernel, into the effect. It
 * then drives passes 4, 5, 6, 0, 3, 1 and 3 into scratch textures the size of the source, and pass
 * 2 composes the output. Render writes through handles that only SetupShader assigns, so setup has
 * to come first.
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
    /// 色鉛筆効果を行います。
    /// </summary>
    /// <Date>
    /// 2011/09/08
    /// </Date>
    public class ColorPencilPixelShader : PixelShaderBase
    {
        /// <summary>
        /// Factorのためのプロパティです。
        /// </summary>
        public static readonly DependencyProperty FactorProperty =
            DependencyProperty.Register(
            "Factor",
            typeof(double),
            typeof(ColorPencilPixelShader),
            new PropertyMetadata(
        		16.0));

        /// <summary>
        /// Factorを取得または設定します。
        /// </summary>
        /// <Date>
        /// 2011/09/08
        /// </Date>
        public double Factor
        {
            // Read once per Render call as the width of the Gaussian kernel; any value below 0.1
            // switches Render to a single-tap kernel.
            get { return (double)GetAnimateValue(FactorProperty); }
            set { SetValue(FactorProperty, value); }
        }

        /// <summary>
        /// ScalePass1のためのプロパティです。
        /// </summary>
        public static readonly DependencyProperty ScalePass1Property =
            DependencyProperty.Register(
            "ScalePass1",
            typeof(double),
            typeof(ColorPencilPixelShader),
            new PropertyMetadata(
        		3.0));

        /// <summary>
        /// ScalePass1を取得または設定します。
        /// </summary>
        /// <Date>
        /// 2011/09/08
        /// </Date>
        public double ScalePass1
        {
            // Sent unchanged to the effect's g_scalepass1 variable on each Render call.
            get { return (double)GetAnimateValue(ScalePass1Property); }
            set { SetValue(ScalePass1Property, value); }
        }

        /// <summary>
        /// ScalePass2のためのプロパティです。
        /// </summary>
        public static readonly DependencyProperty ScalePass2Property =
            DependencyProperty.Register(
            "ScalePass2",
            typeof(double),
            typeof(ColorPencilPixelShader),
            new PropertyMetadata(
        		2.0));

        /// <summary>
        /// ScalePass2を取得または設定します。
        /// </summary>
        /// <Date>
        /// 2011/09/08
        /// </Date>
        public double ScalePass2
        {
            // Sent unchanged to the effect's g_scalepass2 variable on each Render call.
            get { return (double)GetAnimateValue(ScalePass2Property); }
            set { SetValue(ScalePass2Property, value); }
        }


        /// <summary>
        /// BlendLayer1のためのプロパティです。
        /// </summary>
        public static readonly DependencyProperty BlendLayer1Property =
            DependencyProperty.Register(
            "BlendLayer1",
            typeof(double),
            typeof(ColorPencilPixelShader),
            new PropertyMetadata(
        		0.8));

        /// <summary>
        /// BlendLayer1を取得または設定します。
        /// </summary>
        /// <Date>
        /// 2011/09/08
        /// </Date>
        public double BlendLayer1
        {
            // Sent unchanged to the effect's g_blendlayer1 variable on each Render call.
            get { return (double)GetAnimateValue(BlendLayer1Property); }
            set { SetValue(BlendLayer1Property, value); }
        }

        /// <summary>
        /// BlendLayer2のためのプロパティです。
        /// </summary>
        public static readonly DependencyProperty BlendLayer2Property =
            DependencyProperty.Register(
            "BlendLayer2",
            typeof(double),
            typeof(ColorPencilPixelShader),
            new PropertyMetadata(
        		0.27));

        /// <summary>
        /// BlendLayer2を取得または設定します。
        /// </summary>
        /// <Date>
        /// 2011/09/08
        /// </Date>
        public double BlendLayer2
        {
            // Sent unchanged to the effect's g_blendlayer2 variable on each Render call.
            get { return (double)GetAnimateValue(BlendLayer2Property); }
            set { SetValue(BlendLayer2Property, value); }
        }


        /// <summary>
        /// 表現するシェーダーを初期化し、
        /// 依存プロパティの取得を行います。
        /// </summary>
        /// <Date>2011/09/01</Date>
        protected override void SetupShader()
        {
            // The effect is attached to EffectBody first so that the name lookups below resolve
            // against it, and base.SetupShader runs only after every handle here is cached.
            EffectBase.AttachResource(ShaderName, this.EffectBody);
            _pass1texture = EffectBody.GetResourceVar("g_pass1texture");
            _pass2texture = EffectBody.GetResourceVar("g_pass2texture");
            _edgetexture = EffectBody.GetResourceVar("g_edgetexture");
            _res_x = EffectBody.GetScalarValueVar("res_x");
            _res_y = EffectBody.GetScalarValueVar("res_y");
            _gaussian = EffectBody.GetScalarValueArrayVar("g_BlurWeightsGaussian");
            _scalepass1 = EffectBody.GetScalarValueVar("g_scalepass1");
            _scalepass2 = EffectBody.GetScalarValueVar("g_scalepass2");
            _blendlayer1 = EffectBody.GetScalarValueVar("g_blendlayer1");
            _blendlayer2 = EffectBody.GetScalarValueVar("g_blendlayer2");
            base.SetupShader();
        }
        /// <summary>
        /// データとエンジンの接続を表現します。
        /// </summary>
        /// <param name="source">データ接続のデータです。</param>
        /// <Date>2011/03/28</Date>
        protected override void DataBinding(object source)
        {
            // Each of the five tuning properties is bound to the same source before the base class
            // binds its own properties.
            BasicChildControlBase.DoBind(this, ColorPencilPixelShader.FactorProperty, source);
            BasicChildControlBase.DoBind(this, ColorPencilPixelShader.ScalePass1Property, source);
            BasicChildControlBase.DoBind(this, ColorPencilPixelShader.ScalePass2Property, source);
            BasicChildControlBase.DoBind(this, ColorPencilPixelShader.BlendLayer1Property, source);
            BasicChildControlBase.DoBind(this, ColorPencilPixelShader.BlendLayer2Property, source);
            base.DataBinding(source);
        }
        /// <summary>
        /// 色鉛筆の描画を行います。
        /// </summary>
        /// <param name="dest">描画するデバイスです。</param>
        /// <param name="rcSrc">入力の転送範囲です。(未使用)</param>
        /// <param name="rcDest">出力の転送範囲です。</param>
        /// <Date>2011/04/04</Date>
        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
        {
            DesignTexture newdest = null;
            try
            {

                // A null source fails with PhotoMovieException before any effect variable or
                // texture is touched.
                if (src == null)
                {
                    throw new PhotoMovieException(BasicErrorCode.DataIgnobleError, "src", this.GetType());
                }
                // Seven one-sided taps: the normalization below counts weights[0] once as the
                // center and weights[1..6] twice.
                double[] weights = new double[7];
                double factor = Factor;
                double wt = 0;
                // The Gaussian is evaluated at x = 3, 5, 7, ..., 15, stepping by 2 per tap.
                double sample = 3.0;
                CD3DSquarePoly poly1 = new CD3DSquarePoly();
                // The full unit rectangle and normalized quad are used for every intermediate
                // pass; only the final pass uses the caller's rcSrc and poly.
                Rect rcSrc2 = new Rect(0, 0, 1, 1);
                poly1.Normalize();
                Size sz = src.GetSize();
                // The source is bound as input first because pass 4 below reads it.
                SrcTexture.Set(src);
                _scalepass1.Set(ScalePass1);
                _scalepass2.Set(ScalePass2);
                _blendlayer1.Set(BlendLayer1);
                _blendlayer2.Set(BlendLayer2);
                // Reciprocal texel size; a zero width or height gives infinity in double
                // arithmetic rather than an exception.
                _res_x.Set(1 / sz.Width);
                _res_y.Set(1 / sz.Height);

                // Below 0.1 the exponent -x²/(2·factor) drives every weight toward zero, which
                // would make the normalization divide by almost nothing (and factor 0 divides by
                // zero). A single center tap of weight 1 is used instead.
                if (factor < 0.1f)
                {
                    weights[0] = 1.0;
                    wt = weights[0];
                    for (int i = 1; i < weights.Length; i++)
                    {
                        weights[i] = 0.0;
                    }
                }
                else
                {
                    for (int i = 0; i < weights.Length; i++)
                    {
                        // Computes exp(-x²/(2·factor)) at x = sample and rounds it to single
                        // precision. With the default factor 16 the taps are about 0.755, 0.458,
                        // 0.216, 0.080, 0.023, 0.005 and 0.001.
                        weights[i] = (float)System.Math.Exp(-0.5 * sample * sample / factor);
                        wt += weights[i];
                        sample += 2.0;
                    }
                }
                // Sums the mirrored kernel: the center counts once and the side taps twice. For
                // factor 16 that is 2·1.537 − 0.755 ≈ 2.320, so the center weight becomes about
                // 0.325. After this division weights[0] + 2·(weights[1]+…+weights[6]) = 1. In the
                // small-factor case wt stays 1 and the kernel is unchanged.
                wt = wt * 2.0 - weights[0];
                for (int i = 0; i < weights.Length; i++)
                {
                    weights[i] = weights[i] / wt;
                }
                _gaussian.Set(weights);
                // All four scratch textures are created at the source size, truncated to whole
                // pixels. new_src, pass1_texture and pass2_texture outlive the inner try because
                // the final pass samples them.
                DesignTexture new_src = new DesignTexture();
                DesignTexture edge_texture = new DesignTexture();
                DesignTexture pass1_texture = new DesignTexture();
                DesignTexture pass2_texture = new DesignTexture();
                try
                {
                    try
                    {
                        new_src.CreateFloatingTexture(D3DTextureType.ScreenTexture, (int)sz.Width, (int)sz.Height);
                        edge_texture.CreateFloatingTexture(D3DTextureType.ScreenTexture, (int)sz.Width, (int)sz.Height);
                        pass1_texture.CreateFloatingTexture(D3DTextureType.ScreenTexture, (int)sz.Width, (int)sz.Height);
                        pass2_texture.CreateFloatingTexture(D3DTextureType.ScreenTexture, (int)sz.Width, (int)sz.Height);
                        //新しい画像
                        CD3D10Wrapper.DoHLSLRender(this.Technique, 4, pass2_texture, rcSrc2, poly1, false);
                        //ダウンサンプルの画像に設定
                        SrcTexture.Set(pass2_texture);

                        //パス1用
                        CD3D10Wrapper.DoHLSLRender(this.Technique, 5, edge_texture, rcSrc2, poly1, false);
                        // Pass 4 has rendered from src into pass2_texture, and pass 5 has read
                        // that into edge_texture. Binding edge_texture as g_edgetexture here makes
                        // it available to pass 6, which writes new_src.
                        _edgetexture.Set(edge_texture);
                        CD3D10Wrapper.DoHLSLRender(this.Technique, 6, new_src, rcSrc2, poly1, false);

                        //パス1用
                        SrcTexture.Set(src);
                        // edge_texture is reused as scratch. Pass 0 reads src, then pass 3 reads
                        // that result into pass2_texture, overwriting the pass 4 output it held.
                        CD3D10Wrapper.DoHLSLRender(this.Technique, 0, edge_texture, rcSrc2, poly1, false);
                        SrcTexture.Set(edge_texture);
                        CD3D10Wrapper.DoHLSLRender(this.Technique, 3, pass2_texture, rcSrc2, poly1, false);

                        //パス2用
                        SrcTexture.Set(src);
                        // Same two-step pattern with pass 1 in place of pass 0, ending in
                        // pass1_texture.
                        CD3D10Wrapper.DoHLSLRender(this.Technique, 1, edge_texture, rcSrc2, poly1, false);
                        SrcTexture.Set(edge_texture);
                        CD3D10Wrapper.DoHLSLRender(this.Technique, 3, pass1_texture, rcSrc2, poly1, false);
                    }
                    finally
                    {
                        // edge_texture is only scratch for the passes above, so it is released as
                        // soon as they finish or throw.
                        edge_texture.Dispose();
                    }
                    // The final bindings cross the names. g_pass1texture receives the pass 0 chain
                    // result held in pass2_texture, g_pass2texture receives the pass 1 chain
                    // result held in pass1_texture, and g_edgetexture receives the pass 6 output.
                    SrcTexture.Set(src);
                    _pass1texture.Set(pass2_texture);
                    _pass2texture.Set(pass1_texture);
                    _edgetexture.Set(new_src);
                    // The output texture comes from CreateDestTexture; pass 2 is the only pass
                    // that uses the caller's rcSrc and poly.
                    newdest = this.CreateDestTexture(dest, szDest); 
                    CD3D10Wrapper.DoHLSLRender(this.Technique, 2,
                        newdest, rcSrc, poly, false);
                    DesignTexture outdest = newdest;
                    // Clearing newdest hands ownership to the caller, so the outer finally does
                    // not dispose the returned texture. If anything throws before this line, that
                    // finally disposes it.
                    newdest = null;
                    return outdest;

                }
                finally
                {
                    // The effect resource variables are unbound before the scratch textures they
                    // point at are disposed, on success or on exception.
                    _pass1texture.Set(null);
                    _pass2texture.Set(null);
                    _edgetexture.Set(null);
                    new_src.Dispose();
                    pass1_texture.Dispose();
                    pass2_texture.Dispose();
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
        /// シェーダー名を取得します。
        /// </summary>
        /// <Date>
        /// 2011/09/08
        /// </Date>
        protected override string ShaderName
        {
            // Resource name that SetupShader attaches to EffectBody.
            get { return "WPFLibCS.PixelShader.ColorPencil.ps"; }
        }
        /// <summary>
        /// エフェクトの低輝度用
        /// </summary>
         private CD3D10EffectScalarVar _res_x;
        /// <summary>
        /// エフェクトの低輝度用
        /// </summary>
        private CD3D10EffectScalarVar _res_y;
        /// <summary>
        /// エフェクトの低輝度用
        /// </summary>
        private CD3D10EffectScalarArrayVar _gaussian;
        /// <summary>
        /// エフェクトのスケールパス1用
        /// </summary>
        private CD3D10EffectScalarVar _scalepass1;
        /// <summary>
        /// エフェクトのスケールパス2用
        /// </summary>
        private CD3D10EffectScalarVar _scalepass2;
        /// <summary>
        /// エフェクトのブレンドレイヤー1用
        /// </summary>
        private CD3D10EffectScalarVar _blendlayer1;
        /// <summary>
        /// エフェクトのブレンドレイヤー2用
        /// </summary>
        private CD3D10EffectScalarVar _blendlayer2;
        /// <summary>
        /// エフェクトのパス1
        /// </summary>
        private CD3D10EffectResourceVar _pass1texture;
        /// <summary>
        /// エフェクトのパス2
        /// </summary>
        private CD3D10EffectResourceVar _pass2texture;
        /// <summary>
        /// エフェクトのエッジ調整
        /// </summary>
        private CD3D10EffectResourceVar _edgetexture;
        
    }
}
