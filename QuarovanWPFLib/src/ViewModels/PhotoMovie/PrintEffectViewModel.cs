/*
 * Binds a print effect element with a difference array, a background color and a color collection.
 * Parse runs the base Parse, then requires a PrintEffect and keeps it. Diff and BgColor forward to
 * the element and notify after a set. DesignColors exposes the element's own collection through a
 * getter only, so edits go to that collection itself.
 */
using System;
using System.Collections.ObjectModel;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class PrintEffectViewModel:  EffectViewModelBase
    {
        Quarovan.WPFLib.Model.PhotoMovie.PrintEffect _printeffect;

        public PrintEffectViewModel(ContextHandlerViewModel handler) :
            base(handler)
        {
        }

        protected override void Parse(Quarovan.WPFLib.Model.PhotoMovie.PixelShaderEffectElement elm)
        {
            base.Parse(elm);
            this._printeffect = elm as Quarovan.WPFLib.Model.PhotoMovie.PrintEffect;
            if (this._printeffect == null)
            {
                throw new Quarovan.WPFLib.Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.ArgumentInvalid, "(PrintEffect):" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetModel
        {
            get { return "PrintEffect"; }
        }

        public override string TargetControl
        {
            get { return "PrintPixelShader"; }
        }

        /// <summary>
        /// Only assigning a new array raises Diff. Changing entries inside the returned array
        /// writes to that array with no notification from here.
        /// </summary>
        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.DoubleArrayConverter))]
        public double[] Diff
        {
            get { return this._printeffect.Diff; }
            set {
                this._printeffect.Diff = value;
                this.RaisePropertyChanged("Diff");
            }
        }

        [Quarovan.WPFLib.Common.Converter(typeof(Quarovan.WPFLib.Common.ColorParameterConverter))]
        public Quarovan.WPFLib.Common.DesignColor BgColor
        {
            get { return this._printeffect.BgColor; }
            set 
            { 
                this._printeffect.BgColor = value;
                this.RaisePropertyChanged("BgColor");
            }
        }

        /// <summary>
        /// No setter and no notification. The ObservableCollection reports its own item changes,
        /// and this property always returns whatever collection the element currently holds.
        /// </summary>
        public ObservableCollection<Quarovan.WPFLib.Common.DesignColor> DesignColors
        {
            get { return this._printeffect.DesignColors; }
        }
        
    }
}
