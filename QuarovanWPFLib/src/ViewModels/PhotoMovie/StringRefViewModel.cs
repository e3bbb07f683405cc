/*
 * Reference view model for a StringRef element that adds an editable string Value. Parse first
 * runs the base parsing, which requires a RefferenceBase, and then requires a StringRef. The
 * element must therefore satisfy both casts.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class StringRefViewModel : RefferenceViewModelBase
    {
        StringRef _stringref;

        public StringRefViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(IBasicModelElement elm)
        {
            base.Parse(elm);
            _stringref = elm as StringRef;
            if (_stringref == null)
            {
                throw new PhotoMovieException(BasicErrorCode.CastFail, "(StringRef)" + elm.GetType().FullName, this.GetType());
            }
        }
        public override string TargetModel
        {
            get { return ""; }
        }

        public override string TargetControl
        {
            get { return ""; }
        }

        /// <summary>
        /// Names the view model associated with this reference as plain text.
        /// </summary>
        public override string RefferenceViewModel
        {
            get { return "SceneStringRefViewModel"; }
        }

        public string Value
        {
            get
            {
                return _stringref.Value;
            }
            // Like Target and Property in the base, setting Value raises PropertyChanged and then
            // ChangeEvent.
            set
            {
                _stringref.Value = value;
                RaisePropertyChanged("Value");
                OnVariableChanged();
            }
        }
    }

}
