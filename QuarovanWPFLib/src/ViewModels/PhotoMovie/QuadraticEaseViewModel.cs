/*
 * Wraps a QuadraticEase model element with a WPF QuadraticEase function whose only setting is the
 * easing mode. Parse must run before anything else: it binds the model through the base class and
 * this class, then builds the function. UpdateFunc later copies mode changes into it.
 */
using System;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

using System.Windows.Media.Animation;
namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class QuadraticEaseViewModel : EasingViewModelBase
    {
        private global::Quarovan.WPFLib.Model.PhotoMovie.QuadraticEase _quadraticease;
        private System.Windows.Media.Animation.QuadraticEase _func;

        public QuadraticEaseViewModel(ContextHandlerViewModel handler) : base(handler)
        {
        }

        protected override void Parse(BaseElement elm)
        {
            base.Parse(elm);
            // Any element other than the QuadraticEase model, including another easing model the
            // base accepted, throws here.
            _quadraticease = elm as global::Quarovan.WPFLib.Model.PhotoMovie.QuadraticEase;
            if (_quadraticease == null)
                throw new PhotoMovieException(BasicErrorCode.InternalError, "(QuadraticEase)" + elm.GetType().FullName, this.GetType());

            this.CreateFunc();
        }

        public override IEasingFunction CloneFreezedFunc()
        {
            System.Windows.Freezable e = _func.Clone();
            e.Freeze();
            return e as IEasingFunction;
        }

        private void CreateFunc()
        {
            // Each Parse builds a fresh instance, so a Func reference obtained earlier stops
            // receiving updates.
            _func = new System.Windows.Media.Animation.QuadraticEase();
            this.UpdateFunc();
        }

        protected override void UpdateFunc()
        {

            _func.EasingMode = this.EasingMode;
        }

        public override IEasingFunction Func
        {
            get { return _func; }
        }


        public override string TargetControl
        {
            get { return String.Empty; }
        }

        public override string TargetModel
        {
            get { return "QuadraticEase"; }
        }
    }
}
