/*
 * Wraps a MatrixScaleSeparate model element so a view can edit separate X and Y scale factors
 * together with the center settings: horizontal and vertical alignment, center mode and center
 * point. Parse runs the base parsing and then keeps the element as its typed model. Every property
 * reads and writes through that model, so Parse must succeed first. Setters store the value and
 * then raise PropertyChanged with the property's name.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using System;
using System.Windows;
using PointConverter = Quarovan.WPFLib.Common.PointConverter;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class MatrixScaleSeparateViewModel : ResourceViewModelBase
    {
        /// <summary>
        /// Null until Parse succeeds; it is the single object every property reads and writes.
        /// </summary>
        MatrixScaleSeparate _matrixscale;

        public MatrixScaleSeparateViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(IBasicModelElement elm)
        {
            base.Parse(elm);
            _matrixscale = elm as MatrixScaleSeparate;
            if (_matrixscale == null)
            {
                // Thrown when the element is of another type; the message names the expected type
                // and the actual full type name.
                throw new PhotoMovieException(BasicErrorCode.CastFail, "(MatrixScaleSeparate):" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetControl
        {
            get { return "MatrixScaleSeparate"; }
        }

        public override string TargetModel
        {
            get { return "MatrixScaleSeparate"; }
        }
        /// <summary>
        /// ScaleX and ScaleY are forwarded unchanged; nothing here limits their range or rejects
        /// zero or negative factors.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double ScaleX
        {
            get
            {
                return _matrixscale.ScaleX;
            }
            set
            {
                _matrixscale.ScaleX = value;
                RaisePropertyChanged("ScaleX");
            }
        }
        [Converter(typeof(DoubleConverter))]
        public double ScaleY
        {
            get
            {
                return _matrixscale.ScaleY;
            }
            set
            {
                _matrixscale.ScaleY = value;
                RaisePropertyChanged("ScaleY");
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
                // Returning early on an equal value means rebinding the same Mode raises no
                // PropertyChanged. The scale and alignment setters notify on every assignment.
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
                // Point == compares both coordinates, so only a change in X or Y is written and
                // announced.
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
