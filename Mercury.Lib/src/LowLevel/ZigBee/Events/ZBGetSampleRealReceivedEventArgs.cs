/*
 * Decodes floating-point pressure and temperature from a reply payload. Each value is four bytes,
 * most significant byte first.
 */
using System;

namespace Mercury.Lib.LowLevel.ZigBee.Events {

   public class ZBGetSampleRealReceivedEventArgs : ZBGetSampleReceivedEventArgs<float> {
      #region Public Constructors

      public ZBGetSampleRealReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
         try {
            byte[] val = new byte[4];
            // Exactly four bytes hold only a temperature. Otherwise bytes 0-3 are pressure and
            // bytes 4-7 temperature; a shorter payload throws inside the try and leaves any unread
            // value at zero.
            if (resp.ReceivedData.Length == 4) {
               // The bytes go into val in reverse so that BitConverter, which reads in the
               // machine's own byte order, decodes a most-significant-first value correctly on a
               // little-endian machine.
               val[3] = resp.ReceivedData[0];
               val[2] = resp.ReceivedData[1];
               val[1] = resp.ReceivedData[2];
               val[0] = resp.ReceivedData[3];
               this.Temperature = BitConverter.ToSingle(val, 0);
            } else {
               val[3] = resp.ReceivedData[0];
               val[2] = resp.ReceivedData[1];
               val[1] = resp.ReceivedData[2];
               val[0] = resp.ReceivedData[3];
               this.Pressure = BitConverter.ToSingle(val, 0);

               // The same buffer is reused, and all four bytes are overwritten before each decode.
               val[3] = resp.ReceivedData[4];
               val[2] = resp.ReceivedData[5];
               val[1] = resp.ReceivedData[6];
               val[0] = resp.ReceivedData[7];
               this.Temperature = BitConverter.ToSingle(val, 0);
            }
         } catch {
         }
      }
      #endregion
   }
}
