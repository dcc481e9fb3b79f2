/*
 * Writes depth, tension and speed samples as tab-separated text to one or two files at once.
 * Callers construct it, then call Open, WriteHeader, WriteSample or WriteSampleBuffer, and finally
 * Close. WriteHeader stores the start time and time-column formats that every sample row reads. A
 * null file name disables that output. Errors surface as LibException subclasses, and if one of
 * two files fails while logging, that file is closed and dropped so the other can continue.
 */
using System;
using System.Collections.Generic;

// Libary includes
using Mercury.Lib.HighLevel.DepthTension.Exceptions;

using SharedLibs.Conversions; // for UnitConverter

namespace Mercury.Lib.HighLevel.DepthTension
{
    public class DepthWriter
    {
        string file1;
        string file2;

        System.IO.StreamWriter _fileWriter1 = null;
        System.IO.StreamWriter _fileWriter2 = null;

        /// <summary>
        /// Set by WriteHeader and read by WriteSampleHelper, so samples written before WriteHeader
        /// see default values.
        /// </summary>
        System.DateTime startTime;
        DateFormat dFormat;
        TimeColumn tColumn;
        TimeUnit timeUnit; // If needed :TimeColumn=elapsed, or both

        public DepthWriter(string Filename1, string Filename2)
        {
            file1 = Filename1;
            file2 = Filename2;
        }

        /// <summary>
        /// File.CreateText creates or overwrites each file. If the second file fails, the first is
        /// closed before rethrowing, so no writer stays open after a failed Open. That close is
        /// inside an empty catch so the caller sees the open error, even when the first file was
        /// never opened.
        /// </summary>
        public void Open()
        {
            if (file1 != null)  // failure to open first one is fatal
            {
                try
                {
                    _fileWriter1 = System.IO.File.CreateText(file1);
                }
                catch (Exception ex)
                {
                    throw new DTCantOpenFileException(file1, ex);
                }
            }

            if (file2 != null)
            {
                try
                {
                    _fileWriter2 = System.IO.File.CreateText(file2);
                }
                catch (Exception ex)
                {
                    DTCantOpenFileException e = new DTCantOpenFileException(file2, ex);
                    try
                    {
                        _fileWriter1.Close();
                    }
                    catch { }
                    throw e;
                }
            }

        }

        public void WriteHeader(System.DateTime startTime, DateFormat dFormat, TimeColumn tColumn, TimeUnit timeUnit, bool isMetric,
            TensionUnit tensionUnit, SpeedUnit sUnit, string serialNo, double maxTension, double sheaveAngle)
        {
            // Stored before writing so that sample rows use the same formats as the header.
            this.startTime = startTime;
            this.dFormat = dFormat;
            this.tColumn = tColumn;
            this.timeUnit = timeUnit;
            try
            {
                // Each writer is skipped when its file name was null.
                if (_fileWriter1 != null)
                    WriteHeaderHelper(_fileWriter1, startTime, dFormat, tColumn, timeUnit, isMetric, tensionUnit, sUnit, serialNo,
                        maxTension, sheaveAngle);
                if (_fileWriter2 != null)
                    WriteHeaderHelper(_fileWriter2, startTime, dFormat, tColumn, timeUnit, isMetric, tensionUnit, sUnit, serialNo,
                        maxTension, sheaveAngle);
            }
            catch (Exception ex)
            {
                // The header exception is built before Close so it wraps the original error. Close
                // drops both writers, so later samples are skipped without error.
                var exception = new DTCantWriteHeaderException(ex);
                try
                {
                    Close();
                }
                catch { }
                throw exception;
            }
        }

        private void WriteHeaderHelper(System.IO.StreamWriter sw, System.DateTime startTime, DateFormat dFormat,
            TimeColumn tColumn, TimeUnit timeUnit, bool isMetric, TensionUnit tensionUnit, SpeedUnit sUnit,
            string serialNo, double maxTension, double sheaveAngle)
        {
            // A null or empty serial is written as Unknown.
            string serialToWrite = "Unknown";
            if (serialNo != null && serialNo != "")
                serialToWrite = serialNo;
            sw.WriteLine("Serial Number of Tool:\t{0}\t\t\t", serialToWrite);
            // A dFormat other than these three writes no Start Date line.
            if (dFormat == DateFormat.MMDDYYYY)
            {
                sw.WriteLine("Start Date:\t{0:MM/dd/yyyy}\t(MM/dd/yyyy)\t\t", startTime);
            }
            else if (dFormat == DateFormat.DDMMYYYY)
            {
                sw.WriteLine("Start Date:\t{0:dd/MM/yyyy}\t(dd/MM/yyyy)\t\t", startTime);
            }
            else if (dFormat == DateFormat.YYYYMMDD)
            {
                sw.WriteLine("Start Date:\t{0:yyyy/MM/dd}\t(yyyy/MM/dd)\t\t", startTime);
            }
            sw.WriteLine("Start Time:\t{0:HH:mm:ss}\t(HH:mm:ss 24-hour)\t\t", startTime);
            sw.WriteLine("Max Tension:\t{0}\t{1}", maxTension.ToString(), "(" + UnitConverter.GetTensionUnitAbbreviation(tensionUnit) + ")");
            sw.WriteLine("Sheave Angle:\t{0}", sheaveAngle.ToString());
            sw.WriteLine();
            // The column-name row and the unit row below must list columns in the order
            // WriteSampleHelper writes them: date and real time, elapsed time, depth, tension,
            // speed, events. Both gives all three time columns.
            if ((tColumn == TimeColumn.RealTime) | (tColumn == TimeColumn.Both))
            {
                sw.Write(GetDelimitedString("Date"));
                sw.Write(GetDelimitedString("Real Time"));
            }
            if ((tColumn == TimeColumn.ElapsedTime) | (tColumn == TimeColumn.Both))
            {
                sw.Write(GetDelimitedString("Elapsed Time"));
            }
            sw.Write(GetDelimitedString("Depth"));
            sw.Write(GetDelimitedString("Tension"));
            sw.Write(GetDelimitedString("Speed"));
            sw.Write("Events");
            // Events is the last column and gets no trailing tab. The unit row has no Events entry
            // and ends with a tab.
            sw.Write(sw.NewLine);
            if ((tColumn == TimeColumn.RealTime) | (tColumn == TimeColumn.Both))
            {
                if (dFormat == DateFormat.MMDDYYYY)
                {
                    sw.Write(GetDelimitedString("(MM/dd/yyyy)"));
                }
                else if (dFormat == DateFormat.DDMMYYYY)
                {
                    sw.Write(GetDelimitedString("(dd/MM/yyyy)"));
                }
                else if (dFormat == DateFormat.YYYYMMDD)
                {
                    sw.Write(GetDelimitedString("(yyyy/MM/dd)"));
                }
                sw.Write(GetDelimitedString("(HH:mm:ss)"));
            }
            if ((tColumn == TimeColumn.ElapsedTime) | (tColumn == TimeColumn.Both))
            {
                sw.Write(GetDelimitedString(string.Format("({0})", UnitConverter.GetTimeUnitString(timeUnit))));
            }

            // General, for both
            string LengthUnit = UnitConverter.GetDepthUnitAbbreviation(isMetric);
            string SpeedUnit = UnitConverter.GetSpeedUnitAbbreviation(sUnit);
            sw.Write(GetDelimitedString("(" + LengthUnit + ")"));
            sw.Write(GetDelimitedString("(" + UnitConverter.GetTensionUnitAbbreviation(tensionUnit) + ")"));
            sw.Write(GetDelimitedString("(" + LengthUnit + SpeedUnit + ")"));
            sw.Write(sw.NewLine);
        }

        /// <summary>
        /// Tab-terminated counterpart of CommaDelimiter, so every column is followed by a tab.
        /// </summary>
        public string GetDelimitedString(string sVal)
        {
            return string.Format("{0}\t", sVal);
        }

        /// <summary>
        /// Writes to the first file, then the second. If one of two open writers fails, it is
        /// closed and nulled, and DTFailedToLogCloseAndContinue is thrown. When the first file
        /// fails, the throw comes first, so that sample never reaches the second file; later calls
        /// write only to the remaining file. With a single writer, a failure throws
        /// DTFailedToWriteSample and the writer is kept for the next attempt.
        /// </summary>
        public void WriteSample(DepthSample sample)
        {
            if (_fileWriter1 != null)
            {
                try
                {
                    WriteSampleHelper(_fileWriter1, sample);
                }
                catch (Exception ex)
                {
                    LibException e;
                    if (_fileWriter2 == null)
                    {
                        e = new DTFailedToWriteSample(file1, ex);
                    }
                    else
                    {
                        e = new DTFailedToLogCloseAndContinue(file1, file2, ex);
                        try
                        {
                            _fileWriter1.Close();
                        }
                        catch { }
                        _fileWriter1 = null;
                    }
                    throw e;
                }
            }
            if (_fileWriter2 != null)
            {
                try
                {
                    WriteSampleHelper(_fileWriter2, sample);
                }
                catch (Exception ex)
                {
                    LibException e;
                    if (_fileWriter1 == null)
                    {
                        e = new DTFailedToWriteSample(file2, ex);
                    }
                    else
                    {
                        e = new DTFailedToLogCloseAndContinue(file2, file1, ex);
                        try
                        {
                            _fileWriter2.Close();
                        }
                        catch { }
                        _fileWriter2 = null;
                    }
                    throw e;
                }
            }
        }

        /// <summary>
        /// Real time is startTime plus ElapsedTime seconds, so 10:00:00 plus 75.5 gives 10:01:15,
        /// because HH:mm:ss drops fractions. Values use #0.000, so 0.5 prints 0.500 and 1234.5678
        /// prints 1234.568.
        /// </summary>
        private void WriteSampleHelper(System.IO.StreamWriter sw, DepthSample sample)
        {
            if ((tColumn == TimeColumn.RealTime) || (tColumn == TimeColumn.Both))
            {
                DateTime realTime = startTime.AddSeconds(sample.ElapsedTime);
                sw.Write(GetDelimitedString(realTime.ToString(UnitConverter.GetDateFormat(dFormat))));
                sw.Write(GetDelimitedString(realTime.ToString("HH:mm:ss")));
            }
            if ((tColumn == TimeColumn.ElapsedTime) || (tColumn == TimeColumn.Both))
            {
                sw.Write(GetDelimitedString(
                    UnitConverter.ConvertTimeUnit(timeUnit, sample.ElapsedTime).ToString(UnitConverter.GetTimeUnitFormat(timeUnit))));
            }
            sw.Write(GetDelimitedString(sample.Depth.ToString("#0.000")));
            sw.Write(GetDelimitedString(sample.Tension.ToString("#0.000")));
            sw.Write(GetDelimitedString(sample.Speed.ToString("#0.000")));
            sw.Write(sample.Event);
            sw.WriteLine();
            // Flushing each row pushes it out of the buffer before the next sample, at the cost of
            // one flush per row.
            sw.Flush();
        }

        /// <summary>
        /// Stops at the first exception, leaving the rest of the buffer unwritten, including after
        /// one file has been dropped.
        /// </summary>
        public void WriteSampleBuffer(List<DepthSample> writeBuffer)
        {
            foreach (DepthSample sample in writeBuffer)
            {
                WriteSample(sample);
            }
        }

        /// <summary>
        /// Flushes, closes and disposes each writer. Any error is swallowed and both references are
        /// cleared, so Close never throws, can be called repeatedly, and later writes do nothing
        /// until a new Open.
        /// </summary>
        public void Close()
        {
            try
            {
                if (_fileWriter1 != null)
                {
                    _fileWriter1.Flush();
                    _fileWriter1.Close();
                    _fileWriter1.Dispose();
                }
                _fileWriter1 = null;
                if (_fileWriter2 != null)
                {
                    _fileWriter2.Flush();
                    _fileWriter2.Close();
                    _fileWriter2.Dispose();
                }
                _fileWriter2 = null;
            }
            catch
            {
                _fileWriter1 = null;
                _fileWriter2 = null;
            }
        }
    }
}
