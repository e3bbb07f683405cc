/*
 * Exercises the shared helpers one at a time. The tests cover matrix multiplication and 2D
 * inversion, moving and hit-testing a four-corner polygon, writing [Saved] properties to XML and
 * reading them back, and splitting options off file paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml;
using Quarovan.WPFLib.Common;
using Xunit;

namespace Tests
{
    public class CommonTests
    {
        /// <summary>
        /// DoubleConverter serves both the single double and each list item; Name carries the
        /// attribute with no converter.
        /// </summary>
        public class SavedSample
        {
            [Saved(typeof(DoubleConverter))]
            public double Scale { get; set; }
            [Saved]
            public string Name { get; set; }
            [Saved(typeof(DoubleConverter))]
            public List<double> Values { get; set; } = new List<double>();
        }

        [Fact]
        public void MatrixMulScalesThenTranslatesAndRevInverts()
        {
            var m = new DesignMatrix4x4();
            MatrixCalculator.MatrixScaling(m, 2, 2, 1);
            var t = new DesignMatrix4x4();
            MatrixCalculator.MatrixTranslation(t, 10, 5, 0);
            // The scale is applied first: (1, 1) scales to (2, 2) and then moves to (12, 7), and
            // the 2D inverse takes it back to (1, 1).
            MatrixCalculator.Mul(m, t);

            Point p = MatrixCalculator.Mul(new Point(1, 1), m);
            Assert.Equal(new Point(12, 7), p);
            Assert.Equal(new Point(1, 1), MatrixCalculator.Mul(p, MatrixCalculator.RevTo2DMatrix(m)));

            // An MT11 of 0 leaves the matrix without an inverse; the expected result has the
            // identity's 1 and 0 in the two entries checked.
            var singular = new DesignMatrix4x4 { MT11 = 0, MT41 = 3 };
            var rev = MatrixCalculator.RevTo2DMatrix(singular);
            Assert.Equal(1, rev.MT11);
            Assert.Equal(0, rev.MT41);
        }

        [Fact]
        public void PolyRectMovesWithMatrixAndHitTests()
        {
            var poly = new CD3DSquarePoly();
            PolyCalculator.SetPolyRect(poly, new Rect(0, 0, 2, 1));
            var m = new DesignMatrix4x4();
            MatrixCalculator.MatrixTranslation(m, 1, 1, 0);
            // Translating by (1, 1) moves the right-bottom corner from (2, 1) to (3, 2). (2.5,
            // 1.5) lies in the moved rect from (1, 1) to (3, 2) and (0.5, 0.5) does not, while the
            // size stays 2 by 1.
            PolyCalculator.Mul(poly, m);

            Assert.Equal(3, poly.RBx);
            Assert.Equal(2, poly.RBy);
            Assert.True(poly.IsInPoly(new Point(2.5, 1.5)));
            Assert.False(poly.IsInPoly(new Point(0.5, 0.5)));
            Assert.Equal(new Size(2, 1), PolyCalculator.CalcPolyLength2D(poly));
        }

        [Fact]
        public void DumpedPropertiesReadBack()
        {
            var source = new SavedSample { Scale = 1.25, Name = "tilt", Values = { 0.5, 3 } };
            var doc = new XmlDocument();
            doc.LoadXml(SerializeSupport.DumpProperty("Root", source));

            var read = new SavedSample();
            var errors = new List<string>();
            // ReadProperty reports problems into errors, and the test requires that list to stay
            // empty.
            SerializeSupport.ReadProperty(read, doc.DocumentElement, errors);

            Assert.Empty(errors);
            Assert.Equal(1.25, read.Scale);
            Assert.Equal("tilt", read.Name);
            Assert.Equal(new List<double> { 0.5, 3 }, read.Values);
        }

        [Fact]
        public void PathOptionsAreSplitOff()
        {
            string file = Path.Combine(Path.GetTempPath(), "photo.jpg");
            // With false, the "?loop" option is split off the returned path; by default it stays
            // on. The temp folder gives an input that is already a full path, so only the option
            // can differ.
            Assert.Equal(file, PathSupport.GetFullPath(file + "?loop", false));
            Assert.Equal(file + "?loop", PathSupport.GetFullPath(file + "?loop"));
            Assert.Equal(Path.Combine(Path.GetTempPath(), "a.png"), UriHelper.CombineFileName(Path.GetTempPath(), "a.png"));
        }
    }
}
