/*
 * Wraps a MatrixProjection model element so a view can edit its three rotation angles and its
 * global and local X, Y and Z offsets. Parse first runs the base parsing, then keeps the element
 * as its typed model, and every property reads from and writes straight into that model. Each
 * setter stores the value and then raises PropertyChanged with the property's name. There is no
 * check for an unchanged value, so assigning the same number still notifies. The properties
 * dereference the stored model, so Parse must have succeeded before any of them is used.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class MatrixProjectionViewModel : ResourceViewModelBase
    {
        /// <summary>
        /// Typed reference to the element given to Parse. It stays null until Parse succeeds and is
        /// the only store behind the properties.
        /// </summary>
        MatrixProjection _matrixprojection;

        public MatrixProjectionViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(IBasicModelElement elm)
        {
            base.Parse(elm);
            // The as cast yields null for any other element type. The next check turns that into a
            // CastFail PhotoMovieException whose message is "(MatrixProjection):" followed by the
            // element's full runtime type name.
            _matrixprojection = elm as MatrixProjection;
            if (_matrixprojection == null)
            {
                throw new PhotoMovieException(BasicErrorCode.CastFail, "(MatrixProjection):" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetControl
        {
            get { return "MatrixProjection"; }
        }

        public override string TargetModel
        {
            get { return "MatrixProjection"; }
        }
        /// <summary>
        /// The Converter attribute associates each numeric property with DoubleConverter; the
        /// setter passes the value to the model unchanged.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double RotationX
        {
            get
            {
                return _matrixprojection.RotationX;
            }
            set
            {
                _matrixprojection.RotationX = value;
                RaisePropertyChanged("RotationX");
            }
        }
        [Converter(typeof(DoubleConverter))]
        public double RotationY
        {
            get
            {
                return _matrixprojection.RotationY;
            }
            set
            {
                _matrixprojection.RotationY = value;
                RaisePropertyChanged("RotationY");
            }
        }
        [Converter(typeof(DoubleConverter))]
        public double RotationZ
        {
            get
            {
                return _matrixprojection.RotationZ;
            }
            set
            {
                _matrixprojection.RotationZ = value;
                RaisePropertyChanged("RotationZ");
            }
        }
        /// <summary>
        /// Global offsets are held separately from the local offsets below. This class only
        /// forwards them and does not combine the two sets.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double GlobalOffsetX
        {
            get
            {
                return _matrixprojection.GlobalOffsetX;
            }
            set
            {
                _matrixprojection.GlobalOffsetX = value;
                RaisePropertyChanged("GlobalOffsetX");
            }
        }
        [Converter(typeof(DoubleConverter))]
        public double GlobalOffsetY
        {
            get
            {
                return _matrixprojection.GlobalOffsetY;
            }
            set
            {
                _matrixprojection.GlobalOffsetY = value;
                RaisePropertyChanged("GlobalOffsetY");
            }
        }
        [Converter(typeof(DoubleConverter))]
        public double GlobalOffsetZ
        {
            get
            {
                return _matrixprojection.GlobalOffsetZ;
            }
            set
            {
                _matrixprojection.GlobalOffsetZ = value;
                RaisePropertyChanged("GlobalOffsetZ");
            }
        }
        [Converter(typeof(DoubleConverter))]
        public double LocalOffsetX
        {
            get
            {
                return _matrixprojection.LocalOffsetX;
            }
            set
            {
                _matrixprojection.LocalOffsetX = value;
                RaisePropertyChanged("LocalOffsetX");
            }
        }
        [Converter(typeof(DoubleConverter))]
        public double LocalOffsetY
        {
            get
            {
                return _matrixprojection.LocalOffsetY;
            }
            set
            {
                _matrixprojection.LocalOffsetY = value;
                RaisePropertyChanged("LocalOffsetY");
            }
        }
        [Converter(typeof(DoubleConverter))]
        public double LocalOffsetZ
        {
            get
            {
                return _matrixprojection.LocalOffsetZ;
            }
            set
            {
                _matrixprojection.LocalOffsetZ = value;
                RaisePropertyChanged("LocalOffsetZ");
            }
        }
    }
}
