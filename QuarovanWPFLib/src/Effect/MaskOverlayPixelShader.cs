/*
 * Renders a source texture through an effect that combines it with a mask pattern texture, or
 * copies the source unchanged when no mask pattern is set. SetupShader attaches the effect
 * resource and looks up g_overlaymask before base setup, and Render depends on that lookup. Render
 * gives the caller ownership of the new destination texture and disposes it only when an exception
 * escapes.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib;
using Quarovan.WPFLib.Control;
namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// マスク付きインポーズしたピクセルシェーダです
    /// </summary>
    public class MaskOverlayPixelShader:PixelShaderBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MaskOverlayPixelShader()
        {
        }
        /// <summary>
        /// シェーダのセットアップ
        /// </summary>
        protected override void SetupShader()
        {
            //効果の定義
            EffectBase.AttachResource(ShaderName,EffectBody);
            //変数の取得
            MaskTexture = EffectBody.GetResourceVar("g_overlaymask");
            base.SetupShader();
        }

        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter,bool cansrcdispose,Size szDest)
        {
            DesignTexture dest_ret = null;
            try
            {
                //原画像をセットアップ
                SrcTexture.Set(src);
                // The destination is created before the branch, so the masked pass and the plain
                // copy both write into the same texture.
                dest_ret = this.CreateDestTexture(dest, szDest);

                if (MaskPatternTexture != null)
                {
                    //マスクをセットアップ
                    MaskTexture.Set(MaskPatternTexture);
                    //処理
                    CD3D10Wrapper.DoHLSLRender(Technique, 1, dest_ret,rcSrc, poly, RenderAlpha);
                }
                else
                {
                    // The plain copy uses a fresh normalized polygon, so the caller's poly is
                    // ignored when there is no mask.
                    CD3DSquarePoly mpoly = new CD3DSquarePoly();
                    mpoly.Normalize();
                    TextureBltPixelShader.Create().TextureCopy(src,dest_ret,rcSrc,mpoly);
                }
                // Clearing dest_ret hands the texture to the caller and keeps the finally block
                // from disposing it.
                DesignTexture ret = dest_ret;
                dest_ret = null;
                return ret;
            }
            finally
            {
                if (dest_ret != null)
                    dest_ret.Dispose();
            }
        }

        /// <summary>
        /// 使用するシェーダ名
        /// </summary>
        protected override string ShaderName
        {
            get
            {
                // Same effect resource name as OverlayPixelShader; this class draws pass 1 of the
                // technique, that one pass 0.
                return "WPFLibCS.PixelShader.Overlay.ps";
            }
        }

    }
}
