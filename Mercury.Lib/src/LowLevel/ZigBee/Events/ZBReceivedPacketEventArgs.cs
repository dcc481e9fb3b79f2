/*
 * Base event data for received frames. It holds the sender's 64-bit and 16-bit addresses, which
 * each derived event class inherits.
 */
using System;

namespace Mercury.Lib.LowLevel.ZigBee.Events {

   public class ZBReceivedPacketEventArgs : EventArgs {
      #region Properties

      public byte[] Address64 { get; protected set; }
      public byte[] Address16 { get; protected set; }

      #endregion

      #region Public Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="ZBReceivedPacketEventArgs" /> class.
      /// </summary>
      public ZBReceivedPacketEventArgs(ZBReceivePacketFrame resp) {
         // Stores the frame's own arrays, not copies, so a change to either array is seen by both.
         // A null frame throws here.
         this.Address64 = resp.Address64;
         this.Address16 = resp.Address16;
      }

      public ZBReceivedPacketEventArgs(byte[] address64, byte[] address16) {
         this.Address64 = address64;
         this.Address16 = address16;
      }
      #endregion
   }
}
