/*
 * Pairs a WiggleEase model element with the library's own WiggleEase easing function rather than a
 * WPF one. Parse binds the model and builds the function. UpdateFunc copies seed, count and power
 * straight from the model and always sets the mode to EaseIn.
 */
using System;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

using System.Windows.Media.Animation;
namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class WiggleEaseViewModel : EasingViewModelBase
    {
        private global::Quarovan.WPFLib.Model.PhotoMovie.WiggleEase _wiggleease;
        private Common.WiggleEase _func;

        public WiggleEaseViewModel(ContextHandlerViewModel handler) : base(handler)
        {
        }

        protected override void Parse(BaseElement elm)
        {
            base.Parse(elm);
            _wiggleease = elm as global::Quarovan.WPFLib.Model.PhotoMovie.WiggleEase;
            if (_wiggleease == null)
                throw new PhotoMovieException(BasicErrorCode.InternalError, "(WiggleEase)" + elm.GetType().FullName, this.GetType());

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
            // Created after both casts, since UpdateFunc reads seed, count and power from
            // _wiggleease.
            _func = new global::Quarovan.WPFLib.Common.WiggleEase();
            this.UpdateFunc();
        }

        protected override void UpdateFunc()
        {

            // The EasingMode property inherited from the base still stores its value in the model
            // and calls this method, but the function keeps EaseIn whatever mode was chosen.
            _func.EasingMode = EasingMode.EaseIn;
            _func.Seed = _wiggleease.Seed;
            _func.Count = _wiggleease.Count;
            _func.Power = _wiggleease.Power;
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
            get { return "WiggleEase"; }
        }
    }
}
