/*
 * Pairs an ExponentialEase model element with a WPF ExponentialEase easing function whose only
 * copied setting is the easing mode held in the base class. Parse checks the model type and builds
 * the function, and each later EasingMode change reaches it through UpdateFunc. Func returns the
 * live function, and CloneFreezedFunc returns a frozen copy.
 */
using System;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

using System.Windows.Media.Animation;
namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class ExponentialEaseViewModel : EasingViewModelBase
    {
        private global::Quarovan.WPFLib.Model.PhotoMovie.ExponentialEase _exponentialease;
        private System.Windows.Media.Animation.ExponentialEase _func;

        public ExponentialEaseViewModel(ContextHandlerViewModel handler) : base(handler)
        {
        }

        protected override void Parse(BaseElement elm)
        {
            base.Parse(elm);
            _exponentialease = elm as global::Quarovan.WPFLib.Model.PhotoMovie.ExponentialEase;
            // Narrows the element to the ExponentialEase model; a wrong type throws with
            // "(ExponentialEase)" prefixed to its full type name.
            if (_exponentialease == null)
                throw new PhotoMovieException(BasicErrorCode.InternalError, "(ExponentialEase)" + elm.GetType().FullName, this.GetType());

            this.CreateFunc();
        }

        public override IEasingFunction CloneFreezedFunc()
        {
            // The clone is frozen, not _func, so the live function still takes later mode changes.
            System.Windows.Freezable e = _func.Clone();
            e.Freeze();
            return e as IEasingFunction;
        }

        private void CreateFunc()
        {
            _func = new System.Windows.Media.Animation.ExponentialEase();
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
            get { return "ExponentialEase"; }
        }
    }
}
