/*
 * Adds layout and playback settings for visual elements: position, size, caching, animation
 * looping, visibility, a frame source name and a render transform origin, each held in an
 * attribute object. On top of BaseElement's animations, it keeps ordered child design elements,
 * effects, matrix elements and external frame sources, each filled from XML by its Add method. The
 * Copy, output, validation and style-activation overrides call the base implementation and then
 * extend the work to these lists. StyleChanged derives one effect and one matrix resource from the
 * first style resource, and CheckWidthHeight walks the whole child tree to require explicit sizes.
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
    /// デザイン要素の親クラスです。
    /// </summary>
    public abstract class DesignBaseElement : BaseElement, IDesignElement
    {
        #region コンストラクタ
        
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public DesignBaseElement()
        {
            // All six lists exist before parsing begins, so the Add methods and overrides never
            // see a null collection.
            ChildElements = new List<IBasicModelElement>();
            StyleEffects = new List<IBasicModelElement>();
            Effects  = new List<IBasicModelElement>();
            StyleMatrixs = new List<IBasicModelElement>();
            Matrixs  = new List<IBasicModelElement>();
            _extframesources = new List<IBasicModelElement>();

            // Position defaults to 0,0 and size to 1 by 1, but CheckWidthHeight tests whether
            // Width and Height were defined, not these default values.
            _top = CreateValueAttribute("Top", 0.0);
            _left = CreateValueAttribute("Left", 0.0);
            _width = CreateValueAttribute("Width", 1.0);
            _height = CreateValueAttribute("Height", 1.0);
            _cached = CreateObjectAttribute("Cached", new BoolConverter(), typeof (bool), false);
            // AnimationLoop starts as Inherit here; PartAction changes it to None in its own
            // constructor.
            _animationlooptype = CreateObjectAttribute("AnimationLoop", new AnimationLoopTypeConverter(),
                                              typeof (AnimationLoopType), AnimationLoopType.Inherit);
            _animationloopcount = CreateObjectAttribute("AnimationLoopCount", new IntConverter(), typeof (int), 1);
            // AnimationLoopTime is held as a long through a time converter, with 0 as its default.
            _animationlooptime = CreateObjectAttribute("AnimationLoopTime", new TimeToLongConverter(), typeof (long), 0L);
            _visibility = CreateObjectAttribute("Visibility", new EnumConverter<Visibility>(),
                                               typeof (Visibility), Visibility.Visible);
            _framesource = CreateStringAttribute("FrameSource",string.Empty);
            // The origin defaults to Point(0,0); the PointConverter alias picks the library's
            // converter rather than the one in System.Windows.
            _rendertransformorigin = CreateObjectAttribute("RenderTransformOrigin", new PointConverter(), typeof(Point), new Point(0,0));
        }
        #endregion

        #region 公開メソッド

        /// <summary>
        /// WidhとHeightが設定されているかどうかをチェックします。
        /// </summary>
        public virtual void CheckWidthHeight()
        {
            // IsDefined is checked rather than the values, so an element whose XML omits Height
            // fails even though Height reads as 1.0; the first missing size throws and ends the
            // whole walk.
            if (!_width.IsDefined || !_height.IsDefined)
            {
                throw new PhotoMovieException(ErrorCode.UndefineWidthHeight, Name, GetType());
            }
            // The recursion covers the whole tree: each child that is an IDesignElement runs the
            // same check on its own ChildElements.
            foreach (var element in ChildElements)
            {
                var designElement = element as IDesignElement;
                if (designElement != null)
                {
                    designElement.CheckWidthHeight();
                }
            }
        }

        /// <summary>
        /// 子エレメントを追加します。
        /// </summary>
        /// <param name="elm"></param>
        public void AddChildElements(IXPathNavigable elm)
        {
            // The counter is local and counts only element nodes, so each call numbers its
            // children from 0. For an element, a comment node and another element, the two
            // elements get Order 0 and 1.
            int order = 0;
            if (elm == null)
            {
                throw new PhotoMovieException(BasicErrorCode.NotNullParameter, "elm", GetType());
            }

            var dest = elm.CreateNavigator();
            if (!dest.MoveToFirstChild())
            {
                return;
            }
            do
            {
                if (dest.NodeType != XPathNodeType.Element)
                {
                    continue;
                }

                // Children come from the design-element factory and must also be
                // IBasicModelElement to fit in ChildElements; otherwise an UnexpectedCast error
                // naming the concrete type is thrown.
                var desChild = ObjectCreator.CreateDesignElement(dest.LocalName);
                var child = desChild as IBasicModelElement;
                if (child == null)
                {
                    throw new PhotoMovieException(BasicErrorCode.UnexpectedCast, "(IBasicModelElement):" + desChild.GetType().FullName , GetType());
                }
                // The handler is passed down before Parse, so the child's own Add methods, which
                // pass Handler on, have it while parsing.
                desChild.Initialize(Handler);
                desChild.Parse(dest);
                // Order is a plain property rather than an attribute and records the child's
                // position among the element children of this node.
                desChild.Order = order;
                ChildElements.Add(child);
                ++order;
            } while (dest.MoveToNext());
        }

        /// <summary>
        /// エフェクトを登録します。
        /// </summary>
        /// <param name="elm"></param>
        public void AddEffects(IXPathNavigable elm)
        {
            // Effects go through the pixel-shader factory, while matrices and external frame
            // sources use the generic element factory.
            InnerAddEffect(elm, Effects);
        }

        /// <summary>
        /// Matrixエフェクトを登録します。
        /// </summary>
        /// <param name="elm">エレメント</param>
        public void AddMatrixs(IXPathNavigable elm)
        {
            InnerAddElement(elm, Matrixs);
        }

        /// <summary>
        /// ExtFrameSourceエフェクトを登録します。
        /// </summary>
        /// <param name="elm">エレメント</param>
        public void AddExtFrameSources(IXPathNavigable elm)
        {
            InnerAddElement(elm, ExtFrameSources);
        }

        #endregion

        #region 非公開メソッド

        /// <summary>
        /// 外部ファイルに出力するためにエレメントを作成します。
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="xmldoc"></param>
        protected override void OutputElement(IXPathNavigable dest, XmlDocument xmldoc)
        {
            // The base part, Animations included, is written first, giving the order Animations,
            // base content, ChildElements, Effects, Matrixs; the style-generated lists are not
            // written.
            base.OutputElement(dest, xmldoc);
            OutputLists(dest, xmldoc, ChildElements, "ChildElements");
            OutputLists(dest, xmldoc, Effects, "Effects");
            OutputLists(dest, xmldoc, Matrixs, "Matrixs");
        }

        /// <summary>
        /// データをコピーします。
        /// </summary>
        /// <param name="source">コピー元のデータ</param>
        public override void Copy(IBasicModelElement source)
        {
            // base.Copy runs first and copies defined attributes, Animations and style resources;
            // a source that is only a BaseElement stops there.
            base.Copy(source);

            var org = source as DesignBaseElement;
            if (org == null)
            {
                return;
            }

            // Handler and Order are taken from the source even after Clone has initialized this
            // element, so a clone keeps the source's display order.
            Handler = org.Handler;
            Order = org.Order;
            // Each list is deep cloned and appended to this element's current entries.
            CopyList(org.ChildElements, ChildElements);
            CopyList(org.Effects, Effects);
            CopyList(org.Matrixs, Matrixs);
        }

        /// <summary>
        /// 検証のメインルーチンです。例外メッセージをリストに表示します。
        /// </summary>
        /// <param name="exceptions">エラーメッセージを格納するリスト</param>
        protected override void ValidCheckImplement(IList<CommonException> exceptions)
        {
            // Validation runs over children, then effects, then matrices, then the base class with
            // its animations, so messages collect in that order.
            foreach (var obj in ChildElements)
            {
                obj.ValidCheck(exceptions);
            }
            foreach (var obj in Effects)
            {
                obj.ValidCheck(exceptions);
            }
            foreach (var obj in Matrixs)
            {
                obj.ValidCheck(exceptions);
            }
            base.ValidCheckImplement(exceptions);
        }

        ///<summary>
        /// スタイルが変更された場合に呼び出されます。
        ///</summary>
        protected override void StyleChanged()
        {
            // Both lists are rebuilt on each style change. If a style resource exists, each gets
            // exactly one resource named SystemCreateTarget aimed at the first resource's Target;
            // otherwise both stay empty.
            StyleEffects.Clear();
            StyleMatrixs.Clear();
            if (StyleResource.Count > 0)
            {
                var resource = StyleResource.First();
                var formEffect = new EffectResource();
                formEffect.Initialize(Handler);
                formEffect.Name = EffectResource.SystemCreateTarget;
                formEffect.Target = resource.Target;
                StyleEffects.Add(formEffect);
                var matrixEffect = new MatrixResource();
                matrixEffect.Initialize(Handler);
                matrixEffect.Name = MatrixResource.SystemCreateTarget;
                matrixEffect.Target = resource.Target;
                StyleMatrixs.Add(matrixEffect);
            }
            // base.StyleChanged then rebuilds StyleAnimations from the same first resource.
            base.StyleChanged();
        }

        /// <summary>
        /// 要素のスタイルを反映します。
        /// </summary>
        protected override void DoActivateStyle()
        {
            // Children apply their styles before this element's own activation runs in the base
            // class.
            foreach (var child in ChildElements)
            {
                child.ActivateStyle();
            }
            base.DoActivateStyle();
        }
        #endregion

        #region 属性アクセサ

        #region ChildElementsコレクション
        
        /// <summary>
        /// 子画面のリストです。
        /// </summary>
        public ICollection<IBasicModelElement> ChildElements { get; private set; }
        #endregion
        
        #region Effectsコレクション
        
        /// <summary>
        /// スタイルから取得したエフェクトのリストです。
        /// </summary>
        public ICollection<IBasicModelElement> StyleEffects { get; private set; }

        /// <summary>
        /// エフェクトのリストです。
        /// </summary>
        public ICollection<IBasicModelElement> Effects { get; private set; }
        #endregion

        #region MatrixEffectsコレクション

        /// <summary>
        /// スタイルから取得したMatrixエフェクトのリストです。
        /// </summary>
        public ICollection<IBasicModelElement> StyleMatrixs { get; private set; }

        /// <summary>
        /// Matrixエフェクトのリストです。
        /// </summary>
        public ICollection<IBasicModelElement> Matrixs { get; private set; }
        #endregion
        
        #region ExtFrameSources
        
        /// <summary>
        /// ExtFrameSourceのリストです。
        /// </summary>
        public ICollection<IBasicModelElement> ExtFrameSources { get { return _extframesources; } }

        /// <summary>
        /// This is exposed only through a getter, so callers can add to the list but never replace
        /// it.
        /// </summary>
        private readonly List<IBasicModelElement> _extframesources;
        #endregion

        #region Order

        /// <summary>
        /// 表示順を表現します。
        /// </summary>
        public double Order { get; set; }

        #endregion

        #region Left
        /// <summary>
        /// 属性「Left」にアクセスします。
        /// </summary>
        public double Left
        {
            // Left, Top, Width and Height use the attribute's numeric Value rather than
            // TargetObject.
            get { return _left.Value; }
            set { _left.Value = value; }
        }
        #endregion

        #region Top
        /// <summary>
        /// 属性「Top」にアクセスします。
        /// </summary>
        public double Top
        {
            get { return _top.Value; }
            set { _top.Value = value; }
        }
        #endregion

        #region Width
        /// <summary>
        /// 属性「Width」にアクセスします。
        /// </summary>
        public double Width
        {
            get { return _width.Value; }
            set { _width.Value = value; }
        }
        #endregion
        
        #region Height
        /// <summary>
        /// 属性「Height」にアクセスします。
        /// </summary>
        public double Height
        {
            get { return _height.Value; }
            set { _height.Value = value; }
        }
        #endregion
        
        #region Cached
        /// <summary>
        /// 属性「Cached」にアクセスします。
        /// </summary>
        public bool Cached
        {
            get { return (bool)_cached.TargetObject; }
            set { _cached.TargetObject = value; }
        }
        #endregion

        #region AnimationLoop
        /// <summary>
        /// 属性「AnimationLoop」にアクセスします。
        /// </summary>
        public AnimationLoopType AnimationLoop
        {
            // The getter casts the stored object to the enum, with Inherit as the default set in
            // the constructor.
            get { return (AnimationLoopType)_animationlooptype.TargetObject; }
            set { _animationlooptype.TargetObject = value; }
        }
        #endregion
        
        #region AnimationLoopCount
        /// <summary>
        /// 属性「AnimationLoopCount」にアクセスします。
        /// </summary>
        public int AnimationLoopCount
        {
            get { return (int) _animationloopcount.TargetObject; }
            set { _animationloopcount.TargetObject = value; }
        }
        #endregion

        #region AnimationLoopTime
        /// <summary>
        /// 属性「AnimationLoopTime」にアクセスします。
        /// </summary>
        public long AnimationLoopTime
        {
            get { return (long)_animationlooptime.TargetObject; }
            set { _animationlooptime.TargetObject = value; }
        }
        #endregion
        
        #region Visibility
        /// <summary>
        /// 属性「Visibility」にアクセスします。
        /// </summary>
        public Visibility Visibility
        {
            get { return (Visibility) _visibility.TargetObject; }
            set { _visibility.TargetObject = value; }
        }
        #endregion
        
        #region FrameSource
        /// <summary>
        /// 属性「FrameSource」にアクセスします。
        /// </summary>
        public string FrameSource
        {
            // FrameSource is a string attribute whose default is the empty string.
            get { return _framesource.TargetString; }
            set { _framesource.TargetString = value; }
        }
        #endregion

        #region RenderTransformOrigin
        /// <summary>
        /// 属性「RenderTransformOrigin」にアクセスします。
        /// </summary>
        public Point RenderTransformOrigin
        {
            // Reading casts the stored object to Point, giving Point(0,0) when nothing else was
            // set.
            get { return (Point)_rendertransformorigin.TargetObject; }
            set { _rendertransformorigin.TargetObject = value; }
        }
        #endregion

        #region その他

        /// <summary>
        /// 短形領域を返します。
        /// </summary>
        public Rect Rect { get { return new Rect(Left, Top, Width, Height); } }

        /// <summary>
        /// 位置を返します。
        /// </summary>
        /// <remarks>
        /// TopLeftプロパティの別名。
        /// </remarks>
        public Point Pos { get { return new Point(Left, Top); } set { Left = value.X; Top = value.Y; }}

        /// <summary>
        /// サイズを返します。
        /// </summary>
        /// <remarks>
        /// Sizeの別名。
        /// </remarks>
        public Size Size { get { return new Size(Width, Height); } set { Width = value.Width; Height = value.Height; } }

        #endregion

        #endregion

        #region フィールド

        // Topの属性
        private readonly IAttribute _top;

        // Leftの属性
        private readonly IAttribute _left;

        // Widthの属性
        private readonly IAttribute _width;

        // Heightの属性
        private readonly IAttribute _height;

        // Cachedの属性
        private readonly IAttribute _cached;

        // AnimationLoopTypeの属性
        private readonly IAttribute _animationlooptype;

        // AnimationLoopCountの属性
        private readonly IAttribute _animationloopcount;

        // AnimationLoopTimeの属性
        private readonly IAttribute _animationlooptime;

        // Visibilityの属性
        private readonly IAttribute _visibility;

        // FrameSourceの属性
        private readonly IAttribute _framesource;

        // RenderTransformOriginの属性
        private readonly IAttribute _rendertransformorigin;
        #endregion
    }
}
