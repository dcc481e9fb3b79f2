/*
 * Reads a fixed-packet, little-endian recording format. Scan checks the first 16 bytes, looks the
 * file ID up in the packet-size table and, when the ID is known, builds a reader through Setup.
 * Setup picks the layout method for that file ID, which gives each channel a decoder, a byte width
 * and an offset inside the packet, and then applies unit factors; channels the layout rejects are
 * dropped. Process reads the stream one packet at a time into a single shared buffer and calls
 * each channel's delegate to decode its value from that buffer. Each full packet yields one
 * DataRecord, timed from the first packet's FILETIME.
 */
using SharedLibs.Conversions;
using System;
using System.Collections.Generic;
using System.IO;

namespace Mercury.Lib.HighLevel.Conversion
{
    public partial class LineWise
    {
        #region Original LineWise Box

        /// <summary>
        /// Reader for fixed-size little-endian packets. The first packet starts with a file ID, a
        /// packet ID and a FILETIME; that file ID selects the packet size and the field offsets.
        /// </summary>
        private class OriginalLineWiseBox : IInfo
        {
            /// <summary>
            /// One decoder shared by every channel; its union fields are scratch space overwritten
            /// on each decode call.
            /// </summary>
            private LittleEndian _littleEndian = new LittleEndian();
            /// <summary>
            /// Replaced in Setup by the first packet's FILETIME; ChangeStartTime can override it
            /// afterwards.
            /// </summary>
            private DateTime _startTime = DateTime.Now;

            private InternalChannel[] _internalChannels;

            /// <summary>
            /// Sized to the packet size in Setup. Process fills it and the channel delegates read
            /// from it, so a delegate only ever sees the packet most recently read.
            /// </summary>
            private byte[] _currentPacket;
            private uint _fileID;
            private uint _initialPacketID;
            /// <summary>
            /// FILETIME taken from file bytes 8..15, which is the time field of the first packet;
            /// every record's elapsed time is measured from it.
            /// </summary>
            private ulong _initialPacketTime;
            private ulong _time;
            private uint _id;
            /// <summary>
            /// Counts packets handed to the callback and is divided by _numberOfPackets to give
            /// Progress.
            /// </summary>
            private long _packetNumber;
            private long _numberOfPackets;
            /// <summary>
            /// Data reads start 4 bytes in, after the file ID, so each packet begins with its ID
            /// and time.
            /// </summary>
            private long _startOfDataPackets = 4;
            private int _packetSize;

            public string Description
            {
                get { return "LINEWISE_LWR_DATA"; }
            }
            public bool IsEvents { get { return false; } }
            public DateTime StartTime { get { return _startTime; } }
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
            /// Called by Scan after the file ID has been found in the packet-size table, so
            /// packetSize is positive and the layout lookup below succeeds.
            /// </summary>
            public void Setup(uint fileID,
                long numberOfPackets, int packetSize,
                uint packetID, ulong packetTime,
                Units units, List<Channel> channels)
            {
                _fileID = fileID;
                _initialPacketID = packetID;
                _initialPacketTime = packetTime;
                _packetSize = packetSize;

                _internalChannels = null;
                // Allocated once here and reused for every packet that Process reads.
                _currentPacket = new byte[_packetSize];

                // The first packet time is a Windows FILETIME and is converted to local time.
                _startTime = DateTime.FromFileTime((Int64)_initialPacketTime);
                _packetNumber = 0;
                _numberOfPackets = numberOfPackets;

                // Caller channels that the file ID cannot place are dropped. When none remain, the
                // default set is built from the channels this file ID supports.
                Func<InternalChannel, bool> setupByFileID = GetSetupByFileID(fileID);
                // Both tables list the same six file IDs, so when Setup is reached through Scan
                // this delegate is never null.
                if (setupByFileID != null)
                {
                    if (channels != null && channels.Count > 0)
                    {
                        Action<InternalChannel, Units> unitSetup;
                        List<InternalChannel> _temp = new List<InternalChannel>();
                        foreach (Channel c in channels)
                        {
                            // The copy keeps the caller's ID, and the layout methods use it to
                            // pick a slot; for example, a depth channel with ID 1 reads from
                            // offset 20.
                            InternalChannel intChannel = new InternalChannel(c);
                            // The layout method sets Process, DataLength and BufferIndex and
                            // returns false for a type this file ID does not record; such channels
                            // are left out.
                            if (setupByFileID(intChannel))
                            {
                                _temp.Add(intChannel);
                                if (_unitSetupByType.TryGetValue(intChannel.Type, out unitSetup))
                                {
                                    if (unitSetup != null)
                                    { unitSetup(intChannel, units); }
                                }
                            }
                        }
                        // If every caller channel was rejected, _internalChannels stays null and
                        // the default set below is built instead.
                        if (_temp.Count > 0)
                        { _internalChannels = _temp.ToArray(); }
                    }

                    if (_internalChannels == null)
                    {
                        List<InternalChannel> _channels = new List<InternalChannel>();
                        InternalChannel _channel;
                        //                   
                        _channel = new InternalChannel(UnitType.Depth, Channel.ChannelNames[UnitType.Depth]);
                        if (setupByFileID(_channel))
                        {
                            SetupDepthUnit(_channel, units);
                            _channels.Add(_channel);
                        }
                        //                   
                        _channel = new InternalChannel(UnitType.Speed, Channel.ChannelNames[UnitType.Speed]);
                        if (setupByFileID(_channel))
                        {
                            SetupSpeedUnit(_channel, units);
                            _channels.Add(_channel);
                        }
                        //                   
                        _channel = new InternalChannel(UnitType.Tension, Channel.ChannelNames[UnitType.Tension]);
                        if (setupByFileID(_channel))
                        {
                            SetupTensionUnit(_channel, units);
                            _channels.Add(_channel);
                        }
                        //                   
                        _channel = new InternalChannel(UnitType.Pressure, Channel.ChannelNames[UnitType.Pressure]);
                        if (setupByFileID(_channel))
                        {
                            SetupPressureUnit(_channel, units);
                            _channels.Add(_channel);
                        }
                        //                   
                        _channel = new InternalChannel(UnitType.Temperature, Channel.ChannelNames[UnitType.Temperature]);
                        if (setupByFileID(_channel))
                        {
                            SetupTemperatureUnit(_channel, units);
                            _channels.Add(_channel);
                        }
                        //
                        if (_channels.Count > 0)
                        { _internalChannels = _channels.ToArray(); }
                    }
                }
            }

            /// <summary>
            /// Returns null for unknown IDs, which leaves _internalChannels null so Process does
            /// nothing.
            /// </summary>
            private Func<InternalChannel, bool> GetSetupByFileID(ulong fileID)
            {
                // Takes a ulong, so the uint file ID read in Scan widens without change before the
                // comparison.
                Func<InternalChannel, bool> setupByFileID = null;
                switch (fileID)
                {
                    case 0x324E574C:
                        setupByFileID = Setup324E574C;
                        break;
                    case 0x334E574C:
                        setupByFileID = Setup334E574C;
                        break;
                    case 0x434E574C:
                        setupByFileID = Setup434E574C;
                        break;
                    case 0x444E574C:
                        setupByFileID = Setup444E574C;
                        break;
                    case 0x484E574C:
                        setupByFileID = Setup484E574C;
                        break;
                    case 0x456E5545:
                        setupByFileID = Setup456E5545;
                        break;
                }
                return setupByFileID;
            }

            /// <summary>
            /// Returns null when the stream is null, shorter than 16 bytes, or starts with an
            /// unknown file ID; otherwise returns a reader that is ready for Process.
            /// </summary>
            public static OriginalLineWiseBox Scan(Stream inputStream, Units units, List<Channel> channels)
            {
                OriginalLineWiseBox lwb = null;
                if (inputStream != null)
                {
                    inputStream.Seek(0, SeekOrigin.Begin);
                    long fileSize = inputStream.Length;


                    byte[] buf = new byte[16];
                    // The 16 bytes are the 4-byte file ID followed by the first packet's 4-byte ID
                    // and 8-byte time.
                    if (inputStream.Read(buf, 0, buf.Length) == 16)
                    {
                        // BitConverter uses the host byte order, which matches the little-endian
                        // fields on little-endian machines.
                        uint fileID = BitConverter.ToUInt32(buf, 0);
                        uint initialPacketID = BitConverter.ToUInt32(buf, 4);
                        UInt64 initialPacketTime = BitConverter.ToUInt64(buf, 8);
                        int packetSize;
                        // Only file IDs present in the size table are accepted; any other ID means
                        // this reader does not recognise the stream.
                        if (_packetSizeByFileID.TryGetValue(fileID, out packetSize))
                        {
                            // Guards the division below. For example, a 1,050-byte file with
                            // 100-byte packets counts 10 packets.
                            if (packetSize > 0)
                            {
                                // Integer division, so a trailing partial packet is not counted.
                                long numberOfPackets = fileSize / packetSize;
                                lwb = new OriginalLineWiseBox();
                                lwb.Setup(fileID,
                                    numberOfPackets, packetSize,
                                    initialPacketID, initialPacketTime,
                                    units, channels);
                            }
                        }
                    }
                }
                return lwb;
            }


            /// <summary>
            /// Needs Setup to have produced at least one channel; otherwise it returns without
            /// calling the callback.
            /// </summary>
            public void Process(Stream inputStream, Action<DataRecord> processCallback)
            {
                if (inputStream != null && processCallback != null && _internalChannels != null)
                {
                    // The first packet read is the one whose ID and time Scan already read, so the
                    // first record has an elapsed time of 0.
                    inputStream.Seek(_startOfDataPackets, SeekOrigin.Begin);
                    // Stops at the first short read, so a trailing partial packet is never
                    // processed.
                    while (inputStream.Read(_currentPacket, 0, _currentPacket.Length) == _packetSize)
                    {
                        // Inside a packet, bytes 0..3 are the packet ID and bytes 4..11 are the
                        // time; channel data starts at offset 12.
                        int Index = _littleEndian.DecodeUInt(_currentPacket, 0, out _id);
                        Index = _littleEndian.DecodeULong(_currentPacket, Index, out _time);
                        // time in 100 ns since 1 Jan 1601 in UTC
                        // 100-nanosecond intervals (they're often called ticks); an interval of 10000000 ticks is equal
                        double elapsedTime = (_time - _initialPacketTime) / 10000000.0;

                        // A packet time 25,000,000 ticks after the first gives an elapsed time of
                        // 2.5 seconds.
                        DataRecord dataRecord = new DataRecord(_startTime, elapsedTime, _internalChannels.Length);
                        for (int i = 0; i < dataRecord.Values.Length; i++)
                        {
                            // Every channel kept by Setup had Process assigned by its layout
                            // method, so each delegate has a target.
                            dataRecord.Values[i] = _internalChannels[i].Process(_internalChannels[i]);
                        }
                        // The first record gets Progress 1/_numberOfPackets; with 10 packets that
                        // is 0.1.
                        _packetNumber++;
                        // Progress can pass 1 slightly, because reads start 4 bytes in while the
                        // count is based on the whole file size.
                        dataRecord.Progress = (float)_packetNumber / (float)_numberOfPackets;
                        processCallback(dataRecord);
                    }
                }
            }

            /// <summary>
            /// Decodes 4 bytes at the channel offset and applies the linear conversion. With the
            /// DEGF setup, 25 becomes 25 * 1.8 + 32 = 77.
            /// </summary>
            private double ProcessFloat(InternalChannel chn)
            {
                float value;
                _littleEndian.DecodeFloat(_currentPacket, chn.BufferIndex, out value);
                return value * chn.ConversionMultiplier + chn.ConversionShift;
            }
            /// <summary>
            /// Same as ProcessFloat but reads an 8-byte double.
            /// </summary>
            private double ProcessDouble(InternalChannel chn)
            {
                double value;
                _littleEndian.DecodeDouble(_currentPacket, chn.BufferIndex, out value);
                return value * chn.ConversionMultiplier + chn.ConversionShift;
            }

            /// <summary>
            /// The layout fills the 100-byte packet: depth doubles at 12 and 20, speed float at 28,
            /// tension double at 32, pressure double at 40, temperature float at 48, then voltage
            /// floats and frequency doubles.
            /// </summary>
            private bool Setup324E574C(InternalChannel chn)
            {
                bool result = true;
                switch (chn.Type)
                {
                    // Depth IDs 0 and 1 fit in bytes 12..27; ID 2 would reach the speed field at
                    // 28.
                    case UnitType.Depth:
                        chn.Process = ProcessDouble;
                        chn.DataLength = 8;
                        // Channel ID selects consecutive 8-byte depth slots: ID 1 reads from
                        // offset 20.
                        chn.BufferIndex = 12 + (chn.ID * chn.DataLength);
                        break;
                    case UnitType.Speed:
                        chn.Process = ProcessFloat;
                        chn.DataLength = 4;
                        chn.BufferIndex = 28;
                        break;
                    case UnitType.Tension:
                        chn.Process = ProcessDouble;
                        chn.DataLength = 8;
                        chn.BufferIndex = 32;
                        break;
                    case UnitType.Pressure:
                        chn.Process = ProcessDouble;
                        chn.DataLength = 8;
                        chn.BufferIndex = 40;
                        break;
                    case UnitType.Temperature:
                        chn.Process = ProcessFloat;
                        chn.DataLength = 4;
                        chn.BufferIndex = 48;
                        break;
                    // Voltage IDs 0 to 3 take bytes 52..67, ending where the frequency slots
                    // begin.
                    case UnitType.Voltage:
                        chn.Process = ProcessFloat;
                        chn.DataLength = 4;
                        chn.BufferIndex = 52 + (chn.ID * chn.DataLength);
                        break;
                    // Frequency IDs 0 to 3 take bytes 68..99; ID 3 ends exactly at the 100-byte
                    // packet size.
                    case UnitType.Frequency:
                        chn.Process = ProcessDouble;
                        chn.DataLength = 8;
                        chn.BufferIndex = 68 + (chn.ID * chn.DataLength);
                        break;
                    default:
                        result = false;
                        break;
                }
                return result;
            }
            //
            //
            //
            private bool Setup334E574C(InternalChannel chn)
            {
                bool result = true;
                switch (chn.Type)
                {
                    case UnitType.Depth:
                        chn.Process = ProcessDouble;
                        chn.DataLength = 8;
                        chn.BufferIndex = 12 + (chn.ID * chn.DataLength);
                        break;
                    case UnitType.Speed:
                        chn.Process = ProcessFloat;
                        chn.DataLength = 4;
                        chn.BufferIndex = 28;
                        break;
                    case UnitType.Tension:
                        chn.Process = ProcessDouble;
                        chn.DataLength = 8;
                        chn.BufferIndex = 32;
                        break;
                    case UnitType.Pressure:
                        chn.Process = ProcessDouble;
                        chn.DataLength = 8;
                        chn.BufferIndex = 40;
                        // Pressure ID 1 is placed after the frequency block instead of following
                        // ID 0, so any other ID keeps offset 40.
                        if (chn.ID == 1)
                        { chn.BufferIndex = 100; }
                        break;
                    case UnitType.Temperature:
                        chn.Process = ProcessFloat;
                        chn.DataLength = 4;
                        chn.BufferIndex = 48;
                        break;
                    case UnitType.Voltage:
                        chn.Process = ProcessFloat;
                        chn.DataLength = 4;
                        chn.BufferIndex = 52 + (chn.ID * chn.DataLength);
                        break;
                    case UnitType.Frequency:
                        chn.Process = ProcessDouble;
                        chn.DataLength = 8;
                        chn.BufferIndex = 68 + (chn.ID * chn.DataLength);
                        break;
                    default:
                        result = false;
                        break;
                }
                return result;
            }
            //
            //
            //
            private bool Setup434E574C(InternalChannel chn)
            {
                bool result = true;
                switch (chn.Type)
                {
                    case UnitType.Depth:
                        chn.Process = ProcessDouble;
                        chn.DataLength = 8;
                        chn.BufferIndex = 12 + (chn.ID * chn.DataLength);
                        break;
                    case UnitType.Speed:
                        chn.Process = ProcessFloat;
                        chn.DataLength = 4;
                        chn.BufferIndex = 28;
                        break;
                    case UnitType.Tension:
                        chn.Process = ProcessDouble;
                        chn.DataLength = 8;
                        chn.BufferIndex = 32;
                        break;
                    case UnitType.Pressure:
                        chn.Process = ProcessDouble;
                        chn.DataLength = 8;
                        chn.BufferIndex = 40;
                        if (chn.ID == 1)
                        { chn.BufferIndex = 100; }
                        break;
                    case UnitType.Temperature:
                        chn.Process = ProcessFloat;
                        chn.DataLength = 4;
                        chn.BufferIndex = 48;
                        break;
                    case UnitType.Voltage:
                        chn.Process = ProcessFloat;
                        chn.DataLength = 4;
                        chn.BufferIndex = 52 + (chn.ID * chn.DataLength);
                        break;
                    case UnitType.Frequency:
                        chn.Process = ProcessDouble;
                        chn.DataLength = 8;
                        chn.BufferIndex = 68 + (chn.ID * chn.DataLength);
                        break;
                    case UnitType.Diameter:
                        chn.Process = ProcessFloat;
                        chn.DataLength = 4;
                        chn.BufferIndex = 108;
                        break;
                    default:
                        result = false;
                        break;
                }
                return result;
            }
            //
            //
            //
            private bool Setup444E574C(InternalChannel chn)
            {
                bool result = true;
                // In this layout every field is a 4-byte float, so Process and DataLength are set
                // before the type switch.
                chn.Process = ProcessFloat;
                chn.DataLength = 4;
                switch (chn.Type)
                {
                    case UnitType.Depth:
                        chn.BufferIndex = 12 + (chn.ID * chn.DataLength);
                        break;
                    case UnitType.Speed:
                        chn.BufferIndex = 20;
                        break;
                    case UnitType.Tension:
                        chn.BufferIndex = 24;
                        break;
                    case UnitType.Pressure:
                        chn.BufferIndex = 28 + (chn.ID * chn.DataLength);
                        break;
                    case UnitType.Temperature:
                        chn.BufferIndex = 36 + (chn.ID * chn.DataLength);
                        break;
                    // Flow rate and volume each have a single slot, so the channel ID is ignored
                    // for them.
                    case UnitType.FlowRate:
                        chn.BufferIndex = 44;
                        break;
                    case UnitType.Volume:
                        chn.BufferIndex = 48;
                        break;
                    default:
                        result = false;
                        break;
                }
                return result;
            }
            //
            //
            //
            private bool Setup484E574C(InternalChannel chn)
            {
                bool result = true;
                chn.Process = ProcessFloat;
                chn.DataLength = 4;
                switch (chn.Type)
                {
                    case UnitType.Depth:
                        chn.BufferIndex = 12 + (chn.ID * chn.DataLength);
                        break;
                    case UnitType.Speed:
                        chn.BufferIndex = 20;
                        break;
                    case UnitType.Tension:
                        chn.BufferIndex = 24;
                        break;
                    case UnitType.Pressure:
                        chn.BufferIndex = 28 + (chn.ID * chn.DataLength);
                        break;
                    // Diameter at 36..39 closes the 40-byte packet.
                    case UnitType.Diameter:
                        chn.BufferIndex = 36;
                        break;
                    default:
                        result = false;
                        break;
                }
                return result;
            }
            //
            //
            //
            //
            //
            private bool Setup456E5545(InternalChannel chn)
            {
                bool result = true;
                chn.Process = ProcessFloat;
                chn.DataLength = 4;
                switch (chn.Type)
                {
                    case UnitType.FlowRate:
                        chn.BufferIndex = 12 + (chn.ID * chn.DataLength);
                        break;
                    case UnitType.Volume:
                        chn.BufferIndex = 20 + (chn.ID * chn.DataLength);
                        break;
                    case UnitType.Pressure:
                        chn.BufferIndex = 28 + (chn.ID * chn.DataLength);
                        break;
                    case UnitType.Temperature:
                        chn.BufferIndex = 36 + (chn.ID * chn.DataLength);
                        break;
                    default:
                        result = false;
                        break;
                }
                return result;
            }
            /// <summary>
            /// Only the multiplier is set here; ConversionShift keeps its default of 0.
            /// </summary>
            private static void SetupDepthUnit(InternalChannel channel, Units units)
            {
                if (units.IsMeters == false)
                {
                    // Meters to feet: 10 m becomes 32.8084 ft.
                    channel.ConversionMultiplier = 3.28084;
                }
                else
                {
                    channel.ConversionMultiplier = 1.0;
                }
            }
            /// <summary>
            /// Factors combine: with feet and per-hour speed, 10 per minute becomes 10 * 3.28084 *
            /// 60 = 1968.504.
            /// </summary>
            private static void SetupSpeedUnit(InternalChannel channel, Units units)
            {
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
            private static void SetupTensionUnit(InternalChannel channel, Units units)
            {
                // The recorded tension is treated as pounds; the factors convert to the chosen
                // unit, for example 100 lb * 0.45359237 = 45.359237 kg.
                channel.ConversionMultiplier = 1;
                // LBS and any unit without a case keep the multiplier at 1.
                switch (units.Tension)
                {
                    case TensionUnit.N:
                        channel.ConversionMultiplier = 4.4482216153;
                        break;
                    case TensionUnit.KG:
                        channel.ConversionMultiplier = 0.45359237;
                        break;
                    case TensionUnit.daN:
                        channel.ConversionMultiplier = 0.44482216153;
                        break;
                    case TensionUnit.kN:
                        channel.ConversionMultiplier = 0.0044482216153;
                        break;
                    case TensionUnit.MN:
                        channel.ConversionMultiplier = 0.0000044482216153;
                        break;
                }
            }
            private static void SetupPressureUnit(InternalChannel channel, Units units)
            {
                // The recorded pressure is treated as psi, so PSIA keeps the value unchanged: 100
                // psi * 6.8947572932 = 689.47572932 kPa.
                channel.ConversionMultiplier = 1;
                switch (units.Pressure)
                {
                    case PressureUnit.KPAA:
                        channel.ConversionMultiplier = 6.8947572932;
                        break;
                    // The shift is scaled by the same factor as the multiplier, so the result is
                    // (value - ATM_Offset) * 6.8947572932: the gauge reading in kPa.
                    case PressureUnit.KPAG:
                        channel.ConversionMultiplier = 6.8947572932;
                        channel.ConversionShift = -UnitConverter.ATM_Offset * 6.8947572932;
                        break;
                    // No scaling is needed for psi, so gauge pressure is the recorded value minus
                    // the atmospheric offset.
                    case PressureUnit.PSIG:
                        channel.ConversionShift = -UnitConverter.ATM_Offset;
                        break;
                    case PressureUnit.ATM:
                        channel.ConversionMultiplier = 0.0680459639;
                        break;
                    case PressureUnit.BARA:
                        channel.ConversionMultiplier = 0.068947572932;
                        break;
                    case PressureUnit.BARG:
                        channel.ConversionMultiplier = 0.068947572932;
                        channel.ConversionShift = -UnitConverter.ATM_Offset * 0.068947572932;
                        break;
                    case PressureUnit.MPAA:
                        channel.ConversionMultiplier = 0.0068947572932;
                        break;
                    case PressureUnit.MPAG:
                        channel.ConversionMultiplier = 0.0068947572932;
                        channel.ConversionShift = -UnitConverter.ATM_Offset * 0.0068947572932;
                        break;
                    case PressureUnit.KGFCM2:
                        channel.ConversionMultiplier = 0.070306958;
                        break;
                }
            }
            /// <summary>
            /// The recorded temperature is treated as Celsius; every other unit passes it through
            /// unchanged.
            /// </summary>
            private static void SetupTemperatureUnit(InternalChannel channel, Units units)
            {
                channel.ConversionMultiplier = 1;
                if (units.Temperature == TemperatureUnit.DEGF)
                {
                    channel.ConversionMultiplier = 1.8;
                    channel.ConversionShift = 32;
                }
            }

            /// <summary>
            /// Unit setup for caller-chosen channels. Types without an entry are decoded with a
            /// multiplier of 1 and no shift.
            /// </summary>
            private static Dictionary<UnitType, Action<InternalChannel, Units>> _unitSetupByType =
                new Dictionary<UnitType, Action<InternalChannel, Units>>
                {
                    { UnitType.Depth, SetupDepthUnit },
                    { UnitType.Speed, SetupSpeedUnit },
                    { UnitType.Tension, SetupTensionUnit },
                    { UnitType.Pressure, SetupPressureUnit },
                    { UnitType.Temperature, SetupTemperatureUnit }
                };
            /// <summary>
            /// Packet size in bytes for each file ID; the field offsets in the matching Setup
            /// methods must fall inside it.
            /// </summary>
            private static Dictionary<ulong, int> _packetSizeByFileID =
                new Dictionary<ulong, int>
                {
                    { 0x324E574C, 0x64 },
                    { 0x334E574C, 0x6C },
                    { 0x434E574C, 0x70 },
                    { 0x444E574C, 0x34 },
                    { 0x484E574C, 0x28 },
                    { 0x456E5545, 0x2C }
                };

        }
        #endregion
    }
}
