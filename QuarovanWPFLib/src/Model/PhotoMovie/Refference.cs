/*
 * Defines an abstract base for reference elements and two concrete kinds. RefferenceBase registers
 * Target, Property and Valid as plain string attributes, and Caption and Explanation through an
 * ExtBase64Converter. Its constructor is protected and runs before any subclass constructor, so
 * these five attributes are created before the subclass's own. StringRef adds a Value string and a
 * Length that starts at -1, and DoubleRef adds numeric Value, Max and Min.
 */
using System;
using System.Xml.XPath;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	/// <summary>
	/// RefferenceBaseを表現します．
	/// </summary>
	public abstract class RefferenceBase : BaseElement
	{
		protected RefferenceBase() {
			_target =
				CreateStringAttribute("Target",
									  "");
			_property =
				CreateStringAttribute("Property",
									  "");
			_valid =
				CreateStringAttribute("Valid",
									  "");
			// ImageVariable's Caption and Explanation are plain strings, but these two go through
			// an ExtBase64Converter, so their getters cast TargetObject to string.
			_caption =
				CreateObjectAttribute("Caption",
									  new ExtBase64Converter(),
									  typeof(string),
									  "");
			_explanation =
				CreateObjectAttribute("Explanation",
									  new ExtBase64Converter(),
									  typeof(string),
									  "");
		}

		public string Target {
			get { return _target.TargetString; }
			set { _target.TargetString = value; }
		}

		public string Property {
			get { return _property.TargetString; }
			set { _property.TargetString = value; }
		}

		public string Valid {
			get { return _valid.TargetString; }
			set { _valid.TargetString = value; }
		}

		public string Caption {
			get { return (string)_caption.TargetObject; }
			set { _caption.TargetObject = value; }
		}

		public string Explanation {
			get { return (string)_explanation.TargetObject; }
			set { _explanation.TargetObject = value; }
		}

		#region private
		private IAttribute _target, _property, _valid, _caption, _explanation;
		#endregion
	}

	/// <summary>
	/// StringRefを表現します．
	/// </summary>
	public class StringRef : RefferenceBase
	{
		public StringRef() {
			_value =
				CreateObjectAttribute("Value",
									  new ExtBase64Converter(),
									  typeof(string),
									  "");
			// Length is a 64-bit integer that defaults to -1 and is set independently of Value;
			// nothing here derives it from the string's length.
			_length =
				CreateObjectAttribute("Length",
									  new LongConverter(),
									  typeof(Int64),
									  -1L);
		}

		public string Value {
			get { return (string)_value.TargetObject; }
			set { _value.TargetObject = value; }
		}

		public Int64 Length {
			get { return (Int64)_length.TargetObject; }
			set { _length.TargetObject = value; }

		}

		/// <summary>
		/// Shared by all StringRef instances and stored apart from DoubleRef's name.
		/// </summary>
		public static string ViewModelCreate {
			get { return StringRef._targetviewmodel; }
			set { StringRef._targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return StringRef._targetviewmodel; }
		}

		#region private
		static private string _targetviewmodel = "StringRefViewModel";
		private IAttribute _value, _length;
		#endregion

	}

	/// <summary>
	/// DoubleRefを表現します．
	/// </summary>
	public class DoubleRef : RefferenceBase
	{
		/// <summary>
		/// Value, Max and Min all start at 0.0 and are stored independently, and the setters do not
		/// keep Value between Min and Max or Min below Max.
		/// </summary>
		public DoubleRef() {
			_value =
				CreateValueAttribute("Value",
									 0.0);
			_max =
				CreateValueAttribute("Max",
									 0.0);
			_min =
				CreateValueAttribute("Min",
									 0.0);
		}

		public double Value {
			get { return _value.Value; }
			set { _value.Value = value; }
		}

		public double Max {
			get { return _max.Value; }
			set { _max.Value = value; }
		}

		public double Min {
			get { return _min.Value; }
			set { _min.Value = value; }
		}

		public static string ViewModelCreate {
			get { return DoubleRef._targetviewmodel; }
			set { DoubleRef._targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return DoubleRef._targetviewmodel; }
		}

		#region private
		static private string _targetviewmodel = "DoubleRefViewModel";
		private IAttribute _value, _max, _min;
		#endregion

	}
}
