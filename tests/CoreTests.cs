using System;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLibCore;
using Xunit;

namespace Tests
{
    public class CoreTests
    {
        [Fact]
        public void SquarePolyFollowsRectAndMatrix()
        {
            var m = new DesignMatrix4x4();
            m.MatrixScaling(2, 3, 1);
            m.MatrixTranslation(1, 1, 0);
            var poly = new CD3DSquarePoly { LTz = 5 };
            CD3D10Wrapper.CalcD3DSquarePoly(new Rect(0, 0, 1, 1), poly, m);

            Assert.Equal(new[] { 1.0, 1, 0, 3, 4, 0 }, new[] { poly.LTx, poly.LTy, poly.LTz, poly.RBx, poly.RBy, poly.RBz });
        }

        [Fact]
        public void ExportWindowSpellingsAreTheFormats()
        {
            Assert.Equal(MovieFormat.WMV, MovieFormat.wmv);
            Assert.Equal(MovieFormat.H264, MovieFormat.mp4);
            Assert.Equal(MovieFormat.MP4, MovieFormat.movie);
            Assert.Equal(MovieFormat.AVI, MovieFormat.avi);
            Assert.NotEqual(MovieFormat.WMV, MovieFormat.MP4);
        }

        [Fact]
        public unsafe void NativeErrorsCarryCodeAppendAndTarget()
        {
            fixed (char* append = "append", target = "target", param = "param")
            {
                char* a = append, t = target, p = param;
                var ex = Assert.Throws<CoreException>(() => CoreException.ThrowExceptionReal(CoreErrorCode.FAILED, a, t, p, 0, 7));
                Assert.Equal("FAILED", ex.Message);
                Assert.Equal("append\r\nparam", ex.Append);
                Assert.Equal("target", ex.TargetClass);
                Assert.Equal(7, ex.ErrorID);
            }
            Assert.Equal(string.Empty, CoreException.FormatMessage(0));
        }
    }
}
