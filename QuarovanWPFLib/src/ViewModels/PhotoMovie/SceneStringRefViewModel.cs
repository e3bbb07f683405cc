/*
 * Shows a scene-level string held in a SceneStringRef model and mirrors it into a linked
 * StringRefViewModel. The model is bound by Parse, and a target is bound by one of two methods.
 * AttachTarget overwrites the target's value with this one, while InitializeByTarget takes the
 * target's value. Once linked, each assignment to Value updates the model and then the target.
 */
using System;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    //=========================================================================
    /// <summary>
    /// SceneStringRefViewModel class
    /// Text animation
    /// </summary>
    public class SceneStringRefViewModel : ResourceViewModelBase, IRefferenceVariableViewModel
    {
        /// <summary>
        /// Null until Parse binds it; Value dereferences it in both directions.
        /// </summary>
        private SceneStringRef _stringref;
        /// <summary>
        /// Null until a target is linked; Caption and Explanation read through it unchecked.
        /// </summary>
        private StringRefViewModel _targetvariable;

        // constructor
        public SceneStringRefViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
            _targetvariable = null;
        }

        // Called by model
        protected override void Parse(IBasicModelElement elm)
        {
            // The base parse comes before the type check, so a wrong element type throws
            // InvalidType after base processing.
            base.Parse(elm);
            _stringref = elm as SceneStringRef;

            if (_stringref == null)
                throw new PhotoMovieException(BasicErrorCode.InvalidType, "(StringRef):" + elm.GetType().FullName, GetType());
        }

        /// <summary>
        /// Connect to target IVictim
        /// </summary>
        public void AttachTarget(IDefineVariableViewModel target)
        {
            if (target == null)
                throw new PhotoMovieException(BasicErrorCode.ParameterNull, "target", GetType());

            StringRefViewModel stringref = target as StringRefViewModel;
            if (stringref == null)
                throw new PhotoMovieException(BasicErrorCode.InvalidType, "(StringRefViewModel)" + target.GetType().FullName, GetType());

            // The setter sends this value to the target. For example, with "B" here and "A" in the
            // target, the target ends with "B".
            TargetVariable = stringref;
            // An empty name is the INotifyPropertyChanged signal that every property changed, so
            // bindings also refresh Caption and Explanation.
            RaisePropertyChanged(String.Empty);
        }

        /// <summary>
        /// Connect to target IVictim
        /// </summary>
        public void InitializeByTarget(IDefineVariableViewModel target)
        {
            if (target == null)
                throw new PhotoMovieException(BasicErrorCode.ParameterNull, "target", GetType());

            StringRefViewModel stringref = target as StringRefViewModel;
            if (stringref == null)
                throw new PhotoMovieException(BasicErrorCode.InvalidType, "(ImageVariableViewModel)" + target.GetType().FullName, GetType());

            // This is copied while the field still points at the earlier target, if any. With "A"
            // in the target, Value becomes "A" here without writing "A" back into the new target.
            Value = stringref.Value;
            // Assigning the field rather than TargetVariable avoids the setter's push into the
            // target.
            _targetvariable = stringref;
            RaisePropertyChanged(String.Empty);
        }

        /// <summary>
        /// Get string form of target model
        /// Only for type, not instance
        /// </summary>
        public override string TargetModel { get { return "SceneStringRef"; } }

        /// <summary>
        /// Get string form of target control
        /// Only for type, not instance
        /// </summary>
        public override string TargetControl { get { return "SceneStringRefControl"; } }

        /// <summary>
        /// Get Target IVictim
        /// </summary>
        public StringRefViewModel TargetVariable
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
        public String Value
        {
            get { return _stringref.Value; }
            set
            {
                // A null string is stored and passed on unchanged, since nothing here checks it.
                _stringref.Value = value;
                if (TargetVariable != null)
                    TargetVariable.Value = value;
                // The notification is raised only after both the model and the target hold the new
                // string.
                RaisePropertyChanged("Value");
            }
        }

        // Caption String
        public String Caption { get { return _targetvariable.Caption; } }

        // Explanation String
        public String Explanation { get { return _targetvariable.Explanation; } }
    }
}
