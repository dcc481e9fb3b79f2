/*
 * Builds a 9-byte EraseJobs frame whose single payload byte is the number of dies to erase. It
 * shares LLCommand's preamble, count bytes and checksum layout, but puts the die count where
 * LLCommand has its fixed payload.
 */
using System;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLEraseMicronMemoryCommand : ILLCommand
    {
        #region Protected Data Members

        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        #endregion Protected Data Members

        #region Public Properties

        public byte[] CommandBuffer
        {
            get;
            protected set;
        }

        public byte CommandByte
        {
            get;
            protected set;
        }

        #endregion Public Properties

        /// <summary>
        /// Defaults to 4 dies, the top of the accepted range.
        /// </summary>
        public LLEraseMicronMemoryCommand()
            : this(0x04)
        {
        }

        public LLEraseMicronMemoryCommand(byte numberOfDiesToErase)
        {
            // The check runs before any buffer exists. A value of 0 or 5 throws ArgumentException,
            // while 1 through 4 pass.
            if (numberOfDiesToErase < 0x01 || numberOfDiesToErase > 0x04)
            {
                throw new ArgumentException("Number of dies to erase must be between 1 and 4");
            }

            CommandBuffer = new byte[9];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = CommandByte = LLCommandType.EraseJobs;
            CommandBuffer[5] = 0x00;
            CommandBuffer[6] = 0x01;
            CommandBuffer[7] = numberOfDiesToErase;
            CommandBuffer[8] = (byte)CRCCalc.Calculate(CommandBuffer);
        }
    }
}
