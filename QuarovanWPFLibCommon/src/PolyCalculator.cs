/*
 * Geometry on CD3DSquarePoly, a quadrilateral stored as four corners LT, LB, RT and RB with x, y
 * and z each. SetPolyRect places it flat at z = 0, Offset, Scale and Mul move its corners in
 * place, and CalcPolyLength2D measures its edges in the XY plane without changing it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Quarovan.WPFLib.Common
{
    public static class PolyCalculator
    {
        public static void Offset( CD3DSquarePoly poly, double x, double y, double z )
        {
            poly.LTx += x; poly.LTy += y; poly.LTz += z;
            poly.LBx += x; poly.LBy += y; poly.LBz += z;
            poly.RTx += x; poly.RTy += y; poly.RTz += z;
            poly.RBx += x; poly.RBy += y; poly.RBz += z;
        }

        /// <summary>
        /// Scales about the origin, not the polygon's centre, so an offset polygon also moves; e.g.
        /// LTx 10 with x = 2 becomes 20.
        /// </summary>
        public static void Scale(CD3DSquarePoly poly, double x, double y, double z)
        {
            poly.LTx *= x; poly.LTy *= y; poly.LTz *= z;
            poly.LBx *= x; poly.LBy *= y; poly.LBz *= z;
            poly.RTx *= x; poly.RTy *= y; poly.RTz *= z;
            poly.RBx *= x; poly.RBy *= y; poly.RBz *= z;
        }

        public static void SetPolyRect(CD3DSquarePoly poly, Rect rc)
        {
            poly.LTx = poly.LBx = rc.Left;
            poly.LTy = poly.RTy = rc.Top;
            poly.RTx = poly.RBx = rc.Right;
            poly.LBy = poly.RBy = rc.Bottom;
            poly.LTz = poly.LBz = poly.RTz = poly.RBz = 0;
        }
        
        /// <summary>
        /// Width is the longer of the top and bottom edges and height the longer of the left and
        /// right edges, ignoring z; e.g. a trapezoid with top 4 and bottom 2 reports width 4.
        /// </summary>
        public static Size CalcPolyLength2D( CD3DSquarePoly poly )
        {
            Size ret = new Size(0, 0);
            double d1 = 0;
            double d2 = 0;
            d1 = Math.Pow(poly.LTx - poly.RTx, 2) + Math.Pow(poly.LTy - poly.RTy, 2);
            d2 = Math.Pow(poly.LBx - poly.RBx, 2) + Math.Pow(poly.LBy - poly.RBy, 2);
            ret.Width = Math.Sqrt(Math.Max(d1, d2));
            d1 = Math.Pow(poly.LTx - poly.LBx, 2) + Math.Pow(poly.LTy - poly.LBy, 2);
            d2 = Math.Pow(poly.RTx - poly.RBx, 2) + Math.Pow(poly.RTy - poly.RBy, 2);
            ret.Height = Math.Sqrt(Math.Max(d1, d2));
            return ret;
        }

        /// <summary>
        /// Y differences are divided by the aspect of aspectbase before measuring and the height is
        /// multiplied back, so axis-aligned edges match the plain overload; e.g. aspect 2 and a
        /// left edge from (0,0) to (0,3) give 1.5 × 2 = 3.
        /// </summary>
        public static Size CalcPolyLength2D( CD3DSquarePoly poly, Size aspectbase )
        {
            double aspect = aspectbase.Width / aspectbase.Height;
            Size ret = new Size(0, 0);
            double d1 = 0;
            double d2 = 0;
            d1 = Math.Pow(poly.LTx - poly.RTx, 2) + Math.Pow((poly.LTy - poly.RTy) / aspect, 2);
            d2 = Math.Pow(poly.LBx - poly.RBx, 2) + Math.Pow((poly.LBy - poly.RBy) / aspect, 2);
            ret.Width = Math.Sqrt(Math.Max(d1, d2));
            d1 = Math.Pow(poly.LTx - poly.LBx, 2) + Math.Pow((poly.LTy - poly.LBy) / aspect, 2);
            d2 = Math.Pow(poly.RTx - poly.RBx, 2) + Math.Pow((poly.RTy - poly.RBy) / aspect, 2);
            ret.Height = Math.Sqrt(Math.Max(d1, d2)) * aspect;
            return ret;
        }

        /// <summary>
        /// Each corner goes through MatrixCalculator.Mul for Design3DPoint, reusing one scratch
        /// point for all four.
        /// </summary>
        public static void Mul( CD3DSquarePoly poly, DesignMatrix4x4 mat )
        {
            Design3DPoint cp = new Design3DPoint();
            cp.PosX = poly.LTx; cp.PosY = poly.LTy; cp.PosZ = poly.LTz;
            MatrixCalculator.Mul(cp, mat);
            poly.LTx = cp.PosX; poly.LTy = cp.PosY; poly.LTz = cp.PosZ;

            cp.PosX = poly.LBx; cp.PosY = poly.LBy; cp.PosZ = poly.LBz;
            MatrixCalculator.Mul(cp, mat);
            poly.LBx = cp.PosX; poly.LBy = cp.PosY; poly.LBz = cp.PosZ;

            cp.PosX = poly.RTx; cp.PosY = poly.RTy; cp.PosZ = poly.RTz;
            MatrixCalculator.Mul(cp, mat);
            poly.RTx = cp.PosX; poly.RTy = cp.PosY; poly.RTz = cp.PosZ;

            cp.PosX = poly.RBx; cp.PosY = poly.RBy; cp.PosZ = poly.RBz;
            MatrixCalculator.Mul(cp, mat);
            poly.RBx = cp.PosX; poly.RBy = cp.PosY; poly.RBz = cp.PosZ;
        }
    }
}
