/*
 * Exercises the two offline communicators. FileCommunicator answers commands from gzip-compressed
 * memory dumps and an IFlash tag file, and SDCardCommunicator answers from a raw card image. Both
 * take the same LLCommand objects as a live link and reply with the FF AA header, so Data strips
 * the five header bytes before payloads are compared. The last test checks that commands sent
 * after Close throw CommunicationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Mercury.Lib.HighLevel.Tool;
using Mercury.Lib.LowLevel.Command;
using Mercury.Lib.LowLevel.Communicator;
using Mercury.Lib.LowLevel.Communicator.Exceptions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Files go into dir, the folder supplied by the TempFolderTests base class.
    /// </summary>
    public class ReplayTests : TempFolderTests
    {
        private static byte[] Pattern(int length, int seed)
        {
            // Byte i is i × 13 + seed, truncated to a byte, so different seeds give data that can
            // be told apart.
            return Enumerable.Range(0, length).Select(i => (byte)(i * 13 + seed)).ToArray();
        }

        private string Gzip(string name, byte[] data)
        {
            string path = Path.Combine(dir, name);
            using (FileStream fs = File.Create(path))
            using (GZipStream gz = new GZipStream(fs, CompressionMode.Compress))
            {
                // The GZipStream is disposed before the FileStream, so the compressed data is
                // complete before the file closes.
                gz.Write(data, 0, data.Length);
            }

            return path;
        }

        private static byte[] Data(byte[] reply)
        {
            // Skips FF AA, the command byte and the two length bytes.
            return reply.Skip(5).ToArray();
        }

        [Fact]
        public void FileCommunicatorReplaysDumpsAndTags()
        {
            Dictionary<ushort, Tag> tags = new Dictionary<ushort, Tag> { { 7, new Tag(7, Pattern(10, 9)) } };
            string[] files =
            {
                Gzip("x-01-2105.bin", Pattern(0x10000, 1)),
                Gzip("x-02-2105.bin", Pattern(0x10000, 2)),
                Gzip("x-03-2105.IF.bin", IFlash.GetBytesFromTags(tags)),
            };
            FileCommunicator replay = new FileCommunicator();

            Assert.True(replay.Open(files));
            byte[] id = replay.Write(new LLCommand(LLCommandType.GetToolID));
            Assert.Equal(new byte[] { 0xFF, 0xAA, 0x40, 0x00, 0x06, 0x21, 0x02 }, id.Take(7));
            Assert.Equal(0x05, id[10]);
            // Each dump covers 0x10000 bytes in file order, so address 0x10040 is offset 0x40 of
            // the second dump.
            Assert.Equal(Pattern(0x10000, 2).Skip(0x40).Take(64), Data(replay.Write(new LLReadBytesCommand(LLCommandType.Read64Bytes, 0x10040))));
            replay.Write(new LLWriteBytesCommand(LLCommandType.Write64Bytes, 0x80, Pattern(64, 3)));
            // The written bytes are served back by the next read of the same address.
            Assert.Equal(Pattern(64, 3), Data(replay.Write(new LLReadBytesCommand(LLCommandType.Read64Bytes, 0x80))));
            // A tag read returns the tag number and the length as two-byte big-endian values, then
            // the tag's data.
            Assert.Equal(new byte[] { 0x00, 0x07, 0x00, 0x0A }.Concat(Pattern(10, 9)), Data(replay.Write(new LLReadIFlashTagCommand(7))));
            // Writing a new tag is acknowledged with 0xAA, and the tag can be read afterwards.
            Assert.Equal(new byte[] { 0xAA }, Data(replay.Write(new LLWriteIFlashTagCommand(8, Pattern(6, 4)))));
            Assert.Equal(new byte[] { 0x00, 0x08, 0x00, 0x06 }.Concat(Pattern(6, 4)), Data(replay.Write(new LLReadIFlashTagCommand(8))));
            // GetTime cannot be answered from the files and throws SkipCommandException.
            Assert.Throws<SkipCommandException>(() => replay.Write(new LLCommand(LLCommandType.GetTime)));
            replay.Close();
        }

        [Fact]
        public void SDCardCommunicatorServesReadsAndToolId()
        {
            string image = Path.Combine(dir, "card.img");
            File.WriteAllBytes(image, Pattern(0x3000, 5));
            SDCardCommunicator card = new SDCardCommunicator();

            Assert.True(card.Open(image));
            // The ID reply ends with the current year minus 2000, so the expected bytes change
            // with the date.
            Assert.Equal(new byte[] { 0xFF, 0xAA, 0x40, 0x00, 0x06, 0x0C, 0x01, 0x00, (byte)(DateTime.Today.Year - 2000) }, card.Write(new LLCommand(LLCommandType.GetToolID)).Take(9));
            // An 8192-byte read at 0x1000 returns the image bytes from 0x1000 to 0x2FFF.
            Assert.Equal(Pattern(0x3000, 5).Skip(0x1000).Take(0x2000), Data(card.Write(new LLReadBytesCommand(LLCommandType.Read8192Bytes, 0x1000))));
            card.Close();
        }

        [Fact]
        public void FailedReplayReadsThrowInsteadOfReturningNull()
        {
            string image = Path.Combine(dir, "card.img");
            File.WriteAllBytes(image, Pattern(0x100, 5));
            SDCardCommunicator card = new SDCardCommunicator();
            FileCommunicator replay = new FileCommunicator();
            Assert.True(card.Open(image));
            Assert.True(replay.Open(new[] { Gzip("x-01-2105.bin", Pattern(0x100, 1)) }));
            card.Close();
            replay.Close();

            // After Close, reads and writes on both communicators throw CommunicationException.
            Assert.Throws<CommunicationException>(() => card.Write(new LLReadBytesCommand(LLCommandType.Read64Bytes, 0)));
            Assert.Throws<CommunicationException>(() => replay.Write(new LLReadBytesCommand(LLCommandType.Read64Bytes, 0)));
            Assert.Throws<CommunicationException>(() => replay.Write(new LLWriteBytesCommand(LLCommandType.Write64Bytes, 0, Pattern(64, 3))));
        }
    }
}
