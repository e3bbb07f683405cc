/*
 * Shows a scene-level double held in a SceneDoubleRef model and keeps it in step with a linked
 * DoubleRefViewModel. Parse must run first, because Value reads and writes the model. A target is
 * then linked in one of two ways. AttachTarget pushes this value into the target, and
 * InitializeByTarget pulls the target's value in. After either one, every write to Value reaches
 * the model and then the target.
 */
using System;
using System.ComponentModel;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using DoubleConverter = Quarovan.WPFLib.Common.DoubleConverter;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    //=========================================================================
    /// <summary>
    /// SceneDoubleRefViewModel class
    /// Text animation
    /// </summary>
    public class SceneDoubleRefViewModel : ResourceViewModelBase, IRefferenceVariableViewModel
    {
        /// <summary>
        /// Bound by Parse and null before it, so Value must not be used until Parse has run.
        /// </summary>
        private SceneDoubleRef _doubleref;
        /// <summary>
        /// Stays null until AttachTarget or InitializeByTarget runs; Caption and Explanation read
        /// through it with no null check.
        /// </summary>
        private DoubleRefViewModel _targetvariable;

        // constructor
        public SceneDoubleRefViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
            _targetvariable = null;
        }

        // Called by model
        protected override void Parse(IBasicModelElement elm)
        {
            // Base parsing runs before the cast, so an element that is not a SceneDoubleRef fails
            // with InvalidType only after the base has seen it.
            base.Parse(elm);
            _doubleref = elm as SceneDoubleRef;

            if (_doubleref == null)
                throw new PhotoMovieException(BasicErrorCode.InvalidType, "(StringRef):" + elm.GetType().FullName, GetType());
        }

        /// <summary>
        /// Connect to target IVictim
        /// </summary>
        public void AttachTarget(IDefineVariableViewModel target)
        {
            if (target == null)
                throw new PhotoMovieException(BasicErrorCode.ParameterNull, "target", GetType());

            DoubleRefViewModel doubleref = target as DoubleRefViewModel;
            if (doubleref == null)
                throw new PhotoMovieException(BasicErrorCode.InvalidType, "(StringRefViewModel)" + target.GetType().FullName, GetType());

            // The setter copies this object's value into the target. With 2.5 here and 1.0 in the
            // target, the target ends at 2.5.
            TargetVariable = doubleref;
            // An empty name is the INotifyPropertyChanged convention for all properties, so
            // bindings also re-read Caption and Explanation from the new target.
            RaisePropertyChanged(String.Empty);
        }

        // Connect Variable
        public void InitializeByTarget(IDefineVariableViewModel target)
        {
            if (target == null)
                throw new PhotoMovieException(BasicErrorCode.ParameterNull, "target", GetType());

            DoubleRefViewModel doubleref = target as DoubleRefViewModel;
            if (doubleref == null)
                throw new PhotoMovieException(BasicErrorCode.InvalidType, "(ImageVariableViewModel)" + target.GetType().FullName, GetType());

            // This must run before the link is set. With 1.0 in the target, Value becomes 1.0
            // here, and the setter can only reach the previously linked target, if any. So the new
            // target's own Value setter, which raises its change events, is not called.
            Value = doubleref.Value;
            // This sets the field directly, not TargetVariable, so the setter's push back into the
            // target is skipped.
            _targetvariable = doubleref;
            RaisePropertyChanged(String.Empty);
        }


        /// <summary>
        /// Get string form of target model
        /// Only for type, not instance
        /// </summary>
        public override string TargetModel { get { return "SceneDoubleRef"; } }

        /// <summary>
        /// Get string form of target control
        /// Only for type, not instance
        /// </summary>
        public override string TargetControl { get { return "SceneDoubleRefControl"; } }

        /// <summary>
        /// Get Target IVictim
        /// </summary>
        public DoubleRefViewModel TargetVariable
        {
            get { return _targetvariable; }
            private set
            {
                _targetvariable = value;
                if (_targetvariable != null)
                    _targetvariable.Value = Value;
            }
        }

        /// <summary>
        /// Value
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Value
        {
            get { return _doubleref.Value; }
            set
            {
                // The model is written first, then the target, then the notification, so listeners
                // on this object find both sides already equal.
                _doubleref.Value = value;
                if (TargetVariable != null)
                    TargetVariable.Value = value;
                RaisePropertyChanged("Value");
            }
        }

        // Caption String
        public String Caption { get { return _targetvariable.Caption; } }

        // Explanation String
        public String Explanation { get { return _targetvariable.Explanation; } }
    }
}
