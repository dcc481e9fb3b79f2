/*
 * Runs the high-level tool commands over a serial link to the simulated tool. Each test writes
 * into the simulator's memory, tags or FRAM, calls a command's Execute on the link that
 * ToolLinkTests.WithLink supplies, and then checks the properties the command parsed. Put writes
 * bytes straight into simulator memory, and Ascii adds the terminating zero that marks where a
 * string ends. The simulator must be seeded before Execute, because the command reads memory only
 * while it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Mercury.Lib;
using Mercury.Lib.HighLevel.Command;
using Mercury.Lib.HighLevel.Tool;
using Mercury.Lib.LowLevel.Command;
using ToolSimulator;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The HighLevel tool commands against the simulated tool over SerialCommunicator.
    /// </summary>
    public class ToolCommandTests
    {
        private static byte[] Ascii(string text)
        {
            // The appended zero byte gives each written string its end marker in memory.
            return Encoding.ASCII.GetBytes(text + "\0");
        }

        private static void Put(SimulatedTool tool, int address, byte[] data)
        {
            // This goes straight into the simulator and not over the link, so the command under
            // test sees the data only through its own reads.
            tool.WriteMemory(address, data, 0, data.Length);
        }

        [Fact(Timeout = 60000)]
        public Task IdentifiesToolAndReadsItsInformationBlock()
        {
            return ToolLinkTests.WithLink((tool, link) =>
            {
                // Fields are placed at offsets from the serial number address: notes at +60, and
                // the calibration date at +2424 as eight ddMMyyyy digits with no terminator, so
                // "15032019" is 15 March 2019. G is at +2500 in BitConverter's native byte order.
                // The programmed date is never written here and is expected as 1 January 2001.
                int ti = ToolCharacteristics.TI_SerialNumberAddress;
                Put(tool, ti, Ascii("LT-0042"));
                Put(tool, ti + 60, Ascii("serviced"));
                Put(tool, ti + 2424, Encoding.ASCII.GetBytes("15032019"));
                Put(tool, ti + 2500, BitConverter.GetBytes(9.81f));

                HLGetToolID id = new HLGetToolID();
                id.Execute(link);

                // All six identity bytes are compared as one array, so a mismatch shows every
                // field at once. The values come from the simulator, not from this test.
                Assert.Equal(new byte[] { 0x0C, 1, 0x1A, 0x0A, 0x03, 0xFF }, new[] { id.ToolID, id.NumberOfMemories, id.FirmwareYear, id.FirmwareWeek, id.SubToolID, id.MemoryCapacity });
                Assert.True(id.SubToolIDExists);
                Assert.Equal("LT Logger", ToolCharacteristics.GetToolNameFromID(id.ToolID, id.SubToolID));
                Assert.True(MercuryHelper.IsToolSupported(id.ToolID, id.SubToolIDExists, id.SubToolID));

                // The factory picks the information command from the tool and sub-tool IDs. For
                // this tool it must return the plain HLGetToolInformation.
                HLGetToolInformation info = Assert.IsType<HLGetToolInformation>(HLGetToolInformationFactory.GetHLCommand(id.ToolID, id.SubToolID));
                info.Execute(link);
                Assert.Equal("LT-0042", info.SerialNumber);
                Assert.Equal("serviced", info.Notes);
                Assert.Equal(new DateTime(2019, 3, 15), info.CalibrationDate);
                Assert.Equal(new DateTime(2001, 1, 1), info.ProgrammedDate);
                Assert.Equal(9.81f, info.G);
            });
        }

        [Fact(Timeout = 60000)]
        public Task InformationVariantsAndSerialNumbersReadEachFamilysLayout()
        {
            return ToolLinkTests.WithLink((tool, link) =>
            {
                // IFlash tool: tags.
                tool.Tags[1] = Encoding.ASCII.GetBytes("IF-1");
                // Tag 0x20 holds the maximum calibration pressure text and tag 0x1F the
                // calibration date. 31 April does not exist, and the command is expected to yield
                // 1 April 2020 instead, keeping month and year.
                tool.Tags[0x20] = Encoding.ASCII.GetBytes("10000");
                tool.Tags[0x1F] = Encoding.ASCII.GetBytes("31042020");
                HLGetIFlashToolInformation iflash = Assert.IsType<HLGetIFlashToolInformation>(HLGetToolInformationFactory.GetHLCommand(0x1C, 0));
                iflash.Execute(link);
                Assert.Equal("IF-1", iflash.SerialNumber);
                Assert.Equal("10000", iflash.MaximumCalibrationPressure);
                Assert.Equal(new DateTime(2020, 4, 1), iflash.CalibrationDate);

                // QSIT family: 32 blocks from PersistentParameters; Airflow shifted by EAParameters
                // with its limit block appended at 2048.
                Put(tool, QSITParentToolFRAMMemoryLocations.SerialNumber, Ascii("QS-2"));
                // 64 + 1984 = 2048, so the notes fill the block up to 2048 with no zero byte.
                // Their full length of 1984 shows the notes are read by size, not up to a
                // terminator.
                Put(tool, 64, Encoding.ASCII.GetBytes(new string('n', 1984)));
                HLGetQSITToolInformation qsit = Assert.IsType<HLGetQSITToolInformation>(HLGetToolInformationFactory.GetHLCommand(ToolType.QSITParentTool, 1));
                qsit.Execute(link);
                Assert.Equal("QS-2", qsit.SerialNumber);
                Assert.Equal(3, qsit.NumberOfRetries);
                Assert.Equal(1984, qsit.Notes.Length);
                // Airflow uses the QSIT layout moved up by EAParameters: retries sit at ea + 39,
                // and the three ADC limit bytes sit at ea + ADCLimitTestParameters. These three
                // bytes must produce the expected MaximumCurrentLimit.
                int ea = QSITParentToolFRAMMemoryLocations.EAParameters;
                Put(tool, ea + 39, new byte[] { 5 });
                Put(tool, ea + QSITParentToolFRAMMemoryLocations.ADCLimitTestParameters, new byte[] { 0x00, 0x00, 0x80 });
                HLGetQSITToolInformation airflow = (HLGetQSITToolInformation)HLGetToolInformationFactory.GetHLCommand(ToolType.AirflowTool, 1);
                airflow.Execute(link);
                Assert.Equal(5, airflow.NumberOfRetries);
                Assert.Equal(2500, airflow.MaximumCurrentLimit);

                // Monitoring tool: one 8 K FRAM read; its block starts 2560 bytes in, where the
                // serial number command reads.
                Array.Copy(Ascii("MG-5"), 0, tool.Fram, ToolCharacteristics.FRAM_SerialNumberAddress, 5);
                // The serial number, four characters plus the terminator, is copied into the FRAM
                // array directly, at the address where the serial number command also reads.
                HLGetToolInformation monitoring = (HLGetToolInformation)HLGetToolInformationFactory.GetHLCommand(ToolType.MonitoringTool, 0);
                monitoring.Execute(link);
                Assert.Equal("MG-5", monitoring.SerialNumber);

                // Each tuple holds a tool ID, a sub-tool ID, the expected serial number, and a
                // setup action that writes that number where the family keeps it. Empty actions
                // rely on serials written earlier in this test, so this list must run after the
                // sections above. The fuel-rod entries put UserDataPage in the top address byte
                // and an offset of 2 or 4 in the low bits. The last two entries share one address,
                // so LT-7 overwrites PZ-6 before its own read.
                var families = new List<Tuple<byte, byte, string, Action<byte[]>>>
                {
                    Tuple.Create<byte, byte, string, Action<byte[]>>(0x1C, 0, "IF-1", s => { }),
                    Tuple.Create<byte, byte, string, Action<byte[]>>(ToolType.FVTTool, 0, "QS-2", s => { }),
                    Tuple.Create<byte, byte, string, Action<byte[]>>(ToolType.AirflowTool, 1, "EA-8", s => Put(tool, ea + QSITParentToolFRAMMemoryLocations.SerialNumber, s)),
                    Tuple.Create<byte, byte, string, Action<byte[]>>(ToolType.FRGaugeTool, 0, "FR-3", s => Put(tool, (Fuel_Rod_MemoryLocations.UserDataPage << 24) | 2, s)),
                    Tuple.Create<byte, byte, string, Action<byte[]>>(ToolType.GRT, 0, "GR-4", s => Put(tool, (Fuel_Rod_MemoryLocations.UserDataPage << 24) | 4, s)),
                    Tuple.Create<byte, byte, string, Action<byte[]>>(ToolType.DataLoggerTool, 0, "MG-5", s => { }),
                    Tuple.Create<byte, byte, string, Action<byte[]>>(0x03, 0, "PZ-6", s => Put(tool, ToolCharacteristics.TI_SerialNumberAddress, s)),
                    Tuple.Create<byte, byte, string, Action<byte[]>>(0x0C, 3, "LT-7", s => Put(tool, ToolCharacteristics.TI_SerialNumberAddress, s)),
                };
                foreach (var family in families)
                {
                    // Setup runs before the command is built and executed, so the command reads
                    // this family's serial and not one left over from the previous entry.
                    family.Item4(Ascii(family.Item3));
                    HLGetToolSerialNumber serial = new HLGetToolSerialNumber(family.Item1, family.Item2);
                    serial.Execute(link);
                    Assert.Equal(family.Item3, serial.SerialNumber);
                }
            });
        }

        [Fact(Timeout = 60000)]
        public Task WritesTagsListingFailuresByTagAndReadsThemBack()
        {
            return ToolLinkTests.WithLink((tool, link) =>
            {
                // With tag 6 read-only, only its write fails. Tag 7 is still written, so
                // HLWriteTags continues after a failure and keys each error by its tag number.
                tool.ReadOnlyTags.Add(6);
                HLWriteTags write = new HLWriteTags(new List<LLWriteIFlashTagCommand>
                {
                    new LLWriteIFlashTagCommand(5, new byte[] { 1, 2, 3 }),
                    new LLWriteIFlashTagCommand(6, new byte[] { 4 }),
                    new LLWriteIFlashTagCommand(7, new byte[] { 5, 6 }),
                });
                write.Execute(link);

                Assert.True(write.Failed);
                Assert.Equal(new ushort[] { 6 }, write.ErrorList.Keys.ToArray());
                Assert.Contains(LibString.failedToWriteTagData, write.ErrorList[6].Message);

                // A tag whose write failed reads back with TagDefined false and null TagData
                // rather than throwing.
                HLReadTag read = new HLReadTag(7);
                read.Execute(link);
                Assert.Equal(new byte[] { 5, 6 }, read.TagData);
                read = new HLReadTag(6);
                read.Execute(link);
                Assert.False(read.TagDefined);
                Assert.Null(read.TagData);
            });
        }

        [Fact(Timeout = 60000)]
        public Task ReadsMemoryAndVerifiesTheLastDataBlock()
        {
            return ToolLinkTests.WithLink((tool, link) =>
            {
                // 1088 = 64 + 1024, the sizes of the two reads, and their results are expected in
                // order as one array. Taking values modulo 251 keeps the pattern from repeating
                // every 256 bytes.
                byte[] data = Enumerable.Range(0, 1088).Select(i => (byte)(i % 251)).ToArray();
                Put(tool, 0x2000, data);
                HLReadMemoryCommand read = new HLReadMemoryCommand(new ILLCommand[]
                {
                    new LLReadBytesCommand(LLCommandType.Read64Bytes, 0x2000),
                    new LLReadBytes4ByteAddressingCommand(LLCommandType.Read1024Bytes, 0x2040),
                });
                read.Execute(link);
                Assert.Equal(data, read.InDataArray);

                // Data in the last block, then data only in the first block (once read past the
                // array's end), then blank memory; a stale block read forces a retry.
                var cases = new[]
                {
                    new { Address = 0x10000, DataAt = 0x10000 + 8192 - 64, Stale = 0, Corrupt = false },
                    new { Address = 0x20000, DataAt = 0x20000, Stale = 0, Corrupt = false },
                    new { Address = 0x30000, DataAt = 0x30000, Stale = 1, Corrupt = true },
                    new { Address = 0x40000, DataAt = 0x40000 + 4096, Stale = 3, Corrupt = true },
                    new { Address = 0x50000, DataAt = -1, Stale = 0, Corrupt = false },
                };
                foreach (var c in cases)
                {
                    // Each case gives the start of an 8 K read, where 64 data bytes are placed (−1
                    // for none), how many following block reads the simulator returns erased, and
                    // whether corruption should be reported.
                    if (c.DataAt >= 0)
                    {
                        Put(tool, c.DataAt, data.Take(64).ToArray());
                    }

                    tool.EraseNextBlockReads = c.Stale;
                    // The count of commands received so far is saved, so the check below searches
                    // only the commands sent by this case.
                    int before = tool.Received.Count;
                    HLReadAndVerify verify = new HLReadAndVerify(new LLReadBytes4ByteAddressingCommand(LLCommandType.Read8192Bytes, c.Address));
                    verify.Execute(link);

                    Assert.Equal(c.Corrupt, verify.CorruptionDetected);
                    // The array length is the same whether or not retries happened. A 64-byte read
                    // is expected exactly when some data exists in the block, so blank memory gets
                    // no extra read.
                    Assert.Equal(8197, verify.InDataArray.Length);
                    Assert.Equal(c.DataAt >= 0, tool.Received.Skip(before).Contains(LLCommandType.Read64Bytes));
                    // A count of zero shows that every erased read set up for this case was used
                    // up by retries.
                    Assert.Equal(0, tool.EraseNextBlockReads);
                }
            });
        }

        [Fact(Timeout = 60000)]
        public Task SetsAndReadsNetworkSettings()
        {
            return ToolLinkTests.WithLink((tool, link) =>
            {
                // Slot 1 is static with a gateway, slot 2 is static without one, and slot 0 uses
                // DHCP. Each slot is read back separately to show the settings do not overwrite
                // each other.
                HLSetNetworkSettings set = new HLSetNetworkSettings(1, false, IPAddress.Parse("10.1.2.3"), 24, true, IPAddress.Parse("10.1.2.254"));
                set.Execute(link);
                Assert.True(set.Success);
                new HLSetNetworkSettings(2, false, IPAddress.Parse("10.9.8.7"), 16, false, null).Execute(link);
                new HLSetNetworkSettings(0, true).Execute(link);

                HLGetNetworkSettings get = new HLGetNetworkSettings(1);
                get.Execute(link);
                Assert.False(get.DHCP);
                Assert.Equal(IPAddress.Parse("10.1.2.3"), get.NetworkAddress);
                Assert.Equal(24, get.CIDR);
                Assert.Equal(IPAddress.Parse("10.1.2.254"), get.GatewayAddress);
                Assert.True(get.GatewayDefined);

                get = new HLGetNetworkSettings(2);
                get.Execute(link);
                Assert.Equal(IPAddress.Parse("10.9.8.7"), get.NetworkAddress);
                Assert.False(get.GatewayDefined);

                get = new HLGetNetworkSettings(0);
                get.Execute(link);
                Assert.True(get.DHCP);
                // A DHCP slot is expected to report no static address at all.
                Assert.Null(get.NetworkAddress);
            });
        }
    }
}
