/*
 * Renders a source texture together with a shadow texture: intermediate renders build the shadow,
 * and a final render at index 0 combines src with it into the destination. When Scale is zero, the
 * shadow comes from a single render at index 1. Otherwise two renders run, at index 5 and then 6,
 * through a temporary texture, and large intermediate sizes are first copied and shrunk with
 * TextureBltPixelShader and ExpandReducePixelShader. The effect variables fetched in SetupShader
 * are written throughout Render, and values a branch leaves in them carry into the final render.
 * ExpandRect computes the margins the shadow adds for given scales and a time.
 */
using System;
using System.Linq;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLibCore;
using System.Windows;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// ドロップダウンシャドウ処理
    /// <div lang="ja">
    /// ドロップダウンシャドウ処理
    /// </div>
    /// </summary>
    public class DropDownShadowPixelShader : PixelShaderBase
    {
        /// <summary>
        /// These handles are fetched in SetupShader, and Render rewrites them across the
        /// intermediate renders and the final render.
        /// </summary>
        private CD3D10EffectScalarVar _res_x;
        private CD3D10EffectScalarVar _res_y;
        private CD3D10EffectScalarVar _dist_x;
        private CD3D10EffectScalarVar _dist_y;
        private CD3D10EffectScalarVar _scale;
        private CD3D10EffectScalarVar _gamma;
        private CD3D10EffectVectorVar _shadowcolor;
        private CD3D10EffectResourceVar _shadowtexture;

        /// <summary>
        /// These four receive the left, top, and reciprocal width and height of rcSrc in Render.
        /// </summary>
        private CD3D10EffectScalarVar _shadowoffsethorz;
        private CD3D10EffectScalarVar _shadowoffsetvert;
        private CD3D10EffectScalarVar _shadowscalehorz;
        private CD3D10EffectScalarVar _shadowscalevert;

        /// <summary>
        /// ReduceMinimam is the exclusive lower bound that CheckReduce puts on each reduced side.
        /// ReduceSize is both the threshold an intermediate side must exceed and the long-side
        /// length of a fixed-size reduced texture.
        /// </summary>
        private static readonly double ReduceMinimam = 4.0;
        private static readonly double ReduceSize = 128.0;

        /// <summary>
        /// DistX 依存性プロパティ
        /// <div lang="ja">
        /// DistX 依存性プロパティ
        /// </div>
        /// </summary>
        /// <seealso cref="DistX"/>
        public static readonly DependencyProperty DistXProperty = DependencyProperty.Register(
            "DistX", typeof(double), typeof(DropDownShadowPixelShader), new PropertyMetadata(
                0.0));

        /// <summary>
        /// DistY 依存性プロパティ
        /// <div lang="ja">
        /// DistY 依存性プロパティ
        /// </div>
        /// </summary>
        /// <seealso cref="DistY"/>
        public static readonly DependencyProperty DistYProperty = DependencyProperty.Register(
            "DistY", typeof(double), typeof(DropDownShadowPixelShader), new PropertyMetadata(
                0.0));

        /// <summary>
        /// Scale 依存性プロパティ
        /// <div lang="ja">
        /// Scale 依存性プロパティ
        /// </div>
        /// </summary>
        /// <seealso cref="Scale"/>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
            "Scale", typeof(double), typeof(DropDownShadowPixelShader), new PropertyMetadata(
                0.0));

        /// <summary>
        /// Gamma 依存性プロパティ
        /// <div lang="ja">
        /// Gamma 依存性プロパティ
        /// </div>
        /// </summary>
        /// <seealso cref="Gamma"/>
        public static readonly DependencyProperty GammaProperty = DependencyProperty.Register(
            "Gamma", typeof(double), typeof(DropDownShadowPixelShader), new PropertyMetadata(
                0.5));

        /// <summary>
        /// ShadowColor 依存性プロパティ
        /// <div lang="ja">
        /// ShadowColor 依存性プロパティ
        /// </div>
        /// </summary>
        /// <seealso cref="ShadowColor"/>
        public static readonly DependencyProperty ShadowColorProperty = DependencyProperty.Register(
            "ShadowColor", typeof(DesignColor), typeof(DropDownShadowPixelShader), new PropertyMetadata(
                new DesignColor() { Red = 0.0, Green = 0.0, Blue = 0.0, Alpha = 1.0 }));

        /// <summary>
        /// コンストラクタ
        /// <div lang="ja">コンストラクタ</div>
        /// </summary>
        public DropDownShadowPixelShader()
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
            AttachResource("WPFLibCS.PixelShader.DropDownShadow.ps", EffectBody);
            _res_x = EffectBody.GetScalarValueVar("res_x");
            _res_y = EffectBody.GetScalarValueVar("res_y");
            _dist_x = EffectBody.GetScalarValueVar("g_dist_x");
            _dist_y = EffectBody.GetScalarValueVar("g_dist_y");
            _scale = EffectBody.GetScalarValueVar("g_scalefactor");
            _gamma = EffectBody.GetScalarValueVar("g_gammafactor");
            _shadowcolor = EffectBody.GetVectorValueVar("g_shadowcolor");
            _shadowtexture = EffectBody.GetResourceVar("g_shadowtexture");

            _shadowoffsethorz = EffectBody.GetScalarValueVar("g_shadow_offset_horz");
            _shadowoffsetvert = EffectBody.GetScalarValueVar("g_shadow_offset_vert");
            _shadowscalehorz = EffectBody.GetScalarValueVar("g_shadow_scale_horz");
            _shadowscalevert = EffectBody.GetScalarValueVar("g_shadow_scale_vert");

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
            // All five properties of this class are bound before the base binding.
            BasicChildControlBase.DoBind(this, DistXProperty, source);
            BasicChildControlBase.DoBind(this, DistYProperty, source);
            BasicChildControlBase.DoBind(this, ScaleProperty, source);
            BasicChildControlBase.DoBind(this, GammaProperty, source);
            BasicChildControlBase.DoBind(this, ShadowColorProperty, source);
            base.DataBinding(source);
        }

        /// <summary>
        /// Predicts the size of the reduced texture Render would create for blur value scale and
        /// ratio size, and returns true only if both of its sides would exceed ReduceMinimam.
        /// </summary>
        private bool CheckReduce(double scale, double size, Size sz)
        {
            if (scale > size)
            {
                if (sz.Width > sz.Height)
                {
                    // Example: an sz of 1920x1080 gives 128*1080/1920 = 72, which is above 4, so
                    // reducing is allowed. A 4000x100 strip gives 3.2 and is refused.
                    return ReduceMinimam < ReduceSize * sz.Height / sz.Width;
                }
                else
                {
                    return ReduceMinimam < ReduceSize * sz.Width / sz.Height;
                }
            }
            else
            {
                // Example: scale 10 with 1920x1080 gives 384 and 216, both above 4. Scale 30 with
                // 4000x50 gives 266.7 and 3.33, so it is refused.
                return ReduceMinimam < sz.Width / (scale / 2.0) && ReduceMinimam < sz.Height / (scale / 2.0);
            }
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
            DesignTexture up = null;
            DesignTexture reduce = null;
            try
            {
                // A null source throws PhotoMovieException with REFERENCE_ERROR before any effect
                // variable is written.
                if (src == null) { throw new PhotoMovieException(BasicErrorCode.REFERENCE_ERROR, "src", this.GetType()); }
                Size srcsz = src.GetSize();
                // rect, a fresh normalized polygon, is used for every intermediate render, and the
                // caller's poly is used only in the final render.
                CD3DSquarePoly rect = new CD3DSquarePoly();
                rect.Normalize();

                // These are the reciprocals of the source size, for example 1/800 and 1/600 for an
                // 800x600 source. Both branches below overwrite them with the size of their own
                // textures.
                _res_x.Set(1.0 / srcsz.Width);
                _res_y.Set(1.0 / srcsz.Height);
                _dist_x.Set(DistX * ScaleHorz);
                _dist_y.Set(DistY * ScaleVert);

                // Example: an rcSrc with left 0.25, top 0, width 0.5 and height 1 gives offsets
                // 0.25 and 0 and scales 2 and 1.
                _shadowoffsethorz.Set(rcSrc.Left);
                _shadowoffsetvert.Set(rcSrc.Top);
                _shadowscalehorz.Set(1.0 / rcSrc.Width);
                _shadowscalevert.Set(1.0 / rcSrc.Height);

                _gamma.Set(Gamma);
                // The alpha written here is always 1.0, and ShadowColor.Alpha is not passed,
                // unlike in EdgeShadowPixelShader.
                _shadowcolor.Set(new double[] { ShadowColor.Red, ShadowColor.Green, ShadowColor.Blue, 1.0 });

                SrcTexture.Set(src);
                // reduce holds the shadow texture on every branch, and the outer finally disposes
                // it after the final render has read it.
                reduce = new DesignTexture();
                if (Scale != 0.0)
                {
                    // down is the target of the index-5 render and the source of the index-6
                    // render, and the inner finally disposes it even if a render throws.
                    DesignTexture down = new DesignTexture();
                    // The unit rectangle is used whenever a render reads an intermediate texture,
                    // while rcSrc is used whenever the read is from src.
                    Rect reduceRc = new Rect(0, 0, 1, 1);
                    try
                    {
                        // Example: Scale 20, ScaleVert 1 and a source 400 pixels high give s =
                        // 20*1*400/8 = 1000.
                        double s = Scale * ScaleVert * srcsz.Height / 8.0;

                        // This is the larger intermediate side divided by ReduceSize, so 1920x1080
                        // gives 15. Above this value of s, the reduced texture is fixed at
                        // ReduceSize on its long side.
                        double fTekitou = Math.Max(szInter.Height, szInter.Width) / ReduceSize;

                        // Reduction needs s above 2, at least one intermediate side above 128, and
                        // a passing CheckReduce with the same s and ratio. Otherwise the full-size
                        // branch below runs.
                        if (s > 2.0 && (szInter.Height > ReduceSize || szInter.Width > ReduceSize) && CheckReduce(s, fTekitou, szInter))
                        {
                            TextureBltPixelShader tb = TextureBltPixelShader.Create();
                            DesignTexture full = new DesignTexture();
                            try
                            {
                                ExpandReducePixelShader reducepixelshader = ExpandReducePixelShader.Create();
                                // With s = 1000 and a ratio of 15 on 1920x1080, the reduced
                                // texture is 128x72. With s = 10 it is 1920/5 by 1080/5, which is
                                // 384x216, and sizes are truncated to int.
                                if (s > fTekitou)
                                {
                                    if (szInter.Width > szInter.Height)
                                    {
                                        reduce.CreateFloatingTexture(D3DTextureType.Texture2DRenderTarget, (int)ReduceSize, (int)(ReduceSize * szInter.Height / szInter.Width));
                                    }
                                    else
                                    {
                                        reduce.CreateFloatingTexture(D3DTextureType.Texture2DRenderTarget, (int)(ReduceSize * szInter.Width / szInter.Height), (int)ReduceSize);
                                    }
                                }
                                else
                                {
                                    reduce.CreateFloatingTexture(D3DTextureType.Texture2DRenderTarget, (int)(szInter.Width / (s / 2.0)), (int)(szInter.Height / (s / 2.0)));
                                }
                                // src is first copied at full intermediate size through rcSrc and
                                // then shrunk into reduce, so the later renders read reduce
                                // through the unit rectangle.
                                full.CreateFloatingTexture(D3DTextureType.Texture2DRenderTarget, (int)szInter.Width, (int)szInter.Height);
                                tb.TextureCopy(src, full, rcSrc, rect);

                                Size reducesize = reduce.GetSize();
                                reducepixelshader.RenderReduce(full, reduce, rect, false);

                                SrcTexture.Set(reduce);
                                _res_x.Set(1.0 / reducesize.Width);
                                _res_y.Set(1.0 / reducesize.Height);

                                // s is recomputed from the reduced height, so g_scalefactor
                                // follows the reduced texture rather than the source. For example,
                                // a reduce 72 pixels high with Scale 20 and an rcSrc height of 1
                                // gives s = 180.
                                s = reducesize.Height * Scale / 8.0 / rcSrc.Height;
                                _scale.Set(s * ScaleVert);
                                // down matches the size of reduce. Index 5 reads reduce into down,
                                // and index 6 reads down back into reduce, so reduce ends up
                                // holding the result of both renders.
                                down.CreateFloatingTexture(D3DTextureType.Texture2DRenderTarget, (int)reducesize.Width, (int)reducesize.Height);
                                CD3D10Wrapper.DoHLSLRender(Technique, 5, down, reduceRc, rect, false);

                                SrcTexture.Set(down);
                                double v = ScaleVert / rcSrc.Height;
                                _scale.Set(Scale * v * reducesize.Height / 8.0);
                                CD3D10Wrapper.DoHLSLRender(Technique, 6, reduce, reduceRc, rect, false);
                            }
                            finally
                            {
                                full.Dispose();
                            }
                        }
                        // 縮小を行わない場合
                        else
                        {
                            // Without reduction, both targets take the intermediate size.
                            reduce.CreateFloatingTexture(D3DTextureType.Texture2DRenderTarget, (int)szInter.Width, (int)szInter.Height);
                            down.CreateFloatingTexture(D3DTextureType.Texture2DRenderTarget, (int)szInter.Width, (int)szInter.Height);

                            // The index-5 render reads src directly through rcSrc, with the
                            // source-height scale computed as s was above.
                            _scale.Set(Scale * ScaleVert * srcsz.Height / 8.0);
                            CD3D10Wrapper.DoHLSLRender(Technique, 5, down, rcSrc, rect, false);

                            SrcTexture.Set(down);
                            double v = ScaleVert / rcSrc.Height;
                            // Example: Scale 20, ScaleVert 1, an rcSrc height of 1 and an
                            // intermediate 1080 pixels high give 20*1080/8 = 2700.
                            _scale.Set(Scale * v * szInter.Height / 8.0);
                            // g_dist_y and the resolution variables are rescaled to the
                            // intermediate size here, and these values stay set for the final
                            // index-0 render, while g_dist_x keeps its earlier value.
                            _dist_y.Set(DistY * v);
                            _res_x.Set(1.0 / szInter.Width);
                            _res_y.Set(1.0 / szInter.Height);
                            CD3D10Wrapper.DoHLSLRender(Technique, 6, reduce, reduceRc, rect, false);
                        }
                    }
                    finally
                    {
                        down.Dispose();
                    }
                }
                else
                {
                    // When Scale is 0, a single index-1 render fills the shadow texture at
                    // intermediate size, and no temporary texture is made.
                    reduce.CreateFloatingTexture(D3DTextureType.Texture2DRenderTarget, (int)szInter.Width, (int)szInter.Height);
                    CD3D10Wrapper.DoHLSLRender(Technique, 1, reduce, rcSrc, rect, false);
                }
                // The output is created only after the shadow texture is complete.
                up = CreateDestTexture(dest, szDest);

                // src is rebound as the source and reduce as g_shadowtexture. Only this render
                // uses the caller's poly and RenderAlpha.
                SrcTexture.Set(src);
                _shadowtexture.Set(reduce);
                CD3D10Wrapper.DoHLSLRender(Technique, 0, up, rcSrc, poly, RenderAlpha);

                // up is nulled so the finally block does not dispose the texture handed to the
                // caller.
                DesignTexture ret = up;
                up = null;
                return ret;
            }
            finally
            {
                if (reduce != null) { reduce.Dispose(); }
                if (up != null) { up.Dispose(); }
            }
        }

        /// <summary>
        /// ExpandRect
        /// <div lang="ja">
        /// シャドウによる拡張幅の計算
        /// </div>
        /// </summary>
        /// <param name="szSrc"><div lang="ja">ソースサイズ</div></param>
        /// <param name="sh"><div lang="ja">水平方向のスケール</div></param>
        /// <param name="sv"><div lang="ja">垂直方向のスケール</div></param>
        /// <param name="time"><div lang="ja">時間</div></param>
        /// <returns><div lang="ja">拡張幅</div></returns>
        public override Thickness ExpandRect(Size szSrc, double sh, double sv, long time)
        {
            // CurrentTime is assigned before DistX, DistY and Scale are read through
            // GetAnimateValue.
            CurrentTime = time;
            double distx = DistX * sh;
            double disty = DistY * sv;
            // Half of Scale*sv is the base margin, and the horizontal margin is further scaled by
            // height over width. For example, Scale 10, sv 1 and a 400x200 source give 5
            // vertically and 2.5 horizontally.
            double scale = Scale * sv * 0.5;
            double scaleX = scale * szSrc.Height / szSrc.Width;
            double scaleY = scale;
            double outsizel = scaleX;
            double outsizeT = scaleY;
            double outsizeR = scaleX;
            double outsizeB = scaleY;
            // The offset grows the side the shadow moves toward and shrinks the opposite side,
            // which never goes below zero. Continuing the example, DistX 3 with sh 1 gives a right
            // margin of 5.5 and a left margin of max(0, 2.5-3) = 0.
            if (distx > 0.0)
            {
                outsizeR += distx;
                outsizel = Math.Max(0.0, outsizel - distx);
            }
            else
            {
                outsizel -= distx;
                outsizeR = Math.Max(0.0, outsizeR + distx);
            }
            // DistY -2 with sv 1 gives a top of 5+2 = 7 and a bottom of 5-2 = 3, so the example
            // returns Thickness(0, 7, 5.5, 3).
            if (disty > 0.0)
            {
                outsizeB += disty;
                outsizeT = Math.Max(0.0, outsizeT - disty);
            }
            else
            {
                outsizeT -= disty;
                outsizeB = Math.Max(0.0, outsizeB + disty);
            }
            return new Thickness(outsizel, outsizeT, outsizeR, outsizeB);
        }

        /// <summary>
        /// X方向の長さ指定
        /// <div lang="ja">
        /// X 方向の長さ指定
        /// </div>
        /// </summary>
        public double DistX
        {
            get { return (double)GetAnimateValue(DistXProperty); }
            set { SetValue(DistXProperty, value); }
        }

        /// <summary>
        /// Y方向の長さ指定
        /// <div lang="ja">
        /// Y 方向の長さ指定
        /// </div>
        /// </summary>
        public double DistY
        {
            get { return (double)GetAnimateValue(DistYProperty); }
            set { SetValue(DistYProperty, value); }
        }

        /// <summary>
        /// シャドウのぼやける具合
        /// <div lang="ja">
        /// シャドウの値
        /// </div>
        /// </summary>
        public double Scale
        {
            get { return (double)GetAnimateValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        /// <summary>
        /// シャドウのガンマ値
        /// <div lang="ja">
        /// シャドウのガンマ値
        /// </div>
        /// </summary>
        public double Gamma
        {
            get { return (double)GetAnimateValue(GammaProperty); }
            set { SetValue(GammaProperty, value); }
        }

        /// <summary>
        /// シャドウのカラー
        /// <div lang="ja">
        /// シャドウのカラー
        /// </div>
        /// </summary>
        public DesignColor ShadowColor
        {
            get { return (DesignColor)GetAnimateValue(ShadowColorProperty); }
            set { SetValue(ShadowColorProperty, value); }
        }
    }
}
