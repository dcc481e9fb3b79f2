/*
 * Holds the settings for converting a tool's data file: tool and sub-tool IDs, firmware week and
 * year, output units, time-column choice and smoothing flags. The constructor captures all of them
 * once, from its arguments and from the MainFormArgs object. convertLineWiseFile streams a
 * line-wise source through LineWiseConverter and writes each record as a delimited text row
 * through a callback. That callback also raises progress events, but only in steps larger than 5
 * percent. Helper methods build the real-time and elapsed-time format strings from a decimal count
 * and a time unit. A lock-guarded random helper and a descending-by-value sort helper complete the
 * class.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Mercury.Lib.HighLevel.Calibration;
using Mercury.Lib.HighLevel.Conversion.Telemetry;
using Mercury.Lib.HighLevel.Tool;
using System.Threading;
using SharedLibs.Conversions;

namespace Mercury.Lib.HighLevel.Conversion
{
    public partial class FileConverter
    {
        #region private
        private const int speedUpRatio = 8;
        private bool appendFiles = false;
        private bool _pressureDataSmoothing;
        private bool _temperatureDataSmoothing;
        private bool supervisorMode = false;
        private bool calTemperatureMode = false;
        private bool loggerCalMode = false;
        private bool piezoBurstMode=false;
        /// <summary>
        /// When set, the one-decimal real-time format and RealTimeColumnFormat add a tenths digit
        /// ("HH:mm:ss.f") instead of stopping at whole seconds.
        /// </summary>
        private bool isTenthOfSecond = false;
        private TimeUnit timeUnit = TimeUnit.HOUR;
        private TimeColumn timeColumnUnit = TimeColumn.ElapsedTime;
        private DateTime pdv;
        private double dLastSampleRate=0;
        private double dLastSampleTime=0;
        private double dPrevFastSampleTime=0;
        private MainFormArgs UI;
        DataSmoothing DataSmoothing;
        DataSmoothing DataSmoothing2;
        private byte toolID;
        private byte subToolID;
        private byte firmwareYear;
        private byte firmwareWeek;
        double maximumCalibrationPressure;
        double maximumCalibrationTemperature;
        double c101PreviousElapsedTime = 0;
        DateFormat dateFormatUnit = DateFormat.YYYYMMDD;
        PressureUnit pressureUnit = PressureUnit.PSIA;
        TemperatureUnit temperatureUnit = TemperatureUnit.DEGF;
        VibrationUnit vibrationUnit = VibrationUnit.G;
        TensionUnit tensionUnit = TensionUnit.LBS;
        List<StreamWriter> C3FileSW = new List<StreamWriter>();
        List<string> C3Filenames = new List<string>();
        private byte logPacketFormat;
        byte binToolID = 0;
        int previousTimeSample;
        byte incrementByte;
        int c3byteCount = 0;
        bool c3HeaderFound = false;
        int c3HeaderContainCount = 0;
        double[] maxSampleCounters;
        #endregion private
        public event ConvertProgressChanged ConvertProgressChangedEvent;
        public Mercury.Lib.HighLevel.Calibration.CalibrationBase Calibration { get; set; }
        public IDelimiter Delimiter { get; set; } 
        public Telemetry.Logger loggerAgg = new Telemetry.Logger();
        public string LoggerSummaryFile { get; set; }
        private static readonly Random getrandom = new Random();
        private static readonly object syncLock = new object();
        public static int GetRandomNumber(int min, int max)
        {
            // Random instances are not thread-safe, so every call on the shared static generator
            // goes through this lock. The result lies in [min, max), with max excluded.
            lock (syncLock)
            {
                return getrandom.Next(min, max);
            }
        }
        private Calculator Calc = new Calculator();
       
        /// <summary>
        /// Copies the caller's tool identity and unit choices into fields, then reads limits,
        /// smoothing flags and supervisor mode from mForm. Values are read once here, so later
        /// changes on mForm do not reach this instance.
        /// </summary>
        public FileConverter(MainFormArgs mForm, byte tID, byte sID, byte fwWeek, byte fwYear, PressureUnit pUnit, 
            TemperatureUnit tpUnit, VibrationUnit vUnit, TensionUnit fUnit, TimeUnit tmUnit, TimeColumn tColumn, 
            DateFormat dFormat, bool append)
        {
            UI = mForm;
            
            toolID = tID;
            subToolID = sID;
            firmwareWeek = fwWeek;
            firmwareYear = fwYear;
            pressureUnit = pUnit;
            temperatureUnit = tpUnit;
            vibrationUnit = vUnit;
            tensionUnit = fUnit;
            timeUnit = tmUnit;
            timeColumnUnit = tColumn;
            dateFormatUnit = dFormat;

            appendFiles = append;
          
            maximumCalibrationPressure = UI.maximumCalibrationPressure;
            maximumCalibrationTemperature = UI.maximumCalibrationTemperature;

            _pressureDataSmoothing = UI.pressureDataSmoothing;
            _temperatureDataSmoothing = UI.temperatureDataSmoothing;

            supervisorMode = UI.SupervisorMode;

            // The smoothing object is built from the UI flags directly. The tool-specific override
            // below clears only the two private fields and does not change this object.
            DataSmoothing = new DataSmoothing(UI.pressureDataSmoothing, UI.temperatureDataSmoothing, UI.dataSmoothingThresholdInPsia, UI.SmartDataSmoothingNumSamples);
            // Tool 18 with sub-tool 7 or 13 turns off both pressure and temperature smoothing,
            // whatever the UI asked for.
            if(toolID == 18)
            {
                if(subToolID == 7 || subToolID == 13)
                {
                    _pressureDataSmoothing = false;
                    _temperatureDataSmoothing = false;
                }
            }
            // Tool IDs 196 and 197 are folded into 195, so any later check on toolID treats all
            // three alike. subToolID is left unchanged.
            if (toolID == 197 || toolID == 196)
            {
                toolID = 195;
            }
        }
        public string SaveFileName { get; set; }
        public void convertLineWiseFile(string saveFileName, string openFileName, bool isSerialNumberAvailable = false)
        {
            // Without the flag the converter receives a null serial number rather than the UI's
            // value.
            string serialNumber = isSerialNumberAvailable ? UI.SerialNumber : null; 

            int currentProgress = 0;

            // The thread culture decides the decimal separator used by ToString("F1") below. It
            // stays set on this thread after the method returns.
            System.Threading.Thread.CurrentThread.CurrentCulture = UI.ThreadCultureInfo;

            // FileMode.Create overwrites an existing file. The using chain disposes the writer,
            // the buffer and then the file in that order, which flushes all buffered rows to disk.
            using (FileStream file = new FileStream(saveFileName, FileMode.Create))
            using (BufferedStream binary = new BufferedStream(file))
            using (StreamWriter sw = new StreamWriter(binary))
            {
                // Called once per parsed record and writes one row: time columns, values, optional
                // event text, then a newline.
                Action<LineWise.DataRecord> ParseDelegate = (rec) =>
                {
                    // StartTime is passed for both date-time arguments, so both are taken from the
                    // record's start time.
                    writeDateTime(rec.ElapsedTime, rec.StartTime, rec.StartTime, sw);
                    foreach (double value in rec.Values)
                    {
                        // Each value gets exactly one decimal place, rounded; for example 1234.56
                        // is written as "1234.6" with the culture's separator.
                        sw.Write(GetDelimitedString(value.ToString("F1")));
                    }
                    // The event column is written only when the record carries descriptions, so
                    // rows with and without events can differ in column count.
                    if(rec.EventDescriptions != null)
                    {
                        sw.Write(GetDelimitedString(rec.EventDescriptions));
                    }
                    sw.Write(sw.NewLine);
                    // Progress is a fraction scaled to a whole percent. A report goes out only
                    // when it beats the last reported value by more than 5. Starting from 0, p = 5
                    // is skipped, p = 6 is reported, and the next report needs at least 12.
                    int p = (int)(rec.Progress * 100);
                    if (p > currentProgress + 5)
                    {
                        currentProgress = p;
                        ConvertProgressChangedEvent(this, currentProgress);
                    }
                };

                // The units are set on the shared DefaultUnits before scanning begins, so the
                // converter reads them during this call.
                LineWiseConverter.DefaultUnits.Setup(tensionUnit, pressureUnit, temperatureUnit);
                LineWiseConverter.ScanAndConvert(openFileName, serialNumber, sw, Delimiter, dateFormatUnit, timeColumnUnit, timeUnit, ParseDelegate);

                // Set only when ScanAndConvert returns without throwing. It is assigned while the
                // file is still open, before disposal flushes it.
                SaveFileName = saveFileName;
            }
        }
        /// <summary>
        /// Counts of 1 or less give whole seconds, or tenths when isTenthOfSecond is set. Counts 2
        /// to 5 give that many fractional digits. Any larger count is capped at six; for example, 7
        /// yields "HH:mm:ss.ffffff".
        /// </summary>
        private string GetRealTimeColumnFormat(int numDecimals)
        {
            if (numDecimals <= 1)
            {
                if (isTenthOfSecond) return "HH:mm:ss.f";
                else return "HH:mm:ss";
            }
            if (numDecimals == 2)
            {
                return "HH:mm:ss.ff";
            }
            if (numDecimals == 3)
            {
                return "HH:mm:ss.fff";
            }
            if (numDecimals == 4)
            {
                return "HH:mm:ss.ffff";
            }
            if (numDecimals == 5)
            {
                return "HH:mm:ss.fffff";
            }
            return "HH:mm:ss.ffffff";
        }

        /// <summary>
        /// Gives the same result as GetRealTimeColumnFormat(1).
        /// </summary>
        public string RealTimeColumnFormat
        {
            get
            {
                if (isTenthOfSecond) return "HH:mm:ss.f";
                else return "HH:mm:ss";
            }
        }

        /// <summary>
        /// numDecimals is the precision wanted in seconds, and coarser units get extra digits so
        /// the same resolution survives the division. Up to 6, minute adds 3, hour adds 5 and day
        /// adds 7 digits; counts of 1 or less act as 1. For example, numDecimals 2 in HOUR gives
        /// "#0.0000000", which is seven decimals. "#0." keeps at least one integer digit and rounds
        /// to exactly that many decimals.
        /// </summary>
        private string GetElapsedTimeColumnFormat(int numDecimals, TimeUnit timeUnit) 
        {            
            if (numDecimals <= 1)
            {
                if (timeUnit == TimeUnit.SECOND)
                {
                    return "#0.0";
                }
                else if (timeUnit == TimeUnit.MINUTE)
                {
                    return "#0.0000";
                }
                else if (timeUnit == TimeUnit.HOUR)
                {
                    return "#0.000000";
                }
                else if (timeUnit == TimeUnit.DAY)
                {
                    return "#0.00000000";
                }
            }
            else if (numDecimals == 2)
            {
                if (timeUnit == TimeUnit.SECOND)
                {
                    return "#0.00";
                }
                else if (timeUnit == TimeUnit.MINUTE)
                {
                    return "#0.00000";
                }
                else if (timeUnit == TimeUnit.HOUR)
                {
                    return "#0.0000000";
                }
                else if (timeUnit == TimeUnit.DAY)
                {
                    return "#0.000000000";
                }
            }
            else if (numDecimals == 3)
            {
                if (timeUnit == TimeUnit.SECOND)
                {
                    return "#0.000";
                }
                else if (timeUnit == TimeUnit.MINUTE)
                {
                    return "#0.000000";
                }
                else if (timeUnit == TimeUnit.HOUR)
                {
                    return "#0.00000000";
                }
                else if (timeUnit == TimeUnit.DAY)
                {
                    return "#0.0000000000";
                }
            }
            else if (numDecimals == 4)
            {
                if (timeUnit == TimeUnit.SECOND)
                {
                    return "#0.0000";
                }
                else if (timeUnit == TimeUnit.MINUTE)
                {
                    return "#0.0000000";
                }
                else if (timeUnit == TimeUnit.HOUR)
                {
                    return "#0.000000000";
                }
                else if (timeUnit == TimeUnit.DAY)
                {
                    return "#0.00000000000";
                }
            }
            else if (numDecimals == 5)
            {
                if (timeUnit == TimeUnit.SECOND)
                {
                    return "#0.00000";
                }
                else if (timeUnit == TimeUnit.MINUTE)
                {
                    return "#0.00000000";
                }
                else if (timeUnit == TimeUnit.HOUR)
                {
                    return "#0.0000000000";
                }
                else if (timeUnit == TimeUnit.DAY)
                {
                    return "#0.000000000000";
                }
            }
            else if (numDecimals == 6)
            {
                if (timeUnit == TimeUnit.SECOND)
                {
                    return "#0.000000";
                }
                else if (timeUnit == TimeUnit.MINUTE)
                {
                    return "#0.000000000";
                }
                else if (timeUnit == TimeUnit.HOUR)
                {
                    return "#0.00000000000";
                }
                else if (timeUnit == TimeUnit.DAY)
                {
                    return "#0.0000000000000";
                }
            }
            else if (numDecimals == 8)
            {
                if (timeUnit == TimeUnit.SECOND)
                {
                    return "#0.00000000";
                }
                else if (timeUnit == TimeUnit.MINUTE)
                {
                    return "#0.0000000000";
                }
                else if (timeUnit == TimeUnit.HOUR)
                {
                    return "#0.000000000000";
                }
                else if (timeUnit == TimeUnit.DAY)
                {
                    return "#0.00000000000000";
                }
            }


            // Reached for counts of 7, counts above 8, or a time unit not matched above. For
            // example, numDecimals 7 in MINUTE builds seven zeros plus two, giving "#0.000000000".
            string s = "#0.";
            for (int i = 0; i < numDecimals; i++)
            {
                s += "0";
            }
            if (timeUnit == TimeUnit.SECOND)
            {
                return s;
            }
            else if (timeUnit == TimeUnit.MINUTE)
            {
                return s + "00";
            }
            else if (timeUnit == TimeUnit.HOUR)
            {
                return s + "0000";
            }
            else if (timeUnit == TimeUnit.DAY)
            {
                return s + "000000";
            }
            // An unlisted time unit keeps the bare seconds precision.
            return s;
        }
       
        /// <summary>
        /// Copies the dictionary's pairs into a new list sorted by value in descending order, with
        /// the comparison negated. List.Sort is not stable, so the order of pairs with equal values
        /// is unspecified. An empty dictionary gives an empty list.
        /// </summary>
        private static List<KeyValuePair<TKey, TValue>> ToSortedList<TKey, TValue>(
            Dictionary<TKey, TValue> dic) where TValue : IComparable<TValue>
        {
            List<KeyValuePair<TKey, TValue>> lst = new List<KeyValuePair<TKey, TValue>>();
            foreach (KeyValuePair<TKey, TValue> kvp in dic)
            {
                lst.Add(kvp);
            }
            lst.Sort(delegate(KeyValuePair<TKey, TValue> kvp1, KeyValuePair<TKey, TValue> kvp2)
            {
                return kvp1.Value.CompareTo(kvp2.Value) * -1;
            });
            return lst;
        }
    }
}
