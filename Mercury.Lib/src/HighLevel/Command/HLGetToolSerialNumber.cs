/*
 * Chooses how to read the serial by tool type and leaves the result in SerialNumber. Tools that
 * use IFlash read it through a tag with HLReadTag. Every other path sends one 64-byte read and
 * decodes the serial from just after the 5-byte reply header. The read command and the field width
 * both depend on the tool type.
 */
using System;
using SharedLibs;
using Mercury.Lib.HighLevel.Tool;
using Mercury.Lib.LowLevel.Command;

namespace Mercury.Lib.HighLevel.Command
{
    /// <summary>
    /// Reads only the serial number. The location and field width depend on the tool type.
    /// </summary>
    public class HLGetToolSerialNumber : IHLCommand
    {
        #region Properties

        public String SerialNumber { get; private set; }

        #endregion

        #region Private Vars

        /// <summary>
        /// Both IDs are fixed at construction and pick the read path in Execute. The sub-tool ID is
        /// only passed to the UsesIFlash and Uses4ByteAddressing checks.
        /// </summary>
        private byte toolID;
        private byte subToolID;

        #endregion

        public HLGetToolSerialNumber(byte toolID, byte subToolID)
        {
            this.toolID = toolID;
            this.subToolID = subToolID;
        }

        #region IHLCommand implementation

        public void Execute(Mercury.Lib.LowLevel.Communicator.ICommunicator communicator)
        {
            // Cleared first, so a failed read leaves it null instead of holding a previous result.
            SerialNumber = null;
            try
            {
                byte[] outData;
                // The IFlash check runs first, so a tool it accepts takes the tag path even when
                // its type also matches a later branch.
                if (ToolCharacteristics.UsesIFlash(toolID, subToolID))
                {
                    HLReadTag tags = new HLReadTag((ushort)LLTag.SerialNumber);
                    tags.Execute(communicator);
                    // An undefined tag gives an empty string, which is distinct from the null that
                    // a thrown read leaves behind.
                    if (tags.TagDefined)
                        SerialNumber = ByteUtilities.GetString(tags.TagData, 0, tags.TagData.Length);
                    else
                        SerialNumber = "";
                }
                else if (toolID == ToolType.QSITParentTool || toolID == ToolType.QSITChildTool || toolID == ToolType.FVTTool || toolID == ToolType.AirflowTool)
                {
                    // Airflow data sits in the same memory map shifted by EAParameters, so its
                    // serial address adds that offset. The other QSIT-family types read at the
                    // base address.
                    outData = communicator.Write(new LLReadBytesCommand(LLCommandType.Read64Bytes, QSITParentToolFRAMMemoryLocations.SerialNumber
                        + (toolID == ToolType.AirflowTool ? QSITParentToolFRAMMemoryLocations.EAParameters : 0)));
                    // QSIT-family serials are 20 bytes long, starting after the 5-byte header.
                    SerialNumber = ByteUtilities.GetString(outData, 5, 20);
                }
                else if (toolID == ToolType.FRGaugeTool)
                {
                    outData = communicator.Write(new LLReadBytes4ByteAddressingCommand(LLCommandType.Read64Bytes, Fuel_Rod_MemoryLocations.UserDataPage, 0x00, 0x00, 0x02));
                    // These tools store a 10-byte serial in the user data page.
                    SerialNumber = ByteUtilities.GetString(outData, 5, 10);
                }
                else if (toolID == ToolType.DPTTool || toolID == ToolType.GRT || toolID == ToolType.SIT)
                {
                    // Reads the same user data page as the fuel rod gauge branch but with a
                    // different last argument byte. The serial here is also 10 bytes.
                    outData = communicator.Write(new LLReadBytes4ByteAddressingCommand(LLCommandType.Read64Bytes, Fuel_Rod_MemoryLocations.UserDataPage, 0x00, 0x00, 0x04));
                    SerialNumber = ByteUtilities.GetString(outData, 5, 10);
                }
                else if (toolID == ToolType.MonitoringTool || toolID == ToolType.DataLoggerTool)
                {
                    // These tools read their serial from FRAM, and it is 20 bytes long.
                    outData = communicator.Write(new LLReadFRAMBytesCommand(LLCommandType.Read64Bytes, ToolCharacteristics.FRAM_SerialNumberAddress));
                    SerialNumber = ByteUtilities.GetString(outData, 5, 20);
                }
                else
                {
                    // With 4-byte addressing, only the high byte of the serial address is passed,
                    // followed by 0x00. For example, an address of 0x0100 is sent as 0x01, 0x00.
                    if (ToolCharacteristics.Uses4ByteAddressing(toolID, subToolID))
                        outData = communicator.Write(new LLReadBytes4ByteAddressingCommand(LLCommandType.Read64Bytes, (byte)(ToolCharacteristics.TI_SerialNumberAddress >> 8), 0x00));
                    else
                        outData = communicator.Write(new LLReadBytesCommand(LLCommandType.Read64Bytes, ToolCharacteristics.TI_SerialNumberAddress));
                    // Both addressing modes yield a 20-byte serial after the reply header.
                    SerialNumber = ByteUtilities.GetString(outData, 5, 20);
                }
            }
            catch (LibException e)
            {
                // We just need to throw this generic.
                throw e;
            }
        }
        #endregion
    }
}
