/*
 * Keeps a tree of child controls in step with an observable list of view models and draws them,
 * together with a background colour, into a Direct2D-style render target. Children are indexed by
 * each view model's HashKey in a hashtable, so rebuilding the list reuses existing controls and
 * disposes only those whose keys are gone. A separate list of stock-image controls is built from
 * Variables and can be looked up by name, here or one canvas up through ParentScene.ParentCanvas.
 * DoRender draws directly, draws through an offscreen texture for a pixel shader pass, or reuses a
 * cached texture that is re-rendered once per Cached interval. Timing values are read by name from
 * Parent, and lifecycle calls such as StandBy, ReleaseResource, ResourceCheck, RecalcAnimation and
 * ReleaseCache are forwarded to the children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Quarovan.WPFLib.Behavior;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    /// <summary>
    /// CanvasControl
    /// </summary>
    public class CanvasControl
        : ChildControlBase
    {
        /// <summary>
        /// Creates every collection up front, so Dispose, DoRender and the forwarding loops can
        /// iterate Children and StockImages before any view model has arrived.
        /// </summary>
        public CanvasControl()
        {
            // Maps each view model's HashKey to the control created for it. ReCreateChild,
            // AddChild and RemoveChild all read this table to decide whether to reuse, create or
            // dispose a control, so it must stay in step with Children.
            _childelementhash = new Hashtable(11);
            Children = new List<IChildControlBase>();
            StockImages = new List<StockImageControl>();
        }

        #region Dispose 
        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Managed cleanup runs only when disposing is true, while base.Dispose is called in
            // both cases. After this block Children, StockImages and the hashtable are null, so
            // members that iterate them must not run on a disposed canvas.
            if (disposing)
            {
                if (ChildElementItems != null)
                {
                    // The handler is detached first so that a later change to the bound collection
                    // cannot call AddChild or RemoveChild after the lists below are gone.
                    ChildElementItems.CollectionChanged -= ChildElementItems_CollectionChanged;
                }

                if (Children != null)
                {
                    foreach (var child in Children)
                    {
                        // The canvas owns its child controls and disposes each of them before
                        // clearing and dropping the list.
                        child.Dispose();
                    }
                    Children.Clear();
                    Children = null;
                }

                if (_childelementhash != null)
                {
                    _childelementhash.Clear();
                    _childelementhash = null;
                }

                if (StockImages != null)
                {
                    // Stock-image controls are owned in the same way and are disposed one by one.
                    foreach (var child in StockImages)
                    {
                        child.Dispose();
                    }
                    StockImages.Clear();
                    StockImages = null;
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region DataBinding
        /// <summary>
        /// Binds each listed dependency property through DoBind before the base class binds its
        /// own. The three calls that take a second argument pass a source name that differs from
        /// the property's own name.
        /// </summary>
        protected override void DataBinding()
        {
            DoBind(ObjectNameProperty);
            DoBind(WidthProperty);
            DoBind(HeightProperty);
            DoBind(TopPosProperty);
            DoBind(LeftPosProperty);
            DoBind(BgColorProperty);
            DoBind(ChildElementItemsProperty);
            DoBind(VariablesProperty);
            DoBind(PixelShaderEffectsProperty, "ActiveEffects");
            DoBind(MatrixsProperty, "ActiveMatrixs");
            DoBind(ActiveProperty);
            DoBind(AnimationsProperty, "ActiveAnimations");
            DoBind(VisibilityProperty);
            DoBind(CachedProperty);
            base.DataBinding();
        }
        #endregion

        #region Property

        /// <summary>
        /// Children
        /// </summary>
        public List<IChildControlBase> Children
        {
            // The controls drawn by DoRender, in draw order. ReCreateChild and AddChild refill
            // this list from ChildElementItems, and RemoveChild takes entries out of it.
            get;
            private set;
        }

        /// <summary>
        /// ParentScene
        /// </summary>
        public ChildControlBase ParentScene
        {
            // The scene above this canvas. It supplies the logical aspect, the rendering scale,
            // the base render size and the real time mapping, and it is the route to the outer
            // canvas for the Trace methods. Without it, GetOwnBaseRenderSize and GetBaseRenderSize
            // throw.
            get;
            set;
        }

        /// <summary>
        /// AnimationTime
        /// </summary>
        public override long AnimationTime
        {
            // Set to CurrentTime by DoRender and UpdateAnimationTime. While a cached texture is
            // being rendered it briefly holds the cache interval's trigger time instead.
            get;
            protected set;
        }

        /// <summary>
        /// StockImages
        /// </summary>
        public List<StockImageControl> StockImages
        {
            // Rebuilt by RecreateVariables whenever Variables changes. Only StockImageViewModel
            // entries produce controls here.
            get;
            private set;
        }

        /// <summary>
        /// TriggerTime
        /// </summary>
        public long TriggerTime
        {
            get
            {
                // Read by name from Parent through ViewModelHelper, then unboxed as long. The
                // value found on Parent must therefore be a boxed long, or the cast throws.
                return (long)ViewModelHelper.GetPropValue(Parent, "TriggerTime");
            }
        }

        /// <summary>
        /// ChildElementItems
        /// </summary>
        public ObservableCollection<IBasicViewModel> ChildElementItems
        {
            // Changing this collection raises OnChangedChildElementItem, and edits to the
            // collection itself reach ChildElementItems_CollectionChanged.
            get { return (ObservableCollection<IBasicViewModel>)GetValue(ChildElementItemsProperty); }
            set { SetValue(ChildElementItemsProperty, value); }
        }

        /// <summary>
        /// BeginTime
        /// </summary>
        [Browsable(false)]
        public long BeginTime
        {
            get
            {
                // Read from Parent by name in the same way as TriggerTime, with the same
                // requirement that the value be a boxed long.
                return (long)ViewModelHelper.GetPropValue(Parent, "BeginTime");
            }
        }

        /// <summary>
        /// Duration
        /// </summary>
        public override long Duration
        {
            get
            {
                // The duration is Parent's ContentsDuration, so StandBy, ReleaseResource, HitTest
                // and GetRealPosition all measure against the parent's content length.
                return (long)ViewModelHelper.GetPropValue(Parent, "ContentsDuration");
            }
            // The setter discards its value, so assignments made through the base class leave
            // Duration unchanged.
            protected set
            {

            }
        }

        /// <summary>
        /// BgColor
        /// </summary>
        public DesignColor BgColor
        {
            // Used to fill the canvas rectangle on the direct and shader paths, and to clear the
            // offscreen surface when a cached texture is rendered.
            get { return (DesignColor)GetValue(BgColorProperty); }
            set { SetValue(BgColorProperty, value); }
        }

        /// <summary>
        /// Variables
        /// </summary>
        public IList<IBasicViewModel> Variables
        {
            // Source list for RecreateVariables. A new list raises OnChangedVariables.
            get { return (IList<IBasicViewModel>)GetValue(VariablesProperty); }
            set { SetValue(VariablesProperty, value); }
        }
        #endregion

        #region DependencyProperty

        /// <summary>
        /// TriggerTime DependencyProperty MyChange
        /// </summary>
        /// <param name="depend"></param>
        /// <param name="args"></param>
        static void OnChangedTriggerTime(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// ChildElementItems DependencyProperty MyChange
        /// </summary>
        /// <param name="depend"></param>
        /// <param name="args"></param>
        static void OnChangedChildElementItem(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            // Ignores calls for any other type. It passes the change arguments and the collection
            // handler to ResetCollectionChangeEvents, then rebuilds every child from the new
            // collection.
            CanvasControl control = depend as CanvasControl;
            if (control == null)
                return;

            control.ResetCollectionChangeEvents(args, control.ChildElementItems_CollectionChanged);
            control.ReCreateChild();
        }

        /// <summary>
        /// ChildElementItems CollectionChanged MyChange
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ChildElementItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset rebuilds everything through ReCreateChild, which also disposes the controls
            // of any keys that have disappeared.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                ReCreateChild();
            }
            else
            {
                // Add, Replace and Move all rebuild Children in collection order through AddChild.
                // Existing controls come from the hashtable and only unseen keys get new controls,
                // so a Move just reorders the list.
                if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace ||
                     e.Action == NotifyCollectionChangedAction.Move)
                {
                    AddChild();
                }

                // Replace reaches both branches. For example, if item A (key a) is replaced by B
                // (key b), AddChild first builds Children from the collection, which now holds B,
                // creating a control for b. RemoveChild then drops a's control from the hashtable
                // and disposes it.
                if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
                {
                    RemoveChild(e.OldItems);
                }
            }
        }

        /// <summary>
        /// DependencyProperty Changed Variables
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        static void OnChangedVariables(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Rebuilds the stock-image controls whenever Variables changes. A CommonException is
            // reported rather than rethrown, so a failed rebuild leaves the property change in
            // place.
            CanvasControl control = d as CanvasControl;
            if (control == null)
                return;

            try
            {
                control.RecreateVariables();
            }
            catch (CommonException causeException)
            {
                causeException.Report();
            }
        }

        /// <summary>
        /// The unit rectangle that the three-argument RenderingHint passes on as its default
        /// region.
        /// </summary>
        private static Rect normalizerect = new Rect(0, 0, 1, 1);

        /// <summary>
        /// ChildElementItemsProperty
        /// </summary>
        public static readonly DependencyProperty ChildElementItemsProperty =
            DependencyProperty.Register("ChildElementItems", typeof(ObservableCollection<IBasicViewModel>), typeof(CanvasControl),
              new FrameworkPropertyMetadata(new ObservableCollection<IBasicViewModel>(),
                  FrameworkPropertyMetadataOptions.AffectsRender, OnChangedChildElementItem));

        /// <summary>
        /// BgColorProperty
        /// </summary>
        public static readonly DependencyProperty BgColorProperty =
            DependencyProperty.Register("BgColor", typeof(DesignColor), typeof(CanvasControl),
                new FrameworkPropertyMetadata(new DesignColor() { Alpha=0, Red=1, Green=1, Blue=1}, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// VariablesProperty
        /// </summary>
        public static readonly DependencyProperty VariablesProperty =
            DependencyProperty.Register("Variables", typeof(IList<IBasicViewModel>), typeof(CanvasControl),
                new FrameworkPropertyMetadata(new List<IBasicViewModel>(), FrameworkPropertyMetadataOptions.AffectsRender, OnChangedVariables));

        #endregion

        #region Function

        /// <summary>
        /// RenderRequest (please use only CompositionTarget.Rendering)
        /// </summary>
        /// <param name="rendertarget"></param>
        public override void DoRender(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            // An inactive canvas returns before any argument check, so null arguments are only
            // rejected while it is active.
            if (!Active)
            {
                return;
            }

            if (rendertarget == null)
            {
                throw new PhotoMovieException(BasicErrorCode.InvalidParam, "rendertarget", GetType());
            }

            if (matrix == null)
            {
                throw new PhotoMovieException(BasicErrorCode.InvalidParam, "matrix", GetType());
            }

            // Entry and exit are logged around the render. An early return or an exception skips
            // the leave entry.
            CSEngineLogger.Logging("Enter / CanvasControl::DoRender");
            //Calc Size
            Size rendertargetsize = rendertarget.GetSize();

            // The finally block makes ReleaseStockImage run on every exit from here on, including
            // the early returns for hidden or transparent states and any exception thrown.
            try 
            {
                    // The animation time is updated before the visibility test, so it stays
                    // current even on frames that draw nothing.
                    AnimationTime = CurrentTime;

                    //表示されていなければ裁く
                    if (Visibility != Visibility.Visible)
                        return;

                    //ピクセルシェーダーの描画結果が無い場合は裁く
                    ShaderResult shaderresult = GetShaderReseult();
                    // When the shader result counts as fully transparent, nothing would show, so
                    // the whole draw is skipped.
                    if (ShaderResultCalc.IsShaderTransparent(shaderresult))
                        return;

                    // Stock textures are prepared at the render target's size before any child
                    // draws, so children that look one up during this pass find it ready.
                    foreach (StockImageControl child in StockImages)
                    {
                        child.DoStockTexture(rendertargetsize);
                    }

                    //子要素用にマトリックスを乗算してコピー
                    DesignMatrix4x4 childmat = new DesignMatrix4x4();
                    Rect rc = new Rect(0, 0, Width, Height);
                    // Builds the child matrix from the canvas's own matrix, a scaling by 1/Width
                    // and 1/Height, and the incoming matrix. The scaling maps the Width by Height
                    // local area onto the unit space the outer matrix works in: with Width 1920
                    // and Height 1080 the factors are 1/1920 and 1/1080. A Width or Height of zero
                    // gives infinite factors.
                    MatrixCalculator.Mul(childmat, GetMyMatrix(rendertarget));
                    MatrixCalculator.MatrixScaling(childmat, 1 / Width, 1 / Height, 1);
                    MatrixCalculator.Mul(childmat, matrix);

                    // This untouched copy lets the direct path give every child the same starting
                    // matrix, whatever the previous child left in childmat. It is also the matrix
                    // stored in RenderMatrix.
                    DesignMatrix4x4 matrixcopy = new DesignMatrix4x4();
                    matrixcopy.Copy(childmat);

                    //Renderingのパラメーターを用意（レンダリングと外しても使うので）
                    this.RenderWidth = Width;
                    this.RenderHeight = Height;
                    this.RenderMatrix = matrixcopy;

                    // Without caching, the canvas is redrawn every frame, either through the
                    // shader pass or directly. Afterwards, any cached texture left from a cached
                    // period is disposed.
                    if (this.Cached == false)
                    {
                        //最初にピクセルシェーダーだけ除外
                        if (ShaderResultCalc.IsShaderEffective(shaderresult))
                        {
                            // The offscreen texture holds the background and children already
                            // transformed by childmat. The using block frees it once the shader
                            // pass has drawn it.
                            using (DesignTexture texture = DrawToTexture(rendertarget, childmat))
                            {
                                var scene = this.Parent as ChildSceneControl;
                                DesignMatrix4x4 mask_matrix = null;
                                // A mask matrix is built only when the parent scene asks for one.
                                // tmp first scales by Width and Height, then applies the same
                                // steps as childmat, so the unit square maps onto the canvas's
                                // area on the target.
                                if (scene != null && scene.CanvasNeedMaskMat == true)
                                {
                                    // Mask描画用行列（領域を1x1に戻す＆x,1,0を含む行列を作る）
                                    DesignMatrix4x4 tmp = new DesignMatrix4x4();
                                    MatrixCalculator.MatrixScaling(tmp, Width, Height, 1);
                                    MatrixCalculator.Mul(tmp, GetMyMatrix(rendertarget));
                                    MatrixCalculator.MatrixScaling(tmp, 1 / Width, 1 / Height, 1);
                                    MatrixCalculator.Mul(tmp, matrix);

                                    mask_matrix = MatrixCalculator.RevTo2DMatrix(tmp);
                                }

                                //ピクセルシェーダーの描画
                                if (texture != null)
                                {
                                    // This local rectangle shadows the static field of the same
                                    // name and has the same value. The full unit rectangle serves
                                    // as both source and destination, because the texture already
                                    // holds the transformed content.
                                    Rect normalizerect = new Rect(0, 0, 1, 1);
                                    DesignMatrix4x4 idmat = new DesignMatrix4x4();
                                    this.DoPixelShader(rendertarget, texture, normalizerect, normalizerect,
                                        idmat, true, true, mask_matrix);
                                }
                            }
                        }
                        else
                        {
                            //ピクセルシェーダーを使わない場合は通常通り描画する
                            //背景色の指定
                            rendertarget.FillRect(BgColor, rc, childmat);

                            //子スプライト処理
                            foreach (IChildControlBase child in Children)
                            {
                                // Resets childmat from matrixcopy before each child, so changes
                                // made by one child's DoRender do not carry over to the next.
                                childmat.Copy(matrixcopy);
                                child.DoRender(rendertarget, childmat);
                            }
                        }

                        //CacheオフにするとClean
                        if (this.CachedTexture != null)
                        {
                            // Disposing and clearing the cache here means that turning Cached back
                            // on starts a fresh render.
                            this.CachedTexture.Dispose();
                            this.CachedTexture = null;
                        }
                    }
                    else
                    {
                        // 2014.3.23 区間ごとのCachedをとるように修正
                        // 次の区間にジャンプした場合は、即時キャッシュのリリース
                        long cachedtime = AnimationHandle.GetNearestTriggerTime(CachedProperty, AnimationTime);

                        // The nearest trigger time of the Cached property identifies the current
                        // cache interval. When that time differs from the one the texture was
                        // rendered at, the texture is dropped so this interval renders its own.
                        if (cachedtime != CachedTime && CachedTexture != null)
                        {
                            CachedTexture.Dispose();
                            CachedTexture = null;
                        }
                        //Cachedのレンダリング
                        if (CachedTexture == null)
                        {
                            // CurrentTime is saved, and both times are set to the interval's
                            // trigger time, so the cached image shows the content as of that time.
                            // The finally block restores them even if rendering fails.
                            long currenttime = CurrentTime;

                            AnimationTime = CurrentTime = cachedtime;
                            CachedTime = cachedtime;

                            CD2DRenderTarget offrendertarget = new CD2DRenderTarget();
                            DesignTexture offsurface = new DesignTexture();
                            try
                            {
                                //マトリックスを再計算
                                childmat = new DesignMatrix4x4();
                                // The full matrix is rebuilt here only to measure how large the
                                // canvas appears on the target. That size goes through
                                // SizeCalculator.AdjustSize before the texture is created.
                                MatrixCalculator.Mul(childmat, GetMyMatrix(rendertarget));
                                MatrixCalculator.MatrixScaling(childmat, 1 / Width, 1 / Height, 1);
                                MatrixCalculator.Mul(childmat, matrix);

                                rc = new Rect(0, 0, Width, Height);
                                var offscreenrendersize =
                                    rendertarget.GetRenderingSize(rc, childmat);

                                offscreenrendersize = SizeCalculator.AdjustSize(offscreenrendersize, 4096);

                                //Cachedのレンダリングターゲットの作成
                                offsurface.CreateTexture(D3DTextureType.Texture, (int)(offscreenrendersize.Width), (int)(offscreenrendersize.Height));
                                
                                offrendertarget.CreateRenderTarget(offsurface);
                                // The offscreen surface is cleared with BgColor, which takes the
                                // place of the FillRect used on the other paths.
                                offrendertarget.ClearScreen(BgColor);

                                //レンダリング呼び出し
                                DesignMatrix4x4 zeroViewMat = new DesignMatrix4x4();
                                // Children are drawn into the cache with only the 1/Width and
                                // 1/Height scaling, without the canvas's or the outer matrix. The
                                // cache therefore stays in the canvas's own space, and later
                                // position changes need no re-render because the full transform is
                                // applied when the texture is drawn.
                                MatrixCalculator.MatrixScaling(zeroViewMat, 1 / Width, 1 / Height, 1);
                                foreach (IChildControlBase child in Children)
                                {
                                    childmat.Copy(zeroViewMat);
                                    child.DoRender(offrendertarget, childmat);
                                }

                                //Cachedリソースのコピー（デバイス不依存の保存をしてるので何度でもコピーできる）
                                CachedTexture = new DesignTexture();
                                // offsurface is disposed in the finally block straight after this,
                                // so CachedTexture has to hold the texture through Attach. If
                                // anything above throws, CachedTexture stays null and the next
                                // frame tries again.
                                CachedTexture.Attach(offsurface.TextureType, offsurface.Texture);
                            }
                            finally
                            {
                                offsurface.Dispose();
                                offrendertarget.Dispose();

                                // Restores the real time, so animation after the cache render
                                // continues from the frame's own position.
                                AnimationTime = CurrentTime = currenttime;
                            }
                        }

                        if (CachedTexture != null)
                        {
                            // The same construction as the mask matrix, mapping the unit-sized
                            // cached texture onto the canvas's area. A cache rendered in an
                            // earlier frame is drawn here without re-rendering the children.
                            DesignMatrix4x4 tmp = new DesignMatrix4x4();
                            MatrixCalculator.MatrixScaling(tmp, Width, Height, 1);
                            MatrixCalculator.Mul(tmp, GetMyMatrix(rendertarget));
                            MatrixCalculator.MatrixScaling(tmp, 1 / Width, 1 / Height, 1);
                            MatrixCalculator.Mul(tmp, matrix);

                            rendertarget.DrawTexture(CachedTexture, tmp, false);
                        }
                    }
            }
            finally 
            {
                // Runs after every render, so stock textures are handed back once this canvas's
                // frame is finished.
                ReleaseStockImage();
            }

            CSEngineLogger.Logging("Leave / CanvasControl::DoRender");
        }

        /// <summary>
        /// オフスクリーンサーフェースにレンダリングして返す
        /// </summary>
        /// <param name="rendertarget"></param>
        /// <param name="matrix"></param>
        private DesignTexture DrawToTexture(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            // Renders the background and children into a new texture the size of the whole render
            // target, with the matrix applied, starting from a transparent clear. When it returns
            // normally the result is never null. A failure disposes the surface and rethrows.
            DesignTexture result = null;
            Size surfacesize = rendertarget.GetSize();

            //オフスクリーンサーフェースを用意
            DesignTexture effectedSurface = null;
            CD2DRenderTarget offRenderTarget = null;
            DesignColor transparentcolor = new DesignColor() { Red = 1, Green = 1, Blue = 1, Alpha = 0 };
            Rect rc = new Rect(0, 0, Width, Height);
            DesignMatrix4x4 m = new DesignMatrix4x4();
            // Works on a copy, so the caller's matrix is never changed. The copy is reset from the
            // original before each child.
            m.Copy(matrix);

            try
            {
                //描画用の面の用意
                effectedSurface = new DesignTexture();
                offRenderTarget = new CD2DRenderTarget();
                effectedSurface.CreateTexture(D3DTextureType.Texture, (int)(surfacesize.Width), (int)(surfacesize.Height));
                offRenderTarget.CreateRenderTarget(effectedSurface);

                offRenderTarget.ClearScreen(transparentcolor);

                //背景色更新
                offRenderTarget.FillRect(BgColor, rc, m);

                foreach (IChildControlBase child in Children)
                {
                    m.Copy(matrix);
                    child.DoRender(offRenderTarget, m);
                }

                //ピクセルシェーダーで描画
                offRenderTarget.FlushRenderTarget();
                // Ownership of the surface passes to the caller here. Nulling the local keeps the
                // finally block from disposing the texture being returned. The caller disposes it,
                // as DoRender does with its using block.
                result = effectedSurface;
                effectedSurface = null;
            }
            finally
            {
                if (effectedSurface != null)
                {
                    effectedSurface.Dispose();
                }
                if (offRenderTarget != null)
                {
                    offRenderTarget.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// CalcLogicalAspect
        /// </summary>
        public override double CalcLogicalAspect()
        {
            // The aspect is Width/Height multiplied by the parent scene's aspect, unless the
            // canvas is cached. For example, a 400 by 300 canvas gives 1.333, and under a scene
            // reporting 1.778 it gives about 2.370.
            double aspect = Width / Height;

            if (ParentScene != null && !Cached)
                aspect *= ParentScene.CalcLogicalAspect();

            return aspect;
        }

        /// <summary>
        /// GetRenderingScale
        /// </summary>
        /// <returns></returns>
        public override Size GetRenderingScale()
        {
            // The rendering scale is inherited from the parent scene when there is one, and
            // otherwise comes from the base class.
            if (ParentScene == null)
            {
                return base.GetRenderingScale();
            }
            else
            {
                return ParentScene.GetRenderingScale();
            }
        }

        /// <summary>
        /// Calc AnimationTime
        /// </summary>
        /// <returns></returns>
        private long CalcAnimationTime()
        {
            // Maps CurrentTime onto a timeline whose enter and leave segments are stretched by the
            // scene's settings. With AnimationDuration 10000, an enter ratio of 0.2 and an enter
            // time of 1000, CurrentTime 1000 gives ratio 0.1 and returns 1000*(0.1/0.2)=500.
            // CurrentTime 6000 gives (0.6-0.2)/0.8=0.5 and returns 0.5*(10000-1000)=4500.
            ChildSceneControl scene = this.Parent as ChildSceneControl;
            if (scene == null)
            {
                return CurrentTime;
            }

            if (!scene.EnterTimeCordinate && !scene.LeaveTimeCordinate)
            {
                return CurrentTime;
            }

            long totaltime = 0;
            double totalratio = 0;
            if (scene.EnterTimeCordinate)
            {
                totaltime += scene.EnterTimeCordinateTime;
                totalratio += scene.EnterTimeCordinateRatio;
            }

            if (scene.LeaveTimeCordinate)
            {
                totaltime += scene.LeaveTimeCordinateTime;
                totalratio += scene.LeaveTimeCordinateRatio;
            }
            
            double ratio = CurrentTime;
            ratio /= AnimationDuration;
            
            // The leave segment is tested first. With a leave ratio of 0.1, a leave time of 1000
            // and ratio 0.95, rest is 0.05 and the result is 1000*(1-0.05/0.1)=500.
            if (scene.LeaveTimeCordinate)
            {
                double rest = 1.0 - ratio;
                if (rest < scene.LeaveTimeCordinateRatio)
                {
                    return (long)(scene.LeaveTimeCordinateTime * (1.0 - rest / scene.LeaveTimeCordinateRatio));
                }
            }

            if (scene.EnterTimeCordinate)
            {
                if (ratio < scene.EnterTimeCordinateRatio)
                {
                    return (long)(scene.EnterTimeCordinateTime * (ratio / scene.EnterTimeCordinateRatio));
                }
                else
                {
                    ratio -= scene.EnterTimeCordinateRatio;
                }
            }

            ratio /= (1.0 - totalratio);
            return (long)((ratio * (AnimationDuration - totaltime)));
        }

        /// <summary>
        /// GetOwnBaseRenderSize
        /// </summary>
        public override Size GetOwnBaseRenderSize(double width,double height)
        {
            // The width and height arguments are ignored, and the parent scene is asked for its
            // base size at 1 by 1. Without a parent scene this throws.
            if (ParentScene != null)
            {
                return ParentScene.GetOwnBaseRenderSize(1,1);
            }

            throw new PhotoMovieException(BasicErrorCode.NoParent, "This Object not Have ParentScene / GetOwnBaseRenderSize(w,h)", GetType());
        }

        /// <summary>
        /// GetBaseRenderSize
        /// </summary>
        public Size GetBaseRenderSize(double width, double height)
        {
            if (ParentScene != null)
            {
                // Scales the parent's base size by the requested share of the canvas. With a
                // parent size of 1920 by 1080, Width 400 and width 200, the width becomes
                // 1920*(200/400)=960.
                var size = ParentScene.GetOwnBaseRenderSize(1, 1);
                size.Width *= (width / Width);
                size.Height *= (height / Height);
                return size;
            }

            throw new PhotoMovieException(BasicErrorCode.NoParent, "This Object not Have ParentScene / GetOwnBaseRenderSize(w,h)", GetType());
        }

        /// <summary>
        /// StandBy
        /// </summary>
        public override void StandBy(StandByControlParam param)
        {
            base.StandBy(param);

            // The base class is always prepared. In preview, once CurrentTime is past Duration,
            // the children and stock images are not prepared.
            if (param == StandByControlParam.StandByPreview && CurrentTime > Duration)
            {
                return;
            }

            foreach (IChildControlBase child in Children)
            {
                child.StandBy(param);
            }

            foreach (StockImageControl child in StockImages)
            {
                child.StandBy(param);
            }
        }

        /// <summary>
        /// StandByRunningPreview
        /// </summary>
        /// <param name="time"></param>
        public override void StandByRunningPreview(long time)
        {
            // Forwards the running-preview time to the base class, every child and every stock
            // image, with no time check.
            base.StandByRunningPreview(time);

            foreach (IChildControlBase child in Children)
            {
                child.StandByRunningPreview(time);
            }

            foreach (StockImageControl child in StockImages)
            {
                child.StandByRunningPreview(time);
            }
        }

        /// <summary>
        /// ReleaseResource
        /// </summary>
        public override void ReleaseResource(StandByControlParam param)
        {
            // While the canvas is still inside its duration, and the call is not
            // FinalizePreRender, only nested ChildSceneControl children release resources.
            // Otherwise the base class, every child and every stock image release theirs.
            if (param != StandByControlParam.FinalizePreRender && CurrentTime <= Duration)
            {
                foreach (var child in Children)
                {
                    ChildSceneControl scene = child as ChildSceneControl;
                    if (scene != null)
                    {
                        scene.ReleaseResource(param);
                    }
                }
            }
            else
            {
                base.ReleaseResource(param);

                foreach (var child in Children)
                {
                    child.ReleaseResource(param);
                }

                foreach (StockImageControl child in StockImages)
                {
                    child.ReleaseResource(param);
                }
            }
        }

        /// <summary>
        /// StandByNextFrame
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public override bool StandByNextFrame(long time)
        {
            // Reports false as soon as any child is not ready, and later children are not asked.
            // An empty Children list gives true. The base class is not consulted.
            foreach (IChildControlBase child in Children)
            {
                if (!child.StandByNextFrame(time))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// ResourceCheck
        /// </summary>
        /// <param name="checklist"></param>
        public override void ResourceCheck(List<string> checklist)
        {
            // Gathers the base class's resources, then those of every non-null child and stock
            // image, into the same list.
            base.ResourceCheck(checklist);

            foreach (IChildControlBase child in Children)
            {
                if (child != null)
                {
                    child.ResourceCheck(checklist);
                }
            }

            foreach (StockImageControl child in StockImages)
            {
                if (child != null)
                {
                    child.ResourceCheck(checklist);
                }
            }
        }

        /// <summary>
        /// ReCreateChild
        /// </summary>
        private void ReCreateChild()
        {
            // Every failure is reported through CommonException.Report rather than rethrown, so
            // the caller always returns normally. A null ChildElementItems is reported and leaves
            // the existing children untouched.
            try
            {
            if (ChildElementItems == null)
            {
                throw new PhotoMovieException(BasicErrorCode.InvalidParam, "ChildElementItems", GetType());
            }

            //多段鶏卵対策（リコンパイルしないと反映されないので無駄に削除・生成してしまう）
            Hashtable workhash = _childelementhash;
            // The old table is moved aside and a new one started, so each existing control is
            // either moved back by key or left in workhash for disposal. For example, old keys {a,
            // b} and new items [b, c] reuse b, create c and dispose a.
            _childelementhash = new Hashtable(11);


            Children.Clear();
            foreach (var item in ChildElementItems)
            {
                if (item == null)
                {
                    // A null item throws outside the inner try, so the outer catch reports it and
                    // ends the rebuild at that point.
                    throw new PhotoMovieException(BasicErrorCode.InvalidParam, "ChildElementItems::item", GetType());
                }

                try
                {
                    // A key already placed in this rebuild is reported as invalid by the inner
                    // catch, and the item is skipped.
                    if (_childelementhash.ContainsKey(item.HashKey))
                    {
                        throw new PhotoMovieException(BasicErrorCode.InvalidParam, "ChildElementItems::item", GetType());
                    }

                    if (workhash[item.HashKey] != null)
                    {
                        ChildControlBase newchildcontrol = workhash[item.HashKey] as ChildControlBase;
                        if (newchildcontrol != null)
                        {
                            newchildcontrol.Parent = this;
                            SetParentCanvas(newchildcontrol, this);
                            Children.Add(newchildcontrol);
                            // A HashKey that appears twice is reported and skipped by the inner
                            // catch.
                            _childelementhash.Add(item.HashKey, newchildcontrol);
                            workhash.Remove(item.HashKey);
                        }
                        else
                        {
                            // A table entry that is not a ChildControlBase is reported, and that
                            // item gets no control.
                            throw new PhotoMovieException(BasicErrorCode.NotComponent, "Target Object is not ChildControlBase :" + workhash[item.HashKey].GetType().FullName, GetType());
                        }
                    }
                    else
                    {
                        // A key that was not seen before gets a new control from ObjectCreator,
                        // bound to its view model through DataContext.
                        ChildControlBase child = ObjectCreator.CreateControl(item.TargetControl);
                        child.Parent = this;
                        SetParentCanvas(child, this);
                        child.DataContext = item;
                        Children.Add(child);
                        _childelementhash.Add(item.HashKey, child);
                    }
                }
                catch (CommonException causeException)
                {
                    causeException.Report();
                }
            }

            // Whatever is left in workhash belongs to keys that are no longer in the collection,
            // so those controls are disposed.
            foreach (DictionaryEntry node in workhash)
            {
                ChildControlBase delit = node.Value as ChildControlBase;
                if (delit != null)
                {
                    delit.Dispose();
                }
            }
            workhash.Clear();

            // Marks the animation dirty and calls DoUpdate once the child list is complete.
            AnimationDirty = true;
            DoUpdate();
            }
            catch (CommonException causeException)
            {
                causeException.Report();
            }
        }

        /// <summary>
        /// Rebuilds Children in collection order without removing anything from the hashtable.
        /// Controls whose items have left the collection stay in the table until RemoveChild drops
        /// them. As in ReCreateChild, a null item is reported by the outer catch and ends the loop.
        /// </summary>
        private void AddChild()
        {
            try
            {
                Children.Clear();
                foreach (var item in ChildElementItems)
                {
                    if (item == null)
                    {
                        throw new PhotoMovieException(BasicErrorCode.InvalidParam, "ChildElementItems::item", GetType());
                    }

                    try
                    {
                        // A key already in the table reuses its control, whose Parent and parent
                        // canvas are set again. A new key creates a control and registers it.
                        if (_childelementhash[item.HashKey] != null)
                        {
                            ChildControlBase newchildcontrol = _childelementhash[item.HashKey] as ChildControlBase;
                            if (newchildcontrol != null)
                            {
                                newchildcontrol.Parent = this;
                                SetParentCanvas(newchildcontrol, this);
                                Children.Add(newchildcontrol);
                            }
                            else
                            {
                                throw new PhotoMovieException(BasicErrorCode.NotComponent, "Target Object is not ChildControlBase :" + _childelementhash[item.HashKey].GetType().FullName, GetType());
                            }
                        }
                        else
                        {
                            ChildControlBase child = ObjectCreator.CreateControl(item.TargetControl);
                            child.Parent = this;
                            SetParentCanvas(child, this);
                            child.DataContext = item;
                            Children.Add(child);
                            _childelementhash.Add(item.HashKey, child);
                        }
                    }
                    catch (CommonException causeException)
                    {
                        causeException.Report();
                    }
                }
                DoUpdate();
            }
            catch (CommonException causeException)
            {
                causeException.Report();
            }
        }

        /// <summary>
        /// Removes and disposes the control for each removed view model. A problem with one entry
        /// is reported and the loop moves on to the next.
        /// </summary>
        private void RemoveChild(IList list)
        {
            try
            {
                foreach (var item in list)
                {
                    try
                    {
                        IBasicViewModel viewmodel = item as IBasicViewModel;
                        if (viewmodel != null)
                        {
                            ChildControlBase old = _childelementhash[viewmodel.HashKey] as ChildControlBase;
                            if (old != null)
                            {
                                Children.Remove(old);
                                // The key is removed from the table before the control is
                                // disposed, so later lookups cannot return a disposed control.
                                _childelementhash.Remove(viewmodel.HashKey);
                                old.Dispose();
                            }
                            else
                            {
                                // An entry that is missing or of the wrong type is reported. The
                                // null-conditional leaves the type name empty in the message when
                                // the key is absent.
                                throw new PhotoMovieException(BasicErrorCode.NotComponent, "Target Object is not ChildControlBase :" + _childelementhash[viewmodel.HashKey]?.GetType().FullName, GetType());
                            }
                        }
                        else
                        {
                            throw new PhotoMovieException(BasicErrorCode.NotComponent, "List Element is not IBasicViewModel :" + item.GetType().FullName, GetType());
                        }
                    }
                    catch (CommonException causeException)
                    {
                        causeException.Report();
                    }
                }
                DoUpdate();
            }
            catch (CommonException causeException)
            {
                causeException.Report();
            }
        }

        protected override IBasicChildControl SearchChildObject(string name)
        {
            // Returns the first child whose ObjectName matches, in draw order. If none matches,
            // the search falls back to the base class.
            foreach (var children in Children)
            {
                IBasicChildControl child = children as IBasicChildControl;
                if (child.ObjectName == name)
                {
                    return child;
                }
            }

            return base.SearchChildObject(name);
        }

        /// <summary>
        /// RecreateVariables
        /// </summary>
        public void RecreateVariables()
        {
            // Every old stock-image control is disposed before new ones are created, so no control
            // outlives a change to Variables.
            foreach (var child in StockImages)
            {
                if (child != null)
                {
                    child.Dispose();
                }
            }
            StockImages.Clear();

            foreach (var variablemodel in Variables)
            {
                // Only StockImageViewModel entries produce controls. Other variables, and any
                // created control that is not a StockImageControl, are skipped.
                if (variablemodel is StockImageViewModel)
                {
                    StockImageControl variable = ObjectCreator.CreateControl(variablemodel.TargetControl) as StockImageControl;
                    if (variable != null)
                    {
                        variable.Parent = this;
                        SetParentCanvas(variable, this);
                        variable.DataContext = variablemodel;
                        StockImages.Add(variable);
                    }
                }
            }
        }

        /// <summary>
        /// GetStockImage
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public DesignTexture GetStockImage(string target)
        {
            // Returns the StockTexture of the first stock image with a matching name, or null if
            // there is none. DoRender prepares these textures at its start and releases them in
            // its finally block.
            foreach (var stock in StockImages)
            {
                if (stock.ObjectName == target)
                {
                    return stock.StockTexture;
                }
            }
            return null;
        }

        /// <summary>
        /// GetStockImageControl
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public StockImageControl GetStockImageControl(string target)
        {
            // The same name lookup as GetStockImage, but it returns the control itself.
            foreach (var stock in StockImages)
            {
                if (stock.ObjectName == target)
                {
                    return stock;
                }
            }
            return null;
        }

        /// <summary>
        /// RenderingHint
        /// </summary>
        /// <param name="rendertarget"></param>
        /// <param name="mat"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public DesignTexture RenderingHint(CD2DRenderTarget rendertarget, DesignMatrix4x4 mat, string target)
        {
            // Uses the whole unit rectangle as the region.
            return RenderingHint(rendertarget, mat, normalizerect, target);
        }

        /// <summary>
        /// Rect限定RenderingHint
        /// </summary>
        /// <param name="rendertarget"></param>
        /// <param name="mat"></param>
        /// <param name="rc"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public DesignTexture RenderingHint(CD2DRenderTarget rendertarget, DesignMatrix4x4 mat, Rect rc, string target)
        {
            // The first stock image with a matching name produces the hint for the given region.
            // With no match the result is null.
            foreach (var stock in StockImages)
            {
                if (stock.ObjectName == target)
                {
                    return stock.RenderingHint(rendertarget, mat, rc);
                }
            }
            return null;
        }




        /// <summary>
        /// TraceRenderingHint
        /// </summary>
        /// <param name="rendertarget"></param>
        /// <param name="mat"></param>
        /// <param name="rc"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public DesignTexture TraceRenderingHint(CD2DRenderTarget rendertarget, DesignMatrix4x4 mat, Rect rc, string target)
        {
            // Asks the canvas one level up, found through ParentScene.ParentCanvas, and never this
            // canvas. It returns null when that chain is incomplete.
            if (ParentScene != null && ParentScene.ParentCanvas != null)
            {
                return ParentScene.ParentCanvas.RenderingHint(rendertarget, mat, rc, target);
            }
            return null;
        }

        /// <summary>
        /// ReleaseStockImage
        /// psound面などで使用するストックイメージを、次のpsoundが使うのに間に合うようにリリースする。
        /// </summary>
        private void ReleaseStockImage()
        {
            // Called from the finally block in DoRender, so every stock image releases its texture
            // once per render.
            foreach (var childsprite in StockImages)
            {
                childsprite.ReleaseTexture();
            }
        }

        /// <summary>
        /// TraceStockImage
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public DesignTexture TraceStockImage(string target)
        {
            // Looks the stock texture up in the outer canvas only, and returns null without a
            // parent scene or a parent canvas.
            if (ParentScene != null && ParentScene.ParentCanvas != null)
            {
                return ParentScene.ParentCanvas.GetStockImage(target);
            }
            return null;
        }

        /// <summary>
        /// TraceStockImage
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public StockImageControl TraceStockImageControl(string target)
        {
            // The control-returning version of TraceStockImage, with the same one-level search.
            if (ParentScene != null && ParentScene.ParentCanvas != null)
            {
                return ParentScene.ParentCanvas.GetStockImageControl(target);
            }
            return null;
        }

        /// <summary>
        /// RecalcAnimation
        /// </summary>
        public override void RecalcAnimation()
        {
            // Children are recalculated before the base class.
            foreach (IChildControlBase child in Children)
            {
                child.RecalcAnimation();
            }

            base.RecalcAnimation();
        }

        /// <summary>
        /// UpdateAnimationTime
        /// </summary>
        public override void UpdateAnimationTime()
        {
            // Replaces the base behaviour completely, and only copies CurrentTime.
            AnimationTime = CurrentTime;
        }

        /// <summary>
        /// GetControl
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override object GetControl(string name)
        {
            // The base lookup is tried first. Otherwise the children are searched in draw order,
            // and the first non-null result from a child, including anything found below it, is
            // returned.
            object result = base.GetControl(name);

            if (result == null)
            {
                foreach (IChildControlBase child in Children)
                {
                    result = child.GetControl(name);
                    if (result != null)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// HitTest
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public override DependencyObject HitTest(Point pt)
        {
            // Nothing can be hit when CurrentTime is outside 0 to Duration.
            if (CurrentTime < 0 || CurrentTime > Duration)
            {
                return null;
            }

            // Children are tested from last to first, so the child drawn last, on top, wins. The
            // base class is tried only when no child reports a hit.
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                DependencyObject child = Children[i].HitTest(pt);

                if (child != null)
                {
                    return child;
                }
            }
            return base.HitTest(pt);
        }

        /// <summary>
        /// ReleaseCache
        /// </summary>
        public override void ReleaseCache()
        {
            // Releases the base class's cache and then every child's. This canvas's own
            // CachedTexture is released in DoRender.
            base.ReleaseCache();

            foreach (IChildControlBase child in Children)
            {
                child.ReleaseCache();
            }
        }

        /// <summary>
        /// With a ChildSceneControl as parent, the scene converts the values. Otherwise duration is
        /// treated as a fraction of Duration and begin is ignored. For example, Duration 8000 and
        /// duration 0.25 give 2000.
        /// </summary>
        public long GetRealDuration(double begin, double duration)
        {
            ChildSceneControl scene = ParentScene as ChildSceneControl;
            if (scene != null)
            {
                return scene.GetRealDuration(begin, duration);
            }
            else
            {
                return (long)(this.Duration * duration);
            }
        }
        /// <summary>
        /// Without a scene, the duration is already in real time and is returned unchanged.
        /// </summary>
        public long GetRealDuration(long begin, long duration)
        {
            ChildSceneControl scene = ParentScene as ChildSceneControl;
            if (scene != null)
            {
                return scene.GetRealDuration(begin, duration);
            }
            else
            {
                return duration;
            }
        }

        /// <summary>
        /// Without a scene, pos is a fraction of Duration. For example, Duration 8000 and pos 0.5
        /// give 4000.
        /// </summary>
        public long GetRealPosition(double pos)
        {
            ChildSceneControl scene = ParentScene as ChildSceneControl;
            if (scene != null)
            {
                return scene.GetRealPosition(pos);
            }
            else
            {
                return (long)(this.Duration * pos);
            }
        }
        /// <summary>
        /// Without a scene, the time is returned unchanged.
        /// </summary>
        public long GetRealPosition(long time)
        {
            ChildSceneControl scene = ParentScene as ChildSceneControl;
            if (scene != null)
            {
                return scene.GetRealPosition(time);
            }
            else
            {
                return time;
            }
        }

        #endregion

        /// <summary>
        /// Childreの実体要素ハッシュ
        /// </summary>
        private System.Collections.Hashtable _childelementhash;
    }
}
