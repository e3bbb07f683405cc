/*
 * Models a text element whose settings are stored as typed attribute objects made by base-class
 * factory methods; each public property reads and writes through one of these objects. Output
 * writes the base data first, then the three object-valued attributes, then the two child lists.
 * Copy and StyleChanged keep the two child lists and the style-derived outer brushes in step with
 * a source element or style resource. The view model name is one static value shared by every
 * instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using System.Xml;
using System.Xml.XPath;

namespace Quarovan.WPFLib.Model.PhotoMovie {
	/**
	 * 説明要素
	 */
	public class DesignText : DesignBaseElement {
		private static string _targetviewmodel = "TextViewModel";

		/// <summary>
		/// Each attribute gets a name, a converter and a default value. The private fields below
		/// hold these objects, and the properties read and write only through them.
		/// </summary>
		public DesignText() {
			_text = CreateObjectAttribute("Text", new ExtBase64Converter(), typeof(string), "");
			_fontfamily = CreateStringAttribute("FontFamily", "ＭＳ ゴシック");
			_strokewidth = CreateValueAttribute("StrokeWidth", 0.0);
			_extstrokewidth = CreateObjectAttribute("ExtStrokeWidth", new DoubleArrayConverter(), typeof(double[]), new double[0]);
			_fontsize = CreateValueAttribute("FontSize", 16.0);
			_textalignment = CreateObjectAttribute("TextAlignment", new ObjectAlignHorzConverter(), typeof(ObjectAlignHorz), ObjectAlignHorz.Left);
			_textvertalignment = CreateObjectAttribute("TextVertAlignment", new ObjectAlignVertConverter(), typeof(ObjectAlignVert), ObjectAlignVert.Top);
			// FaceBrush and PathBrush start null and TextFormatter starts as a
			// SingleLineFormatter; these three are the only attributes built with
			// CreateObjectBaseAttribute, and OutputAttribute writes them out by hand.
			_facebrush = CreateObjectBaseAttribute("FaceBrush", null);
			_pathbrush = CreateObjectBaseAttribute("PathBrush", null);
			_textformatter = CreateObjectBaseAttribute("TextFormatter", new SingleLineFormatter());
			_brushingtype = CreateObjectAttribute("BrushingType", new TextBrusingTypeConverter(), typeof(TextBrushingType), TextBrushingType.Line);
			_edgefirst = CreateObjectAttribute("EdgeFirst", new BoolConverter(), typeof(bool), false);
			// These two lists are plain fields, not attributes, so OutputElement, Copy and the Add
			// methods handle them explicitly.
			_extpathbrushes = new List<IBasicModelElement>();
			_faceeffects = new List<IBasicModelElement>();
			_isbold = CreateObjectAttribute("IsBold", new BoolConverter(), typeof(bool), false);
			_isitalic = CreateObjectAttribute("IsItalic", new BoolConverter(), typeof(bool), false);
			_issimple = CreateObjectAttribute("IsSimple", new BoolConverter(), typeof(bool), false);
			_vertical = CreateObjectAttribute("Vertical", new BoolConverter(), typeof(bool), false);
			_usetag = CreateObjectAttribute("UseTag", new BoolConverter(), typeof(bool), false);
			_fittype = CreateObjectAttribute("FitType", new EnumConverter<TextFitType>(), typeof(TextFitType), TextFitType.None);
			_fontweight = CreateObjectAttribute("FontWeight", new NullableFontWeightConverter(), typeof(FontWeight?), null);
			_fontstyle = CreateObjectAttribute("FontStyle", new NullableFontStyleConverter(), typeof(FontStyle?), null);
			// Set once here; its contents are replaced by StyleChanged and never serialized or
			// copied by this class.
			StyleExtPathBrush = new List<IBasicModelElement>();
		}

		/// <summary>
		/// Base attributes are written first; each object-valued attribute is then passed together
		/// with its current property value.
		/// </summary>
		protected override void OutputAttribute(IXPathNavigable dest, XmlDocument xmldoc) {
			base.OutputAttribute(dest, xmldoc);
			OutputObjectBaseAttribute(dest, xmldoc, _facebrush, FaceBrush);
			OutputObjectBaseAttribute(dest, xmldoc, _pathbrush, PathBrush);
			OutputObjectBaseAttribute(dest, xmldoc, _textformatter, TextFormatter);
		}
		/// <summary>
		/// Child lists follow the base elements, each under the element name given here.
		/// </summary>
		protected override void OutputElement(IXPathNavigable dest, XmlDocument xmldoc) {
			base.OutputElement(dest, xmldoc);
			OutputLists(dest, xmldoc, ExtPathBrushes, "ExtPathBrushes");
			OutputLists(dest, xmldoc, FaceEffects, "FaceEffects");
		}

		/**
		 * コピーを行います。
		 */
		public override void Copy(IBasicModelElement source) {
			// If the source is not a DesignText, only the base part is copied and the lists stay
			// as they are.
			base.Copy(source);
			var src = source as DesignText;
			if (src == null) {
				return;
			}
			// StyleExtPathBrush is left out because StyleChanged rebuilds it from the style.
			CopyList(src.ExtPathBrushes, ExtPathBrushes);
			CopyList(src.FaceEffects, FaceEffects);
		}

		/**
		 * スタイルに変更が発生した場合のハンドラ
		 */
		protected override void StyleChanged() {
			// Clearing first means that when there is no style, or the style has no ExtPathBrushes
			// attribute, the list ends up empty.
			StyleExtPathBrush.Clear();
			if (StyleResource.Count > 0) {
				// Only the first style resource is read; any later ones are ignored here.
				var sr = StyleResource.First();
				var res = sr.TargetResource;
				// A style whose target cannot be resolved throws with StyleIsNotFound and the
				// target name, leaving StyleExtPathBrush already cleared.
				if (res == null) {
					throw new PhotoMovieException(ErrorCode.StyleIsNotFound, "Style=" + sr.Target, GetType());
				}
				ResourceAttribute att = res.GetAttribute("ExtPathBrushes");
				if (att != null) {
					foreach (IBasicModelElement m in att.List) {
						// Each brush is added as a clone, not as the style resource's own
						// instance.
						var m2 = m.Clone();
						StyleExtPathBrush.Add(m2);
					}
				}
			}
			// The base handler runs only after the style brushes are rebuilt.
			base.StyleChanged();
		}

		/**
		 * 外側塗りブラシを追加します。
		 */
		public void AddExtPathBrushes(IXPathNavigable elm) {
			// Parses the given node into the ExtPathBrushes list through the shared element
			// helper.
			InnerAddElement(elm, ExtPathBrushes);
		}
		
		/**
		 * 文字面エフェクトを追加します。
		 */
		public void AddFaceEffects(IXPathNavigable elm) {
			// Uses the effect-specific helper rather than InnerAddElement.
			InnerAddEffect(elm, FaceEffects);
		}

		protected override void DoActivateStyle() {
			base.DoActivateStyle();
			// TextFormatter can be set to null through its property, so the formatter is activated
			// only when one is present.
			if (TextFormatter != null) {
				TextFormatter.ActivateStyle();
			}
		}


		public string FontFamily {
			get { return _fontfamily.TargetString; }
			set { _fontfamily.TargetString = value; }
		}
		public double FontSize {
			get { return _fontsize.Value; }
			set { _fontsize.Value = value; }
		}
		public double StrokeWidth {
			get { return _strokewidth.Value; }
			set { _strokewidth.Value = value; }
		}
		/// <summary>
		/// Defaults to an empty array, not null.
		/// </summary>
		public double[] ExtStrokeWidth {
			get { return (double[])_extstrokewidth.TargetObject; }
			set { _extstrokewidth.TargetObject = value; }
		}
		public string Text {
			get { return (string)_text.TargetObject; }
			set { _text.TargetObject = value; }
		}
		public ObjectAlignHorz TextAlignment {
			get { return (ObjectAlignHorz)_textalignment.TargetObject; }
			set { _textalignment.TargetObject = value; }
		}
		public ObjectAlignVert TextVertAlignment {
			get { return (ObjectAlignVert)_textvertalignment.TargetObject; }
			set { _textvertalignment.TargetObject = value; }
		}
		public IBasicModelElement FaceBrush {
			get { return (IBasicModelElement)_facebrush.TargetObject; }
			set { _facebrush.TargetObject = value; }
		}
		public IBasicModelElement PathBrush {
			get { return (IBasicModelElement)_pathbrush.TargetObject; }
			set { _pathbrush.TargetObject = value; }
		}
		public TextFormatterElementBase TextFormatter {
			get { return (TextFormatterElementBase)_textformatter.TargetObject; }
			set { _textformatter.TargetObject = value; }
		}
		public TextBrushingType BrushingType {
			get { return (TextBrushingType)_brushingtype.TargetObject; }
			set { _brushingtype.TargetObject = value; }
		}
		public bool EdgeFirst {
			get { return (bool)_edgefirst.TargetObject; }
			set { _edgefirst.TargetObject = value; }
		}
		public bool IsBold {
			get { return (bool)_isbold.TargetObject; }
			set { _isbold.TargetObject = value; }
		}
		public bool IsItalic {
			get { return (bool)_isitalic.TargetObject; }
			set { _isitalic.TargetObject = value; }
		}
		public bool IsSimple {
			get { return (bool)_issimple.TargetObject; }
			set { _issimple.TargetObject = value; }
		}
		public bool Vertical {
			get { return (bool)_vertical.TargetObject; }
			set { _vertical.TargetObject = value; }
		}
		public bool UseTag {
			get { return (bool)_usetag.TargetObject; }
			set { _usetag.TargetObject = value; }
		}
		public TextFitType FitType {
			get { return (TextFitType)_fittype.TargetObject; }
			set { _fittype.TargetObject = value; }
		}
		public FontWeight? FontWeight {
			get { return (FontWeight?)_fontweight.TargetObject; }
			set { _fontweight.TargetObject = value; }
		}
		public FontStyle? FontStyle {
			get { return (FontStyle?)_fontstyle.TargetObject; }
			set { _fontstyle.TargetObject = value; }
		}
		public ICollection<IBasicModelElement> ExtPathBrushes {
			get { return _extpathbrushes; }
		}
		public ICollection<IBasicModelElement> FaceEffects {
			get { return _faceeffects; }
		}
		public ICollection<IBasicModelElement> StyleExtPathBrush {
			get;
			private set;
		}
		/// <summary>
		/// Static: setting it changes TargetViewModel for every DesignText at once.
		/// </summary>
		public static string ViewModelCreate {
			get { return _targetviewmodel; }
			set {
				_targetviewmodel = value;
			}
		}
		public override string TargetViewModel {
			get {
				return _targetviewmodel;
			}
		}


		private IAttribute _fontfamily;
		private IAttribute _fontsize;
		private IAttribute _strokewidth;
		private IAttribute _text;
		private IAttribute _textalignment;
		private IAttribute _textvertalignment;
		private IAttribute _facebrush;
		private IAttribute _pathbrush;
		private IAttribute _textformatter;
		private IAttribute _brushingtype;
		private IAttribute _extstrokewidth;
		private IAttribute _edgefirst;
		private IAttribute _isbold;
		private IAttribute _isitalic;
		private IAttribute _issimple;
		private IAttribute _vertical;
		private IAttribute _usetag;
		private IAttribute _fittype;
		private IAttribute _fontweight;
		private IAttribute _fontstyle;
		private List<IBasicModelElement> _extpathbrushes;
		private List<IBasicModelElement> _faceeffects;
	}
}
