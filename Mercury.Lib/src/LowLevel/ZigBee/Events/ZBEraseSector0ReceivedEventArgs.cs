/*
 * Event data for an erase-sector-0 reply, holding only the sender addresses.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {
   public class ZBEraseSector0ReceivedEventArgs : ZBReceivedPacketEventArgs {

      #region Public Constructors

      public ZBEraseSector0ReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
      }

      #endregion
   }
}
