/*
 * Binds a boolean key frame model for editing through the untyped Value property inherited from
 * the key frame base. Parse must run first, since Value reads and writes the model field it sets.
 */
using System;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

using System.Windows;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class BoolKeyFrameViewModel : KeyFrameViewModelBase
    {
        private BoolKeyFrame _boolkeyframe;


        public BoolKeyFrameViewModel(ContextHandlerViewModel handler) : base(handler)
        {
        }


        protected override void Parse(KeyFrameBase elm)
        {
            base.Parse(elm);
            _boolkeyframe = elm as BoolKeyFrame;
            // A model of any other type stops here with a message built from "(BoolKeyFrame)"
            // followed by the actual type's full name.
            if (_boolkeyframe == null)
                throw new PhotoMovieException(BasicErrorCode.InternalError, "(BoolKeyFrame)" + elm.GetType().FullName, this.GetType());
        }


        public override string TargetControl
        {
            get { return "BoolKeyFrame"; }
        }

        public override string TargetModel
        {
            get { return "BoolKeyFrame"; }
        }

        public override string TargetAnimation
        {
            get { return "BoolAnimationViewModel"; }
        }


        [Converter(typeof(BoolConverter))]
        public override object Value
        {
            get { return _boolkeyframe.Value; }
            set
            {
                // Any value that is not a bool, null included, is dropped silently: the model
                // keeps its old value and no change is raised.
                if (value is bool)
                {
                    _boolkeyframe.Value = (bool)value;
                    this.RaisePropertyChanged("Value");
                }
            }
        }
    }
}
