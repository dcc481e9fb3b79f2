/*
 * Maps a tool's ID byte and sub-ID byte to hardware facts: memory layout constants, feature flags,
 * samples per memory sector, total sample capacity and a display name. Every method is static and
 * keeps no state. Each one looks the pair up in hard-coded switch or condition tables and returns
 * a default (false, a fallback count or an empty name) for pairs it does not list. SampleCapacity
 * builds on SamplesPerSector and UsesIFlash, and GetFriendlyCapacity formats its result for
 * display. The ushort name overload splits a packed ID into the two bytes. Adding a tool means
 * updating each table that should know about it.
 */
using System.Globalization;
using System;

namespace Mercury.Lib.HighLevel.Tool
{
    public class ToolCharacteristics
    {
        /// <summary>
        /// The tool information area: TI_SerialNumberAddress (a 64-byte block boundary with a zero
        /// low byte, below 0x10000) up to TI_MemoryUsed, 40 blocks of 64 bytes.
        /// </summary>
        public const int TI_SerialNumberAddress = 0x8000;
        /// <summary>
        /// Ends 40 × 64 = 2560 bytes past the serial number address, so with 0x8000 the end is
        /// 0x8A00.
        /// </summary>
        public const int TI_MemoryUsed = TI_SerialNumberAddress + 40 * 64;

        /// <summary>
        /// FRAM (16-bit) addresses: the serial number sits 2560 bytes after the user data start,
        /// where the monitoring tool's information block is copied from.
        /// </summary>
        public const int FRAM_SerialNumberAddress = TI_SerialNumberAddress;
        /// <summary>
        /// With the serial number at 0x8000, user data starts at 0x8000 − 2560 = 0x7600, so the
        /// span before the serial number matches the size of the tool information area that follows
        /// it.
        /// </summary>
        public const int FRAM_UserDataStartAddress = FRAM_SerialNumberAddress - 2560;

        /// <summary>
        /// Returns true for tool 0x43 with sub-ID 0xFD or 0xFE, for tool 0x1C with any sub-ID, and
        /// for tool 0x12 with sub-ID 0x0E or 0x11. Because &amp;&amp; binds tighter than ||, each
        /// sub-ID test stays tied to its own tool ID. SampleCapacity uses the result to decide
        /// whether one sector per memory is withheld.
        /// </summary>
        public static bool UsesIFlash(byte toolID, byte subToolID)
        {
            if (toolID == 0x43 && (subToolID == 0xFD || subToolID == 0xFE) ||
                toolID == 0x1C ||
                (toolID == 0x12 && (subToolID == 0x0E || subToolID == 0x11)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Each case lists the sub-IDs that qualify for that tool, and a case that breaks out falls
        /// through to the final false. Tools 0x1C, 0xC3, 0xC4 and 0xC5 answer true for any sub-ID,
        /// and any tool not listed answers false.
        /// </summary>
        public static bool Uses4ByteAddressing(byte toolID, byte subToolID)
        {            
            switch(toolID)
            {
                case 0x04:
                    if (subToolID == 0x03)
                        return true;
                    break;
                case 0x05:
                    if (subToolID == 0x01 || subToolID == 0x02)
                        return true;
                    break;
                case 0x07:
                    if (subToolID == 0x02 || subToolID == 0x03 || subToolID == 0x04)
                        return true;
                    break;
                case 0x0C:
                    if (subToolID == 0x02 || subToolID == 0x03)
                        return true;
                    break;
                // Sub-ID 0x04 and 0x08 through 0x12, except 0x0A, return true; 0x00–0x03 and
                // 0x05–0x07 do not.
                case 0x12:
                    if (subToolID == 0x04 || subToolID == 0x08 || subToolID == 0x09 || subToolID == 0x0B ||
                        subToolID == 0x0C || subToolID == 0x0D || subToolID == 0x0E || subToolID == 0x0F  ||
                        subToolID == 0x10 || subToolID == 0x11 || subToolID == 0x12)
                       return true;
                    break;
                case 0x1C:
                    return true;
                case 0x43:
                    if (subToolID == 0x02 || subToolID == 0x04 || subToolID == 0x05 || subToolID == 0xFD || subToolID == 0xFE)
                        return true;
                    break;
                case 0xC2:
                    if (subToolID == 0x02 || subToolID == 0x03)
                        return true;
                    break;
                case 0xC3:
                case 0xC4:
                case 0xC5:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Nearly the same table as Uses4ByteAddressing, with three differences. Tools 0x04 and
        /// 0x07 and sub-ID 0x04 of tool 0x12 are absent here. Tool 0xC2 answers true for any sub-ID
        /// instead of only 0x02 and 0x03.
        /// </summary>
        public static bool Supports64KRead(byte toolID, byte subToolID)
        {
            switch (toolID)
            {
                case 0x05:
                    if (subToolID == 0x01 || subToolID == 0x02)
                        return true;
                    break;
                case 0x0C:
                    if (subToolID == 0x02 || subToolID == 0x03)
                        return true;
                    break;
                case 0x12:
                    if (subToolID == 0x08 || subToolID == 0x09 || subToolID == 0x0B || subToolID == 0x0C ||
                        subToolID == 0x0D || subToolID == 0x0E || subToolID == 0x0F || subToolID == 0x10 ||
                        subToolID == 0x11 || subToolID == 0x12)
                        return true;
                    break;
                case 0x1C:
                    return true;
                case 0x43:
                    if (subToolID == 0x02 || subToolID == 0x04 || subToolID == 0x05 || subToolID == 0xFD ||
                        subToolID == 0xFE)
                        return true;
                    break;
                case 0xC2:
                case 0xC3:
                case 0xC4:
                case 0xC5:
                    return true;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Only tool 0x04 with sub-ID 0x01 depends on firmware: it needs a year above 0x13, or year
        /// 0x13 with week 0x09 or later. For example, year 0x13 week 0x08 gives false and year 0x14
        /// week 0x01 gives true. Tools 0x43, 0x16 and 0x1C qualify for any sub-ID. Tool 0x12
        /// qualifies except for sub-IDs 0x05–0x07, and tool 0x15 except for sub-ID 0x02.
        /// </summary>
        public static bool SupportsTAT(byte toolID, byte subToolID, byte firmwareYear, byte firmwareWeek)
        {
            if (toolID == 0x43 ||
                (toolID == 0x12 && subToolID != 0x05 && subToolID != 0x06 && subToolID != 0x07) ||
                (toolID == 0x15 && subToolID != 0x02) ||
                toolID == 0x16 || toolID == 0x1C ||
                (toolID == 0x04 && subToolID == 0x02) ||
                (toolID == 0x04 && subToolID == 0x01 && (firmwareYear > 0x13 || (firmwareYear == 0x13 && firmwareWeek >= 0x09))))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Tools 0x12, 0x15 and 0x16 qualify for any sub-ID. Tool 0x43 qualifies except for sub-IDs
        /// 0xFD and 0xFE, the two that UsesIFlash accepts for it. Tool 0x04 needs sub-ID 0x01–0x03,
        /// and tool 0x05 needs 0x01 or 0x02.
        /// </summary>
        public static bool SupportsRedundantMemory(byte toolID, byte subToolID)
        {
            if (toolID == 0x12 || toolID == 0x15 || toolID == 0x16 ||
                (toolID == 0x43 && subToolID != 0xFE && subToolID != 0xFD) ||
                (toolID == 0x04 && (subToolID == 0x01 || subToolID == 0x02 || subToolID == 0x03)) ||
                (toolID == 0x05 && (subToolID == 0x01 || subToolID == 0x02)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }        

        /// <summary>
        /// Firmware matters only for tool 0x07 with sub-ID 0x02 or 0x03. With these decimal
        /// literals, year 16 needs week 27 or later and any year from 17 on qualifies, so year 16
        /// week 26 gives false. Every other listed tool qualifies for any sub-ID and any firmware.
        /// </summary>
        public static bool SupportsFormat(byte toolID, byte subToolID, byte firmwareYear, byte firmwareWeek)
        {
            if (toolID == 0x03 || toolID == 0x04 || toolID == 0x05 || toolID == 0x0A || toolID == 0x15 || toolID == 0x1C || toolID == 0x12
                || toolID == 0x40 || toolID == 0x42 || toolID == 0x43 || toolID == 0x14 || toolID == 0x16 ||
                toolID == 0x83 || (toolID == 0x07 && (subToolID == 0x02 || subToolID == 0x03) && ((firmwareWeek >= 27 && firmwareYear >= 16) || firmwareYear >= 17)))
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Returns how many samples one memory sector holds, and SampleCapacity multiplies this
        /// value out. Tools not listed fall back to 0x1FFF (8191). Within a tool, unlisted sub-IDs
        /// take that tool's last branch, which is not always 0x1FFF: tool 0x12 gives 0x2A00 and
        /// tool 0x05 gives 0x0FFF.
        /// </summary>
        public static int SamplesPerSector(byte toolID, byte subToolID)
        {
            switch (toolID)
            {
                case 0x03:
                case 0x0A:
                case 0x0D:
                case 0x10:
                case 0x16:
                    return 0x1FFF;
                // Every path of the inner switch returns, so control never falls through to case
                // 0x04.
                case 0x12:
                    switch (subToolID)
                    {
                        case 0x00:
                        case 0x01:
                        case 0x02:
                        case 0x03:
                        case 0x04:
                        case 0x07:
                        case 0x0A:
                            return 0x1FFF;
                        case 0x05:
                            return 16;
                        case 0x06:
                            return 9;
                        default:
                            // Sub-IDs not listed above, such as 0x08 or 0x0E, get 0x2A00 (10752).
                            return 0x2A00;
                    }
                case 0x04:
                    // Tool 0x04 gets 5957 for every sub-ID.
                    return 5957;
                case 0x05:
                    switch (subToolID)
                    {
                        case 0x00:
                            return 4680;
                        case 0x01:
                            return 0x0FFF;
                        case 0x02:
                            return 0x0CCC;
                        default:
                            return 0x0FFF;
                    }
                case 0x06:
                    if (subToolID == 0x02)
                    {
                        return 7112;
                    }
                    else if (subToolID == 0x03)
                    {
                        return 10921;
                    }
                    else
                    {
                        return 0x1FFF;
                    }
                case 0x07:
                    if (subToolID == 0x03)
                    {
                        return 0x0FFF;
                    }
                    else
                    {
                        return 5460;
                    }
                case 0x0C:
                // Tool 0xC1 shares this branch but fails both toolID checks, so it always gets
                // 4679.
                case 0xC1:
                    if ((toolID == 0x0C) && (subToolID == 0x02))
                    {
                        return 2728;
                    }
                    else if ((toolID == 0x0C) && (subToolID == 0x03))
                    {
                        return 0x0FFF;
                    }
                    else
                    {
                        return 4679;
                    }
                case 0x14:
                    return 2730;
                case 0x15:
                    if (subToolID == 0x02)
                    {
                        return 0x1FFF;
                    }
                    else
                    {
                        // Every sub-ID other than 0x02 gets 0x18 (24) samples.
                        return 0x18;
                    }
                case 0x1B:
                case 0x1C:
                    return 0x0FFF;
                case 0x40:
                case 0x41:
                case 0x42:
                    return 6552;
                case 0x43:
                    return 8064;
                case 0x83:
                    return 16384;
                case 0x0B:
                case 0xC0:
                    return 5460;
                default:
                    return 0x1FFF;
            }
        }

        /// <summary>
        /// Tools 0x0D and 0x80–0x82, and tool 0x12 with sub-ID 0x06, return fixed totals that
        /// ignore the memory counts. For every other tool, capacity is samples per sector × sectors
        /// per memory × memories. One sector per memory is then removed unless the tool uses IFlash
        /// or is tool 12. The result is divided by 2 when the redundancy byte is 254 with at least
        /// two memories, or by 4 when it is 253 with at least four.
        /// </summary>
        public static long SampleCapacity(byte toolID, byte subToolID, int numberOfMemories, int sectorsPerMemory, byte redundantMemoryByte)
        {
            if(toolID == 0x0D)
                return 1032066;
            if (toolID == 0x80 || toolID == 0x81 || toolID == 0x82)
                return 7260;
            if (toolID == 0x12 && subToolID == 0x06)
            {
                // Byte 254 halves this tool's fixed total, 1210 to 605, in the same way the
                // general path halves further down.
                if (redundantMemoryByte == 254)
                    return 605;
                else
                    return 1210;
            }
            
            // The cast to long comes before the multiplications, so the product is computed in
            // 64-bit and does not overflow int. Example: tool 0x04 with 5957 per sector, 64
            // sectors and 2 memories gives 762 496.
            long sampleCapacity = (long)ToolCharacteristics.SamplesPerSector(toolID, subToolID) * sectorsPerMemory * numberOfMemories;
            // Decimal 12 is tool 0x0C. That tool and the IFlash tools keep every sector, while the
            // rest lose one sector per memory: the example above drops 2 × 5957 = 11 914 to 750
            // 582.
            if (!ToolCharacteristics.UsesIFlash(toolID, subToolID) && toolID != 12)
            {
                sampleCapacity -= (long)numberOfMemories * ToolCharacteristics.SamplesPerSector(toolID, subToolID);
            }
            // When the memory count is below the threshold, the redundancy byte leaves the
            // capacity unchanged. Integer division drops any remainder, so 750 582 / 2 = 375 291.
            if (redundantMemoryByte == 254)
            {
                if (numberOfMemories >= 2)
                {
                    sampleCapacity = sampleCapacity / 2;
                }
            }
            if (redundantMemoryByte == 253)
            {
                if (numberOfMemories >= 4)
                {
                    // Byte 253 with four or more memories quarters the total: 750 582 / 4 = 187
                    // 645 after the remainder is dropped.
                    sampleCapacity = sampleCapacity / 4;
                }
            }
            return sampleCapacity;
        }

        /// <summary>
        /// Turns a sample count into display text grouped with spaces and without decimals, and the
        /// text gets coarser as the count grows. Counts are exact below 100 000, rounded to the
        /// nearest 5 000 below 450 000, to the nearest 50 000 below 1 000 000, and to the nearest
        /// 250 000 above that. Three exact counts of a million or more return fixed text instead.
        /// </summary>
        public static string GetFriendlyCapacity(long sampleCapacity)
        {
            // A new NumberFormatInfo starts from culture-independent defaults, so the grouped
            // output uses exactly a space separator and no decimals whatever the current culture
            // is.
            System.Globalization.NumberFormatInfo numberFormat = new System.Globalization.NumberFormatInfo();
            numberFormat.NumberGroupSeparator = " ";
            numberFormat.NumberDecimalDigits = 0;
            // Below 10 000 the plain ToString is used, so there is no group separator, and
            // negative counts also land here.
            if (sampleCapacity < 10000)
            {
                return sampleCapacity.ToString();
            }
            else if (sampleCapacity < 100000)
            {
                // The N format with zero decimal digits and a space separator turns 54321 into "54
                // 321".
                return string.Format(numberFormat, "{0:N}", sampleCapacity);
            }
            else if (sampleCapacity < 450000)
            {
                // This rounds to the nearest step rather than down. For example, 312 600 / 5000 =
                // 62.52, which becomes 63 × 5000 = 315 000.
                // Math.Round on a decimal uses banker's rounding at exact halves.
                long rounded = (long)Math.Round((decimal)sampleCapacity / (decimal)5000, 0) * 5000;
                return string.Format(numberFormat, "{0:N}", rounded);
            }
            else if (sampleCapacity < 1000000)
            {
                // Example: 612 345 / 50 000 = 12.2469, which rounds to 12 and gives 600 000. 475
                // 000 / 50 000 = 9.5, which rounds to the even 10 and gives 500 000.
                long rounded = (long)Math.Round((decimal)sampleCapacity / (decimal)50000, 0) * 50000;
                return string.Format(numberFormat, "{0:N}", rounded);
            }
            else if (sampleCapacity == 1651104)
            {
                // The three exact counts checked here return fixed text instead of the 250 000
                // rounding below; 1 651 104 would otherwise round to 1 750 000.
                return "1 650 000";
            }
            else if (sampleCapacity == 1386840)
            {
                return "1 400 000";
            }
            else if (sampleCapacity == 22347776)
            {
                // This count returns a range rather than a single figure.
                return "From 14 106 624 to 33 529 856";
            }
            else
            {
                // Example: 2 100 000 / 250 000 = 8.4, which rounds to 8 and gives "2 000 000".
                long rounded = (long)Math.Round((decimal)sampleCapacity / (decimal)250000, 0) * 250000;
                return string.Format(numberFormat, "{0:N}", rounded);
            }
        }

        /// <summary>
        /// Passes sub-ID 0xFF, which no branch of the two-byte overload tests, so each tool ID gets
        /// its fallback name; for example, 67 gives quartzPressureRecorder2M.
        /// </summary>
        public static string GetToolNameFromID(byte toolID)
        {
            return ToolCharacteristics.GetToolNameFromID(toolID, 0xFF);
        }

        public static string GetToolNameFromID(ushort toolID)
        {
            // The high byte is the tool ID and the low byte is the sub-ID, so 0x4302 splits into
            // 0x43 and 0x02 and returns Melnozo.quartzPressureRecorder8M.
            byte tool = (byte)((toolID & 0xFF00) >> 8);
            byte subTool = (byte)(toolID & 0xFF);
            return GetToolNameFromID(tool, subTool);
        }

        /// <summary>
        /// IDs here are written in decimal while the feature tables use hex: 18 is 0x12, 67 is
        /// 0x43, 28 is 0x1C, and 192–197 are 0xC0–0xC5. Names come from Melnozo apart from two
        /// literal strings. An ID with no branch returns an empty string rather than throwing.
        /// </summary>
        public static string GetToolNameFromID(byte toolID, byte subToolID)
        {
            if (toolID == 3)
            {
                if (subToolID == 4)
                {
                    return Melnozo.piezoPressureRecorderRTC8;
                }
                else if (subToolID == 5)
                {
                    return Melnozo.piezoPressureRecorderNRTC8;
                }
                else
                {
                    return Melnozo.piezoPressureRecorder;
                }
            }
            else if (toolID == 18)
            {
                if (subToolID == 5 || subToolID == 6)
                {
                    return Melnozo.piezoPressureRecorderBurstMode;
                }
                else if (subToolID == 7 || subToolID == 13 || subToolID==18)
                {
                    return Melnozo.piezoPressureRecorderFastSampling;
                }
                else
                {
                    return Melnozo.piezoPressureRecorder;
                }
            }
            else if (toolID == 10)
            {
                return Melnozo.fastSamplingPiezoTool;
            }
            else if (toolID == 16)
            {
                return Melnozo.piezoPressureRecorderWithPressureTrigger;
            }
            else if (toolID == 4)
            {
                return Melnozo.piezoPressureRTDRecorder;
            }
            else if (toolID == 5)
            {
                if (subToolID == 1)
                {
                    return Melnozo.MLT;
                }
                else if (subToolID == 2)
                {
                    return Melnozo.geothermalWithSpinner;
                }
                else
                {
                    return Melnozo.piezoPressureRTDCCLRecorder;
                }
            }
            else if (toolID == 6)
            {
                return Melnozo.accelerometer;
            }
            else if (toolID == 13)
            {
                return Melnozo.burstGauge;
            }
            else if (toolID == 21)
            {
                if (subToolID == 1)
                    return Melnozo.memoryAccel18g;
                if (subToolID == 2)
                    return Melnozo.memoryAccelPeak;
                return Melnozo.memoryAccel;
            }
            else if (toolID == 22)
            {
                return Melnozo.memoryIncl;
            }
            else if (toolID == 64)
            {
                if (subToolID == 4)
                {
                    return Melnozo.quartzPressureRecorderV2PCB;
                } 
                else
                {
                    return Melnozo.quartzPressureRecorder;
                }               
            }
            else if (toolID == 65)
            {
                return Melnozo.highTempQuartzPressureRecorder;
            }
            else if (toolID == 66)
            {
                return Melnozo.quartzPressureRecorderWithPressureTrigger;
            }
            else if (toolID == 67)
            {
                if (subToolID == 1)
                {
                    // Sub-IDs 1, 4 and 5 append a space and Melnozo.lowPower to the base name.
                    return Melnozo.quartzPressureRecorder2M + " " + Melnozo.lowPower;
                }
                else if (subToolID == 0xFD)                                
                {
                    // 0xFD and 0xFE are the sub-IDs for which UsesIFlash is true on this tool, and
                    // they map to different names.
                    return Melnozo.quartzPressureRecorder16M;
                }
                else if (subToolID == 0x02 || subToolID == 0xFE)
                {
                    return Melnozo.quartzPressureRecorder8M;
                }
                else if (subToolID == 0x04 || subToolID == 0x05)
                {
                    return Melnozo.quartzPressureRecorder8M + " " + Melnozo.lowPower;
                }
                else
                {
                    return Melnozo.quartzPressureRecorder2M;
                }
            }
            else if (toolID == 28)
            {
                return Melnozo.coilForceTool;
            }
            else if (toolID == 128)
            {
                return Melnozo.quickShutInTool;
            }
            else if (toolID == 129)
            {
                if (subToolID == 1)
                {
                    return Melnozo.clockTool;
                }
                else
                {
                    return Melnozo.needleValveTool;
                }
            }
            else if (toolID == 130) //"780"
            {
                // Sub-ID 1 returns the same name as tool 128, and any other unlisted sub-ID
                // returns quickShutInTool780.
                if(subToolID == 2)
                    return Melnozo.quickShutInToolELine;
                else if(subToolID == 3)
                    return Melnozo.injectionShutIn780;
                else if (subToolID == 1)
                {
                    return Melnozo.quickShutInTool;
                }
                else
                {
                    return Melnozo.quickShutInTool780;
                }
            }
            else if (toolID == 131) //175 series
            {
                return Melnozo.quickShutInTool175;
            }
            else if (toolID == 7)
            {
                return Melnozo.wellheadRecorder;
            }
            else if (toolID == 12)
            {
                if (subToolID == 3)
                {
                    return Melnozo.ltLogger;
                }
                else if (subToolID == 1)
                {
                    return Melnozo.multiChannelWirelessLogger;
                }
                else
                {
                    return Melnozo.multiChannelLogger;
                }
            }
            else if (toolID == 192) //"SRO"
            {
                return Melnozo.basicSROSurface;
            }
            else if (toolID == 193)
            {
                if (subToolID == 7)
                {
                    return Melnozo.SROSystemDualQuartz;
                }
                else if (subToolID == 8)
                {
                    return Melnozo.SROSystemDualPiezo;
                }
                else
                {
                    return Melnozo.SROSystem;
                }
            }
            else if (toolID == 195 || toolID == 196)
            {
                // Tools 195 and 196 share one name.
                return Melnozo.SROAggregatorLogger;
            }
            else if (toolID == 197)
            {
                return Melnozo.ModbusLoggerMultiGauge;
            }
            else if (toolID == 194)
            {
                if (subToolID == 2 || subToolID == 4)
                {
                    return Melnozo.TelemetryCardMultiGauge;
                }
                else if(subToolID == 3)
                {
                    return Melnozo.IWISTelemetryCard;
                }
                else
                {
                    // Unlisted sub-IDs of tool 194 get a literal string instead of a Melnozo
                    // value.
                    return "Telemetry Card";
                }
            }
            else if (toolID == 224)
            {
                return Melnozo.depthTension;
            }
            else if (toolID == 225)
            {
                return Melnozo.PMR;
            }
            else if (toolID == 27)
            {
                return "Memory Adapter Tool (TEST)";
            }
            else if (toolID == 20)
            {
                return Melnozo.sevenChannelRTD;
            }
            // Reached only by IDs that match no branch above, such as 0 or 255.
            return string.Empty;
        }
    }
}
