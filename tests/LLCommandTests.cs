/*
 * Checks the byte layout of low-level command frames and the three checksum calculators against
 * worked values.
 */
using System.Linq;
using Mercury.Lib.LowLevel.Command;
using Mercury.Lib.LowLevel.Command.ZigBee;
using Xunit;

namespace Tests
{
    public class LLCommandTests
    {
        [Fact]
        public void FramesCarryPreambleLengthPayloadAndXorChecksum()
        {
            // Preamble AA AA AA 55, command 0x40, two-byte length 0x0001, one payload byte, then
            // 0x55^0x40^0x00^0x01^0xFA = 0xEE.
            Assert.Equal(new byte[] { 0xAA, 0xAA, 0xAA, 0x55, 0x40, 0x00, 0x01, 0xFA, 0xEE }, new LLCommand(LLCommandType.GetToolID).CommandBuffer);
            Assert.Equal(new byte[] { 0xAA, 0xAA, 0xAA, 0x55, 0x01, 0x00, 0x03, 0x12, 0x34, 0x56, 0x55 ^ 0x01 ^ 0x03 ^ 0x12 ^ 0x34 ^ 0x56 },
                new LLReadBytesCommand(LLCommandType.Read64Bytes, 0x123456).CommandBuffer);
            byte[] write = new LLWriteEEPROM32BytesCommand(0x0120, Enumerable.Repeat((byte)0x0F, 32).ToArray()).CommandBuffer;
            // Command 0x13, length 0x0022 (34: a two-byte address plus 32 data bytes), then
            // address 0x0120 big-endian.
            Assert.Equal(new byte[] { 0x13, 0x00, 0x22, 0x01, 0x20 }, write.Skip(4).Take(5));
            Assert.Equal(write.Skip(3).Take(write.Length - 4).Aggregate((a, b) => (byte)(a ^ b)), write[write.Length - 1]);
        }

        [Theory]
        [InlineData(new byte[] { 0, 0, 0, 0x55, 0x40, 0x00, 0x01, 0xFA, 0x77 }, 0xEEu)]
        [InlineData(new byte[] { 0xAA, 0xAA }, 0u)]
        public void XorChecksumCoversByteThreeToTheSecondLast(byte[] frame, uint expected)
        {
            // The first three bytes and the last are left out: zeros in the preamble and a wrong
            // last byte still give 0xEE, and a two-byte frame gives 0.
            Assert.Equal(expected, new XORedCRC8Calculator().Calculate(frame));
        }

        [Theory]
        [InlineData("123456789", 0x31C3)]
        [InlineData("", 0x0000)]
        public void Crc16CcittZeroMatchesXmodem(string text, int expected)
        {
            Assert.Equal((uint)expected, new CRC16CCITZeroCalculator().Calculate(System.Text.Encoding.ASCII.GetBytes(text)));
        }

        [Fact]
        public void ZigBeeChecksumIs255MinusTheWrappedSum()
        {
            // The start byte and both length bytes are skipped: 0x08+0x52+0xFF+0x00 = 0x159 wraps
            // to 0x59, and 0xFF−0x59 = 0xA6.
            Assert.Equal(0xA6u, new ZBCRCCalculator().Calculate(new byte[] { 0x7E, 0x00, 0x04, 0x08, 0x52, 0xFF, 0x00 }));
        }

        [Theory]
        [InlineData(LLCommandType.GetToolID, true)]
        [InlineData(LLCommandType.TestingInterface, false)]
        public void IsCommandSupportedKnowsTheCommandCodes(byte command, bool supported)
        {
            Assert.Equal(supported, LLCommandType.IsCommandSupported(command));
        }
    }
}
