/*
 * Draws a text control's word parts onto a 2D render target with staggered per-letter or per-line
 * animation. Each part gets a face fill plus an outline stroke and optional extra strokes. Layout
 * and style values are read straight from ParentTextControl, while SetFaceBrush, SetPathBrush and
 * SetExtPathBrushes copy the brush resources into this control. DoRender sets the stage clocks,
 * then DoRenderBody builds an aspect-corrected matrix and picks one of five drawing paths from
 * EdgeFirst, AnimationType, IsSimple, shader use and play status. Each path gives every part its
 * own time by offsetting the stage time with a delay from GetDelayAndRatio and the part's slot in
 * the prev, normal or post index array, which RecalcDelayIndex must fill first. Those per-part
 * times are written into the shared AnimationTime and ActiveNormalTime properties, so anything
 * read mid-render sees the part being drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using Quarovan.WPFLib.Resources;
using Quarovan.WPFLib.Effect;
using Quarovan.WPFLib.ViewModels.PhotoMovie;

namespace Quarovan.WPFLib.Control.PhotoMovie {
    /// <summary>
    /// Abstract base for text formatters: subclasses supply the pre-render body and the horizontal
    /// and vertical extents of a run of parts, while this class supplies delay timing, brush
    /// layering and the render paths.
    /// </summary>
    public abstract class TextFormatterControlBase : StageHandleControlBase, IFormattedControl {
        /// <summary>
        /// Unit size passed to ShaderNeedsArea in CalcWordScale, so the shader margins come back
        /// relative to a 1 by 1 area.
        /// </summary>
        private static readonly Size szNorm = new Size(1, 1);
        /// <summary>
        /// Upper bound, in pixels, on the side of each per-part square cache texture; the render
        /// paths clamp larger requested sizes to this value.
        /// </summary>
        private static readonly int _maxtexturesize = 1024;
        /// <summary>
        /// One drawing layer as returned by GetBrush: the brush to use and its stroke width. Width
        /// 0 is used only for the face layer, which is filled rather than stroked.
        /// </summary>
        protected class FillBrushParam {
            public ResourceBase TargetBrush { get; set; }
            public double StrokeWidth { get; set; }
        }

        /// <summary>
        /// Resources fetched ahead of time by StockBrush, indexed by layer number (0 face, 1
        /// outline, 2 and up extra strokes), released by ReleaseStockBrush or Dispose; null when
        /// nothing is stocked.
        /// </summary>
        private CD2DResource[] _stockbrush = null;

        /// <summary>
        /// ParentOffset, ParentRect and RenderArea feed the Align, Basic and Block edges below;
        /// SetRenderWordRect rewrites RenderArea per part, but only in letter animation.
        /// </summary>
        protected Point ParentOffset;
        protected Rect ParentRect;
        protected Rect RenderArea;

        /// <summary>
        /// Always resolves through ParentTextControl; the setter discards its value, so the canvas
        /// cannot be assigned on this control directly.
        /// </summary>
        public override CanvasControl ParentCanvas {
            get {
                return ParentTextControl.ParentCanvas;
            }
            set { }
        }
        /// <summary>
        /// Every forwarding property below dereferences ParentTextControl, so it must be assigned
        /// before any of them, ParentCanvas or a render method is used.
        /// </summary>
        public TextControl ParentTextControl { get; set; }
        public double FontSize { get { return ParentTextControl.ActiveFontSize; } }
        public double StrokeWidth { get { return ParentTextControl.StrokeWidth;} }
        public double[] ExtStrokeWidth { get { return ParentTextControl.ExtStrokeWidth;} }
        public ObjectAlignHorz TextAlignHorz { get { return ParentTextControl.TextAlignHorz;}}
        public ObjectAlignVert TextAlignVert { get { return ParentTextControl.TextAlignVert;}}

        public double LayoutWidth { get { return ParentTextControl.Width;} }
        public double LayoutHeight { get { return ParentTextControl.Height;} }
        public String Text { get { return ParentTextControl.Text;} }
        public String FontFamily { get { return ParentTextControl.FontFamily;} }
        /// <summary>
        /// FaceBrush, PathBrush and ExtPathBrushes are this control's own resource copies, built
        /// from the parent's brushes by the Set*Brush methods and disposed by this control.
        /// </summary>
        public ResourceBase FaceBrush { get; private set; }
        public ResourceBase PathBrush { get; private set; }
        public ResourceBase[] ExtPathBrushes { get; private set; }
        public TextBrushingType BrushingType { get { return ParentTextControl.BrushingType; } }
        public bool EdgeFirst { get { return ParentTextControl.EdgeFirst; } }
        /// <summary>
        /// The four FormatterRender values write through to ParentTextControl; DoRender uses them
        /// to scale and offset the matrix for the whole-block shader pass.
        /// </summary>
        public double FormatterRenderTopOffset { get { return ParentTextControl.FormatterRenderTopOffset; } set { ParentTextControl.FormatterRenderTopOffset = value; } }
        public double FormatterRenderLeftOffset { get { return ParentTextControl.FormatterRenderLeftOffset; } set { ParentTextControl.FormatterRenderLeftOffset = value; } }
        public double FormatterRenderWidth { get { return ParentTextControl.FormatterRenderWidth; } set { ParentTextControl.FormatterRenderWidth = value; } }
        public double FormatterRenderHeight { get { return ParentTextControl.FormatterRenderHeight; } set { ParentTextControl.FormatterRenderHeight = value; } }
        public List<WordPartDesignInfo> WordParts { get { return ParentTextControl.WordParts; } }
        public List<IPixelShader> FacePixelShaders { get { return ParentTextControl.FacePixelShaders; } }
        public bool IsSimple { get { return ParentTextControl.IsSimple; } }
        public bool Vertical { get { return ParentTextControl.Vertical; } }
        /// <summary>
        /// Per-part delay slots for each play stage: entry i is the position of WordParts[i] in the
        /// play order. GetActionIndexArray chooses one by CurrentStage, and RecalcDelayIndex
        /// rebuilds all three at the length of WordParts.
        /// </summary>
        protected int[] NormalActionIndex { get; set; }
        protected int[] PrevActionIndex { get; set; }
        protected int[] PostActionIndex { get; set; }
        /// <summary>
        /// Set per part during rendering, just before brush resources are fetched. It maps the
        /// glyph box (letter brushing) or the line box into the unit space of the part's cache
        /// texture, or in the direct paths composes that box with the part's own matrix.
        /// </summary>
        public DesignMatrix4x4 BrushLocalMatrix { get; protected set; }
        /// <summary>
        /// Half the outermost stroke width, since a stroke is centred on the outline: the last
        /// extra stroke width if any exist, otherwise StrokeWidth. ExtStrokeWidth {4, 10} gives 5;
        /// with no extras and StrokeWidth 6 it gives 3.
        /// </summary>
        public double TotalStrokeWidth {
            get {
                if (ExtStrokeWidth.Length != 0) {
                    return ExtStrokeWidth[ExtStrokeWidth.Length - 1] / 2.0;
                }
                return StrokeWidth / 2.0;
            }
        }
        /// <summary>
        /// Current time inside the normal stage; the render paths and SetDelayTime overwrite it
        /// with each part's delayed value.
        /// </summary>
        protected override long ActiveNormalTime { get; set; }
        /// <summary>
        /// Constant true, so DoRenderBody never takes the texture-based edge-first path while
        /// MyStatus is Preview.
        /// </summary>
        public static bool PreviewSimple { get { return true; } }
        /// <summary>
        /// Called by RenderPreOperation once both stage clocks match CurrentTime.
        /// </summary>
        protected abstract void RenderPreOperationBody(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, Point parentoffset);
        /// <summary>
        /// Subclasses report the horizontal extent of parts begin to begin + count - 1; horizontal
        /// text uses it as the line box width when building BrushLocalMatrix.
        /// </summary>
        protected abstract double GetHorzSize(int index, int count);
        /// <summary>
        /// Vertical extent of the same run of parts; vertical text uses it as the line box height
        /// for BrushLocalMatrix.
        /// </summary>
        protected abstract double GetVertSize(int index, int count);
        /// <summary>
        /// True when the whole text animates as one block; then delays are zero and per-part
        /// shaders are skipped, because DoRender applies the shader over the whole block instead.
        /// </summary>
        protected virtual bool IsAnimationTypeAll { get { return AnimationType == TextAnimationType.All; } }
        /// <summary>
        /// Per-part shaders run only when a pixel shader effect is present and the animation is not
        /// whole-block.
        /// </summary>
        protected virtual bool InnerUsePixelShader { get { return !IsPixelShaderEffect ? false : !IsAnimationTypeAll; } }
        /// <summary>
        /// Whole-block animation yields Skip so the per-part paths draw without a shader; otherwise
        /// the render paths read the current shader result after each part's clocks are set.
        /// </summary>
        protected virtual ShaderResult InnerShaderResult { get { return !IsAnimationTypeAll ? GetShaderReseult() : ShaderResult.Skip; } }

        /// <summary>
        /// ExtPathBrushes starts as an empty array so SetExtPathBrushes and GetBrushCount can read
        /// its Length before any brush is set; the null prev and post indexes make the first
        /// RenderPreOperation build them.
        /// </summary>
        public TextFormatterControlBase() {
            ExtPathBrushes = new ResourceBase[0];
            PrevActionIndex = null;
            PostActionIndex = null;
        }

        /// <summary>
        /// Releases the brush copies this control owns and any stocked resources. ExtPathBrushes is
        /// null afterwards, so SetExtPathBrushes, GetBrush and GetBrushCount must not be called
        /// after disposal.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (disposing) {
                if (FaceBrush != null) {
                    FaceBrush.Dispose();
                    FaceBrush = null;
                }
                if (PathBrush != null) {
                    PathBrush.Dispose();
                    PathBrush = null;
                }
                if (ExtPathBrushes != null) {
                    foreach (var ext in ExtPathBrushes) {
                        if (ext != null) {
                            ext.Dispose();
                        }
                    }
                    ExtPathBrushes = null;
                }
                ReleaseStockBrush();
            }
        }

        /// <summary>
        /// Syncs both stage clocks with CurrentTime before the subclass body runs, then builds the
        /// delay index arrays on first use, because the render paths index them per part without a
        /// null check.
        /// </summary>
        public void RenderPreOperation(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, Point parentoffset) {
            AnimationTime = StageSelect(CurrentTime);
            ActiveNormalTime = GetNormalStageTime(CurrentTime);
            RenderPreOperationBody(rendertarget, matrix, parentoffset);
            if (PrevActionIndex == null || PostActionIndex == null) {
                RecalcDelayIndex();
            }
        }
        /// <summary>
        /// Keeps the control at unit size, the same value DoRenderBody gives RenderWidth and
        /// RenderHeight. The effect, matrix and animation properties are bound with an explicit
        /// name; the stage, pickup, delay, pitch and inner-window properties are bound under their
        /// own names.
        /// </summary>
        protected override void DataBinding() {
            base.DataBinding();
            this.Width = this.Height = 1;
            this.DoBind(ActiveProperty);
            this.DoBind(PixelShaderEffectsProperty, "ActiveEffects");
            this.DoBind(MatrixsProperty, "ActiveMatrixs");
            this.DoBind(AnimationsProperty, "ActiveAnimations");

            this.DoBind(PrevTypeProperty);
            this.DoBind(PrevLineTypeProperty);
            this.DoBind(PrevDelayTypeProperty);
            this.DoBind(PrevDelayParamProperty);
            this.DoBind(PostTypeProperty);
            this.DoBind(PostLineTypeProperty);
            this.DoBind(PostDelayTypeProperty);
            this.DoBind(PostDelayParamProperty);
            this.DoBind(WordPitchHorzProperty);
            this.DoBind(WordPitchVertProperty);

            this.DoBind(AnimationTypeProperty);
            this.DoBind(PickupTypeProperty);
            this.DoBind(LinePickupTypeProperty);
            this.DoBind(DelayTypeProperty);
            this.DoBind(DelayParamProperty);
            this.DoBind(InnerAnimationBeginPositionProperty);
            this.DoBind(InnerAnimationDurationProperty);
        }

        /// <summary>
        /// A change to any property whose metadata is flagged AffectsRender runs DoUpdateCache.
        /// That covers every dependency property registered in this class except WordRenderInfo,
        /// and inherited properties are checked the same way.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);
            var meta = e.Property.GetMetadata(this) as FrameworkPropertyMetadata;
            if (meta != null && meta.AffectsRender) {
                DoUpdateCache();
            }
        }

        /// <summary>
        /// Align edges give the parent block relative to ParentOffset: ParentRect (30, 40, 200, 50)
        /// with ParentOffset (10, 10) gives left 20, top 30, right 220 and bottom 80.
        /// </summary>
        public override double AlignLeft { get { return ParentRect.X - ParentOffset.X; } }
        public override double AlignTop { get { return ParentRect.Y - ParentOffset.Y; } }
        public override double AlignRight { get { return AlignLeft + ParentRect.Width; } }
        public override double AlignBottom { get { return AlignTop + ParentRect.Height; } }

        /// <summary>
        /// Basic edges shift RenderArea by ParentOffset, so in letter animation they follow the
        /// part last passed to SetRenderWordRect.
        /// </summary>
        public override double BasicLeft { get { return ParentOffset.X + RenderArea.Left; } }
        public override double BasicRight { get { return ParentOffset.X + RenderArea.Right; } }
        public override double BasicTop { get { return ParentOffset.Y + RenderArea.Top; } }
        public override double BasicBottom { get { return ParentOffset.Y + RenderArea.Bottom; } }

        /// <summary>
        /// Block edges are ParentRect's own edges, with no offset applied.
        /// </summary>
        public double BlockLeft { get { return ParentRect.Left; } }
        public double BlockRight { get { return ParentRect.Right; } }
        public double BlockTop { get { return ParentRect.Top; } }
        public double BlockBottom { get { return ParentRect.Bottom; } }

        /// <summary>
        /// Size of a word, never below 1: a CalcSize of 0.7 gives 1, and 1.4 gives 1.4.
        /// CheckVisible uses it as the space available before shader margins are added.
        /// </summary>
        protected double CalcBaseSize(WordPartDesignInfo word) {
            double baseminus = 0;

            return Math.Max(word.CalcSize(), 1) + baseminus;
        }

        /// <summary>
        /// Adds room for shader effects on both sides by taking the largest side margin
        /// ShaderNeedsArea reports for a unit area and doubling it. Margins top 0.1, bottom 0.05,
        /// left 0.2 and right 0 with basescale 1.2 give 1.2 + 0.2 * 2 = 1.6.
        /// </summary>
        protected double CalcWordScale(double basescale) {
            Thickness margin = ShaderNeedsArea(szNorm);
            double margintick = Math.Max(margin.Top, margin.Bottom);
            margintick = Math.Max(margintick, margin.Left);
            margintick = Math.Max(margintick, margin.Right);
            return basescale + margintick * 2;
        }

        /// <summary>
        /// Maps every part's polygon and matrix from rcBase to rcCached: move rcBase's origin to
        /// zero, scale by the width and height ratios, then move to rcCached's origin. rcBase (10,
        /// 20, 100, 50) and rcCached (0, 0, 200, 100) give scale 2 by 2, so point (60, 45) becomes
        /// (50, 25), then (100, 50). Each part is also marked visible.
        /// </summary>
        public void RepositionCachedRect(Rect rcBase, Rect rcCached) {
            double wscale = rcCached.Width / rcBase.Width;
            double hscale = rcCached.Height / rcBase.Height;
            foreach (var cp in WordParts) {
                var newmatrix = new DesignMatrix4x4();
                PolyCalculator.Offset(cp.Poly, -rcBase.Left, -rcBase.Top, 0);
                PolyCalculator.Scale(cp.Poly, wscale, hscale, 1);
                PolyCalculator.Offset(cp.Poly, rcCached.Left, rcCached.Top, 0);

                // The matrix is transformed on a copy and copied back, so MyMatrix gets the same
                // three steps as the polygon.
                newmatrix.Copy(cp.MyMatrix);
                MatrixCalculator.MatrixTranslation(newmatrix, -rcBase.Left, -rcBase.Top, 0);
                MatrixCalculator.MatrixScaling(newmatrix, wscale, hscale, 1);
                MatrixCalculator.MatrixTranslation(newmatrix, rcCached.Left, rcCached.Top, 0);
                cp.MyMatrix.Copy(newmatrix);
                cp.IsVisible = true;
            }
        }
        /// <summary>
        /// Lays out every part for the current time and returns true if at least one is visible; it
        /// returns false when inactive or when WordParts is empty. The render paths skip any part
        /// whose IsVisible flag this method cleared.
        /// </summary>
        public virtual bool CheckVisible(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix) {
            bool ret = false;
            if (!Active) {
                return false;
            }
            var aspectmatrix = new DesignMatrix4x4();
            // Aspect matrix: x is scaled by FontSize times the logical aspect, y by FontSize, then
            // x is divided by the target's aspect ratio before the caller's matrix is applied.
            // FontSize 0.1, logical aspect 1 and a 16:9 target give x scale 0.05625 and y scale
            // 0.1.
            MatrixCalculator.MatrixScaling(aspectmatrix, FontSize * CalcLogicalAspect(), FontSize, 1);
            MatrixCalculator.MatrixScaling(aspectmatrix, 1.0 / rendertarget.GetAspectRatio(), 1, 1);
            MatrixCalculator.Mul(aspectmatrix, matrix);

            Rect displayarea = new Rect(0, 0, 1, 1);
            int setindex = 0;
            foreach (var word in WordParts) {
                // Puts this part's delayed times into the clocks before SetRenderPoly lays it out.
                // setindex counts every part, non-characters included, so it matches the part's
                // index in the action arrays.
                SetDelayTime(setindex++);
                //base size == available size for scale
                //word scale == total size of word
                double basescale = CalcBaseSize(word);
                double wordscale = CalcWordScale(basescale);
                word.SetRenderPoly(rendertarget, aspectmatrix, wordscale);
                // A zero-width part is hidden without testing its polygon; any other part is
                // visible when its polygon passes IsPolyInRect against the unit display area.
                if (word.WordWidth != 0) {
                    word.IsVisible = word.Poly.IsPolyInRect(displayarea);
                } else {
                    word.IsVisible = false;
                }
                if (word.IsVisible) {
                    ret = true;
                }
            }
            return ret;
        }


        /// <summary>
        /// Returns the per-slot delay d and time ratio r for the prev or post stage. Whole-block
        /// animation, the normal stage and fewer than two targets give (0, 0), which
        /// GetAnimationTime treats as no stagger.
        /// </summary>
        protected virtual DelayAndRatio GetDelayAndRatio(int targetcount) {
            if (IsAnimationTypeAll) {
                return new DelayAndRatio(0, 0);
            }

            if (CurrentStage == PlayStage.Normal || targetcount < 2) {
                return new DelayAndRatio(0, 0);
            }
            double delayparam;
            TextDelayType delaytype;

            if (CurrentStage == PlayStage.Post) {
                delayparam = PostDelayParam;
                delaytype = PostDelayType;
            } else {
                delayparam = PrevDelayParam;
                delaytype = PrevDelayType;
            }

            double r;
            long d;
            // NoOverwrap gives each target an equal slice: d = AnimationDuration / n, and r = n /
            // delayparam, or r = 0 when delayparam is 0. AnimationDuration 1000, n = 4 and
            // delayparam 1 give d = 250 and r = 4, so each target reaches 1000 within its own 250.
            if (delaytype == TextDelayType.NoOverwrap) {
                d = AnimationDuration / targetcount;
                if (delayparam == 0) {
                    r = 0;
                } else {
                    r = (targetcount) / delayparam;
                }
            } else {
                // The delay parameter p moves from one-after-another to all-at-once: a = 1 / (n -
                // n*p + p), d = AnimationDuration * (1 - a) / (n - 1), r = 1 / a. With 1000 and n
                // = 4: p = 0 gives d = 250, r = 4; p = 0.5 gives d = 200, r = 2.5; p = 1 gives d =
                // 0, r = 1. In each case the last target ends at 1000.
                double a;
                a = (1 / (targetcount - (targetcount * delayparam) + delayparam));
                d = (long)((AnimationDuration * (1 - a)) / (targetcount - 1));
                r = 1 / a;
            }
            return new DelayAndRatio(d, r);
        }

        /// <summary>
        /// Same formulas as GetDelayAndRatio, but driven by DelayType and DelayParam for the normal
        /// stage. Outside the normal stage it staggers only when IncludeAction is set; otherwise,
        /// and for whole-block animation or fewer than two targets, it returns (0, 0).
        /// </summary>
        protected virtual DelayAndRatio GetDelayAndRatioNormalArea(int targetcount) {
            if (IsAnimationTypeAll) {
                return new DelayAndRatio(0, 0);
            }

            if (targetcount < 2) {
                return new DelayAndRatio(0, 0);
            }
            if (!IncludeAction && CurrentStage != PlayStage.Normal) {
                return new DelayAndRatio(0, 0);
            }
            double delayparam;
            TextDelayType delaytype;

            delayparam = DelayParam;
            delaytype = DelayType;

            double r;
            long d;
            if (delaytype == TextDelayType.NoOverwrap) {
                d = AnimationDuration / targetcount;
                if (delayparam == 0) {
                    r = 0;
                } else {
                    r = (targetcount) / delayparam;
                }
            } else {
                double a;
                a = (1 / (targetcount - (targetcount * delayparam) + delayparam));
                d = (long)((AnimationDuration * (1 - a)) / (targetcount - 1));
                r = 1 / a;
            }
            return new DelayAndRatio(d, r);
        }


        /// <summary>
        /// Maps the control's time to time inside the normal stage. With the default inner window
        /// (begin 0, length 1) and IncludeAction set, time passes through unchanged. Without
        /// IncludeAction it is clipped to the stretch between the prev and post sections: Duration
        /// 5000 with prev and post of 1000 maps 500 to 0, 2500 to 1500, and 4500 to
        /// ContentsDuration.
        /// </summary>
        protected virtual long GetNormalStageTime(long time) {
            long prevtmieitem = PrevDurationTime;
            long posttimeitem = PostDurationTime;

            if (InnerAnimationBeginPosition == 0 && InnerAnimationDuration == 1) {
                if (IncludeAction) {
                    return time;
                }
                if (prevtmieitem > 0 && time < prevtmieitem) {
                    return 0;
                }
                if (posttimeitem > 0 && time - (Duration - posttimeitem) > 0) {
                    return ContentsDuration;
                }
                return time - prevtmieitem;
            }
            // With a custom inner window the time becomes a fraction, is clipped to begin through
            // begin + length, and is stretched back over the whole length. IncludeAction, Duration
            // 4000, begin 0.25 and length 0.5: time 2000 gives 0.5, then 0.25, then 0.5, returning
            // 2000; time 500 returns 0, and time 3500 returns Duration.
            double timeratio;
            if (IncludeAction) {
                timeratio = (double)time / Duration;
                if (timeratio < InnerAnimationBeginPosition) {
                    return 0;
                }
                timeratio -= InnerAnimationBeginPosition;
                if (timeratio > InnerAnimationDuration) {
                    return Duration;
                }
                timeratio /= InnerAnimationDuration;
                return (long)(Duration * timeratio);
            } else { 
                // Without IncludeAction, the prev and post sections are cut off first as above,
                // and the fraction is then taken of ContentsDuration after subtracting the prev
                // section.
                if (prevtmieitem > 0 && time < prevtmieitem) {
                    return 0;
                }
                if (posttimeitem > 0 && time - (Duration - posttimeitem) > 0) {
                    return ContentsDuration;
                }
                time -= prevtmieitem;
                timeratio = (double)time / (double)ContentsDuration;
                if (timeratio < InnerAnimationBeginPosition) {
                    return 0;
                }
                timeratio -= InnerAnimationBeginPosition;
                if (timeratio > InnerAnimationDuration) {
                    return ContentsDuration;
                }
                timeratio /= InnerAnimationDuration;
                return (long)(ContentsDuration * timeratio);
            }
        }

        /// <summary>
        /// Counts the parts with IsChar set. This count is n in the delay formulas and one more
        /// than the top slot for backward pickup, since non-character parts get no slot of their
        /// own.
        /// </summary>
        protected int GetAnimationTargetCount(List<WordPartDesignInfo> list) {
            int retCount = 0;
            foreach (var winfo in list) {
                if (winfo.IsChar) {
                    ++retCount;
                }
            }
            return retCount;
        }
        /// <summary>
        /// Replaces the face brush copy: disposes the old one, creates a resource of the kind the
        /// parent's brush targets, initializes it from the parent's brush and makes this control
        /// its Parent. With no parent face brush the copy stays null, and GetBrush(0) then carries
        /// a null brush that the render paths skip. A CommonException is reported, not rethrown.
        /// </summary>
        public void SetFaceBrush() {
            if (FaceBrush != null) {
                FaceBrush.Dispose();
                FaceBrush = null;
            }
            if (ParentTextControl.FaceBrush == null) {
                return;
            }
            try {
                FaceBrush = ObjectCreator.CreateResource(ParentTextControl.FaceBrush.TargetControl);
                FaceBrush.Initialize(ParentTextControl.FaceBrush);
                FaceBrush.Parent = this;
            }
            catch (CommonException ce) {
                ce.Report();
            }
        }
        /// <summary>
        /// Same steps as SetFaceBrush for the outline brush, which GetBrush returns as layer 1.
        /// </summary>
        public void SetPathBrush() {
            if (PathBrush != null) {
                PathBrush.Dispose();
                PathBrush = null;
            }
            if (ParentTextControl.PathBrush == null) {
                return;
            }
            try {
                PathBrush = ObjectCreator.CreateResource(ParentTextControl.PathBrush.TargetControl);
                PathBrush.Initialize(ParentTextControl.PathBrush);
                PathBrush.Parent = this;
            }
            catch (CommonException ce) {
                ce.Report();
            }
        }
        /// <summary>
        /// Disposes the old extra brushes and rebuilds the array at the parent's count. An entry
        /// whose creation throws CommonException is reported and left null. GetBrushCount counts
        /// extra layers only when this array's length equals ExtStrokeWidth's length.
        /// </summary>
        public void SetExtPathBrushes() {
            foreach (var brush in ExtPathBrushes) {
                if (brush != null) {
                    brush.Dispose();
                }
            }
            ExtPathBrushes = new ResourceBase[ParentTextControl.ExtPathBrushes.Count];
            for (int i = 0; i < ParentTextControl.ExtPathBrushes.Count; ++i) {
                try {
                    ResourceBase brush = ObjectCreator.CreateResource(ParentTextControl.ExtPathBrushes[i].TargetControl);
                    brush.Initialize(ParentTextControl.ExtPathBrushes[i]);
                    brush.Parent = this;
                    ExtPathBrushes[i] = brush;
                }
                catch (CommonException ce) {
                    ce.Report();
                }
            }
        }
        /// <summary>
        /// RecalcDelayIndex sizes the index arrays from WordParts, so it has to run again whenever
        /// the parts change.
        /// </summary>
        public virtual void UpdateText() {
            RecalcDelayIndex();
        }


        /// <summary>
        /// Shuffles slot values among character parts. Each of the loop draws reads gen.IntValue as
        /// an index t and, when WordParts[t] is a character, swaps array[t] with the entry of the
        /// first character part. Non-character entries keep their values, and with no character
        /// parts nothing is swapped. Every IntValue must be a valid index into WordParts.
        /// </summary>
        protected void ReorderIndex(int[] array, SolidRandomGenerator gen, int loop) {
            int first = 0;
            for (int i = 0; i < WordParts.Count; ++i) {
                if (WordParts[i].IsChar) {
                    first = i;
                    break;
                }
            }
            for (int i = 0; i < loop; ++i) {
                int t = gen.IntValue;
                if (WordParts[t].IsChar) {
                    int tmp = array[t];
                    array[t] = array[first];
                    array[first] = tmp;
                }
            }
        }
        
        /// <summary>
        /// Rebuilds all three action index arrays at the length of WordParts; empty text leaves
        /// them as empty arrays. The prev and post passes draw from one generator instance built
        /// from RandKey and the part count, and the normal slots are simply in part order.
        /// </summary>
        protected virtual void RecalcDelayIndex() {
            if (WordParts == null) {
                return;
            }
            int count = WordParts.Count;
            PrevActionIndex = new int[count];
            PostActionIndex = new int[count];
            NormalActionIndex = new int[count];
            if (count == 0) {
                return;
            }
            SolidRandomGenerator gen = new SolidRandomGenerator(RandKey, count);
            RecalcPrevDelayIndex(gen);
            RecalcPostDelayIndex(gen);
            for (int i = 0; i < count; ++i) {
                NormalActionIndex[i] = i;
            }
        }

        /// <summary>
        /// In letter animation, RenderArea becomes the part's box: its offset as position,
        /// DefaultWordBearing as width and WordHeight as height. Other animation types leave
        /// RenderArea unchanged, so the Basic edges keep their earlier values.
        /// </summary>
        protected void SetRenderWordRect(WordPartDesignInfo part) {
            if (AnimationType == TextAnimationType.Letter) {
                RenderArea.X = part.OffsetX;
                RenderArea.Y = part.OffsetY;
                RenderArea.Width = part.DefaultWordBearing;
                RenderArea.Height = part.WordHeight;
            }
        }

        /// <summary>
        /// Entry point for drawing. Whole-block animation with a transparent shader result draws
        /// nothing. With an effective shader it renders the whole body off-screen and applies the
        /// shader once over the text's bounds. Every other case draws straight to the target.
        /// </summary>
        public override void DoRender(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix) {
            AnimationTime = StageSelect(CurrentTime);
            ActiveNormalTime = GetNormalStageTime(CurrentTime);

            ShaderResult shaderresult = GetShaderReseult();
            if (IsAnimationTypeAll && ShaderResultCalc.IsShaderTransparent(shaderresult)) {
                return;
            }
            else if (IsAnimationTypeAll && ShaderResultCalc.IsShaderEffective(shaderresult)) {                
                // The first rect from CalcValidArea bounds the block; when it is empty or has no
                // width or height, nothing is drawn.
                var rectarray = TextControl.CalcValidArea(WordParts);
                if (!rectarray[0].IsEmpty && rectarray[0].Width > 0 && rectarray[0].Height > 0) {
                    using (var cache = new DesignTexture())
                    using (var cachert = new CD2DRenderTarget()) {
                        var size = rendertarget.GetSize();
                        // Off-screen texture at the target's pixel size, cleared to transparent so
                        // the block shader reads only this text.
                        cache.CreateTexture(D3DTextureType.A8R8G8B8, (int)size.Width, (int)size.Height);
                        cachert.CreateRenderTarget(cache);
                        cachert.ClearScreen(new DesignColor() { Red = 0, Green = 0, Blue = 0, Alpha = 0 });
                        cachert.FlushRenderTarget();
                        DoRenderBody(cachert, matrix);
                        // DoRenderBody leaves the clocks at the last part's delayed time, so they
                        // are reset to the stage time before the block shader runs.
                        AnimationTime = StageSelect(CurrentTime);
                        ActiveNormalTime = GetNormalStageTime(CurrentTime);
                        var aspectmatrix = new DesignMatrix4x4();
                        // eachpixsize is the font height scaled by the matrix's vertical scale and
                        // the canvas's rendering scale; eachpixsize_w rescales it by height over
                        // width. On a 1920 by 1080 target, eachpixsize 0.1 gives 0.1 / 1920 * 1080
                        // = 0.05625.
                        double eachpixsize = FontSize * MatrixCalculator.CalcScaleVert(matrix);
                        Size scale = ParentCanvas.GetRenderingScale();
                        eachpixsize = eachpixsize * scale.Height;
                        double eachpixsize_w = (eachpixsize / size.Width) * size.Height;
                        // The text bounds are grown by the margin the shader reports it needs and
                        // then normalized; a resulting empty or zero-sized area skips the shader
                        // pass.
                        Thickness margin = ShaderNeedsArea(size, eachpixsize_w, eachpixsize);
                        Rect expanded = RectCalculator.CalcRect(rectarray[0], margin);
                        Rect normalized = RectCalculator.NormalizeRect(expanded);
                        // Block matrix: scales to FormatterRenderWidth and FormatterRenderHeight,
                        // offsets by the FormatterRender left and top values, applies the caller's
                        // matrix and reduces the result to 2D for the shader pass.
                        DesignMatrix4x4 newmatrix = new DesignMatrix4x4();
                        MatrixCalculator.MatrixScaling(newmatrix, FormatterRenderWidth, FormatterRenderHeight, 1);
                        MatrixCalculator.MatrixTranslation(newmatrix, FormatterRenderLeftOffset, FormatterRenderTopOffset, 0);
                        MatrixCalculator.Mul(newmatrix, matrix);
                        newmatrix = MatrixCalculator.RevTo2DMatrix(newmatrix);
                        if (!normalized.IsEmpty && normalized.Width > 0 && normalized.Height > 0) {
                            DoStagingPixelShader(rendertarget, cache, normalized, normalized, aspectmatrix, eachpixsize_w, eachpixsize, true, true, newmatrix);
                        }
                    }
                }
            } else {
                DoRenderBody(rendertarget, matrix);
            }
        }
        /// <summary>
        /// Validates its inputs, sets RenderMatrix and picks a drawing path. An inactive control
        /// draws nothing; a null target or matrix throws PhotoMovieException.
        /// </summary>
        protected virtual void DoRenderBody(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix) {
            if (!Active) {
                return;
            }
            if (rendertarget == null) {
                throw new PhotoMovieException(BasicErrorCode.ArgumentNull, "rendertarget", this.GetType());
            }
            if (matrix == null) {
                throw new PhotoMovieException(BasicErrorCode.ArgumentNull, "matrix", this.GetType());
            }

            // Same aspect matrix as CheckVisible, so parts are drawn where their polygons were
            // tested.
            var aspectmatrix = new DesignMatrix4x4();
            MatrixCalculator.MatrixScaling(aspectmatrix, FontSize * CalcLogicalAspect(), FontSize, 1);
            MatrixCalculator.MatrixScaling(aspectmatrix, 1.0 / rendertarget.GetAspectRatio(), 1, 1);
            MatrixCalculator.Mul(aspectmatrix, matrix);

            // RenderMatrix combines the aspect matrix, this control's own matrix and the first
            // part's offset.
            var newpossmatrix = new DesignMatrix4x4();
            newpossmatrix.Copy(aspectmatrix);
            RenderWidth = RenderHeight = 1;
            MatrixCalculator.Mul(newpossmatrix, GetMyMatrix(rendertarget)); //MyMatrix
            if (WordParts != null) {
                MatrixCalculator.MatrixTranslation(newpossmatrix, WordParts[0].OffsetX, WordParts[0].OffsetY, 0); //parent/block
            }
            RenderMatrix = newpossmatrix;

            // For edge-first or non-letter animation without per-part shaders, simple or
            // non-letter text goes to TinyEdgeFirst. When a per-part shader is in use or letter
            // text is not simple, the texture-based EdgeFirst path runs unless previewing; preview
            // falls through. Simple text then uses TinyEffectFirst when any per-part or face
            // shader is present, else DirectEffectFirst; all other cases use EffectFirst.
            if (EdgeFirst || AnimationType != TextAnimationType.Letter) {
                if (!InnerUsePixelShader && (IsSimple || AnimationType != TextAnimationType.Letter)) {
                    DoRenderBodyTinyEdgeFirst(rendertarget, aspectmatrix, 0, WordParts.Count);
                    return;
                }
                if (MyStatus != PlayStatus.Preview || !PreviewSimple) {
                    //Pixel shaders must be surface render
                    DoRenderBodyEdgeFirst(rendertarget, aspectmatrix, 0, WordParts.Count);
                    return;
                }
            }

            if (IsSimple) {
                if (InnerUsePixelShader || IsShaderEffects(FacePixelShaders)) {
                    //has pixel shader to face. simple render method
                    DoRenderBodyTinyEffectFirst(rendertarget, aspectmatrix, 0, WordParts.Count);
                } else {
                    //default render method.
                    DoRenderBodyDirectEffectFirst(rendertarget, aspectmatrix, 0, WordParts.Count);
                }
                return;
            } 
            //normal render method
            DoRenderBodyEffectFirst(rendertarget, aspectmatrix, 0, WordParts.Count);
        }

        /// <summary>
        /// Letter-major compositing: each visible part is drawn layer by layer into its own square
        /// textures, combined, optionally shaded, and blitted onto the target at the part's
        /// polygon. Delay parameters and stage times are captured once up front, because the loop
        /// overwrites the clock properties for each part.
        /// </summary>
        protected virtual void DoRenderBodyEffectFirst(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, int begin, int count) {
            DesignTexture texsurf = null;
            CD2DRenderTarget rt = null;
            CD2DRenderTarget rtpath = null;
            CD2DRenderTarget rtstroke = null;
            CD2DResource target = null;
            CD2DSolidBrush alpha = null;
            // A negative start, an empty count or a range past the end of WordParts draws nothing.
            if (begin < 0 || count <= 0 || begin + count > WordParts.Count) {
                return;
            }
            MatrixCalculator.Mul(matrix, GetRenderMatrix(this, rendertarget) );

            Size size;
            TextureBltPixelShader pixelshader = null;
            try {
                var alphaarea = new Rect(0, 0, 1, 1);
                var initcolor = new DesignColor() { Red = 0, Green = 0, Blue = 0, Alpha = 0 };
                pixelshader = TextureBltPixelShader.Create();
                var localmatrix = new DesignMatrix4x4();
                DelayAndRatio allrenderparam = GetDelayAndRatio(GetAnimationTargetCount(WordParts));
                DelayAndRatio normalrenderparam = GetDelayAndRatioNormalArea(GetAnimationTargetCount(WordParts));
                long capturedtime = StageSelect(CurrentTime);
                long capturednormaltime = GetNormalStageTime(CurrentTime);
                alpha = rendertarget.CreateD2DSolidBrush(new DesignColor() { Red = 1, Green = 1, Blue = 1, Alpha = 1 });
                double strokewidth = 0;
                ResourceBase tmpbrush = null;
                var alphamask = new CD3DSquarePoly();
                alphamask.Normalize();
                // Delay slots for the current stage; entry realindex is the part's position in the
                // play order.
                var delayindexarray = GetActionIndexArray();
                // Pending 2D drawing is flushed before the target's texture is attached for the
                // shader blits below.
                rendertarget.FlushRenderTarget();
                texsurf = new DesignTexture();
                texsurf.Attach(D3DTextureType.A8R8G8B8, rendertarget.TargetTexture);
                size = texsurf.GetSize();
                rt = new CD2DRenderTarget();
                rtpath = new CD2DRenderTarget();
                rtstroke = new CD2DRenderTarget();
                double renderareaheight = GetVertSize(begin, count);
                double renderareawidth = GetHorzSize(begin, count);
                for (int i = 0; i < count; ++i) {
                    int realindex = begin + i;
                    var part = WordParts[realindex];
                    int delayindex = delayindexarray[realindex];
                    if (!part.IsVisible) {
                        continue;
                    }
                    if (part.Geometry.Resource == IntPtr.Zero) {
                        continue;
                    }
                    ShaderResult shaderresult = ShaderResult.Skip;
                    // The part's delayed times must be set before InnerShaderResult is read, so a
                    // part whose shader is fully transparent at its own time is skipped.
                    AnimationTime = GetAnimationTime(capturedtime, allrenderparam, delayindex, realindex);
                    ActiveNormalTime = GetAnimationTime(capturednormaltime, normalrenderparam, delayindex, realindex);
                    shaderresult = InnerShaderResult;
                    //if transparent
                    if (ShaderResultCalc.IsShaderTransparent(shaderresult)) {
                        continue;
                    }
                    using (var cache2d = new DesignTexture())
                    using (var cachepath = new DesignTexture())
                    using (var cachestroke = new DesignTexture()) {
                        // RenderScale sizes the square region drawn for the part; its on-screen
                        // pixel size sets the texture side, clamped to 1024. Parts needing 3
                        // pixels or fewer are skipped.
                        double geomscale = part.RenderScale;
                        var geometryrect = new Rect(0, 0, geomscale, geomscale);
                        size = rendertarget.GetRenderingSize(geometryrect, matrix); //length per pix
                        int targetsize = (int)Math.Max(size.Width, size.Height);
                        //limit texture size
                        if (targetsize > _maxtexturesize) {
                            targetsize = _maxtexturesize;
                        }
                        if (targetsize <= 3) {
                            continue;
                        }
                        //geometry rendering
                        var geommatrix = new DesignMatrix4x4();
                        // geomratio shrinks the region to fit the texture, and gecachemargin
                        // centres the glyph box. RenderScale 2 gives geomratio 0.5, gescache 0.5
                        // and gecachemargin 0.25, so the glyph box takes the middle half of the
                        // texture with a quarter on each side.
                        double geomratio = (1.0 / (geomscale - 0));
                        MatrixCalculator.MatrixScaling(geommatrix, geomratio, geomratio, 1);
                        double geomscache = geomratio;

                        double gescachemargin = geomratio;
                        double gescache = (geomscale - 1) / 2;
                        double gecachemargin = (1.0 - geomratio) / 2;

                        cache2d.CreateTexture(D3DTextureType.A8R8G8B8, targetsize, targetsize);
                        cachepath.CreateTexture(D3DTextureType.A8R8G8B8, targetsize, targetsize);
                        cachestroke.CreateTexture(D3DTextureType.A8R8G8B8, targetsize, targetsize);
                        //draw intermediate result
                        rt.CreateRenderTarget(cache2d);
                        rtpath.CreateRenderTarget(cachepath);
                        rtstroke.CreateRenderTarget(cachestroke);
                        var newmylocalmatrix = new DesignMatrix4x4();
                        // Brush mapping: letter brushing fits the brush to this glyph's box.
                        // Otherwise the brush spans the line box, using the line height for
                        // vertical text and the line width for horizontal text, shifted back by
                        // the part's fix offset.
                        if (BrushingType == TextBrushingType.Letter) {
                            MatrixCalculator.MatrixScaling(newmylocalmatrix, part.WordWidth * geomratio, part.WordHeight * geomratio, 1);
                            MatrixCalculator.MatrixTranslation(newmylocalmatrix, gecachemargin + (part.PrevBearing * geomratio), gecachemargin + (part.TopPosition * geomratio), 0);
                        } else if (Vertical) {
                            MatrixCalculator.MatrixScaling(newmylocalmatrix, part.VertWordRenderingWidth * geomratio, renderareaheight * geomratio, 1); //line height
                            //reset position
                            MatrixCalculator.MatrixTranslation(newmylocalmatrix, gecachemargin - part.FixOffsetX * geomratio, gecachemargin - part.FixOffsetY * geomratio, 0); //line base left position
                        } else {
                            MatrixCalculator.MatrixScaling(newmylocalmatrix, renderareawidth * geomratio, part.WordHeight * geomratio, 1); //line height
                            //reset position
                            MatrixCalculator.MatrixTranslation(newmylocalmatrix, gecachemargin + (part.PrevBearing - part.FixOffsetX) * geomratio, gecachemargin + part.FixOffsetY * geomratio, 0); //line base left position
                        }
                        BrushLocalMatrix = newmylocalmatrix;
                        SetRenderWordRect(part);
                        AnimationTime = GetAnimationTime(capturedtime, allrenderparam, delayindex, realindex);
                        ActiveNormalTime = GetAnimationTime(capturednormaltime, normalrenderparam, delayindex, realindex);

                        // cachestroke gathers the finished layers and cachepath holds the
                        // silhouette of the previous layer; both start transparent for each part.
                        rtstroke.ClearScreen(initcolor);
                        rtstroke.FlushRenderTarget();
                        rtpath.ClearScreen(initcolor);
                        rtpath.FlushRenderTarget();
                        // Layers run face first (loop 0), then outline and extra strokes, until
                        // GetBrush returns null. Layer 0 fills the glyph and later layers only
                        // stroke it. Because the loop stops at the first null, a zero StrokeWidth
                        // also leaves out every extra stroke.
                        for (int loop = 0; ; ++loop) {
                            try {
                                FillBrushParam brushparam = GetBrush(loop);
                                if (brushparam == null) {
                                    break;
                                }
                                strokewidth = brushparam.StrokeWidth;
                                tmpbrush = brushparam.TargetBrush;
                                if (tmpbrush != null) {
                                    rt.ClearScreen(initcolor);
                                    target = tmpbrush.GetResource(rt, AnimationTime);
                                    if (loop == 0) {
                                        rt.DrawPathGeometry(gescache, gescache, strokewidth, geommatrix, part.Geometry, target, null);
                                    } else { 
                                        rt.DrawPathGeometry(gescache, gescache, strokewidth, geommatrix, part.Geometry, null, target);
                                    }
                                    rt.FlushRenderTarget();
                                    // Face shaders apply only to the face layer, and their output
                                    // in tmpcache is added in place of cache2d.
                                    if (loop == 0 && IsShaderEffects(FacePixelShaders)) {
                                        using (var tmpcache = new DesignTexture()) {
                                            tmpcache.CreateTexture(D3DTextureType.A8R8G8B8, targetsize, targetsize);
                                            base.DoPixelShader(FacePixelShaders, tmpcache, cache2d, alphaarea, alphaarea, localmatrix, gescachemargin, geomscache, false, false, null);
                                            // The layer is added into cachestroke through the mask
                                            // in cachepath, which still holds the previous layer's
                                            // silhouette (nothing for the face).
                                            pixelshader.RenderMaskAdd(tmpcache, cachestroke, cachepath, alphamask);
                                        }
                                    } else {
                                        pixelshader.RenderMaskAdd(cache2d, cachestroke, cachepath, alphamask);
                                    }
                                }
                                // This layer's silhouette is drawn in opaque white to become the
                                // mask for the next layer; stroke layers also include the fill, so
                                // the mask covers the whole glyph.
                                rtpath.ClearScreen(initcolor);
                                if (loop == 0) {
                                    rtpath.DrawPathGeometry(gescache, gescache, strokewidth, geommatrix, part.Geometry, alpha, null);
                                } else {
                                    //always render stroke
                                    rtpath.DrawPathGeometry(gescache, gescache, strokewidth, geommatrix, part.Geometry, alpha, alpha);
                                }
                                rtpath.FlushRenderTarget();
                            }
                            finally {
                                // Each layer's brush resource is disposed at once, even when
                                // drawing throws.
                                if (target != null) {
                                    target.Dispose();
                                }
                                target = null;
                            }
                        }
                        // With an effective shader, cachestroke is shaded into cache2d, reused as
                        // output, before the blit; otherwise cachestroke is blitted directly.
                        if (ShaderResultCalc.IsShaderEffective(shaderresult)) {
                            DoStagingPixelShader(cache2d, cachestroke, alphaarea, alphaarea, localmatrix, gescachemargin, geomscache, false, false, part.GetValidArea());
                            pixelshader.TextureBlt(cache2d, texsurf, alphaarea, part.Poly);
                        } else {
                            pixelshader.TextureBlt(cachestroke, texsurf, alphaarea, part.Poly);
                        }
                    }
                }
            }
            finally {
                if (target != null) {
                    target.Dispose();
                }
                if (alpha != null) {
                    alpha.Dispose();
                }
                if (texsurf != null) {
                    texsurf.Dispose();
                }
                if (rt != null) {
                    rt.Dispose();
                }
                if (rtpath != null) {
                    rtpath.Dispose();
                }
                if (rtstroke != null) {
                    rtstroke.Dispose();
                }
            }
        }

        /// <summary>
        /// Layer-major compositing: for each brush layer, every visible part is drawn in turn, so
        /// one layer covers all parts before the next starts. Screen-sized textures collect the
        /// result: cache gets the coloured output, and path gets the silhouettes drawn so far, used
        /// as the mask for later layers. At the end, cache is blitted over the target.
        /// </summary>
        protected virtual void DoRenderBodyEdgeFirst(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, int begin, int count) {
            DesignTexture cache = null;
            DesignTexture path = null;
            CD2DRenderTarget rt = null;
            CD2DRenderTarget rtpath = null;
            CD2DResource target = null;
            CD2DSolidBrush alpha = null;
            if (begin < 0 || count <= 0 || begin + count > WordParts.Count) {
                return;
            }
            MatrixCalculator.Mul(matrix, GetRenderMatrix(this, rendertarget));

            Size size;
            TextureBltPixelShader pixelshader = null;
            try {
                pixelshader = TextureBltPixelShader.Create();
                var initcolor = new DesignColor() { Red = 0, Green = 0, Blue = 0, Alpha = 0 };
                var localmatrix = new DesignMatrix4x4();
                DelayAndRatio allrenderparam = GetDelayAndRatio(GetAnimationTargetCount(WordParts));
                DelayAndRatio normalrenderparam = GetDelayAndRatioNormalArea(GetAnimationTargetCount(WordParts));
                long captured = StageSelect(CurrentTime);
                long capturednormaltime = GetNormalStageTime(CurrentTime);
                alpha = rendertarget.CreateD2DSolidBrush(new DesignColor() { Red = 1, Green = 1, Blue = 1, Alpha = 1 });
                var alphaarea = new Rect(0, 0, 1, 1);
                size = rendertarget.GetSize();
                rendertarget.FlushRenderTarget();
                cache = new DesignTexture();
                cache.CreateTexture(D3DTextureType.A8R8G8B8, (int)size.Width, (int)size.Height);
                path = new DesignTexture();
                path.CreateTexture(D3DTextureType.A8R8G8B8, (int)size.Width, (int)size.Height);
                // rtpath is bound to cache and then to path only to clear both; per part it is
                // bound again to maskcache.
                rtpath = new CD2DRenderTarget();
                //clear
                rtpath.CreateRenderTarget(cache);
                rtpath.ClearScreen(initcolor);
                rtpath.FlushRenderTarget();
                rtpath.CreateRenderTarget(path);
                rtpath.ClearScreen(initcolor);
                rtpath.FlushRenderTarget();
                double strokewidth = 0;
                double pathstrokewidth = 0;
                ResourceBase tmpbrush = null;
                rt = new CD2DRenderTarget();
                //geometry offset
                double renderareaheight = GetVertSize(begin, count);
                double renderareawidth = GetHorzSize(begin, count);
                for (int loop = 0; ; ++loop) {
                    FillBrushParam param = GetBrush(loop);
                    if (param == null) {
                        break;
                    }
                    // pathstrokewidth keeps the previous layer's width so the shader branch can
                    // rebuild that layer's silhouette as a mask.
                    pathstrokewidth = strokewidth;
                    strokewidth = param.StrokeWidth;
                    tmpbrush = param.TargetBrush;
                    var delayindexarray = GetActionIndexArray();
                    for (int i = 0; i < count; ++i) {
                        int realindex = begin + i;
                        var part = WordParts[realindex];
                        int delayindex = delayindexarray[realindex];
                        if (!part.IsVisible) {
                            continue;
                        }
                        if (part.Geometry.Resource == IntPtr.Zero) {
                            continue;
                        }
                        ShaderResult shaderresult = ShaderResult.Skip;
                        AnimationTime = GetAnimationTime(captured, allrenderparam, delayindex, realindex);
                        ActiveNormalTime = GetAnimationTime(capturednormaltime, normalrenderparam, delayindex, realindex);
                        shaderresult = InnerShaderResult;
                        //if transparent
                        if (ShaderResultCalc.IsShaderTransparent(shaderresult)) {
                            continue;
                        }
                        double geomscale = part.RenderScale;
                        var geometryrect = new Rect(0, 0, geomscale, geomscale);
                        size = rendertarget.GetRenderingSize(geometryrect, matrix); //length per pix
                        int targetsize = (int)Math.Max(size.Width, size.Height);
                        //limit texture size
                        if (targetsize > _maxtexturesize) {
                            targetsize = _maxtexturesize;
                        }
                        //geometry rendering
                        var geommatrix = new DesignMatrix4x4();
                        double geomratio = (1.0 / geomscale);
                        MatrixCalculator.MatrixScaling(geommatrix, geomratio, geomratio, 1);
                        double geomscache = geomratio;

                        double gescachemargin = geomratio;
                        double gescache = (geomscale - 1) / 2;
                        double gecachemargin = (1.0 - geomratio) / 2;

                        DesignTexture wordcache = new DesignTexture();
                        DesignTexture maskcache = new DesignTexture();
                        wordcache.CreateTexture(D3DTextureType.A8R8G8B8, targetsize, targetsize);
                        maskcache.CreateTexture(D3DTextureType.A8R8G8B8, targetsize, targetsize);
                        rt.CreateRenderTarget(wordcache);
                        rtpath.CreateRenderTarget(maskcache);
                        try {
                            var newmylocalmatrix = new DesignMatrix4x4();
                            if (Vertical) {
                                MatrixCalculator.MatrixScaling(newmylocalmatrix, part.VertWordRenderingWidth * geomratio, renderareaheight * geomratio, 1); //line height
                                //reset position
                                MatrixCalculator.MatrixTranslation(newmylocalmatrix, gecachemargin - part.FixOffsetX * geomratio, gecachemargin - part.FixOffsetY * geomratio, 0); //line base left position
                            } else {
                                MatrixCalculator.MatrixScaling(newmylocalmatrix, renderareawidth * geomratio, part.WordHeight * geomratio, 1); //line height
                                //reset position
                                MatrixCalculator.MatrixTranslation(newmylocalmatrix, gecachemargin + (part.PrevBearing - part.FixOffsetX) * geomratio, gecachemargin + part.FixOffsetY * geomratio, 0); //line base left position
                            }
                            BrushLocalMatrix = newmylocalmatrix;
                            SetRenderWordRect(part);
                            AnimationTime = GetAnimationTime(captured, allrenderparam, delayindex, realindex);
                            ActiveNormalTime = GetAnimationTime(capturednormaltime, normalrenderparam, delayindex, realindex);
                            if (tmpbrush != null) {
                                rt.ClearScreen(initcolor);
                                target = tmpbrush.GetResource(rt, AnimationTime);
                                if (loop == 0) {
                                    rt.DrawPathGeometry(gescache, gescache, strokewidth, geommatrix, part.Geometry, target, null);
                                } else {
                                    rt.DrawPathGeometry(gescache, gescache, strokewidth, geommatrix, part.Geometry, null, target);
                                }
                                rt.FlushRenderTarget();
                                // With per-part shaders, the face layer is shaded from wordcache
                                // into tmpcache and added. A stroke layer first has the previous
                                // layer's silhouette drawn into maskcache; RenderMask combines it
                                // with wordcache into tmpcache, which is shaded back into
                                // wordcache and added. Without shaders, wordcache is added through
                                // the path mask directly.
                                if (InnerUsePixelShader) {
                                    DesignTexture tmpcache = null;
                                    try {
                                        tmpcache = new DesignTexture();
                                        tmpcache.CreateTexture(D3DTextureType.A8R8G8B8, targetsize, targetsize);
                                        if (loop == 0) {
                                            DoStagingPixelShader(tmpcache, wordcache, alphaarea, alphaarea, localmatrix, gescachemargin, geomscache, false, false, part.GetValidArea());
                                            pixelshader.RenderMaskAdd(tmpcache, cache, path, part.Poly);
                                        } else {
                                            //create mask
                                            rtpath.ClearScreen(initcolor);
                                            rtpath.DrawPathGeometry(gescache, gescache, pathstrokewidth, geommatrix, part.Geometry, alpha, alpha);
                                            rtpath.FlushRenderTarget();
                                            pixelshader.RenderMask(wordcache, tmpcache, maskcache);
                                            DoStagingPixelShader(wordcache, tmpcache, alphaarea, alphaarea, localmatrix, gescachemargin, geomscache, false, false, part.GetValidArea());
                                            pixelshader.RenderMaskAdd(wordcache, cache, path, part.Poly);
                                        }
                                    }
                                    finally {
                                        tmpcache.Dispose();
                                        tmpcache = null;
                                    }
                                } else {
                                    pixelshader.RenderMaskAdd(wordcache, cache, path, part.Poly);
                                }
                            }
                            // wordcache is reused for this layer's solid silhouette. It is shaded
                            // when the shader is effective, then added into path at the part's
                            // polygon, which widens the mask for later layers.
                            rt.ClearScreen(initcolor);
                            if (loop == 0) {
                                rt.DrawPathGeometry(gescache, gescache, strokewidth, geommatrix, part.Geometry, alpha, null);
                            } else {
                                rt.DrawPathGeometry(gescache, gescache, strokewidth, geommatrix, part.Geometry, alpha, alpha);
                            }
                            rt.FlushRenderTarget();
                            if (ShaderResultCalc.IsShaderEffective(shaderresult)) {
                                DesignTexture effectcache = null;
                                try {
                                    effectcache = new DesignTexture();
                                    effectcache.CreateTexture(D3DTextureType.A8R8G8B8, targetsize, targetsize);
                                    DoStagingPixelShader(effectcache, wordcache, alphaarea, alphaarea, localmatrix, gescachemargin, geomscache, false, false, part.GetValidArea());
                                    pixelshader.TextureBlt(effectcache, path, alphaarea, part.Poly);
                                }
                                finally {
                                    effectcache.Dispose();
                                    effectcache = null;
                                }
                            } else {
                                pixelshader.TextureBlt(wordcache, path, alphaarea, part.Poly);
                            }
                            // Stores the part's placement in WordRenderInfo[realindex], so
                            // WordRenderInfo must have an entry for every word part; its default
                            // value is an empty array.
                            part.CalcRenderInfo(rendertarget, matrix, WordRenderInfo[realindex]);
                        }
                        finally {
                            if (wordcache != null) {
                                wordcache.Dispose();
                            }
                            if (maskcache != null) {
                                maskcache.Dispose();
                            }
                            if (target != null) {
                                target.Dispose();
                            }
                            target = null;
                        }
                    }
                }
                // After all layers, the collected cache is blitted over the whole target through a
                // unit square polygon.
                var texsurf = new DesignTexture();
                try {
                    var addrect = new Rect(0, 0, 1, 1);
                    CD3DSquarePoly squarepoly = new CD3DSquarePoly();
                    squarepoly.Normalize();
                    texsurf.Attach(D3DTextureType.A8R8G8B8, rendertarget.TargetTexture);
                    pixelshader.TextureBlt(cache, texsurf, addrect, squarepoly);
                }
                finally {
                    texsurf.Dispose();
                }
            }
            finally {
                if (target != null) {
                    target.Dispose();
                }
                if (alpha != null) {
                    alpha.Dispose();
                }
                if (cache != null) {
                    cache.Dispose();
                }
                if (rt != null) {
                    rt.Dispose();
                }
                if (path != null) {
                    path.Dispose();
                }
                if (rtpath != null) {
                    rtpath.Dispose();
                }
            }
        }

        /// <summary>
        /// Letter-major path that draws each part's layers into one temporary texture and blits it
        /// onto the target's own texture, with no mask between layers. Layers run from the last
        /// stroke down to the face, so the face is drawn last.
        /// </summary>
        protected virtual void DoRenderBodyTinyEffectFirst(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, int begin, int count) {
            DesignTexture cache = null;
            CD2DRenderTarget rt = null;
            CD2DRenderTarget rt2 = null;
            CD2DSolidBrush alpha = null;
            if (begin < 0 || count <= 0 || begin + count > WordParts.Count) {
                return;
            }
            MatrixCalculator.Mul(matrix, GetRenderMatrix(this, rendertarget));
            Size size;
            TextureBltPixelShader pixelshader = null;
            try {
                var alphaarea = new Rect(0, 0, 1, 1);
                pixelshader = TextureBltPixelShader.Create();
                var initcolor = new DesignColor() { Red = 0, Green = 0, Blue = 0, Alpha = 0 };
                var localmatrix = new DesignMatrix4x4();
                DelayAndRatio allrenderparam = GetDelayAndRatio(GetAnimationTargetCount(WordParts));
                DelayAndRatio normalrenderparam = GetDelayAndRatioNormalArea(GetAnimationTargetCount(WordParts));
                long captured = StageSelect(CurrentTime);
                long capturednormaltime = GetNormalStageTime(CurrentTime);
                alpha = rendertarget.CreateD2DSolidBrush(new DesignColor() { Red = 1, Green = 1, Blue = 1, Alpha = 1 });
                rt = new CD2DRenderTarget();
                rt2 = new CD2DRenderTarget();
                rendertarget.FlushRenderTarget();
                cache = new DesignTexture();
                cache.Attach(D3DTextureType.A8R8G8B8, rendertarget.TargetTexture);
                size = cache.GetSize();
                double strokewidth = 0;
                ResourceBase tmpbrush = null;
                var square = new CD3DSquarePoly();
                square.Normalize();
                var delayindexarray = GetActionIndexArray();
                //geometry offset
                double renderareaheight = GetVertSize(begin, count);
                double renderareawidth = GetHorzSize(begin, count);
                for (int i = 0; i < count; ++i) {
                    DesignTexture cachetmp = null;
                    DesignTexture cachetmp2 = null;
                    try {
                        int realindex = begin + i;
                        var part = WordParts[realindex];
                        int delayindex = delayindexarray[realindex];
                        if (!part.IsVisible) {
                            continue;
                        }
                        if (part.Geometry.Resource == IntPtr.Zero) {
                            continue;
                        }
                        cachetmp = new DesignTexture();
                        cachetmp2 = new DesignTexture();
                        ShaderResult shaderresult = ShaderResult.Skip;
                        AnimationTime = GetAnimationTime(captured, allrenderparam, delayindex, realindex);
                        ActiveNormalTime = GetAnimationTime(capturednormaltime, normalrenderparam, delayindex, realindex);
                        shaderresult = InnerShaderResult;
                        //if transparent
                        if (ShaderResultCalc.IsShaderTransparent(shaderresult)) {
                            continue;
                        }
                        double geomscale = part.RenderScale;
                        var geometryrect = new Rect(0, 0, geomscale, geomscale);
                        size = rendertarget.GetRenderingSize(geometryrect, matrix); //length per pix
                        int targetsize = (int)Math.Max(size.Width, size.Height);
                        //limit texture size
                        if (targetsize > _maxtexturesize) {
                            targetsize = _maxtexturesize;
                        }
                        //geometry rendering
                        var geommatrix = new DesignMatrix4x4();
                        double geomratio = (1.0 / (geomscale - 0));
                        MatrixCalculator.MatrixScaling(geommatrix, geomratio, geomratio, 1);
                        double geomscache = geomratio;

                        double gescachemargin = geomratio;
                        double gescache = (geomscale - 1) / 2;
                        double gecachemargin = (1.0 - geomratio) / 2;

                        cachetmp.CreateTexture(D3DTextureType.A8R8G8B8, targetsize, targetsize);
                        cachetmp2.CreateTexture(D3DTextureType.A8R8G8B8, targetsize, targetsize);
                        //draw intermediate result
                        rt.CreateRenderTarget(cachetmp);
                        rt2.CreateRenderTarget(cachetmp2);
                        var newmylocalmatrix = new DesignMatrix4x4();
                        //geometry rendering
                        if (Vertical) {
                            MatrixCalculator.MatrixScaling(newmylocalmatrix, part.VertWordRenderingWidth * geomratio, renderareaheight * geomratio, 1); //line height
                            //reset position
                            MatrixCalculator.MatrixTranslation(newmylocalmatrix, gecachemargin - part.FixOffsetX * geomratio, gecachemargin - part.FixOffsetY * geomratio, 0); //line base left position
                        } else {
                            MatrixCalculator.MatrixScaling(newmylocalmatrix, renderareawidth * geomratio, part.WordHeight * geomratio, 1); //line height
                            //reset position
                            MatrixCalculator.MatrixTranslation(newmylocalmatrix, gecachemargin + (part.PrevBearing - part.FixOffsetX) * geomratio, gecachemargin + part.FixOffsetY * geomratio, 0); //line base left position
                        }
                        BrushLocalMatrix = newmylocalmatrix;

                        SetRenderWordRect(part);

                        rt.ClearScreen(initcolor);
                        rt.FlushRenderTarget();
                        // The reverse loop uses continue on a null layer, so unlike the forward
                        // paths a zero outline width does not stop the extra strokes from drawing.
                        for (int loop = GetBrushCount(); loop >= 0; --loop) {
                            CD2DResource target = null;
                            try {
                                FillBrushParam param = GetBrush(loop);
                                if (param == null) {
                                    continue;
                                }
                                strokewidth = param.StrokeWidth;
                                tmpbrush = param.TargetBrush;
                                if (tmpbrush != null) {
                                    target = tmpbrush.GetResource(rt, AnimationTime);
                                    if (loop == 0) {
                                        // With face shaders, the face is drawn alone into
                                        // cachetmp2, and the face shaders write their output into
                                        // cachetmp.
                                        if (IsShaderEffects(FacePixelShaders)) {
                                            rt2.ClearScreen(initcolor);
                                            rt2.DrawPathGeometry(gescache, gescache, strokewidth, geommatrix, part.Geometry, target, null);
                                            rt2.FlushRenderTarget();
                                            base.DoPixelShader(FacePixelShaders, cachetmp, cachetmp2, alphaarea, alphaarea, localmatrix, gescachemargin, geomscache, false, false, null);
                                            continue;
                                        }
                                        rt.DrawPathGeometry(gescache, gescache, strokewidth, geommatrix, part.Geometry, target, null);
                                        rt.FlushRenderTarget();
                                        continue;
                                    }
                                    rt.DrawPathGeometry(gescache, gescache, strokewidth, geommatrix, part.Geometry, null, target);
                                    rt.FlushRenderTarget();
                                }
                            }
                            finally {
                                if (target != null) {
                                    target.Dispose();
                                }
                                target = null;
                            }
                        }
                        // An effective per-part shader reads cachetmp and writes cachetmp2, which
                        // is then blitted; otherwise cachetmp is blitted.
                        if (ShaderResultCalc.IsShaderEffective(shaderresult)) {
                            DoStagingPixelShader(cachetmp2, cachetmp, alphaarea, alphaarea, localmatrix, gescachemargin, geomscache, false, false, part.GetValidArea());
                            pixelshader.TextureBlt(cachetmp2, cache, alphaarea, part.Poly);
                        } else {
                            pixelshader.TextureBlt(cachetmp, cache, alphaarea, part.Poly);
                        }
                    }
                    finally {
                        if (cachetmp != null) {
                            cachetmp.Dispose();
                        }
                        if (cachetmp2 != null) {
                            cachetmp2.Dispose();
                        }
                    }
                }
            }
            finally {
                if (alpha != null) {
                    alpha.Dispose();
                }
                if (cache != null) {
                    cache.Dispose();
                }
                if (rt != null) {
                    rt.Dispose();
                }
                if (rt2 != null) {
                    rt2.Dispose();
                }
            }
        }


        /// <summary>
        /// Path with no intermediate textures: each visible part's layers, from the last stroke
        /// down to the face, are drawn straight onto the target with the part's own matrix, and
        /// brushes are resolved at time 0.
        /// </summary>
        protected virtual void DoRenderBodyDirectEffectFirst(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, int begin, int count) {
            if (begin < 0 || count <= 0 || begin + count > WordParts.Count) {
                return;
            }
            DesignMatrix4x4 part2 = new DesignMatrix4x4();
            DesignMatrix4x4 tmpmatrix = new DesignMatrix4x4();
            MatrixCalculator.MatrixScaling(part2, 0.5, 0.5, 1);
            DelayAndRatio allrenderparam = GetDelayAndRatio(GetAnimationTargetCount(WordParts));
            DelayAndRatio normalrenderparam = GetDelayAndRatioNormalArea(GetAnimationTargetCount(WordParts));
            long captured = StageSelect(CurrentTime);
            long capturednormaltime = GetNormalStageTime(CurrentTime);
            rendertarget.FlushRenderTarget();
            double strokewidth = 0;
            var square = new CD3DSquarePoly();
            square.Normalize();
            var delayindexarray = GetActionIndexArray();
            //geometry offset
            double renderareaheight = GetVertSize(begin, count);
            double renderareawidth = GetHorzSize(begin, count);
            for (int i = 0; i < count; ++i) {
                CD2DResource target = null;
                try {
                    int realindex = begin + i;
                    var part = WordParts[realindex];
                    int delayindex = delayindexarray[realindex];
                    if (!part.IsVisible) {
                        continue;
                    }
                    if (part.Geometry.Resource == IntPtr.Zero) {
                        continue;
                    }
                    SetRenderWordRect(part);
                    AnimationTime = GetAnimationTime(captured, allrenderparam, delayindex, realindex);
                    ActiveNormalTime = GetAnimationTime(capturednormaltime, normalrenderparam, delayindex, realindex);

                    // BrushLocalMatrix is rebuilt for each layer before its resource is fetched,
                    // and the previous layer's resource is disposed first, so at most one is held
                    // per part.
                    for (int loop = GetBrushCount(); loop >= 0; --loop) {
                        FillBrushParam param = GetBrush(loop);
                        if (param == null || param.TargetBrush == null) {
                            continue;
                        }
                        strokewidth = param.StrokeWidth;

                        //set localmatrix
                        var newmylocalmatrix = new DesignMatrix4x4();
                        //geometry rendering
                        if (Vertical) {
                            MatrixCalculator.MatrixScaling(newmylocalmatrix, part.VertWordRenderingWidth, renderareaheight, 1); //line height
                            //reset position
                            MatrixCalculator.MatrixTranslation(newmylocalmatrix, -part.FixOffsetX, -part.FixOffsetY, 0); //line base left position
                            MatrixCalculator.Mul(newmylocalmatrix, part.MyMatrix);
                        } else {
                            MatrixCalculator.MatrixScaling(newmylocalmatrix, renderareawidth, part.WordHeight, 1); //line height
                            //reset position
                            MatrixCalculator.MatrixTranslation(newmylocalmatrix, -part.FixOffsetX, part.FixOffsetY, 0); //line base left position
                            MatrixCalculator.Mul(newmylocalmatrix, part.MyMatrix);
                        }
                        BrushLocalMatrix = newmylocalmatrix;
                        if (target != null) {
                            target.Dispose();
                            target = null;
                        }
                        target = param.TargetBrush.GetResource(rendertarget, 0);
                        if (target == null) {
                            continue;
                        }
                        if (loop == 0) {
                            rendertarget.DrawPathGeometry(0, 0, strokewidth, part.MyMatrix, part.Geometry, target, null);
                        } else {
                            rendertarget.DrawPathGeometry(0, 0, strokewidth, part.MyMatrix, part.Geometry, null, target);
                        }
                    }
                }
                finally {
                    if (target != null) {
                        target.Dispose();
                    }
                    target = null;
                }
            }
            rendertarget.FlushRenderTarget();
        }

        /// <summary>
        /// Layer-major counterpart of DirectEffectFirst: for each layer, from the last stroke down
        /// to the face, every visible part is drawn straight onto the target, so a layer covers all
        /// parts before the next one. Brushes are resolved at time 0 and disposed after each part.
        /// </summary>
        protected virtual void DoRenderBodyTinyEdgeFirst(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, int begin, int count) {
            if (begin < 0 || count <= 0 || begin + count > WordParts.Count) {
                return;
            }
            DelayAndRatio allrenderparam = GetDelayAndRatio(GetAnimationTargetCount(WordParts));
            DelayAndRatio normalrenderparam = GetDelayAndRatioNormalArea(GetAnimationTargetCount(WordParts));
            long captured = StageSelect(CurrentTime);
            long capturednormaltime = GetNormalStageTime(CurrentTime);
            double strokewidth = 0;
            ResourceBase tmpbrush = null;
            //geometry offset
            double renderareaheight = GetVertSize(begin, count);
            double renderareawidth = GetHorzSize(begin, count);
            for (int loop = GetBrushCount(); loop >= 0; --loop) {
                FillBrushParam param = GetBrush(loop);
                if (param == null) {
                    continue;
                }
                strokewidth = param.StrokeWidth;
                tmpbrush = param.TargetBrush;
                var delayindexarray = GetActionIndexArray();
                if (tmpbrush == null) {
                    continue;
                }
                for (int i = 0; i < count; ++i) {
                    CD2DResource target = null;
                    try {
                        int realindex = begin + i;
                        var part = WordParts[realindex];
                        int delayindex = delayindexarray[realindex];
                        if (!part.IsVisible) {
                            continue;
                        }
                        if (part.Geometry.Resource == IntPtr.Zero) {
                            continue;
                        }
                        var newmylocalmatrix = new DesignMatrix4x4();
                        if (Vertical) {
                            MatrixCalculator.MatrixScaling(newmylocalmatrix, part.VertWordRenderingWidth, renderareaheight, 1); //line height
                            //reset position
                            MatrixCalculator.MatrixTranslation(newmylocalmatrix, -part.FixOffsetX, -part.FixOffsetY, 0); //line base left position
                            MatrixCalculator.Mul(newmylocalmatrix, part.MyMatrix);
                        } else {
                            MatrixCalculator.MatrixScaling(newmylocalmatrix, renderareawidth, part.WordHeight, 1); //line height
                            //reset position
                            MatrixCalculator.MatrixTranslation(newmylocalmatrix, -part.FixOffsetX, part.FixOffsetY, 0); //line base left position
                            MatrixCalculator.Mul(newmylocalmatrix, part.MyMatrix);
                        }
                        BrushLocalMatrix = newmylocalmatrix;
                        target = tmpbrush.GetResource(rendertarget, 0);
                        // The word rect and the clocks are set here for later reads; GetResource
                        // above was given time 0 explicitly.
                        SetRenderWordRect(part);
                        AnimationTime = GetAnimationTime(captured, allrenderparam, delayindex, realindex);
                        ActiveNormalTime = GetAnimationTime(capturednormaltime, normalrenderparam, delayindex, realindex);
                        if (target == null) {
                            continue;
                        }
                        if (loop == 0) {
                            rendertarget.DrawPathGeometry(0, 0, strokewidth, part.MyMatrix, part.Geometry, target, null);
                        } else {
                            rendertarget.DrawPathGeometry(0, 0, strokewidth, part.MyMatrix, part.Geometry, null, target);
                        }
                    }
                    finally {
                        if (target != null) {
                            target.Dispose();
                        }
                        target = null;
                    }
                }
            }
            rendertarget.FlushRenderTarget();
        }

        /// <summary>
        /// Any stage other than Normal or Prev uses the post array. The result is null until
        /// RecalcDelayIndex has run.
        /// </summary>
        protected int[] GetActionIndexArray() {
            if (CurrentStage == PlayStage.Normal) {
                return NormalActionIndex;
            } else if (CurrentStage == PlayStage.Prev) {
                return PrevActionIndex;
            } else {
                return PostActionIndex;
            }
        }

        /// <summary>
        /// Describes drawing layer loop: 0 is the face fill with width 0, 1 is the outline with
        /// StrokeWidth, and 2 and up pair ExtStrokeWidth with ExtPathBrushes by index. It returns
        /// null for a negative loop, past the end of either extra array, or for a stroke layer of
        /// width 0; a non-null result can still carry a null brush. With two extras, loops 0 to 3
        /// are layers and 4 gives null.
        /// </summary>
        protected FillBrushParam GetBrush(int loop) {
            FillBrushParam ret = new FillBrushParam();
            if (loop < 0) {
                return null;
            }
            if (loop == 0) {
                ret.TargetBrush = FaceBrush;
                ret.StrokeWidth = 0;
            } else {
                if (loop == 1) {
                    ret.StrokeWidth = StrokeWidth;
                    ret.TargetBrush = PathBrush;
                } else {
                    int index = loop - 2;
                    if (index >= ExtStrokeWidth.Length) {
                        return null;
                    }
                    if (index >= ExtPathBrushes.Length) {
                        return null;
                    }
                    ret.StrokeWidth = ExtStrokeWidth[index];
                    ret.TargetBrush = ExtPathBrushes[index];
                }
                if (ret.StrokeWidth == 0) {
                    return null;
                }
            }
            return ret;
        }

        /// <summary>
        /// Fetches a resource at time 0 for each layer from 0 to GetBrushCount() into _stockbrush,
        /// with null for layers that have no brush. Call ReleaseStockBrush before restocking, since
        /// this overwrites _stockbrush.
        /// </summary>
        protected void StockBrush(CD2DRenderTarget rendertarget) {
            _stockbrush = new CD2DResource[GetBrushCount() + 1];
            for (int loop = 0; loop <= GetBrushCount(); ++loop) {
                FillBrushParam param = GetBrush(loop);
                if (param != null && param.TargetBrush != null) {
                    _stockbrush[loop] = param.TargetBrush.GetResource(rendertarget, 0);
                } else {
                    _stockbrush[loop] = null;
                }
            }
        }

        /// <summary>
        /// Returns the stocked resource for a layer, or null when nothing is stocked or pos is out
        /// of range.
        /// </summary>
        protected CD2DResource GetStockBrush(int pos) {
            if (_stockbrush == null) {
                return null;
            }
            if (pos < 0 || _stockbrush.Length <= pos) {
                return null;
            }
            return _stockbrush[pos];
        }

        /// <summary>
        /// Disposes every stocked resource and clears the array; it returns at once when nothing is
        /// stocked.
        /// </summary>
        protected void ReleaseStockBrush() {
            if (_stockbrush == null) {
                return;
            }
            foreach (var targetbrush in _stockbrush) {
                if (targetbrush != null) {
                    targetbrush.Dispose();
                }
            }
            _stockbrush = null;
        }

        /// <summary>
        /// Highest layer index for GetBrush: 1 plus the extra count when ExtStrokeWidth and
        /// ExtPathBrushes have equal lengths, otherwise 1, so mismatched extras are left out of the
        /// reverse loops. Two widths and two brushes give 3.
        /// </summary>
        protected int GetBrushCount() {
            if (ExtStrokeWidth.Length != ExtPathBrushes.Length) {
                return 1;
            }
            return 1 + ExtStrokeWidth.Length;
        }

        /// <summary>
        /// Applies the stagger: with delay d and ratio r, a part in slot k starts at k * d and runs
        /// r times as fast. It reads 0 before its start and, when r is 0, jumps to
        /// AnimationDuration once started. d = 200, r = 2.5 and base 500 give slot 1 (500 - 200) *
        /// 2.5 = 750, slot 2 250 and slot 3 0. A zero delay leaves the time unchanged.
        /// </summary>
        protected virtual long GetAnimationTime(long basetime, DelayAndRatio delayparam, int delayindex, int wordindex) {
            long ret = basetime;
            if (delayparam.Delay != 0) {
                ret = basetime - (long)delayindex * delayparam.Delay;
                if (ret < 0) {
                    ret = 0;
                } else {
                    if (delayparam.Ratio == 0) {
                        ret = AnimationDuration;
                    } else {
                        ret = (long)(ret * delayparam.Ratio);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Sets both clocks for part index during CheckVisible. In the prev or post stage,
        /// AnimationTime uses that stage's slot and ActiveNormalTime the normal slot. In the normal
        /// stage both get one value from the normal-stage time. Delay parameters are recomputed on
        /// each call.
        /// </summary>
        protected virtual void SetDelayTime(int index) {
            DelayAndRatio allrenderparam = GetDelayAndRatio(GetAnimationTargetCount(WordParts));
            DelayAndRatio normalrenderparam = GetDelayAndRatioNormalArea(GetAnimationTargetCount(WordParts));
            long captured = StageSelect(CurrentTime);
            long capturednormaltime = GetNormalStageTime(CurrentTime);
            if (CurrentStage != PlayStage.Normal) {
                var delayindexarray = GetActionIndexArray();
                AnimationTime = GetAnimationTime(captured, allrenderparam, delayindexarray[index], index);
                ActiveNormalTime = GetAnimationTime(capturednormaltime, normalrenderparam, NormalActionIndex[index], index);
            } else {
                var delayindexarray = GetActionIndexArray();
                ActiveNormalTime = AnimationTime = GetAnimationTime(capturednormaltime, normalrenderparam, delayindexarray[index], index);
            }
        }

        /// <summary>
        /// Fills PrevActionIndex from PrevType in letter animation, otherwise from PrevLineType. A
        /// non-character part shares the slot of the next character: for parts A, space, B, forward
        /// gives 0, 1, 1 and backward gives 1, 0, 0. Random starts from forward order and makes at
        /// least 100 swap draws, or three per part when that is more.
        /// </summary>
        protected void RecalcPrevDelayIndex(SolidRandomGenerator gen) {
            int count = WordParts.Count;
            //random loop
            int loop = count * 3;
            loop = loop < 100 ? 100 : loop;
            //array initialize
            TextPickupType type = AnimationType == TextAnimationType.Letter ? PrevType : PrevLineType;
            if (type == TextPickupType.Backward) {
                int current = GetAnimationTargetCount(WordParts) - 1;
                for (int i = 0; i < count; ++i) {
                    PrevActionIndex[i] = current;
                    if (WordParts[i].IsChar) {
                        --current;
                    }
                }
            } else {
                int current = 0;
                for (int i = 0; i < count; ++i) {
                    PrevActionIndex[i] = current; //forward or random
                    if (WordParts[i].IsChar) {
                        ++current;
                    }
                }
            }
            //shake it
            if (type == TextPickupType.Random) {
                ReorderIndex(PrevActionIndex, gen, loop);
            }
        }

        /// <summary>
        /// Same numbering for PostActionIndex from PostType or PostLineType; random order draws its
        /// swaps from the generator after the prev pass has used it.
        /// </summary>
        protected void RecalcPostDelayIndex(SolidRandomGenerator gen) {
            int count = WordParts.Count;
            //random loop
            int loop = count * 3;
            loop = loop < 100 ? 100 : loop;
            //array initialize
            TextPickupType type = AnimationType == TextAnimationType.Letter ? PostType : PostLineType;
            if (type == TextPickupType.Backward) {
                int current = GetAnimationTargetCount(WordParts) - 1;
                for (int i = 0; i < count; ++i) {
                    PostActionIndex[i] = current;
                    if (WordParts[i].IsChar) {
                        --current;
                    }
                }
            } else {
                int current = 0;
                for (int i = 0; i < count; ++i) {
                    PostActionIndex[i] = current; //forward or random
                    if (WordParts[i].IsChar) {
                        ++current;
                    }
                }
            }
            //shake it
            if (type == TextPickupType.Random) {
                ReorderIndex(PostActionIndex, gen, loop);
            }
        }

        /// <summary>
        /// Reports the clock for one stage. Prev gives AnimationTime while CurrentTime is inside
        /// the prev section and PrevDurationTime after it. Post gives AnimationTime once
        /// CurrentTime passes Duration minus PostDurationTime, and 0 before that. Any other stage
        /// gives ActiveNormalTime.
        /// </summary>
        public override long AnimationTimeByStage(PlayStage stage) {
            if (stage == PlayStage.Prev) {
                if (CurrentTime < PrevDurationTime) {
                    return AnimationTime;
                }
                return PrevDurationTime;
            } else if (stage == PlayStage.Post) {
                var endtime = PostDurationTime;
                if (CurrentTime - ((Duration - endtime)) > 0) {
                    return AnimationTime;
                }
                return 0;
            }
            return ActiveNormalTime;
        }



        #region property

        #region dependency property

        /// <summary>
        /// Prev-stage pickup order for letter animation; a change rebuilds the delay slots through
        /// UpdateDelayIndex.
        /// </summary>
        public static readonly DependencyProperty PrevTypeProperty = DependencyProperty.Register("PrevType", typeof(TextPickupType), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(TextPickupType.Forward, FrameworkPropertyMetadataOptions.AffectsRender, UpdateDelayIndex));
        public TextPickupType PrevType {
            get { return (TextPickupType)GetValue(PrevTypeProperty); }
            set { SetValue(PrevTypeProperty, value); }
        }
        /// <summary>
        /// Prev-stage pickup order used when AnimationType is not Letter; a change also rebuilds
        /// the slots.
        /// </summary>
        public static readonly DependencyProperty PrevLineTypeProperty = DependencyProperty.Register("PrevLineType", typeof(TextPickupType), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(TextPickupType.Forward, FrameworkPropertyMetadataOptions.AffectsRender, UpdateDelayIndex));
        public TextPickupType PrevLineType {
            get { return (TextPickupType)GetValue(PrevLineTypeProperty); }
            set { SetValue(PrevLineTypeProperty, value); }
        }
        /// <summary>
        /// Stagger formula for the prev stage. GetDelayAndRatio reads it at render time, so no slot
        /// rebuild is registered.
        /// </summary>
        public static readonly DependencyProperty PrevDelayTypeProperty = DependencyProperty.Register("PrevDelayType", typeof(TextDelayType), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(TextDelayType.Overwrap, FrameworkPropertyMetadataOptions.AffectsRender));
        public TextDelayType PrevDelayType {
            get { return (TextDelayType)GetValue(PrevDelayTypeProperty); }
            set { SetValue(PrevDelayTypeProperty, value); }
        }
        /// <summary>
        /// The p of the prev-stage delay formulas; with NoOverwrap, 0 gives ratio 0, so each
        /// started target jumps to AnimationDuration.
        /// </summary>
        public static readonly DependencyProperty PrevDelayParamProperty = DependencyProperty.Register("PrevDelayParam", typeof(double), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double PrevDelayParam {
            get { return (double)GetValue(PrevDelayParamProperty); }
            set { SetValue(PrevDelayParamProperty, value); }
        }
        /// <summary>
        /// Post-stage pickup order for letter animation; a change rebuilds the delay slots.
        /// </summary>
        public static readonly DependencyProperty PostTypeProperty = DependencyProperty.Register("PostType", typeof(TextPickupType), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(TextPickupType.Forward, FrameworkPropertyMetadataOptions.AffectsRender, UpdateDelayIndex));
        public TextPickupType PostType {
            get { return (TextPickupType)GetValue(PostTypeProperty); }
            set { SetValue(PostTypeProperty, value); }
        }
        /// <summary>
        /// Post-stage pickup order used when AnimationType is not Letter.
        /// </summary>
        public static readonly DependencyProperty PostLineTypeProperty = DependencyProperty.Register("PostLineType", typeof(TextPickupType), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(TextPickupType.Forward, FrameworkPropertyMetadataOptions.AffectsRender, UpdateDelayIndex));
        public TextPickupType PostLineType {
            get { return (TextPickupType)GetValue(PostLineTypeProperty); }
            set { SetValue(PostLineTypeProperty, value); }
        }
        /// <summary>
        /// Stagger formula for the post stage, read at render time.
        /// </summary>
        public static readonly DependencyProperty PostDelayTypeProperty = DependencyProperty.Register("PostDelayType", typeof(TextDelayType), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(TextDelayType.Overwrap, FrameworkPropertyMetadataOptions.AffectsRender));
        public TextDelayType PostDelayType {
            get { return (TextDelayType)GetValue(PostDelayTypeProperty); }
            set { SetValue(PostDelayTypeProperty, value); }
        }
        /// <summary>
        /// The p of the post-stage delay formulas, with the same zero case as PrevDelayParam.
        /// </summary>
        public static readonly DependencyProperty PostDelayParamProperty = DependencyProperty.Register("PostDelayParam", typeof(double), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double PostDelayParam {
            get { return (double)GetValue(PostDelayParamProperty); }
            set { SetValue(PostDelayParamProperty, value); }
        }
        /// <summary>
        /// Passed to the generator that random pickup uses; a change reshuffles the slots.
        /// </summary>
        public static readonly DependencyProperty RandKeyProperty = DependencyProperty.Register("RandKey", typeof(int), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender, UpdateDelayIndex));
        public int RandKey {
            get { return (int)GetValue(RandKeyProperty); }
            set { SetValue(RandKeyProperty, value); }
        }
        public static readonly DependencyProperty WordPitchHorzProperty = DependencyProperty.Register("WordPitchHorz", typeof(double), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double WordPitchHorz {
            get { return (double)GetAnimateValue(WordPitchHorzProperty); }
            set { SetValue(WordPitchHorzProperty, value); }
        }
        public static readonly DependencyProperty WordPitchVertProperty = DependencyProperty.Register("WordPitchVert", typeof(double), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double WordPitchVert {
            get { return (double)GetAnimateValue(WordPitchVertProperty); }
            set { SetValue(WordPitchVertProperty, value); }
        }
        public static readonly DependencyProperty AppendRunningProperty = DependencyProperty.Register("AppendRunning", typeof(double), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double AppendRunning {
            get { return (double)GetAnimateValue(AppendRunningProperty); }
            set { SetValue(AppendRunningProperty, value); }
        }
        public static readonly DependencyProperty RunningPitchProperty = DependencyProperty.Register("RunningPitch", typeof(double), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double RunningPitch {
            get { return (double)GetAnimateValue(RunningPitchProperty); }
            set { SetValue(RunningPitchProperty, value); }
        }
        /// <summary>
        /// Per-part placement filled by the texture-based EdgeFirst path through CalcRenderInfo; it
        /// must hold one entry per word part before that path runs. This is the one property here
        /// not flagged AffectsRender.
        /// </summary>
        public static readonly DependencyProperty WordRenderInfoProperty = DependencyProperty.Register("WordRenderInfo", typeof(RenderInfoViewModel[]), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(new RenderInfoViewModel[] { }));
        public RenderInfoViewModel[] WordRenderInfo {
            get { return (RenderInfoViewModel[])GetValue(WordRenderInfoProperty); }
            set { SetValue(WordRenderInfoProperty, value); }
        }

        /// <summary>
        /// Letter selects PrevType and PostType orders and per-letter RenderArea; All animates the
        /// block as one and turns off staggering and per-part shaders.
        /// </summary>
        public static readonly DependencyProperty AnimationTypeProperty = DependencyProperty.Register("AnimationType", typeof(TextAnimationType), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(TextAnimationType.Letter, FrameworkPropertyMetadataOptions.AffectsRender, UpdateDelayIndex));
        public TextAnimationType AnimationType {
            get { return (TextAnimationType)GetValue(AnimationTypeProperty); }
            set { SetValue(AnimationTypeProperty, value); }
        }
        /// <summary>
        /// Stagger formula for the normal stage; a change also rebuilds the delay slots.
        /// </summary>
        public static readonly DependencyProperty DelayTypeProperty = DependencyProperty.Register("DelayType", typeof(TextDelayType), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(TextDelayType.Overwrap, FrameworkPropertyMetadataOptions.AffectsRender, UpdateDelayIndex));
        public TextDelayType DelayType {
            get { return (TextDelayType)GetValue(DelayTypeProperty); }
            set { SetValue(DelayTypeProperty, value); }
        }
        /// <summary>
        /// The p of the normal-stage delay formulas used by GetDelayAndRatioNormalArea.
        /// </summary>
        public static readonly DependencyProperty DelayParamProperty = DependencyProperty.Register("DelayParam", typeof(double), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double DelayParam {
            get { return (double)GetValue(DelayParamProperty); }
            set { SetValue(DelayParamProperty, value); }
        }
        /// <summary>
        /// Registered with UpdateDelayIndex, though the normal slots RecalcDelayIndex builds always
        /// follow part order.
        /// </summary>
        public static readonly DependencyProperty PickupTypeProperty = DependencyProperty.Register("PickupType", typeof(TextPickupType), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(TextPickupType.Forward, FrameworkPropertyMetadataOptions.AffectsRender, UpdateDelayIndex));
        public TextPickupType PickupType {
            get { return (TextPickupType)GetValue(PickupTypeProperty); }
            set { SetValue(PickupTypeProperty, value); }
        }
        public static readonly DependencyProperty LinePickupTypeProperty = DependencyProperty.Register("LinePickupType", typeof(TextPickupType), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(TextPickupType.Forward, FrameworkPropertyMetadataOptions.AffectsRender, UpdateDelayIndex));
        public TextPickupType LinePickupType {
            get { return (TextPickupType)GetValue(LinePickupTypeProperty); }
            set { SetValue(LinePickupTypeProperty, value); }
        }


        /// <summary>
        /// Start of the inner window as a fraction of the timeline; begin 0 with length 1 makes
        /// GetNormalStageTime take its plain path.
        /// </summary>
        public static readonly DependencyProperty InnerAnimationBeginPositionProperty = DependencyProperty.Register("InnerAnimationBeginPosition", typeof(double), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double InnerAnimationBeginPosition {
            get { return (double)GetValue(InnerAnimationBeginPositionProperty); }
            set { SetValue(InnerAnimationBeginPositionProperty, value); }
        }
        /// <summary>
        /// Length of the inner window as a fraction; a time whose fraction passes begin plus this
        /// length is clamped to the stage end.
        /// </summary>
        public static readonly DependencyProperty InnerAnimationDurationProperty = DependencyProperty.Register("InnerAnimationDuration", typeof(double), typeof(TextFormatterControlBase), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double InnerAnimationDuration {
            get { return (double)GetValue(InnerAnimationDurationProperty); }
            set { SetValue(InnerAnimationDurationProperty, value); }
        }
        /// <summary>
        /// Change callback shared by the pickup types, AnimationType, DelayType and RandKey; it
        /// rebuilds every action index array on the formatter that owns the property.
        /// </summary>
        protected static void UpdateDelayIndex(DependencyObject depend, DependencyPropertyChangedEventArgs args) {
            var item = depend as TextFormatterControlBase;
            if (item == null) {
                return;
            }
            item.RecalcDelayIndex();
        }


        #endregion

        #endregion
    }
}
