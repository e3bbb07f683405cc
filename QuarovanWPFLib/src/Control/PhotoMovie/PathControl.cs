/*
 * Parses a whitespace-separated path-data string into geometry parts and a path geometry, then
 * draws it in one of two ways: as a pen stroke with a brush resource, or, in the regional modes,
 * by stamping image textures at spaced distances along the path. Dependency-property change
 * callbacks rebuild the derived state: Data rebuilds MyPathParts and Geometry, the brush
 * properties rebuild their resources, ImageSources rebuilds ImageTextures, and the three
 * tip-effect collections rebuild their shader lists. DoRender checks the guard conditions, then
 * calls RenderBody with an aspect correction. In stamping mode each stamp gets its own animation
 * time, staggered by its index through GetDelayAndRatio and GetAnimationTime, plus a
 * stage-dependent shader list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Collections.ObjectModel;
using Quarovan.WPFLib.Resources;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLibCore.View;
using Quarovan.WPFLib.Effect;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    /// <summary>
    /// Uses many members it inherits from StageHandleControlBase, for example DoBind, StageSelect,
    /// CurrentStage, AnimationDuration, IncludeAction and RecreatePixelShaderEffects.
    /// </summary>
    public class PathControl : StageHandleControlBase
    {
        /// <summary>
        /// Changing Data calls OnChangeData, which reparses the whole string. DoRender draws
        /// nothing while Data is null or empty.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(string), typeof(PathControl), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender, OnChangeData));
        /// <summary>
        /// Read only through ActiveStrokeWidth. In stamping mode it sets both the stamp width and
        /// the spacing unit, and a value of 0 or less makes the regional branch draw nothing.
        /// </summary>
        public static readonly DependencyProperty StrokeWidthProperty =
            DependencyProperty.Register("StrokeWidth", typeof(double), typeof(PathControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ExtStrokeWidthProperty =
            DependencyProperty.Register("ExtStrokeWidth", typeof(double[]), typeof(PathControl), new FrameworkPropertyMetadata(new double[0], FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Changing it calls OnChangedFaceBrush, which rebuilds FaceBrushResource through
        /// SetFaceBrush.
        /// </summary>
        public static readonly DependencyProperty FaceBrushProperty =
            DependencyProperty.Register("FaceBrush", typeof(IBasicViewModel), typeof(PathControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnChangedFaceBrush));
        /// <summary>
        /// Changing it rebuilds PathBrushResource. The stroke branch of RenderBody draws only when
        /// that resource exists.
        /// </summary>
        public static readonly DependencyProperty PathBrushProperty =
            DependencyProperty.Register("PathBrush", typeof(IBasicViewModel), typeof(PathControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnChangedPathBrush));
        /// <summary>
        /// WPF keeps a metadata default value as one instance, so every control that never sets
        /// this property sees the same collection object. The same holds for the other collection
        /// defaults in this class.
        /// </summary>
        public static readonly DependencyProperty ExtPathBrushesProperty =
            DependencyProperty.Register("ExtPathBrushes", typeof(ObservableCollection<IBasicViewModel>), typeof(PathControl), new FrameworkPropertyMetadata(new ObservableCollection<IBasicViewModel>(), FrameworkPropertyMetadataOptions.AffectsRender, OnChangedExtPathBrushes));
        public static readonly DependencyProperty StrokeStartLineCapProperty =
            DependencyProperty.Register("StrokeStartLineCap", typeof(StrokeLineCap), typeof(PathControl), new PropertyMetadata(StrokeLineCap.Flat));
        public static readonly DependencyProperty StrokeEndLineCapProperty =
            DependencyProperty.Register("StrokeEndLineCap", typeof(StrokeLineCap), typeof(PathControl), new PropertyMetadata(StrokeLineCap.Flat));
        /// <summary>
        /// In stroke mode this goes into the pen. In stamping mode each entry is multiplied by the
        /// stroke width to give the gap to the next stamp, cycling through the entries, and an
        /// empty array means a gap of twice the width.
        /// </summary>
        public static readonly DependencyProperty StrokeDashArrayProperty =
            DependencyProperty.Register("StrokeDashArray", typeof(double[]), typeof(PathControl), new PropertyMetadata(new double[] { 1.0, 2.0 }));
        public static readonly DependencyProperty StrokeDashCapPropery =
            DependencyProperty.Register("StrokeDashCap", typeof(StrokeLineCap), typeof(PathControl), new PropertyMetadata(StrokeLineCap.Flat));
        /// <summary>
        /// In stamping mode this is the distance of the first stamp from the path start, multiplied
        /// by the same 1024 scale that RenderBody uses for path lengths.
        /// </summary>
        public static readonly DependencyProperty StrokeDashOffsetProperty =
            DependencyProperty.Register("StrokeDashOffset", typeof(double), typeof(PathControl), new PropertyMetadata(0.0));
        public static readonly DependencyProperty StrokeLineJoinProperty =
            DependencyProperty.Register("StrokeLineJoin", typeof(StrokeLineJoin), typeof(PathControl), new PropertyMetadata(StrokeLineJoin.Miter));
        public static readonly DependencyProperty StrokeMiterLimitProperty =
            DependencyProperty.Register("StrokeMiterLimit", typeof(double), typeof(PathControl), new PropertyMetadata(10.0));
        public static readonly DependencyProperty StrokeTypeProperty =
            DependencyProperty.Register("StrokeType", typeof(PathStrokeType), typeof(PathControl), new PropertyMetadata(PathStrokeType.Normal));
        public static readonly DependencyProperty ImageSourcesProperty =
            DependencyProperty.Register("ImageSources", typeof(ICollection<string>), typeof(PathControl), new FrameworkPropertyMetadata(new List<string>(), FrameworkPropertyMetadataOptions.AffectsRender, OnChangedImageSources));
        /// <summary>
        /// Used only in stamping mode, where it is scaled by 1024 and subtracted from the measured
        /// path length, so stamps stop that far before the end.
        /// </summary>
        public static readonly DependencyProperty StrokeEndDashOffsetProperty =
            DependencyProperty.Register("StrokeEndDashOffset", typeof(double), typeof(PathControl), new PropertyMetadata(0.0));

        /// <summary>
        /// BeginPos and EndPos are read through GetAnimateValue rather than GetValue.
        /// </summary>
        public static readonly DependencyProperty BeginPosProperty =
            DependencyProperty.Register("BeginPos", typeof(double), typeof(PathControl), new PropertyMetadata(0.0));
        public static readonly DependencyProperty EndPosProperty =
            DependencyProperty.Register("EndPos", typeof(double), typeof(PathControl), new PropertyMetadata(1.0));

        /// <summary>
        /// The shaders built from this collection are applied to stamps in every stage. The Prev
        /// and Post collections below feed the lists that GetActiveTipEffects combines with this
        /// one.
        /// </summary>
        public static readonly DependencyProperty TipEffectsProperty =
            DependencyProperty.Register("TipEffects", typeof(ObservableCollection<PencilViewModelBase>), typeof(PathControl), new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>(), FrameworkPropertyMetadataOptions.AffectsRender, OnChangedTipEffects));

        public static readonly DependencyProperty PrevTipEffectsProperty =
            DependencyProperty.Register("PrevTipEffects", typeof(ObservableCollection<PencilViewModelBase>), typeof(PathControl), new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>(), FrameworkPropertyMetadataOptions.AffectsRender, OnChangedPrevTipEffects));
        public static readonly DependencyProperty PostTipEffectsProperty =
            DependencyProperty.Register("PostTipEffects", typeof(ObservableCollection<PencilViewModelBase>), typeof(PathControl), new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>(), FrameworkPropertyMetadataOptions.AffectsRender, OnChangedPostTipEffects));
        public static readonly DependencyProperty PrevTypeProperty =
            DependencyProperty.Register("PrevType", typeof(TextPickupType), typeof(PathControl), new FrameworkPropertyMetadata(TextPickupType.Forward, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// The overlap rate that GetDelayAndRatio uses while CurrentStage is Prev. PostOverWrapRate
        /// and OverWrapRate cover the Post stage and every other stage.
        /// </summary>
        public static readonly DependencyProperty PrevOverWrapRateProperty =
            DependencyProperty.Register("PrevOverWrapRate", typeof(double), typeof(PathControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty PostTypeProperty =
            DependencyProperty.Register("PostType", typeof(TextPickupType), typeof(PathControl), new FrameworkPropertyMetadata(TextPickupType.Forward, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty PostOverWrapRateProperty =
            DependencyProperty.Register("PostOverWrapRate", typeof(double), typeof(PathControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty PickupTypeProperty =
            DependencyProperty.Register("PickupType", typeof(TextPickupType), typeof(PathControl), new FrameworkPropertyMetadata(TextPickupType.Forward, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty OverWrapRateProperty =
            DependencyProperty.Register("OverWrapRate", typeof(double), typeof(PathControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Multiplied by AnimationDuration to give the base time that GetAnimationTime then
        /// staggers per stamp. The default of 1.0 starts from the full duration.
        /// </summary>
        public static readonly DependencyProperty TipAnimePosProperty =
            DependencyProperty.Register("TipAnimePos", typeof(double), typeof(PathControl), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch", typeof(StretchMode), typeof(PathControl), new FrameworkPropertyMetadata(StretchMode.None, FrameworkPropertyMetadataOptions.AffectsRender));


        /// <summary>
        /// Brush resources created from the view-model properties. This class owns them and
        /// disposes them when they are replaced and in Dispose.
        /// </summary>
        protected ResourceBase FaceBrushResource;
        protected ResourceBase PathBrushResource;
        protected ResourceBase[] ExtPathBrushResource;
        /// <summary>
        /// Parsed path commands, in Data order. DoRender skips drawing while this array is empty.
        /// </summary>
        protected PathGeometryParts[] MyPathParts;
        /// <summary>
        /// Built from MyPathParts by ReCreateMyPath. RenderBody returns without drawing while it is
        /// null.
        /// </summary>
        protected CD2DPathGeometry Geometry;
        /// <summary>
        /// Source textures taken from ImageStocker, one per entry of ImageSources, used in turn for
        /// successive stamps.
        /// </summary>
        protected DesignTexture[] ImageTextures;
        /// <summary>
        /// Each table holds the mapping for one tip-effect list. The Recreate methods replace it
        /// with a fresh table and pass the old one in as orgeffects.
        /// </summary>
        private Hashtable _tipeffectshash = new Hashtable(11);
        private Hashtable _prevtipeffectshash = new Hashtable(11);
        private Hashtable _posttipeffectshash = new Hashtable(11);

        /// <summary>
        /// Starts every array as empty and every shader list as a new list, so the length checks
        /// and foreach loops in DoRender, GetActiveTipEffects and the Set methods work before any
        /// property has been set.
        /// </summary>
        public PathControl()
        {
            FaceBrushResource = null;
            PathBrushResource = null;
            ExtPathBrushResource = new ResourceBase[0];
            Geometry = null;
            MyPathParts = new PathGeometryParts[0];
            ImageTextures = new DesignTexture[0];
            TipPixelShaders = new List<IPixelShader>();
            PrevTipPixelShaders = new List<IPixelShader>();
            PostTipPixelShaders = new List<IPixelShader>();
        }

        /// <summary>
        /// Calls base.Dispose first, then, only for a managed dispose, releases the brush
        /// resources, the geometry and the image textures owned here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (FaceBrushResource != null)
                {
                    FaceBrushResource.Dispose();
                    FaceBrushResource = null;
                }
                if (PathBrushResource != null)
                {
                    PathBrushResource.Dispose();
                    PathBrushResource = null;
                }
                if (ExtPathBrushResource != null)
                {
                    foreach (var item in ExtPathBrushResource) if (item != null) item.Dispose();
                    ExtPathBrushes = null;
                }
                if (Geometry != null)
                {
                    Geometry.Dispose();
                    Geometry = null;
                }
                if (ImageTextures != null)
                {
                    foreach (var item in ImageTextures) if (item != null) item.Dispose();
                    ImageTextures = null;
                }
            }
        }

        /// <summary>
        /// Registers each dependency property with DoBind. The two-argument calls pass a name other
        /// than the property's own, such as "ActiveExtPathBrushes" for ExtPathBrushesProperty.
        /// base.DataBinding runs after all the bindings of this class.
        /// </summary>
        protected override void DataBinding()
        {
            DoBind(StrokeWidthProperty);
            DoBind(ExtStrokeWidthProperty);
            DoBind(ExtPathBrushesProperty, "ActiveExtPathBrushes");
            DoBind(PixelShaderEffectsProperty, "ActiveEffects");
            DoBind(FaceBrushProperty);
            DoBind(PathBrushProperty);
            DoBind(MatrixsProperty, "ActiveMatrixs");
            DoBind(AnimationsProperty, "ActiveAnimations");
            DoBind(ActiveProperty);
            DoBind(VisibilityProperty);
            DoBind(DataProperty);
            DoBind(StrokeStartLineCapProperty);
            DoBind(StrokeEndLineCapProperty);
            DoBind(StrokeDashArrayProperty);
            DoBind(StrokeDashCapPropery);
            DoBind(StrokeDashOffsetProperty);
            DoBind(StrokeLineJoinProperty);
            DoBind(StrokeMiterLimitProperty);
            DoBind(StrokeTypeProperty);
            DoBind(ImageSourcesProperty);
            DoBind(StrokeEndDashOffsetProperty);
            DoBind(BeginPosProperty);
            DoBind(EndPosProperty);
            DoBind(TipEffectsProperty, "ActiveTipEffects");
            DoBind(PrevTipEffectsProperty, "ActivePrevTipEffects");
            DoBind(PostTipEffectsProperty, "ActivePostTipEffects");
            DoBind(PrevTypeProperty);
            DoBind(PostTypeProperty);
            DoBind(PrevOverWrapRateProperty);
            DoBind(PostOverWrapRateProperty);
            DoBind(PickupTypeProperty);
            DoBind(OverWrapRateProperty);
            DoBind(TipAnimePosProperty);
            DoBind(StretchProperty);
            DoBind(TopPosProperty);
            DoBind(LeftPosProperty);
            DoBind(WidthProperty);
            DoBind(HeightProperty);
            base.DataBinding();
        }

        /// <summary>
        /// AnimationTime is updated from StageSelect before the guard checks, so it tracks
        /// CurrentTime even on frames where nothing is drawn.
        /// </summary>
        public override void DoRender(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            AnimationTime = StageSelect(CurrentTime);
            if (!Active)
                return;
            if (Visibility != System.Windows.Visibility.Visible)
                return;
            if (string.IsNullOrEmpty(Data))
                return;
            if (MyPathParts.Length == 0)
                return;

            // The correction factor is the render target's aspect ratio divided by the logical
            // aspect. Example: a 16:9 target over a 4:3 logical area gives about 1.333. destwidth
            // is passed as 1.0, so the extra x-scaling applied before shaders has no effect here.
            var aspect = rendertarget.GetAspectRatio() / CalcLogicalAspect();
            RenderBody(rendertarget, matrix, aspect, 1.0);
        }

        /// <summary>
        /// Builds a new list on each call, in this order: the Prev shaders, then the normal ones,
        /// then the Post shaders, but the Post shaders only while CurrentStage is Post. Prev
        /// shaders stay in the list in every stage.
        /// </summary>
        private List<IPixelShader> GetActiveTipEffects()
        {
            if (IncludeAction)
            {
                List<IPixelShader> tempshaders = new List<IPixelShader>();
                foreach (var shader in PrevTipPixelShaders)
                {
                    tempshaders.Add(shader);
                }
                foreach (var shader in TipPixelShaders)
                {
                    tempshaders.Add(shader);
                }
                if (CurrentStage == PlayStage.Post)
                {
                    foreach (var shader in PostTipPixelShaders)
                    {
                        tempshaders.Add(shader);
                    }
                }
                return tempshaders;
            }
            else
            {
                List<IPixelShader> tempshaders = new List<IPixelShader>();
                foreach (var shader in PrevTipPixelShaders)
                {
                    tempshaders.Add(shader);
                }
                foreach (var shader in TipPixelShaders)
                {
                    tempshaders.Add(shader);
                }
                if (CurrentStage == PlayStage.Post)
                {
                    foreach (var shader in PostTipPixelShaders)
                    {
                        tempshaders.Add(shader);
                    }
                }
                return tempshaders;
            }
        }

        /// <summary>
        /// Repeats the spacing loop of RenderBody without drawing, so the count equals the number
        /// of loop passes there. Example: len 1000, pos 0, width 0.1, scale 1024 and dash array
        /// {1,2} give steps of 102.4 and 204.8. The positions reached are 102.4, 307.2, 409.6,
        /// 614.4, 716.8, 921.6 and 1024, so the count is 7. RenderBody calls it only when
        /// ActiveStrokeWidth is positive.
        /// </summary>
        private int GetTipCount(double len, double pos, double scale)
        {
            int count = 0;
            int dasharrayindex = 0;
            while (pos < len)
            {
                if (StrokeDashArray.Length == 0)
                {
                    pos += ActiveStrokeWidth * 2 * scale;
                }
                else
                {
                    pos += StrokeDashArray[dasharrayindex++] * ActiveStrokeWidth * scale;
                    dasharrayindex %= StrokeDashArray.Length;
                }
                count++;
            }
            return count;
        }

        /// <summary>
        /// Throws PhotoMovieException for a null target or matrix, and returns quietly when no
        /// geometry has been parsed. Regional and RegionalSeries stamp textures along the path, the
        /// two fill types return at once, and any other stroke type draws the geometry with
        /// PathBrushResource.
        /// </summary>
        protected void RenderBody(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, double aspect, double destwidth)
        {
            if (rendertarget == null) throw new PhotoMovieException(BasicErrorCode.ArgumentNull, "rendertarget", this.GetType());
            if (matrix == null) throw new PhotoMovieException(BasicErrorCode.ArgumentNull, "matrix", this.GetType());
            if (Geometry == null) return;

            var time = StageSelect(CurrentTime);
            AnimationTime = time;
            // For these two stroke types the method ends here without drawing anything.
            if (StrokeType == PathStrokeType.FillAndStroke || StrokeType == PathStrokeType.StrokeAndFill)
                return;
            if (StrokeType == PathStrokeType.Regional || StrokeType == PathStrokeType.RegionalSeries)
            {
                if (ImageTextures != null && ImageTextures.Length > 0 && ActiveStrokeWidth > 0)
                {
                    // Path measurement happens in a space scaled by the aspect and then by 1024 on
                    // both axes. For this reason widths and offsets are multiplied by imagebase,
                    // and stamp points are divided by it again before use.
                    var imagebase = 1024;
                    var layoutmat = new DesignMatrix4x4();
                    MatrixCalculator.MatrixScaling(layoutmat, aspect, 1, 1);
                    MatrixCalculator.MatrixScaling(layoutmat, imagebase, imagebase, 1);

                    // Holds size-reduced copies of the source textures, one slot per source, made
                    // only for this call. The finally block disposes them even when drawing
                    // throws.
                    var texs = new DesignTexture[ImageTextures.Length];
                    try
                    {
                        var pathlen = 0.0;
                        pathlen = Geometry.GetLength(rendertarget, layoutmat);

                        var pos = StrokeDashOffset * imagebase;
                        var imageindex = 0;
                        var dasharrayindex = 0;
                        // The effective end of the stamping range, shortened by the scaled end
                        // offset.
                        pathlen -= StrokeEndDashOffset * imagebase;
                        var delayindex = 0;
                        // The stamp count comes first, because the per-stamp delay and the time
                        // stretch ratio both depend on the total number of stamps.
                        var tipcount = GetTipCount(pathlen, pos, imagebase);
                        var delayparam = GetDelayAndRatio(tipcount);
                        var basetippos = TipAnimePos;
                        // Each pass is one stamp slot. delayindex advances on every pass, even
                        // when a stamp is skipped, so the stagger follows the position along the
                        // path.
                        while (pos < pathlen)
                        {
                            PositionGetter pg = new PositionGetter();
                            // Sets the shared AnimationTime for this stamp. A value of -1 means
                            // the stamp has not started yet, and the check below skips it.
                            AnimationTime = GetAnimationTime(basetippos, delayparam, delayindex);
                            // Fills pg with the point at distance pos along the path and its
                            // direction vector, both measured under layoutmat.
                            Geometry.GetPoint(rendertarget, layoutmat, pos, pathlen / 2048, pg);
                            if (StrokeDashArray.Length == 0)
                            {
                                pos += ActiveStrokeWidth * 2 * imagebase;
                            }
                            else
                            {
                                pos += StrokeDashArray[dasharrayindex++] * ActiveStrokeWidth * imagebase;
                                dasharrayindex %= StrokeDashArray.Length;
                            }
                            // A stamp is drawn only once its time is non-negative and its source
                            // texture exists. imageindex advances only when a stamp is drawn, so
                            // skipped slots do not use up an image.
                            if (AnimationTime >= 0 && ImageTextures[imageindex] != null)
                            {
                                var width = ActiveStrokeWidth;
                                var texsize = ImageTextures[imageindex].GetSize();
                                // Keeps the texture's proportions, corrected by the aspect.
                                // Example: width 0.1, a 200×100 texture and aspect 1.5 give a
                                // height of 0.1 × 100 / 200 × 1.5 = 0.075.
                                var height = width * texsize.Height / texsize.Width*aspect;
                                var point = pg.Pos;
                                point.X = point.X / imagebase;
                                point.Y = point.Y / imagebase;
                                var imagelayoutmat = new DesignMatrix4x4();
                                // Scales the unit square to the stamp size and centres it on the
                                // origin, so the rotation below turns it about its own centre.
                                MatrixCalculator.MatrixScaling(imagelayoutmat, width, height, 1);
                                MatrixCalculator.MatrixTranslation(imagelayoutmat, -width / 2, -height / 2, 0);
                                IList<IPixelShader> effects;
                                // Only Regional turns stamps to follow the path direction.
                                // RegionalSeries stamps stay unrotated.
                                if (StrokeType == PathStrokeType.Regional)
                                {
                                    var vect = pg.Vect;
                                    if (vect.X != 0)
                                    {
                                        // Atan gives an angle in (-90°, 90°), and 90° or 270° is
                                        // added depending on the sign of X. Example: (1,0) gives
                                        // π/2 and (-1,0) gives 3π/2. Turning is done between a
                                        // scaling by aspect and its inverse.
                                        var theta = Math.Atan(vect.Y / vect.X);
                                        if (vect.X < 0) theta += 270 * Math.PI / 180;
                                        else theta += 90 * Math.PI / 180;
                                        MatrixCalculator.MatrixScaling(imagelayoutmat, aspect, 1, 1);
                                        MatrixCalculator.MatrixRotationZ(imagelayoutmat, theta);
                                        MatrixCalculator.MatrixScaling(imagelayoutmat, 1 / aspect, 1, 1);
                                    }
                                    else if (vect.Y > 0)
                                    {
                                        MatrixCalculator.MatrixScaling(imagelayoutmat, aspect, 1, 1);
                                        MatrixCalculator.MatrixRotationZ(imagelayoutmat, Math.PI);
                                        MatrixCalculator.MatrixScaling(imagelayoutmat, 1/aspect, 1, 1);
                                    }
                                }
                                // Moves the stamp to the path point. X is divided by aspect to
                                // undo the aspect scaling that layoutmat applied during
                                // measurement. The caller's matrix is then applied last.
                                MatrixCalculator.MatrixTranslation(imagelayoutmat, point.X/aspect, point.Y, 0);
                                MatrixCalculator.Mul(imagelayoutmat, matrix);
                                // The reduced copy is made on first use, then reused while its
                                // size stays strictly within 80% to 120% of the size it renders
                                // at. Example: a rendered size of 100×50 accepts widths between 80
                                // and 120 and heights between 40 and 60, and anything else is
                                // rebuilt.
                                if (texs[imageindex] == null)
                                {
                                    texs[imageindex] = ImageHelper.ReduceTexture(rendertarget, imagelayoutmat, ImageTextures[imageindex]);
                                }
                                else
                                {
                                    var texlayoutsize = rendertarget.GetRenderingSize(new Rect(0, 0, 1, 1), imagelayoutmat);
                                    var texsize1 = texs[imageindex].GetSize();
                                    var minw = texlayoutsize.Width * 0.8;
                                    var minh = texlayoutsize.Height * 0.8;
                                    var maxw = texlayoutsize.Width * 1.2;
                                    var maxh = texlayoutsize.Height * 1.2;
                                    if (!(minw < texsize1.Width && texsize1.Width < maxw && minh < texsize1.Height && texsize1.Height < maxh))
                                    {
                                        texs[imageindex].Dispose();
                                        texs[imageindex] = ImageHelper.ReduceTexture(rendertarget, imagelayoutmat, ImageTextures[imageindex]);
                                    }
                                }
                                // The shader list is rebuilt for every stamp. With no shaders the
                                // texture is drawn directly. Otherwise a copy of the matrix,
                                // scaled in x by destwidth, goes to DoPixelShader with the full
                                // unit rectangle as both source and destination.
                                effects = GetActiveTipEffects();
                                if (effects.Count == 0)
                                {
                                    rendertarget.DrawTexture(texs[imageindex], imagelayoutmat);
                                }
                                else
                                {
                                    var srcrc = new Rect(0, 0, 1, 1);
                                    var layout1 = new DesignMatrix4x4();
                                    layout1.Copy(imagelayoutmat);
                                    MatrixCalculator.MatrixScaling(layout1, destwidth, 1, 1);
                                    DoPixelShader(effects, rendertarget, texs[imageindex], srcrc, srcrc, layout1);
                                }
                                // Cycles through the source images. With three images the drawn
                                // stamps use images 0, 1, 2, 0, 1 and so on.
                                imageindex++;
                                imageindex %= ImageTextures.Length;
                            }
                            delayindex++;
                        }
                    }
                    finally
                    {
                        for (int i = 0; i < texs.Length; i++)
                        {
                            if (texs[i] != null) texs[i].Dispose();
                        }
                    }
                }
            }
            else
            {
                // Builds a pen from the cap, dash, join and miter properties, then draws the
                // geometry at ActiveStrokeWidth, with the brush taken at the current
                // AnimationTime.
                if (PathBrushResource != null)
                {
                    var pen = new CD2DPenStyle(StrokeStartLineCap, StrokeEndLineCap, StrokeDashArray, StrokeDashCap, StrokeDashOffset, StrokeLineJoin, StrokeMiterLimit);
                    var brush = PathBrushResource.GetResource(rendertarget, AnimationTime);
                    rendertarget.DrawPathGeometry(0,0,ActiveStrokeWidth,matrix, Geometry, null, brush, pen);
                }
            }
        }

        /// <summary>
        /// Failures of type CommonException are reported here and not passed on to the caller.
        /// </summary>
        public void SetFaceBrush()
        {
            // The old resource is disposed first. A null FaceBrush leaves FaceBrushResource null,
            // and RenderBody's brush branch is skipped whenever PathBrushResource is null.
            if (FaceBrushResource != null)
            {
                FaceBrushResource.Dispose();
                FaceBrushResource = null;
            }
            if (FaceBrush == null) return;
            try
            {
                FaceBrushResource = ObjectCreator.CreateResource(FaceBrush.TargetControl);
                FaceBrushResource.Initialize(FaceBrush);
                FaceBrushResource.Parent = this;
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }

        /// <summary>
        /// Disposes the previous resource, then creates and initializes one from
        /// PathBrush.TargetControl and makes this control its parent. A CommonException is reported
        /// and not rethrown.
        /// </summary>
        public void SetPathBrush()
        {
            if (PathBrushResource != null)
            {
                PathBrushResource.Dispose();
                PathBrushResource = null;
            }
            if (PathBrush == null) return;
            try
            {
                PathBrushResource = ObjectCreator.CreateResource(PathBrush.TargetControl);
                PathBrushResource.Initialize(PathBrush);
                PathBrushResource.Parent = this;
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }

        /// <summary>
        /// Disposes every current resource, then rebuilds the whole array to match ExtPathBrushes
        /// index for index. An entry whose creation throws CommonException is reported and stays
        /// null, so later entries keep their positions. A null collection leaves an empty array.
        /// </summary>
        public void SetExtPathBrushes()
        {
            foreach (var res in ExtPathBrushResource)
                if (res != null) res.Dispose();
            if (ExtPathBrushes == null)
            {
                ExtPathBrushResource = new ResourceBase[0];
                return;
            }
            ExtPathBrushResource = new ResourceBase[ExtPathBrushes.Count];
            for (int i = 0; i < ExtPathBrushes.Count; i++)
            {
                try
                {
                    var res = ObjectCreator.CreateResource(ExtPathBrushes[i].TargetControl);
                    res.Initialize(ExtPathBrushes[i]);
                    res.Parent = this;
                    ExtPathBrushResource[i] = res;
                }
                catch (CommonException ex)
                {
                    ex.Report();
                    continue;
                }
            }
        }

        /// <summary>
        /// Parses one "x,y" token with double.TryParse under the current culture. Example: "10,20"
        /// gives (10,20). A token with no comma, such as "10", gives (0,0). An unparsable part
        /// stays 0, and parts after the second are ignored.
        /// </summary>
        private Point GetPoint(string str)
        {
            Point ret = new Point();
            double d;
            var array = str.Split(',');
            if (array.Length < 2) return ret;
            if (double.TryParse(array[0], out d)) ret.X = d;
            if (double.TryParse(array[1], out d)) ret.Y = d;
            return ret;
        }

        /// <summary>
        /// Every token must be a single command letter or one operand, with spaces, newlines or
        /// tabs between them. Example: "M 0,0 L 10,0 Q 5,5 10,10 Z". A multi-letter token such as
        /// "M0,0" throws. Single letters not in the switch are skipped.
        /// </summary>
        private void ReCreateMyPath()
        {
            var array = Data.Split(new char[] { ' ', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var pos = 0;
            var lineArray = new List<PathGeometryParts>();
            for (; pos < array.Length; pos++)
            {
                if (array[pos].Length != 1)
                {
                    throw new PhotoMovieException(BasicErrorCode.UnknownError, "PathData String Parse Error : CommandWord is One Letter. Need SpaceChar Between Values. (" + array[pos] + ")", this.GetType());
                }
                double d;
                switch (array[pos][0])
                {
                    case 'M': //MoveTo
                    case 'm':
                        var mp = GetPoint(array[pos + 1]);
                        // The boolean passed to each geometry part is true for the lowercase form
                        // of the command.
                        lineArray.Add(new MoveGeometry(mp.X, mp.Y, array[pos][0] == 'm'));
                        pos++;
                        break;
                    case 'L':
                    case 'l':
                        var lp = GetPoint(array[pos + 1]);
                        lineArray.Add(new LineGeometry(lp.X, lp.Y, array[pos][0] == 'l'));
                        pos++;
                        break;
                    case 'H':
                    case 'h':
                        // An H or V operand that does not parse adds no part, but its token is
                        // still consumed.
                        if (double.TryParse(array[pos + 1], out d))
                        {
                            lineArray.Add(new HorzLineGeometry(d, array[pos][0] == 'h'));
                        }
                        pos++;
                        break;
                    case 'V':
                    case 'v':
                        if (double.TryParse(array[pos + 1], out d))
                        {
                            lineArray.Add(new VertLineGeometry(d, array[pos][0] == 'v'));
                        }
                        pos++;
                        break;
                    // A cubic command takes the next three point tokens and a quadratic command
                    // the next two, and pos moves past all of them.
                    case 'C':
                    case 'c':
                        var dpp0 = GetPoint(array[pos + 1]);
                        var dpp1 = GetPoint(array[pos + 2]);
                        var dpp2 = GetPoint(array[pos + 3]);
                        lineArray.Add(new CBezierGeometry(dpp0.X, dpp0.Y, dpp1.X, dpp1.Y, dpp2.X, dpp2.Y, array[pos][0] == 'c'));
                        pos += 3;
                        break;
                    case 'Q':
                    case 'q':
                        var qp0 = GetPoint(array[pos + 1]);
                        var qp2 = GetPoint(array[pos + 2]);
                        lineArray.Add(new QBezierGeometry(qp0.X, qp0.Y, qp2.X, qp2.Y, array[pos][0] == 'q'));
                        pos += 2;
                        break;
                    case 'z':
                    case 'Z':
                        lineArray.Add(new CloseGeometry());
                        break;
                }
            }
            // Parsing replaces both MyPathParts and Geometry. RenderBody and DoRender read both.
            MyPathParts = lineArray.ToArray();

            Geometry = new CD2DPathGeometry();
            Geometry.CreateGeometry(MyPathParts, false);
        }

        /// <summary>
        /// Disposes the previous textures, then fetches one texture per source at its resolved full
        /// path, in enumeration order. The first source that ImageStocker cannot supply throws
        /// ResourceException and stops the rebuild.
        /// </summary>
        private void ReCreateIamgeSources()
        {
            foreach (var tex in ImageTextures)
                if (tex != null) tex.Dispose();
            ImageTextures = new DesignTexture[ImageSources.Count];
            var pos = 0;
            foreach (var src in ImageSources)
            {
                var path = PathSupport.GetFullPath(src);
                var stockedTex = ImageStocker.GetTextureRealSize( path);
                if (stockedTex == null) throw new ResourceException(BasicErrorCode.UnknownError, "Failed to Create Path ImageTip Texture (" + path + ")", this.GetType());
                ImageTextures[pos++] = stockedTex;
            }
        }

        /// <summary>
        /// Runs the base check, then the resource checks of the three shader lists, skipping null
        /// entries. It then validates each non-empty image source and appends a message made of the
        /// type-name header and the validation error for each source that fails.
        /// </summary>
        public override void ResourceCheck(List<string> checklist)
        {
            base.ResourceCheck(checklist);

            foreach (var effect in TipPixelShaders)
            {
                if (effect != null) effect.ResourceCheck(checklist);
            }
            foreach (var effect in PrevTipPixelShaders)
            {
                if (effect != null) effect.ResourceCheck(checklist);
            }
            foreach (var effect in PostTipPixelShaders)
            {
                if (effect != null) effect.ResourceCheck(checklist);
            }
            foreach (string src in ImageSources)
            {

                if (!string.IsNullOrEmpty(src))
                {
                    var error = ImageValidator.CheckValid(src);
                    if (error != ValidationError.OK)
                    {
                        var message = GetResourceCheckHeader(this.GetType().Name);
                        message += MakeErrorMessage.CreateResourceCheckError(src, error);
                        checklist.Add(message);
                    }
                }
            }
        }
        /// <summary>
        /// No try/catch surrounds this call, so a parse exception from ReCreateMyPath reaches
        /// whoever set Data.
        /// </summary>
        public static void OnChangeData(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var control = depend as PathControl;
            if (control == null) return;
            control.ReCreateMyPath();
        }
        /// <summary>
        /// Wraps SetFaceBrush so that a CommonException is reported and does not reach the property
        /// setter.
        /// </summary>
        public static void OnChangedFaceBrush(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var control = depend as PathControl;
            if (control == null) return;
            try
            {
                control.SetFaceBrush();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }
        public static void OnChangedPathBrush(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var control = depend as PathControl;
            if (control == null) return;
            try
            {
                control.SetPathBrush();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }
        /// <summary>
        /// Passes the change args and the collection handler to ResetCollectionChangeEvents, then
        /// rebuilds the resources for the new collection.
        /// </summary>
        public static void OnChangedExtPathBrushes(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var control = depend as PathControl;
            if (control == null) return;
            try
            {
                control.ResetCollectionChangeEvents(args, control.ExtPathBrushes_CollectionChanged);
                control.SetExtPathBrushes();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }
        /// <summary>
        /// Any change to the collection, whatever its action, rebuilds the whole resource array.
        /// </summary>
        void ExtPathBrushes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                SetExtPathBrushes();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }

        /// <summary>
        /// Rebuilds ImageTextures from the new source list, reporting a CommonException instead of
        /// throwing it.
        /// </summary>
        public static void OnChangedImageSources(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var control = depend as PathControl;
            if (control == null) return;
            try
            {
                control.ReCreateIamgeSources();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }

        /// <summary>
        /// Filled by RecreateTipEffects and read by GetActiveTipEffects and ResourceCheck. The
        /// private setter is used only from the constructor.
        /// </summary>
        protected List<IPixelShader> TipPixelShaders { get; private set; }
        /// <summary>
        /// Hands the collection handler to ResetCollectionChangeEvents with the change args, then
        /// rebuilds the shaders for the new collection. The Prev and Post callbacks below follow
        /// the same pattern.
        /// </summary>
        static void OnChangedTipEffects(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var control = depend as PathControl;
            if (control == null) return;
            control.ResetCollectionChangeEvents(args, control.TipEffects_CollectionChanged);
            control.RecreateTipEffects();
        }

        private void TipEffects_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RecreateTipEffects();
        }

        /// <summary>
        /// Swaps in a fresh table and passes the previous one as orgeffects, so the rebuild can
        /// consult the old mapping while filling the new one. It then calls DoUpdate.
        /// PlayStage.Normal tags this list.
        /// </summary>
        protected void RecreateTipEffects()
        {
            try
            {
                var orgeffects = _tipeffectshash;
                _tipeffectshash = new Hashtable(11);
                RecreatePixelShaderEffects(TipPixelShaders, _tipeffectshash, TipEffects, orgeffects, PlayStage.Normal);
                DoUpdate();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }

        protected List<IPixelShader> PrevTipPixelShaders { get; private set; }
        static void OnChangedPrevTipEffects(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var control = depend as PathControl;
            if (control == null) return;
            control.ResetCollectionChangeEvents(args, control.PrevTipEffects_CollectionChanged);
            control.RecreatePrevTipEffects();
        }

        private void PrevTipEffects_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RecreatePrevTipEffects();
        }

        /// <summary>
        /// Same rebuild as RecreateTipEffects, for the Prev list, its own table and PlayStage.Prev.
        /// </summary>
        protected void RecreatePrevTipEffects()
        {
            try
            {
                var orgeffects = _prevtipeffectshash;
                _prevtipeffectshash = new Hashtable(11);
                RecreatePixelShaderEffects(PrevTipPixelShaders, _prevtipeffectshash, PrevTipEffects, orgeffects, PlayStage.Prev);
                DoUpdate();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }

        protected List<IPixelShader> PostTipPixelShaders { get; private set; }
        static void OnChangedPostTipEffects(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            var control = depend as PathControl;
            if (control == null) return;
            control.ResetCollectionChangeEvents(args, control.PostTipEffects_CollectionChanged);
            control.RecreatePostTipEffects();
        }

        private void PostTipEffects_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RecreatePostTipEffects();
        }

        /// <summary>
        /// Same rebuild as RecreateTipEffects, for the Post list, its own table and PlayStage.Post.
        /// </summary>
        protected void RecreatePostTipEffects()
        {
            try
            {
                var orgeffects = _posttipeffectshash;
                _posttipeffectshash = new Hashtable(11);
                RecreatePixelShaderEffects(PostTipPixelShaders, _posttipeffectshash, PostTipEffects, orgeffects, PlayStage.Post);
                DoUpdate();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }

        /// <summary>
        /// With n stamps, duration D and overlap rate r, tempval = 1 / (n − n·r + r), delay = D·(1
        /// − tempval)/(n − 1) and ratio = 1/tempval. Example: n = 5, r = 0.5, D = 1000 gives
        /// tempval 1/3, delay 166 after truncation, and ratio 3. With r = 1 the delay is 0 and all
        /// stamps animate together. With r = 0 the delay is D/n, so stamps run one after another.
        /// Fewer than two stamps give (0, 0).
        /// </summary>
        protected virtual DelayAndRatio GetDelayAndRatio(int targetcount)
        {
            if (targetcount < 2)
                return new DelayAndRatio(0, 0);
            double rate;
            if (CurrentStage == PlayStage.Post)
            {
                rate = PostOverWrapRate;
            }
            else if (CurrentStage == PlayStage.Prev)
            {
                rate = PrevOverWrapRate;
            }
            else
            {
                rate = OverWrapRate;
            }
            double ratio;
            var tempval = 1 / (targetcount - targetcount * rate + rate);
            var delay = (long)(AnimationDuration * (1 - tempval) / (targetcount - 1));
            //遅れ幅の分だけ遅く終わるので、すべてのストロークが終わった後の経過時間が、期待値通りになるよう補正する
            ratio = 1 / tempval;
            return new DelayAndRatio(delay, ratio);
        }

        /// <summary>
        /// Starts from D·tippos, subtracts index × delay, marks a negative result as -1 (not
        /// started), and otherwise stretches the remainder by the ratio. Example, using the values
        /// above with tippos 0.5: the base is 500. Index 2 gives (500 − 332)·3 = 504, and index 4
        /// gives -1. At tippos 1, index 4 gives (1000 − 664)·3 = 1008. A delay of 0 returns the
        /// base time unchanged.
        /// </summary>
        protected virtual long GetAnimationTime(double tippos, DelayAndRatio delayparam, int delayindex)
        {
            long animetime = (long)(AnimationDuration * tippos);
            if (delayparam.Delay != 0)
            {
                animetime -= delayindex * delayparam.Delay;
                if (animetime < 0) animetime = -1;
                else if (delayparam.Ratio == 0) animetime = AnimationDuration;
                else animetime = (long)(animetime * delayparam.Ratio);
            }
            return animetime;
        }
        /// <summary>
        /// In the Prev and Post stages this returns AnimationTime only while that stage is running,
        /// and otherwise its end or start value. Otherwise, without IncludeAction, time is clamped
        /// to the main span. Example: Duration 10000, Prev 2000 and Post 3000 give a maximum of
        /// 5000. CurrentTime 1500 returns 0, and CurrentTime 8000 returns 5000.
        /// </summary>
        public override long AnimationTimeByStage(PlayStage stage)
        {
            if (stage == PlayStage.Prev)
            {
                if (CurrentTime < PrevDurationTime) return AnimationTime;
                return PrevDurationTime;
            }
            if (stage == PlayStage.Post)
            {
                var postduration = PostDurationTime;
                if (CurrentTime - (Duration - postduration) > 0)
                    return AnimationTime;
                return 0;
            }
            if (IncludeAction)
                return CurrentTime;
            var playtime = CurrentTime - PrevDurationTime;
            if (playtime < 0) return 0;
            var maxtime = Duration - (PrevDurationTime + PostDurationTime);
            if (playtime > maxtime) return maxtime;
            return AnimationTime;
        }
        /// <summary>
        /// Every stroke-width use in drawing and spacing goes through this property, so a derived
        /// class can substitute its own width by overriding it.
        /// </summary>
        protected virtual double ActiveStrokeWidth { get { return StrokeWidth; } }
        #region Properties

        public string Data { get { return (string)GetValue(DataProperty); } set { SetValue(DataProperty, value); } }
        public double StrokeWidth { get { return (double)GetValue(StrokeWidthProperty); } set { SetValue(StrokeWidthProperty, value); } }
        public double[] ExtStrokeWidth { get { return (double[])GetValue(ExtStrokeWidthProperty); } set { SetValue(ExtStrokeWidthProperty, value); } }
        public IBasicViewModel FaceBrush { get { return (IBasicViewModel)GetValue(FaceBrushProperty); } set { SetValue(FaceBrushProperty, value); } }
        public IBasicViewModel PathBrush { get { return (IBasicViewModel)GetValue(PathBrushProperty); } set { SetValue(PathBrushProperty, value); } }
        public ObservableCollection<IBasicViewModel> ExtPathBrushes { get { return (ObservableCollection<IBasicViewModel>)GetValue(ExtPathBrushesProperty); } set { SetValue(ExtPathBrushesProperty, value); } }
        public StrokeLineCap StrokeStartLineCap { get { return (StrokeLineCap)GetValue(StrokeStartLineCapProperty); } set { SetValue(StrokeStartLineCapProperty, value); } }
        public StrokeLineCap StrokeEndLineCap { get { return (StrokeLineCap)GetValue(StrokeEndLineCapProperty); } set { SetValue(StrokeEndLineCapProperty, value); } }
        public double[] StrokeDashArray { get { return (double[])GetValue(StrokeDashArrayProperty); } set { SetValue(StrokeDashArrayProperty, value); } }
        public StrokeLineCap StrokeDashCap { get { return (StrokeLineCap)GetValue(StrokeDashCapPropery); } set { SetValue(StrokeDashCapPropery, value); } }
        public double StrokeDashOffset { get { return (double)GetValue(StrokeDashOffsetProperty); } set { SetValue(StrokeDashOffsetProperty, value); } }
        public StrokeLineJoin StrokeLineJoin { get { return (StrokeLineJoin)GetValue(StrokeLineJoinProperty); } set { SetValue(StrokeLineJoinProperty, value); } }
        public double StrokeMiterLimit { get { return (double)GetValue(StrokeMiterLimitProperty); } set { SetValue(StrokeMiterLimitProperty, value); } }
        public PathStrokeType StrokeType { get { return (PathStrokeType)GetValue(StrokeTypeProperty); } set { SetValue(StrokeTypeProperty, value); } }
        public ICollection<string> ImageSources { get { return (ICollection<string>)GetValue(ImageSourcesProperty); } set { SetValue(ImageSourcesProperty, value); } }
        public double StrokeEndDashOffset { get { return (double)GetValue(StrokeEndDashOffsetProperty); } set { SetValue(StrokeEndDashOffsetProperty, value); } }

        /// <summary>
        /// Read through GetAnimateValue rather than GetValue, unlike most properties here.
        /// </summary>
        public double BeginPos { get { return (double)GetAnimateValue(BeginPosProperty); } set { SetValue(BeginPosProperty, value); } }
        public double EndPos { get { return (double)GetAnimateValue(EndPosProperty); } set { SetValue(EndPosProperty, value); } }

        public ObservableCollection<PencilViewModelBase> TipEffects { get { return (ObservableCollection<PencilViewModelBase>)GetValue(TipEffectsProperty); } set { SetValue(TipEffectsProperty, value); } }
        public ObservableCollection<PencilViewModelBase> PrevTipEffects { get { return (ObservableCollection<PencilViewModelBase>)GetValue(PrevTipEffectsProperty); } set { SetValue(PrevTipEffectsProperty, value); } }
        public ObservableCollection<PencilViewModelBase> PostTipEffects { get { return (ObservableCollection<PencilViewModelBase>)GetValue(PostTipEffectsProperty); } set { SetValue(PostTipEffectsProperty, value); } }
        public TextPickupType PrevType { get { return (TextPickupType)GetValue(PrevTypeProperty); } set { SetValue(PrevTypeProperty, value); } }
        public double PrevOverWrapRate { get { return (double)GetValue(PrevOverWrapRateProperty); } set { SetValue(PrevOverWrapRateProperty, value); } }
        public TextPickupType PostType { get { return (TextPickupType)GetValue(PostTypeProperty); } set { SetValue(PostTypeProperty, value); } }
        public double PostOverWrapRate { get { return (double)GetValue(PostOverWrapRateProperty); } set { SetValue(PostOverWrapRateProperty, value); } }
        public TextPickupType PickupType { get { return (TextPickupType)GetValue(PickupTypeProperty); } set { SetValue(PickupTypeProperty, value); } }
        public double OverWrapRate { get { return (double)GetValue(OverWrapRateProperty); } set { SetValue(OverWrapRateProperty, value); } }

        /// <summary>
        /// Read through GetAnimateValue, so RenderBody sees the animated value of this property
        /// when it computes each stamp's base time.
        /// </summary>
        public double TipAnimePos { get { return (double)GetAnimateValue(TipAnimePosProperty); } set { SetValue(TipAnimePosProperty, value); } }
        public StretchMode Stretch { get { return (StretchMode)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }
        #endregion
    }
}
