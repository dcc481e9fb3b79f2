/*
 * Writes the text header that comes before converted telemetry data. It has a preamble with tool
 * serial numbers, start date and start time, then a row of column names and a row of unit labels.
 * The header methods read state fixed in the constructor: the output writer, the date format, the
 * time-column mode, the time-unit text, the card holding sensor layout and labels, and the object
 * supplying measurement units. WriteHeader covers every reading on the card. The overload taking a
 * gauge address covers one gauge's sensors and may add a label row. The voltage-and-current
 * variant puts two surface box columns ahead of that gauge's sensors. Column cells pass through
 * the injected delimiter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Mercury.Lib.HighLevel.Conversion.Telemetry;
using SharedLibs.Conversions;

namespace Mercury.Lib.HighLevel.Conversion
{
    /// <summary>
    /// Implements IHeaderWriter. It holds no state beyond its constructor arguments, so each header
    /// method can be called on its own and writes straight to the stream it was given.
    /// </summary>
    public class TelemHeaderWriter : IHeaderWriter
    {
        byte toolID;
        IDelimiter delimiter;
        StreamWriter sw1;
        /// <summary>
        /// Raw time-unit code. It is only used in the constructor, cast to TimeUnit to build
        /// timeUnitsString.
        /// </summary>
        int timeUnits;
        /// <summary>
        /// Raw date-format code, compared against DateFormat values cast to int. If it matches none
        /// of the three handled formats, no Start Date line is written and the unit row gets no
        /// date cell, while "(hh:mm:ss)" is still written.
        /// </summary>
        int dateFormat;
        /// <summary>
        /// Only the date part of this value is printed, using the chosen date pattern.
        /// </summary>
        DateTime dv;
        /// <summary>
        /// Only the time part of this value is printed, always as 24-hour HH:mm:ss.
        /// </summary>
        DateTime tv;
        /// <summary>
        /// Source of serial numbers, reading descriptions, per-gauge sensor lists, tool type and
        /// label strings for the headers.
        /// </summary>
        TelemetryCard tc;
        /// <summary>
        /// Supplies the pressure, temperature, acceleration, voltage and current unit settings, and
        /// the ToolID that decides whether a label row is written.
        /// </summary>
        Logger log;
        /// <summary>
        /// Selects time columns: 0 writes Date and Real Time, 1 writes Elapsed Time, 2 writes all
        /// three. Any other value writes no time columns.
        /// </summary>
        int timeColumns;
        /// <summary>
        /// Cached display text for the elapsed-time unit. It is placed in parentheses on the unit
        /// row under Elapsed Time.
        /// </summary>
        string timeUnitsString;

        /// <summary>
        /// Only stores its arguments and does no validation. A null writer is accepted and makes
        /// every header method return without output.
        /// </summary>
        public TelemHeaderWriter(byte toolID, IDelimiter Delimiter, StreamWriter sw1, int timeUnit, int dateFormatUnit, DateTime dv, DateTime tv, TelemetryCard tc, Logger log, int timeColumns)
        {
            this.timeColumns = timeColumns;
            this.timeUnits = timeUnit;
            this.dateFormat = dateFormatUnit;
            // Computed once here so each header call reuses the same unit text instead of
            // converting timeUnit again.
            this.timeUnitsString = UnitConverter.GetTimeUnitString((TimeUnit)timeUnit);
            this.delimiter = Delimiter;
            this.toolID = toolID;
            this.sw1 = sw1;
            this.dv = dv;
            this.tv = tv;
            this.tc = tc;
            this.log = log;
        }

        /// <summary>
        /// Builds the header for every reading on the card. It writes the preamble, a blank line,
        /// the column-name row, then the unit row, using the same skip rule in both sensor loops.
        /// </summary>
        public void WriteHeader()
        {
            // With no output stream there is nothing to write, so the whole header is skipped
            // silently.
            if (sw1 == null)
                return;

            // All gauge serial numbers go on one line, joined by tabs, after the fixed label.
            sw1.WriteLine("Serial Number of Tool:\t{0}\t\t", tc.GetAllGaugeSerialNumbers("\t"));

            // The chosen pattern is written next to the date so a reader knows whether 03/04 means
            // March or April.
            if (dateFormat == (int)DateFormat.MMDDYYYY)
                sw1.WriteLine("Start Date:\t{0:MM/dd/yyyy}\t(MM/dd/yyyy)\t\t", dv);
            else if (dateFormat == (int)DateFormat.DDMMYYYY)
                sw1.WriteLine("Start Date:\t{0:dd/MM/yyyy}\t(dd/MM/yyyy)\t\t", dv);
            else if (dateFormat == (int)DateFormat.YYYYMMDD)
                sw1.WriteLine("Start Date:\t{0:yyyy/MM/dd}\t(yyyy/MM/dd)\t\t", dv);
            // The time always uses the 24-hour pattern, whatever the date format is.
            sw1.WriteLine("Start Time:\t{0:HH:mm:ss}\t(HH:mm:ss 24-hour)\t\t", tv);

            // The blank line separates the preamble from the column rows.
            sw1.WriteLine("");

            // The non-short-circuit | gives the same result as || here because both operands are
            // plain comparisons. Modes 0 and 2 produce the two real-time columns.
            if (timeColumns == 0 | timeColumns == 2)
            {
                sw1.Write(GetDelimitedString("Date"));

                sw1.Write(GetDelimitedString("Real Time"));
            }

            // Modes 1 and 2 produce the elapsed-time column. With mode 2 it comes after Date and
            // Real Time.
            if (timeColumns == 1 | timeColumns == 2)
            {
                sw1.Write(GetDelimitedString("Elapsed Time"));
            }

            // Column order follows the enumeration order of tc.ReadingInfos. The unit loop below
            // walks the same collection, so its unit cells come out in the same order.
            foreach (KeyValuePair<byte, ReadingInfo> v in tc.ReadingInfos)
            {
                SBSensorType rd = v.Value.SensorType;
                // Skips sensor type 0 and every type whose underlying value lies above
                // TWENTY_MA_ASSOCIATED_VALUE and at or below
                // SINGLE_GAUGE_QUARTZ_PERMANENT_PRESSURE. The comparison uses the enum's numeric
                // values, so reordering SBSensorType changes which columns are dropped.
                if (rd == 0 || (rd > SBSensorType.TWENTY_MA_ASSOCIATED_VALUE && rd <= SBSensorType.SINGLE_GAUGE_QUARTZ_PERMANENT_PRESSURE))
                    continue;
                sw1.Write(GetDelimitedString(Enums.getDeviceSensorTypeString(v.Value.SensorType)));
            }
            // Ends the column-name row before the unit row begins.
            sw1.WriteLine();

            // The unit row mirrors the time columns above: a date pattern cell when the format is
            // recognised, then a time cell.
            if (timeColumns == 0 | timeColumns == 2)
            {
                if (dateFormat == (int)DateFormat.MMDDYYYY)
                    sw1.Write(GetDelimitedString("(MM/dd/yyyy)"));
                else if (dateFormat == (int)DateFormat.DDMMYYYY)
                    sw1.Write(GetDelimitedString("(dd/MM/yyyy)"));
                else if (dateFormat == (int)DateFormat.YYYYMMDD)
                    sw1.Write(GetDelimitedString("(yyyy/MM/dd)"));
                sw1.Write(GetDelimitedString("(hh:mm:ss)"));
            }

            // The elapsed column's unit comes from the time unit chosen at construction, for
            // example "(" + timeUnitsString + ")".
            if (timeColumns == 1 | timeColumns == 2)
            {
                sw1.Write(GetDelimitedString(string.Format("({0})", timeUnitsString)));
            }
            SBSensorType sensType;
            // Uses the same collection and the same skip test as the name loop, so each unit cell
            // lines up with a written sensor column.
            foreach (KeyValuePair<byte, ReadingInfo> v in tc.ReadingInfos)
            {
                sensType = v.Value.SensorType;
                if (sensType == 0 || (sensType > SBSensorType.TWENTY_MA_ASSOCIATED_VALUE && sensType <= SBSensorType.SINGLE_GAUGE_QUARTZ_PERMANENT_PRESSURE))
                    continue;
                // Picks the unit text by sensor family. The 4–20 mA associated and input values
                // are grouped with pressure and so get the pressure unit.
                switch (sensType)
                {
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_PRESSURE):
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_PRESSURE):
                    case (SBSensorType.SINGLE_GAUGE_QUARTZ_PERMANENT_PRESSURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_PRESSURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_PRESSURE_2):
                    case (SBSensorType.MULTI_GAUGE_QUARTZ_PERMANENT_PRESSURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_PRESSURE):
                    case (SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_PRESSURE_1):
                    case (SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_PRESSURE_2):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_PRESSURE_1):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_PRESSURE_2):
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_SURFACE_PRESSURE):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_PRESSURE_TOP):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_PRESSURE_BOTTOM):
                    case (SBSensorType.SEAL_WELL_SRO_PRESSURE):
                    case (SBSensorType.FOUR_MA_ASSOCIATED_VALUE):
                    case (SBSensorType.TWENTY_MA_ASSOCIATED_VALUE):
                    case (SBSensorType.FOUR_TWENTY_INPUT_VALUE):
                    case (SBSensorType.SINGLE_GAUGE_QUARTZ_SURFACE_PRESSURE):
                        // The pressure unit comes from the log settings at call time and is
                        // wrapped in parentheses.
                        sw1.Write(GetDelimitedString("(" + Enums.getDevicePressureUnitString(log.PressureUnit) + ")"));
                        break;
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_TEMPERATURE):
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE):
                    case (SBSensorType.SINGLE_GAUGE_QUARTZ_PERMANENT_TEMPERATURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_TEMPERATURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_TEMPERATURE_2):
                    case (SBSensorType.MULTI_GAUGE_QUARTZ_PERMANENT_TEMPERATURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE):
                    case (SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_TEMPERATURE_1):
                    case (SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_TEMPERATURE_2):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_TEMPERATURE_1):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_TEMPERATURE_2):
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_SURFACE_TEMPERATURE):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE_TOP):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE_BOTTOM):
                    case (SBSensorType.SEAL_WELL_SRO_TEMPERATURE):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_INTERNAL_TEMPERATURE):
                    case (SBSensorType.DATAEXEL_TEMPERATURE):
                    case (SBSensorType.SINGLE_GAUGE_QUARTZ_SURFACE_TEMPERATURE):
                        // Temperature sensors take their unit from the log's TemperatureUnit
                        // setting.
                        sw1.Write(GetDelimitedString("(" + Enums.getDeviceTemperatureUnitString(log.TemperatureUnit) + ")"));
                        break;
                    case (SBSensorType.SEAL_WELL_SRO_RTD_1):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_2):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_3):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_4):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_5):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_6):
                        // The RTD channels get the same temperature unit as the group above.
                        sw1.Write(GetDelimitedString("(" + Enums.getDeviceTemperatureUnitString(log.TemperatureUnit) + ")"));
                        break;
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X):
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_X):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_Y):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_Z):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Z):
                        // Vibration axes are labelled with the log's acceleration unit.
                        sw1.Write(GetDelimitedString("(" + Enums.getDeviceAccelerationUnitString(log.AccelerationUnit) + ")"));
                        break;
                    case (SBSensorType.MULTI_GAUGE_QUARTZ_BAROMETER):
                        // The barometer column is always labelled psia, whatever the log's
                        // pressure unit is.
                        sw1.Write(GetDelimitedString("(psia)"));
                        break;
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_MAGNITUDE):
                        // The magnitude column always carries the fixed label g^2.
                        sw1.Write(GetDelimitedString("(g^2)"));
                        break;
                    default:
                        // For unlisted types, a unit cell is written only when the sensor's
                        // display name is exactly "Voltage". Any other unlisted type gets no unit
                        // cell.
                        if (Enums.getDeviceSensorTypeString(v.Value.SensorType) == "Voltage")
                        {
                            sw1.Write(GetDelimitedString("(Volts)"));
                        }
                        break;
                }
            }
            // Ends the unit row and the header.
            sw1.WriteLine("");
        }

        /// <summary>
        /// Writes the header for one gauge, identified by its address key in tc.GaugeSerialNumbers
        /// and tc.Gauges. It adds a tab-separated label row when the log's tool is an IWIS
        /// telemetry card or a temperature card.
        /// </summary>
        public void WriteHeader(byte GaugeAddress)
        {
            if (sw1 == null)
                return;

            // Only this gauge's serial number is written, looked up by its address.
            sw1.WriteLine("Serial Number of Tool:\t{0}\t\t\t", tc.GaugeSerialNumbers[GaugeAddress]);

            if (dateFormat == (int)DateFormat.MMDDYYYY)
                sw1.WriteLine("Start Date:\t{0:MM/dd/yyyy}\t(MM/dd/yyyy)\t\t", dv);
            else if (dateFormat == (int)DateFormat.DDMMYYYY)
                sw1.WriteLine("Start Date:\t{0:dd/MM/yyyy}\t(dd/MM/yyyy)\t\t", dv);
            else if (dateFormat == (int)DateFormat.YYYYMMDD)
                sw1.WriteLine("Start Date:\t{0:yyyy/MM/dd}\t(yyyy/MM/dd)\t\t", dv);
            sw1.WriteLine("Start Time:\t{0:HH:mm:ss}\t(HH:mm:ss 24-hour)\t\t", tv);

            // The label row depends on log.ToolID, but the switch below picks the label layout
            // from tc.ToolID.
            if (log.ToolID == (byte)SBToolType.IWIS_TELEMETRY_CARD || log.ToolID == (byte)SBToolType.TEMPERATURE_CARD)
           {
                // The label row is written with literal tabs rather than through the delimiter.
                sw1.Write("Label:\t");
                // Labels for gauge sensors begin at index 2 of tc.Labels, so the running offset
                // starts there.
                int i = 2;
                // Adds the sensor count of every gauge enumerated before this address. For
                // example, gauges {1: 3 sensors, 2: 2 sensors} with address 2 give i = 2 + 3 = 5,
                // so labels 5 and 6 are written. Every list entry is counted, including types that
                // the column loops skip.
                foreach (KeyValuePair<byte, List<SBSensorType>> Pair in tc.Gauges)
                {
                    if (Pair.Key == GaugeAddress)
                        break;
                    i += Pair.Value.Count; //labels start from index of 2. Ex. Label	Serial Number		Label1	Label2
                }
                // Decides which slice of tc.Labels to print, based on the card's own tool type.
                switch ((SBToolType)tc.ToolID)
                {
                    case SBToolType.IWIS_TELEMETRY_CARD:
                    case SBToolType.PERMANENT_TELEMETRY_CARD:
                    case SBToolType.PERMANENT_TELEMETRY_CARD_V1:
                    case SBToolType.PERMANENT_TELEMETRY_CARD_V2:
                    case SBToolType.PERMANENT_TEMEMETRY_CARD_MULTI:
                    case SBToolType.PERMANENT_TEMEMETRY_CARD_MULTI_V2:
                    case SBToolType.MODBUS_SURFACEBOX:
                        // Writes one label per sensor in this gauge's list, continuing from the
                        // offset worked out above.
                        for (int j = 0; j < tc.Gauges[GaugeAddress].Count; j++)
                        {
                            sw1.Write(tc.Labels[i] + "\t");
                            i++;
                        }
                        break;

                    // Temperature and 4–20 mA cards write no labels, so their Label line holds
                    // only the prefix.
                    case SBToolType.TEMPERATURE_CARD:
                        break;
                    case SBToolType.FOURTO20MA_CARD_OUTPUT:
                        break;
                    case SBToolType.FOURTO20MA_CARD_INPUT:
                        break;
                    case SBToolType.QUARTZ_PRESSURE_TRANSMITTER:
                    case SBToolType.QUARTZ_PRESSURE_TRANSMITTER_MELNOZO:
                    case SBToolType.PIEZO_PRESSURE_TRANSMITTER:
                    case SBToolType.PIEZO_PRESSURE_TRANSMITTER_BUBBLE_TUBE:
                    case SBToolType.PIEZO_PRESSURE_TRANSMITTER_V1:
                        // Transmitters ignore the gauge offset and print the first NoOfReadings
                        // labels from index 0.
                        for (int j = 0; j < tc.NoOfReadings; j++)
                        {
                            sw1.Write(tc.Labels[j] + "\t");
                        }
                        break;
                }
                // Ends the label row. The blank line below is written whether or not a label row
                // appeared.
                sw1.WriteLine();
            }

            sw1.WriteLine("");

            if (timeColumns == 0 | timeColumns == 2)
            {
                sw1.Write(GetDelimitedString("Date"));

                sw1.Write(GetDelimitedString("Real Time"));
            }

            if (timeColumns == 1 | timeColumns == 2)
            {
                sw1.Write(GetDelimitedString("Elapsed Time"));
            }

            // Column names come only from this gauge's sensor list, in list order, with the same
            // skip rule as WriteHeader.
            foreach (SBSensorType v in tc.Gauges[GaugeAddress])
            {
                SBSensorType rd = v;
                if (rd == 0 || (rd > SBSensorType.TWENTY_MA_ASSOCIATED_VALUE && rd <= SBSensorType.SINGLE_GAUGE_QUARTZ_PERMANENT_PRESSURE))
                    continue;
                sw1.Write(GetDelimitedString(Enums.getDeviceSensorTypeString(v)));
            }
            sw1.WriteLine();

            if (timeColumns == 0 | timeColumns == 2)
            {
                if (dateFormat == (int)DateFormat.MMDDYYYY)
                    sw1.Write(GetDelimitedString("(MM/dd/yyyy)"));
                else if (dateFormat == (int)DateFormat.DDMMYYYY)
                    sw1.Write(GetDelimitedString("(dd/MM/yyyy)"));
                else if (dateFormat == (int)DateFormat.YYYYMMDD)
                    sw1.Write(GetDelimitedString("(yyyy/MM/dd)"));
                sw1.Write(GetDelimitedString("(hh:mm:ss)"));
            }

            if (timeColumns == 1 | timeColumns == 2)
            {
                sw1.Write(GetDelimitedString(string.Format("({0})", timeUnitsString)));
            }

            // Repeats the name loop's skip test over the same list, so units stay in step with the
            // written names.
            foreach (SBSensorType v in tc.Gauges[GaugeAddress])
            {
                if (v == 0 || (v > SBSensorType.TWENTY_MA_ASSOCIATED_VALUE && v <= SBSensorType.SINGLE_GAUGE_QUARTZ_PERMANENT_PRESSURE))
                    continue;
                // The sensor-to-unit mapping is the same as in WriteHeader.
                switch (v)
                {
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_PRESSURE):
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_PRESSURE):
                    case (SBSensorType.SINGLE_GAUGE_QUARTZ_PERMANENT_PRESSURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_PRESSURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_PRESSURE_2):
                    case (SBSensorType.MULTI_GAUGE_QUARTZ_PERMANENT_PRESSURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_PRESSURE):
                    case (SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_PRESSURE_1):
                    case (SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_PRESSURE_2):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_PRESSURE_1):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_PRESSURE_2):
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_SURFACE_PRESSURE):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_PRESSURE_TOP):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_PRESSURE_BOTTOM):
                    case (SBSensorType.SEAL_WELL_SRO_PRESSURE):
                    case (SBSensorType.FOUR_MA_ASSOCIATED_VALUE):
                    case (SBSensorType.TWENTY_MA_ASSOCIATED_VALUE):
                    case (SBSensorType.FOUR_TWENTY_INPUT_VALUE):
                    case (SBSensorType.SINGLE_GAUGE_QUARTZ_SURFACE_PRESSURE):
                        sw1.Write(GetDelimitedString("(" + Enums.getDevicePressureUnitString(log.PressureUnit) + ")"));
                        break;
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_TEMPERATURE):
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE):
                    case (SBSensorType.SINGLE_GAUGE_QUARTZ_PERMANENT_TEMPERATURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_TEMPERATURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_TEMPERATURE_2):
                    case (SBSensorType.MULTI_GAUGE_QUARTZ_PERMANENT_TEMPERATURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE):
                    case (SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_TEMPERATURE_1):
                    case (SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_TEMPERATURE_2):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_TEMPERATURE_1):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_TEMPERATURE_2):
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_SURFACE_TEMPERATURE):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE_TOP):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE_BOTTOM):
                    case (SBSensorType.SEAL_WELL_SRO_TEMPERATURE):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_INTERNAL_TEMPERATURE):
                    case (SBSensorType.DATAEXEL_TEMPERATURE):
                    case (SBSensorType.SINGLE_GAUGE_QUARTZ_SURFACE_TEMPERATURE):
                        sw1.Write(GetDelimitedString("(" + Enums.getDeviceTemperatureUnitString(log.TemperatureUnit) + ")"));
                        break;
                    case (SBSensorType.SEAL_WELL_SRO_RTD_1):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_2):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_3):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_4):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_5):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_6):
                        sw1.Write(GetDelimitedString("(" + Enums.getDeviceTemperatureUnitString(log.TemperatureUnit) + ")"));
                        break;
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X):
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_X):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_Y):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_Z):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Z):
                        sw1.Write(GetDelimitedString("(" + Enums.getDeviceAccelerationUnitString(log.AccelerationUnit) + ")"));
                        break;
                    case (SBSensorType.MULTI_GAUGE_QUARTZ_BAROMETER):
                        sw1.Write(GetDelimitedString("(psia)"));
                        break;
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_MAGNITUDE):
                        sw1.Write(GetDelimitedString("(g^2)"));
                        break;
                    default:
                        if (Enums.getDeviceSensorTypeString(v) == "Voltage")
                        {
                            sw1.Write(GetDelimitedString("(Volts)"));
                        }
                        break;
                }
            }
            sw1.WriteLine("");
        }

        /// <summary>
        /// Sends every header cell through the injected IDelimiter, so the delimiter alone decides
        /// how cells are separated.
        /// </summary>
        string GetDelimitedString(string sVal)
        {
            return delimiter.GetDelimitedString(sVal);
        }

        /// <summary>
        /// Like the gauge-address overload, but it writes surface box input voltage and tool
        /// current columns straight after the time columns. Its sensor loops use a different
        /// filter: only SUCCESS_FAILURE_COUNTER and NONE are dropped from the name row.
        /// </summary>
        public void WriteHeaderWithVoltageAndCurrent(byte GaugeAddress)
        {
            if (sw1 == null)
                return;

            sw1.WriteLine("Serial Number of Tool:\t{0}\t\t\t", tc.GaugeSerialNumbers[GaugeAddress]);

            if (dateFormat == (int)DateFormat.MMDDYYYY)
                sw1.WriteLine("Start Date:\t{0:MM/dd/yyyy}\t(MM/dd/yyyy)\t\t", dv);
            else if (dateFormat == (int)DateFormat.DDMMYYYY)
                sw1.WriteLine("Start Date:\t{0:dd/MM/yyyy}\t(dd/MM/yyyy)\t\t", dv);
            else if (dateFormat == (int)DateFormat.YYYYMMDD)
                sw1.WriteLine("Start Date:\t{0:yyyy/MM/dd}\t(yyyy/MM/dd)\t\t", dv);
            sw1.WriteLine("Start Time:\t{0:HH:mm:ss}\t(HH:mm:ss 24-hour)\t\t", tv);

            // The label-row logic, including the offset that starts at 2, matches the
            // gauge-address overload.
            if (log.ToolID == (byte)SBToolType.IWIS_TELEMETRY_CARD || log.ToolID == (byte)SBToolType.TEMPERATURE_CARD)
            {
                sw1.Write("Label:\t");
                int i = 2;
                foreach (KeyValuePair<byte, List<SBSensorType>> Pair in tc.Gauges)
                {
                    if (Pair.Key == GaugeAddress)
                        break;
                    i += Pair.Value.Count; //labels start from index of 2. Ex. Label	Serial Number		Label1	Label2
                }
                switch ((SBToolType)tc.ToolID)
                {
                    case SBToolType.IWIS_TELEMETRY_CARD:
                    case SBToolType.PERMANENT_TELEMETRY_CARD:
                    case SBToolType.PERMANENT_TELEMETRY_CARD_V1:
                    case SBToolType.PERMANENT_TELEMETRY_CARD_V2:
                    case SBToolType.PERMANENT_TEMEMETRY_CARD_MULTI:
                    case SBToolType.PERMANENT_TEMEMETRY_CARD_MULTI_V2:
                    case SBToolType.MODBUS_SURFACEBOX:
                        for (int j = 0; j < tc.Gauges[GaugeAddress].Count; j++)
                        {
                            sw1.Write(tc.Labels[i] + "\t");
                            i++;
                        }
                        break;

                    case SBToolType.TEMPERATURE_CARD:
                        break;
                    case SBToolType.FOURTO20MA_CARD_OUTPUT:
                        break;
                    case SBToolType.FOURTO20MA_CARD_INPUT:
                        break;
                    case SBToolType.QUARTZ_PRESSURE_TRANSMITTER:
                    case SBToolType.QUARTZ_PRESSURE_TRANSMITTER_MELNOZO:
                    case SBToolType.PIEZO_PRESSURE_TRANSMITTER:
                    case SBToolType.PIEZO_PRESSURE_TRANSMITTER_BUBBLE_TUBE:
                    case SBToolType.PIEZO_PRESSURE_TRANSMITTER_V1:
                        for (int j = 0; j < tc.NoOfReadings; j++)
                        {
                            sw1.Write(tc.Labels[j] + "\t");
                        }
                        break;
                }
                sw1.WriteLine();
            }

            sw1.WriteLine("");

            if (timeColumns == 0 | timeColumns == 2)
            {
                sw1.Write(GetDelimitedString("Date"));

                sw1.Write(GetDelimitedString("Real Time"));
            }

            if (timeColumns == 1 | timeColumns == 2)
            {
                sw1.Write(GetDelimitedString("Elapsed Time"));
            }

            // These two columns are always present, whatever sensors the gauge reports. Their
            // names come from the same lookup used for sensor columns.
            sw1.Write(GetDelimitedString(Enums.getDeviceSensorTypeString(Mercury.Lib.HighLevel.Conversion.Telemetry.SBSensorType.SURFACE_BOX_INPUT_VOLTAGE)));
            sw1.Write(GetDelimitedString(Enums.getDeviceSensorTypeString(Mercury.Lib.HighLevel.Conversion.Telemetry.SBSensorType.SURFACE_BOX_TOOL_CURRENT)));


            // No numeric range filter is applied here, unlike the other two methods, so every
            // sensor in the list is considered.
            foreach (SBSensorType v in tc.Gauges[GaugeAddress])
            {
                // The break cases only leave the switch, so those sensors still reach the Write
                // below. Only the continue case skips a column.
                switch ((SBSensorType)v)
                {
                    case (Mercury.Lib.HighLevel.Conversion.Telemetry.SBSensorType.SEAL_WELL_SRO_TEMPERATURE):
                    case (Mercury.Lib.HighLevel.Conversion.Telemetry.SBSensorType.SEAL_WELL_SRO_RTD_INTERNAL_TEMPERATURE):
                    case (Mercury.Lib.HighLevel.Conversion.Telemetry.SBSensorType.SEAL_WELL_SRO_RTD_1):
                    case (Mercury.Lib.HighLevel.Conversion.Telemetry.SBSensorType.SEAL_WELL_SRO_RTD_2):
                    case (Mercury.Lib.HighLevel.Conversion.Telemetry.SBSensorType.SEAL_WELL_SRO_RTD_3):
                    case (Mercury.Lib.HighLevel.Conversion.Telemetry.SBSensorType.SEAL_WELL_SRO_RTD_4):
                    case (Mercury.Lib.HighLevel.Conversion.Telemetry.SBSensorType.SEAL_WELL_SRO_RTD_5):
                    case (Mercury.Lib.HighLevel.Conversion.Telemetry.SBSensorType.SEAL_WELL_SRO_RTD_6):
                    case (Mercury.Lib.HighLevel.Conversion.Telemetry.SBSensorType.DATAEXEL_TEMPERATURE):
                        break;
                    case (Mercury.Lib.HighLevel.Conversion.Telemetry.SBSensorType.SURFACE_BOX_INPUT_VOLTAGE):
                    case (Mercury.Lib.HighLevel.Conversion.Telemetry.SBSensorType.SURFACE_BOX_TOOL_CURRENT):
                        break;
                    case Mercury.Lib.HighLevel.Conversion.Telemetry.SBSensorType.SUCCESS_FAILURE_COUNTER:
                    case Mercury.Lib.HighLevel.Conversion.Telemetry.SBSensorType.NONE:
                        // Counter and NONE entries produce no name column.
                        continue;
                    default:
                        break;
                }
                // Reached for every type that is not skipped above, including any surface box
                // voltage or current entry in the gauge list.
                sw1.Write(GetDelimitedString(Enums.getDeviceSensorTypeString(v)));
            }
            sw1.WriteLine();

            if (timeColumns == 0 | timeColumns == 2)
            {
                if (dateFormat == (int)DateFormat.MMDDYYYY)
                    sw1.Write(GetDelimitedString("(MM/dd/yyyy)"));
                else if (dateFormat == (int)DateFormat.DDMMYYYY)
                    sw1.Write(GetDelimitedString("(dd/MM/yyyy)"));
                else if (dateFormat == (int)DateFormat.YYYYMMDD)
                    sw1.Write(GetDelimitedString("(yyyy/MM/dd)"));
                sw1.Write(GetDelimitedString("(hh:mm:ss)"));
            }

            if (timeColumns == 1 | timeColumns == 2)
            {
                sw1.Write(GetDelimitedString(string.Format("({0})", timeUnitsString)));
            }


            // Unit cells for the two fixed columns come from the log's VoltsUnit and CurrentUnit,
            // in the same order as their names.
            sw1.Write(GetDelimitedString("(" + Enums.getDeviceVoltUnitString(log.VoltsUnit) + ")"));
            sw1.Write(GetDelimitedString("(" + Enums.getDeviceCurrentUnitString(log.CurrentUnit) + ")"));

            // This unit loop has no skip test. NONE and SUCCESS_FAILURE_COUNTER fall to the
            // default branch and add a cell only if their display name is "Voltage".
            foreach (SBSensorType v in tc.Gauges[GaugeAddress])
            {
                switch (v)
                {
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_PRESSURE):
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_PRESSURE):
                    case (SBSensorType.SINGLE_GAUGE_QUARTZ_PERMANENT_PRESSURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_PRESSURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_PRESSURE_2):
                    case (SBSensorType.MULTI_GAUGE_QUARTZ_PERMANENT_PRESSURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_PRESSURE):
                    case (SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_PRESSURE_1):
                    case (SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_PRESSURE_2):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_PRESSURE_1):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_PRESSURE_2):
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_SURFACE_PRESSURE):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_PRESSURE_TOP):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_PRESSURE_BOTTOM):
                    case (SBSensorType.SEAL_WELL_SRO_PRESSURE):
                    case (SBSensorType.FOUR_MA_ASSOCIATED_VALUE):
                    case (SBSensorType.TWENTY_MA_ASSOCIATED_VALUE):
                    case (SBSensorType.FOUR_TWENTY_INPUT_VALUE):
                    case (SBSensorType.SINGLE_GAUGE_QUARTZ_SURFACE_PRESSURE):
                        sw1.Write(GetDelimitedString("(" + Enums.getDevicePressureUnitString(log.PressureUnit) + ")"));
                        break;
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_TEMPERATURE):
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE):
                    case (SBSensorType.SINGLE_GAUGE_QUARTZ_PERMANENT_TEMPERATURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_TEMPERATURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_TEMPERATURE_2):
                    case (SBSensorType.MULTI_GAUGE_QUARTZ_PERMANENT_TEMPERATURE):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE):
                    case (SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_TEMPERATURE_1):
                    case (SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_TEMPERATURE_2):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_TEMPERATURE_1):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_TEMPERATURE_2):
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_SURFACE_TEMPERATURE):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE_TOP):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE_BOTTOM):
                    case (SBSensorType.SEAL_WELL_SRO_TEMPERATURE):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_INTERNAL_TEMPERATURE):
                    case (SBSensorType.DATAEXEL_TEMPERATURE):
                    case (SBSensorType.SINGLE_GAUGE_QUARTZ_SURFACE_TEMPERATURE):
                        sw1.Write(GetDelimitedString("(" + Enums.getDeviceTemperatureUnitString(log.TemperatureUnit) + ")"));
                        break;
                    case (SBSensorType.SEAL_WELL_SRO_RTD_1):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_2):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_3):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_4):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_5):
                    case (SBSensorType.SEAL_WELL_SRO_RTD_6):
                        sw1.Write(GetDelimitedString("(" + Enums.getDeviceTemperatureUnitString(log.TemperatureUnit) + ")"));
                        break;
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X):
                    case (SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_X):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_Y):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_Z):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X):
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y):
                    case (SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Z):
                        sw1.Write(GetDelimitedString("(" + Enums.getDeviceAccelerationUnitString(log.AccelerationUnit) + ")"));
                        break;
                    case (SBSensorType.MULTI_GAUGE_QUARTZ_BAROMETER):
                        sw1.Write(GetDelimitedString("(psia)"));
                        break;
                    case (SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_MAGNITUDE):
                        sw1.Write(GetDelimitedString("(g^2)"));
                        break;
                    default:
                        // As in the other methods, an unlisted type gets "(Volts)" only when its
                        // display name is exactly "Voltage".
                        if (Enums.getDeviceSensorTypeString(v) == "Voltage")
                        {
                            sw1.Write(GetDelimitedString("(Volts)"));
                        }
                        break;
                }
            }
            // Ends the unit row and the header.
            sw1.WriteLine("");
        }
    }


}
