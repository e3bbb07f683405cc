/*
 * WPF element that drives preview and prerender of a ContextCanvas scene alongside an
 * AudioControler built on it. On every WPF rendering frame (CompositionTarget.Rendering, hooked on
 * Loaded), DoTrigger advances the audio controller and, depending on MyStatus, schedules preview
 * standby and periodic prerender releases. OnRender draws the Source image and, when the surface
 * is dirty, renders the scene on the GPU into _rendertex, copies it to the CPU-accessible
 * _controltex and then into the WriteableBitmap; during prerender the GPU texture is also passed
 * to the sink writer. A DataContext change rebuilds the context canvas and audio controller, and
 * the StandBy methods pass mode changes on to both.
 */
namespace Quarovan.WPFLib.Control.PhotoMovie
{
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Practices.Prism.ViewModel;
using Quarovan.WPFLib.Behavior;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.ViewModels.PhotoMovie;

public class WPFCanvas : BasicWPFCanvas, IDisposable
{
    #region DependencyProperty
    //timer.
    private static readonly long TriggerSlice = 1000 * 1000 * 10;
    /// <summary>
    /// Interval by which NextPreRenderTrigger advances during prerender, while TriggerSlice above
    /// plays the same role for preview standby; both equal 1000*1000*10 = 10,000,000. Because this
    /// field is public and static, changing it affects every canvas.
    /// </summary>
    public static long PreRenderTriggerSlice = 1000 * 1000 * 10;

    /// <summary>
    /// A TriggerTime change both invalidates rendering (AffectsRender) and runs
    /// OnTriggerTimeChanged.
    /// </summary>
    public static readonly DependencyProperty TriggerTimeProperty =
        DependencyProperty.Register("TriggerTime", typeof(long), typeof(WPFCanvas),
        new FrameworkPropertyMetadata(0L, FrameworkPropertyMetadataOptions.AffectsRender, OnTriggerTimeChanged));
    //status
    public static readonly DependencyProperty MyStatusProperty =
        DependencyProperty.Register("MyStatus", typeof(PlayStatus), typeof(WPFCanvas),
        new FrameworkPropertyMetadata(PlayStatus.Initial));
    //sinkwriter
    public static readonly DependencyProperty SinkWriterProperty =
        DependencyProperty.Register("SinkWriter", typeof(object), typeof(WPFCanvas),
        new FrameworkPropertyMetadata());
    //RenderAspect
    public static readonly DependencyProperty RenderAspectProperty =
        DependencyProperty.Register("RenderAspect", typeof(double), typeof(WPFCanvas),
        new FrameworkPropertyMetadata(1.0));
    //FramePriority
    public static readonly DependencyProperty FramePriorityProperty =
        DependencyProperty.Register("FramePriority", typeof(bool), typeof(WPFCanvas),
        new FrameworkPropertyMetadata(false));
    //UpdateEnable
    public static readonly DependencyProperty UpdateEnableProperty =
        DependencyProperty.Register("UpdateEnable", typeof(bool), typeof(WPFCanvas),
        new FrameworkPropertyMetadata(true));
    //CheckList
    public static readonly DependencyProperty CheckListProperty =
        DependencyProperty.Register("CheckList", typeof(List<string>), typeof(WPFCanvas),
        new FrameworkPropertyMetadata(new List<string>()));
    #endregion

    #region Property
    //timer.
    public long TriggerTime
    {
        get { return (long)GetValue(TriggerTimeProperty); }
        set { SetValue(TriggerTimeProperty, value); }
    }

    /// <summary>
    /// When the canvas is stopped, a time change first puts the context into stop and then into
    /// running preview at time 0. An update is then requested only if UpdateEnable is set.
    /// </summary>
    private static void OnTriggerTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        WPFCanvas canvas = d as WPFCanvas;
        if (canvas == null)
        {
            return;
        }
        if (canvas.MyStatus == PlayStatus.Stop)
        {
            canvas.StandByStop();
            canvas.StandByRunningPreview();
        }
        if (canvas.UpdateEnable)
        {
            
            canvas.DoUpdate(canvas, EventArgs.Empty);
        }
    }

    //status
    public PlayStatus MyStatus
    {
        get { return (PlayStatus)GetValue(MyStatusProperty); }
        set { SetValue(MyStatusProperty, value); }
    }
    //sinkwriter
    public object SinkWriter
    {
        get { return GetValue(SinkWriterProperty); }
        set { SetValue(SinkWriterProperty, value); }
    }
    //RenderAspect
    public double RenderAspect
    {
        get { return (double)GetValue(RenderAspectProperty); }
        set { SetValue(RenderAspectProperty, value); }
    }
    //FramePriority
    public bool FramePriority
    {
        get { return (bool)GetValue(FramePriorityProperty); }
        set { SetValue(FramePriorityProperty, value); }
    }
    //UpdateEnable
    public bool UpdateEnable
    {
        get { return (bool)GetValue(UpdateEnableProperty); }
        set { SetValue(UpdateEnableProperty, value); }
    }
    //CheckList
    public List<string> CheckList
    {
        get { return (List<string>)GetValue(CheckListProperty); }
        set { SetValue(CheckListProperty, value); }
    }
    //AnimationDirty
    public bool AnimationDirty { get; set; }
    //Trigger
    private long NextPreviewTrigger { get; set; }
    //PreRenderTrigger
    private long NextPreRenderTrigger { get; set; }
    #endregion
    

    /// <summary>
    /// During prerender, resources are released whenever TriggerTime has moved at least _releasegap
    /// away from _prevreleasetiming, the time of the last release.
    /// </summary>
    private long _prevreleasetiming = 0;
    private long _releasegap = 1000 * 1000 * 10;
    /// <summary>
    /// Cached textures sized to BitmapSource and recreated whenever its pixel size changes.
    /// </summary>
    DesignTexture _controltex = null;
    DesignTexture _rendertex = null;
    private AudioControler _audiocontroler = null;
    private ContextCanvas _contextcanvas = null;

    /// <summary>
    /// Set true by OnRender and cleared once DoTrigger has advanced the audio. In prerender and
    /// FramePriority mode the audio therefore advances at most once per OnRender, and frames in
    /// between only call InvalidateVisual.
    /// </summary>
    private bool renderringtrigger = true;//レンダリングをトリガに回すかどうか(D3DControl Renderだと回ってくるので) 負荷分散。


    /// <summary>
    /// In design mode no handlers are hooked and no engine objects are created. NextPreviewTrigger
    /// = -1 means no preview standby is scheduled yet.
    /// </summary>
    public WPFCanvas()
    {
        if (!DesignerProperties.GetIsInDesignMode(this))
        {
            DataContextChanged += WPFPhotoMovieCanvas_DataContextChanged;
            Loaded += WPFCanvas_Loaded;
            _contextcanvas = new ContextCanvas();
            _audiocontroler = new AudioControler(_contextcanvas);
        }

        FramePriority = false;
        NextPreviewTrigger = -1;
    }


    void WPFCanvas_Loaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribing first keeps repeated Loaded events from attaching the rendering handler
        // more than once.
        CompositionTarget.Rendering -= CompositionTarget_Rendering;
        CompositionTarget.Rendering += CompositionTarget_Rendering;

    }

    void CompositionTarget_Rendering(object sender, EventArgs e)
    {
        DoTrigger();
    }


    /// <summary>
    /// The audio controller is released before the context canvas it was built on, then both
    /// textures, and the rendering hook is removed before the base class is disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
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
                if (_controltex != null)
                {
                    _controltex.Dispose();
                    _controltex = null;
                }
                if (_rendertex != null)
                {
                    _rendertex.Dispose();
                    _rendertex = null;
                }
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
            }
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Order matters here: the audio controller goes first, then the old canvas is unhooked and
    /// disposed. A new canvas is created, its OnUpdateSurface is wired to DoUpdate, and the audio
    /// controller is rebuilt on it before both receive the new DataContext.
    /// </summary>
    void WPFPhotoMovieCanvas_DataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
    {
        if (_audiocontroler != null)
        {
            _audiocontroler.Dispose();
            _audiocontroler = null;
        }
        if (_contextcanvas != null)
        {
            _contextcanvas.OnUpdateSurface -= DoUpdate;
            _contextcanvas.Dispose();
            _contextcanvas = null;
        }
        _contextcanvas = new ContextCanvas();
        _contextcanvas.OnUpdateSurface += DoUpdate;
        _audiocontroler = new AudioControler(_contextcanvas);

        _contextcanvas.DataContext = DataContext;
        _audiocontroler.Initialize(DataContext);

    }



    /// <summary>
    /// Throws PhotoMovieException when there is no audio controller; a CommonException raised
    /// during the trigger is reported and swallowed so the rendering loop keeps running.
    /// </summary>
    public void DoTrigger()
    {
        if (_audiocontroler == null)
        {
            throw new PhotoMovieException(BasicErrorCode.NullPointerArg, "_audiocontroler", GetType());
        }
        try
        {
            if (this.MyStatus == PlayStatus.PreRender)
            {
                if (renderringtrigger == true)
                {
                    // Audio advances only if OnRender has run since the last trigger; then the
                    // prerender schedule is checked and the method returns without touching the
                    // preview state.
                    _audiocontroler.DoTrigger();
                    renderringtrigger = false;
                    //prerender時はトリガーを常に一定間隔にする。
                    if (NextPreRenderTrigger < 0)
                    {
                        NextPreRenderTrigger = PreRenderTriggerSlice;
                    }
                    else
                    {
                        // The first pass sets the threshold to one slice. After that, each time
                        // TriggerTime passes the threshold, prerender resources are released and
                        // the threshold moves forward one slice. If TriggerTime jumps several
                        // slices, the threshold catches up one slice per trigger.
                        if (NextPreRenderTrigger < TriggerTime)
                        {
                            ReleasePreRender();
                            NextPreRenderTrigger += PreRenderTriggerSlice;
                        }
                    }
                    return;
                }
                else
                {
                    InvalidateVisual();//prerender時はinvalidatevisual to triggerとして使う。
                }
            }
            else
            {
                // With FramePriority the audio alternates with redraw requests as in prerender;
                // without it the audio advances on every frame.
                if (FramePriority)
                {
                    if (renderringtrigger == true)
                    {
                        _audiocontroler.DoTrigger();
                        renderringtrigger = false;
                    }
                    else
                    {
                        InvalidateVisual();
                    }
                }
                else
                {
                    _audiocontroler.DoTrigger();
                }

                if (MyStatus == PlayStatus.Preview)
                {
                    //previewの実行中なら次のトリガに向けてスタンドバイしておく。
                    if (NextPreviewTrigger < 0)
                    {
                        // The first preview pass schedules the next standby one slice ahead; for
                        // example, TriggerTime 5,000,000 gives 15,000,000.
                        NextPreviewTrigger = TriggerTime + TriggerSlice;
                    }
                    else
                    {
                        if (NextPreviewTrigger < TriggerTime && _contextcanvas != null)
                        {
                            // Once TriggerTime passes the scheduled time, the context stands by
                            // for running preview at the current time and the next standby is set
                            // one slice later.
                            _contextcanvas.StandByRunningPreview(TriggerTime);
                            NextPreviewTrigger = TriggerTime + TriggerSlice;
                        }
                    }
                }
                else//それ以外の状況では、次のトリガは-1にしておく
                {
                    // Resetting to -1 makes the next preview start its schedule again from the
                    // current time.
                    NextPreviewTrigger = -1;
                }
            }
        }
        catch (CommonException ex)
        {
            ex.Report();
        }
    }



    #region protect-Method
    protected override void OnRender(DrawingContext dc)
    {
        if (!Active)
        { return; }
        // Setting the flag here, after the Active check but before the image check, lets the next
        // DoTrigger advance the audio even when there is nothing to draw.
        renderringtrigger = true;
        ImageSource img = Source;
        if ((img == null) || (dc == null))
        {
            return;
        }
        // DoSurfaceRender clears both flags only when it succeeds, so a failed render is tried
        // again on the next OnRender.
        if (UpdateSurface || AnimationDirty)//アニメーション中もOnRenderを回す。
        {
            DoSurfaceRender();
            //アニメーションダーティが立っている時も、更新する最低条件として。
        }
        Rect basis = new Rect(new Point(0, 0), this.RenderSize);
        double videorenderaspect = CanvasWidth / CanvasHeight;
        double videodrawheight = 1.0;
        // The target rectangle comes from fitting the canvas aspect (CanvasWidth / CanvasHeight)
        // into the element's RenderSize with UniformToFill.
        Rect drawrender = DesignLayout.CordinateAspect(StretchStyle.UniformToFill, videorenderaspect, videodrawheight, basis);
        dc.DrawImage(img, drawrender);
        RenderAspect = (drawrender.Width / drawrender.Height);//ここで得られたAspectは動画書き出しサイズ、画素数計算等に使われます。
    }


    #endregion




    /// <summary>
    /// Renders the scene off-screen at the requested size into temporary textures, independent of
    /// the cached on-screen ones, and returns null when inactive. The GPU is waited on after the
    /// render and after the copy, so RenderScreen reads finished data; the temporary textures are
    /// disposed even on failure.
    /// </summary>
    public WriteableBitmap DirectRender(int width, int height)
    {
        if (Active == false)
        { return null; }
        DesignTexture rendertex = null;
        DesignTexture controltex = null;
        WriteableBitmap writablebitmap = null;
        try
        {
            //Rendertex(GPU)へのRender(for prerender&playback)
            rendertex = new DesignTexture();
            rendertex.CreateTexture(D3DTextureType.ColorF16, width, height);
            DoSurfaceRender(rendertex);
            CD3D10Wrapper.ForceWaitGPU();
            //CPUAccessableへの移送
            controltex = new DesignTexture();
            controltex.CreateCPUAccessableTexture(D3DTextureType.ColorF16, width, height);
            CD3D10Wrapper.CopyTexture(controltex, rendertex);
            CD3D10Wrapper.ForceWaitGPU();
            writablebitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr32, null);
            RenderScreen(controltex, writablebitmap);
        }
        finally
        {
            if (rendertex != null)
            {
                rendertex.Dispose();
            }
            if (controltex != null)
            {
                controltex.Dispose();
            }
        }
        return writablebitmap;
    }

    /// <summary>
    /// Pixel size the cached textures were created for; the initial -1 forces them to be created on
    /// the first render.
    /// </summary>
    int _prevbmpwidth = -1;
    int _prevbmpheight = -1;
    /// <summary>
    /// Wraps the texture in a render target, renders the context canvas into it with a newly
    /// constructed matrix and flushes. When there is no context canvas, nothing is drawn. A
    /// CommonException is reported asynchronously rather than thrown, and it turns an active
    /// prerender into StopPreRender. The render target is disposed in every case.
    /// </summary>
    private void DoSurfaceRender(DesignTexture rendertex)
    {
        CD2DRenderTarget rendertarget = null;
        CSEngineLogger.Logging("Enter : WPFCanvas::DoSurfaceRender(Tex)");
        try
        {
            if (_contextcanvas != null)
            {
                rendertarget = new CD2DRenderTarget();
                DesignMatrix4x4 inversecanvasmatrix = new DesignMatrix4x4();
                rendertarget.CreateRenderTarget(rendertex);
                _contextcanvas.DoRender(rendertarget, inversecanvasmatrix);
                rendertarget.FlushRenderTarget();
            }
        }
        catch (CommonException ex)
        {
            if (MyStatus == PlayStatus.PreRender)
            {
                MyStatus = PlayStatus.StopPreRender;//レンダリング出来ないならばとめる。
            }
            ex.ReportAsync();
        }
        finally
        { 
            if(rendertarget!=null)
            {
                rendertarget.Dispose();
            }
        }
        CSEngineLogger.Logging("Leave: WPFCanvas::DoSurfaceRender(Tex)");
    }

    /// <summary>
    /// Requires a BitmapSource and rebuilds both cached textures when its pixel size changes or
    /// either texture is missing.
    /// </summary>
    private void DoSurfaceRender()
    {
        if(BitmapSource == null)
        {
            return;
        }
        CSEngineLogger.Logging("Enter : WPFCanvas::DoSurfaceRender()");
        //テクスチャ生成
        if (_prevbmpwidth != BitmapSource.PixelWidth || _prevbmpheight != BitmapSource.PixelHeight || _controltex == null || _rendertex == null)
        {
            _prevbmpwidth = BitmapSource.PixelWidth;
            _prevbmpheight = BitmapSource.PixelHeight;
            if (_rendertex != null)
            {
                _rendertex.Dispose();
                _rendertex = null;
            }
            if (_controltex != null)
            {
                _controltex.Dispose();
                _controltex = null;
            }
            _rendertex = new DesignTexture();
            _rendertex.CreateTexture(D3DTextureType.ColorF16, _prevbmpwidth, _prevbmpheight);
            _controltex = new DesignTexture();
            _controltex.CreateCPUAccessableTexture(D3DTextureType.ColorF16, _prevbmpwidth, _prevbmpheight);
        }
        try
        {
            IsRendering = true;
            //Rendertex(GPU)へのRender(for prerender&playback)
            DoSurfaceRender(_rendertex);

            //CPUAccessableへの移送(TextureDrawの解決)
            CD3D10Wrapper.CopyTextureSimple(_controltex, _rendertex);
            // The order is GPU render, then copy into the CPU-accessible texture, then write into
            // the bitmap.
            RenderScreen(_controltex, BitmapSource);

            // The sink writer receives the GPU texture, not the CPU copy, stamped with the current
            // TriggerTime.
            if (MyStatus == PlayStatus.PreRender && TriggerTime >= 0 && SinkWriter != null)
            {
                (SinkWriter as CSinkWriterWrapper).OutputTexture(_rendertex, TriggerTime);
            }
            if (MyStatus == PlayStatus.PreRender)
            {
                // Math.Abs makes a backward jump count as well. For example, with a gap of
                // 10,000,000 and the last release at 0, TriggerTime 12,000,000 releases and
                // records 12,000,000.
                if (Math.Abs(TriggerTime - _prevreleasetiming) >= _releasegap)
                {
                    _contextcanvas.ReleaseResource(StandByControlParam.StandByPreRender);
                    _prevreleasetiming = TriggerTime;
                }
            }
            UpdateSurface = false;
            AnimationDirty = false;
        }
        catch (CommonException ex)
        {
            if (MyStatus == PlayStatus.PreRender)
            {
                MyStatus = PlayStatus.StopPreRender;//レンダリング出来ないならばとめる。
            }
            ex.ReportAsync();
        }
        finally
        {
            // Both flags are cleared whether the render succeeded or failed.
            IsRendering = false;
            IsRenderingWait = false;//renderの終わりと同時にwaitをおろす
        }
        CSEngineLogger.Logging("Leave : WPFCanvas::DoSurfaceRender()");
    }

    /// <summary>
    /// A null bitmap is a no-op, and any texture whose bits are not UNorm8 causes an exception. The
    /// whole texture is copied into the back buffer using the bitmap's stride between Lock and
    /// Unlock, and its rectangle is marked dirty so WPF shows the new pixels.
    /// </summary>
    private void RenderScreen(DesignTexture texture, WriteableBitmap destbmp)
    {
        if (destbmp == null)
        {
            return;
        }
        if (texture.TextureBits != D3DTextureBits.UNorm8)
        {
            throw new PhotoMovieException(BasicErrorCode.Invalid, "RenderScreen()/Operation is using 8bit-Unorm Texture", GetType());
        }
        //copy texturedata
        Size texturesize = texture.GetSize();
        Int32Rect rect = new Int32Rect(0, 0, (int)texturesize.Width, (int)texturesize.Height);


        /////////////////////////////////////////////////////
        //WriteableBitmapへの書き込み
        /////////////////////////////////////////////////////
        destbmp.Lock();
        IntPtr backbuffer = destbmp.BackBuffer;

        texture.GetImageBits(backbuffer, destbmp.BackBufferStride);
        destbmp.AddDirtyRect(rect);
        destbmp.Unlock();


    }


    /// <summary>
    /// Looks up a public property by name through reflection and returns its current value, or null
    /// when no such property exists.
    /// </summary>
    public object ActualValueGetter(string propname)
    {
        PropertyInfo f = GetType().GetProperty(propname);
        if (f == null)
        {
            return null;
        }
        return f.GetValue(this, null);
    }





    /// <summary>
    /// Passes the mode to the audio controller only; the StandBy methods below notify the context
    /// canvas first and then call this.
    /// </summary>
    public void StandBy(StandByControlParam param)
    {
        _audiocontroler.StandBy(param);
    }
    public void StandByPreview()
    {
        if (_contextcanvas != null)
        {
            _contextcanvas.StandBy(StandByControlParam.StandByPreview);
        }
        StandBy(StandByControlParam.StandByPreview);
    }
    /// <summary>
    /// Only the context canvas is reset, to running preview at time 0; the audio controller is not
    /// told.
    /// </summary>
    public void StandByRunningPreview()
    {
        if (_contextcanvas != null)
        {
            _contextcanvas.StandByRunningPreview(0);
        }
    }

    public void StandByPreRender()
    {
        if (_contextcanvas != null)
        {
            _contextcanvas.StandBy(StandByControlParam.StandByPreRender);
        }
        // Resetting to -1 makes the first prerender trigger set the release threshold to one
        // slice.
        NextPreRenderTrigger = -1;
        StandBy(StandByControlParam.StandByPreRender);
    }
    public void StandByStop()
    {
        if (_contextcanvas != null)
        {
            _contextcanvas.StandBy(StandByControlParam.StandByStop);
        }
        StandBy(StandByControlParam.StandByStop);
    }
    /// <summary>
    /// Requests a redraw through the same DoUpdate path that TriggerTime changes use.
    /// </summary>
    public void StandByRedraw()
    {
        DoUpdate(this, EventArgs.Empty);
    }

    /// <summary>
    /// Called by DoTrigger each time prerender passes NextPreRenderTrigger.
    /// </summary>
    public void ReleasePreRender()
    {
        if (_contextcanvas != null)
        {
            _contextcanvas.ReleasePreRender();
        }
    }
    public void FinalizePreRender()
    {
        if (_contextcanvas != null)
        {
            _contextcanvas.FinalizePreRender();
        }
    }

    /// <summary>
    /// The same CheckList is passed to the context canvas and then to the audio controller.
    /// </summary>
    public void ResourceCheck()
    {
        if (_contextcanvas != null)
        {
            _contextcanvas.ResourceCheck(CheckList);
        }
        if (_audiocontroler != null)
        {
            _audiocontroler.ResourceCheck(CheckList);
        }
    }


    /// <summary>
    /// Hit testing is done entirely by the context canvas.
    /// </summary>
    public DependencyObject HitTest(Point pt)
    {
        return _contextcanvas.HitTest(pt);
    }
}
}
