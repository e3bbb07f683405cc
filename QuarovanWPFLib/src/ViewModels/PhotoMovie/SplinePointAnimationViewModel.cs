/*
 * Adds a key spline to the point animation view model. It holds the spline as a WPF KeySpline,
 * while the model stores a SplineParameter with the same two control points. Parse reads the
 * model's points into the KeySpline, and assigning Spline copies them back.
 */
using System;
using System.Windows.Media.Animation;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Microsoft.Practices.Prism.ViewModel;
 
namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class SplinePointAnimationViewModel : PointAnimationViewModel
    {
        /// <summary>
        /// Starts with the linear spline, control points (0,0) and (1,1), until Parse supplies the
        /// model's points.
        /// </summary>
        public SplinePointAnimationViewModel(ContextHandlerViewModel handler) : base(handler) {            
            _keyspline = new KeySpline(0, 0, 1, 1);
        }

        private Quarovan.WPFLib.Model.PhotoMovie.SplinePointAnimation _splinepointanimation;
        private KeySpline _keyspline;

        /// <summary>
        /// PointAnimationViewModel.Parse runs and casts first, so the element must be both a
        /// PointAnimation and a SplinePointAnimation. Control points outside 0 to 1 make the
        /// KeySpline constructor throw.
        /// </summary>
        protected override void Parse(AnimationElementBase elm)
        {
            base.Parse(elm);
            _splinepointanimation = elm as Quarovan.WPFLib.Model.PhotoMovie.SplinePointAnimation;
            if (_splinepointanimation == null) {
                throw new PhotoMovieException(BasicErrorCode.IllegalParameterType, "(SplinePointAnimation):" + elm.GetType().FullName, this.GetType());
            }
            SplineParameter param = _splinepointanimation.Spline;
            _keyspline = new KeySpline(param.PT1, param.PT2);
        }

        public override string TargetModel
        {
            get { return "SplinePointAnimation"; }
        }

        public override string TargetControl
        {
            get { return "SplinePointAnimationAction"; }
        }

        [Converter(typeof(Quarovan.WPFLib.Common.KeySplineConverter))]
        public KeySpline Spline
        {
            get { return _keyspline; }
            set 
            {
                // Null throws NullParameter. Any other spline is written to the model as a new
                // SplineParameter built from its control points, and then notification is raised.
                _keyspline = value;
                if (_keyspline == null)
                {
                    throw new PhotoMovieException(BasicErrorCode.NullParameter, "_keyspline", this.GetType());
                }
                this._splinepointanimation.Spline = new SplineParameter(_keyspline.ControlPoint1, _keyspline.ControlPoint2);
                RaisePropertyChanged("Spline"); 
            }
        }

    }
}
