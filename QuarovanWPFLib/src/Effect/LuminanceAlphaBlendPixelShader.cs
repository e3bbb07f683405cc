/*
 * Sets up a pixel effect that turns each pixel's luminance into transparency, scaled by
 * AlphaValue. SetupShader loads the shader and finds its g_alphavalue variable. DataBinding ties
 * both properties to a source. Render pushes the current values into the effect, then draws src
 * into a new target texture that it hands to the caller.
 */
using System.Windows;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// 輝度をアルファ値にして合成します (IsDark なら暗い所、そうでなければ明るい所が透けます)。
    /// </summary>
    public class LuminanceAlphaBlendPixelShader : PixelShaderBase
    {
        /// <summary>
        /// The defaults are AlphaValue 1.0 and IsDark true, so an effect that is never set or bound
        /// renders with pass 0.
        /// </summary>
        public static readonly DependencyProperty AlphaValueProperty = DependencyProperty.Register("AlphaValue", typeof(double), typeof(LuminanceAlphaBlendPixelShader), new PropertyMetadata(1.0));
        public static readonly DependencyProperty IsDarkProperty = DependencyProperty.Register("IsDark", typeof(bool), typeof(LuminanceAlphaBlendPixelShader), new PropertyMetadata(true));

        /// <summary>
        /// Filled in by SetupShader and used by Render, so SetupShader has to run before the first
        /// Render.
        /// </summary>
        private CD3D10EffectScalarVar _alphavalue;

        public LuminanceAlphaBlendPixelShader()
        {
        }

        protected override void SetupShader()
        {
            AttachResource("WPFLibCS.PixelShader.LuminanceAlphaBlend.ps", EffectBody);
            // Looked up only after AttachResource has loaded the shader into EffectBody.
            _alphavalue = EffectBody.GetScalarValueVar("g_alphavalue");
            base.SetupShader();
        }

        protected override void DataBinding(object source)
        {
            BasicChildControlBase.DoBind(this, AlphaValueProperty, source);
            BasicChildControlBase.DoBind(this, IsDarkProperty, source);
            base.DataBinding(source);
        }

        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
        {
            // If drawing throws, the finally block disposes the new texture. On success destT is
            // cleared first, so ownership of the returned texture passes to the caller.
            DesignTexture destT = null;
            try
            {
                SrcTexture.Set(src);
                _alphavalue.Set(AlphaValue);

                destT = CreateDestTexture(dest, szDest);
                // Pass 0 makes dark pixels transparent, pass 1 bright ones.
                CD3D10Wrapper.DoHLSLRender(Technique, IsDark ? 0u : 1u, destT, rcSrc, poly, RenderAlpha);

                DesignTexture result = destT;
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

        public double AlphaValue
        {
            // Read through GetAnimateValue, while IsDark reads its plain value with GetValue.
            get { return (double)GetAnimateValue(AlphaValueProperty); }
            set { SetValue(AlphaValueProperty, value); }
        }

        public bool IsDark
        {
            get { return (bool)GetValue(IsDarkProperty); }
            set { SetValue(IsDarkProperty, value); }
        }
    }
}
