/*
 * Defines five matrix elements: a whole 4x4 matrix, a rotation, a uniform scale, a per-axis scale
 * and a translation. It also defines MatrixResource, which resolves a resource named by its Target
 * string. Every class keeps its settings in attribute objects that its constructor builds from a
 * converter, a value type and a default. Typed properties expose these settings by casting the
 * stored object back. Rotation and both scales share the same centre settings: horizontal and
 * vertical alignment, a Mode and an explicit CenterPoint. Each class also has its own static
 * view-model name, which TargetViewModel reads per instance and ViewModelCreate replaces for the
 * whole class.
 */
namespace Quarovan.WPFLib.Model.PhotoMovie
{
	/// <summary>
	/// Adds no members of its own. It only gives the five matrix classes in this file a common base
	/// type apart from other BaseElement types.
	/// </summary>
	public abstract class MatrixElement : BaseElement
	{
		protected MatrixElement() : base()
		{
		}
	}

	/// <summary>
	/// Derives from BaseElement directly rather than from MatrixElement, so code that filters for
	/// MatrixElement instances will not include it.
	/// </summary>
	public class MatrixResource : BaseElement
	{
		public MatrixResource() : base()
		{
			_target = CreateStringAttribute("Target", "");
		}

		/// <summary>
		/// Resolves the resource through GetResource(Target) on first read and caches it. A later
		/// change to Target does not re-resolve it, while a null result is looked up again on the
		/// next read.
		/// </summary>
		public Resource TargetResource
		{
			get {
				if (_targetresource == null) {
					_targetresource = GetResource(Target);
				}
				return _targetresource;
			}
		}

		public string Target
		{
			get { return _target.TargetString; }
			set { _target.TargetString = value; }
		}

		/// <summary>
		/// The static setter replaces the name for every MatrixResource, existing instances
		/// included, because TargetViewModel reads that same field.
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

		public static string SystemCreateTarget
		{
			get { return "_systemcreated"; }
		}

		private Resource _targetresource;
		private IAttribute _target;

		private static string _targetviewmodel = "MatrixResourceViewModel";
	}

	/// <summary>
	/// Stores the whole matrix as one object attribute converted by Design4x4MatrixConverter. Each
	/// instance gets its own freshly constructed DesignMatrix4x4 as the default.
	/// </summary>
	public class Matrix4x4 : MatrixElement
	{
		public Matrix4x4() : base()
		{
			_matrix = CreateObjectAttribute("Matrix",
				new Common.Design4x4MatrixConverter(),
				typeof(Common.DesignMatrix4x4),
				new Common.DesignMatrix4x4());
		}

		public Common.DesignMatrix4x4 Matrix
		{
			get { return (Common.DesignMatrix4x4) _matrix.TargetObject; }
			set { _matrix.TargetObject = value; }
		}

		public static string ViewModelCreate
		{
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel
		{
			get { return _targetviewmodel; }
		}

		IAttribute _matrix;

		private static string _targetviewmodel = "Matrix4x4ViewModel";
	}

	/// <summary>
	/// Degree starts at 0.0. The centre settings default to Left, Top, Mode NineVertex and
	/// CenterPoint (0, 0). This class only stores them and does not choose among them.
	/// </summary>
	public class MatrixRotate : MatrixElement
	{
		public MatrixRotate() : base()
		{
			_degree = CreateValueAttribute("Degree", 0.0);
			_centerhorz = CreateObjectAttribute("CenterHorz",
				new Common.ObjectAlignHorzConverter(),
				typeof(Common.ObjectAlignHorz),
				Common.ObjectAlignHorz.Left);
			_centervert = CreateObjectAttribute("CenterVert",
				new Common.ObjectAlignVertConverter(),
				typeof(Common.ObjectAlignVert),
				Common.ObjectAlignVert.Top);
			_mode = CreateObjectAttribute("Mode",
				new Common.EnumConverter<Common.MatrixCenterMode>(),
				typeof(Common.MatrixCenterMode),
				Common.MatrixCenterMode.NineVertex);
			// CenterPoint has its own attribute, so setting it never changes CenterHorz,
			// CenterVert or Mode, and setting those never changes it.
			_centerpoint = CreateObjectAttribute("CenterPoint",
				new Common.PointConverter(),
				typeof(System.Windows.Point),
				new System.Windows.Point(0.0, 0.0));
		}

		public double Degree
		{
			get { return _degree.Value; }
			set { _degree.Value = value; }
		}

		public Common.ObjectAlignHorz CenterHorz
		{
			get { return (Common.ObjectAlignHorz) _centerhorz.TargetObject; }
			set { _centerhorz.TargetObject = value; }
		}

		public Common.ObjectAlignVert CenterVert
		{
			get { return (Common.ObjectAlignVert) _centervert.TargetObject; }
			set { _centervert.TargetObject = value; }
		}

		public Common.MatrixCenterMode Mode
		{
			get { return (Common.MatrixCenterMode) _mode.TargetObject; }
			set { _mode.TargetObject = value; }
		}

		public System.Windows.Point CenterPoint
		{
			// System.Windows.Point is a struct, so the getter hands back an unboxed copy. Editing
			// its X or Y does not write back; assign a whole new point through the setter instead.
			get { return (System.Windows.Point) _centerpoint.TargetObject; }
			set { _centerpoint.TargetObject = value; }
		}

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
		IAttribute _centerhorz;
		IAttribute _centervert;
		IAttribute _mode;
		IAttribute _centerpoint;

		private static string _targetviewmodel = "MatrixRotateViewModel";
	}

	/// <summary>
	/// Holds a single scale factor, default 1.0, plus the same four centre attributes with the same
	/// defaults as MatrixRotate.
	/// </summary>
	public class MatrixScale : MatrixElement
	{
		public MatrixScale() : base()
		{
			_scale = CreateValueAttribute("Scale", 1.0);
			_centerhorz = CreateObjectAttribute("CenterHorz",
				new Common.ObjectAlignHorzConverter(),
				typeof(Common.ObjectAlignHorz),
				Common.ObjectAlignHorz.Left);
			_centervert = CreateObjectAttribute("CenterVert",
				new Common.ObjectAlignVertConverter(),
				typeof(Common.ObjectAlignVert),
				Common.ObjectAlignVert.Top);
			_mode = CreateObjectAttribute("Mode",
				new Common.EnumConverter<Common.MatrixCenterMode>(),
				typeof(Common.MatrixCenterMode),
				Common.MatrixCenterMode.NineVertex);
			_centerpoint = CreateObjectAttribute("CenterPoint",
				new Common.PointConverter(),
				typeof(System.Windows.Point),
				new System.Windows.Point(0.0, 0.0));
		}

		public double Scale
		{
			get { return _scale.Value; }
			set { _scale.Value = value; }
		}

		public Common.ObjectAlignHorz CenterHorz
		{
			get { return (Common.ObjectAlignHorz) _centerhorz.TargetObject; }
			set { _centerhorz.TargetObject = value; }
		}

		public Common.ObjectAlignVert CenterVert
		{
			get { return (Common.ObjectAlignVert) _centervert.TargetObject; }
			set { _centervert.TargetObject = value; }
		}

		public Common.MatrixCenterMode Mode
		{
			get { return (Common.MatrixCenterMode) _mode.TargetObject; }
			set { _mode.TargetObject = value; }
		}

		public System.Windows.Point CenterPoint
		{
			get { return (System.Windows.Point) _centerpoint.TargetObject; }
			set { _centerpoint.TargetObject = value; }
		}

		public static string ViewModelCreate
		{
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel
		{
			get { return _targetviewmodel; }
		}

		IAttribute _scale;
		IAttribute _centerhorz;
		IAttribute _centervert;
		IAttribute _mode;
		IAttribute _centerpoint;

		private static string _targetviewmodel = "MatrixScaleViewModel";
	}

	/// <summary>
	/// Per-axis counterpart of MatrixScale. ScaleXY keeps separate X and Y factors in one Point,
	/// defaulting to (1, 1).
	/// </summary>
	public class MatrixScaleXY : MatrixElement
	{
		public MatrixScaleXY() : base()
		{
			_scaleXY = CreateObjectAttribute("ScaleXY",
				new Common.PointConverter(),
				typeof(System.Windows.Point),
				new System.Windows.Point(1.0, 1.0));
			_centerhorz = CreateObjectAttribute("CenterHorz",
				new Common.ObjectAlignHorzConverter(),
				typeof(Common.ObjectAlignHorz),
				Common.ObjectAlignHorz.Left);
			_centervert = CreateObjectAttribute("CenterVert",
				new Common.ObjectAlignVertConverter(),
				typeof(Common.ObjectAlignVert),
				Common.ObjectAlignVert.Top);
			_mode = CreateObjectAttribute("Mode",
				new Common.EnumConverter<Common.MatrixCenterMode>(),
				typeof(Common.MatrixCenterMode),
				Common.MatrixCenterMode.NineVertex);
			_centerpoint = CreateObjectAttribute("CenterPoint",
				new Common.PointConverter(),
				typeof(System.Windows.Point),
				new System.Windows.Point(0.0, 0.0));
		}

		public System.Windows.Point ScaleXY
		{
			get { return (System.Windows.Point) _scaleXY.TargetObject; }
			// Because Point is a value type, to change one axis read ScaleXY, edit the copy and
			// assign it back.
			set { _scaleXY.TargetObject = value; }
		}

		public Common.ObjectAlignHorz CenterHorz
		{
			get { return (Common.ObjectAlignHorz) _centerhorz.TargetObject; }
			set { _centerhorz.TargetObject = value; }
		}

		public Common.ObjectAlignVert CenterVert
		{
			get { return (Common.ObjectAlignVert) _centervert.TargetObject; }
			set { _centervert.TargetObject = value; }
		}

		public Common.MatrixCenterMode Mode
		{
			get { return (Common.MatrixCenterMode) _mode.TargetObject; }
			set { _mode.TargetObject = value; }
		}

		public System.Windows.Point CenterPoint
		{
			get { return (System.Windows.Point) _centerpoint.TargetObject; }
			set { _centerpoint.TargetObject = value; }
		}

		public static string ViewModelCreate
		{
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel
		{
			get { return _targetviewmodel; }
		}

		IAttribute _scaleXY;
		IAttribute _centerhorz;
		IAttribute _centervert;
		IAttribute _mode;
		IAttribute _centerpoint;

		private static string _targetviewmodel = "MatrixScaleXYViewModel";
	}

	/// <summary>
	/// Stores the offset as a Point defaulting to (0, 0). Unlike the rotation and scale classes, it
	/// has no centre settings.
	/// </summary>
	public class MatrixTranslate : MatrixElement
	{
		public MatrixTranslate() : base()
		{
			_translate = CreateObjectAttribute("Translate",
				new Common.PointConverter(),
				typeof(System.Windows.Point),
				new System.Windows.Point(0.0, 0.0));
		}

		public System.Windows.Point Translate
		{
			get { return (System.Windows.Point) _translate.TargetObject; }
			set { _translate.TargetObject = value; }
		}

		/// <summary>
		/// Shared by all MatrixTranslate instances, so assigning a new name here changes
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

		IAttribute _translate;

		private static string _targetviewmodel = "MatrixTranslateViewModel";
	}
}
