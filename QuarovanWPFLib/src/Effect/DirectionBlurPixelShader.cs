/*
 * Runs a directional blur shader. SetupShader loads the embedded shader and caches handles to its
 * direction and texel-size variables. DataBinding binds Amount, Angle and IsSmooth. Render turns
 * Amount and Angle into a per-step offset, sets the size of one texel, and draws with one of two
 * passes into a new destination texture. The handles must exist before Render, so SetupShader has
 * to run first, as EffectBase.Initialize arranges.
 */
using System;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Effect {
    /// <summary>
    /// Blurs along one direction: Amount is the blur length and Angle its direction in degrees.
    /// </summary>
    public class DirectionBlurPixelShader : PixelShaderBase {

    #region Dependency Property
        /// <summary>
        /// Blur length in texture coordinates along the width; the default is 0.05.
        /// </summary>
        public static readonly DependencyProperty AmountProperty =
            DependencyProperty.Register("Amount", typeof(double), typeof(DirectionBlurPixelShader), new PropertyMetadata(0.05));

        /// <summary>
        /// Direction in degrees: 0 blurs along x only, and 90 along y only.
        /// </summary>
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(DirectionBlurPixelShader), new PropertyMetadata(0.0));

        /// <summary>
        /// True selects shader pass 1 and false selects pass 0.
        /// </summary>
        public static readonly DependencyProperty IsSmoothProperty =
            DependencyProperty.Register("IsSmooth", typeof(bool), typeof(DirectionBlurPixelShader), new PropertyMetadata(true));
    #endregion

    #region Attribute
        private CD3D10EffectScalarVar _dir_x;
        private CD3D10EffectScalarVar _dir_y;
        private CD3D10EffectScalarVar _res_x;
        private CD3D10EffectScalarVar _res_y;
    #endregion

    #region DataBinding
        protected override void DataBinding(object source) {
            // Calls the same binding helper that EffectBase.DoBind wraps, passing this effect as
            // the target.
            BasicChildControlBase.DoBind(this, AmountProperty, source);
            BasicChildControlBase.DoBind(this, AngleProperty, source);
            BasicChildControlBase.DoBind(this, IsSmoothProperty, source);
            base.DataBinding(source);
        }
    #endregion

    #region Initialize Shader
        protected override void SetupShader() {
            EffectBase.AttachResource("WPFLibCS.PixelShader.DirectionBlur.ps", EffectBody);
            _dir_x = EffectBody.GetScalarValueVar("g_dir_x");
            _dir_y = EffectBody.GetScalarValueVar("g_dir_y");
            _res_x = EffectBody.GetScalarValueVar("res_x");
            _res_y = EffectBody.GetScalarValueVar("res_y");
            base.SetupShader();
        }
    #endregion

    #region Render
        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest) {
            DesignTexture texDest = null;

            // Read outside the try block, so src must not be null. Its width and height are used
            // as divisors below and must be nonzero.
            Size vecsize = src.GetSize();
            try {
                SrcTexture.Set(src);
                // The blur step in texture coordinates. The vertical part is scaled by the aspect
                // so that a 45 degree angle looks 45 degrees on a non-square source; for example
                // Amount 0.05, Angle 90 and 400x200 give (0, 0.1).
                double rad = Angle * Math.PI / 180.0;
                _dir_x.Set(Amount * Math.Cos(rad));
                _dir_y.Set(Amount * Math.Sin(rad) * vecsize.Width / vecsize.Height);
                // One texel in texture coordinates, e.g. 1/400 and 1/200 for a 400x200 source.
                _res_x.Set(1.0 / vecsize.Width);
                _res_y.Set(1.0 / vecsize.Height);

                texDest = CreateDestTexture(dest, szDest);
                // Smooth mode uses pass 1 and fast mode pass 0.
                CD3D10Wrapper.DoHLSLRender(Technique, IsSmooth ? 1u : 0u, texDest, rcSrc, poly, RenderAlpha);
                // Clearing texDest before returning hands the texture to the caller. The finally
                // block disposes it only if drawing threw.
                var ret = texDest;
                texDest = null;
                return ret;
            } finally {
                if (null != texDest) {
                    texDest.Dispose();
                }
            }
        }
    #endregion

    #region CLRProperty
        public double Amount {
            get { return (double)GetAnimateValue(AmountProperty); }
            set { SetValue(AmountProperty, value); }
        }

        public double Angle {
            get { return (double)GetAnimateValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        public bool IsSmooth {
            // Read with GetValue rather than GetAnimateValue, so animations do not change the pass
            // choice.
            get { return (bool)GetValue(IsSmoothProperty); }
            set { SetValue(IsSmoothProperty, value); }
        }
    #endregion
    }
}
