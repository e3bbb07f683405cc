/*
 * Shows a video, a binary-keyed source or another stock control's output as a texture inside a
 * parent canvas, and drives a VideoCacheTask through its view model to do so. Setting ImageSource
 * parses the path options, chooses the source mode, passes it to the view model and reads back
 * size, duration, frame rate and format, from which CalcDuration is derived using BeginPosition
 * and Pitch. At render time, DoRenderTexture or RenderingHint fetches a frame from the cache, or
 * from the traced control named by TargetStockImage, and fits its size. DoRenderTextureBody then
 * applies trimming, rotation and an optional pixel shader into a new texture. The resulting
 * StockTexture belongs to this control and is disposed before each replacement and on disposal.
 * Timing calls from the canvas are converted with GetRealPosition and scaled by Pitch before they
 * reach the cache.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Behavior;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLibCore;
using Microsoft.Practices.Prism.Interactivity;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    /// <summary>
    /// ストック映像
    /// </summary>
    public class StockImageControl : ChildControlBase
    {
        /// <summary>
        /// Outside the designer, this creates the cache task on the current thread's dispatcher
        /// along with its view model, subscribes to the view model's changes so the seeking state
        /// is mirrored, and then binds them. In the designer none of this runs, so VideoCache and
        /// VideoCacheVM stay null.
        /// </summary>
        public StockImageControl()
        {
            // デザインモードかのチェック:InDesignMode属性を用いる
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                // ビデオキャッシュ制御
                VideoCache = new VideoCacheTask(System.Windows.Threading.Dispatcher.CurrentDispatcher, this);
                VideoCacheVM = new VideoCacheTaskViewModel();
                VideoCacheVM.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(VideoCahcePropertyChanged);
                VideoCacheVM.BeginTime = 0;
                VideoCacheVM.Duration = -1;           // 最初は製作の長さ分
                VideoCache.DataBinding(VideoCacheVM);
            }
        }

        /// <summary>
        /// 解放
        /// </summary>
        /// <param name="disposing">True：ユーザーレベル、Flase:システムレベル</param>
        protected override void Dispose(bool disposing)
        {
            // デザインモードかのチェック:InDesignMode属性を用いる
            if (disposing && !System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                // 解放
                DisposeNonDesigneMode();
            }
            // Base disposal runs after the cache and stock texture are released, on both the
            // disposing and the non-disposing path.
            base.Dispose(disposing);
        }

        /// <summary>
        /// 解放：デザインモード以外
        /// </summary>
        private void DisposeNonDesigneMode()
        {
            // ビデオキャッシュの解放
            if (VideoCache != null)
            {
                VideoCache.Dispose();
                // Clearing the reference makes a second disposal call skip this block.
                VideoCache = null;
            }
            // ストック素材
            if (StockTexture != null)
            {
                StockTexture.Dispose();
                StockTexture = null;
            }
        }

        /// <summary>
        /// The two-argument calls pair a property with a differently named counterpart: ImageSource
        /// with "Source", and the effect and animation lists with "ActiveEffects" and
        /// "ActiveAnimations".
        /// </summary>
        protected override void DataBinding()
        {
            // ソースから
            DoBind(ChildControlBase.ObjectNameProperty);
            DoBind(BeginPositionProperty);
            DoBind(ChildControlBase.ActiveProperty);
            DoBind(PitchProperty);
            DoBind(ChildControlBase.PixelShaderEffectsProperty, "ActiveEffects");
            DoBind(ChildControlBase.AnimationsProperty, "ActiveAnimations");
            // ターゲットから
            DoBindOneWayToSource(SourceDurationProperty);
            DoBindOneWayToSource(CalcDurationProperty);
            DoBindOneWayToSource(SourceWidthProperty);
            DoBindOneWayToSource(SourceHeightProperty);
            DoBindOneWayToSource(ChildControlBase.RenderMatrixProperty);
            DoBindOneWayToSource(IsSeekingProperty);
            DoBindOneWayToSource(SourceFramerateProperty);
            DoBindOneWayToSource(SourceFormatProperty);
            DoBind(SourceRotateProperty);
            DoBind(SourceTrimmingProperty);
            // 双方向
            DoBind(ImageSourceProperty, "Source");
            DoBindOneWayToSource(ChildControlBase.ActualDelegateProperty);
            DoBind(ChildControlBase.CachedProperty);
        }

        /// <summary>
        /// ストック映像素材化
        /// </summary>
        /// <param name="sz"></param>
        public void DoStockTexture(Size sz)
        {
            // 一旦解放
            if (this.StockTexture != null)
            {
                // The previous texture is disposed before rendering, so if DoRenderTexture returns
                // null the control is left with no stock texture rather than the old one.
                this.StockTexture.Dispose();
                this.StockTexture = null;
            }
            // 新規作成して設定
            var texture = this.DoRenderTexture(sz);
            this.StockTexture = texture;
        }
        
        /// <summary>
        /// 素材を解放する
        /// </summary>
        public void ReleaseTexture()
        {
            // 一旦解放
            if (this.StockTexture != null)
            {
                // Nulling after dispose matters because other controls that trace this one check
                // StockTexture for null before attaching to it.
                this.StockTexture.Dispose();
                this.StockTexture = null;
            }
        }

        /// <summary>
        /// ストック素材化したものを返す
        /// </summary>
        /// <param name="limit"></param>
        /// <returns></returns>
        public DesignTexture DoRenderTexture(Size limit)
        {
            // アクティブでない場合
            if (Active == false)
                return null;
            
            // キャッシュが有効な場合はそれを返す
            if (CachedTexture != null)
            {
                // A cached texture is returned as is, before the trimming and size checks, so the
                // same object is handed out on each call while it is set.
                return CachedTexture;
            }

            // 再現
            var preview = (MyStatus == PlayStatus.Preview);
            // プリレンダー
            var prerender = (MyStatus == PlayStatus.PreRender);

            // reftexture only wraps a frame obtained below and is disposed in the finally block;
            // sz stays 0x0 when no frame is found.
            DesignTexture reftexture = null;
            Size sz = new Size(0, 0);

            // トリミングが値だった場合
            if ((this.SourceTrimming.Left + this.SourceTrimming.Right >= 1.0) || (this.SourceTrimming.Top + this.SourceTrimming.Bottom >= 1.0))
            {
                // Trimming that removes the whole width or height leaves nothing to draw, for
                // example left 0.6 plus right 0.4 reaching 1.0.
                return null;
            }
            try
            {
                DesignTexture result;

                // トレース時間
                if (string.IsNullOrEmpty(this.TargetStockImage))
                {
                    // Negative times are clamped to 0 before the cache is asked for a frame.
                    long time = Math.Max(0, this.Actualtime);

                    // フレーム優先モード
                    if (FramePriority && preview)
                    {
                        // With frame priority in preview, only the time is passed, without the
                        // preview and prerender flags.
                        var prev = VideoCache.DoRender(time);
                        // フレーム画像APIの使用
                        if (prev != null)
                        {
                            reftexture = new DesignTexture();
                            reftexture.Attach(prev.TextureType, prev.Texture);
                        }
                    }
                    else
                    {
                        var prev = VideoCache.DoRender(time, preview, prerender, true);
                        if (prev != null)
                        {
                            reftexture = new DesignTexture();
                            reftexture.Attach(prev.TextureType, prev.Texture);
                            // プリレンダーの場合（Bitmapコンテキストのため）読み込みデータを解放する
                            if (prerender)
                            {
                                VideoCache.ReleaseKeepTexture();
                            }
                        }
                    }
                    // 再生バッファを設定
                    if (reftexture != null)
                    {
                        var wsz = VideoCache.GetSourceSize();
                        sz = reftexture.GetSize();
                        // The frame's height is kept and its width is recomputed from the source
                        // aspect ratio; for example, a 640x480 frame of a 1920x1080 source becomes
                        // 853.33x480.
                        sz.Width = sz.Height * wsz.Width / wsz.Height;
                    }
                }
                else
                {
                    // 順アクセス用のトレースストック素材存在するか
                    var ctl = ParentCanvas.TraceStockImageControl(this.TargetStockImage);
                    // The traced control is looked up by name on the parent canvas. If it has no
                    // stock texture yet, only its source metadata is copied and sz stays 0x0, so
                    // no texture is produced on this pass.
                    if (ctl != null)
                    {
                        // 完了済の場合はそれをソースにする
                        if (ctl.StockTexture != null)
                        {
                            reftexture = new DesignTexture();
                            reftexture.Attach(ctl.StockTexture.TextureType, ctl.StockTexture.Texture);
                            sz = reftexture.GetSize();
                        }
                        else
                        {
                            // 未完了の場合はその時点の情報を代入する
                            this.SourceWidth = ctl.SourceWidth;
                            this.SourceHeight = ctl.SourceHeight;
                            this.SourceDuration = ctl.SourceDuration;
                            this.SourceFormat = ctl.SourceFormat;
                            this.SourceFramerate = ctl.SourceFramerate;
                            this.CalcDuration = ctl.CalcDuration;
                        }
                    }
                }

                // 縦横比を録画サイズのものにして引き伸ばしの制御を初期化
                double basescale = limit.Width / limit.Height;
                // If sz is still 0x0 the ratio is NaN, the comparison below is false, neither
                // clamp applies, and DoRenderTextureBody returns null for the missing frame.
                double mediascale = sz.Width / sz.Height;
                // The size is only ever shrunk, never enlarged. When the limit is wider than the
                // media, the height is clamped; otherwise the width is, and the other side follows
                // the media ratio. For example, a 1920x1080 limit and 1000x1500 media give 1.78 >
                // 0.67, so height 1500 becomes 1080 and width 720.
                if (basescale > mediascale)
                {
                    if (sz.Height > limit.Height)
                    {
                        sz.Height = limit.Height;
                        sz.Width = sz.Height * mediascale;
                    }
                }
                else
                {
                    if (sz.Width > limit.Width)
                    {
                        sz.Width = limit.Width;
                        sz.Height = sz.Width / mediascale;
                    }
                }
                result = DoRenderTextureBody(reftexture, sz);
                // キャッシュの場合
                if (this.Cached && result != null)
                {
                    // When Cached is set, the result's texture is also attached to CachedTexture,
                    // so the next call returns it through the early exit above.
                    CachedTexture.Attach(result.TextureType, result.Texture);
                }
                // 結果を返す
                return result;
            }
            finally
            {
                // Only the wrapper built here is disposed; the returned texture is a separate
                // object created by DoRenderTextureBody.
                if (reftexture != null)
                {
                    reftexture.Dispose();
                }
            }
        }

        /// <summary>
        /// ストック素材生成の本体
        /// </summary>
        /// <param name="targettexture"></param>
        /// <param name="sz"></param>
        /// <returns></returns>
        private DesignTexture DoRenderTextureBody(DesignTexture targettexture, Size sz)
        {
            // A missing frame yields null. The trimming check is repeated because RenderingHint
            // calls this method directly, without the check in DoRenderTexture.
            if (targettexture == null)
            {
                return null;
            }
            // トリミングが指定値に到達した場合
            if ((this.SourceTrimming.Left + this.SourceTrimming.Right >= 1.0) || (this.SourceTrimming.Top + this.SourceTrimming.Bottom >= 1.0))
            {
                return null;
            }
           
            // テクスチャ
            DesignTexture texturesink = null;
            DesignTexture texturesource = null;
            // expTrim is the kept part in unit coordinates. For example, trimming left 0.1, right
            // 0.2, top 0 and bottom 0.5 gives (0.1, 0, 0.7, 0.5), which turns a 1280x720 size into
            // 896x360.
            try
            {
                // トリミング
                var expTrim = new Rect(SourceTrimming.Left, SourceTrimming.Top, 1 - SourceTrimming.Left - SourceTrimming.Right, 1 - SourceTrimming.Top - SourceTrimming.Bottom);
                // トリミング分織り込む
                sz.Width *= expTrim.Width;
                sz.Height *= expTrim.Height;
                // テクスチャにして生成
                if (sz.Width <= 1 || sz.Height <= 1)
                {
                    // A size of one pixel or less in either direction produces no texture.
                    return null;
                }
                // Quarter turns create the target with swapped sides, so the 896x360 example
                // becomes a 360x896 texture.
                if (this.SourceRotate == RotateMode.Rotate90 || this.SourceRotate == RotateMode.Rotate270)
                {
                    // 縦横入れ替え
                    double wk = sz.Height;
                    sz.Height = sz.Width;
                    sz.Width = wk;
                }
                texturesource = new DesignTexture();
                {
                    using (var render = new CD2DRenderTarget())
                    {
                        // The texture is created at the truncated integer size and then used as
                        // the render target's surface.
                        texturesource.CreateTexture(D3DTextureType.D3DTRTYPE_DEFAULT, (int)sz.Width, (int)sz.Height);
                        render.CreateRenderTarget(texturesource);

                        // 変換と移動
                        var identity = new Rect(0, 0, 1, 1);
                        // Applied in this order, the matrix steps map the trimmed rectangle onto
                        // the unit square, move its centre to the origin, rotate it, and move it
                        // back, so the kept area fills the texture in the chosen orientation.
                        var calcrectfrom = new DesignMatrix4x4();
                        // 対象四角形に移動
                        MatrixCalculator.MatrixTranslation(calcrectfrom, -expTrim.Left, -expTrim.Top, 0);
                        // 対象四角形にスケーリング
                        MatrixCalculator.MatrixScaling(calcrectfrom, 1 / expTrim.Width, 1 / expTrim.Height, 1);
                        // センターに移動
                        MatrixCalculator.MatrixTranslation(calcrectfrom, -0.5, -0.5, 0);
                        // 回転
                        double thadrot = 0;
                        // thadrot is a multiple of pi: 0.5, 1.0 and 1.5 give 90, 180 and 270
                        // degrees, and any other mode leaves 0.
                        switch (SourceRotate)
                        {
                            case RotateMode.Rotate90:
                                thadrot = 0.5;
                                break;
                            case RotateMode.Rotate180:
                                thadrot = 1.0;
                                break;
                            case RotateMode.Rotate270:
                                thadrot = 1.5;
                                break;
                            case RotateMode.Rotate0:
                                break;
                        }
                        MatrixCalculator.MatrixRotationZ(calcrectfrom, thadrot * Math.PI);
                        // デフォルトの場所に移動
                        MatrixCalculator.MatrixTranslation(calcrectfrom, 0.5, 0.5, 0);

                        // 移動後の対象矩形に描画
                        render.DrawTexture(targettexture, calcrectfrom, false);
                        render.FlushRenderTarget();
                    }
                }
                texturesink = new DesignTexture();
                // With a pixel shader effect, a second texture of the same size receives the
                // shaded result from texturesource; otherwise the sink simply attaches to
                // texturesource's texture.
                if (this.IsPixelShaderEffect)
                {
                    
                    var identity = new Rect(0, 0, 1, 1);
                    var calcrectto = new DesignMatrix4x4();
                    texturesink.CreateTexture(D3DTextureType.D3DTRTYPE_DEFAULT, (int)sz.Width, (int)sz.Height);
                    DoPixelShader(texturesink, texturesource, identity, identity, calcrectto, true, false, null);
                }
                else
                {
                   texturesink.Attach(texturesource.TextureType, texturesource.Texture);
                }

            }
            finally
            {
                // The texturesource wrapper is disposed on every path, including the early return
                // for a too-small size; texturesink is what the caller receives.
                if (texturesource != null)
                {
                    texturesource.Dispose();
                }
            }
            return texturesink;
        }

        /// <summary>
        /// レンダリング　ヒント
        /// </summary>
        public DesignTexture RenderingHint(CD2DRenderTarget rendertarget, DesignMatrix4x4 mat, Rect rc)
        {
            // 一旦既存の開放
            if (this.StockTexture != null)
            {
                // The previous stock texture is disposed first; on every return path below,
                // StockTexture is either newly set or left null.
                this.StockTexture.Dispose();
                this.StockTexture = null;
            }

            // トレースモードの場合
            if (!string.IsNullOrEmpty(this.TargetStockImage))
            {
                // トレースストック素材存在するか
                var tex = ParentCanvas.TraceRenderingHint(rendertarget, mat, rc, this.TargetStockImage);
                // In trace mode StockTexture only attaches to the canvas result, and the canvas's
                // own texture object is returned rather than StockTexture.
                if (tex != null)
                {
                    this.StockTexture = new DesignTexture();
                    this.StockTexture.Attach(tex.TextureType, tex.Texture);
                }

                return tex;
            }
            // 通常モードの場合
            if (VideoCache == null)
            {
                return null;
            }
            // 回転の場合は矩形をひっくり返して生成する
            bool rotflag = this.SourceRotate == RotateMode.Rotate90 || this.SourceRotate == RotateMode.Rotate270;
            Size sz;
            // Quarter turns swap the rectangle's sides first, and then each side is reduced by its
            // trimming fractions. For example, rc 1000x500 with Rotate90, left and right 0.1 each
            // and top 0.2 gives 400x800.
            if (rotflag)
            {
                sz = new Size(rc.Height, rc.Width);
                // とりあえずトリミング分倍率を逆引きする
                sz.Width = sz.Width * (1.0 - (this.SourceTrimming.Left + this.SourceTrimming.Right));
                sz.Height = sz.Height * (1.0 - (this.SourceTrimming.Top + this.SourceTrimming.Bottom));
            }
            else
            {
                sz = new Size(rc.Width, rc.Height);
                // とりあえずトリミング分倍率を逆引きする
                sz.Width = sz.Width * (1.0 - (this.SourceTrimming.Left + this.SourceTrimming.Right));
                sz.Height = sz.Height * (1.0 - (this.SourceTrimming.Top + this.SourceTrimming.Bottom));
                
            }
            // 生成する矩形
            Rect limit = new Rect(0, 0, sz.Width, sz.Height);

            // The cache renders a hint frame within limit and is told whether the output will be
            // rotated.
            var tex2 = VideoCache.DoRenderHint(rendertarget, mat, limit, rotflag);
            if (tex2 != null)
            {
                // プレビュー画像は大きげで使い勝手が悪いようだ
                var wsz = VideoCache.GetSourceSize();
                sz = tex2.GetSize();
                // 幅優先なため高さを縮める
                sz.Width = sz.Height * wsz.Width / wsz.Height;
                
                StockTexture = DoRenderTextureBody(tex2, sz);
            }

            // Null when no hint frame was produced or DoRenderTextureBody rejected it.
            return StockTexture;
        }


        public override void StandBy(StandByControlParam param)
        {
            base.StandBy(param);
            // The cache is prepared at Actualtime, the pitch-scaled real position of the current
            // time, after the base preparation has run.
            VideoCache.StandBy(param, Actualtime);
        }

        public override void StandByRunningPreview(long time)
        {
            // The canvas time is converted to a real position first. The base receives that
            // position, and the cache receives it multiplied by Pitch; for example, 4000 ms at
            // pitch 0.5 becomes 2000 ms.
            time = ParentCanvas.GetRealPosition(time);
            
            base.StandByRunningPreview(time);
            VideoCache.StandByRunningPreview((long)(time * Pitch));
        }

        public override void ReleaseResource(StandByControlParam param)
        {
            base.ReleaseResource(param);
            // Base resources are released before the cache's.
            VideoCache.ReleaseResource(param);
        }

        /// <summary>
        /// プリレンダ―により画像を事前用意する
        /// </summary>
        /// <returns></returns>
        public override bool StandByNextFrame(long time)
        {
            // This uses the same conversion as StandByRunningPreview, and the cache's return value
            // is passed straight back.
            time = ParentCanvas.GetRealPosition(time);
            time = (long)(time * Pitch);
            return VideoCache.StandByNextFrame(time);
        }

        /// <summary>
        /// リソースチェック
        /// </summary>
        public override void ResourceCheck(List<string> checklist)
        {
            // Base checks run first, and an empty ImageSource adds nothing. The whole ImageSource
            // string, including any option part, goes to the validator, and each failure adds one
            // line made of the type-name header and the error message.
            base.ResourceCheck(checklist);

            // 画像のチェック
            if (!string.IsNullOrEmpty(this.ImageSource))
            {
                var result = ImageValidator.CheckValid(this.ImageSource);
                if (result != ValidationError.None)
                {
                    var header = GetResourceCheckHeader(this.GetType().Name);
                    header += MakeErrorMessage.CreateResourceCheckError(this.ImageSource, result);
                    checklist.Add(header);
                }
            }
        }

        /// <summary>
        /// キャッシュタスクのプロパティ変更芽ンとリング
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoCahcePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // 映像の状態変更
            if (this.IsSeeking != VideoCacheVM.IsSeeking)
            {
                // This runs for every property change of the view model but copies only IsSeeking,
                // and only when it differs, which avoids redundant dependency property writes.
                this.IsSeeking = VideoCacheVM.IsSeeking;
            }
        }

        /// <summary>
        /// ビデオキャッシュタスク
        /// </summary>
        protected VideoCacheTask VideoCache
        {
            // Set in the constructor outside the designer and cleared on disposal.
            get;
            private set;
        }

        /// <summary>
        /// ビデオキャッシュ VM
        /// </summary>
        protected VideoCacheTaskViewModel VideoCacheVM
        {
            // Set once in the constructor; it carries source, key, begin position, pitch and loop
            // settings into the cache task.
            get;
            private set;
        }


        /// <summary>
        /// ロケートタイムを再生レートに伴って置き換える
        /// </summary>
        protected long Actualtime
        {
            get
            {
                // For example, a real position of 2000 ms at pitch 1.5 gives 3000 ms in source
                // time.
                return (long)(ParentCanvas.GetRealPosition(CurrentTime) * Pitch);
            }
        }

        /// <summary>
        /// Owned by this control: each path that sets it disposes the previous texture first, and
        /// disposal releases it. Controls tracing this one read it to attach to its texture.
        /// </summary>
        public DesignTexture StockTexture
        {
            get;
            private set;
        }

        /// <summary>
        /// Used for time conversion and for looking up traced stock controls, so it must be set
        /// before any rendering or timing call.
        /// </summary>
        public override CanvasControl ParentCanvas
        {
            get;
            set;
        }

        /// <summary>
        /// 変換元のストック画像
        /// </summary>
        protected string TargetStockImage
        {
            // Holds the name of the traced stock control, taken from a '|' option of ImageSource.
            // When it is non-empty, frames come from that control instead of the cache.
            get;
            private set;
        }


        #region　依存関係プロパティー

        /// <summary>
        /// 映像・画像のソース
        /// </summary>
        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
        /// <summary>
        /// Defaults to an empty string; each change reparses the options and reloads the source
        /// metadata.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(string), typeof(StockImageControl),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnChangedImageSource)));

        /// <summary>
        /// Rotation taken from the path options of ImageSource; when it is not Rotate0 it overrides
        /// the SourceRotate dependency property.
        /// </summary>
        private RotateMode _sourcerotatemode;
        private static void OnChangedImageSource(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var ctl = depend as StockImageControl;
            if (ctl == null)
                return;

            string strskip;
            // The option part is split out of ImageSource and the other output is parsed as
            // PathOptions. The rotation is read before the try block, so it is updated even if the
            // source change fails.
            string option = PathSupport.GetOptionString(ctl.ImageSource, out strskip);
            // 回転を先行取得
            var pathop = new PathOptions();
            pathop.Attach(strskip);
            ctl._sourcerotatemode = pathop.Rotate;

            // Try～Catch～Finally
            try
            {
                // Resetting first means a source without the '|' prefix leaves trace mode.
                ctl.TargetStockImage = null;
                if (!string.IsNullOrEmpty(option))
                {
                    // バイナリモードの場合
                    if (option[0] == '*')
                    {
                        // A '*' option is kept whole, prefix included, as the cache's binary key;
                        // Source is not changed in this branch.
                        ctl.VideoCacheVM.BinaryKey = option;
                    }
                    // ストックモードの場合
                    else if (option[0] == '|')
                    {
                        // A '|' option names a traced control by the text after the prefix and
                        // clears the cache's own source.
                        ctl.TargetStockImage = option.Substring(1);
                        ctl.VideoCacheVM.Source = string.Empty;
                    }
                    // それ以外は映像パスと認識
                    else
                    {
                        ctl.VideoCacheVM.Source = PathSupport.GetFullPath(option);
                    }
                }
                else
                {
                    ctl.VideoCacheVM.Source = string.Empty;
                }
                // ファイルのプロパティーを取得し値を反映
                ctl.InitilizeProperty();
            }
            catch (Common.CommonException ex)
            {
                // A CommonException from any step is reported and not rethrown.
                ex.Report();
            }
            finally
            {
                // DoUpdate runs whether or not the change succeeded.
                ctl.DoUpdate();
            }
        }

        /// <summary>
        /// 開始位置（ミリ秒）
        /// </summary>
        public long BeginPosition
        {
            get { return (long)GetValue(BeginPositionProperty); }
            set { SetValue(BeginPositionProperty, value); }
        }
        /// <summary>
        /// Measured in milliseconds of source time, with a default of 0.
        /// </summary>
        public static readonly DependencyProperty BeginPositionProperty =
            DependencyProperty.Register("BeginPosition", typeof(long), typeof(StockImageControl),
                new FrameworkPropertyMetadata((long)0, FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnChangeBeginPosition)));
        private static void OnChangeBeginPosition(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var ctl = depend as StockImageControl;
            if (ctl == null)
                return;
            // This is forwarded to the cache VM on every change, and CalcDuration is recomputed.
            ctl.VideoCacheVM.BeginPosition = ctl.BeginPosition;
            ctl.CalcSourceDuration();
        }

        /// <summary>
        /// ピッチ
        /// </summary>
        public double Pitch
        {
            get { return (double)GetValue(PitchProperty); }
            set { SetValue(PitchProperty, value); }
        }
        /// <summary>
        /// Pitch defaults to 1.0. A change recomputes CalcDuration, which also passes the new pitch
        /// to the cache view model unless the pitch is 0.
        /// </summary>
        public static readonly DependencyProperty PitchProperty =
            DependencyProperty.Register("Pitch", typeof(double), typeof(StockImageControl),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnChangedPitch)));
        private static void OnChangedPitch(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var ctl = depend as StockImageControl;
            if (ctl == null)
                return;
            ctl.CalcSourceDuration();
        }

        /// <summary>
        /// レイアウト横幅
        /// </summary>
        public double LayoutWidth
        {
            // This and the following parent-backed properties read a named property from Parent
            // and unbox it, so Parent must expose it with the matching type.
            get { return (double)ViewModelHelper.GetPropValue(this.Parent, "LayoutWidth"); }
        }

        /// <summary>
        /// レイアウト高さ
        /// </summary>
        public double LayoutHeight
        {
            get { return (double)ViewModelHelper.GetPropValue(this.Parent, "LayoutHeight"); }
        }

        /// <summary>
        /// 映像描画域
        /// </summary>
        public Rect ImageRenderRect
        {
            get { return (Rect)ViewModelHelper.GetPropValue(this.Parent, "ImageRenderRect"); }
            // The setter writes straight to the parent's ImageRenderRect; this control keeps no
            // copy.
            set { ViewModelHelper.SetPropValue(this.Parent, "ImageRenderRect", value); }
        }

        /// <summary>
        /// 伸縮
        /// </summary>
        public StretchMode Stretch
        {
            get
            {
                // こちらの依存関係プロパティを優先して取得する
                var ret = (StretchMode)GetValue(StretchProperty);
                // こちらにない場合は親から引用
                if (ret == StretchMode.Inherit)
                {
                    // Inherit falls back to the parent's Stretch; any other local value wins.
                    ret = (StretchMode)ViewModelHelper.GetPropValue(this.Parent, "Stretch");
                }
                return ret;
            }
        }
        /// <summary>
        /// Defaults to Inherit, so the parent's setting applies until a local value is set.
        /// </summary>
        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch", typeof(StretchMode), typeof(StockImageControl),
                new FrameworkPropertyMetadata(StretchMode.Inherit, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 親枠クリッピング
        /// </summary>
        public bool ParentClipImage
        {
            // Read-only here; it reflects the parent's ClipImage value.
            get { return (bool)ViewModelHelper.GetPropValue(this.Parent, "ClipImage"); }
        }

        /// <summary>
        /// ソース時間
        /// </summary>
        public long SourceDuration
        {
            get { return (long)GetValue(SourceDurationProperty); }
            set { SetValue(SourceDurationProperty, value); }
        }
        /// <summary>
        /// Filled by InitilizeProperty or copied from a traced control; CalcSourceDuration
        /// subtracts BeginPosition from it.
        /// </summary>
        public static readonly DependencyProperty SourceDurationProperty =
            DependencyProperty.Register("SourceDuration", typeof(long), typeof(StockImageControl), new FrameworkPropertyMetadata((long)0));

        /// <summary>
        /// 計算時間
        /// </summary>
        public long CalcDuration
        {
            get { return (long)GetValue(CalcDurationProperty); }
            set { SetValue(CalcDurationProperty, value); }
        }
        /// <summary>
        /// Derived only by CalcSourceDuration, or copied from a traced control.
        /// </summary>
        public static readonly DependencyProperty CalcDurationProperty =
            DependencyProperty.Register("CalcDuration", typeof(long), typeof(StockImageControl), new FrameworkPropertyMetadata((long)0));

        /// <summary>
        /// 初期化取得
        /// </summary>
        private void InitilizeProperty()
        {
            // 構造取得
            Size sz = VideoCache.GetOriginalSize();
            // All values come from the cache after OnChangedImageSource has set its source, so
            // they describe the newly selected source; CalcDuration is then derived from the new
            // duration.
            this.SourceWidth = sz.Width;
            this.SourceHeight = sz.Height;
            this.SourceDuration = VideoCache.GetDuration();
            this.SourceFramerate = VideoCache.GetFramerate();
            this.SourceFormat = VideoCache.GetVideoFormat();
            CalcSourceDuration();
        }

        /// <summary>
        /// 製作時間を算出
        /// </summary>
        private void CalcSourceDuration()
        {
            // A pitch of 0 gives a zero duration and returns early, so the view model keeps its
            // previous pitch.
            if (Pitch == 0)
            {
                CalcDuration = 0;
                return;
            }

            // For example, duration 10000 ms, BeginPosition 2000 ms and pitch 2.0 give 4000 ms. A
            // begin position past the end, or a negative pitch, yields a negative value that is
            // clamped to 0 below.
            long dur = (long)((SourceDuration - BeginPosition) / Pitch);
            // ０以下は０として扱う
            if (dur < 0)
            {
                dur = 0;
            }
            CalcDuration = dur;

            // ピッチ適用
            VideoCacheVM.Pitch = Pitch;
        }
        /// <summary>
        /// ソース幅
        /// </summary>
        public double SourceWidth
        {
            get { return (double)GetValue(SourceWidthProperty); }
            set { SetValue(SourceWidthProperty, value); }
        }
        public static readonly DependencyProperty SourceWidthProperty =
            DependencyProperty.Register("SourceWidth", typeof(double), typeof(StockImageControl), new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// ソース高さ
        /// </summary>
        public double SourceHeight
        {
            get { return (double)GetValue(SourceHeightProperty); }
            set { SetValue(SourceHeightProperty, value); }
        }
        public static readonly DependencyProperty SourceHeightProperty =
            DependencyProperty.Register("SourceHeight", typeof(double), typeof(StockImageControl), new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// ソース読み込み中
        /// </summary>
        public bool IsSeeking
        {
            get { return (bool)GetValue(IsSeekingProperty); }
            set { SetValue(IsSeekingProperty, value); }
        }
        public static readonly DependencyProperty IsSeekingProperty =
            DependencyProperty.Register("IsSeeking", typeof(bool), typeof(StockImageControl), new FrameworkPropertyMetadata(false));


        /// <summary>
        /// ソースフレームレート
        /// </summary>
        public double SourceFramerate
        {
            get { return (double)GetValue(SourceFramerateProperty); }
            set { SetValue(SourceFramerateProperty, value); }
        }
        public static readonly DependencyProperty SourceFramerateProperty =
            DependencyProperty.Register("SourceFramerate", typeof(double), typeof(StockImageControl), new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// ソース出力形式
        /// </summary>
        public string SourceFormat
        {
            get { return (string)GetValue(SourceFormatProperty); }
            set { SetValue(SourceFormatProperty, value); }
        }
        public static readonly DependencyProperty SourceFormatProperty =
            DependencyProperty.Register("SourceFormat", typeof(string), typeof(StockImageControl), new FrameworkPropertyMetadata(""));

        /// <summary>
        /// ソース回転
        /// </summary>
        public RotateMode SourceRotate
        {
            get { 
                // A rotation from the path options wins over the dependency property. The setter
                // only writes the property, so its value takes effect only while the path
                // specifies Rotate0.
                if (_sourcerotatemode != RotateMode.Rotate0)
                    return _sourcerotatemode;
                return (RotateMode)GetValue(SourceRotateProperty); 
            }
            set { SetValue(SourceRotateProperty, value); }
        }
        public static readonly DependencyProperty SourceRotateProperty =
            DependencyProperty.Register("SourceRotate", typeof(RotateMode), typeof(StockImageControl), new FrameworkPropertyMetadata(RotateMode.Rotate0, FrameworkPropertyMetadataOptions.AffectsRender ));

        /// <summary>
        /// ソーストリミング
        /// </summary>
        public Thickness SourceTrimming
        {
            // The edges are fractions of the source from 0 to 1, not pixels: the trimming code
            // compares their sums with 1.0 and builds a unit-square rectangle from them.
            get { return (Thickness)GetValue(SourceTrimmingProperty); }
            set { SetValue(SourceTrimmingProperty, value); }
        }
        public static readonly DependencyProperty SourceTrimmingProperty =
            DependencyProperty.Register("SourceTrimming", typeof(Thickness), typeof(StockImageControl), new FrameworkPropertyMetadata(new Thickness(), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// ループ読み込みを制御するフラグ
        /// </summary>
        public bool IsLoop
        {
            get { return (bool)GetValue(IsLoopProperty); }
            set { SetValue(IsLoopProperty, value); }
        }
        public static readonly DependencyProperty IsLoopProperty =
            DependencyProperty.Register("IsLoop", typeof(bool), typeof(StockImageControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnChangedLoop)));
        private static void OnChangedLoop(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var ctl = depend as StockImageControl;
            if (ctl == null)
                return;
            // VMへ反映
            if (ctl.VideoCacheVM != null)
            {
                // The loop flag is forwarded only when the view model exists, which is not the
                // case in the designer.
                ctl.VideoCacheVM.IsLoop = ctl.IsLoop;
            }
        }

        #endregion　依存関係プロパティー

    }
}
