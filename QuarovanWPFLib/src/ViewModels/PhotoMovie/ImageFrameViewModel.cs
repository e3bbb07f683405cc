/*
 * Exposes one image-frame model element to data binding. Parse checks that the attached element is
 * an ImageFrame and keeps it. Every property then reads from and writes to that element directly,
 * keeping no copy of its own. Each setter writes the model first and then raises a change
 * notification with the property's name, so listeners that reread the getter see the new value.
 * Parse must run before any property is touched, since all of them dereference the stored element.
 */
using System.Windows;

using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie {
    /// <summary>
    /// ImageFrame$B$N(BViewModel
    /// </summary>
    public class ImageFrameViewModel : ResourceViewModelBase {
        /// <summary>
        /// Null until Parse succeeds; any property access before that dereferences null.
        /// </summary>
        private Model.PhotoMovie.ImageFrame _imageframe = null;

        public ImageFrameViewModel(ContextHandlerViewModel handler)
            : base(handler) {
        }

        /// <summary>
        /// $B$3$N(BViewModel$B$NBP>HMWAG$NG=NO$rJ]<}(B
        /// </summary>
        protected override void Parse(IBasicModelElement elm) {
            // Base parsing runs before the type check, so when the cast below fails the base has
            // already processed the element.
            base.Parse(elm);

            // 'as' gives null instead of throwing for another element type; the check turns that
            // into a convert_type_failure exception naming the element's actual runtime type.
            _imageframe = elm as Model.PhotoMovie.ImageFrame;
            if (_imageframe == null) {
                throw new PhotoMovieException(Common.BasicErrorCode.convert_type_failure, "(ImageFrame)" + elm.GetType().FullName,
                                              GetType());
            }
        }

        /// <summary>
        /// $B2hA|$N%j%=!<%9L>(B
        /// </summary>
        public string Source {
            get { return _imageframe.Source; }
            set {
                _imageframe.Source = value;
                RaisePropertyChanged("Source");
            }
        }

        /// <summary>
        /// $B%U%l!<%`$N?.G[%U%#!<%k%I(B
        /// </summary>
        public double[] CellWidth {
            // Only assigning a new array goes through this setter and raises a notification;
            // changing elements of the returned array in place does not.
            get { return _imageframe.CellWidth; }
            set {
                _imageframe.CellWidth = value;
                RaisePropertyChanged("CellWidth");
            }
        }

        /// <summary>
        /// $B%U%l!<%`$N?.G[%U%#!<%k%I(B
        /// </summary>
        public double[] CellHeight {
            get { return _imageframe.CellHeight; }
            set {
                _imageframe.CellHeight = value;
                RaisePropertyChanged("CellHeight");
            }
        }

        /// <summary>
        /// $B%U%l!<%`$N2hA|%U%#%C%HJ};0(B
        /// </summary>
        public Common.FrameStretch FrameType {
            get { return _imageframe.FrameType; }
            set {
                _imageframe.FrameType = value;
                RaisePropertyChanged("FrameType");
            }
        }

        /// <summary>
        /// $B%U%l!<%`$N2hA|%U%#%C%HJ};0(B
        /// </summary>
        public Thickness FrameWrap {
            get { return _imageframe.FrameWrap; }
            set {
                _imageframe.FrameWrap = value;
                RaisePropertyChanged("FrameWrap");
            }
        }

        /// <summary>
        /// $B%U%l!<%`$N2hA|$N%"%9%Z%/%HHf(B(Horizontal)
        /// </summary>
        public double FrameSpacingHorz {
            get { return _imageframe.FrameSpacingHorz; }
            set {
                _imageframe.FrameSpacingHorz = value;
                RaisePropertyChanged("FrameSpacingHorz");
            }
        }

        /// <summary>
        /// $B%U%l!<%`$N2hA|$N%"%9%Z%/%HHf(B(Vertical)
        /// </summary>
        public double FrameSpacingVert {
            get { return _imageframe.FrameSpacingVert; }
            set {
                _imageframe.FrameSpacingVert = value;
                RaisePropertyChanged("FrameSpacingVert");
            }
        }

        public override string TargetModel {
            get { return "ImageFrame"; }
        }

        public override string TargetControl {
            // Empty: no control name is given for this resource.
            get { return string.Empty; }
        }
    }
}
