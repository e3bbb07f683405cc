/*
 * Holds one brush colour as a DesignColor attribute converted by ColorParameterConverter. The
 * default has red, green and blue at 0.0 and alpha at 1.0.
 */
namespace Quarovan.WPFLib.Model.PhotoMovie
{
	public class SolidColorBrush : BaseElement
	{
		public SolidColorBrush() : base()
		{
			_color = CreateObjectAttribute("Color", 
				new Common.ColorParameterConverter(),
				typeof(Common.DesignColor),
				new Common.DesignColor()
				{
					Red = 0.0,
					Green = 0.0,
					Blue = 0.0,
					Alpha = 1.0,
				});
		}

		public Common.DesignColor Color
		{
			get { return (Common.DesignColor) _color.TargetObject; }
			set { _color.TargetObject = value; }
		}

		/// <summary>
		/// Setting this static name retargets TargetViewModel for all SolidColorBrush instances,
		/// existing ones included.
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

		IAttribute _color;

		private static string _targetviewmodel = "SolidColorBrushViewModel";
	}
}
