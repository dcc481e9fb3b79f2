/*
 * Turns raw device codes (tool types, sensor-type codes, serial settings and unit enums) into
 * display text, and converts serial settings between list indices or packed bytes and
 * System.IO.Ports values. Every method is a static switch or comparison that reads only its
 * argument, so there is no shared state and no call order to keep. Sensor-type text is produced in
 * two steps: named enum members get fixed labels, and any other code is split into a family nibble
 * and a measurement nibble. Some methods must stay in step with a partner: getBaudRate with
 * getBaudRateIndex, getParity with getStopBits, and the two sensor-type label methods.
 */
using System;
using System.Text;


namespace Mercury.Lib.HighLevel.Conversion.Telemetry
{
    /// <summary>
    /// Has no fields and only static methods, so callers never create an instance or set anything
    /// up before calling.
    /// </summary>
    public class Enums
    {
        /// <summary>
        /// Several enum members map to the same label. Unlisted members return "-N/A-" instead of
        /// throwing.
        /// </summary>
        public static string getDeviceTypeString(SBToolType dt)
        {
            // Each label comes from the case labels, not from the member name. For example,
            // PERMANENT_TELEMETRY_CARD_V2 gives "SRO Telemetry Decoder" rather than a "V2" label.
            // A member added to SBToolType without a case here shows as "-N/A-".
            switch (dt)
            {
                // PERMANENT_TELEMETRY_CARD and PERMANENT_TELEMETRY_CARD_V1 stack on one return, so
                // the unversioned member is also labelled "V1".
                case SBToolType.PERMANENT_TELEMETRY_CARD:
                case SBToolType.PERMANENT_TELEMETRY_CARD_V1:
                    return "Permanent Telemetry Card V1";
                case SBToolType.PERMANENT_TELEMETRY_CARD_V2:
                    return "SRO Telemetry Decoder";
                // MODBUS_SURFACEBOX is labelled as a downhole card. getActualNoOfReadings also
                // tests this member to decide whether readings are filtered.
                case SBToolType.MODBUS_SURFACEBOX:
                    return "Downhole Telemetry Card";                
                case SBToolType.MODBUS_SURFACEBOX_TOUCHSCREEN:
                    return "Touchscreen Modbus Logger";                
                // Both multi members share one label, so the V2 variant shows the same text as the
                // first one.
                case SBToolType.PERMANENT_TEMEMETRY_CARD_MULTI:
                case SBToolType.PERMANENT_TEMEMETRY_CARD_MULTI_V2:
                    return "Multi Gauge Telemetry Card";
                case SBToolType.IWIS_TELEMETRY_CARD:
                    return "IWIS Telemetry Card";
                case SBToolType.TEMPERATURE_CARD:
                    return "Temperature Card";
                // Three piezo members, including the bubble-tube variant, collapse into one label.
                case SBToolType.PIEZO_PRESSURE_TRANSMITTER:
                case SBToolType.PIEZO_PRESSURE_TRANSMITTER_V1:                    
                case SBToolType.PIEZO_PRESSURE_TRANSMITTER_BUBBLE_TUBE:
                    return "Piezo Pressure Transmitter";
                case SBToolType.QUARTZ_PRESSURE_TRANSMITTER:
                case SBToolType.QUARTZ_PRESSURE_TRANSMITTER_MELNOZO:
                    return "Quartz Pressure Transmitter";
                // The input and output cards keep separate labels, unlike the grouped piezo and
                // quartz members above.
                case SBToolType.FOURTO20MA_CARD_INPUT:
                    return "4 to 20ma Input Card";
                case SBToolType.FOURTO20MA_CARD_OUTPUT:
                    return "4 to 20ma Output Card";
                default:
                    return "-N/A-";
            }
        }       

        /// <summary>
        /// Tool IDs are written as 94..97 plus 100, which gives bytes 194..197. Any other byte
        /// returns "TBD".
        /// </summary>
        public static string getLoggerDeviceType(byte toolID)
        {
            // The switch runs on a single byte, so only the four values 194..197 have labels. For
            // example, 198 or 94 gives "TBD".
            switch (toolID)
            {
                // Each case label is a constant sum worked out when the code is compiled. The sum
                // must fit in a byte, so a label above 255 would not compile against a byte
                // switch.
                case (94+100): // 194
                    return "Permanent Telemetry Card MultiGauge";
                // 195 and 196 share one label, so the returned text cannot tell them apart.
                case (95+100)://195
                case (96+100): // 196
                    return "ModBus Logger";
                case (97+100): // 197
                    return "Modbus Logger - Multi-gauge";
                default:
                    return "TBD";
            }
        }

        /// <summary>
        /// Any unlisted value returns fallback text instead of throwing. The same holds for the
        /// stop-bit and current methods below.
        /// </summary>
        public static string getDeviceParityString(SBCommParity cp)
        {
            // Only the three named parity members have text. Any other value, including one cast
            // from an out-of-range integer, gives "Unknown Parity".
            switch (cp)
            {
                case SBCommParity.NO_PARITY:
                    return "No Parity";
                case SBCommParity.EVEN_PARITY:
                    return "Even Parity";
                case SBCommParity.ODD_PARITY:
                    return "Odd Parity";
                default:
                    return "Unknown Parity";
            }
        }

        /// <summary>
        /// Gives display text only. getStopBits below builds the System.IO.Ports value from a
        /// packed byte and does not call this method.
        /// </summary>
        public static string getDeviceStopBitString(SBCommStopBits sb)
        {
            switch (sb)
            {
                case SBCommStopBits.ONE_STOP_BIT:
                    return "1 Stop Bit";
                case SBCommStopBits.TWO_STOP_BITS:
                    return "2 Stop Bits";
                default:
                    return "Unknown Stop Bits";
            }
        }

        /// <summary>
        /// Any unlisted unit is shown as raw counts ("pCounts").
        /// </summary>
        public static string getDevicePressureUnitString(SBPressureUnits pu)
        {
            // Absolute and gauge units differ only by their last letter: PSIA gives "psia" and
            // KPAG gives "kPag". ATM and KGCM2 carry no such suffix.
            switch (pu)
            {
                case SBPressureUnits.PSIA:
                    return "psia";
                case SBPressureUnits.PSIG:
                    return "psig";
                case SBPressureUnits.KPAA:
                    return "kPaa";
                case SBPressureUnits.KPAG:
                    return "kPag";
                case SBPressureUnits.ATM:
                    return "atm";
                case SBPressureUnits.BARA:
                    return "bara";
                case SBPressureUnits.BARG:
                    return "barg";
                case SBPressureUnits.KGCM2:
                    // This label uses a plain ASCII "2". The flow labels further down use a
                    // superscript three.
                    return "kgf/cm2";
                default:
                    return "pCounts";
            }
        }

        /// <summary>
        /// Any unlisted unit is shown as raw counts ("tCounts").
        /// </summary>
        public static string getDeviceTemperatureUnitString(SBTemperatureUnits tu)
        {
            switch (tu)
            {
                // Kelvin is shown as "degK", in the same style as the Celsius and Fahrenheit
                // labels.
                case SBTemperatureUnits.C:
                    return "degC";
                case SBTemperatureUnits.F:
                    return "degF";
                case SBTemperatureUnits.K:
                    return "degK";
                default:
                    return "tCounts";
            }
        }

        /// <summary>
        /// VOLTS is the only named unit, and every other value gets the fallback text.
        /// </summary>
        public static string getDeviceVoltUnitString(SBVoltUnits vu)
        {
            // A single comparison stands in for a switch. The result is the same as a switch with
            // one case and a default.
            if (vu == SBVoltUnits.VOLTS)
                return "Volts";

            return "Unknown Volts Unit";
        }

        /// <summary>
        /// MILLI_AMPS is written as "milli Amps" with a space. The fallback here is a bare
        /// "Unknown", so code that matches on returned text has to know each method's own fallback
        /// string.
        /// </summary>
        public static string getDeviceCurrentUnitString(SBCurrentUnits cu)
        {
            switch (cu)
            {
                case SBCurrentUnits.AMPS:
                    return "Amps";
                case SBCurrentUnits.MILLI_AMPS:
                    return "milli Amps";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Any unlisted unit is shown as raw "counts".
        /// </summary>
        public static string getDeviceAccelerationUnitString(SBAccelerationUnits au)
        {
            switch (au)
            {
                // Each acceleration member maps to its own label, with no grouping.
                case SBAccelerationUnits.MS2:
                    return "m/s^2";
                case SBAccelerationUnits.FTS2:
                    return "ft/s^2";
                case SBAccelerationUnits.G:
                    return "g";
                default:
                    return "counts";
            }
        }

        /// <summary>
        /// Any unlisted unit shows "-N/A-", not a counts label like the other unit methods.
        /// </summary>
        public static string getDeviceFlowUnitString(SBFlowUnits fu)
        {
            switch (fu)
            {
                case SBFlowUnits.M3S:
                    // The two cubic-metre labels hold a non-ASCII superscript three, the only such
                    // characters in this class. Output written in an encoding without that
                    // character will not show them unchanged.
                    return "m³/s";
                case SBFlowUnits.BBLD:
                    return "bbl/d";
                case SBFlowUnits.M3D:
                    return "m³/d";
                default:
                    return "-N/A-";
            }
        }

        /// <summary>
        /// Maps a list index in 0..4 to a baud rate. It must stay the inverse of getBaudRateIndex,
        /// so change both tables together.
        /// </summary>
        public static int getBaudRate(int index)
        {
            // Index i maps to a fixed rate. For example, getBaudRate(2) gives 38400, and
            // getBaudRateIndex(38400) gives back 2. A negative index falls through to the default
            // in the same way as an index of 5 or more.
            switch (index)
            {
                case 0:
                    return 9600;
                case 1:
                    return 19200;
                case 2:
                    return 38400;
                case 3:
                    return 57600;
                case 4:
                    return 115200;
                // Any out-of-range index gives 9600, the same rate as index 0.
                default:
                    return 9600;
            }
        }

        /// <summary>
        /// This is the inverse of getBaudRate. An unsupported rate returns 0, so a round trip
        /// through both methods turns, say, 4800 into 9600.
        /// </summary>
        public static int getBaudRateIndex(int baudRate)
        {
            // Only exact matches count: 9601 is not rounded to 9600. Because 9600 and every
            // unsupported rate both give 0, a result of 0 cannot be used to detect an invalid
            // rate.
            switch (baudRate)
            {
                case 9600:
                    return 0;
                case 19200:
                    return 1;
                case 38400:
                    return 2;
                case 57600:
                    return 3;
                case 115200:
                    return 4;
                default:
                    return 0;
            }
        }            

        /// <summary>
        /// Returns a short measurement name without the device family. Many different sensor types
        /// share one name, so this text cannot be turned back into a sensor type.
        /// </summary>
        public static string getDeviceSensorTypeString(SBSensorType st)
        {
            // Named members are checked before the default nibble decoding, so their case labels
            // decide the text even where the nibble table would say otherwise. For example,
            // SINGLE_GAUGE_QUARTZ_SURFACE_DATETIME gives "Date & Time", a label the nibble table
            // never produces.
            switch (st)
            {
                // Four input-voltage members from different families all give the bare "Voltage".
                // getDeviceSensorTypeDisplayString keeps them apart by family.
                case SBSensorType.SURFACE_BOX_INPUT_VOLTAGE:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VOLTAGE:
                case SBSensorType.MULTI_GAUGE_QUARTZ_PERMANENT_VOLTAGE:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VOLTAGE:
                    return "Voltage";                  
                case SBSensorType.SURFACE_BOX_TOOL_CURRENT:
                    return "Current";                    
                case SBSensorType.FOUR_MA_ASSOCIATED_VALUE:
                    return "4ma Value";                    
                case SBSensorType.TWENTY_MA_ASSOCIATED_VALUE:
                    return "20ma Value";                    
                // FOUR_TWENTY_INPUT_VALUE gives "Pressure" in this method but "4to20ma Input
                // Value" in getDeviceSensorTypeDisplayString, so the short and long labels do not
                // always name the same measurement.
                case SBSensorType.FRAM_ADDRESS_420MA_OUTPUT:
                    return "4to20ma Value";                    
                case SBSensorType.FOUR_TWENTY_INPUT_VALUE:
                    return "Pressure";                    
                case SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_PRESSURE:
                    return "Pressure";
                // The short label is "PSKCounter", while the long method gives "Success / failure
                // Counter" for the same member.
                case SBSensorType.SUCCESS_FAILURE_COUNTER:
                    return "PSKCounter";                    
                case SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_TEMPERATURE:                    
                    return "Temperature";                    
                case SBSensorType.SINGLE_GAUGE_QUARTZ_PERMANENT_PRESSURE:                    
                    return "Pressure";                    
                case SBSensorType.SINGLE_GAUGE_QUARTZ_PERMANENT_TEMPERATURE:                  
                    return "Temperature";                    
                case SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_PRESSURE:                   
                    return "Pressure";                    
                case SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE:                    
                    return "Temperature";                    
                // The X-axis members from the single-gauge, multi-gauge and dual-sensor families
                // give the same text. Y and Z below are grouped the same way.
                case SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_X:
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X:
                    return "Vibration X";                    
                case SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_Y:
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y:
                    return "Vibration Y";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_Z:
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Z:
                    return "Vibration Z";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_PRESSURE:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_PRESSURE_2:                
                    return "Pressure";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_TEMPERATURE:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_TEMPERATURE_2:
                    return "Temperature";                    
                case SBSensorType.MULTI_GAUGE_QUARTZ_PERMANENT_PRESSURE:
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_PRESSURE_TOP:
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_PRESSURE_BOTTOM:
                    return "Pressure";
                case SBSensorType.MULTI_GAUGE_QUARTZ_PERMANENT_TEMPERATURE:
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE_TOP:
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE_BOTTOM:
                    return "Temperature";
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_PRESSURE:
                    return "Pressure";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE:
                    return "Temperature";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X:
                    return "Vibration X";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y:
                    return "Vibration Y";                    
                case SBSensorType.MULTI_GAUGE_QUARTZ_BAROMETER:
                    return "Barometer";                    
                // The magnitude member gives "MagXYZ", which matches the nibble 0x08 text in the
                // default branch, not the "Magnitude" wording of the long method.
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_MAGNITUDE:
                    return "MagXYZ";                                    
                case SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_PRESSURE_1:                    
                    return "Pressure";                     
                case SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_TEMPERATURE_1:                    
                    return "Temperature";                      
                case SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_PRESSURE_2:                    
                    return "Pressure";                    
                case SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_TEMPERATURE_2:                   
                    return "Temperature";                    
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_PRESSURE_1:                   
                    return "Pressure";                     
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_TEMPERATURE_1:                    
                    return "Temperature";                    
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_PRESSURE_2:                    
                    return "Pressure";                     
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_TEMPERATURE_2:                    
                    return "Temperature";                    
                case SBSensorType.SINGLE_GAUGE_PIEZO_SURFACE_PRESSURE:
                case SBSensorType.SINGLE_GAUGE_QUARTZ_SURFACE_PRESSURE:
                    return "Pressure";                    
                case SBSensorType.SINGLE_GAUGE_PIEZO_SURFACE_TEMPERATURE:
                case SBSensorType.SINGLE_GAUGE_QUARTZ_SURFACE_TEMPERATURE:
                    return "Temperature";
                case SBSensorType.SINGLE_GAUGE_QUARTZ_SURFACE_DATETIME:
                    return "Date & Time";
                // The seal-well RTD channels and the internal temperature all return
                // "Temperature". Only the long method tells them apart by number.
                case SBSensorType.SEAL_WELL_SRO_PRESSURE:
                    return "Pressure";
                case SBSensorType.SEAL_WELL_SRO_TEMPERATURE:
                case SBSensorType.SEAL_WELL_SRO_RTD_1:
                case SBSensorType.SEAL_WELL_SRO_RTD_2:
                case SBSensorType.SEAL_WELL_SRO_RTD_3:
                case SBSensorType.SEAL_WELL_SRO_RTD_4:
                case SBSensorType.SEAL_WELL_SRO_RTD_5:
                case SBSensorType.SEAL_WELL_SRO_RTD_6:
                case SBSensorType.SEAL_WELL_SRO_RTD_INTERNAL_TEMPERATURE:
                case SBSensorType.DATAEXEL_TEMPERATURE:
                    return "Temperature";
                // Unlisted codes are decoded by their low nibble, using the same nibble meanings
                // as getDeviceSensorTypeDisplayString. Keep the two tables in step.
                default:
                    // The cast keeps only the low 8 bits of the enum value.
                    byte sensorType = (byte)st;

                    // A code with a zero high nibble reaches the else branch and is reported as
                    // "Unknown Sensor". For example, 0x42 gives "Vibration X", but 0x02 gives
                    // "Unknown Sensor".
                    if ((sensorType & 0xF0) != 0 || (sensorType & 0x0F) == 0xB0)
                    {
                        // its a melnozo device type
                        switch (sensorType & 0x0F)
                        {
                            // Nibbles 0x06 and 0x07 give the same short text as 0x00 and 0x01, so
                            // first and second gauges look alike here. For an unlisted code, 0x46
                            // gives "Pressure" here but "Multi-Gauge Piezo Permanent - Pressure 2"
                            // from the long method.
                            case 0x00:
                            case 0x06:
                                return "Pressure";
                            case 0x01:
                            case 0x07:
                                return "Temperature";
                            // Nibbles 0x02, 0x03 and 0x04 are the X, Y and Z axes in that order.
                            // The long method's table uses the same order.
                            case 0x02:
                                return "Vibration X";
                            case 0x03:
                                return "Vibration Y";
                            case 0x04:
                                return "Vibration Z";
                            case 0x05:
                                return "Voltage";
                            // Nibble 0x08 is "MagXYZ" here and "Magnitude" in the long method.
                            case 0x08:
                                return "MagXYZ";
                            case 0x09:
                                return "Barometer";
                            // Nibbles 0x0A..0x0F have no meaning in this table. For example, an
                            // unlisted 0x1A gives "Unknown Sensor" even though its family nibble
                            // is set.
                            default:
                                return "Unknown Sensor";
                        }
                    }
                    else
                    {
                        // Both this branch and the nibble default return the same text, so the
                        // caller cannot tell whether the family or the measurement went
                        // unrecognised.
                        return "Unknown Sensor";
                    }
            }
        }

        /// <summary>
        /// Returns the long label, which is the device family followed by the measurement. Explicit
        /// cases take precedence over the nibble decoding in the default branch.
        /// </summary>
        public static string getDeviceSensorTypeDisplayString(SBSensorType st)
        {
            // Named members are matched first, as in getDeviceSensorTypeString. A member listed in
            // both methods can get wording here that the nibble decoding below would not produce.
            switch (st)
            {
                // Named input-voltage and current members get a "Surface Box" prefix here, while
                // the short method gives only "Voltage" or "Current".
                case SBSensorType.SURFACE_BOX_INPUT_VOLTAGE:
                    return "Surface Box Input Voltage";                    
                case SBSensorType.FOUR_MA_ASSOCIATED_VALUE:
                    return "4ma Value";                    
                case SBSensorType.TWENTY_MA_ASSOCIATED_VALUE:
                    return "20ma Value";                    
                case SBSensorType.FRAM_ADDRESS_420MA_OUTPUT:
                    return "4to20ma Value";                    
                case SBSensorType.FOUR_TWENTY_INPUT_VALUE:
                    return "4to20ma Input Value";                    
                case SBSensorType.SURFACE_BOX_TOOL_CURRENT:
                    return "Surface Box Tool Current";                    
                case SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_PRESSURE:
                    return "Single Gauge Piezo Permanent - Pressure";                    
                case SBSensorType.SUCCESS_FAILURE_COUNTER:
                    return "Success / failure Counter";                    
                case SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_TEMPERATURE:
                    return "Single Gauge Piezo Permanent - Temperature";                    
                case SBSensorType.SINGLE_GAUGE_QUARTZ_PERMANENT_PRESSURE:                  
                    return "Single Gauge Quartz Permanent - Pressure";                    
                case SBSensorType.SINGLE_GAUGE_QUARTZ_PERMANENT_TEMPERATURE:                    
                    return "Single Gauge Quartz Permanent - Temperature";                    
                case SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_PRESSURE:                    
                    return "Single Gauge Piezo Permanent /w Vibration - Pressure";                    
                case SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE:                    
                    return "Single Gauge Piezo Permanent /w Vibration - Temperature";                    
                case SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X:                    
                    return "Single Gauge Piezo Permanent /w Vibration - Vibration X";                    
                case SBSensorType.SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y:                    
                    return "Single Gauge Piezo Permanent /w Vibration - Vibration Y";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_PRESSURE:                   
                    return "Multi-Gauge Piezo Permanent - Pressure";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_TEMPERATURE:                    
                    return "Multi-Gauge Piezo Permanent - Temperature";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_PRESSURE_2:                    
                    return "Multi-Gauge Piezo Permanent - Pressure 2";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_TEMPERATURE_2:                    
                    return "Multi-Gauge Piezo Permanent - Temperature 2";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_X:                    
                    return "Multi-Gauge Piezo Permanent - Vibration X";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_Y:                    
                    return "Multi-Gauge Piezo Permanent - Vibration Y";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_Z:                   
                    return "Multi-Gauge Piezo Permanent - Vibration Z";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_MAGNITUDE:                    
                    return "Multi-Gauge Piezo Permanent - Magnitude";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VOLTAGE:                    
                    return "Multi-Gauge Piezo Permanent - Voltage";                    
                case SBSensorType.MULTI_GAUGE_QUARTZ_PERMANENT_PRESSURE:                    
                    return "Multi-Gauge Quartz Permanent - Pressure";                    
                case SBSensorType.MULTI_GAUGE_QUARTZ_PERMANENT_TEMPERATURE:                    
                    return "Multi-Gauge Quartz Permanent - Temperature";                    
                case SBSensorType.MULTI_GAUGE_QUARTZ_BAROMETER:                    
                    return "Multi-Gauge Quartz Permanent - Barometer";                    
                case SBSensorType.MULTI_GAUGE_QUARTZ_PERMANENT_VOLTAGE:                    
                    return "Multi-Gauge Quartz Permanent - Voltage";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_PRESSURE:                    
                    return "Multi-Gauge Piezo Permanent /w Vibration - Pressure";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE:                    
                    return "Multi-Gauge Piezo Permanent /w Vibration - Temperature";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X:                    
                    return "Multi-Gauge Piezo Permanent /w Vibration - Vibration X";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y:                    
                    return "Multi-Gauge Piezo Permanent /w Vibration - Vibration Y";                    
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VOLTAGE:                    
                    return "Multi-Gauge Piezo Permanent /w Vibration - Voltage";                    
                // The numbered dual-sensor members are shown by position: suffix _1 becomes "Top"
                // and _2 becomes "Bottom". The nibble path below instead writes "Pressure" and
                // "Pressure 2" for unlisted codes.
                case SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_PRESSURE_1:                    
                    return "Dual Sensor Quartz Permanent - Pressure Top";                    
                case SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_TEMPERATURE_1:                    
                    return "Dual Sensor Quartz Permanent - Temperature Top";                    
                case SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_PRESSURE_2:                    
                    return "Dual Sensor Quartz Permanent - Pressure Bottom";                    
                case SBSensorType.DUAL_SENSOR_QUARTZ_PERMANENT_TEMPERATURE_2:                    
                    return "Dual Sensor Quartz Permanent - Temperature Bottom";                    
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_PRESSURE_1:                    
                    return "Dual Sensor Piezo Permanent - Pressure Top";                    
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_TEMPERATURE_1:                    
                    return "Dual Sensor Piezo Permanent - Temperature Top";                    
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_PRESSURE_2:                    
                    return "Dual Sensor Piezo Permanent - Pressure Bottom";                    
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_TEMPERATURE_2:                    
                    return "Dual Sensor Piezo Permanent - Temperature Bottom";                    
                case SBSensorType.SINGLE_GAUGE_PIEZO_SURFACE_PRESSURE:                    
                    return "Single Gauge Piezo Surface - Pressure";                    
                case SBSensorType.SINGLE_GAUGE_PIEZO_SURFACE_TEMPERATURE:                    
                    return "Single Gauge Piezo Surface - Temperature";                    
                case SBSensorType.SINGLE_GAUGE_QUARTZ_SURFACE_PRESSURE:                    
                    return "Single Gauge Quartz Surface - Pressure";                    
                case SBSensorType.SINGLE_GAUGE_QUARTZ_SURFACE_TEMPERATURE:                    
                    return "Single Gauge Quartz Surface - Temperature";                    
                // The same member is "DateTime" here and "Date & Time" in the short method.
                case SBSensorType.SINGLE_GAUGE_QUARTZ_SURFACE_DATETIME:                    
                    return "Single Gauge Quartz Surface - DateTime";                    
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_PRESSURE_TOP:                    
                    return "Dual Sensor Piezo Permanent /w Vibration - Pressure Top";                    
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE_TOP:                    
                    return "Dual Sensor Piezo Permanent /w Vibration - Temperature Top";                    
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X:                    
                    return "Dual Sensor Piezo Permanent /w Vibration - Vibration X";                    
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y:                    
                    return "Dual Sensor Piezo Permanent /w Vibration - Vibration Y";                    
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Z:                    
                    return "Dual Sensor Piezo Permanent /w Vibration - Vibration Z";                    
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_PRESSURE_BOTTOM:                    
                    return "Dual Sensor Piezo Permanent /w Vibration - Pressure Bottom";                    
                case SBSensorType.DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE_BOTTOM:                    
                    return "Dual Sensor Piezo Permanent /w Vibration - Temperature Bottom";
                // Each seal-well channel gets its own numbered label. The short method collapses
                // these into "Pressure" or "Temperature".
                case SBSensorType.SEAL_WELL_SRO_PRESSURE:
                    return "Seal Well - Pressure";
                case SBSensorType.SEAL_WELL_SRO_TEMPERATURE:
                    return "Seal Well - Temperature";
                case SBSensorType.SEAL_WELL_SRO_RTD_1:
                    return "Seal Well - RTD 1";
                case SBSensorType.SEAL_WELL_SRO_RTD_2:
                    return "Seal Well - RTD 2";
                case SBSensorType.SEAL_WELL_SRO_RTD_3:
                    return "Seal Well - RTD 3";
                case SBSensorType.SEAL_WELL_SRO_RTD_4:
                    return "Seal Well - RTD 4";
                case SBSensorType.SEAL_WELL_SRO_RTD_5:
                    return "Seal Well - RTD 5";
                case SBSensorType.SEAL_WELL_SRO_RTD_6:
                    return "Seal Well - RTD 6";
                case SBSensorType.SEAL_WELL_SRO_RTD_INTERNAL_TEMPERATURE:
                    return "Seal Well - Internal Temperature";
                
                // DATAEXEL_TEMPERATURE returns a bare "Temperature" with no family prefix. An
                // unlisted code in family 0xC0 would instead get the "DATexel" prefix from the
                // decoding below.
                case SBSensorType.DATAEXEL_TEMPERATURE:
                    return "Temperature";

                // Unlisted codes are built from the low 8 bits of the enum value. The high nibble
                // picks the family text and the low nibble picks the measurement. For example,
                // 0x42 gives "Multi-Gauge Piezo Permanent - Vibration X".
                default:
                    // Only the low 8 bits are kept, so any higher bits of the enum value play no
                    // part in the decoded label.
                    byte sensorType = (byte)st;
                    // The high nibble stays in place rather than being shifted down. That is why
                    // the family cases below are written as 0x10, 0x20 and so on, not as 1, 2.
                    byte sensorTypeParent = (byte)(sensorType & 0xF0);
                    // High nibbles 0xE0 and 0xF0 match no case below, so they keep this prefix.
                    // For example, 0xF1 gives "Unknown Device - Temperature".
                    string sType = "Unknown Device";

                    // Each family case only sets the prefix and breaks. The measurement text is
                    // added by the second switch, so the result is always "prefix - measurement"
                    // unless the family returns early.
                    switch (sensorTypeParent)
                    {
                        // Families 0x00 and 0xB0 return here before the low nibble is read, so
                        // they never get a measurement suffix.
                        case 0x00:
                        case 0xB0:
                            return "Unknown Sensor";

                        // The family prefixes run from 0x10 up to 0xD0, with 0xB0 handled above.
                        // For example, 0x21 gives "Single Gauge Quartz Permanent - Temperature".
                        case 0x10:
                            sType = "Single Gauge Piezo Permanent";
                            break;

                        case 0x20:
                            sType = "Single Gauge Quartz Permanent";
                            break;
                        
                        case 0x30:                        
                            sType = "Single Gauge Piezo Permanent /w Vibration";
                            break;

                        case 0x40:
                            sType = "Multi-Gauge Piezo Permanent";
                            break;

                        case 0x50:
                            sType = "Multi-Gauge Quartz Permanent";
                            break;
                        
                        case 0x60:
                            sType = "Multi-Gauge Piezo Permanent /w Vibration";
                            break;

                        case 0x70:
                            sType = "Dual Sensor Quartz Permanent";
                            break;

                        case 0x80:
                            sType = "Dual Sensor Piezo Permanent";
                            break;

                        // The two surface families are 0x90 for piezo and 0xD0 for quartz, so they
                        // are not adjacent in the nibble order.
                        case 0x90:
                            sType = "Single Gauge Piezo Surface";
                            break;

                        case 0xA0:
                            sType = "Dual Sensor Piezo Permanent /w Vibration";
                            break;

                        // The prefix "DATexel" is used as it stands. It differs in spelling and
                        // case from the named member DATAEXEL_TEMPERATURE above.
                        case 0xC0:
                            sType = "DATexel";
                            break;

                        case 0xD0:
                            sType = "Single Gauge Quartz Surface";
                            break;
                    }

                    // Low nibbles 0x06 and 0x07 are the second pressure and second temperature.
                    // Nibbles above 0x09 get the "Unknown Sensor" suffix after the family text.
                    switch (sensorType & 0x0F)
                    {
                        // Nibble 0x00 is the first pressure. For example, an unlisted 0x70 gives
                        // "Dual Sensor Quartz Permanent - Pressure", while the named member for
                        // the first quartz dual-sensor pressure gets "Pressure Top" from its
                        // explicit case.
                        case 0x00:                            
                            return string.Format("{0} - Pressure", sType);
                        case 0x06:
                            return string.Format("{0} - Pressure 2", sType);
                        case 0x01:
                            return string.Format("{0} - Temperature", sType);
                        case 0x07:
                            return string.Format("{0} - Temperature 2", sType);
                        case 0x02:
                            return string.Format("{0} - Vibration X", sType);
                        case 0x03:
                            return string.Format("{0} - Vibration Y", sType);
                        case 0x04:
                            return string.Format("{0} - Vibration Z", sType);
                        case 0x05:
                            return string.Format("{0} - Voltage", sType);
                        // Nibble 0x08 is written as "Magnitude" here, matching the named
                        // MULTI_GAUGE_PIEZO_PERMANENT_MAGNITUDE label above.
                        case 0x08:
                            return string.Format("{0} - Magnitude", sType);
                        case 0x09:
                            return string.Format("{0} - Barometer", sType);
                        // For example, an unlisted 0x2C gives "Single Gauge Quartz Permanent -
                        // Unknown Sensor". The family text is kept even though the measurement is
                        // not recognised.
                        default:
                            return string.Format("{0} - Unknown Sensor", sType);
                    }
            }
        }               

        /// <summary>
        /// The set is decided only by the enum members listed here. Codes that the nibble decoding
        /// would place in the multi-gauge families (0x40, 0x50, 0x60) but that are not listed here
        /// return false.
        /// </summary>
        public static bool isMultiGauge(SBSensorType st)
        {
            // Eighteen members return true: nine multi-gauge piezo, four multi-gauge quartz and
            // five multi-gauge piezo with vibration. Every single-gauge, dual-sensor, surface and
            // seal-well member returns false.
            switch (st)
            {                
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_PRESSURE:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_TEMPERATURE:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_X:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_Y:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_Z:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_VOLTAGE:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_PRESSURE_2:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_TEMPERATURE_2:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_MAGNITUDE:
                case SBSensorType.MULTI_GAUGE_QUARTZ_PERMANENT_PRESSURE:
                case SBSensorType.MULTI_GAUGE_QUARTZ_PERMANENT_TEMPERATURE:
                case SBSensorType.MULTI_GAUGE_QUARTZ_PERMANENT_VOLTAGE:
                case SBSensorType.MULTI_GAUGE_QUARTZ_BAROMETER:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_PRESSURE:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y:
                case SBSensorType.MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VOLTAGE:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The code byte packs parity in its tens digit (0 = none, 10 = even, 20 = odd) and stop
        /// bits in its units digit. getStopBits reads the same byte, so both methods must accept
        /// the same set of codes. For example, 11 gives Even parity here and Two stop bits there.
        /// </summary>
        public static System.IO.Ports.Parity getParity(byte p)
        {
            // Only the six codes 0, 1, 10, 11, 20 and 21 are recognised. A code such as 12 or 2
            // falls to None here and to One in getStopBits, so both methods fall back to the same
            // no-parity, one-stop-bit setting.
            switch (p)
            {
                case 0:
                case 1:
                    return System.IO.Ports.Parity.None;
                case 10:
                case 11:
                    return System.IO.Ports.Parity.Even;
                case 20:
                case 21:
                    return System.IO.Ports.Parity.Odd;
                // An unrecognised code falls back to no parity instead of throwing, so a bad
                // setting still opens the port.
                default:
                    return System.IO.Ports.Parity.None;
            }
        }

        /// <summary>
        /// This uses the same packed code as getParity: a units digit of 0 means one stop bit and 1
        /// means two. For example, 20 gives One and 21 gives Two.
        /// </summary>
        public static System.IO.Ports.StopBits getStopBits(byte p)
        {
            // The units digit alone decides the result among the six recognised codes. For
            // example, 10 gives One and 11 gives Two, whatever the parity digit.
            switch (p)
            {
                case 0:
                case 10:
                case 20:
                    return System.IO.Ports.StopBits.One;
                case 1:
                case 11:
                case 21:
                    return System.IO.Ports.StopBits.Two;
                // An unrecognised code falls back to one stop bit.
                default:
                    return System.IO.Ports.StopBits.One;
            }
        }

        /// <summary>
        /// Returns how many entries of p are real readings. For the tool IDs tested below, only
        /// some entries count; every other tool counts every entry. p must not be null, because
        /// p.Length is read on both paths.
        /// </summary>
        public static int getActualNoOfReadings(ushort ToolID, byte[] p)
        {
            // Stays 0 when p is empty, on either path.
            int count = 0;

            // The hex IDs 0xC201..0xC204 tested below equal decimal 49665..49668, which
            // isMelnoZoDevice also lists.
            SBToolType t = (SBToolType)ToolID;
            // These tool IDs carry placeholder entries in p. For any other tool, count = p.Length
            // with no filtering.
            if ((ushort)t == 0xC201 || (ushort)t == 0xC202 || (ushort)t == 0xC203 || (ushort)t == 0xC204 || 
                (ushort)t == (ushort)SBToolType.PERMANENT_TELEMETRY_CARD_V1 || (ushort)t == (ushort)SBToolType.MODBUS_SURFACEBOX)
            {
                // Every entry is visited once. The filter keeps no state between entries, so the
                // order of p does not change the count.
                for (int j = 0; j < p.Length; j++)
                {
                    // The enum cast is used only for the FOUR_TWENTY_INPUT_VALUE comparison. The
                    // zero and 4..9 tests read the raw byte p[j].
                    SBSensorType s = (SBSensorType)p[j];
                    // An entry is skipped when it is 0, when it is in 4..9, or when it is
                    // FOUR_TWENTY_INPUT_VALUE. For example, p = {0x01, 0x05, 0x00, 0x12} gives 2:
                    // 0x01 and 0x12 count, while 0x05 and 0x00 are skipped.
                    if (p[j] != 0 && (p[j] < 4 || p[j] > 9) &&
                        s != SBSensorType.FOUR_TWENTY_INPUT_VALUE)
                        count++;
                }
            }
            else
                count = p.Length;            

            // The result is always between 0 and p.Length, and equals p.Length on the unfiltered
            // path.
            return count;
        }

        /// <summary>
        /// Only the listed tool IDs return true, and any other value returns false.
        /// </summary>
        public static bool isMelnoZoDevice(ushort ToolID)
        {
            // The case order has no effect. C# rejects duplicate case labels, so an ID can appear
            // only once in this list.
            switch (ToolID)
            {
                // 49666, 49667 and 49668 are also true in isMultiGauge(ushort), while 49664, 49665
                // and 49919 are not listed there.
                case 6401:
                case 6400:
                case 6655:
                case 7680:
                case 7681:
                case 49664:
                case 49665:
                case 49666:
                case 49667:
                case 49668:
                case 49919:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// This overload tests tool IDs, not sensor types, and its list is separate from the
        /// sensor-type overload above. An ID listed here can be true even when none of its sensors
        /// is listed there.
        /// </summary>
        public static bool isMultiGauge(ushort ToolID)
        { 
            // 50432 and 50687 are multi-gauge here but not in isMelnoZoDevice, so the two tool-ID
            // checks overlap only on 49666..49668.
            if (ToolID == 49666 || ToolID == 49667 || ToolID == 49668 || ToolID == 50432 || ToolID == 50687)
                return true;

            // Any other ID, including 0 and every ID listed only in isMelnoZoDevice, returns
            // false.
            return false;
        }
    }    
}
