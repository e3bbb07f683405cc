/*
 * Models pixel shader effects as a family of attribute-backed elements. An abstract base holds the
 * mask settings and a display order, and each concrete effect adds its own typed attributes with
 * defaults in its constructor. Base constructors run first, so the BlurEffect subclasses also
 * carry Factor and Scale. Every class keeps its own static view model name, exposed both by a
 * static ViewModelCreate and by the TargetViewModel override. EffectResource instead points to
 * another resource by name and caches the lookup.
 */
using System.Windows;
using System.Windows.Controls;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.Model.PhotoMovie {
	/**
	 * ピクセルシェーダー要素の基本クラス
	 */
	public abstract class PixelShaderEffectElement : BaseElement {

		/// <summary>
		/// Every effect starts with an empty mask file name, zero bias and both mask flags off;
		/// subclasses may change these after this constructor runs.
		/// </summary>
		protected PixelShaderEffectElement() {
			_maskfilename = CreateObjectAttribute("MaskFileName", new ExtBase64Converter(), typeof(string), string.Empty);
			_biasvalue = CreateValueAttribute("BiasValue", 0.0);
			_maskrev = CreateObjectAttribute("MaskRev", new BoolConverter(), typeof(bool), false);
			_maskusealpha = CreateObjectAttribute("MaskUseAlpha", new BoolConverter(), typeof(bool), false);
		}

		/**
		 * コピーを行います。
		 */
		public override void Copy(IBasicModelElement source) {
			// Order is an ordinary auto-property, not an attribute, so it is copied here by hand
			// after the base copy. A source of another type leaves Order unchanged.
			base.Copy(source);
			var src = source as PixelShaderEffectElement;
			if (src == null) {
				return;
			}
			Order = src.Order;
		}
		
		/**
		 * 表示順番
		 */
		public double Order { get; set; }

		/**
		 * マスクファイル名
		 */
		public string MaskFileName {
			// Stored through the same converter type as DesignText.Text, with an empty string
			// rather than null as the default.
			get { return (string) _maskfilename.TargetObject; }
			set { _maskfilename.TargetObject = value; }
		}
		/**
		 * バイアス量
		 */
		public double BiasValue {
			get { return _biasvalue.Value;  }
			set { _biasvalue.Value = value; }
		}
		/**
		 * マスクを反転して使用するかどうか
		 */
		public bool MaskRev {
			get { return (bool) _maskrev.TargetObject; }
			set { _maskrev.TargetObject = value; }
		}
		/**
		 * マスクファイルのRGBを無視して、αを使用する
		 */
		public bool MaskUseAlpha {
			get { return (bool) _maskusealpha.TargetObject; }
			set { _maskusealpha.TargetObject = value; }
		}

		private IAttribute _maskfilename;
		private IAttribute _biasvalue;
		private IAttribute _maskrev;
		private IAttribute _maskusealpha;
	}

	/// <summary>
	/// Refers to another resource by its Target name instead of holding effect parameters of its
	/// own, though it still inherits the mask attributes and Order.
	/// </summary>
	public class EffectResource : PixelShaderEffectElement {

		private static string _targetviewmodel = "EffectResourceViewModel";
		/// <summary>
		/// Fixed name exposed for callers; nothing in this class compares Target with it.
		/// </summary>
		public static string SystemCreateTarget {
			get { return "_systemcreated"; }
		}

		/// <summary>
		/// Target starts as an empty string, so TargetResource looks up the resource named by that
		/// empty value until Target is set.
		/// </summary>
		public EffectResource() {
			_target = CreateStringAttribute("Target", "");
		}

		/// <summary>
		/// The resource is looked up once on first access and cached; changing Target afterwards
		/// clears the cache, so the next access looks up the new resource.
		/// </summary>
		public Resource TargetResource {
			get {
				// Null also marks the cache as empty, so a lookup that returns null is repeated on
				// every access until it succeeds.
				if (_targetresource == null) {
					_targetresource = GetResource(Target);
				}
				return _targetresource;
			}
		}
		
		public string Target {
			get {
				return _target.TargetString;
			}
			set {
				_target.TargetString = value;
				_targetresource = null;
			}
		}

		private Resource _targetresource;
		private IAttribute _target;

		/// <summary>
		/// Static per class: each effect type below declares its own _targetviewmodel and
		/// ViewModelCreate, so changing one type's name leaves the others, including base classes,
		/// untouched.
		/// </summary>
		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}
		/// <summary>
		/// Returns this exact class's static name, so subclasses must override it again to report
		/// their own.
		/// </summary>
		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}
	}

	/// <summary>
	/// Inherits Target and the cached lookup unchanged and differs from EffectResource only in its
	/// view model name.
	/// </summary>
	public class TipEffectResource : EffectResource {
		private static string _targetviewmodel = "TipEffectResourceViewModel";

		public TipEffectResource() {

		}

		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}
		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}
	}

	/**
	 * 塗りつぶし
	 */
	public class FillEffect : PixelShaderEffectElement {

		private static string _targetviewmodel = "FillEffectViewModel";

		public FillEffect() {
			// The default fill colour is opaque white, all four channels at 1.0.
			_filtercolor = CreateObjectAttribute("FilterColor", new ColorParameterConverter(), typeof(DesignColor), new DesignColor() { Red = 1.0, Green = 1.0, Blue = 1.0, Alpha = 1.0 });
		}

		/**
		 * 塗りつぶし色
		 */
		public DesignColor FilterColor {
			get { return (DesignColor) _filtercolor.TargetObject; }
			set { _filtercolor.TargetObject = value; }
		}

		private IAttribute _filtercolor;

		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}
		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}
	}

	/**
	 * 合成
	 */
	public class BltEffect : PixelShaderEffectElement {

		private static string _targetviewmodel = "BltEffectViewModel";

		public BltEffect() {
			// The blend mode is converted by the generic enum converter and defaults to Normal.
			_bltmode = CreateObjectAttribute("BltMode", new EnumConverter<ShaderBltMode>(), typeof(ShaderBltMode), ShaderBltMode.Normal);
		}

		/**
		 * 合成モード
		 */
		public ShaderBltMode BltMode{
			get { return (ShaderBltMode) _bltmode.TargetObject; }
			set { _bltmode.TargetObject = value; }
		}
		
		private IAttribute _bltmode;

		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}
		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}
	}

	/**
	 * モノクロエフェクト
	 */
	public class MonochromeEffect : PixelShaderEffectElement {

		private static string _targetviewmodel = "MonochromeEffectViewModel";
		public MonochromeEffect() {
			// Same opaque white default as FillEffect, kept in a separate attribute of this class.
			_filtercolor = CreateObjectAttribute("FilterColor", new ColorParameterConverter(), typeof(DesignColor), new DesignColor(){ Red = 1.0, Green = 1.0, Blue = 1.0, Alpha = 1.0});
		}

		/**
		 * フィルター色
		 */
		public DesignColor FilterColor {
			get { return (DesignColor) _filtercolor.TargetObject; }
			set { _filtercolor.TargetObject = value; }
		}

		private IAttribute _filtercolor;

		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}
		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}
	}

	/**
	 * 染色エフェクト
	 */
	public class MonoOverlayEffect : PixelShaderEffectElement {

		private static string _targetviewmodel = "MonoOverlayEffectViewModel";
	
		public MonoOverlayEffect() {
			// Defaults: the colour given here, BlendLevel 0.5 and OverlayMode Blend, which has its
			// own converter.
			_filtercolor = CreateObjectAttribute("FilterColor", new ColorParameterConverter(), typeof(DesignColor), new DesignColor(){ Red = 1.0, Green = 1.2, Blue = 1.0, Alpha = 1.0});
			_blendlevel = CreateValueAttribute("BlendLevel", 0.5);
			_overlaymode = CreateObjectAttribute("OverlayMode", new PixelShaderOverlayModeConverter(), typeof(PixelShaderOverlayMode), PixelShaderOverlayMode.Blend);
		}

		/**
		 * フィルター色
		 */
		public DesignColor FilterColor {
			get { return (DesignColor) _filtercolor.TargetObject; }
			set { _filtercolor.TargetObject = value; }
		}
		/**
		 * ブレンド量
		 */
		public double BlendLevel {
			get { return _blendlevel.Value; }
			set { _blendlevel.Value = value; }
		}
		/**
		 * 合成モード
		 */
		public PixelShaderOverlayMode OverlayMode {
			get { return (PixelShaderOverlayMode) _overlaymode.TargetObject; }
			set { _overlaymode.TargetObject = value; }
		}

		private IAttribute _filtercolor;
		private IAttribute _blendlevel;
		private IAttribute _overlaymode;

		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}
		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}
	}

	/**
	 * ティルトシフトエフェクト
	 */
	public class TiltShiftEffect : PixelShaderEffectElement {

		private static string _targetviewmodel = "TiltShiftEffectViewModel";
	
		public TiltShiftEffect() {
			// Defaults: Scale 2, CenterPosition 0.5, FocusArea 0.1, GradArea 0.4, Degree 0,
			// Saturation 2.5, HorzPosition 0.5, CircleRatio 1 and ClipSize 1.
			_scale =CreateValueAttribute("Scale", 2.0);
			_centerposition = CreateValueAttribute("CenterPosition", 0.5);
			_focusarea = CreateValueAttribute("FocusArea", 0.1);
			_gradarea = CreateValueAttribute("GradArea" , 0.4);
			_degree = CreateValueAttribute("Degree", 0.0);
			_saturation = CreateValueAttribute("Saturation", 2.5);
			_horzposition = CreateValueAttribute("HorzPosition", 0.5);
			_circleratio = CreateValueAttribute("CircleRatio", 1.0);
			// Both type settings start as Linear and each uses its own converter.
			_focustype = CreateObjectAttribute("FocusType", new TiltShiftFocusTypeConverter(), typeof(TiltShiftFocusType), TiltShiftFocusType.Linear);
			_blurtype = CreateObjectAttribute("BlurType", new TiltShiftBlurTypeConverter(), typeof(TiltShiftBlurType), TiltShiftBlurType.Linear);
			_clipsize = CreateValueAttribute("ClipSize", 1.0);
		}

		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}

		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}

		/**
		 * 比
		 */
		public double Scale {
			get { return _scale.Value;  }
			set { _scale.Value = value; }
		}
		/**
		 * 中心位置
		 */
		public double CenterPosition {
			get { return _centerposition.Value;  }
			set { _centerposition.Value = value; }
		}
		/**
		 * フォーカスエリア
		 */
		public double FocusArea {
			get { return _focusarea.Value;  }
			set { _focusarea.Value = value; }
		}
		/**
		 * グラデーションエリア
		 */
		public double GradArea {
			get { return _gradarea.Value;  }
			set { _gradarea.Value = value; }
		}
		/**
		 * 角度
		 */
		public double Degree {
			get { return _degree.Value;  }
			set { _degree.Value = value; }
		}
		/**
		 * 彩度
		 */
		public double Saturation {
			get { return _saturation.Value;  }
			set { _saturation.Value = value; }
		}
		/**
		 * 左右位置
		 */
		public double HorzPosition {
			get { return _horzposition.Value;  }
			set { _horzposition.Value = value; }
		}
		/**
		 * 円比
		 */
		public double CircleRatio {
			get { return _circleratio.Value;  }
			set { _circleratio.Value = value; }
		}
		/**
		 * クリップサイズ
		 */
		public double ClipSize {
			get { return _clipsize.Value;  }
			set { _clipsize.Value = value; }
		}
		/**
		 * フォーカス種類
		 */
		public TiltShiftFocusType FocusType {
			get { return (TiltShiftFocusType) _focustype.TargetObject; }
			set { _focustype.TargetObject = value; }
		}
		/**
		 * ぼかし種類
		 */
		public TiltShiftBlurType BlurType {
			get { return (TiltShiftBlurType) _blurtype.TargetObject; }
			set { _blurtype.TargetObject = value; }
		}

		private IAttribute _scale;
		private IAttribute _centerposition;
		private IAttribute _focusarea;
		private IAttribute _gradarea;
		private IAttribute _degree;
		private IAttribute _saturation;
		private IAttribute _horzposition;
		private IAttribute _circleratio;
		private IAttribute _focustype;
		private IAttribute _blurtype;
		private IAttribute _clipsize;
	}

	/**
	 * ぼかしエフェクト
	 */
	public class BlurEffect : PixelShaderEffectElement {

		private static string _targetviewmodel = "BlurEffectViewModel";

		/// <summary>
		/// Factor defaults to 20 and Scale to 1. SoftFocusEffect, LightBloomEffect, HighLightEffect
		/// and InnerGrowEffect run this constructor first, so they get these two attributes before
		/// adding their own.
		/// </summary>
		public BlurEffect() {
			_factor = CreateValueAttribute("Factor", 20.0);
			_scale = CreateValueAttribute("Scale", 1.0);
		}

		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}
		/// <summary>
		/// Each BlurEffect subclass overrides this again; without that, it would report
		/// BlurEffectViewModel.
		/// </summary>
		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}

		/**
		 * ぼかし量
		 */
		public double Factor {
			get { return _factor.Value;  }
			set { _factor.Value = value; }
		}
		/**
		 * 適用倍率
		 */
		public double Scale {
			get { return _scale.Value;  }
			set { _scale.Value = value; }
		}

		private IAttribute _factor;
		private IAttribute _scale;
	}

	/**
	 * 複数のぼかしを組み合わせたぼかし
	 */
	public class TriBlurEffect : PixelShaderEffectElement {
		private static string _targetviewmodel = "TriBlurEffectViewModel";
		
		public TriBlurEffect() {
			// Holds two factor and scale pairs, 20 with 4 and 20 with 8, plus two blend levels of
			// 0.5 and 0.33. None of these values are shared with BlurEffect, since this class
			// derives directly from the shader base.
			_factor1 = CreateValueAttribute("Factor1", 20.0);
			_factor2 = CreateValueAttribute("Factor2", 20.0);
			_scale1 = CreateValueAttribute("Scale1", 4.0);
			_scale2 = CreateValueAttribute("Scale2", 8.0);
			_blendlevel1 = CreateValueAttribute("BlendLevel1", 0.5);
			_blendlevel2 = CreateValueAttribute("BlendLevel2", 0.33);
		}

		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}
		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}

		/**
		 * 第一ぼかし量
		 */
		public double Factor1 {
			get { return _factor1.Value;  }
			set { _factor1.Value = value; }
		}
		/**
		 * 第一適用倍率
		 */
		public double Scale1 {
			get { return _scale1.Value;  }
			set { _scale1.Value = value; }
		}
		/**
		 * 第二ぼかし量
		 */
		public double Factor2 {
			get { return _factor2.Value;  }
			set { _factor2.Value = value; }
		}
		/**
		 * 第二適用倍率
		 */
		public double Scale2 {
			get { return _scale2.Value;  }
			set { _scale2.Value = value; }
		}
		/// <summary>
		/// BlendLevel1 and BlendLevel2 are plain value attributes like the factors, defaulting to
		/// 0.5 and 0.33.
		/// </summary>
		public double BlendLevel1 {
			get { return _blendlevel1.Value;  }
			set { _blendlevel1.Value = value; }
		}
		public double BlendLevel2 {
			get { return _blendlevel2.Value;  }
			set { _blendlevel2.Value = value; }
		}

		private IAttribute _factor1;
		private IAttribute _scale1;
		private IAttribute _factor2;
		private IAttribute _scale2;
		private IAttribute _blendlevel1;
		private IAttribute _blendlevel2;
	}

	/**
	 * ソフトフォーカスエフェクト
	 */
	public class SoftFocusEffect : BlurEffect {

		private static string _targetviewmodel = "SoftFocusEffectViewModel";

		public SoftFocusEffect() {
			// Adds BlendLevel, default 1.0, on top of the inherited Factor 20 and Scale 1.
			_blendlevel = CreateValueAttribute("BlendLevel", 1.0);
		}

		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}
		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}

		/**
		 * ブレンド量
		 */
		public double BlendLevel {
			get { return _blendlevel.Value;  }
			set { _blendlevel.Value = value; }
		}

		private IAttribute _blendlevel;

	}

	/**
	 * 光彩
	 */
	public class LightBloomEffect : BlurEffect {
		private static string _targetviewmodel = "LightBloomEffectViewModel";

		public LightBloomEffect() {
			// Adds Level 0.8 and Force 1.0 to the inherited blur attributes.
			_level = CreateValueAttribute("Level", 0.8);
			_force = CreateValueAttribute("Force", 1.0);
		}

		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}
		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}

		/**
		 * 光彩レベル
		 */
		public double Level {
			get { return _level.Value;  }
			set { _level.Value = value; }
		}
		/**
		 * 光彩の強さ
		 */
		public double Force {
			get { return _force.Value;  }
			set { _force.Value = value; }
		}
		
		private IAttribute _level;
		private IAttribute _force;
		
	}

	/**
	 * ハイライト
	 */
	public class HighLightEffect : BlurEffect {
		private static string _targetviewmodel = "HighLightEffectViewModel";
	
		public HighLightEffect() {
			// Adds Level 0.9 and BlendLevel 0.15 to the inherited blur attributes; this BlendLevel
			// is a separate attribute from SoftFocusEffect's.
			_level = CreateValueAttribute("Level", 0.9);
			_blendlevel = CreateValueAttribute("BlendLevel", 0.15);
		}

		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}
		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}

		/**
		 * ハイライトレベル
		 */
		public double Level {
			get { return _level.Value;  }
			set { _level.Value = value; }
		}
		/**
		 * ブレンド量
		 */
		public double BlendLevel {
			get { return _blendlevel.Value;  }
			set { _blendlevel.Value = value; }
		}

		private IAttribute _level;
		private IAttribute _blendlevel;
	}

	/**
	 * 内側輪郭
	 */
	public class InnerGrowEffect : BlurEffect {
		private static string _targetviewmodel = "InnerGrowEffectViewModel";

		public InnerGrowEffect() {
			// The outline colour defaults to opaque black, RGB at 0.0 and alpha at 1.0, alongside
			// the inherited blur Factor and Scale.
			_growcolor = CreateObjectAttribute("GrowColor", new ColorParameterConverter(), typeof(DesignColor), new DesignColor(){ Red = 0.0, Green = 0.0, Blue = 0.0, Alpha = 1.0});
		}

		/**
		 * 輪郭色
		 */
		public DesignColor GrowColor {
			get { return (DesignColor) _growcolor.TargetObject; }
			set { _growcolor.TargetObject = value; }
		}

		private IAttribute _growcolor;

		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}
		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}
	}

	/**
	 * 透過度合成
	 */
	public class AlphaBlendEffect : PixelShaderEffectElement {
		private static string _targetviewmodel = "AlphaBlendEffectViewModel";
		
		public AlphaBlendEffect() {
			// AlphaValue defaults to 0.5 and Force to 0.0.
			_alphavalue = CreateValueAttribute("AlphaValue", 0.5);
			_force = CreateValueAttribute("Force", 0.0);
		}

		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}

		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}

		/**
		 * ブレンド量
		 */
		public double AlphaValue {
			get { return _alphavalue.Value;  }
			set { _alphavalue.Value = value; }
		}
		/**
		 * 強制変換
		 */
		public double Force {
			get { return _force.Value;  }
			set { _force.Value = value; }
		}

		private IAttribute _alphavalue;
		private IAttribute _force;

	}

	/**
	 * マスク用エフェクト
	 */
	public class AlphaMaskEffect : PixelShaderEffectElement {
		private static string _targetviewmodel = "AlphaMaskEffectViewModel";

		public AlphaMaskEffect() {
			// The base constructor has already created MaskUseAlpha as false, so this setter is
			// what turns it on by default for mask effects only.
			_maskpattern = CreateStringAttribute("MaskPattern", string.Empty);
			MaskUseAlpha = true;
		}

		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}
		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}

		/**
		 * マスクパターン
		 */
		public string MaskPattern {
			// Read and written as a plain string attribute with an empty default, not through a
			// converter.
			get { return _maskpattern.TargetString;  }
			set { _maskpattern.TargetString = value; }
		}

		private IAttribute _maskpattern;
	}

	/**
	 * 油絵風
	 */
	public class OilPaintEffect : PixelShaderEffectElement {
		private static string _targetviewmodel = "OilPaintEffectViewModel";
		public OilPaintEffect() {
			// PaintType is an int stored through IntConverter and starts at 0; Detail is a double
			// value starting at 1024.
			_painttype = CreateObjectAttribute("PaintType", new IntConverter(), typeof(int), 0);
			_detail = CreateValueAttribute("Detail", 1024.0);
		}
		
		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}
		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}

		/**
		 * 油絵分類
		 */
		public int PaintType {
			// The stored object is unboxed straight to int, so it has to hold an int for this cast
			// to succeed.
			get { return (int) _painttype.TargetObject;  }
			set { _painttype.TargetObject = value; }
		}

		/**
		 * 油絵の細かさ
		 */
		public double Detail {
			get { return _detail.Value;  }
			set { _detail.Value = value; }
		}
		private IAttribute _painttype;
		private IAttribute _detail;
	}

}
