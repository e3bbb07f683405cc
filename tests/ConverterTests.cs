/*
 * Runs each library value converter from text to a value and back under the invariant culture. The
 * tests check the parsed value, the text written back, the default for null input and the
 * exception raised for malformed text. `In` and `RoundTrip` are the only paths into the
 * converters. One test changes the thread's current culture and restores it in a `finally` block,
 * so later tests on the same thread see the original culture.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using Quarovan.WPFLib.Common;
using Xunit;
using PointConverter = Quarovan.WPFLib.Common.PointConverter;
using RectConverter = Quarovan.WPFLib.Common.RectConverter;

namespace Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// Passes `typeof(object)` as the target type and a null parameter, so each converter must
        /// decide the result type from the text alone.
        /// </summary>
        static object In(IValueConverter c, string text)
        {
            return c.Convert(text, typeof(object), null, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Goes text, then value, then text, so the result shows the converter's canonical form
        /// rather than the input: "false" comes back as "False" and "00:01:02.5" as
        /// "00:01:02.5000000".
        /// </summary>
        static string RoundTrip(IValueConverter c, string text)
        {
            return (string)c.ConvertBack(In(c, text), typeof(string), null, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void NumbersRoundTrip()
        {
            Assert.Equal(true, In(new BoolConverter(), "True"));
            Assert.Equal("False", RoundTrip(new BoolConverter(), "false"));
            Assert.Equal(-7, In(new IntConverter(), "-7"));
            // 1L << 40 is 1099511627776, which is outside the int range, so this only passes if
            // the converter keeps all 64 bits.
            Assert.Equal(1L << 40, In(new LongConverter(), "1099511627776"));
            Assert.Equal("1099511627776", RoundTrip(new LongConverter(), "1099511627776"));
            // A null input gives 0 instead of an exception.
            Assert.Equal(0, In(new IntConverter(), null));
            // A fractional value is rejected with `FormatException` rather than rounded or
            // truncated.
            Assert.Throws<FormatException>(() => In(new IntConverter(), "1.5"));
            Assert.Equal("a\nb", RoundTrip(new StringCollectionConverter(), "a\nb"));

            // A decimal-comma current culture must not leak into the stored text.
            var saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                // Under de-DE, 1.5 formatted with the current culture would read "1,5" and the
                // list would become "1,5,2", which cannot be split back into two numbers.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                var arr = new DoubleArrayConverter();
                var text = (string)arr.ConvertBack(new[] { 1.5, 2.0 }, typeof(string), null, CultureInfo.InvariantCulture);
                // 2.0 is written as "2", with no trailing fraction.
                Assert.Equal("1.5,2", text);
                Assert.Equal(new[] { 1.5, 2.0 }, (double[])arr.Convert(text, typeof(object), null, CultureInfo.InvariantCulture));
                var edge = new ValueEdgeParamater() { Value = 0.5, Edge = EdgeParam.Left };
                Assert.Equal("0.5,Left", new ValueEdgeConverter().ConvertBack(edge, typeof(string), null, CultureInfo.InvariantCulture));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void TimesRoundTrip()
        {
            // One second is 10,000,000 ticks of 100 ns.
            Assert.Equal(10000000L, In(new TimeToLongConverter(), "00:00:01"));
            Assert.Equal("00:01:02.5000000", RoundTrip(new TimeToLongConverter(), "00:01:02.5"));

            var conv = new TimeToParamConverter();
            // A bare number is read as a rate, while time-span text is read as an absolute time in
            // ticks.
            var rate = (AnimationTimeParameter)In(conv, "0.5");
            Assert.True(rate.IsTimeRate);
            Assert.Equal(0.5, rate.TimeRate);
            var time = (AnimationTimeParameter)In(conv, "00:00:01");
            Assert.False(time.IsTimeRate);
            Assert.Equal(10000000L, time.TimeValue);
            Assert.Equal("0.5", RoundTrip(conv, "0.5"));
            Assert.Equal("00:00:01", RoundTrip(conv, "00:00:01"));
            // Text that is neither a number nor a time span fails with `FormatException`.
            Assert.Throws<FormatException>(() => In(conv, "half"));
        }

        [Fact]
        public void EnumsRoundTrip()
        {
            var conv = new EnumConverter<ObjectAlignVert>();
            Assert.Equal(ObjectAlignVert.Center, In(conv, "Center"));
            Assert.Equal("Bottom", RoundTrip(conv, "Bottom"));
            // Converting back a null value yields "Top" instead of throwing.
            Assert.Equal("Top", conv.ConvertBack(null, typeof(string), null, CultureInfo.InvariantCulture));
            // A null input for this converter gives `Word`.
            Assert.Equal(TextPickupType.Word, In(new TextPickupTypeConverter(), null));
            // A name that is not a member of the enum raises `ArgumentException`.
            Assert.Throws<ArgumentException>(() => In(conv, "Middle"));
        }

        [Fact]
        public void ColorsAndMatricesRoundTrip()
        {
            // The second of the four comma-separated components is Green, and a value above 1
            // (1.2) is kept as given.
            var color = (DesignColor)In(new ColorParameterConverter(), "1,1.2,0.25,1");
            Assert.Equal(1.2, color.Green);
            Assert.Equal("1,1.2,0.25,1", RoundTrip(new ColorParameterConverter(), "1,1.2,0.25,1"));

            // Sixteen values in row order: the thirteenth value, 10, is the first entry of the
            // fourth row, so it lands in `MT41`.
            var text = "2,0,0,0,0,2,0,0,0,0,1,0,10,5,0,1";
            var matrix = (DesignMatrix4x4)In(new Design4x4MatrixConverter(), text);
            Assert.Equal(10, matrix.MT41);
            Assert.Equal(text, RoundTrip(new Design4x4MatrixConverter(), text));
            // Three components are rejected, because four are required.
            Assert.Throws<FormatException>(() => In(new ColorParameterConverter(), "1,1,1"));
        }

        [Fact]
        public void PointsAndRectsRoundTrip()
        {
            Assert.Equal(new Point(0.5, -2), In(new PointConverter(), "0.5,-2"));
            Assert.Equal("0.5,-2", RoundTrip(new PointConverter(), "0.5,-2"));
            Assert.Equal(new Rect(0, 0, 1, 1), In(new RectConverter(), "0,0,1,1"));
            Assert.Equal("1,2,3,4", RoundTrip(new RectConverter(), "1,2,3,4"));
            // The keyword "Empty" survives the round trip as the same word rather than as four
            // numbers.
            Assert.Equal("Empty", RoundTrip(new RectConverter(), "Empty"));
            // The comma is the only accepted separator, so a semicolon raises `FormatException`.
            Assert.Throws<FormatException>(() => In(new PointConverter(), "1;2"));
        }
    }
}
