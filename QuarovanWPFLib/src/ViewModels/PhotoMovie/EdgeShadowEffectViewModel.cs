/*
 * Binds an edge-shadow effect element with a center point, radius, angle, shadow color and an
 * aspect flag. Parse rejects a null element and anything that is not an EdgeShadowEffect, keeps
 * the cast element, then calls the base Parse. VignetteEffectViewModel derives from this class and
 * reuses this Parse, so every element it accepts must pass this EdgeShadowEffect check too. All
 * properties pass through to the kept element and notify after writing.
 */
using System;
using System.Windows;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// 周辺に影を落とすエフェクトのビューモデル (EdgeShadowEffect)
    /// </summary>
    public class EdgeShadowEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// In a subclass such as the vignette view model, this field points to the same element the
        /// subclass casts, so the inherited properties act on it.
        /// </summary>
        Quarovan.WPFLib.Model.PhotoMovie.EdgeShadowEffect _edgeshadow = null;

        public EdgeShadowEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// Both checks precede base.Parse. A null element gives ValueNull with "elm"; a wrong type
        /// gives ArgumentInvalid naming its full type.
        /// </summary>
        protected override void Parse(Quarovan.WPFLib.Model.PhotoMovie.PixelShaderEffectElement elm)
        {
            if (elm == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ValueNull, "elm", this.GetType());
            }
            this._edgeshadow = elm as Quarovan.WPFLib.Model.PhotoMovie.EdgeShadowEffect;
            if (this._edgeshadow == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ArgumentInvalid, "(EdgeShadowEffect):" + elm.GetType().FullName, this.GetType());
            }
            base.Parse(elm);
        }

        public override string TargetModel
        {
            get { return "EdgeShadowEffect"; }
        }

        public override string TargetControl
        {
            get { return "EdgeShadowPixelShader"; }
        }

        /// <summary>
        /// Point is a struct, so the getter returns a copy. Changing X or Y on that copy alters
        /// nothing until a whole Point is assigned back here.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.PointConverter))]
        public Point CenterPosition
        {
            get { return this._edgeshadow.CenterPosition; }
            set 
            {
                this._edgeshadow.CenterPosition = value;
                this.RaisePropertyChanged("CenterPosition");
            }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double Radius
        {
            get { return this._edgeshadow.Radius; }
            set 
            { 
                this._edgeshadow.Radius = value;
                this.RaisePropertyChanged("Radius");
            }
        }

        /// <summary>
        /// Radius and Theta are independent doubles; setting either raises only its own name.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double Theta
        {
            get { return this._edgeshadow.Theta; }
            set 
            { 
                this._edgeshadow.Theta = value;
                this.RaisePropertyChanged("Theta");
            }
        }


        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.ColorParameterConverter))]
        public Quarovan.WPFLib.Common.DesignColor ShadowColor
        {
            get { return this._edgeshadow.ShadowColor; }
            set 
            { 
                this._edgeshadow.ShadowColor = value;
                this.RaisePropertyChanged("ShadowColor");
            }
        }

        /// <summary>
        /// The only bool setting here, tagged with BoolConverter; setting it to its current value
        /// still notifies.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.BoolConverter))]
        public bool AspectBySource
        {
            get { return this._edgeshadow.AspectBySource; }
            set 
            { 
                this._edgeshadow.AspectBySource = value;
                this.RaisePropertyChanged("AspectBySource");
            }
        }

    }
}
