// Stand-in for the native engine's textures and Direct2D render target: a texture keeps its type
// and size, a render target its size and aspect; no pixels are drawn.
using System;
using System.Windows;
using System.Windows.Media;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLibCore
{
    #region DesignTexture
    public class DesignTexture : IDisposable
    {
        private IntPtr m_texture;
        private D3DTextureType m_type;

        public IntPtr Texture
        {
            get { return m_texture; }
        }

        public D3DTextureType TextureType
        {
            get { return m_type; }
        }

        public D3DTextureBits TextureBits
        {
            get { return D3DTextureBits.UNorm8; }
        }

        public void CreateTexture(D3DTextureType type, int width, int height)
        {
            Release();
            m_type = type;
            m_texture = NativeHandles.Add(new Size(width, height));
        }

        public void CreateFloatingTexture(D3DTextureType type, int width, int height)
        {
            CreateTexture(type, width, height);
        }

        public void CreateCPUAccessableTexture(D3DTextureType type, int width, int height)
        {
            CreateTexture(type, width, height);
        }

        /// <summary>
        /// Shares the texture of another DesignTexture.
        /// </summary>
        public void Attach(D3DTextureType type, IntPtr texture)
        {
            Release();
            m_type = type;
            m_texture = texture;
            NativeHandles.AddRef(texture);
        }

        public Size GetSize()
        {
            object size = NativeHandles.Get(m_texture);
            return size == null ? new Size(0, 0) : (Size)size;
        }

        public byte[] GetImageBits()
        {
            Size size = GetSize();
            return new byte[(int)size.Width * (int)size.Height * 4];
        }

        public void GetImageBits(IntPtr dest, int stride)
        {
        }

        public void Release()
        {
            NativeHandles.Release(m_texture);
            m_texture = IntPtr.Zero;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Release();
        }
    }
    #endregion

    #region DesignTexture1D
    public class DesignTexture1D : IDisposable
    {
        private int m_size;
        private byte[] m_bits;

        public void CreateTexture(D3DTextureType type, int size)
        {
            m_size = size;
        }

        public void CreateCPUAccessableTexture(D3DTextureType type, int size)
        {
            m_size = size;
        }

        public void SetImageBits(byte[] bits)
        {
            m_bits = bits;
        }

        public void Dispose()
        {
            m_bits = null;
        }
    }
    #endregion

    #region CD2DRenderTarget
    public class CD2DRenderTarget : IDisposable
    {
        private IntPtr m_target;
        private Size m_size;
        private int m_aspect;

        public IntPtr TargetTexture
        {
            get { return m_target; }
        }

        public void CreateRenderTarget(DesignTexture texture)
        {
            m_target = texture.Texture;
            m_size = texture.GetSize();
        }

        public Size GetSize()
        {
            return m_size;
        }

        /// <summary>
        /// Width / height of the target, unless SetAspectRatio fixed it (0 = not fixed).
        /// </summary>
        public double GetAspectRatio()
        {
            return m_aspect != 0 ? m_aspect : m_size.Width / m_size.Height;
        }

        public void SetAspectRatio(int aspect)
        {
            m_aspect = aspect;
        }

        /// <summary>
        /// Pixel size of rc drawn with matrix: the unit square spans the whole target.
        /// </summary>
        public Size GetRenderingSize(Rect rc, DesignMatrix4x4 matrix)
        {
            CD3DSquarePoly poly = new CD3DSquarePoly();
            CD3D10Wrapper.CalcD3DSquarePoly(rc, poly, matrix);
            return GetRenderingSize(poly);
        }

        public Size GetRenderingSize3D(Rect rc, DesignMatrix4x4 matrix)
        {
            return GetRenderingSize(rc, matrix);
        }

        public Size GetRenderingSize(CD3DSquarePoly poly)
        {
            CD3DSquarePoly pixel = new CD3DSquarePoly();
            pixel.LTx = poly.LTx * m_size.Width; pixel.LTy = poly.LTy * m_size.Height;
            pixel.LBx = poly.LBx * m_size.Width; pixel.LBy = poly.LBy * m_size.Height;
            pixel.RTx = poly.RTx * m_size.Width; pixel.RTy = poly.RTy * m_size.Height;
            pixel.RBx = poly.RBx * m_size.Width; pixel.RBy = poly.RBy * m_size.Height;
            return PolyCalculator.CalcPolyLength2D(pixel);
        }

        public void FlushRenderTarget() { }

        public void ClearScreen(DesignColor color) { }

        public void FillRect(DesignColor color, Rect rc, DesignMatrix4x4 matrix) { }

        public void DrawTexture(DesignTexture texture, DesignMatrix4x4 matrix, bool alias = false) { }

        public void DrawClipTexture(DesignTexture texture, DesignMatrix4x4 matrix) { }

        public void DrawPoly(DesignTexture target, DesignTexture texture, CD3DSquarePoly poly) { }

        public void DrawPathGeometry(double posx, double posy, double strokeWidth, DesignMatrix4x4 matrix,
            CD2DResource path, CD2DResource facebrush, CD2DResource pathbrush, CD2DPenStyle penstyle = null)
        {
        }

        public CD2DSolidBrush CreateD2DSolidBrush(DesignColor color)
        {
            return new CD2DSolidBrush();
        }

        public CD2DLinearGradientBrush CreateD2DLinearGradientBrush(Point start, Point end, CD2DGradientStop[] stops, DesignMatrix4x4 matrix)
        {
            return new CD2DLinearGradientBrush();
        }

        public CD2DImageBrush CreateImageBrush(DesignTexture texture, TileMode mode, DesignMatrix4x4 matrix)
        {
            return new CD2DImageBrush();
        }

        public void Dispose()
        {
            m_target = IntPtr.Zero;
        }
    }
    #endregion
}
