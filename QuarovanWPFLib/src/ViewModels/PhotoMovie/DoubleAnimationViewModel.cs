/*
 * Exposes a double animation's From and To values for binding and writes them through to the model
 * with change notification. Parse accepts only DoubleAnimation model elements, so subclass view
 * models work only with models derived from DoubleAnimation.
 */
using System;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Microsoft.Practices.Prism.ViewModel;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class DoubleAnimationViewModel : AnimationViewModelBase
    {
        public DoubleAnimationViewModel(ContextHandlerViewModel handler) : base(handler) {}

        private DoubleAnimation _doubleanimation;

        /// <summary>
        /// Base parsing and easing setup run before the cast, so a wrong element type throws only
        /// after those steps are done.
        /// </summary>
        protected override void Parse(AnimationElementBase elm)
        {
            base.Parse(elm);
            _doubleanimation = elm as DoubleAnimation;
            if (_doubleanimation == null) {
                throw new PhotoMovieException(BasicErrorCode.IllegalParameterType, "(DoubleAnimation):" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetModel
        {
            get { return "DoubleAnimation"; }
        }

        public override string TargetControl
        {
            get { return "DoubleAnimationAction"; }
        }

        /// <summary>
        /// DoubleConverter lets the string-based setters assign From and To.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double From
        {
            get { return this._doubleanimation.From; }
            set { this._doubleanimation.From = value; RaisePropertyChanged("From"); }
        }

        [Converter(typeof(DoubleConverter))]
        public double To
        {
            get { return this._doubleanimation.To; }
            set { this._doubleanimation.To = value; RaisePropertyChanged("To"); }
        }
    }
}
