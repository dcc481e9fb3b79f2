/*
 * Event data for a cyclic-sleep-mode reply, holding only the sender addresses.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {
   public class ZBCyclicSleepModeReceivedEventArgs : ZBReceivedPacketEventArgs {

      #region Public Constructors

      public ZBCyclicSleepModeReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
      }

      #endregion
   }
}
