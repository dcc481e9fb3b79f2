/*
 * Decodes a job header byte array into tool and firmware bytes, a start-time type, a start
 * date-time and a sample rate. parseHeader fills these properties in place, passing the date bytes
 * through a fixed 13-slot buffer to DateConversion.
 */
using System;
using SharedLibs;

namespace Mercury.Lib.HighLevel.Conversion.SRO
{
    public class SROJobDetails
    {
        public byte GaugeID { get; set; }
        public byte ToolID { get; set; }
        public byte FWY { get; set; }
        public byte FWW { get; set; }
        public StartTimeType TimeType { get; set; }

        public DateTime C1DateTime;

        public int CurrentSampleRate { get; set; }

        public void parseHeader(byte[] data)
        {

            ToolID = data[0];
            FWY = data[1];
            FWW = data[2];
            TimeType = (StartTimeType)data[3];
            byte totalDateBytes = data[4];
            byte noOfSampleBytes = data[5];
            int[] dateBytes = new int[13];

            for (int i = 0; i < 13; i++)
            {
                dateBytes[i] = 0;
            }

            // Only slots 5 to 12 are filled, from data[6] onward, capped by totalDateBytes and by
            // the array length; slots 0 to 4 and any slot past a short array stay zero.
            for (int i = 5; i < 5 + totalDateBytes && i < dateBytes.Length && 1 + i < data.Length; i++)
            {
                dateBytes[i] = Convert.ToInt32(data[1 + i]);
            }

            DateConversion dt = new DateConversion(dateBytes);
            // Offsets are added to C1DateTime's current value, which is year 1, month 1, day 1 at
            // midnight on a new instance, so subtracting one turns year 7, month 3, day 4 into
            // exactly that calendar position.
            C1DateTime = C1DateTime.AddYears((int)(dt.getYears() - 1));
            C1DateTime = C1DateTime.AddMonths((int)(dt.getMonths() - 1));
            C1DateTime = C1DateTime.AddDays((int)(dt.getDays() - 1));
            C1DateTime = C1DateTime.AddHours((int)dt.getHours());
            C1DateTime = C1DateTime.AddMinutes((int)dt.getMinutes());
            C1DateTime = C1DateTime.AddSeconds((int)dt.getSeconds());
            // The sample rate comes from the final two bytes, last byte passed first, wherever the
            // date bytes end.
            CurrentSampleRate = ByteUtilities.GetInt32FromByte(data[data.Length - 1], data[data.Length - 2]);
        }


    }
}
