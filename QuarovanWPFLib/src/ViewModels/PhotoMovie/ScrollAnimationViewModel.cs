/*
 * Exposes a scroll animation's From and To edge parameters for binding, reading and writing them
 * on the ScrollAnimation model with change notification.
 */
using System;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Microsoft.Practices.Prism.ViewModel;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class ScrollAnimationViewModel : AnimationViewModelBase
    {
        public ScrollAnimationViewModel(ContextHandlerViewModel handler) : base(handler) {}

        private ScrollAnimation _scrollanimation;

        /// <summary>
        /// Accepts only ScrollAnimation elements. Anything else throws IllegalParameterType, after
        /// base parsing has already stored the element.
        /// </summary>
        protected override void Parse(AnimationElementBase elm)
        {
            base.Parse(elm);
            _scrollanimation = elm as ScrollAnimation;
            if (_scrollanimation == null) {
                throw new PhotoMovieException(BasicErrorCode.IllegalParameterType, "(ScrollAnimation)" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetModel
        {
            get { return "ScrollAnimation"; }
        }

        public override string TargetControl
        {
            get { return "ScrollAnimationAction"; }
        }

        /// <summary>
        /// ValueEdgeConverter lets the string-based setters assign From and To; without it they
        /// would receive the raw string.
        /// </summary>
        [Converter(typeof(ValueEdgeConverter))]
        public ValueEdgeParamater From
        {
            get { return this._scrollanimation.From; }
            set { this._scrollanimation.From = value; RaisePropertyChanged("From"); }
        }

        [Converter(typeof(ValueEdgeConverter))]
        public ValueEdgeParamater To
        {
            get { return this._scrollanimation.To; }
            set { this._scrollanimation.To = value; RaisePropertyChanged("To"); }
        }
    }
}
