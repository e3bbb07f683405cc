/*
 * Serves as the common base for movie model elements: it holds a Name and an Active attribute plus
 * two lists of animation models, one read from XML and one built from the element's style. Parsing
 * goes through AddAnimations and the other Inner* helpers. Each one walks the element children of
 * a node, builds a model for each through ObjectCreator, gives it this element's Handler, lets it
 * parse itself and adds it to a list. AttachStyle fills StyleResource from PencilStyle, and
 * StyleChanged turns the first entry into a generated animation resource. Clone and Copy rebuild
 * one element from another, while OutputElement and ValidCheckImplement also cover the Animations
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.XPath;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
    /// <summary>
    /// 戯画ムービーを構成する各要素の親クラスです。
    /// </summary>
    public abstract class BaseElement : XmlHandleModel, IBasicModelElement
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        protected BaseElement()
        {
            // Both lists are created before any attribute, so the parse, copy and output helpers
            // below never see a null collection; StyleAnimations is filled only by StyleChanged.
            Animations = new List<IBasicModelElement>();
            StyleAnimations = new List<IBasicModelElement>();

            // Name defaults to an empty string and Active to true; the accessor properties read
            // and write these attribute objects rather than plain fields.
            _name = CreateStringAttribute("Name", "");
            _active = CreateObjectAttribute("Active", new BoolConverter(), typeof(bool), true);
        }

        #endregion

        #region 公開メソッド

        /// <summary>
        /// 要素を初期化します。
        /// </summary>
        /// <param name="handler">初期化ハンドラ</param>
        public virtual void Initialize(ContextHandler handler)
        {
            // This must be set before Parse: the Inner* helpers, Clone, GetResource and the style
            // methods all pass this Handler on to the models they create.
            Handler = handler;
        }

        /// <summary>
        /// Animationエレメントを追加します。
        /// </summary>
        /// <param name="elm"></param>
        public void AddAnimations(IXPathNavigable elm)
        {
            // Animation children go through ObjectCreator.CreateAnimationElement, unlike
            // InnerAddElement, which uses the generic CreateElement.
            InnerAddAnimation(elm, Animations);
        }

        /// <summary>
        /// リソース名に対応するリソースへの参照を返します。
        /// </summary>
        /// <param name="name">リソース名</param>
        /// <returns>リソースへの参照</returns>
        public Resource GetResource(string name)
        {
            // Lookup is delegated to the static ContextHandler.GetResource with this element's
            // Handler, so the result depends on the handler given to Initialize.
            return ContextHandler.GetResource(name, Handler);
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
            // Animations are written before whatever the base class writes, so they come first
            // under this element's node.
            OutputLists(dest, xmldoc, Animations, "Animations");

            base.OutputElement(dest, xmldoc);
        }

        /// <summary>
        /// 追加の属性を作成します。
        /// </summary>
        /// <param name="attach">属性が含まれるノード</param>
        protected override void CreateObjectBaseAttribute(IXPathNavigable attach)
        {
            if (attach == null)
            {
                throw new PhotoMovieException(BasicErrorCode.NotNullParameter, "attach", GetType());
            }

            var dest = attach.CreateNavigator();
            // The target attribute is found by the node's local name, and one is created for that
            // name if none exists, so a nested node always has a place to store its parsed object.
            IAttribute attr = PickAttribute(dest.LocalName) ?? CreateObjectBaseAttribute(dest.LocalName, null);
            // A node with no children leaves the attribute as it was, with no object assigned.
            if (!dest.MoveToFirstChild())
            {
                return;
            }
            do
            {
                // Inside a do-while, continue jumps to the MoveToNext condition, so text,
                // whitespace and comment nodes are skipped without ending the walk.
                if (dest.NodeType != XPathNodeType.Element)
                {
                    continue;
                }
                var elm = ObjectCreator.CreateElement(dest.LocalName);
                elm.Initialize(Handler);
                elm.Parse(dest);
                // Each element child replaces the previous value: for a node holding two elements,
                // the attribute ends up with the object parsed from the second one.
                attr.TargetObject = elm;
            } while (dest.MoveToNext());
        }

        /// <summary>
        /// 子エレメントをリストに登録します。
        /// </summary>
        /// <param name="elm"></param>
        /// <param name="target"></param>
        protected void InnerAddElement(IXPathNavigable elm, ICollection<IBasicModelElement> target)
        {
            if (elm == null)
            {
                throw new PhotoMovieException(BasicErrorCode.NotNullParameter, "elm", GetType());
            }

            // CreateNavigator gives a separate navigator, so walking the children does not move
            // the caller's navigator.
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
                // Each element child becomes a model chosen by its local name. It gets this
                // Handler before it parses, so models it creates get the same handler, and it is
                // appended in document order.
                var newElement = ObjectCreator.CreateElement(dest.LocalName);
                newElement.Initialize(Handler);
                newElement.Parse(dest);
                target.Add(newElement);
            } while (dest.MoveToNext());
        }


        /// <summary>
        /// エフェクトを登録します。
        /// </summary>
        /// <param name="elm"></param>
        /// <param name="target"></param>
        protected void InnerAddEffect(IXPathNavigable elm, ICollection<IBasicModelElement> target)
        {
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
                {
                    // Effect children are built through CreatePixelShaderEffectElement; the rest
                    // of the walk is the same as in InnerAddElement.
                    var newElement = ObjectCreator.CreatePixelShaderEffectElement(dest.LocalName);
                    newElement.Initialize(Handler);
                    newElement.Parse(dest);
                    target.Add(newElement);
                }
            } while (dest.MoveToNext());
        }

        ///<summary>
        /// スタイルリソースのターゲットを再設定します。
        ///</summary>
        protected override void AttachStyle()
        {
            // The resource list is rebuilt from scratch, so it ends with at most one OuterResource
            // targeting PencilStyle; a null or empty PencilStyle leaves it empty.
            StyleResource.Clear();
            if (!string.IsNullOrEmpty(PencilStyle))
            {
                var resource = new OuterResource();
                resource.Initialize(Handler);
                resource.Target = PencilStyle;
                StyleResource.Add(resource);
            }
        }

        /// <summary>
        /// スタイルが変更された場合に呼び出されます。
        /// </summary>
        protected override void StyleChanged()
        {
            // Generated animations are rebuilt on every change. If any style resource exists,
            // exactly one AnimationResource named SystemCreateTarget is made from the first
            // resource's Target; otherwise the list stays empty.
            StyleAnimations.Clear();
            if (StyleResource.Count > 0)
            {
                var resource = StyleResource.First();
                var formEffect = new AnimationResource();
                formEffect.Initialize(Handler);
                formEffect.Name = AnimationResource.SystemCreateTarget;
                formEffect.TargetName = resource.Target;
                StyleAnimations.Add(formEffect);
            }

            base.StyleChanged();
        }

        /// <summary>
        /// クローンを作成します。
        /// </summary>
        /// <returns></returns>
        public IBasicModelElement Clone()
        {
            // The new instance is requested by runtime class name, so a PartAction asks for
            // "PartAction". It receives this Handler before Copy fills it.
            var clone = ObjectCreator.CreateElement(GetType().Name);
            clone.Initialize(Handler);
            clone.Copy(this);

            return clone;
        }

        /// <summary>
        /// データをコピーします。
        /// </summary>
        /// <param name="source">コピー元のデータ</param>
        public virtual void Copy(IBasicModelElement source)
        {
            // A source that is not a BaseElement leaves this element unchanged.
            var org = source as BaseElement;
            if (org == null)
            {
                return;
            }

            foreach (var copyAttr in org.Attributes)
            {
                // Only attributes explicitly defined on the source are copied, so attributes left
                // at their defaults keep this element's current values; attributes this element
                // lacks are skipped.
                if (!copyAttr.IsDefined)
                {
                    continue;
                }
                var attr = PickAttribute(copyAttr.Name);
                if (attr == null)
                {
                    continue;
                }
                // Object-valued attributes holding a model element are deep copied through Clone,
                // and other object values are not carried over; string-valued attributes are
                // copied as text.
                if (copyAttr.IsObjectData)
                {
                    var obj = copyAttr.TargetObject as IBasicModelElement;
                    if (obj != null)
                    {
                        attr.TargetObject = obj.Clone();
                    }
                }
                else
                {
                    attr.TargetString = copyAttr.TargetString;
                }
            }
            // Animations are cloned one by one and appended to this element's existing list. Style
            // resources are added as the same objects, so both elements share them, and
            // StyleAnimations is not copied.
            CopyList(org.Animations, Animations);
            foreach (var copyRes in org.StyleResource)
            {
                StyleResource.Add(copyRes);
            }
        }

        /// <summary>
        /// IBasicModelElementのリストをコピーします。
        /// </summary>
        /// <param name="src">コピー元</param>
        /// <param name="dest">コピー先</param>
        protected void CopyList(ICollection<IBasicModelElement> src, ICollection<IBasicModelElement> dest)
        {
            foreach (var org in src)
            {
                // Each entry is cloned, so the destination gets independent models, and entries
                // already in dest are kept.
                dest.Add(org.Clone());
            }
        }

        /// <summary>
        /// 文字列のリストをコピーします。
        /// </summary>
        /// <param name="src">コピー元</param>
        /// <param name="dest">コピー先</param>
        protected void CopyList(ICollection<string> src, ICollection<string> dest)
        {
            foreach (var org in src)
            {
                // Strings are immutable, so adding the same references gives an independent copy
                // of the list.
                dest.Add(org);
            }
        }

        /// <summary>
        /// アニメーションを登録します。
        /// </summary>
        /// <param name="elm"></param>
        /// <param name="target"></param>
        protected void InnerAddAnimation(IXPathNavigable elm, ICollection<IBasicModelElement> target)
        {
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
                {
                    var newElement = ObjectCreator.CreateAnimationElement(dest.LocalName);
                    newElement.Initialize(Handler);
                    newElement.Parse(dest);
                    // Added in document order, after whatever target already holds.
                    target.Add(newElement);
                }
            } while (dest.MoveToNext());
        }

        /// <summary>
        /// 検証のメインルーチンです。例外メッセージをリストに表示します。
        /// </summary>
        /// <param name="exceptions">エラーメッセージを格納するリスト</param>
        protected override void ValidCheckImplement(IList<CommonException> exceptions)
        {
            // Every animation reports into the shared list before the base checks run, so its
            // messages come first.
            foreach (var anim in Animations)
            {
                anim.ValidCheck(exceptions);
            }
            base.ValidCheckImplement(exceptions);
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// スタイルリソースから作成されるアニメーションのコレクションです。
        /// </summary>
        public ICollection<IBasicModelElement> StyleAnimations { get; private set; }

        /// <summary>
        /// Animationエレメントのコレクションです。
        /// </summary>
        public ICollection<IBasicModelElement> Animations { get; private set; }
        #endregion
        #region プロパティ
        /// <summary>
        /// 要素のハンドラです。
        /// </summary>
        public ContextHandler Handler { get; set; }
        #endregion
        
        #region 属性アクセサ
        
        #region Name
        /// <summary>
        /// 属性「Name」にアクセスします。
        /// </summary>
        public string Name
        {
            get { return _name.TargetString; }
            set { _name.TargetString = value; }
        }
        #endregion

        #region Active
        /// <summary>
        /// 属性「Active」にアクセスします。
        /// </summary>
        public bool Active
        {
            // Reading casts the stored object straight to bool; the attribute was created with
            // type bool and a default of true.
            get { return (bool) _active.TargetObject; }
            set { _active.TargetObject = value; }
        }
        #endregion

        #endregion

        #region フィールド

        // Nameの属性
        private readonly IAttribute _name;

        // Activeの属性
        private readonly IAttribute _active;

        #endregion

        #region 抽象プロパティ

        /// <summary>
        /// ビューモデルのキーを返します。
        /// </summary>
        public abstract string TargetViewModel { get; }

        #endregion
    }
}
