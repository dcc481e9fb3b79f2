/*
 * Event data for an update-PAN-ID reply, holding only the sender addresses.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {
   public class ZBUpdatePanIDReceivedEventArgs : ZBReceivedPacketEventArgs {

      #region Public Constructors

      public ZBUpdatePanIDReceivedEventArgs(ZBReceivePacketFrame resp) : base(resp) {
      }

      #endregion
   }
}
