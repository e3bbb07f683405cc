/*
 * Sets up a pixel effect that makes one colour, TransColor, transparent, with EffectRate as the
 * strength. SetupShader loads the shader and finds one scalar variable and one four-part vector
 * variable. DataBinding ties both properties to a source. Render copies the current values into
 * the effect and draws src into a new target texture that it returns to the caller.
 */
using System.Windows;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// 特定の色 (TransColor) を透過させます。EffectRate は効果の割合です。
    /// </summary>
    public class TransColorPixelShader : PixelShaderBase
    {
        public static readonly DependencyProperty EffectRateProperty = DependencyProperty.Register("EffectRate", typeof(double), typeof(TransColorPixelShader), new PropertyMetadata(1.0));
        /// <summary>
        /// The default colour is opaque white, with all four channels at 1.0, and EffectRate also
        /// defaults to 1.0.
        /// </summary>
        public static readonly DependencyProperty TransColorProperty = DependencyProperty.Register("TransColor", typeof(DesignColor), typeof(TransColorPixelShader), new PropertyMetadata(new DesignColor() { Red = 1.0, Green = 1.0, Blue = 1.0, Alpha = 1.0 }));

        private CD3D10EffectScalarVar _effectrate;
        /// <summary>
        /// Filled in by SetupShader and given four doubles by Render, so SetupShader must run
        /// before the first Render.
        /// </summary>
        private CD3D10EffectVectorVar _transcolor;

        public TransColorPixelShader()
        {
        }

        protected override void SetupShader()
        {
            AttachResource("WPFLibCS.PixelShader.TransColor.ps", EffectBody);
            _effectrate = EffectBody.GetScalarValueVar("g_effectrate");
            _transcolor = EffectBody.GetVectorValueVar("g_transcolor");
            base.SetupShader();
        }

        protected override void DataBinding(object source)
        {
            BasicChildControlBase.DoBind(this, EffectRateProperty, source);
            BasicChildControlBase.DoBind(this, TransColorProperty, source);
            base.DataBinding(source);
        }

        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
        {
            // If drawing throws, the finally block disposes destT. On success destT is cleared
            // first, so the returned texture belongs to the caller.
            DesignTexture destT = null;
            try
            {
                SrcTexture.Set(src);
                _effectrate.Set(EffectRate);
                // The colour is read once and sent in red, green, blue, alpha order, so the
                // default colour becomes { 1, 1, 1, 1 }.
                DesignColor color = TransColor;
                _transcolor.Set(new double[] { color.Red, color.Green, color.Blue, color.Alpha });

                destT = CreateDestTexture(dest, szDest);
                CD3D10Wrapper.DoHLSLRender(Technique, 0, destT, rcSrc, poly, RenderAlpha);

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

        public double EffectRate
        {
            // Like TransColor, it is read through GetAnimateValue at each Render.
            get { return (double)GetAnimateValue(EffectRateProperty); }
            set { SetValue(EffectRateProperty, value); }
        }

        public DesignColor TransColor
        {
            get { return (DesignColor)GetAnimateValue(TransColorProperty); }
            set { SetValue(TransColorProperty, value); }
        }
    }
}
