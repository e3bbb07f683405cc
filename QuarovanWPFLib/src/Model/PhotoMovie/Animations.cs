/*
 * Defines the model elements for animations in a photo-movie document. Each class registers named
 * XML attributes with a converter and a default in its constructor, and its properties read and
 * write through those attribute objects. AnimationElementBase supplies the target name, the timing
 * values and an optional easing child to every animation here; subclasses add From/To values,
 * spline control points or a key-frame list, and each concrete class names its view model through
 * TargetViewModel. Spline points are stored as a flat four-number array and rebuilt as a
 * SplineParameter on each read. StairsResource stands outside that hierarchy and fills itself from
 * one XML element in a single Analyse call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.XPath;
using Quarovan.WPFLib.Common;
using PointConverter = Quarovan.WPFLib.Common.PointConverter;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	/// <summary>
	/// アニメーション要素の親クラスです。対象(TargetName)と時間、イージングを持ちます。
	/// </summary>
	public abstract class AnimationElementBase : BaseElement
	{
		/// <summary>
		/// Registers the shared attributes; the defaults given here are the values a newly created
		/// animation holds until its attributes are set or parsed.
		/// </summary>
		protected AnimationElementBase()
		{
			_targetname = CreateStringAttribute("TargetName", "");
			// Times are either absolute ("00:00:01") or a rate of the owner's duration ("0.5"); by
			// default an animation runs over the whole of its owner.
			_begintime = CreateObjectAttribute("BeginTime", new TimeToParamConverter(), typeof(AnimationTimeParameter), AnimationTimeParameter.Default);
			// Duration and EndTime both default to the rate 1.0, which in the rate form above
			// means the owner's full duration.
			_duration = CreateObjectAttribute("Duration", new TimeToParamConverter(), typeof(AnimationTimeParameter), new AnimationTimeParameter(1.0));
			_endtime = CreateObjectAttribute("EndTime", new TimeToParamConverter(), typeof(AnimationTimeParameter), new AnimationTimeParameter(1.0));
			// The easing function is an object-valued attribute with a null default, so
			// EasingFunction returns null until one is supplied; the property has no public
			// setter.
			_easingfunction = CreateObjectBaseAttribute("EasingFunction", null);
		}

		/// <summary>
		/// The easing element is written as a child element, like DesignText's brushes.
		/// </summary>
		protected override void OutputAttribute(IXPathNavigable dest, XmlDocument xmldoc)
		{
			// The base attributes are written first, then the easing object is appended under the
			// same destination node.
			base.OutputAttribute(dest, xmldoc);
			OutputObjectBaseAttribute(dest, xmldoc, _easingfunction, EasingFunction);
		}

		public string TargetName
		{
			get { return _targetname.TargetString; }
			set { _targetname.TargetString = value; }
		}

		public AnimationTimeParameter BeginTime
		{
			get { return (AnimationTimeParameter)_begintime.TargetObject; }
			set { _begintime.TargetObject = value; }
		}

		public AnimationTimeParameter Duration
		{
			get { return (AnimationTimeParameter)_duration.TargetObject; }
			set { _duration.TargetObject = value; }
		}

		public AnimationTimeParameter EndTime
		{
			get { return (AnimationTimeParameter)_endtime.TargetObject; }
			set { _endtime.TargetObject = value; }
		}

		public IBasicModelElement EasingFunction
		{
			get { return (IBasicModelElement)_easingfunction.TargetObject; }
		}

		/// <summary>
		/// Each field is the attribute object that holds the stored value; the properties keep no
		/// state of their own and only cast or forward to these objects.
		/// </summary>
		private readonly IAttribute _targetname;
		private readonly IAttribute _begintime;
		private readonly IAttribute _duration;
		private readonly IAttribute _endtime;
		private readonly IAttribute _easingfunction;
	}

	#region Double

	public class DoubleAnimation : AnimationElementBase
	{
		public DoubleAnimation()
		{
			// From defaults to 0.0 and To to 1.0, and the subclasses below inherit these two
			// values unchanged.
			_from = CreateValueAttribute("From", 0.0);
			_to = CreateValueAttribute("To", 1.0);
		}

		public double From
		{
			get { return _from.Value; }
			set { _from.Value = value; }
		}

		public double To
		{
			get { return _to.Value; }
			set { _to.Value = value; }
		}

		public override string TargetViewModel { get { return "DoubleAnimationViewModel"; } }

		private readonly IAttribute _from;
		private readonly IAttribute _to;
	}

	public class SplineDoubleAnimation : DoubleAnimation
	{
		public SplineDoubleAnimation()
		{
			// Kept as "X1,Y1,X2,Y2", like KeyFrameBase.Spline.
			_spline = CreateObjectAttribute("Spline", new DoubleArrayConverter(), typeof(double[]), new double[] { 0, 0, 1, 1 });
		}

		/// <summary>
		/// Each read builds a new SplineParameter from the first four stored numbers, so changing
		/// the returned value leaves the element as it was; assign Spline to store a change.
		/// Example: PT1 (0.25, 0.1) and PT2 (0.25, 1) are stored as {0.25, 0.1, 0.25, 1}. The
		/// stored array needs at least four entries for the read to work.
		/// </summary>
		public SplineParameter Spline
		{
			get
			{
				var v = (double[])_spline.TargetObject;
				return new SplineParameter(v[0], v[1], v[2], v[3]);
			}
			set { _spline.TargetObject = new double[] { value.PT1.X, value.PT1.Y, value.PT2.X, value.PT2.Y }; }
		}

		public override string TargetViewModel { get { return "SplineDoubleAnimationViewModel"; } }

		private readonly IAttribute _spline;
	}

	public class PowerDoubleAnimation : DoubleAnimation
	{
		public PowerDoubleAnimation()
		{
			// Power defaults to 2.0 and EasingMode to EaseOut; both are plain attributes of this
			// class, separate from the EasingFunction child inherited from AnimationElementBase.
			_power = CreateValueAttribute("Power", 2.0);
			_easingmode = CreateObjectAttribute("EasingMode", new EasingModeConverter(), typeof(System.Windows.Media.Animation.EasingMode), System.Windows.Media.Animation.EasingMode.EaseOut);
		}

		public double Power
		{
			get { return _power.Value; }
			set { _power.Value = value; }
		}

		public System.Windows.Media.Animation.EasingMode EasingMode
		{
			get { return (System.Windows.Media.Animation.EasingMode)_easingmode.TargetObject; }
			set { _easingmode.TargetObject = value; }
		}

		public override string TargetViewModel { get { return "PowerDoubleAnimationViewModel"; } }

		private readonly IAttribute _power;
		private readonly IAttribute _easingmode;
	}

	/// <summary>
	/// From..Toの範囲の値を使うアニメーションです(値の作り方はRandomDoubleAnimationActionが持ちます)。
	/// </summary>
	public class RandomDoubleAnimation : DoubleAnimation
	{
		/// <summary>
		/// Adds no attributes; it differs from DoubleAnimation only in the view model it names, and
		/// that view model is where the From..To values are used.
		/// </summary>
		public override string TargetViewModel { get { return "RandomDoubleAnimationViewModel"; } }
	}

	public class DoubleArrayAnimation : AnimationElementBase
	{
		public DoubleArrayAnimation()
		{
			// Both arrays default to empty, and nothing in this class checks that From and To have
			// the same length.
			_from = CreateObjectAttribute("From", new DoubleArrayConverter(), typeof(double[]), new double[0]);
			_to = CreateObjectAttribute("To", new DoubleArrayConverter(), typeof(double[]), new double[0]);
		}

		public double[] From
		{
			get { return (double[])_from.TargetObject; }
			set { _from.TargetObject = value; }
		}

		public double[] To
		{
			get { return (double[])_to.TargetObject; }
			set { _to.TargetObject = value; }
		}

		public override string TargetViewModel { get { return "DoubleArrayAnimationViewModel"; } }

		private readonly IAttribute _from;
		private readonly IAttribute _to;
	}

	#endregion

	#region Point / Color

	public class PointAnimation : AnimationElementBase
	{
		public PointAnimation()
		{
			// From and To both start at (0, 0), so the two ends are equal until at least one of
			// them is set.
			_from = CreateObjectAttribute("From", new PointConverter(), typeof(Point), new Point(0, 0));
			_to = CreateObjectAttribute("To", new PointConverter(), typeof(Point), new Point(0, 0));
		}

		public Point From
		{
			get { return (Point)_from.TargetObject; }
			set { _from.TargetObject = value; }
		}

		public Point To
		{
			get { return (Point)_to.TargetObject; }
			set { _to.TargetObject = value; }
		}

		public override string TargetViewModel { get { return "PointAnimationViewModel"; } }

		private readonly IAttribute _from;
		private readonly IAttribute _to;
	}

	public class SplinePointAnimation : PointAnimation
	{
		public SplinePointAnimation()
		{
			// Uses the same four-number spline layout and the same {0, 0, 1, 1} default as
			// SplineDoubleAnimation, applied here to PointAnimation's inherited From and To.
			_spline = CreateObjectAttribute("Spline", new DoubleArrayConverter(), typeof(double[]), new double[] { 0, 0, 1, 1 });
		}

		public SplineParameter Spline
		{
			get
			{
				var v = (double[])_spline.TargetObject;
				return new SplineParameter(v[0], v[1], v[2], v[3]);
			}
			set { _spline.TargetObject = new double[] { value.PT1.X, value.PT1.Y, value.PT2.X, value.PT2.Y }; }
		}

		public override string TargetViewModel { get { return "SplinePointAnimationViewModel"; } }

		private readonly IAttribute _spline;
	}

	public class SplineColorAnimation : AnimationElementBase
	{
		public SplineColorAnimation()
		{
			// Both colours default to black and the spline to control points (0, 0) and (1, 1);
			// this class stores its own From, To and Spline because its base has none.
			_from = CreateObjectAttribute("From", new ColorParameterConverter(), typeof(DesignColor), DesignColor.Black);
			_to = CreateObjectAttribute("To", new ColorParameterConverter(), typeof(DesignColor), DesignColor.Black);
			_spline = CreateObjectAttribute("Spline", new DoubleArrayConverter(), typeof(double[]), new double[] { 0, 0, 1, 1 });
		}

		public DesignColor From
		{
			get { return (DesignColor)_from.TargetObject; }
			set { _from.TargetObject = value; }
		}

		public DesignColor To
		{
			get { return (DesignColor)_to.TargetObject; }
			set { _to.TargetObject = value; }
		}

		public SplineParameter Spline
		{
			get
			{
				var v = (double[])_spline.TargetObject;
				return new SplineParameter(v[0], v[1], v[2], v[3]);
			}
			set { _spline.TargetObject = new double[] { value.PT1.X, value.PT1.Y, value.PT2.X, value.PT2.Y }; }
		}

		public override string TargetViewModel { get { return "SplineColorAnimationViewModel"; } }

		private readonly IAttribute _from;
		private readonly IAttribute _to;
		private readonly IAttribute _spline;
	}

	#endregion

	#region Bool / Visibility / String / Scroll

	public class BoolAnimation : AnimationElementBase
	{
		public BoolAnimation()
		{
			// The defaults run from false to true.
			_from = CreateObjectAttribute("From", new BoolConverter(), typeof(bool), false);
			_to = CreateObjectAttribute("To", new BoolConverter(), typeof(bool), true);
		}

		public bool From
		{
			get { return (bool)_from.TargetObject; }
			set { _from.TargetObject = value; }
		}

		public bool To
		{
			get { return (bool)_to.TargetObject; }
			set { _to.TargetObject = value; }
		}

		public override string TargetViewModel { get { return "BoolAnimationViewModel"; } }

		private readonly IAttribute _from;
		private readonly IAttribute _to;
	}

	public class VisibilityAnimation : AnimationElementBase
	{
		public VisibilityAnimation()
		{
			// The defaults run from Hidden to Visible; EnumConverter maps each value to and from
			// its enum text.
			_from = CreateObjectAttribute("From", new EnumConverter<Visibility>(), typeof(Visibility), Visibility.Hidden);
			_to = CreateObjectAttribute("To", new EnumConverter<Visibility>(), typeof(Visibility), Visibility.Visible);
		}

		public Visibility From
		{
			get { return (Visibility)_from.TargetObject; }
			set { _from.TargetObject = value; }
		}

		public Visibility To
		{
			get { return (Visibility)_to.TargetObject; }
			set { _to.TargetObject = value; }
		}

		public override string TargetViewModel { get { return "VisibilityAnimationViewModel"; } }

		private readonly IAttribute _from;
		private readonly IAttribute _to;
	}

	/// <summary>
	/// 文字列のアニメーションです。Converterは途中の文字列を作る変換の名前です。
	/// </summary>
	public class StringAnimation : AnimationElementBase
	{
		public StringAnimation()
		{
			_from = CreateStringAttribute("From", "");
			_to = CreateStringAttribute("To", "");
			// Converter is kept as plain text and is not resolved to anything in this class.
			_converter = CreateStringAttribute("Converter", "");
		}

		public string From
		{
			get { return _from.TargetString; }
			set { _from.TargetString = value; }
		}

		public string To
		{
			get { return _to.TargetString; }
			set { _to.TargetString = value; }
		}

		public string Converter
		{
			get { return _converter.TargetString; }
			set { _converter.TargetString = value; }
		}

		public override string TargetViewModel { get { return "StringAnimationViewModel"; } }

		private readonly IAttribute _from;
		private readonly IAttribute _to;
		private readonly IAttribute _converter;
	}

	public class ScrollAnimation : AnimationElementBase
	{
		public ScrollAnimation()
		{
			// Both ends start at ValueEdgeParamater.Default.
			_from = CreateObjectAttribute("From", new ValueEdgeConverter(), typeof(ValueEdgeParamater), ValueEdgeParamater.Default);
			_to = CreateObjectAttribute("To", new ValueEdgeConverter(), typeof(ValueEdgeParamater), ValueEdgeParamater.Default);
		}

		public ValueEdgeParamater From
		{
			get { return (ValueEdgeParamater)_from.TargetObject; }
			set { _from.TargetObject = value; }
		}

		public ValueEdgeParamater To
		{
			get { return (ValueEdgeParamater)_to.TargetObject; }
			set { _to.TargetObject = value; }
		}

		public override string TargetViewModel { get { return "ScrollAnimationViewModel"; } }

		private readonly IAttribute _from;
		private readonly IAttribute _to;
	}

	public class WordBlockScrollAnimation : ScrollAnimation
	{
		/// <summary>
		/// Inherits From and To from ScrollAnimation unchanged and only names a different view
		/// model.
		/// </summary>
		public override string TargetViewModel { get { return "WordBlockScrollAnimationViewModel"; } }
	}

	#endregion

	#region KeyFrame / Resource

	/// <summary>
	/// キーフレームの列、またはStairsSourceのストックオブジェクトからアニメーションを作ります。
	/// </summary>
	public class KeyFrameAnimation : AnimationElementBase
	{
		/// <summary>
		/// StairsSource defaults to empty and KeyFrames to an empty list; they are independent
		/// members, and nothing in this class makes them exclusive of each other.
		/// </summary>
		public KeyFrameAnimation()
		{
			_stairssource = CreateStringAttribute("StairsSource", "");
			KeyFrames = new List<IBasicModelElement>();
		}

		public void AddKeyFrames(IXPathNavigable elm)
		{
			// Hands the child elements of elm to the shared InnerAddElement helper, which adds
			// them to KeyFrames.
			InnerAddElement(elm, KeyFrames);
		}

		protected override void OutputElement(IXPathNavigable dest, XmlDocument xmldoc)
		{
			// The base output runs first, then the key frames are written under a "KeyFrames"
			// child.
			base.OutputElement(dest, xmldoc);
			OutputLists(dest, xmldoc, KeyFrames, "KeyFrames");
		}

		public override void Copy(IBasicModelElement source)
		{
			base.Copy(source);
			// The list is copied only when the source is also a KeyFrameAnimation; for any other
			// source only base.Copy has run.
			var src = source as KeyFrameAnimation;
			if (src == null)
			{
				return;
			}
			CopyList(src.KeyFrames, KeyFrames);
		}

		public ICollection<IBasicModelElement> KeyFrames { get; private set; }

		public string StairsSource
		{
			get { return _stairssource.TargetString; }
			set { _stairssource.TargetString = value; }
		}

		public override string TargetViewModel { get { return "KeyFrameAnimationViewModel"; } }

		private readonly IAttribute _stairssource;
	}

	/// <summary>
	/// TargetNameのリソースが持つAnimationsを使うアニメーションです(スタイルからも作られます)。
	/// </summary>
	public class AnimationResource : AnimationElementBase
	{
		/// <summary>
		/// Name given to the resources the system creates from a style.
		/// </summary>
		public static string SystemCreateTarget
		{
			get { return "_systemcreated"; }
		}

		/// <summary>
		/// Only a found resource is cached, as in OuterResource.
		/// </summary>
		public Resource TargetResource
		{
			get
			{
				// A null lookup is not stored, so a missing resource is looked up again on every
				// read; once a resource is found it stays cached, even if TargetName changes
				// afterwards.
				if (_targetresource == null)
				{
					_targetresource = GetResource(TargetName);
				}
				return _targetresource;
			}
		}

		public override string TargetViewModel { get { return "AnimationResourceViewModel"; } }

		private Resource _targetresource;
	}

	/// <summary>
	/// 階段状の値列(ストックオブジェクト)を解析します。
	/// 例: &lt;StairsResource r:Name="x" DataType="Point" FrameRate="30" BeginTime="00:00:01"&gt;0,0;0.5,1&lt;/StairsResource&gt;
	/// 値は';'区切りで、Pointは"X,Y"、DoubleArrayは","区切りです。
	/// </summary>
	public class StairsResource
	{
		public StairsResource()
		{
			// Until Analyse runs, Data is an empty array and DataType is None.
			Data = new object[0];
			DataType = AnimationDataType.None;
		}

		public void Analyse(IXPathNavigable src)
		{
			var nav = src.CreateNavigator();
			BeginTime = RefferenceTimeParameter.ConvertTime(nav.GetAttribute("BeginTime", ""));
			// XPathNavigator.GetAttribute returns an empty string for a missing attribute, so a
			// missing DataType makes Enum.Parse throw ArgumentException and a missing FrameRate
			// makes double.Parse throw FormatException; FrameRate is read in the invariant
			// culture.
			DataType = (AnimationDataType)Enum.Parse(typeof(AnimationDataType), nav.GetAttribute("DataType", ""));
			FrameRate = double.Parse(nav.GetAttribute("FrameRate", ""), CultureInfo.InvariantCulture);
			var conv = new DoubleArrayConverter();
			// DataType is assigned before this query and ToArray runs it at once, so each entry is
			// parsed with the type just read. The element text is split on ';' and trimmed. Point
			// reads "X,Y", DoubleArray goes through DoubleArrayConverter, and any other type reads
			// a single double. Example: DataType Point with text "0,0;0.5,1;" gives two Points,
			// (0,0) and (0.5,1), and the trailing empty entry is dropped.
			Data = nav.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(s => s.Trim())
				.Where(s => s.Length != 0)
				.Select(s => DataType == AnimationDataType.Point ? Point.Parse(s)
					: DataType == AnimationDataType.DoubleArray ? conv.Convert(s, typeof(double[]), null, CultureInfo.InvariantCulture)
					: (object)double.Parse(s, CultureInfo.InvariantCulture))
				.ToArray();
		}

		/// <summary>
		/// Each entry is a boxed Point, double[] or double, according to the DataType that was in
		/// force when Analyse ran.
		/// </summary>
		public object[] Data { get; private set; }
		public long BeginTime { get; private set; }
		public AnimationDataType DataType { get; private set; }
		public double FrameRate { get; private set; }
	}

	#endregion
}
