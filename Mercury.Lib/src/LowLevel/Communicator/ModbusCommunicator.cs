/*
 * Presents a Modbus gauge, reached over an RTU serial port or a TCP socket, through the
 * ICommunicator interface by turning each low-level command into Modbus register traffic and
 * building a reply in the 0xFF 0xAA framed byte layout that callers expect. Open stores the
 * transport and slave address, then testConnection probes the device and keeps the working
 * IModbusMaster in the shared master field. Each Write goes through setupModbusMaster, which
 * reopens the port or socket if needed, and then sends the register writes and reads for that
 * command. Block reads also copy their payload into dataRecv, which DataRecieved exposes. Open
 * must succeed before any Write, because the handlers use comm, tcp and master without null
 * checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Modbus.Device;
using Mercury.Lib.LowLevel.Command;
using Mercury.Lib.LowLevel.Communicator.Exceptions;
using SharedLibs;

namespace Mercury.Lib.LowLevel.Communicator
{
    public class ModbusCommunicator : ICommunicator
    {
        /// <summary>
        /// Subscribing or unsubscribing throws NotSupportedException, because this communicator
        /// only works synchronously.
        /// </summary>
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

        private bool _IsConnected;
        /// <summary>
        /// Only Open, testConnection and Close change this value; assigning it from outside throws.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        private bool _IsRTU;
        /// <summary>
        /// Fixed by the constructor, this selects serial RTU or TCP handling in Open,
        /// testConnection and setupModbusMaster.
        /// </summary>
        public bool IsRTU
        {
            get
            {
                return _IsRTU;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public ICommWriter CommWriter { get; private set; }

        public object AsyncDataReceived { get; private set; }

        public double Timeout { get; private set; }

        public int NumberOfRetries { get; private set; }

        public object Tag { get; set; }

        /// <summary>
        /// Only one of comm and tcp is used, depending on IsRTU; _address and _port are kept so
        /// that setupModbusMaster can build a new TcpClient after the socket drops.
        /// </summary>
        private SerialPort comm;
        private TcpClient tcp;
        private string _address;
        private int _port;

        /// <summary>
        /// Shared by every handler; it is set by testConnection and rebuilt by setupModbusMaster.
        /// </summary>
        private IModbusMaster master;

        /// <summary>
        /// Returns a copy of the payload from the last successful block read, without the 5-byte
        /// header, or null if no read has filled dataRecv yet.
        /// </summary>
        public byte[] DataRecieved
        {
            get
            {
                if (dataRecv.Count > 0)
                {
                    return dataRecv.ToArray();
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// A single array is reused and returned by every GetToolID call, so each caller gets the
        /// same instance and a later call overwrites it.
        /// </summary>
        private byte[] toolIDBuffer = new byte[11];
        private List<byte> dataRecv = new List<byte>();

        /// <summary>
        /// The value 1 is used only until Open replaces it with the caller's Modbus address.
        /// </summary>
        private byte slaveAddress = 1;

        /// <summary>
        /// Timeout, retries and writer stay at their defaults because none of the Write overloads
        /// uses them.
        /// </summary>
        public ModbusCommunicator(bool isRTU)
        {
            this.CommWriter = null;
            this.AsyncDataReceived = null;
            this.Timeout = 0.0;
            this.NumberOfRetries = 0;
            this.Tag = null;

            this._IsRTU = isRTU;
        }

        public void WriteAsync(ILLCommand llcommand)
        {
            throw new NotSupportedCommandException();
        }

        /// <summary>
        /// GetToolID is checked before the ILLReadCommand test, so a command that matches both is
        /// handled as a tool ID request; any command that matches no branch throws
        /// SkipCommandException.
        /// </summary>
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
            else if (llcommand.CommandByte == LLCommandType.PauseLoggerLogging)
            {
                return HandlePauseLogging(llcommand);
            }
            else if (llcommand.CommandByte == LLCommandType.CheckLoggerLoggingStatus)
            {
                return HandleCheckLogging(llcommand);
            }
            else if (llcommand is LLModbusPassThroughCommand)
            {
                return HandleModbusPassThrough(llcommand as LLModbusPassThroughCommand);
            }
            else
            {
                throw new SkipCommandException();
            }
        }

        /// <summary>
        /// The writer, timeout and retry arguments are ignored, so every overload behaves like
        /// Write(llcommand).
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

        /// <summary>
        /// RTU expects (SerialPort, byte address) and TCP expects (string host, int port, byte
        /// address); the checks use exact boxed types, so a plain int literal given as the address
        /// fails the byte test.
        /// </summary>
        public bool Open(params object[] args)
        {
            if (args == null)
                throw new ArgumentException("ERROR: arguments can't be null");

            if (IsRTU)
            {
                if (args.Length != 2)
                    throw new ArgumentException("ERROR: arguments length must be 2");
                if (!(args[0] is SerialPort))
                    throw new ArgumentException("ERROR: the first argument must be a serial port");
                if (!(args[1] is byte))
                    throw new ArgumentException("ERROR: the second argument must be the Modbus Address");

                this.comm = args[0] as SerialPort;
                this.slaveAddress = (byte)args[1];
            }
            else
            {
                if (args.Length != 3)
                    throw new ArgumentException("ERROR: arguments length must be 3");
                if (!(args[0] is string))
                    throw new ArgumentException("ERROR: the first argument must be an IP Address");
                if (!(args[1] is int))
                    throw new ArgumentException("ERROR: the second argument must be a port number");
                if (!(args[2] is byte))
                    throw new ArgumentException("ERROR: the third argument must be the Modbus Address");

                // The TcpClient(string, int) constructor connects at once, so an unreachable host
                // throws here and the exception leaves Open directly instead of turning into a
                // false result.
                this.tcp = new TcpClient((args[0] as string), (int)args[1]);
                this._address = (args[0] as string);
                this._port = (int)args[1];
                this.slaveAddress = (byte)args[2];
            }

            return testConnection();
        }

        /// <summary>
        /// Probes the device by reading 6 input registers from address 0 and counts any non-empty
        /// reply as success. Only then is the new master stored and _IsConnected set. Any exception
        /// closes the port or socket and returns false.
        /// </summary>
        public bool testConnection()
        {
            this._IsConnected = false;

            try
            {
                IModbusMaster testMaster;

                if (IsRTU)
                {
                    comm.ReadTimeout = 1000; //initial timeout is 1000 ms
                    comm.WriteTimeout = 1000; //initial timeout is 1000 ms
                    comm.Open();
                    testMaster = ModbusSerialMaster.CreateRtu(comm);
                }
                else
                {
                    testMaster = ModbusIpMaster.CreateIp(tcp);
                }

                // this is the reading that never fails
                ushort[] testResult = testMaster.ReadInputRegisters(slaveAddress, 0, 6); // get start reg and number of regs to read

                if (testResult.Length > 0)
                {
                    this._IsConnected = true;
                    this.master = testMaster;
                    return true;
                }
                else
                {
                    // An empty reply closes only the serial port; on TCP the client is left open.
                    if (IsRTU)
                        comm.Close();
                }
            }
            catch (Exception)
            {
                if (IsRTU && comm != null && comm.IsOpen)
                    comm.Close();
                else if (!IsRTU && tcp != null)
                    tcp.Close();
                return false;
            }
            return false;
        }

        /// <summary>
        /// Reconnects lazily before each transaction. A closed serial port is reopened and a new
        /// RTU master is built. A socket that reports it is disconnected is closed and replaced,
        /// and a new IP master is created from the new client.
        /// </summary>
        private void setupModbusMaster()
        {
            if (IsRTU)
            {
                if (!comm.IsOpen)
                {
                    master = null;
                    comm.Open();
                }

                if (master == null)
                {
                    master = ModbusSerialMaster.CreateRtu(comm);
                }
            }
            else
            {
                if (!tcp.Connected)
                {
                    tcp.Close();
                    tcp = new TcpClient(_address, _port);
                    master = ModbusIpMaster.CreateIp(tcp);
                }
            }
        }

        /// <summary>
        /// Errors raised while closing are swallowed, and the finally block still releases
        /// resources and clears _IsConnected. Open must be called again, with new transport
        /// objects, before the next Write.
        /// </summary>
        public void Close()
        {
            try
            {
                if (comm != null && comm.IsOpen)
                {
                    comm.Close();
                }

                if (tcp != null)
                {
                    tcp.Close();
                }
            }
            catch
            { }
            finally
            {
                if (comm != null)
                {
                    comm.Dispose();
                }

                if (tcp != null)
                {
                    if (master != null)
                    {
                        master.Dispose();
                    }
                    tcp = null;
                }

                this._IsConnected = false;
            }
        }

        /// <summary>
        /// Reads two holding registers and unpacks them into four bytes for the tool ID reply. The
        /// date-based defaults are used only if the reply is not exactly two registers long.
        /// </summary>
        byte[] HandleGetToolIDCommand()
        {
            this.setupModbusMaster();

            byte gaugeType = 0xC3; // default value until updated
            byte gaugeType2 = 0xFF; // default value until updated
            byte year = (byte)(DateTime.Today.Year - 2000); // default value - current system year
            // The year and week defaults come from the current date; for example, day 45 of a year
            // gives week 45 / 7 = 6.
            byte week = (byte)(DateTime.Today.DayOfYear / 7); // default value - current system week number

            // Read two holding registers starting at 0
            UInt16[] regs = master.ReadHoldingRegisters(slaveAddress, 0, 2);

            if (regs != null && regs.Length == 2)
            {
                byte[] b = new byte[4];
                // reg1 -> Gauge Type
                // reg2 -> reserved
                // reg3 -> Year
                // reg4 -> Week
                for (int i = 0; i < 2; i++)
                {
                    // Puts the high byte first: on a little-endian machine, register 0xC3FF gives
                    // GetBytes [0xFF, 0xC3], which is stored as b[0]=0xC3 and b[1]=0xFF.
                    byte[] val = BitConverter.GetBytes(regs[i]);
                    b[i * 2] = val[1];
                    b[i * 2 + 1] = val[0];
                }


                gaugeType = b[0];
                gaugeType2 = b[1];
                year = b[2];
                week = b[3];

                // if Gauge type retrieved is for MCC gauges, set Gauge type2 to 0xFF
                if (gaugeType == 0xC3 || gaugeType == 0xC4)
                {
                    gaugeType2 = 0xFF;
                }
            }

            // Builds the fixed 11-byte reply; only bytes 5, 8, 9 and 10 change from call to call.
            this.toolIDBuffer[0] = 0xFF;
            this.toolIDBuffer[1] = 0xAA;
            this.toolIDBuffer[2] = 0x40;
            this.toolIDBuffer[3] = 0x00;
            this.toolIDBuffer[4] = 0x06;
            this.toolIDBuffer[5] = gaugeType;
            this.toolIDBuffer[6] = 0x01;
            this.toolIDBuffer[7] = 0xBA;
            this.toolIDBuffer[8] = year;
            this.toolIDBuffer[9] = week;
            this.toolIDBuffer[10] = gaugeType2;

            return toolIDBuffer;
        }

        /// <summary>
        /// Writes the fixed three-register block at 0xFFDC, then polls the status register at
        /// 0xFFFF up to 8 times, one second apart, until bit 0x02 appears. The reply's last byte is
        /// 0x55 if the logger paused and 0x00 if it did not pause within about eight seconds.
        /// </summary>
        byte[] HandlePauseLogging(ILLCommand lLCommand)
        {
            this.setupModbusMaster();

            // Unlock Datalog Command page by writing to modbus address 0xFFDC.
            ushort regId = 0xFFDC;
            ushort[] dataCommand = new ushort[3];
            dataCommand[0] = 0xD68A;
            dataCommand[1] = 0xF1F1;
            dataCommand[2] = 0x0000;
            master.WriteMultipleRegisters(slaveAddress, regId, dataCommand);
            
            // keep on checking and update return value
            bool isPaused = false;
            for (int timeOut = 0;timeOut<8;timeOut++)
            {
                UInt16[] dataStatusRegs = master.ReadHoldingRegisters(slaveAddress, 0xFFFF, 0x01);
                byte[] data = BitConverter.GetBytes(dataStatusRegs[0]);
                // Bit 0x02 is tested in both bytes of the status register, so the result does not
                // depend on which half the gauge uses.
                if (data[0] != 0 && (data[0] & 0x02) != 0)
                {
                    isPaused = true;
                }

                if (data[1] != 0 && (data[1] & 0x02) != 0)
                {
                    isPaused = true;
                }

                if (isPaused)
                {
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }
            
            // The 6-byte reply echoes the command byte, followed by a one-byte payload length
            // (0x00, 0x01) and the status byte.
            byte[] data1 = new byte[6];
            data1[0] = 0xFF;
            data1[1] = 0xAA;
            data1[2] = lLCommand.CommandByte;
            data1[3] = 0x00;
            data1[4] = 0x1;
            if (isPaused)
            {
                data1[5] = 0x55;
            }
            else
            {
                data1[5] = 0x00;
            }
            return data1;
        }

        /// <summary>
        /// Polls the status register up to 8 times, one second apart, and stops early once logging
        /// bit 0x10 is set and pause bit 0x02 is clear. The reply's last byte is 0xAA in that case
        /// and 0x00 otherwise.
        /// </summary>
        byte[] HandleCheckLogging(ILLCommand lLCommand)
        {
            this.setupModbusMaster();
            bool isLogging = false;
            bool isPaused = false;

            for (int timeOut = 0; timeOut < 8; timeOut++)
            {
                UInt16[] dataStatusRegs = master.ReadHoldingRegisters(slaveAddress, 0xFFFF, 0x01);
                byte[] data = BitConverter.GetBytes(dataStatusRegs[0]);

                // Each non-zero byte overwrites both flags, so when both bytes are non-zero,
                // data[1] decides the result; a zero byte leaves the flags from the previous check
                // unchanged.
                if (data[0] != 0)
                {
                    if ((data[0] & 0x10) != 0)
                    {
                        isLogging = true;
                    }
                    else
                    {
                        isLogging = false;
                    }

                    if ((data[0] & 0x02) != 0) // has the log bit paused
                    {
                        isPaused = true;
                    }
                    else
                    {
                        isPaused = false;
                    }
                }
                if (data[1] != 0)
                {
                    if ((data[1] & 0x10) != 0)
                    {
                        isLogging = true;
                    }
                    else
                    {
                        isLogging = false;
                    }

                    if ((data[1] & 0x02) != 0) // has the log bit paused
                    {
                        isPaused = true;
                    }
                    else
                    {
                        isPaused = false;
                    }
                }
                if (isLogging && !isPaused)
                {
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }

            byte[] data1 = new byte[6];
            data1[0] = 0xFF;
            data1[1] = 0xAA;
            data1[2] = lLCommand.CommandByte;
            data1[3] = 0x00;
            data1[4] = 0x1;
            if ((isLogging) && (!isPaused))
            {
                data1[5] = 0xAA;
            }
            else
            {
                data1[5] = 0x00;
            }
            return data1;
        }

        /// <summary>
        /// Maps the pass-through command byte to an internal command code and optional data word,
        /// writes them as a three-register block at 0xFFDC, then waits up to 8 seconds for the
        /// status register to read 0. The reply status is always 0x00, whether or not the status
        /// register cleared.
        /// </summary>
        byte[] HandleModbusPassThrough(LLModbusPassThroughCommand llCommand)
        {
            byte addr = llCommand.GaugeAddress;
            byte cmd = 0;
            ushort data = 0;
            int numRegs = 3;

            switch (llCommand.CommandByte) // Internal Calibrations 
            {
                case 212: // Save Changes To NVM
                    cmd = 0x40; // Save to NVM
                    break;
                case 210: // Load Current Values To Edit Registers
                    cmd = 0x30; // Load Current to Edit 
                    // Only the high byte of the data word is set; for example, a buffer byte of
                    // 0x05 gives 0x0500.
                    data = (ushort)(llCommand.CommandBuffer[llCommand.DataStartIndex + 2] * 0x100);
                    break;
                case 208: // Update Atm Calibration
                    cmd = 0x01; // Update Atm Calibration
                    // Two buffer bytes form a big-endian word; for example, 0x12 and 0x34 give
                    // 0x1234.
                    data = (ushort)(llCommand.CommandBuffer[llCommand.DataStartIndex + 2] * 0x100 + llCommand.CommandBuffer[llCommand.DataStartIndex + 3]);
                    break;
                case 213:
                    // Factory LowVolt Reset
                    cmd = 0xAB;
                    break;
                default:
                    throw new SkipCommandException();
            }

            // Modbus Unlock code for calibration
            ushort regId = 0xFFDC;
            ushort[] registers = new ushort[numRegs];
            registers[0] = 0xD68A;              // FFDC start address
            // The gauge address sits in the high byte and the command code in the low byte; for
            // example, address 2 with cmd 0x40 gives 0x0240.
            registers[1] = (ushort)(addr * 0x100 + cmd); // FFDD unlock code
            registers[2] = data;          // FFDE data value to update
            master.WriteMultipleRegisters(slaveAddress, regId, registers);

            for (int timeOut = 0; timeOut < 8; timeOut++)
            {
                UInt16[] dataStatusRegs = master.ReadHoldingRegisters(slaveAddress, 0xFFFF, 1);
                if (dataStatusRegs[0] == 0)
                {
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }

            byte[] dataRead = new byte[6];
            dataRead[0] = 0xFF;
            dataRead[1] = 0xAA;
            dataRead[2] = llCommand.CommandByte;
            dataRead[3] = 0x00;
            dataRead[4] = 0x1;
            dataRead[5] = 0x00;
            return dataRead;
        }

        /// <summary>
        /// Reads length bytes starting at address in 64-byte Modbus blocks, places them after a
        /// 5-byte header and keeps a copy of the payload in dataRecv. Any exception, including one
        /// from requestModbusBytes, is rethrown as CommunicationException.
        /// </summary>
        byte[] HandleReadCommand(ILLCommand llcommand)
        {
            try
            {
                ILLReadCommand readCmd = llcommand as ILLReadCommand;
                int address = readCmd.Address;
                int length = readCmd.Length;

                byte[] buffer = new byte[length + 5];

                buffer[0] = 0xFF;
                buffer[1] = 0xAA;
                buffer[2] = llcommand.CommandByte;
                // The two length bytes are produced by ByteUtilities from length.
                buffer[3] = ByteUtilities.GetSingleByteFromInt32(length, 2);
                buffer[4] = ByteUtilities.GetSingleByteFromInt32(length, 1);

                // Length is assumed to be a multiple of 64; otherwise the last Array.Copy overruns
                // the buffer, is caught, and ends in CommunicationException.
                for (int i = address; i < address + length; i += 64)
                {
                    // For address 0 and length 128, blocks are requested at 0 and 64 and copied to
                    // buffer offsets 5 and 69.
                    byte[] arr = requestModbusBytes(i);
                    // A block is requested a second time if the reply is missing, has the wrong
                    // size or is flagged by Is0x00Bytes. If the second reply is still not 64
                    // bytes, that part of the buffer keeps the zeros it got when the array was
                    // created.
                    if (arr == null || arr.Length != 64 || ByteUtilities.Is0x00Bytes(arr, 0, 64))
                    {
                        arr = requestModbusBytes(i);
                    }

                    if (arr != null && arr.Length == 64)
                        Array.Copy(arr, 0, buffer, i - address + 5, 64);
                }

                dataRecv.Clear();
                for (int i = 5; i < buffer.Length; i++)
                {
                    dataRecv.Add(buffer[i]);
                }

                return buffer;
            }
            catch
            {
                throw new CommunicationException();
            }

            return null;
        }

        /// <summary>
        /// Requests one 64-byte block: writes 0x167B plus the 32-bit address at 0xFFDC, then reads
        /// 32 registers from 0xFFDF. The bytes are returned big-endian per register, null on a short
        /// reply; a failed transaction throws CommunicationException.
        /// </summary>
        private byte[] requestModbusBytes(int address)
        {
            try
            {
                this.setupModbusMaster();

                // Request the data
                int regId = 0xFFDC;
                ushort[] data = new ushort[3];
                data[0] = 0x167B;

                ushort[] addressAsRegisters = getAddressAsRegisters(address);
                data[1] = addressAsRegisters[0];
                data[2] = addressAsRegisters[1];

                master.WriteMultipleRegisters(slaveAddress, (ushort)regId, data);
                // Reads from regId + 3, which is 0xFFDF, just past the three registers written
                // above.
                ushort[] tempRet = master.ReadHoldingRegisters(slaveAddress, (ushort)(regId + 3), 32);

                // Parse the return value to put it in the 0xFF response format
                if (tempRet != null && tempRet.Length == 32)
                {
                    byte[] b = new byte[64];
                    for (int i = 0; i < 32; i++)
                    {
                        byte[] val = BitConverter.GetBytes(tempRet[i]);
                        b[i * 2] = val[1];
                        b[i * 2 + 1] = val[0];
                    }

                    return b;
                }
            }
            catch
            {
                throw new CommunicationException();
            }

            return null;
        }

        /// <summary>
        /// Splits a 32-bit address into two registers with the high word first; on a little-endian
        /// machine, 0x00012340 gives bytes [0x40, 0x23, 0x01, 0x00], so ret[0]=0x0001 and
        /// ret[1]=0x2340.
        /// </summary>
        private ushort[] getAddressAsRegisters(int address)
        {
            ushort[] ret = new ushort[2];
            byte[] addressArr = System.BitConverter.GetBytes(address);

            ret[0] = BitConverter.ToUInt16(new byte[] { addressArr[2], addressArr[3] }, 0);
            ret[1] = BitConverter.ToUInt16(new byte[] { addressArr[0], addressArr[1] }, 0);
            return ret;
        }
    }
}
