/*
 * Renders a timed scene that builds one child control per entry of its Templates collection and
 * passes rendering, stand-by, resource release, hit testing and animation timing on to those
 * children. Times are taken relative to the scene: TriggerTime, read from the parent, minus
 * BeginTime, and most operations do nothing or stop early when that offset is outside 0..Duration.
 * DoRender composes the scene matrix and either draws children straight onto the target or, when a
 * shader applies, draws them into an offscreen texture first. Pre-render and preview progress are
 * tracked separately, and StandBy, DoRender and ReleaseResource move those states between Initial,
 * StandBy and Running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;

/// Δείχνει τα content (child control) που είναι maped στο Templates property.

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    public class SceneControl : StageHandleControlBase
    {
        /// <summary>
        /// Size of the last render target seen by DoRender, kept so GetBaseRenderSize can scale it;
        /// stays 0x0 until the first render.
        /// </summary>
        private Size _nearestRenderSize = new Size(0.0, 0.0);

        public SceneControl()
            : base()
        { Children = new List<IChildControlBase>();

            // Pre-render and preview states start as Initial, which is what ReleaseResource checks
            // before it frees pre-render resources.
            MyInnerPrerenderStatus = InnerStatus.Initial;
            MyInnerPreviewStatus = InnerStatus.Initial;
        }

        protected override void Dispose(bool disposing)
        {

            // Children are disposed and the list is set to null, so the methods below that iterate
            // Children must not be called after disposal.
            if (disposing)
            {
                if (Templates != null)
                    Templates.CollectionChanged -= new NotifyCollectionChangedEventHandler(TemplatesCollectionChanged);

                if (Children != null)
                {
                    foreach (var item in Children)
                        item.Dispose();

                    Children.Clear();
                    Children = null;
                }
            }
            base.Dispose(disposing);
        }

        protected override void DataBinding()
        {
            DoBind(ObjectNameProperty);
            DoBind(WidthProperty);
            DoBind(HeightProperty);
            DoBind(TopPosProperty);
            DoBind(LeftPosProperty);
            DoBind(BeginTimeProperty);
            DoBind(DurationProperty);
            DoBind(TemplatesProperty);
            DoBind(ActiveProperty);
            DoBind(BgColorProperty);
            // The last three bindings pass a second name next to the property.
            DoBind(PixelShaderEffectsProperty, "ActiveEffects");
            DoBind(MatrixsProperty, "ActiveMatrixs");
            DoBind(AnimationsProperty, "ActiveAnimations");
            base.DataBinding();
        }

        public List<IChildControlBase> Children
        { get;private set;
        }
        protected InnerStatus MyInnerPrerenderStatus
        { get;set;
        }
        protected InnerStatus MyInnerPreviewStatus
        { get;set;
        }

        public override long CurrentTime
        { protected set;get;
        }

        /// <summary>
        /// Maps the scene offset to the time given to the contents. Outside 0..Duration the raw
        /// offset is returned, and with IncludeAction the offset is returned as is. Otherwise the
        /// lead-in is clamped to 0 and the tail to ContentsDuration. Example: BeginTime 1000,
        /// TriggerTime 1500, PrevDurationTime 200, PostDurationTime 300, Duration 2000: the offset
        /// is 500, which is past 200 and before 1700, so the result is 300.
        /// </summary>
        protected long CalcCurrentTime()
        { long deltaTime = TriggerTime - this.BeginTime;
            if (deltaTime < 0 || deltaTime > this.Duration) return deltaTime;
        
            if (this.IncludeAction)
            { return deltaTime; }
            else if (deltaTime < PrevDurationTime)
            { return 0; }
            else if (deltaTime < Duration - PostDurationTime)
            { return deltaTime - PrevDurationTime; }
            else return ContentsDuration;
        }

    public override void DoRender(WPFLibCore.CD2DRenderTarget rendertarget, Common.DesignMatrix4x4 matrix)
        {
            // The size is stored before the Active check, so GetBaseRenderSize tracks the target
            // even while the scene is hidden.
            _nearestRenderSize = rendertarget.GetSize();
            if(!Active)
                return;

            /// ここでは, DataBindingされていないプロパティにアクセスしている。
            /// そのため, UpdateAnimationTime 以降のタイミングでないとアニメーションが行われない
            if (rendertarget == null)
                throw new Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.nul, "rendertarget", this.GetType());
            if (matrix == null)
                throw new Common.PhotoMovie.PhotoMovieException(Quarovan.WPFLib.Common.BasicErrorCode.nul, "matrix", this.GetType());

            Common.CSEngineLogger.Logging("Enter / SceneControl::DoRender");

            // Outside the scene window nothing is drawn, and CurrentTime and the running states
            // are left unchanged.
            long deltaTime = TriggerTime - this.BeginTime;
            if (deltaTime < 0 || deltaTime > Duration)
            { return; }

            CurrentTime = CalcCurrentTime();
            AnimationTime = StageSelect(deltaTime);
            
            // Only the state that matches the current play mode is marked Running.
            if (MyStatus == Quarovan.WPFLib.ViewModels.PhotoMovie.PlayStatus.PreRender)
                MyInnerPrerenderStatus = InnerStatus.Running;
            else
                MyInnerPreviewStatus = InnerStatus.Running;

            Common.ShaderResult ret = GetShaderReseult();
            // A fully transparent shader result skips all drawing, including the background.
            if (Common.ShaderResultCalc.IsShaderTransparent(ret))
            { return; }

            // The unit rectangle is scaled to Width x Height, moved to LeftPos/TopPos, and then
            // combined with the scene's own matrix and the incoming parent matrix, in that order.
            Common.DesignMatrix4x4 baseMatrix = new Common.DesignMatrix4x4();
            Rect _rect = new Rect(0.0, 0.0, 1.0, 1.0);
            Common.MatrixCalculator.MatrixScaling(baseMatrix, this.Width, this.Height, 1.0);
            Common.MatrixCalculator.MatrixTranslation(baseMatrix, this.LeftPos, this.TopPos, 0);
            Common.MatrixCalculator.Mul(baseMatrix, GetMyMatrix(rendertarget));
            Common.MatrixCalculator.Mul(baseMatrix, matrix);

            Common.DesignMatrix4x4 resultMatrix = new Common.DesignMatrix4x4();
            // resultMatrix keeps the finished transform, because children receive baseMatrix and
            // it is restored from this copy before each child.
            resultMatrix.Copy(baseMatrix);

            RenderWidth = 1.0;
            RenderHeight = 1.0;
            RenderMatrix = resultMatrix;

            if (Common.ShaderResultCalc.IsShaderEffective(ret))
            {
                Rect _unitRect = new Rect(0.0, 0.0, 1.0, 1.0);
                Size sz = rendertarget.GetSize();
                WPFLibCore.DesignTexture texture = null;
                WPFLibCore.CD2DRenderTarget subrendertarget = null;
                Common.DesignColor bgColor = new Common.DesignColor() { Red = 1.0, Green = 1.0, Blue = 1.0, Alpha = 0.0 };
                try
                {
                    texture = new WPFLibCore.DesignTexture();
                    subrendertarget = new WPFLibCore.CD2DRenderTarget();
                    // The offscreen texture matches the integer-truncated size of the real target,
                    // so the children draw at the same resolution before the shader is applied.
                    texture.CreateTexture(WPFLibCore.D3DTextureType.Private, (int)sz.Width, (int)sz.Height);
                    subrendertarget.CreateRenderTarget(texture);
                    // The offscreen target is first cleared to transparent white, so areas the
                    // background and children leave uncovered stay transparent for the shader
                    // pass.
                    subrendertarget.ClearScreen(bgColor);

                    subrendertarget.FillRect(BgColor, _rect, baseMatrix);
                    foreach (var item in Children)
                    {
                        // Each child gets baseMatrix reset to the scene transform, so a change one
                        // child makes to the matrix cannot reach the next child.
                        baseMatrix.Copy(resultMatrix);
                        item.DoRender(subrendertarget, baseMatrix);
                    }
                    Common.DesignMatrix4x4 dest = new Common.DesignMatrix4x4();
                    // The texture is drawn onto the real target through the scene's pixel shader
                    // stage using unit source and destination rectangles.
                    DoStagingPixelShader(rendertarget, texture, _unitRect, _unitRect, dest, true, true, null);
                }
                finally
                {
                    // The texture and sub target are disposed in finally, so they are freed even
                    // when a child render or the shader pass throws.
                    if (texture != null)
                        texture.Dispose();
                    if (subrendertarget != null)
                        subrendertarget.Dispose();
                }
            }
            else
            {
                rendertarget.FillRect(BgColor, _rect, baseMatrix);
                // Children are drawn in list order, so later children cover earlier ones; HitTest
                // searches in reverse for the same reason.
                foreach (var item in Children)
                {
                    baseMatrix.Copy(resultMatrix);
                    item.DoRender(rendertarget, baseMatrix);
                }
            }
            Common.CSEngineLogger.Logging("Leave / SceneControl::DoRender");
        }

        public override double CalcLogicalAspect()
        { return this.Height / this.Width; }

        public override Size GetRenderingScale()
        { return new Size(Width, Height); }

        public override Size GetOwnBaseRenderSize(double width, double height)
        { return GetBaseRenderSize(width, height); }

        /// <summary>
        /// Scales the last render-target size by the given factors. Example: a 1920x1080 target
        /// with factors 0.5 and 0.25 gives 960x270.
        /// </summary>
        public Size GetBaseRenderSize(double width, double height)
        { Size sz = _nearestRenderSize;
            sz.Width *= width;
            sz.Height *=height;
            return sz; }

        public override void StandBy(Behavior.StandByControlParam param)
        {
            // The state for this mode is reset to Initial first, so an early return below leaves
            // it at Initial.
            if (param == Quarovan.WPFLib.Behavior.StandByControlParam.StandByPreRender)
                MyInnerPrerenderStatus = InnerStatus.Initial;
            else
                MyInnerPreviewStatus = InnerStatus.Initial;

            base.StandBy(param);
            
            long deltaTime = TriggerTime - this.BeginTime;
            switch (param)
            {
                case Quarovan.WPFLib.Behavior.StandByControlParam.StandByPreview:
                case Quarovan.WPFLib.Behavior.StandByControlParam.StandByStop:
                    // For preview and stop, a scene whose window has already ended is not
                    // prepared, and its children are not stood by. A scene that has not yet
                    // started is still prepared.
                    if (deltaTime > this.Duration)
                    { return; }
                    break;
                default: 
                    break;
            }

            CurrentTime = CalcCurrentTime();

            foreach (var item in Children)
                item.StandBy(param);
            // StandBy is reached only after every child has been stood by.
            if (param == Quarovan.WPFLib.Behavior.StandByControlParam.StandByPreRender)
                MyInnerPrerenderStatus = InnerStatus.StandBy;
            else
                MyInnerPreviewStatus = InnerStatus.StandBy;
        }

    /// <summary>
    /// The time argument is not used. The scene works out its own offset from TriggerTime and
    /// passes the content time from CalcCurrentTime to its children.
    /// </summary>
    public override void StandByRunningPreview(long time)
        {
            long deltaTime = TriggerTime - this.BeginTime;
            if (deltaTime > Duration)
            { ReleaseResource(Quarovan.WPFLib.Behavior.StandByControlParam.StandByPreview);
                return; }
            else
            { base.StandByRunningPreview(deltaTime); }

            deltaTime = CalcCurrentTime();

            foreach (var item in Children)
                item.StandByRunningPreview(deltaTime);
        }

        public override void ReleaseResource(Behavior.StandByControlParam param)
        {
            /// 無意味な2重初期化の防止
            if ( param == Quarovan.WPFLib.Behavior.StandByControlParam.StandByPreRender
            || param == Quarovan.WPFLib.Behavior.StandByControlParam.FinalizePreRender)
            {
                // For pre-render requests, a scene still at Initial has nothing to free and
                // returns at once.
                if(MyInnerPrerenderStatus == InnerStatus.Initial)
                { return; }
            }
            
            // While the scene has not yet passed its end, and the request is not a finalize, only
            // the children release. The scene's own base resources are kept for later frames.
            if (param != Behavior.StandByControlParam.FinalizePreRender
             && TriggerTime - this.BeginTime <= Duration)
            { foreach (var item in Children)
                    item.ReleaseResource(param);
                return;
            }

            // A pre-render stand-by that reaches this point is raised to a finalize, so base and
            // children both free their pre-render resources fully.
            if (param == Behavior.StandByControlParam.StandByPreRender)
                param = Behavior.StandByControlParam.FinalizePreRender;
            base.ReleaseResource(param);
            foreach (var item in Children)
                item.ReleaseResource(param);

            // After the raise above, only FinalizePreRender can match here, and the pre-render
            // state returns to Initial so the check at the top skips repeat calls.
            if (param == Quarovan.WPFLib.Behavior.StandByControlParam.StandByPreRender
             || param == Quarovan.WPFLib.Behavior.StandByControlParam.FinalizePreRender)
                MyInnerPrerenderStatus = InnerStatus.Initial;
        }

        public override bool StandByNextFrame(long time)
        {
            // The time is made relative to the scene. Outside the window the scene reports itself
            // ready without asking its children.
            time = time - BeginTime;
            if (time < 0 || time > this.Duration)
                return true;
           
            foreach (var item in Children)
            {
                // The first child that is not ready makes the whole scene not ready. An empty
                // Children list counts as ready.
                if (!item.StandByNextFrame(time))
                    return false;
            }
            return true;
        }

        public override void ResourceCheck(List<string> checklist)
        { base.ResourceCheck(checklist);
          foreach (var item in Children) { item?.ResourceCheck(checklist); }
        }

        // コレクション操作時に呼ばれるイベントハンドラ
        public void TemplatesCollectionChanged(
          object sender, NotifyCollectionChangedEventArgs args)
        {
            // Any add, remove, move or reset in Templates rebuilds every child, not only the
            // changed entries.
            RecreateTemplate();
        }

        public ObservableCollection<ViewModels.PhotoMovie.IBasicViewModel> Templates
        {
            get { return (ObservableCollection<ViewModels.PhotoMovie.IBasicViewModel>)GetValue(TemplatesProperty); }
            set { SetValue(TemplatesProperty, value); }
        }

        public static readonly DependencyProperty TemplatesProperty =
            DependencyProperty.Register("Templates",
                                        typeof(ObservableCollection<ViewModels.PhotoMovie.IBasicViewModel>),
                                        typeof(SceneControl),
                                        new FrameworkPropertyMetadata(new ObservableCollection<ViewModels.PhotoMovie.IBasicViewModel>(), FrameworkPropertyMetadataOptions.AffectsRender, OnChangedTemplates));

    public long TriggerTime
        {
            // Read on every access from the parent's TriggerTime property by name. The unboxing
            // cast needs the returned value to be a boxed long.
            get
            { return (long)ViewModels.ViewModelHelper.GetPropValue(Parent,"TriggerTime"); }
        }

        public long BeginTime
        {
            get { return (Int64)GetValue(BeginTimeProperty); }
            set { SetValue(BeginTimeProperty, value); }
        }

        public static readonly DependencyProperty BeginTimeProperty =
           DependencyProperty.Register("BeginTime",
                                       typeof(Int64),
                                       typeof(SceneControl),
                                       new FrameworkPropertyMetadata((Int64)0,
                                                                     FrameworkPropertyMetadataOptions.AffectsRender));

        public override long Duration
        {
            // The setter is protected, so outside code can change Duration only through binding or
            // the dependency property.
            protected set { SetValue(DurationProperty, value); }
            get { return (Int64)GetValue(DurationProperty); }
        }

        public static readonly DependencyProperty DurationProperty =
           DependencyProperty.Register("Duration",
                                       typeof(Int64),
                                       typeof(SceneControl),
                                       new FrameworkPropertyMetadata((Int64)0,
                                                                     FrameworkPropertyMetadataOptions.AffectsRender));

        public Common.DesignColor BgColor
        {
            get { return (Common.DesignColor)GetValue(BgColorProperty); }
            set { SetValue(BgColorProperty, value); }
        }

        public static readonly DependencyProperty BgColorProperty =
           DependencyProperty.Register("BgColor",
                                       typeof(Common.DesignColor),
                                       typeof(SceneControl),
                                       new FrameworkPropertyMetadata(new Common.DesignColor() { Alpha = 0.0, Red = 1.0, Green = 1.0, Blue = 1.0 }));

        public override Common.AnimationLoopType ActiveAnimationLoop
        { get { return AnimationLoop; } }  

        public override int ActiveAnimationLoopCount
        { get { return this.AnimationLoopCount; } }

        public override long ActiveAnimationLoopTime
        { get { return this.AnimationLoopTime; } }

        private static void OnChangedTemplates(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            SceneControl control = depend as SceneControl;
            if (control == null)
                return;

            // The change args and the scene's collection handler are passed to
            // ResetCollectionChangeEvents, and then the children are rebuilt for the new
            // collection.
            control.ResetCollectionChangeEvents(args, new NotifyCollectionChangedEventHandler(control.TemplatesCollectionChanged));
            control.RecreateTemplate();
        }

        private void RecreateTemplate()
        {
            try
            {
                // A null Templates throws, and the outer catch reports it, so the existing
                // children are left untouched in that case.
                if (Templates == null)
                { throw new Common.PhotoMovie.PhotoMovieException(Common.BasicErrorCode.nul, "Templates", this.GetType()); }
                
                foreach (var item in Children)
                    item?.Dispose();
                Children.Clear();

                foreach (var item in Templates)
                {
                    // Null entries and entries whose creation throws a CommonException are
                    // skipped. Children can therefore be shorter than Templates, but it keeps the
                    // Templates order.
                    if (item == null)
                        continue;

                    try
                    {
                        // The child type comes from the view model's TargetControl. The child is
                        // linked to this scene before its DataContext is set and before it joins
                        // Children.
                        ChildControlBase b = Common.PhotoMovie.ObjectCreator.CreateControl(item.TargetControl);
                        b.Parent = this;
                        SetParentCanvas(b, null);
                        SetParentScene(b, this);

                        /// 初期のIBasicViewModelとIBasicControl間のプロパティバインディングの設定と数値の受け渡し
                        b.DataContext = item;
                        Children.Add(b);
                    }
                    catch (Common.CommonException ce)
                    { ce.Report(); }
                }
            }
            catch (Common.CommonException ce)
            { ce.Report(); }
        }

        public override void RecalcAnimation()
        {
            // The children are recalculated only when this scene is marked dirty; a dirty child
            // under a clean scene is not visited here.
            if (this.AnimationDirty)
            {
                base.RecalcAnimation();
                foreach (var item in Children)
                    item.RecalcAnimation();
            }
        }

        public override void UpdateAnimationTime()
        {
            long deltaTime = TriggerTime - this.BeginTime;
            // Same time update as in DoRender, but with no window check, so it runs even when the
            // scene is outside its time range.
            CurrentTime = CalcCurrentTime();
            AnimationTime = StageSelect(deltaTime);
        }

        public override object GetControl(string name)
        {
            // The scene's own lookup wins; after that, children are searched depth first in list
            // order and the first match is returned.
            object ret = base.GetControl(name);
            if (ret != null)
                return ret;
        
            foreach (var item in Children)
            {
                ret = item.GetControl(name);
                if (ret != null)
                    return ret;
            }
            return null;
        }

        public override DependencyObject HitTest(Point pt)
        {
            long deltaTime = TriggerTime - this.BeginTime;
            if (deltaTime < 0 || deltaTime > this.Duration)
            { return null; }
            // Searching from the last child backwards finds the topmost drawn child first. The
            // scene itself is never returned, only a child's hit.
            for (int i = this.Children.Count - 1; i >= 0; --i)
            {
                var item = Children[i];
                DependencyObject dp = item.HitTest(pt);
                if (dp != null)
                    return dp;
            }
            return null;
        }

        public override void ReleaseCache()
        {
            base.ReleaseCache();
            foreach (var item in Children)
                item.ReleaseCache();
        }

        public override long AnimationTimeByStage(Common.PlayStage stage)
        {
            long deltaTime = TriggerTime - this.BeginTime;

            if (stage == Common.PlayStage.Prev)
            {
                // Lead-in time is the offset capped at PrevDurationTime; a negative offset before
                // the scene starts is returned unchanged.
                if (deltaTime < PrevDurationTime)
                    return deltaTime;
                else
                    return PrevDurationTime;
            }
            else if (stage == Common.PlayStage.Post)
            {
                long PostDuration = PostDurationTime;
                // Tail time counts from the start of the post period. Example: Duration 2000,
                // PostDurationTime 300 and offset 1900 give 1900 - 1700 = 200; an offset of 1700
                // or less gives 0.
                long val = deltaTime - (Duration - PostDuration);
                if (val > 0)
                    return val;
                else
                    return 0;
            }
            else
            {
                /// ここで, PrevDurationTimeを0として換算していることで, 
                /// シーン全体が描画されずに, アクション期間内のみになっているときは
                /// このルートに落ちる。
                if (IncludeAction)
                { return deltaTime; }
                else
                {
                    // The action time is the offset minus the lead-in, clamped to 0..(Duration -
                    // PrevDurationTime - PostDurationTime). Example: Duration 2000, Prev 200, Post
                    // 300 and offset 1900 give 1700, which is capped to 1500.
                    long currentTime = deltaTime - this.PrevDurationTime;
                    if (currentTime < 0)
                        return 0;
                    long actionTime = Duration - (this.PrevDurationTime + this.PostDurationTime);
                    if (currentTime > actionTime)
                        return actionTime;
                    return currentTime;
                }
            }
        }

    }
}
