/*
 * Checks the text that LASWriter produces for a depth-indexed well and a time-indexed well,
 * including header layout, unit conversion, delimiters and culture-independent numbers. It also
 * checks the pure helpers: DateConversion round trips, DepthUtilities conversions, and a
 * TimeAtTemperature record surviving serialisation into an IFlash image and back. The WriteLas
 * helpers write one row of readings to a temporary file and return its lines for the asserts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Mercury.Lib;
using Mercury.Lib.HighLevel.Export;
using Mercury.Lib.HighLevel.Tool;
using Xunit;

namespace Tests
{
    /// <summary>
    /// LAS export and the pure root/Tool code: DateConversion, DepthUtilities, TimeAtTemperature, IFlash.
    /// </summary>
    public class ExportTests
    {
        private static string[] WriteLas(LASWellInformation well, params object[] readings)
        {
            // Space is the default delimiter.
            return WriteLas(well, DelimitedChar.SPACE, readings);
        }

        private static string[] WriteLas(LASWellInformation well, DelimitedChar delimiter, params object[] readings)
        {
            string path = Path.GetTempFileName();
            try
            {
                // The writer is disposed before the file is read, so every line has been written
                // out by the time ReadAllLines runs.
                using (LASWriter las = new LASWriter(path, well, delimiter))
                {
                    las.writeReadings(readings);
                }

                return File.ReadAllLines(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(DepthUnit.F, "100.000", "200.000", "1.000")]
        [InlineData(DepthUnit.M, "30.480", "60.960", "0.305")]
        public void LasHeaderIndexIsWrittenInTheChosenDepthUnit(DepthUnit unit, string start, string stop, string step)
        {
            // Start, Stop and Step are in metres. With feet as the unit, 30.48 becomes 100.000 and
            // 0.3048 becomes 1.000; with metres, the step is rounded to three decimals as 0.305.
            LASWellInformation well = new LASWellInformation(false, false)
            {
                Unit = unit,
                Start = 30.48,
                Stop = 60.96,
                Step = 0.3048,
                Country = "US",
                Well = "W-1",
                CurveInformations = new List<LASCurveInformation> { new LASCurveInformation("dept", unit.ToString(), "Depth"), new LASCurveInformation("TENS", "LBS", "Tension") },
            };

            string[] lines = WriteLas(well, 100.0, 1234.5, "ok");

            Assert.Equal(" WRAP.    NO      : ONE LINE PER DEPTH STEP", lines[2]);
            Assert.Equal(" DLM .    SPACE   : DELIMITING CHARACTER (SPACE TAB OR COMMA)", lines[3]);
            // The STRT line has a fixed layout: the unit padded to 4 characters, 7 blanks, the
            // value left-aligned in 19 characters, and then 5 blanks before the description.
            Assert.Equal(string.Format(" STRT .{0,-4} {1,-7}{2,-19} {3,-5} :First Index Value", unit, "", start, ""), lines[7]);
            Assert.Contains(lines, l => l.StartsWith(" STOP .") && l.Contains(" " + stop + " "));
            Assert.Contains(lines, l => l.StartsWith(" STEP .") && l.Contains(" " + step + " "));
            Assert.Contains(lines, l => l.StartsWith(" STAT ."));
            // This configuration writes a STAT line but no PROV line; the time-based well below
            // does get a PROV line.
            Assert.DoesNotContain(lines, l => l.StartsWith(" PROV ."));
            Assert.Equal(new[] { "X or East-West coordinate", "Y or North South coordinate", "Geodetic Datum", "Horizontal Co-ordinate System" },
                lines.Where(l => new[] { " X ", " Y ", " GDAT", " HZCS" }.Any(l.StartsWith)).Select(l => l.Substring(l.LastIndexOf(':') + 1)));
            // The depth curve is given as "dept", but its information line starts with upper-case
            // DEPT and the unit, while the ~Ascii line keeps "dept".
            Assert.StartsWith(" DEPT ." + unit, lines.Single(l => l.EndsWith(":Depth")));
            Assert.Equal("~Ascii dept TENS ", lines[lines.Length - 2]);
            // Numbers are written with three decimals, the string is written unchanged, and every
            // value is followed by the delimiter, including the last one.
            Assert.Equal(" 100.000 1234.500 ok ", lines[lines.Length - 1]);
        }

        [Fact]
        public void TimeBasedLasUsesItsTimeUnitAndWorldCoordinates()
        {
            // A time-indexed well: the index unit becomes S and the header says one line per time
            // step.
            LASWellInformation well = new LASWellInformation(true, true) { Start = 1, Stop = 2, Step = 1, Country = "Canada", GDAT = "NAD83", CurveInformations = new List<LASCurveInformation>() };

            string[] lines = WriteLas(well);

            Assert.Equal(" WRAP.    NO      : ONE LINE PER TIME STEP", lines[2]);
            Assert.StartsWith(" STRT .S   ", lines[7]);
            Assert.Contains(lines, l => l.StartsWith(" PROV ."));
            Assert.Contains(" GDAT . ", lines.Single(l => l.Contains("NAD83")));
            Assert.EndsWith(":Geodetic Datum", lines.Single(l => l.Contains("NAD83")));

            // A comma delimiter is declared in the header, and numbers keep their '.' under a comma culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German formatting uses a comma as the decimal separator. The row below must still
            // write 2.500, and the date must come out month/day/year.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                lines = WriteLas(well, DelimitedChar.COMMA, 2.5, new DateTime(2026, 12, 17));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // With a comma delimiter, the comma itself is written right after the word COMMA in
            // the DLM line.
            Assert.Equal(" DLM .    COMMA  ,: DELIMITING CHARACTER (SPACE TAB OR COMMA)", lines[3]);
            Assert.StartsWith(" STRT .S   ,       1.000 ", lines[7]);
            Assert.Equal(" 2.500,12/17/2026,", lines[lines.Length - 1]);
        }

        [Theory]
        [InlineData(2005u, 12u)]
        [InlineData(2105u, 7u)]
        public void DateBytesRoundTrip(uint year, uint month)
        {
            DateConversion date = new DateConversion();
            // Month is set before year, and years on both sides of 2100 are tried, to check that
            // the stored fields do not depend on order or century.
            date.setMonths(month);
            date.setYears(year);
            date.setDays(31);
            date.setHours(23);
            date.setMinutes(59);
            date.setSeconds(58);

            Assert.Equal(new[] { year, month, 31u, 23u, 59u, 58u }, new[] { date.getYears(), date.getMonths(), date.getDays(), date.getHours(), date.getMinutes(), date.getSeconds() });

            // The bytes as read from a tool clock decode the same.
            byte[] raw = Enumerable.Range(0, 12).Select(date.getTimeByte).ToArray();
            // Twelve bytes from getTimeByte are fed back through the byte-array constructor, and
            // the year must decode unchanged.
            Assert.Equal(year, new DateConversion(raw).getYears());
        }

        [Theory]
        [InlineData(DepthUnit.F, 30.48, 100.0)]
        [InlineData(DepthUnit.M, 30.48, 30.48)]
        public void DepthUnitsConvertBothWays(DepthUnit unit, double metres, double converted)
        {
            // 30.48 metres is exactly 100 feet, compared to nine decimal places. The metre unit
            // converts to itself both ways.
            Assert.Equal(converted, DepthUtilities.ConvertTo(unit, metres), 9);
            Assert.Equal(metres, DepthUtilities.ConvertFrom(unit, converted), 9);
        }

        [Fact]
        public void TimeAtTemperatureRoundTripsThroughAnIFlashTag()
        {
            // The value 2 in byte 0 matches the two bins the asserts read back. The floats at
            // offsets 76 and 80 come back as the bins' HighTemp values.
            byte[] settings = new byte[140];
            settings[0] = 2;
            BitConverter.GetBytes(600u).CopyTo(settings, 4);
            BitConverter.GetBytes(3600u).CopyTo(settings, 8);
            BitConverter.GetBytes(360u).CopyTo(settings, 12);
            BitConverter.GetBytes(85f).CopyTo(settings, 76);
            BitConverter.GetBytes(150f).CopyTo(settings, 80);
            TimeAtTemperature tat = new TimeAtTemperature(settings);
            // Every byte of the sample buffer is 0xFF except one 0xF0 at offset 256. AddToBins
            // must turn this buffer into the counts 360 and 4.
            byte[] bins = Enumerable.Repeat((byte)0xFF, 512).ToArray();
            bins[256] = 0xF0;
            tat.AddToBins(bins);

            // The record is packed under tag 0x40 next to an unrelated tag, serialised by
            // GetBytesFromTags, and parsed again by the IFlash constructor, so both payloads must
            // come back intact.
            Dictionary<ushort, Tag> tags = new Dictionary<ushort, Tag> { { 0x40, new Tag(0x40, tat.GetIFlashBytes()) }, { 1, new Tag(1, new byte[] { 0x53, 0x4E }) } };
            IFlash image = new IFlash(IFlash.GetBytesFromTags(tags));
            TimeAtTemperature back = new TimeAtTemperature(image.Tags[0x40].data);

            Assert.Equal(new byte[] { 0x53, 0x4E }, image.Tags[1].data);
            Assert.Equal(new uint[] { 360, 4 }, back.Counter.Take(back.TotalBins));
            Assert.Equal(new[] { 85f, 150f }, back.HighTemp.Take(back.TotalBins));
            // The first bin is described from 0C up to its own high temperature, with its count in
            // hours.
            Assert.Contains("Bin 0C to 85C : 360 hours", back.ToString());
        }
    }
}
