/*
 * Event data for a received packet that carries only the sender's addresses; it adds nothing to
 * the base packet arguments.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {
   public class ZBAlwaysOnModeReceivedEventArgs : ZBReceivedPacketEventArgs {

      #region Public Constructors

      public ZBAlwaysOnModeReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
      }

      #endregion
   } // public class ZBAlwaysOnModeReceivedEventArgs : ZBReceivedPacketEventArgs 
} // namespace Mercury.Lib.LowLevel.ZigBee.Events
