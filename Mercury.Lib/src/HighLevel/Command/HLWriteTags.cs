/*
 * Writes a list of IFlash tags one command at a time and collects the failure for each tag instead
 * of stopping at the first one. Failed and ErrorList are reset at the start of each Execute, so
 * they describe only the latest run.
 */
using System.Collections.Generic;
using Mercury.Lib.LowLevel.Command;

namespace Mercury.Lib.HighLevel.Command
{
    public class HLWriteTags : IHLCommand
    {
        #region Public Properties

        public bool Failed
        {
            get;
            private set;
        }

        /// <summary>
        /// Keyed by the tag of each failed command; empty when every write succeeded.
        /// </summary>
        public Dictionary<ushort, LibException> ErrorList
        {
            get;
            private set;
        }

        #endregion

        private List<LLWriteIFlashTagCommand> writeTagCommands;

        #region Constructors

        public HLWriteTags(List<LLWriteIFlashTagCommand> commands)
        {
            this.writeTagCommands = commands;
        }

        public HLWriteTags(LLWriteIFlashTagCommand command)
        {
            this.writeTagCommands = new List<LLWriteIFlashTagCommand>();
            this.writeTagCommands.Add(command);
        }
        #endregion

        #region IHLCommand implementation

        public void Execute(Mercury.Lib.LowLevel.Communicator.ICommunicator communicator)
        {
            ErrorList = new Dictionary<ushort, LibException>();
            Failed = false;

            foreach (var command in writeTagCommands)
            {
                try
                {
                    byte[] inData = communicator.Write(command);
                    // A reply of exactly five bytes counts as success. A longer reply is judged by
                    // byte 5: 0xAA is accepted, 0x55 is the known write failure, and any other
                    // value is an unknown failure.
                    if (inData.Length - 5 > 0)                                  // Command responded with more data than just the commmand echo. (Error Information)
                    {
                        var error = inData[5];
                        if (error == 0x55)                                      // Generic 0x55 error.
                            throw new LibException("Error 2016:", LibString.failedToWriteTagData);
                        else if (error != 0xAA)                                 // Unknown error.
                            throw new LibException("Error 2016:", "Unknown Failure: " + LibString.failedToWriteTagData);
                    }
                }
                catch (LibException e)
                {
                    Failed = true;
                    // Dictionary.Add throws if two failing commands share a tag. An exception
                    // raised inside this handler is not caught by the handler below, so it leaves
                    // Execute.
                    ErrorList.Add(command.Tag, e);                                   // Tag index with error                     
                }
                catch (System.Exception e)      // Sometimes random exceptions crop up and do not get caught.
                {
                    Failed = true;
                    // Exceptions that are not LibException are wrapped, so ErrorList holds only
                    // LibException values.
                    LibException ex = new LibException("Unhandled Error", "Unhandled Error", e);
                    ErrorList.Add(command.Tag, ex);              // Tag index with error
                    continue;
                }
            }
        }
        #endregion
    }
}
