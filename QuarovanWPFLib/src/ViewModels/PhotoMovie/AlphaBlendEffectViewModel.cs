/*
 * Exposes an alpha-blend effect element to the UI. Parse checks that the element is not null and
 * is an AlphaBlendEffect, keeps it, then hands it to the base Parse. AlphaValue and Force read and
 * write straight through to that kept element and raise a change notification on every set.
 * DirectTex is held only in this view model. Parse has to succeed before AlphaValue or Force is
 * used, because both dereference the kept element.
 */
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class AlphaBlendEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Set only by Parse and null until then; AlphaValue and Force read through it.
        /// </summary>
        Quarovan.WPFLib.Model.PhotoMovie.AlphaBlendEffect _alphablend;
        Quarovan.WPFLibCore.DesignTexture _directtex;

        public AlphaBlendEffectViewModel(ContextHandlerViewModel handler) : base(handler)
        {
        }

        /// <summary>
        /// Both checks run before base.Parse, so a bad element is rejected before the base class
        /// sees it. A null element gives ValueNull with "elm"; any other type gives ArgumentInvalid
        /// naming the actual type.
        /// </summary>
        protected override void Parse(Quarovan.WPFLib.Model.PhotoMovie.PixelShaderEffectElement elm)
        {
            if (elm == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ValueNull, "elm", this.GetType());
            }
            this._alphablend = elm as Quarovan.WPFLib.Model.PhotoMovie.AlphaBlendEffect;
            if (this._alphablend == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ArgumentInvalid, "(AlphaBlendEffect):" + elm.GetType().FullName, this.GetType());
            }
            base.Parse(elm);
        }

        public override string TargetModel
        {
            get { return "AlphaBlendEffect"; }
        }

        public override string TargetControl
        {
            get { return "AlphaBlendPixelShader"; }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double AlphaValue
        {
            get { return this._alphablend.AlphaValue; }
            set { this._alphablend.AlphaValue = value; this.RaisePropertyChanged("AlphaValue"); }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleConverter))]
        public double Force
        {
            get { return this._alphablend.Force; }
            set { this._alphablend.Force = value; this.RaisePropertyChanged("Force"); }
        }

        /// <summary>
        /// Unlike AlphaValue and Force, this value is not written into the model element, so it is
        /// not part of what Parse loaded.
        /// </summary>
        public Quarovan.WPFLibCore.DesignTexture DirectTex
        {
            get { return this._directtex; }
            set
            {
                this._directtex = value;
                this.RaisePropertyChanged("DirectTex");
            }
        }



    }
}
