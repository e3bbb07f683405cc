// Stand-in for the native engine's Direct2D / DirectWrite / decoder resources: a resource is a
// handle and the values set on it; no geometry, glyph or video frame is made.
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLibCore.View;

namespace Quarovan.WPFLibCore
{
    #region CD2DResource
    public class CD2DResource : IDisposable
    {
        private IntPtr m_resource;

        public IntPtr Resource
        {
            get { return m_resource; }
        }

        /// <summary>
        /// Replaces the held native resource by a new handle to value.
        /// </summary>
        protected void CreateResource(object value)
        {
            NativeHandles.Release(m_resource);
            m_resource = NativeHandles.Add(value);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            NativeHandles.Release(m_resource);
            m_resource = IntPtr.Zero;
        }
    }
    #endregion

    #region CD2DPathGeometry
    /// <summary>
    /// No outline is built, so its length is 0 and GetPoint leaves the getter as it is.
    /// </summary>
    public class CD2DPathGeometry : CD2DResource
    {
        public void CreateArcPath(ArcPathData data)
        {
            CreateResource(data);
        }

        public void CreateLine(Point begin, Point end)
        {
            CreateResource(new Point[] { begin, end });
        }

        public void CreateGeometry(PathGeometryParts[] parts, bool fill)
        {
            CreateResource(parts);
        }

        public double GetLength(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            return 0;
        }

        public void GetPoint(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, double length, double delta, PositionGetter getter)
        {
        }
    }
    #endregion

    #region CD2DFontHandle
    public class CD2DFontHandle : CD2DResource
    {
        public string FontFace { get; set; }
        public string FontStyle { get; set; }
        public int DirectWeight { get; set; } = 400;

        /// <summary>
        /// Metrics of the font, read by WPF from the font file.
        /// </summary>
        public FontInfo Info { get; private set; }

        public void SetDefaultBoldValue()
        {
            DirectWeight = 700;
        }

        public static string GetFontStyle(bool italic)
        {
            return italic ? "Italic" : "Normal";
        }

        public void CreateFontHandle()
        {
            Typeface typeface = new Typeface(
                new FontFamily(FontFace),
                (System.Windows.FontStyle)new FontStyleConverter().ConvertFromInvariantString(FontStyle ?? "Normal"),
                FontWeight.FromOpenTypeWeight(DirectWeight),
                FontStretches.Normal);
            Info = FontInfoManager.GetFontInfo(typeface);
            CreateResource(typeface);
        }
    }
    #endregion

    #region CD2DLetterPathGeometry
    public partial class CD2DLetterPathGeometry
    {
        /// <summary>
        /// No glyph outline is made; the measurements stay as they are.
        /// </summary>
        public void CreateWordGeometry(uint ch, CD2DFontHandle font, bool vertical)
        {
            CreateResource(ch);
        }
    }
    #endregion

    #region CAudioEncodeCollection
    /// <summary>
    /// No audio encoder is installed, so the collection is empty.
    /// </summary>
    public partial class CAudioEncodeCollection
    {
        public uint GetCount()
        {
            return 0;
        }

        public CAudioEncodeElement GetElement(uint index)
        {
            return null;
        }
    }
    #endregion

    #region CD2DVideoHandle
    /// <summary>
    /// Still images are recognised through WPF's decoders (size and format only); video is not
    /// decoded, so a video file does not validate. Frames are blank textures.
    /// </summary>
    public class CD2DVideoHandle : IDisposable
    {
        private Size m_size;
        private string m_format = string.Empty;

        public bool IsImage { get; private set; }

        private bool Open(Func<BitmapDecoder> create)
        {
            try
            {
                BitmapDecoder decoder = create();
                BitmapFrame frame = decoder.Frames[0];
                m_size = new Size(frame.PixelWidth, frame.PixelHeight);
                m_format = decoder.CodecInfo.FriendlyName;
                IsImage = true;
            }
            catch (Exception)
            {
                IsImage = false;
            }
            return IsImage;
        }

        public bool Validate(Uri uri)
        {
            return Open(() => BitmapDecoder.Create(uri, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None));
        }

        public bool Validate(byte[] data, bool imageonly)
        {
            return Open(() => BitmapDecoder.Create(new MemoryStream(data), BitmapCreateOptions.DelayCreation, BitmapCacheOption.OnLoad));
        }

        public bool CacheTryAttachImage(byte[] data)
        {
            return Validate(data, true);
        }

        public void CacheAttach(Uri uri)
        {
            Validate(uri);
        }

        public Size GetSize()
        {
            return m_size;
        }

        public string GetVideoFormat()
        {
            return m_format;
        }

        public long GetDuration()
        {
            return 0;
        }

        public double GetFramerate()
        {
            return 0;
        }

        public DesignTexture RenderingVideoTexture(long time, bool seekmode, bool prerendermode)
        {
            return CreateTexture(m_size);
        }

        private static DesignTexture CreateTexture(Size size)
        {
            DesignTexture texture = new DesignTexture();
            texture.CreateTexture(D3DTextureType.Texture2D, (int)size.Width, (int)size.Height);
            return texture;
        }

        public static DesignTexture AttachTex(Uri uri)
        {
            CD2DVideoHandle handle = new CD2DVideoHandle();
            return handle.Validate(uri) ? CreateTexture(handle.m_size) : null;
        }

        public static DesignTexture AttachTex(byte[] data)
        {
            CD2DVideoHandle handle = new CD2DVideoHandle();
            return handle.Validate(data, true) ? CreateTexture(handle.m_size) : null;
        }

        public static DesignTexture AttachReduce(Uri uri, int width, int height)
        {
            return CreateTexture(new Size(width, height));
        }

        public static DesignTexture AttachReduce(byte[] data, int width, int height)
        {
            return CreateTexture(new Size(width, height));
        }

        public void Dispose()
        {
        }
    }
    #endregion
}
