/*
 * Binds a brightness effect element with Force, EffectRate and Brightness settings. Parse hands
 * the element to the base Parse, then requires it to be a BrightnessEffect, and finally
 * re-notifies Brightness when EffectRate is negative. All three properties pass straight through
 * to the kept element and raise their own notification after writing.
 */
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class BrightnessEffectViewModel : EffectViewModelBase
    {
        private Quarovan.WPFLib.Model.PhotoMovie.BrightnessEffect _brightness;
        public BrightnessEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(Quarovan.WPFLib.Model.PhotoMovie.PixelShaderEffectElement elm)
        {
            base.Parse(elm);
            this._brightness = elm as Quarovan.WPFLib.Model.PhotoMovie.BrightnessEffect;
            if (this._brightness == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ArgumentInvalid, "(BrightnessEffect):" + elm.GetType().FullName, this.GetType());
            }

            // A negative EffectRate, e.g. -1.0, makes Parse assign the element's own Brightness
            // back through the setter. The stored value stays the same, but a Brightness change
            // notification is raised. At 0.0 or above, nothing is raised here.
            if (this.EffectRate < 0.0)
            {
                this.Brightness = this._brightness.Brightness;
            }
        }

        public override string TargetModel
        {
            get { return "BrightnessEffect"; }
        }

        public override string TargetControl
        {
            get { return "BrightnessPixelShader"; }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double Force
        {
            get { return this._brightness.Force; }
            set 
            { 
                this._brightness.Force = value;
                this.RaisePropertyChanged("Force");
            }
        }

        /// <summary>
        /// EffectRate is read during Parse through this getter, which works there because
        /// _brightness was assigned just before.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double EffectRate
        {
            get { return this._brightness.EffectRate; }
            set 
            { 
                this._brightness.EffectRate = value;
                this.RaisePropertyChanged("EffectRate");
            }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double Brightness
        {
            get { return this._brightness.Brightness; }
            set 
            { 
                this._brightness.Brightness = value;
                this.RaisePropertyChanged("Brightness");
            }
        }

    }
}
