/*
 * Drives one SECS connection from a tool model. Initialize reads the model XML, sets up the
 * tracer, builds an HSMS or RS232 compiler in Open and subscribes its four notification events,
 * and Connect then opens the link. Incoming primary messages are routed by their "SxFy" name to
 * handlers that either answer at once (S1F1, S2F17, S5F1, S6F11) or rename and parse the items and
 * raise PrimaryMessageIn so a subscriber can answer with SendReply; unlisted ones are raised as
 * custom requests and stream 9 is only traced. Replies, whether pushed by the compiler or
 * collected by SendAndWait's polling, pass through FireSecondaryReply, which checks their shape,
 * rebuilds them with named items or typed objects and raises SecondaryMessageIn, and malformed
 * input gets an S9F7 or a warning trace and a null result. The model also backs reading and
 * writing of status variables, equipment constants and data variables, and a license failure
 * recorded during Initialize makes every later Connect throw.
 */
using System;
using System.Collections;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;

using Torrozo.Semi.Compiler;
using Torrozo.Semi.Common;
using Torrozo.Semi.Common.ToolModel;
using Torrozo.Semi.Common.Lkm;
using Torrozo.Semi.Application.Objects;
using Torrozo.Semi.Application.Objects.ProcessManagement;
using Torrozo.Semi.Application.Objects.ObjectService;
using Torrozo.Semi.Application.Exceptions;
using Torrozo.Semi.Application.MessageServices;

using Torrozo.Semi.Compiler.Protocols;
using Torrozo.Semi.Compiler.Common;
using System.Runtime.CompilerServices;

namespace Torrozo.Semi.Application.SecsToHost
{

    /// <summary>
    /// Implements IEquipmentController and, through ComSourceInterfaces, names
    /// ICOMGEMControllerEvents as the event source interface for COM clients. One instance holds a
    /// single compiler in _secsCompiler at a time; ReInitialize disposes it and builds a
    /// replacement from the same in-memory model.
    /// </summary>
    [ComSourceInterfaces(typeof(ICOMGEMControllerEvents))]    
    public class EquipmentController : IEquipmentController
    {        
        /// <summary>
        /// The delegate types below carry the controller as sender. ComVisible(false) keeps them
        /// out of the COM type surface, so COM clients only see the events declared on the source
        /// interface named on the class.
        /// </summary>
        [ComVisible(false)]
        public delegate void SECsEventHandler(object sender, SECsEventArgs e);
        [ComVisible(false)]
        public delegate void SECsPrimaryInEventHandler(object sender, SECsPrimaryInEventArgs e);
        [ComVisible(false)]
        public delegate void SECsSecondaryInEventHandler(object sender, SECsSecondaryInEventArgs e);
        [ComVisible(false)]
        public delegate void SECsMessageActivityEventHandler(object sender, SECsMessageActivityEventArgs e);  

        private delegate void AsyncSendCaller(SECsMessage message);

        /// <summary>
        /// Marker text that the shown handlers compare item values against to detect an empty item:
        /// an ALCD in S5F6/S5F8 or a LINKID in S14F20 equal to this string aborts the conversion
        /// with an error trace.
        /// </summary>
        public const string SECsNull = "*null*";

        protected const string SV = "Status Variable";
        protected const string EC = "Equip Constant";

        /// <summary>
        /// Created by Open and replaced by ReInitialize. Every send, reply, transaction ID and
        /// reply poll goes through it, so Connect, Disconnect, Dispose and the LoggerTimeFormat
        /// setter can only be used after Initialize has run.
        /// </summary>
        protected SECsCompiler _secsCompiler;
        private string _toolModelXmlFile;
        private string _logFilePath;
        /// <summary>
        /// Filled by deserializing the tool model in Initialize. OnLicenseExpired sets it to null,
        /// after which every property and handler that reads the model throws
        /// NullReferenceException.
        /// </summary>
        private Equipment _equipmentModel;        
        /// <summary>
        /// Set only after Initialize or ReInitialize has finished building and hooking the
        /// compiler; Initialize skips the whole load when it is already true.
        /// </summary>
        private bool _initialized = false;        
        /// <summary>
        /// Copied into each new transaction's Tag by CreateTransaction and reset to an empty string
        /// by EnqueueTransaction and ReplyOutStream. A value set through Tag therefore travels with
        /// the next transaction created; an incoming S1F1, S2F17, S5F1 or S6F11 that is answered
        /// first clears it.
        /// </summary>
        private object _tag;
        /// <summary>
        /// Set by OnLicenseExpired; while true, CreateTransaction and CreateMessage throw
        /// LicenseExpiresException, which stops all outgoing traffic built through them.
        /// </summary>
        private bool _disposed = false;        
        /// <summary>
        /// Counter behind GetDataId: the first call returns 100, the next 101, and so on.
        /// </summary>
        private long _dataId = 100;        
        /// <summary>
        /// Created in Initialize; PersistEquipmentModel uses the same instance to write the model
        /// back to _toolModelXmlFile.
        /// </summary>
        private SECsSerializer _serializer;        
        private Queue _queue;
        /// <summary>
        /// Updated from the compiler's Connected and Disconnected notifications; Connect skips the
        /// compiler call while it is true.
        /// </summary>
        private bool _isConnected;
        /// <summary>
        /// Both logger flags are copied from the model's Logger section in Open; the public
        /// SmlLogger and SecsLogger setters discard what is assigned.
        /// </summary>
        private bool _isSmlLogger;
        private bool _isSecsLogger;
        private string _loggerTimeFormat;      
        /// <summary>
        /// Built on first use of Services from whatever EquipmentModel holds at that moment and
        /// kept afterwards.
        /// </summary>
        private MessageServiceManager _services;
        /// <summary>
        /// Backing delegates for the three public events below; the custom add/remove accessors
        /// update these fields, and the On... methods invoke them.
        /// </summary>
        private SECsPrimaryInEventHandler PrimaryMessageInEvent;
        private SECsSecondaryInEventHandler SecondaryMessageInEvent;
        private SECsMessageActivityEventHandler MessageActivityEvent;
        /// <summary>
        /// When true, ValidateLicenseEnvironment shows its warning and error text in a message box
        /// as well as tracing it.
        /// </summary>
        private bool _showTrialMessageBox = true;
        /// <summary>
        /// Registry path, value names and raw stored values read by ReadRegistry;
        /// ValidateLicenseCode decrypts, updates and writes back through these fields.
        /// </summary>
        private string _regPathToFileName;
        private string _serialCodeKey;
        private string _activationCodeKey;
        private string _remainCountRegKey;
        private string _serialCode;
        private string _activationCode;
        private string _remainCount;
        /// <summary>
        /// Non-empty means a license failure text was recorded by ValidateLicenseEnvironment;
        /// ValidatingLicense, called from Connect, then shows it and throws.
        /// </summary>
        private string _validationInfo = "";      

        /// <summary>
        /// Only consulted in ValidateLicenseEnvironment; ValidatingLicense shows its message box
        /// regardless of this setting.
        /// </summary>
        public bool ShowTrialMessageBox
        {
            get { return this._showTrialMessageBox; }
            set { this._showTrialMessageBox = value; }
        }

        /// <summary>
        /// Handles an incoming S1F1. Subscribers get an AreYouThereRequest event carrying a freshly
        /// made S1F1 rather than the received one, and the reply is built here, so a subscriber
        /// does not need to answer.
        /// </summary>
        private void OnEstablishCommunicationsRequest(SECsTransaction transaction)
        {           
            // CreateMessage throws LicenseExpiresException once _disposed is set, so after expiry
            // an incoming S1F1 gets no reply.
            SECsMessage lSelfPrimary = CreateMessage(true, 1, 1);
            
            FirePrimaryEvent(PrimaryEventType.AreYouThereRequest, lSelfPrimary, transaction.Id);
            string lMDLNName = EquipmentModel.Nameable.model;
            string lSOFTREVName = EquipmentModel.Nameable.softwareRev;
            // MDLN and SOFTREV come from the model's Nameable section, not from the message;
            // Services.EquipmentStatus.OnlineData assembles the reply body.
            SECsMessage lSecondaryMessage = Services.EquipmentStatus.OnlineData(lMDLNName, lSOFTREVName);                        
            transaction.Secondary = lSecondaryMessage;
            
            // Events are raised synchronously, so this reply is sent only after every
            // PrimaryMessageIn handler has returned; a slow handler delays the S1F2.
            ReplyOutStream(transaction);            
        }

        /// <summary>
        /// The setter is public, so a caller forcing it to true makes Connect skip the compiler's
        /// Connect until a Disconnected notification resets it.
        /// </summary>
        public bool IsConnected
        {
            get { return this._isConnected; }
            set { this._isConnected = value; }
        }

        /// <summary>
        /// Set this just before building a transaction with Send, SendAndWait or SendReply;
        /// CreateTransaction copies it into that transaction, and it is cleared as soon as a
        /// transaction is enqueued or replied.
        /// </summary>
        public object Tag
        {
            get { return this._tag; }
            set { this._tag = value; }
        }

        /// <summary>
        /// Holds the path passed to Open, i.e. the base log path given to Initialize or
        /// ReInitialize.
        /// </summary>
        public string LogfilePath
        {
            get { return this._logFilePath; }
        }

        /// <summary>
        /// Reflects the model's smlLogEnabled as read by the last Open; assignments are ignored, so
        /// logging can only be changed in the tool model followed by ReInitialize.
        /// </summary>
        public bool SmlLogger
        {
            get { return this._isSmlLogger; }
            set { }
        }

        /// <summary>
        /// Same as SmlLogger for the SECS logger: the value comes from secsLogEnabled at Open time
        /// and assignments have no effect.
        /// </summary>
        public bool SecsLogger
        {
            get { return this._isSecsLogger; }
            set { }
        }

        /// <summary>
        /// The setter pushes the format straight to both loggers of the current compiler, so it
        /// needs Initialize to have run first. Open does not reapply the stored value to a compiler
        /// it creates.
        /// </summary>
        public string LoggerTimeFormat
        {
            get
            {
                return _loggerTimeFormat;
            }
            set
            {
                _loggerTimeFormat = value;
                _secsCompiler.SMLLogger.DateTimeFormat = _loggerTimeFormat;
                _secsCompiler.SECsLogger.DateTimeFormat = _loggerTimeFormat;
            }
        }

        /// <summary>
        /// Initialize records the path it loaded here, and PersistEquipmentModel overwrites that
        /// same file.
        /// </summary>
        public string ToolModelXmlFile
        {
            get { return this._toolModelXmlFile; }
            set { this._toolModelXmlFile = value; }
        }

        /// <summary>
        /// Replacing the model after Services has been created does not rebuild the service
        /// manager, which keeps the model it was constructed with.
        /// </summary>
        public Equipment EquipmentModel
        {
            get { return this._equipmentModel; }
            set { this._equipmentModel = value; }
        }

        /// <summary>
        /// Lazily creates the manager on first access; from then on the same instance is returned
        /// for the life of the controller.
        /// </summary>
        public MessageServiceManager Services
        {
            get
            {
                if (this._services == null)
                {
                    this._services = new MessageServiceManager(this.EquipmentModel);
                }
                return this._services;
            }
        }

        /// <summary>
        /// Shortcut to the model's configured SECS item formats; throws NullReferenceException when
        /// no model is loaded.
        /// </summary>
        protected SecsItemFormats SecsItemDictionary
        {
            get
            {
                return this._equipmentModel.SecsItemFormats;
            }
        }

        public bool IsInitialized
        {
            get { return _initialized; }
        }

        /// <summary>
        /// Kind of a report variable, read in OnEventReportData from the Tag that
        /// CreateEventReportSend stores from the model's varType. The tag is cast to this enum by
        /// value, so reordering these members changes which lookup runs. It shares its name with
        /// the tool model's VariableType class, which is why that class is written fully qualified
        /// elsewhere.
        /// </summary>
        [ComVisible(false)]
        private enum VariableType
        {
            StatusVariable,
            EquipmentConstant,
            DataVariable
        }

        /// <summary>
        /// Ensures the folder exists before logs or tracer files are written there;
        /// Directory.CreateDirectory also creates any missing parent folders.
        /// </summary>
        private void CreateDirectory(string path)
        {
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Publishes the version and code base of a DLL as AppDomain data so LoadSettings can print
        /// them. GetAssemblyName resolves the relative file name against the current working
        /// directory, not the application base directory.
        /// </summary>
        private void UpdateVersioning()
        {
            try
            {
                AssemblyName _assemblyName = AssemblyName.GetAssemblyName("TelmeRio.dll");
                string _version = _assemblyName.Version.Major.ToString() + "." + _assemblyName.Version.Minor.ToString() + "." + _assemblyName.Version.Build.ToString();
                string _codeBase = _assemblyName.CodeBase;
                AppDomain.CurrentDomain.SetData("TelmeRio.Version", _version);
                AppDomain.CurrentDomain.SetData("TelmeRio.CodeBase", _codeBase);
            }
            catch (Exception ex)
            {
                SECsTracer.Error(@"Error in UpdateVersioning: " + ex.Message);
                // On failure the error text takes the place of the version and no code base is
                // stored, so LoadSettings later fails on the missing code base and prints no
                // banner at all.
                AppDomain.CurrentDomain.SetData("TelmeRio.Version", ex.Message);
            }
        }

        /// <summary>
        /// Builds the compiler from the model's connection settings and records the log path. It
        /// expects the model to be loaded and does not subscribe to compiler events; Initialize and
        /// ReInitialize attach their handlers right after it returns.
        /// </summary>
        private void Open(string logPath)
        {
            CreateDirectory(logPath);
            this._logFilePath = logPath;           

            // Any protocol value other than Hsms falls through to the RS232 branch.
            if (this._equipmentModel.GemConnection.protocol == GemConnectionType.Hsms)
            {
                // Initialize HSMS
                HSMS hsms = this._equipmentModel.GemConnection.HSMS;

                SECsConnectionMode mode;
                // Only an Active model setting yields an active connection; every other value
                // gives Passive.
                if (hsms.connectionMode == HsmsConnectionMode.Active)
                {
                    mode = SECsConnectionMode.Active;
                }
                else
                {
                    mode = SECsConnectionMode.Passive;
                }

                SECsHSMS secsHsms = new SECsHSMS();
                // The HSMS link-test interval and T3 to T8 timeouts are passed through unscaled,
                // unlike the RS232 timers below.
                secsHsms.LinkTest = hsms.linktestInterval;
                secsHsms.IPAddressLocal = hsms.localIPAddress;
                secsHsms.IPAddressRemote = hsms.remoteIPAddress;
                secsHsms.TCPPortLocal = hsms.localPortNumber;
                secsHsms.TCPPortRemote = hsms.remotePortNumber;
                secsHsms.HSMST3 = hsms.T3Timeout;
                secsHsms.HSMST5 = hsms.T5Timeout;
                secsHsms.HSMST6 = hsms.T6Timeout;
                secsHsms.HSMST7 = hsms.T7Timeout;
                secsHsms.HSMST8 = hsms.T8Timeout;

                _isSecsLogger = this._equipmentModel.Logger.secsLogEnabled;
                _isSmlLogger = this._equipmentModel.Logger.smlLogEnabled;

                _secsCompiler = new SECsCompiler(SECsPortType.HSMS, mode, secsHsms, this._equipmentModel.Nameable.id, _isSecsLogger, _isSmlLogger, logPath);
            }
            else
            {
                // Initialize RS232
                RS232 rs232 = this._equipmentModel.GemConnection.RS232;
                SECsRS232 secsRs232 = new SECsRS232();
                secsRs232.BaudRate = rs232.baudRate;
                // The COM port is passed as text; a numeric port of 1 becomes "1".
                secsRs232.SerialPort = rs232.commPort.ToString();
                secsRs232.Retry = rs232.retry;
                // Each RS232 timer is multiplied by 1000 as a double, so a model t1 of 0.5 reaches
                // the compiler as 500.
                secsRs232.RS232T1 = rs232.t1 * 1000d;
                secsRs232.RS232T2 = rs232.t2 * 1000d;
                secsRs232.RS232T3 = rs232.t3 * 1000d;
                secsRs232.RS232T4 = rs232.t4 * 1000d;

                _isSecsLogger = this._equipmentModel.Logger.secsLogEnabled;
                _isSmlLogger = this._equipmentModel.Logger.smlLogEnabled;

                // RS232 always uses Passive mode; the model has no mode setting for this branch.
                _secsCompiler = new SECsCompiler(SECsPortType.RS232, SECsConnectionMode.Passive, secsRs232, this._equipmentModel.Nameable.id, _isSecsLogger, _isSmlLogger, logPath);
            }

            // Device ID, multiple-open and open-transaction limits are applied after construction
            // for both transport types; IsEquipment is always set to true.
            _secsCompiler.DeviceId = this.EquipmentModel.GemConnection.deviceId;
            _secsCompiler.IsEquipment = true;
            _secsCompiler.MultipleOpen = this.EquipmentModel.GemConnection.multipleOpen;
            _secsCompiler.MaxOpenTransactions = this.EquipmentModel.GemConnection.maxOpenTransactions;

            _queue = new Queue();
        }

        /// <summary>
        /// Turns the equipment ID into a name usable in log file names by replacing / \ # " ? *
        /// &lt; &gt; | with '-', so "Etch/01#A" becomes "Etch-01-A". The tracer is then set up
        /// under the base log path with the model's rollover size and log level text.
        /// </summary>
        private void InitializeTracer(string baseLogPath)
        {
            string _strippedequipmentid = EquipmentModel.Nameable.id;
            _strippedequipmentid = _strippedequipmentid.Replace('/', '-');
            _strippedequipmentid = _strippedequipmentid.Replace('\\', '-');
            _strippedequipmentid = _strippedequipmentid.Replace('#', '-');
            _strippedequipmentid = _strippedequipmentid.Replace('"', '-');
            _strippedequipmentid = _strippedequipmentid.Replace('?', '-');
            _strippedequipmentid = _strippedequipmentid.Replace('*', '-');
            _strippedequipmentid = _strippedequipmentid.Replace('<', '-');
            _strippedequipmentid = _strippedequipmentid.Replace('>', '-');
            _strippedequipmentid = _strippedequipmentid.Replace('|', '-');            
            SECsTracer.Initialize(baseLogPath, "TelmeRio", _strippedequipmentid, EquipmentModel.Logger.rolloverSize, EquipmentModel.Logger.logLevel.ToString());
        }

        /// <summary>
        /// Writes a banner with the version data from UpdateVersioning and environment facts to the
        /// tracer. It must run after InitializeTracer and UpdateVersioning; any exception, such as
        /// missing AppDomain data, silently ends the banner where it failed.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                // Load settings
                string _version = AppDomain.CurrentDomain.GetData("TelmeRio.Version").ToString();
                string _codeBase = AppDomain.CurrentDomain.GetData("TelmeRio.CodeBase").ToString();

                SECsTracer.WriteLine(@"******************************************************");
                SECsTracer.WriteLine(@"TelmeRio Version: " + _version);
                SECsTracer.WriteLine(@"TelmeRio CodeBase: " + _codeBase);
                SECsTracer.WriteLine(@"Tool Model Schema Version: " + this._equipmentModel.SchemaVersion);
                SECsTracer.WriteLine(@"Multiple Open: " + this._equipmentModel.GemConnection.multipleOpen.ToString());
                SECsTracer.WriteLine(@"Max Open Transactions: " + this._equipmentModel.GemConnection.maxOpenTransactions.ToString());
                SECsTracer.WriteLine(@"Environment OS: " + System.Environment.OSVersion.ToString());
                SECsTracer.WriteLine(@"Environment .NET Version: " + System.Environment.Version.ToString());
                SECsTracer.WriteLine(@"Environment CurrentDirectory: " + System.Environment.CurrentDirectory);
                SECsTracer.WriteLine(@"Environment MachineName: " + System.Environment.MachineName);
                SECsTracer.WriteLine(@"Environment DomainName: " + System.Environment.UserDomainName);
                SECsTracer.WriteLine(@"Environment UserName: " + System.Environment.UserName);
                SECsTracer.WriteLine(@"******************************************************");
            }
            catch
            {
            }
        }

        /// <summary> 
        /// Initializes the controller from the tool model file
        /// </summary>
        public virtual void Initialize(String equipmentModelPath)
        {
            // The log path is the application base directory plus the relative search path; string
            // concatenation treats a null RelativeSearchPath as empty, so in that case the base
            // directory alone is used.
            String baseDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            String baseRelativePath = System.AppDomain.CurrentDomain.RelativeSearchPath;
            String logPath = baseDirectory + baseRelativePath;
            Initialize(equipmentModelPath, logPath);
        }

        /// <summary> 
        /// Initializes the controller from the tool model file
        /// </summary>
        public virtual void Initialize(String equipmentModelPath, String baseLogPath)
        {
            // The order inside the try matters: the model must be deserialized before the tracer
            // (which needs the equipment ID), the tracer before LoadSettings, and Open before any
            // handler can be attached to the compiler.
            try
            {
                // Create the log path directory
                this.CreateDirectory(baseLogPath);
                // Directory creation and version publishing run on every call, even when the
                // controller is already initialized.
                this.UpdateVersioning();                
                    
                // A second Initialize on an initialized controller skips the reload, so a changed
                // model file is ignored; ReInitialize keeps the in-memory model and only rebuilds
                // the connection.
                if (!_initialized)
                {                  
                    this._serializer = new SECsSerializer();

                    XmlDocument xml = new XmlDocument();
                    this._toolModelXmlFile = equipmentModelPath;
                    // The document is parsed with XmlDocument first and then handed to the
                    // serializer as its InnerXml string.
                    xml.Load(equipmentModelPath);                    
                    this._equipmentModel = _serializer.Deserialize(xml.InnerXml);

                    InitializeTracer(baseLogPath);
                    LoadSettings();
                    Open(baseLogPath);

                    // All four compiler notifications are routed into this class; comm, primary
                    // and secondary go to the dispatchers below and errors to the S9 mapping.
                    this._secsCompiler.SECsCommNotification += new SECsManagerEventHandler(OnSECsCommNotification);
                    this._secsCompiler.SECsPrimaryNotification += new SECsManagerEventHandler(OnSECsPrimaryNotification);
                    this._secsCompiler.SECsSecondaryNotification += new SECsManagerEventHandler(OnSECsSecondaryNotification); 
                    this._secsCompiler.SECsErrorNotification += new SECsErrorEventHandler(_secsCompiler_SECsErrorNotification);
                    
                    // Set only after every step has succeeded, so a failure at any point leaves
                    // the controller uninitialized and the next Initialize call retries the whole
                    // load.
                    _initialized = true;
                    SECsTracer.Info("Initialization Completed...");
                }
            }
            catch (FileNotFoundException fnfEx)
            {
                SECsTracer.Error(@"Error in Initialize: " + fnfEx.Message);
                // A missing model file is reported with its FileNotFoundException kept as the
                // inner exception.
                throw new InitializationException("Failed to initialized equipment model!", fnfEx);
            }
            catch (Exception exc)
            {
                SECsTracer.Error(@"Error in Initialize: " + exc.Message);
                // Any other failure, such as invalid XML or a schema mismatch in the serializer,
                // is wrapped with the full exception text in the message.
                throw new InitializationException("Failed to initialized equipment model! Model could be corrupted or non compliant to the schema. Details: " + exc.ToString(), exc);
            }          

            SECsTracer.Info("Trying to validate License");
            // Runs outside the try, so a LicenseException from it reaches the caller unwrapped
            // rather than as an InitializationException. It also runs on calls that skipped
            // loading.
            ValidateLicenseEnvironment();            
        }

        public virtual void ReInitialize()
        {
            // Derives the log path the same way as the one-argument Initialize.
            String baseDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            String baseRelativePath = System.AppDomain.CurrentDomain.RelativeSearchPath;
            String logPath = baseDirectory + baseRelativePath;
            ReInitialize(logPath);
        }

        /// <summary>
        /// Tears down the current compiler and builds a new one from the model already in memory;
        /// the XML file is not reread and the tracer is not reset. Any exception, including the
        /// null-model check, is rethrown as an InitializationException holding only the text of the
        /// original.
        /// </summary>
        public virtual void ReInitialize(String baseLogPath)
        {
            try
            {                
                if (this._equipmentModel == null)
                {
                    throw new InitializationException("Failed to reinitialized. Equipment Model object is null. Please use Initialize() method instead");
                }

                // Disconnect must come before Dispose on the old compiler, and _initialized stays
                // false until the new compiler is hooked, so a failure in Open leaves the
                // controller marked uninitialized.
                Disconnect();
                this._initialized = false;
                // The handlers attached to the old compiler are not removed; a new set is attached
                // to the compiler Open creates.
                this._secsCompiler.Dispose();

                Open(baseLogPath);
                this._secsCompiler.SECsCommNotification += new SECsManagerEventHandler(OnSECsCommNotification);
                this._secsCompiler.SECsPrimaryNotification += new SECsManagerEventHandler(OnSECsPrimaryNotification);
                this._secsCompiler.SECsSecondaryNotification += new SECsManagerEventHandler(OnSECsSecondaryNotification);
                this._secsCompiler.SECsErrorNotification += new SECsErrorEventHandler(_secsCompiler_SECsErrorNotification);
                this._initialized = true;
            }
            catch (Exception exc)
            {
                SECsTracer.Error(@"Error in ReInitialize: " + exc.Message);
                throw new InitializationException(@"Failed to reinitialized. " + exc.ToString());
            }
        }

        /// <summary>
        /// Writes the whole model back over the file it was loaded from, but only when the model's
        /// Persistence flag is set; SetAttribute calls this after every equipment constant change.
        /// </summary>
        public virtual void PersistEquipmentModel()
        {
            if (this._equipmentModel.Persistence)
            {
                this._serializer.Serialize(this._equipmentModel, this._toolModelXmlFile);
            }
        }

        /// <summary>
        /// This and the following identity properties read straight from the model's Nameable
        /// section and throw NullReferenceException before Initialize or after OnLicenseExpired.
        /// </summary>
        public string EquipmentId
        {
            get
            {
                return this._equipmentModel.Nameable.id;
            }
        }

        public string Alias
        {
            get
            {
                return this._equipmentModel.Nameable.alias;
            }
        }

        public string Description
        {
            get
            {
                return this._equipmentModel.Nameable.description;
            }
        }

        public string Make
        {
            get
            {
                return this._equipmentModel.Nameable.make;
            }
        }

        public string Model
        {
            get
            {
                return this._equipmentModel.Nameable.model;
            }
        }

        public string Locator
        {
            get
            {
                return this._equipmentModel.Nameable.locator;
            }
        }

        public string SoftwareRevision
        {
            get
            {
                return this._equipmentModel.Nameable.softwareRev;
            }
        }

        #region Event handlers

        /// <summary>
        /// MethodImplOptions.Synchronized locks on the instance for each add and remove, so
        /// concurrent subscriptions do not lose handlers; raising reads the field without that
        /// lock.
        /// </summary>
        public event SECsPrimaryInEventHandler PrimaryMessageIn
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.PrimaryMessageInEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.PrimaryMessageInEvent -= value;
            }
        }

        /// <summary>
        /// Raised from FireSecondaryEvent for replies to messages this controller sent, unless the
        /// transaction is marked Sync.
        /// </summary>
        public event SECsSecondaryInEventHandler SecondaryMessageIn
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.SecondaryMessageInEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.SecondaryMessageInEvent -= value;
            }
        }

        /// <summary>
        /// Raised by ActivityTrace, which every error and warning path in this class goes through,
        /// before the text is written to the tracer.
        /// </summary>
        public event SECsMessageActivityEventHandler MessageActivityTrace
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.MessageActivityEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.MessageActivityEvent -= value;
            }
        }

        #endregion

        #region Connection

        /// <summary>
        /// Connect refuses to run when a license failure text was recorded. Otherwise it asks the
        /// compiler to connect unless already connected; _isConnected itself only changes when the
        /// compiler raises its Connected notification.
        /// </summary>
        public void Connect()
        {
            ValidatingLicense();
            if (!this._isConnected)
            {
                _secsCompiler.Connect();
            }
        }

        /// <summary>
        /// Calls the compiler whether or not a link is up; the Disconnected notification is what
        /// clears _isConnected.
        /// </summary>
        public void Disconnect()
        {
            _secsCompiler.Disconnect();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Handlers run on whatever thread raised the compiler notification, and any exception they
        /// throw propagates back into that caller.
        /// </summary>
        protected virtual void OnSECsPrimaryIn(SECsPrimaryInEventArgs e)
        {
            if (this.PrimaryMessageInEvent != null)
            {
                this.PrimaryMessageInEvent(this, e);
            }
        }

        protected virtual void OnSecondaryMessageIn(SECsSecondaryInEventArgs e)
        {
            if (this.SecondaryMessageInEvent != null)
            {
                this.SecondaryMessageInEvent(this, e);
            }
        }

        protected virtual void OnMessageTrace(SECsMessageActivityEventArgs e)
        {
            if (this.MessageActivityEvent != null)
            {
                this.MessageActivityEvent(this, e);
            }
        }

        /// <summary>
        /// Used for connection state changes only: the args carry the event type with no message
        /// and no transaction ID.
        /// </summary>
        protected void FireCommunicationEvent(PrimaryEventType primaryEvent)
        {
            SECsPrimaryInEventArgs args = new SECsPrimaryInEventArgs(primaryEvent);
            OnSECsPrimaryIn(args);
        }

        /// <summary>
        /// Subscribers that must answer use the transaction ID given here with SendReply so the
        /// reply pairs with the open inbound transaction.
        /// </summary>
        protected void FirePrimaryEvent(PrimaryEventType primaryEvent, SECsMessage inputs, int transactionID)
        {
            SECsPrimaryInEventArgs args = new SECsPrimaryInEventArgs(primaryEvent);
            args.Inputs = inputs;
            args.TransactionID = transactionID;
            OnSECsPrimaryIn(args);
        }

        /// <summary>
        /// Transactions marked Sync raise no event; FireSecondaryReply still returns the rebuilt
        /// reply to its caller.
        /// </summary>
        protected void FireSecondaryEvent(SecondaryEventType secondaryEvent, SECsTransaction transaction)
        {
            if (!transaction.Sync)
            {
                SECsSecondaryInEventArgs args = new SECsSecondaryInEventArgs(secondaryEvent);
                args.Inputs = transaction.Primary;
                args.Outputs = transaction.Secondary;
                args.TransactionID = transaction.Id;
                args.Tag = transaction.Tag;
                OnSecondaryMessageIn(args);
            }
        }
        
        /// <summary>
        /// Subscribers hear the text first, then it goes to the tracer at the matching level; any
        /// severity other than Error or Warning is written as Info.
        /// </summary>
        protected void ActivityTrace(Severity severity, String message)
        {
            SECsMessageActivityEventArgs args = new SECsMessageActivityEventArgs(this, severity, message);
            OnMessageTrace(args);
            
            switch (severity)
            {
                case Severity.Error:
                    {
                        SECsTracer.Error(message);
                        break;
                    }
                case Severity.Warning:
                    {
                        SECsTracer.Warning(message);
                        break;
                    }
                case Severity.Info:
                    {
                        SECsTracer.Info(message);
                        break;
                    }
                default:
                    {
                        SECsTracer.Info(message);
                        break;
                    }
            }
        }

        #endregion

        #region Explicit Event Handlers

        /// <summary>
        /// Only the "Connected" and "Disconnected" names change state and raise events; every other
        /// notification name is only written at Verbose level.
        /// </summary>
        internal virtual void OnSECsCommNotification(object sender, SECsManagerEventArgs e)
        {
            SECsTracer.Verbose("Connection: " + e.EventName);
            
            switch(e.EventName)
            {
                case "Connected":
                    {
                        this._isConnected = true;
                        FireCommunicationEvent(PrimaryEventType.Connected);                        
                        break;
                    }
                case "Disconnected":
                    {
                        this._isConnected = false;
                        FireCommunicationEvent(PrimaryEventType.Disconnected);                        
                        break;
                    }
            }
        }

        /// <summary>
        /// The event name is the message's "SxFy" label. Listed names go to a dedicated handler and
        /// return; any other stream 9 message goes to ProcessStream9; everything else, for example
        /// an S3F17, is raised as a CustomMessageRequest carrying the received message.
        /// </summary>
        internal virtual void OnSECsPrimaryNotification(object sender, Torrozo.Semi.Compiler.SECsManagerEventArgs e)
        {            
            switch (e.EventName)
            {
                case "S1F1":
                    OnEstablishCommunicationsRequest(e.Transaction);
                    return;
                case "S2F17":
                    OnDateTimeRequest(e.Transaction);
                    return;
                case "S2F21":
                    OnRemoteCommandRequest(e.Transaction);
                    return;
                case "S5F1":
                    OnAlarmsRequest(e.Transaction);
                    return;
                case "S6F11":
                    OnEventReportRequest(e.Transaction);
                    return;
                case "S7F1":
                    OnProcessProgramLoadInquireRequest(e.Transaction);
                    return;
                case "S7F3":
                    OnProcessProgramSendRequest(e.Transaction);
                    return;
                case "S7F5":
                    OnProcessProgramRequest(e.Transaction);
                    return;
                case "S7F17":
                    OnDeleteProcessProgramRequest(e.Transaction);
                    return;
                case "S7F19":
                    OnCurrentEPPDRequest(e.Transaction);
                    return;
                case "S14F1":
                    OnGetAttributeRequest(e.Transaction);
                    return;
                case "S16F7":
                    OnProcessJobAlertNotifyRequest(e.Transaction);
                    return;
                case "S16F9":
                    OnProcessJobEventNotifyNotificationRequest(e.Transaction);
                    return;
                case "S10F3":
                    OnTerminalDisplaySingleRequest(e.Transaction);
                    return;
                default:
                    // Because this test sits in the default branch, it applies to every stream 9
                    // function, since no S9 name appears in the cases above.
                    if (e.Transaction.Primary.Stream == 9)
                    {
                        ProcessStream9(e.Transaction);
                        return;
                    }
                    break;
            }

            // The NeedReply flag of the transaction is copied onto the message so the subscriber
            // can tell whether the sender waits for a reply through SendReply.
            e.Transaction.Primary.NeedReply = e.Transaction.NeedReply;
            this.FirePrimaryEvent(PrimaryEventType.CustomMessageRequest, e.Transaction.Primary, e.Transaction.Id);
        }

        internal virtual void OnSECsSecondaryNotification(object sender, SECsManagerEventArgs e)
        {
            // The rebuilt reply returned by FireSecondaryReply is dropped here; the handlers raise
            // their own events, which is how asynchronous replies reach subscribers.
            this.FireSecondaryReply(e.EventName, e.Transaction);
        }

        #endregion

        #region Communication Methods

        /// <summary>
        /// Maps a reply's "SxFy" name to a handler that checks its structure, rebuilds it with
        /// named items or a typed object in DataItem.Value, stores it back on the transaction and
        /// raises SecondaryMessageIn. A null result means the reply was rejected. SendAndWait
        /// returns this method's result directly.
        /// </summary>
        private SECsMessage FireSecondaryReply(string function, SECsTransaction transaction)
        {
            switch (function)
            {
                case "S1F2":
                    return OnEstablishCommunicationsReply(transaction);
                case "S1F4":
                    return OnEquipmentStatusDataReply(transaction);
                case "S1F12":
                    return OnEquipmentStatusDataNamedReply(transaction);
                case "S1F14":
                    return OnEstablishCommunicationRequestAck(transaction);
                case "S1F16":
                    return OnRequestOfflineReply(transaction);
                case "S1F18":
                    return OnRequestOnlineReply(transaction);
                case "S2F14":
                    return OnEquipmentConstantDataReply(transaction);
                case "S2F16":
                    return OnNewEquipmentConstantReply(transaction);
                case "S2F18":
                    return OnDateTimeReply(transaction);
                case "S2F22":
                    return OnRemoteCommandReply(transaction);
                case "S2F30":
                    return OnEquipmentConstantLengthReply(transaction);
                case "S2F32":
                    return OnDateTimeSetReply(transaction);
                case "S2F34":
                    return OnDefineReportAcknowledgement(transaction);
                case "S2F36":
                    return OnLinkEventReportAcknowledgement(transaction);
                case "S2F38":
                    return OnEnableDisableEventReportAcknowledgement(transaction);
                case "S2F42":
                    return OnLineCollectionReply(transaction);
                case "S5F4":
                    return OnEnableDisableAlarmReportAcknowledge(transaction);
                case "S5F6":
                    return OnAlarmListReply(transaction);
                case "S5F8":
                    return OnListEnabledAlarmsReply(transaction);
                case "S6F16":
                    return OnEventReportReply(transaction);
                case "S7F2":
                    return OnProcessProgramLoadGrantReply(transaction);
                case "S7F4":
                    return OnProcessProgramSendAcknowledgement(transaction);
                case "S7F6":
                    return OnProcessProgramDataReply(transaction);
                case "S7F18":
                    return OnDeleteProcessProgramReply(transaction);
                case "S7F20":
                    return OnProcessProgramListNamesReply(transaction);
                case "S10F2":
                    return OnTerminalRequestAckFromHost(transaction);
                case "S14F2":
                    return OnGetAttributeDataReply(transaction);
                case "S14F4":
                    return OnSetAttributeDataReply(transaction);
                case "S14F10":
                    return OnCreateObjectAck(transaction);
                case "S14F12":
                    return OnDeleteObjectAck(transaction);
                case "S14F20":
                    return OnGenericServiceAck(transaction);
                case "S16F4":
                    return OnProcessJobCreateAck(transaction);
                case "S16F6":
                    return OnProcessJobCmdAck(transaction);
                case "S16F12":
                    return OnProcessJobCreateEnhAck(transaction);
                case "S16F20":
                    return OnProcessJobListEnhAck(transaction);
                case "S16F22":
                    return OnProcessJobSpaceReply(transaction);
                case "S16F28":
                    return OnControlJobCmdAck(transaction);
                // Unlisted replies are not checked or renamed: subscribers receive the raw
                // secondary as a CustomMessageReply, and it is also returned.
                default:                    
                    FireSecondaryEvent(SecondaryEventType.CustomMessageReply, transaction);                    
                    return transaction.Secondary;
            }
        }

        /// <summary>
        /// Three compiler error sources are answered to the peer with a stream 9 message carrying
        /// the raw header: illegal data as S9F7, transaction timeout as S9F9 and unknown device ID
        /// as S9F1. Every error, mapped or not, is then traced, with its transaction ID when that
        /// ID is positive.
        /// </summary>
        void _secsCompiler_SECsErrorNotification(object sender, Torrozo.Semi.Compiler.SECsErrorEventArgs e)
        {
            switch (e.Source)
            {
                case "IllegalData":
                    {
                        ProcessStream9Error(9, 7, e.RawHeader);
                        break;
                    }
                case "TransactionTimeOut":
                    {
                        ProcessStream9Error(9, 9, e.RawHeader);
                        break;
                    }
                case "UnrecognizedDeviceId":
                    {
                        ProcessStream9Error(9, 1, e.RawHeader);
                        break;
                    }
            }

            if (e.TransactionId > 0)
            {
                ActivityTrace(Severity.Error, "Transaction: " + e.TransactionId.ToString() + ". " + e.Message);
            }
            else
                ActivityTrace(Severity.Error, e.Message);
        }

        /// <summary>
        /// The tag has already been copied into the transaction by CreateTransaction, so clearing
        /// it here before handing the transaction to the compiler limits a tag to one transaction.
        /// </summary>
        private void EnqueueTransaction(SECsTransaction transaction)
        {
            this._tag = string.Empty;
            SECsTracer.Verbose("Enqueuing transaction: " + transaction.Id.ToString());
            this._secsCompiler.EnqueueTransaction(transaction);
        }

        /// <summary>
        /// Shared by the auto-answer handlers and SendReply; it also clears _tag even when the
        /// reply was built without a new outgoing transaction.
        /// </summary>
        protected void ReplyOutStream(SECsTransaction transaction)
        {
            this._tag = string.Empty;
            SECsTracer.Verbose("Replying transaction: " + transaction.Id.ToString());
            this._secsCompiler.ReplyOutStream(transaction);
        }

        #endregion

        #region Stream 1

        /// <summary>
        /// The received S1F2 is replaced by a new S1F2 with no items, so subscribers see only the
        /// stream and function, whatever the reply carried.
        /// </summary>
        private SECsMessage OnEstablishCommunicationsReply(SECsTransaction transaction)
        {
            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 1;
            lSelfSecondary.Function = 2;

            transaction.Secondary = lSelfSecondary;

            FireSecondaryEvent(SecondaryEventType.AreYouThereReply, transaction);

            return lSelfSecondary;
        }

        /// <summary>
        /// Rebuilds an S1F4 as a list named "Ln". If the request listed no SVIDs and the reply has
        /// values, each reply item is copied under its own name; otherwise the counts must match
        /// and each value is mapped through the SVID lookup under the name of the requested item.
        /// Request [1001, 1002] with reply [25, "RUN"] gives two children named after the request
        /// items holding the mapped values.
        /// </summary>
        private SECsMessage OnEquipmentStatusDataReply(SECsTransaction transaction)
        {            
            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 1;
            lSelfSecondary.Function = 4;
            
            // The top level must hold exactly one item; otherwise an S9F7 with the reply header is
            // sent and null returned.
            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(1, 4, transaction.Secondary.Header);
                return null;
            }

            // An empty request with an empty reply skips this branch; the counts then match at
            // zero and an empty "Ln" list is produced and reported.
            if (transaction.Primary.DataItem[0].Count == 0 && transaction.Secondary.DataItem[0].Count > 0)
            {
                lSelfSecondary.DataItem.Add(@"Ln");
                lSelfSecondary.DataItem["Ln"].Format = SECsFormat.List;

                for (int i = 0; i < transaction.Secondary.DataItem[0].Count; i++)
                {
                    lSelfSecondary.DataItem["Ln"].Add(transaction.Secondary.DataItem[0][i].Name);
                    lSelfSecondary.DataItem["Ln"][i].Format = transaction.Secondary.DataItem[0][i].Format;

                    if (lSelfSecondary.DataItem["Ln"][i].Format != SECsFormat.List)
                    {
                        lSelfSecondary.DataItem["Ln"][i].Value = transaction.Secondary.DataItem[0][i].Value;
                    }
                    else
                    {
                        // A list-format value is taken over as the reply's own item, replacing the
                        // child just added, so that slot carries the reply item's name.
                        lSelfSecondary.DataItem["Ln"][i] = transaction.Secondary.DataItem[0][i];
                    }
                }
            }
            else
            {
                // A count mismatch is only traced as a warning: no S9 message is sent and no event
                // raised.
                if (transaction.Primary.DataItem[0].Count != transaction.Secondary.DataItem[0].Count)
                {
                    ActivityTrace(Severity.Warning, "Primary and secondary message length mismatch");
                    return null;
                }

                lSelfSecondary.DataItem.Add(@"Ln");
                lSelfSecondary.DataItem["Ln"].Format = SECsFormat.List;

                for (int i = 0; i < transaction.Primary.DataItem[0].Count; i++)
                {                    
                    lSelfSecondary.DataItem["Ln"].Add(transaction.Primary.DataItem[0][i].Name);
                    lSelfSecondary.DataItem["Ln"][i].Format = transaction.Secondary.DataItem[0][i].Format;

                    if (lSelfSecondary.DataItem["Ln"][i].Format != SECsFormat.List)
                    {                        
                        // The lookup receives the requested SVID text and the raw value text, and
                        // its result becomes the item value.
                        lSelfSecondary.DataItem["Ln"][i].Value = Services.ControlDiagnostic.LookUpSvIdMappingValue
                            (transaction.Primary.DataItem[0][i].Value.ToString(), transaction.Secondary.DataItem[0][i].Value.ToString());
                    }
                    else
                    {
                        lSelfSecondary.DataItem["Ln"][i] = transaction.Secondary.DataItem[0][i];
                    }
                }
            }
            
            transaction.Secondary = lSelfSecondary;

            FireSecondaryEvent(SecondaryEventType.EquipmentStatusVariablesReply, transaction);

            return lSelfSecondary;            
        }

        /// <summary>
        /// Rebuilds an S1F12 name list into "Ln" entries of three named children, SVID, SVNAME and
        /// UNITS, each keeping the format and value of the matching reply field. The choice between
        /// the empty-request branch and the count-matched branch follows the same rule as the S1F4
        /// handler.
        /// </summary>
        private SECsMessage OnEquipmentStatusDataNamedReply(SECsTransaction transaction)
        {
            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 1;
            lSelfSecondary.Function = 12;

            if (transaction.Secondary.DataItem.Count != 1 && transaction.Secondary.DataItem[0].Count != 2)
            {
                InvalidSecsStructure(1, 12, transaction.Secondary.Header);
                return null;
            }

            if (transaction.Primary.DataItem[0].Count == 0 && transaction.Secondary.DataItem[0].Count > 0)
            {
                lSelfSecondary.DataItem.Add(@"Ln");
                lSelfSecondary.DataItem["Ln"].Format = SECsFormat.List;

                for (int i = 0; i < transaction.Secondary.DataItem[0].Count; i++)
                {
                    // Validate for each triple
                    if (transaction.Secondary.DataItem[0][i].Count != 3)
                    {
                        // Any entry that is not a triple aborts the whole conversion with an error
                        // trace; entries already built are discarded and no S9 is sent.
                        ActivityTrace(Severity.Error, "Illegal message length in the secondary reply");
                        return null;
                    }

                    lSelfSecondary.DataItem["Ln"].Add("Ln");
                    lSelfSecondary.DataItem["Ln"][i].Add("SVID");
                    lSelfSecondary.DataItem["Ln"][i]["SVID"].Format = transaction.Secondary.DataItem[0][i][0].Format;
                    lSelfSecondary.DataItem["Ln"][i]["SVID"].Value = transaction.Secondary.DataItem[0][i][0].Value;
                    
                    lSelfSecondary.DataItem["Ln"][i].Add("SVNAME");
                    lSelfSecondary.DataItem["Ln"][i]["SVNAME"].Format = transaction.Secondary.DataItem[0][i][1].Format;
                    lSelfSecondary.DataItem["Ln"][i]["SVNAME"].Value = transaction.Secondary.DataItem[0][i][1].Value;

                    lSelfSecondary.DataItem["Ln"][i].Add("UNITS");
                    lSelfSecondary.DataItem["Ln"][i]["UNITS"].Format = transaction.Secondary.DataItem[0][i][2].Format;
                    lSelfSecondary.DataItem["Ln"][i]["UNITS"].Value = transaction.Secondary.DataItem[0][i][2].Value;
                }
            }
            else
            {
                if (transaction.Primary.DataItem[0].Count != transaction.Secondary.DataItem[0].Count)
                {
                    ActivityTrace(Severity.Warning, "Primary and secondary message length mismatch");
                    return null;
                }

                lSelfSecondary.DataItem.Add(@"Ln");
                lSelfSecondary.DataItem["Ln"].Format = SECsFormat.List;

                for (int i = 0; i < transaction.Primary.DataItem[0].Count; i++)
                {
                    // Validate for each triple
                    if (transaction.Secondary.DataItem[0][i].Count != 3)
                    {
                        ActivityTrace(Severity.Error, "Illegal message length in the secondary reply");
                        return null;
                    }

                    lSelfSecondary.DataItem["Ln"].Add("Ln");
                    lSelfSecondary.DataItem["Ln"][i].Add("SVID");
                    lSelfSecondary.DataItem["Ln"][i]["SVID"].Format = transaction.Secondary.DataItem[0][i][0].Format;
                    lSelfSecondary.DataItem["Ln"][i]["SVID"].Value = transaction.Secondary.DataItem[0][i][0].Value;

                    lSelfSecondary.DataItem["Ln"][i].Add("SVNAME");
                    lSelfSecondary.DataItem["Ln"][i]["SVNAME"].Format = transaction.Secondary.DataItem[0][i][1].Format;
                    lSelfSecondary.DataItem["Ln"][i]["SVNAME"].Value = transaction.Secondary.DataItem[0][i][1].Value;

                    lSelfSecondary.DataItem["Ln"][i].Add("UNITS");
                    lSelfSecondary.DataItem["Ln"][i]["UNITS"].Format = transaction.Secondary.DataItem[0][i][2].Format;
                    lSelfSecondary.DataItem["Ln"][i]["UNITS"].Value = transaction.Secondary.DataItem[0][i][2].Value;
                }
            }

            transaction.Secondary = lSelfSecondary;

            FireSecondaryEvent(SecondaryEventType.EquipmentStatusVariableNamelistReply, transaction);

            return lSelfSecondary;
        }

        /// <summary>
        /// Expects [COMMACK, [MDLN, SOFTREV]]; any other shape sends S9F7 and returns null.
        /// </summary>
        private SECsMessage OnEstablishCommunicationRequestAck(SECsTransaction transaction)
        {
            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 1;
            lSelfSecondary.Function = 14;

            if (transaction.Secondary.DataItem.Count != 1
                || transaction.Secondary.DataItem[0].Count != 2
                || transaction.Secondary.DataItem[0][1].Count != 2)
            {
                InvalidSecsStructure(1, 14, transaction.Secondary.Header);
                return null;
            }

            // The rebuilt message uses fixed formats, Binary for COMMACK and Ascii for MDLN and
            // SOFTREV, and copies only the values, so formats sent by the peer are not kept.
            lSelfSecondary.DataItem.Add("Ln");
            lSelfSecondary.DataItem["Ln"].Format = SECsFormat.List;
            lSelfSecondary.DataItem["Ln"].Add("COMMACK");
            lSelfSecondary.DataItem["Ln"]["COMMACK"].Format = SECsFormat.Binary;
            lSelfSecondary.DataItem["Ln"].Add("Ln");
            lSelfSecondary.DataItem["Ln"]["Ln"].Format = SECsFormat.List;
            lSelfSecondary.DataItem["Ln"]["Ln"].Add("MDLN");
            lSelfSecondary.DataItem["Ln"]["Ln"].Items("MDLN").Format = SECsFormat.Ascii;
            lSelfSecondary.DataItem["Ln"]["Ln"].Add("SOFTREV");
            lSelfSecondary.DataItem["Ln"]["Ln"].Items("SOFTREV").Format = SECsFormat.Ascii;

            lSelfSecondary.DataItem["Ln"]["COMMACK"].Value = transaction.Secondary.DataItem[0][0].Value;
            lSelfSecondary.DataItem["Ln"]["Ln"].Items("MDLN").Value = transaction.Secondary.DataItem[0][1].Items(0).Value;
            lSelfSecondary.DataItem["Ln"]["Ln"].Items("SOFTREV").Value = transaction.Secondary.DataItem[0][1].Items(1).Value;

            transaction.Secondary = lSelfSecondary;

            FireSecondaryEvent(SecondaryEventType.EstablishCommunicationReply, transaction);

            return lSelfSecondary;
        }

        /// <summary>
        /// Expects one item, the OFLACK code, and rebuilds it as a Binary item named OFLACK holding
        /// the reply's value.
        /// </summary>
        private SECsMessage OnRequestOfflineReply(SECsTransaction transaction)
        {
            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 1;
            lSelfSecondary.Function = 16;

            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(1, 16, transaction.Secondary.Header);
                return null;
            }

            lSelfSecondary.DataItem.Add("OFLACK");
            lSelfSecondary.DataItem["OFLACK"].Format = SECsFormat.Binary;
            lSelfSecondary.DataItem["OFLACK"].Value = GetItemValue(transaction.Secondary.DataItem[0]);

            transaction.Secondary = lSelfSecondary;

            FireSecondaryEvent(SecondaryEventType.RequestOfflineReply, transaction);

            return lSelfSecondary;
        }
        
        /// <summary>
        /// Same pattern as the offline reply: a single item becomes a Binary ONLACK.
        /// </summary>
        private SECsMessage OnRequestOnlineReply(SECsTransaction transaction)
        {
            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 1;
            lSelfSecondary.Function = 18;
            
            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(1, 18, transaction.Secondary.Header);
                return null;
            }
            
            lSelfSecondary.DataItem.Add("ONLACK");            
            lSelfSecondary.DataItem["ONLACK"].Format = SECsFormat.Binary;
            lSelfSecondary.DataItem["ONLACK"].Value = GetItemValue(transaction.Secondary.DataItem[0]);            
            
            transaction.Secondary = lSelfSecondary;

            FireSecondaryEvent(SecondaryEventType.RequestOnlineReply, transaction);

            return lSelfSecondary;
        }

        #endregion

        #region Stream 2

        /// <summary>
        /// Answers an S2F17 itself: subscribers get a DateTimeRequest event carrying a fresh empty
        /// S2F17, then an S2F18 with the local clock is sent, built in the format the model's Clock
        /// section selects.
        /// </summary>
        private void OnDateTimeRequest(SECsTransaction transaction)
        {
            SECsMessage lSelfPrimary = new SECsMessage();
            lSelfPrimary.Stream = 2;
            lSelfPrimary.Function = 17;
            FirePrimaryEvent(PrimaryEventType.DateTimeRequest, lSelfPrimary, transaction.Id);

            SECsMessage lSecondary = new SECsMessage();
            lSecondary.Stream = 2;
            lSecondary.Function = 18;
            lSecondary.DataItem.Add("TIME");
            lSecondary.DataItem["TIME"].Format = SECsFormat.Ascii;

            DateTime now = DateTime.Now;
            StringBuilder time = new StringBuilder();
            if (EquipmentModel.Clock.timeFormat == TimeFormatType.yyyymmddhhmmsscc)
            {
                // The long form is a 14-digit year-to-second stamp followed by "00", 16 characters
                // in all; the last two digits are always zero rather than real hundredths of a
                // second.
                time.Append(now.ToString("yyyyMMddHHmmss"));
                time.Append("00");
            }
            else
            {
                // Any other time format setting produces the 12-character form with a two-digit
                // year.
                time.Append(now.ToString("yyMMddHHmmss"));
            }

            lSecondary.DataItem["TIME"].Value = time.ToString();
            
            transaction.Secondary = lSecondary;
            ReplyOutStream(transaction);
        }

        /// <summary>
        /// Handles an S2F21 remote command. The single item is renamed RCMD and its text looked up
        /// as a command ID; a known command is raised as a RemoteCommand event with its logical
        /// name in the value, leaving the S2F22 reply to the subscriber.
        /// </summary>
        private void OnRemoteCommandRequest(SECsTransaction transaction)
        {
            if (transaction.Primary.DataItem.Count != 1)
            {
                InvalidSecsStructure(2, 21, transaction.Primary.Header);
                return;
            }

            SECsMessage primary = transaction.Primary;
            primary.DataItem[0].Name = "RCMD";
            string commandId = primary.DataItem[0].ToString();
            string commandName = Services.ControlDiagnostic.GetRcmdLogicalById(commandId);

            // An empty string from the lookup means the command ID is not in the model.
            if (commandName != string.Empty)
            {
                primary.DataItem[0].Value = commandName;
                primary.NeedReply = transaction.NeedReply;
                FirePrimaryEvent(PrimaryEventType.RemoteCommand, primary, transaction.Id);
            }
            else
            {
                // An unknown command is answered here with an acknowledge built for code 1, sent
                // under the same transaction ID so it pairs with the request, and no event is
                // raised.
                SECsMessage acknowledge = Services.ControlDiagnostic.RemoteCommandAcknowledge(1);
                SendReply(acknowledge, transaction.Id);
                ActivityTrace(Severity.Error, "Remote Command: " + commandId + " does not exist");
            }
        }

        /// <summary>
        /// Expects one item and rebuilds it as an Ascii TIME item with the reply's value.
        /// </summary>
        private SECsMessage OnDateTimeReply(SECsTransaction transaction)
        {
            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(2, 18, transaction.Secondary.Header);
                return null;
            }

            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 2;
            lSelfSecondary.Function = 18;
            lSelfSecondary.DataItem.Add("TIME");
            lSelfSecondary.DataItem["TIME"].Format = SECsFormat.Ascii;
            lSelfSecondary.DataItem["TIME"].Value = GetItemValue(transaction.Secondary.DataItem[0]);

            transaction.Secondary = lSelfSecondary;

            FireSecondaryEvent(SecondaryEventType.DateTimeReply, transaction);

            return lSelfSecondary;
        }

        /// <summary>
        /// Rebuilds an S2F14 equipment constant reply using the same two-branch rule as the S1F4
        /// handler, with values mapped through the ECID lookup; unlike S1F4, list-format values are
        /// not special-cased and are copied by value.
        /// </summary>
        private SECsMessage OnEquipmentConstantDataReply(SECsTransaction transaction)
        {
            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 2;
            lSelfSecondary.Function = 14;

            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(2, 14, transaction.Secondary.Header);
                return null;
            }

            if (transaction.Primary.DataItem[0].Count == 0 && transaction.Secondary.DataItem[0].Count > 0)
            {
                lSelfSecondary.DataItem.Add(@"Ln");
                lSelfSecondary.DataItem["Ln"].Format = SECsFormat.List;

                for (int i = 0; i < transaction.Secondary.DataItem[0].Count; i++)
                {
                    lSelfSecondary.DataItem["Ln"].Add(transaction.Secondary.DataItem[0][i].Name);
                    lSelfSecondary.DataItem["Ln"][i].Format = transaction.Secondary.DataItem[0][i].Format;
                    lSelfSecondary.DataItem["Ln"][i].Value = transaction.Secondary.DataItem[0][i].Value;
                }
            }
            else
            {
                if (transaction.Primary.DataItem[0].Count != transaction.Secondary.DataItem[0].Count)
                {
                    ActivityTrace(Severity.Warning, "Primary and secondary message length mismatch");
                    return null;
                }

                lSelfSecondary.DataItem.Add(@"Ln");
                lSelfSecondary.DataItem["Ln"].Format = SECsFormat.List;

                for (int i = 0; i < transaction.Primary.DataItem[0].Count; i++)
                {
                    lSelfSecondary.DataItem["Ln"].Add(transaction.Primary.DataItem[0][i].Name);
                    lSelfSecondary.DataItem["Ln"][i].Format = transaction.Secondary.DataItem[0][i].Format;
                    lSelfSecondary.DataItem["Ln"][i].Value = Services.ControlDiagnostic.LookUpEcIdMappingValue
                        (transaction.Primary.DataItem[0][i].Value.ToString(), transaction.Secondary.DataItem[0][i].Value.ToString());
                }
            }

            transaction.Secondary = lSelfSecondary;

            FireSecondaryEvent(SecondaryEventType.EquipmentConstantListReply, transaction);

            return lSelfSecondary;
        }

        /// <summary>
        /// The EAC acknowledge is rebuilt on a message from the CustomMessage service and forced to
        /// Binary format.
        /// </summary>
        private SECsMessage OnNewEquipmentConstantReply(SECsTransaction transaction)
        {
            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(2, 16, transaction.Secondary.Header);
                return null;
            }

            SECsMessage lSelfSecondary = Services.CustomMessage.CreateMessage(2, 16, false);
            lSelfSecondary.DataItem.Add("EAC");
            lSelfSecondary.DataItem["EAC"].Format = SECsFormat.Binary;
            lSelfSecondary.DataItem["EAC"].Value = GetItemValue(transaction.Secondary.DataItem[0]);
            
            transaction.Secondary = lSelfSecondary;

            FireSecondaryEvent(SecondaryEventType.NewEquipmentConstantReply, transaction);

            return lSelfSecondary;
        }

        /// <summary>
        /// Unlike the other acknowledges, CMDA keeps the format of the received item instead of
        /// being forced to Binary.
        /// </summary>
        private SECsMessage OnRemoteCommandReply(SECsTransaction transaction)
        {
            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(2, 22, transaction.Secondary.Header);
                return null;
            }
            
            SECsMessage lSelfSecondary = Services.CustomMessage.CreateMessage(2, 22, false);
            lSelfSecondary.DataItem.Add("CMDA");
            lSelfSecondary.DataItem["CMDA"].Format = transaction.Secondary.DataItem[0].Format;
            lSelfSecondary.DataItem["CMDA"].Value = GetItemValue(transaction.Secondary.DataItem[0]);
            
            transaction.Secondary = lSelfSecondary;

            FireSecondaryEvent(SecondaryEventType.RemoteCommandReply, transaction);

            return lSelfSecondary;
        }

        /// <summary>
        /// Rebuilds an S2F30 reply; each entry must have six fields, mapped to ECID, ECNAME, ECMIN,
        /// ECMAX, ECDEF and UNITS with their received formats and values. The branch choice follows
        /// the S1F4 rule.
        /// </summary>
        private SECsMessage OnEquipmentConstantLengthReply(SECsTransaction transaction)
        {
            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 2;
            lSelfSecondary.Function = 30;

            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(2, 30, transaction.Secondary.Header);
                return null;
            }

            if (transaction.Primary.DataItem[0].Count == 0 && transaction.Secondary.DataItem[0].Count > 0)
            {
                lSelfSecondary.DataItem.Add(@"Ln");
                lSelfSecondary.DataItem["Ln"].Format = SECsFormat.List;

                for (int i = 0; i < transaction.Secondary.DataItem[0].Count; i++)
                {
                    // A single entry without exactly six fields sends S9F7 and drops the whole
                    // reply.
                    if (transaction.Secondary.DataItem[0][i].Count != 6)
                    {
                        InvalidSecsStructure(2, 30, transaction.Secondary.Header);
                        return null;
                    }

                    lSelfSecondary.DataItem["Ln"].Add("Ln");
                    lSelfSecondary.DataItem["Ln"][i].Add("ECID");
                    lSelfSecondary.DataItem["Ln"][i]["ECID"].Format = transaction.Secondary.DataItem[0][i][0].Format;
                    lSelfSecondary.DataItem["Ln"][i]["ECID"].Value = transaction.Secondary.DataItem[0][i][0].Value;

                    lSelfSecondary.DataItem["Ln"][i].Add("ECNAME");
                    lSelfSecondary.DataItem["Ln"][i]["ECNAME"].Format = transaction.Secondary.DataItem[0][i][1].Format;
                    lSelfSecondary.DataItem["Ln"][i]["ECNAME"].Value = transaction.Secondary.DataItem[0][i][1].Value;

                    lSelfSecondary.DataItem["Ln"][i].Add("ECMIN");
                    lSelfSecondary.DataItem["Ln"][i]["ECMIN"].Format = transaction.Secondary.DataItem[0][i][2].Format;
                    lSelfSecondary.DataItem["Ln"][i]["ECMIN"].Value = transaction.Secondary.DataItem[0][i][2].Value;

                    lSelfSecondary.DataItem["Ln"][i].Add("ECMAX");
                    lSelfSecondary.DataItem["Ln"][i]["ECMAX"].Format = transaction.Secondary.DataItem[0][i][3].Format;
                    lSelfSecondary.DataItem["Ln"][i]["ECMAX"].Value = transaction.Secondary.DataItem[0][i][3].Value;

                    lSelfSecondary.DataItem["Ln"][i].Add("ECDEF");
                    lSelfSecondary.DataItem["Ln"][i]["ECDEF"].Format = transaction.Secondary.DataItem[0][i][4].Format;
                    lSelfSecondary.DataItem["Ln"][i]["ECDEF"].Value = transaction.Secondary.DataItem[0][i][4].Value;

                    lSelfSecondary.DataItem["Ln"][i].Add("UNITS");
                    lSelfSecondary.DataItem["Ln"][i]["UNITS"].Format = transaction.Secondary.DataItem[0][i][5].Format;
                    lSelfSecondary.DataItem["Ln"][i]["UNITS"].Value = transaction.Secondary.DataItem[0][i][5].Value;
                }
            }
            else
            {
                if (transaction.Primary.DataItem[0].Count != transaction.Secondary.DataItem[0].Count)
                {
                    ActivityTrace(Severity.Warning, "Primary and secondary message length mismatch");
                    return null;
                }

                lSelfSecondary.DataItem.Add(@"Ln");
                lSelfSecondary.DataItem["Ln"].Format = SECsFormat.List;

                // The counts were checked equal just above, so iterating over the reply list
                // covers every requested ECID.
                for (int i = 0; i < transaction.Secondary.DataItem[0].Count; i++)
                {
                    if (transaction.Secondary.DataItem[0][i].Count != 6)
                    {
                        InvalidSecsStructure(2, 30, transaction.Secondary.Header);
                        return null;
                    }

                    lSelfSecondary.DataItem["Ln"].Add("Ln");
                    lSelfSecondary.DataItem["Ln"][i].Add("ECID");
                    lSelfSecondary.DataItem["Ln"][i]["ECID"].Format = transaction.Secondary.DataItem[0][i][0].Format;
                    lSelfSecondary.DataItem["Ln"][i]["ECID"].Value = transaction.Secondary.DataItem[0][i][0].Value;

                    lSelfSecondary.DataItem["Ln"][i].Add("ECNAME");
                    lSelfSecondary.DataItem["Ln"][i]["ECNAME"].Format = transaction.Secondary.DataItem[0][i][1].Format;
                    lSelfSecondary.DataItem["Ln"][i]["ECNAME"].Value = transaction.Secondary.DataItem[0][i][1].Value;

                    lSelfSecondary.DataItem["Ln"][i].Add("ECMIN");
                    lSelfSecondary.DataItem["Ln"][i]["ECMIN"].Format = transaction.Secondary.DataItem[0][i][2].Format;
                    lSelfSecondary.DataItem["Ln"][i]["ECMIN"].Value = transaction.Secondary.DataItem[0][i][2].Value;

                    lSelfSecondary.DataItem["Ln"][i].Add("ECMAX");
                    lSelfSecondary.DataItem["Ln"][i]["ECMAX"].Format = transaction.Secondary.DataItem[0][i][3].Format;
                    lSelfSecondary.DataItem["Ln"][i]["ECMAX"].Value = transaction.Secondary.DataItem[0][i][3].Value;

                    lSelfSecondary.DataItem["Ln"][i].Add("ECDEF");
                    lSelfSecondary.DataItem["Ln"][i]["ECDEF"].Format = transaction.Secondary.DataItem[0][i][4].Format;
                    lSelfSecondary.DataItem["Ln"][i]["ECDEF"].Value = transaction.Secondary.DataItem[0][i][4].Value;

                    lSelfSecondary.DataItem["Ln"][i].Add("UNITS");
                    lSelfSecondary.DataItem["Ln"][i]["UNITS"].Format = transaction.Secondary.DataItem[0][i][5].Format;
                    lSelfSecondary.DataItem["Ln"][i]["UNITS"].Value = transaction.Secondary.DataItem[0][i][5].Value;
                }
            }

            transaction.Secondary = lSelfSecondary;

            FireSecondaryEvent(SecondaryEventType.EquipmentConstantNamelistReply, transaction);

            return lSelfSecondary;
        }        

        /// <summary>
        /// Expects one item and rebuilds it as a Binary TIACK.
        /// </summary>
        private SECsMessage OnDateTimeSetReply(SECsTransaction transaction)
        {
            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(2, 32, transaction.Secondary.Header);
                return null;
            }

            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 2;
            lSelfSecondary.Function = 32;
            lSelfSecondary.DataItem.Add("TIACK");
            lSelfSecondary.DataItem["TIACK"].Format = SECsFormat.Binary;
            lSelfSecondary.DataItem["TIACK"].Value = GetItemValue(transaction.Secondary.DataItem[0]);

            transaction.Secondary = lSelfSecondary;

            FireSecondaryEvent(SecondaryEventType.DateTimeSetReply, transaction);

            return lSelfSecondary;
        }

        /// <summary>
        /// Expects one item and rebuilds it as a Binary DRACK.
        /// </summary>
        private SECsMessage OnDefineReportAcknowledgement(SECsTransaction transaction)
        {
            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(2, 34, transaction.Secondary.Header);
                return null;
            }

            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 2;
            lSelfSecondary.Function = 34;

            lSelfSecondary.DataItem.Add("DRACK");
            lSelfSecondary.DataItem["DRACK"].Format = SECsFormat.Binary;
            lSelfSecondary.DataItem["DRACK"].Value = GetItemValue(transaction.Secondary.DataItem[0]);
            
            transaction.Secondary = lSelfSecondary;

            // The event type depends on the name the outgoing message carried: Send and
            // SendAndWait copy message.Name to the transaction, so an S2F33 sent with the name
            // "Delete All Reports" reports DeleteAllReportsReply and any other name reports
            // DefineReportsReply.
            if (transaction.Name == "Delete All Reports")
            {
                FireSecondaryEvent(SecondaryEventType.DeleteAllReportsReply, transaction);
            }
            else
            {
                FireSecondaryEvent(SecondaryEventType.DefineReportsReply, transaction);
            }

            return lSelfSecondary;
        }

        /// <summary>
        /// Expects one item and rebuilds it as a Binary LRACK.
        /// </summary>
        private SECsMessage OnLinkEventReportAcknowledgement(SECsTransaction transaction)
        {
            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(2, 36, transaction.Secondary.Header);
                return null;
            }

            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 2;
            lSelfSecondary.Function = 36;

            lSelfSecondary.DataItem.Add("LRACK");
            lSelfSecondary.DataItem["LRACK"].Format = SECsFormat.Binary;
            lSelfSecondary.DataItem["LRACK"].Value = GetItemValue(transaction.Secondary.DataItem[0]);
            
            transaction.Secondary = lSelfSecondary;
        
            // As with S2F34, the transaction name chooses the event: "Unlink Event Report" gives
            // UnlinkEventReportsReply, any other name LinkEventReportsReply.
            if (transaction.Name == "Unlink Event Report")
            {
                FireSecondaryEvent(SecondaryEventType.UnlinkEventReportsReply, transaction);
            }
            else
            {
                FireSecondaryEvent(SecondaryEventType.LinkEventReportsReply, transaction);
            }

            return lSelfSecondary;
        }

        /// <summary>
        /// Expects one item and rebuilds it as a Binary ERACK.
        /// </summary>
        private SECsMessage OnEnableDisableEventReportAcknowledgement(SECsTransaction transaction)
        {
            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(2, 38, transaction.Secondary.Header);
                return null;
            }

            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 2;
            lSelfSecondary.Function = 38;

            lSelfSecondary.DataItem.Add("ERACK");
            lSelfSecondary.DataItem["ERACK"].Format = SECsFormat.Binary;
            lSelfSecondary.DataItem["ERACK"].Value = GetItemValue(transaction.Secondary.DataItem[0]);
            
            transaction.Secondary = lSelfSecondary;
            
            // Enable or disable is read from the original request, which must have been built with
            // items named "Ln" and "CEED"; a CEED whose text is "true" in any letter case counts
            // as enable, anything else as disable.
            if (transaction.Primary.DataItem["Ln"]["CEED"].Value.ToString().ToUpper() == "TRUE")
            {
                FireSecondaryEvent(SecondaryEventType.EnableEventReportReply, transaction);
            }
            else
            {
                FireSecondaryEvent(SecondaryEventType.DisableEventReportReply, transaction);
            }

            return lSelfSecondary;
        }

        /// <summary>
        /// Expects [HACK, [[CPNAME, CPACK]...]]; the top count, the pair count and every inner pair
        /// are checked, and any failure sends S9F7 and returns null.
        /// </summary>
        private SECsMessage OnLineCollectionReply(SECsTransaction transaction)
        {
            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 2;
            lSelfSecondary.Function = 42;

            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(2, 42, transaction.Secondary.Header);
                return null;
            }

            if (transaction.Secondary.DataItem[0].Count != 2)
            {
                InvalidSecsStructure(2, 42, transaction.Secondary.Header);
                return null;
            }
            
            lSelfSecondary.DataItem.Add("Ln");
            lSelfSecondary.DataItem[0].Format = SECsFormat.List;
            lSelfSecondary.DataItem[0].Add("HACK");
            lSelfSecondary.DataItem[0]["HACK"].Format = SECsFormat.Binary;
            lSelfSecondary.DataItem[0]["HACK"].Value = GetItemValue(transaction.Secondary.DataItem[0][0]);

            lSelfSecondary.DataItem[0].Add("Ln");
            lSelfSecondary.DataItem[0]["Ln"].Format = SECsFormat.List;

            for (int i = 0; i < transaction.Secondary.DataItem[0][1].Count; i++)
            {
                if (transaction.Secondary.DataItem[0][1][i].Count != 2)
                {
                    InvalidSecsStructure(2, 42, transaction.Secondary.Header);
                    return null;
                }

                // Each entry gets a distinct name, "Ln0", "Ln1" and so on, but later steps address
                // children by position.
                lSelfSecondary.DataItem[0][1].Add("Ln" + i.ToString());
                lSelfSecondary.DataItem[0][1][i].Format = SECsFormat.List;

                lSelfSecondary.DataItem[0][1][i].Add("CPNAME");
                lSelfSecondary.DataItem[0][1][i][0].Format = transaction.Secondary.DataItem[0][1][i][0].Format;
                lSelfSecondary.DataItem[0][1][i][0].Value = transaction.Secondary.DataItem[0][1][i][0].Value;

                lSelfSecondary.DataItem[0][1][i].Add("CPACK");
                lSelfSecondary.DataItem[0][1][i][1].Format = transaction.Secondary.DataItem[0][1][i][1].Format;
                lSelfSecondary.DataItem[0][1][i][1].Value = transaction.Secondary.DataItem[0][1][i][1].Value;
            }
            
            transaction.Secondary = lSelfSecondary;

            FireSecondaryEvent(SecondaryEventType.HostCommandReply, transaction);            
            return lSelfSecondary;            
        }

        #endregion

        #region Stream 5

        /// <summary>
        /// Handles an S5F1 alarm report and answers it here. The list must be [ALCD, ALID, ALTX];
        /// an ALID not found in the model is rejected with ACKC5 = 1 and no event. A known alarm is
        /// rebuilt with text from the model, accepted with ACKC5 = 0, and raised as AlarmSet or
        /// AlarmCleared.
        /// </summary>
        private void OnAlarmsRequest(SECsTransaction transaction)
        {
            bool _flag = false;

            if (transaction.Primary.DataItem.Count != 1)
            {
                InvalidSecsStructure(5, 1, transaction.Primary.Header);
                return;
            }

            if (transaction.Primary.DataItem[0].Count != 3)
            {
                InvalidSecsStructure(5, 1, transaction.Primary.Header);
                return;
            }

            SECsMessage psm = new SECsMessage();
            psm.Stream = 5;
            psm.Function = 1;

            // Message Content Acknowledgement
            SECsMessage ssm = new SECsMessage();
            // The S5F2 acknowledge is prepared up front so both the reject and the accept path
            // only fill in its ACKC5 byte.
            ssm.Stream = 5;
            ssm.Function = 2;
            ssm.DataItem.Add("ACKC5");
            ssm.DataItem["ACKC5"].Format = SECsFormat.Binary;
           
            // First Validate the Alarm ID
            ALID alarmIdentifier = Services.AlarmReporting.GetAlarmById(transaction.Primary.DataItem[0][1].ToInt32());
            // The ALID is read from the second list item as an integer and looked up in the
            // model's alarm definitions.
            if (alarmIdentifier == null)
            {
                ActivityTrace(Severity.Error, "Alarm Id: " + transaction.Primary.DataItem[0][1].Value.ToString() + " is not defined in the Tool Model");
                byte[] rejected = { 1 };
                ssm.DataItem["ACKC5"].Value = rejected;
                transaction.Secondary = ssm;
                ReplyOutStream(transaction);
            }
            else
            {
                if (transaction.Primary.DataItem[0].Count == 3)
                {
                    psm.DataItem.Add("Ln");
                    psm.DataItem["Ln"].Format = SECsFormat.List;

                    // Bit 7 of the ALCD byte selects set or cleared and the low seven bits the
                    // category: 0x85 (133) gives flag true and category 133 - 128 = 5. An ALCD
                    // outside 0 to 255 makes Convert.ToByte throw, and nothing in this handler
                    // catches it.
                    int _byteValue = Convert.ToInt32(transaction.Primary.DataItem[0][0].Value);
                    byte[] _bstream = { Convert.ToByte(transaction.Primary.DataItem[0][0].Value) };

                    BitArray _bits = new BitArray(_bstream);

                    if (_byteValue >= 128)
                        _byteValue = _byteValue - 128;
                    
                    _flag = _bits[7];

                    // The category number becomes text through the alarm service, and that text
                    // replaces the numeric ALCD in the rebuilt message.
                    string _alarmcategory = Services.AlarmReporting.GetAlarmCategory(_byteValue);

                    psm.DataItem["Ln"].Add("ALCD");
                    psm.DataItem["Ln"]["ALCD"].Format = SECsFormat.Ascii;
                    psm.DataItem["Ln"]["ALCD"].Value = _alarmcategory;

                    psm.DataItem["Ln"].Add("ALID");
                    // ALID takes its format from the model's configured item formats and its value
                    // from the model's logical name; ALTX is the model's description, not the text
                    // the sender put in the message.
                    psm.DataItem["Ln"]["ALID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.alid;
                    psm.DataItem["Ln"]["ALID"].Value = alarmIdentifier.logicalName;

                    psm.DataItem["Ln"].Add("ALTX");
                    psm.DataItem["Ln"]["ALTX"].Format = SECsFormat.Ascii;
                    psm.DataItem["Ln"]["ALTX"].Value = alarmIdentifier.description;

                    // The received primary is replaced on the transaction by the rebuilt one
                    // before the reply is sent.
                    transaction.Primary = psm;

                    byte[] accepted = { 0 };
                    ssm.DataItem["ACKC5"].Value = accepted;
                    transaction.Secondary = ssm;
                }
                else
                {
                    byte[] rejected = { 1 };
                    ssm.DataItem["ACKC5"].Value = rejected;
                    transaction.Secondary = ssm;
                }

                // The acknowledge is sent before subscribers hear of the alarm, so handlers cannot
                // change the ACKC5 that goes out.
                ReplyOutStream(transaction);

                if (_flag) 
                    FirePrimaryEvent(PrimaryEventType.AlarmSet, psm, transaction.Id);
                else
                    FirePrimaryEvent(PrimaryEventType.AlarmCleared, psm, transaction.Id);               
            }
        }

        /// <summary>
        /// Expects one item and rebuilds it as a Binary ACKC5.
        /// </summary>
        private SECsMessage OnEnableDisableAlarmReportAcknowledge(SECsTransaction transaction)
        {
            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(5, 4, transaction.Secondary.Header);
                return null;
            }

            SECsMessage lSecondaryMessage = new SECsMessage();
            lSecondaryMessage.Stream = 5;
            lSecondaryMessage.Function = 4;
            lSecondaryMessage.DataItem.Add("ACKC5");
            lSecondaryMessage.DataItem["ACKC5"].Format = SECsFormat.Binary;
            lSecondaryMessage.DataItem["ACKC5"].Value = GetItemValue(transaction.Secondary.DataItem[0]);          
            
            transaction.Secondary = lSecondaryMessage;

            // The transaction name chooses the event: "Enable Alarm Report" gives
            // EnableAlarmReportReply, any other name DisableAlarmReportReply.
            if (transaction.Name == "Enable Alarm Report")
            {
                FireSecondaryEvent(SecondaryEventType.EnableAlarmReportReply, transaction);
            }
            else
            {
                FireSecondaryEvent(SecondaryEventType.DisableAlarmReportReply, transaction);
            }

            return lSecondaryMessage;
        }

        /// <summary>
        /// Rebuilds an S5F6 alarm list. Each entry must be [ALCD, ALID, ALTX] with a non-empty
        /// ALCD, and becomes four items: ALCD as its low seven bits, ALCDESC with the category
        /// text, ALID in the model's format and ALTX as received. An ALCD of 0x85 yields ALCD 5 and
        /// the text for category 5. An empty list produces an empty "Ln" and still raises the
        /// event.
        /// </summary>
        private SECsMessage OnAlarmListReply(SECsTransaction transaction)
        {           
            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(5, 6, transaction.Secondary.Header);
                return null;
            }

            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 5;
            lSelfSecondary.Function = 6;
            lSelfSecondary.DataItem.Add("Ln");
            lSelfSecondary.DataItem["Ln"].Format = SECsFormat.List;

            for (int i = 0; i < transaction.Secondary.DataItem[0].Count; i++)
            {
                lSelfSecondary.DataItem["Ln"].Add("Ln");
                lSelfSecondary.DataItem["Ln"][i].Format = SECsFormat.List;

                // The entry is added before its check, but a failure returns null, so a partially
                // built message never reaches subscribers.
                if (transaction.Secondary.DataItem[0][i].Count != 3)
                {
                    InvalidSecsStructure(5, 6, transaction.Secondary.Header);
                    return null;
                }

                if (transaction.Secondary.DataItem[0][i][0].Value.ToString() == SECsNull)
                {
                    ActivityTrace(Severity.Error, "Illegal value of ALCD received from equipment");
                    return null;
                }
                int _byteValue = Convert.ToInt32(transaction.Secondary.DataItem[0][i][0].Value);
                byte[] _bstream = { Convert.ToByte(transaction.Secondary.DataItem[0][i][0].Value) };

                BitArray _bits = new BitArray(_bstream);

                if (_byteValue >= 128)
                    _byteValue = _byteValue - 128;

                bool _flag = _bits[7];

                string _alarmcategory = Services.AlarmReporting.GetAlarmCategory(_byteValue);                
                
                lSelfSecondary.DataItem["Ln"][i].Add("ALCD");
                lSelfSecondary.DataItem["Ln"][i]["ALCD"].Format = SECsFormat.Ascii;
                lSelfSecondary.DataItem["Ln"][i]["ALCD"].Value = _byteValue;

                lSelfSecondary.DataItem["Ln"][i].Add("ALCDESC");
                lSelfSecondary.DataItem["Ln"][i]["ALCDESC"].Format = SECsFormat.Ascii;
                lSelfSecondary.DataItem["Ln"][i]["ALCDESC"].Value = _alarmcategory;

                lSelfSecondary.DataItem["Ln"][i].Add("ALID");
                lSelfSecondary.DataItem["Ln"][i]["ALID"].Format = (SECsFormat) EquipmentModel.SecsItemFormats.alid;
                lSelfSecondary.DataItem["Ln"][i]["ALID"].Value = transaction.Secondary.DataItem[0][i][1].Value;

                lSelfSecondary.DataItem["Ln"][i].Add("ALTX");
                lSelfSecondary.DataItem["Ln"][i]["ALTX"].Format = SECsFormat.Ascii;
                lSelfSecondary.DataItem["Ln"][i]["ALTX"].Value = transaction.Secondary.DataItem[0][i][2].Value;
            }
            
            transaction.Secondary = lSelfSecondary;
            
            FireSecondaryEvent(SecondaryEventType.ListAlarmsReply, transaction);

            return lSelfSecondary;            
        }

        /// <summary>
        /// Same conversion as the S5F6 handler, applied to the S5F8 list of enabled alarms, and
        /// reported as ListEnabledAlarmsReply.
        /// </summary>
        private SECsMessage OnListEnabledAlarmsReply(SECsTransaction transaction)
        {           
            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(5, 8, transaction.Secondary.Header);
                return null;
            }

            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 5;
            lSelfSecondary.Function = 8;
            lSelfSecondary.DataItem.Add("Ln");
            lSelfSecondary.DataItem["Ln"].Format = SECsFormat.List;

            for (int i = 0; i < transaction.Secondary.DataItem[0].Count; i++)
            {
                lSelfSecondary.DataItem["Ln"].Add("Ln");
                lSelfSecondary.DataItem["Ln"][i].Format = SECsFormat.List;

                if (transaction.Secondary.DataItem[0][i].Count != 3)
                {
                    InvalidSecsStructure(5, 8, transaction.Secondary.Header);
                    return null;
                }

                if (transaction.Secondary.DataItem[0][i][0].Value.ToString() == SECsNull)
                {
                    ActivityTrace(Severity.Error, "Illegal value of ALCD received from equipment");
                    return null;
                }
                
                int _byteValue = Convert.ToInt32(transaction.Secondary.DataItem[0][i][0].Value);
                byte[] _bstream = { Convert.ToByte(transaction.Secondary.DataItem[0][i][0].Value) };

                BitArray _bits = new BitArray(_bstream);

                if (_byteValue >= 128)
                    _byteValue = _byteValue - 128;

                bool _flag = _bits[7];

                string _alarmcategory = Services.AlarmReporting.GetAlarmCategory(_byteValue);                

                lSelfSecondary.DataItem["Ln"][i].Add("ALCD");
                lSelfSecondary.DataItem["Ln"][i]["ALCD"].Format = SECsFormat.Ascii;
                lSelfSecondary.DataItem["Ln"][i]["ALCD"].Value = _byteValue;

                lSelfSecondary.DataItem["Ln"][i].Add("ALCDESC");
                lSelfSecondary.DataItem["Ln"][i]["ALCDESC"].Format = SECsFormat.Ascii;
                lSelfSecondary.DataItem["Ln"][i]["ALCDESC"].Value = _alarmcategory;

                lSelfSecondary.DataItem["Ln"][i].Add("ALID");
                lSelfSecondary.DataItem["Ln"][i]["ALID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.alid;
                lSelfSecondary.DataItem["Ln"][i]["ALID"].Value = transaction.Secondary.DataItem[0][i][1].Value;

                lSelfSecondary.DataItem["Ln"][i].Add("ALTX");
                lSelfSecondary.DataItem["Ln"][i]["ALTX"].Format = SECsFormat.Ascii;
                lSelfSecondary.DataItem["Ln"][i]["ALTX"].Value = transaction.Secondary.DataItem[0][i][2].Value;
            }

            transaction.Secondary = lSelfSecondary;

            FireSecondaryEvent(SecondaryEventType.ListEnabledAlarmsReply, transaction);

            return lSelfSecondary;
        }

        #endregion                

        #region Stream 6

        /// <summary>
        /// An S6F16 reply is matched against the model's event definition by OnEventReportData; the
        /// stream and function are set afterwards because the template built there carries none.
        /// </summary>
        private SECsMessage OnEventReportReply(SECsTransaction transaction)
        {
            SECsMessage lSelfSecondary = OnEventReportData(transaction.Secondary);
            if (lSelfSecondary == null)
            {
                return null;
            }

            lSelfSecondary.Stream = 6;
            lSelfSecondary.Function = 16;
            transaction.Secondary = lSelfSecondary;

            FireSecondaryEvent(SecondaryEventType.EventReportReply, transaction);

            return lSelfSecondary;
        }

        /// <summary>
        /// Handles an S6F11 event report and answers it here. A report that matches the model is
        /// rebuilt, accepted with ACK6 = 0 and then raised as an EventReport event; any mismatch is
        /// answered with ACK6 = 1 and no event. When the mismatch is structural, OnEventReportData
        /// has already sent an S9F7, so the peer gets both.
        /// </summary>
        private void OnEventReportRequest(SECsTransaction transaction)
        {
            SECsMessage ssm = new SECsMessage();
            ssm.Stream = 6;
            ssm.Function = 12;
            ssm.DataItem.Add("ACK6");
            ssm.DataItem["ACK6"].Format = SECsFormat.Binary;

            SECsMessage psm = OnEventReportData(transaction.Primary);
            if (psm != null)
            {
                psm.Stream = 6;
                psm.Function = 11;
                transaction.Primary = psm;

                byte[] accepted = { 0 };
                ssm.DataItem["ACK6"].Value = accepted;
                transaction.Secondary = ssm;
                ReplyOutStream(transaction);

                FirePrimaryEvent(PrimaryEventType.EventReport, psm, transaction.Id);
            }
            else
            {
                byte[] rejected = { 1 };
                ssm.DataItem["ACK6"].Value = rejected;
                transaction.Secondary = ssm;
                ReplyOutStream(transaction);
            }
        }

        #endregion

        #region Stream 7

        /// <summary>
        /// Checks that an S7F1 body is [PPID, LENGTH], renames the received items in place, and
        /// raises ProcessProgramLoadInquire; the subscriber answers with an S7F2 through SendReply.
        /// </summary>
        private void OnProcessProgramLoadInquireRequest(SECsTransaction transaction)
        {            
            if (transaction.Primary.DataItem.Count != 1 || transaction.Primary.DataItem[0].Count != 2)
            {
                InvalidSecsStructure(7, 1, transaction.Primary.Header);
                return;
            }

            SECsMessage primary = transaction.Primary;
            primary.DataItem[0].Name = "Ln";
            primary.DataItem[0][0].Name = "PPID";
            primary.DataItem[0][1].Name = "LENGTH";
            primary.NeedReply = transaction.NeedReply;
            FirePrimaryEvent(PrimaryEventType.ProcessProgramLoadInquire, primary, transaction.Id);
        }

        /// <summary>
        /// Same pattern for an S7F3: the pair is renamed PPID and PPBODY and raised as
        /// ProcessProgramSend for the subscriber to acknowledge.
        /// </summary>
        private void OnProcessProgramSendRequest(SECsTransaction transaction)
        {           
            if (transaction.Primary.DataItem.Count != 1 || transaction.Primary.DataItem[0].Count != 2)
            {
                InvalidSecsStructure(7, 3, transaction.Primary.Header);
                return;
            }

            SECsMessage primary = transaction.Primary;
            primary.DataItem[0].Name = "Ln";
            primary.DataItem[0][0].Name = "PPID";
            primary.DataItem[0][1].Name = "PPBODY";
            primary.NeedReply = transaction.NeedReply;
            FirePrimaryEvent(PrimaryEventType.ProcessProgramSend, primary, transaction.Id);            
        }

        /// <summary>
        /// An S7F5 must carry one item, renamed PPID in place, before ProcessProgramRequest is
        /// raised.
        /// </summary>
        private void OnProcessProgramRequest(SECsTransaction transaction)
        {
            if (transaction.Primary.DataItem.Count != 1)
            {
                InvalidSecsStructure(7, 5, transaction.Primary.Header);
                return;
            }

            SECsMessage primary = transaction.Primary;            
            primary.DataItem[0].Name = "PPID";
            primary.NeedReply = transaction.NeedReply;            
            FirePrimaryEvent(PrimaryEventType.ProcessProgramRequest, primary, transaction.Id);
        }

        /// <summary>
        /// The single top item is renamed "Ln"; the PPIDs inside keep whatever names they arrived
        /// with.
        /// </summary>
        private void OnDeleteProcessProgramRequest(SECsTransaction transaction)
        {
            if (transaction.Primary.DataItem.Count != 1)
            {
                InvalidSecsStructure(7, 17, transaction.Primary.Header);
                return;
            }

            SECsMessage primaryMessage = transaction.Primary;
            primaryMessage.DataItem[0].Name = "Ln";
            primaryMessage.NeedReply = transaction.NeedReply;
            FirePrimaryEvent(PrimaryEventType.DeleteProcessProgramRequest, primaryMessage, transaction.Id);
        }

        /// <summary>
        /// No structure check is made here; the received message is raised as it is with its
        /// NeedReply flag.
        /// </summary>
        private void OnCurrentEPPDRequest(SECsTransaction transaction)
        {
            SECsMessage primary = transaction.Primary;
            primary.NeedReply = transaction.NeedReply;
            FirePrimaryEvent(PrimaryEventType.CurrentEPPDRequest, primary, transaction.Id);                        
        }

        /// <summary>
        /// The single item is renamed PPGNT in place and the received message itself is returned,
        /// not a rebuilt copy.
        /// </summary>
        private SECsMessage OnProcessProgramLoadGrantReply(SECsTransaction transaction)
        {
            if (transaction.Secondary.DataItem.Count == 1)
            {
                transaction.Secondary.DataItem[0].Name = "PPGNT";                
                FireSecondaryEvent(SecondaryEventType.ProcessProgramInquireGrant, transaction);
                return transaction.Secondary;
            }
            else
            {                
                InvalidSecsStructure(7, 2, transaction.Secondary.Header);
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the single item as a Binary ACKC7, copying the value directly.
        /// </summary>
        private SECsMessage OnProcessProgramSendAcknowledgement(SECsTransaction transaction)
        {
            if (transaction.Secondary.DataItem.Count == 1)
            {
                SECsMessage lSelfSecondary = new SECsMessage();
                lSelfSecondary.Stream = 7;
                lSelfSecondary.Function = 4;

                lSelfSecondary.DataItem.Add("ACKC7");
                lSelfSecondary.DataItem["ACKC7"].Format = SECsFormat.Binary;
                lSelfSecondary.DataItem["ACKC7"].Value = transaction.Secondary.DataItem[0].Value;
                
                transaction.Secondary = lSelfSecondary;

                FireSecondaryEvent(SecondaryEventType.ProcessProgramSendReply, transaction);

                return lSelfSecondary;
            }
            else
            {
                InvalidSecsStructure(7, 4, transaction.Secondary.Header);
                return null;
            }
        }

        /// <summary>
        /// Expects one item holding [PPID, PPBODY]; both keep their received formats, so a binary
        /// or text body passes through unchanged.
        /// </summary>
        private SECsMessage OnProcessProgramDataReply(SECsTransaction transaction)
        {
            SECsMessage lSelfSecondary = new SECsMessage();

            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(7, 6, transaction.Secondary.Header);
                return null;
            }

            if (transaction.Secondary.DataItem[0].Count == 2)
            {
                lSelfSecondary.Stream = 7;
                lSelfSecondary.Function = 6;
                lSelfSecondary.DataItem.Add("Ln");
                lSelfSecondary.DataItem["Ln"].Format = SECsFormat.List;
                lSelfSecondary.DataItem["Ln"].Add("PPID");
                lSelfSecondary.DataItem["Ln"]["PPID"].Format = transaction.Secondary.DataItem[0][0].Format;
                lSelfSecondary.DataItem["Ln"]["PPID"].Value = transaction.Secondary.DataItem[0][0].Value;
                lSelfSecondary.DataItem["Ln"].Add("PPBODY");
                lSelfSecondary.DataItem["Ln"]["PPBODY"].Format = transaction.Secondary.DataItem[0][1].Format;
                lSelfSecondary.DataItem["Ln"]["PPBODY"].Value = transaction.Secondary.DataItem[0][1].Value;

                transaction.Secondary = lSelfSecondary;
                
                FireSecondaryEvent(SecondaryEventType.ProcessProgramDataReply, transaction);

                return lSelfSecondary;
            }
            else
            {
                InvalidSecsStructure(7, 6, transaction.Secondary.Header);
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the single item as a Binary ACKC7 and reports ProcessProgramDeleteAck.
        /// </summary>
        private SECsMessage OnDeleteProcessProgramReply(SECsTransaction transaction)
        {
            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(7, 18, transaction.Secondary.Header);
                return null;
            }

            SECsMessage lSelfSecondary = new SECsMessage();
            lSelfSecondary.Stream = 7;
            lSelfSecondary.Function = 18;

            lSelfSecondary.DataItem.Add("ACKC7");
            lSelfSecondary.DataItem["ACKC7"].Format = SECsFormat.Binary;
            lSelfSecondary.DataItem["ACKC7"].Value = transaction.Secondary.DataItem[0].Value;
            
            transaction.Secondary = lSelfSecondary;
            FireSecondaryEvent(SecondaryEventType.ProcessProgramDeleteAck, transaction);

            return lSelfSecondary;
        }

        /// <summary>
        /// Rebuilds the S7F20 list of program names; children are added unnamed through Add() and
        /// keep their received formats and values. The result is reported as CurrentEPPDReply.
        /// </summary>
        private SECsMessage OnProcessProgramListNamesReply(SECsTransaction transaction)
        {
            SECsMessage ssm = new SECsMessage();
            ssm.Stream = 7;
            ssm.Function = 20;
            ssm.DataItem.Add("Ln");
            ssm.DataItem["Ln"].Format = SECsFormat.List;

            if (transaction.Secondary.DataItem.Count != 1)
            {
                InvalidSecsStructure(7, 20, transaction.Secondary.Header);
                return null;
            }

            for (int i = 0; i < transaction.Secondary.DataItem[0].Count; i++)
            {
                ssm.DataItem["Ln"].Add();
                ssm.DataItem["Ln"][i].Format = transaction.Secondary.DataItem[0][i].Format;
                ssm.DataItem["Ln"][i].Value = transaction.Secondary.DataItem[0][i].Value;
            }

            transaction.Secondary = ssm;
            FireSecondaryEvent(SecondaryEventType.CurrentEPPDReply, transaction);
            return ssm;
        }

        #endregion

        #region Stream 9

        /// <summary>
        /// Sends a stream 9 error primary with no reply expected, carrying the raw header as a
        /// Binary MHEAD. The function number picks the error kind, for example 7 for illegal data
        /// or 9 for a transaction timeout.
        /// </summary>
        protected void ProcessStream9Error(int streamId, int functionId, byte[] header)
        {
            SECsMessage psm = CreateMessage(false, streamId, functionId);
            psm.DataItem.Add("MHEAD");
            psm.DataItem["MHEAD"].Format = SECsFormat.Binary;
            psm.DataItem["MHEAD"].Value = header;
            Send(psm);
        }

        /// <summary>
        /// Turns an incoming stream 9 message into readable text and traces it as an error, which
        /// also raises MessageActivityTrace. No reply and no primary event are produced. Functions
        /// 1 to 13 odd are described; any other function leaves the text empty but still traces.
        /// </summary>
        protected void ProcessStream9(SECsTransaction transaction)
        {
            StringBuilder message = new StringBuilder();

            switch(transaction.Primary.Function)
            {
                case (1):
                    {
                        message.Append("Unrecognized Device ID. ");
                        message.Append("The device ID in the message block header did not correspond to any known device ID in the node detecting the error.\n");
                                                
                        message.Append("MHEAD: " + GetItemValue(transaction.Primary.DataItem[0]));
                        break;
                    }
                case (3):
                    {
                        message.Append("Unrecognized Stream Type. ");
                        message.Append("The equipment does not recognize the stream type in the message block header.\n");

                        message.Append("MHEAD: " + GetItemValue(transaction.Primary.DataItem[0]));
                        break;                        
                    }
                case (5):
                    {                        
                        message.Append("Unrecognized Function Type. ");
                        message.Append("This message indicates that the function in the message ID is not recognized by the receiver.\n");
                        
                        message.Append("MHEAD: " + GetItemValue(transaction.Primary.DataItem[0]));
                        break;                                                
                    }
                case (7):
                    {
                        message.Append("Illegal Data. ");
                        message.Append("This message indicates that the stream and function were recognized, but the associated data format could not be interpreted.\n");

                        message.Append("MHEAD: " + GetItemValue(transaction.Primary.DataItem[0]));
                        break;
                    }
                case (9):
                    {   
                        message.Append("Transaction Timer Timeout. ");
                        message.Append("This message indicates that a transaction (receive) timer has timed out and that the corresponding transaction has been aborted. It is up to the host to respond to this error in an appropriate manner to keep the system operational.\n");

                        // For a transaction timeout the first item is labelled SHEAD instead of
                        // MHEAD; otherwise it is read the same way.
                        message.Append("SHEAD: " + GetItemValue(transaction.Primary.DataItem[0]));
                        break;                        
                    }
                case (11):
                    {                        
                        message.Append("Data Too Long. ");
                        message.Append("This message to the host indicates that the equipment has been sent more data than it can handle.\n");

                        message.Append("MHEAD: " + GetItemValue(transaction.Primary.DataItem[0]));
                        break;
                    }
                case (13):
                    {
                        message.Append("Conversation Timeout. ");
                        message.Append("Data were expected but none were received within a reasonable length of time. Resources have been cleared.\n");

                        // A conversation timeout is the one case that reads two children of the
                        // first item, MEXP and EDID, instead of a single value.
                        message.Append("MEXP: " + GetItemValue(transaction.Primary.DataItem[0][0]) + "\n");
                        message.Append("EDID: " + GetItemValue(transaction.Primary.DataItem[0][1]));
                        break;      
                    }
            }

            ActivityTrace(Severity.Error, message.ToString());
        }

        #endregion

        #region Stream 10

        /// <summary>
        /// The single item of the S10F2 reply is renamed ACKC10 in place and the received message
        /// is returned.
        /// </summary>
        private SECsMessage OnTerminalRequestAckFromHost(SECsTransaction transaction)
        {            
            transaction.Secondary.DataItem[0].Name = "ACKC10";

            FireSecondaryEvent(SecondaryEventType.TerminalRequestAck, transaction);

            return transaction.Secondary;
        }

        /// <summary>
        /// Handles an S10F3 terminal display: the body must be [TID, TEXT], and TEXT must arrive in
        /// the format the model sets for text items. A format mismatch sends S9F7 and raises no
        /// event; otherwise TerminalDisplay is raised with the renamed message.
        /// </summary>
        private void OnTerminalDisplaySingleRequest(SECsTransaction transaction)
        {
            if (transaction.Primary.DataItem.Count != 1)
            {
                InvalidSecsStructure(10, 3, transaction.Primary.Header);
                return;
            }
            
            if (transaction.Primary.DataItem[0].Count != 2)
            {
                InvalidSecsStructure(10, 3, transaction.Primary.Header);
                return;
            }

            ActivityTrace(Severity.Info, "Received Terminal Display from Host");

            SECsMessage psm = transaction.Primary;
            psm.DataItem[0].Name = "Ln";
            psm.DataItem[0][0].Name = "TID";
            psm.DataItem[0][1].Name = "TEXT";
            if (psm.DataItem[0][1].Format != (SECsFormat) EquipmentModel.SecsItemFormats.text)
            {                
                ActivityTrace(Severity.Error, "Unexpected format received in TEXT: " + psm.DataItem[0][1].Format.ToString());
                ProcessStream9Error(9, 7, psm.Header);
                return;
            }           

            FirePrimaryEvent(PrimaryEventType.TerminalDisplay, psm, transaction.Id);
        }

        #endregion

        #region Stream 14        

        /// <summary>
        /// Parses an S14F1 get-attribute request of five items, OBJSPEC, OBJTYPE, OBJECTS,
        /// QUALIFIERS and ATTRIBUTES, renaming them in place and filling a GAR object with the
        /// spec, type, object IDs, qualifiers and attribute IDs.
        /// </summary>
        private void OnGetAttributeRequest(SECsTransaction transaction)
        {
            if (transaction.Primary.DataItem.Count != 1 || transaction.Primary.DataItem[0].Count != 5)
            {
                InvalidSecsStructure(14, 1, transaction.Primary.Header);
                return;
            }

            SECsMessage psm = transaction.Primary;
            psm.DataItem[0].Name = "Ln";
            psm.DataItem[0][0].Name = "OBJSPEC";
            psm.DataItem[0][1].Name = "OBJTYPE";

            GAR request = new GAR(psm.DataItem[0][0].Value.ToString(), psm.DataItem[0][1].ToString());

            psm.DataItem[0][2].Name = "OBJECTS";
            SECsDataItem objects = psm.DataItem[0]["OBJECTS"];
            for (int i = 0; i < objects.Count; i++)
            {
                request.Objects.Add(objects[i].Value.ToString());
            }

            psm.DataItem[0][3].Name = "QUALIFIERS";
            SECsDataItem qualifiers = psm.DataItem[0]["QUALIFIERS"];
            for (int i = 0; i < qualifiers.Count; i++)
            {
                // Each qualifier must be an [ATTRID, ATTRDATA, ATTRRELN] triple; one bad qualifier
                // sends S9F7 and aborts the request with no event.
                SECsDataItem qualifier = psm.DataItem["Ln"]["QUALIFIERS"][i];
                if (qualifier.Count != 3)
                {
                    InvalidSecsStructure(14, 1, transaction.Primary.Header);
                    return;
                }
                qualifier[0].Name = "ATTRID";
                qualifier[1].Name = "ATTRDATA";
                qualifier[2].Name = "ATTRRELN";

                // Only qualifiers with a scalar ATTRDATA are added to the request; list-valued
                // ones are renamed but left out of the GAR object.
                if (qualifier[1].Format != SECsFormat.List)
                {
                    // ATTRRELN is converted to a 16-bit integer, so a value that does not fit
                    // throws out of this handler.
                    request.ObjectQualifiers.Add(qualifier[0].Value.ToString(), qualifier[1].Value.ToString(), qualifier[1].Format, Convert.ToInt16(qualifier[2].Value));
                }
            }

            psm.DataItem[0][4].Name = "ATTRIBUTES";
            SECsDataItem attributes = psm.DataItem[0]["ATTRIBUTES"];
            for (int i = 0; i < attributes.Count; i++)
            {
                request.Attributes.Add(attributes[i].Value.ToString());
            }

            // The parsed GAR is stored as the message's DataItem value, so subscribers can read
            // the typed request instead of walking the renamed items.
            psm.DataItem.Value = request;
            psm.NeedReply = transaction.NeedReply;
            FirePrimaryEvent(PrimaryEventType.GetAttributeRequest, psm, transaction.Id);
        }
        
        /// <summary>
        /// Rebuilds an S14F2 reply of [[[OBJID, [[ATTRID, ATTRDATA]...]]...], [OBJACK, [[ERRCODE,
        /// ERRTEXT]...]]] into a named tree and a GAD object stored in DataItem.Value. Each
        /// IsValidStructure failure clears flag and traces a warning without sending S9; loops keep
        /// going, and a cleared flag at the end returns null with no event.
        /// </summary>
        private SECsMessage OnGetAttributeDataReply(SECsTransaction transaction)
        {
            bool flag = true;
            SECsMessage secsMessage = new SECsMessage();
            secsMessage.Stream = 14;
            secsMessage.Function = 2;

            GAD attributeData = new GAD();                       
            if (!this.IsValidStructure(14, 2, transaction.Secondary.DataItem, 1, ref flag))
            {
                return null;
            }
            else
            {
                // The list added here is the child later reached as "Ln", and the OBJECTS list
                // hangs below it.
                secsMessage.DataItem.AddList();
                if (!IsValidStructure(14, 2, transaction.Secondary.DataItem[0], 2, ref flag))
                {
                    return null;
                }
                else
                {
                    secsMessage.DataItem["Ln"].Add("OBJECTS");
                    secsMessage.DataItem["Ln"]["OBJECTS"].Format = SECsFormat.List;

                    for (int i = 0; i < transaction.Secondary.DataItem[0][0].Count; i++)
                    {
                        secsMessage.DataItem["Ln"]["OBJECTS"].Add("Ln" + i.ToString());
                        secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()].Format = SECsFormat.List;

                        if (IsValidStructure(14, 2, transaction.Secondary.DataItem[0][0][i], 2, ref flag))
                        {
                            secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()].Add("OBJID");
                            secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["OBJID"].Format = transaction.Secondary.DataItem[0][0][i][0].Format;
                            secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["OBJID"].Value = transaction.Secondary.DataItem[0][0][i][0].Value;

                            OSAttributeCollection attributes = new OSAttributeCollection();

                            secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()].AddList();
                            for (int j = 0; j < transaction.Secondary.DataItem[0][0][i][1].Count; j++)
                            {
                                if (IsValidStructure(14, 2, transaction.Secondary.DataItem[0][0][i][1][j], 2, ref flag))
                                {
                                    OSAttribute attribute = new OSAttribute();

                                    secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"].Add("Ln" + j.ToString());
                                    secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"]["Ln" + j.ToString()].Format = SECsFormat.List;

                                    secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"]["Ln" + j.ToString()].Add("ATTRID");
                                    secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"]["Ln" + j.ToString()]["ATTRID"].Format = transaction.Secondary.DataItem[0][0][i][1][j][0].Format;
                                    secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"]["Ln" + j.ToString()]["ATTRID"].Value = transaction.Secondary.DataItem[0][0][i][1][j][0].Value;
                                    attribute.Id = transaction.Secondary.DataItem[0][0][i][1][j][0].Value.ToString();

                                    secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"]["Ln" + j.ToString()].Add("ATTRDATA");
                                    secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"]["Ln" + j.ToString()]["ATTRDATA"].Format = transaction.Secondary.DataItem[0][0][i][1][j][1].Format;
                                    attribute.AttrDataFormat = transaction.Secondary.DataItem[0][0][i][1][j][1].Format;

                                    // A list-valued ATTRDATA is placed into both the tree and the
                                    // attribute as the received item itself; a scalar one is
                                    // copied by value.
                                    if (transaction.Secondary.DataItem[0][0][i][1][j][1].Format == SECsFormat.List)
                                    {
                                        secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"]["Ln" + j.ToString()]["ATTRDATA"] = transaction.Secondary.DataItem[0][0][i][1][j][1];
                                        attribute.Data = transaction.Secondary.DataItem[0][0][i][1][j][1];
                                    }
                                    else
                                    {
                                        secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"]["Ln" + j.ToString()]["ATTRDATA"].Value = transaction.Secondary.DataItem[0][0][i][1][j][1].Value;
                                        attribute.Data = transaction.Secondary.DataItem[0][0][i][1][j][1].Value;
                                    }

                                    attributes.Add(attribute);
                                }
                            }

                            // Attributes are grouped under the object ID text, one collection per
                            // object that passed its pair check.
                            attributeData.Objects.Add(transaction.Secondary.DataItem[0][0][i][0].Value.ToString(), attributes);
                        }
                    }

                    // The acknowledge part is built only when every object and attribute passed,
                    // because it indexes the second half of the reply by position.
                    if (flag)
                    {
                        secsMessage.DataItem["Ln"].Add("ACK");
                        secsMessage.DataItem["Ln"]["ACK"].Format = SECsFormat.List;
                        secsMessage.DataItem["Ln"]["ACK"].Add("OBJACK");
                        secsMessage.DataItem["Ln"]["ACK"]["OBJACK"].Format = transaction.Secondary.DataItem[0][1][0].Format;
                        secsMessage.DataItem["Ln"]["ACK"]["OBJACK"].Value = transaction.Secondary.DataItem[0][1][0].Value;

                        attributeData.Acknowledgement.ObjAck = transaction.Secondary.DataItem[0][1][0].Value.ToString();

                        secsMessage.DataItem["Ln"]["ACK"].AddList();

                        for (int i = 0; i < transaction.Secondary.DataItem[0][1][1].Count; i++)
                        {
                            secsMessage.DataItem["Ln"]["ACK"]["Ln"].Add("Ln" + i.ToString());
                            secsMessage.DataItem["Ln"]["ACK"]["Ln"]["Ln" + i.ToString()].Format = SECsFormat.List;

                            if (IsValidStructure(14, 2, transaction.Secondary.DataItem[0][1][1][i], 2, ref flag))
                            {
                                secsMessage.DataItem["Ln"]["ACK"]["Ln"]["Ln" + i.ToString()].Add("ERRCODE");
                                secsMessage.DataItem["Ln"]["ACK"]["Ln"]["Ln" + i.ToString()]["ERRCODE"].Format = transaction.Secondary.DataItem[0][1][1][i][0].Format;
                                secsMessage.DataItem["Ln"]["ACK"]["Ln"]["Ln" + i.ToString()]["ERRCODE"].Value = transaction.Secondary.DataItem[0][1][1][i][0].Value;

                                secsMessage.DataItem["Ln"]["ACK"]["Ln"]["Ln" + i.ToString()].Add("ERRTEXT");
                                secsMessage.DataItem["Ln"]["ACK"]["Ln"]["Ln" + i.ToString()]["ERRTEXT"].Format = transaction.Secondary.DataItem[0][1][1][i][1].Format;
                                secsMessage.DataItem["Ln"]["ACK"]["Ln"]["Ln" + i.ToString()]["ERRTEXT"].Value = transaction.Secondary.DataItem[0][1][1][i][1].Value;

                                // ERRCODE is converted to a 16-bit integer before being stored
                                // with its text.
                                attributeData.Acknowledgement.ErrorReports.Add(Convert.ToInt16(transaction.Secondary.DataItem[0][1][1][i][0].Value), transaction.Secondary.DataItem[0][1][1][i][1].Value.ToString());
                            }
                        }
                    }
                    // Checked again because a bad error pair inside the acknowledge list clears
                    // the flag after the first check.
                    if (flag)
                    {
                        secsMessage.DataItem.Value = attributeData;
                        transaction.Secondary = secsMessage;

                        FireSecondaryEvent(SecondaryEventType.GetAttributeDataReply, transaction);
                        return secsMessage;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Same conversion as the S14F2 handler, applied to an S14F4 set-attribute reply and stored
        /// as a SAD object.
        /// </summary>
        private SECsMessage OnSetAttributeDataReply(SECsTransaction transaction)
        {
            bool flag = true;
            SECsMessage secsMessage = new SECsMessage();
            secsMessage.Stream = 14;
            secsMessage.Function = 4;

            SAD attributeData = new SAD();

            if (!IsValidStructure(14, 4, transaction.Secondary.DataItem, 1, ref flag))
            {
                return null;
            }
            else
            {
                secsMessage.DataItem.AddList();
                if (!IsValidStructure(14, 4, transaction.Secondary.DataItem[0], 2, ref flag))
                {
                    return null;
                }
                else
                {
                    secsMessage.DataItem["Ln"].Add("OBJECTS");
                    secsMessage.DataItem["Ln"]["OBJECTS"].Format = SECsFormat.List;

                    for (int i = 0; i < transaction.Secondary.DataItem[0][0].Count; i++)
                    {
                        secsMessage.DataItem["Ln"]["OBJECTS"].Add("Ln" + i.ToString());
                        secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()].Format = SECsFormat.List;

                        if (IsValidStructure(14, 4, transaction.Secondary.DataItem[0][0][i], 2, ref flag))
                        {
                            secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()].Add("OBJID");
                            secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["OBJID"].Format = transaction.Secondary.DataItem[0][0][i][0].Format;
                            secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["OBJID"].Value = transaction.Secondary.DataItem[0][0][i][0].Value;

                            OSAttributeCollection attributes = new OSAttributeCollection();

                            secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()].AddList();
                            for (int j = 0; j < transaction.Secondary.DataItem[0][0][i][1].Count; j++)
                            {
                                if (IsValidStructure(14, 4, transaction.Secondary.DataItem[0][0][i][1][j], 2, ref flag))
                                {
                                    OSAttribute attribute = new OSAttribute();

                                    secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"].Add("Ln" + j.ToString());
                                    secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"]["Ln" + j.ToString()].Format = SECsFormat.List;

                                    secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"]["Ln" + j.ToString()].Add("ATTRID");
                                    secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"]["Ln" + j.ToString()]["ATTRID"].Format = transaction.Secondary.DataItem[0][0][i][1][j][0].Format;
                                    secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"]["Ln" + j.ToString()]["ATTRID"].Value = transaction.Secondary.DataItem[0][0][i][1][j][0].Value;
                                    attribute.Id = transaction.Secondary.DataItem[0][0][i][1][j][0].Value.ToString();

                                    secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"]["Ln" + j.ToString()].Add("ATTRDATA");
                                    secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"]["Ln" + j.ToString()]["ATTRDATA"].Format = transaction.Secondary.DataItem[0][0][i][1][j][1].Format;
                                    attribute.AttrDataFormat = transaction.Secondary.DataItem[0][0][i][1][j][1].Format;

                                    if (transaction.Secondary.DataItem[0][0][i][1][j][1].Format == SECsFormat.List)
                                    {
                                        secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"]["Ln" + j.ToString()]["ATTRDATA"] = transaction.Secondary.DataItem[0][0][i][1][j][1];
                                        attribute.Data = transaction.Secondary.DataItem[0][0][i][1][j][1];
                                    }
                                    else
                                    {
                                        secsMessage.DataItem["Ln"]["OBJECTS"]["Ln" + i.ToString()]["Ln"]["Ln" + j.ToString()]["ATTRDATA"].Value = transaction.Secondary.DataItem[0][0][i][1][j][1].Value;
                                        attribute.Data = transaction.Secondary.DataItem[0][0][i][1][j][1].Value;
                                    }

                                    attributes.Add(attribute);
                                }
                            }

                            attributeData.Objects.Add(transaction.Secondary.DataItem[0][0][i][0].Value.ToString(), attributes);
                        }
                    }

                    if (flag)
                    {
                        secsMessage.DataItem["Ln"].Add("ACK");
                        secsMessage.DataItem["Ln"]["ACK"].Format = SECsFormat.List;
                        secsMessage.DataItem["Ln"]["ACK"].Add("OBJACK");
                        secsMessage.DataItem["Ln"]["ACK"]["OBJACK"].Format = transaction.Secondary.DataItem[0][1][0].Format;
                        secsMessage.DataItem["Ln"]["ACK"]["OBJACK"].Value = transaction.Secondary.DataItem[0][1][0].Value;

                        attributeData.Acknowledgement.ObjAck = transaction.Secondary.DataItem[0][1][0].Value.ToString();

                        secsMessage.DataItem["Ln"]["ACK"].AddList();

                        for (int i = 0; i < transaction.Secondary.DataItem[0][1][1].Count; i++)
                        {
                            secsMessage.DataItem["Ln"]["ACK"]["Ln"].Add("Ln" + i.ToString());
                            secsMessage.DataItem["Ln"]["ACK"]["Ln"]["Ln" + i.ToString()].Format = SECsFormat.List;

                            if (IsValidStructure(14, 4, transaction.Secondary.DataItem[0][1][1][i], 2, ref flag))
                            {
                                secsMessage.DataItem["Ln"]["ACK"]["Ln"]["Ln" + i.ToString()].Add("ERRCODE");
                                secsMessage.DataItem["Ln"]["ACK"]["Ln"]["Ln" + i.ToString()]["ERRCODE"].Format = transaction.Secondary.DataItem[0][1][1][i][0].Format;
                                secsMessage.DataItem["Ln"]["ACK"]["Ln"]["Ln" + i.ToString()]["ERRCODE"].Value = transaction.Secondary.DataItem[0][1][1][i][0].Value;

                                secsMessage.DataItem["Ln"]["ACK"]["Ln"]["Ln" + i.ToString()].Add("ERRTEXT");
                                secsMessage.DataItem["Ln"]["ACK"]["Ln"]["Ln" + i.ToString()]["ERRTEXT"].Format = transaction.Secondary.DataItem[0][1][1][i][1].Format;
                                secsMessage.DataItem["Ln"]["ACK"]["Ln"]["Ln" + i.ToString()]["ERRTEXT"].Value = transaction.Secondary.DataItem[0][1][1][i][1].Value;

                                attributeData.Acknowledgement.ErrorReports.Add(Convert.ToInt16(transaction.Secondary.DataItem[0][1][1][i][0].Value), transaction.Secondary.DataItem[0][1][1][i][1].Value.ToString());
                            }
                        }
                    }
                    if (flag)
                    {
                        secsMessage.DataItem.Value = attributeData;
                        transaction.Secondary = secsMessage;
                        FireSecondaryEvent(SecondaryEventType.SetAttributeDataReply, transaction);
                        return secsMessage;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Parses an S14F10 create-object acknowledge of [OBJSPEC, ATTRIBUTES, [OBJACK, [errors]]]
        /// in place on the received message and stores a COA object in DataItem.Value. Stream and
        /// function are overwritten and items renamed before validation finishes, so the received
        /// message is changed even when null is returned.
        /// </summary>
        private SECsMessage OnCreateObjectAck(SECsTransaction transaction)
        {            
            bool flag = true;
            SECsMessage secsMessage = transaction.Secondary;
            secsMessage.Stream = 14;
            secsMessage.Function = 10;

            COA createAck = new COA();

            if (!IsValidStructure(14, 10, transaction.Secondary.DataItem, 1, ref flag))
            {
                return null;
            }
            else
            {
                secsMessage.DataItem[0].Name = "Ln";
                if (IsValidStructure(14, 10, transaction.Secondary.DataItem[0], 3, ref flag))
                {
                    secsMessage.DataItem[0][0].Name = "OBJSPEC";
                    createAck.ObjSpec = secsMessage.DataItem[0][0].Value.ToString();
                    secsMessage.DataItem[0][1].Name = "ATTRIBUTES";
                    SECsDataItem attributes = secsMessage.DataItem[0][1];

                    for (int i = 0; i < attributes.Count; i++)
                    {
                        if (IsValidStructure(14, 10, attributes[i], 2, ref flag))
                        {
                            attributes[i][0].Name = "ATTRID";
                            attributes[i][1].Name = "ATTRDATA";
                            if (attributes[i][1].Format != SECsFormat.List)
                            {
                                // Scalar attribute data is kept as value plus format; a list is
                                // stored as the item itself with List format so its structure
                                // survives.
                                createAck.Attributes.Add(attributes[i][0].Value.ToString(), attributes[i][1].Value, attributes[i][1].Format);
                            }
                            else
                            {
                                createAck.Attributes.Add(attributes[i][0].Value.ToString(), attributes[i][1], SECsFormat.List);
                            }
                        }
                    }

                    secsMessage.DataItem[0][2].Name = "ACK";
                    // The acknowledge pair is checked on its own, so a bad attribute and a bad
                    // acknowledge each clear flag independently.
                    if (IsValidStructure(14, 10, secsMessage.DataItem[0][2], 2, ref flag))
                    {
                        secsMessage.DataItem[0][2][0].Name = "OBJACK";
                        createAck.Acknowledgement.ObjAck = secsMessage.DataItem[0][2][0].Value.ToString();
                        SECsDataItem errors = secsMessage.DataItem[0][2][1];

                        for (int i = 0; i < errors.Count; i++)
                        {
                            if (IsValidStructure(14, 10, errors[i], 2, ref flag))
                            {
                                errors[i][0].Name = "ERRCODE";
                                errors[i][1].Name = "ERRTEXT";
                                createAck.Acknowledgement.ErrorReports.Add(Convert.ToInt16(errors[i][0].Value), errors[i][1].Value.ToString());
                            }
                        }
                    }
                }

                if (flag)
                {
                    secsMessage.DataItem.Value = createAck;
                    FireSecondaryEvent(SecondaryEventType.CreateObjectAck, transaction);
                    return secsMessage;
                }
                return null;
            }
        }

        /// <summary>
        /// Same in-place approach for an S14F12 delete-object acknowledge, whose list is
        /// [ATTRIBUTES, [OBJACK, [errors]]], filling a DOA object.
        /// </summary>
        private SECsMessage OnDeleteObjectAck(SECsTransaction transaction)
        {
            bool flag = true;
            SECsMessage secsMessage = transaction.Secondary;
            secsMessage.Stream = 14;
            secsMessage.Function = 12;

            DOA deleteAck = new DOA();

            if (!IsValidStructure(14, 12, transaction.Secondary.DataItem, 1, ref flag))
            {
                return null;
            }
            else
            {
                secsMessage.DataItem[0].Name = "Ln";
                if (IsValidStructure(14, 12, transaction.Secondary.DataItem[0], 2, ref flag))
                {
                    secsMessage.DataItem[0][0].Name = "ATTRIBUTES";
                    SECsDataItem attributes = secsMessage.DataItem[0][0];

                    for (int i = 0; i < attributes.Count; i++)
                    {
                        if (IsValidStructure(14, 12, attributes[i], 2, ref flag))
                        {
                            attributes[i][0].Name = "ATTRID";
                            attributes[i][1].Name = "ATTRDATA";
                            if (attributes[i][1].Format != SECsFormat.List)
                            {
                                deleteAck.Attributes.Add(attributes[i][0].Value.ToString(), attributes[i][1].Value, attributes[i][1].Format);
                            }
                            else
                            {
                                deleteAck.Attributes.Add(attributes[i][0].Value.ToString(), attributes[i][1], SECsFormat.List);
                            }
                        }
                    }

                    secsMessage.DataItem[0][1].Name = "ACK";
                    if (IsValidStructure(14, 12, secsMessage.DataItem[0][1], 2, ref flag))
                    {
                        secsMessage.DataItem[0][1][0].Name = "OBJACK";
                        deleteAck.Acknowledgement.ObjAck = secsMessage.DataItem[0][1][0].Value.ToString();
                        SECsDataItem errors = secsMessage.DataItem[0][1][1];


                        for (int i = 0; i < errors.Count; i++)
                        {
                            if (IsValidStructure(14, 12, errors[i], 2, ref flag))
                            {
                                errors[i][0].Name = "ERRCODE";
                                errors[i][1].Name = "ERRTEXT";
                                deleteAck.Acknowledgement.ErrorReports.Add(Convert.ToInt16(errors[i][0].Value), errors[i][1].Value.ToString());
                            }
                        }
                    }
                }

                if (flag)
                {
                    secsMessage.DataItem.Value = deleteAck;
                    FireSecondaryEvent(SecondaryEventType.DeleteObjectAck, transaction);
                    return secsMessage;
                }
                return null;
            }
        }

        /// <summary>
        /// Parses an S14F20 service acknowledge of [SVCACK, LINKID, [[SPNAME, SPVAL]...]] in place
        /// into a GSA object. An empty LINKID rejects the reply with an error trace; a LINKID that
        /// does not convert to a 32-bit integer throws out of this method.
        /// </summary>
        private SECsMessage OnGenericServiceAck(SECsTransaction transaction)
        {
            bool flag = true;
            SECsMessage secsMessage = transaction.Secondary;
            secsMessage.Stream = 14;
            secsMessage.Function = 20;

            GSA serviceAck = new GSA();

            if (!IsValidStructure(14, 20, transaction.Secondary.DataItem, 1, ref flag))
            {
                return null;
            }
            else
            {
                secsMessage.DataItem[0].Name = "Ln";
                if (IsValidStructure(14, 20, transaction.Secondary.DataItem[0], 3, ref flag))
                {
                    secsMessage.DataItem[0][0].Name = "SVCACK";
                    secsMessage.DataItem[0][1].Name = "LINKID";
                    if (secsMessage.DataItem[0][1].Value.ToString() == SECsNull)
                    {
                        ActivityTrace(Severity.Error, "Invalid LINKID! It contains NULL value");
                        return null;
                    }

                    serviceAck.LinkId = Convert.ToInt32(secsMessage.DataItem[0][1].Value);
                    serviceAck.SvcAck = secsMessage.DataItem[0][0].Value.ToString();
                    SECsDataItem parameters = secsMessage.DataItem[0][2];

                    for (int i = 0; i < parameters.Count; i++)
                    {
                        if (IsValidStructure(14, 20, parameters[i], 2, ref flag))
                        {
                            parameters[i][0].Name = "SPNAME";
                            parameters[i][1].Name = "SPVAL";
                            if (parameters[i][1].Format != SECsFormat.List)
                            {
                                // Scalar parameter values keep their received format; list values
                                // are stored as the item itself with List format.
                                serviceAck.Parameters.Add(parameters[i][0].Value.ToString(), parameters[i][1].Value, parameters[i][1].Format);
                            }
                            else
                            {
                                serviceAck.Parameters.Add(parameters[i][0].Value.ToString(), parameters[i][1], SECsFormat.List);
                            }
                        }
                    }
                }

                if (flag)
                {
                    secsMessage.DataItem.Value = serviceAck;
                    FireSecondaryEvent(SecondaryEventType.GenericServiceAck, transaction);
                    return secsMessage;
                }
                return null;
            }
        }
        #endregion

        #region Stream 16

        /// <summary>
        /// Parses an S16F4 acknowledge of [PRJOBID, [ACKA, [[ERRCODE, ERRTEXT]...]]] in place into
        /// a PRJCA object; any failed count check clears _flag and the method then returns null
        /// with no event.
        /// </summary>
        private SECsMessage OnProcessJobCreateAck(SECsTransaction transaction)
        {
            bool _flag = true;
            SECsMessage _message = transaction.Secondary;
            PRJCA _item = new PRJCA();

            _message.Stream = 16;
            _message.Function = 4;            

            if (IsValidStructure(16, 4, transaction.Secondary.DataItem, 1, ref _flag))
            {
                _message.DataItem[0].Name = "Ln";
                if (IsValidStructure(16, 4, transaction.Secondary.DataItem[0], 2, ref _flag))
                {
                    transaction.Secondary.DataItem[0][0].Name = "PRJOBID";
                    transaction.Secondary.DataItem[0][1].Name = "Ln";

                    _item.PRJobId = transaction.Secondary.DataItem[0][0].ToString();

                    if (IsValidStructure(16, 4, transaction.Secondary.DataItem[0][1], 2, ref _flag))
                    {
                        transaction.Secondary.DataItem[0][1][0].Name = "ACKA";
                        transaction.Secondary.DataItem[0][1][1].Name = "Ln";

                        // ACKA is read as a boolean, and each error pair adds its code as an
                        // integer with its text.
                        _item.Acknowledgement.ACKA = transaction.Secondary.DataItem[0][1][0].ToBoolean();
                    }

                    // The error list is walked only while the checks hold; once the flag is
                    // cleared the result is dropped anyway.
                    for (int j = 0; _flag && j < transaction.Secondary.DataItem[0][1][1].Count; j++)
                    {
                        SECsDataItem _ei = transaction.Secondary.DataItem[0][1][1][j];

                        if (IsValidStructure(16, 4, _ei, 2, ref _flag))
                        {
                            transaction.Secondary.DataItem[0][1][1][j][0].Name = "ERRCODE";
                            transaction.Secondary.DataItem[0][1][1][j][1].Name = "ERRTEXT";

                            int _errorCode = transaction.Secondary.DataItem[0][1][1][j][0].ToInt();
                            string _errorText = transaction.Secondary.DataItem[0][1][1][j][1].ToString();

                            _item.Acknowledgement.ErrorReports.Add(_errorCode, _errorText);
                        }
                    }
                }
            }           

            if (_flag)
            {
                _message.DataItem.Value = _item;
                FireSecondaryEvent(SecondaryEventType.ProcessJobCreateAck, transaction);
                return _message;
            }
            return null;
        }

        /// <summary>
        /// Same structure and handling as the S16F4 handler, reported as ProcessJobCmdAck with a
        /// PRJCMDA object.
        /// </summary>
        private SECsMessage OnProcessJobCmdAck(SECsTransaction transaction)
        {
            bool _flag = true;
            SECsMessage _message = transaction.Secondary;
            PRJCMDA _item = new PRJCMDA();

            _message.Stream = 16;
            _message.Function = 6;

            if (IsValidStructure(16, 6, transaction.Secondary.DataItem, 1, ref _flag))
            {
                _message.DataItem[0].Name = "Ln";
                if (IsValidStructure(16, 6, transaction.Secondary.DataItem[0], 2, ref _flag))
                {
                    transaction.Secondary.DataItem[0][0].Name = "PRJOBID";
                    transaction.Secondary.DataItem[0][1].Name = "Ln";

                    _item.PRJobId = transaction.Secondary.DataItem[0][0].ToString();

                    if (IsValidStructure(16, 6, transaction.Secondary.DataItem[0][1], 2, ref _flag))
                    {
                        transaction.Secondary.DataItem[0][1][0].Name = "ACKA";
                        transaction.Secondary.DataItem[0][1][1].Name = "Ln";

                        _item.Acknowledgement.ACKA = transaction.Secondary.DataItem[0][1][0].ToBoolean();
                    }

                    // Because _flag is tested before the count, a malformed [ACKA, errors] pair
                    // stops the loop without its second child ever being indexed.
                    for (int j = 0; _flag && j < transaction.Secondary.DataItem[0][1][1].Count; j++)
                    {
                        SECsDataItem _ei = transaction.Secondary.DataItem[0][1][1][j];

                        if (IsValidStructure(16, 6, _ei, 2, ref _flag))
                        {
                            transaction.Secondary.DataItem[0][1][1][j][0].Name = "ERRCODE";
                            transaction.Secondary.DataItem[0][1][1][j][1].Name = "ERRTEXT";

                            int _errorCode = transaction.Secondary.DataItem[0][1][1][j][0].ToInt();
                            string _errorText = transaction.Secondary.DataItem[0][1][1][j][1].ToString();
                            
                            _item.Acknowledgement.ErrorReports.Add(_errorCode, _errorText);
                        }
                    }
                }
            }
            
            if (_flag)
            {
                _message.DataItem.Value = _item;
                FireSecondaryEvent(SecondaryEventType.ProcessJobCmdAck, transaction);
                return _message;
            }
            return null;
        }

        /// <summary>
        /// Parses an S16F7 alert of [TIMESTAMP, PRJOBID, PRJOBMILESTONE, [ACKA, [errors]]] into a
        /// PRJA object and raises ProcessJobAlertNotify when every check passed; failures only
        /// trace warnings and send no S9.
        /// </summary>
        private void OnProcessJobAlertNotifyRequest(SECsTransaction transaction)
        {
            bool _flag = true;
            PRJA _item = new PRJA();

            SECsMessage _message = transaction.Primary;

            if (IsValidStructure(16, 7, transaction.Primary.DataItem, 1, ref _flag))
            {
                _message.DataItem[0].Name = "Ln";
                if (IsValidStructure(16, 7, transaction.Primary.DataItem[0], 4, ref _flag))
                {
                    _message.DataItem[0][0].Name = "TIMESTAMP";
                    _message.DataItem[0][1].Name = "PRJOBID";
                    _message.DataItem[0][2].Name = "PRJOBMILESTONE";                    

                    _item.Timestamp = _message.DataItem[0][0].ToString();
                    _item.PRJobId = _message.DataItem[0][1].ToString();
                    _item.PRJobMilestone = _message.DataItem[0][2].ToInt();

                    string _prJobMilestoneText = string.Empty;
                    // Milestones 1 to 5 get fixed texts, so milestone 3 becomes "Job Processing
                    // Complete"; any other number becomes "Not defined" and is still accepted.
                    switch (_item.PRJobMilestone)
                    {
                        case 1:
                            _prJobMilestoneText = "Job Setup";
                            break;
                        case 2:
                            _prJobMilestoneText = "Job Processing";
                            break;
                        case 3:
                            _prJobMilestoneText = "Job Processing Complete";
                            break;
                        case 4:
                            _prJobMilestoneText = "Job Complete";
                            break;
                        case 5:
                            _prJobMilestoneText = "Job Waiting for Start";
                            break;
                        default:
                            _prJobMilestoneText = "Not defined";
                            break;
                    }

                    _item.PRJobMilestoneText = _prJobMilestoneText;

                    _message.DataItem[0][3].Name = "Ln";
                    if (IsValidStructure(16, 7, transaction.Primary.DataItem[0][3], 2, ref _flag))
                    {
                        _message.DataItem[0][3][0].Name = "ACKA";
                        _message.DataItem[0][3][1].Name = "Ln";

                        _item.Acknowledgement.ACKA = _message.DataItem[0][3][0].ToBoolean();

                        for (int j = 0; j < _message.DataItem[0][3][1].Count; j++)
                        {
                            if (IsValidStructure(16, 7, transaction.Primary.DataItem[0][3][1][j], 2, ref _flag))
                            {
                                _message.DataItem[0][3][1][j][0].Name = "ERRCODE";
                                _message.DataItem[0][3][1][j][1].Name = "ERRTEXT";
                                
                                _item.Acknowledgement.ErrorReports.Add(_message.DataItem[0][3][1][j][0].ToInt(), _message.DataItem[0][3][1][j][1].ToString());
                            }
                        }
                    }
                }
            }                       

            if (_flag)
            {
                _message.DataItem.Value = _item;
                _message.NeedReply = transaction.NeedReply;
                FirePrimaryEvent(PrimaryEventType.ProcessJobAlertNotify, _message, transaction.Id);
            }            
        }

        /// <summary>
        /// Parses an S16F9 event notification of [PREVENTID, TIMESTAMP, PRJOBID, [[VID, VALUE]...]]
        /// into a PRJE object; each variable pair is stored as two strings.
        /// </summary>
        private void OnProcessJobEventNotifyNotificationRequest(SECsTransaction transaction)
        {
            bool _flag = true;
            PRJE _item = new PRJE();
            SECsMessage _message = transaction.Primary;

            if (IsValidStructure(16, 9, transaction.Primary.DataItem, 1, ref _flag))
            {
                _message.DataItem[0].Name = "Ln";
                if (IsValidStructure(16, 9, transaction.Primary.DataItem[0], 4, ref _flag))
                {
                    _message.DataItem[0][0].Name = "PREVENTID";
                    _message.DataItem[0][1].Name = "TIMESTAMP";
                    _message.DataItem[0][2].Name = "PRJOBID";

                    _item.PREventId = _message.DataItem[0][0].ToString();
                    _item.Timestamp = _message.DataItem[0][1].ToString();
                    _item.PRJobId = _message.DataItem[0][2].ToString();

                    _message.DataItem[0][3].Name = "Ln";
                    for (int j = 0; j < _message.DataItem[0][3].Count; j++)
                    {
                        // A bad variable pair is skipped, but it clears _flag, so the whole
                        // notification is then dropped with no event.
                        if (IsValidStructure(16, 9, transaction.Primary.DataItem[0][3][j], 2, ref _flag))
                        {
                            _message.DataItem[0][3][j][0].Name = "VID";
                            _message.DataItem[0][3][j][1].Name = "VALUE";

                            _item.Variables.Add(_message.DataItem[0][3][j][0].ToString(), _message.DataItem[0][3][j][1].ToString());
                        }
                    }
                }                
            }

            if (_flag)
            {
                _message.DataItem.Value = _item;
                _message.NeedReply = transaction.NeedReply;
                FirePrimaryEvent(PrimaryEventType.ProcessJobEventNotify, _message, transaction.Id);
            }
        }

        /// <summary>
        /// Same structure and handling as the S16F4 handler, reported as ProcessJobCreateEnhAck.
        /// </summary>
        private SECsMessage OnProcessJobCreateEnhAck(SECsTransaction transaction)
        {
            bool _flag = true;
            SECsMessage _message = transaction.Secondary;
            PRJCA _item = new PRJCA();

            _message.Stream = 16;
            _message.Function = 12;

            if (IsValidStructure(16, 12, transaction.Secondary.DataItem, 1, ref _flag))
            {
                _message.DataItem[0].Name = "Ln";
                if (IsValidStructure(16, 12, transaction.Secondary.DataItem[0], 2, ref _flag))
                {
                    transaction.Secondary.DataItem[0][0].Name = "PRJOBID";
                    transaction.Secondary.DataItem[0][1].Name = "Ln";

                    _item.PRJobId = transaction.Secondary.DataItem[0][0].ToString();

                    if (IsValidStructure(16, 12, transaction.Secondary.DataItem[0][1], 2, ref _flag))
                    {
                        transaction.Secondary.DataItem[0][1][0].Name = "ACKA";
                        transaction.Secondary.DataItem[0][1][1].Name = "Ln";

                        _item.Acknowledgement.ACKA = transaction.Secondary.DataItem[0][1][0].ToBoolean();
                    }

                    for (int j = 0; _flag && j < transaction.Secondary.DataItem[0][1][1].Count; j++)
                    {
                        SECsDataItem _ei = transaction.Secondary.DataItem[0][1][1][j];

                        if (IsValidStructure(16, 12, _ei, 2, ref _flag))
                        {
                            transaction.Secondary.DataItem[0][1][1][j][0].Name = "ERRCODE";
                            transaction.Secondary.DataItem[0][1][1][j][1].Name = "ERRTEXT";

                            int _errorCode = transaction.Secondary.DataItem[0][1][1][j][0].ToInt();
                            string _errorText = transaction.Secondary.DataItem[0][1][1][j][1].ToString();

                            _item.Acknowledgement.ErrorReports.Add(_errorCode, _errorText);
                        }
                    }
                }
            }

            if (_flag)
            {
                _message.DataItem.Value = _item;
                FireSecondaryEvent(SecondaryEventType.ProcessJobCreateEnhAck, transaction);
                return _message;
            }
            return null;
        }

        /// <summary>
        /// Parses an S16F20 list of [PRJOBID, PRSTATE] pairs into a PRJOBS collection, each state
        /// read as an integer; an empty list still raises the event.
        /// </summary>
        private SECsMessage OnProcessJobListEnhAck(SECsTransaction transaction)
        {
            bool _flag = true;
            SECsMessage _message = transaction.Secondary;
            PRJOBS _item = new PRJOBS();

            _message.Stream = 16;
            _message.Function = 20;

            if (IsValidStructure(16, 20, transaction.Secondary.DataItem, 1, ref _flag))
            {
                _message.DataItem[0].Name = "Ln";
                for (int j = 0; j < _message.DataItem[0].Count; j++)
                {
                    if (IsValidStructure(16, 20, _message.DataItem[0][j], 2, ref _flag))
                    {
                        _message.DataItem[0][j][0].Name = "PRJOBID";
                        _message.DataItem[0][j][1].Name = "PRSTATE";

                        _item.Add(_message.DataItem[0][j][0].ToString(), _message.DataItem[0][j][1].ToInt());
                    }
                }
            }
            
            if (_flag)
            {
                _message.DataItem.Value = _item;
                FireSecondaryEvent(SecondaryEventType.ProcessJobListEnhAck, transaction);
                return _message;
            }
            return null;
        }

        /// <summary>
        /// The single item is only renamed PRJOBSPACE; no typed object is stored in DataItem.Value
        /// for this reply.
        /// </summary>
        private SECsMessage OnProcessJobSpaceReply(SECsTransaction transaction)
        {
            bool _flag = true;
            SECsMessage _message = transaction.Secondary;
            
            _message.Stream = 16;
            _message.Function = 22;

            if (IsValidStructure(16, 22, transaction.Secondary.DataItem, 1, ref _flag))
            {
                _message.DataItem[0].Name = "PRJOBSPACE";                
            }

            if (_flag)
            {
                FireSecondaryEvent(SecondaryEventType.ProcessJobSpaceReply, transaction);
                return _message;
            }
            return null;
        }

        /// <summary>
        /// Parses an S16F28 acknowledge of [ACKA, [ERRCODE, ERRTEXT]] into a CJCMDA object; the
        /// error report is filled only when the inner list has exactly two items, and an empty
        /// inner list leaves it untouched.
        /// </summary>
        private SECsMessage OnControlJobCmdAck(SECsTransaction transaction)
        {
            bool _flag = true;
            SECsMessage _message = transaction.Secondary;
            CJCMDA _item = new CJCMDA();

            _message.Stream = 16;
            _message.Function = 28;

            if (IsValidStructure(16, 28, transaction.Secondary.DataItem, 1, ref _flag))
            {
                _message.DataItem[0].Name = "Ln";
                if (IsValidStructure(16, 28, transaction.Secondary.DataItem[0], 2, ref _flag))
                {
                    _message.DataItem[0][0].Name = "ACKA";
                    _message.DataItem[0][1].Name = "Ln";
                                        
                    _item.ACKA = _message.DataItem[0][0].ToBoolean();
                    if (_message.DataItem[0][1].Count == 2)
                    {
                        _item.ErrorReport.ErrorCode = _message.DataItem[0][1][0].ToInt();
                        _item.ErrorReport.ErrorText = _message.DataItem[0][1][1].ToString();
                    }                    
                }
            }

            if (_flag)
            {
                _message.DataItem.Value = _item;
                FireSecondaryEvent(SecondaryEventType.ControlJobCmdAck, transaction);
                return _message;
            }
            return null;            
        }
        
        #endregion        

        #region Support Methods

        /// <summary>
        /// Builds the expected event report shape for a CEID from the model: [DATAID, CEID,
        /// [[RPTID, [variables]]...]]. CEIDs are searched in order by their id text; when none
        /// matches, null is returned without a trace.
        /// </summary>
        private SECsMessage CreateEventReportSend(string eventId)
        {
            CEID _item = null;
            for (int i = 0; i < EquipmentModel.DataCollections.CEIDs.Count; i++)
            {
                if (EquipmentModel.DataCollections.CEIDs[i].id.ToString() == eventId)
                {
                    _item = EquipmentModel.DataCollections.CEIDs[i];
                    if (_item != null)
                    {
                        SECsMessage _result = new SECsMessage();
                        _result.DataItem.Add("Ln");
                        _result.DataItem["Ln"].Format = SECsFormat.List;
                        _result.DataItem["Ln"].Add("DATAID");
                        // DATAID gets its format from the model but no value; OnEventReportData
                        // fills both from the received report.
                        _result.DataItem["Ln"]["DATAID"].Format = (SECsFormat) EquipmentModel.SecsItemFormats.dataid;                       
                        _result.DataItem["Ln"].Add("CEID");
                        _result.DataItem["Ln"]["CEID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.ceid;
                        _result.DataItem["Ln"]["CEID"].Value = _item.logicalName;
                        _result.DataItem["Ln"].Add("Ln");
                        _result.DataItem["Ln"]["Ln"].Format = SECsFormat.List;                      

                        for (int j = 0; j < _item.RPTIDCollection.Count; j++)
                        {
                            _result.DataItem["Ln"]["Ln"].Add("Ln");
                            _result.DataItem["Ln"]["Ln"][j].Format = SECsFormat.List;
                            _result.DataItem["Ln"]["Ln"][j].Add("RPTID");
                            _result.DataItem["Ln"]["Ln"][j][0].Format = (SECsFormat)EquipmentModel.SecsItemFormats.rptid;
                            RPTIDType _rptItem = _item.RPTIDCollection[j];
                            _result.DataItem["Ln"]["Ln"][j][0].Value = _rptItem.logicalName;
                            // The RPTID value holds the logical name while its Tag keeps the model
                            // ID, which OnEventReportData compares with the ID the peer sent.
                            _result.DataItem["Ln"]["Ln"][j][0].Tag = _rptItem.id;
                            _result.DataItem["Ln"]["Ln"][j].Add("Ln");
                            _result.DataItem["Ln"]["Ln"][j]["Ln"].Format = SECsFormat.List;
                            for (int k = 0; k < _rptItem.Count; k++)
                            {
                                ReportVariable _variable = _rptItem[k];
                                _result.DataItem["Ln"]["Ln"][j]["Ln"].Add(_variable.logicalName);
                                // Each variable child is named by its logical name, its Tag holds
                                // the kind of variable and its Value holds the variable ID until
                                // OnEventReportData replaces it with the mapped value.
                                _result.DataItem["Ln"]["Ln"][j]["Ln"][_variable.logicalName].Tag = _variable.varType;                                
                                _result.DataItem["Ln"]["Ln"][j]["Ln"][_variable.logicalName].Value = _variable.id;
                            }
                        }
                        return _result;
                    }
                    ActivityTrace(Severity.Error, "Event Id: " + eventId + " does not exist in the tool model");
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches a received [DATAID, CEID, [[RPTID, [V...]]...]] against the template for its
        /// CEID and returns the filled template. A wrong top shape sends S9F7; a mismatched report
        /// count, report ID or variable count only traces an error; either way null is returned.
        /// </summary>
        private SECsMessage OnEventReportData(SECsMessage message)
        {
            if (message.DataItem.Count != 1)
            {
                InvalidSecsStructure(message.Stream, message.Function, message.Header);
                return null;
            }
            else if (message.DataItem[0].Count != 3)
            {
                InvalidSecsStructure(message.Stream, message.Function, message.Header);
                return null;
            }
            else
            {
                // The CEID is matched by its text; an unknown CEID returns null with no trace from
                // this method.
                SECsMessage _item = CreateEventReportSend(message.DataItem[0][1].Value.ToString());
                
                if (_item == null)
                {
                    return null;
                }

                // Initialize CEID/DATAID
                _item.DataItem["Ln"]["DATAID"].Format = message.DataItem[0][0].Format;
                // DATAID keeps both the format and the value the peer sent.
                _item.DataItem["Ln"]["DATAID"].Value = message.DataItem[0][0].Value;

                // Initialize RPTID/Variables
                try
                {
                    // Reports are compared by position: with model reports 10 then 20 and received
                    // reports 20 then 10, the first comparison fails.
                    if (message.DataItem[0][2].Count != _item.DataItem[0][2].Count)
                    {
                        ActivityTrace(Severity.Error, "Event Id: " + message.DataItem[0][1].Value.ToString() + " has a mismatch count of total reports sent by equipment as compared to what is configured in the tool model. Please verify your tool model configuration for this event!");
                        return null;
                    }

                    for (int i = 0; i < message.DataItem[0][2].Count; i++)
                    {
                        // IDs are compared as text, the received RPTID value against the Tag
                        // stored from the model.
                        if (message.DataItem[0][2][i][0].Value.ToString() != _item.DataItem["Ln"]["Ln"][i][0].Tag.ToString())
                        {
                            ActivityTrace(Severity.Error, "Report Id mismatch! Please verify your Tool Model configuration setting for this event.");
                            return null;
                        }

                        _item.DataItem["Ln"]["Ln"][i][0].Format = message.DataItem[0][2][i][0].Format;                       

                        if (message.DataItem[0][2][i][1].Count != _item.DataItem[0][2][i][1].Count)
                        {
                            ActivityTrace(Severity.Error, "Report Id: " + message.DataItem[0][2][i][0].Value.ToString() + " has a mismatch count of variables sent by equipment as compared to what is configured in the tool model. Please verify your tool model configuration for this report!");
                            return null;
                        }

                        for (int j = 0; j < message.DataItem[0][2][i][1].Count; j++)
                        {
                            // Each variable takes the received format, and its value comes from
                            // the lookup matching its kind, given the stored variable ID and the
                            // received value text.
                            _item.DataItem["Ln"]["Ln"][i]["Ln"][j].Format = message.DataItem[0][2][i][1][j].Format;
                            
                            // Any tag that is not a status variable or an equipment constant is
                            // treated as a data variable.
                            VariableType _varType = (VariableType)_item.DataItem["Ln"]["Ln"][i]["Ln"][j].Tag;
                            if (_varType == VariableType.StatusVariable)
                            {
                                _item.DataItem["Ln"]["Ln"][i]["Ln"][j].Value = Services.ControlDiagnostic.LookUpSvIdMappingValue(_item.DataItem["Ln"]["Ln"][i]["Ln"][j].Value.ToString(), message.DataItem[0][2][i][1][j].Value.ToString());
                            }
                            else if (_varType == VariableType.EquipmentConstant)
                            {
                                _item.DataItem["Ln"]["Ln"][i]["Ln"][j].Value = Services.ControlDiagnostic.LookUpEcIdMappingValue(_item.DataItem["Ln"]["Ln"][i]["Ln"][j].Value.ToString(), message.DataItem[0][2][i][1][j].Value.ToString());
                            }
                            else
                            {
                                _item.DataItem["Ln"]["Ln"][i]["Ln"][j].Value = Services.ControlDiagnostic.LookUpDvIdMappingValue(_item.DataItem["Ln"]["Ln"][i]["Ln"][j].Value.ToString(), message.DataItem[0][2][i][1][j].Value.ToString());
                            }                           
                        }
                    }                    
                }
                catch
                {
                    // Any exception while matching, such as a missing child or an unreadable tag,
                    // is answered with S9F7 and a null result.
                    InvalidSecsStructure(message.Stream, message.Function, message.Header);
                    return null;
                }

                return _item;
            }
        }

        #endregion       

        #region Public Methods

        /// <summary>
        /// Queues the message as a new outgoing transaction and then sleeps 10 ms on the caller's
        /// thread. Failures, including the license-expired exception, are traced rather than
        /// thrown.
        /// </summary>
        public virtual void Send(SECsMessage message)
        {            
            ThreadProcessStreamMessage(message);
            
            Thread.Sleep(10);
        }

        /// <summary>
        /// Runs on the caller's thread: it creates the transaction, copies the message name that
        /// some reply handlers use to pick their event, and hands it to EnqueueTransaction.
        /// </summary>
        private void ThreadProcessStreamMessage(SECsMessage message)
        {                      
            try
            {
                SECsTransaction transaction = CreateTransaction(message.NeedReply, message.Stream, message.Function);
                transaction.Primary = message;
                transaction.Name = message.Name;
                transaction.DirectionId = 1;
                EnqueueTransaction(transaction);
            }
            catch (Exception exc)
            {
                ActivityTrace(Severity.Error, exc.Message);
            }
        }

        /// <summary>
        /// Uses a maxWait of 10, which with the polling below means up to 1,000 polls of 100 ms,
        /// about 100 seconds.
        /// </summary>
        public virtual SECsMessage SendAndWait(SECsMessage message)
        {
            SECsMessage result = null;
            try
            {
                result = SendAndWait(message, 10);                
            }
            catch (Exception exc)
            {
                ActivityTrace(Severity.Error, exc.Message);
            }
            return result;
        }

        /// <summary>
        /// Sends the message on a separate thread and polls the compiler for the reply every 100
        /// ms, maxWait * 100 times; maxWait 2 allows 200 polls, about 20 seconds. A reply is
        /// rebuilt by FireSecondaryReply and that result, possibly null, is returned; on timeout or
        /// error the result is null.
        /// </summary>
        public virtual SECsMessage SendAndWait(SECsMessage message, int maxWait)
        {
            SECsMessage result = null;
            try
            {
                SECsTransaction transaction = CreateTransaction(message.NeedReply, message.Stream, message.Function);
                transaction.Primary = message;
                transaction.Name = message.Name;
                // Direction 3 marks a transaction whose reply is collected by polling here; Send
                // uses 1 and SendReply 2.
                transaction.DirectionId = 3;

                // The enqueue runs on its own thread so polling starts at once; the thread is not
                // joined.
                Thread _thread = new Thread(new ParameterizedThreadStart(ParameterisedThreadProcessStreamMessage));
                _thread.Start(transaction);

                for (int i = 0; i < maxWait * 100; i++)
                {
                    Thread.Sleep(100);
                    SECsMessage reply = _secsCompiler.GetReply(transaction.Id);
                    if (reply != null)
                    {                        
                        transaction.Secondary = reply;
                        // The reply's name is rebuilt from its numbers, so stream 1 function 4
                        // becomes "S1F4" and goes to the matching handler.
                        return FireSecondaryReply("S" + reply.Stream.ToString() + "F" + reply.Function.ToString(), transaction);
                    }
                }
                result = null;
            }
            catch (Exception exc)
            {
                ActivityTrace(Severity.Error, exc.Message);
                result = null;
            }
            return result;
        }

        private void ParameterisedThreadProcessStreamMessage(object state)
        {
            this.EnqueueTransaction((SECsTransaction)state);
        }

        /// <summary>
        /// Answers an inbound transaction. CreateTransaction still takes a new ID from the
        /// compiler, which is then overwritten with the given ID so the compiler pairs this reply
        /// with the request it answers. Failures are traced, not thrown.
        /// </summary>
        public virtual void SendReply(SECsMessage reply, int transactionId)
        {
            try
            {
                SECsTransaction transaction = CreateTransaction(reply.NeedReply, reply.Stream, reply.Function);
                transaction.Secondary = reply;
                transaction.Name = reply.Name;
                transaction.Id = transactionId;
                transaction.DirectionId = 2;
                ReplyOutStream(transaction);                
            }
            catch (Exception exc)
            {
                ActivityTrace(Severity.Error, exc.Message);
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Compares an item's child count with the expected count. On a mismatch it traces a
        /// warning, without sending S9, and clears flag; it never sets flag back to true, so one
        /// failure stays recorded across all later checks in the same handler.
        /// </summary>
        protected bool IsValidStructure(int stream, int function, SECsDataItem secsItem, int count, ref bool flag)
        {
            if (secsItem.Count != count)
            {
                InvalidSecsStructure(stream, function);
                flag = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Warning-only variant: it names the message, for example "S14F2", and sends nothing to
        /// the peer.
        /// </summary>
        protected void InvalidSecsStructure(int streamId, int functionId)
        {
            string _s = "S" + streamId + "F" + functionId;
            string _message = "Invalid structure of " + _s + " received! Thread is aborted";
            ActivityTrace(Severity.Warning, _message);
        }

        /// <summary>
        /// Always sends S9F7 with the given header, whatever stream and function are passed; those
        /// two only appear in the error text that follows.
        /// </summary>
        protected void InvalidSecsStructure(int streamId, int functionId, byte[] header)
        {
            SECsMessage psm = CreateMessage(false, 9,7);
            psm.DataItem.Add("MHEAD");
            psm.DataItem[0].Format = SECsFormat.Binary;           
            psm.DataItem[0].Value = header;
            Send(psm);

            string _s = "S" + streamId + "F" + functionId;
            string _message = "Invalid data of " + _s + " received! Thread is aborted";
            ActivityTrace(Severity.Error, _message);            
        }

        /// <summary>
        /// Has the signature of a timer's Elapsed handler. It disconnects, drops the model and sets
        /// _disposed, so every later attempt to build a message or transaction throws
        /// LicenseExpiresException.
        /// </summary>
        private void OnLicenseExpired(object sender, ElapsedEventArgs e)
        {
            this.Disconnect();            
            this._equipmentModel = null;            
            this._disposed = true;
            this.ActivityTrace(Severity.Error, "License expires!!! Please restart the instance again");
        }

        /// <summary>
        /// Returns null for a null item instead of throwing, so handlers can copy a value without a
        /// separate null check.
        /// </summary>
        protected object GetItemValue(SECsDataItem item)
        {
            if (item != null)
                return item.Value;
            return null;
        }

        /// <summary>
        /// Throws once the license has expired. Stream and function are set on the transaction's
        /// own Primary; callers that send a message replace that Primary, while SendReply keeps it
        /// alongside its Secondary.
        /// </summary>
        protected SECsTransaction CreateTransaction(bool needReply, int streamId, int functionId)
        {
            if (this._disposed)
            {
                throw new LicenseExpiresException();
            }
            
            SECsTransaction result = new SECsTransaction();
            result.NeedReply = needReply;
            result.Primary.Stream = streamId;
            result.Primary.Function = functionId;
            // Each transaction gets a fresh ID from the current compiler, so the controller must
            // be initialized first.
            result.Id = this._secsCompiler.NewTransactionId();
            // The pending tag is copied here and cleared when the transaction is enqueued or
            // replied.
            result.Tag = this._tag;
            return result;
        }

        /// <summary>
        /// Same expiry check as CreateTransaction; the message is returned without any data items.
        /// </summary>
        protected SECsMessage CreateMessage(bool needReply, int streamId, int functionId)
        {
            if (this._disposed)
            {
                throw new LicenseExpiresException();
            }

            SECsMessage result = new SECsMessage();
            result.Stream = streamId;
            result.Function = functionId;
            result.NeedReply = needReply;
            return result;
        }        

        /// <summary>
        /// Returns the current counter, then advances it: 100 on the first call, 101 on the next.
        /// </summary>
        protected long GetDataId()
        {
            long result;
            result = this._dataId;
            this._dataId += 1L;
            return result;
        }

        #endregion

        #region Get/Set of attributes

        /// <summary>
        /// Returns the value text of the first SV, EC or DV whose logical name matches. An unknown
        /// name, a missing collection or any exception yields an empty string, which cannot be told
        /// apart from a variable whose value is empty.
        /// </summary>
        public string GetAttribute(string name, AttributeType type)
        {
            try
            {
                switch (type)
                {
                    case AttributeType.SV:
                        SVIDCollection svColl = this.EquipmentModel.StatusVariables.SVIDCollection;
                        if (svColl != null)
                        {
                            for (int i = 0; i < svColl.Count; i++)
                            {
                                Torrozo.Semi.Common.ToolModel.VariableType svItem = svColl[i];                                
                                if (svItem.logicalName == name)
                                {
                                    return svItem.value;
                                }
                            }
                        }
                        break;
                    case AttributeType.EC:
                        ECIDCollection ecColl = this.EquipmentModel.EquipmentConstants.ECIDCollection;
                        if (ecColl != null)
                        {
                            for (int i = 0; i < ecColl.Count; i++)
                            {
                                Torrozo.Semi.Common.ToolModel.VariableType ecItem = ecColl[i];
                                if (ecItem.logicalName == name)
                                {
                                    return ecItem.value;                                      
                                }
                            }
                        }
                        break;
                    case AttributeType.DV:
                        VariableTypeCollection dvColl = this.EquipmentModel.DataVariables.DVIDCollection;
                        if (dvColl != null)
                        {
                            for (int i = 0; i < dvColl.Count; i++)
                            {
                                Torrozo.Semi.Common.ToolModel.VariableType dvItem = dvColl[i];
                                if (dvItem.logicalName == name)
                                {
                                    return dvItem.value;
                                }
                            }
                        }
                        break;
                }
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// Returns the item stored in the variable's tag by SetListAttribute. It returns null when
        /// the name is unknown, the tag is empty, or an exception occurs, including a tag that is
        /// not a SECsDataItem.
        /// </summary>
        public SECsDataItem GetListAttribute(string name, AttributeType type)
        {
            try
            {
                switch (type)
                {
                    case AttributeType.SV:
                        SVIDCollection svColl = this.EquipmentModel.StatusVariables.SVIDCollection;
                        if (svColl != null)
                        {
                            for (int i = 0; i < svColl.Count; i++)
                            {
                                Torrozo.Semi.Common.ToolModel.VariableType svItem = svColl[i];
                                if (svItem.logicalName == name)
                                {
                                    if (svItem.tag != null)
                                    {
                                        return (SECsDataItem)svItem.tag;
                                    }
                                    return null;
                                }
                            }
                        }
                        break;
                    case AttributeType.EC:
                        ECIDCollection ecColl = this.EquipmentModel.EquipmentConstants.ECIDCollection;
                        if (ecColl != null)
                        {
                            for (int i = 0; i < ecColl.Count; i++)
                            {
                                Torrozo.Semi.Common.ToolModel.VariableType ecItem = ecColl[i];
                                if (ecItem.logicalName == name)
                                {
                                    if (ecItem.tag != null)
                                    {
                                        return (SECsDataItem)ecItem.tag;
                                    }
                                    return null;
                                }
                            }
                        }
                        break;
                    case AttributeType.DV:
                        VariableTypeCollection dvColl = this.EquipmentModel.DataVariables.DVIDCollection;
                        if (dvColl != null)
                        {
                            for (int i = 0; i < dvColl.Count; i++)
                            {
                                Torrozo.Semi.Common.ToolModel.VariableType dvItem = dvColl[i];
                                if (dvItem.logicalName == name)
                                {
                                    if (dvItem.tag != null)
                                    {
                                        return (SECsDataItem)dvItem.tag;
                                    }
                                    return null;
                                }
                            }
                        }
                        break;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Checks whether the text converts to the given SECS format with Convert. "300" fails for
        /// U1 with an overflow, "-5" passes for I2, and Binary accepts only decimal 0 to 255.
        /// Formats not listed, such as List, pass because nothing is tried.
        /// </summary>
        private bool CheckConversion(SECSFormats format, string value)
        {
            bool result;
            try
            {
                switch (format)
                {
                    case SECSFormats.Ascii:
                        Convert.ToString(value);
                        break;
                    case SECSFormats.Binary:
                        Convert.ToByte(value);
                        break;
                    case SECSFormats.Boolean:
                        Convert.ToBoolean(value);
                        break;
                    case SECSFormats.F4:
                        Convert.ToSingle(value);
                        break;
                    case SECSFormats.F8:
                        Convert.ToDouble(value);
                        break;
                    case SECSFormats.I1:
                        Convert.ToSByte(value);
                        break;
                    case SECSFormats.I2:
                        Convert.ToInt16(value);
                        break;
                    case SECSFormats.I4:
                        Convert.ToInt32(value);
                        break;
                    case SECSFormats.I8:
                        Convert.ToInt64(value);
                        break;
                    case SECSFormats.U1:
                        Convert.ToByte(value);
                        break;
                    case SECSFormats.U2:
                        Convert.ToUInt16(value);
                        break;
                    case SECSFormats.U4:
                        Convert.ToUInt32(value);
                        break;
                    case SECSFormats.U8:
                        Convert.ToUInt64(value);
                        break;
                }
                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Finds the variable by name through the model's indexers, checks the text converts to its
        /// value type, and stores it. Equipment constants are then persisted, and a changed value
        /// with a trigger matching a CEID sends an event report. Failures are traced and the
        /// variable, or null when not found, is returned.
        /// </summary>
        public virtual Torrozo.Semi.Common.ToolModel.VariableType SetAttribute(string name, AttributeType type, string value)
        {
            Torrozo.Semi.Common.ToolModel.VariableType _result = null;
            bool _flag = false;

            switch (type)
            {
                case AttributeType.SV:
                    _result = EquipmentModel.StatusVariables[name];
                    break;
                case AttributeType.EC:
                    _result = EquipmentModel.EquipmentConstants[name];
                    break;
                case AttributeType.DV:
                    _result = EquipmentModel.DataVariables[name];
                    break;
            }

            if (_result != null)
            {
                if (CheckConversion(_result.valueType, value))
                {                                        
                    // Change detection compares text, so "1.0" replacing "1" counts as a change
                    // even though the number is equal.
                    if (_result.value != value)
                    {
                        _flag = true;
                    }

                    // The value is assigned even when unchanged, and for EC the model is written
                    // to its file in either case.
                    _result.value = value;

                    if (type == AttributeType.EC)
                    {
                        PersistEquipmentModel();
                    }                    

                    if (_flag && (_result.eventTrigger.Trim()) != null)
                    {
                        // The trimmed trigger text is the key into the model's CEID collection; no
                        // match means no event is sent.
                        CEID _item = EquipmentModel.DataCollections.CEIDs.CEIDCollection[_result.eventTrigger.Trim()];
                        if (_item != null)
                        {
                            SECsMessage _event = Services.DataCollection.EventReportSend(_item.logicalName);
                            // The report built by the DataCollection service goes out through
                            // Send, like any other outgoing primary.
                            Send(_event);
                        }
                    }
                }
                else
                {
                    SECsTracer.Error("SetAttribute for " + type.ToString() + ": " + name + " failed. Unable to convert value: " + value + " to: " + _result.valueType.ToString()); 
                }
            }
            else
            {
                SECsTracer.Error("SetAttribute for " + type.ToString() + ": " + name + " failed. Unable to get the reference from EquipmentModel"); 
            }

            return _result;
        }

        /// <summary>
        /// Stores the item in the tag of every variable whose logical name matches, while
        /// GetListAttribute reads the first match. An unknown name or type is ignored without a
        /// trace.
        /// </summary>
        public void SetListAttribute(string name, AttributeType type, SECsDataItem value)
        {
            try
            {
                switch (type)
                {
                    case AttributeType.SV:
                        SVIDCollection svColl = this.EquipmentModel.StatusVariables.SVIDCollection;
                        if (svColl != null)
                        {
                            for (int i = 0; i < svColl.Count; i++)
                            {
                                Torrozo.Semi.Common.ToolModel.VariableType svItem = svColl[i];
                                if (svItem.logicalName == name)
                                {
                                    try
                                    {
                                        svItem.tag = value;
                                    }
                                    catch (Exception exc)
                                    {
                                        ActivityTrace(Severity.Error, exc.ToString());                                        
                                    }
                                }
                            }
                        }
                        break;
                    case AttributeType.EC:
                        ECIDCollection ecColl = this.EquipmentModel.EquipmentConstants.ECIDCollection;
                        if (ecColl != null)
                        {
                            for (int i = 0; i < ecColl.Count; i++)
                            {
                                Torrozo.Semi.Common.ToolModel.VariableType ecItem = ecColl[i];
                                if (ecItem.logicalName == name)
                                {
                                    ecItem.tag = value;                                    
                                }
                            }
                        }
                        break;
                    case AttributeType.DV:
                        VariableTypeCollection dvColl = this.EquipmentModel.DataVariables.DVIDCollection;
                        if (dvColl != null)
                        {
                            for (int i = 0; i < dvColl.Count; i++)
                            {
                                Torrozo.Semi.Common.ToolModel.VariableType dvItem = dvColl[i];
                                if (dvItem.logicalName == name)
                                {
                                    dvItem.tag = value;
                                }
                            }
                        }
                        break;
                }                
            }
            catch { }
        }

        /// <summary>
        /// Checks an object against a SECS format through its text form. Ascii and List always pass
        /// without reading the value; for the other listed formats a null value makes ToString
        /// throw, which is caught and gives false. Unlike CheckConversion, any format not listed
        /// fails.
        /// </summary>
        protected bool ValidateValue(object objvalue, SECSFormats format)
        {
            bool result;
            switch (format)
            {
                case SECSFormats.Ascii:
                    result = true;
                    break;
                case SECSFormats.Binary:
                    try
                    {
                        Convert.ToByte(objvalue.ToString());
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                    break;
                case SECSFormats.F4:
                    try
                    {
                        Convert.ToSingle(objvalue.ToString());
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                    break;
                case SECSFormats.F8:
                    try
                    {
                        Convert.ToDouble(objvalue.ToString());
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                    break;
                case SECSFormats.I1:
                    try
                    {
                        Convert.ToSByte(objvalue.ToString());
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                    break;
                case SECSFormats.I2:
                    try
                    {
                        Convert.ToInt16(objvalue.ToString());
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                    break;
                case SECSFormats.I4:
                    try
                    {
                        Convert.ToInt32(objvalue.ToString());
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                    break;
                case SECSFormats.I8:
                    try
                    {
                        Convert.ToInt64(objvalue.ToString());
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                    break;
                case SECSFormats.Boolean:
                    try
                    {
                        Convert.ToBoolean(objvalue.ToString());
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                    break;
                case SECSFormats.List:
                    result = true;
                    break;
                case SECSFormats.U1:
                    try
                    {
                        Convert.ToByte(objvalue.ToString());
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                    break;
                case SECSFormats.U2:
                    try
                    {
                        Convert.ToUInt16(objvalue.ToString());
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                    break;
                case SECSFormats.U4:
                    try
                    {
                        Convert.ToUInt32(objvalue.ToString());
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                    break;
                case SECSFormats.U8:
                    try
                    {
                        Convert.ToUInt64(objvalue.ToString());
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        #endregion

        #region Dispose Mechanics

        /// <summary>
        /// Disconnects and disposes the compiler, then disposes the tracer through its static API;
        /// it needs Initialize to have run and does not set _disposed.
        /// </summary>
        public void Dispose()
        {
            _secsCompiler.Disconnect();
            _secsCompiler.Dispose();
            SECsTracer.Dispose();
        }        

        #endregion
       
        #region for license validation

        #region Get reg key store from license manager

        /// <summary>
        /// Returns the registry subkey path under which ReadRegistry and ValidateLicenseCode keep
        /// their values.
        /// </summary>
        private string GetRegPathToFileName()
        {
            return "Software\\Microsoft\\SecureMatrix";
        }

        /// <summary>
        /// The four key methods return fixed value names: the first holds the serial code, the
        /// second the activation code, the third the remaining run count and the fourth the time of
        /// the last run.
        /// </summary>
        private string GetKey1()
        {
            return "{3EBDEDFE-E619-4886-BE33-EF9E028C4D0C}";
        }

        private string GetKey2()
        {
            return "{C73C43DB-9B43-4342-A313-534D7B9AA2F5}";
        }

        private string GetKey3()
        {
            return "{3BDAC51F-9928-43a7-8152-83D276FD6D98}";
        }

        private string GetKey4()
        {
            return "{AB553416-2597-4c04-BF57-9D4A38338DA2}";
        }

        #endregion

        #region Read license codes from registry

        /// <summary>
        /// Reads the serial code, activation code and remaining count from the registry into
        /// fields. The path and value names are written to the trace only after passing through
        /// CustomEncrypt.
        /// </summary>
        private void ReadRegistry()
        {
            SECsTracer.Verbose("Loading key...");
            LicenseVerifer licenseVerifier=new LicenseVerifer();
            RegistryManager registryManager = new RegistryManager();
            
            _regPathToFileName = GetRegPathToFileName();
            string xx = licenseVerifier.CustomEncrypt(_regPathToFileName, "RegistryCode");
            SECsTracer.Verbose("Path: " + xx);

            _serialCodeKey = GetKey1();
            _serialCode = registryManager.Read(_regPathToFileName, _serialCodeKey);
            string xy = licenseVerifier.CustomEncrypt(_serialCodeKey, "RegistryCode");
            SECsTracer.Verbose("SerialCodeKey: " + xy);

            _activationCodeKey = GetKey2();
            _activationCode = registryManager.Read(_regPathToFileName, _activationCodeKey);
            string xz = licenseVerifier.CustomEncrypt(_activationCodeKey, "RegistryCode");
            SECsTracer.Verbose("ActivationCodeKey: " + xz);

            _remainCountRegKey = GetKey3();
            // The count is kept as stored; ValidateLicenseCode decrypts it with the serial code.
            _remainCount = registryManager.Read(_regPathToFileName, _remainCountRegKey);
        }

        #endregion              

        #region License code validation

        /// <summary>
        /// Traces a success line. Its catch blocks sort failures: text containing "TRIAL MODE!!!"
        /// is traced as a warning with an optional message box and no exception; any other text is
        /// recorded in _validationInfo, optionally shown, and rethrown as a LicenseException, after
        /// which Connect refuses to run.
        /// </summary>
        private void ValidateLicenseEnvironment()
        {
            try
            {
                ActivityTrace(Severity.Info, " Running Torrozo Environment Validation Successful!");                
            }
            catch (System.AccessViolationException ave)
            {
                SECsTracer.Error(ave.ToString());
            }
            catch (Exception ex)
            {
                if (!ex.Message.Contains("TRIAL MODE!!!"))
                {
                    this.ActivityTrace(Severity.Error, ex.Message);
                    _validationInfo = ex.Message;

                    if (ShowTrialMessageBox)
                    {
                        MessageBox.Show(ex.Message, "License Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    throw new LicenseException(ex.Message);
                }
                else
                {
                    this.ActivityTrace(Severity.Warning, ex.Message);

                    if (ShowTrialMessageBox)
                    {
                        MessageBox.Show(ex.Message, "License Manager", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the recorded failure in a message box regardless of ShowTrialMessageBox, then
        /// throws, so Connect stops before touching the compiler.
        /// </summary>
        private void ValidatingLicense()
        {
            if (_validationInfo != "")
            {
                MessageBox.Show(_validationInfo, "License Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw new LicenseException(_validationInfo);
            }
        }    

        /// <summary>
        /// Decrements the stored run count and writes it back, refuses to continue when the clock
        /// is earlier than the last stored run time, checks the trial with the new count and the
        /// activation code, and stores the current time. It always ends by throwing an exception
        /// whose text starts with "TRIAL MODE!!!", which ValidateLicenseEnvironment treats as a
        /// warning.
        /// </summary>
        private void ValidateLicenseCode()
        {
            LicenseVerifer decrypter=new LicenseVerifer();

            // The count is decrypted with the serial code as key; a stored 30 is written back as
            // an encrypted 29 before any other check, so a later failure still uses up one run.
            int iRemainCount = Convert.ToInt32(decrypter.CustomDecrypt(_remainCount, _serialCode));
            // minus one on trial count...
            string encryptedCount = decrypter.CustomEncrypt((iRemainCount - 1).ToString(), _serialCode);
            
            // and write to registry.
            RegistryManager registryManager = new RegistryManager();
            registryManager.Write(_regPathToFileName, _remainCountRegKey, encryptedCount);

            string encLastLoginDate = registryManager.Read(_regPathToFileName, GetKey4());
            string decLastLoginDate = decrypter.CustomDecrypt(encLastLoginDate, _serialCode);
            // The stored stamp is parsed with the current culture, the same culture that formatted
            // it below.
            DateTime lastDateLogin = DateTime.Parse(decLastLoginDate);
            // A negative difference means the clock now reads earlier than the last stored run,
            // and the run is refused with a LicenseException.
            if ((DateTime.Now - lastDateLogin).TotalDays < 0)
            {
                throw new LicenseException("Detected the system date/time has been moved backward! The program will be terminated!");
            }

            object[] trialInformation = decrypter.ValidateTrial(encryptedCount, _activationCode);
            
            // encrypting the current time and save to the reg  
            string strNowDate = DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToShortTimeString();
            // The current time is saved as long date plus short time, encrypted with the serial
            // code, for the clock check on the next run.
            string encryptedNowDate = decrypter.CustomEncrypt(strNowDate, _serialCode);
            registryManager.Write(_regPathToFileName, GetKey4(), encryptedNowDate);

            int iRemainTrialCount = Convert.ToInt32(trialInformation[0]);
            DateTime dternimateDate = Convert.ToDateTime(trialInformation[1]);

            // Element 2 of the trial result gives the days left and element 0 the runs left; both
            // go into the warning text.
            throw new ApplicationException("TRIAL MODE!!! You may continue to run it for " + Convert.ToInt32(trialInformation[2]) + " days or " + iRemainTrialCount + " times!");
        }
              
        /// <summary>
        /// Verify the license code validation for using this component.
        /// </summary>
        private string ValidateLicense()
        {
            // Loads the license file named in the model, traces its signature and type, and
            // verifies the signature against the type; the type text is returned on success. Any
            // failure is traced and turned into an InvalidLicenseException naming the license
            // path.
            string licenseType=null;
            try
            {
                LicSerializer licSerializer = new LicSerializer();
                Semi.Common.Lkm.License license = licSerializer.Deserialize(_equipmentModel.License.licensePath);
                LicenseVerifer licenseVerifier = new LicenseVerifer();

                this.ActivityTrace(Severity.Info, "License Signature: " + license.Signature);
                this.ActivityTrace(Severity.Info, "License Type: " + license.LicenseType);

                if (!licenseVerifier.Verify(license.Signature, license.LicenseType))
                {
                    // This exception is thrown inside the try, so the catch below traces it and
                    // replaces it with a new InvalidLicenseException for the same path.
                    throw new InvalidLicenseException(_equipmentModel.License.licensePath);
                }

                licenseType = license.LicenseType;
            }
            catch (Exception exc)
            {
                this.ActivityTrace(Severity.Error, "Error in License Validation: " + exc.Message);
                throw new InvalidLicenseException(_equipmentModel.License.licensePath);
            }            
            
            return licenseType;
        }

        #endregion

        #endregion        
    }
}
