/*
 * Checks the CallaRel helpers through their output: stamp strings for each Stampers.sttyp and each
 * format field, byte and character rendering, joined property values, traced call trees and hex
 * digit reading. The call-tree test captures Trace output in a StringWriter listener and takes it
 * off again afterwards.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using CallaRel;
using Xunit;

namespace QuaraLor.Tests
{
    public class CallaRelTests
    {
        /// <summary>
        /// ST_NOTHING and an out-of-range type (99) both expect a single blank. \D stands in for
        /// the date separators, so the patterns don't depend on which separator character appears.
        /// </summary>
        [Theory]
        [InlineData(Stampers.sttyp.ST_NOTHING, @"^ $")]
        [InlineData((Stampers.sttyp)99, @"^ $")]
        [InlineData(Stampers.sttyp.ST_TIME_SECONDS_ONLY, @"^\d\d\.\d{3}$")]
        [InlineData(Stampers.sttyp.ST_TIME_DATE, @"^\d\d:\d\d:\d\d\.\d{3} \d\d\D\d\d\D\d\d$")]
        [InlineData(Stampers.sttyp.ST_TIME_DATE_UPTIME, @"^\d\d:\d\d:\d\d\.\d{3} \d\d\D\d\d\D\d\d  \d+$")]
        [InlineData(Stampers.sttyp.ST_TIME_DATE_THREAD, @"^\d\d:\d\d:\d\d\.\d{3} \d\d\D\d\d\D\d\d THR:0x[0-9A-F]{8}$")]
        public void StampStrGivesTheFormOfEachType(Stampers.sttyp type, string pattern)
        {
            Assert.Matches(pattern, new Stampers().stampStr(type));
        }

        [Fact]
        public void StampStrUsesTheFormatsSetOnThePublicFields()
        {
            // Quoted text in a custom .NET format string is literal, so getting back exactly the
            // bare word shows that stampStr formats with these fields.
            var stampers = new Stampers() { DateFmtWithBlank = "'date'", TimeFmtSecondsOnly = "'seconds'" };
            Assert.Equal("date", stampers.stampStr(Stampers.sttyp.ST_TIME_DATE));
            Assert.Equal("seconds", stampers.stampStr(Stampers.sttyp.ST_TIME_SECONDS_ONLY));
        }

        [Fact]
        public void PrintableBytesShowHexAndTheCharacterWhenPrintable()
        {
            Assert.Equal("'\\x41':\"A\"", TheRestOfThem.printableByte((byte)0x41));
            Assert.Equal("'\\x07'", TheRestOfThem.printableByte((byte)0x07));
            // 300 is 0x12C; only the low byte 0x2C, a comma, is expected.
            Assert.Equal("'\\x2C':\",\"", TheRestOfThem.printableByte(300));
            Assert.Equal(" A", TheRestOfThem.printableByteShort(0x41));
            Assert.Equal(" \\x7F", TheRestOfThem.printableByteShort(0x7f));
            Assert.True(TheRestOfThem.isPrint(' ') && TheRestOfThem.isPrint('~'));
            Assert.False(TheRestOfThem.isPrint(0x1f) || TheRestOfThem.isPrint(0x7f));
        }

        [Fact]
        public void GetAllPropertiesJoinsTheValues()
        {
            Assert.Equal("1 two", TheRestOfThem.GetAllProperties(new { A = 1, B = "two" }));
        }

        [Fact]
        public void DisplayCallTreeWritesOneIndentedLinePerFrame()
        {
            var written = new StringWriter();
            var listener = new TextWriterTraceListener(written);
            Trace.Listeners.Add(listener);
            try
            {
                // Asking for zero frames writes nothing at all.
                TheRestOfThem.DisplayCallTree(0);
                Assert.Equal(string.Empty, written.ToString());

                Outer();
                // Inner asks for two frames: Outer comes first with three spaces, then the test
                // method with six, and Inner itself is not listed.
                var lines = written.ToString().Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
                Assert.Equal(2, lines.Length);
                Assert.Matches(@"^   \S.*CallaRelTests\.cs\(\d+\): Outer$", lines[0]);
                Assert.Matches(@"^      \S.*CallaRelTests\.cs\(\d+\): DisplayCallTreeWritesOneIndentedLinePerFrame$", lines[1]);
            }
            finally
            {
                // Removing the listener keeps later trace output out of this writer.
                Trace.Listeners.Remove(listener);
            }
        }

        private static void Outer()
        {
            Inner();
        }

        private static void Inner()
        {
            TheRestOfThem.DisplayCallTree(2);
        }

        /// <summary>
        /// 'g' is not hex, so the value expected is -1. Case makes no difference to 'c', which
        /// gives 12.
        /// </summary>
        [Theory]
        [InlineData('c', 'C', true, 12)]
        [InlineData('C', 'C', true, 12)]
        [InlineData('7', '7', true, 7)]
        [InlineData('g', 'G', false, -1)]
        public void CharExtensionsReadHexDigits(char digit, char upper, bool isHex, int value)
        {
            Assert.Equal(upper, digit.ToUpper());
            Assert.Equal(isHex, digit.IsHex());
            Assert.Equal(value, digit.ToValue());
        }
    }
}
