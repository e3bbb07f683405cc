/*
 * Applies a zoom-blur pixel shader to a source texture. The dependency properties hold the blur
 * center, strength and smoothness, and DataBinding binds them to a source. SetupShader loads the
 * shader resource and looks up its scalar variables. Render then writes the current property
 * values into those variables before drawing into a destination texture. SetupShader must run
 * before Render, because Render writes through the variable handles it stores.
 */
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Effect {
    public class ZoomBlurPixelShader : PixelShaderBase {

    #region Dependency Property
        /// <summary>
        /// The defaults 0.5, 0.5, 0.2 and true are what the shader gets when nothing sets or binds
        /// these properties.
        /// </summary>
        public static readonly DependencyProperty CenterHorzProperty =
            DependencyProperty.Register("CenterHorz", typeof(double), typeof(ZoomBlurPixelShader), new PropertyMetadata(0.5));

        public static readonly DependencyProperty CenterVertProperty =
            DependencyProperty.Register("CenterVert", typeof(double), typeof(ZoomBlurPixelShader), new PropertyMetadata(0.5));

        public static readonly DependencyProperty AmountProperty =
            DependencyProperty.Register("Amount", typeof(double), typeof(ZoomBlurPixelShader), new PropertyMetadata(0.2));

        public static readonly DependencyProperty IsSmoothProperty =
            DependencyProperty.Register("IsSmooth", typeof(bool), typeof(ZoomBlurPixelShader), new PropertyMetadata(true));
    #endregion

    #region Attribute
        /// <summary>
        /// Handles to the shader's scalar variables; they stay null until SetupShader assigns them.
        /// </summary>
        private CD3D10EffectScalarVar _centerhorz;
        private CD3D10EffectScalarVar _centervert;
        private CD3D10EffectScalarVar _amount;
        private CD3D10EffectScalarVar _res_x;
        private CD3D10EffectScalarVar _res_y;
    #endregion

    #region DataBinding
        /// <summary>
        /// Binds each of the four properties to source, then lets the base class bind its own.
        /// </summary>
        protected override void DataBinding(object source) {
            BasicChildControlBase.DoBind(this, CenterHorzProperty, source);
            BasicChildControlBase.DoBind(this, CenterVertProperty, source);
            BasicChildControlBase.DoBind(this, AmountProperty, source);
            BasicChildControlBase.DoBind(this, IsSmoothProperty, source);
            base.DataBinding(source);
        }
    #endregion

    #region Initialize Shader
        protected override void SetupShader() {
            EffectBase.AttachResource("WPFLibCS.PixelShader.ZoomBlur.ps", EffectBody);
            _centerhorz = EffectBody.GetScalarValueVar("g_centerhorz");
            _centervert = EffectBody.GetScalarValueVar("g_centervert");
            _amount = EffectBody.GetScalarValueVar("g_bluramount");
            _res_x = EffectBody.GetScalarValueVar("res_x");
            _res_y = EffectBody.GetScalarValueVar("res_y");
            base.SetupShader();
        }
    #endregion

    #region Render
        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest) {
            DesignTexture texDest = null;

            Size vecsize = src.GetSize();
            try {
                SrcTexture.Set(src);
                _centerhorz.Set(CenterHorz);
                _centervert.Set(CenterVert);
                _amount.Set(Amount);
                // Reciprocal of the source size; for example, an 800-pixel-wide source gives
                // 0.00125. A zero width or height yields infinity here.
                _res_x.Set(1.0 / vecsize.Width);
                _res_y.Set(1.0 / vecsize.Height);

                // The source texture and all variables are set before the destination is created
                // and drawn, so the render sees this call's values.
                texDest = CreateDestTexture(dest, szDest);
                // IsSmooth chooses index 2 on Technique; otherwise index 0 is used.
                if (IsSmooth) {
                    CD3D10Wrapper.DoHLSLRender(Technique, 2, texDest, rcSrc, poly, RenderAlpha);
                } else {
                    CD3D10Wrapper.DoHLSLRender(Technique, 0, texDest, rcSrc, poly, RenderAlpha);
                }
                var ret = texDest;
                // Clearing the local hands ownership to the caller so finally does not dispose the
                // returned texture; if anything throws, the created texture is disposed.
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
        public double CenterHorz {
            // Reads through GetAnimateValue so animated values reach Render, whereas IsSmooth uses
            // plain GetValue.
            get { return (double)GetAnimateValue(CenterHorzProperty); }
            set { SetValue(CenterHorzProperty, value); }
        }

        public double CenterVert {
            get { return (double)GetAnimateValue(CenterVertProperty); }
            set { SetValue(CenterVertProperty, value); }
        }

        public double Amount {
            get { return (double)GetAnimateValue(AmountProperty); }
            set { SetValue(AmountProperty, value); }
        }

        public bool IsSmooth {
            get { return (bool)GetValue(IsSmoothProperty); }
            set { SetValue(IsSmoothProperty, value); }
        }

        #endregion
    }
}
