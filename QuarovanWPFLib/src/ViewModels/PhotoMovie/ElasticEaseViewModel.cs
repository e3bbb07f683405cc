/*
 * Lets the oscillations, springiness and easing mode of an ElasticEase model element be edited
 * while a WPF ElasticEase easing function tracks them. Parse validates the model type, then builds
 * the function. Each setter stores into the model, UpdateFunc copies all three settings into the
 * function, and change notification follows. Func exposes the live function, and CloneFreezedFunc
 * gives a frozen copy for use elsewhere.
 */
using System;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

using System.Windows.Media.Animation;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class ElasticEaseViewModel : EasingViewModelBase
    {
        private global::Quarovan.WPFLib.Model.PhotoMovie.ElasticEase _elasticease;
        private System.Windows.Media.Animation.ElasticEase _func;

        public ElasticEaseViewModel(ContextHandlerViewModel handler) : base(handler)
        {
        }

        protected override void Parse(BaseElement elm)
        {
            base.Parse(elm);
            _elasticease = elm as global::Quarovan.WPFLib.Model.PhotoMovie.ElasticEase;
            // EasingViewModelBase.Parse has already accepted the element as an EasingModelBase;
            // here it must also be the ElasticEase model, or the message reads "(ElasticEase)"
            // plus its real type name.
            if (_elasticease == null)
                throw new PhotoMovieException(BasicErrorCode.InternalError, "(ElasticEase)" + elm.GetType().FullName, this.GetType());

            // Placed after both casts, since UpdateFunc reads the model through the property
            // getters.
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
            _func = new System.Windows.Media.Animation.ElasticEase();
            this.UpdateFunc();
        }

        protected override void UpdateFunc()
        {
            _func.Oscillations = this.Oscillations;
            _func.Springiness = this.Springiness;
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
            get { return "ElasticEase"; }
        }


        [Converter(typeof(IntConverter))]
        public int Oscillations
        {
            get { return _elasticease.Oscillations; }
            set
            {
                // Setting 3 stores 3 in the model, and UpdateFunc then copies 3 into
                // _func.Oscillations.
                _elasticease.Oscillations = value;
                this.UpdateFunc();
                this.RaisePropertyChanged("Oscillations");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double Springiness
        {
            get { return _elasticease.Springiness; }
            set
            {
                _elasticease.Springiness = value;
                this.UpdateFunc();
                this.RaisePropertyChanged("Springiness");
            }
        }
    }
}
