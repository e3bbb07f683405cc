using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using DoubleConverter = Quarovan.WPFLib.Common.DoubleConverter;
using RectConverter = Quarovan.WPFLib.Common.RectConverter;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    //=========================================================================
    /// <summary>
    /// StockImageViewModel class
    /// Image animation
    /// </summary>
    public class StockImageViewModel : ResourceViewModelBase, IDefineVariableViewModel
    {
        private StockImage _stockimage;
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
        public StockImageViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        // Called by model
        protected override void Parse(IBasicModelElement elm)
        {
            // Checked before the cast so a null element gives a ParameterNull error.
            if (elm == null)
                throw new PhotoMovieException(BasicErrorCode.ParameterNull, "elm", GetType());

            _stockimage = elm as StockImage;
            if (_stockimage == null)
                throw new PhotoMovieException(BasicErrorCode.InvalidType, "(StockImage)" + elm.GetType().FullName, GetType());

            // Built locally and published once, so the UI never sees a partly filled effect list.
            ObservableCollection<PencilViewModelBase> effects = new ObservableCollection<PencilViewModelBase>();
            foreach (IBasicModelElement pe in _stockimage.Effects)
            {
                // Each effect model names its own view model through TargetViewModel.
                IBasicViewModel ne = CreateViewModel(pe.TargetViewModel);
                EffectViewModelBase e = ne as EffectViewModelBase;
                if (e != null)
                {
                    e.Attach(pe);
                    effects.Add(e);
                }
                else
                    throw new PhotoMovieException(BasicErrorCode.InvalidViewModel, "(EffectViewModelBase):" + ne.GetType().FullName, GetType());
            }
            // Set before base.Parse so effect lookups already work during base parsing.
            Effects = effects;

            // Children Initialize finshed, call this
            base.Parse(elm);
        }

        // called when property changed
        protected override void RaisePropertyChanged(string propertyName)
        {
            // ActiveAnimations mirrors Animations, so it is raised together with it.
            if (propertyName == "Animations")
            {
                base.RaisePropertyChanged("ActiveAnimations");
            }
            base.RaisePropertyChanged(propertyName);
        }

        // attach event
        public void AddChangeEvent(EventHandler handler)
        {
            ChangeEvent += handler;
        }

        // Event
        public event EventHandler ChangeEvent;

        // fire event
        protected void OnVariableChanged(string prevtarget)
        {
            // The argument carries the previous target, but no setter in this class raises the
            // event.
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
            // The base lookup has priority; effects are searched in list order only when it
            // returns null.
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
            // Same search order as the one-argument overload.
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
        public override string TargetModel { get { return "StockImage"; } }

        /// <summary>
        /// Get string form of target control
        /// Only for type, not instance
        /// </summary>
        public override string TargetControl { get { return "StockImageControl"; } }

        /// <summary>
        /// Get string form of viewmodel
        /// Only for type, not instance
        /// </summary>
        public virtual string RefferenceViewModel { get { return "SceneStockImageViewModel"; } }

        /// <summary>
        /// Animations for WPF
        /// </summary>
        public ObservableCollection<PencilViewModelBase> ActiveAnimations { get { return Animations; } }

        /// <summary>
        /// Image data URI
        /// </summary>
        public String Source
        {
            get { return _stockimage.Source; }
            set { _stockimage.Source = value; RaisePropertyChanged("Source"); }
        }

        /// <summary>
        /// Begin position
        /// A part of Source but not all
        /// </summary>
        [Converter(typeof(TimeToLongConverter))]
        public Int64 BeginPosition
        {
            get { return _stockimage.BeginPosition; }
            set { _stockimage.BeginPosition = value; RaisePropertyChanged("BeginPosition"); }
        }

        /// <summary>
        /// How many times to play source
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Pitch
        {
            get { return _stockimage.Pitch; }
            set { _stockimage.Pitch = value; RaisePropertyChanged("Pitch"); }
        }

        /// <summary>
        /// The total length of this source
        /// </summary>
        [Converter(typeof(TimeToLongConverter))]
        public Int64 SourceDuration
        {
            get { return _sourceduration; }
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
            // Both names are raised because ActiveEffects returns this same collection.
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
                // Repeated values return early, so listeners see only real changes.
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
            get { return _stockimage.Caption; }
            set { _stockimage.Caption = value; RaisePropertyChanged("Caption"); }
        }

        /// <summary>
        /// Get Source Explanation
        /// </summary>
        public String Explanation
        {
            get { return _stockimage.Explanation; }
            set { _stockimage.Explanation = value; RaisePropertyChanged("Explanation"); }
        }

        /// <summary>
        /// Draw Rotate Mode
        /// </summary>
        public RotateMode SourceRotate
        {
            get { return _stockimage.SourceRotate; }
            set { _stockimage.SourceRotate = value; RaisePropertyChanged("SourceRotate"); }
        }

        /// <summary>
        /// Trimming Image
        /// </summary>
        public Thickness SourceTrimming
        {
            get { return _stockimage.SourceTrimming; }
            set { _stockimage.SourceTrimming = value; RaisePropertyChanged("SourceTrimming"); }
        }

        /// <summary>
        /// Do image motion infinitely, default true
        /// </summary>
        [Converter(typeof(BoolConverter))]
        public bool IsLoop
        {
            get { return _stockimage.IsLoop; }
            set { _stockimage.IsLoop = value; RaisePropertyChanged("IsLoop"); }
        }
    }
}
