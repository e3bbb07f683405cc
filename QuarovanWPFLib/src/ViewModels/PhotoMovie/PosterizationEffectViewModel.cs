/*
 * Binds a posterization effect element: integer AverageCount and Level plus three edge settings.
 * Parse runs the base Parse first, then requires a PosterizationEffect and keeps it. The integer
 * properties cast the element's value to int on read, while the edge values pass through as
 * doubles. Every setter writes to the element and then raises the property's name.
 */
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class PosterizationEffectViewModel : EffectViewModelBase
    {
        private Quarovan.WPFLib.Model.PhotoMovie.PosterizationEffect _posterization;
        public PosterizationEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(Quarovan.WPFLib.Model.PhotoMovie.PixelShaderEffectElement elm)
        {
            base.Parse(elm);
            this._posterization = elm as Quarovan.WPFLib.Model.PhotoMovie.PosterizationEffect;
            // If the cast fails, _posterization is left null and ArgumentInvalid is thrown with
            // the element's full type name.
            if (this._posterization == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ArgumentInvalid, "(PostarizationEffect):" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetModel
        {
            get { return "PosterizationEffect"; }
        }

        public override string TargetControl
        {
            get { return "PosterizationPixelShader"; }
        }

        /// <summary>
        /// If the element holds a fractional value, the (int) cast on read truncates toward zero,
        /// so 3.7 reads back as 3 and -2.5 as -2. The setter hands the int to the element
        /// unchanged.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.IntConverter))]
        public int AverageCount
        {
            get { return (int)this._posterization.AverageCount; }
            set 
            { 
                this._posterization.AverageCount = value;
                this.RaisePropertyChanged("AverageCount");
            }
        }

        /// <summary>
        /// Level follows the same cast-on-read rule as AverageCount.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.IntConverter))]
        public int Level
        {
            get { return (int)this._posterization.Level; }
            set 
            { 
                this._posterization.Level = value;
                this.RaisePropertyChanged("Level");
            }
        }

        /// <summary>
        /// EdgeForce, EdgeAmount and EdgeWidth are independent doubles tagged with DoubleConverter;
        /// each setter notifies only its own name.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double EdgeForce
        {
            get { return this._posterization.EdgeForce; }
            set 
            { 
                this._posterization.EdgeForce = value;
                this.RaisePropertyChanged("EdgeForce");
            }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double EdgeAmount
        {
            get { return this._posterization.EdgeAmount; }
            set 
            { 
                this._posterization.EdgeAmount = value;
                this.RaisePropertyChanged("EdgeAmount");
            }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double EdgeWidth
        {
            get { return this._posterization.EdgeWidth; }
            set 
            { 
                this._posterization.EdgeWidth = value;
                this.RaisePropertyChanged("EdgeWidth");
            }
        }
    }
}
