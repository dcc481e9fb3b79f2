using System;
using System.IO;

namespace Mercury.Lib.HighLevel.Calibration
{
    public class CalibrationFactory
    {
        /// <summary>
        /// Public static and mutable, so it is shared by every caller in the process; nothing in
        /// this class reads it.
        /// </summary>
        public static bool UNIT_TESTING = false;

        public static CalibrationBase GetCalibration(byte toolID, byte subToolID)
        {
            switch (toolID)
            {
                // SENDIT
                case 0x03:
                    // Only sub-tools 2 and 3 of tool 3 use single precision; every other sub-tool
                    // gets double precision.
                    if (subToolID == 0x02 || subToolID == 0x03)
                        return new Calibration(new SingleFloatingPointConverter(), new SingleFloatingPointConverter());
                    else
                        return new Calibration(new DoubleFloatingPointConverter(), new DoubleFloatingPointConverter());

                // EASYLOG RTD , ENHANCED EASYLOG RTD
                case 0x04:
                case 0x05:
                    // Tool 5 sub-tools 1–2 and tool 4 sub-tool 2 share RTD1; the remaining cases
                    // fall back to RTDCalibration in double precision.
                    if ((toolID == 0x05 && (subToolID == 0x01 || subToolID == 0x02)) || (toolID == 0x04 && subToolID == 0x02))
                        return new RTD1Calibration(new SingleFloatingPointConverter(), new SingleFloatingPointConverter());
                    else if (toolID == 0x04 && subToolID == 0x01)
                        return new RTDCalibration(new SingleFloatingPointConverter(), new SingleFloatingPointConverter());
                    return new RTDCalibration(new DoubleFloatingPointConverter(), new DoubleFloatingPointConverter());

                // DUAL EASYLOG
                case 0x06:
                    if (subToolID == 0x03)
                        return new DeltaXCalibration();
                    return new AccelerometerCalibration(new SingleFloatingPointConverter(), new SingleFloatingPointConverter());

                // BURST
                case 0x0D:
                    return new BurstCalibration(new DoubleFloatingPointConverter(), new DoubleFloatingPointConverter(), new DoubleFloatingPointConverter());

                case 0x07:      // MAINFRAME
                case 0x0B:      // SAP HD
                case 0x10:      // COB Pressure
                case 0x12:      // Pressure Only
                case 0xC0:      // Pressure Logger
                    return new Calibration(new SingleFloatingPointConverter(), new SingleFloatingPointConverter());

                case 0xC1:      // Dual Piezo Logger
                    
                    if (subToolID == 8)
                        return new DualPiezoCalibration();
                    return new Calibration(new SingleFloatingPointConverter(), new SingleFloatingPointConverter());

                case 0x42:
                case 0x43:      // Dual Quartzdyne
                    return new QuartzdyneCalibration(new SingleFloatingPointConverter(), new SingleFloatingPointConverter());

                case 0x40:
                case 0x41:      // Quartzdyne
                    return new QuartzdyneCalibration(new DoubleFloatingPointConverter(), new DoubleFloatingPointConverter());

                case 0x16:
                    return new InclinometerCalibration();

                case 0x15:      // Temperature Slope
                    return new TemperatureSlopeCalibration();

                case 0x1C:      // Coil Force
                    if (subToolID == 0x00)
                        return new OldCoilForceCalibration();
                    else
                        return new CoilForceCalibration();

                // Unknown tool codes still get a standard double-precision calibration instead of
                // an error.
                default:
                    return new Calibration(new DoubleFloatingPointConverter(), new DoubleFloatingPointConverter());
            }
        }

        public static CalibrationBase GetCalibration(byte toolID, byte subToolID, string gaugeType)
        {
            // The gauge type string is consulted only for tool 0x0C, and only when the sub-tool is
            // not 3.
            if (toolID == 0x0C)
            {
                // Dual-Piezo RTD1 Logger
                if (subToolID == 0x03)
                    return new DualPiezoRTD1Calibration();

                // The string must match exactly, including case, to pick the RTD sensor model.
                if (MercuryHelper.SurfaceGaugeType(0x09) == gaugeType)
                    return new LoggerRTDSensorCalibration();
                return new LoggerPressureSensorCalibration();     // Distinguish between Logger RTD Sensor and Logger Pressure Sensor
            }
            return new LoggerPressureSensorCalibration();
        }

        // Gets the right Calibration instance by reading cal file and finding out whether it's a regular calib file or not
        public static CalibrationBase GetCalibrationFromFile(string filename)
        {
            CalibrationBase calib;
            bool solvedDualPiezo = false;

            // FileMode.Open throws if the file is missing, and any line that fails numeric
            // conversion throws out of this method.
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    // First, 3 lines before PT
                    for (int i = 0; i < 3; i++)
                        sr.ReadLine();

                    // 4th line gets PT value
                    int pressureOrder = Convert.ToInt32(sr.ReadLine());

                    // Next, 3 lines until reaching PP value
                    for (int i = 0; i < 3; i++)
                        sr.ReadLine();

                    // 4th line gets PP value
                    int pressureCoeffCount = Convert.ToInt32(sr.ReadLine());

                    // Next, 3 lines until reaching AP values
                    for (int i = 0; i < 3; i++)
                        sr.ReadLine();

                    // Read in PP*PT values
                    for (int i = 0; i < (pressureOrder + 1) * (pressureCoeffCount + 1); i++)
                        sr.ReadLine();

                    // Next: 1 line to reach MP
                    sr.ReadLine();

                    // 2nd line has Press Zero Val
                    Convert.ToSingle(sr.ReadLine());

                    // 3rd line has minimum pressure value
                    int minimumPowerWithDualPiezoSolved = (int)Convert.ToDouble(sr.ReadLine());

                    // 4th line has maximum pressure value
                    int maximumPowerWithDualPiezoSolved = (int)Convert.ToDouble(sr.ReadLine());

                    // Next: 4 more lines
                    sr.ReadLine();
                    sr.ReadLine();
                    sr.ReadLine();
                    sr.ReadLine();

                    //if it is a dual piezo cal file and dual piezo solved in FAT then there will be more content
                    // at the end of cal file, otherwise wont
                    if (!sr.EndOfStream || !string.IsNullOrEmpty(sr.ReadLine()))
                    {
                        // A dual-piezo file is recognized by the pressure limit lines repeating
                        // the order and count values, e.g. PT 3 and PP 4 with limits 3 and 4.
                        if (pressureOrder == minimumPowerWithDualPiezoSolved && pressureCoeffCount == maximumPowerWithDualPiezoSolved)
                        {
                            solvedDualPiezo = true;
                        }
                    }
                }

            }
            // Every file that is not dual-piezo gets a single-precision Calibration, whatever its
            // tool type.
            if (solvedDualPiezo)
                calib = new DualPiezoCalibration();
            else
                calib = new Calibration(new SingleFloatingPointConverter(), new SingleFloatingPointConverter());

            return calib;
        }
    }
}
