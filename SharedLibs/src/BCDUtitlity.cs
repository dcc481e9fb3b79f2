/*
 * Converts a date to and from four bytes that hold the century, the two-digit year, the month and
 * the day, each as a plain binary value; getDate reverses ToBCD, and the time of day is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharedLibs
{
    public class BCDUtitlity
    {
        public static byte[] ToBCD(DateTime d)
        {
            List<byte> buffer = new List<byte>();
            string year = d.ToString("yyyy");
            string century = year.Substring(0, 2);
            string twoDigitYear = year.Substring(2, 2);
            buffer.Add(byte.Parse(century));
            buffer.Add(byte.Parse(twoDigitYear));
            buffer.Add((byte)d.Month);
            buffer.Add((byte)d.Day);

            return buffer.ToArray();
        }

        public static DateTime getDate(byte[] buffer)
        {
            // Century and two-digit year, so 20 and 5 give 2005.
            int year = buffer[0] * 100 + buffer[1];
            int months = buffer[2];
            int days = buffer[3];
            // Throws ArgumentOutOfRangeException when the bytes don't form a real date, such as
            // month 0.
            return new DateTime(year, months, days);
        }
    }
}
