/*
 * Decodes a telemetry card's Modbus register map and prepares one output text file per gauge for
 * it. parseModBusMap reads identity, units and the reading list from fixed byte offsets, groups
 * readings into Gauges by gauge number and assigns each gauge a serial number.
 * GenerateStreamWriters then walks Gauges and names each file from LocationInfo, Labels, the gauge
 * serial and Parent.JobNo. It needs parseModBusMap to have run first, and it needs Parent and
 * Labels to be set. Filenames, sws and swsHeaders get one entry per gauge in the same order, so a
 * single index addresses all three.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharedLibs;

namespace Mercury.Lib.HighLevel.Conversion.Telemetry
{

    public class TelemetryCard
    {
        /// <summary>
        /// Collections start empty so the parse and file-generation methods can add to them without
        /// null checks.
        /// </summary>
        public TelemetryCard()
        {
            Gauges = new Dictionary<byte, List<SBSensorType>>();
            ReadingInfos = new Dictionary<byte, ReadingInfo>();
            GaugeSerialNumbers = new SortedDictionary<byte, string>();
            Labels = new List<string>();
            Filenames = new List<string>();
            sws = new List<StreamWriter>();
            swsHeaders = new List<StreamWriter>();
        }

        public ushort ToolID { get; set; }
        public string SerialNumber { get; set; }
        public byte firmwareWeek { get; set; }
        public byte firmwareYear { get; set; }
        public int NoOfReadings { get; set; }
        public Dictionary<byte, ReadingInfo> ReadingInfos { get; set; }
        public Dictionary<byte, List<SBSensorType>> Gauges { get; set; }
        /// <summary>
        /// Sorted by gauge number, so key 0, which parseModBusMap fills with the card's own serial,
        /// always enumerates first.
        /// </summary>
        public SortedDictionary<byte, string> GaugeSerialNumbers { get; set; }

        public string SerialNumbers => GetAllGaugeSerialNumbers(":");

        
        /// <summary>
        /// Joins the non-empty serials in ascending gauge order, e.g. keys 0, 1, 2 holding "T9",
        /// "", "G2" with ":" give "T9:G2".
        /// </summary>
        public string GetAllGaugeSerialNumbers(string concat)
        {
            var values = new List<string>();
            foreach (var item in GaugeSerialNumbers)
            {
                if (!string.IsNullOrEmpty(item.Value))
                {
                    values.Add(item.Value);
                }
            }
            return string.Join(concat, values.ToArray());
        }

        /// <summary>
        /// For the telemetry-card tool types, key 0 (the card's own serial) is left out. For every
        /// other tool ID, listed or not, all values are kept, including empty ones.
        /// </summary>
        public string GetAllGaugeSerialNumbersWithoutToolSN(string concat)
        {
            var values = new List<string>();
            foreach (var item in GaugeSerialNumbers)
            {
                switch ((SBToolType)ToolID)
                {
                    case SBToolType.PERMANENT_TELEMETRY_CARD:
                    case SBToolType.PERMANENT_TELEMETRY_CARD_V2:
                    case SBToolType.PERMANENT_TEMEMETRY_CARD_MULTI:
                    case SBToolType.IWIS_TELEMETRY_CARD:
                    case SBToolType.PERMANENT_TEMEMETRY_CARD_MULTI_V2:
                    case  SBToolType.PERMANENT_TELEMETRY_CARD_V1 :
                    case  SBToolType.MODBUS_SURFACEBOX:
                           if (item.Key > 0)
                            {
                                values.Add(item.Value);
                            }
                        break;
                    case SBToolType.PIEZO_PRESSURE_TRANSMITTER:
                    case SBToolType.PIEZO_PRESSURE_TRANSMITTER_BUBBLE_TUBE:
                    case SBToolType.PIEZO_PRESSURE_TRANSMITTER_V1:
                    case SBToolType.QUARTZ_PRESSURE_TRANSMITTER:
                    case SBToolType.QUARTZ_PRESSURE_TRANSMITTER_MELNOZO:
                    case SBToolType.TEMPERATURE_CARD:
                    case SBToolType.FOURTO20MA_CARD_OUTPUT:
                    case SBToolType.FOURTO20MA_CARD_INPUT:
                    default:
                        
                            values.Add(item.Value);
                        
                        break;

                }
            }
            return string.Join(concat, values.ToArray());
        }

        public List<string> Labels { get; set; }
        public List<string> Filenames { get; set; }
        public List<StreamWriter> sws { get; set; }
        public List<StreamWriter> swsHeaders { get; set; }
        public Logger Parent { get; set; }

        /// <summary>
        /// Counts readings whose sensor type byte is nonzero and outside 4 to 9, e.g. types 1, 5,
        /// 10 and 0 count as 2.
        /// </summary>
        public int ActualNoOfReadings
        {
            get
            {
                int noOfReadings = 0;
                foreach (var reading in ReadingInfos.Values)
                {
                    byte type = (byte)reading.SensorType;
                    if (type != 0 && (type < 4 || type > 9))
                        noOfReadings++;
                }

                return noOfReadings;
            }
        }

        public bool isCalibrated = true;

        public string LocationInfo { get; set; }
        public string CompanyInfo { get; set; }

        public byte ModbusAddress { get; set; }

        public SBPressureUnits PressureUnit { get; set; }
        public SBTemperatureUnits TemperatureUnit { get; set; }
        public SBVoltUnits VoltsUnit { get; set; }
        public SBCurrentUnits CurrentUnit { get; set; }
        public SBAccelerationUnits AccelerationUnit { get; set; }
        public SBFlowUnits FlowUnit { get; set; }


        /// <summary>
        /// Serial number at bytes 2 to 11, firmware year and week at 12 and 13, reading count at 16
        /// and 17, company and location text at 18 and 48 (30 bytes each), and unit codes at 78 to
        /// 82.
        /// </summary>
        public void parseModBusMap(byte[] teleBytes)
        {
            SerialNumber = ByteUtilities.GetString(teleBytes, 2, 10);
            // Bytes are swapped before BitConverter, so on a little-endian machine byte 0 is the
            // high byte: 0x00, 0xC5 gives 0x00C5.
            ToolID = BitConverter.ToUInt16(new byte[2] { teleBytes[1], teleBytes[0] }, 0);
            firmwareWeek = teleBytes[13];
            firmwareYear = teleBytes[12];

            CompanyInfo = ByteUtilities.GetString(teleBytes, 18, 30);
            LocationInfo = ByteUtilities.GetString(teleBytes, 48, 30);

            // A unit byte of 0xFF is read as unset and replaced by a default unit; any other value
            // is cast to the enum as is.
            if (teleBytes[79] == 0xff) TemperatureUnit = SBTemperatureUnits.C;
            else TemperatureUnit = (SBTemperatureUnits)teleBytes[79];

            if (teleBytes[78] == 0xff) PressureUnit = SBPressureUnits.PSIA;
            else PressureUnit = (SBPressureUnits)teleBytes[78];

            if (teleBytes[80] == 0xff) VoltsUnit = SBVoltUnits.VOLTS;
            else VoltsUnit = (SBVoltUnits)teleBytes[80];

            if (teleBytes[81] == 0xff) CurrentUnit = SBCurrentUnits.MILLI_AMPS;
            else CurrentUnit = (SBCurrentUnits)teleBytes[81];

            if (teleBytes[82] == 0xff) AccelerationUnit = SBAccelerationUnits.G;
            else AccelerationUnit = (SBAccelerationUnits) teleBytes[82];

            NoOfReadings = ByteUtilities.GetInt32FromByte(teleBytes[17], teleBytes[16]);

           
            // A reading count of 0xFF00 or 0xFFFF is treated as no readings, so the loop below
            // adds nothing.
            if (NoOfReadings == 0xFF00 || NoOfReadings == 0xFFFF || NoOfGauges == 0xff00 || NoOfGauges == 0xff)
                NoOfReadings = 0;
            int offset = 0;

            // Each reading is two bytes from offset 128, a gauge number and then a sensor type, so
            // reading 3 sits at bytes 132 and 133. Keys are 1-based, and calling this twice on one
            // instance makes ReadingInfos.Add throw on the duplicate key.
            for (int i = 0; i < NoOfReadings; i++)
            {
                ReadingInfo info = new ReadingInfo();

                info.GaugeNo = teleBytes[128 + offset];
                info.SensorType = (SBSensorType)teleBytes[129 + offset];

                ReadingInfos.Add((byte)(i + 1), info);

                // The gauge key is created before the counter check, so a counter reading still
                // leaves an entry, possibly an empty list, under its own gauge number.
                if (!Gauges.ContainsKey(info.GaugeNo))
                    Gauges.Add(info.GaugeNo, new List<SBSensorType>());

                // Success/failure counters always go under gauge 0, whatever gauge byte they
                // carry; gauge 0 is added for them if no reading has made it yet.
                if (info.SensorType == SBSensorType.SUCCESS_FAILURE_COUNTER)
                {
                    if (!Gauges.ContainsKey(0))
                        Gauges.Add(0, new List<SBSensorType>());
                    Gauges[0].Add(info.SensorType);
                }
                else
                {

                    Gauges[info.GaugeNo].Add(info.SensorType);
                }
                offset += 2;
            }
            // Telemetry-card types drop gauge 0 and the counters grouped under it, so no output
            // file is made for it later; other tool types keep it.
            switch ((SBToolType)ToolID)
            {
                case SBToolType.PERMANENT_TELEMETRY_CARD:
                case SBToolType.PERMANENT_TELEMETRY_CARD_V2:
                case SBToolType.PERMANENT_TEMEMETRY_CARD_MULTI:
                case SBToolType.IWIS_TELEMETRY_CARD:
                case SBToolType.PERMANENT_TEMEMETRY_CARD_MULTI_V2:
                case SBToolType.PERMANENT_TELEMETRY_CARD_V1:
                case SBToolType.MODBUS_SURFACEBOX:
                    if (Gauges.ContainsKey(0))
                    {
                        Gauges.Remove(0);

                       
                    }
                    break;
                       
                case SBToolType.PIEZO_PRESSURE_TRANSMITTER:
                case SBToolType.PIEZO_PRESSURE_TRANSMITTER_BUBBLE_TUBE:
                case SBToolType.PIEZO_PRESSURE_TRANSMITTER_V1:
                case SBToolType.QUARTZ_PRESSURE_TRANSMITTER:
                case SBToolType.QUARTZ_PRESSURE_TRANSMITTER_MELNOZO:
                case SBToolType.TEMPERATURE_CARD:
                case SBToolType.FOURTO20MA_CARD_OUTPUT:
                case SBToolType.FOURTO20MA_CARD_INPUT:
                    break;
                default:
                    break;
            }
            
            


            // Serial slots of 10 bytes from offset 512 go to gauges with keys above 0 in the order
            // Gauges enumerates them, not by gauge number. The first such gauge reads bytes 512 to
            // 521 and the second reads 522 to 531.
            int serialIndex = 0;
            foreach (var item in Gauges)
            {
                if (item.Key > 0)
                {
                    string serialNo = ByteUtilities.GetString(teleBytes, 512 + 10 * serialIndex, 10);
                    GaugeSerialNumbers.Add(item.Key, serialNo);
                    serialIndex++;
                }
            }

            GaugeSerialNumbers.Add(0, SerialNumber);
        }

        /// <summary>
        /// Counts every gauge key, including gauge 0 when kept and gauges whose reading list is
        /// empty.
        /// </summary>
        public int NoOfGauges => Gauges.Keys.Count;

        /// <summary>
        /// Every Gauges key needs an entry in GaugeSerialNumbers, which parseModBusMap provides.
        /// LocationInfo must be non-null because Trim is called on it. j indexes Labels from 2 and
        /// only moves for the multi-gauge types below.
        /// </summary>
        public void GenerateStreamWriters()
        {
            int j = 2;

            foreach (var item in Gauges)
            {
                var sb = new List<string>();

                if (!string.IsNullOrEmpty(LocationInfo.Trim()))
                {
                    sb.Add(LocationInfo.Trim());
                }

                switch ((SBToolType)ToolID)
                {
                    case SBToolType.PERMANENT_TELEMETRY_CARD:
                    case SBToolType.PERMANENT_TELEMETRY_CARD_V2:
                    case  SBToolType.PERMANENT_TELEMETRY_CARD_V1:
                        // A label is used only when the parent's tool ID is 0xc5. Text after the
                        // last hyphen is dropped, e.g. "North-P1" becomes "North".
                        if (Parent.ToolID == 0xc5 && !string.IsNullOrEmpty(Labels[j]))
                        {
                            if (Labels[j].Contains("-"))
                                sb.Add(Labels[j].Substring(0, Labels[j].LastIndexOf("-")));
                            else
                                sb.Add(Labels[j]);
                        }

                        if (!string.IsNullOrEmpty(GaugeSerialNumbers[item.Key]))
                        {
                            sb.Add(GaugeSerialNumbers[item.Key]);
                        }
                        break;
                    case SBToolType.PERMANENT_TEMEMETRY_CARD_MULTI:
                    case SBToolType.IWIS_TELEMETRY_CARD:
                    case SBToolType.PERMANENT_TEMEMETRY_CARD_MULTI_V2:
                    case SBToolType.MODBUS_SURFACEBOX:
                        if (Parent.ToolID == 0xc5 && !string.IsNullOrEmpty(Labels[j]))
                        {
                            if (Labels[j].Contains("-"))
                                sb.Add(Labels[j].Substring(0, Labels[j].LastIndexOf("-")));
                            else
                                sb.Add(Labels[j]);
                        }
                        if (!string.IsNullOrEmpty(GaugeSerialNumbers[item.Key]))
                        {
                            sb.Add(GaugeSerialNumbers[item.Key]);
                        }


                        // Moves j past this gauge's readings, so gauge 1 with three readings uses
                        // Labels[2] and the next gauge uses Labels[5].
                        j += item.Value.Count;

                        break;

                    case SBToolType.PIEZO_PRESSURE_TRANSMITTER:
                    case SBToolType.PIEZO_PRESSURE_TRANSMITTER_BUBBLE_TUBE:
                    case SBToolType.PIEZO_PRESSURE_TRANSMITTER_V1:
                    case SBToolType.QUARTZ_PRESSURE_TRANSMITTER:
                    case SBToolType.QUARTZ_PRESSURE_TRANSMITTER_MELNOZO:
                            // Transmitter types look up the label by gauge number instead of by j.
                            // Tool types not listed in this switch add neither a label nor a gauge
                            // serial.
                            if (Parent.ToolID == 0xc5 && !string.IsNullOrEmpty(Labels[item.Key]))
                            {
                                if (Labels[item.Key].Contains("-"))
                                    sb.Add(Labels[item.Key].Substring(0, Labels[item.Key].LastIndexOf("-")));
                                else
                                    sb.Add(Labels[item.Key]);
                            }

                        if (!string.IsNullOrEmpty(GaugeSerialNumbers[item.Key]))
                        {
                            sb.Add(GaugeSerialNumbers[item.Key]);
                        }
                        break;
                }

                // Keeps the part after the first underscore, e.g. "A_B_C" gives "B_C". With no
                // underscore, IndexOf returns -1 and the whole job number is kept.
                if (!string.IsNullOrEmpty(Parent.JobNo))
                {
                    sb.Add(Parent.JobNo.Substring(Parent.JobNo.IndexOf('_') + 1));
                }

                for (int i = 0; i < sb.Count; i++)
                    sb[i] = CleanFileName(sb[i]);
                // FilePath is prefixed without a separator, so it must already end with one.
                // Location "Site", serial "123" and job "77" give FilePath + "Site_123_77.txt".
                string filename = Parent.FilePath + string.Join("_", sb.ToArray()) + ".txt";

                // An existing file is replaced. If it cannot be deleted, the Modbus address is
                // appended, e.g. "Site_123_77_5.txt", and an error deleting that file propagates.
                if (File.Exists(filename))
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch
                    {
                        filename = filename.Replace(".txt", "_" + ModbusAddress.ToString() + ".txt");
                        if (File.Exists(filename))
                        {
                            File.Delete(filename);
                        }
                    }
                }

                Filenames.Add(filename);
                // Writers are left open; whoever consumes sws and swsHeaders must flush and close
                // them.
                sws.Add(new StreamWriter(filename));

                switch ((SBToolType)ToolID)
                {
                    case SBToolType.PERMANENT_TELEMETRY_CARD:
                    case SBToolType.PERMANENT_TELEMETRY_CARD_V2:
                    case SBToolType.PERMANENT_TEMEMETRY_CARD_MULTI:
                    case SBToolType.IWIS_TELEMETRY_CARD:
                    case SBToolType.PERMANENT_TEMEMETRY_CARD_MULTI_V2:
                    case SBToolType.PERMANENT_TELEMETRY_CARD_V1:
                    case SBToolType.MODBUS_SURFACEBOX:
                    case SBToolType.FOURTO20MA_CARD_OUTPUT:
                        // The header name is built from the data file name as finally chosen,
                        // including any Modbus suffix, e.g. "Site_123_77_Header.txt".
                        filename = Parent.FilePath + Path.GetFileNameWithoutExtension(filename) + "_Header.txt";

                        if (File.Exists(filename))
                        {
                            try
                            {
                                File.Delete(filename);
                            }
                            catch
                            {
                                filename = filename.Replace(".txt", "_" + ModbusAddress.ToString() + ".txt");
                                if (File.Exists(filename))
                                {
                                    File.Delete(filename);
                                }
                            }
                        }

                        swsHeaders.Add(new StreamWriter(filename));
                        break;
                    default:
                        // Null keeps swsHeaders aligned by index with sws for tool types that get
                        // no header file.
                        swsHeaders.Add(null);
                        break;
                }
            }
        }

        /// <summary>
        /// Strips each character the platform reports as invalid in file names, e.g. "A/B" becomes
        /// "AB".
        /// </summary>
        public static string CleanFileName(String fileName)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                fileName = fileName.Replace(c + "", string.Empty);
            return fileName;
        }

        /// <summary>
        /// Builds a multi-line summary whose gauge list omits the card's own serial for the
        /// telemetry-card tool types.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Format("Serial Number:\t\t{0}", SerialNumber));
            sb.AppendLine(string.Format("FY:\t{0}\tFW:\t{1}", firmwareYear, firmwareWeek));
            sb.AppendLine(string.Format("No of Readings:\t{0}\tNo of Gauges:\t{1} sec(s)", NoOfReadings, NoOfGauges));
            sb.AppendLine(string.Format("Company Info:\t{0}\tLocation Info:\t{1}", CompanyInfo, LocationInfo));
            sb.AppendLine(string.Format("Gauges:\t\t{0}", GetAllGaugeSerialNumbersWithoutToolSN(",")));
            sb.AppendLine();
            return sb.ToString();
        }

    }

    /// <summary>
    /// Clone is a shallow copy, so Value still refers to the same object as the original.
    /// </summary>
    public class ReadingInfo : ICloneable
    {
        public byte GaugeNo { get; set; }
        public SBSensorType SensorType { get; set; }
        public object Value { get; set; }
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
