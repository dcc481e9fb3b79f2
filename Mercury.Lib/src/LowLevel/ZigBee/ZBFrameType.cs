/*
 * Byte codes for the kinds of frame, used for comparison with the first buffer byte that the frame
 * classes store as FrameType.
 */
namespace Mercury.Lib.LowLevel.ZigBee {

   public class ZBFrameType {
      public const byte AT_COMMAND = 0x08;
      public const byte AT_COMMAND_RESPONSE = 0x88;
      public const byte TRANSMIT_REQUEST = 0x10;
      public const byte NODE_IDENTIFIER_INDICATOR = 0x95;
      public const byte RECEIVE_PACKET = 0x90;
   }
}
