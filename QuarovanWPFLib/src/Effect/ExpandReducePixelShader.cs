/*
 * Scales textures up or down, blends two textures and composites a layer, all through one shared
 * Direct3D 10 effect whose technique passes are chosen by index. Create builds a single instance
 * under a static lock and loads the effect and its variable handles once. Every render method
 * takes the same lock, sets the shader variables, draws a quad into the destination through
 * CD3D10Wrapper.DoLightHLSLRender, and unbinds textures in a finally block. RenderReduce shrinks a
 * texture in repeated passes of at most 4x per axis until the last pass writes into the
 * destination. Render with a destination size chooses between direct scaling and that reduction
 * chain.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLibCore;
using System;
using System.Windows;

namespace Quarovan.WPFLib.Effect
{
    public class ExpandReducePixelShader : IDisposable
    {
        /// <summary>
        /// Handles to effect variables, filled in by SetupShader and null until it runs; Create
        /// always runs SetupShader before returning a new instance.
        /// </summary>
        private CD3D10EffectScalarVar _res_x;
        private CD3D10EffectScalarVar _res_y;
        private CD3D10EffectScalarVar _dest_res_x;
        private CD3D10EffectScalarVar _dest_res_y;
        private CD3D10EffectScalarVar _count_x;
        private CD3D10EffectScalarVar _count_y;
        private CD3D10EffectScalarVar _rate_x;
        private CD3D10EffectScalarVar _rate_y;
        private CD3D10EffectResourceVar _blendtexture;
        private CD3D10EffectScalarVar _blendlevel;
        public CD3D10Effect EffectBody { get; set; }
        public CD3D10EffectTechnique Technique { get; set; }
        public CD3D10EffectResourceVar SrcTexture { get; set; }

        /// <summary>
        /// Both statics are shared by every caller: _thislock guards Create and all render methods,
        /// because the effect variables are process-wide state set anew on each call.
        /// </summary>
        private static ExpandReducePixelShader _singleton = null;
        private static object _thislock = new object();

        protected ExpandReducePixelShader()
        {
            EffectBody = new CD3D10Effect();
        }

        ~ExpandReducePixelShader()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose path releases the effect; the finalizer's call with false does
        /// nothing, and nulling EffectBody makes a second Dispose a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && EffectBody != null)
            {
                EffectBody.Dispose();
                EffectBody = null;
            }
        }

        /// <summary>
        /// The first call constructs and sets up the instance; later calls from any thread return
        /// that same object.
        /// </summary>
        public static ExpandReducePixelShader Create()
        {
            lock (_thislock)
            {
                if (_singleton == null)
                {
                    _singleton = new ExpandReducePixelShader();
                    _singleton.SetupShader();
                }
                return _singleton;
            }
        }

        protected void SetupShader()
        {
            // The effect resource must be attached before any lookup, and each name must match a
            // variable or technique in that effect.
            EffectBase.AttachResource("WPFLibCS.PixelShader.ExpandReduce.ps", EffectBody);
            Technique = EffectBody.GetTechnique("BasicTech");
            SrcTexture = EffectBody.GetResourceVar("g_texture");
            _res_x = EffectBody.GetScalarValueVar("g_src_res_x");
            _res_y = EffectBody.GetScalarValueVar("g_src_res_y");
            _count_x = EffectBody.GetScalarValueVar("g_src_count_x");
            _count_y = EffectBody.GetScalarValueVar("g_src_count_y");
            _rate_x = EffectBody.GetScalarValueVar("g_rate_x");
            _rate_y = EffectBody.GetScalarValueVar("g_rate_y");
            _blendtexture = EffectBody.GetResourceVar("g_blendtexture");
            _blendlevel = EffectBody.GetScalarValueVar("g_blendlevel");
            _dest_res_x = EffectBody.GetScalarValueVar("g_dest_res_x");
            _dest_res_y = EffectBody.GetScalarValueVar("g_dest_res_y");
        }

        /// <summary>
        /// Pass 3 combines src with blend, weighted by blendlevel, over the full normalized quad
        /// into dest, with the alphablend flag off.
        /// </summary>
        public void RenderExpandBlend(DesignTexture src, DesignTexture blend, DesignTexture dest, double blendlevel)
        {
            lock (_thislock)
            {
                try
                {
                    var textureuv = new Rect(0.0, 0.0, 1.0, 1.0);

                    var poly = new CD3DSquarePoly();
                    poly.Normalize();

                    SrcTexture.Set(src);
                    _blendtexture.Set(blend);
                    _blendlevel.Set(blendlevel);

                    CD3D10Wrapper.DoLightHLSLRender(Technique, 3, dest, textureuv, poly, false);
                }
                finally
                {
                    SrcTexture.Set(null);
                    _blendtexture.Set(null);
                }
            }
        }

        public void RenderReduce(DesignTexture src, DesignTexture dest, CD3DSquarePoly poly, bool alphablend)
        {
            lock (_thislock)
            {
                // Declared outside the try so the outer finally can release whatever wrappers the
                // loop leaves behind.
                DesignTexture lastsrc = null;
                DesignTexture currentsrc = null;
                try
                {
                    var textureuv = new Rect(0.0, 0.0, 1.0, 1.0);

                    var replacepoly = new CD3DSquarePoly();
                    replacepoly.Normalize();

                    bool replacemode = false;

                    lastsrc = new DesignTexture();
                    // lastsrc wraps src's texture rather than src itself, so disposing lastsrc
                    // later releases only this wrapper object.
                    lastsrc.Attach(src.TextureType, src.Texture);

                    var destsize = dest.GetSize();

                    bool first = false;
                    do
                    {
                        Size srcsize = lastsrc.GetSize();

                        // Example: source 1000 wide, dest 100 gives rate 10, capped to 4, so a
                        // 250-wide temporary is rendered; the next pass sees 2.5, which is not
                        // over 4, so it writes into dest.
                        double rate_x = (srcsize.Width / destsize.Width);
                        double rate_y = (srcsize.Height / destsize.Height);

                        currentsrc = new DesignTexture();

                        try
                        {
                            // If either axis exceeds 4, both are capped and the pass goes to a new
                            // temporary; an axis already at 4 or below keeps its own rate, so each
                            // dimension is divided by its own rate.
                            if (rate_x > 4 || rate_y > 4)
                            {
                                if (rate_x > 4)
                                {
                                    rate_x = 4;
                                }

                                if (rate_y > 4)
                                {
                                    rate_y = 4;
                                }

                                first = true;

                                // The int casts truncate, so a later rate can come out slightly
                                // above the ideal value.
                                var tempsize = new Size(
                                    (int)(srcsize.Width / rate_x),
                                    (int)(srcsize.Height / rate_y));

                                //作業用テクスチャを新たに作る
                                currentsrc.CreateFloatingTexture(D3DTextureType.TextureType_2D, (int)tempsize.Width, (int)tempsize.Height);
                            }
                            else
                            {
                                // Final pass: render straight into dest using the caller's poly
                                // and alphablend; intermediate passes use the full normalized quad
                                // with no blending.
                                first = false;
                                currentsrc.Attach(dest.TextureType, dest.Texture);

                                replacepoly = poly;
                                replacemode = alphablend;
                            }

                            // Destination texel sizes come from the actual render target, either
                            // the temporary or dest.
                            var tempbuffersize = currentsrc.GetSize();

                            SrcTexture.Set(lastsrc);
                            // Reciprocals give one texel's step in UV space; with a 400-wide
                            // source, _res_x is 0.0025.
                            _res_x.Set(1 / srcsize.Width);
                            _res_y.Set(1 / srcsize.Height);
                            _dest_res_x.Set(1 / tempbuffersize.Width);
                            _dest_res_y.Set(1 / tempbuffersize.Height);
                            _count_x.Set(srcsize.Width);
                            _count_y.Set(srcsize.Height);
                            _rate_x.Set(rate_x);
                            _rate_y.Set(rate_y);
                            // Pass 1 handles reductions of more than 2 on either axis; pass 0
                            // handles 2 or less, including enlargement when the rate is below 1.
                            if (rate_x > 2.0 || rate_y > 2.0)
                            {
                                CD3D10Wrapper.DoLightHLSLRender(Technique, 1, currentsrc, textureuv, replacepoly, replacemode);
                            }
                            else
                            {
                                CD3D10Wrapper.DoLightHLSLRender(Technique, 0, currentsrc, textureuv, replacepoly, replacemode);
                            }
                            // The previous input wrapper is released and replaced by one attached
                            // to the texture just rendered, so the next iteration reads that
                            // output after currentsrc's own wrapper is disposed below.
                            lastsrc.Dispose();
                            lastsrc = null;
                            lastsrc = new DesignTexture();
                            lastsrc.Attach(currentsrc.TextureType, currentsrc.Texture);
                        }
                        finally
                        {
                            currentsrc.Dispose();
                            currentsrc = null;
                            SrcTexture.Set(null);
                        }
                    }
                    while (first);
                }
                finally
                {
                    if (currentsrc != null)
                    {
                        currentsrc.Dispose();
                    }
                    // After a normal finish lastsrc still holds the wrapper for the final output,
                    // so it is released here.
                    if (lastsrc != null)
                    {
                        lastsrc.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Upscales with pass 2 when either src dimension is smaller than szDest, and otherwise
        /// delegates to RenderReduce; szDest is used only for this choice.
        /// </summary>
        public void Render(DesignTexture src, DesignTexture dest, Size szDest, CD3DSquarePoly poly, bool alphablend)
        {
            lock (_thislock)
            {
                var textureuv = new Rect(0.0, 0.0, 1.0, 1.0);

                var replacepoly = new CD3DSquarePoly();
                replacepoly.Normalize();
                // Monitor locks are reentrant, so calling RenderReduce while holding _thislock
                // does not deadlock.
                var textureSize = src.GetSize();

                try
                {
                    //テクスチャが描画先より小さいとき
                    if (textureSize.Width < szDest.Width || textureSize.Height < szDest.Height)
                    {
                        // Only the source texel step is set for pass 2; the destination, count and
                        // rate variables keep their values from earlier calls.
                        var tmpTexSize = src.GetSize();
                        SrcTexture.Set(src);
                        _res_x.Set(1 / tmpTexSize.Width);
                        _res_y.Set(1 / tmpTexSize.Height);
                        CD3D10Wrapper.DoLightHLSLRender(Technique, 2, dest, textureuv, poly, alphablend);
                    }
                    //テクスチャが描画先より大きいとき
                    else
                    {
                        RenderReduce(src, dest, poly, alphablend);
                    }
                }
                finally
                {
                    SrcTexture.Set(null);
                }
            }
        }

        /// <summary>
        /// Draws src with pass 2 over the full quad; no resolution variables are set here, so the
        /// shader sees whatever values the previous call left.
        /// </summary>
        public void Render(DesignTexture src, DesignTexture dest, bool alphablend)
        {
            lock (_thislock)
            {
                var textureuv = new Rect(0.0, 0.0, 1.0, 1.0);

                var replacepoly = new CD3DSquarePoly();
                replacepoly.Normalize();

                try
                {
                    SrcTexture.Set(src);

                    CD3D10Wrapper.DoLightHLSLRender(Technique, 2, dest, textureuv, replacepoly, alphablend);
                }
                finally
                {
                    SrcTexture.Set(null);
                }
            }
        }

        /// <summary>
        /// Pass 4 composites layer, bound as the blend texture, with src into dest over the full
        /// quad; _blendlevel is not set, so its last value remains in effect.
        /// </summary>
        public void Render(DesignTexture src, DesignTexture layer, DesignTexture dest)
        {
            lock (_thislock)
            {
                var textureuv = new Rect(0.0, 0.0, 1.0, 1.0);

                var replacepoly = new CD3DSquarePoly();
                replacepoly.Normalize();

                try
                {
                    SrcTexture.Set(src);
                    _blendtexture.Set(layer);

                    CD3D10Wrapper.DoLightHLSLRender(Technique, 4, dest, textureuv, replacepoly, false);
                }
                finally
                {
                    _blendtexture.Set(null);
                    SrcTexture.Set(null);
                }
            }
        }
    }
}
