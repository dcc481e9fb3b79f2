/*
 * Keeps a 13-byte raw clock record and reads or writes its time fields as packed BCD, with the
 * tens digit in the high nibble and the units in the low nibble. Seconds sit in byte 5, minutes in
 * 6, hours in 7, day in 9, month in 10 and the year's last two digits in 11. Bit 7 of byte 10 also
 * carries a century flag that setYears writes and getYears reads. Each getter masks off unused
 * high bits before decoding, and each setter packs a value back into its byte.
 */
namespace Mercury.Lib
{
    using System;

    public class DateConversion
    {
        /// <summary>
        /// Only indices 5 to 11 are read or written by the accessors; the other bytes are just
        /// carried along.
        /// </summary>
        private byte[] rawByte = new byte[13];

        public DateConversion(byte[] rawData)
        {
            // Copies only bytes 0 to 11, so byte 12 stays zero; rawData must hold at least 12
            // elements.
            for (int i = 0; i < 12; i++)
            {
                rawByte[i] = rawData[i];
            }
        }

        public DateConversion(int[] rawData)
        {
            // Needs 13 elements, and Convert.ToByte throws OverflowException for any value outside
            // 0 to 255.
            for (int i = 0; i < 13; i++)
            {
                rawByte[i] = Convert.ToByte(rawData[i]);
            }
        }

        public DateConversion()
        {
            for (int i = 0; i < 13; i++)
            {
                rawByte[i] = 0;
            }
        }

        public uint getSeconds()
        {
            byte Sl;
            byte Sh;
            Sl = Convert.ToByte(rawByte[5] & 0x0F);
            // The 0x07 mask keeps three tens bits, so 0x45 reads as 45 and the top bit is ignored.
            Sh = Convert.ToByte((rawByte[5] >> 4) & 0x07);
            return Convert.ToUInt32(Sh) * 10 + Convert.ToUInt32(Sl);
        }

        public void setSeconds(uint seconds)
        {
            byte Sl;
            byte Sh;
            // Values from 0 to 99 pack exactly, so 37 becomes 0x37; the whole byte is overwritten.
            Sl = (byte)(seconds % 10);
            Sh = (byte)(seconds / 10);
            rawByte[5] = (byte)((Sh << 4) | Sl);
        }

        public uint getMinutes()
        {
            byte Ml;
            byte Mh;
            Ml = Convert.ToByte(rawByte[6] & 0x0f);
            Mh = Convert.ToByte((rawByte[6] >> 4) & 0x07);
            return Convert.ToUInt32(Mh) * 10 + Convert.ToUInt32(Ml);
        }

        public void setMinutes(uint minutes)
        {
            byte Ml;
            byte Mh;
            Ml = (byte)(minutes % 10);
            Mh = (byte)(minutes / 10);
            rawByte[6] = (byte)((Mh << 4) | Ml);
        }

        public uint getHours()
        {
            byte Hl;
            byte Hh;
            uint h = 0;
            Hl = Convert.ToByte(rawByte[7] & 0x0f);
            Hh = Convert.ToByte((rawByte[7] >> 4) & 0x03);

            // The two hour-tens bits are not plain BCD: patterns 1 and 2 both mean ten and pattern
            // 3 means twenty, so 0x33 reads as 23.
            switch (Hh)
            {
                case 0:
                    h = 0;
                    break;
                case 1:
                    h = 1;
                    break;
                case 2:
                    h = 1;
                    break;
                case 3:
                    h = 2;
                    break;
            }

            return Convert.ToUInt32(Hl) + h * 10;

        }

        public void setHours(uint hours)
        {
            byte Hl;
            byte Hh;
            Hl = (byte)(hours % 10);
            // Twenty and above are written as pattern 3, which getHours reads as twenty, so 23 is
            // stored as 0x33 and reads back as 23.
            if (hours / 10 == 0)
            {
                Hh = 0;
            }
            else if (hours / 10 == 1)
            {
                Hh = 1;
            }
            else
            {
                Hh = 3;
            }

            rawByte[7] = (byte)((Hh << 4) | Hl);
        }

        public uint getDays()
        {
            byte Dl;
            byte Dh;
            Dl = Convert.ToByte(rawByte[9] & 0x0f);
            Dh = Convert.ToByte((rawByte[9] >> 4) & 0x03);
            return Convert.ToUInt32(Dh) * 10 + Convert.ToUInt32(Dl);
        }

        public void setDays(uint days)
        {
            byte Dl;
            byte Dh;
            Dl = (byte)(days % 10);
            Dh = (byte)(days / 10);
            rawByte[9] = (byte)((Dh << 4) | Dl);
        }

        public uint getMonths()
        {
            byte Mol;
            byte Moh;
            Mol = Convert.ToByte(rawByte[10] & 0x0F);
            // Only one tens bit is kept, so the century flag in bit 7 does not change the month.
            Moh = Convert.ToByte((rawByte[10] >> 4) & 0x01);
            return Convert.ToUInt32(Moh) * 10 + Convert.ToUInt32(Mol);
        }

        public void setMonths(uint months)
        {
            byte Mol;
            byte Moh;
            Mol = (byte)(months % 10);
            Moh = (byte)(months / 10);
            // This overwrites bit 7 too, which clears any century flag, so call setMonths before
            // setYears for years from 2100.
            rawByte[10] = (byte)((Moh << 4) | Mol);
        }

        public uint getYears()
        {
            byte Yl;
            byte Yh;
            byte Mo3;
            Yl = Convert.ToByte(rawByte[11] & 0x0F);
            Yh = Convert.ToByte((rawByte[11] >> 4) & 0x0F);
            // The century bit is bit 7 of byte 10, the month byte, where setYears puts it.
            Mo3 = Convert.ToByte((rawByte[10] >> 7) & 0x01);
            // 0x24 decodes as 2024, or 2124 with the century bit set.
            return Convert.ToUInt32(Yh) * 10 + Convert.ToUInt32(Yl) + 2000 + Convert.ToUInt32(Mo3) * 100;
        }

        public void setYears(uint years)
        {
            byte Yl;
            byte Yh;
            // A year below 2100 leaves bit 7 as it was rather than clearing it.
            if (years >= 2100)
            {
                rawByte[10] |= 0x80;
            }

            Yl = (byte)(years % 10);
            // Only the last two digits are kept, so 2124 stores 0x24 with the century flag set.
            Yh = (byte)((years % 100) / 10);
            rawByte[11] = (byte)((Yh << 4) | Yl);
        }

        public byte getTimeByte(int index)
        {
            // Indices outside 5 to 11 return 0 instead of throwing.
            return (index >= 5) && (index <= 11) ? rawByte[index] : (byte)0;
        }
    }
}
