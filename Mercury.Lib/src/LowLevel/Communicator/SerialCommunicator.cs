/*
 * Finds a serial-attached tool, opens it at a working baud rate, and exchanges framed command and
 * reply messages with it. Open either probes each port listed by WMI (or by
 * SerialPort.GetPortNames when WMI gives nothing) on thread-pool workers that race to claim the
 * shared Comm field, or probes one named port; a port whose WMI entry marks it as a PMR bridge is
 * opened directly, with no baud probe. Write sends a command through an ICommWriter and parses the
 * reply with ReceiveData, or with ReceivePMRData when _isPmr is set, retrying up to
 * NumberOfRetries times. WriteAsync sends a command and does the same parsing from the port's
 * DataReceived event, reporting through CommunicatorAsyncDataReceivedEvent. Open must succeed
 * first, because Write and WriteAsync depend on Comm and _IsConnected.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using System.Linq;
using System.Text.RegularExpressions;

using MelnoZo.Modbus;

namespace Mercury.Lib.LowLevel.Communicator
{
    public class SerialCommunicator : ICommunicator
    {
        /// <summary>
        /// Picks the reply parser. It is set only when TryToOpenPmr claims the port, and it is
        /// cleared by Close and at the start of each PMR open attempt.
        /// </summary>
        private bool _isPmr = false;
        /// <summary>
        /// Set from the third space-separated part of a PMR port name, or to "PMR" when there is
        /// none; it is null otherwise.
        /// </summary>
        private string _description = null;
        /// <summary>
        /// Backs IsConnected. Open, Write (when it reopens the port) and SetTestMode set it; Close
        /// clears it.
        /// </summary>
        private bool _IsConnected;
        /// <summary>
        /// Command byte of the last WriteAsync call, which Comm_DataReceived checks the reply
        /// against.
        /// </summary>
        private byte AsyncSentCommand;

        /// <summary>
        /// Parser states of ReceiveData. The parser advances by incrementing the state, so the
        /// member order must match the byte order on the wire.
        /// </summary>
        internal enum CommReceiveState : byte
        {
            HEADER = 0, 
            START_BYTE, 
            COMMAND, 
            LENGTH_HIGH, 
            LENGTH_LOW, 
            DATA, 
            CHECKSUM, 
            DONE
        }

        /// <summary>
        /// Parser states of ReceivePMRData, also advanced by incrementing: four header bytes, four
        /// length bytes, the command byte, then data.
        /// </summary>
        internal enum PMRReceiveState : byte
        {
            HEADER = 0, 
            LENGTH1, 
            LENGTH2, 
            LENGTH3, 
            LENGTH4, 
            COMMAND, 
            DATA, 
            DONE
        }

        /// <summary>
        /// Probe command, built from command byte 0x00, that TryToOpen sends at each baud rate to
        /// test whether the tool answers.
        /// </summary>
        Mercury.Lib.LowLevel.Command.ILLCommand NullRespCommand;

        public bool IsPMR { get { return _isPmr; } }
        public string Description { get { return _description; } }
        public event CommunicatorAsyncDataReceivedEventHandler CommunicatorAsyncDataReceivedEvent;

        public bool IsConnected
        {
            get { return _IsConnected; }
            // Connection state changes only through Open, Close, Write and SetTestMode; assigning
            // it throws.
            set { throw new NotSupportedException(); }
        }

        public ICommWriter CommWriter { get; private set; }
        /// <summary>
        /// Parsed reply of the last WriteAsync call. It is null until the reply arrives, and it
        /// stays null when the receive throws a LibException.
        /// </summary>
        public object AsyncDataReceived { get; private set; }
        /// <summary>
        /// Reply timeout in milliseconds, used by the Write overloads that take none and by
        /// WriteAsync replies.
        /// </summary>
        public double Timeout { get; private set; }
        /// <summary>
        /// Total send attempts per Write call, counting the first one, not extra attempts after it.
        /// </summary>
        public int NumberOfRetries { get; private set; }

        public byte[] DataRecieved
        {
            get
            {
                // The list holds only the data bytes of the frame that ReceiveData is parsing or
                // parsed last. It is emptied whenever the parser is waiting for a header byte, and
                // ReceivePMRData never fills it.
                if (dataRecv.Count > 0)
                {
                    // Returns a copy, so callers can't change the shared list.
                    return dataRecv.ToArray();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Exposes the current port; the setter discards the value.
        /// </summary>
        public object Tag { get { return Comm; } set { } }

        /// <summary>
        /// Shared port slot. Open's probe threads each claim it only while it is still null, and
        /// every send and receive goes through it.
        /// </summary>
        SerialPort Comm;

        /// <summary>
        /// Defaults are a 5000 ms reply timeout and 5 attempts, with a writer that sends the whole
        /// buffer at once.
        /// </summary>
        public SerialCommunicator()
            : this(5000)
        {
        }

        public SerialCommunicator(double receiveTimeout)
            : this(receiveTimeout, 5)
        {
        }

        public SerialCommunicator(double receiveTimeout, int numberOfRetries)
            : this(new SerialPortFullWriter(), receiveTimeout, numberOfRetries)
        {
        }

        private List<byte> dataRecv = new List<byte>();
        public SerialCommunicator(ICommWriter serialPortWriter, double receiveTimeout, int numberOfRetries)
        {
            this.Timeout = receiveTimeout;
            this.NumberOfRetries = numberOfRetries;
            this.CommWriter = serialPortWriter;
            this.NullRespCommand = new Mercury.Lib.LowLevel.Command.LLCommand(0x00);

            // Gives Comm an unopened port until Open runs. Open replaces this port, so the buffer
            // size and timeouts set here apply only to this initial one.
            Comm = new SerialPort();
            Comm.ReadBufferSize = 12 * 1024; //12kb
            Comm.ReadTimeout = 5000;
            Comm.WriteTimeout = 5000;
        }

        /// <summary>
        /// Lists candidate ports, preferring WMI names because only they can carry the " PMR
        /// &lt;serial&gt;" suffix. It falls back to SerialPort.GetPortNames when WMI finds nothing
        /// or fails, and returns whether any port was found.
        /// </summary>
        public static bool QueryPorts(out string[] ports)
        {
            string[] portInfo;
            const string query = "Select * from Win32_PnPEntity WHERE Name like '%(COM%'";

            if (RunQuery(query, out portInfo))
            {
                ports = portInfo;
            }
            else
            {
                ports = SerialPort.GetPortNames();
            }

            return ports.Length > 0;
        }

        /// <summary>
        /// Maps a bare port name to its WMI form so that TryToOpenPmr can recognise a bridge; for
        /// example, "COM3" becomes "COM3 PMR AB12". With no match, the name is returned unchanged.
        /// </summary>
        public static string QueryPortName(string portName)
        {
            string rValue = portName;
            string[] portInfo;

            // Only the first WMI match is used. The closing parenthesis keeps a query for "COM1"
            // from matching COM10, COM11 and so on.
            if (RunQuery("Select * from Win32_PnPEntity WHERE Name like '%(" + EscapeWql(portName) + ")%'", out portInfo))
            {
                rValue = portInfo[0];
            }

            return rValue;
        }

        /// <summary>
        /// Escapes backslashes before quotes so the escape characters added for quotes are not
        /// doubled; for example, a'b becomes a\'b. Null is returned as is.
        /// </summary>
        private static string EscapeWql(string value)
        {
            if (value == null)
                return value;

            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Runs a WMI query and returns one entry per device. Each entry is the COM name taken from
        /// the "(COMn)" part of the upper-cased Name, plus " PMR &lt;serial&gt;" when the device is
        /// a recognised bridge.
        /// </summary>
        public static bool RunQuery(string query, out string[] info)
        {
            List<string> pList = new List<string>();

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                if (searcher != null)
                {
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        string serialNumber = null;
                        string name = queryObj.GetPropertyValue("Name").ToString();
                        string deviceID = queryObj.GetPropertyValue("DeviceID").ToString();
                        // Group 1 is the text inside the parentheses. When there is no match it is
                        // empty, and an empty entry is still added.
                        string portName = Regex.Match(name.ToUpper(), @"\((COM[^)]*)\)").Groups[1].Value;

                        // Only devices whose DeviceID names the bridge driver are checked further,
                        // and each such check costs another WMI query.
                        if (deviceID.Contains("FTDIBUS") && TryGetPmrSerialNumber(deviceID, out serialNumber))
                        {
                            portName = portName + " PMR " + serialNumber;
                        }

                        pList.Add(portName);
                    }

                    searcher.Dispose();
                }
            }
            catch (Exception)
            {
            }

            // Any exception ends the scan, including one thrown inside TryGetPmrSerialNumber, but
            // the entries collected before it are still returned. An empty list gives false.
            info = pList.ToArray();
            return pList.Count > 0;
        }

        /// <summary>
        /// Pulls a serial number out of the device ID, finds the bridge's WMI entity by that number
        /// and reads its bus-reported description. It returns true only when the description
        /// exactly matches one of the two accepted strings; serialNumber may be set even when it
        /// returns false.
        /// </summary>
        private static bool TryGetPmrSerialNumber(string deviceID, out string serialNumber)
        {
            serialNumber = string.Empty;
            bool rValue = false;
            string bridgeDescription = null;

            int startIdex = deviceID.LastIndexOf('+');
            int endIndex = deviceID.LastIndexOf('\\');
            string query = "Select * from Win32_PnPEntity " +
                "WHERE DeviceID like '%{0}%' " +
                "AND Service = 'FTDIBUS'";

            // The lookup is skipped when the last '\' does not come after the last '+'.
            if (endIndex > startIdex)
            {
                // Takes the text after the last '+' and drops the character just before the last
                // '\'. For example, in X+AB12Z\0 the '+' is at index 1 and the '\' at 7, so
                // Substring(2, 4) gives AB12.
                serialNumber = deviceID.Substring(startIdex + 1, (endIndex - startIdex) - 2);

                ManagementObjectSearcher searcher = new ManagementObjectSearcher(string.Format(query, EscapeWql(serialNumber)));
                if (searcher != null)
                {
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        string descKey = "DEVPKEY_Device_BusReportedDeviceDesc";
                        // GetDeviceProperties returns the requested properties through args[1],
                        // its out parameter.
                        object[] args = new object[] { new string[] { descKey }, null };

                        queryObj.InvokeMethod("GetDeviceProperties", args);

                        ManagementBaseObject[] properties = (ManagementBaseObject[])args[1];
                        if (properties.Length > 0)
                        {
                            try
                            {
                                // A missing or non-string Data value is skipped, and the catch
                                // covers a missing Data property.
                                string desc = properties[0].Properties["Data"].Value as string;
                                if (desc != null)
                                {
                                    bridgeDescription = desc;
                                    if (bridgeDescription == "Lee Specialties Flash Demon" ||
                                        bridgeDescription == "MelnoZo PMR")
                                    {
                                        rValue = true;
                                    }
                                }
                            }
                            catch
                            { }
                        }
                    }

                    searcher.Dispose();
                }
            }

            return rValue;
        }

        /// <summary>
        /// Applies to later Write calls that do not pass their own timeout.
        /// </summary>
        public void SetTimeout(double timeout)
        {
            this.Timeout = timeout;
        }

        public void SetRetries(int retries)
        {
            this.NumberOfRetries = retries;
        }

        /// <summary>
        /// Drops unread input and unsent output. When the port is closed it does nothing and
        /// returns false.
        /// </summary>
        public bool ClearBuffer()
        {
            if (Comm.IsOpen)
            {
                Comm.DiscardInBuffer();
                Comm.DiscardOutBuffer();

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Expects a string port and a char rate choice. The port is a name or "AUTO"; 'H' or 'M'
        /// moves that rate to the front of the probe order, and any other char keeps the default
        /// order. Returns whether a port was claimed.
        /// </summary>
        public bool Open(params object[] args)
        {
            // invalid args
            if (args == null)
                throw new ArgumentException("ERROR: arguments can't be null");
            if (args.Length != 2)
                throw new ArgumentException("ERROR: arguments length must be 2");
            if (!(args[0] is string))
                throw new ArgumentException("ERROR: the first argument must be a type of string");
            if (!(args[1] is char))
                throw new ArgumentException("ERROR: the second argument must be a type of char");

            string port = args[0] as string;
            char baudRateChoice = (char)args[1];

            #region Setting up Baudrates
            // Enum.GetValues returns a new array in ascending value order, so editing it leaves
            // the enum unchanged. TryToOpen probes the rates in this array's order.
            Array baudRates = Enum.GetValues(typeof(MelnoZoBautRate));

            // The default order puts HighRate second and BrokenCrystalRate fourth. These indexes
            // need the enum to have at least four values.
            baudRates.SetValue(MelnoZoBautRate.HighRate, 1);
            baudRates.SetValue(MelnoZoBautRate.BrokenCrystalRate, 3);

            // With 'H', HighRate is first and LowRate second. With 'M', MediumRate is first and
            // LowRate third. All other slots keep their values.
            if (baudRateChoice == 'H')
            {
                baudRates.SetValue(MelnoZoBautRate.HighRate, 0);
                baudRates.SetValue(MelnoZoBautRate.LowRate, 1);
            }
            else if (baudRateChoice == 'M')
            {
                baudRates.SetValue(MelnoZoBautRate.MediumRate, 0);
                baudRates.SetValue(MelnoZoBautRate.LowRate, 2);
            }
            #endregion

            // Comm must be null before probing, because each probe claims the port only while Comm
            // is still null.
            Comm = null;
            _IsConnected = false;
            if (port == "AUTO")
            {
                string[] ports;
                if (!(QueryPorts(out ports)))
                {
                    _IsConnected = false;
                    return _IsConnected;
                }

                // There is one event per port, and a probe sets its event only on success. WaitAny
                // therefore returns on the first port that answers.
                ManualResetEvent[] resetEvents = new ManualResetEvent[ports.Length];
                for (int i = 0; i < ports.Length; i++)
                {
                    resetEvents[i] = new ManualResetEvent(false);
                    // Each probe runs on its own thread-pool worker and tries every rate on its
                    // port.
                    ThreadPool.QueueUserWorkItem(TryToOpenCallback, new object[] { ports[i], baudRates, resetEvents[i] });
                }

                // Connected means some probe signalled within 5 s. Probes still running afterwards
                // can keep going, but they find Comm already set and do not claim it: without a
                // claim, an unopened port is put there; a probe that claimed it just now counts.
                _IsConnected = (WaitHandle.WaitTimeout != WaitHandle.WaitAny(resetEvents, 5000));
                if (!_IsConnected)
                {
                    _IsConnected = Interlocked.CompareExchange(ref Comm, new SerialPort(), null) != null;
                }
                foreach (ManualResetEvent manualResetEvent in resetEvents)
                {
                    manualResetEvent.Set();
                }
            }
            else
            {
                // A named port is probed on this thread, after QueryPortName has added any PMR
                // suffix.
                _IsConnected = TryToOpen(QueryPortName(port), baudRates);
            }

            return _IsConnected;
        }

        /// <summary>
        /// Thread-pool entry point for one AUTO probe. It unpacks the port, the rates and the
        /// event, and signals the event only when TryToOpen claims the port.
        /// </summary>
        private void TryToOpenCallback(object arg)
        {
            object[] args = arg as object[];

            #region Invalid arguments
            if (!(arg is object[]))
                throw new ArgumentException("ERROR: arguments can't be null");
            if (args.Length != 3)
                throw new ArgumentException("ERROR: arguments length must be 3");
            if (!(args[0] is string))
                throw new ArgumentException("ERROR: the first argument must be a type of string");
            if (!(args[1] is Array))
                throw new ArgumentException("ERROR: the second argument must be a type of Array");
            if (!(args[2] is ManualResetEvent))
                throw new ArgumentException("ERROR: the third argument must be a type of ManualResetEvent");
            #endregion

            string port = args[0] as string;
            Array baudRates = args[1] as Array;
            ManualResetEvent resetEvent = args[2] as ManualResetEvent;

            if (TryToOpen(port, baudRates))
            {
                resetEvent.Set();
            }
        }

        /// <summary>
        /// Opens a port whose name carries the PMR suffix, using the port's default settings and no
        /// baud probe or reply check. The name parts are the COM name, "PMR" and the serial number,
        /// which is kept as the description. Returns false for other names, when Comm is already
        /// claimed, or when opening fails.
        /// </summary>
        private bool TryToOpenPmr(string portName)
        {
            bool rValue = false;
            if (Comm == null && portName.Contains("PMR"))
            {
                _isPmr = false;
                string[] pmrInfo = portName.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (pmrInfo != null)
                {
                    try
                    {
                        SerialPort pmr = new SerialPort(pmrInfo[0]);
                        pmr.Open();

                        // this check for new and cool synchronization. //
                        if (Comm == null)
                        {
                            // Comm is checked again after Open, which can take time, so a port
                            // claimed meanwhile by another probe is not replaced; this probe's
                            // port is closed instead.
                            Comm = pmr;
                            _IsConnected = true;
                            _isPmr = true;

                            if (pmrInfo.Length > 2)
                            {
                                _description = pmrInfo[2];
                            }
                            else
                            {
                                _description = "PMR";
                            }

                            rValue = true;
                        }
                        else
                        {
                            pmr.Close();
                        }
                    }
                    catch
                    { }
                }
            }

            return rValue;
        }

        /// <summary>
        /// Probes one port. For each rate it opens the port, sends NullRespCommand, waits up to
        /// 1000 ms for a matching reply, and closes the port after every attempt. On the first
        /// reply it reopens the port at that rate and claims Comm if Comm is still null. Returns
        /// true only when this call claimed Comm.
        /// </summary>
        private bool TryToOpen(string portName, Array baudRates)
        {
            if (TryToOpenPmr(portName))
            {
                return true;
            }

            SerialPort sp = new SerialPort(portName);
            sp.ReadTimeout = 5000;
            sp.WriteTimeout = 5000;

            for (int i = 0; i < baudRates.Length; i++)
            {
                try
                {
                    // Converts the enum value to its numeric baud rate.
                    sp.BaudRate = (int)(MelnoZoBautRate)baudRates.GetValue(i);
                    sp.Open();
                    this.CommWriter.Write(sp, NullRespCommand.CommandBuffer);

                    // Any reply failure, such as a timeout, mismatch or checksum error, throws,
                    // and the probe moves on to the next rate.
                    this.ReceiveData(sp, NullRespCommand.CommandByte, 1000);
                }
                catch (System.IO.IOException)
                {
                    // An IOException ends the probe of this port at once; any other exception
                    // moves on to the next rate.
                    break;
                }
                catch
                {
                    continue;
                }
                finally
                {
                    // The port is closed even after a good reply, so it stays closed whenever Comm
                    // is already taken, and the claim below reopens it.
                    try { sp.Close(); }
                    catch { }
                }

                // this check for new and cool synchronization. //
                if (Comm == null)
                {
                    try
                    {
                        sp.ReadTimeout = 5000;
                        sp.WriteTimeout = 5000;
                        // If reopening fails, the probe ends with false instead of trying more
                        // rates.
                        sp.Open();
                        Comm = sp;
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            // this is the case where the com port was in use.
            // we need to make sure it's closed.
            try 
            { 
                if (sp != null && sp.IsOpen)
                {
                    sp.Close();
                }
            }
            catch 
            { }

            // The unclaimed port object is disposed; a claimed port has already been returned and
            // now belongs to Comm.
            if (sp != null)
            {
                sp.Dispose();
            }

            return false;
        }

        /// <summary>
        /// Reopens Comm when it exists but is closed. Exceptions from Open are not caught here.
        /// </summary>
        public void ReOpenIfNecessary()
        {
            if (Comm != null && !Comm.IsOpen)
            {
                Comm.Open();
            }
        }

        /// <summary>
        /// Clears the PMR flag and the description, closes and disposes Comm, and marks the
        /// communicator disconnected. Errors from closing are ignored.
        /// </summary>
        public void Close()
        {
            try
            {
                this._isPmr = false;
                this._description = null;

                if (Comm != null && Comm.IsOpen)
                {
                    Comm.Close();
                }
            }
            catch
            {
                // The port is already closed.
            }
            finally
            {
                if (Comm != null)
                {
                    Comm.Dispose();
                }

                _IsConnected = false;
            }
        }

        /// <summary>
        /// Runs once per WriteAsync call. It unsubscribes first, so later DataReceived events for
        /// the same reply do not start a second parse, and then reads the whole frame itself by
        /// polling within Timeout.
        /// </summary>
        private void Comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            Comm.DataReceived -= Comm_DataReceived;

            bool caughtException = false;
            LibException exp = null;
            try
            {
                if (this._isPmr)
                {
                    // The result goes to AsyncDataReceived; after a LibException that property
                    // stays null.
                    this.AsyncDataReceived = ReceivePMRData(Comm, AsyncSentCommand, this.Timeout);
                }
                else
                {
                    this.AsyncDataReceived = ReceiveData(Comm, AsyncSentCommand, this.Timeout);
                }
            }
            catch (LibException ex)
            {
                caughtException = true;
                exp = ex;
            }

            // Subscribers receive the failure flag and the exception. Only LibException is caught,
            // so any other exception leaves this method and no event is raised.
            if (this.CommunicatorAsyncDataReceivedEvent != null)
            {
                this.CommunicatorAsyncDataReceivedEvent(this, caughtException, exp);
            }
        }

        /// <summary>
        /// Starts a command whose reply arrives through CommunicatorAsyncDataReceivedEvent. The
        /// handler is attached before the command is written, so a fast reply still reaches it.
        /// </summary>
        public void WriteAsync(Mercury.Lib.LowLevel.Command.ILLCommand llcommand)
        {
            if (!this._IsConnected)
            {
                throw new Exceptions.ToolNotConnectedException();
            }

            try
            {
                if (!Comm.IsOpen)
                {
                    throw new Exceptions.SerialPortClosedException();
                }

                // Each call adds one handler, and the handler removes itself when it runs.
                Comm.DataReceived += new SerialDataReceivedEventHandler(Comm_DataReceived);
                if (Type.GetType("Mono.Runtime") != null)
                {
                    // Mono never raises DataReceived: poll for the first reply byte instead.
                    SerialPort port = Comm;
                    // The poller watches the port captured above and stops when that port closes.
                    // It passes null event arguments, which Comm_DataReceived does not read.
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        try
                        {
                            while (port.IsOpen && port.BytesToRead == 0)
                            {
                                Thread.Sleep(5);
                            }
                            if (port.IsOpen)
                            {
                                Comm_DataReceived(port, null);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
                // The command byte is recorded for the reply check, and the old result is cleared
                // so that an earlier reply is not taken for this one.
                this.AsyncSentCommand = llcommand.CommandByte;
                this.AsyncDataReceived = null;

                // A command of this type is not written; the call only arms the reply handler.
                if (!(llcommand is Mercury.Lib.LowLevel.Command.LLAsyncCommandWithoutWrite))
                {
                    this.CommWriter.Write(Comm, llcommand.CommandBuffer);
                }
            }
            catch (Exceptions.SerialPortClosedException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                // Every other failure, including one from the writer, is reported as
                // CommunicationException.
                throw new Exceptions.CommunicationException();
            }
        }

        /// <summary>
        /// These overloads fill in the missing writer, timeout or attempt count from the instance
        /// settings.
        /// </summary>
        public byte[] Write(Mercury.Lib.LowLevel.Command.ILLCommand llcommand)
        {
            return Write(llcommand, CommWriter, Timeout, NumberOfRetries);
        }

        public byte[] Write(Mercury.Lib.LowLevel.Command.ILLCommand llcommand, ICommWriter commWriter)
        {
            return Write(llcommand, commWriter, Timeout, NumberOfRetries);
        }

        public byte[] Write(Mercury.Lib.LowLevel.Command.ILLCommand llcommand, double timeout, int numberOfRetries)
        {
            return Write(llcommand, this.CommWriter, timeout, numberOfRetries);
        }

        /// <summary>
        /// Checks the port, then sends and parses up to numberOfRetries times. It returns the first
        /// valid reply: ReceiveData's full frame without the checksum, or ReceivePMRData's command
        /// byte and data.
        /// </summary>
        public byte[] Write(Mercury.Lib.LowLevel.Command.ILLCommand llcommand, ICommWriter commWriter, double timeout, int numberOfRetries)
        {
            // A closed port is reopened, with one delayed second try through TryReopeningPort. If
            // both fail, the call ends with SerialPortClosedException.
            if (Comm != null && !Comm.IsOpen)
            {
                try
                {
                    Comm.Open();
                    _IsConnected = true;
                }
                catch
                {
                    if (TryReopeningPort(1500))
                    {
                        _IsConnected = true;
                    }
                    else
                    {
                        throw new Exceptions.SerialPortClosedException();
                    }
                }
            }
            else
            {
                try
                {
                    // Reading CDHolding checks that the open port still works; if the read throws,
                    // the port is closed and reopened. A null Comm also ends up here: the read and
                    // the reopen both throw, which gives SerialPortClosedException.
                    bool cdHolding = Comm.CDHolding;
                }
                catch
                {
                    if (!TryReopeningPort(1500))
                        throw new Exceptions.SerialPortClosedException();
                }
            }

            // The CDHolding branch does not set _IsConnected, so an already open port still needs
            // an earlier successful Open or SetTestMode to pass this check.
            if (!(_IsConnected))
            {
                throw new Exceptions.ToolNotConnectedException();
            }

            LibException latestException = null;

            int i;
            // With numberOfRetries at 0 the loop never runs and latestException is still null, so
            // the final throw raises NullReferenceException.
            for (i = 0; i < numberOfRetries; i++)
            {
                try
                {
                    if (!Comm.IsOpen)
                    {
                        throw new Exceptions.SerialPortClosedException();
                    }

                    commWriter.Write(Comm, llcommand.CommandBuffer);

                    if (this._isPmr)
                    {
                        // Each attempt resends the whole command before parsing, because a failed
                        // parse has already used up part of the reply.
                        return ReceivePMRData(Comm, llcommand.CommandByte, timeout);
                    }
                    else
                    {
                        return ReceiveData(Comm, llcommand.CommandByte, timeout);
                    }
                }
                catch (Exceptions.SerialPortClosedException ex)
                {
                    // A closed port and an unsupported command are not retried.
                    throw ex;
                }
                catch (Exceptions.NotSupportedCommandException ex)
                {
                    throw ex;
                }
                catch (Exceptions.CommandMismatchException ex)
                {
                    // A mismatched reply makes the port close and reopen, with a 1.5 s pause,
                    // before the next attempt. If reopening fails, the mismatch is thrown at once.
                    latestException = ex;
                    if (TryReopeningPort(1500))
                    {
                        continue;
                    }

                    throw ex;
                }
                catch (LibException ex)
                {
                    // Timeouts, checksum errors and framing errors are retried without reopening
                    // the port. Checksum messages are also written to the console.
                    if (ex is Exceptions.ChecksumMismatchException)
                        System.Console.WriteLine(ex.Message);

                    latestException = ex;
                    continue;
                }
                catch (Exception)
                {
                    // Other exceptions, for example from the writer or the port, become
                    // CommunicationException. The port is then reopened for another attempt, or
                    // that exception is thrown if reopening fails.
                    latestException = new Exceptions.CommunicationException();

                    if (TryReopeningPort(1500))
                    {
                        continue;
                    }

                    throw latestException;
                }
            }

            // When every attempt has failed, the last attempt's exception is thrown.
            throw latestException;
        }

        /// <summary>
        /// Closes Comm while ignoring errors, waits the given time on the caller's thread, then
        /// reopens it. Returns whether Open succeeded.
        /// </summary>
        private bool TryReopeningPort(int milliSeconds)
        {
            bool rValue = false;
            try { Comm.Close(); }
            catch { }

            try
            {
                System.Threading.Thread.Sleep(milliSeconds);
                Comm.Open();
                rValue = true;
            }
            catch 
            {
            }

            return rValue;
        }

        /// <summary>
        /// Parses one reply frame: 0xFF, 0xAA, the command, a 16-bit big-endian length, that many
        /// data bytes and a checksum byte. The checksum is the XOR of every byte from 0xAA through
        /// the last data byte, and the returned array is the frame without the checksum. Throws on
        /// timeout, on a wrong or unsupported command, or on a bad checksum.
        /// </summary>
        public byte[] ReceiveData(SerialPort sp, byte sentCommand, double timeout)
        {
            CommReceiveState state = CommReceiveState.HEADER;
            byte checksum = 0;
            // Starts at 5 so that length becomes the size of the returned array: 5 header bytes
            // plus the declared data length. For example, a declared length of 0x0003 gives 8.
            int length = 5;
            byte command = 0;
            byte lengthHigh = 0;
            byte lengthLow = 0;
            byte[] buffer = null;
            byte[] rtnData = null;
            int dataCounter = 0;
            // The timeout is measured from here over the whole frame, not per byte.
            DateTime startTime = DateTime.Now;

            try
            {
                while (state != CommReceiveState.DONE)
                {
                    // The timeout is checked only between reads, and the loop polls BytesToRead
                    // without waiting.
                    if ((DateTime.Now - startTime).TotalMilliseconds > timeout)
                    {
                        throw new Exceptions.ReceiveTimeoutException();
                    }

                    int bytesToRead = sp.BytesToRead;
                    if (bytesToRead > 0)
                    {
                        buffer = new byte[bytesToRead];
                        sp.Read(buffer, 0, bytesToRead);

                        // Inside the switch, continue keeps the current state and moves to the
                        // next byte, while break falls through to state++ below.
                        foreach (byte rchar in buffer)
                        {
                            switch (state)
                            {
                                case CommReceiveState.HEADER:
                                    // Every byte seen while waiting for the header empties the
                                    // DataRecieved list, so the list then holds only the current
                                    // frame's data.
                                    dataRecv.Clear();
                                    if (rchar != 0xFF)
                                        continue;
                                    break;

                                case CommReceiveState.START_BYTE:
                                    // Extra 0xFF bytes are skipped, so any run of them may come
                                    // before 0xAA. Any other byte restarts the search for a
                                    // header.
                                    if (rchar == 0xFF)
                                        continue;

                                    if (rchar != 0xAA)
                                    {
                                        state = CommReceiveState.HEADER;
                                        continue;
                                    }
                                    // The checksum starts with 0xAA itself; the leading 0xFF is
                                    // not included.
                                    checksum = rchar;
                                    break;

                                case CommReceiveState.COMMAND:
                                    command = rchar;
                                    if (sentCommand != rchar)
                                    {
                                        // The reply must echo the sent command byte, and this is
                                        // checked before the supported-command check.
                                        throw new Exceptions.CommandMismatchException(sentCommand, command);
                                    }
                                    if(!Mercury.Lib.LowLevel.Command.LLCommandType.IsCommandSupported(rchar))
                                    {
                                        throw new Exceptions.NotSupportedCommandException();
                                    }
                                    checksum ^= rchar;
                                    break;

                                case CommReceiveState.LENGTH_HIGH:
                                    lengthHigh = rchar;
                                    length += rchar << 8;
                                    checksum ^= rchar;
                                    break;

                                case CommReceiveState.LENGTH_LOW:
                                    lengthLow = rchar;
                                    length += rchar;
                                    // A declared length of 0 on a Read65536Bytes reply stands for
                                    // 65536 data bytes, which 16 bits can't hold, so length
                                    // becomes 5 + 65536.
                                    if(length == 5 && command == Mercury.Lib.LowLevel.Command.LLCommandType.Read65536Bytes)
                                    {
                                        length += 65536;
                                    }
                                    checksum ^= rchar;
                                    // rtnData rebuilds the 5 header bytes already consumed, and
                                    // data bytes are written after them at dataCounter.
                                    rtnData = new byte[length];
                                    rtnData[0] = 0xFF;
                                    rtnData[1] = 0xAA;
                                    rtnData[2] = command;
                                    rtnData[3] = lengthHigh;
                                    rtnData[4] = lengthLow;
                                    dataCounter = 5;
                                    // A reply without data bytes goes on to its checksum.
                                    if (dataCounter == length)
                                        state++;
                                    break;

                                case CommReceiveState.DATA:
                                    dataRecv.Add(rchar);
                                    rtnData[dataCounter++] = rchar;
                                    checksum ^= rchar;
                                    // The parser stays in DATA until length is reached; the last
                                    // data byte moves it on to CHECKSUM.
                                    if (dataCounter < length)
                                        continue;
                                    break;

                                case CommReceiveState.CHECKSUM:
                                    if (checksum != rchar)
                                    {
                                        throw new Exceptions.ChecksumMismatchException(rtnData, checksum, rchar);
                                    }
                                    break;
                            }

                            state++;

                            // Bytes read past the checksum in the same chunk are discarded, since
                            // they have already been taken from the port.
                            if (state == CommReceiveState.DONE)
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                rtnData = null;
                throw e;
            }

            if (state != CommReceiveState.DONE)
            {
                rtnData = null;
                throw new Exceptions.BadReceiveStateException();
            }

            return rtnData;
        }

        /// <summary>
        /// Parses one PMR reply: four consecutive 0xAA bytes, a 32-bit big-endian length, then that
        /// many bytes starting with the command byte. There is no checksum. It returns the command
        /// byte followed by the data, without the header or length; for example, AA AA AA AA 00 00
        /// 00 03 C D1 D2 returns C D1 D2.
        /// </summary>
        private byte[] ReceivePMRData(SerialPort sp, byte sentCommand, double timeout)
        {
            PMRReceiveState state = PMRReceiveState.HEADER;
            uint length = 5;
            uint headerCtr = 0;
            byte command = 0;
            byte[] buffer = null;
            byte[] rtnData = null;
            List<byte> received = null;
            int dataCounter = 0;
            DateTime startTime = DateTime.Now;

            try
            {
                while (state != PMRReceiveState.DONE)
                {
                    if ((DateTime.Now - startTime).TotalMilliseconds > timeout)
                    {
                        throw new Exceptions.ReceiveTimeoutException();
                    }

                    int bytesToRead = sp.BytesToRead;
                    if (bytesToRead > 0)
                    {
                        buffer = new byte[bytesToRead];
                        sp.Read(buffer, 0, bytesToRead);

                        foreach (byte rchar in buffer)
                        {
                            switch (state)
                            {
                                case PMRReceiveState.HEADER:
                                    // A non-0xAA byte resets the count, so the four header bytes
                                    // must be consecutive. The fourth one moves on to the length,
                                    // so a fifth 0xAA would be read as the first length byte.
                                    if (rchar != 0xAA)
                                    {
                                        headerCtr = 0;
                                        continue;
                                    }

                                    ++headerCtr;
                                    if (headerCtr < 4)
                                        continue;
                                    break;

                                case PMRReceiveState.LENGTH1:
                                    // The initial 5 is discarded here; this length counts only the
                                    // command and data bytes.
                                    length = 0;
                                    length += (uint)(rchar * 0x1000000); //0x1000000 equals 2^24
                                    break;

                                case PMRReceiveState.LENGTH2:
                                    length += (uint)(rchar * 0x10000);  //0x10000 equals 2^16
                                    break;

                                case PMRReceiveState.LENGTH3:
                                    length += (uint)(rchar * 0x100);    //0x100 equals 2^8
                                    break;

                                case PMRReceiveState.LENGTH4:
                                    length += rchar;
                                    // The capacity is capped at the port's read buffer size so
                                    // that a large declared length isn't allocated up front; the
                                    // list grows as needed.
                                    received = new List<byte>((int)Math.Min(length, (uint)sp.ReadBufferSize));
                                    dataCounter = 0;
                                    break;

                                case PMRReceiveState.COMMAND:
                                    command = rchar;
                                    // A declared length of 0 leaves no room for the command byte,
                                    // so it throws.
                                    if (dataCounter >= length)
                                    {
                                        throw new Exceptions.BadReceiveStateException();
                                    }
                                    received.Add(rchar);
                                    dataCounter++;

                                    // Unlike ReceiveData, the reply byte is compared only for the
                                    // sent commands listed here, each of which expects a fixed,
                                    // different reply byte. Any other sent command accepts any
                                    // supported reply.
                                    if (sentCommand == 0x8A && command != 0x8B)
                                    {
                                        throw new Exceptions.CommandMismatchException(sentCommand, command);
                                    }

                                    if (sentCommand == 0x80 && command != 0x81)
                                    {
                                        throw new Exceptions.CommandMismatchException(sentCommand, command);
                                    }

                                    if ((sentCommand == 0x82 ||
                                         sentCommand == 0x85 ||
                                         sentCommand == 0x86))
                                    {
                                        if (command != 0x84)
                                        {
                                            throw new Exceptions.CommandMismatchException(sentCommand, command);
                                        }
                                    }

                                    if (!Mercury.Lib.LowLevel.Command.PMR.PMRCommandType.IsCommandSupported(rchar))
                                    {                                        
                                        throw new Exceptions.NotSupportedCommandException();
                                    }

                                    // A command-only reply (length 1) has no DATA bytes and is done.
                                    if (dataCounter == length)
                                        state++;
                                    break;

                                case PMRReceiveState.DATA:
                                    if (dataCounter >= length)
                                    {
                                        throw new Exceptions.BadReceiveStateException();
                                    }
                                    received.Add(rchar);
                                    dataCounter++;
                                    // The parser stays in DATA until dataCounter reaches length;
                                    // the last byte moves it on to DONE.
                                    if (dataCounter < length)
                                        continue;
                                    break;
                            }

                            state++;

                            if (state == PMRReceiveState.DONE)
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                rtnData = null;
                throw e;
            }

            if (state != PMRReceiveState.DONE)
            {
                rtnData = null;
                throw new Exceptions.BadReceiveStateException();
            }

            rtnData = received.ToArray();
            return rtnData;
        }

        /// <summary>
        /// Marks the communicator connected without opening or probing a port, which lets Write and
        /// WriteAsync past their connection checks.
        /// </summary>
        public void SetTestMode()
        {
            _IsConnected = true;
        }
    }
}
