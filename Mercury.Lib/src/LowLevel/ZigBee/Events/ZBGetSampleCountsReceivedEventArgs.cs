/*
 * Decodes integer pressure and temperature counts from a reply payload. Each count is three bytes,
 * most significant byte first.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {
   public class ZBGetSampleCountsReceivedEventArgs : ZBGetSampleReceivedEventArgs<int> {
      #region Public Constructors

      public ZBGetSampleCountsReceivedEventArgs(ZBReceivePacketFrame resp) : base(resp) {
         try {
            // A payload of four bytes or fewer holds only a temperature. A longer one holds
            // pressure in bytes 0-2 and temperature in bytes 3-5; for example, 01 02 03 gives
            // 65536 + 512 + 3 = 66051.
            if (resp.ReceivedData.Length <= 4) {
               this.Temperature = resp.ReceivedData[0] * 65536 + resp.ReceivedData[1] * 256 +
                  resp.ReceivedData[2];
            } else {
               this.Pressure = resp.ReceivedData[0] * 65536 + resp.ReceivedData[1] * 256 +
                  resp.ReceivedData[2];
               this.Temperature = resp.ReceivedData[3] * 65536 + resp.ReceivedData[4] * 256 +
                  resp.ReceivedData[5];
            }
         } catch {
         }
      }
      #endregion
   }
}
