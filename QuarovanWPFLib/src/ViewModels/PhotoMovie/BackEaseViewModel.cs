/*
 * Keeps a BackEase model element and a WPF BackEase easing function in step. Parse binds the model
 * and builds the function. Every setter writes the model, refreshes the function through
 * UpdateFunc, then notifies listeners. Func hands out the live instance, and CloneFreezedFunc
 * hands out a frozen copy.
 */
using System;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

using System.Windows.Media.Animation;


namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class BackEaseViewModel : EasingViewModelBase
    {
        private global::Quarovan.WPFLib.Model.PhotoMovie.BackEase _backease;
        private System.Windows.Media.Animation.BackEase _func;

        public BackEaseViewModel(ContextHandlerViewModel handler) : base(handler)
        {
        }

        protected override void Parse(BaseElement elm)
        {
            base.Parse(elm);
            _backease = elm as global::Quarovan.WPFLib.Model.PhotoMovie.BackEase;
            if (_backease == null)
                throw new PhotoMovieException(BasicErrorCode.InternalError, "(BackEase)" + elm.GetType().FullName, this.GetType());

            // Runs after both casts because UpdateFunc reads EasingMode and Amplitude back out of
            // the model.
            this.CreateFunc();
        }


        public override IEasingFunction CloneFreezedFunc()
        {
            // Only the copy is frozen, so the live _func stays editable by later setter calls.
            System.Windows.Freezable e = _func.Clone();
            e.Freeze();
            return e as IEasingFunction;
        }

        private void CreateFunc()
        {
            _func = new System.Windows.Media.Animation.BackEase();
            this.UpdateFunc();
        }

        protected override void UpdateFunc()
        {
            _func.Amplitude = this.Amplitude;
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
            get { return "BackEase"; }
        }


        [Converter(typeof(DoubleConverter))]
        public double Amplitude
        {
            get { return _backease.Amplitude; }
            set
            {
                // The model is written first and UpdateFunc then copies the value back through the
                // getter, so setting 0.5 leaves _func.Amplitude at 0.5 before listeners are
                // notified.
                _backease.Amplitude = value;
                this.UpdateFunc();
                this.RaisePropertyChanged("Amplitude");
            }
        }
    }
}
