/*
 * Renders the source texture through the Monochrome.ps shader resource with a filter color,
 * differing from MonochromePixelShader only in passing 2 rather than 0 as the second argument of
 * DoHLSLRender. SetupShader must run before Render: it loads the resource into EffectBody, looks
 * up g_filterColor, and the base call then finds BasicTech and g_texture. Render sets the texture
 * and color variables, then draws into a reused or newly created destination and returns it. The
 * base DoRender clears the texture variable afterward, even when Render throws.
 */
using System.Windows;
using Microsoft.Practices.Prism.ViewModel;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// ピクセルシェーダーを利用して対象を塗りつぶします。
    /// </summary>
    /// <remarks>
    /// このシェーダーは基本的なピクセルシェーダー利用法の例として提供されています。<br/>
    /// 利用方法は <see cref="MonochromePixelShader"/> の場合と同様です。<br/>
    /// </remarks>
    public class FillPixelShader : PixelShaderBase
    {
        // FilterColor

        /// <summary>
        /// <see cref="FilterColor"/> プロパティの依存関係プロパティを取得します。
        /// </summary>
        public static readonly DependencyProperty FilterColorProperty = DependencyProperty.Register("FilterColor", typeof(DesignColor), typeof(FillPixelShader), new PropertyMetadata(new DesignColor() { Red = 1.0, Green = 1.0, Blue = 1.0, Alpha = 1.0 }));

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
                // The registered default is opaque white, with all four channels at 1.0, and reads
                // go through GetAnimateValue.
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
        /// FillPixelShader の新しいインスタンスを生成します。
        /// </summary>
        public FillPixelShader()
        {
        }

        // シェーダーの内部 .ps リソースを追加します
        protected override void SetupShader()
        {
            // AttachResource has to come first, because the lookups that follow read from the
            // effect it loads into EffectBody.
            AttachResource("WPFLibCS.PixelShader.Monochrome.ps", EffectBody);
            _filtercolor = EffectBody.GetVectorValueVar("g_filterColor");
            // The base call fills Technique and SrcTexture from the same EffectBody; without it,
            // Render would find both unset.
            base.SetupShader();
        }

        // ViewModel とのデータバインディング用の処理を追加します
        protected override void DataBinding(object source)
        {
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

                // Channels are sent in R, G, B, A order, so the default color becomes {1.0, 1.0,
                // 1.0, 1.0}; FilterColor is read once for each channel.
                _filtercolor.Set(new double[] {
                    FilterColor.Red, FilterColor.Green, FilterColor.Blue, FilterColor.Alpha
                });

                destT = CreateDestTexture(dest, szDest);
                // RenderAlpha starts as false from the base constructor unless something changes
                // it.
                CD3D10Wrapper.DoHLSLRender(Technique, 2, destT, rcSrc, poly, RenderAlpha);

                DesignTexture result = destT;
                // Clearing the local gives the texture to the caller; on an exception the finally
                // block disposes whatever destT still holds.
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
