/*
 * Keeps a shader element's EffectRate, default 1.0, and a TransColor stored as a DesignColor whose
 * default has red, green, blue and alpha all at 1.0.
 */
namespace Quarovan.WPFLib.Model.PhotoMovie
{
	public class TransColorEffect : PixelShaderEffectElement
	{
		public TransColorEffect() : base()
		{
			_effectrate = CreateValueAttribute("EffectRate", 1.0);
			_transcolor = CreateObjectAttribute("TransColor",
				new Common.ColorParameterConverter(),
				typeof(Common.DesignColor),
				new Common.DesignColor()
				{
					Red = 1.0,
					Green = 1.0,
					Blue = 1.0,
					Alpha = 1.0,
				});
		}

		public double EffectRate
		{
			get { return _effectrate.Value; }
			set { _effectrate.Value = value; }
		}

		public Common.DesignColor TransColor
		{
			get { return (Common.DesignColor) _transcolor.TargetObject; }
			set { _transcolor.TargetObject = value; }
		}

		/// <summary>
		/// Static per class: assigning it renames the view model for every TransColorEffect,
		/// because TargetViewModel reads the same field.
		/// </summary>
		public static string ViewModelCreate
		{
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel
		{
			get { return _targetviewmodel; }
		}

		private static string _targetviewmodel = "TransColorEffectViewModel";

		private IAttribute _effectrate;
		private IAttribute _transcolor;
	}
}
