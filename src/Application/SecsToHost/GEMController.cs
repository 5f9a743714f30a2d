/*
 * Implements the equipment side of a SECS/GEM link on top of EquipmentController. It tracks
 * communication, control, processing and spooling state, answers host primary messages and follows
 * up host replies to messages the equipment sent. Inbound primaries pass through
 * OnSECsPrimaryNotification, which filters them by communication and control state.
 * ProcessPrimaryMessages then dispatches each one by its "SxFy" name, and anything it does not
 * handle falls through to the base class. Outbound traffic goes through the overridden Send and
 * SendAndWait, which drop disabled event reports and divert messages into a persisted spool queue
 * while spooling is active; TransmitSpoolingData later drains that queue. Initialize must run
 * before any traffic, because it hands the equipment model to the trace manager and reloads spool
 * state from disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;

using Torrozo.Semi.Application.Exceptions;
using Torrozo.Semi.Common;
using Torrozo.Semi.Common.ToolModel;
using static Torrozo.Semi.Application.MessageServices.WaferMappingService;

using Torrozo.Semi.Compiler;

namespace Torrozo.Semi.Application.SecsToHost
{
	/// <summary>
	/// Public entry points such as SetOnline, SetRemote, SetLocal and SetOffline start a new thread
	/// and return at once, so callers must watch the state-changed events rather than read the
	/// state right after the call. Status variables, equipment constants and data variables are
	/// kept as string attributes through SetAttribute and GetAttribute, and the state setters write
	/// each state's numeric enum value there as text.
	/// </summary>
	public class GEMController : EquipmentController, IGEMController
	{
		#region GEM interface delegate signatures
		/// <summary>
		/// ComVisible(false) keeps these delegate types out of any COM type library generated for
		/// the assembly, while the class itself still exposes events built on them.
		/// </summary>
		[ComVisible(false)] 
		public delegate void SECsClockEventHandler(object sender, SECsClockEventArgs e);
		[ComVisible(false)] 
		public delegate void SECsRemoteCommandEventHandler(object sender, SECsRemoteCommandEventArgs e);
		#endregion

		#region Attributes

		private const string ThisFunction = "GEMController";

		/// <summary>
		/// File names handed to listSerializer and queueSerializer. The spool stream/function
		/// filter and the spooled messages are written to them after each change and read back by
		/// InitializeSpooling, so spooled data survives a restart.
		/// </summary>
		private const string SpoolSFPersistFile = "SpoolSF.bin";
		private const string SpoolDataPersistFile = "SpoolData.bin";

		/// <summary>
		/// Backing delegates for the custom event accessors below. The OnGEM* methods invoke them
		/// with the controller as sender.
		/// </summary>
		private SECsEventHandler communicationStateChangedEvent;
		private SECsEventHandler controlStateChangedEvent;
		private SECsEventHandler processingStateChangedEvent;
		private SECsEventHandler spoolingStateChangedEvent;

		/// <summary>
		/// Raised after a host S2F31 time set, whether it succeeded or failed; the args carry the
		/// exception message on failure.
		/// </summary>
		private SECsClockEventHandler clockEvent;
		/// <summary>
		/// Raised with the parsed command for S2F21, S2F41 and S2F49 once the command and all its
		/// parameters match the tool model.
		/// </summary>
		private SECsRemoteCommandEventHandler remoteCommand;
		
		/// <summary>
		/// One-shot timer behind the S1F13 retry loop: SetCommDelayTimer arms it, and timer_Elapsed
		/// resends S1F13 and re-arms it until the state reaches EnabledCommunicating.
		/// </summary>
		private System.Timers.Timer establishCommunicationsTimer;
		/// <summary>
		/// Auto-reset timer that keeps the Clock status variable current. It is started on
		/// "Connected" and stopped on "PortClosed".
		/// </summary>
		private System.Timers.Timer clockTimer;
		
		private Hashtable sVIDCollection;
		private Hashtable ecidCollection;
		/// <summary>
		/// Alarms currently set, keyed by the alarm id as a string with the logical name as value.
		/// UpdateSetAlarms mirrors the keys into the AlarmsSet status variable, and callers change
		/// it under lock(this).
		/// </summary>
		protected Hashtable alarmsSetCollection;

		/// <summary>
		/// Becomes true when an S7F2 reply with grant 0 goes out through SendReply and false when
		/// an S7F4 goes out. The S7F3 case in ProcessPrimaryMessages refuses process program
		/// downloads while it is false.
		/// </summary>
		private bool isAllPPDataReply = false;

		private GEMTraceManager traceManager;

		//always set to true by default
		private bool autoPPDataReply=true;  
		/// <summary>
		/// Folder for process programs. It stays null until SetProcessProgramPath succeeds, and
		/// every file operation below checks it for null or empty first.
		/// </summary>
		private string processProgramPath;
		private string currentSelectedProgram = "";

		/// <summary>
		/// Starts Disabled and moves through WaitDelay, WaitCRA, EnabledNotCommunicating and
		/// EnabledCommunicating as OnSECsCommNotification, the retry timer and the S1F13/S1F14
		/// exchange advance it.
		/// </summary>
		private CommunicationState communicationState = CommunicationState.Disabled;
		private ControlState controlState = ControlState.EquipmentOffline;
		/// <summary>
		/// Written only by SetControlState, which copies the outgoing state here before storing the
		/// new one; the transition table there compares the two.
		/// </summary>
		private ControlState controlStatePrevious = ControlState.EquipmentOffline;
		private ProcessingState processingState = ProcessingState.Idle;
		private SpoolingState spoolingState = SpoolingState.Inactive;
		private SpoolingSubState spoolingSubState = SpoolingSubState.SpoolLoadNotFull;
		/// <summary>
		/// Spooled outbound messages, oldest first. The SpoolData getter creates it lazily as a
		/// synchronized queue, and InitializeSpooling replaces it with whatever queueSerializer
		/// returns.
		/// </summary>
		private Queue spoolData;
		/// <summary>
		/// Holds entries such as "S6F11", or "S6F*" for every function of a stream. S2F43 fills it,
		/// QueueMessage matches against it, and SetCommunicationState starts spooling only when it
		/// is not empty.
		/// </summary>
		private ArrayList spoolStreamFunction;
		/// <summary>
		/// Local or Remote as last requested by SetRemote or SetLocal. ProcessSetOnline and
		/// ProcessOnLineRequest use it to pick OnlineLocal or OnlineRemote.
		/// </summary>
		private ControlSubState controlSubState = ControlSubState.Local;

		private ArrayListSerializer listSerializer = new ArrayListSerializer();
		private QueueSerializer queueSerializer = new QueueSerializer();

		/// <summary>
		/// Remembers the map across the steps of one S12 exchange: WaferMapDownloadRequest stores
		/// it and MapSetupDataAck reads it on S12F4. A second request before the reply replaces it.
		/// </summary>
		private S12WaferMap downloadWaferMap = null;
		/// <summary>
		/// Stored by WaferMapUpload and read again by S12F2Request and MapTransmitGrant to build
		/// S12F5 and S12F9.
		/// </summary>
		private S12WaferMap uploadWaferMap = null;

		#endregion

		#region Constructor
		/// <summary>
		/// The trace manager is subscribed here, but it has no equipment model until Initialize
		/// runs.
		/// </summary>
		public GEMController()
		{
			this.sVIDCollection = new Hashtable();
			this.ecidCollection = new Hashtable();
			this.alarmsSetCollection =  new Hashtable();
			this.communicationState = CommunicationState.Disabled;
			this.controlSubState = ControlSubState.Local;
			autoPPDataReply = true;
			traceManager = new GEMTraceManager();
			traceManager.SECsSampleTraced += new GEMTraceManager.SECsTraceEventHandler(traceManager_SECsSampleTraced);
		}
		#endregion

		#region Public Properties

		#region GEM interface events
		/// <summary>
		/// The add and remove accessors are marked MethodImplOptions.Synchronized, so they lock on
		/// this instance. That is the same lock taken by lock(this) in SetAlarm, ClearAlarm and
		/// SaveProcessProgramToDisk.
		/// </summary>
		public event SECsEventHandler CommunicationStateChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				communicationStateChangedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				communicationStateChangedEvent -= value;
			}
		}
		public event SECsEventHandler ControlStateChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				controlStateChangedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				controlStateChangedEvent -= value;
			}
		}
		public event SECsEventHandler ProcessingStateChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				processingStateChangedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				processingStateChangedEvent -= value;
			}
		}
		public event SECsEventHandler SpoolingStateChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				spoolingStateChangedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				spoolingStateChangedEvent -= value;
			}
		}
		public event SECsClockEventHandler ClockChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				clockEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				clockEvent -= value;
			}
		}
		public event SECsRemoteCommandEventHandler RemoteCommandIn
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				remoteCommand += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				remoteCommand -= value;
			}
		}
		#endregion

		public bool AutoPPDataReply
		{
			get
			{
				return autoPPDataReply;
			}
			set
			{
				autoPPDataReply = value;
			}
		}
		public string ProcessProgramPath
		{
			get
			{
				return processProgramPath;
			}
		}
		public string CurrentSelectedProgram
		{
			get
			{
				return currentSelectedProgram;
			}
		}

		public CommunicationState CommunicationState
		{
			get
			{
				return communicationState;
			}
		}
		public ControlState PreviousControlState
		{
			get
			{
				return controlStatePrevious;
			}
		}
		public ControlState ControlState
		{
			get
			{
				return controlState;
			}
		}
		/// <summary>
		/// The setter does nothing when the value is unchanged. Otherwise it writes
		/// PreviousProcessState before overwriting the field and ProcessState after, so the
		/// ProcessingStateChanged report carries both. For example, Idle to Ready stores Idle's
		/// numeric value as previous and Ready's as current.
		/// </summary>
		public ProcessingState ProcessingState
		{
			get
			{
				return this.processingState;
			}
			set
			{
				if ( processingState != value )
				{
					this.SetAttribute("PreviousProcessState", AttributeType.SV, Convert.ToInt32(processingState).ToString());
					processingState = value;
					this.SetAttribute("ProcessState", AttributeType.SV, Convert.ToInt32(processingState).ToString());
					OnGEMProcessingStateChange();
					// The report is built only after both status variables are updated, so it
					// reports the new values; it goes through the overridden Send and may be
					// dropped or spooled there.
					SECsMessage message = Services.DataCollection.EventReportSend(GEMEvents.ProcessingStateChanged);
					this.Send(message);
				}
			}
		}
		public SpoolingState SpoolingState
		{
			get
			{
				return spoolingState;
			}
		}
		public SpoolingSubState SpoolingSubState
		{
			get
			{
				return spoolingSubState;
			}
		}
		/// <summary>
		/// Created lazily so that Send and QueueMessage can use it even before InitializeSpooling
		/// has loaded the persisted queue.
		/// </summary>
		public Queue SpoolData
		{
			get
			{
				if ( spoolData == null )
				{
					spoolData = Queue.Synchronized(new Queue());
				}
				return spoolData;
			}
		}
		public ArrayList SpoolStreamFunction
		{
			get
			{
				if ( spoolStreamFunction == null )
				{
					spoolStreamFunction = new ArrayList();
				}
				return spoolStreamFunction;
			}
		}
		//current remote or local sub state
		public ControlSubState ControlRemoteSwitch
		{
			get
			{
				return controlSubState;
			}
		}
		/// <summary>
		/// Private setter; only SetControlRemote and SetControlLocal change the sub state, and the
		/// change is kept even while not communicating, so a later online transition uses it.
		/// </summary>
		private ControlSubState ControlSubState
		{
			get
			{
				return controlSubState;
			}
			set
			{
				controlSubState = value;
			}
		}
		#endregion

		#region Timer Handlers
		/// <summary>
		/// Each call re-enters WaitDelay and restarts the one-shot timer. The interval comes from
		/// the EstablishCommunicationsTimeout constant in seconds: "5" gives 5000 ms, and an empty
		/// or missing value falls back to 1 s. A non-numeric value makes Convert.ToInt64 throw.
		/// </summary>
		private void SetCommDelayTimer()
		{
			if ( establishCommunicationsTimer == null )
			{
				establishCommunicationsTimer = new System.Timers.Timer();
				// AutoReset is false, so the timer fires once per arming and timer_Elapsed decides
				// whether to re-arm it.
				establishCommunicationsTimer.AutoReset = false;
				establishCommunicationsTimer.Elapsed += timer_Elapsed;
			}
			SetCommunicationState(CommunicationState.WaitDelay);
			//timeout is configured in seconds
			string strTime = this.GetAttribute("EstablishCommunicationsTimeout", AttributeType.EC);
			if ( strTime == string.Empty || strTime == null )
			{
				strTime = "1";
			}
			establishCommunicationsTimer.Interval = Convert.ToInt64(strTime) *1000;
			establishCommunicationsTimer.Enabled = true;
		}
		/// <summary>
		/// Only disables the timer; the same instance and its Elapsed handler are reused on the
		/// next SetCommDelayTimer call.
		/// </summary>
		private void ClearCommDelayTimer()
		{
			if ( establishCommunicationsTimer != null )
			{
				establishCommunicationsTimer.Enabled = false;
			}
		}
		// timer will elapse due to unreplied S1F13
		private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Runs on a thread-pool thread. If no S1F14 with COMMACK 0 or host S1F13 has set
			// EnabledCommunicating yet, the timer is re-armed and S1F13 is sent again, so retries
			// continue until communication is established or the link drops.
			ClearCommDelayTimer();
			if ( !this.communicationState.Equals(CommunicationState.EnabledCommunicating) )
			{
				if (this.IsConnected)
				{
					this.SetCommDelayTimer();
					// SetCommDelayTimer has just set WaitDelay, so WaitCRA has to be set after it
					// to leave the state waiting for the host's S1F14.
					SetCommunicationState(CommunicationState.WaitCRA);
					this.EstablishCommunication();
				}
				else
				{
					SECsTracer.Verbose("OnCommDelayTimer: Disconnect");
				}
			}
		}

		//timer to update the current time to the clock
		private void SetClockTimer()
		{
			// Created once and then only enabled or disabled, so repeated "Connected"
			// notifications do not add more Elapsed handlers.
			if (clockTimer == null)
			{
				clockTimer = new System.Timers.Timer();
				clockTimer.AutoReset = true;
				clockTimer.Elapsed += clockTimer_Elapsed;
			}

			// System.Timers.Timer intervals are in milliseconds, so the Clock status variable is
			// rewritten about every 2 ms while connected.
			clockTimer.Interval = 2;

			clockTimer.Enabled = true;
		}
		private void ClearClockTimer()
		{
			if ( clockTimer != null )
			{
				clockTimer.Enabled = false;
			}
		}

		private void clockTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// The long form yields 16 characters (four-digit year, then month, day, hour, minute,
			// second, and "00"); the short form yields 12 with a two-digit year. These are the two
			// lengths the S2F31 handler accepts for the matching format.
			StringBuilder dateTime = new StringBuilder();
			if (EquipmentModel.Clock.timeFormat == TimeFormatType.yyyymmddhhmmsscc)
			{
				dateTime.Append(DateTime.Now.ToString("yyyy"));  // four character length: yyyy
				dateTime.Append(DateTime.Now.ToString("MM"));    // MM:  mm
				dateTime.Append(DateTime.Now.ToString("dd"));    // dd:  dd
				dateTime.Append(DateTime.Now.ToString("HH"));    // HH:  hh
				dateTime.Append(DateTime.Now.ToString("mm"));    // mm:  nn
				dateTime.Append(DateTime.Now.ToString("ss"));    // ss:  ss
				// The hundredths field is always written as "00"; only whole seconds are reported.
				dateTime.Append("00");
			}
			else
			{
				dateTime.Append(DateTime.Now.ToString("yy"));    // two character length: yy
				dateTime.Append(DateTime.Now.ToString("MM"));    // MM:  mm
				dateTime.Append(DateTime.Now.ToString("dd"));    // dd:  dd
				dateTime.Append(DateTime.Now.ToString("HH"));    // HH:  hh
				dateTime.Append(DateTime.Now.ToString("mm"));    // mm:  nn
				dateTime.Append(DateTime.Now.ToString("ss"));    // ss:  ss
			}
			this.SetAttribute("Clock", AttributeType.SV, dateTime.ToString());
		}
		#endregion

		#region Initialization methods

		public override void Initialize(string equipmentModelPath )
		{
			// The base call has to come first because it loads EquipmentModel, which the trace
			// manager, the CEID and alarm status lists and the spooling attributes all read.
			base.Initialize(equipmentModelPath);
			this.traceManager.EquipmentModel = this.EquipmentModel;
			InitializeEvents();
			InitializeAlarms();
			// Spooling is loaded last; if the persisted queue still holds messages, the controller
			// starts in an active spooling state.
			InitializeSpooling();
		}
		public override void Initialize(string equipmentModelPath, string baseLogPath)
		{
			base.Initialize(equipmentModelPath, baseLogPath);
			this.traceManager.EquipmentModel = this.EquipmentModel;
			InitializeEvents();
			InitializeAlarms();
			InitializeSpooling();
		}
		public override void ReInitialize()
		{
			// Disconnecting and stopping the S1F13 retry timer before the base reload keeps the
			// timer from firing against a model that is being replaced.
			SetDisable();
			base.ReInitialize();
		}
		public override void ReInitialize(string baseLogPath)
		{
			SetDisable();
			base.ReInitialize(baseLogPath);
		}
		#endregion

		#region Notification Methods
		internal override void OnSECsCommNotification(object sender, SECsManagerEventArgs e)
		{
			// Maps transport notifications onto the communication state. "Connected" starts the
			// S1F13 retry loop and the clock. "PortOpen" never downgrades an established link.
			// "PortClosed" disables everything and stops the clock. "Disconnected" stops the retry
			// loop but leaves the clock running.
			switch (e.EventName)
			{
				case ("Connected"):
					IsConnected = true;
					this.SetCommunicationState(CommunicationState.EnabledNotCommunicating);
					this.SetCommDelayTimer();
					this.SetClockTimer(); //set interval to read the time		
					break;
				case ("PortOpen"):
					// Skipped while already communicating, so a redundant PortOpen does not drop
					// EnabledCommunicating and so cannot start spooling through
					// SetCommunicationState.
					if (this.communicationState != CommunicationState.EnabledCommunicating)
					{
						IsConnected = true;
						SetCommunicationState(CommunicationState.EnabledNotCommunicating);
					}
					break;
				case ("PortClosed"):
					IsConnected = false;
					SetCommunicationState(CommunicationState.Disabled);
					ClearClockTimer();
					return;
				case ("Disconnected"):
					IsConnected = false;
					// A link that was already Disabled stays Disabled. From EnabledCommunicating
					// this transition can start spooling in SetCommunicationState when the
					// equipment is online.
					if (this.communicationState != CommunicationState.Disabled)
					{
						SetCommunicationState(CommunicationState.EnabledNotCommunicating); 
					}
					ClearCommDelayTimer();
					break;

			}
		}
		internal override void OnSECsPrimaryNotification(object sender, SECsManagerEventArgs e)
		{
			try
			{
				// Until S1F13 has been exchanged, only S1F13 is acted on; every other primary is
				// logged and dropped without any reply.
				if (this.CommunicationState != CommunicationState.EnabledCommunicating)
				{
					// only S1F13 is accepted while not communicating
					if (e.EventName == "S1F13")
						ProcessPrimaryMessages(e);
					else
					{
						Write_Message_Discard_Due_To_CommState(e);
					}
				}
				else
				{
					// While offline or attempting online, only S1F13 and S1F17 are served.
					// Anything else is answered with function 0 of the same stream, the SECS abort
					// reply, and logged.
					if ((this.ControlState == ControlState.HostOffline)
						||(this.ControlState == ControlState.AttemptOnline)
						|| (this.ControlState == ControlState.EquipmentOffline))
					{
						switch (e.EventName)
						{
							case ("S1F13"):
								ProcessPrimaryMessages(e);
								break;
							case ("S1F17"):
								ProcessPrimaryMessages(e);
								break;
							default:
								this.SendAbortReply(e.Transaction.Primary.Stream, e.Transaction.Id);
								Write_Message_Discard_Due_To_OnlineStates(e);
								break;
						}
					}
					else if( this.ControlState == ControlState.OnlineLocal)
					{
						// OnlineLocal refuses host control: S2F21, S2F41 and S2F49 get S2F0. S2F15
						// is accepted only when the processing state is Ready, Idle or Pause.
						// Every other message is served as in OnlineRemote.
						switch (e.EventName)
						{
							case ("S2F21"):                                        //remote command is prohibited
								this.SendReply(Services.CustomMessage.CreateMessage(2, 0, false), e.Transaction.Id);
								ActivityTrace(Severity.Warning,
									   "Control State is "+
									   ControlState.ToString()+
									   "! Remote command is prohibited");
								break;
							case ("S2F41"):                                        //host command is prohibited
								this.SendReply(Services.CustomMessage.CreateMessage(2, 0, false), e.Transaction.Id);
								ActivityTrace(Severity.Warning,
									   "Control State is "+
									   ControlState.ToString()+
									   "! Host command is prohibited");
								break;
							case ("S2F49"):                    //Enhance remote command is prohibited
								this.SendReply(Services.CustomMessage.CreateMessage(2, 0, false), e.Transaction.Id);
								ActivityTrace(Severity.Warning,
									"Control State is "+
									ControlState.ToString()+
									"! Enhanced Remote command is prohibited");
								break;
							case ("S2F15"):
								if((this.ProcessingState == ProcessingState.Ready)
									||(this.ProcessingState == ProcessingState.Idle)
									||(this.ProcessingState == ProcessingState.Pause))
									ProcessPrimaryMessages(e);
								else      //else discard
								{
									this.SendReply(
										Services.CustomMessage.CreateMessage(
										2, 0, false), e.Transaction.Id);	
									Write_Message_Discard_Due_To_OnlineStates(e);
									return;
								}
								break;
							default:			    //allowed.
								ProcessPrimaryMessages(e);
								break;
						}
					}
					else
					{
						// Any control state not tested above, which includes OnlineRemote, lets
						// every primary through to the dispatcher.
						ProcessPrimaryMessages(e);
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions from any handler are logged here and not rethrown, so a handler that
				// throws before replying leaves the transaction without a reply from this class.
				SECsTracer.Error("Error in Primary Event Handler: " + e.EventName);
				SECsTracer.Error(ex.Message);
			}
		}
		internal override void OnSECsSecondaryNotification(object sender, SECsManagerEventArgs e)
		{
			ProcessSecondaryMessages(e);
		}
		#endregion

		#region Init

		private void InitializeEvents()
		{
			this.SetAllCEIDStatus();
		}

		private void InitializeAlarms()
		{
			this.SetAllAlarmsStatus();
		}
		private void InitializeSpooling()
		{
			// Restores the S2F43 filter and the queued messages saved by
			// ProcessResetSpoolingRequest, QueueMessage, TransmitSpoolingData and PurgeSpooling.
			this.spoolStreamFunction = this.listSerializer.Deserialize(SpoolSFPersistFile);
			this.spoolData = this.queueSerializer.Deserialize(SpoolDataPersistFile);
			
			//init datas
			this.SetAttribute(GEMVariables.SpoolCountActual, AttributeType.SV, this.SpoolData.Count.ToString());
			this.SetAttribute(GEMVariables.SpoolCountTotal, AttributeType.SV, this.SpoolData.Count.ToString());

			// A non-empty persisted queue resumes as Active with SpoolUnloadNoOutput, so the
			// leftover messages wait for the host's S6F23 to transmit or purge them.
			if ( this.spoolData.Count == 0 )
			{
				SetSpoolingState(SpoolingState.Inactive);
				SetSpoolingSubState(SpoolingSubState.SpoolLoadNotFull);
			}
			else
			{
				SetSpoolingState(SpoolingState.Active);
				SetSpoolingSubState(SpoolingSubState.SpoolUnloadNoOutput);
			}
			// Raised unconditionally because the state setters raise it only on an actual change,
			// and a fresh load may match the default values.
			OnGEMSpoolingStateChange();
		}
		#endregion

		#region Public Methods

		#region General GEM interface
		/// <summary>
		/// To make GEM communications available
		/// </summary>
		public void SetEnable()
		{
			this.Connect();
		}
		/// <summary>
		/// To make GEM communications unavailable
		/// </summary>
		public void SetDisable()
		{
			//properly stop timer as well
			this.Disconnect();
			// Stopping the retry timer after the disconnect keeps a pending Elapsed callback from
			// re-arming it and resending S1F13.
			ClearCommDelayTimer();
		}
		/// <summary>
		/// If communications are Enabled, SetRemote sets the control state to ONLINE and REMOTE
		/// and reports the change to the host
		/// </summary>
		public void SetRemote()
		{
			// Runs on its own thread so the caller is not blocked by the report send; the call
			// returns before the control state changes.
			Thread thread=new Thread(new ThreadStart(this.SetControlRemote));
			thread.Start();
			
		}
		private void SetControlRemote()
		{
			// The sub state is recorded even when not communicating. The control state and the
			// report change only while communicating, and then the state becomes OnlineRemote
			// whatever it was before.
			this.ControlSubState = ControlSubState.Remote;
			if ( communicationState.Equals(CommunicationState.EnabledCommunicating))
			{
				SetControlState(ControlState.OnlineRemote);
				// SetControlState sends no report for a move to OnlineRemote from OnlineLocal, so
				// the ControlStateRemote report is sent here.
				SECsMessage eventMessage = Services.DataCollection.EventReportSend(GEMEvents.ControlStateRemote);
				this.Send(eventMessage);
			}
		}
		/// <summary>
		/// If communications are Enabled, SetLocal sets  the  control state to EQUIPMENT  ONLINE and  LOCAL
		/// </summary>
		public void SetLocal()
		{
			Thread thread = new Thread(new ThreadStart(this.SetControlLocal));
			thread.Start();
		}
		private void SetControlLocal()
		{
			// Mirror of SetControlRemote: the sub state is always recorded, and the state becomes
			// OnlineLocal with a ControlStateLocal report only while communicating.
			this.ControlSubState = ControlSubState.Local;
			if ( communicationState.Equals(CommunicationState.EnabledCommunicating))
			{
				SetControlState(ControlState.OnlineLocal);
				SECsMessage eventMessage = Services.DataCollection.EventReportSend(GEMEvents.ControlStateLocal);
				this.Send(eventMessage);
			}
		}

        ///////////////////////////////////////////////////////////////////////////
        //SetOnline
        //  Description:
        //      If the host answers the are-you-there request this method sets the
        //      control state to On-Line, otherwise it sets the control
        //      state to Host-Offline.
        ///////////////////////////////////////////////////////////////////////////
		public void SetOnline()
		{
			// Runs on its own thread because ProcessSetOnline blocks in SendAndWait for the host's
			// S1F2.
			Thread thread = new Thread(new ThreadStart(this.ProcessSetOnline));
			thread.Start();
		}
		private void ProcessSetOnline()
		{
			// A second request while one is already in AttemptOnline is ignored, so only one S1F1
			// is outstanding at a time.
			if (!controlState.Equals(ControlState.AttemptOnline))
			{
                SECsMessage request = Services.EquipmentStatus.AreYouThere();

				this.SetControlState(ControlState.AttemptOnline);
				// Stream 1 is never spooled by SendAndWait, so this waits for a real reply with
				// the default wait of 10. A null result means nothing came back in time.
				SECsMessage startOnline = this.SendAndWait(request);
				if (startOnline != null)
				{
					// Any reply other than S1F2 counts as a refusal and leads to HostOffline; an
					// S1F2 picks OnlineLocal or OnlineRemote from the recorded sub state, and
					// SetControlState then sends the matching report because the previous state is
					// AttemptOnline.
					if ((startOnline.Stream != 1) || (startOnline.Function != 2))
						this.SetControlState(ControlState.HostOffline);
					else if (this.ControlSubState == ControlSubState.Local)
						SetControlState(ControlState.OnlineLocal);
					else
						SetControlState(ControlState.OnlineRemote);
				}
				else 
				{
					ActivityTrace(Severity.Error, "Unable to go Online. Communication is disabled!");
					if ( this.controlState != ControlState.EquipmentOffline )
					{
						SetControlState(ControlState.EquipmentOffline);
					}
				}
			}
		}

        ///////////////////////////////////////////////////////////////////////////
        //SetOffline
        //  Description:
        //      This method sets the control state to EQUIPMENT-OFFLINE unless
        //      an online attempt is in progress.
        ///////////////////////////////////////////////////////////////////////////
		public void SetOffline()
		{
			Thread thread = new Thread(new ThreadStart(this.ProcessSetOffline));
			thread.Start();
		}
		private void ProcessSetOffline()
		{
			// Ignored while an online attempt is running. Otherwise the state becomes
			// EquipmentOffline, and SetControlState sends the EquipmentOffline report only if the
			// previous state was online or HostOffline.
			if (!controlState.Equals(ControlState.AttemptOnline))
			{
                SECsMessage request = Services.EquipmentStatus.AreYouThere();
                this.SetControlState(ControlState.EquipmentOffline);
			}
		}
		public void SetProcessProgramPath(string path)
		{
			// An invalid path throws ProcessProgramPathNotSetException and leaves the previous
			// path in place.
			if ( !Directory.Exists(path) )
			{
				throw new ProcessProgramPathNotSetException();
			}
			processProgramPath = path;
		}
		public void SaveProcessProgramToDisk(string filename, byte[] body) 
		{
			if (!string.IsNullOrEmpty(processProgramPath))
			{
				try
				{
					// lock(this) is the same lock used by the synchronized event accessors and by
					// SetAlarm and ClearAlarm, so a save also blocks those while the file is
					// written.
					lock (this)//prevent multiple process program downloading at same time
					{
						ActivityTrace(Severity.Info, "Saving Binary process program: "+filename+" to: "+processProgramPath);
						filename = Path.Combine(processProgramPath, filename);
						// FileMode.Create replaces an existing file of the same name. Any I/O
						// error is logged and rethrown to the caller.
						using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
						{
							BinaryWriter bw = new BinaryWriter(fs);
							bw.Write(body);
							bw.Close();
							fs.Close();
						}
						ActivityTrace(Severity.Info, "Process program: "+filename+" has been saved to disks");
					}
				}
				catch ( Exception ex)
				{
					SECsTracer.Error("Error in SaveProcessProgramToDisk: " + ex.Message);
					throw;
				}
				return;
			}
			// Reached only when no folder has been set; the successful path returns above.
			throw new ProcessProgramPathNotSetException();
		}
		public void SaveProcessProgramToDisk(string filename, string body) 
		{
			if ( !string.IsNullOrEmpty(processProgramPath) )
			{
				ActivityTrace(Severity.Info, "Saving Ascii process program: "+filename+" to: "+processProgramPath);
				string fqFilename = Path.Combine(processProgramPath, filename);
				// File.CreateText overwrites an existing file and writes UTF-8 text. Unlike the
				// byte overload there is no lock and no logging of errors, which reach the caller
				// directly.
				using (StreamWriter sw = System.IO.File.CreateText(fqFilename))
				{
					sw.Write(body);
					sw.Close();
				}
				ActivityTrace(Severity.Info, "Process program: "+filename+" has been saved to disks");
			}
			else
			{
				throw new ProcessProgramPathNotSetException();
			}
		}
		public void SetCurrentSelectedProgram(string selectedProgramName)
		{
			currentSelectedProgram = selectedProgramName;
			// Also published as the PPExecName status variable, so event reports that include it
			// see the new program name.
			this.SetAttribute("PPExecName",AttributeType.SV, currentSelectedProgram);
		}

        ///////////////////////////////////////////////////////////////////////////
        //SetAlarm
        //  Description:
        //      Adds the alarm to the set alarms collection and sends a report
        //      via message S5F1 followed by the alarm set event.
        ///////////////////////////////////////////////////////////////////////////
		public virtual void SetAlarm(string logicalName)
		{
			// The order matters. The alarm is recorded and the AlarmsSet and AlarmID variables are
			// updated first, then S5F1 is sent, then the alarm's set event, so a report linked to
			// that event carries the current AlarmID. Setting an alarm that is already set only
			// logs a warning.
			lock (this)
			{
				ALID alarmInfo = Services.AlarmReporting.GetAlarmByLogicalName(logicalName);
				if (null != alarmInfo)
				{
					if (alarmInfo.enabled)
					{
						// The id's string form is the key, so ClearAlarm, IsAlarmSet and
						// UpdateSetAlarms must use the same form to find it.
						if (!alarmsSetCollection.ContainsKey(alarmInfo.id.ToString()))
						{
							alarmsSetCollection.Add(alarmInfo.id.ToString(), alarmInfo.logicalName);
							UpdateSetAlarms();
							this.SetAttribute(GEMVariables.AlarmID, AttributeType.DV, alarmInfo.id.ToString());
							ActivityTrace(Severity.Info, "Alarm Set: "+logicalName);
							SECsMessage message = Services.AlarmReporting.AlarmReportSend(alarmInfo, true);
							message.Descriptor = "Alarm Set: "+logicalName;
							this.Send(message);
							ActivityTrace(Severity.Info, "Sending Alarm Set Event: "+alarmInfo.eventSet);
							SECsMessage eventMessage = Services.DataCollection.EventReportSend(alarmInfo.eventSet);
							this.Send(eventMessage);
						}
						else
						{
							ActivityTrace(Severity.Warning, "Alarm: "+logicalName+" already set.");
						}
					}
					else
					{
						ActivityTrace(Severity.Warning, "Alarm: "+logicalName+" is not enabled.");
					}
				}
				else
				{
					ActivityTrace(Severity.Error, "Alarm: "+logicalName+" is not defined in the tool model. Alarm notification will not be sent");
				}
			}
		}


        ///////////////////////////////////////////////////////////////////////////
        //ClearAlarm
        //  Description:
        //      Removes the alarm from the set alarms collection and sends a report
        //      via message S5F1 followed by the alarm clear event.
        ///////////////////////////////////////////////////////////////////////////
		public void ClearAlarm(string logicalName)
		{
			ALID alarmInfo = Services.AlarmReporting.GetAlarmByLogicalName(logicalName);
			if (null == alarmInfo)
			{
				ActivityTrace(Severity.Error, "Alarm: "+logicalName+" is not defined in the tool model. Alarm notification will not be sent");
			}
			else
			{
				// The lock covers only the following if/else; the lookup by logical name above
				// runs outside it.
				lock (this)
				if (alarmsSetCollection.ContainsKey(alarmInfo.id.ToString()))
				{
					alarmsSetCollection.Remove(alarmInfo.id.ToString());
					UpdateSetAlarms();
					// AlarmID is written before the clear report and event, so a report linked to
					// the clear event names the alarm that was just cleared.
					this.SetAttribute(GEMVariables.AlarmID, AttributeType.DV, alarmInfo.id.ToString());
					ActivityTrace(Severity.Info, "Alarm Clear: "+logicalName);
					SECsMessage message = Services.AlarmReporting.AlarmReportSend(alarmInfo, false);
					this.Send(message);
					CEID ceid = Services.DataCollection.GetCeIdById(alarmInfo.eventClear);
					ActivityTrace(Severity.Info, "Sending Alarm Clear Event: "+ceid.logicalName);
					SECsMessage eventMessage = Services.DataCollection.EventReportSend(alarmInfo.eventClear);
					this.Send(eventMessage);
				}
				else
					ActivityTrace(Severity.Warning, "Alarm: "+logicalName+" is not set. Alarm notification will not be sent");
			}
		}
		public void SendCollectionEvent(string logicalName)
		{
			// Goes through the overridden Send, so the report is dropped if its CEID is disabled
			// and queued while spooling is not Inactive.
			SECsMessage message = Services.DataCollection.EventReportSend(logicalName);
			this.Send(message);
		}
		public bool IsAlarmSet(string logicalName)
		{
			ALID alarmInfo = Services.AlarmReporting.GetAlarmByLogicalName(logicalName);
			// An unknown logical name yields false rather than an exception.
			return ((alarmInfo!=null) && (alarmsSetCollection.ContainsKey(alarmInfo.id.ToString())));
		}
		public ArrayList GetAllSetAlarms()
		{
			ArrayList alarms = new ArrayList();
			// Returns logical names in Hashtable order, which is unspecified and not the order in
			// which the alarms were set.
			foreach (object value in alarmsSetCollection.Values)
			{
				string alarmLogicalName = value.ToString();
				alarms.Add(alarmLogicalName);
			}
			return alarms;
		}
        ///////////////////////////////////////////////////////////////////////////
        //UnrecognizedFunction
        //  Description:
        //		Reports an unrecognized function to the host.
        ///////////////////////////////////////////////////////////////////////////
		public void UnrecognizedFunction(byte[] header)
		{
			// Both this method and UnrecognizedStream pass stream 9 and the function number to
			// ProcessStream9Error, with the header of the offending message.
			ProcessStream9Error(9, 5, header);
		}

        ///////////////////////////////////////////////////////////////////////////
        //UnrecognizedStream
        //  Description:
        //		Reports an unrecognized stream to the host.
        ///////////////////////////////////////////////////////////////////////////
		public void UnrecognizedStream(byte[] header)
		{
			ProcessStream9Error(9, 3, header);
		}
        ///////////////////////////////////////////////////////////////////////////
        //SetAttribute
        //  Description:
        //		Sets an attribute determined by name and type to the supplied value.
        //		A changed equipment constant raises the EquipmentConstantChanged event.
        // Inputs:
        //		name - The logical name of the variable.
        //		type - The type of the variable.
        //		value - the value of the variable.
        ///////////////////////////////////////////////////////////////////////////
		public void SetAttribute(string name, AttributeType type, string value)
		{
			// Equipment constants are handled here; all other types go straight to the base class.
			// An EC name absent from the model is ignored. When the value differs, ECChangedId is
			// written through base.SetAttribute and the EquipmentConstantChanged report is sent
			// before the new value is stored, and the model is persisted even if the value was
			// unchanged.
			if (type == AttributeType.EC)
			{
				ECIDCollection ecids = this.EquipmentModel.EquipmentConstants.ECIDCollection;
				if (ecids != null)
				{
					VariableType v = ecids[name];
					if ( v != null)
					{
						if (v.value != value)
						{
							string ecidString = v.id.ToString();
							// base.SetAttribute is used for the data variable so that the DV write
							// does not re-enter this override.
							base.SetAttribute(GEMVariables.ECChangedId, AttributeType.DV, ecidString);
							SECsMessage eventMessage = Services.DataCollection.EventReportSend(GEMEvents.EquipmentConstantChanged);
							this.Send(eventMessage);
						}
						v.value = value;
						PersistEquipmentModel();
					}
				}
			}
			else
				base.SetAttribute(name, type, value);
		}
        ///////////////////////////////////////////////////////////////////////////
        //ActivateEventReport
        //  Description:
        //		Enables or Disables all events.
        ///////////////////////////////////////////////////////////////////////////
		public void ActivateEventReport(bool enabled)
		{
			// Sets every CEID to the same flag, then SetAllCEIDStatus rebuilds the EventsEnabled
			// status variable and persists the model.
			for (int i=0; i < this.EquipmentModel.DataCollections.CEIDs.CEIDCollection.Count;i++)
			{
				CEID ceid = this.EquipmentModel.DataCollections.CEIDs[i];
				ceid.enabled = enabled;
				ActivityTrace(Severity.Info, "Event: "+ceid.logicalName +" is enabled");
			}
			SetAllCEIDStatus();
		}

        ///////////////////////////////////////////////////////////////////////////
        //ActivateEventReport
        //  Description:
        //		Enables or Disables a specific CEID.
        //  Inputs:
        //		logicalName - The logical name of the CEID to be modified.
        ///////////////////////////////////////////////////////////////////////////
		public void ActivateEventReport(string logicalName, bool enabled)
		{
			// An unknown name throws EventNotDefinedException instead of logging, unlike SetAlarm
			// and ClearAlarm.
			CEID ceid = Services.DataCollection.GetCeIdObjectByLogicalName(logicalName);
			if (null != ceid)
			{
				ceid.enabled = enabled;
				if (enabled)
				{
					ActivityTrace(Severity.Info, "Event: "+logicalName+" is enabled");
				}
				else
				{
					ActivityTrace(Severity.Info, "Event: "+logicalName+" is disabled");
				}
				SetAllCEIDStatus();
			}
			else
				throw new EventNotDefinedException("Event: "+logicalName+" is not defined in the tool model.");
		}
        ///////////////////////////////////////////////////////////////////////////
        //GetAllEnabledEvents
        //  Description:
        //		Returns an ArrayList of all enabled event logicalNames.
        ///////////////////////////////////////////////////////////////////////////
		public ArrayList GetAllEnabledEvents()
		{
			ArrayList events = new ArrayList();
			// Names are returned in tool model order.
			for (int i=0; i < this.EquipmentModel.DataCollections.CEIDs.CEIDCollection.Count;i++)
			{
				CEID ceid = this.EquipmentModel.DataCollections.CEIDs[i];
				if (ceid.enabled)
				{
					events.Add(ceid.logicalName);
				}
			}
			return events;
		}

        ///////////////////////////////////////////////////////////////////////////
        //ActivateAlarmReport
        //  Description:
        //		Enables or Disables all Alarms.
        ///////////////////////////////////////////////////////////////////////////
		public void ActivateAlarmReport(bool enabled)
		{
			// Sets every alarm to the same flag; SetAllAlarmsStatus then republishes AlarmsEnabled
			// and persists the model.
			for (int i=0; i < this.EquipmentModel.Alarms.ALIDCollection.Count;i++)
			{
				ALID alarm = this.EquipmentModel.Alarms[i];
				alarm.enabled = enabled;
			}
			SetAllAlarmsStatus();
		}

        ///////////////////////////////////////////////////////////////////////////
        //ActivateAlarmReport
        //  Description:
        //		Enables or Disables a specific Alarm.
        //  Inputs:
        //		logicalName - The alarm to be modified.
        ///////////////////////////////////////////////////////////////////////////
		public void ActivateAlarmReport(string logicalName, bool enabled)
		{
			// An unknown name throws AlarmNotDefinedException.
			ALID alarm = Services.AlarmReporting.GetAlarmByLogicalName(logicalName);
			if (null != alarm)
			{
				alarm.enabled = enabled;
				if (enabled)
				{
					ActivityTrace(Severity.Info, "Alarm: "+logicalName+" is enabled");
				}
				else
				{
					ActivityTrace(Severity.Info, "Alarm: "+logicalName+" is disabled");
				}
				SetAllAlarmsStatus();
			}
			else
				throw new AlarmNotDefinedException("Alarm: "+logicalName+" is not defined in the tool model.");
		}
        ///////////////////////////////////////////////////////////////////////////
        //GetAllEnabledAlarms
        //  Description:
        //		Returns an ArrayList of all enabled Alarm logicalNames.
        ///////////////////////////////////////////////////////////////////////////
		public ArrayList GetAllEnabledAlarms()
		{
			ArrayList alarms = new ArrayList();
			for (int i=0; i < this.EquipmentModel.Alarms.ALIDCollection.Count;i++)
			{
				ALID alarm = this.EquipmentModel.Alarms[i];
				if (alarm.enabled)
				{
					alarms.Add(alarm.logicalName);
				}
			}
			return alarms;
		}

		#region Wafer Mapping
        ///////////////////////////////////////////////////////////////////////////
        //WaferMapDownloadRequest
        //  Description:
        //		This function is called by the application to request a map from the Host
        ///////////////////////////////////////////////////////////////////////////
		public bool WaferMapDownloadRequest(S12WaferMap wafermap)
		{
			// Starts the download exchange: S12F3 goes out here, MapSetupDataAck handles the S12F4
			// reply and sends S12F15, and MapDataType2Download handles the S12F16 reply. The map
			// is stored before the format check, so even a rejected request replaces the pending
			// one.
			downloadWaferMap = wafermap;
			SECsFormat binCodeFormat = (SECsFormat)this.EquipmentModel.SecsItemFormats.nulbc_binlt_bcequ;
			// Bin codes (BCEQU, NULBC and BINLT) are handled as U1 or ASCII only; any other
			// configured format throws WaferMappingException to the caller before anything is
			// sent.
			if ((binCodeFormat != SECsFormat.U1) && (binCodeFormat != SECsFormat.Ascii))
			{
				throw new WaferMappingException("Only U1 or Ascii format is supported for BCEQU, NULBC and BINLT");
			}
			SECsMessage message = Services.WaferMapping.MapSetupDataRequest(wafermap);
			ActivityTrace(Severity.Info, "Sending S12F3 Map Set-up data Request");
			this.Send(message);
			// Returns true as soon as S12F3 has been handed to Send; the host's answer arrives
			// later as a secondary notification.
			return true;
		}

        ///////////////////////////////////////////////////////////////////////////
        //WaferMapUpload
        //  Description:
        //		This function is called by the application to upload a map to the Host asynchronously.
        ///////////////////////////////////////////////////////////////////////////
		public void WaferMapUpload(S12WaferMap wafermap)
		{
			// Starts the upload exchange S12F1, S12F2, S12F5, S12F6, S12F9, S12F10, which
			// S12F2Request, MapTransmitGrant and MapDataType2Ack continue. Unlike the download
			// request, errors here are only logged and never reach the caller.
			try
			{
				uploadWaferMap = wafermap;
				SECsFormat binCodeFormat = (SECsFormat)this.EquipmentModel.SecsItemFormats.nulbc_binlt_bcequ;
				if ((binCodeFormat != SECsFormat.U1) && (binCodeFormat != SECsFormat.Ascii))
				{
					throw new WaferMappingException("Only U1 or Ascii format is supported for BCEQU, NULBC and BINLT");
				}
				SECsMessage message = Services.WaferMapping.MapSetupDataSend(uploadWaferMap);
				ActivityTrace(Severity.Info, "Sending S12F1 Map Set-up data send");
				this.Send(message);
			}
			catch (Exception ex)
			{
				ActivityTrace(Severity.Error, ex.Message);
			}
		}
        ///////////////////////////////////////////////////////////////////////////
        //MapSetupDataAck
        // Description:
        //		called by S12F4
        ///////////////////////////////////////////////////////////////////////////
		private void MapSetupDataAck(SECsManagerEventArgs secsManagerEventArgs)
		{
			// Reads the map saved by WaferMapDownloadRequest. The S12F4 list is read by position:
			// 0 MID, 1 IDTYP, 2 FNLOC, 3 ORLOC, 4 RPSEL, 5 REFP list, 6 DUTMS, 7 XDIES, 8 YDIES, 9
			// ROWCT, 10 COLCT, 11 PRDCT, 12 BCEQU, 13 NULBC, 14 MLCL.
			S12WaferMap wafermap = downloadWaferMap;
			SECsFormat binCodeFormat = (SECsFormat)this.EquipmentModel.SecsItemFormats.nulbc_binlt_bcequ;
			SECsMessage secondary = secsManagerEventArgs.Transaction.Secondary;
			// A null secondary means the S12F3 transaction got no reply. No event is fired then,
			// so the application hears nothing.
			if (secondary == null)
			{
				ActivityTrace(Severity.Error, "Transaction timeout. No reply for S12F3");
				return;
			}
			ActivityTrace(Severity.Info, "Received S12F4 Map setup data reply from Host");
			// An empty list is the host's way of saying it has no map for this MID; the
			// application is told through MapSetupDataReply.
			if (secondary.DataItem[0].Count == 0)
			{
				string str = "MID: "+wafermap.MID+" could not be found by Host";
				ActivityTrace(Severity.Error, str);
				FireSecondaryEvent(SecondaryEventType.MapSetupDataReply, secsManagerEventArgs.Transaction);
			}
			else
			{
				//validate MID
				if (wafermap.MID != secondary.DataItem[0][0].ToString())
				{
					InvalidSecsStructure(12, 4, secondary.Header);
					string errorText = "Inconsistent MID replied by Host";
					ActivityTrace(Severity.Error, errorText);
					FireSecondaryEvent(SecondaryEventType.MapSetupDataReply, secsManagerEventArgs.Transaction);
					throw new WaferMappingException(errorText); 
				}
				//validate FNLOC
				if (secondary.DataItem[0][2].Format != (SECsFormat)this.EquipmentModel.SecsItemFormats.fnloc)
				{
					InvalidSecsStructure(12, 4, secondary.Header);
					ActivityTrace(Severity.Error, "FNLOC format sent by Host is not consistent with the one configured in Tool Model");
					FireSecondaryEvent(SecondaryEventType.MapSetupDataReply, secsManagerEventArgs.Transaction);
					return;
				}
				//validate ORLOC
				if (secondary.DataItem[0][3].Format != (SECsFormat)this.EquipmentModel.SecsItemFormats.orloc)
				{
					InvalidSecsStructure(12, 4, secondary.Header);
					ActivityTrace(Severity.Error, "ORLOC format sent by Host is not consistent with the one configured in Tool Model");
					FireSecondaryEvent(SecondaryEventType.MapSetupDataReply, secsManagerEventArgs.Transaction);
					return;
				}
				//validate RPSEL
				if (secondary.DataItem[0][4].Format != (SECsFormat)this.EquipmentModel.SecsItemFormats.rpsel)
				{
					InvalidSecsStructure(12, 4, secondary.Header);
					ActivityTrace(Severity.Error, "RPSEL format sent by Host is not consistent with the one configured in Tool Model");
					FireSecondaryEvent(SecondaryEventType.MapSetupDataReply, secsManagerEventArgs.Transaction);
					return;
				}
				//validate DUTMS
				if (secondary.DataItem[0][6].Format != (SECsFormat)this.EquipmentModel.SecsItemFormats.dutms)
				{
					InvalidSecsStructure(12, 4, secondary.Header);
					ActivityTrace(Severity.Error, "DUTMS format sent by Host is not consistent with the one configured in Tool Model");
					FireSecondaryEvent(SecondaryEventType.MapSetupDataReply, secsManagerEventArgs.Transaction);
					return;
				}
				//validate XDIES
				if (secondary.DataItem[0][7].Format != (SECsFormat)this.EquipmentModel.SecsItemFormats.xdies)
				{
					InvalidSecsStructure(12, 4, secondary.Header);
					ActivityTrace(Severity.Error, "XDIES format sent by Host is not consistent with the one configured in Tool Model");
					FireSecondaryEvent(SecondaryEventType.MapSetupDataReply, secsManagerEventArgs.Transaction);
					return;
				}
				//validate YDIES
				if (secondary.DataItem[0][8].Format != (SECsFormat)this.EquipmentModel.SecsItemFormats.ydies)
				{
					InvalidSecsStructure(12, 4, secondary.Header);
					ActivityTrace(Severity.Error, "YDIES format sent by Host is not consistent with the one configured in Tool Model");
					FireSecondaryEvent(SecondaryEventType.MapSetupDataReply, secsManagerEventArgs.Transaction);
					return;
				}
				//validate ROWCT
				if (secondary.DataItem[0][9].Format != (SECsFormat)this.EquipmentModel.SecsItemFormats.rowct)
				{
					InvalidSecsStructure(12, 4, secondary.Header);
					ActivityTrace(Severity.Error, "ROWCT format sent by Host is not consistent with the one configured in Tool Model");
					FireSecondaryEvent(SecondaryEventType.MapSetupDataReply, secsManagerEventArgs.Transaction);
					return;
				}
				//validate COLCT
				if (secondary.DataItem[0][10].Format != (SECsFormat)this.EquipmentModel.SecsItemFormats.colct)
				{
					InvalidSecsStructure(12, 4, secondary.Header);
					ActivityTrace(Severity.Error, "COLCT format sent by Host is not consistent with the one configured in Tool Model");
					FireSecondaryEvent(SecondaryEventType.MapSetupDataReply, secsManagerEventArgs.Transaction);
					return;
				}
				//validate PRDCT
				if (secondary.DataItem[0][11].Format != (SECsFormat)this.EquipmentModel.SecsItemFormats.prdct)
				{
					InvalidSecsStructure(12, 4, secondary.Header);
					ActivityTrace(Severity.Error, "PRDCT format sent by Host is not consistent with the one configured in Tool Model");
					FireSecondaryEvent(SecondaryEventType.MapSetupDataReply, secsManagerEventArgs.Transaction);
					return;
				}
				//validate BCEQU
				if (secondary.DataItem[0][12].Format != binCodeFormat)
				{
					InvalidSecsStructure(12, 4, secondary.Header);
					ActivityTrace(Severity.Error, "BCEQU format sent by Host is not consistent with the one configured in Tool Model");
					FireSecondaryEvent(SecondaryEventType.MapSetupDataReply, secsManagerEventArgs.Transaction);
					return;
				}
				//validate NULBC
				if (secondary.DataItem[0][13].Format != binCodeFormat)
				{
					InvalidSecsStructure(12, 4, secondary.Header);
					ActivityTrace(Severity.Error, "NULBC format sent by Host is not consistent with the one configured in Tool Model");
					FireSecondaryEvent(SecondaryEventType.MapSetupDataReply, secsManagerEventArgs.Transaction);
					return;
				}
				//validate MLCL
				if (secondary.DataItem[0][14].Format != (SECsFormat)this.EquipmentModel.SecsItemFormats.mlcl)
				{
					InvalidSecsStructure(12, 4, secondary.Header);
					ActivityTrace(Severity.Error, "MLCL format sent by Host is not consistent with the one configured in Tool Model");
					FireSecondaryEvent(SecondaryEventType.MapSetupDataReply, secsManagerEventArgs.Transaction);
					return;
				}
				// The row and column counts fix the size of the map created below;
				// MapDataType2Download later requires BINLT to hold exactly rows times columns
				// values.
				int rowCount = secondary.DataItem[0][9].ToInt();
				int columnCount = secondary.DataItem[0][10].ToInt();
				S12WaferMap wafer = Services.WaferMapping.CreateS12WaferMap(wafermap.MID, rowCount, columnCount);
				wafer.IDTYP = (WaferMapIDTYP)secondary.DataItem[0][1].ToInt();
				// Optional items are applied only when their text differs from SECsNull, so empty
				// items keep the defaults of the map created by CreateS12WaferMap.
				if (secondary.DataItem[0][2].Value.ToString() != SECsNull)
				{
					wafer.FNLOC = (WaferMapFNLOC)secondary.DataItem[0][2].ToInt();
				}
				if (secondary.DataItem[0][3].Value.ToString() != SECsNull)
				{
					wafer.ORLOC = (WaferMapORLOC)secondary.DataItem[0][3].ToInt();
				}
				if (secondary.DataItem[0][4].Value.ToString() != SECsNull)
				{
					wafer.RPSEL = secondary.DataItem[0][4].ToInt();
				}
				// Each reference point is a pair read as x then y: I2 items are read as Int16 and
				// any other format as int.
				if(secondary.DataItem[0][5].Count > 0)
				{
					for(int i=0;i<secondary.DataItem[0][5].Count;i++)
					{
						if(secondary.DataItem[0][5][i].Format == SECsFormat.I2)
						{
							short[] arr = secondary.DataItem[0][5][i].ToArrayInt16();
							wafer.REFPCollection.Add(arr[0], arr[1]);
						}
						else
						{
							int[] arr = secondary.DataItem[0][5][i].ToArrayInt();
							wafer.REFPCollection.Add(arr[0], arr[1]);
						}
					}
				}
				if (secondary.DataItem[0][6].Value.ToString() != SECsNull)
				{
					wafer.DUTMS = secondary.DataItem[0][6].ToString();
				}
				if(secondary.DataItem[0][7].Value.ToString() != SECsNull)
				{
					wafer.XDIES = secondary.DataItem[0][7].ToInt();
				}
				if(secondary.DataItem[0][8].Value.ToString() != SECsNull)
				{
					wafer.YDIES = secondary.DataItem[0][8].ToInt();
				}
				wafer.ROWCT = rowCount;
				wafer.COLCT = columnCount;
				wafer.PRDCT = secondary.DataItem[0][11].ToInt();
				string BCEQU = null;
				// ASCII bin codes are taken as text. A numeric array is turned into its decimal
				// digits joined without separators, so U1 values 1 and 2 become "12".
				if(secondary.DataItem[0][12].Format == SECsFormat.Ascii)
				{
					BCEQU = secondary.DataItem[0][12].ToString();
				}
				else if(secondary.DataItem[0][12].IsArray)
				{
					uint[] ids = secondary.DataItem[0][12].ToArrayUInt();
					StringBuilder sb = new StringBuilder();
					foreach(uint id in ids)
					{
						sb.Append(id.ToString());
					}
					BCEQU = sb.ToString();
				}
				else
				{
					BCEQU = secondary.DataItem[0][12].ToString();
				}
				string NULBC = null;
				if (secondary.DataItem[0][13].Format == SECsFormat.Ascii)
				{
					NULBC = secondary.DataItem[0][13].ToString();
				}
				else if (secondary.DataItem[0][13].IsArray)
				{
					uint[] ids = secondary.DataItem[0][13].ToArrayUInt();
					StringBuilder sb = new StringBuilder();
					foreach(uint id in ids)
					{
						sb.Append(id.ToString());
					}
					NULBC = sb.ToString();
				}
				else
				{
					NULBC = secondary.DataItem[0][13].ToString();
				}
				wafer.BCEQU = BCEQU;
				wafer.NULBC = NULBC;
				wafer.MLCL = secondary.DataItem[0][14].ToByte();
				// The fully built map is attached as the S12F15 message's value, and
				// MapDataType2Download reads it back from the transaction's primary when S12F16
				// arrives.
				SECsMessage message = Services.WaferMapping.MapDataRequestType2(wafer.MID, wafer.IDTYP);
				message.DataItem.Value = wafer;
				ActivityTrace(Severity.Info, "Sending S12F15 Map Data Request Type 2");
				this.Send(message);
			}
		}
        ///////////////////////////////////////////////////////////////////////////
        //S12F2Request
        // Description:
        //		called by S12F2
        ///////////////////////////////////////////////////////////////////////////
		private void S12F2Request(SECsManagerEventArgs secsManagerEventArgs)
		{
			SECsMessage secondary = secsManagerEventArgs.Transaction.Secondary;
			if (secondary == null)
			{
				ActivityTrace(Severity.Error, "Transaction timeout. No reply for S12F1");
				return;
			}
			// SDACK 0 means the host accepted the setup data. Any other value fires
			// MapSetupDataAck to the application and throws, which ProcessSecondaryMessages logs.
			int result = secondary.DataItem[0].ToInt();
			if (result != 0)
			{
				string errorText = "Received S12F2 Map Set-up data acknowledge: " + result.ToString() + ". Transaction aborted";
				ActivityTrace(Severity.Error, errorText);
				FireSecondaryEvent(SecondaryEventType.MapSetupDataAck, secsManagerEventArgs.Transaction);
				throw new WaferMappingException(errorText);
			}
			ActivityTrace(Severity.Info, "Received S12F2 Map Set-up data acknowledge: " + result.ToString());
			// Continues the upload with S12F5, built from the map stored by WaferMapUpload.
			SECsMessage message = Services.WaferMapping.MapTransmitInquire(uploadWaferMap);
			ActivityTrace(Severity.Info, "Sending S12F5 Map Transmit Inquire");
			this.Send(message);
		}
        ///////////////////////////////////////////////////////////////////////////
        //MapTransmitGrant
        // Description:
        //		called by S12F6
        ///////////////////////////////////////////////////////////////////////////
		private void MapTransmitGrant(SECsManagerEventArgs secsManagerEventArgs)
		{
			SECsMessage secondary = secsManagerEventArgs.Transaction.Secondary;
			if (secondary == null)
			{
				ActivityTrace(Severity.Error, "Transaction timeout. No reply for S12F5");
				return;
			}
			// GRNT1 0 grants transmission and leads to S12F9. Codes 1 to 6 get a readable reason,
			// other codes show only their number, and any refusal fires MapTransmitGrant and
			// throws.
			int result = secondary.DataItem[0].ToInt();
			if (result != 0)
			{
				string reason = null;
				switch (result)
				{
					case 1:
						reason = "GRNT1=1. Busy, try again";
						break;
					case 2:
						reason = "GRNT1=2. No space";
						break;
					case 3:
						reason = "GRNT1=3. Map too large";
						break;
					case 4:
						reason = "GRNT1=4. Duplicate ID";
						break;
					case 5:
						reason = "GRNT1=5. Material ID not found";
						break;
					case 6:
						reason = "GRNT1=6. Unknown map format";
						break;
					default:
						reason = "GRNT1=" + result.ToString();
						break;
				}
				ActivityTrace(Severity.Error, "Received S12F6 Map Transmit Grant: " + reason + ". Transaction Aborted");
				FireSecondaryEvent(SecondaryEventType.MapTransmitGrant, secsManagerEventArgs.Transaction);
				throw new WaferMappingException(reason);
			}
			ActivityTrace(Severity.Info, "Received S12F6 Map Transmit Grant: " + result.ToString());
			SECsMessage message = Services.WaferMapping.MapDataSendType2(uploadWaferMap);
			ActivityTrace(Severity.Info, "Sending S12F9 Map Data Type 2");
			this.Send(message);
		}
        ///////////////////////////////////////////////////////////////////////////
        //MapDataType2Ack
        // Description:
        //		called by S12F10
        ///////////////////////////////////////////////////////////////////////////
		private void MapDataType2Ack(SECsTransaction secsTransaction)
		{
			// The acknowledge code is given the name MDACK, so application handlers can find it by
			// name in the fired transaction.
			secsTransaction.Secondary.DataItem[0].Name = "MDACK";
			ActivityTrace(Severity.Info, "Received S12F10 Map Data Acknowledge Type 2: " + secsTransaction.Secondary.DataItem[0].ToString());
			FireSecondaryEvent(SecondaryEventType.MapDataType2Ack, secsTransaction);
		}
        ///////////////////////////////////////////////////////////////////////////
        //SetSpoolingState
        // Description:
        //		set the spooling state
        ///////////////////////////////////////////////////////////////////////////
		private void SetSpoolingState(SpoolingState state)
		{
			// Only a real change logs, updates the SpoolState status variable and raises
			// SpoolingStateChanged, so repeated calls with the same state have no effect.
			if (spoolingState != state)
			{
				ActivityTrace(Severity.Info, "Spooling State: " + state.ToString());
				if (state == SpoolingState.Inactive)
				{
					// When spooling turns off, the current SpoolEnabled constant is written to the
					// trace log along with the change.
					string spoolEnabled = GetAttribute(GEMVariables.SpoolEnabled, AttributeType.EC);
					SECsTracer.Info("EC: SpoolEnabled = " + spoolEnabled);
				}
				spoolingState = state;
				SetAttribute(GEMVariables.SpoolState, AttributeType.SV, Convert.ToInt32(spoolingState).ToString());
				OnGEMSpoolingStateChange();
			}
		}
        ///////////////////////////////////////////////////////////////////////////
        //SetSpoolingSubState
        // Description:
        //		set the spooling substate
        ///////////////////////////////////////////////////////////////////////////
		private void SetSpoolingSubState(SpoolingSubState subState)
		{
			// Same rule as SetSpoolingState: nothing happens unless the sub state changes; then
			// SpoolSubstate is updated and SpoolingStateChanged is raised.
			if (spoolingSubState != subState)
			{
				ActivityTrace(Severity.Info, "Spooling Substate: " + subState.ToString());
				spoolingSubState = subState;
				SetAttribute(GEMVariables.SpoolSubstate, AttributeType.SV, Convert.ToInt32(spoolingSubState).ToString());
				OnGEMSpoolingStateChange();
			}
		}
		#endregion
		#endregion

		#region Private/Protected Methods
		#region State Handlers
        ///////////////////////////////////////////////////////////////////////////
        //SetCommunicationState
        // Description:
        //		This function  sets the communication state of the equipment
        ///////////////////////////////////////////////////////////////////////////
		private void SetCommunicationState(CommunicationState newCommState)
		{
			CommunicationState commStatePrevious = communicationState;
			// Convert.ToBoolean accepts only "True" or "False" in any case and returns false for
			// null. Other text such as "1" throws and is caught, so spooling counts as off.
			string strSpoolEnabled = GetAttribute(GEMVariables.SpoolEnabled, AttributeType.EC);
			bool bSpoolEnabled = false;
			if ( strSpoolEnabled != string.Empty )
			{
				try
				{
					bSpoolEnabled = Convert.ToBoolean(strSpoolEnabled);
				}
				catch
				{ bSpoolEnabled = false; }
			}
			communicationState = newCommState;
			// CommunicationStateChanged fires on every call, even when the new state equals the
			// old one.
			OnGEMCommunicationStateChange();
			// Spooling starts only on the drop from EnabledCommunicating to
			// EnabledNotCommunicating, while OnlineLocal or OnlineRemote, with SpoolEnabled true
			// and at least one S2F43 entry. Losing the link while offline or with an empty filter
			// never starts spooling.
			if (	//if communication is lost while online
				(commStatePrevious == CommunicationState.EnabledCommunicating) &&
				(newCommState == CommunicationState.EnabledNotCommunicating) &&
				(controlState == ControlState.OnlineLocal || controlState == ControlState.OnlineRemote)&&
				(bSpoolEnabled && SpoolStreamFunction.Count > 0)
				)
			{
				//start spooling
				if ( this.SpoolingState != SpoolingState.Active )
				{
					SetSpoolingState(SpoolingState.Active);
					SetSpoolingSubState(SpoolingSubState.SpoolLoadNotFull);

					// Both counters restart at zero for the new spooling period, and the start
					// time is copied from the Clock status variable kept current by the clock
					// timer.
					this.SetAttribute(GEMVariables.SpoolCountActual, AttributeType.SV, "0");
					this.SetAttribute(GEMVariables.SpoolCountTotal, AttributeType.SV, "0");

					string currentTime = GetAttribute(GEMVariables.Clock,AttributeType.SV);
					this.SetAttribute(GEMVariables.SpoolStartTime, AttributeType.SV, currentTime);

					// Spooling is already Active here, so if this report is an S6F11 the
					// overridden Send places it in the spool queue rather than sending it.
					SECsMessage message = Services.DataCollection.EventReportSend(GEMEvents.SpoolingActivated);
					if ( message != null )
					{
						this.Send(message);
					}
				}
			}
		}
        ///////////////////////////////////////////////////////////////////////////
        //SetControlState
        // Description:
        //		This method sets the current control state of the equipment
        //	and reports the change to the host
        ///////////////////////////////////////////////////////////////////////////
		private void SetControlState(ControlState newControlState)
		{
			// The previous state has to be captured before overwriting, because the report table
			// below compares the old and new values.
			this.controlStatePrevious = this.controlState;
			this.controlState = newControlState;
			//Send the event report corresponding the to new ControlState
			SetAttribute(GEMVariables.ControlState, AttributeType.SV, Convert.ToInt32(controlState).ToString());
			SECsMessage message = null;
			// Only the listed transitions send a report: AttemptOnline or HostOffline to online,
			// online to either offline state, and HostOffline to EquipmentOffline. Others, such as
			// entering AttemptOnline, switching between Local and Remote, or EquipmentOffline
			// straight to online, send none. ControlStateChanged is raised in every case.
			if(this.controlStatePrevious == ControlState.AttemptOnline && this.controlState == ControlState.OnlineLocal)
			{	// ATTEMPT ONLINE TO LOCAL CONTROL EVENT		
				message = Services.DataCollection.EventReportSend(GEMEvents.ControlStateLocal);
			}
			else if(this.controlStatePrevious == ControlState.AttemptOnline && this.controlState == ControlState.OnlineRemote)
			{	// ATTEMPT ONLINE TO REMOTE CONTROL EVENT
				message = Services.DataCollection.EventReportSend(GEMEvents.ControlStateRemote);
			}
			else if((this.controlStatePrevious == ControlState.OnlineLocal || 
				this.controlStatePrevious == ControlState.OnlineRemote) && 
				this.controlState == ControlState.EquipmentOffline)
			{	// ONLINE TO OFFLINE TRANSITION
				message = Services.DataCollection.EventReportSend(GEMEvents.EquipmentOffline);
			}
			else if((this.controlStatePrevious == ControlState.OnlineLocal || 
				this.controlStatePrevious == ControlState.OnlineRemote) && 
				this.controlState == ControlState.HostOffline)
			{	// ONLINE TO OFFLINE TRANSITION
				message = Services.DataCollection.EventReportSend(GEMEvents.EquipmentOffline);
			}
			else if(this.controlStatePrevious == ControlState.HostOffline && this.controlState == ControlState.OnlineLocal)
			{	// OFFLINE TO LOCAL CONTROL EVENT	
				message = Services.DataCollection.EventReportSend(GEMEvents.ControlStateLocal);
			}
			else if(this.controlStatePrevious == ControlState.HostOffline && this.controlState == ControlState.OnlineRemote)
			{	// OFFLINE TO REMOTE CONTROL EVENT
				message = Services.DataCollection.EventReportSend(GEMEvents.ControlStateRemote);
			}
			else if(this.controlStatePrevious == ControlState.HostOffline && this.controlState == ControlState.EquipmentOffline)
			{	// HOST OFFLINE TO EQUIPMENT OFFLINE
				message = Services.DataCollection.EventReportSend(GEMEvents.EquipmentOffline);
			}
			if(message != null)
			{
				this.Send(message);
			}
			OnGEMControlStateChange();  
		}

		protected void UpdateSetAlarms()
		{
			// Rebuilds the AlarmsSet list from scratch using the configured ALID format. Callers
			// hold lock(this) so the keys do not change during the loop.
			SECsDataItem alarms = new SECsDataItem(SECsFormat.List);
			foreach (object key in alarmsSetCollection.Keys)
			{
				string value = key.ToString();
				alarms.Add(value, value, (SECsFormat)this.EquipmentModel.SecsItemFormats.alid);
			}
			SetListAttribute(GEMVariables.AlarmsSet, AttributeType.SV, alarms);
		}

        ///////////////////////////////////////////////////////////////////////////
        //SetAllCEIDStatus
        // Description:
        //		This method updates the list of enabled events
        ///////////////////////////////////////////////////////////////////////////
		private void SetAllCEIDStatus()
		{
			// Rebuilds EventsEnabled from every enabled CEID and then persists the model, so each
			// enable or disable also writes the model to disk.
			SECsDataItem events = new SECsDataItem(SECsFormat.List);
			for (int i=0; i < this.EquipmentModel.DataCollections.CEIDs.CEIDCollection.Count;i++)
			{
				CEID ceid = this.EquipmentModel.DataCollections.CEIDs[i];
				if (ceid.enabled)
				{
					events.Add(ceid.id.ToString(), ceid.id.ToString(), (SECsFormat)this.EquipmentModel.SecsItemFormats.ceid);
				}
			}
			SetListAttribute(GEMVariables.EventsEnabled, AttributeType.SV, events);
			PersistEquipmentModel();
		}
		/// <summary>
		/// This method updates the list of enabled alarms
		/// </summary>
		private void SetAllAlarmsStatus()
		{
			// Same rebuild for AlarmsEnabled, which ProcessListEnabledAlarm reads to answer S5F7.
			SECsDataItem alarms = new SECsDataItem(SECsFormat.List);
			for (int i=0; i < this.EquipmentModel.Alarms.Count;i++)
			{
				ALID alarm = this.EquipmentModel.Alarms[i];
				if (alarm.enabled)
				{
                    alarms.Add(alarm.id.ToString(), alarm.id.ToString(), (SECsFormat)this.EquipmentModel.SecsItemFormats.alid);
				}
			}
			SetListAttribute(GEMVariables.AlarmsEnabled, AttributeType.SV, alarms);
			PersistEquipmentModel();
		}
		private void EstablishCommunication()
		{
			// S1F13 carries the model name and software revision from the tool model. Stream 1 is
			// never spooled by Send, so this goes out even while spooling.
			string commEqptModel = this.EquipmentModel.Nameable.model;
			string commSoftwareRev = this.EquipmentModel.Nameable.softwareRev;
            SECsMessage establishComm = Services.EquipmentStatus.EstablishCommunication(commEqptModel,commSoftwareRev);
			this.Send(establishComm);
		}
		#endregion

		#region Writing Methods
		private void Write_Message_Discard_Due_To_CommState(SECsManagerEventArgs e)
		{
			// Builds the "SxFy" label from the primary message for the warning; no reply is sent
			// in this case.
			string description = "S" + e.Transaction.Primary.Stream.ToString() + "F" +
				e.Transaction.Primary.Function.ToString();
			string s = "Discard message " + description +
				"! Communication State is " +
				CommunicationState.ToString();
			ActivityTrace(Severity.Warning, s);
		}
		private void Write_Message_Discard_Due_To_OnlineStates(SECsManagerEventArgs e)
		{
			string description = "S" + e.Transaction.Primary.Stream.ToString() + "F" +
				e.Transaction.Primary.Function.ToString();
			string s = "Discard message " + description +
				", transaction is aborted! Control State is " + ControlState.ToString();
			ActivityTrace(Severity.Warning, s);
		}
		#endregion

		#region Methods to be used
		private void SendAbortReply(int stream, int transactionId)
		{
            // Function 0 of the received stream is the SECS abort reply for a transaction.
            SECsMessage reply = Services.CustomMessage.CreateMessage(stream, 0, false);
			SendReply(reply, transactionId);
		}

        ///////////////////////////////////////////////////////////////////////////
        //CheckEventEnabled
        //  Description:
        //      Checks whether the CEID of an event report is enabled and sets
        //      the message descriptor when it is.
        ///////////////////////////////////////////////////////////////////////////
		private bool CheckEventEnabled(ref SECsMessage message)
		{
			// The CEID is read by the item names "Ln" and "CEID", so reports passed to Send must
			// use those names. An id unknown to the tool model throws EventNotDefinedException out
			// of Send or SendAndWait.
			long ceIdNu = message.DataItem["Ln"]["CEID"].ToLong();
			Torrozo.Semi.Common.ToolModel.CEID ceIdObject = Services.DataCollection.GetCeIdById(ceIdNu);
			if (null == ceIdObject)
				throw new EventNotDefinedException("CEID: "+ceIdNu.ToString()+" is not defined in the Tool Model");

			if (ceIdObject.enabled)
			{
				// The descriptor is set only for enabled events; a disabled event is logged and
				// the caller drops the message.
				message.Descriptor =
					"Sending event: "+ceIdObject.logicalName+" ["+ceIdObject.id+"] to Host";
				return true;
			}
			else
			{
				string s = "Event: "+ceIdObject.logicalName +" ["+ceIdNu.ToString()+"] is not enabled";
				ActivityTrace(Severity.Warning, s);
				return false;
			}

		}
		#endregion
		#endregion

		#region Implementation of Interface GEM

		#region Tracing
		private void traceManager_SECsSampleTraced(object sender, SECsTraceEventArgs e)
		{
			// Every sample the trace manager produces is sent at once. Through the overridden Send
			// it may be queued instead while spooling is active.
			SECsMessage message = Services.DataCollection.TraceDataSend(e.TraceId, e.SampleNumber, e.SampleTime, e.SampleData);
			this.Send(message);
		}
		private void ProcessTraceInitialization(SECsTransaction secsTransaction)
		{
			//implementation of S2F23 request sent from host
			string traceId="";
			try
			{
				// The request must be a list of five: TRID, DSPER, TOTSMP, REPGSZ and the SVID
				// list.
				if (secsTransaction.Primary.DataItem[0].Count != 5)
				{
					InvalidSecsStructure(1, 11, secsTransaction.Primary.Header);
					return;
				}
				if (secsTransaction.Primary.DataItem[0][4].Format != SECsFormat.List)
				{
					InvalidSecsStructure(1, 11, secsTransaction.Primary.Header);
					return;
				}
				traceId = secsTransaction.Primary.DataItem[0][0].ToString();
				ActivityTrace(Severity.Info, "Received Trace Initialization from Host: "+traceId.ToString());
				// DSPER must be exactly six characters, hhmmss. Any other length is answered with
				// TIAACK 3 and nothing is registered.
				string strdsper = secsTransaction.Primary.DataItem[0][1].ToString();	//DSPER
				if (strdsper.Length != 6)
				{
					SECsMessage messageReq = Services.ControlDiagnostic.TraceInitializeAcknowledge(3);
					SendReply(messageReq, secsTransaction.Id);	//TIAACK
					return;
				}
				//parse DSPER
				int hour = Convert.ToInt32(strdsper.Substring(0, 2));
				int min = Convert.ToInt32(strdsper.Substring(2, 2));
				int sec = Convert.ToInt32(strdsper.Substring(4, 2));
				int totalSamples = secsTransaction.Primary.DataItem[0][2].ToInt32();	//TOTSMP
				int reportGroupSize = secsTransaction.Primary.DataItem[0][3].ToInt32();	//REPGSZ
				// The period is converted to seconds, so "000130" gives 0*3600 + 1*60 + 30 = 90.
				// Non-digit text makes Convert.ToInt32 throw, which the catch answers with TIAACK
				// 4.
				long dsper = hour * 60 * 60 + min * 60 + sec;

				SECsDataItem variableIds = secsTransaction.Primary.DataItem[0][4];	//VID
				SECsDataItem variables = new SECsDataItem(SECsFormat.List);

				if(variableIds.Count!=0)
				{
					for(int i=0;i<variableIds.Count;i++)
					{
						SVID statusVariable =
							Services.EquipmentStatus.GetStatusVariableById(
							variableIds[i].ToLong());
						if (statusVariable != null)
						{
							// Each variable is added under its logical name, with the SVID kept in
							// Tag and the model's value type as its format, for the trace manager
							// to sample.
							variables.Add(statusVariable.logicalName);
							variables[statusVariable.logicalName].Tag = statusVariable.id;
							variables[statusVariable.logicalName].Format = (SECsFormat)statusVariable.valueType;
						}
						else
						{
							// The first unknown SVID rejects the whole request with TIAACK 4;
							// nothing is registered.
							ActivityTrace(Severity.Error, "Invalid SVID: "+variableIds[i].ToString());
							SECsMessage messageReq = Services.ControlDiagnostic.TraceInitializeAcknowledge(4);
							SendReply(messageReq, secsTransaction.Id);
							return;
						}
					}
				}
				// TIAACK 0 is sent before registration, so the host is acknowledged even if
				// Register then throws; the catch would then send a second reply with TIAACK 4.
				SECsMessage message = Services.ControlDiagnostic.TraceInitializeAcknowledge(0);
				SendReply(message, secsTransaction.Id);	//Send S2F24 message
				this.traceManager.Register(traceId, dsper, totalSamples, reportGroupSize, variables);
			}
			catch (Exception ex)
			{
				this.ActivityTrace(Severity.Error, "Trace Initialization failed. TRID: "+traceId.ToString());
				this.ActivityTrace(Severity.Error, ex.Message);
				SECsMessage messageReq = Services.ControlDiagnostic.TraceInitializeAcknowledge(4);
				SendReply(messageReq, secsTransaction.Id);
			}
		}
		#endregion

		#region Implementation S1FX
		private void ProcessStatusVariableRequest(SECsTransaction secsTransaction)
		{
			// S1F3 must carry exactly one item, the SVID list.
			if (secsTransaction.Primary.DataItem.Count != 1)
			{
				InvalidSecsStructure(1, 3, secsTransaction.Primary.Header);
				return;
			}
			// Each requested id is labelled with its logical name before the primary event fires,
			// so application handlers see names. Unknown ids are logged but left in the list.
			for (int i = 0; i < secsTransaction.Primary.DataItem[0].Count; i++)
			{
				SECsDataItem item = secsTransaction.Primary.DataItem[0][i];
				SVID svid =
					Services.EquipmentStatus.GetStatusVariableById(
						Convert.ToInt64(item.Value));
				if (svid == null)
				{
					ActivityTrace(Severity.Error, "SVID: " + item.Value.ToString() + " is not defined in the Tool Model!");
				}
				else
				{
					item.Name = svid.logicalName;
				}
			}
			FirePrimaryEvent(PrimaryEventType.StatusVariableRequest, secsTransaction.Primary, secsTransaction.Id);
			// An empty SVID list asks for every status variable; otherwise only the listed ones
			// are returned, in the host's order.
			if (secsTransaction.Primary.DataItem[0].Count == 0)
			{
				ActivityTrace(Severity.Info, "Received query all status variables request from Host");
				SECsMessage message = Services.EquipmentStatus.SelectedEquipmentStatusData();
				SendReply(message, secsTransaction.Id);
				ActivityTrace(Severity.Info, "Reply all status variables current values");
			}
			else
			{
				ActivityTrace(Severity.Info, "Received query status variables request from Host");
				SECsDataItem data = secsTransaction.Primary.DataItem[0];
				SECsMessage message = Services.EquipmentStatus.SelectedEquipmentStatusData(data);
				SendReply(message, secsTransaction.Id);
				ActivityTrace(Severity.Info, "Reply status variables current values");
			}
		}
		private void ProcessSVNamelistRequest(SECsTransaction secsTransaction)
		{
			// Same flow as S1F3, for S1F11 name list requests; an empty list asks for the names of
			// every status variable.
			if (secsTransaction.Primary.DataItem.Count != 1)
			{
				InvalidSecsStructure(1, 11, secsTransaction.Primary.Header);
				return;
			}
			for (int i = 0; i < secsTransaction.Primary.DataItem[0].Count; i++)
			{
				SECsDataItem item = secsTransaction.Primary.DataItem[0][i];
				SVID svid =
					Services.EquipmentStatus.GetStatusVariableById(
						Convert.ToInt64(item.Value));
				if (svid == null)
				{
					ActivityTrace(Severity.Error, "SVID: " + item.Value.ToString() + " is not defined in the Tool Model!");
				}
				else
				{
					item.Name = svid.logicalName;
				}
			}
			FirePrimaryEvent(PrimaryEventType.StatusVariableNamelistRequest, secsTransaction.Primary, secsTransaction.Id);
			if (secsTransaction.Primary.DataItem[0].Count == 0)
			{
				ActivityTrace(Severity.Info, "Received query all status variables namelist request from Host");
				SECsMessage message = Services.EquipmentStatus.EquipmentStatusVariableNamelistReply();
				SendReply(message, secsTransaction.Id);
				ActivityTrace(Severity.Info, "Reply all status variables namelist");
			}
			else
			{
				ActivityTrace(Severity.Info, "Received query status variables namelist request from Host");
				SECsDataItem data = secsTransaction.Primary.DataItem[0];
				SECsMessage message = Services.EquipmentStatus.EquipmentStatusVariableNamelistReply(data);
				SendReply(message, secsTransaction.Id);
				ActivityTrace(Severity.Info, "Reply status variables namelist for the requested SVIDs");
			}
		}
		private void ProcessCommunicationRequest(SECsTransaction secsTransaction)
		{
			string commEqptModel = this.EquipmentModel.Nameable.model;
			string commSoftwareRev = this.EquipmentModel.Nameable.softwareRev;
			// The reply always carries COMMACK 0 with the model name and revision. The state then
			// becomes EnabledCommunicating, which also ends the S1F13 retry loop, because
			// timer_Elapsed stops once it sees that state.
			if (secsTransaction.Primary.DataItem.Count != 1)
			{
				InvalidSecsStructure(1, 13, secsTransaction.Primary.Header);
				return;
			}
			// Log processed request
			ActivityTrace(Severity.Info, "Received Establish Communication Request from Host");
			FirePrimaryEvent(PrimaryEventType.EstablishCommunicationRequest, secsTransaction.Primary,secsTransaction.Id);
            SECsMessage message = Services.EquipmentStatus.EstablishCommunicationReply(0, commEqptModel, commSoftwareRev);
			SendReply(message, secsTransaction.Id);
			ActivityTrace(Severity.Info, "Establish Communication Acknowledge 0");
			SetCommunicationState(CommunicationState.EnabledCommunicating);
		}
		private void ProcessOffLineRequest(SECsTransaction secsTransaction)
		{
			// Log processed request
			ActivityTrace(Severity.Info, "Received offline request from Host");
			// Fire Event for this message
			FirePrimaryEvent(PrimaryEventType.OfflineRequest, secsTransaction.Primary,secsTransaction.Id);
            // The host's offline request is always granted with OFLACK 0, whatever the current
            // control state. Through SetControlState, leaving an online state then sends the
            // EquipmentOffline report.
            SECsMessage message = Services.EquipmentStatus.OfflineAcknowledgement(0);
			SendReply(message, secsTransaction.Id);
			SetControlState(ControlState.HostOffline);
		}
		private void ProcessOnLineRequest(SECsTransaction secsTransaction)
		{
			// Log processed request
			ActivityTrace(Severity.Info, "Received online request from Host");
			// Fire Event for this message
			FirePrimaryEvent(PrimaryEventType.OnlineRequest, secsTransaction.Primary,secsTransaction.Id);
			byte onlineAck;
			// ONLACK is 0 to accept from either offline state or AttemptOnline, 2 when already
			// online, and 1 to refuse in any other state. Only an accepted request changes the
			// state.
			if( (ControlState == ControlState.OnlineLocal) ||
				(ControlState == ControlState.OnlineRemote) )
				onlineAck = 2; //Already online
			else if( (ControlState == ControlState.HostOffline) ||
				(ControlState == ControlState.EquipmentOffline) ||
				(ControlState == ControlState.AttemptOnline))
				onlineAck = 0;
			else
				onlineAck = 1; //refused
			SECsMessage message = Services.EquipmentStatus.OnlineAcknowledgement(onlineAck);
			SendReply(message, secsTransaction.Id);
			if (onlineAck == 0) //okay
			{
				if ( ControlSubState == ControlSubState.Local )
				{
					SetControlState(ControlState.OnlineLocal);
				}
				else SetControlState(ControlState.OnlineRemote);
			}
		}
		#endregion

		#region Implementation S2FX
		private void ProcessEquipmentConstantRequest(SECsTransaction secsTransaction)
		{
			// S2F13 has the same shape as S1F3: a single ECID list, labelled with logical names
			// before the event fires, and empty meaning every constant.
			if (secsTransaction.Primary.DataItem.Count != 1)
			{
				InvalidSecsStructure(2, 13, secsTransaction.Primary.Header);
				return;
			}
			int i = 0;
			for (; i < secsTransaction.Primary.DataItem[0].Count; i++)
			{
				SECsDataItem item = secsTransaction.Primary.DataItem[0][i];
				ECID ecid = 
					Services.ControlDiagnostic.GetEquipmentConstantById(
						Convert.ToInt64(item.Value));
				if (ecid == null)
				{
					ActivityTrace(Severity.Error, "ECID: " + item.Value.ToString() + " is not defined in the Tool Model!");
				}
				else
				{
					item.Name = ecid.logicalName;
				}
			}
			FirePrimaryEvent(PrimaryEventType.EquipmentConstantRequest, secsTransaction.Primary, secsTransaction.Id);
			if (secsTransaction.Primary.DataItem[0].Count == 0)
			{
				ActivityTrace(Severity.Info, "Received query all equipment constants request from Host");
				SECsMessage message = Services.ControlDiagnostic.EquipmentConstantData();
				SendReply(message, secsTransaction.Id);
				ActivityTrace(Severity.Info, "Reply all equipment constants current values");
			}
			else
			{
				ActivityTrace(Severity.Info, "Received query equipment constants request from Host");
				SECsDataItem data = secsTransaction.Primary.DataItem[0];
				SECsMessage message = Services.ControlDiagnostic.EquipmentConstantData(data);
				SendReply(message, secsTransaction.Id);
				ActivityTrace(Severity.Info, "Reply equipment constants current values");
			}
		}

        ///////////////////////////////////////////////////////////////////////////
        //ProcessNewEquipmentConstantSend
        //  Description:
        //      Processes S2F15 - New Equipment Constant Send. Every ECID is
        //      checked against the tool model and its value type before the
        //      new values are stored.
        ///////////////////////////////////////////////////////////////////////////
		private void ProcessNewEquipmentConstantSend(SECsTransaction secsTransaction)
		{
			// S2F15 must carry exactly one item, the list of ECID and value pairs.
			if (secsTransaction.Primary.DataItem.Count != 1)
			{
				InvalidSecsStructure(2, 15, secsTransaction.Primary.Header);
				return;
			}
			// The list is named "Ln" so the second loop can reach it by that name.
			secsTransaction.Primary.DataItem[0].Name = "Ln";
 			SECsDataItem messageList = secsTransaction.Primary.DataItem[0];
 			// First pass only validates: the first unknown ECID gets EAC 1, and the first value
 			// not matching the constant's type gets EAC 3. Either one ends the method before any
 			// value is written.
 			for (int count = 0; count < messageList.Count; count++) 
 			{
 				SECsDataItem item = messageList[count];
 				long ecId = item[0].ToLong();
				ECID ecid = Services.ControlDiagnostic.GetEquipmentConstantById(ecId);
				if (ecid == null)
				{
					SECsMessage message = Services.ControlDiagnostic.NewEquipmentConstantAcknowledge(1);//ECDENIED
					SendReply(message, secsTransaction.Id);
					ActivityTrace(Severity.Error, "ECID: "+ecId+ " does not exist in the tool model");
					return;
				}
				// Compare message attribute to the value field
				if(!ValidateValue(item[1].Value, ecid.valueType))
				{
					// return Constant value out of range S2F16
					SECsMessage message = Services.ControlDiagnostic.NewEquipmentConstantAcknowledge(3);
					SendReply(message, secsTransaction.Id);
					ActivityTrace(Severity.Error, "At least one of the constant value out of range. ECID: "+ ecId.ToString() +
						" with Value: " + item[1].ToString() + " is invalid for type: " + ecid.valueType.ToString());
					return;
				}
				// The ECID item is given the logical name, which the second loop uses as the
				// attribute name.
				item[0].Name = ecid.logicalName;
			}
			for (int count = 0; count < secsTransaction.Primary.DataItem["Ln"].Count; count++)
			{
				string logicalName = secsTransaction.Primary.DataItem["Ln"][count][0].Name;
				string value = secsTransaction.Primary.DataItem["Ln"][count][1].ToString();
				// A TimeFormat of 0 selects the 12-character clock format and 1 the 16-character
				// one. Any other value sends an S9F7 and returns, after the entries ahead of it in
				// the list have already been stored.
				if (logicalName == GEMVariables.TimeFormat)
				{
					int timeFormat = Convert.ToInt32(value);
					if ((timeFormat != 0) && (timeFormat != 1))
					{
						ProcessStream9Error(9, 7, secsTransaction.Primary.Header);
						ActivityTrace(Severity.Warning, "TimeFormat value: "+value.ToString()+" is invalid and will be ignored");
						return;
					}
					if (timeFormat == 0)
					{
						EquipmentModel.Clock.timeFormat = TimeFormatType.yymmddhhmmss;
					}
					else
					{
						EquipmentModel.Clock.timeFormat = TimeFormatType.yyyymmddhhmmsscc;
					}
				}
				// base.SetAttribute is called directly, so host-set constants skip this class's
				// override and raise no EquipmentConstantChanged report.
				base.SetAttribute(logicalName, AttributeType.EC, value);
			}
			// Send reply S2F16 with acknowledge
			SECsMessage newMessage = Services.ControlDiagnostic.NewEquipmentConstantAcknowledge(0);
			// EAC 0 is sent before the primary event fires, so the application sees the new values
			// only after the host has been acknowledged.
			SendReply(newMessage, secsTransaction.Id);
			FirePrimaryEvent(PrimaryEventType.NewEquipmentConstantRequest, secsTransaction.Primary, secsTransaction.Id);
		}
		private void ProcessDefDateTimeRequest(SECsTransaction secsTransaction)
		{
			FirePrimaryEvent(PrimaryEventType.DateTimeRequest,
			secsTransaction.Primary,
			secsTransaction.Id);
			// The S2F17 reply carries the equipment's current date and time.
			SECsMessage message = Services.ControlDiagnostic.DateTimeData();
			SendReply(message, secsTransaction.Id);
		}

		private void ProcessEquipmentRemoteCommand(SECsTransaction secsTransaction)
		{
			if (secsTransaction.Primary.DataItem.Count != 1)
			{
				InvalidSecsStructure(2, 21, secsTransaction.Primary.Header);
				return;
			}
			SECsMessage message = secsTransaction.Primary;
			// The command item is given the name RCMD, and below its value becomes the logical
			// name, so application handlers see tool model names.
			message.DataItem[0].Name = "RCMD";
			SECsRemoteCommandEventArgs args = new SECsRemoteCommandEventArgs(secsTransaction.Id,secsTransaction.NeedReply);
			string rcmd = message.DataItem[0].ToString();
            string logicalName = Services.ControlDiagnostic.GetRcmdLogicalById(rcmd);
			// An empty logical name means the command is unknown and is answered with acknowledge
			// code 1. A known command gets no reply in this method; the event args carry the
			// transaction id and NeedReply so a RemoteCommandIn subscriber can answer.
			if(logicalName != String.Empty)
				// update logical names to agree with tool model
			{
				message.DataItem[0].Value = logicalName;
				message.NeedReply = secsTransaction.NeedReply;
				args.CommandName = rcmd;
				args.CommandLogicalName = logicalName;
				args.CommandType = RemoteCommandType.S2F21RemoteCommand;
				OnGEMRemoteCommand(args);
				FirePrimaryEvent(PrimaryEventType.RemoteCommand,
					message, secsTransaction.Id);
			}
			else
			{
                SECsMessage abort =
                    Services.ControlDiagnostic.RemoteCommandAcknowledge(1);
				SendReply(abort, secsTransaction.Id);
				ActivityTrace(Severity.Error, "Remote Command: "+rcmd+ " does not exist");
				return;
			}
		}

		private void ProcessEquipmentConstantNamelistRequest(SECsTransaction secsTransaction)
		{
			// S2F29 follows the same pattern as S2F13: one ECID list, labelled with logical names,
			// and empty meaning every constant's name list.
			if (secsTransaction.Primary.DataItem.Count != 1)
			{
				InvalidSecsStructure(1, 11, secsTransaction.Primary.Header);
				return;
			}
			int i = 0;
			for (; i < secsTransaction.Primary.DataItem[0].Count; i++)
			{
				SECsDataItem item = secsTransaction.Primary.DataItem[0][i];
				ECID ecid = 
					Services.ControlDiagnostic.GetEquipmentConstantById(
						Convert.ToInt64(item.Value));
				if (ecid == null)
				{
					ActivityTrace(Severity.Error, "ECID: " + item.Value.ToString() + " is not defined in the Tool Model!");
				}
				else
				{
					item.Name = ecid.logicalName;
				}
			}
			FirePrimaryEvent(PrimaryEventType.EquipmentConstantNamelistRequest,
				secsTransaction.Primary,
				secsTransaction.Id);
			if (secsTransaction.Primary.DataItem[0].Count == 0)
			{
				ActivityTrace(Severity.Info, "Received query all equipment constants namelist request from Host");
                SECsMessage message = Services.ControlDiagnostic.EquipmentConstantNamelistReply();
				SendReply(message, secsTransaction.Id);
				ActivityTrace(Severity.Info, "Reply all equipment constants current value");
			}
			else
			{
				ActivityTrace(Severity.Info, "Received query equipment constants namelist request from Host");
				SECsDataItem data = secsTransaction.Primary.DataItem[0];
                SECsMessage message = Services.ControlDiagnostic.EquipmentConstantNamelistReply(data);
				SendReply(message, secsTransaction.Id);
				ActivityTrace(Severity.Info, "Reply equipment constants namelist for the requested ECIDs");
			}
		}

		private ReportVariable GetReportVariable(long variableId)
		{
			// Searches status variables, then equipment constants, then data variables, and the
			// first id match wins. Null means the id is not in the model, which the S2F33 handler
			// answers with DRACK 4.
			ReportVariable reportVariable = new ReportVariable();
			SVIDCollection svids = this.EquipmentModel.StatusVariables.SVIDCollection;
			for (int i = 0; i < svids.Count; i++)
			{
				SVID svid = svids[i];
				if (svid.id == variableId)
				{
					reportVariable.id = variableId;
					reportVariable.logicalName = svid.logicalName;
					reportVariable.varType = SecsVariableType.StatusVariable;
					return reportVariable;
				}
			}
			ECIDCollection ecids = this.EquipmentModel.EquipmentConstants.ECIDCollection;
			for (int i = 0; i < ecids.Count; i++)
			{
				ECID ecid = ecids[i];
				if (ecid.id == variableId)
				{
					reportVariable.id = variableId;
					reportVariable.logicalName = ecid.logicalName;
					reportVariable.varType = SecsVariableType.EquipmentConstant;
					return reportVariable;
				}
			}
			VariableTypeCollection dvids = this.EquipmentModel.DataVariables.DVIDCollection;
			for (int i = 0; i < dvids.Count; i++)
			{
				VariableType dvid = dvids[i];
				if (dvid.id == variableId)
				{
					reportVariable.id = variableId;
					reportVariable.logicalName = dvid.logicalName;
					reportVariable.varType = SecsVariableType.DataVariable;
					return reportVariable;
				}
			}
			return null;
		}

		private void ProcessHostCommandRequest(SECsTransaction secsTransaction)
		{
			try
			{
				// S2F41 must be one list of exactly two items: RCMD and the parameter list of
				// CPNAME and CPVAL pairs.
				if (secsTransaction.Primary.DataItem.Count != 1)
				{
					InvalidSecsStructure(2, 41, secsTransaction.Primary.Header);
					return;
				}
				if (secsTransaction.Primary.DataItem[0].Count != 2)
				{
					InvalidSecsStructure(2, 41, secsTransaction.Primary.Header);
					return;
				}
				SECsMessage message = secsTransaction.Primary;
				message.DataItem[0].Name = "Ln";
				message.DataItem[0][0].Name = "RCMD";
				S2F41Command command = Services.ControlDiagnostic.GetHcmdById(message.DataItem[0][0].ToString());
				CommandParameterCollection rejectedParameters = new CommandParameterCollection();
				SECsRemoteCommandEventArgs args = new SECsRemoteCommandEventArgs(secsTransaction.Id,secsTransaction.NeedReply);
				if (command != null)
				// update logical names to agree with tool model
				{
					message.DataItem[0][0].Value = command.logicalName;
					args.CommandName = command.name;
					args.CommandLogicalName = command.logicalName;
					args.CommandType = RemoteCommandType.S2F41HostCommand;
					// Parameters are matched by position. The nth parameter must have the nth
					// defined name, and parameters beyond the definition are compared with a blank
					// CommandParameter, which can only match an empty name.
					for (int count = 0; count < message.DataItem[0][1].Count; count++)
					{
						SECsDataItem item = message.DataItem[0][1][count];
						CommandParameter valid;
						if(count < command.parameters.Count)
						{
							valid = command.parameters[count];
						}
						else
						{
							valid = new CommandParameter();
						}
						string cpName = item[0].ToString();
						if( cpName == valid.name)
						{
							// The CPVAL format must equal the parameter's configured type, found
							// by case-insensitive Enum.Parse of the type's name; a mismatch is
							// rejected with CPACK 3.
							if(item[1].Format == (SECsFormat)Enum.Parse(typeof(SECsFormat),valid.parameterType.ToString(), true))
							{
								item[0].Name = "CPNAME";
								item[0].Value = valid.logicalName;
								item[1].Name = "CPVAL";
								CommandParameter param = new CommandParameter();
								param.name = valid.name;
								param.logicalName = valid.logicalName;
								if(item[1].IsArray)
								{
									// Array values are read from the item's Tag as space-separated
									// text, so a Tag of "1 2 3" gives the values "1", "2" and "3".
									string str = (string)item[1].Tag;
									string[] vals = str.Split(' ');
									foreach(string val in vals)
									{
										param.valueList.Add(val);
									}
								}
								else
								{
									param.value = item[1].Value.ToString();
								}
								args.CommandParameters.Add(param);
							}
							else
							{
								CommandParameter invalid = new CommandParameter();
								invalid.name = cpName;
								invalid.logicalName = valid.logicalName;
								invalid.ack = 3;
								rejectedParameters.Add(invalid);
							}
						}
						else
						{
							// A name that does not match the definition at that position is
							// rejected with CPACK 1.
							CommandParameter unknown = new CommandParameter();
							unknown.name = cpName;
							unknown.logicalName = cpName;
							unknown.ack = 1;
							rejectedParameters.Add(unknown);
						}
					}
					// Any rejected parameter answers HCACK 3 with the rejected list, and the
					// command is not raised. When all are accepted no reply is sent here;
					// RemoteCommandIn and the HostCommand primary event carry it to the
					// application.
					if(rejectedParameters.Count > 0)
					{
                        SECsMessage acknowledge = Services.ControlDiagnostic.HostCommandAcknowledge(command.logicalName, 3, rejectedParameters);
						SendReply(acknowledge, secsTransaction.Id);
					}
					else
					{
						OnGEMRemoteCommand(args);
						FirePrimaryEvent(PrimaryEventType.HostCommand,
							secsTransaction.Primary, secsTransaction.Id);
					}
				}
				else
				{
                    // An unknown command is answered with HCACK 1 and no parameter list.
                    SECsMessage acknowledge = Services.ControlDiagnostic.HostCommandAcknowledge("", 1, null);
					SendReply(acknowledge, secsTransaction.Id);
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged only, so a request that throws gets no S2F42 from this
				// method.
				ActivityTrace(Severity.Error, "Exception raised in S2F41 handlers. Details: "+ex.Message);
			}
		}
        ///////////////////////////////////////////////////////////////////////////
        //ProcessResetSpoolingRequest
        // Description:
        //		Process S2F43 - Reset Spooling Streams and Functions
        ///////////////////////////////////////////////////////////////////////////
		private void ProcessResetSpoolingRequest(SECsTransaction secsTransaction)
		{
			SECsMessage message = secsTransaction.Primary;
			// The reply is built up front with RSACK 0 and an empty error list, and per-stream
			// errors are added while the request is read.
			SECsMessage reply = this.CreateMessage(false, 2, 44);
			reply.DataItem.AddList();
			reply.DataItem[0].Add("RSACK", 0, SECsFormat.Binary);
			reply.DataItem[0].AddList();

			try
			{
				// The old filter is cleared before reading, so an empty request leaves no stream
				// spoolable. SetCommunicationState then never starts spooling, because it needs at
				// least one entry.
				SpoolStreamFunction.Clear();
				for (int index = 0; index < message.DataItem[0].Count; index++)
				{
					SECsDataItem streamDataItem = message.DataItem[0][index];
					string stream = "S" + streamDataItem[0].ToString();

					// Stream 1 cannot be spooled and is answered with STRACK 1 and an empty
					// function list.
					if (stream == "S1")
					{
						reply.DataItem[0][1].AddList();
						reply.DataItem[0][1][reply.DataItem[0][1].Count - 1].Add("STRID", 1, SECsFormat.U1);
						reply.DataItem[0][1][reply.DataItem[0][1].Count - 1].Add("STRACK", 1, SECsFormat.Binary);
						reply.DataItem[0][1][reply.DataItem[0][1].Count - 1].AddList();
						continue;
					}
					SECsDataItem functionList = streamDataItem[1];
					SECsDataItem replyList = new SECsDataItem(SECsFormat.List);
					if (functionList.Count > 0)
					{
						for (int functionIndex = 0; functionIndex < functionList.Count; functionIndex++)
						{
							// Only odd (primary) functions are stored. Even ones are listed back
							// under STRACK 4, so for stream 6 with functions 11 and 12 "S6F11" is
							// stored and FCNID 12 is reported.
							if (functionList[functionIndex].ToInt32() %2 == 0)
							{
								replyList.Add("FCNID", functionList[functionIndex].ToInt32(), SECsFormat.U1);
							}
							else
							{
								string function = "F" + functionList[functionIndex].ToString();
								SpoolStreamFunction.Add(stream + function);
							}
						}
					}
					else
					{
						// An empty function list stores "SnF*", which QueueMessage treats as every
						// function of that stream.
						SpoolStreamFunction.Add(stream+"F*");
					}
					if (replyList.Count > 0)
					{
						reply.DataItem[0][1].AddList();
						reply.DataItem[0][1][reply.DataItem[0][1].Count - 1].Add("STRID", streamDataItem[0].ToInt32(), SECsFormat.U1);
						reply.DataItem[0][1][reply.DataItem[0][1].Count - 1].Add("STRACK", 4, SECsFormat.Binary);
						reply.DataItem[0][1][reply.DataItem[0][1].Count - 1].AddList();
						reply.DataItem[0][1][reply.DataItem[0][1].Count - 1][2] = replyList;
					}
				}
				ActivityTrace(Severity.Info, "Received Spooling Reset");
				SendReply(reply, secsTransaction.Id);
				// The filter is persisted only after the reply has gone out; InitializeSpooling
				// reloads it at the next start.
				this.listSerializer.Serialize(spoolStreamFunction, SpoolSFPersistFile);
			}
			catch (Exception ex)
			{
				ActivityTrace(Severity.Error, "Unhandled exception in S2F43. Details: "+ex.Message);
				// On an exception RSACK 4 is sent, while the entries added before the failure
				// remain in memory without being persisted.
				SECsMessage errorReply = CreateMessage(false, 2, 44);
				errorReply.DataItem.AddList();
				errorReply.DataItem[0].Add("RSACK", 4, SECsFormat.Binary);
				errorReply.DataItem[0].AddList();
				SendReply(errorReply, secsTransaction.Id);
			}
		}
        ///////////////////////////////////////////////////////////////////////////
        //ProcessEnhancedRemoteCommand
        // Description:
        //		Process S2F49 - Enhanced Remote Command
        ///////////////////////////////////////////////////////////////////////////
		private void ProcessEnhancedRemoteCommand(SECsTransaction secsTransaction)
		{
			try
			{
				if (secsTransaction.Primary.DataItem.Count != 1)
				{
					InvalidSecsStructure(2, 49, secsTransaction.Primary.Header);
					return;
				}
				// S2F49 must be one list of four items: DATAID, OBJSPEC, RCMD and the parameter
				// list; the command is looked up from the third.
				if (secsTransaction.Primary.DataItem[0].Count != 4)
				{
					InvalidSecsStructure(2, 49, secsTransaction.Primary.Header);
					return;
				}
				SECsMessage message = secsTransaction.Primary;
				S2F49Command command = Services.ControlDiagnostic.GetEnRcmdById(message.DataItem[0][2].ToString());
				CommandParameterCollection rejectedParameters = new CommandParameterCollection();
				SECsRemoteCommandEventArgs args = new SECsRemoteCommandEventArgs(secsTransaction.Id,secsTransaction.NeedReply);
				args.CommandType = RemoteCommandType.S2F49EnhancedRemoteCommand;
				if (command != null)
				{
					args.CommandName = command.name;
					args.CommandLogicalName = command.logicalName;
					args.CommandType = RemoteCommandType.S2F49EnhancedRemoteCommand;
					args.DataId = message.DataItem[0][0].ToString();
					args.ObjSpec = message.DataItem[0][1].ToString();
					for (int count = 0; count < message.DataItem[0][3].Count; count++)
					{
						SECsDataItem item = message.DataItem[0][3][count];
						CommandParameter valid;
						if(count < command.parameters.Count)
						{
							valid = command.parameters[count];
						}
						else
						{
							valid = new CommandParameter();
						}
						if (item[0] == null)
						{
							throw new Exception("Item parameter name is null");
						}
						if( item[0].ToString() == valid.name)
						{
							//Case 1: OK in parameter type and value constraints
							if(item[1].Format == (SECsFormat)Enum.Parse(typeof(SECsFormat),valid.parameterType.ToString(), true))
							{
								CommandParameter param = new CommandParameter();
								param.logicalName = valid.logicalName;
								param.name = valid.name;
								param.parameterType = valid.parameterType;
								// List values take each plain element, or the second element of
								// each nested pair; a nested list of any other size throws, and
								// the catch below only logs it.
								if(item[1].Format == SECsFormat.List)
								{
									//handle list format
									for(int j=0;j<item[1].Count;j++)
									{
										if(item[1][j].Format != SECsFormat.List)
										{
											param.valueList.Add(item[1][j].ToString());
										}
										else
										{
											if(item[1][j].Count != 2)
												throw new Exception("Invalid Structure in S2F49");
											param.valueList.Add(item[1][j][1].ToString());
										}
									}
								}
								else if(item[1].IsArray)
								{
									string str = (string)item[1].Tag;
									string[] vals = str.Split(' ');
									foreach(string val in vals)
									{
										param.valueList.Add( val);
									}
								}
								else
								{
									param.value = item[1].Value.ToString();
								}
								args.CommandParameters.Add(param);	
							}
								//Case 2: The parameter type does not match
							else
							{
								CommandParameter invalid = new CommandParameter();
								invalid.name = item[0].ToString();
								invalid.logicalName = valid.logicalName;
								invalid.ack = 3;
								rejectedParameters.Add(invalid);
							}
						}
						else //Case 3: The compared parameter is not the same
						{
							CommandParameter unknown = new CommandParameter();
							unknown.name = item[0].ToString();
							unknown.logicalName = item[0].ToString();
							unknown.ack = 1;
							rejectedParameters.Add(unknown);
						}
					}
					// Rejections reply with HCACK 3 and the rejected parameters. On success only
					// RemoteCommandIn is raised; unlike S2F41, no primary event fires and no reply
					// is sent here.
					if(rejectedParameters.Count > 0)
					{
                        SECsMessage acknowledge = Services.ControlDiagnostic.EnhancedRemoteCommandAcknowledge(command.logicalName, 3, rejectedParameters);
						SendReply(acknowledge, secsTransaction.Id);
					}
					else
					{
						OnGEMRemoteCommand(args);
					}
				}
				else
				{
                    SECsMessage acknowledge = Services.ControlDiagnostic.EnhancedRemoteCommandAcknowledge("", 1, null);
					SendReply(acknowledge, secsTransaction.Id);
				}
			}
			catch (Exception ex)
			{
				ActivityTrace(Severity.Error, "Exception raised in S2F49 handlers. Details: "+ex.Message);
			}
		}
		#endregion

		#region Implementation S5FX
		private void ProcessAlarmEnableDisable(SECsTransaction secsTransaction)
		{
			if (secsTransaction.Primary.DataItem.Count != 1)
			{
				InvalidSecsStructure(5, 3, secsTransaction.Primary.Header);
				return;
			}
			if (secsTransaction.Primary.DataItem[0].Count != 2)
			{
				InvalidSecsStructure(5, 3, secsTransaction.Primary.Header);
				return;
			}
			// ALED 128 enables. Every other value, including 0 and 1, disables.
			bool enableAlarm = false;
			byte enable = secsTransaction.Primary.DataItem[0][0].ToByte();
			if (enable == 128)
				enableAlarm = true;
			SECsMessage reply;
			//all alarms
			if (secsTransaction.Primary.DataItem[0][1].ToString() == SECsNull)
			{
				if(enableAlarm)
				{
					ActivityTrace(Severity.Info, "Received enable all alarms request from Host");
				}
				else
				{
					ActivityTrace(Severity.Info, "Received disable all alarms request from Host");
				}
				int i = 0;
				for (; i < this.EquipmentModel.Alarms.ALIDCollection.Count; i++)
				{
					ALID alarm = this.EquipmentModel.Alarms[i];
					alarm.enabled = enableAlarm;
				}
				reply = Services.AlarmReporting.EnableAlarmAcknowledge(0); //ERRCODE
				SendReply(reply, secsTransaction.Id);
				ActivityTrace(Severity.Info, "Acknowledge enable/disable all alarms request");
				if(enableAlarm)
				{
					FirePrimaryEvent(PrimaryEventType.AlarmsEnabled,
						secsTransaction.Primary, secsTransaction.Id);
				}
				else
				{
					FirePrimaryEvent(PrimaryEventType.AlarmsDisabled,
						secsTransaction.Primary, secsTransaction.Id);
				}
			} //all alarms
			else //specific alarm
			{
				if(enableAlarm)
				{
					ActivityTrace(Severity.Info, "Received enable specific alarm request");
				}
				else
				{
					ActivityTrace(Severity.Info, "Received disable specific alarm request");
				}
				long alarmId = secsTransaction.Primary.DataItem[0][1].ToLong();
				for (int i=0; i < this.EquipmentModel.Alarms.ALIDCollection.Count;i++)
				{
					ALID alarm = this.EquipmentModel.Alarms[i];
					if (alarm.id == alarmId)
					{
						alarm.enabled = enableAlarm;
						reply = Services.AlarmReporting.EnableAlarmAcknowledge(0);
						SendReply(reply, secsTransaction.Id);
						ActivityTrace( Severity.Info, "Acknowledge enable/disable specific alarm request");
						SetAllAlarmsStatus();
						if(enableAlarm)
						{
							FirePrimaryEvent(PrimaryEventType.AlarmsEnabled,
								secsTransaction.Primary, 
								secsTransaction.Id);
							
						}
						else
						{
							FirePrimaryEvent(PrimaryEventType.AlarmsDisabled,
								secsTransaction.Primary, 
								secsTransaction.Id);
							
						}
						return;
					}
				}
				//alarm does not exist
				reply = Services.AlarmReporting.EnableAlarmAcknowledge(1); 
				SendReply( reply, secsTransaction.Id);
				ActivityTrace(Severity.Info, "Acknowledge enable/disable specific alarm request");
			} //specific alarm
			// Reached after the all-alarms and unknown-id paths, so AlarmsEnabled is republished
			// and the model persisted; the specific-id path did this before returning.
			SetAllAlarmsStatus();
		}
		private void ProcessListAlarms(SECsTransaction secsTransaction)
		{
			ActivityTrace(Severity.Info, "Received List Alarms Request from Host");
			// A null request asks for every alarm. An array lists the ids directly, and a list
			// form builds the request from each item's text.
			if (secsTransaction.Primary.DataItem[0].ToString() == SECsNull)
			{
				SECsMessage message = Services.AlarmReporting.ListAlarmData(new SECsDataItem());
				SendReply(message, secsTransaction.Id);
			}
			else
			{
				if (secsTransaction.Primary.DataItem[0].IsArray) // Is array format
				{
					SECsTracer.Info("S5F5 Array Format");
					SECsDataItem items = new SECsDataItem(SECsFormat.List);
					int[] vids = secsTransaction.Primary.DataItem[0].ToArrayInt32();
					for (int i = 0; i < vids.Length; i++)
					{
						items.Add(vids[i].ToString(), vids[i].ToString());
					}
					SECsMessage message = Services.AlarmReporting.ListAlarmData(items);
					SendReply(message, secsTransaction.Id);
				}
				else
				{
					SECsTracer.Info("S5F5 List Format");
					SECsDataItem items = new SECsDataItem(SECsFormat.List);
					for (int i = 0; i < secsTransaction.Primary.DataItem.Count; i++)
					{
						items.Add(secsTransaction.Primary.DataItem[i].ToString(), secsTransaction.Primary.DataItem[i].ToString());
					}
					SECsMessage message = Services.AlarmReporting.ListAlarmData(items);
					SendReply(message, secsTransaction.Id);
				}
			}
			ActivityTrace(Severity.Info, "Reply List Alarms Data to Host");
		}
		private void ProcessListEnabledAlarm(SECsTransaction secsTransaction)
		{
			ActivityTrace(Severity.Info, "Received List Enabled Alarm Request");
			// S5F7 must be header-only. The reply lists the ids held in the AlarmsEnabled status
			// variable, which SetAllAlarmsStatus keeps current.
			if (secsTransaction.Primary.DataItem.Count != 0)
			{
				InvalidSecsStructure(5, 7, secsTransaction.Primary.Header);
				return;
			}
			SECsDataItem enabledAlarm = new SECsDataItem(SECsFormat.List);
			SECsDataItem alarmsEnabled = GetListAttribute(GEMVariables.AlarmsEnabled, AttributeType.SV);
			if (alarmsEnabled != null)
			{
				for (int index = 0; index < alarmsEnabled.Count; index++)
				{
					string alarmsEnabledString = alarmsEnabled[index].ToString();
					enabledAlarm.Add(alarmsEnabledString, alarmsEnabledString, (SECsFormat)this.EquipmentModel.SecsItemFormats.alid);
				}
			}
			SECsMessage message = Services.AlarmReporting.ListEnabledAlarmsData(enabledAlarm);
			SendReply(message, secsTransaction.Id);
			ActivityTrace(Severity.Info, "Reply List Enabled Alarm Data to Host");
		}
		#endregion

		#region Implementation S6FX
		private void ProcessEventReportRequest(SECsTransaction secsTransaction)
		{
			// Validate the data length in the received message
			if (secsTransaction.Primary.DataItem.Count != 1)
			{
				InvalidSecsStructure(6, 15, secsTransaction.Primary.Header);
				return;
			}
			// Log the message
			long ceid = secsTransaction.Primary.DataItem[0].ToLong();
			ActivityTrace(Severity.Info, "Received Event Report request for CEID: " + ceid.ToString());
            SECsMessage reply = Services.DataCollection.EventReportData(ceid);
			SendReply(reply, secsTransaction.Id);
			ActivityTrace(Severity.Info, "Sending Event Report Data for CEID: " + ceid.ToString());
			
		}
        ///////////////////////////////////////////////////////////////////////////
        //ProcessIndividualReportRequest
        // Description:
        //		s6f19  Individual Report Request  
        // 		  REPID  U
        ///////////////////////////////////////////////////////////////////////////
		private void ProcessIndividualReportRequest(SECsTransaction secsTransaction)
		{
			// Validate the data length in the received message
			if (secsTransaction.Primary.DataItem.Count != 1)
			{
				InvalidSecsStructure(6, 19, secsTransaction.Primary.Header);
				return;
			}
			// The REPID's current report data is returned as the reply.
			long reportId = secsTransaction.Primary.DataItem[0].ToLong();   //REPID
			SECsMessage reply = Services.DataCollection.IndividualReportData(reportId);
			SendReply(reply, secsTransaction.Id);
		}
        ///////////////////////////////////////////////////////////////////////////
        //ProcessSpoolingControlRequest
        // Description:
        //		S6F23  Enable/Purge Spooling Request
        // 		  SPID  B1
        ///////////////////////////////////////////////////////////////////////////
		private void ProcessSpoolingControlRequest(SECsTransaction secsTransaction)
		{
			if (secsTransaction.Primary.DataItem.Count != 1)
			{
				InvalidSecsStructure(6, 23, secsTransaction.Primary.Header);
				return;
			}
			// SPID 0 asks to transmit spooled data and 1 asks to purge it; any other value gets
			// the reply but no action.
			int spoolingId = secsTransaction.Primary.DataItem[0].ToInt();   //SPID
			//S6F24  
			SECsMessage message = Services.CustomMessage.CreateMessage(6, 24, false);  // reply to host
			// RSDA is 0 when messages are queued and 2 when the queue is empty, and the reply goes
			// out before any transmit or purge starts.
			if (SpoolData.Count > 0)
			{
				message.DataItem.Add("RSDA", 0, SECsFormat.Binary);
			}
			else
			{
				//Denied, SP Facility not available
				message.DataItem.Add("RSDA", 2, SECsFormat.Binary);
			}
			SendReply(message, secsTransaction.Id);
			if (spoolingId == 0)
			{
				// Transmission runs on a worker thread, because each message that needs a reply
				// waits in SendAndWait.
				ThreadStart thread = new ThreadStart(TransmitSpoolingData);
				Thread worker = new Thread(thread);
				worker.Start();
			}
			else if (spoolingId == 1)
			{
				PurgeSpooling();
			}
		}
		#endregion

		#region Implementation S7FX
		/// <summary>
		/// Resolves a process program name to its full path inside the process program folder.
		/// Returns null when the name does not denote a file inside that folder.
		/// </summary>
		private string GetProcessProgramFilePath(string filename)
		{
			try
			{
				// The base path always ends with a separator, so a folder "pp" does not accept
				// "pp2\x" as being inside it. Comparison ignores case, and invalid names or an
				// unset folder make the catch return null.
				string basePath = Path.GetFullPath(processProgramPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string fullPath = Path.GetFullPath(Path.Combine(processProgramPath, filename));
				if (fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
				{
					return fullPath;
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		private void ProcessDeleteProcessProgramRequest(SECsTransaction secsTransaction)
		{
			if (secsTransaction.Primary.DataItem.Count != 1)
			{
				InvalidSecsStructure(7, 17, secsTransaction.Primary.Header);
				return;
			}
			SECsMessage message;
			if (!string.IsNullOrEmpty(processProgramPath))
			{
				ActivityTrace(Severity.Info, "Received delete all process programs request");
				DirectoryInfo dir = new DirectoryInfo(processProgramPath);
				#region Delete All
				// An empty list deletes every file directly in the folder but not its subfolders;
				// any failure answers ACKC7 1, possibly after some files are already gone.
				if (secsTransaction.Primary.DataItem[0].Count == 0)
				{
					try
					{
						FileInfo[] files = dir.GetFiles();
						foreach(FileInfo fi in files)
						{
							fi.Delete();
						}
						message = Services.ProcessProgram.DeleteProcessProgramAcknowledge(0); //accepted
						SendReply(message, secsTransaction.Id);
					}
					catch(Exception)
					{
						message = Services.ProcessProgram.DeleteProcessProgramAcknowledge(1); //denied
						SendReply(message, secsTransaction.Id);
					}
				} 
				#endregion
				else
				{
					// Every named program is resolved and checked before any delete, so a single
					// missing or out-of-folder name answers ACKC7 4 and deletes nothing.
					for (int count = 0; count < secsTransaction.Primary.DataItem[0].Count; count++)
					{
						string fqFilename = GetProcessProgramFilePath(secsTransaction.Primary.DataItem[0][count].ToString());
						if (fqFilename == null || !File.Exists(fqFilename))
						{
							message = Services.ProcessProgram.DeleteProcessProgramAcknowledge(4); //denied not found
							SendReply(message, secsTransaction.Id);
							return;
						}
					}
					StringBuilder sb = new StringBuilder();
					sb.Append("[ ");
					for (int count = 0; count < secsTransaction.Primary.DataItem[0].Count; count++)
					{
						string filename = secsTransaction.Primary.DataItem[0][count].ToString();
						sb.Append(filename);
						sb.Append(" ");
						string fqFilename = GetProcessProgramFilePath(filename);
						File.Delete(fqFilename);
					}
					sb.Append("]");
					ActivityTrace(Severity.Info, "Received delete process programs request: "+sb.ToString());
					message = Services.ProcessProgram.DeleteProcessProgramAcknowledge(0);
					SendReply(message, secsTransaction.Id);
				}
			}
			else
			{
				// With no folder set every delete request is denied with ACKC7 1.
				message = Services.ProcessProgram.DeleteProcessProgramAcknowledge(1);  //denied
				SendReply(message, secsTransaction.Id);
			}
		}

		private void ProcessAllProcessProgramRequest(SECsTransaction secsTransaction)
		{
			if (secsTransaction.Primary.DataItem.Count != 0)
			{
				InvalidSecsStructure(7, 19, secsTransaction.Primary.Header);
				return;
			}
			ActivityTrace(Severity.Info, "Received current EPPD data request");
            // The reply is an ASCII list of the file names directly in the folder, and the list
            // stays empty when no folder is set.
            SECsMessage message = Services.CustomMessage.CreateMessage(7, 20, false);
			message.DataItem.AddList();
			if (!string.IsNullOrEmpty(processProgramPath))
			{
				DirectoryInfo dir = new DirectoryInfo(processProgramPath);
				FileInfo[] files = dir.GetFiles();
				foreach(FileInfo fi in files)
				{
					message.DataItem[0].Add(fi.Name, fi.Name, SECsFormat.Ascii);
				}
			}
			ActivityTrace(Severity.Info, "Reply current EPPD data in: "+processProgramPath);
			SendReply(message, secsTransaction.Id);
		}
		#endregion

		#region Implementation S12FX
        private string[,] CreateStringMap(int rowCount, int columnCount, uint[] data)
        {
            // Fills the grid row by row: with 2 rows and 3 columns the values 1 to 6 give a first
            // row of 1, 2, 3 and a second of 4, 5, 6. Callers check the data length equals rows
            // times columns first.
            string[,] mapData = new string[rowCount, columnCount];
            int rowCounter = 0;
            int colCounter = 0;
            foreach (uint value in data)
            {
                mapData[rowCounter, colCounter] = value.ToString();
                if (colCounter == columnCount - 1)
                {
                    colCounter = 0;
                    rowCounter++;
                }
                else
                {
                    colCounter++;
                }
            }
            return mapData;
        }

        private string[,] CreateStringMap(int rowCount, int columnCount, string data)
        {
            // Same row-by-row fill, one character per cell, so "ABCDEF" in 2 by 3 gives A, B, C
            // over D, E, F.
            string[,] mapData = new string[rowCount, columnCount];
            int rowCounter = 0;
            int colCounter = 0;
            foreach (char value in data.ToCharArray())
            {
                mapData[rowCounter, colCounter] = value.ToString();
                if (colCounter == columnCount - 1)
                {
                    colCounter = 0;
                    rowCounter++;
                }
                else
                {
                    colCounter++;
                }
            }
            return mapData;
        }

		private void MapDataType2Download(SECsTransaction secsTransaction)
		{
			// The primary's value is the map attached by MapSetupDataAck when S12F15 was built, so
			// row and column counts come from the earlier S12F4.
			S12WaferMap waferMap = (S12WaferMap)secsTransaction.Primary.DataItem.Value;
			SECsMessage secondary = secsTransaction.Secondary;
			// Every outcome fires MapDataType2Download with the transaction: an empty list (host
			// has no map), a MID mismatch, a bad BINLT, or success.
			if (secondary.DataItem[0].Count == 0)
			{
				ActivityTrace(Severity.Error, "MID: "+waferMap.MID+" could not be found by Host");
				FireSecondaryEvent(SecondaryEventType.MapDataType2Download, secsTransaction);
			}
			else if (waferMap.MID != secondary.DataItem[0][0].ToString())
			{
				ActivityTrace(Severity.Error, "Inconsistent MID replied by Host");
				FireSecondaryEvent(SecondaryEventType.MapDataType2Download, secsTransaction);
				return;
			}
			else
			{
				secondary.DataItem[0][0].Name = "MID";
				secondary.DataItem[0][1].Name = "IDTYP";
				secondary.DataItem[0][2].Name = "STRP";
				secondary.DataItem[0][3].Name = "BINLT";
				string[,] mapData = null;
				if (secondary.DataItem[0][3].Format == SECsFormat.Ascii)
				{
					string mapDataString = secondary.DataItem[0][3].ToString();
					// BINLT must hold exactly ROWCT times COLCT bin codes; a 10 by 20 map needs
					// 200 characters or U1 values.
					if(!((waferMap.ROWCT*waferMap.COLCT)==mapDataString.Length))
					{
						InvalidSecsStructure(12, 16, secondary.Header);
						ActivityTrace(Severity.Error, "Invalid length of BINLT received!");
						FireSecondaryEvent(SecondaryEventType.MapDataType2Download, secsTransaction);
						return;
					}
					mapData = CreateStringMap(waferMap.ROWCT, waferMap.COLCT, 
						secondary.DataItem[0][3].ToString());
				}
				else if (secondary.DataItem[0][3].Format == SECsFormat.U1)
				{
					uint[] mapDataInt = secondary.DataItem[0][3].ToArrayUInt();
					if(!((waferMap.ROWCT*waferMap.COLCT)==mapDataInt.Length))
					{
						InvalidSecsStructure(12, 16, secondary.Header);
						ActivityTrace(Severity.Error, "Invalid length of BINLT received!");
						FireSecondaryEvent(SecondaryEventType.MapDataType2Download, secsTransaction);
						return;
					}
					mapData = CreateStringMap(waferMap.ROWCT, waferMap.COLCT,
						secondary.DataItem[0][3].ToArrayUInt());
				}
				else
				{
					ActivityTrace(Severity.Error, "BINLT format should be either U1 or Ascii");
					FireSecondaryEvent(SecondaryEventType.MapDataType2Download, secsTransaction);
					InvalidSecsStructure(12, 16, secondary.Header);
					return;
				}
				waferMap.MapData = mapData;
				// On success the map, now holding its grid, is stored as the secondary's value for
				// application handlers.
				secondary.DataItem.Value = waferMap;
				FireSecondaryEvent(SecondaryEventType.MapDataType2Download, secsTransaction);
			}
		}
		#endregion
		#endregion

        ///////////////////////////////////////////////////////////////////////////
        //ProcessPrimaryMessages
        //  Description:
        //      Dispatches a received primary message to its handler.  Current list includes:
        //      S1F13, S1F17, S1F3, S1F11, S1F15, S2F13, S2F15, S2F17, S2F21
        //      S2F23, S2F29, S2F31, S2F33, S2F35, S2F37, S2F41, S2F43, S2F49
        //      S5F3, S5F5, S5F7, S6F15, S6F19, S6F23, S7F3, S7F17, S7F19
        ///////////////////////////////////////////////////////////////////////////
		protected virtual void ProcessPrimaryMessages(SECsManagerEventArgs e)
		{
			// Virtual so a subclass can take over or add messages; names with no case here go to
			// the base class handler.
			switch (e.EventName)
			{
				case ("S1F13"):
					ProcessCommunicationRequest(e.Transaction);
					break;
				case ("S1F17"):
					ProcessOnLineRequest(e.Transaction);
					break;
				case ("S1F3"):
					ProcessStatusVariableRequest(e.Transaction);
					break;
				case ("S1F11"):
					ProcessSVNamelistRequest(e.Transaction);
					break;
				case ("S1F15"):
					ProcessOffLineRequest(e.Transaction);
					break;
				case ("S2F13"):
					ProcessEquipmentConstantRequest(e.Transaction);
					break;
				case ("S2F15"):
					ProcessNewEquipmentConstantSend(e.Transaction);
					break;
				case ("S2F17"):
					ProcessDefDateTimeRequest(e.Transaction);
					break;
				case ("S2F21"):
					ProcessEquipmentRemoteCommand(e.Transaction);
					break;
				case ("S2F23"):
					ProcessTraceInitialization(e.Transaction);
					break;
				case ("S2F29"):
					ProcessEquipmentConstantNamelistRequest(e.Transaction);
					break;
				case ("S2F31"):
					{	// HOST CAN CHANGE THE TIME ON THE EQUIPMENT
						try
						{
							// TIME must match the configured format: 12 characters for the short
							// one, 16 for the long one. Other lengths, or a length that does not
							// match the format, answer TIACK 1.
							string str = e.Transaction.Primary.DataItem[0].ToString();
							int year;
							int month;
							int day;
							int hour;
							int minute;
							int second;
							if (str.Length == 12 && 
								EquipmentModel.Clock.timeFormat == TimeFormatType.yymmddhhmmss)
							{
								year = Convert.ToInt32(str.Substring(0, 2));
								month = Convert.ToInt32(str.Substring(2, 2));
								day = Convert.ToInt32(str.Substring(4, 2));
								hour = Convert.ToInt32(str.Substring(6, 2));
								minute = Convert.ToInt32(str.Substring(8, 2));
								second = Convert.ToInt32(str.Substring(10, 2));
								// Two-digit years are placed in the 2000s, so "99" becomes 2099.
								if ((year >= 00) && (year <= 99))
									year = 2000 + year;
							}
							else if (str.Length == 16 &&
									 EquipmentModel.Clock.timeFormat == TimeFormatType.yyyymmddhhmmsscc)
							{
								year = Convert.ToInt32(str.Substring(0, 4));
								month = Convert.ToInt32(str.Substring(4, 2));
								day = Convert.ToInt32(str.Substring(6, 2));
								hour = Convert.ToInt32(str.Substring(8, 2));
								minute = Convert.ToInt32(str.Substring(10, 2));
								second = Convert.ToInt32(str.Substring(12, 2));
							}
							else
							{
								this.ActivityTrace(Severity.Error, "Unknown or invalid time format");
								SECsMessage messageTime = Services.ControlDiagnostic.DateTimeSetReply(1);
								SendReply(messageTime, e.Transaction.Id);
								// break inside the try leaves the switch after the refusal has
								// been sent.
								break;
							}
							ActivityTrace(Severity.Info, "Received datetime setting from Host");
							// Hundredths in the long form are ignored and 0 is passed as
							// milliseconds. ClockChanged is raised after the reply either way,
							// with the error text on failure.
							ClockSetting.SetDateTime(year, month, day, hour, minute, second, 0);
							SECsMessage message = Services.ControlDiagnostic.DateTimeSetReply(0);
							SendReply(message, e.Transaction.Id);
							OnGEMClockChange(new SECsClockEventArgs(true,null));
						}
						catch (Exception ex)
						{
							SECsTracer.Error("Error in S2F31Request: " + ex.Message);
							SECsMessage message = Services.ControlDiagnostic.DateTimeSetReply(1);
							SendReply(message, e.Transaction.Id);
							ActivityTrace(Severity.Error, ex.Message);
							OnGEMClockChange(new SECsClockEventArgs(true,ex.Message));
							return;
						}
					}
					break;
				// 1. Deletes all previously defined reports and unlinks associated EVs.
				// 2. Deletes a previously defined report.
				// 3. Defines a new report and links EVs to it.
				case ("S2F33"):
				{
					// S2F33 carries DATAID and a list of report definitions, each an RPTID with a
					// list of variable ids.
					if (e.Transaction.Primary.DataItem.Count != 1)
					{
						InvalidSecsStructure(2, 33, e.Transaction.Primary.Header);
						return;
					}
					if (e.Transaction.Primary.DataItem[0].Count != 2)
					{
						InvalidSecsStructure(2, 33, e.Transaction.Primary.Header);
						return;
					}
					SECsMessage reply = null;
					#region Define Report 0
					// An empty definition list deletes every report and clears every CEID's report
					// links.
					if (e.Transaction.Primary.DataItem[0][1].Count == 0)//Command 1
					{
						// 1. Deletes all previously defined reports and unlinks associated EVs.
						ActivityTrace(Severity.Info, "Received delete all report definitions and associated links from Host.");
						EquipmentModel.DataCollections.RPTIDs.Clear();
						for (int ceidIndex = 0; ceidIndex < this.EquipmentModel.DataCollections.CEIDs.Count ; ceidIndex++)
						{
							EquipmentModel.DataCollections.CEIDs[ceidIndex].RPTIDCollection.Clear();
						}
						reply = Services.ControlDiagnostic.DefineReportAcknowledge(0); //DRACK
						SendReply(reply, e.Transaction.Id);
					}
					#endregion
					else
					{
						RPTIDCollection newReports = new RPTIDCollection();
						for (int added = 0; added < e.Transaction.Primary.DataItem[0][1].Count; added++)
						{
							// newReports is cleared on each entry, so it holds at most the single
							// report defined by that entry.
							newReports.Clear();
							SECsDataItem item = e.Transaction.Primary.DataItem[0][1][added];
							if (item.Count != 2)
							{
								InvalidSecsStructure(2, 33, e.Transaction.Primary.Header);
								return;
							}
							#region Defind Report 1
							// An empty variable list deletes that report: its variables are
							// cleared, it is unlinked from every CEID, then removed.
							if (item[1].Count == 0)//Command 2
							{
								// 2. Deletes a previously defined report.
								ActivityTrace(Severity.Info, "Received delete report and its linked to CEIDs from Host.");
								long reportId = item[0].ToLong();
                                Torrozo.Semi.Common.ToolModel.RPTID rptid = Services.DataCollection.GetReportById(reportId);
								if (rptid == null)
								{
									EquipmentModel.DataCollections.RPTIDs.RPTIDCollection.Remove(rptid);
									reply = Services.ControlDiagnostic.DefineReportAcknowledge(0); //DRACK
									SendReply(reply, e.Transaction.Id);
									return;
								}
								rptid.ReportVariableCollection.Clear();
								for (int i = 0; i < EquipmentModel.DataCollections.CEIDs.Count ; i++)
								{
									CEID ceid = EquipmentModel.DataCollections.CEIDs[i];
									for (int y = 0 ; y < ceid.RPTIDCollection.Count ; y++ )
									{
										RPTIDType linkedReport = ceid.RPTIDCollection[y];
										if (linkedReport.id == rptid.id)
										{
											ceid.RPTIDCollection.Remove(linkedReport);
										}
									}
								}
								EquipmentModel.DataCollections.RPTIDs.RPTIDCollection.Remove(rptid);
                                reply = Services.ControlDiagnostic.DefineReportAcknowledge(0); //DRACK
							} //Finish Command 2
							#endregion
							#region Define Report 3
							else//Command 3
							{
                                Torrozo.Semi.Common.ToolModel.RPTID rptid =
									new Torrozo.Semi.Common.ToolModel.RPTID();
								rptid.id = item[0].ToLong();
								// Redefining an existing RPTID answers DRACK 3 and stops. Entries
								// earlier in the same message have already been applied.
								for (int i = 0; i < EquipmentModel.DataCollections.RPTIDs.Count; i++)
								{
									if (EquipmentModel.DataCollections.RPTIDs[i].id == rptid.id)
									{
										ActivityTrace(Severity.Warning, "Report: "+rptid.id+" is already defined");
                                        reply = Services.ControlDiagnostic.DefineReportAcknowledge(3); //DRACK	
										SendReply(reply, e.Transaction.Id);
										return;
									}
								}
								for (int var = 0; var<item[1].Count; var++)
								{
									// Each variable id must be an SV, EC or DV in the model; the
									// first unknown one answers DRACK 4 and stops.
									ReportVariable rv = this.GetReportVariable(item[1][var].ToLong());
									if (rv == null)
									{
										ActivityTrace(Severity.Error, "Variable: "+
											item[1][var].ToString()+
											" in ReportId: "+
											rptid.id+" is not defined in Tool Model");
										reply = Services.ControlDiagnostic.DefineReportAcknowledge(4); //DRACK
										SendReply(reply, e.Transaction.Id);
										return;
									}
									rptid.ReportVariableCollection.Add(rv);
								}
								// Host-defined reports without a name get one from their id, so
								// report 5 becomes "HostDefinedReport_5".
								if(rptid.logicalName == "")
									rptid.logicalName = "HostDefinedReport_"+rptid.id.ToString();

								newReports.Add(rptid);
							}
							#endregion
							//End Report Command 3
							if (newReports != null && item[1].Count > 0)
							{
								string value = e.Transaction.Primary.DataItem[0][1][added][0].ToString();
								ActivityTrace(Severity.Info, "Received define report: ["+value+"] request from Host");
								for (int reportIndex = 0; reportIndex < newReports.Count; reportIndex++)
								{
									EquipmentModel.DataCollections.RPTIDs.Add(newReports[reportIndex]);
								}
								reply = Services.ControlDiagnostic.DefineReportAcknowledge(0); //DRACK
							}
						}
						// A single reply is sent after the loop, carrying the DRACK of the last
						// entry processed.
						SendReply(reply, e.Transaction.Id);
					}
				}
					break;
				case ("S2F35"):
				{
					if (e.Transaction.Primary.DataItem.Count != 1)
					{
						InvalidSecsStructure(2, 35, e.Transaction.Primary.Header);
						return;
					}
					if (e.Transaction.Primary.DataItem[0].Count != 2)
					{
						InvalidSecsStructure(2, 35, e.Transaction.Primary.Header);
						return;
					}
					// S2F35 pairs each CEID with a list of report ids: a non-empty list links
					// those reports and an empty list unlinks every report from that CEID.
					if (e.Transaction.Primary.DataItem[0][1].Count > 0)
						// To Link or Unlink a Report and CEIDs where
						//link definition is non zero and unlink is zero.
					{
						SECsDataItem links = e.Transaction.Primary.DataItem[0][1];
						CEIDCollection ceidCollection = new CEIDCollection();
						bool islinked = false;
						for(int i = 0; i < links.Count; i++)
						{
							SECsDataItem link = links[i];
							long ceidid = link[0].ToLong();
							if (link[1].Count == 0)
							{
								islinked = false;
								CEID ceid = Services.DataCollection.GetCeIdById(ceidid);
								if (ceid == null)
								{
									ActivityTrace(Severity.Error, "CEID: "+ceidid.ToString()+" is not defined in the Tool Model. Transaction is aborted");
									SECsMessage reply = Services.ControlDiagnostic.LinkEventReportAcknowledge(4); //LRACK
									SendReply(reply, e.Transaction.Id);
									return;
								}
								ceidCollection.Add(ceid);
							} 
								//If there is report list
							else
							{
								islinked = true;
								CEID ceid = Services.DataCollection.GetCeIdById(ceidid);
								if (ceid == null)
								{
									ActivityTrace(Severity.Error, "CEID: "+ceidid.ToString()+" is not defined in the Tool Model. Transaction is aborted");
                                    SECsMessage reply = Services.ControlDiagnostic.LinkEventReportAcknowledge(4); //LRACK
									SendReply(reply, e.Transaction.Id);
									return;
								}
								// A CEID being linked is disabled and EventsEnabled is republished
								// before the checks below; the host enables it again with S2F37.
								ceid.enabled = false;
								SetAllCEIDStatus();
								// A CEID that already has links is refused with LRACK 4 and stops.
								// Links added for earlier CEIDs in the same message remain.
								if (ceid.RPTIDCollection.Count != 0)
								{
									ActivityTrace(Severity.Error, "Denied. CEID: "+ceidid.ToString()+" link already defined. Transaction is aborted");
                                    SECsMessage reply = Services.ControlDiagnostic.LinkEventReportAcknowledge(4); //LRACK
									SendReply(reply, e.Transaction.Id);
									return;
								}
								for (int j = 0; j < link[1].Count; j++)
								{
									SECsDataItem reportItem = link[1][j];
									long reportId = reportItem.ToLong();
									Torrozo.Semi.Common.ToolModel.RPTID report = 
										Services.DataCollection.GetReportById(reportId);
									// An unknown report id answers LRACK 5 and stops, after the
									// CEID's earlier report ids in the list have already been
									// linked.
									if (report == null)
									{
										ActivityTrace(Severity.Error, "Denied. RPTID: "+reportItem.ToString()+" link already defined. Transaction is aborted");
                                        SECsMessage reply = Services.ControlDiagnostic.LinkEventReportAcknowledge(5); //LRACK
										SendReply(reply, e.Transaction.Id);
										return;
									}
                                    ceid.RPTIDCollection.Add(report);
								}
								ceidCollection.Add(ceid);
							}
						}
						// islinked holds the kind of the last entry only, so the unlinks collected
						// in ceidCollection are cleared only when the final entry was an unlink.
						if (islinked)
						{
							ActivityTrace(Severity.Info, "Received Link Event Report request from Host");
                            SECsMessage reply = Services.ControlDiagnostic.LinkEventReportAcknowledge(0); //LRACK
							SendReply(reply, e.Transaction.Id);
						}	
						else
						{
							ActivityTrace(Severity.Info, "Received Unlink Event Report request from Host");
							for (int i = 0; i < ceidCollection.Count; i++)
							{
								Torrozo.Semi.Common.ToolModel.CEID ceid = ceidCollection[i];
								ceid.RPTIDCollection.Clear();
							}
							SECsMessage reply = Services.ControlDiagnostic.LinkEventReportAcknowledge(0); //LRACK
							SendReply(reply, e.Transaction.Id);
						}
						if (islinked)
						{
							FirePrimaryEvent(PrimaryEventType.LinkEventReportRequest,
								e.Transaction.Primary, e.Transaction.Id);
						}
						else
							FirePrimaryEvent(PrimaryEventType.UnlinkEventReportRequest,
								e.Transaction.Primary, e.Transaction.Id);
					}
				}
					break;
				case ("S2F37"):
					// EnableEvents
				{
					if (e.Transaction.Primary.DataItem.Count != 1)
					{
						InvalidSecsStructure(2, 37, e.Transaction.Primary.Header);
						return;
					}
					if (e.Transaction.Primary.DataItem[0].Count != 2)
					{
						InvalidSecsStructure(2, 37, e.Transaction.Primary.Header);
						return;
					}
					// CEED true enables and false disables; an empty CEID list applies it to every
					// event.
					bool enableEvents = e.Transaction.Primary.DataItem[0][0].ToBoolean();
					if (e.Transaction.Primary.DataItem[0][1].Count == 0)
					{
						// Enable all events
						for (int ceidCount = 0; ceidCount <
							 EquipmentModel.DataCollections.CEIDs.CEIDCollection.Count; ceidCount++)
						{
							Torrozo.Semi.Common.ToolModel.CEID ceid =
								EquipmentModel.DataCollections.CEIDs[ceidCount];
							ceid.enabled = enableEvents;
						}
						if (enableEvents)
						{
							ActivityTrace(Severity.Info, "Received enable all events request from Host");
						}
						else
						{
							ActivityTrace(Severity.Info, "Received disable all events request from Host");
						}
					}
					else //Ceids specified
					{
						ActivityTrace(Severity.Info, "Received enable events request from Host");
						for (int ceidIndex = 0; ceidIndex <
							 e.Transaction.Primary.DataItem[0][1].Count; ceidIndex++)
						{
							// Enable selected events
							long ceidId = e.Transaction.Primary.DataItem[0][1][ceidIndex].ToLong();
							Torrozo.Semi.Common.ToolModel.CEID ceid =
								Services.DataCollection.GetCeIdById(ceidId);
							// The first unknown CEID answers ERACK 1 and stops, after earlier
							// CEIDs in the list have already been changed and without republishing
							// EventsEnabled.
							if (ceid == null)
							{
								SECsMessage reply =
                                    Services.ControlDiagnostic.EnableEventReportAcknowledgement(1);
								SendReply(reply, e.Transaction.Id);
								return;
							}
							else
							{
								ceid.enabled = enableEvents;
							}
						}
					}
					SECsMessage acknowledge = Services.ControlDiagnostic.EnableEventReportAcknowledgement(0);
					SendReply(acknowledge, e.Transaction.Id);
					// EventsEnabled is republished and the model persisted after ERACK 0 has been
					// sent.
					SetAllCEIDStatus();
					if (enableEvents)
					{
						FirePrimaryEvent(PrimaryEventType.EventsEnabled,
							e.Transaction.Primary, e.Transaction.Id);
					}
					else
						FirePrimaryEvent(PrimaryEventType.EventsDisabled,
							e.Transaction.Primary, e.Transaction.Id);
				}
					break;
				case ("S2F41"):
					this.ProcessHostCommandRequest(e.Transaction);
					break;
				case ("S2F43"):
					ProcessResetSpoolingRequest(e.Transaction);
					break;
				case ("S2F49"):
					ProcessEnhancedRemoteCommand(e.Transaction);
					break;
				case ("S5F3"):
					ProcessAlarmEnableDisable(e.Transaction);
					break;
				// List Alarm Request
				case ("S5F5"):
					ProcessListAlarms(e.Transaction);
					break;
				// Enabled Alarm List Request
				case ("S5F7"):
					ProcessListEnabledAlarm(e.Transaction);
					break;
				// Event Report Request
				case ("S6F15"):
					ProcessEventReportRequest(e.Transaction);
					break;
				// Request Individual Report
				case ("S6F19"):
					this.ProcessIndividualReportRequest(e.Transaction);
					break;
				// Request to Enable or Purge Spooling
				case ("S6F23"):
					ProcessSpoolingControlRequest(e.Transaction);
					break;
				case ("S7F3"):
					// S7F3 is accepted only after this controller has sent an S7F2 with grant 0.
					// Otherwise it answers PPACK 1 and the base handler never sees the message.
					if (!this.isAllPPDataReply)
					{
						SECsMessage messageReq = Services.ProcessProgram.ProcessProgramAcknowledge(1);
						SendReply(messageReq, e.Transaction.Id);
						break;
					}
					base.OnSECsPrimaryNotification(this, e);
					break;
				case ("S7F17"):
					// When automatic handling is off in the tool model, S7F17 and S7F19 go to the
					// base class instead of the built-in handlers.
					if (!EquipmentModel.ProcessProgram.autoHandleS7F17)
					{
						base.OnSECsPrimaryNotification(this, e);
						break;
					}
					ProcessDeleteProcessProgramRequest(e.Transaction);
					break;
				case ("S7F19"):
					if(!EquipmentModel.ProcessProgram.autoHandleS7F19)
					{
						base.OnSECsPrimaryNotification(this, e);
						break;
					}
					ProcessAllProcessProgramRequest(e.Transaction);
					break;
				default:
					base.OnSECsPrimaryNotification(this, e);
					break;
			} // end switch
		}
        ///////////////////////////////////////////////////////////////////////////
        //ProcessSecondaryMessages
        //  Description:
        //      This function is called when a secondary message is received. The event
        //      arguments contain a parameter e.EventName, that carries the name
        //      of the message i.e.: "S12F4". This methods determines the function
        //      that processes the message.
        ///////////////////////////////////////////////////////////////////////////
		protected virtual void ProcessSecondaryMessages(SECsManagerEventArgs e)
		{
			// Exceptions thrown by the S12 handlers, including WaferMappingException, end up here
			// and are only logged.
			try
			{
				switch (e.EventName)
				{
					case ("S1F14"):
						{
							// COMMACK 0 in the S1F14 moves the link to EnabledCommunicating, which
							// ends the retry loop. A non-zero value leaves the state unchanged, so
							// timer_Elapsed keeps resending S1F13.
							int commAck = e.Transaction.Secondary.DataItem[0][0].ToInt();
							if (commAck == 0)
							{
								SetCommunicationState(CommunicationState.EnabledCommunicating);
							}
						}
						break;
					case ("S12F2"):  // MapSetupDataAck
						S12F2Request(e);
						break;
					case ("S12F4"):  // MapSetupDataReply
						MapSetupDataAck(e);
						break;
					case ("S12F6"):  // MapTransmitGrant
						MapTransmitGrant(e);
						break;
					case ("S12F10"): // MapDataType2Ack
						MapDataType2Ack(e.Transaction);
						break;
					case ("S12F16"): // MapDataType2Download
						MapDataType2Download(e.Transaction);
						break;
					default:
						base.OnSECsSecondaryNotification(this, e);
						break;
				}
			}
			catch (Exception ex)
			{
				SECsTracer.Error("Error in Secondary event Handler: " + e.EventName);
				SECsTracer.Error(ex.Message);
			}
		}
		#region Event Invocation
		/// <summary>
		/// These invokers pass null event args; subscribers read the new state through the public
		/// properties.
		/// </summary>
		protected virtual void OnGEMCommunicationStateChange()
		{
			if (this.communicationStateChangedEvent != null)
				this.communicationStateChangedEvent(this, null);
		}
		protected virtual void OnGEMControlStateChange()
		{
			if (this.controlStateChangedEvent != null)
				this.controlStateChangedEvent(this, null);
		}
		protected virtual void OnGEMProcessingStateChange()
		{
			if (this.processingStateChangedEvent != null)
				this.processingStateChangedEvent(this, null);
		}
		protected virtual void OnGEMSpoolingStateChange()
		{
			if (this.spoolingStateChangedEvent != null)
				this.spoolingStateChangedEvent(this, null);
		}
		protected virtual void OnGEMClockChange(SECsClockEventArgs args)
		{
			if (this.clockEvent != null)
				this.clockEvent(this, args);
		}
		protected virtual void OnGEMRemoteCommand(SECsRemoteCommandEventArgs args)
		{
			if (this.remoteCommand != null)
				this.remoteCommand(this, args);
		}
		#endregion
		#endregion

        ///////////////////////////////////////////////////////////////////////////
        //PurgeSpooling
        // Description:
        //  purge Spooling Queue
        ///////////////////////////////////////////////////////////////////////////
		private void PurgeSpooling()
		{
			// Purging works only while spooling is Active. It empties the queue, returns to
			// Inactive and SpoolLoadNotFull, and persists the empty queue; SpoolCountTotal is left
			// as it was.
			ActivityTrace(Severity.Info, "Received Host requests to purge spooling data");
			if (SpoolingState == SpoolingState.Active)
			{
				SpoolData.Clear();
				SetSpoolingState(SpoolingState.Inactive);
				SetSpoolingSubState(SpoolingSubState.SpoolLoadNotFull);
				this.SetAttribute(GEMVariables.SpoolCountActual, AttributeType.SV, SpoolData.Count.ToString());
				this.queueSerializer.Serialize(SpoolData, SpoolDataPersistFile);
			}
			else
			{
				ActivityTrace(Severity.Warning, "SpoolingState is not Active");
			}
		}
		//GET VALUE FROM CURRENT ATTRIBUTE VALUE
		private long GetAttributeValue(string name, AttributeType type)
		{
			// An empty or missing attribute reads as 0; non-numeric text makes Convert.ToInt64
			// throw to the caller.
			string value = GetAttribute(name, type);
			long returnValue = 0;
			if (value != "" &&
				value != null)
			{
				returnValue = Convert.ToInt64(value);
			}
			return returnValue;
		}
		private bool GetAttributeBoolValue(string name, AttributeType type)
		{
			// Only "True" or "False" in any case parse; empty, missing or other text all give
			// false, since the parse error is caught.
			string value = GetAttribute(name, type);
			bool returnValue = false;
			try
			{
				if (value != "" &&
				value != null)
				{
					returnValue = Convert.ToBoolean(value);
				}
			}
			catch { }
			return returnValue;
		}
        ///////////////////////////////////////////////////////////////////////////
        //QueueMessage
        // Description:
        //  Queue spoolable messages and save to persist file
        ///////////////////////////////////////////////////////////////////////////
		private void QueueMessage(SECsMessage message)
		{
			// Messages are queued only while spooling is Active; in any other spooling state they
			// are logged and dropped.
			if (this.SpoolingState != SpoolingState.Active)
			{
				ActivityTrace(Severity.Warning, "Spooling is Inactive or not Enabled");
				return;
			}
			string stream = "S" + message.Stream.ToString() + "F" + message.Function.ToString();
			// A message is spoolable when its exact "SxFy" or its stream wildcard "SxF*" was
			// registered by S2F43; anything else is dropped.
			if (!SpoolStreamFunction.Contains(stream) &&
				!SpoolStreamFunction.Contains("S" + message.Stream.ToString() + "F*"))
			{
				ActivityTrace(Severity.Warning, "Message: " + stream + " is not enabled for Spooling");
				return;
			}
			long maxQueLength = GetAttributeValue(GEMVariables.MaxSpoolCapacity,AttributeType.EC);
			bool overWriteQue = GetAttributeBoolValue(GEMVariables.OverWriteSpool, AttributeType.EC);
			// A MaxSpoolCapacity of 0 or unset means a capacity of 200.
			if (maxQueLength == 0)//Use fixed value
				maxQueLength = 200;
			// At capacity the sub state becomes SpoolLoadFull and SpoolFullTime is stamped from
			// Clock. With OverWriteSpool the oldest message is discarded so, at 200 queued, the
			// count stays 200; without it the new message is discarded.
			if (SpoolData.Count >= maxQueLength)
			{
				SetSpoolingSubState(SpoolingSubState.SpoolLoadFull);
				string currentTime = GetAttribute(GEMVariables.Clock, AttributeType.SV);
				SetAttribute(GEMVariables.SpoolFullTime, AttributeType.SV, currentTime);
				ActivityTrace(Severity.Info, "OverWriteSpool: " + overWriteQue.ToString());
				if (overWriteQue)
				{
					SECsMessage discard = (SECsMessage)SpoolData.Dequeue();
					ActivityTrace(Severity.Info, "Discard first message: S" + discard.Stream.ToString() + "F" + discard.Function.ToString());
					SpoolData.Enqueue(message);
					ActivityTrace(Severity.Info, "Message: " + stream + " is spooled." + "State: " + this.SpoolingState.ToString() + "/" + this.CommunicationState.ToString());
				}
				else
				{
					ActivityTrace(Severity.Info, "Discard new message: S" + message.Stream.ToString() + "F" + message.Function.ToString());
				}
			}
			else
			{
				SpoolData.Enqueue(message);
				ActivityTrace(Severity.Info, "Message: " + stream + " is spooled." + "State: " + this.SpoolingState.ToString() + "/" + this.CommunicationState.ToString());
			}
			// SpoolCountTotal rises on every call that gets this far, including when the new
			// message was discarded because the queue was full.
			long spoolCountTotal =GetAttributeValue(GEMVariables.SpoolCountTotal,AttributeType.SV);
			spoolCountTotal++;													  
			this.SetAttribute(GEMVariables.SpoolCountActual, AttributeType.SV, SpoolData.Count.ToString());
			this.SetAttribute(GEMVariables.SpoolCountTotal, AttributeType.SV, spoolCountTotal.ToString());
			// The whole queue is persisted after each call, so spooled messages are restored by
			// InitializeSpooling after a restart.
			this.queueSerializer.Serialize(SpoolData, SpoolDataPersistFile);// save queue to PersistFile to ensure spooled data not lost when restart
		}
        ///////////////////////////////////////////////////////////////////////////
        //TransmitSpoolingData
        // Description:
        //		Retransmit Spooling Message
        ///////////////////////////////////////////////////////////////////////////
		private void TransmitSpoolingData()
		{
			if (SpoolingState == SpoolingState.Active)
			{
				// A MaxSpoolTransmit of 0 sends everything. Otherwise at most that many messages
				// go per S6F23, so a limit of 5 with 8 queued sends 5 and leaves 3 for the next
				// request.
				long limitNumber = GetAttributeValue(GEMVariables.MaxSpoolTransmit,AttributeType.EC);
				SetSpoolingSubState(SpoolingSubState.SpoolUnloadOutputTransmit);
				int i=0;
				while (SpoolData.Count > 0)
				{
					if(limitNumber==0 || i< limitNumber) //zero means no limit
					{
						SECsMessage message = (SECsMessage)SpoolData.Dequeue();
						string str = "S" + message.Stream.ToString() + "F" + message.Function.ToString();
						ActivityTrace(Severity.Info, "Despooling message: " + str + ". Wait: " + message.NeedReply.ToString());
						if (message.NeedReply)
						{
							// base.SendAndWait and base.Send are used because this class's
							// overrides would put the message straight back into the queue while
							// spooling is still Active.
							SECsMessage reply = base.SendAndWait(message, 10);
							if(reply == null)
							{
								SECsTracer.Verbose("Spooling Failed");
								SECsMessage failMessage = Services.DataCollection.EventReportSend(GEMEvents.SpoolingFailed);
								base.Send(failMessage);
								SetSpoolingSubState(SpoolingSubState.SpoolUnloadNoOutput);
								// The message that got no reply has already been dequeued and is
								// not put back. SpoolingFailed is sent through base.Send, skipping
								// the CEID check and the spool.
								break;//quit if one message fails
							}
						}
						else
						{
							base.Send(message);
						}
						i++;
					}
					else 
					{
						// When the limit is reached the sub state becomes SpoolUnloadNoOutput, and
						// the remaining count and queue are persisted before returning.
						SetSpoolingSubState(SpoolingSubState.SpoolUnloadNoOutput);
						if (SpoolData.Count == 0)
						{
							SetSpoolingState(SpoolingState.Inactive);
							SetSpoolingSubState(SpoolingSubState.SpoolLoadNotFull);
							SECsMessage eventMessage = Services.DataCollection.EventReportSend(GEMEvents.SpoolingDeactivated);
							if (eventMessage != null)
							{
								Send(eventMessage);
							}
						}
						SetAttribute(GEMVariables.SpoolCountActual, AttributeType.SV, SpoolData.Count.ToString());
						this.queueSerializer.Serialize(SpoolData, SpoolDataPersistFile);
						return ;
					} // i == limitNumber
				}
		    	// Once the queue is empty, spooling returns to Inactive before the
		    	// SpoolingDeactivated report is sent, so this Send lets the report through instead
		    	// of queueing it.
		    	if (SpoolData.Count == 0)
				{
					SetSpoolingState(SpoolingState.Inactive);
					SetSpoolingSubState(SpoolingSubState.SpoolLoadNotFull);
					SECsMessage eventMessage = Services.DataCollection.EventReportSend(GEMEvents.SpoolingDeactivated);
					if (eventMessage != null)
					{
						Send(eventMessage);
					}

				}
				SetAttribute(GEMVariables.SpoolCountActual, AttributeType.SV, SpoolData.Count.ToString());
				this.queueSerializer.Serialize(SpoolData, SpoolDataPersistFile);
			}
		}
    
		public override void Send(SECsMessage message)
		{
			// Null messages are ignored, which lets callers pass the result of a builder that
			// found nothing.
			if (message == null)
				return;
			string stream = "S" + message.Stream.ToString() + "F" +
				message.Function.ToString();

			// Event reports (S6F11) are dropped when their CEID is disabled, sent while spooling
			// is Inactive and queued otherwise. Other messages are queued only while spooling is
			// Active and the stream is not 1, so S1F1 and S1F13 always go out.
			if(stream == "S6F11")
			{
				if(!CheckEventEnabled(ref message))
					return;
				if(this.SpoolingState == SpoolingState.Inactive)
				{
					base.Send(message);
				}
				else
				{
					QueueMessage(message);
				}
			}
			else if( message.Stream != 1 && SpoolingState == SpoolingState.Active )
			{
				QueueMessage(message);
			}
			else
			{
				base.Send(message);
			}
		}

		public override SECsMessage SendAndWait(SECsMessage message)
		{
			if ( message != null )
			{
				// Uses a wait of 10, in the base class's units, when none is given.
				return SendAndWait(message, 10);
			}
			return null;
		}

		public override SECsMessage SendAndWait(SECsMessage message, int maxWait)
		{
			if ( message != null )
			{
				string stream = "S" + message.Stream.ToString() + "F" +
					message.Function.ToString();

				// Same routing as Send. A message that is queued or dropped returns null, which
				// callers cannot tell apart from a timeout.
				if(stream == "S6F11")
				{
					if(!CheckEventEnabled(ref message))
						return null;
					if(this.SpoolingState == SpoolingState.Inactive)
					{
						return base.SendAndWait(message, maxWait);
					}
					else
					{
						QueueMessage(message);
					}
				}
				else if ( message.Stream != 1 && this.SpoolingState == SpoolingState.Active )
				{
					QueueMessage(message);
				}
				else
				{
					return base.SendAndWait(message, maxWait);
				}
			}
			return null;
		}

		public override void SendReply(SECsMessage reply, int transactionId)
		{
			if( reply != null)
			{
				string stream = "S" + reply.Stream.ToString() + "F" +
					reply.Function.ToString();
				// Watches outgoing replies: an S7F2 whose first byte (the grant) is 0 allows the
				// next S7F3, and any S7F4 closes that permission again. The S7F2 value is cast to
				// a byte array.
				if(stream == "S7F2")
				{
					byte[] result = (byte[])reply.DataItem[0].Value;
					if(result[0] == 0)
					{
						isAllPPDataReply = true;
					}
				}
				else if(stream == "S7F4")
				{
					isAllPPDataReply = false;
				}
				base.SendReply(reply, transactionId);
			}
		}
	}
}
