/*
 * Reads an EEPROM block reply: the first payload byte is the starting address, and the next 128
 * bytes are the data.
 */
using System;

namespace Mercury.Lib.LowLevel.ZigBee.Events {

   public class ZBReadEEPROMReceivedEventArgs : ZBReceivedPacketEventArgs {
      #region Properties

      public byte StartingAddress { get; protected set; }
      public byte[] EEPROMBytes { get; protected set; }

      #endregion

      #region Public Constructors

      public ZBReadEEPROMReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
         try {
            this.StartingAddress = resp.ReceivedData[0];
            // The array is allocated before the copy, so a payload under 129 bytes throws into the
            // catch but still leaves a 128-byte array rather than null.
            this.EEPROMBytes = new byte[128];
            Array.Copy(resp.ReceivedData, 1, this.EEPROMBytes, 0, 128);
         } catch {
         }
      }

      #endregion
   }
}
