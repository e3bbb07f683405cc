/*
 * Exposes a SimpleMultiLineFormatter model element to the view layer as bindable properties, on
 * top of the settings inherited from TextFomratterViewModelBase. Parse runs the base parse first
 * and then keeps a second, narrower reference to the same element. Every property added here reads
 * and writes that element directly, then raises a change notification under its own name. The
 * added settings come in three parallel groups, prefixed Line, PrevLine and PostLine. Each group
 * holds a pickup type, a delay type and a numeric delay parameter. Both CalcSize overloads hand
 * back the size they receive.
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
    public class SimpleMultiLineFormatterViewModel : TextFomratterViewModelBase
    {
        /// <summary>
        /// Once Parse succeeds, this is the same object as the base class's formatter reference,
        /// held under the narrower type so the line settings can be reached. It is null until then,
        /// so no property below may be read or written before Parse.
        /// </summary>
        private SimpleMultiLineFormatter _multilineformatter;

        public SimpleMultiLineFormatterViewModel(ContextHandlerViewModel handler) : base(handler)
        {
        }

        /// <summary>
        /// The base parse runs, and stores its own reference, before this cast is checked. So an
        /// element that is a TextFormatterElementBase but not a SimpleMultiLineFormatter leaves the
        /// base state set when the exception is thrown. SingleLineFormatterViewModel checks first
        /// instead.
        /// </summary>
        protected override void Parse(DesignBaseElement elm)
        {
            base.Parse(elm);

            _multilineformatter = elm as SimpleMultiLineFormatter;
            if (_multilineformatter == null)
            {
                throw new PhotoMovieException(BasicErrorCode.DowncastFailure, "(SimpleMultiLineFormatter):" + elm.GetType().FullName, this.GetType());
            }
        }

        /// <summary>
        /// Returns sz as given, so a caller passing 200x50 gets 200x50 back.
        /// </summary>
        public override Size CalcSize (Size sz)
        {
            return sz;
        }

        /// <summary>
        /// The canvas size is ignored, and the result is sz unchanged.
        /// </summary>
        public override Size CalcSize(Size sz, Size canvassize)
        {
            return sz;
        }

        /// <summary>
        /// Both target names are string literals, so renaming a type elsewhere does not update
        /// them.
        /// </summary>
        public override string TargetControl
        {
            get { return "TextSimpleMultiLineFormatControl"; }
        }

        public override string TargetModel
        {
            get { return "SimpleMultiLineFormatter"; }
        }

        /// <summary>
        /// Each setter writes the model first and then raises the notification, so a listener that
        /// reads the property back sees the new value. No equality check is made, so assigning the
        /// current value still writes and notifies.
        /// </summary>
        [Converter(typeof(TextPickupTypeConverter))]
        public TextPickupType LineAnimationType
        {
            get {
                return _multilineformatter.LineAnimationType;
            }
            set
            {
                _multilineformatter.LineAnimationType = value;
                this.RaisePropertyChanged("LineAnimationType");
            }
        }


        [Converter(typeof(TextDelayTypeConverter))]
        public TextDelayType LineDelayType
        {
            get {
                return _multilineformatter.LineDelayType;
            }
            set {
                _multilineformatter.LineDelayType = value;
                this.RaisePropertyChanged("LineDelayType");
            }
        }


        [Converter(typeof(DoubleConverter))]
        public double LineDelayParam
        {
            get {
                return _multilineformatter.LineDelayParam;
            }
            set {
                _multilineformatter.LineDelayParam = value;
                this.RaisePropertyChanged("LineDelayParam");
            }
        }


        /// <summary>
        /// Same pattern as the Line group, but over the model's PrevLine settings.
        /// </summary>
        [Converter(typeof(TextPickupTypeConverter))]
        public TextPickupType PrevLineAnimationType
        {
            get {
                return _multilineformatter.PrevLineAnimationType;
            }
            set {
                _multilineformatter.PrevLineAnimationType = value;
                this.RaisePropertyChanged("PrevLineAnimationType");
            }
        }


        [Converter(typeof(TextDelayTypeConverter))]
        public TextDelayType PrevLineDelayType
        {
            get {
                return _multilineformatter.PrevLineDelayType;
            }
            set {
                _multilineformatter.PrevLineDelayType = value;
                this.RaisePropertyChanged("PrevLineDelayType");
            }
        }


        [Converter(typeof(DoubleConverter))]
        public double PrevLineDelayParam
        {
            get {
                return _multilineformatter.PrevLineDelayParam;
            }
            set {
                _multilineformatter.PrevLineDelayParam = value;
                this.RaisePropertyChanged("PrevLineDelayParam");
            }
        }


        /// <summary>
        /// Same pattern again, over the model's PostLine settings.
        /// </summary>
        [Converter(typeof(TextPickupTypeConverter))]
        public TextPickupType PostLineAnimationType
        {
            get {
                return _multilineformatter.PostLineAnimationType;
            }
            set {
                _multilineformatter.PostLineAnimationType = value;
                this.RaisePropertyChanged("PostLineAnimationType");
            }
        }


        [Converter(typeof(TextDelayTypeConverter))]
        public TextDelayType PostLineDelayType
        {
            get {
                return _multilineformatter.PostLineDelayType;
            }
            set {
                _multilineformatter.PostLineDelayType = value;
                this.RaisePropertyChanged("PostLineDelayType");
            }
        }


        [Converter(typeof(DoubleConverter))]
        public double PostLineDelayParam
        {
            get {
                return _multilineformatter.PostLineDelayParam;
            }
            set {
                _multilineformatter.PostLineDelayParam = value;
                this.RaisePropertyChanged("PostLineDelayParam");
            }
        }
    }
}
