/*
 * Tests drive a SerialCommunicator against the simulated tool over a pseudo-terminal. Most go
 * through WithLink, which starts a simulator (new or supplied), opens the link on its port, runs
 * the body, then closes the link and checks it disconnected. Bodies seed simulator state (memory,
 * EEPROM, recorder files, reply corruption) and compare replies against Pattern data and the
 * simulator's Received log of bytes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mercury.Lib;
using Mercury.Lib.LowLevel.Command;
using Mercury.Lib.LowLevel.Command.PMR;
using Mercury.Lib.LowLevel.Communicator;
using Mercury.Lib.LowLevel.Communicator.Exceptions;
using ToolSimulator;
using Xunit;

namespace Tests
{
    public class ToolLinkTests
    {
        /// <summary>
        /// Byte i is (i*7 + seed) truncated to a byte, so seed 1 gives 1, 8, 15, …; different seeds
        /// keep each region's contents distinguishable.
        /// </summary>
        internal static byte[] Pattern(int length, int seed)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 + seed)).ToArray();
        }

        /// <summary>
        /// Drops the five-byte reply header (FF AA 40 00 06 for GetToolID) and keeps only the data
        /// after it.
        /// </summary>
        private static byte[] Data(byte[] reply)
        {
            return reply.Skip(5).ToArray();
        }

        /// <summary>
        /// Runs body against a started simulator (a new one, or the given one) and a SerialCommunicator
        /// opened on its port.
        /// </summary>
        internal static async Task WithLink(Action<SimulatedTool, SerialCommunicator> body, bool recorderMode = false, string portSuffix = "", SimulatedTool simulator = null)
        {
            // Yielding first hands the caller its Task before the blocking simulator start and
            // serial I/O run.
            await Task.Yield();
            using (SimulatedTool tool = SimulatedToolHelper.Start(recorderMode, simulator))
            {
                SerialCommunicator link = new SerialCommunicator(2000, 3);
                Assert.True(link.Open(tool.PortPath + portSuffix, 'H'));
                body(tool, link);
                // Close and the IsConnected check are reached only when the body returns normally;
                // the using block still disposes the tool if the body throws.
                link.Close();
                Assert.False(link.IsConnected);
            }
        }

        [Fact(Timeout = 60000)]
        public Task SerialLinkIdentifiesToolReadsAndWritesMemory()
        {
            return WithLink((tool, link) =>
            {
                tool.WriteMemory(0x000140, Pattern(64, 1), 0, 64);
                tool.WriteMemory(0x01020300, Pattern(64, 2), 0, 64);
                // EEPROM is filled directly on the simulator, so the 4096-byte read tests only the
                // path over the wire.
                Array.Copy(Pattern(4096, 3), tool.Eeprom, 4096);

                // Open has already sent the simulator a 0x00 byte before any command is written.
                Assert.Equal(0x00, tool.Received[0]);
                Assert.Equal(new byte[] { 0xFF, 0xAA, 0x40, 0x00, 0x06 }.Concat(tool.ToolId), link.Write(new LLCommand(LLCommandType.GetToolID)));
                Assert.Equal(Pattern(64, 1), Data(link.Write(new LLReadBytesCommand(LLCommandType.Read64Bytes, 0x000140))));
                // Same read command as above, but 0x01020300 needs the four-byte-address variant.
                Assert.Equal(Pattern(64, 2), Data(link.Write(new LLReadBytes4ByteAddressingCommand(LLCommandType.Read64Bytes, 0x01020300))));
                Assert.Equal(Pattern(4096, 3), Data(link.Write(new LLReadEEPROM4096BytesCommand())));
                // A 32-byte EEPROM write returns the single data byte 0xFA, and the next line
                // confirms the bytes landed at offset 0x120.
                Assert.Equal(new byte[] { 0xFA }, Data(link.Write(new LLWriteEEPROM32BytesCommand(0x0120, Pattern(32, 4)))));
                Assert.Equal(Pattern(32, 4), tool.Eeprom.Skip(0x120).Take(32));
            });
        }

        [Fact(Timeout = 60000)]
        public Task WriteAsyncDeliversTheReplyThroughTheEvent()
        {
            return WithLink((tool, link) =>
            {
                ManualResetEvent done = new ManualResetEvent(false);
                bool failed = true;
                // The reply arrives on the event rather than from WriteAsync; done lets the test
                // wait up to ten seconds, and failed takes the handler's exception flag.
                link.CommunicatorAsyncDataReceivedEvent += (sender, caughtException, exception) => { failed = caughtException; done.Set(); };

                link.WriteAsync(new LLCommand(LLCommandType.GetToolID));

                Assert.True(done.WaitOne(10000));
                Assert.False(failed);
                Assert.Equal(tool.ToolId, Data((byte[])link.AsyncDataReceived));
            });
        }

        [Fact(Timeout = 60000)]
        public Task RecorderLinkListsGetsFilesAndSyncsClock()
        {
            return WithLink((tool, link) =>
            {
                // Before any file is added, the file list reply is just the 0x81 header.
                Assert.Equal(new byte[] { 0x81 }, link.Write(new PMRCommand(PMRCommandType.GetFileList)));
                tool.RecorderFiles["REC00001"] = Pattern(300, 5);
                Assert.True(link.IsPMR);
                Assert.Equal("recorder", link.Description);

                // Each listed name is ASCII and ends with a NUL byte.
                Assert.Equal(new byte[] { 0x81 }.Concat(System.Text.Encoding.ASCII.GetBytes("REC00001\0")), link.Write(new PMRCommand(PMRCommandType.GetFileList)));
                byte[] first = link.Write(new PMRCommand("REC00001"));
                byte[] second = link.Write(new PMRCommand(PMRCommandType.GetNextBlock));
                // The 300-byte file comes back in two 0x84 blocks; the second byte is 1 on the
                // first block and 0 on the last, and the data after those two bytes joins back
                // into the original pattern.
                Assert.Equal(new byte[] { 0x84, 1 }, first.Take(2));
                Assert.Equal(new byte[] { 0x84, 0 }, second.Take(2));
                Assert.Equal(Pattern(300, 5), first.Skip(2).Concat(second.Skip(2)));

                DateTime set = DateTime.Now.AddDays(-3);
                byte[] clock = link.Write(new PMRSyncClockCommand(set));
                Assert.Equal(0x8B, clock[0]);
                Assert.Equal(set.Day, clock[3]);
                // The simulator's clock offset must land within five seconds of minus three days.
                Assert.InRange(Math.Abs((tool.RecorderClockOffset + TimeSpan.FromDays(3)).TotalSeconds), 0, 5);
            }, true, " PMR recorder");
        }

        [Fact(Timeout = 60000)]
        public Task ReplyWithoutDataBytesIsParsed()
        {
            return WithLink((tool, link) =>
            {
                // EraseJobs is answered with a bare header whose last byte is 0, and Write still
                // returns it.
                Assert.Equal(new byte[] { 0xFF, 0xAA, 0x21, 0x00, 0x00 }, link.Write(new LLCommand(LLCommandType.EraseJobs), 1000, 1));
            });
        }

        [Theory(Timeout = 60000)]
        [InlineData(1, false)]
        [InlineData(2, true)]
        public Task ChecksumMismatchIsRetriedThenThrown(int corruptReplies, bool throws)
        {
            return WithLink((tool, link) =>
            {
                // The simulator corrupts this many replies. With two attempts, one bad reply is
                // recovered by the retry (GetToolID sent twice), and two bad replies use up both
                // attempts and throw (also sent twice). Hence min(N+1, 2).
                tool.CorruptReplies = corruptReplies;
                Func<byte[]> write = () => link.Write(new LLCommand(LLCommandType.GetToolID), 1000, 2);
                if (throws)
                {
                    Assert.Throws<ChecksumMismatchException>(write);
                }
                else
                {
                    Assert.Equal(tool.ToolId, Data(write()));
                }

                Assert.Equal(Math.Min(corruptReplies + 1, 2), tool.Received.Count(c => c == 0x40));
            });
        }

        [Fact(Timeout = 60000)]
        public Task UnansweredCommandTimesOutAfterEveryRetry()
        {
            return WithLink((tool, link) =>
            {
                // GetTime gets no answer here, so all three 300 ms attempts expire and the
                // simulator logs the command three times.
                LibException e = Assert.Throws<ReceiveTimeoutException>(() => link.Write(new LLCommand(LLCommandType.GetTime), 300, 3));
                Assert.False(string.IsNullOrEmpty(e.Message));
                Assert.Equal(3, tool.Received.Count(c => c == LLCommandType.GetTime));
            });
        }

        /// <summary>
        /// A recorder that answers every request with a file block.
        /// </summary>
        private class MisansweringRecorder : SimulatedTool
        {
            public MisansweringRecorder() : base(true)
            {
            }

            protected override byte[] AnswerRecorder(byte cmd, byte[] payload)
            {
                // Every recorder request gets a 0x84 file-block header, so a GetFileList, which
                // expects 0x81, never sees a matching reply.
                return new byte[] { 0x84, 0xFF };
            }
        }

        [Fact(Timeout = 60000)]
        public Task ReplyToAnotherCommandOnEveryRetryThrowsTheMismatch()
        {
            return WithLink((tool, link) =>
            {
                Assert.Throws<CommandMismatchException>(() => link.Write(new PMRCommand(PMRCommandType.GetFileList), 1000, 2));
            }, true, " PMR recorder", new MisansweringRecorder());
        }

        [Fact]
        public void UnopenedLinkRefusesToSend()
        {
            SerialCommunicator link = new SerialCommunicator();
            // Open was never called, so WriteAsync throws before anything is sent.
            Assert.Throws<ToolNotConnectedException>(() => link.WriteAsync(new LLCommand(LLCommandType.GetToolID)));
        }
    }
}
