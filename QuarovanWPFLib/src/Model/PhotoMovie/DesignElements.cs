/*
 * Defines the design elements a scene is built from: a canvas, nested child scenes, images or
 * videos, paths and arcs, and the tip actions that paths use at each end. Each constructor
 * registers named XML attributes with a converter and a default, and the properties read and write
 * through those attribute objects. Element lists are filled by Add* methods, written by
 * OutputElement after the base output, and copied in Copy after base.Copy when the source has the
 * same type. Brushes and Poly are object-valued attributes written from OutputAttribute.
 * DesignPath and TipAction rebuild their style-only lists from the first style resource whenever
 * the style changes, and those lists are not written out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.XPath;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using PointConverter = Quarovan.WPFLib.Common.PointConverter;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	/// <summary>
	/// キャンバス(テンプレートの本体)です。変数と子要素を持ちます。
	/// </summary>
	public class DesignCanvas : DesignBaseElement
	{
		public DesignCanvas()
		{
			// The default background is transparent white, the same default ContextHandler uses.
			_bgcolor = CreateObjectAttribute("BgColor", new ColorParameterConverter(), typeof(DesignColor), new DesignColor { Alpha = 0.0, Red = 1.0, Green = 1.0, Blue = 1.0 });
			Variables = new List<IBasicModelElement>();
		}

		public void AddVariables(IXPathNavigable elm)
		{
			// Hands the children of elm to the shared InnerAddElement helper, which adds them to
			// Variables.
			InnerAddElement(elm, Variables);
		}

		protected override void OutputElement(IXPathNavigable dest, XmlDocument xmldoc)
		{
			base.OutputElement(dest, xmldoc);
			// Variables are written after the base elements, under a "Variables" child.
			OutputLists(dest, xmldoc, Variables, "Variables");
		}

		public override void Copy(IBasicModelElement source)
		{
			base.Copy(source);
			// Variables are copied only when the source is another DesignCanvas; any other source
			// gets base.Copy alone.
			var src = source as DesignCanvas;
			if (src == null)
			{
				return;
			}
			CopyList(src.Variables, Variables);
		}

		public DesignColor BgColor
		{
			get { return (DesignColor)_bgcolor.TargetObject; }
			set { _bgcolor.TargetObject = value; }
		}

		public ICollection<IBasicModelElement> Variables { get; private set; }

		public override string TargetViewModel { get { return "CanvasViewModel"; } }

		private readonly IAttribute _bgcolor;
	}

	/// <summary>
	/// シーンの中に置かれるシーンです(Sceneと同じく変数とテンプレートを持ちます)。
	/// </summary>
	public class ChildScene : StageHandleElementBase
	{
		public ChildScene()
		{
			// BeginTime and Duration take the same absolute-or-rate forms as animation times, with
			// Duration defaulting to the rate 1.0.
			_begintime = CreateObjectAttribute("BeginTime", new TimeToParamConverter(), typeof(AnimationTimeParameter), AnimationTimeParameter.Default);
			_duration = CreateObjectAttribute("Duration", new TimeToParamConverter(), typeof(AnimationTimeParameter), new AnimationTimeParameter(1.0));
			_attachtemplate = CreateStringAttribute("AttachTemplate", "");
			_bgcolor = CreateObjectAttribute("BgColor", new ColorParameterConverter(), typeof(DesignColor), new DesignColor { Alpha = 0.0, Red = 1.0, Green = 1.0, Blue = 1.0 });
			// Clip defaults to true and both aspect values to 1.0, with SolidAspectMode None and
			// centred stretch alignment on both axes.
			_clip = CreateObjectAttribute("Clip", new BoolConverter(), typeof(bool), true);
			_aspecthorz = CreateValueAttribute("AspectHorz", 1.0);
			_aspectvert = CreateValueAttribute("AspectVert", 1.0);
			_solidaspectmode = CreateObjectAttribute("SolidAspectMode", new EnumConverter<SolidAspect>(), typeof(SolidAspect), SolidAspect.None);
			_stretchhorzalign = CreateObjectAttribute("StretchHorzAlign", new ObjectAlignHorzConverter(), typeof(ObjectAlignHorz), ObjectAlignHorz.Center);
			_stretchvertalign = CreateObjectAttribute("StretchVertAlign", new ObjectAlignVertConverter(), typeof(ObjectAlignVert), ObjectAlignVert.Center);
			// Both time-coordinate flags default off, with ratio 0 and time 0; the two times are
			// whole numbers from TimeToLongConverter, not the absolute-or-rate form used by
			// BeginTime.
			_entertimecordinate = CreateObjectAttribute("EnterTimeCordinate", new BoolConverter(), typeof(bool), false);
			_leavetimecordinate = CreateObjectAttribute("LeaveTimeCordinate", new BoolConverter(), typeof(bool), false);
			_entertimecordinateratio = CreateValueAttribute("EnterTimeCordinateRatio", 0.0);
			_entertimecordinatetime = CreateObjectAttribute("EnterTimeCordinateTime", new TimeToLongConverter(), typeof(long), 0L);
			_leavetimecordinateratio = CreateValueAttribute("LeaveTimeCordinateRatio", 0.0);
			_leavetimecordinatetime = CreateObjectAttribute("LeaveTimeCordinateTime", new TimeToLongConverter(), typeof(long), 0L);
			_projectionorigin = CreateObjectAttribute("ProjectionOrigin", new BoolConverter(), typeof(bool), false);
			// VisibleOutOfTime defaults to OutOfTimeOrder.False here, while DesignImage defaults
			// to True.
			_visibleoutoftime = CreateObjectAttribute("VisibleOutOfTime", new EnumConverter<OutOfTimeOrder>(), typeof(OutOfTimeOrder), OutOfTimeOrder.False);
			// Poly is an optional child element (<Poly><PolyResource .../></Poly>).
			_poly = CreateObjectBaseAttribute("Poly", null);
			Variables = new List<IBasicModelElement>();
		}

		public void AddVariables(IXPathNavigable elm)
		{
			// Hands the children of elm to InnerAddElement, which adds them to Variables.
			InnerAddElement(elm, Variables);
		}

		protected override void OutputAttribute(IXPathNavigable dest, XmlDocument xmldoc)
		{
			base.OutputAttribute(dest, xmldoc);
			// Poly is appended after the base attributes; the property has no public setter.
			OutputObjectBaseAttribute(dest, xmldoc, _poly, Poly);
		}

		protected override void OutputElement(IXPathNavigable dest, XmlDocument xmldoc)
		{
			base.OutputElement(dest, xmldoc);
			// Variables are written after the base elements, under a "Variables" child.
			OutputLists(dest, xmldoc, Variables, "Variables");
		}

		public override void Copy(IBasicModelElement source)
		{
			base.Copy(source);
			// This override copies only Variables, and only from another ChildScene.
			var src = source as ChildScene;
			if (src == null)
			{
				return;
			}
			CopyList(src.Variables, Variables);
		}

		public AnimationTimeParameter BeginTime
		{
			get { return (AnimationTimeParameter)_begintime.TargetObject; }
			set { _begintime.TargetObject = value; }
		}

		public AnimationTimeParameter Duration
		{
			get { return (AnimationTimeParameter)_duration.TargetObject; }
			set { _duration.TargetObject = value; }
		}

		public string AttachTemplate
		{
			get { return _attachtemplate.TargetString; }
			set { _attachtemplate.TargetString = value; }
		}

		public DesignColor BgColor
		{
			get { return (DesignColor)_bgcolor.TargetObject; }
			set { _bgcolor.TargetObject = value; }
		}

		public bool Clip
		{
			get { return (bool)_clip.TargetObject; }
			set { _clip.TargetObject = value; }
		}

		public double AspectHorz
		{
			get { return _aspecthorz.Value; }
			set { _aspecthorz.Value = value; }
		}

		public double AspectVert
		{
			get { return _aspectvert.Value; }
			set { _aspectvert.Value = value; }
		}

		public SolidAspect SolidAspectMode
		{
			get { return (SolidAspect)_solidaspectmode.TargetObject; }
			set { _solidaspectmode.TargetObject = value; }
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

		public bool EnterTimeCordinate
		{
			get { return (bool)_entertimecordinate.TargetObject; }
			set { _entertimecordinate.TargetObject = value; }
		}

		public bool LeaveTimeCordinate
		{
			get { return (bool)_leavetimecordinate.TargetObject; }
			set { _leavetimecordinate.TargetObject = value; }
		}

		public double EnterTimeCordinateRatio
		{
			get { return _entertimecordinateratio.Value; }
			set { _entertimecordinateratio.Value = value; }
		}

		public long EnterTimeCordinateTime
		{
			get { return (long)_entertimecordinatetime.TargetObject; }
			set { _entertimecordinatetime.TargetObject = value; }
		}

		public double LeaveTimeCordinateRatio
		{
			get { return _leavetimecordinateratio.Value; }
			set { _leavetimecordinateratio.Value = value; }
		}

		public long LeaveTimeCordinateTime
		{
			get { return (long)_leavetimecordinatetime.TargetObject; }
			set { _leavetimecordinatetime.TargetObject = value; }
		}

		public bool ProjectionOrigin
		{
			get { return (bool)_projectionorigin.TargetObject; }
			set { _projectionorigin.TargetObject = value; }
		}

		public OutOfTimeOrder VisibleOutOfTime
		{
			get { return (OutOfTimeOrder)_visibleoutoftime.TargetObject; }
			set { _visibleoutoftime.TargetObject = value; }
		}

		public IBasicModelElement Poly
		{
			get { return (IBasicModelElement)_poly.TargetObject; }
		}

		public ICollection<IBasicModelElement> Variables { get; private set; }

		public override string TargetViewModel { get { return "ChildSceneViewModel"; } }

		private readonly IAttribute _begintime;
		private readonly IAttribute _duration;
		private readonly IAttribute _attachtemplate;
		private readonly IAttribute _bgcolor;
		private readonly IAttribute _clip;
		private readonly IAttribute _aspecthorz;
		private readonly IAttribute _aspectvert;
		private readonly IAttribute _solidaspectmode;
		private readonly IAttribute _stretchhorzalign;
		private readonly IAttribute _stretchvertalign;
		private readonly IAttribute _entertimecordinate;
		private readonly IAttribute _leavetimecordinate;
		private readonly IAttribute _entertimecordinateratio;
		private readonly IAttribute _entertimecordinatetime;
		private readonly IAttribute _leavetimecordinateratio;
		private readonly IAttribute _leavetimecordinatetime;
		private readonly IAttribute _projectionorigin;
		private readonly IAttribute _visibleoutoftime;
		private readonly IAttribute _poly;
	}

	/// <summary>
	/// 画像・動画の要素です。
	/// </summary>
	public class DesignImage : DesignBaseElement
	{
		public DesignImage()
		{
			_source = CreateStringAttribute("Source", "");
			// BeginPosition is a long read by TimeToLongConverter, unlike BeginTime, which is an
			// AnimationTimeParameter.
			_beginposition = CreateObjectAttribute("BeginPosition", new TimeToLongConverter(), typeof(long), 0L);
			_pitch = CreateValueAttribute("Pitch", 1.0);
			_alignposition = CreateValueAttribute("AlignPosition", 0.0);
			// Defaults: Uniform stretch, pitch 1.0, align position 0, no loop, image clipping on,
			// Alias and AutoPitch off, BlendAdd blending and centred alignment.
			_stretch = CreateObjectAttribute("Stretch", new StretchModeConverter(), typeof(StretchMode), StretchMode.Uniform);
			_isloop = CreateObjectAttribute("IsLoop", new BoolConverter(), typeof(bool), false);
			_clipimage = CreateObjectAttribute("ClipImage", new BoolConverter(), typeof(bool), true);
			_alias = CreateObjectAttribute("Alias", new BoolConverter(), typeof(bool), false);
			_autopitch = CreateObjectAttribute("AutoPitch", new BoolConverter(), typeof(bool), false);
			_begintime = CreateObjectAttribute("BeginTime", new TimeToParamConverter(), typeof(AnimationTimeParameter), AnimationTimeParameter.Default);
			_duration = CreateObjectAttribute("Duration", new TimeToParamConverter(), typeof(AnimationTimeParameter), new AnimationTimeParameter(1.0));
			_stretchhorzalign = CreateObjectAttribute("StretchHorzAlign", new ObjectAlignHorzConverter(), typeof(ObjectAlignHorz), ObjectAlignHorz.Center);
			_stretchvertalign = CreateObjectAttribute("StretchVertAlign", new ObjectAlignVertConverter(), typeof(ObjectAlignVert), ObjectAlignVert.Center);
			_bltmode = CreateObjectAttribute("BltMode", new EnumConverter<ShaderBltMode>(), typeof(ShaderBltMode), ShaderBltMode.BlendAdd);
			_visibleoutoftime = CreateObjectAttribute("VisibleOutOfTime", new EnumConverter<OutOfTimeOrder>(), typeof(OutOfTimeOrder), OutOfTimeOrder.True);
		}

		public string Source
		{
			get { return _source.TargetString; }
			set { _source.TargetString = value; }
		}

		public long BeginPosition
		{
			get { return (long)_beginposition.TargetObject; }
			set { _beginposition.TargetObject = value; }
		}

		public double Pitch
		{
			get { return _pitch.Value; }
			set { _pitch.Value = value; }
		}

		public double AlignPosition
		{
			get { return _alignposition.Value; }
			set { _alignposition.Value = value; }
		}

		public StretchMode Stretch
		{
			get { return (StretchMode)_stretch.TargetObject; }
			set { _stretch.TargetObject = value; }
		}

		public bool IsLoop
		{
			get { return (bool)_isloop.TargetObject; }
			set { _isloop.TargetObject = value; }
		}

		public bool ClipImage
		{
			get { return (bool)_clipimage.TargetObject; }
			set { _clipimage.TargetObject = value; }
		}

		public bool Alias
		{
			get { return (bool)_alias.TargetObject; }
			set { _alias.TargetObject = value; }
		}

		public bool AutoPitch
		{
			get { return (bool)_autopitch.TargetObject; }
			set { _autopitch.TargetObject = value; }
		}

		public AnimationTimeParameter BeginTime
		{
			get { return (AnimationTimeParameter)_begintime.TargetObject; }
			set { _begintime.TargetObject = value; }
		}

		public AnimationTimeParameter Duration
		{
			get { return (AnimationTimeParameter)_duration.TargetObject; }
			set { _duration.TargetObject = value; }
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

		public ShaderBltMode BltMode
		{
			get { return (ShaderBltMode)_bltmode.TargetObject; }
			set { _bltmode.TargetObject = value; }
		}

		public OutOfTimeOrder VisibleOutOfTime
		{
			get { return (OutOfTimeOrder)_visibleoutoftime.TargetObject; }
			set { _visibleoutoftime.TargetObject = value; }
		}

		public override string TargetViewModel { get { return "ImageViewModel"; } }

		private readonly IAttribute _source;
		private readonly IAttribute _beginposition;
		private readonly IAttribute _pitch;
		private readonly IAttribute _alignposition;
		private readonly IAttribute _stretch;
		private readonly IAttribute _isloop;
		private readonly IAttribute _clipimage;
		private readonly IAttribute _alias;
		private readonly IAttribute _autopitch;
		private readonly IAttribute _begintime;
		private readonly IAttribute _duration;
		private readonly IAttribute _stretchhorzalign;
		private readonly IAttribute _stretchvertalign;
		private readonly IAttribute _bltmode;
		private readonly IAttribute _visibleoutoftime;
	}

	/// <summary>
	/// パスの先端部分のアクション(Prev/Post)です。FormatterActionと同じく取り出し順を持ち、先端のエフェクトを持ちます。
	/// </summary>
	public class TipAction : PartAction
	{
		public TipAction()
		{
			// PickupType starts at Forward and OverwrapRate at 0; DesignPath's PrevType, PostType
			// and the matching overwrap-rate properties read and write these two values through
			// its two TipActions.
			_pickuptype = CreateObjectAttribute("PickupType", new TextPickupTypeConverter(), typeof(TextPickupType), TextPickupType.Forward);
			_overwraprate = CreateValueAttribute("OverwrapRate", 0.0);
			// TipEffects comes from the document, while StyleTipEffects is rebuilt by StyleChanged
			// and is not written by OutputElement.
			TipEffects = new List<IBasicModelElement>();
			StyleTipEffects = new List<IBasicModelElement>();
		}

		public void AddTipEffects(IXPathNavigable elm)
		{
			// Tip effects go through InnerAddEffect, not the InnerAddElement helper used for plain
			// element lists.
			InnerAddEffect(elm, TipEffects);
		}

		protected override void OutputElement(IXPathNavigable dest, XmlDocument xmldoc)
		{
			base.OutputElement(dest, xmldoc);
			// Only TipEffects is written after the base elements; StyleTipEffects is left out.
			OutputLists(dest, xmldoc, TipEffects, "TipEffects");
		}

		/// <summary>
		/// The style's tip effects are reached through a system-made TipEffectResource.
		/// </summary>
		protected override void StyleChanged()
		{
			// The list is cleared on every call, so it ends with one system-made entry when a
			// style is set and none otherwise, however often the style changes.
			StyleTipEffects.Clear();
			if (StyleResource.Count > 0)
			{
				// The Count check is needed because CreateStyleTipEffect reads the first style and
				// fails on an empty StyleResource.
				StyleTipEffects.Add(DesignPath.CreateStyleTipEffect(this));
			}
			base.StyleChanged();
		}

		public TextPickupType PickupType
		{
			get { return (TextPickupType)_pickuptype.TargetObject; }
			set { _pickuptype.TargetObject = value; }
		}

		public double OverwrapRate
		{
			get { return _overwraprate.Value; }
			set { _overwraprate.Value = value; }
		}

		public ICollection<IBasicModelElement> TipEffects { get; private set; }

		public ICollection<IBasicModelElement> StyleTipEffects { get; private set; }

		private readonly IAttribute _pickuptype;
		private readonly IAttribute _overwraprate;
	}

	/// <summary>
	/// パス(線)の要素です。DesignTextと同じくブラシを持ち、Prev/PostはTipActionです。
	/// </summary>
	public class DesignPath : StageHandleElementBase
	{
		public DesignPath()
		{
			_data = CreateStringAttribute("Data", "");
			// StrokeWidth starts at 0, StrokeMiterLimit at 10, BeginPos at 0, EndPos and
			// TipAnimePos at 1, and both dash offsets at 0.
			_strokewidth = CreateValueAttribute("StrokeWidth", 0.0);
			_extstrokewidth = CreateObjectAttribute("ExtStrokeWidth", new DoubleArrayConverter(), typeof(double[]), new double[0]);
			_strokedasharray = CreateObjectAttribute("StrokeDashArray", new DoubleArrayConverter(), typeof(double[]), new double[0]);
			_facebrush = CreateObjectBaseAttribute("FaceBrush", null);
			_pathbrush = CreateObjectBaseAttribute("PathBrush", null);
			_strokestartlinecap = CreateObjectAttribute("StrokeStartLineCap", new EnumConverter<StrokeLineCap>(), typeof(StrokeLineCap), StrokeLineCap.Flat);
			_strokeendlinecap = CreateObjectAttribute("StrokeEndLineCap", new EnumConverter<StrokeLineCap>(), typeof(StrokeLineCap), StrokeLineCap.Flat);
			_strokedashcap = CreateObjectAttribute("StrokeDashCap", new EnumConverter<StrokeLineCap>(), typeof(StrokeLineCap), StrokeLineCap.Flat);
			_strokelinejoin = CreateObjectAttribute("StrokeLineJoin", new EnumConverter<StrokeLineJoin>(), typeof(StrokeLineJoin), StrokeLineJoin.Miter);
			_strokedashoffset = CreateValueAttribute("StrokeDashOffset", 0.0);
			_strokeenddashoffset = CreateValueAttribute("StrokeEndDashOffset", 0.0);
			_strokemiterlimit = CreateValueAttribute("StrokeMiterLimit", 10.0);
			_stroketype = CreateObjectAttribute("StrokeType", new EnumConverter<PathStrokeType>(), typeof(PathStrokeType), PathStrokeType.Line);
			// ImageSources is a string collection read by StringCollectionConverter and defaults
			// to a new empty List.
			_imagesources = CreateObjectAttribute("ImageSources", new StringCollectionConverter(), typeof(ICollection<string>), new List<string>());
			_beginpos = CreateValueAttribute("BeginPos", 0.0);
			_endpos = CreateValueAttribute("EndPos", 1.0);
			// The XML name is "OverWrapRate" with a capital W, while TipAction registers
			// "OverwrapRate"; a document must use the spelling each class registers.
			_overwraprate = CreateValueAttribute("OverWrapRate", 0.0);
			_tipanimepos = CreateValueAttribute("TipAnimePos", 1.0);
			_pickuptype = CreateObjectAttribute("PickupType", new TextPickupTypeConverter(), typeof(TextPickupType), TextPickupType.Forward);
			_stretch = CreateObjectAttribute("Stretch", new StretchModeConverter(), typeof(StretchMode), StretchMode.None);
			ExtPathBrushes = new List<IBasicModelElement>();
			TipEffects = new List<IBasicModelElement>();
			StyleExtPathBrush = new List<IBasicModelElement>();
			StyleTipEffects = new List<IBasicModelElement>();
		}

		/// <summary>
		/// Actionを作る(TextFormatterElementBaseと同じく型付きの参照も持つ)。
		/// </summary>
		protected override void CreateAction()
		{
			// Each TipAction is kept both as the base PrevAction/PostAction and in a typed field;
			// PrevType, PostType, their overwrap rates and PrevTipEffects/PostTipEffects read only
			// the typed fields, so they need this method to have run.
			PrevAction = _myprevaction = new TipAction();
			PostAction = _mypostaction = new TipAction();
		}

		public void AddExtPathBrushes(IXPathNavigable elm)
		{
			// Hands the children of elm to InnerAddElement, which adds them to ExtPathBrushes.
			InnerAddElement(elm, ExtPathBrushes);
		}

		public void AddTipEffects(IXPathNavigable elm)
		{
			// Tip effects on the path itself go through InnerAddEffect, the same helper TipAction
			// uses for its own list.
			InnerAddEffect(elm, TipEffects);
		}

		protected override void OutputAttribute(IXPathNavigable dest, XmlDocument xmldoc)
		{
			base.OutputAttribute(dest, xmldoc);
			// The face brush is written before the path brush, both after the base attributes.
			OutputObjectBaseAttribute(dest, xmldoc, _facebrush, FaceBrush);
			OutputObjectBaseAttribute(dest, xmldoc, _pathbrush, PathBrush);
		}

		protected override void OutputElement(IXPathNavigable dest, XmlDocument xmldoc)
		{
			base.OutputElement(dest, xmldoc);
			// Only ExtPathBrushes and TipEffects are written here, in that order;
			// StyleExtPathBrush and StyleTipEffects are rebuilt from the style rather than stored.
			OutputLists(dest, xmldoc, ExtPathBrushes, "ExtPathBrushes");
			OutputLists(dest, xmldoc, TipEffects, "TipEffects");
		}

		public override void Copy(IBasicModelElement source)
		{
			base.Copy(source);
			var src = source as DesignPath;
			if (src == null)
			{
				return;
			}
			// Besides the path's own two lists, the tip effects of the source's Prev and Post
			// actions are copied into this path's matching actions.
			CopyList(src.ExtPathBrushes, ExtPathBrushes);
			CopyList(src.TipEffects, TipEffects);
			CopyList(src.PrevTipEffects, PrevTipEffects);
			CopyList(src.PostTipEffects, PostTipEffects);
		}

		/// <summary>
		/// DesignTextと同じく、外側ブラシは最初のスタイルからクローンし、先端エフェクトはリソース参照を作る。
		/// </summary>
		protected override void StyleChanged()
		{
			// Both style lists are cleared on every call, so they stay empty when no style is set.
			StyleExtPathBrush.Clear();
			StyleTipEffects.Clear();
			if (StyleResource.Count > 0)
			{
				// Only the first style resource is read; if it cannot be found, StyleIsNotFound is
				// thrown with its Target, while a found resource without ExtPathBrushes simply
				// adds no brushes.
				var sr = StyleResource.First();
				var res = sr.TargetResource;
				if (res == null)
				{
					throw new PhotoMovieException(ErrorCode.StyleIsNotFound, "Style=" + sr.Target, GetType());
				}
				ResourceAttribute att = res.GetAttribute("ExtPathBrushes");
				if (att != null)
				{
					// Each entry is added as m.Clone(), not as the style's own object.
					foreach (IBasicModelElement m in att.List)
					{
						StyleExtPathBrush.Add(m.Clone());
					}
				}
				// One TipEffectResource pointing at the same first style is added, just as
				// TipAction does for its own list.
				StyleTipEffects.Add(CreateStyleTipEffect(this));
			}
			base.StyleChanged();
		}

		/// <summary>
		/// 要素の最初のスタイルを指すTipEffectResourceを作る。
		/// </summary>
		internal static IBasicModelElement CreateStyleTipEffect(BaseElement owner)
		{
			// StyleResource must not be empty, since First() throws InvalidOperationException on
			// an empty sequence; both callers check Count beforehand. The effect is initialized
			// with the owner's handler and gets the fixed system name and the first style's
			// Target.
			var effect = new TipEffectResource();
			effect.Initialize(owner.Handler);
			effect.Name = EffectResource.SystemCreateTarget;
			effect.Target = owner.StyleResource.First().Target;
			return effect;
		}

		#region 属性アクセサ

		public string Data
		{
			get { return _data.TargetString; }
			set { _data.TargetString = value; }
		}

		public double StrokeWidth
		{
			get { return _strokewidth.Value; }
			set { _strokewidth.Value = value; }
		}

		public double[] ExtStrokeWidth
		{
			get { return (double[])_extstrokewidth.TargetObject; }
			set { _extstrokewidth.TargetObject = value; }
		}

		public double[] StrokeDashArray
		{
			get { return (double[])_strokedasharray.TargetObject; }
			set { _strokedasharray.TargetObject = value; }
		}

		public IBasicModelElement FaceBrush
		{
			get { return (IBasicModelElement)_facebrush.TargetObject; }
			set { _facebrush.TargetObject = value; }
		}

		public IBasicModelElement PathBrush
		{
			get { return (IBasicModelElement)_pathbrush.TargetObject; }
			set { _pathbrush.TargetObject = value; }
		}

		public StrokeLineCap StrokeStartLineCap
		{
			get { return (StrokeLineCap)_strokestartlinecap.TargetObject; }
			set { _strokestartlinecap.TargetObject = value; }
		}

		public StrokeLineCap StrokeEndLineCap
		{
			get { return (StrokeLineCap)_strokeendlinecap.TargetObject; }
			set { _strokeendlinecap.TargetObject = value; }
		}

		public StrokeLineCap StrokeDashCap
		{
			get { return (StrokeLineCap)_strokedashcap.TargetObject; }
			set { _strokedashcap.TargetObject = value; }
		}

		public StrokeLineJoin StrokeLineJoin
		{
			get { return (StrokeLineJoin)_strokelinejoin.TargetObject; }
			set { _strokelinejoin.TargetObject = value; }
		}

		public double StrokeDashOffset
		{
			get { return _strokedashoffset.Value; }
			set { _strokedashoffset.Value = value; }
		}

		public double StrokeEndDashOffset
		{
			get { return _strokeenddashoffset.Value; }
			set { _strokeenddashoffset.Value = value; }
		}

		public double StrokeMiterLimit
		{
			get { return _strokemiterlimit.Value; }
			set { _strokemiterlimit.Value = value; }
		}

		public PathStrokeType StrokeType
		{
			get { return (PathStrokeType)_stroketype.TargetObject; }
			set { _stroketype.TargetObject = value; }
		}

		public ICollection<string> ImageSources
		{
			get { return (ICollection<string>)_imagesources.TargetObject; }
			set { _imagesources.TargetObject = value; }
		}

		public double BeginPos
		{
			get { return _beginpos.Value; }
			set { _beginpos.Value = value; }
		}

		public double EndPos
		{
			get { return _endpos.Value; }
			set { _endpos.Value = value; }
		}

		public double OverWrapRate
		{
			get { return _overwraprate.Value; }
			set { _overwraprate.Value = value; }
		}

		public double TipAnimePos
		{
			get { return _tipanimepos.Value; }
			set { _tipanimepos.Value = value; }
		}

		public TextPickupType PickupType
		{
			get { return (TextPickupType)_pickuptype.TargetObject; }
			set { _pickuptype.TargetObject = value; }
		}

		public StretchMode Stretch
		{
			get { return (StretchMode)_stretch.TargetObject; }
			set { _stretch.TargetObject = value; }
		}

		/// <summary>
		/// These four properties forward to the PickupType and OverwrapRate of the Prev and Post
		/// TipActions; PickupType and OverWrapRate above are the path's own, separate attributes.
		/// </summary>
		public TextPickupType PrevType
		{
			get { return _myprevaction.PickupType; }
			set { _myprevaction.PickupType = value; }
		}

		public double PrevOverwrapRate
		{
			get { return _myprevaction.OverwrapRate; }
			set { _myprevaction.OverwrapRate = value; }
		}

		public TextPickupType PostType
		{
			get { return _mypostaction.PickupType; }
			set { _mypostaction.PickupType = value; }
		}

		public double PostOverwrapRate
		{
			get { return _mypostaction.OverwrapRate; }
			set { _mypostaction.OverwrapRate = value; }
		}

		public ICollection<IBasicModelElement> ExtPathBrushes { get; private set; }

		public ICollection<IBasicModelElement> StyleExtPathBrush { get; private set; }

		public ICollection<IBasicModelElement> TipEffects { get; private set; }

		public ICollection<IBasicModelElement> StyleTipEffects { get; private set; }

		/// <summary>
		/// These return the TipActions' own lists, so adding to them here adds to the action.
		/// </summary>
		public ICollection<IBasicModelElement> PrevTipEffects { get { return _myprevaction.TipEffects; } }

		public ICollection<IBasicModelElement> PostTipEffects { get { return _mypostaction.TipEffects; } }

		#endregion

		public override string TargetViewModel { get { return "PathViewModel"; } }

		/// <summary>
		/// These fields are not readonly because CreateAction assigns them, not the constructor.
		/// </summary>
		private TipAction _myprevaction;
		private TipAction _mypostaction;
		private readonly IAttribute _data;
		private readonly IAttribute _strokewidth;
		private readonly IAttribute _extstrokewidth;
		private readonly IAttribute _strokedasharray;
		private readonly IAttribute _facebrush;
		private readonly IAttribute _pathbrush;
		private readonly IAttribute _strokestartlinecap;
		private readonly IAttribute _strokeendlinecap;
		private readonly IAttribute _strokedashcap;
		private readonly IAttribute _strokelinejoin;
		private readonly IAttribute _strokedashoffset;
		private readonly IAttribute _strokeenddashoffset;
		private readonly IAttribute _strokemiterlimit;
		private readonly IAttribute _stroketype;
		private readonly IAttribute _imagesources;
		private readonly IAttribute _beginpos;
		private readonly IAttribute _endpos;
		private readonly IAttribute _overwraprate;
		private readonly IAttribute _tipanimepos;
		private readonly IAttribute _pickuptype;
		private readonly IAttribute _stretch;
	}

	/// <summary>
	/// BeginからEndへ、高さPeakの弧を描くパスです。
	/// </summary>
	public class DesignArc : DesignPath
	{
		public DesignArc()
		{
			// Begin and End both default to (0, 0) and Peak to 0, so a new arc has zero length
			// until they are set.
			_begin = CreateObjectAttribute("Begin", new PointConverter(), typeof(Point), new Point(0, 0));
			_end = CreateObjectAttribute("End", new PointConverter(), typeof(Point), new Point(0, 0));
			_peak = CreateValueAttribute("Peak", 0.0);
		}

		public Point Begin
		{
			get { return (Point)_begin.TargetObject; }
			set { _begin.TargetObject = value; }
		}

		public Point End
		{
			get { return (Point)_end.TargetObject; }
			set { _end.TargetObject = value; }
		}

		public double Peak
		{
			get { return _peak.Value; }
			set { _peak.Value = value; }
		}

		public override string TargetViewModel { get { return "ArcViewModel"; } }

		private readonly IAttribute _begin;
		private readonly IAttribute _end;
		private readonly IAttribute _peak;
	}
}
