/*
 * Connects a BounceEase model element to a WPF BounceEase easing function, so edits to bounce
 * count, bounciness or easing mode reach the function at once. Parse checks the model type and
 * builds the function. Each of the three setters stores into the model, calls UpdateFunc to copy
 * all three values across, and then raises change notification. Func returns the mutable live
 * function, and CloneFreezedFunc returns a frozen duplicate.
 */
using System;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

using System.Windows.Media.Animation;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class BounceEaseViewModel : EasingViewModelBase
    {
        private global::Quarovan.WPFLib.Model.PhotoMovie.BounceEase _bounceease;
        private System.Windows.Media.Animation.BounceEase _func;

        public BounceEaseViewModel(ContextHandlerViewModel handler) : base(handler)
        {
        }

        protected override void Parse(BaseElement elm)
        {
            base.Parse(elm);
            _bounceease = elm as global::Quarovan.WPFLib.Model.PhotoMovie.BounceEase;
            // The base class only demands an EasingModelBase; this cast requires the BounceEase
            // model or a type derived from it.
            if (_bounceease == null)
                throw new PhotoMovieException(BasicErrorCode.InternalError, "(BounceEase)" + elm.GetType().FullName, this.GetType());

            // UpdateFunc reads both model fields, so this has to come after the two casts.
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
            _func = new System.Windows.Media.Animation.BounceEase();
            this.UpdateFunc();
        }

        protected override void UpdateFunc()
        {
            // Copies every setting, not just the changed one, so any setter can call this without
            // tracking which value moved.
            _func.Bounces = this.Bounces;
            _func.Bounciness = this.Bounciness;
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
            get { return "BounceEase"; }
        }


        [Converter(typeof(IntConverter))]
        public int Bounces
        {
            get { return _bounceease.Bounces; }
            set
            {
                _bounceease.Bounces = value;
                this.UpdateFunc();
                this.RaisePropertyChanged("Bounces");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double Bounciness
        {
            get { return _bounceease.Bounciness; }
            set
            {
                _bounceease.Bounciness = value;
                this.UpdateFunc();
                this.RaisePropertyChanged("Bounciness");
            }
        }
    }
}
