/*
 * Queries the tool's identity and memory description and parses the reply into properties. Execute
 * reads five fixed bytes starting at index 5, then up to two optional trailing bytes whose
 * presence is judged from the reply length. A missing byte is reported as 0xFF.
 */
using Mercury.Lib.LowLevel.Command;
using SharedLibs;

namespace Mercury.Lib.HighLevel.Command
{
    public class HLGetToolID : IHLCommand
    {
        #region Properties

        public byte ToolID
        {
            get;
            private set;
        }

        public byte NumberOfMemories
        {
            get;
            private set;
        }

        public byte MemoryType
        {
            get;
            private set;
        }

        public byte FirmwareYear
        {
            get;
            private set;
        }

        public byte FirmwareWeek
        {
            get;
            private set;
        }

        public bool SubToolIDExists
        {
            get;
            private set;
        }

        public byte SubToolID
        {
            get;
            private set;
        }

        public byte MemoryCapacity
        {
            get;
            private set;
        }


        #endregion

        #region Constructors

        public HLGetToolID()
        {
        }

        #endregion

        #region IHLCommand implementation

        public void Execute(Mercury.Lib.LowLevel.Communicator.ICommunicator communicator)
        {
            try
            {
                byte[] outData = communicator.Write(new LLCommand(LLCommandType.GetToolID));

                int index = 5;
                ToolID = outData[index++];
                NumberOfMemories = outData[index++];
                MemoryType = outData[index++];
                FirmwareYear = outData[index++];
                FirmwareWeek = outData[index++];
                // A reply may end after the fifth field. Example: a 10-byte reply leaves index at
                // 10, so SubToolID becomes 0xFF and SubToolIDExists false. An 11-byte reply has a
                // sub tool ID but no capacity.
                if (outData.Length > index)
                {
                    SubToolID = outData[index++];
                    SubToolIDExists = true;
                }
                else
                {
                    SubToolID = 0xFF;
                    SubToolIDExists = false;
                }
                // Capacity can only be present when the reply also carried a sub tool ID, because
                // index has already advanced past it.
                if (outData.Length > index)
                    MemoryCapacity = outData[index++];
                else
                    MemoryCapacity = 0xFF;
            }
            catch (LibException e)
            {
                throw e;
            }
        }
        #endregion
    }
}
