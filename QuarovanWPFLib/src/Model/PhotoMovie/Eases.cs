/*
 * Models of easing functions whose values are read and written as named attributes. Each
 * constructor registers its attributes with a name and a default value. Typed properties then go
 * through those readonly fields. Doubles use value attributes, while integers and the easing mode
 * use object attributes with a converter, so their getters cast TargetObject back to the declared
 * type. Each concrete class returns a fixed name from TargetViewModel, and the base summary pairs
 * that name with the view model that builds the WPF easing.
 */
using System.Windows.Media.Animation;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	/// <summary>
	/// イージング関数の親クラスです。ビューモデルがこの値からWPFのイージング関数を作ります。
	/// </summary>
	public abstract class EasingModelBase : BaseElement
	{
		protected EasingModelBase()
		{
			// Created in the base constructor, so every subclass has an EasingMode that defaults
			// to EaseOut. The converter and the declared type keep TargetObject an EasingMode,
			// which the getter's cast relies on.
			_easingmode = CreateObjectAttribute("EasingMode", new EasingModeConverter(), typeof(EasingMode), EasingMode.EaseOut);
		}

		public EasingMode EasingMode
		{
			get { return (EasingMode)_easingmode.TargetObject; }
			set { _easingmode.TargetObject = value; }
		}

		private readonly IAttribute _easingmode;
	}

	public class BackEase : EasingModelBase
	{
		public BackEase()
		{
			// Defaults to 1.0. A value attribute exposes Value as a double, so this property needs
			// no cast or converter.
			_amplitude = CreateValueAttribute("Amplitude", 1.0);
		}

		public double Amplitude
		{
			get { return _amplitude.Value; }
			set { _amplitude.Value = value; }
		}

		/// <summary>
		/// A fixed name per class; the view model with this name builds the matching WPF easing
		/// from the attributes.
		/// </summary>
		public override string TargetViewModel { get { return "BackEaseViewModel"; } }

		private readonly IAttribute _amplitude;
	}

	public class BounceEase : EasingModelBase
	{
		public BounceEase()
		{
			// Bounces is an integer, so it goes through an object attribute with IntConverter and
			// typeof(int), and the getter casts TargetObject back to int. The default is 3
			// bounces, and Bounciness defaults to 2.0.
			_bounces = CreateObjectAttribute("Bounces", new IntConverter(), typeof(int), 3);
			_bounciness = CreateValueAttribute("Bounciness", 2.0);
		}

		public int Bounces
		{
			get { return (int)_bounces.TargetObject; }
			set { _bounces.TargetObject = value; }
		}

		public double Bounciness
		{
			get { return _bounciness.Value; }
			set { _bounciness.Value = value; }
		}

		public override string TargetViewModel { get { return "BounceEaseViewModel"; } }

		private readonly IAttribute _bounces;
		private readonly IAttribute _bounciness;
	}

	public class ElasticEase : EasingModelBase
	{
		public ElasticEase()
		{
			// Follows the same pattern as BounceEase: an int count through IntConverter with a
			// default of 3, and a double value attribute with a default of 3.0.
			_oscillations = CreateObjectAttribute("Oscillations", new IntConverter(), typeof(int), 3);
			_springiness = CreateValueAttribute("Springiness", 3.0);
		}

		public int Oscillations
		{
			get { return (int)_oscillations.TargetObject; }
			set { _oscillations.TargetObject = value; }
		}

		public double Springiness
		{
			get { return _springiness.Value; }
			set { _springiness.Value = value; }
		}

		public override string TargetViewModel { get { return "ElasticEaseViewModel"; } }

		private readonly IAttribute _oscillations;
		private readonly IAttribute _springiness;
	}

	public class PowerEase : EasingModelBase
	{
		public PowerEase()
		{
			// Defaults to 2.0. This is the only attribute besides the inherited EasingMode.
			_power = CreateValueAttribute("Power", 2.0);
		}

		public double Power
		{
			get { return _power.Value; }
			set { _power.Value = value; }
		}

		public override string TargetViewModel { get { return "PowerEaseViewModel"; } }

		private readonly IAttribute _power;
	}

	/// <summary>
	/// ライブラリ独自の揺れ(Common.WiggleEase)のモデルです。
	/// </summary>
	public class WiggleEase : EasingModelBase
	{
		public WiggleEase()
		{
			// The three defaults are Seed 0, Count 5 and Power 0.1. Seed and Count are integers
			// stored as object attributes, and Power is a double value attribute.
			_seed = CreateObjectAttribute("Seed", new IntConverter(), typeof(int), 0);
			_count = CreateObjectAttribute("Count", new IntConverter(), typeof(int), 5);
			_power = CreateValueAttribute("Power", 0.1);
		}

		public int Seed
		{
			get { return (int)_seed.TargetObject; }
			set { _seed.TargetObject = value; }
		}

		public int Count
		{
			get { return (int)_count.TargetObject; }
			set { _count.TargetObject = value; }
		}

		public double Power
		{
			get { return _power.Value; }
			set { _power.Value = value; }
		}

		public override string TargetViewModel { get { return "WiggleEaseViewModel"; } }

		private readonly IAttribute _seed;
		private readonly IAttribute _count;
		private readonly IAttribute _power;
	}

	// 以下はEasingModeのみを持つイージングです。
	public class CircleEase : EasingModelBase
	{
		public override string TargetViewModel { get { return "CircleEaseViewModel"; } }
	}

	public class CubicEase : EasingModelBase
	{
		public override string TargetViewModel { get { return "CubicEaseViewModel"; } }
	}

	public class ExponentialEase : EasingModelBase
	{
		public override string TargetViewModel { get { return "ExponentialEaseViewModel"; } }
	}

	public class QuadraticEase : EasingModelBase
	{
		public override string TargetViewModel { get { return "QuadraticEaseViewModel"; } }
	}

	public class QuarticEase : EasingModelBase
	{
		public override string TargetViewModel { get { return "QuarticEaseViewModel"; } }
	}

	public class QuinticEase : EasingModelBase
	{
		public override string TargetViewModel { get { return "QuinticEaseViewModel"; } }
	}

	public class SineEase : EasingModelBase
	{
		public override string TargetViewModel { get { return "SineEaseViewModel"; } }
	}
}
