/*
 * Checks the SharedLibs byte, BCD, unit-conversion and big-endian helpers by calling their static
 * methods on fixed inputs and comparing the results with known values. No test holds state, so the
 * tests can run in any order.
 */
using System;
using SharedLibs;
using SharedLibs.Conversions;
using Xunit;

namespace Tests
{
    public class SharedLibsTests
    {
        [Fact]
        public void ByteUtilities_SplitsAndJoinsIntegers()
        {
            // These asserts show how positions are counted: they start at 1 from the low end, so 4
            // picks 0x12, the top byte of 0x12345678, and 1 picks 0x78. Position 5 falls outside
            // the four bytes and is expected to throw ArgumentException.
            Assert.Equal(0x12, ByteUtilities.GetSingleByteFromInt32(0x12345678, 4));
            Assert.Equal(0x78, ByteUtilities.GetSingleByteFromInt32(0x12345678, 1));
            Assert.Equal(0x123456, ByteUtilities.GetInt32FromByte(0x12, 0x34, 0x56));
            // The 24-bit value 0x800000 has its top bit set and is expected back sign-extended, as
            // the pattern 0xFF800000.
            Assert.Equal(0xFF800000u, ByteUtilities.Bit24ToInt32(new byte[] { 0x80, 0x00, 0x00 }));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, ByteUtilities.FlattenByteArray(new[] { new byte[] { 1, 2 }, new byte[] { 3, 4 } }));
            Assert.Throws<ArgumentException>(() => ByteUtilities.GetSingleByteFromInt32(1, 5));
        }

        [Fact]
        public void ByteUtilities_StringsStopAtUnprintableBytes()
        {
            // The count covers four bytes, but reading stops at the 0x00, so the trailing 0x43
            // never appears. The reverse conversion pads "AB" with zero bytes up to the requested
            // length of 4.
            Assert.Equal("AB", ByteUtilities.GetString(new byte[] { 0x41, 0x42, 0x00, 0x43 }, 0, 4));
            Assert.Equal(new byte[] { 0x41, 0x42, 0, 0 }, ByteUtilities.ConvertStringToByteArray("AB", 4));
            // Each byte pair becomes one ushort with its first byte as the high half, so {1, 2}
            // gives 0x0102.
            Assert.Equal(new ushort[] { 0x0102 }, ByteUtilities.convertBytesToUintArrayReverse(new byte[] { 1, 2 }));
            Assert.Equal(0x01000000, ByteUtilities.GetNumonyx4GAddress(64, 0, 0));
        }

        [Fact]
        public void BCDUtility_DateRoundTrips()
        {
            var date = new DateTime(2005, 12, 31);
            var bytes = BCDUtitlity.ToBCD(date);
            // The year 2005 is stored as the two values 20 and 5, followed by month and day.
            // getDate must rebuild the same DateTime from these four bytes.
            Assert.Equal(new byte[] { 20, 5, 12, 31 }, bytes);
            Assert.Equal(date, BCDUtitlity.getDate(bytes));
        }

        [Fact]
        public void UnitConverter_ConvertsPressureAndLooksUpFormats()
        {
            // Going from psia to psig takes off one standard atmosphere, so 100 − 14.6959488 =
            // 85.3040512, compared to six decimal places.
            Assert.Equal(85.3040512, UnitConverter.ConvertPressureUnit(100, PressureUnit.PSIA, PressureUnit.PSIG), 6);
            // The two-argument result is converted back from barg to psia, and the round trip must
            // give 100 again.
            Assert.Equal(100.0, UnitConverter.ConvertPressureUnit(UnitConverter.ConvertPressureUnit(100, PressureUnit.BARG), PressureUnit.BARG, PressureUnit.PSIA), 6);
            Assert.Equal("#0.000000", UnitConverter.GetPressureUnitFormat("barg"));
            // An unrecognised unit name falls back to the three-decimal format, and a null name
            // maps to PSIA.
            Assert.Equal("#0.000", UnitConverter.GetPressureUnitFormat("unknown"));
            Assert.Equal(PressureUnit.PSIA, UnitConverter.GetPressureUnit(null));
        }

        [Fact]
        public void UnitConverter_ConvertsOtherQuantities()
        {
            // With this overload, 100 becomes 212 in DEGF, which matches 100 × 9/5 + 32.
            Assert.Equal(212.0, UnitConverter.ConvertTemperatureUnit(100, TemperatureUnit.DEGF), 6);
            Assert.Equal(120.0, UnitConverter.ConvertElapsedTimeUnit(2, TimeUnit.HOUR, TimeUnit.MINUTE), 6);
            Assert.Equal(32.17417, UnitConverter.ConvertVibrationUnit(9.80665, VibrationUnit.MPS2, VibrationUnit.FTPS2), 5);
            Assert.Equal("kN", UnitConverter.GetTensionUnitAbbreviation(TensionUnit.kN));
            Assert.Equal(10, UnitConverter.TotalPressureUnits);
        }

        [Fact]
        public void BitConverterEx_ReadsBigEndian()
        {
            // The bytes 0x01 0x02 read big-endian give 1 × 256 + 2 = 258. 0x3F800000 is the IEEE
            // 754 single-precision pattern for 1.0. A length of 5 bytes cannot fit in 32 bits, so
            // OverflowException is expected.
            Assert.Equal(258u, BitConverterEx.ToUInt32(new byte[] { 0x01, 0x02 }, 0, 2));
            Assert.Equal(1.0f, BitConverterEx.ToSingle(new byte[] { 0x3F, 0x80, 0x00, 0x00 }, 0, 4));
            Assert.Throws<OverflowException>(() => BitConverterEx.ToUInt32(new byte[8], 0, 5));
        }
    }
}
