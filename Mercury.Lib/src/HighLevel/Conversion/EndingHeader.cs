/*
 * Decodes a fixed 14-byte record into start and end times. Each time is built from a whole-second
 * count, a half-second byte and a 16-bit timer value. The constructor parses the bytes and calls
 * GetTimeDecimals once for the start fields and once for the end fields, so the tool ID passed in
 * decides how the fraction is formed.
 */
using System;
using System.Text;

namespace Mercury.Lib.HighLevel.Conversion
{
	public class EndingHeader
	{
		public static readonly bool OUTPUT_TIME_DIFFERENCE = false;
		public const double DIVISOR = 3686400.0;
		public int StartTime;
		public byte StartHalfSecondCount;
		public int StartTimer1;
		public int EndTime;
		public byte EndHalfSecondCount;
		public int EndTimer1;

		public double CalcStartTime;
		public double CalcEndTime;

        /// <summary>
        /// Returns the fraction to add to a whole-second count. Only tool IDs 21 and 18 are
        /// handled, and any other ID yields 0.0. For 21, each unit of nRollOver adds half a second
        /// and the timer counts from 0x1F00, so nRollOver 3 with tmr1 0x1F00 gives 1.5. For 18,
        /// only bit 5 of nRollOver counts, and tmr1/57600 adds half-seconds, so bit 5 set with tmr1
        /// 28800 gives 0.75.
        /// </summary>
        public static double GetTimeDecimals(byte nRollOver, int tmr1, byte toolID)
        {
            double dTimeDecimal = 0.0;
			byte bit5 = 0x20;
            if (toolID == 21)
            {
                dTimeDecimal += (nRollOver / 2.0);
                dTimeDecimal += ((32.0 * (tmr1 - 0x1F00)) / DIVISOR);
            }
            else if (toolID == 18)
            {
				if ((nRollOver & bit5) == bit5)
				{
					dTimeDecimal += 0.5;
				}
				dTimeDecimal += ((tmr1 / 57600.0) * .5);
            }
			return dTimeDecimal;
        }

        /// <summary>
        /// Fields are read big-endian. Bytes 0-3, 4 and 5-6 hold the start fields, and 7-10, 11 and
        /// 12-13 hold the end fields. Any length other than 14 is rejected before parsing.
        /// </summary>
        public EndingHeader(byte[] buffer, byte toolID)
        {
            if (null == buffer)
                throw new ArgumentNullException();

            if (buffer.Length != 14)
                throw new ArgumentException();

            
            StartTime = buffer[0] << 24 |
                        buffer[1] << 16 |
                        buffer[2] << 8 |
                        buffer[3];
            StartHalfSecondCount = buffer[4];
            StartTimer1 = buffer[5] << 8 |
                          buffer[6];

            EndTime = buffer[7] << 24 |
                      buffer[8] << 16 |
                      buffer[9] << 8 |
                      buffer[10];
            EndHalfSecondCount = buffer[11];
            EndTimer1 = buffer[12] << 8 |
                        buffer[13];

            CalcStartTime = StartTime + GetTimeDecimals(StartHalfSecondCount,
                                                        StartTimer1,
                                                        toolID);

            CalcEndTime = EndTime + GetTimeDecimals(EndHalfSecondCount,
                                                        EndTimer1,
                                                        toolID);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // OUTPUT_TIME_DIFFERENCE is a static readonly false, so the raw field listing is what
            // prints. The other form prints end, start and their difference on one line.
            if (EndingHeader.OUTPUT_TIME_DIFFERENCE)
            {
                sb.AppendFormat(">> {0:0.000000} - {1:0.000000} = {2:0.000000}", CalcEndTime, CalcStartTime, (CalcEndTime - CalcStartTime));
            }
            else
            {
                sb.AppendFormat("  - Start Time             : {0}\r\n",
                                StartTime);
                sb.AppendFormat("  - End Time               : {0}\r\n",
                                EndTime);

                sb.AppendFormat("  - Start Half Second Count: {0}\r\n",
                                StartHalfSecondCount);
                sb.AppendFormat("  - End Half Second Count  : {0}\r\n",
                                EndHalfSecondCount);

                // Each timer is printed as four hex digits and in decimal, and the last line has
                // no trailing line break.
                sb.AppendFormat("  - Start Timer 1          : {0:X4}, {1}\r\n",
                                StartTimer1, StartTimer1);
                sb.AppendFormat("  - End Timer 1            : {0:X4}, {1}",
                                EndTimer1, EndTimer1);
            }
            return sb.ToString();
        }
    }
}
