/*
 * Binds an alpha-mask effect element. Parse passes the element to the base Parse first, and only
 * then checks that it is an AlphaMaskEffect, throwing ArgumentInvalid with the actual type name
 * otherwise. MaskPattern then reads and writes the kept element directly and raises a change
 * notification after each write.
 */
namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// AlphaMaskエフェクトのビューモデル（AlphaMaskEffect)
    /// </summary>
    public class AlphaMaskEffectViewModel : EffectViewModelBase
    {
        Quarovan.WPFLib.Model.PhotoMovie.AlphaMaskEffect _alphamask;

        public AlphaMaskEffectViewModel(ContextHandlerViewModel handler) :
            base(handler)
        {
        }

        /// <summary>
        /// Because base.Parse runs before the type check, the base class processes a mismatched
        /// element before the exception is thrown.
        /// </summary>
        protected override void Parse(Quarovan.WPFLib.Model.PhotoMovie.PixelShaderEffectElement elm)
        {
            base.Parse(elm);
            this._alphamask = elm as Quarovan.WPFLib.Model.PhotoMovie.AlphaMaskEffect;
            if (this._alphamask == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ArgumentInvalid, "(AlphaMaskEffect):" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetModel
        {
            get { return "AlphaMaskEffect"; }
        }

        public override string TargetControl
        {
            get { return "AlphaMaskPixelShader"; }
        }

        public string MaskPattern
        {
            get { return this._alphamask.MaskPattern; }
            // The setter writes to the element first and then notifies, so a listener that reads
            // MaskPattern in response gets the new string.
            set 
            { 
                this._alphamask.MaskPattern = value;
                this.RaisePropertyChanged("MaskPattern");
            }
        }
    }
}
