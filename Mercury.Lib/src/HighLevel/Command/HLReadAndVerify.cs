/*
 * Reads memory with a 4-byte-addressed command, then checks the read by rereading its last
 * non-blank 64-byte block at an address shifted by a command-specific amount. Execute tries up to
 * three times and returns on a blank read, on a command type it does not verify, or on a match.
 * CorruptionDetected records that a retry happened, and InDataArray holds the most recent read.
 */
using Mercury.Lib.HighLevel.Command;
using Mercury.Lib.LowLevel.Command;
using Mercury.Lib.LowLevel.Communicator;
using SharedLibs;

namespace Mercury.Lib.HighLevel.Command
{
    public class HLReadAndVerify : IHLCommand
    {
        public byte[] InDataArray
        {
            get;
            private set;
        }
        public bool CorruptionDetected
        {
            get;
            private set;
        }

        LLReadBytes4ByteAddressingCommand llCommand;

        public HLReadAndVerify(LLReadBytes4ByteAddressingCommand llCommand)
        {
            this.llCommand = llCommand;
        }

        #region IHLCommand implementation

        public void Execute(ICommunicator communicator)
        {
            var numberOfTries = 3;

            CorruptionDetected = false;

            for (int i = 0; i < numberOfTries; i++)
            {
                if (i > 0)
                    CorruptionDetected = true;      // Show corruption was detected if more than one try was needed.

                InDataArray = communicator.Write(llCommand);
                if (ByteUtilities.Is0xFFBytes(InDataArray, 5, InDataArray.Length - 5))
                    return;     // No need to validate if the data is blank.

                int blockToValidate = llCommand.Address;
                if ((llCommand.CommandByte == 6))       // Calibration data. Nth segment = Address + 65536
                    blockToValidate += 65536;
                else if ((llCommand.CommandByte == 4))
                    blockToValidate += 8192;        // Data page.Nth page = Address + 8192
                else
                    return;     // No validation.

                // Less than one block, must be a TP record (symbols)
                int offsetFromLastDataBlock = 0;
                // Scans 64-byte blocks from the end of the reply to find the last block that is
                // not all 0xFF. Example: a 261-byte reply whose final block is blank but whose
                // previous block has data gives i2 = 2 and offset 128, so the compare address
                // moves back 128 bytes.
                for (int i2 = 1; i2 <= ((InDataArray.Length - 5) / 64); i2++)
                {
                    if (!ByteUtilities.Is0xFFBytes(InDataArray, InDataArray.Length - (64 * i2), 64))
                    {
                        offsetFromLastDataBlock = i2 * 64;            // offset is number of bytes from the end.
                        break;
                    }
                }
                blockToValidate -= offsetFromLastDataBlock;

                var outData = communicator.Write(new LLReadBytes4ByteAddressingCommand(LLCommandType.Read64Bytes, blockToValidate));

                var match = true;
                // Compares that block with the 64 payload bytes of the reread, which start at
                // reply index 5.
                for (int i2 = 0; i2 < 64; i2++)
                {
                    if (InDataArray[(InDataArray.Length - offsetFromLastDataBlock) + i2] != outData[i2 + 5])
                    {
                        match = false;
                        break;
                    }
                }
                // If all three tries mismatch, the loop ends without an error, leaving the third
                // read in InDataArray and CorruptionDetected true.
                if (match)
                    return;
            }
        }
        #endregion
    }
}
