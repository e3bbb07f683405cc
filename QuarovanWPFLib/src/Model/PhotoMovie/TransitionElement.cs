
/*
 * Transition effects are model elements built on PixelShaderEffectElement, and each one holds its
 * settings as named attributes created in its constructor. The abstract TransitionElement adds a
 * Duration attribute stored as a boxed long through TimeToLongConverter, and every concrete
 * transition inherits it. Concrete classes add zero or more effect parameters: doubles through
 * CreateValueAttribute, or System.Windows.Point values through CreateObjectAttribute with
 * PointConverter. Their properties read and write these attributes directly. Each concrete class
 * also keeps a private static view-model name, which its static ViewModelCreate can change and its
 * TargetViewModel override returns, so the name is shared within one class and independent between
 * classes.
 */
namespace Quarovan.WPFLib.Model.PhotoMovie
{
    /// <summary>
    /// トランジションエフェクトの定義。
    /// </summary>
    public abstract class TransitionElement : PixelShaderEffectElement
    {
        #region Private Members

        /// <summary>
        /// Duration uses an object attribute because it is a long, while the value attributes in
        /// this document are read as doubles through Value.
        /// </summary>
        private IAttribute _duration;

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// トランジションエフェクトのコンストラクタ
        /// </summary>
        public TransitionElement()
        {
            // This runs before any subclass constructor body, so Duration is registered first on
            // every transition. The default is written as (long)0 so that TargetObject starts as a
            // boxed long: the getter's (long) cast is an unboxing conversion that needs that exact
            // type, so a boxed int 0 would throw InvalidCastException. Anything stored in this
            // attribute later must also be a boxed long.
            this._duration = this.CreateObjectAttribute("Duration", new Common.TimeToLongConverter(),
                typeof(long), (long)0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Durationプロパティを取得、設定する
        /// </summary>
        public long Duration
        {
            // A null TargetObject throws NullReferenceException when unboxed here; with the
            // constructor default, a new transition reports 0. The setter boxes a long, which
            // keeps the type the getter expects.
            get { return (long)this._duration.TargetObject; }
            set { this._duration.TargetObject = value; }
        }

        #endregion Public Properties
    }

    /// <summary>
    /// BandedSwirlTransitionを表す。
    /// </summary>
	public class BandedSwirlTransition : TransitionElement
    {
        #region Private Members

        /// <summary>
        /// Both parameters are doubles created with 4.0. SmoothSwirlGrid, SwirlGrid and Swirl
        /// create their own TwistAmount with 16.0, so the same property name starts at different
        /// values in different classes.
        /// </summary>
        private IAttribute _twistamount;
        private IAttribute _frequency;
        /// <summary>
        /// The name is private static, so it is one value for every BandedSwirlTransition; as in
        /// each class here, the default string is the class name followed by ViewModel.
        /// </summary>
        private static string _targetviewmodel = "BandedSwirlTransitionViewModel";

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// BandedSwirlTransiitonのコンストラクタ
        /// </summary>
        public BandedSwirlTransition()
        {
            // By the time this body runs, the base constructor has already registered Duration, so
            // these two attributes are added after it.
            this._twistamount = CreateValueAttribute("TwistAmount", 4.0);
            this._frequency = CreateValueAttribute("Frequency", 4.0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// TwistAmountプロパティを取得、設定する
        /// </summary>
        public double TwistAmount
        {
            get { return this._twistamount.Value; }
            set { this._twistamount.Value = value; }
        }

        /// <summary>
        /// Frequencyプロパティを取得、設定する
        /// </summary>
        public double Frequency
        {
            get { return this._frequency.Value; }
            set { this._frequency.Value = value; }
        }

        #endregion Public Properties

        /// <summary>
        /// Assigning here renames the view model for every BandedSwirlTransition at once, including
        /// instances already built, because TargetViewModel reads the field on each call. Other
        /// transitions keep their names, since each declares its own private field.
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
        /// This override returns the class-wide name; if null was assigned through ViewModelCreate,
        /// it returns null.
        /// </summary>
        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
    }

    /// <summary>
    /// BlindsTransitionを表す。
    /// </summary>
	public class BlindsTransition : TransitionElement
    {
        #region Private Members

        /// <summary>
        /// Slice is a double that defaults to 5.0; this class neither rounds it nor limits it to a
        /// positive range.
        /// </summary>
        private IAttribute _slice;
        private static string _targetviewmodel = "BlindsTransitionViewModel";

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// BlindsTransitionのコンストラクタ
        /// </summary>
        public BlindsTransition()
        {
            this._slice = CreateValueAttribute("Slice", 5.0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Sliceプロパティを取得、設定する
        /// </summary>
        public double Slice
        {
            get { return this._slice.Value; }
            set { this._slice.Value = value; }
        }

        #endregion Public Properties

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
        /// It returns BlindsTransitionViewModel unless ViewModelCreate has replaced the name for
        /// the whole class.
        /// </summary>
        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
    }

    /// <summary>
    /// BloodTransition エフェクト定義。
    /// </summary>
	public class BloodTransition : TransitionElement
    {
        #region Private Members

        /// <summary>
        /// RandomSeed is stored as a double, not an integer, and starts at 0.0. Eight other
        /// transitions here declare a field under the same RandomSeed key, each creating its own
        /// attribute.
        /// </summary>
        private IAttribute _randomseed;
        private static string _targetviewmodel = "BloodTransitionViewModel";

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// BlooddTransitionのコンストラクタ
        /// </summary>
        public BloodTransition()
        {
            this._randomseed = CreateValueAttribute("RandomSeed", 0.0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// RandomSeedプロパティを取得、設定する
        /// </summary>
        public double RandomSeed
        {
            get { return this._randomseed.Value; }
            set { this._randomseed.Value = value; }
        }

        #endregion Public Properties

        /// <summary>
        /// This class-wide setter affects BloodTransition only and does not touch any other
        /// transition's name.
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

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
    }

    /// <summary>
    /// CircleRevealTransitionを定義する。
    /// </summary>
	public class CircleRevealTransition : TransitionElement
    {
        #region Private Members

        /// <summary>
        /// FuzzyAmount defaults to 1.0 here, whereas LineRevealTransition creates its own
        /// FuzzyAmount at 0.2; the two are unrelated attributes.
        /// </summary>
        private IAttribute _fuzzyamount;
        private static string _targetviewmodel = "CircleRevealTransitionViewModel";

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// CircleRevealTransition トランジションエフェクトのクラス
        /// </summary>
        public CircleRevealTransition()
        {
            this._fuzzyamount = CreateValueAttribute("FuzzyAmount", 1.0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// FuzzyAmountプロパティを取得、設定する
        /// </summary>
        public double FuzzyAmount
        {
            get { return this._fuzzyamount.Value; }
            set { this._fuzzyamount.Value = value; }
        }

        #endregion Public Properties
        /// <summary>
        /// The value set here is what TargetViewModel returns for every CircleRevealTransition,
        /// whenever it was created.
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

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
    }

    /// <summary>
    /// CircleStretchTransitionを表す
    /// </summary>
	public class CircleStretchTransition : TransitionElement
    {
        /// <summary>
        /// CircleStretchTransition has no parameters of its own; its only attribute is the
        /// inherited Duration.
        /// </summary>
        private static string _targetviewmodel = "CircleStretchTransitionViewModel";

        #region Constructor

        /// <summary>
        /// CircleStretchTransitionのコンストラクタ
        /// </summary>
        public CircleStretchTransition()
        {
        }

        #endregion Constructor
    /// <summary>
    /// Changing this name affects CircleStretchTransition instances only, including ones already
    /// built.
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

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
}

    /// <summary>
    /// CircularBlurTransitionを表す
    /// </summary>
	public class CircularBlurTransition : TransitionElement
    {
        /// <summary>
        /// CircularBlurTransition likewise adds no attribute beyond Duration.
        /// </summary>
        private static string _targetviewmodel = "CircularBlurTransitionViewModel";

        #region Constructor

        /// <summary>
        /// CircularBlurTransitionのコンストラクタ
        /// </summary>
        public CircularBlurTransition()
        {
        }
    /// <summary>
    /// These members sit inside the Constructor region, but #region only groups lines for the
    /// editor; they are ordinary static and instance members of the class.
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

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
        #endregion Constructor
}

    /// <summary>
    /// CloudRevealTransitionの定義を表す
    /// </summary>
	public class CloudRevealTransition : TransitionElement
    {
        #region Private Members

        /// <summary>
        /// Every CloudRevealTransition instance creates its own RandomSeed attribute in its
        /// constructor, so a seed set on one instance does not carry over to another or to
        /// BloodTransition.
        /// </summary>
        private IAttribute _randomseed;
        private static string _targetviewmodel = "CloudRevealTransitionViewModel";

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// CloudRevealTransitionのコンストラクタ
        /// </summary>
        public CloudRevealTransition()
        {
            this._randomseed = CreateValueAttribute("RandomSeed", 0.0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// RandomSeedプロパティを取得、設定する
        /// </summary>
        public double RandomSeed
        {
            get { return this._randomseed.Value; }
            set { this._randomseed.Value = value; }
        }

        #endregion Public Properties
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
        /// The class-wide name is read fresh on every call, so a later ViewModelCreate assignment
        /// shows up immediately.
        /// </summary>
        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
}

    /// <summary>
    /// CrumbleTransitionを定義する。
    /// </summary>
	public class CrumbleTransition : TransitionElement
    {
        #region Private Members

        /// <summary>
        /// This is another per-instance double seed, starting at 0.0.
        /// </summary>
        private IAttribute _randomseed;
        private static string _targetviewmodel = "CrumbleTransitionViewModel";

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// CrumbleTransitionのコンストラクタ
        /// </summary>
        public CrumbleTransition()
        {
            this._randomseed = CreateValueAttribute("RandomSeed", 0.0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// RandomSeedプロパティを取得、設定する
        /// </summary>
        public double RandomSeed
        {
            get { return this._randomseed.Value; }
            set { this._randomseed.Value = value; }
        }

        #endregion Public Properties
    /// <summary>
    /// Because this is static, it can be set before any CrumbleTransition exists and then applies
    /// to every instance created later.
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

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
}

    /// <summary>
    /// DisolveTransitionを表す。
    /// </summary>
	public class DisolveTransition : TransitionElement
    {
        #region Private Members

        private IAttribute _randomseed;
        /// <summary>
        /// The default view-model string keeps the class's own spelling, with ViewModel appended.
        /// </summary>
        private static string _targetviewmodel = "DisolveTransitionViewModel";
        #endregion Private Members

        #region Constructor

        /// <summary>
        /// DisolveTransitionのコンストラクタ
        /// </summary>
        public DisolveTransition()
        {
            this._randomseed = CreateValueAttribute("RandomSeed", 0.0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// RandomSeedプロパティを取得、設定する
        /// </summary>
        public double RandomSeed
        {
            get { return this._randomseed.Value; }
            set { this._randomseed.Value = value; }
        }

        #endregion Public Properties

        /// <summary>
        /// Nothing here rejects null or an empty string; whatever is assigned is returned as-is by
        /// TargetViewModel for every DisolveTransition.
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

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
    }

    /// <summary>
    /// DropFadeTransitionを表す
    /// </summary>
	public class DropFadeTransition : TransitionElement
    {
        #region Private Members

        /// <summary>
        /// DropFadeTransition follows the seed pattern: a double RandomSeed attribute created per
        /// instance, with a default of 0.0.
        /// </summary>
        private IAttribute _randomseed;
        private static string _targetviewmodel = "DropFadeTransitionViewModel";

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// DropFadeTransitionのコンストラクタ
        /// </summary>
        public DropFadeTransition
            ()
        {
            this._randomseed = CreateValueAttribute("RandomSeed", 0.0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// RandomSeedプロパティを取得、設定する
        /// </summary>
        public double RandomSeed
        {
            get { return this._randomseed.Value; }
            set { this._randomseed.Value = value; }
        }

        #endregion Public Properties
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
        /// This override exposes the static name through the instance-level member that the base
        /// class declares.
        /// </summary>
        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
}

    /// <summary>
    /// FadeTransitionを表す
    /// </summary>
	public class FadeTransition : TransitionElement
    {
        /// <summary>
        /// FadeTransition has no parameters beyond Duration; only its type and view-model name set
        /// it apart.
        /// </summary>
        private static string _targetviewmodel = "FadeTransitionViewModel";

        #region Constructor

        /// <summary>
        /// FadeTransitionのコンストラクタ
        /// </summary>
        public FadeTransition()
        {
        }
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
        /// This is an ordinary override despite sitting in the Constructor region, and it returns
        /// FadeTransitionViewModel unless the name was changed class-wide.
        /// </summary>
        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
        #endregion Constructor
}

    /// <summary>
    /// LeastBrightTransitionを表す
    /// </summary>
	public class LeastBrightTransition : TransitionElement
    {
        /// <summary>
        /// LeastBrightTransition is parameter-free and differs from MostBrightTransition only in
        /// its type and its view-model name.
        /// </summary>
        private static string _targetviewmodel = "LeastBrightTransitionViewModel";

        #region Constructor

        /// <summary>
        /// LeastBrightTransitionのコンストラクタ
        /// </summary>
        public LeastBrightTransition()
        {
        }
    /// <summary>
    /// The setter does no validation, so the stored string is returned verbatim by TargetViewModel.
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

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
        #endregion Constructor
}

    /// <summary>
    /// LineRevealTransitionを表す
    /// </summary>
	public class LineRevealTransition : TransitionElement
    {
        #region Private Members

        /// <summary>
        /// The four attributes are one double and three System.Windows.Point values; the points go
        /// through PointConverter.
        /// </summary>
        private IAttribute _fuzzyamount;
        private IAttribute _lineorigin;
        private IAttribute _linenormal;
        private IAttribute _lineoffset;

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// LineRevealTransitionのコンストラクタ
        /// </summary>
        public LineRevealTransition()
        {
            // FuzzyAmount starts at 0.2 here. The point defaults are LineOrigin (-0.2, -0.2),
            // LineNormal (1, 1) and LineOffset (1.4, 1.4), and the getters cast TargetObject back
            // to Point.
            this._fuzzyamount = CreateValueAttribute("FuzzyAmount", 0.2);
            this._lineorigin = CreateObjectAttribute("LineOrigin", new Common.PointConverter(),
                typeof(System.Windows.Point), new System.Windows.Point(-0.2, -0.2));
            this._linenormal = CreateObjectAttribute("LineNormal", new Common.PointConverter(),
                typeof(System.Windows.Point), new System.Windows.Point(1, 1));
            this._lineoffset = CreateObjectAttribute("LineOffset", new Common.PointConverter(),
                typeof(System.Windows.Point), new System.Windows.Point(1.4, 1.4));
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// FuzzyAmountプロパティを取得、設定する
        /// </summary>
        public double FuzzyAmount
        {
            get { return this._fuzzyamount.Value; }
            set { this._fuzzyamount.Value = value; }
        }

        /// <summary>
        /// LineOriginプロパティを取得、設定する
        /// </summary>
        public System.Windows.Point LineOrigin
        {
            // Point is a struct, so a statement such as LineOrigin.X = 0 does not compile; a whole
            // new Point must be assigned through the setter for the attribute to change.
            get { return (System.Windows.Point)this._lineorigin.TargetObject; }
            set { this._lineorigin.TargetObject = value; }
        }

        /// <summary>
        /// LineNormalプロパティを取得、設定する
        /// </summary>
        public System.Windows.Point LineNormal
        {
            get { return (System.Windows.Point)this._linenormal.TargetObject; }
            set { this._linenormal.TargetObject = value; }
        }

        /// <summary>
        /// LineOffsetプロパティを取得、設定する
        /// </summary>
        public System.Windows.Point LineOffset
        {
            get { return (System.Windows.Point)this._lineoffset.TargetObject; }
            set { this._lineoffset.TargetObject = value; }
        }

        #endregion Public Properties
    /// <summary>
    /// This is declared after the properties, but static field initializers run before the class is
    /// first used, so its position has no effect on what TargetViewModel returns.
    /// </summary>
    private static string _targetviewmodel = "LineRevealTransitionViewModel";
        public static string ViewModelCreate
        {
            get {
                return _targetviewmodel;
            }
            set {
                _targetviewmodel = value;
            }
        }

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
}

    /// <summary>
    /// MostBrightTransitionを表す
    /// </summary>
	public class MostBrightTransition : TransitionElement
    {
        /// <summary>
        /// MostBrightTransition adds no attributes, so Duration is its only setting.
        /// </summary>
        private static string _targetviewmodel = "MostBrightTransitionViewModel";

        #region Constructor

        /// <summary>
        /// MostBrightTransitionのコンストラクタ
        /// </summary>
        public MostBrightTransition()
        {
        }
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
        /// This returns the one name shared by all MostBrightTransition instances.
        /// </summary>
        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
        #endregion Constructor
}

    /// <summary>
    /// PixelateInTransitionを表す
    /// </summary>
	public class PixelateInTransition : TransitionElement
    {
        /// <summary>
        /// PixelateIn, PixelateOut and Pixelate are three separate classes, none with parameters of
        /// its own, and each has its own static name.
        /// </summary>
        private static string _targetviewmodel = "PixelateInTransitionViewModel";

        #region Constructor

        /// <summary>
        /// PixelateInTransitionのコンストラクタ
        /// </summary>
        public PixelateInTransition
            ()
        {
        }
    /// <summary>
    /// Changing this name does not affect PixelateOutTransition or PixelateTransition.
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

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
        #endregion Constructor
}

    /// <summary>
    /// PixelateOutTransitionを表す
    /// </summary>
	public class PixelateOutTransition : TransitionElement
    {
        private static string _targetviewmodel = "PixelateOutTransitionViewModel";

        #region Constructor

        /// <summary>
        /// PixelateOutTransitionのコンストラクタ
        /// </summary>
        public PixelateOutTransition
            ()
        {
        }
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
        /// It returns PixelateOutTransitionViewModel unless ViewModelCreate has replaced it.
        /// </summary>
        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
        #endregion Constructor
}

    /// <summary>
    /// PixelateTransitionを表す
    /// </summary>
	public class PixelateTransition : TransitionElement
    {
        private static string _targetviewmodel = "PixelateTransitionViewModel";

        #region Constructor

        /// <summary>
        /// PixelateTransitionのコンストラクタ
        /// </summary>
        public PixelateTransition
            ()
        {
        }
    /// <summary>
    /// This class-wide setter is read by every PixelateTransition on each TargetViewModel call.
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

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
        #endregion Constructor
}

    /// <summary>
    /// RadialBlurTransitionを表す
    /// </summary>
	public class RadialBlurTransition : TransitionElement
    {
        /// <summary>
        /// RadialBlurTransition defines nothing beyond the inherited Duration.
        /// </summary>
        private static string _targetviewmodel = "RadialBlurTransitionViewModel";

        #region Constructor

        /// <summary>
        /// RadialBlurTransitionのコンストラクタ
        /// </summary>
        public RadialBlurTransition()
        {
        }
    public static string ViewModelCreate
        {
            get {
                return _targetviewmodel;
            }
            set {
                _targetviewmodel = value;
            }
        }

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
        #endregion Constructor
}

    /// <summary>
    /// RadialWiggleTransitionを表す
    /// </summary>
	public class RadialWiggleTransition : TransitionElement
    {
        #region Private Members

        /// <summary>
        /// This is another per-instance RandomSeed double, with a default of 0.0.
        /// </summary>
        private IAttribute _randomseed;
        private static string _targetviewmodel = "RadialWiggleTransitionViewModel";

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// RadialWiggleTransitionのコンストラクタ
        /// </summary>
        public RadialWiggleTransition()
        {
            this._randomseed = CreateValueAttribute("RandomSeed", 0.0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// RandomSeedプロパティを取得、設定する
        /// </summary>
        public double RandomSeed
        {
            // The seed is stored and returned as a double; this class does no conversion to an
            // integer.
            get { return this._randomseed.Value; }
            set { this._randomseed.Value = value; }

        }

        #endregion Public Properties
    public static string ViewModelCreate
        {
            get {
                return _targetviewmodel;
            }
            set {
                _targetviewmodel = value;
            }
        }

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
}

    /// <summary>
    /// RandomCircleRevealTransitionを表す。
    /// </summary>
	public class RandomCircleRevealTransition : TransitionElement
    {
        #region Private Members

        /// <summary>
        /// RandomSeed starts at 0.0 here, unlike WaterTransition's 1.0.
        /// </summary>
        private IAttribute _randomseed;
        private static string _targetviewmodel = "RandomCircleRevealTransitionViewModel";

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// RandomCircleRevealTransitionのコンストラクタ
        /// </summary>
        public RandomCircleRevealTransition()
        {
            this._randomseed = CreateValueAttribute("RandomSeed", 0.0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// RandomSeedプロパティを取得、設定する
        /// </summary>
        public double RandomSeed
        {
            get { return this._randomseed.Value; }
            set { this._randomseed.Value = value; }
        }

        #endregion Public Properties
    /// <summary>
    /// Assigning here renames the view model for every RandomCircleRevealTransition.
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

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
}

    /// <summary>
    /// RippleTransitionを表す
    /// </summary>
	public class RippleTransition : TransitionElement
    {
        /// <summary>
        /// RippleTransition has no parameters beyond Duration.
        /// </summary>
        private static string _targetviewmodel = "RippleTransitionViewModel";

        #region Constructor

        /// <summary>
        /// RippleTransitionのコンストラクタ
        /// </summary>
        public RippleTransition()
        {
        }
    public static string ViewModelCreate
        {
            get {
                return _targetviewmodel;
            }
            set {
                _targetviewmodel = value;
            }
        }

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
        #endregion Constructor
}

    /// <summary>
    /// RotateCrumbleTransitionを表す
    /// </summary>
	public class RotateCrumbleTransition : TransitionElement
    {
        #region Private Members

        /// <summary>
        /// RotateCrumbleTransition keeps its own seed attribute, separate from CrumbleTransition's,
        /// even though both use the key RandomSeed.
        /// </summary>
        private IAttribute _randomseed;
        private static string _targetviewmodel = "RotateCrumbleTransitionViewModel";

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// RotateCrumbleTransitionのコンストラクタ
        /// </summary>
        public RotateCrumbleTransition
            ()
        {
            this._randomseed = CreateValueAttribute("RandomSeed", 0.0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// RandomSeedプロパティを取得、設定する
        /// </summary>
        public double RandomSeed
        {
            get { return this._randomseed.Value; }
            set { this._randomseed.Value = value; }
        }

        #endregion Public Properties
    public static string ViewModelCreate
        {
            get {
                return _targetviewmodel;
            }
            set {
                _targetviewmodel = value;
            }
        }

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
}
    /// <summary>
    /// SaturateTransitonを表す
    /// </summary>
	public class SaturateTransiton : TransitionElement
    {
        /// <summary>
        /// The default name follows the class's own spelling, SaturateTransiton, plus ViewModel.
        /// </summary>
        private static string _targetviewmodel = "SaturateTransitonViewModel";

        #region Constructor

        /// <summary>
        /// SaturateTransitonのコンストラクタ
        /// </summary>
        public SaturateTransiton()
        {
        }
    public static string ViewModelCreate
        {
            get {
                return _targetviewmodel;
            }
            set {
                _targetviewmodel = value;
            }
        }

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
        #endregion Constructor
}
    /// <summary>
    /// ShrinkTransitionを表す
    /// </summary>
	public class ShrinkTransition : TransitionElement
    {
        /// <summary>
        /// ShrinkTransition has no parameters beyond Duration.
        /// </summary>
        private static string _targetviewmodel = "ShrinkTransitionViewModel";

        #region Constructor

        /// <summary>
        /// ShrinkTransitionのコンストラクタ
        /// </summary>
        public ShrinkTransition()
        {
        }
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
        /// This returns the current class-wide name for each instance.
        /// </summary>
        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
        #endregion Constructor
}
    /// <summary>
    /// SlideInTransitionを表す
    /// </summary>
	public class SlideInTransition : TransitionElement
    {
        #region Private Members

        /// <summary>
        /// This is a single Point attribute, and the field name follows its key, SliderAmount.
        /// </summary>
        private IAttribute _slideramount;
        private static string _targetviewmodel = "SlideInTransitionViewModel";

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// SlideInTransitionのコンストラクタ
        /// </summary>
        public SlideInTransition()
            

        {
            // The attribute is registered under the key SliderAmount while the property is named
            // SlideAmount, so any lookup of this attribute by name has to use SliderAmount. The
            // default is Point (1, 0).
            this._slideramount = CreateObjectAttribute("SliderAmount", new Common.PointConverter(),
                typeof(System.Windows.Point), new System.Windows.Point(1, 0));
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// SlideAmountプロパティを取得、設定する
        /// </summary>
        public System.Windows.Point SlideAmount
        {
            // The getter unboxes TargetObject to Point. Because this is a struct-typed property, X
            // or Y cannot be assigned in place, so a new Point must be set.
            get { return (System.Windows.Point)this._slideramount.TargetObject; }
            set { this._slideramount.TargetObject = value; }
        }

        #endregion Public Properties
    public static string ViewModelCreate
        {
            get {
                return _targetviewmodel;
            }
            set {
                _targetviewmodel = value;
            }
        }

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
}

    /// <summary>
    /// SmoothSwirlGridTransitionを表す
    /// </summary>
	public class SmoothSwirlGridTransition : TransitionElement
    {
        #region Private Members

        /// <summary>
        /// TwistAmount defaults to 16.0 here, as in SwirlGrid and Swirl, compared with 4.0 in
        /// BandedSwirlTransition.
        /// </summary>
        private IAttribute _twistamount;
        private static string _targetviewmodel = "SmoothSwirlGridTransitionViewModel";

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// SmoothSwirlGridTransitionのコンストラクタ
        /// </summary>
        public SmoothSwirlGridTransition()
            
        {
            this._twistamount = CreateValueAttribute("TwistAmount", 16.0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// TwistAmountプロパティを取得、設定する
        /// </summary>
        public double TwistAmount
        {
            get { return this._twistamount.Value; }
            set { this._twistamount.Value = value; }
        }

        #endregion Public Properties
    /// <summary>
    /// Setting this renames the view model for SmoothSwirlGridTransition only, not for
    /// SwirlGridTransition.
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

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
}

    /// <summary>
    /// SwirlGridTransitionを表す
    /// </summary>
	public class SwirlGridTransition : TransitionElement
    {
        #region Private Members

        /// <summary>
        /// SwirlGridTransition has its own TwistAmount attribute per instance, unrelated to
        /// SmoothSwirlGridTransition's despite the same key and default.
        /// </summary>
        private IAttribute _twistamount;
        private static string _targetviewmodel = "SwirlGridTransitionViewModel";

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// SwirlGridTransitionのコンストラクタ
        /// </summary>
        public SwirlGridTransition
            ()
        {
            this._twistamount = CreateValueAttribute("TwistAmount", 16.0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// TwistAmountプロパティを取得、設定する
        /// </summary>
        public double TwistAmount
        {
            get { return this._twistamount.Value; }
            set { this._twistamount.Value = value; }
        }

        #endregion Public Properties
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
        /// This returns SwirlGridTransitionViewModel unless changed class-wide.
        /// </summary>
        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
}

    /// <summary>
    /// SwirlTransitionを表す
    /// </summary>
	public class SwirlTransition : TransitionElement
    {
        #region Private Members

        /// <summary>
        /// SwirlTransition has a single double parameter, also created with 16.0.
        /// </summary>
        private IAttribute _twistamount;
        private static string _targetviewmodel = "SwirlTransitionViewModel";  

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// SwirlTransitionのコンストラクタ
        /// </summary>
        public SwirlTransition
            ()
        {
            this._twistamount = CreateValueAttribute("TwistAmount", 16.0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// TwistAmountプロパティを取得、設定する
        /// </summary>
        public double TwistAmount
        {
            get { return this._twistamount.Value; }
            set { this._twistamount.Value = value; }
        }

        #endregion Public Properties
    /// <summary>
    /// This static setter is shared by every SwirlTransition, so one assignment changes them all.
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

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
}

    /// <summary>
    /// WaterTransitionを表す
    /// </summary>
	public class WaterTransition : TransitionElement
    {
        #region Private Members

        /// <summary>
        /// This uses the same RandomSeed key as the other seeded transitions, but it is created
        /// with 1.0 rather than 0.0.
        /// </summary>
        private IAttribute _randomseed;
        private static string _targetviewmodel = "WaterTransitionViewModel";

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// WaterTransitionのコンストラクタ
        /// </summary>
        public WaterTransition()
        {
            this._randomseed = CreateValueAttribute("RandomSeed", 1.0);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// RandomSeedプロパティを取得、設定する
        /// </summary>
        public double RandomSeed
        {
            get { return this._randomseed.Value; }
            set { this._randomseed.Value = value; }
        }

        #endregion Public Properties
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
        /// This returns the class-wide name, read on every call.
        /// </summary>
        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
}

    /// <summary>
    /// WaveTransitionを表す
    /// </summary>
	public class WaveTransition : TransitionElement
    {
        /// <summary>
        /// WaveTransition adds no attributes of its own; Duration is inherited.
        /// </summary>
        private static string _targetviewmodel = "WaveTransitionViewModel";

        #region Constructor

        /// <summary>
        /// WaveTransitionのコンストラクタ
        /// </summary>
        public WaveTransition()
        {
        }
    /// <summary>
    /// Changing this name affects WaveTransition instances only, including existing ones.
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

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
        #endregion Constructor
}
}
