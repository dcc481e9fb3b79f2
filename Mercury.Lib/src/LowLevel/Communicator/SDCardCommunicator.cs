/*
 * Stands in for a gauge by answering commands from a binary file on disk, using the same 0xFF 0xAA
 * reply framing as the live communicators. Open opens the file, keeps a BinaryReader on it and
 * fills a fixed tool ID reply. Write then serves GetToolID from that stored buffer and serves
 * block reads by seeking in the file. Any other command throws SkipCommandException.
 */
using System;
using System.IO;
using Mercury.Lib.LowLevel.Command;
using Mercury.Lib.LowLevel.Communicator.Exceptions;
using SharedLibs;

namespace Mercury.Lib.LowLevel.Communicator
{
    public class SDCardCommunicator : ICommunicator
    {
        public event CommunicatorAsyncDataReceivedEventHandler CommunicatorAsyncDataReceivedEvent
        {
            add
            {
                throw new NotSupportedException();
            }
            remove
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// This is set by Open and cleared by Close, and unlike the Modbus version callers may also
        /// set it.
        /// </summary>
        public bool IsConnected { get; set; }

        public ICommWriter CommWriter { get; private set; }

        public object AsyncDataReceived { get; private set; }

        public double Timeout { get; private set; }

        public int NumberOfRetries { get; private set; }

        public object Tag { get; set; }

        /// <summary>
        /// Always null, because block reads here do not keep a separate payload copy.
        /// </summary>
        public byte[] DataRecieved
        {
            get
            {
                return null;
            }
        }

        private string FileName;
        private FileStream FileStream;
        private BinaryReader BinaryReader;
        private BinaryWriter BinaryWriter;
        private byte[] ToolIDBuffer = new byte[11];

        public static bool UNIT_TESTING = false;

        public SDCardCommunicator()
        {
            this.CommWriter = null;
            this.AsyncDataReceived = null;
            this.Timeout = 0.0;
            this.NumberOfRetries = 0;
            this.Tag = null;
        }

        /// <summary>
        /// Expects exactly one string, the file path. The file must already exist because
        /// FileMode.Open is used. Any failure while opening it makes Open return false instead of
        /// throwing; only a bad argument list throws.
        /// </summary>
        public bool Open(params object[] args)
        {
            if (args == null)
                throw new ArgumentNullException("ERROR: arguments can't be null");

            if (args.Length != 1)
                throw new ArgumentException("ERROR: arguments length must be 1");

            if (!(args[0] is string))
                throw new ArgumentException("ERROR: the first argument must be a type of string");

            try
            {
                this.FileName = args[0] as string;
                this.FileStream = new FileStream(this.FileName, FileMode.Open);
                this.BinaryReader = new BinaryReader(this.FileStream);
                this.IsConnected = this.GetToolIDFromBinary(new string[] { this.FileName });
            }
            catch
            {
                this.IsConnected = false;
            }

            return this.IsConnected;
        }

        /// <summary>
        /// Fills ToolIDBuffer with a fixed gauge type and subtype and with the year and week from
        /// today's date (Year - 2000 and DayOfYear / 7), then returns true.
        /// </summary>
        private bool GetToolIDFromBinary(string[] filenames)
        {
            byte gaugeType = 0x0C; // MCC.BGT for current version
            byte gaugeType2 = 0x03;
            
            this.ToolIDBuffer[0] = 0xFF;
            this.ToolIDBuffer[1] = 0xAA;
            this.ToolIDBuffer[2] = 0x40;
            this.ToolIDBuffer[3] = 0x00;
            this.ToolIDBuffer[4] = 0x06;
            this.ToolIDBuffer[5] = gaugeType;
            this.ToolIDBuffer[6] = 0x01;
            this.ToolIDBuffer[7] = 0x00;
            this.ToolIDBuffer[8] = (byte)(DateTime.Today.Year - 2000);
            this.ToolIDBuffer[9] = (byte)(DateTime.Today.DayOfYear / 7);
            this.ToolIDBuffer[10] = gaugeType2;

            return true;
        }

        /// <summary>
        /// Close failures are swallowed and the reader and stream references are dropped, and
        /// IsConnected is always cleared by the finally block.
        /// </summary>
        public void Close()
        {
            try
            {
                this.BinaryReader.Close();
                this.FileStream.Close();
                this.FileStream.Dispose();
            }
            catch
            {
                this.BinaryReader = null;
                this.FileStream = null;
            }
            finally
            {
                this.IsConnected = false;
            }
        }

        public void WriteAsync(ILLCommand llcommand)
        {
            throw new NotSupportedCommandException();
        }

        public byte[] Write(ILLCommand llcommand)
        {
            if (llcommand.CommandByte == LLCommandType.GetToolID)
            {
                return HandleGetToolIDCommand();
            }
            else if (llcommand is ILLReadCommand) // Read Datalogging File
            {
                return HandleReadCommand(llcommand);
            }
            else
            {
                throw new SkipCommandException();
            }
        }

        byte[] HandleGetToolIDCommand()
        {
            return this.ToolIDBuffer;
        }

        /// <summary>
        /// Builds a reply with a 5-byte header and length payload bytes, starting from the array
        /// made by Create0xFFByteArray. File bytes are copied over it for the part of the range
        /// that lies inside the file. Any exception becomes CommunicationException.
        /// </summary>
        byte[] HandleReadCommand(ILLCommand llcommand)
        {
            try
            {
                ILLReadCommand readCmd = llcommand as ILLReadCommand;
                int address = readCmd.Address;
                int length = readCmd.Length;

                byte[] buffer = ByteUtilities.Create0xFFByteArray(length + 5);
                buffer[0] = 0xFF;
                buffer[1] = 0xAA;
                buffer[2] = llcommand.CommandByte;
                buffer[3] = ByteUtilities.GetSingleByteFromInt32(length, 2);
                buffer[4] = ByteUtilities.GetSingleByteFromInt32(length, 1);

                long fileLength = this.BinaryReader.BaseStream.Length;
                if (address + length <= fileLength)
                {
                    // Normal
                    this.BinaryReader.BaseStream.Seek(address, SeekOrigin.Begin);
                    this.BinaryReader.Read(buffer, 5, length);
                    return buffer;
                }
                else if (address < fileLength)
                {
                    // Not as much as the length expected
                    // Padding will be done by the system
                    int left = (int)(fileLength - address);
                    this.BinaryReader.BaseStream.Seek(address, SeekOrigin.Begin);
                    this.BinaryReader.Read(buffer, 5, left);
                    return buffer;
                }
                else
                {
                    // Address is passed already passed the 
                    // length of the buffer, will be padded
                    // by the system
                    return buffer;
                }
            }
            catch
            {
                throw new CommunicationException();
            }

            return null;
        }

        /// <summary>
        /// As in the Modbus communicator, the writer, timeout and retry arguments are ignored.
        /// </summary>
        public byte[] Write(ILLCommand llcommand, ICommWriter commWriter)
        {
            return Write(llcommand);
        }

        public byte[] Write(ILLCommand llcommand, double timeout, int numberOfRetries)
        {
            return Write(llcommand);
        }

        public byte[] Write(ILLCommand llcommand, ICommWriter commWriter, double timeout, int numberOfRetries)
        {
            return Write(llcommand);
        }
    }
}
