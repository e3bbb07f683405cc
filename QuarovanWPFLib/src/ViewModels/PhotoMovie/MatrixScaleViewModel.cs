/*
 * Wraps a MatrixScale model element so a view can edit one uniform scale factor along with the
 * center settings: horizontal and vertical alignment, center mode and center point. Parse runs the
 * base parsing, then keeps the element as its typed model. Every property reads and writes through
 * that model, so Parse must succeed before any property is used.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using System;
using System.Windows;
using PointConverter = Quarovan.WPFLib.Common.PointConverter;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class MatrixScaleViewModel : ResourceViewModelBase
    {
        /// <summary>
        /// Stays null until Parse succeeds.
        /// </summary>
        MatrixScale _matrixscale;

        public MatrixScaleViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(IBasicModelElement elm)
        {
            base.Parse(elm);
            // A failed cast throws a CastFail PhotoMovieException carrying the element's full
            // runtime type name.
            _matrixscale = elm as MatrixScale;
            if (_matrixscale == null)
            {
                throw new PhotoMovieException(BasicErrorCode.CastFail, "(MatrixScale):" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetControl
        {
            get { return "MatrixScale"; }
        }

        public override string TargetModel
        {
            get { return "MatrixScale"; }
        }

        /// <summary>
        /// A single value here, unlike the separate X and Y factors of the other scale view models.
        /// It is forwarded without range checks and notifies on every assignment.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Scale
        {
            get
            {
                return _matrixscale.Scale;
            }
            set
            {
                _matrixscale.Scale = value;
                RaisePropertyChanged("Scale");
            }
        }
        [Converter(typeof(ObjectAlignHorzConverter))]
        public ObjectAlignHorz CenterHorz
        {
            get
            {
                return _matrixscale.CenterHorz;
            }
            set
            {
                _matrixscale.CenterHorz = value;
                RaisePropertyChanged("CenterHorz");
            }
        }
        [Converter(typeof(ObjectAlignVertConverter))]
        public ObjectAlignVert CenterVert
        {
            get
            {
                return _matrixscale.CenterVert;
            }
            set
            {
                _matrixscale.CenterVert = value;
                RaisePropertyChanged("CenterVert");
            }
        }
        [Converter(typeof(EnumConverter<MatrixCenterMode>))]
        public MatrixCenterMode Mode
        {
            get
            {
                return _matrixscale.Mode;
            }
            set
            {
                // Equal values return without writing or notifying, so only real changes of Mode
                // raise PropertyChanged.
                if (_matrixscale.Mode == value)
                {
                    return;
                }
                _matrixscale.Mode = value;
                RaisePropertyChanged("Mode");
            }
        }
        [Converter(typeof(PointConverter))]
        public Point CenterPoint
        {
            get
            {
                return _matrixscale.CenterPoint;
            }
            set
            {
                // The same early return applies to the point, compared on both X and Y.
                if (_matrixscale.CenterPoint == value)
                {
                    return;
                }
                _matrixscale.CenterPoint = value;
                RaisePropertyChanged("CenterPoint");
            }
        }
    }


}
