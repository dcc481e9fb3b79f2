/*
 * Event data for a bootload reply that reads a success flag from the first payload byte, on top of
 * the sender addresses.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {

   public class ZBBootloadReceivedEventArgs : ZBReceivedPacketEventArgs {
      #region Properties

      public bool BootloadSuccessFlag { get; protected set; }

      #endregion

      #region Public Constructors

      public ZBBootloadReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
         try {
            // Only a first byte of 0x01 sets the flag. A null or empty payload throws here and is
            // caught, leaving the flag false.
            if (resp.ReceivedData[0] == 0x01)
               this.BootloadSuccessFlag = true;
            else
               this.BootloadSuccessFlag = false;
         } catch {
         }
      }

      #endregion
   }
}
