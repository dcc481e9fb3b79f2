/*
 * Event data for an update-encryption-key reply, holding only the sender addresses.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {
   public class ZBUpdateEncryptionKeyReceivedEventArgs : ZBReceivedPacketEventArgs {

      #region Public Constructors

      public ZBUpdateEncryptionKeyReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
      }

      #endregion
   }
}
