/*
 * Binds a Visibility key frame model for editing through the untyped Value property from the key
 * frame base class. Parse checks the model type and must run before Value is read or written.
 */
using System;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

using System.Windows;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class VisibilityKeyFrameViewModel : KeyFrameViewModelBase
    {
        private VisibilityKeyFrame _visibilitykeyframe;


        public VisibilityKeyFrameViewModel(ContextHandlerViewModel handler) : base(handler)
        {
        }


        protected override void Parse(KeyFrameBase elm)
        {
            base.Parse(elm);
            _visibilitykeyframe = elm as VisibilityKeyFrame;
            // Any other key frame type throws, with "(VisibilityKeyFrame)" prefixed to the actual
            // type's full name.
            if (_visibilitykeyframe == null)
                throw new PhotoMovieException(BasicErrorCode.InternalError, "(VisibilityKeyFrame)" + elm.GetType().FullName, this.GetType());
        }


        public override string TargetControl
        {
            get { return "VisibilityKeyFrame"; }
        }

        public override string TargetModel
        {
            get { return "VisibilityKeyFrame"; }
        }

        public override string TargetAnimation
        {
            get { return "VisibilityAnimationViewModel"; }
        }


        [Converter(typeof(EnumConverter<Visibility>))]
        public override object Value
        {
            get { return _visibilitykeyframe.Value; }
            set
            {
                // Only a boxed Visibility is accepted; null, strings or integers leave the model
                // unchanged and raise no notification.
                if (value is Visibility)
                {
                    _visibilitykeyframe.Value = (Visibility)value;
                    this.RaisePropertyChanged("Value");
                }
            }
        }
    }
}
