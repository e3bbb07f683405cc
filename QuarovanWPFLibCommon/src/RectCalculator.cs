/*
 * Rect and Thickness arithmetic; both are value types, so each method changes and returns its own
 * copy of the arguments.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Quarovan.WPFLib.Common
{
    public static class RectCalculator
    {
        public static Thickness Expand(Thickness t1, Thickness t2)
        {
            t1.Top += t2.Top;
            t1.Bottom += t2.Bottom;
            t1.Left += t2.Left;
            t1.Right += t2.Right;

            return t1;
        }

        /// <summary>
        /// Grows rc outward by each side; e.g. (10,10,100,50) with 5 on every side becomes
        /// (5,5,110,60).
        /// </summary>
        public static Rect CalcRect(Rect rc, Thickness t1)
        {
            rc.X -= t1.Left;
            rc.Y -= t1.Top;
            rc.Width += (t1.Left + t1.Right);
            rc.Height += (t1.Top + t1.Bottom);

            return rc;
        }

        public static Rect NormalizeRect(Rect rc)
        {
            rc.Intersect(_normrect);
            return rc;
        }

        /// <summary>
        /// Expresses rcTarget relative to rcBase, which maps to (0,0,1,1); e.g. base
        /// (100,100,200,100) and target (150,120,100,50) give (0.25,0.2,0.5,0.5).
        /// </summary>
        public static Rect CalcRatio(Rect rcBase, Rect rcTarget)
        {
            Rect rc = new Rect();
            rc = rcTarget;
            rc.Offset(-rcBase.Left, -rcBase.Top);
            rc.Scale(1 / rcBase.Width, 1 / rcBase.Height);
            return rc;
        }

        static Rect _normrect = new Rect(0, 0, 1, 1);


    }
}
