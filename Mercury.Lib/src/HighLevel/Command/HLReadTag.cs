/*
 * Reads one IFlash tag, taking its length from the reply and copying its payload into TagData.
 */
using Mercury.Lib.LowLevel.Command;

namespace Mercury.Lib.HighLevel.Command
{
    public class HLReadTag : IHLCommand
    {
        private ushort tagID;
        public byte[] TagData = null;

        public bool TagDefined
        {
            get
            {
                return (Length > 0);
            }
        }

        /// <summary>
        /// Stays -1 until Execute runs, so TagDefined is false before then and also when the tag is
        /// empty.
        /// </summary>
        public int Length = -1;

        #region Constructors
        public HLReadTag(ushort tag)
        {
            tagID = tag;
        }

        #endregion

        #region IHLCommand implementation

        public void Execute(Mercury.Lib.LowLevel.Communicator.ICommunicator communicator)
        {
            TagData = null;
            try
            {
                byte[] outData = communicator.Write(new LLReadIFlashTagCommand(tagID));

                // The length is big-endian, with byte 7 as the high byte: 0x01 then 0x02 gives
                // 258. The tag data follows from index 9.
                Length = outData[8] + outData[7] * 256;
                if (Length > 0)
                {
                    TagData = new byte[Length];
                    System.Array.Copy(outData, 9, TagData, 0, Length);
                }
            }
            catch (LibException e)
            {
                throw e;
            }
        }
        #endregion
    }
}
