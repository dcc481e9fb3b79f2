/*
 * Turns a tool ID and sub-tool ID into an ordered array of low-level read commands that fetch the
 * tool's calibration image from device memory. Each branch picks a block count and one of three
 * command types: plain reads, 4-byte-addressing reads or FRAM reads. Every list starts at 0x600
 * and steps by 0x40. Tools 4 and 5, and any tool not listed, ask
 * ToolCharacteristics.Uses4ByteAddressing to choose the command type, while the other tools fix
 * it. Nothing is sent here and no state is kept; the caller runs the commands and joins the
 * results in array order.
 */
namespace Mercury.Lib.HighLevel.Calibration
{
    using System.Collections.Generic;
    using Lib.HighLevel.Tool;
    using Lib.LowLevel.Command;

    /// <summary>
    /// Builds the list of memory reads that fetch a tool's stored calibration, one 0x40 step per
    /// read starting at 0x600.
    /// </summary>
    public class LoadCalibrationCommandFactory
    {
        #region Public Methods

        /// <summary>
        /// The tool ID picks the command type and the number of blocks. The caller relies on the
        /// order of the blocks to rebuild the calibration image.
        /// </summary>
        public static ILLCommand[] GetCommand(byte toolID, byte subToolID)
        {
            // Only the looped branches, tool 12 sub-tool 3 and tool 28, fill this list; every
            // other branch returns a literal array.
            List<ILLCommand> tmpCommandList = new List<ILLCommand>();
            // Every case returns, so control never falls out of the switch. An ID with no case of
            // its own, such as 0 or 7, goes to default and still gets a list.
            switch (toolID)
            {
                // Tools 4 and 5 read 12 blocks, 0x600 through 0x8C0. The addressing scheme depends
                // on the tool and sub-tool.
                case 4:
                // Tools 4 and 5 share one body, so for the same sub-tool they always get the same
                // block list.
                case 5:
                    // Both IDs are passed to the addressing check, so two sub-tools of the same
                    // tool can get different command types here.
                    if (ToolCharacteristics.Uses4ByteAddressing(toolID, subToolID))
                    {
                        // This list and the one in the else branch hold the same 12 addresses in
                        // the same order; only the command type differs, so a change to one range
                        // belongs in both.
                        return new ILLCommand[]
                        {
                            new LLReadBytes4ByteAddressingCommand(1, 0x600),
                            new LLReadBytes4ByteAddressingCommand(1, 0x640),
                            new LLReadBytes4ByteAddressingCommand(1, 0x680),
                            new LLReadBytes4ByteAddressingCommand(1, 0x6c0),
                            new LLReadBytes4ByteAddressingCommand(1, 0x700),
                            new LLReadBytes4ByteAddressingCommand(1, 0x740),
                            new LLReadBytes4ByteAddressingCommand(1, 0x780),
                            new LLReadBytes4ByteAddressingCommand(1, 0x7c0),
                            new LLReadBytes4ByteAddressingCommand(1, 0x800),
                            new LLReadBytes4ByteAddressingCommand(1, 0x840),
                            new LLReadBytes4ByteAddressingCommand(1, 0x880),
                            new LLReadBytes4ByteAddressingCommand(1, 0x8c0)
                        };
                    }
                    else
                    {
                        // Twelve plain reads: the twelfth address is 0x600 + 11 × 0x40 = 0x8C0.
                        return new ILLCommand[]
                        {
                            new LLReadBytesCommand(1, 0x600),
                            new LLReadBytesCommand(1, 0x640),
                            new LLReadBytesCommand(1, 0x680),
                            new LLReadBytesCommand(1, 0x6c0),
                            new LLReadBytesCommand(1, 0x700),
                            new LLReadBytesCommand(1, 0x740),
                            new LLReadBytesCommand(1, 0x780),
                            new LLReadBytesCommand(1, 0x7c0),
                            new LLReadBytesCommand(1, 0x800),
                            new LLReadBytesCommand(1, 0x840),
                            new LLReadBytesCommand(1, 0x880),
                            new LLReadBytesCommand(1, 0x8c0)
                        };
                    }

                // Sub-tool 3 of tool 6 reads 13 blocks, up to 0x900; other sub-tools read 11, up
                // to 0x880.
                case 6:
                    // Tool 6 never calls the addressing check; both of its lists use plain reads.
                    if (subToolID == 3)
                    {
                        // Only the thirteenth entry, 0x900, sets this list apart from the twelve
                        // addresses read for tools 4 and 5.
                        return new ILLCommand[]
                        {
                            new LLReadBytesCommand(1, 0x600),
                            new LLReadBytesCommand(1, 0x640),
                            new LLReadBytesCommand(1, 0x680),
                            new LLReadBytesCommand(1, 0x6C0),
                            new LLReadBytesCommand(1, 0x700),
                            new LLReadBytesCommand(1, 0x740),
                            new LLReadBytesCommand(1, 0x780),
                            new LLReadBytesCommand(1, 0x7C0),
                            new LLReadBytesCommand(1, 0x800),
                            new LLReadBytesCommand(1, 0x840),
                            new LLReadBytesCommand(1, 0x880),
                            new LLReadBytesCommand(1, 0x8C0),
                            new LLReadBytesCommand(1, 0x900)
                        };
                    }
                    else
                    {
                        // Eleven addresses, so the last is 0x600 + 10 × 0x40 = 0x880.
                        return new ILLCommand[]
                        {
                            new LLReadBytesCommand(1, 0x600),
                            new LLReadBytesCommand(1, 0x640),
                            new LLReadBytesCommand(1, 0x680),
                            new LLReadBytesCommand(1, 0x6C0),
                            new LLReadBytesCommand(1, 0x700),
                            new LLReadBytesCommand(1, 0x740),
                            new LLReadBytesCommand(1, 0x780),
                            new LLReadBytesCommand(1, 0x7C0),
                            new LLReadBytesCommand(1, 0x800),
                            new LLReadBytesCommand(1, 0x840),
                            new LLReadBytesCommand(1, 0x880)
                        };
                    }

                // Tool 13 reads 14 blocks, 0x600 through 0x940.
                case 13:
                    // The last address is 0x600 + 13 × 0x40 = 0x940. Tool 28's longer list covers
                    // the same addresses, but with 4-byte reads instead of plain ones.
                    return new ILLCommand[]
                    {
                        new LLReadBytesCommand(1, 0x600),
                        new LLReadBytesCommand(1, 0x640),
                        new LLReadBytesCommand(1, 0x680),
                        new LLReadBytesCommand(1, 0x6C0),
                        new LLReadBytesCommand(1, 0x700),
                        new LLReadBytesCommand(1, 0x740),
                        new LLReadBytesCommand(1, 0x780),
                        new LLReadBytesCommand(1, 0x7C0),
                        new LLReadBytesCommand(1, 0x800),
                        new LLReadBytesCommand(1, 0x840),
                        new LLReadBytesCommand(1, 0x880),
                        new LLReadBytesCommand(1, 0x8C0),
                        new LLReadBytesCommand(1, 0x900),
                        new LLReadBytesCommand(1, 0x940)
                    };
                // Tool 12 reads from FRAM. Sub-tool 3 reads 10 blocks, 0x600 through 0x840,
                // because the loop stops below 0x880.
                case 12:
                    // Both tool 12 branches use FRAM reads; the sub-tool only decides how many
                    // blocks are read.
                    if (subToolID == 3)
                    {
                        // Trace: the address takes 0x600, 0x640, up to 0x840. Adding 0x40 then
                        // gives 0x880, which fails the test, so 10 commands are built. The largest
                        // value reached fits in a ushort.
                        for (ushort address = 0x600; address < 0x880;
                            address += 0x40)
                        {
                            // Commands are appended in rising address order, which keeps the block
                            // order the caller depends on.
                            tmpCommandList.Add(new LLReadFRAMBytesCommand(1, address));
                        }

                        // The caller gets an array, as from every other branch, not the list
                        // itself.
                        return tmpCommandList.ToArray();
                    }
                    else
                    {
                        // Other sub-tools of tool 12 read only 6 blocks, up to 0x740.
                        return new ILLCommand[]
                        {
                            new LLReadFRAMBytesCommand(1, 0x600),
                            new LLReadFRAMBytesCommand(1, 0x640),
                            new LLReadFRAMBytesCommand(1, 0x680),
                            new LLReadFRAMBytesCommand(1, 0x6C0),
                            new LLReadFRAMBytesCommand(1, 0x700),
                            new LLReadFRAMBytesCommand(1, 0x740)

                        };
                    }
                // Tool 0xC1 reads 10 FRAM blocks, 0x600 through 0x840.
                case 0xc1:
                    // The ID 0xC1 (193) fits in the byte parameter, and this tool always uses FRAM
                    // reads. Its addresses match the looped tool 12 sub-tool 3 list, written out
                    // here in full.
                    return new ILLCommand[]
                    {
                        new LLReadFRAMBytesCommand(1, 0x600),
                        new LLReadFRAMBytesCommand(1, 0x640),
                        new LLReadFRAMBytesCommand(1, 0x680),
                        new LLReadFRAMBytesCommand(1, 0x6C0),
                        new LLReadFRAMBytesCommand(1, 0x700),
                        new LLReadFRAMBytesCommand(1, 0x740),
                        new LLReadFRAMBytesCommand(1, 0x780),
                        new LLReadFRAMBytesCommand(1, 0x7C0),
                        new LLReadFRAMBytesCommand(1, 0x800),
                        new LLReadFRAMBytesCommand(1, 0x840)
                    };
                // Tool 28 always uses 4-byte addressing. Sub-tool 0 reads 4 blocks, 0x600 through
                // 0x6C0; other sub-tools read 14, enough for the 836-byte coil force image.
                case 28:
                    // Tool 28 does not call the addressing check; both branches build 4-byte reads
                    // and share the return below.
                    if (subToolID == 0)
                    {
                        // Trace: 0x600, 0x640, 0x680 and 0x6C0 are added, then 0x700 stops the
                        // loop, giving 4 commands.
                        for (ushort address = 0x600; address < 0x700;
                            address += 0x40)
                        {
                            tmpCommandList.Add(new LLReadBytes4ByteAddressingCommand(1, address));
                        }
                    }
                    else
                    {
                        // Trace: the span 0x980 − 0x600 = 0x380, divided by the 0x40 step, gives
                        // 14 commands, the last at 0x940.
                        for (ushort address = 0x600; address < 0x980;
                            address += 0x40)
                        {
                            tmpCommandList.Add(new LLReadBytes4ByteAddressingCommand(1, address));
                        }
                    }

                    // Both tool 28 branches end here, so this array has 4 or 14 entries.
                    return tmpCommandList.ToArray();

                // Any other tool reads 9 blocks, 0x600 through 0x800, using the addressing scheme
                // the tool's characteristics report.
                default:
                    // The sub-tool is passed to the addressing check as well, so unlisted tools
                    // can get either command type.
                    if (ToolCharacteristics.Uses4ByteAddressing(toolID, subToolID))
                    {
                        // Nine 4-byte reads; the last address is 0x600 + 8 × 0x40 = 0x800.
                        return new ILLCommand[]
                        {
                            new LLReadBytes4ByteAddressingCommand(1, 0x600),
                            new LLReadBytes4ByteAddressingCommand(1, 0x640),
                            new LLReadBytes4ByteAddressingCommand(1, 0x680),
                            new LLReadBytes4ByteAddressingCommand(1, 0x6c0),
                            new LLReadBytes4ByteAddressingCommand(1, 0x700),
                            new LLReadBytes4ByteAddressingCommand(1, 0x740),
                            new LLReadBytes4ByteAddressingCommand(1, 0x780),
                            new LLReadBytes4ByteAddressingCommand(1, 0x7c0),
                            new LLReadBytes4ByteAddressingCommand(1, 0x800)
                        };
                    }
                    else
                    {
                        // These are the same nine addresses as the 4-byte list above, read with
                        // plain commands, so the two lists must change together.
                        return new ILLCommand[]
                        {
                            new LLReadBytesCommand(1, 0x600),
                            new LLReadBytesCommand(1, 0x640),
                            new LLReadBytesCommand(1, 0x680),
                            new LLReadBytesCommand(1, 0x6c0),
                            new LLReadBytesCommand(1, 0x700),
                            new LLReadBytesCommand(1, 0x740),
                            new LLReadBytesCommand(1, 0x780),
                            new LLReadBytesCommand(1, 0x7c0),
                            new LLReadBytesCommand(1, 0x800)
                        };
                    }
            }
        }

        #endregion
    }
}
