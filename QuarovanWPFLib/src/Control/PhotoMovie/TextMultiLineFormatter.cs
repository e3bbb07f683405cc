/*
 * Measures the overall width and height of text that may span several lines by breaking its word
 * parts at newline characters. After the base font setup, CalcLineInfo fills two parallel arrays
 * with each line's part count and the index of its first part in WordParts, and both size
 * calculations walk those arrays. Along a line, sizes come from the base per-range measurements
 * and the longest line wins. Across lines, horizontal text is stacked by the vertical pitch, while
 * vertical text places columns right to left and widens the extent around runs of grouped parts.
 * The two-argument overloads multiply these unscaled sizes by the font size.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    public class TextMultiLineFormatter : TextSingleLineFormatter
    {
        /// <summary>
        /// The line tables are rebuilt on every font initialization, and only after the base setup,
        /// so they match the parts the size calculations will read.
        /// </summary>
        protected override void InitializeFont()
        {
            base.InitializeFont();

            // 行の情報を計算
            CalcLineInfo();
        }

        /// <summary>
        /// The unscaled width is multiplied by FontSize * sy / sx; for example, FontSize 20 with sx
        /// 2 and sy 1 scales it by 10.
        /// </summary>
        public override double CalcHorzSize(double sx, double sy)
        {
            if (String.IsNullOrEmpty(Text)) return 0.0;

            return CalcHorzSize() * ( FontSize * sy / sx );
        }

        public override double CalcHorzSize()
        {
            if (String.IsNullOrEmpty(Text)) return 0.0;

            double maxSize = 0.0;

            // Horizontal text takes the widest line, each measured over its own slice of
            // WordParts.
            if (!Vertical)
            {
                for (int index = 0; index < WordCountPerLine.Count(); ++index)
                {
                    int wordCount = WordCountPerLine[index];
                    int wordBaseIndex = WordIndexPerLine[index];

                    double lineSize = CalcHorzSize(wordBaseIndex, wordCount);

                    if (maxSize < lineSize) maxSize = lineSize;
                }
            }
            else
            {
                // Both bounds start at 0, so the extent always includes the right edge of the
                // first column.
                double min = 0.0;
                double max = 0.0;

                // Column pitch and column width come from the first part and are applied to every
                // column.
                double lineVertSize = WordParts[0].VertWordWidth * WordPitchHorz;
                double horzSize = WordParts[0].VertWordWidth;

                double horzPos = 0.0;

                // Columns advance right to left, so horzPos falls by one pitch per column: with
                // VertWordWidth 1 and WordPitchHorz 1.2, columns start at 0, -1.2 and -2.4.
                for (int lineIndex = 0; lineIndex < WordIndexPerLine.Length; lineIndex++)
                {
                    double vertPos = 0.0;

                    int scopeIndex = 0;
                    for (int offset = 0; offset < WordCountPerLine[lineIndex]; offset++)
                    {
                        WordPartDesignInfo part = WordParts[WordIndexPerLine[lineIndex] + offset];

                        // Consecutive parts sharing a nonzero IsFormScope form a group whose
                        // bearings add up into vertPos; the group is measured as a span centred on
                        // the column centre.
                        if (part.IsFormScope != 0)
                        {
                            if (part.IsFormScope != scopeIndex && scopeIndex != 0)
                            {
                                // A different group starts here, so the previous one is closed:
                                // bearings 0.5 + 0.5 plus twice a stroke width of 0.1 give 1.2,
                                // which, centred at 0.5, spans -0.1 to 1.1.
                                vertPos += TotalStrokeWidth * 2.0;

                                double center = horzPos + horzSize / 2.0;
                                min = Math.Min(min, center - vertPos / 2.0);
                                max = Math.Max(max, center + vertPos / 2.0);

                                vertPos = 0.0;
                            }

                            vertPos += part.DefaultWordBearing;
                        }
                        else
                        {
                            if (scopeIndex != 0)
                            {
                                vertPos += TotalStrokeWidth * 2.0;
                                double center = horzPos + horzSize / 2.0;
                                min = Math.Min(min, center - vertPos / 2.0);
                                max = Math.Max(max, center + vertPos / 2.0);

                                vertPos = 0.0;
                            }
                            else
                            {
                                // An ungrouped part outside any group extends the bounds by its
                                // own left edge plus bearing and its rendered right edge.
                                double pos = horzPos + part.VertLeftPosition + part.PrevBearing;
                                min = Math.Min(min, pos);
                                pos = horzPos + part.VertLeftPosition + part.VertWordRenderingWidth;
                                max = Math.Max(max, pos);
                            }
                        }

                        scopeIndex = part.IsFormScope;
                    }

                    // A group still open at the end of a column is closed here, with the same
                    // outline allowance.
                    if (scopeIndex != 0)
                    {
                        vertPos += TotalStrokeWidth * 2.0;
                        double center = horzPos + horzSize / 2.0;
                        min = Math.Min(min, center - vertPos / 2.0);
                        max = Math.Max(max, center + vertPos / 2.0);
                    }

                    horzPos -= lineVertSize;
                }

                // The outline stroke is added once on each side of the whole text.
                maxSize = max - min + TotalStrokeWidth * 2.0;
            }

            return maxSize;
        }

        public override double CalcVertSize( double sx, double sy )
        {
            // Only FontSize scales the height; sx and sy do not enter the result.
            return CalcVertSize() * FontSize;
        }

        public override double CalcVertSize()
        {
            if (String.IsNullOrEmpty(Text)) return 0.0;

            double maxSize = 0.0;

            if (Vertical)
            {
                for (int index = 0; index < WordCountPerLine.Count(); ++index)
                {
                    int wordCount = WordCountPerLine[index];
                    int wordBaseIndex = WordIndexPerLine[index];

                    double lineSize = CalcVertSize(wordBaseIndex, wordCount);

                    if (maxSize < lineSize) maxSize = lineSize;
                }
            }
            else
            {
                // With 3 lines, WordPitchVert 1.5, FontPitch 1 and RenderingHeight 1, the height
                // is 1.5 * 2 * 1 + 1 = 4.
                if (0.0 <= WordPitchVert)
                {
                    maxSize = WordPitchVert * (WordCountPerLine.Count() - 1) * WordParts[0].FontPitch + WordParts[0].RenderingHeight;
                }
                else
                {
                    // A negative pitch stacks lines upward, so pos is negative and subtracting it
                    // adds its magnitude: a pitch of -1.5 gives 1 - (-3) = 4.
                    double pos = WordPitchVert * (WordCountPerLine.Count() - 1) * WordParts[0].FontPitch;
                    maxSize = WordParts[0].RenderingHeight - pos;
                }
            }

            return maxSize;
        }

        /// <summary>
        /// Splits WordParts at '\n': for the parts a, b, '\n', c the counts are {2, 1} and the
        /// start indices {0, 3}; the newline itself belongs to no line.
        /// </summary>
        private void CalcLineInfo()
        {
            List<int> co = new List<int>();
            List<int> bi = new List<int>();

            int count = 0;
            int index = 0;
            int beginIndex = 0;

            foreach (var part in WordParts)
            {
                // index is advanced first, so it already points at the part after the current one
                // when used as a start.
                ++index;

                if (part.Charactor == '\n')
                {
                    co.Add(count);
                    bi.Add(beginIndex);
                    count = 0;
                    beginIndex = index;
                }
                else
                {
                    // Non-character parts before a line's first character shift the line start
                    // past them; once a character has been counted, later non-character parts
                    // count too.
                    if (count == 0 && !part.IsChar)
                    {
                        beginIndex = index;
                        // 文字の領域でないものは単体では行を構成しない
                    }
                    else
                    {
                        count++;
                    }
                }
            }

            // A final line is kept only if it has parts, so a trailing newline adds no empty line,
            // while a newline directly after another still records a line of count 0.
            if (count != 0)
            {
                co.Add(count);
                bi.Add(beginIndex);
            }

            WordCountPerLine = co.ToArray();
            WordIndexPerLine = bi.ToArray();
        }

        /// <summary>
        /// Parallel to WordIndexPerLine: entry i is the number of parts on line i.
        /// </summary>
        private int[] WordCountPerLine
        {
            get;
            set;
        }

        private int[] WordIndexPerLine
        {
            get;
            set;
        }
    }
}
