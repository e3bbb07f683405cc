/*
 * Holds the Degree, Scale and Force numbers of a bevel shader element. Each one lives in an
 * attribute object that the constructor creates with its default, and the typed properties only
 * forward to that object.
 */
namespace Quarovan.WPFLib.Model.PhotoMovie
{
	public class BevelEffect : PixelShaderEffectElement
	{
		public BevelEffect() : base()
		{
			_degree = CreateValueAttribute("Degree", 0.875);
			_scale = CreateValueAttribute("Scale", 1.0);
			_force = CreateValueAttribute("Force", 0.5);
		}

		public double Degree
		{
			get { return _degree.Value; }
			set { _degree.Value = value; }
		}

		public double Scale
		{
			get { return _scale.Value; }
			set { _scale.Value = value; }
		}

		public double Force
		{
			get { return _force.Value; }
			set { _force.Value = value; }
		}

		/// <summary>
		/// The setter writes the static field for the whole class, so TargetViewModel changes for
		/// every BevelEffect at once, existing ones included.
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

		IAttribute _degree;
		IAttribute _scale;
		IAttribute _force;

		private static string _targetviewmodel = "BevelEffectViewModel";
	}
}
