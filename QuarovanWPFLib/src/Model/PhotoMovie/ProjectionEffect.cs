/*
 * Holds a projection shader element's Fovy, ZN and ZF numbers, defaulting to 0.0, -0.5 and 0.5.
 * Each sits in its own attribute object reached through a typed property.
 */
namespace Quarovan.WPFLib.Model.PhotoMovie
{
	public class ProjectionEffect : PixelShaderEffectElement
	{
		public ProjectionEffect() : base()
		{
			_fovy = CreateValueAttribute("Fovy", 0.0);
			_zn = CreateValueAttribute("ZN", -0.5);
			_zf = CreateValueAttribute("ZF", 0.5);
		}

		public double Fovy
		{
			get { return _fovy.Value; }
			set { _fovy.Value = value; }
		}

		public double ZN
		{
			get { return _zn.Value; }
			set { _zn.Value = value; }
		}

		public double ZF
		{
			get { return _zf.Value; }
			set { _zf.Value = value; }
		}

		/// <summary>
		/// One static name serves all ProjectionEffect instances, so setting it here changes
		/// TargetViewModel for each of them.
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

		IAttribute _fovy;
		IAttribute _zn;
		IAttribute _zf;

		private static string _targetviewmodel = "ProjectionEffectViewModel";
	}
}
