/*
 * Base class for child elements that sit in a parent chain and expose animatable dependency
 * properties. Setting a view model as DataContext calls the virtual DataBinding, where subclasses
 * bind their properties to same-named view-model properties through the static Bind helpers. Time,
 * duration and loop settings fall back to the parent's values, so a tree of controls shares one
 * clock unless a node overrides them. The public property getters return the value at
 * AnimationTime through the AnimationHandler. Changes to the Animations, PixelShaderEffects and
 * Matrixs collections are tracked so that animations are rebuilt, and redraw requests travel
 * toward the root through DoUpdate.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Data;
using Quarovan.WPFLib.Behavior;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.ViewModels;

namespace Quarovan.WPFLib.Control
{
    /// <summary>
    /// 子要素コントロールの基本クラス
    /// ViewModelとのバインディング、共通のプロパティ、時間とアニメーションを扱います。
    /// </summary>
    public abstract class BasicChildControlBase : DependencyObject, IBasicChildControl, IDisposable
    {
        private object _datacontext;

        protected BasicChildControlBase()
        {
            // Created here because every animated getter, such as Active or Width, reads through
            // this handler. After Dispose it is null, and those getters can no longer be used.
            AnimationHandle = new AnimationHandler(this);
        }

        #region Binding
        /// <summary>
        /// エフェクト生成(Initializerが設定)
        /// </summary>
        public static PixelShaderCreateDelegate PixelShaderObjectCreateDelegate { get; set; }
        /// <summary>
        /// 行列生成(Initializerが設定)
        /// </summary>
        public static MatrixCreateDelegate MatrixObjectCreateDelegate { get; set; }

        /// <summary>
        /// sourceの同名プロパティをtargetのdpへ結合します(ソース→ターゲット)
        /// </summary>
        public static void DoBind(DependencyObject target, DependencyProperty dp, object source)
        {
            Bind(target, dp, source, dp.Name, BindingMode.OneWay);
        }

        /// <summary>
        /// Like DoBind but TwoWay, so writes to this control's property also flow back to the
        /// same-named view-model property.
        /// </summary>
        public static void DoBindTwoWay(DependencyObject target, DependencyProperty dp, object source)
        {
            Bind(target, dp, source, dp.Name, BindingMode.TwoWay);
        }

        /// <summary>
        /// The control only pushes values to the view model; the source value is never read into
        /// the control.
        /// </summary>
        public static void DoBindOneWayToSource(DependencyObject target, DependencyProperty dp, object source)
        {
            Bind(target, dp, source, dp.Name, BindingMode.OneWayToSource);
        }

        /// <summary>
        /// SetBinding replaces any binding already on dp. Calling a bind helper again for the same
        /// property, for example after DataContext changes, rebinds it to the new source instead of
        /// stacking a second binding.
        /// </summary>
        private static void Bind(DependencyObject target, DependencyProperty dp, object source, string path, BindingMode mode)
        {
            Binding binding = new Binding(path);
            binding.Source = source;
            binding.Mode = mode;
            BindingOperations.SetBinding(target, dp, binding);
        }

        protected void DoBind(DependencyProperty dp)
        {
            // Reads DataContext at the moment of the call, so a later DataContext change takes
            // effect only through the next DataBinding run.
            DoBind(this, dp, DataContext);
        }

        /// <summary>
        /// DataContextのpathで結合します(例 "ActiveEffects")
        /// </summary>
        protected void DoBind(DependencyProperty dp, string path)
        {
            Bind(this, dp, DataContext, path, BindingMode.OneWay);
        }

        protected void DoBind(DependencyProperty dp, object source)
        {
            DoBind(this, dp, source);
        }

        protected void DoBindTwoWay(DependencyProperty dp)
        {
            DoBindTwoWay(this, dp, DataContext);
        }

        protected void DoBindOneWayToSource(DependencyProperty dp)
        {
            DoBindOneWayToSource(this, dp, DataContext);
        }

        /// <summary>
        /// ViewModel。設定するとDataBindingが呼ばれます(Parentは先に設定すること)
        /// </summary>
        public object DataContext
        {
            get { return _datacontext; }
            set
            {
                // Every assignment reruns DataBinding, even for the same object or null, and the
                // bindings it sets are replaced each time.
                _datacontext = value;
                DataBinding();
            }
        }

        protected virtual void DataBinding()
        {
        }

        /// <summary>
        /// コレクションの差し替え時に変更通知を付け替えます
        /// </summary>
        protected void ResetCollectionChangeEvents(DependencyPropertyChangedEventArgs args, NotifyCollectionChangedEventHandler handler)
        {
            // Detaching from the old collection stops a replaced collection from still calling
            // back into this control. Either side may be null or not observable, and is then
            // skipped.
            INotifyCollectionChanged old = args.OldValue as INotifyCollectionChanged;
            if (old != null)
            {
                old.CollectionChanged -= handler;
            }
            INotifyCollectionChanged cur = args.NewValue as INotifyCollectionChanged;
            if (cur != null)
            {
                cur.CollectionChanged += handler;
            }
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true, detaches the three collection handlers from whichever collections
        /// are current and disposes the animation handler. With false, nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Animations != null)
                {
                    Animations.CollectionChanged -= Animations_CollectionChanged;
                }
                if (PixelShaderEffects != null)
                {
                    PixelShaderEffects.CollectionChanged -= PixelShaderEffects_CollectionChanged;
                }
                if (Matrixs != null)
                {
                    Matrixs.CollectionChanged -= Matrixs_CollectionChanged;
                }
                if (AnimationHandle != null)
                {
                    AnimationHandle.Dispose();
                    AnimationHandle = null;
                }
            }
        }
        #endregion

        #region Property
        /// <summary>
        /// 親(シーン、キャンバス、要素など。ルートはnull)
        /// </summary>
        public DependencyObject Parent { get; set; }

        /// <summary>
        /// Only a parent that is itself a BasicChildControlBase takes part in time, loop,
        /// dirty-flag and update propagation. Any other DependencyObject parent makes this control
        /// behave like a root.
        /// </summary>
        private BasicChildControlBase ParentControl
        {
            get { return Parent as BasicChildControlBase; }
        }

        public string ObjectName
        {
            get { return (string)GetValue(ObjectNameProperty); }
            set { SetValue(ObjectNameProperty, value); }
        }

        public bool Active
        {
            // Reads the animated value at AnimationTime, while the setter writes the plain
            // dependency-property value. Reading back right after a write can therefore return a
            // different value if an animation applies; the same holds for the getters below that
            // use GetAnimateValue.
            get { return (bool)GetAnimateValue(ActiveProperty); }
            set { SetValue(ActiveProperty, value); }
        }

        public double Width
        {
            get { return (double)GetAnimateValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetAnimateValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        public double LeftPos
        {
            get { return (double)GetAnimateValue(LeftPosProperty); }
            set { SetValue(LeftPosProperty, value); }
        }

        public double TopPos
        {
            get { return (double)GetAnimateValue(TopPosProperty); }
            set { SetValue(TopPosProperty, value); }
        }

        public Visibility Visibility
        {
            get { return (Visibility)GetAnimateValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public ObservableCollection<PencilViewModelBase> PixelShaderEffects
        {
            get { return (ObservableCollection<PencilViewModelBase>)GetValue(PixelShaderEffectsProperty); }
            set { SetValue(PixelShaderEffectsProperty, value); }
        }

        public ObservableCollection<PencilViewModelBase> Matrixs
        {
            get { return (ObservableCollection<PencilViewModelBase>)GetValue(MatrixsProperty); }
            set { SetValue(MatrixsProperty, value); }
        }

        public ObservableCollection<PencilViewModelBase> Animations
        {
            get { return (ObservableCollection<PencilViewModelBase>)GetValue(AnimationsProperty); }
            set { SetValue(AnimationsProperty, value); }
        }

        public AnimationLoopType AnimationLoop
        {
            get { return (AnimationLoopType)GetValue(AnimationLoopProperty); }
            set { SetValue(AnimationLoopProperty, value); }
        }

        public int AnimationLoopCount
        {
            get { return (int)GetValue(AnimationLoopCountProperty); }
            set { SetValue(AnimationLoopCountProperty, value); }
        }

        public long AnimationLoopTime
        {
            get { return (long)GetValue(AnimationLoopTimeProperty); }
            set { SetValue(AnimationLoopTimeProperty, value); }
        }
        #endregion

        #region Time
        /// <summary>
        /// 親から見た現在時刻(既定は親の時刻)。書き込んだ時刻は、親の時刻を書き戻すまで保ちます
        /// </summary>
        public virtual long CurrentTime
        {
            // A stored time wins. Otherwise the parent's CurrentTime is used, and a root with no
            // stored time reports 0.
            get { return _currenttime ?? (ParentControl == null ? 0 : ParentControl.CurrentTime); }
            // Writing the parent's current time clears the override so the control follows the
            // parent again. With the parent at 5000, setting 5000 stores null, while setting 3000
            // pins this control to 3000 even as the parent moves on. A root has no parent, so
            // every write is stored.
            protected set { _currenttime = ParentControl != null && value == ParentControl.CurrentTime ? (long?)null : value; }
        }
        private long? _currenttime;

        /// <summary>
        /// 表示期間(既定は親の内容の長さ)
        /// </summary>
        public virtual long Duration
        {
            // The base setter is empty, so only a subclass that overrides Duration can give a
            // control its own length. Otherwise it is the parent's ContentsDuration, or 0 at the
            // root.
            get { return ParentControl == null ? 0 : ParentControl.ContentsDuration; }
            protected set { }
        }

        /// <summary>
        /// 子要素に与える内容の長さ
        /// </summary>
        public virtual long ContentsDuration
        {
            // Defaults to Duration, so children get the same length unless a subclass reports a
            // different content length.
            get { return Duration; }
        }

        /// <summary>
        /// アニメーションの時刻(既定はCurrentTime)
        /// </summary>
        public virtual long AnimationTime
        {
            get { return CurrentTime; }
            protected set { }
        }

        /// <summary>
        /// アニメーションの長さ(割合指定の時刻の基準、既定はDuration)
        /// </summary>
        public virtual long AnimationDuration
        {
            // AnimationControler divides this by the loop count in Loop mode, so overriding it
            // also changes the length of each cycle.
            get { return Duration; }
            protected set { }
        }

        private bool IsInheritLoop
        {
            // Inherit takes effect only when a parent control exists. At a root, Inherit is
            // reported as is, together with the local count and time, and AnimationControler then
            // does no looping because it handles only the four loop types.
            get { return AnimationLoop == AnimationLoopType.Inherit && ParentControl != null; }
        }

        public virtual AnimationLoopType ActiveAnimationLoop
        {
            get { return IsInheritLoop ? ParentControl.ActiveAnimationLoop : AnimationLoop; }
        }

        public virtual int ActiveAnimationLoopCount
        {
            get { return IsInheritLoop ? ParentControl.ActiveAnimationLoopCount : AnimationLoopCount; }
        }

        public virtual long ActiveAnimationLoopTime
        {
            get { return IsInheritLoop ? ParentControl.ActiveAnimationLoopTime : AnimationLoopTime; }
        }

        public virtual long AnimationTimeByStage(PlayStage stage)
        {
            // In this base class, every stage-specific variant ignores the stage and returns the
            // general value.
            return AnimationTime;
        }

        public virtual long AnimationDurationByStage(PlayStage stage)
        {
            return AnimationDuration;
        }

        public virtual AnimationLoopType ActiveAnimationLoopByStage(PlayStage stage)
        {
            return ActiveAnimationLoop;
        }

        public virtual int ActiveAnimationLoopCountByStage(PlayStage stage)
        {
            return ActiveAnimationLoopCount;
        }

        public virtual long ActiveAnimationLoopTimeByStage(PlayStage stage)
        {
            return ActiveAnimationLoopTime;
        }
        #endregion

        #region Animation
        protected AnimationHandler AnimationHandle { get; private set; }

        /// <summary>
        /// アニメーションの作り直しが必要か。立てると親にも伝わります
        /// </summary>
        public bool AnimationDirty
        {
            get { return _animationdirty; }
            // Only setting true climbs the chain, so marking one control dirty marks every
            // ancestor control. Setting false clears this control alone.
            set
            {
                _animationdirty = value;
                if (value && ParentControl != null)
                {
                    ParentControl.AnimationDirty = true;
                }
            }
        }
        private bool _animationdirty;

        public virtual object GetAnimateValue(DependencyProperty dp)
        {
            return GetAnimateValue(dp, AnimationTime);
        }

        public virtual object GetAnimateValue(DependencyProperty dp, long time)
        {
            return AnimationHandle.GetAnimateValue(dp, time);
        }

        public virtual void AddAnimation(string name, AnimationAction add)
        {
            AnimationHandle.AddAnimation(name, add);
        }

        public virtual void RemoveAnimation(string name, AnimationAction remove)
        {
            AnimationHandle.RemoveAnimation(name, remove);
        }

        /// <summary>
        /// "子要素名.プロパティ名"を辿って、プロパティを持つコントロールとプロパティ名を返します
        /// </summary>
        public string GetAnimationTarget(string name, out IBasicChildControl target)
        {
            // For example, "Title.Width" searches a child named Title and asks it for "Width".
            // Deeper names such as "A.B.Width" recurse one segment per level, and a name with no
            // dot belongs to this control.
            int pos = name.IndexOf('.');
            if (pos < 0)
            {
                target = this;
                return name;
            }
            IBasicChildControl child = SearchChildObject(name.Substring(0, pos));
            if (child == null)
            {
                // When the child is missing, target is null and the remaining name is returned
                // whole. The base SearchChildObject always returns null, so a dotted name resolves
                // only in subclasses that override it.
                target = null;
                return name;
            }
            return child.GetAnimationTarget(name.Substring(pos + 1), out target);
        }

        protected virtual IBasicChildControl SearchChildObject(string name)
        {
            return null;
        }

        public virtual void RecalcAnimation()
        {
            // Rebuilds from the whole Animations collection only when dirty, then clears the field
            // directly; this resets the flag without touching ancestors.
            if (AnimationDirty)
            {
                AnimationHandle.Recreate(Animations);
                _animationdirty = false;
            }
        }

        private static void OnChangedAnimations(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            BasicChildControlBase control = depend as BasicChildControlBase;
            if (control == null)
            {
                return;
            }
            // A new collection moves the change handler from the old collection to the new one,
            // then everything is rebuilt as a Reset. A null collection is also passed to Recreate.
            control.ResetCollectionChangeEvents(args, control.Animations_CollectionChanged);
            control.RecreateAnimations(NotifyCollectionChangedAction.Reset, null, null);
        }

        private void Animations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            RecreateAnimations(args.Action, args.OldItems, args.NewItems);
        }

        private void RecreateAnimations(NotifyCollectionChangedAction action, IList olditems, IList newitems)
        {
            // Replace both adds the new items and removes the old ones. Move changes nothing in
            // the handler but still requests a redraw. Only CommonException is caught and
            // reported, which also skips DoUpdate; other exceptions reach whoever changed the
            // collection.
            try
            {
                if (action == NotifyCollectionChangedAction.Reset)
                {
                    AnimationHandle.Recreate(Animations);
                }
                if (action == NotifyCollectionChangedAction.Add || action == NotifyCollectionChangedAction.Replace)
                {
                    AnimationHandle.AddAnimation(newitems);
                }
                if (action == NotifyCollectionChangedAction.Remove || action == NotifyCollectionChangedAction.Replace)
                {
                    AnimationHandle.RemoveAnimation(olditems);
                }
                DoUpdate();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }

        /// <summary>
        /// Called whenever the effects or matrix collection is replaced or changed. The base does
        /// nothing, so subclasses rebuild their own effects and matrices here.
        /// </summary>
        protected virtual void RecreatePixelShaderEffects()
        {
        }

        protected virtual void RecreateMatrixs()
        {
        }

        private static void OnChangedPixelShaderEffects(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            BasicChildControlBase control = depend as BasicChildControlBase;
            if (control == null)
            {
                return;
            }
            control.ResetCollectionChangeEvents(args, control.PixelShaderEffects_CollectionChanged);
            control.RecreatePixelShaderEffects();
        }

        private void PixelShaderEffects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            RecreatePixelShaderEffects();
        }

        private static void OnChangedMatrixs(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            BasicChildControlBase control = depend as BasicChildControlBase;
            if (control == null)
            {
                return;
            }
            control.ResetCollectionChangeEvents(args, control.Matrixs_CollectionChanged);
            control.RecreateMatrixs();
        }

        private void Matrixs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            RecreateMatrixs();
        }
        #endregion

        #region IBasicChildControl
        /// <summary>
        /// 再描画の要求を親へ伝えます
        /// </summary>
        public virtual void DoUpdate()
        {
            // The request climbs until it reaches a control without a BasicChildControlBase
            // parent. In this base class that root ignores it, so a redraw happens only where a
            // subclass overrides DoUpdate.
            if (ParentControl != null)
            {
                ParentControl.DoUpdate();
            }
        }

        public virtual void StandBy(StandByControlParam param)
        {
        }

        public virtual void ReleaseResource(StandByControlParam param)
        {
        }

        /// <summary>
        /// 名前のプロパティの現在値(なければnull)
        /// </summary>
        public virtual object ActualValueGetter(string propname)
        {
            return ViewModelHelper.GetPropValue(this, propname);
        }

        public virtual object GetControl(string name)
        {
            // Matches the exact ObjectName only. This base class has no children to search, so any
            // other name yields null.
            return ObjectName == name ? this : null;
        }
        #endregion

        #region DependencyProperty
        public static readonly DependencyProperty ObjectNameProperty =
            DependencyProperty.Register("ObjectName", typeof(string), typeof(BasicChildControlBase),
                new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty ActiveProperty =
            DependencyProperty.Register("Active", typeof(bool), typeof(BasicChildControlBase),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Width and Height default to 1.0 and positions to 0.0. Values read through the getters
        /// above may differ from these once animations apply.
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(double), typeof(BasicChildControlBase),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(double), typeof(BasicChildControlBase),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty LeftPosProperty =
            DependencyProperty.Register("LeftPos", typeof(double), typeof(BasicChildControlBase),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty TopPosProperty =
            DependencyProperty.Register("TopPos", typeof(double), typeof(BasicChildControlBase),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(BasicChildControlBase),
                new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty PixelShaderEffectsProperty =
            DependencyProperty.Register("PixelShaderEffects", typeof(ObservableCollection<PencilViewModelBase>), typeof(BasicChildControlBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnChangedPixelShaderEffects));

        public static readonly DependencyProperty MatrixsProperty =
            DependencyProperty.Register("Matrixs", typeof(ObservableCollection<PencilViewModelBase>), typeof(BasicChildControlBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnChangedMatrixs));

        public static readonly DependencyProperty AnimationsProperty =
            DependencyProperty.Register("Animations", typeof(ObservableCollection<PencilViewModelBase>), typeof(BasicChildControlBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnChangedAnimations));

        /// <summary>
        /// None is the default, so a control does not follow its parent's looping unless
        /// AnimationLoop is set to Inherit.
        /// </summary>
        public static readonly DependencyProperty AnimationLoopProperty =
            DependencyProperty.Register("AnimationLoop", typeof(AnimationLoopType), typeof(BasicChildControlBase),
                new FrameworkPropertyMetadata(AnimationLoopType.None, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Defaults of count 1 and loop time 0 have two effects. Loop without a count runs a single
        /// cycle over the whole duration. LoopTime without a time gives a 0 span, for which
        /// AnimationControler uses the time unchanged.
        /// </summary>
        public static readonly DependencyProperty AnimationLoopCountProperty =
            DependencyProperty.Register("AnimationLoopCount", typeof(int), typeof(BasicChildControlBase),
                new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty AnimationLoopTimeProperty =
            DependencyProperty.Register("AnimationLoopTime", typeof(long), typeof(BasicChildControlBase),
                new FrameworkPropertyMetadata(0L, FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion
    }
}
