/*
 * Keeps one MAVLink link to a vehicle. The constructors build UDP, serial or log-file transports,
 * either as one connection or as a list of channels. StartConnectionThread initialises them,
 * subscribes to their packets and starts four timers, and StopConnectionThread undoes this. Every
 * received packet goes through Connection_OnPacketReceived, which updates a lazily created
 * MAVCurrentState, raises events, and passes acknowledgements, parameter values and status texts
 * to the queues further down. Outgoing commands, parameter reads and parameter writes wait in
 * lock-protected lists that timers at 50, 100 and 500 ms resend until an answer arrives or the
 * tries run out, while a 1 s timer tracks heartbeat age, flushes split status texts and runs the
 * startup requests. Packets are only processed once CurrentState has been read, and the queues
 * exist only after StartConnectionThread has run.
 */
using GMap.NET;
using torsaFen.Forms.Dialogs;
using torsaFen.IxvaRex.Events;
using torsaFen.IxvaRex.Heartbeat_decoder;
using torsaFen.Modules;
using MavLinkNet;
using SpeechEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Translate;
using Utilities;
using torsaFen.SeldaTra;

namespace torsaFen.IxvaRex
{
	public class MAVConnection
	{
		/// <summary>
		/// Reset to CompassData.Empty before each compass-carrying packet fills it in, so any field
		/// a message does not carry stays NaN instead of keeping a value left over from another
		/// message type.
		/// </summary>
		private CompassData compassData = CompassData.Empty;

		public ParameterValuesSource ParameterValuesFrom { get; set; }

		public DateTime ParameterValuesTime { get; set; }

		public enum CONNECTION_TYPE
		{
			SERIAL, UDP, TCP, P2P, TLOG, UNKNOWN
		}

		/// <summary>
		/// Link quality in percent, clamped to 0..100 and recomputed from every RADIO_STATUS
		/// packet; RSSI_percent below is set in the same place.
		/// </summary>
		public int RxQuality;

		public int TxQuality;

		public int RSSI_percent;

		/// <summary>
		/// Target system for commands and the filter that decides which packets belong to this
		/// vehicle. It stays 0 until the string constructor sets it or the first matching
		/// tilt-rotor heartbeat supplies it.
		/// </summary>
		private byte sysid;

		private byte compid;

		/// <summary>
		/// The last arming state and flight mode seen, compared on each heartbeat so the change
		/// events fire only on an actual change and not on every heartbeat.
		/// </summary>
		private bool armedStatePrev;

		private string flightModePrev;

		private string connectionName = "";

		/// <summary>
		/// Unfinished multi-chunk status texts, at most one per (system id, component id) source.
		/// The packet handler and the 1 s timer both use it, always under a lock on the dictionary
		/// itself.
		/// </summary>
		private readonly Dictionary<Tuple<byte, byte>, PendingStatusText> pendingStatusTexts = new Dictionary<Tuple<byte, byte>, PendingStatusText>();

		public LinkQuality Link { get; } = new LinkQuality();

		public Func<bool> JoystickOn = () => false;

		public CONNECTION_TYPE connectionType;

		public string ConnectionAddess;

		/// <summary>
		/// Set for single-transport links by the first and the string constructors, and null for
		/// channel links, where channels holds the transports instead. Most members check
		/// connection first and fall back to channels.
		/// </summary>
		public MavLinkGenericTransport connection = null;

		private List<Channel> channels = new List<Channel>();

		private MAVLinkParamList paramList = new MAVLinkParamList();

		public UasAutopilotVersion uasAutoPilotVersion = new UasAutopilotVersion();

		/// <summary>
		/// Total parameter count as reported by the most recent PARAM_VALUE, from whichever source
		/// it came.
		/// </summary>
		private ushort paramsCount = 0;

		private System.Timers.Timer mavTelemetryLostRunner;

		/// <summary>
		/// Acknowledgement waits for commands: AckWaitFirstMs is used until a reply time has been
		/// measured, then three times the measured time clamped to 300..1500 ms.
		/// AckWaitInProgressMs replaces the wait once the vehicle answers IN_PROGRESS.
		/// </summary>
		private const int AckWaitFirstMs = 1000;
		private const int AckWaitMinMs = 300;
		private const int AckWaitMaxMs = 1500;
		private const int AckWaitInProgressMs = 30000;

		/// <summary>
		/// Smoothed reply time of the vehicle in milliseconds. It stays NaN until the first
		/// acknowledgement of a single-try command is timed, and it rises after timeouts.
		/// </summary>
		private double answerTimeMs = double.NaN;

		private System.Timers.Timer mavCommandRunner;

		private System.Timers.Timer mavParamWriterRunner;

		private System.Timers.Timer mavParamReadRunner;

		public string ConnectionName
		{
			get => connectionName;
			set
			{
				if (!connectionName.Equals(value))
				{
					connectionName = value;
				}
			}
		}

		/// <summary>
		/// Creates the state on first read. The packet handler returns early while currentState is
		/// still null, so no packet updates any state until something has read this property.
		/// </summary>
		public MAVCurrentState CurrentState
		{
			get
			{
				if (currentState == null)
				{
					currentState = new MAVCurrentState();
				}
				return currentState;
			}
		}

		/// <summary>
		/// These helpers are built on first use and given this connection. StopConnectionThread
		/// sets events to null, so a fresh VehicleEvents is created on the next access.
		/// </summary>
		public GnssStatus Gnss => gnss ?? (gnss = new GnssStatus(this));

		public UavPositionStatus UavPosition => uavPosition ?? (uavPosition = new UavPositionStatus(this));

		public VehicleEvents Events => events ?? (events = new VehicleEvents(this));

		public ManualControlSource ManualControlSources => manualControlSources ?? (manualControlSources = new ManualControlSource(this));

		/// <summary>
		/// Transfer figures come only from the single connection; channel links report 0 for all of
		/// them.
		/// </summary>
		public uint RxBps => connection != null ? connection.rx_bps : 0U;
		public uint RxPps => connection != null ? connection.rx_package_rate : 0U;
		public uint RxInvalid => connection != null ? connection.rx_packages_invalid_percent : 0U;
		public double RXHeartBeatRate => connection != null ? connection.rx_heartbeat_rate : 0;
		public uint TxBps => connection != null ? connection.tx_bps : 0U;
		public byte SystemId => sysid;
		public byte ComponentId => compid;

		private MAVCurrentState currentState;

		private GnssStatus gnss;

		private UavPositionStatus uavPosition;

		private VehicleEvents events;

		private ManualControlSource manualControlSources;

		public event EventHandler ConnectionThreadStoped;

		public event EventHandler ConnectionThreadStarted;

		public event EventHandler<bool> OnArmingStateChanged;

		public event EventHandler<MavVtolState> OnVtolStatusChanged;

		public event EventHandler<string> OnFlightModeChanged;

		public event EventHandler<MAVLinkParam> OnParameterReceived;

		public event EventHandler<MAVLinkParam> OnParameterSet;

		public event EventHandler<MavLinkPacketBase> OnPacketReceived;

		public event EventHandler<CompassData> CompassEvent;

		public event EventHandler<UasGpsRawInt> GPSEvent;

		public event EventHandler<int> RelayHeartbeatEvent;

		/// <summary>
		/// XORs all the words together and prints the result as eight upper-case hex digits, so {
		/// 0x1, 0x2, 0x4, 0x8 } gives "0000000F".
		/// </summary>
		private string GetStringHash(uint[] key)
		{
			uint buf2 = 0;
			for (int i = 0; i < key.Length; i++)
				buf2 ^= key[i];
			return buf2.ToString("X8");
		}


		/// <summary>
		/// Appends one line to the first .keys file found in the key directory under the user data
		/// folder, or to a new file named after the current local time when none exists yet. Being
		/// async void, the caller does not wait for the write to finish.
		/// </summary>
		private static async void AppendKey(string line)
		{
			string logDirectory = System.IO.Path.Combine(Settings.GetUserDataDirectory(), Utilities.Settings.Instance["uLogKeysDir"]);
			var files = System.IO.Directory.GetFiles(logDirectory, "*.keys", System.IO.SearchOption.TopDirectoryOnly);

			string fileName = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fffffff") + ".keys";

			if (files.Length == 0)
			{
				fileName = System.IO.Path.Combine(logDirectory, fileName);
			}
			else
			{
				fileName = files[0];
			}
			using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fileName, true))
			{
				await writer.WriteAsync(line);
			}
		}

		/// <summary>
		/// Reading a null list replaces it with a new empty one, so callers never receive null; the
		/// setter lets a whole list be swapped in.
		/// </summary>
		public MAVLinkParamList ParamList
		{
			get
			{
				if (paramList == null)
					paramList = new MAVLinkParamList();
				return paramList;
			}
			set
			{
				paramList = value;
			}
		}

		public ushort ParamsCount => paramsCount;

		/// <summary>
		/// True as soon as a transport or channel exists, whether or not any data has arrived;
		/// StopConnectionThread clears both.
		/// </summary>
		public bool IsConnected => connection != null || channels.Count > 0;


		/// <summary>
		/// True once a heartbeat has stamped LastUpdate; it stays false while CurrentState has
		/// never been created.
		/// </summary>
		public bool VehicleHeartbeatReceived => currentState != null && currentState.HeartBeat.LastUpdate != DateTime.MinValue;

		/// <summary>
		/// Returns the single connection, or every distinct transport of the channels. A transport
		/// that serves both directions of a channel appears only once thanks to the HashSet, and a
		/// new list is built on every read.
		/// </summary>
		public List<MavLinkGenericTransport> Transports
		{
			get
			{
				if (connection != null)
					return new List<MavLinkGenericTransport>{ connection };
				var list = new System.Collections.Generic.HashSet<MavLinkGenericTransport>();
				foreach (var channel in channels)
				{
					if (channel.connRx != null) list.Add(channel.connRx);
					if (channel.connTx != null) list.Add(channel.connTx);
				}
				return new List<MavLinkGenericTransport>(list);
			}
		}

		public string ConnectionStatus()
		{
			if (connection != null)
				return connection.connectionStatus;
			return "";
		}

		/// <summary>
		/// Wraps an existing transport and, unlike the other constructors, subscribes to its
		/// packets here, before StartConnectionThread runs.
		/// </summary>
		public MAVConnection(	MavLinkGenericTransport mavlink)
        {
			connection = mavlink;
			connection.OnPacketReceived += Connection_OnPacketReceived;
		}

		/// <summary>
		/// This constructor is used to configure the MAV for Wi-Fi as multiUDP usage
		/// </summary>
		/// <param name="reporter"></param>
		/// <param name="endpoints"></param>
		/// <param name="connectionName"></param>
		public MAVConnection(ConnectionProgressReporterDialog reporter, ConnectionEndpoint[] endpoints, string connectionName)
		{
			_startupTasksDone = false;
			channels = new List<Channel>();
			// Each endpoint becomes a UDP channel whose single transport both sends and receives;
			// the progress reporter is told about every endpoint before its key is checked.
			foreach (ConnectionEndpoint endpoint in endpoints)
			{
				string key = string.Empty;
				key = endpoint.Key;
				reporter?.UpdateStatusList($"Opening UDP connection {endpoint.Address}:{endpoint.Port}/{endpoint.ListeningPort}", ConnectionProgressReporterDialog.ProgressStatus.OK);
				// An endpoint whose key is not valid base64 is reported as failed and skipped.
				// This check also keeps the FromBase64String call in the transport initializer
				// below from throwing.
				if (!string.IsNullOrEmpty(key))
				{
					try
					{
						System.Convert.FromBase64String(key);
					}
					catch (FormatException)
					{
						reporter?.UpdateStatusList($"Opening UDP connection {endpoint.Address}:{endpoint.Port}/{endpoint.ListeningPort} AES key invalid. Skipped...", ConnectionProgressReporterDialog.ProgressStatus.FAIL);
						continue;
					}
				}

				// Check if this is the same channel to avoid duplicating
				string epName = $"{endpoint.Address}:{endpoint.Port}:{endpoint.ListeningPort}";
				if (!channels.Any(x => x.connName.Equals(epName)))
				{
					// Without a numeric listening port the transport listens on its target port. A
					// non-numeric target port makes int.Parse throw out of the constructor.
					bool hasListeningPort = int.TryParse(endpoint.ListeningPort, out int listeningPort);
					var transport = new MavLinkUdpTransport
					{
						TargetIpAddress = Helpers.getIP(endpoint.Address),
						UdpTargetPort = int.Parse(endpoint.Port),
						UdpListeningPort = hasListeningPort ? listeningPort : int.Parse(endpoint.Port),
						ChooseLocalIP = "bigger",
						MavlinkSystemId = 255,
						MavlinkComponentId = 1,
						DoEncryption = !string.IsNullOrEmpty(key),
						MavlinkAESKey = System.Convert.FromBase64String(key),
						WireProtocolVersion = WireProtocolVersion.v20,
						LogFilePath = Utilities.LogFolders.Tlogs,
					};

					var channel = new Channel
					{
						connName = epName,
						connTx = transport,
						connRx = transport,
					};
					channels.Add(channel);
				}
			}
			this.connectionName = connectionName;
		}

		/// <summary>
		/// This constructor is used to configure the MAV for serial port channels
		/// </summary>
		/// <param name="reporter"></param>
		/// <param name="channels"></param>
		/// <param name="connectionName"></param>
		public MAVConnection(ConnectionProgressReporterDialog reporter, ConnectionChannel[] channels, string connectionName)
		{
			_startupTasksDone = false;
			// Ports missing from the system's port list are reported and skipped; every other
			// entry gets its own serial transport.
			List<string> portnames = Helpers.GetPortNames().ToList();
			this.channels = new List<Channel>();
			foreach (ConnectionChannel id in channels)
			{
				if (!portnames.Contains(id.SerialPort))
				{
					reporter?.UpdateStatusList("Serial port " + id.SerialPort + " not found, skipped...", ConnectionProgressReporterDialog.ProgressStatus.OK);
					continue;
				}

				// Direction is read as dash-separated tokens: "TX-RX" gives a two-way channel,
				// "TX" a send-only one and "RX" a receive-only one. Any other text creates the
				// transport but adds no channel.
				string[] dir = id.Direction.ToUpper().Split(new char[] { '-' });
				if (dir.Length != 0)
				{
					int baudrateread;
					if (!int.TryParse(id.SerialBaud, out baudrateread))
						baudrateread = -1; // Ability to open a port w/o baud rate
					if (reporter != null)
					{
						reporter.UpdateStatusList($"Opening serial port {id.SerialPort}:{baudrateread}", ConnectionProgressReporterDialog.ProgressStatus.PENDING);
					}
					// A missing or non-numeric baud rate reaches this point as -1 and opens the
					// port at 57600.
					var mavSerialPort = new MavLinkSerialPortTransport
					{
						SerialPortName = id.SerialPort,
						BaudRate = (baudrateread < 0) ? 57600 : baudrateread,
						MavlinkSystemId = 255,
						MavlinkComponentId = 1,
						wireProtocolVersion = WireProtocolVersion.v20,
						LogFilePath = Utilities.LogFolders.Tlogs
					};

					if (dir.Contains("TX") && dir.Contains("RX"))
					{
						this.channels.Add(new Channel
						{
							connTx = mavSerialPort,
							connRx = mavSerialPort
						});
					}
					else if (dir.Contains("TX") && !dir.Contains("RX"))
					{
						this.channels.Add(new Channel
						{
							connTx = mavSerialPort
						});
					}
					else if (!dir.Contains("TX") && dir.Contains("RX"))
					{
						this.channels.Add(new Channel
						{
							connRx = mavSerialPort
						});
					}
				}
			}
			this.connectionName = connectionName;
		}

		/// <summary>
		/// With this constructor we try to manage a single channel that comes from a string but may be used when loading tlogs
		/// </summary>
		/// <param name="reporter"></param>
		/// <param name="connectionString"></param>
		/// <param name="system_id"></param>
		/// <param name="connectionName"></param>
		public MAVConnection(ConnectionProgressReporterDialog reporter, string connectionString, int system_id, String connectionName)
        {
			_startupTasksDone = false;
			connectionType = CONNECTION_TYPE.UNKNOWN;

			// The scheme prefix picks the transport type. Anything unknown stays UNKNOWN and later
			// leaves through the default branch without a transport.
			if (connectionString.StartsWith("udp://"))
			{
				connectionType = CONNECTION_TYPE.UDP;
			}
			else if (connectionString.StartsWith("tcp://"))
			{
				connectionType = CONNECTION_TYPE.TCP;
			}
			else if (connectionString.StartsWith("serial://"))
			{
				connectionType = CONNECTION_TYPE.SERIAL;
			}
			else if (connectionString.StartsWith("p2p://"))
			{
				connectionType = CONNECTION_TYPE.P2P;
			}
			else if (connectionString.StartsWith("tlog://"))
			{
				connectionType = CONNECTION_TYPE.TLOG;
			}
			connectionString = connectionString.Remove(0, connectionString.IndexOf("://") + "://".Length);

			// Splitting on ':' yields the positional arguments. A path to a log file is not split
			// into parts, because the TLOG case reads the whole remainder instead.
			var connectionArguments = connectionString.Split(':');
			//form opened with just a port name "COMx"; a tlog path needs no colon
			if (connectionArguments.Length < 2 && connectionType != CONNECTION_TYPE.TLOG)
			{
				// Returning here leaves connection null and sysid unset, and with channels empty
				// IsConnected stays false.
				return;
			}

			switch (connectionType)
			{
				case CONNECTION_TYPE.SERIAL:
                    {
						// The first argument must name a port the system lists. Otherwise the
						// reporter shows the failure for two seconds and no transport is made.
						var portnames = Helpers.GetPortNames().ToList();
						if (!portnames.Contains(connectionArguments[0]))
						{
							if (reporter != null)
							{
								reporter.UpdateStatusList("Serial port " + connectionArguments[0] + " not found, skipped...", ConnectionProgressReporterDialog.ProgressStatus.FAIL);
								Thread.Sleep(2000);
							}
							return;
						}
						// Only a positive parsed baud rate replaces the 57600 default; the loop
						// then runs once with that single rate.
						int baudrateread = -1;
						int.TryParse(connectionArguments[1], out baudrateread);
						int[] baudrates = { 57600 };
						if (baudrateread > 0)
							baudrates = new[] { baudrateread };

						foreach (var baudrate in baudrates)
						{
							if (baudrate >= 0)  // Ability to open a port w/o baud rate
							{
								reporter?.UpdateStatusList($"Opening serial port {connectionArguments[0]}:{baudrate}", ConnectionProgressReporterDialog.ProgressStatus.PENDING);

								connection = new MavLinkSerialPortTransport
								{
									SerialPortName = connectionArguments[0],
									BaudRate = baudrate,
									MavlinkSystemId = 255,
									MavlinkComponentId = 1,
									wireProtocolVersion = WireProtocolVersion.v20,
									LogFilePath = Utilities.LogFolders.Tlogs
								};
							}
						}
                    }
					break;

				case CONNECTION_TYPE.UDP:
                    {

						// String containing the base64 key
						string key = string.Empty;
						// The arguments are host:targetPort[:listeningPort[:base64Key]], and a key
						// is only read when all four parts are present.
						if (connectionArguments.Length == 4)
							key = connectionArguments[3];

						reporter?.UpdateStatusList($"Opening UDP connection {connectionArguments[0]}:{connectionArguments[1]}", ConnectionProgressReporterDialog.ProgressStatus.OK);

						// Make sure the string is a valid base64 string if exists
						if (!string.IsNullOrEmpty(key))
						{
							try
							{
								Convert.FromBase64String(key);
							}
							catch (FormatException)
							{
								reporter?.UpdateStatusList($"Opening UDP connection {connectionArguments[0]}:{connectionArguments[1]} AES key invalid. Skipped...", ConnectionProgressReporterDialog.ProgressStatus.FAIL);
								// This break leaves the switch with connection still null, so
								// sysid and the name further down are still set.
								break;
							}
						}

						int listeningPort = 0;
						// A listening port is used only when a third argument parses as a number;
						// otherwise the target port doubles as the listening port.
						bool hasListeningPort = connectionArguments.Length > 2 && int.TryParse(connectionArguments[2], out listeningPort);
						var transport = new MavLinkUdpTransport
						{
							TargetIpAddress = Helpers.getIP(connectionArguments[0]),
							UdpTargetPort = int.Parse(connectionArguments[1]),
							UdpListeningPort = hasListeningPort ? listeningPort : int.Parse(connectionArguments[1]),
							ChooseLocalIP = "bigger",
							MavlinkSystemId = 255,
							MavlinkComponentId =	1,
							DoEncryption = !string.IsNullOrEmpty(key),
							MavlinkAESKey = Convert.FromBase64String(key), // This works because we know it's a valid base64 string
							WireProtocolVersion = WireProtocolVersion.v20,
							LogFilePath = Utilities.LogFolders.Tlogs,
						};

						connection = transport;
                    }
					break;

				case CONNECTION_TYPE.TLOG:
                    {
						// For a log file the whole remainder is the path, which is why the
						// argument-count check above exempts TLOG.
						string tlog = connectionString;
						reporter?.UpdateStatusList("Opening TLog " + tlog, ConnectionProgressReporterDialog.ProgressStatus.OK);

						connection = new MavLinkFileTransport
						{
							FileName = tlog,
							WireProtocolVersion = WireProtocolVersion.v20
						};
                    }
					break;

				// TCP and P2P get no transport here, and returning also skips setting sysid and
				// the name.
				case CONNECTION_TYPE.TCP:
				case CONNECTION_TYPE.P2P:
				default:
					return;
			}
			// Reached for SERIAL, UDP and TLOG, including a UDP key that failed validation; the
			// parameter list starts empty for the new link.
			sysid = (byte)system_id;
			this.connectionName = connectionName;
			paramsCount = 0;
			paramList = new MAVLinkParamList();
		}

		/// <summary>
		/// Set once the startup requests in the 1 s timer have run after the autopilot version
		/// arrived. The constructors clear it again.
		/// </summary>
		private bool _startupTasksDone = false;

		/// <summary>
		/// Initialises every transport. If one throws, those already initialised are disposed
		/// before the exception goes to the caller, and nothing else starts.
		/// </summary>
		public void StartConnectionThread()
		{
			var transports = new List<MavLinkGenericTransport>();
			try
			{
				foreach (var t in Transports)
				{
					t.Initialize();
					transports.Add(t);
				}
			}
			catch
			{
				foreach (var t in transports) t.Dispose();
				throw;
			}
			// Heartbeat loops and handlers are attached only after every transport has
			// initialised.
			foreach (var t in transports)
			{
				t.BeginHeartBeatLoop();
				// The transport constructor has subscribed already: each packet is handled once.
				t.OnPacketReceived -= Connection_OnPacketReceived;
				t.OnPacketReceived += Connection_OnPacketReceived;
				t.OnReceptionEnded += Connection_OnReceptionEnded;
			}

			// Clearing the flag means the next heartbeat gap of 3 s or more is logged again on
			// this link.
			telemetryLostReported = false;

			ConnectionThreadStarted?.Invoke(this, EventArgs.Empty);

			lock (pendingStatusTexts) pendingStatusTexts.Clear();

			// Each start builds new empty command and parameter queues, dropping anything left
			// from an earlier run. StopConnectionThread stops these timers without checking them,
			// so it relies on this method having run.
			mavCommandList = new List<MavCommandListEntry>();
			// The command timer ticks every 50 ms, so acknowledgement waits as short as 300 ms are
			// checked closely.
			mavCommandRunner = new System.Timers.Timer
			{
				Interval = 50,
				Enabled = false
			};
			mavCommandRunner.Elapsed += sendMavCommandResponseTimeoutCheck;
			mavCommandRunner.Start();

			mavParamWriterList = new List<MavParamListEntry>();
			mavParamWriterRunner = new System.Timers.Timer
			{
				Interval = 500,
				Enabled = false
			};
			mavParamWriterRunner.Elapsed += sendMavParamWriteResponseTimeoutCheck;
			mavParamWriterRunner.Start();

			mavParamReaderList = new List<MavParamListEntry>();
			mavParamReadRunner = new System.Timers.Timer
			{
				Interval = 100,
				Enabled = false
			};
			mavParamReadRunner.Elapsed += sendMavParamReadResponseTimeoutCheck;
			mavParamReadRunner.Start();

			mavTelemetryLostRunner = new System.Timers.Timer
			{
				Interval = 1000,
				Enabled = false
			};
			mavTelemetryLostRunner.Elapsed += MavTelemetryLostRunner_Elapsed;
			mavTelemetryLostRunner.Start();
		}


		public void StopConnectionThread()
		{
			// The timers are stopped and unhooked before any transport is disposed. Only the
			// reception-ended handlers are removed; packet handlers stay attached to the disposed
			// transports.
			mavTelemetryLostRunner.Stop();
			mavTelemetryLostRunner.Elapsed -= MavTelemetryLostRunner_Elapsed;

			mavCommandRunner.Stop();
			mavCommandRunner.Elapsed -= sendMavCommandResponseTimeoutCheck;

			mavParamWriterRunner.Stop();
			mavParamWriterRunner.Elapsed -= sendMavParamWriteResponseTimeoutCheck;

			mavParamReadRunner.Stop();
			mavParamReadRunner.Elapsed -= sendMavParamReadResponseTimeoutCheck;

			if (connection != null) connection.OnReceptionEnded -= Connection_OnReceptionEnded;
			channels.ForEach(c => {
				if (c.connTx != null) c.connTx.OnReceptionEnded -= Connection_OnReceptionEnded;
				if (c.connRx != null) c.connRx.OnReceptionEnded -= Connection_OnReceptionEnded;
			});
			if (connection != null)
            {
				connection.Dispose();
            }
			else
            {
				channels.ForEach(c =>
				{
					if (c.connTx != null) c.connTx.Dispose();
					if (c.connRx != null) c.connRx.Dispose();
				});
			}
			connection = null;
			channels.Clear();
			ConnectionThreadStoped?.Invoke(this, EventArgs.Empty);

			// A state that existed is replaced by a fresh one, which keeps the packet handler
			// active; a state that was never created stays null. Link figures and decoded events
			// are cleared too, and events is rebuilt on the next access.
			currentState = currentState == null ? null : new MAVCurrentState();
			Link.Reset();
			events?.Clear();
			events = null;
		}
		#region CompassEvent
		/// <summary>
		/// These three raisers invoke their event on the caller's thread; for packets this is the
		/// thread that delivered the packet.
		/// </summary>
		public void OnCompassEvent(CompassData compassData)
		{
			CompassEvent?.Invoke(this, compassData);
		}
		#endregion

		#region GPSEvent
		public void OnGPSEvent(UasGpsRawInt gpsData)
		{
			GPSEvent?.Invoke(this, gpsData);
		}
		#endregion

		#region RelayHeartbeatEvent
		public void OnRelayHeartbeatEvent(int mask)
		{
			RelayHeartbeatEvent?.Invoke(this, mask);
		}
		#endregion

		/// <summary>
		/// Runs for every packet of every subscribed transport. It marks the message as updated,
		/// then does nothing more until CurrentState exists. Packets from component 1 of sysid also
		/// feed Link, the switch stores or forwards each message by type, and every packet finally
		/// reaches OnPacketReceived subscribers.
		/// </summary>
		private void Connection_OnPacketReceived(object sender, MavLinkPacketBase packet)
		{
			var hb = packet.Message;

			hb?.DataUpdated();

			if (currentState == null) return;
			if (packet.SystemId == sysid && packet.ComponentId == 1) Link.AutopilotPacket(sender, packet);

			// Messages from this vehicle that carry a TimeUsec property advance TimestampBootLast,
			// except message ids 242 and 93. Only a UInt64 property is read; any other type leaves
			// pusec at 0, and the value is then ignored.
			if (hb.GetType().GetProperty("TimeUsec") != null)
			{
				if (packet.SystemId == sysid && hb.MessageId != 242 && hb.MessageId != 93) {
					ulong pusec = 0;
					var pusecfield = hb.GetType().GetProperty("TimeUsec");
					try
					{
						if (pusecfield.PropertyType.Name == "UInt64")
						{
							pusec = (ulong)pusecfield.GetValue(hb, null);
						}
					}
					catch (Exception)
					{ }

					// tdiff is in seconds. The stamp is taken when it moves forward by less than
					// 1000 s or back by more than 100 s, and any non-zero value below the bound is
					// taken while TimestampBootLast is still 0. With last = 5 s, a new 6 s is
					// taken, while 4.5 s and 2000 s are ignored; with last = 500 s, a new 10 s is
					// taken.
					double tdiff = pusec * 0.000001 - currentState.TimestampBootLast * 0.000001;

					if (pusec < 8640000000000 && pusec != 0)
					{
						if (tdiff > 0 || tdiff < -100) {
							if (tdiff < 1000 || currentState.TimestampBootLast == 0) {
								currentState.TimestampBootLast = pusec;
							}
						}
					}
				}
			}

			switch (hb)
			{
				#region UasHeartbeat
				case UasHeartbeat heartbeat:
                    {
						switch (heartbeat.Type)
						{
							// Onboard-controller heartbeats from component 25 with an invalid
							// autopilot and custom mode enabled pass their CustomMode as the mask
							// of RelayHeartbeatEvent.
							case MavType.MAV_TYPE_ONBOARD_CONTROLLER:
								if (packet.ComponentId == 25 && heartbeat.Autopilot == MavAutopilot.MAV_AUTOPILOT_INVALID && heartbeat.BaseMode.HasFlag(MavModeFlag.MAV_MODE_FLAG_CUSTOM_MODE_ENABLED))
								{
									OnRelayHeartbeatEvent((int)heartbeat.CustomMode);
								}
								break;
							// Only tilt-rotor VTOL heartbeats from component 1 update the vehicle
							// state; heartbeats with other types are ignored here.
							case MavType.MAV_TYPE_VTOL_TILTROTOR:
								if (packet.ComponentId != 1)
									break;
								// sysid is taken from the first such heartbeat while it is still
								// 0, never taking 0 or 255.
								if (packet.SystemId != sysid && packet.SystemId > 0 && packet.SystemId != 255 && sysid == 0) sysid = packet.SystemId;
								currentState.HeartBeat = heartbeat;
								currentState.CustomMode = Px4CustomModeDecoder.DecodeStandardPx4CustomMode(heartbeat.CustomMode, "HEARTBEAT");
								// On each arming edge the event fires before the speech output. An
								// arming edge also notifies ArmAuthorization.
								if (currentState.IsVehicleArmed != armedStatePrev)
								{
									armedStatePrev = currentState.IsVehicleArmed;
									OnArmingStateChanged?.Invoke(this, armedStatePrev);
									if (armedStatePrev)
									{
										ArmAuthorization.VehicleArmed();
										SpeechEngine.SpeechEngine.GetInstance().Say("ARMED");
									}
									else
									{
										SpeechEngine.SpeechEngine.GetInstance().Say("DISARMED");
									}

									if (currentState.IsVehicleArmed)
                                    {
										// request FLIGHT_INFORMATION
										DoCommand(MavCmd.REQUEST_MESSAGE, 264, 0, 0, 0, 0, 0, 0);
									}
								}
								if (currentState.VehicleFlightMode != flightModePrev)
								{
									flightModePrev = currentState.VehicleFlightMode;
									OnFlightModeChanged?.Invoke(this, flightModePrev);
								}
								break;
							case MavType.MAV_TYPE_GCS:
								//not for us, its from a gcs
								break;
							default:
								break;
						}
					}
                    break;
				#endregion

				#region UasFileTransferProtocol
				case UasFileTransferProtocol file_transfer:
					{
						// File transfer replies are passed on only when they come from this
						// vehicle's autopilot.
						if (packet.SystemId != sysid || packet.ComponentId != 1)
							break;
						MavFtp.OnMessage(file_transfer);
					}
					break;
				#endregion

				#region UasCommandLong
				case UasCommandLong commandlong:
                    {
						// An arm authorization request from this vehicle addressed to system 255
						// is handed to ArmAuthorization, and nothing else is checked for it.
						if (commandlong.Command == MavCmd.ARM_AUTHORIZATION_REQUEST && packet.SystemId == sysid && commandlong.TargetSystem == 255)
						{
							ArmAuthorization.HandleRequest(this, packet.SystemId, packet.ComponentId);
							break;
						}

						// REQUEST_MESSAGE commands are answered locally only while no valid
						// heartbeat from the vehicle is held.
						if (commandlong.Command == MavCmd.REQUEST_MESSAGE 
							&& !currentState.HeartBeat.IsValid)
							answerGalvaviaRequest(commandlong);
					}
                    break;
				#endregion

				#region UasHighLatency
				case UasHighLatency highLatency:
					{
						// The HIGH_LATENCY heading is doubled into degrees and then converted
						// again for Yaw in radians, so a heading of 45 gives 90 degrees and about
						// 1.571 rad.
						currentState.HighLatency = highLatency;
						currentState.CustomMode = Px4CustomModeDecoder.DecodeStandardPx4CustomMode(highLatency.CustomMode, "HIGH_LATENCY");

						compassData = CompassData.Empty;
						compassData.Heading = highLatency.Heading * 2.0f;
                        compassData.Temp = highLatency.Temperature;
                        compassData.TempAir = highLatency.TemperatureAir;
                        compassData.Yaw = highLatency.Heading * 2.0f * MathHelper.deg2rad;
						compassData.Source = "UasHighLatency";

						OnCompassEvent(compassData);
					}
					break;
				#endregion

				#region UasCurrentMode
				case UasCurrentMode currentMode:
                    {
						currentState.CurrentMode = currentMode;
						currentState.CustomMode = Px4CustomModeDecoder.DecodeStandardPx4CustomMode(currentMode.CustomMode, "CURRENT_MODE");
						currentState.IntendedCustomMode = Px4CustomModeDecoder.DecodeStandardPx4CustomMode(currentMode.IntendedCustomMode, "CURRENT_MODE_INTENDED");
					}
					break;
				#endregion

				#region UasHighLatency2
				case UasHighLatency2 highLatency2:
					{
						// HIGH_LATENCY2 serves as a fallback. Each block below overwrites a part
						// of the state only when that part's own message is more than 1 s old, and
						// marks the updated part with DataUpdated.
						currentState.HighLatency2 = highLatency2;
						currentState.CustomModeHl2 = Px4CustomModeDecoder.DecodePx4HighLatency2Mode(highLatency2.CustomMode, "HIGH_LATENCY");

						compassData = CompassData.Empty;
						compassData.TempAir = highLatency2.TemperatureAir;
						compassData.Heading = highLatency2.Heading * 2.0f;
						compassData.Yaw = highLatency2.Heading * 2.0f * MathHelper.deg2rad;
						compassData.Source = "UasHighLatency";

						OnCompassEvent(compassData);

						// A position of exactly 0,0 counts as missing. Altitude is multiplied by
						// 1000 for VehiclePositionUpdate, the same call that GLOBAL_POSITION_INT
						// feeds with its Alt, and the relative altitude also needs a home
						// position.
						bool isValidPosition = (highLatency2.Latitude != 0) || (highLatency2.Longitude != 0);
						if (currentState.GlobalPositionInt.GetAgeSeconds > 1 && isValidPosition)
						{
							currentState.VehiclePositionUpdate(highLatency2.Latitude, highLatency2.Longitude, highLatency2.Altitude * 1000);
							if (currentState.HasHomePosition) currentState.VehicleAltitude = (float)(highLatency2.Altitude - currentState.VehicleHomeAltitude);
							currentState.VerticalSpeed = float.NaN;
							currentState.NavTargetAltitudeAmsl = highLatency2.TargetAltitude;
						}

						if (currentState.Attitude.GetAgeSeconds > 1)
						{
							currentState.Attitude.Yaw = (float)(highLatency2.Heading * 2.0 * MathHelper.deg2rad);
							currentState.Attitude.DataUpdated();
						}

						if (currentState.VfrHud.GetAgeSeconds > 1)
						{
							// Speeds are divided by 5 and the climb rate multiplied by 0.1, so an
							// airspeed of 75 gives 15 and a climb of 12 gives 1.2; the heading is
							// doubled again as above.
							currentState.VfrHud.Airspeed = highLatency2.Airspeed / 5f;
							currentState.VfrHud.Groundspeed = highLatency2.Groundspeed / 5f;
							currentState.VfrHud.Climb = highLatency2.ClimbRate * 0.1f;
							currentState.VfrHud.Throttle = (ushort)highLatency2.Throttle;
							currentState.VfrHud.Heading = (short)(highLatency2.Heading * 2);
							currentState.VfrHud.DataUpdated();
						}

						// A battery value of -1 is skipped in both battery blocks, so the older
						// figure stays.
						if (currentState.SysStatus.GetAgeSeconds > 1 && highLatency2.Battery != -1)
						{
							currentState.SysStatus.BatteryRemaining = highLatency2.Battery;
							currentState.SysStatus.DataUpdated();
						}

						if (currentState.BatteryStatusVehicle.GetAgeSeconds > 1 && highLatency2.Battery != -1)
						{
							currentState.BatteryStatusVehicle.BatteryRemaining = highLatency2.Battery;
							currentState.BatteryStatusVehicle.DataUpdated();
						}

						if (currentState.MissionCurrent.GetAgeSeconds > 1)
						{
							currentState.MissionCurrent.Seq = highLatency2.WpNum;
							currentState.MissionCurrent.DataUpdated();
						}

						if (currentState.HeartBeat.GetAgeSeconds > 1)
						{
							// The heartbeat is rebuilt from the HL2 CustomMode: the low byte
							// becomes BaseMode, and the rest, shifted down 8 bits, becomes
							// CustomMode. For example, 0x00040281 gives BaseMode 0x81 and
							// CustomMode 0x0402.
							currentState.HeartBeat.Autopilot = highLatency2.Autopilot;
							currentState.HeartBeat.BaseMode = (MavModeFlag)(highLatency2.CustomMode & 0xFF);
							currentState.HeartBeat.CustomMode = (uint)(highLatency2.CustomMode >> 8);
							currentState.HeartBeat.Type = highLatency2.Type;
							currentState.HeartBeat.DataUpdated();
						}
					}
					break;
				#endregion

				#region SysStatus
				case UasSysStatus sysStatus:
                    {
						// The sensor bitmasks are also copied into their own holders for readers
						// of single flags.
						currentState.SysStatus = sysStatus;
						currentState.sensors_enabled.SetValue((uint)sysStatus.OnboardControlSensorsEnabled);
						currentState.sensors_health.SetValue((uint)sysStatus.OnboardControlSensorsHealth);
						currentState.sensors_present.SetValue((uint)sysStatus.OnboardControlSensorsPresent);
					}
                    break;
				#endregion

				#region Ping
				case UasPing ping:
					{
						// Only broadcast pings (target 0/0) are answered. The reply echoes the
						// time and sequence and is addressed back to the sender's system and
						// component.
						if (ping.TargetComponent == 0 && ping.TargetSystem == 0)
						{

							var ping2 = new UasPing
							{
								TimeUsec = ping.TimeUsec,
								Seq = ping.Seq,
								TargetSystem = packet.SystemId,
								TargetComponent = packet.ComponentId
							};

							SendMessage(ping2);
						}
					}
					break;
				#endregion

				#region Timesync
				case UasTimesync timesync:
                    {
						// A Tc1 of 0 marks a request. The reply carries the local UTC time since
						// 1970 in nanoseconds (ticks are 100 ns, hence ×100) together with the
						// request's Ts1.
						if (timesync.Tc1 == 0)
						{
							var utcNow = DateTime.UtcNow; // using utc, as its posix time
							var posixTime = (utcNow.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) * 100;

							var timesync2 = new UasTimesync
							{
								Tc1 = posixTime,
								Ts1 = timesync.Ts1,
								TargetSystem = packet.SystemId,
								TargetComponent = packet.ComponentId
							};

							SendMessage(timesync2);
						}
					}
                    break;
				#endregion

				#region ParamValue
				case UasParamValue paramValue:
                    {
						// The fixed-length id is cut at the first NUL; an id without a NUL is kept
						// whole.
						var paramID = new string(paramValue.ParamId);
						var nulIndex = paramID.IndexOf('\0');
						if (nulIndex != -1)
							paramID = paramID.Substring(0, nulIndex);

						paramsCount = paramValue.ParamCount;

						MAVLinkParam newParam;
						// For ArduPilot the raw value is read as REAL32, with the reported type
						// kept alongside; for any other autopilot the reported type is used for
						// both.
						if (currentState.HeartBeat.Autopilot == MavAutopilot.MAV_AUTOPILOT_ARDUPILOTMEGA)
						{
							newParam = new MAVLinkParam(paramID, BitConverter.GetBytes(paramValue.ParamValue), MavParamType.MAV_PARAM_TYPE_REAL32, paramValue.ParamType)
							{ ParamIndex = paramValue.ParamIndex };
						}
						else
						{
							newParam = new MAVLinkParam(paramID, BitConverter.GetBytes(paramValue.ParamValue), paramValue.ParamType, paramValue.ParamType)
							{ ParamIndex = paramValue.ParamIndex };
						}

						
						if (newParam != null)
						{
							// The list entry is replaced by name. Each subscriber is called
							// separately, so a failing handler is logged and the rest still run.
							// Afterwards, any pending write or read for the name is resolved.
							paramList[paramID] = newParam;
							if (OnParameterReceived != null)
							{
								foreach (EventHandler<MAVLinkParam> onParameterReceived in OnParameterReceived.GetInvocationList())
								{
									try { onParameterReceived(this, newParam); }
									catch (Exception e) { MainView.log.Warning("Parameter " + newParam.Name + ": " + (onParameterReceived.Method.DeclaringType?.Name) + "." + onParameterReceived.Method.Name + " failed: " + e.Message); }
								}
							}

							handleMavParamWrite(newParam.Name, newParam.Value);
							handleMavParamRead(newParam.Name);
						}
					}
                    break;
				#endregion

				#region GpsRawInt
				case UasGpsRawInt gpsRawInt:
                    {
						// The GPS event compares against the stored message before it is replaced,
						// so it fires only when the fix type or the satellite count changes.
						if (gpsRawInt.FixType != currentState.GpsRawInt.FixType || gpsRawInt.SatellitesVisible != currentState.GpsRawInt.SatellitesVisible)
						{
							OnGPSEvent(gpsRawInt);
						}
						currentState.GpsRawInt = gpsRawInt;
						currentState.LastGpsUpdate = DateTime.Now;

						//checks with satvisiable 255 is to exclude UAV without actual GPS module
						if (gpsRawInt.SatellitesVisible != byte.MaxValue)
							currentState.LastGpsRawIntUpdate = currentState.LastGpsUpdate;
					}
                    break;
				#endregion

				#region Attitude
				case UasAttitude attitude:
					{
						currentState.Attitude = attitude;

						compassData = CompassData.Empty;
						// ATTITUDE gives the yaw in radians already.
						compassData.Yaw = attitude.Yaw;
						compassData.Source = "UasAttitude";

						OnCompassEvent(compassData);
					}
					break;
				#endregion

				#region LocalPositionNed
				case UasLocalPositionNed localPositionNed:
					{
						currentState.LocalPositionNed = localPositionNed;
					}
					break;
				#endregion

				#region GlobalPositionInt
				case UasGlobalPositionInt globalPositionInt:
					{
						currentState.GlobalPositionInt = globalPositionInt;
						currentState.LastGlobalPositionUpdate = DateTime.Now;

						// RelativeAlt is divided by 1000, and Vz is negated and divided by 100, so
						// 12345 and -150 give 12.345 and +1.5. A 0,0 position is not passed on.
						currentState.VehicleAltitude = (float)globalPositionInt.RelativeAlt / 1000;
						currentState.VerticalSpeed = (float)-globalPositionInt.Vz / 100;
						bool isValidPosition = (globalPositionInt.Lat != 0) || (globalPositionInt.Lon != 0);
						if (isValidPosition)
						{
							currentState.VehiclePositionUpdate(globalPositionInt.Lat, globalPositionInt.Lon, globalPositionInt.Alt);
						}
					}
					break;
				#endregion

				#region MissionCurrent
				case UasMissionCurrent missionCurrent:
					{
						currentState.MissionCurrent = missionCurrent;
					}
					break;
				#endregion

				#region NavControllerOutput
				case UasNavControllerOutput navController:
					{
						currentState.NavControllerOutput = navController;

						if (currentState.HasVehiclePosition)
						{
							// The target altitude is the current altitude above sea level plus the
							// controller's altitude error, and it is only set once a vehicle
							// position exists.
							currentState.NavTargetAltitudeAmsl = currentState.VehicleAltitudeASL + navController.AltError;
						}
					}
					break;
				#endregion

				#region RcChannels
				case UasRcChannels rcChannels:
					{
						currentState.RcChannels = rcChannels;
						currentState.RcChannelsTime = DateTime.Now;
					}
					break;
				#endregion

				#region RcChannelsOverride
				case UasRcChannelsOverride rcChannelOverride:
					{
						currentState.RcChannelsOverride = rcChannelOverride;
					}
					break;
				#endregion

				#region VfrHud
				case UasVfrHud vfrHud:
					{
						currentState.VfrHud = vfrHud;
					}
					break;
				#endregion

				#region CommandAck
				case UasCommandAck commandAck:
					{
						handleCommandAck(commandAck, packet.SystemId, packet.ComponentId);
					}
					break;
				#endregion

				#region CommandCancel
				case UasCommandCancel commandCancel:
					{
						handleCommandCancel(commandCancel);
					}
					break;
				#endregion

				#region AttitudeTarget
				case UasAttitudeTarget attitudeTarget:
					{
						currentState.AttitudeTarget = attitudeTarget;
					}
					break;
				#endregion

				#region PositionTargetLocalNed
				case UasPositionTargetLocalNed positionTargetLocalNed:
					{
						currentState.PositionTargetLocalNed = positionTargetLocalNed;
					}
					break;
				#endregion

				#region PositionTargetGlobalInt
				case UasPositionTargetGlobalInt positionTargetGlobalInt:
					{
						currentState.ApplyReportedTarget(positionTargetGlobalInt);
						currentState.TargetGlobalIntUpdated = true;
					}
					break;
				#endregion

				#region HighresImu
				case UasHighresImu highresImu:
					{
						currentState.HighResImu = highresImu;

						// The IMU messages below all report the magnetometer axes. The SCALED_IMU
						// variants also compute a heading from X and Y; HIGHRES_IMU and RAW_IMU do
						// not.
						compassData = CompassData.Empty;
						compassData.X = highresImu.Xmag;
						compassData.Y = highresImu.Ymag;
						compassData.Z = highresImu.Zmag;
						compassData.Temp = highresImu.Temperature;
						compassData.Source = "UasHighresImu";

						OnCompassEvent(compassData);
					}
					break;
				#endregion

				#region ScaledImu
				case UasScaledImu scaledImu:
					{
						currentState.UasScaledImu = scaledImu;

						compassData = CompassData.Empty;
						compassData.X = scaledImu.Xmag;
						compassData.Y = scaledImu.Ymag;
						compassData.Z = scaledImu.Zmag;
						compassData.Heading = CalculateHeading(compassData);
						compassData.Temp = scaledImu.Temperature;
						compassData.Source = "UasScaledImu";

						OnCompassEvent(compassData);
					}
					break;
				#endregion

				#region ScaledImu2
				case UasScaledImu2 scaledImu2:
					{
						currentState.UasScaledImu2 = scaledImu2;

						compassData = CompassData.Empty;
						compassData.X = scaledImu2.Xmag;
						compassData.Y = scaledImu2.Ymag;
						compassData.Z = scaledImu2.Zmag;
						compassData.Heading = CalculateHeading(compassData);
						compassData.Temp = scaledImu2.Temperature;
						compassData.Source = "UasScaledImu2";

						OnCompassEvent(compassData);
					}
					break;
				#endregion

				#region UasScaledImu3
				case UasScaledImu3 scaledImu3:
					{
						currentState.UasScaledImu3 = scaledImu3;

						compassData = CompassData.Empty;
						compassData.X = scaledImu3.Xmag;
						compassData.Y = scaledImu3.Ymag;
						compassData.Z = scaledImu3.Zmag;
						compassData.Heading = CalculateHeading(compassData);
						compassData.Source = "UasScaledImu3";
						compassData.Temp = scaledImu3.Temperature;

						OnCompassEvent(compassData);
					}
					break;
				#endregion

				#region RawImu
				case UasRawImu rawImu:
					{
						currentState.UasRawImu = rawImu;

						compassData = CompassData.Empty;
						compassData.X = rawImu.Xmag;
						compassData.Y = rawImu.Ymag;
						compassData.Z = rawImu.Zmag;
						compassData.Source = "UasRawImu";

						OnCompassEvent(compassData);
					}
					break;
				#endregion

				#region ScaledPressure
				case UasScaledPressure scaledPressure:
					{
						currentState.UasScaledPressure = scaledPressure;
					}
					break;
				#endregion

				#region RadioStatus
				case UasRadioStatus radioStatus:
					{
                        // Link receives every RADIO_STATUS. The state keeps the report of system
                        // 51 and the report of this vehicle separately, and the radio value wins
                        // over the LTE value whenever the radio one is non-zero.
                        Link.RadioStatus(packet.SystemId, packet.ComponentId, radioStatus);
						if (packet.SystemId == 51)
						{
							currentState.RadioStatus = radioStatus;
						}
						else if (packet.SystemId == sysid)
						{
							currentState.RadioStatusLte = radioStatus;
						}
						RSSI_percent = currentState.Radio_RSSI == 0 ? currentState.LTE_RSSI : currentState.Radio_RSSI;

						int rssiValue = currentState.Radio_RSSI == 0 ? currentState.LTE_RSSI : currentState.Radio_RSSI;
						int RemRssiValue = currentState.Radio_RemRSSI == 0 ? currentState.LTE_RemRSSI : currentState.Radio_RemRSSI;

						// A valid report with zero remote noise, remote RSSI and tx buffer is
						// scaled as 100*(130 - value)/90 and clamped to 0..100, so 85 gives 50.
						// Otherwise the percent is the value minus 100, clamped, so 180 gives 80
						// and 90 gives 0.
						if (currentState.RadioStatus.IsValid && currentState.RadioStatus.Remnoise == 0 && currentState.RadioStatus.Remrssi == 0 && currentState.RadioStatus.Txbuf == 0)
						{ // 3DR 433Mhz telem values

							RxQuality = (int)Math.Max(0, Math.Min(100, 100 * (130f - rssiValue) / (130 - 40))); // Downlink
							TxQuality = (int)Math.Max(0, Math.Min(100, 100 * (130f - RemRssiValue) / (130 - 40))); // Uplink
							RSSI_percent = (int)Math.Max(0, Math.Min(100, 100 * (130f - currentState.RadioStatus.Rssi) / (130 - 40)));
						}
						else
						{
							if (currentState.RadioStatus.IsValid)
							{
								RSSI_percent = (int)Math.Max(0, Math.Min(100, currentState.RadioStatus.Rssi - 100f));
							}
							else if (currentState.RadioStatusLte.IsValid)
							{
								RSSI_percent = (int)Math.Max(0, Math.Min(100, (float)currentState.RadioStatusLte.Rssi));
							}
							RxQuality = (int)Math.Max(0, Math.Min(100, rssiValue - 100f)); // Downlink
							TxQuality = (int)Math.Max(0, Math.Min(100, RemRssiValue - 100f)); // Uplink
						}
					}
					break;
				#endregion

				#region UasGps2Raw
				case UasGps2Raw gps2Raw:
					{
						currentState.LastGpsUpdate = DateTime.Now;
						currentState.Gps2Raw = gps2Raw;
					}
					break;
				#endregion

				#region UasDistanceSensor
				case UasDistanceSensor distanceSensor:
					{
						currentState.dist_sensor = distanceSensor.CurrentDistance * 0.01f; //convert to meters
					}
					break;
				#endregion

				#region UasActuatorControlTarget
				case UasActuatorControlTarget actuatorControlTarget:
					{
						UasActuatorControlTarget act = actuatorControlTarget;

						// Only groups 1 and 0 are stored; any other group is dropped.
						if (act.GroupMlx == 1)
						{
							currentState.ActuatorControlTargetFW = act;
						}
						else if (act.GroupMlx == 0)
						{
							currentState.ActuatorControlTargetMC = act;
						}
						
					}
					break;
				#endregion 
				
				#region UasAltitude
				case UasAltitude altitude:
					{
						currentState.Altitude = altitude;
						currentState.AltitudeTime = System.DateTime.Now;
					}
					break;
				#endregion

				#region UasBatteryStatus
				case UasBatteryStatus battery_status:
					{
						// Battery id 0 is the vehicle battery. Every other id shares the payload
						// slot, and the last one received wins.
						if (battery_status.Id == 0)
							currentState.BatteryStatusVehicle = battery_status;
						else
							currentState.BatteryStatusPayload = battery_status;
					}
					break;
				#endregion

				#region autopilot version request

				case UasAutopilotVersion v:
					{
						// The first eight bytes of MiddlewareCustomVersion are reversed, so byte 7
						// supplies the first two hex digits. The first seven digits are shown as
						// the hash.
						uasAutoPilotVersion = v;
						byte[] userKey = new byte[8]; //needs to be 8 byte long

						for (int i = 7; i >= 0; i--)
                        {
							userKey[Math.Abs(i - 7)] = uasAutoPilotVersion.MiddlewareCustomVersion[i];
						}

						string result = "";
						System.Text.StringBuilder HEX = new System.Text.StringBuilder();
						for (int i = 0; i < userKey.Length; i++)
							HEX.Append(userKey[i].ToString("x2"));
						result = HEX.ToString().Substring(0, 7); // This is firmware hash. Needs to be shortened to 7 digits.

						Translate.MessageColorManager.AddMessage("Firmware hash: " + result, "GCS", "", "DockMessages", false);

                        VersionSource.Publish(uasAutoPilotVersion.FlightSwVersion);

						// Firmware events and the shown version follow only component 1 of this
						// vehicle, or any sender while sysid is unset. The hash and the decoded
						// version lines are added for every sender.
						if ((sysid == 0 || packet.SystemId == sysid) && packet.ComponentId == 1)
							Events.FirmwareVersion(uasAutoPilotVersion.FlightSwVersion);

						// Without the main view or its decoder the handler stops here, skipping
						// the version and build lines.
						if (MainView.GetInstance() == null)
						{
							Console.WriteLine("MainView.GetInstance() returned null!");
							break;
						}

						if (MainView.GetInstance().anyPx4 == null)
						{
							Console.WriteLine("MainView.GetInstance().anyPx4 is null!");
							break;
						}

						string _fwVerDecoded = MainView.GetInstance().anyPx4.DecodeVersionString(uasAutoPilotVersion.FlightSwVersion);

						Translate.MessageColorManager.AddMessage("Firmware version " + _fwVerDecoded, "GCS", "", "DockMessages", false);

						if ((sysid == 0 || packet.SystemId == sysid) && packet.ComponentId == 1)
							MainView.GetInstance().ShowUavFirmwareVersion(_fwVerDecoded);

						// FlightCustomVersion packs the build time little-endian into its first
						// four bytes: the year offset from 2000 sits in the top 6 bits, the month
						// in 4 bits at bit 22, the day in 5 at 17, the hour in 5 at 12 and the
						// minute in 6 at 6. The next four bytes are printed as git32.
						byte[] hex = v.FlightCustomVersion;
						uint hexnum = (uint)hex[0] | ((uint)hex[1] << 8) | ((uint)hex[2] << 16) | ((uint)hex[3] << 24);
						uint git32 = (uint)hex[4] | ((uint)hex[5] << 8) | ((uint)hex[6] << 16) | ((uint)hex[7] << 24);
						int year = 2000 + ((int)(hexnum >> 26) & 0x3F);
						int month = (int)(hexnum >> 22) & 0x0F;
						int day = (int)(hexnum >> 17) & 0x1F;
						int hour = (int)(hexnum >> 12) & 0x1F;
						int minute = (int)(hexnum >> 6) & 0x3F;

						Translate.MessageColorManager.AddMessage(
							$"Firmware build: {year:D4}-{month:D2}-{day:D2}-{hour:D2}:{minute:D2}, git32: 0x{git32:X8}",
							"GCS", "", "DockMessages", false);
					}
					break;
                #endregion

                #region Estimator Status
                case UasEstimatorStatus estimatorstatus:
					{
						currentState.EstimatorStatus = estimatorstatus;
						currentState.LastEstimatorStatusUpdate = DateTime.Now;
					}
					break;
				#endregion

				#region Wind Cov 
				case UasWindCov windcov:
					{
						currentState.WindCov = windcov;
						// The direction is the atan2 of the wind components in degrees, floored
						// and moved into 0..359. For -90, integer division gives -90/360 = 0, so
						// 1×360 is added and the result is 270; the while loop catches anything
						// still negative.
						currentState.WindDirection = (int)Math.Floor(MathHelper.rad2deg * Math.Atan2(windcov.WindY, windcov.WindX));
						if (currentState.WindDirection < 0)
						{
							currentState.WindDirection += Math.Abs(currentState.WindDirection / 360 + 1) * 360;
						}
						while (currentState.WindDirection < 0)
						{
							currentState.WindDirection += 360;
						}

						// The speed is the length of the horizontal wind vector, so components of
						// 3 and 4 give 5.
						currentState.WindSpeed = Math.Sqrt(Math.Pow(windcov.WindX, 2) + Math.Pow(windcov.WindY, 2));

					}
					break;
				#endregion


				#region UasHomePosition
				case UasHomePosition homePosition:
					{
						// HasHomePosition also enables the relative altitude in the HIGH_LATENCY2
						// fallback above.
						currentState.HomePosition = homePosition;
						currentState.HasHomePosition = true;
					}
					break;
				#endregion

				#region UasExtendedSysState
				case UasExtendedSysState extendedSysState:
					{
						if (currentState.VehicleVTOL_Status != extendedSysState.VtolState)
						{
							// The event passes the new VTOL state, which currentState takes on the
							// next line.
							OnVtolStatusChanged?.Invoke(this, extendedSysState.VtolState);
						}
						currentState.ExtendedSysState = extendedSysState;
					}
					break;
				#endregion

				#region UasAdsbVehicle
				case UasAdsbVehicle adsbVehicle:
					{
						currentState.HandleAdsbVehicle(adsbVehicle);
					}
					break;
				#endregion

				#region UasV2Extension
				case UasV2Extension v2Extension:
				{
					// Only these three report types update the state, but every V2 extension
					// stamps caldeliaMessageSeen.
					if (v2Extension.MessageType == (ushort) Nvision_MsgId.SYS_REPORT)
					{
						currentState.NvSysReport = v2Extension.sysReport;
						currentState.NV_Mode = v2Extension.sysReport.systemMode;
						currentState.NV_RecState = v2Extension.sysReport.recordingStatus;
						currentState.NV_SensorState = v2Extension.sysReport.activeSensor;
						currentState.NV_TrackerStatus = v2Extension.sysReport.trackerStatus;
						currentState.NV_Pitch = v2Extension.sysReport.pitch;
						currentState.NV_Roll = v2Extension.sysReport.roll;
						currentState.NV_FOV = v2Extension.sysReport.fov;
					}
					else if (v2Extension.MessageType == (ushort) Nvision_MsgId.GND_CRS_REPORT)
						{
							currentState.NvGndCrsReport = v2Extension.gndCrsReport;
							if (!float.IsNaN(v2Extension.gndCrsReport.gndCrsLat))
								currentState.gndCrsLat = v2Extension.gndCrsReport.gndCrsLat;
							if (!float.IsNaN(v2Extension.gndCrsReport.gndCrsLon))
								currentState.gndCrsLon = v2Extension.gndCrsReport.gndCrsLon;
						}
						else if (v2Extension.MessageType == (ushort) Nvision_MsgId.LOS_REPORT)
						{
							currentState.NvLosReport = v2Extension.losReport;
							// The footprint corners are rebuilt under a lock on the list. A corner
							// with latitude 400 or NaN is left out, so fewer than four points can
							// result.
							lock (currentState.gimbal_los_points)
							{
								currentState.gimbal_los_points.Clear();
								var los = v2Extension.losReport;
								if (los.upperLeftLat != 400 && !float.IsNaN(los.upperLeftLat))
									currentState.gimbal_los_points.Add((PointLatLng)new PointLatLngAlt(los.upperLeftLat, los.upperLeftLon));
								if (los.upperRightLat != 400 && !float.IsNaN(los.upperRightLat))
									currentState.gimbal_los_points.Add((PointLatLng)new PointLatLngAlt(los.upperRightLat, los.upperRightLon));
								if (los.lowerRightLat != 400 && !float.IsNaN(los.lowerRightLat))
									currentState.gimbal_los_points.Add((PointLatLng)new PointLatLngAlt(los.lowerRightLat, los.lowerRightLon));
								if (los.lowerLeftLat != 400 && !float.IsNaN(los.lowerLeftLat))
									currentState.gimbal_los_points.Add((PointLatLng)new PointLatLngAlt(los.lowerLeftLat, los.lowerLeftLon));
							}
						}

						currentState.caldeliaMessageSeen = DateTime.Now;
					}
					break;
				#endregion

				#region UasDebugVect
				case UasDebugVect debugVect:
					{
						// Each vector is stored under its name up to the first NUL, replacing the
						// earlier one of that name; parsing errors are swallowed.
						lock (currentState.debugPacketsLock)
						{
							// Store the message for plotting its contents
							try
							{
								string name = new string(debugVect.Name);
								string[] nameSplitList = name.Split(new char[] { '\0' });

								if (nameSplitList.Length > 0)
								{
									// Add the debug vector to the list
									currentState.debugPackets[nameSplitList[0]] = debugVect;
								}
							}
							catch
							{
							}
						}
					}
					break;
				#endregion

				#region UasDebugFloatArray
				case UasDebugFloatArray debugFloatArray:
                    {
                        int nullIndex = Array.IndexOf(debugFloatArray.Name, '\0');
                        string name = new string(debugFloatArray.Name, 0, nullIndex >= 0 ? nullIndex : debugFloatArray.Name.Length);
                        int arrayId = debugFloatArray.ArrayId;
                        // Only array id 100 named "xkey" is used. Its first 16 bytes are read as
                        // four uints and appended as the XOR hash followed by the four words in
                        // hex, separated by colons.
                        if (name == "xkey" && arrayId == 100)
                        {
                            uint[] dd = new uint[4];
                            Buffer.BlockCopy(debugFloatArray.Data, 0, dd, 0, 16);
                            string line = GetStringHash(dd);
                            string key = string.Join(":", dd.Select(k => k.ToString("X8")));
                            AppendKey(line + " " + key + "\n");
                        }
                    }
                    break;
				#endregion

				#region NamedValueFloat
				case UasNamedValueFloat namedValueFloat:
					{
						try
						{
							// Names starting with tempPDB set the PDB temperature, and names
							// starting with status forward the value as a relay mask; any other
							// name is ignored. The catch logs every failure with the same tempPDB
							// text.
							var name = new string(namedValueFloat.Name);

							if (name.StartsWith("tempPDB"))
							{
								currentState.PDBTemperature = namedValueFloat.Value;
							}
							else if (name.StartsWith("status"))
							{
								var ss = (int)namedValueFloat.Value;
								OnRelayHeartbeatEvent(ss);
							}
						}
						catch
						{
							MainView.log.Warning("CurrentState: tempPDB parse failed.");
						}
					}
					break;
				#endregion

				#region UasEvent
				case UasEvent ev:
					{
						// The three event-protocol messages are decoded only when they come from
						// this vehicle's autopilot.
						if (packet.SystemId != sysid || packet.ComponentId != 1)
							break;
						Events.Event(ev);
					}
					break;
				#endregion

				#region UasCurrentEventSequence
				case UasCurrentEventSequence evSequence:
					{
						if (packet.SystemId != sysid || packet.ComponentId != 1)
							break;

						Events.CurrentSequence(evSequence);
					}
					break;
				#endregion

				#region UasResponseEventError
				case UasResponseEventError evError:
					{
						if (packet.SystemId != sysid || packet.ComponentId != 1)
							break;

						Events.Error(evError);
					}
					break;
				#endregion

				#region UasStatustext
				case UasStatustext statustext:
                    {
						var logdata = new string(statustext.Text);

						// Certain firmware now send a null-terminated string. Find it and cut it off
						int nullIndex = logdata.IndexOf('\0');

						// If "id" is 0, it is an "atomic message" sent by e.g. ArduPilot that's complete as-is
						// See: https://mavlink.io/en/messages/common.html#STATUSTEXT
						bool queue_me_up = nullIndex >= 0 || statustext.Id == 0;

						if (nullIndex >= 0)
						{
							logdata = logdata.Substring(0, nullIndex);
						}

						// Check to see if there are any messages pending for this source that need to be chunked together
						var key = new Tuple<byte, byte>(packet.SystemId, packet.ComponentId);
						PendingStatusText stale = null;
						lock (pendingStatusTexts)
						{
							// Four cases per source: a new non-final chunk starts an entry, a
							// further non-final chunk is appended, a final chunk completes the
							// queued text and removes the entry, and a final chunk with nothing
							// queued passes straight through.
							pendingStatusTexts.TryGetValue(key, out PendingStatusText pending);

							// The same source can have different status text messages at the same time, so the id must match the queued one
							if (pending != null && pending.Id != statustext.Id) {
								stale = pending;
								pending = null;
								pendingStatusTexts.Remove(key);
							}

							if (!queue_me_up && pending == null)
							{
								// Allows multi-chunk messages to be queued so that they will be assembled when completed
								pendingStatusTexts[key] = new PendingStatusText
								{
									Id = statustext.Id,
									Text = logdata,
									Severity = statustext.Severity,
									SystemId = packet.SystemId,
									ComponentId = packet.ComponentId,
									Since = DateTime.Now
								};
							}
							else if (!queue_me_up)
							{
								// Add to queued chunks
								pending.Text += logdata;
							}
							else if (pending != null)
							{
								// Remove the message from the queue and prepend it to the current logdata
								logdata = pending.Text + logdata;
								pendingStatusTexts.Remove(key);
							}
						}

						// A queued message with another id is shown as it is
						if (stale != null)
						{
							// The stale text is shown after the lock is released, so
							// handleStatusText never runs while pendingStatusTexts is held.
							handleStatusText(stale.Text, stale.Severity, stale.SystemId, stale.ComponentId);
						}

						// Then process the current message if it's ready
						if (!queue_me_up)
						{
							break;
						}

						handleStatusText(logdata, statustext.Severity, packet.SystemId, packet.ComponentId);
					}
                    break;
				#endregion

				#region UasStorageInformation
				// A StorageCount of 0 also raises a critical map message in addition to the status
				// line.
				case UasStorageInformation storageInformation:
                    {
						currentState._storageInformation = storageInformation;
                        Translate.MessageColorManager.AddMessage("Storage Status: " + currentState.StorageInformation, "GCS", "", "DockMessages", false);
						if (currentState._storageInformation.StorageCount == 0)
							MainView._dockMap.MessageCritical("No SD card installed in autopilot");
					}
                    break;
				#endregion

				#region UasFlightInformation
				case UasFlightInformation flightInformation:
					{
						currentState.FlightInformation = flightInformation;
					}
					break;
				#endregion

				#region UasMountOrientation
				case UasMountOrientation mountOrientation:
					{
						currentState.MountOrientation = mountOrientation;
					}
					break;
					#endregion
			}

			// Every packet, whatever its type, stamps datetime and then reaches the
			// OnPacketReceived subscribers after its state update above.
			currentState.datetime = DateTime.Now;

			if (OnPacketReceived != null)
				OnPacketReceived(this, packet);


			if ((currentState.datetime - currentState.LastGpsUpdate).TotalSeconds > 20) // reset gps.Count if no update for 20s
			{
				currentState.ResetGPS_Count();
				currentState.ResetGPS2_Count();
			}
		}
        /// <summary>
        /// Any status text containing one of these substrings is dropped by handleStatusText.
        /// </summary>
        private readonly string[] toIgnore =
				{
					   "Default case",
					   "msgid 248 r",
					   "msgid 76 r" ,
					   "msgid 21 r",
					   "msgid 4 r",
					   "msgid 47 r",
					   "msgid 0 r",
					   "msgid 111 r",
					   "msg->msgid 69 r",
					   "TIMESYNC 111",
					   "msgid 43 r"
				};

		/// <summary>
		/// Handles one complete status text. Ignored texts and copies of events from this vehicle
		/// are dropped first; the rest are scanned for a firmware line, added to the messages
		/// according to severity, and logged.
		/// </summary>
		private void handleStatusText(string logdata, MavSeverity severity, byte systemId, byte componentId)
        {
			byte sev = (byte)severity;

            // Ignore messages that match known exceptions to reduce spam
            if (toIgnore.Any(logdata.Contains))
                return;

			if (logdata.EndsWith("\t") && systemId == sysid && Events.Decoding) // Status texts ending in a tab are copies of events
            {
                MainView.log.Info($"{sev}:{logdata.TrimEnd('\t')} (status text copy of an event, not shown)");
                return;
            }
            if (systemId == sysid && Events.IsCopyOfEvent(logdata))
            {
                // A status text that duplicates an event already shown - avoid showing it twice
                MainView.log.Info($"{sev}:{logdata} (status text copy of an event, not shown)");
                return;
            }

            // Firmware branch and build date, a status text line trailing the version event
            if (systemId == sysid && componentId == 1)
            {
                // A line such as "fw x branch=b built=..." passes on the branch and the build
                // time. Runs of spaces are collapsed so the time can match "MMM d yyyy HH:mm:ss",
                // and a time that does not parse is shown as received.
                var fwInfo = System.Text.RegularExpressions.Regex.Match(logdata, @"^fw \S+ branch=(\S+) built=(.+)$");
                if (fwInfo.Success)
                {
                    string built = System.Text.RegularExpressions.Regex.Replace(fwInfo.Groups[2].Value.Trim(), @"\s+", " ");
                    if (DateTime.TryParseExact(built, "MMM d yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var builtDate))
                        built = builtDate.ToString("yyyy-MM-dd HH:mm");
                    MainView.GetInstance()?.ShowUavFirmwareBranch(fwInfo.Groups[1].Value, built);
                }
            }

            // Texts from other components of this vehicle, apart from the autopilot and the
            // component id held in compid, are also listed under their component number.
            if (systemId == sysid && componentId != compid && componentId != (int)MavComponent.AUTOPILOT1) // allow image trigger response to show through
            {
                MessageColorManager.AddMessage(logdata, componentId.ToString(), "", "DockMessages", false);
            }

            // Emergency, alert and critical texts are also spoken and shown on the map. INFO texts
            // containing "regained" are spoken too, and WARNING texts are tagged as warnings.
            switch (sev)
            {
                case (byte)MavSeverity.EMERGENCY: // Emergency, Alert, Critical
                case (byte)MavSeverity.ALERT:
                case (byte)MavSeverity.CRITICAL:
                    Translate.MessageColorManager.AddMessage(logdata, "Alert", "", "DockMessages", false);
                    MainView._dockMap.MessageCritical(logdata);
                    SpeechEngine.SpeechEngine.GetInstance().SayCritical(logdata);
                    break;
                case (byte)MavSeverity.INFO:
                    Translate.MessageColorManager.AddMessage(logdata, "GCS", "", "DockMessages", false);
                    if (logdata.Contains("regained"))
                    {
                        SpeechEngine.SpeechEngine.GetInstance().Say(logdata);
                    }
                    break;
                case (byte)MavSeverity.WARNING:
                    Translate.MessageColorManager.AddMessage(logdata, "GCS", "Warning", "DockMessages", false);
                    break;
                default:
                    Translate.MessageColorManager.AddMessage(logdata, "GCS", "", "DockMessages", false);
                    break;
            }

            MainView.log.Info($"{sev}:{logdata}");
        }

		// Status texts longer than the single-part limit are sent as chunks that should arrive
		// back to back; a timed out one is delivered as a complete message instead of being dropped
		private void flushPendingStatusTexts()
		{
			List<PendingStatusText> expired;
			lock (pendingStatusTexts)
			{
				// Runs every second from the telemetry timer. Entries at least 1 s old are taken
				// out under the lock and shown outside it, and Tuple.Create matches the stored key
				// because tuples compare by value.
				expired = pendingStatusTexts.Values.Where(p => (DateTime.Now - p.Since).TotalSeconds >= 1).ToList();
				foreach (var p in expired) pendingStatusTexts.Remove(Tuple.Create(p.SystemId, p.ComponentId));
			}
			foreach (var p in expired)
				handleStatusText(p.Text, p.Severity, p.SystemId, p.ComponentId);
		}

		#region Message

		/// <summary>
		/// Sends on the single connection, or on every channel that has a send transport;
		/// receive-only channels get nothing.
		/// </summary>
		public void SendMessage(UasMessage msg)
		{
			if (connection != null)
				connection.SendMessage(msg);
            else
				channels.ForEach(c =>
				{
					if (c.connTx != null) c.connTx.SendMessage(msg);
				});
		}
		#endregion

		#region Set up commands

		/// <summary>
		/// Queues the command for this vehicle with acknowledgement tracking. It returns false only
		/// when building or sending the first try throws; a later missing answer is reported
		/// through onAck.
		/// </summary>
		public bool DoCommand(MavCmd command, float param1, float param2, float param3, float param4, float param5, float param6, float param7, int MaxTries = 3, Action<MavResult> onAck = null, bool showError = true)
		{
			return sendMavCommandWorker(sysid, compid, command, param1, param2, param3, param4, param5, param6, param7, MaxTries, onAck, null, showError);
		}
		public bool DoCommand(byte sysid, byte compid, MavCmd command, float param1, float param2, float param3, float param4, float param5, float param6, float param7, int MaxTries = 3, Action<MavResult> onAck = null)
		{
			return sendMavCommandWorker(sysid, compid, command, param1, param2, param3, param4, param5, param6, param7, MaxTries, onAck, null, true);
		}
		#endregion

		#region MavCommandList
		/// <summary>
		/// One outstanding command. FirstSentAt orders the entries that match an acknowledgement
		/// and times the first reply, LastSentAt plus WaitMs decides the next resend, and
		/// BuildMessage, when set, replaces the COMMAND_LONG built from CmdParams.
		/// </summary>
		private class MavCommandListEntry
		{
			public byte TargetSysId;
			public byte TargetCompId;
			public MavCmd Command;
			public float[] CmdParams;
			public int TryCount;
			public int MaxTries;
			public DateTime FirstSentAt;
			public DateTime LastSentAt;
			public int WaitMs;
			public bool Measured;
			public bool ShowError;
			public Action<MavResult> AckCallback;
			public Func<UasMessage> BuildMessage;
		}

		// Commands that are sent again while the vehicle does not answer
        private static readonly HashSet<MavCmd> RepeatableCommands = new HashSet<MavCmd>
		{
			MavCmd.REQUEST_MESSAGE,
			MavCmd.SET_MESSAGE_INTERVAL,
			MavCmd.REQUEST_AUTOPILOT_CAPABILITIES,
			MavCmd.RUN_PREARM_CHECKS,
			MavCmd.DO_SET_MODE,
			MavCmd.NAV_RETURN_TO_LAUNCH,
			MavCmd.NAV_LAND,
			MavCmd.NAV_LOITER_UNLIM,
			MavCmd.DO_REPOSITION,
			MavCmd.DO_ORBIT,
			MavCmd.DO_FIGURE_EIGHT,
			MavCmd.DO_CHANGE_SPEED,
			MavCmd.DO_CHANGE_ALTITUDE,
			MavCmd.DO_VTOL_TRANSITION,
			MavCmd.DO_SET_ROI_LOCATION,
			MavCmd.DO_SET_HOME,
			MavCmd.INJECT_FAILURE,
			MavCmd.EXTERNAL_POSITION_ESTIMATE,
			MavCmd.DO_FLIGHTTERMINATION,
		};

		/// <summary>
		/// Shared by callers, the packet handler and the 50 ms timer; every access goes through its
		/// lock.
		/// </summary>
		private List<MavCommandListEntry> mavCommandList;
		/// <summary>
		/// With a measured reply of 80 ms this gives 300 (240 clamped up), with 200 ms it gives
		/// 600, and with 700 ms it gives 1500; before any measurement it gives 1000.
		/// </summary>
		private int AckWaitMs() => (!double.IsNaN(answerTimeMs)) ? (int) Math.Max(AckWaitMinMs, Math.Min(AckWaitMaxMs, 3 * answerTimeMs)) : AckWaitFirstMs;
		/// <summary>
		/// Averages the old and new values half and half, so 100 followed by 300 gives 200.
		/// </summary>
		private void measureAnswerTime(double ms)
		{
			answerTimeMs = (double.IsNaN(answerTimeMs)) ? ms : 0.5 * answerTimeMs + 0.5 * ms;
		}
		/// <summary>
		/// After a timeout the estimate rises to at least two thirds of the wait, capped at 500 ms.
		/// Waiting 600 ms with an estimate of 100 gives 400, so the next wait becomes 1200.
		/// </summary>
		private void answerSlowerThan(int waitedMs)
		{
			answerTimeMs = Math.Min(500, Math.Max((double.IsNaN(answerTimeMs)) ? 0 : answerTimeMs, 2.0 * waitedMs / 3));
		}

		/// <summary>
		/// Tracks acknowledgements for the command like the other overloads, but each try sends the
		/// message built by buildMessage; the NaN parameters are only stored.
		/// </summary>
		public bool DoCommandMessage(MavCmd command, Func<UasMessage> buildMessage, int MaxTries = 3, bool showError = true, Action<MavResult> onAck = null)
		{
			return sendMavCommandWorker(sysid, compid, command, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, MaxTries, onAck, buildMessage, showError);
		}

		/// <summary>
		/// A non-repeatable command gets a single try whatever MaxTries says, and a repeatable one
		/// gets at least one. The entry is queued before the first send so that a fast
		/// acknowledgement finds it, and if sending throws, the entry is taken out again and false
		/// is returned.
		/// </summary>
		private bool sendMavCommandWorker(byte targetSysId, byte targetCompId, MavCmd command, float param1, float param2, float param3, float param4, float param5, float param6, float param7, int MaxTries = 3, Action<MavResult> onAck = null, Func<UasMessage> buildMessage = null, bool showError = true)
		{
			MavCommandListEntry newCommand = new MavCommandListEntry
			{
				TargetSysId = targetSysId,
				TargetCompId = targetCompId,
				Command = command,
				CmdParams = new float[] { param1, param2, param3, param4, param5, param6, param7 },
				MaxTries = isRepeatable(command, param1) ? Math.Max(1, MaxTries) : 1,
				ShowError = showError,
				AckCallback = onAck,
				BuildMessage = buildMessage
			};
			try
			{
				// The reboot action is remembered so that its later acknowledgement can be
				// reported as a restart or a shutdown.
				if (command == MavCmd.PREFLIGHT_REBOOT_SHUTDOWN)
					_rebootActionRequested = (int) param1;
				lock (mavCommandList) { mavCommandList.Add(newCommand); }
				sendCommandTry(newCommand);
			}
			catch
			{
				lock (mavCommandList) { mavCommandList.Remove(newCommand); }
				return false;
			}

			return true;
		}

		// Only listed commands, and a disarm, are sent more than once; others are sent a single time.
		private static bool isRepeatable(MavCmd command, float param1)
		{
			return RepeatableCommands.Contains(command) || (command == MavCmd.COMPONENT_ARM_DISARM && param1 == 0);
		}

		/// <summary>
		/// Counts the try and recomputes WaitMs from the current estimate before sending, so later
		/// tries use what earlier timeouts have taught it.
		/// </summary>
		private void sendCommandTry(MavCommandListEntry entry)
		{
			entry.TryCount++;
			entry.LastSentAt = DateTime.Now;
			if (entry.TryCount == 1) entry.FirstSentAt = entry.LastSentAt;
			entry.WaitMs = AckWaitMs();
			if (entry.BuildMessage != null)
			{
				SendMessage(entry.BuildMessage());
				return;
			}
			var message = new UasCommandLong();
			message.TargetSystem = entry.TargetSysId;
			message.TargetComponent = entry.TargetCompId;
			message.Command = entry.Command;
			// Confirmation is 0 on the first try, then counts the repetitions up to 255
			message.Confirmation = (byte) Math.Min(entry.TryCount - 1, byte.MaxValue);
			message.Param1 = entry.CmdParams[0];
			message.Param2 = entry.CmdParams[1];
			message.Param3 = entry.CmdParams[2];
			message.Param4 = entry.CmdParams[3];
			message.Param5 = entry.CmdParams[4];
			message.Param6 = entry.CmdParams[5];
			message.Param7 = entry.CmdParams[6];
			SendMessage(message);
		}

		/// <summary>
		/// Collects the overdue entries under the lock and handles them outside it. A timeout
		/// within the normal wait range raises the reply estimate, but the 30000 ms IN_PROGRESS
		/// wait does not. Entries with tries left are resent; the others are removed and reported.
		/// </summary>
		private void sendMavCommandResponseTimeoutCheck(object sender, ElapsedEventArgs e)
		{
			List<MavCommandListEntry> timedOut;
			lock (mavCommandList)
			{
				timedOut = mavCommandList.Where(x => (DateTime.Now - x.LastSentAt).TotalMilliseconds > x.WaitMs).ToList();
			}
			foreach (var entry in timedOut)
			{
				if (entry.WaitMs <= AckWaitMaxMs) answerSlowerThan(entry.WaitMs);
				if (entry.TryCount < entry.MaxTries)
				{
					sendCommandTry(entry);
					continue;
				}
				lock (mavCommandList)
				{
					if (!mavCommandList.Remove(entry)) continue; // the answer came in while this check was running
				}
				reportNoAnswer(entry);
			}
		}

		/// <summary>
		/// A reboot or shutdown without an answer is reported through handleRebootAck instead of
		/// the generic warning, and the callback always receives FAILED.
		/// </summary>
		private void reportNoAnswer(MavCommandListEntry entry)
		{
			MainView.log.Info(string.Format("{0}: no answer from the UAV after {1} {2}", checkShowError(entry), entry.TryCount, entry.TryCount == 1 ? "try" : "tries"));
			if (entry.Command == MavCmd.PREFLIGHT_REBOOT_SHUTDOWN)
				handleRebootAck(MavResult.FAILED);
			else if (entry.ShowError)
			{
				MessageColorManager.AddMessage(checkShowError(entry) + ": no answer from the UAV", "GCS", "Warning", "DockMessages", false);
			}
			invokeAckCallback(entry, MavResult.FAILED);
		}

		/// <summary>
		/// For DO_SET_MODE the mode name is looked up from params 2 and 3; every other command uses
		/// its enum name.
		/// </summary>
		private string checkShowError(MavCommandListEntry commandEntry)
		{
			if (commandEntry.Command == MavCmd.DoSetMode)
			{
				var mainMode = (uint)commandEntry.CmdParams[1];
				var subMode = (uint)commandEntry.CmdParams[2];
				var modename = Common.GetNameByMode(mainMode, subMode);
				return "DoSetMode " + modename;
			}
			return commandEntry.Command.ToString();
		}

		private void handleCommandAck(UasCommandAck ack, byte fromSystem, byte fromComponent)
		{
			// Only acknowledgements addressed to the GCS (or broadcast) close the retry loop
			if (ack.TargetSystem != 0 && ack.TargetSystem != 255)
				return;
			// Reboot acknowledgements are reported here whether or not a queued entry matches,
			// which is why the generic refusal message below leaves them out.
			bool rebootAnswered = ack.Command == MavCmd.PREFLIGHT_REBOOT_SHUTDOWN;
			if (rebootAnswered)
				handleRebootAck(ack.Result);
			MavCommandListEntry entry;
			lock (mavCommandList)
			{
				// Match by command, origin and destination, choosing the command sent first
				entry = mavCommandList
					.Where(x => x.Command == ack.Command
						&& (x.TargetSysId == fromSystem || x.TargetSysId == 0)
						&& (x.TargetCompId == fromComponent || x.TargetCompId == 0))
					.OrderBy(x => x.FirstSentAt).FirstOrDefault();
				if (entry == null) return;

				// Only an answer that arrives while TryCount is 1 is timed from FirstSentAt; after
				// a resend, the elapsed time would include the earlier waits.
				if (entry.TryCount == 1 && !entry.Measured)
				{
					measureAnswerTime((DateTime.Now - entry.FirstSentAt).TotalMilliseconds);
					entry.Measured = true;
				}

				// The vehicle is still working on the command, wait longer instead of sending a new one
				if (ack.Result == MavResult.IN_PROGRESS)
				{
					// MaxTries is lowered to the tries already made, so the next timeout reports
					// instead of resending, and the 30 s wait counts from now.
					entry.MaxTries = entry.TryCount;
					entry.WaitMs = AckWaitInProgressMs;
					entry.LastSentAt = DateTime.Now;
					return;
				}

				mavCommandList.Remove(entry);
			}
			// ACCEPTED adds no message, while other results warn when ShowError is set. The
			// callback runs after the lock has been released.
			if (entry.ShowError && !rebootAnswered && ack.Result != MavResult.ACCEPTED)
			{
				MessageColorManager.AddMessage(checkShowError(entry) + " command " + ack.Result, "GCS", "Warning", "DockMessages", false);
			}
			invokeAckCallback(entry, ack.Result);
		}

		// Callbacks passed to the DoCommand overloads are called here with the vehicle's answer,
		// a failing callback must not take down the acknowledgement handling.
		private static void invokeAckCallback(MavCommandListEntry entry, MavResult result)
		{
			if (entry.AckCallback == null) return;
			try
			{
				entry.AckCallback(result);
			}
			catch (Exception ex)
			{
				MainView.log.Error(string.Format("Ack callback for {0} failed.", entry.Command), ex);
			}
		}

		// Asks the vehicle to restart, refused while it is armed.
		public bool RequestVehicleRestart(Action<MavResult> onResult = null)
		{
			if (currentState.IsVehicleArmed)
			{
				MessageColorManager.AddMessage("Unable to restart: vehicle is armed", "GCS", "Warning", "DockMessages", false);
				return false;
			}
			// Param1 1 asks for a restart and 2 for a shutdown, and sendMavCommandWorker records
			// that value for handleRebootAck.
			return DoCommand(MavCmd.PREFLIGHT_REBOOT_SHUTDOWN, 1, 0, 0, 0, 0, 0, 0, 3, onResult);
		}

		// Asks the vehicle to power off, refused while it is armed.
		public bool RequestVehicleShutdown(Action<MavResult> onResult = null)
		{
			if (currentState.IsVehicleArmed)
			{
				MessageColorManager.AddMessage("Unable to shut down: vehicle is armed", "GCS", "Warning", "DockMessages", false);
				return false;
			}
			return DoCommand(MavCmd.PREFLIGHT_REBOOT_SHUTDOWN, 2, 0, 0, 0, 0, 0, 0, 3, onResult);
		}

		// Report of what the vehicle answered to the preflight reboot/shutdown request
		private int _rebootActionRequested = 1;
		private void handleRebootAck(MavResult result)
		{
			// Any recorded value other than 2 is reported as a restart.
			bool shuttingDown = _rebootActionRequested == 2;
			string action = shuttingDown ? "shutdown" : "restart";
			switch (result)
			{
				case MavResult.ACCEPTED:
					if (shuttingDown)
						MessageColorManager.AddMessage("Vehicle is shutting down", "GCS", "", "DockMessages", false);
					else
					{
						// An accepted restart resets the internal state at once; an accepted
						// shutdown leaves it as it is.
						currentState.ResetInternals();
						MessageColorManager.AddMessage("Vehicle is restarting", "GCS", "", "DockMessages", false);
					}
					break;
				case MavResult.DENIED:
					MessageColorManager.AddMessage(currentState.IsVehicleArmed
						? $"Vehicle refused {action}: vehicle is armed"
						: $"Vehicle refused {action}: not supported by this firmware (simulator?)", "GCS", "Warning", "DockMessages", false);
					break;
				case MavResult.UNSUPPORTED:
					MessageColorManager.AddMessage($"Vehicle refused {action}: command not supported", "GCS", "Warning", "DockMessages", false);
					break;
				case MavResult.TEMPORARILY_REJECTED:
					MessageColorManager.AddMessage($"Vehicle refused {action}: busy, try again", "GCS", "Warning", "DockMessages", false);
					break;
				case MavResult.FAILED:
					MessageColorManager.AddMessage($"Vehicle does not respond to {action}", "GCS", "Warning", "DockMessages", false);
					break;
				case MavResult.IN_PROGRESS:
					// The vehicle is still working on it, the acknowledgement carries on waiting
					break;
				default:
					MessageColorManager.AddMessage($"Vehicle refused {action}: {result}", "GCS", "Warning", "DockMessages", false);
					break;
			}
		}

		/// <summary>
		/// Drops the first queued entry with that command and target component, which ends its
		/// resends without a report or callback. The target system is not compared.
		/// </summary>
		private void handleCommandCancel(UasMessage message)
		{
			if (!(message is UasCommandCancel))
				return;
			var cancel = message as UasCommandCancel;

			lock (mavCommandList)
			{
				MavCommandListEntry entry = mavCommandList.Find(x => x.Command == cancel.Command && x.TargetCompId == cancel.TargetComponent);
				if (entry != null)
					mavCommandList.Remove(entry);
			}
		}

		#endregion

		#region Send CMD_LONG

		/// <summary>
		/// Sends one COMMAND_LONG with no queue, no retry and no tracking. Its acknowledgement
		/// matches an entry only when a queued command of the same kind is pending.
		/// </summary>
		public bool DoCommandFast(MavCmd actionid, float p1, float p2, float p3, float p4, float p5, float p6, float p7)
		{
			return DoCommandFast(sysid, compid, actionid, p1, p2, p3, p4, p5, p6, p7);
		}

		public bool DoCommandFast(byte sysid, byte compid, MavCmd actionid, float p1, float p2, float p3, float p4, float p5, float p6, float p7)
		{
			MavLinkNet.UasCommandLong command = new MavLinkNet.UasCommandLong
			{
				TargetSystem = sysid,
				TargetComponent = compid,
				Command = actionid,
				Param1 = p1,
				Param2 = p2,
				Param3 = p3,
				Param4 = p4,
				Param5 = p5,
				Param6 = p6,
				Param7 = p7
			};
			try
			{
				// Recorded here too, so a reboot sent this way is still reported when it is
				// acknowledged.
				if (actionid == MavCmd.PREFLIGHT_REBOOT_SHUTDOWN)
					_rebootActionRequested = (int) p1;
				SendMessage(command);
			}
			catch
			{
				return false;
			}

			return true;
		}
        #endregion

        #region mavParamWriter

        /// <summary>
        /// A value type: List.Remove finds an entry only when every field matches. That is why the
        /// senders remove an entry before changing TryCount and then add the changed copy back.
        /// </summary>
        private struct MavParamListEntry {
            public byte TargetSysId { get; set; }
            public byte TargetCompId { get; set; }
            public string ParamName { get; set; }
            public double ParamValue { get; set; }
            public MavParamType ParamType { get; set; }
            public int TryCount { get; set; }
            public int MaxTries { get; set; }
            public DateTime InitiatedAt { get; set; }
            public int AckTimeoutMs { get; set; }
            public bool ShowError { get; set; }
        }

        /// <summary>
        /// Pending writes. An entry leaves when the vehicle echoes the sent value, or after
        /// MaxTries sends.
        /// </summary>
        private List<MavParamListEntry> mavParamWriterList;

		/// <summary>
		/// Returns false without sending when the name is not in the received parameter list;
		/// otherwise it makes up to 5 sends at least 500 ms apart.
		/// </summary>
		public bool SetParam(string paramname, double value)
		{
            return setParamWorker(sysid, compid, paramname, value, MavParamType.MAV_PARAM_TYPE_REAL32, 5, 500);
		}

		public bool SetParam(string paramname, int value)
		{
            return setParamWorker(sysid, compid, paramname, value, MavParamType.MAV_PARAM_TYPE_INT32, 5, 500);
		}

		/// <summary>
		/// Sends a PARAM_SET for a parameter even if it was not yet received from the vehicle.
		/// </summary>
		public void SetParamEvenIfNotListed(string paramname, double value)
		{
            setParamWorker(sysid, compid, paramname, value, MavParamType.MAV_PARAM_TYPE_REAL32, 5, 500, true);
		}

		public void SetParamEvenIfNotListed(string paramname, int value)
		{
            setParamWorker(sysid, compid, paramname, value, MavParamType.MAV_PARAM_TYPE_INT32, 5, 500, true);
		}

		/// <summary>
		/// The name is mapped through anyPx4.GetParamName and looked up in the list of
		/// MainView.MavConnection, and a listed name takes the spelling stored there. With
		/// evenIfNotListed the mapped name is sent anyway.
		/// </summary>
		private bool setParamWorker(byte targetSysId, byte targetCompId, string paramName, double paramValue, MavParamType paramType = MavParamType.MAV_PARAM_TYPE_REAL32, int MaxTries = 5, int AckTimeoutMs = 500, bool evenIfNotListed = false)
		{
            string actualParamName = MainView.GetInstance().anyPx4.GetParamName(paramName, false);

            if (MainView.MavConnection.ParamList.ContainsKey(actualParamName))
			{
				paramName = MainView.MavConnection.ParamList[actualParamName].Name;
			}
			else if (evenIfNotListed)
			{
                paramName = actualParamName;
			}
			else
			{
				return false;
			}

            MavParamListEntry newParamEntry = new MavParamListEntry
			{
				TargetSysId = targetSysId,
				TargetCompId = targetCompId,
                ParamName = paramName,
				ParamValue = paramValue,
				ParamType = paramType,
				TryCount = 0,
				MaxTries = MaxTries,
				ShowError = true,
				InitiatedAt = DateTime.Now,
				AckTimeoutMs = AckTimeoutMs
			};

			sendMavParamFromList(newParamEntry);
			return true;
		}

		/// <summary>
		/// Each call is one try. The entry is replaced by a copy with TryCount + 1, and once that
		/// exceeds MaxTries it is dropped with a warning instead of sent. The id is padded with
		/// NULs or cut to 16 characters.
		/// </summary>
		private void sendMavParamFromList(MavParamListEntry paramEntry)
		{
			lock (mavParamWriterList)
			{
				mavParamWriterList.Remove(paramEntry);
				paramEntry.TryCount++;
				if (paramEntry.TryCount > paramEntry.MaxTries)
				{
					if (paramEntry.ShowError)
						MessageColorManager.AddMessage("No respond on parameter write " + paramEntry.ParamName, "GCS", "Warning", "DockMessages", false);
					return;
				}
				mavParamWriterList.Add(paramEntry);
			}

			UasParamSet param = new UasParamSet
			{
				TargetSystem = paramEntry.TargetSysId,
				TargetComponent = paramEntry.TargetCompId,
				ParamType = paramEntry.ParamType
			};

			char[] paramId = paramEntry.ParamName.ToCharArray();
			Array.Resize(ref paramId, 16);
			param.ParamId = paramId;

			// ArduPilot always gets the value encoded as REAL32; any other autopilot gets the
			// requested type carried in the float field through MAVLinkParam.
			if (currentState.HeartBeat.Autopilot == MavAutopilot.MAV_AUTOPILOT_ARDUPILOTMEGA)
			{
				param.ParamValue = new MAVLinkParam(paramEntry.ParamName, paramEntry.ParamValue, MavParamType.MAV_PARAM_TYPE_REAL32).float_value;
			}
			else
			{
				param.ParamValue = new MAVLinkParam(paramEntry.ParamName, paramEntry.ParamValue, paramEntry.ParamType).float_value;
			}
			SendMessage(param);
		}

		// triggered every 0.5s
		private void sendMavParamWriteResponseTimeoutCheck(object sender, ElapsedEventArgs e)
		{
			// An entry is due once the time since its first send exceeds AckTimeoutMs times its
			// tries. With 500 ms, sends fall near 0, 0.5, 1, 1.5 and 2 s, and the failure is
			// reported on the tick after about 2.5 s. Only the first due entry is handled per
			// tick.
			if (mavParamWriterList.Count == 0)
				return;

			bool isTimeout = false;
			MavParamListEntry timedOutEntry = new MavParamListEntry();

			lock (mavParamWriterList)
			{
                foreach (MavParamListEntry entry in mavParamWriterList)
				{
					if ((DateTime.Now - entry.InitiatedAt).TotalMilliseconds > (entry.AckTimeoutMs * entry.TryCount))
					{
						timedOutEntry = entry;
						isTimeout = true;
						break;
					}
				}
			}
			if (isTimeout)
			{
				sendMavParamFromList(timedOutEntry);
			}
		}

		private void handleMavParamWrite(string paramName, double paramValue)
		{
			lock (mavParamWriterList)
			{
				int index = mavParamWriterList.FindIndex(x => x.ParamName.Equals(paramName));
				if (index != -1)
				{
					MavParamListEntry entry = mavParamWriterList[index];
					// A write counts as done only when the echoed value equals the value sent, or
					// the float it travels as (0.1 comes back as 0.1f); any other value keeps it
					// pending, so it is resent.
					if (entry.ParamValue == paramValue || (float)entry.ParamValue == paramValue)
					{
						mavParamWriterList.RemoveAt(index);
                        // OnParameterSet receives the list entry that the PARAM_VALUE handler
                        // stored just before calling here.
                        if (OnParameterSet != null)
                        {
							OnParameterSet(this, paramList[entry.ParamName]);
                        }
					}
				}
			}
		}

        #endregion

        #region mavParamReader

        private List<MavParamListEntry> mavParamReaderList;

        /// <summary>
        /// True when no read is waiting for an answer.
        /// </summary>
        public bool ParamReadListEmpty()
		{
			lock (mavParamReaderList)
            {
				return mavParamReaderList.Count == 0;
			}
        }
		/// <summary>
		/// MaxTries 0 means: skip the request when the parameter is already listed, otherwise try 5
		/// times.
		/// </summary>
		public void GetParam(string name, int MaxTries = 0, int AckTimeoutMs = 1500)
		{
			getParamWorker(sysid, compid, name, MaxTries, AckTimeoutMs, true);
		}

		public void GetParam(string name, bool showError, int MaxTries = 5, int AckTimeoutMs = 1500)
		{
			getParamWorker(sysid, compid, name, MaxTries, AckTimeoutMs, showError);
		}

		private bool getParamWorker(byte targetSysId, byte targetCompId, string paramName, int MaxTries, int AckTimeoutMs, bool showError)
		{
            paramName = MainView.GetInstance().anyPx4.GetParamName(paramName, false);

            // The mapped name is looked up in the list of MainView.MavConnection; only the
            // MaxTries 0 call can return early here.
            if (MaxTries == 0 && MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName(paramName, false)] != null)
            {
                return true;
            }

            MaxTries = MaxTries == 0 ? 5 : MaxTries;

            // The wait per try is at least three read-timer intervals, so any AckTimeoutMs below
            // 300 ms is raised to 300.
            MavParamListEntry newParamEntry = new MavParamListEntry
			{
				TargetSysId = targetSysId,
				TargetCompId = targetCompId,
                ParamName = paramName,
				TryCount = 0,
				MaxTries = MaxTries,
				ShowError = showError,
				InitiatedAt = DateTime.Now,
				AckTimeoutMs = (int)Math.Max((mavParamReadRunner.Interval * 3), AckTimeoutMs)
			};

			requestMavParamFromList(newParamEntry);

			return true;
		}

		private void requestMavParamFromList(MavParamListEntry paramEntry)
		{
			// Returns before touching the queue. A new request is therefore dropped, while a
			// queued one stays and is tried again on the next tick.
			if (currentState == null || !currentState.HeartBeat.IsValid)
				return;

			lock (mavParamReaderList)
			{
				mavParamReaderList.Remove(paramEntry);
				paramEntry.TryCount++;
				if (paramEntry.TryCount > paramEntry.MaxTries)
				{
					if (paramEntry.ShowError)
					{
						if (paramEntry.ParamName == "SDLOG_CRYPTO")
						{
							MessageColorManager.AddMessage("failed to read log encryption parameter (SDLOG_CRYPTO)", "GCS", "Warning", "DockMessages", false);
							return;
						}

						MessageColorManager.AddMessage("failed to read parameter: " + paramEntry.ParamName, "GCS", "Warning", "DockMessages", false);
					}
					return;
				}
				mavParamReaderList.Add(paramEntry);
			}

			// The request is by name: ParamIndex -1 tells the vehicle to use the 16-character id.
			char[] chars = paramEntry.ParamName.ToCharArray();
			Array.Resize(ref chars, 16);
			UasParamRequestRead param = new UasParamRequestRead
			{
				TargetSystem = paramEntry.TargetSysId,
				TargetComponent = paramEntry.TargetCompId,
				ParamId = chars,
				ParamIndex = -1
			};
			SendMessage(param);
		}

		// called every 0.1s
		private void sendMavParamReadResponseTimeoutCheck(object sender, ElapsedEventArgs e)
		{
			// Follows the writer's schedule on a 100 ms tick, so with the default 1500 ms a read
			// is resent roughly every 1.5 s.
			if (mavParamReaderList.Count == 0)
				return;

			bool isTimeout = false;
			MavParamListEntry timedOutEntry = new MavParamListEntry();

			lock (mavParamReaderList)
			{
				foreach (MavParamListEntry entry in mavParamReaderList)
				{
					if ((DateTime.Now - entry.InitiatedAt).TotalMilliseconds > (entry.AckTimeoutMs * entry.TryCount))
					{
						timedOutEntry = entry;
						isTimeout = true;
						break;
					}
				}
			}
			if (isTimeout)
			{
				requestMavParamFromList(timedOutEntry);
			}
		}

		/// <summary>
		/// Any PARAM_VALUE with the name clears its pending read, whatever its value.
		/// </summary>
		private void handleMavParamRead(string paramName)
		{
			lock (mavParamReaderList)
			{
				int index = mavParamReaderList.FindIndex(x => x.ParamName.Equals(paramName));
				if (index != -1 && index < mavParamReaderList.Count)
				{
					mavParamReaderList.RemoveAt(index);
				}
			}
		}

		#endregion

		#region Request Params

		/// <summary>
		/// Asks for the whole list. The answers arrive as PARAM_VALUE packets that fill ParamList,
		/// and the read queue does not track them.
		/// </summary>
		public void RequestParamList()
		{
			RequestParamList(sysid, compid);
		}

		public void RequestParamList(byte sysid, byte compid)
		{
			UasParamRequestList param = new UasParamRequestList
			{
				TargetSystem = sysid,
				TargetComponent = compid
			};
			SendMessage(param);
		}

		public void RequestParamByName(String name)
		{
			char[] chars = name.ToCharArray();
			Array.Resize(ref chars, 16);
			UasParamRequestRead param = new UasParamRequestRead
			{
				TargetSystem = sysid,
				TargetComponent = compid,
				ParamId = chars,
				ParamIndex = -1
			};
			SendMessage(param);
		}

		/// <summary>
		/// An all-NUL id together with a non-negative index asks for the parameter by its position.
		/// </summary>
		public void RequestParamByIndex(ushort index)
		{
			char[] chars = new char[16];
			UasParamRequestRead param = new UasParamRequestRead
			{
				TargetSystem = sysid,
				TargetComponent = compid,
				ParamId = chars,
				ParamIndex = (short)index
			};
			SendMessage(param);
		}

		#endregion

		/// <summary>
		/// Prefers Uid2 as lower-case hex when any of its bytes is non-zero, then the 64-bit Uid as
		/// 16 hex digits. It returns null before an autopilot version has arrived, or when both ids
		/// are zero.
		/// </summary>
		public string AutopilotHardwareId
		{
			get
			{
				if (uasAutoPilotVersion.IsEmpty)
					return null;
				byte[] uid2 = uasAutoPilotVersion.Uid2;
				if (uid2 != null && uid2.Any(b => b != 0))
					return string.Concat(uid2.Select(b => b.ToString("x2")));
				if (uasAutoPilotVersion.Uid != 0)
					return uasAutoPilotVersion.Uid.ToString("x16");
				return null;
			}
		}

		private void answerGalvaviaRequest(UasCommandLong msg)
		{

			if (msg.Param1 == 24) //answer gps pos/status
            {
				Utilities.PointLatLngAlt pos = (Utilities.PointLatLngAlt) torsaFen.SeldaTra.Geolocation.GetInstance().GetLocation;
				
				// Altitude ×1000 and latitude and longitude ×1e7 give the integer fields of
				// GPS_RAW_INT from the station's own location; other fields keep their defaults.
				var px4gps = new UasGpsRawInt();

				px4gps.Alt = (int)(pos.Alt * 1000);
				px4gps.Lat = (int)(pos.Lat * 1e7);
				px4gps.Lon = (int)(pos.Lng * 1e7);
				px4gps.Vel = 0;

				SendMessage(px4gps);
			}
			else if (msg.Param1 == 109) //answer to 109/radiostatus to get telemetry modem info
            {
				SendMessage(currentState.RadioStatus);
			}
		}

		/// <summary>
		/// Runs in the background. It waits in 1 s steps for a valid heartbeat and gives up if the
		/// link closes, then requests the autopilot version up to six times, 500 ms apart, until
		/// the decoder has a version string.
		/// </summary>
		public void GetAPTotalFlightTime()
		{
			Task.Run(() =>
			{
				while (!currentState.HeartBeat.IsValid)
                {
					Thread.Sleep(AckWaitFirstMs);
					if (!IsConnected)
						return;
				}

				Thread.Sleep(100);
				MainView.log.Info("Starting basic parameter download");
				var retry = 5;
				while ((MainView.GetInstance().anyPx4 == null || MainView.GetInstance().anyPx4.GcsVersionString == null) && retry >= 0)
				{
					DoCommandFast(MavCmd.REQUEST_MESSAGE, 148, 0, 0, 0, 0, 0, 0);
					Thread.Sleep(500);
					retry--;
				}
				if (retry < 0)
				{
					Translate.MessageColorManager.AddMessage("Autopilot version request failed", "GCS", "Warning", "DockMessages", false);
					return;
				}
				MainView.log.Info("Finished basic parameter download");

				if (ParamList["LND_FLIGHT_T_HI"] != null && ParamList["LND_FLIGHT_T_LO"] != null)
				{
					int Lowerword = 0;
					int Higherword = 0;

					Higherword = (int)ParamList["LND_FLIGHT_T_HI"].GetValue();
					Lowerword = (int)ParamList["LND_FLIGHT_T_LO"].GetValue();

					// The two 32-bit words form one 64-bit microsecond count: HI 0 and LO
					// 3723000000 give 3723 s, shown as 01:02:03.
					ulong totalseconds = ((((Convert.ToUInt64((UInt32)Higherword)) << 32) | Convert.ToUInt64((UInt32)Lowerword)) / 1000000);

					int time_hrs = (int)(totalseconds / 3600);
					int time_min = (int)(totalseconds % 3600) / 60;
					int time_sec = (int)(totalseconds % 60);

					MessageColorManager.AddMessage("UAV Total flight time (hh:mm:ss) " + time_hrs.ToString("00") + ":" + time_min.ToString("00") + ":" + time_sec.ToString("00"), "GCS", "", "DockMessages", false);
				}
				else
				{
					MessageColorManager.AddMessage("Unable to get total flighttime.", "GCS", "", "DockMessages", false);
				}
			});
		}

		public void setTrip2ReportFrequency(
								int sysReportFreq = 2,
			                    int losReportFreq = 1,
			                    int gndReportFreq = 1)
        {
			// The two stop commands go out before the three rate settings. All five are sent
			// without acknowledgement tracking, so nothing confirms that they arrived.
			DoCommandFast(MavCmd.DO_DIGICAM_CONTROL, 12, 6, 0, 0, 0, 0, 0); // force stop sending
			DoCommandFast(MavCmd.DO_DIGICAM_CONTROL, 12, 7, 0, 0, 0, 0, 0); // force stop sending

			DoCommandFast(MavCmd.DO_DIGICAM_CONTROL, 12, 0, sysReportFreq, 0, 0, 0, 0);
			DoCommandFast(MavCmd.DO_DIGICAM_CONTROL, 12, 1, losReportFreq, 0, 0, 0, 0);
			DoCommandFast(MavCmd.DO_DIGICAM_CONTROL, 12, 2, gndReportFreq, 0, 0, 0, 0);
		}

		/// <summary>
		/// Off and on use the same INJECT_FAILURE command and differ only in param 2. The command
		/// is in RepeatableCommands, so each call makes up to 3 tries.
		/// </summary>
		public bool doGPS_off(Action<MavResult> onAck = null)
		{
			return DoCommand(MavCmd.INJECT_FAILURE, 4, 1, 0, float.NaN, float.NaN, float.NaN, float.NaN, 3, onAck);
		}

		public bool doEmergencyDisarm()
		{
			return DoARM(false, true);
		}
		public bool doGPS_on(Action<MavResult> onAck = null)
		{
            return DoCommand(MavCmd.INJECT_FAILURE, 4, 0, 0, float.NaN, float.NaN, float.NaN, float.NaN, 3, onAck);
		}

		/// <summary>
		/// Names are padded with NULs to 10 characters, and longer names are sent whole; a value of
		/// 1 switches on and 0 switches off.
		/// </summary>
		public void relaySwitch(string relayName, bool OnOff)
		{
			SendMessage(new UasNamedValueFloat()
			{
				Name = relayName.PadRight(10, '\0').ToCharArray(),
				Value = OnOff ? 1 : 0
			});
		}

		public bool setFlightModeAndValidate(string modein)
		{
			return setFlightModeAndValidate(sysid, compid, modein);
		}
		/// <summary>
		/// Blocks the caller: it waits up to 5 s for the acknowledgement, then up to 3 s in 100 ms
		/// steps for the reported mode to match. An unknown name (main mode 0) fails at once, and a
		/// mode that is already active succeeds without sending.
		/// </summary>
		public bool setFlightModeAndValidate(byte sysid, byte compid, string modein)
		{
			MavResult? answer;
			Common.GetModeByName(modein.ToUpper(), out var main_mode, out var custom_mode);
			if (main_mode == 0)
				return false;

			if (currentState.VehicleFlightMode == modein)
				return true;

			answer = null;
			using (var answered = new ManualResetEventSlim(false))
			{
				// The callback may fire after the wait has given up and the event has been
				// disposed; the ObjectDisposedException catch covers that case.
				sendMavCommandWorker(sysid, compid, MavCmd.DO_SET_MODE, 1, main_mode, custom_mode, 0, 0, 0, 0, 3, result =>
				{
					answer = result;
					try { answered.Set(); }
					catch (ObjectDisposedException) { }
				}, showError: false);
				answered.Wait(5000);
			}
			if (answer != MavResult.ACCEPTED)
			{
				// The mode code passed on puts the main mode at bit 16 and the custom mode at bit
				// 24, the form Events.ModeUnavailableReason looks up.
				reportModeRefused(modein, (main_mode << 16) | (custom_mode << 24), answer);
				return false;
			}

			//wait for a respond 
			for (var retry = 0; retry < 30; retry++)
			{
				if (currentState.VehicleFlightMode == modein)
					return true;
				Thread.Sleep(100);
			}
			reportModeRefused(modein, (main_mode << 16) | (custom_mode << 24), MavResult.TEMPORARILY_REJECTED);
			return false;
		}

		// Reports a mode change that the vehicle did not answer or refused, with the reason when it is known
		private void reportModeRefused(string mode, uint customMode, MavResult? answer)
		{
			string text;
			if (answer == null || answer == MavResult.FAILED)
				text = "Mode " + mode + ": no answer from the UAV";
			else
			{
				// The reason comes from decoded events for that mode; without one, the result of
				// the acknowledgement is shown in brackets.
				var reason = Events.ModeUnavailableReason(customMode);
				text = "Mode " + mode + " refused by the UAV" + (reason != null ? ": " + reason : $" ({answer})");
			}
			MainView.log.Info(text);
			// A reason already received from the vehicle within the last few seconds is not shown twice
			if (Events.ReceivedWithin("commander_modeswitch_not_avail", 5))
				return;
			MessageColorManager.AddMessage(text, "GCS", "Warning", "DockMessages", false);
			MainView._dockMap?.FlashMessage(text, 5.0, System.Drawing.Color.Orange);
		}

		/// <summary>
		/// Sends MISSION_SET_CURRENT up to four times (retry 5 is decremented before the check), 20
		/// ms apart, and succeeds once NextWaypoint equals index + 1.
		/// </summary>
		public bool setWPCurrent(int index)
		{
			if (index < 0)
				return false;
			int retry = 5;
			while (--retry > 0)
			{
				SendMessage(new UasMissionSetCurrent()
				{
					TargetSystem = sysid,
					TargetComponent = compid,
					Seq = (ushort)index,
				});

				System.Threading.Thread.Sleep(20);

				if (currentState.NextWaypoint == index + 1)
				{
					return true;
				}
			}
			return false;
		}

		// Active mission is mission waypoint + 1
		public bool SetMissionStartWaypoint()
        {
			// Sends sequence 0 every 0.5 s for up to 3 s, checking every 50 ms whether
			// NextWaypoint has become 1.
			var end = DateTime.Now.AddSeconds(3);
			while (DateTime.Now < end)
			{
				SendMessage(new UasMissionSetCurrent()
				{
					TargetSystem = sysid,
					TargetComponent = compid,
					Seq = (ushort)0,
				});

				var end2 = DateTime.Now.AddSeconds(0.5);
				while (DateTime.Now < end2)
                {
					if (currentState.NextWaypoint == 1)
					{
						return true;
					}
					Thread.Sleep(50);
				}
			}
			return false;
		}

		// While the vehicle is on the ground with a mission that would continue midway,
		// the mission is set back to its start; MissionResetFailed tells whether that failed.
		private bool missionResetRunning;
		private int missionResetTriedFor = -1;
		public bool MissionResetFailed { get; private set; }

		/// <summary>
		/// On each call, a disarmed vehicle that is on the ground with a mission continuing midway
		/// gets at most one background reset per waypoint, and only one reset runs at a time.
		/// Leaving that condition forgets the tried waypoint and clears MissionResetFailed.
		/// </summary>
		public void KeepMissionStartOnGround()
		{
			var cs = currentState;
			if (cs == null)
				return;
			bool onGround = !cs.IsVehicleArmed && cs.ExtendedSysState.LandedState == MavLandedState.MAV_LANDED_STATE_ON_GROUND;
			if (!(onGround && cs.MissionContinuesMidway))
			{
				missionResetTriedFor = -1;
				MissionResetFailed = false;
				return;
			}
			if (missionResetRunning || missionResetTriedFor == cs.NextWaypoint)
				return;
			int continuesAt = cs.NextWaypoint;
			missionResetTriedFor = continuesAt;
			missionResetRunning = true;
			Task.Run(() =>
			{
				try
				{
					bool ok = SetMissionStartWaypoint();
					MissionResetFailed = !ok;
					if (ok)
						MessageColorManager.AddMessage($"Mission set back to waypoint 1 (on the ground PX4 would have continued at waypoint {continuesAt})", "GCS", "", "DockMessages", false);
					else
						MessageColorManager.AddMessage($"Mission could not be set back to waypoint 1: PX4 would continue at waypoint {continuesAt}", "GCS", "Warning", "DockMessages", false);
				}
				finally
				{
					missionResetRunning = false;
				}
			});
		}

		public bool DoARM(bool armit, bool force = false)
		{
			return DoARM(sysid, compid, armit, force);
		}
		/// <summary>
		/// Arming first needs ArmAuthorization.PilotAllowsArming; disarming does not. The force
		/// variants differ only in param 2, and by isRepeatable arming is sent once while disarming
		/// can be sent up to 3 times.
		/// </summary>
		public bool DoARM(byte sysid, byte compid, bool armit, bool force = false)
		{
			if (armit && !ArmAuthorization.PilotAllowsArming())
				return false;

			if (force)
			{
				if (armit)
				return DoCommand(sysid, compid, MavCmd.COMPONENT_ARM_DISARM, 1, 2989, 0, 0, 0, 0, 0);
				else
				return DoCommand(sysid, compid, MavCmd.COMPONENT_ARM_DISARM, 0, 21196, 0, 0, 0, 0, 0);
			}
			else
			{
				if (armit)
				return DoCommand(sysid, compid, MavCmd.COMPONENT_ARM_DISARM, 1, 0, 0, 0, 0, 0, 0);
				else
				return DoCommand(sysid, compid, MavCmd.COMPONENT_ARM_DISARM, 0, 0, 0, 0, 0, 0, 0);
			}
		}

		public void SendSystemTime()
		{
			SendSystemTime(sysid, compid);
		}

		public void SendSystemTime(byte sysid, byte compid)
		{
			//Set the system time with UTC time
			DateTime utcNow = DateTime.UtcNow; 
			DateTime unixRef20150101 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			TimeSpan span = utcNow - unixRef20150101; // time since the unix epoch
			ulong posixTime = (ulong)(span.Ticks) / 10; // microseconds

			UasSystemTime mav = new UasSystemTime
			{
				TimeUnixUsec = posixTime,
				TimeBootMs = 0
			};
			SendMessage(mav);
		}

		public DateTime stopMessageTime = DateTime.MinValue;
		public void StopMessagePosting(int time_seconds)
		{
			stopMessageTime = DateTime.Now.AddSeconds(time_seconds);
		}

		public void ResumeMessagePosting()
		{
			stopMessageTime = DateTime.MinValue;
		}

		/// <summary>
		/// Only logs the event; the link stays in place and its timers keep running.
		/// </summary>
		private void Connection_OnReceptionEnded(object sender, EventArgs e)
		{
			MainView.log.Warning("Connection " + ConnectionName + ": reception ended by itself (" + (sender as MavLinkGenericTransport)?.ConnectionAddress + ")");
		}

		// "Telemetry lost" is reported only on the change, so a brief gap - or repeated checks while telemetryLostSeconds
		// keeps rising - never writes the same line twice.
		private bool telemetryLostReported;
		private DateTime telemetryLostSince;

		/// <summary>
		/// Lost means 3 s or more since the last heartbeat. The message on return gives the gap
		/// measured from that last heartbeat.
		/// </summary>
		private void ReportTelemetryLostOrBack()
		{
			bool lost = currentState.telemetryLostSeconds >= 3;
			if (lost == telemetryLostReported)
				return;
			telemetryLostReported = lost;
			if (lost)
			{
				telemetryLostSince = currentState.HeartBeat.LastUpdate;
				MainView.log.Warning($"Telemetry lost: no HEARTBEAT since {telemetryLostSince:HH:mm:ss}");
			}
			else
				MainView.log.Info($"Telemetry back after {(DateTime.Now - telemetryLostSince).TotalSeconds:0} s without HEARTBEAT");
		}

        private void MavTelemetryLostRunner_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Runs every second while a transport exists. It flushes overdue status text chunks,
			// and only after the first heartbeat does it update the heartbeat age and run the
			// link-dependent checks.
			if (connection == null && channels.Count == 0) return;
			flushPendingStatusTexts();
			if (CurrentState != null && currentState.HeartBeat.LastUpdate != DateTime.MinValue)
			{
				currentState.telemetryLostSeconds = (float)currentState.HeartBeat.GetAgeSeconds;
				ReportTelemetryLostOrBack();
				// A link of endpoints or channels has no single connection: its connected time is
				// that of its longest-connected transport.
				double connectedTimeS = Transports.Max(t => t.connectedTimeS);

				if (!currentState.GpsRawInt.IsValid && currentState.telemetryLostSeconds <= 3 && currentState.HeartBeat.IsValid) {
					// The reminder fires only on ticks where the whole seconds since connecting
					// are a multiple of 20, and only after the first 20 s.
					if ((int)(DateTime.Now - currentState.connectedTime).TotalSeconds % 20 == 0) //only report every 20 seconds
					if ((DateTime.Now - currentState.connectedTime).TotalSeconds > 20)
					{	Translate.MessageColorManager.AddMessage("No GPS data, check cable!", "GCS", "", "DockMessages", false); }
				}

				// Telemetry Up
				if (currentState.telemetryLostSeconds < 2 && (connectedTimeS > 15))
				{
					// After 15 s of connection with fresh heartbeats, sensor data is requested
					// once and storage information is requested until some arrives. The PDB and
					// airspeed warnings repeat on whole-second multiples of 30, the airspeed one
					// offset by 5.
					if (currentState.requestHiresImu) {
						DoCommandFast(sysid, 0, MavCmd.REQUEST_MESSAGE, 105, 0, 0, 0, 0, 0, 0);  // request sensor data
						currentState.requestHiresImu = false;
					}

					if (currentState._storageInformation.LastUpdate == DateTime.MinValue)
						DoCommandFast(sysid, 0, MavCmd.REQUEST_MESSAGE, currentState._storageInformation.MessageId, 0, 0, 0, 0, 0, 0); // request sd storage

					if (!currentState.IsVehicleArmed && currentState.BatteryStatusPayload.IsValid && !currentState.BatteryStatusVehicle.IsValid && ((int)(connectedTimeS) % 30 == 0)) {
						Translate.MessageColorManager.AddMessage("PDB communication error", "GCS", "", "DockMessages", false);
					}

					var airspeed_health = ((MavSysStatusSensor)currentState.SysStatus.OnboardControlSensorsEnabled & MavSysStatusSensor.MAV_SYS_STATUS_SENSOR_DIFFERENTIAL_PRESSURE) == MavSysStatusSensor.MAV_SYS_STATUS_SENSOR_DIFFERENTIAL_PRESSURE;
					var airspeed_use = ((MavSysStatusSensor)currentState.SysStatus.OnboardControlSensorsPresent & MavSysStatusSensor.MAV_SYS_STATUS_SENSOR_DIFFERENTIAL_PRESSURE) == MavSysStatusSensor.MAV_SYS_STATUS_SENSOR_DIFFERENTIAL_PRESSURE;

					if (!currentState.IsVehicleArmed)
					{
						// && binds first: the warning needs either a valid VFR_HUD with NaN
						// airspeed, or differential pressure enabled but not present in
						// SYS_STATUS.
						if (currentState.VfrHud.IsValid && double.IsNaN((double)currentState.VfrHud.Airspeed) || currentState.SysStatus.IsValid && (airspeed_health && !airspeed_use))
						{
							if (((int)connectedTimeS % 30) == 5)
								Translate.MessageColorManager.AddMessage("Airspeed Sensor communication error", "GCS", "", "DockMessages", false);
						}
					}
				}

				// Telemetry Up
				if (currentState.telemetryLostSeconds < 3 && (connectedTimeS > 3))
				{
					try
					{
						// The autopilot version is requested every second until it arrives; once
						// it is there, the startup tasks run a single time.
						if (uasAutoPilotVersion.IsEmpty)
							DoCommandFast(MavCmd.REQUEST_MESSAGE, 148, 0, 0, 0, 0, 0, 0);
					}
					catch
					{
						Translate.MessageColorManager.AddMessage("Autopilot version request failed", "GCS", "Warning", "DockMessages", false);
					}

					if (!_startupTasksDone && !uasAutoPilotVersion.IsEmpty)
					{
						GetAPTotalFlightTime();
						setTrip2ReportFrequency(); // Use defaults defined in function
						SendSystemTime(255, 190);
						_startupTasksDone = true;
					}
				}
			}
		}

		/// <summary>
		/// Computes a heading in degrees from the magnetometer X and Y, moved into 0..360, so X 0
		/// and Y -1 give -90, which becomes 270; Z is not used.
		/// </summary>
		private double CalculateHeading(CompassData compassData)
		{
			double X = compassData.X;
			double heading = Math.Atan2(compassData.Y, X) * 180 / Math.PI;

			if (heading < 0)
			{
				heading += 360;
			}
			return heading;
		}

		/// <summary>
		/// A value type, so each handler that assigns Empty fills in its own copy.
		/// </summary>
		public struct CompassData
		{
			public string Source;
			public double X;
			public double Y;
			public double Z;
			public double Heading;
			public double Yaw;
			public double Temp;
			public double TempAir;

			/// <summary>
			/// Temperatures are not checked, so Empty counts as empty, and so does a copy with only
			/// its temperatures set.
			/// </summary>
			public bool IsEmpty => string.IsNullOrWhiteSpace(Source) && double.IsNaN(X) && double.IsNaN(Y) && double.IsNaN(Z) && double.IsNaN(Heading) && double.IsNaN(Yaw);

			public static readonly CompassData Empty = new CompassData
			{
				Source = "",
				X = double.NaN,
				Y = double.NaN,
				Z = double.NaN,
				Heading = double.NaN,
				Yaw = double.NaN,
				Temp = double.NaN,
				TempAir = double.NaN
			};
		}

		/// <summary>
		/// Since is the arrival time of the first chunk, and the 1 s flush counts from it rather
		/// than from the latest chunk.
		/// </summary>
		private class PendingStatusText {
			public ushort Id;
			public string Text;
			public MavLinkNet.MavSeverity Severity;
			public byte SystemId;
			public byte ComponentId;
			public DateTime Since;
		}

		/// <summary>
		/// connRx and connTx may be the same transport, or a serial channel may have only one of
		/// them. connName is set only for UDP endpoints, where it is used to spot duplicates.
		/// </summary>
		private class Channel
		{
			public String connName { get; set; } = String.Empty;
			public MavLinkNet.MavLinkGenericTransport connRx;
			public MavLinkNet.MavLinkGenericTransport connTx;
		}
    }
}
