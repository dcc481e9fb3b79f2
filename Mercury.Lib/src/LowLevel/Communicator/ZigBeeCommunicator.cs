/*
 * Drives a ZigBee radio module over a serial port by exchanging API frames. Write sends one AT
 * command and blocks on an auto-reset wait handle until the receive path parses the matching AT
 * response and stores its data in AsyncDataReceived. Incoming bytes build up in inData.
 * ProcessIncomingData scans them from pindex with a delimiter, length, data and checksum state
 * machine, and ExtractAPIFrame strips the header. The frame type then picks a handler, and receive
 * packets go through EventFactory to one of the public events. WriteRequest turns LLZB* requests
 * into port discovery, settings reads or writes, or asynchronous sampling commands; the port must
 * be opened first because every write uses Comm directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading;
using Mercury.Lib.LowLevel.Command;
using Mercury.Lib.LowLevel.Command.ZigBee;
using Mercury.Lib.LowLevel.Communicator.Exceptions;
using Mercury.Lib.LowLevel.ZigBee;
using Mercury.Lib.LowLevel.ZigBee.Events;

namespace Mercury.Lib.LowLevel.Communicator
{
	/// <summary>
	/// Only part of ICommunicator is supported: the timeout, retry, writer and async-data members
	/// throw NotSupportedException, and replies from the radio arrive through the ZigBee* events
	/// declared below.
	/// </summary>
	public class ZigBeeCommunicator : ICommunicator
	{
		#region Keys
		/// <summary>
		/// Each of these strings is the AT command name sent to the module and also the key in the
		/// settings dictionaries. The two encryption key parts are only dictionary keys, because
		/// SetZigBeeSettings joins them into a single KY command.
		/// </summary>
		public const string SCAN_CHANNELS_KEY = "SC";
		public const string SCAN_DURATION_KEY = "SD";
		public const string PAN_ID_KEY = "ID";
		public const string ENCRYPTION_KEY_HIGH_KEY = "KYH";
		public const string ENCRYPTION_KEY_LOW_KEY = "KYL";
		#endregion

		#region Constant Values
		/// <summary>
		/// Write waits this long for the matching AT response before throwing
		/// ReceiveTimeoutException, so each module that stays silent costs three seconds.
		/// </summary>
		private const int AT_COMMAND_TIMEOUT_IN_MS = 3000;
		#endregion

		#region Memeber Variables
		private SerialPort Comm;
		/// <summary>
		/// Holds every byte read from the port. It is cleared only when a parsed frame ends exactly
		/// at its last byte, so consumed bytes before pindex can stay in it.
		/// </summary>
		private List<byte> inData;
		/// <summary>
		/// Index in inData of the first byte not yet consumed by a complete frame.
		/// ProcessIncomingData starts scanning here and moves it past each frame it completes.
		/// </summary>
		private int pindex;
		/// <summary>
		/// The AT command most recently sent by Write. The response handler compares its FrameID
		/// and command name with each AT reply.
		/// </summary>
		private ZBLLATCommand SentATCommand;
		/// <summary>
		/// Signalled by HandleATCommandResponse and waited on by Write. Because it auto-resets,
		/// each Set releases exactly one WaitOne.
		/// </summary>
		private EventWaitHandle ATCommandWaitHandle;
		#endregion

		#region ICommunicator Implementation
		/// <summary>
		/// Any exception while reading IsOpen is reported as not connected. The setter always
		/// throws.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				if (this.Comm == null)
				{ return false; }
				try
				{ return this.Comm.IsOpen; }
				catch
				{ return false; }
			}
			set
			{ throw new NotSupportedException(); }
		}
		/// <summary>
		/// A plain flag that the shown class never reads or writes.
		/// </summary>
		public bool IsSampling { get; set; }
		/// <summary>
		/// This member and Timeout and NumberOfRetries below throw on any access, and the overloads
		/// of Write that take them do the same.
		/// </summary>
		public ICommWriter CommWriter
		{
			get
			{ throw new NotSupportedException(); }
			set
			{ throw new NotSupportedException(); }
		}
		public double Timeout
		{
			get { throw new NotSupportedException(); }
		}
		public int NumberOfRetries
		{
			get { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Subscribing or unsubscribing throws. Data from the radio reaches callers through the
		/// ZigBee* events instead.
		/// </summary>
		public event CommunicatorAsyncDataReceivedEventHandler CommunicatorAsyncDataReceivedEvent
		{
			add { throw new NotSupportedException(); }
			remove { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Holds the command data of the last AT response that matched SentATCommand. Write returns
		/// it once the wait handle is signalled.
		/// </summary>
		public object AsyncDataReceived
		{
			get;
			private set;
		}
		public object Tag
		{
			get;
			set;
		}
		/// <summary>
		/// Returns a copy of everything still buffered in inData, including bytes before pindex, or
		/// null when the buffer is empty.
		/// </summary>
		public byte[] DataRecieved
		{
			get
			{
				if (inData.Count > 0)
				{ return inData.ToArray(); }
				return null;
			}
		}
		#endregion

		#region Constructors & Destructors
		/// <summary>
		/// No port is created here. OpenSerialPort builds the SerialPort on first use.
		/// </summary>
		public ZigBeeCommunicator()
		{
			Comm = null;
			inData = new List<byte>();
			pindex = 0;
			SentATCommand = null;
			// Starts unsignalled, so a Write can only be released by a reply that arrives after
			// the construction.
			ATCommandWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
		}
		#endregion

		#region Open/Close Communication
		/// <summary>
		/// Expects exactly one argument, the port name as a string, and throws ArgumentException
		/// otherwise. A port that cannot be opened gives false rather than an exception.
		/// </summary>
		public bool Open(params object[] args)
		{
			if (args == null)
			{ throw new ArgumentException("ERROR: arguments can't be null"); }
			if (args.Length != 1)
			{ throw new ArgumentException("ERROR: arguments length must be 1"); }
			if (!(args[0] is string))
			{ throw new ArgumentException("ERROR: the first argument must be a type of string"); }

			return OpenSerialPort(args[0] as string);
		}
		public void Close()
		{
			CloseSerialPort();
		}
		/// <summary>
		/// Reuses an existing SerialPort, closing it first so the name can change, then opens it
		/// and empties both driver buffers. Any failure along the way returns false.
		/// </summary>
		private bool OpenSerialPort(string portName)
		{
			try
			{
				if (Comm == null)
				{ Comm = new SerialPort(); }
				if (Comm.IsOpen)
				{ Comm.Close(); }
				Comm.PortName = portName;
				Comm.Open();
				// Set after Open, and applies to every later Comm.Write.
				Comm.WriteTimeout = 5000;
				Comm.DiscardInBuffer();
				Comm.DiscardOutBuffer();
				// CloseSerialPort removes this same handler, so a close followed by an open keeps
				// exactly one subscription.
				Comm.DataReceived += new SerialDataReceivedEventHandler(Comm_DataReceived);
				// Type.GetType("Mono.Runtime") is non-null only when running under Mono.
				if (Type.GetType("Mono.Runtime") != null)
				{
					// Mono never raises DataReceived: poll for received bytes while the port is open.
					SerialPort port = Comm;
					// The thread polls the captured port instance, not the Comm field, so it keeps
					// watching that instance even after Comm is replaced or set to null. It stops
					// once that port closes.
					new Thread(() =>
					{
						try
						{
							while (port.IsOpen)
							{
								lock (port)
								{
									if (port.BytesToRead > 0)
									{ Comm_DataReceived(port, null); }
								}
								Thread.Sleep(5);
							}
						}
						catch (Exception)
						{ }
					}) { IsBackground = true }.Start();
				}
			}
			catch
			{ return false; }
			// Reached only when every step succeeded, with the data handler attached.
			return true;
		}
		/// <summary>
		/// Detaches the handler. It closes, disposes and forgets the port only when the port is
		/// open; a port that is already closed keeps its object for OpenSerialPort to reuse.
		/// Exceptions are swallowed.
		/// </summary>
		private void CloseSerialPort()
		{
			try
			{
				if (Comm == null)
				{ return; }

				Comm.DataReceived -= new SerialDataReceivedEventHandler(Comm_DataReceived);
				if (Comm.IsOpen)
				{
					Comm.Close();
					Comm.Dispose();
					Comm = null;
				}
			}
			catch
			{ }
		}
		#endregion

		#region Settings
		/// <summary>
		/// Probes each serial port by opening it and sending VR, and accepts the first port whose
		/// reply is exactly two bytes beginning with 0x21. The port is always closed again in
		/// finally, even on success, so the caller must open the returned name itself. Returns an
		/// empty string when no port answers.
		/// </summary>
		public string FindZigBeeComPortName(string previouslyTriedComPortName)
		{
			List<string> portNames = new List<string>(SerialPort.GetPortNames());

			// With no serial ports at all there is nothing to probe.
			if (portNames == null || portNames.Count <= 0)
			{ return string.Empty; }

			// previously tried com port name
			if (previouslyTriedComPortName.StartsWith("COM")
				&& !previouslyTriedComPortName.Equals(portNames[0]))
			{
				// Moves the earlier name to the front. For example, ports [COM1, COM3] with "COM3"
				// become [COM3, COM1]. A name missing from the list is still inserted, and fails
				// to open like any other bad name.
				portNames.Remove(previouslyTriedComPortName);
				portNames.Insert(0, previouslyTriedComPortName);
			}

			foreach (string eachPortName in portNames)
			{
				try
				{
					if (!OpenSerialPort(eachPortName))
					{ continue; }

					// A module that stays silent makes Write throw ReceiveTimeoutException. The
					// catch below turns that into trying the next port.
					byte[] resp = Write(new ZBLLATCommand("VR"));
					if (resp == null || resp.Length != 2)
					{ continue; }
					// first byte must be 33.
					if (resp[0] != 0x21)
					{ continue; }
					// Returning from inside try still runs the finally, so the found port is
					// closed before the caller gets its name.
					return eachPortName;
				}
				catch
				{ continue; }
				finally
				{ CloseSerialPort(); }
			}
			return string.Empty;
		}
		/// <summary>
		/// Reads ID, SC and SD in that order and requires replies of exactly 8, 2 and 1 bytes. A
		/// wrong length or any exception returns false at the first failing read, leaving settings
		/// as an empty dictionary.
		/// </summary>
		public bool GetZigBeeSettings(out Dictionary<string, object> settings)
		{
			settings = new Dictionary<string, object>();

			byte[] panID, scanChannels, scanDuration;
			try
			{
				panID = Write(new ZBLLATCommand(
					ZigBeeCommunicator.PAN_ID_KEY));
				if (panID == null || panID.Length != 8)
				{ return false; }

				scanChannels = Write(new ZBLLATCommand(
					ZigBeeCommunicator.SCAN_CHANNELS_KEY));
				if (scanChannels == null || scanChannels.Length != 2)
				{ return false; }

				scanDuration = Write(new ZBLLATCommand(
					ZigBeeCommunicator.SCAN_DURATION_KEY));
				if (scanDuration == null || scanDuration.Length != 1)
				{ return false; }
			}
			catch
			{ return false; }
			// Reached only when all three reads passed, so the dictionary holds either all three
			// raw byte arrays or nothing.
			settings.Add(ZigBeeCommunicator.PAN_ID_KEY, panID);
			settings.Add(ZigBeeCommunicator.SCAN_CHANNELS_KEY, scanChannels);
			settings.Add(ZigBeeCommunicator.SCAN_DURATION_KEY, scanDuration);

			return true;
		}
		/// <summary>
		/// The values must be boxed exactly as UInt16, byte and three UInt64s. These unboxing casts
		/// run outside the try, so a wrong type or a missing key throws instead of returning false.
		/// </summary>
		public bool SetZigBeeSettings(Dictionary<string, object> settings)
		{
			UInt16 ushortScanChannels = (UInt16)settings[ZigBeeCommunicator.SCAN_CHANNELS_KEY];
			byte byteScanDuration = (byte)settings[ZigBeeCommunicator.SCAN_DURATION_KEY];
			ulong ulongPanID = (UInt64)settings[ZigBeeCommunicator.PAN_ID_KEY];
			ulong ulongEncryptionKeyHigh = (UInt64)settings[ZigBeeCommunicator.ENCRYPTION_KEY_HIGH_KEY];
			ulong ulongEncryptionKeyLow = (UInt64)settings[ZigBeeCommunicator.ENCRYPTION_KEY_LOW_KEY];
			// Big-endian split. For example, 0x2492 becomes {0x24, 0x92}.
			byte[] scanChannels = new byte[] {
							(byte)(ushortScanChannels >> 8),
							(byte)(ushortScanChannels)
						};
			byte[] scanDuration = new byte[] { byteScanDuration };
			// The eight bytes go most significant first. For example, 0x0102030405060708 becomes
			// 01 02 03 04 05 06 07 08.
			byte[] panID = new byte[] {
							(byte)(ulongPanID >> 56),
							(byte)(ulongPanID >> 48),
							(byte)(ulongPanID >> 40),
							(byte)(ulongPanID >> 32),
							(byte)(ulongPanID >> 24),
							(byte)(ulongPanID >> 16),
							(byte)(ulongPanID >> 8),
							(byte)(ulongPanID)
						};
			// A 16-byte key made of the high word's eight bytes, most significant first, followed
			// by the low word's eight bytes in the same order.
			byte[] encryptionKey = new byte[] {
							(byte)(ulongEncryptionKeyHigh >> 56),
							(byte)(ulongEncryptionKeyHigh >> 48),
							(byte)(ulongEncryptionKeyHigh >> 40),
							(byte)(ulongEncryptionKeyHigh >> 32),
							(byte)(ulongEncryptionKeyHigh >> 24),
							(byte)(ulongEncryptionKeyHigh >> 16),
							(byte)(ulongEncryptionKeyHigh >> 8),
							(byte)(ulongEncryptionKeyHigh),

							(byte)(ulongEncryptionKeyLow >> 56),
							(byte)(ulongEncryptionKeyLow >> 48),
							(byte)(ulongEncryptionKeyLow >> 40),
							(byte)(ulongEncryptionKeyLow >> 32),
							(byte)(ulongEncryptionKeyLow >> 24),
							(byte)(ulongEncryptionKeyLow >> 16),
							(byte)(ulongEncryptionKeyLow >> 8),
							(byte)(ulongEncryptionKeyLow)
						};
			try
			{
				// The commands go out one at a time in this order, and each waits for its own
				// reply. A reply with a non-OK status is dropped by the receive path, so that
				// Write times out, the exception is caught, and the remaining commands are never
				// sent.
				Write(new ZBLLATCommand("RE"));
				Write(new ZBLLATCommand("ZS", Defaults.STACK_PROFILE));
				Write(new ZBLLATCommand("NI", Defaults.NODE_IDENTIFIER));
				Write(new ZBLLATCommand("EE", Defaults.ENCRYPTION_ENABLE));
				Write(new ZBLLATCommand("EO", Defaults.ENCRYPTION_OPTIONS));
				Write(new ZBLLATCommand("AO", Defaults.API_OUTPUT_MODE));
				Write(new ZBLLATCommand("SP", Defaults.CYCLIC_SLEEP_PERIOD));
				Write(new ZBLLATCommand("SN", Defaults.NUBMER_OF_CYCLIC_SLEEP_PERIOD));
				Write(new ZBLLATCommand(ZigBeeCommunicator.PAN_ID_KEY, panID));
				Write(new ZBLLATCommand(ZigBeeCommunicator.SCAN_CHANNELS_KEY, scanChannels));
				Write(new ZBLLATCommand(ZigBeeCommunicator.SCAN_DURATION_KEY, scanDuration));
				Write(new ZBLLATCommand("KY", encryptionKey));
				Write(new ZBLLATCommand("WR"));
			}
			catch
			{ return false; }
			return true;
		}
		#endregion

		#region Write
		/// <summary>
		/// Sends one AT command and blocks the caller until its matching reply arrives. The port
		/// must be open. ND is refused here because its replies come back through
		/// ZigBeeNodeJoinedEvent instead. LLZB* requests are handed over to WriteRequest.
		/// </summary>
		public byte[] Write(ILLCommand llcommand)
		{
			byte[] handedOver;
			// LLZB* requests are handled first and their result is returned as is, without
			// touching the AT command path below.
			if (WriteRequest(llcommand, out handedOver))
			{ return handedOver; }

			if (!(llcommand is ZBLLATCommand))
			{ throw new ArgumentException("Only ZBLLATCommand type is allowed in synchronous write."); }

			ZBLLATCommand atCommand = llcommand as ZBLLATCommand;

			if (atCommand.ATCommand == "ND")
			{ throw new ArgumentException("Node discovery AT command must be used in asynchronous write."); }

			try
			{
				// A port that was never opened leaves Comm null, and the resulting exception
				// reaches the caller as CommunicationException.
				if (!Comm.IsOpen)
				{ throw new SerialPortClosedException(); }

				// The command is recorded and the handle reset before the bytes are written. A
				// reply that arrives quickly can then still be matched, and a signal left over
				// from an earlier reply cannot release this wait.
				SentATCommand = atCommand;
				ATCommandWaitHandle.Reset();

				Comm.Write(llcommand.CommandBuffer, 0, llcommand.CommandBuffer.Length);
				// Returns true only when HandleATCommandResponse signals. When the time runs out,
				// control falls through to the ReceiveTimeoutException below.
				if (ATCommandWaitHandle.WaitOne(ZigBeeCommunicator.AT_COMMAND_TIMEOUT_IN_MS))
				{ return AsyncDataReceived as byte[]; }
			}
			catch (SerialPortClosedException ex)
			{ throw ex; }
			catch (Exception)
			{ throw new CommunicationException(); }

			throw new ReceiveTimeoutException();
		}
		public byte[] Write(ILLCommand llcommand, ICommWriter commWriter)
		{ throw new NotSupportedException(); }
		public byte[] Write(ILLCommand llcommand, double timeout, int numberOfRetries)
		{ throw new NotSupportedException(); }
		public byte[] Write(ILLCommand llcommand, ICommWriter commWriter, double timeout, int numberOfRetries)
		{ throw new NotSupportedException(); }
		/// <summary>
		/// Writes the frame and returns at once, without waiting. Any replies come back later
		/// through the events. Among AT commands, only ND is accepted here.
		/// </summary>
		public void WriteAsync(ILLCommand llcommand)
		{
			if (!(llcommand is IZBLLCommand))
			{ throw new ArgumentException("Only IZBLLCommand type is allowed in asynchronous write."); }

			if (llcommand is ZBLLATCommand
				&& (llcommand as ZBLLATCommand).ATCommand != "ND")
			{ throw new ArgumentException("AT commands other than node discovery must be used in synchronous write."); }

			try
			{
				if (!Comm.IsOpen)
				{ throw new SerialPortClosedException(); }

				Comm.Write(llcommand.CommandBuffer, 0, llcommand.CommandBuffer.Length);
			}
			catch (SerialPortClosedException ex)
			{ throw ex; }
			catch (Exception ex)
			{ throw ex; }
		}
		/// <summary>
		/// Does what an LLZB* request names through the methods above and returns true; false for
		/// any other command. The port found is returned as ASCII bytes (none when no port answers),
		/// the module setup read is stored in the request, and a setup that fails to be read or
		/// written throws CommunicationException.
		/// </summary>
		private bool WriteRequest(ILLCommand llcommand, out byte[] reply)
		{
			reply = null;
			Dictionary<string, object> settings;
			if (llcommand is LLZBFindWirelessPortName)
			{ reply = System.Text.Encoding.ASCII.GetBytes(FindZigBeeComPortName(string.Empty)); }
			else if (llcommand is LLZBGetModuleSetup)
			{
				LLZBGetModuleSetup setup = llcommand as LLZBGetModuleSetup;
				// Opens the named port and leaves it open after reading. A failure to open or to
				// read throws instead of returning false.
				if (!Open(setup.PortName) || !GetZigBeeSettings(out settings))
				{ throw new CommunicationException(); }
				// These are the raw replies, 8, 2 and 1 bytes long, exactly as GetZigBeeSettings
				// stored them.
				setup.PanID = settings[PAN_ID_KEY] as byte[];
				setup.ScanChannels = settings[SCAN_CHANNELS_KEY] as byte[];
				setup.ScanDuration = settings[SCAN_DURATION_KEY] as byte[];
			}
			else if (llcommand is LLZBSetModuleSetup)
			{
				LLZBSetModuleSetup setup = llcommand as LLZBSetModuleSetup;
				settings = new Dictionary<string, object>();
				// These boxed properties must have the types that SetZigBeeSettings unboxes, or
				// that call throws InvalidCastException.
				settings.Add(SCAN_CHANNELS_KEY, setup.ScanChannels);
				settings.Add(SCAN_DURATION_KEY, setup.ScanDuration);
				settings.Add(PAN_ID_KEY, setup.PanID);
				settings.Add(ENCRYPTION_KEY_HIGH_KEY, setup.EncryptionKeyHi);
				settings.Add(ENCRYPTION_KEY_LOW_KEY, setup.EncryptionKeyLo);
				if (!Open(setup.PortName) || !SetZigBeeSettings(settings))
				{ throw new CommunicationException(); }
			}
			else if (llcommand is LLZBStartSamplingCommand)
			{
				LLZBStartSamplingCommand start = llcommand as LLZBStartSamplingCommand;
				// The rate is cast to byte without a range check, so a rate of 300 is sent as 44.
				WriteAsync(new ZBLLStartContinuousSamplingWithRate(start.LoggerNode, (byte)start.SampleRate));
			}
			else if (llcommand is LLZBStopSamplingCommand)
			{ WriteAsync(new ZBLLCommand((llcommand as LLZBStopSamplingCommand).LoggerNode, ZBLLCommandType.StopContinousSampling)); }
			else if (llcommand is LLZBChangeSampleRateCommand)
			{
				LLZBChangeSampleRateCommand change = llcommand as LLZBChangeSampleRateCommand;
				// The same byte truncation applies to the new rate.
				WriteAsync(new ZBLLUpdateRate(change.LoggerNode, (byte)change.NewSampleRate));
			}
			else
			{ return false; }
			return true;
		}
		#endregion

		#region Events
		/// <summary>
		/// The events are raised from the receive path. A handler whose target implements
		/// ISynchronizeInvoke runs through that target; any other handler runs on the thread that
		/// parsed the data.
		/// </summary>
		public event ZigBeeAlwaysOnModeReceived ZigBeeAlwaysOnModeReceivedEvent;
		public event ZigBeeBootloadReceived ZigBeeBootloadReceivedEvent;
		public event ZigBeeCyclicSleepModeReceived ZigBeeCyclicSleepModeReceivedEvent;
		public event ZigBeeEraseSector0Received ZigBeeEraseSector0ReceivedEvent;
		/// <summary>
		/// Raised when handling received bytes fails, or when EventFactory throws a LibException
		/// for a receive packet.
		/// </summary>
		public event ZigBeeErrorReceived ZigBeeErrorReceivedEvent;
		public event ZigBeeGetSampleCountsReceived ZigBeeGetSampleCountsReceivedEvent;
		public event ZigBeeGetSampleRealReceived ZigBeeGetSampleRealReceivedEvent;
		public event ZigBeeGetToolIDReceived ZigBeeGetToolIDReceivedEvent;
		/// <summary>
		/// Raised for both ND discovery replies and node identifier indicator frames.
		/// </summary>
		public event ZigBeeNodeJoined ZigBeeNodeJoinedEvent;
		public event ZigBeeNullResponseReceived ZigBeeNullResponseReceivedEvent;
		public event ZigBeeReadEEPROMReceived ZigBeeReadEEPROMReceivedEvent;
		public event ZigBeeReadMemoryReceived ZigBeeReadMemoryReceivedEvent;
		public event ZigBeeReadSerialNumberReceived ZigBeeReadSerialNumberReceivedEvent;
		public event ZigBeeSampleReceived ZigBeeSampleReceivedEvent;
		public event ZigBeeStopContinousSamplingReceived ZigBeeStopContinousSamplingReceivedEvent;
		public event ZigBeeUpdateEncryptionKeyReceived ZigBeeUpdateEncryptionKeyReceivedEvent;
		public event ZigBeeUpdatePanIDReceived ZigBeeUpdatePanIDReceivedEvent;
		public event ZigBeeUpdatePanIDEncryptionKeyReceived ZigBeeUpdatePanIDEncryptionKeyReceivedEvent;
		public event ZigBeeUpdateRateReceived ZigBeeUpdateRateReceivedEvent;
		public event ZigBeeWriteEEPROMReceived ZigBeeWriteEEPROMReceivedEvent;
		public event ZigBeeWriteMemoryReceived ZigBeeWriteMemoryReceivedEvent;
		public event ZigBeeWriteSerialNumberReceived ZigBeeWriteSerialNumberReceivedEvent;
		#endregion

		#region Inner Classes
		/// <summary>
		/// Fixed parameter values that SetZigBeeSettings writes to the module after RE.
		/// </summary>
		internal class Defaults
		{
			/// <summary>
			/// 2: Secured ZigBee Pro
			/// 1: ZigBee Pro
			/// </summary>
			public static readonly byte[] STACK_PROFILE = new byte[] { 0x02 };
			public static readonly byte[] NODE_IDENTIFIER = new byte[] { 0x4D, 0x45, 0x52, 0x43, 0x55, 0x52, 0x59 };
			public static readonly byte[] ENCRYPTION_ENABLE = new byte[] { 0x01 };
			/// <summary>
			/// 2: Include source and destination address in encryption.
			/// 1: Allow nodes with NO encryption to join.
			/// 0: Not Allow nodes with NO encryption to join.
			/// </summary>
			public static readonly byte[] ENCRYPTION_OPTIONS = new byte[] { 0x02 };
			/// <summary>
			/// 0: ATAP=0 and ATAO=0 (API output format)
			/// 1: ATAP=1 and ATAO=1 (escaped API output format)
			/// </summary>
			public static readonly byte[] API_OUTPUT_MODE = new byte[] { 0x00 };
			/// <summary>
			/// Sent as a two-byte value, most significant byte first.
			/// </summary>
			public static readonly byte[] CYCLIC_SLEEP_PERIOD = new byte[] { 0x0A, 0xF0 };
			public static readonly byte[] NUBMER_OF_CYCLIC_SLEEP_PERIOD = new byte[] { 0xFF, 0xFF };
			public static readonly byte[] SCAN_CHANNELS = new byte[] { 0x24, 0x92 };
		}

		/// <summary>
		/// Maps a received command type to its event arguments and to the matching event delegate
		/// of the given communicator.
		/// </summary>
		internal class EventFactory
		{
			public const string EVENT_KEY = "Event";
			public const string EVENT_ARGS_KEY = "EventArgs";

			/// <summary>
			/// The event field is read at call time and is null when nobody has subscribed.
			/// HandleReceivePacketResponse then raises nothing.
			/// </summary>
			public static Dictionary<string, object> GetEventArgs(
			ZigBeeCommunicator zbc,
			ZBReceivePacketFrame resp)
			{
				Dictionary<string, object> eventInfo = new Dictionary<string, object>();

				switch (resp.ReceivedCommand)
				{
					case ZBLLCommandType.AlwaysOnMode:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBAlwaysOnModeReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeAlwaysOnModeReceivedEvent);
						break;
					case ZBLLCommandType.Bootload:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBBootloadReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeBootloadReceivedEvent);
						break;
					case ZBLLCommandType.CyclicSleepMode:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBCyclicSleepModeReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeCyclicSleepModeReceivedEvent);
						break;
					case ZBLLCommandType.EraseSector:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBEraseSector0ReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeEraseSector0ReceivedEvent);
						break;
					// Both real-sample variants share the same argument type and the same event.
					case ZBLLCommandType.GetRealSample:
					case ZBLLCommandType.GetRealSampleWithRate:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBGetSampleRealReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeGetSampleRealReceivedEvent);
						break;
					case ZBLLCommandType.GetSampleCounts:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBGetSampleCountsReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeGetSampleCountsReceivedEvent);
						break;
					case ZBLLCommandType.GetToolID:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBGetToolIDReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeGetToolIDReceivedEvent);
						break;
					case ZBLLCommandType.NullResponse:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBNullResponseReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeNullResponseReceivedEvent);
						break;
					case ZBLLCommandType.Read128Bytes:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBReadMemoryReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeReadMemoryReceivedEvent);
						break;
					case ZBLLCommandType.ReadEEPROM:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBReadEEPROMReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeReadEEPROMReceivedEvent);
						break;
					case ZBLLCommandType.ReadSerialNumber:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBReadSerialNumberReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeReadSerialNumberReceivedEvent);
						break;
					// The rate variant of continuous sampling is reported as a sample, while the
					// plain variant below is reported as a real sample.
					case ZBLLCommandType.StartContinousSamplingWithRate:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBSampleReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeSampleReceivedEvent);
						break;
					case ZBLLCommandType.StartContinousSampling:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBGetSampleRealReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeGetSampleRealReceivedEvent);
						break;
					case ZBLLCommandType.StopContinousSampling:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBStopContinousSamplingReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeStopContinousSamplingReceivedEvent);
						break;
					case ZBLLCommandType.UpdateEndDeviceEncryptionKey:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBUpdateEncryptionKeyReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeUpdateEncryptionKeyReceivedEvent);
						break;
					case ZBLLCommandType.UpdateEndDevicePanID:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBUpdatePanIDReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeUpdatePanIDReceivedEvent);
						break;
					case ZBLLCommandType.UpdateEndDevicePanIDEncryptionKey:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBUpdatePanIDEncryptionKeyReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeUpdatePanIDEncryptionKeyReceivedEvent);
						break;
					case ZBLLCommandType.UpdateRate:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBUpdateRateReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeUpdateRateReceivedEvent);
						break;
					case ZBLLCommandType.Write128Bytes:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBWriteMemoryReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeWriteMemoryReceivedEvent);
						break;
					case ZBLLCommandType.WriteEEPROM:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBWriteEEPROMReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeWriteEEPROMReceivedEvent);
						break;
					case ZBLLCommandType.WriteSerialNumber:
						eventInfo.Add(EVENT_ARGS_KEY,
							new ZBWriteSerialNumberReceivedEventArgs(resp));
						eventInfo.Add(EVENT_KEY,
							zbc.ZigBeeWriteSerialNumberReceivedEvent);
						break;
					// An unknown command type throws rather than returning a dictionary without
					// entries.
					default:
						throw new NotSupportedCommandException();
				}

				return eventInfo;
			}
		}

		/// <summary>
		/// ProcessIncomingData moves forward with state + 1, so these values must stay consecutive
		/// and in wire order.
		/// </summary>
		internal enum ZBPacketReceiveState
		{
			DELIMITER = 0,
			LENGTH_HI = 1,
			LENGTH_LO = 2,
			FRAME_DATA = 3,
			CHECKSUM = 4,
			DONE = 5
		}
		#endregion

		#region Handling received data
		/// <summary>
		/// Reads every available byte into inData, then parses one frame at a time. The loop
		/// continues while a pass moves pindex to a new non-zero index. For example, two 10-byte
		/// frames in 20 bytes move pindex from 0 to 10, then to 20, which clears the buffer and
		/// resets pindex to 0, ending the loop.
		/// </summary>
		private void Comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			try
			{
				SerialPort serial = sender as SerialPort;
				int numOfReceivedBytes = Comm.BytesToRead;
				byte[] recBuf = new byte[numOfReceivedBytes];

				serial.Read(recBuf, 0, numOfReceivedBytes);
				inData.AddRange(recBuf);

				int previousIndex;
				do
				{
					previousIndex = this.pindex;
					HandleDataReceived();
				} while (this.pindex != previousIndex && this.pindex != 0);
			}
			catch
			{
				// Any failure while reading or parsing is reported through the error event, not
				// thrown back to the port's event thread.
				RaiseEventOnUIThread(ZigBeeErrorReceivedEvent,
					new object[] { this, new ZBErrorReceivedEventArgs(new CommunicationException()) });
			}
		}
		/// <summary>
		/// Handles at most one complete frame per call. A partial frame leaves pindex unchanged, so
		/// the same bytes are scanned again once more data has arrived.
		/// </summary>
		private void HandleDataReceived()
		{
			try
			{
				// process incoming data to get packets
				List<byte> processedData = null;
				// The parser works on a snapshot array, so bytes appended during parsing wait for
				// the next pass.
				byte[] data = inData.ToArray();
				if (data.Length == 0
					|| !ProcessIncomingData(data, out processedData))
				{ return; }

				// remove processed data from recevied data array.
				if (this.pindex == this.inData.Count)
				{
					this.pindex = 0;
					this.inData.Clear();
				}

				// extract API
				byte[] extractedData = ExtractAPIFrame(processedData.ToArray());
				if (extractedData == null || extractedData.Length == 0)
				{ return; }

				// handle api_buffer
				switch (extractedData[0])
				{
					case ZBFrameType.AT_COMMAND_RESPONSE:
						// AT command response
						HandleATCommandResponse(extractedData);
						break;
					case ZBFrameType.NODE_IDENTIFIER_INDICATOR:
						// node identifier indicator
						// Aysnchronously sent by ZigBee Radio with Node Information
						HandleNodeIdentifierIndicatorResponse(extractedData);
						break;
					case ZBFrameType.RECEIVE_PACKET:
						// receive packet
						HandleReceivePacketResponse(extractedData);
						break;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Takes the 16-bit length from bytes 1 and 2 and copies that many bytes from index 3. For
		/// example, 7E 00 02 88 01 76 gives {88, 01}. Buffers of three bytes or fewer, or ones
		/// shorter than their stated length, give an empty array.
		/// </summary>
		private byte[] ExtractAPIFrame(byte[] commandBuffer)
		{
			List<byte> apiFrame = new List<byte>();
			if (commandBuffer.Length > 3)
			{
				// Token.0: Delimiter
				// Token.1: Length - Hi
				// Token.2: Length - Lo
				int numberOfApiFrameData = 0;
				numberOfApiFrameData += commandBuffer[1] << 8;
				numberOfApiFrameData += commandBuffer[2];

				for (int i = 0; i < numberOfApiFrameData; i++)
				{
					int currentIndex = i + 3;
					if (currentIndex < commandBuffer.Length)
					{ apiFrame.Add(commandBuffer[currentIndex]); }
					else
					{ apiFrame.Clear(); break; }
				}
			}
			return apiFrame.ToArray();
		}
		private void HandleATCommandResponse(byte[] frameBuffer)
		{
			ZBATCommandResponseFrame resp = new ZBATCommandResponseFrame(frameBuffer);

			// A non-OK status is dropped without signalling, so a waiting Write ends with
			// ReceiveTimeoutException.
			if (resp.CommandStatus != ZBATCommandResponseFrame.Status.OK)
			{ return; }
			// A reply carrying another frame ID is dropped, so a late answer to an earlier command
			// cannot satisfy the current wait.
			if (this.SentATCommand != null && this.SentATCommand.FrameID != resp.FrameID)
			{ return; }

			// Node Discovery
			if (resp.ATCommand == "ND")
			{
				// ND replies come from WriteAsync and are turned into join events, never into a
				// Write result.
				HandleNodeDiscoveryResponse(resp);
				return;
			}

			// A matching frame ID with a different command name throws. The exception reaches
			// Comm_DataReceived, which reports it through the error event.
			if (this.SentATCommand.ATCommand != resp.ATCommand)
			{ throw new ArgumentException(); }

			// The data is stored before Set, so the released Write reads this reply.
			this.AsyncDataReceived = resp.CommandData;
			ATCommandWaitHandle.Set();
		}
		/// <summary>
		/// Reads bytes 0 and 1 into PANID, bytes 2 to 9 into the address, and bytes from index 10
		/// up to the first zero byte into the identifier, one char per byte. For example, 14 bytes
		/// with "ABC" at 10 to 12 and a zero at 13 give "ABC". The event is raised only when all
		/// three parts are present.
		/// </summary>
		private void HandleNodeDiscoveryResponse(ZBATCommandResponseFrame resp)
		{
			byte[] MYAddress = null;
			byte[] PANID = null;
			string NodeIdentifier = String.Empty;

			if (resp.CommandData.Length > 1)
			{
				PANID = new byte[2];
				Array.Copy(resp.CommandData, 0, PANID, 0, 2);
			}

			if (resp.CommandData.Length > 9)
			{
				MYAddress = new byte[8];
				Array.Copy(resp.CommandData, 2, MYAddress, 0, 8);
			}

			if (resp.CommandData.Length > 10)
			{
				for (int i = 10; i < resp.CommandData.Length; ++i)
				{
					if (resp.CommandData[i] == 0x0)
					{ break; }
					NodeIdentifier += ((char)resp.CommandData[i]).ToString();
				}
			}

			if (MYAddress != null
				&& PANID != null
				&& !String.IsNullOrEmpty(NodeIdentifier))
			{
				object[] args = new object[2];
				args[0] = this;
				args[1] = new ZBNodeJoinedEventArgs(
					MYAddress,
					PANID,
					NodeIdentifier);

				RaiseEventOnUIThread(ZigBeeNodeJoinedEvent, args);
			}
		}
		private void HandleNodeIdentifierIndicatorResponse(byte[] frameBuffer)
		{
			ZBNodeIdentifierIndicatorFrame resp = new ZBNodeIdentifierIndicatorFrame(frameBuffer);
			// Indicator frames always raise the join event, with the details parsed by
			// ZBNodeIdentifierIndicatorFrame.
			RaiseEventOnUIThread(ZigBeeNodeJoinedEvent,
				new object[] { this, new ZBNodeJoinedEventArgs(resp) }
			);
		}
		/// <summary>
		/// A LibException from EventFactory is turned into an error event carrying the packet. An
		/// event with no subscribers leaves the delegate null, and nothing is raised.
		/// </summary>
		private void HandleReceivePacketResponse(byte[] frameBuffer)
		{
			ZBReceivePacketFrame resp = new ZBReceivePacketFrame(frameBuffer);
			Delegate eventDelegate = null;
			object[] eventArgs = { this, null };

			try
			{
				Dictionary<string, object> eventInfo =
					ZigBeeCommunicator.EventFactory.GetEventArgs(this, resp);
				eventDelegate = eventInfo[ZigBeeCommunicator.EventFactory.EVENT_KEY] as Delegate;
				eventArgs[1] = eventInfo[ZigBeeCommunicator.EventFactory.EVENT_ARGS_KEY];
			}
			catch (LibException ex)
			{
				eventDelegate = ZigBeeErrorReceivedEvent;
				eventArgs[1] = new ZBErrorReceivedEventArgs(resp, ex);
			}
			finally
			{
				// make sure that args can't be null
				if (eventDelegate != null && eventArgs[1] != null)
				{ RaiseEventOnUIThread(eventDelegate, eventArgs); }
			}
		}

		/// <summary>
		/// The inData parameter is the snapshot array and hides the field. The state is local, so
		/// every call restarts at the delimiter from pindex. The method returns true only after a
		/// checksum matches, having moved pindex just past the checksum byte.
		/// </summary>
		private bool ProcessIncomingData(byte[] inData, out List<byte> processedData)
		{
			ZBPacketReceiveState state = ZBPacketReceiveState.DELIMITER;
			int numOfFrameData = 0;
			byte csCalc = 0x00;
			bool process = false;

			processedData = new List<byte>();

			for (int i = this.pindex; i < inData.Length; ++i)
			{
				byte inByte = inData[i];

				switch (state)
				{
					// Bytes before a delimiter are skipped and not queued.
					case ZBPacketReceiveState.DELIMITER:
						// token0: 0x7E
						if (inByte == ZBAPIFrameBase.DELIMITER)
						{
							// next state
							state = state + 1;
							// queue data
							processedData.Add(inByte);
						}
						break;

					case ZBPacketReceiveState.LENGTH_HI:
						// The length is big-endian. For example, 0x00 followed by 0x05 means five
						// frame data bytes.
						numOfFrameData += (inByte << 8);
						// next state
						state = state + 1;
						// queue data
						processedData.Add(inByte);
						break;

					case ZBPacketReceiveState.LENGTH_LO:
						numOfFrameData += inByte;
						// next state
						state = state + 1;
						// queue data
						processedData.Add(inByte);
						break;

					case ZBPacketReceiveState.FRAME_DATA:
						// Check Sum
						csCalc += inByte;
						// count down the number of data
						--numOfFrameData;
						if (numOfFrameData == 0)
						{
							// next state
							state = state + 1;
						}
						// queue data
						processedData.Add(inByte);
						break;

					case ZBPacketReceiveState.CHECKSUM:
						// Check Sum
						csCalc = (byte)(0xFF - csCalc);
						if (csCalc == inByte)
						{
							// next state
							state = state + 1;
							// queue data
							processedData.Add(inByte);
						}
						else
						{
							// clear the queued data
							state = ZBPacketReceiveState.DELIMITER;
							// A mismatch discards the queued bytes, and scanning goes on from the
							// next byte, looking for a new delimiter.
							csCalc = 0x00;
							processedData.Clear();
						}
						break;
				}

				if (state == ZBPacketReceiveState.DONE)
				{
					// Marks the end of this frame so that the next call starts right after its
					// checksum.
					this.pindex = i + 1;
					process = true;
					break;
				}
			}
			return process;
		}
		#endregion

		/// <summary>
		/// Each subscriber is handled on its own. A target that implements ISynchronizeInvoke gets
		/// BeginInvoke, which does not wait; any other subscriber is called directly on the current
		/// thread. An exception from one subscriber is swallowed, so the remaining subscribers are
		/// still called.
		/// </summary>
		private void RaiseEventOnUIThread(Delegate d, object[] args)
		{
			if (d == null)
			{ return; }
			Delegate[] delegates = d.GetInvocationList();

			if (delegates == null)
			{ return; }

			foreach (Delegate del in delegates)
			{
				try
				{
					if (del == null) { continue; }
					ISynchronizeInvoke si = del.Target as ISynchronizeInvoke;
					if (si == null)
					{ del.DynamicInvoke(args); }
					else
					{ si.BeginInvoke(del, args); }
				}
				catch { }
			}
		}
	}
}
