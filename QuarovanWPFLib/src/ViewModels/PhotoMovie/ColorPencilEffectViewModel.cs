/*
 * Binds a color-pencil effect element with five numeric settings: Factor, two scale passes and two
 * blend layers. Parse lets the base Parse process the element first, then requires it to be a
 * ColorPencilEffect and keeps it for the properties. Every getter and setter goes straight to that
 * element. Setters write first and notify afterwards, so a listener reading in response gets the
 * new value.
 */
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class ColorPencilEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Shared by all five properties. It is null until Parse succeeds, and a failed cast leaves
        /// it null when the exception is thrown.
        /// </summary>
        Quarovan.WPFLib.Model.PhotoMovie.ColorPencilEffect _colorpencil;

        public ColorPencilEffectViewModel(ContextHandlerViewModel handler) :
            base(handler)
        {
        }

        /// <summary>
        /// base.Parse runs before the type check, so the base handles the element even when this
        /// class then rejects it.
        /// </summary>
        protected override void Parse(Quarovan.WPFLib.Model.PhotoMovie.PixelShaderEffectElement elm)
        {
            base.Parse(elm);
            this._colorpencil = elm as Quarovan.WPFLib.Model.PhotoMovie.ColorPencilEffect;
            if (this._colorpencil == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ArgumentInvalid, "(ColorPencilEffect):" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetModel
        {
            get { return "ColorPencilEffect"; }
        }

        public override string TargetControl
        {
            get { return "ColorPencilPixelShader"; }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double Factor
        {
            get { return this._colorpencil.Factor; }
            set 
            { 
                this._colorpencil.Factor = value;
                this.RaisePropertyChanged("Factor");
            }
        }

        /// <summary>
        /// ScalePass1/ScalePass2 and BlendLayer1/BlendLayer2 are independent values on the element;
        /// setting one raises only its own name.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double ScalePass1
        {
            get { return this._colorpencil.ScalePass1; }
            set 
            { 
                this._colorpencil.ScalePass1 = value;
                this.RaisePropertyChanged("ScalePass1");
            }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double ScalePass2
        {
            get { return this._colorpencil.ScalePass2; }
            set 
            { 
                this._colorpencil.ScalePass2 = value;
                this.RaisePropertyChanged("ScalePass2");
            }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double BlendLayer1
        {
            get { return this._colorpencil.BlendLayer1; }
            set 
            { 
                this._colorpencil.BlendLayer1 = value;
                this.RaisePropertyChanged("BlendLayer1");
            }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double BlendLayer2
        {
            get { return this._colorpencil.BlendLayer2; }
            set 
            { 
                this._colorpencil.BlendLayer2 = value;
                this.RaisePropertyChanged("BlendLayer2");
            }
        }
    }
}
