/*
 * Event data for an update-PAN-ID-and-encryption-key reply, holding only the sender addresses.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {
   public class ZBUpdatePanIDEncryptionKeyReceivedEventArgs : ZBReceivedPacketEventArgs {

      #region Public Constructors

      public ZBUpdatePanIDEncryptionKeyReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
      }

      #endregion
   }
}
