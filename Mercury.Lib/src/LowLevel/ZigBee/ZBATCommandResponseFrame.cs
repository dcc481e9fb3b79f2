/*
 * Parses an AT command response frame from a raw buffer. Byte 0 is the frame type, byte 1 the
 * frame ID, bytes 2-3 the two-character command, byte 4 the status, and any remaining bytes the
 * command data. The fields are checked against the buffer length in order. The first field that
 * does not fit throws ArgumentException with the buffer length, so the constructor returns no
 * object for a buffer under five bytes.
 */
using System;

namespace Mercury.Lib.LowLevel.ZigBee {

   public class ZBATCommandResponseFrame {

      #region Properties

      public byte FrameType { get; protected set; }
      public byte FrameID { get; protected set; }
      /// <summary>
      /// Each byte is cast straight to a char, so the bytes 0x41 0x42 give "AB".
      /// </summary>
      public string ATCommand { get; protected set; }
      /// <summary>
      /// Compare this with the constants in the nested Status class, where 0x00 means OK.
      /// </summary>
      public byte CommandStatus { get; protected set; }
      public byte[] CommandData { get; protected set; }

      #endregion

      public ZBATCommandResponseFrame(byte[] frameBuffer) {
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
         // Fill FrameId property, unless buffer is too small.
         // -------------------------------------------------------------
         if (frameBuffer.Length > 1)
            FrameID = frameBuffer[1];
         else
            throw new ArgumentException(string.Format(
               "Frame buffer (length = {0}) too small to get frame ID.",
               frameBuffer.Length));

         // -------------------------------------------------------------
         // Fill ATCommand property, unless buffer is too small.
         // -------------------------------------------------------------
         if (frameBuffer.Length > 3)
            ATCommand = string.Format("{0}{1}", (char)frameBuffer[2], (char)frameBuffer[3]);
         else
            throw new ArgumentException(string.Format(
               "Frame buffer (length = {0}) too small to get AT command.",
               frameBuffer.Length));

         // -------------------------------------------------------------
         // Fill CommandStatus property, unless buffer is too small.
         // -------------------------------------------------------------
         if (frameBuffer.Length > 4)
            CommandStatus = frameBuffer[4];
         else
            throw new ArgumentException(string.Format(
               "Frame buffer (length = {0}) too small to get command status.",
               frameBuffer.Length));

         // -------------------------------------------------------------
         // Fill CommandData property.
         // -------------------------------------------------------------
         int dataLength = frameBuffer.Length - 5;
         // A buffer of exactly five bytes has no data and leaves CommandData null rather than
         // empty. A seven-byte buffer gives two data bytes, taken from indexes 5 and 6.
         if (dataLength > 0) {
            CommandData = new byte[dataLength];
            for (int i = 5; i < frameBuffer.Length; i++)
               CommandData[i - 5] = frameBuffer[i];
         } else
            CommandData = null;
      }

      #region Subordinate Classes

      /// <summary>
      /// Named values for CommandStatus. The class holds only constants and an empty constructor.
      /// </summary>
      public class Status {
         public const byte OK = 0x00;
         public const byte ERROR = 0x01;
         public const byte INVALID_COMMAND = 0x02;
         public const byte INVALID_PARAMETER = 0x03;
         public const byte TX_FAILURE = 0x04;
         public Status() {
         }
      }

      #endregion

   } // public class ZBATCommandResponseFrame
} // namespace Mercury.Lib.LowLevel.ZigBee
