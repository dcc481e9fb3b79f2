/*
 * Holds one Intel HEX record and writes it as a text line: a colon, then the byte count, the
 * address high byte first, the type, the data bytes and the checksum, each as a two-digit
 * uppercase hex pair.
 */
using System;
using System.Linq;
using System.Text;

namespace Mercury.Lib.HighLevel.Calibration.IntelHexParser
{
  class Record
  {
    internal int Type { get; set; }

    internal int DataLength { get; set; }

    internal UInt16 Address { get; set; }

    internal byte[] Data { get; set; }

    internal byte Checksum {
      get {
        byte checksum = (byte)this.DataLength;
        checksum += (byte)this.Type;
        checksum += (byte)this.Address; // little endian
        checksum += (byte)((this.Address & 0xFF00) >> 8);
        for (int i = 0; i < DataLength; i++) {
          checksum += this.Data[i];
        }
        // Two's complement of the byte sum, so that all record bytes plus the checksum add up to
        // zero modulo 256; for example, a sum of 0x0E gives 0xF2.
        checksum = (byte) ((~checksum) +1);
        return checksum;
      }
    }

    public override string ToString() {
      string ihex; //':' + DataLength[2] + Address[4] + Type[2] + Data + Check Sum[2]
      byte[] addrBytes = BitConverter.GetBytes(Address);
      // GetBytes follows machine byte order, so on little-endian machines the bytes are reversed
      // to put the high address byte first, as the text form needs.
      if (BitConverter.IsLittleEndian) {
        Array.Reverse(addrBytes);
      }
      ihex = string.Format("{0}{1:X2}{2:X2}{3:X2}{4:X2}", ':', this.DataLength, addrBytes[0], addrBytes[1], this.Type);
      for (int i = 0; i < this.DataLength; i++) {
        ihex += string.Format("{0:X2}", this.Data[i]);
      }
      ihex += string.Format("{0:X2}", this.Checksum) ;
      return ihex;
    }

  }
}
