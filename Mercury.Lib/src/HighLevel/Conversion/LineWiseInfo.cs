/*
 * Holds the value types and codes the LineWise readers share: encoder and alarm settings read from
 * a file header, two explicit-layout unions that reinterpret raw bytes as numbers, the packet-type
 * codes found in each packet's first byte, and volume and flow-rate unit choices.
 */
using System.Runtime.InteropServices;

namespace Mercury.Lib.HighLevel.Conversion
{
    public partial class LineWise
    {
        public struct EncoderInfo
        {
            public float ZeroDepth;
            public float WheelCircumference;
            public float Pulses;
            public float Preset;
            public float WearFactor;
            public byte DirectionFlag;
        }
        public struct AlarmInfo
        {
            public float Depth1;
            public float Depth2;
            public float Depth3;
        }

        /// <summary>
        /// Every member starts at offset 0 or overlaps it, so writing Byte0 to Byte3 and then
        /// reading Float0, Int0 or UInt0 reinterprets the same four bytes. On a little-endian host
        /// Byte0 is the least significant byte.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct IntegerFloatUnion
        {
            [FieldOffset(0)]
            public byte Byte0;
            [FieldOffset(1)]
            public byte Byte1;
            [FieldOffset(2)]
            public byte Byte2;
            [FieldOffset(3)]
            public byte Byte3;
            [FieldOffset(0)]
            public int Int0;
            [FieldOffset(0)]
            public uint UInt0;
            [FieldOffset(0)]
            public float Float0;
        }
        /// <summary>
        /// Eight-byte version of the same overlay, letting eight bytes be read back as long, ulong
        /// or double.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct LongDoubleUnion
        {
            [FieldOffset(0)]
            public byte Byte0;
            [FieldOffset(1)]
            public byte Byte1;
            [FieldOffset(2)]
            public byte Byte2;
            [FieldOffset(3)]
            public byte Byte3;
            [FieldOffset(4)]
            public byte Byte4;
            [FieldOffset(5)]
            public byte Byte5;
            [FieldOffset(6)]
            public byte Byte6;
            [FieldOffset(7)]
            public byte Byte7;
            [FieldOffset(0)]
            public long Long0;
            [FieldOffset(0)]
            public ulong ULong0;
            [FieldOffset(0)]
            public double Double0;
        }

        /// <summary>
        /// Matched against the first byte of each packet. The reader ends the current sector on
        /// EndOfPackets or EndOfBlock and treats codes it does not name as Unknown Event.
        /// </summary>
        public enum PacketType : byte
        {
            Unknown = 0,
            Depth = 0x01,
            PowerGlitch = 0x02,

            DepthAlarmChange = 0x03,
            DepthAlarm = 0x04,
            TensionAlarm = 0x05,
            TopEndDepthAlarm = 0x06,
            SpeedAlarm = 0x07,

            TimeChange = 0x08,
            AnalogCalibration = 0x09,
            DepthChange = 0x0A,
            TimeVerify = 0x0B,
            SlipsChange = 0x0C,
            PulsesChange = 0x0D,

            EndOfPackets = 0x0F,
            EndOfBlock = 0xFF
        }
        public enum VolumeUnit
        {
            L = 0,
            USG = 1
        }
        public enum FlowRateUnit
        {
            PerSecond = 0,
            PerMinute = 1,
            PerHour = 2
        }
    }
}
