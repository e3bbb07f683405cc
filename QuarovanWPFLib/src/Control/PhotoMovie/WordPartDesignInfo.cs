/*
 * Holds one character of a formatted text control. It builds the glyph outline from a font handle,
 * keeps that font's metrics, and turns them into matrices and quads for rendering and hit testing.
 * Attach fills the geometry and metrics, and Parent must be set before calling anything that reads
 * it. SetRenderPoly stores Poly, RenderPoly, HitTestPoly and MyMatrix from the parent's per-letter
 * matrix, the offset and the caller's matrix. Metric properties combine the geometry's ABC widths
 * with the parent's stroke width, and CalcSize turns them into a bounding size.
 */
using System;
using System.Linq;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.ViewModels.PhotoMovie;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    /// <summary>
    /// Owns _geometry, which is released only through Dispose(true).
    /// </summary>
    public class WordPartDesignInfo : IDisposable, IMatrixHandlingControl
    {
        #region constructor, destructor

        public WordPartDesignInfo()
        {
            _geometry = new CD2DLetterPathGeometry();
            OffsetX = 0;
            OffsetY = 0;
            // Stays at 1 until Attach reads a font height.
            FontPitch = 1;

            RenderPoly = new CD3DSquarePoly();
        }

        ~WordPartDesignInfo()
        {
            // Passing false makes finalization release nothing; only an explicit Dispose frees the
            // geometry.
            Dispose(false);
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_geometry != null)
                {
                    // After this, every property that reads _geometry throws
                    // NullReferenceException.
                    _geometry.Dispose();
                    _geometry = null;
                }
            }
        }

        #endregion

        public void Attach(long ch, CD2DFontHandle fonthandle, bool vertical, int formscope)
        {
            Charactor = ch;
            IsFormScope = formscope;
            Vertical = vertical;

            // Control characters, and fonts with no native resource, leave the geometry empty. The
            // vertical glyph form is used only when vertical and formscope is 0.
            if (!StringHelper.IsControl(ch) && fonthandle.Resource != IntPtr.Zero)
            {
                bool isVertForm = vertical && formscope == 0;
                _geometry.CreateWordGeometry((uint)ch, fonthandle, isVertForm);
            }

            if (fonthandle.Info != null)
            {
                _adjsutheight = fonthandle.Info.AdjustHeight;
                // A height of 1 or less leaves _vertadjust at its previous value, 0 on a fresh
                // instance.
                if (fonthandle.Info.Height > 1)
                {
                    _vertadjust = fonthandle.Info.TopBearing;
                }
                // Turns the baseline into a distance from the top, e.g. BaseLine 0.8 gives 0.2.
                _topposition = 1.0 - fonthandle.Info.BaseLine;
                FontPitch = fonthandle.Info.Height;
            }
        }

        /// <summary>
        /// Composes the parent's render matrix, this letter's offset and the caller's matrix, in
        /// that order. Reports a unit-high cell whose width is the full advance (A+B+C).
        /// </summary>
        public void CalcRenderInfo(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, RenderInfoViewModel info)
        {
            DesignMatrix4x4 matrix1 = new DesignMatrix4x4();
            MatrixCalculator.Mul(matrix1, Parent.GetRenderMatrix(this, rendertarget));
            MatrixCalculator.MatrixTranslation(matrix1, OffsetX, OffsetY, 0);
            MatrixCalculator.Mul(matrix1, matrix);

            info.Height = 1;
            info.Width = DefaultWordBearing;
            info.Matrix = matrix1;
        }

        public void SetRenderPoly(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            // Scale 2 gives a drawing area twice the cell, leaving room for glyph parts that
            // overhang the unit cell.
            SetRenderPoly(rendertarget, matrix, 2);
        }

        public void SetRenderPoly(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, double scale)
        {
            if (rendertarget == null)
            {
                throw new PhotoMovieException(BasicErrorCode.ILLEGAL_PARAMETER, "rendertarget", this.GetType());
            }

            RenderScale = scale;

            DesignMatrix4x4 matrix1 = new DesignMatrix4x4();
            MatrixCalculator.MatrixScaling(matrix1, scale, scale, 1);
            // Re-centres the scaled cell on 0.5, e.g. scale 2 maps 0..1 to 0..2 and the shift of
            // -0.5 moves it to -0.5..1.5.
            MatrixCalculator.MatrixTranslation(matrix1, -(scale - 1) * 0.5, -(scale - 1) * 0.5, 0);
            
            // Letter animation applies the parent matrix before the offset; other modes apply the
            // offset first. The hit-test matrix below repeats the same choice.
            if (Parent.AnimationType == TextAnimationType.Letter) 
            {
                MatrixCalculator.Mul(matrix1, Parent.GetRenderMatrix(this, rendertarget));
                MatrixCalculator.MatrixTranslation(matrix1, OffsetX, OffsetY, 0);
            }
            else
            {
                MatrixCalculator.MatrixTranslation(matrix1, OffsetX, OffsetY, 0);
                MatrixCalculator.Mul(matrix1, Parent.GetRenderMatrix(this, rendertarget));
            }
            
            MatrixCalculator.Mul(matrix1, matrix);

            // Poly covers the whole enlarged drawing area.
            Poly = new CD3DSquarePoly();
            CD3D10Wrapper.CalcD3DSquarePoly(new Rect(0, 0, 1, 1), Poly, matrix1);

            RenderPoly = new CD3DSquarePoly();
            {
                // Dividing by scale cancels the enlargement so the rectangle lands on the glyph's
                // true place. E.g. scale 2, PrevBearing 0.1, stroke 0.02 gives left 0.29, which
                // the scale-and-shift maps back to 0.08, i.e. PrevBearing minus stroke.
                double lefttop_x = 0.5 - (0.5 - PrevBearing + Parent.TotalStrokeWidth) / scale;
                double lefttop_y = 0.5 - (0.5 - TopPosition) / scale;
                double width = RenderingWidth / scale;
                double height = RenderingHeight / scale;

                CD3D10Wrapper.CalcD3DSquarePoly(new Rect(lefttop_x, lefttop_y, width, height), RenderPoly, matrix1);
            }

            // Calculates a matrix for hit testing.
            DesignMatrix4x4 matrix2 = new DesignMatrix4x4();
            // Same as matrix1 without the scale-about-centre step, so the hit-test quad is the
            // plain unit cell.
            if (Parent.AnimationType == TextAnimationType.Letter) 
            {
                MatrixCalculator.Mul(matrix2, Parent.GetRenderMatrix(this, rendertarget));
                MatrixCalculator.MatrixTranslation(matrix2, OffsetX, OffsetY, 0);
            }
            else
            {
                MatrixCalculator.MatrixTranslation(matrix2, OffsetX, OffsetY, 0);
                MatrixCalculator.Mul(matrix2, Parent.GetRenderMatrix(this, rendertarget));
            }
            MatrixCalculator.Mul(matrix2, matrix);

            CD3DSquarePoly hittestpoly = new CD3DSquarePoly();
            CD3D10Wrapper.CalcD3DSquarePoly(new Rect(0, 0, 1, 1), hittestpoly, matrix2);

            HitTestPoly = hittestpoly;
            MyMatrix = matrix2;
        }

        public DesignMatrix4x4 GetValidArea() 
        {
            DesignMatrix4x4 valid_matrix = new DesignMatrix4x4();
            // The translation equals RenderPoly's left and top for scale 2, e.g. 0.25+(0.1-0.02)/2
            // = 0.29. The scaling by 2/RenderingWidth and 2/RenderingHeight then maps that
            // rectangle onto the unit square.
            MatrixCalculator.MatrixTranslation(valid_matrix, -(0.25 + (PrevBearing - Parent.TotalStrokeWidth) / 2), -(0.25 + TopPosition / 2), 0);
            MatrixCalculator.MatrixScaling(valid_matrix, 2 / RenderingWidth, 2 / RenderingHeight, 1);
            return valid_matrix;
        }

        /// <summary>
        /// Each candidate is 1 plus twice how far an edge passes the unit cell, giving the side of
        /// a square centred on 0.5 that contains it. E.g. RenderingWidth 1.3 gives 1.6, spanning
        /// -0.3..1.3. The result is never below 1.
        /// </summary>
        public double CalcSize() 
        {
            double maxlen = 1.0;
            if (Vertical)
            {
                // Vertical text measures width from the cell's horizontal pitch and height from
                // the vertical ABC advance.
                maxlen = Math.Max(maxlen, 1 - (PrevBearing - Parent.TotalStrokeWidth) * 2);
                maxlen = Math.Max(maxlen, 1 + (VertWordRenderingWidth - 1) * 2);
                maxlen = Math.Max(maxlen, 1 + (VertTopPosition + Parent.TotalStrokeWidth - 1) * 2);
                maxlen = Math.Max(maxlen, 1 + (VertTopPosition + VertDefaultWordBearing + Parent.TotalStrokeWidth - 1) * 2);
            }
            else
            {
                maxlen = Math.Max(maxlen, 1 - (PrevBearing - Parent.TotalStrokeWidth) * 2);
                maxlen = Math.Max(maxlen, 1 + (RenderingWidth - 1) * 2);
                maxlen = Math.Max(maxlen, 1 + (_geometry.BaseLine + Parent.TotalStrokeWidth - 1) * 2);
                maxlen = Math.Max(maxlen, 1 + (RenderingHeight + TopPosition - 1) * 2);
            }
            return maxlen;
        }

        #region IMatrixHandlingControl

        /// <summary>
        /// In Letter mode each Align property reports this glyph's own bounds: left bearing, top,
        /// A+B right edge and baseline. Otherwise the parent's shared bounds are used so all
        /// letters line up on the whole text.
        /// </summary>
        public double AlignLeft
        {
            get
            {
                if (Parent.AnimationType == TextAnimationType.Letter)
                {
                    return PrevBearing;
                }
                else
                {
                    return Parent.AlignLeft;
                }
            }
        }

        public double AlignTop
        {
            get
            {
                if (Parent.AnimationType == TextAnimationType.Letter)
                {
                    return TopPosition;
                }
                else
                {
                    return Parent.AlignTop;
                }
            }
        }

        public double AlignRight
        {
            get
            {
                if (Parent.AnimationType == TextAnimationType.Letter)
                {
                    return _geometry.AbcA + _geometry.AbcB;
                }
                else
                {
                    return Parent.AlignRight;
                }
            }
        }

        public double AlignBottom
        {
            get
            {
                if (Parent.AnimationType == TextAnimationType.Letter)
                {
                    return _geometry.BaseLine;
                }
                else
                {
                    return Parent.AlignBottom;
                }
            }
        }

        /// <summary>
        /// Every letter transforms about the parent's origin.
        /// </summary>
        public Point TransformOrigin 
        {
            get { return Parent.TransformOrigin; }
        }

        public double GetMyAspect(CD2DRenderTarget rendertarget)
        {
            // Aspect and both render ratios are fixed at 1, so letters are treated as unit
            // squares.
            return 1;
        }

        public virtual double GetHorzRenderRatio()
        {
            return 1;
        }

        public virtual double GetVertRenderRatio()
        {
            return 1;
        }

        #endregion

        public long Charactor { get; private set; }

        /// <summary>
        /// Read by most calculations and properties below, so it must be assigned before them.
        /// </summary>
        public IFormattedControl Parent { get; set; }

        public double RenderScale { get; private set; }

        public CD3DSquarePoly Poly { get; private set; }

        public CD3DSquarePoly RenderPoly { get; private set; }


        public CD3DSquarePoly HitTestPoly { get; private set; }

        public DesignMatrix4x4 MyMatrix { get; private set; }

        public bool IsVisible { get; set; }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        public double FixOffsetX { get; set; }

        public double FixOffsetY { get; set; }

        public CD2DLetterPathGeometry Geometry { get { return _geometry; } }

        #region for Horizontal

        public double NextBearing { get { return _geometry.AbcC; } }

        public double PrevBearing { get { return _geometry.AbcA; } }

        /// <summary>
        /// Subtracting the stroke width leaves room for the outline above the glyph, e.g. 0.2 + 0 -
        /// 0.02 = 0.18.
        /// </summary>
        public double TopPosition { get { return _topposition + _vertadjust - Parent.TotalStrokeWidth; } }

        /// <summary>
        /// Full advance: left bearing, ink width and right bearing.
        /// </summary>
        public double DefaultWordBearing { get { return _geometry.AbcA + _geometry.AbcB + _geometry.AbcC; } }

        public double WordWidth { get { return _geometry.AbcB; } }

        public double HorzCenterPos { get { return (_geometry.AbcA + _geometry.AbcB / 2); } }

        public double VertCenterPos { get { return (_topposition + _geometry.BaseLine) / 2 + _vertadjust; } }

        public double WordHeight { get { return _adjsutheight; } }

        /// <summary>
        /// The stroke adds to both sides.
        /// </summary>
        public double RenderingHeight { get { return WordHeight + Parent.TotalStrokeWidth * 2; } }

        /// <summary>
        /// A glyph with no ink width, such as a blank, gets no stroke margin either.
        /// </summary>
        public double RenderingWidth { get { return (WordWidth == 0) ? 0 : WordWidth + Parent.TotalStrokeWidth * 2; } }

        public double FontPitch { get; private set; }

        public bool IsChar { get { return !StringHelper.IsControl(Charactor); } }

        #endregion

        #region for Vertical

        public bool Vertical { get; set; }

        public int IsFormScope { get; set; }

        public double VertNextBearing { get { return _geometry.VertAbcC; } }

        public double VertPrevBearing { get { return _geometry.VertAbcA; } }

        public double VertWordHeight { get { return _geometry.VertAbcB; } }

        public double VertDefaultWordBearing { get { return _geometry.VertAbcA + _geometry.VertAbcB + _geometry.VertAbcC; } }

        public double VertWordWidth { get { return _geometry.HorzPitch; } }
        
        /// <summary>
        /// Like RenderingWidth, but there is no zero check, so an empty vertical glyph still gets
        /// the stroke margin.
        /// </summary>
        public double VertWordRenderingWidth { get { return VertWordWidth + Parent.TotalStrokeWidth * 2 ; } }

        public double VertTopPosition { get { return _geometry.VertTopPosition; } }

        public double VertLeftPosition { get { return _geometry.LeftPosition; } }

        #endregion


        #region others

        /// <summary>
        /// Set from the font's top bearing by Attach, and added to TopPosition and VertCenterPos.
        /// </summary>
        private double _vertadjust;
        /// <summary>
        /// Font's adjusted glyph height, returned as WordHeight.
        /// </summary>
        private double _adjsutheight;
        /// <summary>
        /// One minus the font baseline, i.e. the glyph's top measured from the cell top.
        /// </summary>
        private double _topposition;

        private CD2DLetterPathGeometry _geometry; 

        #endregion
    }
}
