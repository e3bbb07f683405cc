/*
 * Defines PolyResource, which keeps one Data attribute holding an array of doubles read through a
 * DoubleArrayConverter and names its view model through a shared static string.
 */
using System.Xml.XPath;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	/// <summary>
	/// PolyResourceを表現します．
	/// </summary>
	public class PolyResource : BaseElement
	{
		public PolyResource() {
			// The default holds eight numbers, grouped in the source as the pairs (0,0), (1,0),
			// (1,1) and (0,1).
			_data =
				CreateObjectAttribute("Data",
									  new DoubleArrayConverter(),
									  typeof(double[]),
									  new double[] {0, 0,     1, 0,     1, 1,     0, 1});
		}

		public double[] Data {
			get { return (double[])_data.TargetObject; }
			set { _data.TargetObject = value; }
		}

		public static string ViewModelCreate {
			get { return PolyResource._targetviewmodel; }
			set { PolyResource._targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return PolyResource._targetviewmodel; }
		}

		/// <summary>
		/// A fixed string with no setter, unlike ViewModelCreate, so every caller sees the same
		/// value.
		/// </summary>
		public static string SystemCreateTarget {
			get { return "_systemcreated"; }
		}
		#region private

		static private string _targetviewmodel = "PolyResourceViewModel";
		private IAttribute _data;

		#endregion

	}


}
