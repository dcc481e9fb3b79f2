/*
 * Tests for the data-file converters that build small binary dumps in the temp folder `dir`, run a
 * converter or parser on them and compare the text it writes line by line. Converter gives each
 * test a FileConverter with invariant culture, serial "SN7" and a tab delimiter, and records its
 * progress events in the shared `progress` list. Put, BigEndian and Hex shape the bytes, and Write
 * stores them under `dir`. Some tests change LineWiseConverter's static channel and unit defaults,
 * and Dispose puts them back after every test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mercury.Lib.HighLevel.Calibration;
using Mercury.Lib.HighLevel.Conversion;
using Mercury.Lib.HighLevel.Conversion.SRO;
using Mercury.Lib.HighLevel.Conversion.Telemetry;
using SharedLibs.Conversions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Data-file conversion (HighLevel/Conversion) on small dumps built here: depth-box files, burst and
    /// valve-tool dumps, dump detection, calibration checks, telemetry maps and the header writers.
    /// </summary>
    public class ConversionTests : TempFolderTests
    {
        /// <summary>
        /// Collects every percentage raised by converters made through Converter in this test.
        /// xUnit builds a new instance for each test, so the list starts empty each time.
        /// </summary>
        private readonly List<int> progress = new List<int>();

        /// <summary>
        /// The defaults are static and shared by every test. Without this reset, the All-channels
        /// and unit settings from DepthBoxReadingsConvertToTheChosenUnits would carry into later
        /// tests that expect only Depth and Speed columns in m and m/min.
        /// </summary>
        public override void Dispose()
        {
            LineWiseConverter.DefaultPmrChannels = LineWiseConverter.PmrChannels.DepthSpeed;
            LineWiseConverter.DefaultUnits.Setup(true, SpeedUnit.PERMINUTE);
            base.Dispose();
        }

        /// <summary>
        /// `tool` and `sub` select the tool type given to FileConverter. Tension, pressure and
        /// temperature units default to N, kPaa and degC. The progress increment is 100 divided by
        /// 1,048,576, which is the byte size of the dump built by Burst.
        /// </summary>
        private FileConverter Converter(byte tool, byte sub, TimeColumn column, TensionUnit tension = TensionUnit.N,
            PressureUnit pressure = PressureUnit.KPAA, TemperatureUnit temperature = TemperatureUnit.DEGC)
        {
            // Invariant culture makes numbers format with '.', which every expected line relies
            // on.
            MainFormArgs args = new MainFormArgs.Builder()
                .ThreadCultureInfo(CultureInfo.InvariantCulture)
                .SerialNumber("SN7")
                .InfoPage_SerialNumberText("SN7")
                .ProgressBarIncrementConvert(100.0 / 1048576)
                .Build();
            // The delimiter is replaced with a tab so that expected rows can be written with \t.
            FileConverter fc = new FileConverter(args, tool, sub, 10, 20, pressure, temperature, VibrationUnit.G, tension,
                TimeUnit.SECOND, column, DateFormat.YYYYMMDD, false) { Delimiter = new TabDelimiter() };
            fc.ConvertProgressChangedEvent += (s, p) => progress.Add(p);
            return fc;
        }

        /// <summary>
        /// File.WriteAllBytes overwrites an existing file, so calling this twice with one name, as
        /// the header probe test does, replaces the first content.
        /// </summary>
        private string Write(string name, byte[] bytes)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Copies `bytes` into `buf` starting at `at`. Array.Copy throws if the bytes would run
        /// past the end of `buf`.
        /// </summary>
        private static void Put(byte[] buf, int at, params byte[] bytes)
        {
            Array.Copy(bytes, 0, buf, at, bytes.Length);
        }

        /// <summary>
        /// BitConverter returns bytes in machine order, so reversing them gives big-endian order on
        /// a little-endian host. For example, 12f becomes 41 40 00 00.
        /// </summary>
        private static byte[] BigEndian(float value)
        {
            return Enumerable.Reverse(BitConverter.GetBytes(value)).ToArray();
        }

        /// <summary>
        /// Each token must be separated by exactly one space and is parsed as base 16. For example,
        /// "03 E8" gives { 3, 232 }.
        /// </summary>
        private static byte[] Hex(string hex)
        {
            return hex.Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray();
        }

        #region Depth box (PMR sectors, LWR packets)

        /// <summary>
        /// PMR: four 512-byte sectors; 55 55 55 55, a 66-byte header, then packets from byte 70: a time
        /// mark (10:00:00 on 14/12/2026), a depth packet, a power glitch, a second depth packet 1 s later,
        /// then the given end marker and a depth packet after it that must not be read.
        /// </summary>
        private string Pmr(byte endMarker = 0x0F)
        {
            // 2048 bytes is four 512-byte sectors. Every byte not written stays zero.
            byte[] file = new byte[2048];
            Put(file, 0, 0x55, 0x55, 0x55, 0x55);
            int at = 70;
            Put(file, at, 0x08, 0, 0, 14, 12, 26, 0, 10, 0, 0);
            // Steps past the 10-byte time mark.
            at += 10;
            // Ticks 20 produces the row at elapsed 1.0, so 20 ticks make one second. The 10-byte
            // glitch packet is written just before that second depth packet, so "Power Glitch"
            // lands in the Events column of the 10:00:01 row.
            foreach (uint ticks in new uint[] { 0, 20 })
            {
                if (ticks == 20)
                {
                    Put(file, at, 0x02, 0);
                    at += 10;
                }

                at = PmrDepth(file, at, ticks);
            }

            // The extra packet starts two bytes after the marker and has ticks 40, which would
            // give depth 102. The tests expect 101 as the last depth, which shows that reading
            // stopped at the marker.
            file[at] = endMarker;
            PmrDepth(file, at + 2, 40);
            return Write("depth.pmr", file);
        }

        /// <summary>
        /// Writes one 34-byte depth packet: 0x01, a zero byte, big-endian uint ticks at +2, then
        /// seven big-endian floats (28 bytes) at +6. It returns the offset just past the packet.
        /// Depth is 100 + ticks/20, so ticks 0, 20 and 40 give 100, 101 and 102. The other six
        /// values are fixed, so only depth changes between rows.
        /// </summary>
        private static int PmrDepth(byte[] file, int at, uint ticks)
        {
            Put(file, at, 0x01, 0);
            Put(file, at + 2, Enumerable.Reverse(BitConverter.GetBytes(ticks)).ToArray());
            float[] values = { 100 + ticks / 20f, 0, 12, 0, 1000, 1000, 100 };
            for (int i = 0; i < values.Length; i++)
            {
                Put(file, at + 6 + 4 * i, BigEndian(values[i]));
            }

            return at + 34;
        }

        /// <summary>
        /// LWR "LWN2": the ID, then 100-byte little-endian packets (ID, FILETIME, depth double at 12, speed
        /// float at 28, tension double at 32, pressure double at 40, temperature float at 48), 0.5 s
        /// apart, and a trailing partial packet.
        /// </summary>
        private string Lwr(long start)
        {
            // Four ID bytes, two full 100-byte packets, then 30 zero bytes that form the partial
            // packet; only two rows must come out.
            byte[] file = new byte[4 + 2 * 100 + 30];
            Put(file, 0, 0x4C, 0x57, 0x4E, 0x32);
            for (int p = 0; p < 2; p++)
            {
                int at = 4 + 100 * p;
                // Packet IDs run 1 and 2.
                Put(file, at, BitConverter.GetBytes(p + 1));
                // FILETIME counts 100 ns units, so 5,000,000 is 0.5 s, which gives the 0.5 elapsed
                // row.
                Put(file, at + 4, BitConverter.GetBytes(start + 5000000L * p));
                // Depths 100.0 and 101.0, matching the two expected rows.
                Put(file, at + 12, BitConverter.GetBytes(100.0 + p));
                Put(file, at + 28, BitConverter.GetBytes(12f));
                Put(file, at + 32, BitConverter.GetBytes(1000.0));
                Put(file, at + 40, BitConverter.GetBytes(1000.0));
                Put(file, at + 48, BitConverter.GetBytes(100f));
            }

            return Write("depth.lwr", file);
        }

        [Fact]
        public void PmrSectorFileConvertsToTextWithEventsAndProgress()
        {
            string output = Path.Combine(dir, "pmr.txt");
            // TimeColumn.Both yields the Date, Real Time and Elapsed Time columns seen below.
            Converter(225, 0, TimeColumn.Both).convertLineWiseFile(output, Pmr());

            // Only Depth and Speed appear even though the packets hold five readings, because the
            // restored default channel set is DepthSpeed. The serial line shows PMRDEPTH, not the
            // "SN7" given to the converter.
            Assert.Equal(new[]
            {
                "Serial Number of Tool:\tPMRDEPTH\t\t\t",
                "Start Date:\t2026/12/14\t(yyyy/MM/dd)\t\t",
                "Start Time:\t10:00:00\t(HH:mm:ss 24-hour)\t\t",
                "",
                "Date\tReal Time\tElapsed Time\tDepth\tSpeed\tEvents\t",
                "(yyyy/MM/dd)\t(HH:mm:ss)\t(seconds)\t(m)\t(m/min)\t",
                "2026/12/14\t10:00:00\t0.0\t100.0\t12.0\t",
                "2026/12/14\t10:00:01\t1.0\t101.0\t12.0\tPower Glitch\t"
            }, File.ReadAllLines(output));
            // This 2048-byte file raises one progress event, with value 25.
            Assert.Equal(new[] { 25 }, progress);
        }

        [Fact]
        public void LwrPacketFileConvertsToTextAndSkipsThePartialPacket()
        {
            // ToFileTime treats this unspecified-kind time as local; the expected header shows
            // 10:00:00 again.
            long start = new DateTime(2026, 12, 14, 10, 0, 0).ToFileTime();
            string output = Path.Combine(dir, "lwr.txt");
            // LBS and PSIA are passed, but only Depth and Speed are written under the default
            // channel set, so those units do not show.
            Converter(225, 0, TimeColumn.ElapsedTime, TensionUnit.LBS, PressureUnit.PSIA).convertLineWiseFile(output, Lwr(start));

            Assert.Equal(new[]
            {
                "Serial Number of Tool:\tLINEWISE_LWR_DATA\t\t\t",
                "Start Date:\t2026/12/14\t(yyyy/MM/dd)\t\t",
                "Start Time:\t10:00:00\t(HH:mm:ss 24-hour)\t\t",
                "",
                "Elapsed Time\tDepth\tSpeed\t",
                "(seconds)\t(m)\t(m/min)\t",
                "0.0\t100.0\t12.0\t",
                "0.5\t101.0\t12.0\t"
            }, File.ReadAllLines(output));
            // One event per full packet, 50 then 100. The partial packet adds none.
            Assert.Equal(new[] { 50, 100 }, progress);
        }

        [Theory]
        [InlineData(0x0F)]
        [InlineData(0xFF)]
        public void PmrStopsAtEitherEndMarker(byte marker)
        {
            string output = Path.Combine(dir, "pmr.txt");
            Converter(225, 0, TimeColumn.ElapsedTime).convertLineWiseFile(output, Pmr(marker));

            // With either marker, the last row is the second packet at 101.0, never the packet
            // after the marker.
            Assert.Equal("1.0\t101.0\t12.0\tPower Glitch\t", File.ReadAllLines(output).Last());
        }

        /// <summary>
        /// All five channels: the PMR records m, m/min, N, kPa and degC; the LWR records lb and psi.
        /// </summary>
        [Theory]
        [InlineData(true, true, SpeedUnit.PERMINUTE, TensionUnit.N, PressureUnit.KPAA, TemperatureUnit.DEGC, "100.0\t12.0\t1000.0\t1000.0\t100.0")]
        [InlineData(true, false, SpeedUnit.PERHOUR, TensionUnit.LBS, PressureUnit.PSIA, TemperatureUnit.DEGF, "328.1\t2362.2\t224.8\t145.0\t212.0")]
        [InlineData(true, true, SpeedUnit.PERSECOND, TensionUnit.kN, PressureUnit.BARA, TemperatureUnit.DEGC, "100.0\t0.2\t1.0\t10.0\t100.0")]
        [InlineData(false, true, SpeedUnit.PERMINUTE, TensionUnit.LBS, PressureUnit.PSIA, TemperatureUnit.DEGC, "100.0\t12.0\t1000.0\t1000.0\t100.0")]
        [InlineData(false, false, SpeedUnit.PERHOUR, TensionUnit.kN, PressureUnit.KPAA, TemperatureUnit.DEGF, "328.1\t2362.2\t4.4\t6894.8\t212.0")]
        public void DepthBoxReadingsConvertToTheChosenUnits(bool pmr, bool meters, SpeedUnit speed, TensionUnit tension,
            PressureUnit pressure, TemperatureUnit temperature, string expected)
        {
            // All channels, so the row holds depth, speed, tension, pressure and temperature.
            // Dispose restores DepthSpeed.
            LineWiseConverter.DefaultPmrChannels = LineWiseConverter.PmrChannels.All;
            // Worked numbers. 100 m is 328.1 ft. 12 m/min is 12 × 60 / 0.3048 = 2362.2 ft/h, or
            // 0.2 m/s. PMR tension of 1000 N is 224.8 lbf or 1.0 kN. Its 1000 kPa is 145.0 psi or
            // 10.0 bar, and 100 degC is 212.0 degF. For the LWR, 1000 lb is 4.4 kN and 1000 psi is
            // 6894.8 kPa.
            LineWiseConverter.DefaultUnits.Setup(meters, speed);
            string output = Path.Combine(dir, "units.txt");
            string input = pmr ? Pmr() : Lwr(new DateTime(2026, 12, 14).ToFileTime());
            Converter(225, 0, TimeColumn.ElapsedTime, tension, pressure, temperature).convertLineWiseFile(output, input);

            // Index 6 is the first data row, after six header lines; its elapsed time is 0.0.
            Assert.Equal("0.0\t" + expected + "\t", File.ReadAllLines(output)[6]);
        }

        #endregion

        #region Burst gauge

        /// <summary>
        /// 1,048,576 bytes: 519,680 big-endian samples of 1000 counts, a pretrigger block erased except
        /// its last sample (500 counts), then settings with the base time 0x01000000 tenths (bytes 9-13)
        /// and DIP switch 0 (32 kHz).
        /// </summary>
        private string Burst()
        {
            // 1,048,576 bytes, matching the progress increment set in Converter.
            byte[] file = new byte[1048576];
            // 0x03E8 is 1000. Two bytes per sample over 1,039,360 bytes gives 519,680 samples.
            for (int i = 0; i < 1039360; i += 2)
            {
                Put(file, i, 0x03, 0xE8);
            }

            // The pretrigger block is 8192 bytes long; all but its last two bytes are 0xFF.
            for (int i = 1039360; i < 1039360 + 8190; i++)
            {
                file[i] = 0xFF;
            }

            // 0x01F4 is 500, the last pretrigger sample.
            Put(file, 1039360 + 8190, 0x01, 0xF4);
            // Settings start at 1,047,552, just past the pretrigger block. 0x01000000 tenths is
            // 16,777,216 / 10 = 1,677,721.6 s. All other settings bytes stay zero, which gives DIP
            // switch 0.
            Put(file, 1039360 + 8192 + 9, 0x00, 0x01, 0x00, 0x00, 0x00);
            return Write("burst.bin", file);
        }

        [Theory]
        [InlineData(false, "(pCounts)", "500", "1000")]
        [InlineData(true, "(psia)", "1007.0", "2007.0")]
        public void BurstDumpConvertsToTextInCountsAndInUnits(bool units, string unit, string first, string second)
        {
            FileConverter fc = Converter(13, 0, TimeColumn.ElapsedTime);
            // 0x0D is 13, the tool given to Converter above.
            BurstCalibration cal = (BurstCalibration)CalibrationFactory.GetCalibration(0x0D, 0);
            // With these values, converted pressure follows abp[0] + abp[1] × counts: 7 + 2 × 500
            // = 1007 and 7 + 2 × 1000 = 2007.
            cal.npp = 1; cal.ntp = 0; cal.mp = 1; cal.span = 1; cal.zero = 0;
            cal.abp[0] = 7;
            cal.abp[1] = 2;
            fc.Calibration = cal;
            string output = Path.Combine(dir, "burst.txt");
            DateTime start = new DateTime(2026, 12, 14, 10, 0, 0);

            // Returns the largest converted value in unit mode (2007) and double.MinValue in
            // counts mode.
            double max = fc.convertBurstFile(units, Burst(), output, start, start, 0, 0, PressureUnit.PSIA, "0.0");

            string[] lines = File.ReadLines(output).Take(11).ToArray();
            Assert.Equal(unit, lines[8].Split('\t').Last());
            // Base 1677721.6 s less 4096 pretrigger steps of 0.1 ms, plus one; then 1/32000 s on.
            Assert.Equal("1677721.19050000\t" + first, lines[9]);
            // The second row is the first sample at offset zero (1000 counts), 1/32000 s =
            // 0.00003125 s after the pretrigger sample.
            Assert.Equal("1677721.19053125\t" + second, lines[10]);
            Assert.Equal(units ? 2007 : double.MinValue, max);
            // The output folder does not exist, so the output file cannot be created and the
            // method returns NaN instead of a maximum.
            Assert.Equal(double.NaN, fc.convertBurstFile(units, Burst(), Path.Combine(dir, "missing", "burst.txt"), start, start, 0, 0, PressureUnit.PSIA, "0.0"));
        }

        /// <summary>
        /// A trace of alternating noise whose sign changes, once a period of 126 samples, skip the
        /// last 26 steps, so every 126-sample window holds exactly 50; two swapped changes leave
        /// two quiet spots two samples apart. Then noise that runs into a long steady rise, with a
        /// pressure jump shortly before the quiet stretch begins, far from the start and near it.
        /// </summary>
        [Fact]
        public void BurstFilterHandlesLoneQuietSpotsAndKeepsTheLeadInToAQuietStretch()
        {
            // True only on even j whose place in a 126-sample period is below 100, which gives 50
            // changes in places 0 to 98 and none in the last 26.
            bool[] change = Enumerable.Range(0, 503).Select(j => j % 126 < 100 && j % 2 == 0).ToArray();
            // 252 starts the third period. Moving its changes from 252 and 254 to 253 and 255
            // leaves the two quiet spots.
            change[252] = change[254] = false;
            change[253] = change[255] = true;
            // The trace starts 0, 1. Each j from 1 adds ±1, flipping sign at each change, which
            // gives 504 values.
            List<double> trace = new List<double> { 0, 1 };
            double step = 1;
            for (int j = 1; j < 503; j++)
            {
                step = change[j] ? -step : step;
                trace.Add(trace[j] + step);
            }
            // This local shadows the `progress` field.
            int progress = 0;
            // The filter keeps every sample, so 504 in gives 504 out.
            Assert.Equal(504, FileConverter.FilterBurstData(trace, false, ref progress).Count);

            // Before riseAt, a sample is (i % 2) × 10 + (i × 37) % 5, so i = 1 gives 12 and i = 2
            // gives 4. From riseAt on, it is 1000 + i, a steady rise.
            Func<int, int, List<double>> noiseThenRise = (count, riseAt) =>
                Enumerable.Range(0, count).Select(i => i < riseAt ? (i % 2) * 10.0 + i * 37 % 5 : 1000.0 + i).ToList();
            List<double> rise = noiseThenRise(1200, 600);
            // The spike sits five samples before the rise at 600.
            rise[595] = 5000;
            List<double> filtered = FileConverter.FilterBurstData(rise, false, ref progress);
            // The spike survives, and the first 560 samples come back unchanged.
            Assert.Equal(5000, filtered[595]);
            Assert.Equal(rise.Take(560), filtered.Take(560));

            // The rise at 57 and the spike at 31 lie near the start of the trace.
            List<double> early = noiseThenRise(600, 57);
            early[31] = 5000;
            Assert.Equal(5000, FileConverter.FilterBurstData(early, false, ref progress)[31]);
        }

        #endregion

        #region Valve tool

        /// <summary>
        /// QSIT dump: a job header (time 1200 tenths, temperature count 512), one record of four samples
        /// (opening 625 mA twice, then stopped twice), then eight FF bytes.
        /// </summary>
        [Fact]
        public void ValveToolDumpConvertsToJobLog()
        {
            // The bytes follow the layout in the summary above; no program bytes come after the
            // eight FF.
            string input = Write("qsit.bin", Hex("A5 00 00 00 04 B0 02 00 40 80 40 80 00 00 00 00 FF FF FF FF FF FF FF FF"));
            string error = "", number = "";
            DateTime start = new DateTime(2026, 12, 14, 10, 0, 0);

            // The results are written to qsit.txt beside the input. The step list holds one "Open"
            // program step.
            double seconds = Converter(Tool.QSIT, 0, TimeColumn.Both).qsit_convertBinaryAndSaveFile(input, start, start, true,
                DateFormat.YYYYMMDD, TimeUnit.SECOND, TimeColumn.Both, TemperatureUnit.DEGC, 3, 1000, 100,
                new List<string> { "Open\t0\t1\t0" }, ref error, ref number, out int movements);

            string[] lines = File.ReadAllLines(Path.Combine(dir, "qsit.txt"));
            // The job time of 1200 tenths is 120 s. Samples then fall at 121 to 124 s, one second
            // apart, and the last elapsed time, 124, is returned.
            Assert.Equal(124.0, seconds);
            // One valve movement, the opening, is counted.
            Assert.Equal(1, movements);
            Assert.Equal("", error);
            // The unit row sits just above the four data rows.
            Assert.Equal("(yyyy/MM/dd)\t(hh:mm:ss)\t(seconds)\t\t\t(mA)\t(degC)\t\t\t", lines[lines.Length - 5]);
            Assert.Equal(new[]
            {
                "2026/12/14\t10:02:01\t121.0\t1\tOpening\t625\t10\t0\tStart of program step 1. \t",
                "2026/12/14\t10:02:02\t122.0\t1\tOpening\t625\t10\t0\t\t",
                "2026/12/14\t10:02:03\t123.0\t1\tStopped\t0\t10\t0\tValve stopped. \t",
                "2026/12/14\t10:02:04\t124.0\t1\tStopped\t0\t10\t0\t\t"
            }, lines.Skip(lines.Length - 4));
        }

        #endregion

        #region Dump detection and header probes

        [Theory]
        [InlineData("x.lwm", "", 225, 0, true)]
        [InlineData("x.LWR", "", 225, 0, true)]
        [InlineData("vib.bin", "99 00 00 00 00 06 01 01 14 0A", 6, 1, true)]
        [InlineData("qsit.bin", "99 00 00 00 00 00 00 80 01 27 14 0A FF FF FF FF", 128, 255, true)]
        [InlineData("16ch.bin", "99 00 00 00 00 FF FF FF FF FF FF FF FF FF FF FF", 12, 255, true)]
        [InlineData("ptt.bin", "99 00 00 00 00 00 00 00 07 01", 7, 1, true)]
        [InlineData("12k.bin", "99 43 02 14 0A 00 00 43 01", 67, 1, true)]
        [InlineData("pggk.bin", "99 D0 03 14 0A", 208, 3, true)]
        [InlineData("qgr.bin", "99 00 FF 02 D0 14 0A 00", 208, 2, true)]
        [InlineData("qgr193.bin", "99 00 FF 05 C1 14 0A 01", 193, 5, true)]
        [InlineData("bad.bin", "99 00 FF 05 C1 14 3C 01", 255, 255, false)]
        [InlineData("none.bin", "00 43 02 14 0A 00 00 43 01", 255, 255, false)]
        public void DumpToolIsDetectedByExtensionOrHeader(string name, string header, byte tool, byte sub, bool found)
        {
            string path = Path.Combine(dir, name);
            // Extension cases write no file, so detection for them must come from the name alone,
            // in either letter case. Other cases get an 8192-byte file with the header bytes at
            // the start and zeros after.
            if (header != "")
            {
                byte[] file = new byte[8192];
                Put(file, 0, Hex(header));
                path = Write(name, file);
            }

            // On failure, the method returns false and gives 255 for both tool and sub.
            Assert.Equal(found, FileConverter.DetectToolID(path, out byte t, out byte s));
            Assert.Equal(tool, t);
            Assert.Equal(sub, s);
        }

        [Fact]
        public void HeaderProbesReadBurstVibrationInclinometerAndBottleModes()
        {
            // Each probe reads its own offsets from one 192-byte header: 5 and 6 for burst, 14 and
            // 61 for the others, and 1 and 2 for the bottle face type.
            byte[] header = new byte[192];
            header[5] = (byte)ToolID.ToolEProPressureBurstFreq;
            header[6] = (byte)PressureSubToolType.ToolEProPressureSubToolType5;
            header[14] = 0xFF;
            header[61] = (byte)CommStates.InclinometerCalibrationMode;
            header[1] = (byte)ToolID.BottleFaceID;
            header[2] = (byte)BottleFaceSubToolType.BottleFaceTubeSubToolType1;
            string path = Write("probe.bin", header);
            FileConverter fc = Converter(18, 0, TimeColumn.ElapsedTime);

            byte sub = 0;
            Assert.True(fc.LookAheadForMemoryBurstMode(path, ref sub));
            Assert.Equal((byte)PressureSubToolType.ToolEProPressureSubToolType5, sub);
            Assert.True(fc.LookAheadForMemoryInclMode(path));
            Assert.Equal(2, fc.LookAheadForBLTSubTool(path));
            Assert.True(fc.LookAheadForMemoryVibMode(path));

            // The enum value itself is used as the offset, so that header byte becomes 0xFF.
            header[(byte)CommStates.IfmSampleMode] = 0xFF;
            header[6] = 0;
            // Write rewrites probe.bin, so the burst probe below reads the new file whose byte 6
            // is now zero.
            Assert.False(fc.LookAheadForMemoryVibMode(Write("probe.bin", header)));
            Assert.False(fc.LookAheadForMemoryBurstMode(path, ref sub));
        }

        #endregion

        #region Calibration check of dumps

        /// <summary>
        /// A tool 18 sub 14 dump holds its calibration image at byte 320 of the first 1024 bytes.
        /// </summary>
        private string CalibratedDump(string name, int npp, bool blank = false, int length = 1024)
        {
            // ap[0] = 10 is a marker value that the read-back test checks.
            CalibrationBase cal = CalibrationFactory.GetCalibration(18, 14);
            cal.npp = npp; cal.ntp = 2; cal.npt = 2; cal.ntt = 2;
            cal.ap[0] = 10;
            // The file starts as 1024 bytes of 0xFF; the blank variant keeps it that way.
            byte[] file = Enumerable.Repeat((byte)0xFF, 1024).ToArray();
            if (!blank)
            {
                byte[] image = cal.GetBytes();
                // The copy is capped at 704 bytes, the space from offset 320 to 1024, so the image
                // always fits.
                Array.Copy(image, 0, file, 320, Math.Min(704, image.Length));
            }

            // `length` below 1024 truncates the file, which gives the short-dump case.
            return Write(name, file.Take(length).ToArray());
        }

        [Fact]
        public void DumpCalibrationsAreReadAndCompared()
        {
            string good = CalibratedDump("good.bin", 2);
            // The calibration image is read back from the dump, and ap[0] returns as 10.
            Assert.True(FileConverter.HasGoodCalibration(good, 18, 14, out CalibrationBase cal));
            Assert.Equal(10, cal.ap[0]);
            // Every file must hold a good calibration; one blank file makes the whole set fail.
            Assert.True(FileConverter.FilesHaveGoodCalibrations(new[] { good, good }, 18, 14));
            Assert.False(FileConverter.FilesHaveGoodCalibrations(new[] { good, CalibratedDump("blank.bin", 2, true) }, 18, 14));
        }

        /// <summary>
        /// Each row breaks one condition: npp 11, an all-0xFF image, a 1000-byte file, or tool 99
        /// against a tool 18 image.
        /// </summary>
        [Theory]
        [InlineData(11, false, 1024, 18)]
        [InlineData(2, true, 1024, 18)]
        [InlineData(2, false, 1000, 18)]
        [InlineData(2, false, 1024, 99)]
        public void BadDumpCalibrationsAreRejected(int npp, bool blank, int length, byte tool)
        {
            Assert.False(FileConverter.HasGoodCalibration(CalibratedDump("bad.bin", npp, blank, length), tool, 14, out _));
        }

        /// <summary>
        /// |14.0 − 10| = 4 counts as nearly equal; |14.5 − 10| = 4.5 does not.
        /// </summary>
        [Theory]
        [InlineData(14.0, true)]
        [InlineData(14.5, false)]
        public void CoefficientsWithinFourAreNearlyEqual(double ap0, bool equal)
        {
            CalibrationBase a = CalibrationFactory.GetCalibration(18, 14);
            CalibrationBase b = CalibrationFactory.GetCalibration(18, 14);
            a.ap[0] = 10;
            b.ap[0] = ap0;
            Assert.Equal(equal, FileConverter.CoefficentsNearlyEqual(a, b));
        }

        #endregion

        #region Telemetry

        /// <summary>
        /// A telemetry card's 640-byte map: tool 0xC201, serial, units (pressure psig, temperature degF,
        /// volts unset, current amps, acceleration unset), two readings on gauge 1 and its serial.
        /// </summary>
        private static byte[] CardMap()
        {
            // Bytes not set stay zero.
            byte[] map = new byte[640];
            Put(map, 0, 0xC2, 0x01);
            Put(map, 2, System.Text.Encoding.ASCII.GetBytes("CARD100001"));
            // Bytes 78 to 82 hold units. 0xFF in bytes 80 and 82 is read as VOLTS and G, as the
            // next test shows.
            Put(map, 78, 1, 1, 0xFF, 0, 0xFF);
            // The reading count is 2.
            Put(map, 16, 2, 0);
            Put(map, 120, 5, 0);
            // Each reading is a gauge number followed by a sensor type, starting at byte 128.
            Put(map, 128, 1, (byte)SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_PRESSURE, 1, (byte)SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_TEMPERATURE);
            Put(map, 512, System.Text.Encoding.ASCII.GetBytes("G100000001"));
            return map;
        }

        [Fact]
        public void TelemetryLoggerMapParsesAndWritesItsHeader()
        {
            Logger log = new Logger();
            // The card map is wrapped into a logger map, and parsing it gives exactly one
            // TelemetryCard.
            log.parseModBusMap(Logger.CreateModbusLoggerMap(CardMap()).ToArray());
            TelemetryCard card = Assert.Single(log.TelemetryList);
            string path = Path.Combine(dir, "telem.txt");
            using (StreamWriter sw = new StreamWriter(path))
            {
                DateTime start = new DateTime(2026, 12, 14, 10, 0, 0);
                new TelemHeaderWriter(log.ToolID, new TabDelimiter(), sw, 0, 2, start, start, card, log, 1).WriteHeader();
            }

            // The logger tool ID is 0xC2, the first byte of the card map.
            Assert.Equal(0xC2, log.ToolID);
            Assert.Equal(5, log.LoggingSamplePeriod);
            byte[] unsetPeriod = CardMap();
            // 0xFFFF in the sample period makes LoggingSamplePeriod fall back to 1.
            Put(unsetPeriod, 120, 0xFF, 0xFF);
            Logger unsetLog = new Logger();
            unsetLog.parseModBusMap(Logger.CreateModbusLoggerMap(unsetPeriod).ToArray());
            Assert.Equal(1, unsetLog.LoggingSamplePeriod);
            Assert.Equal(SBToolType.PERMANENT_TELEMETRY_CARD, (SBToolType)card.ToolID);
            // The serial line carries the card serial then the gauge serial, and the columns
            // follow the two readings with their psig and degF units.
            Assert.Equal(new[]
            {
                "Serial Number of Tool:\tCARD100001\tG100000001\t\t",
                "Start Date:\t2026/12/14\t(yyyy/MM/dd)\t\t",
                "Start Time:\t10:00:00\t(HH:mm:ss 24-hour)\t\t",
                "",
                "Elapsed Time\tPressure\tTemperature\t",
                "(seconds)\t(psig)\t(degF)\t"
            }, File.ReadAllLines(path));
        }

        [Fact]
        public void TelemetryCardReadsVoltsFromByte80AndCurrentFromByte81()
        {
            TelemetryCard card = new TelemetryCard();
            card.parseModBusMap(CardMap());
            Assert.Equal(SBVoltUnits.VOLTS, card.VoltsUnit);
            Assert.Equal(SBCurrentUnits.AMPS, card.CurrentUnit);
            Assert.Equal(SBPressureUnits.PSIG, card.PressureUnit);
            Assert.Equal(SBAccelerationUnits.G, card.AccelerationUnit);
            Assert.Equal(new byte[] { 1 }, card.Gauges.Keys);

            byte[] counted = CardMap();
            // Raises the reading count to 3 and adds a counter reading on gauge 1 at byte 132.
            Put(counted, 16, 3, 0);
            Put(counted, 132, 1, (byte)SBSensorType.SUCCESS_FAILURE_COUNTER);
            TelemetryCard countedCard = new TelemetryCard();
            countedCard.parseModBusMap(counted);
            // The counter adds a reading but no new gauge, so gauge 1 stays the only key.
            Assert.Equal(3, countedCard.ReadingInfos.Count);
            Assert.Equal(new byte[] { 1 }, countedCard.Gauges.Keys);
        }

        #endregion

        #region Header writers

        /// <summary>
        /// Disposing the writer before reading flushes its output. Each call overwrites header.txt.
        /// </summary>
        private string[] Written(Action<StreamWriter> write)
        {
            string path = Path.Combine(dir, "header.txt");
            using (StreamWriter sw = new StreamWriter(path))
            {
                write(sw);
            }

            return File.ReadAllLines(path);
        }

        [Fact]
        public void HeaderWritersWriteTheirColumnRows()
        {
            DateTime start = new DateTime(2026, 12, 14, 10, 0, 0);
            FileConverter fc = Converter(3, 0, TimeColumn.ElapsedTime);
            string[] gauge = Written(sw => new HeaderWriter(3, 0, new TabDelimiter(), sw, "SN7", 0, 2, start, start, 1,
                PressureUnit.PSIA, TemperatureUnit.DEGC, true, 0, 0, 0, 0, 0, 0, "seconds", false, false, false, start,
                "10000", "150", "", VibrationUnit.G, false, false, TensionUnit.LBS).WriteHeader());
            string[] sro = Written(sw => new SROHeaderWriter(193, 7, new TabDelimiter(), 0, new string[0], new string[0], sw,
                new[] { "SN7" }, 0, 2, start, start, 1, "psia", "degC", true, 0, 0, 0, 0, 0, "seconds", false, "g", true, false,
                false, start, "10000", "150", new[] { "" }, "", "", false, false, "", "").WriteHeader());
            // Same arguments as above except two flags, which switch the columns to pCounts and
            // tCounts.
            string[] sroCounts = Written(sw => new SROHeaderWriter(193, 7, new TabDelimiter(), 0, new string[0], new string[0], sw,
                new[] { "SN7" }, 0, 2, start, start, 1, "psia", "degC", false, 0, 0, 0, 0, 0, "seconds", false, "g", false, true,
                false, start, "10000", "150", new[] { "" }, "", "", false, false, "", "").WriteHeader());
            string[] burst = Written(sw => fc.WriteBurstHeader(sw, "SN7", 0, 2, start, start, 1, PressureUnit.PSIA, true, "seconds"));
            string[] summary = Written(sw => fc.WriteSummaryHeader(ref sw, "SN7", 0, 2, start, start, 1, "seconds"));
            string[] fft = Written(sw => fc.WriteFFTHeader(ref sw, "SN7", 0, 2, start, start, 1, "seconds"));

            Assert.Equal(new[] { "Elapsed Time\tPressure\tTemperature", "(seconds)\t(psia)\t(degC)" }, gauge.Skip(7));
            Assert.Equal("Serial Number of Tool:\tSN7\tSN7\t\t\t\t", sro[0]);
            Assert.Equal(new[] { "Elapsed Time\tPressure\tTemperature\tPressure\tTemperature", "(seconds)\t(psia)\t(degC)\t(psia)\t(degC)" }, sro.Skip(7));
            // The count variant repeats pCounts and tCounts for each gauge.
            Assert.Equal("(seconds)\t(pCounts)\t(tCounts)\t(pCounts)\t(tCounts)", sroCounts.Last());
            Assert.Equal(new[] { "Max Cal Temp:\t\t\t\t", "", "Elapsed Time\tPressure", "(seconds)\t(psia)" }, burst.Skip(5));
            Assert.Equal(new[] { "", "Elapsed Time\tMagnitude\tFrequency\t", "(seconds)\t(kPaa/HZ)\t(HZ)\t" }, summary.Skip(4));
            Assert.Equal(new[] { "", "Elapsed Time\tPressure\t", "(seconds)\t(kPaa)\t" }, fft.Skip(4));
        }

        [Fact]
        public void SroJobHeaderAndEndingHeaderDecode()
        {
            SROJobDetails job = new SROJobDetails();
            // Header bytes are decoded into tool ID, sample rate and the job date and time checked
            // below.
            job.parseHeader(Hex("C1 14 0A 00 07 01 00 30 09 01 14 12 26 F4 01"));
            EndingHeader end = new EndingHeader(Hex("00 00 00 0A 00 00 00 00 00 00 14 00 00 00"), 21);

            Assert.Equal(0xC1, job.ToolID);
            Assert.Equal(500, job.CurrentSampleRate);
            Assert.Equal(new DateTime(2026, 12, 14, 9, 30, 0), job.C1DateTime);
            // Subtracting the offset term leaves the raw start value 10, compared to six decimal
            // places.
            Assert.Equal(10.0, end.CalcStartTime - 32.0 * (0 - 0x1F00) / EndingHeader.DIVISOR, 6);
            Assert.Equal(20, end.EndTime);
        }

        [Theory]
        [InlineData("tab", "5\t")]
        [InlineData("comma", "5,")]
        [InlineData("space", "5                   ")]
        public void DelimitersEndEachField(string kind, string expected)
        {
            // Tab and comma add one character after the field, while the space delimiter pads it
            // with spaces to a fixed width.
            IDelimiter d = kind == "tab" ? new TabDelimiter() : kind == "comma" ? (IDelimiter)new CommaDelimiter() : new SpaceDelimiter();
            Assert.Equal(expected, d.GetDelimitedString("5"));
        }

        #endregion
    }
}
