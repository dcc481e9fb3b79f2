/*
 * Converts measurement values between units and maps each unit to its display label and numeric
 * format string. Each unit family has an enum with string-to-enum and enum-to-string mappers that
 * match labels exactly and fall back to a default. Conversions go through one base unit: psia for
 * pressure, degC for temperature, g for vibration, seconds for time and speed, and kilograms for
 * tension. Gauge pressure conversions read the shared mutable static ATM_Offset at call time, so
 * reassigning it changes every later gauge conversion.
 */
using System;
using System.Collections.Generic;

namespace SharedLibs.Conversions
{
    /// <summary>
    /// String labels for these values come from GetPressureUnitString, and GetPressureUnit parses
    /// them back. COUNTS has no conversion factor and passes through the conversions unchanged.
    /// </summary>
    public enum PressureUnit {
        PSIA,
		PSIG,
		KPAA,
		KPAG,
		ATM,
		BARA,
		BARG,
		KGFCM2,
		COUNTS,
        MPAA,
        MPAG
    }

    public enum TemperatureUnit {
        DEGC,
		DEGF,
		COUNTS
    }

    public enum VibrationUnit {
        G,
        MPS2,
        FTPS2,
        COUNTS
    }

    public enum TimeUnit {
        SECOND,
        MINUTE,
        HOUR,
        DAY
    }

    public enum TimeColumn {
        RealTime,
        ElapsedTime,
        Both
    }

    public enum DateFormat { 
        MMDDYYYY,
        DDMMYYYY,
        YYYYMMDD
    }

    public enum TensionUnit {
        LBS,
        KG,
        daN,
        N,
        kN,
        MN
    }

    public enum SpeedUnit {
        PERSECOND,
        PERMINUTE,
        PERHOUR
    }

    public class UnitConverter{
        /// <summary>
        /// Subtracts one from the value count, giving 10 of the 11 pressure values.
        /// </summary>
        public static readonly int TotalPressureUnits = Enum.GetValues(typeof(PressureUnit)).Length - 1;
        public static readonly int TotalTemperatureUnits = Enum.GetValues(typeof(TemperatureUnit)).Length - 1; // excluding Counts since it is no conversion required.
        public static readonly int TotalVibrationUnits = Enum.GetValues(typeof(VibrationUnit)).Length - 1; // excluding Counts.
        /// <summary>
        /// The time, time column, date format, tension and speed totals count every value of their
        /// enums, with nothing subtracted.
        /// </summary>
        public static readonly int TotalTimeUnits = Enum.GetValues(typeof(TimeUnit)).Length;
        public static readonly int TotalTimeColumns = Enum.GetValues(typeof(TimeColumn)).Length;
        public static readonly int TotalDateFormats = Enum.GetValues(typeof(DateFormat)).Length;
        public static readonly int TotalTensionUnits = Enum.GetValues(typeof(TensionUnit)).Length;
        public static readonly int TotalSpeedUnits = Enum.GetValues(typeof(SpeedUnit)).Length;
        /// <summary>
        /// Atmospheric pressure in psi that is added or subtracted in every gauge pressure
        /// conversion (PSIG, KPAG, MPAG, BARG). The field is public and writable, so a new value
        /// applies process-wide to every later call.
        /// </summary>
        public static double ATM_Offset = 14.6959488;
        /// <summary>
        /// Read-only copy of ATM_Offset's starting value; it stays fixed when ATM_Offset is
        /// reassigned.
        /// </summary>
        public static readonly double ATM_Offset_Default = 14.6959488;

        /// <summary>
        /// Builds a new 23-entry list on each call, so a caller that changes its copy does not
        /// affect other callers. Entries keep a fixed order, so an index points to a fixed
        /// category; for example, "Pressure" is at index 4 and "Depth" at 22.
        /// </summary>
        public static List<String> getAllUnitsDictinory() {
            List<String> allUnits = new List<string>();
            allUnits.Add("Unknown");
            allUnits.Add("Date");
            allUnits.Add("Real Time");
            allUnits.Add("Elapsed Time");
            allUnits.Add("Pressure");
            allUnits.Add("Temperature");
            allUnits.Add("BurstPressure");
            allUnits.Add("XAccel");
            allUnits.Add("YAccel");
            allUnits.Add("ZAccel");
            allUnits.Add("CCL");
            allUnits.Add("Flow");
            allUnits.Add("Vibration X");
            allUnits.Add("Vibration Y");
            allUnits.Add("Angle");
            allUnits.Add("Rotation");
            allUnits.Add("Frequency");
            allUnits.Add("Magnitude");
            allUnits.Add("Sample Number");
            allUnits.Add("Events");
            allUnits.Add("Tension");
            allUnits.Add("Speed");
            allUnits.Add("Depth");
            return allUnits;
        }

        /// <summary>
        /// Matches exact, case-sensitive labels, so "PSIA" or null falls to the default and gets
        /// the psia format. Every label here is the same as the ones GetPressureUnit and
        /// GetPressureUnitString use.
        /// </summary>
        public static String GetPressureUnitFormat(String pUnit) {
            switch (pUnit) {
                case "psia":
                    return GetPressureUnitFormat(PressureUnit.PSIA);
                case "psig":
                    return GetPressureUnitFormat(PressureUnit.PSIG);
                case "kPaa":
                    return GetPressureUnitFormat(PressureUnit.KPAA);
                case "kPag":
                    return GetPressureUnitFormat(PressureUnit.KPAG);
                case "atm":
                    return GetPressureUnitFormat(PressureUnit.ATM);
                case "bara":
                    return GetPressureUnitFormat(PressureUnit.BARA);
                case "barg":
                    return GetPressureUnitFormat(PressureUnit.BARG);
                case "kgf/cm2":
                    return GetPressureUnitFormat(PressureUnit.KGFCM2);
                case "pCounts":
                    return GetPressureUnitFormat(PressureUnit.COUNTS);
                case "mPaa":
                    return GetPressureUnitFormat(PressureUnit.MPAA);
                case "mPag":
                    return GetPressureUnitFormat(PressureUnit.MPAG);
                default:
                    return GetPressureUnitFormat(PressureUnit.PSIA);
            }
        }
        /// <summary>
        /// Returns a custom numeric format for double.ToString. "#0.000" always keeps an integer
        /// digit and three decimals, so 14.69595 prints as "14.696". Smaller-magnitude units such
        /// as atm and bar get six decimals. The default branch is reached only for integers cast
        /// outside the enum.
        /// </summary>
        public static String GetPressureUnitFormat(PressureUnit pUnit) {
            switch (pUnit) {
                case PressureUnit.PSIA: return "#0.000";
                case PressureUnit.PSIG: return "#0.000";
                case PressureUnit.KPAA: return "#0.000";
                case PressureUnit.KPAG: return "#0.000";
                case PressureUnit.ATM: return "#0.000000";
                case PressureUnit.BARA: return "#0.000000";
                case PressureUnit.BARG: return "#0.000000";
                case PressureUnit.KGFCM2: return "#0.000000";
                case PressureUnit.COUNTS: return "#0";
                case PressureUnit.MPAA: return "#0.000000";
                case PressureUnit.MPAG: return "#0.000000";
                default:
                    return GetPressureUnitFormat(PressureUnit.PSIA);
            }
        }
        /// <summary>
        /// Matches the same labels as GetPressureUnitString returns, so for every defined value
        /// GetPressureUnit(GetPressureUnitString(u)) gives back u. An unknown label becomes PSIA
        /// instead of raising an error.
        /// </summary>
        public static PressureUnit GetPressureUnit(String pUnit) {
            switch (pUnit) {
                case "psia":
                    return PressureUnit.PSIA;
                case "psig":
                    return PressureUnit.PSIG;
                case "kPaa":
                    return PressureUnit.KPAA;
                case "kPag":
                    return PressureUnit.KPAG;
                case "atm":
                    return PressureUnit.ATM;
                case "bara":
                    return PressureUnit.BARA;
                case "barg":
                    return PressureUnit.BARG;
                case "kgf/cm2":
                    return PressureUnit.KGFCM2;
                case "pCounts":
                    return PressureUnit.COUNTS;
                case "mPaa":
                    return PressureUnit.MPAA;
                case "mPag":
                    return PressureUnit.MPAG;
                default:
                    return PressureUnit.PSIA;
            }
        }
        public static String GetPressureUnitString(PressureUnit pUnit) {
            switch (pUnit) {
                case PressureUnit.PSIA:
                    return "psia";
                case PressureUnit.PSIG:
                    return "psig";
                case PressureUnit.KPAA:
                    return "kPaa";
                case PressureUnit.KPAG:
                    return "kPag";
                case PressureUnit.ATM:
                    return "atm";
                case PressureUnit.BARA:
                    return "bara";
                case PressureUnit.BARG:
                    return "barg";
                case PressureUnit.KGFCM2:
                    return "kgf/cm2";
                case PressureUnit.COUNTS:
                    return "pCounts";
                case PressureUnit.MPAA:
                    return "mPaa";
                case PressureUnit.MPAG:
                    return "mPag";
                default:
                    return GetPressureUnitString(PressureUnit.PSIA);
            }
        }

        /// <summary>
        /// "tCounts" and "rtdCounts" both give the counts format. Any other text, including null,
        /// gets the degC format.
        /// </summary>
        public static String GetTemperatureUnitFormat(String tUnit) {
            switch (tUnit) {
                case "degC": return GetTemperatureUnitFormat(TemperatureUnit.DEGC);
                case "degF": return GetTemperatureUnitFormat(TemperatureUnit.DEGF);
                case "tCounts": return GetTemperatureUnitFormat(TemperatureUnit.COUNTS);
                case "rtdCounts": return GetTemperatureUnitFormat(TemperatureUnit.COUNTS);
                default: return GetTemperatureUnitFormat(TemperatureUnit.DEGC);
            }
        }
        public static String GetTemperatureUnitFormat(TemperatureUnit tUnit) {
            switch (tUnit) {
                case TemperatureUnit.DEGC: return "#0.000";
                case TemperatureUnit.DEGF: return "#0.000";
                case TemperatureUnit.COUNTS: return "#0";
                default:
                    return GetTemperatureUnitFormat(TemperatureUnit.DEGC);
            }
        }
        /// <summary>
        /// Both counts labels give COUNTS, but GetTemperatureUnitString returns only "tCounts", so
        /// "rtdCounts" does not survive a round trip.
        /// </summary>
        public static TemperatureUnit GetTemperatureUnit(String tUnit) {
            switch (tUnit) {
                case "degC": return TemperatureUnit.DEGC;
                case "degF": return TemperatureUnit.DEGF;
                case "tCounts": return TemperatureUnit.COUNTS;
                case "rtdCounts": return TemperatureUnit.COUNTS;
                default: return TemperatureUnit.DEGC;
            }
        }
        public static String GetTemperatureUnitString(TemperatureUnit tUnit) {
            switch (tUnit) {
                case TemperatureUnit.DEGC: return "degC";
                case TemperatureUnit.DEGF: return "degF";
                case TemperatureUnit.COUNTS: return "tCounts";
                default:
                    return GetTemperatureUnitString(TemperatureUnit.DEGC);
            }
        }

        /// <summary>
        /// The counts label here is plain "counts", unlike "pCounts" for pressure and "tCounts" for
        /// temperature. Matching is exact, so "G" falls to the default.
        /// </summary>
        public static String GetVibrationUnitFormat(String vUnit) {
            switch (vUnit) {
                case "g": return GetVibrationUnitFormat(VibrationUnit.G);
                case "m/s^2": return GetVibrationUnitFormat(VibrationUnit.MPS2);
                case "ft/s^2": return GetVibrationUnitFormat(VibrationUnit.FTPS2);
                case "counts": return GetVibrationUnitFormat(VibrationUnit.COUNTS);
                default: return GetVibrationUnitFormat(VibrationUnit.G);
            }
        }
        public static String GetVibrationUnitFormat(VibrationUnit vUnit) {
            switch (vUnit) {
                case VibrationUnit.G: return "#0.000";
                case VibrationUnit.MPS2: return "#0.000";
                case VibrationUnit.FTPS2: return "#0.000";
                case VibrationUnit.COUNTS: return "#0";
                default:
                    return GetVibrationUnitFormat(VibrationUnit.G);
            }
        }
        public static VibrationUnit GetVibrationUnit(String vUnit) {
            switch (vUnit) {
                case "g": return VibrationUnit.G;
                case "m/s^2": return VibrationUnit.MPS2;
                case "ft/s^2": return VibrationUnit.FTPS2;
                case "counts": return VibrationUnit.COUNTS;
                default: return VibrationUnit.G;
            }
        }
        public static String GetVibrationUnitString(VibrationUnit vUnit) {
            switch (vUnit) {
                case VibrationUnit.G: return "g";
                case VibrationUnit.MPS2: return "m/s^2";
                case VibrationUnit.FTPS2: return "ft/s^2";
                case VibrationUnit.COUNTS: return "counts";
                default:
                    return GetVibrationUnitString(VibrationUnit.G);
            }
        }
       
        public static String GetTimeUnitFormat(String timeUnit) {
            switch (timeUnit) {
                case "seconds": return GetTimeUnitFormat(TimeUnit.SECOND);
                case "minutes": return GetTimeUnitFormat(TimeUnit.MINUTE);
                case "hours": return GetTimeUnitFormat(TimeUnit.HOUR);
                case "days": return GetTimeUnitFormat(TimeUnit.DAY);
                default: return GetTimeUnitFormat(TimeUnit.SECOND);
            }
        }
        /// <summary>
        /// The number of decimals grows with the unit so that one second stays visible. For
        /// example, 1 s is about 0.00001157 days, which needs the eight decimals of the DAY format.
        /// </summary>
        public static String GetTimeUnitFormat(TimeUnit timeUnit) {
            switch (timeUnit) {
                case TimeUnit.SECOND: return "#0.0";
                case TimeUnit.MINUTE: return "#0.0000";
                case TimeUnit.HOUR: return "#0.000000";
                case TimeUnit.DAY: return "#0.00000000";
                default:
                    return GetTimeUnitFormat(TimeUnit.SECOND);
            }
        }
        public static TimeUnit GetTimeUnit(String timeUnit) {
            switch (timeUnit) {
                case "seconds": return TimeUnit.SECOND;
                case "minutes": return TimeUnit.MINUTE;
                case "hours": return TimeUnit.HOUR;
                case "days": return TimeUnit.DAY;
                default: return TimeUnit.SECOND;
            }
        }
        public static String GetTimeUnitString(TimeUnit timeUnit) {
            switch (timeUnit) {
                case TimeUnit.SECOND: return "seconds";
                case TimeUnit.MINUTE: return "minutes";
                case TimeUnit.HOUR: return "hours";
                case TimeUnit.DAY: return "days";
                default:
                    return GetTimeUnitString(TimeUnit.SECOND);
            }
        }
        /// <summary>
        /// Matches the same labels that GetTimeColumnString returns. Unknown text selects RealTime.
        /// </summary>
        public static TimeColumn GetTimeColumn(String tcolUnit) {
            switch (tcolUnit) {
                case "Real Time": return TimeColumn.RealTime;
                case "Elapsed Time": return TimeColumn.ElapsedTime;
                case "Both": return TimeColumn.Both;
                default: return TimeColumn.RealTime;
            }
        }
        public static String GetTimeColumnString(TimeColumn tcolUnit) {
            switch (tcolUnit) {
                case TimeColumn.RealTime: return "Real Time";
                case TimeColumn.ElapsedTime: return "Elapsed Time";
                case TimeColumn.Both: return "Both";
                default:
                    return GetTimeColumnString(TimeColumn.RealTime);
            }
        }

        /// <summary>
        /// Despite its name, this returns the enum for a date pattern string. It is the inverse of
        /// GetDateFormat, and an unknown pattern becomes MMDDYYYY.
        /// </summary>
        public static DateFormat GetDateString(String dFormatUnit) {
            switch (dFormatUnit) {
                case "MM/dd/yyyy": return DateFormat.MMDDYYYY;
                case "dd/MM/yyyy": return DateFormat.DDMMYYYY;
                case "yyyy/MM/dd": return DateFormat.YYYYMMDD;
                default: return DateFormat.MMDDYYYY;
            }
        }
        /// <summary>
        /// Returns a custom DateTime format pattern. In .NET, "/" in such a pattern is replaced by
        /// the current culture's date separator.
        /// </summary>
        public static String GetDateFormat(DateFormat dFormatUnit) {
            switch (dFormatUnit) {
                case DateFormat.MMDDYYYY: return "MM/dd/yyyy";
                case DateFormat.DDMMYYYY: return "dd/MM/yyyy";
                case DateFormat.YYYYMMDD: return "yyyy/MM/dd";
                default:
                    return GetDateFormat(DateFormat.MMDDYYYY);
            }
        }

        /// <summary>
        /// First scales the value to seconds by the source unit, then divides by the target unit.
        /// For example, 90 minutes becomes 5400 s and then 1.5 hours. An undefined source value
        /// leaves the number as if it were seconds. An undefined target returns -1.
        /// </summary>
        public static double ConvertElapsedTimeUnit(double elapsedTime, TimeUnit tSource, TimeUnit tTarget) {
            switch (tSource) {
                case TimeUnit.SECOND: break;
                case TimeUnit.MINUTE: elapsedTime *= 60.0; break;
                case TimeUnit.HOUR: elapsedTime *= 3600.0; break;
                case TimeUnit.DAY: elapsedTime *= 86400.0; break;
            }

            switch (tTarget) {
                case TimeUnit.SECOND: return elapsedTime;
                case TimeUnit.MINUTE: return elapsedTime / 60.0;
                case TimeUnit.HOUR: return elapsedTime / 3600.0;
                case TimeUnit.DAY: return elapsedTime / 86400.0;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Treats the input as psia and converts only toward pTarget.
        /// </summary>
        public static double ConvertPressureUnit(double pressure, PressureUnit pTarget) {
            return convertPressureUnitFromPSI(pressure, pTarget);
        }
        /// <summary>
        /// Converts in two steps through psia. For example, 1 bara is about 14.5038 psia, and with
        /// the default ATM_Offset that becomes about -0.1922 psig.
        /// </summary>
        public static double ConvertPressureUnit(double pressure, PressureUnit pSource, PressureUnit pTarget) {
            return convertPressureUnitFromPSI(convertPressureUnitToPSI(pressure, pSource), pTarget);
        }
        /// <summary>
        /// Absolute targets only scale the value. Gauge targets first subtract ATM_Offset and then
        /// scale. The MPAA/MPAG cases divide the kPa result by 1000. ATM divides by the fixed
        /// 14.6959488, not by ATM_Offset, so it does not change when the offset changes. COUNTS and
        /// undefined values return the input unchanged.
        /// </summary>
        private static double convertPressureUnitFromPSI(double pressure, PressureUnit pTarget) {
            switch (pTarget) {
                case PressureUnit.PSIA: return pressure;
                case PressureUnit.PSIG: return pressure - ATM_Offset;
                case PressureUnit.KPAA: return 6.894757293168361 * pressure;
                case PressureUnit.KPAG: return 6.894757293168361 * (pressure - ATM_Offset);
                case PressureUnit.MPAA: return 6.894757293168361 * pressure / 1000.0;
                case PressureUnit.MPAG: return 6.894757293168361 * (pressure - ATM_Offset) / 1000.0;
                case PressureUnit.ATM:  return pressure / 14.6959488;
                case PressureUnit.BARA: return pressure * 0.0689475729;
                case PressureUnit.BARG: return 0.0689475729 * (pressure - ATM_Offset);
                case PressureUnit.KGFCM2: return pressure * 0.0703;
                default:
                    return pressure;
            }
        }
        /// <summary>
        /// Mirrors convertPressureUnitFromPSI: absolute sources divide or multiply by the same
        /// factors, and gauge sources add ATM_Offset after scaling. A round trip returns the
        /// original value, apart from floating-point rounding, as long as ATM_Offset does not
        /// change between the two calls.
        /// </summary>
        private static double convertPressureUnitToPSI(double pressure, PressureUnit pSource) {
            switch (pSource) {
                case PressureUnit.PSIA: return pressure;
                case PressureUnit.PSIG: return pressure + ATM_Offset;
                case PressureUnit.KPAA: return pressure / 6.894757293168361;
                case PressureUnit.KPAG: return pressure / 6.894757293168361 + ATM_Offset;
                case PressureUnit.MPAA: return pressure / 6.894757293168361 * 1000.0;
                case PressureUnit.MPAG: return pressure / 6.894757293168361 * 1000.0 + ATM_Offset;
                case PressureUnit.ATM:  return pressure * 14.6959488;
                case PressureUnit.BARA: return pressure / 0.0689475729;
                case PressureUnit.BARG: return pressure / 0.0689475729 + ATM_Offset;
                case PressureUnit.KGFCM2: return pressure / 0.0703;
                default:
                    return pressure;
            }
        }

        /// <summary>
        /// Treats the input as degC and converts only toward tTarget.
        /// </summary>
        public static double ConvertTemperatureUnit(double temperature, TemperatureUnit tTarget) {
            return convertTemperatureUnitFromDEGC(temperature, tTarget);
        }
        /// <summary>
        /// Goes through degC. For example, 212 degF becomes 100 degC and then stays 100 for a DEGC
        /// target. COUNTS values pass through both steps unchanged.
        /// </summary>
        public static double ConvertTemperatureUnit(double temperature, TemperatureUnit tSource, TemperatureUnit tTarget) {
            return convertTemperatureUnitFromDEGC(convertTemperatureUnitToDEGC(temperature, tSource), tTarget);
        }

        /// <summary>
        /// Treats the input as g and converts only toward vTarget.
        /// </summary>
        public static double ConvertVibrationUnit(double v, VibrationUnit vTarget) {
            return convertVibrationUnitFromG(v, vTarget);
        }
        public static double ConvertVibrationUnit(double v, VibrationUnit vSource, VibrationUnit vTarget) {
            return convertVibrationUnitFromG(convertVibrationunitToG(v, vSource), vTarget);
        }
        /// <summary>
        /// Uses standard gravity: 1 g is 9.80665 m/s^2 or 32.17417 ft/s^2. COUNTS returns the input
        /// as it is.
        /// </summary>
        private static double convertVibrationUnitFromG(double v, VibrationUnit vTarget) {
            switch (vTarget) {
                case VibrationUnit.G: return v;
                case VibrationUnit.MPS2: return v * 9.80665;
                case VibrationUnit.FTPS2: return v * 32.17417;
                default:
                    return v;
            }
        }
        /// <summary>
        /// Divides by the same factors convertVibrationUnitFromG multiplies by, so converting to g
        /// and back returns the input apart from rounding.
        /// </summary>
        private static double convertVibrationunitToG(double v, VibrationUnit vSource) {
            switch (vSource) {
                case VibrationUnit.G: return v;
                case VibrationUnit.MPS2: return v / 9.80665;
                case VibrationUnit.FTPS2: return v / 32.17417;
                default:
                    return v;
            }
        }

        /// <summary>
        /// For example, 100 degC becomes 1.8 × 100 + 32 = 212 degF.
        /// </summary>
        private static double convertTemperatureUnitFromDEGC(double temperature, TemperatureUnit tTarget) {
            switch (tTarget) {
                case TemperatureUnit.DEGC: return temperature;
                case TemperatureUnit.DEGF: return 1.8 * temperature + 32.0;
                default: return temperature;
            }
        }
        private static double convertTemperatureUnitToDEGC(double temperature, TemperatureUnit tSource) {
            switch (tSource) {
                case TemperatureUnit.DEGC: return temperature;
                // 5.0 / 9.0 is evaluated in double; integer 5 / 9 would be 0 and send every degF
                // reading to 0.
                case TemperatureUnit.DEGF: return (5.0 / 9.0) * (temperature - 32.0);
                default: return temperature;
            }
        }

        /// <summary>
        /// Takes the target unit first and always treats the input as seconds. For defined units it
        /// gives the same result as ConvertElapsedTimeUnit with a SECOND source. An undefined unit
        /// returns the input rather than -1.
        /// </summary>
        public static double ConvertTimeUnit(TimeUnit timeUnit, double elapsedTime) {
            switch (timeUnit) {
                case TimeUnit.SECOND: return elapsedTime;
                case TimeUnit.MINUTE: return elapsedTime / 60.0;
                case TimeUnit.HOUR: return elapsedTime / 3600.0;
                case TimeUnit.DAY: return elapsedTime / 86400.0;
                default:
                    return elapsedTime;
            }
        }

        /// <summary>
        /// The full names returned here are among the labels GetTensionUnit accepts, so each value
        /// round-trips.
        /// </summary>
        public static String GetTensionUnitString(TensionUnit tu)
        {
            switch(tu)
            {
                case TensionUnit.LBS:
                    return "pounds";
                case TensionUnit.KG:
                    return "kilograms";
                case TensionUnit.daN:
                    return "decanewtons";
                case TensionUnit.N:
                    return "newtons";
                case TensionUnit.kN:
                    return "kilonewtons";
                case TensionUnit.MN:
                    return "meganewtons";
                default:
                    return "pounds";
            }
        }

        public static String GetTensionUnitAbbreviation(TensionUnit tu)
        {
            switch (tu)
            {
                case TensionUnit.LBS:
                    return "lbs";
                case TensionUnit.KG:
                    return "kg";
                case TensionUnit.daN:
                    return "daN";
                case TensionUnit.N:
                    return "N";
                case TensionUnit.kN:
                    return "kN";
                case TensionUnit.MN:
                    return "MN";
                default:
                    return "lbs";
            }
        }

        /// <summary>
        /// Accepts full names, abbreviations and a few alternates such as "lbf", "kgf" and "*10N".
        /// Matching is case-sensitive, so "n" or "KN" falls to LBS, as null does.
        /// </summary>
        public static TensionUnit GetTensionUnit(String tUnit)
        {
            switch (tUnit)
            {
                case "pounds":
                case "lbs":
                case "lbf":
                    return TensionUnit.LBS;
                case "kilograms":
                case "kg":
                case "kgf":
                    return TensionUnit.KG;
                case "decanewtons":
                case "daN":
                case "*10N":
                    return TensionUnit.daN;
                case "newtons":
                case "N":
                    return TensionUnit.N;
                case "kilonewtons":
                case "kN":
                    return TensionUnit.kN;
                case "meganewtons":
                case "MN":
                    return TensionUnit.MN;
                default:
                    return TensionUnit.LBS;
            }
        }

        public static String GetSpeedUnitString(SpeedUnit su)
        {
            switch (su)
            {
                case SpeedUnit.PERSECOND:
                    return "per second";
                case SpeedUnit.PERMINUTE:
                    return "per minute";
                case SpeedUnit.PERHOUR:
                    return "per hour";
                default:
                    return "per second";
            }
        }

        public static String GetSpeedUnitAbbreviation(SpeedUnit su)
        {
            switch (su)
            {
                case SpeedUnit.PERSECOND:
                    return "/s";
                case SpeedUnit.PERMINUTE:
                    return "/min";
                case SpeedUnit.PERHOUR:
                    return "/hr";
                default:
                    return "/s";
            }
        }

        /// <summary>
        /// Exact labels are checked first. Any other text goes to a substring search in which "/s"
        /// is tested before "/min" and "/hr". So "m/s" gives PERSECOND and "ft/min" gives
        /// PERMINUTE. A null sUnit reaches the default and throws NullReferenceException at
        /// Contains.
        /// </summary>
        public static SpeedUnit GetSpeedUnit(String sUnit)
        {
            switch (sUnit)
            {
                case "per second":
                case "/s":
                case "/sec":
                    return SpeedUnit.PERSECOND;
                case "per minute":
                case "/min":
                    return SpeedUnit.PERMINUTE;
                case "per hour":
                case "/hr":
                    return SpeedUnit.PERHOUR;
                default:
                    //dirty workaround for unit mapping
                    if (sUnit.Contains("/s") || sUnit.Contains("/sec"))
                        return SpeedUnit.PERSECOND;
                    else if (sUnit.Contains("/min"))
                        return SpeedUnit.PERMINUTE;
                    else if (sUnit.Contains("/hr"))
                        return SpeedUnit.PERHOUR;

                    // Text that contains none of the checked substrings, for example one with no
                    // slash, is treated as per second.
                    return SpeedUnit.PERSECOND;
            }
        }

        /// <summary>
        /// For example, 2 per second becomes 120 per minute or 7200 per hour.
        /// </summary>
        public static double ConvertSpeedUnitFromPerSecond(double speedPerSecond, SpeedUnit targetSpeedUnit)
        {
            switch (targetSpeedUnit)
            {
                case SpeedUnit.PERSECOND: return speedPerSecond;
                case SpeedUnit.PERMINUTE: return speedPerSecond * 60.0;
                case SpeedUnit.PERHOUR: return speedPerSecond * 3600.0;
                default:
                    return speedPerSecond;
            }
        }

        /// <summary>
        /// Divides by the factors that ConvertSpeedUnitFromPerSecond multiplies by. For example,
        /// 120 per minute becomes 2 per second.
        /// </summary>
        public static double ConvertSpeedUnitToPerSecond(double sourceSpeed, SpeedUnit sourceSpeedUnit)
        {
            switch (sourceSpeedUnit)
            {
                case SpeedUnit.PERSECOND: return sourceSpeed;
                case SpeedUnit.PERMINUTE: return sourceSpeed/60.0;
                case SpeedUnit.PERHOUR: return sourceSpeed/3600.0;
                default:
                    return sourceSpeed;
            }
        }

        /// <summary>
        /// Converts through per second: 120 /min becomes 2 /s and then 7200 /hr.
        /// </summary>
        public static double ConvertSpeedUnit(double sourceSpeed, SpeedUnit sourceSpeedUnit, SpeedUnit targetSpeedUnit)
        {
            return UnitConverter.ConvertSpeedUnitFromPerSecond(
                   UnitConverter.ConvertSpeedUnitToPerSecond(sourceSpeed, sourceSpeedUnit),
                   targetSpeedUnit);
        }

        //General function for converting depth and tension

        public static String GetDepthUnitAbbreviation(bool metric)
        {
            // The boolean matches GetDepthUnit's result: true for metric labels, false for feet
            // and inches.
            if (metric)
            {
                return "m";
            }
            else
            {
                return "ft";
            }
        }

        public static double FeetToMetres(double ftVal)
        {
            // 0.3048 is the exact metre length of an international foot, so 10 ft becomes 3.048 m.
            return ftVal * 0.3048;
        }

        public static double MetresToFeet(double mVal)
        {
            // Divides by the same factor FeetToMetres multiplies by, so the two undo each other
            // apart from rounding.
            return mVal / 0.3048;
        }

        public static double PoundsToKilograms(double lbVal)
        {
            // Delegates to the tension conversion with an LBS source, which multiplies by
            // 0.453592.
            return UnitConverter.ConvertTenionToKg(lbVal, TensionUnit.LBS);
        }

        public static double KilogramstoPounds(double kgVal)
        {
            return UnitConverter.ConvertTensionFromKg(kgVal, TensionUnit.LBS);
        }

        //Tension conversion

        public static double ConvertTensionFromKg(double kgVal, TensionUnit targetUnit)
        {
            // Treats kilograms as kilogram-force, so newtons come from multiplying by 9.80665. For
            // example, 1000 kg becomes 9806.65 N, 980.665 daN or 9.80665 kN, and 1 kg becomes
            // about 2.20462 lbs. Undefined units return the input.
            switch(targetUnit)
            {
                case TensionUnit.KG: return kgVal;
                case TensionUnit.LBS: return kgVal / 0.453592;
                case TensionUnit.N: return kgVal * 9.80665;
                case TensionUnit.daN: return kgVal * 0.980665;
                case TensionUnit.kN: return kgVal * 9.80665 / 1000.0;
                case TensionUnit.MN: return kgVal * 9.80665 / 1000000.0;
                default: return kgVal;
            }
        }

        /// <summary>
        /// Inverse of ConvertTensionFromKg, using the same constants. For example, 1 kN is 1 /
        /// 9.80665 × 1000, about 101.97 kg.
        /// </summary>
        public static double ConvertTenionToKg(double sourceTenion, TensionUnit sourceUnit)
        {
            switch(sourceUnit)
            { 
                case TensionUnit.KG: return sourceTenion;
                case TensionUnit.LBS: return sourceTenion*0.453592;
                case TensionUnit.N: return sourceTenion/9.80665;
                case TensionUnit.daN: return sourceTenion / 0.980665;
                case TensionUnit.kN: return sourceTenion / 9.80665 * 1000.0;
                case TensionUnit.MN: return sourceTenion / 9.80665 * 1000000.0;
                default: return sourceTenion;
            }
        }

        public static double ConvertTensionUnit(double sourceTenion, TensionUnit sourceUnit, TensionUnit targetUnit)
        {
            // Goes through kilograms. For example, 1 kN becomes about 101.97 kg and then about
            // 224.81 lbs.
            return UnitConverter.ConvertTensionFromKg(UnitConverter.ConvertTenionToKg(sourceTenion, sourceUnit), targetUnit);
        }


        /// <summary>
        /// Returns true for metric labels ("m", "cm") and false for "ft" and "in". Unknown text and
        /// null also return true, so depth defaults to metric.
        /// </summary>
        public static bool GetDepthUnit(String dUnit) {
            switch (dUnit) {
                case "m": return true;
                case "cm": return true;
                case "ft": return false;
                case "in": return false;
                default: return true;
            }
        }
       
    }

}
