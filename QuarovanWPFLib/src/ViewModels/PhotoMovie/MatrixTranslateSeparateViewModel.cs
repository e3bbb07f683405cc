/*
 * Wraps a MatrixTranslateSeparate model element so a view can edit translation along X, Y and Z as
 * three separate numbers. Parse runs the base parsing and keeps the element as its typed model.
 * Each property reads and writes through that model, so Parse must succeed first.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class MatrixTranslateSeparateViewModel : ResourceViewModelBase
    {
        /// <summary>
        /// Null until Parse succeeds.
        /// </summary>
        MatrixTranslateSeparate _matrixtranslate;

        public MatrixTranslateSeparateViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(IBasicModelElement elm)
        {
            base.Parse(elm);
            _matrixtranslate = elm as MatrixTranslateSeparate;
            if (_matrixtranslate == null)
            {
                // Thrown when the element is of another type; the message carries its full type
                // name.
                throw new PhotoMovieException(BasicErrorCode.CastFail, "(MatrixTranslateSeparate):" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetControl
        {
            get { return "MatrixTranslateSeparate"; }
        }

        public override string TargetModel
        {
            get { return "MatrixTranslateSeparate"; }
        }

        /// <summary>
        /// Every assignment writes the model and raises PropertyChanged, even when the value is
        /// unchanged; no axis limits are applied.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double TranslateX
        {
            get
            {
                return _matrixtranslate.TranslateX;
            }
            set
            {
                _matrixtranslate.TranslateX = value;
                RaisePropertyChanged("TranslateX");
            }
        }
        [Converter(typeof(DoubleConverter))]
        public double TranslateY
        {
            get
            {
                return _matrixtranslate.TranslateY;
            }
            set
            {
                _matrixtranslate.TranslateY = value;
                RaisePropertyChanged("TranslateY");
            }
        }
        [Converter(typeof(DoubleConverter))]
        public double TranslateZ
        {
            get
            {
                return _matrixtranslate.TranslateZ;
            }
            set
            {
                _matrixtranslate.TranslateZ = value;
                RaisePropertyChanged("TranslateZ");
            }
        }
    }
}
