/*
 * Wraps a MatrixSkewAngle model element so a view can edit horizontal and vertical skew angles and
 * the horizontal and vertical center alignment. Parse runs the base parsing and keeps the element
 * as its typed model. Every property reads and writes through that model, so Parse must succeed
 * first. Unlike the rotate and scale view models, it has no Mode or CenterPoint property.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class MatrixSkewAngleViewModel : ResourceViewModelBase
    {
        /// <summary>
        /// Null until Parse succeeds.
        /// </summary>
        MatrixSkewAngle _matrixskewangle;

        public MatrixSkewAngleViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(IBasicModelElement elm)
        {
            base.Parse(elm);
            _matrixskewangle = elm as MatrixSkewAngle;
            if (_matrixskewangle == null)
            {
                // Thrown for any element that is not a MatrixSkewAngle; the message ends with the
                // actual full type name.
                throw new PhotoMovieException(BasicErrorCode.CastFail, "(MatrixSkew):" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetControl
        {
            get { return "MatrixSkewAngle"; }
        }

        public override string TargetModel
        {
            get { return "MatrixSkewAngle"; }
        }
        /// <summary>
        /// Each setter writes the value and notifies on every assignment, with no equality check.
        /// Setting an unchanged angle therefore still raises PropertyChanged.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double SkewAngleHorz
        {
            get
            {
                return _matrixskewangle.SkewAngleHorz;
            }
            set
            {
                _matrixskewangle.SkewAngleHorz = value;
                RaisePropertyChanged("SkewAngleHorz");
            }
        }
        [Converter(typeof(DoubleConverter))]
        public double SkewAngleVert
        {
            get
            {
                return _matrixskewangle.SkewAngleVert;
            }
            set
            {
                _matrixskewangle.SkewAngleVert = value;
                RaisePropertyChanged("SkewAngleVert");
            }
        }
        [Converter(typeof(ObjectAlignHorzConverter))]
        public ObjectAlignHorz CenterHorz
        {
            get
            {
                return _matrixskewangle.CenterHorz;
            }
            set
            {
                _matrixskewangle.CenterHorz = value;
                RaisePropertyChanged("CenterHorz");
            }
        }
        [Converter(typeof(ObjectAlignVertConverter))]
        public ObjectAlignVert CenterVert
        {
            get
            {
                return _matrixskewangle.CenterVert;
            }
            set
            {
                _matrixskewangle.CenterVert = value;
                RaisePropertyChanged("CenterVert");
            }
        }

    }
}
