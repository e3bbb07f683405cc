/*
 * Models of animation key frames that are stored as named attributes. The base class holds three
 * things for every frame: the key time, a spline kept as four doubles, and an optional easing
 * element. When the frame is written, the base attributes go out first and the easing element
 * follows them. Each subclass adds one typed Value through a converter, and the getter casts
 * TargetObject back to that type. Each subclass also names its view model through TargetViewModel.
 */
using System.Windows;
using System.Xml;
using System.Xml.XPath;
using Quarovan.WPFLib.Common;
using PointConverter = Quarovan.WPFLib.Common.PointConverter;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	/// <summary>
	/// キーフレームの親クラスです。隣り合う2つのキーフレームからアニメーションが作られます。
	/// </summary>
	public abstract class KeyFrameBase : BaseElement
	{
		protected KeyFrameBase()
		{
			_keytime = CreateObjectAttribute("KeyTime", new TimeToParamConverter(), typeof(AnimationTimeParameter), AnimationTimeParameter.Default);
			// Spline is kept as "X1,Y1,X2,Y2", so the default is the straight line (0,0)-(1,1).
			_spline = CreateObjectAttribute("Spline", new DoubleArrayConverter(), typeof(double[]), new double[] { 0, 0, 1, 1 });
			// Created with a null default, and the class declares no setter. EasingFunction
			// therefore stays null until the attribute itself receives an element.
			_easingfunction = CreateObjectBaseAttribute("EasingFunction", null);
		}

		/// <summary>
		/// The easing element is written as a child element, like DesignText's brushes.
		/// </summary>
		protected override void OutputAttribute(IXPathNavigable dest, XmlDocument xmldoc)
		{
			base.OutputAttribute(dest, xmldoc);
			// The plain attributes are written first, and then the current easing element is
			// written as a child through its own attribute.
			OutputObjectBaseAttribute(dest, xmldoc, _easingfunction, EasingFunction);
		}

		public AnimationTimeParameter KeyTime
		{
			get { return (AnimationTimeParameter)_keytime.TargetObject; }
			set { _keytime.TargetObject = value; }
		}

		public SplineParameter Spline
		{
			get
			{
				// Reads elements 0 to 3 as X1, Y1, X2 and Y2, so the stored array needs at least
				// four values. Each read builds a new SplineParameter.
				var v = (double[])_spline.TargetObject;
				return new SplineParameter(v[0], v[1], v[2], v[3]);
			}
			// Replaces the array instead of editing it. For example, PT1 (0.25, 0.1) and PT2
			// (0.25, 1) are stored as {0.25, 0.1, 0.25, 1}.
			set { _spline.TargetObject = new double[] { value.PT1.X, value.PT1.Y, value.PT2.X, value.PT2.Y }; }
		}

		public IBasicModelElement EasingFunction
		{
			get { return (IBasicModelElement)_easingfunction.TargetObject; }
		}

		private readonly IAttribute _keytime;
		private readonly IAttribute _spline;
		private readonly IAttribute _easingfunction;
	}

	public class DoubleKeyFrame : KeyFrameBase
	{
		public DoubleKeyFrame()
		{
			// Defaults to 0.0. Unlike the other frames, this value needs no converter or cast.
			_value = CreateValueAttribute("Value", 0.0);
		}

		public double Value
		{
			get { return _value.Value; }
			set { _value.Value = value; }
		}

		public override string TargetViewModel { get { return "DoubleKeyFrameViewModel"; } }

		private readonly IAttribute _value;
	}

	public class PointKeyFrame : KeyFrameBase
	{
		public PointKeyFrame()
		{
			// Defaults to the origin (0, 0), and the value is converted by the library's
			// PointConverter.
			_value = CreateObjectAttribute("Value", new PointConverter(), typeof(Point), new Point(0, 0));
		}

		public Point Value
		{
			get { return (Point)_value.TargetObject; }
			set { _value.TargetObject = value; }
		}

		public override string TargetViewModel { get { return "PointKeyFrameViewModel"; } }

		private readonly IAttribute _value;
	}

	public class ColorKeyFrame : KeyFrameBase
	{
		public ColorKeyFrame()
		{
			// Defaults to DesignColor.Black.
			_value = CreateObjectAttribute("Value", new ColorParameterConverter(), typeof(DesignColor), DesignColor.Black);
		}

		public DesignColor Value
		{
			get { return (DesignColor)_value.TargetObject; }
			set { _value.TargetObject = value; }
		}

		public override string TargetViewModel { get { return "ColorKeyFrameViewModel"; } }

		private readonly IAttribute _value;
	}

	public class BoolKeyFrame : KeyFrameBase
	{
		public BoolKeyFrame()
		{
			// Defaults to true.
			_value = CreateObjectAttribute("Value", new BoolConverter(), typeof(bool), true);
		}

		public bool Value
		{
			get { return (bool)_value.TargetObject; }
			set { _value.TargetObject = value; }
		}

		public override string TargetViewModel { get { return "BoolKeyFrameViewModel"; } }

		private readonly IAttribute _value;
	}

	public class VisibilityKeyFrame : KeyFrameBase
	{
		public VisibilityKeyFrame()
		{
			// EnumConverter<Visibility> converts the enum, and the default is Visible.
			_value = CreateObjectAttribute("Value", new EnumConverter<Visibility>(), typeof(Visibility), Visibility.Visible);
		}

		public Visibility Value
		{
			get { return (Visibility)_value.TargetObject; }
			set { _value.TargetObject = value; }
		}

		public override string TargetViewModel { get { return "VisibilityKeyFrameViewModel"; } }

		private readonly IAttribute _value;
	}
}
