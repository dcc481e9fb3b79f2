/*
 * Event data for an update-rate reply, holding only the sender addresses.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {
   public class ZBUpdateRateReceivedEventArgs : ZBReceivedPacketEventArgs {

      #region Public Constructors

      public ZBUpdateRateReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
      }

      #endregion
   }
}
