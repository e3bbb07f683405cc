/*
 * Bundles stroke settings into one immutable object: line caps, dash pattern, dash cap and offset,
 * line join and miter limit. They are set once through the constructor and only read afterwards.
 */
using System;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLibCore
{
    #region CD2DPenStyle
    public class CD2DPenStyle
    {
        /// <summary>
        /// Caps and join are typed as System.Enum, so any enum value is accepted; nothing here ties
        /// them to a specific cap or join type.
        /// </summary>
        public Enum StartLineCap
        {
            get { return this._startcap;}
        }
        public Enum EndLineCap
        {
            get { return this._endcap; }
        }
        /// <summary>
        /// Returns the array passed to the constructor itself, so later changes to that array, by
        /// the caller or by a reader, show through this style.
        /// </summary>
        public double[] DashArray
        {
            get { return this._dasharray; }
        }
        public Enum DashCap
        {
            get { return this._dashcap; }
        }
        public double DashOffset
        {
            get { return this._dashoffset; }
        }
        public Enum LineJoin
        {
            get { return this._linejoin; }
        }
        public double MiterLimit
        {
            get { return this._miterlimit; }
        }
        public CD2DPenStyle(
            Enum        startlinecap
            ,Enum       endlinecap
            ,double[]   dasharray
            ,Enum       dashcap
            ,double     dashoffset
            ,Enum       linejoin
            ,double     miterlimit
        )
        {
            _startcap = startlinecap;
            _endcap = endlinecap;
            _dasharray = dasharray;
            _dashcap = dashcap;
            _dashoffset = dashoffset;
            _linejoin = linejoin;
            _miterlimit = miterlimit;
        }
        private Enum _startcap;
        private Enum _endcap;
        private double[] _dasharray;
        private Enum _dashcap;
        private double _dashoffset;
        private Enum _linejoin;
        private double _miterlimit;
    }
    #endregion
}
