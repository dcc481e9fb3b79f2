/*
 * Event data for a write-memory reply that reads the two address bytes from payload bytes 1 and 2;
 * byte 0 is not read.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {
   public class ZBWriteMemoryReceivedEventArgs : ZBReceivedPacketEventArgs {
      #region Properties

      public byte MemoryAddress1 { get; protected set; }
      public byte MemoryAddress0 { get; protected set; }

      #endregion

      #region Public Constructors

      public ZBWriteMemoryReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
         try {
            // A payload under three bytes throws into the catch, and any address byte not yet read
            // stays 0.
            this.MemoryAddress1 = resp.ReceivedData[1];
            this.MemoryAddress0 = resp.ReceivedData[2];
         } catch {
         }
      }
      #endregion
   }
}
