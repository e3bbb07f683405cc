/*
 * Binds an inner-grow effect element on top of the blur view model. Parse runs the inherited blur
 * Parse, then requires an InnerGrowEffect. GrowColor reads and writes that element's color and
 * raises a GrowColor notification after each write.
 */
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// 内側にまるくぼんでいくエフェクトのビューモデルクラス (InnerGrowEffect)
    /// </summary>
    public class InnerGrowEffectViewModel : BlurEffectViewModel
    {
        Quarovan.WPFLib.Model.PhotoMovie.InnerGrowEffect _innergrow = null;

        public InnerGrowEffectViewModel(ContextHandlerViewModel handler) :
            base(handler)
        {
        }

        /// <summary>
        /// The element must pass both the base class's Parse and this cast. A wrong type raises
        /// ArgumentInvalid with its type name appended.
        /// </summary>
        protected override void Parse(Quarovan.WPFLib.Model.PhotoMovie.PixelShaderEffectElement elm)
        {
            base.Parse(elm);
            this._innergrow = elm as Quarovan.WPFLib.Model.PhotoMovie.InnerGrowEffect;
            if (this._innergrow == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ArgumentInvalid, "(InnerGrowEffect)" + elm.GetType().FullName, this.GetType());
            }

        }

        public override string TargetModel
        {
            get { return "InnerGrowEffect"; }
        }

        public override string TargetControl
        {
            get { return "InnerGrowPixelShader"; }
        }

        
        /// <summary>
        /// Tagged with ColorParameterConverter, like the shadow colors; the value is stored on the
        /// element unchecked.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.ColorParameterConverter))]
        public Quarovan.WPFLib.Common.DesignColor GrowColor
        {
            get { return this._innergrow.GrowColor; }
            set 
            {
                this._innergrow.GrowColor = value;
                this.RaisePropertyChanged("GrowColor");
            }
        }
    }
}
