/*
 * Defines five matrix element types, each describing one transform step through a fixed set of
 * named attributes created in its constructor and exposed as typed properties. MatrixScaleSeparate
 * holds separate X and Y scales, a centre stored both as alignments and as a point, and a Mode.
 * MatrixTranslateSeparate holds X, Y and Z offsets. MatrixSkew and MatrixSkewAngle each hold a
 * horizontal and a vertical value with an aligned centre, and MatrixProjection holds three
 * rotations plus global and local offsets on three axes. Scales default to 1.0 and every other
 * number to 0.0, and each class names its view model through a static string shared by its
 * instances.
 */
using System.Windows;
using System.Windows.Media.Media3D;
using System.Xml.XPath;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using PointConverter = Quarovan.WPFLib.Common.PointConverter;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	/// <summary>
	/// MatrixScaleSeparateを表現します．
	/// </summary>
	public class MatrixScaleSeparate : MatrixElement
	{
		/// <summary>
		/// ScaleX and ScaleY start at 1.0, so a new instance has a factor of one on both axes. The
		/// centre alignments start at Left and Top, Mode at NineVertex and CenterPoint at (0,0).
		/// </summary>
		public MatrixScaleSeparate() {
			_scalex =
				CreateValueAttribute("ScaleX", 
									 1.0);
			_scaley =
				CreateValueAttribute("ScaleY", 
									 1.0);
			_centerhorz =
				CreateObjectAttribute("CenterHorz", 
									  new ObjectAlignHorzConverter(),
									  typeof(ObjectAlignHorz),
									  ObjectAlignHorz.Left);
			_centervert =
				CreateObjectAttribute("CenterVert",
									  new ObjectAlignVertConverter(),
									  typeof(ObjectAlignVert),
									  ObjectAlignVert.Top);
			// Mode is read through an EnumConverter for MatrixCenterMode, whereas each alignment
			// attribute has its own converter; the getter casts TargetObject back to
			// MatrixCenterMode.
			_mode =
				CreateObjectAttribute("Mode",
									  new EnumConverter<MatrixCenterMode>(),
									  typeof(MatrixCenterMode),
									  MatrixCenterMode.NineVertex);
			// CenterPoint is stored alongside CenterHorz and CenterVert, and setting any one of
			// them does not update the others.
			_centerpoint = 
				CreateObjectAttribute("CenterPoint", 
									  new PointConverter(),
									  typeof(Point),
									  new Point(0, 0));
		}

		/// <summary>
		/// Read and written through Value as a double with no range check, so a factor of zero or a
		/// negative factor is stored as given.
		/// </summary>
		public double ScaleX {
			get { return _scalex.Value; }
			set { _scalex.Value = value; }
		}

		public double ScaleY {
			get { return _scaley.Value; }
			set { _scaley.Value = value; }
		}

        public ObjectAlignHorz CenterHorz
        {
			get { return (ObjectAlignHorz)_centerhorz.TargetObject; }
			set { _centerhorz.TargetObject = value; }
		}

        public ObjectAlignVert CenterVert
        {
			get { return (ObjectAlignVert)_centervert.TargetObject; }
			set { _centervert.TargetObject = value; }
		}

		public Point CenterPoint {
			get { return (Point)_centerpoint.TargetObject; }
			set { _centerpoint.TargetObject = value; }
		}

		public MatrixCenterMode Mode {
			get { return (MatrixCenterMode)_mode.TargetObject; }
			set { _mode.TargetObject = value; }
		}

		/// <summary>
		/// Static and shared by every MatrixScaleSeparate, and TargetViewModel reads the same
		/// field, so a change here also applies to existing instances.
		/// </summary>
		public static string ViewModelCreate {
			get { return MatrixScaleSeparate._targetviewmodel; }
			set { MatrixScaleSeparate._targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return MatrixScaleSeparate._targetviewmodel; }

		}


		#region private

		static private string _targetviewmodel = "MatrixScaleSeparateViewModel";

		private IAttribute _scalex, _scaley, _centerhorz, _centervert, _mode, _centerpoint;

		#endregion

	}


	/// <summary>
	/// MatrixTranslateSeparateを表現します．
	/// </summary>
	public class MatrixTranslateSeparate : MatrixElement
	{
		/// <summary>
		/// All three offsets start at 0.0, so a new instance has no shift on any axis.
		/// </summary>
		public MatrixTranslateSeparate() {
			_translatex =
				CreateValueAttribute("TranslateX",
									 0.0);
			_translatey =
				CreateValueAttribute("TranslateY",
									 0.0);
			_translatez =
				CreateValueAttribute("TranslateZ",
									 0.0);
		}

		public double TranslateX {
			get { return _translatex.Value; }
			set { _translatex.Value = value; }
		}
		public double TranslateY {
			get { return _translatey.Value; }
			set { _translatey.Value = value; }
		}
		public double TranslateZ {
			get { return _translatez.Value; }
			set { _translatez.Value = value; }
		}

		public static string ViewModelCreate {
			get { return MatrixTranslateSeparate._targetviewmodel; }
			set { MatrixTranslateSeparate._targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return MatrixTranslateSeparate._targetviewmodel; }

		}

		#region private

		static private string _targetviewmodel = "MatrixTranslateSeparateViewModel";

		private IAttribute _translatex, _translatey, _translatez;

		#endregion

	}


	/// <summary>
	/// MatrixSkewを表現します．
	/// </summary>
	public class MatrixSkew : MatrixElement
	{
		/// <summary>
		/// SkewHorz and SkewVert start at 0.0, and the centre alignments start at Left and Top, the
		/// same centre defaults as MatrixScaleSeparate, but this class has no CenterPoint or Mode.
		/// </summary>
		public MatrixSkew() {
			_skewhorz =
				CreateValueAttribute("SkewHorz",
									 0.0);
			_skewvert =
				CreateValueAttribute("SkewVert",
									 0.0);
			_centerhorz =
				CreateObjectAttribute("CenterHorz",
									  new ObjectAlignHorzConverter(),
									  typeof(ObjectAlignHorz),
									  ObjectAlignHorz.Left);
			_centervert =
				CreateObjectAttribute("CenterVert",
									  new ObjectAlignVertConverter(),
									  typeof(ObjectAlignVert),
									  ObjectAlignVert.Top);
		}

		public double SkewHorz {
			get { return _skewhorz.Value; }
			set { _skewhorz.Value = value; }
		}

		public double SkewVert {
			get { return _skewvert.Value; }
			set { _skewvert.Value = value; }
		}

        public ObjectAlignHorz CenterHorz
        {
			get { return (ObjectAlignHorz)_centerhorz.TargetObject; }
			set { _centerhorz.TargetObject = value; }
		}

        public ObjectAlignVert CenterVert
        {
			get { return (ObjectAlignVert)_centervert.TargetObject; }
			set { _centervert.TargetObject = value; }
		}

		public static string ViewModelCreate {
			get { return MatrixSkew._targetviewmodel; }
			set { MatrixSkew._targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return MatrixSkew._targetviewmodel; }

		}

		#region private

		static private string _targetviewmodel = "MatrixSkewViewModel";

		private IAttribute _skewhorz, _skewvert, _centerhorz, _centervert;

		#endregion

	}


	/// <summary>
	/// MatrixSkewAngleを表現します．
	/// </summary>
	public class MatrixSkewAngle : MatrixElement
	{
		/// <summary>
		/// Has the same shape as MatrixSkew but registers distinct attribute names, SkewAngleHorz
		/// and SkewAngleVert, so the two classes never share a stored value name for their
		/// horizontal and vertical pair.
		/// </summary>
		public MatrixSkewAngle() {
			_skewanglehorz =
				CreateValueAttribute("SkewAngleHorz",
									 0.0);
			_skewanglevert =
				CreateValueAttribute("SkewAngleVert",
									 0.0);
			_centerhorz =
				CreateObjectAttribute("CenterHorz",
									  new ObjectAlignHorzConverter(),
									  typeof(ObjectAlignHorz),
									  ObjectAlignHorz.Left);
			_centervert =
				CreateObjectAttribute("CenterVert",
									  new ObjectAlignVertConverter(),
									  typeof(ObjectAlignVert),
									  ObjectAlignVert.Top);
		}

		public double SkewAngleHorz {
			get { return _skewanglehorz.Value; }
			set { _skewanglehorz.Value = value; }
		}

		public double SkewAngleVert {
			get { return _skewanglevert.Value; }
			set { _skewanglevert.Value = value; }
		}

        public ObjectAlignHorz CenterHorz
        {
			get { return (ObjectAlignHorz)_centerhorz.TargetObject; }
			set { _centerhorz.TargetObject = value; }
		}

        public ObjectAlignVert CenterVert
        {
			get { return (ObjectAlignVert)_centervert.TargetObject; }
			set { _centervert.TargetObject = value; }
		}

		public static string ViewModelCreate {
			get { return MatrixSkewAngle._targetviewmodel; }
			set { MatrixSkewAngle._targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return MatrixSkewAngle._targetviewmodel; }

		}

		#region private

		static private string _targetviewmodel = "MatrixSkewAngleViewModel";

		private IAttribute _skewanglehorz, _skewanglevert, _centerhorz, _centervert;
		
		#endregion

	}


	/// <summary>
	/// MatrixProjectionを表現します．
	/// </summary>
	public class MatrixProjection : MatrixElement
	{
		/// <summary>
		/// Creates nine numeric attributes, all starting at 0.0: RotationX, RotationY and
		/// RotationZ, then GlobalOffset and LocalOffset on each of the three axes.
		/// </summary>
		public MatrixProjection() {
			_rotationx =
				CreateValueAttribute("RotationX",
									 0.0);
			_rotationy =
				CreateValueAttribute("RotationY",
									 0.0);
			_rotationz =
				CreateValueAttribute("RotationZ",
									 0.0);
			_globaloffsetx =
				CreateValueAttribute("GlobalOffsetX",
									 0.0);
			_globaloffsety =
				CreateValueAttribute("GlobalOffsetY",
									 0.0);
			_globaloffsetz =
				CreateValueAttribute("GlobalOffsetZ",
									 0.0);
			_localoffsetx =
				CreateValueAttribute("LocalOffsetX",
									 0.0);
			_localoffsety =
				CreateValueAttribute("LocalOffsetY",
									 0.0);
			_localoffsetz =
				CreateValueAttribute("LocalOffsetZ",
									 0.0);
		}

		/// <summary>
		/// Each of the nine properties maps one-to-one to its attribute through Value, and none of
		/// them clamps or wraps, so a rotation set to 400 is stored as 400.
		/// </summary>
		public double RotationX {
			get { return _rotationx.Value; }
			set { _rotationx.Value = value; }
		}

		public double RotationY {
			get { return _rotationy.Value; }
			set { _rotationy.Value = value; }
		}

		public double RotationZ {
			get { return _rotationz.Value; }
			set { _rotationz.Value = value; }
		}

		public double GlobalOffsetX {
			get { return _globaloffsetx.Value; }
			set { _globaloffsetx.Value = value; }
		}

		public double GlobalOffsetY {
			get { return _globaloffsety.Value; }
			set { _globaloffsety.Value = value; }
		}

		public double GlobalOffsetZ {
			get { return _globaloffsetz.Value; }
			set { _globaloffsetz.Value = value; }
		}

		public double LocalOffsetX {
			get { return _localoffsetx.Value; }
			set { _localoffsetx.Value = value; }
		}

		public double LocalOffsetY {
			get { return _localoffsety.Value; }
			set { _localoffsety.Value = value; }
		}

		public double LocalOffsetZ {
			get { return _localoffsetz.Value; }
			set { _localoffsetz.Value = value; }
		}

		/// <summary>
		/// The static name is shared with TargetViewModel below, so setting it gives every
		/// MatrixProjection another view model name.
		/// </summary>
		public static string ViewModelCreate {
			get { return MatrixProjection._targetviewmodel; }
			set { MatrixProjection._targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return MatrixProjection._targetviewmodel; }

		}

		#region private

		static private string _targetviewmodel = "MatrixProjectionViewModel";

		private IAttribute _rotationx, _rotationy, _rotationz,
			_globaloffsetx, _globaloffsety, _globaloffsetz,
				_localoffsetx, _localoffsety, _localoffsetz;

		#endregion

	}
}
