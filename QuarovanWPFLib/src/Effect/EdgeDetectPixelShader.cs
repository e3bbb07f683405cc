/*
 * Draws the source through a final shader pass that also reads a reduced, processed copy of it.
 * First, a work copy sized by Detail is resampled from the source. Four passes then alternate
 * between two floating-point textures, and the result is resampled down to the destination size
 * when the destination is smaller. On every Render, a seven-entry Gaussian weight table and the
 * scale, force, high, low and depth constants are computed and uploaded. SetupShader must run
 * first to look up the shader variables, and DataBinding binds the six dependency properties to a
 * source object.
 */
using System;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// 境界抽出効果を行うピクセルシェーダです。
    /// </summary>
    public class EdgeDetectPixelShader : PixelShaderBase
    {
        /// <summary>
        /// スケールの依存プロパティです
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(EdgeDetectPixelShader), new PropertyMetadata(1.0));
        /// <summary>
        /// エッジ強調の依存プロパティです
        /// </summary>
        public static readonly DependencyProperty EdgeForceProperty = DependencyProperty.Register("EdgeForce", typeof(double), typeof(EdgeDetectPixelShader), new PropertyMetadata(1.0));
        /// <summary>
        /// 境界抽出のレンジ上限の依存プロパティです
        /// </summary>
        public static readonly DependencyProperty EdgeHighProperty = DependencyProperty.Register("EdgeHigh", typeof(double), typeof(EdgeDetectPixelShader), new PropertyMetadata(0.1));
        /// <summary>
        /// 境界抽出のレンジ下限の依存プロパティです
        /// </summary>
        public static readonly DependencyProperty EdgeLowProperty = DependencyProperty.Register("EdgeLow", typeof(double), typeof(EdgeDetectPixelShader), new PropertyMetadata(0.05));
        /// <summary>
        /// 詳細度の依存プロパティです
        /// </summary>
        public static readonly DependencyProperty DetailProperty = DependencyProperty.Register("Detail", typeof(double), typeof(EdgeDetectPixelShader), new PropertyMetadata(1024.0));
        /// <summary>
        /// エッジの深さの依存プロパティです
        /// </summary>
        public static readonly DependencyProperty DeepProperty = DependencyProperty.Register("Deep", typeof(double), typeof(EdgeDetectPixelShader), new PropertyMetadata(0.5));
        /// <summary>
        /// Shader variable handles, filled only in SetupShader. res_x and res_y hold the size of
        /// one texel in texture coordinates, 1 divided by the target's width and height, and Render
        /// rewrites them when the target size changes.
        /// </summary>
        private CD3D10EffectScalarVar _res_x;
        private CD3D10EffectScalarVar _res_y;
        private CD3D10EffectScalarArrayVar _gaussian;
        private CD3D10EffectResourceVar _edgetexture;
        private CD3D10EffectScalarVar _scale;
        private CD3D10EffectScalarVar _edgehigh;
        private CD3D10EffectScalarVar _edgelow;
        private CD3D10EffectScalarVar _edgeforce;
        private CD3D10EffectScalarVar _edgedeep;

        /// <summary>
        /// Reference detail level. When Detail is below 2048, the shader scale shrinks in
        /// proportion; for example, Detail 1024 halves it.
        /// </summary>
        private static readonly double _scalecalc = 2048.0;

        /// <summary>
        /// EdgeDetectPixelShaderクラスの新しいインスタンスを初期化します。
        /// </summary>
        public EdgeDetectPixelShader()
        {
        }

        /// <summary>
        /// シェーダの初期化を行います。
        /// </summary>
        protected override void SetupShader()
        {
            EffectBase.AttachResource(this.ShaderName, this.EffectBody);

            // Each name must match the corresponding variable in the attached shader, because the
            // lookup is done by string.
            this._res_x = this.EffectBody.GetScalarValueVar("res_x");
            this._res_y = this.EffectBody.GetScalarValueVar("res_y");
            this._gaussian = this.EffectBody.GetScalarValueArrayVar("g_BlurWeightsGaussian");
            this._edgetexture = this.EffectBody.GetResourceVar("g_edgetexture");
            this._scale = this.EffectBody.GetScalarValueVar("g_scale");
            this._edgehigh = this.EffectBody.GetScalarValueVar("g_edgehigh");
            this._edgelow = this.EffectBody.GetScalarValueVar("g_edgelow");
            this._edgeforce = this.EffectBody.GetScalarValueVar("g_edgeforce");
            this._edgedeep = this.EffectBody.GetScalarValueVar("g_edgedeep");

            base.SetupShader();
        }

        /// <summary>
        /// シェーダオブジェクトとプロパティのデータバインディングを行います。
        /// </summary>
        /// <param name="source">バインディングの元となるオブジェクト</param>
        protected override void DataBinding(object source)
        {
            this.DoBind(ScaleProperty, source);
            this.DoBind(EdgeForceProperty, source);
            this.DoBind(EdgeHighProperty, source);
            this.DoBind(EdgeLowProperty, source);
            this.DoBind(DetailProperty, source);
            this.DoBind(DeepProperty, source);

            base.DataBinding(source);
        }

        /// <summary>
        /// シェーダーの描画を行います。
        /// </summary>
        /// <param name="src">描画対象となる元テクスチャ</param>
        /// <param name="dest">top目標となる描画済みテクスチャ</param>
        /// <param name="rcSrc">元テクスチャの描画を行うサイズ</param>
        /// <param name="poly">描画する元テクスチャの場所</param>
        /// <param name="szInter">切り出しパーツの中間テクスチャサイズ</param>
        /// <param name="cansrcdispose">srcを破棄して良いかどうかのフラグ</param>
        /// <param name="szDest">出力target予定テクスチャのサイズ</param>
        /// <returns>描画が行われたテクスチャオブジェクトを返します。</returns>
        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
        {
            DesignTexture retval = null;
            ExpandReducePixelShader expandReducePixelShader = null;

            try
            {
                // A null source is rejected with a PhotoMovieException that names the src
                // argument, before any texture or shader is created.
                if (src == null)
                {
                    throw new PhotoMovieException(BasicErrorCode.RenderTextureNullError, "src", this.GetType());
                }

                // The seven weights are for offsets 3, 5, 7 and so on up to 15, taken from a
                // Gaussian with variance 8. Each weight is rounded through float before it is
                // stored.
                double[] gaussian = new double[]{ 0, 0, 0, 0, 0, 0, 0 };
                double gaussianTotal = 0.0;
                double gaussianSigma2 = 8.0;
                double gaussianDeviation = 3.0;

                /*
                 * Calc gaussian value.
                 */

                for (int i = 0; i < gaussian.Length; i++)
                {
                    // For the first entry, exp(-0.5 * 9 / 8) = exp(-0.5625), about 0.570; the
                    // second is exp(-25 / 16), about 0.210.
                    gaussian[i] = (float)Math.Exp(-0.5 * gaussianDeviation * gaussianDeviation / gaussianSigma2);
                    gaussianTotal += gaussian[i];
                    gaussianDeviation += 2.0;
                }

                // The total counts entry 0 once and the other six twice, so after the division
                // g[0] + 2·(g[1] + … + g[6]) = 1. With these numbers the raw sum is about 0.833,
                // the total about 1.096, and the normalized g[0] about 0.520.
                gaussianTotal = gaussianTotal * 2.0 - gaussian[0];

                for (int i = 0; i < gaussian.Length; i++)
                {
                    gaussian[i] = gaussian[i] / gaussianTotal;
                }

                // The work passes draw the whole texture with this poly and the unit rectangle.
                // The caller's rcSrc and poly are kept for the final pass.
                CD3DSquarePoly texpoly = new CD3DSquarePoly();
                Rect rcSrcNormal = new Rect(0, 0, 1, 1);

                /*
                 * Constant setting.
                 */

                texpoly.Normalize();

                /*
                 * Scale adjust.
                 */
                double scale;
                // The source size drives both the scale adjustment and the aspect ratio of the
                // work textures.
                Size szSrc = src.GetSize();

                SrcTexture.Set(src);
                expandReducePixelShader = ExpandReducePixelShader.Create();

                // Example with the defaults, Scale 1 and Detail 1024: since 1024 is below 2048,
                // scale becomes 0.5. For an 800-pixel-wide source, 1024 / 800 = 1.28, which
                // divides scale down to about 0.39. A 2000-pixel-wide source leaves it at 0.5. The
                // result is capped at 1.
                scale = this.Scale;
                if (_scalecalc > this.Detail)
                {
                    scale *= this.Detail / _scalecalc;
                }

                if (this.Detail / szSrc.Width > 1.0)
                {
                    scale /= this.Detail / szSrc.Width;
                }
                if (scale > 1.0)
                {
                    scale = 1.0;
                }

                // The shader scale receives the value computed above.
                this._scale.Set(scale);

                // These four constants are uploaded unchanged from their properties.
                this._edgeforce.Set(this.EdgeForce);
                this._edgehigh.Set(this.EdgeHigh);
                this._edgelow.Set(this.EdgeLow);
                this._edgedeep.Set(this.Deep);

                // scale is reused here as 1 / Detail, so the longer side of the work size below
                // equals Detail.
                scale = 1.0 / this.Detail;

                /*
                 * Create work texture.
                 */

                this._gaussian.Set(gaussian);

                // Example: a 1920x1080 source with Detail 1024 gives a 1024x576 work size, keeping
                // the source's aspect ratio. Width and height are truncated to int when the
                // textures are created.
                Size szTemp = new Size();
                if (szSrc.Width > szSrc.Height)
                {
                    szTemp.Width = 1.0 / scale;
                    szTemp.Height = szSrc.Height / szSrc.Width * szTemp.Width;
                }
                else
                {
                    szTemp.Height = 1.0 / scale;
                    szTemp.Width = szSrc.Width / szSrc.Height * szTemp.Height;
                }

                DesignTexture texEdge1st = new DesignTexture();
                DesignTexture texEdge2nd = new DesignTexture();
                DesignTexture texEdge3rd = new DesignTexture();
                try
                {
                    try
                    {
                        try
                        {
                            // Both work textures are floating-point and share the work size, so
                            // each can serve as the target of a pass that reads the other.
                            texEdge1st.CreateFloatingTexture(D3DTextureType.SimpleTexture, (int)szTemp.Width, (int)szTemp.Height);
                            texEdge2nd.CreateFloatingTexture(D3DTextureType.SimpleTexture, (int)szTemp.Width, (int)szTemp.Height);

                            // The source is resampled into texEdge2nd at the work size, and that
                            // copy is the input of the first pass.
                            expandReducePixelShader.Render(src, texEdge2nd, false);

                            //
                            // Blur pass
                            //

                            this._res_x.Set(1.0 / szTemp.Width);
                            // res_x and res_y now hold one work-texture texel. They keep that
                            // value for the final pass unless the resize branch below replaces it.
                            this._res_y.Set(1.0 / szTemp.Height);

                            // Passes 0, 1, 3 and 4 alternate targets: each one reads the previous
                            // result through SrcTexture and writes to the other work texture, so
                            // after pass 4 the result sits in texEdge2nd.
                            SrcTexture.Set(texEdge2nd);
                            CD3D10Wrapper.DoHLSLRender(this.Technique, 0, texEdge1st, rcSrcNormal, texpoly, false);

                            SrcTexture.Set(texEdge1st);
                            CD3D10Wrapper.DoHLSLRender(this.Technique, 1, texEdge2nd, rcSrcNormal, texpoly, false);

                            SrcTexture.Set(texEdge2nd);
                            CD3D10Wrapper.DoHLSLRender(this.Technique, 3, texEdge1st, rcSrcNormal, texpoly, false);

                            SrcTexture.Set(texEdge1st);
                            CD3D10Wrapper.DoHLSLRender(this.Technique, 4, texEdge2nd, rcSrcNormal, texpoly, false);

                            //
                            // Edge pass.
                            //
                            texEdge1st.Attach(texEdge2nd.TextureType, texEdge2nd.Texture);
                        }
                        finally
                        {
                            // texEdge2nd is disposed on both success and failure. After the attach
                            // above, the processed result is reached only through texEdge1st.
                            texEdge2nd.Dispose();
                        }

                        // When the destination is smaller than the work size in either dimension,
                        // the result is resampled into texEdge3rd at szDest and the texel size is
                        // reset for that size. Otherwise texEdge3rd attaches texEdge1st's texture
                        // and stays at the work size.
                        if (szDest.Width < szTemp.Width || szDest.Height < szTemp.Height)
                        {
                            texEdge3rd.CreateFloatingTexture(D3DTextureType.SimpleTexture, (int)szDest.Width, (int)szDest.Height);
                            expandReducePixelShader.Render(texEdge1st, texEdge3rd, false);

                            this._res_x.Set(1.0 / szDest.Width);
                            this._res_y.Set(1.0 / szDest.Height);

                        }
                        else
                        {
                            texEdge3rd.Attach(texEdge1st.TextureType, texEdge1st.Texture);
                        }
                    }
                    finally
                    {
                        // texEdge1st is disposed here whichever branch ran; from this point the
                        // result is reached only through texEdge3rd.
                        texEdge1st.Dispose();
                    }

                    // The final pass reads the original source through SrcTexture and the
                    // processed copy through g_edgetexture.
                    SrcTexture.Set(src);
                    this._edgetexture.Set(texEdge3rd);

                    retval = this.CreateDestTexture(dest, szDest);
                    // Pass 6 draws into the output over the caller's rcSrc and poly, and it is the
                    // only pass here that passes RenderAlpha.
                    CD3D10Wrapper.DoHLSLRender(this.Technique, 6, retval, rcSrc, poly, this.RenderAlpha);

                    // Clearing retval hands the texture to the caller, so only a failure after
                    // creation makes the outer finally dispose it.
                    DesignTexture texNew = retval;
                    retval = null;
                    return texNew;
                }
                finally
                {
                    // On every exit the processed texture is disposed and g_edgetexture is reset
                    // to null.
                    texEdge3rd.Dispose();
                    this._edgetexture.Set(null);
                }
            }
            finally
            {
                if (retval != null)
                {
                    retval.Dispose();
                }
            }
        }

        /// <summary>
        /// シェーダファイルの名称を取得します。
        /// </summary>
        protected override string ShaderName
        {
            get
            {
                return "WPFLibCS.PixelShader.EdgeDetect.ps";
            }
        }

        /// <summary>
        /// オリジナルサイズが必要かどうか判定します
        /// </summary>
        public override bool IsNeedOriginalSize
        {
            get
            {
                // Always reports false for this effect.
                return false;
            }
        }

        /// <summary>
        /// スケール値を取得/設定します
        /// </summary>
        public double Scale
        {
            get
            {
                // Getters read through GetAnimateValue; Render reads each property at the point
                // where it uploads or uses it.
                return (double)this.GetAnimateValue(ScaleProperty);
            }

            set
            {
                this.SetValue(ScaleProperty, value);
            }
        }

        /// <summary>
        /// エッジ強調値を取得/設定します
        /// </summary>
        public double EdgeForce
        {
            get
            {
                return (double)this.GetAnimateValue(EdgeForceProperty);
            }
            set
            {
                this.SetValue(EdgeForceProperty, value);
            }
        }

        /// <summary>
        /// 境界抽出のレンジ上限を取得/設定します
        /// </summary>
        public double EdgeHigh
        {
            get
            {
                return (double)this.GetAnimateValue(EdgeHighProperty);
            }
            set
            {
                this.SetValue(EdgeHighProperty, value);
            }
        }

        /// <summary>
        /// 境界抽出のレンジ下限を取得/設定します
        /// </summary>
        public double EdgeLow
        {
            get
            {
                return (double)this.GetAnimateValue(EdgeLowProperty);
            }
            set
            {
                this.SetValue(EdgeLowProperty, value);
            }
        }

        /// <summary>
        /// 詳細度を取得/設定します
        /// </summary>
        public double Detail
        {
            get
            {
                // Detail sets the longer side of the work textures in pixels and also enters the
                // scale calculation, and Render divides by it in both places.
                return (double)this.GetAnimateValue(DetailProperty);
            }
            set
            {
                this.SetValue(DetailProperty, value);
            }
        }

        /// <summary>
        /// エッジの深さを取得/設定します
        /// </summary>
        public double Deep
        {
            get
            {
                return (double)this.GetAnimateValue(DeepProperty);
            }
            set
            {
                this.SetValue(DeepProperty, value);
            }
        }

    }
}
