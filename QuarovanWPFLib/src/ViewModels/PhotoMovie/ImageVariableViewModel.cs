using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using DoubleConverter = Quarovan.WPFLib.Common.DoubleConverter;
using PointConverter = Quarovan.WPFLib.Common.PointConverter;
using RectConverter = Quarovan.WPFLib.Common.RectConverter;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    //=========================================================================
    /// <summary>
    /// ImageVariableViewModel class
    /// Image animation
    /// </summary>
    public class ImageVariableViewModel : ResourceViewModelBase, IDefineVariableViewModel
    {
        /// <summary>
        /// Set only in Parse; every model-backed property below reads it, so none of them may be
        /// used before Parse succeeds.
        /// </summary>
        private ImageVariable _imagevariable;
        /// <summary>
        /// This and the following fields are kept only in the view model and are never written back
        /// to the ImageVariable model.
        /// </summary>
        private Int64 _sourceduration;
        private Int64 _calcduration;
        private double _sourcewidth;
        private double _sourceheight;
        private ObservableCollection<PencilViewModelBase> _effects;
        private DesignMatrix4x4 _rendermatrix;
        private Rect _imagerenderrect;
        private bool _isseeking;
        private double _sourceframerate;
        private String _sourceformat;


        // constructor
        public ImageVariableViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        // Called by model
        protected override void Parse(IBasicModelElement elm)
        {
            // Checked before the cast so a null element gives a ParameterNull error rather than
            // failing inside the type message.
            if (elm == null)
                throw new PhotoMovieException(BasicErrorCode.ParameterNull, "elm", GetType());

            _imagevariable = elm as ImageVariable;
            if (_imagevariable == null)
                throw new PhotoMovieException(BasicErrorCode.InvalidType, "(ImageVariable)" + elm.GetType().FullName, GetType());

            // The effect list is built in a local collection and published in one assignment, so
            // the UI never sees a half-filled list.
            ObservableCollection<PencilViewModelBase> effects = new ObservableCollection<PencilViewModelBase>();
            foreach (IBasicModelElement pe in _imagevariable.Effects)
            {
                // The view model type is chosen by the element's own TargetViewModel string, so
                // each effect model decides its editor.
                IBasicViewModel ne = CreateViewModel(pe.TargetViewModel);
                EffectViewModelBase e = ne as EffectViewModelBase;
                if (e != null)
                {
                    // Attach binds the new effect view model to its model element before it
                    // becomes visible in the list.
                    e.Attach(pe);
                    effects.Add(e);
                }
                else
                    throw new PhotoMovieException(BasicErrorCode.InvalidViewModel, "(EffectViewModelBase):" + ne.GetType().FullName, GetType());
            }
            // Effects are assigned before base.Parse, so anything the base does during parsing can
            // already reach the effect list.
            Effects = effects;

            // Children Initialize finshed, call this
            base.Parse(elm);
        }

        // called when property changed
        protected override void RaisePropertyChanged(string propertyName)
        {
            // ActiveAnimations only forwards Animations, so a change to Animations is also
            // reported under that name for bindings on it.
            if (propertyName == "Animations")
            {
                base.RaisePropertyChanged("ActiveAnimations");
            }
            base.RaisePropertyChanged(propertyName);
        }

        // attach event
        public void AddChangeEvent(EventHandler handler)
        {
            // Handlers are only added here; nothing in this class removes them.
            ChangeEvent += handler;
        }

        // Event
        public event EventHandler ChangeEvent;

        // fire event
        protected void OnVariableChanged(string prevtarget)
        {
            // The previous target string is passed so a listener can find entries still keyed by
            // the old target.
            StringEventArgs e = new StringEventArgs(prevtarget);
            if (ChangeEvent != null)
                ChangeEvent(this, e);
        }

        //---------------------------------------------------------------------
        // Query

        /// <summary>
        /// Get IBasicViewModel by name
        /// For ViewModel Editor Support
        /// </summary>
        public override IBasicViewModel GetViewModel(string name)
        {
            // The base lookup wins; effects are only searched when it finds nothing, and the first
            // matching effect is returned.
            IBasicViewModel e = base.GetViewModel(name);	// Default Implementation
            if (e != null)
                return e;

            // Exapand
            foreach (PencilViewModelBase vm in Effects)
            {
                IBasicViewModel bvm = vm as IBasicViewModel;
                if (bvm != null)
                {
                    e = bvm.GetViewModel(name);
                    if (e != null)
                        return e;
                }
            }
            return null;
        }

        /// <summary>
        /// Get IBasicViewModel by name
        /// For ViewModel Editor Support
        /// </summary>
        public override IBasicViewModel GetViewModel(string name, string prop)
        {
            // Same order as the one-argument overload: the base first, then each effect in list
            // order.
            IBasicViewModel e = base.GetViewModel(name, prop);	// Default Implementation
            if (e != null)
                return e;

            // Exapand
            foreach (PencilViewModelBase vm in Effects)
            {
                IBasicViewModel bvm = vm as IBasicViewModel;
                if (bvm != null)
                {
                    e = bvm.GetViewModel(name, prop);
                    if (e != null)
                        return e;
                }
            }
            return null;
        }

        //---------------------------------------------------------------------
        // Property

        /// <summary>
        /// Get string form of target model
        /// Only for type, not instance
        /// </summary>
        public override string TargetModel { get { return "ImageVariable"; } }

        /// <summary>
        /// Get string form of target control
        /// Only for type, not instance
        /// </summary>
        public override string TargetControl { get { return "ImageTipControl"; } }

        /// <summary>
        /// Get string form of viewmodel
        /// Only for type, not instance
        /// </summary>
        public virtual string RefferenceViewModel { get { return "SceneImageVariableViewModel"; } }

        /// <summary>
        /// Animations for WPF
        /// </summary>
        public ObservableCollection<PencilViewModelBase> ActiveAnimations { get { return Animations; } }

        /// <summary>
        /// Image URI
        /// </summary>
        public String Target
        {
            get { return _imagevariable.Target; }
            // The old target is saved before overwriting so the change event can carry it.
            set
            {
                String p = _imagevariable.Target;
                _imagevariable.Target = value;
                RaisePropertyChanged("Target");
                // The variable change event is raised only for Target; the other property setters
                // only notify the UI.
                OnVariableChanged(p);	// target change event will be raised
            }
        }

        /// <summary>
        /// Image data URI
        /// </summary>
        public String Source
        {
            get { return _imagevariable.Source; }
            set { _imagevariable.Source = value; RaisePropertyChanged("Source"); }
        }

        /// <summary>
        /// Begin position
        /// A part of Source but not all
        /// </summary>
        [Converter(typeof(TimeToLongConverter))]
        public Int64 BeginPosition
        {
            get { return _imagevariable.BeginPosition; }
            set { _imagevariable.BeginPosition = value; RaisePropertyChanged("BeginPosition"); }
        }

        /// <summary>
        /// How many times to play source
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Pitch
        {
            get { return _imagevariable.Pitch; }
            set { _imagevariable.Pitch = value; RaisePropertyChanged("Pitch"); }
        }

        /// <summary>
        /// The total length of this source
        /// </summary>
        [Converter(typeof(TimeToLongConverter))]
        public Int64 SourceDuration
        {
            get { return _sourceduration; }
            // Setters on the fields here notify even when the value is unchanged; only IsSeeking
            // skips repeated values.
            set { _sourceduration = value; RaisePropertyChanged("SourceDuration"); }
        }

        /// <summary>
        /// Calclate duration considered Pitch and Source Length and Begin position
        /// </summary>
        [Converter(typeof(TimeToLongConverter))]
        public Int64 CalcDuration
        {
            get { return _calcduration; }
            set { _calcduration = value; RaisePropertyChanged("CalcDuration"); }
        }

        /// <summary>
        /// Image width
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double SourceWidth
        {
            get { return _sourcewidth; }
            set { _sourcewidth = value; RaisePropertyChanged("SourceWidth"); }
        }

        /// <summary>
        /// Image height
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double SourceHeight
        {
            get { return _sourceheight; }
            set { _sourceheight = value; RaisePropertyChanged("SourceHeight"); }
        }

        /// <summary>
        /// IBasicValue list of effects
        /// </summary>
        public ObservableCollection<PencilViewModelBase> Effects
        {
            // Only Parse replaces the list, and both names are raised because ActiveEffects
            // returns the same collection.
            private set
            {
                _effects = value;
                RaisePropertyChanged("Effects");
                RaisePropertyChanged("ActiveEffects");
            }
            get { return _effects; }
        }

        /// <summary>
        /// IBasicValue list of effects
        /// </summary>
        public ObservableCollection<PencilViewModelBase> ActiveEffects
        {
            get { return _effects; }
        }

        /// <summary>
        ///  If Image is out of the viewport, should we draw it
        /// </summary>
        [Converter(typeof(BoolConverter))]
        public bool ClipImage
        {
            get { return _imagevariable.ClipImage; }
            set { _imagevariable.ClipImage = value; RaisePropertyChanged("ClipImage"); }
        }

        /// <summary>
        /// Base Image Scale
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double BaseImageScale
        {
            get { return _imagevariable.BaseImageScale; }
            set { _imagevariable.BaseImageScale = value; RaisePropertyChanged("BaseImageScale"); }
        }

        /// <summary>
        /// Base Image Translate
        /// </summary>
        [Converter(typeof(PointConverter))]
        public Point BaseImageTranslate
        {
            get { return _imagevariable.BaseImageTranslate; }
            set { _imagevariable.BaseImageTranslate = value; RaisePropertyChanged("BaseImageTranslate"); }
        }

        /// <summary>
        /// Base Image Rotate
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double BaseImageRotate
        {
            get { return _imagevariable.BaseImageRotate; }
            set { _imagevariable.BaseImageRotate = value; RaisePropertyChanged("BaseImageRotate"); }
        }

        /// <summary>
        /// rendering matrix
        /// </summary>
        [Converter(typeof(Design4x4MatrixConverter))]
        public DesignMatrix4x4 RenderMatrix
        {
            get { return _rendermatrix; }
            set { _rendermatrix = value; RaisePropertyChanged("RenderMatrix"); }
        }

        /// <summary>
        /// Input image data Rendering Area
        /// </summary>
        [Converter(typeof(RectConverter))]
        public Rect ImageRenderRect
        {
            get { return _imagerenderrect; }
            set { _imagerenderrect = value; RaisePropertyChanged("ImageRenderRect"); }
        }

        /// <summary>
        /// In the seek mode, this value indicates in the image is playing
        /// </summary>
        [Converter(typeof(BoolConverter))]
        public bool IsSeeking
        {
            get
            {
                return _isseeking;
            }
            set
            {
                // An unchanged value returns early, so setting the same state repeatedly raises no
                // notification.
                if (_isseeking == value)
                    return;

                _isseeking = value;
                RaisePropertyChanged("IsSeeking");
            }
        }

        /// <summary>
        /// Image Framerate
        /// Frame per second
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double SourceFramerate
        {
            get { return _sourceframerate; }
            set { _sourceframerate = value; RaisePropertyChanged("SourceFramerate"); }
        }

        /// <summary>
        /// Image Format like Png, Jpg, xaml, ...
        /// </summary>
        public String SourceFormat
        {
            get { return _sourceformat; }
            set { _sourceformat = value; RaisePropertyChanged("SourceFormat"); }
        }

        /// <summary>
        /// Get Source Caption
        /// </summary>
        public String Caption
        {
            get { return _imagevariable.Caption; }
            set { _imagevariable.Caption = value; RaisePropertyChanged("Caption"); }
        }

        /// <summary>
        /// Get Source Explanation
        /// </summary>
        public String Explanation
        {
            get { return _imagevariable.Explanation; }
            set { _imagevariable.Explanation = value; RaisePropertyChanged("Explanation"); }
        }

        /// <summary>
        /// Draw Rotate Mode
        /// </summary>
        public RotateMode SourceRotate
        {
            get { return _imagevariable.SourceRotate; }
            set { _imagevariable.SourceRotate = value; RaisePropertyChanged("SourceRotate"); }
        }

        /// <summary>
        /// Trimming Image
        /// </summary>
        public Thickness SourceTrimming
        {
            get { return _imagevariable.SourceTrimming; }
            set { _imagevariable.SourceTrimming = value; RaisePropertyChanged("SourceTrimming"); }
        }

        /// <summary>
        /// Draw Stretch Mode
        /// </summary>
        public StretchMode Stretch
        {
            get { return _imagevariable.Stretch; }
            set { _imagevariable.Stretch = value; RaisePropertyChanged("Stretch"); }
        }

        /// <summary>
        /// Do image motion infinitely, default true
        /// </summary>
        [Converter(typeof(BoolConverter))]
        public bool IsLoop
        {
            get { return _imagevariable.IsLoop; }
            set { _imagevariable.IsLoop = value; RaisePropertyChanged("IsLoop"); }
        }

        /// <summary>
        /// Stretch Horz Alignment
        /// </summary>
        [Converter(typeof(ObjectAlignHorz))]
        public ObjectAlignHorz StretchHorzAlign
        {
            get { return _imagevariable.StretchHorzAlign; }
            set { _imagevariable.StretchHorzAlign = value; RaisePropertyChanged("StretchHorzAlign"); }
        }

        /// <summary>
        /// Stretch Vert Alignment
        /// </summary>
        [Converter(typeof(ObjectAlignVert))]
        public ObjectAlignVert StretchVertAlign
        {
            get { return _imagevariable.StretchVertAlign; }
            set { _imagevariable.StretchVertAlign = value; RaisePropertyChanged("StretchVertAlign"); }
        }

    }
}
