/*
 * Binds a highlight effect element on top of the blur view model it derives from. Parse lets the
 * inherited blur Parse run first, then requires the element to be a HighLightEffect, so the
 * element has to satisfy both. Level and BlendLevel pass straight through to the kept element and
 * raise their own names after each write.
 */
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// PixelShaderEffects (BlendLevel)のビューモデル
    /// </summary>
    public class HighLightEffectViewModel : BlurEffectViewModel
    {
        Quarovan.WPFLib.Model.PhotoMovie.HighLightEffect _highlight = null;

        public HighLightEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// If the inherited Parse throws, _highlight is never assigned. If only this cast fails,
        /// the field is set to null before the exception.
        /// </summary>
        protected override void Parse(Quarovan.WPFLib.Model.PhotoMovie.PixelShaderEffectElement elm)
        {
            base.Parse(elm);
            this._highlight = elm as Quarovan.WPFLib.Model.PhotoMovie.HighLightEffect;
            if (this._highlight == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ArgumentInvalid, "(HighLightEffect):" + elm.GetType().FullName, this.GetType());
            }

        }

        public override string TargetModel
        {
            get { return "HighLightEffect"; }
        }

        public override string TargetControl
        {
            get { return "HighLightPixelShader"; }
        }
        
        
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double Level
        {
            get { return this._highlight.Level; }
            set 
            {
                this._highlight.Level = value;
                this.RaisePropertyChanged("Level");
            }
        }

        /// <summary>
        /// Level and BlendLevel are separate element values; neither setter changes the other.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double BlendLevel
        {
            get { return this._highlight.BlendLevel; }
            set
            {
                this._highlight.BlendLevel = value;
                this.RaisePropertyChanged("BlendLevel");
            }
        }
    }
}
