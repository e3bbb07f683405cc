/*
 * View models for pixel-shader effects in a photo-movie editor. Each one wraps a
 * PixelShaderEffectElement model and exposes its fields as bindable properties that write straight
 * to the model and raise change notifications. A caller builds a view model with a context handler
 * and then calls Attach. Attach checks the model type and dispatches to the virtual Parse. Each
 * concrete Parse casts the model to its own effect type and also runs the base Parse, which stores
 * the model and builds one animation view model per model animation through ObjectCreator.
 * RecalcLists copies the view-model animation list back into the model, OutputBody serializes the
 * model, CloneBody attaches a new view model to a cloned model, and effect resources also build
 * child effect view models from a named list attribute of their target resource.
 */
namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Xml.XPath;
    using System.Xml;
    using System.Windows;

    using Quarovan;
    using Quarovan.WPFLib.Common;
    using Quarovan.WPFLib.Common.PhotoMovie;
    using Quarovan.WPFLib.Model.PhotoMovie;

    /// <summary>
    /// エフェクトViewModelの基底となるクラス
    /// </summary>
    public abstract class EffectViewModelBase : PencilViewModelBase, IBasicViewModel
    {
        /// <summary>
        /// 正規化用サイズ。常に１
        /// </summary>
        private static Size _normsize = new Size(1.0, 1.0);

        /// <summary>
        /// このViewModelがラップするエフェクトのModelデータ
        /// </summary>
        private PixelShaderEffectElement _baseelement;

        /// <summary>
        /// Backing field for Animations. Each entry is an AnimationViewModelBase built by Parse
        /// from the model's animation list, and Parse replaces the whole collection at once rather
        /// than editing it in place.
        /// </summary>
        private ObservableCollection<PencilViewModelBase> _animations;

        /// <summary>
        /// 親
        /// </summary>
        public IBasicViewModel Parent { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="handler">コンテキストハンドラ</param>
        protected EffectViewModelBase(ContextHandlerViewModel handler)
        {
            // Kept so that every child view model this class creates, through CreateViewModel or
            // CloneBody, receives the same context handler.
            Handler = handler;
            // Starts as an empty collection so Animations is never null, even before Attach; Parse
            // later swaps in a populated collection.
            Animations = new ObservableCollection<PencilViewModelBase>();
        }

        /// <summary>
        /// 本体の設定
        /// </summary>
        /// <param name="elm">モデル</param>
        public void Attach(object elm)
        {
            // Null is rejected with ArgumentIsNull before the type test, so the error code tells a
            // missing model apart from a model of the wrong kind.
            if (elm == null)
                throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());

            // The as cast yields null for anything that is not a PixelShaderEffectElement; the
            // exception message then carries the real full type name, e.g.
            // "(PixelShaderEffectElement):System.String" when a string is passed.
            PixelShaderEffectElement targetelm = elm as PixelShaderEffectElement;
            if (targetelm == null)
            {
                throw new PhotoMovieException(BasicErrorCode.WrongArgument,
                    "(PixelShaderEffectElement):" + elm.GetType().FullName,
                    this.GetType());
            }

            // Parse is virtual, so this reaches the most-derived override, which checks the
            // concrete effect type and runs this class's Parse before or after that check,
            // depending on the subclass.
            Parse(targetelm);
        }

        /// <summary>
        /// 具象クラスの解析関数
        /// </summary>
        /// <param name="elm">モデルデータ</param>
        protected virtual void Parse(PixelShaderEffectElement elm)
        {
            // Repeated here because overrides that call base.Parse as their first step, such as
            // the mono-overlay and triple-blur view models, rely on this check to reject null
            // input.
            if (elm == null)
                throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());

            // Stored before any animation is converted, so if an animation later fails, this view
            // model already points at the new model.
            this._baseelement = elm;

            //アニメーション
            ObservableCollection<PencilViewModelBase> tmpcoll = new ObservableCollection<PencilViewModelBase>();
            foreach (IBasicModelElement basicelm in elm.Animations)
            {
                // Each model element names its own view-model class in TargetViewModel;
                // ObjectCreator builds that class with this instance's Handler.
                IBasicViewModel viewmodel = this.CreateViewModel(basicelm.TargetViewModel);
                AnimationViewModelBase anim = viewmodel as AnimationViewModelBase;
                // Only AnimationViewModelBase results are accepted; any other created type aborts
                // the whole parse with UnexpectedType.
                if (anim != null)
                {
                    // Attach on the animation runs that animation's own validation and parsing, so
                    // an error in a nested animation model surfaces from this call.
                    anim.Attach(basicelm);
                    tmpcoll.Add(anim);
                }
                else
                {
                    throw new PhotoMovieException(BasicErrorCode.UnexpectedType,
                        "(AnimationViewModelBase):" + viewmodel.GetType().FullName,
                        this.GetType());
                }
            }
            // Assigned through the property so one "Animations" change notification is raised; a
            // model with no animations yields an empty collection, not null.
            this.Animations = tmpcoll;
        }

        /// <summary>
        /// 複製作成
        /// </summary>
        /// <returns>複製品</returns>
        protected override PencilViewModelBase CloneBody()
        {
            // The model is cloned first so the copy is independent. The clone's TargetViewModel
            // then selects the class, so a derived effect clones into the same concrete view model
            // without overriding this method.
            IBasicModelElement newmodel = _baseelement.Clone();
            // Same creation path that CreateViewModel wraps, with this instance's Handler, so the
            // clone shares the original's context.
            IBasicViewModel newviewmodel = ObjectCreator.CreateViewModel(newmodel.TargetViewModel, this.Handler);
            newviewmodel.Attach(newmodel);
            // The as cast gives null if the created view model is not a PencilViewModelBase.
            return newviewmodel as PencilViewModelBase;
        }

        /// <summary>
        /// ViewModelを作る小道具
        /// </summary>
        /// <param name="viewmodelname">ViewModel名</param>
        /// <returns></returns>
        protected IBasicViewModel CreateViewModel(string viewmodelname)
        {
            // Binds creation to this instance's Handler; used by Parse for animations and by
            // EffectResourceViewModel for child effects.
            return ObjectCreator.CreateViewModel(viewmodelname, this.Handler);
        }

        /// <summary>
        /// XMLシリアライズ
        /// </summary>
        /// <param name="dest">出力先要素</param>
        /// <param name="xmldoc">XML初期化に使うためのXmlDocument</param>
        protected override void OutputBody(IXPathNavigable dest, XmlDocument xmldoc)
        {
            // Serialization is handed entirely to the model, so the output reflects model state;
            // edits to the Animations collection reach the model only when RecalcLists copies them
            // back.
            _baseelement.Output(dest, xmldoc);
        }

        /// <summary>
        /// モデルの整理
        /// </summary>
        public override void RecalcLists()
        {
            // The model list is cleared and rebuilt from the view-model collection, so view-model
            // order and membership win. With Animations holding A then B, the model ends up
            // holding exactly A's model then B's model, whatever it held before.
            _baseelement.Animations.Clear();
            foreach (PencilViewModelBase anim in Animations)
            {
                // Each animation refreshes its own model lists first, so its nested structure is
                // current before its model is added here.
                anim.RecalcLists();
                // AttachedModel is cast to IBasicModelElement; a model that does not implement
                // that interface is added as null.
                IBasicModelElement modelelm = anim.AttachedModel as IBasicModelElement;
                _baseelement.Animations.Add(modelelm);
            }
        }

        /// <summary>
        /// オブジェクト検索
        /// </summary>
        /// <param name="name">検索オブジェクト名</param>
        /// <returns>見つけたオブジェクト。なければnull</returns>
        public virtual IBasicViewModel GetViewModel(string name)
        {
            //見つかったらそいつを返す
            if (this.ObjectName == name)
                return this;

            //それ以外はここの配下を探す。
            foreach (PencilViewModelBase anim in Animations)
            {
                // Animations are searched in collection order, and each one searches its own
                // subtree, so the first match in depth-first order is returned. With two
                // animations both named "x", the earlier one wins.
                IBasicViewModel viewmodele = anim as IBasicViewModel;
                if (viewmodele != null)
                {
                    IBasicViewModel res = viewmodele.GetViewModel(name);
                    if (res != null)
                        return res;
                }
            }

            // Null means neither this effect nor any animation below it matched. The == comparison
            // on strings is ordinal, so name matching is case-sensitive.
            return null;
        }

        /// <summary>
        /// オブジェクト検索2
        /// </summary>
        /// <param name="name">検索オブジェクト名</param>
        /// <param name="prop">プロパティ名</param>
        /// <returns>見つけたオブジェクト。なければnull</returns>
        public virtual IBasicViewModel GetViewModel(string name, string prop)
        {
            //見つかったらそいつを返す
            if (this.ObjectName == name &&
                ViewModelHelper.GetPropType(this, prop) != null)
                return this;

            //それ以外はここの配下を探す。
            foreach (PencilViewModelBase anim in Animations)
            {
                // Same walk as the one-argument overload, but a node matches only if it also
                // exposes prop. When this effect has the right name but lacks the property, the
                // search continues into its animations.
                IBasicViewModel viewmodele = anim as IBasicViewModel;
                if (viewmodele != null)
                {
                    // prop is passed down so each animation applies the same name-plus-property
                    // test to itself and its subtree.
                    IBasicViewModel res = viewmodele.GetViewModel(name, prop);
                    if (res != null)
                        return res;
                }
            }

            // Null when no node in this subtree has both the name and a property that
            // ViewModelHelper.GetPropType resolves.
            return null;
        }

        /// <summary>
        /// 指定サイズを考慮して表示座標系にバウンディングボックスを与える
        /// </summary>
        /// <param name="sz">基準サイズ</param>
        /// <returns>表示時に適切に収まるサイズ</returns>
        public Size CalcSize(Size sz)
        {
            // The argument is ignored and the result is always the normalized size, e.g.
            // CalcSize(new Size(640, 480)) returns 1 x 1.
            return _normsize;
        }

        /// <summary>
        /// 指定サイズを考慮して実サイズ系にバウンディングボックスを与える
        /// </summary>
        /// <param name="sz">基準サイズ</param>
        /// <param name="canvassize">キャンバスサイズ</param>
        /// <returns>表示時に適切に収まるサイズ</returns>
        public Size CalcSize(Size sz, Size canvassize)
        {
            // Neither the base size nor the canvas size affects the result; it is the same 1 x 1
            // value as the one-argument overload.
            return _normsize;
        }

        /// <summary>
        /// キャンバス基準で見た、サイズ
        /// </summary>
        /// <returns>キャンバス基準で見たサイズ（論理値）</returns>
        public Size MyLogicalSize
        {
            get
            {
                // Also the fixed 1 x 1 value, independent of the attached model.
                return _normsize;
            }
        }

        /// <summary>
        /// アタッチされるモデルオブジェクトへのプロパティ
        /// </summary>
        public override object AttachedModel
        {
            get
            {
                // Returns the stored model, which is null until Attach has run. RecalcLists reads
                // this on each animation to rebuild the model's animation list.
                return this._baseelement;
            }
        }

        /// <summary>
        /// Context handler handed to every child view model this class creates; set once in the
        /// constructor.
        /// </summary>
        protected ContextHandlerViewModel Handler { get; set; }

        /// <summary>
        /// オブジェクト名
        /// </summary>
        public string ObjectName
        {
            get
            {
                // The name lives only on the model, and it is the value both GetViewModel
                // overloads compare against.
                return _baseelement.Name;
            }
            set
            {
                // Writes straight to the model; unlike the other setters in this class, it raises
                // no change notification.
                _baseelement.Name = value;
            }
        }

        /// <summary>
        /// 有効、無効
        /// </summary>
        [Converter(typeof(BoolConverter))]
        public bool Active
        {
            get
            {
                return this._baseelement.Active;
            }
            set
            {
                // Every setter here writes to the model first and notifies afterwards, so a
                // binding that re-reads the property on notification sees the new value.
                this._baseelement.Active = value;
                RaisePropertyChanged("Active");
            }
        }

        /// <summary>
        /// アニメーションへのアクセスプロパティ
        /// </summary>
        public ObservableCollection<PencilViewModelBase> Animations
        {
            get
            {
                return _animations;
            }
            private set
            {
                // Private setter, so only Parse replaces the collection. Outside code changes its
                // items, and those changes reach the model through RecalcLists.
                _animations = value;
                RaisePropertyChanged("Animations");
            }
        }

        /// <summary>
        /// マスクファイルの名前
        /// </summary>
        public string MaskFileName
        {
            get
            {
                return _baseelement.MaskFileName;
            }
            set
            {
                // Stored only on the model; the view model keeps no copy, so reading it back
                // always reflects the model.
                _baseelement.MaskFileName = value;
                RaisePropertyChanged("MaskFileName");
            }
        }

        /// <summary>
        /// 掛け算のバイアス値
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double BiasValue
        {
            get
            {
                return _baseelement.BiasValue;
            }
            set
            {
                // Same write-through pattern; the Converter attribute on this property names
                // DoubleConverter as its converter class.
                _baseelement.BiasValue = value;
                RaisePropertyChanged("BiasValue");
            }
        }

        /// <summary>
        /// マスクの判定の反転
        /// </summary>
        [Converter(typeof(BoolConverter))]
        public bool MaskRev
        {
            get
            {
                return _baseelement.MaskRev;
            }
            set
            {
                // Same write-through pattern as MaskFileName, with BoolConverter named as the
                // converter.
                _baseelement.MaskRev = value;
                RaisePropertyChanged("MaskRev");
            }
        }

        /// <summary>
        /// マスクのアルファを利用する
        /// </summary>
        [Converter(typeof(BoolConverter))]
        public bool MaskUseAlpha
        {
            get
            {
                return _baseelement.MaskUseAlpha;
            }
            set
            {
                // Same write-through pattern, with BoolConverter named as the converter.
                _baseelement.MaskUseAlpha = value;
                RaisePropertyChanged("MaskUseAlpha");
            }
        }

        /// <summary>
        /// 表示対象の名称を取得する
        /// </summary>
        /// <returns>対象のモデルクラス名</returns>
        public abstract string TargetModel { get; }

        /// <summary>
        /// 表示対象の名称を取得する
        /// </summary>
        /// <returns>対象のコントロールクラス名</returns>
        public abstract string TargetControl { get; }
    }

    /// <summary>
    /// Textureからつみあげるeffect
    /// </summary>
    public class EffectResourceViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Typed reference to the same object the base class stores as its model; set by Parse
        /// after the EffectResource check.
        /// </summary>
        private EffectResource _resource;
        /// <summary>
        /// Child effect view models built from the target resource's effect list; Parse fills it
        /// and ViewModels exposes it.
        /// </summary>
        private ObservableCollection<PencilViewModelBase> _viewmodels;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="handler">コンテキストハンドラ</param>
        public EffectResourceViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
            // Created here so ViewModels returns an empty collection rather than null before
            // Attach.
            _viewmodels = new ObservableCollection<PencilViewModelBase>();
        }

        /// <summary>
        /// 具象クラスの解析関数
        /// </summary>
        /// <param name="elm">モデルデータ</param>
        protected override void Parse(PixelShaderEffectElement elm)
        {
            // The null check comes before the cast so a missing model reports ArgumentIsNull and
            // not WrongArgument.
            if (elm == null)
                throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());

            // Must be an EffectResource; any other PixelShaderEffectElement is rejected with
            // WrongArgument naming its real type.
            _resource = elm as EffectResource;
            if (_resource == null)
            {
                throw new PhotoMovieException(BasicErrorCode.WrongArgument,
                    "(EffectResource):" + elm.GetType().FullName,
                    this.GetType());
            }

            // Child effects come from the resource the model points at, so a missing
            // TargetResource is reported as ArgumentIsNull with the member path in the message.
            Resource target = _resource.TargetResource;
            if (target == null)
            {
                throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull,
                    "_resource::TargetResource",
                    this.GetType());
            }

            // A resource without an "Effects" attribute is not an error; no child view models are
            // added, and only the base Parse runs.
            ResourceAttribute res = target.GetAttribute("Effects");
            if (res != null)
            {
                foreach (IBasicModelElement basiceffect in res.List)
                {
                    // List items that are not PixelShaderEffectElement are skipped silently, while
                    // a created view model of the wrong type throws.
                    PixelShaderEffectElement efe = basiceffect as PixelShaderEffectElement;
                    if (efe != null)
                    {
                        // The child's view-model class comes from its own TargetViewModel. Attach
                        // then runs that class's Parse, so a child that is itself an effect
                        // resource builds its own children recursively.
                        IBasicViewModel createdvm = CreateViewModel(efe.TargetViewModel);
                        EffectViewModelBase effectvm = createdvm as EffectViewModelBase;
                        if (effectvm != null)
                        {
                            effectvm.Attach(efe);
                            // Children are appended in list order, so ViewModels keeps the
                            // resource's effect order. Appending adds to whatever the collection
                            // already holds.
                            _viewmodels.Add(effectvm);
                        }
                        else
                        {
                            // The message reads "null" when ObjectCreator returns nothing, so a
                            // missing view model and a wrongly typed one both end here.
                            throw new PhotoMovieException(BasicErrorCode.WrongArgument,
                                "(EffectViewModelBase):" + (createdvm == null ? "null" : createdvm.GetType().FullName),
                                this.GetType());
                        }
                    }
                }
            }

            // Runs EffectViewModelBase.Parse after the children are built, storing the model and
            // building animations. A child failure therefore throws before the base class stores
            // this model.
            base.Parse(elm);
        }

        /// <summary>
        /// 具象クラスの解析関数
        /// </summary>
        /// <param name="elm">モデルデータ</param>
        /// <param name="key">キー名</param>
        protected void Parse(PixelShaderEffectElement elm, string key)
        {
            // Mirrors the one-argument Parse step for step; only the name of the list attribute
            // differs, and it is taken from key.
            if (elm == null)
                throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());

            _resource = elm as EffectResource;
            if (_resource == null)
            {
                throw new PhotoMovieException(BasicErrorCode.WrongArgument,
                    "(EffectResource):" + elm.GetType().FullName,
                    this.GetType());
            }

            Resource target = _resource.TargetResource;
            if (target == null)
            {
                throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull,
                    "_resource::TargetResource",
                    this.GetType());
            }

            // TipEffectResourceViewModel passes "TipEffects", so its children come from that
            // attribute. As above, a key the resource lacks produces no children.
            ResourceAttribute res = target.GetAttribute(key);
            if (res != null)
            {
                foreach (IBasicModelElement basiceffect in res.List)
                {
                    PixelShaderEffectElement efe = basiceffect as PixelShaderEffectElement;
                    if (efe != null)
                    {
                        IBasicViewModel createdvm = CreateViewModel(efe.TargetViewModel);
                        EffectViewModelBase effectvm = createdvm as EffectViewModelBase;
                        if (effectvm != null)
                        {
                            effectvm.Attach(efe);
                            _viewmodels.Add(effectvm);
                        }
                        else
                        {
                            throw new PhotoMovieException(BasicErrorCode.WrongArgument,
                                "(EffectViewModelBase):" + (createdvm == null ? "null" : createdvm.GetType().FullName),
                                this.GetType());
                        }
                    }
                }
            }

            // This is EffectViewModelBase.Parse called non-virtually, so a derived override that
            // routes into this method is not entered a second time.
            base.Parse(elm);
        }

        /// <summary>
        /// モデル名を返す
        /// </summary>
        public override string TargetModel
        {
            get
            {
                // Model class name; TargetControl below returns an empty string for this effect.
                return "EffectResource";
            }
        }

        /// <summary>
        /// コントロール名を返す
        /// </summary>
        public override string TargetControl
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// ViewModel
        /// </summary>
        public override ObservableCollection<PencilViewModelBase> ViewModels
        {
            get
            {
                // Exposes the child effect view models built by Parse through the base class's
                // ViewModels member.
                return _viewmodels;
            }
        }
    }

    /// <summary>
    /// Tipping用
    /// </summary>
    public class TipEffectResourceViewModel : EffectResourceViewModel
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="handler">コンテキストハンドラ</param>
        public TipEffectResourceViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// 具象クラスの解析関数
        /// </summary>
        /// <param name="elm">モデルデータ</param>
        protected override void Parse(PixelShaderEffectElement elm)
        {
            // Replaces the one-argument Parse entirely, so the "Effects" attribute is never read.
            // Children come from "TipEffects", and the base Parse still stores the model and
            // builds animations.
            Parse(elm, "TipEffects");
        }

    }

    /// <summary>
    /// 塗りつぶし用
    /// </summary>
    public class FillEffectViewModel : EffectViewModelBase
    {
        /// <summary>
        /// Typed reference to the same object the base class holds as its model, giving access to
        /// FillEffect-only fields.
        /// </summary>
        FillEffect _fill;

        /// <summary>
        /// The handler is forwarded to the base class, which uses it for child view-model creation.
        /// </summary>
        public FillEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// 具象クラスの解析関数
        /// </summary>
        /// <param name="elm">モデルデータ</param>
        protected override void Parse(PixelShaderEffectElement elm)
        {
            // Both checks run before base.Parse, so a model of the wrong type is rejected before
            // the base class stores it or builds animations.
            if (elm == null)
                throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());

            _fill = elm as FillEffect;
            if (_fill == null)
            {
                throw new PhotoMovieException(BasicErrorCode.WrongArgument,
                    "(FillEffect):" + elm.GetType().FullName,
                    this.GetType());
            }

            // The model is stored and animations are built only after both checks pass.
            base.Parse(elm);
        }


        /// <summary>
        /// モデル名を返す
        /// </summary>
        public override string TargetModel
        {
            get
            {
                // Model class name, paired with the shader control name returned by TargetControl.
                return "FillEffect";
            }
        }

        /// <summary>
        /// コントロール名を返す
        /// </summary>
        public override string TargetControl
        {
            get
            {
                return "FillPixelShader";
            }
        }


        #region UniqueProperty

        /// <summary>
        /// Written through to the typed FillEffect reference with its own change notification;
        /// ColorParameterConverter is named as the converter.
        /// </summary>
        [Converter(typeof(ColorParameterConverter))]
        public DesignColor FilterColor
        {
            get
            {
                return _fill.FilterColor;
            }
            set
            {
                _fill.FilterColor = value;
                RaisePropertyChanged("FilterColor");
            }
        }
        #endregion

    }

    /// <summary>
    /// コピー用
    /// </summary>
    public class BltEffectViewModel : EffectViewModelBase
    {

        /// <summary>
        /// Typed reference to the shared model object, used by the BltMode property.
        /// </summary>
        BltEffect _blt;

        public BltEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// 具象クラスの解析関数
        /// </summary>
        /// <param name="elm">モデルデータ</param>
        protected override void Parse(PixelShaderEffectElement elm)
        {
            // Same order as the fill effect: null and type checks come first, and only a BltEffect
            // reaches base.Parse.
            if (elm == null)
                throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());

            _blt = elm as BltEffect;
            if (_blt == null)
            {
                throw new PhotoMovieException(BasicErrorCode.WrongArgument,
                    "(BltEffect):" + elm.GetType().FullName,
                    this.GetType());
            }

            base.Parse(elm);
        }


        /// <summary>
        /// モデル名を返す
        /// </summary>
        public override string TargetModel
        {
            get
            {
                return "BltEffect";
            }
        }

        /// <summary>
        /// コントロール名を返す
        /// </summary>
        public override string TargetControl
        {
            get
            {
                return "BltPixelShader";
            }
        }


        #region UniqueProperty

        /// <summary>
        /// Enum property; the converter is EnumConverter specialized for ShaderBltMode.
        /// </summary>
        [Converter(typeof(EnumConverter<ShaderBltMode>))]
        public ShaderBltMode BltMode
        {
            get
            {
                return _blt.BltMode;
            }
            set
            {
                _blt.BltMode = value;
                RaisePropertyChanged("BltMode");
            }
        }
        #endregion
    }

    /// <summary>
    /// モノクローム用
    /// </summary>
    public class MonochromeEffectViewModel : EffectViewModelBase
    {

        /// <summary>
        /// Typed reference to the shared model object, used by the FilterColor property.
        /// </summary>
        MonochromeEffect _monochrome;

        public MonochromeEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// 具象クラスの解析関数
        /// </summary>
        /// <param name="elm">モデルデータ</param>
        protected override void Parse(PixelShaderEffectElement elm)
        {
            // The checks run before base.Parse, so a rejected model leaves the stored model and
            // animations untouched.
            if (elm == null)
                throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());

            _monochrome = elm as MonochromeEffect;
            if (_monochrome == null)
            {
                throw new PhotoMovieException(BasicErrorCode.WrongArgument,
                    "(MonochromeEffect):" + elm.GetType().FullName,
                    this.GetType());
            }

            base.Parse(elm);
        }


        /// <summary>
        /// モデル名を返す
        /// </summary>
        public override string TargetModel
        {
            get
            {
                return "MonochromeEffect";
            }
        }

        /// <summary>
        /// コントロール名を返す
        /// </summary>
        public override string TargetControl
        {
            get
            {
                return "MonochromePixelShader";
            }
        }


        #region UniqueProperty

        /// <summary>
        /// Same name and converter as the fill effect's FilterColor, but it writes to the
        /// MonochromeEffect model.
        /// </summary>
        [Converter(typeof(ColorParameterConverter))]
        public DesignColor FilterColor
        {
            get
            {
                return _monochrome.FilterColor;
            }
            set
            {
                _monochrome.FilterColor = value;
                RaisePropertyChanged("FilterColor");
            }
        }
        #endregion

    }

    /// <summary>
    /// モノクローム上塗り用
    /// </summary>
    public class MonoOverlayEffectViewModel : EffectViewModelBase
    {

        /// <summary>
        /// Typed reference to the shared model object, used by the three properties below.
        /// </summary>
        MonoOverlayEffect _monoover;

        public MonoOverlayEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// 具象クラスの解析関数
        /// </summary>
        /// <param name="elm">モデルデータ</param>
        protected override void Parse(PixelShaderEffectElement elm)
        {
            // base.Parse runs first, so its null check covers elm, and the model is stored and
            // animations are built before the type test. A model that is not a MonoOverlayEffect
            // throws only after the stored model and Animations have been replaced.
            base.Parse(elm);

            _monoover = elm as MonoOverlayEffect;
            if (_monoover == null)
            {
                throw new PhotoMovieException(BasicErrorCode.WrongArgument,
                    "(MonoOverlayEffect):" + elm.GetType().FullName,
                    this.GetType());
            }
        }


        /// <summary>
        /// モデル名を返す
        /// </summary>
        public override string TargetModel
        {
            get
            {
                return "MonoOverlayEffect";
            }
        }

        /// <summary>
        /// コントロール名を返す
        /// </summary>
        public override string TargetControl
        {
            get
            {
                return "MonoOverlayPixelShader";
            }
        }

        #region UniqueProperty

        /// <summary>
        /// Each property below writes to _monoover and raises a notification with its own name.
        /// </summary>
        [Converter(typeof(ColorParameterConverter))]
        public DesignColor FilterColor
        {
            get
            {
                return _monoover.FilterColor;
            }
            set
            {
                _monoover.FilterColor = value;
                RaisePropertyChanged("FilterColor");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double BlendLevel
        {
            get
            {
                return _monoover.BlendLevel;
            }
            set
            {
                _monoover.BlendLevel = value;
                RaisePropertyChanged("BlendLevel");
            }
        }

        /// <summary>
        /// The overlay mode uses a dedicated PixelShaderOverlayModeConverter rather than a generic
        /// enum converter.
        /// </summary>
        [Converter(typeof(PixelShaderOverlayModeConverter))]
        public PixelShaderOverlayMode OverlayMode
        {
            get
            {
                return _monoover.OverlayMode;
            }
            set
            {
                _monoover.OverlayMode = value;
                RaisePropertyChanged("OverlayMode");
            }
        }
        #endregion

    }

    /// <summary>
    /// ティルトシフト用
    /// </summary>
    public class TiltShiftEffectViewModel : EffectViewModelBase
    {

        /// <summary>
        /// Typed reference to the shared model object, used by every tilt-shift property below.
        /// </summary>
        TiltShiftEffect _tiltshift;

        public TiltShiftEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// 具象クラスの解析関数
        /// </summary>
        /// <param name="elm">モデルデータ</param>
        protected override void Parse(PixelShaderEffectElement elm)
        {
            // The checks run before base.Parse, as in the fill effect, so a wrong model type
            // changes nothing.
            if (elm == null)
                throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());

            _tiltshift = elm as TiltShiftEffect;
            if (_tiltshift == null)
            {
                throw new PhotoMovieException(BasicErrorCode.WrongArgument,
                    "(TiltShiftEffect):" + elm.GetType().FullName,
                    this.GetType());
            }

            base.Parse(elm);
        }


        /// <summary>
        /// モデル名を返す
        /// </summary>
        public override string TargetModel
        {
            get
            {
                return "TiltShiftEffect";
            }
        }

        /// <summary>
        /// コントロール名を返す
        /// </summary>
        public override string TargetControl
        {
            get
            {
                return "TiltShiftPixelShader";
            }
        }


        #region UniqueProperty

        #region プロパティ
        /// <summary>
        /// All tilt-shift properties follow the same pattern: the value is written to _tiltshift
        /// and a notification named after the property is raised. The view model does no range
        /// checking of its own.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Scale
        {
            get
            {
                return _tiltshift.Scale;
            }
            set
            {
                _tiltshift.Scale = value;
                RaisePropertyChanged("Scale");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double CenterPosition
        {
            get
            {
                return _tiltshift.CenterPosition;
            }
            set
            {
                _tiltshift.CenterPosition = value;
                RaisePropertyChanged("CenterPosition");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double FocusArea
        {
            get
            {
                return _tiltshift.FocusArea;
            }
            set
            {
                _tiltshift.FocusArea = value;
                RaisePropertyChanged("FocusArea");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double GradArea
        {
            get
            {
                return _tiltshift.GradArea;
            }
            set
            {
                _tiltshift.GradArea = value;
                RaisePropertyChanged("GradArea");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double Degree
        {
            get
            {
                return _tiltshift.Degree;
            }
            set
            {
                _tiltshift.Degree = value;
                RaisePropertyChanged("Degree");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double Saturation
        {
            get
            {
                return _tiltshift.Saturation;
            }
            set
            {
                _tiltshift.Saturation = value;
                RaisePropertyChanged("Saturation");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double HorzPosition
        {
            get
            {
                return _tiltshift.HorzPosition;
            }
            set
            {
                _tiltshift.HorzPosition = value;
                RaisePropertyChanged("HorzPosition");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double CircleRatio
        {
            get
            {
                return _tiltshift.CircleRatio;
            }
            set
            {
                _tiltshift.CircleRatio = value;
                RaisePropertyChanged("CircleRatio");
            }
        }

        /// <summary>
        /// The two enum-typed settings use their own converters, TiltShiftFocusTypeConverter and
        /// TiltShiftBlurTypeConverter, instead of DoubleConverter.
        /// </summary>
        [Converter(typeof(TiltShiftFocusTypeConverter))]
        public TiltShiftFocusType FocusType
        {
            get
            {
                return _tiltshift.FocusType;
            }
            set
            {
                _tiltshift.FocusType = value;
                RaisePropertyChanged("FocusType");
            }
        }

        [Converter(typeof(TiltShiftBlurTypeConverter))]
        public TiltShiftBlurType BlurType
        {
            get
            {
                return _tiltshift.BlurType;
            }
            set
            {
                _tiltshift.BlurType = value;
                RaisePropertyChanged("BlurType");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double ClipSize
        {
            get
            {
                return _tiltshift.ClipSize;
            }
            set
            {
                _tiltshift.ClipSize = value;
                RaisePropertyChanged("ClipSize");
            }
        }

        #endregion
        #endregion

    }

    #region ブラー系のエフェクト

    /// <summary>
    /// ブラー（汎用）用
    /// </summary>
    public class BlurEffectViewModel : EffectViewModelBase
    {

        /// <summary>
        /// Typed reference to the shared model object. Subclasses reach it only through Factor and
        /// Scale.
        /// </summary>
        BlurEffect _blur;

        public BlurEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// 具象クラスの解析関数
        /// </summary>
        /// <param name="elm">モデルデータ</param>
        protected override void Parse(PixelShaderEffectElement elm)
        {
            // Null is checked before the cast so a missing model reports ArgumentIsNull.
            if (elm == null)
                throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());

            _blur = elm as BlurEffect;
            if (_blur == null)
            {
                throw new PhotoMovieException(BasicErrorCode.WrongArgument,
                    "(BlurEffect):" + elm.GetType().FullName,
                    this.GetType());
            }

            // SoftFocusEffectViewModel and LightBloomEffectViewModel run this override as their
            // base Parse, so their models must also pass the BlurEffect check above.
            base.Parse(elm);
        }


        /// <summary>
        /// モデル名を返す
        /// </summary>
        public override string TargetModel
        {
            get
            {
                return "BlurEffect";
            }
        }

        /// <summary>
        /// コントロール名を返す
        /// </summary>
        public override string TargetControl
        {
            get
            {
                return "BlurPixelShader";
            }
        }


        #region UniqueProperty

        /// <summary>
        /// Inherited by the soft-focus and light-bloom view models, where it reads and writes the
        /// same model object through _blur.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Factor
        {
            get
            {
                return _blur.Factor;
            }
            set
            {
                _blur.Factor = value;
                RaisePropertyChanged("Factor");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double Scale
        {
            get
            {
                return _blur.Scale;
            }
            set
            {
                _blur.Scale = value;
                RaisePropertyChanged("Scale");
            }
        }
        #endregion

    }

    /// <summary>
    /// トリプルブラー用
    /// </summary>
    public class TriBlurEffectViewModel : EffectViewModelBase
    {

        /// <summary>
        /// Typed reference to the shared model object. Its name matches the blur view model's
        /// field, but the classes are unrelated siblings.
        /// </summary>
        TriBlurEffect _blur;

        public TriBlurEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// 具象クラスの解析関数
        /// </summary>
        /// <param name="elm">モデルデータ</param>
        protected override void Parse(PixelShaderEffectElement elm)
        {
            // base.Parse runs first, as in the mono-overlay effect, so a wrong model type is
            // detected only after the stored model and Animations have been replaced.
            base.Parse(elm);

            _blur = elm as TriBlurEffect;
            if (_blur == null)
            {
                throw new PhotoMovieException(BasicErrorCode.WrongArgument,
                    "(TriBlurEffect):" + elm.GetType().FullName,
                    this.GetType());
            }
        }


        /// <summary>
        /// モデル名を返す
        /// </summary>
        public override string TargetModel
        {
            get
            {
                return "TriBlurEffect";
            }
        }

        /// <summary>
        /// コントロール名を返す
        /// </summary>
        public override string TargetControl
        {
            get
            {
                return "TriBlurPixelShader";
            }
        }

        #region UniqueProperty

        /// <summary>
        /// Numbered parameters, Factor1/Factor2, Scale1/Scale2 and BlendLevel1/BlendLevel2, each
        /// written to the matching TriBlurEffect field with its own notification.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Factor1
        {
            get
            {
                return _blur.Factor1;
            }
            set
            {
                _blur.Factor1 = value;
                RaisePropertyChanged("Factor1");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double Factor2
        {
            get
            {
                return _blur.Factor2;
            }
            set
            {
                _blur.Factor2 = value;
                RaisePropertyChanged("Factor2");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double Scale1
        {
            get
            {
                return _blur.Scale1;
            }
            set
            {
                _blur.Scale1 = value;
                RaisePropertyChanged("Scale1");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double Scale2
        {
            get
            {
                return _blur.Scale2;
            }
            set
            {
                _blur.Scale2 = value;
                RaisePropertyChanged("Scale2");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double BlendLevel1
        {
            get
            {
                return _blur.BlendLevel1;
            }
            set
            {
                _blur.BlendLevel1 = value;
                RaisePropertyChanged("BlendLevel1");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double BlendLevel2
        {
            get
            {
                return _blur.BlendLevel2;
            }
            set
            {
                _blur.BlendLevel2 = value;
                RaisePropertyChanged("BlendLevel2");
            }
        }

        #endregion

    }

    /// <summary>
    /// ソフトフォーカス用
    /// </summary>
    public class SoftFocusEffectViewModel : BlurEffectViewModel
    {

        /// <summary>
        /// A further typed reference to the same model object, alongside _blur in
        /// BlurEffectViewModel and the base class's model field.
        /// </summary>
        SoftFocusEffect _softfocus;

        public SoftFocusEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// 具象クラスの解析関数
        /// </summary>
        /// <param name="elm">モデルデータ</param>
        protected override void Parse(PixelShaderEffectElement elm)
        {
            // Calls BlurEffectViewModel.Parse, which checks null and the BlurEffect type and then
            // stores the model. A model that is not a BlurEffect fails there with the
            // "(BlurEffect)" message before this class's own check is reached.
            base.Parse(elm);

            _softfocus = elm as SoftFocusEffect;
            // A failure here comes after the base parse, so the stored model and animations have
            // already been replaced.
            if (_softfocus == null)
            {
                throw new PhotoMovieException(BasicErrorCode.WrongArgument,
                    "(SoftFocusEffect):" + elm.GetType().FullName,
                    this.GetType());
            }
        }


        /// <summary>
        /// モデル名を返す
        /// </summary>
        public override string TargetModel
        {
            get
            {
                return "SoftFocusEffect";
            }
        }

        /// <summary>
        /// コントロール名を返す
        /// </summary>
        public override string TargetControl
        {
            get
            {
                return "SoftFocusPixelShader";
            }
        }

        #region UniqueProperty

        /// <summary>
        /// Added on top of the inherited Factor and Scale, which read the same model through the
        /// blur base class.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double BlendLevel
        {
            get
            {
                return _softfocus.BlendLevel;
            }
            set
            {
                _softfocus.BlendLevel = value;
                RaisePropertyChanged("BlendLevel");
            }
        }

        #endregion

    }

    /// <summary>
    /// ライトブルーム用
    /// </summary>
    public class LightBloomEffectViewModel : BlurEffectViewModel
    {

        /// <summary>
        /// Typed reference to the shared model object, used by Level and Force.
        /// </summary>
        LightBloomEffect _lightbloom;

        public LightBloomEffectViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// 具象クラスの解析関数
        /// </summary>
        /// <param name="elm">モデルデータ</param>
        protected override void Parse(PixelShaderEffectElement elm)
        {
            // Same order as the soft-focus effect: the BlurEffect check and the base parse run
            // first, then the LightBloomEffect check.
            base.Parse(elm);

            _lightbloom = elm as LightBloomEffect;
            if (_lightbloom == null)
            {
                throw new PhotoMovieException(BasicErrorCode.WrongArgument,
                    "(LightBloomEffect):" + elm.GetType().FullName,
                    this.GetType());
            }
        }


        /// <summary>
        /// モデル名を返す
        /// </summary>
        public override string TargetModel
        {
            get
            {
                return "LightBloomEffect";
            }
        }

        /// <summary>
        /// コントロール名を返す
        /// </summary>
        public override string TargetControl
        {
            get
            {
                return "LightBloomPixelShader";
            }
        }

        #region UniqueProperty

        /// <summary>
        /// Level and Force are written to the LightBloomEffect model, while Factor and Scale come
        /// from the blur base class.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Level
        {
            get
            {
                return _lightbloom.Level;
            }
            set
            {
                _lightbloom.Level = value;
                RaisePropertyChanged("Level");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double Force
        {
            get
            {
                return _lightbloom.Force;
            }
            set
            {
                _lightbloom.Force = value;
                RaisePropertyChanged("Force");
            }
        }

        #endregion

    }

    #endregion
}
