/*
 * Lays out a single line of text, horizontal or vertical, by giving each entry of WordParts an
 * offset in font units and passing the line's bounds to the base class. RenderPreOperationBody
 * builds a scale matrix from the font size and the target's aspect ratio. It converts the parent
 * canvas size and offset into that unit space, then calls Format. Format first sets the FixOffsetX
 * and FixOffsetY positions, which do not depend on alignment; it then places parts along X itself
 * or hands off to FormatVert. Both align the measured extent inside LayoutWidth by LayoutHeight,
 * using the Get*Size and Get*TopPos helpers, which include stroke padding on both sides and any
 * shift caused by negative pitch.
 */
namespace Quarovan.WPFLib.Control.PhotoMovie
{
    #region using

    using Quarovan.WPFLib.Behavior;
    using Quarovan.WPFLib.Common;
    using Quarovan.WPFLib.Control.PhotoMovie;
    using Quarovan.WPFLib.ViewModels.PhotoMovie;
    using Quarovan.WPFLibCore;
    using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Documents;


    #endregion using

    /// <summary>
    /// Parts with a non-zero IsFormScope form a run. In vertical layout, all parts of a run share
    /// one Y and are set side by side across the column, and the run's width is recorded in a
    /// FormedPartsInfo.
    /// </summary>
    public class TextSingleLineFormatControl : TextFormatterControlBase
    {
        #region Member

        /// <summary>
        /// アニメーションのデフォルトの基幅
        /// </summary>
        private double _basiccanvaswidth = 1;

        /// <summary>
        /// アニメーションのデフォルトの基高
        /// </summary>
        private double _basiccanvasheight = 1;
        #endregion Member

        #region Initialize/Terminate

        public TextSingleLineFormatControl()
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void DataBinding()
        {
            base.DataBinding();
        }

        #endregion Initialize/Terminate

        #region Logic
        protected override void RenderPreOperationBody(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, Point parentoffset)
        {
            DesignMatrix4x4 matrix4x4 = new DesignMatrix4x4();
            // MT11 and MT22 of this fresh matrix are read later as the factors from font units to
            // layout units on X and Y. X also takes the logical aspect and, in the next call, the
            // inverse of the target's aspect ratio.
            MatrixCalculator.MatrixScaling(matrix4x4, FontSize * CalcLogicalAspect(), FontSize, 1.0);
            MatrixCalculator.MatrixScaling(matrix4x4, 1.0 / rendertarget.GetAspectRatio(), 1.0, 1.0);
            if (ParentCanvas != null)
            {
                // Dividing the canvas size by the scale gives the canvas in font units: a
                // 1920-wide canvas with MT11 of 48 gives a basic width of 40.
                _basiccanvaswidth = ParentCanvas.Width / matrix4x4.MT11;
                _basiccanvasheight = ParentCanvas.Height / matrix4x4.MT22;
            }
            else
            {
                // Without a parent canvas, the basic size falls back to one font unit each way.
                _basiccanvaswidth = 1;
                _basiccanvasheight = 1;
            }
            // The parent offset is converted the same way, so Format can add it to part offsets,
            // which are in font units.
            ParentOffset.X = parentoffset.X / matrix4x4.MT11;
            ParentOffset.Y = parentoffset.Y / matrix4x4.MT22;
            this.Format(matrix4x4);
        }
        /// <summary>
        /// 文字の横幅を計算する
        /// </summary>
        /// <returns>横幅</returns>
        private double GetHorzSize()
        {
            double horzsize = 0;
            double minoffset = 0;
            double offset = 0;
            // WordParts[0] is read unconditionally, so at least one part must exist. The first
            // part's width is the starting extent, and only parts with IsChar set extend it.
            horzsize = WordParts[0].WordWidth;
            if(WordPitchHorz >= 0)
            {
                // With non-negative pitch the pen moves right. Each later character is placed
                // after its previous bearing, horzsize keeps the rightmost edge and minoffset the
                // leftmost start; minoffset can only drop below zero through negative bearings.
                offset = (WordParts[0].WordWidth + WordParts[0].NextBearing) * WordPitchHorz;
                for (int i = 1; i < WordParts.Count; i++)
                {
                    if (WordParts[i].IsChar)
                    {
                        offset += WordParts[i].PrevBearing * WordPitchHorz;
                        if (horzsize < offset + WordParts[i].WordWidth)
                        {
                            horzsize = offset + WordParts[i].WordWidth;
                        }
                        if (minoffset > offset)
                        {
                            minoffset = offset;
                        }
                        offset += (WordParts[i].WordWidth + WordParts[i].NextBearing) * WordPitchHorz;
                    }
                }
            }
            else
            {
                // With negative pitch every step is multiplied by a negative number, so offset
                // runs leftward. minoffset then records how far left characters reach, which
                // widens the result.
                offset = WordParts[0].PrevBearing * WordPitchHorz;
                for (int i = 1; i < WordParts.Count; i++)
                {
                    if (WordParts[i].IsChar)
                    {
                        offset += (WordParts[i].WordWidth + WordParts[i].NextBearing) * WordPitchHorz;
                        if (horzsize < offset + WordParts[i].WordWidth)
                        {
                            horzsize = offset + WordParts[i].WordWidth;
                        }
                        if (minoffset > offset)
                        {
                            minoffset = offset;
                        }
                        offset += WordParts[i].PrevBearing * WordPitchHorz;
                    }
                }
            }
            // Two characters of width 0.5 with zero bearings, at pitch 1 and stroke 0.05: the
            // right edge reaches 1.0 and minoffset stays 0, giving 1.0 + 0.1 = 1.1.
            return horzsize - minoffset + TotalStrokeWidth * 2;
        }
        /// <summary>
        /// 文字の先頭位置を計算する
        /// </summary>
        /// <returns>先頭位置</returns>
        private double GetTopPos()
        {
            double pos = 0;
            double offset = 0;
            // Returns the left padding for horizontal layout: the stroke width, plus, for negative
            // pitch, the distance to the leftmost running offset. At pitch -1 with two parts of
            // width 0.5 and zero bearings, offset becomes -0.5, so the result is 0.5 plus the
            // stroke width.
            if (WordPitchHorz < 0)
            {
                offset = 0;
                for (int i = 1; i < WordParts.Count; i++)
                {
                    offset += (WordParts[i - 1].PrevBearing + WordParts[i].WordWidth + WordParts[i].NextBearing) * WordPitchHorz;
                    if (pos > offset)
                    {
                        pos = offset;
                    }
                }
                pos = -pos;
            }
            return pos + TotalStrokeWidth;
        }

        /// <summary>
        /// 文字の縦幅を計算する
        /// </summary>
        /// <returns>縦幅</returns>
        private double GetVertSize()
        {
            double vertsize = 0;
            double minoffset = 0;
            double offset = 0;
            // The first part's default vertical advance less its next bearing seeds the extent.
            // With negative WordPitchVert nothing else is added, so this seed plus stroke padding
            // is returned.
            vertsize = WordParts[0].VertDefaultWordBearing - WordParts[0].VertNextBearing;
            if (WordPitchVert >= 0)
            {
                offset = 0;
                int isformscope = 0;
                // The loop starts at index 0, and non-character parts neither move the offset nor
                // change isformscope.
                for (int i = 0; i < WordParts.Count; i++)
                {
                    if (WordParts[i].IsChar)
                    {
                        if (WordParts[i].IsFormScope != 0)
                        {
                            // Only the first part of a run adds to the height, by its
                            // RenderingHeight, and the pen advances once per run. Later parts with
                            // the same scope value are skipped, because FormatVert places them at
                            // the same Y.
                            if (WordParts[i].IsFormScope != isformscope)
                            {
                                if (vertsize < offset + WordParts[i].RenderingHeight)
                                {
                                    vertsize = offset + WordParts[i].RenderingHeight;
                                }
                                if (minoffset > offset)
                                {
                                    minoffset = offset;
                                }
                                offset += WordParts[i].RenderingHeight * WordPitchVert;
                            }
                        }
                        else
                        {
                            offset += WordParts[i].VertPrevBearing * WordPitchVert;
                            if (vertsize < offset + WordParts[i].VertWordHeight)
                            {
                                vertsize = offset + WordParts[i].VertWordHeight;
                            }
                            if (minoffset > offset)
                            {
                                minoffset = offset;
                            }
                            offset += (WordParts[i].VertWordHeight + WordParts[i].VertNextBearing) * WordPitchVert;
                        }
                        isformscope = WordParts[i].IsFormScope;
                    }
                }
            }
            // A plain character with VertDefaultWordBearing and VertWordHeight of 1 and zero other
            // bearings, followed by a two-part run of RenderingHeight 1, at pitch 1, reaches 2.
            // The result is 2 plus twice the stroke width.
            return vertsize - minoffset + TotalStrokeWidth * 2;
        }
        /// <summary>
        /// 文字の先頭位置を計算する
        /// </summary>
        /// <returns>先頭位置</returns>
        private double GetVertTopPos()
        {
            // Vertical layout has no negative-pitch shift, so the leading pad is just the stroke
            // width.
            double pos = 0;
            return pos + TotalStrokeWidth;
        }
        /// <summary>
        /// 文字の横幅を計算する
        /// </summary>
        /// <returns>横幅</returns>
        protected override double GetHorzSize(int index, int count)
        {
            // Both overrides measure the whole line, whatever index and count are passed.
            return GetHorzSize();
        }
        protected override double GetVertSize(int index, int count)
        {
            return GetVertSize();
        }
        protected double GetVertHorzSize(List<FormedPartsInfo> info)
        {
            // Measures the width of a vertical column. It also appends one FormedPartsInfo per run
            // to info, in the order the runs appear. FormatVert passes a new empty list and reads
            // the entries by position, so each entry matches a run start found with the same
            // scope-change test.
            double horzsize = WordParts[0].VertWordRenderingWidth + TotalStrokeWidth * 2;
            double offset = 0;
            int isformscope = 0;
            for (int i = 0; i < WordParts.Count; i++)
            {
                WordPartDesignInfo part = WordParts[i];
                if (part.IsFormScope != 0)
                {
                    // A run closes when a different non-zero scope starts or when a part outside
                    // any run follows. Its width is the sum of its parts' DefaultWordBearing plus
                    // stroke on both sides, e.g. two parts of 0.5 with stroke 0.05 give 1.1.
                    if (part.IsFormScope != isformscope && isformscope != 0)
                    {
                        offset += TotalStrokeWidth * 2;
                        horzsize = Math.Max(horzsize, offset);
                        FormedPartsInfo fpinfo = new FormedPartsInfo();
                        fpinfo.Index = isformscope;
                        fpinfo.Width = offset;
                        info.Add(fpinfo);
                        offset = 0;
                    }
                    offset += part.DefaultWordBearing;
                }
                else
                {
                    if (isformscope != 0)
                    {
                        offset += TotalStrokeWidth * 2;
                        horzsize = Math.Max(horzsize, offset);
                        FormedPartsInfo fpinfo = new FormedPartsInfo();
                        fpinfo.Index = isformscope;
                        fpinfo.Width = offset;
                        info.Add(fpinfo);
                    }
                    else
                    {
                        // A part outside any run is measured on its own: its rendering width less
                        // its previous bearing, plus stroke padding.
                        offset = part.VertWordRenderingWidth - part.PrevBearing + TotalStrokeWidth * 2;
                        horzsize = Math.Max(horzsize, offset);
                    }
                    offset = 0;
                }
                isformscope = part.IsFormScope;
            }
            // A run that reaches the end of the text is closed here, with the stroke width on
            // both sides as above.
            if (isformscope != 0)
            {
                offset += TotalStrokeWidth * 2;
                horzsize = Math.Max(horzsize, offset);
                FormedPartsInfo fpinfo = new FormedPartsInfo();
                fpinfo.Index = isformscope;
                fpinfo.Width = offset;
                info.Add(fpinfo);
            }

            return horzsize;
        }
        private void CalcFixHorzPos()
        {
            double x = 0;
            foreach (var part in WordParts)
            {
                // Vertical text gives every part an X of 0. Horizontal text gives each part the
                // running sum of DefaultWordBearing times pitch, e.g. bearing 0.5 at pitch 1.2
                // gives 0, 0.6, 1.2.
                if (Vertical)
                {
                    part.FixOffsetX = x;
                }
                else
                {
                    part.FixOffsetX = x;
                    x += part.DefaultWordBearing * WordPitchHorz;
                }
            }
        }
        private void CalcFixVertPos()
        {
            int prevscope = 0;
            double vertoffset = 0;
            double offset = 0;
            // Vertical text starts at the first part's VertTopPosition. Run parts all take the Y
            // where their run began, and the pen moves once per run by RenderingHeight times
            // pitch; other parts advance by VertDefaultWordBearing times pitch. Horizontal text
            // copies each part's TopPosition.
            if (Vertical)
            {
                offset = WordParts[0].VertTopPosition;
            }
            foreach (var part in WordParts)
            {
                if (Vertical)
                {
                    if (part.IsFormScope != 0)
                    {
                        if (part.IsFormScope != prevscope)
                        {
                            vertoffset = offset;
                            offset += part.RenderingHeight * WordPitchVert;
                        }
                        part.FixOffsetY = vertoffset;
                    }
                    else
                    {
                        part.FixOffsetY = offset;
                        offset += part.VertDefaultWordBearing * WordPitchVert;
                    }
                }
                else
                {
                    part.FixOffsetY = part.TopPosition;
                }
                prevscope = part.IsFormScope;
            }
        }
        private void FormatVert(DesignMatrix4x4 matrix)
        {
            Size layoutsize = new Size(LayoutWidth, LayoutHeight);
            // WordRenderInfo is rebuilt with fresh view models only when its length differs from
            // the part count; otherwise the existing entries are kept.
            if (this.WordRenderInfo.Length != this.WordParts.Count)
            {
                this.WordRenderInfo = new RenderInfoViewModel[this.WordParts.Count];
                for (int i = 0; i < this.WordParts.Count; i++)
                {
                    this.WordRenderInfo[i] = new RenderInfoViewModel();
                }
            }
            double top = 0;
            // Alignment is computed in layout units, then divided by MT22 to return to font units.
            // With height 300, MT22 100 and an extent of 1.2, bottom alignment gives 180 layout
            // units, or 1.8 font units, before the stroke pad is added.
            double vertsize = GetVertSize() * matrix.MT22;
            switch (TextAlignVert)
            {
                case ObjectAlignVert.Bottom:
                    top = layoutsize.Height - vertsize;
                    break;
                case ObjectAlignVert.Center:
                    top = (layoutsize.Height - vertsize) / 2;
                    break;
                case ObjectAlignVert.Top:
                default:
                    break;
            }
            top /= matrix.MT22;
            top += GetVertTopPos();
            // For non-negative pitch, a run's parts all get the Y where the run started, and the
            // pen moves once per run.
            if(WordPitchVert >= 0)
            {
                int prevscope = 0;
                double vertoffset = top;
                for (int i = 0; i < WordParts.Count; i++)
                {
                    WordPartDesignInfo part = WordParts[i];
                    if (part.IsFormScope != 0)
                    {
                        if (part.IsFormScope != prevscope)
                        {
                            vertoffset = top;
                            top += part.RenderingHeight * WordPitchVert;
                        }
                        part.OffsetY = vertoffset;
                    }
                    else
                    {
                        // The previous bearing is scaled by pitch minus one: at pitch 1 the part
                        // sits exactly at the pen, and at pitch 1.5 it moves down by half its
                        // previous bearing.
                        part.OffsetY = top + part.VertPrevBearing * (WordPitchVert - 1.0);
                        top += (part.VertDefaultWordBearing) * WordPitchVert;
                    }
                    prevscope = part.IsFormScope;
                }
            }
            // The stroke pad is taken back off the first part's Y, so the rect and render offset
            // start at the padded box's top. The height stays in font units for ParentRect and is
            // scaled by MT22 for FormatterRenderHeight.
            ParentRect.Y = ParentOffset.Y + WordParts[0].OffsetY - GetVertTopPos();
            ParentRect.Height = GetVertSize();
            FormatterRenderTopOffset = (WordParts[0].OffsetY - GetVertTopPos()) * matrix.MT22;
            FormatterRenderHeight = ParentRect.Height * matrix.MT22;

            //横方向の計算を行う。
            double left = 0;
            List<FormedPartsInfo> fpinfo = new List<FormedPartsInfo>();
            double formedw = GetVertHorzSize(fpinfo);
            
            switch (TextAlignHorz)
            {
                case ObjectAlignHorz.Right:
                    left = layoutsize.Width - matrix.MT11 * formedw;
                    left /= matrix.MT11;
                    break;
                case ObjectAlignHorz.Center:
                    // With layout width 400, MT11 of 100 and a column width of 1.1, centering
                    // gives (400 - 110) / 2 = 145 layout units, or 1.45 font units.
                    left = (layoutsize.Width - matrix.MT11 * (formedw)) / 2.0f;
                    left /= matrix.MT11;
                    break;
                case ObjectAlignHorz.Left:
                default:
                    left = 0;
                    break;
            }
            int finfoindex = 0;
            int prevscope2 = 0;
            double horzoffset = left;
            for (int i = 0; i < WordParts.Count; i++)
            {
                WordPartDesignInfo part = WordParts[i];
                if (part.IsFormScope != 0)
                {
                    if (part.IsFormScope != prevscope2)
                    {
                        // Each run is centred in the column by half the spare width, then its
                        // parts are laid left to right by DefaultWordBearing. finfoindex advances
                        // once per run start, matching the order in which GetVertHorzSize added
                        // entries.
                        FormedPartsInfo forminfo = fpinfo[finfoindex];
                        horzoffset = left + (formedw - forminfo.Width) / 2;
                        finfoindex++;
                    }
                    part.OffsetX = horzoffset;
                    horzoffset += part.DefaultWordBearing;
                }
                else
                {
                    // A part outside any run is centred in the column by its own rendering width
                    // and shifted by VertLeftPosition.
                    part.OffsetX = left + part.VertLeftPosition + (formedw - part.VertWordRenderingWidth) / 2;
                }
                prevscope2 = part.IsFormScope;
            }

            // Across the line, the formatter reports a width of one font unit, starting at the
            // first part's X.
            FormatterRenderLeftOffset = WordParts[0].OffsetX * matrix.MT11;
            FormatterRenderWidth = matrix.MT11;
            ParentRect.X = ParentOffset.X + WordParts[0].OffsetX;
            ParentRect.Width = 1;
        }
        private void Format(DesignMatrix4x4 matrix)
        {
            // Null or empty text leaves every offset and rect as last computed.
            if (string.IsNullOrEmpty(Text))
            {
                return;
            }
            // Fix positions are set before the orientation branch, so both layouts get them.
            this.CalcFixHorzPos();
            this.CalcFixVertPos();
            if (Vertical)
            {
                FormatVert(matrix);
                return;
            }
            Size layoutsize = new Size(LayoutWidth, LayoutHeight);
            //位置を計算する
            if (this.WordRenderInfo.Length != this.WordParts.Count)
            {
                this.WordRenderInfo = new RenderInfoViewModel[this.WordParts.Count];
                for (int i = 0; i < this.WordParts.Count; i++)
                {
                    this.WordRenderInfo[i] = new RenderInfoViewModel();
                }
            }
            double left = 0;
            double horzsize = GetHorzSize() * matrix.MT11;
            switch (TextAlignHorz)
            {
                case ObjectAlignHorz.Right:
                    left = layoutsize.Width - horzsize;
                    break;
                case ObjectAlignHorz.Center:
                    left = (layoutsize.Width - horzsize) / 2;
                    break;
                case ObjectAlignHorz.Left:
                default:
                    break;
            }
            left /= matrix.MT11;
            // GetTopPos adds the left pad, the stroke plus any negative-pitch shift, so the
            // leftmost glyph stays inside the measured box.
            left += GetTopPos();
            if (WordPitchHorz >= 0)
            {
                for (int i = 0; i < WordParts.Count; i++)
                {
                    WordPartDesignInfo part = WordParts[i];
                    if (i == 0)
                    {
                        // The first part's own previous bearing is cancelled, so its glyph begins
                        // at left; it then advances by its width plus next bearing times pitch.
                        // Later parts advance by DefaultWordBearing times pitch and shift by their
                        // previous bearing times (pitch - 1).
                        part.OffsetX = left - part.PrevBearing;
                        left += (part.WordWidth + part.NextBearing) * WordPitchHorz;
                    }
                    else
                    {
                        part.OffsetX = left + part.PrevBearing * (WordPitchHorz - 1.0);
                        left += (part.DefaultWordBearing) * WordPitchHorz;
                    }
                }
            }
            else
            {
                // With negative pitch the pen moves left. Each later part first steps by its width
                // plus next bearing times pitch, is placed there less its previous bearing, then
                // steps by that bearing times pitch.
                for (int i = 0; i < WordParts.Count; i++)
                {
                    WordPartDesignInfo part = WordParts[i];
                    if (i == 0)
                    {
                        part.OffsetX = left - part.PrevBearing;
                        left += (part.PrevBearing) * WordPitchHorz;
                    }
                    else
                    {
                        left += (part.WordWidth + part.NextBearing) * WordPitchHorz;
                        part.OffsetX = left - part.PrevBearing;
                        left += (part.PrevBearing) * WordPitchHorz;
                    }
                }
            }
            // Subtracting GetTopPos again makes ParentRect and the render offset start at the
            // padded box edge rather than at the first glyph.
            ParentRect.X = ParentOffset.X + WordParts[0].OffsetX - GetTopPos();
            ParentRect.Width = GetHorzSize();
            FormatterRenderLeftOffset = (WordParts[0].OffsetX - GetTopPos()) * matrix.MT11;
            FormatterRenderWidth = ParentRect.Width * matrix.MT11;

            //縦方向の計算を行う。
            double top = 0;
            // Vertical placement uses only the first part's RenderingHeight and TopPosition, and
            // all parts share the resulting Y. Bottom alignment with height 300, MT22 of 100 and
            // RenderingHeight 1.2 gives (300 - 120) / 100 = 1.8, minus TopPosition.
            switch (TextAlignVert)
            {
                case ObjectAlignVert.Bottom:
                    top = layoutsize.Height - matrix.MT22 * WordParts[0].RenderingHeight;
                    top = top / matrix.MT22 - WordParts[0].TopPosition;
                    break;
                case ObjectAlignVert.Center:
                    top = (layoutsize.Height - matrix.MT22 * WordParts[0].RenderingHeight) / 2.0f;
                    top = top / matrix.MT22 - WordParts[0].TopPosition;
                    break;
                case ObjectAlignVert.Top:
                default:
                    top -= WordParts[0].TopPosition;
                    break;
            }
            for (int i = 0; i < WordParts.Count; i++)
            {
                WordParts[i].OffsetY = top;
            }
            FormatterRenderTopOffset = WordParts[0].OffsetY * matrix.MT22;
            // The line reports a height of one font unit, matching ParentRect.Height.
            FormatterRenderHeight = matrix.MT22;
            ParentRect.Y = ParentOffset.Y + WordParts[0].OffsetY;
            ParentRect.Height = 1;
        }

        public override double GetMyAspect(CD2DRenderTarget rendertarget)
        {
            // The reported aspect is fixed at 1, whatever the render target.
            return 1.0;
        }
        #endregion Logic

        #region ReadBehavior
        public override void StandBy(StandByControlParam param)
        {
            base.StandBy(param);
        }
        public override DependencyObject HitTest(Point pt)
        {
            // The control counts as hit when the point lies inside any part's HitTestPoly. With no
            // parts, or a miss on all of them, null is returned.
            foreach (var part in this.WordParts)
            {
                if (part.HitTestPoly.IsInPoly(pt))
                {
                    return this;
                }
            }
            return null;
        }
        #endregion ReadBehavior

        #region Properties

        /// <summary>
        /// 基幅を取得します
        /// </summary>
        public override double BasicCanvasWidth
        {
            get
            {
                // Stays 1 until RenderPreOperationBody has run with a ParentCanvas; after that it
                // is the canvas width in font units.
                return _basiccanvaswidth;
            }
        }
        /// <summary>
        /// 基高を取得します
        /// </summary>
        public override double BasicCanvasHeight
        {
            get
            {
                return _basiccanvasheight;
            }
        }
        protected override bool IsAnimationTypeAll
        {
            get
            {
                // True for any AnimationType other than the enum's default value.
                if (AnimationType != default(TextAnimationType))
                    return true;
                return false;
            }
        }
        #endregion Properties
    }
}
