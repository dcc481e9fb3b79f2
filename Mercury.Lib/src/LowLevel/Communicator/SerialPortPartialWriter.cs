/*
 * Writes a byte buffer to a serial port in chunks of NumberOfBytesToWrite bytes, sleeping
 * MillisecondsTimeout after each chunk, including the last, when that value is positive. It is an
 * ICommWriter that can be passed to SerialCommunicator.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace Mercury.Lib.LowLevel.Communicator
{
    public class SerialPortPartialWriter : ICommWriter
    {
        public int NumberOfBytesToWrite { get; private set; }
        /// <summary>
        /// Pause in milliseconds after each chunk; 0, the one-argument constructor's default, means
        /// no pause.
        /// </summary>
        private int MillisecondsTimeout;

        public SerialPortPartialWriter(int numberOfBytesToWrite)
            : this(numberOfBytesToWrite, 0)
        {
        }

        public SerialPortPartialWriter(int numberOfBytesToWrite, int millisecondsTimeout)
        {
            NumberOfBytesToWrite = numberOfBytesToWrite;
            MillisecondsTimeout = millisecondsTimeout;
        }

        public void Write(params object[] args)
        {
            // invalid args
            if (args == null)
                throw new ArgumentException("ERROR: arguments can't be null");
            if (args.Length != 2)
                throw new ArgumentException("ERROR: arguments length must be 2");
            if (!(args[0] is SerialPort))
                throw new ArgumentException("ERROR: the first argument must be a type of SerialPort");
            if (!(args[1] is byte[]))
                throw new ArgumentException("ERROR: the second argument must be a type of byte[]");

            // local variables
            SerialPort serial = args[0] as SerialPort;
            byte[] bytesToWrite = args[1] as byte[];
            int bytesLength = bytesToWrite.Length;
            // Chunk size for every chunk except possibly the last.
            int bytesWritten = NumberOfBytesToWrite;

            // writes all of the bytes to the serial stream
            for (int i = 0; i < bytesLength; i += NumberOfBytesToWrite)
            {
                // When a chunk would reach or pass the end, only the remainder is written. For
                // example, 10 bytes in chunks of 4 are written as 4, then 4, then 2 at offset 8.
                if ((i + NumberOfBytesToWrite) >= bytesLength)
                {
                    bytesWritten = (bytesLength - i);
                }
                
                serial.Write(bytesToWrite, i, bytesWritten);
                
                if (MillisecondsTimeout > 0)
                {
                    Thread.Sleep(MillisecondsTimeout);
                }
            }
        }
    }
}
