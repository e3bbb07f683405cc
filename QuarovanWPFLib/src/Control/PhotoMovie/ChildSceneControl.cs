/*
 * Implements a nested scene for the photo-movie renderer: a control that builds child controls
 * from the view models in ChildElementItems and runs them on a local clock. That clock is the
 * parent's CurrentTime minus BeginTime, optionally reshaped by the enter/leave correction segments
 * in CalcAdjustCurrentTime. DoRender, UpdateAnimationTime and the stand-by methods refresh
 * CurrentTime and AnimationTime before forwarding work to Children, and pass the local time
 * wherever a time is forwarded. Rendering builds a placement matrix, optionally fitted to a fixed
 * aspect, then draws the children either straight onto the target or into an intermediate texture
 * that is shaded, clip-drawn or mapped onto a polygon, and finally draws frames. Private fields
 * written by DoRender feed CalcLogicalAspect, GetOwnBaseRenderSize and the render-ratio getters
 * until the next render, and Children is rebuilt from scratch whenever ChildElementItems is
 * replaced or its collection changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

using Quarovan.WPFLib.Behavior;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Effect;
using Quarovan.WPFLib.Resources;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    /// <summary>
    /// Scene node with its own time window inside the parent's timeline. BeginTime and Duration
    /// place that window, and the matrices, times and stand-by calls handed to Children are
    /// expressed in this scene's local terms.
    /// </summary>
    internal class ChildSceneControl : StageHandleControlBase
    {
        /// <summary>
        /// このオブジェクトで使用可能な子要素が格納されるリスト
        /// </summary>
        public static readonly DependencyProperty ChildElementItemsProperty;

        /// <summary>
        /// このコントロールが表示対象となる開始時間
        /// </summary>
        public static readonly DependencyProperty BeginTimeProperty;

        /// <summary>
        /// このコントロールが表示対象となる長さ
        /// </summary>
        public static readonly DependencyProperty DurationProperty;

        /// <summary>
        /// このオブジェクトの背景となる色
        /// </summary>
        public static readonly DependencyProperty BgColorProperty;

        /// <summary>
        /// クリッピングすべきかどうかを示す値が格納されるプロパティです。
        /// </summary>
        public static readonly DependencyProperty ClipProperty; 

        /// <summary>
        /// 水平方向の親シーンからのアスペクト比へのスケール倍率
        /// </summary>
        public static readonly DependencyProperty AspectHorzProperty;

        /// <summary>
        /// 垂直方向の親シーンからのアスペクト比へのスケール倍率
        /// </summary>
        public static readonly DependencyProperty AspectVertProperty;

        /// <summary>
        /// ソリッドアスペクトの挙動を決めるプロパティです
        /// </summary>
        public static readonly DependencyProperty SolidAspectModeProperty;

        /// <summary>
        /// アスペクト比をストレッチするときの水平方向のアライン
        /// </summary>
        public static readonly DependencyProperty StretchHorzAlignProperty;

        /// <summary>
        /// アスペクト比をストレッチするときの垂直方向のアライン
        /// </summary>
        public static readonly DependencyProperty StretchVertAlignProperty;

        /// <summary>
        /// 開始時間をオブジェクトの位置指定し、そのオブジェクトの進行に補正をかけるプロパティです。
        /// </summary>
        public static readonly DependencyProperty EnterTimeCordinateProperty;

        /// <summary>
        /// 終了時間をオブジェクトの位置指定し、そのオブジェクトの進行に補正をかけるプロパティです。
        /// </summary>
        public static readonly DependencyProperty LeaveTimeCordinateProperty;

        /// <summary>
        /// 開始時のオブジェクトの進行率への補正率
        /// </summary>
        public static readonly DependencyProperty EnterTimeCordinateRatioProperty; 
 
        /// <summary>
        /// 開始時の開始を0とした補正位置
        /// </summary>
        public static readonly DependencyProperty EnterTimeCordinateTimeProperty; 

        /// <summary>
        /// 終了時のオブジェクトの進行率への補正率
        /// </summary>
        public static readonly DependencyProperty LeaveTimeCordinateRatioProperty;
         
        /// <summary>
        /// 終了時の開始を0とした補正位置
        /// </summary>
        public static readonly DependencyProperty LeaveTimeCordinateTimeProperty;

        /// <summary>
        /// このシーン自体がアクティブでないときに表示するかしないかを指定するプロパティです。
        /// </summary>
        public static readonly DependencyProperty VisibleOutOfTimeProperty;

        /// <summary>
        /// 射影変換時の原点位置
        /// </summary>
        public static readonly DependencyProperty ProjectionOriginProperty;

        /// <summary>
        /// ポリゴンのパースペクティブ情報が格納されているリソース
        /// </summary>
        public static readonly DependencyProperty PolyProperty;

        /// <summary>
        /// Registers every dependency property of the scene. Most use FrameworkPropertyMetadata
        /// with AffectsRender, so a change invalidates rendering; ProjectionOrigin and
        /// VisibleOutOfTime use plain PropertyMetadata and do not.
        /// </summary>
        static ChildSceneControl() 
 
        {
            // The default collection in metadata is a single instance shared by every scene that
            // has no local value. Changing the property runs OnChangedChildElementItem, which
            // rewires the CollectionChanged handler and rebuilds Children.
            ChildElementItemsProperty = DependencyProperty.Register("ChildElementItems", typeof(ObservableCollection<IBasicViewModel>), typeof(ChildSceneControl),
                                                                         new FrameworkPropertyMetadata(new ObservableCollection<IBasicViewModel>(),
                                                                                                       FrameworkPropertyMetadataOptions.AffectsRender,
                                                                                                       new PropertyChangedCallback(OnChangedChildElementItem)));

            // BeginTime and Duration hold AnimationTimeParameter values, not ticks; the BeginTime
            // and Duration getters resolve them through IsTimeRate into absolute times.
            BeginTimeProperty = DependencyProperty.Register("BeginTime", typeof(AnimationTimeParameter), typeof(ChildSceneControl),
                                                                         new FrameworkPropertyMetadata(new AnimationTimeParameter(0.0),
                                                                                                       FrameworkPropertyMetadataOptions.AffectsRender));
            // Default Duration parameter is built from 1.0; how that resolves depends on
            // IsTimeRate, checked in the Duration getter.
            DurationProperty = DependencyProperty.Register("Duration", typeof(AnimationTimeParameter), typeof(ChildSceneControl),
                                                                         new FrameworkPropertyMetadata(new AnimationTimeParameter(1.0),
                                                                                                       FrameworkPropertyMetadataOptions.AffectsRender));

            // Default background is white with zero alpha, so clearing or filling with it leaves
            // the area transparent unless a view model binds another color.
            BgColorProperty = DependencyProperty.Register("BgColor", typeof(DesignColor), typeof(ChildSceneControl),
                                                                         new FrameworkPropertyMetadata(new DesignColor(){ Alpha = 0.0, Red = 1.0, Green = 1.0, Blue = 1.0},
                                                                                                       FrameworkPropertyMetadataOptions.AffectsRender));

            // Clip defaults to true, which sends DoRender down the intermediate-texture branch
            // rather than drawing children straight onto the target.
            ClipProperty = DependencyProperty.Register("Clip", typeof(bool), typeof(ChildSceneControl), 
                                                                        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender)); 
 
            // AspectHorz and AspectVert default to 1, so a Uniform or UniformToFill scene without
            // bound values fits to a square.
            AspectHorzProperty = DependencyProperty.Register("AspectHorz", typeof(double), typeof(ChildSceneControl), 
                                                                        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender)); 
 
            AspectVertProperty = DependencyProperty.Register("AspectVert", typeof(double), typeof(ChildSceneControl), 
                                                                        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

            // With the default None, DoRender skips the aspect-fit block entirely and the solid
            // aspect fields stay at 1.
            SolidAspectModeProperty = DependencyProperty.Register("SolidAspectMode", typeof(SolidAspect), typeof(ChildSceneControl),
                                                                        new FrameworkPropertyMetadata(SolidAspect.None, FrameworkPropertyMetadataOptions.AffectsRender));

            StretchHorzAlignProperty = DependencyProperty.Register("StretchHorzAlign", typeof(ObjectAlignHorz), typeof(ChildSceneControl),
                                                                        new FrameworkPropertyMetadata(ObjectAlignHorz.Center, FrameworkPropertyMetadataOptions.AffectsRender));

            StretchVertAlignProperty = DependencyProperty.Register("StretchVertAlign", typeof(ObjectAlignVert), typeof(ChildSceneControl),
                                                                        new FrameworkPropertyMetadata(ObjectAlignVert.Center, FrameworkPropertyMetadataOptions.AffectsRender));

            // Enter and leave correction are off by default; with both off CalcAdjustCurrentTime
            // returns its input unchanged and the ratio/time getters report 0.
            EnterTimeCordinateProperty = DependencyProperty.Register("EnterTimeCordinate", typeof(bool), typeof(ChildSceneControl), 
                                                                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

            LeaveTimeCordinateProperty = DependencyProperty.Register("LeaveTimeCordinate", typeof(bool), typeof(ChildSceneControl), 
                                                                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender)); 
 
            // Ratio is a fraction of the output range (0 to 1), while the matching Time property
            // is a span in the same units as Duration.
            EnterTimeCordinateRatioProperty = DependencyProperty.Register("EnterTimeCordinateRatio", typeof(double), typeof(ChildSceneControl), 
                                                                        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

            EnterTimeCordinateTimeProperty = DependencyProperty.Register("EnterTimeCordinateTime", typeof(long), typeof(ChildSceneControl), 
                                                                        new FrameworkPropertyMetadata((long)0, FrameworkPropertyMetadataOptions.AffectsRender));

            LeaveTimeCordinateRatioProperty = DependencyProperty.Register("LeaveTimeCordinateRatio", typeof(double), typeof(ChildSceneControl), 
                                                                        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

            LeaveTimeCordinateTimeProperty = DependencyProperty.Register("LeaveTimeCordinateTime", typeof(long), typeof(ChildSceneControl), 
                                                                        new FrameworkPropertyMetadata((long)0, FrameworkPropertyMetadataOptions.AffectsRender));

            // ProjectionOrigin and VisibleOutOfTime use plain PropertyMetadata, so setting them
            // does not by itself invalidate rendering.
            ProjectionOriginProperty = DependencyProperty.Register("ProjectionOrigin", typeof(bool), typeof(ChildSceneControl),
                                                                        new PropertyMetadata(false));

            VisibleOutOfTimeProperty = DependencyProperty.Register("VisibleOutOfTime", typeof(OutOfTimeOrder), typeof(ChildSceneControl),
                                                                        new PropertyMetadata(OutOfTimeOrder.False));

            // A change of Poly runs OnChangedPoly, which builds or clears the PolyResource that
            // DoRender uses for polygon drawing.
            PolyProperty = DependencyProperty.Register("Poly", typeof(IBasicViewModel), typeof(ChildSceneControl),
                                                                         new FrameworkPropertyMetadata(null,
                                                                                                       FrameworkPropertyMetadataOptions.AffectsRender,
                                                                                                       new PropertyChangedCallback(OnChangedPoly)));

        }

        /// <summary>
        /// Children starts empty; it is filled by ReCreateChild once ChildElementItems is set or
        /// changes.
        /// </summary>
        public ChildSceneControl()
        {
            Children = new List<IChildControlBase>();
        }

        /// <summary>
        /// Disposes owned child controls and detaches from the view-model collection before the
        /// base class releases its own state.
        /// </summary>
        protected override void Dispose(bool disposing) {

            if (disposing) {
                // The same handler that OnChangedChildElementItem attaches is removed here, so
                // later collection edits no longer trigger ReCreateChild.
                if (ChildElementItems != null) {
                    ChildElementItems.CollectionChanged -= ChildElementItems_CollectionChanged;
                }

                // Each child is disposed before the list is cleared; Children is left null after
                // disposal.
                if (Children != null) {
                    foreach (IChildControlBase item in Children)    {
                        item.Dispose();
                    }
                    Children.Clear();
                    Children = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Connects every scene property to the DataContext view model. Effects, matrices and
        /// animations are bound with an explicit path name; the rest pass only the property.
        /// </summary>
        protected override void DataBinding() 
        { 
            this.DoBind(BasicChildControlBase.ObjectNameProperty); 
            this.DoBind(BasicChildControlBase.WidthProperty); 
            this.DoBind(BasicChildControlBase.HeightProperty); 
            this.DoBind(BasicChildControlBase.TopPosProperty); 
            this.DoBind(BasicChildControlBase.LeftPosProperty); 
            this.DoBind(ChildElementItemsProperty); 
            this.DoBind(BasicChildControlBase.ActiveProperty); 
            this.DoBind(BasicChildControlBase.PixelShaderEffectsProperty, "ActiveEffects"); 
            this.DoBind(BasicChildControlBase.MatrixsProperty, "ActiveMatrixs"); 
            this.DoBind(BasicChildControlBase.AnimationsProperty, "ActiveAnimations"); 
            this.DoBind(BeginTimeProperty); 
            this.DoBind(DurationProperty); 
            this.DoBind(BgColorProperty); 
            this.DoBind(ClipProperty); 
            this.DoBind(AspectHorzProperty); 
            this.DoBind(AspectVertProperty); 
            this.DoBind(SolidAspectModeProperty); 
            this.DoBind(StretchHorzAlignProperty); 
            this.DoBind(StretchVertAlignProperty); 
            this.DoBind(EnterTimeCordinateProperty); 
            this.DoBind(EnterTimeCordinateRatioProperty); 
            this.DoBind(EnterTimeCordinateTimeProperty); 
            this.DoBind(LeaveTimeCordinateProperty); 
            this.DoBind(LeaveTimeCordinateRatioProperty); 
            this.DoBind(LeaveTimeCordinateTimeProperty); 
            this.DoBind(BasicChildControlBase.VisibilityProperty); 
            this.DoBind(ChildControlBase.FrameSourceProperty);
            this.DoBind(ChildControlBase.ExtFrameSourcesProperty);
            this.DoBind(VisibleOutOfTimeProperty);
            this.DoBind(ProjectionOriginProperty);
            this.DoBind(PolyProperty); 
            // The base class bindings run after this class's own bindings.
            base.DataBinding(); 
        }

        /// <summary>
        /// Converts the parent's current time into this scene's local time. Outside the window the
        /// raw offset is returned, which can be negative or beyond Duration. Inside, IncludeAction
        /// remaps over the whole Duration; otherwise the prev/post segments are cut off. For
        /// example, with Duration 1000, PrevDurationTime 100 and PostDurationTime 200, an offset of
        /// 50 yields 0, 500 yields CalcAdjustCurrentTime(400, ContentsDuration), and 900 yields
        /// ContentsDuration.
        /// </summary>
        protected long CalcCurrentTime()
        {
            // 親に与えられた現在時間を作る
            long parentcurrent = ParentTriggerTime - BeginTime;

            // 表示期間外の場合
            if (parentcurrent < 0 || parentcurrent > Duration)
            {
                // No remapping outside the window; callers such as DoRender and StandBy do their
                // own window checks on this value.
                return parentcurrent;
            }

            // 表示期間内の場合
            if (IncludeAction)
            {
                // IncludeActionがTrueならアニメーション込の時間で計算する
                return CalcAdjustCurrentTime(parentcurrent, Duration);
            }
            else
            {
                // IncludeActionがFalseなら、進行エリアを考慮した時間を計算する
                if (parentcurrent < PrevDurationTime)
                {
                    // 進行前であれば、開始位置の時間を返す
                    return 0;
                }
                else if (parentcurrent < (Duration - PostDurationTime))
                {
                    // 進行中であれば、進行時間を考慮して時間を算出する
                    return CalcAdjustCurrentTime(parentcurrent - PrevDurationTime, ContentsDuration);
                }
                else
                {
                    // 進行後であれば、終了位置の時間を返す
                    return ContentsDuration;
                }
            }
        }

        /// <summary>
        /// Remaps a time in 0..duration through a three-part piecewise-linear curve. The first
        /// EnterTimeCordinateTime covers the first EnterTimeCordinateRatio of the output, and the
        /// last LeaveTimeCordinateTime covers the last LeaveTimeCordinateRatio; the middle
        /// stretches over what remains. Example: duration 1000 with enter time 200 and ratio 0.5
        /// maps 100 to 250, 600 to 750 and 1000 to 1000.
        /// </summary>
        protected long CalcAdjustCurrentTime(long mytime, long duration)
        {
            // ワーク作成
            double dratio = 0.0;

            // Nothing to remap when neither correction is enabled.
            if (!EnterTimeCordinate && !LeaveTimeCordinate)
            {
                return mytime;
            }

            // 補正無しの時間を計算する
            long realtime = 0;

            // 補正無しの比率を計算
            if (EnterTimeCordinate)
            {
                // realtime collects the input span used by the correction segments and dratio
                // collects the output share they take; the middle segment gets duration minus
                // realtime as input and 1 minus dratio as output.
                realtime += EnterTimeCordinateTime;
                dratio += EnterTimeCordinateRatio;
            }
            if (LeaveTimeCordinate)
            {
                realtime += LeaveTimeCordinateTime;
                dratio += LeaveTimeCordinateRatio;
            }

            long enterpos = 0;

            // Leave is tested before enter, so if the two windows overlap on a short duration the
            // leave segment takes precedence.
            if (LeaveTimeCordinate)
            {
                // 終了位置補正が入っているなら終了の補正を考慮して時間を先に進める
                long reverse = duration - mytime;
                // reverse is the time left until the end. Inside the leave window the output rises
                // linearly from duration*(1-ratio) to duration; e.g. duration 1000, leave time
                // 200, ratio 0.3 and mytime 900 give reverse 100 and 1000*(1-0.3*0.5) = 850.
                if (reverse < LeaveTimeCordinateTime)
                {
                    return (long)(duration * (1.0 - (LeaveTimeCordinateRatio * (((double)reverse) / LeaveTimeCordinateTime))));
                }
            }
            
            // Inside the enter window the output grows linearly from 0 to
            // duration*EnterTimeCordinateRatio; past it, enterpos is that end value and mytime is
            // shifted to start the middle segment at 0.
            if (EnterTimeCordinate)
            {
                // 開始位置補正が入っていたら、開始補正を考慮する
                if (mytime < EnterTimeCordinateTime)
                {
                    // Example: duration 1000, enter time 200, ratio 0.5 and mytime 100 give
                    // 1000*0.5*0.5 = 250.
                    return (long)(duration * EnterTimeCordinateRatio * (((double)mytime) / EnterTimeCordinateTime));
                }
                else
                {
                    enterpos = (long)(duration * EnterTimeCordinateRatio);
                    mytime -= EnterTimeCordinateTime;
                }
            }
            // Middle segment: the fraction of the uncorrected span that has passed, scaled into
            // the remaining output share and offset by enterpos. With the example values, mytime
            // 600 becomes 400 and then 400/800 = 0.5, giving 1000*0.5*0.5+500 = 750, which joins
            // the leave segment at duration*(1-leave ratio).
            double ratio = ((double)mytime) / (duration - realtime);

            return ((long)(duration * ratio * (1.0 - dratio)) + enterpos);
        }


        /// <summary>
        /// The base class decides the play stage for the time argument and sets CurrentStage; only
        /// the Action stage is replaced, by the scene's corrected local time.
        /// </summary>
        protected override long StageSelect(long time)
        {
            // Must run first, because CurrentStage is read right after and is set by this call.
            long ret = base.StageSelect(time);

            // 進行時間以外は、基本クラスで判断した時間を返す
            if (CurrentStage != PlayStage.Action)
            {
                return ret;
            }
            // The time argument is not used here; CalcCurrentTime derives the value from
            // ParentTriggerTime again.
            return CalcCurrentTime();
        }

        /// <summary>
        /// True when any active effect is a ProjectionPixelShader. Together with IsBltEffect and
        /// MyPoly this selects the texture-blt branch of DoRender and the fixed logical aspect of 1
        /// in CalcLogicalAspect.
        /// </summary>
        private bool IsProjection()
        {
            foreach (var eff in GetActiveEffects())
            {
                if (eff is ProjectionPixelShader)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan as IsProjection, but for BltPixelShader effects.
        /// </summary>
        private bool IsBltEffect()
        {
            foreach (var eff in GetActiveEffects())
            {
                if (eff is BltPixelShader)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Set to true at the start of each render and to false when DoRender takes the texture-blt
        /// branch, so it reflects the branch used by the latest render.
        /// </summary>
        public bool CanvasNeedMaskMat
        {
            get;
            set;
        }

        /// <summary>
        /// Renders the scene and its children for the current parent time. Order: update the clock,
        /// bail out if hidden or fully transparent, compute the aspect fit and placement matrices,
        /// draw children through one of four branches chosen by Clip, MyPoly, the effect types and
        /// shader effectiveness, then draw frames.
        /// </summary>
        public override void DoRender(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            // An inactive scene returns before its clock is updated, so CurrentTime and
            // AnimationTime keep their last values.
            if (!Active)
            {
                // シーンとしてアクティブでなければ、何もしないで返る
                return;
            }

            // Null targets and matrices are reported through PhotoMovieException naming the
            // parameter.
            if (rendertarget == null)
            {
                throw new PhotoMovieException(BasicErrorCode.ParamIsNull, "rendertarget", GetType());
            }

            if (matrix == null)
            {
                throw new PhotoMovieException(BasicErrorCode.ParamIsNull, "matrix", GetType());
            }

            // 進行時間を更新する
            long parentcurrent = ParentTriggerTime - BeginTime;

            // When out-of-time display is off, a scene outside its window returns before the clock
            // update, so its times keep their previous values.
            if (!VisibleOutOfTime)
            {
                // 表示期間を超えていないか
                if (parentcurrent < 0 || parentcurrent > Duration)
                {
                    return;
                }
            }

            // CurrentTime is updated first because StageSelect's Action stage and the children,
            // through ParentTriggerTime, depend on the scene's time.
            CurrentTime = CalcCurrentTime();
            // StageSelect receives the raw offset from BeginTime, not the corrected CurrentTime;
            // the base class maps it to a stage.
            AnimationTime = StageSelect(parentcurrent);

            // 表示しないのであればここで返る
            if (Visibility != System.Windows.Visibility.Visible)
            {
                // Visibility is checked after the clock update, so a hidden scene still advances
                // its times but draws nothing, frames included.
                return;
            }

            // このコントロールが、最終的に透過するのであれば、何もしないで返る
            var shaderresult = GetShaderReseult();

            // A shader result that ends fully transparent skips all drawing, including frames.
            if (ShaderResultCalc.IsShaderTransparent(shaderresult))
            {
                // 最終結果が半透明で、そもそも透明なら何もしない
                return;
            }


            // aspectrect is a rectangle in unit scene coordinates that the aspect fit may shrink
            // and offset; the frame step later scales it by Width and Height.
            Rect aspectrect = new Rect(0.0, 0.0, 1.0, 1.0);

            // ローカル行列を求める
            var lmat = new DesignMatrix4x4();
            // Per-render fit values are reset here so a scene with SolidAspect.None reports 1 and
            // a 1x1 size even after an earlier fitted render.
            _solidaspectratio = 1.0;
            _solidaspectsize = new Size(1.0, 1.0);

            _horzrenderratio = 1.0;
            _vertrenderratio = 1.0;
            // Fits the content to AspectHorz:AspectVert inside the element. The placement matrix
            // built here is used only to measure the on-screen shape and is replaced by the fit
            // matrix at the end.
            if (SolidAspectMode == SolidAspect.Uniform || SolidAspectMode == SolidAspect.UniformToFill)
            {
                // 自分を配置する行列を計算
                MatrixCalculator.MatrixScaling(lmat, Width, Height, 1.0);
                MatrixCalculator.MatrixTranslation(lmat, LeftPos, TopPos, 0.0);
                MatrixCalculator.Mul(lmat, matrix);

                // その条件で1単位正方形が描画されるサイズを計算する
                var renderrect = new Rect(0.0, 0.0, 1.0, 1.0);
                // Pixel size of the unit square after scaling to Width by Height, offsetting and
                // applying the parent matrix, i.e. the element's shape on screen.
                Size size = rendertarget.GetRenderingSize(renderrect, lmat);
                var aspectratio = size.Width / size.Height;

                // アスペクト比を作る
                var woffset = ((double)AspectHorz / AspectVert) / aspectratio;

                // アスペクト比をもとに変換行列を計算
                var cmat = new DesignMatrix4x4();

                // woffset is the requested aspect divided by the on-screen aspect. Example: 16:9
                // requested on a 400x400 element gives 1.777. Uniform fits inside, letterboxing
                // along whichever axis is too long.
                if (SolidAspectMode == SolidAspect.Uniform)
                {
                    // 幅で合わせる
                    if (woffset != 0.0)
                    {
                        // _solidaspectratio becomes 1/woffset (0.5625 in the 16:9-in-square
                        // example) and later scales CalcLogicalAspect.
                        _solidaspectratio /= woffset;
                    }
                    // Below 1 the requested shape is narrower than the element, so width shrinks.
                    // Example: square content on a 400x300 element gives woffset 0.75, width 0.75
                    // and a centred X of 0.125.
                    if (woffset < 1)
                    {
                        // アスペクト比が正方形より小さい場合
                        MatrixCalculator.MatrixScaling(cmat, woffset, 1.0, 1.0);
                        _solidaspectsize.Width = woffset;
                        aspectrect.Width = woffset;
                        // Left, right or centre placement of the narrowed area within the unit
                        // width; unknown values fall back to centre.
                        switch (StretchHorzAlign)
                        {
                            case ObjectAlignHorz.Left:
                                woffset = 0.0;
                                break;
                            case ObjectAlignHorz.Right:
                                woffset = 1.0 - woffset;
                                break;
                            case ObjectAlignHorz.Center:
                            default:
                                woffset = (1.0 - woffset) / 2;
                                break;
                        }
                        aspectrect.X = woffset;
                        MatrixCalculator.MatrixTranslation(cmat, woffset, 0.0, 0.0);
                    }
                    else
                    {
                        // 高さからwidthを算出する
                        woffset = 1.0 / woffset;
                        // Otherwise height shrinks to 1/woffset. In the 16:9-in-square example
                        // height becomes 0.5625 and centred Y becomes (1-0.5625)/2 = 0.21875.
                        MatrixCalculator.MatrixScaling(cmat, 1.0, woffset, 1.0);
                        _solidaspectsize.Height = woffset;
                        aspectrect.Height = woffset;
                        switch (StretchVertAlign)
                        {
                            case ObjectAlignVert.Top:
                                woffset = 0.0;
                                break;
                            case ObjectAlignVert.Bottom:
                                woffset = 1.0 - woffset;
                                break;
                            case ObjectAlignVert.Center:
                            default:
                                woffset = (1.0 - woffset) / 2;
                                break;
                        }
                        aspectrect.Y = woffset;

                        MatrixCalculator.MatrixTranslation(cmat, 0.0, woffset, 0.0);
                    }
                }
                else
                {
                    // uniformtofill
                    // 幅で合わせる
                    if (woffset != 0.0)
                    {
                        _solidaspectratio /= woffset;
                    }
                    // UniformToFill grows the overflowing axis instead of shrinking one, so the
                    // scale exceeds 1 and the aligned offsets go negative. Example: woffset 1.777
                    // centred gives X = (1-1.777)/2, about -0.389.
                    if (woffset > 1)
                    {
                        // アスペクト比が正方形より小さい場合
                        MatrixCalculator.MatrixScaling(cmat, woffset, 1.0, 1.0);
                        _solidaspectsize.Width = woffset;
                        // With Clip on, aspectrect stays the full unit square, so frames follow
                        // the visible element rather than the overflowing content.
                        if (!Clip)
                        {
                            aspectrect.Width = woffset;
                        }
                        switch (StretchHorzAlign)
                        {
                            case ObjectAlignHorz.Left:
                                woffset = 0.0;
                                break;
                            case ObjectAlignHorz.Right:
                                woffset = 1.0 - woffset;
                                break;
                            case ObjectAlignHorz.Center:
                            default:
                                woffset = (1.0 - woffset) / 2;
                                break;
                        }
                        if (!Clip)
                        {
                            aspectrect.X = woffset;
                        }
                        MatrixCalculator.MatrixTranslation(cmat, woffset, 0.0, 0.0);
                    }
                    else
                    {
                        // 高さからwidthを算出する
                        woffset = 1.0 / woffset;
                        MatrixCalculator.MatrixScaling(cmat, 1.0, woffset, 1.0);
                        _solidaspectsize.Height = woffset;
                        if (!Clip)
                        {
                            aspectrect.Height = woffset;
                        }
                        switch (StretchVertAlign)
                        {
                            case ObjectAlignVert.Top:
                                woffset = 0.0;
                                break;
                            case ObjectAlignVert.Bottom:
                                woffset = 1.0 - woffset;
                                break;
                            case ObjectAlignVert.Center:
                            default:
                                woffset = (1.0 - woffset) / 2;
                                break;
                        }
                        if (!Clip)
                        {
                            aspectrect.Y = woffset;
                        }


                        MatrixCalculator.MatrixTranslation(cmat, 0.0, woffset, 0.0);
                    }
                }
                // Overwrites lmat with the fit matrix, discarding the measuring matrix; lmat now
                // feeds the render matrix below.
                lmat.Copy(cmat);
            }
            {
                // Coverage ratio of the parent's unit square relative to the whole target. For
                // example, 960x540 pixels on a 1920x1080 target gives 0.5 and 0.5. These are
                // reported by GetHorzRenderRatio and GetVertRenderRatio.
                var renderrect = new Rect(0.0, 0.0, 1.0, 1.0);
                // 表示するための行列を計算する
                var pixelsz = rendertarget.GetRenderingSize(renderrect, matrix);
                _horzrenderratio = pixelsz.Width;
                _vertrenderratio = pixelsz.Height;
                pixelsz = rendertarget.GetSize();
                _horzrenderratio /= pixelsz.Width;
                _vertrenderratio /= pixelsz.Height;
            }

            // rendermat maps the scene's unit square, with any aspect fit applied, to the target;
            // it is the matrix given to children and used for texture drawing.
            DesignMatrix4x4 rendermat = new DesignMatrix4x4();

            // 自分を配置する行列を計算
            MatrixCalculator.MatrixScaling(lmat, Width, Height, 1.0);
            // Order is fit, then size, then the control's own matrix, then the offset, then the
            // parent matrix; lmat ends up equal to rendermat.
            MatrixCalculator.Mul(lmat, GetMyMatrix(rendertarget));
            MatrixCalculator.MatrixTranslation(lmat, LeftPos, TopPos, 0.0);
            MatrixCalculator.Mul(lmat, matrix);
            rendermat.Copy(lmat);

            // nextmat is the same chain without the fit and size scaling. It becomes RenderMatrix,
            // which maps scene coordinates in Width by Height units and is used to place the
            // polygon.
            var nextmat = new DesignMatrix4x4();
            MatrixCalculator.Mul(nextmat, GetMyMatrix(rendertarget));
            MatrixCalculator.MatrixTranslation(nextmat, LeftPos, TopPos, 0.0);
            MatrixCalculator.Mul(nextmat, matrix);
            RenderWidth = Width;
            RenderHeight = Height;
            RenderMatrix = nextmat;
            // Reset each render; only the texture-blt branch below clears it.
            CanvasNeedMaskMat = true;

            // クリップとポリビューワがあった場合は、どんなシェーダーがついていてもテクスチャ経由の合成

            {
                // Clip or a polygon always draws children through an intermediate texture,
                // whatever shaders are attached.
                if (Clip || MyPoly != null)
                {
                    // ここでなかったらプロジェクション含むピクセルシェーダーがあったら……
                    DesignTexture drawtexture = null;
                    // Projection, blt effects or a polygon need the children as one standalone
                    // texture drawn with an identity matrix, which is then placed by rendermat or
                    // the polygon.
                    if (IsProjection() || IsBltEffect() || MyPoly != null)
                    {
                        // Created before RenderMatrix-dependent drawing; CanvasNeedMaskMat is
                        // cleared for the rest of this render.
                        Quarovan.WPFLib.Effect.TextureBltPixelShader.Create();  // このシェーダーのリソースがRenderMatrixを使うのでここからfalse
                        CanvasNeedMaskMat = false;

                        // プロジェクションなら内部で子要素を元テクスチャに書き込んでbltなら特になにかする必要もない
                        if (MyPoly == null)
                        {
                            var calcrect = new Rect(0.0, 0.0, 1.0, 1.0);
                            var calcsize = rendertarget.GetRenderingSize3D(calcrect, lmat);

                            // The texture size is the 3D-projected pixel size of the scene. Below
                            // 2 pixels on either axis nothing is drawn, and frames are skipped
                            // too.
                            if (calcsize.Width < 2 || calcsize.Height < 2)
                            {
                                return;
                            }

                            // Texture dimensions are limited to 4096 on the non-polygon path and
                            // 2048 on the polygon path.
                            calcsize = SizeCalculator.AdjustSize(calcsize, 4096);
                            drawtexture = new DesignTexture();
                            drawtexture.CreateTexture(D3DTextureType.Render, (int)calcsize.Width, (int)calcsize.Height);
                        }
                        else
                        {
                            // ポリゴン表示なら、計算時のポリゴンでテクスチャサイズを決める
                            var poly = MyPoly.GetPoly(AnimationTime);

                            // For a polygon, the texture is sized from the polygon's on-screen
                            // size at AnimationTime, widened to match the scene's own on-screen
                            // aspect.
                            var calcrect = new Rect(0.0, 0.0, 1.0, 1.0);
                            var calcsize = rendertarget.GetRenderingSize3D(calcrect, lmat);

                            // ポリゴンのサイズを求める
                            Size polysize = rendertarget.GetRenderingSize(poly);

                            // A zero-sized scene would divide by zero in calcratio, so it returns
                            // here.
                            if (calcsize.Width == 0 || calcsize.Height == 0)
                            {
                                // 0除算起こす
                                return;
                            }

                            if (polysize.Width < 2 || polysize.Height < 2)
                            {
                                // 元のテクスチャが小さいときは何もしない
                                return;
                            }

                            // Enlarges the polygon size to the scene's aspect. Example: scene
                            // 800x400 (ratio 2) and polygon 300x300 (ratio 1) give a 600x300
                            // texture.
                            double calcratio = calcsize.Width / calcsize.Height;
                            double polyratio = polysize.Width / polysize.Height;
                            
                            // ポリゴンを囲う矩形を作る
                            if (calcratio > polyratio)
                            {
                                polysize.Width = polysize.Height * calcratio;
                            }
                            else
                            {
                                polysize.Height = polysize.Width / calcratio;
                            }

                            polysize = SizeCalculator.AdjustSize(polysize, 2048);
                            drawtexture = new DesignTexture();
                            drawtexture.CreateTexture(D3DTextureType.Render, (int)polysize.Width, (int)polysize.Height);
                        }
                        CD2DRenderTarget crendertarget = new CD2DRenderTarget();
                        try
                        {
                            // The sub-target is cleared with BgColor, so the background is baked
                            // into the texture before children draw.
                            crendertarget.CreateRenderTarget(drawtexture);
                            crendertarget.ClearScreen(BgColor);

                            DesignMatrix4x4 dmat = new DesignMatrix4x4();

                            foreach (IChildControlBase child in Children)
                            {
                                // Each child gets a fresh identity matrix, because lmat is reused
                                // and children receive it by reference.
                                lmat.Copy(dmat);
                                child.DoRender(crendertarget, lmat);
                            }

                            // Flushes pending child drawing into drawtexture before it is read as
                            // a shader or blt source.
                            crendertarget.FlushRenderTarget(); // プロジェクション用に連続しないピクセルシェーダー計算のときは事前に紐付くレンダーターゲットのエフェクトを実施しておく

                            // ピクセルシェーダーの設定を考慮した描画をする
                            if (ShaderResultCalc.IsShaderEffective(shaderresult))
                            {
                                var aspectrect2 = new Rect(0.0, 0.0, 1.0, 1.0);
                                var aspectrect3 = new Rect(0.0, 0.0, 1.0, 1.0);

                                if (MyPoly != null)
                                {
                                    // ポリゴンの時は計算するときのテクスチャと描画時のテクスチャが異なる
                                    // 計算時テクスチャのサイズ
                                    var polytexturesize = drawtexture.GetSize();

                                    // 最終的な描画テクスチャ
                                    CD2DRenderTarget renderpoly = new CD2DRenderTarget();
                                    DesignTexture finaltexture = new DesignTexture();
                                    try
                                    {
                                        // The shaded result goes into a second texture of the same
                                        // size, because the polygon is drawn from a finished
                                        // texture rather than straight from the shader.
                                        finaltexture.CreateTexture(D3DTextureType.Render, (int)polytexturesize.Width, (int)polytexturesize.Height);
                                        renderpoly.CreateRenderTarget(finaltexture);
                                        renderpoly.ClearScreen(BgColor);

                                        DoStagingPixelShader(renderpoly, drawtexture, aspectrect3, aspectrect2, dmat, true, true);

                                        // Flushes earlier drawing on the main target so the
                                        // texture attached next holds it when DrawPoly reads it.
                                        rendertarget.FlushRenderTarget();

                                       DesignTexture rendertexture = new DesignTexture();
                                        rendertexture.Attach(D3DTextureType.Render, rendertarget.TargetTexture);

                                        // ポリゴン描画
                                        var drawpoly = MyPoly.GetPoly(AnimationTime);
                                        // The polygon from PolyResource is moved into target space
                                        // with RenderMatrix, which is set earlier in this render.
                                        PolyCalculator.Mul(drawpoly, RenderMatrix);
                                        rendertarget.DrawPoly(rendertexture, finaltexture, drawpoly);
                                        rendertexture.Dispose();
                                    }
                                    finally
                                    {
                                        if (renderpoly != null)
                                        {
                                            renderpoly.Dispose();
                                        }
                                        if (finaltexture != null)
                                        {
                                            finaltexture.Dispose();
                                        }
                                    }
                                }
                                else
                                {
                                    // ポリゴンでない時は普通に描画できる
                                    DoStagingPixelShader(rendertarget, drawtexture, aspectrect3, aspectrect2, rendermat, true, true);
                                }
                            }
                            else
                            {
                                // ピクセルシェーダーの設定が無い場合は単にそのまま描画する
                                if (MyPoly != null)
                                {
                                    // Without shaders the child texture goes straight onto the
                                    // polygon, with the same flush-and-attach step as the shaded
                                    // path.
                                    rendertarget.FlushRenderTarget();
                                    DesignTexture rendertexture = new DesignTexture();
                                    rendertexture.Attach(D3DTextureType.Render, rendertarget.TargetTexture);
                                    var drawpoly = MyPoly.GetPoly(AnimationTime);
                                    PolyCalculator.Mul(drawpoly, RenderMatrix);
                                    rendertarget.DrawPoly(rendertexture, drawtexture, drawpoly);
                                    rendertexture.Dispose();
                                }
                                else
                                {
                                    // No polygon and no effective shader: the child texture is
                                    // drawn with the full render matrix.
                                    rendertarget.DrawTexture(drawtexture, rendermat);
                                }
                            }
                        }
                        finally
                        {
                             // Both the child texture and its render target are released even if
                             // drawing throws.
                             if (drawtexture != null)
                             {
                                 drawtexture.Dispose();
                             }
                             if (crendertarget != null)
                             {
                                crendertarget.Dispose();
                             }
                        }
                    }
                    else
                    {
                        // ブレンド以外のピクセルシェーダー(フォーカスボカシ等)があった場合なら、
                        // (1)可変ボカシ幅を考慮したサイズでテクスチャを作成する
                        Rect calcarx1 = new Rect(0.0, 0.0, 1.0, 1.0);
                        // Clip with other shaders or none. The texture is sized from the unit
                        // rectangle under an identity matrix, clamped to 4096, and children draw
                        // into it with rendermat, keeping their normal placement.
                        DesignMatrix4x4 calcmat = new DesignMatrix4x4();
                        Size s1 = rendertarget.GetRenderingSize(calcarx1, calcmat);
                        drawtexture = new DesignTexture();

                        s1 = SizeCalculator.AdjustSize(s1, 4096);
                        drawtexture.CreateTexture(D3DTextureType.Render, (int)s1.Width, (int)s1.Height);

                        // (2)その上で(1)のサブレンダーターゲットを作成する
                        CD2DRenderTarget crendertarget = new CD2DRenderTarget();
                        // (3)サブレンダーターゲットで被レンダリングAに書き込む
                        // ブレンドシェーダーがテクスチャ2枚使うために、あらかじめ適用先テクスチャからコピーしておく
                        TextureBltPixelShader.Create();
                        // srctexture attaches to the main target's texture and is disposed in the
                        // finally block.
                        DesignTexture srctexture = new DesignTexture();
                        try
                        {
                            srctexture.Attach(D3DTextureType.Render, rendertarget.TargetTexture);
                            crendertarget.CreateRenderTarget(drawtexture);
                            crendertarget.ClearScreen(BgColor);

                            foreach (IChildControlBase child in Children)
                            {
                                // Each child gets its own copy of rendermat, since lmat is shared
                                // across loop iterations.
                                lmat.Copy(rendermat);
                                child.DoRender(crendertarget, lmat);
                            }

                            // Both targets are flushed so the sub-texture is complete and earlier
                            // main-target drawing is committed before the shader or clip draw.
                            crendertarget.FlushRenderTarget();
                            rendertarget.FlushRenderTarget();

                            // (4)被レンダリングのテクスチャをピクセルシェーダーを考慮して、rendertargetに描画する
                            if (ShaderResultCalc.IsShaderEffective(shaderresult))
                            {
                                DesignTexture aftertexture = null;
                                CD2DRenderTarget afterrendertarget = new CD2DRenderTarget();
                                try
                                {
                                    // 最終的な出力物を書き出すためのテクスチャ
                                    // 描画されるサイズは上手くいかないと思うので一応定義する
                                    aftertexture = new DesignTexture();
                                    // The shader output goes to a transparent texture the same
                                    // size as drawtexture, which is then clip-drawn with
                                    // rendermat.
                                    aftertexture.CreateTexture(D3DTextureType.Render, (int)s1.Width, (int)s1.Height);
                                    afterrendertarget.CreateRenderTarget(aftertexture);
                                    afterrendertarget.ClearScreen(new DesignColor() { Red = 0, Green = 0, Blue = 0, Alpha = 0 });

                                    Rect aspectrect2 = new Rect(0.0, 0.0, 1.0, 1.0);
                                    Rect aspectrect1 = new Rect(0.0, 0.0, 1.0, 1.0);


                                    // The shader pass gets the identity calcmat for drawing plus a
                                    // 2D-reduced form of rendermat as its extra matrix.
                                    DesignMatrix4x4 mlmat = MatrixCalculator.RevTo2DMatrix(rendermat);
                                    DoStagingPixelShader(afterrendertarget, drawtexture, aspectrect1, aspectrect2, calcmat, true, true, mlmat);
                                    afterrendertarget.FlushRenderTarget();

                                    // The clip draw limits output to the scene's area as placed by
                                    // rendermat.
                                    rendertarget.DrawClipTexture(aftertexture, rendermat);// 子要素はclipがかかる場合(かつTextureBltPixelShader以外のなんらかのピクセルシェーダーがついてる場合)にはクランプモードで描画

                                }
                                finally
                                {
                                    if (aftertexture != null)
                                    {
                                        aftertexture.Dispose();
                                    }
                                    if (afterrendertarget != null)
                                    {
                                        afterrendertarget.Dispose();
                                    }
                                }
                                // ここで描画したものがrendertargetに乗っているので何もしない
                            }
                            else
                            {
                                // 子要素はclipがかかる場合(かつTextureBltPixelShader以外のなんらかのピクセルシェーダーがついてる場合)にはクランプモードで描画
                                rendertarget.DrawClipTexture(drawtexture, rendermat);
                            }

                        }
                        finally
                        {
                            // 被レンダリングのテクスチャを解放
                            if (srctexture != null)
                            {
                                srctexture.Dispose(); 
                            }
                            if (drawtexture != null)
                            {
                                drawtexture.Dispose();
                            }
                            // crendertarget is always created above, so it is disposed without a
                            // null check.
                            crendertarget.Dispose();
                        }
                    }
                }
                else
                {
                    // No clip and no polygon. With an effective shader, children are drawn into a
                    // temporary full-size texture and the shader composites it; otherwise they
                    // draw straight onto the target.
                    if (ShaderResultCalc.IsShaderEffective(shaderresult))
                    {
                        // ピクセルシェーダーが一個でも効果が回った場合は、レンダーターゲットを作って、それを経由する
                        // エフェクトなしだったり透明だったりする場合は余計のテクスチャを作成しないようにする
                        DesignTexture targettexture = null;
                        CD2DRenderTarget targetrendertarget = new CD2DRenderTarget();
                        try
                        {
                            Rect ar1 = new Rect(0.0, 0.0, 1.0, 1.0);
                            var mat1 = new DesignMatrix4x4();
                            Size s1 = rendertarget.GetRenderingSize(ar1, mat1);

                            targettexture = new DesignTexture();
                            // 生成されるテクスチャが4096x4096より大きい場合は4096x4096にクランプする
                            s1 = SizeCalculator.AdjustSize(s1, 4096);

                            targettexture.CreateTexture(D3DTextureType.Render, (int)s1.Width, (int)(s1.Height));
                            targetrendertarget.CreateRenderTarget(targettexture);
                            // The temporary texture starts transparent and only the scene's area
                            // is filled with BgColor, using lmat, which still equals rendermat
                            // here.
                            targetrendertarget.ClearScreen(new DesignColor() { Red = 0, Green = 0, Blue = 0, Alpha = 0 });
                            // 残ったスペースをBgcolor(default透明)で描きつぶす
                            targetrendertarget.FillRect(BgColor, new Rect(0.0, 0.0, 1.0, 1.0), lmat);

                            // The loop overwrites lmat, so the background fill above must come
                            // first.
                            foreach (IChildControlBase child in Children)
                            {
                                lmat.Copy(rendermat);
                                child.DoRender(targetrendertarget, lmat);
                            }

                            targetrendertarget.FlushRenderTarget();
                            rendertarget.FlushRenderTarget();

                            // ピクセルシェーダーを計算するときには2D回転してはならない
                            DesignMatrix4x4 mlmat = MatrixCalculator.RevTo2DMatrix(rendermat);
                            // The shader draws to the main target with the identity mat1 and the
                            // 2D-reduced rendermat, matching the clipped branch.
                            DoStagingPixelShader(rendertarget, targettexture, ar1, ar1, mat1, true, true, mlmat);

                        }
                        finally
                        {
                            if (targettexture != null)
                            {
                                targettexture.Dispose();
                            }
                            if (targetrendertarget != null)
                            {
                                targetrendertarget.Dispose();
                            }
                        }
                    }
                    else
                    {
                        // 背景を塗りつぶす
                        rendertarget.FillRect(BgColor, new Rect(0.0, 0.0, 1.0, 1.0), lmat);

                        // Plain path: background fill and then children, all on the caller's
                        // target, with each child given a fresh copy of rendermat.
                        foreach (IChildControlBase child in Children)
                        {
                            lmat.Copy(rendermat);
                            child.DoRender(rendertarget, lmat);
                        }
                    }
                }
            }

            {
                // フレーム変換を実行する
                // フレームの表示は常に最終結果となる

                // ロジカルアスペクト比を計算する
                var aspect = rendertarget.GetAspectRatio() * CalcMyLogicalAspect();
                {
                    var elementsize = new Size(Width, Height);
                    // Frames are drawn after the children and only when FrameSetList has entries.
                    // The logical aspect combines the target's aspect with the parent's chain.
                    if (!aspectrect.IsEmpty && FrameSetList.Count != 0)
                    {
                        // アスペクト比があり、変形フレームがセットされているならフレームを実行する
                        DesignMatrix4x4 framemat = new DesignMatrix4x4();
                        // The frame matrix omits the Width/Height scale, so aspectrect is
                        // converted from unit coordinates into element units below.
                        MatrixCalculator.Mul(framemat, GetMyMatrix(rendertarget));
                        MatrixCalculator.MatrixTranslation(framemat, LeftPos, TopPos, 0.0);
                        MatrixCalculator.Mul(framemat, matrix);
                        // Example: with the 16:9-in-square fit on a 400x400 element, (0, 0.21875,
                        // 1, 0.5625) becomes (0, 87.5, 400, 225).
                        aspectrect.X *= Width;
                        aspectrect.Y *= Height;
                        aspectrect.Width *= Width;
                        aspectrect.Height *= Height;

                        foreach (var frame in FrameSetList)
                        {
                            frame.DoRender(rendertarget, aspectrect, framemat, aspect, elementsize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The scene's own logical aspect is just the parent's; its own Width and Height do not
        /// enter here, unlike CalcLogicalAspect.
        /// </summary>
        public override double CalcMyLogicalAspect()
        {
            var ret = 1.0;

            if (ParentCanvas != null)
            {
                ret *= ParentCanvas.CalcLogicalAspect();  // 子要素は要素の幅が違うだけでロジカルアスペクト比は同じ
            }

            return ret;
        }

        /// <summary>
        /// Coverage ratios written by DoRender; they stay 1.0 until the first render.
        /// </summary>
        private double _horzrenderratio = 1.0;

        public override double GetHorzRenderRatio()
        {
            return _horzrenderratio;
        }

        private double _vertrenderratio = 1.0;

        public override double GetVertRenderRatio()
        {
            return _vertrenderratio;
        }

        /// <summary>
        /// 1/woffset from the last Uniform or UniformToFill render, otherwise 1.0. Read by
        /// CalcLogicalAspect.
        /// </summary>
        private double _solidaspectratio = 1.0;

        /// <summary>
        /// Logical aspect passed down to content: Height/Width scaled by the aspect-fit ratio and
        /// multiplied up the parent chain. Example: 1600x900 with no fit and no parent gives
        /// 0.5625.
        /// </summary>
        public override double CalcLogicalAspect()
        {
            // Clip with projection, blt or polygon renders children into a standalone texture, so
            // the aspect is fixed at 1 and the parent chain is not consulted; the condition
            // mirrors DoRender's texture-blt branch.
            if (Clip)
            {
                if (IsProjection() || IsBltEffect() || MyPoly != null)
                {
                    // clipがtrueの場合にテクスチャ自体が正方形になるのでロジカルアスペクト比は1
                    // なのでプロジェクションのように、内部的にテクスチャを作るようなエフェクトには1を返す
                    return 1;
                }
            }

            var ret = Height / Width * _solidaspectratio;

            if (ParentCanvas != null)
            {
                ret *= ParentCanvas.CalcLogicalAspect();  // 子要素は要素の幅が違うだけでロジカルアスペクト比は同じ
            }

            return ret;
        }

        /// <summary>
        /// Size of the fitted area in unit coordinates from the last render; (1,1) when no fit
        /// applies.
        /// </summary>
        private Size _solidaspectsize = new Size(1.0, 1.0);

        /// <summary>
        /// The base size is taken from the scene's own Width and Height; the arguments only scale
        /// the result. Example: fitted size (1, 0.5625) with arguments (2, 2) multiplies width by 2
        /// and height by 1.125.
        /// </summary>
        public override Size GetOwnBaseRenderSize(double width, double height)
        {
            // ソリッドアスペクト比を考慮する
            var ret = base.GetOwnBaseRenderSize(Width, Height);
            ret.Width *= _solidaspectsize.Width * width;
            ret.Height *= _solidaspectsize.Height * height;
            return ret;
        }

         /// <summary>
         /// Refreshes the clock the same way DoRender does, but without DoRender's window and
         /// visibility checks.
         /// </summary>
         public override void UpdateAnimationTime()
        {
            base.UpdateAnimationTime();

            // 進行時間を更新する
            long parentcurrent = ParentTriggerTime - BeginTime;

            CurrentTime = CalcCurrentTime();
            AnimationTime = StageSelect(parentcurrent);
        }

         /// <summary>
         /// Returns the time to use for a given stage, based on the parent's time offset by
         /// BeginTime. Prev is capped at PrevDurationTime, Post counts from the start of the post
         /// segment, and Action remaps the middle span.
         /// </summary>
         public override long AnimationTimeByStage(PlayStage stage)
         {
             long triggertime = TriggerTime - BeginTime;

             // Example with PrevDurationTime 100: an offset of 50 gives 50 and 300 gives 100.
             // Negative offsets before BeginTime pass through unchanged.
             if (stage == PlayStage.Prev)
             {
                 if (triggertime < PrevDurationTime)
                 {
                     return triggertime;
                 }
                 return PrevDurationTime;
             }
             else if (stage == PlayStage.Post)
             {
                 // Example: Duration 1000 and PostDurationTime 200 put the post segment's start at
                 // 800, so 900 gives 100 and anything up to 800 gives 0.
                 long postduration = PostDurationTime;
                 long posttime = triggertime - (Duration - postduration);
                 if (posttime > 0)
                 {
                     return posttime;
                 }
                 else
                 {
                     return 0;
                 }
             }
             else
             {
                 // IncludeActionがTrueならアニメーション込の時間で計算する
                 if (IncludeAction)
                 {
                     // IncludeActionがTrueならアニメーション込の時間で計算する
                     return CalcAdjustCurrentTime(triggertime, Duration);
                 }
                 else
                 {
                     // IncludeActionがFalseなら、進行エリアを考慮した時間を計算する

                     // 開始時間分を補正する
                     long current = triggertime - PrevDurationTime;

                     // 進行前であれば、開始位置の時間を返す
                     if (current < 0)
                     {
                         // Offsets before the action segment clamp to its start.
                         return 0;
                     }

                     // 進行終了時間分を補正する
                     long maxtime = Duration - (PrevDurationTime + PostDurationTime);

                     // 進行後であれば、終了位置の時間を返す
                     if (current > maxtime)
                     {
                         // maxtime is the action span; e.g. Duration 1000, Prev 100 and Post 200
                         // give 700, so an offset of 950 (current 850) clamps to 700.
                         return maxtime;
                     }

                     // Unlike CalcCurrentTime, which uses ContentsDuration, this remaps over
                     // Duration minus both segments; e.g. an offset of 400 gives
                     // CalcAdjustCurrentTime(300, 700).
                     return CalcAdjustCurrentTime(current, maxtime);
                 }
             }
         }

        /// <summary>
        /// Prepares the scene and all children for the given stand-by mode. CurrentTime is updated
        /// before the base class and children run, so they see the scene's time.
        /// </summary>
        public override void StandBy(StandByControlParam param)
        {
            long parentcurrent = ParentTriggerTime - BeginTime;

            // Only Stop and Preview skip work, and only for a scene past its end; a scene before
            // its BeginTime is still prepared.
            if (param == StandByControlParam.StandByStop || param == StandByControlParam.StandByPreview)
            {
                if (parentcurrent > Duration)
                {
                    if (!VisibleOutOfTime)
                    {
                        // 表示期間を超えているなら、何もしないで返る
                        return;
                    }
                }
            }

            // Updating the clock first lets child scenes read it as their ParentTriggerTime.
            CurrentTime = CalcCurrentTime(); 

            base.StandBy(param);

            // シーンは無限の管轄エリアを持つ
            foreach (var child in Children)
            {
                child.StandBy(param);
            }
        }

        /// <summary>
        /// Running preview at the given parent time. Past the end without out-of-time display, the
        /// scene releases its resources instead of forwarding.
        /// </summary>
        public override void StandByRunningPreview(long time)
        {
            base.StandByRunningPreview(time);

            // 表示期間であれば、直下の兄弟要素に処理を回す
            if (time - BeginTime > Duration)
            {
                // The window test uses the time argument; CurrentTime is still refreshed so
                // ReleaseResource sees current values.
                if (!VisibleOutOfTime)
                {
                    // 表示期間を超えているなら、リソースを破棄する
                    CurrentTime = CalcCurrentTime();
                    ReleaseResource(StandByControlParam.StandByPreview);
                    return;
                }
            }

            // Children get the scene's local time from CalcCurrentTime, which reads
            // ParentTriggerTime rather than the argument.
            time = CalcCurrentTime();

            foreach (var child in Children)
            {
                child.StandByRunningPreview(time);
            }
        }

        /// <summary>
        /// While the scene has not passed its end (parentcurrent up to Duration, including before
        /// BeginTime) and the request is not FinalizePreRender, only the children release their
        /// resources and the scene keeps its own. Otherwise children and then the base class
        /// release everything.
        /// </summary>
        public override void ReleaseResource(StandByControlParam param)
        {
            // 表示開始位置を算出する
            long parentcurrent = ParentTriggerTime - BeginTime;
            // freezeリソースかどうかの判断基準
            if (param != StandByControlParam.FinalizePreRender && parentcurrent <= Duration)
            {
                // 単純なリソースクリアなら自分が生きているかどうかに関係なくクリア
                foreach (var child in Children)
                {
                    child.ReleaseResource(param);
                }
                return;
            }

            // A StandByPreRender release arriving after the end is promoted to FinalizePreRender
            // for children and the base class. Example: Duration 1000 and offset 1200 finalize
            // everything.
            if (param == StandByControlParam.StandByPreRender)
            {
                // プリレンダーの終了コマンドで破棄するようにする
                param = StandByControlParam.FinalizePreRender;
            }

            foreach (var child in Children)
            {
                child.ReleaseResource(param);
            }
            // 親クラスのリソースを全破棄する
            base.ReleaseResource(param);

        }

        /// <summary>
        /// Returns whether the next frame is ready. A scene outside its window without out-of-time
        /// display has nothing to prepare and reports ready.
        /// </summary>
        public override bool StandByNextFrame(long time)
        {
            if (!VisibleOutOfTime)
            {
                // Checks are made against the time argument, but children are asked with the
                // scene's own computed local time.
                if (time < BeginTime)
                {
                    return true;
                }

                if (time - BeginTime > Duration)
                {
                    return true;
                }
            }

            // シーンは無分別の管轄エリアを持つ
            time = CalcCurrentTime();

            foreach (var child in Children)
            {
                // Stops at the first child that is not ready; later children are not asked. An
                // empty Children list counts as ready.
                if (!child.StandByNextFrame(time))
                {
                    return false;
                }
            }

            return true;
        }

        public override void ResourceCheck(List<string> checklist)
        {
            base.ResourceCheck(checklist);

            foreach (var item in Children)
            {
                // Null entries are skipped by the null-conditional call.
                item?.ResourceCheck(checklist);
            }
        }

        /// <summary>
        /// Rebuilds Children from ChildElementItems: disposes all existing children, then creates
        /// one control per view model and wires it to this scene.
        /// </summary>
        private void ReCreateChild()
        {
            try
            {
                // A null collection is reported and leaves the existing children untouched.
                if (ChildElementItems == null)
                {
                    throw new PhotoMovieException(BasicErrorCode.ParamIsNull, "Templates", GetType());
                }

                // Existing children are disposed before the list is cleared, so they are not left
                // holding resources.
                foreach (IChildControlBase obj in Children)
                {
                    // 子要素を破棄する
                    obj.Dispose();
                }
                Children.Clear();

                foreach (IBasicViewModel child in ChildElementItems)
                {
                    // A null item throws outside the per-item try, ending the loop; children
                    // created before it stay in the list and DoUpdate is skipped.
                    if (child == null)
                    {
                        throw new PhotoMovieException(BasicErrorCode.ParamIsNull, "ChildElementItems::item", GetType());
                    }

                    try
                    {
                        // 型から自動的にコントロールを作成する（ファクトリデザインパターン）
                        ChildControlBase obj = ObjectCreator.CreateControl(child.TargetControl);

                        // 作成したオブジェクトのParentプロパティを切っておく
                        SetParentCanvas(obj, null);
                        // ParentCanvas is cleared and both ParentScene and Parent point at this
                        // scene; child scenes then read this scene's CurrentTime and Duration as
                        // their parent values.
                        SetParentScene(obj, this);
                        obj.Parent = this;
                        // Setting DataContext last supplies the view model for the child's
                        // bindings once its parents are set.
                        obj.DataContext = child;
                        Children.Add(obj);
                    }
                    catch (CommonException e)
                    {
                        // A failure to create one child is reported and that item is skipped; the
                        // remaining items are still created.
                        e.Report();
                    }
                }
                // DoUpdate runs once after the whole list is rebuilt.
                DoUpdate();
            }
            catch (CommonException ce)
            {
                ce.Report();
            }
        }

        /// <summary>
        /// Runs when the ChildElementItems property is replaced. The change args and
        /// ChildElementItems_CollectionChanged, the same handler Dispose detaches, go to
        /// ResetCollectionChangeEvents, and the children are then rebuilt.
        /// </summary>
        private static void OnChangedChildElementItem(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            ChildSceneControl thisobj = depend as ChildSceneControl;

            if (thisobj == null)
            {
                return;
            }

            thisobj.ResetCollectionChangeEvents(args, thisobj.ChildElementItems_CollectionChanged);
            thisobj.ReCreateChild();
        }

        /// <summary>
        /// Any collection change (add, remove, move or reset) rebuilds every child; there is no
        /// incremental update.
        /// </summary>
        private void ChildElementItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ReCreateChild();
        }

        /// <summary>
        /// Name lookup: the base class result wins; otherwise children are searched depth-first in
        /// list order and the first match is returned.
        /// </summary>
        public override object GetControl(string name)
        {
            var ret = base.GetControl(name);

            if (ret != null)
            {
                return ret;
            }

            foreach (var child in Children)
            {
                ret = child.GetControl(name);
                if (ret != null)
                {
                    return ret;
                }
            }
            return null;
        }

        /// <summary>
        /// The base cache is released first, then each child's.
        /// </summary>
        public override void ReleaseCache()
        {
            base.ReleaseCache();

            foreach (var child in Children)
            {
                child.ReleaseCache();
            }
        }

        /// <summary>
        /// Converts a span given as fractions of this scene's 0..1 range into real time, accounting
        /// for the enter/leave segments whose time is fixed rather than proportional. Example: real
        /// duration 10000 with enter ratio 0.2 and time 1000, begin 0.1 and duration 0.5 gives 500
        /// + 9000*(0.4/0.8) = 5000.
        /// </summary>
        public long GetRealDuration(double begin, double duration)
        {
            // 前処理等を計算した結果の、開始位置から終了位置までの時間を算出する
            long hikkon = GetMyRealDuration();

            // The full range needs no splitting and returns the scene's whole real duration.
            if (begin == 0 && duration == 1.0)
            {
                return hikkon;
            }

            long prehikkon = 0;     // 進入分
            var end = begin + duration;

            // end is computed before the enter trimming below, so the leave test uses the span's
            // original end.
            if (EnterTimeCordinate)
            {
                if (begin < EnterTimeCordinateRatio)
                {
                    // A span lying wholly inside the enter segment is a proportion of
                    // EnterTimeCordinateTime; e.g. duration 0.1 with ratio 0.2 and time 1000 gives
                    // 500.
                    if ((begin + duration) < EnterTimeCordinateRatio)
                    {
                        // 終了が進入内だったら、進入の割合だけ計算して返す
                        return (long)(EnterTimeCordinateTime * (duration / EnterTimeCordinateRatio));
                    }

                    // 計算開始が進入内だったら、進入の割合だけ計算に参加する
                    prehikkon = (long)(EnterTimeCordinateTime * ((EnterTimeCordinateRatio - begin) / EnterTimeCordinateRatio));
                    // The part inside the enter segment is converted by prehikkon and removed from
                    // the span, which then starts at the segment's end.
                    duration -= EnterTimeCordinateRatio - begin;
                    begin = EnterTimeCordinateRatio;
                }
            }

            long posthikkon = 0;     // 退出分

            if (LeaveTimeCordinate)
            {
                var ltime = 1.0 - LeaveTimeCordinateRatio;

                if (end > ltime)
                {
                    // A span starting inside the leave segment is a proportion of
                    // LeaveTimeCordinateTime.
                    if (begin > ltime)
                    {
                        return (long)(LeaveTimeCordinateTime * (duration / LeaveTimeCordinateRatio));
                    }
                    // The part past 1-LeaveTimeCordinateRatio is converted by posthikkon and
                    // removed from the proportional span.
                    posthikkon = (long)(LeaveTimeCordinateTime * ((end - ltime) / LeaveTimeCordinateRatio));
                    duration -= (end - ltime);
                }
            }

            // 引けるものを引いてから、現在位置と終了位置で計算する
            long basic = hikkon - (EnterTimeCordinateTime + LeaveTimeCordinateTime);
            // The middle share excludes only the enabled segments, because the ratio and time
            // getters report 0 for disabled corrections.
            double leftratio = 1.0 - (EnterTimeCordinateRatio + LeaveTimeCordinateRatio);

            // 万が一の防御策
            if (basic < 0)
            {
                basic = 0;
            }
               
            // The remaining fraction is scaled against the middle share; e.g. 0.4 of a 0.8 share
            // of 9000 gives 4500.
            basic = (long)(basic * (duration / leftratio));

            return prehikkon + basic + posthikkon;
        }

        /// <summary>
        /// Tick-based form: both values become fractions of Duration. Example: Duration 2000, begin
        /// 200 and duration 1000 give 0.1 and 0.5.
        /// </summary>
        public long GetRealDuration(long begin, long duration)
        {
            double dbegin = ((double)begin) / Duration;
            double dduration = ((double)duration) / Duration;
            return GetRealDuration(dbegin, dduration);
        }

        /// <summary>
        /// The real duration comes from ParentCanvas, which must be set when this is called.
        /// </summary>
        protected long GetMyRealDuration()
        {
            return ParentCanvas.GetRealDuration(BeginTime, Duration);
        }

        /// <summary>
        /// Real time from the scene start to the fractional position pos, the single-point
        /// counterpart of GetRealDuration. Example: real duration 10000 with enter ratio 0.2 and
        /// time 1000 maps 0.1 to 500 and 0.6 to 1000 + 9000*(0.4/0.8) = 5500.
        /// </summary>
        public long GetRealPosition(double pos)
        {
            // 前処理等を考慮した、表示開始時間から引数posに与えた割合の位置に達するまでの時間を求める

            if (EnterTimeCordinate)
            {
                // Positions inside the enter segment return early, before GetMyRealDuration is
                // consulted.
                if (pos < EnterTimeCordinateRatio)
                {
                    return (long)(EnterTimeCordinateTime * (pos / EnterTimeCordinateRatio));
                }
            }

            // value is the real time left for the proportional middle, clamped at 0 when the fixed
            // segments exceed the whole.
            long value = GetMyRealDuration();
            value -= (EnterTimeCordinateTime + LeaveTimeCordinateTime);

            if (value < 0)
            {
                value = 0;
            }

            if (LeaveTimeCordinate)
            {
                var ltime = 1.0 - LeaveTimeCordinateRatio;

                if (pos > ltime)
                {
                    // Past the leave threshold the full enter time and middle are added, plus the
                    // elapsed proportion of LeaveTimeCordinateTime.
                    long postvalue = (long)(LeaveTimeCordinateTime * ((pos - ltime) / LeaveTimeCordinateRatio));
                    return EnterTimeCordinateTime + value + postvalue;
                }
            }

            var remainratio = 1.0 - (EnterTimeCordinateRatio + LeaveTimeCordinateRatio);
            pos -= EnterTimeCordinateRatio;
            // Position measured from the end of the enter segment, as a share of the middle ratio.
            value = (long)(value * (pos / remainratio));

            return EnterTimeCordinateTime + value;
        }

        /// <summary>
        /// Tick form: the time becomes a fraction of Duration before conversion.
        /// </summary>
        public long GetRealPosition(long time)
        {
            var ratio = ((double)time) / Duration;
            return GetRealPosition(ratio);
        }

        /// <summary>
        /// Alignment bounds are in scene-local units: 0 to Width horizontally and 0 to Height
        /// vertically, independent of LeftPos and TopPos.
        /// </summary>
        public override double AlignLeft
        {
            get
            {
                return 0.0;
            }
        }

        public override double AlignTop
        {
            get
            {
                return 0.0;
            }
        }

        public override double AlignBottom
        {
            get
            {
                return Height;
            }
        }

        public override double AlignRight
        {
            get
            {
                return Width;
            }
        }

        /// <summary>
        /// 自分が管理する子供
        /// </summary>
        public List<IChildControlBase> Children
        {
            // Replaced only by the constructor and Dispose; ReCreateChild refills the same list.
            get;
            private set;
        }

        /// <summary>
        /// Typed wrapper over the dependency property; assigning a new collection triggers a full
        /// rebuild through OnChangedChildElementItem.
        /// </summary>
        public ObservableCollection<IBasicViewModel> ChildElementItems
        {
            get { return (ObservableCollection<IBasicViewModel>)GetValue(ChildElementItemsProperty); }
            set { SetValue(ChildElementItemsProperty, value); }
        }

        /// <summary>
        /// Alias for the parent's current time, used as the reference by AnimationTimeByStage.
        /// </summary>
        public long TriggerTime
        {
            get
            {
                return ParentTriggerTime;
            }
        }

        /// <summary>
        /// Resolves MyBeginTime: a rate is a truncated fraction of the parent's duration, otherwise
        /// the stored absolute value. Example: ParentDuration 10000 and rate 0.25 give 2500.
        /// </summary>
        public long BeginTime
        {
            get
            {
                if (MyBeginTime.IsTimeRate)
                {
                    return (long)(ParentDuration * MyBeginTime.TimeRate);
                }
                else
                {
                    return MyBeginTime.TimeValue;
                }
            }
        }

        /// <summary>
        /// Resolved the same way as BeginTime. The setter has an empty body, so assignments through
        /// it have no effect.
        /// </summary>
        public override long Duration
        {
            get
            {
                if (MyDuration.IsTimeRate)
                {
                    return (long)(ParentDuration * MyDuration.TimeRate);
                }
                else
                {
                    return MyDuration.TimeValue;
                }
            }
            protected set
            {
            }
        }

        /// <summary>
        /// Read by name from Parent through ViewModelHelper; for a scene built by ReCreateChild
        /// this is the enclosing scene's resolved Duration.
        /// </summary>
        public long ParentDuration
        {
            get
            {
                return (long)ViewModelHelper.GetPropValue(Parent, "Duration");
            }
        }

        /// <summary>
        /// The parent's CurrentTime; for nested scenes this is the enclosing scene's corrected
        /// local time, so corrections compound down the tree.
        /// </summary>
        public long ParentTriggerTime
        {
            get
            {
                return (long)ViewModelHelper.GetPropValue(Parent, "CurrentTime");
            }
        }

        /// <summary>
        /// Written by DoRender, UpdateAnimationTime, StandBy and StandByRunningPreview; child
        /// scenes read it as their ParentTriggerTime.
        /// </summary>
        public override long CurrentTime
        {
            get;
            protected set;
        }

        /// <summary>
        /// Stage-resolved time from StageSelect, used by DoRender to pick the polygon shape at this
        /// moment.
        /// </summary>
        public override long AnimationTime
        {
            get;
            protected set;
        }

        /// <summary>
        /// Raw bound parameter; use BeginTime for the resolved value.
        /// </summary>
        public AnimationTimeParameter MyBeginTime
        {
            get { return (AnimationTimeParameter)GetValue(BeginTimeProperty); }
            set { SetValue(BeginTimeProperty, value); }
        }

        public AnimationTimeParameter MyDuration
        {
            get { return (AnimationTimeParameter)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// 背景色
        /// </summary>
        public DesignColor BgColor
        {
            // Used to clear sub-render targets and to fill the scene area before children draw.
            get { return (DesignColor)GetValue(BgColorProperty); }
            set { SetValue(BgColorProperty, value); }
        }

        /// <summary>
        /// Clipが指定されたかどうかを取得、設定します
        /// </summary>
        public bool Clip 
        { 
            // Selects the texture branches of DoRender and affects CalcLogicalAspect and whether
            // the UniformToFill overflow is reflected in aspectrect.
            get { return (bool)GetValue(ClipProperty); } 
            set { SetValue(ClipProperty, value); } 
        } 

        /// <summary>
        /// 水平方向のアスペクト比
        /// </summary>
        public double AspectHorz
        {
             get { return (double)GetValue(AspectHorzProperty); } 
             set { SetValue(AspectHorzProperty, value); } 
        }

        /// <summary>
        /// 垂直方向のアスペクト比
        /// </summary>
        public double AspectVert
        {
            get { return (double)GetValue(AspectVertProperty); } 
            set { SetValue(AspectVertProperty, value); } 
        }

        public SolidAspect SolidAspectMode
        {
            get { return (SolidAspect)GetValue(SolidAspectModeProperty); } 
            set { SetValue(SolidAspectModeProperty, value); } 
        }

        public ObjectAlignHorz StretchHorzAlign
        {
            get { return (ObjectAlignHorz)GetValue(StretchHorzAlignProperty); } 
            set { SetValue(StretchHorzAlignProperty, value); } 
        }

        public ObjectAlignVert StretchVertAlign
        {
            get { return (ObjectAlignVert)GetValue(StretchVertAlignProperty); }
            set { SetValue(StretchVertAlignProperty, value); }
        }

        /// <summary>
        /// When false, the enter ratio and time getters report 0 while the stored values are kept.
        /// </summary>
        public bool EnterTimeCordinate
        {
            get { return (bool)GetValue(EnterTimeCordinateProperty); }
            set { SetValue(EnterTimeCordinateProperty, value); }
        }

        public bool LeaveTimeCordinate
        {
            get { return (bool)GetValue(LeaveTimeCordinateProperty); }
            set { SetValue(LeaveTimeCordinateProperty, value); }
        }

        /// <summary>
        /// Returning 0 when disabled lets the sums in CalcAdjustCurrentTime, GetRealDuration and
        /// GetRealPosition include only enabled segments without extra checks.
        /// </summary>
        public double EnterTimeCordinateRatio
        {
            get 
            {
                if (!EnterTimeCordinate)
                {
                    return 0.0;
                }
                return (double)GetValue(EnterTimeCordinateRatioProperty); 
            }
             set { SetValue(EnterTimeCordinateRatioProperty, value); } 
        }

        public long EnterTimeCordinateTime
        {
            get 
            {
                if (!EnterTimeCordinate)
                {
                    return 0;
                }
                return (long)GetValue(EnterTimeCordinateTimeProperty); 
            }
             set { SetValue(EnterTimeCordinateTimeProperty, value); } 
        }

        public double LeaveTimeCordinateRatio
        {
            get 
            {
                if (!LeaveTimeCordinate)
                {
                    return 0.0;
                }
                return (double)GetValue(LeaveTimeCordinateRatioProperty); 
            }
             set { SetValue(LeaveTimeCordinateRatioProperty, value); } 
        }

        public long LeaveTimeCordinateTime
        {
            get 
            {
                if (!LeaveTimeCordinate)
                {
                    return 0;
                }
                return (long)GetValue(LeaveTimeCordinateTimeProperty); 
            }
             set { SetValue(LeaveTimeCordinateTimeProperty, value); } 
        }


        /// <summary>
        /// An explicit True or False on this scene wins. Any other setting inherits from the
        /// nearest enclosing ChildSceneControl through ParentCanvas.ParentScene, recursing upward;
        /// with no such ancestor the result is false.
        /// </summary>
        public bool VisibleOutOfTime
        {
            get 
            {
                // 手動でTrueに設定されているなら、親を見る必要はない
                if (MyVisibleOutOfTime == OutOfTimeOrder.True)
                {
                    return true;
                }

                // 手動でFalseに設定されているなら、親を見る必要はない
                if (MyVisibleOutOfTime == OutOfTimeOrder.False)
                {
                    return false;
                }
                    
                if (ParentCanvas == null)
                {
                    return false;
                }

                var parentscene = ParentCanvas.ParentScene as ChildSceneControl;

                if (parentscene == null)
                {
                    return false;
                }

                return parentscene.VisibleOutOfTime;
            }
        }

        /// <summary>
        /// Raw tri-state value behind VisibleOutOfTime; its default False turns inheritance off
        /// unless another value is bound.
        /// </summary>
        public OutOfTimeOrder MyVisibleOutOfTime
        {
            get { return (OutOfTimeOrder)GetValue(VisibleOutOfTimeProperty); }
            set { SetValue(VisibleOutOfTimeProperty, value); }
        }

        public bool ProjectionOrigin
        {
            get { return (bool)GetValue(ProjectionOriginProperty); }
            set { SetValue(ProjectionOriginProperty, value); }
        }

        /// <summary>
        /// View model for the polygon; a change rebuilds MyPoly through OnChangedPoly.
        /// </summary>
        public IBasicViewModel Poly
        {
            get { return (IBasicViewModel)GetValue(PolyProperty); }
            set { SetValue(PolyProperty, value); }
        }

        /// <summary>
        /// When set, DoRender draws the children's texture onto this polygon instead of the scene
        /// rectangle.
        /// </summary>
        protected PolyResource MyPoly
        {
            get;
            set;
        }

        /// <summary>
        /// Keeps MyPoly in step with Poly: null clears it, otherwise a new PolyResource is built.
        /// </summary>
        private static void OnChangedPoly(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var childscene = depend as ChildSceneControl;
            if (childscene == null)
            {
                return;
            }
            if (childscene.Poly == null)
            {
                childscene.MyPoly = null;
                return;
            }
            // The resource is initialized from the view model and given this scene as Parent
            // before being assigned to MyPoly.
            var res = new PolyResource();
            res.Initialize(childscene.Poly);
            res.Parent = childscene;
            childscene.MyPoly = res;
        }
    }
}
