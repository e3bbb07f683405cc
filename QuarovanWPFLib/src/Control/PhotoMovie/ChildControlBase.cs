/*
 * Serves as the abstract base for drawable child elements of a photo-movie render tree, owning
 * view-model-driven pixel-shader effects, matrix resources and decorative frame image sets, plus
 * an optional cached texture. Effects and matrices are rebuilt through RecreatePixelShaderEffects
 * and RecreateMatrixs, which reuse objects whose view-model HashKey survives and dispose the rest,
 * while frames are rebuilt whenever FrameSource or ExtFrameSources changes. When drawing,
 * GetRenderMatrix multiplies the matrix resources in list order, and DoPixelShader chains the
 * effective effects so that only the last pass writes into the destination. Play status, frame
 * priority, aspect and rendering scale fall back to the parent or parent canvas. Dispose releases
 * everything the instance owns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using Quarovan.WPFLib.Behavior;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Effect;
using Quarovan.WPFLib.Resources;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    /// <summary>
    /// 描画する子要素コントロールの基本クラス
    /// エフェクト(ピクセルシェーダー)、行列、キャッシュ、フレームを扱います。
    /// </summary>
    public abstract class ChildControlBase : BasicChildControlBase, IChildControlBase, IMatrixHandlingControl
    {
        /// <summary>
        /// Maps view-model HashKey to shader object; each rebuild swaps in a fresh table and uses
        /// the previous one as the pool of reusable shaders.
        /// </summary>
        private Hashtable _pixelshaderhash;
        /// <summary>
        /// Same keyed reuse pool as _pixelshaderhash, but for matrix resources.
        /// </summary>
        private Hashtable _matrixhash;
        /// <summary>
        /// Matrix resources in the order GetRenderMatrix multiplies them, so list order decides the
        /// resulting transform.
        /// </summary>
        private List<MatrixResourceBase> _matrixs;

        protected ChildControlBase()
        {
            PixelShaders = new List<IPixelShader>();
            _pixelshaderhash = new Hashtable(11);
            _matrixs = new List<MatrixResourceBase>();
            _matrixhash = new Hashtable(11);
            FrameSetList = new List<FrameImageSet>();
            // Stores this instance's ActualValueGetter method in the ActualDelegate dependency
            // property.
            ActualDelegate = ActualValueGetter;
        }

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            // Set before anything is released and regardless of the disposing flag, so code that
            // checks Disposing during teardown already sees true.
            Disposing = true;
            if (disposing)
            {
                if (ExtFrameSources != null)
                {
                    // Unhooked first so that a later change to the collection cannot call
                    // RecreateFrameSet on frames that are being disposed here.
                    ExtFrameSources.CollectionChanged -= ExtFrameSources_CollectionChanged;
                }
                foreach (var shader in PixelShaders)
                {
                    shader.Dispose();
                }
                PixelShaders.Clear();
                _pixelshaderhash.Clear();
                foreach (var matrix in _matrixs)
                {
                    matrix.Dispose();
                }
                _matrixs.Clear();
                _matrixhash.Clear();
                foreach (var frame in FrameSetList)
                {
                    frame.Dispose();
                }
                FrameSetList.Clear();
                if (CachedTexture != null)
                {
                    CachedTexture.Dispose();
                    CachedTexture = null;
                }
            }
            // The base class is disposed only after this class has released its own shaders,
            // matrices, frames and cache.
            base.Dispose(disposing);
        }

        protected bool Disposing { get; private set; }
        #endregion

        #region DataBinding
        protected override void DataBinding()
        {
            DoBind(AnimationLoopProperty);
            DoBind(AnimationLoopCountProperty);
            DoBind(AnimationLoopTimeProperty);
            DoBind(RenderTransformOriginProperty);
        }

        /// <summary>
        /// 自分と親のキャッシュを捨てて、再描画を求めます
        /// </summary>
        protected void DoUpdateCache()
        {
            // Only the cached texture is dropped here; the shader, matrix and frame lists are
            // kept, so a redraw rebuilds just the cached image.
            if (CachedTexture != null)
            {
                CachedTexture.Dispose();
                CachedTexture = null;
            }
            // Walks up through ChildControlBase parents, clearing each cache; only the topmost
            // such ancestor calls DoUpdate. Example: with root, child and grandchild, a call on
            // the grandchild clears three caches and requests one redraw, on root.
            ChildControlBase parent = Parent as ChildControlBase;
            if (parent != null)
            {
                parent.DoUpdateCache();
            }
            else
            {
                DoUpdate();
            }
        }
        #endregion

        #region Relation
        public virtual CanvasControl ParentCanvas { get; set; }

        /// <summary>
        /// Static helpers let derived classes set relations on other ChildControlBase instances,
        /// not only on themselves.
        /// </summary>
        protected static void SetParentCanvas(ChildControlBase target, CanvasControl canvas)
        {
            target.ParentCanvas = canvas;
        }

        protected static void SetParentScene(ChildControlBase target, ChildControlBase scene)
        {
            // Only a CanvasControl has a parent scene; for any other target this call does
            // nothing.
            CanvasControl canvas = target as CanvasControl;
            if (canvas != null)
            {
                canvas.ParentScene = scene;
            }
        }

        /// <summary>
        /// 再生状態(既定は親の状態)
        /// </summary>
        public virtual PlayStatus MyStatus
        {
            get
            {
                // Recurses up the parent chain, so without an override every element reports the
                // status of its topmost ChildControlBase ancestor, which reports Initial.
                ChildControlBase parent = Parent as ChildControlBase;
                return parent == null ? PlayStatus.Initial : parent.MyStatus;
            }
            // The base setter discards the value; a status can only be held by an override.
            set { }
        }

        /// <summary>
        /// フレーム優先描画(既定は親の設定)
        /// </summary>
        public virtual bool FramePriority
        {
            get
            {
                ChildControlBase parent = Parent as ChildControlBase;
                // Resolves up the chain like MyStatus; the topmost ancestor yields false unless it
                // overrides this.
                return parent != null && parent.FramePriority;
            }
            set { }
        }

        public ActualValueGetterDelegate ActualDelegate
        {
            get { return (ActualValueGetterDelegate)GetValue(ActualDelegateProperty); }
            set { SetValue(ActualDelegateProperty, value); }
        }
        #endregion

        #region Layout
        /// <summary>
        /// Align bounds are in the element's own coordinates (0 to Width/Height); Basic bounds
        /// below are offset by LeftPos/TopPos. Example: LeftPos 10, Width 100 gives AlignRight 100
        /// and BasicRight 110.
        /// </summary>
        public virtual double AlignLeft { get { return 0.0; } }
        public virtual double AlignTop { get { return 0.0; } }
        public virtual double AlignRight { get { return Width; } }
        public virtual double AlignBottom { get { return Height; } }

        public virtual double BasicLeft { get { return LeftPos; } }
        public virtual double BasicTop { get { return TopPos; } }
        public virtual double BasicRight { get { return LeftPos + Width; } }
        public virtual double BasicBottom { get { return TopPos + Height; } }

        public virtual double BasicCanvasWidth { get { return Width; } }
        public virtual double BasicCanvasHeight { get { return Height; } }

        public Point RenderTransformOrigin
        {
            // Read through GetAnimateValue, the same path Cached uses, while the setter writes the
            // plain dependency property.
            get { return (Point)GetAnimateValue(RenderTransformOriginProperty); }
            set { SetValue(RenderTransformOriginProperty, value); }
        }

        public virtual Point TransformOrigin
        {
            get { return RenderTransformOrigin; }
        }

        /// <summary>
        /// 横単位と縦単位の比(既定は親キャンバスと同じ)
        /// </summary>
        public virtual double CalcLogicalAspect()
        {
            // Recurses through the parent canvas chain; an element without a parent canvas uses
            // 1.0.
            return ParentCanvas != null ? ParentCanvas.CalcLogicalAspect() : 1.0;
        }

        public virtual double CalcMyLogicalAspect()
        {
            return CalcLogicalAspect();
        }

        public virtual double GetMyAspect(CD2DRenderTarget rendertarget)
        {
            // Divides the logical aspect by the render target's aspect ratio. Example: logical 1.0
            // on a target whose ratio is 1.5 gives about 0.667.
            return CalcLogicalAspect() / rendertarget.GetAspectRatio();
        }

        public virtual double GetHorzRenderRatio()
        {
            return 1.0;
        }

        public virtual double GetVertRenderRatio()
        {
            return 1.0;
        }

        public virtual Size GetRenderingScale()
        {
            return ParentCanvas != null ? ParentCanvas.GetRenderingScale() : new Size(1.0, 1.0);
        }

        public virtual Size GetOwnBaseRenderSize(double width, double height)
        {
            if (ParentCanvas != null)
            {
                return ParentCanvas.GetBaseRenderSize(width, height);
            }
            // Unlike the other parent-based layout members, this has no default and throws when
            // there is no parent canvas.
            throw new PhotoMovieException(BasicErrorCode.NoParent, "This Object not Have ParentCanvas / GetOwnBaseRenderSize(w,h)", GetType());
        }

        /// <summary>
        /// 最後に描画した位置(RenderMatrixで変換した0,0-RenderWidth,RenderHeight)に点があれば自分を返します
        /// </summary>
        public virtual DependencyObject HitTest(Point pt)
        {
            // Returns null while inactive or before any RenderMatrix has been stored.
            if (!Active || RenderMatrix == null)
            {
                return null;
            }
            CD3DSquarePoly poly = new CD3DSquarePoly();
            // Maps the rectangle 0,0 to RenderWidth,RenderHeight through RenderMatrix, so both
            // values must describe the same draw for the test to match what is on screen.
            CD3D10Wrapper.CalcD3DSquarePoly(new Rect(0, 0, RenderWidth, RenderHeight), poly, RenderMatrix);
            return poly.IsInPoly(pt) ? this : null;
        }

        public DesignMatrix4x4 RenderMatrix
        {
            get { return (DesignMatrix4x4)GetValue(RenderMatrixProperty); }
            set { SetValue(RenderMatrixProperty, value); }
        }

        public double RenderWidth { get; set; }
        public double RenderHeight { get; set; }
        #endregion

        #region Render
        /// <summary>
        /// Empty hooks for derived classes; the base element neither prepares nor draws anything.
        /// </summary>
        public virtual void CalcSetUp(CD2DRenderTarget rendertarget)
        {
        }

        public virtual void DoRender(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
        }

        public virtual void UpdateAnimationTime()
        {
        }

        /// <summary>
        /// 行列リソースを順に掛けた、自分の変換行列
        /// </summary>
        public virtual DesignMatrix4x4 GetRenderMatrix(IMatrixHandlingControl control, CD2DRenderTarget rendertarget)
        {
            // Each matrix resource is evaluated at AnimationTime against the given control and
            // render target, then multiplied into matrix in list order; with no resources the
            // freshly constructed matrix is returned.
            DesignMatrix4x4 matrix = new DesignMatrix4x4();
            foreach (MatrixResourceBase m in _matrixs)
            {
                MatrixCalculator.Mul(matrix, m.GetMatrixResource(control, rendertarget, AnimationTime));
            }
            return matrix;
        }

        protected DesignMatrix4x4 GetMyMatrix(CD2DRenderTarget rendertarget)
        {
            // Passes this element as the control the matrix resources compute against.
            return GetRenderMatrix(this, rendertarget);
        }

        /// <summary>
        /// BltModeがTextureCopyならシェーダーで上書き、それ以外は通常の合成で描きます
        /// </summary>
        protected void DrawTexture(CD2DRenderTarget rendertarget, DesignTexture texture, DesignMatrix4x4 matrix, bool alias, ShaderBltMode bltmode)
        {
            // Every mode other than TextureCopy uses the render target's own DrawTexture, with the
            // alias flag passed through.
            if (bltmode != ShaderBltMode.TextureCopy)
            {
                rendertarget.DrawTexture(texture, matrix, alias);
                return;
            }
            // The matrix is applied to the unit square, so it must map 0..1 texture space directly
            // to the destination quad.
            Rect unit = new Rect(0, 0, 1, 1);
            CD3DSquarePoly poly = new CD3DSquarePoly();
            CD3D10Wrapper.CalcD3DSquarePoly(unit, poly, matrix);
            // Commits queued drawing into TargetTexture before the shader copy overwrites those
            // pixels.
            rendertarget.FlushRenderTarget();
            using (DesignTexture dest = new DesignTexture())
            {
                dest.Attach(D3DTextureType.RenderTarget, rendertarget.TargetTexture);
                TextureBltPixelShader.Create().TextureCopy(texture, dest, unit, poly);
            }
        }
        #endregion

        #region PixelShader
        protected List<IPixelShader> PixelShaders { get; private set; }

        protected virtual bool IsPixelShaderEffect
        {
            get { return IsShaderEffects(PixelShaders); }
        }

        /// <summary>
        /// エフェクトの時刻をそのエフェクトのステージのアニメーション時刻に合わせてから結果を求めます
        /// </summary>
        private ShaderResult CalcShaderResult(IPixelShader shader)
        {
            // An effect's own time depends on its stage, so it is set just before its result is
            // asked for; shaders that are not EffectBase are queried without it.
            EffectBase effect = shader as EffectBase;
            if (effect != null)
            {
                effect.CurrentTime = AnimationTimeByStage(effect.MyStage);
            }
            return shader.CalcShaderResult();
        }

        protected bool IsShaderEffects(IList<IPixelShader> effects)
        {
            foreach (var shader in effects)
            {
                // Stops at the first effective shader, so later ones are not evaluated.
                if (ShaderResultCalc.IsShaderEffective(CalcShaderResult(shader)))
                {
                    return true;
                }
            }
            return false;
        }

        protected virtual ShaderResult GetShaderReseult()
        {
            return GetShaderReseult(PixelShaders);
        }

        /// <summary>
        /// エフェクト全体の結果(1つでも透明なら透明、効くものがあれば効果あり)
        /// </summary>
        protected ShaderResult GetShaderReseult(IList<IPixelShader> effects)
        {
            // Stays None when no shader is effective. Transparent returns at once; otherwise the
            // last effective result wins. Example: [effective A, None, effective B] gives B, and
            // [A, Transparent, B] gives Transparent without evaluating B.
            ShaderResult ret = ShaderResult.None;
            foreach (var shader in effects)
            {
                ShaderResult result = CalcShaderResult(shader);
                if (result == ShaderResult.Transparent)
                {
                    return result;
                }
                if (ShaderResultCalc.IsShaderEffective(result))
                {
                    ret = result;
                }
            }
            return ret;
        }

        public virtual Thickness ShaderNeedsArea(Size szSrc)
        {
            return ShaderNeedsArea(PixelShaders, szSrc, 1.0, 1.0);
        }

        public virtual Thickness ShaderNeedsArea(Size szSrc, double sh, double sv)
        {
            return ShaderNeedsArea(PixelShaders, szSrc, sh, sv);
        }

        /// <summary>
        /// 効くエフェクトが順に広げる余白の合計
        /// </summary>
        protected Thickness ShaderNeedsArea(IList<IPixelShader> effects, Size szSrc, double sh, double sv)
        {
            // Ineffective shaders add no margin. After each effective one, szSrc grows by its
            // margins, so the next effect measures against the enlarged size.
            Thickness ret = new Thickness(0);
            foreach (var shader in effects)
            {
                if (!ShaderResultCalc.IsShaderEffective(CalcShaderResult(shader)))
                {
                    continue;
                }
                Thickness t = shader.ExpandRect(szSrc, sh, sv, AnimationTimeByStage(shader.MyStage));
                ret.Left += t.Left;
                ret.Top += t.Top;
                ret.Right += t.Right;
                ret.Bottom += t.Bottom;
                // Example: a 100x100 source; the first effect adds 10 on every side, so the second
                // sees 120x120, and if it adds 5 the total is 15 per side.
                szSrc = new Size(szSrc.Width + t.Left + t.Right, szSrc.Height + t.Top + t.Bottom);
            }
            return ret;
        }

        protected void DoPixelShader(CD2DRenderTarget rendertarget, DesignTexture src, Rect rcSrc, Rect rcDest, DesignMatrix4x4 matrix, bool cansrcdispose, bool alphablend, DesignMatrix4x4 maskarea)
        {
            // Convenience overloads: missing scales default to 1.0, and the list-taking short form
            // below uses a non-disposable source, alpha blending and no mask.
            DoPixelShader(PixelShaders, rendertarget, src, rcSrc, rcDest, matrix, 1.0, 1.0, cansrcdispose, alphablend, maskarea);
        }

        protected void DoPixelShader(CD2DRenderTarget rendertarget, DesignTexture src, Rect rcSrc, Rect rcDest, DesignMatrix4x4 matrix, double scalehorz, double scalevert, bool cansrcdispose, bool alphablend, DesignMatrix4x4 maskarea)
        {
            DoPixelShader(PixelShaders, rendertarget, src, rcSrc, rcDest, matrix, scalehorz, scalevert, cansrcdispose, alphablend, maskarea);
        }

        protected DesignTexture DoPixelShader(DesignTexture dest, DesignTexture src, Rect rcSrc, Rect rcDest, DesignMatrix4x4 matrix, bool cansrcdispose, bool alphablend, DesignMatrix4x4 maskarea)
        {
            return DoPixelShader(PixelShaders, dest, src, rcSrc, rcDest, matrix, 1.0, 1.0, cansrcdispose, alphablend, maskarea);
        }

        protected void DoPixelShader(IList<IPixelShader> effects, CD2DRenderTarget rendertarget, DesignTexture src, Rect rcSrc, Rect rcDest, DesignMatrix4x4 matrix)
        {
            DoPixelShader(effects, rendertarget, src, rcSrc, rcDest, matrix, 1.0, 1.0, false, true, null);
        }

        /// <summary>
        /// エフェクトを掛けてレンダーターゲットのテクスチャへ描きます
        /// </summary>
        protected void DoPixelShader(IList<IPixelShader> effects, CD2DRenderTarget rendertarget, DesignTexture src, Rect rcSrc, Rect rcDest, DesignMatrix4x4 matrix, double scalehorz, double scalevert, bool cansrcdispose, bool alphablend, DesignMatrix4x4 maskarea)
        {
            // Pending drawing is flushed before TargetTexture is wrapped, so the effect chain
            // draws over what was already rendered.
            rendertarget.FlushRenderTarget();
            using (DesignTexture dest = new DesignTexture())
            {
                // The wrapper only exists for this call; the effect chain writes straight into the
                // render target's texture.
                dest.Attach(D3DTextureType.RenderTarget, rendertarget.TargetTexture);
                DoPixelShader(effects, dest, src, rcSrc, rcDest, matrix, scalehorz, scalevert, cansrcdispose, alphablend, maskarea);
            }
        }

        /// <summary>
        /// 効くエフェクトを順に掛け、最後のエフェクトがdestのrcDest(matrixで変換)へ描きます
        /// </summary>
        /// <returns>描いたテクスチャ(destがnullなら新しく作ったもの)</returns>
        protected DesignTexture DoPixelShader(IList<IPixelShader> effects, DesignTexture dest, DesignTexture src, Rect rcSrc, Rect rcDest, DesignMatrix4x4 matrix, double scalehorz, double scalevert, bool cansrcdispose, bool alphablend, DesignMatrix4x4 maskarea)
        {
            // The destination quad (rcDest mapped by matrix) is only used by the final pass or the
            // no-effect copy.
            CD3DSquarePoly poly = new CD3DSquarePoly();
            CD3D10Wrapper.CalcD3DSquarePoly(rcDest, poly, matrix);

            List<IPixelShader> actives = new List<IPixelShader>();
            foreach (var shader in effects)
            {
                if (ShaderResultCalc.IsShaderEffective(CalcShaderResult(shader)))
                {
                    actives.Add(shader);
                }
            }
            // With no effective effect the source is blitted (alpha blended) or copied into dest;
            // when dest is null nothing is drawn and null is returned.
            if (actives.Count == 0)
            {
                if (dest != null)
                {
                    TextureBltPixelShader blt = TextureBltPixelShader.Create();
                    if (alphablend)
                    {
                        blt.TextureBlt(src, dest, rcSrc, poly);
                    }
                    else
                    {
                        blt.TextureCopy(src, dest, rcSrc, poly);
                    }
                }
                return dest;
            }

            // Intermediate passes draw into the whole of a new texture, described by a normalized
            // quad.
            CD3DSquarePoly normal = new CD3DSquarePoly();
            normal.Normalize();
            Size szSrc = src.GetSize();
            // rcSrc is in normalized texture coordinates, so the intermediate size is a fraction
            // of the source. Example: an 800x600 source with rcSrc 0,0,0.5,0.5 gives 400x300.
            Size szInter = new Size(szSrc.Width * rcSrc.Width, szSrc.Height * rcSrc.Height);
            // The final pass renders at dest's size, or at the intermediate size when the effect
            // itself creates the output.
            Size szDest = dest != null ? dest.GetSize() : szInter;

            DesignTexture current = src;
            Rect rect = rcSrc;
            bool candispose = cansrcdispose;
            for (int i = 0; i < actives.Count; i++)
            {
                // Only the last pass receives dest, the destination quad and szDest; earlier
                // passes get null, so each effect returns a new intermediate texture.
                bool last = i == actives.Count - 1;
                EffectBase effect = actives[i] as EffectBase;
                if (effect != null)
                {
                    effect.ScaleHorz = scalehorz;
                    effect.ScaleVert = scalevert;
                    // Alpha blending is applied only on the last pass, and only when requested;
                    // intermediate passes overwrite their fresh texture.
                    effect.RenderAlpha = last && alphablend;
                    effect.MaskArea = maskarea;
                }
                DesignTexture result = actives[i].DoRender(current, last ? dest : null, rect, last ? poly : normal,
                    szInter, AnimationTimeByStage(actives[i].MyStage), candispose, last ? szDest : szInter);
                // Frees the previous intermediate, but never the caller's src and never a texture
                // the effect handed back as its result.
                if (current != src && current != result)
                {
                    current.Dispose();
                }
                current = result;
                // After the first pass the whole intermediate is the source, and since this method
                // created it, the effect may dispose it.
                rect = new Rect(0, 0, 1, 1);
                candispose = true;
            }
            return current;
        }

        protected override void RecreatePixelShaderEffects()
        {
            try
            {
                // The current table becomes the reuse pool and a new one collects this build; a
                // CommonException is reported and the DoUpdate call is skipped.
                Hashtable hash = _pixelshaderhash;
                _pixelshaderhash = new Hashtable(11);
                RecreatePixelShaderEffects(PixelShaders, _pixelshaderhash, PixelShaderEffects, hash, PlayStage.Normal);
                DoUpdate();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }

        /// <summary>
        /// ViewModelからエフェクトを作り直します。oldhashにある同じViewModelのエフェクトは使い回し、残りは破棄します
        /// </summary>
        protected void RecreatePixelShaderEffects(List<IPixelShader> list, Hashtable hash, ICollection<PencilViewModelBase> viewmodels, Hashtable oldhash, PlayStage stage)
        {
            // Cleared first; with null view models the list stays empty and every old shader is
            // disposed below.
            list.Clear();
            if (viewmodels != null)
            {
                if (PixelShaderObjectCreateDelegate == null)
                {
                    // A missing factory delegate matters only when there are view models to build.
                    throw new BasicException(BasicErrorCode.Null, "PixelShaderObjectCreateDelegate", GetType());
                }
                AddPixelShaders(list, hash, viewmodels, oldhash, stage);
            }
            // Anything still in oldhash was not claimed by a view model in this build and is
            // disposed.
            foreach (DictionaryEntry entry in oldhash)
            {
                ((IDisposable)entry.Value).Dispose();
            }
            oldhash.Clear();
        }

        private void AddPixelShaders(List<IPixelShader> list, Hashtable hash, ICollection<PencilViewModelBase> viewmodels, Hashtable oldhash, PlayStage stage)
        {
            foreach (PencilViewModelBase vm in viewmodels)
            {
                try
                {
                    // A view model with children is a group: its children are added recursively,
                    // depth-first, and the group itself creates no shader.
                    if (vm.ViewModels != null)
                    {
                        AddPixelShaders(list, hash, vm.ViewModels, oldhash, stage);
                        continue;
                    }
                    IPixelShader shader = oldhash[vm.HashKey] as IPixelShader;
                    if (shader != null)
                    {
                        // Removing the reused shader from the pool keeps it from being disposed at
                        // the end of the rebuild.
                        oldhash.Remove(vm.HashKey);
                    }
                    else
                    {
                        shader = PixelShaderObjectCreateDelegate(vm);
                        // Parent and stage are set before Initialize, so initialization already
                        // sees its owner and stage.
                        shader.Parent = this;
                        shader.MyStage = stage;
                        shader.Initialize(vm);
                    }
                    // HashKey must be unique across the whole view-model tree, because
                    // Hashtable.Add throws on a duplicate key.
                    hash.Add(vm.HashKey, shader);
                    list.Add(shader);
                }
                catch (CommonException ex)
                {
                    // A failing view model is reported and skipped; the remaining ones are still
                    // built.
                    ex.Report();
                }
            }
        }
        #endregion

        #region Matrix
        protected override void RecreateMatrixs()
        {
            try
            {
                // Same swap-and-reuse rebuild as RecreatePixelShaderEffects, applied to the matrix
                // list.
                Hashtable hash = _matrixhash;
                _matrixhash = new Hashtable(11);
                RecreateMatrixs(_matrixs, _matrixhash, Matrixs, hash, PlayStage.Normal);
                DoUpdate();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }

        /// <summary>
        /// ViewModelから行列を作り直します。oldhashにある同じViewModelの行列は使い回し、残りは破棄します
        /// </summary>
        protected void RecreateMatrixs(List<MatrixResourceBase> list, Hashtable hash, ICollection<PencilViewModelBase> viewmodels, Hashtable oldhash, PlayStage stage)
        {
            list.Clear();
            if (viewmodels != null)
            {
                if (MatrixObjectCreateDelegate == null)
                {
                    throw new BasicException(BasicErrorCode.Null, "MatrixObjectCreateDelegate", GetType());
                }
                AddMatrixs(list, hash, viewmodels, oldhash, stage);
            }
            // Matrices not reused by this build are disposed and the pool is emptied.
            foreach (DictionaryEntry entry in oldhash)
            {
                ((IDisposable)entry.Value).Dispose();
            }
            oldhash.Clear();
        }

        private void AddMatrixs(List<MatrixResourceBase> list, Hashtable hash, ICollection<PencilViewModelBase> viewmodels, Hashtable oldhash, PlayStage stage)
        {
            foreach (PencilViewModelBase vm in viewmodels)
            {
                try
                {
                    // Groups are flattened depth-first, so nested matrices multiply in tree order.
                    if (vm.ViewModels != null)
                    {
                        AddMatrixs(list, hash, vm.ViewModels, oldhash, stage);
                        continue;
                    }
                    MatrixResourceBase matrix = oldhash[vm.HashKey] as MatrixResourceBase;
                    if (matrix != null)
                    {
                        oldhash.Remove(vm.HashKey);
                    }
                    else
                    {
                        matrix = MatrixObjectCreateDelegate(vm);
                        // A null from the factory becomes an exception naming the view model's
                        // type, which the catch below reports before moving on.
                        if (matrix == null)
                        {
                            throw new BasicException(BasicErrorCode.OBJECT_CREATE_FAILED, "(MatrixResourceBase):" + vm.GetType().FullName, GetType());
                        }
                        matrix.Parent = this;
                        matrix.MyStage = stage;
                        matrix.Initialize(vm);
                    }
                    hash.Add(vm.HashKey, matrix);
                    list.Add(matrix);
                }
                catch (CommonException ex)
                {
                    ex.Report();
                }
            }
        }
        #endregion

        #region Children
        protected override IBasicChildControl SearchChildObject(string name)
        {
            // Shaders are searched before matrices; the first ObjectName match is returned, and
            // shaders that are not IBasicChildControl are skipped.
            foreach (IPixelShader shader in PixelShaders)
            {
                IBasicChildControl obj = shader as IBasicChildControl;
                if (obj != null && obj.ObjectName == name)
                {
                    return obj;
                }
            }
            foreach (var matrix in _matrixs)
            {
                if (matrix.ObjectName == name)
                {
                    return matrix;
                }
            }
            return null;
        }

        public override object GetControl(string name)
        {
            // The base lookup wins; only then is each shader asked to search its own children.
            // Matrices are not searched here.
            object ret = base.GetControl(name);
            if (ret != null)
            {
                return ret;
            }
            foreach (IPixelShader shader in PixelShaders)
            {
                IBasicChildControl obj = shader as IBasicChildControl;
                ret = obj != null ? obj.GetControl(name) : null;
                if (ret != null)
                {
                    return ret;
                }
            }
            return null;
        }
        #endregion

        #region StandBy
        public override void StandBy(StandByControlParam param)
        {
            // Only shaders that are IBasicChildControl are prepared; matrices and frames are not.
            foreach (IPixelShader shader in PixelShaders)
            {
                IBasicChildControl obj = shader as IBasicChildControl;
                if (obj != null)
                {
                    obj.StandBy(param);
                }
            }
        }

        public override void ReleaseResource(StandByControlParam param)
        {
            // The cached texture is dropped before the shaders release their resources.
            ReleaseCache();
            foreach (IPixelShader shader in PixelShaders)
            {
                IBasicChildControl obj = shader as IBasicChildControl;
                if (obj != null)
                {
                    obj.ReleaseResource(param);
                }
            }
        }

        public virtual void StandByRunningPreview(long time)
        {
            foreach (IPixelShader shader in PixelShaders)
            {
                // Only EffectBase shaders take part in the running preview.
                EffectBase effect = shader as EffectBase;
                if (effect != null)
                {
                    effect.StandByRunningPreview(time);
                }
            }
        }

        /// <summary>
        /// 次のフレームの準備ができているか
        /// </summary>
        public virtual bool StandByNextFrame(long time)
        {
            // The base element never delays the next frame.
            return true;
        }

        public virtual void ResourceCheck(List<string> checklist)
        {
            // Shaders, then matrices, then frames each append their findings to the same list.
            foreach (var shader in PixelShaders)
            {
                shader.ResourceCheck(checklist);
            }
            foreach (var matrix in _matrixs)
            {
                matrix.ResourceCheck(checklist);
            }
            foreach (var frame in FrameSetList)
            {
                frame.ResourceCheck(checklist);
            }
        }

        protected string GetResourceCheckHeader(string typename)
        {
            // Example: typename "Image" and ObjectName "a" give "[Image a] ".
            return "[" + typename + " " + ObjectName + "] ";
        }
        #endregion

        #region Cache
        public bool Cached
        {
            get { return (bool)GetAnimateValue(CachedProperty); }
            set { SetValue(CachedProperty, value); }
        }

        /// <summary>
        /// Disposed and set to null by DoUpdateCache, ReleaseCache and Dispose.
        /// </summary>
        protected DesignTexture CachedTexture { get; set; }

        protected long CachedTime { get; set; }

        public virtual void ReleaseCache()
        {
            if (CachedTexture != null)
            {
                CachedTexture.Dispose();
                CachedTexture = null;
            }
        }
        #endregion

        #region Frame
        protected List<FrameImageSet> FrameSetList { get; private set; }

        public string FrameSource
        {
            get { return (string)GetValue(FrameSourceProperty); }
            set { SetValue(FrameSourceProperty, value); }
        }

        public ObservableCollection<IBasicViewModel> ExtFrameSources
        {
            get { return (ObservableCollection<IBasicViewModel>)GetValue(ExtFrameSourcesProperty); }
            set { SetValue(ExtFrameSourcesProperty, value); }
        }

        /// <summary>
        /// Shared callback for FrameSource and ExtFrameSources; both rebuild the whole frame set.
        /// </summary>
        private static void OnChangedFrameSource(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            ChildControlBase control = depend as ChildControlBase;
            if (control == null)
            {
                return;
            }
            if (args.Property == ExtFrameSourcesProperty)
            {
                // Only for the collection property the change arguments are passed on, so the
                // CollectionChanged handler can follow the new collection.
                control.ResetCollectionChangeEvents(args, control.ExtFrameSources_CollectionChanged);
            }
            control.RecreateFrameSet();
        }

        private void ExtFrameSources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RecreateFrameSet();
        }

        /// <summary>
        /// FrameSourceとExtFrameSourcesから飾りフレームを作り直します
        /// </summary>
        private void RecreateFrameSet()
        {
            // Existing frames are disposed first; the new set is built from scratch.
            foreach (var frame in FrameSetList)
            {
                frame.Dispose();
            }
            FrameSetList.Clear();
            try
            {
                if (!string.IsNullOrEmpty(FrameSource))
                {
                    FrameImageSet frame = new FrameImageSet();
                    // Each frame is listed before Init, so one whose Init throws still gets
                    // disposed on the next rebuild or on Dispose.
                    FrameSetList.Add(frame);
                    frame.Init(FrameSource);
                }
                // Frames follow FrameSource first, then ExtFrameSources in collection order; an
                // exception stops the remaining frames from being built.
                if (ExtFrameSources != null)
                {
                    foreach (IBasicViewModel vm in ExtFrameSources)
                    {
                        FrameImageSet frame = new FrameImageSet();
                        FrameSetList.Add(frame);
                        frame.Init(vm);
                    }
                }
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
            // Runs even after a reported failure, so whatever frames were built get drawn.
            DoUpdate();
        }
        #endregion

        #region DependencyProperty
        public static readonly DependencyProperty ActualDelegateProperty =
            DependencyProperty.Register("ActualDelegate", typeof(ActualValueGetterDelegate), typeof(ChildControlBase),
                new PropertyMetadata(null));

        /// <summary>
        /// Defaults to false, so nothing is cached unless enabled.
        /// </summary>
        public static readonly DependencyProperty CachedProperty =
            DependencyProperty.Register("Cached", typeof(bool), typeof(ChildControlBase),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty FrameSourceProperty =
            DependencyProperty.Register("FrameSource", typeof(string), typeof(ChildControlBase),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender, OnChangedFrameSource));

        public static readonly DependencyProperty ExtFrameSourcesProperty =
            DependencyProperty.Register("ExtFrameSources", typeof(ObservableCollection<IBasicViewModel>), typeof(ChildControlBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnChangedFrameSource));

        public static readonly DependencyProperty RenderMatrixProperty =
            DependencyProperty.Register("RenderMatrix", typeof(DesignMatrix4x4), typeof(ChildControlBase),
                new PropertyMetadata(null));

        public static readonly DependencyProperty RenderTransformOriginProperty =
            DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(ChildControlBase),
                new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion
    }
}
