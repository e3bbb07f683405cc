/*
 * Wraps a MatrixTranslate model element so a view can edit its translation as a single Point.
 * Parse runs the base parsing and keeps the element as its typed model, which the property reads
 * and writes, so Parse must succeed first.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using System;
using System.Windows;
using PointConverter = Quarovan.WPFLib.Common.PointConverter;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class MatrixTranslateViewModel : ResourceViewModelBase
    {
        MatrixTranslate _matrixtranslate;

        public MatrixTranslateViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(IBasicModelElement elm)
        {
            base.Parse(elm);
            _matrixtranslate = elm as MatrixTranslate;
            if (_matrixtranslate == null)
            {
                // Reached when the element is not a MatrixTranslate; the message names the actual
                // full type.
                throw new PhotoMovieException(BasicErrorCode.CastFail, "(MatrixTranslate):" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetControl
        {
            get { return "MatrixTranslate"; }
        }

        public override string TargetModel
        {
            get { return "MatrixTranslate"; }
        }

        /// <summary>
        /// X and Y travel together, so any assignment replaces both. It raises one notification,
        /// without an equality check.
        /// </summary>
        [Converter(typeof(PointConverter))]
        public Point Translate
        {
            get
            {
                return _matrixtranslate.Translate;
            }
            set
            {
                _matrixtranslate.Translate = value;
                RaisePropertyChanged("Translate");
            }
        }
    }

}
