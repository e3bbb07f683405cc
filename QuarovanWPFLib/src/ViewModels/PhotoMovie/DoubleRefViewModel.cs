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
    /// DoubleRefViewModel class
    /// </summary>
    public class DoubleRefViewModel : RefferenceViewModelBase
    {
        /// <summary>
        /// Holds the model cast in Parse; Value reads and writes it directly, so Value must not be
        /// touched before Parse has run.
        /// </summary>
        private DoubleRef _doubleref;

        // constructor
        public DoubleRefViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        // Called by model
        protected override void Parse(IBasicModelElement elm)
        {
            // The base is parsed before the type check, so a wrong element type throws only after
            // the base has taken it in.
            base.Parse(elm);
            _doubleref = elm as DoubleRef;
            if (_doubleref == null)
                throw new PhotoMovieException(BasicErrorCode.InvalidType, "(DoubleRef)" + elm.GetType().FullName, GetType());
        }

        /// <summary>
        /// Get string form of target model
        /// Only for type, not instance
        /// </summary>
        public override string TargetModel { get { return ""; } }

        /// <summary>
        /// Get string form of target control
        /// Only for type, not instance
        /// </summary>
        public override string TargetControl { get { return ""; } }

        //---------------------------------------------------------------------
        // Property

        /// <summary>
        /// Get string form of viewmodel
        /// Only for type, not instance
        /// </summary>
        public override string RefferenceViewModel { get { return "SceneDoubleRefViewModel"; } }

        /// <summary>
        /// Value
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Value
        {
            // Reading or writing Value before Parse throws, because _doubleref is still null.
            get { return _doubleref.Value; }
            // The model is written first, then the UI is told, then variable listeners run, so any
            // handler already sees the new value.
            set { _doubleref.Value = value; RaisePropertyChanged("Value"); OnVariableChanged(); }
        }
    }
}
