/*
 * Static sizing helpers that fit, fill or crop content against a layout area while keeping or
 * changing aspect ratios; Rect and Size are value types, so the caller's arguments are never
 * altered. CordinateAspect and CordinateSize take destAspect as a multiplier on the target
 * rectangle's own width/height, while the other methods compare plain sizes, and only CalcDestSize
 * uses the 2048 limit.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Quarovan.WPFLib.Common
{
    /// <summary>
    /// DesignLayout計算用クラス.
    /// </summary>
    public static class DesignLayout 
    {
        /// <summary>
        /// Moves dest's sides in or out around its centre until its effective aspect equals
        /// srcAspect; AspectIgnore, the two WithRect styles and any style not handled below return
        /// dest unchanged. Example: dest 200x100, destAspect 1, srcAspect 1, Auto: aspect 2 &gt; 1
        /// selects PriorityHeight, axb is 0.5, and each side moves in by 50, leaving 100x100.
        /// </summary>
        public static Rect CordinateAspect( StretchStyle style, double srcAspect, double destAspect, System.Windows.Rect dest)
        {
            Rect ret = new Rect();
            ret = dest;
            if (style == StretchStyle.PriorityWidthWithRect ||
                style == StretchStyle.PriorityHeightWithRect ||
                style == StretchStyle.AspectIgnore)
            {
                return ret;
            }

            destAspect *= dest.Width / dest.Height;

            if( style == StretchStyle.Auto )
            {
                style = (destAspect > srcAspect ? StretchStyle.PriorityHeight : StretchStyle.PriorityWidth);
            }
            else if (style == StretchStyle.AutoFill)
            {
                // AutoFill takes the other axis, so axb exceeds 1 and Inflate enlarges dest to
                // cover it; the example above gives 200x200.
                style = (destAspect > srcAspect ? StretchStyle.PriorityWidth : StretchStyle.PriorityHeight);
            }

            if (style == StretchStyle.PriorityHeight)
            {
                double axb = (srcAspect / destAspect); // 0.5..
                double width = (ret.Right - ret.Left);
                width *= (1 - axb) / 2;
                ret.Inflate(-width, 0);
            }
            else if (style == StretchStyle.PriorityWidth)
            {
                double axb = (destAspect / srcAspect);// 0.5..
                double height = (ret.Bottom - ret.Top);
                height *= (1 - axb) / 2;
                ret.Inflate(0, -height);
            }

            return ret;
        }

        /// <summary>
        /// Returns a unit size with one axis cut to the ratio of the two aspects; e.g. dest 200x100
        /// with destaspect 1 and srcaspect 1 gives (1, 0.5).
        /// </summary>
        public static Size CordinateSize(double srcaspect, double destaspect, System.Windows.Rect dest)
        {
            System.Windows.Size ret = new Size(1,1);
            destaspect *= dest.Width / dest.Height;

            if (destaspect > srcaspect)
            {
                ret.Height = srcaspect / destaspect;
            }
            else
            {
                ret.Width = destaspect / srcaspect;
            }
            return ret;
        }

        /// <summary>
        /// Returns szSrc when it is smaller than szDest on either axis; otherwise it finds the
        /// source-aspect size that covers szDest and divides szSrc by the largest whole factor that
        /// keeps the result at least that big.
        /// </summary>
        public static Size CalcFitSize( Size szSrc, Size szDest )
        {
            Size ret = new Size();
            ret = szSrc;

            if( szSrc.Width < szDest.Width || szSrc.Height < szDest.Height )
            {
                return ret;
            }

            double srcaspect  = szSrc.Width / szSrc.Height;
            double destaspect = szDest.Width / szDest.Height;

            if( srcaspect > destaspect )
            {
                ret.Height = szDest.Height;
                ret.Width = ret.Height * srcaspect;
                if( ret.Width > szSrc.Width )
                {
                    ret = szSrc;
                }
            }
            else
            {
                ret.Width = szDest.Width;
                ret.Height = ret.Width / srcaspect;
                if( ret.Height > szSrc.Height )
                {
                    ret = szSrc;
                }
            }

            double mul = szSrc.Width / ret.Width;
            // The factor is szSrc.Width / ret.Width, which is at least 1 here; Floor makes it a
            // whole number so the source is divided in integer steps.
            mul = Math.Floor(mul);
            if( mul < 1 )
            {
                mul = 1;
            }
            // Example: src 1000x500, dest 300x200: aspect 2 > 1.5 gives 400x200, the factor 2.5
            // floors to 2, and the result is 500x250.
            ret.Width = szSrc.Width / mul;
            ret.Height = szSrc.Height / mul;

            return ret;
        }

        /// <summary>
        /// Largest canvas-aspect size inside src, keeping src's height when src is wider and its
        /// width otherwise; e.g. src 400x100 with canvas 200x100 gives 200x100.
        /// </summary>
        public static Size CalcDestSizeBySrc( Size src, Size canvas )
        {
            Size ret = new Size();
            double srcaspect  = src.Width / src.Height;
            double destaspect = canvas.Width / canvas.Height;
            if( srcaspect > destaspect )
            {
                ret.Width = src.Height * destaspect;
                ret.Height = src.Height;
            }
            else
            {
                ret.Width = src.Width;
                ret.Height = src.Width / destaspect;
            }
            return ret;
        }

        /// <summary>
        /// Returns the request when it fits inside src or both its sides stay under 2048; otherwise
        /// keeps its aspect and shrinks it, e.g. request 4000x2000 with src 1000x800 yields
        /// 2048x1024.
        /// </summary>
        public static Size CalcDestSize(Size request, Size src)
        {
            Size ret = new Size();

            if (request.Width < src.Width && request.Height < src.Height)
            {
                ret.Width = request.Width;
                ret.Height = request.Height;
            }
            else if (request.Width < _defaultlimitsize && request.Height < _defaultlimitsize)
            {
                ret.Width = request.Width;
                ret.Height = request.Height;
            }
            else
            {
                double aspectdest = request.Width / request.Height;

                // 大きい物を持ってきている場合は元サイズ制限はしない
                if (src.Width > _defaultlimitsize || src.Height > _defaultlimitsize)
                {
                    double aspectsrc = src.Width / src.Height;
                    // Largest request-aspect size inside src, touching src on one axis.
                    if (aspectdest > aspectsrc)
                    {
                        ret.Width = src.Width;
                        ret.Height = ret.Width / aspectdest;
                    }
                    else
                    {
                        ret.Height = src.Height;
                        ret.Width = ret.Height * aspectdest;
                    }
                }
                    // 大きい物を持ってくる場合は制限をする
                else
                {
                    if (aspectdest > 1)
                    {
                        ret.Width = _defaultlimitsize;
                        ret.Height = ret.Width / aspectdest;
                    }
                    else
                    {
                        ret.Height = _defaultlimitsize;
                        ret.Width = ret.Height * aspectdest;
                    }
                }


            }

            return ret;
        }

        /// <summary>
        /// Scales keep up at its own aspect until it reaches dest on the axis where keep is
        /// relatively shorter, so the result covers dest; it never shrinks keep. Example: keep
        /// 200x100, dest 300x300 gives 600x300.
        /// </summary>
        public static Size AdjustRenderingSize( Size keep, Size dest )
        {
            Size ret = new Size();
            double aspectkeep = keep.Width / keep.Height;
            double aspectdest = dest.Width / dest.Height;
            if( aspectkeep > aspectdest )
            {
                if( dest.Height > keep.Height )
                {
                    ret.Height = dest.Height;
                    ret.Width = ret.Height * aspectkeep;
                }
                else 
                {
                    ret = keep;
                }
            }
            else
            {
                if( dest.Width > keep.Width )
                {
                    ret.Width = dest.Width;
                    ret.Height = ret.Width / aspectkeep;
                }
                else 
                {
                    ret = keep;
                }
            }
            return ret;
        }

        static readonly double _defaultlimitsize = 2048;

    }
}
