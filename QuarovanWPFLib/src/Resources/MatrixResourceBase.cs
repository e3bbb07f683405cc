/*
 * Base for resources that yield a transform matrix instead of a D2D object. The D2D GetResource
 * path throws, so callers use GetMatrixResource, which records the time and then delegates to the
 * subclass. Block edge values are read by name from Parent. GetAlignmentPositon gives subclasses a
 * pivot point inside a parent's align rectangle.
 */
using System;
using System.Windows;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Resources {
	public abstract class MatrixResourceBase : ResourceBase {
    /// <summary>
    /// Any attempt to use a matrix as a D2D resource raises BasicException with InvalidParam.
    /// </summary>
    protected override CD2DResource GetResource(CD2DRenderTarget rendertarget) {
      throw new BasicException(BasicErrorCode.InvalidParam, "Matrix is not D2D Type Resource", this.GetType());
    }

    protected abstract DesignMatrix4x4 GetMatrixResource(IMatrixHandlingControl parent, CD2DRenderTarget rendertarget);

    /// <summary>
    /// Sets CurrentTime before calling the abstract overload, so the subclass computes its matrix
    /// for the given time. Swapping these two steps would use the previous time.
    /// </summary>
    public DesignMatrix4x4 GetMatrixResource(IMatrixHandlingControl parent, CD2DRenderTarget rendertarget, long time) {
      this.CurrentTime = time;
      return GetMatrixResource(parent, rendertarget);
    }

    /// <summary>
    /// Each Block value is fetched by name through Parent.ActualValueGetter and unboxed to double.
    /// </summary>
    public double BlockLeft {
      get {
        return (double)Parent.ActualValueGetter("BlockLeft");
      }
    }
    public double BlockRight {
      get {
        return (double)Parent.ActualValueGetter("BlockRight");
      }
    }
    public double BlockTop {
      get {
        return (double)Parent.ActualValueGetter("BlockTop");
      }
    }
    public double BlockBottom {
      get {
        return (double)Parent.ActualValueGetter("BlockBottom");
      }
    }

    /// <summary>
    /// Returns (0,0) for a null parent or a mode it does not handle. NineVertex resolves each axis
    /// separately and leaves an unmatched axis at 0. Inherit scales the align span by
    /// TransformOrigin, and Immediate scales it by pos.
    /// </summary>
    protected static Point GetAlignmentPositon(IMatrixHandlingControl parent, ObjectAlignHorz horz, ObjectAlignVert vert, MatrixCenterMode mode, Point pos) {
      Point sp = new Point(0, 0);
      if (parent == null) {
        return sp;
      }
      if (mode == MatrixCenterMode.NineVertex) {
        if (horz == ObjectAlignHorz.Left) {
          sp.X = parent.AlignLeft;
        }
        if (horz == ObjectAlignHorz.Center) {
          sp.X = (parent.AlignLeft + parent.AlignRight) / 2.0;
        }
        if (horz == ObjectAlignHorz.Right) {
          sp.X = parent.AlignRight;
        }
        if (horz == ObjectAlignHorz.Inherit) {
          // Example: AlignLeft 100, AlignRight 300 and TransformOrigin.X 0.25 give 100 + 200 ×
          // 0.25 = 150.
          sp.X = (parent.AlignRight - parent.AlignLeft) * parent.TransformOrigin.X;
          sp.X += parent.AlignLeft;
        }
        if (vert == ObjectAlignVert.Top) {
          sp.Y = parent.AlignTop;
        }
        if (vert == ObjectAlignVert.Center) {
          sp.Y = (parent.AlignTop + parent.AlignBottom) / 2.0;
        }
        if (vert == ObjectAlignVert.Bottom) {
          sp.Y = parent.AlignBottom;
        }
        if (vert == ObjectAlignVert.Inherit) {
          sp.Y = (parent.AlignBottom - parent.AlignTop) * parent.TransformOrigin.Y;
          sp.Y += parent.AlignTop;
        }
      } else if (mode == MatrixCenterMode.Inherit) {
        sp.X = (parent.AlignRight - parent.AlignLeft) * parent.TransformOrigin.X;
        sp.X += parent.AlignLeft;
        sp.Y = (parent.AlignBottom - parent.AlignTop) * parent.TransformOrigin.Y;
        sp.Y += parent.AlignTop;
      } else if (mode == MatrixCenterMode.Immediate) {
        // pos is a fraction of the span, not an absolute point. For example, pos.Y 1 with AlignTop
        // 0 and AlignBottom 80 gives Y = 80.
        sp.X = (parent.AlignRight - parent.AlignLeft) * pos.X;
        sp.X += parent.AlignLeft;
        sp.Y = (parent.AlignBottom - parent.AlignTop) * pos.Y;
        sp.Y += parent.AlignTop;
      }
      return sp;
    }
  }
}
