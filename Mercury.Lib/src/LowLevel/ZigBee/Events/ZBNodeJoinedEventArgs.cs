/*
 * Event data announcing a node by its 64-bit address, 16-bit address and identifier. It is built
 * either from raw values or from a parsed node identifier indicator frame.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {

   public class ZBNodeJoinedEventArgs : ZBReceivedPacketEventArgs {
      #region Properties

      public string NodeIdentifier { get; protected set; }

      #endregion

      #region Public Constructors

      public ZBNodeJoinedEventArgs(byte[] address64, byte[] address16, string nodeIdentifier)
         : base(address64, address16) {
         this.NodeIdentifier = nodeIdentifier;
      }

      /// <summary>
      /// All three values come from the frame, so the frame's parsing rules decide them; for
      /// example, a short buffer gives an empty identifier.
      /// </summary>
      public ZBNodeJoinedEventArgs(ZBNodeIdentifierIndicatorFrame resp)
         : base(resp.Address64, resp.Address16) {
         this.NodeIdentifier = resp.NodeIdentifier;
      }

      #endregion
   } // class ZBNodeJoinedEventArgs : ZBReceivedPacketEventArgs
}
