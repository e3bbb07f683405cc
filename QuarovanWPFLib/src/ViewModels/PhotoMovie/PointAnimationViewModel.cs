/*
 * Exposes a point animation's From and To points for binding and writes them through to the
 * PointAnimation model with change notification. Parse rejects any other element type with
 * IllegalParameterType.
 */
using System;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Microsoft.Practices.Prism.ViewModel;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class PointAnimationViewModel : AnimationViewModelBase
    {
        public PointAnimationViewModel(ContextHandlerViewModel handler) : base(handler) {}

        private PointAnimation _pointanimation;

        /// <summary>
        /// Runs the shared parsing first. SplinePointAnimationViewModel also passes through this
        /// cast, so its models must derive from PointAnimation.
        /// </summary>
        protected override void Parse(AnimationElementBase elm)
        {
            base.Parse(elm);
            _pointanimation = elm as PointAnimation;
            if (_pointanimation == null) {
                throw new PhotoMovieException(BasicErrorCode.IllegalParameterType, "(PointAnimation)" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetModel
        {
            get { return "PointAnimation"; }
        }

        public override string TargetControl
        {
            get { return "PointAnimationAction"; }
        }

        /// <summary>
        /// The converter lets SetPropValueConvert build a Point from a string. Point is a struct,
        /// so the value is copied into the model.
        /// </summary>
        [Converter(typeof(Quarovan.WPFLib.Common.PointConverter))]
        public Point From
        {
            get { return this._pointanimation.From; }
            set { this._pointanimation.From = value; RaisePropertyChanged("From"); }
        }

        [Converter(typeof(Quarovan.WPFLib.Common.PointConverter))]
        public Point To
        {
            get { return this._pointanimation.To; }
            set { this._pointanimation.To = value; RaisePropertyChanged("To"); }
        }
    }
}
