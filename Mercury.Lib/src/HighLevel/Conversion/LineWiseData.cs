/*
 * Reads a binary recording stored in 512-byte sectors and turns it into DataRecords whose values
 * are converted to caller-chosen units. Pmr.Scan accepts a stream only if it starts with four 0x55
 * bytes and sets up per-channel conversions. It then runs a first pass that collects event and
 * time-change packets, finds the sector holding the end marker and derives the start time. Process
 * is a second pass on the same instance and relies on that state: it replays the sectors up to the
 * end sector, decodes each depth packet, converts the readings, attaches pending event
 * descriptions and hands each record to the callback.
 */
using SharedLibs.Conversions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;

namespace Mercury.Lib.HighLevel.Conversion
{
    public partial class LineWise
    {
        /// <summary>
        /// One decoded event or time-change packet. ElapsedTimeFromStart is in recorder ticks
        /// (×0.05 gives seconds) and is filled only for time changes. Value1 and Value2 hold the
        /// two floats of an event packet whose code is recognised.
        /// </summary>
        public class EventInfo
        {
            public DateTime TimeOfEvent { get; set; }
            public PacketType TypeOfEvent { get; set; }
            public uint ElapsedTimeFromStart { get; set; }
            public float Value1 { get; set; }
            public float Value2 { get; set; }
            public string Description { get; set; }
        }

        //
        #region Units
        //
        public class Units
        {
            /// <summary>
            /// Defaults are meters and per-minute speed and flow. The other units keep their enum's
            /// zero value until a Setup overload sets them.
            /// </summary>
            private bool _isMeters = true;
            private SpeedUnit _speedUnit = SpeedUnit.PERMINUTE;

            private TensionUnit _tensionUnit;
            private PressureUnit _pressureUnit;
            private TemperatureUnit _temperatureUnit;
            private FlowRateUnit _flowRateUnit = FlowRateUnit.PerMinute;
            private VolumeUnit _volumeUnit;

            //
            public bool IsMeters { get { return _isMeters; } }
            public SpeedUnit Speed { get { return _speedUnit; } }
            public TensionUnit Tension { get { return _tensionUnit; } }
            public PressureUnit Pressure { get { return _pressureUnit; } }
            public TemperatureUnit Temperature { get { return _temperatureUnit; } }
            public FlowRateUnit Flow { get { return _flowRateUnit; } }
            public VolumeUnit Volume { get { return _volumeUnit; } }

            /// <summary>
            /// Each overload overwrites only the units it takes, so calls can be combined. For
            /// example, Setup(isMeters, speed) followed by Setup(tension, pressure, temperature)
            /// sets all five.
            /// </summary>
            public void Setup(bool isMeters,
                SpeedUnit speed,
                TensionUnit tension,
                PressureUnit pressure,
                TemperatureUnit temperature)
            {
                _isMeters = isMeters;
                _speedUnit = speed;
                _tensionUnit = tension;
                _pressureUnit = pressure;
                _temperatureUnit = temperature;
            }
            /// <summary>
            /// depthUnit 1 sets IsMeters and any other value clears it. Only speedUnit 0 or 1 is
            /// cast to SpeedUnit; a value such as 2 or -1 leaves the previous speed unit in place.
            /// </summary>
            public void Setup(int depthUnit, int speedUnit)
            {
                _isMeters = (depthUnit == 1);
                if ((speedUnit < 2) && (speedUnit >= 0))
                { _speedUnit = (SpeedUnit)speedUnit; }
            }
            public void Setup(TensionUnit tension, PressureUnit pressure, TemperatureUnit temperature)
            {
                _tensionUnit = tension;
                _pressureUnit = pressure;
                _temperatureUnit = temperature;
            }
            public void Setup(bool isMeters, SpeedUnit speed)
            {
                _isMeters = isMeters;
                _speedUnit = speed;
            }
            public void Setup(bool isMeters,
                SpeedUnit speed,
                TensionUnit tension)
            {
                _isMeters = isMeters;
                _speedUnit = speed;
                _tensionUnit = tension;
            }
            public void Setup(FlowRateUnit rate, VolumeUnit volume)
            {
                _flowRateUnit = rate;
                _volumeUnit = volume;
            }
        }
        //
        #endregion
        //
        //
        public interface IInfo
        {
            string Description { get; }
            bool IsEvents { get; }
            DateTime StartTime { get; }
            Channel[] Channels { get; }

            void Process(Stream inputStream, Action<DataRecord> processCallback);
            /// <summary>
            /// Replaces the StartTime stamped on records produced afterwards. The Pmr reader
            /// otherwise derives it from the last time-change packet it scanned.
            /// </summary>
            void ChangeStartTime(DateTime time);
        }
        //
        //
        public enum UnitType
        {
            None,
            Depth,
            Speed,
            Tension,
            Pressure,
            Temperature,
            FlowRate,
            Volume,
            Voltage,
            Frequency,
            Diameter
        }
        /// <summary>
        /// Public description of one output column. Type selects the conversion the reader
        /// attaches, Name defaults from ChannelNames, and Number and ID are copied unchanged into
        /// the reader's internal channels.
        /// </summary>
        public class Channel
        {
            /// <summary>
            /// Holds entries only for None through Volume. Looking up Voltage, Frequency or
            /// Diameter through the indexer throws KeyNotFoundException.
            /// </summary>
            public static Dictionary<UnitType, string> ChannelNames = new Dictionary<UnitType, string>
            {
                { UnitType.None, "None" },
                { UnitType.Depth, "Depth" },
                { UnitType.Speed, "Speed" },
                { UnitType.Tension, "Tension" },
                { UnitType.Pressure, "Pressure" },
                { UnitType.Temperature, "Temperature" },
                { UnitType.FlowRate, "FlowRate" },
                { UnitType.Volume, "Volume" }
            };
            public string Name { get; set; }
            public UnitType Type { get; set; }
            public int Number { get; set; }
            public int ID { get; set; }

            public Channel() { }
            public Channel(UnitType type, string name)
            {
                Type = type;
                Name = name;
            }
            /// <summary>
            /// Returns null, not an empty list, for null or empty input. Otherwise each type
            /// becomes a channel named from ChannelNames, in input order; for example, {Depth,
            /// Speed} gives channels named Depth and Speed.
            /// </summary>
            public static List<Channel> Create(List<UnitType> types)
            {
                List<Channel> n = null;
                if ((types != null) && (types.Count > 0))
                {
                    n = new List<Channel>();
                    for (int i = 0; i < types.Count; i++)
                    {
                        n.Add(new Channel(types[i], ChannelNames[types[i]]));
                    }
                }
                return n;
            }
        }
        /// <summary>
        /// Reader-side channel that adds the value source and conversion. A record value is
        /// Process(this), which for the Pmr reader is the raw reading × ConversionMultiplier, plus
        /// ConversionShift for aux channels, with BufferIndex choosing the aux slot.
        /// </summary>
        private class InternalChannel : Channel
        {
            public double ConversionMultiplier { get; set; } = 1;
            public double ConversionShift { get; set; }
            public int DataLength { get; set; }
            public int BufferIndex { get; set; }
            public Func<InternalChannel, double> Process { get; set; }

            public InternalChannel(Channel channel)
            {
                Copy(channel);
            }
            public InternalChannel(UnitType type, string name) :
                base(type, name)
            { }

            /// <summary>
            /// A null channel clears Name, Number and ID but leaves Type as it was, which on a
            /// freshly built copy is the enum default None.
            /// </summary>
            public void Copy(Channel channel)
            {
                if (channel != null)
                {
                    Name = channel.Name;
                    Type = channel.Type;
                    Number = channel.Number;
                    ID = channel.ID;
                }
                else
                {
                    Name = null;
                    Number = 0;
                    ID = 0;
                }
            }
            /// <summary>
            /// Array counterpart of Channel.Create; it also returns null for null or empty input.
            /// The conversion fields keep their defaults (multiplier 1, no shift, no delegate)
            /// until a Setup method fills them.
            /// </summary>
            public static InternalChannel[] Create(UnitType[] types)
            {
                InternalChannel[] n = null;
                if ((types != null) && (types.Length != 0))
                {
                    n = new InternalChannel[types.Length];
                    for (int i = 0; i < types.Length; i++)
                    {
                        n[i] = new InternalChannel(types[i], ChannelNames[types[i]]);
                    }
                }
                return n;
            }
        }

        //
        //
        public class DataRecord
        {
            public DateTime StartTime { get; set; }
            public double ElapsedTime { get; set; }
            public double[] Values;
            public float Progress { get; set; }
            public string EventDescriptions { get; set; }

            /// <summary>
            /// Values gets one slot per channel, filled in the same order as the reader's Channels
            /// array. ElapsedTime is in seconds after StartTime.
            /// </summary>
            public DataRecord(DateTime startTime, double elapsedTime, int numberOfValues)
            {
                StartTime = startTime;
                ElapsedTime = elapsedTime;
                Values = new double[numberOfValues];
            }
        }
        #region PMR LineWise Box: PMRDEPTH
        /// <summary>
        /// Reader for recordings whose sectors begin with four 0x55 bytes and whose numbers are
        /// stored most-significant byte first.
        /// </summary>
        private class Pmr : IInfo
        {
            public const int NumberOfAuxChannels = 3;
            /// <summary>
            /// Latest readings from the most recent depth packet: two depths, two speeds and three
            /// aux values. Each depth packet overwrites them, and the channel Process delegates
            /// read them.
            /// </summary>
            public float[] CurrentDepth = new float[2];
            public float[] CurrentSpeed = new float[2];
            public float[] CurrentAux = new float[NumberOfAuxChannels];
            /// <summary>
            /// Filled only by Scan. Process walks this list again by index, so both passes must
            /// meet the same packets in the same order.
            /// </summary>
            private List<EventInfo> _events = new List<EventInfo>();
            /// <summary>
            /// _firstEventIndex through _lastEventIndex bound the events met since the last emitted
            /// record; -1 means none yet.
            /// </summary>
            private int _firstEventIndex = -1;
            private int _lastEventIndex = -1;
            private int _numberOfValues = 2;
            private List<EventInfo> _timeEvents = new List<EventInfo>();
            /// <summary>
            /// Keeps the construction time unless a time-change packet or ChangeStartTime replaces
            /// it.
            /// </summary>
            private DateTime _startTime = DateTime.Now;
            private int _depthChannelID;
            private InternalChannel[] _internalChannels;

            private bool _eventFound;
            private double[] _conversion;

            private DateTime _endTime;
            /// <summary>
            /// All of these are recorder ticks, and × 0.05 gives seconds (1200 ticks is 60 s).
            /// _elapsedTime is the counter from the latest depth packet; _elapsedTimeFromStart is
            /// the offset built up at time changes.
            /// </summary>
            private uint _elapsedTimeFromStart, _elapsedTimeEOF, _previousElapsedTime, _elapsedTime;
            private int _currentTimeEventIndex, _blockSize = 512;

            // EOF()
            private int _eofSector, _numberOfSectors, _packetNumber, _sectorNumber;
            private string _description = "PMRDEPTH";
            private AlarmInfo _alarms;
            private byte _version = 200;
            /// <summary>
            /// Shared scratch union, overwritten by every DecodeUInt and DecodeFloat call on this
            /// instance.
            /// </summary>
            private IntegerFloatUnion _word32;
            private EncoderInfo _primaryEncoder;
            private byte _analogTypeChn0, _analogTypeChn1, _analogTypeChn2, _tensionType;
            private int _headerFileSize;

            public string Description { get { return _description; } }
            public bool IsEvents { get { return true; } }
            public DateTime StartTime { get { return _startTime; } }
            /// <summary>
            /// Same array and order as the values in each emitted DataRecord.
            /// </summary>
            public Channel[] Channels
            {
                get
                {
                    return _internalChannels;
                }
            }

            public void ChangeStartTime(DateTime time)
            {
                _startTime = time;
            }
            /// <summary>
            /// Accepts the stream only if 16 bytes come back and the first four are 0x55; otherwise
            /// it returns null so the caller can try another format. On a match it sets up the
            /// channels and then runs the full scanning pass.
            /// </summary>
            public static Pmr Scan(Stream inputStream, Units units, List<Channel> channels)
            {
                Pmr n = null;
                if (inputStream != null)
                {
                    inputStream.Seek(0, SeekOrigin.Begin);
                    byte[] buf = new byte[16];
                    if (inputStream.Read(buf, 0, buf.Length) == 16)
                    {
                        int index = 0;
                        if ((buf[index++] == 0x55)
                            && buf[index++] == 0x55
                            && buf[index++] == 0x55
                            && buf[index++] == 0x55)
                        {
                            n = new Pmr();
                            n.Setup(units, channels);
                            n.Scan(inputStream);
                        }
                    }
                }
                return n;
            }
            /// <summary>
            /// With a non-empty list, each caller channel is copied and given the setup its Type
            /// maps to; types without a setup keep a null Process. Otherwise five default channels
            /// are built, with tension, pressure and temperature reading aux slots 0, 1 and 2.
            /// </summary>
            public void Setup(Units units, List<Channel> channels)
            {
                if (channels != null && channels.Count > 0)
                {
                    _internalChannels = new InternalChannel[channels.Count];
                    for (int i = 0; i < channels.Count; i++)
                    {
                        _internalChannels[i] = new InternalChannel(channels[i]);
                        Action<InternalChannel, Units> f = GetSetupByType(_internalChannels[i].Type);
                        if (f != null)
                        { f(_internalChannels[i], units); }
                    }
                }
                else
                {
                    _internalChannels = InternalChannel.Create(new UnitType[]
                    {
                        UnitType.Depth,
                        UnitType.Speed,
                        UnitType.Tension,
                        UnitType.Pressure,
                        UnitType.Temperature
                    });
                    SetupDepth(_internalChannels[0], units);
                    SetupSpeed(_internalChannels[1], units);
                    SetupTension(_internalChannels[2], units);
                    SetupPressure(_internalChannels[3], units);
                    SetupTemperature(_internalChannels[4], units);
                }
            }
            /// <summary>
            /// First pass. It counts sectors, clears the event lists and reads the sectors in
            /// order. The first sector must carry the marker and the file header. Packets are only
            /// collected here (events, time changes, end sector); no records are emitted.
            /// </summary>
            public void Scan(Stream inputStream)
            {
                _eofSector = 0;
                _numberOfSectors = 0;
                _packetNumber = 0;
                _sectorNumber = 0;

                if (inputStream != null)
                {
                    // Integer division drops a trailing partial sector; for example, a 5000-byte
                    // stream gives 9 sectors.
                    _numberOfSectors = (int)(inputStream.Length / _blockSize);
                    //
                    int i;
                    byte[] buf = new byte[_blockSize];

                    ResetAllEvents();

                    inputStream.Seek(0, SeekOrigin.Begin);
                    if (inputStream.Read(buf, 0, buf.Length) > 0)
                    {
                        _sectorNumber++;                        

                        // DecodeBlockHeader returns 4 after a marker and 0 without one, so i > 0
                        // means the first sector is marked.
                        i = DecodeBlockHeader(buf, 0);
                        if (i > 0)
                        {
                            // The header takes 66 bytes after the marker, so packets in the first
                            // sector begin at offset 70.
                            i = DecodeFileHeader(buf, i);
                            CaptureEventsPackets(buf, i);
                            while (inputStream.Read(buf, 0, buf.Length) > 0)
                            {
                                _sectorNumber++;
                                // This check runs after a sector is read but before it is decoded.
                                // With 12 sectors and the end code found in sector 10, reading
                                // sector 11 stops the loop because 12 - 10 = 2. Until an end code
                                // is seen, _eofSector is 0 and only the sector count matters.
                                if (_numberOfSectors - _eofSector < 4)
                                    break;

                                i = DecodeBlockHeader(buf, 0);
                                // Both results of DecodeBlockHeader are non-negative, so a later
                                // sector without the marker is decoded from offset 0.
                                if (i >= 0)
                                {
                                    CaptureEventsPackets(buf, i);
                                }
                            }//while
                        }
                    }
                    // Runs whenever the stream is non-null, turning the last tick offset and
                    // counter into _elapsedTimeEOF and _endTime.
                    EOF();
                }
            }
            /// <summary>
            /// Second pass. It needs Scan to have run first on this instance, because it reuses
            /// _eofSector, _numberOfSectors and both event lists. With _eofSector 10, the eleventh
            /// read ends the loop undecoded. If Scan saw no end code, _eofSector is 0 and only the
            /// first sector is decoded. A null callback emits nothing.
            /// </summary>
            public void Process(Stream inputStream, Action<DataRecord> processCallback)
            {
                _sectorNumber = 0;
                if (inputStream != null && processCallback != null)
                {
                    int i;
                    byte[] buf = new byte[_blockSize];

                    StartProcessOver();

                    inputStream.Seek(0, SeekOrigin.Begin);
                    if (inputStream.Read(buf, 0, buf.Length) > 0)
                    {
                        _sectorNumber++;
                        
                        i = DecodeBlockHeader(buf, 0);
                        if (i > 0)
                        {
                            i = DecodeFileHeader(buf, i);
                            ProcessDataPacketsWithEvents(buf, i, processCallback);
                            while (inputStream.Read(buf, 0, buf.Length) > 0)
                            {
                                if (_sectorNumber >= _eofSector)
                                    break;
                                _sectorNumber++;

                                i = DecodeBlockHeader(buf, 0);
                                if (i >= 0)
                                {
                                    ProcessDataPacketsWithEvents(buf, i, processCallback);
                                }
                            }//while
                        }
                    }
                }
            }

            /// <summary>
            /// Each packet is a type byte, a skipped byte, then a payload: 32 bytes for a depth
            /// packet (4-byte counter plus seven floats) and 8 for every other code. These sizes
            /// must match CaptureEventsPackets exactly, or event indices drift from the lists Scan
            /// built.
            /// </summary>
            private void ProcessDataPacketsWithEvents(byte[] buf, int index,
                Action<DataRecord> processCallback)
            {
                do
                {
                    byte aux = buf[index++];
                    _ = buf[index++];
                    switch (aux)
                    {
                        case (byte)PacketType.Depth:
                            index = DecodeElapsedTime(buf, index);
                            index = DecodeDepthAndAuxValues(buf, index);      // Scanning for Aux values
                            ProcessRecord(processCallback);
                            break;

                        case (byte)PacketType.EndOfPackets:
                        case (byte)PacketType.EndOfBlock:
                            index = buf.Length;
                            break;

                        // Restores the tick offset Scan stored for this time change instead of
                        // recomputing it.
                        case (byte)PacketType.TimeChange:
                            index += 8;
                            TimeEventFound();
                            break;

                        // This also covers codes AddEvent does not name. Scan stored those as
                        // Unknown Event, so the two passes count the same events.
                        default:
                            index += 8;
                            EventFound();
                            break;
                    }
                }
                while (index < buf.Length);
            }
            /// <summary>
            /// Scan-pass twin of ProcessDataPacketsWithEvents with the same packet sizes. It stores
            /// events and time changes, counts depth packets and records the current sector as
            /// _eofSector when an end code appears.
            /// </summary>
            private void CaptureEventsPackets(byte[] buf, int index)
            {
                do
                {
                    byte aux = buf[index++];
                    _ = buf[index++];
                    switch (aux)
                    {
                        case (byte)PacketType.Depth:
                            index = DecodeElapsedTime(buf, index);
                            index = DecodeDepthAndAuxValues(buf, index);
                            _packetNumber++;
                            break;

                        case (byte)PacketType.EndOfPackets:
                        case (byte)PacketType.EndOfBlock:
                            index = buf.Length;
                            _eofSector = _sectorNumber;                            
                            break;

                        case (byte)PacketType.TimeChange: 
                            index = AddTimeEvent(buf, index);
                            break;

                        default:
                            index = AddEvent(aux, buf, index);
                            break;
                    }
                }
                while (index < buf.Length);
            }

            /// <summary>
            /// Creates new list objects and resets the cursors, so a repeated Scan on the same
            /// instance starts from nothing.
            /// </summary>
            private void ResetAllEvents()
            {
                _timeEvents = new List<EventInfo>();
                _currentTimeEventIndex = -1;
                _elapsedTimeFromStart = 0;
                _elapsedTimeEOF = 0;
                //
                _events = new List<EventInfo>();
                _firstEventIndex = -1;
                _lastEventIndex = -1;
                _eventFound = false;
            }
            /// <summary>
            /// For example, an offset of 1000 plus a last counter of 2600 gives 3600 ticks, so the
            /// end time is 180 s after _startTime; the seconds are truncated to a whole number.
            /// </summary>
            private void EOF()
            {
                _elapsedTimeEOF = _elapsedTimeFromStart + _elapsedTime;
                _endTime = _startTime + new TimeSpan(0, 0, (int)(_elapsedTimeEOF * 0.05));
            }

            /// <summary>
            /// Unlike ResetAllEvents, this keeps the lists and _elapsedTimeEOF, because Process
            /// replays the entries Scan stored.
            /// </summary>
            private void StartProcessOver()
            {
                // events
                _currentTimeEventIndex = -1;
                _elapsedTimeFromStart = 0;
                //
                _firstEventIndex = -1;
                _lastEventIndex = -1;
                _eventFound = false;
            }
            /// <summary>
            /// Record time is (offset + current counter) × 0.05 s; for example, (1000 + 200) × 0.05
            /// = 60 s after StartTime. Every channel must have had Process set in Setup. Progress
            /// is the current sector over the sector count, so sector 3 of 12 gives 0.25.
            /// </summary>
            private void ProcessRecord(Action<DataRecord> processCallback)
            {
                double elapsedTime = (double)(_elapsedTimeFromStart + _elapsedTime) * 0.05;
                DataRecord r = new DataRecord(_startTime, elapsedTime, _internalChannels.Length);
                for (int i = 0; i < _internalChannels.Length; i++)
                {
                    r.Values[i] = _internalChannels[i].Process(_internalChannels[i]);
                }

                //
                // Check events
                if (_eventFound)
                { ProcessEvent(r); }

                r.Progress = (float)_sectorNumber / (float)_numberOfSectors;
                processCallback(r);
            }

            /// <summary>
            /// _depthChannelID picks one of the two decoded depth readings; it is never assigned in
            /// this class, so slot 0 is used. A stored 100 with IsMeters false gives 328.084.
            /// </summary>
            double ProcessDepth(InternalChannel channel)
            {
                return CurrentDepth[_depthChannelID] * channel.ConversionMultiplier;
            }
            double ProcessSpeed(InternalChannel channel)
            {
                return CurrentSpeed[_depthChannelID] * channel.ConversionMultiplier;
            }
            /// <summary>
            /// Linear map: raw × multiplier + shift. For example, with DEGF a raw 100 becomes 100 ×
            /// 1.8 + 32 = 212.
            /// </summary>
            double ProcessAux(InternalChannel channel)
            {
                return CurrentAux[channel.BufferIndex] * channel.ConversionMultiplier
                    + channel.ConversionShift;
            }

            /// <summary>
            /// Steps through _events in the order Scan added them. The first event since the last
            /// record also marks the start of the pending range.
            /// </summary>
            void EventFound()
            {
                if (_eventFound)
                {
                    _lastEventIndex++;
                }
                else
                {
                    _lastEventIndex++;
                    _firstEventIndex = _lastEventIndex;
                    _eventFound = true;
                }
            }
            /// <summary>
            /// Joins the pending descriptions with single spaces and clears the pending flag;
            /// indices 3 to 4 holding Depth Alarm and Speed Alarm give "Depth Alarm Speed Alarm".
            /// It is called only from ProcessRecord, so events after the last depth packet are not
            /// attached to any record.
            /// </summary>
            void ProcessEvent(DataRecord r)
            {
                _eventFound = false;
                if (_firstEventIndex == _lastEventIndex)
                {
                    r.EventDescriptions = _events[_lastEventIndex].Description;
                }
                else
                {
                    r.EventDescriptions = _events[_firstEventIndex].Description;
                    for (int i = _firstEventIndex + 1; i <= _lastEventIndex; i++)
                    {
                        r.EventDescriptions += " " + _events[i].Description;
                    }
                }
            }

            /// <summary>
            /// Maps the packet code to a type and description. Recognised codes read two big-endian
            /// floats into Value1 and Value2. Others, such as 0x06 or 0x0B, become Unknown Event
            /// and their 8 payload bytes are skipped. Either way exactly one entry is added, which
            /// keeps EventFound's indices aligned.
            /// </summary>
            private int AddEvent(byte eventTypePacket, byte[] buf, int index)
            {
                EventInfo e = new EventInfo()
                {
                    TypeOfEvent = PacketType.Unknown,
                    Description = "Unknown Event",
                    ElapsedTimeFromStart = 0
                };
                switch (eventTypePacket)
                {
                    case 0x0A:
                        e.TypeOfEvent = PacketType.DepthChange;
                        e.Description = "Depth Change";
                        break;

                    case 0x04:
                        e.TypeOfEvent = PacketType.DepthAlarm;
                        e.Description = "Depth Alarm";
                        break;

                    case 0x07:
                        e.TypeOfEvent = PacketType.SpeedAlarm;
                        e.Description = "Speed Alarm";
                        break;

                    case 0x05:
                        e.TypeOfEvent = PacketType.TensionAlarm;
                        e.Description = "Tension Alarm";
                        break;

                    case 0x03:
                        e.TypeOfEvent = PacketType.DepthAlarmChange;
                        e.Description = "Alarm Changed";
                        break;

                    case 0x09:
                        e.TypeOfEvent = PacketType.AnalogCalibration;
                        e.Description = "Calibration Changed";
                        break;

                    case 0x02:
                        e.TypeOfEvent = PacketType.PowerGlitch;
                        e.Description = "Power Glitch";
                        break;
                }
                //
                //
                if (e.TypeOfEvent != PacketType.Unknown)
                {
                    float value1, value2;
                    index = DecodeFloat(buf, index, out value1);
                    index = DecodeFloat(buf, index, out value2);
                    e.Value1 = value1;
                    e.Value2 = value2;
                }
                else
                {
                    index += 8;
                }
                _events.Add(e);
                return index;
            }
            /// <summary>
            /// The 8-byte payload holds a skipped byte, day, month and a year added to 2000, then
            /// another skipped byte, hours, minutes and seconds. DateTime's constructor throws
            /// ArgumentOutOfRangeException for an impossible date, such as month 0.
            /// </summary>
            private int AddTimeEvent(byte[] buf, int index)
            {
                index++;        // skip checksum
                byte day = buf[index++];
                byte month = buf[index++];
                byte year = buf[index++];
                index++;        // skipt checksum
                byte hours = buf[index++];
                byte minutes = buf[index++];
                byte seconds = buf[index++];
                // Adds the latest counter plus the gap between the last two counters; for example,
                // a previous value of 100 and a current value of 120 add 140.
                _elapsedTimeFromStart +=
                    (_elapsedTime + _elapsedTime - _previousElapsedTime);
                int year_20 = 2000 + year;
                EventInfo e = new EventInfo()
                {
                    TimeOfEvent = new DateTime(year_20, month, day,
                        hours, minutes, seconds),
                    TypeOfEvent = PacketType.TimeChange,
                    Description = "Time Change",
                    ElapsedTimeFromStart = _elapsedTimeFromStart
                };
                _timeEvents.Add(e);
                // Back-computes the start time so that the offset lands on the packet's clock
                // time; an offset of 1200 ticks puts it 60 s earlier. The last time change in the
                // file decides the result.
                _startTime = e.TimeOfEvent
                    - new TimeSpan(0, 0, (int)(_elapsedTimeFromStart * 0.05));

                return index;
            }
            /// <summary>
            /// Assumes Process meets time changes in the same order and number as Scan stored them
            /// in _timeEvents.
            /// </summary>
            private void TimeEventFound()
            {
                _currentTimeEventIndex++;
                _elapsedTimeFromStart = _timeEvents[_currentTimeEventIndex].ElapsedTimeFromStart;
            }
            /// <summary>
            /// Keeps the previous counter for AddTimeEvent's gap before reading the new 4-byte
            /// counter.
            /// </summary>
            private int DecodeElapsedTime(byte[] buf, int index)
            {
                _previousElapsedTime = _elapsedTime;
                index = DecodeUInt(buf, index, out _elapsedTime);
                return index;
            }
            /// <summary>
            /// Seven floats (28 bytes) in fixed order: two depths, two speeds, then three aux
            /// readings.
            /// </summary>
            private int DecodeDepthAndAuxValues(byte[] buf, int index)
            {
                index = DecodeFloat(buf, index, out CurrentDepth[0]);
                index = DecodeFloat(buf, index, out CurrentDepth[1]);
                index = DecodeFloat(buf, index, out CurrentSpeed[0]);
                index = DecodeFloat(buf, index, out CurrentSpeed[1]);
                index = DecodeFloat(buf, index, out CurrentAux[0]);
                index = DecodeFloat(buf, index, out CurrentAux[1]);
                index = DecodeFloat(buf, index, out CurrentAux[2]);
                return index;
            }
            /// <summary>
            /// Reads only the three aux floats (12 bytes) into CurrentAux.
            /// </summary>
            public int DecodeAuxValues(byte[] buf, int index)
            {
                index = DecodeFloat(buf, index, out CurrentAux[0]);
                index = DecodeFloat(buf, index, out CurrentAux[1]);
                index = DecodeFloat(buf, index, out CurrentAux[2]);
                return index;
            }
            /// <summary>
            /// Returns index + 4 when four 0x55 bytes start at index; otherwise it returns index
            /// unchanged. Matching stops at the first byte that differs.
            /// </summary>
            private int DecodeBlockHeader(byte[] buf, int index)
            {
                int i = index;
                if ((buf[i++] == 0x55) &&
                    (buf[i++] == 0x55) &&
                    (buf[i++] == 0x55) &&
                    (buf[i++] == 0x55))
                {
                    index = i;
                }
                return index;
            }
            /// <summary>
            /// Fixed 66-byte layout: version, header size, a 42-byte encoder block, a 5-byte aux
            /// block, one spare byte, 12 bytes of alarm depths and 4 unit bytes.
            /// </summary>
            private int DecodeFileHeader(byte[] buf, int index)
            {
                _version = buf[index++];
                _headerFileSize = buf[index++];
                index = DecodeEncoderInfo(buf, index);
                index = DecodeAuxInfo(buf, index);
                byte unused = buf[index++];
                index = DecodeAlarms(buf, index);
                index = DecodeUnits(buf, index);
                return index;
            }
            /// <summary>
            /// Five floats, a direction byte and 21 reserved bytes, 42 bytes in all.
            /// </summary>
            private int DecodeEncoderInfo(byte[] buf, int index)
            {
                index = DecodeFloat(buf, index, out _primaryEncoder.ZeroDepth);
                index = DecodeFloat(buf, index, out _primaryEncoder.WheelCircumference);
                index = DecodeFloat(buf, index, out _primaryEncoder.Pulses);
                index = DecodeFloat(buf, index, out _primaryEncoder.Preset);
                index = DecodeFloat(buf, index, out _primaryEncoder.WearFactor);
                _primaryEncoder.DirectionFlag = buf[index++];
                index += 21;    // Reserve
                return index;
            }
            private int DecodeAuxInfo(byte[] buf, int index)
            {
                index++;        // Reserve
                _analogTypeChn0 = buf[index++];
                _analogTypeChn1 = buf[index++];
                _analogTypeChn2 = buf[index++];
                _tensionType = buf[index++];
                return index;
            }
            private int DecodeAlarms(byte[] buf, int index)
            {
                index = DecodeFloat(buf, index, out _alarms.Depth1);
                index = DecodeFloat(buf, index, out _alarms.Depth2);
                index = DecodeFloat(buf, index, out _alarms.Depth3);
                return index;
            }
            /// <summary>
            /// Steps over four unit bytes; the output units come from the Units given to Setup.
            /// </summary>
            private int DecodeUnits(byte[] buf, int index)
            {
                byte unit = buf[index++];
                unit = buf[index++];
                unit = buf[index++];
                unit = buf[index++];
                return index;
            }
            //
            public int DecodeUInt(byte[] buf, int index, out uint value)
            {
                _word32.Byte3 = buf[index++];
                _word32.Byte2 = buf[index++];
                _word32.Byte1 = buf[index++];
                _word32.Byte0 = buf[index++];
                value = _word32.UInt0;
                return index;
            }
            /// <summary>
            /// Same byte order for IEEE 754 singles; for example, 3F 80 00 00 gives 1.0f.
            /// </summary>
            private int DecodeFloat(byte[] buf, int index, out float value)
            {
                _word32.Byte3 = buf[index++];
                _word32.Byte2 = buf[index++];
                _word32.Byte1 = buf[index++];
                _word32.Byte0 = buf[index++];
                value = _word32.Float0;
                return index;
            }
            //
            //
            private void SetupDepth(InternalChannel channel, Units units)
            {
                channel.Process = ProcessDepth;
                channel.BufferIndex = 0;
                if (units.IsMeters == false)
                {
                    channel.ConversionMultiplier = 3.28084;
                }
                else
                {
                    channel.ConversionMultiplier = 1.0;
                }
            }
            /// <summary>
            /// Starts from the same length factor, then multiplies by 60 for PERHOUR or divides by
            /// 60 for PERSECOND; other speed units leave it as is. For example, feet with PERHOUR
            /// gives 3.28084 × 60 ≈ 196.85.
            /// </summary>
            private void SetupSpeed(InternalChannel channel, Units units)
            {
                channel.Process = ProcessSpeed;
                channel.BufferIndex = 0;
                if (units.IsMeters == false)
                {
                    channel.ConversionMultiplier = 3.28084;
                }
                else
                {
                    channel.ConversionMultiplier = 1.0;
                }

                if (units.Speed == SpeedUnit.PERHOUR)
                {
                    channel.ConversionMultiplier *= 60;
                }
                else if (units.Speed == SpeedUnit.PERSECOND)
                {
                    channel.ConversionMultiplier /= 60;
                }
            }
            /// <summary>
            /// Reads aux slot 0. Units not listed keep factor 1; with daN a raw 5000 becomes 500.
            /// </summary>
            private void SetupTension(InternalChannel channel, Units units)
            {
                channel.Process = ProcessAux;
                channel.BufferIndex = 0;
                channel.ConversionMultiplier = 1;
                switch (units.Tension)
                {
                    case TensionUnit.LBS:
                        channel.ConversionMultiplier = 0.2248089431;
                        break;
                    case TensionUnit.KG:
                        channel.ConversionMultiplier = 0.1019716213;
                        break;
                    case TensionUnit.daN:
                        channel.ConversionMultiplier = 0.1;
                        break;
                    case TensionUnit.kN:
                        channel.ConversionMultiplier = 0.001;
                        break;
                    case TensionUnit.MN:
                        channel.ConversionMultiplier = 0.000001;
                        break;
                }
            }
            /// <summary>
            /// Reads aux slot 1. Absolute units only scale, while gauge units also add a negative
            /// shift based on UnitConverter.ATM_Offset, applied after scaling. KPAG shifts without
            /// scaling. Unlisted units keep factor 1 and no shift.
            /// </summary>
            private void SetupPressure(InternalChannel channel, Units units)
            {
                channel.Process = ProcessAux;
                channel.BufferIndex = 1;
                channel.ConversionMultiplier = 1;
                switch (units.Pressure)
                {
                    case PressureUnit.KPAG:
                        channel.ConversionShift = -UnitConverter.ATM_Offset * 6.8947572932;
                        break;
                    case PressureUnit.PSIA:
                        channel.ConversionMultiplier = 0.1450377377;
                        break;
                    case PressureUnit.PSIG:
                        channel.ConversionMultiplier = 0.1450377377;
                        channel.ConversionShift = -UnitConverter.ATM_Offset;
                        break;
                    case PressureUnit.ATM:
                        channel.ConversionMultiplier = 0.0098692327;
                        break;
                    case PressureUnit.BARA:
                        channel.ConversionMultiplier = 0.01;
                        break;
                    case PressureUnit.BARG:
                        channel.ConversionMultiplier = 0.01;
                        channel.ConversionShift = -UnitConverter.ATM_Offset * 0.068947572932;
                        break;
                    case PressureUnit.MPAA:
                        channel.ConversionMultiplier = 0.001;
                        break;
                    case PressureUnit.MPAG:
                        channel.ConversionMultiplier = 0.001;
                        channel.ConversionShift = -UnitConverter.ATM_Offset * 0.0068947572932;
                        break;
                    case PressureUnit.KGFCM2:
                        channel.ConversionMultiplier = 0.0101971621;
                        break;
                }
            }
            /// <summary>
            /// Reads aux slot 2. Only DEGF changes the mapping, to × 1.8 + 32, so a raw 0 gives 32;
            /// every other unit passes the raw value.
            /// </summary>
            private void SetupTemperature(InternalChannel channel, Units units)
            {
                channel.Process = ProcessAux;
                channel.BufferIndex = 2;
                channel.ConversionMultiplier = 1;
                if (units.Temperature == TemperatureUnit.DEGF)
                {
                    channel.ConversionMultiplier = 1.8;
                    channel.ConversionShift = 32;
                }
            }
            /// <summary>
            /// Only the five types Pmr can read have a setup. Others return null, and Setup then
            /// leaves their Process delegate unset.
            /// </summary>
            private Action<InternalChannel, Units> GetSetupByType(UnitType type)
            {
                Action<InternalChannel, Units> f = null;
                switch (type)
                {
                    case UnitType.Depth:
                        f = SetupDepth;
                        break;
                    case UnitType.Speed:
                        f = SetupSpeed;
                        break;
                    case UnitType.Tension:
                        f = SetupTension;
                        break;
                    case UnitType.Pressure:
                        f = SetupPressure;
                        break;
                    case UnitType.Temperature:
                        f = SetupTemperature;
                        break;
                }
                return f;
            }
        }
        #endregion

        #region LittleEndian
        /// <summary>
        /// Reads bytes least-significant first into the unions, the opposite order to Pmr's
        /// decoders; on a little-endian host, 00 00 80 3F gives 1.0f. Each method returns the index
        /// just past the bytes it consumed and shares the scratch unions between calls.
        /// </summary>
        private class LittleEndian
        {
            private LongDoubleUnion _word64;
            private IntegerFloatUnion _word32;

            public int DecodeFloat(byte[] buf, int index, out float value)
            {
                _word32.Byte0 = buf[index++];
                _word32.Byte1 = buf[index++];
                _word32.Byte2 = buf[index++];
                _word32.Byte3 = buf[index++];
                value = _word32.Float0;
                return index;
            }
            public int DecodeUInt(byte[] buf, int index, out uint value)
            {
                _word32.Byte0 = buf[index++];
                _word32.Byte1 = buf[index++];
                _word32.Byte2 = buf[index++];
                _word32.Byte3 = buf[index++];
                value = _word32.UInt0;
                return index;
            }
            /// <summary>
            /// Eight bytes into the 64-bit union, read as an unsigned integer.
            /// </summary>
            public int DecodeULong(byte[] buf, int index, out ulong value)
            {
                _word64.Byte0 = buf[index++];
                _word64.Byte1 = buf[index++];
                _word64.Byte2 = buf[index++];
                _word64.Byte3 = buf[index++];
                _word64.Byte4 = buf[index++];
                _word64.Byte5 = buf[index++];
                _word64.Byte6 = buf[index++];
                _word64.Byte7 = buf[index++];
                value = _word64.ULong0;
                return index;
            }
            public int DecodeDouble(byte[] buf, int index, out double value)
            {
                _word64.Byte0 = buf[index++];
                _word64.Byte1 = buf[index++];
                _word64.Byte2 = buf[index++];
                _word64.Byte3 = buf[index++];
                _word64.Byte4 = buf[index++];
                _word64.Byte5 = buf[index++];
                _word64.Byte6 = buf[index++];
                _word64.Byte7 = buf[index++];
                value = _word64.Double0;
                return index;
            }
            /// <summary>
            /// Decodes a 4-byte single and widens it to double.
            /// </summary>
            public int DecodeFloat(byte[] buf, int index, out double value)
            {
                _word32.Byte0 = buf[index++];
                _word32.Byte1 = buf[index++];
                _word32.Byte2 = buf[index++];
                _word32.Byte3 = buf[index++];
                value = _word32.Float0;
                return index;
            }
        }

        #endregion
    }
}
