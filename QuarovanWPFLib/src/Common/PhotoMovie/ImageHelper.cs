/*
 * Produces a texture sized for drawing a source texture under a given transform. ReduceTexture
 * measures how large a unit rectangle renders under the matrix and compares that with the source
 * size. Only when the source is more than twice as large on both axes does it render a smaller
 * copy through a shared ExpandReducePixelShader. In every other case the result just attaches the
 * source's texture.
 */
using System;
using System.Linq;
using Quarovan.WPFLib.Common;
using System.Windows;
using Quarovan.WPFLib.Effect;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Common.PhotoMovie
{
    public static class ImageHelper
    {
        /// <summary>
        /// シェーダ
        /// </summary>
        private static ExpandReducePixelShader _reduceshader = null;
        /// <summary>
        /// 処理される最低数値
        /// </summary>
        private static double _minimamsize = 4;

        public static DesignTexture ReduceTexture(CD2DRenderTarget rendertarget,
            DesignMatrix4x4 mat,DesignTexture src)
        {
            if (rendertarget == null)
            {
                throw new PhotoMovieException(BasicErrorCode.通常の引数でnullが指定された, "rendertarget", typeof(ImageHelper));
            }
            if (mat == null)
            {
                throw new PhotoMovieException(BasicErrorCode.通常の引数でnullが指定された, "mat", typeof(ImageHelper));
            }
            if (src == null)
            {
                throw new PhotoMovieException(BasicErrorCode.通常の引数でnullが指定された, "src", typeof(ImageHelper));
            }

            var ret = new DesignTexture();
            Size ssize = src.GetSize();
            Size dsize = rendertarget.GetRenderingSize(
                new Rect(0, 0, 1, 1), mat);
            // Clamping to _minimamsize keeps both rates finite when the rendered size is zero or
            // tiny.
            dsize.Width = Math.Max(dsize.Width, _minimamsize);
            dsize.Height = Math.Max(dsize.Height, _minimamsize);
            double widthrate = ssize.Width / dsize.Width;
            double heightrate = ssize.Height / dsize.Height;
            if (widthrate > 2 && heightrate > 2)
            {
                if (_reduceshader == null)
                {
                    // Created on first need and kept for all later calls.
                    _reduceshader = ExpandReducePixelShader.Create();
                }

                Size wsize = new Size();
                wsize = ssize;
                // Each rate is halved and rounded up, so the copy stays about twice the rendered
                // size. For example, a 1000x800 source drawn at 200x100 gives rates 5 and 8, then
                // 3 and 4, and a 333x200 target after the int cast.
                widthrate = Math.Ceiling(widthrate / 2);
                heightrate = Math.Ceiling(heightrate / 2);
                wsize.Width /= widthrate;
                wsize.Height /= heightrate;

                var poly = new CD3DSquarePoly();
                poly.Normalize();
                ret.CreateTexture(D3DTextureType.RenderTexture,
                    (int)wsize.Width, (int)wsize.Height);
                _reduceshader.RenderReduce(src, ret, poly,false);
            }
            else if (widthrate <= 1 && heightrate <= 1)
            {
                // 特に縮小をしない
                //軽くするために情報を残さないつくりにする
                //
                ret.Attach(src.TextureType,src.Texture);
            }
            else 
            {
                // 特に縮小をしない
                //
                ret.Attach(src.TextureType, src.Texture);
            }
            return (ret);
        }
    }
}
