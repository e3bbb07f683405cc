/*
 * Wraps a CubicEase model element and maintains a matching WPF CubicEase function whose only
 * setting is the easing mode from the base class. After Parse, each change to EasingMode reaches
 * the function through UpdateFunc, so Func follows edits made through this view model.
 * CloneFreezedFunc gives a frozen snapshot instead.
 */
using System;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

using System.Windows.Media.Animation;
namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class CubicEaseViewModel : EasingViewModelBase
    {
        private global::Quarovan.WPFLib.Model.PhotoMovie.CubicEase _cubicease;
        private System.Windows.Media.Animation.CubicEase _func;

        public CubicEaseViewModel(ContextHandlerViewModel handler) : base(handler)
        {
        }

        protected override void Parse(BaseElement elm)
        {
            base.Parse(elm);
            _cubicease = elm as global::Quarovan.WPFLib.Model.PhotoMovie.CubicEase;
            if (_cubicease == null)
                throw new PhotoMovieException(BasicErrorCode.InternalError, "(CubicEase)" + elm.GetType().FullName, this.GetType());

            // A second Parse replaces _func with a new instance; references taken from Func
            // earlier keep the old object, which no longer updates.
            this.CreateFunc();
        }

        public override IEasingFunction CloneFreezedFunc()
        {
            // Freezing the clone rather than _func keeps the live function mutable for later
            // edits.
            System.Windows.Freezable e = _func.Clone();
            e.Freeze();
            return e as IEasingFunction;
        }

        private void CreateFunc()
        {
            _func = new System.Windows.Media.Animation.CubicEase();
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
            get { return "CubicEase"; }
        }
    }
}
