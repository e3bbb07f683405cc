/*
 * Draws a text string on a render canvas by splitting it into one part per character, which a
 * separate formatter control lays out and paints. Dependency property callbacks keep the cached
 * state in step. Font properties rebuild the font handle and drop the character parts. Text,
 * Vertical and UseTag drop the parts, and the formatter property replaces the formatter control.
 * DoRender then rebuilds the font handle, the parts and the fit scale on demand before drawing,
 * either straight to the target, through a temporary texture for pixel-shader effects, or through
 * a texture kept across frames when Cached is set. StandBy, ResourceCheck, RecalcAnimation and
 * GetControl run the base class first and then the formatter, when there is one.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Effect;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Behavior;

#endregion Using Directives

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    /// <summary>
    /// DataContextにIBasicChildViewModelを持つフォームと連動して動作します.
    /// </summary>
    public class TextControl : ChildControlBase
    {
        /// <summary>
        /// キャッシュが作成できる最小解像度
        /// </summary>
        private const double _cachedminimam = 3;

        /// <summary>
        /// The shader list must exist before any FaceEffects change reaches RecreateFaceEffects,
        /// which disposes, clears and refills it without a null check.
        /// </summary>
        public TextControl()
        {
            FacePixelShaders = new List<IPixelShader>();
        }

        /// <summary>
        /// Static, so changing it changes tag parsing for every TextControl in the process. With
        /// UseTag on, CreateWordParts treats this character as a prefix that gives the next
        /// character special meaning. Two in a row produce one literal escape character, and an
        /// escape before any other character is dropped while that character is drawn normally.
        /// </summary>
        private static char _escapechar = '`';

        public static char EscapeChar
        {
            get { return _escapechar; }
            set { _escapechar = value; }
        }

        /// <summary>
        /// After the escape character, this opens a numbered run. The run counter goes up by one
        /// and the characters that follow get it as their stroke index, so the first run gets 1,
        /// the second 2, and so on.
        /// </summary>
        private static char _formentry = '[';

        public static char FormEntry
        {
            get { return _formentry; }
            set { _formentry = value; }
        }

        /// <summary>
        /// After the escape character, this ends the current run and returns the characters that
        /// follow to stroke index 0. Runs do not nest: an entry inside a run simply starts the next
        /// numbered run.
        /// </summary>
        private static char _formleave = ']';

        public static char FormLeave
        {
            get { return _formleave; }
            set { _formleave = value; }
        }

        /// <summary>
        /// スタンバイ(レンダリング開始前に呼ばれる）
        /// </summary>
        public override void StandBy(StandByControlParam param)
        {
            // The base prepares the control itself first, and then the formatter, if any, is
            // prepared with the same parameter.
            base.StandBy(param);
            if (_textformatview != null)
                _textformatview.StandBy(param);
        }

        /// <summary>
        /// リソースチェック
        /// </summary>
        public override void ResourceCheck(List<string> checklist)
        {
            // The formatter's resource entries are appended to the same list after the base has
            // added its own.
            base.ResourceCheck(checklist);
            if (_textformatview != null)
                _textformatview.ResourceCheck(checklist);
        }

        /// <summary>
        /// コントロールネームを指定してオブジェクトを取得します.
        /// </summary>
        public override object GetControl(string name)
        {
            // A name found by the base lookup wins. Only when the base finds nothing is the
            // formatter searched, and with no formatter the result is null.
            var control = base.GetControl(name);
            if (control != null)
                return control;
            if (_textformatview == null)
                return null;
            return _textformatview.GetControl(name);
        }

        /// <summary>
        /// アニメーションを再計算します。
        /// </summary>
        public override void RecalcAnimation()
        {
            // This control's animations are recalculated through the base first, then the
            // formatter's.
            base.RecalcAnimation();
            if (_textformatview != null)
                _textformatview.RecalcAnimation();
        }

        /// <summary>
        /// 表面エフェクトを作り直す
        /// </summary>
        private void RecreateFaceEffects()
        {
            // Without the creation delegate no shader objects can be built, so this is raised as
            // an internal error and the existing list is left untouched.
            if (PixelShaderObjectCreateDelegate == null)
                throw new BasicException(BasicErrorCode.INTERNALERROR, "PixelShaderObjectCreateDelegate", GetType());
            // Shaders from the previous set are disposed before the list is cleared, so each
            // rebuild releases everything the last one created.
            foreach (var shader in FacePixelShaders)
                shader.Dispose();
            FacePixelShaders.Clear();
            // One shader object is built per face effect view model, in collection order. Parent
            // is set to this control before Initialize runs, and only then is the object added to
            // the list.
            foreach (var vm in FaceEffects)
                {
                    var psobj = PixelShaderObjectCreateDelegate(vm);
                    psobj.Parent = this;
                    psobj.Initialize(vm);
                    FacePixelShaders.Add(psobj);
                }
        }

        /// <summary>
        /// A hit on the formatter's drawn text counts as a hit on this control itself, not on the
        /// formatter. Otherwise the base hit test decides.
        /// </summary>
        public override System.Windows.DependencyObject HitTest(Point pt)
        {
            if (_textformatview != null)
            {
                if(_textformatview.HitTest(pt) != null)
                    return this;
            }
            return base.HitTest(pt);
        }

        /// <summary>
        /// Only the base cache is released here. The font handle, character parts and formatter
        /// stay as they are.
        /// </summary>
        public override void ReleaseCache()
        {
            base.ReleaseCache();
        }

        /// <summary>
        /// The setter stores the canvas and passes it to the formatter that exists at that moment.
        /// </summary>
        public override CanvasControl ParentCanvas
        {
            set
            {
                _parentcanvas = value;
                if (_textformatview != null)
                    SetParentCanvas(_textformatview, _parentcanvas);
            }
            get
            {
                return _parentcanvas;
            }
        }
        private CanvasControl _parentcanvas = null;

        /// <summary>
        /// The bounds come from the formatter's measured text, not from Width and Height. The left
        /// edge is LeftPos plus the left offset the formatter writes back, so LeftPos 100 with
        /// offset 12 gives 112.
        /// </summary>
        public override double BasicLeft
        {
            get
            {
                return (double)GetValue(LeftPosProperty) + FormatterRenderLeftOffset;
            }
        }

        /// <summary>
        /// The right edge is the measured left edge plus the formatter's measured width, for
        /// example 112 + 80 = 192.
        /// </summary>
        public override double BasicRight
        {
            get
            {
                return BasicLeft + FormatterRenderWidth;
            }
        }

        /// <summary>
        /// The top edge is TopPos plus the formatter's top offset, in the same way as BasicLeft.
        /// </summary>
        public override double BasicTop
        {
            get
            {
                return (double)GetValue(TopPosProperty) + FormatterRenderTopOffset;
            }
        }

        /// <summary>
        /// The bottom edge is the measured top plus the formatter's measured height.
        /// </summary>
        public override double BasicBottom
        {
            get
            {
                return BasicTop + FormatterRenderHeight;
            }
        }
        /// <summary>
        /// On explicit disposal this releases the formatter, the font handle and every character
        /// part, and sets each to null so later callbacks and DoRender see them as absent. The base
        /// is disposed last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(_textformatview != null)
                {
                    _textformatview.Dispose();
                    _textformatview = null;
                }
                if(_fonthandle != null)
                {
                    _fonthandle.Dispose();
                    _fonthandle = null;
                }
                if(WordParts != null)
                {
                    foreach(var p in WordParts)
                        p.Dispose();
                    WordParts.Clear();
                    WordParts = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 各プロパティが指定されるタイミングの直前に呼び出される.
        /// </summary>
        protected override void DataBinding()
        {
            // _bindinitialize stays set for the whole binding pass. Font-property callbacks fired
            // by each DoBind therefore only mark a rebuild as pending instead of recreating the
            // font handle once per property.
            try
            {
                _bindinitialize = true;

                DoBind(ObjectNameProperty);
                DoBind(WidthProperty);
                DoBind(HeightProperty);
                DoBind(TopPosProperty);
                DoBind(LeftPosProperty);
                DoBind(ActiveProperty);
                // These bindings pass a second name, so they bind to a differently named source
                // member.
                DoBind(PixelShaderEffectsProperty, "ActiveEffects");
                DoBind(MatrixsProperty, "ActiveMatrixs");
                DoBind(FontFamilyProperty);
                DoBind(FontSizeProperty);
                DoBind(StrokeWidthProperty);
                DoBind(IsBoldProperty);
                DoBind(IsItalicProperty);
                DoBind(IsSimpleProperty);
                DoBind(TextProperty);
                DoBind(TextAlignHorzProperty);
                DoBind(TextAlignVertProperty);
                DoBind(TextFormatterProperty);
                DoBind(FaceBrushProperty);
                DoBind(PathBrushProperty);
                DoBind(BrushingTypeProperty);
                DoBind(ExtStrokeWidthProperty);
                DoBind(ExtPathBrushesProperty, "ActiveExtPathBrushes");
                DoBind(EdgeFirstProperty);
                DoBind(FaceEffectsProperty);
                DoBind(AnimationsProperty, "ActiveAnimations");
                // The formatter's measured offsets and size use the one-way-to-source helper,
                // unlike every other property bound here.
                DoBindOneWayToSource(FormatterRenderTopOffsetProperty);
                DoBindOneWayToSource(FormatterRenderLeftOffsetProperty);
                DoBindOneWayToSource(FormatterRenderWidthProperty);
                DoBindOneWayToSource(FormatterRenderHeightProperty);
                DoBind(CachedProperty);
                DoBind(VerticalProperty);
                DoBind(UseTagProperty);
                DoBind(VisibilityProperty);
                DoBind(FrameSourceProperty);
                DoBind(ExtFrameSourcesProperty);
                DoBind(FitTypeProperty);
                DoBind(FontWeightProperty);
                DoBind(FontStyleProperty);
                base.DataBinding();
            }
            finally
            {
                // Reset in finally so an exception during binding cannot leave font callbacks
                // deferred for good.
                _bindinitialize = false;
            }

            // A font change that arrived during binding was deferred. The handle is rebuilt once
            // here, after all properties have their bound values.
            if (_fontupdatereserved == true)
            {
                ChangedFontProperty();
            }
        }

        /// <summary>
        /// 描画に影響するプロパティが変更された場合にキャッシュとスケールを更新します.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Any property registered with AffectsRender refreshes the cache and makes the next
            // DoRender run CalcFitScale. Properties without FrameworkPropertyMetadata, or without
            // that flag, change nothing here; this includes EdgeFirst and the four formatter
            // render values.
            base.OnPropertyChanged(e);
            var metadata = e.Property.GetMetadata(this) as FrameworkPropertyMetadata;
            if (metadata != null && metadata.AffectsRender)
            {
                DoUpdateCache();
                _updatescale = true;
            }
        }

        /// <summary>
        /// The formatter control is built from TextFormatter in OnChangedTextFormatter. It lays out
        /// WordParts and does the actual drawing, and it is null until a formatter view model is
        /// set.
        /// </summary>
        private TextFormatterControlBase _textformatview = null;

        /// <summary>
        /// フォントハンドルを作成します.
        /// </summary>
        private void CreateFontHandle()
        {
            // Skipped during disposal so that property callbacks fired while tearing down do not
            // allocate a new handle.
            if (Disposing == true)
                return;
            // Any previous handle is disposed before it is replaced. Character parts attached to
            // it are dropped separately by ChangedFontProperty.
            if(_fonthandle != null)
                _fonthandle.Dispose();
            _fonthandle = new CD2DFontHandle();
            _fonthandle.FontFace = FontFamily;
            // An explicit FontWeight overrides IsBold. IsBold applies the handle's default bold
            // value only when no weight is set, and with neither set the handle keeps its own
            // default.
            if(FontWeight != null)
                _fonthandle.DirectWeight = FontWeight.Value.ToOpenTypeWeight();
            else if(IsBold==true)
                _fonthandle.SetDefaultBoldValue();
            // In the same way, an explicit FontStyle is passed in its string form and overrides
            // IsItalic.
            if(FontStyle != null)
                _fonthandle.FontStyle = FontStyle.ToString();
            else
                _fonthandle.FontStyle = CD2DFontHandle.GetFontStyle(IsItalic);
            // The handle is created only after the face, weight and style have all been set on it.
            _fonthandle.CreateFontHandle();
        }

        /// <summary>
        /// 文字列から文字クラスのリストを作成します.
        /// </summary>
        public static List<WordPartDesignInfo> CreateWordParts(string text, CD2DFontHandle fonthandle, bool vertical, IFormattedControl parent, bool usetag)
        {
            // Returns a new list with one part per code point. Each part is attached to the font
            // handle with the writing direction and its stroke index, and given the parent. Null
            // or empty text yields an empty list, never null.
            var cookedstr = new List<WordPartDesignInfo>() ;

            if (string.IsNullOrEmpty(text) == true)
                return cookedstr;
            // The escape state carries across loop iterations. An escape character consumes itself
            // and affects only the character right after it.
            var escaped = false;
            // strokeindex counts the runs opened so far, and strokeresult is the index given to
            // each character, which is 0 outside a run. With the default characters and UseTag on,
            // "a`[b`]c" gives a→0, b→1 and c→0, and the four tag characters produce no parts.
            int strokeindex = 0;
            int strokeresult = 0;
            for (int i = 0; i < text.Length; i++ )
            {
                WordPartDesignInfo info = null;
                char c = text[i];
                if (usetag == true)
                {
                    if (c == EscapeChar)
                    {
                        if(escaped == false)
                        {
                            escaped = true;
                            continue;
                        }
                    }
                    if (escaped == true)
                    {
                        escaped = false;
                        if (c == FormEntry)
                        {
                            ++strokeindex;
                            strokeresult = strokeindex;
                            continue;
                        }
                        if (c == FormLeave)
                        {
                            strokeresult = 0;
                            continue;
                        }
                    }
                }
                // If Attach or the Parent assignment throws, the finally block disposes the
                // half-built part before the exception propagates. Once the part is in the list,
                // info is set to null so finally leaves it alone.
                try
                {
                    uint charcode = 0;
                    // A lead surrogate followed by a trail surrogate is combined into one code
                    // point with StringHelper.CombineSurrogate, and the trail is skipped by
                    // advancing i. A lone lead surrogate, at the end or before a non-trail
                    // character, passes through as its own 16-bit value, and so does a lone trail
                    // surrogate.
                    if (c.IsSurrogateLead())
                    {
                        if (i == text.Length - 1)
                            charcode = c;
                        else
                        {
                            var c2 = text[i + 1];
                            if (c2.IsSurrogateTrail())
                            {
                                charcode = (uint)StringHelper.CombineSurrogate(c, c2);
                                ++i;
                            }
                            else
                                charcode = c;
                        }
                    }
                    else
                        charcode = c;
                    info = new WordPartDesignInfo();
                    info.Attach(charcode, fonthandle, vertical, strokeresult);
                    info.Parent = parent;
                    cookedstr.Add(info);
                    info = null;
                }
                finally
                {
                    if (info != null)
                        info.Dispose();
                }
            }
            return cookedstr;
        }

        /// <summary>
        /// 文字配列を作成します。
        /// </summary>
        private void CreateWordParts()
        {
            // Empty text leaves WordParts null. DoRender returns before this call for empty text
            // anyway.
            if (string.IsNullOrEmpty(Text) == true)
                return;
            // Built from the current font handle, direction and tag setting, with the formatter as
            // each part's parent.
            WordParts = CreateWordParts(Text, _fonthandle, Vertical, _textformatview, UseTag);
            // The formatter is told only after WordParts has been replaced, so it lays out the new
            // parts.
            if (_textformatview != null)
                _textformatview.UpdateText();
        }

        /// <summary>
        /// 必要があればスケールを更新します.
        /// </summary>
        private void CalcFitScale(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            // With no fitting, the scale is reset to 1, so ActiveFontSize equals FontSize.
            if (FitType == TextFitType.None)
            {
                _fontsizescale = 1.0d;
                return;
            }
            _fontsizescale = 1.0d;
            double area = 0;
            double ruled = 0;
            // The ratio of the target's aspect to the control's logical aspect corrects the
            // measured horizontal size, so it compares in the same units as Width.
            var aspect = rendertarget.GetAspectRatio() / CalcLogicalAspect();

            // A temporary multi-line formatter, initialized from DataContext and given the current
            // formatter's pitches, measures the text at unit scale. This method is called only
            // from DoRender, after _textformatview has been checked for null.
            var fm = new TextMultiLineFormatter();
            fm.Initialize(DataContext);
            fm.WordPitchHorz = _textformatview.WordPitchHorz;
            fm.WordPitchVert = _textformatview.WordPitchVert;
            area = fm.CalcHorzSize(1, 1);
            ruled = fm.CalcVertSize(1, 1);
            area /= aspect;
            var rect = new Rect(0, 0, Width, Height);
            var textrect = new Rect(0, 0, area, ruled);
            // Both the control box and the text box go through the same matrix, so the ratios
            // below compare rendered sizes.
            var areasize = rendertarget.GetRenderingSize(rect, matrix);
            var textareasize = rendertarget.GetRenderingSize(textrect, matrix);

            // A ratio above 1 means the text already fits on that axis. For example, an area 200
            // high and text 400 high give 0.5.
            var fitvert = areasize.Height / textareasize.Height;
            var fithorz = areasize.Width / textareasize.Width;

            // ScalingByRunning fits only along the writing direction: height for vertical text and
            // width for horizontal text. The other ratio is forced to 1.
            if (FitType == TextFitType.ScalingByRunning)
            {
                if(Vertical == true)
                    fithorz = 1;
                else
                    fitvert = 1;
            }
            // The scale never goes above 1, so text is only shrunk, never enlarged. fitvert 0.5
            // and fithorz 0.8 give 0.5, and two ratios above 1 give 1.
            _fontsizescale = Math.Min(1, Math.Min(fitvert, fithorz));
        }

        /// <summary>
        /// The font size after fit scaling. It equals FontSize until CalcFitScale sets a smaller
        /// scale.
        /// </summary>
        public double ActiveFontSize
        {
            get
            {
                return FontSize * _fontsizescale;
            }
        }

        /// <summary>
        /// Control座標系描画処理を呼び出します.
        /// </summary>
        public override void DoRender(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            // An inactive, hidden or empty control draws nothing, frames included.
            if (Active == false)
                return;
            if (Visibility != System.Windows.Visibility.Visible)
                return;
            if(string.IsNullOrEmpty(Text))
                return;
            // Once there is text to draw, a missing formatter, target or matrix is raised as an
            // internal error.
            if (_textformatview == null)
                throw new PhotoMovieException(BasicErrorCode.INTERNALERROR, "_textformatview", GetType());
            if (rendertarget == null)
                throw new PhotoMovieException(BasicErrorCode.INTERNALERROR, "rendertarget", GetType());
            if (matrix == null)
                throw new PhotoMovieException(BasicErrorCode.INTERNALERROR, "matrix", GetType());
            if(_textformatview == null)
                return;
            // The font handle and parts are rebuilt here on demand after change callbacks have
            // dropped them.
            if(_fonthandle == null)
                this.CreateFontHandle();
            // The raw position, without the formatter offsets that BasicLeft and BasicTop add.
            var pt = new Point((double)GetValue(LeftPosProperty), (double)GetValue(TopPosProperty));

            if (WordParts == null)
                CreateWordParts();

            // The fit scale is recomputed only after an AffectsRender property change, because
            // each computation builds and runs a measuring formatter.
            if (_updatescale == true)
            {
                CalcFitScale(rendertarget, matrix);
                _updatescale = false;
            }

            // The formatter gets its pre-render pass before any visibility or cache decision, even
            // when nothing ends up drawn.
            _textformatview.RenderPreOperation(rendertarget, matrix, pt);

            // The temporary texture and render target are released in the outer finally, whichever
            // path rendering takes.
            DesignTexture ptexture = null;
            CD2DRenderTarget parttarget = null;
            //レンダリング
            try
            {
                // Nothing is drawn, frames included, if the handle or parts could not be built or
                // the font size is not positive.
                if (_fonthandle == null)
                    return;
                if (WordParts == null)
                    return;
                if (FontSize <= 0)
                    return;
                // The full transform is built from the control's own matrix, a translation to
                // LeftPos and TopPos, and the incoming parent matrix.
                var matrixown = new DesignMatrix4x4();
                matrixown.Mul(this.GetMyMatrix(rendertarget));
                matrixown.MatrixTranslation(LeftPos, TopPos, 0);
                matrixown.Mul(matrix);

                //表示が行われていない場合は不要
                if (_textformatview.CheckVisible(rendertarget, matrixown) == false)
                {
                    // When the formatter reports the text as not visible, a cached texture is
                    // released only during pre-render. In other states it is kept for reuse when
                    // the text comes back into view.
                    if (MyStatus == PlayStatus.PreRender)
                    {
                        if (CachedTexture != null)
                        {
                            CachedTexture.Dispose();
                            CachedTexture = null;
                        }
                    }
                    return;
                }

                if (Cached == true)
                {
                    // Cached mode draws the text once into a texture sized to the rendered bounds
                    // of all characters, then reuses that texture on later frames until something
                    // clears CachedTexture.
                    var matrix2 = new DesignMatrix4x4();
                    // The union of every character's bounds, visible or not. The array always has
                    // exactly one element here, a zero-sized rectangle if there are no parts.
                    var rectarray = CalcRenderArea(WordParts);
                    var rect = new Rect(0, 0, 1, 1);
                    var cachedvalid = new Rect(0, 0, 1, 1);
                    var cachedratio = new Rect(0, 0, 1, 1);
                    var shader = TextureBltPixelShader.Create();
                    var poly = new CD3DSquarePoly();
                    var local = new DesignMatrix4x4();
                    rect = cachedvalid = rectarray[0];
                    // local is the full transform followed by a shift by the rectangle's origin
                    // and a scale by the inverse of its size, so the formatter draws the text into
                    // the texture's unit space.
                    local.Mul(matrixown);
                    local.MatrixTranslation(-rect.Left, -rect.Top, 0);
                    local.MatrixScaling(1 / rect.Width, 1 / rect.Height, 1);
                    //変形、陰、ぼかし、影処理が入った場合には範囲が異なる
                    double fs = 1;              //ぼかしの幅
                    double aspect = 1;          //テクスチャのアスペクト比
                    // Shader effects need room around the glyphs. The rectangle is enlarged by
                    // ShaderNeedsArea, and cachedratio records where the original bounds sit
                    // inside it.
                    if (IsPixelShaderEffect == true)
                    {
                        //ぼかし量は、要求サイズで行われる
                        var tarea = rendertarget.GetSize();
                        // fs is the rendered vertical scale multiplied by the active font size, in
                        // target units.
                        fs = MatrixCalculator.CalcScaleVert(matrixown);
                        fs *= FontSize * _fontsizescale;
                        //文字列の描画には、ぼかしの欄に文字が出ない程度の余裕が必要
                        aspect = fs / tarea.Width * tarea.Height;
                        var need = ShaderNeedsArea(tarea, aspect, fs);
                        rect = RectCalculator.CalcRect(cachedvalid, need);
                        cachedratio = RectCalculator.CalcRatio(rect, cachedvalid);
                        var newarea = rendertarget.GetRenderingSize(rect, matrix2);
                        //新しい領域を取る
                        fs *= tarea.Height / newarea.Height;
                        aspect *= fs / newarea.Width * newarea.Height;
                    }
                    var newsize = rendertarget.GetRenderingSize(rect, matrix2);
                    // If the rendered area is smaller than _cachedminimam on either side, nothing
                    // is drawn this frame and no texture is created.
                    if (newsize.Width >= _cachedminimam && newsize.Height >= _cachedminimam)
                    {
                        // A texture is built only when none exists, and its size is fixed at
                        // creation. Later frames reuse it even if the rendered size has changed
                        // since.
                        if (CachedTexture == null)
                        {
                            // A transparent white clear colour, so texels with no text have zero
                            // alpha.
                            var brush = new DesignColor();
                            brush.Red = 1;
                            brush.Green = 1;
                            brush.Blue = 1;
                            brush.Alpha = 0;
                            // The formatter is given the valid and ratio rectangles before it
                            // draws into the texture.
                            _textformatview.RepositionCachedRect(cachedvalid, cachedratio);
                            CachedTexture = new DesignTexture();
                            parttarget = new CD2DRenderTarget();
                            CachedTexture.CreateTexture(D3DTextureType.DynamicTextureRGBA, (int)newsize.Width, (int)newsize.Height);
                            // With effects, the text is drawn first into ptexture. The same render
                            // target is then pointed at CachedTexture, and DoPixelShader reads
                            // ptexture and writes the result into it.
                            if (IsPixelShaderEffect == true)
                            {
                                var cachedvalid2 = new Rect(0, 0, 1, 1);
                                ptexture = new DesignTexture();
                                ptexture.CreateTexture(D3DTextureType.DynamicTextureRGBA, (int)newsize.Width, (int)newsize.Height);
                                parttarget.CreateRenderTarget(ptexture);
                                parttarget.ClearScreen(brush);
                                _textformatview.DoRender(parttarget, local);
                                parttarget.FlushRenderTarget();
                                parttarget.CreateRenderTarget(CachedTexture);
                                DoPixelShader(parttarget, ptexture, cachedvalid2, cachedvalid2, matrix2, aspect, fs, false, false, matrix2);
                            }
                            else
                            {
                                parttarget.CreateRenderTarget(CachedTexture);
                                parttarget.ClearScreen(brush);
                                _textformatview.DoRender(parttarget, local);
                                parttarget.FlushRenderTarget();
                            }
                        }
                        // matrix3 maps the unit-space texture back onto rect, undoing the
                        // normalisation applied to local.
                        var matrix3 = new DesignMatrix4x4();
                        matrix3.MatrixScaling(rect.Width, rect.Height, 1);
                        matrix3.MatrixTranslation(rect.Left, rect.Top, 0);
                        rendertarget.DrawTexture(CachedTexture, matrix3, false);
                    }
                }
                else
                {
                    // Uncached drawing records the size and a copy of the transform in
                    // RenderWidth, RenderHeight and RenderMatrix. It also drops any leftover
                    // cached texture, so turning Cached off frees it.
                    var mym = new DesignMatrix4x4();
                    mym.Copy(matrixown);
                    RenderWidth = Width;
                    RenderHeight = Height;
                    RenderMatrix = mym;
                    if (this.CachedTexture != null)
                    {
                        CachedTexture.Dispose();
                        CachedTexture = null;
                    }
                    // Without effects, the formatter draws straight onto the target.
                    if (IsPixelShaderEffect == false)
                    {
                        _textformatview.DoRender(rendertarget, matrixown);
                    }
                    else
                    {
                        // With effects, the text is drawn into a texture the size of the whole
                        // target. DoPixelShader then composites only the visible text area,
                        // enlarged by what the shader needs.
                        ptexture = new DesignTexture();
                        parttarget = new CD2DRenderTarget();
                        var tsize = rendertarget.GetSize();
                        ptexture.CreateTexture(D3DTextureType.DynamicTextureRGBA, (int)tsize.Width, (int)tsize.Height);
                        parttarget.CreateRenderTarget(ptexture);
                        var brush = new DesignColor();
                        brush.Red = 1;
                        brush.Green = 1;
                        brush.Blue = 1;
                        brush.Alpha = 0;
                        try
                        {
                            parttarget.ClearScreen(brush);
                            _textformatview.DoRender(parttarget, matrixown);
                            parttarget.FlushRenderTarget();
                        }
                        finally
                        {
                            // The render target is disposed right after drawing, before the shader
                            // reads ptexture.
                            parttarget.Dispose();
                            parttarget = null;
                        }

                        var matrix2 = new DesignMatrix4x4();
                        var fs = MatrixCalculator.CalcScaleVert(matrixown);
                        fs *= FontSize * _fontsizescale;
                        //文字列の描画には、ぼかしの欄に文字が出ない程度の余裕が必要
                        var aspect = fs / tsize.Width * tsize.Height;
                        // Unlike the cached path, only the bounds of visible characters are used
                        // here.
                        var validarea = CalcValidArea(WordParts);
                        var matrix3 = new DesignMatrix4x4();
                        var need = ShaderNeedsArea(tsize, aspect, fs);
                        var rect = RectCalculator.CalcRect(validarea[0], need);
                        rect = RectCalculator.NormalizeRect(rect);

                        // The shader pass is skipped when the area is empty or has no positive
                        // size.
                        if (rect.IsEmpty == false && rect.Width > 0 && rect.Height > 0)
                            DoPixelShader(rendertarget, ptexture, rect, rect, matrix2, aspect, fs, true, true, matrix3);
                    }

                }

                // Frames are drawn over the full Width by Height box in both cached and uncached
                // modes, with a transform built the same way as the text transform.
                var aspect2 = rendertarget.GetAspectRatio() / CalcLogicalAspect();
                var parent = new Size(Width, Height);
                var rect2 = new Rect(0, 0, Width, Height);
                //Frameの処理
                if (FrameSetList.Count > 0)
                {
                    // Rebuilt in the same order as matrixown, from the control matrix, the
                    // position and the parent matrix.
                    var matrixframe = new DesignMatrix4x4();
                    matrixframe.Mul(this.GetMyMatrix(rendertarget));
                    matrixframe.MatrixTranslation(LeftPos, TopPos, 0);
                    matrixframe.Mul(matrix);

                    foreach (var fc in FrameSetList)
                        fc.DoRender(rendertarget, rect2, matrixframe, aspect2, parent);
                }
            }
            finally
            {
                // Runs on every exit path, including the early returns above.
                if (parttarget != null)
                    parttarget.Dispose();
                if (ptexture != null)
                    ptexture.Dispose();
            }
        }

        /// <summary>
        /// ポリゴンを囲む矩形を求めます
        /// </summary>
        private static Rect PolyToRect(CD3DSquarePoly poly)
        {
            // Takes the minimum and maximum of the four corner x and y values, so the result is
            // the axis-aligned box around a rotated or skewed quad. Corners with x 1,4,3,2 and y
            // 5,1,2,6 give X 1, Y 1, Width 3, Height 5.
            var piece = new Rect();
            double work = (poly.LBx < poly.LTx) ? poly.LBx : poly.LTx;
            work = (work < poly.RTx) ? work : poly.RTx;
            work = (work < poly.RBx) ? work : poly.RBx;
            piece.X = work;
            work = (poly.LBy < poly.LTy) ? poly.LBy : poly.LTy;
            work = (work < poly.RTy) ? work : poly.RTy;
            work = (work < poly.RBy) ? work : poly.RBy;
            piece.Y = work;
            //ここからは大きさを求める
            work = (poly.LBx > poly.LTx) ? poly.LBx : poly.LTx;
            work = (work > poly.RTx) ? work : poly.RTx;
            work = (work > poly.RBx) ? work : poly.RBx;
            piece.Width = work - piece.X;
            work = (poly.LBy > poly.LTy) ? poly.LBy : poly.LTy;
            work = (work > poly.RTy) ? work : poly.RTy;
            work = (work > poly.RBy) ? work : poly.RBy;
            piece.Height = work - piece.Y;
            return piece;

        }

        /// <summary>
        /// 矩形をまとめます
        /// </summary>
        private static Rect[] CombineRect(Rect[] src)
        {
            // Always returns a one-element array: a zero-sized rectangle at the origin for no
            // input, otherwise the union of all rectangles. Union is called on the array element
            // itself, so the stored value is updated in place.
            var dest = new Rect[1];
            dest[0] = new Rect();
            if (src.Length > 0)
            {
                dest[0] = src[0];
                foreach (var r in src)
                    dest[0].Union(r);
            }
            return dest;
        }

        /// <summary>
        /// 有効な領域を算出します
        /// </summary>
        public static Rect[] CalcValidArea(IList<WordPartDesignInfo> list )
        {
            // Only characters whose IsVisible is true contribute, so hidden characters do not
            // widen the bounds.
            var result = new List<Rect>();
            foreach(var word in list)
            {
                if (word.IsVisible == true)
                    result.Add(PolyToRect(word.Poly));
            }
            return CombineRect(result.ToArray());
        }

        /// <summary>
        /// 有効な領域を算出します
        /// </summary>
        public static Rect[] CalcValidArea(IList<WordPartDesignInfo> list, int begin, int count)
        {
            var result = new List<Rect>();
            // An out-of-range span yields an empty array rather than a one-element one, so callers
            // must check Length before indexing.
            if(begin < 0 || begin + count > list.Count)
                    return new Rect[0];
            for(int i=0;i<count;++i)
            {
                var index = begin+i;
                if (list[index].IsVisible == true)
                    result.Add(PolyToRect(list[index].Poly));
            }
            return CombineRect(result.ToArray());
        }

        /// <summary>
        /// 描画領域を算出します
        /// </summary>
        public static Rect[] CalcRenderArea(IList<WordPartDesignInfo> list)
        {
            // Unlike CalcValidArea, every character counts here, visible or not.
            var result = new List<Rect>();
            foreach (var word in list)
            {
                result.Add(PolyToRect(word.Poly));
            }
            return CombineRect(result.ToArray());
        }

        /// <summary>
        /// 描画領域を算出します
        /// </summary>
        public static Rect[] CalcRenderArea(IList<WordPartDesignInfo> list, int begin, int count)
        {
            var result = new List<Rect>();
            // As in CalcValidArea, an out-of-range span returns an empty array.
            if(begin < 0 || begin + count > list.Count)
                    return new Rect[0];
            for (int i = 0; i < count; ++i)
            {
                var index = begin + i;
                result.Add(PolyToRect(list[index].Poly));
            }
            return CombineRect(result.ToArray());
        }

        /// <summary>
        /// 文字配列
        /// </summary>
        public List<WordPartDesignInfo> WordParts
        {
            // null means the parts must be rebuilt. DoRender recreates them, and the text, font
            // and formatter callbacks dispose them and set this to null.
            get;private set;
        }

        /// <summary>
        /// 文字列のスケール係数
        /// </summary>
        double _fontsizescale = 1;

        /// <summary>
        /// True only inside DataBinding, where it defers font rebuilds.
        /// </summary>
        private bool _bindinitialize = false;
        /// <summary>
        /// Built on demand by CreateFontHandle and attached to every part in WordParts. The parts
        /// are dropped whenever ChangedFontProperty replaces it.
        /// </summary>
        private CD2DFontHandle _fonthandle = null;
        /// <summary>
        /// Set by every font change and cleared only after the handle has been rebuilt and existing
        /// parts dropped. DataBinding checks it after its pass.
        /// </summary>
        private bool _fontupdatereserved = false;
        /// <summary>
        /// Starts true so the first DoRender computes the fit scale.
        /// </summary>
        private bool _updatescale = true;

        /// <summary>
        /// ChangedFontProperty
        /// </summary>
        public static void OnChangedFontProperty(System.Windows.DependencyObject depend, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            // Calls on objects that are not TextControl instances are ignored.
            var text = depend as TextControl;
            if (text == null)
                return;
            text.ChangedFontProperty();
        }

        private void ChangedFontProperty()
        {
            // The pending flag is set first, so a change deferred by binding or disposal is still
            // known afterwards.
            _fontupdatereserved = true;
            if (Disposing == true || _bindinitialize == true)
                return;
            // The parts were attached to the previous handle, so they are disposed and set to null
            // for DoRender to rebuild.
            CreateFontHandle();
            // With no parts yet, the method returns before clearing the pending flag, so the flag
            // stays set.
            if (WordParts == null)
                return;
            foreach (var wp in WordParts)
                wp.Dispose();
            WordParts.Clear();
            WordParts = null;
            _fontupdatereserved = false;
        }

        /// <summary>
        /// ChangedTextFormatterPropery
        /// </summary>
        private static void OnChangedTextFormatter(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // The old formatter is disposed and the parts, whose Parent was that formatter, are
            // dropped through OnChangedText before a new formatter is built.
            var text = d as TextControl;
            if (text == null)
                return;
            if (text._textformatview != null)
            {
                text._textformatview.Dispose();
                text._textformatview = null;
            }
            OnChangedText(d, e);
            try
            {
                if (text.TextFormatter != null)
                {
                    // The control is created from the view model's TargetControl. A result that is
                    // not a TextFormatterControlBase is raised as an invalid type.
                    var control = ObjectCreator.CreateControl(text.TextFormatter.TargetControl);
                    var formatter = control as TextFormatterControlBase;
                    if (formatter == null)
                        throw new PhotoMovieException(BasicErrorCode.INVALIDTYPE, "(TextFormatterControlBase:)" + control.GetType().FullName, typeof(TextControl));
                    // Parent links are set in both directions, then the view model becomes the
                    // formatter's DataContext, and the current face, path and extra path brushes
                    // are pushed to it.
                    text._textformatview = formatter;
                    control.Parent = text;
                    formatter.ParentTextControl = text;
                    control.DataContext = text.TextFormatter;
                    formatter.SetFaceBrush();
                    formatter.SetPathBrush();
                    formatter.SetExtPathBrushes();
                }
            }
            catch (CommonException exp)
            {
                // Errors of this exception type are reported and swallowed. The control is then
                // left without a formatter, and DoRender throws while there is text to draw.
                exp.Report();
            }
        }

        /// <summary>
        /// ChangedText
        /// </summary>
        public static void OnChangedText(System.Windows.DependencyObject depend, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            // Registered for Text, Vertical and UseTag, since each of these changes how parts are
            // built. It only disposes the parts and sets WordParts to null; DoRender rebuilds
            // them.
            var text = depend as TextControl;
            if (text == null)
                return;
            if (text.WordParts == null)
                return;
            foreach (var wp in text.WordParts)
                wp.Dispose();
            text.WordParts.Clear();
            text.WordParts = null;
        }

        /// <summary>
        /// SetFaceBrush
        /// </summary>
        public static void OnChangedFaceBrush(System.Windows.DependencyObject depend, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            // The change is forwarded to the formatter. With no formatter nothing happens, and
            // OnChangedTextFormatter applies the brush when a formatter is created.
            var text = depend as TextControl;
            if (text == null)
                return;
            var formatter = text._textformatview;
            if (formatter == null)
                return;
            formatter.SetFaceBrush();
        }

        /// <summary>
        /// SetPathBrush
        /// </summary>
        public static void OnChangedPathBrush(System.Windows.DependencyObject depend, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            // Forwarded the same way as the face brush, and applied at formatter creation
            // otherwise.
            var text = depend as TextControl;
            if (text == null)
                return;
            var formatter = text._textformatview;
            if (formatter == null)
                return;
            formatter.SetPathBrush();
        }

        /// <summary>
        /// SetExtPathBrushs
        /// </summary>
        public static void OnChangedExtPathBrushes(System.Windows.DependencyObject depend, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            // ResetCollectionChangeEvents receives the change arguments and
            // ExtPathBrushes_CollectionChanged. The extra brushes are then applied to the
            // formatter, if there is one.
            var text = depend as TextControl;
            if (text == null)
                return;
            try
            {
                text.ResetCollectionChangeEvents(args, text.ExtPathBrushes_CollectionChanged);
                var formatter = text._textformatview;
                if (formatter == null)
                    return;
                formatter.SetExtPathBrushes();
            }
            catch (CommonException exp)
            {
                exp.Report();
            }
        }

        /// <summary>
        /// An item change in the brush collection applies all extra brushes again. Errors are
        /// reported rather than thrown out of the event.
        /// </summary>
        private void ExtPathBrushes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                var formatter = _textformatview;
                if (formatter == null)
                    return;
                formatter.SetExtPathBrushes();
            }
            catch (CommonException exp)
            {
                exp.Report();
            }
        }

        /// <summary>
        /// 表面照度を作り直します(カスタマイズ)
        /// </summary>
        public static void OnChangedFaceEffects(System.Windows.DependencyObject depend, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            // The handler is reset for the new collection, then every face shader is rebuilt.
            var text = depend as TextControl;
            if (text == null)
                return;
            text.ResetCollectionChangeEvents(args, text.FaceEffects_CollectionChanged);
            text.RecreateFaceEffects();
        }

        private void FaceEffects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any item change rebuilds the whole shader list, not just the changed entry.
            RecreateFaceEffects();
        }
#region プロパティ
#region 依存プロパティ

        #region FontFamily

        /// <summary>
        /// FontFamilyの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty
            = DependencyProperty.Register(
            "FontFamily",typeof(string),typeof(TextControl),
            new FrameworkPropertyMetadata("ＭＳ ゴシック",FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(OnChangedFontProperty)));

        /// <summary>
        /// フォント名を取得または設定します.
        /// </summary>
        public String FontFamily
        {
            get
            {
                return (String)GetValue(FontFamilyProperty);
            }
            set
            {
                SetValue(FontFamilyProperty, value);
            }
        }
        #endregion

        #region FontSize

        /// <summary>
        /// FontSizeの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty
            = DependencyProperty.Register(
                "FontSize", typeof(double), typeof(TextControl),
                new FrameworkPropertyMetadata(0.0d, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Zero by default, and DoRender draws nothing while it is not positive. The drawn size is
        /// this value times the fit scale.
        /// </summary>
        public double FontSize
        {
            get
            {
                return (double)GetValue(FontSizeProperty);
            }
            set
            {
                SetValue(FontSizeProperty, value);
            }
        }
        #endregion

        #region StrokeWidth

        /// <summary>
        /// StrokeWidthの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty StrokeWidthProperty
            = DependencyProperty.Register(
                "StrokeWidth", typeof(double), typeof(TextControl),
                new FrameworkPropertyMetadata(0.0d, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Registered as AffectsRender, so a change refreshes the cache and the fit scale.
        /// </summary>
        public double StrokeWidth
        {
            get
            {
                return (double)GetValue(StrokeWidthProperty);
            }
            set
            {
                SetValue(StrokeWidthProperty, value);
            }
        }
        #endregion

        #region ExtStrokeWidth

        /// <summary>
        /// ExtStrokeWidthの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty ExtStrokeWidthProperty
            = DependencyProperty.Register(
                "ExtStrokeWidth", typeof(double[]), typeof(TextControl),
                new FrameworkPropertyMetadata(new double[0], FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The empty default array is a single registered default object for all instances that do
        /// not set their own.
        /// </summary>
        public double[] ExtStrokeWidth
        {
            get
            {
                return (double[])GetValue(ExtStrokeWidthProperty);
            }
            set
            {
                SetValue(ExtStrokeWidthProperty, value);
            }
        }
        #endregion

        #region TextFormatter

        /// <summary>
        /// TextFormatterの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty TextFormatterProperty
            = DependencyProperty.Register(
                "TextFormatter", typeof(IBasicViewModel), typeof(TextControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, 
                    new PropertyChangedCallback(OnChangedTextFormatter)));

        /// <summary>
        /// 文字列のフォーマッタを設定します。
        /// </summary>
        public IBasicViewModel TextFormatter
        {
            // Setting this replaces the formatter control through OnChangedTextFormatter.
            get
            {
                return (IBasicViewModel)GetValue(TextFormatterProperty);
            }
            set
            {
                SetValue(TextFormatterProperty, value);
            }
        }


        #endregion

        #region Text

        /// <summary>
        /// Textの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty TextProperty
            = DependencyProperty.Register(
                "Text", typeof(string), typeof(TextControl),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnChangedText)));

        /// <summary>
        /// 文字列を取得または設定します.
        /// </summary>
        public string Text
        {
            // Defaults to empty, which DoRender treats as nothing to draw.
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }
        #endregion

        #region FaceBrush

        /// <summary>
        /// FaceBrushの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty FaceBrushProperty
            = DependencyProperty.Register(
                "FaceBrush", typeof(IBasicViewModel), typeof(TextControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnChangedFaceBrush)));

        /// <summary>
        /// 表面ブラシを設定します　
        /// </summary>
        public IBasicViewModel FaceBrush
        {
            // A change is pushed to the formatter through SetFaceBrush.
            get
            {
                return (IBasicViewModel)GetValue(FaceBrushProperty);
            }
            set
            {
                SetValue(FaceBrushProperty, value);
            }
        }
        #endregion

        #region Brush

        /// <summary>
        /// Brushの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty PathBrushProperty
            = DependencyProperty.Register(
                "PathBrush", typeof(IBasicViewModel), typeof(TextControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnChangedPathBrush)));

        /// <summary>
        /// 文字列のブラシをインスタンスで設定します.
        /// </summary>
        public IBasicViewModel PathBrush
        {
            // A change is pushed to the formatter through SetPathBrush.
            get
            {
                return (IBasicViewModel)GetValue(PathBrushProperty);
            }
            set
            {
                SetValue(PathBrushProperty, value);
            }
        }
        #endregion

        #region ExtPathBrushes

        /// <summary>
        /// ExtPathBrushesの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty ExtPathBrushesProperty
            = DependencyProperty.Register(
                "ExtPathBrushes", typeof(ObservableCollection<IBasicViewModel>), typeof(TextControl),
                new FrameworkPropertyMetadata(new ObservableCollection<IBasicViewModel>(), FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnChangedExtPathBrushes)));

        /// <summary>
        /// 文字列のブラシをインスタンスで設定します.
        /// </summary>
        public ObservableCollection<IBasicViewModel> ExtPathBrushes
        {
            // The default collection is registered once, so instances that never set their own all
            // share it.
            get
            {
                return (ObservableCollection<IBasicViewModel>)GetValue(ExtPathBrushesProperty);
            }
            set
            {
                SetValue(ExtPathBrushesProperty, value);
            }
        }
        #endregion

        #region TextAlignHorz

        /// <summary>
        /// TextAlignHorzの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty TextAlignHorzProperty
            = DependencyProperty.Register(
                "TextAlignHorz", typeof(ObjectAlignHorz), typeof(TextControl),
                new FrameworkPropertyMetadata(ObjectAlignHorz.Left, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 横方向のテキスト整列を取得または設定します
        /// </summary>
        public ObjectAlignHorz TextAlignHorz
        {
            // Registered as AffectsRender; the default is left alignment.
            get
            {
                return (ObjectAlignHorz)GetValue(TextAlignHorzProperty);
            }
            set
            {
                SetValue(TextAlignHorzProperty, value);
            }
        }
        #endregion

        #region TextAlignVert

        /// <summary>
        /// TextAlignVertの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty TextAlignVertProperty
            = DependencyProperty.Register(
                "TextAlignVert", typeof(ObjectAlignVert), typeof(TextControl),
                new FrameworkPropertyMetadata(ObjectAlignVert.Top, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 縦方向のテキスト整列を取得または設定します
        /// </summary>
        public ObjectAlignVert TextAlignVert
        {
            // Registered as AffectsRender; the default is top alignment.
            get
            {
                return (ObjectAlignVert)GetValue(TextAlignVertProperty);
            }
            set
            {
                SetValue(TextAlignVertProperty, value);
            }
        }
        #endregion

        #region BrushingType

        /// <summary>
        /// BrushTypeの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty BrushingTypeProperty
            = DependencyProperty.Register(
                "BrushingType", typeof(TextBrushingType), typeof(TextControl),
                new FrameworkPropertyMetadata(TextBrushingType.Line, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// テキストのブラシの書き換え方法を取得または設定します
        /// </summary>
        public TextBrushingType BrushingType
        {
            // Defaults to the Line value and affects rendering.
            get
            {
                return (TextBrushingType)GetValue(BrushingTypeProperty);
            }
            set
            {
                SetValue(BrushingTypeProperty, value);
            }
        }
        #endregion

        #region FormatterRenderTopOffset

        /// <summary>
        /// FormatterRenderTopOffsetの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty FormatterRenderTopOffsetProperty
            = DependencyProperty.Register(
                "FormatterRenderTopOffset", typeof(double), typeof(TextControl),
                new FrameworkPropertyMetadata(0.0d));

        /// <summary>
        /// Has no AffectsRender flag, so writing it does not refresh the cache. BasicTop adds it to
        /// TopPos.
        /// </summary>
        public double FormatterRenderTopOffset
        {
            get
            {
                return (double)GetValue(FormatterRenderTopOffsetProperty);
            }
            set
            {
                SetValue(FormatterRenderTopOffsetProperty, value);
            }
        }
        #endregion

        #region FormatterRenderLeftOffset

        /// <summary>
        /// FormatterRenderLeftOffsetの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty FormatterRenderLeftOffsetProperty
            = DependencyProperty.Register(
                "FormatterRenderLeftOffset", typeof(double), typeof(TextControl),
                new FrameworkPropertyMetadata(0.0d));

        /// <summary>
        /// Has no AffectsRender flag. BasicLeft adds it to LeftPos.
        /// </summary>
        public double FormatterRenderLeftOffset
        {
            get
            {
                return (double)GetValue(FormatterRenderLeftOffsetProperty);
            }
            set
            {
                SetValue(FormatterRenderLeftOffsetProperty, value);
            }
        }
        #endregion

        #region FormatterRenderWidth

        /// <summary>
        /// FormatterRenderWidthの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty FormatterRenderWidthProperty
            = DependencyProperty.Register(
                "FormatterRenderWidth", typeof(double), typeof(TextControl),
                new FrameworkPropertyMetadata(0.0d));

        /// <summary>
        /// Has no AffectsRender flag. BasicRight adds it to the measured left edge.
        /// </summary>
        public double FormatterRenderWidth
        {
            get
            {
                return (double)GetValue(FormatterRenderWidthProperty);
            }
            set
            {
                SetValue(FormatterRenderWidthProperty, value);
            }
        }
        #endregion

        #region FormatterRenderHeight

        /// <summary>
        /// FormatterRenderHeightの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty FormatterRenderHeightProperty
            = DependencyProperty.Register(
                "FormatterRenderHeight", typeof(double), typeof(TextControl),
                new FrameworkPropertyMetadata(0.0d));

        /// <summary>
        /// Has no AffectsRender flag. BasicBottom adds it to the measured top edge.
        /// </summary>
        public double FormatterRenderHeight
        {
            get
            {
                return (double)GetValue(FormatterRenderHeightProperty);
            }
            set
            {
                SetValue(FormatterRenderHeightProperty, value);
            }
        }
        #endregion

        #region EdgeFirst

        /// <summary>
        /// EdgeFirstの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty EdgeFirstProperty =
            DependencyProperty.Register(
                "EdgeFirst", typeof(bool), typeof(TextControl),
                new PropertyMetadata(false));

        /// <summary>
        /// Registered with plain PropertyMetadata, so OnPropertyChanged never treats it as
        /// affecting rendering.
        /// </summary>
        public bool EdgeFirst
        {
            get
            {
                return (bool)GetValue(EdgeFirstProperty);
            }
            set
            {
                SetValue(EdgeFirstProperty, value);
            }
        }
        #endregion

        #region FaceEffects

        /// <summary>
        /// FaceEffectsの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty FaceEffectsProperty
            = DependencyProperty.Register(
            "FaceEffects", typeof(ObservableCollection<PencilViewModelBase>), typeof(TextControl),
            new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>(), FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnChangedFaceEffects)));

        /// <summary>
        /// The default collection is registered once for all instances. Replacing it triggers
        /// RecreateFaceEffects.
        /// </summary>
        public ObservableCollection<PencilViewModelBase> FaceEffects
        {
            set
            {
                SetValue(FaceEffectsProperty, value);
            }
            get
            {
                return (ObservableCollection<PencilViewModelBase>)GetValue(FaceEffectsProperty);
            }
        }
        #endregion

        #region IsBold

        /// <summary>
        /// IsBoldの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty IsBoldProperty
            = DependencyProperty.Register(
                "IsBold", typeof(bool), typeof(TextControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnChangedFontProperty)));

        /// <summary>
        /// フォントを太字にするかどうかを取得または設定します.
        /// </summary>
        public bool IsBold
        {
            // CreateFontHandle ignores it whenever FontWeight is set.
            get
            {
                return (bool)GetValue(IsBoldProperty);
            }
            set
            {
                SetValue(IsBoldProperty, value);
            }
        }
        #endregion

        #region IsItalic

        /// <summary>
        /// IsItalicの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty IsItalicProperty
            = DependencyProperty.Register(
                "IsItalic", typeof(bool), typeof(TextControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnChangedFontProperty)));

        /// <summary>
        /// フォントを斜体にするかどうかを取得または設定します.
        /// </summary>
        public bool IsItalic
        {
            // CreateFontHandle ignores it whenever FontStyle is set.
            get
            {
                return (bool)GetValue(IsItalicProperty);
            }
            set
            {
                SetValue(IsItalicProperty, value);
            }
        }
        #endregion

        #region IsSimple

        /// <summary>
        /// IsSimpleの依存フロパティを表します.
        /// </summary>
        public static readonly DependencyProperty IsSimpleProperty
            = DependencyProperty.Register(
                "IsSimple", typeof(bool), typeof(TextControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Registered as AffectsRender, defaulting to false.
        /// </summary>
        public bool IsSimple
        {
            get
            {
                return (bool)GetValue(IsSimpleProperty);
            }
            set
            {
                SetValue(IsSimpleProperty, value);
            }
        }
        #endregion

        #region Vertical

        /// <summary>
        /// Verticalの依存プロパティを表します
        /// </summary>
        public static readonly DependencyProperty VerticalProperty
            = DependencyProperty.Register(
                "Vertical", typeof(bool), typeof(TextControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnChangedText)));

        /// <summary>
        /// 縦書きかどうかを指定します
        /// </summary>
        public bool Vertical
        {
            // A change drops the parts, because each part is attached with the direction. It also
            // decides which axis ScalingByRunning fits.
            get
            {
                return (bool)GetValue(VerticalProperty);
            }
            set
            {
                SetValue(VerticalProperty, value);
            }
        }
        #endregion

        #region UseTag

        /// <summary>
        /// UseTagの依存プロパティを表します
        /// </summary>
        public static readonly DependencyProperty UseTagProperty
            = DependencyProperty.Register(
                "UseTag", typeof(bool), typeof(TextControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnChangedText)));

        /// <summary>
        /// 特殊文字を使うかどうかを指定します
        /// </summary>
        public bool UseTag
        {
            // When false, the escape, entry and leave characters are drawn as ordinary characters.
            get
            {
                return (bool)GetValue(UseTagProperty);
            }
            set
            {
                SetValue(UseTagProperty, value);
            }
        }
        #endregion

        #region FitType

        /// <summary>
        /// FitTypeの依存プロパティを表します
        /// </summary>
        public static readonly DependencyProperty FitTypeProperty
            = DependencyProperty.Register(
                "FitType", typeof(TextFitType), typeof(TextControl),
                new FrameworkPropertyMetadata(TextFitType.None, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 大きさに合わせてフィットさせる方法を指定します。
        /// </summary>
        public TextFitType FitType
        {
            // None keeps the scale at 1. Any other value lets CalcFitScale shrink the text to the
            // control box.
            get
            {
                return (TextFitType)GetValue(FitTypeProperty);
            }
            set
            {
                SetValue(FitTypeProperty, value);
            }
        }
        #endregion

        #region FontWeight

        /// <summary>
        /// FontWeightの依存プロパティを表します
        /// </summary>
        public static readonly DependencyProperty FontWeightProperty
            = DependencyProperty.Register(
                "FontWeight", typeof(FontWeight?), typeof(TextControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnChangedFontProperty)));

        /// <summary>
        /// Nullable. null falls back to IsBold, and a value is passed to the font handle as its
        /// OpenType weight.
        /// </summary>
        public FontWeight? FontWeight
        {
            get
            {
                return (FontWeight?)GetValue(FontWeightProperty);
            }
            set
            {
                SetValue(FontWeightProperty, value);
            }
        }
        #endregion

        #region FontStyle

        /// <summary>
        /// FontStyleの依存プロパティを表します
        /// </summary>
        public static readonly DependencyProperty FontStyleProperty
            = DependencyProperty.Register(
                "FontStyle", typeof(FontStyle?), typeof(TextControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnChangedFontProperty)));

        /// <summary>
        /// Nullable. null falls back to IsItalic.
        /// </summary>
        public FontStyle? FontStyle
        {
            get
            {
                return (FontStyle?)GetValue(FontStyleProperty);
            }
            set
            {
                SetValue(FontStyleProperty, value);
            }
        }
        #endregion
#endregion 依存プロパティ

        /// <summary>
        /// 追加描画物を管理するリスト
        /// </summary>
        public List<IPixelShader> FacePixelShaders
        {
            // Rebuilt as a whole by RecreateFaceEffects, which disposes the old entries first.
            get;private set;
        }
#endregion プロパティ
    }
}
