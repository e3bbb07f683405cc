/*
 * Adds a key spline to the double animation view model and keeps a WPF KeySpline in step with the
 * model's SplineParameter. Parse builds the KeySpline from the model's two control points, and the
 * Spline setter writes new control points back to the model.
 */
using System;
using System.Windows.Media.Animation;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Microsoft.Practices.Prism.ViewModel;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class SplineDoubleAnimationViewModel : DoubleAnimationViewModel
    {
        /// <summary>
        /// Control points (0,0) and (1,1), the linear spline, serve until Parse replaces them.
        /// </summary>
        public SplineDoubleAnimationViewModel(ContextHandlerViewModel handler) : base(handler) {            
            _keyspline = new KeySpline(0, 0, 1, 1);
        }

        private Quarovan.WPFLib.Model.PhotoMovie.SplineDoubleAnimation _splinedoubleanimation;
        private KeySpline _keyspline;

        /// <summary>
        /// DoubleAnimationViewModel.Parse casts first, so the element must pass both the
        /// DoubleAnimation check and the SplineDoubleAnimation check. KeySpline rejects control
        /// point coordinates outside 0 to 1, so a model spline with such points makes this throw.
        /// </summary>
        protected override void Parse(AnimationElementBase elm)
        {
            base.Parse(elm);
            _splinedoubleanimation = elm as Quarovan.WPFLib.Model.PhotoMovie.SplineDoubleAnimation;
            if (_splinedoubleanimation == null) {
                throw new PhotoMovieException(BasicErrorCode.IllegalParameterType, "(SplineDoubleAnimation):" + elm.GetType().FullName, this.GetType());
            }
            SplineParameter param = _splinedoubleanimation.Spline;
            _keyspline = new KeySpline(param.PT1, param.PT2);
        }

        public override string TargetModel
        {
            get { return "SplineDoubleAnimation"; }
        }

        public override string TargetControl
        {
            get { return "SplineDoubleAnimationAction"; }
        }

        [Converter(typeof(Quarovan.WPFLib.Common.KeySplineConverter))]
        public KeySpline Spline
        {
            get { return _keyspline; }
            set 
            {
                // A null value throws NullParameter. Any other spline gives the model a new
                // SplineParameter built from its two control points before notification is raised.
                _keyspline = value;
                if (_keyspline == null)
                {
                    throw new PhotoMovieException(BasicErrorCode.NullParameter, "_keyspline", this.GetType());
                }
                this._splinedoubleanimation.Spline = new SplineParameter(_keyspline.ControlPoint1, _keyspline.ControlPoint2);
                RaisePropertyChanged("Spline"); 
            }
        }
    }
}
