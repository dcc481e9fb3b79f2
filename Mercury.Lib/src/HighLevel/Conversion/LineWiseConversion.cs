/*
 * Creates default channel lists and picks a reader for a recording stream. It rewinds the stream
 * and tries the format marked by four 0x55 bytes first, then falls back to
 * OriginalLineWiseBox.Scan when that returns null; a null stream yields null.
 */
using Microsoft.Win32.SafeHandles;
using System.Collections.Generic;
using System.IO;

namespace Mercury.Lib.HighLevel.Conversion
{
    public partial class LineWise
    {
        public LineWise()
        { }
        //
        public static List<Channel> CreateDepthSpeedChannels()
        {
            return Channel.Create(new List<UnitType>
            {
                UnitType.Depth,
                UnitType.Speed
            });
        }
        #region Scan
        public static IInfo Scan(Stream inputStream,
            Units units, List<Channel> channels = null)
        {
            IInfo lw = null;
            if (inputStream != null)
            {
                inputStream.Seek(0, SeekOrigin.Begin);
                lw = Pmr.Scan(inputStream, units, channels);
                if (lw == null)
                { lw = OriginalLineWiseBox.Scan(inputStream, units, channels); }
            }
            return lw;
        }
        #endregion
    }
}
