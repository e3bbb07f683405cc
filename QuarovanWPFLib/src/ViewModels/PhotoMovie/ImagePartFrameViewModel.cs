/*
 * Binds one ImagePartFrame model element to the view. Parse accepts only that element type and
 * keeps it, and every property afterwards forwards its get and set straight to that element, so
 * the element is the only store of these values. Each setter writes first and then raises a change
 * notification under the property's own name. No property may be used before Parse has set the
 * element. TargetModel names the same model type the cast requires, while TargetControl is left
 * empty.
 */
using System.Windows;

using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie {
    /// <summary>
    /// ImagePartFrame$B$N(BViewModel
    /// </summary>
    public class ImagePartFrameViewModel : ResourceViewModelBase {
        /// <summary>
        /// Set only by Parse; stays null if Parse was never called or threw.
        /// </summary>
        private ImagePartFrame _imagepartframe = null;

        public ImagePartFrameViewModel(ContextHandlerViewModel handler)
            : base(handler) {
        }

        /// <summary>
        /// $B$3$N(BViewModel$B$NBP>HMWAG$NG=NO$rJ]<}(B
        /// </summary>
        protected override void Parse(IBasicModelElement elm) {
            // Runs before the type check, so the base has handled the element even when the cast
            // below fails.
            base.Parse(elm);

            _imagepartframe = elm as ImagePartFrame;
            if (_imagepartframe == null) {
                // The message is the fixed prefix "(ImagePartFrameViewModel)" followed by the full
                // name of the element's actual type.
                throw new PhotoMovieException(Common.BasicErrorCode.convert_type_failure, "(ImagePartFrameViewModel)" + elm.GetType().FullName,
                                              GetType());
            }
        }

        /// <summary>
        /// $B2hA|$N%j%=!<%9L>(B
        /// </summary>
        public string Source {
            get { return _imagepartframe.Source; }
            set {
                _imagepartframe.Source = value;
                RaisePropertyChanged("Source");
            }
        }

        /// <summary>
        /// $B%U%l!<%`$N?.G[%U%#!<%k%I(B
        /// </summary>
        public double[] CellSize {
            // Only assigning a whole array passes through this setter and notifies; editing
            // elements of the array in place raises nothing.
            get { return _imagepartframe.CellSize; }
            set {
                _imagepartframe.CellSize = value;
                RaisePropertyChanged("CellSize");
            }
        }

        /// <summary>
        /// $B%U%l!<%`$N2hA|$N3JG<J}8~(B
        /// </summary>
        public Common.EdgeParam FrameEdge {
            get { return _imagepartframe.FrameEdge; }
            set {
                _imagepartframe.FrameEdge = value;
                RaisePropertyChanged("FrameEdge");
            }
        }

        /// <summary>
        /// $B%U%l!<%`$N2hA|%U%#%C%HJ};0(B
        /// </summary>
        public Common.FrameStretch FrameType {
            get { return _imagepartframe.FrameType; }
            set {
                _imagepartframe.FrameType = value;
                RaisePropertyChanged("FrameType");
            }
        }

        /// <summary>
        /// $B%U%l!<%`$N2hA|%U%#%C%HJ};0(B
        /// </summary>
        public Thickness FrameWrap {
            get { return _imagepartframe.FrameWrap; }
            set {
                _imagepartframe.FrameWrap = value;
                RaisePropertyChanged("FrameWrap");
            }
        }

        /// <summary>
        /// $B%U%l!<%`$N2hA|$N%"%9%Z%/%HHf(B
        /// </summary>
        public double FrameSpacing {
            get { return _imagepartframe.FrameSpacing; }
            set {
                _imagepartframe.FrameSpacing = value;
                RaisePropertyChanged("FrameSpacing");
            }
        }

        /// <summary>
        /// $B%F%/%9%A%c$N4p=`E@$H%U%l!<%`$N3JG<CO%5%$%:$H$N2C;;(B
        /// </summary>
        public double Offset {
            get { return _imagepartframe.Offset; }
            set {
                _imagepartframe.Offset = value;
                RaisePropertyChanged("Offset");
            }
        }

        /// <summary>
        /// $B%-%c%C%=%e$N%0%j%C%I%5%$%:(B
        /// </summary>
        public double SizeCap {
            get { return _imagepartframe.SizeCap; }
            set {
                _imagepartframe.SizeCap = value;
                RaisePropertyChanged("SizeCap");
            }
        }

        /// <summary>
        /// $B%U%l!<%`%5%$%:$r2hA|%5%$%:$KCf1{G[CV(B
        /// </summary>
        public bool AutoFit {
            get { return _imagepartframe.AutoFit; }
            set {
                // Written to the model before notifying, as with every property here, so bound
                // views see the stored value when they reread it.
                _imagepartframe.AutoFit = value;
                RaisePropertyChanged("AutoFit");
            }
        }

        public override string TargetModel {
            // Same name as the model type Parse casts to.
            get { return "ImagePartFrame"; }
        }

        public override string TargetControl {
            // Empty: this resource names no control of its own.
            get { return string.Empty; }
        }
    }
}
