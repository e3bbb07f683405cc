/*
 * Limits the longer side of a size to max while keeping its aspect; e.g. 3000x1500 with max 1000
 * becomes 1000x500, and a square takes the height branch.
 */
using System.Windows;

namespace Quarovan.WPFLib.Common
{
    public static class SizeCalculator
    {
        public static Size AdjustSize(Size sz, double max)
        {
            Size ret = new Size();
            ret = sz;
            if (ret.Width > ret.Height)
            {
                if (ret.Width > max)
                {
                    ret.Height *= max / ret.Width;
                    ret.Width = max;
                }
            }
            else
            {
                if (ret.Height > max)
                {
                    ret.Width *= max / ret.Height;
                    ret.Height = max;
                }
            }
            return ret;
        }

    }
}
