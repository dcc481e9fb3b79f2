/*
 * Writes the text header that precedes a converted tool data table, using settings supplied once
 * to the constructor. WriteHeader first writes tab-separated metadata lines: serial number, start
 * date and time, calibration date, calibration maxima, tool ID and label. After a blank line it
 * writes one row of column names and then one row of column units. Both rows begin with the
 * optional date and time columns, then branch on toolID and subToolID, and both rows must use the
 * same branch conditions in the same order. While writing the name row, WriteHeader recomputes the
 * pressure, temperature, RTD, CCL and fast-pressure column index fields.
 */
namespace Mercury.Lib.HighLevel.Conversion
{
    using System;
    using System.IO;
    using SharedLibs.Conversions;
    /// <summary>
    /// Keeps every conversion setting in private fields; WriteHeader reads them and overwrites the
    /// column index fields, so the values passed to the constructor for those fields only last for
    /// tool branches that leave them unset.
    /// </summary>
    public class HeaderWriter : IHeaderWriter
    {
        /// <summary>
        /// Together, toolID and subToolID pick which header variant is written; most branches
        /// compare toolID alone, and some also check subToolID.
        /// </summary>
        private byte toolID;
        private byte subToolID;
        /// <summary>
        /// Wraps each column name and unit label written through GetDelimitedString; the last entry
        /// of many rows is written bare instead.
        /// </summary>
        private IDelimiter delimiter;
        private StreamWriter sw;

        /// <summary>
        /// Exposes the writer so a caller can read or replace it; WriteHeader writes to whatever
        /// writer the field holds when it is called, not necessarily the one given to the
        /// constructor.
        /// </summary>
        public StreamWriter SW
        {
            get { return sw; }
            set { sw = value; }
        }

        private string serialNumber;
        private int timeUnits;
        /// <summary>
        /// Compared against DateFormat values cast to int; a value matching none of the three
        /// formats drops the Start Date line, the Calibration Date line and the date unit label,
        /// while the Start Time line is still written.
        /// </summary>
        private int dateFormat;
        /// <summary>
        /// Only the date part of dv and only the time part of tv appear in the header, on the Start
        /// Date and Start Time lines.
        /// </summary>
        private DateTime dv;
        private DateTime tv;
        /// <summary>
        /// 0 selects the Date and Real Time columns, 1 selects Elapsed Time only, and 2 selects all
        /// three; any other value writes no time columns and leaves the column count at zero.
        /// </summary>
        private int timeColumns;
        private PressureUnit pUnits;
        private TemperatureUnit tUnits;
        /// <summary>
        /// When true, the unit row holds engineering unit names from UnitConverter; when false, it
        /// holds raw count labels such as "(pCounts)". It also hides the ToolID line and changes
        /// the label and column layout for some tools.
        /// </summary>
        private bool countsRealFlag;
        /// <summary>
        /// Zero-based column positions, counting the time columns first; WriteHeader assigns them
        /// per tool while writing the name row.
        /// </summary>
        private int pressureColumn;
        private int temperatureColumn;
        private int rtdColumn;
        private int cclColumn;
        private int timeColumn;
        private int fastPressColumn;
        private string timeUnitsString;
        /// <summary>
        /// Read only for toolID 0x06 when subToolID is not 0x03; each true flag adds one
        /// acceleration column to both the name row and the unit row.
        /// </summary>
        private bool xaccelcol;
        private bool yaccelcol;
        private bool zaccelcol;
        private DateTime calDT;
        /// <summary>
        /// Written exactly as given on the Max Cal lines, without any formatting or unit
        /// conversion.
        /// </summary>
        private string maxPress;
        private string maxTemp;
        /// <summary>
        /// For toolID 0x1C with subToolID 0x00 this is expected to hold two comma-separated parts;
        /// for other tools it is written as one value.
        /// </summary>
        private string downholeLabel;
        private VibrationUnit vibrationUnit;
        private TensionUnit tensionUnit;
        /// <summary>
        /// Read by the branches for toolID 0x15 and 0x16, where it replaces their normal columns
        /// with a single Temperature column.
        /// </summary>
        private bool calTemperatureMode;
        /// <summary>
        /// Only has an effect together with toolID 0x12; without it, that tool falls through to the
        /// default Pressure and Temperature layout.
        /// </summary>
        private bool piezoBurstMode;

        /// <summary>
        /// Only stores the arguments, with no validation. Nothing is written until WriteHeader is
        /// called, so sw must be writable at that point.
        /// </summary>
        public HeaderWriter(byte toolID, byte subToolID, IDelimiter delimiter, StreamWriter sw, string serialNumber,
                            int timeUnits, int dateFormat, DateTime dv, DateTime tv, int timeColumns, PressureUnit pUnits,
                            TemperatureUnit tUnits, bool countsRealFlag, int pressureColumn, int temperatureColumn,
                            int rtdColumn, int cclColumn, int timeColumn, int fastPressColumn, string timeUnitsString,
                            bool xaccelcol, bool yaccelcol, bool zaccelcol, DateTime calDT, string maxPress,
                            string maxTemp, string downholeLabel, VibrationUnit vibrationUnit, bool calTemperatureMode,
                            bool piezoBurstMode, TensionUnit tensionUnit)
        {
            this.toolID = toolID;
            this.subToolID = subToolID;
            this.delimiter = delimiter;
            this.sw = sw;
            this.serialNumber = serialNumber;
            this.timeUnits = timeUnits;
            this.dateFormat = dateFormat;
            this.dv = dv;
            this.tv = tv;
            this.timeColumns = timeColumns;
            this.pUnits = pUnits;
            this.tUnits = tUnits;
            this.countsRealFlag = countsRealFlag;
            this.pressureColumn = pressureColumn;
            this.temperatureColumn = temperatureColumn;
            this.rtdColumn = rtdColumn;
            this.cclColumn = cclColumn;
            this.timeColumn = timeColumn;
            this.fastPressColumn = fastPressColumn;
            this.timeUnitsString = timeUnitsString;
            this.xaccelcol = xaccelcol;
            this.yaccelcol = yaccelcol;
            this.zaccelcol = zaccelcol;
            this.calDT = calDT;
            this.maxPress = maxPress;
            this.maxTemp = maxTemp;
            this.downholeLabel = downholeLabel;
            this.vibrationUnit = vibrationUnit;
            this.calTemperatureMode = calTemperatureMode;
            this.piezoBurstMode = piezoBurstMode;
            this.tensionUnit = tensionUnit;
        }

        /// <summary>
        /// Passes the value to the delimiter; columns written through this helper are formatted the
        /// same way across the name and unit rows.
        /// </summary>
        private string GetDelimitedString(String sVal)
        {
            return delimiter.GetDelimitedString(sVal);
        }


        /// <summary>
        /// Writes the metadata lines, a blank line, the name row and the unit row in that order. It
        /// does not flush or close the writer. curColumn starts at zero on every call, so repeated
        /// calls assign the same column indices.
        /// </summary>
        public void WriteHeader()
        {
            // Counts the columns written so far, so each tool branch can record where its pressure
            // or temperature column landed.
            int curColumn = 0;
            // Only tool 0x1C with subToolID 0x00, and tool 12 (0x0C) with subToolID 0x03, get the
            // serial number twice, followed by an "RTD" cell. Every other tool gets one serial
            // cell padded with tabs.
            if (((toolID == 0x1C) && (subToolID == 0x00)) ||
                ((toolID == 12) && (subToolID == 0x03)))
                sw.WriteLine("Serial Number of Tool:\t{0}\t{1}\t{2}", serialNumber, serialNumber, "RTD");
            else
                sw.WriteLine("Serial Number of Tool:\t{0}\t\t\t", serialNumber);

            // Adjust for different date formats
            if (dateFormat == (int) DateFormat.MMDDYYYY)
            {
                // Each format writes the date with its own .NET custom pattern and repeats that
                // pattern in parentheses, so a reader can tell month from day.
                sw.WriteLine("Start Date:\t{0:MM/dd/yyyy}\t(MM/dd/yyyy)\t\t", dv);
            }
            else if (dateFormat == (int) DateFormat.DDMMYYYY)
            {
                sw.WriteLine("Start Date:\t{0:dd/MM/yyyy}\t(dd/MM/yyyy)\t\t", dv);
            }
            else if (dateFormat == (int) DateFormat.YYYYMMDD)
            {
                sw.WriteLine("Start Date:\t{0:yyyy/MM/dd}\t(yyyy/MM/dd)\t\t", dv);
            }

            // HH gives 24-hour time, so 14:05:00 stays "14:05:00" and is not shown as 02:05:00.
            sw.WriteLine("Start Time:\t{0:HH:mm:ss}\t(HH:mm:ss 24-hour)\t\t", tv);

            // Adjust for different date formats
            if (dateFormat == (int) DateFormat.MMDDYYYY)
            {
                // Uses the same dateFormat selection as the start date, so both dates in the
                // header always share one layout.
                sw.WriteLine("Calibration Date:\t{0:MM/dd/yyyy}\t(MM/dd/yyyy)\t\t", calDT);
            }
            else if (dateFormat == (int) DateFormat.DDMMYYYY)
            {
                sw.WriteLine("Calibration Date:\t{0:dd/MM/yyyy}\t(dd/MM/yyyy)\t\t", calDT);
            }
            else if (dateFormat == (int) DateFormat.YYYYMMDD)
            {
                sw.WriteLine("Calibration Date:\t{0:yyyy/MM/dd}\t(yyyy/MM/dd)\t\t", calDT);
            }

            // Decimal 22 and 28 are 0x16 and 0x1C, so those two tool IDs skip both calibration
            // maxima lines.
            if ((toolID != 22) && (toolID != 28))
            {
                sw.WriteLine("Max Cal Press:\t{0}\t\t\t", maxPress);
                sw.WriteLine("Max Cal Temp:\t{0}\t\t\t", maxTemp);
            }
            // Only written in counts mode; X2 gives two uppercase hex digits for each byte, so
            // toolID 0x05 with subToolID 0x02 prints "0502".
            if (!countsRealFlag)
                sw.WriteLine("ToolID:\t{0:X2}{1:X2}", toolID, subToolID);
            // Tool 0x1C with subToolID 0x00 always gets a two-cell label line, and falls back to
            // "Internal" and "External" when the label is missing, malformed, or countsRealFlag is
            // true.
            if ((toolID == 0x1C) && (subToolID == 0x00))
            {
                if (!countsRealFlag && !string.IsNullOrEmpty(downholeLabel))
                {
                    // Exactly two parts are required: "A,B" prints A and B, while "A" or "A,B,C"
                    // falls back to the default pair.
                    var splitLabel = downholeLabel.Split(new[] {','});
                    if (splitLabel.Length != 2)
                        sw.WriteLine("Label:\tInternal\tExternal\t\t\t");
                    else
                    {
                        sw.WriteLine(string.Format("Label:\t{0}\t{1}\t\t\t", splitLabel[0], splitLabel[1]));
                    }
                }
                else
                {
                    sw.WriteLine("Label:\tInternal\tExternal\t\t\t");
                }
            }
            else if (!string.IsNullOrEmpty(downholeLabel))
            {
                // Other tools get a label line only when a non-empty label was given.
                sw.WriteLine("Label:\t{0}\t\t\t\t", downholeLabel);
            }

            
            // The empty line separates the metadata block from the column rows.
            sw.WriteLine("");
            //Add date/time columns
            if ((timeColumns == 0) | (timeColumns == 2))
            {
                // timeColumns 0 or 2 adds Date and Real Time. The non-short-circuit | gives the
                // same result here as || because both sides are plain comparisons.
                sw.Write(GetDelimitedString("Date"));
                sw.Write(GetDelimitedString("Real Time"));

                // Two columns are counted, so with timeColumns 0 the first tool column index is 2.
                curColumn += 2;
            }
            if ((timeColumns == 1) | (timeColumns == 2))
            {
                // With timeColumns 2 this is the third time column, which puts the first tool
                // column at index 3.
                sw.Write(GetDelimitedString("Elapsed Time"));

                curColumn += 1;
            }

            //Add main columns
            if (toolID == 0x14) // Downhole Temperature ToolID
            {
                // Seven temperature columns. Only rtdColumn is recorded, pointing at the first of
                // them; curColumn then moves past all seven.
                sw.Write(GetDelimitedString("Temperature"));
                sw.Write(GetDelimitedString("Temperature"));
                sw.Write(GetDelimitedString("Temperature"));
                sw.Write(GetDelimitedString("Temperature"));
                sw.Write(GetDelimitedString("Temperature"));
                sw.Write(GetDelimitedString("Temperature"));
                sw.Write("Temperature");
                // Pressure and temperature index fields keep whatever value they already held for
                // this tool.
                rtdColumn = curColumn;
                curColumn += 7;
            }
            else if (toolID == 0x15) // Piezoelectric ToolID
            {
                // In calibration temperature mode a single Temperature column is written and
                // recorded. Otherwise two vibration columns are written, and no column index field
                // is set.
                if (calTemperatureMode)
                {
                    sw.Write(GetDelimitedString("Temperature"));
                    // In calibration temperature mode only one column is written, and
                    // temperatureColumn is set to curColumn.
                    temperatureColumn = curColumn;
                    curColumn += 1;
                }
                else
                {
                    // No index field is assigned for the vibration columns, so they are located
                    // only by their position after the time columns.
                    sw.Write(GetDelimitedString("Vibration X"));
                    sw.Write(GetDelimitedString("Vibration Y"));
                    curColumn += 2;
                }
            }
            else if (toolID == 0x16) // JewelerToolID
            {
                // Three layouts for toolID 0x16: a single recorded Temperature column in
                // calibration temperature mode, five columns when countsRealFlag is true, and
                // three acceleration columns otherwise.
                if (calTemperatureMode)
                {
                    sw.Write(GetDelimitedString("Temperature"));
                    temperatureColumn = curColumn;
                    curColumn += 1;
                }
                else if (countsRealFlag)
                {
                    // Angle and Rotation appear only in this mode and precede the three
                    // acceleration columns; no column index fields are set.
                    sw.Write(GetDelimitedString("Angle"));
                    sw.Write(GetDelimitedString("Rotation"));
                    sw.Write(GetDelimitedString("XAccel"));
                    sw.Write(GetDelimitedString("YAccel"));
                    sw.Write(GetDelimitedString("ZAccel"));
                    curColumn += 5;
                }
                else
                {
                    sw.Write(GetDelimitedString("XAccel"));
                    sw.Write(GetDelimitedString("YAccel"));
                    sw.Write(GetDelimitedString("ZAccel"));
                    curColumn += 3;
                }
            }
            else if (toolID == 0x04) // Downhole Pressure ToolID
            {
                // Example: with timeColumns 2 (three time columns), pressureColumn becomes 3,
                // temperatureColumn 4, rtdColumn 5, and curColumn ends at 6.
                sw.Write(GetDelimitedString("Pressure"));
                sw.Write(GetDelimitedString("Temperature"));
                sw.Write("Temperature");
                // The indices are assigned after the names are written, but from the same starting
                // curColumn, so they match the written positions.
                pressureColumn = curColumn;
                temperatureColumn = curColumn + 1;
                rtdColumn = curColumn + 2;

                curColumn += 3;
            }
            else if (toolID == 0x05) // CCL ToolID
            {
                // Every subToolID starts with pressure and two temperature columns; the columns
                // written after them depend on subToolID and countsRealFlag.
                sw.Write(GetDelimitedString("Pressure"));
                sw.Write(GetDelimitedString("Temperature"));
                sw.Write(GetDelimitedString("Temperature"));
                // Spinner and full types end with more columns than the plain CCL type, which ends
                // with a single bare CCL entry.
                if (subToolID == 0x01) // Spinner Type
                {
                    sw.Write(GetDelimitedString("CCL"));
                    sw.Write("Flow");
                }
                else if (subToolID == 0x02) // Full Type
                {
                    if (countsRealFlag)
                    {
                        sw.Write(GetDelimitedString("CCL"));
                        sw.Write("Flow");
                    }
                    else
                    {
                        sw.Write(GetDelimitedString("CCL"));
                        sw.Write(GetDelimitedString("XAccel"));
                        sw.Write(GetDelimitedString("YAccel"));
                        sw.Write("ZAccel");
                    }
                }
                else
                {
                    sw.Write("CCL");
                }
                // Example: with timeColumns 0 and subToolID 0x01, pressure is 2, temperature 3,
                // RTD 4, CCL 5, and curColumn ends at 6.
                pressureColumn = curColumn;
                temperatureColumn = curColumn + 1;
                rtdColumn = curColumn + 2;
                cclColumn = curColumn + 3;
                // The base count of 3 is raised by one for subToolID 0x01 and by two for subToolID
                // 0x02 in counts mode.
                curColumn += 3;
                if (subToolID == 0x01)
                    curColumn += 1;
                if ((subToolID == 0x02) && (!countsRealFlag))
                    curColumn += 2;
            }
            else if (toolID == 0x06) // DownholePress-Temp-CCL ToolID
            {
                // Pressure and temperature are always written first. Acoustic subToolID 0x03 adds
                // one XCounts column; other subtypes add up to three acceleration columns,
                // controlled by the flags.
                sw.Write(GetDelimitedString("Pressure"));
                sw.Write(GetDelimitedString("Temperature"));
                if (subToolID == 0x03) // Acoustic Amplitude Decay (AAD)
                    sw.Write(GetDelimitedString("XCounts"));
                else
                {
                    // Each flag is tested on its own, so any mix of axes, from none to all three,
                    // can appear.
                    if (xaccelcol)
                        sw.Write(GetDelimitedString("XAccel"));
                    if (yaccelcol)
                        sw.Write(GetDelimitedString("YAccel"));
                    if (zaccelcol)
                        sw.Write(GetDelimitedString("ZAccel"));
                }
                // curColumn advances by two for pressure and temperature only; the optional
                // columns after them are not counted.
                pressureColumn = curColumn;
                temperatureColumn = curColumn + 1;
                curColumn += 2;
            }
            else if (toolID == 0x0D) // SurfaceTemp-Press-CCL 24bit ToolID
            {
                // The burst pressure column comes third, and its index is stored in
                // fastPressColumn.
                sw.Write(GetDelimitedString("Pressure"));
                sw.Write(GetDelimitedString("Temperature"));
                sw.Write("BurstPressure");
                pressureColumn = curColumn;
                temperatureColumn = curColumn + 1;
                // Example: with timeColumns 1, pressure is 1, temperature 2, fast pressure 3, and
                // curColumn ends at 4.
                fastPressColumn = curColumn + 2;
                curColumn += 3;
            }
            else if (toolID == 0x12 && piezoBurstMode) // Piezoelectric ToolID
            {
                // A single column holds both the pressure and the fast pressure, so both index
                // fields point at the same position.
                sw.Write("Pressure");
                pressureColumn = curColumn;
                fastPressColumn = curColumn;
                curColumn += 1;
            }
            else if ((toolID == 0x07) && (subToolID == 0x03)) // DownholePress-Temp-CCL AD Gamma ToolID
            {
                // The third column is named Events when countsRealFlag is true and Temperature
                // otherwise. Both layouts record only the pressure and temperature indices and
                // advance by three.
                if (countsRealFlag)
                {
                    sw.Write(GetDelimitedString("Pressure"));
                    sw.Write(GetDelimitedString("Temperature"));
                    sw.Write("Events");
                    pressureColumn = curColumn;
                    temperatureColumn = curColumn + 1;
                    curColumn += 3;
                }
                else
                {
                    sw.Write(GetDelimitedString("Pressure"));
                    sw.Write(GetDelimitedString("Temperature"));
                    sw.Write("Temperature");
                    pressureColumn = curColumn;
                    temperatureColumn = curColumn + 1;
                    curColumn += 3;
                }
            }
            else if ((toolID == 0x0C) && (subToolID == 0x03)) // DownholePress-Temp-CCL AD Gamma ToolID
            {
                // Five columns are written: two pressure and temperature pairs and a final bare
                // Temperature. Only the first pair is recorded in the index fields.
                sw.Write(GetDelimitedString("Pressure"));
                sw.Write(GetDelimitedString("Temperature"));
                sw.Write(GetDelimitedString("Pressure"));
                sw.Write(GetDelimitedString("Temperature"));
                sw.Write("Temperature");
                pressureColumn = curColumn;
                temperatureColumn = curColumn + 1;
                curColumn += 5;
            }
            else if (toolID == 0x1C && subToolID == 0x00)
            {
                // Five columns ending in Tension are written in either mode, and pressure and
                // temperature are recorded from the first pair.
                if (countsRealFlag)
                {
                    sw.Write(GetDelimitedString("Pressure"));
                    sw.Write(GetDelimitedString("Temperature"));
                    sw.Write(GetDelimitedString("Pressure"));
                    sw.Write(GetDelimitedString("Temperature"));
                    sw.Write(GetDelimitedString("Tension"));
                    pressureColumn = curColumn;
                    temperatureColumn = curColumn + 1;
                    curColumn += 5;
                }
                else
                {
                    sw.Write(GetDelimitedString("Pressure"));
                    sw.Write(GetDelimitedString("Temperature"));
                    sw.Write(GetDelimitedString("Pressure"));
                    sw.Write(GetDelimitedString("Temperature"));
                    sw.Write(GetDelimitedString("Tension"));
                    pressureColumn = curColumn;
                    temperatureColumn = curColumn + 1;
                    curColumn += 5;
                } 
            }
            else if (toolID == 0x1C && subToolID == 0x01)
            {
                // Axial Force, Torque and Temperature are written, and no column index field is
                // assigned.
                sw.Write(GetDelimitedString("Axial Force"));
                sw.Write(GetDelimitedString("Torque"));
                sw.Write("Temperature");
                curColumn += 3;
            }
            else if (toolID == 0x43 && (subToolID == 0xFD || subToolID == 0xFE))
            {
                // Either subToolID 0xFD or 0xFE gives Pressure, Temperature and Events.
                sw.Write(GetDelimitedString("Pressure"));
                sw.Write(GetDelimitedString("Temperature"));
                sw.Write("Events");
                pressureColumn = curColumn;
                temperatureColumn = curColumn + 1;
                curColumn += 3;
            }
            else
            {
                // Any tool not matched above, including 0x12 without burst mode, gets a plain
                // Pressure and Temperature layout.
                sw.Write(GetDelimitedString("Pressure"));
                sw.Write("Temperature");
                pressureColumn = curColumn;
                temperatureColumn = curColumn + 1; // This is for downhole tools
                curColumn += 2;
            }
            // Ends the name row with the writer's own newline string, so it follows whatever
            // NewLine the writer is set to.
            sw.Write(sw.NewLine);

            
            // The unit row repeats the timeColumns tests, so its time labels line up under the
            // Date, Real Time and Elapsed Time names.
            if ((timeColumns == 0) | (timeColumns == 2))
            {
                // Adjust for different date formats
                if (dateFormat == (int) DateFormat.MMDDYYYY)
                {
                    // The date pattern label follows the same dateFormat choice as the Start Date
                    // line; an unmatched format leaves this cell out while the time label is still
                    // written.
                    sw.Write(GetDelimitedString("(MM/dd/yyyy)"));
                }
                else if (dateFormat == (int) DateFormat.DDMMYYYY)
                {
                    sw.Write(GetDelimitedString("(dd/MM/yyyy)"));
                }
                else if (dateFormat == (int) DateFormat.YYYYMMDD)
                {
                    sw.Write(GetDelimitedString("(yyyy/MM/dd)"));
                }

                // Real Time is labelled with the hh:mm:ss pattern text.
                sw.Write(GetDelimitedString("(hh:mm:ss)"));
            }
            // The elapsed time unit is the caller's timeUnitsString placed in parentheses; for
            // example "sec" gives "(sec)".
            if ((timeColumns == 1) | (timeColumns == 2))
                sw.Write(GetDelimitedString(string.Format("({0})", timeUnitsString)));
            // Seven unit labels follow, one for each temperature column written for this tool in
            // the name row.
            if (toolID == 0x14) // Downhole Temperature ToolID
            {
                if (countsRealFlag)
                {
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits))));
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits))));
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits))));
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits))));
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits))));
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits))));
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits))));
                }
                else
                {
                    // In counts mode each of the seven columns is labelled as RTD counts.
                    sw.Write(GetDelimitedString("(rtdCounts)"));
                    sw.Write(GetDelimitedString("(rtdCounts)"));
                    sw.Write(GetDelimitedString("(rtdCounts)"));
                    sw.Write(GetDelimitedString("(rtdCounts)"));
                    sw.Write(GetDelimitedString("(rtdCounts)"));
                    sw.Write(GetDelimitedString("(rtdCounts)"));
                    sw.Write(GetDelimitedString("(rtdCounts)"));
                }
            }
            else if (toolID == 0x15) // Piezoelectric ToolID
            {
                // The unit branch mirrors the name branch: one temperature label in calibration
                // temperature mode, otherwise two vibration labels.
                if (calTemperatureMode)
                {
                    if (countsRealFlag)
                        sw.Write(
                            GetDelimitedString(string.Format("({0})",
                                                             UnitConverter.GetTemperatureUnitString(tUnits))));
                    else
                        sw.Write(GetDelimitedString("(tCounts)"));
                }
                else
                {
                    // Both vibration columns use the one VibrationUnit, so X and Y always share a
                    // unit.
                    if (countsRealFlag)
                    {
                        sw.Write(
                            GetDelimitedString(string.Format("({0})",
                                                             UnitConverter.GetVibrationUnitString(vibrationUnit))));
                        sw.Write(
                            GetDelimitedString(string.Format("({0})",
                                                             UnitConverter.GetVibrationUnitString(vibrationUnit))));
                    }
                    else
                    {
                        sw.Write(GetDelimitedString("(counts)"));
                        sw.Write(GetDelimitedString("(counts)"));
                    }
                }
            }
            else if (toolID == 0x16) // JewelerToolID
            {
                // The labels follow the same three-way split as the 0x16 name row.
                if (calTemperatureMode)
                {
                    if (countsRealFlag)
                        sw.Write(
                            GetDelimitedString(string.Format("({0})",
                                                             UnitConverter.GetTemperatureUnitString(tUnits))));
                    else
                        sw.Write(GetDelimitedString("(tCounts)"));
                }
                else if (countsRealFlag)
                {
                    // Fixed labels: degrees for Angle and Rotation and g for the three
                    // acceleration columns; none of these depend on the unit settings.
                    sw.Write(GetDelimitedString(string.Format("({0})", "degree")));
                    sw.Write(GetDelimitedString(string.Format("({0})", "degree")));
                    sw.Write(GetDelimitedString(string.Format("({0})", "g")));
                    sw.Write(GetDelimitedString(string.Format("({0})", "g")));
                    sw.Write(GetDelimitedString(string.Format("({0})", "g")));
                }
                else
                {
                    sw.Write(GetDelimitedString("(counts)"));
                    sw.Write(GetDelimitedString("(counts)"));
                    sw.Write(GetDelimitedString("(counts)"));
                }
            }
            else if (toolID == 0x04) // Downhole Pressure ToolID
            {
                // Pressure uses the pUnits string, and both temperature columns use the tUnits
                // string; the last label is written bare, as its name was.
                if (countsRealFlag)
                {
                    sw.Write(GetDelimitedString(string.Format("({0})",
                                                              UnitConverter.GetPressureUnitString(pUnits))));
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits))));
                    // This bare label closes the row for tool 0x04, matching the bare final
                    // Temperature name.
                    sw.Write(
                        string.Format("({0})", UnitConverter.GetTemperatureUnitString(tUnits)));
                }
                else
                {
                    sw.Write(GetDelimitedString("(pCounts)"));
                    sw.Write(GetDelimitedString("(tCounts)"));
                    sw.Write("(rtdCounts)");
                }
            }
            else if (toolID == 0x05) // CCL ToolID
            {
                // Engineering units for the first three columns; the remaining labels depend on
                // subToolID.
                if (countsRealFlag)
                {
                    sw.Write(GetDelimitedString(string.Format("({0})",
                                                              UnitConverter.GetPressureUnitString(pUnits))));
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits))));
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits))));
                    // In engineering mode the spinner and full subtypes share the CCL counts and
                    // rps labels.
                    if ((subToolID == 0x01) || (subToolID == 0x02))
                    {
                        sw.Write(GetDelimitedString("(cclcounts)"));
                        sw.Write("(rps)");
                    }
                    else
                        sw.Write("(cclcounts)");
                }
                else
                {
                    // In counts mode subToolID 0x02 gets one CCL label followed by three flow
                    // count labels.
                    sw.Write(GetDelimitedString("(pCounts)"));
                    sw.Write(GetDelimitedString("(tCounts)"));
                    sw.Write(GetDelimitedString("(rtdCounts)"));
                    if (subToolID == 0x01)
                    {
                        sw.Write(GetDelimitedString("(cclcounts)"));
                        sw.Write("(flowcounts)");
                    }
                    else if (subToolID == 0x02)
                    {
                        sw.Write(GetDelimitedString("(cclcounts)"));
                        sw.Write(GetDelimitedString("(flowcounts)"));
                        sw.Write(GetDelimitedString("(flowcounts)"));
                        sw.Write("(flowcounts)");
                    }
                    else
                        sw.Write("(cclcounts)");
                }
            }
            else if (toolID == 0x06) // DownholePress-Temp-CCL ToolID
            {
                // The optional labels are chosen by the same subToolID test and acceleration flags
                // as the name row, so they line up.
                if (countsRealFlag)
                {
                    sw.Write(GetDelimitedString(string.Format("({0})",
                                                              UnitConverter.GetPressureUnitString(pUnits))));
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits))));
                    // The acoustic column stays raw in both modes.
                    if (subToolID == 0x03) // Acoustic Amplitude Decay (AAD)
                        sw.Write(GetDelimitedString("(raw)"));
                    else
                    {
                        if (xaccelcol)
                            sw.Write(GetDelimitedString(string.Format("({0})", "g")));
                        if (yaccelcol)
                            sw.Write(GetDelimitedString(string.Format("({0})", "g")));
                        if (zaccelcol)
                            sw.Write(GetDelimitedString(string.Format("({0})", "g")));
                    }
                }
                else
                {
                    sw.Write(GetDelimitedString("(pCounts)"));
                    sw.Write(GetDelimitedString("(tCounts)"));
                    if (subToolID == 0x03) // Acoustic Amplitude Decay (AAD)
                        sw.Write(GetDelimitedString("(raw)"));
                    else
                    {
                        // Each axis has its own count label, so a header reader can tell which
                        // axes are present.
                        if (xaccelcol)
                            sw.Write(GetDelimitedString("(xAccelCounts)"));
                        if (yaccelcol)
                            sw.Write(GetDelimitedString("(yAccelCounts)"));
                        if (zaccelcol)
                            sw.Write(GetDelimitedString("(zAccelCounts)"));
                    }
                }
            }
            else if (toolID == 0x0D) // SurfaceTemp-Press-CCL 24bit ToolID
            {
                // The burst pressure column uses the same pressure unit as the main pressure
                // column.
                if (countsRealFlag)
                {
                    sw.Write(GetDelimitedString(string.Format("({0})",
                                                              UnitConverter.GetPressureUnitString(pUnits))));
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits))));
                    sw.Write(GetDelimitedString(string.Format("({0})",
                                                              UnitConverter.GetPressureUnitString(pUnits))));
                }
                else
                {
                    sw.Write(GetDelimitedString("(pCounts)"));
                    sw.Write(GetDelimitedString("(tCounts)"));
                    sw.Write("(pCounts)");
                }
            }
            else if (toolID == 0x12 && piezoBurstMode) // Piezoelectric ToolID
            {
                // This is the only label for this layout, so it is written without the delimiter
                // wrapper.
                sw.Write(countsRealFlag
                              ? string.Format("({0})", UnitConverter.GetPressureUnitString(pUnits))
                              : "(pCounts)");
            }
            else if ((toolID == 0x07) && (subToolID == 0x03)) // DownholePress-Temp-CCL AD Gamma ToolID
            {
                // The labels depend on countsRealFlag, just as the third column name does for this
                // tool.
                if (countsRealFlag)
                {
                    sw.Write(GetDelimitedString(string.Format("({0})",
                                                              UnitConverter.GetPressureUnitString(pUnits))));
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits))));
                    // The Events column gets an empty unit label in engineering mode.
                    sw.Write("");
                }
                else
                {
                    sw.Write(GetDelimitedString("(pCounts)"));
                    sw.Write(GetDelimitedString("(tCounts)"));
                    sw.Write("(rtdCounts)");
                }
            }
            else if ((toolID == 0x0C) && (subToolID == 0x03)) // DownholePress-Temp-CCL AD Gamma ToolID
            {
                // Pressure and temperature labels are written twice, once for each pair of
                // columns, and a bare temperature label ends the row.
                if (countsRealFlag)
                {
                    sw.Write(GetDelimitedString(string.Format("({0})",
                                                              UnitConverter.GetPressureUnitString(pUnits))));
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits))));
                    sw.Write(GetDelimitedString(string.Format("({0})",
                                                              UnitConverter.GetPressureUnitString(pUnits))));
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits))));
                    sw.Write(
                        string.Format("({0})", UnitConverter.GetTemperatureUnitString(tUnits)));
                }
                else
                {
                    sw.Write(GetDelimitedString("(pCounts)"));
                    sw.Write(GetDelimitedString("(tCounts)"));
                    sw.Write(GetDelimitedString("(pCounts)"));
                    sw.Write(GetDelimitedString("(tCounts)"));
                    sw.Write("(rtdCounts)");
                }
            }
            else if (toolID == 0x1C && subToolID == 0x00)
            {
                // The fifth label is the abbreviation UnitConverter returns for tensionUnit.
                if (countsRealFlag)
                {
                    sw.Write(GetDelimitedString(string.Format("({0})",
                                                              UnitConverter.GetPressureUnitString(pUnits)))); //Pressure
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits)))); //Temp
                    sw.Write(GetDelimitedString(string.Format("({0})",
                                                              UnitConverter.GetPressureUnitString(pUnits))));
                    sw.Write(
                        GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits)))); //RTD Temp
                    // Tension has its own unit enum, separate from pressure and temperature.
                    sw.Write(GetDelimitedString(string.Format("({0})",
                                                              UnitConverter.GetTensionUnitAbbreviation(tensionUnit))));

                }
                else
                {
                    sw.Write(GetDelimitedString("(pCounts)"));
                    sw.Write(GetDelimitedString("(tCounts)"));
                    sw.Write(GetDelimitedString("(pCounts)"));
                    sw.Write(GetDelimitedString("(tCounts)"));
                    sw.Write(GetDelimitedString("(counts)"));
                }
            }
            else if (toolID == 0x1C && subToolID == 0x01)
            {
                // The force and torque labels are fixed strings, while temperature follows tUnits.
                if (countsRealFlag)
                {
                    // Tension and torque do not read any unit setting, so changing the pressure or
                    // tension unit leaves these labels as they are.
                    sw.Write(GetDelimitedString(string.Format("({0})", "lbf"))); //Tension
                    sw.Write(GetDelimitedString(string.Format("({0})", "lb-ft"))); //Torque
                    sw.Write(GetDelimitedString(string.Format("({0})",
                                                         UnitConverter.GetTemperatureUnitString(tUnits))));
                }
                else
                {
                    sw.Write(GetDelimitedString("(counts)"));
                    sw.Write(GetDelimitedString("(counts)"));
                    sw.Write(GetDelimitedString("(counts)"));
                }
            }
            else if (toolID == 0x43 && (subToolID == 0xFD || subToolID == 0xFE))
            {
                // Two unit labels are written for this tool in either mode, one for pressure and
                // one for temperature.
                if (countsRealFlag)
                {
                    sw.Write(GetDelimitedString(string.Format("({0})",
                                                              UnitConverter.GetPressureUnitString(pUnits))));
                    sw.Write(string.Format("({0})", UnitConverter.GetTemperatureUnitString(tUnits)));
                }
                else
                {
                    sw.Write(GetDelimitedString("(pCounts)"));
                    sw.Write(GetDelimitedString("(tCounts)"));
                }
            }
            else
            {
                // The default layout labels the pressure and temperature columns, and the last
                // label is written bare, like the last name.
                if (countsRealFlag)
                {
                    sw.Write(GetDelimitedString(string.Format("({0})",
                                                              UnitConverter.GetPressureUnitString(pUnits))));
                    sw.Write(string.Format("({0})", UnitConverter.GetTemperatureUnitString(tUnits)));
                }
                else
                {
                    sw.Write(GetDelimitedString("(pCounts)"));
                    sw.Write("(tCounts)");
                }
            }
            // Ends the unit row. Data rows written after this header start on the next line.
            sw.Write(sw.NewLine);
        }
    }
}
