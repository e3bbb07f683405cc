/*
 * Binds a bloom effect element to four numeric settings. Parse rejects a null element with
 * ValueNull and any element that is not a BloomEffect with ArgumentInvalid, keeps the cast
 * element, then runs the base Parse. Each property reads from and writes to that element. Each
 * setter raises a notification named after its property after the write, so a listener reading
 * back sees the element's current value.
 */
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class BloomEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Null until Parse succeeds; the four properties dereference it, so they must not be used
        /// earlier.
        /// </summary>
        private Quarovan.WPFLib.Model.PhotoMovie.BloomEffect _bloom;
        public BloomEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// Checking before base.Parse means a rejected element never reaches the base. When the
        /// cast fails, _bloom has already been overwritten with null by the time the exception is
        /// thrown.
        /// </summary>
        protected override void Parse(Quarovan.WPFLib.Model.PhotoMovie.PixelShaderEffectElement elm)
        {
            if (elm == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ValueNull, "elm", this.GetType());
            }
            this._bloom = elm as Quarovan.WPFLib.Model.PhotoMovie.BloomEffect;
            if (this._bloom == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ArgumentInvalid, "(BloomEffect):" + elm.GetType().FullName, this.GetType());
            }
            base.Parse(elm);
        }

        public override string TargetModel
        {
            get { return "BloomEffect"; }
        }

        public override string TargetControl
        {
            get { return "BloomPixelShader"; }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double BaseIntensity
        {
            get { return this._bloom.BaseIntensity; }
            // There is no equality check, so assigning the same value still raises BaseIntensity;
            // the other three setters behave the same way.
            set
            {
                this._bloom.BaseIntensity = value; 
                this.RaisePropertyChanged("BaseIntensity");
            }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double BaseSaturation
        {
            get { return this._bloom.BaseSaturation; }
            set 
            {
                this._bloom.BaseSaturation = value; 
                this.RaisePropertyChanged("BaseSaturation"); 
            }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double BloomIntensity
        {
            get { return this._bloom.BloomIntensity; }
            set 
            { 
                this._bloom.BloomIntensity = value; 
                this.RaisePropertyChanged("BloomIntensity"); 
            }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double BloomSaturation
        {
            get { return this._bloom.BloomSaturation; }
            set
            {
                this._bloom.BloomSaturation = value;
                this.RaisePropertyChanged("BloomSaturation");
            }
        }
    }
}
