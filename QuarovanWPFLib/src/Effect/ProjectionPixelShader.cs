/*
 * Sets up a perspective-projection pixel effect whose view angle and clip planes come from the
 * Fovy, ZN and ZF properties. SetupShader loads the shader and finds four scalar variables.
 * DataBinding ties the three properties to a source. Render writes those values, plus the aspect
 * ratio of the target, into the effect before drawing src with pass 0. It returns the new target
 * texture to the caller and disposes of it itself only if drawing fails.
 */
using System;
using System.Windows;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// 透視投影で描画します。Fovy は視野角 (度, 0 で平行投影)、ZN/ZF は手前/奥のクリップ面です。
    /// ChildSceneControl はこのエフェクトがあると子要素を一度テクスチャに描いてから適用します。
    /// </summary>
    public class ProjectionPixelShader : PixelShaderBase
    {
        public static readonly DependencyProperty FovyProperty = DependencyProperty.Register("Fovy", typeof(double), typeof(ProjectionPixelShader), new PropertyMetadata(0.0));
        /// <summary>
        /// The clip planes default to -0.5 and 0.5, a depth range of 1.0 centred on zero.
        /// </summary>
        public static readonly DependencyProperty ZNProperty = DependencyProperty.Register("ZN", typeof(double), typeof(ProjectionPixelShader), new PropertyMetadata(-0.5));
        public static readonly DependencyProperty ZFProperty = DependencyProperty.Register("ZF", typeof(double), typeof(ProjectionPixelShader), new PropertyMetadata(0.5));

        /// <summary>
        /// These four handles are filled in by SetupShader and all set by Render, so SetupShader
        /// must have run before the first Render.
        /// </summary>
        private CD3D10EffectScalarVar _fovy;
        private CD3D10EffectScalarVar _zn;
        private CD3D10EffectScalarVar _zf;
        /// <summary>
        /// No property backs this one; Render derives it from the size of the target texture.
        /// </summary>
        private CD3D10EffectScalarVar _aspect;

        public ProjectionPixelShader()
        {
        }

        protected override void SetupShader()
        {
            AttachResource("WPFLibCS.PixelShader.Projection.ps", EffectBody);
            _fovy = EffectBody.GetScalarValueVar("g_fovy");
            _zn = EffectBody.GetScalarValueVar("g_zn");
            _zf = EffectBody.GetScalarValueVar("g_zf");
            _aspect = EffectBody.GetScalarValueVar("g_aspect");
            base.SetupShader();
        }

        protected override void DataBinding(object source)
        {
            BasicChildControlBase.DoBind(this, FovyProperty, source);
            BasicChildControlBase.DoBind(this, ZNProperty, source);
            BasicChildControlBase.DoBind(this, ZFProperty, source);
            base.DataBinding(source);
        }

        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
        {
            // A texture created here is disposed in finally only while destT still holds it.
            // Clearing destT on success hands the texture to the caller.
            DesignTexture destT = null;
            try
            {
                SrcTexture.Set(src);
                // The shader takes the angle in radians, e.g. 60 degrees gives 1.047.
                _fovy.Set(Fovy * Math.PI / 180.0);
                _zn.Set(ZN);
                _zf.Set(ZF);

                destT = CreateDestTexture(dest, szDest);
                // The aspect ratio must be read after CreateDestTexture, because it comes from the
                // size of the target: a 1920 x 1080 target gives 1.778. A height of 0 does not
                // throw; the double division yields infinity, or NaN if the width is also 0.
                Size size = destT.GetSize();
                _aspect.Set(size.Width / size.Height);
                CD3D10Wrapper.DoHLSLRender(Technique, 0, destT, rcSrc, poly, RenderAlpha);

                DesignTexture result = destT;
                destT = null; // to no dispose
                return result;
            }
            finally
            {
                if (destT != null)
                {
                    destT.Dispose();
                }
            }
        }

        public double Fovy
        {
            // Stored in degrees and read through GetAnimateValue; Render converts it to radians at
            // draw time.
            get { return (double)GetAnimateValue(FovyProperty); }
            set { SetValue(FovyProperty, value); }
        }

        public double ZN
        {
            get { return (double)GetAnimateValue(ZNProperty); }
            set { SetValue(ZNProperty, value); }
        }

        public double ZF
        {
            get { return (double)GetAnimateValue(ZFProperty); }
            set { SetValue(ZFProperty, value); }
        }
    }
}
