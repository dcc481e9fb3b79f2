/*
 * Parses a node identifier indicator frame. Byte 0 is the frame type, bytes 1-8 the 64-bit sender
 * address and bytes 9-10 the 16-bit address; from byte 22 on comes a zero-terminated identifier.
 * Bytes 11 to 21 are not read. Missing address bytes throw ArgumentException with the buffer
 * length, while a short identifier area only produces an empty string.
 */
using System;

namespace Mercury.Lib.LowLevel.ZigBee {

   public class ZBNodeIdentifierIndicatorFrame {

      #region Properties

      public byte FrameType { get; protected set; }
      public byte[] Address64 { get; protected set; }
      public byte[] Address16 { get; protected set; }
      public string NodeIdentifier { get; protected set; }

      #endregion

      public ZBNodeIdentifierIndicatorFrame(byte[] frameBuffer) {
         // -------------------------------------------------------------
         // Buffer must not be a null reference. 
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
               "Frame buffer (length = {0}) too small to get 64-bit address of sender.",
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
         // Fill NodeIdentifier property, unless buffer is too small.
         // -------------------------------------------------------------
         NodeIdentifier = string.Empty;
         // A buffer of 22 bytes or fewer skips the loop, so the identifier is an empty string
         // rather than null.
         if (frameBuffer.Length > 22) {
            for (int i = 22; i < frameBuffer.Length; i++) {
               // Reading stops at the first zero byte or at the end of the buffer, and each byte
               // becomes one char; for example, 41 42 00 43 gives "AB".
               if (frameBuffer[i] == 0x00)
                  break;
               else
                  NodeIdentifier += ((char)frameBuffer[i]).ToString();
            }
         }
      }

   } // public class ZBNodeIdentifierIndicatorFrame
} // namespace Mercury.Lib.LowLevel.ZigBee
