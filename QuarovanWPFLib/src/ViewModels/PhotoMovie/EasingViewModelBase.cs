/*
 * Supplies the shared EasingMode property for every easing view model, along with the contract
 * they fill: UpdateFunc, Func and CloneFreezedFunc. Its Parse binds the model as an
 * EasingModelBase, and subclasses call it before their own narrower cast.
 */
using System;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

using System.Windows.Media.Animation;


namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public abstract class EasingViewModelBase : CommonViewModel, IEasingFunctionViewModel
    {
        private EasingModelBase _easing;

        public EasingViewModelBase(ContextHandlerViewModel handler) : base(handler)
        {
        }

        protected override void Parse(BaseElement elm)
        {
            base.Parse(elm);
            _easing = elm as EasingModelBase;
            if (_easing == null)
                throw new PhotoMovieException(BasicErrorCode.InternalError, "(EasingModelBase)" + elm.GetType().FullName, this.GetType());
        }


        [Converter(typeof(EasingModeConverter))]
        public EasingMode EasingMode
        {
            // Reads and writes go straight to the model, so both need Parse to have set _easing.
            get { return _easing.EasingMode; }
            set
            {
                _easing.EasingMode = value;
                // Each subclass copies the new mode into its function here, before the change is
                // announced.
                this.UpdateFunc();
                this.RaisePropertyChanged("EasingMode");
            }
        }


        protected abstract void UpdateFunc();        

        public abstract IEasingFunction CloneFreezedFunc();

        public abstract IEasingFunction Func
        {
            get;
        }
    }
}
