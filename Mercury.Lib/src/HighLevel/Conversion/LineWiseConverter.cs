/*
 * Converts a logged LineWise data file into delimited text. The output starts with a header block
 * giving the tool serial number, start date and start time, then a row of column names and a row
 * of unit labels. The records follow, written by a caller-supplied writeRecord callback as
 * IInfo.Process reads them. Static Scan parses files ahead of time and caches each result in a
 * shared list, and static Convert later picks a cached result by index. Each static entry point
 * builds a fresh instance, calls Setup, sets SerialNumber and then runs a private convert path.
 */
using Mercury.Lib.LowLevel;
using SharedLibs.Conversions;
using System;
using System.Collections.Generic;
using System.IO;
using UnitConverter = SharedLibs.Conversions.UnitConverter;

namespace Mercury.Lib.HighLevel.Conversion
{
    public class LineWiseConverter
    {
        /// <summary>
        /// Only DepthSpeed changes behaviour in this class: it makes scans use the list from
        /// LineWise.CreateDepthSpeedChannels, while All passes no channel list.
        /// </summary>
        public enum PmrChannels
        {
            All = 0,
            DepthSpeed = 3
        }

        /// <summary>
        /// Shared by every caller; Scan appends to it and static Convert reads it by position, so
        /// an index refers to the order of Scan calls since the last ClearInfo.
        /// </summary>
        private static List<LineWise.IInfo> _linewiseInfo = new List<LineWise.IInfo>();
        public static PmrChannels DefaultPmrChannels { get; set; } = PmrChannels.DepthSpeed;
        public static LineWise.Units DefaultUnits { get; } = new LineWise.Units();

        public static DateTime InvalidTime { get; set; } = new DateTime(2000, 2, 1);

        private IDelimiter _delimiter = new TabDelimiter();
        private DateFormat _dateFormat = DateFormat.DDMMYYYY;
        private TimeColumn _timeColumn = TimeColumn.ElapsedTime;
        private TimeUnit _elapsedTimeUnit = TimeUnit.SECOND;

        /// <summary>
        /// Starts as the static DefaultUnits object; the header's unit row and the scan in
        /// ScanAndConvert both read their units from here.
        /// </summary>
        public LineWise.Units Units { get; } = DefaultUnits;

        public string SerialNumber { get; set; }

        /// <summary>
        /// Empties the cache, so any index obtained before this call no longer selects anything and
        /// static Convert falls back to rescanning.
        /// </summary>
        public static void ClearInfo()
        {
            _linewiseInfo.Clear();
        }

        /// <summary>
        /// Opens the file read-only with FileShare.Read, so other readers can keep it open, and
        /// scans it with DefaultUnits rather than an instance's Units.
        /// </summary>
        public static LineWise.IInfo Scan(string fileName)
        {
            LineWise.IInfo info = null;
            if (File.Exists(fileName))
            {
                using (FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    List<LineWise.Channel> channels = null;
                    if (DefaultPmrChannels == PmrChannels.DepthSpeed)
                    {
                        channels = LineWise.CreateDepthSpeedChannels();
                    }
                    info = LineWise.Scan(stream, DefaultUnits, channels);
                }
            }
            // The result is appended even when the file is missing and info is null, so the list
            // still gains exactly one entry per Scan call.
            _linewiseInfo.Add(info);
            return info;
        }

        /// <summary>
        /// Reuses a cached scan when index is valid, so the file is not parsed twice; for example,
        /// index 2 needs at least three prior Scan calls, otherwise the file is scanned again here.
        /// </summary>
        public static void Convert(int index, string fileName, string serialNumber, StreamWriter sw, IDelimiter delimiter, DateFormat dateFormat, TimeColumn timeColumn, TimeUnit elapsedTimeUnit, Action<LineWise.DataRecord> writeRecord)
        {
            LineWiseConverter lc = new LineWiseConverter();
            lc.Setup(delimiter, dateFormat, timeColumn, elapsedTimeUnit);
            lc.SerialNumber = serialNumber;

            // A null cached entry passes this check, and the private Convert then writes nothing
            // because it rejects a null info.
            if (_linewiseInfo != null && index >= 0 && index < _linewiseInfo.Count)
            {
                lc.Convert(_linewiseInfo[index], fileName, sw, writeRecord);
            }
            else
            {
                // The channel choice is read now, so changing DefaultPmrChannels between Scan and
                // Convert can make a fallback rescan differ from the cached one.
                if (DefaultPmrChannels == PmrChannels.DepthSpeed)
                {
                    lc.ScanAndConvert(fileName, sw, writeRecord, LineWise.CreateDepthSpeedChannels());
                }
                else
                {
                    lc.ScanAndConvert(fileName, sw, writeRecord);
                }
            }
        }

        /// <summary>
        /// Always scans the file afresh and ignores the cache; the channel list still follows
        /// DefaultPmrChannels.
        /// </summary>
        public static void ScanAndConvert(string fileName, string serialNumber, StreamWriter sw, IDelimiter delimiter, DateFormat dateFormat, TimeColumn timeColumn, TimeUnit elapsedTimeUnit, Action<LineWise.DataRecord> writeRecord)
        {
            LineWiseConverter lc = new LineWiseConverter();
            lc.Setup(delimiter, dateFormat, timeColumn, elapsedTimeUnit);
            lc.SerialNumber = serialNumber;
            if (DefaultPmrChannels == PmrChannels.DepthSpeed)
            {
                lc.ScanAndConvert(fileName, sw, writeRecord, LineWise.CreateDepthSpeedChannels());
            }
            else
            {
                lc.ScanAndConvert(fileName, sw, writeRecord);
            }
        }

        /// <summary>
        /// Unlike the other entry points, this one always uses the depth/speed channels whatever
        /// DefaultPmrChannels holds, and it applies the given depth and speed units before
        /// scanning.
        /// </summary>
        public static void ScanAndConvert(string fileName, string serialNumber, StreamWriter sw, IDelimiter delimiter, DateFormat dateFormat, TimeColumn timeColumn, TimeUnit elapsedTimeUnit, bool isMeters, SpeedUnit speedUnit, Action<LineWise.DataRecord> writeRecord)
        {
            LineWiseConverter dcc = new LineWiseConverter();
            dcc.Setup(delimiter, dateFormat, timeColumn, elapsedTimeUnit);
            dcc.Units.Setup(isMeters, speedUnit);
            dcc.SerialNumber = serialNumber;
            dcc.ScanAndConvert(fileName, sw, writeRecord, LineWise.CreateDepthSpeedChannels());
        }

        /// <summary>
        /// Must run before a header is built, since CreateDataCanTextHeader reads all four values;
        /// the static entry points call it first for that reason.
        /// </summary>
        public void Setup(IDelimiter delimiter, DateFormat dateFormat, TimeColumn timeColumn, TimeUnit elapsedTimeUnit)
        {
            _delimiter = delimiter;
            _dateFormat = dateFormat;
            _timeColumn = timeColumn;
            _elapsedTimeUnit = elapsedTimeUnit;
        }

        /// <summary>
        /// A new stream is opened here because the cached info came from a Scan whose stream has
        /// already been closed.
        /// </summary>
        private void Convert(LineWise.IInfo linewise, string fileName, StreamWriter sw, Action<LineWise.DataRecord> writeRecord)
        {
            if (linewise != null && File.Exists(fileName) && sw != null && writeRecord != null)
            {
                using (FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The start time is passed as both the date and the time, so the header's date
                    // and time lines describe the same instant.
                    string header = CreateDataCanTextHeader(linewise.StartTime, linewise.StartTime, linewise);
                    sw.Write(header);
                    linewise.Process(stream, writeRecord);
                }
            }
        }

        /// <summary>
        /// Scan and Process receive the same open stream, so the header and the records come from
        /// one opening of the file.
        /// </summary>
        private void ScanAndConvert(string fileName, StreamWriter sw, Action<LineWise.DataRecord> writeRecord, List<LineWise.Channel> channels = null)
        {
            if (File.Exists(fileName) && sw != null && writeRecord != null)
            {
                using (FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Uses this instance's Units, which the isMeters/speedUnit overload has just
                    // set up.
                    LineWise.IInfo info = LineWise.Scan(stream, Units, channels);
                    if (info != null)
                    {
                        string header = CreateDataCanTextHeader(info.StartTime, info.StartTime, info);
                        sw.Write(header);
                        info.Process(stream, writeRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when info or the delimiter is null, and the caller passes that result
        /// straight to sw.Write.
        /// </summary>
        private string CreateDataCanTextHeader(DateTime dv, DateTime tv, LineWise.IInfo info)
        {
            if (info != null && _delimiter != null)
            {
                StringWriter sw = new StringWriter();
                // An empty or null SerialNumber falls back to the description read from the file.
                string sn = string.IsNullOrEmpty(SerialNumber) ? info.Description : SerialNumber;
                sw.WriteLine("Serial Number of Tool:\t{0}\t\t\t", sn);
                // With a date format other than these three, no Start Date line is written at all.
                if (_dateFormat == DateFormat.MMDDYYYY)
                {
                    sw.WriteLine("Start Date:\t{0:MM/dd/yyyy}\t(MM/dd/yyyy)\t\t", dv);
                }
                else if (_dateFormat == DateFormat.DDMMYYYY)
                {
                    sw.WriteLine("Start Date:\t{0:dd/MM/yyyy}\t(dd/MM/yyyy)\t\t", dv);
                }
                else if (_dateFormat == DateFormat.YYYYMMDD)
                {
                    sw.WriteLine("Start Date:\t{0:yyyy/MM/dd}\t(yyyy/MM/dd)\t\t", dv);
                }
                // A blank line follows the time line and separates the summary lines from the
                // column rows.
                sw.WriteLine("Start Time:\t{0:HH:mm:ss}\t(HH:mm:ss 24-hour)\t\t", tv);
                sw.Write(sw.NewLine);

                // Date and Real Time are written as separate columns, but both appear only for
                // RealTime or Both; ElapsedTime alone gives a single Elapsed Time column.
                if (_timeColumn == TimeColumn.Both || _timeColumn == TimeColumn.RealTime)
                {
                    sw.Write(_delimiter.GetDelimitedString("Date"));
                }
                if (_timeColumn == TimeColumn.Both || _timeColumn == TimeColumn.RealTime)
                {
                    sw.Write(_delimiter.GetDelimitedString("Real Time"));
                }
                if (_timeColumn == TimeColumn.Both || _timeColumn == TimeColumn.ElapsedTime)
                {
                    sw.Write(_delimiter.GetDelimitedString("Elapsed Time"));
                }
                // Channel names are written in info.Channels order, and the unit row below goes
                // through the same list in the same order so that each unit sits under its name.
                foreach (var ch in info.Channels)
                {
                    sw.Write(_delimiter.GetDelimitedString(ch.Name));
                }
                if (info.IsEvents)
                {
                    sw.Write(_delimiter.GetDelimitedString("Events"));
                }
                sw.Write(sw.NewLine);

                // The unit row repeats the column conditions above, so for Both with DDMMYYYY it
                // begins (dd/MM/yyyy), (HH:mm:ss) and then the elapsed-time unit.
                if (_timeColumn == TimeColumn.Both || _timeColumn == TimeColumn.RealTime)
                {
                    if (_dateFormat == DateFormat.MMDDYYYY)
                    {
                        sw.Write(_delimiter.GetDelimitedString("(MM/dd/yyyy)"));
                    }
                    else if (_dateFormat == DateFormat.DDMMYYYY)
                    {
                        sw.Write(_delimiter.GetDelimitedString("(dd/MM/yyyy)"));
                    }
                    else if (_dateFormat == DateFormat.YYYYMMDD)
                    {
                        sw.Write(_delimiter.GetDelimitedString("(yyyy/MM/dd)"));
                    }
                }
                if (_timeColumn == TimeColumn.Both || _timeColumn == TimeColumn.RealTime)
                {
                    sw.Write(_delimiter.GetDelimitedString("(HH:mm:ss)"));
                }
                if (_timeColumn == TimeColumn.Both || _timeColumn == TimeColumn.ElapsedTime)
                {
                    sw.Write(_delimiter.GetDelimitedString(string.Format("({0})", UnitConverter.GetTimeUnitString(_elapsedTimeUnit))));
                }
                // A single depth abbreviation serves both the Depth column and the depth part of
                // the Speed label, so switching to meters changes both.
                string ds = UnitConverter.GetDepthUnitAbbreviation(Units.IsMeters);
                foreach (var ch in info.Channels)
                {
                    // Channel types not listed here write no unit cell.
                    switch (ch.Type)
                    {
                        case LineWise.UnitType.Depth:
                            sw.Write(_delimiter.GetDelimitedString("(" + ds + ")"));
                            break;
                        case LineWise.UnitType.Speed:
                            sw.Write(_delimiter.GetDelimitedString("(" + ds + UnitConverter.GetSpeedUnitAbbreviation(Units.Speed) + ")"));
                            break;
                        case LineWise.UnitType.Tension:
                            sw.Write(_delimiter.GetDelimitedString("(" + UnitConverter.GetTensionUnitAbbreviation(Units.Tension) + ")"));
                            break;
                        case LineWise.UnitType.Pressure:
                            sw.Write(_delimiter.GetDelimitedString("(" + UnitConverter.GetPressureUnitString(Units.Pressure) + ")"));
                            break;
                        case LineWise.UnitType.Temperature:
                            sw.Write(_delimiter.GetDelimitedString("(" + UnitConverter.GetTemperatureUnitString(Units.Temperature) + ")"));
                            break;
                    }
                }
                sw.Write(sw.NewLine);
                // The header is built in memory and returned whole, and the caller writes it
                // before any records.
                return sw.ToString();
            }
            return null;
        }
    }
}
