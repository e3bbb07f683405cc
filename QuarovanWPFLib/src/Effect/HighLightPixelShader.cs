/*
 * Produces a highlight effect on one source texture with a multi-pass HLSL effect, with a
 * downscaled route for large images. SetupShader attaches the effect and caches variable handles,
 * and DataBinding ties the tuning properties to a data source. Render fills the effect variables
 * and then takes one of two paths. The reduced path runs when the height-based shader scale
 * exceeds 2, a side is over 1024 and CheckReduce agrees. It works on a shrunk copy, and
 * ExpandReducePixelShader renders the result back at the source size. Otherwise passes 2, 0 and 1
 * run at the source and szInter sizes.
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
    /// ハイライト効果を行います。
    /// </summary>
    /// <Date>
    /// 2011/09/08
    /// </Date>
    public class HighLightPixelShader : PixelShaderBase
    {
        /// <summary>
        /// Factorのためのプロパティです。
        /// </summary>
        public static readonly DependencyProperty FactorProperty =
            DependencyProperty.Register(
            "Factor",
            typeof(double),
            typeof(HighLightPixelShader),
            new PropertyMetadata(
        		1.0));

        /// <summary>
        /// Factorを取得または設定します。
        /// </summary>
        /// <Date>
        /// 2011/09/08
        /// </Date>
        public double Factor
        {
            get { return (double)GetAnimateValue(FactorProperty); }
            set { SetValue(FactorProperty, value); }
        }

        /// <summary>
        /// Scaleのためのプロパティです。
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register(
            "Scale",
            typeof(double),
            typeof(HighLightPixelShader),
            new PropertyMetadata(
        		1.0));

        /// <summary>
        /// Scaleを取得または設定します。
        /// </summary>
        /// <Date>
        /// 2011/09/08
        /// </Date>
        public double Scale
        {
            // Multiplies the height-based shader scale. Render sets g_scalefactor to height ×
            // Scale / 1400, so a 1400 px image at Scale 1 gives 1.0.
            get { return (double)GetAnimateValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        /// <summary>
        /// Levelのためのプロパティです。
        /// </summary>
        public static readonly DependencyProperty LevelProperty =
            DependencyProperty.Register(
            "Level",
            typeof(double),
            typeof(HighLightPixelShader),
            new PropertyMetadata(
        		0.9));

        /// <summary>
        /// Levelを取得または設定します。
        /// </summary>
        /// <Date>
        /// 2011/09/08
        /// </Date>
        public double Level
        {
            // Sent unchanged to g_level on each Render call.
            get { return (double)GetAnimateValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }

        /// <summary>
        /// BlendLevelのためのプロパティです。
        /// </summary>
        public static readonly DependencyProperty BlendLevelProperty =
            DependencyProperty.Register(
            "BlendLevel",
            typeof(double),
            typeof(HighLightPixelShader),
            new PropertyMetadata(
        		1.0));

        /// <summary>
        /// BlendLevelを取得または設定します。
        /// </summary>
        /// <Date>
        /// 2011/09/08
        /// </Date>
        public double BlendLevel
        {
            // Sent unchanged to g_blendlevel on each Render call.
            get { return (double)GetAnimateValue(BlendLevelProperty); }
            set { SetValue(BlendLevelProperty, value); }
        }
        /// <summary>
        /// Resizeの幅の最低のしきい値です。
        /// </summary>
        protected static readonly double ReduceMinimam = 4.0;
        /// <summary>
        /// Resizeの長辺の最大サイズです。
        /// </summary>
        protected static readonly double ReduceSize = 1024.0;

        /// <summary>
        /// 表現するシェーダーを初期化し、
        /// 依存プロパティの取得を行います。
        /// </summary>
        /// <Date>2011/09/01</Date>
        protected override void SetupShader()
        {
            // The effect is attached before its variables are looked up by HLSL name, and
            // base.SetupShader runs after all handles are cached.
            EffectBase.AttachResource(ShaderName, this.EffectBody);
            _basetexture = EffectBody.GetResourceVar("g_basetexture");
            _blendlevel = EffectBody.GetScalarValueVar("g_blendlevel");
            _level = EffectBody.GetScalarValueVar("g_level");
            _res_x = EffectBody.GetScalarValueVar("res_x");
            _res_y = EffectBody.GetScalarValueVar("res_y");
            _gaussian = EffectBody.GetScalarValueArrayVar("g_BlurWeightsGaussian");
            _scale = EffectBody.GetScalarValueVar("g_scalefactor");
            base.SetupShader();
        }
        /// <summary>
        /// データとエンジンの接続を表現します。
        /// </summary>
        /// <param name="source">データ接続のデータです。</param>
        /// <Date>2011/03/28</Date>
        protected override void DataBinding(object source)
        {
            // Factor, Scale, Level and BlendLevel are bound to the source before the base class
            // bindings.
            BasicChildControlBase.DoBind(this, HighLightPixelShader.FactorProperty, source);
            BasicChildControlBase.DoBind(this, HighLightPixelShader.ScaleProperty, source);
            BasicChildControlBase.DoBind(this, HighLightPixelShader.LevelProperty, source);
            BasicChildControlBase.DoBind(this, HighLightPixelShader.BlendLevelProperty, source);
            base.DataBinding(source);
        }
        /// <summary>
        /// Resizeのチェックを行います。
        /// </summary>
        /// <param name="scale">サイズです。</param>
        /// <param name="size">Resizeするサイズです。</param>
        /// <returns>Trueはresizeが可能なことを意味します。</returns>
        protected virtual bool CheckReduce(double scale, double size, Size sz)
        {
            // Mirrors the two sizing branches of the reduced path in Render. When scale exceeds
            // size, the long side becomes ReduceSize; otherwise both sides are divided by scale /
            // 2. Either way the shrunk image must stay larger than ReduceMinimam pixels in the
            // checked dimensions.
            if (scale > size)
            {
                if (sz.Width > sz.Height)
                {
                    // Checks the short side after the long side is fitted to 1024. For example,
                    // 2000×1500 gives 1024·1500/2000 = 768, which is above 4.
                    return (ReduceSize * sz.Height / sz.Width) > ReduceMinimam;
                }
                else
                {
                    return (ReduceSize * sz.Width / sz.Height) > ReduceMinimam;
                }
            }
            else
            {
                // For example, scale 3 on a 6000×4200 image divides by 1.5, giving 4000×2800; both
                // sides are above 4.
                return ((sz.Width / (scale / 2.0)) > ReduceMinimam) &&
                    ((sz.Height / (scale / 2.0)) > ReduceMinimam);
            }
        }
        /// <summary>
        /// HighLightの描画を行います。
        /// </summary>
        /// <param name="dest">描画するデバイスです。</param>
        /// <param name="rcSrc">入力の転送範囲です。(未使用)</param>
        /// <param name="rcDest">出力の転送範囲です。</param>
        /// <Date>2011/03/24</Date>
        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
        {
            DesignTexture newdest = null;
            try
            {
                // A null source fails with PhotoMovieException before any effect variable is set.
                if (src == null)
                {
                    throw new PhotoMovieException(BasicErrorCode.DataIgnobleError, "src", this.GetType());
                }
                double[] weights = new double[7];
                double factor = 3.0;
                CD3DSquarePoly poly1 = new CD3DSquarePoly();
                Rect rcSrc2 = new Rect(0, 0, 1, 1);
                poly1.Normalize();
                Size sz = src.GetSize();
                // src is bound both as the pass input and as g_basetexture. g_basetexture keeps
                // pointing at the full-size src on both paths until the outer finally clears it.
                this.SrcTexture.Set(src);
                _basetexture.Set(src);
                _blendlevel.Set(this.BlendLevel);
                _level.Set(this.Level);
                // Reciprocal texel size of the source; both paths reset it when their passes
                // switch to a texture of another size.
                _res_x.Set(1 / sz.Width);
                _res_y.Set(1 / sz.Height);
                factor = 2.0;
                for (int i = 0; i < weights.Length; i++)
                {
                    // Sets weights[i] = 2/f² for f = 2..8, giving 0.5, 0.222, 0.125, 0.08, about
                    // 0.056, 0.041 and 0.031. They sum to about 1.05 and are sent without
                    // normalization.
                    weights[i] = 1.0 / (factor * factor * 0.5);
                    factor += 1.0;
                }
                _gaussian.Set(weights);
                // Scale is proportional to image height: height 4200 at Scale 1 gives 3.0, and
                // height 1400 gives 1.0.
                double shader_scale = sz.Height * this.Scale / 1400.0;
                _scale.Set(shader_scale);

                try
                {
                    // How many times the long side exceeds ReduceSize; for example 6000 / 1024 ≈
                    // 5.86.
                    double reduce = (Math.Max(sz.Height, sz.Width) / ReduceSize);
                    // The reduced path needs a scale above 2 and a side over 1024. If this test or
                    // CheckReduce fails, control falls through to the full-size path below.
                    if ((shader_scale > 2.0) && ((sz.Height > ReduceSize) ||
                    (sz.Width > ReduceSize)))
                    {
                        if (CheckReduce(shader_scale, reduce, sz))
                        {
                            DesignTexture new_src = new DesignTexture();
                            DesignTexture new_src_highlight = new DesignTexture();
                            ExpandReducePixelShader reduce_pix = null;
                            try
                            {
                                try
                                {
                                    reduce_pix = ExpandReducePixelShader.Create();
                                    // Chooses between the two sizes CheckReduce approved.
                                    // 2000×1500 at Scale 4 gives a scale of about 4.29, above
                                    // reduce ≈ 1.95, so the long side becomes 1024 (1024×768).
                                    // 6000×4200 at Scale 1 gives 3.0, below 5.86, so both sides
                                    // shrink by 1.5 to 4000×2800.
                                    if (shader_scale > reduce)
                                    {
                                        //RedizeはHighLightの計算が制限値より大きいのでsrcの長辺が
                                        //1024になる長ささになるように縮小
                                        if (sz.Width > sz.Height)
                                        {
                                            new_src.CreateFloatingTexture(D3DTextureType.ScreenTexture,
                            (int)ReduceSize, (int)(ReduceSize * sz.Height / sz.Width));
                                        }
                                        else
                                        {
                                            new_src.CreateFloatingTexture(D3DTextureType.ScreenTexture,
                            (int)(ReduceSize * sz.Width / sz.Height), (int)ReduceSize);
                                        }
                                    }
                                    else
                                    {
                                        new_src.CreateFloatingTexture(D3DTextureType.ScreenTexture,
                            (int)(sz.Width / (shader_scale / 2.0)), (int)(sz.Height / (shader_scale / 2.0)));
                                    }
                                    // This is the real size of the shrunk texture after integer
                                    // truncation, and every later size on this path derives from
                                    // it.
                                    Size new_sz = new_src.GetSize();
                                    //src->new_src
                                    reduce_pix.RenderReduce(src, new_src, poly1, false);
                                    new_src_highlight.CreateFloatingTexture(D3DTextureType.ScreenTexture,
                                        (int)new_sz.Width, (int)new_sz.Height);
                                    // Pass 2 reads the shrunk image and writes new_src_highlight
                                    // at the same size.
                                    this.SrcTexture.Set(new_src);
                                    //new_src->new_src_hghlight
                                    CD3D10Wrapper.DoHLSLRender(this.Technique, 2,
                                        new_src_highlight, rcSrc2, poly1, false);
                                    this.SrcTexture.Set(new_src_highlight);
                                    // Texel size and shader scale are recomputed for the shrunk
                                    // size before pass 0. For example, a height of 2800 at Scale 1
                                    // gives 2.0.
                                    _res_x.Set(1 / new_sz.Width);
                                    _res_y.Set(1 / new_sz.Height);
                                    shader_scale = new_sz.Height * this.Scale / 1400.0;
                                    _scale.Set(shader_scale);
                                    // Pass 0 reads new_src_highlight and overwrites new_src using
                                    // rcSrc. Pass 1 then reads that back into new_src_highlight,
                                    // which becomes the reduced result.
                                    CD3D10Wrapper.DoHLSLRender(this.Technique, 0,
                                        new_src, rcSrc, poly1, false);
                                    this.SrcTexture.Set(new_src);
                                    CD3D10Wrapper.DoHLSLRender(this.Technique, 1,
                                        new_src_highlight, rcSrc2, poly1, false);
                                    // The caller's source is released only when the caller allows
                                    // it, after the last pass on this path.
                                    if (cansrcdispose)
                                    {
                                        src.Release();
                                    }
                                    // Clears the input binding before the scratch textures are
                                    // disposed.
                                    this.SrcTexture.Set(null);
                                }
                                finally
                                {
                                    // new_src is no longer needed here, but new_src_highlight must
                                    // survive until it is expanded below.
                                    new_src.Dispose();
                                }
                                newdest = this.CreateDestTexture(dest, szDest);
                                // Renders the reduced result into newdest, passing the original
                                // size sz, the caller's poly and RenderAlpha.
                                reduce_pix.Render(new_src_highlight, newdest, sz, poly, this.RenderAlpha);
                                DesignTexture outdest = newdest;
                                // Clearing newdest passes ownership to the caller so the outer
                                // finally does not dispose the returned texture.
                                newdest = null;
                                return outdest;
                            }
                            finally
                            {
                                new_src.Dispose();
                                new_src_highlight.Dispose();
                            }
                        }
                    }
                    // Full-size path. Pass 2 renders src into src_src at the source size, and pass
                    // 0 then reads that texture into src_highlight, which is sized to szInter,
                    // using rcSrc.
                    DesignTexture src_highlight = new DesignTexture();
                    DesignTexture src_src = new DesignTexture();
                    try
                    {
                        try
                        {
                            src_src.CreateFloatingTexture(D3DTextureType.ScreenTexture, (int)sz.Width, (int)sz.Height);
                            //srcのコピー
                            CD3D10Wrapper.DoHLSLRender(this.Technique, 2, src_src, rcSrc2, poly1, false);
                            this.SrcTexture.Set(src_src);
                            src_highlight.CreateFloatingTexture(D3DTextureType.ScreenTexture,
                                (int)szInter.Width, (int)szInter.Height);

                            CD3D10Wrapper.DoHLSLRender(this.Technique, 0,
                                src_highlight, rcSrc, poly1, false);
                        }
                        finally
                        {
                            // src_src is disposed as soon as pass 0 has read it, whether or not
                            // the passes succeeded.
                            src_src.Dispose();
                        }

                        this.SrcTexture.Set(src_highlight);
                        // Texel size and scale now follow szInter, because pass 1 reads
                        // src_highlight at that size.
                        shader_scale = szInter.Height * this.Scale / 1400.0;
                        _res_x.Set(1 / szInter.Width);
                        _res_y.Set(1 / szInter.Height);
                        _scale.Set(shader_scale);

                        //次ステージのために段数を増やす
                        newdest = this.CreateDestTexture(dest, szDest);
                        //結果の合成
                        CD3D10Wrapper.DoHLSLRender(this.Technique, 1,
                            newdest, rcSrc2, poly, this.RenderAlpha);
                        // Releases the source only when the caller permits, after the final pass
                        // has run.
                        if (cansrcdispose)
                        {
                            src.Release();
                        }
                        DesignTexture outdest1 = newdest;
                        // Clearing newdest hands ownership of the result to the caller.
                        newdest = null;
                        return outdest1;
                    }
                    finally
                    {
                        src_highlight.Dispose();
                    }
                }
                finally
                {
                    // g_basetexture is cleared on every exit from either path, including
                    // exceptions.
                    _basetexture.Set(null);
                }
            }
            finally
            {
                // Disposes the output only when an exception left it unreturned.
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
            get { return "WPFLibCS.PixelShader.HighLight.ps"; }
        }
        /// <summary>
        /// scalar値のエフェクトのレベル用
        /// </summary>
        private CD3D10EffectScalarVar _res_x;
        /// <summary>
        /// scalar値のエフェクトのレベル用
        /// </summary>
        private CD3D10EffectScalarVar _res_y;
        /// <summary>
        /// scalar値のエフェクトのレベル用
        /// </summary>
        private CD3D10EffectScalarArrayVar _gaussian;
        /// <summary>
        /// scalar値のエフェクトのレベル用
        /// </summary>
        private CD3D10EffectScalarVar  _scale;
        /// <summary>
        /// エフェクトのデータです。
        /// </summary>
        private CD3D10EffectResourceVar _basetexture;
        /// <summary>
        /// エフェクトのレベルです。
        /// </summary>
        private CD3D10EffectScalarVar  _level;
        /// <summary>
        /// エフェクトの合成レベルです。
        /// </summary>
        private CD3D10EffectScalarVar _blendlevel;
        

    }
}
