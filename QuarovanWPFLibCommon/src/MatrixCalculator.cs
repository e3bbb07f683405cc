/*
 * In-place transforms on DesignMatrix4x4 using row vectors: a point maps as x' = x*MT11 + y*MT21 +
 * z*MT31 + MT41, so MT41..MT43 hold the translation. Except MatrixSkewXY, each operation
 * multiplies the new transform on the right, so it acts after whatever dest already does. Mul, the
 * scaling, translation and rotation helpers and the Design3DPoint transform use only the twelve
 * affine entries; MulAll and MatrixTranslationAll use all sixteen. RevTo2DMatrix, CalcScaleVert
 * and CalcScaleHorz read only the 2D part.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Quarovan.WPFLib.Common
{
    //
    // Desing mathctrix関連計算
    //
    public static class MatrixCalculator
    {
        /// <summary>
        /// dest becomes dest × src as affine matrices: the fourth columns are read as (0,0,0,1), so
        /// dest's MT14..MT44 stay unchanged and src's translation row is added last. Example: dest
        /// translating by (10,0,0) with src scaling by 2 gives MT41 = 20, i.e. translate then
        /// scale.
        /// </summary>
        public static void Mul( DesignMatrix4x4 dest, DesignMatrix4x4 src )
        {
            if (dest == null)
            {
                throw new BasicException(BasicErrorCode.NullReference, "Mul()/dest", typeof(MatrixCalculator));
            }
            if (src == null)
            {
                throw new BasicException(BasicErrorCode.NullReference, "Mul()/src", typeof(MatrixCalculator));
            }

            // Products read from temp because dest's entries are overwritten one by one; reading
            // dest directly would mix new and old values in later rows.
            DesignMatrix4x4 temp = new DesignMatrix4x4();
            temp.Copy(dest);

            dest.MT11 = temp.MT11 * src.MT11 + temp.MT12 * src.MT21 + temp.MT13 * src.MT31;
            dest.MT12 = temp.MT11 * src.MT12 + temp.MT12 * src.MT22 + temp.MT13 * src.MT32;
            dest.MT13 = temp.MT11 * src.MT13 + temp.MT12 * src.MT23 + temp.MT13 * src.MT33;
            dest.MT21 = temp.MT21 * src.MT11 + temp.MT22 * src.MT21 + temp.MT23 * src.MT31;
            dest.MT22 = temp.MT21 * src.MT12 + temp.MT22 * src.MT22 + temp.MT23 * src.MT32;
            dest.MT23 = temp.MT21 * src.MT13 + temp.MT22 * src.MT23 + temp.MT23 * src.MT33;
            dest.MT31 = temp.MT31 * src.MT11 + temp.MT32 * src.MT21 + temp.MT33 * src.MT31;
            dest.MT32 = temp.MT31 * src.MT12 + temp.MT32 * src.MT22 + temp.MT33 * src.MT32;
            dest.MT33 = temp.MT31 * src.MT13 + temp.MT32 * src.MT23 + temp.MT33 * src.MT33;
            dest.MT41 = temp.MT41 * src.MT11 + temp.MT42 * src.MT21 + temp.MT43 * src.MT31 + src.MT41;
            dest.MT42 = temp.MT41 * src.MT12 + temp.MT42 * src.MT22 + temp.MT43 * src.MT32 + src.MT42;
            dest.MT43 = temp.MT41 * src.MT13 + temp.MT42 * src.MT23 + temp.MT43 * src.MT33 + src.MT43;
        }

        /// <summary>
        /// Full 4x4 product dest × src, for matrices whose fourth column is not the affine
        /// (0,0,0,1).
        /// </summary>
        public static void MulAll(DesignMatrix4x4 dest, DesignMatrix4x4 src)
        {
            if (dest == null)
            {
                throw new BasicException(BasicErrorCode.NullReference, "Mul()/dest", typeof(MatrixCalculator));
            }
            if (src == null)
            {
                throw new BasicException(BasicErrorCode.NullReference, "Mul()/src", typeof(MatrixCalculator));
            }

            DesignMatrix4x4 temp = new DesignMatrix4x4();
            temp.Copy(dest);

            dest.MT11 = temp.MT11 * src.MT11 + temp.MT12 * src.MT21 + temp.MT13 * src.MT31 + temp.MT14 * src.MT41;
            dest.MT12 = temp.MT11 * src.MT12 + temp.MT12 * src.MT22 + temp.MT13 * src.MT32 + temp.MT14 * src.MT42;
            dest.MT13 = temp.MT11 * src.MT13 + temp.MT12 * src.MT23 + temp.MT13 * src.MT33 + temp.MT14 * src.MT43;
            dest.MT14 = temp.MT11 * src.MT14 + temp.MT12 * src.MT24 + temp.MT13 * src.MT34 + temp.MT14 * src.MT44;
            dest.MT21 = temp.MT21 * src.MT11 + temp.MT22 * src.MT21 + temp.MT23 * src.MT31 + temp.MT24 * src.MT41;
            dest.MT22 = temp.MT21 * src.MT12 + temp.MT22 * src.MT22 + temp.MT23 * src.MT32 + temp.MT24 * src.MT42;
            dest.MT23 = temp.MT21 * src.MT13 + temp.MT22 * src.MT23 + temp.MT23 * src.MT33 + temp.MT24 * src.MT43;
            dest.MT24 = temp.MT21 * src.MT14 + temp.MT22 * src.MT24 + temp.MT23 * src.MT34 + temp.MT24 * src.MT44;
            dest.MT31 = temp.MT31 * src.MT11 + temp.MT32 * src.MT21 + temp.MT33 * src.MT31 + temp.MT34 * src.MT41;
            dest.MT32 = temp.MT31 * src.MT12 + temp.MT32 * src.MT22 + temp.MT33 * src.MT32 + temp.MT34 * src.MT42;
            dest.MT33 = temp.MT31 * src.MT13 + temp.MT32 * src.MT23 + temp.MT33 * src.MT33 + temp.MT34 * src.MT43;
            dest.MT34 = temp.MT31 * src.MT14 + temp.MT32 * src.MT24 + temp.MT33 * src.MT34 + temp.MT34 * src.MT44;
            dest.MT41 = temp.MT41 * src.MT11 + temp.MT42 * src.MT21 + temp.MT43 * src.MT31 + temp.MT44 * src.MT41;
            dest.MT42 = temp.MT41 * src.MT12 + temp.MT42 * src.MT22 + temp.MT43 * src.MT32 + temp.MT44 * src.MT42;
            dest.MT43 = temp.MT41 * src.MT13 + temp.MT42 * src.MT23 + temp.MT43 * src.MT33 + temp.MT44 * src.MT43;
            dest.MT44 = temp.MT41 * src.MT14 + temp.MT42 * src.MT24 + temp.MT43 * src.MT34 + temp.MT44 * src.MT44;
        }

        /// <summary>
        /// Right-multiplies by a diagonal scale, so each column is scaled including the translation
        /// row and any earlier offset grows with it; e.g. MT41 = 10 with scaleX 2 becomes 20.
        /// </summary>
        public static void MatrixScaling(DesignMatrix4x4 dest, double scaleX, double scaleY, double scaleZ)
        {
            if (dest == null)
            {
                throw new BasicException(BasicErrorCode.NullReference, "MatrixScaling()/dest", typeof(MatrixCalculator));
            }

            dest.MT11 *= scaleX;
            dest.MT12 *= scaleY;
            dest.MT13 *= scaleZ;
            dest.MT21 *= scaleX;
            dest.MT22 *= scaleY;
            dest.MT23 *= scaleZ;
            dest.MT31 *= scaleX;
            dest.MT32 *= scaleY;
            dest.MT33 *= scaleZ;
            dest.MT41 *= scaleX;
            dest.MT42 *= scaleY;
            dest.MT43 *= scaleZ;
        }

        /// <summary>
        /// Adding straight to the translation row equals a right-multiplied translation only while
        /// the fourth column is (0,0,0,1).
        /// </summary>
        public static void MatrixTranslation(DesignMatrix4x4 dest, double transX, double transY, double transZ)
        {
            if (dest == null)
            {
                throw new BasicException(BasicErrorCode.NullReference, "MatrixTranslation()/dest", typeof(MatrixCalculator));
            }
            dest.MT41 += transX;
            dest.MT42 += transY;
            dest.MT43 += transZ;
        }

        /// <summary>
        /// General right-multiplied translation: each row gains its fourth-column entry times the
        /// offset, so with MT14..MT34 = 0 and MT44 = 1 it matches MatrixTranslation.
        /// </summary>
        public static void MatrixTranslationAll(DesignMatrix4x4 dest, double transX, double transY, double transZ)
        {
            if (dest == null)
            {
                throw new BasicException(BasicErrorCode.NullReference, "MatrixTranslation()/dest", typeof(MatrixCalculator));
            }
            dest.MT11 += dest.MT14 * transX;
            dest.MT12 += dest.MT14 * transY;
            dest.MT13 += dest.MT14 * transZ;
            dest.MT21 += dest.MT24 * transX;
            dest.MT22 += dest.MT24 * transY;
            dest.MT23 += dest.MT24 * transZ;
            dest.MT31 += dest.MT34 * transX;
            dest.MT32 += dest.MT34 * transY;
            dest.MT33 += dest.MT34 * transZ;
            dest.MT41 += dest.MT44 * transX;
            dest.MT42 += dest.MT44 * transY;
            dest.MT43 += dest.MT44 * transZ;
        }

        /// <summary>
        /// Right-multiplies by a rotation about X, mixing columns 2 and 3; on identity it sets MT22
        /// = cos, MT23 = sin, MT32 = -sin, MT33 = cos, so (0,1,0) goes to (0, cos, sin).
        /// </summary>
        public static void MatrixRotationX(DesignMatrix4x4 dest, double rad)
        {
            if (dest == null)
            {
                throw new BasicException(BasicErrorCode.NullReference, "MatrixRotationX()/dest", typeof(MatrixCalculator));
            }
            double sin = Math.Sin(rad);
            double cos = Math.Cos(rad);
            DesignMatrix4x4 temp = new DesignMatrix4x4();
            temp.Copy(dest);

            dest.MT12 = temp.MT12 * cos + temp.MT13 * -sin;
            dest.MT13 = temp.MT12 * sin + temp.MT13 * cos;

            dest.MT22 = temp.MT22 * cos + temp.MT23 * -sin;
            dest.MT23 = temp.MT22 * sin + temp.MT23 * cos;

            dest.MT32 = temp.MT32 * cos + temp.MT33 * -sin;
            dest.MT33 = temp.MT32 * sin + temp.MT33 * cos;

            dest.MT42 = temp.MT42 * cos + temp.MT43 * -sin;
            dest.MT43 = temp.MT42 * sin + temp.MT43 * cos;
        }
        
        /// <summary>
        /// Same for Y, mixing columns 1 and 3: on identity, (1,0,0) goes to (cos, 0, -sin).
        /// </summary>
        public static void MatrixRotationY(DesignMatrix4x4 dest, double rad)
        {
            if (dest == null)
            {
                throw new BasicException(BasicErrorCode.NullReference, "MatrixRotationY()/dest", typeof(MatrixCalculator));
            }
            double sin = Math.Sin(rad);
            double cos = Math.Cos(rad);
            DesignMatrix4x4 temp = new DesignMatrix4x4();
            temp.Copy(dest);

            dest.MT11 = temp.MT11 * cos + temp.MT13 * (sin);
            dest.MT13 = temp.MT11 * -sin + temp.MT13 * cos;

            dest.MT21 = temp.MT21 * cos + temp.MT23 * (sin);
            dest.MT23 = temp.MT21 * -sin + temp.MT23 * cos;

            dest.MT31 = temp.MT31 * cos + temp.MT33 * (sin);
            dest.MT33 = temp.MT31 * -sin + temp.MT33 * cos;

            dest.MT41 = temp.MT41 * cos + temp.MT43 * (sin);
            dest.MT43 = temp.MT41 * -sin + temp.MT43 * cos;
        }

        /// <summary>
        /// Same for Z, mixing columns 1 and 2: on identity with rad = π/2, (1,0) goes to (0,1).
        /// </summary>
        public static void MatrixRotationZ(DesignMatrix4x4 dest, double rad)
        {
            if (dest == null)
            {
                throw new BasicException(BasicErrorCode.NullReference, "MatrixRotationX()/dest", typeof(MatrixCalculator));
            }
            double sin = Math.Sin(rad);
            double cos = Math.Cos(rad);
            DesignMatrix4x4 temp = new DesignMatrix4x4();
            temp.Copy(dest);

            dest.MT11 = temp.MT11 * cos + temp.MT12 * -sin;
            dest.MT12 = temp.MT11 * sin + temp.MT12 * cos;

            dest.MT21 = temp.MT21 * cos + temp.MT22 * -sin;
            dest.MT22 = temp.MT21 * sin + temp.MT22 * cos;

            dest.MT31 = temp.MT31 * cos + temp.MT32 * -sin;
            dest.MT32 = temp.MT31 * sin + temp.MT32 * cos;

            dest.MT41 = temp.MT41 * cos + temp.MT42 * -sin;
            dest.MT42 = temp.MT41 * sin + temp.MT42 * cos;
        }

        /// <summary>
        /// This one left-multiplies, changing rows 1 and 2, so the skew acts on points before
        /// dest's existing transform: x' = x + y*skewX and y' = x*skewY + y. Only the 2x2 block
        /// changes; translation and Z entries stay.
        /// </summary>
        public static void MatrixSkewXY(DesignMatrix4x4 dest, double skewX, double skewY)
        {
            DesignMatrix4x4 temp = new DesignMatrix4x4();
            temp.Copy(dest);

            dest.MT11 = temp.MT11 + (temp.MT21 * skewY);
            dest.MT12 = temp.MT12 + (temp.MT22 * skewY);
            dest.MT21 = (temp.MT11 * skewX) + temp.MT21;
            dest.MT22 = (temp.MT12 * skewX) + temp.MT22;
        }

        /// <summary>
        /// Applies only MT11, MT12, MT21, MT22, MT41 and MT42; Point is a value type, so the result
        /// exists only in the returned copy. Example: MT11 = MT22 = 1, MT12 = MT21 = MT42 = 0, MT41
        /// = 5 maps (1,2) to (6,2).
        /// </summary>
        public static System.Windows.Point Mul(System.Windows.Point dest, DesignMatrix4x4 matrix)
        {
            if (matrix == null)
            {
                throw new BasicException(BasicErrorCode.NullReference, "Mul()/matrix", typeof(MatrixCalculator));
            }

            double x = dest.X, y = dest.Y;

            dest.X = (x * matrix.MT11 + y * matrix.MT21 + matrix.MT41);
            dest.Y = (x * matrix.MT12 + y * matrix.MT22 + matrix.MT42);

            return dest;
        }

        public static void Mul(Design3DPoint dest, DesignMatrix4x4 matrix)
        {
            if (dest == null)
            {
                throw new BasicException(BasicErrorCode.NullReference, "Mul()/dest", typeof(MatrixCalculator));
            }
            if (matrix == null)
            {
                throw new BasicException(BasicErrorCode.NullReference, "Mul()/matrix", typeof(MatrixCalculator));
            }

            // Coordinates are copied first because PosX is overwritten before PosY and PosZ read
            // it; the fourth column is ignored, so there is no perspective divide.
            double x = dest.PosX, y = dest.PosY, z = dest.PosZ;

            dest.PosX = (x * matrix.MT11 + y * matrix.MT21 + z * matrix.MT31 + matrix.MT41);
            dest.PosY = (x * matrix.MT12 + y * matrix.MT22 + z * matrix.MT32 + matrix.MT42);
            dest.PosZ = (x * matrix.MT13 + y * matrix.MT23 + z * matrix.MT33 + matrix.MT43);
        }

        /// <summary>
        /// Inverts the 2D affine part: the 2x2 block by adjugate over determinant, and the
        /// translation as -(MT41, MT42) times that inverse. Example: MT11 = MT22 = 2, MT41 = 10
        /// gives det 4, MT11 = MT22 = 0.5, MT41 = -5, undoing x' = 2x + 10. When det is 0 the new
        /// matrix is returned with nothing set.
        /// </summary>
        public static DesignMatrix4x4 RevTo2DMatrix(DesignMatrix4x4 src)
        {
            DesignMatrix4x4 dest = new DesignMatrix4x4();

            double det = (src.MT11 * src.MT22) - (src.MT21 * src.MT12);

            if (det != 0)
            {
                dest.MT11 = src.MT22 / det;
                dest.MT12 = -1 * (src.MT12 / det);
                dest.MT21 = -1 * (src.MT21 / det);
                dest.MT22 = src.MT11 / det;
                dest.MT41 = ((src.MT21 * src.MT42) - (src.MT22 * src.MT41)) / det;
                dest.MT42 = ((src.MT12 * src.MT41) - (src.MT11 * src.MT42)) / det;
            }

            return dest;
        }

        /// <summary>
        /// Length of the unit Y vector's image minus the origin's image, so translation cancels and
        /// only the 2D block counts: a pure rotation gives 1, a Y scale of 3 gives 3.
        /// </summary>
        public static double CalcScaleVert(DesignMatrix4x4 mat)
        {
            Point org = new Point(0, 0);
            Point first = new Point(0, 1);

            org = Mul(org, mat);
            first = Mul(first, mat);
            first.X -= org.X;
            first.Y -= org.Y;

            return Math.Sqrt(first.X * first.X + first.Y * first.Y);
        }

        /// <summary>
        /// Same measure for the unit X vector.
        /// </summary>
        public static double CalcScaleHorz(DesignMatrix4x4 mat)
        {
            Point org = new Point(0, 0);
            Point first = new Point(1, 0);

            org = Mul(org, mat);
            first = Mul(first, mat);
            first.X -= org.X;
            first.Y -= org.Y;

            return Math.Sqrt(first.X * first.X + first.Y * first.Y);
        }
    }
}
