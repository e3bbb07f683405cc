/*
 * Runs pass 0 of an effect over a source texture with two scalar parameters, CenterPosition and
 * Force, which come from dependency properties. SetupShader must run first, because it attaches
 * the effect resource and looks up the g_centerpos and g_force variables that Render writes.
 * DataBinding binds both properties to a source object before the base binding. Each Render pushes
 * the current property values into the effect, then draws into a newly created destination texture
 * that the caller owns.
 */
using System.Windows;
using System.Windows.Media.Effects;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib;
using Quarovan.WPFLib.Control;
namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// Overvrap
    /// </summary>
    public class OverlayPixelShader:PixelShaderBase
    {
        /// <summary>
        /// These handles stay null until SetupShader assigns them, so setup has to come before
        /// Render.
        /// </summary>
        private CD3D10EffectScalarVar _centerpos;
        private CD3D10EffectScalarVar _force;

        public OverlayPixelShader()
        {
        }

        protected override void SetupShader()
        {
            EffectBase.AttachResource(ShaderName, EffectBody);
            _centerpos = EffectBody.GetScalarValueVar("g_centerpos");
            _force = EffectBody.GetScalarValueVar("g_force");
            base.SetupShader();
        }
        protected override void DataBinding(object source)
        {
            this.DoBind(OverlayPixelShader.CenterPositionProperty, source);
            this.DoBind(OverlayPixelShader.ForceProperty, source);
            base.DataBinding(source);
        }

        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter,bool cansrcdispose,Size szDest)
        {
            DesignTexture dest_ret = null;
            try
            {
                //原画像をセットアップ
                SrcTexture.Set(src);

                //画像サイズをセットアップ
                Size sz=src.GetSize();
                // Values are read through GetAnimateValue at render time, so each draw uses
                // whatever the properties hold at that moment.
                _centerpos.Set(CenterPosition);
                _force.Set(Force);


                dest_ret=this.CreateDestTexture(dest, szDest);
                CD3D10Wrapper.DoHLSLRender(this.Technique, 0, dest_ret,rcSrc, poly, RenderAlpha);
                // Ownership moves to the caller, and clearing dest_ret keeps the finally block
                // from disposing the returned texture.
                DesignTexture ret = dest_ret;
                dest_ret = null;
                return ret;
            }
            finally
            {
                if (dest_ret != null)
                    dest_ret.Dispose();
            }
        }

        /// <summary>
        /// 使用するシェーダ名
        /// </summary>
        protected override string ShaderName
        {
            get
            {
                return "WPFLibCS.PixelShader.Overlay.ps";
            }
        }
        /// <summary>
        /// Centerposition
        /// </summary>
        public double CenterPosition
        {
            get
            {
                return (double)GetAnimateValue(CenterPositionProperty);
            }
            set
            {
                SetValue(CenterPositionProperty, value);
            }
        }
        /// <summary>
        /// Registered with default 0.5, which Render passes unchanged to g_centerpos when nothing
        /// sets the property; Force below defaults to 1.0.
        /// </summary>
        public static readonly DependencyProperty CenterPositionProperty = DependencyProperty.Register("CenterPosition", typeof(double), typeof(OverlayPixelShader),
           new PropertyMetadata(0.5));

        /// <summary>
        /// Force
        /// </summary>
        public double Force
        {
            get
            {
                return (double)GetAnimateValue(ForceProperty);
            }
            set
            {
                SetValue(ForceProperty, value);
            }
        }
        public static readonly DependencyProperty ForceProperty = DependencyProperty.Register("Force", typeof(double), typeof(OverlayPixelShader),
           new PropertyMetadata(1.0));


    }
}
