/*
 * Builds one rendered frame of a photo movie from four layers of child controls: a previous layer,
 * the scene layer, a post layer and a text layer, plus transitions placed between scenes. Each
 * layer keeps a draw-order list and a Hashtable that maps a view model's HashKey to its control,
 * so rebuilds can reuse existing controls instead of recreating them. Dependency-property
 * callbacks and collection-change handlers call the ReCreate and Reform methods, and scene
 * rebuilds always end by rebuilding the transitions so that transition targets point at the
 * current scene controls. DoRender clears the screen, draws the previous layer and then the
 * scenes. When transitions are active, the scenes are split into textures around each transition's
 * target scene, and the nested TransitionTip composites those textures before the post and text
 * layers are drawn on top. The StandBy, ReleaseResource, ResourceCheck and cache calls are passed
 * on to every layer and transition.
 */
using System;
using System.Windows;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Behavior;
using Quarovan.WPFLib.Effect;
using Quarovan.WPFLib.Resources;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    /**
     * <summary>
     * 動画レンダリング用スクリーン
     * </summary>
     */
    public class ContextCanvas : ChildControlBase
    {
        /// <summary>
        /// One transition between two groups of scenes. It holds the pixel shaders and matrix
        /// resources applied to the earlier and later groups, plus the transition control built
        /// from its Transition view model. ContextCanvas.CheckTransition assigns the Old, Implict
        /// and Dest textures for each frame in which the transition is active.
        /// ContextCanvas.DoRender then calls DoRender(long, bool), which combines Old (scenes up to
        /// and including Target) and Implict (scenes after Target) into Dest.
        /// </summary>
        private class TransitionTip : ChildControlBase
        {
            /**
             * <summary>前のシーンのシェーダ</summary>
             */
            public IList<IPixelShader> PrevShaders;
            /**
             * <summary>次のシーンのシェーダ</summary>
             */
            public IList<IPixelShader> PostShaders;
            /**
             * <summary>前のシーンの行列</summary>
             */
            public ICollection<MatrixResourceBase> PrevRenderMatrixs;
            /**
             * <summary>次のシーンの行列</summary>
             */
            public ICollection<MatrixResourceBase> PostRenderMatrixs;
            /// <summary>
            /// All four lists start empty. DoRender tests their Count, so the matrix and shader
            /// steps are skipped until CreatePrevEffects, CreatePostEffects, CreatePrevMatrixs or
            /// CreatePostMatrixs fill them from the bound view models.
            /// </summary>
            public TransitionTip()
                : base()
            {
                PrevShaders =
                    new List<IPixelShader>();
                PostShaders =
                    new List<IPixelShader>();
                PrevRenderMatrixs =
                    new List<MatrixResourceBase>();
                PostRenderMatrixs =
                    new List<MatrixResourceBase>();
            }
            /**
             * <summary>
             * 解放
             * </summary>
             * <param name="disposing">破棄フラグ</param>
             */
            protected override void Dispose(bool disposing)
            {
                // The transition control is disposed and cleared first. Each shader and matrix
                // list is then disposed item by item and emptied, so a second Dispose(true) finds
                // nothing left to release in these members before base.Dispose runs.
                if (disposing && TransitionControl != null)
                {
                    // トランジション開放
                    TransitionControl.Dispose();
                    TransitionControl = null;
                }
                if (disposing)
                {
                    foreach (IPixelShader curr in PrevShaders)
                    {
                        curr.Dispose();
                    }
                    PrevShaders.Clear();
                    foreach (IPixelShader curr in PostShaders)
                    {
                        curr.Dispose();
                    }
                    PostShaders.Clear();
                    foreach (MatrixResourceBase curr in PrevRenderMatrixs)
                    {
                        curr.Dispose();
                    }
                    PrevRenderMatrixs.Clear();
                    foreach (MatrixResourceBase curr in PostRenderMatrixs)
                    {
                        curr.Dispose();
                    }
                    PostRenderMatrixs.Clear();
                }
                base.Dispose(disposing);
            }
            /**
             * <summary>
             * プロパティデータバインディング
             * </summary>
             */
            protected override void DataBinding()
            {
                // The DataContext is the TransitionData that ContextCanvas.RecreateTransition
                // assigns. Any other DataContext leaves every property at its registered default,
                // and no binding is made.
                TransitionData vm = DataContext as TransitionData;
                if (vm == null)
                {
                    return;
                }
				// When the transition is a pack view model, all nine properties bind to it.
				// Otherwise only BeginTime and Duration bind to vm.Transition, and Transition uses
				// the one-argument DoBind form. The effect and matrix collections then stay at
				// their shared empty defaults, PrevFront stays true and Alias stays false.
				if (vm.Transition is TransitionPackViewModel == true)
				{
					this.DoBind(BeginTimeProperty, vm.Transition);
					this.DoBind(DurationProperty, vm.Transition);
					this.DoBind(PrevFrontProperty, vm.Transition);
					this.DoBind(TransitionProperty, vm.Transition);
					this.DoBind(PrevEffectsProperty, vm.Transition);
					this.DoBind(PostEffectsProperty, vm.Transition);
					this.DoBind(PrevMatrixsProperty, vm.Transition);
					this.DoBind(PostMatrixsProperty, vm.Transition);
					this.DoBind(AliasProperty, vm.Transition);
				}
				else
				{
					this.DoBind(BeginTimeProperty, vm.Transition);
					this.DoBind(DurationProperty, vm.Transition);
					this.DoBind(TransitionProperty);
				}
            }
            /**
             * <summary>
             * 描画
             * </summary>
             * <param name="rendertarget">描画ターゲット</param>
             * <param name="matrix">描画マトリックス</param>
             */
            public override void DoRender(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
            {
                // This overload always throws. A TransitionTip is not drawn like a normal child;
                // it is drawn only through the time-based overload below, which
                // ContextCanvas.DoRender calls once the textures are set.
                throw new PhotoMovieException(
                    BasicErrorCode.OBJECT_TYPE_MISSMATCH, "TransitionTip::DoRender is not Implement", this.GetType());
            }
            /**
             * <summary>
             * 描画
             * </summary>
             * <param name="time">時刻</param>
             * <param name="alphablend">アルファブレンドモード</param>
             */
            public void DoRender(long time, bool alphablend)
            {
                // Old, Implict and Dest must all be set before the call, and CheckTransition plus
                // ContextCanvas.DoRender set them. If any is null, the method throws before any
                // texture is created, so nothing needs cleaning up.
                if (Old == null)
                {
                    throw new PhotoMovieException(
                        BasicErrorCode.OBJECT_NULL, "old", this.GetType());
                }
                if (Implict == null)
                {
                    throw new PhotoMovieException(
                        BasicErrorCode.OBJECT_NULL, "implict", this.GetType());
                }
                if (Dest == null)
                {
                    throw new PhotoMovieException(
                        BasicErrorCode.OBJECT_NULL, "dest", this.GetType());
                }
                // AnimationTime is measured from the transition's start, not from the movie's
                // start. For example, with BeginTime 1000 and time 1500 it becomes 500, and that
                // value is what each matrix resource receives below.
                AnimationTime = time - BeginTime;

                // The normalized quad is created here only to be handed to
                // TransitionControl.DoRender in the transition step.
                CD3DSquarePoly poly =
                    new CD3DSquarePoly();
                poly.Normalize();

                // A single render target is pointed in turn at the matrix outputs and then at
                // Dest. All three locals are disposed in the finally block, whatever step throws.
                CD2DRenderTarget rendertarget =
                    new CD2DRenderTarget();
                // The names cross over. Local implict ends up holding the Old property's content
                // (the earlier scenes), and local old holds the Implict property's content (the
                // later scenes). Both are then passed to the transition control, and both are used
                // in the fallback blend.
                DesignTexture implict =
                    new DesignTexture();
                DesignTexture old =
                    new DesignTexture();
                // A fully transparent clear colour, so that pixels not covered by a drawn texture
                // stay transparent when the result is later layered over the frame.
                DesignColor clearcolor =
                    new DesignColor()
                    {
                        Red = 0.0,
                        Green = 0.0,
                        Blue = 0.0,
                        Alpha = 0.0
                    };
				// The rect spans the whole unit square. The shader step reassigns both rect and
				// matrix before using them.
				Rect rect = new Rect(0.0, 0.0, 1.0, 1.0);
				DesignMatrix4x4 matrix = new DesignMatrix4x4();

                try
                {
                    // 旧情報
                    if (PrevRenderMatrixs.Count != 0)
                    {
                        // 行列の引き継ぎあり
                        DesignMatrix4x4 prevmatrix =
                            new DesignMatrix4x4();

                        // The offscreen texture matches Old's pixel size, so the transformed
                        // drawing is not rescaled by a size mismatch.
                        Size oldsize =
                            Old.GetSize();
                        implict.CreateTexture(D3DTextureType.RenderTarget, (int)oldsize.Width, (int)oldsize.Height);
                        rendertarget.CreateRenderTarget(implict);
                        rendertarget.ClearScreen(clearcolor);

                        foreach (MatrixResourceBase curr in PrevRenderMatrixs)
                        {
                            // Each matrix resource is asked for its matrix at AnimationTime, in
                            // list order, and the result is passed to MatrixCalculator.Mul
                            // together with prevmatrix. The order of PrevRenderMatrixs therefore
                            // matters.
                            MatrixCalculator.Mul(prevmatrix, curr.GetMatrixResource(
                                this, rendertarget, AnimationTime));
                        }
                        // Old is drawn through the combined matrix into the cleared texture and
                        // flushed, so the texture is complete before the shader or transition
                        // steps read it.
                        rendertarget.DrawTexture(Old, prevmatrix, Alias);
                        rendertarget.FlushRenderTarget();
                    }
                    else
                    {
                        // 行列の引き継ぎなし
                        implict.Attach(Old.TextureType, Old.Texture);
                    }

                    // 新しい情報
                    if (PostRenderMatrixs.Count != 0)
                    {
                        // 行列の引き継ぎあり
                        DesignMatrix4x4 nextmatrix =
                            new DesignMatrix4x4();

                        // This mirrors the previous-scene step for the later scenes. Implict is
                        // drawn through the PostRenderMatrixs product into a texture sized like
                        // Implict, and that texture becomes local old.
                        Size nextsize =
                            Implict.GetSize();
                        old.CreateTexture(D3DTextureType.RenderTarget, (int)nextsize.Width, (int)nextsize.Height);
                        rendertarget.CreateRenderTarget(old);
                        rendertarget.ClearScreen(clearcolor);

                        foreach (MatrixResourceBase curr in PostRenderMatrixs)
                        {
                            MatrixCalculator.Mul(nextmatrix, curr.GetMatrixResource(
                                this, rendertarget, AnimationTime));
                        }
                        rendertarget.DrawTexture(Implict, nextmatrix, Alias);
                        rendertarget.FlushRenderTarget();
                    }
                    else
                    {
                        // 行列の引き継ぎなし
                        old.Attach(Implict.TextureType, Implict.Texture);
                    }

                    // ピクセルシェーダで事前処理
                    rect = new Rect(0.0, 0.0, 1.0, 1.0);
					matrix = new DesignMatrix4x4();
                    // Previous-scene shaders render local implict into a new texture of the same
                    // size. Local implict is then re-attached to that output, so the transition
                    // step sees the shaded image rather than the unshaded one.
                    if (PrevShaders.Count != 0)
                    {
                        // 引き継ぎ効果ありの場合
                        DesignTexture shadertarget =
                            new DesignTexture();

                        try
                        {
                            Size oldsize =
                                implict.GetSize();
                            shadertarget.CreateTexture(D3DTextureType.RenderTarget, (int)oldsize.Width, (int)oldsize.Height);
                            // The full unit rect is passed as both source and destination with the
                            // reset matrix, so the shader chain processes the whole texture
                            // without any offset.
                            DoPixelShader(PrevShaders, shadertarget,
                                implict, rect, rect, matrix, 1.0, 1.0, true, false, null);
                            implict.Attach(shadertarget.TextureType, shadertarget.Texture);
                        }
                        finally
                        {
                            shadertarget.Dispose();
                        }
                    }
                    // The same shading step is applied to the later scenes through PostShaders,
                    // and its output replaces local old.
                    if (PostShaders.Count != 0)
                    {
                        // 新規効果ありの場合
                        DesignTexture shadertarget =
                            new DesignTexture();

                        try
                        {
                            Size nextsize =
                                old.GetSize();
                            shadertarget.CreateTexture(D3DTextureType.RenderTarget, (int)nextsize.Width, (int)nextsize.Height);
                            DoPixelShader(PostShaders, shadertarget,
                                old, rect, rect, matrix, 1.0, 1.0, true, false, null);
                            old.Attach(shadertarget.TextureType, shadertarget.Texture);
                        }
                        finally
                        {
                            shadertarget.Dispose();
                        }
                    }

                    // トランジション
                    if (TransitionControl != null)
                    {
                        // トランジションあり
                        TransitionControl.DoRender(
                            implict, old, Dest, poly, time, alphablend);
                    }
                    else
                    {
                        // トランジションなし
                        // 通常アルファブレンド
                        matrix = new DesignMatrix4x4();
                        // Without a transition control, the two images are simply layered onto
                        // Dest through a fresh matrix.
                        rendertarget.CreateRenderTarget(Dest);
                        // Dest is cleared only when alphablend is false. ContextCanvas passes
                        // false when Dest is the next transition's Old texture, and true for the
                        // last transition, whose Dest already holds the previous layer.
                        if (alphablend == false)
                        {
                            rendertarget.ClearScreen(clearcolor);
                        }
                        // PrevFront true draws local old (the later scenes) first and local
                        // implict (the earlier scenes) last, so the earlier scenes end up on top.
                        // PrevFront false reverses this order.
                        if (PrevFront == true)
                        {
                            rendertarget.DrawTexture(old, matrix, Alias);
                            rendertarget.DrawTexture(implict, matrix, Alias);
                        }
                        else
                        {
                            rendertarget.DrawTexture(implict, matrix, Alias);
                            rendertarget.DrawTexture(old, matrix, Alias);
                        }
                        rendertarget.FlushRenderTarget();
                    }
                }
                finally
                {
                    // Only the textures created here are disposed. Old, Implict and Dest are
                    // released by the finally block of ContextCanvas.DoRender.
                    rendertarget.Dispose();
                    old.Dispose();
                    implict.Dispose();
                }
            }
            /**
             * <summary>
             * トランジション生成
             * </summary>
             */
            public void CreateTransition()
            {
                // Any existing control is disposed before a new one is built, so each change of
                // Transition replaces the control. A null Transition leaves TransitionControl
                // null, and DoRender then falls back to the plain layered draw.
                if (TransitionControl != null)
                {
                    // 不要なら破棄
                    TransitionControl.Dispose();
                    TransitionControl = null;
                }
                if (Transition != null)
                {
                    // トランジション生成、初期化
                    ITransition newtrans =
                        ObjectCreator.CreateTransition(Transition.TargetControl);
                    // IsTransition and Parent are set before Initialize, so the control is already
                    // marked as a transition and attached to this tip when it reads its view
                    // model.
                    newtrans.IsTransition = true;
                    TransitionControl = newtrans as TransitionBase;
                    TransitionControl.Parent = this;
                    TransitionControl.Initialize(Transition);
                }
            }
            /**
             * <summary>
             * エフェクト生成
             * </summary>
             * <param name="target">生成先</param>
             * <param name="list">生成情報</param>
             */
            private void CreateEffects(
                ICollection<IPixelShader> target, ICollection<PencilViewModelBase> list)
            {
                // 現在のシェーダ情報を破棄
                foreach (IPixelShader curr in target)
                {
                    curr.Dispose();
                }
                target.Clear();

                // The old shaders are disposed and the list is cleared before the delegate check.
                // A null delegate therefore leaves target empty and throws, which
                // CreatePrevEffects and CreatePostEffects report.
                if (PixelShaderObjectCreateDelegate == null)
                {
                    throw new BasicException(
                        BasicErrorCode.OBJECT_NULL, "PixelShaderObjectCreateDelegate", this.GetType());
                }

                // 新しいシェーダを作成
                foreach (PencilViewModelBase curr in list)
                {
                    // Each item has its own try block. An item whose creation raises a
                    // CommonException is reported and skipped, and the items after it are still
                    // created.
                    try
                    {
                        // Items with child view models are flattened by recursion into the same
                        // target list. The recursion fills its own list first, so the items added
                        // before it are kept.
                        if (curr.ViewModels != null)
                        {
                            List<IPixelShader> children =
                                new List<IPixelShader>();
                            CreateEffects(children, curr.ViewModels);
                            foreach (IPixelShader child in children)
                            {
                                target.Add(child);
                            }
                        }
                        else
                        {
                            // Each shader is created by the delegate, attached to this tip, set to
                            // the normal play stage and initialized from its view model before it
                            // is added.
                            IPixelShader shader =
                                PixelShaderObjectCreateDelegate.Invoke(curr);
                            shader.Parent = this;
                            shader.MyStage = PlayStage.Normal;
                            shader.Initialize(curr);
                            target.Add(shader);
                        }
                    }
                    catch (CommonException e)
                    {
                        e.Report();
                    }
                }
            }
            /**
             * <summary>
             * 行列作成
             * </summary>
             * <param name="target">生成先</param>
             * <param name="list">生成情報</param>
             */
            private void CreateMatrixs(
                ICollection<MatrixResourceBase> target, ICollection<PencilViewModelBase> list)
            {
                // 現在の行列情報を破棄
                foreach (MatrixResourceBase curr in target)
                {
                    curr.Dispose();
                }
                target.Clear();

                // The same rebuild order applies to matrices: the existing resources are disposed
                // and the list cleared, and only then is the delegate checked. A nested list runs
                // the same check again inside the recursion.
                if (MatrixObjectCreateDelegate == null)
                {
                    throw new BasicException(
                        BasicErrorCode.OBJECT_NULL, "MatrixObjectCreateDelegate", this.GetType());
                }

                // 新しい行列を作成
                foreach (PencilViewModelBase curr in list)
                {
                    try
                    {
                        // A view model with children is flattened: its child matrices are built
                        // into a separate list by recursion and then appended in order at this
                        // position in target.
                        if (curr.ViewModels != null)
                        {
                            List<MatrixResourceBase> children =
                                new List<MatrixResourceBase>();
                            CreateMatrixs(children, curr.ViewModels);
                            foreach (MatrixResourceBase child in children)
                            {
                                target.Add(child);
                            }
                        }
                        else
                        {
                            MatrixResourceBase matrix =
                                MatrixObjectCreateDelegate.Invoke(curr);
                            // A null result from the delegate raises OBJECT_CREATE_FAILED for this
                            // item, with the view model's type name in the message. The item is
                            // handled by the per-item catch, so only that item is left out.
                            if (matrix != null)
                            {
                                matrix.Parent = this;
                                matrix.MyStage = PlayStage.Normal;
                                matrix.Initialize(curr);
                                target.Add(matrix);
                            }
                            else
                            {
                                throw new BasicException(
                                    BasicErrorCode.OBJECT_CREATE_FAILED,
                                    "(MatrixResourceBase):" + curr.GetType().FullName, this.GetType());
                            }
                        }
                    }
                    catch (CommonException e)
                    {
                        e.Report();
                    }
                }
            }
            /**
             * <summary>
             * 前のシーンエフェクト生成
             * </summary>
             */
            public void CreatePrevEffects()
            {
                // Any CommonException from the rebuild is reported here instead of escaping to the
                // property-change or collection-change handler that called this method.
                try
                {
                    CreateEffects(PrevShaders, PrevEffects);
                }
                catch (CommonException e)
                {
                    e.Report();
                }
            }
            /**
             * <summary>
             * 前のシーン行列生成
             * </summary>
             */
            public void CreatePrevMatrixs()
            {
                // The previous-scene matrix list is rebuilt from PrevMatrixs.
                // PrevMatrixsPropertyChanged calls this when the property is replaced, and
                // PrevMatrixsCollectionChanged calls it on every change to the collection.
                try
                {
                    CreateMatrixs(PrevRenderMatrixs, PrevMatrixs);
                }
                catch (CommonException e)
                {
                    e.Report();
                }
            }
            /**
             * <summary>
             * 次のシーンエフェクト生成
             * </summary>
             */
            public void CreatePostEffects()
            {
                try
                {
                    // PostShaders is rebuilt from PostEffects, with the same per-item reporting as
                    // the previous-scene effects.
                    CreateEffects(PostShaders, PostEffects);
                }
                catch (CommonException e)
                {
                    e.Report();
                }
            }
            /** 
             * <summary>
             * 次のシーン行列生成
             * </summary>
             */
            public void CreatePostMatrixs()
            {
                try
                {
                    // PostRenderMatrixs is rebuilt from PostMatrixs. The order of the resources
                    // decides the order of the MatrixCalculator.Mul calls in DoRender.
                    CreateMatrixs(PostRenderMatrixs, PostMatrixs);
                }
                catch (CommonException e)
                {
                    e.Report();
                }
            }
            /**
             * <summary>
             * 最表層オブジェクト取得
             * </summary>
             * <param name="name">補正オブジェクト名</param>
             * <returns>補正オブジェクト</returns>
             */
            public override object GetControl(string name)
            {
                // The transition control is searched first, and only if it returns null does the
                // base lookup run.
                if (TransitionControl != null)
                {
                    object macth =
                        TransitionControl.GetControl(name);
                    if (macth != null)
                    {
                        return macth;
                    }
                }
                return base.GetControl(name);
            }
            /**
             * <summary>
             * 再生の準備
             * </summary>
             * <param name="param">指定モード</param>
             */
            public override void StandBy(StandByControlParam param)
            {
                // The base class is prepared first and then the transition control with the same
                // mode. ReleaseResource and StandByRunningPreview below follow the same order.
                base.StandBy(param);
                if (TransitionControl != null)
                {
                    TransitionControl.StandBy(param);
                }
            }
            /**
             * <summary>
             * 再生の終了
             * </summary>
             * <param name="param">指定モード</param>
             */
            public override void ReleaseResource(StandByControlParam param)
            {
                // Resources are released on the base first and then on the transition control,
                // with the same mode the caller passed.
                base.ReleaseResource(param);
                if (TransitionControl != null)
                {
                    TransitionControl.ReleaseResource(param);
                }
            }
            /**
             * <summary>
             * ランニングプレビュー再生の準備
             * </summary>
             * <param name="time">時刻</param>
             */
            public override void StandByRunningPreview(long time)
            {
                // The running-preview time is passed unchanged to the base and then to the
                // transition control.
                base.StandByRunningPreview(time);
                if (TransitionControl != null)
                {
                    TransitionControl.StandByRunningPreview(time);
                }
            }
            /**
             * <summary>
             * リソースのチェック
             * </summary>
             * <param name="checklist">リソースあり</param>
             */
            public override void ResourceCheck(List<string> checklist)
            {
                // Only the transition control, the shaders and the matrix resources are checked;
                // the base class is not called. The null-conditional calls skip null entries in
                // any of the lists.
                TransitionControl?.ResourceCheck(checklist);
                foreach (IPixelShader cur in PrevShaders) {
                    cur?.ResourceCheck(checklist);
                }

                foreach (IPixelShader cur in PostShaders)
                {
                    cur?.ResourceCheck(checklist);
                }
                foreach (MatrixResourceBase cur in PrevRenderMatrixs)
                {
                    cur?.ResourceCheck(checklist);
                }

                foreach (MatrixResourceBase cur in PostRenderMatrixs)
                {
                    cur?.ResourceCheck(checklist);
                }
            }
            /**
             * <summary>古いレンダリング</summary>
             */
            public DesignTexture Old
            {
                // Holds the scenes drawn up to and including Target. CheckTransition creates it at
                // canvas size for each frame, or it is the output of the previous transition in
                // the chain. ContextCanvas.DoRender disposes it and sets it to null after the
                // frame.
                get;
                set;
            }
            /**
             * <summary>接続用レンダリング</summary>
             */
            public DesignTexture Implict
            {
                // Holds the scenes drawn after Target, up to the next transition's target. It is
                // created by CheckTransition and released after each frame.
                get;
                set;
            }
            /**
             * <summary>新しいレンダリング</summary>
             */
            public DesignTexture Dest
            {
                // Output texture. It is the next active transition's Old, or the frame's render
                // texture for the last active transition.
                get;
                set;
            }
            /**
             * <summary>対象</summary>
             */
            public IChildControlBase Target
            {
                // The scene control whose rendering closes off Old. RecreateTransition looks it up
                // in ChildElementHash by the Canvas HashKey of the transition data.
                get;
                set;
            }
            /**
             * <summary>トランジション</summary>
             */
            public TransitionBase TransitionControl
            {
                // Created and replaced by CreateTransition, and disposed in Dispose. When it is
                // null, DoRender uses the plain layered draw.
                get;
                set;
            }
            /**
             * <summary>アニメーション時刻</summary>
             */
            public override long AnimationTime
            {
                // Set only by DoRender, as the time elapsed since BeginTime.
                get;
                protected set;
            }
            /**
             * <summary>終了時刻</summary>
             */
            public long EndTime
            {
                get
                {
                    // The end time is inclusive in CheckTransition. For example, BeginTime 1000
                    // with Duration 500 gives 1500, and a trigger time of exactly 1500 still draws
                    // the transition.
                    return BeginTime + Duration;
                }
            }
            /**
             * <summary>表示アスペクト</summary>
             */
            public override double CalcLogicalAspect()
            {
                // The tip reports a square logical aspect and alignment edges covering the full
                // unit rectangle.
                return 1.0;
            }
            /**
             * <summary>テクスチャ左上</summary>
             */
            public override double AlignLeft
            {
                get
                {
                    return 0.0;
                }
            }
            /**
             * <summary>テクスチャ左上</summary>
             */
            public override double AlignTop
            {
                get
                {
                    return 0.0;
                }
            }
            /**
             * <summary>テクスチャ右下</summary>
             */
            public override double AlignRight
            {
                get
                {
                    return 1.0;
                }
            }
            /**
             * <summary>テクスチャ右下</summary>
             */
            public override double AlignBottom
            {
                get
                {
                    return 1.0;
                }
            }
            /// <summary>
            /// Replacing this value runs TransitionPropertyChanged, which rebuilds
            /// TransitionControl through CreateTransition.
            /// </summary>
            public IBasicViewModel Transition
            {
                get
                {
                    return (IBasicViewModel)GetValue(TransitionProperty);
                }
                set
                {
                    SetValue(TransitionProperty, value);
                }
            }
            /// <summary>
            /// BeginTime orders transitions in TransitionComparer and sets the start of the active
            /// window in CheckTransition.
            /// </summary>
            public long BeginTime
            {
                get
                {
                    return (long)GetValue(BeginTimeProperty);
                }
                set
                {
                    SetValue(BeginTimeProperty, value);
                }
            }
            /// <summary>
            /// A Duration of zero or less keeps the transition out of CheckTransition, even when
            /// BeginTime equals TriggerTime.
            /// </summary>
            public override long Duration
            {
                get
                {
                    return (long)GetValue(DurationProperty);
                }
                protected set
                {
                    SetValue(DurationProperty, value);
                }
            }
            /// <summary>
            /// Chooses which group of scenes is drawn on top in the plain layered draw that
            /// DoRender uses when there is no transition control.
            /// </summary>
            public bool PrevFront
            {
                get
                {
                    return (bool)GetValue(PrevFrontProperty);
                }
                set
                {
                    SetValue(PrevFrontProperty, value);
                }
            }
            public ObservableCollection<PencilViewModelBase> PrevEffects
            {
                get
                {
                    return (ObservableCollection<PencilViewModelBase>)GetValue(PrevEffectsProperty);
                }
                set
                {
                    SetValue(PrevEffectsProperty, value);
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
            public ObservableCollection<PencilViewModelBase> PostEffects
            {
                get
                {
                    return (ObservableCollection<PencilViewModelBase>)GetValue(PostEffectsProperty);
                }
                set
                {
                    SetValue(PostEffectsProperty, value);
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
            /// Passed to every DrawTexture call in DoRender.
            /// </summary>
            public bool Alias
            {
                get
                {
                    return (bool)GetValue(AliasProperty);
                }
                set
                {
                    SetValue(AliasProperty, value);
                }
            }
            /// <summary>
            /// Marked AffectsRender, and its change callback rebuilds the transition control.
            /// </summary>
            public static readonly DependencyProperty TransitionProperty =
                DependencyProperty.Register("Transition",
                typeof(IBasicViewModel), typeof(TransitionTip),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(TransitionPropertyChanged)));
            /**
             * <summary>トランジションプロパティの変更イベント</summary>
             * <param name="dp">トランジションプロパティの持ち主</param>
             * <param name="args">変更イベントの引数</param>
             */
            private static void TransitionPropertyChanged(DependencyObject dp, DependencyPropertyChangedEventArgs args)
            {
                // The callback ignores owners that are not TransitionTip, then rebuilds the
                // transition control from the new value.
                TransitionTip canvas =
                    dp as TransitionTip;
                if (canvas == null)
                {
                    return;
                }
                canvas.CreateTransition();
            }
            /// <summary>
            /// Defaults to 0. Until bound, a tip starts at time zero.
            /// </summary>
            public static readonly DependencyProperty BeginTimeProperty =
                DependencyProperty.Register("BeginTime",
                typeof(long), typeof(TransitionTip),
                new FrameworkPropertyMetadata((long)0, FrameworkPropertyMetadataOptions.AffectsRender));
            public static readonly DependencyProperty DurationProperty =
                DependencyProperty.Register("Duration",
                typeof(long), typeof(TransitionTip),
                new FrameworkPropertyMetadata((long)0, FrameworkPropertyMetadataOptions.AffectsRender));
            /// <summary>
            /// Defaults to true, so the earlier scenes are on top in the plain layered draw.
            /// </summary>
            public static readonly DependencyProperty PrevFrontProperty =
                DependencyProperty.Register("PrevFront",
                typeof(bool), typeof(TransitionTip),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
            /// <summary>
            /// The default collection instance is created once at registration and serves as the
            /// default for every TransitionTip that has not been given its own value.
            /// </summary>
            public static readonly DependencyProperty PrevEffectsProperty =
                DependencyProperty.Register("PrevEffects",
                typeof(ObservableCollection<PencilViewModelBase>), typeof(TransitionTip),
                new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>(),
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(PrevEffectsPropertyChanged)));
            /**
             * <summary>エフェクトプロパティの変更イベント</summary>
             * <param name="dp">エフェクトプロパティの持ち主</param>
             * <param name="args">変更イベントの引数</param>
             */
            private static void PrevEffectsPropertyChanged(DependencyObject dp, DependencyPropertyChangedEventArgs args)
            {
                TransitionTip canvas =
                    dp as TransitionTip;
                if (canvas == null)
                {
                    return;
                }
                // Moves the collection-change subscription to the new collection and then rebuilds
                // the shaders, so both a replaced collection and later edits to it lead to a
                // rebuild.
                canvas.ResetCollectionChangeEvents(
                    args, new NotifyCollectionChangedEventHandler(canvas.PrevEffectsCollectionChanged));
                canvas.CreatePrevEffects();
            }
            /**
             * <summary>リスト変更イベント</summary>
             * <param name="sender">this</param>
             * <param name="e">イベント引数</param>
             */
            private void PrevEffectsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // Any kind of collection change rebuilds the whole shader list instead of patching
                // it.
                CreatePrevEffects();
            }
            public static readonly DependencyProperty PrevMatrixsProperty =
                DependencyProperty.Register("PrevMatrixs",
                typeof(ObservableCollection<PencilViewModelBase>), typeof(TransitionTip),
                new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>(),
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(PrevMatrixsPropertyChanged)));
            /**
             * <summary>行列プロパティの変更イベント</summary>
             * <param name="dp">行列プロパティの持ち主</param>
             * <param name="args">変更イベントの引数</param>
             */
            private static void PrevMatrixsPropertyChanged(
                DependencyObject dp, DependencyPropertyChangedEventArgs args)
            {
                // Same handling as the effects callback: the subscription moves to the new
                // collection, and the previous-scene matrix list is rebuilt.
                TransitionTip canvas =
                    dp as TransitionTip;
                if (canvas == null)
                {
                    return;
                }
                canvas.ResetCollectionChangeEvents(
                    args, new NotifyCollectionChangedEventHandler(canvas.PrevMatrixsCollectionChanged));
                canvas.CreatePrevMatrixs();
            }
            /**
             * <summary>リスト変更イベント</summary>
             * <param name="sender">this</param>
             * <param name="e">イベント引数</param>
             */
            private void PrevMatrixsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                CreatePrevMatrixs();
            }
            public static readonly DependencyProperty PostEffectsProperty =
                DependencyProperty.Register("PostEffects",
                typeof(ObservableCollection<PencilViewModelBase>), typeof(TransitionTip),
                new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>(),
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(PostEffectsPropertyChanged)));
            /**
             * <summary>エフェクトプロパティの変更イベント</summary>
             * <param name="dp">エフェクトプロパティの持ち主</param>
             * <param name="args">変更イベントの引数</param>
             */
            private static void PostEffectsPropertyChanged(
                DependencyObject dp, DependencyPropertyChangedEventArgs args)
            {
                // Hooks the new PostEffects collection and rebuilds PostShaders.
                TransitionTip canvas =
                    dp as TransitionTip;
                if (canvas == null)
                {
                    return;
                }
                canvas.ResetCollectionChangeEvents(
                    args, new NotifyCollectionChangedEventHandler(canvas.PostEffectsCollectionChanged));
                canvas.CreatePostEffects();
            }
            /**
             * <summary>リスト変更イベント</summary>
             * <param name="sender">this</param>
             * <param name="e">イベント引数</param>
             */
            private void PostEffectsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                CreatePostEffects();
            }
            public static readonly DependencyProperty PostMatrixsProperty =
                DependencyProperty.Register("PostMatrixs",
                typeof(ObservableCollection<PencilViewModelBase>), typeof(TransitionTip),
                new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>(),
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(PostMatrixsPropertyChanged)));
            /**
             * <summary>行列プロパティの変更イベント</summary>
             * <param name="dp">行列プロパティの持ち主</param>
             * <param name="args">変更イベントの引数</param>
             */
            private static void PostMatrixsPropertyChanged(DependencyObject dp, DependencyPropertyChangedEventArgs args)
            {
                // Hooks the new PostMatrixs collection and rebuilds PostRenderMatrixs.
                TransitionTip canvas =
                    dp as TransitionTip;
                if (canvas == null)
                {
                    return;
                }
                canvas.ResetCollectionChangeEvents(
                    args, new NotifyCollectionChangedEventHandler(canvas.PostMatrixsCollectionChanged));
                canvas.CreatePostMatrixs();
            }
            /**
             * <summary>リスト変更イベント</summary>
             * <param name="sender">this</param>
             * <param name="e">イベント引数</param>
             */
            private void PostMatrixsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                CreatePostMatrixs();
            }
            /// <summary>
            /// Defaults to false.
            /// </summary>
            public static readonly DependencyProperty AliasProperty =
                DependencyProperty.Register("Alias",
                typeof(bool), typeof(TransitionTip),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        }
        /**
         * <summary>シーンの比較クラス</summary>
         */
        private class SceneComparer : IComparer
        {
            /// <summary>
            /// Orders objects by BeginTime, ascending. Objects that are not a SceneControl count as
            /// null and sort before any scene. For example, x null and y a scene returns -1, and
            /// two nulls return 0. Array.Sort is not stable, so the order of entries with equal
            /// BeginTime is not fixed.
            /// </summary>
            int IComparer.Compare(object x, object y)
            {
                SceneControl a = x as SceneControl;
                SceneControl b = y as SceneControl;
                if (a == null || b == null)
                {
                    if (a == null && b == null)
                    {
                        return 0;
                    }
                    else if (a != null)
                    {
                        return 1;
                    }
                    return -1;
                }
                if (a.BeginTime == b.BeginTime)
                {
                    return 0;
                }
                if (a.BeginTime >= b.BeginTime)
                {
                    return 1;
                }
                return -1;
            }
        }
        /**
         * <summary>トランジションの比較クラス</summary>
         */
        private class TransitionComparer : IComparer
        {
            /// <summary>
            /// Same ordering for transition tips: ascending BeginTime, with nulls first.
            /// RecreateTransition uses it so that CheckTransition meets active transitions in time
            /// order.
            /// </summary>
            int IComparer.Compare(object x, object y)
            {
                TransitionTip a = x as TransitionTip;
                TransitionTip b = y as TransitionTip;
                if (a == null || b == null)
                {
                    if (a == null && b == null)
                    {
                        return 0;
                    }
                    else if (a != null)
                    {
                        return 1;
                    }
                    return -1;
                }
                if (a.BeginTime == b.BeginTime)
                {
                    return 0;
                }
                if (a.BeginTime >= b.BeginTime)
                {
                    return 1;
                }
                return -1;
            }
        }
        /// <summary>
        /// Initial Hashtable capacities. Hashtable grows past them as needed.
        /// </summary>
        private const int _transitionhash_size = 23;
        /// <summary>
        /// Maps a TransitionData HashKey to its TransitionTip, so RecreateTransition can reuse a
        /// tip across rebuilds.
        /// </summary>
        private Hashtable _transitionhash;
        /// <summary>
        /// The same tips as in _transitionhash, ordered by BeginTime when ForceSceneSort is set.
        /// CheckTransition walks this list.
        /// </summary>
        private List<TransitionTip> _transitions;
        private const int _childelementhash_size = 11;
        /// <summary>
        /// Static, so ForceSceneSort applies to every ContextCanvas at once.
        /// </summary>
        private static bool _forcescenesort = true;
        public static readonly long StandByTiming = (50 * 1000 * 1000);
        /// <summary>
        /// The frame time. CheckTransition compares it with each transition's window, it is passed
        /// to TransitionTip.DoRender, and its callback raises DoUpdate.
        /// </summary>
        public static readonly DependencyProperty TriggerTimeProperty =
            DependencyProperty.Register("TriggerTime",
            typeof(long), typeof(ContextCanvas),
            new FrameworkPropertyMetadata((long)0, FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(OnTriggerTimeChanged)));
        public static readonly DependencyProperty MyStatusProperty =
            DependencyProperty.Register("MyStatus",
            typeof(PlayStatus), typeof(ContextCanvas),
            new FrameworkPropertyMetadata(PlayStatus.Initial));
        /// <summary>
        /// The callback runs only when the list itself is replaced. List&lt;T&gt; raises no change
        /// notifications, so edits made inside the same list do not rebuild the transitions.
        /// </summary>
        public static readonly DependencyProperty TransitionsProperty =
            DependencyProperty.Register("Transitions",
            typeof(List<TransitionData>), typeof(ContextCanvas),
            new FrameworkPropertyMetadata(new List<TransitionData>(), FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(OnChangedTransitions)));
        public static readonly DependencyProperty SinkWriterProperty =
            DependencyProperty.Register("SinkWriter",
            typeof(object), typeof(ContextCanvas),
            new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Defaults to opaque black. DoRender clears the screen with this colour before anything
        /// else is drawn.
        /// </summary>
        public static readonly DependencyProperty BgColorProperty =
            DependencyProperty.Register("BgColor",
            typeof(DesignColor), typeof(ContextCanvas),
            new FrameworkPropertyMetadata(new DesignColor()
            {
                Alpha = 1.0,
                Red = 0.0,
                Green = 0.0,
                Blue = 0.0
            }));
        public static readonly DependencyProperty RenderAspectProperty =
            DependencyProperty.Register("RenderAspect",
            typeof(double), typeof(ContextCanvas),
            new FrameworkPropertyMetadata(1.0d));
        /// <summary>
        /// Bound from the source and exposed through the FramePriority override.
        /// </summary>
        public static readonly DependencyProperty FramePriorityProperty =
            DependencyProperty.Register("FramePriority",
            typeof(bool), typeof(ContextCanvas),
            new FrameworkPropertyMetadata(false));
        /// <summary>
        /// The default canvas is 480 by 360. A change to either dimension releases the caches of
        /// the canvas and of all its layer children.
        /// </summary>
        public static readonly DependencyProperty CanvasWidthProperty =
            DependencyProperty.Register("CanvasWidth",
            typeof(double), typeof(ContextCanvas),
            new FrameworkPropertyMetadata(480.0, FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(OnRenderingSizeChanged)));
        public static readonly DependencyProperty CanvasHeightProperty =
            DependencyProperty.Register("CanvasHeight",
            typeof(double), typeof(ContextCanvas),
            new FrameworkPropertyMetadata(360.0, FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(OnRenderingSizeChanged)));
        /**
         * <summary>シーン配列</summary>
         */
        public static readonly DependencyProperty ChildElementItemsProperty =
            DependencyProperty.Register("ChildElementItems",
            typeof(ObservableCollection<PencilViewModelBase>), typeof(ContextCanvas),
            new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>(),
            FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(OnChildElementItemChanged)));
        public static readonly DependencyProperty TextLayerElementItemsProperty =
            DependencyProperty.Register("TextLayerElementItems",
            typeof(ObservableCollection<PencilViewModelBase>), typeof(ContextCanvas),
            new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>(),
            FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(OnTextLayerElementItemChanged)));
        /// <summary>
        /// An array of collections. The rebuild methods append each collection's controls in array
        /// order.
        /// </summary>
        public static readonly DependencyProperty PostLayerElementItemsProperty =
            DependencyProperty.Register("PostLayerElementItems",
            typeof(ObservableCollection<PencilViewModelBase>[]), typeof(ContextCanvas),
            new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>[0],
            FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(OnPostLayerElementItemChanged)));
        public static readonly DependencyProperty PrevLayerElementItemsProperty =
            DependencyProperty.Register("PrevLayerElementItems",
            typeof(ObservableCollection<PencilViewModelBase>[]), typeof(ContextCanvas),
            new FrameworkPropertyMetadata(new ObservableCollection<PencilViewModelBase>[0],
            FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(OnPrevLayerElementItemChanged)));
        /// <summary>
        /// IsRendering and IsRenderingWait are pushed to the source only (OneWayToSource in
        /// DataBinding).
        /// </summary>
        public static readonly DependencyProperty IsRenderingProperty =
            DependencyProperty.Register("IsRendering",
            typeof(bool), typeof(ContextCanvas),
            new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsRenderingWaitProperty =
            DependencyProperty.Register("IsRenderingWait",
            typeof(bool), typeof(ContextCanvas),
            new FrameworkPropertyMetadata(true));
        /// <summary>
        /// Registered without metadata, so the value is false until set. When true, StandBy ignores
        /// every mode except StandByPreRender.
        /// </summary>
        public static readonly DependencyProperty IsPrerenderOnlyProperty =
            DependencyProperty.Register("IsPrerenderOnly",
            typeof(bool), typeof(CanvasControl));
        /// <summary>
        /// Defaults to true. Its callback calls DoUpdate, so switching it back on raises
        /// OnUpdateSurface right away.
        /// </summary>
        public static readonly DependencyProperty UpdateEnableProperty =
            DependencyProperty.Register("UpdateEnable",
            typeof(bool), typeof(ContextCanvas),
            new FrameworkPropertyMetadata(true,
            new PropertyChangedCallback(OnUpdateEnableChanged)));
        /// <summary>
        /// 表示の更新要求
        /// </summary>
        public EventHandler OnUpdateSurface;
        /// <summary>
        /// コンストラクタ、仮想キャンバス生成
        /// </summary>
		public ContextCanvas() : base()
        {
            // ハッシュテーブル作成
            ChildElementHash =
                new Hashtable(_childelementhash_size);
            // Every layer gets an empty list and hash pair. The lists give the draw order, and the
            // hashes map HashKey to control so that the Reform methods can reuse controls.
            SceneChildren =
                new List<IChildControlBase>();
            TextLayerElementHash =
                new Hashtable(_childelementhash_size);
            TextLayerChildren =
                new List<IChildControlBase>();
            PostLayerElementHash =
                new Hashtable(_childelementhash_size);
            PostLayerChildren =
                new List<IChildControlBase>();
            PrevLayerElementHash =
                new Hashtable(_childelementhash_size);
            PrevLayerChildren =
                new List<IChildControlBase>();

            // The transition hash and list start empty and are filled by RecreateTransition.
            _transitionhash =
                new Hashtable(_transitionhash_size);
            _transitions =
                new List<TransitionTip>();
        }
        /**
         * <summary>解放</summary>
         * <param name="disposing">破棄フラグ</param>
         */
        protected override void Dispose(bool disposing)
        {
            // Collection handlers are removed first, so a late change to the bound collections
            // cannot rebuild layers that are being disposed.
            if (disposing)
            {
                // イベント解除
                if (ChildElementItems != null)
                {
                    ChildElementItems.CollectionChanged -= ChildElementItems_CollectionChanged;
                }
                if (TextLayerElementItems != null)
                {
                    TextLayerElementItems.CollectionChanged -= TextLayerElementItems_CollectionChanged;
                }

                // オブジェクトの解放
                if (SceneChildren != null)
                {
                    // Scene and text-layer controls are disposed, their lists and hashes are
                    // cleared, and the references are set to null.
                    foreach (IChildControlBase curr in SceneChildren)
                    {
                        curr.Dispose();
                    }
                    SceneChildren.Clear();
                    SceneChildren = null;
                }
                if (ChildElementHash != null)
                {
                    // ハッシュテーブルの解放
                    ChildElementHash.Clear();
                    ChildElementHash = null;
                }
                if (TextLayerChildren != null)
                {
                    // オブジェクトの解放
                    foreach (IChildControlBase curr in TextLayerChildren)
                    {
                        curr.Dispose();
                    }
                    TextLayerChildren.Clear();
                    TextLayerChildren = null;
                }
                if (TextLayerElementHash != null)
                {
                    // ハッシュテーブルの解放
                    TextLayerElementHash.Clear();
                    TextLayerElementHash = null;
                }
                // Transition tips are disposed and their containers cleared, but the containers
                // themselves are kept.
                foreach (TransitionTip curr in _transitions)
                {
                    curr.Dispose();
                }
                _transitions.Clear();
                _transitionhash.Clear();
            }
            base.Dispose(disposing);
        }
        /**
         * <summary>プロパティデータバインディング</summary>
         */
        protected override void DataBinding()
        {
            // Canvas size and the model-side properties bind one way from the source, and MyStatus
            // binds two way. The three layer collections that are not scenes bind to explicitly
            // named source paths.
            this.DoBind(CanvasWidthProperty);
            this.DoBind(CanvasHeightProperty);

            // モデルからのプロパティ
            this.DoBind(TriggerTimeProperty);
            this.DoBind(PrevLayerElementItemsProperty, "PrevLayerElements");
            this.DoBind(ChildElementItemsProperty);
            this.DoBind(TextLayerElementItemsProperty, "RenderTextElements");
            this.DoBind(PostLayerElementItemsProperty, "PostLayerElements");
            this.DoBindTwoWay(MyStatusProperty);
            this.DoBind(TransitionsProperty);
            this.DoBind(SinkWriterProperty);
            this.DoBind(BgColorProperty);
            this.DoBind(FramePriorityProperty);
            // These values are computed on the canvas and pushed back to the source; nothing flows
            // from the source into them.
            this.DoBindOneWayToSource(RenderAspectProperty);
            this.DoBindOneWayToSource(IsRenderingProperty);
            this.DoBindOneWayToSource(IsRenderingWaitProperty);
            this.DoBindOneWayToSource(ChildControlBase.ActualDelegateProperty);
            this.DoBind(UpdateEnableProperty);
        }
        /**
         * <summary>トランジションの確認</summary>
         * <param name="rendertex">レンダリング用テクスチャ</param>
         */
        private void CheckTransition(
            List<TransitionTip> stack, DesignTexture rendertex)
        {
            // Walks the transitions in list order and sets up every one whose window contains
            // TriggerTime. Each one gets fresh canvas-sized Old and Implict textures, and they are
            // chained: every active transition writes into the next one's Old, and the last writes
            // into rendertex.
            TransitionTip prev =
                null;
            Size texsize =
                rendertex.GetSize();
            foreach (TransitionTip curr in _transitions)
            {
                // Window test with inclusive ends. For example, with BeginTime 1000, Duration 500
                // and TriggerTime 1500, the transition is active; a transition with Duration 0
                // never is.
                if (curr != null &&
                    curr.BeginTime <= TriggerTime &&
                    curr.EndTime >= TriggerTime &&
                    curr.Duration > 0
                    )
                {
                    // Every transition starts with rendertex as its Dest. The prev assignment
                    // below redirects all of them except the last.
                    curr.Dest = rendertex;
                    curr.Old = new DesignTexture();
                    curr.Old.CreateTexture(
                        D3DTextureType.RenderTarget, (int)texsize.Width, (int)texsize.Height);
                    curr.Implict = new DesignTexture();
                    curr.Implict.CreateTexture(
                        D3DTextureType.RenderTarget, (int)texsize.Width, (int)texsize.Height);
                    // The chain is built here. With two active transitions A and B, A.Dest becomes
                    // B.Old, so A's composite becomes the base that B's scenes continue from, and
                    // B.Dest stays rendertex.
                    if (prev != null)
                    {
                        prev.Dest = curr.Old;
                    }
                    stack.Add(curr);
                    prev = curr;
                }
            }
        }
        /**
         * <summary>レイヤーの描画処理</summary>
         * <param name="layer">レイヤー</param>
         * <param name="rendertarget">描画ターゲット</param>
         * <param name="matrix">描画マトリックス</param>
         */
        protected void RenderLayer(
            List<IChildControlBase> layer, CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            // 描画順の確定
            IChildControlBase[] sorted =
                SortScenes(layer);
            // 描画実行
            foreach (IChildControlBase curr in sorted)
            {
                // Draws the layer in BeginTime order through SortScenes. Each child's animation is
                // recalculated first when AnimationDirty is set, and the target is flushed once at
                // the end.
                if (AnimationDirty == true)
                {
                    curr.RecalcAnimation();
                }
                curr.DoRender(rendertarget, matrix);
            }
            rendertarget.FlushRenderTarget();
        }
        /**
         * <summary>レイヤーの描画処理、ソートしない</summary>
         * <param name="layer">レイヤー</param>
         * <param name="rendertarget">描画ターゲット</param>
         * <param name="matrix">描画マトリックス</param>
         */
        protected void RenderLayerNoSort(
            List<IChildControlBase> layer, CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            // 描画実行
            foreach (IChildControlBase curr in layer)
            {
                // The same draw as RenderLayer, but in list order. DoRender uses it for the
                // previous and post layers.
                if (AnimationDirty == true)
                {
                    curr.RecalcAnimation();
                }
                curr.DoRender(rendertarget, matrix);
            }
            rendertarget.FlushRenderTarget();
        }
        /**
         * <summary>シーンのソート</summary>
         * <param name="original">ソートされたシーンの順序</param>
         */
        protected static IChildControlBase[] SortScenes(List<IChildControlBase> original)
        {
            // Sorting a copy leaves the layer's own list in its original order. With
            // ForceSceneSort off, the copy is returned unchanged.
            IChildControlBase[] result =
                new IChildControlBase[original.Count];
            original.CopyTo(result, 0);
            if (ForceSceneSort == true)
            {
                Array.Sort(result, new SceneComparer());
            }
            return (result);
        }
        /**
         * <summary>描画処理</summary>
         * <param name="rendertarget">描画ターゲット</param>
         * <param name="matrix">描画マトリックス</param>
         */
        public override void DoRender(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            // An inactive canvas draws nothing, not even the background.
            if (Active == false)
            {
                return;
            }
            CSEngineLogger.Logging("Enter / ContextCanvas::DoRender");

            List<TransitionTip> stack =
                new List<TransitionTip>();
            DesignTexture rendertexture =
                new DesignTexture();
            CD2DRenderTarget texrendertarget =
                new CD2DRenderTarget();
            try
            {
                // 画面のクリア
                rendertarget.ClearScreen(BgColor);
                // The background clear is flushed before the previous layer is drawn straight onto
                // the caller's target.
                rendertarget.FlushRenderTarget();

                // 準備
                RenderLayerNoSort(PrevLayerChildren, rendertarget, matrix);
                // rendertexture wraps the caller's target texture, and a second render target is
                // created on it. Scenes, transitions and the later layers therefore draw on top of
                // the background and previous layer already there.
                rendertexture.Attach(D3DTextureType.RenderTarget, rendertarget.TargetTexture);
                texrendertarget.CreateRenderTarget(rendertexture);

                // Fills stack with the active transitions and allocates their textures. stack is
                // empty when no transition covers TriggerTime.
                CheckTransition(stack, rendertexture);

                // 描画順の確定
                IChildControlBase[] sorted =
                    SortScenes(SceneChildren);

                // No active transition: every scene is drawn in order straight into rendertexture.
                if (stack.Count == 0)
                {
                    // 描画実行
                    foreach (IChildControlBase curr in sorted)
                    {
                        if (AnimationDirty == true)
                        {
                            curr.RecalcAnimation();
                        }
                        curr.DoRender(texrendertarget, matrix);
                    }
                    texrendertarget.FlushRenderTarget();
                }
                else
                {
                    TransitionTip target =
                        null;
                    TransitionTip next =
                        null;
                    try
                    {
                        // レイヤー描画
                        DesignColor clearcolor =
                            new DesignColor()
                            {
                                Alpha = 0.0,
                                Red = 0.0,
                                Green = 0.0,
                                Blue = 0.0
                            };
                        // pos indexes the next transition in stack. stackold stays true until the
                        // first transition's target scene has been drawn into its Old texture.
                        int pos =
                            1;
                        bool stackold =
                            true;
                        CD3DSquarePoly poly =
                            new CD3DSquarePoly();

                        // stack holds at least one entry here. next is the second active
                        // transition, if there is one.
                        target = stack[0];
                        if (stack.Count > pos)
                        {
                            next = stack[pos];
                        }
                        poly.Normalize();

                        // Drawing starts in the first transition's Old texture, cleared to
                        // transparent, so the scenes up to its target go there.
                        texrendertarget.CreateRenderTarget(target.Old);
                        texrendertarget.ClearScreen(clearcolor);
                        foreach (IChildControlBase curr in sorted)
                        {
                            // 現在の描画
                            DesignMatrix4x4 newmatrix =
                                new DesignMatrix4x4();

                            // Each scene is given its own DesignMatrix4x4 filled by Copy(matrix),
                            // not matrix itself.
                            newmatrix.Copy(matrix);
                            if (AnimationDirty == true)
                            {
                                curr.RecalcAnimation();
                            }
                            curr.DoRender(texrendertarget, newmatrix);

                            // ターゲットチェック
                            if (stackold == true)
                            {
                                // The target scene has just been drawn into Old. From here on the
                                // scenes go into Implict, which the transition treats as the
                                // incoming side.
                                if (target.Target == curr)
                                {
                                    texrendertarget.FlushRenderTarget();
                                    texrendertarget.CreateRenderTarget(target.Implict);
                                    texrendertarget.ClearScreen(clearcolor);
                                    stackold = false;
                                }
                            }
                            else
                            {
                                // The next transition's target scene has been drawn into the
                                // current Implict. The current transition is composited into its
                                // Dest (next.Old) with alphablend false, and drawing moves on to
                                // the next transition's Implict.
                                if (next != null && next.Target == curr)
                                {
                                    // 次のレンダリングターゲットにする
                                    texrendertarget.FlushRenderTarget();
                                    // With alphablend false, next.Old is cleared and then receives
                                    // the composite, which includes every scene drawn so far.
                                    target.DoRender(TriggerTime, false);
                                    target = next;
                                    pos++;
                                    texrendertarget.CreateRenderTarget(target.Implict);
                                    texrendertarget.ClearScreen(clearcolor);
                                    if (stack.Count > pos)
                                    {
                                        next = stack[pos];
                                    }
                                    else
                                    {
                                        next = null;
                                    }
                                }
                            }
                        }

                        // トランジション全体を描画する
                        texrendertarget.FlushRenderTarget();
                        // The last transition in the chain is redirected to rendertexture and
                        // composited with alphablend true. Dest is not cleared, so the background
                        // and previous layer stay beneath it.
                        target.Dest = rendertexture;
                        target.DoRender(TriggerTime, true);
                    }
                    finally
                    {
                        // レンダリング用テクスチャを解放
                        foreach (TransitionTip curr in stack)
                        {
                            // The per-frame textures of every transition are disposed and all
                            // three texture references set to null, even when drawing failed. A
                            // later frame never sees stale textures, and CheckTransition allocates
                            // them again.
                            curr.Old.Dispose();
                            curr.Implict.Dispose();
                            curr.Old = null;
                            curr.Implict = null;
                            curr.Dest = null;
                        }

                        // スタックを解放
                        stack.Clear();
                    }
                }
                // The render target is pointed back at rendertexture, because the transition path
                // left it on a transition texture. The post layer is then drawn in list order and
                // the text layer in BeginTime order.
                texrendertarget.CreateRenderTarget(rendertexture);
                RenderLayerNoSort(PostLayerChildren, texrendertarget, matrix);
                RenderLayer(TextLayerChildren, texrendertarget, matrix);
            }
            finally
            {
                // 描画用テクスチャを解放
                rendertexture.Dispose();
                // The wrapper texture and the second render target are released. The caller's
                // rendertarget is left to the caller.
                texrendertarget.Dispose();
            }
            CSEngineLogger.Logging("Leave / ContextCanvas::DoRender");
        }
        /**
         * <summary>トランジションハッシュの再生成</summary>
         */
        private void RecreateTransition()
        {
            // レイヤーの再生成
            Hashtable oldhash =
                _transitionhash;
            // The old hash is swapped out, so each TransitionData either takes its tip out of the
            // old hash or gets a new one. Whatever remains in the old hash afterwards belongs to
            // transitions that no longer exist and is disposed.
            _transitionhash =
                new Hashtable(_transitionhash_size);

            List<TransitionTip> stack =
                new List<TransitionTip>();
            foreach (TransitionData meta in Transitions)
            {
                try
                {
                    // A tip that already exists for this HashKey is reused and removed from the
                    // old hash, so the disposal loop below leaves it alone.
                    if (oldhash[meta.HashKey] != null)
                    {
                        TransitionTip oldtrans =
                            oldhash[meta.HashKey] as TransitionTip;
                        if (oldtrans != null)
                        {
                            // A reused tip's Target is looked up again in ChildElementHash, which
                            // ReCreateChild or ReformChild has just rebuilt, so a recreated scene
                            // control replaces the previous reference.
                            oldtrans.Target =
                                ChildElementHash[meta.Canvas.HashKey] as IChildControlBase;
                            _transitionhash.Add(meta.HashKey, oldtrans);
                            stack.Add(oldtrans);
                            oldhash.Remove(meta.HashKey);
                        }
                        else
                        {
                            throw new PhotoMovieException(
                                BasicErrorCode.OBJECT_TYPE_MISSMATCH,
                                "Target Transition is not TransitionTip :" + oldhash[meta.Transition.HashKey].GetType().FullName, this.GetType());
                        }
                    }
                    else
                    {
                        // A new tip is kept only when its target scene exists. Its DataContext is
                        // the TransitionData, which TransitionTip.DataBinding reads.
                        TransitionTip tiptran =
                            new TransitionTip();
                        tiptran.Target =
                            ChildElementHash[meta.Canvas.HashKey] as IChildControlBase;
                        if (tiptran.Target != null)
                        {
                            tiptran.Parent = this;
                            tiptran.DataContext = meta;
                            stack.Add(tiptran);
                            tiptran.Parent = this;
                            _transitionhash.Add(meta.HashKey, tiptran);
                        }
                        else
                        {
                            // A missing or non-control target raises an exception, so the
                            // transition is left out of both the hash and the list.
                            throw new PhotoMovieException(
                                BasicErrorCode.OBJECT_TYPE_MISSMATCH,
                                "Target Canvas is not IChildControlBase :" + ChildElementHash[meta.Canvas.HashKey]?.GetType().FullName, this.GetType());
                        }
                    }
                }
                catch (CommonException e)
                {
                    e.Report();
                }
            }

            // 開放
            foreach (DictionaryEntry curr in oldhash)
            {
                // Tips whose TransitionData is gone are disposed, which also disposes their
                // transition controls, shaders and matrices.
                TransitionTip trans =
                    curr.Value as TransitionTip;
                if (trans != null)
                {
                    trans.Dispose();
                }
            }
            oldhash.Clear();

            // ソートの追加
            TransitionTip[] tmparray =
                new TransitionTip[stack.Count];
            stack.CopyTo(tmparray, 0);
            // Sorting by BeginTime gives CheckTransition the chaining order. With ForceSceneSort
            // off, the order of Transitions is kept.
            if (ForceSceneSort == true)
            {
                Array.Sort(tmparray, new TransitionComparer());
            }
            _transitions.Clear();
            foreach (TransitionTip curr in tmparray)
            {
                _transitions.Add(curr);
            }
        }
        /**
         * <summary>シーンハッシュの再生成</summary>
         */
        private void ReCreateChild()
        {
            // Full rebuild of the scene layer. Controls whose HashKey is still present are kept,
            // new keys get new controls, and removed keys are disposed. Transitions are then
            // rebuilt against the new scene hash.
            try
            {
                // シーンの再生成
                if (ChildElementItems == null)
                {
                    // A null ChildElementItems raises an exception before any state changes, so
                    // the existing scenes stay as they are.
                    throw new BasicException(
                        BasicErrorCode.OBJECT_NULL,
                        "ChildElementItems", this.GetType());
                }
                // The current hash is kept aside as the pool of controls that can be reused, and a
                // new empty hash receives the controls kept for this rebuild.
                Hashtable oldhash =
                    ChildElementHash;
                ChildElementHash =
                    new Hashtable(_childelementhash_size);
                SceneChildren.Clear();
                foreach (PencilViewModelBase curr in ChildElementItems)
                {
                    try
                    {
                        IBasicViewModel meta =
                            curr as IBasicViewModel;
                        if (meta != null)
                        {
                            // A HashKey seen twice in the same collection raises InvalidParam for
                            // the second item, before Hashtable.Add is reached. Only the first
                            // item's control is kept.
                            if (ChildElementHash.ContainsKey(curr.HashKey))
                            {
                                throw new BasicException(
                                    BasicErrorCode.InvalidParam, "ChildElementItems::item", this.GetType());
                            }
                            // A control that is found is taken out of the old hash, so the
                            // disposal loop below leaves it alone, and it is reattached to this
                            // canvas.
                            ChildControlBase sceneobj =
                                oldhash[curr.HashKey] as ChildControlBase;
                            if (sceneobj == null)
                            {
                                // ObjectCreatorで作成
                                ChildControlBase newobj =
                                    ObjectCreator.CreateControl(meta.TargetControl);
                                newobj.Parent = this;
                                newobj.DataContext = curr;
                                SceneChildren.Add(newobj);
                                ChildElementHash.Add(curr.HashKey, newobj);
                            }
                            else
                            {
                                oldhash.Remove(curr.HashKey);
                                sceneobj.Parent = this;
                                SceneChildren.Add(sceneobj);
                                ChildElementHash.Add(curr.HashKey, sceneobj);
                            }
                        }
                    }
                    catch (CommonException e)
                    {
                        e.Report();
                    }
                }

                // 開放
                foreach (DictionaryEntry curr in oldhash)
                {
                    // Anything left in the old hash had no matching item and is disposed.
                    ChildControlBase child =
                        curr.Value as ChildControlBase;
                    if (child != null)
                    {
                        child.Dispose();
                    }
                }
                oldhash.Clear();

                // トランジションハッシュの再生成
                RecreateTransition();
                // The transition rebuild must come after the scene hash is final, because tips
                // look up their Target there. The preview standby and update notification come
                // last, so they see the complete layer.
                StandByPreview();
                DoUpdate();
            }
            catch (CommonException e)
            {
                e.Report();
            }
        }
        /**
         * <summary>リストの再構成</summary>
         * <param name="removes">削除されたモデル</param>
         */
        private void ReformChild(IList removes)
        {
            // Incremental rebuild after a collection change. SceneChildren is rebuilt in the new
            // collection order, reusing controls from the hash, and only the controls of removed
            // view models are disposed. Unlike ReCreateChild, it does not call DoUpdate.
            if (ChildElementItems == null)
            {
                throw new BasicException(
                    BasicErrorCode.OBJECT_NULL,
                    "ChildElementItems", this.GetType());
            }

            SceneChildren.Clear();
            foreach (PencilViewModelBase curr in ChildElementItems)
            {
                try
                {
                    IBasicViewModel meta =
                        curr as IBasicViewModel;
                    if (meta != null)
                    {
                        // シーンの取得
                        if (ChildElementHash[curr.HashKey] == null)
                        {
                            // An item missing from the hash, as after an Add, gets a new control.
                            // The new control is registered in the hash and the list together.
                            ChildControlBase scene =
                                ObjectCreator.CreateControl(meta.TargetControl);
                            scene.Parent = this;
                            scene.DataContext = curr;
                            ChildElementHash.Add(curr.HashKey, scene);
                            SceneChildren.Add(scene);
                        }
                        else
                        {
                            ChildControlBase sceneobj =
                                ChildElementHash[curr.HashKey] as ChildControlBase;
                            if (sceneobj != null)
                            {
                                sceneobj.Parent = this;
                                SceneChildren.Add(sceneobj);
                            }
                            else
                            {
                                throw new BasicException(
                                    BasicErrorCode.OBJECT_TYPE_MISSMATCH,
                                    "Target Object is not ChildControlBase :" +
                                        ChildElementHash[curr.HashKey].GetType().FullName, this.GetType());
                            }
                        }
                    }
                }
                catch (CommonException e)
                {
                    e.Report();
                }
            }

            // 後始末
            if (removes != null)
            {
                // Controls of removed items are disposed and their keys removed from the hash.
                // With Replace, the new item was already added in the loop above.
                foreach (object curr in removes)
                {
                    try
                    {
                        PencilViewModelBase vmbase =
                            curr as PencilViewModelBase;
                        if (vmbase != null)
                        {
                            ChildControlBase scene =
                                ChildElementHash[vmbase.HashKey] as ChildControlBase;
                            if (scene != null)
                            {
                                scene.Dispose();
                            }
                            else
                            {
                                throw new BasicException(
                                    BasicErrorCode.OBJECT_TYPE_MISSMATCH,
                                    "Target Object is not ChildControlBase :" +
                                        ChildElementHash[vmbase.HashKey]?.GetType().FullName, this.GetType());
                            }
                            ChildElementHash.Remove(vmbase.HashKey);
                        }
                        else
                        {
                            throw new BasicException(
                                BasicErrorCode.OBJECT_TYPE_MISSMATCH,
                                "List Element is not ViewModelBase :" +
                                    curr.GetType().FullName, this.GetType());
                        }
                    }
                    catch (CommonException e)
                    {
                        e.Report();
                    }
                }
            }
            // Transitions are rebuilt so their Target references follow the updated scene hash,
            // and then the preview standby is redone for all layers.
            RecreateTransition();
            StandByPreview();
        }
        /**
         * <summary>レイヤーを生成する</summary>
         * <param name="vmlist">シーンのViewModel</param>
         * <param name="target">生成先</param>
         * <param name="targethash">生成先ハッシュ</param>
         * <param name="parent">作成するシーンの親</param>
         */
        protected static void AppendLayer(
            ICollection<PencilViewModelBase> vmlist,
            List<IChildControlBase> target, Hashtable targethash, DependencyObject parent)
        {
            // Appends controls for vmlist to target, reusing entries in targethash by HashKey and
            // creating and registering missing ones. Null arguments raise OBJECT_NULL before
            // anything changes.
            if (vmlist == null)
            {
                throw new BasicException(
                    BasicErrorCode.OBJECT_NULL, "vmlist", typeof(ContextCanvas));
            }
            if (target == null)
            {
                throw new BasicException(
                    BasicErrorCode.OBJECT_NULL, "target", typeof(ContextCanvas));
            }
            if (targethash == null)
            {
                throw new BasicException(
                    BasicErrorCode.OBJECT_NULL, "targethash", typeof(ContextCanvas));
            }

            List<IChildControlBase> newlist = 
                new List<IChildControlBase>();
            foreach (PencilViewModelBase curr in vmlist)
            {
                IBasicViewModel meta =
                    curr as IBasicViewModel;
                if (meta != null)
                {
                    try
                    {
                        // An existing entry in the hash is reused as it is; its Parent and
                        // DataContext are not set again.
                        ChildControlBase child =
                            targethash[curr.HashKey] as ChildControlBase;
                        if (child != null)
                        {
                            newlist.Add(child);
                        }
                        else
                        {
                            child =
                                ObjectCreator.CreateControl(meta.TargetControl);
                            child.Parent = parent;
                            child.DataContext = curr;
                            newlist.Add(child);
                            targethash.Add(curr.HashKey, child);
                        }
                    }
                    catch (CommonException e)
                    {
                        e.Report();
                    }
                }
                // The sort and append run inside the loop, while newlist holds at most the one
                // control of the current item. Controls are therefore appended in vmlist order.
                IChildControlBase[] array =
                    SortScenes(newlist);
                foreach (IChildControlBase curr_scene in array)
                {
                    target.Add(curr_scene);
                }
                newlist.Clear();
            }
        }
        /**
         * <summary>レイヤーを削除する</summary>
         * <param name="target">削除先</param>
         * <param name="targethash">削除先ハッシュ</param>
         * <param name="removes">削除されたモデル</param>
         */
        protected static void RemoveLayer(
            List<IChildControlBase> target, Hashtable targethash, IList removes)
        {
            // Empties target and disposes the controls of the removed view models, removing their
            // keys from targethash. Controls of items that remain stay in the hash, so the
            // following AppendLayer calls reuse them.
            if (target == null)
            {
                throw new BasicException(
                    BasicErrorCode.OBJECT_NULL, "target", typeof(ContextCanvas));
            }
            if (targethash == null)
            {
                throw new BasicException(
                    BasicErrorCode.OBJECT_NULL, "targethash", typeof(ContextCanvas));
            }

            // The whole list is cleared because AppendLayer rebuilds it afterwards from every
            // collection.
            target.Clear();
            if (removes != null)
            {
                foreach (object curr in removes)
                {
                    try
                    {
                        PencilViewModelBase vmbase =
                            curr as PencilViewModelBase;
                        if (vmbase != null)
                        {
                            ChildControlBase obj =
                                targethash[vmbase.HashKey] as ChildControlBase;
                            if (obj != null)
                            {
                                obj.Dispose();
                            }
                            else
                            {
                                throw new BasicException(
                                    BasicErrorCode.OBJECT_TYPE_MISSMATCH,
                                    "Target Object is not ChildControlBase :" + targethash[vmbase.HashKey]?.GetType().FullName, typeof(ContextCanvas));
                            }
                            targethash.Remove(vmbase.HashKey);
                        }
                        else
                        {
                            throw new BasicException(
                                BasicErrorCode.OBJECT_TYPE_MISSMATCH,
                                "List Element is not ViewModelBase :" +
                                    curr.GetType().FullName, typeof(ContextCanvas));
                        }
                    }
                    catch (CommonException e)
                    {
                        e.Report();
                    }
                }
            }
        }
        /**
         * <summary>シーンハッシュ</summary>
         */
        protected Hashtable ChildElementHash
        {
            get;
            private set;
        }
        /**
         * <summary>シーンリスト</summary>
         */
        protected List<IChildControlBase> SceneChildren
        {
            get;
            private set;
        }
        /**
         * <summary>
         * テキスト演算ハッシュの再生成
         * </summary>
         */
        private void ReCreateTextLayer()
        {
            // レイヤーの再生成
            try
            {
                // The text layer has no reuse on full rebuild. Every existing text control is
                // disposed and the layer is recreated from TextLayerElementItems.
                if (TextLayerElementItems == null)
                {
                    throw new BasicException(
                        BasicErrorCode.OBJECT_NULL,
                        "TextLayerItems", this.GetType());
                }
                // The hash is cleared before the controls are disposed, so a failure while
                // creating new controls cannot leave disposed controls reachable through the hash.
                TextLayerElementHash.Clear();
                foreach (IChildControlBase curr in TextLayerChildren)
                {
                    curr.Dispose();
                }
                TextLayerChildren.Clear();
                foreach (PencilViewModelBase curr in TextLayerElementItems)
                {
                    IBasicViewModel meta =
                        curr as IBasicViewModel;
                    if (meta != null)
                    {
                        // VMから作成
                        try
                        {
                            // A repeated HashKey raises InvalidParam and only the first item's
                            // control is kept, as in the scene layer.
                            if (TextLayerElementHash.ContainsKey(curr.HashKey))
                            {
                                throw new BasicException(
                                    BasicErrorCode.InvalidParam, "TextLayerItems::item", this.GetType());
                            }
                            ChildControlBase newobj =
                                ObjectCreator.CreateControl(meta.TargetControl);
                            newobj.Parent = this;
                            newobj.DataContext = curr;
                            TextLayerChildren.Add(newobj);
                            TextLayerElementHash.Add(curr.HashKey, newobj);
                        }
                        catch (CommonException e)
                        {
                            e.Report();
                        }
                    }
                }
                StandByPreview();
                DoUpdate();
            }
            catch (CommonException e)
            {
                e.Report();
            }
        }
        /**
         * <summary>
         * テキスト演算リストの再構成
         * </summary>
         * <param name="removes">削除されたモデル</param>
         */
        private void ReformTextLayer(IList removes)
        {
            // Incremental text-layer rebuild, working like ReformChild: the list is rebuilt in
            // collection order, controls are reused from the hash, and the controls of removed
            // items are disposed. It has no transition step.
            if (TextLayerElementItems == null)
            {
                throw new BasicException(
                    BasicErrorCode.OBJECT_NULL,
                    "TextLayerItems", this.GetType());
            }

            TextLayerChildren.Clear();
            foreach (PencilViewModelBase curr in TextLayerElementItems)
            {
                try
                {
                    IBasicViewModel meta =
                        curr as IBasicViewModel;
                    if (meta != null)
                    {
                        // シーンの取得
                        if (TextLayerElementHash[curr.HashKey] == null)
                        {
                            ChildControlBase scene =
                                ObjectCreator.CreateControl(meta.TargetControl);
                            scene.Parent = this;
                            scene.DataContext = curr;
                            TextLayerElementHash.Add(curr.HashKey, scene);
                            TextLayerChildren.Add(scene);
                        }
                        else
                        {
                            ChildControlBase sceneobj =
                                TextLayerElementHash[curr.HashKey] as ChildControlBase;
                            if (sceneobj != null)
                            {
                                sceneobj.Parent = this;
                                TextLayerChildren.Add(sceneobj);
                            }
                            else
                            {
                                throw new BasicException(
                                    BasicErrorCode.OBJECT_TYPE_MISSMATCH,
                                    "Target Object is not ChildControlBase :" +
                                        TextLayerElementHash[curr.HashKey].GetType().FullName, this.GetType());
                            }
                        }
                    }
                }
                catch (CommonException e)
                {
                    e.Report();
                }
            }

            // 後始末
            if (removes != null)
            {
                foreach (object curr in removes)
                {
                    try
                    {
                        PencilViewModelBase vmbase =
                            curr as PencilViewModelBase;
                        if (vmbase != null)
                        {
                            ChildControlBase scene =
                                TextLayerElementHash[vmbase.HashKey] as ChildControlBase;
                            if (scene != null)
                            {
                                scene.Dispose();
                            }
                            else
                            {
                                throw new BasicException(
                                    BasicErrorCode.OBJECT_TYPE_MISSMATCH,
                                    "Target Object is not ChildControlBase :" +
                                        TextLayerElementHash[vmbase.HashKey]?.GetType().FullName, this.GetType());
                            }
                            TextLayerElementHash.Remove(vmbase.HashKey);
                        }
                        else
                        {
                            throw new BasicException(
                                BasicErrorCode.OBJECT_TYPE_MISSMATCH,
                                "List Element is not ViewModelBase :" +
                                    curr.GetType().FullName, this.GetType());
                        }
                    }
                    catch (CommonException e)
                    {
                        e.Report();
                    }
                }
            }
            StandByPreview();
        }
        /**
         * <summary>テキスト演算ハッシュ</summary>
         */
        protected Hashtable TextLayerElementHash
        {
            get;
            private set;
        }
        /**
         * <summary>テキスト演算リスト</summary>
         */
        protected List<IChildControlBase> TextLayerChildren
        {
            get;
            private set;
        }
        /**
         * <summary>レイヤーハッシュの再生成</summary>
         */
        private void ReCreatePrevLayer()
        {
            try
            {
                // The previous layer is rebuilt from scratch: the hash is cleared, every control
                // disposed, and each collection in PrevLayerElementItems appended in array order.
                PrevLayerElementHash.Clear();
                foreach (IChildControlBase curr in PrevLayerChildren)
                {
                    curr.Dispose();
                }
                PrevLayerChildren.Clear();

                // レイヤーの再生成
                foreach (ObservableCollection<PencilViewModelBase> curr in PrevLayerElementItems)
                {
                    AppendLayer(curr, PrevLayerChildren, PrevLayerElementHash, this);
                }

                StandByPreview();
                DoUpdate();
            }
            catch (CommonException e)
            {
                e.Report();
            }
        }
        /**
         * <summary>リストの再構成</summary>
         * <param name="removes">削除されたモデル</param>
         */
        private void ReformPrevLayer(IList removes)
        {
            // The list is cleared and the removed controls disposed, and then every collection is
            // appended again, reusing the surviving controls from the hash.
            RemoveLayer(PrevLayerChildren, PrevLayerElementHash, removes);

            // レイヤーの再生成
            foreach (ObservableCollection<PencilViewModelBase> curr in PrevLayerElementItems)
            {
                AppendLayer(curr, PrevLayerChildren, PrevLayerElementHash, this);
            }
            StandByPreview();
        }
        /**
         * <summary>前の描画ハッシュ</summary>
         */
        protected Hashtable PrevLayerElementHash
        {
            get;
            private set;
        }
        /**
         * <summary>前の描画リスト</summary>
         */
        protected List<IChildControlBase> PrevLayerChildren
        {
            get;
            private set;
        }
        /**
         * <summary>レイヤーハッシュの再生成</summary>
         */
        private void ReCreatePostLayer()
        {
            try
            {
                // Full rebuild of the post layer, the same as ReCreatePrevLayer. It is followed by
                // a preview standby and an update notification.
                PostLayerElementHash.Clear();
                foreach (IChildControlBase curr in PostLayerChildren)
                {
                    curr.Dispose();
                }
                PostLayerChildren.Clear();

                // レイヤーの再生成
                foreach (ObservableCollection<PencilViewModelBase> curr in PostLayerElementItems)
                {
                    AppendLayer(curr, PostLayerChildren, PostLayerElementHash, this);
                }

                StandByPreview();
                DoUpdate();
            }
            catch (CommonException e)
            {
                e.Report();
            }
        }
        /**
         * <summary>リストの再構成</summary>
         * <param name="removes">削除されたモデル</param>
         */
        private void ReformPostLayer(IList removes)
        {
            // Incremental rebuild of the post layer through RemoveLayer and AppendLayer.
            RemoveLayer(PostLayerChildren, PostLayerElementHash, removes);

            // レイヤーの再生成
            foreach (ObservableCollection<PencilViewModelBase> curr in PostLayerElementItems)
            {
                AppendLayer(curr, PostLayerChildren, PostLayerElementHash, this);
            }
            StandByPreview();
        }
        /**
         * <summary>次の描画ハッシュ</summary>
         */
        protected Hashtable PostLayerElementHash
        {
            get;
            private set;
        }
        /**
         * <summary>次の描画リスト</summary>
         */
        protected List<IChildControlBase> PostLayerChildren
        {
            get;
            private set;
        }
        /**
         * <summary>
         * 更新イベントを通知する
         * </summary>
         * <memo>
         * UpdateEnable が False の場合は通知しない
         * モデルから受け取る事ができないため、
         * 手動で値をコントロールする必要がある
         * </memo>
         */
        public override void DoUpdate()
        {
            // Raises OnUpdateSurface only when UpdateEnable is true and a handler is attached.
            // While UpdateEnable is false, the update requests from rebuilds and time changes are
            // dropped.
            if (UpdateEnable == true && OnUpdateSurface != null)
            {
                OnUpdateSurface(this, EventArgs.Empty);
            }
        }
        /**
         * <summary>最表層オブジェクト取得</summary>
         * */
        public override object GetControl(string name)
        {
            object match;
            // Search order: transitions, scenes, text layer, previous layer, post layer, and
            // finally the base. The first non-null match wins.
            foreach (TransitionTip curr in _transitions)
            {
                match = curr.GetControl(name);
                if (match != null)
                {
                    return match;
                }
            }
            foreach (IChildControlBase curr in SceneChildren)
            {
                match = curr.GetControl(name);
                if (match != null)
                {
                    return match;
                }
            }
            foreach (IChildControlBase curr in TextLayerChildren)
            {
                match = curr.GetControl(name);
                if (match != null)
                {
                    return match;
                }
            }
            foreach (IChildControlBase curr in PrevLayerChildren)
            {
                match = curr.GetControl(name);
                if (match != null)
                {
                    return match;
                }
            }
            foreach (IChildControlBase curr in PostLayerChildren)
            {
                match = curr.GetControl(name);
                if (match != null)
                {
                    return match;
                }
            }
            return base.GetControl(name);
        }
        /**
         * <summary>再生の準備</summary>
         * <param name="param">指定モード</param>
         */
        public override void StandBy(StandByControlParam param)
        {
            // With IsPrerenderOnly set, every mode except StandByPreRender returns here without
            // preparing anything, including the StandByPreview calls that the rebuild methods
            // make.
            if (IsPrerenderOnly == true &&
                param != StandByControlParam.StandByPreRender)
            {
                return;
            }

            // Scenes are prepared first, then transitions, then the text, previous and post
            // layers.
            foreach (IChildControlBase curr in SceneChildren)
            {
                curr.StandBy(param);
            }
            foreach (TransitionTip curr in _transitions)
            {
                curr.StandBy(param);
            }
            foreach (IChildControlBase curr in TextLayerChildren)
            {
                curr.StandBy(param);
            }
            foreach (IChildControlBase curr in PrevLayerChildren)
            {
                curr.StandBy(param);
            }
            foreach (IChildControlBase curr in PostLayerChildren)
            {
                curr.StandBy(param);
            }
        }
        /**
         * <summary>再生の終了</summary>
         * <param name="param">指定モード</param>
         */
        public override void ReleaseResource(StandByControlParam param)
        {
            // Unlike StandBy, release is not gated by IsPrerenderOnly. It reaches every layer and
            // transition in the same order.
            foreach (IChildControlBase curr in SceneChildren)
            {
                curr.ReleaseResource(param);
            }
            foreach (TransitionTip curr in _transitions)
            {
                curr.ReleaseResource(param);
            }
            foreach (IChildControlBase curr in TextLayerChildren)
            {
                curr.ReleaseResource(param);
            }
            foreach (IChildControlBase curr in PrevLayerChildren)
            {
                curr.ReleaseResource(param);
            }
            foreach (IChildControlBase curr in PostLayerChildren)
            {
                curr.ReleaseResource(param);
            }
        }
        /**
         * <summary>ランニングプレビュー再生の準備</summary>
         * <param name="time">時刻</param>
         */
        public override void StandByRunningPreview(long time)
        {
            // After each child prepares for the running preview at the given time, preview
            // resources are released across all layers.
            foreach (IChildControlBase curr in SceneChildren)
            {
                curr.StandByRunningPreview(time);
            }
            foreach (TransitionTip curr in _transitions)
            {
                curr.StandByRunningPreview(time);
            }
            foreach (IChildControlBase curr in TextLayerChildren)
            {
                curr.StandByRunningPreview(time);
            }
            foreach (IChildControlBase curr in PrevLayerChildren)
            {
                curr.StandByRunningPreview(time);
            }
            foreach (IChildControlBase curr in PostLayerChildren)
            {
                curr.StandByRunningPreview(time);
            }
            ReleaseResource(StandByControlParam.StandByPreview);
        }
        /**
         * <summary>次のフレームの準備</summary>
         * <returns>再生データが存在</returns>
         * <param name="time">時刻</param>
         */
        public override bool StandByNextFrame(long time)
        {
            // Returns false as soon as any child reports no data for the frame, so the children
            // after it are not asked. Transitions are not consulted.
            foreach (IChildControlBase curr in SceneChildren)
            {
                if (curr.StandByNextFrame(time) == false)
                {
                    return false;
                }
            }
            foreach (IChildControlBase curr in TextLayerChildren)
            {
                if (curr.StandByNextFrame(time) == false)
                {
                    return false;
                }
            }
            foreach (IChildControlBase curr in PrevLayerChildren)
            {
                if (curr.StandByNextFrame(time) == false)
                {
                    return false;
                }
            }
            foreach (IChildControlBase curr in PostLayerChildren)
            {
                if (curr.StandByNextFrame(time) == false)
                {
                    return false;
                }
            }
            return (true);
        }
        /**
         * <summary>プレビューの準備</summary>
         */
        public void StandByPreview()
        {
            // Prepares every layer and transition in preview mode, subject to the IsPrerenderOnly
            // gate in StandBy.
            StandBy(StandByControlParam.StandByPreview);
        }
        /**
         * <summary>プリレンダーの準備</summary>
         */
        public void StandByPreRender()
        {
            // The only StandBy mode that passes the IsPrerenderOnly gate.
            StandBy(StandByControlParam.StandByPreRender);
        }
        /**
         * <summary>放送中停止の準備</summary>
         */
        public void StandByStop()
        {
            StandBy(StandByControlParam.StandByStop);
        }
        /**
         * <summary>プリレンダーの終了</summary>
         */
        public void ReleasePreRender()
        {
            // Release in pre-render mode. It reaches all layers whatever IsPrerenderOnly is.
            ReleaseResource(StandByControlParam.StandByPreRender);
        }
        /**
         * <summary>全プリレンダーの終了</summary>
         */
        public void FinalizePreRender()
        {
            ReleaseResource(StandByControlParam.FinalizePreRender);
        }
        /**
         * <summary>リソースのチェック</summary>
         * <param name="checklist">リソースあり</param>
         */
        public override void ResourceCheck(List<string> checklist)
        {
            // Each child adds to the same checklist, in the same layer order as StandBy.
            foreach (IChildControlBase curr in SceneChildren)
            {
                curr.ResourceCheck(checklist);
            }
            foreach (TransitionTip curr in _transitions)
            {
                curr.ResourceCheck(checklist);
            }
            foreach (IChildControlBase curr in TextLayerChildren)
            {
                curr.ResourceCheck(checklist);
            }
            foreach (IChildControlBase curr in PrevLayerChildren)
            {
                curr.ResourceCheck(checklist);
            }
            foreach (IChildControlBase curr in PostLayerChildren)
            {
                curr.ResourceCheck(checklist);
            }
        }
        /**
         * <summary>キャッシュの削除</summary>
         */
        public override void ReleaseCache()
        {
            // The canvas's own cache is cleared first, then those of the four child layers.
            // Transition tips are not included.
            base.ReleaseCache();

            // 子のキャッシュを削除
            foreach (IChildControlBase curr in SceneChildren)
            {
                curr.ReleaseCache();
            }
            foreach (IChildControlBase curr in TextLayerChildren)
            {
                curr.ReleaseCache();
            }
            foreach (IChildControlBase curr in PrevLayerChildren)
            {
                curr.ReleaseCache();
            }
            foreach (IChildControlBase curr in PostLayerChildren)
            {
                curr.ReleaseCache();
            }
        }
        public override DependencyObject HitTest(System.Windows.Point pt)
        {
            // Only the scene layer is hit-tested, from the last control in SceneChildren to the
            // first, and the first hit is returned. When nothing is hit, the result is null.
            for (int loop = SceneChildren.Count - 1; loop >= 0; loop--)
            {
                IChildControlBase curr = SceneChildren[loop];
                DependencyObject elem = curr.HitTest(pt);
                if (elem != null)
                {
                    return elem;
                }
            }
            return null;
        }
        /// <summary>
        /// シーンの再生時刻.
        /// </summary>
        public override long AnimationTime
        {
            get
            {
                // Both animation time and current time are simply TriggerTime. The setters discard
                // the value, so the time can be changed only through TriggerTime.
                return TriggerTime;
            }
            protected set
            {
            }
        }

        public override long CurrentTime
        {
            get
            {
                return TriggerTime;
            }
            protected set
            {
            }
        }
        public static bool ForceSceneSort
        {
            get
            {
                // Shared by all canvases. Turning it off makes SortScenes and RecreateTransition
                // keep list order.
                return _forcescenesort;
            }
            set
            {
                _forcescenesort = value;
            }
        }
        public long TriggerTime
        {
            get
            {
                return (long)GetValue(TriggerTimeProperty);
            }
            set
            {
                SetValue(TriggerTimeProperty, value);
            }
        }
        public override PlayStatus MyStatus
        {
            get
            {
                return (PlayStatus)GetValue(MyStatusProperty);
            }
            set
            {
                SetValue(MyStatusProperty, value);
            }
        }
        public ICollection<TransitionData> Transitions
        {
            get
            {
                // The getter casts to List<TransitionData>, the registered type of the property.
                return (List<TransitionData>)GetValue(TransitionsProperty);
            }
            set
            {
                SetValue(TransitionsProperty, value);
            }
        }
        public object SinkWriter
        {
            get
            {
                return GetValue(SinkWriterProperty);
            }
            set
            {
                SetValue(SinkWriterProperty, value);
            }
        }
        public DesignColor BgColor
        {
            get
            {
                return (DesignColor)GetValue(BgColorProperty);
            }
            set
            {
                SetValue(BgColorProperty, value);
            }
        }
        public double RenderAspect
        {
            get
            {
                return (double)GetValue(RenderAspectProperty);
            }
            set
            {
                SetValue(RenderAspectProperty, value);
            }
        }
        public override bool FramePriority
        {
            get
            {
                return (bool)GetValue(FramePriorityProperty);
            }
            set
            {
                SetValue(FramePriorityProperty, value);
            }
        }
        public double CanvasWidth
        {
            get
            {
                return (double)GetValue(CanvasWidthProperty);
            }
            set
            {
                SetValue(CanvasWidthProperty, value);
            }
        }
        public double CanvasHeight
        {
            get
            {
                return (double)GetValue(CanvasHeightProperty);
            }
            set
            {
                SetValue(CanvasHeightProperty, value);
            }
        }
        public ObservableCollection<PencilViewModelBase> ChildElementItems
        {
            get
            {
                return (ObservableCollection<PencilViewModelBase>)GetValue(ChildElementItemsProperty);
            }
            set
            {
                SetValue(ChildElementItemsProperty, value);
            }
        }
        public ObservableCollection<PencilViewModelBase> TextLayerElementItems
        {
            get
            {
                return (ObservableCollection<PencilViewModelBase>)GetValue(TextLayerElementItemsProperty);
            }
            set
            {
                SetValue(TextLayerElementItemsProperty, value);
            }
        }
        public ObservableCollection<PencilViewModelBase>[] PostLayerElementItems
        {
            get
            {
                return (ObservableCollection<PencilViewModelBase>[])GetValue(PostLayerElementItemsProperty);
            }
            set
            {
                SetValue(PostLayerElementItemsProperty, value);
            }
        }
        public ObservableCollection<PencilViewModelBase>[] PrevLayerElementItems
        {
            get
            {
                return (ObservableCollection<PencilViewModelBase>[])GetValue(PrevLayerElementItemsProperty);
            }
            set
            {
                SetValue(PrevLayerElementItemsProperty, value);
            }
        }
        public bool IsRendering
        {
            get
            {
                return (bool)GetValue(IsRenderingProperty);
            }
            set
            {
                SetValue(IsRenderingProperty, value);
            }
        }
        public bool IsRenderingWait
        {
            get
            {
                return (bool)GetValue(IsRenderingWaitProperty);
            }
            set
            {
                SetValue(IsRenderingWaitProperty, value);
            }
        }
        public bool IsPrerenderOnly
        {
            get
            {
                return (bool)GetValue(IsPrerenderOnlyProperty);
            }
            set
            {
                SetValue(IsPrerenderOnlyProperty, value);
            }
        }
        public bool UpdateEnable
        {
            get
            {
                return (bool)GetValue(UpdateEnableProperty);
            }
            set
            {
                SetValue(UpdateEnableProperty, value);
            }
        }
        /**
         * <summary>ビューの現在時刻プロパティの変更イベント</summary>
         * <param name="d">ビューの現在時刻プロパティの持ち主</param>
         * <param name="e">変更イベントの引数</param>
         * <memo>現在時刻プロパティはAffectsRenderになっていて、</memo>
         * <memo>自動で再描画イベントが呼ばれる</memo>
         */
        private static void OnTriggerTimeChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Ignores owners that are not ContextCanvas. Otherwise it requests a surface update,
            // which DoUpdate suppresses while UpdateEnable is false.
            ContextCanvas canvas =
                d as ContextCanvas;
            if (canvas == null)
            {
                return;
            }
            canvas.DoUpdate();
        }
        /**
         * <summary>トランジションプロパティの変更イベント</summary>
         * <param name="d">トランジションプロパティの持ち主</param>
         * <param name="e">変更イベントの引数</param>
         */
        private static void OnChangedTransitions(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextCanvas canvas =
                d as ContextCanvas;
            if (canvas == null)
            {
                return;
            }
            try
            {
                // Rebuilds the transition tips against the current scene hash. Any CommonException
                // is reported, so replacing the list never throws out of the property system.
                canvas.RecreateTransition();
            }
            catch (CommonException ex)
            {
                ex.Report();
            }
        }
        /**
         * <summary>描画サイズプロパティの変更イベント</summary>
         * <param name="d">描画サイズプロパティの持ち主</param>
         * <param name="e">変更イベントの引数</param>
         */
        private static void OnRenderingSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextCanvas canvas =
                d as ContextCanvas;
            if (canvas == null)
            {
                return;
            }
            // A canvas size change clears all cached data so that children rebuild it at the new
            // size.
            canvas.ReleaseCache();
        }
        /**
         * <summary>レイヤーデータプロパティの変更イベント</summary>
         * <param name="d">レイヤーデータプロパティの持ち主</param>
         * <param name="e">変更イベントの引数</param>
         */
        private static void OnChildElementItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The collection-change handler moves to the new collection before the full rebuild,
            // so both the replacement and later edits are tracked.
            ContextCanvas canvas =
                d as ContextCanvas;
            if (canvas == null)
            {
                return;
            }
            // レイヤーデータの変更検知イベントを登録
            canvas.ResetCollectionChangeEvents(e,
                new NotifyCollectionChangedEventHandler(canvas.ChildElementItems_CollectionChanged));
            // レイヤーデータの再作成
            canvas.ReCreateChild();
        }
        /**
         * <summary>レイヤーデータリストへの変更を検知するイベント</summary>
         * <param name="sender">イベント送信者</param>
         * <param name="e">イベント引数</param>
         */
        private void ChildElementItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Add and Move only reorder or insert, so no control is disposed. Remove and
                // Replace pass the old items so their controls are disposed. Reset and any other
                // action fall back to a full rebuild.
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Move:
                        ReformChild(null);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        ReformChild(e.OldItems);
                        break;
                    default:
                        ReCreateChild();
                        break;
                }
            }
            catch (CommonException ce)
            {
                ce.Report();
            }
        }
        /**
         * <summary>レイヤーデータプロパティの変更イベント</summary>
         * <param name="d">レイヤーデータプロパティの持ち主</param>
         * <param name="e">変更イベントの引数</param>
         */
        private static void OnTextLayerElementItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Same pattern for the text layer: hook the new collection, then rebuild it from
            // scratch.
            ContextCanvas canvas =
                d as ContextCanvas;
            if (canvas == null)
            {
                return;
            }
            // レイヤーデータの変更検知イベントを登録
            canvas.ResetCollectionChangeEvents(e,
                new NotifyCollectionChangedEventHandler(canvas.TextLayerElementItems_CollectionChanged));
            // レイヤーデータの再作成
            canvas.ReCreateTextLayer();
        }
        /**
         * <summary>レイヤーデータリストへの変更を検知するイベント</summary>
         * <param name="sender">イベント送信者</param>
         * <param name="e">イベント引数</param>
         */
        private void TextLayerElementItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Add and Move reform without disposal, Remove and Replace dispose the old items'
                // controls, and anything else rebuilds the whole text layer.
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Move:
                        ReformTextLayer(null);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        ReformTextLayer(e.OldItems);
                        break;
                    default:
                        ReCreateTextLayer();
                        break;
                }
            }
            catch (CommonException ce)
            {
                ce.Report();
            }
        }
        /**
         * <summary>レイヤーデータプロパティの変更イベント</summary>
         * <param name="d">レイヤーデータプロパティの持ち主</param>
         * <param name="e">変更イベントの引数</param>
         */
        private static void OnPostLayerElementItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Hooks the new post-layer value and rebuilds the post layer from scratch.
            ContextCanvas canvas =
                d as ContextCanvas;
            if (canvas == null)
            {
                return;
            }

            // レイヤーデータの変更検知イベントを登録
            canvas.ResetCollectionChangeEvents(e,
                new NotifyCollectionChangedEventHandler(canvas.PostLayerElementItems_CollectionChanged));
            // レイヤーデータの再作成
            canvas.ReCreatePostLayer();
        }
        /**
         * <summary>レイヤーデータリストへの変更を検知するイベント</summary>
         * <param name="sender">イベント送信者</param>
         * <param name="e">イベント引数</param>
         */
        private void PostLayerElementItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // The post layer follows the same mapping from action to rebuild as the scene and
                // text layers.
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Move:
                        ReformPostLayer(null);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        ReformPostLayer(e.OldItems);
                        break;
                    default:
                        ReCreatePostLayer();
                        break;
                }
            }
            catch (CommonException ce)
            {
                ce.Report();
            }
        }
        /**
         * <summary>レイヤーデータプロパティの変更イベント</summary>
         * <param name="d">レイヤーデータプロパティの持ち主</param>
         * <param name="e">変更イベントの引数</param>
         */
        private static void OnPrevLayerElementItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Hooks the new previous-layer value and rebuilds the previous layer from scratch.
            ContextCanvas canvas =
                d as ContextCanvas;
            if (canvas == null)
            {
                return;
            }
            // レイヤーデータの変更検知イベントを登録
            canvas.ResetCollectionChangeEvents(e,
                new NotifyCollectionChangedEventHandler(canvas.PrevLayerElementItems_CollectionChanged));
            // レイヤーデータの再作成
            canvas.ReCreatePrevLayer();
        }
        /**
         * <summary>レイヤーデータリストへの変更を検知するイベント</summary>
         * <param name="sender">イベント送信者</param>
         * <param name="e">イベント引数</param>
         */
        private void PrevLayerElementItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Reform with or without the removed items for incremental changes; full
                // previous-layer rebuild otherwise.
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Move:
                        ReformPrevLayer(null);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        ReformPrevLayer(e.OldItems);
                        break;
                    default:
                        ReCreatePrevLayer();
                        break;
                }
            }
            catch (CommonException ce)
            {
                ce.Report();
            }
        }
        /**
         * <summary>Updateイベント有効データプロパティの変更イベント</summary>
         * <param name="d">Updateイベント有効プロパティの持ち主</param>
         * <param name="e">変更イベントの引数</param>
         */
        private static void OnUpdateEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Calls DoUpdate on each change. Turning UpdateEnable on raises OnUpdateSurface at
            // once, and turning it off has no visible effect.
            ContextCanvas canvas =
                d as ContextCanvas;
            if (canvas == null)
            {
                return;
            }
            canvas.DoUpdate();
        }
    }
}
