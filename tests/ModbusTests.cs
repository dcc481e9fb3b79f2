/*
 * Runs ModbusCommunicator against a simulated gauge, over TCP on the loopback address and over RTU
 * on the gauge's serial port. Each reply comes back in the library's own form: FF AA, the command
 * byte, a two-byte length, then the data. The gauge keeps a record of what it was given: memory,
 * edit and command registers, window requests and pause state. Each test therefore checks both the
 * reply and its effect on the gauge. The failure cases check that a refused request throws, and
 * that Open returns false when the gauge stays silent.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using Mercury.Lib.LowLevel.Command;
using Mercury.Lib.LowLevel.Communicator;
using Mercury.Lib.LowLevel.Communicator.Exceptions;
using ModbusGauge;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ModbusCommunicator against the gauge stand-in (stubs/ModbusGauge) over TCP on 127.0.0.1 and
    /// over RTU on a pseudo-terminal.
    /// </summary>
    public class ModbusTests
    {
        /// <summary>
        /// Runs body against a gauge and a ModbusCommunicator opened on it (TCP, or RTU on its pty).
        /// </summary>
        private static async Task WithGauge(bool rtu, Action<SimulatedGauge, ModbusCommunicator> body)
        {
            // Yielding first makes the blocking gauge work below run as a continuation, after the
            // task has been handed back to the caller.
            await Task.Yield();
            using (SimulatedGauge gauge = new SimulatedGauge())
            {
                ModbusCommunicator link = new ModbusCommunicator(rtu);
                if (rtu)
                {
                    gauge.StartRtu();
                    // Open has to reach the gauge at 115200 baud with unit address 1.
                    Assert.True(link.Open(new SerialPort(gauge.PortPath, 115200), (byte)1));
                }
                else
                {
                    // Port 0 lets the system pick a free port, which TcpPort then reports.
                    gauge.StartTcp(0);
                    Assert.True(link.Open("127.0.0.1", gauge.TcpPort, (byte)1));
                }

                Assert.True(link.IsConnected);
                body(gauge, link);
                link.Close();
                Assert.False(link.IsConnected);
            }
        }

        [Theory(Timeout = 60000)]
        [InlineData(false)]
        [InlineData(true)]
        public Task GaugeIsIdentifiedReadCheckedCalibratedAndPaused(bool rtu)
        {
            return WithGauge(rtu, (gauge, link) =>
            {
                Array.Copy(ToolLinkTests.Pattern(64, 3), 0, gauge.Memory, 0x140, 64);

                Assert.Equal(new byte[] { 0xFF, 0xAA, 0x40, 0x00, 0x06, 0xC5, 0x01, 0xBA, 26, 10, 0x02 }, link.Write(new LLCommand(LLCommandType.GetToolID)));
                // Length 0x0040 = 64, followed by the 64 bytes placed at 0x140.
                Assert.Equal(new byte[] { 0xFF, 0xAA, 0x01, 0x00, 0x40 }.Concat(ToolLinkTests.Pattern(64, 3)), link.Write(new LLReadBytesCommand(LLCommandType.Read64Bytes, 0x000140)));
                // DataRecieved holds the data without the five header bytes.
                Assert.Equal(ToolLinkTests.Pattern(64, 3), link.DataRecieved);
                // The acknowledgements carry one data byte, and their length field says so.
                Assert.Equal(new byte[] { 0xFF, 0xAA, 0xF3, 0x00, 0x01, 0xAA }, link.Write(new LLCommand(LLCommandType.CheckLoggerLoggingStatus)));
                // The pass-through bytes 5 and 0 end up as the word 0x0500 in edit register 2.
                Assert.Equal(new byte[] { 0xFF, 0xAA, 0xD2, 0x00, 0x01, 0x00 }, link.Write(new LLModbusPassThroughCommand(0xD2, new byte[] { 1, 2, 5, 0 })));
                Assert.Equal((ushort)0x0500, gauge.EditRegisters[2]);
                // Pause answers 0x55, where the status query answered 0xAA, and it leaves the
                // gauge paused.
                Assert.Equal(new byte[] { 0xFF, 0xAA, 0xF1, 0x00, 0x01, 0x55 }, link.Write(new LLCommand(LLCommandType.PauseLoggerLogging)));
                Assert.True(gauge.Paused);
            });
        }

        [Theory(Timeout = 60000)]
        [InlineData(0xD0, 0x0201, 0x03F5)]
        [InlineData(0xD2, 0x0230, 0x0300)]
        [InlineData(0xD4, 0x0240, 0x0000)]
        [InlineData(0xD5, 0x02AB, 0x0000)]
        public Task CalibrationCommandsWriteUnlockOpAndData(byte command, int opWord, int data)
        {
            return WithGauge(false, (gauge, link) =>
            {
                gauge.CalibrationPolls = 1;
                Assert.Equal(new byte[] { 0xFF, 0xAA, command, 0x00, 0x01, 0x00 }, link.Write(new LLModbusPassThroughCommand(command, new byte[] { 1, 2, 0x03, 0xF5 })));
                // Every case writes 0xD68A first, then an op word set by the command, then data
                // taken from the same pass-through bytes: 0x03F5 for 0xD0, 0x0300 for 0xD2 and 0
                // for 0xD4 and 0xD5.
                Assert.Equal(new ushort[] { 0xD68A, (ushort)opWord, (ushort)data }, gauge.CommandWords);
                // Although the gauge was set to one calibration poll, nothing is pending once
                // Write returns.
                Assert.Equal((ushort)0, gauge.PendingCalibration);
                // 0xD1 is not carried out and throws SkipCommandException.
                Assert.Throws<SkipCommandException>(() => link.Write(new LLModbusPassThroughCommand(0xD1, new byte[] { 1, 2, 0, 0 })));
            });
        }

        [Fact(Timeout = 60000)]
        public Task MemoryWindowReadsBlocksAndAsksAgainForAnEmptyOne()
        {
            return WithGauge(false, (gauge, link) =>
            {
                const int address = 0x012340;
                byte[] image = ToolLinkTests.Pattern(1024, 9);
                // Bytes 128 to 191, the third 64-byte block, are zero, so the gauge serves that
                // block empty.
                Array.Clear(image, 128, 64);
                Array.Copy(image, 0, gauge.Memory, address, image.Length);

                byte[] reply = link.Write(new LLReadBytes4ByteAddressingCommand(LLCommandType.Read1024Bytes, address));

                // Command 0x07 with length 0x0400, which is 1024 bytes.
                Assert.Equal(new byte[] { 0xFF, 0xAA, 0x07, 0x04, 0x00 }, reply.Take(5));
                Assert.Equal(image, reply.Skip(5));
                int[] blocks = Enumerable.Range(0, 16).Select(i => address + i * 64).ToArray();
                // The 1024 bytes are fetched as sixteen 64-byte window requests, and the empty
                // block 2 is requested twice, 17 requests in all; its zeros still reach the reply.
                Assert.Equal(blocks.Take(3).Concat(blocks.Skip(2)), gauge.WindowRequests);
            });
        }

        [Fact(Timeout = 60000)]
        public async Task RefusedOrUnansweredRequestsEndInLibraryResults()
        {
            // A read the gauge refuses (an address past its memory) throws, where it once returned null.
            await WithGauge(false, (gauge, link) =>
            {
                // An address equal to the memory length is one past the end.
                Assert.Throws<CommunicationException>(() => link.Write(new LLReadBytes4ByteAddressingCommand(LLCommandType.Read64Bytes, gauge.Memory.Length)));
            });

            // A gauge that does not answer (another unit address) fails the probe.
            using (SimulatedGauge gauge = new SimulatedGauge { Unit = 9 })
            {
                gauge.StartTcp(0);
                // The gauge answers only unit 9, so the probe for unit 1 gets no reply and Open
                // returns false.
                Assert.False(new ModbusCommunicator(false).Open("127.0.0.1", gauge.TcpPort, (byte)1));
                gauge.StartRtu();
                SerialPort port = new SerialPort(gauge.PortPath, 115200);
                Assert.False(new ModbusCommunicator(true).Open(port, (byte)1));

                // The failed probe lets go of the port, so it opens again with the right address.
                ModbusCommunicator again = new ModbusCommunicator(true);
                // The same SerialPort object is opened again, so the failed Open must have closed
                // it.
                Assert.True(again.Open(port, (byte)9));
                again.Close();
            }
        }
    }
}
