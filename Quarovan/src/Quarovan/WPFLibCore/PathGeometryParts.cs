/*
 * Describes path data as a sequence of immutable segment objects. Each subclass fixes its
 * GeometryType in the base constructor and stores only the coordinates that segment needs, so a
 * consumer can switch on Type and cast to the matching class. Every value is set once in a
 * constructor and exposed through get-only properties, so a part cannot change after it is
 * created. The Relative flag is stored as given; these classes never resolve it against a previous
 * point.
 */
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLibCore.View
{
    #region PathGeometryParts
    /// <summary>
    /// One part of path data, handed in order to CD2DPathGeometry.CreateGeometry.
    /// With Relative true the coordinates are relative to the previous point.
    /// </summary>
    public abstract class PathGeometryParts
    {
        /// <summary>
        /// Protected, so a part can only be made through a subclass, and each subclass passes the
        /// GeometryType that matches its own set of coordinates.
        /// </summary>
        protected PathGeometryParts(GeometryType type, bool relative)
        {
            Type = type;
            Relative = relative;
        }
        public GeometryType Type { get; }
        public bool Relative { get; }
    }

    public class MoveGeometry : PathGeometryParts
    {
        public MoveGeometry(double x, double y, bool relative) : base(GeometryType.Move, relative)
        {
            X = x;
            Y = y;
        }
        public double X { get; }
        public double Y { get; }
    }

    public class LineGeometry : PathGeometryParts
    {
        public LineGeometry(double x, double y, bool relative) : base(GeometryType.Line, relative)
        {
            X = x;
            Y = y;
        }
        public double X { get; }
        public double Y { get; }
    }

    /// <summary>
    /// Only an X is stored, so code that switches on GeometryType.HorzLine must cast to this class
    /// and not to LineGeometry.
    /// </summary>
    public class HorzLineGeometry : PathGeometryParts
    {
        public HorzLineGeometry(double x, bool relative) : base(GeometryType.HorzLine, relative)
        {
            X = x;
        }
        public double X { get; }
    }

    /// <summary>
    /// Only a Y is stored, the counterpart of HorzLineGeometry for GeometryType.VertLine.
    /// </summary>
    public class VertLineGeometry : PathGeometryParts
    {
        public VertLineGeometry(double y, bool relative) : base(GeometryType.VertLine, relative)
        {
            Y = y;
        }
        public double Y { get; }
    }

    /// <summary>
    /// Cubic Bezier: control point 1, control point 2, end point.
    /// </summary>
    public class CBezierGeometry : PathGeometryParts
    {
        public CBezierGeometry(double x1, double y1, double x2, double y2, double x3, double y3, bool relative)
            : base(GeometryType.CBezier, relative)
        {
            X1 = x1; Y1 = y1;
            X2 = x2; Y2 = y2;
            X3 = x3; Y3 = y3;
        }
        public double X1 { get; }
        public double Y1 { get; }
        public double X2 { get; }
        public double Y2 { get; }
        public double X3 { get; }
        public double Y3 { get; }
    }

    /// <summary>
    /// Quadratic Bezier: control point, end point.
    /// </summary>
    public class QBezierGeometry : PathGeometryParts
    {
        public QBezierGeometry(double x1, double y1, double x2, double y2, bool relative)
            : base(GeometryType.QBezier, relative)
        {
            X1 = x1; Y1 = y1;
            X2 = x2; Y2 = y2;
        }
        public double X1 { get; }
        public double Y1 { get; }
        public double X2 { get; }
        public double Y2 { get; }
    }

    public class CloseGeometry : PathGeometryParts
    {
        /// <summary>
        /// Close carries no coordinates, so Relative is fixed to false here instead of being taken
        /// from the caller.
        /// </summary>
        public CloseGeometry() : base(GeometryType.Close, false)
        {
        }
    }
    #endregion
}
