/*
 * Event data that pairs a LibException with the sender addresses of a received packet, or with
 * null addresses when there is no packet.
 */
using System;

namespace Mercury.Lib.LowLevel.ZigBee.Events {

   public class ZBErrorReceivedEventArgs : ZBReceivedPacketEventArgs {
      #region Properties

      /// <summary>
      /// Gets the exception this event was triggered with.
      /// </summary>
      public LibException Exception { get; protected set; }
      #endregion

      #region Public Constructors

      public ZBErrorReceivedEventArgs(ZBReceivePacketFrame resp, LibException e)
         : base(resp) {
         this.Exception = e;
      }

      public ZBErrorReceivedEventArgs(LibException e)
         : base(null, null) {
         this.Exception = e;
      }

      #endregion
   }
}
