/*
 * Draws one photo-movie item, which is a video or image loaded through a VideoCacheTask, a stock
 * image that another control on the parent canvas owns, or a child ImageTipControl built from
 * ImageVariable. Setting Source parses a rotation option and a path prefix, passes the result to
 * the cache's view model, then reads the source size, duration, frame rate and format back and
 * works out CalcDuration from Pitch or AutoPitch. Each DoRender clears the frame placement, skips
 * the item when it is inactive, hidden or outside its time window, and then draws through the
 * image tip or through RenderMyself. RenderMyself fits, rotates, aligns and clips the texture, and
 * the frames in FrameSetList are drawn only when it has set a non-empty FrameRect. Times from the
 * parent are turned into real positions and multiplied by the effective pitch before they reach
 * the cache, in the StandBy methods as well as in rendering.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Quarovan.WPFLib.Behavior;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Effect;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLibCore;

#endregion usings

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    /// <summary>
    /// Keeps render state between calls: the last RenderMatrix and ImageRenderRect, which HitTest
    /// reads, and FrameRect and FrameMat, which DoRender reads right after RenderMyself sets them.
    /// </summary>
    public class ImageControl : ChildControlBase
    {
        /// <summary>
        /// Aligned image rectangle in control coordinates that FrameSetList entries draw around;
        /// DoRender sets it to Rect.Empty before each pass, so it is non-empty only after
        /// RenderMyself gets past its layout.
        /// </summary>
        protected Rect FrameRect { get; set; }

        /// <summary>
        /// Matrix paired with FrameRect; DoRender replaces it with a new matrix each pass, and
        /// RenderMyself copies its render matrix into it.
        /// </summary>
        protected DesignMatrix4x4 FrameMat { get; set; }

        #region Variables

        /// <summary>
        /// Created from ImageVariable. While it is non-null, rendering, stand-by, resource checks
        /// and control lookup are handed to it instead of the video cache.
        /// </summary>
        private ImageTipControl _imagetip;

        /// <summary>
        /// Loads and decodes the source. It is created only outside design mode and set to null on
        /// dispose, so members that use it either check for null or run only after the constructor
        /// built it.
        /// </summary>
        private VideoCacheTask _videocache;
        /// <summary>
        /// View model that carries Source, BinaryKey, loop, pitch, begin position and playback
        /// position to the cache; it reports IsSeeking back through PropertyChanged.
        /// </summary>
        private VideoCacheTaskViewModel _videocachevm;
        /// <summary>
        /// Rotation parsed from the option part of Source in ChangeSource. 90 and 270 swap the
        /// image width and height during layout.
        /// </summary>
        protected RotateMode SourceRotate { get; set; }
        /// <summary>
        /// Stock image name taken from a Source that starts with '|'. When it is non-empty,
        /// RenderMyself reads from the parent canvas's stock control instead of the video cache.
        /// </summary>
        private string _targetstockimage;

        #endregion Variables

        #region Properties

        /// <summary>
        /// 表示するファイルのパスを取得／設定します。
        /// </summary>
        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// ビデオ開始位置(SourceDuration単位)を取得／設定します。
        /// </summary>
        public long BeginPosition
        {
            get { return (long)GetValue(BeginPositionProperty); }
            set { SetValue(BeginPositionProperty, value); }
        }

        /// <summary>
        /// ビデオピッチ(倍率)を取得／設定します。このピッチは移動アニメーションの最終位置で適用されます。
        /// </summary>
        public double Pitch
        {
            // Reads the animated value of Pitch, so ActualPitch and CalcSourceDuration follow an
            // animation while it runs.
            get { return (double)GetAnimateValue(PitchProperty); }
            set { SetValue(PitchProperty, value); }
        }

        /// <summary>
        /// ビデオ再生ピッチをアニメーションするターゲット開始時間を取得／設定します。
        /// </summary>
        public AnimationTimeParameter MyBeginTime
        {
            get { return (AnimationTimeParameter)GetValue(BeginTimeProperty); }
            set { SetValue(BeginTimeProperty, value); }
        }

        /// <summary>
        /// ビデオ再生ピッチをアニメーションするターゲット再生時間を取得／設定します。
        /// </summary>
        public AnimationTimeParameter MyDuration
        {
            get { return (AnimationTimeParameter)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// BeginTime を、近似4分の1秒単位で取得します。
        /// </summary>
        public long BeginTime
        {
            get
            {
                // A rate is a fraction of the control's Duration. For example, Duration 400 with
                // TimeRate 0.25 gives 100.
                if (MyBeginTime.IsTimeRate)
                {
                    return (long)(Duration * MyBeginTime.TimeRate);
                }

                return MyBeginTime.TimeValue;
            }
        }

        /// <summary>
        /// Duration を、近似4分の一秒単位で取得します。
        /// </summary>
        public long PlayingDuration
        {
            get
            {
                if (MyDuration.IsTimeRate)
                {
                    // Scaled by ActualPitch into source time. For example, Duration 400, TimeRate 1.0
                    // and pitch 2.0 give 800.
                    return (long)(Duration * MyDuration.TimeRate * ActualPitch);
                }
                return (long)(MyDuration.TimeValue * ActualPitch);
            }
        }

        /// <summary>
        /// ビデオの総時間(近似4分の１秒単位)を取得します。
        /// </summary>
        public long SourceDuration
        {
            get { return (long)GetValue(SourceDurationProperty); }
            set { SetValue(SourceDurationProperty, value); }
        }

        /// <summary>
        /// ビデオを再生するのに必要な時間（近似8分の一秒単位）を取得します。
        /// </summary>
        public long CalcDuration
        {
            get { return (long)GetValue(CalcDurationProperty); }
            set { SetValue(CalcDurationProperty, value); }
        }

        /// <summary>
        /// Copies the metrics of the newly loaded source from the cache into the one-way-to-source
        /// properties. CalcSourceDuration has to run last because it reads SourceDuration.
        /// </summary>
        private void InitializeProperty()
        {
            var s = _videocache.GetSourceSize();

            SourceWidth = s.Width;
            SourceHeight = s.Height;
            SourceDuration = _videocache.GetDuration();
            SourceFramerate = _videocache.GetFramerate();
            SourceFormat = _videocache.GetVideoFormat();

            CalcSourceDuration();
        }

        /// <summary>
        /// Computes how long the control needs to play the source from BeginPosition to its end,
        /// and sets the pitch the cache should decode at.
        /// </summary>
        private void CalcSourceDuration()
        {
            // Zero pitch stops the division below. In this case the view model's pitch keeps its
            // previous value.
            if (Pitch == 0) CalcDuration = 0;
            else if (AutoPitch)
            {
                // AutoPitch fits the rest of the source into the control's own Duration. For
                // example, SourceDuration 1000, BeginPosition 200 and Duration 400 give pitch 2.0.
                CalcDuration = Duration;
                _videocachevm.Pitch = (double)(SourceDuration - BeginPosition) / (double)Duration;
            }
            else
            {
                // Fixed pitch: 1000 minus 200 at pitch 2.0 gives 400. A BeginPosition past the
                // end, or a negative pitch, gives a negative result, and that is clamped to 0.
                var d = (long)((SourceDuration - BeginPosition) / Pitch);
                if (d < 0) d = 0;

                CalcDuration = d;
                _videocachevm.Pitch = Pitch;
            }
        }

        public double SourceWidth
        {
            get { return (double)GetValue(SourceWidthProperty); }
            set { SetValue(SourceWidthProperty, value); }
        }

        public double SourceHeight
        {
            get { return (double)GetValue(SourceHeightProperty); }
            set { SetValue(SourceHeightProperty, value); }
        }

        public IBasicViewModel ImageVariable
        {
            get { return (IBasicViewModel)GetValue(ImageVariableProperty); }
            set { SetValue(ImageVariableProperty, value); }
        }

        public double LayoutWidth
        {
            get { return (double)GetValue(LayoutWidthProperty); }
            set { SetValue(LayoutWidthProperty, value); }
        }

        public double LayoutHeight
        {
            get { return (double)GetValue(LayoutHeigihtProperty); }
            set { SetValue(LayoutHeigihtProperty, value); }
        }

        public Rect ImageRenderRect
        {
            get { return (Rect)GetValue(ImageRenderRectProperty); }
            set { SetValue(ImageRenderRectProperty, value); }
        }

        public bool IsSeeking
        {
            get { return (bool)GetValue(IsSeekingProperty); }
            set { SetValue(IsSeekingProperty, value); }
        }

        public double SourceFramerate
        {
            get { return (double)GetValue(SourceFramerateProperty); }
            set { SetValue(SourceFramerateProperty, value); }
        }

        public string SourceFormat
        {
            get { return (string)GetValue(SourceFormatProperty); }
            set { SetValue(SourceFormatProperty, value); }
        }

        /// <summary>
        /// ビデオをループ再生するか取得／設定します。
        /// </summary>
        public bool IsLoop
        {
            get { return (bool)GetValue(IsLoopProperty); }
            set { SetValue(IsLoopProperty, value); }
        }

        /// <summary>
        /// 画像を伸縮するモードを取得／設定します。
        /// </summary>
        public StretchMode Stretch
        {
            get { return (StretchMode)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        /// <summary>
        /// 画像をクリッピングするか否かを取得／設定します。
        /// </summary>
        public bool ClipImage
        {
            get { return (bool)GetValue(ClipImageProperty); }
            set { SetValue(ClipImageProperty, value); }
        }

        /// <summary>
        /// 画像を表示するときエイリアシングするかどうかを取得／設定します。
        /// </summary>
        public bool Alias
        {
            get { return (bool)GetValue(AliasProperty); }
            set { SetValue(AliasProperty, value); }
        }

        /// <summary>
        /// 画像を伸縮したときの再配置を取得／設定します。
        /// </summary>
        public ObjectAlignHorz StretchHorzAlign
        {
            get { return (ObjectAlignHorz)GetValue(StretchHorzAlignProperty); }
            set { SetValue(StretchHorzAlignProperty, value); }
        }
        /// <summary>
        /// 画像を伸縮したときの再配置を取得／設定します。
        /// </summary>
        public ObjectAlignVert StretchVertAlign
        {
            get { return (ObjectAlignVert)GetValue(StretchVertAlignProperty); }
            set { SetValue(StretchVertAlignProperty, value); }
        }

        public bool AutoPitch
        {
            get { return (bool)GetValue(AutoPitchProperty); }
            set { SetValue(AutoPitchProperty, value); }
        }

        /// <summary>
        /// 表示倍率
        /// </summary>
        protected double ActualPitch
        {
            get
            {
                // Uses the same formula as the AutoPitch branch of CalcSourceDuration, worked out
                // again on each read, so time scaling matches the pitch sent to the cache.
                if (AutoPitch) return (double)(SourceDuration - BeginPosition) / (double)Duration;
                return Pitch;
            }
        }

        /// <summary>
        /// ビデオコントロールの実際の再生時間⇒相対時間
        /// </summary>
        public override long CurrentTime
        {
            get
            {
                // Reads the parent's CurrentTime by property name through ViewModelHelper, so the
                // parent does not have to be of a known type.
                var curtime = (long)ViewModels.ViewModelHelper.GetPropValue(Parent, "CurrentTime");
                // Both times are converted through the canvas before they are subtracted. The
                // result is relative to this control's start and is negative before it.
                return ParentCanvas.GetRealPosition(curtime) - ParentCanvas.GetRealPosition(BeginTime);
            }
            // The time is always derived, so any assignment is ignored.
            protected set { }
        }

        /// <summary>
        /// ビデオコントロールの実際の再生時間⇒絶対時間
        /// </summary>
        protected long Actualtime
        {
            get
            {
                // Turns relative control time into source time. For example, 150 at pitch 2.0
                // gives 300. RenderMyself clamps this value, and DoRender compares it with
                // PlayingDuration.
                return (long)(CurrentTime * ActualPitch);
            }
        }

        //描画モードの変更
        public ShaderBltMode BltMode
        {
            get { return (ShaderBltMode)GetValue(BltModeProperty); }
            set { SetValue(BltModeProperty, value); }
        }

        public double AlignPosition
        {
            // Like Pitch, it returns the animated value. It is the 0 to 1 factor used by the Left,
            // Right, Top and Bottom alignment formulas in RenderMyself.
            get { return (double)GetAnimateValue(AlignPositionProperty); }
            set { SetValue(AlignPositionProperty, value); }
        }

        public OutOfTimeOrder VisibleOutOfTime
        {
            get { return (OutOfTimeOrder)GetValue(VisibleOutOfTimeProperty); }
            set { SetValue(VisibleOutOfTimeProperty, value); }
        }

        #endregion Properties

        #region Constractor

        public ImageControl()
        {
            // In design mode no cache or view model is created, so the rest of the class meets
            // null fields there.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                //非デザインモード
                _videocache = new VideoCacheTask(Dispatcher.CurrentDispatcher, this);
                _videocachevm = new VideoCacheTaskViewModel();

                // Start values are set before DataBinding connects the view model to the cache.
                _videocachevm.BeginTime = 0;
                _videocachevm.Duration = -1;

                _videocache.DataBinding(_videocachevm);

                // Only IsSeeking is mirrored from the view model; the cache's other properties are
                // not copied back here.
                _videocachevm.PropertyChanged += VideoCahcePropertyChanged;
            }

            SourceRotate = RotateMode.Rotate0;
        }

        #endregion Contractor

        #region Event Handling

        private void VideoCahcePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The value is written only when it changes, which avoids extra SetValue calls and the
            // property-changed work they start.
            if (IsSeeking != _videocachevm.IsSeeking)
            {
                IsSeeking = _videocachevm.IsSeeking;
            }
        }

        #endregion Event Handling

        #region DependencyProperty Support

        /// <summary>
        /// A change of Source reloads the whole source through ChangeSource.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source", typeof(string), typeof(ImageControl),
            new FrameworkPropertyMetadata("",
                FrameworkPropertyMetadataOptions.AffectsRender, OnChangedSource));

        public static readonly DependencyProperty BeginPositionProperty = DependencyProperty.Register(
            "BeginPosition", typeof(long), typeof(ImageControl),
            new FrameworkPropertyMetadata((long)0,
                FrameworkPropertyMetadataOptions.AffectsRender, OnChangeBeginPosition));

        public static readonly DependencyProperty PitchProperty = DependencyProperty.Register(
            "Pitch", typeof(double), typeof(ImageControl),
            new FrameworkPropertyMetadata(1.0,
                FrameworkPropertyMetadataOptions.AffectsRender, OnChangedPitch));

        /// <summary>
        /// Registered as "BeginTime" and "Duration", but the wrappers are MyBeginTime and
        /// MyDuration, because this class uses the names BeginTime and PlayingDuration for the
        /// derived long values.
        /// </summary>
        public static readonly DependencyProperty BeginTimeProperty = DependencyProperty.Register(
                        "BeginTime", typeof(AnimationTimeParameter), typeof(ImageControl),
                        new FrameworkPropertyMetadata(new AnimationTimeParameter(0.0), FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(
                        "Duration", typeof(AnimationTimeParameter), typeof(ImageControl),
                        new FrameworkPropertyMetadata(new AnimationTimeParameter(1.0), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// CalcDuration and the Source* metrics below are outputs. DataBinding pushes them to the
        /// view model one way to source.
        /// </summary>
        public static readonly DependencyProperty CalcDurationProperty = DependencyProperty.Register(
            "CalcDuration", typeof(long), typeof(ImageControl), new FrameworkPropertyMetadata((long)0));

        public static readonly DependencyProperty SourceDurationProperty = DependencyProperty.Register(
            "SourceDuration", typeof(long), typeof(ImageControl), new FrameworkPropertyMetadata((long)0));

        public static readonly DependencyProperty SourceWidthProperty = DependencyProperty.Register(
            "SourceWidth", typeof(double), typeof(ImageControl), new FrameworkPropertyMetadata(0.0));

        public static readonly DependencyProperty SourceHeightProperty = DependencyProperty.Register(
            "SourceHeight", typeof(double), typeof(ImageControl), new FrameworkPropertyMetadata(0.0));
        public static readonly DependencyProperty SourceFramerateProperty = DependencyProperty.Register(
            "SourceFramerate", typeof(double), typeof(ImageControl), new FrameworkPropertyMetadata(0.0));

        public static readonly DependencyProperty SourceFormatProperty = DependencyProperty.Register(
            "SourceFormat", typeof(string), typeof(ImageControl), new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty ImageVariableProperty = DependencyProperty.Register(
                        "ImageVariable", typeof(IBasicViewModel), typeof(ImageControl),
                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnChangedImageVariable));

        public static readonly DependencyProperty LayoutWidthProperty = DependencyProperty.Register(
            "LayoutWidth", typeof(double), typeof(ImageControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty LayoutHeigihtProperty = DependencyProperty.Register(
            "LayoutHeight", typeof(double), typeof(ImageControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ImageRenderRectProperty = DependencyProperty.Register(
            "ImageRenderRect", typeof(Rect), typeof(ImageControl), new FrameworkPropertyMetadata(default(Rect)));

        public static readonly DependencyProperty IsSeekingProperty = DependencyProperty.Register(
                        "IsSeeking", typeof(bool), typeof(ImageControl), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsLoopProperty = DependencyProperty.Register(
            "IsLoop", typeof(bool), typeof(ImageControl),
            new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.AffectsRender, OnChangeIsLoop));

        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register(
            "Stretch", typeof(StretchMode), typeof(ImageControl),
            new FrameworkPropertyMetadata(StretchMode.Uniform,
                FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ClipImageProperty = DependencyProperty.Register(
            "ClipImage", typeof(bool), typeof(ImageControl),
            new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty AliasProperty = DependencyProperty.Register(
                        "Alias", typeof(bool), typeof(ImageControl),
                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StretchHorzAlignProperty = DependencyProperty.Register(
            "StretchHorzAlign", typeof(ObjectAlignHorz), typeof(ImageControl),
            new FrameworkPropertyMetadata(ObjectAlignHorz.Center, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StretchVertAlignProperty = DependencyProperty.Register(
            "StretchVertAlign", typeof(ObjectAlignVert), typeof(ImageControl),
            new FrameworkPropertyMetadata(ObjectAlignVert.Center, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// AutoPitch shares OnChangedPitch with Pitch, so switching it on or off recomputes
        /// CalcDuration and the cache pitch at once.
        /// </summary>
        public static readonly DependencyProperty AutoPitchProperty = DependencyProperty.Register(
        "AutoPitch", typeof(bool), typeof(ImageControl),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender,
            OnChangedPitch));

        public static readonly DependencyProperty BltModeProperty = DependencyProperty.Register(
            "BltMode", typeof(ShaderBltMode), typeof(ImageControl),
            new FrameworkPropertyMetadata(ShaderBltMode.BlendAdd,
                FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty AlignPositionProperty = DependencyProperty.Register(
            "AlignPosition", typeof(double), typeof(ImageControl),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty VisibleOutOfTimeProperty = DependencyProperty.Register(
            "VisibleOutOfTime", typeof(OutOfTimeOrder), typeof(ImageControl),
            new FrameworkPropertyMetadata(OutOfTimeOrder.True, FrameworkPropertyMetadataOptions.AffectsRender));

        //画像サイズが変更した場合は、LayoutWidth/Heightも更新する
        static ImageControl()
        {
            //サイズ変更
            var fm = BasicChildControlBase.WidthProperty.GetMetadata(typeof(ImageControl));
            // Keeps the inherited default but adds OnChangeSize, so every change to Width or
            // Height also updates LayoutWidth and LayoutHeight.
            BasicChildControlBase.WidthProperty.OverrideMetadata(typeof(ImageControl), new FrameworkPropertyMetadata(fm.DefaultValue, FrameworkPropertyMetadataOptions.AffectsRender,
                                                         OnChangeSize));

            fm = BasicChildControlBase.HeightProperty.GetMetadata(typeof(ImageControl));
            BasicChildControlBase.HeightProperty.OverrideMetadata(typeof(ImageControl), new FrameworkPropertyMetadata(fm.DefaultValue, FrameworkPropertyMetadataOptions.AffectsRender,
                                                         OnChangeSize));
        }

        private static void OnChangeSize(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var ctrl = depend as ImageControl;
            if (ctrl == null) return;

            ctrl.LayoutWidth = ctrl.Width;
            ctrl.LayoutHeight = ctrl.Height;
        }

        public static void OnChangedSource(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var ctrl = depend as ImageControl;
            if (ctrl == null) return;

            ctrl.ChangeSource();
        }

        /// <summary>
        /// Sends a new Source to the cache based on its first character, then reloads the metrics.
        /// A failure is reported instead of thrown.
        /// </summary>
        private void ChangeSource()
        {
            string option;
            // Separates the option text from the path; PathOptions then gives the rotation.
            // SourceRotate is updated even when loading fails later.
            var path = PathSupport.GetOptionString(Source, out option);
            var pathoption = new PathOptions();
            pathoption.Attach(option);
            SourceRotate = pathoption.Rotate;

            try
            {
                // Cleared first so that a stock reference from an earlier Source does not stay set
                // when the new path is a file or a key.
                _targetstockimage = string.Empty;
                if (!string.IsNullOrEmpty(path))
                {
                    _videocachevm.IsLoop = IsLoop;
                    // Indexing the first character is safe here because the path is already known
                    // to be non-empty.
                    if (path[0] == '*')
                    {
                        // A '*' prefix is passed as BinaryKey with its prefix kept; Source on the
                        // view model is not changed in this branch.
                        _videocachevm.BinaryKey = path;
                    }
                    else if (path[0] == '|')
                    {
                        //｜で始まるのは、ストックイメージを参照する場合
                        _targetstockimage = path.Substring(1);
                        // A stock reference loads nothing into the cache. RenderMyself takes its
                        // texture from the parent canvas by name.
                        _videocachevm.Source = string.Empty;
                    }
                    else
                    {
                        // Plain paths are made absolute through PathSupport before they reach the
                        // cache.
                        _videocachevm.Source = PathSupport.GetFullPath(path);
                    }
                }
                else
                {
                    // An empty Source clears the cache source, so InitializeProperty then reads
                    // the metrics of an empty source.
                    _videocachevm.Source = string.Empty;
                }

                // Runs for every branch, stock references included, so the Source* properties
                // always describe the cache's current state.
                InitializeProperty();
            }
            catch (CommonException e)
            {
                e.Report();
            }
            finally
            {
                // Runs whether the load worked or a CommonException was reported, so the display
                // always updates after a Source change.
                DoUpdate();
            }
        }

        private static void OnChangeBeginPosition(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var ctrl = depend as ImageControl;
            if (ctrl == null) return;

            // The new position is given to the cache before CalcSourceDuration, which subtracts
            // BeginPosition from SourceDuration.
            ctrl._videocachevm.BeginPosition = ctrl.BeginPosition;
            ctrl.CalcSourceDuration();
        }

        private static void OnChangedPitch(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var ctrl = depend as ImageControl;
            if (ctrl == null) return;

            ctrl.CalcSourceDuration();
        }

        private static void OnChangedImageVariable(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var ctrl = depend as ImageControl;
            if (ctrl == null) return;

            // Any earlier tip is disposed first, so a null ImageVariable or a failed creation
            // leaves no tip and RenderMyself draws again.
            if (ctrl._imagetip != null)
            {
                ctrl._imagetip.Dispose();
                ctrl._imagetip = null;
            }

            try
            {
                if (ctrl.ImageVariable != null)
                {
                    // Builds the control named by TargetControl and keeps it only if it is an
                    // ImageTipControl; any other result is dropped.
                    var imagetip = ObjectCreator.CreateControl(ctrl.ImageVariable.TargetControl) as ImageTipControl;
                    if (imagetip != null)
                    {
                        // The tip gets this control as Parent and the variable as DataContext, so
                        // its bindings resolve against ImageVariable.
                        ctrl._imagetip = imagetip;
                        imagetip.Parent = ctrl;
                        imagetip.DataContext = ctrl.ImageVariable;
                    }
                }
            }
            catch (CommonException e)
            {
                e.Report();
            }
        }

        private static void OnChangeIsLoop(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var ctrl = depend as ImageControl;
            if (ctrl == null) return;

            // Sent straight to the view model; ChangeSource also copies it there when a new path
            // is set.
            ctrl._videocachevm.IsLoop = ctrl.IsLoop;
        }

        #endregion DependencyProperty Support

        #region System Override

        /// <summary>
        /// 終了処理を行います。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Matches the design-mode check in the constructor, since the cache exists only
            // outside design mode.
            if (disposing && !System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                DisposeNonDesigneMode();
            }
            base.Dispose(disposing);
        }

        #endregion System Override

        #region Common Implimentations 共通実装

        private void DisposeNonDesigneMode()
        {
            // Each field is set to null after disposal, so a second dispose does nothing and later
            // null checks skip the released objects.
            if (_videocache != null)
            {
                _videocache.Dispose();
                _videocache = null;
            }

            if (_imagetip != null)
            {
                _imagetip.Dispose();
                _imagetip = null;
            }
        }

        /// <summary>
        /// プロパティをViewModelに結合します。
        /// </summary>
        protected override void DataBinding()
        {
            //基本クラス
            this.DoBind(ObjectNameProperty);

            //サイズが変更された場合、Updateしてほしいので
            this.DoBind(WidthProperty);
            this.DoBind(HeightProperty);
            this.DoBind(TopPosProperty);
            this.DoBind(LeftPosProperty);
            this.DoBind(ActiveProperty);
            this.DoBind(PixelShaderEffectsProperty, "ActiveEffects");
            this.DoBind(MatrixsProperty, "ActiveMatrixs");
            this.DoBind(AnimationsProperty, "ActiveAnimations");
            this.DoBind(BeginPositionProperty);
            this.DoBind(PitchProperty);
            this.DoBind(BeginTimeProperty);
            this.DoBind(DurationProperty);
            this.DoBind(IsLoopProperty);
            this.DoBind(StretchProperty);
            this.DoBind(ImageVariableProperty);
            this.DoBind(ClipImageProperty);

            // These properties are computed by the control and flow only from the control to the
            // view model; a value set in the model would not come back.
            this.DoBindOneWayToSource(SourceDurationProperty);
            this.DoBindOneWayToSource(CalcDurationProperty);
            this.DoBindOneWayToSource(SourceWidthProperty);
            this.DoBindOneWayToSource(SourceHeightProperty);
            this.DoBindOneWayToSource(SourceFramerateProperty);
            this.DoBindOneWayToSource(SourceFormatProperty);
            this.DoBindOneWayToSource(IsSeekingProperty);

            this.DoBind(SourceProperty);
            this.DoBind(AliasProperty);
            this.DoBind(StretchHorzAlignProperty);
            this.DoBind(StretchVertAlignProperty);
            this.DoBind(AutoPitchProperty);

            this.DoBind(VisibilityProperty);

            this.DoBind(FrameSourceProperty);
            this.DoBind(ExtFrameSourcesProperty);

            this.DoBind(BltModeProperty);
            this.DoBind(AlignPositionProperty);

            this.DoBind(VisibleOutOfTimeProperty);

            //継承クラス
            base.DataBinding();
        }

        /// <summary>
        /// 既定のコントロール配置を含んだコントロールの描画
        /// </summary>
        public override void DoRender(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            // Both are reset before any early return, so a skipped or failed render never leaves
            // frames drawn at the previous placement.
            FrameRect = Rect.Empty;
            FrameMat = new DesignMatrix4x4();

            if (!Active) return;
            if (Visibility != System.Windows.Visibility.Visible) return;

            if (VisibleOutOfTime == OutOfTimeOrder.False)
            {
                //Actualtime()なら動画の不要な計算をしないで済む
                var at = Actualtime;
                // With VisibleOutOfTime False, the item is hidden outside 0 to PlayingDuration in
                // source time. For example, Duration 400, rate 1.0 and pitch 2.0 give 800, so
                // relative time 450 becomes 900 and is skipped.
                if (at < 0) return;
                if (at > PlayingDuration) return;
            }

            // An image tip takes over drawing. RenderImageTip never sets FrameRect, so in that
            // mode the frame loop below returns at once.
            if (_imagetip != null)
            {
                RenderImageTip(rendertarget, matrix);
            }
            else
            {
                RenderMyself(rendertarget, matrix);
            }

            // Empty when RenderMyself returned before its layout, for example because there was no
            // image size or the shader result was transparent.
            if (FrameRect.IsEmpty) return;
            if (FrameSetList.Count == 0) return;

            // Ratio of the target's aspect to the control's logical aspect. Each frame uses it to
            // correct for a non-square projection.
            var ar = rendertarget.GetAspectRatio()/this.CalcLogicalAspect();
            var size = new Size(Width, Height);
            foreach (var imageframe in FrameSetList)
            {
                imageframe.DoRender(rendertarget, FrameRect, FrameMat, ar, size);
            }
        }
        #endregion Common Implimentations 共通実装

        #region Custom Implimentations カスタム実装
        #region Image Control Original

        private void RenderImageTip(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            // Both arguments are required; a null throws PhotoMovieException with the argument
            // name.
            if (rendertarget == null)
                throw new PhotoMovieException(BasicErrorCode.Argument, "rendertarget", GetType());
            if (matrix == null)
                throw new PhotoMovieException(BasicErrorCode.Argument, "matrix", GetType());

            // The Leave entry below is written only on the full path; the transparent and
            // null-texture returns skip it.
            CSEngineLogger.Logging("Enter / ImageControl::RenderImageTip");

            //シェーダーが何を乗算するか求める
            var res = GetShaderReseult();

            //完全透明の場合は、描画する必要がない
            if (ShaderResultCalc.IsShaderTransparent(res)) return;

            //すべての変換を加味した変換行列を求める（ここでは、親要素に設定された変換行列までを用いる
            var mtnorm = new DesignMatrix4x4();

            // Composes the control's own matrix, its LeftPos and TopPos offset, and the parent
            // matrix, in that order. RenderMyself builds its rendermat the same way.
            MatrixCalculator.Mul(mtnorm, GetMyMatrix(rendertarget));
            MatrixCalculator.MatrixTranslation(mtnorm, LeftPos, TopPos, 0);

            MatrixCalculator.Mul(mtnorm, matrix);

            //もとの正規形レンダーマトリクスをセットしたのち
            var nrm = new DesignMatrix4x4();
            // HitTest uses a copy as RenderMatrix. mtnorm itself goes on to the tip's render
            // calls.
            nrm.Copy(mtnorm);
            RenderWidth = Width;
            RenderHeight = Height;
            RenderMatrix = nrm;

            //テクスチャを経由する必要がない極めて通常の画像表示の場合
            if (!ShaderResultCalc.IsShaderEffective(res))
            {
                //エフェクトが不要の恒等変換シェーダーってことだから
                _imagetip.DoRender(rendertarget, mtnorm, matrix, Alias);
            }
            else //テクスチャを経由するピクセルシェーダーの必要がある場合
            {
                // With an effective shader, the tip is drawn into a texture first; a null result
                // means there is nothing to draw.
                var temptex = _imagetip.DoRenderTexture(rendertarget, mtnorm, matrix);
                if (temptex == null) return;

                // The whole texture, in normalized coordinates, is both the source and the
                // destination for the shader pass.
                var ar = new Rect(0.0, 0.0, 1.0, 1.0);

                try
                {
                    DoPixelShader(
                        rendertarget,
                        temptex,
                        ar,
                        ar,
                        _imagetip.RenderMatrix, true, true, null);
                }
                finally
                {
                    // The temporary texture is released even if DoPixelShader throws.
                    if (temptex != null) temptex.Dispose();
                }
            }

            CSEngineLogger.Logging("Leave / ImageControl::RenderImageTip");
        }

        private void RenderMyself(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            if (rendertarget == null)
                throw new PhotoMovieException(BasicErrorCode.Argument, "rendertarget", GetType());
            if (matrix == null)
                throw new PhotoMovieException(BasicErrorCode.Argument, "matrix", GetType());

            //シェーダーが何を乗算するか求める
            var res = GetShaderReseult();

            //完全透明の場合は、描画する必要がない
            if (ShaderResultCalc.IsShaderTransparent(res)) return;

            // The play status chooses the cache's decode path: Preview allows frame-priority
            // decoding, and PreRender releases the kept texture and asks for hint textures later.
            var ps = MyStatus;
            var isPreview = ps == PlayStatus.Preview;
            var isRender = ps == PlayStatus.PreRender;

            DesignTexture temptex = null;
            var rect = new Size(0.0, 0.0);
            var trimarea = new Size(0.0, 0.0);
            var hasvideo = false;
            var trimmimg = false;
            var trimoffset = new Point(0.0, 0.0);
            var drmat = new DesignMatrix4x4();

            try
            {
                //動画の場合は、VideoCacheTaskの処理を行う。
                //｜で始まるのは、もともとストックイメージを読み込んだ場合。
                if (string.IsNullOrEmpty(_targetstockimage))
                {
                    // Source time is clamped to 0 to PlayingDuration. For example, before the
                    // start, minus 50 becomes 0, so the first frame is held until playback reaches
                    // the item.
                    var atime = Math.Min(Math.Max(0, Actualtime), PlayingDuration);
                    _videocachevm.ResetPosition = atime;
                    _videocachevm.IsFramePriority = FramePriority;
                    // Position, priority and status are all set on the view model before DoRender
                    // asks the cache for a frame.
                    _videocachevm.ImagePlayStatus = ps;

                    if (FramePriority && isPreview)
                        //レンダリング可能であれば、フレーム優先レンダリングを行う。
                    {
                        // Frame-priority preview decodes only at atime. With no frame ready, rect
                        // falls back to the source size so that layout can still be done.
                        var d3d10 = _videocache.DoRender(atime);
                        if (d3d10 != null)
                        {
                	        temptex = new DesignTexture();
                	        temptex.Attach(d3d10.TextureType, d3d10.Texture);
	
                            trimoffset = _videocache.GetCurrentOffset();
                        } 
                        else rect = _videocache.GetSourceSize();
                    }
                    else
                        //レンダリングエンジンに依存するのであれば、品質優先レンダリングを行う（通常モード）
                        //or
                        //ビデオの処理を行う。
                    {
                        // The quality path also receives the preview and render flags. When no
                        // frame is returned, rect again falls back to the source size.
                        var d3d10 = _videocache.DoRender(atime, isPreview, isRender);
                        if (d3d10 != null)
                        {
                            temptex = new DesignTexture();
                            temptex.Attach(d3d10.TextureType, d3d10.Texture);

                            // In PreRender the cache's kept texture is released once temptex has
                            // taken it.
                            if (isRender) _videocache.ReleaseKeepTexture();
                            trimoffset = _videocache.GetCurrentOffset();
                        }
                        else rect = _videocache.GetSourceSize();
                    }

                    // With a frame present, rect describes the source in pixels. This scale is
                    // used later to size the intermediate texture.
                    if (temptex != null)
                    {
                        var varef = _videocache.GetSourceSize();

                        // When the cache decodes only part of the source, rect stays the full
                        // source size and trimarea is the decoded fraction. For example, 960x540
                        // out of 1920x1080 gives 0.5 by 0.5.
                        if (_videocache.IsCurrentTrimming())
                        {
                            rect = varef;
                            trimarea = temptex.GetSize();

                            trimarea.Width /= rect.Width;
                            trimarea.Height /= rect.Height;

                            trimmimg = true;
                        }
                        else
                        {
                            // Height comes from the texture and width is recomputed from the
                            // source aspect. For example, a 1024x1024 texture of a 1920x1080
                            // source gives a width of about 1820.
                            rect = temptex.GetSize();
                            rect.Width = rect.Height*varef.Width/varef.Height;
                        }
                    }
                    // Set even when no frame came back, so that in PreRender the hint is asked of
                    // the video cache and not of the canvas.
                    hasvideo = true;
                }
                else
                {
                    // A missing stock control leaves rect at 0 by 0, so the zero-size check below
                    // ends the render.
                    var target = ParentCanvas.GetStockImageControl(_targetstockimage);

                    if (target != null)
                    {
                        //ストックイメージを参照する場合は、問答無用でキャッシュクラスから読み込む
                        if (target.StockTexture != null)
                        {
                            // The stock texture is attached, not loaded, and its size is used
                            // directly without any aspect correction.
                            temptex = new DesignTexture();

                            temptex.Attach(target.StockTexture.TextureType, target.StockTexture.Texture);
                            rect = temptex.GetSize();
                        }
                        else
                        {
                            //もともとWICから読み込んだ場合は、記録してあるサイズを用いる
                            rect = new Size(target.SourceWidth, target.SourceHeight);
                        }
                        //Aspectは遠慮なく無視する（X･Y座標系と合わせるため）
                    }
                }

                //そとにでて数を書くので
                if (SourceRotate == RotateMode.Rotate90 || SourceRotate == RotateMode.Rotate270)
                {
                    // A quarter turn swaps the axes. For example, 1920x1080 at Rotate90 is laid
                    // out as 1080x1920.
                    var sw = rect.Width;
                    rect.Width = rect.Height;
                    rect.Height = sw;
                }

                //回転のため、まず重心を原点に移動させる
                MatrixCalculator.MatrixTranslation(drmat, -0.5, -0.5, 0);

                //回転を掛けて
                switch (SourceRotate)
                {
                    case RotateMode.Rotate90:
                        MatrixCalculator.MatrixRotationZ(drmat, Math.PI*0.5);
                        break;
                    case RotateMode.Rotate180:
                        MatrixCalculator.MatrixRotationZ(drmat, Math.PI);
                        break;
                    case RotateMode.Rotate270:
                        MatrixCalculator.MatrixRotationZ(drmat, Math.PI*1.5);
                        break;
                }

                //重心を正規形の中心に戻す
                MatrixCalculator.MatrixTranslation(drmat, 0.5, 0.5, 0);

                //----------

                //表示したい位置に移動させる
                var rendermat = new DesignMatrix4x4();
                // Placement matrix for the control, composed the same way as in RenderImageTip.
                // drmat, in normalized texture space, is combined with it later.
                MatrixCalculator.Mul(rendermat, GetMyMatrix(rendertarget));
                MatrixCalculator.MatrixTranslation(rendermat, LeftPos, TopPos, 0);

                MatrixCalculator.Mul(rendermat, matrix);

                var rendersize = rendertarget.GetAspectRatio();

                var renderindex = new Rect(0.0, 0.0, Width, Height);
                // Size of the control box after projection by the parent matrix. It is measured
                // before the zero-size check, and a return there leaves RenderMatrix and
                // ImageRenderRect as an earlier pass set them.
                var renderpoint = rendertarget.GetRenderingSize3D(renderindex, matrix); //これはpoint

                //画像サイズが0なら描画の必要なし
                if (rect.Width == 0.0 || rect.Height == 0.0) return;


                //------------
                var clipping = false;
                // Fraction of the image kept when cropping. It stays 1 by 1 unless UniformToFill
                // with ClipImage is chosen.
                var clipsize = new Size(1.0, 1.0);

                var stretch = Stretch;
                //FitIntoWidth or FitIntoHeight
                if (stretch == StretchMode.FitIntoWidth ||
                    stretch == StretchMode.FitIntoHeight)
                {
                    // The Fit modes become Uniform or UniformToFill by comparing aspects. For
                    // example, a 16:9 box holding a 4:3 image under FitIntoWidth becomes
                    // UniformToFill, so the width is filled and the top and bottom are cut.
                    var aspectobj = renderpoint.Width/renderpoint.Height;
                    var aspectcnv = rect.Width/rect.Height;

                    if (stretch == StretchMode.FitIntoWidth)
                        stretch = aspectobj > aspectcnv ? StretchMode.UniformToFill : StretchMode.Uniform;
                    else stretch = aspectobj > aspectcnv ? StretchMode.Uniform : StretchMode.UniformToFill;
                }

                // Projected aspect divided by logical aspect. For example, a 100 by 100 box
                // projected to 200 by 100 gives 2, which corrects the fitting for the projection.
                var aspect = renderpoint.Width/renderpoint.Height*(renderindex.Height/renderindex.Width);

                //アスペクト調整
                if (stretch == StretchMode.Uniform)
                {
                    //そのままぴったり表示
                    renderindex = DesignLayout.CordinateAspect(StretchStyle.Uniform, rect.Width/rect.Height, aspect,
                                                               renderindex);
				}
				else if (stretch == StretchMode.UniformToFill )
				{
					// Without ClipImage, UniformToFill lets renderindex go beyond the box. With
					// it, the box is kept and clipsize records how much of the image fits. Stretch
					// modes that neither branch handles keep the whole box.
					if (!ClipImage)
					{
						//そのまま全体を表示
						renderindex = DesignLayout.CordinateAspect(StretchStyle.UniformToFill,
							rect.Width/rect.Height, aspect,
							renderindex);
					}
					else
					{
						//クリッピング
						clipping = true;
						clipsize = DesignLayout.CordinateSize(rect.Width/rect.Height, aspect, renderindex);
					}
				}

				// Saved for HitTest before alignment. ImageRenderRect therefore keeps the fitted
				// rectangle as it was before the alignment offsets below.
				var cpy = new DesignMatrix4x4();
				cpy.Copy(rendermat);
				RenderWidth = Width;
				RenderHeight = Height;
				RenderMatrix = cpy;
				ImageRenderRect = renderindex;

				//-------------
				var sthorz = StretchHorzAlign;
				// Center keeps the placement from CordinateAspect. Left with Width 100, width 60
				// and AlignPosition 0 gives X 0, and Right with AlignPosition 0 gives X 40.
				switch (sthorz)
				{
					case ObjectAlignHorz.Left:
						renderindex.X = (Width - renderindex.Width)*AlignPosition;
						break;
					case ObjectAlignHorz.Right:
						var offset = (Width - renderindex.Width)*AlignPosition;
						renderindex.X = Width - renderindex.Width - offset;
						break;
					case ObjectAlignHorz.Center:
						break;
				}

				var stvert = StretchVertAlign;

				switch (stvert)
				{
					case ObjectAlignVert.Top:
						renderindex.Y = (Height - renderindex.Height)*AlignPosition;
						break;
					case ObjectAlignVert.Bottom:
						var offset = (Height - renderindex.Height)*AlignPosition;
						renderindex.Y = Height - renderindex.Height - offset;
						break;
					case ObjectAlignVert.Center:
						//単に中央揃え
						break;
				}

				//こっちはこれから録画する分の領域を削って
				FrameRect = renderindex;
                // Frames are placed at the aligned rectangle under the same matrix as the image.
                FrameMat.Copy(rendermat);

				//方法が２通り--------------------------------
                if (clipping)
                {
                    // Cropping path: the rotation about the centre is followed by scaling to the
                    // aligned rectangle and moving it there, and the placement matrix is applied
                    // last.
                    var rendermat2 = new DesignMatrix4x4();
                    MatrixCalculator.Mul(rendermat2, drmat);

                    MatrixCalculator.MatrixScaling(rendermat2, renderindex.Width, renderindex.Height, 1.0);
                    MatrixCalculator.MatrixTranslation(rendermat2, renderindex.Left, renderindex.Top, 0);
                    MatrixCalculator.Mul(rendermat2, rendermat);

                    //一回指定サイズのテクスチャを作りなおしたのち
                    var bltps = TextureBltPixelShader.Create();

                    //フレーム描画用のテクスチャを用意する。
                    var frametex = new DesignTexture();

                    //テクスチャの再配置
                    var clipr = new Rect(0, 0, 0, 0);
                    // Any return inside this block still runs the finally blocks, which release
                    // frametex and temptex.
                    try
                    {
                        //aspectの比を指定
                        //放置だと、左上が基準になる（Rectの仕様による）
	                    	var br = new Rect((1.0 - clipsize.Width)/2.0, (1.0 - clipsize.Height)/2.0, clipsize.Width, clipsize.Height);
							// The alignment formulas are applied again in normalized source space
							// to choose the crop. With clipsize width 0.75, Left and AlignPosition
							// 0 give X 0, and Right gives X 0.25.
							sthorz = StretchHorzAlign;
							switch (sthorz)
							{
								case ObjectAlignHorz.Left:
									br.X = (1.0f - br.Width)*AlignPosition;
									break;
								case ObjectAlignHorz.Right:
									var offset = (1.0f - br.Width)*AlignPosition;
									br.X = 1.0f - br.Width - offset;
									break;
								case ObjectAlignHorz.Center:
									break;
							}

							stvert = StretchVertAlign;

							switch (stvert)
							{
								case ObjectAlignVert.Top:
									br.Y = (1.0f - br.Height)*AlignPosition;
									break;
								case ObjectAlignVert.Bottom:
									var offset = (1.0f - br.Height) * AlignPosition;
									br.Y = 1.0f - br.Height - offset;
									break;
								case ObjectAlignVert.Center:
									//単に中央揃え
									break;
							}

							// Only a trimmed frame in UniformToFill needs remapping. The crop br
							// is in full-source units, but the texture holds only the area clipr,
							// starting at trimoffset with size trimarea.
							if (trimmimg && stretch == StretchMode.UniformToFill)
						{
							//その時に不要な画像をトリミングする
							//→ので、clipsize分が必要
							clipr = new Rect(trimoffset.X, trimoffset.Y, trimarea.Width, trimarea.Height);

							//D3Dコッピング前座標
							var cpysrc = br;

							//左右
							if (br.Left > clipr.Left)
							{
								// The crop starts right of the decoded area's left edge; if it
								// also starts past its right edge, nothing is visible and the
								// render ends.
								if (br.Left > clipr.Right) return;
								if (br.Right < clipr.Right)
								{
									// A crop that lies fully inside the decoded area fills the
									// whole destination. For example, trim 0.25 to 0.75 and crop
									// 0.3 to 0.6 read texture X 0.1 with width 0.6.
									cpysrc.Width = br.Width/trimarea.Width;

									clipr.Width = 1.0;
								}
								else
								{
									cpysrc.Width = (clipr.Right - br.Left)/trimarea.Width;

									clipr.Width = trimarea.Width*cpysrc.Width/br.Width;
								}

								// Turns the crop's left edge into the trimmed texture's own
								// coordinates, and the destination then starts at 0.
								cpysrc.X = (br.Left - trimoffset.X)/trimarea.Width;

								clipr.X = 0;
							}
							else
							{
								// The crop starts left of the decoded area; if it also ends before
								// that area starts, nothing is visible.
								if (br.Right < clipr.Left) return;
								var cliprR = clipr.Right;

								// The destination is moved in by the gap. For example, crop 0 to 1
								// with trim 0.25 to 0.75 puts the whole texture in destination
								// 0.25 to 0.75.
								clipr.X = (trimoffset.X - br.Left)/br.Width;

								if (br.Right < cliprR)
								{
									clipr.Width = 1.0 - clipr.X;
									cpysrc.Width = (br.Right - trimoffset.X)/trimarea.Width;
								}
								else
								{
									clipr.Width = trimarea.Width/br.Width;
									cpysrc.Width = 1.0;
								}

								cpysrc.X = 0;
							}

							//TB
							if (br.Top > clipr.Top)
							{
								// The vertical cases mirror the horizontal ones, using Top,
								// Bottom, trimoffset.Y and trimarea.Height.
								if (br.Top > clipr.Bottom) return;
								if (br.Bottom < clipr.Bottom)
								{
									cpysrc.Height = br.Height/trimarea.Height;

									clipr.Height = 1.0;
								}
								else
								{
									cpysrc.Height = (clipr.Bottom - br.Top)/trimarea.Height;

									clipr.Height = trimarea.Height*cpysrc.Height/br.Height;
								}

								cpysrc.Y = (br.Top - trimoffset.Y)/trimarea.Height;

								clipr.Y = 0;
							}
							else
							{
								if (br.Bottom < clipr.Top) return;
								var cliprB = clipr.Bottom;

								clipr.Y = (trimoffset.Y - br.Top)/br.Height;

								if (br.Bottom < cliprB)
								{
									clipr.Height = 1.0 - clipr.Y;
									cpysrc.Height = (br.Bottom - trimoffset.Y)/trimarea.Height;
								}
								else
								{
									clipr.Height = trimarea.Height/br.Height;
									cpysrc.Height = 1.0;
								}

								cpysrc.Y = 0;
							}

							// From here on br is in the trimmed texture's coordinates, and clipr
							// is where that region goes in the frame texture.
							br = cpysrc;
						}

                        //---------------
                        if (isRender)
                        {
                            // In PreRender the final texture comes from a hint rendered for
                            // rendermat2 and br, from the cache for video or from the canvas for
                            // stock images.
                            DesignTexture hint = null;
                            var sizehint = new Size();

                            if (hasvideo)
                            {
                                hint = _videocache.DoRenderHint(rendertarget, rendermat2, br, false);
                                sizehint = _videocache.GetSourceSize();
                            }
                            else
                            {
                                hint = ParentCanvas.RenderingHint(rendertarget, rendermat2, br, _targetstockimage);
                                if (hint != null)
                                    sizehint = hint.GetSize();
                            }

                            if (hint != null)
                            {
                                if (temptex == null) temptex = new DesignTexture();

                                // The hint replaces the frame texture. rect is recomputed from the
                                // hint's size, using full-source size when trimming and texture
                                // height with source aspect otherwise.
                                temptex.Attach(hint.TextureType, hint.Texture);
                                if (trimmimg)
                                    rect = sizehint;
                                else
                                {
                                    rect = temptex.GetSize();
                                    rect.Width = rect.Height*sizehint.Width/sizehint.Height;
                                }
                            }

                            if (SourceRotate == RotateMode.Rotate90 || SourceRotate == RotateMode.Rotate270)
                            {
                                var sw = rect.Width;
                                rect.Width = rect.Height;
                                rect.Height = sw;
                            }
                        }

                        // Nothing is drawn when neither the cache, the stock control nor a hint
                        // supplied a texture.
                        if (temptex == null)
                            return;

                        //フレームレコのうち、直接コンカレントに記録すべきもの
                        if (SourceRotate == RotateMode.Rotate90 || SourceRotate == RotateMode.Rotate270)
                        {
                            // The intermediate texture is the cropped part of the image in pixels,
                            // cut down to whole pixels. For 90 and 270 the axes are swapped back
                            // and br is transposed, because the source texture is stored
                            // unrotated.
                            frametex.CreateTexture(D3DTextureType.IntermediateTexture,
                                                   (int) (rect.Height*clipsize.Height),
                                                   (int) (rect.Width*clipsize.Width));
                            br = new Rect(br.Y, br.X, br.Height, br.Width);
                        }
                        else
                        {
                            frametex.CreateTexture(D3DTextureType.IntermediateTexture,
                                                   (int) (rect.Width*clipsize.Width),
                                                   (int) (rect.Height*clipsize.Height));
                        }

                        //コピー先のテクスチャにクリアするのち実際に転送する
                        if (trimmimg)
                        {
                            // A temporary render target clears the frame texture first, so the
                            // area outside the decoded part stays blank.
                            using (var tgt = new CD2DRenderTarget())
                            {
                                tgt.CreateRenderTarget(frametex);
                                tgt.ClearScreen(DesignColor.Blank);
                            }

                            var square = new CD3DSquarePoly();

                            // The copy goes into the clipr quad of the frame texture instead of
                            // filling all of it.
                            PolyCalculator.SetPolyRect(square, clipr);

                            bltps.TextureCopy(temptex, frametex, br, square);
                        }
                        else
                        {
                            // Without trimming, the crop br is stretched over the whole frame
                            // texture.
                            bltps.TextureCopy(temptex, frametex, br);
                        }

                        //フレームレートを落として
                        DesignTexture temp2 = null;

                        try
                        {
                            // Derives the texture that is actually drawn from frametex for the
                            // final placement; it is disposed in the inner finally.
                            temp2 = ImageHelper.ReduceTexture(rendertarget, rendermat2, frametex);

                            if (!ShaderResultCalc.IsShaderEffective(res))
                            {
                                // With no effective shader, the texture is drawn directly using
                                // Alias and BltMode, and the shader pass is skipped.
                                DrawTexture(rendertarget, temp2, rendermat2, Alias, BltMode);
                                return;
                            }
                            br = new Rect(0.0, 0.0, 1.0, 1.0);

                            DoPixelShader(
                                rendertarget,
                                temp2,
                                br,
                                br,
                                rendermat2, true, true, null);

                            return;
                        }
                        finally
                        {
                            if (temp2 != null) temp2.Dispose();
                        }
                    }
                    finally
                    {
                        frametex.Dispose();
                    }
                }
                else //normalization
                {
                    // Scaling path: the whole texture is drawn through a matrix and no
                    // intermediate copy is made.
                    DesignTexture temptex2 = null;

                    var rendermat2 = new DesignMatrix4x4();
                    MatrixCalculator.Mul(rendermat2, drmat);
                    MatrixCalculator.MatrixScaling(rendermat2, renderindex.Width, renderindex.Height, 1.0);
                    // A trimmed texture covers only its fraction of the rectangle. For example,
                    // renderindex 200 by 100 with trimarea 0.5 by 0.5 gives a 100 by 50 quad.
                    if (trimmimg)
                        MatrixCalculator.MatrixScaling(rendermat2, trimarea.Width, trimarea.Height, 1.0);
                    MatrixCalculator.MatrixTranslation(rendermat2, renderindex.Left, renderindex.Top, 0);
                    if (trimmimg)
                    {
                        // The quad is moved by trimoffset in rectangle units. For example, offset
                        // 0.25 and 0.1 on 200 by 100 moves it 50 right and 10 down.
                        var offset = trimoffset;
                        offset.X *= renderindex.Width;
                        offset.Y *= renderindex.Height;

                        MatrixCalculator.MatrixTranslation(rendermat2, offset.X, offset.Y, 0);
                    }
                    MatrixCalculator.Mul(rendermat2, rendermat);

                    try
                    {
                        // In PreRender a hint texture rendered for rendermat2 replaces the decoded
                        // frame; these hint calls take no crop rectangle.
                        if (isRender)
                        {
                            DesignTexture hint = null;
                            if (hasvideo)
                            {
                                hint = _videocache.DoRenderHint(rendertarget, rendermat2, false);
                            }
                            else
                            {
                                hint = ParentCanvas.RenderingHint(rendertarget, rendermat2, _targetstockimage);
                            }
                            if (hint != null)
                            {
                                if (temptex == null) temptex = new DesignTexture();
                                temptex.Attach(hint.TextureType, hint.Texture);
                            }
                        }

                        // Returns when no texture is available; the outer finally still releases
                        // anything that was attached.
                        if (temptex == null) return;
                        // The same reduce-then-draw sequence as the cropping path, except the
                        // shader pass is given false where the cropping path gives true.
                        temptex2 = ImageHelper.ReduceTexture(rendertarget, rendermat2, temptex);
                        if (!ShaderResultCalc.IsShaderEffective(res))
                        {
                            DrawTexture(rendertarget, temptex2, rendermat2, Alias, BltMode);
                            return;
                        }

                        var br = new Rect(0.0, 0.0, 1.0, 1.0);

                        DoPixelShader(
                            rendertarget,
                            temptex2,
                            br,
                            br,
                            rendermat2, false, true, null);

                        return;
                    }
                    finally
                    {
                        if (temptex2 != null) temptex2.Dispose();
                    }
                }
            }
            finally
            {
                // Every exit from the layout and both drawing paths passes here, so the
                // DesignTexture wrapper is always disposed.
                if (temptex != null) temptex.Dispose();
            }
        }

        #endregion Image Control Original
        #endregion Custom Implimentations カスタム実装

        #region Draw/Update Support

        public override void StandBy(StandByControlParam param)
        {
            base.StandBy(param);

            // The tip receives the parameters unchanged, while the cache also gets the current
            // source time.
            if (_imagetip != null) _imagetip.StandBy(param);
            else if (_videocache != null) _videocache.StandBy(param, Actualtime);
        }

        public override void StandByRunningPreview(long time)
        {
            // The canvas time is converted to a real position before the base class sees it.
            time = ParentCanvas.GetRealPosition(time);

            base.StandByRunningPreview(time);

            if (_imagetip != null) _imagetip.StandByRunningPreview(time);
            // Unlike StandBy, both children are notified. The cache gets source time, so real 100
            // at pitch 2.0 becomes 200.
            if (_videocache != null) _videocache.StandByRunningPreview((long)(time * ActualPitch));
        }

        public override void ReleaseResource(StandByControlParam param)
        {
            base.ReleaseResource(param);

            if (_imagetip != null) _imagetip.ReleaseResource(param);
            if (_videocache != null) _videocache.ReleaseResource(param);
        }

        public override bool StandByNextFrame(long time)
        {
            // An inactive control reports that it is ready and prepares nothing.
            if (!Active) return true;
            time = ParentCanvas.GetRealPosition(time);
            // Converted the same way as in StandByRunningPreview, but the tip then receives the
            // scaled time.
            time = (long)(time * ActualPitch);

            // A tip's answer takes the place of the cache's.
            if (_imagetip != null) return _imagetip.StandByNextFrame(time);

            // Without a cache, as in design mode, the control counts as ready.
            return _videocache == null || _videocache.StandByNextFrame(time);
        }

        /// <summary>
        /// 環境が不整合になっている要素があるかのチェック
        /// </summary>
        public override void ResourceCheck(List<string> checklist)
        {
            // A tip checks its own resources. Otherwise the full Source string, option part
            // included, goes to ImageValidator, and each failure adds one message with this
            // control's header.
            base.ResourceCheck(checklist);

            if (_imagetip != null) _imagetip.ResourceCheck(checklist);
            else
            {
                if (!string.IsNullOrEmpty(Source))
                {
                    var ret = ImageValidator.CheckValid(Source);

                    if (ret != ValidationError.None)
                    {
                        var str = GetResourceCheckHeader(GetType().Name);
                        str += MakeErrorMessage.CreateResourceCheckError(Source, ret);

                        checklist.Add(str);
                    }
                }
            }
        }

        public override object GetControl(string name)
        {
            // Name lookup tries the base class first and then the tip, and returns null when
            // neither has the name.
            var ctrl = base.GetControl(name);
            if (ctrl != null) return ctrl;

            if (_imagetip == null) return null;
            return _imagetip.GetControl(name);
        }

        #endregion Draw/Update Support

        #region IHitTest
        /// <summary>
        /// 点: pt[dip] のIHitTestを返す。
        /// </summary>
        public override DependencyObject HitTest(Point pt)
        {
            Rect port;

            // A null RenderMatrix means RenderImageTip or RenderMyself has not yet stored a
            // matrix, so nothing is hit.
            if (RenderMatrix != null)
            {
                port = ImageRenderRect;
            }
            else return null;

            // Because the stored matrix already includes projection, the rectangle's corners are
            // transformed into a polygon and the point is tested against it in the same space.
            var sq = new CD3DSquarePoly();
            //alView3Dを無視してviewMatrixどころか投影変換までいれ込んでいるので
            //、頂点変換を再度行って、ポリゴンと点の衝突判定を行う
            CD3D10Wrapper.CalcD3DSquarePoly(port, sq, RenderMatrix);

            if (sq.IsInPoly(pt)) return this;
            return null;
        }

        #endregion IHitTest
    }
}
