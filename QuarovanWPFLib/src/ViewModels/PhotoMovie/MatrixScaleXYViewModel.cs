/*
 * Wraps a MatrixScaleXY model element so a view can edit its scale as one Point holding the X and
 * Y factors, along with the center alignment, center mode and center point. Parse runs the base
 * parsing and keeps the element as its typed model. All properties read and write through that
 * model, so Parse must succeed first. Setters store the value and then raise PropertyChanged.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using System;
using System.Windows;
using PointConverter = Quarovan.WPFLib.Common.PointConverter;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class MatrixScaleXYViewModel : ResourceViewModelBase
    {
        /// <summary>
        /// Null until Parse succeeds; it is the single object behind every property.
        /// </summary>
        MatrixScaleXY _matrixscalexy;

        public MatrixScaleXYViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(IBasicModelElement elm)
        {
            base.Parse(elm);
            _matrixscalexy = elm as MatrixScaleXY;
            if (_matrixscalexy == null)
            {
                // The message pairs the expected type with the actual full type name of the
                // element.
                throw new PhotoMovieException(BasicErrorCode.CastFail, "(MatrixScaleXY):" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetControl
        {
            get { return "MatrixScaleXY"; }
        }

        public override string TargetModel
        {
            get { return "MatrixScaleXY"; }
        }

        /// <summary>
        /// Both factors travel in one Point, so changing only X still replaces the whole value.
        /// Each assignment raises one notification for ScaleXY, even when the point is unchanged.
        /// </summary>
        [Converter(typeof(PointConverter))]
        public Point ScaleXY
        {
            get
            {
                return _matrixscalexy.ScaleXY;
            }
            set
            {
                _matrixscalexy.ScaleXY = value;
                RaisePropertyChanged("ScaleXY");
            }
        }
        [Converter(typeof(ObjectAlignHorzConverter))]
        public ObjectAlignHorz CenterHorz
        {
            get
            {
                return _matrixscalexy.CenterHorz;
            }
            set
            {
                _matrixscalexy.CenterHorz = value;
                RaisePropertyChanged("CenterHorz");
            }
        }
        [Converter(typeof(ObjectAlignVertConverter))]
        public ObjectAlignVert CenterVert
        {
            get
            {
                return _matrixscalexy.CenterVert;
            }
            set
            {
                _matrixscalexy.CenterVert = value;
                RaisePropertyChanged("CenterVert");
            }
        }
        [Converter(typeof(EnumConverter<MatrixCenterMode>))]
        public MatrixCenterMode Mode
        {
            get
            {
                return _matrixscalexy.Mode;
            }
            set
            {
                // Only Mode and CenterPoint return early on an equal value, so only they suppress
                // redundant notifications.
                if (_matrixscalexy.Mode == value)
                {
                    return;
                }
                _matrixscalexy.Mode = value;
                RaisePropertyChanged("Mode");
            }
        }
        [Converter(typeof(PointConverter))]
        public Point CenterPoint
        {
            get
            {
                return _matrixscalexy.CenterPoint;
            }
            set
            {
                if (_matrixscalexy.CenterPoint == value)
                {
                    return;
                }
                _matrixscalexy.CenterPoint = value;
                RaisePropertyChanged("CenterPoint");
            }
        }
    }
}
