/*
 * Validates image or video source strings with a CD2DVideoHandle and, on success, publishes the
 * media's size, duration, framerate and format through dependency properties. A source first has
 * its option part split off by PathSupport.GetOptionString. A leading '*' then selects a system
 * resource that is read into memory and validated as bytes; any other value is resolved to a full
 * path and validated through a URI. The instance IsValid keeps the last successful handle in
 * _videohandle, CreateThumb renders frames from it and Dispose releases it. The static IsValid and
 * CheckValid repeat the check without keeping anything, and CheckValid also says why a check
 * failed.
 */
namespace Quarovan.WPFLib.Control.PhotoMovie
{
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using static Quarovan.WPFLib.Control.BasicChildControlBase;

public class ImageValidator : ValidateControlBase
{
    #region DependencyProperty
    public static readonly DependencyProperty SourceProperty =
        DependencyProperty.Register("Source", typeof(string), typeof(ImageValidator), new PropertyMetadata());
    public static readonly DependencyProperty SourceDurationProperty =
        DependencyProperty.Register("SourceDuration", typeof(long), typeof(ImageValidator), new PropertyMetadata(0L));
    public static readonly DependencyProperty SourceWidthProperty =
        DependencyProperty.Register("SourceWidth", typeof(double), typeof(ImageValidator), new PropertyMetadata(0.0));
    public static readonly DependencyProperty SourceHeightProperty =
        DependencyProperty.Register("SourceHeight", typeof(double), typeof(ImageValidator), new PropertyMetadata(0.0));
    public static readonly DependencyProperty SourceFormatProperty =
        DependencyProperty.Register("SourceFormat", typeof(string), typeof(ImageValidator), new PropertyMetadata(string.Empty));
    public static readonly DependencyProperty SourceFramerateProperty =
        DependencyProperty.Register("SourceFramerate", typeof(double), typeof(ImageValidator), new PropertyMetadata(0.0));
    #endregion

    #region property
        public string Source
    {
        get { return (string)GetValue(SourceProperty); }
        set { SetValue(SourceProperty, value); }
    }
    public long SourceDuration
    {
        get { return (long)GetValue(SourceDurationProperty); }
        set { SetValue(SourceDurationProperty, value); }
    }
    public double SourceWidth
    {
        get { return (double)GetValue(SourceWidthProperty); }
        set { SetValue(SourceWidthProperty, value); }
    }
    public double SourceHeight
    {
        get { return (double)GetValue(SourceHeightProperty); }
        set { SetValue(SourceHeightProperty, value); }
    }
    public string SourceFormat
    {
        get { return (string)GetValue(SourceFormatProperty); }
        set { SetValue(SourceFormatProperty, value); }
    }
    public double SourceFramerate
    {
        get { return (double)GetValue(SourceFramerateProperty); }
        set { SetValue(SourceFramerateProperty, value); }
    }
    #endregion

    /// <summary>
    /// Handle from the most recent successful instance IsValid, owned by this control. It is
    /// replaced on each success and released in Dispose; while it is null, CreateThumb returns
    /// null.
    /// </summary>
    CD2DVideoHandle _videohandle = null;

    public ImageValidator()
    {
    }
    /// <summary>
    /// The base class is disposed first, then the stored handle, which is nulled so a second
    /// Dispose does nothing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
        {
            if (_videohandle != null)
            {
                _videohandle.Dispose();
                _videohandle = null;
            }
        }
    }
    /// <summary>
    /// Source is bound one way, and duration, width and height are bound two-way so the values
    /// measured in IsValid reach the bound object; SourceFormat and SourceFramerate are only set
    /// locally.
    /// </summary>
    protected override void DataBinding(object source)
    {
        DoBind(this, SourceProperty, source);
        DoBindTwoWay(this, SourceDurationProperty, source);
        DoBindTwoWay(this, SourceWidthProperty, source);
        DoBindTwoWay(this, SourceHeightProperty, source);
    }
    /// <summary>
    /// A null or empty Source counts as valid and resets every reported property to zero or empty
    /// instead of opening anything.
    /// </summary>
    public override bool IsValid()
    {
        if (!string.IsNullOrEmpty(Source))
        {
            CD2DVideoHandle imagehandle = new CD2DVideoHandle();
            try
            {
                string inner;
                // Only target, the source without its option part, decides where the data is
                // loaded from.
                string target = PathSupport.GetOptionString(Source, out inner);
                bool valid;
                // A '*' prefix names a system resource by the rest of the string, so "*abc" loads
                // resource "abc"; a missing resource makes the check fail at once.
                if (target[0] == '*')
                {
                    Stream stream = ObjectCreator.GetSystemResource(target.Substring(1));
                    if (stream == null)
                    {
                        return false;
                    }
                    else
                    {
                        // The whole stream is read into a buffer sized from its Length and then
                        // validated from memory.
                        byte[] read = new byte[stream.Length];
                        stream.Read(read, 0, (int)stream.Length);
                        valid = imagehandle.Validate(read, true);
                    }
                }
                else
                {
                    string fullpath = PathSupport.GetFullPath(target);
                    valid = imagehandle.Validate(UriHelper.CreateUri(fullpath));
                }
                if (!valid)
                {
                    return false;
                }
                // The properties are written only after validation has succeeded, so a failed
                // check leaves the values from the last success in place.
                Size imagesize = imagehandle.GetSize();
                SourceWidth = imagesize.Width;
                SourceHeight = imagesize.Height;
                SourceDuration = imagehandle.GetDuration();
                SourceFramerate = imagehandle.GetFramerate();
                SourceFormat = imagehandle.GetVideoFormat();
                // Ownership moves to the field: the old handle is disposed, the new one is stored,
                // and the local is nulled so the finally block will not dispose it.
                if (_videohandle != null)
                {
                    _videohandle.Dispose();
                }
                _videohandle = imagehandle;
                imagehandle = null;
            }
            catch (CommonException)
            {
                return false;
            }
            finally
            {
                // On every failure path, including the early returns, the handle is still held by
                // the local and is disposed here.
                if (imagehandle != null)
                {
                    imagehandle.Dispose();
                }
            }
        }
        else
        {
            SourceDuration = 0;
            SourceWidth = 0;
            SourceHeight = 0;
            SourceFramerate = 0;
            SourceFormat = string.Empty;
        }
        return true;
    }
    /// <summary>
    /// Same resolution as the instance check, but the handle is always disposed and no property is
    /// set; a null or empty source returns true.
    /// </summary>
    public static bool IsValid(string source)
    {
        if (!string.IsNullOrEmpty(source))
        {
            string inner;
            source = PathSupport.GetOptionString(source, out inner);
            CD2DVideoHandle imagehandle = new CD2DVideoHandle();
            try
            {
                if (source[0] == '*')
                {
                    Stream stream = ObjectCreator.GetSystemResource(source.Substring(1));
                    if (stream == null)
                    {
                        return false;
                    }
                    else
                    {
                        byte[] read = new byte[stream.Length];
                        stream.Read(read, 0, (int)stream.Length);
                        if (!imagehandle.Validate(read, true))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    string fullpath = PathSupport.GetFullPath(source);
                    if (!imagehandle.Validate(UriHelper.CreateUri(fullpath)))
                    {
                        return false;
                    }
                }
            }
            catch (CommonException)
            {
                return false;
            }
            finally
            {
                imagehandle.Dispose();
            }
        }
        return true;

    }
    /// <summary>
    /// Empty input gives Success. A '*' resource that cannot be found gives TargetNotExist. A
    /// failed Validate or a CommonException gives TargetFormatError.
    /// </summary>
    public static ValidationError CheckValid(string source)
    {
        if (!string.IsNullOrEmpty(source))
        {
            string inner;
            source = PathSupport.GetOptionString(source, out inner);
            CD2DVideoHandle imagehandle = new CD2DVideoHandle();
            try
            {
                if (source[0] == '*')
                {
                    Stream stream = ObjectCreator.GetSystemResource(source.Substring(1));
                    if (stream == null)
                    {
                        return ValidationError.TargetNotExist;
                    }
                    else
                    {
                        byte[] read = new byte[stream.Length];
                        stream.Read(read, 0, (int)stream.Length);
                        if (!imagehandle.Validate(read, true))
                        {
                            return ValidationError.TargetFormatError;
                        }
                    }
                }
                else
                {
                    string fullpath = PathSupport.GetFullPath(source);
                    if (!imagehandle.Validate(UriHelper.CreateUri(fullpath)))
                    {
                        return ValidationError.TargetFormatError;
                    }
                }
            }
            catch (CommonException)
            {
                return ValidationError.TargetFormatError;
            }
            finally
            {
                imagehandle.Dispose();
            }
        }
        return ValidationError.Success;
    }

    /// <summary>
    /// Uses time 0 as the frame to render.
    /// </summary>
    public BitmapSource CreateThumb(int longedgesize)
    {
        return CreateThumb(longedgesize, 0);
    }
    /// <summary>
    /// Renders the frame at time from the stored handle into a GPU texture and copies it to a
    /// CPU-accessible texture. It then takes a nearest-neighbour sample so the long edge equals
    /// longedgesize. Returns null when there is no handle or no texture was rendered.
    /// </summary>
    public BitmapSource CreateThumb(int longedgesize, long time)
    {
        if (_videohandle == null)
        {
            return null;
        }
        DesignTexture gputexture2 = null;
        DesignTexture cputexture = new DesignTexture();
        BitmapSource image = null;
        try
        {
            gputexture2 = _videohandle.RenderingVideoTexture(time, true, true);
            if (gputexture2 == null)
            {
                return null;
            }
            // This is the size of the rendered texture, which sets the sampling range; the aspect
            // of the thumbnail comes from the handle's GetSize below.
            Size sharedsize = gputexture2.GetSize();
            int width = (int)sharedsize.Width;
            int height = (int)sharedsize.Height;

            cputexture.CreateCPUAccessableTexture(D3DTextureType.ColorF16, width, height);

            CD3D10Wrapper.CopyTexture(cputexture, gputexture2);

            byte[] original = cputexture.GetImageBits();
            int thumbwidth = longedgesize;
            int thumbheight = longedgesize;
            Size imagesize = _videohandle.GetSize();
            // The short edge is scaled by the aspect ratio. For example, with 1920x1080 media and
            // longedgesize 160, thumbheight becomes 160*1080/1920 = 90 and thumbwidth stays 160.
            // Square or portrait media scale the width instead.
            if ((int)imagesize.Width > (int)imagesize.Height)
            {
                thumbheight = thumbheight * (int)imagesize.Height / (int)imagesize.Width;
            }
            else
            {
                thumbwidth = thumbwidth * (int)imagesize.Width / (int)imagesize.Height;
            }
            // Both pitches assume 4 bytes per pixel and rows packed with no padding.
            int original_pitch = width * 4;
            int thumb_pitch = thumbwidth * 4;
            byte[] converted = new byte[thumb_pitch * thumbheight];//B8G8R8A8 color_precision
            int thumb_counter = 0;
            for (int y = 0; y < thumbheight; ++y)
            {
                // Thumbnail row y maps to source row (height-1)*y/(thumbheight-1), so the first
                // and last rows line up with the source edges. For example, with height 1080 and
                // thumbheight 90, y = 89 maps to row 1079; the row is then multiplied by the pitch
                // to get a byte offset.
                int scale_y = ((height - 1) * y / (thumbheight - 1)) * original_pitch;
                for (int x = 0; x < thumbwidth; ++x)
                {
                    // Columns map the same way, at 4 bytes per pixel.
                    int scale_x = scale_y + ((width - 1) * x / (thumbwidth - 1)) * 4;
                    // The four bytes of the chosen pixel are copied unchanged, in the texture's
                    // byte order.
                    converted[thumb_counter++] = original[scale_x++];
                    converted[thumb_counter++] = original[scale_x++];
                    converted[thumb_counter++] = original[scale_x++];
                    converted[thumb_counter++] = original[scale_x];
                }
            }
            // The result is a 96 DPI Bgra32 bitmap whose stride is thumb_pitch.
            image = BitmapSource.Create(thumbwidth, thumbheight, 96, 96,
                System.Windows.Media.PixelFormats.Bgra32, null, converted, thumb_pitch);
        }
        finally
        {
            // The GPU texture is disposed only if rendering returned one, while the CPU texture is
            // always disposed, whether the method returns or throws.
            if (gputexture2 != null)
            {
                gputexture2.Dispose();
            }
            cputexture.Dispose();
        }
        return image;
    }
}
}
