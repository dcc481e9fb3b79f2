/*
 * Event data for a stop-continuous-sampling reply, holding only the sender addresses.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {
   public class ZBStopContinousSamplingReceivedEventArgs : ZBReceivedPacketEventArgs {

      #region Public Constructors

      public ZBStopContinousSamplingReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
      }

      #endregion
   }
}
