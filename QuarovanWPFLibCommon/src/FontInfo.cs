/*
 * Reads font-wide metrics and a vertical glyph map from WPF GlyphTypeface objects and finds
 * substitute families for characters. FontInfoManager keeps two static caches keyed by the font
 * file URI, one for the glyph-index map and one for FontBlackBox metrics, both filled under one
 * lock so each font is measured once. FontInfo.CreateElement builds a FontInfo by fetching the map
 * in the constructor and the metrics in Initialize, and its properties only read them back. The
 * substitution table comes from a composite family's maps, filtered by the current culture and
 * built on first use.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Globalization;

namespace Quarovan.WPFLib.Common
{
    public class FontLayoutInfo
    {
        public char Ch { get; set; }
    }

    public class FontInfo
    {
        #region Member

        /// <summary>
        /// Starts as the shared Empty box, whose values are all 0, and is replaced in Initialize.
        /// </summary>
        private FontInfoManager.FontBlackBox _blackboxinfo = FontInfoManager.FontBlackBox.Empty;
        /// <summary>
        /// Null when no map was produced for the font; GetVerticalIndex then returns indexes
        /// unchanged.
        /// </summary>
        private Dictionary<uint, uint>? _verticalmap;
        private GlyphTypeface _mygtf;

        #endregion

        #region Constructor
        /// <summary>
        /// The constructor and Initialize must both run, in that order, before the metric
        /// properties hold the font's values.
        /// </summary>
        internal static FontInfo CreateElement(GlyphTypeface gtf)
        {
            var element = new FontInfo(gtf);
            element.Initialize();
            return element;
        }

        protected FontInfo(GlyphTypeface gtf)
        {
            _mygtf = gtf;
            _verticalmap = FontInfoManager.GetVerticalMap(gtf);
        }

        protected void Initialize()
        {
            _blackboxinfo = FontInfoManager.GetBlackBox(_mygtf);
        }
        #endregion

        #region Method

        public FontLayoutInfo GetFontLayout(char ch)
        {
            FontLayoutInfo result = new FontLayoutInfo();
            GetFontLayout(ch, result);
            return result;
        }

        public void GetFontLayout(char ch, FontLayoutInfo dest)
        {
            dest.Ch = ch;
        }
        #endregion

        #region uint Utility

        /// <summary>
        /// Maps a glyph index through the vertical map, e.g. with an entry 120→845 the call returns
        /// 845; an index without an entry, or any index when there is no map, comes back as given.
        /// </summary>
        [CLSCompliant(false)]
        public uint GetVerticalIndex(uint index)
        {
            if (_verticalmap == null) { return index; }
            if (!_verticalmap.ContainsKey(index)) { return index; }

            return _verticalmap[index];
        }
        #endregion

        #region Property

        public double Ascent
        {
            get
            {
                return _blackboxinfo.Ascent;
            }
        }

        public double Descent
        {
            get
            {
                return _blackboxinfo.Descent;
            }
        }

        public double BaseLine
        {
            get
            {
                return _blackboxinfo.BaseLine;
            }
        }

        public double Height
        {
            get
            {
                return _blackboxinfo.Height;
            }
        }

        public double TopBearing
        {
            get
            {
                return _blackboxinfo.TopBearing;
            }
        }

        public double BottomBearing
        {
            get
            {
                return _blackboxinfo.BottomBearing;
            }
        }

        public double Width
        {
            get
            {
                return _blackboxinfo.Width;
            }
        }

        public double AdjustHeight
        {
            get 
            {
                // The inked height, never above 1.0; e.g. Height 1.2 with bearings 0.15 and 0.1
                // gives 0.95.
                return Math.Min(1.0, Height - (TopBearing + BottomBearing));
            }
        }
        #endregion
    }

    static public class FontInfoManager
    {
        #region Inner Utility
        // typeface から必要な情報を取得する
        static object MyLock = new object();
        /// <summary>
        /// Built on first use by CreateConvertList and reused afterwards, so a later change of
        /// current culture does not change it.
        /// </summary>
        static List<UnicodeRangeInfo>? _innerconverttable = null;

        /// <summary>
        /// Returns null when the typeface yields no glyph typeface; otherwise each call builds a
        /// new FontInfo whose map and metrics come from the caches below.
        /// </summary>
        static public FontInfo? GetFontInfo(Typeface tf)
        {
            GlyphTypeface? gtf = null;
            if (!tf.TryGetGlyphTypeface(out gtf)) {
                return null;
            }

            return GetFontInfo(gtf);
        }

        static public FontInfo GetFontInfo(GlyphTypeface gtf)
        {
            return FontInfo.CreateElement(gtf);
        }

        /// <summary>
        /// A null map is cached too, so a font that yields no map is not read again.
        /// </summary>
        static Dictionary<string, Dictionary<uint, uint>?> _innerdic = new Dictionary<string, Dictionary<uint, uint>?>();
        static Dictionary<string, FontBlackBox> _blackbocdic = new Dictionary<string, FontBlackBox>();

        static public Dictionary<uint, uint>? GetVerticalMap(Typeface tf)
        {
            GlyphTypeface? gtf = null;
            if (!tf.TryGetGlyphTypeface(out gtf)) {
                return null;
            }

            return GetVerticalMap(gtf);
        }

        static public Dictionary<uint, uint>? GetVerticalMap(GlyphTypeface gtf)
        {
            if (gtf == null) {
                return null;
            }

            string value = gtf.FontUri.AbsoluteUri;

            Dictionary<uint, uint>? rtvalue = null;

            // Lookup and insertion share one lock, so two threads asking for the same new font
            // cannot both reach Dictionary.Add, which throws on a duplicate key.
            lock (MyLock)
            {
                if (!_innerdic.TryGetValue(value, out rtvalue))
                {
                    var fontinfo = FontHandler.CreateFontInfo(gtf);
                    if (fontinfo != null) {
                        rtvalue = fontinfo.GetVertLayoutTable();
                    } else {
                        rtvalue = null;
                    }
                    _innerdic.Add(value, rtvalue);
                }
                return rtvalue;
            }

        }

        static public FontBlackBox? GetBlackBox(Typeface tf)
        {
            GlyphTypeface? gtf = null;
            if (!tf.TryGetGlyphTypeface(out gtf)) {
                return null;
            }
            return GetBlackBox(gtf);
        }

        static public FontBlackBox? GetBlackBox(GlyphTypeface gtf)
        {
            if (gtf == null) {
                return null;
            }

            string value = gtf.FontUri.AbsoluteUri;

            FontBlackBox? rtvalue = null;

            lock (MyLock)
            {
                if (!_blackbocdic.TryGetValue(value, out rtvalue))
                {
                    rtvalue = FontInfoManager.FontBlackBox.CreateElement(gtf);
                    _blackbocdic.Add(value, rtvalue);
                }
                return rtvalue;
            }
        }


        // index を逆引きして文字を得る
        [CLSCompliant(false)]
        static public Char ReverseGet(GlyphTypeface gtf, uint index)
        {
            // Linear search for the first character whose glyph index matches; when several
            // characters share a glyph, the map's enumeration order decides, and '\0' means no
            // match.
            foreach (var charglyph in gtf.CharacterToGlyphMap)
            {
                if (charglyph.Value == index) {
                    return (char)charglyph.Key;
                }
            }
            return '\0';
        }

        /// <summary>
        /// Takes a comma-separated list of family names and returns the first one that yields a
        /// glyph typeface, e.g. "Foo, Arial" gives Arial when Foo has none; empty input or no
        /// usable name gives null.
        /// </summary>
        private static FontFamily? GetValidFont(string target)
        {
            if (string.IsNullOrEmpty(target)) {
                return null;
            }

            var fonts = target.Split(',');
            foreach (var font in fonts)
            {
                Typeface tf = new Typeface(font.Trim());
                GlyphTypeface? gtf = null;
                if (tf.TryGetGlyphTypeface(out gtf)) {
                    return new FontFamily(font.Trim());
                }
            }
            return null;
        }

        private class UnicodeRangeInfo
        {
            /// <summary>
            /// Adds one entry per hex range, all with the same target, e.g. 0590-05FF becomes Begin
            /// 1424 and End 1535; pieces without exactly one hyphen are skipped, and non-hex text
            /// makes int.Parse throw a FormatException.
            /// </summary>
            public static void Apppend(List<UnicodeRangeInfo> list, string code, string target)
            {
                if (string.IsNullOrEmpty(code)) {
                    return;
                }

                // 10F0-10FE,10FF-10FF,0590-05FF,FB00-FB4F,FB50-FDFF,0600-06FF,0700-074F
                string[] codes = code.Split(',');
                int begin = 0;
                int end = 0;
                foreach (var rangecode in codes)
                {
                    string[] range = rangecode.Split('-');
                    if (range.Length == 2)
                    {
                        begin = int.Parse(range[0], NumberStyles.AllowHexSpecifier);
                        end = int.Parse(range[1], NumberStyles.AllowHexSpecifier);
                        list.Add(new UnicodeRangeInfo(begin, end, target));
                    }
                }
            }

            protected UnicodeRangeInfo(int begin, int end, string target)
            {
                Begin = begin;
                End = end;
                Target = target;
            }
            public int Begin { get; private set; }
            public int End { get; private set; }
            public string Target { get; private set; }
        }

        private static void CreateConvertList()
        {
            var convertlist = new List<UnicodeRangeInfo>();

            FontFamily ff = new FontFamily("Global User Interface");
            var currentculture = System.Globalization.CultureInfo.CurrentCulture;
            foreach (var map in ff.FamilyMaps)
            {
                // 全部の文化圏か現在の文化圏のときだけチェックする
                System.Globalization.CultureInfo? targetculture = null;
                // A map without a Language applies to every culture; one with a Language counts
                // only when its specific culture's name equals the current culture's name.
                if (map.Language != null) {
                    targetculture = map.Language.GetSpecificCulture();
                }
                if (targetculture == null || targetculture.Name == currentculture.Name) {
                    UnicodeRangeInfo.Apppend(convertlist, map.Unicode, map.Target);
                }
            }
            _innerconverttable = convertlist;
        }

        /// <summary>
        /// The first range that contains ch decides: if none of its families is usable, the result
        /// is null and later ranges are not tried.
        /// </summary>
        static public FontFamily? GetDefaultReplaceFontFamily(Char ch)
        {
            if (_innerconverttable == null) {
                CreateConvertList();
            }

            foreach (UnicodeRangeInfo unicodetable in _innerconverttable!)
            {
                if (unicodetable.Begin <= ch && ch <= unicodetable.End) {
                    return GetValidFont(unicodetable.Target);
                }
            }

            return null;
        }
        #endregion

        #region BlackBox
        public class FontBlackBox
        {
            public static FontBlackBox CreateElement(GlyphTypeface gtf)
            {
                var element = new FontBlackBox();
                element.Initialize(gtf);
                return element;
            }

            protected FontBlackBox()
            {
            }

            /// <summary>
            /// Only code points 0 to 127 and five fixed higher ranges are measured, e.g. 65 counts
            /// and 200 does not; negative keys never count.
            /// </summary>
            private bool IsBlackBoxCalcTarget(int ch)
            {
                if (ch < 0) {
                    return false;
                }
                if (ch < 128) {
                    return true;
                }
                if (12288 <= ch && ch < 12544) {
                    return true;
                }
                if (12784 <= ch && ch < 13056) {
                    return true;
                }
                if (13312 <= ch && ch < 19904) {
                    return true;
                }
                if (19968 <= ch && ch < 42128) {
                    return true;
                }
                if (63744 <= ch && ch < 64256) {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Over the selected glyphs, topbearing keeps the smallest currentbearingbottom and
            /// bottombearing the largest currentbearingtop. Example: Height 1.2, BaseLine 0.9, one
            /// glyph with advance height 1.0, distance 0.1 and side bearings 0.1 and 0.05 gives
            /// currentbearingtop 1.0 and currentbearingbottom 0.15, so TopBearing is 0.15 and
            /// BottomBearing is 1.2 − 1.0 = 0.2.
            /// </summary>
            protected void Initialize(GlyphTypeface gtf)
            {
                BaseLine = gtf.Baseline;
                Height = gtf.Height;
                // These start values are what remains when no glyph is selected: TopBearing equals
                // Height, BottomBearing becomes Height and Width 0.
                double topbearing = Height;
                double bottombearing = 0.0;  // bearing の top と bottom の最大値
                double width = 0;

                foreach (var charglyph in gtf.CharacterToGlyphMap)
                {
                    if (IsBlackBoxCalcTarget(charglyph.Key))
                    {
                        // Every metric table is indexed by the glyph index from the character map,
                        // not by the character.
                        double height = gtf.AdvanceHeights[charglyph.Value];
                        double DistanceBlackBoxTop = gtf.DistancesFromHorizontalBaselineToBlackBoxBottom[charglyph.Value];
                        double TopSideBearing = gtf.TopSideBearings[charglyph.Value];
                        double BottomSideBearing = gtf.BottomSideBearings[charglyph.Value];
                        double width2 = gtf.AdvanceWidths[charglyph.Value];

                        double currentbearingtop = BaseLine + DistanceBlackBoxTop;
                        double currentbearingbottom = BaseLine + DistanceBlackBoxTop - (height - TopSideBearing - BottomSideBearing);

                        // 最も上の bearing を求める
                        if (topbearing > currentbearingbottom) {
                            topbearing = currentbearingbottom;
                        }

                        // 最も下の bearing を求める
                        if (bottombearing < currentbearingtop) {
                            bottombearing = currentbearingtop;
                        }

                        // 幅を求める
                        if (width < width2) {
                            width = width2;
                        }
                    }
                }

                // topbearing は上、bottombearing は下の bearing にする
                TopBearing = topbearing;
                BottomBearing = Height - bottombearing;
                Width = width;
            }

            #region Property

            /// <summary>
            /// e.g. Height 1.2 and BaseLine 0.9 give Ascent 0.9 and Descent 0.3.
            /// </summary>
            public double Ascent
            {
                get { return BaseLine; }
            }

            public double Descent
            {
                get { return Height - BaseLine; }
            }

            public double BaseLine { get; private set; }
            public double Height { get; private set; }
            public double TopBearing { get; private set; }
            public double BottomBearing { get; private set; }
            public double Width { get; private set; }

            /// <summary>
            /// Placeholder with every value 0, used by FontInfo until Initialize replaces it.
            /// </summary>
            static public readonly FontBlackBox Empty = new FontBlackBox();

            #endregion
        }
        #endregion

    }
}
