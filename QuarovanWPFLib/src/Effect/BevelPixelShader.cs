/*
 * Configures and runs a bevel pixel shader on a source texture. SetupShader loads the embedded
 * shader named by ShaderName and caches handles to its light, resolution and force variables.
 * DataBinding binds Degree, Scale and Force to the view model. Render turns those values into a
 * light vector and a sample offset, writes them through the cached handles, and draws into a newly
 * created destination texture. SetupShader has to run before Render, because Render writes through
 * the handles it caches.
 */
using System;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// 縁を面取りしたように立体化するピクセルシェーダです。
    /// </summary>
    public class BevelPixelShader : PixelShaderBase
    {
        /// <summary>
        /// 光の向き (一周を 1 とした割合。0.875 は左上)
        /// </summary>
        public static readonly DependencyProperty DegreeProperty = DependencyProperty.Register("Degree", typeof(double), typeof(BevelPixelShader), new PropertyMetadata(0.875));
        /// <summary>
        /// 面取りの幅
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(BevelPixelShader), new PropertyMetadata(1.0));
        /// <summary>
        /// 明暗の強さ
        /// </summary>
        public static readonly DependencyProperty ForceProperty = DependencyProperty.Register("Force", typeof(double), typeof(BevelPixelShader), new PropertyMetadata(0.5));
        /// <summary>
        /// Shader variable handles, looked up once in SetupShader and written on every Render.
        /// </summary>
        private CD3D10EffectScalarVar _light_x;
        private CD3D10EffectScalarVar _light_y;
        private CD3D10EffectScalarVar _res_x;
        private CD3D10EffectScalarVar _res_y;
        private CD3D10EffectScalarVar _force;

        public BevelPixelShader()
        {
        }

        protected override void SetupShader()
        {
            // The shader has to be loaded before the variables are looked up. The strings must
            // match the variable names inside the shader.
            EffectBase.AttachResource(this.ShaderName, this.EffectBody);

            this._light_x = this.EffectBody.GetScalarValueVar("g_light_x");
            this._light_y = this.EffectBody.GetScalarValueVar("g_light_y");
            this._res_x = this.EffectBody.GetScalarValueVar("res_x");
            this._res_y = this.EffectBody.GetScalarValueVar("res_y");
            this._force = this.EffectBody.GetScalarValueVar("g_force");

            base.SetupShader();
        }

        protected override void DataBinding(object source)
        {
            // Binds this shader's three parameters before the base class binds the common ones.
            this.DoBind(DegreeProperty, source);
            this.DoBind(ScaleProperty, source);
            this.DoBind(ForceProperty, source);

            base.DataBinding(source);
        }

        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
        {
            DesignTexture retval = null;

            try
            {
                // Hands the input texture to the shader before any parameters are set or drawing
                // starts.
                SrcTexture.Set(src);

                Size szSrc = src.GetSize();
                // The light direction as a unit vector, e.g. Degree 0.875 gives (0.71, -0.71).
                double rad = this.Degree * 2.0 * Math.PI;
                this._light_x.Set(Math.Cos(rad));
                this._light_y.Set(Math.Sin(rad));
                // Sample offset in texture coordinates. Scale counts texels of a 1024-high source
                // and grows with the source and the render scale, so the bevel keeps its look;
                // e.g. Scale 2 on a 2048x1024 source gives 2/2048 and 2/1024.
                double width = this.Scale * this.ScaleVert * szSrc.Height / 1024.0;
                // Dividing by each side turns the same texel count into texture coordinates per
                // axis, so the bevel is equally wide horizontally and vertically.
                this._res_x.Set(width / szSrc.Width);
                this._res_y.Set(width / szSrc.Height);
                // Force is passed through unchanged. Like Degree and Scale, it is read at
                // CurrentTime through GetAnimateValue.
                this._force.Set(this.Force);

                // The destination is created only after every shader variable has been set.
                retval = this.CreateDestTexture(dest, szDest);
                CD3D10Wrapper.DoHLSLRender(this.Technique, 0, retval, rcSrc, poly, this.RenderAlpha);

                // Clearing retval before returning hands ownership to the caller. The finally
                // block disposes the destination only when an exception escaped before this point.
                DesignTexture texNew = retval;
                retval = null;
                return texNew;
            }
            finally
            {
                if (retval != null)
                {
                    retval.Dispose();
                }
            }
        }

        /// <summary>
        /// Resource name that SetupShader passes to AttachResource.
        /// </summary>
        protected override string ShaderName
        {
            get
            {
                return "WPFLibCS.PixelShader.Bevel.ps";
            }
        }

        /// <summary>
        /// Read through GetAnimateValue, so Render uses the value at CurrentTime, the frame being
        /// drawn.
        /// </summary>
        public double Degree
        {
            get { return (double)this.GetAnimateValue(DegreeProperty); }
            set { this.SetValue(DegreeProperty, value); }
        }

        public double Scale
        {
            get { return (double)this.GetAnimateValue(ScaleProperty); }
            set { this.SetValue(ScaleProperty, value); }
        }

        public double Force
        {
            get { return (double)this.GetAnimateValue(ForceProperty); }
            set { this.SetValue(ForceProperty, value); }
        }
    }
}
