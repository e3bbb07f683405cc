/*
 * Copies or blends a source texture into a destination as one effect step, chosen by the BltMode
 * dependency property, which defaults to TextureCopy. No HLSL resource is loaded here. Render
 * takes a TextureBltPixelShader from its Create factory and gets the target from the base
 * CreateDestTexture, which reuses dest or makes one of szDest size when dest is null. It then
 * hands the work to TextureCopy or TextureBlt and gives the finished texture to the caller, who
 * owns it from then on.
 */
using System.Windows;
using Microsoft.Practices.Prism.ViewModel;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// テクスチャを簡単にブレンドします。
    /// </summary>
    public class BltPixelShader : PixelShaderBase
    {
        // BltMode

        /// <summary>
        /// <see cref="BltMode"/> プロパティの依存関係プロパティを取得します。
        /// </summary>
        public static readonly DependencyProperty BltModeProperty = DependencyProperty.Register("BltMode", typeof(ShaderBltMode), typeof(BltPixelShader), new PropertyMetadata(ShaderBltMode.TextureCopy));

        /// <summary>
        /// テクスチャを出力する際の方法(コピーまたはブレンド)を取得/設定します。
        /// </summary>
        /// <remarks>
        /// このプロパティは <see cref="AnimateValueBase.AnimateValue"/> プロパティへの添付プロパティまたはサブプロパティ/サブフィールド要素として設定できます。
        /// </remarks>
        public ShaderBltMode BltMode
        {
            get
            {
                // Reads through GetAnimateValue instead of GetValue, while the setter below stores
                // the plain value with SetValue.
                return (ShaderBltMode)GetAnimateValue(BltModeProperty);
            }
            set
            {
                SetValue(BltModeProperty, value);
            }
        }

        /// <summary>
        /// BltPixelShader の新しいインスタンスを生成します。
        /// </summary>
        public BltPixelShader()
        {
        }

        /// <summary>
        /// 配置する内部シェーダーファイルが無いため空メソッドとなっています。
        /// </summary>
        protected override void SetupShader()
        {
        }

        /// <summary>
        /// <see cref="BltMode"/> に対するデータバインディング処理を追加します。
        /// </summary>
        protected override void DataBinding(object source)
        {
            // Binds BltMode to the source first, then lets the base class do its own binding.
            BasicChildControlBase.DoBind(this, BltModeProperty, source);
            base.DataBinding(source);
        }

        /// <summary>
        /// テクスチャブレンドを行います。
        /// </summary>
        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
        {
            DesignTexture destT = null;
            try
            {
                TextureBltPixelShader texshader = TextureBltPixelShader.Create();
                destT = CreateDestTexture(dest, szDest);
                // Only TextureCopy selects the copy path; every other ShaderBltMode value falls
                // through to TextureBlt.
                if (BltMode == ShaderBltMode.TextureCopy)
                {
                    texshader.TextureCopy(src, destT, rcSrc, poly);
                }
                else
                {
                    texshader.TextureBlt(src, destT, rcSrc, poly);
                }

                DesignTexture result = destT;
                // Clearing the local passes ownership to the caller; if any step above throws, the
                // finally block disposes the texture held in destT instead.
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
