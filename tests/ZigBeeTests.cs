/*
 * Tests ZigBeeCommunicator against a simulated radio with nodes, or against raw frames written to
 * a bare pseudo-terminal. Listen hooks one collecting handler to every communicator event named
 * ZigBee…, and Next<T> takes from that queue until it reaches the wanted type. Frame tests compare
 * built command buffers byte for byte with hand-written hex, and parsing tests write hex frames
 * and inspect the raised event args. WithRadio and WithRawLine open the communicator before the
 * body and close it after.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Mercury.Lib.LowLevel.Command;
using Mercury.Lib.LowLevel.Command.ZigBee;
using Mercury.Lib.LowLevel.Communicator;
using Mercury.Lib.LowLevel.ZigBee;
using Mercury.Lib.LowLevel.ZigBee.Events;
using RadioSimulator;
using ToolSimulator;
using Xunit;

namespace Tests
{
    public class ZigBeeTests
    {
        /// <summary>
        /// POSIX symlink returns 0 on success. Here it creates a COM-style name that points at the
        /// radio's pseudo-terminal.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string linkPath);

        private static byte[] Pattern(int length, int seed)
        {
            // Each byte is i × 5 + seed, truncated to 8 bits, so seed 1 gives 1, 6, 11, and so on.
            // Different seeds give blocks that can be told apart.
            return Enumerable.Range(0, length).Select(i => (byte)(i * 5 + seed)).ToArray();
        }

        private static ZBLoggerNode Node(SimulatedNode node)
        {
            // Builds a logger node from the simulated node's addresses and name, so commands can
            // address it without waiting for a join event.
            return new ZBLoggerNode(node.Address64, node.Address16, node.Name);
        }

        /// <summary>
        /// Collects the event args of every ZigBee*Received / NodeJoined event the communicator raises.
        /// </summary>
        private static BlockingCollection<EventArgs> Listen(ZigBeeCommunicator zb)
        {
            // A blocking collection lets the test thread wait with a timeout for events raised on
            // the communicator's own thread.
            BlockingCollection<EventArgs> events = new BlockingCollection<EventArgs>();
            Action<object, EventArgs> add = (sender, e) => events.Add(e);
            foreach (EventInfo info in typeof(ZigBeeCommunicator).GetEvents().Where(ev => ev.Name.StartsWith("ZigBee")))
            {
                // The one Action is bound to each event's handler type through CreateDelegate.
                // This works because delegate parameters accept the more general object and
                // EventArgs types.
                info.AddEventHandler(zb, Delegate.CreateDelegate(info.EventHandlerType, add.Target, add.Method));
            }

            return events;
        }

        /// <summary>
        /// The next event args of type T; continuous samples and other replies in between are passed
        /// over, an error report fails the test.
        /// </summary>
        private static T Next<T>(BlockingCollection<EventArgs> events, int timeoutMs = 5000) where T : EventArgs
        {
            EventArgs e;
            // Each TryTake waits up to timeoutMs. The total wait can therefore run longer while
            // unrelated events keep arriving.
            while (events.TryTake(out e, timeoutMs))
            {
                if (e is T)
                {
                    return (T)e;
                }

                ZBErrorReceivedEventArgs error = e as ZBErrorReceivedEventArgs;
                // Args that do not match are skipped unless they are an error report. An error's
                // exception text becomes the failure message, except when T is the error type,
                // which returns above.
                Assert.True(error == null || typeof(T) == typeof(ZBErrorReceivedEventArgs), error == null ? "" : error.Exception.ToString());
            }

            // Throwing here fails the test with the name of the missing event type.
            throw new TimeoutException("no " + typeof(T).Name);
        }

        private static async Task WithRadio(int nodes, Action<SimulatedRadio, ZigBeeCommunicator, BlockingCollection<EventArgs>> body)
        {
            // Yielding first makes the helper return a Task at once, so the Fact's timeout applies
            // to the whole body.
            await Task.Yield();
            using (SimulatedRadio radio = new SimulatedRadio(nodes))
            {
                radio.Start();
                ZigBeeCommunicator zb = new ZigBeeCommunicator();
                BlockingCollection<EventArgs> events = Listen(zb);
                // The communicator opens the radio's pseudo-terminal path the same way it would
                // open a serial port.
                Assert.True(zb.Open(radio.PortPath));
                body(radio, zb, events);
                zb.Close();
                // After Close the communicator must report itself disconnected, before the radio
                // is disposed.
                Assert.False(zb.IsConnected);
            }
        }

        /// <summary>
        /// Runs body with a communicator opened on a bare pseudo-terminal, whose master end the body
        /// writes raw frames to.
        /// </summary>
        private static async Task WithRawLine(Action<PseudoTerminal, BlockingCollection<EventArgs>> body)
        {
            // Opening the slave end leaves the master end to the body, which writes the incoming
            // bytes itself.
            await Task.Yield();
            using (PseudoTerminal pty = new PseudoTerminal())
            {
                ZigBeeCommunicator zb = new ZigBeeCommunicator();
                BlockingCollection<EventArgs> events = Listen(zb);
                Assert.True(zb.Open(pty.SlavePath));
                body(pty, events);
                zb.Close();
            }
        }

        [Fact(Timeout = 60000)]
        public async Task FindsTheRadioOpensItAndReadsAndWritesItsSettings()
        {
            await Task.Yield();
            using (SimulatedRadio radio = new SimulatedRadio(0))
            {
                radio.Start();
                // Mono opens a port name as a path, so a "COM…" link in the working directory stands
                // for the previously tried port, which is probed first (when the machine lists any
                // serial port at all; with none the search ends at once with an empty name).
                string link = "COMradio" + Process.GetCurrentProcess().Id;
                // The process ID keeps concurrent runs from sharing a link name. Deleting first
                // removes a link left over from an earlier run.
                File.Delete(link);
                Assert.Equal(0, symlink(radio.PortPath, link));
                try
                {
                    ZigBeeCommunicator zb = new ZigBeeCommunicator();
                    // With any serial port on the machine, the search returns the link name. With
                    // none, it returns an empty name.
                    Assert.Equal(SerialPort.GetPortNames().Length > 0 ? link : string.Empty, zb.FindZigBeeComPortName(link));
                    Assert.True(zb.Open(link));

                    Dictionary<string, object> settings;
                    Assert.True(zb.GetZigBeeSettings(out settings));
                    // Each setting read from the radio must equal the simulator's parameter for
                    // that key.
                    Assert.Equal(radio.Parameters["ID"], settings[ZigBeeCommunicator.PAN_ID_KEY]);
                    Assert.Equal(radio.Parameters["SC"], settings[ZigBeeCommunicator.SCAN_CHANNELS_KEY]);
                    Assert.Equal(radio.Parameters["SD"], settings[ZigBeeCommunicator.SCAN_DURATION_KEY]);

                    Assert.True(zb.SetZigBeeSettings(new Dictionary<string, object>
                    {
                        { ZigBeeCommunicator.SCAN_CHANNELS_KEY, (ushort)0x1234 },
                        { ZigBeeCommunicator.SCAN_DURATION_KEY, (byte)5 },
                        { ZigBeeCommunicator.PAN_ID_KEY, 0x0102030405060708UL },
                        { ZigBeeCommunicator.ENCRYPTION_KEY_HIGH_KEY, 0x1112131415161718UL },
                        { ZigBeeCommunicator.ENCRYPTION_KEY_LOW_KEY, 0x2122232425262728UL },
                    }));
                    // The PAN ID is saved as 8 big-endian bytes, so 0x0102030405060708 becomes 1
                    // to 8. The key is saved as the high half followed by the low half, 16 bytes
                    // in all. NI is set to MERCURY even though the dictionary does not name it.
                    Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, radio.Saved["ID"]);
                    Assert.Equal(new byte[] { 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18, 0x21, 0x22, 0x23, 0x24, 0x25, 0x26, 0x27, 0x28 }, radio.Saved["KY"]);
                    Assert.Equal("MERCURY", System.Text.Encoding.ASCII.GetString(radio.Saved["NI"]));

                    Assert.True(zb.GetZigBeeSettings(out settings));
                    // The written values come back as raw big-endian byte arrays, not as the
                    // ushort and byte types that were written.
                    Assert.Equal(new byte[] { 0x12, 0x34 }, settings[ZigBeeCommunicator.SCAN_CHANNELS_KEY]);
                    Assert.Equal(new byte[] { 5 }, settings[ZigBeeCommunicator.SCAN_DURATION_KEY]);
                    zb.Close();
                }
                finally
                {
                    File.Delete(link);
                }
            }
        }

        [Fact(Timeout = 60000)]
        public Task NodesJoinAndAnswerNodeCommandsThroughTheirEvents()
        {
            return WithRadio(2, (radio, zb, events) =>
            {
                // Discovery on a fresh communicator, before any synchronous Write.
                zb.WriteAsync(new ZBLLDiscoverNodeCommand());
                ZBNodeJoinedEventArgs joined = Next<ZBNodeJoinedEventArgs>(events);
                Assert.Equal("NODE1", joined.NodeIdentifier);
                Assert.Equal(radio.Nodes[0].Address64, joined.Address64);
                Assert.Equal("NODE2", Next<ZBNodeJoinedEventArgs>(events).NodeIdentifier);

                SimulatedNode sim = radio.Nodes[0];
                ZBLoggerNode node = new ZBLoggerNode(joined.Address64, joined.Address16, joined.NodeIdentifier);

                zb.WriteAsync(new ZBLLCommand(node, ZBLLCommandType.GetToolID));
                ZBGetToolIDReceivedEventArgs id = Next<ZBGetToolIDReceivedEventArgs>(events);
                Assert.Equal(new object[] { (byte)0x08, (byte)1, 2026, (byte)0x0A, (byte)2 }, new object[] { id.ToolID, id.NumberOfMemories, id.FirmwareYear, id.FirmwareWeek, id.SubToolID });
                Assert.Equal(sim.Address64, id.Address64);

                zb.WriteAsync(new ZBLLWrite128BytesCommand(node, 0x01, 0x80, Pattern(128, 1)));
                // The write reply carries the low address byte, 0x80, that was written to.
                Assert.Equal(0x80, Next<ZBWriteMemoryReceivedEventArgs>(events).MemoryAddress0);
                zb.WriteAsync(new ZBLLRead128BytesCommand(node, 0x01, 0x80));
                // Reading the same address must return the 128-byte pattern written there just
                // before.
                Assert.Equal(Pattern(128, 1), Next<ZBReadMemoryReceivedEventArgs>(events).MemoryBytes);

                zb.WriteAsync(new ZBLLWriteEEPROM128BytesCommand(node, 0x10, Pattern(128, 2)));
                Assert.Equal(0x10, Next<ZBWriteEEPROMReceivedEventArgs>(events).StartingAddress);
                zb.WriteAsync(new ZBLLReadEEPROM128BytesCommand(node, 0x10));
                Assert.Equal(Pattern(128, 2), Next<ZBReadEEPROMReceivedEventArgs>(events).EEPROMBytes);

                zb.WriteAsync(new ZBLLWriteSerialNumberCommand(node, "SN123456"));
                Next<ZBWriteSerialNumberReceivedEventArgs>(events);
                zb.WriteAsync(new ZBLLCommand(node, ZBLLCommandType.ReadSerialNumber));
                Assert.Equal("SN123456", Next<ZBReadSerialNumberReceivedEventArgs>(events).SerialNumber);

                sim.Pressure = 2500.5f;
                sim.Temperature = 85.25f;
                zb.WriteAsync(new ZBLLCommand(node, ZBLLCommandType.GetSampleCounts));
                ZBGetSampleCountsReceivedEventArgs counts = Next<ZBGetSampleCountsReceivedEventArgs>(events);
                // The counts are the simulator's integer readings for the pressure and temperature
                // set above. The real-sample reply then returns those values as floats.
                Assert.Equal(new[] { 250050, 135250 }, new[] { counts.Pressure, counts.Temperature });
                zb.WriteAsync(new ZBLLGetRealSampleCommand(node));
                ZBGetSampleRealReceivedEventArgs real = Next<ZBGetSampleRealReceivedEventArgs>(events);
                Assert.Equal(new[] { 2500.5f, 85.25f }, new[] { real.Pressure, real.Temperature });

                zb.WriteAsync(new ZBLLStartContinuousSamplingWithRate(node, 1));
                // Single requires the first sample event to carry exactly one record.
                ZBSampleData sample = Next<ZBSampleReceivedEventArgs>(events).Samples.Single();
                Assert.Equal("SN123456 WELL-1 2500.5 85.25", string.Join(" ", sample.SerialNumber, sample.Label, sample.Pressure, sample.Temperature));
                zb.WriteAsync(new ZBLLUpdateRate(node, 2));
                Next<ZBUpdateRateReceivedEventArgs>(events);
                // The simulator's state is checked after each reply, to show the command was
                // applied and not only acknowledged.
                Assert.Equal(2, sim.SampleRate);
                zb.WriteAsync(new ZBLLCommand(node, ZBLLCommandType.StopContinousSampling));
                Next<ZBStopContinousSamplingReceivedEventArgs>(events);
                Assert.False(sim.Sampling);

                zb.WriteAsync(new ZBLLUpdatePanIDCommand(node, "PAN00042"));
                Next<ZBUpdatePanIDReceivedEventArgs>(events);
                zb.WriteAsync(new ZBLLUpdateEncryptionKeyCommand(node, "KEY00007"));
                Next<ZBUpdateEncryptionKeyReceivedEventArgs>(events);
                Assert.Equal("PAN00042 KEY00007", sim.PanId + " " + sim.EncryptionKey);

                // Announce sends an unsolicited join from the second node, which must raise the
                // event without any command.
                radio.Announce(radio.Nodes[1]);
                Assert.Equal(radio.Nodes[1].Address16, Next<ZBNodeJoinedEventArgs>(events).Address16);
            });
        }

        [Fact(Timeout = 60000)]
        public Task ModuleAndSamplingRequestsDoWhatTheyName()
        {
            return WithRadio(1, (radio, zb, events) =>
            {
                LLZBGetModuleSetup get = new LLZBGetModuleSetup(radio.PortPath);
                // Synchronous Write returns null when it succeeds, and fills the command's
                // properties from the reply.
                Assert.Null(zb.Write(get));
                Assert.Equal(new[] { radio.Parameters["ID"], radio.Parameters["SC"], radio.Parameters["SD"] }, new[] { get.PanID, get.ScanChannels, get.ScanDuration });

                Assert.Null(zb.Write(new LLZBSetModuleSetup(radio.PortPath, 0x0F00, 4, 0x42UL, 1UL, 2UL)));
                // PAN ID 0x42 is saved as 8 big-endian bytes and scan channels 0x0F00 as two
                // bytes.
                Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0x42 }, radio.Saved["ID"]);
                Assert.Equal(new byte[] { 0x0F, 0x00 }, radio.Saved["SC"]);

                SimulatedNode sim = radio.Nodes[0];
                ZBLoggerNode node = Node(sim);
                zb.Write(new LLZBStartSamplingCommand(node, 1, 0));
                Assert.Equal("WELL-1", Next<ZBSampleReceivedEventArgs>(events).Samples[0].Label);
                zb.Write(new LLZBChangeSampleRateCommand(node, 3));
                Next<ZBUpdateRateReceivedEventArgs>(events);
                Assert.Equal(3, sim.SampleRate);
                zb.Write(new LLZBStopSamplingCommand(node));
                Next<ZBStopContinousSamplingReceivedEventArgs>(events);
                Assert.False(sim.Sampling);

                // A rate of 61 is expected to be rejected with ArgumentException.
                Assert.Throws<ArgumentException>(() => zb.Write(new LLZBStartSamplingCommand(node, 61, 0)));
            });
        }

        private static byte[] Hex(string hex)
        {
            hex = hex.Replace(" ", "");
            // Spaces are removed, then each pair of hex digits becomes one byte. An odd trailing
            // digit is dropped by the integer division.
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        private static string HexOf(byte[] bytes)
        {
            // BitConverter writes "01-02-…". Removing the dashes gives the plain uppercase hex
            // used in the expected strings.
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        [Theory]
        [InlineData("VR", "", "7E 0004 0852 5652 FD")]
        [InlineData("ID", "0102030405060708", "7E 000C 0852 4944 0102030405060708 F4")]
        public void AtCommandFrameCarriesItsChecksum(string command, string args, string frame)
        {
            // After 0x7E, two length bytes count the frame data but not the checksum. The checksum
            // is 0xFF minus the low byte of the frame data's sum. For VR: 0x08 + 0x52 + 0x56 +
            // 0x52 = 0x102, low byte 0x02, so the checksum is 0xFD.
            Assert.Equal(Hex(frame), new ZBLLATCommand(command, Hex(args)).CommandBuffer);
        }

        [Fact]
        public void TransmitRequestCarriesItsChecksum()
        {
            ZBLoggerNode node = new ZBLoggerNode(Hex("0013A20040000001"), Hex("1001"), "N1");
            // 10 01 dst64 dst16 00 00 0A 00 01 80: the byte sum is 0x1A3, so the checksum is 0xFF - 0xA3 = 0x5C.
            Assert.Equal(Hex("7E 0012 1001 0013A20040000001 1001 0000 0A000180 5C"), new ZBLLRead128BytesCommand(node, 0x01, 0x80).CommandBuffer);
        }

        [Fact(Timeout = 30000)]
        public Task ReceivedFrameWithAWrongChecksumIsDropped()
        {
            return WithRawLine((pty, events) =>
            {
                byte[] frame = SimulatedRadio.Frame(Hex("90 0013A20040000001 1001 01 40 0C0100190A"));
                byte[] good = (byte[])frame.Clone();
                // Flipping the lowest bit of the checksum invalidates the frame, so no event may
                // arrive within 300 ms.
                frame[frame.Length - 1] ^= 0x01;
                pty.Write(frame);
                EventArgs e;
                Assert.False(events.TryTake(out e, 300));

                // Frames after a bad one, and several frames in one read, are each read.
                pty.Write(frame.Concat(good).Concat(good).ToArray());
                Next<ZBGetToolIDReceivedEventArgs>(events);
                Next<ZBGetToolIDReceivedEventArgs>(events);
            });
        }

        /// <summary>
        /// Each received frame type read into its event: node identification (name from index 22),
        /// node discovery replies (PAN ID, address, name; none unless the status is OK), and receive
        /// packets of sample records (23-byte header, 31-byte P/T and 27-byte T-only records).
        /// </summary>
        [Theory(Timeout = 30000)]
        [InlineData("95 0013A20040000007 1007 02 1007 0013A20040000007 4E37 00 FFFE 02 01 C105 101E", "joined 0013A20040000007 1007 N7")]
        [InlineData("88 52 4E44 00 2001 0013A20040000009 4E39 00", "joined 0013A20040000009 2001 N9")]
        [InlineData("88 52 4E44 01 2001 0013A20040000009 4E39 00", "")]
        [InlineData("90 0013A20040000001 1001 01 80 02 084142434445464748494A57454C4C2D410000000000003F80000040000000 094B4C4D4E4F505152535457454C4C2D4200000000000040400000", "sample ABCDEFGHIJ WELL-A 1 2 | KLMNOPQRST WELL-B NaN 3")]
        public Task ReceivedFramesAreReadIntoTheirEvents(string frameData, string expected)
        {
            return WithRawLine((pty, events) =>
            {
                pty.Write(SimulatedRadio.Frame(Hex(frameData)));
                EventArgs e;
                // When no event is expected, a short wait is enough to pass. Otherwise the test
                // waits up to five seconds.
                if (!events.TryTake(out e, expected == "" ? 300 : 5000))
                {
                    Assert.Empty(expected);
                    return;
                }

                ZBNodeJoinedEventArgs joined = e as ZBNodeJoinedEventArgs;
                ZBSampleReceivedEventArgs sample = e as ZBSampleReceivedEventArgs;
                // Joined events print their addresses as hex, and sample events print each record.
                // A temperature-only record prints its pressure as NaN.
                Assert.Equal(expected, joined != null
                    ? string.Join(" ", "joined", HexOf(joined.Address64), HexOf(joined.Address16), joined.NodeIdentifier)
                    : "sample " + string.Join(" | ", sample.Samples.Select(x => string.Join(" ", x.SerialNumber, x.Label, x.Pressure, x.Temperature))));
            });
        }

        /// <summary>
        /// A receive packet goes to the event of its command byte; an unknown byte is reported as an
        /// error.
        /// </summary>
        [Theory(Timeout = 30000)]
        [InlineData(0x00, "NullResponse")]
        [InlineData(0x0A, "ReadMemory")]
        [InlineData(0x1A, "WriteMemory")]
        [InlineData(0x20, "EraseSector0")]
        [InlineData(0x30, "GetSampleCounts")]
        [InlineData(0x40, "GetToolID")]
        [InlineData(0x67, "Bootload")]
        [InlineData(0x80, "Sample")]
        [InlineData(0x81, "GetSampleReal")]
        [InlineData(0x82, "StopContinousSampling")]
        [InlineData(0x83, "UpdateRate")]
        [InlineData(0x90, "ReadEEPROM")]
        [InlineData(0x91, "WriteEEPROM")]
        [InlineData(0x92, "ReadSerialNumber")]
        [InlineData(0x93, "WriteSerialNumber")]
        [InlineData(0xA0, "GetSampleReal")]
        [InlineData(0xB0, "UpdatePanID")]
        [InlineData(0xB1, "UpdateEncryptionKey")]
        [InlineData(0xB2, "AlwaysOnMode")]
        [InlineData(0xB3, "CyclicSleepMode")]
        [InlineData(0xB4, "UpdatePanIDEncryptionKey")]
        [InlineData(0x55, "Error")]
        public Task ReceivePacketIsDispatchedByItsCommandByte(byte command, string eventName)
        {
            return WithRawLine((pty, events) =>
            {
                // Every case sends the same packet and changes only the command byte. 0x81 and
                // 0xA0 both map to GetSampleReal, and 0x55 is expected to raise an error event.
                pty.Write(SimulatedRadio.Frame(Hex("90 0013A20040000001 1001 01 " + command.ToString("X2") + " 0102030405060708")));
                EventArgs e;
                Assert.True(events.TryTake(out e, 5000));
                Assert.Equal("ZB" + eventName + "ReceivedEventArgs", e.GetType().Name);
                // Even the error args derive from the received-packet args and carry the sender's
                // 64-bit address.
                Assert.Equal(Hex("0013A20040000001"), ((ZBReceivedPacketEventArgs)e).Address64);
            });
        }
    }
}
