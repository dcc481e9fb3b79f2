/*
 * Makes a set of gzip-compressed memory dump files act like a connected tool that answers
 * low-level commands. Open checks that all file names carry the same identifier and builds a fixed
 * tool ID reply from it. It then unpacks each file into a temporary file and keeps a read/write
 * stream on each one. Write routes each command to a handler. Most handlers treat the non-I-Flash
 * files as one address space laid end to end, while the last file, if its name marks it as FRAM or
 * I-Flash, is reached separately. Close releases the streams and may delete the temporary files,
 * so Open must come before any Write.
 */
using System;
using System.IO;
using System.IO.Compression;

using Mercury.Lib.LowLevel.Command;
using SharedLibs;

using Mercury.Lib.LowLevel.Communicator.Exceptions;
using Mercury.Lib.HighLevel.Tool;
using System.Linq;


namespace Mercury.Lib.LowLevel.Communicator
{
    /// <summary>
    /// Command replies are built in memory as byte arrays that start with 0xFF, 0xAA and the
    /// command byte. Nothing is ever sent over a link.
    /// </summary>
    public class FileCommunicator : ICommunicator
    {
        /// <summary>
        /// These four switches are static, so every instance shares them. Changing one affects
        /// every open communicator.
        /// </summary>
        public static bool UNIT_TESTING = false;
        public static bool DELETE_TEMP_MEMORY_FILES = true;
        /// <summary>
        /// When UNIT_TESTING is true and DELETE_TEMP_MEMORY_FILES is false, Open indexes this array
        /// once per input file to get the unpacked file path. It must then hold at least as many
        /// entries as there are input files.
        /// </summary>
        public static String[] MEMORY_FILES_TO_SAVE = null;
        public static bool RETURN_EMPTY_BYTES_ON_FAILURE = false;

        /// <summary>
        /// Filenames, FileStreams, BinaryReaders and BinaryWriters are parallel arrays of this
        /// length, filled by Open in the order the file names were passed. After Open, Filenames
        /// holds the temporary paths, not the input paths.
        /// </summary>
        private int NumberOfFiles;
        private string[] Filenames;
        private FileStream[] FileStreams;
        private BinaryReader[] BinaryReaders;
        private BinaryWriter[] BinaryWriters;
        /// <summary>
        /// These alias the last entry of BinaryReaders and BinaryWriters when that file is FRAM or
        /// I-Flash; otherwise they stay null. The range loops compare against the reader to skip
        /// that file.
        /// </summary>
        private BinaryReader IFlashFRAMBinaryReader;
        private BinaryWriter IFlashFRAMBinaryWriter;
        private bool HasIFlashOrFRAM = false;

        public event CommunicatorAsyncDataReceivedEventHandler CommunicatorAsyncDataReceivedEvent
        {
            add
            {
                // Adding or removing a handler always throws, because nothing here produces
                // asynchronous data.
                throw new NotSupportedException();
            }
            remove
            {
                throw new NotSupportedException();
            }
        }

        public bool IsConnected { get; set; }
        public ICommWriter CommWriter { get; private set; }
        public object AsyncDataReceived { get; private set; }
        public double Timeout { get; private set; }
        public int NumberOfRetries { get; private set; }
        public object Tag { get; set; }

        /// <summary>
        /// Holds the 11-byte reply to the GetToolID command. GetToolIDFromFilenames fills it, and
        /// Open may overwrite index 6 afterwards.
        /// </summary>
        private byte[] ToolIDBuffer = new byte[11];

        public byte[] DataRecieved
        {
            get
            {
                return null;
            }
        }

        public long FileSize
        {
            get
            {
                try
                {
                    // Reports the length of the first unpacked file only. It returns 0 unless at
                    // least two files are open, and also returns 0 if the stream throws.
                    if (FileStreams != null && FileStreams.Length > 1)
                        return FileStreams[0].Length;
                    return 0;
                }
                catch { return 0; }
            }
        }

        public FileCommunicator()
        {
            CommWriter = null;
            AsyncDataReceived = null;
            Timeout = 0;
            NumberOfRetries = 0;
            Tag = null;
        }

        public bool Open(params object[] args)
        {
            // Only a string[] is accepted. Any other array type passed through params fails the
            // type check below.
            if (args == null)
                throw new ArgumentNullException("ERROR: arguments can't be null");

            if ( !(args is String[]) )
                throw new ArgumentException("ERROR: the argument must be a type of string[]");

            try
            {
                // Parses the file names before any file is touched. A name mismatch returns false
                // without setting IsConnected.
                if (!GetToolIDFromFilenames(args as string[]))
                {
                    return false;
                }

                string[] filenames = args as string[];

                NumberOfFiles = filenames.Length;
                Filenames = new string[NumberOfFiles];
                FileStreams = new FileStream[NumberOfFiles];
                BinaryReaders = new BinaryReader[NumberOfFiles];
                BinaryWriters = new BinaryWriter[NumberOfFiles];

                // Decompression is copied in 64 KiB chunks, so a large dump is never held in
                // memory all at once.
                int CHUNK_SIZE = 0x10000;
                byte[] buffer = new byte[CHUNK_SIZE];

                for (int i = 0; i < NumberOfFiles; i++)
                {
                    if (i == NumberOfFiles - 1)
                    {
                        // Only the last file name is checked for the FRAM or I-Flash marker. Files
                        // with the marker in any other position are treated as ordinary memory.
                        if (filenames[i].Contains(".FR.bin") || filenames[i].Contains(".IF.bin"))
                        {
                            // Sets index 6 of the tool ID to the number of files minus the
                            // FRAM/I-Flash one. For example, three files give 2.
                            // GetToolIDFromFilenames runs before this flag is set, so this line is
                            // what makes the count exclude that file.
                            this.HasIFlashOrFRAM = true;
                            // Add in the tag count for the mote command response.
                            ToolIDBuffer[6] = (byte)(filenames.Length - 1);
                        }
                    }

                    string tempname;

                    if (!UNIT_TESTING || DELETE_TEMP_MEMORY_FILES)
                    {
                        // Path.GetTempFileName creates an empty file, and FileMode.Create below
                        // then truncates and fills it.
                        tempname = Path.GetTempFileName();
                    }
                    else
                    {
                        tempname = MEMORY_FILES_TO_SAVE[i];
                    }

                    using (FileStream fs = new FileStream(filenames[i], FileMode.Open))
                    {
                        using (GZipStream gs = new GZipStream(fs, CompressionMode.Decompress))
                        {
                            using (BinaryReader br = new BinaryReader(gs))
                            {
                                using (FileStream tempfs = new FileStream(tempname, FileMode.Create))
                                {
                                    while (true)
                                    {
                                        int readbytes = br.Read(buffer, 0, CHUNK_SIZE);

                                        // BinaryReader.Read returns 0 only at the end of the
                                        // decompressed stream, which ends the copy.
                                        if (readbytes <= 0)
                                        {
                                            break;
                                        }

                                        tempfs.Write(buffer, 0, readbytes);
                                    }
                                }
                            }
                        }
                    }

                    Filenames[i] = tempname;
                }

                // The streams are opened in a second pass, after every file has been unpacked, so
                // a decompression failure leaves no open streams behind. Any exception in either
                // pass is caught and leaves IsConnected false.
                for (int i = 0; i < NumberOfFiles; i++)
                {
                    // A reader and a writer share each FileStream, so they share one position.
                    // Each handler seeks before it reads or writes.
                    FileStreams[i] = new FileStream(Filenames[i], FileMode.Open, FileAccess.ReadWrite);
                    BinaryReaders[i] = new BinaryReader(FileStreams[i]);
                    BinaryWriters[i] = new BinaryWriter(FileStreams[i]);

                    if (i == NumberOfFiles - 1 && HasIFlashOrFRAM)
                    {
                        this.IFlashFRAMBinaryReader = this.BinaryReaders[i];
                        this.IFlashFRAMBinaryWriter = this.BinaryWriters[i];
                    }
                }

                this.IsConnected = true;
            }
            catch (Exception)
            {
                this.IsConnected = false;
            }

            return IsConnected;
        }

        /// <summary>
        /// The identifier is the third part of a file name without its extension, split on '-' and
        /// '.'. For "A-B-1A3.bin" that is "1A3", which GetIntFromHexString turns into 419. Two
        /// bytes of that value become the product ID and serial number. The method returns false if
        /// the first name cannot be parsed, or if a later name gives a different pair. A later name
        /// that cannot be parsed throws, and Open turns that into a failed connect.
        /// </summary>
        private bool GetToolIDFromFilenames(string[] filenames)
        {
            byte product_id_alt = 0;
            byte serial_number_alt = 0;

            try
            {
                string[] nameParts = Path.GetFileNameWithoutExtension(filenames[0]).Split('-', '.');

                int productID = this.GetIntFromHexString(nameParts[2]);
                product_id_alt = ByteUtilities.GetSingleByteFromInt32(productID, 2);
                serial_number_alt = ByteUtilities.GetSingleByteFromInt32(productID, 1);
            }
            catch
            {
                return false;
            }

            for (int i = 1; i < filenames.Length; i++)
            {
                string[] nameParts = Path.GetFileNameWithoutExtension(filenames[i]).Split('-', '.');

                int productID = this.GetIntFromHexString(nameParts[2]);
                byte new_product_id_alt = ByteUtilities.GetSingleByteFromInt32(productID, 2);
                byte new_serial_number_alt = ByteUtilities.GetSingleByteFromInt32(productID, 1);

                if (product_id_alt != new_product_id_alt)
                {
                    return false;
                }

                if (serial_number_alt != new_serial_number_alt)
                {
                    return false;
                }
            }

            // The header bytes and the hardware revision are fixed values. Only the product ID,
            // file count, build date and serial number depend on the input.
            ToolIDBuffer[0] = 0xFF;
            ToolIDBuffer[1] = 0xaa;
            ToolIDBuffer[2] = 0x40; //64
            ToolIDBuffer[3] = 0x00;
            ToolIDBuffer[4] = 0x06;
            ToolIDBuffer[5] = product_id_alt; //Product ID
            //File FileStreams.Length + HasIFlashOrFRAM stuff
            if (this.HasIFlashOrFRAM)
            {
                // When Open calls this method the flag is still false, so this branch runs only if
                // the same instance was opened before with an FRAM/I-Flash file.
                ToolIDBuffer[6] = (byte)(filenames.Length - 1);
            }
            else
            {
                ToolIDBuffer[6] = (byte)(filenames.Length);
            }
            
            ToolIDBuffer[7] = 0x00; //Hardware Revision
            // The year is stored as an offset from 2000, and the week is the day of the year
            // divided by 7 with integer division. For example, day 10 gives week 1.
            ToolIDBuffer[8] = (byte)(DateTime.Today.Year - 2000); //Year Manufactured
            ToolIDBuffer[9] = (byte)(DateTime.Today.DayOfYear / 7); //Week Manufactured
            ToolIDBuffer[10] = serial_number_alt; //Serial Number

            return true;
        }

        /// <summary>
        /// Reads the string most significant digit first, starting from a place value of 16 to the
        /// power of the length minus 1. For "1A3": 1×256 + 10×16 + 3×1 = 419. An empty string gives
        /// a place value of (int)0.0625 = 0, so the loop does not run and the method returns 0. Any
        /// character other than 0-9, A-F or a-f throws ArgumentException.
        /// </summary>
        private int GetIntFromHexString(string hexString)
        {
            // Assumes first byte is about 0-f, or that this is only 3 bytes or less in length
            int factor = (int)Math.Pow(16, (hexString.Length - 1));
            int startLoc = 0;
            int decimalValue = 0;

            for (int charPos = startLoc; charPos < hexString.Length; charPos++)
            {
                char hexDigit = hexString[charPos];
                byte decimalDigit;

                if (hexDigit >= '0' && hexDigit <= '9')
                {
                    decimalDigit = (byte)(hexDigit - '0');
                }
                else if (hexDigit >= 'A' && hexDigit <= 'F')
                {
                    decimalDigit = (byte)(hexDigit - 'A' + 10);
                }
                else if (hexDigit >= 'a' && hexDigit <= 'f')
                {
                    decimalDigit = (byte)(hexDigit - 'a' + 10);
                }
                else
                {
                    throw new ArgumentException("ERROR: the specified string is in hexadecimal string.");
                }

                decimalValue = decimalValue + decimalDigit * factor;
                factor = factor / 16;
            }
            return decimalValue;
        }

        public void Close()
        {
            try
            {
                // Each reader, writer and stream is closed for every file that Open set up.
                // IsConnected is cleared even if one of these calls throws, and the exception
                // still propagates.
                for (int i = 0; i < NumberOfFiles; i++)
                {
                    BinaryReaders[i].Close();
                    BinaryWriters[i].Close();
                    FileStreams[i].Close();
                    FileStreams[i].Dispose();

                    // With this flag false the unpacked files stay on disk. That includes paths
                    // taken from Path.GetTempFileName when unit testing is off.
                    if (DELETE_TEMP_MEMORY_FILES)
                    {
                        File.Delete(Filenames[i]);
                    }
                }
            }
            finally
            { this.IsConnected = false; }
        }


        public void WriteAsync(ILLCommand llcommand)
        {
            throw new NotSupportedCommandException();
        }

        /// <summary>
        /// The checks run in a fixed order. A GetToolID command byte wins over its type, and a
        /// command that implements ILLReadCommand or ILLWriteCommand goes to the generic read or
        /// write handler before the more specific type checks further down. A command that matches
        /// none of them throws SkipCommandException.
        /// </summary>
        public byte[] Write(ILLCommand llcommand)
        {
            if (llcommand.CommandByte == LLCommandType.GetToolID)
            {
                return this.HandleGetToolIDCommand();
            }
            if (llcommand is ILLReadCommand)
            {
                return HandleReadCommand(llcommand);
            }
            if (llcommand is ILLWriteCommand)
            {
                return HandleWriteCommand(llcommand);
            }
            if (llcommand is LLReadIFlashTagCommand)
            {
                return HandleReadTagCommand(llcommand);
            }
            if (llcommand is LLWriteIFlashTagCommand)
            {
                return HandleWriteTagCommand(llcommand);
            }
            if (llcommand is LLReadFirstByteOfSectors)
            {
                return this.HandleReadFirstByteOfSectors(llcommand);
            }

            throw new SkipCommandException();
        }

        private byte[] HandleGetToolIDCommand()
        {
            return this.ToolIDBuffer;
        }

        /// <summary>
        /// Returns a 5-byte header plus length data bytes. Bytes 3 and 4 carry the length from
        /// GetSingleByteFromInt32 positions 2 and 1.
        /// </summary>
        private byte[] HandleReadCommand(ILLCommand llcommand)
        {
            bool EnforceBinaryReader = false;

            try
            {
                ILLReadCommand command = llcommand as ILLReadCommand;
                int address = command.Address;
                int length = command.Length;

                // A negative address sends the request to the FRAM/I-Flash file. The address is
                // rebuilt from two bytes as 256 × first + second; for example, bytes 0x01 and 0x20
                // give 288.
                if (address < 0)
                {
                    EnforceBinaryReader = true;

                    address = (256 * ByteUtilities.GetSingleByteFromInt32(address, 2)) + ByteUtilities.GetSingleByteFromInt32(address, 1);
                }

                // FRAM read commands also go to that file. The exception is unit testing without
                // an FRAM/I-Flash file, where they fall through to the ordinary address space.
                if (command is LLReadFRAMBytesCommand)
                {
                    EnforceBinaryReader = true;
                    if (UNIT_TESTING == true && this.HasIFlashOrFRAM == false)
                    {
                        EnforceBinaryReader = false;
                    }
                }

                byte[] readResponse = new byte[length + 5];

                // build header for any fail block too
                readResponse[0] = 0xFF;
                readResponse[1] = 0xAA;
                readResponse[2] = llcommand.CommandByte;
                readResponse[3] = ByteUtilities.GetSingleByteFromInt32(length, 2);
                readResponse[4] = ByteUtilities.GetSingleByteFromInt32(length, 1);

                if (EnforceBinaryReader)
                {
                    //
                    // FRAM and IFlash
                    //
                    if (this.HasIFlashOrFRAM == true)
                    {
                        long beginAddress = 0;
                        long endAddress = this.IFlashFRAMBinaryReader.BaseStream.Length;
                     
                        // FRAM/I-Flash addresses start at 0 within that single file. An address
                        // outside it falls through to the 0xFF-filled reply, because
                        // EnforceBinaryReader is set.
                        if (address >= beginAddress && address < endAddress)
                        {
                            long relativeaddress = address - beginAddress;
                            this.IFlashFRAMBinaryReader.BaseStream.Seek(relativeaddress, SeekOrigin.Begin);
                            this.IFlashFRAMBinaryReader.Read(readResponse, 5, length);

                            return readResponse;
                        }
                    }
                }
                else
                {
                    long beginAddress = 0;
                    long endAddress = 0;

                    //
                    // Thinks / NONFBLA
                    //
                    for (int i = 0; i < NumberOfFiles; i++)
                    {
                        // Don't do I-Flash
                        if (BinaryReaders[i] == IFlashFRAMBinaryReader)
                            continue;

                        endAddress += BinaryReaders[i].BaseStream.Length;

                        if (address >= beginAddress && address < endAddress)
                        {
                            long relativeaddress = address - beginAddress;

                            BinaryReaders[i].BaseStream.Seek(relativeaddress, SeekOrigin.Begin);
                            BinaryReaders[i].Read(readResponse, 5, length);

                            return readResponse;
                        }

                        beginAddress = endAddress;
                    }
                }
            }
            catch
            {
                // Any exception while seeking or reading, including a wrong command type, is
                // reported as CommunicationException.
                throw new CommunicationException();
            }

            // When no file holds the address, or the request targeted FRAM/I-Flash, a header followed by
            // length bytes of 0xFF is returned in place of null.
            if (RETURN_EMPTY_BYTES_ON_FAILURE || EnforceBinaryReader)
            {
                ILLReadCommand command = llcommand as ILLReadCommand;
                int address = command.Address;
                int length = command.Length;

                byte[] readResponse = ByteUtilities.Create0xFFByteArray(length + 5);

                // build header for any fail block too
                readResponse[0] = 0xFF;
                readResponse[1] = 0xAA;
                readResponse[2] = llcommand.CommandByte;
                readResponse[3] = ByteUtilities.GetSingleByteFromInt32(length, 2);
                readResponse[4] = ByteUtilities.GetSingleByteFromInt32(length, 1);

                return readResponse;
            }

            return null;
        }

        /// <summary>
        /// Uses the same address routing as HandleReadCommand, but writes length bytes from the
        /// command buffer, starting at DataStartIndex. It returns a fixed 6-byte reply when the
        /// address is in range and null when it is not.
        /// </summary>
        private byte[] HandleWriteCommand(ILLCommand llcommand)
        {
            bool EnforceBinaryReader = false;

            try
            {
                ILLWriteCommand command = llcommand as ILLWriteCommand;
                int address = command.Address;
                int length = command.Length;
                int dataStartIndex = command.DataStartIndex;

                // A negative address is rebuilt from two bytes the same way as for reads. Here, an
                // FRAM/I-Flash address that is out of range returns null rather than a filled
                // reply.
                if (address < 0)
                {
                    EnforceBinaryReader = true;

                    address = (256 * ByteUtilities.GetSingleByteFromInt32(address, 2)) + ByteUtilities.GetSingleByteFromInt32(address, 1);
                }

                if (command is LLWriteFRAMBytesCommand)
                {
                    EnforceBinaryReader = true;
                    if (UNIT_TESTING == true && this.HasIFlashOrFRAM == false)
                    {
                        EnforceBinaryReader = false;
                    }
                }

                byte[] response = new byte[6];

                response[0] = 0xFF;
                response[1] = 0xAA;
                response[2] = llcommand.CommandByte;
                response[3] = 0;
                response[4] = 1;
                response[5] = 0xFA;

                if (EnforceBinaryReader)
                {
                    //
                    // FRAM and IFlash
                    //
                    if (this.HasIFlashOrFRAM == true)
                    {
                        long beginAddress = 0;
                        long endAddress = this.IFlashFRAMBinaryWriter.BaseStream.Length;

                        if (address >= beginAddress && address < endAddress)
                        {
                            long relativeaddress = address - beginAddress;
                            this.IFlashFRAMBinaryWriter.BaseStream.Seek(relativeaddress, SeekOrigin.Begin);
                            this.IFlashFRAMBinaryWriter.Write(command.CommandBuffer, dataStartIndex, length);

                            return response;
                        }
                    }
                }
                else
                {
                    long beginAddress = 0;
                    long endAddress = 0;

                    //
                    // Thinks / NONFBLA
                    //
                    for (int i = 0; i < NumberOfFiles; i++)
                    {
                        endAddress += BinaryWriters[i].BaseStream.Length;

                        if (address >= beginAddress && address < endAddress)
                        {
                            long relativeaddress = address - beginAddress;

                            this.BinaryWriters[i].BaseStream.Seek(relativeaddress, SeekOrigin.Begin);
                            this.BinaryWriters[i].Write(command.CommandBuffer, dataStartIndex, length);

                            return response;
                        }

                        beginAddress = endAddress;
                    }
                }
            }
            catch
            {
                throw new CommunicationException();
            }
            return null;
        }

        /// <summary>
        /// Loads the whole FRAM/I-Flash file, parses it into IFlash tags, and returns the data for
        /// the requested tag. Without that file, or when the tag is absent, length stays 0 and the
        /// reply is just the 9-byte header.
        /// </summary>
        private byte[] HandleReadTagCommand(ILLCommand llcommand)
        {
            try
            {
                LLReadIFlashTagCommand command = llcommand as LLReadIFlashTagCommand;
                
                ushort tag = command.Tag;
                ushort length = 0;
                
                byte[] data = null;

                if (this.HasIFlashOrFRAM)
                {
                    BinaryReader br = this.IFlashFRAMBinaryReader;
                    byte[] buffer = new byte[br.BaseStream.Length];
                    br.BaseStream.Seek(0, SeekOrigin.Begin);
                    br.Read(buffer, 0, buffer.Length);

                    IFlash iflash = new IFlash(buffer);
                    
                    if (iflash.Tags.ContainsKey(tag))
                    {
                        data = iflash.Tags[tag].data;
                        length = (ushort)data.Length;
                    }
                }

                // Bytes 3 and 4 hold length + 4, because the payload also carries the 2-byte tag
                // and the 2-byte data length before the data. For a 10-byte tag the reply is 19
                // bytes and the size field is 14.
                byte[] readResponse = new byte[length + 5 + 4];

                // build header for any fail block too
                readResponse[0] = 0xFF;
                readResponse[1] = 0xAA;
                readResponse[2] = llcommand.CommandByte;
                readResponse[3] = ByteUtilities.GetSingleByteFromInt32(length + 4, 2);
                readResponse[4] = ByteUtilities.GetSingleByteFromInt32(length + 4, 1);
                readResponse[5] = ByteUtilities.GetSingleByteFromInt32(tag, 2);
                readResponse[6] = ByteUtilities.GetSingleByteFromInt32(tag, 1);
                readResponse[7] = ByteUtilities.GetSingleByteFromInt32(length, 2);
                readResponse[8] = ByteUtilities.GetSingleByteFromInt32(length, 1);

                if (length > 0)
                {
                    Array.Copy(data, 0, readResponse, 9, length);
                }

                return readResponse;
            }
            catch
            {
                throw new CommunicationException();
            }

            return null;
        }

        /// <summary>
        /// Copies length bytes from the command buffer, starting at DataStartIndex, then replaces
        /// or adds that tag in the parsed FRAM/I-Flash image. The full tag set is re-serialized and
        /// written back from offset 0. Without that file nothing is stored, but the same fixed
        /// reply is still returned.
        /// </summary>
        private byte[] HandleWriteTagCommand(ILLCommand llcommand)
        {
            try
            {
                LLWriteIFlashTagCommand command = llcommand as LLWriteIFlashTagCommand;
                
                ushort length = (ushort)command.Length;
                ushort tag = command.Tag;
                int data_startIndex = command.DataStartIndex;

                byte[] data = new byte[length];
                Array.Copy(command.CommandBuffer, data_startIndex, data, 0, length);

                if (this.HasIFlashOrFRAM)
                {
                    BinaryReader br = this.IFlashFRAMBinaryReader;
                    byte[] buffer = new byte[br.BaseStream.Length];
                    br.BaseStream.Seek(0, SeekOrigin.Begin);
                    br.Read(buffer, 0, buffer.Length);

                    IFlash iflash = new IFlash(buffer);
                    iflash.Tags[tag] = new Tag(tag, data);

                    BinaryWriter bw = this.IFlashFRAMBinaryWriter;
                    bw.BaseStream.Seek(0, SeekOrigin.Begin);
                    // The write starts at offset 0 and the stream length is not changed. If the
                    // new image is shorter than the file, the old bytes beyond it remain.
                    bw.Write(IFlash.GetBytesFromTags(iflash.Tags));
                }

                return new byte[] { 0xFF, 0xAA, llcommand.CommandByte, 0x00, 0x01, 0xAA };
            }
            catch
            {
                throw new CommunicationException();
            }

            return null;
        }

        /// <summary>
        /// Returns the first byte of NumOfSectors consecutive 65536-byte sectors, starting at
        /// SectorID. SectorID 2 starts at address 131072. Routing uses the same combined range as
        /// ordinary reads, skipping FRAM/I-Flash.
        /// </summary>
        public byte[] HandleReadFirstByteOfSectors(ILLCommand llcommand)
        {
            try
            {
                LLReadFirstByteOfSectors Llreadfirstbyte = llcommand as LLReadFirstByteOfSectors;

                uint numOfSectors = Llreadfirstbyte.NumOfSectors;
                long address = Llreadfirstbyte.SectorID * 65536u;

                byte[] readResponse = new byte[Llreadfirstbyte.NumOfSectors + 5];

                readResponse[0] = 0xFF;
                readResponse[1] = 0xAA;
                readResponse[2] = llcommand.CommandByte;
                readResponse[3] = ByteUtilities.GetSingleByteFromUInt32(numOfSectors, 2);
                readResponse[4] = ByteUtilities.GetSingleByteFromUInt32(numOfSectors, 1);

                long beginAddress = 0;
                long endAddress = 0;

                for (int i = 0; i < NumberOfFiles; i++)
                {
                    // Don't do I-Flash
                    if (BinaryReaders[i] == IFlashFRAMBinaryReader)
                        continue;

                    endAddress += BinaryReaders[i].BaseStream.Length;

                    if (address >= beginAddress && address < endAddress)
                    {
                        long relativeaddress = address - beginAddress;

                        BinaryReaders[i].BaseStream.Seek(relativeaddress, SeekOrigin.Begin);

                        // After each 1-byte read the position is one past the sector start, so
                        // seeking 65535 forward lands on the next sector start. All sectors are
                        // read from the file that holds the first one, and reads past its end
                        // leave zero bytes in the reply.
                        for (int j = 0; j < numOfSectors; j++)
                        {
                            BinaryReaders[i].Read(readResponse, 5 + j, 1);
                            BinaryReaders[i].BaseStream.Seek(65535, SeekOrigin.Current);
                        }

                        return readResponse;
                    }

                    beginAddress = endAddress;
                }
            }
            catch
            {
                throw new CommunicationException();
            }

            return null;
        }

        #region NOTIMPLEMENTED
        /// <summary>
        /// These overloads ignore the writer, timeout and retry arguments and go through the
        /// single-argument Write.
        /// </summary>
        public byte[] Write(ILLCommand llcommand, ICommWriter commWriter)
        {
            return this.Write(llcommand);
        }

        public byte[] Write(ILLCommand llcommand, double timeout, int numberOfRetries)
        {
            return this.Write(llcommand);
        }

        public byte[] Write(ILLCommand llcommand, ICommWriter commWriter, double timeout, int numberOfRetries)
        {
            return this.Write(llcommand);
        }
        #endregion
    }
}
