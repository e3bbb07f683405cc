/*
 * Renders the source texture through the Monochrome.ps pixel shader resource, with the FilterColor
 * dependency property passed to the shader as g_filterColor. SetupShader loads the resource and
 * looks up the color variable, and its base call then resolves the technique and texture variable,
 * so it must run before any Render. Each Render sets the source texture and color, then draws into
 * a reused or newly created destination. It returns that texture to the caller, while the base
 * DoRender clears the texture variable afterward.
 */
using System.Windows;
using Microsoft.Practices.Prism.ViewModel;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// ピクセルシェーダーを利用して画像をモノクロ化し、出力にフィルター色を乗算合成します。
    /// </summary>
    public class MonochromePixelShader : PixelShaderBase
    {
        // FilterColor

        /// <summary>
        /// <see cref="FilterColor"/> プロパティの依存関係プロパティを取得します。
        /// </summary>
        public static readonly DependencyProperty FilterColorProperty = DependencyProperty.Register("FilterColor", typeof(DesignColor), typeof(MonochromePixelShader), new PropertyMetadata(new DesignColor() { Red = 1.0, Green = 1.0, Blue = 1.0, Alpha = 1.0 }));

        /// <summary>
        /// 出力に適用されるフィルター色を取得/設定します。
        /// </summary>
        /// <remarks>
        /// このプロパティは <see cref="AnimateValueBase.AnimateValue"/> プロパティへの添付プロパティまたはサブプロパティ/サブフィールド要素として設定できます。
        /// </remarks>
        public DesignColor FilterColor
        {
            get
            {
                // Reads go through GetAnimateValue, and the default from registration is opaque
                // white with all channels at 1.0.
                return (DesignColor)GetAnimateValue(FilterColorProperty);
            }
            set
            {
                SetValue(FilterColorProperty, value);
            }
        }

        // ピクセルシェーダー上のフィルター色の変数
        private CD3D10EffectVectorVar _filtercolor;

        /// <summary>
        /// MonochromePixelShader の新しいインスタンスを生成します。
        /// </summary>
        public MonochromePixelShader()
        {
        }

        // シェーダーの内部 .ps リソースを追加します
        protected override void SetupShader()
        {
            // This must precede the lookups, because GetVectorValueVar and the base SetupShader
            // both read the effect loaded here.
            AttachResource("WPFLibCS.PixelShader.Monochrome.ps", EffectBody);
            _filtercolor = EffectBody.GetVectorValueVar("g_filterColor");
            base.SetupShader();
        }

        // ViewModel とのデータバインディング用の処理を追加します
        protected override void DataBinding(object source)
        {
            // Binds FilterColor to the source before the base class does its own binding.
            BasicChildControlBase.DoBind(this, FilterColorProperty, source);
            base.DataBinding(source);
        }

        // シェーダーを描画します
        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
        {
            DesignTexture destT = null;
            try
            {
                // テクスチャのセット
                SrcTexture.Set(src);

                // Channels are sent in R, G, B, A order; for example, a color of Red 0.5 and the
                // rest 1.0 arrives as {0.5, 1.0, 1.0, 1.0}.
                _filtercolor.Set(new double[] 
                {
                    FilterColor.Red, FilterColor.Green, FilterColor.Blue, FilterColor.Alpha
                });

                destT = CreateDestTexture(dest, szDest);
                // Passes 0 as the second argument; FillPixelShader uses the same resource and
                // passes 2 here.
                CD3D10Wrapper.DoHLSLRender(Technique, 0, destT, rcSrc, poly, RenderAlpha);

                DesignTexture result = destT;
                // Clearing the local passes ownership to the caller, so the finally block disposes
                // destT only when an earlier step threw.
                destT = null; // to no dispose
                return result;
            }
            finally
            {
                if (destT != null)
                {
                    destT.Dispose();
                }
            }
        }

    }
}
