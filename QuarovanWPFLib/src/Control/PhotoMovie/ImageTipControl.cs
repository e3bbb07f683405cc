/*
 * Renders one image element of a photo movie, taken either from a video cache at the current time
 * or from a named stock image on the parent canvas. RenderBody reads the source and works out
 * stretch mode, alignment, cropping, rotation, scale and offset. It draws the result into a new
 * off-screen texture sized for the output, and stores the placement matrix in RenderMatrix and the
 * placed rectangle in ImageRenderRect. DoRenderTexture and DoRender call RenderBody first, then
 * either apply the pixel shader effect or pass the texture on unchanged, returning it or drawing
 * it onto the caller's target with RenderMatrix. Each of them disposes the body texture before
 * returning.
 */
using System;
using System.Linq;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control.PhotoMovie;
using Quarovan.WPFLib.Effect;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Control.PhotoMovie {
    /// <summary>
    /// 写真動画における画像オブジェクト制御クラスです。
    /// </summary>
    public class ImageTipControl : StockImageControl {
        /// <summary>
        /// クライアントエリアをクリップするかどうかのフラグ
        /// </summary>
        public static readonly DependencyProperty ClipImageProperty = DependencyProperty.Register(
            "ClipImage", typeof(bool), typeof(ImageTipControl), new FrameworkPropertyMetadata(true,
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// ベース画像の拡大率
        /// </summary>
        public static readonly DependencyProperty BaseImageScaleProperty = DependencyProperty.Register(
            "BaseImageScale", typeof(double), typeof(ImageTipControl), new FrameworkPropertyMetadata(2.0,
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// ベース画像の中心位置
        /// </summary>
        public static readonly DependencyProperty BaseImageTranslateProperty = DependencyProperty.Register(
            "BaseImageTranslate", typeof(Point), typeof(ImageTipControl), new FrameworkPropertyMetadata(new Point(0.5, 0.5),
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// ベース画像の傾き（回転）
        /// </summary>
        public static readonly DependencyProperty BaseImageRotateProperty = DependencyProperty.Register(
            "BaseImageRotate", typeof(double), typeof(ImageTipControl), new FrameworkPropertyMetadata(0.0,
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// サイズ調整に際の、デフォルトの横方向の配置を得たり設定したりします
        /// </summary>
        public static readonly DependencyProperty StretchHorzAlignProperty = DependencyProperty.Register(
            "StretchHorzAlign", typeof(ObjectAlignHorz), typeof(ImageTipControl), new FrameworkPropertyMetadata(
                ObjectAlignHorz.Center, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// サイズ調整に際の、デフォルトの縦方向の配置を得たり設定したりします
        /// </summary>
        public static readonly DependencyProperty StretchVertAlignProperty = DependencyProperty.Register(
            "StretchVertAlign", typeof(ObjectAlignVert), typeof(ImageTipControl), new FrameworkPropertyMetadata(
                ObjectAlignVert.Center, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 同期用のＸｙパネルを得ます。
        /// </summary>
        public override CanvasControl ParentCanvas {
            // Reads a property named ParentCanvas from the logical parent by name; the cast yields
            // null when that value is not a CanvasControl. The setter discards its value, so the
            // canvas always follows the parent.
            get { return ViewModels.ViewModelHelper.GetPropValue(Parent, "ParentCanvas") as CanvasControl; }
            set { }
        }

        /// <summary>
        /// クライアントエリアをクリップする、を取得または設定します。
        /// </summary>
        public bool ClipImage {
            // Read through GetAnimateValue rather than GetValue, like the other base image
            // properties but unlike the two alignment properties below.
            get { return (bool)GetAnimateValue(ClipImageProperty); }
            set { SetValue(ClipImageProperty, value); }
        }

        /// <summary>
        /// ベース画像の拡大率を取得または設定します
        /// </summary>
        public double BaseImageScale {
            // Multiplies both axes of the base image in RenderBody before it is mapped into the
            // drawing rectangle; the default 2.0 doubles it.
            get { return (double)GetAnimateValue(BaseImageScaleProperty); }
            set { SetValue(BaseImageScaleProperty, value); }
        }

        /// <summary>
        /// ベース画像の移動を取得または設定します
        /// </summary>
        public Point BaseImageTranslate {
            // Added in RenderBody as an offset in unit texture space, after the image has been
            // moved back from the origin and before it is mapped into the drawing rectangle.
            get { return (Point)GetAnimateValue(BaseImageTranslateProperty); }
            set { SetValue(BaseImageTranslateProperty, value); }
        }

        /// <summary>
        /// ベース画像の回転を取得または設定します。
        /// </summary>
        public double BaseImageRotate {
            // Measured in half turns: RenderBody multiplies it by π, so 0.5 is 90 degrees and 1.0
            // is 180 degrees.
            get { return (double)GetAnimateValue(BaseImageRotateProperty); }
            set { SetValue(BaseImageRotateProperty, value); }
        }

        /// <summary>
        /// サイズ調整に際の、デフォルトの横方向の配置を得たり設定したりします
        /// </summary>
        public ObjectAlignHorz StretchHorzAlign {
            // Read with plain GetValue. Left and Right pin the placement rectangle, and any
            // cropped source window, to that edge; Center leaves both where they were computed.
            get { return (ObjectAlignHorz)GetValue(StretchHorzAlignProperty); }
            set { SetValue(StretchHorzAlignProperty, value); }
        }

        /// <summary>
        /// サイズ調整に際の、デフォルトの縦方向の配置を得たり設定したりします
        /// </summary>
        public ObjectAlignVert StretchVertAlign {
            // Top and Bottom pin the placement rectangle and any cropped source window vertically;
            // Center leaves them where they were computed.
            get { return (ObjectAlignVert)GetValue(StretchVertAlignProperty); }
            set { SetValue(StretchVertAlignProperty, value); }
        }

        /// <summary>
        /// デフォルトのコンストラクタです
        /// </summary>
        public ImageTipControl() {
        }

        /// <summary>
        /// データバインディングを行います。
        /// </summary>
        protected override void DataBinding() {
            // StretchProperty is inherited but is bound here with this class's properties, before
            // the base class binds its own.
            this.DoBind(ClipImageProperty);
            this.DoBind(BaseImageScaleProperty);
            this.DoBind(BaseImageTranslateProperty);
            this.DoBind(BaseImageRotateProperty);
            this.DoBind(StretchProperty);
            this.DoBind(StretchHorzAlignProperty);
            this.DoBind(StretchVertAlignProperty);
            base.DataBinding();
        }

        /// <summary>
        /// 本体部を書き出します。
        /// </summary>
        /// <param name="rendertarget">レンダリング対象</param>
        /// <param name="matrix">トランスフォーム変換</param>
        /// <param name="imageoriginal">オリジナル画像サイズに対する、スクリーン画像比</param>
        /// <returns>描画テクスチャ</returns>
        protected DesignTexture RenderBody(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, DesignMatrix4x4 imageoriginal) {
            // An inactive element draws nothing; every caller treats a null result as nothing to
            // draw.
            if (Active == false) {
                return null;
            }
            if (rendertarget == null) {
                throw new PhotoMovieException(BasicErrorCode.InvalidArgument, "rendertarget", GetType());
            }
            if (matrix == null) {
                throw new PhotoMovieException(BasicErrorCode.InvalidArgument, "matrix", GetType());
            }
            CSEngineLogger.Logging("Enter / ImageTipControl::RenderBody");

            // The play status decides how the video cache is asked for a frame below.
            bool preview = MyStatus == ViewModels.PhotoMovie.PlayStatus.Preview;
            bool prerender = MyStatus == ViewModels.PhotoMovie.PlayStatus.PreRender;
            DesignTexture source = null;

            // The outer finally disposes the source wrapper on every exit path, including the
            // early null return and any exception.
            try {
                // An empty stock image name means the frame comes from the video cache; otherwise
                // the named stock image is fetched from the parent canvas.
                if (string.IsNullOrEmpty(TargetStockImage)) {
                    // Negative actual times are clamped, so a time before zero requests time 0.
                    long atime = Math.Max(0L, Actualtime);
                    // In preview with frame priority the cache is asked with the time alone; every
                    // other case passes the preview and pre-render flags and true.
                    if (FramePriority && preview) {
                        DesignTexture dtex = VideoCache.DoRender(atime);
                        if (dtex != null) {
                            source = new DesignTexture();
                            // The texture is wrapped in a separate DesignTexture through Attach;
                            // that wrapper is what the outer finally disposes.
                            source.Attach(dtex.TextureType, dtex.Texture);
                        }
                    } else {
                        DesignTexture dtex = VideoCache.DoRender(atime, preview, prerender, true);
                        if (dtex != null) {
                            source = new DesignTexture();
                            source.Attach(dtex.TextureType, dtex.Texture);
                            // In pre-render the cache's kept texture is released right after the
                            // frame has been wrapped.
                            if (prerender) {
                                VideoCache.ReleaseKeepTexture();
                            }
                        }
                    }
                } else {
                    DesignTexture dtex = ParentCanvas.GetStockImage(TargetStockImage);
                    if (dtex != null) {
                        source = new DesignTexture();
                        source.Attach(dtex.TextureType, dtex.Texture);
                    }
                }

                if (source == null) {
                    CSEngineLogger.Logging("Leave / ImageTipControl::RenderBody = null");
                    return null;
                }

                double sourceaspect = rendertarget.GetAspectRatio();
                // Placement is worked out in layout units, with the area spanning LayoutWidth by
                // LayoutHeight.
                Rect renderingarea = new Rect(0, 0, LayoutWidth, LayoutHeight);
                double sx = 1.0, sy = 1.0;
                bool rectSwap = false;
                Size sourceSize = new Size();
                // Video frames report their size through the cache, stock images through the
                // texture itself.
                if (string.IsNullOrEmpty(TargetStockImage)) {
                    sourceSize = VideoCache.GetSourceSize();
                } else {
                    sourceSize = source.GetSize();
                }
                // The SourceTrimming margins become a normalised crop window; for example Left 0.1
                // and Right 0.2 give X 0.1 and Width 0.7.
                Rect sourceTrim = new Rect(SourceTrimming.Left, SourceTrimming.Top,
                    1.0 - SourceTrimming.Left - SourceTrimming.Right, 1.0 - SourceTrimming.Top - SourceTrimming.Bottom);
                // The pixel size is reduced to the cropped part, so a width of 1000 with Width 0.7
                // becomes 700; every later aspect ratio uses this cropped size.
                sourceSize.Width *= sourceTrim.Width;
                sourceSize.Height *= sourceTrim.Height;
                // Quarter-turn rotations swap width and height, which the stretch code below
                // compensates for through rectSwap, sx and sy.
                if ((SourceRotate == RotateMode.Rotate90) ||
                    (SourceRotate == RotateMode.Rotate270)) {
                    rectSwap = true;
                }
                double aspect = sourceaspect / CalcLogicalAspect();
                Rect actualSize = new Rect(0, 0, LayoutWidth, LayoutHeight);
                Size size2 = rendertarget.GetRenderingSize(actualSize, matrix);
                // aspect becomes the on-screen pixel aspect of the layout divided by its
                // layout-unit aspect; for a 1 by 1 layout rendered at 1920 by 1080 it is about
                // 1.78.
                aspect = size2.Width / size2.Height * (renderingarea.Height / renderingarea.Width);
                StretchMode sm = Stretch;
                // FitIntoWidth and FitIntoHeight are turned into Uniform or UniformToFill by
                // comparing the layout's on-screen aspect with the bitmap's, swapped for quarter
                // turns. With a 16:9 layout and a 4:3 bitmap, 1.78 > 1.33, so FitIntoWidth becomes
                // UniformToFill and FitIntoHeight becomes Uniform.
                if (sm == StretchMode.FitIntoWidth || sm == StretchMode.FitIntoHeight) {
                    double ilayoutaspect = aspect * renderingarea.Width / renderingarea.Height;
                    double bmpaspect = (rectSwap) ? sourceSize.Height / sourceSize.Width : sourceSize.Width / sourceSize.Height;
                    if (sm == StretchMode.FitIntoWidth) {
                        sm = (ilayoutaspect > bmpaspect) ? StretchMode.UniformToFill : StretchMode.Uniform;
                    } else {
                        sm = (ilayoutaspect > bmpaspect) ? StretchMode.Uniform : StretchMode.UniformToFill;
                    }
                }
                if (sm == StretchMode.Uniform) {
                    // Uniform places the image with the Inside style. For quarter turns, sx and sy
                    // rescale the drawn image using the Inside fit of the swapped aspect, so the
                    // rotated shape is sized for the same area.
                    actualSize = DesignLayout.CordinateAspect(StretchStyle.Inside,
                        sourceSize.Width / sourceSize.Height, aspect, renderingarea);
                    if (rectSwap) {
                        sx = sy = (DesignLayout.CordinateAspect(StretchStyle.Inside,
                            sourceSize.Height / sourceSize.Width, aspect, renderingarea).Height / (actualSize.Width * aspect));
                    }
                } else if (sm == StretchMode.UniformToFill) {
                    // When the parent clips, UniformToFill keeps the placement rectangle and
                    // instead crops the source window symmetrically on both axes.
                    if (ParentClipImage) {
                        // もっと縮小？
                        if (rectSwap) {
                            // こう来た場合は、Ｙ軸で切る
                            var dd = DesignLayout.CordinateSize(sourceSize.Height / sourceSize.Width, aspect, renderingarea);
                            sx = sourceSize.Width / sourceSize.Height;
                            sy = sourceSize.Height / sourceSize.Width;
                            // With a quarter turn the crop axes swap: dd.Width trims the source
                            // height and dd.Height the source width. Meanwhile sx and sy offset
                            // the aspect change caused by the rotation.
                            double margin = sourceTrim.Height * (1.0 - dd.Width) / 2.0;
                            sourceTrim.Y += margin;
                            sourceTrim.Height -= margin * 2.0;
                            margin = sourceTrim.Width * (1.0 - dd.Height) / 2.0;
                            sourceTrim.X += margin;
                            sourceTrim.Width -= margin * 2.0;
                        } else {
                            // こう来た場合は、Ｘ軸で切る
                            var dd = DesignLayout.CordinateSize(sourceSize.Width / sourceSize.Height, aspect, renderingarea);
                            // margin is half the part dropped; with a crop width of 1.0 and
                            // dd.Width 0.75, X moves to 0.125 and Width shrinks to 0.75.
                            double margin = sourceTrim.Width * (1.0 - dd.Width) / 2.0;
                            sourceTrim.X += margin;
                            sourceTrim.Width -= margin * 2.0;
                            margin = sourceTrim.Height * (1.0 - dd.Height) / 2.0;
                            sourceTrim.Y += margin;
                            sourceTrim.Height -= margin * 2.0;
                        }
                    } else {
                        // Without parent clipping, UniformToFill computes the placement rectangle
                        // with the Outside style, using the swapped aspect for quarter turns.
                        if (rectSwap) {
                            sx = sourceSize.Width / sourceSize.Height;
                            sy = sourceSize.Height / sourceSize.Width;
                            actualSize = DesignLayout.CordinateAspect(StretchStyle.Outside,
                                sourceSize.Height / sourceSize.Width, aspect, renderingarea);
                        } else {
                            actualSize = DesignLayout.CordinateAspect(StretchStyle.Outside,
                                sourceSize.Width / sourceSize.Height, aspect, renderingarea);
                        }
                    }
                } else {
                    // Any other stretch mode keeps the full layout rectangle; only a quarter turn
                    // needs sx and sy to offset the swapped aspect.
                    if (rectSwap) {
                        sx = sourceSize.Width / sourceSize.Height;
                        sy = sourceSize.Height / sourceSize.Width;
                    } else {
                        sx = sy = 1.0;
                    }
                }
                DesignMatrix4x4 stransfrom = new DesignMatrix4x4();
                // Center leaves the computed position. Left and Right pin the rectangle to an
                // edge, with Right using 1.0 as the far edge.
                switch (StretchHorzAlign) {
                case ObjectAlignHorz.Left:
                    actualSize.X = 0;
                    break;
                case ObjectAlignHorz.Right:
                    actualSize.X = 1.0 - actualSize.Width;
                    break;
                }
                switch (StretchVertAlign) {
                case ObjectAlignVert.Top:
                    actualSize.Y = 0;
                    break;
                case ObjectAlignVert.Bottom:
                    actualSize.Y = 1.0 - actualSize.Height;
                    break;
                }
                // The placement matrix maps a unit square onto the placement rectangle. Only when
                // this element does not clip but its parent does is the full layout size used,
                // with no offset.
                if (ClipImage) {
                    MatrixCalculator.MatrixScaling(stransfrom, actualSize.Width, actualSize.Height, 1);
                    MatrixCalculator.MatrixTranslation(stransfrom, actualSize.Left, actualSize.Top, 0);
                } else {
                    if (ParentClipImage) {
                        MatrixCalculator.MatrixScaling(stransfrom, LayoutWidth, LayoutHeight, 1);
                    } else {
                        MatrixCalculator.MatrixScaling(stransfrom, actualSize.Width, actualSize.Height, 1);
                        MatrixCalculator.MatrixTranslation(stransfrom, actualSize.Left, actualSize.Top, 0);
                    }
                }
                // The element's own placement is combined with the caller's transform to give the
                // final placement.
                MatrixCalculator.Mul(stransfrom, matrix);

                // Recorded here because actualSize is reused below for the rectangle inside the
                // off-screen texture.
                ImageRenderRect = actualSize;

                DesignTexture ret = null;
                CD2DRenderTarget fx = null;

                // リサイズ＆オフセット時のレンダリングサイズは、前履歴の matrix情報が必要
                Size refSize;
                Size renderTempSize;
                // Each branch measures the same rectangle the placement matrix used above, so the
                // texture size matches the area it will cover. Each size is measured under both
                // the current matrix and imageoriginal.
                if (ClipImage) {
                    refSize = rendertarget.GetRenderingSize(actualSize, matrix);
                    renderTempSize = rendertarget.GetRenderingSize(actualSize, imageoriginal);
                } else {
                    if (ParentClipImage) {
                        refSize = rendertarget.GetRenderingSize(renderingarea, matrix);
                        renderTempSize = rendertarget.GetRenderingSize(renderingarea, imageoriginal);
                    } else {
                        refSize = rendertarget.GetRenderingSize(actualSize, matrix);
                        renderTempSize = rendertarget.GetRenderingSize(actualSize, imageoriginal);
                    }
                }
                // AdjustRenderingSize merges the two measured sizes, and CalcDestSize turns the
                // result and the cropped source size into the off-screen texture size.
                refSize = DesignLayout.AdjustRenderingSize(renderTempSize, refSize);

                Size fextexSize = DesignLayout.CalcDestSize(refSize, sourceSize);
                // White at zero alpha, so parts of the texture the image does not cover stay
                // transparent.
                DesignColor backcolor = new DesignColor() { Red = 1.0, Green = 1.0, Blue = 1.0, Alpha = 0.0 };
                try {
                    ret = new DesignTexture();
                    fx = new CD2DRenderTarget();
                    // Texture dimensions are truncated to whole pixels by the int casts.
                    ret.CreateTexture(D3DTextureType.MainTexture, (int)fextexSize.Width, (int)fextexSize.Height);
                    fx.CreateRenderTarget(ret);
                    fx.ClearScreen(backcolor);
                    // Drawing inside the off-screen texture uses unit coordinates. Uniform fits
                    // the image with the Inside style using the texture's own aspect; every other
                    // mode fills the whole unit square.
                    Rect drawRect = new Rect(0, 0, 1, 1);
                    double frectaspect = fextexSize.Width / fextexSize.Height;
                    if (sm == StretchMode.Uniform) {
                        actualSize = DesignLayout.CordinateAspect(StretchStyle.Inside,
                            sourceSize.Width / sourceSize.Height, frectaspect, drawRect);
                    } else {
                        actualSize = drawRect;
                    }
                    // The transform is built step by step: centre the unit square on the origin,
                    // rotate, scale, move back, offset, then map into the drawing rectangle.
                    DesignMatrix4x4 xtransfrom = new DesignMatrix4x4();
                    MatrixCalculator.MatrixTranslation(xtransfrom, -0.5, -0.5, 0);
                    // SourceRotate adds quarter turns in the same half-turn unit; BaseImageRotate
                    // 0.25 with Rotate90 gives 0.75, which is 135 degrees.
                    double rval = BaseImageRotate;
                    switch (SourceRotate) {
                    case RotateMode.Rotate90:
                        rval = rval + 0.5;
                        break;
                    case RotateMode.Rotate180:
                        rval = rval + 1.0;
                        break;
                    case RotateMode.Rotate270:
                        rval = rval + 1.5;
                        break;
                    case RotateMode.Rotate0:
                        break;
                    }
                    if (rval != 0) {
                        // The rotation sits between scaling x by the aspect and undoing it, so the
                        // image turns in square pixel space and keeps its shape. The clipped case
                        // uses the texture's aspect, the unclipped case the source's.
                        if (ClipImage) {
                            MatrixCalculator.MatrixScaling(xtransfrom, frectaspect, 1, 1);
                            MatrixCalculator.MatrixRotationZ(xtransfrom, rval * Math.PI);
                            MatrixCalculator.MatrixScaling(xtransfrom, 1.0 / frectaspect, 1, 1);
                        } else {
                            MatrixCalculator.MatrixScaling(xtransfrom, sourceSize.Width / sourceSize.Height, 1, 1);
                            MatrixCalculator.MatrixRotationZ(xtransfrom, rval * Math.PI);
                            MatrixCalculator.MatrixScaling(xtransfrom, 1.0 / (sourceSize.Width / sourceSize.Height), 1, 1);
                        }
                    }
                    // sx and sy carry the quarter-turn correction chosen in the stretch step.
                    MatrixCalculator.MatrixScaling(xtransfrom, BaseImageScale * sx, BaseImageScale * sy, 1);
                    MatrixCalculator.MatrixTranslation(xtransfrom, 0.5, 0.5, 0);
                    MatrixCalculator.MatrixTranslation(xtransfrom, BaseImageTranslate.X, BaseImageTranslate.Y, 0);
                    MatrixCalculator.MatrixScaling(xtransfrom, actualSize.Width, actualSize.Height, 1);
                    MatrixCalculator.MatrixTranslation(xtransfrom, actualSize.Left, actualSize.Top, 0);
                    // A cropped source is first copied into an intermediate texture of the cropped
                    // pixel size, with its window re-pinned to the chosen edges. An uncropped
                    // source is reduced and drawn directly.
                    if (sourceTrim.Width != 1.0 || sourceTrim.Height != 1.0) {
                        switch (StretchHorzAlign) {
                        case ObjectAlignHorz.Left:
                            sourceTrim.X = 0;
                            break;
                        case ObjectAlignHorz.Right:
                            sourceTrim.X = 1.0 - sourceTrim.Width;
                            break;
                        }
                        switch (StretchVertAlign) {
                        case ObjectAlignVert.Top:
                            sourceTrim.Y = 0;
                            break;
                        case ObjectAlignVert.Bottom:
                            sourceTrim.Y = 1.0 - sourceTrim.Height;
                            break;
                        }
                        TextureBltPixelShader tx = TextureBltPixelShader.Create();
                        DesignTexture stmp = new DesignTexture();
                        DesignTexture srev = null;
                        try {
                            // ReduceTexture gets the same transform that is used for drawing. stmp
                            // and any reduced copy are disposed in the finally whether or not
                            // drawing succeeds.
                            stmp.CreateTexture(D3DTextureType.MainTexture, (int)sourceSize.Width, (int)sourceSize.Height);
                            tx.TextureCopy(source, stmp, sourceTrim);
                            srev = ImageHelper.ReduceTexture(fx, xtransfrom, stmp);
                            fx.DrawTexture(srev, xtransfrom, false);
                        } finally {
                            stmp.Dispose();
                            if (srev != null) {
                                srev.Dispose();
                            }
                        }
                    } else {
                        // The reduced copy is disposed by the using block once it has been drawn.
                        using (DesignTexture sxx = ImageHelper.ReduceTexture(fx, xtransfrom, source)) {
                            fx.DrawTexture(sxx, xtransfrom, false);
                        }
                    }
                    // RenderMatrix is set only after drawing has completed; DoRender later places
                    // the texture with it.
                    fx.FlushRenderTarget();
                    RenderMatrix = stransfrom;
                } finally {
                    // The off-screen target is disposed on every path, while the texture it drew
                    // into is returned to the caller.
                    if (fx != null) {
                        fx.Dispose();
                    }
                }

                CSEngineLogger.Logging("Leave / ImageTipControl::RenderBody");
                return ret;
            } finally {
                if (source != null) {
                    source.Dispose();
                }
            }
        }

        /// <summary>
        /// シェーダ必終了時のレンダリングを行います。
        /// </summary>
        /// <param name="rendertarget">レンダリング対象</param>
        /// <param name="matrix">トランスフォーム変換</param>
        /// <param name="imageoriginal">オリジナル画像サイズに対する、スクリーン画像比</param>
        /// <returns>描画テクスチャ</returns>
        public DesignTexture DoRenderTexture(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, DesignMatrix4x4 imageoriginal) {
            // Only the texture from RenderBody is used here, although the call also refreshes
            // RenderMatrix.
            DesignTexture source = RenderBody(rendertarget, matrix, imageoriginal);
            DesignTexture ret = new DesignTexture();

            if (source == null) {
                return null;
            }
            // A fully transparent shader result skips all work and disposes the body texture right
            // away.
            ShaderResult sr = GetShaderReseult();
            if (ShaderResultCalc.IsShaderTransparent(sr)) {
                source.Dispose();
                return null;
            }
            try {
                // An effective shader is applied into a new texture of the same pixel size with an
                // identity transform. Otherwise the new wrapper takes over the body texture
                // through Attach.
                if (ShaderResultCalc.IsShaderEffective(sr)) {
                    Size actualSize = source.GetSize();
                    Rect readRect = new Rect(0, 0, 1, 1);
                    Rect drawRect = new Rect(0, 0, 1, 1);
                    DesignMatrix4x4 identity = new DesignMatrix4x4();
                    ret.CreateTexture(D3DTextureType.MainTexture, (int)actualSize.Width, (int)actualSize.Height);
                    // ここで、エフェクトかける
                    DoPixelShader(ret, source, readRect, drawRect, identity, true, false, null);
                } else {
                    ret.Attach(source.TextureType, source.Texture); // Copyの代わり。
                }
            } finally {
                // 元画像には責任を持つ。
                source.Dispose();
            }
            // The caller is responsible for disposing the returned texture.
            return ret;
        }

        /// <summary>
        /// シェーダ必終了時のレンダリングを行います。
        /// </summary>
        /// <param name="rendertarget">レンダリング対象</param>
        /// <param name="matrix">トランスフォーム変換</param>
        /// <param name="imageoriginal">オリジナル画像サイズに対する、スクリーン画像比</param>
        /// <param name="alias">補間しない場合は、trueを指定する。</param>
        public void DoRender(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, DesignMatrix4x4 imageoriginal, bool alias) {
            // RenderBody must run first because it sets RenderMatrix, which both branches below
            // use to place the texture.
            DesignTexture source = RenderBody(rendertarget, matrix, imageoriginal);
            if (source == null) {
                return;
            }
            // A fully transparent shader result draws nothing and disposes the body texture at
            // once.
            ShaderResult sr = GetShaderReseult();
            if (ShaderResultCalc.IsShaderTransparent(sr)) {
                source.Dispose();
                return;
            }
            try {
                CSEngineLogger.Logging("Enter(Operation) / ImageTipControl::DoRender");
                if (ShaderResultCalc.IsShaderEffective(sr)) {
                    // ここで、エフェクトかける
                    Rect readRect = new Rect(0, 0, 1, 1);
                    Rect drawRect = new Rect(0, 0, 1, 1);
                    // Pending drawing on the target is flushed before the pixel shader works on
                    // it.
                    rendertarget.FlushRenderTarget();
                    DoPixelShader(rendertarget, source, readRect, drawRect, RenderMatrix, true, true, null);
                } else {
                    // alias is used only on this plain draw path; the shader path does not receive
                    // it.
                    rendertarget.DrawTexture(source, RenderMatrix, alias);
                }
                CSEngineLogger.Logging("Leave / ImageTipControl::DoRender");
            } finally {
                source.Dispose();
            }
        }
    }
}
