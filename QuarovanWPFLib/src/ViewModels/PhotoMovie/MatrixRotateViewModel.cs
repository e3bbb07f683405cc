/*
 * Wraps a MatrixRotate model element so a view can edit its Degree, its horizontal and vertical
 * center alignment, its center mode and its center point. Parse runs the base parsing, then keeps
 * the element as its typed model. Every property reads and writes through that model, so Parse
 * must succeed before any property is used. Setters raise PropertyChanged after storing the value.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using System;
using System.Windows;
using PointConverter = Quarovan.WPFLib.Common.PointConverter;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class MatrixRotateViewModel : ResourceViewModelBase
    {
        /// <summary>
        /// Null until Parse succeeds; it is the only store behind the properties.
        /// </summary>
        MatrixRotate _matrixrotate;

        public MatrixRotateViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(IBasicModelElement elm)
        {
            base.Parse(elm);
            _matrixrotate = elm as MatrixRotate;
            if (_matrixrotate == null)
            {
                // Reached when the element is not a MatrixRotate; the message carries the
                // element's full runtime type name.
                throw new PhotoMovieException(BasicErrorCode.CastFail, "(MatrixRotate):" + elm.GetType().FullName, this.GetType());
            }
        }
        public override string TargetControl
        {
            get { return "MatrixRotate"; }
        }

        public override string TargetModel
        {
            get { return "MatrixRotate"; }
        }
        [Converter(typeof(DoubleConverter))]
        public double Degree
        {
            get
            {
                return _matrixrotate.Degree;
            }
            set
            {
                _matrixrotate.Degree = value;
                RaisePropertyChanged("Degree");
            }
        }
        [Converter(typeof(ObjectAlignHorzConverter))]
        public ObjectAlignHorz CenterHorz
        {
            get
            {
                return _matrixrotate.CenterHorz;
            }
            set
            {
                _matrixrotate.CenterHorz = value;
                RaisePropertyChanged("CenterHorz");
            }
        }
        [Converter(typeof(ObjectAlignVertConverter))]
        public ObjectAlignVert CenterVert
        {
            get
            {
                return _matrixrotate.CenterVert;
            }
            set
            {
                _matrixrotate.CenterVert = value;
                RaisePropertyChanged("CenterVert");
            }
        }
        [Converter(typeof(EnumConverter<MatrixCenterMode>))]
        public MatrixCenterMode Mode
        {
            get
            {
                return _matrixrotate.Mode;
            }
            set
            {
                // Mode and CenterPoint skip both the write and the notification when the value is
                // unchanged. Degree and the alignment setters, by contrast, notify on every
                // assignment.
                if (_matrixrotate.Mode == value)
                {
                    return;
                }
                _matrixrotate.Mode = value;
                RaisePropertyChanged("Mode");
            }
        }
        [Converter(typeof(PointConverter))]
        public Point CenterPoint
        {
            get
            {
                return _matrixrotate.CenterPoint;
            }
            set
            {
                // Point is a struct, so == compares X and Y. Setting (10, 20) again over (10, 20)
                // returns here and raises nothing.
                if (_matrixrotate.CenterPoint == value)
                {
                    return;
                }
                _matrixrotate.CenterPoint = value;
                RaisePropertyChanged("CenterPoint");
            }
        }
    }

}
