/*
 * Turns a whole reply payload into a serial number string through ByteUtilities.GetString.
 */
using SharedLibs;

namespace Mercury.Lib.LowLevel.ZigBee.Events {
   public class ZBReadSerialNumberReceivedEventArgs : ZBReceivedPacketEventArgs {
      #region Properties

      public string SerialNumber { get; protected set; }

      #endregion

      #region Public Constructors

      public ZBReadSerialNumberReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
         try {
            // A null ReceivedData, which a 13-byte frame produces, throws here and leaves
            // SerialNumber null.
            this.SerialNumber = ByteUtilities.GetString(resp.ReceivedData, 0, resp.ReceivedData.Length);
         } catch {
         }
      }

      #endregion
   }
}
