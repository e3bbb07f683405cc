/*
 * Sharpens a texture with a two-pass effect. CalcWeight turns Factor into seven normalized
 * weights, and Render sets them, Level and the original as base texture before either pass. When
 * the scale value derived from image height exceeds 2 and a side exceeds ReduceSize, Render first
 * shrinks the image with ExpandReducePixelShader and runs the first pass on the smaller copy.
 * Otherwise it runs both passes at the given sizes. The base-texture variable is cleared on every
 * exit from Render.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Effects;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib;
using Quarovan.WPFLib.Control;
namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// アンシャープマスクをピクセルシェーダで実現するクラス
    /// </summary>
    public class UnsharpMaskPixelShader:PixelShaderBase
    {
        /// <summary>
        /// Longest side, in pixels, of the reduced copy when the reduce path picks the
        /// aspect-preserving size.
        /// </summary>
        protected static readonly double ReduceSize = 1024.0;
        /// <summary>
        /// Effect variable handles filled by SetupShader; Render writes all of them, so SetupShader
        /// must run before any Render.
        /// </summary>
        private CD3D10EffectScalarVar _res_x;
        private CD3D10EffectScalarVar _res_y;
        private CD3D10EffectScalarArrayVar _gaussian;
        private CD3D10EffectScalarVar _scale;
        private CD3D10EffectScalarVar _level;
        private CD3D10EffectResourceVar _basetexture;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UnsharpMaskPixelShader()
        {
        }

        /// <summary>
        /// シェーダーのセットアップ
        /// </summary>
        protected override void SetupShader()
        {
            //効果の定義
            EffectBase.AttachResource(ShaderName,EffectBody);
            //変数の取得
            _res_x = EffectBody.GetScalarValueVar("res_x");
            _res_y = EffectBody.GetScalarValueVar("res_y");
            _gaussian = EffectBody.GetScalarValueArrayVar("g_BlurWeightsGaussian");
            _scale = EffectBody.GetScalarValueVar("g_scalefactor");
            _level = EffectBody.GetScalarValueVar("g_sharplevel");
            _basetexture = EffectBody.GetResourceVar("g_srctexture");

            base.SetupShader();
        }
        protected override void DataBinding(object source)
        {
            this.DoBind(UnsharpMaskPixelShader.FactorProperty, source);
            this.DoBind(UnsharpMaskPixelShader.ScaleProperty, source);
            this.DoBind(UnsharpMaskPixelShader.LevelProperty, source);
            base.DataBinding(source);
        }
        /// <summary>
        /// Builds seven weights from the samples exp(-0.5*py²/Factor) at py = 3, 5, 7, ... 15. It
        /// then divides them by twice their sum minus the first, so the first weight counted once
        /// plus the other six counted twice adds up to 1.
        /// </summary>
        protected virtual double[] CalcWeight()
        {
            double[] ret = new double[7];
            double factor = Factor;
            double total = 0.0;
            double py = 3.0;
            // Factor below 0.1 gives the weights {1, 0, 0, 0, 0, 0, 0}; total becomes 2*1 - 1 = 1,
            // so the division leaves them unchanged.
            if (factor < 0.1f)
            {
                total = ret[0] = 1.0;
                for (int i = 1; i < ret.Length; i++)
                    ret[i] = 0.0;
            }
            else
            {
                for (int y = 0; y < ret.Length; y++)
                {
                    // Example with Factor 10: the first sample is exp(-0.45) ≈ 0.638 and the seven
                    // samples sum to ≈ 1.030, so the divisor is ≈ 1.423 and the first weight ends
                    // at ≈ 0.448. Each sample is rounded to float precision.
                    ret[y] = (float)Math.Exp(-0.5f * py * py / factor);
                    total += ret[y];
                    py += 2.0;
                }
            }
            total = total * 2 - ret[0];
            for (int i = 0; i < ret.Length; i++)
                ret[i] /= total;
            return ret;
        }

        /// <summary>
        /// Sharpens in two steps: pass 0 renders into an intermediate texture, then pass 3 combines
        /// it with the source, bound as g_basetexture, into the destination.
        /// </summary>
        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter,bool cansrcdispose,Size szDest)
        {
            DesignTexture dest_ret = null;
            DesignTexture ret_dest = null;
            try
            {
                // A null source is rejected before any effect variable is set.
                if (src == null)
                    throw new PhotoMovieException(Common.BasicErrorCode.InvaildArgument, "src", this.GetType());
                // The full-texture rectangle and normalized polygon drive the intermediate pass,
                // so pass 0 always covers the whole image; the caller's rcSrc and poly apply only
                // to pass 3.
                CD3DSquarePoly poly2 = new CD3DSquarePoly();
                Rect rect2 = new Rect(0.0, 0.0, 1.0, 1.0);
                poly2.Normalize();
                //画像の幅を計算
                Size size = src.GetSize();

                //シェーダ変数の初期化
                double[] weight = CalcWeight();
                _gaussian.Set(weight);
                _level.Set(Level);
                // Bound once here for both paths and cleared in the outer finally, so pass 3 can
                // read the original in either path.
                _basetexture.Set(src);

                // The scale value grows with image height and Scale; for example, a 2000x1500
                // image with Scale 4 gives s = 1500*4/1400 ≈ 4.29, which takes the reduce path
                // because s > 2 and the width exceeds 1024.
                double s = size.Height * Scale / 1400.0;
                if (s > 2.0)
                {
                    //一度に処理する画像の大きさは1024x1024を超えないようにする
                    if (size.Height > ReduceSize || size.Width > ReduceSize)
                    {
                        ExpandReducePixelShader erps = null;
                        DesignTexture converttexture=new DesignTexture();
                        DesignTexture tex2 = new DesignTexture();
                        try
                        {
                            try
                            {
                                // rt is how many times the longest side exceeds ReduceSize; for
                                // 2000x1500 it is 2000/1024 ≈ 1.95.
                                double rt = Math.Max(size.Height, size.Width) / ReduceSize;
                                erps = ExpandReducePixelShader.Create();
                                try
                                {
                                    // If s is larger than rt, the copy is fitted to 1024 on its
                                    // longest side with the aspect ratio kept, so 2000x1500
                                    // becomes 1024x768; otherwise both sides are divided by s/2.
                                    if (s > rt)
                                    {
                                        if (size.Width > size.Height)
                                        {
                                            tex2.CreateFloatingTexture(D3DTextureType.Texture2D, (int)ReduceSize, (int)(ReduceSize * size.Height / size.Width));
                                        }
                                        else
                                        {
                                            tex2.CreateFloatingTexture(D3DTextureType.Texture2D, (int)(ReduceSize * size.Width / size.Height), (int)ReduceSize);
                                        }
                                    }
                                    else
                                    {
                                        tex2.CreateFloatingTexture(D3DTextureType.Texture2D, (int)(size.Width / (s / 2.0)), (int)(size.Height / (s / 2.0)));
                                    }
                                    Size size2 = tex2.GetSize();
                                    //縮小
                                    erps.RenderReduce(src, tex2, poly2,false);
                                    //Gauusian用にセットアップしなおし
                                    SrcTexture.Set(tex2);
                                    // Resolution and scale are recomputed from the reduced size;
                                    // for the 1024x768 copy with Scale 4, s becomes 768*4/1400 ≈
                                    // 2.19.
                                    _res_x.Set(1.0 / size2.Width);
                                    _res_y.Set(1.0 / size2.Height);
                                    s = size2.Height * Scale / 1400.0;
                                    _scale.Set(s);

                                    converttexture.CreateFloatingTexture(D3DTextureType.Texture2D, (int)size2.Width, (int)size2.Height);
                                    // Pass 0 draws the reduced copy into converttexture without
                                    // alpha, and that result becomes the source texture for pass
                                    // 3.
                                    CD3D10Wrapper.DoHLSLRender(this.Technique,0,converttexture,rect2, poly2,false);
                                }
                                finally
                                {
                                    tex2.Dispose();
                                }
                                //Gauusian用にセットアップしなおし
                                SrcTexture.Set(converttexture);

                                ret_dest = this.CreateDestTexture(dest, szDest);
                                CD3D10Wrapper.DoHLSLRender(this.Technique, 3, ret_dest,rcSrc, poly, RenderAlpha);
                                // Pass 3 still samples the source as g_basetexture, so it is
                                // released only now, when the caller allows it.
                                if(cansrcdispose)
                                    src.Release();

                                // Ownership of the destination moves to the caller; clearing
                                // ret_dest keeps the outer finally from disposing it.
                                DesignTexture ret = ret_dest;
                                ret_dest = null;
                                return ret;
                            }
                            finally
                            {
                                // The intermediate texture is disposed whether pass 3 succeeds or
                                // throws.
                                converttexture.Dispose();
                            }
                        }
                        finally
                        {
                            tex2.Dispose();
                        }
                    }
                }
                // Path for images that are not reduced: pass 0 reads the original directly and
                // writes an intermediate texture of size szInter.
                DesignTexture tex = new DesignTexture();
                try
                {
                    //原画像をセットアップ
                    SrcTexture.Set(src);
                    _res_x.Set(1.0 / size.Width);
                    _res_y.Set(1.0 / size.Height);
                    // Here s is still the value computed from the original height, which can
                    // exceed 2 when neither side is above 1024.
                    _scale.Set(s);

                    tex.CreateFloatingTexture(D3DTextureType.Texture2D, (int)szInter.Width, (int)szInter.Height);
                    CD3D10Wrapper.DoHLSLRender(this.Technique, 0, tex,rect2, poly2,false);
                    //Gauusian用にセットアップしなおし
                    SrcTexture.Set(tex);
                    _res_x.Set(1.0 / szInter.Width);
                    _res_y.Set(1.0 / szInter.Height);
                    s = szInter.Height * Scale / 1400.0;
                    _scale.Set(s);

                    ret_dest = this.CreateDestTexture(dest, szDest);
                    CD3D10Wrapper.DoHLSLRender(Technique, 3, ret_dest,rcSrc, poly, RenderAlpha);

                    // The result moves into dest_ret, so the outer finally leaves it alone and the
                    // method returns it after the intermediate texture is disposed.
                    dest_ret = ret_dest;
                    ret_dest = null;
                }
                finally
                {
                    tex.Dispose();
                }
                return dest_ret;
            }
            finally
            {
                if (ret_dest != null)
                    ret_dest.Dispose();
                // Clearing the base-texture variable drops the effect's reference to src on
                // success and on failure alike.
                _basetexture.Set(null);
            }
        }

        /// <summary>
        /// 使用するシェーダ名
        /// </summary>
        protected override string ShaderName
        {
            get
            {
                return "WPFLibCS.PixelShader.BlurPower.ps";
            }
        }

        /// <summary>
        /// Spread of the samples in CalcWeight; values below 0.1 reduce the weights to a single 1.
        /// </summary>
        public double Factor
        {
            get
            {
                return (double)GetAnimateValue(FactorProperty);
            }
            set
            {
                SetValue(FactorProperty, value);
            }
        }
        public static readonly DependencyProperty FactorProperty = DependencyProperty.Register("Factor", typeof(double), typeof(UnsharpMaskPixelShader),
           new PropertyMetadata(1.0));

        /// <summary>
        /// Multiplies the height-based scale value that decides the reduce path and is written to
        /// g_scalefactor.
        /// </summary>
        public double Scale
        {
            get
            {
                return (double)GetAnimateValue(ScaleProperty);
            }
            set
            {
                SetValue(ScaleProperty, value);
            }
        }
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(UnsharpMaskPixelShader),
           new PropertyMetadata(1.0));

        public double Level
        {
            get
            {
                return (double)GetAnimateValue(LevelProperty);
            }
            set
            {
                SetValue(LevelProperty, value);
            }
        }
        public static readonly DependencyProperty LevelProperty = DependencyProperty.Register("Level", typeof(double), typeof(UnsharpMaskPixelShader),
           new PropertyMetadata(1.0));


    }
}
