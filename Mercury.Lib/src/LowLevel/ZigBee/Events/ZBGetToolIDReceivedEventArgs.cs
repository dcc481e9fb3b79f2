/*
 * Unpacks the tool identity and firmware fields of a reply payload, one byte each in a fixed
 * order.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {

   public class ZBGetToolIDReceivedEventArgs : ZBReceivedPacketEventArgs {
      #region Properties

      public byte ToolID { get; protected set; }
      public byte NumberOfMemories { get; protected set; }
      public byte MemoryType { get; protected set; }
      public int FirmwareYear { get; protected set; }
      public byte FirmwareWeek { get; protected set; }
      public byte SubToolID { get; protected set; }

      #endregion

      #region Public Constructors

      public ZBGetToolIDReceivedEventArgs(ZBReceivePacketFrame resp) : base(resp) {
         try {
            this.ToolID = resp.ReceivedData[0];
            this.NumberOfMemories = resp.ReceivedData[1];
            this.MemoryType = resp.ReceivedData[2];
            // The year is 2000 plus the fourth byte, so it can range from 2000 to 2255.
            this.FirmwareYear = 2000 + resp.ReceivedData[3];
            this.FirmwareWeek = resp.ReceivedData[4];
            // A five-byte payload has no sub-tool byte, so SubToolID gets 0xff. A payload under
            // five bytes throws into the catch, and the fields not yet read keep their defaults.
            this.SubToolID = resp.ReceivedData.Length > 5 ? resp.ReceivedData[5] : (byte)0xff;
         } catch {
         }
      }

      #endregion
   } // class ZBGetToolIDReceivedEventArgs : ZBReceivedPacketEventArgs
}
