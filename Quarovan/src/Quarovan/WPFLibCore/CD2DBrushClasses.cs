/*
 * Declares brush resource types for solid, linear-gradient and image fills, plus an immutable
 * gradient stop that pairs an offset with a color.
 */
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLibCore
{
    #region CD2DSolidBrush
    public class CD2DSolidBrush : CD2DResource
    {
    }
    #endregion

    #region CD2DGradientStop
    public class CD2DGradientStop
    {
        public double Offset
        {
            get { return this.m_Offset; }
        }

        public DesignColor Color
        {
            get { return this.m_Color; }
        }

        /// <summary>
        /// Offset and color are fixed here and have no setters, so a different stop needs a new
        /// instance.
        /// </summary>
        public CD2DGradientStop(
            double              offset
            ,DesignColor    color
        )
        {
            this.m_Offset = offset;
            this.m_Color = color;
        }

        private double      m_Offset;
        private DesignColor m_Color;
    }
    #endregion

    #region CD2DLinearGradientBrush
    public class CD2DLinearGradientBrush : CD2DResource
    {
    }
    #endregion

    #region CD2DImageBrush
    public class CD2DImageBrush : CD2DResource
    {
    }
    #endregion
}
