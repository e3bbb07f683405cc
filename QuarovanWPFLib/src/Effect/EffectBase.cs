/*
 * Common base for the pixel shaders and transitions. It holds the active flag, the name, the mask
 * settings and the animation list bound from a view model, and it answers animated property values
 * at CurrentTime. Initialize runs SetupShader before DataBinding, so a derived class has loaded
 * its shader and cached its variable handles before bound values arrive. A change to MaskFileName
 * reloads the mask texture, and replacing the animation list or editing its items rebuilds the
 * AnimationHandler. Timing and loop queries go to the parent control for this effect's MyStage. A
 * static lock guards the shared noise and empty textures, which are created on first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Behavior;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// 複数パスのシェーダーのパス番号です。
    /// </summary>
    public enum PassType
    {
        Step1,
        Step2,
        Step3,
    }

    /// <summary>
    /// ピクセルシェーダーとトランジションの基本クラスです。
    /// 有効/無効、名前、アニメーション、マスク指定をビューモデルから受け取り、
    /// <see cref="CurrentTime"/> の時刻でアニメーションした値を <see cref="GetAnimateValue"/> で返します。
    /// </summary>
    public abstract class EffectBase : DependencyObject, IPixelShader, IBasicChildControl, IDisposable
    {
        #region DependencyProperty
        /// <summary>
        /// Defaults to true. When false, CalcShaderResult returns Skip without consulting the
        /// derived class.
        /// </summary>
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.Register("Active", typeof(bool), typeof(EffectBase), new PropertyMetadata(true));
        public static readonly DependencyProperty ObjectNameProperty = DependencyProperty.Register("ObjectName", typeof(string), typeof(EffectBase), new PropertyMetadata(string.Empty));
        /// <summary>
        /// ビューモデルのアニメーション一覧。変わるたびにアニメーションを作り直します。
        /// </summary>
        public static readonly DependencyProperty AnimationsProperty = DependencyProperty.Register("Animations", typeof(IList), typeof(EffectBase), new PropertyMetadata(null, OnChangedAnimations));
        /// <summary>
        /// Every change calls ChangeMask, which releases the old mask texture and loads the new
        /// one.
        /// </summary>
        public static readonly DependencyProperty MaskFileNameProperty = DependencyProperty.Register("MaskFileName", typeof(string), typeof(EffectBase), new PropertyMetadata(string.Empty, OnChangedMaskFileName));
        public static readonly DependencyProperty BiasValueProperty = DependencyProperty.Register("BiasValue", typeof(double), typeof(EffectBase), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MaskRevProperty = DependencyProperty.Register("MaskRev", typeof(bool), typeof(EffectBase), new PropertyMetadata(false));
        public static readonly DependencyProperty MaskUseAlphaProperty = DependencyProperty.Register("MaskUseAlpha", typeof(bool), typeof(EffectBase), new PropertyMetadata(false));
        #endregion

        /// <summary>
        /// Static, so one setting covers every effect. SetQualityMode writes it and GPUWait reads
        /// it.
        /// </summary>
        private static bool _qualitymode = false;
        /// <summary>
        /// One lock guards both shared textures, so even under concurrent first access each is
        /// created only once.
        /// </summary>
        private static object _texturelock = new object();
        /// <summary>
        /// Created on first access and shared by every effect instance; nothing in this class
        /// disposes it.
        /// </summary>
        private static DesignTexture _noisetexture;
        private static DesignTexture _nulltexture;
        /// <summary>
        /// MaskFileName から読んだマスク画像。ファイル名の変更と Dispose で返却します。
        /// </summary>
        private DesignTexture _maskpattern;

        protected EffectBase()
        {
            // Created here so that GetAnimateValue and the Animations change callback always have
            // a handler until Dispose sets it back to null.
            AnimationHandle = new AnimationHandler(this);
        }

        #region 初期化と破棄
        /// <summary>
        /// シェーダーを用意してからビューモデルと結び付けます。
        /// </summary>
        public void Initialize(object source)
        {
            // SetupShader runs first, so shader handles exist by the time DataBinding delivers
            // bound values.
            SetupShader();
            DataBinding(source);
        }

        protected virtual void SetupShader()
        {
        }

        protected virtual void DataBinding(object source)
        {
            DoBind(ActiveProperty, source);
            DoBind(ObjectNameProperty, source);
            DoBind(MaskFileNameProperty, source);
            DoBind(BiasValueProperty, source);
            DoBind(MaskRevProperty, source);
            DoBind(MaskUseAlphaProperty, source);
            // When the bound value changes, OnChangedAnimations runs; it subscribes to the new
            // list and rebuilds the handler.
            DoBind(AnimationsProperty, source);
            var vm = source as Quarovan.WPFLib.ViewModels.PencilViewModelBase;
            if (vm != null)
            {
                // Lets a PencilViewModelBase read this effect's current property values by name
                // through ActualValueGetter.
                vm.ActualDelegate = ActualValueGetter;
            }
        }

        protected static void DoBind(DependencyObject target, DependencyProperty dp, object source)
        {
            BasicChildControlBase.DoBind(target, dp, source);
        }

        protected void DoBind(DependencyProperty dp, object source)
        {
            BasicChildControlBase.DoBind(this, dp, source);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribes from the current list, so the list no longer holds a reference to
                // this effect through the handler.
                var animations = GetValue(AnimationsProperty) as INotifyCollectionChanged;
                if (animations != null)
                {
                    animations.CollectionChanged -= Animations_CollectionChanged;
                }
                if (AnimationHandle != null)
                {
                    // After this point GetAnimateValue would dereference null, so the effect must
                    // not be rendered after Dispose.
                    AnimationHandle.Dispose();
                    AnimationHandle = null;
                }
                if (_maskpattern != null)
                {
                    _maskpattern.Dispose();
                    _maskpattern = null;
                }
            }
        }
        #endregion

        #region 描画
        /// <summary>
        /// シェーダーファイルの名称 (WPFLibCS.PixelShader.*.ps)
        /// </summary>
        protected virtual string ShaderName
        {
            // Empty here; derived classes override it with the resource name of their embedded
            // shader.
            get { return string.Empty; }
        }

        public abstract DesignTexture DoRender(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, long currenttime, bool cansrcdispose, Size szDest);

        /// <summary>
        /// エフェクトが元の画像の外側に必要とする余白。既定では余白なし。
        /// </summary>
        public virtual Thickness ExpandRect(Size szSrc, double sh, double sv, long time)
        {
            return new Thickness(0);
        }

        public virtual bool IsNeedOriginalSize
        {
            get { return false; }
        }

        /// <summary>
        /// 無効なエフェクトは Skip (入力がそのまま出力)、それ以外は派生クラスが決めます。
        /// </summary>
        public ShaderResult CalcShaderResult()
        {
            // An inactive effect returns before CalcShaderResultBody runs, so derived overrides
            // only ever see active effects.
            if (!Active)
            {
                return ShaderResult.Skip;
            }
            return CalcShaderResultBody();
        }

        protected virtual ShaderResult CalcShaderResultBody()
        {
            return ShaderResult.Effective;
        }

        public double ScaleHorz { get; set; }
        public double ScaleVert { get; set; }
        public bool RenderAlpha { get; set; }
        #endregion

        #region シェーダーリソース
        /// <summary>
        /// このアセンブリに埋め込まれたシェーダー resName を effect に読み込みます。
        /// </summary>
        public static void AttachResource(string resName, CD3D10Effect effect)
        {
            // Looks only among the manifest resources of the assembly that declares EffectBase.
            using (Stream stream = typeof(EffectBase).Assembly.GetManifestResourceStream(resName))
            {
                if (stream == null)
                {
                    throw new ResourceException(BasicErrorCode.ResourceLoadError, "Shader resource is not found (" + resName + ")", typeof(EffectBase));
                }
                // The whole shader is copied into memory because CreateEffect takes a byte array.
                var data = new MemoryStream();
                stream.CopyTo(data);
                effect.CreateEffect(data.ToArray());
            }
        }

        /// <summary>
        /// 高品質(大きな出力)モードでは、重いパスの間で GPU の完了を待ちます。
        /// </summary>
        public static void SetQualityMode(bool value)
        {
            _qualitymode = value;
        }

        /// <summary>
        /// Waits only in quality mode; ForceGPUWait waits regardless of the mode.
        /// </summary>
        public static void GPUWait()
        {
            if (_qualitymode)
            {
                CD3D10Wrapper.WaitGPU();
            }
        }

        protected static void ForceGPUWait()
        {
            CD3D10Wrapper.ForceWaitGPU();
        }

        /// <summary>
        /// 共有のノイズ模様 (64x64 の一様乱数の濃淡、乱数の種は固定)。初回に描きます。
        /// </summary>
        public static DesignTexture NoiseTexture
        {
            get
            {
                lock (_texturelock)
                {
                    if (_noisetexture == null)
                    {
                        const int size = 64;
                        // The fixed seed makes the noise pattern the same on every run.
                        var rand = new Random(0);
                        var matrix = new DesignMatrix4x4();
                        _noisetexture = CreateSharedTexture(size, rt =>
                        {
                            for (int y = 0; y < size; y++)
                            {
                                for (int x = 0; x < size; x++)
                                {
                                    double v = rand.NextDouble();
                                    // Each cell is a 1/64-wide square in normalized coordinates,
                                    // filled with grey at the random level. For example, x 3 spans
                                    // 0.046875 to 0.0625 horizontally.
                                    rt.FillRect(new DesignColor() { Red = v, Green = v, Blue = v, Alpha = 1.0 }, new Rect((double)x / size, (double)y / size, 1.0 / size, 1.0 / size), matrix);
                                }
                            }
                        });
                    }
                    return _noisetexture;
                }
            }
        }

        /// <summary>
        /// 共有の透明なテクスチャ (トランジションの空き側に使います)。
        /// </summary>
        public static DesignTexture NullTexture
        {
            get
            {
                lock (_texturelock)
                {
                    if (_nulltexture == null)
                    {
                        // A 1x1 texture that is only cleared, with nothing drawn on it.
                        _nulltexture = CreateSharedTexture(1, rt => { });
                    }
                    return _nulltexture;
                }
            }
        }

        private static DesignTexture CreateSharedTexture(int size, Action<CD2DRenderTarget> draw)
        {
            var texture = new DesignTexture();
            // Created as a render target so it can be drawn into here and sampled later.
            texture.CreateTexture(D3DTextureType.Texture2DRenderTarget, size, size);
            using (var rt = new CD2DRenderTarget())
            {
                rt.CreateRenderTarget(texture);
                // Cleared first, so any area the draw callback leaves untouched stays blank.
                rt.ClearScreen(DesignColor.Blank);
                draw(rt);
                // Flushed before the render target is disposed, so the drawing reaches the
                // texture.
                rt.FlushRenderTarget();
            }
            return texture;
        }
        #endregion

        #region マスク
        /// <summary>
        /// マスクの変換行列 (AlphaBlend の g_maskmat)。null の時は設定しません。
        /// </summary>
        public DesignMatrix4x4 MaskArea { get; set; }
        protected CD3D10EffectResourceVar MaskTexture { get; set; }
        protected CD3D10EffectScalarVar Bias { get; set; }

        public string MaskFileName
        {
            get { return (string)GetValue(MaskFileNameProperty); }
            set { SetValue(MaskFileNameProperty, value); }
        }

        public double BiasValue
        {
            get { return (double)GetAnimateValue(BiasValueProperty); }
            set { SetValue(BiasValueProperty, value); }
        }

        public bool MaskRev
        {
            get { return (bool)GetValue(MaskRevProperty); }
            set { SetValue(MaskRevProperty, value); }
        }

        public bool MaskUseAlpha
        {
            get { return (bool)GetValue(MaskUseAlphaProperty); }
            set { SetValue(MaskUseAlphaProperty, value); }
        }

        /// <summary>
        /// MaskFileName の画像。ファイル名が空か読めなかった時は null。
        /// </summary>
        public DesignTexture MaskPatternTexture
        {
            get { return _maskpattern; }
        }

        private static void OnChangedMaskFileName(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EffectBase)?.ChangeMask();
        }

        /// <summary>
        /// 古いマスクを返してから読み直します。失敗は報告だけして、マスクなしになります。
        /// </summary>
        private void ChangeMask()
        {
            // The old mask is released before loading, so a failed load leaves no mask rather than
            // the previous one.
            if (_maskpattern != null)
            {
                _maskpattern.Dispose();
                _maskpattern = null;
            }
            try
            {
                if (!string.IsNullOrEmpty(MaskFileName))
                {
                    // The file name is turned into a full path before the image is loaded.
                    string path = PathSupport.GetFullPath(MaskFileName);
                    _maskpattern = ImageStocker.GetTextureRealSize(path);
                    if (_maskpattern == null)
                    {
                        throw new ResourceException(BasicErrorCode.ResourceLoadError, "Failed to Create MaskTexture (" + path + ")", GetType());
                    }
                }
            }
            catch (CommonException e)
            {
                // A CommonException is reported and swallowed, so the effect keeps running without
                // a mask, and ResourceCheck later lists the file as missing.
                e.Report();
            }
        }

        public virtual void ResourceCheck(List<string> checklist)
        {
            // A file name that is set but has no texture means the load failed.
            if (!string.IsNullOrEmpty(MaskFileName) && MaskPatternTexture == null)
            {
                checklist.Add(GetResourceCheckHeader() + "MaskFile is not found " + MaskFileName);
            }
        }

        protected string GetResourceCheckHeader()
        {
            // Produces e.g. "[BevelPixelShader Glow] " for a BevelPixelShader named Glow.
            return "[" + GetType().Name + " " + ObjectName + "] ";
        }
        #endregion

        #region アニメーション
        protected AnimationHandler AnimationHandle { get; private set; }

        /// <summary>
        /// 描画中の時刻 (ミリ秒)。アニメーション値はこの時刻で求めます。
        /// </summary>
        public long CurrentTime { get; set; }

        public object GetAnimateValue(DependencyProperty dp)
        {
            // Evaluates dp at CurrentTime, so the caller must set CurrentTime for the frame before
            // reading animated values.
            return AnimationHandle.GetAnimateValue(dp, CurrentTime);
        }

        /// <summary>
        /// 一覧の差し替えと、一覧への追加/削除 (キーフレームの編集) のたびに作り直します。
        /// </summary>
        private static void OnChangedAnimations(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var effect = d as EffectBase;
            // After Dispose the handler is null, and list changes are then ignored.
            if (effect == null || effect.AnimationHandle == null)
            {
                return;
            }
            // Moves the subscription from the old list to the new one, so only the current list
            // triggers rebuilds.
            var oldlist = e.OldValue as INotifyCollectionChanged;
            if (oldlist != null)
            {
                oldlist.CollectionChanged -= effect.Animations_CollectionChanged;
            }
            var newlist = e.NewValue as INotifyCollectionChanged;
            if (newlist != null)
            {
                newlist.CollectionChanged += effect.Animations_CollectionChanged;
            }
            // A value that is not an IList rebuilds the handler from null.
            effect.AnimationHandle.Recreate(e.NewValue as IList);
        }

        private void Animations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (AnimationHandle != null)
            {
                // Rebuilds from the edited list, then asks the parent, if there is one, to update
                // so that the edit takes effect.
                AnimationHandle.Recreate(sender as IList);
                if (Parent != null)
                {
                    Parent.DoUpdate();
                }
            }
        }

        public void AddAnimation(string name, AnimationAction add)
        {
            AnimationHandle.AddAnimation(name, add);
        }

        public void RemoveAnimation(string name, AnimationAction remove)
        {
            AnimationHandle.RemoveAnimation(name, remove);
        }

        /// <summary>
        /// エフェクトのアニメーションは自分のプロパティだけを対象にします。
        /// </summary>
        public string GetAnimationTarget(string name, out IBasicChildControl target)
        {
            // Animation names map unchanged onto this effect's own properties.
            target = this;
            return name;
        }
        #endregion

        #region IBasicChildControl (時間とループは親の MyStage の値に従います)
        public BasicChildControlBase Parent { get; set; }
        public PlayStage MyStage { get; set; }

        public bool Active
        {
            get { return (bool)GetValue(ActiveProperty); }
            set { SetValue(ActiveProperty, value); }
        }

        public string ObjectName
        {
            get { return (string)GetValue(ObjectNameProperty); }
            set { SetValue(ObjectNameProperty, value); }
        }

        /// <summary>
        /// 親の長さに従います。値を持つのは TransitionBase だけで、ここでの設定は無視されます。
        /// </summary>
        public virtual long Duration
        {
            // Reads Parent without a null check, so Parent must be set before any timing query.
            get { return Parent.Duration; }
            set { }
        }

        public virtual long AnimationDuration
        {
            // Asks the parent for the animation length of this effect's stage.
            get { return Parent.AnimationDurationByStage(MyStage); }
        }

        public long AnimationTime
        {
            get { return CurrentTime; }
        }

        public bool AnimationDirty
        {
            get { return Parent.AnimationDirty; }
            set { Parent.AnimationDirty = value; }
        }

        /// <summary>
        /// These members forward to the parent, passing MyStage or the stage given by the caller.
        /// </summary>
        public AnimationLoopType ActiveAnimationLoop { get { return Parent.ActiveAnimationLoopByStage(MyStage); } }
        public int ActiveAnimationLoopCount { get { return Parent.ActiveAnimationLoopCountByStage(MyStage); } }
        public long ActiveAnimationLoopTime { get { return Parent.ActiveAnimationLoopTimeByStage(MyStage); } }
        public long AnimationTimeByStage(PlayStage stage) { return Parent.AnimationTimeByStage(stage); }
        public long AnimationDurationByStage(PlayStage stage) { return Parent.AnimationDurationByStage(stage); }
        public AnimationLoopType ActiveAnimationLoopByStage(PlayStage stage) { return Parent.ActiveAnimationLoopByStage(stage); }
        public int ActiveAnimationLoopCountByStage(PlayStage stage) { return Parent.ActiveAnimationLoopCountByStage(stage); }
        public long ActiveAnimationLoopTimeByStage(PlayStage stage) { return Parent.ActiveAnimationLoopTimeByStage(stage); }

        public void DoUpdate()
        {
            Parent.DoUpdate();
        }

        public object ActualValueGetter(string prop)
        {
            // Backs the view model's ActualDelegate by reading the named property from this
            // effect.
            return Quarovan.WPFLib.ViewModels.ViewModelHelper.GetPropValue(this, prop);
        }

        public object GetControl(string name)
        {
            // Matches only this effect's own name; there are no children to search.
            return ObjectName == name ? this : null;
        }

        public virtual void StandBy(StandByControlParam param)
        {
        }

        public virtual void ReleaseResource(StandByControlParam param)
        {
        }

        public virtual void StandByRunningPreview(long time)
        {
        }
        #endregion
    }
}
