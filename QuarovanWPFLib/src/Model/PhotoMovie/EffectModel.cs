/*
 * Defines the parameter models for a set of pixel-shader effects, one class per effect, all
 * derived from PixelShaderEffectElement. Each constructor calls the base constructor and then
 * registers its parameters as named attributes with default values. Plain numbers go through
 * CreateValueAttribute and are read through Value. Colors, points, flags, enums and arrays go
 * through CreateObjectAttribute with a converter and a target type, and are read through
 * TargetObject. Every class keeps a static view-model name, shared by all its instances, that its
 * TargetViewModel override returns; PrintEffect also keeps a color list outside the attribute
 * mechanism, which it writes out and copies itself.
 */
using Quarovan.WPFLib.Common;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Xml;
using System.Xml.XPath;

namespace Quarovan.WPFLib.Model.PhotoMovie {
	/// <summary>
	/// Shadow parameters: two distances, a scale and a gamma as numbers, plus a shadow color as an
	/// object attribute.
	/// </summary>
	public class DropDownShadowEffect : PixelShaderEffectElement {
		/// <summary>
		/// Each field holds the handle returned by the base's attribute factory; the public
		/// properties below read and write through these handles and keep no value of their own.
		/// </summary>
		private IAttribute _dist_x;
		private IAttribute _dist_y;
		private IAttribute _scale;
		private IAttribute _gamma;
		private IAttribute _shadowcolor;

		/// <summary>
		/// The base constructor runs first, so the attribute factories are usable here; defaults
		/// are DistX 0, DistY 0, Scale 0, Gamma 0.5 and an opaque black shadow (all color channels
		/// 0, Alpha 1).
		/// </summary>
		public DropDownShadowEffect()
			: base() {

			_dist_x =
				CreateValueAttribute("DistX", 0.0);
				
			_dist_y =
				CreateValueAttribute("DistY", 0.0);

			_scale =
				CreateValueAttribute("Scale", 0.0);

			_gamma =
				CreateValueAttribute("Gamma", 0.5);

			// The color is paired with ColorParameterConverter and the target type DesignColor, so
			// it is read through TargetObject rather than Value.
			_shadowcolor =
				CreateObjectAttribute("ShadowColor", new ColorParameterConverter(), typeof(DesignColor), new DesignColor() { Red = 0.0, Green = 0.0, Blue = 0.0, Alpha = 1.0 });
		}

		/// <summary>
		/// Static, so one value serves every DropDownShadowEffect; assigning ViewModelCreate
		/// changes TargetViewModel for instances that already exist as well as new ones.
		/// </summary>
		static string _targetviewmodel = "DropDownShadowEffectViewModel";
		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		/// <summary>
		/// Reads the static on each call instead of capturing it at construction, which is why a
		/// later change to ViewModelCreate is seen at once.
		/// </summary>
		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}

		public double DistX { get { return (double)_dist_x.Value; } set { _dist_x.Value = value; } }
		public double DistY { get { return (double)_dist_y.Value; } set { _dist_y.Value = value; } }
		public double Scale { get { return (double)_scale.Value; } set { _scale.Value = value; } }
		public double Gamma { get { return (double)_gamma.Value; } set { _gamma.Value = value; } }
		/// <summary>
		/// The getter casts TargetObject, so an object of another type stored in this attribute
		/// raises InvalidCastException on read.
		/// </summary>
		public DesignColor ShadowColor { get { return (DesignColor)(_shadowcolor.TargetObject); } set { _shadowcolor.TargetObject = value; } }
	}

	/// <summary>
	/// Edge shadow parameters: a center point, a radius, an angle-like Theta, a shadow color and a
	/// flag for taking the aspect from the source; VignetteEffect builds on this set.
	/// </summary>
	public class EdgeShadowEffect : PixelShaderEffectElement {
		private IAttribute _centerposition;
		private IAttribute _radius;
		private IAttribute _theta;
		private IAttribute _shadowcolor;
		private IAttribute _aspectbysource;

		public EdgeShadowEffect()
			: base() {

			// The full name selects the library's PointConverter; with System.Windows also
			// imported, the bare name would be ambiguous with System.Windows.PointConverter. The
			// default point is (0.5, 0.5).
			_centerposition =
				CreateObjectAttribute("CenterPosition", new Quarovan.WPFLib.Common.PointConverter(), typeof(Point), new Point(0.5, 0.5));

			_radius =
				CreateValueAttribute("Radius", 0.65);

			_theta =
				CreateValueAttribute("Theta", 1.0);

			// Opaque black by default, the same channel values as DropDownShadowEffect, only
			// listed in a different order.
			_shadowcolor =
				CreateObjectAttribute("ShadowColor", new ColorParameterConverter(), typeof(DesignColor), new DesignColor() { Red = 0.0, Blue = 0.0, Green = 0.0, Alpha = 1.0 });

			// The flag is stored as an object through BoolConverter, with false as its default.
			_aspectbysource =
				CreateObjectAttribute("AspectBySource", new BoolConverter(), typeof(bool), false);
		}

		/// <summary>
		/// Per-class static name, read by the TargetViewModel override below.
		/// </summary>
		static string _targetviewmodel = "EdgeShadowEffectViewModel";
		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}

		/// <summary>
		/// Point is a struct, so the getter returns a copy; setting X or Y on the result does not
		/// reach the attribute, so assign a whole new Point instead.
		/// </summary>
		public Point CenterPosition { get { return (Point)_centerposition.TargetObject; } set { _centerposition.TargetObject = value; } }
		public double Radius { get { return _radius.Value; } set { _radius.Value = value; } }
		public double Theta { get { return _theta.Value; } set { _theta.Value = value; } }
		public DesignColor ShadowColor { get { return (DesignColor)_shadowcolor.TargetObject; } set { _shadowcolor.TargetObject = value; } }
		/// <summary>
		/// Unboxes the stored object, so the attribute must hold a bool for this getter to succeed.
		/// </summary>
		public bool AspectBySource { get { return (bool)_aspectbysource.TargetObject; } set { _aspectbysource.TargetObject = value; } }
	}

	/// <summary>
	/// The base constructor runs first and creates the five edge-shadow attributes; this class then
	/// adds Aspect and OverlayMode, so each instance carries seven attributes.
	/// </summary>
	public class VignetteEffect : EdgeShadowEffect {
		private IAttribute _aspect;
		private IAttribute _overlaymode;

		public VignetteEffect()
			: base() {

			_aspect =
				CreateValueAttribute("Aspect", 1.0);

			// The enum default Blend is stored boxed as an object through
			// PixelShaderOverlayModeConverter.
			_overlaymode =
				CreateObjectAttribute("OverlayMode", new PixelShaderOverlayModeConverter(), typeof(PixelShaderOverlayMode), PixelShaderOverlayMode.Blend);
		}

		/// <summary>
		/// Hides EdgeShadowEffect.ViewModelCreate with a separate static, so the two names are set
		/// independently and changing the base name does not affect vignettes.
		/// </summary>
		static string _targetviewmodel = "VignetteEffectViewModel";
		public static new string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		/// <summary>
		/// This override is needed because the inherited one reads EdgeShadowEffect's static;
		/// without it a vignette would report the edge-shadow view-model name.
		/// </summary>
		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}

		public double Aspect { get { return _aspect.Value; } set { _aspect.Value = value; } }
		public PixelShaderOverlayMode OverlayMode { get { return (PixelShaderOverlayMode)_overlaymode.TargetObject; } set { _overlaymode.TargetObject = value; } }
	}

	/// <summary>
	/// Bloom parameters: intensity and saturation for the base image and for the bloom, all four
	/// defaulting to 1.0.
	/// </summary>
	public class BloomEffect : PixelShaderEffectElement {
		private IAttribute _baseintensity;
		private IAttribute _basesaturation;
		private IAttribute _bloomintensity;
		private IAttribute _bloomsaturation;

		public BloomEffect()
			: base() {

			_baseintensity =
				CreateValueAttribute("BaseIntensity", 1.0);

			_basesaturation =
				CreateValueAttribute("BaseSaturation", 1.0);

			_bloomintensity =
				CreateValueAttribute("BloomIntensity", 1.0);

			_bloomsaturation =
				CreateValueAttribute("BloomSaturation", 1.0);

		}

		/// <summary>
		/// Same per-class static pattern: the name is shared by all BloomEffect instances and read
		/// on each TargetViewModel call.
		/// </summary>
		static string _targetviewmodel = "BloomEffectViewModel";
		public static new string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}

		public double BaseIntensity { get { return _baseintensity.Value; } set { _baseintensity.Value = value; } }
		public double BaseSaturation { get { return _basesaturation.Value; } set { _basesaturation.Value = value; } }
		public double BloomIntensity { get { return _bloomintensity.Value; } set { _bloomintensity.Value = value; } }
		public double BloomSaturation { get { return _bloomsaturation.Value; } set { _bloomsaturation.Value = value; } }

	}

	/// <summary>
	/// Ripple parameters: a center point plus amplitude, frequency and phase as numbers.
	/// </summary>
	public class RippleEffect : PixelShaderEffectElement {
		private IAttribute _centerpositoin;
		private IAttribute _amplitude;
		private IAttribute _frequency;
		private IAttribute _phase;

		public RippleEffect()
			: base() {

			// Same center default (0.5, 0.5) and the same library PointConverter as
			// EdgeShadowEffect.
			_centerpositoin =
				CreateObjectAttribute("CenterPosition", new Quarovan.WPFLib.Common.PointConverter(), typeof(Point), new Point(0.5, 0.5));

			_amplitude =
				CreateValueAttribute("Amplitude", 0.1);

			// Defaults are amplitude 0.1, frequency 50.0 and phase 0.0.
			_frequency =
				CreateValueAttribute("Frequency", 50.0);

			_phase =
				CreateValueAttribute("Phase", 0.0);

		}

		static string _targetviewmodel = "RippleEffectViewModel";
		public static new string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}

		/// <summary>
		/// Returns a copy of the stored Point, so assign a whole point to change it.
		/// </summary>
		public Point CenterPosition { get { return (Point)_centerpositoin.TargetObject; } set { _centerpositoin.TargetObject = value; } }
		public double Amplitude { get { return _amplitude.Value; } set { _amplitude.Value = value; } }
		public double Frequency { get { return _frequency.Value; } set { _frequency.Value = value; } }
		public double Phase { get { return _phase.Value; } set { _phase.Value = value; } }

	}

	/// <summary>
	/// Brightness parameters with defaults Force 1.0, EffectRate -1.0 and Brightness 0.0.
	/// </summary>
	public class BrightnessEffect : PixelShaderEffectElement {
		private IAttribute _force;
		private IAttribute _effectrate;
		private IAttribute _brightness;

		public BrightnessEffect()
			: base() {

			_force =
				CreateValueAttribute("Force", 1.0);

			_effectrate =
				CreateValueAttribute("EffectRate", -1.0);

			_brightness =
				CreateValueAttribute("Brightness", 0.0);
		}

		static string _targetviewmodel = "BrightnessEffectViewModel";
		public static new string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}

		public double Force { get { return _force.Value; } set { _force.Value = value; } }
		public double EffectRate { get { return _effectrate.Value; } set { _effectrate.Value = value; } }
		public double Brightness { get { return _brightness.Value; } set { _brightness.Value = value; } }
	}

	/// <summary>
	/// Has the same three-attribute layout and defaults as BrightnessEffect, with Contrast in place
	/// of Brightness; the two classes share no code, so a default changed in one stays as it was in
	/// the other.
	/// </summary>
	public class ContrastEffect : PixelShaderEffectElement {
		private IAttribute _force;
		private IAttribute _effectrate;
		private IAttribute _contrast;

		public ContrastEffect()
			: base() {

			_force =
				CreateValueAttribute("Force", 1.0);

			_effectrate =
				CreateValueAttribute("EffectRate", -1.0);

			_contrast =
				CreateValueAttribute("Contrast", 0.0);
		}

		static string _targetviewmodel = "ContrastEffectViewModel";
		public static new string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}

		public double Force { get { return _force.Value; } set { _force.Value = value; } }
		public double EffectRate { get { return _effectrate.Value; } set { _effectrate.Value = value; } }
		public double Contrast { get { return _contrast.Value; } set { _contrast.Value = value; } }
	}

	/// <summary>
	/// Posterization parameters, all numeric: AverageCount 1, Level 8, EdgeForce 0.4, EdgeAmount 8,
	/// EdgeWidth 1.
	/// </summary>
	public class PosterizationEffect : PixelShaderEffectElement {
		private IAttribute _averagecount;
		private IAttribute _level;
		private IAttribute _edgeforce;
		private IAttribute _edgeamount;
		private IAttribute _edgewidth;

		public PosterizationEffect()
			: base() {

			_averagecount =
				CreateValueAttribute("AverageCount", 1.0);

			_level =
				CreateValueAttribute("Level", 8.0);

			_edgeforce =
				CreateValueAttribute("EdgeForce", 0.4);

			_edgeamount =
				CreateValueAttribute("EdgeAmount", 8.0);

			_edgewidth =
				CreateValueAttribute("EdgeWidth", 1.0);

		}

		static string _targetviewmodel = "PosterizationEffectViewModel";
		public static new string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}

		public double AverageCount { get { return _averagecount.Value; } set { _averagecount.Value = value; } }
		public double Level { get { return _level.Value; } set { _level.Value = value; } }
		public double EdgeForce { get { return _edgeforce.Value; } set { _edgeforce.Value = value; } }
		public double EdgeAmount { get { return _edgeamount.Value; } set { _edgeamount.Value = value; } }
		public double EdgeWidth { get { return _edgewidth.Value; } set { _edgewidth.Value = value; } }
	}

	/// <summary>
	/// Besides its two attributes, this class keeps a list of colors that the attribute mechanism
	/// does not cover, so its overrides below write that list out and copy it themselves.
	/// </summary>
	public class PrintEffect : PixelShaderEffectElement {
		private IAttribute _diff;
		private IAttribute _bgcolor;

		public PrintEffect()
			: base() {

			// Diff defaults to an empty double array, stored as an object through
			// DoubleArrayConverter.
			_diff =
				CreateObjectAttribute("Diff", new DoubleArrayConverter(), typeof(double[]), new double[] { });

			// The background defaults to opaque white, with every channel at 1.0.
			_bgcolor =
				CreateObjectAttribute("BgColor", new ColorParameterConverter(), typeof(DesignColor), new DesignColor() { Red = 1.0, Green = 1.0, Blue = 1.0, Alpha = 1.0 });

			// Created in the constructor, so DesignColors is never null after construction; the
			// private setter means only this class can replace the collection.
			DesignColors =
				new ObservableCollection<DesignColor>();
		}

		/// <summary>
		/// An ObservableCollection raises change notifications when colors are added, so anything
		/// listening to it sees entries appended by AddDesignColor or Copy.
		/// </summary>
		public ObservableCollection<DesignColor> DesignColors { get; private set; }

		/// <summary>
		/// Builds a new DesignColor, fills it from the given node with the base's SetAttribute and
		/// appends it; calling this twice with the same node adds two equal entries, and the call
		/// order sets the list order.
		/// </summary>
		public void AddDesignColor(IXPathNavigable elm) {
			DesignColor color = new DesignColor();
			SetAttribute(color, elm);
			DesignColors.Add(color);
		}

		/// <summary>
		/// The base writes the regular attributes first, then each color is written with
		/// OutputCustomObjectAttribute in list order; an empty list adds nothing to the output.
		/// </summary>
		protected override void OutputElement(IXPathNavigable dest, XmlDocument xmldoc) {
			base.OutputElement(dest, xmldoc);
			foreach (DesignColor color in DesignColors) {
				OutputCustomObjectAttribute(dest, xmldoc, color);
			}
		}

		/// <summary>
		/// Copies the base state first; when the source is a PrintEffect, each of its colors is
		/// rebuilt channel by channel into a new DesignColor, so the two effects share no color
		/// object.
		/// </summary>
		public override void Copy(IBasicModelElement source) {
			base.Copy(source);
			PrintEffect effect = source as PrintEffect;
			// A source of another type makes the as-cast yield null, leaving DesignColors
			// unchanged; otherwise the copies are appended after any colors this instance already
			// holds.
			if (effect != null) {
				foreach (DesignColor color in effect.DesignColors) {
					DesignColor color2 = new DesignColor() { Red = color.Red, Green = color.Green, Blue = color.Blue, Alpha = color.Alpha };
					this.DesignColors.Add(color2);
				}
			}
		}

		static string _targetviewmodel = "PrintEffectViewModel";
		public static new string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}

		/// <summary>
		/// Casts TargetObject to double[], which holds the empty array set in the constructor until
		/// Diff is assigned.
		/// </summary>
		public double[] Diff { get { return (double[])_diff.TargetObject; } set { _diff.TargetObject = value; } }
		public DesignColor BgColor { get { return (DesignColor)_bgcolor.TargetObject; } set { _bgcolor.TargetObject = value; } }
	}

	/// <summary>
	/// Color pencil parameters with defaults Factor 16, ScalePass1 3, ScalePass2 2, BlendLayer1 0.8
	/// and BlendLayer2 0.27.
	/// </summary>
	public class ColorPencilEffect : PixelShaderEffectElement {
		private IAttribute _factor;
		private IAttribute _scalepass1;
		private IAttribute _scalepass2;
		private IAttribute _blendlayer1;
		private IAttribute _blendlayer2;

		public ColorPencilEffect()
			: base() {

			_factor =
				CreateValueAttribute("Factor", 16.0);

			_scalepass1 =
				CreateValueAttribute("ScalePass1", 3.0);

			_scalepass2 =
				CreateValueAttribute("ScalePass2", 2.0);

			_blendlayer1 =
				CreateValueAttribute("BlendLayer1", 0.8);

			_blendlayer2 =
				CreateValueAttribute("BlendLayer2", 0.27);
		}

		static string _targetviewmodel = "ColorPencilEffectViewModel";
		public static new string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}

		public double Factor { get { return _factor.Value; } set { _factor.Value = value; } }
		public double ScalePass1 { get { return _scalepass1.Value; } set { _scalepass1.Value = value; } }
		public double ScalePass2 { get { return _scalepass2.Value; } set { _scalepass2.Value = value; } }
		public double BlendLayer1 { get { return _blendlayer1.Value; } set { _blendlayer1.Value = value; } }
		public double BlendLayer2 { get { return _blendlayer2.Value; } set { _blendlayer2.Value = value; } }
	}

	/// <summary>
	/// Edge detection parameters, all numeric: Scale 1, EdgeForce 1, EdgeHigh 0.1, EdgeLow 0.05,
	/// Detail 1024 and Deep 0.5.
	/// </summary>
	public class EdgeDetectEffect : PixelShaderEffectElement {
		private IAttribute _scale;
		private IAttribute _edgeforce;
		private IAttribute _edgehigh;
		private IAttribute _edgelow;
		private IAttribute _detail;
		private IAttribute _deep;

		public EdgeDetectEffect()
			: base() {

			_scale =
				CreateValueAttribute("Scale", 1.0);

			_edgeforce =
				CreateValueAttribute("EdgeForce", 1.0);

			_edgehigh =
				CreateValueAttribute("EdgeHigh", 0.1);

			_edgelow =
				CreateValueAttribute("EdgeLow", 0.05);

			_detail =
				CreateValueAttribute("Detail", 1024.0);

			_deep =
				CreateValueAttribute("Deep", 0.5);

		}

		static string _targetviewmodel = "EdgeDetectEffectViewModel";
		public static new string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}

		public double Scale { get { return _scale.Value; } set { _scale.Value = value; } }
		public double EdgeForce { get { return _edgeforce.Value; } set { _edgeforce.Value = value; } }
		public double EdgeHigh { get { return _edgehigh.Value; } set { _edgehigh.Value = value; } }
		public double EdgeLow { get { return _edgelow.Value; } set { _edgelow.Value = value; } }
		public double Detail { get { return _detail.Value; } set { _detail.Value = value; } }
		public double Deep { get { return _deep.Value; } set { _deep.Value = value; } }
	}


	/// <summary>
	/// Unsharp mask parameters: Factor 8, Scale 1 and Level 1.
	/// </summary>
	public class UnsharpMaskEffect : PixelShaderEffectElement {
		private IAttribute _factor;
		private IAttribute _scale;
		private IAttribute _level;

		public UnsharpMaskEffect()
			: base() {

			// Scale is created before Factor here, the reverse of the field order; each field
			// still receives its own attribute.
			_scale =
				CreateValueAttribute("Scale", 1.0);

			_factor =
				CreateValueAttribute("Factor", 8.0);

			_level =
				CreateValueAttribute("Level", 1.0);

		}

		static string _targetviewmodel = "UnsharpMaskEffectViewModel";
		public static new string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}

		public double Factor { get { return _factor.Value; } set { _factor.Value = value; } }
		public double Scale { get { return _scale.Value; } set { _scale.Value = value; } }
		public double Level { get { return _level.Value; } set { _level.Value = value; } }
	}

	/// <summary>
	/// Noise parameters: a seed, level, force and noise size as numbers, plus an animation flag.
	/// </summary>
	public class NoiseEffect : PixelShaderEffectElement {
		private IAttribute _seed;
		private IAttribute _level;
		private IAttribute _force;
		private IAttribute _noiseanimation;
		private IAttribute _noisesize;

		public NoiseEffect()
			: base() {

			_seed =
				CreateValueAttribute("Seed", 0.0);

			_level =
				CreateValueAttribute("Level", 0.3);

			_force =
				CreateValueAttribute("Force", 1.0);
			// NoiseAnimation is stored as an object through BoolConverter, with false as its
			// default; NoiseSize defaults to 0.0005.
			_noiseanimation =
				CreateObjectAttribute("NoiseAnimation", new BoolConverter(), typeof(bool), false);

			_noisesize =
				CreateValueAttribute("NoiseSize", 0.0005);
		}

		static string _targetviewmodel = "NoiseEffectViewModel";
		public static new string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}

		public double Seed { get { return _seed.Value; } set { _seed.Value = value; } }
		public double Level { get { return _level.Value; } set { _level.Value = value; } }
		public double Force { get { return _force.Value; } set { _force.Value = value; } }
		public double NoiseSize { get { return _noisesize.Value; } set { _noisesize.Value = value; } }
		public bool NoiseAnimation { get { return (bool)_noiseanimation.TargetObject; } set { _noiseanimation.TargetObject = value; } }
	}

	/// <summary>
	/// Color picker parameters: four colors, each held as a DesignColor object attribute, and three
	/// numeric levels.
	/// </summary>
	public class ColorPickerEffect : PixelShaderEffectElement {
		private IAttribute _filtercolor;
		private IAttribute _pickcolor;
		private IAttribute _level;
		private IAttribute _subpickcolor1;
		private IAttribute _subpickcolor2;
		private IAttribute _sublevel1;
		private IAttribute _sublevel2;

		public ColorPickerEffect()
			: base() {

			// The filter color defaults to opaque white.
			_filtercolor =
				CreateObjectAttribute("FilterColor", new ColorParameterConverter(), typeof(DesignColor), new DesignColor() { Red = 1.0, Green = 1.0, Blue = 1.0, Alpha = 1.0 });

			// The pick color defaults to Red 0.8, Green 0, Blue 0, Alpha 1; the level defaults to
			// 0.2.
			_pickcolor =
				CreateObjectAttribute("PickColor", new ColorParameterConverter(), typeof(DesignColor), new DesignColor() { Red = 0.8, Green = 0.0, Blue = 0.0, Alpha = 1.0 });

			_level =
				CreateValueAttribute("Level", 0.2);

			// Both sub pick colors default to opaque black, and both sub levels default to 0.
			_subpickcolor1 =
				CreateObjectAttribute("SubPickColor1", new ColorParameterConverter(), typeof(DesignColor), new DesignColor() { Red = 0.0, Green = 0.0, Blue = 0.0, Alpha = 1.0 });

			_subpickcolor2 =
				CreateObjectAttribute("SubPickColor2", new ColorParameterConverter(), typeof(DesignColor), new DesignColor() { Red = 0.0, Green = 0.0, Blue = 0.0, Alpha = 1.0 });

			_sublevel1 =
				CreateValueAttribute("SubLevel1", 0.0);

			_sublevel2 =
				CreateValueAttribute("SubLevel2", 0.0);
		}

		static string _targetviewmodel = "ColorPickerEffectViewModel";
		public static new string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}


		public DesignColor FilterColor { get { return (DesignColor)_filtercolor.TargetObject; } set { _filtercolor.TargetObject = value; } }
		public DesignColor PickColor { get { return (DesignColor)_pickcolor.TargetObject; } set { _pickcolor.TargetObject = value; } }
		public double Level { get { return _level.Value; } set { _level.Value = value; } }
		public DesignColor SubPickColor1 { get { return (DesignColor)_subpickcolor1.TargetObject; } set { _subpickcolor1.TargetObject = value; } }
		public DesignColor SubPickColor2 { get { return (DesignColor)_subpickcolor2.TargetObject; } set { _subpickcolor2.TargetObject = value; } }
		public double SubLevel1 { get { return _sublevel1.Value; } set { _sublevel1.Value = value; } }
		public double SubLevel2 { get { return _sublevel2.Value; } set { _sublevel2.Value = value; } }
	}

	/// <summary>
	/// Emboss parameters with defaults Amount 8, Width 1 and Force 0.4.
	/// </summary>
	public class EmbossEffect : PixelShaderEffectElement {
		private IAttribute _amount;
		private IAttribute _width;
		private IAttribute _force;

		public EmbossEffect()
			: base() {

			_amount =
				CreateValueAttribute("Amount", 8.0);

			_width =
				CreateValueAttribute("Width", 1.0);

			_force =
				CreateValueAttribute("Force", 0.4);
		}

		static string _targetviewmodel = "EmbossEffectViewModel";
		/// <summary>
		/// Per-class static name, shared by all EmbossEffect instances.
		/// </summary>
		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}

		public double Amount { get { return _amount.Value; } set { _amount.Value = value; } }
		public double Width { get { return _width.Value; } set { _width.Value = value; } }
		public double Force { get { return _force.Value; } set { _force.Value = value; } }
	}

	/// <summary>
	/// Here CenterPosition is a single number created with CreateValueAttribute and defaulting to
	/// 0.5, not a Point as in EdgeShadowEffect and RippleEffect.
	/// </summary>
	public class OverlayEffect : PixelShaderEffectElement {
		private IAttribute _centerposition;
		private IAttribute _force;

		public OverlayEffect()
			: base() {

			_centerposition =
				CreateValueAttribute("CenterPosition", 0.5);

			_force =
				CreateValueAttribute("Force", 1.0);
		}

		static string _targetviewmodel = "OverlayEffectViewModel";
		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}

		public double CenterPosition { get { return _centerposition.Value; } set { _centerposition.Value = value; } }
		public double Force { get { return _force.Value; } set { _force.Value = value; } }
	}

	/// <summary>
	/// Registers no attributes of its own; the constructor only runs the base one, so the class
	/// adds nothing but its view-model name.
	/// </summary>
	public class MaskOverlayEffect : PixelShaderEffectElement {
		public MaskOverlayEffect(): base() {
		}

		static string _targetviewmodel = "MaskOverlayEffectViewModel";
		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}
	}

	/// <summary>
	/// Tone curve parameters: a blend rate plus one array per color channel.
	/// </summary>
	public class ToneCurveEffect : PixelShaderEffectElement {
		private IAttribute _blendrate;
		private IAttribute _redtone;
		private IAttribute _greentone;
		private IAttribute _bluetone;


		public ToneCurveEffect()
			: base() {

			_blendrate =
				CreateValueAttribute("BlendRate", 0.0);

			// Each channel gets its own new two-element array {0.0, 1.0}, so the three channels
			// never start out sharing one array instance.
			_redtone =
				CreateObjectAttribute("RedTone", new DoubleArrayConverter(), typeof(double[]), new double[] { 0.0, 1.0 });

			_greentone =
				CreateObjectAttribute("GreenTone", new DoubleArrayConverter(), typeof(double[]), new double[] { 0.0, 1.0 });

			_bluetone =
				CreateObjectAttribute("BlueTone", new DoubleArrayConverter(), typeof(double[]), new double[] { 0.0, 1.0 });
				
		}

		static string _targetviewmodel = "ToneCurveEffectViewModel";
		public static new string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}

		public double BlendRate { get { return _blendrate.Value; } set { _blendrate.Value = value; } }
		/// <summary>
		/// The getters cast TargetObject to double[]; the array length is not fixed by this class.
		/// </summary>
		public double[] RedTone { get { return (double[])_redtone.TargetObject; } set { _redtone.TargetObject = value; } }
		public double[] GreenTone { get { return (double[])_greentone.TargetObject; } set { _greentone.TargetObject = value; } }
		public double[] BlueTone { get { return (double[])_bluetone.TargetObject; } set { _bluetone.TargetObject = value; } }
	}

	/// <summary>
	/// Zoom blur parameters: the center as two separate numbers (0.5 each), an amount of 0.2 and a
	/// smoothing flag that defaults to true.
	/// </summary>
	public class ZoomBlurEffect : PixelShaderEffectElement {
		private IAttribute _centerhorz;
		private IAttribute _centervert;
		private IAttribute _amount;
		private IAttribute _issmooth;

		public ZoomBlurEffect()
			: base() {

			_centerhorz =
				CreateValueAttribute("CenterHorz", 0.5);

			_centervert =
				CreateValueAttribute("CenterVert", 0.5);

			_amount =
				CreateValueAttribute("Amount", 0.2);

			_issmooth =
				CreateObjectAttribute("IsSmooth", new BoolConverter(), typeof(bool), true);
		}

		public double CenterHorz { get { return _centerhorz.Value; } set { _centerhorz.Value = value; } }
		public double CenterVert { get { return _centervert.Value; } set { _centervert.Value = value; } }
		public double Amount { get { return _amount.Value; } set { _amount.Value = value; } }
		/// <summary>
		/// Unboxes the stored flag, so the IsSmooth attribute must hold a bool.
		/// </summary>
		public bool IsSmooth { get { return (bool)_issmooth.TargetObject; } set { _issmooth.TargetObject = value; } }

		static string _targetviewmodel = "ZoomBlurEffectViewModel";
		public static new string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}
	}

	/// <summary>
	/// Direction blur parameters: Amount 0.05, Angle 0 and a smoothing flag that defaults to true,
	/// stored through BoolConverter.
	/// </summary>
	public class DirectionBlurEffect : PixelShaderEffectElement {
		private IAttribute _amount;
		private IAttribute _angle;
		private IAttribute _issmooth;


		public DirectionBlurEffect()
			: base() {

			_amount =
				CreateValueAttribute("Amount", 0.05);

			_angle =
				CreateValueAttribute("Angle", 0.0);

			_issmooth =
				CreateObjectAttribute("IsSmooth", new BoolConverter(), typeof(bool), true);
		}

		public double Amount { get { return _amount.Value; } set { _amount.Value = value; } }
		public double Angle { get { return _angle.Value; } set { _angle.Value = value; } }
		public bool IsSmooth { get { return (bool)_issmooth.TargetObject; } set { _issmooth.TargetObject = value; } }

		static string _targetviewmodel = "DirectionBlurEffectViewModel";
		public static new string ViewModelCreate {
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		/// <summary>
		/// Returns this class's static name, so every DirectionBlurEffect reports the value
		/// currently in ViewModelCreate.
		/// </summary>
		public override string TargetViewModel {
			get { return ViewModelCreate; }
		}
	}



}
