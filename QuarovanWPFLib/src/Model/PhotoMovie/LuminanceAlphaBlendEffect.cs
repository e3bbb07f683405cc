/*
 * Keeps two settings of a luminance alpha blend shader element: AlphaValue, default 1.0, and
 * IsDark, a bool held as an object through BoolConverter, default true.
 */
using System.Windows;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	public class LuminanceAlphaBlendEffect : PixelShaderEffectElement
	{
		public LuminanceAlphaBlendEffect() : base()
		{
			_alphavalue = CreateValueAttribute("AlphaValue", 1.0);
			_isdark = CreateObjectAttribute("IsDark", new Common.BoolConverter(), typeof(bool), true);
		}

		public double AlphaValue
		{
			get { return _alphavalue.Value; }
			set { _alphavalue.Value = value; }
		}

		public bool IsDark
		{
			get { return (bool) _isdark.TargetObject; }
			set { _isdark.TargetObject = value; }
		}

		/// <summary>
		/// The setter changes the view-model name for every instance of this class, since all
		/// instances share the one static field.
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

		private static string _targetviewmodel = "LuminanceAlphaBlendEffectViewModel";

		private IAttribute _alphavalue;
		private IAttribute _isdark;
	}
}
