/*
 * Text-formatter model elements keep their settings as named attributes that each constructor
 * creates. Numeric settings use CreateValueAttribute with a default double. Enum settings use
 * CreateObjectAttribute with a converter, the enum type and a default member. Most public
 * properties read and write straight through their attribute and cast TargetObject back to the
 * enum on read. The Prev* and Post* properties are different: they forward to two FormatterAction
 * objects that CreateAction creates and also hands to the inherited PrevAction and PostAction.
 * Each concrete class keeps its view-model name in a static field, so ViewModelCreate changes what
 * TargetViewModel returns for every instance of that class.
 */
using Microsoft.Practices.Prism.ViewModel;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
    /// <summary>
    /// テキストフォーマッターのベース。このクラスは直接利用されず、具体的なクラスで継承され使用される。
    /// </summary>
    public abstract class TextFormatterElementBase : StageHandleElementBase
    {
        #region Private Members

        /// <summary>
        /// Each backing attribute is assigned once in the constructor, and the property wrappers
        /// below never replace it, so every wrapper depends on the constructor having run.
        /// </summary>
        private IAttribute _inneranimetionbeginposition;
        private IAttribute _inneranimetionduration;
        private IAttribute _randkey;
        private IAttribute _wordpitchhorz;
        private IAttribute _wordpitchvert;
        private IAttribute _appendrunning;
        private IAttribute _runningpitch;
        private IAttribute _pickuptype;
        private IAttribute _linepickuptype;
        private IAttribute _delaytype;
        private IAttribute _delayparam;
        private IAttribute _animationtype;
        /// <summary>
        /// These are typed references to the same objects placed in PrevAction and PostAction, so
        /// the Prev* and Post* properties can reach FormatterAction members without a cast; both
        /// are assigned only in CreateAction and are null until it runs.
        /// </summary>
        private FormatterAction _myprevaction;
        private FormatterAction _mypostaction;

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected TextFormatterElementBase()
        {
            // Value attributes start at 0.0 or 1.0 here and are read back as doubles through
            // Value, so the matching properties need no cast.
            this._randkey = this.CreateValueAttribute("RandKey", 0.0);
            this._wordpitchhorz = this.CreateValueAttribute("WordPitchHorz", 1.0);
            this._wordpitchvert = this.CreateValueAttribute("WordPitchVert", 1.0);
            this._appendrunning = this.CreateValueAttribute("AppendRunning", 0.0);
            this._runningpitch = this.CreateValueAttribute("RunningPitch", 1.0);
            // Enum settings are stored as objects. The getter later unboxes TargetObject with a
            // cast to this same enum type, so the stored value must be a boxed TextPickupType; any
            // other boxed type throws InvalidCastException, and null throws
            // NullReferenceException.
            this._pickuptype = this.CreateObjectAttribute("PickupType", new TextPickupTypeConverter(),
                typeof(TextPickupType), TextPickupType.Forward);
            this._linepickuptype = this.CreateObjectAttribute("LinePickupType", new TextPickupTypeConverter(),
                typeof(TextPickupType), TextPickupType.Forward);
            // Overwrap here is the same default that SimpleMultiLineFormatter uses for its three
            // line delay types.
            this._delaytype = this.CreateObjectAttribute("DelayType", new TextDelayTypeConverter(),
                typeof(TextDelayType), TextDelayType.Overwrap);
            // DelayParam starts at 1.0; the numeric value attributes in this class take any
            // double, since nothing here checks a range.
            this._delayparam = this.CreateValueAttribute("DelayParam", 1.0);
            this._animationtype = this.CreateObjectAttribute("AnimationType", new TextAnimationTypeConverter(),
                typeof(TextAnimationType), TextAnimationType.Letter);
            this._inneranimetionbeginposition = this.CreateValueAttribute("InnerAnimationBeginPosition", 0.0);
            this._inneranimetionduration = this.CreateValueAttribute("InnerAnimationDuration", 1.0);
        }

        #endregion Constructor

        #region Protected Methods

        /// <summary>
        /// Actionを作る。
        /// </summary>
        protected override void CreateAction()
        {
            // The chained assignment puts one new FormatterAction both in the inherited PrevAction
            // and in _myprevaction, so PrevType and the other Prev* setters edit the very object
            // the base class holds. Calling CreateAction again replaces both objects, and settings
            // made on the old ones are no longer reachable through these properties.
            PrevAction = this._myprevaction = new FormatterAction();
            // The post phase uses the same pairing: PostAction and _mypostaction point to one
            // object.
            PostAction = this._mypostaction = new FormatterAction();
        }

        #endregion Protected Methods

        #region Public Properties

        /// <summary>
        /// プレフォーマットタイプを取得、設定する
        /// </summary>
        public TextPickupType PrevType
        {
            // The Prev* properties keep no state of their own. They read and write _myprevaction,
            // so using them before CreateAction has assigned it throws NullReferenceException.
            get { return this._myprevaction.PickupType; }
            set { this._myprevaction.PickupType = value; }
        }

        /// <summary>
        /// プレフォーマットラインタイプを取得、設定する
        /// </summary>
        public TextPickupType PrevLineType
        {
            get { return this._myprevaction.LinePickupType; }
            set { this._myprevaction.LinePickupType = value; }
        }

        /// <summary>
        /// プレフォーマットディレイタイプを取得、設定する
        /// </summary>
        public TextDelayType PrevDelayType
        {
            get { return this._myprevaction.DelayType; }
            set { this._myprevaction.DelayType = value; }
        }

        /// <summary>
        /// プレフォーマットディレイパラメータを取得、設定する
        /// </summary>
        public double PrevDelayParam
        {
            // The delay parameter is passed to the prev action unchanged, with no range check at
            // this level.
            get { return this._myprevaction.DelayParam; }
            set { this._myprevaction.DelayParam = value; }
        }

        /// <summary>
        /// プレフォーマットアニメーションタイプを取得、設定する
        /// </summary>
        public TextAnimationType PrevAnimationType
        {
            get { return this._myprevaction.AnimationType; }
            set { this._myprevaction.AnimationType = value; }
        }

        /// <summary>
        /// ポストフォーマットタイプを取得、設定する
        /// </summary>
        public TextPickupType PostType
        {
            // The Post* properties mirror the Prev* ones against _mypostaction, with the same
            // requirement that CreateAction has run first.
            get { return this._mypostaction.PickupType; }
            set { this._mypostaction.PickupType = value; }
        }

        /// <summary>
        /// ポストフォーマットラインタイプを取得、設定する
        /// </summary>
        public TextPickupType PostLineType
        {
            get { return this._mypostaction.LinePickupType; }
            set { this._mypostaction.LinePickupType = value; }
        }

        /// <summary>
        /// ポストフォーマットディレイタイプを取得、設定する
        /// </summary>
        public TextDelayType PostDelayType
        {
            get { return this._mypostaction.DelayType; }
            set { this._mypostaction.DelayType = value; }
        }

        /// <summary>
        /// ポストフォーマットディレイパラメータを取得、設定する
        /// </summary>
        public double PostDelayParam
        {
            get { return this._mypostaction.DelayParam; }
            set { this._mypostaction.DelayParam = value; }
        }

        /// <summary>
        /// ポストフォーマットアニメーションタイプを取得、設定する
        /// </summary>
        public TextAnimationType PostAnimationType
        {
            get { return this._mypostaction.AnimationType; }
            set { this._mypostaction.AnimationType = value; }
        }

        /// <summary>
        /// RandomKeyプロパティを取得、設定する
        /// </summary>
        public double RandKey
        {
            // Until a setter is called, each numeric wrapper yields the default passed in the
            // constructor, for example RandKey 0.0 and WordPitchHorz 1.0.
            get { return this._randkey.Value; }
            set { this._randkey.Value = value; }
        }

        /// <summary>
        /// WordPitchHorzプロパティを取得、設定する
        /// </summary>
        public double WordPitchHorz
        {
            get { return this._wordpitchhorz.Value; }
            set { this._wordpitchhorz.Value = value; }
        }

        /// <summary>
        /// WordPitchVertプロパティを取得、設定する
        /// </summary>
        public double WordPitchVert
        {
            get { return this._wordpitchvert.Value; }
            set { this._wordpitchvert.Value = value; }
        }

        /// <summary>
        /// AppendRunningプロパティを取得、設定する
        /// </summary>
        public double AppendRunning
        {
            get { return this._appendrunning.Value; }
            set { this._appendrunning.Value = value; }
        }

        /// <summary>
        /// RunningPitchプロパティを取得、設定する
        /// </summary>
        public double RunningPitch
        {
            get { return this._runningpitch.Value; }
            set { this._runningpitch.Value = value; }
        }

        /// <summary>
        /// PickupTypeプロパティを取得、設定する
        /// </summary>
        public TextPickupType PickupType
        {
            // PickupType and LinePickupType are separate attributes, although both hold
            // TextPickupType and both start at Forward, so setting one leaves the other as it was.
            get { return (TextPickupType)this._pickuptype.TargetObject; }
            set { this._pickuptype.TargetObject = value; }
        }

        /// <summary>
        /// LinePickupTypeプロパティを取得、設定する
        /// </summary>
        public TextPickupType LinePickupType
        {
            get { return (TextPickupType)this._linepickuptype.TargetObject; }
            set { this._linepickuptype.TargetObject = value; }
        }

        /// <summary>
        /// DelayTypeプロパティを取得、設定する
        /// </summary>
        public TextDelayType DelayType
        {
            // The unboxing cast here must match the typeof(TextDelayType) given when the attribute
            // was created.
            get { return (TextDelayType)this._delaytype.TargetObject; }
            set { this._delaytype.TargetObject = value; }
        }

        /// <summary>
        /// DelayParamプロパティを取得、設定する
        /// </summary>
        public double DelayParam
        {
            get { return this._delayparam.Value; }
            set { this._delayparam.Value = value; }
        }

        /// <summary>
        /// AnimationTypeプロパティを取得、設定する
        /// </summary>
        public TextAnimationType AnimationType
        {
            // The default is TextAnimationType.Letter; as with the other enum wrappers, storing a
            // different boxed type makes this getter throw.
            get { return (TextAnimationType)this._animationtype.TargetObject; }
            set { this._animationtype.TargetObject = value; }
        }

        /// <summary>
        /// InnerAnimationBeginPositionプロパティを取得、設定する
        /// </summary>
        public double InnerAnimationBeginPosition
        {
            get { return this._inneranimetionbeginposition.Value; }
            set { this._inneranimetionbeginposition.Value = value; }
        }

        /// <summary>
        /// InnerAnimationDurationプロパティを取得、設定する
        /// </summary>
        public double InnerAnimationDuration
        {
            get { return this._inneranimetionduration.Value; }
            set { this._inneranimetionduration.Value = value; }
        }

        #endregion Public Properties
    }

    /// <summary>
    /// シングルライン書式を表す。
    /// </summary>
    public class SingleLineFormatter : TextFormatterElementBase
    {
        /// <summary>
        /// The field is static, so one name is shared by every SingleLineFormatter, and
        /// TargetViewModel reports whatever is current.
        /// </summary>
        private static string _targetviewmodel = "SingleLineFormatterViewModel";
        #region Constructor

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public SingleLineFormatter
            ()
        {
        }

        #endregion Constructor

        /// <summary>
        /// The static setter renames the view model for all SingleLineFormatter instances at once,
        /// including ones already created, because TargetViewModel reads the field on each call;
        /// assigning null makes TargetViewModel return null.
        /// </summary>
        public static string ViewModelCreate
        {
            get {
                return _targetviewmodel;
            }
            set {
                _targetviewmodel = value;
            }
        }

        /// <summary>
        /// This override returns the class-wide name rather than a per-instance value.
        /// </summary>
        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
    }

    /// <summary>
    /// マルチライン書式を表す。
    /// </summary>
    public class SimpleMultiLineFormatter : TextFormatterElementBase
    {
        #region Private Members

        /// <summary>
        /// There are nine extra attributes: a type, a delay type and a delay parameter for each of
        /// the line, prev-line and post-line phases. They are added on top of the inherited
        /// formatter attributes.
        /// </summary>
        private IAttribute _lineanimationtype;
        private IAttribute _linedelaytype;
        private IAttribute _linedelayparam;
        private IAttribute _prevlineanimationtype;
        private IAttribute _prevlinedelaytype;
        private IAttribute _prevlinedelayparam;
        private IAttribute _postlineanimationtype;
        private IAttribute _postlinedelaytype;
        private IAttribute _postlinedelayparam;

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// テキストのフォーマットを行うためのクラスのコンストラクタ。
        /// </summary>
        public SimpleMultiLineFormatter()
        {
            // The *LineAnimationType attributes are built with TextPickupTypeConverter and
            // typeof(TextPickupType), so their properties are TextPickupType and start at None,
            // unlike the inherited PickupType, which starts at Forward.
            this._prevlineanimationtype = this.CreateObjectAttribute("PrevLineAnimationType", new TextPickupTypeConverter(),
                typeof(TextPickupType), TextPickupType.None);
            this._prevlinedelaytype = this.CreateObjectAttribute("PrevLineDelayType", new TextDelayTypeConverter(),
                typeof(TextDelayType), TextDelayType.Overwrap);
            // The line delay parameters default to 1.0 and the line delay types to Overwrap, the
            // same as the inherited DelayParam and DelayType.
            this._prevlinedelayparam = this.CreateValueAttribute("PrevLineDelayParam", 1.0);
            this._postlineanimationtype = this.CreateObjectAttribute("PostLineAnimationType", new TextPickupTypeConverter(),
                typeof(TextPickupType), TextPickupType.None);
            this._postlinedelaytype = this.CreateObjectAttribute("PostLineDelayType", new TextDelayTypeConverter(),
                typeof(TextDelayType), TextDelayType.Overwrap);
            this._postlinedelayparam = this.CreateValueAttribute("PostLineDelayParam", 1.0);
            // The base constructor has already run by this point, so the inherited attributes
            // exist before these line attributes are added.
            this._lineanimationtype = this.CreateObjectAttribute("LineAnimationType", new TextPickupTypeConverter(),
                typeof(TextPickupType), TextPickupType.None);
            this._linedelaytype = this.CreateObjectAttribute("LineDelayType", new TextDelayTypeConverter(),
                typeof(TextDelayType), TextDelayType.Overwrap);
            this._linedelayparam = this.CreateValueAttribute("LineDelayParam", 1.0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// LineAnimationTypeプロパティを取得、設定する
        /// </summary>
        public TextPickupType LineAnimationType
        {
            // The getter unboxes TargetObject as TextPickupType, so any other type stored in this
            // attribute makes the read throw.
            get { return (TextPickupType)this._lineanimationtype.TargetObject; }
            set { this._lineanimationtype.TargetObject = value; }
        }

        /// <summary>
        /// LineDelayTypeプロパティを取得、設定する
        /// </summary>
        public TextDelayType LineDelayType
        {
            get { return (TextDelayType)this._linedelaytype.TargetObject; }
            set { this._linedelaytype.TargetObject = value; }
        }

        /// <summary>
        /// LineDelayParamプロパティを取得、設定する
        /// </summary>
        public double LineDelayParam
        {
            get { return this._linedelayparam.Value; }
            set { this._linedelayparam.Value = value; }
        }

        /// <summary>
        /// PrevLineAnimationTypeプロパティを取得、設定する
        /// </summary>
        public TextPickupType PrevLineAnimationType
        {
            // The prev-line settings are attributes on this element and are separate from the
            // inherited PrevLineType, which lives on the prev FormatterAction; changing one does
            // not change the other.
            get { return (TextPickupType)this._prevlineanimationtype.TargetObject; }
            set { this._prevlineanimationtype.TargetObject = value; }
        }

        /// <summary>
        /// PrevLineDelayTypeプロパティを取得、設定する
        /// </summary>
        public TextDelayType PrevLineDelayType
        {
            get { return (TextDelayType)this._prevlinedelaytype.TargetObject; }
            set { this._prevlinedelaytype.TargetObject = value; }
        }

        /// <summary>
        /// PrevLineDelayParamプロパティを取得、設定する
        /// </summary>
        public double PrevLineDelayParam
        {
            get { return this._prevlinedelayparam.Value; }
            set { this._prevlinedelayparam.Value = value; }
        }

        /// <summary>
        /// PostLineAnimationTypeプロパティを取得、設定する
        /// </summary>
        public TextPickupType PostLineAnimationType
        {
            // Likewise, the post-line attributes are independent of PostLineType on the post
            // FormatterAction.
            get { return (TextPickupType)this._postlineanimationtype.TargetObject; }
            set { this._postlineanimationtype.TargetObject = value; }
        }

        /// <summary>
        /// PostLineDelayTypeプロパティを取得、設定する
        /// </summary>
        public TextDelayType PostLineDelayType
        {
            get { return (TextDelayType)this._postlinedelaytype.TargetObject; }
            set { this._postlinedelaytype.TargetObject = value; }
        }

        /// <summary>
        /// PostLineDelayParamプロパティを取得、設定する
        /// </summary>
        public double PostLineDelayParam
        {
            get { return this._postlinedelayparam.Value; }
            set { this._postlinedelayparam.Value = value; }
        }
        /// <summary>
        /// This private static field is separate from SingleLineFormatter's field of the same name,
        /// so setting one class's ViewModelCreate leaves the other's name unchanged.
        /// </summary>
        private static string _targetviewmodel = "SimpleMultiLineFormatterViewModel";
        #endregion Public Properties

        /// <summary>
        /// The setter changes the name for every SimpleMultiLineFormatter, existing and future.
        /// </summary>
        public static string ViewModelCreate
        {
            get {
                return _targetviewmodel;
            }
            set {
                _targetviewmodel = value;
            }
        }

        /// <summary>
        /// This override returns the current class-wide name on each call.
        /// </summary>
        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
}
}
