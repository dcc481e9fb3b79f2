/*
 * Runs a sequence of low-level read commands and joins their payloads into InDataArray in command
 * order, dropping the first five bytes of each reply. Example: two 69-byte replies give a 128-byte
 * result.
 */
using System;
using Mercury.Lib.LowLevel.Communicator;
using Mercury.Lib.LowLevel.Command;
using SharedLibs;

namespace Mercury.Lib.HighLevel.Command
{
    public class HLReadMemoryCommand : IHLCommand
    {
        private ILLCommand[] llcommands;

        public byte[] InDataArray
        {
            get;
            private set;
        }

        public HLReadMemoryCommand(ILLCommand[] llcommands)
        {
            this.llcommands = llcommands;
        }

        #region IHLCommand implementation

        public void Execute(ICommunicator communicator)
        {
            int numcommands = llcommands.Length;
            // Holds one payload slot per command; the slots are flattened after the loop.
            byte[][] byteParts = new byte[numcommands][];

            try
            {
                for (int i = 0; i < numcommands; i++)
                {
                    byte[] outData = communicator.Write(llcommands[i]);
                    int length = outData.Length - 5;
                    byteParts[i] = new byte[length];
                    Array.Copy(outData, 5, byteParts[i], 0, length);
                }
                // InDataArray is replaced only after every command succeeds, so a failed Write
                // leaves the previous value in place.
                InDataArray = ByteUtilities.FlattenByteArray(byteParts);
            }
            catch (LibException e)
            {
                // We just need to throw this generic.
                throw e;
            }
            finally
            {
                byteParts = null;
            }
        }
        #endregion
    }
}
