using Quarovan.WPFLib.Common;
using Quarovan.WPFLibCore;
using System;
using System.Windows;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// Copies and blends textures. One shared instance holds the effect variables, so every call
    /// sets them and draws inside one lock (ExpandReducePixelShader is built the same way).
    /// Technique passes: 0 copy/blend, 1 mirror, 2 horizontal wrap, 3 vertical wrap, 4 mask, 5 masked add.
    /// </summary>
    public class TextureBltPixelShader : IDisposable
    {
        private CD3D10EffectResourceVar _masktexture;
        public CD3D10Effect EffectBody { get; set; }
        public CD3D10EffectTechnique Technique { get; set; }
        public CD3D10EffectResourceVar SrcTexture { get; set; }

        private static TextureBltPixelShader _singleton = null;
        private static object _thislock = new object();

        protected TextureBltPixelShader()
        {
            EffectBody = new CD3D10Effect();
        }

        ~TextureBltPixelShader()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && EffectBody != null)
            {
                EffectBody.Dispose();
                EffectBody = null;
            }
        }

        public static TextureBltPixelShader Create()
        {
            lock (_thislock)
            {
                if (_singleton == null)
                {
                    _singleton = new TextureBltPixelShader();
                    _singleton.SetupShader();
                }
                return _singleton;
            }
        }

        protected void SetupShader()
        {
            EffectBase.AttachResource("WPFLibCS.PixelShader.TextureBlt.ps", EffectBody);
            Technique = EffectBody.GetTechnique("BasicTech");
            SrcTexture = EffectBody.GetResourceVar("g_texture");
            _masktexture = EffectBody.GetResourceVar("g_masktexture");
        }

        /// <summary>
        /// Draws rcSrc of src into the poly of dest; the textures are unbound afterwards so the
        /// shared effect holds none between calls.
        /// </summary>
        private void Render(uint pass, DesignTexture src, DesignTexture mask, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, bool alphablend)
        {
            lock (_thislock)
            {
                try
                {
                    SrcTexture.Set(src);
                    _masktexture.Set(mask);
                    CD3D10Wrapper.DoHLSLRender(Technique, pass, dest, rcSrc, poly, alphablend);
                }
                finally
                {
                    SrcTexture.Set(null);
                    _masktexture.Set(null);
                }
            }
        }

        private static CD3DSquarePoly FullPoly()
        {
            var poly = new CD3DSquarePoly();
            poly.Normalize();
            return poly;
        }

        /// <summary>
        /// Overwrites the target area of dest, alpha included.
        /// </summary>
        public void TextureCopy(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly)
        {
            Render(0, src, null, dest, rcSrc, poly, false);
        }

        /// <summary>
        /// Copies rcSrc of src onto the whole of dest.
        /// </summary>
        public void TextureCopy(DesignTexture src, DesignTexture dest, Rect rcSrc)
        {
            TextureCopy(src, dest, rcSrc, FullPoly());
        }

        /// <summary>
        /// Alpha-blends src over dest.
        /// </summary>
        public void TextureBlt(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly)
        {
            Render(0, src, null, dest, rcSrc, poly, true);
        }

        /// <summary>
        /// Blends with rcSrc mirrored where it runs outside 0..1.
        /// </summary>
        public void TextureBltMirror(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly)
        {
            Render(1, src, null, dest, rcSrc, poly, true);
        }

        public void TextureBltWrapHorz(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly)
        {
            Render(2, src, null, dest, rcSrc, poly, true);
        }

        public void TextureBltWrapVert(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly)
        {
            Render(3, src, null, dest, rcSrc, poly, true);
        }

        /// <summary>
        /// dest = src with the alpha of mask applied, over the whole texture.
        /// </summary>
        public void RenderMask(DesignTexture src, DesignTexture dest, DesignTexture mask)
        {
            Render(4, src, mask, dest, new Rect(0.0, 0.0, 1.0, 1.0), FullPoly(), false);
        }

        /// <summary>
        /// Adds src to dest only where mask is not yet covered (a stroke goes under the face
        /// already drawn).
        /// </summary>
        public void RenderMaskAdd(DesignTexture src, DesignTexture dest, DesignTexture mask, CD3DSquarePoly poly)
        {
            Render(5, src, mask, dest, new Rect(0.0, 0.0, 1.0, 1.0), poly, true);
        }
    }
}
