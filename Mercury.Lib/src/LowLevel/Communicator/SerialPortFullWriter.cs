/*
 * Writes a whole byte buffer to a serial port in one SerialPort.Write call. It is the ICommWriter
 * that SerialCommunicator uses unless another one is passed in.
 */
using System;
using System.IO.Ports;

namespace Mercury.Lib.LowLevel.Communicator
{
    public class SerialPortFullWriter : ICommWriter
    {
        /// <summary>
        /// Takes a SerialPort and a byte[] as its two arguments, and throws ArgumentException for
        /// any other shape.
        /// </summary>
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

            // writes all of the bytes to the serial stream
            serial.Write(bytesToWrite, 0, bytesToWrite.Length);
        }
    }
}
