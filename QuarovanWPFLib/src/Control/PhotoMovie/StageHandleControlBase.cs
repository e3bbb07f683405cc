/*
 * Splits a control's playback Duration into three stages: a leading Prev span, a middle Normal
 * span and a trailing Post span. Each stage has its own pixel shader effects, matrix resources and
 * animations, built from observable collections exposed as dependency properties. When a property
 * is read through ActualValueGetter, StageSelect maps CurrentTime to a stage and a time inside it
 * and stores CurrentStage, AnimationTime and AnimationDuration, which the animation, effect, loop
 * and matrix overrides then read. Rebuilding a stage's collection switches AnimationSetting to
 * that stage, so animation adds, removes and child lookups during the rebuild reach that stage's
 * handler and children, then sets it back to Normal. IncludeAction decides whether the Normal
 * stage covers the whole Duration or only the part between the Prev and Post spans.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Effect;
using Quarovan.WPFLib.Resources;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    /// <summary>
    /// The Normal stage uses what ChildControlBase provides (AnimationHandle, PixelShaders); this
    /// class adds an AnimationHandler, a shader list and a matrix list for each of Prev and Post.
    /// Dispose detaches the collection handlers and releases everything this class owns.
    /// </summary>
    public abstract class StageHandleControlBase : ChildControlBase
    {
        #region Fields

        /// <summary>
        /// Lookup table for the Prev effects. RecreatePrevEffects replaces it with a fresh table
        /// each time and passes the old one to the base rebuild helper alongside the new one.
        /// </summary>
        private Hashtable _prevpixelshaderhash;
        /// <summary>
        /// Lookup table for the Prev matrices, replaced in the same way by RecreatePrevMatrix.
        /// </summary>
        private Hashtable _prevmatrixhash;
        /// <summary>
        /// Matrix resources built for the Prev stage. GetRenderMatrix combines them into the render
        /// matrix in list order, SearchChildObject searches them by name, and Dispose disposes
        /// them.
        /// </summary>
        private List<MatrixResourceBase> _prevmatrixs;

        /// <summary>
        /// Post counterpart of the Prev effect table, replaced on each RecreatePostEffects.
        /// </summary>
        private Hashtable _postpixelshaderhash;
        /// <summary>
        /// Post counterpart of the Prev matrix table, replaced on each RecreatePostMatrix.
        /// </summary>
        private Hashtable _postmatrixhash;
        /// <summary>
        /// Matrix resources for the Post stage, used in the same places as the Prev list.
        /// </summary>
        private List<MatrixResourceBase> _postmatrixs;

        /// <summary>
        /// Backing field for AnimationDuration. It holds the length of the stage chosen by the last
        /// StageSelect, in the same units as Duration.
        /// </summary>
        private long _animationduration;

        #endregion

        #region Constructor
        /// <summary>
        /// Both stage markers start at Normal, so before the first StageSelect every animation
        /// lookup and edit goes to the base handler.
        /// </summary>
        protected StageHandleControlBase()
            : base()
        {
            CurrentStage = PlayStage.Normal;
            AnimationSetting = PlayStage.Normal;

            // Tables start with capacity 11. The rebuild methods replace them wholesale rather
            // than clearing them.
            _prevpixelshaderhash = new Hashtable(11);
            PrevPixelShaders = new List<IPixelShader>();

            _prevmatrixhash = new Hashtable(11);
            _prevmatrixs = new List<MatrixResourceBase>();

            _postpixelshaderhash = new Hashtable(11);
            PostPixelShaders = new List<IPixelShader>();

            _postmatrixhash = new Hashtable(11);
            _postmatrixs = new List<MatrixResourceBase>();

            // Each extra stage handler is given this control; the Normal stage uses the base
            // class's AnimationHandle.
            PrevAnimationHandle = new AnimationHandler(this);
            PostAnimationHandle = new AnimationHandler(this);
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Only the managed branch releases anything. base.Dispose runs in both cases, after the
        /// stage resources have been released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                #region manage resource
                if (this.PrevAnimations != null)
                {
                    // Removing with a newly built delegate works because delegates compare equal
                    // when their target and method match. This detaches the handler from the
                    // collection currently held by the property.
                    this.PrevAnimations.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PrevAnimations_CollectionChanged);
                }
                if (this.PrevEffects != null)
                {
                    this.PrevEffects.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PrevPixelShaderEffects_CollectionChanged);
                }
                if (this.PrevMatrixs != null)
                {
                    this.PrevMatrixs.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PrevMatrixs_CollectionChanged);
                }

                if (this.PostAnimations != null)
                {
                    this.PostAnimations.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PostAnimations_CollectionChanged);
                }
                if (this.PostEffects != null)
                {
                    this.PostEffects.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PostPixelShaderEffects_CollectionChanged);
                }
                if (this.PostMatrixs != null)
                {
                    this.PostMatrixs.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PostMatrixs_CollectionChanged);
                }

                // Every shader is disposed before the list is cleared and set to null. After this,
                // any code that enumerates PrevPixelShaders, such as GetActiveEffects,
                // ResourceCheck or SearchChildObject, would throw on the null list, so no
                // rendering may follow Dispose.
                if (this.PrevPixelShaders != null)
                {
                    foreach (var shader in PrevPixelShaders)
                    {
                        shader.Dispose();
                    }
                    this.PrevPixelShaders.Clear();
                    this.PrevPixelShaders = null;
                }
                // The table is cleared and dropped; its entries are not disposed here.
                if (this._prevpixelshaderhash != null)
                {
                    this._prevpixelshaderhash.Clear();
                    this._prevpixelshaderhash = null;
                }
                // Matrix resources are disposed one by one, like the shaders above.
                if (this._prevmatrixs != null)
                {
                    foreach (var matrix in this._prevmatrixs)
                    {
                        matrix.Dispose();
                    }
                    this._prevmatrixs.Clear();
                    this._prevmatrixs = null;
                }
                if (this._prevmatrixhash != null)
                {
                    this._prevmatrixhash.Clear();
                    this._prevmatrixhash = null;
                }
                // The stage handlers are created in the constructor, owned by this control and
                // disposed here.
                if (this.PrevAnimationHandle != null)
                {
                    this.PrevAnimationHandle.Dispose();
                    this.PrevAnimationHandle = null;
                }

                // The Post teardown mirrors the Prev teardown step for step.
                if (this.PostPixelShaders != null)
                {
                    foreach (var shader in PostPixelShaders)
                    {
                        shader.Dispose();
                    }
                    this.PostPixelShaders.Clear();
                    this.PostPixelShaders = null;
                }
                if (this._postpixelshaderhash != null)
                {
                    this._postpixelshaderhash.Clear();
                    this._postpixelshaderhash = null;
                }
                if (this._postmatrixs != null)
                {
                    foreach (var matrix in this._postmatrixs)
                    {
                        matrix.Dispose();
                    }
                    this._postmatrixs.Clear();
                    this._postmatrixs = null;
                }
                if (this._postmatrixhash != null)
                {
                    this._postmatrixhash.Clear();
                    this._postmatrixhash = null;
                }
                if (this.PostAnimationHandle != null)
                {
                    this.PostAnimationHandle.Dispose();
                    this.PostAnimationHandle = null;
                }
                #endregion
            }
            base.Dispose(disposing);
        }
        #endregion

        #region ActuralValueGetter

        /// <summary>
        /// The order matters. UpdateAnimationTime runs first, then StageSelect replaces
        /// AnimationTime with the time inside the chosen stage and sets CurrentStage and
        /// AnimationDuration. The property read below therefore sees stage-relative state.
        /// </summary>
        public override object ActualValueGetter(string propname)
        {
            UpdateAnimationTime();
            this.AnimationTime = StageSelect(CurrentTime);

            // Looks the name up on the runtime type by reflection; this overload only finds public
            // properties. An unknown name returns null instead of throwing.
            PropertyInfo pi = this.GetType().GetProperty(propname);
            if (pi == null)
            {
                return null;
            }

            return pi.GetValue(this, null);
        }
        #endregion

        #region DataBinding

        /// <summary>
        /// Each stage collection is bound with an explicit second name argument; IncludeAction and
        /// the loop and duration properties use the single-argument form. The base class bindings
        /// are applied last.
        /// </summary>
        protected override void DataBinding()
        {
            DoBind(PrevEffecstProperty, "ActivePrevEffects");
            DoBind(PrevMatrixsProperty, "ActivePrevMatrixs");
            DoBind(PrevAnimationsProperty, "ActivePrevAnimations");

            DoBind(PostEffecstProperty, "ActivePostEffects");
            DoBind(PostMatrixsProperty, "ActivePostMatrixs");
            DoBind(PostAnimationsProperty, "ActivePostAnimations");

            DoBind(IncludeActionProperty);

            DoBind(PrevAnimationLoopProperty);
            DoBind(PrevAnimationLoopCountProperty);
            DoBind(PrevAnimationLoopTimeProperty);

            DoBind(PostAnimationLoopProperty);
            DoBind(PostAnimationLoopCountProperty);
            DoBind(PostAnimationLoopTimeProperty);

            DoBind(PrevDurationProperty);

            DoBind(PostDurationProperty);

            base.DataBinding();
        }
        #endregion

        #region Method

        /// <summary>
        /// The stage the playback time currently falls in. StageSelect writes it and
        /// GetRenderMatrix restores it; it chooses the animation handler, the effect set and the
        /// loop settings.
        /// </summary>
        protected PlayStage CurrentStage
        {
            get;
            private set;
        }

        /// <summary>
        /// Example with Duration 10000, Prev 2000, Post 3000 and IncludeAction false. Time 1500
        /// gives Prev with duration 2000 and result 1500. Time 8000 gives Post, 8000 - 7000 = 1000,
        /// with duration 3000. Time 5000 gives Normal with duration 5000 and result 3000.
        /// </summary>
        protected virtual long StageSelect(long time)
        {
            long ptime = this.PrevDurationTime;
            // Prev is tested first, so any time before the end of the Prev span is Prev, even if
            // the Post span would also cover it.
            if (ptime > 0)
            {
                if (time < ptime)
                {
                    CurrentStage = PlayStage.Prev;
                    this.AnimationDuration = ptime;
                    return time;
                }
            }

            long ptime2 = this.PostDurationTime;
            if (ptime2 > 0)
            {
                // ctime is the offset into the Post span, which starts at Duration - ptime2.
                // Because the test is strictly greater than 0, the exact start instant still
                // counts as Normal: time 7000 in the example gives Normal with result 5000.
                long ctime = time - (this.Duration - ptime2);
                if (ctime > 0)
                {
                    CurrentStage = PlayStage.Post;
                    this.AnimationDuration = ptime2;
                    return ctime;
                }
            }

            CurrentStage = PlayStage.Normal;
            // With IncludeAction, the Normal stage keeps the absolute time and the full Duration,
            // so the normal animation also runs during the Prev and Post spans.
            if (IncludeAction)
            {
                this.AnimationDuration = this.Duration;
                return time;
            }

            // Otherwise Normal covers only the middle span, and the time is shifted so that the
            // middle span starts at 0.
            this.AnimationDuration = this.Duration - (ptime + ptime2);
            return time - ptime;
        }

        /// <summary>
        /// Chooses which stage's handler receives AddAnimation and RemoveAnimation and which
        /// children SearchChildObject searches. Because it is separate from CurrentStage, a stage
        /// is rebuilt the same way whatever the playback position.
        /// </summary>
        protected PlayStage AnimationSetting
        {
            get;
            private set;
        }

        /// <summary>
        /// Handler for PrevAnimations. It is recreated from that collection in RecalcAnimation and
        /// updated on each collection change.
        /// </summary>
        protected AnimationHandler PrevAnimationHandle
        {
            get;
            private set;
        }

        /// <summary>
        /// Handler for PostAnimations, maintained in the same way as the Prev handler.
        /// </summary>
        protected AnimationHandler PostAnimationHandle
        {
            get;
            private set;
        }

        /// <summary>
        /// Forwards to the given handler, so the overload below can pick any of the three stage
        /// handlers.
        /// </summary>
        protected object GetAnimateValue(AnimationHandler handler, DependencyProperty dp, long time)
        {
            return handler.GetAnimateValue(dp, time);
        }

        /// <summary>
        /// Passes AnimationTime, which after StageSelect is relative to the current stage rather
        /// than the absolute CurrentTime.
        /// </summary>
        public override object GetAnimateValue(DependencyProperty dp)
        {
            return GetAnimateValue(dp, this.AnimationTime);
        }

        public override object GetAnimateValue(DependencyProperty dp, long time)
        {
            // Picks the handler by CurrentStage, that is, by playback position. The default label
            // shares the Normal branch, so any other value falls back to the base handler.
            switch (this.CurrentStage)
            {
                case PlayStage.Prev:
                    return GetAnimateValue(this.PrevAnimationHandle, dp, time);
                case PlayStage.Post:
                    return GetAnimateValue(this.PostAnimationHandle, dp, time);
                default:
                case PlayStage.Normal:
                    return GetAnimateValue(this.AnimationHandle, dp, time);
            }
        }

        public override void AddAnimation(string name, AnimationAction add)
        {
            // Routes by AnimationSetting, not CurrentStage, so animations added while a stage is
            // being rebuilt land in that stage's handler.
            switch (this.AnimationSetting)
            {
                case PlayStage.Prev:
                    this.PrevAnimationHandle.AddAnimation(name, add);
                    break;
                case PlayStage.Post:
                    this.PostAnimationHandle.AddAnimation(name, add);
                    break;
                default:
                case PlayStage.Normal:
                    base.AddAnimation(name, add);
                    break;
            }
        }

        /// <summary>
        /// Mirror of AddAnimation, routed by AnimationSetting in the same way.
        /// </summary>
        public override void RemoveAnimation(string name, AnimationAction remove)
        {
            switch (this.AnimationSetting)
            {
                case PlayStage.Prev:
                    this.PrevAnimationHandle.RemoveAnimation(name, remove);
                    break;
                case PlayStage.Post:
                    this.PostAnimationHandle.RemoveAnimation(name, remove);
                    break;
                default:
                case PlayStage.Normal:
                    base.RemoveAnimation(name, remove);
                    break;
            }
        }

        /// <summary>
        /// When the animation is dirty, the Prev and Post handlers are recreated from their
        /// collections, with AnimationSetting switched to each stage during its Recreate.
        /// AnimationSetting is set back to Normal before the base recalculation, so the base work
        /// always routes to the Normal handler, whether or not anything was dirty.
        /// </summary>
        public override void RecalcAnimation()
        {
            if (AnimationDirty)
            {
                this.AnimationSetting = PlayStage.Prev;
                this.PrevAnimationHandle.Recreate(this.PrevAnimations);
                this.AnimationSetting = PlayStage.Post;
                this.PostAnimationHandle.Recreate(this.PostAnimations);
            }

            this.AnimationSetting = PlayStage.Normal;
            base.RecalcAnimation();
        }

        /// <summary>
        /// Searches only the stage named by AnimationSetting: first the shaders that also implement
        /// IBasicChildControl, then the matrices, returning the first name match. A Prev or Post
        /// search that finds nothing returns null and does not fall back to the base children.
        /// </summary>
        protected override IBasicChildControl SearchChildObject(string name)
        {
            if (this.AnimationSetting == PlayStage.Prev)
            {
                foreach (IPixelShader shader in this.PrevPixelShaders)
                {
                    var obj = shader as IBasicChildControl;
                    if (obj != null && name == obj.ObjectName)
                    {
                        return obj;
                    }
                }
                foreach (var matrix in this._prevmatrixs)
                {
                    if (name == matrix.ObjectName)
                    {
                        return matrix;
                    }
                }
            }
            else if (this.AnimationSetting == PlayStage.Post)
            {
                foreach (IPixelShader shader in this.PostPixelShaders)
                {
                    var obj = shader as IBasicChildControl;
                    if (obj != null && name == obj.ObjectName)
                    {
                        return obj;
                    }
                }
                foreach (var matrix in this._postmatrixs)
                {
                    if (name == matrix.ObjectName)
                    {
                        return matrix;
                    }
                }
            }
            else
            {
                return base.SearchChildObject(name);
            }
            return null;
        }
        #endregion

        #region Internal

        #region Make PixelShader
        /// <summary>
        /// The base effects are rebuilt first, then Prev, then Post; each stage rebuild ends with
        /// DoUpdate.
        /// </summary>
        protected override void RecreatePixelShaderEffects()
        {
            base.RecreatePixelShaderEffects();
            RecreatePrevEffects();
            RecreatePostEffects();
        }
        #endregion

        #region Effects

        /// <summary>
        /// True when any Prev shader is an EffectBase with Active set. Shaders of other types are
        /// ignored, and an empty list gives false.
        /// </summary>
        private bool isprevshaderactive()
        {
            foreach (IPixelShader shader in this.PrevPixelShaders)
            {
                var obj = shader as EffectBase;
                if (obj != null && obj.Active)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same test over the base PixelShaders list, which holds the Normal stage effects.
        /// </summary>
        private bool isnormalshaderactive()
        {
            foreach (IPixelShader shader in this.PixelShaders)
            {
                var obj = shader as EffectBase;
                if (obj != null && obj.Active)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same test over the Post shader list.
        /// </summary>
        private bool ispostshaderactive()
        {
            foreach (IPixelShader shader in this.PostPixelShaders)
            {
                var obj = shader as EffectBase;
                if (obj != null && obj.Active)
                {
                    return true;
                }
            }
            return false;            
        }

        /// <summary>
        /// Returns true exactly when some effect that GetActiveEffects would list is an active
        /// EffectBase. With IncludeAction, Prev and Normal effects always count and Post effects
        /// count only in the Post stage. Without it the stages accumulate: Prev effects count in
        /// every stage, Normal effects from the Normal stage on, and Post effects only in Post.
        /// </summary>
        protected override bool IsPixelShaderEffect
        {
            get
            {
                if (this.IncludeAction)
                {
                    if (isprevshaderactive() || isnormalshaderactive())
                    {
                        return true;
                    }
                    if (this.CurrentStage != PlayStage.Post)
                    {
                        return false;
                    }

                    return ispostshaderactive();
                }

                if (isprevshaderactive())
                {
                    return true;
                }
                if (this.CurrentStage == PlayStage.Prev)
                {
                    return false;
                }

                if (isnormalshaderactive())
                {
                    return true;
                }
                if (this.CurrentStage == PlayStage.Normal)
                {
                    return false;
                }

                return ispostshaderactive();              
            }
        }

        /// <summary>
        /// Computes the shader result from the stage-aware list instead of the base effect list
        /// alone.
        /// </summary>
        protected override ShaderResult GetShaderReseult()
        {
            return GetShaderReseult(GetActiveEffects());
        }

        /// <summary>
        /// Builds a new list on every call, in the fixed order Prev, Normal, Post; inactive effects
        /// are listed too. Without IncludeAction, the Prev stage gets only the Prev effects and the
        /// Post stage gets all three groups. With IncludeAction, the Normal effects are included
        /// even during Prev.
        /// </summary>
        protected List<IPixelShader> GetActiveEffects()
        {
            if (this.IncludeAction)
            {
                List<IPixelShader> list = new List<IPixelShader>();
                foreach (var pixel in this.PrevPixelShaders)
                {
                    list.Add(pixel);
                }
                foreach (var pixel in PixelShaders)
                {
                    list.Add(pixel);
                }

                if (this.CurrentStage == PlayStage.Post)
                {
                    foreach (var pixel in PostPixelShaders)
                    {
                        list.Add(pixel);
                    }
                }

                return list;
            }
            else
            {
                List<IPixelShader> list = new List<IPixelShader>();
                foreach (var pixel in this.PrevPixelShaders)
                {
                    list.Add(pixel);
                }
                if (this.CurrentStage != PlayStage.Prev)
                {
                    foreach (var pixel in PixelShaders)
                    {
                        list.Add(pixel);
                    }
                }

                if (this.CurrentStage == PlayStage.Post)
                {
                    foreach (var pixel in PostPixelShaders)
                    {
                        list.Add(pixel);
                    }
                }

                return list;
            }
        }
        #endregion

        #region Shader Area
        /// <summary>
        /// Extra area needed by the effects active for the current stage, at the given scale
        /// factors.
        /// </summary>
        public override Thickness ShaderNeedsArea(Size szSrc, double sh, double sv)
        {
            return ShaderNeedsArea(GetActiveEffects(), szSrc, sh, sv);
        }

        /// <summary>
        /// Same calculation at scale 1.0 in both directions.
        /// </summary>
        public override Thickness ShaderNeedsArea(Size szSrc)
        {
            return ShaderNeedsArea(GetActiveEffects(), szSrc, 1.0, 1.0);
        }

        /// <summary>
        /// Applies the stage-aware effect list to the source and draws to the render target, with
        /// both scales fixed at 1.0.
        /// </summary>
        protected void DoStagingPixelShader(CD2DRenderTarget rendertarget, DesignTexture src, Rect rcSrc, Rect rcDest, DesignMatrix4x4 matrix, bool cansrcdispose, bool alphablend, DesignMatrix4x4 maskarea = null)
        {
            var effects = GetActiveEffects();
            DoPixelShader(effects, rendertarget, src, rcSrc, rcDest, matrix, 1.0, 1.0, cansrcdispose, alphablend, maskarea);
        }

        /// <summary>
        /// Same as above, with explicit horizontal and vertical scale factors.
        /// </summary>
        protected void DoStagingPixelShader(CD2DRenderTarget rendertarget, DesignTexture src, Rect rcSrc, Rect rcDest, DesignMatrix4x4 matrix, double scalehorz, double scalevert, bool cansrcdispose, bool alphablend, DesignMatrix4x4 maskarea)
        {
            var effects = GetActiveEffects();
            DoPixelShader(effects, rendertarget, src, rcSrc, rcDest, matrix, scalehorz, scalevert, cansrcdispose, alphablend, maskarea);
        }

        /// <summary>
        /// Texture-target variant; it returns whatever the base DoPixelShader returns for the
        /// stage-aware list.
        /// </summary>
        protected DesignTexture DoStagingPixelShader(DesignTexture dest, DesignTexture src, Rect rcSrc, Rect rcDest, DesignMatrix4x4 matrix, double scalehorz, double scalevert, bool cansrcdispose, bool alphablend, DesignMatrix4x4 maskarea)
        {
            var effects = GetActiveEffects();
            return DoPixelShader(effects, dest, src, rcSrc, rcDest, matrix, scalehorz, scalevert, cansrcdispose, alphablend, maskarea);
        }
        #endregion
        #endregion

        #region Matrix
        /// <summary>
        /// The base content matrix is computed first with Normal timing, then the Prev and Post
        /// matrix resources are combined into it, each at its own stage time and duration. Example
        /// with Duration 10000, Prev 2000, Post 3000, IncludeAction false, in Post at AnimationTime
        /// 1000: the base matrix is taken at 5000 of 5000, the Prev matrices at 2000 of 2000, and
        /// the Post matrices at 1000 of 3000.
        /// </summary>
        public override DesignMatrix4x4 GetRenderMatrix(IMatrixHandlingControl control, CD2DRenderTarget rendertarget)
        {
            // Saved so the temporary overrides below can be undone before returning.
            PlayStage stage = this.CurrentStage;
            long animationtime = AnimationTime;
            long animationduration = this.AnimationDuration;

            // Chooses the content time. With IncludeAction it is ActiveNormalTime; in Prev the
            // content is held at its start and in Post at its end. In Normal without
            // IncludeAction, AnimationTime already holds the middle-span time from StageSelect and
            // is kept.
            if (IncludeAction)
            {
                AnimationTime = this.ActiveNormalTime;
            }
            else if (this.CurrentStage == PlayStage.Prev)
            {
                AnimationTime = 0;
            }
            else if (this.CurrentStage == PlayStage.Post)
            {
                AnimationTime = this.ContentsDuration;
            }
            AnimationDuration = this.ContentsDuration;
            DesignMatrix4x4 matrix = base.GetRenderMatrix(control, rendertarget);

            if (this.PrevDurationTime > 0)
            {
                // Outside the Prev stage, the Prev matrices are evaluated at the end of their
                // span, so they hold their final state.
                AnimationTime = this.CurrentStage == PlayStage.Prev ? animationtime : PrevDurationTime;
                AnimationDuration = PrevDurationTime;

                foreach (MatrixResourceBase m in _prevmatrixs)
                {
                    // Each resource is evaluated at the Prev time chosen above and combined into
                    // matrix in list order.
                    MatrixCalculator.Mul(matrix, m.GetMatrixResource(control, rendertarget, this.AnimationTime));
                }
            }
            if (PostDurationTime > 0)
            {
                // Outside the Post stage, the Post matrices are evaluated at time 0, so they hold
                // their starting state.
                AnimationTime = this.CurrentStage == PlayStage.Post ? animationtime : 0;
                AnimationDuration = PostDurationTime;
      
                foreach (MatrixResourceBase m in _postmatrixs)
                {
                    MatrixCalculator.Mul(matrix, m.GetMatrixResource(control, rendertarget, this.AnimationTime));
                }
            }

            // Restores the saved values, so a render pass leaves the stage, time and duration as
            // StageSelect set them.
            CurrentStage = stage;
            AnimationTime = animationtime;
            AnimationDuration = animationduration;

            return matrix;
        }

        /// <summary>
        /// Checks the base resources first, then the Prev shaders, the Post shaders, the Prev
        /// matrices and the Post matrices. Null entries are skipped.
        /// </summary>
        public override void ResourceCheck(List<string> checklist)
        {
            base.ResourceCheck(checklist);
            foreach (var m in PrevPixelShaders)
            {
                if (m != null)
                {
                    m.ResourceCheck(checklist);
                }
            }
            foreach (var m in PostPixelShaders)
            {
                if (m != null)
                {
                    m.ResourceCheck(checklist);
                }
            }
            foreach (var m in this._prevmatrixs)
            {
                if (m != null)
                {
                    m.ResourceCheck(checklist);
                }
            }
            foreach (var m in this._postmatrixs)
            {
                if (m != null)
                {
                    m.ResourceCheck(checklist);
                }
            }
        }
        #endregion

        #region Animation
        /// <summary>
        /// Shaders for the Prev stage, filled by the base RecreatePixelShaderEffects helper from
        /// PrevEffects. GetActiveEffects always lists them first.
        /// </summary>
        protected List<IPixelShader> PrevPixelShaders
        {
            get;
            private set;
        }

        #region Domain Property
        /// <summary>
        /// Each stage collection property uses AffectsRender and a change callback. The callback
        /// rewires the collection-changed handler and rebuilds that stage.
        /// </summary>
        public static readonly DependencyProperty PrevAnimationsProperty =
            DependencyProperty.Register("PrevAnimations",
            typeof(ObservableCollection<PencilViewModelBase>), typeof(StageHandleControlBase),
                new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>(),
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnChangedPrevAnimations));

        /// <summary>
        /// The field name differs from the registered name "PrevEffects"; both DataBinding and the
        /// PrevEffects wrapper use this field.
        /// </summary>
        public static readonly DependencyProperty PrevEffecstProperty =
            DependencyProperty.Register("PrevEffects",
            typeof(ObservableCollection<PencilViewModelBase>), typeof(StageHandleControlBase),
                new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>(),
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnChangedPrevEffects));

        public static readonly DependencyProperty PrevMatrixsProperty =
            DependencyProperty.Register("PrevMatrixs",
            typeof(ObservableCollection<PencilViewModelBase>), typeof(StageHandleControlBase),
                new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>(),
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnChangedPrevMatrixs));

        public static readonly DependencyProperty PostAnimationsProperty =
            DependencyProperty.Register("PostAnimations",
            typeof(ObservableCollection<PencilViewModelBase>), typeof(StageHandleControlBase),
                new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>(),
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnChangedPostAnimations));

        public static readonly DependencyProperty PostEffecstProperty =
            DependencyProperty.Register("PostEffects",
            typeof(ObservableCollection<PencilViewModelBase>), typeof(StageHandleControlBase),
                new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>(),
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnChangedPostEffects));

        public static readonly DependencyProperty PostMatrixsProperty =
            DependencyProperty.Register("PostMatrixs",
            typeof(ObservableCollection<PencilViewModelBase>), typeof(StageHandleControlBase),
                new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>(),
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnChangedPostMatrixs));

        /// <summary>
        /// False by default, so the Normal stage normally spans only the middle of Duration.
        /// </summary>
        public static readonly DependencyProperty IncludeActionProperty =
            DependencyProperty.Register("IncludeAction",
            typeof(bool), typeof(StageHandleControlBase),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Loop type for the Prev stage, returned by ActiveAnimationLoopByStage for Prev; no
        /// looping by default.
        /// </summary>
        public static readonly DependencyProperty PrevAnimationLoopProperty =
            DependencyProperty.Register("PrevAnimationLoop",
            typeof(AnimationLoopType), typeof(StageHandleControlBase),
                new FrameworkPropertyMetadata(AnimationLoopType.None,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Loop count for the Prev stage; defaults to 1.
        /// </summary>
        public static readonly DependencyProperty PrevAnimationLoopCountProperty =
            DependencyProperty.Register("PrevAnimationLoopCount",
            typeof(int), typeof(StageHandleControlBase),
                new FrameworkPropertyMetadata(1,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Loop type for the Post stage; no looping by default.
        /// </summary>
        public static readonly DependencyProperty PostAnimationLoopProperty =
            DependencyProperty.Register("PostAnimationLoop",
            typeof(AnimationLoopType), typeof(StageHandleControlBase),
                new FrameworkPropertyMetadata(AnimationLoopType.None,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Loop count for the Post stage; defaults to 1.
        /// </summary>
        public static readonly DependencyProperty PostAnimationLoopCountProperty =
            DependencyProperty.Register("PostAnimationLoopCount",
            typeof(int), typeof(StageHandleControlBase),
                new FrameworkPropertyMetadata(1,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// PrevDurationTime reads this either as a fraction of Duration or as an absolute time
        /// value.
        /// </summary>
        public static readonly DependencyProperty PrevDurationProperty =
            DependencyProperty.Register("PrevDuration",
            typeof(AnimationTimeParameter), typeof(StageHandleControlBase),
                new FrameworkPropertyMetadata(AnimationTimeParameter.Default,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// PostDurationTime reads this in the same two ways.
        /// </summary>
        public static readonly DependencyProperty PostDurationProperty =
            DependencyProperty.Register("PostDuration",
            typeof(AnimationTimeParameter), typeof(StageHandleControlBase),
                new FrameworkPropertyMetadata(AnimationTimeParameter.Default,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Loop time for Prev, returned by ActiveAnimationLoopTimeByStage; defaults to 0.
        /// </summary>
        public static readonly DependencyProperty PrevAnimationLoopTimeProperty =
            DependencyProperty.Register("PrevAnimationLoopTime",
            typeof(long), typeof(StageHandleControlBase),
                new FrameworkPropertyMetadata((long)0,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty PostAnimationLoopTimeProperty =
            DependencyProperty.Register("PostAnimationLoopTime",
            typeof(long), typeof(StageHandleControlBase),
                new FrameworkPropertyMetadata((long)0,
                    FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        #region Prev
        /// <summary>
        /// Applies one collection change to the Prev handler while AnimationSetting is Prev. Reset
        /// rebuilds from the whole collection, Add adds the new items, Remove removes the old ones,
        /// and Replace adds the new items before removing the old. Move changes nothing but still
        /// triggers DoUpdate. Only CommonException is caught and reported.
        /// </summary>
        private void RecreatePrevAnimations(NotifyCollectionChangedAction action, IList olditems, IList newitems)
        {
            try
            {
                this.AnimationSetting = PlayStage.Prev;
                if (action == NotifyCollectionChangedAction.Reset)
                {
                    this.PrevAnimationHandle.Recreate(this.PrevAnimations);
                }
                if (action == NotifyCollectionChangedAction.Add || action == NotifyCollectionChangedAction.Replace)
                {
                    this.PrevAnimationHandle.AddAnimation(newitems);
                }
                if (action == NotifyCollectionChangedAction.Remove || action == NotifyCollectionChangedAction.Replace)
                {
                    this.PrevAnimationHandle.RemoveAnimation(olditems);
                }
                // Back to Normal, so later AddAnimation calls from elsewhere go to the base
                // handler.
                this.AnimationSetting = PlayStage.Normal;
                DoUpdate();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }

        /// <summary>
        /// The old table is taken out and a fresh one installed before the rebuild, and the base
        /// helper receives both. Afterwards the field holds only what this rebuild stored in it. A
        /// CommonException is reported instead of thrown.
        /// </summary>
        private void RecreatePrevEffects()
        {
            try
            {
                Hashtable hash = _prevpixelshaderhash;
                _prevpixelshaderhash = new Hashtable(11);
                RecreatePixelShaderEffects(PrevPixelShaders, _prevpixelshaderhash, PrevEffects, hash, PlayStage.Prev);
                DoUpdate();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }

        /// <summary>
        /// Same swap-and-rebuild pattern for the Prev matrices, filling _prevmatrixs from
        /// PrevMatrixs.
        /// </summary>
        private void RecreatePrevMatrix()
        {
            try
            {
                Hashtable hash = this._prevmatrixhash;
                this._prevmatrixhash = new Hashtable(11);
                RecreateMatrixs(this._prevmatrixs, this._prevmatrixhash, PrevMatrixs, hash, PlayStage.Prev);
                DoUpdate();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }

        #endregion

        #region Post
        /// <summary>
        /// Shaders for the Post stage. GetActiveEffects includes them only while CurrentStage is
        /// Post.
        /// </summary>
        protected List<IPixelShader> PostPixelShaders
        {
            get;
            private set;
        }

        /// <summary>
        /// Post mirror of RecreatePrevAnimations, with AnimationSetting set to Post during the
        /// change.
        /// </summary>
        private void RecreatePostAnimations(NotifyCollectionChangedAction action, IList olditems, IList newitems)
        {
            try
            {
                this.AnimationSetting = PlayStage.Post;
                if (action == NotifyCollectionChangedAction.Reset)
                {
                    this.PostAnimationHandle.Recreate(this.PostAnimations);
                }
                if (action == NotifyCollectionChangedAction.Add || action == NotifyCollectionChangedAction.Replace)
                {
                    this.PostAnimationHandle.AddAnimation(newitems);
                }
                if (action == NotifyCollectionChangedAction.Remove || action == NotifyCollectionChangedAction.Replace)
                {
                    this.PostAnimationHandle.RemoveAnimation(olditems);
                }
                this.AnimationSetting = PlayStage.Normal;
                DoUpdate();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }

        /// <summary>
        /// Post mirror of RecreatePrevEffects.
        /// </summary>
        private void RecreatePostEffects()
        {
            try
            {
                Hashtable hash = _postpixelshaderhash;
                _postpixelshaderhash = new Hashtable(11);
                RecreatePixelShaderEffects(PostPixelShaders, _postpixelshaderhash, PostEffects, hash, PlayStage.Post);
                DoUpdate();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }

        /// <summary>
        /// Post mirror of RecreatePrevMatrix.
        /// </summary>
        private void RecreatePostMatrix()
        {
            try
            {
                Hashtable hash = this._postmatrixhash;
                this._postmatrixhash = new Hashtable(11);
                RecreateMatrixs(this._postmatrixs, this._postmatrixhash, PostMatrixs, hash, PlayStage.Post);
                DoUpdate();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }
        #endregion

        #region Set
        /// <summary>
        /// Unlike StageSelect, this clamps rather than choosing a stage, so any stage can be asked
        /// for at any time. Example with Duration 10000, Prev 2000, Post 3000 and CurrentTime 9000:
        /// Prev gives 2000, Post gives 2000, and Normal without IncludeAction gives 7000 clamped to
        /// 5000.
        /// </summary>
        public override long AnimationTimeByStage(PlayStage stage)
        {
            if (stage == PlayStage.Prev)
            {
                if (CurrentTime < PrevDurationTime)
                {
                    return CurrentTime;
                }
                return PrevDurationTime;
            }
            else if (stage == PlayStage.Post)
            {
                long ptime2 = PostDurationTime;
                long ctime = CurrentTime - (Duration - ptime2);
                // Before the Post span starts the result is 0; there is no upper clamp at
                // PostDurationTime.
                if (ctime > 0)
                {
                    return ctime;
                }
                return 0;
            }
            else if (IncludeAction)
            {
                return CurrentTime;
            }

            // Normal without IncludeAction returns the offset into the middle span, clamped to the
            // range 0 through Duration - (Prev + Post).
            long ctime2 = CurrentTime - PrevDurationTime;
            if (ctime2 < 0)
            {
                return 0;
            }

            long dtime2 = Duration - (PrevDurationTime + PostDurationTime);
            if (ctime2 > dtime2)
            {
                return dtime2;
            }
            return ctime2;
        }

        /// <summary>
        /// Returns the same stage lengths that StageSelect stores in AnimationDuration for each
        /// stage.
        /// </summary>
        public override long AnimationDurationByStage(PlayStage stage)
        {
            if (stage == PlayStage.Prev)
            {
                return this.PrevDurationTime;
            }
            else if (stage == PlayStage.Post)
            {
                return this.PostDurationTime;
            }
            else if (IncludeAction) 
            {
                return this.Duration;
            }

            return this.Duration - (this.PrevDurationTime + PostDurationTime);
        }

        /// <summary>
        /// The Normal branch must call base.ActiveAnimationLoop. This class overrides
        /// ActiveAnimationLoop to call this method, so a virtual call would recurse without end.
        /// </summary>
        public override AnimationLoopType ActiveAnimationLoopByStage(PlayStage stage)
        {
            if (stage == PlayStage.Post)
            {
                return this.PostAnimationLoop;
            }
            else if (stage == PlayStage.Prev)
            {
                return this.PrevAnimationLoop;
            }
            return base.ActiveAnimationLoop;
        }

        /// <summary>
        /// Calls the base for Normal for the same reason as ActiveAnimationLoopByStage.
        /// </summary>
        public override int ActiveAnimationLoopCountByStage(PlayStage stage)
        {
            if (stage == PlayStage.Post)
            {
                return this.PostAnimationLoopCount;
            }
            else if (stage == PlayStage.Prev)
            {
                return this.PrevAnimationLoopCount;
            }
            return base.ActiveAnimationLoopCount;
        }

        /// <summary>
        /// Also calls the base for Normal to avoid recursing through the override below.
        /// </summary>
        public override long ActiveAnimationLoopTimeByStage(PlayStage stage)
        {
            if (stage == PlayStage.Post)
            {
                return this.PostAnimationLoopTime;
            }
            else if (stage == PlayStage.Prev)
            {
                return this.PrevAnimationLoopTime;
            }
            return base.ActiveAnimationLoopTime;
        }

        /// <summary>
        /// Stored, not computed. StageSelect and GetRenderMatrix write it, so it reflects the last
        /// stage selection, or a temporary value while GetRenderMatrix runs.
        /// </summary>
        public override long AnimationDuration
        {
            get
            {
                return this._animationduration;
            }
            protected set
            {
                _animationduration = value;
            }
        }

        /// <summary>
        /// Length of the Normal content: the whole Duration with IncludeAction, otherwise the
        /// middle span. With Duration 10000, Prev 2000 and Post 3000 this is 5000.
        /// </summary>
        public override long ContentsDuration
        {
            get
            {
                if (this.IncludeAction)
                {
                    return this.Duration;
                }
                return this.Duration - (PrevDurationTime + PostDurationTime);
            }
        }

        /// <summary>
        /// ActualValueGetter sets it to a stage-relative time, and GetRenderMatrix changes it
        /// temporarily.
        /// </summary>
        public override long AnimationTime
        {
            get;
            protected set;
        }

        /// <summary>
        /// Content time used by GetRenderMatrix when IncludeAction is set; it returns CurrentTime
        /// unless a derived class overrides it. The setter discards the value.
        /// </summary>
        protected virtual long ActiveNormalTime
        {
            get
            {
                return CurrentTime;
            }
            set
            {
            }
        }

        /// <summary>
        /// The rate form multiplies Duration by the rate and truncates the product toward zero
        /// through the long cast: Duration 10000 with rate 0.25 gives 2500. Otherwise the stored
        /// time value is used unchanged. It is computed on every read, so it follows changes to
        /// Duration.
        /// </summary>
        protected long PrevDurationTime
        {
            get
            {
                if (PrevDuration.IsTimeRate)
                {
                    return (long)(Duration * PrevDuration.TimeRate);
                }
                else
                {
                    return PrevDuration.TimeValue;
                }
            }
        }

        /// <summary>
        /// Same two forms as PrevDurationTime, read from PostDuration.
        /// </summary>
        protected long PostDurationTime
        {
            get
            {
                if (PostDuration.IsTimeRate)
                {
                    return (long)(Duration * PostDuration.TimeRate);
                }
                else
                {
                    return PostDuration.TimeValue;
                }
            }
        }

        /// <summary>
        /// Follows CurrentStage, so the loop type changes with whichever stage StageSelect picked
        /// last.
        /// </summary>
        public override AnimationLoopType ActiveAnimationLoop
        {
            get
            {
                return ActiveAnimationLoopByStage(this.CurrentStage);
            }
        }

        /// <summary>
        /// Loop count for the current stage, chosen the same way.
        /// </summary>
        public override int ActiveAnimationLoopCount
        {
            get
            {
                return ActiveAnimationLoopCountByStage(this.CurrentStage);
            }
        }

        /// <summary>
        /// Loop time for the current stage, chosen the same way.
        /// </summary>
        public override long ActiveAnimationLoopTime
        {
            get
            {
                return ActiveAnimationLoopTimeByStage(this.CurrentStage);
            }
        }
 
        public AnimationTimeParameter PrevDuration
        {
            get
            {
                return (AnimationTimeParameter)GetValue(PrevDurationProperty);
            }
            set
            {
                SetValue(PrevDurationProperty, value);
            }
        }

        public AnimationTimeParameter PostDuration
        {
            get
            {
                return (AnimationTimeParameter)GetValue(PostDurationProperty);
            }
            set
            {
                SetValue(PostDurationProperty, value);
            }
        }

        /// <summary>
        /// Assigning a new collection runs OnChangedPrevAnimations; changes to its items arrive
        /// through PrevAnimations_CollectionChanged.
        /// </summary>
        public ObservableCollection<PencilViewModelBase> PrevAnimations
        {
            get
            {
                return (ObservableCollection<PencilViewModelBase>)GetValue(PrevAnimationsProperty);
            }
            set
            {
                SetValue(PrevAnimationsProperty, value);
            }
        }

        public ObservableCollection<PencilViewModelBase> PrevEffects
        {
            get
            {
                return (ObservableCollection<PencilViewModelBase>)GetValue(PrevEffecstProperty);
            }
            set
            {
                SetValue(PrevEffecstProperty, value);
            }
        }

        public ObservableCollection<PencilViewModelBase> PrevMatrixs
        {
            get
            {
                return (ObservableCollection<PencilViewModelBase>)GetValue(PrevMatrixsProperty);
            }
            set
            {
                SetValue(PrevMatrixsProperty, value);
            }
        }

        public ObservableCollection<PencilViewModelBase> PostAnimations
        {
            get
            {
                return (ObservableCollection<PencilViewModelBase>)GetValue(PostAnimationsProperty);
            }
            set
            {
                SetValue(PostAnimationsProperty, value);
            }
        }

        public ObservableCollection<PencilViewModelBase> PostEffects
        {
            get
            {
                return (ObservableCollection<PencilViewModelBase>)GetValue(PostEffecstProperty);
            }
            set
            {
                SetValue(PostEffecstProperty, value);
            }
        }

        public ObservableCollection<PencilViewModelBase> PostMatrixs
        {
            get
            {
                return (ObservableCollection<PencilViewModelBase>)GetValue(PostMatrixsProperty);
            }
            set
            {
                SetValue(PostMatrixsProperty, value);
            }
        }

        /// <summary>
        /// Read by StageSelect, the ByStage methods, ContentsDuration, GetActiveEffects,
        /// IsPixelShaderEffect and GetRenderMatrix. Changing it changes both the stage timing and
        /// which effects are combined.
        /// </summary>
        public bool IncludeAction
        {
            get
            {
                return (bool)GetValue(IncludeActionProperty);
            }
            set
            {
                SetValue(IncludeActionProperty, value);
            }
        }

        public AnimationLoopType PrevAnimationLoop
        {
            get
            {
                return (AnimationLoopType)GetValue(PrevAnimationLoopProperty);
            }
            set
            {
                SetValue(PrevAnimationLoopProperty, value);
            }
        }

        public int PrevAnimationLoopCount
        {
            get
            {
                return (int)GetValue(PrevAnimationLoopCountProperty);
            }
            set
            {
                SetValue(PrevAnimationLoopCountProperty, value);
            }
        }

        public AnimationLoopType PostAnimationLoop
        {
            get
            {
                return (AnimationLoopType)GetValue(PostAnimationLoopProperty);
            }
            set
            {
                SetValue(PostAnimationLoopProperty, value);
            }
        }

        public int PostAnimationLoopCount
        {
            get
            {
                return (int)GetValue(PostAnimationLoopCountProperty);
            }
            set
            {
                SetValue(PostAnimationLoopCountProperty, value);
            }
        }

        public long PrevAnimationLoopTime
        {
            get
            {
                return (long)GetValue(PrevAnimationLoopTimeProperty);
            }
            set
            {
                SetValue(PrevAnimationLoopTimeProperty, value);
            }
        }

        public long PostAnimationLoopTime
        {
            get
            {
                return (long)GetValue(PostAnimationLoopTimeProperty);
            }
            set
            {
                SetValue(PostAnimationLoopTimeProperty, value);
            }
        }
        #endregion

        #region props
        /// <summary>
        /// Runs when PrevAnimations is given a new collection; objects of other types are ignored.
        /// It passes the change args and this control's handler to ResetCollectionChangeEvents,
        /// then rebuilds the Prev animations as a Reset.
        /// </summary>
        private static void OnChangedPrevAnimations(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            StageHandleControlBase control = depend as StageHandleControlBase;
            if (control == null)
            {
                return;
            }

            control.ResetCollectionChangeEvents(args, new NotifyCollectionChangedEventHandler(control.PrevAnimations_CollectionChanged));
            control.RecreatePrevAnimations(NotifyCollectionChangedAction.Reset, null, null);
        }

        /// <summary>
        /// Passes the action and item lists through, so only the changed animations are added or
        /// removed.
        /// </summary>
        private void PrevAnimations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            RecreatePrevAnimations(args.Action, args.OldItems, args.NewItems);
        }

        /// <summary>
        /// For effects, both a new collection and any item change rebuild the whole Prev effect
        /// list.
        /// </summary>
        private static void OnChangedPrevEffects(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            StageHandleControlBase control = depend as StageHandleControlBase;
            if (control == null)
            {
                return;
            }

            control.ResetCollectionChangeEvents(args, new NotifyCollectionChangedEventHandler(control.PrevPixelShaderEffects_CollectionChanged));
            control.RecreatePrevEffects();
        }

        /// <summary>
        /// Ignores the event args; any change triggers a full rebuild.
        /// </summary>
        private void PrevPixelShaderEffects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            RecreatePrevEffects();
        }

        /// <summary>
        /// Rewires the matrix collection handler, then rebuilds all Prev matrices.
        /// </summary>
        private static void OnChangedPrevMatrixs(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            StageHandleControlBase control = depend as StageHandleControlBase;
            if (control == null)
            {
                return;
            }

            control.ResetCollectionChangeEvents(args, new NotifyCollectionChangedEventHandler(control.PrevMatrixs_CollectionChanged));
            control.RecreatePrevMatrix();
        }

        /// <summary>
        /// Any item change rebuilds all Prev matrices.
        /// </summary>
        private void PrevMatrixs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            RecreatePrevMatrix();
        }

        /// <summary>
        /// Post counterpart of OnChangedPrevAnimations, rebuilding the Post animations as a Reset.
        /// </summary>
        private static void OnChangedPostAnimations(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            StageHandleControlBase control = depend as StageHandleControlBase;
            if (control == null)
            {
                return;
            }

            control.ResetCollectionChangeEvents(args, new NotifyCollectionChangedEventHandler(control.PostAnimations_CollectionChanged));
            control.RecreatePostAnimations(NotifyCollectionChangedAction.Reset, null, null);
        }

        /// <summary>
        /// Passes the change details on to the incremental Post rebuild.
        /// </summary>
        private void PostAnimations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            RecreatePostAnimations(args.Action, args.OldItems, args.NewItems);
        }

        /// <summary>
        /// Rewires the handler, then rebuilds all Post effects.
        /// </summary>
        private static void OnChangedPostEffects(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            StageHandleControlBase control = depend as StageHandleControlBase;
            if (control == null)
            {
                return;
            }

            control.ResetCollectionChangeEvents(args, new NotifyCollectionChangedEventHandler(control.PostPixelShaderEffects_CollectionChanged));
            control.RecreatePostEffects();
        }

        /// <summary>
        /// Any item change rebuilds all Post effects.
        /// </summary>
        private void PostPixelShaderEffects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            RecreatePostEffects();
        }

        /// <summary>
        /// Rewires the handler, then rebuilds all Post matrices.
        /// </summary>
        private static void OnChangedPostMatrixs(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            StageHandleControlBase control = depend as StageHandleControlBase;
            if (control == null)
            {
                return;
            }

            control.ResetCollectionChangeEvents(args, new NotifyCollectionChangedEventHandler(control.PostMatrixs_CollectionChanged));
            control.RecreatePostMatrix();
        }

        /// <summary>
        /// Any item change rebuilds all Post matrices.
        /// </summary>
        private void PostMatrixs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {            
            RecreatePostMatrix();
        }
        #endregion
        #endregion
    }
}
