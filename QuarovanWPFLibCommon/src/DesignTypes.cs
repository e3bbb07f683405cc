/*
 * Plain data types for 3D design work: a 4x4 row-vector matrix, a point, an RGBA color and a
 * four-corner quad. The matrix starts as the identity and hands its arithmetic to
 * MatrixCalculator, and the quad hands corner setup to PolyCalculator, each passing itself in. The
 * static factory properties build a new object on every read, so a caller may change what it gets
 * without touching anyone else's copy. The quad's two tests work in X and Y only and ignore Z.
 */
using System;
using System.Windows;

namespace Quarovan.WPFLib.Common
{
    // ---------------------------------------------------------------------
    /// <summary>
    /// 4x4行列(行ベクトル形式)。newした時点で単位行列
    /// </summary>
    public class DesignMatrix4x4
    {
        /// <summary>
        /// Only the four diagonal entries start at 1 and the other twelve default to 0, which is
        /// what makes a fresh matrix the identity.
        /// </summary>
        public double MT11 { get; set; } = 1;
        public double MT12 { get; set; }
        public double MT13 { get; set; }
        public double MT14 { get; set; }
        public double MT21 { get; set; }
        public double MT22 { get; set; } = 1;
        public double MT23 { get; set; }
        public double MT24 { get; set; }
        public double MT31 { get; set; }
        public double MT32 { get; set; }
        public double MT33 { get; set; } = 1;
        public double MT34 { get; set; }
        public double MT41 { get; set; }
        public double MT42 { get; set; }
        public double MT43 { get; set; }
        public double MT44 { get; set; } = 1;

        /// <summary>
        /// 単位行列(毎回新しいインスタンス)
        /// </summary>
        public static DesignMatrix4x4 Normalize
        {
            get { return new DesignMatrix4x4(); }
        }

        /// <summary>
        /// Copies all sixteen entries one by one, so later changes to src do not reach this matrix;
        /// a null src throws NullReferenceException.
        /// </summary>
        public void Copy(DesignMatrix4x4 src)
        {
            MT11 = src.MT11; MT12 = src.MT12; MT13 = src.MT13; MT14 = src.MT14;
            MT21 = src.MT21; MT22 = src.MT22; MT23 = src.MT23; MT24 = src.MT24;
            MT31 = src.MT31; MT32 = src.MT32; MT33 = src.MT33; MT34 = src.MT34;
            MT41 = src.MT41; MT42 = src.MT42; MT43 = src.MT43; MT44 = src.MT44;
        }

        /// <summary>
        /// Mul, MatrixTranslation and MatrixScaling do no arithmetic here: each passes this matrix
        /// as the first argument to the MatrixCalculator method of the same name.
        /// </summary>
        public void Mul(DesignMatrix4x4 src)
        {
            MatrixCalculator.Mul(this, src);
        }

        public void MatrixTranslation(double x, double y, double z)
        {
            MatrixCalculator.MatrixTranslation(this, x, y, z);
        }

        public void MatrixScaling(double x, double y, double z)
        {
            MatrixCalculator.MatrixScaling(this, x, y, z);
        }
    }

    // ---------------------------------------------------------------------
    /// <summary>
    /// 3D座標
    /// </summary>
    public class Design3DPoint
    {
        public double PosX { get; set; }
        public double PosY { get; set; }
        public double PosZ { get; set; }
    }

    // ---------------------------------------------------------------------
    /// <summary>
    /// 色(各要素 0..1)
    /// </summary>
    public class DesignColor
    {
        [Converter(typeof(DoubleConverter))]
        public double Red { get; set; }
        [Converter(typeof(DoubleConverter))]
        public double Green { get; set; }
        [Converter(typeof(DoubleConverter))]
        public double Blue { get; set; }
        [Converter(typeof(DoubleConverter))]
        public double Alpha { get; set; }

        /// <summary>
        /// Red, green and blue stay 0 and only Alpha is 1, giving opaque black; Blank leaves Alpha
        /// at 0 too, so it is fully transparent.
        /// </summary>
        public static DesignColor Black
        {
            get { return new DesignColor() { Alpha = 1 }; }
        }

        /// <summary>透明</summary>
        public static DesignColor Blank
        {
            get { return new DesignColor(); }
        }
    }

    // ---------------------------------------------------------------------
    /// <summary>
    /// 四角形ポリゴン(LT, LB, RT, RBの4頂点)
    /// </summary>
    public class CD3DSquarePoly
    {
        public double LTx { get; set; }
        public double LTy { get; set; }
        public double LTz { get; set; }
        public double LBx { get; set; }
        public double LBy { get; set; }
        public double LBz { get; set; }
        public double RTx { get; set; }
        public double RTy { get; set; }
        public double RTz { get; set; }
        public double RBx { get; set; }
        public double RBy { get; set; }
        public double RBz { get; set; }

        /// <summary>
        /// (0,0)-(1,1)の正規ポリゴンにする
        /// </summary>
        public void Normalize()
        {
            PolyCalculator.SetPolyRect(this, new Rect(0, 0, 1, 1));
        }

        /// <summary>
        /// 点がポリゴン(LT→RT→RB→LB)の内側にあるか
        /// </summary>
        public bool IsInPoly(Point pt)
        {
            // The corners go in order around the quad (LT, RT, RB, LB), so neighbouring entries
            // form its edges; swapping RB and LB would make a crossed shape and change the answer.
            double[] xs = { LTx, RTx, RBx, LBx };
            double[] ys = { LTy, RTy, RBy, LBy };
            bool inside = false;
            // This is an even-odd ray cast: j trails i, starting at 3, so the first edge is LB to
            // LT, and each edge that a rightward ray from pt crosses flips inside. With LT(0,0),
            // RT(1,0), RB(1,1), LB(0,1) and pt (0.5,0.5), LB to LT meets the ray line at x 0, to
            // the left. RT to RB meets it at x 1, to the right, so there is one flip and the
            // result is true.
            for (int i = 0, j = 3; i < 4; j = i++)
            {
                // The first test needs one end strictly above pt.Y and the other not. That also
                // skips horizontal edges, so ys[j] - ys[i] is never 0 in the division.
                if ((ys[i] > pt.Y) != (ys[j] > pt.Y) &&
                    pt.X < (xs[j] - xs[i]) * (pt.Y - ys[i]) / (ys[j] - ys[i]) + xs[i])
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// ポリゴンの外接矩形が指定矩形と重なるか
        /// </summary>
        public bool IsPolyInRect(Rect rc)
        {
            // Builds the axis-aligned box around the four corners, so a rotated quad can report
            // overlap where only its box meets rc; corners spanning x 0..2 and y 0..1 give Rect(0,
            // 0, 2, 1).
            double left = Math.Min(Math.Min(LTx, RTx), Math.Min(LBx, RBx));
            double right = Math.Max(Math.Max(LTx, RTx), Math.Max(LBx, RBx));
            double top = Math.Min(Math.Min(LTy, RTy), Math.Min(LBy, RBy));
            double bottom = Math.Max(Math.Max(LTy, RTy), Math.Max(LBy, RBy));
            // Width and height are max minus min and so never negative; IntersectsWith also counts
            // rectangles whose edges only touch.
            return new Rect(left, top, right - left, bottom - top).IntersectsWith(rc);
        }
    }
}
