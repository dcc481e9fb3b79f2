/*
 * Event data for a write-serial-number reply, holding only the sender addresses.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {
   public class ZBWriteSerialNumberReceivedEventArgs : ZBReceivedPacketEventArgs {

      #region Public Constructors

      public ZBWriteSerialNumberReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
      }

      #endregion
   }
}
