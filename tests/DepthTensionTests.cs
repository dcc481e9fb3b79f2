/*
 * Drives DepthSystem over a link to the simulated tool and checks its settings, sampling and
 * zeroing, then checks the lines DepthWriter puts in real files. The settings test saves with one
 * DepthSystem and loads with a second one on the same link, so matching values must have gone
 * through the tool's EEPROM. The tool counts each 32-byte write and can drop writes on request,
 * which exercises the verify-and-retry path of a save. The sampling test sets raw counts on the
 * tool, samples them, and logs the results so each number can be checked in the log line. The
 * failover test needs no tool and uses /dev/full as a first file that cannot take data.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mercury.Lib.HighLevel.DepthTension;
using Mercury.Lib.HighLevel.DepthTension.Exceptions;
using Mercury.Lib.LowLevel.Command;
using SharedLibs.Conversions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The depth/tension box (DepthSystem) against the simulated tool, and its log (DepthWriter).
    /// </summary>
    public class DepthTensionTests
    {
        /// <summary>
        /// Counts the 32-byte EEPROM write commands the tool has received over the whole test, so
        /// later asserts compare running totals.
        /// </summary>
        private static int WritesOf(ToolSimulator.SimulatedTool tool)
        {
            return tool.Received.Count(c => c == LLCommandType.WriteEEPROM32Bytes);
        }

        [Fact(Timeout = 60000)]
        public Task SettingsSaveVerifyRetryLoadAndClear()
        {
            return ToolLinkTests.WithLink((tool, link) =>
            {
                DepthSystem saver = new DepthSystem(link)
                {
                    SerialNo = "DT1234",
                    Diameter = 0.5,
                    CountsPerRevolution = 1000,
                    SheaveAngle = 30,
                    DTTensionUnit = TensionUnit.kN,
                    DTDateFormat = DateFormat.YYYYMMDD,
                    SampleRate = 500,
                    UseDepth1 = false,
                };
                saver.SaveSettingsToTool();
                // One full save is 128 writes of 32 bytes each.
                Assert.Equal(128, WritesOf(tool));

                DepthSystem loader = new DepthSystem(link);
                Assert.True(loader.LoadSettingsFromTool());
                // A second DepthSystem reads every field back; CountsPerRevolution and SheaveAngle
                // come back as doubles, hence 1000.0 and 30.0.
                Assert.Equal(new object[] { "DT1234", 0.5, 1000.0, 30.0, TensionUnit.kN, DateFormat.YYYYMMDD, 500, false },
                    new object[] { loader.SerialNo, loader.Diameter, loader.CountsPerRevolution, loader.SheaveAngle, loader.DTTensionUnit, loader.DTDateFormat, loader.SampleRate, loader.UseDepth1 });

                // A lost first chunk (the serial number's) fails the verify: everything is written
                // once more.
                saver.SerialNo = "DT1235";
                saver.SheaveAngle = 10;
                tool.DropEepromWrites = 1;
                saver.SaveSettingsToTool();
                // 384 in all: 128 from the first save and two full passes of 128 from this one,
                // the failed pass and its repeat.
                Assert.Equal(128 * 3, WritesOf(tool));
                Assert.True(loader.LoadSettingsFromTool());
                Assert.Equal("DT1235", loader.SerialNo);
                Assert.Equal(10.0, loader.SheaveAngle);

                saver.SheaveAngle = 20;
                // When every write is lost, the repeat fails as well and the save ends with an
                // exception instead of trying again.
                tool.DropEepromWrites = 1000;
                Assert.Throws<DTSettingsVerificationError>(() => saver.SaveSettingsToTool());

                tool.DropEepromWrites = 0;
                saver.ClearSettings();
                // After the clear, the load reports failure and leaves the loader's earlier values
                // in place, as the unchanged serial number shows.
                Assert.False(loader.LoadSettingsFromTool());
                Assert.Equal("DT1235", loader.SerialNo);
                // Everything past the first 32 bytes reads as 0xFF.
                Assert.True(tool.Eeprom.Skip(32).All(b => b == 0xFF));
            });
        }

        [Fact(Timeout = 60000)]
        public Task SamplesZeroesAndLogsDepthTensionAndSpeed()
        {
            return ToolLinkTests.WithLink((tool, link) =>
            {
                DepthSystem box = new DepthSystem(link);
                // 12 mA on input 2: half of the 4-20 mA span of the 2000 maximum.
                tool.Input2Counts = (int)Math.Round(12 / (20 * box.CORRECTION) * 16777216);
                tool.Tension1Counts = 0x123456;
                box.SampleTension();
                // (12 − 4) / 16 × 2000 = 1000, checked to two decimal places.
                Assert.Equal(1000, box.Tension, 2);
                // Zeroing takes the present reading as the new zero, so the same counts now give
                // 0.
                box.ZeroTension();
                box.SampleTension();
                Assert.Equal(0, box.Tension, 6);

                // 200 counts per turn of a wheel of diameter 1: 10 turns = 10 pi.
                tool.Depth1Counts = 2000;
                box.SampleDepth();
                Assert.Equal(10 * Math.PI, box.Depth, 9);
                // The first sample has no earlier depth to compare with, so the speed is 0.
                Assert.Equal(0, box.Speed);
                tool.Depth1Counts = 2200;
                box.SampleDepth();
                Assert.Equal(11 * Math.PI, box.Depth, 9);
                // The depth rose by π, and the expected speed of 4π is that rise divided by 0.25.
                Assert.Equal(Math.PI / 0.25, box.Speed, 9);

                // A folder with a unique name keeps this log apart from other runs, and the
                // finally block deletes it.
                string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                try
                {
                    DepthWriter writer = new DepthWriter(Path.Combine(dir, "a.txt"), null);
                    writer.Open();
                    writer.WriteHeader(new DateTime(2024, 5, 6, 7, 8, 9), box.DTDateFormat, TimeColumn.Both, TimeUnit.MINUTE, true,
                        TensionUnit.LBS, SpeedUnit.PERSECOND, null, box.MaxTension, box.SheaveAngle);
                    writer.WriteSample(new DepthSample { ElapsedTime = 90, Depth = box.Depth, Tension = box.Tension, Speed = box.Speed, Event = "start" });
                    box.ZeroDepth();
                    box.SampleDepth();
                    writer.WriteSample(new DepthSample { ElapsedTime = 120, Depth = box.Depth, Tension = box.Tension, Speed = box.Speed });
                    writer.Close();

                    // ZeroDepth also reset the tool's counter, so the sample after it reads 0.
                    Assert.Equal(0, tool.Depth1Counts);
                    string[] lines = File.ReadAllLines(Path.Combine(dir, "a.txt"));
                    // A null serial number is written as Unknown; the date format of a new
                    // DepthSystem gives MM/dd/yyyy.
                    Assert.Equal("Serial Number of Tool:\tUnknown\t\t\t", lines[0]);
                    Assert.Equal("Start Date:\t05/06/2024\t(MM/dd/yyyy)\t\t", lines[1]);
                    Assert.Equal("Date\tReal Time\tElapsed Time\tDepth\tTension\tSpeed\tEvents", lines[6]);
                    // 90 s in minutes is 1.5000, and 07:08:09 plus 90 s is 07:09:39; a depth of
                    // 11π prints as 34.558 and a speed of 4π as 12.566.
                    Assert.Equal("05/06/2024\t07:09:39\t1.5000\t34.558\t0.000\t12.566\tstart", lines[8]);
                    // 120 s is 2.0000 minutes; the depth is 0 after zeroing, and the fall of 11π
                    // over 0.25 gives −44π, printed as −138.230.
                    Assert.StartsWith("05/06/2024\t07:10:09\t2.0000\t0.000\t0.000\t-138.230\t", lines[9]);
                }
                finally
                {
                    Directory.Delete(dir, true);
                }
            });
        }

        [Fact]
        public void WriterFailsOverToTheSecondFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string second = Path.Combine(dir, "b.txt");
                // /dev/full can be opened but rejects writes, so writing the first sample fails
                // and the writer moves to the second file.
                DepthWriter writer = new DepthWriter("/dev/full", second);
                writer.Open();
                writer.WriteHeader(DateTime.Now, DateFormat.DDMMYYYY, TimeColumn.ElapsedTime, TimeUnit.SECOND, false,
                    TensionUnit.KG, SpeedUnit.PERMINUTE, "S1", 2000, 0);
                // The failed write reaches the caller as DTFailedToLogCloseAndContinue, and the
                // next sample still goes to the second file.
                Assert.Throws<DTFailedToLogCloseAndContinue>(() => writer.WriteSample(new DepthSample { ElapsedTime = 1, Depth = 1 }));
                writer.WriteSample(new DepthSample { ElapsedTime = 2, Depth = 2 });
                writer.Close();

                // The second file has the header and only the sample written after the switch;
                // sample 1 is not in it.
                string[] lines = File.ReadAllLines(second);
                Assert.Equal("Serial Number of Tool:\tS1\t\t\t", lines[0]);
                Assert.Equal("(seconds)\t(ft)\t(kg)\t(ft/min)\t", lines[7]);
                // With only an elapsed-time column in seconds, the line reads 2.0, then depth,
                // tension and speed to three places, and an empty events field.
                Assert.Equal(new[] { "2.0\t2.000\t0.000\t0.000\t" }, lines.Skip(8).ToArray());
                // A path inside a folder that does not exist fails at Open.
                Assert.Throws<DTCantOpenFileException>(() => new DepthWriter(Path.Combine(dir, "no", "c.txt"), null).Open());

                // With no first file, the writer goes straight to the second one.
                DepthWriter onlySecond = new DepthWriter(null, Path.Combine(dir, "d.txt"));
                onlySecond.Open();
                onlySecond.WriteHeader(DateTime.Now, DateFormat.DDMMYYYY, TimeColumn.ElapsedTime, TimeUnit.SECOND, false,
                    TensionUnit.KG, SpeedUnit.PERMINUTE, "S2", 2000, 0);
                onlySecond.Close();
                Assert.Equal("Serial Number of Tool:\tS2\t\t\t", File.ReadLines(Path.Combine(dir, "d.txt")).First());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
