/*
 * Binds a ripple effect element with a center point plus amplitude, frequency and phase values.
 * Parse processes the element through the base first, then requires a RippleEffect and keeps it as
 * the backing store. Each property reads the element directly. When set, it writes to the element
 * and then raises its own name, so bindings refresh from the element's new value.
 */
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class RippleEffectViewModel : EffectViewModelBase
    {
        Quarovan.WPFLib.Model.PhotoMovie.RippleEffect _ripple;

        public RippleEffectViewModel(ContextHandlerViewModel handler) :
            base(handler)
        {
        }

        /// <summary>
        /// A failed cast assigns null to _ripple before the exception, so this instance's
        /// properties then have no element to read.
        /// </summary>
        protected override void Parse(Quarovan.WPFLib.Model.PhotoMovie.PixelShaderEffectElement elm)
        {
            base.Parse(elm);
            this._ripple = elm as Quarovan.WPFLib.Model.PhotoMovie.RippleEffect;
            if (this._ripple == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ArgumentInvalid, "(RippleEffect):" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetModel
        {
            get { return "RippleEffect"; }
        }

        public override string TargetControl
        {
            get { return "RipplePixelShader"; }
        }

        /// <summary>
        /// Point is a struct, so the getter returns a copy. Changing X or Y on it alters nothing
        /// until a whole Point is assigned back through this setter.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.PointConverter))]
        public System.Windows.Point CenterPosition
        {
            get { return this._ripple.CenterPosition; }
            set 
            { 
                this._ripple.CenterPosition = value;
                this.RaisePropertyChanged("CenterPosition");
            }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double Amplitude
        {
            get { return this._ripple.Amplitude; }
            set 
            { 
                this._ripple.Amplitude = value;
                this.RaisePropertyChanged("Amplitude");
            }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double Frequency
        {
            get { return this._ripple.Frequency; }
            set 
            { 
                this._ripple.Frequency = value;
                this.RaisePropertyChanged("Frequency");
            }
        }

        /// <summary>
        /// Phase, like Amplitude and Frequency, is stored without range checks; any double,
        /// including negatives, goes straight to the element.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double Phase
        {
            get { return this._ripple.Phase; }
            set 
            { 
                this._ripple.Phase = value;
                this.RaisePropertyChanged("Phase");
            }
        }
    }
}
