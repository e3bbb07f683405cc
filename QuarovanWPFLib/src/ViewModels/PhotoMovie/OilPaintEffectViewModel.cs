/*
 * Binds an oil-paint effect element with an integer PaintType and a numeric Detail. Parse throws
 * for a null element, or for one that is not an OilPaintEffect, before calling the base Parse. It
 * keeps the cast element for the two properties, which forward to it and notify after writing.
 */
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// 油絵のエフェクトのビューモデル (OilPaintEffect)
    /// </summary>
    public class OilPaintEffectViewModel : EffectViewModelBase
    {
        Quarovan.WPFLib.Model.PhotoMovie.OilPaintEffect _oilpaint;

        public OilPaintEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// A failed cast still overwrites _oilpaint with null before throwing, and base.Parse is
        /// then not reached.
        /// </summary>
        protected override void Parse(Quarovan.WPFLib.Model.PhotoMovie.PixelShaderEffectElement elm)
        {
            if (elm == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ValueNull, "elm", this.GetType());
            }
            this._oilpaint = elm as Quarovan.WPFLib.Model.PhotoMovie.OilPaintEffect;
            if (this._oilpaint == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ArgumentInvalid, "(OilPaintEffect):" + elm.GetType().FullName, this.GetType());
            }
            base.Parse(elm);
        }

        public override string TargetModel
        {
            get { return "OilPaintEffect"; }
        }

        public override string TargetControl
        {
            get { return "OilPaintPixelShader"; }
        }

        /// <summary>
        /// An int tagged with IntConverter. The setter stores any int without a range check; e.g.
        /// -1 is passed through unchanged.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.IntConverter))]
        public int PaintType
        {
            get { return this._oilpaint.PaintType; }
            set 
            {
                this._oilpaint.PaintType = value;
                this.RaisePropertyChanged("PaintType");
            }
        }

        /// <summary>
        /// Detail is a double tagged with DoubleConverter and is independent of PaintType; setting
        /// it raises only Detail.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double Detail
        {
            get { return this._oilpaint.Detail; }
            set 
            {
                this._oilpaint.Detail = value; 
                this.RaisePropertyChanged("Detail");
            }
        }
    }
}
