/*
 * Reads a memory block reply. Payload byte 0 is skipped, bytes 1 and 2 give the two address bytes,
 * and bytes 3 to 130 are copied as 128 data bytes.
 */
using System;

namespace Mercury.Lib.LowLevel.ZigBee.Events {

   public class ZBReadMemoryReceivedEventArgs : ZBReceivedPacketEventArgs {
      #region Properties

      public byte MemoryAddress1 { get; protected set; }
      public byte MemoryAddress0 { get; protected set; }
      public byte[] MemoryBytes { get; protected set; }

      #endregion

      #region Public Constructors

      public ZBReadMemoryReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
         try {
            this.MemoryAddress1 = resp.ReceivedData[1];
            this.MemoryAddress0 = resp.ReceivedData[2];
            // The array is allocated before the copy, so a payload under 131 bytes still leaves a
            // 128-byte array when the copy throws.
            this.MemoryBytes = new byte[128];
            Array.Copy(resp.ReceivedData, 3, this.MemoryBytes, 0, 128);
         } catch {
         }
      }
      #endregion
   }
}
