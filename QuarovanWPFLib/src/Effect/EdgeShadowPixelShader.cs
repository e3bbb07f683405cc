/*
 * Renders a source texture through the EdgeShadow pixel-shader resource in a single render at
 * index 1. Before that render, it writes a center point, radius, theta, shadow color and an aspect
 * pair into effect variables. The aspect pair is 1 and 1 when AspectBySource is true; otherwise it
 * is the ratio of the shorter source side to the longer one, placed on the shorter axis.
 * SetupShader has to run before Render, because Render writes the handles SetupShader fetches.
 * DataBinding ties all five dependency properties to the bound source, and all five getters read
 * through GetAnimateValue.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLibCore;
using System.Windows;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// エッジシャドウエフェクト
    /// <div lang="ja">
    /// エッジシャドウエフェクト
    /// </div>
    /// </summary>
    public class EdgeShadowPixelShader : PixelShaderBase
    {
        /// <summary>
        /// These effect variable handles are protected, so types derived from this class can reach
        /// them, and each stays null until SetupShader fetches it.
        /// </summary>
        protected CD3D10EffectScalarVar psAspectX;
        protected CD3D10EffectScalarVar psAspectY;
        protected CD3D10EffectScalarVar psCenterX;
        protected CD3D10EffectScalarVar psCenterY;
        protected CD3D10EffectScalarVar psRardius;
        protected CD3D10EffectScalarVar psTheta;
        protected CD3D10EffectVectorVar psShadowColor;


        /// <summary>
        /// CenterPosition 依存性プロパティ
        /// <div lang="ja">
        /// CenterPosition 依存性プロパティ
        /// </div>
        /// </summary>
        /// <seealso cref="CenterPosition"/>
        public static readonly DependencyProperty CenterPositionProperty = DependencyProperty.Register(
            "CenterPosition", typeof(Point), typeof(EdgeShadowPixelShader), new PropertyMetadata(
                new Point(0.5, 0.5)));

        /// <summary>
        /// Radius 依存性プロパティ
        /// <div lang="ja">
        /// Radius 依存性プロパティ
        /// </div>
        /// </summary>
        /// <seealso cref="Radius"/>
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register(
            "Radius", typeof(double), typeof(EdgeShadowPixelShader), new PropertyMetadata(
                0.65));

        /// <summary>
        /// Theta 依存性プロパティ
        /// <div lang="ja">
        /// Theta 依存性プロパティ
        /// </div>
        /// </summary>
        /// <seealso cref="Theta"/>
        public static readonly DependencyProperty ThetaProperty = DependencyProperty.Register(
            "Theta", typeof(double), typeof(EdgeShadowPixelShader), new PropertyMetadata(
                1.0));
        
        /// <summary>
        /// ShadowColor 依存性プロパティ
        /// <div lang="ja">
        /// ShadowColor 依存性プロパティ
        /// </div>
        /// </summary>
        /// <seealso cref="ShadowColor"/>
        public static readonly DependencyProperty ShadowColorProperty = DependencyProperty.Register(
            "ShadowColor", typeof(DesignColor), typeof(EdgeShadowPixelShader), new PropertyMetadata(
                new DesignColor() { Red=0.0, Green=0.0, Blue=0.0, Alpha=1.0 }));

        /// <summary>
        /// AspectBySource 依存性プロパティ
        /// <div lang="ja">
        /// AspectBySource 依存性プロパティ
        /// </div>
        /// </summary>
        /// <seealso cref="AspectBySource"/>
        public static readonly DependencyProperty AspectBySourceProperty = DependencyProperty.Register(
            "AspectBySource", typeof(bool), typeof(EdgeShadowPixelShader), new PropertyMetadata(
                false));

        /// <summary>
        /// コンストラクタ
        /// <div lang="ja">コンストラクタ</div>
        /// </summary>
        public EdgeShadowPixelShader()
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
            // The variables are fetched by name from the attached resource before the base setup
            // runs.
            AttachResource("WPFLibCS.PixelShader.EdgeShadow.ps", EffectBody);
            psAspectX = EffectBody.GetScalarValueVar("g_aspect_x");
            psAspectY = EffectBody.GetScalarValueVar("g_aspect_y");
            psCenterX = EffectBody.GetScalarValueVar("g_center_x");
            psCenterY = EffectBody.GetScalarValueVar("g_center_y");
            psRardius = EffectBody.GetScalarValueVar("g_radius");
            psTheta = EffectBody.GetScalarValueVar("g_theta");
            psShadowColor = EffectBody.GetVectorValueVar("g_shadowcolor");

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
            BasicChildControlBase.DoBind(this, CenterPositionProperty, source);
            BasicChildControlBase.DoBind(this, RadiusProperty, source);
            BasicChildControlBase.DoBind(this, ThetaProperty, source);
            BasicChildControlBase.DoBind(this, ShadowColorProperty, source);
            BasicChildControlBase.DoBind(this, AspectBySourceProperty, source);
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
            DesignTexture up = null;
            try
            {
                SrcTexture.Set(src);
                // The source size is used only for the aspect pair below.
                Size SrcSize = src.GetSize();

                // When AspectBySource is true, 1 and 1 are written, so the aspect pair applies no
                // correction.
                if (AspectBySource)
                {
                    psAspectX.Set(1.0);
                    psAspectY.Set(1.0);
                }
                else
                {
                    // Example: 1920x1080 gives 1 and 0.5625, and 600x800 gives 0.75 and 1. A
                    // square source reaches the else branch and gives 1 and 1.
                    if (SrcSize.Width > SrcSize.Height)
                    {
                        psAspectX.Set(1.0);
                        psAspectY.Set(SrcSize.Height / SrcSize.Width);
                    }
                    else
                    {
                        psAspectX.Set(SrcSize.Width / SrcSize.Height);
                        psAspectY.Set(1.0);
                    }
                }

                // CenterPosition defaults to (0.5, 0.5), and its coordinates are passed as they
                // stand, with no scaling by source size.
                psCenterX.Set(CenterPosition.X);
                psCenterY.Set(CenterPosition.Y);
                psRardius.Set(Radius);
                psTheta.Set(Theta);
                // All four channels are passed, so ShadowColor.Alpha reaches the shader here.
                psShadowColor.Set(new double[] { ShadowColor.Red, ShadowColor.Green, ShadowColor.Blue, ShadowColor.Alpha });

                // The output is created after every variable has been written, and if the render
                // throws, the finally block disposes it.
                up = CreateDestTexture(dest, szDest);
                CD3D10Wrapper.DoHLSLRender(Technique, 1, up, rcSrc, poly, RenderAlpha);
                // up is nulled so the finally block leaves the returned texture to the caller.
                DesignTexture ret = up;
                up = null;
                return ret;
            }
            finally
            {
                if (up != null) { up.Dispose(); }
            }
        }


        /// <summary>
        /// シャドウの中心
        /// <div lang="ja">
        /// シャドウの中心
        /// </div>
        /// </summary>
        public Point CenterPosition
        {
            get { return (Point)GetAnimateValue(CenterPositionProperty); }
            set { SetValue(CenterPositionProperty, value); }
        }

        /// <summary>
        /// シャドウの大きさの根本的な指定
        /// <div lang="ja">
        /// シャドウの大きさの根本的な指定
        /// </div>
        /// </summary>
        public double Radius
        {
            get { return (double)GetAnimateValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        /// <summary>
        /// シャドウの加工
        /// <div lang="ja">
        /// シャドウの加工
        /// </div>
        /// </summary>
        public double Theta
        {
            get { return (double)GetAnimateValue(ThetaProperty); }
            set { SetValue(ThetaProperty, value); }
        }

        /// <summary>
        /// シャドウの色設定
        /// <div lang="ja">
        /// シャドウの色設定
        /// </div>
        /// </summary>
        public DesignColor ShadowColor
        {
            get { return (DesignColor)GetAnimateValue(ShadowColorProperty); }
            set { SetValue(ShadowColorProperty, value); }
        }

        /// <summary>
        /// アスペクト補正を行わないかどうか
        /// <div lang="ja">
        /// アスペクト補正を行わないかどうか
        /// </div>
        /// </summary>
        public bool AspectBySource
        {
            // The default of false selects the aspect correction in Render.
            get { return (bool)GetAnimateValue(AspectBySourceProperty); }
            set { SetValue(AspectBySourceProperty, value); }
        }
    }
}
