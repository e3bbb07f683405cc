/*
 * Exposes each pixel-shader effect model to data binding through a view model that edits that one
 * model's tunable values. All the effect classes follow one pattern. The constructor only hands
 * the ContextHandlerViewModel to EffectViewModelBase. Parse casts the incoming
 * PixelShaderEffectElement to the single concrete effect type the class handles and throws
 * PhotoMovieException with InvalidGetAttribute when the cast fails. Each value property then reads
 * and writes straight through the stored model and raises a change notification, so Parse must
 * succeed before any value property is touched. VariableCollectionTip stands apart as a plain
 * holder that pairs an access name with a view model.
 */
using System;
using System.ComponentModel;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Common;
using DoubleConverter = Quarovan.WPFLib.Common.DoubleConverter;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// エッジ検出のViewModelを表現します。
    /// </summary>
    public class EdgeDetectEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// The only link to the edited model. It is assigned only in Parse, so it stays null until
        /// Parse has accepted an EdgeDetectEffect, and every value property below dereferences it.
        /// </summary>
        private EdgeDetectEffect _edgedetect;

        /// <summary>
        /// Only forwards the handler to the base class. No model is attached yet, so reading Scale
        /// or any other value property at this point would dereference a null field.
        /// </summary>
        public EdgeDetectEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(PixelShaderEffectElement elm)
        {
            // The base parse runs first, before this class checks the element's type. An element
            // of the wrong subtype therefore passes through the base step and is only rejected
            // afterwards.
            base.Parse(elm);
            // The as operator yields null instead of throwing when elm is some other
            // PixelShaderEffectElement subtype. That turns a wrong type into the null check below
            // rather than an InvalidCastException.
            _edgedetect = elm as EdgeDetectEffect;
            if (_edgedetect == null)
            {
                // The message gives the expected type, then the actual one. For example, a
                // NoiseEffect passed here produces "(EdgeDetectEffect):" followed by that class's
                // full name. GetType() tells the exception which view model refused it.
                throw new PhotoMovieException(
                    BasicErrorCode.InvalidGetAttribute, "(EdgeDetectEffect):" + elm.GetType().FullName, GetType() );
            }
        }

        #region 各プロパティの取得/設定

        public override string TargetModel
        {
            // A fixed name that matches the model class Parse accepts; keep the two in step if
            // either is renamed.
            get { return "EdgeDetectEffect"; }
        }

        public override string TargetControl
        {
            // The shader control name, built like in every other class here: the effect name with
            // PixelShader in place of Effect.
            get { return "EdgeDetectPixelShader"; }
        }

        /// <summary>
        /// Scale値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Scale
        {
            // Nothing is cached in the view model, so every read goes to the model. A change made
            // to the model elsewhere shows on the next read but raises no notification from this
            // class.
            get { return _edgedetect.Scale; }
            // Stores into the model first, so listeners that react to the notification already
            // read the new value. The literal must equal the property name. There is no equality
            // check, so assigning the current value still notifies.
            set { _edgedetect.Scale = value; RaisePropertyChanged("Scale"); }
        }

        /// <summary>
        /// EdgeForce値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double EdgeForce
        {
            get { return _edgedetect.EdgeForce; }
            // Follows the same write-then-notify order as Scale, as do EdgeHigh, EdgeLow, Detail
            // and Deep below. Each passes its own name, so a copy-paste slip in one literal would
            // notify the wrong property.
            set { _edgedetect.EdgeForce = value; RaisePropertyChanged("EdgeForce"); }
        }

        /// <summary>
        /// EdgeHigh値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double EdgeHigh
        {
            get { return _edgedetect.EdgeHigh; }
            set { _edgedetect.EdgeHigh = value; RaisePropertyChanged("EdgeHigh"); }
        }

        /// <summary>
        /// EdgeLow値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double EdgeLow
        {
            get { return _edgedetect.EdgeLow; }
            set { _edgedetect.EdgeLow = value; RaisePropertyChanged("EdgeLow"); }
        }

        /// <summary>
        /// Detail値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Detail
        {
            get { return _edgedetect.Detail; }
            set { _edgedetect.Detail = value; RaisePropertyChanged("Detail"); }
        }

        /// <summary>
        /// Deep値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Deep
        {
            get { return _edgedetect.Deep; }
            set { _edgedetect.Deep = value; RaisePropertyChanged("Deep"); }
        }

        #endregion
    }

    /// <summary>
    /// ノイズのViewModelを表現します。
    /// </summary>
    public class NoiseEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Typed handle on the NoiseEffect being edited. It is set only by a successful Parse, and
        /// all five value properties read through it.
        /// </summary>
        private NoiseEffect _noise;

        public NoiseEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(PixelShaderEffectElement elm)
        {
            // As in EdgeDetectEffectViewModel, base parsing happens before the type check.
            base.Parse(elm);
            // Mismatched element types become null here and are turned into a PhotoMovieException
            // just below.
            _noise = elm as NoiseEffect;
            if (_noise == null)
            {
                // An example message for an EmbossEffect passed in: "(NoiseEffect):" plus the full
                // name of the EmbossEffect class.
                throw new PhotoMovieException(
                    BasicErrorCode.InvalidGetAttribute, "(NoiseEffect):" + elm.GetType().FullName, GetType() );
            }
        }

        #region 各プロパティの取得/設定

        public override string TargetModel
        {
            get { return "NoiseEffect"; }
        }

        public override string TargetControl
        {
            get { return "NoisePixelShader"; }
        }

        /// <summary>
        /// Seed値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Seed
        {
            get { return _noise.Seed; }
            // The seed is carried as a double like the other values, so it goes through
            // DoubleConverter rather than an integer converter.
            set { _noise.Seed = value; RaisePropertyChanged( "Seed" ); }
        }

        /// <summary>
        /// Level値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Level
        {
            get { return _noise.Level; }
            set { _noise.Level = value; RaisePropertyChanged( "Level" ); }
        }

        /// <summary>
        /// Force値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Force
        {
            get { return _noise.Force; }
            set { _noise.Force = value; RaisePropertyChanged( "Force" ); }
        }

        /// <summary>
        /// アニメーションの有無を設定、取得します。
        /// </summary>
        [Converter(typeof(BoolConverter))]
        public bool NoiseAnimation
        {
            get { return _noise.NoiseAnimation; }
            // The one boolean of this class. It uses BoolConverter, so the converter type in each
            // attribute follows the property's type.
            set { _noise.NoiseAnimation = value; RaisePropertyChanged("NoiseAnimation"); }
        }

        /// <summary>
        /// ノイズのサイズを設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double NoiseSize
        {
            // Reads the size straight from the model; this class puts no range limits on it.
            get { return _noise.NoiseSize; }
            set { _noise.NoiseSize = value; RaisePropertyChanged("NoiseSize"); }
        }

        #endregion
    }

    /// <summary>
    /// カラーピッカーのViewModelを表現します。
    /// </summary>
    public class ColorPickerEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Written with its full namespace, unlike the other fields, so the name binds to the
        /// Model.PhotoMovie type whatever other imported namespaces declare.
        /// </summary>
        private Quarovan.WPFLib.Model.PhotoMovie.ColorPickerEffect _colorpicker;

        public ColorPickerEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(PixelShaderEffectElement elm)
        {
            base.Parse(elm);
            // Repeats the fully qualified name for the same reason as the field declaration; a
            // bare ColorPickerEffect here could resolve differently.
            _colorpicker = elm as Quarovan.WPFLib.Model.PhotoMovie.ColorPickerEffect;
            if (_colorpicker == null)
            {
                // The message starts with "(ColorPickerEffect):" and is followed by the actual
                // element type's full name.
                throw new PhotoMovieException(
                    BasicErrorCode.InvalidGetAttribute,
                    "(ColorPickerEffect):" + elm.GetType().FullName, GetType());
            }
        }

        #region 各プロパティの取得/設定

        public override string TargetModel
        {
            // A plain string, not the namespaced type, so it does not depend on the qualification
            // used for the field.
            get { return "ColorPickerEffect"; }
        }

        public override string TargetControl
        {
            get { return "ColorPickerPixelShader"; }
        }

        /// <summary>
        /// 効果の適用色を設定、取得します。
        /// </summary>
        [Converter( typeof(ColorParameterConverter) )]
        public DesignColor FilterColor
        {
            // Colors travel as DesignColor and are bound through ColorParameterConverter rather
            // than DoubleConverter.
            get { return _colorpicker.FilterColor; }
            // The given DesignColor is stored in the model as is; no conversion or validation
            // happens in this setter.
            set { _colorpicker.FilterColor = value; RaisePropertyChanged( "FilterColor" ); }
        }

        /// <summary>
        /// ピッカー色を設定、取得します。
        /// </summary>
        [Converter( typeof( ColorParameterConverter ) )]
        public DesignColor PickColor
        {
            get { return _colorpicker.PickColor; }
            set { _colorpicker.PickColor = value; RaisePropertyChanged( "PickColor" ); }
        }

        /// <summary>
        /// 適用度合いを設定、取得します。
        /// </summary>
        [Converter( typeof( DoubleConverter ) )]
        public double Level
        {
            // The strength for the main pick color. The two sub colors have separate levels, and
            // nothing here ties a level to its color.
            get { return _colorpicker.Level; }
            set { _colorpicker.Level = value; RaisePropertyChanged( "Level" ); }
        }

        /// <summary>
        /// サブ色1を設定、取得します。
        /// </summary>
        [Converter( typeof( ColorParameterConverter ) )]
        public DesignColor SubPickColor1
        {
            get { return _colorpicker.SubPickColor1; }
            // The sub colors are independent of PickColor; setting one does not change or notify
            // any other property.
            set { _colorpicker.SubPickColor1 = value; RaisePropertyChanged( "SubPickColor1" ); }
        }

        /// <summary>
        /// サブ色2を設定、取得します。
        /// </summary>
        [Converter( typeof( ColorParameterConverter ) )]
        public DesignColor SubPickColor2
        {
            get { return _colorpicker.SubPickColor2; }
            set { _colorpicker.SubPickColor2 = value; RaisePropertyChanged( "SubPickColor2" ); }
        }

        /// <summary>
        /// サブ色1の適用度合いを設定、取得します。
        /// </summary>
        [Converter( typeof( DoubleConverter ) )]
        public double SubLevel1
        {
            get { return _colorpicker.SubLevel1; }
            // This level pairs with SubPickColor1 by name only. Each setter notifies just its own
            // property.
            set { _colorpicker.SubLevel1 = value; RaisePropertyChanged( "SubLevel1" ); }
        }

        /// <summary>
        /// サブ色2の適用度合いを設定、取得します。
        /// </summary>
        [Converter( typeof( DoubleConverter ) )]
        public double SubLevel2
        {
            get { return _colorpicker.SubLevel2; }
            // The level for SubPickColor2. Like every setter here, it notifies even when the value
            // is unchanged.
            set { _colorpicker.SubLevel2 = value; RaisePropertyChanged( "SubLevel2" ); }
        }
        #endregion
    }

    /// <summary>
    /// エンボスのViewModelを表現します。
    /// </summary>
    public class EmbossEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Typed handle on the EmbossEffect; it is null until Parse accepts one.
        /// </summary>
        private EmbossEffect _emboss;

        public EmbossEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(PixelShaderEffectElement elm)
        {
            // The base parse runs before the cast, in the same order as most classes in this file.
            base.Parse(elm);
            _emboss = elm as EmbossEffect;
            if (_emboss == null)
            {
                // The message starts with "(EmbossEffect):" and then gives the actual element
                // type's full name.
                throw new PhotoMovieException(
                    BasicErrorCode.InvalidGetAttribute, "(EmbossEffect):" + elm.GetType().FullName, GetType() );
            }
        }

        #region 各プロパティの取得/設定

        public override string TargetModel
        {
            get { return "EmbossEffect"; }
        }

        public override string TargetControl
        {
            get { return "EmbossPixelShader"; }
        }

        /// <summary>
        /// Amount値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Amount
        {
            get { return _emboss.Amount; }
            // Goes straight through to the model and notifies "Amount".
            set { _emboss.Amount = value; RaisePropertyChanged( "Amount" ); }
        }

        /// <summary>
        /// 影響する範囲を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Width
        {
            get { return _emboss.Width; }
            // A double like the others; this class applies no limits to it.
            set { _emboss.Width = value; RaisePropertyChanged( "Width" ); }
        }

        /// <summary>
        /// Force値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Force
        {
            get { return _emboss.Force; }
            // Each effect class defines its own Force. The name repeats across classes, but each
            // writes to a different model.
            set { _emboss.Force = value; RaisePropertyChanged( "Force" ); }
        }

        #endregion
    }

    /// <summary>
    /// オーバーレイのViewModelを表現します。
    /// </summary>
    public class OverlayEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Holds an OverlayEffect. The name _overlay is reused by MaskOverlayEffectViewModel, but
        /// there it holds a different type.
        /// </summary>
        private OverlayEffect _overlay;

        public OverlayEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(PixelShaderEffectElement elm)
        {
            base.Parse(elm);
            // A MaskOverlayEffect is rejected here unless that model type derives from
            // OverlayEffect. The as operator accepts subclasses, so which elements pass depends on
            // the model's class tree.
            _overlay = elm as OverlayEffect;
            if (_overlay == null)
            {
                throw new PhotoMovieException(
                    BasicErrorCode.InvalidGetAttribute, "(OverlayEffect):" + elm.GetType().FullName, GetType() );
            }
        }

        #region 各プロパティの取得/設定

        public override string TargetModel
        {
            get { return "OverlayEffect"; }
        }

        public override string TargetControl
        {
            get { return "OverlayPixelShader"; }
        }

        /// <summary>
        /// オーバーレイをかける位置を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double CenterPosition
        {
            get { return _overlay.CenterPosition; }
            // Stores the position in the model; any range it must lie in is not checked here.
            set { _overlay.CenterPosition = value; RaisePropertyChanged( "CenterPosition" ); }
        }

        /// <summary>
        /// Force値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Force
        {
            get { return _overlay.Force; }
            set { _overlay.Force = value; RaisePropertyChanged( "Force" ); }
        }

        #endregion
    }

    /// <summary>
    /// マスクオーバーレイのViewModelを表現します。
    /// </summary>
    public class MaskOverlayEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Stores the accepted MaskOverlayEffect. This class adds no value properties, so apart
        /// from the two names below its behaviour comes from the base class and the type check.
        /// </summary>
        private MaskOverlayEffect _overlay;

        public MaskOverlayEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(PixelShaderEffectElement elm)
        {
            base.Parse(elm);
            // The check still guards the kind of element this view model can be attached to, even
            // though no values are exposed.
            _overlay = elm as MaskOverlayEffect;
            if (_overlay == null)
            {
                throw new PhotoMovieException(
                    BasicErrorCode.InvalidGetAttribute, "(MaskOverlayEffect):" + elm.GetType().FullName, GetType() );
            }
        }

        #region 各プロパティの取得/設定

        public override string TargetModel
        {
            // The name of the model class Parse accepts.
            get { return "MaskOverlayEffect"; }
        }

        public override string TargetControl
        {
            // The control name follows the file-wide pattern.
            get { return "MaskOverlayPixelShader"; }
        }
        #endregion
    }

    /// <summary>
    /// アンシャープマスクのViewModelを表現します。
    /// </summary>
    public class UnsharpMaskEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Typed handle on the UnsharpMaskEffect. Unlike most classes here, it is assigned before
        /// base parsing runs.
        /// </summary>
        private UnsharpMaskEffect _unsharp;

        public UnsharpMaskEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// Checks the element fully before calling the base, which reverses the order used by most
        /// classes in this file.
        /// </summary>
        protected override void Parse(PixelShaderEffectElement elm)
        {
            // A null element is rejected first with NullReference and the argument name "elm", so
            // the GetType() call in the second error message always has an object.
            if (elm == null)
                throw new PhotoMovieException(
                    BasicErrorCode.NullReference, "elm", GetType());

            // Runs only for a non-null element, so a null result here always means a wrong type,
            // never a missing element.
            _unsharp = elm as UnsharpMaskEffect;
            if (_unsharp == null)
            {
                throw new PhotoMovieException(
                    BasicErrorCode.InvalidGetAttribute, "(UnsharpMaskEffect):" + elm.GetType().FullName, GetType() );
            }
            // Base parsing runs only after both checks pass, so a rejected element never reaches
            // it. If this call throws, _unsharp has already been set.
            base.Parse(elm);
        }
        #region 各プロパティの取得/設定

        public override string TargetModel
        {
            // The name of the model class accepted in Parse.
            get { return "UnsharpMaskEffect"; }
        }

        public override string TargetControl
        {
            get { return "UnsharpMaskPixelShader"; }
        }

        /// <summary>
        /// Factor値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Factor
        {
            get { return _unsharp.Factor; }
            // Same write-then-notify pattern as the other effects. Factor, Scale and Level are
            // independent doubles.
            set { _unsharp.Factor = value; RaisePropertyChanged( "Factor" ); }
        }

        /// <summary>
        /// Scale値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Scale
        {
            get { return _unsharp.Scale; }
            // Scale exists on several effects, but each view model writes only to its own model.
            set { _unsharp.Scale = value; RaisePropertyChanged( "Scale" ); }
        }

        /// <summary>
        /// Level値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Level
        {
            get { return _unsharp.Level; }
            // Notifies "Level" for this view model alone.
            set { _unsharp.Level = value; RaisePropertyChanged( "Level" ); }
        }

        #endregion
    }

    /// <summary>
    /// トーンカーブのViewModelを表現します。
    /// </summary>
    public class ToneCurveEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Typed handle on the ToneCurveEffect; it is set by Parse.
        /// </summary>
        private ToneCurveEffect _tonecurve;
        public ToneCurveEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }
        protected override void Parse(PixelShaderEffectElement elm)
        {
            // The base parse runs before the type check, as in EdgeDetectEffectViewModel.
            base.Parse(elm);
            _tonecurve = elm as ToneCurveEffect;
            if (_tonecurve == null)
            {
                // Unlike the colon form used elsewhere, this message joins "(ToneCurveEffect)"
                // directly to the actual type's full name.
                throw new PhotoMovieException(
                    BasicErrorCode.InvalidGetAttribute, "(ToneCurveEffect)"  + elm.GetType().FullName, GetType() );
            }
        }

        #region 各プロパティの取得/設定

        public override string TargetModel
        {
            // Matches the ToneCurveEffect type that Parse accepts.
            get { return "ToneCurveEffect"; }
        }
        public override string TargetControl
        {
            get { return "ToneCurvePixelShader"; }
        }

        /// <summary>
        /// 赤値を設定、取得します。
        /// </summary>
        [Converter( typeof( DoubleArrayConverter ) )]
        public double[] RedTone
        {
            // Returns whatever array the model holds for the red channel. The element count is
            // neither fixed nor checked here.
            get { return _tonecurve.RedTone; }
            // Notification fires only when a whole array is assigned. Writing to an element of an
            // array obtained from the getter goes through no setter in this class and raises
            // nothing.
            set { _tonecurve.RedTone = value; RaisePropertyChanged( "RedTone" ); }
        }

        /// <summary>
        /// 緑値を設定、取得します。
        /// </summary>
        [Converter( typeof( DoubleArrayConverter ) )]
        public double[] GreenTone
        {
            get { return _tonecurve.GreenTone; }
            // Same rule as RedTone: replace the array to notify. In-place edits go unannounced by
            // this class.
            set { _tonecurve.GreenTone = value; RaisePropertyChanged( "GreenTone" ); }
        }

        /// <summary>
        /// 青値を設定、取得します。
        /// </summary>
        [Converter( typeof( DoubleArrayConverter ) )]
        public double[] BlueTone
        {
            get { return _tonecurve.BlueTone; }
            // The three channels are separate arrays. Nothing here requires them to have equal
            // lengths.
            set { _tonecurve.BlueTone = value; RaisePropertyChanged( "BlueTone" ); }
        }

        /// <summary>
        /// BlendRate値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double BlendRate
        {
            // A plain double that blends the curve result. It uses DoubleConverter, not
            // DoubleArrayConverter like the tone arrays.
            get { return _tonecurve.BlendRate; }
            set { _tonecurve.BlendRate = value; RaisePropertyChanged( "BlendRate" ); }
        }
        #endregion
    }

    /// <summary>
    /// ズームブラーのViewModelを表現します。
    /// </summary>
    public class ZoomBlurEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Typed handle on the ZoomBlurEffect; it is null until Parse accepts one.
        /// </summary>
        private ZoomBlurEffect _zoomblur;

        public ZoomBlurEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(PixelShaderEffectElement elm)
        {
            // Follows the base-first order.
            base.Parse(elm);
            _zoomblur = elm as ZoomBlurEffect;
            if (_zoomblur == null)
            {
                // The prefix has no colon before the type name, the same form as the tone curve
                // message.
                throw new PhotoMovieException(
                    BasicErrorCode.InvalidGetAttribute, "(ZoomBlurEffect)" +  elm.GetType().FullName, GetType() );
            }
        }

        #region 各プロパティの取得/設定

        public override string TargetModel
        {
            get { return "ZoomBlurEffect"; }
        }

        public override string TargetControl
        {
            get { return "ZoomBlurPixelShader"; }
        }

        /// <summary>
        /// CenterHorz値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double CenterHorz
        {
            get { return _zoomblur.CenterHorz; }
            // The horizontal and vertical centre are separate doubles, each notifying only its own
            // name.
            set { _zoomblur.CenterHorz = value; RaisePropertyChanged( "CenterHorz" ); }
        }

        /// <summary>
        /// CenterVert値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double CenterVert
        {
            get { return _zoomblur.CenterVert; }
            // Setting CenterVert does not touch or announce CenterHorz.
            set { _zoomblur.CenterVert = value; RaisePropertyChanged( "CenterVert" ); }
        }

        /// <summary>
        /// Amount値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Amount
        {
            get { return _zoomblur.Amount; }
            // Goes straight into the model.
            set { _zoomblur.Amount = value; RaisePropertyChanged( "Amount" ); }
        }

        /// <summary>
        /// スムージングの有無を設定、取得します。
        /// </summary>
        [Converter(typeof(BoolConverter))]
        public bool IsSmooth
        {
            get { return _zoomblur.IsSmooth; }
            // A boolean, bound through BoolConverter.
            set { _zoomblur.IsSmooth = value; RaisePropertyChanged("IsSmooth"); }
        }
        #endregion
    }

    /// <summary>
    /// 方向ブラーのViewModelを表現します。
    /// </summary>
    public class DirectionBlurEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Typed handle on the DirectionBlurEffect, assigned in Parse.
        /// </summary>
        private DirectionBlurEffect _directionblur;
        public DirectionBlurEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(PixelShaderEffectElement elm)
        {
            // The base parse runs before the cast.
            base.Parse(elm);
            _directionblur = elm as DirectionBlurEffect;
            if (_directionblur == null)
            {
                // The message is "(DirectionBlurEffect)" joined to the actual type's full name.
                throw new PhotoMovieException(
                    BasicErrorCode.InvalidGetAttribute, "(DirectionBlurEffect)" +  elm.GetType().FullName, GetType() );
            }
        }

        #region 各プロパティの取得/設定

        public override string TargetModel
        {
            get { return "DirectionBlurEffect"; }
        }

        public override string TargetControl
        {
            // The shader name pairs with DirectionBlurEffect, as in the other classes.
            get { return "DirectionBlurPixelShader"; }
        }

        /// <summary>
        /// Amount値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Amount
        {
            get { return _directionblur.Amount; }
            // Stores the blur amount and notifies "Amount".
            set { _directionblur.Amount = value; RaisePropertyChanged( "Amount" ); }
        }

        /// <summary>
        /// Angle値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Angle
        {
            get { return _directionblur.Angle; }
            // The angle is a plain double; no wrap-around or unit handling happens here.
            set { _directionblur.Angle = value; RaisePropertyChanged( "Angle" ); }
        }

        /// <summary>
        /// スムージングの有無を設定、取得します。
        /// </summary>
        [Converter(typeof(BoolConverter))]
        public bool IsSmooth
        {
            get { return _directionblur.IsSmooth; }
            // Same smoothing switch as in ZoomBlurEffectViewModel, but it writes to this class's
            // own model.
            set { _directionblur.IsSmooth = value; RaisePropertyChanged("IsSmooth"); }
        }
        #endregion
    }

    /// <summary>
    /// ルミナンスアルファブレンドのViewModelを表現します。
    /// </summary>
    public class LuminanceAlphaBlendEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Typed handle on the LuminanceAlphaBlendEffect; it is null until Parse succeeds.
        /// </summary>
        private LuminanceAlphaBlendEffect _luminancealpha;

        public LuminanceAlphaBlendEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(PixelShaderEffectElement elm)
        {
            // The base parse runs before the type check.
            base.Parse(elm);
            _luminancealpha = elm as LuminanceAlphaBlendEffect;
            if (_luminancealpha == null)
            {
                // The message is "(LuminanceAlphaBlendEffect)" joined to the actual type's full
                // name.
                throw new PhotoMovieException(
                    BasicErrorCode.InvalidGetAttribute, "(LuminanceAlphaBlendEffect)" +  elm.GetType().FullName, GetType() );
            }
        }

        #region 各プロパティの取得/設定

        public override string TargetModel
        {
            get { return "LuminanceAlphaBlendEffect"; }
        }

        public override string TargetControl
        {
            get { return "LuminanceAlphaBlendPixelShader"; }
        }


        /// <summary>
        /// AlphaValue値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double AlphaValue
        {
            get { return _luminancealpha.AlphaValue; }
            // Passes the value to the model unchanged; no clamping takes place in this class.
            set { _luminancealpha.AlphaValue = value; RaisePropertyChanged( "AlphaValue" ); }
        }

        /// <summary>
        /// IsDark値を設定、取得します。
        /// </summary>
        [Converter(typeof(BoolConverter))]
        public bool IsDark
        {
            get { return _luminancealpha.IsDark; }
            // The boolean switch, bound through BoolConverter.
            set { _luminancealpha.IsDark = value; RaisePropertyChanged("IsDark"); }
        }
        #endregion

    }

    /// <summary>
    /// ベベルのViewModelを表現します。
    /// </summary>
    public class BevelEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Typed handle on the BevelEffect, assigned only by Parse.
        /// </summary>
        private BevelEffect _bevel;
        public BevelEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }
        protected override void Parse(PixelShaderEffectElement elm)
        {
            // The base parse runs before the cast.
            base.Parse(elm);
            _bevel = elm as BevelEffect;
            if (_bevel == null)
            {
                // The message is "(BevelEffect)" joined to the actual type's full name.
                throw new PhotoMovieException(
                    BasicErrorCode.InvalidGetAttribute, "(BevelEffect)" + elm.GetType().FullName, GetType() );
            }
        }

        #region 各プロパティの取得/設定

        public override string TargetModel
        {
            get { return "BevelEffect"; }
        }

        public override string TargetControl
        {
            get { return "BevelPixelShader"; }
        }

        /// <summary>
        /// Degree値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Degree
        {
            get { return _bevel.Degree; }
            // Stores the degree as given; no unit conversion or wrapping happens in this view
            // model.
            set { _bevel.Degree = value; RaisePropertyChanged( "Degree" ); }
        }

        /// <summary>
        /// Scale値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Scale
        {
            get { return _bevel.Scale; }
            // Writes to this bevel's model only, though other effects also have a Scale.
            set { _bevel.Scale = value; RaisePropertyChanged( "Scale" ); }
        }

        /// <summary>
        /// Force値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Force
        {
            get { return _bevel.Force; }
            // Notifies "Force" after the model has been updated.
            set { _bevel.Force = value; RaisePropertyChanged( "Force" ); }
        }
        #endregion

    }

    /// <summary>
    /// 特定色変更のViewModelを表現します。
    /// </summary>
    public class TransColorEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Typed handle on the TransColorEffect. Like UnsharpMaskEffectViewModel, it is set before
        /// base parsing.
        /// </summary>
        private TransColorEffect _transcolor;

        public TransColorEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// Uses the check-first order: null element, then wrong type, then the base parse.
        /// </summary>
        protected override void Parse(PixelShaderEffectElement elm)
        {
            // A null element raises NullReference with the argument name before any cast, so the
            // GetType() call in the next error always has an object.
            if (elm == null)
                throw new PhotoMovieException(
                    BasicErrorCode.NullReference,
                    "elm", GetType());

            // The element is known to be non-null here, so a null result can only mean the wrong
            // subtype.
            _transcolor = elm as TransColorEffect;
            if (_transcolor == null)
            {
                throw new PhotoMovieException(
                    BasicErrorCode.InvalidGetAttribute,
                    "(TransColorEffect):" + elm.GetType().FullName, GetType());
            }
            // Reached only by a TransColorEffect, so the base never parses an element this class
            // would refuse.
            base.Parse(elm);
        }

        #region 各プロパティの取得/設定

        public override string TargetModel
        {
            get { return "TransColorEffect"; }
        }

        public override string TargetControl
        {
            get { return "TransColorPixelShader"; }
        }

        /// <summary>
        /// EffectRate値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double EffectRate
        {
            get { return _transcolor.EffectRate; }
            // The rate is stored as given.
            set { _transcolor.EffectRate = value; RaisePropertyChanged( "EffectRate" ); }
        }

        /// <summary>
        /// 置換される色を設定、取得します。
        /// </summary>
        [Converter( typeof( ColorParameterConverter ) )]
        public DesignColor TransColor
        {
            get { return _transcolor.TransColor; }
            // A DesignColor, bound through ColorParameterConverter like the colors in
            // ColorPickerEffectViewModel.
            set { _transcolor.TransColor = value; RaisePropertyChanged( "TransColor" ); }
        }
        #endregion
    }

    /// <summary>
    /// プロジェクションのViewModelを表現します。
    /// </summary>
    public class ProjectionEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Typed handle on the ProjectionEffect, assigned before base parsing.
        /// </summary>
        private ProjectionEffect _projection;

        public ProjectionEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// Same check-first order as TransColorEffectViewModel and UnsharpMaskEffectViewModel.
        /// </summary>
        protected override void Parse(PixelShaderEffectElement elm)
        {
            // Null is caught before the cast with a NullReference error rather than reaching the
            // type-mismatch branch.
            if (elm == null)
                throw new PhotoMovieException(
                    BasicErrorCode.NullReference,
                    "elm", GetType());

            _projection = elm as ProjectionEffect;
            if (_projection == null)
            {
                throw new PhotoMovieException(
                    BasicErrorCode.InvalidGetAttribute,
                    "(ProjectionEffect):" + elm.GetType().FullName, GetType());
            }
            // Runs last, only for an element that is a ProjectionEffect.
            base.Parse(elm);
        }

        #region 各プロパティの取得/設定

        public override string TargetModel
        {
            get { return "ProjectionEffect"; }
        }

        public override string TargetControl
        {
            get { return "ProjectionPixelShader"; }
        }

        /// <summary>
        /// Fovy値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Fovy
        {
            get { return _projection.Fovy; }
            // Writes the value to the model and notifies "Fovy".
            set { _projection.Fovy = value; RaisePropertyChanged( "Fovy" ); }
        }

        /// <summary>
        /// ZN値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double ZN
        {
            get { return _projection.ZN; }
            // ZN and ZF are set independently; this class does not check their order against each
            // other.
            set { _projection.ZN = value; RaisePropertyChanged( "ZN" ); }
        }

        /// <summary>
        /// ZF値を設定、取得します。
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double ZF
        {
            get { return _projection.ZF; }
            // A double with no relation to ZN enforced here.
            set { _projection.ZF = value; RaisePropertyChanged( "ZF" ); }
        }
        #endregion
    }

    /// <summary>
    /// 変数コレクションチップを表現します。
    /// </summary>
    public class VariableCollectionTip
    {
        /// <summary>
        /// 変数名を設定取得します。
        /// </summary>
        public string AccessName
        {
            // An auto-property with no validation; it starts as null until a caller sets it.
            get;
            set;
        }

        /// <summary>
        /// 変数を保持しているビューモデルを設定、取得します。
        /// </summary>
        public IBasicViewModel VariableBody
        {
            // Holds any IBasicViewModel. Nothing here ties it to AccessName, and it starts as
            // null.
            get;
            set;
        }
    }
}
