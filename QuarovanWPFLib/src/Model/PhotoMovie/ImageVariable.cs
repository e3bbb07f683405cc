/*
 * Defines four element types of the photo movie model. Each one registers its settings as named
 * attributes in its constructor, giving every attribute a converter, a value type and a default,
 * and typed properties read and write those attribute objects. ImageVariable and StockImage also
 * keep a list of pixel shader effects outside the attribute set. AddEffects fills that list from
 * the child elements of an XPath node, OutputElement writes it after the base output, and Copy
 * carries it over after the base copy. SceneStringRef and SceneDoubleRef each hold a single Value.
 * Each class names its view model through a static string shared by all its instances.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Xml;
using System.Xml.XPath;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using PointConverter = Quarovan.WPFLib.Common.PointConverter;
using ThicknessConverter = Quarovan.WPFLib.Common.ThicknessConverter;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	/// <summary>
	/// ImageVariableを表現します．
	/// </summary>
	public class ImageVariable : BaseElement
	{
		/// <summary>
		/// Registers each setting once, under its name and with its default, and the properties
		/// below rely on these fields, so a new attribute needs both a field and a property. The
		/// defaults are Pitch and BaseImageScale 1.0, rotation, translation and trimming zero,
		/// Stretch Inherit, both alignments Center, ClipImage true and IsLoop false.
		/// </summary>
		public ImageVariable() {
			_target =
				CreateStringAttribute("Target",
									  "");
			// Source is an object attribute with an ExtBase64Converter, while Target is a plain
			// string attribute, so the Source getter has to cast TargetObject back to string.
			_source =
				CreateObjectAttribute("Source",
									  new ExtBase64Converter(),
									  typeof(string),
									  "");
			_beginposition =
				CreateObjectAttribute("BeginPosition",
									  new TimeToLongConverter(),
									  typeof(long),
									  0L);
			_pitch =
				CreateValueAttribute("Pitch",
									 1.0);
			// Effects is a plain list, not an attribute, so AddEffects, OutputElement and Copy
			// handle it separately from the named settings.
			_effects =
				new List<IBasicModelElement>();
			_clipimage =
				CreateObjectAttribute("ClipImage",
									  new BoolConverter(),
									  typeof(bool),
									  true);
			_baseimagescale =
				CreateValueAttribute("BaseImageScale",
									 1.0);
			_baseimagetranslate =
				CreateObjectAttribute("BaseImageTranslate",
									  new PointConverter(),
									  typeof(Point),
									  new Point(0, 0));
			_baseimagerotate =
				CreateValueAttribute("BaseImageRotate",
									 0.0);
			_caption =
				CreateStringAttribute("Caption",
									  string.Empty);
			_explanation =
				CreateStringAttribute("Explanation",
									  string.Empty);
			_sourcerotate =
				CreateObjectAttribute("SourceRotate",
									  new RotateModeConverter(),
									  typeof(RotateMode), 
									  RotateMode.Rotate0);
			_sourcetrimming =
				CreateObjectAttribute("SourceTrimming",
									  new ThicknessConverter(),
									  typeof(Thickness),
									  new Thickness(0));
			_stretch =
				CreateObjectAttribute("Stretch",
									  new StretchModeConverter(),
									  typeof(StretchMode), 
									  StretchMode.Inherit);
			_isloop =
				CreateObjectAttribute("IsLoop",
									  new BoolConverter(),
									  typeof(bool),
									  false);
			_stretchhorzalign =
				CreateObjectAttribute("StretchHorzAlign",
									  new ObjectAlignHorzConverter(),
									  typeof(ObjectAlignHorz),
									  ObjectAlignHorz.Center);
			_stretchvertalign =
				CreateObjectAttribute("StretchVertAlign",
									  new ObjectAlignVertConverter(),
									  typeof(ObjectAlignVert),
									  ObjectAlignVert.Center);
		}

		/// <summary>
		/// Appends one effect for each element child of elm, in document order, and keeps any
		/// effects already in the list, so calling it twice on the same node adds each effect
		/// twice. Text, comment and other non-element children are skipped.
		/// </summary>
		public void AddEffects(IXPathNavigable elm) {
			// A null argument trips this assertion in debug builds and throws a
			// PhotoMovieException with InvalidArgument in every build.
			Debug.Assert(elm != null);

			if (elm == null) {
				throw new PhotoMovieException(BasicErrorCode.InvalidArgument, "elm", GetType());
			}
			XPathNavigator temp = elm.CreateNavigator();
			// MoveToFirstChild returns false when elm has no child, and the method then leaves the
			// list unchanged; the do-while below needs the navigator already on a child, or it
			// would treat elm itself as the first entry.
			if (!temp.MoveToFirstChild()) {
				return;
			}
			do {
				if (temp.NodeType == XPathNodeType.Element) {
					// The child's local name picks the effect type, so a namespace prefix on the
					// element does not change which effect is created.
					PixelShaderEffectElement em = ObjectCreator.CreatePixelShaderEffectElement(temp.LocalName);
					// The effect receives this element's Handler before Parse reads the child
					// node, so it is set up before its content is read.
					em.Initialize(Handler);
					em.Parse(temp);
					Effects.Add(em);
				}
			} while (temp.MoveToNext());
		}

		/// <summary>
		/// The Effects list is written under the name Effects after whatever the base output writes
		/// to dest.
		/// </summary>
		protected override void OutputElement(IXPathNavigable dest, XmlDocument xmldoc) {
			base.OutputElement(dest, xmldoc);
			OutputLists(dest, xmldoc, Effects, "Effects" );
		}
		/// <summary>
		/// The base copy runs for any source, but the effect list is copied only when source is
		/// also an ImageVariable; for any other type the method returns after the base copy.
		/// </summary>
		public override void Copy( IBasicModelElement source ) {
			base.Copy( source );
			ImageVariable imagevariable = source as ImageVariable;
			if (imagevariable == null) {
				return;
			}
			CopyList(imagevariable.Effects, Effects);
		}
		/// <summary>
		/// String settings go through TargetString, numeric settings through Value as double, and
		/// the rest through TargetObject with a cast to the type given in the constructor.
		/// </summary>
		public string Target {
			get { return _target.TargetString; }
			set { _target.TargetString = value; }
		}

		public string Source {
			get { return (string)_source.TargetObject; }
			set { _source.TargetObject = value; }
		}

		public long BeginPosition {
			get { return (long)_beginposition.TargetObject; }
			set { _beginposition.TargetObject = value; }
		}

		public double Pitch {
			get { return _pitch.Value; }
			set { _pitch.Value = value; }
		}

		public bool ClipImage {
			get { return (bool)_clipimage.TargetObject; }
			set { _clipimage.TargetObject = value; }
		}

		public double BaseImageScale {
			get { return _baseimagescale.Value; }
			set { _baseimagescale.Value = value; }
		}

		public Point BaseImageTranslate {
			get { return (Point)_baseimagetranslate.TargetObject; }
			set { _baseimagetranslate.TargetObject = value; }
		}

		public double BaseImageRotate {
			get { return _baseimagerotate.Value; }
			set { _baseimagerotate.Value = value; }
		}

		public string Caption {
			get { return _caption.TargetString; }
			set { _caption.TargetString = value; }
		}

		public string Explanation {
			get { return _explanation.TargetString; }
			set { _explanation.TargetString = value; }
		}

        public RotateMode SourceRotate
        {
			get { return (RotateMode)_sourcerotate.TargetObject; }
			set { _sourcerotate.TargetObject = value; }
		}

        public Thickness SourceTrimming
        {
			get { return (Thickness)_sourcetrimming.TargetObject; }
			set { _sourcetrimming.TargetObject = value; }
		}

        public StretchMode Stretch
        {
			get { return (StretchMode)_stretch.TargetObject; }
			set { _stretch.TargetObject = value; }
		}

		public bool IsLoop {
			get { return (bool)_isloop.TargetObject; }
			set { _isloop.TargetObject = value; }
		}

        public ObjectAlignHorz StretchHorzAlign
        {
			get { return (ObjectAlignHorz)_stretchhorzalign.TargetObject; }
			set { _stretchhorzalign.TargetObject = value; }
		}

        public ObjectAlignVert StretchVertAlign
        {
			get { return (ObjectAlignVert)_stretchvertalign.TargetObject; }
			set { _stretchvertalign.TargetObject = value; }
		}

		/// <summary>
		/// Returns the live list, not a copy, so adding or removing through this collection changes
		/// the element's effects directly.
		/// </summary>
		public ICollection<IBasicModelElement> Effects {
			get { return _effects; }
		}

		/// <summary>
		/// Static, so setting it changes TargetViewModel for every ImageVariable, existing or new,
		/// because both read the same field.
		/// </summary>
		public static string ViewModelCreate {
			get { return ImageVariable._targetviewmodel; }
			set { ImageVariable._targetviewmodel = value; }
		}

		/// <summary>
		/// All instances report the same shared name until ViewModelCreate changes it.
		/// </summary>
		public override string TargetViewModel {
			get { return ImageVariable._targetviewmodel; }
		}

		#region private
		static private string _targetviewmodel = "ImageVariableViewModel";
		private IAttribute _target, _source, _beginposition, _pitch, _clipimage, _baseimagescale,
			_baseimagetranslate, _baseimagerotate, _caption, _explanation, _sourcerotate, _sourcetrimming,
				_stretch, _isloop, _stretchhorzalign, _stretchvertalign;
		private List<IBasicModelElement> _effects;
		#endregion

	}

	/// <summary>
	/// StockImageを表現します．
	/// </summary>
	public class StockImage : BaseElement
	{
		/// <summary>
		/// Holds a subset of ImageVariable's settings with the same names and defaults, without
		/// Target, clipping, base-image transforms, stretch or alignment, and adds Cached, which
		/// starts false.
		/// </summary>
		public StockImage() {
			_source =
				CreateObjectAttribute("Source",
									  new ExtBase64Converter(),
									  typeof(string),
									  "");
			_beginposition =
				CreateObjectAttribute("BeginPosition",
									  new TimeToLongConverter(),
									  typeof(long),
									  0L);
			_pitch =
				CreateValueAttribute("Pitch",
									 1.0);
			_effects =
				new List< IBasicModelElement>();
			_sourcerotate =
				CreateObjectAttribute("SourceRotate",
									  new RotateModeConverter(),
									  typeof(RotateMode), 
									  RotateMode.Rotate0);
			_sourcetrimming =
				CreateObjectAttribute("SourceTrimming",
									  new ThicknessConverter(),
									  typeof(Thickness),
									  new Thickness(0));
			_caption =
				CreateStringAttribute("Caption",
									  string.Empty);
			_explanation =
				CreateStringAttribute("Explanation",
									  string.Empty);
			_isloop =
				CreateObjectAttribute("IsLoop",
									  new BoolConverter(),
									  typeof(bool),
									  false);
			_cached =
				CreateObjectAttribute("Cached",
									  new BoolConverter(),
									  typeof(bool),
									  false);
		}

		/// <summary>
		/// Walks the children the same way as ImageVariable.AddEffects: one effect per element
		/// child, appended to those already present, with non-elements skipped and a null node
		/// rejected.
		/// </summary>
		public void AddEffects(IXPathNavigable elm) {
			Debug.Assert(elm != null);

			if (elm == null) {
				throw new PhotoMovieException(BasicErrorCode.InvalidArgument, "elm", GetType());
			}
			XPathNavigator temp = elm.CreateNavigator();
			if (!temp.MoveToFirstChild()) {
				return;
			}
			do {
				if (temp.NodeType == XPathNodeType.Element) {
					PixelShaderEffectElement em = ObjectCreator.CreatePixelShaderEffectElement(temp.LocalName);
					em.Initialize(Handler);
					em.Parse(temp);
					Effects.Add(em);
				}
			} while (temp.MoveToNext());
		}

		protected override void OutputElement(IXPathNavigable dest, XmlDocument xmldoc) {
			base.OutputElement(dest, xmldoc);
			OutputLists(dest, xmldoc, Effects, "Effects" );
		}
		/// <summary>
		/// Copies the effect list only when source is a StockImage, so an ImageVariable source gets
		/// only the base copy even though it also has Effects.
		/// </summary>
		public override void Copy( IBasicModelElement source ) {
			base.Copy( source );
			StockImage stockimage = source as StockImage;
			if (stockimage == null) {
				return;
			}
			CopyList(stockimage.Effects, Effects);
		}

		public string Source {
			get { return (string)_source.TargetObject; }
			set { _source.TargetObject = value; }
		}

		public long BeginPosition {
			get { return (long)_beginposition.TargetObject; }
			set { _beginposition.TargetObject = value; }
		}

		public double Pitch {
			get { return _pitch.Value; }
			set { _pitch.Value = value; }
		}

        public RotateMode SourceRotate
        {
			get { return (RotateMode)_sourcerotate.TargetObject; }
			set { _sourcerotate.TargetObject = value; }
		}

        public Thickness SourceTrimming
        {
			get { return (Thickness)_sourcetrimming.TargetObject; }
			set { _sourcetrimming.TargetObject = value; }
		}

		public string Caption {
			get { return _caption.TargetString; }
			set { _caption.TargetString = value; }
		}

		public string Explanation {
			get { return _explanation.TargetString; }
			set { _explanation.TargetString = value; }
		}

		public bool IsLoop {
			get { return (bool)_isloop.TargetObject; }
			set { _isloop.TargetObject = value; }
		}

		public bool Cached {
			get { return (bool)_cached.TargetObject; }
			set { _cached.TargetObject = value; }
		}

		public ICollection<IBasicModelElement> Effects {
			get { return _effects; }
		}

		/// <summary>
		/// Shared by all StockImage instances and stored apart from ImageVariable's name, so
		/// changing one does not affect the other.
		/// </summary>
		public static string ViewModelCreate {
			get { return StockImage._targetviewmodel; }
			set { StockImage._targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return StockImage._targetviewmodel; }
		}

		#region private
		static private string _targetviewmodel = "StockImageViewModel";
		private IAttribute _source, _beginposition, _pitch, _sourcerotate, _sourcetrimming,
			_caption, _explanation, _isloop, _cached;
		private List<IBasicModelElement> _effects;
		#endregion

	}

	/// <summary>
	/// SceneStringRefを表現します．
	/// </summary>
	public class SceneStringRef : BaseElement
	{
		/// <summary>
		/// The single Value passes through an ExtBase64Converter with an empty default, so the
		/// getter casts TargetObject back to string.
		/// </summary>
		public SceneStringRef() {
			_value =
				CreateObjectAttribute("Value",
									  new ExtBase64Converter(),
									  typeof(string),
									  "");
		}

		public string Value {
			get { return (string)_value.TargetObject; }
			set { _value.TargetObject = value; }
		}

		public static string ViewModelCreate {
			get { return SceneStringRef._targetviewmodel; }
			set { SceneStringRef._targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return SceneStringRef._targetviewmodel; }
		}

		#region private
		static private string _targetviewmodel = "SceneStringRefViewModel";
		private IAttribute _value;
		#endregion

	}

	/// <summary>
	/// SceneDoubleRefを表現します．
	/// </summary>
	public class SceneDoubleRef : BaseElement
	{
		/// <summary>
		/// Value is a plain numeric attribute starting at 0.0 and is read and written as a double
		/// without a converter.
		/// </summary>
		public SceneDoubleRef() {
			_value =
				CreateValueAttribute("Value",
									 0.0);
		}

		public double Value {
			get { return _value.Value; }
			set { _value.Value = value; }
		}

		public static string ViewModelCreate {
			get { return SceneDoubleRef._targetviewmodel; }
			set { SceneDoubleRef._targetviewmodel = value; }
		}

		public override string TargetViewModel {
			get { return SceneDoubleRef._targetviewmodel; }
		}

		#region private
		static private string _targetviewmodel = "SceneDoubleRefViewModel";
		private IAttribute _value;
		#endregion

	}
}
