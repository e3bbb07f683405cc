/*
 * Abstract base for reference view models that wraps a RefferenceBase model element and exposes
 * Target, Property, Caption and Explanation. Besides PropertyChanged, it raises ChangeEvent
 * through OnVariableChanged whenever Target or Property is set. Derived classes call the same
 * method for their own value properties. Caption and Explanation only raise PropertyChanged. Parse
 * must succeed before the properties are used.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public abstract class RefferenceViewModelBase : ResourceViewModelBase, IDefineVariableViewModel
    {
        private RefferenceBase _refferencebase;

        protected RefferenceViewModelBase(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(IBasicModelElement elm)
        {
            base.Parse(elm);
            _refferencebase = elm as RefferenceBase;
            if (_refferencebase == null)
            {
                throw new PhotoMovieException(BasicErrorCode.CastFail, "(RefferenceBase)" + elm.GetType().FullName, this.GetType());
            }
        }
        /// <summary>
        /// Subscribes a handler to ChangeEvent. Repeated calls with the same handler add it again,
        /// so it then runs once per subscription.
        /// </summary>
        public void AddChangeEvent(EventHandler handler)
        {
            ChangeEvent += handler;
        }
        public event EventHandler ChangeEvent;

        /// <summary>
        /// Does nothing without subscribers; otherwise handlers receive this instance and
        /// EventArgs.Empty.
        /// </summary>
        protected void OnVariableChanged()
        {
            if (ChangeEvent != null)
            {
                ChangeEvent(this, EventArgs.Empty);
            }
        }

        public string Target
        {
            get
            {
                return _refferencebase.Target;
            }
            set
            {
                // The model is updated and PropertyChanged raised before ChangeEvent fires, so
                // handlers read the new Target.
                _refferencebase.Target = value;
                RaisePropertyChanged("Target");
                OnVariableChanged();
            }
        }
        public string Property
        {
            get
            {
                return _refferencebase.Property;
            }
            set
            {
                _refferencebase.Property = value;
                RaisePropertyChanged("Property");
                OnVariableChanged();
            }
        }

        public string Caption
        {
            get
            {
                return _refferencebase.Caption;
            }
            set
            {
                _refferencebase.Caption = value;
                RaisePropertyChanged("Caption");
            }
        }
        public string Explanation
        {
            get
            {
                return _refferencebase.Explanation;
            }
            set
            {
                _refferencebase.Explanation = value;
                RaisePropertyChanged("Explanation");
            }
        }
        public abstract string RefferenceViewModel { get; }

    }
}
