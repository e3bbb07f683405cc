/*
 * Extends the edge-shadow view model for a vignette element, adding Aspect and OverlayMode. Parse
 * first runs the edge-shadow Parse, which throws unless the element is an EdgeShadowEffect, then
 * requires it also to be a VignetteEffect. As a result, _vignette and the inherited edge-shadow
 * field end up pointing to the same element. Inherited properties such as Radius and ShadowColor
 * therefore act on that element too.
 */
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// 中心から外に暗くなるエフェクトのビューモデル (VignetteEffect)
    /// </summary>
    public class VignetteEffectViewModel : EdgeShadowEffectViewModel
    {
        Quarovan.WPFLib.Model.PhotoMovie.VignetteEffect _vignette = null;

        public VignetteEffectViewModel(ContextHandlerViewModel handler) :
            base(handler)
        {
        }

        protected override void Parse(Quarovan.WPFLib.Model.PhotoMovie.PixelShaderEffectElement elm)
        {
            // A null element is already rejected by the edge-shadow Parse with ValueNull, so elm
            // is non-null when the cast below runs.
            base.Parse(elm);
            this._vignette = elm as Quarovan.WPFLib.Model.PhotoMovie.VignetteEffect;
            if (this._vignette == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ArgumentInvalid, "(VignetteEffect):" + elm.GetType().FullName, this.GetType());
            }
        }

        /// <summary>
        /// Overrides the edge-shadow names, so this view model reports the vignette model and
        /// shader instead.
        /// </summary>
        public override string TargetModel
        {
            get { return "VignetteEffect"; }
        }


        public override string TargetControl
        {
            get { return "VignettePixelShader"; }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double Aspect
        {
            get { return this._vignette.Aspect; }
            set 
            { 
                this._vignette.Aspect = value;
                this.RaisePropertyChanged("Aspect");
            }
        }

        /// <summary>
        /// OverlayMode is tagged with its own converter and stored on the element as given, then
        /// OverlayMode is raised.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.PixelShaderOverlayModeConverter))]
        public Quarovan.WPFLib.Common.PixelShaderOverlayMode OverlayMode
        {
            get { return this._vignette.OverlayMode; }
            set 
            { 
                this._vignette.OverlayMode = value;
                this.RaisePropertyChanged("OverlayMode");
            }
        }
    }
}
