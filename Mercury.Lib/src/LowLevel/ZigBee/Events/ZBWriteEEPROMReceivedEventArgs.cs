/*
 * Event data for a write-EEPROM reply that exposes the first payload byte as the starting address;
 * an empty or null payload leaves it 0.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {
   public class ZBWriteEEPROMReceivedEventArgs : ZBReceivedPacketEventArgs {
      #region Properties

      public byte StartingAddress { get; protected set; }

      #endregion

      #region Public Constructors

      public ZBWriteEEPROMReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
         try {
            this.StartingAddress = resp.ReceivedData[0];
         } catch {
         }
      }

      #endregion
   }
}
