/*
 * Parses a received packet frame, the source most event argument classes read from. Byte 0 is the
 * frame type, bytes 1-8 the 64-bit address, bytes 9-10 the 16-bit address, byte 12 the command,
 * and bytes 13 onward the payload. Byte 11 is not read. The fields are filled in order, and the
 * first one that does not fit throws ArgumentException with the buffer length.
 */
using System;

namespace Mercury.Lib.LowLevel.ZigBee {

   public class ZBReceivePacketFrame {

      #region Properties

      public byte FrameType { get; protected set; }
      public byte[] Address64 { get; protected set; }
      public byte[] Address16 { get; protected set; }
      public byte ReceivedCommand { get; protected set; }
      /// <summary>
      /// This is null when the buffer has exactly 13 bytes. The event argument classes index it
      /// inside try blocks, so in that case their fields stay at their defaults.
      /// </summary>
      public byte[] ReceivedData { get; protected set; }

      #endregion

      public ZBReceivePacketFrame(byte[] frameBuffer) {
         // -------------------------------------------------------------
         // Buffer must not be null reference.
         // -------------------------------------------------------------
         if (frameBuffer == null)
            throw new ArgumentNullException("Frame buffer can't be null.");

         // -------------------------------------------------------------
         // Fill FrameType property, unless buffer is empty.
         // -------------------------------------------------------------
         if (frameBuffer.Length > 0)
            FrameType = frameBuffer[0];
         else
            throw new ArgumentException(string.Format(
               "Frame buffer (length = {0}) too small to get frame type.",
               frameBuffer.Length));

         // -------------------------------------------------------------
         // Fill Address64 property, unless buffer is too small.
         // -------------------------------------------------------------
         if (frameBuffer.Length > 8) {
            // A length above 8 ensures that bytes 1 through 8 exist for the copy.
            Address64 = new byte[8];
            Array.Copy(frameBuffer, 1, Address64, 0, 8);
         } else
            throw new ArgumentException(string.Format(
               "Frame buffer (length = {0}) too samll to get 64-bit address of sender.",
               frameBuffer.Length));

         // -------------------------------------------------------------
         // Fill Address16 property, unless buffer is too small.
         // -------------------------------------------------------------
         if (frameBuffer.Length > 10) {
            // A length above 10 ensures that bytes 9 and 10 exist for the copy.
            Address16 = new byte[2];
            Array.Copy(frameBuffer, 9, Address16, 0, 2);
         } else
            throw new ArgumentException(string.Format(
               "Frame buffer (length = {0}) too small to get 16-bit address of sender.",
               frameBuffer.Length));

         // -------------------------------------------------------------
         // FIll ReceivedCommand property, unless buffer is too small.
         // -------------------------------------------------------------
         if (frameBuffer.Length > 12)
            ReceivedCommand = frameBuffer[12];
         else
            throw new ArgumentException(string.Format(
               "FrameBuffer (length = {0}) too small to get received command.",
               frameBuffer.Length));

         // -------------------------------------------------------------
         // Fill ReceivedData Property, unless buffer is too small.
         // -------------------------------------------------------------
         if (frameBuffer.Length > 13) {
            // Example: a 20-byte buffer gives a 7-byte payload, copied from index 13.
            int length = frameBuffer.Length - 13;
            ReceivedData = new byte[length];
            Array.Copy(frameBuffer, 13, ReceivedData, 0, length);
         }
      }

   } // public class ZBReceivePacketFrame
} // namespace Mercury.Lib.LowLevel.ZigBee
