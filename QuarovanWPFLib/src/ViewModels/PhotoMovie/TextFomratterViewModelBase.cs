/*
 * Holds the text-animation settings shared by the single-line and multi-line formatter view models
 * and exposes them as bindable properties over a TextFormatterElementBase model. Parse stores the
 * element under that type after the stage base class has parsed it. Each property then reads the
 * model directly; on set, it writes the model before raising a change notification under the
 * property's own name. No value is cached here, so the model is the single store, and a change
 * made to it elsewhere shows on the next read. The settings fall into Prev and Post groups, an
 * unprefixed main group, word pitch, running values and inner-animation timing.
 */
using System;
using System.Xaml;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media.Animation;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using DoubleConverter = Quarovan.WPFLib.Common.DoubleConverter;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// Subclasses supply CalcSize, TargetControl and TargetModel and may add their own typed
    /// reference to the same element.
    /// </summary>
    public abstract class TextFomratterViewModelBase : StageHandleViewModelBase
    {
        /// <summary>
        /// Set only by Parse. Every property dereferences it, so Parse must succeed before any
        /// property is read or written.
        /// </summary>
        private TextFormatterElementBase _textformatter;

        protected TextFomratterViewModelBase(ContextHandlerViewModel handler) : base(handler)
        {
        }

        /// <summary>
        /// Calls the stage base first and then checks the type. The element must at least be a
        /// TextFormatterElementBase, or a DowncastFailure exception is raised. A subclass decides
        /// whether its own, narrower check runs before or after this call.
        /// </summary>
        protected override void Parse(DesignBaseElement elm)
        {
            base.Parse(elm);

            _textformatter = elm as TextFormatterElementBase;
            if (_textformatter == null) {
                throw new PhotoMovieException(BasicErrorCode.DowncastFailure, "(TextFormatterElementBase)" + elm.GetType().FullName, this.GetType());
            }
        }

        /// <summary>
        /// Setters here never compare against the current value, so assigning the same value still
        /// writes the model and raises PropertyChanged.
        /// </summary>
        [Converter(typeof(TextPickupTypeConverter))]
        public TextPickupType PrevType
        {
            get {
                return _textformatter.PrevType;
            }
            set {
                _textformatter.PrevType = value;
                this.RaisePropertyChanged("PrevType");
            }
        }


        [Converter(typeof(TextPickupTypeConverter))]
        public TextPickupType PrevLineType
        {
            get {
                return _textformatter.PrevLineType;
            }
            set
            {
                _textformatter.PrevLineType = value;
                this.RaisePropertyChanged("PrevLineType");
            }
        }


        /// <summary>
        /// The delay type and PrevDelayParam are separate model values. Setting one neither resets
        /// nor validates the other.
        /// </summary>
        [Converter(typeof(TextDelayTypeConverter))]
        public TextDelayType PrevDelayType
        {
            get {
                return _textformatter.PrevDelayType;
            }
            set
            {
                _textformatter.PrevDelayType = value;
                this.RaisePropertyChanged("PrevDelayType");
            }
        }


        [Converter(typeof(DoubleConverter))]
        public double PrevDelayParam
        {
            get {
                return _textformatter.PrevDelayParam;
            }
            set
            {
                _textformatter.PrevDelayParam = value;
                this.RaisePropertyChanged("PrevDelayParam");
            }
        }


        [Converter(typeof(TextAnimationTypeConverter))]
        public TextAnimationType PrevAnimationType
        {
            get {
                return _textformatter.PrevAnimationType;
            }
            set
            {
                _textformatter.PrevAnimationType = value;
                this.RaisePropertyChanged("PrevAnimationType");
            }
        }

         
        /// <summary>
        /// Mirrors the Prev group over the model's Post settings, with the same write-then-notify
        /// order.
        /// </summary>
        [Converter(typeof(TextPickupTypeConverter))]
        public TextPickupType PostType
        {
            get {
                return _textformatter.PostType;
            }
            set {
                _textformatter.PostType = value;
                this.RaisePropertyChanged("PostType");
            }
        }


        [Converter(typeof(TextPickupTypeConverter))]
        public TextPickupType PostLineType
        {
            get {
                return _textformatter.PostLineType;
            }
            set {
                _textformatter.PostLineType = value;
                this.RaisePropertyChanged("PostLineType"); 
            }
        }


        [Converter(typeof(TextDelayTypeConverter))]
        public TextDelayType PostDelayType
        {
            get {
                return _textformatter.PostDelayType;
            }
            set {
                _textformatter.PostDelayType = value;
                this.RaisePropertyChanged("PostDelayType");
            }
        }


        [Converter(typeof(TextAnimationTypeConverter))]
        public TextAnimationType PostAnimationType
        {
            get {
                return _textformatter.PostAnimationType;
            }
            set {
                _textformatter.PostAnimationType = value;
                this.RaisePropertyChanged("PostAnimationType");
            }
        }


        [Converter(typeof(DoubleConverter))]
        public double PostDelayParam
        {
            get {
                return _textformatter.PostDelayParam;
            }
            set {
                _textformatter.PostDelayParam = value;
                this.RaisePropertyChanged("PostDelayParam");
            }
        }


        /// <summary>
        /// The model holds this value in a type that int converts to implicitly but that needs an
        /// explicit cast back. Writes widen without loss, while reads narrow through the cast, so a
        /// value the model holds outside int's range would not read back as stored.
        /// </summary>
        [Converter(typeof(IntConverter))]
        public int RandKey
        {
            get {
                return (int)_textformatter.RandKey;
            }
            set {
                _textformatter.RandKey = value;
                this.RaisePropertyChanged("RandKey");
            }
        }


        /// <summary>
        /// Horizontal and vertical pitch are stored independently. Neither setter checks sign or
        /// range, so any double, including zero or a negative, reaches the model.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double WordPitchHorz
        {
            get {
                return _textformatter.WordPitchHorz;
            }
            set {
                _textformatter.WordPitchHorz = value;
                this.RaisePropertyChanged("WordPitchHorz");
            }
        }


        [Converter(typeof(DoubleConverter))]
        public double WordPitchVert
        {
            get {
                return _textformatter.WordPitchVert;
            }
            set {
                _textformatter.WordPitchVert = value;
                this.RaisePropertyChanged("WordPitchVert");
            }
        }

        
        /// <summary>
        /// The unprefixed pickup, delay and animation settings form the main group beside Prev and
        /// Post and follow the same write-then-notify pattern.
        /// </summary>
        [Converter(typeof(TextPickupTypeConverter))]
        public TextPickupType PickupType
        {
            get {
                return _textformatter.PickupType;
            }
            set {
                _textformatter.PickupType = value;
                this.RaisePropertyChanged("PickupType");
            }
        }


        [Converter(typeof(TextPickupTypeConverter))]
        public TextPickupType LinePickupType
        {
            get {
                return _textformatter.LinePickupType;
            }
            set {
                _textformatter.LinePickupType = value;
                this.RaisePropertyChanged("LinePickupType");
            }
        }


        [Converter(typeof(TextDelayTypeConverter))]
        public TextDelayType DelayType
        {
            get {
                return _textformatter.DelayType;
            }
            set {
                _textformatter.DelayType = value;
                this.RaisePropertyChanged("DelayType");
            }
        }


        [Converter(typeof(DoubleConverter))]
        public double DelayParam
        {
            get {
                return _textformatter.DelayParam;
            }
            set {
                _textformatter.DelayParam = value;
                this.RaisePropertyChanged("DelayParam");
            }
        }


        [Converter(typeof(TextAnimationTypeConverter))]
        public TextAnimationType AnimationType
        {
            get {
                return _textformatter.AnimationType;
            }
            set {
                _textformatter.AnimationType = value;
                this.RaisePropertyChanged("AnimationType");
            }
        }


        /// <summary>
        /// Passed straight to the model with no clamping.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double AppendRunning
        {
            get {
                return _textformatter.AppendRunning;
            }
            set {
                _textformatter.AppendRunning = value;
                this.RaisePropertyChanged("AppendRunning");
            }
        }


        [Converter(typeof(DoubleConverter))]
        public double RunningPitch
        {
            get {
                return _textformatter.RunningPitch;
            }
            set {
                _textformatter.RunningPitch = value;
                this.RaisePropertyChanged("RunningPitch");
            }
        }


        /// <summary>
        /// The begin position and the duration are written independently, with no check here of
        /// their sign or of their sum.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double InnerAnimationBeginPosition
        {
            get {
                return _textformatter.InnerAnimationBeginPosition;
            }
            set {
                _textformatter.InnerAnimationBeginPosition = value;
                this.RaisePropertyChanged("InnerAnimationBeginPosition");
            }
        }


        [Converter(typeof(DoubleConverter))]
        public double InnerAnimationDuration
        {
            get {
                return _textformatter.InnerAnimationDuration;
            }
            set {
                _textformatter.InnerAnimationDuration = value;
                this.RaisePropertyChanged("InnerAnimationDuration");
            }
        }
    }
}
