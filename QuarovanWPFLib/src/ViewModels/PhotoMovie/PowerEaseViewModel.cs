/*
 * Keeps a PowerEase model element and a WPF PowerEase function in step for the power and easing
 * mode settings. Parse checks the model type and builds the function. The Power setter and the
 * inherited EasingMode setter each store into the model, call UpdateFunc to copy both values
 * across, and then raise change notification.
 */
using System;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

using System.Windows.Media.Animation;
namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class PowerEaseViewModel : EasingViewModelBase
    {
        private global::Quarovan.WPFLib.Model.PhotoMovie.PowerEase _powerease;
        private System.Windows.Media.Animation.PowerEase _func;

        public PowerEaseViewModel(ContextHandlerViewModel handler) : base(handler)
        {
        }

        protected override void Parse(BaseElement elm)
        {
            base.Parse(elm);
            _powerease = elm as global::Quarovan.WPFLib.Model.PhotoMovie.PowerEase;
            if (_powerease == null)
                throw new PhotoMovieException(BasicErrorCode.InternalError, "(PowerEase)" + elm.GetType().FullName, this.GetType());

            // Comes after the casts because UpdateFunc reads Power and EasingMode from the bound
            // model.
            this.CreateFunc();
        }

        public override IEasingFunction CloneFreezedFunc()
        {
            // Freezing a clone keeps _func mutable while the caller gets an unchangeable copy.
            System.Windows.Freezable e = _func.Clone();
            e.Freeze();
            return e as IEasingFunction;
        }

        private void CreateFunc()
        {
            _func = new System.Windows.Media.Animation.PowerEase();
            this.UpdateFunc();
        }

        protected override void UpdateFunc()
        {
            _func.Power = this.Power;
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
            get { return "PowerEase"; }
        }


        [Converter(typeof(DoubleConverter))]
        public double Power
        {
            get { return _powerease.Power; }
            set
            {
                // With the value stored first, UpdateFunc reads it back, so setting 4 leaves
                // _func.Power at 4 by the time listeners are told.
                _powerease.Power = value;
                this.UpdateFunc();
                this.RaisePropertyChanged("Power");
            }
        }
    }
}
