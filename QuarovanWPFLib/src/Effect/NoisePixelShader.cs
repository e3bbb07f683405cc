/*
 * Combines the source with a texture derived from EffectBase.NoiseTexture, using two shader
 * passes. Render first draws the shared noise texture through pass 1 into a private copy of the
 * same size. It then binds that copy as a second texture and draws the source through pass 0 into
 * the output, using tiling factors computed from the source size and NoiseSize. The private copy
 * is created and disposed on every call. When NoiseAnimation is on, Seed ignores its stored value
 * and returns a new random number each time it is read.
 */
using System;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// 粒子効果を行うピクセルシェーダです。
    /// </summary>
    public class NoisePixelShader : PixelShaderBase
    {
        /// <summary>
        /// ノイズアニメーションの依存プロパティを提供します
        /// </summary>
        public static readonly DependencyProperty NoiseAnimationProperty = DependencyProperty.Register("NoiseAnimation", typeof(bool), typeof(NoisePixelShader), new PropertyMetadata(false));
        /// <summary>
        /// 依存プロパティを提供します
        /// </summary>
        public static readonly DependencyProperty SeedProperty = DependencyProperty.Register("Seed", typeof(double), typeof(NoisePixelShader), new PropertyMetadata(0.0));
        /// <summary>
        /// 依存プロパティを提供します
        /// </summary>
        public static readonly DependencyProperty LevelProperty = DependencyProperty.Register("Level", typeof(double), typeof(NoisePixelShader), new PropertyMetadata(0.2));
        /// <summary>
        /// 依存プロパティを提供します
        /// </summary>
        public static readonly DependencyProperty ForceProperty = DependencyProperty.Register("Force", typeof(double), typeof(NoisePixelShader), new PropertyMetadata(1.0));
        /// <summary>
        /// 依存プロパティを提供します
        /// </summary>
        public static readonly DependencyProperty NoiseSizeProperty = DependencyProperty.Register("NoiseSize", typeof(double), typeof(NoisePixelShader), new PropertyMetadata(0.0005));
        /// <summary>
        /// Shader variable handles, assigned only in SetupShader and written on every Render.
        /// </summary>
        private CD3D10EffectResourceVar _noisetexture;
        private CD3D10EffectScalarVar _aspect_x;
        private CD3D10EffectScalarVar _aspect_y;
        private CD3D10EffectScalarVar _seed;
        private CD3D10EffectScalarVar _level;
        private CD3D10EffectScalarVar _force;
        private CD3D10EffectScalarVar _res_x;
        private CD3D10EffectScalarVar _res_y;
        /// <summary>
        /// Static, so every instance draws from the same sequence; it is used only by the Seed
        /// getter.
        /// </summary>
        private static Random _rand = new Random();

        /// <summary>
        /// NoisePixelShaderクラスの新しいインスタンスを初期化します。
        /// </summary>
        public NoisePixelShader()
        {
        }

        /// <summary>
        /// シェーダの初期化を行います。
        /// </summary>
        protected override void SetupShader()
        {
            EffectBase.AttachResource(this.ShaderName, this.EffectBody);

            this._noisetexture = this.EffectBody.GetResourceVar("g_noisetexture");
            this._aspect_x = this.EffectBody.GetScalarValueVar("g_aspect_x");
            this._aspect_y = this.EffectBody.GetScalarValueVar("g_aspect_y");
            this._seed = this.EffectBody.GetScalarValueVar("g_seed");
            this._level = this.EffectBody.GetScalarValueVar("g_level");
            this._force = this.EffectBody.GetScalarValueVar("g_force");
            this._res_x = this.EffectBody.GetScalarValueVar("res_x");
            this._res_y = this.EffectBody.GetScalarValueVar("res_y");

            base.SetupShader();
        }

        /// <summary>
        /// シェーダオブジェクトとプロパティのデータバインディングを行います。
        /// </summary>
        /// <param name="source">バインディングの元となるオブジェクト</param>
        protected override void DataBinding(object source)
        {
            // Binds all five properties, including NoiseAnimation, which is not uploaded to the
            // shader but changes what Seed returns.
            this.DoBind(SeedProperty, source);
            this.DoBind(LevelProperty, source);
            this.DoBind(ForceProperty, source);
            this.DoBind(NoiseAnimationProperty, source);
            this.DoBind(NoiseSizeProperty, source);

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
            // editTex tracks the output until it is moved into retval; the outer finally disposes
            // it only if an exception came first.
            DesignTexture retval = null;
            DesignTexture editTex = null;

            try
            {
                // Private render target for pass 1, disposed by the inner finally on both success
                // and failure.
                DesignTexture noiseTexture = new DesignTexture();
                try
                {
                    Size szNoise = EffectBase.NoiseTexture.GetSize();
                    Size szSrc = src.GetSize();
                    CD3DSquarePoly texpoly = new CD3DSquarePoly();

                    texpoly.Normalize();

                    /*
                     * Constant setting.
                     */

                    this._seed.Set(this.Seed);
                    // The constants are uploaded before either pass is drawn. Seed is read only
                    // once per Render, so with NoiseAnimation on, each call gets one new random
                    // value.
                    this._level.Set(this.Level);
                    this._force.Set(this.Force);

                    // Created with CreateTexture at the shared noise texture's size, truncated to
                    // int.
                    noiseTexture.CreateTexture(D3DTextureType.SimpleTexture, (int)szNoise.Width, (int)szNoise.Height);

                    SrcTexture.Set(EffectBase.NoiseTexture);
                    // Pass 1 reads the shared noise texture and draws it into the private copy
                    // over the whole unit rectangle.
                    CD3D10Wrapper.DoHLSLRender(this.Technique, 1, noiseTexture, new Rect(0, 0, 1, 1), texpoly, this.RenderAlpha);

                    double aspect;

                    // aspect is NoiseSize scaled by the source's longer side.
                    if (szSrc.Width > szSrc.Height)
                    {
                        aspect = szSrc.Width * this.NoiseSize;
                    }
                    else
                    {
                        aspect = szSrc.Height * this.NoiseSize;
                    }

                    // Example: a 1920x1080 source with NoiseSize 0.0005 gives aspect 0.96. With a
                    // 256-wide noise texture, aspect_x = 1920 / 245.76 = 7.8125 and aspect_y =
                    // 1080 / 245.76, about 4.39. Both factors divide by the noise texture's width.
                    this._aspect_x.Set(szSrc.Width / (szNoise.Width * aspect));
                    this._aspect_y.Set(szSrc.Height / (szNoise.Width * aspect));
                    // res_x and res_y are half the noise texture's width and height.
                    this._res_x.Set(szNoise.Width / 2.0);
                    this._res_y.Set(szNoise.Height / 2.0);

                    // Pass 0 reads the source through SrcTexture and the private copy through
                    // g_noisetexture, and draws into the output over rcSrc and poly.
                    SrcTexture.Set(src);
                    this._noisetexture.Set(noiseTexture);

                    editTex = this.CreateDestTexture(dest, szDest);

                    CD3D10Wrapper.DoHLSLRender(this.Technique, 0, editTex, rcSrc, poly, this.RenderAlpha);

                    // Moving the texture into retval and clearing editTex keeps the outer finally
                    // from disposing the returned texture.
                    retval = editTex;
                    editTex = null;
                }
                finally
                {
                    // The shader variable is reset to null before the private copy is disposed, on
                    // every exit from the inner block.
                    this._noisetexture.Set(null);
                    noiseTexture.Dispose();
                }

                // Returned only after the inner finally has released the private noise copy.
                return retval;
            }
            finally
            {
                if (editTex != null)
                {
                    editTex.Dispose();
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
                return "WPFLibCS.PixelShader.Noise.ps";
            }
        }

        /// <summary>
        /// オリジナルサイズが必要かどうか判定します
        /// </summary>
        public override bool IsNeedOriginalSize
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// ランダム値を取得/設定します
        /// </summary>
        public double Seed
        {
            get
            {
                // With NoiseAnimation on, the stored Seed is ignored and each read returns a new
                // value in the range [0, 1).
                if (this.NoiseAnimation)
                {
                    return _rand.NextDouble();
                }
                // The stored Seed is read with GetValue, unlike Level, Force and NoiseSize, which
                // are read through GetAnimateValue.
                return (double)this.GetValue(SeedProperty);
            }

            set
            {
                this.SetValue(SeedProperty, value);
            }
        }

        /// <summary>
        /// ノイズレベルを取得/設定します
        /// </summary>
        public double Level
        {
            get
            {
                return (double)this.GetAnimateValue(LevelProperty);
            }

            set
            {
                this.SetValue(LevelProperty, value);
            }
        }

        /// <summary>
        /// 加算値を取得/設定します
        /// </summary>
        public double Force
        {
            get
            {
                return (double)this.GetAnimateValue(ForceProperty);
            }

            set
            {
                this.SetValue(ForceProperty, value);
            }
        }

        /// <summary>
        /// ノイズアニメーションを取得/設定します
        /// </summary>
        public bool NoiseAnimation
        {
            get
            {
                // Read with GetValue, as the stored Seed is.
                return (bool)this.GetValue(NoiseAnimationProperty);
            }

            set
            {
                this.SetValue(NoiseAnimationProperty, value);
            }
        }

        /// <summary>
        /// ノイズサイズを取得/設定します
        /// </summary>
        public double NoiseSize
        {
            get
            {
                // Read through GetAnimateValue; Render multiplies it by the source's longer side
                // to get aspect.
                return (double)this.GetAnimateValue(NoiseSizeProperty);
            }

            set
            {
                this.SetValue(NoiseSizeProperty, value);
            }
        }

    }
}
