/*
 * Lays out text as several lines, split at line feeds, either left to right with lines stacked
 * downward or as right-to-left vertical columns, and animates or shades each line as one unit.
 * CalcLineInfo turns WordParts into the parallel arrays WordIndexPerLine and WordCountPerLine, and
 * every later step indexes them by line number. RenderPreOperationBody converts the canvas size
 * and parent offset to font units and then calls Format. Format writes each word's OffsetX and
 * OffsetY, the per-line offset and size arrays, and the bounding ParentRect. DoRenderBody then
 * draws line by line, sending a line through an offscreen texture and pixel shader when line
 * animation makes its shader effective. RecalcDelayIndex and the delay overrides give all words of
 * a line one shared animation slot.
 */
using System;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLibCore;
using System.Windows ;
using System.Collections.Generic ;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    /// <summary>
    /// Every per-line array in this class is indexed by the same line number as WordIndexPerLine
    /// and WordCountPerLine.
    /// </summary>
    public class TextSimpleMultiLineFormatControl : TextFormatterControlBase
    {
        /// <summary>
        /// Result type of GetLinePosition: VertPos counts the line starts at or before a word
        /// index, and HorzPos is that index's distance from the last such start.
        /// </summary>
        protected class LinePosition
        {
            public int VertPos { get; set; }
            public int HorzPos { get; set; }
        }
        /// <summary>
        /// Per-line left edge in font units. Format writes the aligned line start here before the
        /// top position is added, and FormatVert writes the column's left edge. Read by the shader
        /// pass in DoRenderBody and by SetDelayTime.
        /// </summary>
        protected double[] LineHorzOffset;
        /// <summary>
        /// Per-line width in font units: taken from GetHorzSizePerLine in horizontal layout, and
        /// from the column widths CalcVertWidth returns in vertical layout.
        /// </summary>
        protected double[] LineHorzWidth;
        /// <summary>
        /// Per-line top in font units; in horizontal layout every word of the line also gets this
        /// value as its OffsetY.
        /// </summary>
        protected double[] LineVertOffset;
        /// <summary>
        /// Per-column height from GetVertSizePerLine. Only FormatVert assigns it, so it is read
        /// only when Vertical is set.
        /// </summary>
        protected double[] LineVertHeight;

        /// <summary>
        /// Parent canvas size divided by the font scale, that is, in font units. It stays at 1.0
        /// until a render pass runs with a parent canvas.
        /// </summary>
        private double _basiccanvaswidth = 1.0;
        private double _basiccanvasheight = 1.0;

        public TextSimpleMultiLineFormatControl()
        {
            // Empty arrays let the line loops run zero times and satisfy the length check in
            // DoRenderBody before the first UpdateText.
            WordCountPerLine = new int[0];
            WordIndexPerLine = new int[0];
        }

        protected override void Dispose(bool disposing)
        {
            // Nothing beyond the base is released here; the textures made during drawing are
            // disposed where they are created.
            base.Dispose(disposing);
        }

        protected override void DataBinding()
        {
            // The nine line-level animation properties are bound before the base class binds its
            // own.
            DoBind(PrevLineAnimationTypeProperty);
            DoBind(PrevLineDelayTypeProperty);
            DoBind(PrevLineDeleyParamProperty);

            DoBind(PostLineAnimationTypeProperty);
            DoBind(PostLineDelayTypeProperty);
            DoBind(PostLineDeleyParamProperty);

            DoBind(LineAnimationTypeProperty);
            DoBind(LineDelayTypeProperty);
            DoBind(LineDelayParamProperty);

            base.DataBinding();
        }

        public override void UpdateText()
        {
            // The line arrays are rebuilt from the current WordParts before the base update runs.
            CalcLineInfo();
            base.UpdateText();
        }

        /// <summary>
        /// オーバーライド用関数
        /// </summary>
        protected override void RenderPreOperationBody(CD2DRenderTarget rendertarget,
            DesignMatrix4x4 matrix, Point parentoffset)
        {
            // mat3 holds only the font scaling and the render target aspect correction. Dividing
            // by its MT11 and MT22 turns layout-space sizes into the font units that Format works
            // in.
            DesignMatrix4x4 mat3 = new DesignMatrix4x4();
            MatrixCalculator.MatrixScaling(mat3, FontSize * CalcLogicalAspect(), FontSize, 1.0);
            MatrixCalculator.MatrixScaling(mat3, 1.0 / rendertarget.GetAspectRatio(), 1.0, 1.0);

            // Without a parent canvas, the basic canvas falls back to a unit size.
            if (ParentCanvas != null)
            {
                _basiccanvaswidth = ParentCanvas.Width / mat3.MT11;
                _basiccanvasheight = ParentCanvas.Height / mat3.MT22;
            }
            else
            {
                _basiccanvaswidth = 1.0;
                _basiccanvasheight = 1.0;
            }

            // The parent offset is also stored in font units, because Format adds it to ParentRect
            // after alignment.
            ParentOffset.X = parentoffset.X / mat3.MT11;
            ParentOffset.Y = parentoffset.Y / mat3.MT22;

            // Format runs on every pre-operation pass, so word offsets follow the latest font size
            // and target aspect.
            Format(mat3);
        }

        protected override void DoRenderBody(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            // Inactive controls draw nothing. The argument checks come after this return, so null
            // arguments raise no error while the control is inactive.
            if (!Active)
            {
                return;
            }
            if (rendertarget == null)
            {
                throw new PhotoMovieException(BasicErrorCode.Parameter, "rendertarget", GetType());
            }
            if (matrix == null)
            {
                throw new PhotoMovieException(BasicErrorCode.Parameter, "matrix", GetType());
            }
            // The loop below indexes both arrays by the same line number, so their lengths must
            // match.
            if (WordIndexPerLine.Length != WordCountPerLine.Length)
            {
                throw new PhotoMovieException(BasicErrorCode.InternalError, "count of WordIndexPerLine is not equal count of WordCountPerLine", GetType());
            }

            // Unlike the pre-operation matrix, this one also multiplies in the caller's matrix, so
            // it maps font units onto the target.
            DesignMatrix4x4 mat3 = new DesignMatrix4x4();
            MatrixCalculator.MatrixScaling(mat3, FontSize * CalcLogicalAspect(), FontSize, 1.0);
            MatrixCalculator.MatrixScaling(mat3, 1.0 / rendertarget.GetAspectRatio(), 1.0, 1.0);
            MatrixCalculator.Mul(mat3, matrix);

            {
                // RenderMatrix gets a copy of mat3 combined with this control's own matrix and
                // shifted by the first word's offset. mat3 itself stays unshifted for the per-line
                // draws.
                DesignMatrix4x4 mat5 = new DesignMatrix4x4();
                mat5.Copy(mat3);
                RenderWidth = 1.0;
                RenderHeight = 1.0;
                MatrixCalculator.Mul(mat5, GetMyMatrix(rendertarget));
                if (WordParts != null)
                {
                    MatrixCalculator.MatrixTranslation(mat5, WordParts[0].OffsetX, WordParts[0].OffsetY, 0.0);
                }
                RenderMatrix = mat5;
            }

            // Each line is drawn separately, starting at word WordIndexPerLine[i] and covering
            // WordCountPerLine[i] words. Words outside every line, such as the line breaks, are
            // not drawn by this loop.
            for (int i = 0; i < WordIndexPerLine.Length; i++ )
            {
                int begin = WordIndexPerLine[i];
                int count = WordCountPerLine[i];
                ShaderResult result = ShaderResult.None;
                // In line animation, timing is computed per line from the action index of the
                // line's first word; RecalcDelayIndex gives that same index to every word of the
                // line. A line whose shader result is fully transparent is skipped.
                if (AnimationType == TextAnimationType.Line)
                {
                    long time = StageSelect(CurrentTime);
                    GetNormalStageTime(CurrentTime);
                    DelayAndRatio drcount = GetDelayAndRatio(GetAnimationTargetCount(WordParts));
                    GetDelayAndRatioNormalArea(GetAnimationTargetCount(WordParts));
                    var actarray = GetActionIndexArray();
                    int actionindex = actarray[begin];
                    AnimationTime = GetAnimationTime(time, drcount, actionindex, begin);
                    result = GetShaderReseult();
                    if (ShaderResultCalc.IsShaderTransparent(result))
                    {
                        continue;
                    }
                }
                // A line with an effective shader is drawn offscreen first and then composited
                // through the pixel shader. All other lines, and every line outside line
                // animation, are drawn straight to the target.
                if (AnimationType == TextAnimationType.Line && ShaderResultCalc.IsShaderEffective(result))
                {
                    // Only the first rectangle returned is used. If that area is empty or has zero
                    // size, nothing is drawn for the line at all.
                    Rect[] validArea = TextControl.CalcValidArea(WordParts, begin, count);
                    if (validArea[0].IsEmpty == false && validArea[0].Width > 0 && validArea[0].Height > 0)
                    {
                        // The temporary texture matches the target size and is cleared to fully
                        // transparent before the line is drawn into it. Both objects are released
                        // in the finally block, even when drawing or the shader throws.
                        DesignTexture tex = new DesignTexture();
                        CD2DRenderTarget tempRenderTarget = new CD2DRenderTarget();
                        try
                        {
                            Size size = rendertarget.GetSize();
                            tex.CreateTexture(D3DTextureType.Texture1G, (int)(size.Width), (int)(size.Height));
                            tempRenderTarget.CreateRenderTarget(tex);
                            tempRenderTarget.ClearScreen(new DesignColor { Red = 0, Green = 0, Blue = 0, Alpha = 0 });
                            tempRenderTarget.FlushRenderTarget();
                            DoRenderBody(tempRenderTarget, mat3, begin, count);
                            // AnimationTime is computed again for this line after the offscreen
                            // draw and before the shader pass below.
                            long time = StageSelect(CurrentTime);
                            GetNormalStageTime(CurrentTime);
                            DelayAndRatio drcount = GetDelayAndRatio(GetAnimationTargetCount(WordParts));
                            GetDelayAndRatioNormalArea(GetAnimationTargetCount(WordParts));
                            var actarray = GetActionIndexArray();
                            int actionindex = actarray[begin];
                            AnimationTime = GetAnimationTime(time, drcount, actionindex, begin);

                            DesignMatrix4x4 texMat = new DesignMatrix4x4();
                            // The shader scale is the vertical scale of mat3 times the parent
                            // canvas rendering height. scaleh rescales it by the target's
                            // height-to-width ratio; for example, scale 0.2 on a 1920x1080 target
                            // gives 0.2 / 1920 * 1080 = 0.1125.
                            double scale = MatrixCalculator.CalcScaleVert(mat3);
                            Size parentSize = ParentCanvas.GetRenderingScale();
                            scale *= parentSize.Height;
                            double scaleh = scale / size.Width * size.Height;
                            // vertexMat maps a unit quad onto this line's box. It is scaled to the
                            // line size, moved to the line offset (adding the first word's
                            // TopPosition), and then passed through the same font and aspect
                            // scaling and caller matrix as mat3.
                            DesignMatrix4x4 vertexMat = new DesignMatrix4x4();
                            double trx = LineHorzOffset[i];
                            double trz = LineVertOffset[i] + WordParts[0].TopPosition;
                            double sx = 1.0;
                            double sz = 1.0;
                            // Both branches take the width from LineHorzWidth. The height is the
                            // column height in vertical layout and the first word's rendering
                            // height in horizontal layout, so every horizontal line box is as tall
                            // as the first word.
                            if (Vertical)
                            {
                                sx = LineHorzWidth[i];
                                sz = LineVertHeight[i];
                            }
                            else
                            {
                                sx = LineHorzWidth[i];
                                sz = WordParts[0].RenderingHeight;
                            }

                            MatrixCalculator.MatrixScaling(vertexMat, sx, sz, 1.0);
                            MatrixCalculator.MatrixTranslation(vertexMat, trx, trz, 0.0);
                            MatrixCalculator.MatrixScaling(vertexMat, FontSize * CalcLogicalAspect(), FontSize, 1.0);
                            MatrixCalculator.MatrixScaling(vertexMat, 1.0 / rendertarget.GetAspectRatio(), 1.0, 1.0);
                            MatrixCalculator.Mul(vertexMat, matrix);
                            vertexMat = MatrixCalculator.RevTo2DMatrix(vertexMat);
                            // The valid area is grown by the margin the shader needs and then
                            // normalized; if that leaves an empty rectangle, the shader pass is
                            // skipped.
                            Thickness need = ShaderNeedsArea(size, scaleh, scale);
                            Rect needArea = RectCalculator.CalcRect(validArea[0], need);
                            needArea = RectCalculator.NormalizeRect(needArea);
                            if (needArea.IsEmpty == false && needArea.Width > 0 && needArea.Height > 0)
                            {
                                // The offscreen texture reaches the real target through the
                                // shader, with the same rectangle passed as both source and
                                // destination.
                                DoStagingPixelShader(rendertarget, tex, needArea, needArea, texMat, scaleh, scale, true, true, vertexMat);
                            }
                        }
                        finally
                        {
                            tempRenderTarget.Dispose();
                            tex.Dispose();
                        }
                    }
                }
                else
                {
                    DoRenderBody(rendertarget, mat3, begin, count);
                }
            }
        }

        // private function
        private void DoRenderBody(CD2DRenderTarget rendertarget,
            DesignMatrix4x4 mat, int begin, int count)
        {
            // Edge-first handling applies when EdgeFirst is set or the animation is not per
            // letter. Non-letter animation always takes the tiny edge-first path.
            if (EdgeFirst || AnimationType != TextAnimationType.Letter)
            {
                if ((IsSimple && InnerUsePixelShader == false)
                    || AnimationType != TextAnimationType.Letter)
                {
                    DoRenderBodyTinyEdgeFirst(rendertarget, mat, begin, count);
                    return;
                }
                // Edge-first letter animation in a non-simple setup uses the full edge-first path,
                // except during a simple preview, which falls through to the effect-first choice
                // below.
                if (MyStatus != PlayStatus.Preview
                    || PreviewSimple == false)
                {
                    DoRenderBodyEdgeFirst(rendertarget, mat, begin, count);
                    return;
                }
            }
            // Simple text takes the tiny path when a pixel shader is involved and the direct path
            // otherwise. Non-simple text always takes the full effect-first path.
            if(IsSimple)
            {
                if (InnerUsePixelShader || IsShaderEffects(FacePixelShaders))
                {
                    DoRenderBodyTinyEffectFirst(rendertarget, mat, begin, count);
                }
                else
                {
                    DoRenderBodyDirectEffectFirst(rendertarget, mat, begin, count);
                }
            }
            else
            {
                DoRenderBodyEffectFirst(rendertarget, mat, begin, count);
            }
        }

        /// <summary>
        /// Returns null for an index past the last word. VertPos counts the line starts at or
        /// before pos, and HorzPos is pos minus the last of them. For example, with starts [0, 3],
        /// pos 4 gives VertPos 2 and HorzPos 1, and pos 1 gives VertPos 1 and HorzPos 1.
        /// </summary>
        private LinePosition GetLinePosition(int pos)
        {
            if (pos >= WordParts.Count)
            {
                return null;
            }
            LinePosition pos2 = new LinePosition();
            pos2.VertPos = 0;
            pos2.HorzPos = pos - 0;
            int vert = 0;
            foreach (int index in WordIndexPerLine)
            {
                if (pos < index)
                {
                    break;
                }
                vert++;
                pos2.HorzPos = pos - index;
            }
            pos2.VertPos = vert;
            return pos2;
        }

        private int GetLineCount(int pos)
        {
            if (pos >= WordParts.Count)
            {
                return 0;
            }
            for (int i = 0; i < WordIndexPerLine.Length; i++)
            {
                if (pos < WordIndexPerLine[i] + WordCountPerLine[i])
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        ///  カウントのためのインデックスを作る
        /// </summary>
        private void CalcLineInfo()
        {
            // Walks WordParts once. pos is always the index of the word after the current one, so
            // a new line begins just after each break. A word with character code 10 (line feed)
            // closes the current line even when it holds no words, so blank lines get entries with
            // count 0. Non-character words at the start of a line are skipped by moving the line
            // start past them; later non-character words are counted. For "AB", a break and "C",
            // the result is indexes [0, 3] and counts [2, 1].
            List<int> countarray = new List<int>();
            List<int> wordarray = new List<int>();
            int count = 0;
            int pos = 0;
            int currentBeginPos = 0;
            foreach (var cword in WordParts)
            {
                pos++;
                if (cword.Charactor == 10)
                {
                    countarray.Add(count);
                    wordarray.Add(currentBeginPos);
                    count = 0;
                    currentBeginPos = pos;
                }
                else if (count == 0 && cword.IsChar == false)
                {
                    currentBeginPos = pos;
                    continue;
                }
                else
                {
                    count++;
                }
            }
            // Text after the last break forms a final line. A trailing break, or only leading
            // non-character words, adds nothing.
            if (count != 0)
            {
                countarray.Add(count);
                wordarray.Add(currentBeginPos);
            }
            WordCountPerLine = countarray.ToArray();
            WordIndexPerLine = wordarray.ToArray();
        }

        /// <summary>
        /// Lays lines out as columns stepping left from 0 by pitch, and returns the overall width.
        /// Each column's width is appended to linewidth, and each run of words sharing a nonzero
        /// IsFormScope is appended to info as a group, in the order FormatVert reads them back. A
        /// group's width is the sum of its words' DefaultWordBearing plus two stroke widths,
        /// centered on current + NPitch / 2.
        /// </summary>
        private double CalcVertWidth(List<double> linewidth, List<FormedPartsInfo>  info)
        {
            double Left = 0;
            double Right = 0;
            double current = 0;
            double NLeft = 0;
            double NRight = 0;
            double NCurrent = 0;
            int nbefore = 0;
            // With no words the width is zero and nothing is appended.
            if (WordParts.Count <= 0)
                return 0;
            // pitch is the column step including WordPitchHorz. NPitch is the unscaled first-word
            // column width used to center groups.
            double pitch = WordParts[0].VertWordWidth*WordPitchHorz;
            double NPitch = WordParts[0].VertWordWidth;
            for (int line = 0; line < WordIndexPerLine.Length; line++)
            {
                // The per-column extents start inverted so that the first word or group sets them.
                // Left and Right start at 0, so the overall width always includes the first
                // column's origin.
                NLeft = Double.MaxValue;
                NRight = Double.MinValue;
                NCurrent = 0;
                nbefore = 0;
                for (int i = 0; i < WordCountPerLine[line]; i++)
                {
                    WordPartDesignInfo word = WordParts[WordIndexPerLine[line] + i];
                    if (word.IsFormScope != 0)
                    {
                        // A word in a different nonzero group from the previous word closes the
                        // previous group before its own bearing starts a new sum.
                        if (word.IsFormScope != nbefore && nbefore != 0)
                        {
                            NCurrent += TotalStrokeWidth * 2;
                            FormedPartsInfo pinfo = new FormedPartsInfo();
                            pinfo.Index = nbefore;
                            pinfo.Width = NCurrent;
                            double limit = current + NPitch / 2;
                            Left = Math.Min(Left, limit - NCurrent / 2);
                            Right = Math.Max(Right, limit + NCurrent / 2);
                            NLeft = Math.Min(NLeft, limit - NCurrent / 2);
                            NRight = Math.Max(NRight, limit + NCurrent / 2);

                            info.Add(pinfo);
                            NCurrent = 0;
                        }
                        NCurrent += word.DefaultWordBearing;
                    }
                    else
                    {
                        // A word outside any group closes a group that ended on the previous word.
                        // Only when no group was open does it add its own extent, from its left
                        // position plus PrevBearing to its left position plus its rendering width.
                        if (nbefore != 0)
                        {
                            NCurrent += TotalStrokeWidth * 2;
                            FormedPartsInfo pinfo = new FormedPartsInfo();
                            pinfo.Index = nbefore;
                            pinfo.Width = NCurrent;
                            double limit = current + NPitch / 2;
                            Left = Math.Min(Left, limit - NCurrent / 2);
                            Right = Math.Max(Right, limit + NCurrent / 2);
                            NLeft = Math.Min(NLeft, limit - NCurrent / 2);
                            NRight = Math.Max(NRight, limit + NCurrent / 2);
                            info.Add(pinfo);
                            NCurrent = 0;
                        }
                        else
                        {
                            double onelimit = current + word.VertLeftPosition + word.PrevBearing;
                            Left = Math.Min(Left, onelimit);
                            NLeft = Math.Min(NLeft, onelimit);
                            onelimit = current + word.VertLeftPosition + word.VertWordRenderingWidth;
                            Right = Math.Max(Right, onelimit);
                            NRight = Math.Max(NRight, onelimit);
                        }
                    }
                    nbefore = word.IsFormScope;
                }
                // A group still open at the end of a line is closed here, with the stroke width
                // added as inside the loop.
                if (nbefore != 0)
                {
                    NCurrent += TotalStrokeWidth * 2;
                    FormedPartsInfo pinfo = new FormedPartsInfo();
                    pinfo.Index = nbefore;
                    pinfo.Width = NCurrent;
                    double limit = current + NPitch / 2;
                    Left = Math.Min(Left, limit - NCurrent / 2);
                    Right = Math.Max(Right, limit + NCurrent / 2);
                    NLeft = Math.Min(NLeft, limit - NCurrent / 2);
                    NRight = Math.Max(NRight, limit + NCurrent / 2);

                    info.Add(pinfo);
                }
                // The next column sits one pitch further left; for example, VertWordWidth 1.0 and
                // WordPitchHorz 1.2 put column 2 at -1.2 and column 3 at -2.4.
                current -= pitch;
                linewidth.Add(NRight - NLeft);
            }
            // The total width spans from the leftmost to the rightmost extent of all columns, plus
            // one stroke width on each side.
            return Right - Left + TotalStrokeWidth * 2;
        }

        /// <summary>
        /// In horizontal layout, each word of the line gets a cumulative FixOffsetX of
        /// DefaultWordBearing times WordPitchHorz; for example, bearings 10 and 12 with pitch 1.5
        /// give 0 and 15. In vertical layout, FixOffsetX is 0 for every word.
        /// </summary>
        private void CalcFixHorzPos(int index, int count)
        {
            double offset = 0;
            for (int i = 0; i < count; i++)
            {
                WordPartDesignInfo oneinfo = WordParts[index + i];
                if (Vertical)
                {
                    oneinfo.FixOffsetX = offset;
                }
                else
                {
                    oneinfo.FixOffsetX = offset;
                    offset += oneinfo.DefaultWordBearing * WordPitchHorz;
                }
            }
        }

        /// <summary>
        /// In vertical layout, FixOffsetY starts at the first word's VertTopPosition and advances
        /// by VertDefaultWordBearing times WordPitchVert. A group of words sharing a nonzero
        /// IsFormScope takes one slot of RenderingHeight times WordPitchVert, and all its words get
        /// that slot's start. Horizontal layout simply copies TopPosition.
        /// </summary>
        private void CalcFixVertPos(int index, int count)
        {
            int before = 0;
            double obefore = 0;
            double offset = 0;
            if (Vertical)
            {
                offset = WordParts[index].VertTopPosition;
            }
            for (int i = 0; i < count; i++)
            {
                WordPartDesignInfo oneinfo = WordParts[index + i];
                if (Vertical)
                {
                    if (oneinfo.IsFormScope != 0)
                    {
                        if (oneinfo.IsFormScope != before)
                        {
                            obefore = offset;
                            offset += oneinfo.RenderingHeight * WordPitchVert;
                        }
                        oneinfo.FixOffsetY = obefore;
                    }
                    else
                    {
                        oneinfo.FixOffsetY = offset;
                        offset += oneinfo.VertDefaultWordBearing * WordPitchVert;
                    }
                }
                else
                {
                    oneinfo.FixOffsetY = oneinfo.TopPosition;
                }
                before = oneinfo.IsFormScope;
            }
        }

        /// <summary>
        /// Runs the per-line horizontal fixed-position pass for every line built by CalcLineInfo.
        /// </summary>
        private void CalcFixHorzPos()
        {
            for (int i = 0; i < WordCountPerLine.Length; i++)
            {
                int count = WordCountPerLine[i];
                int index = WordIndexPerLine[i];
                CalcFixHorzPos(index, count);
            }
        }

        /// <summary>
        /// Runs the per-line vertical fixed-position pass for every line built by CalcLineInfo.
        /// </summary>
        private void CalcFixVertPos()
        {
            for (int i = 0; i < WordCountPerLine.Length; i++)
            {
                int count = WordCountPerLine[i];
                int index = WordIndexPerLine[i];
                CalcFixVertPos(index, count);
            }
        }

        /// <summary>
        /// Rebuilds WordRenderInfo and the line arrays when the render-info count no longer matches
        /// the word count, then fills the fixed positions. Horizontal layout aligns each line on
        /// its own width, places its words, and sets ParentRect and the FormatterRender values to
        /// the box around all lines. Vertical layout goes to FormatVert after the shared steps.
        /// </summary>
        private void Format(DesignMatrix4x4 matrix)
        {
            // Null or empty text leaves all offsets and ParentRect as they were.
            if (String.IsNullOrEmpty(Text))
            {
                return;
            }

            if (WordRenderInfo.Length != WordParts.Count)
            {
                WordRenderInfo = new RenderInfoViewModel[WordParts.Count];
                for (int i = 0; i < WordParts.Count;i++ )
                {
                    WordRenderInfo[i] = new RenderInfoViewModel();
                }
                CalcLineInfo();
            }
            // The per-line offset arrays are reallocated on every pass, sized to the current line
            // count.
            LineHorzOffset = new double[WordCountPerLine.Length];
            LineVertOffset = new double[WordCountPerLine.Length];

            CalcFixHorzPos();
            CalcFixVertPos();

            if (Vertical)
            {
                FormatVert(matrix);
                return;
            }

            // LayoutWidth and LayoutHeight are in scaled units; values computed from them are
            // divided by MT11 or MT22 to get font units.
            Size layoutsize = new Size(LayoutWidth, LayoutHeight);
            double offset = 0;
            double[] toppos = GetTopPos();
            LineHorzWidth = GetHorzSizePerLine();
            for (int line = 0; line < WordCountPerLine.Length; line++)
            {
                double current = 0;
                int index = WordIndexPerLine[line];
                int count = WordCountPerLine[line];
                switch (TextAlignHorz)
                {
                    case ObjectAlignHorz.Right:
                        current = layoutsize.Width - LineHorzWidth[line] * matrix.MT11;
                        break;
                    case ObjectAlignHorz.Center:
                        current = (layoutsize.Width - LineHorzWidth[line] * matrix.MT11) / 2;
                        break;
                    case ObjectAlignHorz.Left:
                        break;
                }
                current /= matrix.MT11;
                LineHorzOffset[line] = current;
                // LineHorzOffset keeps the aligned line start. Word placement adds the top
                // position, which is the stroke width plus, for a negative pitch, the shift that
                // keeps the leftmost word inside the line.
                current += toppos[line];
                // For a zero or positive pitch, the first word is shifted left by its PrevBearing
                // so its ink starts at current, and each later word follows the previous one. With
                // pitch 1, a first word with PrevBearing 2, WordWidth 10 and NextBearing 1 at
                // current 0 gets OffsetX -2, and the second word gets OffsetX 11.
                if (WordPitchHorz >= 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        WordPartDesignInfo oneinfo = WordParts[index + i];
                        if (i == 0)
                        {
                            oneinfo.OffsetX = current - oneinfo.PrevBearing;
                            current += (oneinfo.WordWidth + oneinfo.NextBearing) * WordPitchHorz;
                        }
                        else
                        {
                            oneinfo.OffsetX = current + oneinfo.PrevBearing * (WordPitchHorz - 1);
                            current += oneinfo.DefaultWordBearing * WordPitchHorz;
                        }
                    }
                }
                else
                {
                    // A negative pitch walks leftward. Before each later word is placed, current
                    // moves by the previous word's PrevBearing plus this word's width and
                    // NextBearing, all times the negative pitch.
                    for (int i = 0; i < count; i++)
                    {
                        WordPartDesignInfo oneinfo = WordParts[index + i];
                        if (i == 0)
                        {
                            oneinfo.OffsetX = current - oneinfo.PrevBearing;
                            current += oneinfo.PrevBearing * WordPitchHorz;
                        }
                        else
                        {
                            current += (oneinfo.WordWidth + oneinfo.NextBearing) * WordPitchHorz;
                            oneinfo.OffsetX = current - oneinfo.PrevBearing;
                            current += oneinfo.PrevBearing * WordPitchHorz;
                        }
                    }
                }
            }
            // ParentRect covers the widest line, aligned the same way as each line and then moved
            // by the parent offset. The FormatterRender values are the same box scaled back by
            // MT11.
            ParentRect.Width = GetHorzSize();
            FormatterRenderWidth = ParentRect.Width * matrix.MT11;
            offset = layoutsize.Width / matrix.MT11;
            switch (TextAlignHorz)
            {
                case ObjectAlignHorz.Right:
                    ParentRect.X = offset - GetHorzSize();
                    break;
                case ObjectAlignHorz.Center:
                    ParentRect.X = (offset - GetHorzSize()) / 2;
                    break;
                case ObjectAlignHorz.Left:
                default:
                    ParentRect.X = 0;
                    break;
            }
            FormatterRenderLeftOffset = ParentRect.X * matrix.MT11;
            ParentRect.X += ParentOffset.X;

            offset = 0;
            int tcount = WordCountPerLine.Length;
            double ltop = 0;
            double height = 0;
            // Line spacing uses the first word's FontPitch for every line. For example, 3 lines
            // with WordPitchVert 1.2, FontPitch 1.0 and RenderingHeight 1.1 give a height of 1.2 *
            // 2 * 1.0 + 1.1 = 3.5. A negative pitch stacks lines upward, so ltop is the negative
            // top of the last line and the height grows by that amount.
            if (WordPitchVert >= 0)
            {
                height = WordPitchVert * (tcount - 1) * WordParts[0].FontPitch + WordParts[0].RenderingHeight;
            }
            else
            {
                ltop = WordPitchVert * (tcount - 1) * WordParts[0].FontPitch;
                height = WordParts[0].RenderingHeight - ltop;
            }
            // A negative height is clamped to 0 before alignment.
            if (height < 0)
            {
                height = 0;
            }
            switch (TextAlignVert)
            {
                case ObjectAlignVert.Bottom:
                    offset = layoutsize.Height - matrix.MT22 * height;
                    offset /= matrix.MT22;
                    break;
                case ObjectAlignVert.Center:
                    offset = (layoutsize.Height - matrix.MT22 * height) / 2;
                    offset /= matrix.MT22;
                    break;
                case ObjectAlignVert.Top:
                default:
                    offset = 0;
                    break;
            }

            // Subtracting ltop, which is zero or negative, moves the first line down so the
            // topmost line starts at the aligned offset. The first word's TopPosition is taken off
            // as well.
            offset -= ltop + WordParts[0].TopPosition;
            // Every word of a line shares the line's OffsetY, and each line steps from the last by
            // FontPitch times WordPitchVert.
            for (int line = 0; line < WordCountPerLine.Length; line++)
            {
                int stop = WordIndexPerLine[line];
                int len = WordCountPerLine[line];
                for (int i = 0; i < len; i++)
                {
                    WordParts[stop + i].OffsetY = offset;
                }
                LineVertOffset[line] = offset;
                offset += WordParts[0].FontPitch * WordPitchVert;
            }

            // ParentRect.Y applies the same alignment to the total height. The parent offset is
            // added after the scaled top offset has been taken.
            offset = layoutsize.Height / matrix.MT22;
            switch (TextAlignVert)
            {
                case ObjectAlignVert.Bottom:
                    ParentRect.Y = offset - height;
                    break;
                case ObjectAlignVert.Center:
                    ParentRect.Y = (offset - height) / 2;
                    break;
                case ObjectAlignVert.Top:
                default:
                    ParentRect.Y = 0;
                    break;
            }
            ParentRect.Height = height;
            FormatterRenderHeight = height * matrix.MT22;
            FormatterRenderTopOffset = ParentRect.Y * matrix.MT22;
            ParentRect.Y += ParentOffset.Y;
        }

        /// <summary>
        /// Each line becomes a column. Columns are first aligned vertically on their own heights,
        /// with their words stacked down them. CalcVertWidth then supplies the column widths and
        /// groups, and the columns are placed right to left from the aligned right edge, each word
        /// centered in its column.
        /// </summary>
        private void FormatVert(DesignMatrix4x4 matrix)
        {
            Size layoutsize = new Size(LayoutWidth, LayoutHeight);
            double offset = 0;
            double[] toppos = GetVertTopPos();
            LineVertHeight = GetVertSizePerLine();
            for (int line = 0; line < WordCountPerLine.Length; line ++ )
            {
                int index = WordIndexPerLine[line];
                int count = WordCountPerLine[line];

                offset = 0;
                switch (TextAlignVert)
                {
                    case ObjectAlignVert.Bottom:
                        offset = layoutsize.Height - LineVertHeight[line] * matrix.MT22;
                        break;
                    case ObjectAlignVert.Center:
                        offset = (layoutsize.Height - LineVertHeight[line] * matrix.MT22) / 2;
                        break;
                    case ObjectAlignVert.Top:
                        break;
                }
                // As in horizontal layout, alignment happens in scaled units and is divided by
                // MT22 to store font units.
                offset /= matrix.MT22;
                LineVertOffset[line] = offset;
                offset += toppos[line];

                // Words are stacked only for a zero or positive WordPitchVert. A group of words
                // sharing a nonzero IsFormScope takes one RenderingHeight step, and all its words
                // get that step's top; other words advance by VertDefaultWordBearing times the
                // pitch.
                if (WordPitchVert >= 0)
                {
                    int before = 0;
                    double oldoffset = offset;
                    for (int i = 0; i < count; i++)
                    {
                        WordPartDesignInfo oneinfo = WordParts[index + i];
                        if (oneinfo.IsFormScope != 0)
                        {
                            if (oneinfo.IsFormScope != before)
                            {
                                oldoffset = offset;
                                offset += oneinfo.RenderingHeight * WordPitchVert;
                            }
                            oneinfo.OffsetY = oldoffset;
                        }
                        else
                        {
                            oneinfo.OffsetY = offset + oneinfo.VertPrevBearing * (WordPitchVert - 1.0) - oneinfo.VertTopPosition;
                            offset += oneinfo.VertDefaultWordBearing * WordPitchVert;
                        }
                        before = oneinfo.IsFormScope;
                    }
                }
            }
            // ParentRect.Height is the tallest column.
            ParentRect.Height = GetVertSize();
            FormatterRenderHeight = ParentRect.Height * matrix.MT22;

            offset = layoutsize.Height / matrix.MT22;
            switch (TextAlignVert)
            {
                case ObjectAlignVert.Bottom:
                    ParentRect .Y = offset - GetVertSize();
                    break;
                case ObjectAlignVert.Center:
                    ParentRect.Y = (offset - GetVertSize()) / 2;
                    break;
                case ObjectAlignVert.Top:
                default:
                    ParentRect.Y = 0;
                    break;
            }
            FormatterRenderTopOffset = ParentRect.Y * matrix.MT22;
            ParentRect.Y += ParentOffset.Y;

            List<FormedPartsInfo> info = new List<FormedPartsInfo>();
            List<double> linewidth = new List<double>();
            offset = 0;
            int tcount = WordCountPerLine.Length;
            // CalcVertWidth fills linewidth and info in line and group order. info is consumed in
            // that same order below through formindex, so a new group must be detected here
            // exactly where CalcVertWidth closed one.
            double width = CalcVertWidth(linewidth, info);
            if (width < 0)
            {
                width = 0;
            }
            LineHorzWidth = new double[tcount];
            linewidth.CopyTo(LineHorzWidth);
            // offset ends up as the right edge of the column block in font units. That edge is the
            // layout's right edge for Right, the right edge of a centered block for Center, and
            // the block's width for Left.
            switch (TextAlignHorz)
            {
                case ObjectAlignHorz.Right:
                    offset = layoutsize.Width;
                    offset /= matrix.MT11;
                    break;
                case ObjectAlignHorz.Center:
                    offset = (layoutsize.Width + matrix.MT11 * width) / 2;
                    offset /= matrix.MT11;
                    break;
                case ObjectAlignHorz.Left:
                default:
                    offset = width;
                    break;
            }
            // Stepping back half the first column's width makes offset the center of the first
            // column. For example, Left alignment with width 5 and a first column 2 wide gives
            // center 4 and left edge 3.
            offset -= tcount > 0 ? LineHorzWidth[0] / 2 : 0;
            int formindex = 0;
            for (int line = 0; line < WordCountPerLine.Length; line++)
            {
                double lwidth = LineHorzWidth[line];
                int index = WordIndexPerLine[line];
                int count = WordCountPerLine[line];
                int fsp = 0;
                // offset2 is the column's left edge. Group words are laid side by side from a
                // start that centers the group in the column; for example, column width 2 and
                // group width 1.4 start 0.3 in. Other words are centered by their
                // VertWordRenderingWidth.
                double offset2 = offset - lwidth / 2;
                double current = offset2;
                for (int i = 0; i < count; i++)
                {
                    WordPartDesignInfo oneinfo = WordParts[index + i];
                    if (oneinfo.IsFormScope != 0)
                    {
                        if (oneinfo.IsFormScope != fsp)
                        {
                            FormedPartsInfo pinfo = info[formindex];
                            current = offset2 + (lwidth - pinfo.Width) / 2;
                            formindex++;
                        }
                        oneinfo.OffsetX = current;
                        current += oneinfo.DefaultWordBearing;
                    }
                    else
                    {
                        oneinfo.OffsetX = offset2 + oneinfo.VertLeftPosition + (lwidth - oneinfo.VertWordRenderingWidth) / 2;
                    }
                    fsp = oneinfo.IsFormScope;
                }
                LineHorzOffset[line] = offset2;
                // The next column center moves left by the first word's VertWordWidth times
                // WordPitchHorz, the same step CalcVertWidth uses.
                offset -= WordParts[0].VertWordWidth * WordPitchHorz;
            }
            // ParentRect.X aligns the whole block width within the layout, and ParentOffset is
            // added afterwards.
            switch (TextAlignHorz)
            {
                case ObjectAlignHorz.Right:
                    offset = layoutsize.Width / matrix.MT11;
                    ParentRect.X = offset - width;
                    break;
                case ObjectAlignHorz.Center:
                    offset = layoutsize.Width / matrix.MT11;
                    ParentRect.X = (offset - width) / 2;
                    break;
                case ObjectAlignHorz.Left:
                default:
                    ParentRect.X = 0;
                    break;
            }
            ParentRect.Width = width;
            FormatterRenderWidth = width * matrix.MT11;
            FormatterRenderLeftOffset = ParentRect.X * matrix.MT11;
            ParentRect.X += ParentOffset.X;
        }
        /// <summary>
        /// Width of one line in font units, using the same steps as the placement in Format.
        /// Returns 0 for an empty or out-of-range span. Non-character words after the first are
        /// skipped and do not advance pos. With pitch 1, a word 10 wide with NextBearing 1 followed
        /// by one 10 wide with PrevBearing 1 puts the second word's ink at 12 to 22, so the result
        /// is 22 plus two stroke widths.
        /// </summary>
        protected override double GetHorzSize(int topindex, int count)
        {
            double max = 0;
            double min = 0;
            if (WordParts.Count < topindex + count)
            {
                return 0;
            }
            if (count == 0)
            {
                return 0;
            }
            max = WordParts[topindex].WordWidth;
            if (WordPitchHorz >= 0)
            {
                double pos = (WordParts[topindex].WordWidth + WordParts[topindex].NextBearing) * WordPitchHorz;
                for (int i = 1; i < count; i++)
                {
                    if (WordParts[topindex + i].IsChar)
                    {
                        pos += WordParts[topindex + i].PrevBearing * WordPitchHorz;
                        if (max < pos + WordParts[topindex + i].WordWidth)
                        {
                            max = pos + WordParts[topindex + i].WordWidth;
                        }
                        if (min > pos)
                        {
                            min = pos;
                        }
                        pos += (WordParts[topindex + i].WordWidth + WordParts[topindex + i].NextBearing) * WordPitchHorz;
                    }
                }
            }
            else
            {
                // For a negative pitch, pos runs leftward from the first word and min records the
                // leftmost start; max can still come from the first word's width.
                double pos = WordParts[topindex].PrevBearing * WordPitchHorz;
                for (int i = 1; i < count; i++)
                {
                    if (WordParts[topindex + i].IsChar)
                    {
                        pos += (WordParts[topindex + i].WordWidth + WordParts[topindex + i].NextBearing) * WordPitchHorz;
                        if (max < pos + WordParts[topindex + i].WordWidth)
                        {
                            max = pos + WordParts[topindex + i].WordWidth;
                        }
                        if (min > pos)
                        {
                            min = pos;
                        }
                        pos += WordParts[topindex + i].PrevBearing * WordPitchHorz;
                    }
                }
            }
            // min and max start at 0 and at the first word's width, so the measured span always
            // includes the first word.
            return max - min + TotalStrokeWidth * 2;
        }

        /// <summary>
        /// The widest line, used for ParentRect in horizontal layout.
        /// </summary>
        private double GetHorzSize()
        {
            double max = 0;
            for (int line = 0; line < WordCountPerLine.Length; line++)
            {
                int count = WordCountPerLine[line];
                int topindex = WordIndexPerLine[line];
                double temp = GetHorzSize(topindex, count);
                if (max < temp)
                {
                    max = temp;
                }
            }
            return max;
        }

        /// <summary>
        /// One width per line, in line order; Format stores the result as LineHorzWidth.
        /// </summary>
        private double[] GetHorzSizePerLine()
        {
            double[] width = new double[WordCountPerLine.Length];
            for (int line = 0; line < WordCountPerLine.Length; line++)
            {
                int count = WordCountPerLine[line];
                int topindex = WordIndexPerLine[line];
                width[line] =GetHorzSize(topindex, count);
            }
            return width;
        }

        /// <summary>
        /// For a negative pitch, finds the leftmost position the line's words reach, using the same
        /// steps as Format, and returns that distance plus the stroke width. For example, a
        /// following word with a previous PrevBearing of 1, WordWidth 10 and NextBearing 1 at pitch
        /// -1 reaches -12, giving 12 plus the stroke width. A zero or positive pitch gives just the
        /// stroke width.
        /// </summary>
        private double GetTopPos(int topindex, int count)
        {
            double max = 0;
            if (WordPitchHorz < 0)
            {
                double pos = 0;
                for (int i = 1; i < count; i++)
                {
                    if (WordParts[topindex + i].IsChar)
                    {
                        pos += (WordParts[topindex + i - 1].PrevBearing + WordParts[topindex + i].WordWidth + WordParts[topindex + i].NextBearing) * WordPitchHorz;
                        if (max > pos)
                        {
                            max = pos;
                        }
                    }
                }
            }
            return -max + TotalStrokeWidth;
        }

        /// <summary>
        /// Per-line left padding that Format adds to each line start before placing words.
        /// </summary>
        private double [] GetTopPos()
        {
            double[] top = new double [WordCountPerLine.Length];
            for (int line = 0; line < WordCountPerLine.Length; line++)
            {
                int count = WordCountPerLine[line];
                int topindex = WordIndexPerLine[line];
                top[line] = GetTopPos(topindex, count);
            }
            return top;
        }

        /// <summary>
        /// Height of one column in font units. It starts from the first word's
        /// VertDefaultWordBearing minus WordParts[0].VertNextBearing. For a zero or positive
        /// WordPitchVert, a group counts its RenderingHeight once when it starts, and other
        /// character words add their bearings and height. A negative pitch returns the start value
        /// plus two stroke widths.
        /// </summary>
        protected override double GetVertSize(int topindex, int count)
        {
            double max = 0;
            double min = 0;
            if (WordParts.Count < topindex + count)
            {
                return 0;
            }
            if (count == 0)
            {
                return 0;
            }
            max = WordParts[topindex].VertDefaultWordBearing - WordParts [0].VertNextBearing;
            if (WordPitchVert >= 0)
            {
                double pos = 0;
                int before = 0;
                for (int i = 0; i < count; i++)
                {
                    if (WordParts[topindex + i].IsChar)
                    {
                        if (WordParts[topindex + i].IsFormScope != 0)
                        {
                            if (WordParts[topindex + i].IsFormScope != before)
                            {
                                if (max < pos + WordParts[topindex + i].RenderingHeight)
                                {
                                    max = pos + WordParts[topindex + i].RenderingHeight;
                                }
                                if (min > pos)
                                {
                                    min = pos;
                                }
                                pos += WordParts[topindex + i].RenderingHeight * WordPitchVert;
                            }
                        }
                        else
                        {
                            pos += WordParts[topindex + i].VertPrevBearing * WordPitchVert;
                            if (max < pos + WordParts[topindex + i].VertWordHeight)
                            {
                                max = pos + WordParts[topindex + i].VertWordHeight;
                            }
                            if (min > pos)
                            {
                                min = pos;
                            }
                            pos += (WordParts[topindex + i].VertWordHeight + WordParts[topindex + i].VertNextBearing) * WordPitchVert;
                        }
                    }
                    before = WordParts[topindex + i].IsFormScope;
                }
            }
            return max - min + TotalStrokeWidth * 2;
        }

        /// <summary>
        /// The tallest column, used for ParentRect in vertical layout.
        /// </summary>
        private double GetVertSize()
        {
            double max = 0;
            for (int line = 0; line < WordCountPerLine.Length; line++)
            {
                int count = WordCountPerLine[line];
                int topindex = WordIndexPerLine[line];
                double temp = GetVertSize(topindex, count);
                if (max < temp)
                {
                    max = temp;
                }
            }
            return max;
        }

        /// <summary>
        /// One height per column, in line order; FormatVert stores the result as LineVertHeight.
        /// </summary>
        private double[] GetVertSizePerLine()
        {
            double[] height = new double[WordCountPerLine.Length];
            for (int line = 0; line < WordCountPerLine.Length; line++)
            {
                int count = WordCountPerLine[line];
                int topindex = WordIndexPerLine[line];
                height[line] = GetVertSize(topindex, count);
            }
            return height;
        }

        /// <summary>
        /// Returns TotalStrokeWidth for any line; the arguments do not affect the result.
        /// </summary>
        private double GetVertTopPos(int topindex, int count)
        {
            double max = 0;
            return -max + TotalStrokeWidth;
        }

        /// <summary>
        /// Per-column top padding that FormatVert adds after vertical alignment.
        /// </summary>
        private double[] GetVertTopPos()
        {
            double[] top = new double[WordCountPerLine.Length];
            for (int line = 0; line < WordCountPerLine.Length; line++)
            {
                int count = WordCountPerLine[line];
                int topindex = WordIndexPerLine[line];
                top[line] = GetVertTopPos(topindex, count);
            }
            return top;
        }

        /// <summary>
        /// アニメの順番を示した配列を作る
        /// </summary>
        /// <param name="type">ピックアップタイプ</param>
        /// <param name="count">要素数</param>
        /// <param name="gen">ランダムジェネレータ</param>
        /// <returns>インデックス</returns>
        private int[] CreateArray(TextPickupType type, int count, SolidRandomGenerator gen)
        {
            // Backward gives descending indexes; for example, count 3 gives [2, 1, 0]. Any other
            // type gives ascending indexes, and Random then reorders that ascending array with
            // gen.
            int[] array = new int[count];
            if (type == TextPickupType.Backward)
            {
                for (int i = 0; i < count; i++)
                {
                    array[i] = count - i - 1;
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    array[i] = i;
                }
            }
            if (type == TextPickupType.Random)
            {
                ReorderIndex(array, gen, 50);
            }
            return array;
        }


        /// <summary>
        /// Rebuilds the three action index arrays, each sized to the word count. Normal actions
        /// follow word order. Prev and Post actions either use the base per-letter ordering or give
        /// every word of a line that line's slot from CreateArray; in the line-based case, words
        /// outside every line keep 0.
        /// </summary>
        protected override void RecalcDelayIndex()
        {
            // Without WordParts, the previous arrays stay in place.
            if (WordParts == null)
            {
                return;
            }
            int count = WordParts.Count;
            PrevActionIndex = new int[count];
            PostActionIndex = new int[count];
            NormalActionIndex = new int[count];

            // Zero words leaves the three arrays empty.
            if (count == 0)
            {
                return;
            }
            // The line arrays are read as they are, so CalcLineInfo must already have run for the
            // current WordParts.
            int lineCount = WordCountPerLine.Length;

            // Two generators are built from RandKey: one sized by words for the per-letter
            // orderings, and one sized by lines for CreateArray. The line generator serves both
            // the Prev and the Post arrays.
            SolidRandomGenerator pickupGenerator = new SolidRandomGenerator(RandKey, count);
            SolidRandomGenerator pickupGeneratorLine = new SolidRandomGenerator(RandKey, lineCount);
            // 前オフのランダムインデックスを作る
            if (PrevLineAnimationType == TextPickupType.None &&
                AnimationType == TextAnimationType.Letter)
            {
                RecalcPrevDelayIndex(pickupGenerator);
            }
            else
            {
                TextPickupType ptype = PrevLineAnimationType;
                if (ptype == TextPickupType.None)
                {
                    ptype = PrevLineType;
                }
                int[] array = CreateArray(ptype, WordCountPerLine.Length, pickupGeneratorLine);
                for (int line = 0; line < WordCountPerLine.Length; line++)
                {
                    int length = WordCountPerLine[line];
                    int index = WordIndexPerLine[line];

                    for (int i = 0; i < length; i++)
                    {
                        PrevActionIndex[index + i] = array[line];
                    }
                }
            }

            // 後オフのランダムインデックスを作る
            if (PostLineAnimationType == TextPickupType.None &&
                AnimationType == TextAnimationType.Letter)
            {
                RecalcPostDelayIndex(pickupGenerator);
            }
            else
            {
                // The Post stage follows the same rule, with PostLineType as the fallback.
                TextPickupType ptype = PostLineAnimationType;
                if (ptype == TextPickupType.None)
                {
                    ptype = PostLineType;
                }
                int[] array = CreateArray(ptype, WordCountPerLine.Length, pickupGeneratorLine);
                for (int line = 0; line < WordCountPerLine.Length; line++)
                {
                    int length = WordCountPerLine[line];
                    int index = WordIndexPerLine[line];

                    for (int i = 0; i < length; i++)
                    {
                        PostActionIndex[index + i] = array[line];
                    }
                }
            }
            // The normal stage keeps plain word order.
            for (int i = 0; i < count; i++)
            {
                NormalActionIndex[i] = i;
            }
        }

        /// <summary>
        /// 現在の状態から遅延時間とオーバーラップ率を求める
        /// </summary>
        /// <param name="targetcount">対象になる文字数</param>
        /// <returns>遅延時間と比率</returns>
        protected override DelayAndRatio GetDelayAndRatio(int targetcount)
        {
            // Only the Prev and Post stages get line-level timing. The normal stage, and a
            // per-line type of None, go to the base; in the None case, line animation counts lines
            // instead of words.
            if (CurrentStage == PlayStage.Normal)
            {
                return base.GetDelayAndRatio(targetcount);
            }
            double delayparam;
            TextDelayType dtype;
            if (CurrentStage == PlayStage.Post)
            {
                if (PostLineAnimationType == TextPickupType.None)
                {
                    if (AnimationType == TextAnimationType.Line)
                    {
                        targetcount = WordCountPerLine.Length;
                    }
                    return base.GetDelayAndRatio(targetcount);
                }
                delayparam = PostLineDelayParam;
                dtype = PostLineDelayType;
            }
            else
            {
                if (PrevLineAnimationType == TextPickupType.None)
                {
                    if (AnimationType == TextAnimationType.Line)
                    {
                        targetcount = WordCountPerLine.Length;
                    }
                    return base.GetDelayAndRatio(targetcount);
                }
                delayparam = PrevLineDelayParam;
                dtype = PrevLineDelayType;
            }
            // Line timing always counts lines, whatever count was passed in.
            targetcount = WordCountPerLine.Length;
            double ratio;
            long delay;
            // NoOverwrap splits the duration evenly per line; for example, duration 1200 over 4
            // lines gives delay 300. The ratio is the line count divided by the parameter, or 0
            // when the parameter is 0.
            if (dtype == TextDelayType.NoOverwrap)
            {
                delay = AnimationDuration / targetcount;
                if (delayparam == 0)
                {
                    ratio = 0;
                }
                else
                {
                    ratio = targetcount / delayparam;
                }
            }
            else
            {
                // The last of n lines starts at (n - 1) * delay = D * (1 - f1), which leaves f1 *
                // D of duration D after it. For 4 lines, parameter 1 gives f1 = 1 and delay 0, so
                // all lines run together. Parameter 0.5 gives f1 = 1 / 2.5 = 0.4, delay 0.2 D and
                // ratio 2.5. Parameter 0 gives f1 = 0.25, delay D / 4 and ratio 4. A single line
                // gets delay 0.
                double f1 = 1.0 / (targetcount - targetcount * delayparam + delayparam);
                delay = targetcount > 1 ? (long)(AnimationDuration * (1.0 - f1) / (targetcount - 1)) : 0;
                ratio = 1.0 / f1;
            }
            return new DelayAndRatio(delay, ratio);
        }

        /// <summary>
        /// 現在の状態から遅延時間とオーバーラップ率を求める
        /// </summary>
        /// <param name="targetcount">対象になる文字数</param>
        /// <returns>遅延時間と比率</returns>
        protected override DelayAndRatio GetDelayAndRatioNormalArea(int targetcount)
        {
            // There is no stagger when the whole text animates at once, when fewer than two
            // targets are passed, or outside the normal stage when IncludeAction is false.
            if (IsAnimationTypeAll)
            {
                return new DelayAndRatio(0, 0);
            }
            // The two-target check also keeps the Overwrap division by targetcount - 1 below away
            // from zero.
            if (targetcount < 2)
            {
                return new DelayAndRatio(0, 0);
            }
            if (IncludeAction == false && CurrentStage != PlayStage.Normal)
            {
                return new DelayAndRatio(0, 0);
            }
            double delayparam = DelayParam;
            double ratio;
            long delay;
            // With no per-line type, the base timing is used, counted over lines in line
            // animation.
            if (LineAnimationType == TextPickupType.None)
            {
                if (AnimationType == TextAnimationType.Line)
                {
                    targetcount = WordCountPerLine.Length;
                }
                return base.GetDelayAndRatioNormalArea(targetcount);
            }
            // The per-line branch uses LineDelayParam and LineDelayType with the same formulas as
            // the Prev and Post stages, over the targetcount passed in.
            delayparam = LineDelayParam;
            if (LineDelayType == TextDelayType.NoOverwrap)
            {
                delay = AnimationDuration / targetcount;
                if (delayparam == 0)
                {
                    ratio = 0;
                }
                else
                {
                    ratio = targetcount / delayparam;
                }
            }
            else
            {
                double f1 = 1.0 / (targetcount - targetcount * delayparam + delayparam);
                delay = (long)(AnimationDuration * (1.0 - f1) / (targetcount - 1));
                ratio = 1.0 / f1;
            }
            return new DelayAndRatio(delay, ratio);
        }
        /// <summary>
        /// In line animation, after the base step, ParentRect is moved to the box of the line
        /// containing the word at index. The box comes from the per-line arrays of the last Format
        /// pass, plus ParentOffset.
        /// </summary>
        protected override void SetDelayTime(int index)
        {
            base.SetDelayTime(index);
            
            if(AnimationType == TextAnimationType.Line)
            {
                if (WordParts != null && WordParts.Count > 0)
                {
                    int line = GetLineCount(index);
                    ParentRect.X = LineHorzOffset[line] + ParentOffset.X;
                    ParentRect.Y = LineVertOffset[line] + ParentOffset.Y + WordParts[0].TopPosition;
                    if (Vertical)
                    {
                        // Vertical boxes take the first word's rendering width and the column
                        // height; horizontal boxes take the line width and the first word's
                        // rendering height.
                        ParentRect.Width = WordParts[0].VertWordRenderingWidth;
                        ParentRect.Height = LineVertHeight[line];
                    }
                    else
                    {
                        ParentRect.Width = LineHorzWidth[line];
                        ParentRect.Height = WordParts[0].RenderingHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Parent canvas width in font units from the latest RenderPreOperationBody, or 1.0 when
        /// there was no parent canvas.
        /// </summary>
        public override double BasicCanvasWidth
        {
            get { return _basiccanvaswidth; }
        }

        public override double BasicCanvasHeight
        {
            get { return _basiccanvasheight; }
        }

        /// <summary>
        /// Number of words in each line, parallel to WordIndexPerLine.
        /// </summary>
        protected int[] WordCountPerLine { get; set; }

        /// <summary>
        /// Index in WordParts of each line's first word; within this class, only CalcLineInfo
        /// assigns it.
        /// </summary>
        protected int[] WordIndexPerLine { get; set; }

        /// <summary>
        /// The control's own pixel shader applies only to per-letter animation; in line animation,
        /// DoRenderBody shades each line instead.
        /// </summary>
        protected override bool InnerUsePixelShader
        {
            get
            {
                if (IsPixelShaderEffect == false)
                {
                    return false;
                }
                return AnimationType == TextAnimationType.Letter;
            }
        }

        /// <summary>
        /// Returns Skip outside per-letter animation, since the shader result for line animation is
        /// taken per line in DoRenderBody.
        /// </summary>
        protected override ShaderResult InnerShaderResult
        {
            get
            {
                if (AnimationType != TextAnimationType.Letter)
                {
                    return ShaderResult.Skip;
                }
                return GetShaderReseult();
            }
        }

        /// <summary>
        /// Pickup order for lines in the normal stage; None leaves normal-stage timing to the base.
        /// </summary>
        public TextPickupType LineAnimationType
        {
            get
            {
                return (TextPickupType)GetValue(LineAnimationTypeProperty);
            }
            set
            {
                SetValue(LineAnimationTypeProperty, value);
            }
        }

        public TextDelayType LineDelayType
        {
            get
            {
                return (TextDelayType)GetValue(LineDelayTypeProperty);
            }
            set
            {
                SetValue(LineDelayTypeProperty, value);
            }
        }

        public double LineDelayParam
        {
            get
            {
                return (double)GetValue(LineDelayParamProperty);
            }
            set
            {
                SetValue(LineDelayParamProperty, value);
            }
        }

        /// <summary>
        /// Pickup order for lines in the Prev stage; None means the per-letter ordering in letter
        /// animation, or PrevLineType otherwise.
        /// </summary>
        public TextPickupType PrevLineAnimationType
        {
            get 
            { 
                return (TextPickupType)GetValue(PrevLineAnimationTypeProperty);
            }
            set 
            {
                SetValue(PrevLineAnimationTypeProperty, value);
            }
        }

        public TextDelayType PrevLineDelayType
        {
            get 
            {
                return (TextDelayType)GetValue(PrevLineDelayTypeProperty);
            }
            set 
            {
                SetValue(PrevLineDelayTypeProperty, value);
            }
        }

        /// <summary>
        /// Backed by PrevLineDeleyParamProperty, which is registered under the name
        /// PrevLineDelayParam.
        /// </summary>
        public double PrevLineDelayParam
        {
            get
            {
                return (double)GetValue(PrevLineDeleyParamProperty);
            }
            set
            {
                SetValue(PrevLineDeleyParamProperty, value);
            }
        }

        /// <summary>
        /// Pickup order for lines in the Post stage; None means the per-letter ordering in letter
        /// animation, or PostLineType otherwise.
        /// </summary>
        public TextPickupType PostLineAnimationType
        {
            get
            {
                return (TextPickupType)GetValue(PostLineAnimationTypeProperty);
            }
            set
            {
                SetValue(PostLineAnimationTypeProperty, value);
            }
        }

        public TextDelayType PostLineDelayType
        {
            get
            {
                return (TextDelayType)GetValue(PostLineDelayTypeProperty);
            }
            set
            {
                SetValue(PostLineDelayTypeProperty, value);
            }
        }

        /// <summary>
        /// Backed by PostLineDeleyParamProperty, which is registered under the name
        /// PostLineDelayParam.
        /// </summary>
        public double PostLineDelayParam
        {
            get
            {
                return (double)GetValue(PostLineDeleyParamProperty);
            }
            set
            {
                SetValue(PostLineDeleyParamProperty, value);
            }
        }

        /// <summary>
        /// 行のアニメーションタイプを示すプロパティ
        /// </summary>
        public static readonly DependencyProperty LineAnimationTypeProperty =
            DependencyProperty.Register("LineAnimationType", typeof(TextPickupType),
            typeof(TextSimpleMultiLineFormatControl),
            new FrameworkPropertyMetadata(TextPickupType.Forward,
            FrameworkPropertyMetadataOptions.AffectsRender, UpdateDelayIndex));

        /// <summary>
        /// 行の遅延時間のタイプを示すプロパティ
        /// </summary>
        public static readonly DependencyProperty LineDelayTypeProperty =
            DependencyProperty.Register("LineDelayType", typeof(TextDelayType),
            typeof(TextSimpleMultiLineFormatControl),
            new FrameworkPropertyMetadata(TextDelayType.Overwrap,
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 行の遅延時間のパラメータを示すプロパティ
        /// </summary>
        public static readonly DependencyProperty LineDelayParamProperty =
        DependencyProperty.Register("LineDelayParam", typeof(double),
            typeof(TextSimpleMultiLineFormatControl),
            new FrameworkPropertyMetadata(1.0,
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 行の前オフのアニメーションタイプを示すプロパティ
        /// </summary>
        public static readonly DependencyProperty PrevLineAnimationTypeProperty =
            DependencyProperty.Register("PrevLineAnimationType",
            typeof(TextPickupType),
            typeof(TextSimpleMultiLineFormatControl),
            new FrameworkPropertyMetadata(TextPickupType.Forward,
            FrameworkPropertyMetadataOptions.AffectsRender, UpdateDelayIndex));

        /// <summary>
        /// 行の前オフの遅延時間のタイプを示すプロパティ
        /// </summary>
        public static readonly DependencyProperty PrevLineDelayTypeProperty =
            DependencyProperty.Register("PrevLineDelayType", typeof(TextDelayType),
            typeof(TextSimpleMultiLineFormatControl),
            new FrameworkPropertyMetadata(TextDelayType.Overwrap,
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 行の前オフの遅延時間のパラメータを示すプロパティ
        /// </summary>
        public static readonly DependencyProperty PrevLineDeleyParamProperty =
                DependencyProperty.Register("PrevLineDelayParam", typeof(double),
                typeof(TextSimpleMultiLineFormatControl),
                new FrameworkPropertyMetadata(1.0,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 行の後オフのアニメーションタイプを示すプロパティ
        /// </summary>
        public static readonly DependencyProperty PostLineAnimationTypeProperty =
            DependencyProperty.Register("PostLineAnimationType",
            typeof(TextPickupType),
            typeof(TextSimpleMultiLineFormatControl),
            new FrameworkPropertyMetadata(TextPickupType.Forward,
            FrameworkPropertyMetadataOptions.AffectsRender, UpdateDelayIndex));

        /// <summary>
        /// 行の後オフの遅延時間のタイプを示すプロパティ
        /// </summary>
        public static readonly DependencyProperty PostLineDelayTypeProperty =
                DependencyProperty.Register("PostLineDelayType", typeof(TextDelayType),
                typeof(TextSimpleMultiLineFormatControl),
                new FrameworkPropertyMetadata(TextDelayType.Overwrap,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 行の後オフの遅延時間のパラメータを示すプロパティ
        /// </summary>
        public static readonly DependencyProperty PostLineDeleyParamProperty =
                DependencyProperty.Register("PostLineDelayParam", typeof(double),
                typeof(TextSimpleMultiLineFormatControl),
                new FrameworkPropertyMetadata(1.0,
                FrameworkPropertyMetadataOptions.AffectsRender));

    }
}
