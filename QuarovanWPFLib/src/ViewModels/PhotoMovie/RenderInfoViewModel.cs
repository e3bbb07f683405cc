/*
 * Holds a width, a height and a 4x4 design matrix as plain view-model state with change
 * notification, each tagged with the converter type its value goes through. Unlike the
 * model-backed view models, it attaches no model. Cloning, XML output, list recalculation and
 * AttachedModel all throw an invalid_operation exception instead.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using System.Xml;
using System.Xml.XPath;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie {
    /// <summary>
    /// $B%N!<%I$N(BViewModel
    /// </summary>
    public class RenderInfoViewModel : PencilViewModelBase {
        // Pencil$B$G4IM}$9$k$N$NB0@-(B
        private double     _width;		// $B2>A[GG$N@bL@(B
        /// <summary>
        /// These fields are the only storage; no model element mirrors them.
        /// </summary>
        private double     _height;		// $B2>A[GG$K$*$1$k3NHN%5%$%:(B
        private DesignMatrix4x4		_matrix;		// $B4p;u$NLL@Q(B

        /// <summary>
        /// Any caller that clones, outputs or recalculates pencil view models generically gets this
        /// exception for this type.
        /// </summary>
        protected override PencilViewModelBase CloneBody() {
            throw new PhotoMovieException(BasicErrorCode.invalid_operation, "Illegal Called", GetType());
        }
        protected override void OutputBody(IXPathNavigable dest, XmlDocument xmldoc) {
            throw new PhotoMovieException(BasicErrorCode.invalid_operation, "Illegal Called", GetType());
        }

        /// <summary>
        /// List$B$N:FGZNs(B
        /// </summary>
        public override void RecalcLists() {
            throw new PhotoMovieException(BasicErrorCode.invalid_operation, "Illegal Called", GetType());
        }

        public override object AttachedModel {
            get {
                // Throws even on read, so code that queries AttachedModel on every view model must
                // skip this one.
                throw new PhotoMovieException(BasicErrorCode.invalid_operation, "Illegal Called", GetType());
            }
        }

        /// <summary>
        /// $B2>A[GG$N@bL@(B
        /// </summary>
        [ConverterAttribute(typeof(DoubleConverter))]
        public double Width {
            get { return _width; }
            set {
                _width = value;
                RaisePropertyChanged("Width");
            }
        }

        /// <summary>
        /// $B2>A[GG$K$*$1$k3NHN%5%$%:(B
        /// </summary>
        [ConverterAttribute(typeof(DoubleConverter))]
        public double Height {
            get { return _height; }
            set {
                _height = value;
                RaisePropertyChanged("Height");
            }
        }

        /// <summary>
        /// $B2>A[GG$NJQ494p<}@5$N0Y7A(B
        /// </summary>
        [ConverterAttribute(typeof(Design4x4MatrixConverter))]
        public DesignMatrix4x4 Matrix {
            get { return _matrix; }
            set {
                // Stores the value as given and notifies; nothing else is recomputed.
                _matrix = value;
                RaisePropertyChanged("Matrix");
            }
        }
    }
}
