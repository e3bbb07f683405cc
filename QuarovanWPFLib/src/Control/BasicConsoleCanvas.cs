/*
 * Renders a photo-movie scene off-screen through Direct3D and delivers each frame either to a
 * video sink writer or into a WriteableBitmap. BasicConsoleCanvas binds its dependency properties
 * to a view model in Initialize, then builds a ContextCanvas and an AudioControler over it. The
 * canvas's update event and changes to TriggerTime or size set a dirty flag. DoTrigger (status
 * PreRender) or DoSnap (status Stop) then call DoRender, which draws only when that flag or
 * AnimationDirty is set, and StandBySnap sets the Stop status that DoSnap checks. BasicWPFCanvas
 * is a Canvas that only allocates and resizes a bitmap exposed as Source, and ValidateControlBase
 * is a bindable base whose Initialize hands its source to DataBinding.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLib.Control.PhotoMovie;

using Frm = Quarovan.WPFLibCore;

#endregion

namespace Quarovan.WPFLib.Control
{
    public class BasicConsoleCanvas : DependencyObject, IDisposable
    {
        #region DepedencyProperties

        /// <summary>
        /// Changing TriggerTime marks the surface dirty through OnTriggerTimeChanged, so the next
        /// DoRender draws; during PreRender its value is also the timestamp handed to the sink
        /// writer.
        /// </summary>
        public static readonly DependencyProperty TriggerTimeProperty
            = DependencyProperty.Register("TriggerTime", typeof(long), typeof(BasicConsoleCanvas),
                new FrameworkPropertyMetadata((long)0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnTriggerTimeChanged)));

        /// <summary>
        /// Bound two-way in DataBinding; DoTrigger requires PreRender, DoSnap requires Stop, and
        /// DoRender sets StopPreRender when drawing fails during PreRender.
        /// </summary>
        public static readonly DependencyProperty MyStatusProperty
            = DependencyProperty.Register("MyStatus", typeof(PlayStatus), typeof(BasicConsoleCanvas),
                new FrameworkPropertyMetadata(PlayStatus.Initial));

        /// <summary>
        /// Held as object; DoRender casts it to the core sink writer wrapper and uses it only in
        /// PreRender with a non-negative TriggerTime.
        /// </summary>
        public static readonly DependencyProperty SinkWriterProperty
            = DependencyProperty.Register("SinkWriter", typeof(object), typeof(BasicConsoleCanvas),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Bound one-way-to-source, so this object pushes the value to the view model rather than
        /// reading it.
        /// </summary>
        public static readonly DependencyProperty RenderAspectProperty
            = DependencyProperty.Register("RenderAspect", typeof(double), typeof(BasicConsoleCanvas),
                new FrameworkPropertyMetadata(1.0d));

        /// <summary>
        /// Width and height are truncated to int when a bitmap is built, e.g. 480.7 gives 480;
        /// changes rebuild an existing bitmap through OnCanvasSizeChanged.
        /// </summary>
        public static readonly DependencyProperty CanvasWidthProperty
            = DependencyProperty.Register("CanvasWidth", typeof(double), typeof(BasicConsoleCanvas),
                  new FrameworkPropertyMetadata(480.0d, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnCanvasSizeChanged)));

        public static readonly DependencyProperty CanvasHeightProperty
            = DependencyProperty.Register("CanvasHeight", typeof(double), typeof(BasicConsoleCanvas),
                  new FrameworkPropertyMetadata(360.0d, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnCanvasSizeChanged)));

        /// <summary>
        /// Pushed to the view model; true only while DoRender is inside its outer try block.
        /// </summary>
        public static readonly DependencyProperty IsRenderingProperty
            = DependencyProperty.Register("IsRendering", typeof(bool), typeof(BasicConsoleCanvas),
                  new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Starts true, is set true by DoUpdate and cleared by every DoRender that reaches its try
        /// block, even one that throws; an early return on a clean surface leaves it unchanged.
        /// </summary>
        public static readonly DependencyProperty IsRenderingWaitProperty
            = DependencyProperty.Register("IsRenderingWait", typeof(bool), typeof(BasicConsoleCanvas),
                  new FrameworkPropertyMetadata(true));
        #endregion


        #region Constructor
        public BasicConsoleCanvas()
        {
        }
        /// <summary>
        /// The finalizer passes false, so the managed children are not touched from the finalizer
        /// thread.
        /// </summary>
        ~BasicConsoleCanvas()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the disposing branch releases anything; children are disposed and nulled so a
        /// second Dispose call does nothing further.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_audiocontroler != null)
                {
                    _audiocontroler.Dispose();
                    _audiocontroler = null;
                }
                if (_contextcanvas != null)
                {
                    _contextcanvas.Dispose();
                    _contextcanvas = null;
                }
                // Dropping the bitmap reference means a later DoRender would allocate a fresh one.
                this.BitmapSource = null;
            }
        }
        #endregion

        #region Initialize-Finalize
        /// <summary>
        /// A null datacontext is stored but nothing else happens, leaving any existing children in
        /// place; otherwise bindings are set up first, then any previous children are torn down and
        /// replaced.
        /// </summary>
        public void Initialize(object datacontext)
        {
            this.DataContext = datacontext;
            if (this.DataContext != null)
            {
                DataBinding();

                // The audio controller is disposed before the canvas it was constructed with.
                if (_audiocontroler != null)
                {
                    _audiocontroler.Dispose();
                    _audiocontroler = null;
                }
                if (_contextcanvas != null)
                {
                    // Unsubscribing before disposal stops the old canvas from marking this object
                    // dirty.
                    _contextcanvas.OnUpdateSurface -= new EventHandler(DoUpdate);
                    _contextcanvas.Dispose();
                    _contextcanvas = null;
                }
                // The canvas must exist before the AudioControler, which takes it in its
                // constructor; its update event feeds DoUpdate.
                _contextcanvas = new ContextCanvas();
                _contextcanvas.OnUpdateSurface += new EventHandler(DoUpdate);
                _contextcanvas.DataContext = this.DataContext;
                _audiocontroler = new AudioControler(_contextcanvas);
                _audiocontroler.Initialize(this.DataContext);
            }
        }

        /// <summary>
        /// Renders one export frame: requires Initialize to have created both children and MyStatus
        /// to be PreRender, lets the audio controller act on the trigger, then renders with the
        /// alpha flag off.
        /// </summary>
        public void DoTrigger()
        {
            if (_audiocontroler == null)
            {
                throw new PhotoMovieException(Common.BasicErrorCode.Control_Failed, "_audiocontroler", this.GetType());
            }
            if (_contextcanvas == null)
            {
                throw new PhotoMovieException(Common.BasicErrorCode.Control_Failed, "_contextcanvas", this.GetType());
            }
            if (MyStatus != PlayStatus.PreRender)
            {
                throw new PhotoMovieException(Common.BasicErrorCode.Operation_Failed, "State is not PreRender", this.GetType());
            }
            _audiocontroler.DoTrigger();
            DoRender(false);
        }
        /// <summary>
        /// Produces a still: requires Stop, forces the surface dirty through DoUpdate so DoRender
        /// cannot return early, then renders with the alpha flag, which only matters if the bitmap
        /// does not yet exist.
        /// </summary>
        public void DoSnap()
        {
            if (_audiocontroler == null)
            {
                throw new PhotoMovieException(Common.BasicErrorCode.Control_Failed, "_audiocontroler", this.GetType());
            }
            if (_contextcanvas == null)
            {
                throw new PhotoMovieException(Common.BasicErrorCode.Control_Failed, "_contextcanvas", this.GetType());
            }
            if (MyStatus != PlayStatus.Stop)
            {
                throw new PhotoMovieException(Common.BasicErrorCode.Operation_Failed, "State is not Stop", this.GetType());
            }
            DoUpdate(null,null);
            DoRender(true);
        }
        /// <summary>
        /// Draws the ContextCanvas into a temporary GPU texture sized to BitmapSource, then by
        /// status either hands the texture to the sink writer or reads it back into BitmapSource.
        /// Both dirty flags are cleared only after a successful pass, so a failed render is
        /// attempted again on the next call.
        /// </summary>
        protected void DoRender(bool enablealphavalue)
        {
            // Nothing changed since the last successful pass, so all GPU work is skipped.
            if (!UpdateSurface && !AnimationDirty)
            {
                return;
            }
            Frm.DesignTexture texture = null;
            // The bitmap is created lazily and the first call fixes its pixel format: a first
            // DoSnap gives Bgra32 and a first DoTrigger gives Bgr32, e.g. 480x360 at 96 DPI with
            // the defaults.
            if (BitmapSource == null)
            {
                BitmapSource =
                   new System.Windows.Media.Imaging.WriteableBitmap((int)this.CanvasWidth, (int)this.CanvasHeight,
                                                                         96.0d,
                                                                         96.0d,
                                                                         enablealphavalue ? System.Windows.Media.PixelFormats.Bgra32 : System.Windows.Media.PixelFormats.Bgr32,
                                                                         null);
            }
            try
            {
                IsRendering = true;
                texture = new Frm.DesignTexture();
                // The texture takes the bitmap's pixel size rather than CanvasWidth and
                // CanvasHeight directly, so both delivery paths below stay matched to
                // BitmapSource.
                texture.CreateTexture(Frm.D3DTextureType.Texture2d, BitmapSource.PixelWidth, BitmapSource.PixelHeight);
                {
                    Frm.CD2DRenderTarget rendertarget = null;
                    try
                    {
                        // With no context canvas the texture is still created and delivered, just
                        // without drawing.
                        if (_contextcanvas != null)
                        {
                            rendertarget = new Frm.CD2DRenderTarget();

                            // A freshly constructed matrix is passed as the starting transform for
                            // the scene.
                            global::Quarovan.WPFLib.Common.DesignMatrix4x4 matrix = new Common.DesignMatrix4x4();
                            rendertarget.CreateRenderTarget(texture);
                            _contextcanvas.DoRender(rendertarget, matrix);
                        }
                    }
                    catch (CommonException)
                    {
                        // A drawing failure during PreRender moves the status to StopPreRender,
                        // which the two-way binding reports back, before the exception propagates.
                        if (MyStatus == PlayStatus.PreRender)
                        {
                            MyStatus = PlayStatus.StopPreRender;
                        }
                        throw;
                    }
                    finally
                    {
                        // The render target is released whether drawing succeeded or not, before
                        // the texture it wraps is used further.
                        if (rendertarget != null)
                        {
                            rendertarget.Dispose();
                        }
                    }
                }
                // Waits for the GPU so the texture is complete before it is encoded or copied.
                Frm.CD3D10Wrapper.WaitGPU();
                // In PreRender a negative TriggerTime skips output; any status other than
                // PreRender or Stop, e.g. StopPreRender, renders but delivers nothing.
                if (MyStatus == PlayStatus.PreRender && this.TriggerTime >= 0)
                {
                    if (this.SinkWriter != null)
                    {
                        (this.SinkWriter as Frm.CSinkWriterWrapper).OutputTexture(texture, this.TriggerTime);
                    }
                }
                else if (MyStatus == PlayStatus.Stop && BitmapSource != null)
                {
                    // The pixels are read through a separate CPU-accessible texture of the same
                    // size, filled by a GPU copy and awaited before reading.
                    using (Frm.DesignTexture dt = new Frm.DesignTexture())
                    {
                        dt.CreateCPUAccessableTexture(Frm.D3DTextureType.Texture2d,
                                                      this.BitmapSource.PixelWidth, this.BitmapSource.PixelHeight);
                        Frm.CD3D10Wrapper.CopyTexture(dt, texture);
                        Frm.CD3D10Wrapper.WaitGPU();
                        // Only Bgra8Unorm staging data is copied into the bitmap; any other format
                        // throws and leaves the dirty flags set.
                        if (dt.TextureBits != Frm.D3DTextureBits.Bgra8Unorm)
                        {
                            throw new PhotoMovieException(Common.BasicErrorCode.Operation_Failed, "DoRender()/Operation is using 8bit-Unorm Texture", this.GetType());
                        }
                        else
                        {
                            // Lock gives exclusive access to the back buffer while rows are
                            // written using the bitmap's own stride; Unlock runs even on failure.
                            BitmapSource.Lock();
                            try
                            {
                                IntPtr data = BitmapSource.BackBuffer;
                                dt.GetImageBits(data, BitmapSource.BackBufferStride);
                            }
                            finally
                            {
                                BitmapSource.Unlock();
                            }
                        }
                    }
                }
                // Reached only when no exception occurred, so the flags stay set for another
                // attempt otherwise.
                UpdateSurface = false;
                AnimationDirty = false;
            }
            finally
            {
                // Runs on every exit from the try, so IsRendering never stays true and the texture
                // is always released.
                IsRendering = false;
                IsRenderingWait = false;
                if (texture != null)
                {
                    texture.Dispose();
                }
            }
        }
        #endregion

        #region Utility
        /// <summary>
        /// Virtual so a subclass can add bindings; TriggerTime, canvas size and SinkWriter use
        /// DoBind, MyStatus is two-way, and the three render outputs go to the source only.
        /// </summary>
        protected virtual void DataBinding()
        {
            BasicChildControlBase.DoBind(this, TriggerTimeProperty, this.DataContext);
            BasicChildControlBase.DoBind(this, CanvasWidthProperty, this.DataContext);
            BasicChildControlBase.DoBind(this, CanvasHeightProperty, this.DataContext);
            BasicChildControlBase.DoBindTwoWay(this, MyStatusProperty, this.DataContext);
            BasicChildControlBase.DoBind(this, SinkWriterProperty, this.DataContext);
            BasicChildControlBase.DoBindOneWayToSource(this, RenderAspectProperty, this.DataContext);
            BasicChildControlBase.DoBindOneWayToSource(this, IsRenderingProperty, this.DataContext);
            BasicChildControlBase.DoBindOneWayToSource(this, IsRenderingWaitProperty, this.DataContext);
        }
        #endregion

        #region PublicFunction

        private AudioControler _audiocontroler = null;
        private ContextCanvas _contextcanvas = null;

        /// <summary>
        /// Sets Stop before standing by, so DoSnap's status check passes afterwards; the children
        /// prepare with the preview parameter.
        /// </summary>
        public void StandBySnap()
        {
            this.MyStatus = PlayStatus.Stop;
            this.StandBy(global::Quarovan.WPFLib.Behavior.StandByControlParam.StandByPreview);
        }
        /// <summary>
        /// The parameterless form prepares the children for pre-rendering.
        /// </summary>
        public void StandBy()
        {
            StandBy(global::Quarovan.WPFLib.Behavior.StandByControlParam.StandByPreRender);
        }
        /// <summary>
        /// Each child is skipped if Initialize has not created it.
        /// </summary>
        public void StandBy(global::Quarovan.WPFLib.Behavior.StandByControlParam param)
        {
            if (_audiocontroler != null)
            {
                _audiocontroler.StandBy(param);
            }
            if (_contextcanvas != null)
            {
                _contextcanvas.StandBy(param);
            }
        }
        /// <summary>
        /// Only the context canvas releases resources; the audio controller is left as it is.
        /// </summary>
        public void ReleaseResource()
        {
            ReleaseResource(global::Quarovan.WPFLib.Behavior.StandByControlParam.StandByPreRender);
        }
        protected void ReleaseResource(global::Quarovan.WPFLib.Behavior.StandByControlParam param)
        {
            if (_contextcanvas != null)
            {
                _contextcanvas.ReleaseResource(param);
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Set by DoUpdate and cleared by a successful DoRender; together with AnimationDirty it
        /// decides whether DoRender does anything.
        /// </summary>
        protected bool UpdateSurface { get; set; }
        /// <summary>
        /// Handles the context canvas's OnUpdateSurface and is also called on trigger-time and size
        /// changes; it only flags work, and drawing waits for the next DoRender.
        /// </summary>
        public void DoUpdate(object sender, EventArgs args)
        {
            this.UpdateSurface = true;
            this.IsRenderingWait = true;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Null until the first render, then replaced when the canvas size changes.
        /// </summary>
        public System.Windows.Media.Imaging.WriteableBitmap BitmapSource { get; private set; }
        public bool Active { get { return true; } }
        /// <summary>
        /// An externally settable second dirty flag; DoRender draws if it or UpdateSurface is set
        /// and clears both after success.
        /// </summary>
        public bool AnimationDirty { get; set; }

        /// <summary>
        /// Set only by Initialize; it is the binding source and is passed on to both children.
        /// </summary>
        public object DataContext
        {
            get;
            private set;
        }

        public long TriggerTime
        {
            get { return (long)GetValue(TriggerTimeProperty); }
            set { SetValue(TriggerTimeProperty, value); }
        }
        public global::Quarovan.WPFLib.ViewModels.PhotoMovie.PlayStatus MyStatus
        {
            get { return (PlayStatus)GetValue(MyStatusProperty); }
            set { SetValue(MyStatusProperty, value); }
        }
        public object SinkWriter
        {
            get { return GetValue(SinkWriterProperty); }
            set { SetValue(SinkWriterProperty, value); }
        }
        public double RenderAspect
        {
            get { return (double)GetValue(RenderAspectProperty); }
            set { SetValue(RenderAspectProperty, value); }
        }
        public double CanvasWidth
        {
            get { return (double)GetValue(CanvasWidthProperty); }
            set { SetValue(CanvasWidthProperty, value); }
        }
        public double CanvasHeight
        {
            get { return (double)GetValue(CanvasHeightProperty); }
            set { SetValue(CanvasHeightProperty, value); }
        }
        public bool IsRendering
        {
            get { return (bool)GetValue(IsRenderingProperty); }
            set { SetValue(IsRenderingProperty, value); }
        }
        public bool IsRenderingWait
        {
            get { return (bool)GetValue(IsRenderingWaitProperty); }
            set { SetValue(IsRenderingWaitProperty, value); }
        }

        #endregion

        #region EventHandler
        /// <summary>
        /// Any TriggerTime change, including to a negative value, marks the surface dirty.
        /// </summary>
        static void OnTriggerTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BasicConsoleCanvas obj = d as BasicConsoleCanvas;
            if (obj == null)
            {
                return;
            }
            obj.DoUpdate(obj, EventArgs.Empty);
        }
        static void OnCanvasSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BasicConsoleCanvas obj = d as BasicConsoleCanvas;
            if (obj == null)
            {
                return;
            }
            // Setting the same value again does not reallocate.
            if ((double)e.NewValue == (double)e.OldValue)
            {
                return;
            }
            // Before the first render nothing is allocated; DoRender later creates the bitmap at
            // the current size.
            if (obj.BitmapSource == null)
            {
                return;
            }
            // The bitmap is replaced with a Bgr32 one at the new size, e.g. 640x480, and DoUpdate
            // forces a redraw into it.
            obj.BitmapSource =
                   new System.Windows.Media.Imaging.WriteableBitmap((int)obj.CanvasWidth, (int)obj.CanvasHeight,
                                                                         96.0d,
                                                                         96.0d,
                                                                         System.Windows.Media.PixelFormats.Bgr32,
                                                                         null);
            obj.DoUpdate(obj, EventArgs.Empty);
        }
        #endregion
    }

    /// <summary>
    /// A Canvas-derived counterpart that only allocates and resizes a WriteableBitmap and exposes
    /// it as Source; it does no drawing of its own.
    /// </summary>
    public class BasicWPFCanvas : System.Windows.Controls.Canvas, IDisposable
    {
        #region DependencyProperty

        public static readonly DependencyProperty CanvasWidthProperty
            = DependencyProperty.Register("CanvasWidth", typeof(double), typeof(BasicWPFCanvas),
                  new FrameworkPropertyMetadata(480.0d, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnCanvasSizeChanged)));

        public static readonly DependencyProperty CanvasHeightProperty
            = DependencyProperty.Register("CanvasHeight", typeof(double), typeof(BasicWPFCanvas),
                  new FrameworkPropertyMetadata(360.0d, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnCanvasSizeChanged)));

        public static readonly DependencyProperty IsRenderingProperty
            = DependencyProperty.Register("IsRendering", typeof(bool), typeof(BasicWPFCanvas),
                  new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsRenderingWaitProperty
            = DependencyProperty.Register("IsRenderingWait", typeof(bool), typeof(BasicWPFCanvas),
                  new FrameworkPropertyMetadata(true));
        #endregion

        #region Construcor
        /// <summary>
        /// In the designer the Loaded handler is not attached, so no bitmap is allocated there.
        /// </summary>
        public BasicWPFCanvas()
        {
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                Loaded += new RoutedEventHandler(WPFPhotoMovieCanvas_Loaded);
            }
        }
        ~BasicWPFCanvas()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Nothing is held here; subclasses override this to release their own resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion

        #region Initialize-Finalize

        /// <summary>
        /// Allocates the bitmap once, at the current size, publishes it as Source and requests a
        /// redraw; a CommonException is reported instead of escaping the event.
        /// </summary>
        private void WPFPhotoMovieCanvas_Loaded(object sender, RoutedEventArgs args)
        {
            try
            {
                if (BitmapSource == null)
                {
                    BitmapSource =
                           new System.Windows.Media.Imaging.WriteableBitmap((int)CanvasWidth, (int)CanvasHeight,
                                                                                 96.0d,
                                                                                 96.0d,
                                                                                 System.Windows.Media.PixelFormats.Bgr32,
                                                                                 null);
                    Source = BitmapSource;
                }
                InvalidateVisual();
            }
            catch (CommonException e)
            {
                e.Report();
            }
        }
        #endregion

        #region Method

        protected bool UpdateSurface { get; set; }
        /// <summary>
        /// Besides flagging the surface, this invalidates the visual so WPF schedules a new render
        /// pass.
        /// </summary>
        public void DoUpdate(object sender, EventArgs args)
        {
            this.UpdateSurface = true;
            this.IsRenderingWait = true;
            this.InvalidateVisual();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null until Loaded, so size changes before then only update the properties.
        /// </summary>
        protected System.Windows.Media.Imaging.WriteableBitmap BitmapSource { get; set; }
        /// <summary>
        /// Mirrors BitmapSource once it is set, so consumers bind to Source.
        /// </summary>
        public System.Windows.Media.ImageSource Source { get; private set; }
        public bool Active { get { return true; } }

        /// <summary>
        /// Static, so one delegate is shared by all instances.
        /// </summary>
        public static ViewCreateDelegate ViewObjectCreateDelegate { get; set; }

        public double CanvasWidth
        {
            get { return (double)GetValue(CanvasWidthProperty); }
            set { SetValue(CanvasWidthProperty, value); }
        }
        public double CanvasHeight
        {
            get { return (double)GetValue(CanvasHeightProperty); }
            set { SetValue(CanvasHeightProperty, value); }
        }
        public bool IsRendering
        {
            get { return (bool)GetValue(IsRenderingProperty); }
            set { SetValue(IsRenderingProperty, value); }
        }
        public bool IsRenderingWait
        {
            get { return (bool)GetValue(IsRenderingWaitProperty); }
            set { SetValue(IsRenderingWaitProperty, value); }
        }

        #endregion

        #region EventHandler
        /// <summary>
        /// Ignores repeated values and the case before Loaded; otherwise rebuilds the bitmap at the
        /// new size, republishes Source and calls DoUpdate.
        /// </summary>
        static void OnCanvasSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BasicWPFCanvas obj = d as BasicWPFCanvas;
            if (obj == null)
            {
                return;
            }
            if ((double)e.NewValue == (double)e.OldValue)
            {
                return;
            }
            if (obj.BitmapSource == null)
            {
                return;
            }
            obj.BitmapSource =
                   new System.Windows.Media.Imaging.WriteableBitmap((int)obj.CanvasWidth, (int)obj.CanvasHeight,
                                                                         96.0d,
                                                                         96.0d,
                                                                         System.Windows.Media.PixelFormats.Bgr32,
                                                                         null);
            obj.Source = obj.BitmapSource;
            obj.DoUpdate(obj, EventArgs.Empty);
        }
        #endregion
    }

    /// <summary>
    /// Initialize only forwards its source to the subclass's DataBinding; IsValid is left for
    /// subclasses.
    /// </summary>
    public abstract class ValidateControlBase : DependencyObject, IDisposable
    {
        protected abstract void DataBinding(object source);

        public ValidateControlBase()
        {
        }
        ~ValidateControlBase()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {

        }
        public void Initialize(object source)
        {
            this.DataBinding(source);
        }
        public abstract bool IsValid();
    }
}
