/*
 * Blurs a texture in two stages with the BlurPower effect, each stage with its own weight factor,
 * scale and blend level. Stage one blurs src and combines it with src at BlendLevel1. The reduced
 * branch does this with RenderExpandBlend; otherwise pass 2 does it with g_srctexture bound to
 * src. When BlendLevel2 is 1 or more, stage one's result is the final output. Otherwise it lands
 * in tex0, and stage two blurs src again with Factor2 and Scale2 and combines the result with tex0
 * at BlendLevel2. Effect variables fetched in SetupShader are rewritten before each pass.
 */
using System;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Effect
{  
    public class TriBlurPixelShader : PixelShaderBase
    {
        public TriBlurPixelShader() : base()
        {
        }

        protected override void SetupShader()
        {
            // Attaches the same BlurPower resource as BlurPixelShader before the named variables
            // are fetched; no mask or bias variables are fetched here.
            EffectBase.AttachResource(ShaderName, EffectBody);
            _res_x = EffectBody.GetScalarValueVar("res_x");
            _res_y = EffectBody.GetScalarValueVar("res_y");
            _gaussian = EffectBody.GetScalarValueArrayVar("g_BlurWeightsGaussian");
            _scale = EffectBody.GetScalarValueVar("g_scalefactor");
            _blendlevel = EffectBody.GetScalarValueVar("g_blendlevel");
            
            // g_srctexture serves as the blend input. It is src in stage one and tex0 in stage
            // two's full-size branch, and it is null otherwise and on exit.
            _blendtexture = EffectBody.GetResourceVar("g_srctexture");

            base.SetupShader();
        }

        protected override void DataBinding(object source)
        {
            // All six stage parameters are bound from the source before the base binding runs.
            BasicChildControlBase.DoBind(this, Factor1Property, source);
            BasicChildControlBase.DoBind(this, Factor2Property, source);
            BasicChildControlBase.DoBind(this, Scale1Property, source);
            BasicChildControlBase.DoBind(this, Scale2Property, source);
            BasicChildControlBase.DoBind(this, BlendLevel1Property, source);
            BasicChildControlBase.DoBind(this, BlendLevel2Property, source);
            base.DataBinding(source);
        }
        
        // =======================================================================
        public static readonly DependencyProperty Factor1Property
            = DependencyProperty.Register("Factor1", typeof(double),
                typeof(TriBlurPixelShader), new PropertyMetadata(20.0));

        /// <summary>
        /// Weight factor for stage one, passed to CalcWeight; the default of 20 gives a centre
        /// weight of about 0.280.
        /// </summary>
        public double Factor1
        {
            get { return (double)GetAnimateValue(Factor1Property); }
            set { SetValue(Factor1Property, value); }
        }

        // =======================================================================
        public static readonly DependencyProperty Factor2Property
            = DependencyProperty.Register("Factor2", typeof(double),
                typeof(TriBlurPixelShader), new PropertyMetadata(20.0));

        /// <summary>
        /// Weight factor for stage two. It is ignored when BlendLevel2 is 1 or more, because stage
        /// two never runs then.
        /// </summary>
        public double Factor2
        {
            get { return (double)GetAnimateValue(Factor2Property); }
            set { SetValue(Factor2Property, value); }
        }

        // =======================================================================
        public static readonly DependencyProperty Scale1Property
            = DependencyProperty.Register("Scale1", typeof(double),
                typeof(TriBlurPixelShader), new PropertyMetadata(4.0));

        /// <summary>
        /// Sets stage one's reach: the shader scale is height·Scale1/1400. The default of 4 on a
        /// 1080-high source gives 3.09, which is enough to try reduction.
        /// </summary>
        public double Scale1
        {
            get { return (double)GetAnimateValue(Scale1Property); }
            set { SetValue(Scale1Property, value); }
        }

        // =======================================================================
        public static readonly DependencyProperty Scale2Property
            = DependencyProperty.Register("Scale2", typeof(double),
                typeof(TriBlurPixelShader), new PropertyMetadata(8.0));

        /// <summary>
        /// Sets stage two's reach by the same formula; the default of 8 gives 6.17 on a 1080-high
        /// source.
        /// </summary>
        public double Scale2
        {
            get { return (double)GetAnimateValue(Scale2Property); }
            set { SetValue(Scale2Property, value); }
        }

        // =======================================================================
        public static readonly DependencyProperty BlendLevel1Property
            = DependencyProperty.Register("BlendLevel1", typeof(double),
                typeof(TriBlurPixelShader), new PropertyMetadata(0.5));

        /// <summary>
        /// Passed to RenderExpandBlend on the reduced branch, and to g_blendlevel for pass 2
        /// otherwise.
        /// </summary>
        public double BlendLevel1
        {
            get { return (double)GetAnimateValue(BlendLevel1Property); }
            set { SetValue(BlendLevel1Property, value); }
        }

        // =======================================================================
        public static readonly DependencyProperty BlendLevel2Property
            = DependencyProperty.Register("BlendLevel2", typeof(double),
                typeof(TriBlurPixelShader), new PropertyMetadata(0.33));

        /// <summary>
        /// At 1 or above, stage one's output is written straight to the destination and stage two
        /// is skipped. Below 1, it is the level used when stage two combines its result with tex0.
        /// </summary>
        public double BlendLevel2
        {
            get { return (double)GetAnimateValue(BlendLevel2Property); }
            set { SetValue(BlendLevel2Property, value); }
        }

        // =======================================================================
        protected virtual double[] CalcWeight(double factor)
        {
            // Builds the same seven-weight kernel as BlurPixelShader.CalcWeight, but takes the
            // factor as an argument so each stage can use its own. A factor below 0.1f yields a
            // single centre tap of 1. Otherwise w[i] = exp(−ke²/(2·factor)) for ke = 3, 5, …, 15,
            // rounded to float.
            var w = new double[7];
            double w2 = factor;
            
            double ww = 0.0f;
            double ke = 3.0f;
            if (w2 < 0.1f)
            {
                w[0] = 1.0f;
                ww = w[0];
                for (int i = 1; i < w.Length; i++)
                {
                    w[i] = 0.0f;
                }
            }
            else
            {

                for (int i = 0; i < w.Length; i++)
                {
                    w[i] = (float)Math.Exp(-0.5f * ke * ke / w2);
                    ww += w[i];
                    ke += 2.0f;
                }
            }

            // The weights are normalised so that w[0] + 2·(w[1]+…+w[6]) = 1. For factor 20 the raw
            // sum 1.8264 becomes 2.8543, and the centre weight comes out at about 0.280.
            ww = ww * 2.0f - w[0];
            for (int i = 0; i < w.Length; i++)
            {
                w[i] /= ww;
            }
            return w;
        }

        // =======================================================================
        protected virtual bool CheckReduce(double scale, double size, Size sz)
        {
            // Applies the same test as BlurPixelShader, but against this class's ReduceSize of
            // 1024. A 1920×1080 source with s 3.09 and skip 1.875 takes this branch, and
            // 1024·1080/1920 = 576 exceeds 4.
            double width;
            if (scale > size)
            {
                if (sz.Width > sz.Height)
                    width = ((ReduceSize * sz.Height) / sz.Width);
                else
                    width = ((ReduceSize * sz.Width) / sz.Height);

                return width > ReduceMinimam;
            }
            else
            {
                // This branch is reached when s ≤ skip, and both sides are divided by s/2. Because
                // s ≤ longSide/1024, the long side comes out at 2048 or more.
                width = (sz.Width / (scale / 2.0f));
                return (width > ReduceMinimam && (sz.Height / (scale / 2.0f)) > ReduceMinimam);
            }
        }

        // =======================================================================
        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
        {
            // ret holds the destination texture only until it is handed to ret2 and returned; the
            // outer finally disposes it only on failure.
            DesignTexture ret = null, ret2 = null;
            try
            {
                if (src == null)
                {
                    throw new PhotoMovieException(BasicErrorCode.UndefinedArgument, "src", GetType());
                }
                CD3DSquarePoly destpoly;
                Rect rect;
                Size texsize;
                {
                    // destpoly is a normalised quad and rect the unit rectangle, and both are used
                    // for internal passes. The caller's poly is used only when writing the
                    // destination.
                    destpoly = new CD3DSquarePoly();
                    rect = new Rect(0, 0, 1, 1);
                    destpoly.Normalize();
                    texsize = src.GetSize();
                }
                double s;
                {
                    // Stage one setup: src is both the pass input and the blend texture. The
                    // weights come from Factor1, and the scale comes from Scale1 without any
                    // vertical factor.
                    SrcTexture.Set(src);
                    _res_x.Set(1 / texsize.Width);
                    _res_y.Set(1 / texsize.Height);
                    var w = CalcWeight(Factor1);
                    _gaussian.Set(w);
                    s = texsize.Height * Scale1 / 1400.0f;
                    _scale.Set(s);

                    _blendtexture.Set(src);
                    _blendlevel.Set(BlendLevel1);
                }
                DesignTexture tex0 = new DesignTexture();
                // rd is shared by both stages. tex0 receives stage one's result at szInter
                // whenever stage two runs.
                var rd = ExpandReducePixelShader.Create();
                try
                {
                    bool reduced = false;
                    // Reducing needs s > 2, a source side over 1024, and CheckReduce; skip is the
                    // long side divided by 1024. A 1000×800 source never reduces here.
                    var skip = Math.Max(texsize.Height, texsize.Width) / ReduceSize;
                    if (s > 2)
                    {
                        if (texsize.Height > ReduceSize || texsize.Width > ReduceSize)
                        {
                            if (CheckReduce(s, skip, texsize))
                            {
                                DesignTexture tex1 = new DesignTexture();
                                DesignTexture tex2 = new DesignTexture();
                                try
                                {
                                    try
                                    {
                                        // The long side is fixed at 1024 when s > skip, so
                                        // 1920×1080 at Scale1 4 gives 1024×576. Otherwise both
                                        // sides are divided by s/2.
                                        if (s > skip)
                                        {
                                            if (texsize.Width > texsize.Height)
                                            {
                                                tex1.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)ReduceSize, (int)((ReduceSize * texsize.Height) / texsize.Width));
                                            }
                                            else
                                            {
                                                tex1.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)((ReduceSize * texsize.Width) / texsize.Height), (int)ReduceSize);
                                            }
                                        }
                                        else
                                        {
                                            tex1.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)((texsize.Width) / (s / 2.0)), (int)((texsize.Height) / (s / 2.0)));
                                        }
                                        var szinter2 = tex1.GetSize();
                                        // The whole of src, not only the rcSrc region, is reduced
                                        // into tex1; rcSrc is used instead as the source rectangle
                                        // of pass 0.
                                        rd.RenderReduce(src, tex1, destpoly, false);

                                        SrcTexture.Set(tex1);
                                        _res_x.Set(1 / szinter2.Width);
                                        _res_y.Set(1 / szinter2.Height);
                                        // s is recomputed from the reduced height: 576·4/1400 ≈
                                        // 1.65.
                                        s = szinter2.Height * Scale1 / 1400.0;
                                        _scale.Set(s);
                                        tex2.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)szinter2.Width, (int)szinter2.Height);
                                        // Pass 0 reads tex1 into tex2, and pass 1 reads tex2 back
                                        // into tex1. RenderExpandBlend then takes src, tex1 and
                                        // tex2 with BlendLevel1. The code after it treats tex2 as
                                        // the stage result, while tex1 is disposed straight away.
                                        CD3D10Wrapper.DoHLSLRender(Technique, 0, tex2, rcSrc, destpoly, false);
                                        SrcTexture.Set(tex2);
                                        CD3D10Wrapper.DoHLSLRender(Technique, 1, tex1, rect, destpoly, false);
                                        rd.RenderExpandBlend(src, tex1, tex2, BlendLevel1);
                                    }
                                    finally
                                    {
                                        tex1.Dispose();
                                    }

                                    // A BlendLevel2 of 1 or more ends Render here: tex2 is
                                    // rendered into the destination through poly, src is released
                                    // if allowed, and stage two never runs. Otherwise tex2 is
                                    // rendered into tex0 at szInter for stage two.
                                    if (BlendLevel2 >= 1.0f)
                                    {
                                        ret = CreateDestTexture(dest, szDest);
                                        rd.Render(tex2, ret, texsize, poly, RenderAlpha);
                                        if (cansrcdispose)
                                        {
                                            src.Release();
                                        }
                                        ret2 = ret;
                                        ret = null;
                                        return ret2;
                                    }
                                    else
                                    {
                                        tex0.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)szInter.Width, (int)szInter.Height);
                                        rd.Render(tex2, tex0, texsize, destpoly, false);
                                    }
                                }
                                finally
                                {
                                    tex2.Dispose();
                                }
                                // reduced tells the full-size branch below that tex0 is already
                                // filled.
                                reduced = true;
                            }
                        }
                    }
                    if (!reduced)
                    {
                        // Full-size stage one: pass 0 reads the rcSrc region of src into tex. Pass
                        // 2 then reads tex while g_srctexture is still bound to src and
                        // g_blendlevel holds BlendLevel1. It writes either to the destination or
                        // to tex0, depending on BlendLevel2.
                        var tex = new DesignTexture();
                        try
                        {
                            tex.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)szInter.Width, (int)szInter.Height);
                            CD3D10Wrapper.DoHLSLRender(Technique, 0, tex, rcSrc, destpoly, false);
                            SrcTexture.Set(tex);
                            _res_x.Set(1 / szInter.Width);
                            _res_y.Set(1 / szInter.Height);
                            // For pass 2, s follows the intermediate height rather than the source
                            // height.
                            s = szInter.Height * Scale1 / 1400.0f;
                            _scale.Set(s);
                            if (BlendLevel2 >= 1.0f)
                            {
                                ret = CreateDestTexture(dest, szDest);
                                CD3D10Wrapper.DoHLSLRender(Technique, 2, ret, rect, poly, RenderAlpha);
                                if (cansrcdispose)
                                {
                                    src.Release();
                                }
                                ret2 = ret;
                                ret = null;
                                return ret2;
                            }
                            else
                            {
                                tex0.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)szInter.Width, (int)szInter.Height);
                                CD3D10Wrapper.DoHLSLRender(Technique, 2, tex0, rect, destpoly, false);
                            }
                        }
                        finally
                        {
                            tex.Dispose();
                        }
                    }

                    {
                        // Stage two starts again from src, not from tex0, using Factor2 and
                        // Scale2. g_srctexture is cleared here and set to tex0 only in the
                        // full-size branch below.
                        SrcTexture.Set(src);
                        _res_x.Set(1 / texsize.Width);
                        _res_y.Set(1 / texsize.Height);
                        var w = CalcWeight(Factor2);
                        _gaussian.Set(w);
                        s = texsize.Height * Scale2 / 1400.0;
                        _scale.Set(s);

                        _blendtexture.Set(null);
                        _blendlevel.Set(BlendLevel2);
                    }
                    // skip gets the same value as before because texsize has not changed; only s
                    // differs from stage one.
                    skip = Math.Max(texsize.Height, texsize.Width) / ReduceSize;
                    if (s > 2)
                    {
                        if (texsize.Height > ReduceSize || texsize.Width > ReduceSize)
                        {
                            if (CheckReduce(s, skip, texsize))
                            {
                                DesignTexture tex1 = new DesignTexture();
                                DesignTexture tex2 = new DesignTexture();
                                try
                                {
                                    try
                                    {
                                        if (s > skip)
                                        {
                                            if (texsize.Width > texsize.Height)
                                            {
                                                tex1.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)ReduceSize, (int)((ReduceSize * texsize.Height) / texsize.Width));
                                            }
                                            else
                                            {
                                                tex1.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)((ReduceSize * texsize.Width) / texsize.Height), (int)ReduceSize);
                                            }
                                        }
                                        else
                                        {
                                            tex1.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)((texsize.Width) / (s / 2.0)), (int)((texsize.Height) / (s / 2.0)));
                                        }
                                        var szinter2 = tex1.GetSize();

                                        rd.RenderReduce(src, tex1, destpoly, false);
                                        // src is released right after its last read, the reduction
                                        // into tex1.
                                        if (cansrcdispose)
                                        {
                                            src.Release();
                                        }
                                        SrcTexture.Set(tex1);
                                        _res_x.Set(1 / szinter2.Width);
                                        _res_y.Set(1 / szinter2.Height);
                                        s = szinter2.Height * Scale2 / 1400.0;
                                        _scale.Set(s);
                                        tex2.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)szinter2.Width, (int)szinter2.Height);
                                        CD3D10Wrapper.DoHLSLRender(Technique, 0, tex2, rcSrc, destpoly, false);
                                        SrcTexture.Set(tex2);
                                        CD3D10Wrapper.DoHLSLRender(Technique, 1, tex1, rect, destpoly, false);

                                        // RenderExpandBlend combines stage one's tex0 with this
                                        // stage's tex1 and tex2 at BlendLevel2. tex2 is then
                                        // rendered to the destination with texsize as the size
                                        // argument, and tex0 and tex1 are disposed before that
                                        // final render.
                                        rd.RenderExpandBlend(tex0, tex1, tex2, BlendLevel2);
                                    }
                                    finally
                                    {
                                        tex0.Dispose();
                                        tex1.Dispose();
                                    }

                                    ret = CreateDestTexture(dest, szDest);
                                    rd.Render(tex2, ret, texsize, poly, RenderAlpha);
                                    ret2 = ret;
                                    ret = null;
                                    return ret2;
                                }
                                finally
                                {
                                    tex2.Dispose();
                                }
                            }
                        }
                    }
                    var tex3 = new DesignTexture();
                    try
                    {
                        // Full-size stage two: tex0 from stage one is bound as g_srctexture. Pass
                        // 0 reads the rcSrc region of src into tex3, and pass 2 reads tex3 into
                        // the destination through poly with RenderAlpha.
                        _blendtexture.Set(tex0);
                        tex3.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)szInter.Width, (int)szInter.Height);
                        CD3D10Wrapper.DoHLSLRender(Technique, 0, tex3, rcSrc, destpoly, false);
                        // src is not read after pass 0, so it can be released before the final
                        // pass.
                        if (cansrcdispose)
                        {
                            src.Release();
                        }
                        SrcTexture.Set(tex3);
                        _res_x.Set(1 / szInter.Width);
                        _res_y.Set(1 / szInter.Height);
                        // Scale2 at its default of 8 on a 1000-high intermediate gives s =
                        // 8000/1400 ≈ 5.71.
                        s = szInter.Height * Scale2 / 1400.0f;
                        _scale.Set(s);
                        ret = CreateDestTexture(dest, szDest);
                        CD3D10Wrapper.DoHLSLRender(Technique, 2, ret, rect, poly, RenderAlpha);
                        ret2 = ret;
                        ret = null;
                        return ret2;
                    }
                    finally
                    {
                        // tex0 and tex3 are disposed on every exit from this block, including a
                        // failed pass.
                        tex0.Dispose();
                        tex3.Dispose();
                    }
                }
                finally
                {
                    // g_srctexture is unbound however Render leaves, including the early returns.
                    _blendtexture.Set(null);
                }
            }
            finally
            {
                if (ret != null)
                {
                    ret.Dispose();
                }
            }
        }

        // =======================================================================
        protected override string ShaderName { get { return "WPFLibCS.PixelShader.BlurPower.ps"; } }

        // =======================================================================
        public override Thickness ExpandRect(Size szSrc, double sh, double sv, long time)
        {
            CurrentTime = time;
            // CurrentTime is set before the scales are read through GetAnimateValue. The margin
            // adds both stage scales: the defaults 4 + 8 with sv 1 give 12·0.5/100 = 0.06 top and
            // bottom. On a 1920×1080 source that becomes 0.06·1080/1920 = 0.03375 left and right.
            var va = (Scale1 + Scale2) * sv * 0.5f / 100.0;
            var vb = va * szSrc.Height / szSrc.Width;
            return new Thickness(vb, va, vb, va);
        }

        /// <summary>
        /// Holds the width part of the texel size of whatever texture the next pass reads; it is
        /// reset, together with _res_y, before each pass.
        /// </summary>
        private CD3D10EffectScalarVar _res_x;

        private CD3D10EffectScalarVar _res_y;

        /// <summary>
        /// Receives CalcWeight(Factor1) in stage one and CalcWeight(Factor2) in stage two.
        /// </summary>
        private CD3D10EffectScalarArrayVar _gaussian;

        /// <summary>
        /// Receives s directly, with no vertical scale factor applied.
        /// </summary>
        private CD3D10EffectScalarVar _scale;

        /// <summary>
        /// Holds BlendLevel1 during stage one and BlendLevel2 during stage two.
        /// </summary>
        private CD3D10EffectScalarVar _blendlevel;

        private CD3D10EffectResourceVar _blendtexture;
        /// <summary>
        /// The smallest side, in texels, that CheckReduce accepts for a reduced texture.
        /// </summary>
        static protected readonly double ReduceMinimam = 4.0f;
        /// <summary>
        /// The long side of the strongest reduction, and the source size above which Render tries
        /// reducing; eight times BlurPixelShader's value.
        /// </summary>
        static protected readonly double ReduceSize = 1024.0f;
    }
}
