/*
 * Extends design elements with two PartAction objects, one before and one after the element, plus
 * IncludeAction, PrevDuration and PostDuration attributes. The actions are created in the
 * constructor, given this element's Handler when parsing starts, filled by AddPrevAction and
 * AddPostAction, and written as PrevAction and PostAction child nodes after the base content. The
 * Prev and Post collection properties read straight from those two actions, so copying and style
 * activation work on the actions' own lists.
 */
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using System.Xml.XPath;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
    /// <summary>
    /// ステージハンドルムービーを構成する各要素の親クラスです。
    /// </summary>
    public abstract class StageHandleElementBase : DesignBaseElement
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        protected StageHandleElementBase()
        {
            // CreateAction is virtual and is called from this constructor, so an override runs
            // before the body of the deriving class's constructor; the actions exist before any
            // attribute is created.
            CreateAction();

            // IncludeAction defaults to false, and both durations default to
            // AnimationTimeParameter.Default.
            _includeaction = CreateObjectAttribute("IncludeAction", new BoolConverter(), typeof(bool), false);
            _prevduration =
                CreateObjectAttribute("PrevDuration", new TimeToParamConverter(), typeof(AnimationTimeParameter),
                                      AnimationTimeParameter.Default);
            _postduration =
                CreateObjectAttribute("PostDuration", new TimeToParamConverter(), typeof(AnimationTimeParameter),
                                      AnimationTimeParameter.Default);

        }
        
        #endregion
        
        #region 非公開メソッド

        ///<summary>
        /// PartActionを作り直します。
        /// </summary>
        protected virtual void CreateAction()
        {
            // Replacing the actions also changes what every Prev and Post collection property
            // returns, since they read through these objects.
            PrevAction = new PartAction();
            PostAction = new PartAction();
        }

        /// <summary>
        /// オブジェクトの解析を行います。
        /// (属性はすでに取得されているので、子エレメントを解析します)。
        /// </summary>
        /// <param name="attach"></param>
        protected override void ParseElement(IXPathNavigable attach)
        {
            // 初期化ハンドラを設定する
            PrevAction.Initialize(Handler);
            // Both actions receive Handler before base.ParseElement, so models they build when
            // AddPrevAction or AddPostAction parses into them get this element's handler.
            PostAction.Initialize(Handler);
            base.ParseElement(attach);
        }

        /// <summary>
        /// Prevのアクションを登録します。
        /// </summary>
        /// <param name="elm"></param>
        public void AddPrevAction(IXPathNavigable elm)
        {
            // This parses into the existing action rather than creating a new one, so the result
            // is reachable through PrevAction and the Prev collection properties.
            PrevAction.Parse(elm);
        }

        /// <summary>
        /// Postのアクションを登録します。
        /// </summary>
        /// <param name="elm"></param>
        public void AddPostAction(IXPathNavigable elm)
        {
            PostAction.Parse(elm);
        }

        /// <summary>
        /// 外部ファイルに出力するためにエレメントを作成します。
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="xmldoc"></param>
        protected override void OutputElement(IXPathNavigable dest, XmlDocument xmldoc)
        {
            base.OutputElement(dest, xmldoc);
            // The actions go after everything the base writes. For each, an empty element is
            // created in xmldoc, filled by PartAction.Output and then appended to dest, Prev
            // before Post.
            var rootdest = dest.CreateNavigator();
            XPathNavigator prevnav = xmldoc.CreateElement("PrevAction").CreateNavigator();
            PrevAction.Output(prevnav, xmldoc);
            rootdest.AppendChild(prevnav);
            XPathNavigator postnav = xmldoc.CreateElement("PostAction").CreateNavigator();
            PostAction.Output(postnav, xmldoc);
            rootdest.AppendChild(postnav);
        }

        /// <summary>
        /// データをコピーします。
        /// </summary>
        /// <param name="source">コピー元のデータ</param>
        public override void Copy(IBasicModelElement source)
        {
            base.Copy(source);

            var org = source as StageHandleElementBase;
            if (org == null)
            {
                return;
            }

            // The actions themselves are not replaced; the source actions' animations, effects and
            // matrices are cloned into this element's own actions through the delegating
            // properties.
            CopyList(org.PrevAnimations, PrevAnimations);
            CopyList(org.PrevEffects, PrevEffects);
            CopyList(org.PrevMatrixs, PrevMatrixs);
            CopyList(org.PostAnimations, PostAnimations);
            CopyList(org.PostEffects, PostEffects);
            CopyList(org.PostMatrixs, PostMatrixs);
        }

        /// <summary>
        /// 要素のスタイルを反映します。
        /// </summary>
        protected override void DoActivateStyle()
        {
            // The Prev and Post actions activate their styles first, then the children and this
            // element follow in DesignBaseElement.DoActivateStyle.
            PrevAction.ActivateStyle();
            PostAction.ActivateStyle();
            base.DoActivateStyle();
        }

        #endregion

        #region 属性アクセサ

        #region IncludeAction

        /// <summary>
        /// 属性「IncludeAction」にアクセスします。
        /// </summary>
        public bool IncludeAction
        {
            get { return (bool)_includeaction.TargetObject; }
            set { _includeaction.TargetObject = value; }
        }
        #endregion

        #region PrevDuration
        /// <summary>
        /// 属性「PrevDuration」にアクセスします。
        /// </summary>
        public AnimationTimeParameter PrevDuration
        {
            // Reading casts the stored object to AnimationTimeParameter, the type the attribute
            // was created with.
            get { return (AnimationTimeParameter)_prevduration.TargetObject; }
            set { _prevduration.TargetObject = value; }
        }
        #endregion

        #region PostDuration
        /// <summary>
        /// 属性「PostDuration」にアクセスします。
        /// </summary>
        public AnimationTimeParameter PostDuration
        {
            get { return (AnimationTimeParameter)_postduration.TargetObject; }
            set { _postduration.TargetObject = value; }
        }
        #endregion
        
        #region Prevアクション

        /// <summary>
        /// Prevのアクションです。
        /// </summary>
        public PartAction PrevAction { get; protected set; }

        /// <summary>
        /// Prevのアニメーションです。
        /// </summary>
        public ICollection<IBasicModelElement> PrevAnimations { get { return PrevAction.Animations; } }
        
        /// <summary>
        /// Prevのエフェクトです。
        /// </summary>
        public ICollection<IBasicModelElement> PrevEffects { get { return PrevAction.Effects; } }

        /// <summary>
        /// PrevのMatrixエフェクトです。
        /// </summary>
        public ICollection<IBasicModelElement> PrevMatrixs { get { return PrevAction.Matrixs; } }

        /// <summary>
        /// Prevのスタイルからのアニメーションです。
        /// </summary>
        public ICollection<IBasicModelElement> PrevStyleAnimations {get { return PrevAction.StyleAnimations; }}

        /// <summary>
        /// Prevのスタイルからのエフェクトです。
        /// </summary>
        public ICollection<IBasicModelElement> PrevStyleEffects {get { return PrevAction.StyleEffects; }}

        /// <summary>
        /// PrevのMatrixエフェクトです。
        /// </summary>
        public ICollection<IBasicModelElement> PrevStyleMatrixs {get { return PrevAction.StyleMatrixs; }}
        #endregion

        #region Postアクション

        /// <summary>
        /// Postのアクションです。
        /// </summary>
        public PartAction PostAction { get; protected set; }

        /// <summary>
        /// Postのアニメーションです。
        /// </summary>
        public ICollection<IBasicModelElement> PostAnimations { get { return PostAction.Animations; } }

        /// <summary>
        /// Postのエフェクトです。
        /// </summary>
        public ICollection<IBasicModelElement> PostEffects { get { return PostAction.Effects; } }

        /// <summary>
        /// PostのMatrixエフェクトです。
        /// </summary>
        public ICollection<IBasicModelElement> PostMatrixs { get { return PostAction.Matrixs; } }

        /// <summary>
        /// Postのスタイルからのアニメーションです。
        /// </summary>
        public ICollection<IBasicModelElement> PostStyleAnimations {get { return PostAction.StyleAnimations; }}

        /// <summary>
        /// Postのスタイルからのエフェクトです。
        /// </summary>
        public ICollection<IBasicModelElement> PostStyleEffects {get { return PostAction.StyleEffects; }}

        /// <summary>
        /// PostのMatrixエフェクトです。
        /// </summary>
        public ICollection<IBasicModelElement> PostStyleMatrixs {get { return PostAction.StyleMatrixs; }}
        #endregion
        
        #endregion
        #region フィールド

        // IncludeActionの属性
        private readonly IAttribute _includeaction;

        // PrevTimeの属性
        private readonly IAttribute _prevduration;

        // PostTimeの属性
        private readonly IAttribute _postduration;

        #endregion
    }
}
