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
    public class ConversionTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "conv" + Guid.NewGuid().ToString("N"));
        private readonly List<int> progress = new List<int>();

        public ConversionTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            LineWiseConverter.DefaultPmrChannels = LineWiseConverter.PmrChannels.DepthSpeed;
            LineWiseConverter.DefaultUnits.Setup(true, SpeedUnit.PERMINUTE);
            Directory.Delete(dir, true);
        }

        private FileConverter Converter(byte tool, byte sub, TimeColumn column, TensionUnit tension = TensionUnit.N,
            PressureUnit pressure = PressureUnit.KPAA, TemperatureUnit temperature = TemperatureUnit.DEGC)
        {
            MainFormArgs args = new MainFormArgs.Builder()
                .ThreadCultureInfo(CultureInfo.InvariantCulture)
                .SerialNumber("SN7")
                .InfoPage_SerialNumberText("SN7")
                .ProgressBarIncrementConvert(100.0 / 1048576)
                .Build();
            FileConverter fc = new FileConverter(args, tool, sub, 10, 20, pressure, temperature, VibrationUnit.G, tension,
                TimeUnit.SECOND, column, DateFormat.YYYYMMDD, false) { Delimiter = new TabDelimiter() };
            fc.ConvertProgressChangedEvent += (s, p) => progress.Add(p);
            return fc;
        }

        private string Write(string name, byte[] bytes)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static void Put(byte[] buf, int at, params byte[] bytes)
        {
            Array.Copy(bytes, 0, buf, at, bytes.Length);
        }

        private static byte[] BigEndian(float value)
        {
            return Enumerable.Reverse(BitConverter.GetBytes(value)).ToArray();
        }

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
            byte[] file = new byte[2048];
            Put(file, 0, 0x55, 0x55, 0x55, 0x55);
            int at = 70;
            Put(file, at, 0x08, 0, 0, 14, 12, 26, 0, 10, 0, 0);
            at += 10;
            foreach (uint ticks in new uint[] { 0, 20 })
            {
                if (ticks == 20)
                {
                    Put(file, at, 0x02, 0);
                    at += 10;
                }

                at = PmrDepth(file, at, ticks);
            }

            file[at] = endMarker;
            PmrDepth(file, at + 2, 40);
            return Write("depth.pmr", file);
        }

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
            byte[] file = new byte[4 + 2 * 100 + 30];
            Put(file, 0, 0x4C, 0x57, 0x4E, 0x32);
            for (int p = 0; p < 2; p++)
            {
                int at = 4 + 100 * p;
                Put(file, at, BitConverter.GetBytes(p + 1));
                Put(file, at + 4, BitConverter.GetBytes(start + 5000000L * p));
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
            Converter(225, 0, TimeColumn.Both).convertLineWiseFile(output, Pmr());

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
            Assert.Equal(new[] { 25 }, progress);
        }

        [Fact]
        public void LwrPacketFileConvertsToTextAndSkipsThePartialPacket()
        {
            long start = new DateTime(2026, 12, 14, 10, 0, 0).ToFileTime();
            string output = Path.Combine(dir, "lwr.txt");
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
            Assert.Equal(new[] { 50, 100 }, progress);
        }

        [Theory]
        [InlineData(0x0F)]
        [InlineData(0xFF)]
        public void PmrStopsAtEitherEndMarker(byte marker)
        {
            string output = Path.Combine(dir, "pmr.txt");
            Converter(225, 0, TimeColumn.ElapsedTime).convertLineWiseFile(output, Pmr(marker));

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
            LineWiseConverter.DefaultPmrChannels = LineWiseConverter.PmrChannels.All;
            LineWiseConverter.DefaultUnits.Setup(meters, speed);
            string output = Path.Combine(dir, "units.txt");
            string input = pmr ? Pmr() : Lwr(new DateTime(2026, 12, 14).ToFileTime());
            Converter(225, 0, TimeColumn.ElapsedTime, tension, pressure, temperature).convertLineWiseFile(output, input);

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
            byte[] file = new byte[1048576];
            for (int i = 0; i < 1039360; i += 2)
            {
                Put(file, i, 0x03, 0xE8);
            }

            for (int i = 1039360; i < 1039360 + 8190; i++)
            {
                file[i] = 0xFF;
            }

            Put(file, 1039360 + 8190, 0x01, 0xF4);
            Put(file, 1039360 + 8192 + 9, 0x00, 0x01, 0x00, 0x00, 0x00);
            return Write("burst.bin", file);
        }

        [Theory]
        [InlineData(false, "(pCounts)", "500", "1000")]
        [InlineData(true, "(psia)", "1007.0", "2007.0")]
        public void BurstDumpConvertsToTextInCountsAndInUnits(bool units, string unit, string first, string second)
        {
            FileConverter fc = Converter(13, 0, TimeColumn.ElapsedTime);
            BurstCalibration cal = (BurstCalibration)CalibrationFactory.GetCalibration(0x0D, 0);
            cal.npp = 1; cal.ntp = 0; cal.mp = 1; cal.span = 1; cal.zero = 0;
            cal.abp[0] = 7;
            cal.abp[1] = 2;
            fc.Calibration = cal;
            string output = Path.Combine(dir, "burst.txt");
            DateTime start = new DateTime(2026, 12, 14, 10, 0, 0);

            double max = fc.convertBurstFile(units, Burst(), output, start, start, 0, 0, PressureUnit.PSIA, "0.0");

            string[] lines = File.ReadLines(output).Take(11).ToArray();
            Assert.Equal(unit, lines[8].Split('\t').Last());
            // Base 1677721.6 s less 4096 pretrigger steps of 0.1 ms, plus one; then 1/32000 s on.
            Assert.Equal("1677721.19050000\t" + first, lines[9]);
            Assert.Equal("1677721.19053125\t" + second, lines[10]);
            Assert.Equal(units ? 2007 : double.MinValue, max);
        }

        #endregion
    }
}
