/*
 * Stores points and sizes for geometry in fields typed as ValueType, so each Point or Size is
 * boxed. PositionGetter holds a position and a vector. ArcPathData holds an arc's begin point, end
 * point, radius, angle and direction, defaulting to zero points, a zero size, angle 0 and
 * clockwise true.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLibCore
{
    #region PositionGetter
    public class PositionGetter
    {
        public Point Pos
        {
            // The cast unboxes the stored Point. It cannot fail here because both the setter and
            // the constructor only store Points.
            get { return (Point)this.pos;}
            set { this.pos = value; }
        }
        public Point Vect
        {
            get { return (Point)this.vect; }
            set { this.vect = value; }
        }
        public PositionGetter()
        {
            this.pos = new Point();
            this.vect = new Point();
        }
        private ValueType pos;
        private ValueType vect;
    }
    public class ArcPathData
    {
        /// <summary>
        /// Begin, End and Radius are exposed as ValueType, so callers must cast Begin and End to
        /// Point and Radius to Size. Any other struct can also be stored.
        /// </summary>
        public ValueType Begin
        {
            get { return this.begin; }
            set { this.begin = value; }
        }
        public ValueType End
        {
            get { return this.end; }
            set { this.end = value; }
        }
        public ValueType Radius
        {
            get { return this.radius;}
            set { this.radius = value; }
        }
        public Double Angle
        {
            get { return this.angle; }
            set { this.angle = value; }
        }
        public bool ClockWise
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return this.clockwise; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { this.clockwise = value; }
        }
        public ArcPathData()
        {
            Size size = new Size();
            Point point = new Point();
            this.begin = point;
            point = new Point();
            this.end = point;
            this.radius = size;
            this.angle = 0.0;
            this.clockwise = true;
        }
        private ValueType begin;
        private ValueType end;
        private ValueType radius;
        private Double angle;
        private bool clockwise;
    }
    #endregion
}
