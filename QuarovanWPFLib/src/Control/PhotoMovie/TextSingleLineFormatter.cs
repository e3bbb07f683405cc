/*
 * Measures one line of text, laid out horizontally or as a vertical column, for a photo-movie text
 * element. Initialize first binds the style dependency properties to a source object, then builds
 * a font handle from them and splits Text into the WordParts list. The size methods walk that
 * list's bearings and extents. Each result is padded by the stroke on both sides and comes either
 * unscaled or multiplied by FontSize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    /// <summary>
    /// Every size method reads WordParts, so for non-empty Text, Initialize must have run and
    /// Dispose must not have run.
    /// </summary>
    public class TextSingleLineFormatter : DependencyObject, IDisposable, IFormattedControl
    {
        /// <summary>
        /// The metadata default is a fixed family name, which stays in effect until a value is set
        /// or bound.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty =
            DependencyProperty.Register("FontFamily", typeof(string), typeof(TextSingleLineFormatter), new PropertyMetadata("ＭＳ ゴシック"));

        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(TextSingleLineFormatter), new PropertyMetadata((double)0));

        public static readonly DependencyProperty StrokeWidthProperty =
            DependencyProperty.Register("StrokeWidth", typeof(double), typeof(TextSingleLineFormatter), new PropertyMetadata((double)0));

        /// <summary>
        /// When this array is non-empty, its last entry replaces StrokeWidth in TotalStrokeWidth.
        /// </summary>
        public static readonly DependencyProperty ExtStrokeWidthProperty =
            DependencyProperty.Register("ExtStrokeWidth", typeof(double[]), typeof(TextSingleLineFormatter), new PropertyMetadata(new double[0]));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextSingleLineFormatter), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsBoldProperty =
            DependencyProperty.Register("IsBold", typeof(bool), typeof(TextSingleLineFormatter), new PropertyMetadata(false));

        public static readonly DependencyProperty IsItalicProperty =
            DependencyProperty.Register("IsItalic", typeof(bool), typeof(TextSingleLineFormatter), new PropertyMetadata(false));

        /// <summary>
        /// Multiplies horizontal advances. A negative value makes CalcHorzSize step leftward, and
        /// CalcVertSize only walks the parts when this is zero or more.
        /// </summary>
        public static readonly DependencyProperty WordPitchHorzProperty =
            DependencyProperty.Register("WordPitchHorz", typeof(double), typeof(TextSingleLineFormatter), new PropertyMetadata((double)1));

        /// <summary>
        /// Multiplies every vertical advance and group height in CalcVertSize.
        /// </summary>
        public static readonly DependencyProperty WordPitchVertProperty =
            DependencyProperty.Register("WordPitchVert", typeof(double), typeof(TextSingleLineFormatter), new PropertyMetadata((double)1));

        public static readonly DependencyProperty VerticalProperty =
            DependencyProperty.Register("Vertical", typeof(bool), typeof(TextSingleLineFormatter), new PropertyMetadata(false));

        public static readonly DependencyProperty UseTagProperty =
            DependencyProperty.Register("UseTag", typeof(bool), typeof(TextSingleLineFormatter), new PropertyMetadata(false));

        /// <summary>
        /// Null lets IsBold decide the weight. A non-null value overrides IsBold in InitializeFont.
        /// </summary>
        public static readonly DependencyProperty FontWeightProperty =
            DependencyProperty.Register("FontWeight", typeof(FontWeight?), typeof(TextSingleLineFormatter), new PropertyMetadata(null));

        /// <summary>
        /// Null lets IsItalic decide the style. A non-null value overrides IsItalic.
        /// </summary>
        public static readonly DependencyProperty FontStyleProperty =
            DependencyProperty.Register("FontStyle", typeof(FontStyle?), typeof(TextSingleLineFormatter), new PropertyMetadata(null));

        public Point TransformOrigin { get; } = new Point(0, 0);
        public TextSingleLineFormatter()
        {
            // The list starts empty rather than null, so an empty-Text formatter, which
            // InitializeFont leaves untouched, still has a valid list for Dispose.
            WordParts = new List<WordPartDesignInfo>();
        }
        ~TextSingleLineFormatter()
        {
            // The finalizer passes false, so the word parts are not touched from finalization.
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (WordParts != null)
                {
                    // Each part is disposed before the list is dropped. After this, a size query
                    // with non-empty Text reaches WordParts.Count on null and throws
                    // NullReferenceException.
                    foreach (WordPartDesignInfo wparts in WordParts)
                        wparts.Dispose();
                    WordParts.Clear();
                    WordParts = null;
                }
            }
        }
        public void Initialize(object source)
        {
            // Binding must come first so InitializeFont reads the bound font and text values
            // rather than the defaults.
            DataBinding(source);
            InitializeFont();
        }
        /// <summary>
        /// Each DoBind call attaches one property to source. Overrides can bind more properties.
        /// </summary>
        protected virtual void DataBinding(object source)
        {
            BasicChildControlBase.DoBind(this, FontFamilyProperty, source);
            BasicChildControlBase.DoBind(this, FontSizeProperty, source);
            BasicChildControlBase.DoBind(this, StrokeWidthProperty, source);
            BasicChildControlBase.DoBind(this, ExtStrokeWidthProperty, source);
            BasicChildControlBase.DoBind(this, TextProperty, source);
            BasicChildControlBase.DoBind(this, IsBoldProperty, source);
            BasicChildControlBase.DoBind(this, IsItalicProperty, source);
            BasicChildControlBase.DoBind(this, VerticalProperty, source);
            BasicChildControlBase.DoBind(this, UseTagProperty, source);
            BasicChildControlBase.DoBind(this, FontWeightProperty, source);
            BasicChildControlBase.DoBind(this, FontStyleProperty, source);
        }
        protected virtual void InitializeFont()
        {
            // With empty Text, no handle is created and WordParts keeps its current contents.
            if (string.IsNullOrEmpty(Text))
                return;
            // The handle is disposed when the using block ends, after CreateWordParts has used it.
            using (CD2DFontHandle handle = new CD2DFontHandle())
            {
                handle.FontFace = FontFamily;
                // An explicit weight wins. For example, FontWeight set to Light with IsBold true
                // gives Light's OpenType weight of 300, and IsBold only matters when no weight is
                // set.
                if(FontWeight.HasValue)
                    handle.DirectWeight = FontWeight.Value.ToOpenTypeWeight();
                else if (IsBold)
                    handle.SetDefaultBoldValue();
                // An explicit style is passed as its string form. Otherwise IsItalic picks the
                // style through GetFontStyle.
                if(FontStyle.HasValue)
                    handle.FontStyle = FontStyle.ToString();
                else
                    handle.FontStyle = CD2DFontHandle.GetFontStyle(IsItalic);
                // The handle is created only after face, weight and style have all been assigned.
                handle.CreateFontHandle();

                WordParts = TextControl.CreateWordParts(Text, handle, Vertical, this, UseTag);
            }
        }

        /// <summary>
        /// Returns the unscaled height of parts topindex to topindex+count-1. Vertical mode stacks
        /// parts downward, while horizontal mode uses only the first part's rendering height.
        /// </summary>
        protected double CalcVertSize(int topindex, int count)
        {
            double ret = 0;
            double min = 0;
            if (Vertical)
            {
                // A range that runs past the list, or an empty range, yields 0 rather than
                // throwing.
                if (WordParts.Count < topindex + count)
                    return 0;
                if (count == 0)
                    return 0;
                // The starting extent applies before any part is walked, and it is kept if the
                // walk adds nothing larger.
                ret = WordParts[topindex].VertDefaultWordBearing - WordParts[0].VertNextBearing;
                // When WordPitchHorz is negative, the loop is skipped and the starting extent is
                // the result.
                if (WordPitchHorz >= 0)
                {
                    double pos = 0;
                    int prevFormScope = 0;
                    for (int i = 0; i < count; i++)
                    {
                        if (WordParts[topindex + i].IsChar)
                        {
                            // Consecutive parts sharing a nonzero IsFormScope form one group. Only
                            // the first part of a new group adds its RenderingHeight, so the whole
                            // group fills a single cell.
                            if (WordParts[topindex + i].IsFormScope != 0)
                            {
                                if (WordParts[topindex + i].IsFormScope != prevFormScope)
                                {
                                    if (ret < pos + WordParts[topindex + i].RenderingHeight)
                                        ret = pos + WordParts[topindex + i].RenderingHeight;
                                    if (min > pos)
                                        min = pos;
                                    pos += WordParts[topindex + i].RenderingHeight * WordPitchVert;
                                }
                            }
                            else
                            {
                                // For example, with pitch 1, a prev bearing of 0.1, a height of
                                // 0.8 and a next bearing of 0.1: pos goes to 0.1, the extent
                                // reaches 0.9, and pos ends at 1.0 for the next part.
                                pos += WordParts[topindex + i].VertPrevBearing * WordPitchVert;
                                if (ret < pos + WordParts[topindex + i].VertWordHeight)
                                    ret = pos + WordParts[topindex + i].VertWordHeight;
                                // min records any start above the origin, which comes from
                                // negative bearings, so that overhang is counted.
                                if (min > pos)
                                    min = pos;
                                pos += (WordParts[topindex + i].VertWordHeight + WordParts[topindex + i].VertNextBearing) * WordPitchVert;
                            }
                        }
                        // The scope is updated for every part, including non-char ones, so only
                        // adjacent parts are seen as the same group.
                        prevFormScope = WordParts[topindex + i].IsFormScope;
                    }
                }
            }
            else
                ret = WordParts[topindex].RenderingHeight;
            // Subtracting min adds any overhang, and the stroke is added on both sides. For
            // example, ret 10, min -1 and StrokeWidth 4 give 10 + 1 + 4 = 15.
            return ret - min + TotalStrokeWidth * 2;
        }
        public virtual double CalcVertSize(double sx, double sy)
        {
            if (string.IsNullOrEmpty(Text))
                return 0;
            // sx and sy are not used here. The unscaled height is multiplied by FontSize, so 1.2
            // at size 24 gives 28.8.
            return CalcVertSize(0, WordParts.Count) * FontSize;
        }
        public virtual double CalcVertSize()
        {
            if (string.IsNullOrEmpty(Text))
                return 0;
            return CalcVertSize(0, WordParts.Count);
        }

        /// <summary>
        /// Returns the unscaled width. In vertical mode this is the widest column cell, and in
        /// horizontal mode it is the span from the leftmost to the rightmost part.
        /// </summary>
        protected double CalcHorzSize(int topindex, int count)
        {
            double ret = 0;
            double min = 0;
            if (WordParts.Count < topindex + count)
                return 0;

            if (count == 0)
                return 0;
            if (Vertical)
            {
                // The first part's width plus stroke padding is the minimum result.
                double now = WordParts[0].VertWordRenderingWidth + TotalStrokeWidth * 2;
                double wordWidth = 0;
                int prevFormScope = 0;
                for (int i = 0; i < count; ++i)
                {
                    // Parts are read from the start of the list. Both public overloads pass
                    // topindex 0.
                    WordPartDesignInfo word = WordParts[i];
                    if (word.IsFormScope != 0)
                    {
                        // When one scope group is followed directly by another, the finished
                        // group's summed width is padded and compared before the new group starts.
                        if (word.IsFormScope != prevFormScope && prevFormScope != 0)
                        {
                            wordWidth += TotalStrokeWidth * 2;
                            now = Math.Max(now, wordWidth);
                            wordWidth = 0;
                        }
                        // Group members sit side by side across the column, so their widths add.
                        // For example, two parts of 0.5 with a TotalStrokeWidth of 0.05 give 1.0 +
                        // 0.1 = 1.1.
                        wordWidth += word.DefaultWordBearing;
                    }
                    else
                    {
                        // If a group just ended, only that group is padded and closed here.
                        // Otherwise this part's own width, less its prev bearing, is measured.
                        if (prevFormScope != 0)
                        {
                            wordWidth += TotalStrokeWidth * 2;
                        }
                        else
                        {
                            wordWidth = word.VertWordRenderingWidth - word.PrevBearing + TotalStrokeWidth * 2;
                        }
                        now = Math.Max(now, wordWidth);

                        wordWidth = 0;
                    }
                    prevFormScope = word.IsFormScope;
                }
                // A group that runs to the end of the list is closed here, because the loop only
                // closes groups when a later part arrives.
                if (prevFormScope != 0)
                {
                    wordWidth += TotalStrokeWidth * 2;
                    now = Math.Max(now, wordWidth);
                }
                return now;
            }
            ret = WordParts[topindex].WordWidth;
            if (WordPitchHorz >= 0)
            {
                // With pitch 1.2 and parts of width 1 with zero bearings, pos starts at 1.2, the
                // second part reaches 2.2, and pos moves on to 2.4.
                double pos = (WordParts[topindex].WordWidth + WordParts[topindex].NextBearing) * WordPitchHorz;
                for (int i = 1; i < count; i++)
                {
                    if (WordParts[topindex + i].IsChar)
                    {
                        pos += WordParts[topindex + i].PrevBearing * WordPitchHorz;
                        if (ret < pos + WordParts[topindex + i].WordWidth)
                            ret = pos + WordParts[topindex + i].WordWidth;
                        if (min > pos)
                            min = pos;
                        pos += (WordParts[topindex + i].WordWidth + WordParts[topindex + i].NextBearing) * WordPitchHorz;
                    }
                }
            }
            else
            {
                // With a negative pitch, each part is first stepped left. For pitch -1 and two
                // parts of width 1 with zero bearings, pos goes to -1, min becomes -1 and ret
                // stays 1, so the span is 2.
                double pos = WordParts[topindex].PrevBearing * WordPitchHorz;
                for (int i = 1; i < count; i++)
                {
                    if (WordParts[topindex + i].IsChar)
                    {
                        pos += (WordParts[topindex + i].WordWidth + WordParts[topindex + i].NextBearing) * WordPitchHorz;
                        if (ret < pos + WordParts[topindex + i].WordWidth)
                            ret = pos + WordParts[topindex + i].WordWidth;
                        if (min > pos)
                            min = pos;
                        pos += WordParts[topindex + i].PrevBearing * WordPitchHorz;
                    }
                }
            }
            // Non-char parts are skipped without advancing pos.
            return ret - min + TotalStrokeWidth * 2;
        }
        public virtual double CalcHorzSize(double sx, double sy)
        {
            if (string.IsNullOrEmpty(Text))
                return 0;
            // The result is scaled by FontSize times sy/sx. For example, FontSize 20, sx 2 and sy
            // 1 give a factor of 10. An sx of 0 yields infinity or NaN rather than an exception.
            return CalcHorzSize(0, WordParts.Count) * (FontSize * sy / sx);
        }
        public virtual double CalcHorzSize()
        {
            if (string.IsNullOrEmpty(Text))
                return 0;
            return CalcHorzSize(0, WordParts.Count);
        }
        public DesignMatrix4x4 GetRenderMatrix(IMatrixHandlingControl control, CD2DRenderTarget rendertarget)
        {
            // Returns a newly constructed matrix without reading the control or the render target.
            return new DesignMatrix4x4();
        }

        public string FontFamily
        {
            get { return (string)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public double StrokeWidth
        {
            get { return (double)GetValue(StrokeWidthProperty); }
            set { SetValue(StrokeWidthProperty, value); }
        }
        public double[] ExtStrokeWidth
        {
            get { return (double[])GetValue(ExtStrokeWidthProperty); }
            set { SetValue(ExtStrokeWidthProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsBold
        {
            get { return (bool)GetValue(IsBoldProperty); }
            set { SetValue(IsBoldProperty, value); }
        }

        public bool IsItalic
        {
            get { return (bool)GetValue(IsItalicProperty); }
            set { SetValue(IsItalicProperty, value); }
        }

        public double WordPitchHorz
        {
            get { return (double)GetValue(WordPitchHorzProperty); }
            set { SetValue(WordPitchHorzProperty, value); }
        }

        public double WordPitchVert
        {
            get { return (double)GetValue(WordPitchVertProperty); }
            set { SetValue(WordPitchVertProperty, value); }
        }

        
        public bool Vertical
        {
            get { return (bool)GetValue(VerticalProperty); }
            set { SetValue(VerticalProperty, value); }
        }

        public bool UseTag
        {
            get { return (bool)GetValue(UseTagProperty); }
            set { SetValue(UseTagProperty, value); }
        }

        public FontWeight? FontWeight
        {
            get { return (FontWeight?)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public FontStyle? FontStyle
        {
            get { return (FontStyle?)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        public TextAnimationType AnimationType
        {
            // The value is fixed regardless of any property.
            get { return TextAnimationType.All; }
        }
        
        /// <summary>
        /// This is the padding for one side, which is why callers add it twice.
        /// </summary>
        public double TotalStrokeWidth
        {
            get
            {
                // For example, ExtStrokeWidth {2, 6} gives 3, and the same value 3 comes from
                // StrokeWidth 6 with an empty array.
                if (ExtStrokeWidth.Length > 0)
                    return ExtStrokeWidth[ExtStrokeWidth.Length-1] / 2;
                return StrokeWidth / 2;
            }
        }
        /// <summary>
        /// All four alignment margins are fixed at zero.
        /// </summary>
        public double AlignLeft { get { return 0; } }
        public double AlignRight { get { return 0; } }
        public double AlignTop { get { return 0; } }
        public double AlignBottom { get { return 0; } }
        /// <summary>
        /// InitializeFont replaces the list and Dispose sets it to null. Nothing outside the class
        /// can assign it.
        /// </summary>
        protected List<WordPartDesignInfo> WordParts { get; private set; }
    }
}
