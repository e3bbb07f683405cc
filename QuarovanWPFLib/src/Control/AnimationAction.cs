/*
 * Base class for one animation of an element's value, running from BeginTime to BeginTime +
 * Duration. Each time setting is either an absolute tick count or a rate of a span the caller
 * passes in, and ToTime resolves it on every call. GetProgress turns a time into a clamped 0..1
 * ratio and applies the bound easing function. Subclasses implement CalcValue and can use Lerp
 * with that ratio. Initialize binds the dependency properties to a view model, and Dispose clears
 * those bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.ViewModels.PhotoMovie;

namespace Quarovan.WPFLib.Control
{
    /// <summary>
    /// アニメーション1つ分の基本クラス
    /// BeginTimeからDurationの間でFromからToへ値を変えます。時刻は割合指定(TimeRate)なら親のアニメーション長の割合です。
    /// </summary>
    public abstract class AnimationAction : DependencyObject, IDisposable
    {
        /// <summary>
        /// このアニメーションを持つ要素
        /// </summary>
        public IBasicChildControl Parent { get; set; }
        /// <summary>
        /// 登録先のハンドラーと登録名(RemoveAnimationで使用)
        /// </summary>
        public AnimationHandler TargetHandler { get; set; }
        public string TargetAttachedName { get; set; }

        public string TargetName
        {
            get { return (string)GetValue(TargetNameProperty); }
            set { SetValue(TargetNameProperty, value); }
        }

        public bool Active
        {
            get { return (bool)GetValue(ActiveProperty); }
            set { SetValue(ActiveProperty, value); }
        }

        public AnimationTimeParameter BeginTime
        {
            get { return (AnimationTimeParameter)GetValue(BeginTimeProperty); }
            set { SetValue(BeginTimeProperty, value); }
        }

        public AnimationTimeParameter Duration
        {
            get { return (AnimationTimeParameter)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public IEasingFunctionViewModel EasingFunction
        {
            get { return (IEasingFunctionViewModel)GetValue(EasingFunctionProperty); }
            set { SetValue(EasingFunctionProperty, value); }
        }

        /// <summary>
        /// ViewModelと結合します
        /// </summary>
        public void Initialize(object model)
        {
            DataBinding(model);
        }

        /// <summary>
        /// Virtual so that subclasses can bind their own properties; an override that skips the
        /// base call leaves these five unbound.
        /// </summary>
        protected virtual void DataBinding(object source)
        {
            BasicChildControlBase.DoBind(this, TargetNameProperty, source);
            BasicChildControlBase.DoBind(this, ActiveProperty, source);
            BasicChildControlBase.DoBind(this, BeginTimeProperty, source);
            BasicChildControlBase.DoBind(this, DurationProperty, source);
            BasicChildControlBase.DoBind(this, EasingFunctionProperty, source);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes every binding on this object, including bindings added by subclasses, so
                // the view model no longer updates it.
                BindingOperations.ClearAllBindings(this);
            }
        }

        #region Time
        /// <summary>
        /// 時刻指定を実時間にします(割合ならspanの割合)
        /// </summary>
        protected static long ToTime(AnimationTimeParameter param, long span)
        {
            // A rate scales the span and is truncated to whole ticks: a rate of 0.25 on 80,000,000
            // ticks (8 s) gives 20,000,000 ticks (2 s).
            return param.IsTimeRate ? (long)(span * param.TimeRate) : param.TimeValue;
        }

        public long GetBeginTime(long span)
        {
            return ToTime(BeginTime, span);
        }

        public long GetEndTime(long span)
        {
            // Begin and duration are resolved against the same span, so a begin of 2 s and a
            // duration of 4 s end at 6 s.
            return GetBeginTime(span) + ToTime(Duration, span);
        }

        /// <summary>
        /// 進行率(0～1、開始前は0、終了後は1)。イージングがあれば掛けます
        /// </summary>
        protected virtual double GetProgress(long time, long span)
        {
            long duration = ToTime(Duration, span);
            // A zero or negative duration gives 1 at every time, so such an animation always shows
            // its end value. A begin of 2 s, a duration of 4 s and a time of 3 s give 0.25.
            double ratio = duration <= 0 ? 1.0 : (double)(time - GetBeginTime(span)) / duration;
            // Clamping happens before easing, and the eased value is not clamped again.
            ratio = Math.Max(0.0, Math.Min(1.0, ratio));
            if (EasingFunction != null)
            {
                ratio = Ease(ratio);
            }
            return ratio;
        }

        private double Ease(double ratio)
        {
            // Func is read on every call, so a change to the bound EasingFunction takes effect on
            // the next call.
            return EasingFunction.Func.Ease(ratio);
        }

        protected static double Lerp(double from, double to, double ratio)
        {
            // Not clamped; a ratio of 0.5 between 10 and 20 gives 15.
            return from + (to - from) * ratio;
        }

        /// <summary>
        /// 時刻timeの値(spanは割合指定の基準になる長さ)
        /// </summary>
        public abstract object CalcValue(object baseValue, long time, long span);
        #endregion

        #region DependencyProperty
        public static readonly DependencyProperty TargetNameProperty =
            DependencyProperty.Register("TargetName", typeof(string), typeof(AnimationAction), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ActiveProperty =
            DependencyProperty.Register("Active", typeof(bool), typeof(AnimationAction), new PropertyMetadata(true));

        public static readonly DependencyProperty BeginTimeProperty =
            DependencyProperty.Register("BeginTime", typeof(AnimationTimeParameter), typeof(AnimationAction), new PropertyMetadata(AnimationTimeParameter.Default));

        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(AnimationTimeParameter), typeof(AnimationAction), new PropertyMetadata(AnimationTimeParameter.Default));

        public static readonly DependencyProperty EasingFunctionProperty =
            DependencyProperty.Register("EasingFunction", typeof(IEasingFunctionViewModel), typeof(AnimationAction), new PropertyMetadata(null));
        #endregion
    }
}
