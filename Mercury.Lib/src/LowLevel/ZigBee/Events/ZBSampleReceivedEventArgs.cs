/*
 * Parses a multi-sample reply into ZBSampleData records. The payload is a count byte followed by
 * back-to-back records, and each record's length depends on its tool ID.
 */
using System;
using SharedLibs;

namespace Mercury.Lib.LowLevel.ZigBee.Events {

   public class ZBSampleReceivedEventArgs : ZBReceivedPacketEventArgs {
      #region Properties

      public ZBSampleData[] Samples { get; protected set; }

      #endregion

      #region Public Constructors

      public ZBSampleReceivedEventArgs(ZBReceivePacketFrame resp)
         : base(resp) {
         try {
            // The first payload byte fixes the array size. Fewer records than that leave null
            // slots; a record beyond that count throws into the catch, and the samples stored so
            // far are kept.
            this.Samples = new ZBSampleData[resp.ReceivedData[0]];
            byte[] val = new byte[4];

            // i walks the payload starting at the first record after the count byte; j is the next
            // free slot in Samples.
            int i = 1;
            int j = 0;
            while (i < resp.ReceivedData.Length) {
               ZBSampleData sample = new ZBSampleData();

               // Each record starts with a tool ID byte, then 10 serial number bytes (offsets
               // 1-10) and 12 label bytes (offsets 11-22).
               sample.ToolID = resp.ReceivedData[i];
               // Serial number is read from ten bytes after the tool ID, label from the twelve bytes
               // after the serial number.
               sample.SerialNumber = ByteUtilities.GetString(resp.ReceivedData, i + 1, 10);
               sample.Label = ByteUtilities.GetString(resp.ReceivedData, i + 11, 12);

               // A tool 0x08 record carries pressure and temperature and is 31 bytes long. A tool
               // 0x09 record carries only temperature and is 27 bytes long, so its pressure is set
               // to NaN.
               switch (sample.ToolID) {
                  case 0x08:
                     // The bytes are reversed so that BitConverter reads the
                     // most-significant-first float correctly on a little-endian machine; val is
                     // reused, and every decode overwrites all four of its bytes.
                     val[3] = resp.ReceivedData[i + 23];
                     val[2] = resp.ReceivedData[i + 24];
                     val[1] = resp.ReceivedData[i + 25];
                     val[0] = resp.ReceivedData[i + 26];
                     sample.Pressure = BitConverter.ToSingle(val, 0);

                     val[3] = resp.ReceivedData[i + 27];
                     val[2] = resp.ReceivedData[i + 28];
                     val[1] = resp.ReceivedData[i + 29];
                     val[0] = resp.ReceivedData[i + 30];
                     sample.Temperature = BitConverter.ToSingle(val, 0);

                     // Example: with a count of 2, a 0x08 record at i = 1 moves i to 32, and a
                     // 0x09 record there moves i to 59, which ends a 59-byte payload.
                     i += 31;
                     break;
                  case 0x09:
                     val[3] = resp.ReceivedData[i + 23];
                     val[2] = resp.ReceivedData[i + 24];
                     val[1] = resp.ReceivedData[i + 25];
                     val[0] = resp.ReceivedData[i + 26];
                     sample.Pressure = Single.NaN;
                     sample.Temperature = BitConverter.ToSingle(val, 0);

                     i += 27;
                     break;
                  default:
                     // An unknown tool ID ends parsing because its record length is unknown. The
                     // sample is still stored, holding only its ID, serial number and label.
                     i = resp.ReceivedData.Length;
                     break;
               }

               this.Samples[j++] = sample;
            }
         } catch {
         }
      }

      #endregion
   }
}
