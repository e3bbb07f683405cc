/*
 * Binds a drop-shadow effect element: two offsets, a scale, a gamma and a shadow color. Parse
 * throws ValueNull for a null element and ArgumentInvalid for anything other than a
 * DropDownShadowEffect, stores the cast element, then calls the base Parse. Each property forwards
 * to that stored element and raises its own name after writing. ShadowColor is tagged with
 * ColorParameterConverter, while the numeric properties are tagged with DoubleConverter.
 */
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// 影つけエフェクトのビューモデル (DropDownShadowEffect)
    /// </summary>
    public class DropDownShadowEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Explicitly null until Parse; the properties read through it, so Parse must succeed
        /// first.
        /// </summary>
        Quarovan.WPFLib.Model.PhotoMovie.DropDownShadowEffect _dropdownshadow = null;

        public DropDownShadowEffectViewModel(ContextHandlerViewModel handler) :
            base(handler)
        {
        }

        /// <summary>
        /// The type checks come before base.Parse, so a rejected element is never given to the
        /// base; on a failed cast the field is left null.
        /// </summary>
        protected override void Parse(Quarovan.WPFLib.Model.PhotoMovie.PixelShaderEffectElement elm)
        {
            if (elm == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ValueNull, "elm", this.GetType());
            }
            this._dropdownshadow = elm as Quarovan.WPFLib.Model.PhotoMovie.DropDownShadowEffect;
            if (this._dropdownshadow == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ArgumentInvalid, "(DropDownShadowEffect):" + elm.GetType().FullName, this.GetType());
            }
            base.Parse(elm);
        }

        public override string TargetModel
        {
            get { return "DropDownShadowEffect"; }
        }

        public override string TargetControl
        {
            get { return "DropDownShadowPixelShader"; }
        }

        /// <summary>
        /// DistX and DistY are set independently; changing one raises only its own notification.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double DistX
        {
            get { return this._dropdownshadow.DistX; }
            set 
            { 
                this._dropdownshadow.DistX = value;
                this.RaisePropertyChanged("DistX");
            }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double DistY
        {
            get { return this._dropdownshadow.DistY; }
            set 
            { 
                this._dropdownshadow.DistY = value;
                this.RaisePropertyChanged("DistY");
            }
        }

        /// <summary>
        /// Scale and Gamma are stored on the element without range checks; any double, e.g. 0.0 or
        /// a negative, is passed through unchanged.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double Scale
        {
            get { return this._dropdownshadow.Scale; }
            set 
            { 
                this._dropdownshadow.Scale = value;
                this.RaisePropertyChanged("Scale");
            }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double Gamma
        {
            get { return this._dropdownshadow.Gamma; }
            set 
            {
                this._dropdownshadow.Gamma = value;
                this.RaisePropertyChanged("Gamma");
            }
        }

        /// <summary>
        /// The setter stores the given DesignColor on the element without checking it, then raises
        /// ShadowColor.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.ColorParameterConverter))]
        public Quarovan.WPFLib.Common.DesignColor ShadowColor
        {
            get { return this._dropdownshadow.ShadowColor; }
            set 
            {
                this._dropdownshadow.ShadowColor = value;
                this.RaisePropertyChanged("ShadowColor");
            }
        }


    }
}
