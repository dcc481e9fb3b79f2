/*
 * Tests the calibration library end to end: which class the factory builds for a tool ID, sub-tool
 * and gauge type, and whether each class survives a round trip through its files, its byte image
 * and Clone. Files go into the temporary folder dir inherited from TempFolderTests. Filled builds
 * each class through the same Makers entry the round-trip theory iterates, and Files snapshots dir
 * for whole-folder comparisons. Other tests cover the errors for missing and garbled files, Intel
 * hex records, the Quartzdyne, wellhead recorder and Modbus images, and an image read over a
 * serial link from a SimulatedTool. The Calculator tests check its formulas against small worked
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mercury.Lib.HighLevel.Calibration;
using Mercury.Lib.HighLevel.Calibration.Exceptions;
using Mercury.Lib.HighLevel.Calibration.IntelHexParser;
using Mercury.Lib.HighLevel.Command;
using Mercury.Lib.HighLevel.Conversion;
using Mercury.Lib.LowLevel.Communicator;
using ToolSimulator;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test that touches files writes into dir and reads back from there. Tests that delete or
    /// garble one file depend on the other files of the same write still being present.
    /// </summary>
    public class CalibrationTests : TempFolderTests
    {
        /// <summary>
        /// Each calibration class, made the way the program makes it: by tool ID, sub-tool and gauge type.
        /// </summary>
        private static readonly Dictionary<string, Func<CalibrationBase>> Makers = new Dictionary<string, Func<CalibrationBase>>
        {
            { "Calibration single", () => CalibrationFactory.GetCalibration(0x07, 0) },
            { "Calibration double", () => CalibrationFactory.GetCalibration(0x03, 0) },
            { "RTD", () => CalibrationFactory.GetCalibration(0x04, 0) },
            { "RTD1", () => CalibrationFactory.GetCalibration(0x05, 1) },
            { "Accelerometer", () => CalibrationFactory.GetCalibration(0x06, 0) },
            { "DeltaX", () => CalibrationFactory.GetCalibration(0x06, 3) },
            { "Burst", () => CalibrationFactory.GetCalibration(0x0D, 0) },
            { "DualPiezo", () => CalibrationFactory.GetCalibration(0xC1, 8) },
            { "Quartzdyne", () => CalibrationFactory.GetCalibration(0x40, 0) },
            { "Inclinometer", () => CalibrationFactory.GetCalibration(0x16, 0) },
            { "TemperatureSlope", () => CalibrationFactory.GetCalibration(0x15, 0) },
            { "OldCoilForce", () => CalibrationFactory.GetCalibration(0x1C, 0) },
            { "CoilForce", () => CalibrationFactory.GetCalibration(0x1C, 1) },
            { "DualPiezoRTD1", () => CalibrationFactory.GetCalibration(0x0C, 3, "") },
            { "LoggerRTDSensor", () => CalibrationFactory.GetCalibration(0x0C, 0, "RTD Temperature") },
            { "LoggerPressureSensor", () => CalibrationFactory.GetCalibration(0x0C, 0, "Piezo Pressure Recorder") },
        };

        /// <summary>
        /// One MemberData row per Makers key, so a new entry in Makers also adds a case to the
        /// round-trip theory.
        /// </summary>
        public static IEnumerable<object[]> Classes()
        {
            return Makers.Keys.Select(k => new object[] { k });
        }

        /// <summary>
        /// A calibration of the named class with distinct values in the fields its files and image carry.
        /// </summary>
        private static CalibrationBase Filled(string name)
        {
            // Each call builds a new instance, so the writer and every reader below are
            // independent objects with no shared arrays.
            CalibrationBase c = Makers[name]();
            c.sn = "12345";
            c.ntp = 2; c.ntt = 2; c.npp = 2; c.npt = 2; c.pt = 2; c.pp = 2;
            c.mt = 1.5; c.mp = 2.25; c.ft0 = 100; c.fp0 = 200;
            // Nine entries of each array are set. Every value is a multiple of 0.25, for example
            // index 2 gives 1.5 and 0.75, so all are exact in binary floating point and compare
            // equal after text or image round trips.
            for (int i = 0; i < 9; i++)
            {
                c.ap[i] = (i + 1) * 0.5;
                c.at[i] = (i + 1) * 0.25;
            }

            c.tmin = -10; c.tmax = 150; c.pmin = 0; c.pmax = 10000;
            c.date = new DateTime(2021, 3, 25);
            c.model = "M1"; c.span = 1; c.zero = 0;
            // The pattern checks give class-specific fields values only where the class has them.
            // CoilForce gets six coefficients; OldCoilForce gets three plus the material and unit
            // names that OldCoilForceImageKeepsMaterialAndUnit reads back.
            if (c is CoilForceCalibration cf)
            {
                cf.cfMethod = 1;
                cf.cforceCffs = new[] { 1.5, 2.5, 3.5, 4.5, 5.5, 6.5 };
            }

            if (c is OldCoilForceCalibration old)
            {
                old.cfMethod = 2;
                old.cfUName = "steel";
                old.cfUnit = "lbf";
                old.cforceCffs = new[] { 1.5, 2.5, 3.5 };
            }

            return c;
        }

        private Dictionary<string, string> Files()
        {
            // Keys are bare file names and values the full text. The folder holds no subfolders
            // here, so the dictionary is the folder's whole content.
            return Directory.GetFiles(dir).ToDictionary(Path.GetFileName, File.ReadAllText);
        }

        /// <summary>
        /// Rows are tool ID, sub-tool and expected class. Tools 0x99 and 0xC1 with sub-tool 0
        /// expect plain Calibration, and 0x04 with sub-tool 2 expects the same class as 0x05 with
        /// sub-tool 1.
        /// </summary>
        [Theory]
        [InlineData(0x03, 0x00, typeof(Calibration))]
        [InlineData(0x04, 0x01, typeof(RTDCalibration))]
        [InlineData(0x04, 0x02, typeof(RTD1Calibration))]
        [InlineData(0x05, 0x01, typeof(RTD1Calibration))]
        [InlineData(0x06, 0x00, typeof(AccelerometerCalibration))]
        [InlineData(0x06, 0x03, typeof(DeltaXCalibration))]
        [InlineData(0x0D, 0x00, typeof(BurstCalibration))]
        [InlineData(0xC1, 0x08, typeof(DualPiezoCalibration))]
        [InlineData(0xC1, 0x00, typeof(Calibration))]
        [InlineData(0x43, 0x00, typeof(QuartzdyneCalibration))]
        [InlineData(0x16, 0x00, typeof(InclinometerCalibration))]
        [InlineData(0x15, 0x00, typeof(TemperatureSlopeCalibration))]
        [InlineData(0x1C, 0x00, typeof(OldCoilForceCalibration))]
        [InlineData(0x1C, 0x02, typeof(CoilForceCalibration))]
        [InlineData(0x99, 0x00, typeof(Calibration))]
        public void FactoryPicksTheClassOfEachToolFamily(byte tool, byte sub, Type expected)
        {
            Assert.Equal(expected, CalibrationFactory.GetCalibration(tool, sub).GetType());
        }

        /// <summary>
        /// The gauge-type match is case-sensitive here: "RTD Temperature" expects the RTD logger
        /// class, while "RTD temperature" expects the pressure logger class. Tool 0x04 with
        /// sub-tool 3 and an empty gauge also expects the pressure class.
        /// </summary>
        [Theory]
        [InlineData(0x0C, 0x03, "", typeof(DualPiezoRTD1Calibration))]
        [InlineData(0x0C, 0x00, "RTD Temperature", typeof(LoggerRTDSensorCalibration))]
        [InlineData(0x0C, 0x00, "RTD temperature", typeof(LoggerPressureSensorCalibration))]
        [InlineData(0x04, 0x03, "", typeof(LoggerPressureSensorCalibration))]
        public void GaugeTypeOverloadPicksTheLoggerClass(byte tool, byte sub, string gauge, Type expected)
        {
            Assert.Equal(expected, CalibrationFactory.GetCalibration(tool, sub, gauge).GetType());
        }

        [Theory]
        [InlineData("DualPiezo", typeof(DualPiezoCalibration))]
        [InlineData("Calibration single", typeof(Calibration))]
        public void CalibrationFromFileTellsDualPiezoFiles(string writer, Type expected)
        {
            // The path handed to Write is the .cff file itself, and GetCalibrationFromFile reads
            // that same path to choose the class.
            string path = Path.Combine(dir, "cal.cff");
            Filled(writer).Write(path);
            Assert.Equal(expected, CalibrationFactory.GetCalibrationFromFile(path).GetType());
        }

        /// <summary>
        /// Files: what a calibration reads from its files and writes again, a second one of its class
        /// reads and writes back unchanged (the first pass lets the class settle values its files
        /// share, such as the RTD1 serial taken from the pressure files).
        /// Image: what GetBytes gives, Read takes back to the same image.
        /// </summary>
        [Theory]
        [MemberData(nameof(Classes))]
        public void EachClassRoundTripsThroughItsFilesAndItsImage(string name)
        {
            CalibrationBase c = Filled(name);
            string path = Path.Combine(dir, "cal.cal");
            // Writing "cal.cal" yields sibling files with the same stem, such as cal.cff and
            // cal.cft, as the FileErrors rows show.
            c.Write(path);
            Dictionary<string, string> written = null;
            // Trace: pass 0 snapshots the first write, reads it, clears dir and rewrites; pass 1
            // snapshots that rewrite, reads it and rewrites again. written therefore holds the
            // first rewrite and the folder holds the second, so the first write is never compared
            // with anything.
            for (int pass = 0; pass < 2; pass++)
            {
                written = Files();
                CalibrationBase fromFiles = Makers[name]();
                fromFiles.Read(path);
                // Clearing dir before each rewrite keeps a file the reader no longer writes from
                // surviving into the comparison.
                foreach (string file in Directory.GetFiles(dir))
                {
                    File.Delete(file);
                }

                fromFiles.Write(path);
            }

            Assert.Equal(written, Files());
            // The serial number must survive in the text of at least one file.
            Assert.Contains(written.Values, text => text.Contains("12345"));

            // The image check starts from c, the originally filled object, not from a copy read
            // back from files.
            byte[] image = c.GetBytes();
            CalibrationBase fromImage = Makers[name]();
            fromImage.Read(image);
            Assert.Equal(image, fromImage.GetBytes());
            Assert.Equal("12345", fromImage.sn);

            // Changing the copy's first entries must leave c's image unchanged. This holds only if
            // Clone gives the copy its own arrays instead of sharing c's.
            CalibrationBase copy = c.Clone();
            copy.ap[0] = c.ap[0] + 1;
            copy.at[0] = c.at[0] + 1;
            Assert.Equal(image, c.GetBytes());
            Assert.NotEqual(copy.ap[0], c.ap[0]);
            Assert.NotEqual(copy.at[0], c.at[0]);
        }

        [Fact]
        public void OldCoilForceImageKeepsMaterialAndUnit()
        {
            OldCoilForceCalibration read = new OldCoilForceCalibration();
            read.Read(Filled("OldCoilForce").GetBytes());
            Assert.Equal("steel", read.cfUName);
            Assert.Equal("lbf", read.cfUnit);
        }

        [Fact]
        public void OldCoilForceTakesEachSensorsOrdersFromItsOwnBuffer()
        {
            // The two sensor images carry different order counts, so the asserts show which buffer
            // each value comes from: both counts and the second serial come from sensor2.
            PressureSensorCalibration sensor1 = new PressureSensorCalibration { sn = "S1", npp = 3, npt = 3 };
            PressureSensorCalibration sensor2 = new PressureSensorCalibration { sn = "S2", npp = 1, npt = 2 };
            OldCoilForceCalibration both = new OldCoilForceCalibration();
            both.Read(sensor1.GetBytes(), sensor2.GetBytes());
            Assert.Equal(1, both.npp);
            Assert.Equal(2, both.npt);
            Assert.Equal("S2", both.snSensor2);
        }

        /// <summary>
        /// For missing files the fourth column is the text the message must contain, with the
        /// calibration file in parentheses. Rows for cal.cff itself, TemperatureSlope's cal.inc and
        /// LoggerRTDSensor's cal.rtd expect the file name alone. Rows for garbled files pass null,
        /// since only the exception type is checked.
        /// </summary>
        public static IEnumerable<object[]> FileErrors()
        {
            // class, file to delete or garble, expected exception, text the message names
            yield return new object[] { "Calibration single", "cal.cff", "missing", "cal.cff" };
            yield return new object[] { "Calibration single", "cal.cft", "missing", "cal.cft (cal.cff)" };
            yield return new object[] { "Calibration single", "cal.cff", "bad", null };
            yield return new object[] { "RTD", "cal.rtd", "missing", "cal.rtd (cal.cff)" };
            yield return new object[] { "RTD1", "cal.rtd1", "missing", "cal.rtd1 (cal.cff)" };
            yield return new object[] { "RTD1", "cal.rtd1", "bad", null };
            yield return new object[] { "Accelerometer", "cal.acc", "missing", "cal.acc (cal.cff)" };
            yield return new object[] { "Accelerometer", "cal.acc", "bad", null };
            yield return new object[] { "Burst", "cal.cfb", "missing", "cal.cfb (cal.cff)" };
            yield return new object[] { "Burst", "cal.bdat", "missing", "cal.bdat (cal.cff)" };
            yield return new object[] { "Burst", "cal.bdat", "bad", null };
            yield return new object[] { "DeltaX", "cal.cfdx", "missing", "cal.cfdx (cal.cff)" };
            yield return new object[] { "DeltaX", "cal.cfdx", "bad", null };
            yield return new object[] { "DualPiezo", "cal.cft", "missing", "cal.cft (cal.cff)" };
            yield return new object[] { "TemperatureSlope", "cal.inc", "missing", "cal.inc" };
            yield return new object[] { "TemperatureSlope", "cal.inc", "bad", null };
            yield return new object[] { "LoggerRTDSensor", "cal.rtd", "missing", "cal.rtd" };
        }

        /// <summary>
        /// A missing file ends in CalibrationFileNotFoundException naming it (and the calibration
        /// file it goes with); a garbled one in LoadCalibrationFromFileFailedException.
        /// </summary>
        [Theory]
        [MemberData(nameof(FileErrors))]
        public void FileReadersReportMissingAndBadFiles(string name, string file, string fault, string named)
        {
            // A full set of files is written first, so exactly one file is absent or damaged when
            // Read runs.
            string path = Path.Combine(dir, "cal.cal");
            Filled(name).Write(path);
            string target = Path.Combine(dir, file);
            if (fault == "missing")
            {
                File.Delete(target);
                CalibrationFileNotFoundException e = Assert.Throws<CalibrationFileNotFoundException>(() => Makers[name]().Read(path));
                Assert.Equal("Error 2012", e.ErrorTitle);
                // The message tail " could not be found." is removed before the containment check,
                // so named must appear in the rest of the message.
                Assert.Contains(named, e.Message.Replace(" could not be found.", ""));
            }
            else
            {
                // Eight lines of "garbled" replace the file. DeltaX is expected to raise
                // LoadCalibrationFailedException; every other class raises the from-file
                // exception.
                File.WriteAllLines(target, Enumerable.Repeat("garbled", 8));
                Assert.Throws(name == "DeltaX" ? typeof(LoadCalibrationFailedException) : typeof(LoadCalibrationFromFileFailedException), () => Makers[name]().Read(path));
            }
        }

        /// <summary>
        /// Filled sets cfMethod to 1 for CoilForce. With cal.cft gone, Read is expected to raise
        /// LoadCalibrationFailedException rather than the file-not-found exception the FileErrors
        /// rows expect.
        /// </summary>
        [Fact]
        public void CoilForceMethod1NeedsItsPolynomialFiles()
        {
            string path = Path.Combine(dir, "cal.cal");
            Filled("CoilForce").Write(path);
            File.Delete(Path.Combine(dir, "cal.cft"));
            Assert.Throws<LoadCalibrationFailedException>(() => Makers["CoilForce"]().Read(path));
        }

        [Fact]
        public void ImageReadersRejectShortImages()
        {
            // Both coil force classes are left out, and every other class must reject an image one
            // byte shorter than its own GetBytes output.
            foreach (string name in Makers.Keys.Where(n => n != "OldCoilForce" && n != "CoilForce"))
            {
                byte[] image = Filled(name).GetBytes();
                Assert.Throws<LoadCalibrationFailedException>(() => Makers[name]().Read(image.Take(image.Length - 1).ToArray()));
            }
        }

        [Fact]
        public void QuartzImageAndHexFileRoundTrip()
        {
            // The Quartzdyne image is 256 bytes, and reading an unchanged image must leave
            // ChecksumMatch true.
            QuartzdyneCalibration quartz = (QuartzdyneCalibration)Filled("Quartzdyne");
            byte[] image = quartz.GetQuartzBytes();
            Assert.Equal(256, image.Length);

            QuartzdyneCalibration fromImage = new QuartzdyneCalibration(new DoubleFloatingPointConverter(), new DoubleFloatingPointConverter());
            fromImage.ReadQuartzBytes(image);
            Assert.True(fromImage.ChecksumMatch);
            Assert.Equal(image, fromImage.GetQuartzBytes());

            string hex = Path.Combine(dir, "q.hex");
            quartz.WriteHex(hex);
            QuartzdyneCalibration fromHex = new QuartzdyneCalibration(new DoubleFloatingPointConverter(), new DoubleFloatingPointConverter());
            fromHex.ReadHex(hex);
            Assert.True(fromHex.ChecksumMatch);
            Assert.Equal(image, fromHex.GetQuartzBytes());

            // ReadHex ignores record checksums; a changed data byte shows only in ChecksumMatch.
            string[] lines = File.ReadAllLines(hex);
            // Index 9 is where a record's data starts: a colon, two count digits, four address
            // digits and two type digits come first. Swapping '0' and '1' there changes one data
            // byte and leaves the record checksum stale.
            lines[1] = lines[1].Substring(0, 9) + (lines[1][9] == '0' ? '1' : '0') + lines[1].Substring(10);
            File.WriteAllLines(hex, lines);
            QuartzdyneCalibration tampered = new QuartzdyneCalibration(new DoubleFloatingPointConverter(), new DoubleFloatingPointConverter());
            tampered.ReadHex(hex);
            Assert.False(tampered.ChecksumMatch);

            File.WriteAllText(hex, "not hex");
            // Text with no hex records must end in LoadCalibrationFromFileFailedException; the
            // already-used instance fromHex is reused for this.
            Assert.Throws<LoadCalibrationFromFileFailedException>(() => fromHex.ReadHex(hex));
        }

        /// <summary>
        /// Checksums are two's complement of the byte sum. For the first record, 0x10 + 0 + 0 + 0 +
        /// (0 + 1 + ... + 15 = 0x78) = 0x88, and 0x100 - 0x88 = 0x78, so 79 is wrong. The fourth
        /// record has 15 data bytes under a count of 16. The type 04 record sums to 0x105, so FB is
        /// valid and only its type is refused.
        /// </summary>
        [Theory]
        [InlineData(":10000000000102030405060708090A0B0C0D0E0F78", null)]
        [InlineData(":10000000000102030405060708090A0B0C0D0E0F79", IntelHexParserException.Kind.INVALID_CHECKSUM)]
        [InlineData("10000000000102030405060708090A0B0C0D0E0F78", IntelHexParserException.Kind.MISSING_START_CODE)]
        [InlineData(":10000000000102030405060708090A0B0C0D0E78", IntelHexParserException.Kind.INVALID_LINE)]
        [InlineData(":0200000400FFFB", IntelHexParserException.Kind.UNSUPPORTED_RECORD_TYPE)]
        public void HexRecordsAreChecked(string record, IntelHexParserException.Kind? kind)
        {
            // An end-of-file record follows each case; its checksum FF is 0x100 minus the 01 type
            // byte.
            string text = record + "\n:00000001FF\n";
            if (kind == null)
            {
                // Sixteen data bytes deserialize into a 256-byte array. Serializing those 16 bytes
                // must give back the input text; removing "\r" lets either line ending pass.
                byte[] memory = new Serializer().Deserialize(text);
                Assert.Equal(256, memory.Length);
                Assert.Equal(Enumerable.Range(0, 16).Select(i => (byte)i), memory.Take(16));
                Assert.Equal(text, new Serializer().Serialize(memory.Take(16).ToArray()).Replace("\r", ""));
            }
            else
            {
                Assert.Equal(kind, Assert.Throws<IntelHexParserException>(() => new Serializer().Deserialize(text)).MyKind);
            }

            if (kind == IntelHexParserException.Kind.INVALID_CHECKSUM)
            {
                // With IgnoreChecksumErrors set, the record with the wrong checksum is still
                // loaded: byte 15 keeps its value 15.
                Assert.Equal(15, new Serializer { IgnoreChecksumErrors = true }.Deserialize(text)[15]);
            }
        }

        [Fact]
        public void WellheadRecorderAndModbusImages()
        {
            Calibration cal = (Calibration)Filled("Calibration single");
            // The wellhead recorder image is 248 bytes and must come back unchanged after
            // ReadFromWHRModbusBytes.
            byte[] whr = cal.GetWellHeadRecorderPressureBytes();
            Assert.Equal(248, whr.Length);
            Calibration fromWhr = (Calibration)Makers["Calibration single"]();
            fromWhr.ReadFromWHRModbusBytes(whr);
            Assert.Equal(whr, fromWhr.GetWellHeadRecorderPressureBytes());

            // Both classes give a 466-byte Modbus image with the serial in its first 10 bytes.
            // Offsets 30 and 34 hold the values Filled sets for mp (2.25) and fp0 (200), read here
            // in host byte order.
            foreach (IModbusBytes modbus in new IModbusBytes[] { cal, (DualPiezoCalibration)Filled("DualPiezo") })
            {
                byte[] image = modbus.GetModbusBytes();
                Assert.Equal(466, image.Length);
                Assert.Equal("12345", SharedLibs.ByteUtilities.GetString(image, 0, 10));
                Assert.Equal(2.25f, BitConverter.ToSingle(image, 30));
                Assert.Equal(200, BitConverter.ToInt32(image, 34));
            }
        }

        /// <summary>
        /// The coil force (method 1) image is 836 bytes; the tool's reads must cover all of it.
        /// </summary>
        [Fact(Timeout = 60000)]
        public async Task CalibrationIsReadFromTheSimulatedTool()
        {
            // The rest of the test runs as a continuation instead of synchronously inside the
            // call.
            await Task.Yield();
            CalibrationBase cal = Filled("CoilForce");
            byte[] image = cal.GetBytes();
            Assert.Equal(836, image.Length);
            using (SimulatedTool tool = SimulatedToolHelper.Start())
            {
                // The image goes to 0x600 in the simulator's memory, and everything else reads
                // 0xFF. The test passes only if the command for tool 0x1C, sub-tool 1, reads those
                // 836 bytes starting there.
                tool.WriteMemory(0x600, image, 0, image.Length);
                SerialCommunicator link = new SerialCommunicator(2000, 3);
                Assert.True(link.Open(tool.PortPath, 'H'));
                HLReadMemoryCommand read = new HLReadMemoryCommand(LoadCalibrationCommandFactory.GetCommand(0x1C, 0x01));
                read.Execute(link);
                link.Close();

                CalibrationBase fromTool = CalibrationFactory.GetCalibration(0x1C, 0x01);
                // The bytes the command gathered over the link are parsed as a fresh calibration,
                // and re-serializing them must give back the image written to the tool.
                fromTool.Read(read.InDataArray);
                Assert.Equal(image, fromTool.GetBytes());
            }
        }

        /// <summary>
        /// z = (ap3 xt + ap2) xp + ap1 xt + ap0 with xp = 1002 - fp0 = 2 and xt = 503 - ft0 = 3.
        /// </summary>
        private static T Polynomial<T>(T cal) where T : CalibrationBase
        {
            cal.npp = 1; cal.ntp = 1; cal.npt = 1; cal.ntt = 1;
            cal.fp0 = 1000; cal.ft0 = 500; cal.mp = 1; cal.mt = 1; cal.span = 1; cal.zero = 0;
            cal.ap[0] = 1; cal.ap[1] = 2; cal.ap[2] = 3; cal.ap[3] = 4;
            cal.at[0] = 5; cal.at[1] = 6; cal.at[2] = 7; cal.at[3] = 8;
            return cal;
        }

        [Fact]
        public void CalculatorGivesPressureAndTemperature()
        {
            Calculator calc = new Calculator { Calibration = Polynomial(new Calibration(new SingleFloatingPointConverter(), new SingleFloatingPointConverter())) };
            // Pressure with xp = 2 and xt = 3: (4*3 + 3)*2 + 2*3 + 1 = 37. Temperature: (8*3 +
            // 7)*2 + 6*3 + 5 = 85. A single calibration gives NaN for the second gauge and for
            // RTD.
            Assert.Equal(37, calc.calcPres(1002, 503));
            Assert.Equal(85, calc.calcTemp(1002, 503));
            Assert.Equal(double.NaN, calc.calcPres2(1002, 503));
            Assert.Equal(double.NaN, calc.calcRTDTemp(1));

            DualPiezoCalibration dual = Polynomial(new DualPiezoCalibration());
            dual.fp0_2 = 1000; dual.ft0_2 = 500;
            dual.ap_2[0] = 2; dual.ap_2[1] = 2; dual.ap_2[2] = 3; dual.ap_2[3] = 4;
            dual.at_2[0] = 6; dual.at_2[1] = 6; dual.at_2[2] = 7; dual.at_2[3] = 8;
            calc.Calibration = dual;
            // The second gauge differs only in its constant terms, 2 and 6, so the results are 37
            // + 1 = 38 and 85 + 1 = 86.
            Assert.Equal(38, calc.calcPres2(1002, 503));
            Assert.Equal(86, calc.calcTemp2(1002, 503));
        }

        [Theory]
        [InlineData(true, 0x03, 2000, true)]
        [InlineData(true, 0x04, 2000, false)]
        [InlineData(false, 0x03, 2000, false)]
        [InlineData(true, 0x03, 1000, false)]
        public void CalculatorCorrectsLowPressureOfListedTools(bool on, byte toolID, double maxPressure, bool corrected)
        {
            Calibration cal = Polynomial(new Calibration(new SingleFloatingPointConverter(), new SingleFloatingPointConverter()));
            // zero = -30 turns the 37 above into 7 uncorrected. Only the row with correction on,
            // tool 0x03 and a 2000 maximum expects about 14.5; each other row changes one input
            // and expects 7.
            cal.zero = -30;
            Calculator calc = new Calculator { Calibration = cal, atmosphericCorrection = on, toolID = toolID, maximumCalibrationPressure = maxPressure };
            double p = calc.calcPres(1002, 503);
            if (corrected)
            {
                Assert.InRange(p, 14.5, 14.51);
            }
            else
            {
                Assert.Equal(7, p);
            }
        }

        [Fact]
        public void CalculatorGivesRtdTemperature()
        {
            // RTD1 defaults: Rref 2000, so half scale is 1000 ohm: K1 + K2 R + K3 R^2 + K4 R^3.
            Calculator calc = new Calculator { Calibration = CalibrationFactory.GetCalibration(0x05, 0x01) };
            // 8388608 is 2^23, half of a 24-bit count range. The last argument asks for three
            // decimal places.
            Assert.Equal(-252.03 + 245.196 + 8.70006 + 0.815042, calc.calcRTDTemp(8388608), 3);
        }

        [Fact]
        public void CalculatorGivesBurstPressuresFromLoadedFiles()
        {
            string path = Path.Combine(dir, "cal.cal");
            BurstCalibration burst = (BurstCalibration)Filled("Burst");
            burst.abp[0] = 7;
            burst.abp[3] = 2;
            burst.Write(path);
            // The table starts after four header lines. Its rows put 0 at 1000 counts and 100 at
            // 2000, so 1500 gives 50, 2500 extrapolates to 150, and 50 inverts to 1500 counts.
            File.WriteAllText(Path.Combine(dir, "cal.bdat"), "\"12345\",\nh\nh\nh\n100,2000\n0,1000\n");
            Calculator calc = new Calculator { Calibration = Makers["Burst"]() };
            calc.Calibration.Read(path);
            Assert.Equal(50, calc.calcAbsoluteP(1500), 3);
            Assert.Equal(150, calc.calcAbsoluteP(2500), 3);
            Assert.Equal(1500u, calc.calcAbsolutePCounts(50));
            Assert.Equal(100, calc.calcDeltaP(1000), 3);
            Assert.Equal(1000u, calc.calcDeltaPCounts(100));

            // fbp0 0, mp 2.25: abp0 + abp3 xbp = 7 + 2 * 1000 * 2.25.
            Assert.Equal(4507, calc.calcBurstPres(1000, 500), 6);
            Assert.Equal(double.NaN, calc.calcPres2(1, 1));
        }

        [Fact]
        public void BurstAndRtdTablesKeepTheirDecimalsUnderACommaCulture()
        {
            CultureInfo before = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, while the tables use points. The first pass
            // reads the hand-written tables; the second reads the files the classes wrote back
            // under the same culture, so both reading and writing must keep the point.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                string burstPath = Path.Combine(dir, "burst.cal");
                string rtdPath = Path.Combine(dir, "rtd.cal");
                Filled("Burst").Write(burstPath);
                Filled("RTD").Write(rtdPath);
                File.WriteAllText(Path.Combine(dir, "burst.bdat"), "\"12345\",\nh\nh\nh\n0.5,1000\n100.5,2000\n");
                File.WriteAllText(Path.Combine(dir, "rtd.rtd"), "h\nh\nh\nh\nh\nh\n20.5,1000\n80.5,3000\n");
                BurstCalibration burst = (BurstCalibration)Makers["Burst"]();
                RTDCalibration rtd = (RTDCalibration)Makers["RTD"]();
                for (int pass = 0; pass < 2; pass++)
                {
                    burst.Read(burstPath);
                    rtd.Read(rtdPath);
                    // Midpoints: 1500 counts lies halfway between 0.5 and 100.5, giving 50.5; 2000
                    // lies halfway between 20.5 and 80.5, also 50.5.
                    Assert.Equal(50.5, burst.CalculateAbsolutePressure(1500), 3);
                    Assert.Equal(50.5, rtd.CalculateRTDTemperature(2000), 3);
                    burst.Write(burstPath);
                    rtd.Write(rtdPath);
                }
            }
            finally
            {
                // The culture is process state shared with later tests, so it is restored even
                // when an assert fails.
                CultureInfo.CurrentCulture = before;
            }
        }

        [Fact]
        public void CalculatorGivesAccelerationFromLoadedTable()
        {
            string path = Path.Combine(dir, "cal.cal");
            Filled("Accelerometer").Write(path);
            // Every axis gets the same table: 1 g at 3000, 0 at 2000 and -1 at 1000. Blank lines
            // separate the X, Y and Z blocks.
            string axis = "1,3000\n0,2000\n-1,1000\n";
            File.WriteAllText(Path.Combine(dir, "cal.acc"), "X\nh\n" + axis + "\nY\nh\n" + axis + "\nZ\nh\n" + axis);
            Calculator calc = new Calculator { Calibration = Makers["Accelerometer"]() };
            calc.Calibration.Read(path);
            // 2500 interpolates to 0.5, 500 extrapolates to -1.5, and 3000 hits 1 exactly. Axis 3
            // has no table and gives NaN.
            Assert.Equal(0.5, calc.calcAccG(0, 2500), 6);
            Assert.Equal(-1.5, calc.calcAccG(1, 500), 6);
            Assert.Equal(1, calc.calcAccG(2, 3000), 6);
            Assert.Equal(double.NaN, calc.calcAccG(3, 3000));
        }

        /// <summary>
        /// Columns are x, y, z counts, expected angle and expected rotation. Pure x gives rotation
        /// 180 and pure y gives 270; pure -z gives rotation NaN and angle 0; all zeros give NaN for
        /// both.
        /// </summary>
        [Theory]
        [InlineData(900, 0, 0, 90, 180)]
        [InlineData(0, 0, -900, 0, double.NaN)]
        [InlineData(0, 900, 0, 90, 270)]
        [InlineData(0, 0, 0, double.NaN, double.NaN)]
        public void CalculatorGivesInclinationAngleAndRotation(int x, int y, int z, double angle, double rotation)
        {
            Calculator calc = new Calculator { Calibration = CalibrationFactory.GetCalibration(0x16, 0) };
            Assert.Equal(angle, calc.calcAngle(x, y, z), 6);
            Assert.Equal(rotation, calc.calcRotation(x, y, z), 6);
            // For this class the asserts treat 900 counts as 1 g, so -900 on z gives -1.
            Assert.Equal(z / 900.0, calc.calcAccG(2, z), 6);
        }
    }
}
