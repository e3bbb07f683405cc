/*
 * Defines the concrete animation actions that AnimationControler chooses between; each one turns a
 * time and a span into a value for one property type. Every class reads its progress from the
 * virtual GetProgress of the base AnimationAction. Some subclasses bend that progress with a power
 * ease or a KeySpline by overriding GetProgress. CalcValue then either switches from From to To
 * once progress reaches 1.0, or passes From, To and the progress to Lerp. Each DataBinding
 * override binds its own properties one-way to same-named properties of the source and then calls
 * the base, so inherited properties are bound as well.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Control
{
    /// <summary>
    /// 終了までFrom、終了後はTo
    /// </summary>
    public class BoolAnimationAction : AnimationAction
    {
        public bool From
        {
            get { return (bool)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public bool To
        {
            get { return (bool)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        /// <summary>
        /// Binds From and To to source properties with exactly these names before delegating to the
        /// base. A source without such properties leaves the values that were set directly.
        /// </summary>
        protected override void DataBinding(object source)
        {
            BasicChildControlBase.DoBind(this, FromProperty, source);
            BasicChildControlBase.DoBind(this, ToProperty, source);
            base.DataBinding(source);
        }

        /// <summary>
        /// There is no intermediate state: any progress below 1.0 yields From, and the value
        /// changes to To only when progress reaches 1.0.
        /// </summary>
        public override object CalcValue(object baseValue, long time, long span)
        {
            return GetProgress(time, span) < 1.0 ? From : To;
        }

        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(bool), typeof(BoolAnimationAction), new PropertyMetadata(false));
        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(bool), typeof(BoolAnimationAction), new PropertyMetadata(false));
    }

    /// <summary>
    /// 終了までFrom、終了後はTo
    /// </summary>
    public class VisibilityAnimationAction : AnimationAction
    {
        public Visibility From
        {
            get { return (Visibility)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public Visibility To
        {
            get { return (Visibility)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        protected override void DataBinding(object source)
        {
            BasicChildControlBase.DoBind(this, FromProperty, source);
            BasicChildControlBase.DoBind(this, ToProperty, source);
            base.DataBinding(source);
        }

        /// <summary>
        /// Uses the same step rule as the bool action. For example, From Visible and To Collapsed
        /// stays Visible for the whole span and turns Collapsed once progress reaches 1.0.
        /// </summary>
        public override object CalcValue(object baseValue, long time, long span)
        {
            return GetProgress(time, span) < 1.0 ? From : To;
        }

        /// <summary>
        /// Both ends default to Visible, so an action that sets only To stays Visible until
        /// progress reaches 1.0.
        /// </summary>
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(Visibility), typeof(VisibilityAnimationAction), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(Visibility), typeof(VisibilityAnimationAction), new PropertyMetadata(Visibility.Visible));
    }

    /// <summary>
    /// FromからToへの直線補間(イージングがあれば掛ける)
    /// </summary>
    public class DoubleAnimationAction : AnimationAction
    {
        public double From
        {
            get { return (double)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public double To
        {
            get { return (double)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        protected override void DataBinding(object source)
        {
            BasicChildControlBase.DoBind(this, FromProperty, source);
            BasicChildControlBase.DoBind(this, ToProperty, source);
            base.DataBinding(source);
        }

        /// <summary>
        /// Progress comes from the virtual GetProgress, so the power and spline subclasses change
        /// the curve here without touching how From and To are blended.
        /// </summary>
        public override object CalcValue(object baseValue, long time, long span)
        {
            return Lerp(From, To, GetProgress(time, span));
        }

        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(double), typeof(DoubleAnimationAction), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(double), typeof(DoubleAnimationAction), new PropertyMetadata(0.0));
    }

    /// <summary>
    /// べき乗イージング(Power、EasingMode)付きの補間
    /// </summary>
    public class PowerDoubleAnimationAction : DoubleAnimationAction
    {
        public double Power
        {
            get { return (double)GetValue(PowerProperty); }
            set { SetValue(PowerProperty, value); }
        }

        public EasingMode EasingMode
        {
            get { return (EasingMode)GetValue(EasingModeProperty); }
            set { SetValue(EasingModeProperty, value); }
        }

        protected override void DataBinding(object source)
        {
            BasicChildControlBase.DoBind(this, PowerProperty, source);
            BasicChildControlBase.DoBind(this, EasingModeProperty, source);
            base.DataBinding(source);
        }

        /// <summary>
        /// Builds a new WPF PowerEase on every call from the current Power and EasingMode, then
        /// eases the base progress. With the defaults (Power 2, EaseOut), a progress of 0.5 becomes
        /// 1 - (1 - 0.5)^2 = 0.75, so the value moves fast at first and slows near To.
        /// </summary>
        protected override double GetProgress(long time, long span)
        {
            return new PowerEase() { Power = Power, EasingMode = EasingMode }.Ease(base.GetProgress(time, span));
        }

        /// <summary>
        /// When markup sets neither property, these defaults of 2.0 and EaseOut give a quadratic
        /// slow-down toward To.
        /// </summary>
        public static readonly DependencyProperty PowerProperty =
            DependencyProperty.Register("Power", typeof(double), typeof(PowerDoubleAnimationAction), new PropertyMetadata(2.0));
        public static readonly DependencyProperty EasingModeProperty =
            DependencyProperty.Register("EasingMode", typeof(EasingMode), typeof(PowerDoubleAnimationAction), new PropertyMetadata(EasingMode.EaseOut));
    }

    /// <summary>
    /// 期間中、FromとToの間の乱数値(同じ時刻なら毎回同じ値、終了後は終了時刻の値)
    /// </summary>
    public class RandomDoubleAnimationAction : DoubleAnimationAction
    {
        /// <summary>
        /// Does not call GetProgress, so power or spline settings of other classes never apply
        /// here. The ratio handed to Lerp is a pseudo-random number seeded from the time, so
        /// evaluating the same time twice gives the same value and a frame does not flicker.
        /// </summary>
        public override object CalcValue(object baseValue, long time, long span)
        {
            // Clamping to the end time keeps the value fixed after the action ends: every later
            // time reuses the seed of the end time.
            long end = GetEndTime(span);
            // 1ミリ秒(10000)ごとに乱数を変える
            Random random = new Random((int)(Math.Min(time, end) / TimeSpan.TicksPerMillisecond));
            // NextDouble returns a value in [0, 1), so the ratio passed to Lerp never reaches 1.0
            // exactly.
            return Lerp(From, To, random.NextDouble());
        }
    }

    /// <summary>
    /// 要素ごとの直線補間(要素数はFromに合わせる)
    /// </summary>
    public class DoubleArrayAnimationAction : AnimationAction
    {
        public double[] From
        {
            get { return (double[])GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public double[] To
        {
            get { return (double[])GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        protected override void DataBinding(object source)
        {
            BasicChildControlBase.DoBind(this, FromProperty, source);
            BasicChildControlBase.DoBind(this, ToProperty, source);
            base.DataBinding(source);
        }

        /// <summary>
        /// The result always has From.Length elements. Indexes that To does not cover keep From's
        /// value, and surplus To elements are ignored. For example, From {0, 10, 20} and To {100,
        /// 110} blend the first two elements through Lerp and leave 20 unchanged.
        /// </summary>
        public override object CalcValue(object baseValue, long time, long span)
        {
            double ratio = GetProgress(time, span);
            // A fresh array is allocated on every call, so the returned array is never the From or
            // To instance itself.
            double[] ret = new double[From.Length];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = i < To.Length ? Lerp(From[i], To[i], ratio) : From[i];
            }
            return ret;
        }

        /// <summary>
        /// Both ends default to an empty array, so an action with nothing set yields an empty
        /// result.
        /// </summary>
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(double[]), typeof(DoubleArrayAnimationAction), new PropertyMetadata(new double[0]));
        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(double[]), typeof(DoubleArrayAnimationAction), new PropertyMetadata(new double[0]));
    }

    /// <summary>
    /// X、Yの直線補間
    /// </summary>
    public class PointAnimationAction : AnimationAction
    {
        public Point From
        {
            get { return (Point)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public Point To
        {
            get { return (Point)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        protected override void DataBinding(object source)
        {
            BasicChildControlBase.DoBind(this, FromProperty, source);
            BasicChildControlBase.DoBind(this, ToProperty, source);
            base.DataBinding(source);
        }

        public override object CalcValue(object baseValue, long time, long span)
        {
            // One progress value drives both X and Y through Lerp, so the two coordinates reach
            // their To values at the same moment.
            double ratio = GetProgress(time, span);
            return new Point(Lerp(From.X, To.X, ratio), Lerp(From.Y, To.Y, ratio));
        }

        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(Point), typeof(PointAnimationAction), new PropertyMetadata(new Point()));
        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(Point), typeof(PointAnimationAction), new PropertyMetadata(new Point()));
    }

    /// <summary>
    /// スプライン(KeySpline)で進行率を曲げたdouble補間
    /// </summary>
    public class SplineDoubleAnimationAction : DoubleAnimationAction
    {
        public KeySpline Spline
        {
            get { return (KeySpline)GetValue(SplineProperty); }
            set { SetValue(SplineProperty, value); }
        }

        protected override void DataBinding(object source)
        {
            BasicChildControlBase.DoBind(this, SplineProperty, source);
            base.DataBinding(source);
        }

        /// <summary>
        /// Passes the base progress through Spline, so CalcValue inherited from
        /// DoubleAnimationAction blends along the curve.
        /// </summary>
        protected override double GetProgress(long time, long span)
        {
            return SplineProgress(Spline, base.GetProgress(time, span));
        }

        /// <summary>
        /// Shared by the spline double, point and colour actions. Without a Spline the progress
        /// passes through unchanged; otherwise KeySpline.GetSplineProgress maps it along the cubic
        /// Bezier whose ends are fixed at (0,0) and (1,1).
        /// </summary>
        internal static double SplineProgress(KeySpline spline, double ratio)
        {
            return spline == null ? ratio : spline.GetSplineProgress(ratio);
        }

        public static readonly DependencyProperty SplineProperty =
            DependencyProperty.Register("Spline", typeof(KeySpline), typeof(SplineDoubleAnimationAction), new PropertyMetadata(null));
    }

    /// <summary>
    /// スプライン(KeySpline)で進行率を曲げたPoint補間
    /// </summary>
    public class SplinePointAnimationAction : PointAnimationAction
    {
        public KeySpline Spline
        {
            get { return (KeySpline)GetValue(SplineProperty); }
            set { SetValue(SplineProperty, value); }
        }

        protected override void DataBinding(object source)
        {
            BasicChildControlBase.DoBind(this, SplineProperty, source);
            base.DataBinding(source);
        }

        /// <summary>
        /// Reuses the shared helper, so a spline point action and a spline double action bend
        /// progress the same way for the same KeySpline.
        /// </summary>
        protected override double GetProgress(long time, long span)
        {
            return SplineDoubleAnimationAction.SplineProgress(Spline, base.GetProgress(time, span));
        }

        public static readonly DependencyProperty SplineProperty =
            DependencyProperty.Register("Spline", typeof(KeySpline), typeof(SplinePointAnimationAction), new PropertyMetadata(null));
    }

    /// <summary>
    /// スプライン(KeySpline)で進行率を曲げた色(RGBA)の補間
    /// </summary>
    public class SplineColorAnimationAction : AnimationAction
    {
        public DesignColor From
        {
            get { return (DesignColor)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public DesignColor To
        {
            get { return (DesignColor)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        public KeySpline Spline
        {
            get { return (KeySpline)GetValue(SplineProperty); }
            set { SetValue(SplineProperty, value); }
        }

        protected override void DataBinding(object source)
        {
            BasicChildControlBase.DoBind(this, FromProperty, source);
            BasicChildControlBase.DoBind(this, ToProperty, source);
            BasicChildControlBase.DoBind(this, SplineProperty, source);
            base.DataBinding(source);
        }

        public override object CalcValue(object baseValue, long time, long span)
        {
            // Unlike the other spline actions, this class applies the spline inside CalcValue
            // rather than by overriding GetProgress. A subclass that overrides GetProgress would
            // therefore have its result bent by the spline afterwards.
            double ratio = SplineDoubleAnimationAction.SplineProgress(Spline, GetProgress(time, span));
            // All four channels use one ratio, so hue and opacity change together; a new
            // DesignColor is returned on each call.
            return new DesignColor()
            {
                Red = Lerp(From.Red, To.Red, ratio),
                Green = Lerp(From.Green, To.Green, ratio),
                Blue = Lerp(From.Blue, To.Blue, ratio),
                Alpha = Lerp(From.Alpha, To.Alpha, ratio),
            };
        }

        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(DesignColor), typeof(SplineColorAnimationAction), new PropertyMetadata(DesignColor.Blank));
        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(DesignColor), typeof(SplineColorAnimationAction), new PropertyMetadata(DesignColor.Blank));
        public static readonly DependencyProperty SplineProperty =
            DependencyProperty.Register("Spline", typeof(KeySpline), typeof(SplineColorAnimationAction), new PropertyMetadata(null));
    }

    /// <summary>
    /// 文字列。Converter(IStringAniamtionConverterの型名)があればそれで途中を作り、無ければ終了までFrom、終了後はTo
    /// </summary>
    public class StringAnimationAction : AnimationAction
    {
        /// <summary>
        /// Holds the instance built from the Converter type name in OnChangedConverter. While it is
        /// null, CalcValue falls back to the From/To switch.
        /// </summary>
        private IStringAniamtionConverter _converter;

        public string From
        {
            get { return (string)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public string To
        {
            get { return (string)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        public string Converter
        {
            get { return (string)GetValue(ConverterProperty); }
            set { SetValue(ConverterProperty, value); }
        }

        protected override void DataBinding(object source)
        {
            BasicChildControlBase.DoBind(this, FromProperty, source);
            BasicChildControlBase.DoBind(this, ToProperty, source);
            BasicChildControlBase.DoBind(this, ConverterProperty, source);
            base.DataBinding(source);
        }

        public override object CalcValue(object baseValue, long time, long span)
        {
            double ratio = GetProgress(time, span);
            // When a converter exists it produces the whole string, including the value at
            // progress 1.0, so To appears only if the converter returns it.
            if (_converter != null)
            {
                return _converter.Convert(From, To, ratio);
            }
            return ratio < 1.0 ? From : To;
        }

        /// <summary>
        /// Runs only when Converter actually changes, so with the default empty string no instance
        /// exists until a non-empty name is set or bound. A null or empty name clears the
        /// converter. If ObjectCreator.CreateInstance returns something that is not an
        /// IStringAniamtionConverter, the as cast also leaves it null.
        /// </summary>
        private static void OnChangedConverter(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            StringAnimationAction action = depend as StringAnimationAction;
            string name = args.NewValue as string;
            action._converter = string.IsNullOrEmpty(name) ? null
                : ObjectCreator.CreateInstance(name, typeof(IStringAniamtionConverter), CreateType.Animation) as IStringAniamtionConverter;
        }

        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(string), typeof(StringAnimationAction), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(string), typeof(StringAnimationAction), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ConverterProperty =
            DependencyProperty.Register("Converter", typeof(string), typeof(StringAnimationAction), new PropertyMetadata(string.Empty, OnChangedConverter));
    }

    /// <summary>
    /// 位置(Value)の直線補間。端の指定(Edge)は終了までFrom、終了後はTo
    /// </summary>
    public class ScrollAnimationAction : AnimationAction
    {
        public ValueEdgeParamater From
        {
            get { return (ValueEdgeParamater)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public ValueEdgeParamater To
        {
            get { return (ValueEdgeParamater)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        protected override void DataBinding(object source)
        {
            BasicChildControlBase.DoBind(this, FromProperty, source);
            BasicChildControlBase.DoBind(this, ToProperty, source);
            base.DataBinding(source);
        }

        public override object CalcValue(object baseValue, long time, long span)
        {
            double ratio = GetProgress(time, span);
            // Only Value is interpolated and then passed through ScrollValue. Edge is never
            // blended: it switches from From.Edge to To.Edge when progress reaches 1.0.
            return new ValueEdgeParamater(ScrollValue(Lerp(From.Value, To.Value, ratio)), ratio < 1.0 ? From.Edge : To.Edge);
        }

        /// <summary>
        /// Hook that lets subclasses snap the interpolated position; the base returns it unchanged.
        /// </summary>
        protected virtual double ScrollValue(double value)
        {
            return value;
        }

        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(ValueEdgeParamater), typeof(ScrollAnimationAction), new PropertyMetadata(ValueEdgeParamater.Default));
        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(ValueEdgeParamater), typeof(ScrollAnimationAction), new PropertyMetadata(ValueEdgeParamater.Default));
    }

    /// <summary>
    /// ブロック(単語)単位で進むスクロール: 位置を整数に切り捨てます
    /// </summary>
    public class WordBlockScrollAnimationAction : ScrollAnimationAction
    {
        /// <summary>
        /// Rounds down to a whole block. For example, 3.9 becomes 3, so the position stays on block
        /// 3 until the interpolated value reaches 4, and -0.5 becomes -1.
        /// </summary>
        protected override double ScrollValue(double value)
        {
            return Math.Floor(value);
        }
    }
}
