/*
 * Shared base for sample replies. It gives pressure and temperature properties whose type the
 * subclass picks: int counts or float values.
 */
namespace Mercury.Lib.LowLevel.ZigBee.Events {

   public abstract class ZBGetSampleReceivedEventArgs<T> : ZBReceivedPacketEventArgs {
      #region Properties

      public T Pressure { get; protected set; }
      public T Temperature { get; protected set; }

      #endregion

      #region Public Constructors

      public ZBGetSampleReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
      }

      #endregion
   }
}
