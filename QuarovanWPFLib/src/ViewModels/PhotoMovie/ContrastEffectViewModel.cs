/*
 * Binds a contrast effect element with Force, EffectRate and Contrast settings, in the same way
 * the brightness view model works. The base Parse runs first, the element must then be a
 * ContrastEffect, and a negative EffectRate triggers a Contrast notification. Each property writes
 * through to the kept element and raises its own name.
 */
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class ContrastEffectViewModel : EffectViewModelBase
    {
        private Quarovan.WPFLib.Model.PhotoMovie.ContrastEffect _contrast;
        public ContrastEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(Quarovan.WPFLib.Model.PhotoMovie.PixelShaderEffectElement elm)
        {
            base.Parse(elm);
            this._contrast = elm as Quarovan.WPFLib.Model.PhotoMovie.ContrastEffect;
            if (this._contrast == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ArgumentInvalid, "(ContrastEffect):" + elm.GetType().FullName, this.GetType());
            }

            // With EffectRate -0.5, for example, the element's Contrast is assigned back to
            // itself, so its value is unchanged but listeners get a Contrast notification. At 0.0
            // or more, this step is skipped.
            if (this.EffectRate < 0.0)
            {
                this.Contrast = this._contrast.Contrast;
            }
        }

        public override string TargetModel
        {
            get { return "ContrastEffect"; }
        }

        public override string TargetControl
        {
            get { return "ContrastPixelShader"; }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double Force
        {
            get { return this._contrast.Force; }
            set 
            { 
                this._contrast.Force = value;
                this.RaisePropertyChanged("Force");
            }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double EffectRate
        {
            get { return this._contrast.EffectRate; }
            set 
            { 
                this._contrast.EffectRate = value;
                this.RaisePropertyChanged("EffectRate");
            }
        }

        /// <summary>
        /// Contrast is a separate value from Force and EffectRate; Parse only touches it in the
        /// negative-EffectRate case.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double Contrast
        {
            get { return this._contrast.Contrast; }
            set 
            { 
                this._contrast.Contrast = value;
                this.RaisePropertyChanged("Contrast");
            }
        }
    }
}
