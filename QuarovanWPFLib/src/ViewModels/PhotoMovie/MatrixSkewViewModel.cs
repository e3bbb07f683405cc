/*
 * Wraps a MatrixSkew model element so a view can edit horizontal and vertical skew amounts and the
 * horizontal and vertical center alignment. Parse runs the base parsing and keeps the element as
 * its typed model. The properties all read and write through that model, so Parse must succeed
 * before any of them is used.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class MatrixSkewViewModel : ResourceViewModelBase
    {
        /// <summary>
        /// Null until Parse succeeds.
        /// </summary>
        MatrixSkew _matrixskew;

        public MatrixSkewViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(IBasicModelElement elm)
        {
            base.Parse(elm);
            _matrixskew = elm as MatrixSkew;
            if (_matrixskew == null)
            {
                // A failed cast reports CastFail with the element's full runtime type name.
                throw new PhotoMovieException(BasicErrorCode.CastFail, "(MatrixSkew):" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetControl
        {
            get { return "MatrixSkew"; }
        }

        public override string TargetModel
        {
            get { return "MatrixSkew"; }
        }

        /// <summary>
        /// Setters store the value and raise PropertyChanged on every assignment; the numbers reach
        /// the model without range checks.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double SkewHorz
        {
            get
            {
                return _matrixskew.SkewHorz;
            }
            set
            {
                _matrixskew.SkewHorz = value;
                RaisePropertyChanged("SkewHorz");
            }
        }
        [Converter(typeof(DoubleConverter))]
        public double SkewVert
        {
            get
            {
                return _matrixskew.SkewVert;
            }
            set
            {
                _matrixskew.SkewVert = value;
                RaisePropertyChanged("SkewVert");
            }
        }
        /// <summary>
        /// The center alignment is forwarded as the enum value, with its own converter type named
        /// in the attribute.
        /// </summary>
        [Converter(typeof(ObjectAlignHorzConverter))]
        public ObjectAlignHorz CenterHorz
        {
            get
            {
                return _matrixskew.CenterHorz;
            }
            set
            {
                _matrixskew.CenterHorz = value;
                RaisePropertyChanged("CenterHorz");
            }
        }
        [Converter(typeof(ObjectAlignVertConverter))]
        public ObjectAlignVert CenterVert
        {
            get
            {
                return _matrixskew.CenterVert;
            }
            set
            {
                _matrixskew.CenterVert = value;
                RaisePropertyChanged("CenterVert");
            }
        }
 }
}
