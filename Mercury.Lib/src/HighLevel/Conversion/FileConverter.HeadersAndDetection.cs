/*
 * Formats the time columns and headers of converted gauge output, and assigns tool and sub-tool
 * IDs to a raw binary file. The row writers read the shared time-column, date-format and
 * elapsed-unit settings. They emit date, real-time and elapsed-time cells in the same order that
 * the header writers name them, and each cell passes through GetDelimitedString. Burst rows use
 * fixed precisions and raise the shared isTenthOfSecond flag. replacePriorSample rewrites a line
 * that was already formatted for the current time. DetectToolID tests the file extension first,
 * then the first 16 bytes against banner patterns in a fixed first-match order, and sanityCheck
 * vets each candidate's tool, memory and firmware bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Management;
using System.Collections.Generic;
using SharedLibs;
using SharedLibs.Conversions;


namespace Mercury.Lib.HighLevel.Conversion
{
	public partial class FileConverter
	{
        /// <summary>
        /// Writes the current sample's date and time.
        /// </summary>
        /// <param name="dSampleTime">Double - Sample time</param>
        /// <param name="dv">Date</param>
        /// <param name="tv">Time</param>
        /// <param name="tw">Text writer</param>
        /// <param name="numDecimals">Integer</param>
        private void writeDateTime(double dSampleTime, DateTime dv, DateTime tv, TextWriter tw, int numDecimals)
        {
            // Both the date and the time cell add the same sample offset in seconds to their own
            // base values, so a run that crosses midnight advances the date. For example, a start
            // of 23:59:30 plus 45 s yields the next day at 00:00:15. The real-time cells come
            // first, then elapsed time, which matches the column order of the header writers.
            if (timeColumnUnit == TimeColumn.RealTime || timeColumnUnit == TimeColumn.Both)
            {
                // A dateFormatUnit other than the three handled values writes no date cell, but
                // the time cell is still written.
                if (dateFormatUnit == DateFormat.MMDDYYYY)
                {
                    tw.Write(GetDelimitedString(dv.AddSeconds(dSampleTime).ToString("MM/dd/yyyy")));
                }
                else if (dateFormatUnit == DateFormat.DDMMYYYY)
                {
                    tw.Write(GetDelimitedString(dv.AddSeconds(dSampleTime).ToString("dd/MM/yyyy")));
                }
                else if (dateFormatUnit == DateFormat.YYYYMMDD)
                {
                    tw.Write(GetDelimitedString(dv.AddSeconds(dSampleTime).ToString("yyyy/MM/dd")));
                }

                // The decimal places of the time cell come from numDecimals through
                // GetRealTimeColumnFormat, unlike the burst writer, which uses the fixed
                // RealTimeColumnFormat.
                tw.Write(GetDelimitedString(tv.AddSeconds(dSampleTime).ToString(GetRealTimeColumnFormat(numDecimals))));
            }
            // This is not an else branch, so TimeColumn.Both writes the real-time cells above and
            // then the elapsed cell here.
            if (timeColumnUnit == TimeColumn.ElapsedTime || timeColumnUnit == TimeColumn.Both)
            {
                if (timeUnit == TimeUnit.SECOND)
                {
                    tw.Write(GetDelimitedString(dSampleTime.ToString(GetElapsedTimeColumnFormat(numDecimals, timeUnit))));
                }
                else if (timeUnit == TimeUnit.MINUTE)
                {
                    // Elapsed seconds are scaled to the selected unit before formatting. For
                    // example, 5400 s in HOUR mode becomes 5400 / 3600 = 1.5, which is formatted
                    // with the precision chosen for hours.
                    tw.Write(GetDelimitedString((dSampleTime / (double)60).ToString(GetElapsedTimeColumnFormat(numDecimals, timeUnit))));
                }
                else if (timeUnit == TimeUnit.HOUR)
                {
                    tw.Write(GetDelimitedString((dSampleTime / (double)3600).ToString(GetElapsedTimeColumnFormat(numDecimals, timeUnit))));
                }
                else if (timeUnit == TimeUnit.DAY)
                {
                    tw.Write(GetDelimitedString((dSampleTime / (double)86400).ToString(GetElapsedTimeColumnFormat(numDecimals, timeUnit))));
                }
            }
        }

        /// <summary>
        /// Writes the sample's date and time for burst files
        /// </summary>
        /// <param name="dSampleTime">Double - Sample time</param>
        /// <param name="dv">Date</param>
        /// <param name="tv">Time</param>
        /// <param name="tw">Text writer</param>
        private void writeDateTimeBurst(double dSampleTime, DateTime dv, DateTime tv, TextWriter tw)
        {
            // The flag only ever turns on. Once one burst sample has a non-zero tenths digit, the
            // remaining samples skip the check.
            if (isTenthOfSecond == false)
            {
                checkTenthOfSecond(dSampleTime);
            }

            if (timeColumnUnit == TimeColumn.RealTime || timeColumnUnit == TimeColumn.Both)
            {
                if (dateFormatUnit == DateFormat.MMDDYYYY)
                {
                    tw.Write(GetDelimitedString(dv.AddSeconds(dSampleTime).ToString("MM/dd/yyyy")));
                }
                else if (dateFormatUnit == DateFormat.DDMMYYYY)
                {
                    tw.Write(GetDelimitedString(dv.AddSeconds(dSampleTime).ToString("dd/MM/yyyy")));
                }
                else if (dateFormatUnit == DateFormat.YYYYMMDD)
                {
                    tw.Write(GetDelimitedString(dv.AddSeconds(dSampleTime).ToString("yyyy/MM/dd")));
                }

                // Burst rows use the RealTimeColumnFormat property instead of a per-call decimal
                // count.
                tw.Write(GetDelimitedString(tv.AddSeconds(dSampleTime).ToString(RealTimeColumnFormat)));
            }
            if (timeColumnUnit == TimeColumn.ElapsedTime || timeColumnUnit == TimeColumn.Both)
            {
                // Each step up in unit gains two decimals (8, 10, 12 and 14), so dividing by 60,
                // 3600 or 86400 keeps about the same sub-second resolution. For example, 90 s in
                // MINUTE mode is 1.5 and is written as 1.5000000000.
                if (timeUnit == TimeUnit.SECOND)
                {
                    tw.Write(GetDelimitedString(dSampleTime.ToString("#0.00000000")));
                }
                else if (timeUnit == TimeUnit.MINUTE)
                {
                    tw.Write(GetDelimitedString((dSampleTime / (double)60).ToString("#0.0000000000")));
                }
                else if (timeUnit == TimeUnit.HOUR)
                {
                    tw.Write(GetDelimitedString((dSampleTime / (double)3600).ToString("#0.000000000000")));
                }
                else if (timeUnit == TimeUnit.DAY)
                {
                    tw.Write(GetDelimitedString((dSampleTime / (double)86400).ToString("#0.00000000000000")));
                }
            }
        }

        /// <summary>
        /// Checks the burst file has non-zero values in the tenth of seconds column.
        /// </summary>
        /// <param name="dSampleTime">Double - Sample time</param>
        private void checkTenthOfSecond(double dSampleTime)
        {
            // Multiplying by 10 and truncating moves the tenths digit into the ones place, and %
            // 10 isolates it. For example, 12.3 gives 123 % 10 = 3 and sets the flag, while 12.0
            // gives 120 % 10 = 0 and leaves it unchanged.
            if (((int)(dSampleTime * 10) % 10) != 0)
            {
                isTenthOfSecond = true;
            }
        }

        /// <summary>
        /// Replaces the sample time with the previous sample time.
        /// </summary>
        /// <param name="priorSampleString">String - Prior Time</param>
        /// <param name="rcCurTime">Double - Current time</param>
        /// <param name="rcCurTimePrevRate">Double - Sample rate before event change</param>
        /// <param name="C1dv">Date</param>
        /// <returns>String - Formatted time</returns>
        private string replacePriorSample(string priorSampleString, double rcCurTime, double rcCurTimePrevRate, DateTime C1dv)
        {
            // The method rebuilds the text of each time cell for rcCurTime and swaps it for the
            // text of rcCurTimePrevRate inside an already written line. StringBuilder.Replace
            // changes every exact match and does nothing when there is none. So a cell only
            // changes if the line was formatted with exactly these formats and delimiter, and any
            // other cell with identical text changes too.
            StringBuilder strRetVal = new StringBuilder(priorSampleString);

            if (timeColumnUnit == TimeColumn.RealTime || timeColumnUnit == TimeColumn.Both)
            {
                // The date and the real time are both derived from C1dv here, so C1dv must carry
                // the time of day as well as the date for the time replacement to match.
                strRetVal.Replace(GetDelimitedString(C1dv.AddSeconds(rcCurTime).ToString(UnitConverter.GetDateFormat(dateFormatUnit))),
                                  GetDelimitedString(C1dv.AddSeconds(rcCurTimePrevRate).ToString(UnitConverter.GetDateFormat(dateFormatUnit))));
                strRetVal.Replace(GetDelimitedString(C1dv.AddSeconds(rcCurTime).ToString(RealTimeColumnFormat)),
                                  GetDelimitedString(C1dv.AddSeconds(rcCurTimePrevRate).ToString(RealTimeColumnFormat)));
            }
            // These elapsed precisions (#0.0, #0.0000, #0.000000 and #0.00000000) differ from
            // those used by writeDateTime and writeDateTimeBurst. A line written by those methods
            // will generally not match, and its elapsed cell stays unchanged.
            if (timeColumnUnit == TimeColumn.ElapsedTime || timeColumnUnit == TimeColumn.Both)
            {
                if (timeUnit == TimeUnit.SECOND)
                {
                    // For example, with rcCurTime = 10.25 and rcCurTimePrevRate = 10, the cell
                    // text for 10.3 (rounded) is replaced by the cell text for 10.0.
                    strRetVal.Replace(GetDelimitedString(rcCurTime.ToString("#0.0")), GetDelimitedString(rcCurTimePrevRate.ToString("#0.0")));
                }
                else if (timeUnit == TimeUnit.MINUTE)
                {
                    strRetVal.Replace(GetDelimitedString((rcCurTime / (double)60).ToString("#0.0000")), GetDelimitedString((rcCurTimePrevRate / (double)60).ToString("#0.0000")));
                }
                else if (timeUnit == TimeUnit.HOUR)
                {
                    strRetVal.Replace(GetDelimitedString((rcCurTime / (double)3600).ToString("#0.000000")), GetDelimitedString((rcCurTimePrevRate / (double)3600).ToString("#0.000000")));
                }
                else if (timeUnit == TimeUnit.DAY)
                {
                    strRetVal.Replace(GetDelimitedString((rcCurTime / (double)86400).ToString("#0.00000000")), GetDelimitedString((rcCurTimePrevRate / (double)86400).ToString("#0.00000000")));
                }
            }

            return strRetVal.ToString();
        }

        /// <summary>
        /// Converts the temperature sensor reading to degrees using the LM94021 lookup table.
        /// </summary>
        /// <param name="temperature">UInt16 - Temperature</param>
        /// <returns>Integer - Temperature</returns>
        public static int findTemperatureQSIT(UInt16 temperature)
        {
            // The raw count is scaled by 5000/1024 with integer arithmetic, so the fraction is
            // truncated. For example, 512 gives 512 * 5000 / 1024 = 2500.
            int temp = temperature * 5000 / 1024;
            // The table is read from index 0 to index 200, so it needs at least 201 entries. Index
            // j stands for j - 50 degrees, and values at or beyond either end clamp to -50 or 150.
            if (temp >= LM94021_LookupTable[0])
                return -50;

            if (temp <= LM94021_LookupTable[200])
                return 150;

            // The method returns the first index whose entry the scaled value meets or exceeds.
            // For example, if the value first reaches the entry at j = 75, the result is 75 - 50 =
            // 25.
            for (int j = 1; j < 200; j++)
            {
                if (temp >= LM94021_LookupTable[j])
                    return j - 50;
            }

            // This is reached only when no entry from 1 to 199 satisfies the comparison.
            return 300;
        }

        /// <summary>
        /// Pads the current line with tabs and ends the line.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="numTabs">Integer - Number of tabs</param>
        private void qsittoolTabPadding(ref StreamWriter sw, int numTabs)
        {
            // A count of zero or less writes no tabs, only the line end.
            for (int i = 0; i < numTabs; i++)
            {
                sw.Write("\t");
            }
            sw.WriteLine();
        }

        /// <summary>
        /// Writes the QSIT tool information, program and settings to the job file.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="totalTabs">Integer - Number of columns</param>
        /// <param name="qsitProgram">List of program lines</param>
        /// <param name="qsitMaxValveRetries">Integer - Retry times</param>
        /// <param name="qsitMaxValveCurrent">Integer - Current limit (mA)</param>
        /// <param name="qsitMaxValveTime">Integer - Valve time (seconds)</param>
        private void qsittoolInformationToJobFile(ref StreamWriter sw, int totalTabs, List<string> qsitProgram,
            int qsitMaxValveRetries, int qsitMaxValveCurrent, int qsitMaxValveTime)
        {
            // Each row gets totalTabs tab characters in all, which keeps the job file a
            // rectangular grid. A "label\tvalue" row already holds one tab, so it is padded with
            // totalTabs - 1. For example, with totalTabs = 5, each row gets 1 + 4 = 5 tabs.
            sw.Write(UI.toolModelLabel + "\t" + UI.toolModelText);
            qsittoolTabPadding(ref sw, totalTabs - 1);
            sw.Write(UI.maxCalPressLabel + "\t" + UI.maxCalPressText);
            qsittoolTabPadding(ref sw, totalTabs - 1);
            sw.Write(UI.maxCalTempLabel + "\t" + UI.maxCalTempText);
            qsittoolTabPadding(ref sw, totalTabs - 1);
            sw.Write(UI.sampleCapacityLabel + "\t" + UI.sampleCapacityText);
            qsittoolTabPadding(ref sw, totalTabs - 1);
            sw.Write(UI.calibrationDateLabel + " (dd/MM/yyyy)\t" + UI.calibrationDateTime.ToString("dd/MM/yyyy"));
            qsittoolTabPadding(ref sw, totalTabs - 1);
            sw.Write(UI.dateProgrammedLabel + " (dd/MM/yyyy)\t" + UI.programmedDateTime.ToString("dd/MM/yyyy"));
            qsittoolTabPadding(ref sw, totalTabs - 1);
            sw.Write("Firmware Year:\t" + UI.fwYearText);
            qsittoolTabPadding(ref sw, totalTabs - 1);
            sw.Write("Firmware Week:\t" + UI.fwWeekText);
            qsittoolTabPadding(ref sw, totalTabs - 1);
            // The bare WriteLine leaves an empty line between the tool block and the program
            // block.
            sw.WriteLine();

            // The program block is skipped only for the single combination toolID 130 with
            // subToolID 2. The Settings block follows in every case.
            if (toolID != 130 || subToolID != 2)
            {
                sw.Write("Program:\t");
                qsittoolTabPadding(ref sw, totalTabs - 1);
                sw.Write("Valve Direction\tTime Until Valve Movement");
                qsittoolTabPadding(ref sw, totalTabs - 1);
                sw.Write("(Open / Close)\t(days)\t(hours)\t(minutes)");
                // This caption holds three tabs of its own, so it is padded with totalTabs - 3.
                qsittoolTabPadding(ref sw, totalTabs - 3);
                // Each program line is padded with totalTabs - 3 tabs, which evens the row only
                // when the line itself carries three tabs, as the caption above does.
                foreach (string programLine in qsitProgram)
                {
                    sw.Write(programLine);
                    qsittoolTabPadding(ref sw, totalTabs - 3);
                }
            }
            sw.WriteLine();

            sw.Write("Settings:");
            // "Settings:" holds no tab, so it takes the full totalTabs.
            qsittoolTabPadding(ref sw, totalTabs);
            sw.Write("Number of Retry Times:\t" + qsitMaxValveRetries.ToString());
            qsittoolTabPadding(ref sw, totalTabs - 1);
            sw.Write("Maximum Current Limit (mA):\t" + qsitMaxValveCurrent.ToString());
            qsittoolTabPadding(ref sw, totalTabs - 1);
            sw.Write("Maximum Value Time (seconds):\t" + qsitMaxValveTime.ToString());
            qsittoolTabPadding(ref sw, totalTabs - 1);
            sw.WriteLine();

            // The method ends on a "Job:" row followed by a line break, so the caller's job data
            // starts on the next line.
            sw.Write("Job:");
            qsittoolTabPadding(ref sw, totalTabs);
        }

        /// <summary>
        /// Checks the pressure is within range.
        /// </summary>
        /// <param name="pres">Double - Pressure</param>
        /// <returns>Boolean - true if valid else false</returns>
        private bool isValidPressure(double pres)
        {
            // Both bounds are inclusive, so 0 and 40000 are valid. NaN fails both comparisons and
            // is therefore reported as valid.
            if (pres < 0 || pres > 40000)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the temperature is within range.
        /// </summary>
        /// <param name="temp">Double - Temperature</param>
        /// <returns>Boolean - true if valid else false</returns>
        private bool isValidTemperature(double temp)
        {
            // The range is -40 to 225 inclusive, and NaN also falls through to true here.
            if (temp < -40 || temp > 225)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the value formatted with the current delimiter.
        /// </summary>
        /// <param name="sVal">String - Value</param>
        /// <returns>String - Delimited value</returns>
        public string GetDelimitedString(string sVal)
        {
            // Every header and data cell in this class goes through this wrapper, so the cell
            // delimiter is decided in one place.
            return Delimiter.GetDelimitedString(sVal);
        }

        /// <summary>
        /// Writes the summary header for both PT and vibration gauges.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="serialNumber">String</param>
        /// <param name="timeUnits">Integer - Elapsed units Seconds, Minutes, Hours or Days.</param>
        /// <param name="dateFormat">Integer - Selected date format option</param>
        /// <param name="dv">Date</param>
        /// <param name="tv">Time</param>
        /// <param name="timeColumns">Integer - Column options Real, Elapsed, Both.</param>
        /// <param name="timeUnitsString">String - Elapsed time unit</param>
        public void WriteSummaryHeader(ref StreamWriter sw, string serialNumber, int timeUnits, int dateFormat,
            DateTime dv, DateTime tv, int timeColumns, string timeUnitsString)
        {
            // The metadata lines at the top use literal tabs rather than GetDelimitedString, so
            // they stay tab-separated whatever delimiter is chosen. Only the two column rows below
            // use the delimiter.
            DateTime calibrationDate = UI.CalibrationDate;
             
            sw.WriteLine("Serial Number of Tool:\t{0}\t\t\t", serialNumber);
            // dateFormat 0, 1 and 2 select MM/dd/yyyy, dd/MM/yyyy and yyyy/MM/dd. Any other value
            // omits the Start Date line, and the Calibration Date line below, entirely.
            if (dateFormat == 0)
            {
                sw.WriteLine("Start Date:\t{0:MM/dd/yyyy}\t(MM/dd/yyyy)\t\t", dv);
            }
            else if (dateFormat == 1)
            {
                sw.WriteLine("Start Date:\t{0:dd/MM/yyyy}\t(dd/MM/yyyy)\t\t", dv);
            }
            else if (dateFormat == 2)
            {
                sw.WriteLine("Start Date:\t{0:yyyy/MM/dd}\t(yyyy/MM/dd)\t\t", dv);
            }
            // Start Time is always written in 24-hour form, whatever the date format.
            sw.WriteLine("Start Time:\t{0:HH:mm:ss}\t(HH:mm:ss 24-hour)\t\t", tv);
            if (dateFormat == 0)
            {
                sw.WriteLine("Calibration Date:\t{0:MM/dd/yyyy}\t(MM/dd/yyyy)\t\t", calibrationDate);
            }
            else if (dateFormat == 1)
            {
                sw.WriteLine("Calibration Date:\t{0:dd/MM/yyyy}\t(dd/MM/yyyy)\t\t", calibrationDate);
            }
            else if (dateFormat == 2)
            {
                sw.WriteLine("Calibration Date:\t{0:yyyy/MM/dd}\t(yyyy/MM/dd)\t\t", calibrationDate);
            }
            // The Label line is written only when a downhole label is set.
            if (!string.IsNullOrEmpty(UI.downholeLabel))
            {
                sw.WriteLine("Label:\t{0}\t\t\t\t", UI.downholeLabel);
            }
            sw.WriteLine("");

            // timeColumns 0 adds Date and Real Time, 1 adds Elapsed Time, and 2 adds all three.
            // The non-short-circuit | gives the same result as || here, because both sides are
            // plain comparisons.
            if (timeColumns == 0 | timeColumns == 2)
            {
                sw.Write(GetDelimitedString("Date"));
                sw.Write(GetDelimitedString("Real Time"));
            }
            if (timeColumns == 1 | timeColumns == 2)
            {
                sw.Write(GetDelimitedString("Elapsed Time"));
            }

            // Magnitude and Frequency follow the time columns and always come last.
            sw.Write(GetDelimitedString("Magnitude"));
            sw.Write(GetDelimitedString("Frequency"));
            sw.Write(sw.NewLine);

            // This units row must name its cells in the same order as the names row above, so each
            // unit sits under its column.
            if (timeColumns == 0 | timeColumns == 2)
            {
                if (dateFormat == 0)
                {
                    sw.Write(GetDelimitedString("(MM/dd/yyyy)"));
                }
                else if (dateFormat == 1)
                {
                    sw.Write(GetDelimitedString("(dd/MM/yyyy)"));
                }
                else if (dateFormat == 2)
                {
                    sw.Write(GetDelimitedString("(yyyy/MM/dd)"));
                }

                sw.Write(GetDelimitedString("(hh:mm:ss)"));
            }
            if (timeColumns == 1 | timeColumns == 2)
            {
                sw.Write(GetDelimitedString(String.Format("({0})", timeUnitsString)));
            }
            // The magnitude unit is the vibration unit per Hz for vibration tools and the pressure
            // unit per Hz for every other tool.
            if (toolID == (byte)Tool.VIBRATION)
            {
                sw.Write(GetDelimitedString(String.Format("({0}/HZ)", UnitConverter.GetVibrationUnitString(vibrationUnit))));
            }
            else
            {
                sw.Write(GetDelimitedString(String.Format("({0}/HZ)", UnitConverter.GetPressureUnitString(pressureUnit))));
            }
            // This closes the units row with the Frequency unit, matching the last column name.
            sw.Write(GetDelimitedString("(HZ)"));
            sw.Write(sw.NewLine);
        }

        /// <summary>
        /// Writes the header for both PT and vibration FFT's
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="serialNumber">String</param>
        /// <param name="timeUnits">Integer - Elapsed units Seconds, Minutes, Hours or Days.</param>
        /// <param name="dateFormat">Integer - Selected date format option</param>
        /// <param name="dv">Date</param>
        /// <param name="tv">Time</param>
        /// <param name="timeColumns">Integer - Column options Real, Elapsed, Both.</param>
        /// <param name="timeUnitsString">String - Elapsed time unit</param>
        public void WriteFFTHeader(ref StreamWriter sw, string serialNumber, int timeUnits, int dateFormat,
            DateTime dv, DateTime tv, int timeColumns, string timeUnitsString)
        {
            // The preamble matches WriteSummaryHeader. Only the data columns differ: vibration
            // tools get two axis columns, and other tools get one pressure column.
            DateTime calibrationDate = UI.CalibrationDate;

            sw.WriteLine("Serial Number of Tool:\t{0}\t\t\t", serialNumber);
            if (dateFormat == 0)
            {
                sw.WriteLine("Start Date:\t{0:MM/dd/yyyy}\t(MM/dd/yyyy)\t\t", dv);
            }
            else if (dateFormat == 1)
            {
                sw.WriteLine("Start Date:\t{0:dd/MM/yyyy}\t(dd/MM/yyyy)\t\t", dv);
            }
            else if (dateFormat == 2)
            {
                sw.WriteLine("Start Date:\t{0:yyyy/MM/dd}\t(yyyy/MM/dd)\t\t", dv);
            }
            sw.WriteLine("Start Time:\t{0:HH:mm:ss}\t(HH:mm:ss 24-hour)\t\t", tv);
            if (dateFormat == 0)
            {
                sw.WriteLine("Calibration Date:\t{0:MM/dd/yyyy}\t(MM/dd/yyyy)\t\t", calibrationDate);
            }
            else if (dateFormat == 1)
            {
                sw.WriteLine("Calibration Date:\t{0:dd/MM/yyyy}\t(dd/MM/yyyy)\t\t", calibrationDate);
            }
            else if (dateFormat == 2)
            {
                sw.WriteLine("Calibration Date:\t{0:yyyy/MM/dd}\t(yyyy/MM/dd)\t\t", calibrationDate);
            }
            if (!string.IsNullOrEmpty(UI.downholeLabel))
            {
                sw.WriteLine("Label:\t{0}\t\t\t\t", UI.downholeLabel);
            }
            sw.WriteLine("");

            if (timeColumns == 0 | timeColumns == 2)
            {
                sw.Write(GetDelimitedString("Date"));
                sw.Write(GetDelimitedString("Real Time"));
            }
            if (timeColumns == 1 | timeColumns == 2)
            {
                sw.Write(GetDelimitedString("Elapsed Time"));
            }

            // Vibration tools write two data columns, so the units row below writes the vibration
            // unit twice to keep the rows aligned.
            if (toolID == (byte)Tool.VIBRATION)
            {
                sw.Write(GetDelimitedString("Vibration X"));
                sw.Write(GetDelimitedString("Vibration Y"));
            }
            else
            {
                sw.Write(GetDelimitedString("Pressure"));
            }

            sw.Write(sw.NewLine);

            if (timeColumns == 0 | timeColumns == 2)
            {
                if (dateFormat == 0)
                {
                    sw.Write(GetDelimitedString("(MM/dd/yyyy)"));
                }
                else if (dateFormat == 1)
                {
                    sw.Write(GetDelimitedString("(dd/MM/yyyy)"));
                }
                else if (dateFormat == 2)
                {
                    sw.Write(GetDelimitedString("(yyyy/MM/dd)"));
                }

                sw.Write(GetDelimitedString("(hh:mm:ss)"));
            }
            if (timeColumns == 1 | timeColumns == 2)
            {
                sw.Write(GetDelimitedString(String.Format("({0})", timeUnitsString)));
            }
            // This branch must stay in step with the column-name branch above, or the units shift
            // under the wrong columns.
            if (toolID == (byte)Tool.VIBRATION)
            {
                sw.Write(GetDelimitedString(String.Format("({0})", UnitConverter.GetVibrationUnitString(vibrationUnit))));
                sw.Write(GetDelimitedString(String.Format("({0})", UnitConverter.GetVibrationUnitString(vibrationUnit))));
            }
            else
            {
                sw.Write(GetDelimitedString(String.Format("({0})", UnitConverter.GetPressureUnitString(pressureUnit))));
            }

            sw.Write(sw.NewLine);
        }

        /// <summary>
        /// Reads the buffer for burst files and determines the lenth of data. 
        /// </summary>
        /// <param name="br">BinaryReader</param>
        /// <param name="buffer">Byte array - Data</param>
        /// <param name="index">Integer - Start subset of index</param>
        /// <param name="count">Integer - Stop index of subset</param>
        /// <param name="slowDataLength">Integer - Checksum length</param>
        /// <param name="byteCount">Integer - Byte index</param>
        /// <returns>Boolean - true on success else false</returns>
        public bool readBurstGaugeBuffer(BinaryReader br, byte[] buffer, int index, int count, 
            int slowDataLength, ref int byteCount)
        {
            // byteCount is a running total kept by the caller across calls, and each call adds the
            // number of bytes Read actually returned.
            try
            {
                byteCount += br.Read(buffer, index, count);
            }
            catch (Exception)
            {
                return false;  // This is one of the last samples in a file with corruption because the read count was bigger the data available
            }

            // A false result can follow a successful read. The bytes from this call are already in
            // buffer and counted in byteCount, so false means only that no further read should
            // follow.
            if ((byteCount >= br.BaseStream.Length) || ((slowDataLength != 0) && (byteCount >= slowDataLength)))  // if at the end of the file or fast data crc...
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the header for burst pressure and temperature files.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="serialNumber">String</param>
        /// <param name="timeUnits">Integer - Elapsed units Seconds, Minutes, Hours or Days.</param>
        /// <param name="dateFormat">Integer - Selected date format option</param>
        /// <param name="dv">Date</param>
        /// <param name="tv">Time</param>
        /// <param name="timeColumns">Integer - Column options Real, Elapsed, Both.</param>
        /// <param name="pUnits">PressureUnit</param>
        /// <param name="countsRealFlag">Boolean</param>
        /// <param name="timeUnitsString">String - Elapsed time unit</param>
        public void WriteBurstHeader(StreamWriter sw, string serialNumber, int timeUnits, int dateFormat, 
            DateTime dv, DateTime tv, int timeColumns, PressureUnit pUnits, bool countsRealFlag, 
            string timeUnitsString)
        {
            // Burst headers add Max Cal Press and Max Cal Temp lines and write no Label line,
            // unlike the summary and FFT headers.
            sw.WriteLine("Serial Number of Tool:\t{0}\t\t\t", serialNumber);
            if (dateFormat == 0)
            {
                sw.WriteLine("Start Date:\t{0:MM/dd/yyyy}\t(MM/dd/yyyy)\t\t", dv);
            }
            else if (dateFormat == 1)
            {
                sw.WriteLine("Start Date:\t{0:dd/MM/yyyy}\t(dd/MM/yyyy)\t\t", dv);
            }
            else if (dateFormat == 2)
            {
                sw.WriteLine("Start Date:\t{0:yyyy/MM/dd}\t(yyyy/MM/dd)\t\t", dv);
            }
            sw.WriteLine("Start Time:\t{0:HH:mm:ss}\t(HH:mm:ss 24-hour)\t\t", tv);
            if (dateFormat == 0)
            {
                sw.WriteLine("Calibration Date:\t{0:MM/dd/yyyy}\t(MM/dd/yyyy)\t\t", UI.CalibrationDate);
            }
            else if (dateFormat == 1)
            {
                sw.WriteLine("Calibration Date:\t{0:dd/MM/yyyy}\t(dd/MM/yyyy)\t\t", UI.CalibrationDate);
            }
            else if (dateFormat == 2)
            {
                sw.WriteLine("Calibration Date:\t{0:yyyy/MM/dd}\t(yyyy/MM/dd)\t\t", UI.CalibrationDate);
            }
            sw.WriteLine("Max Cal Press:\t{0}\t\t\t", UI.MaxCalPress);
            sw.WriteLine("Max Cal Temp:\t{0}\t\t\t", UI.MaxCalTemp);
            sw.WriteLine("");

            if (timeColumns == 0 | timeColumns == 2)
            {
                sw.Write(GetDelimitedString("Date"));
                sw.Write(GetDelimitedString("Real Time"));
            }
            if (timeColumns == 1 | timeColumns == 2)
            {
                sw.Write(GetDelimitedString("Elapsed Time"));
            }

            // "Pressure" and its unit are written without GetDelimitedString, as the last cell of
            // their rows.
            sw.Write("Pressure");
            sw.Write(sw.NewLine);

            if (timeColumns == 0 | timeColumns == 2)
            {
                if (dateFormat == 0)
                {
                    sw.Write(GetDelimitedString("(MM/dd/yyyy)"));
                }
                else if (dateFormat == 1)
                {
                    sw.Write(GetDelimitedString("(dd/MM/yyyy)"));
                }
                else if (dateFormat == 2)
                {
                    sw.Write(GetDelimitedString("(yyyy/MM/dd)"));
                }

                sw.Write(GetDelimitedString("(hh:mm:ss)"));
            }
            if (timeColumns == 1 | timeColumns == 2)
            {
                sw.Write(GetDelimitedString(String.Format("({0})", timeUnitsString)));
            }
            // When countsRealFlag is true, the pressure column is labelled with the selected
            // pressure unit. Otherwise the label says it holds raw counts.
            if (countsRealFlag == true)
            {
                sw.Write(String.Format("({0})", UnitConverter.GetPressureUnitString(pUnits)));
            }
            else
            {
                sw.Write("(pCounts)");
            }
            sw.Write(sw.NewLine);
        }

        /// <summary>
        /// Reads the given number of bytes from the binary file stream.
        /// </summary>
        /// <param name="binReader">BinaryReader - File stream</param>
        /// <param name="dataBytes">Byte array - Data</param>
        /// <param name="needRead">Integer - Subset index</param>
        /// <returns>Boolean - T on success else F</returns>
        public static bool readBinFile(ref BinaryReader binReader, ref byte[] dataBytes, int needRead)
        {
            // ReadBytes returns a shorter array at the end of the stream instead of throwing. A
            // short read gives false, and dataBytes is still replaced with the short array.
            try
            {
                //Read in binary data by specific length value
                dataBytes = binReader.ReadBytes(needRead);

                //Check if reading was successful
                if (dataBytes.Length < needRead)
                {
                    //Unsuccessful
                    return false;
                }
                else
                {
                    //Successful
                    return true;
                }
            }
            catch (EndOfStreamException e)
            {
                // Only EndOfStreamException is caught here, so any other exception from ReadBytes
                // reaches the caller.
                Console.WriteLine("Error reading data: {0}.", e.GetType().Name);
                return false;
            }
        }

        /// <summary>
        /// Retrieves a string representation for a given quartz error 
        /// </summary>
        /// <param name="flags">Quartz Error Flags</param>
        /// <returns></returns>
        public static string getQuartzErrorText(QuartzErrorFlags flags)
        {
            // Each flag is tested on its own, and the messages are appended in a fixed order from
            // Error 1 to Error 8. For example, LFXTFail | Sensor0Fail yields "Error 1: LFXT
            // Failure. Error 3: Pressure Sensor Failure. ". No flags yields an empty string, and
            // any other result ends with a space.
            string text = string.Empty;

            // The (flags & X) == X form requires every bit of X to be set, so it also holds for
            // flag values spanning several bits.
            if ((flags & QuartzErrorFlags.LFXTFail) == QuartzErrorFlags.LFXTFail)
            {
                text += "Error 1: LFXT Failure. ";
            }
            if ((flags & QuartzErrorFlags.HFXTFail) == QuartzErrorFlags.HFXTFail)
            {
                text += "Error 2: HFXT Failure. ";
            }
            if ((flags & QuartzErrorFlags.Sensor0Fail) == QuartzErrorFlags.Sensor0Fail)
            {
                text += "Error 3: Pressure Sensor Failure. ";
            }
            if ((flags & QuartzErrorFlags.Sensor1Fail) == QuartzErrorFlags.Sensor1Fail)
            {
                text += "Error 4: Temperature Sensor Failure. ";
            }
            if ((flags & QuartzErrorFlags.Sensor2Fail) == QuartzErrorFlags.Sensor2Fail)
            {
                text += "Error 5: Reference Failure. ";
            }
            if ((flags & QuartzErrorFlags.Failure6) == QuartzErrorFlags.Failure6)
            {
                text += "Error 6: Unknown Failure. ";
            }
            if ((flags & QuartzErrorFlags.Failure7) == QuartzErrorFlags.Failure7)
            {
                text += "Error 7: Unknown Failure. ";
            }
            if ((flags & QuartzErrorFlags.DataFlashFail) == QuartzErrorFlags.DataFlashFail)
            {
                text += "Error 8: Flash Failure. ";
            }
            return text;
        }

        /// <summary>
        /// Detect tool type from the file name or from the file's data.
        /// </summary>
        /// <param name="filename">string</param>
        /// <param name="toolID">out byte</param>
        /// <param name="subToolID">out byte</param>
        /// <returns>bool</returns>
        public static bool DetectToolID(string filename, out byte toolID, out byte subToolID)
        {
            // Detect based on filename
            if (filename.EndsWith(".lwm", StringComparison.OrdinalIgnoreCase))
            {
                // The two extensions are decided from the name alone. The file is never opened, so
                // even a missing file returns true.
                toolID = 225; // Calibration
                subToolID = 0;
                return true;
            }
            else if (filename.EndsWith(".lwr", StringComparison.OrdinalIgnoreCase))
            {
                toolID = 225; // Calibration
                subToolID = 0;
                return true;
            }
            else
            {
                // Both IDs start at 255, so any path that returns without assigning them reports
                // 255.
                toolID = 255;
                subToolID = 255;
                try
                {
                    // Any exception while opening or reading the file, such as a missing file or a
                    // denied access, is absorbed by the catch below and gives false.
                    using (FileStream fstr = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader br = new BinaryReader(fstr))
                        {
                            long dataLength = fstr.Length;
                            byte[] dataBytes = new byte[16];

                            // A file shorter than 16 bytes cannot be matched against any banner.
                            if (br.Read(dataBytes, 0, 16) < 16)
                                return false;

                            // Shared 16 byte detection

                            // CTD banner
                            // PTT banner
                            if (dataBytes[0] != 0x99)
                            {
                                // Every test after the else-if below is reached only when byte 0
                                // is 0x99 and the Is0x00Bytes check on bytes from index 1 fails.
                                return false;
                            }
                            else if (dataBytes[0] == 0x99 && ByteUtilities.Is0x00Bytes(dataBytes, 1, 4))
                            {
                                // A small file with non-0xFF bytes at 9..15 is flagged as 128 but
                                // still returns false. The caller must read toolID even when
                                // detection fails.
                                if (dataLength <= 8096 && !ByteUtilities.Is0xFFBytes(dataBytes, 9, 7))
                                {
                                    toolID = 128;
                                    return false;
                                }

                                // Vibration banner
                                if (dataBytes[5] == (byte)Tool.VIBRATION && sanityCheck(dataBytes[5], dataBytes[6], dataBytes[7], dataBytes[8], dataBytes[9]))
                                {
                                    // The vibration banner carries the tool at byte 5, the
                                    // sub-tool at 6, the memory count at 7, and the firmware year
                                    // and week at 8 and 9.
                                    toolID = (byte)Tool.VIBRATION;
                                    subToolID = dataBytes[6];
                                    return true;
                                }
                                // QSIT and CPG banner
                                else if (dataBytes[7] == (byte)Tool.QSIT && sanityCheck(dataBytes[7], dataBytes[12], dataBytes[8], dataBytes[10], dataBytes[11])
                                    && dataBytes[9] == (byte)'\'' && ByteUtilities.Is0xFFBytes(dataBytes, 13, 3))
                                {
                                    // The QSIT and CPG banner places the sub-tool at byte 12, the
                                    // memory count at 8 and the firmware at 10 and 11. It also
                                    // needs an apostrophe at byte 9 and 0xFF from byte 13 on.
                                    toolID = dataBytes[7];
                                    subToolID = dataBytes[12];
                                    return true;
                                }
                                // 16ch
                                else if (ByteUtilities.Is0xFFBytes(dataBytes, 5, 11))
                                {
                                    // This test runs before the burst tests on purpose: all-0xFF
                                    // bytes from index 5 onward would also satisfy the shorter
                                    // 0xFF check of the generic burst branch. subToolID stays 255.
                                    toolID = (byte)Tool.SIXTEEN_CH;
                                    return true;
                                }
                                // 7 channel burst
                                else if (dataBytes[5] == 0x00 && dataBytes[6] == 0x0A && dataBytes[7] == 0xFF)
                                {
                                    // This catches a burst banner with 0x00 and 0x0A at bytes 5
                                    // and 6, which the generic burst test further down would miss.
                                    toolID = (byte)Tool.SEVEN_CH_BURST;
                                    return true;
                                }
                                // 5ch
                                else if (ByteUtilities.Is0xFFBytes(dataBytes, 5, 4) && dataBytes[9] == 0x00 && dataBytes[10] == 0x0A)
                                {
                                    // This must precede the generic burst test, because a 5ch
                                    // banner also has 0xFF at bytes 5 to 7 and would otherwise be
                                    // taken as a burst.
                                    toolID = (byte)Tool.FIVE_CH_XIP;
                                    return true;
                                }
                                // burst
                                else if (ByteUtilities.Is0xFFBytes(dataBytes, 5, 3))
                                {
                                    // This is the last 0xFF pattern tested, so it only takes
                                    // banners that none of the narrower patterns above matched.
                                    toolID = (byte)Tool.SEVEN_CH_BURST;
                                    return true;
                                }
                                // PTT
                                else if (ByteUtilities.Is0x00Bytes(dataBytes, 5, 3))
                                {
                                    // The result is handheld whenever bytes 5 to 7 are zero. The
                                    // sub-tool is taken from byte 9 only when byte 8 repeats the
                                    // handheld ID and that sub-tool is supported, otherwise it
                                    // stays 255.
                                    toolID = (byte)Tool.HANDHELD;
                                    if (dataBytes[8] == (byte)Tool.HANDHELD && MercuryHelper.IsToolSupported(Tool.HANDHELD, true, dataBytes[9]))
                                    {
                                        subToolID = dataBytes[9];
                                    }
                                    return true;
                                }

                                // A banner with zero bytes from index 1 that matches no pattern
                                // above ends detection here, without reaching the tests below.
                                return false; // GBR or WTD banner detection was not a match
                            }

                            // 12k or QSIT
                            if (dataBytes[1] >= (byte)Tool.SERIES_12K && dataBytes[1] <= (byte)Tool.HANDHELD_v3 && dataBytes[7] == dataBytes[1])
                            {
                                // Standalone
                                if (dataBytes[1] == (byte)Tool.SERIES_12K || dataBytes[1] == (byte)Tool.HANDHELD_v3)
                                {
                                    // Byte 1 must fall between SERIES_12K and HANDHELD_v3
                                    // inclusive and be repeated at byte 7. For the two standalone
                                    // IDs, the sub-tool is read from byte 8. If the sanity check
                                    // fails, the series check below is still tried.
                                    if (sanityCheck(dataBytes[1], dataBytes[8], dataBytes[2], dataBytes[3], dataBytes[4]))
                                    {
                                        toolID = dataBytes[1];
                                        subToolID = dataBytes[8];
                                        return true;
                                    }
                                }

                                    // Series
                                if (sanityCheck(dataBytes[1], 0xFF, dataBytes[2], dataBytes[3], dataBytes[4]))
                                {
                                    // The series form passes 0xFF as the sub-tool, so sanityCheck
                                    // asks IsToolSupported with false as its second argument.
                                    // subToolID stays 255.
                                    toolID = dataBytes[1];
                                    return true;
                                }
                            }

                            //PGGK
                            if (dataBytes[1] == (byte)Tool.QUARTZ && dataBytes[2] >= 3
                                && sanityCheck(dataBytes[1], dataBytes[2], (byte)1, dataBytes[3], dataBytes[4]))
                            {
                                // Byte 2 is both the sub-tool and, at 3 or above, the
                                // discriminator. The memory count is fixed at 1 for the sanity
                                // check.
                                toolID = (byte)Tool.QUARTZ;
                                subToolID = dataBytes[2];
                                return true;
                            }

                            // QGR
                            if (dataBytes[4] == (byte)Tool.QUARTZ &&
                                sanityCheck((byte)Tool.QUARTZ, (byte)SubTool.QUARTZ_Gauge, (byte)2, dataBytes[5], dataBytes[6]))
                            {
                                // The sanity check uses a fixed QUARTZ_Gauge sub-tool and a memory
                                // count of 2, with the firmware at bytes 5 and 6. Byte 2 must be
                                // 0xFF or 0x55, and byte 7 must be 0, 1 or 3.
                                if (dataBytes[2] == (byte)0xFF || dataBytes[2] == (byte)0x55)
                                {
                                    // GRType
                                    if (dataBytes[7] == 0 || dataBytes[7] == 1 || dataBytes[7] == 3)
                                    {
                                        toolID = (byte)Tool.QUARTZ;
                                        if (dataBytes[3] == 2)
                                        {
                                            // Byte 3 alone picks the sub-tool: 2 gives
                                            // QUARTZ_Gauge, and any other value gives QUARTZ_Tool.
                                            subToolID = (byte)SubTool.QUARTZ_Gauge;
                                        }
                                        else
                                        {
                                            subToolID = (byte)SubTool.QUARTZ_Tool;
                                        }
                                        return true;
                                    }
                                }
                            }

                            // QGR 193
                            if (dataBytes[4] == (byte)Tool.QUARTZ_SEISMIC &&
                                sanityCheck((byte)Tool.QUARTZ_SEISMIC, 0xFF, (byte)2, dataBytes[5], dataBytes[6]))
                            {
                                if (dataBytes[2] == (byte)0xFF)
                                {
                                    // GRType
                                    if (dataBytes[7] == 0 || dataBytes[7] == 1 || dataBytes[7] == 3)
                                    {
                                        // This sub-tool byte is taken as it stands. The sanity
                                        // check above was run with 0xFF and never saw it.
                                        toolID = (byte)Tool.QUARTZ_SEISMIC;
                                        subToolID = dataBytes[3];
                                        return true;
                                    }
                                }
                            }

                            // SIXTEEN_CH
                            if (sanityCheck(dataBytes[1], dataBytes[2], dataBytes[3], dataBytes[4], dataBytes[5]))
                            {
                                // This catch-all accepts any banner whose bytes 1 to 5 pass
                                // sanityCheck as tool, sub-tool, memory count, year and week. It
                                // assigns those IDs even though the section is labelled
                                // SIXTEEN_CH.
                                toolID = dataBytes[1];
                                subToolID = dataBytes[2];
                                return true;
                            }

                            // PTT
                            if (dataBytes[8] == (byte)Tool.HANDHELD && sanityCheck(dataBytes[8], dataBytes[9], 1, dataBytes[10], dataBytes[11]))
                            {
                                // This is the last pattern: a handheld ID at byte 8 with its
                                // sub-tool at byte 9, and the memory count fixed at 1.
                                toolID = (byte)Tool.HANDHELD;
                                subToolID = dataBytes[9];
                                return true;
                            }
                        }
                    }
                }
                catch
                {
                    return false;
                }
            }

            // This is reached when the 16 bytes match no pattern, with both IDs left at 255.
            return false;
        }

        /// <summary>
        /// Check tool bytes information is something sane.
        /// </summary>
        /// <param name="toolID">byte</param>
        /// <param name="subToolID">byte</param>
        /// <param name="numMem">byte</param>
        /// <param name="fwYear">byte</param>
        /// <param name="fwWeek">byte</param>
        /// <returns>bool</returns>
        private static bool sanityCheck(byte toolID, byte subToolID, byte numMem, byte fwYear, byte fwWeek)
        {
            // validate tool info
            if (!MercuryHelper.IsToolSupported(toolID, subToolID != 0xFF, subToolID))
            {
                // A sub-tool of 0xFF makes the second argument false. For every other sub-tool the
                // call passes true along with the sub-tool.
                return false;
            }

            // validate week (1-55)
            if (fwWeek < 1 || fwWeek > 55)
            {
                // The firmware week must be from 1 to 55 inclusive.
                return false;
            }

            // validate year (7-50)
            if (fwYear < 7 || fwYear > 50)
            {
                // The firmware year byte must be from 7 to 50 inclusive.
                return false;
            }

            // validate number of blocks (1-8)
            if (numMem < 1 || numMem > 8)
            {
                // The memory count must be from 1 to 8 inclusive. Callers that have no memory byte
                // pass a fixed 1 or 2 to satisfy this check.
                return false;
            }

            // For example, a supported tool with sub-tool 0xFF, memory count 2, year 15 and week
            // 30 passes every check and returns true.
            return true;
        }
    }
}
