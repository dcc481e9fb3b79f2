/*
 * Event data for a null-response reply, holding only the sender addresses.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {
   public class ZBNullResponseReceivedEventArgs : ZBReceivedPacketEventArgs {

      #region Public Constructors

      public ZBNullResponseReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
      }

      #endregion
   }
}
