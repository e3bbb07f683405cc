/*
 * Applies a Gaussian-weighted blur to a Direct3D 10 texture through the BlurPower effect, in one
 * of three ways chosen by Render. With a mask pattern, RenderMask runs passes 5 and 6 on a chain
 * of halving textures and merges each level into one accumulator. Without a mask, passes 0 and 1
 * run either on a texture shrunk by ExpandReducePixelShader and scaled back up, or at full
 * intermediate size. The effect variables looked up in SetupShader are rewritten before each pass.
 * Factor drives the seven weights, Scale drives the blur reach, and ExpandRect reports how far the
 * result spreads past the source.
 */
using System;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Effect
{
    public class BlurPixelShader : PixelShaderBase
    {
        /// <summary>
        /// Written as 0 before the first level of the masked pyramid and as 0.45 for every later
        /// level; the unmasked paths never touch it.
        /// </summary>
        private CD3D10EffectScalarVar _minscale;
        /// <summary>
        /// Works together with _grayadd, and RenderMask picks the pair from MaskRev: multiplier -1
        /// with offset 1 when MaskRev is set, and multiplier 1 with offset 0 otherwise.
        /// </summary>
        private CD3D10EffectScalarVar _graymul;
        private CD3D10EffectScalarVar _grayadd;

        public BlurPixelShader()
            : base()
        {
        }

        protected override void SetupShader()
        {
            // The shader resource is attached to EffectBody before any variable is fetched by
            // name, so the lookups below run against the attached shader.
            EffectBase.AttachResource(ShaderName, EffectBody);
            ResX = EffectBody.GetScalarValueVar("res_x");
            ResY = EffectBody.GetScalarValueVar("res_y");
            Gaussian = EffectBody.GetScalarValueArrayVar("g_BlurWeightsGaussian");
            ShaderScale = EffectBody.GetScalarValueVar("g_scalefactor");
            MaskTexture = EffectBody.GetResourceVar("g_masktexture");
            Bias = EffectBody.GetScalarValueVar("g_biasvalue");

            // g_srctexture is kept as OriginalTexture; the code here only ever clears it to null
            // after rendering.
            OriginalTexture = EffectBody.GetResourceVar("g_srctexture");
            _minscale = EffectBody.GetScalarValueVar("g_scalemin");
            _graymul = EffectBody.GetScalarValueVar("g_graymul");
            _grayadd = EffectBody.GetScalarValueVar("g_grayadd");

            base.SetupShader();
        }

        protected override void DataBinding(object source)
        {
            // Factor and Scale are bound from the data source before the base binding runs, so
            // bound values reach CalcWeight and the scale formulas.
            BasicChildControlBase.DoBind(this, FactorProperty, source);
            BasicChildControlBase.DoBind(this, ScaleProperty, source);
            base.DataBinding(source);
        }

        // =======================================================================
        protected CD3D10EffectScalarVar ResX { get; set; }

        // =======================================================================
        protected CD3D10EffectScalarVar ResY { get; set; }

        // =======================================================================
        protected CD3D10EffectScalarArrayVar Gaussian { get; set; }

        // =======================================================================
        protected CD3D10EffectScalarVar ShaderScale { get; set; }

        // =======================================================================
        public CD3D10EffectResourceVar OriginalTexture { get; set; }

        // =======================================================================
        public static readonly DependencyProperty FactorProperty
            = DependencyProperty.Register("Factor", typeof(double),
                typeof(BlurPixelShader), new PropertyMetadata(1.0));

        /// <summary>
        /// Reads go through GetAnimateValue, while the setter writes the plain dependency value.
        /// Only CalcWeight uses Factor, and below the float 0.1f the kernel collapses to a single
        /// tap.
        /// </summary>
        public double Factor
        {
            get { return (double)GetAnimateValue(FactorProperty); }
            set { SetValue(FactorProperty, value); }
        }

        // =======================================================================
        public static readonly DependencyProperty ScaleProperty
            = DependencyProperty.Register("Scale", typeof(double),
                typeof(BlurPixelShader), new PropertyMetadata(1.0));

        /// <summary>
        /// Multiplies the blur reach: each path derives its shader scale as height × Scale / 1400
        /// (with ScaleVert). CalcShaderResultBody skips the effect when Scale is 0 or less.
        /// </summary>
        public double Scale
        {
            get { return (double)GetAnimateValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        // =======================================================================
        protected virtual double[] CalcWeight()
        {
            // Builds seven one-sided weights for a symmetric kernel whose centre tap is w[0]. They
            // are normalised so that w[0] + 2·(w[1]+…+w[6]) = 1, and the array goes straight to
            // g_BlurWeightsGaussian.
            var w = new double[7];
            double w2 = Factor;

            double ww = 0.0f;
            double ke = 3.0f;
            // A Factor below the float 0.1f gives [1, 0, 0, 0, 0, 0, 0]. This covers zero,
            // negative values, and even 0.1 as a double, which is just under 0.1f. The
            // normalisation below then divides by 2·1 − 1 = 1 and leaves the array unchanged.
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
                    // ke runs 3, 5, …, 15, so w[i] = exp(−ke²/(2·Factor)) rounded to float. For
                    // Factor 20 this gives 0.7985, 0.5353, 0.2938, 0.1320, 0.0486, 0.0146 and
                    // 0.0036.
                    w[i] = (float)Math.Exp(-0.5f * ke * ke / w2);
                    ww += w[i];
                    ke += 2.0f;
                }
            }

            // For Factor 20 the raw sum 1.8264 becomes 2·1.8264 − 0.7985 = 2.8543. That gives a
            // centre weight of about 0.280 and a last weight of about 0.0013.
            ww = ww * 2.0f - w[0];
            for (int i = 0; i < w.Length; i++)
            {
                w[i] /= ww;
            }
            return w;
        }

        // =======================================================================
        static protected readonly double ReduceMinimam = 4.0f;
        /// <summary>
        /// ReduceMinimam (4) is the smallest side, in texels, that a reduced texture may have.
        /// ReduceSize (128) is both the long side used for the strongest reduction and the
        /// intermediate size above which Render tries reducing.
        /// </summary>
        static protected readonly double ReduceSize = 128.0f;

        // =======================================================================
        protected virtual bool CheckReduce(double scale, double size, Size sz)
        {
            double width;
            // Predicts whether the reduced texture Render would build stays larger than
            // ReduceMinimam. When scale exceeds size, the long side becomes ReduceSize and only
            // the short side is tested. For example, 1920×1080 gives 128·1080/1920 = 72 > 4, so
            // the result is true.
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
                // Otherwise both sides are divided by scale/2. Scale 7.71 on 1920×1080 gives about
                // 497×280, and both sides exceed 4.
                width = (sz.Width / (scale / 2.0f));
                return (width > ReduceMinimam && (sz.Height / (scale / 2.0f)) > ReduceMinimam);
            }
        }

        // =======================================================================
        protected DesignTexture RenderMask(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
        {
            // Called by Render when a mask pattern is set, and builds a pyramid. Each level blurs
            // with passes 5 and 6 and is merged into the szInter-sized accumulator tex3. The
            // pass-5 output is then halved for the next level, until the derived scale ss2 falls
            // to 1 or less.
            Bias.Set(BiasValue);
            CD3DSquarePoly destpoly;
            Rect rect;
            Size texsize;
            {
                // destpoly is a normalised quad and rect the unit rectangle, and both are used for
                // every internal pass. The caller's poly is applied only when writing the final
                // texture.
                destpoly = new CD3DSquarePoly();
                rect = new Rect(0, 0, 1, 1);
                destpoly.Normalize();
                texsize = src.GetSize();
            }
            // マスクありの場合
            double[] w;
            w = CalcWeight();
            Gaussian.Set(w);
            _minscale.Set(0);
            // MaskRev changes only this pair of shader constants; the rest of the masked path is
            // identical.
            if (MaskRev)
            {
                _grayadd.Set(1);
                _graymul.Set(-1);
            }
            else
            {
                _grayadd.Set(0);
                _graymul.Set(1);
            }

            var rd = ExpandReducePixelShader.Create();
            var bltshader = TextureBltPixelShader.Create();
            DesignTexture ret = null, rendT2 = null, tex0 = null, tex3 = null;

            try
            {
                // tex3 accumulates every pyramid level at the intermediate size and is what the
                // final render reads.
                tex3 = new DesignTexture();
                tex3.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)szInter.Width, (int)szInter.Height);
                {
                    bool firstTime = false;
                    DesignTexture srctex1 = new DesignTexture();
                    DesignTexture srctex2 = new DesignTexture();
                    DesignTexture tex1 = new DesignTexture();
                    double ss2;
                    ss2 = 1;
                    srctex1.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)szInter.Width, (int)szInter.Height);
                    // The rcSrc region of src is copied into srctex1 and then run through
                    // RenderReduce into srctex2 at the same intermediate size. srctex2 becomes the
                    // first level's input.
                    bltshader.TextureCopy(src, srctex1, rcSrc, destpoly);
                    {
                        srctex2.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)szInter.Width, (int)szInter.Height);
                        rd.RenderReduce(srctex1, srctex2, destpoly, false);
                    }
                    try
                    {
                        // Each iteration halves the resolution, and ss2 halves with it because it
                        // is proportional to height. Height 1080 with Scale 10 and ScaleVert 1
                        // gives ss2 = 7.71, then 3.86 at 540, 1.93 at 270 and 0.96 at 135, so four
                        // levels run.
                        while (true)
                        {
                            texsize = srctex2.GetSize();
                            // ss2 already contains ScaleVert, and ShaderScale then receives ss2 ·
                            // ScaleVert, so on this path ScaleVert enters the shader scale twice.
                            ss2 = texsize.Height * Scale * ScaleVert / 1400;
                            SrcTexture.Set(srctex2);
                            ResX.Set(1 / texsize.Width);
                            ResY.Set(1 / texsize.Height);
                            ShaderScale.Set(ss2 * ScaleVert);
                            {
                                // tex1 and tex0 are recreated at the current level's size before
                                // their passes, and ResX and ResY above hold that level's texel
                                // size.
                                tex1.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)texsize.Width, (int)texsize.Height);
                                // Pass 5 reads srctex2 into tex1; pass 6 then reads tex1 into
                                // tex0, so tex0 holds the finished blur for this level.
                                CD3D10Wrapper.DoHLSLRender(Technique, 5, tex1, rect, destpoly, false);
                            }
                            SrcTexture.Set(tex1);

                            {
                                if (tex0 != null)
                                {
                                    tex0.Dispose();
                                }
                                tex0 = new DesignTexture();
                                tex0.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)texsize.Width, (int)texsize.Height);
                                CD3D10Wrapper.DoHLSLRender(Technique, 6, tex0, rect, destpoly, false);
                            }

                            // firstTime is false only on the first iteration, when tex0 is
                            // rendered straight into the empty accumulator. Every later level
                            // takes this branch and merges with what tex3 already holds.
                            if (firstTime)
                            {
                                DesignTexture texp = new DesignTexture();
                                try
                                {
                                    // texp is attached to the current accumulator texture before
                                    // tex3 is disposed and rebuilt. The three-argument Render then
                                    // takes texp and tex0 as inputs and writes into the new tex3.
                                    // texp is disposed afterwards even on failure.
                                    texp.Attach(tex3.TextureType, tex3.Texture);
                                    tex3.Dispose();
                                    tex3 = new DesignTexture();
                                    tex3.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)szInter.Width, (int)szInter.Height);
                                    rd.Render(texp, tex0, tex3);
                                }
                                finally
                                {
                                    texp.Dispose();
                                }

                            }
                            else
                            {
                                rd.Render(tex0, tex3, false);
                            }
                            // The next level is made from tex1, the pass-5 output, at half its
                            // width and height, and srctex2 is attached to that texture so the
                            // next iteration reads it. At ss2 ≤ 1 no new level is made and the
                            // loop ends.
                            if (ss2 > 1)
                            {
                                {
                                    srctex1.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)(texsize.Width / 2.0f), (int)(texsize.Height / 2.0f));
                                    rd.RenderReduce(tex1, srctex1, destpoly, false);
                                }

                                srctex2.Attach(D3DTextureType.RenderTarget, srctex1.Texture);
                            }

                            firstTime = true;
                            _minscale.Set(0.45f);
                            if (ss2 <= 1)
                            {
                                break;
                            }
                        }

                    }
                    finally
                    {
                        // The pyramid textures are released here even on failure. tex0 and tex3
                        // outlive the loop and are released by the outer finally.
                        if (tex1 != null)
                        {
                            tex1.Dispose();
                        }
                        if (srctex2 != null)
                        {
                            srctex2.Dispose();
                        }
                        if (srctex1 != null)
                        {
                            srctex1.Dispose();
                        }
                    }
                }
                ret = CreateDestTexture(dest, szDest);
                // The accumulator is rendered into the destination texture at szDest through the
                // caller's poly, with RenderAlpha passed through.
                rd.Render(tex3, ret, szDest, poly, RenderAlpha);
                rendT2 = ret;
                // Clearing ret hands the texture to the caller; the finally below disposes ret
                // only when an exception left it set.
                ret = null;
            }
            finally
            {
                if (tex3 != null)
                {
                    tex3.Dispose();
                }
                if (tex0 != null)
                {
                    tex0.Dispose();
                }
                if (ret != null)
                {
                    ret.Dispose();
                }
                // MaskTexture, which Render binds before calling here, is unbound on every exit.
                MaskTexture.Set(null);
            }

            return rendT2;
        }


        // =======================================================================
        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
        {
            // Chooses the masked path, the reduced path or the full-size path. ret is non-null
            // only between CreateDestTexture and the hand-off to rendT2, and the outer finally
            // relies on that.
            DesignTexture ret = null, rendT2 = null;

            {
                var mask = MaskPatternTexture;
                if (mask != null)
                {
                    // A mask pattern bypasses the rest of Render entirely, and its texture is
                    // bound before RenderMask starts.
                    MaskTexture.Set(mask);
                    return RenderMask(src, dest, rcSrc, poly, szInter, cansrcdispose, szDest);
                }
            }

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
                    destpoly = new CD3DSquarePoly();
                    rect = new Rect(0, 0, 1, 1);
                    destpoly.Normalize();
                    texsize = src.GetSize();
                }
                // マスクなしの場合
                double[] w;
                w = CalcWeight();
                Gaussian.Set(w);

                // s comes from the source height and skip from the ratio of the longer
                // intermediate side to ReduceSize. For 1920×1080 with Scale 10 and ScaleVert 1, s
                // = 7.71 and skip = 15. Reducing needs s > 2, an intermediate side over 128, and
                // CheckReduce.
                double s = texsize.Height * Scale * ScaleVert / 1400.0f;
                double skip = Math.Max(szInter.Width, szInter.Height) / ReduceSize;
                if (s > 2)
                {
                    if (szInter.Width > ReduceSize || szInter.Height > ReduceSize)
                    {
                        if (CheckReduce(s, skip, szInter))
                        {
                            ExpandReducePixelShader rd = null;
                            DesignTexture tex0 = new DesignTexture(), tex1 = new DesignTexture();
                            Size szinter2;
                            try
                            {
                                try
                                {
                                    {
                                        rd = ExpandReducePixelShader.Create();
                                        // When s exceeds skip, the long side is fixed at
                                        // ReduceSize: Scale 30 gives s = 23.1 > 15, so tex1 is
                                        // 128×72. Otherwise both sides are divided by s/2, so
                                        // Scale 10 gives about 497×280. CheckReduce has already
                                        // checked these sizes against ReduceMinimam.
                                        if (s > skip)
                                        {
                                            if (szInter.Width > szInter.Height)
                                            {
                                                tex1.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)ReduceSize, (int)((ReduceSize * szInter.Height) / szInter.Width));
                                            }
                                            else
                                            {
                                                tex1.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)((ReduceSize * szInter.Width) / szInter.Height), (int)ReduceSize);
                                            }
                                        }
                                        else
                                        {
                                            tex1.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)((szInter.Width) / (s / 2.0f)), (int)((szInter.Height) / (s / 2.0f)));
                                        }
                                        szinter2 = tex1.GetSize();
                                    }
                                    {
                                        var texb = TextureBltPixelShader.Create();

                                        tex0.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)szInter.Width, (int)szInter.Height);
                                        // src is copied at full intermediate size and then reduced
                                        // into tex1. After that src is no longer read, so it can
                                        // be released when the caller allows it.
                                        texb.TextureCopy(src, tex0, rcSrc, destpoly);
                                        rd.RenderReduce(tex0, tex1, destpoly, false);

                                        if (cansrcdispose)
                                        {
                                            src.Release();
                                        }
                                        SrcTexture.Set(tex1);
                                        ResX.Set(1 / szinter2.Width);
                                        ResY.Set(1 / szinter2.Height);
                                        // s is recomputed from the reduced height divided by
                                        // rcSrc.Height, without ScaleVert, which is applied in
                                        // ShaderScale instead. A 280-high tex1 with Scale 10 and
                                        // rcSrc.Height 1 gives 2.
                                        s = szinter2.Height * Scale / 1400.0f / rcSrc.Height;
                                        ShaderScale.Set(s * ScaleVert);
                                        {
                                            tex0.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)szinter2.Width, (int)szinter2.Height);
                                            // Pass 0 reads tex1 into tex0, recreated at the
                                            // reduced size, and pass 1 reads tex0 back into tex1.
                                            // tex1 therefore ends up holding the two-pass blur.
                                            CD3D10Wrapper.DoHLSLRender(Technique, 0, tex0, rect, destpoly, false);
                                        }
                                        SrcTexture.Set(tex0);
                                        ShaderScale.Set(s * ScaleVert);
                                        CD3D10Wrapper.DoHLSLRender(Technique, 1, tex1, rect, destpoly, false);
                                    }
                                }
                                finally
                                {
                                    if (tex0 != null)
                                    {
                                        tex0.Dispose();
                                    }
                                }
                                ret = CreateDestTexture(dest, szDest);
                                // The reduced result is scaled up into the destination texture at
                                // szDest through poly. The enclosing finally disposes tex1 once
                                // the return value is set.
                                rd.Render(tex1, ret, szDest, poly, RenderAlpha);
                                rendT2 = ret;
                                ret = null;
                                return rendT2;
                            }
                            finally
                            {
                                tex1.Dispose();
                            }
                        }
                    }
                }
                // This full-size path is also used whenever any reduction test fails. Pass 0 reads
                // the rcSrc region of src into tex at szInter, then pass 1 reads tex straight into
                // the destination through poly.
                DesignTexture tex = new DesignTexture();
                try
                {
                    SrcTexture.Set(src);
                    ResX.Set(1 / texsize.Width);
                    ResY.Set(1 / texsize.Height);
                    // This s is the value computed above, which already includes ScaleVert. The
                    // second pass recomputes s from szInter and rcSrc.Height and multiplies it by
                    // ScaleVert.
                    ShaderScale.Set(s);
                    tex.CreateFloatingTexture(D3DTextureType.RenderTarget, (int)szInter.Width, (int)szInter.Height);
                    CD3D10Wrapper.DoHLSLRender(Technique, 0, tex, rcSrc, destpoly, false);

                    SrcTexture.Set(tex);
                    ResX.Set(1.0f / szInter.Width);
                    ResY.Set(1.0f / szInter.Height);
                    s = szInter.Height * Scale / 1400.0f / rcSrc.Height;
                    ShaderScale.Set(s * ScaleVert);
                    ret = CreateDestTexture(dest, szDest);
                    CD3D10Wrapper.DoHLSLRender(Technique, 1, ret, rect, poly, RenderAlpha);
                    rendT2 = ret;
                    ret = null;
                }
                finally
                {
                    // The texture bindings are cleared and the intermediate texture disposed on
                    // success and failure alike.
                    OriginalTexture.Set(null);
                    MaskTexture.Set(null);
                    tex.Dispose();
                }
                return rendT2;
            }
            finally
            {
                // ret is still set here only if an exception struck after CreateDestTexture, so a
                // returned texture is never disposed.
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
            // CurrentTime is stored before Scale is read through GetAnimateValue. The margin is
            // Scale·sv/200 vertically, and that value times height/width horizontally. Scale 10
            // and sv 1 on 1920×1080 give 0.05 top and bottom and 0.028125 left and right.
            CurrentTime = time;
            var va = (Scale * sv) * 0.5 / 100.0;
            var vb = va * szSrc.Height / szSrc.Width;
            return new Thickness(vb, va, vb, va);
        }

        // =======================================================================
        protected override ShaderResult CalcShaderResultBody()
        {
            // A Scale of zero or less skips the effect; any positive Scale leaves the decision to
            // the base class.
            if (Scale <= 0)
            {
                return ShaderResult.Skip;
            }
            return base.CalcShaderResultBody();
        }
    }
}
