/*
 * Converts design-side values into native Direct2D and DirectX structures and copies 32-bit pixel
 * buffers with a quarter-turn rotation. The cap and join mappers feed the stroke-style converter,
 * which fills one native stroke description from a pen style. Methods that take a destination
 * pointer write straight into caller-supplied memory, which must stay valid for the call.
 */
using System;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLibCore;

internal static unsafe class RenderHelpers
{
    /// <summary>
    /// Each double element is narrowed to float, so precision beyond single precision is lost;
    /// element MTrc goes to _rc.
    /// </summary>
    internal static void ToXMFloat4x4(DirectX.XMFLOAT4X4* d, DesignMatrix4x4 o)
    {
        d->_11 = (float)o.MT11;
        d->_12 = (float)o.MT12;
        d->_13 = (float)o.MT13;
        d->_14 = (float)o.MT14;
        d->_21 = (float)o.MT21;
        d->_22 = (float)o.MT22;
        d->_23 = (float)o.MT23;
        d->_24 = (float)o.MT24;
        d->_31 = (float)o.MT31;
        d->_32 = (float)o.MT32;
        d->_33 = (float)o.MT33;
        d->_34 = (float)o.MT34;
        d->_41 = (float)o.MT41;
        d->_42 = (float)o.MT42;
        d->_43 = (float)o.MT43;
        d->_44 = (float)o.MT44;
    }

    /// <summary>
    /// The x difference is scaled by width and both y and z by height before the Euclidean length
    /// is taken; a.x−b.x=0.5 with width 200 and other differences 0 gives 100.
    /// </summary>
    internal static double ScaledDistance(DirectX.XMFLOAT3* a, DirectX.XMFLOAT3* b, double width, double height)
    {
        double dx = ((double)a->x - (double)b->x) * width;
        double dy = ((double)a->y - (double)b->y) * height;
        double dz = ((double)a->z - (double)b->z) * height;
        return Math.Sqrt(dz * dz + dx * dx + dy * dy);
    }

    internal static byte[] GetUrlContents(char* url)
    {
        // new string(char*) reads up to the first null character, so url must be null-terminated.
        return UriHelper.GetContents(new string(url));
    }

    internal static D2D1_CAP_STYLE ToCapStyle(Enum cap)
    {
        // Equals on a boxed enum matches only the same enum type and value, so values of another
        // enum type, like unmatched caps, fall through to flat.
        if (cap.Equals(StrokeLineCap.Flat))
        {
            return D2D1_CAP_STYLE.D2D1_CAP_STYLE_FLAT;
        }
        if (cap.Equals(StrokeLineCap.Round))
        {
            return D2D1_CAP_STYLE.D2D1_CAP_STYLE_ROUND;
        }
        if (cap.Equals(StrokeLineCap.Square))
        {
            return D2D1_CAP_STYLE.D2D1_CAP_STYLE_SQUARE;
        }
        return cap.Equals(StrokeLineCap.Triangle)
            ? D2D1_CAP_STYLE.D2D1_CAP_STYLE_TRIANGLE
            : D2D1_CAP_STYLE.D2D1_CAP_STYLE_FLAT;
    }

    internal static D2D1_LINE_JOIN ToLineJoin(Enum join)
    {
        // Any unmatched value, including one of another enum type, maps to miter.
        if (join.Equals(StrokeLineJoin.Miter))
        {
            return D2D1_LINE_JOIN.D2D1_LINE_JOIN_MITER;
        }
        if (join.Equals(StrokeLineJoin.Bevel))
        {
            return D2D1_LINE_JOIN.D2D1_LINE_JOIN_BEVEL;
        }
        return join.Equals(StrokeLineJoin.Round)
            ? D2D1_LINE_JOIN.D2D1_LINE_JOIN_ROUND
            : D2D1_LINE_JOIN.D2D1_LINE_JOIN_MITER;
    }

    internal static void ToStrokeStyleProperties(D2D1_STROKE_STYLE_PROPERTIES* dest, CD2DPenStyle style)
    {
        dest->dashOffset = (float)style.DashOffset;
        dest->miterLimit = (float)style.MiterLimit;
        // Only the dash style is chosen here; the dash lengths themselves are not written to dest.
        if (style.DashArray.Length == 0)
        {
            dest->dashStyle = D2D1_DASH_STYLE.D2D1_DASH_STYLE_SOLID;
        }
        else
        {
            dest->dashStyle = D2D1_DASH_STYLE.D2D1_DASH_STYLE_CUSTOM;
        }
        dest->startCap = ToCapStyle(style.StartLineCap);
        dest->endCap = ToCapStyle(style.EndLineCap);
        dest->dashCap = ToCapStyle(style.DashCap);
        dest->lineJoin = ToLineJoin(style.LineJoin);
    }

    // Each source row of sy 32-bit pixels becomes a destination column, filled from the bottom row upwards.
    internal static void CopyRotatedCounterClockwise(byte* src, uint pitch, byte* dest, uint stride, int sx, int sy)
    {
        // Starts at the first pixel of the last destination row and moves one row up per pixel;
        // with sx=2, sy=3, source row 0 pixel 0 lands in destination row 2, column 0.
        byte* column = (sy - 1) * (int)stride + dest;
        for (int x = 0; x < sx; x++)
        {
            byte* s = src;
            byte* d = column;
            for (int y = 0; y < sy; y++)
            {
                d[0] = s[0];
                d[1] = s[1];
                d[2] = s[2];
                d[3] = s[3];
                s += 4;
                d -= (int)stride;
            }
            column += 4;
            src += (int)pitch;
        }
    }

    // Each source row of sy 32-bit pixels becomes a destination column, starting from the rightmost column.
    internal static void CopyRotatedClockwise(byte* src, uint pitch, byte* dest, uint stride, int sx, int sy)
    {
        // Starts at the last 4-byte pixel of destination row 0, so later source rows fill columns
        // further left; destination needs sy rows of at least sx*4 bytes.
        byte* column = sx * 4 + dest - 4;
        for (int x = 0; x < sx; x++)
        {
            byte* s = src;
            byte* d = column;
            for (int y = 0; y < sy; y++)
            {
                d[0] = s[0];
                d[1] = s[1];
                d[2] = s[2];
                d[3] = s[3];
                s += 4;
                d += (int)stride;
            }
            column -= 4;
            src += (int)pitch;
        }
    }
}
