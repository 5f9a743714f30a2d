/*
 * Converts between SECS-II message bodies and SECsMessage item trees, and tracks the transactions
 * around them. Incoming RawMessages reach ProcessInStream through OnIncomingStream.
 * ProcessInStream checks the device id, decodes the body recursively, then raises the primary or
 * secondary event or stores a synchronous reply for GetReply. For outgoing work,
 * EnqueueTransaction queues it, a 5 ms timer dequeues it within the open-transaction limits, and
 * GetMessageHeader, GetMessageData and ConvertOutValue encode it into a length-prefixed frame with
 * a 10-byte header. Three hashtables, shared by both paths, pair requests with replies.
 */
using Torrozo.Semi.Common;
using Torrozo.Semi.Compiler.Common;
using Torrozo.Semi.Compiler.Protocols;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Threading;
using System.Timers;
using System.Diagnostics;

namespace Torrozo.Semi.Compiler
{
   /// <summary>
   /// SECS Compiler Class
   /// 
   /// This class is responsible for managing the communication between
   /// the user application and Semi - SECs - Gem protocol
   /// </summary>
   public class SECsCompiler : ICommCallback, IStream, IDisposable
   {


      /// <summary>
      /// Message of the ArgumentException that CheckRemaining throws when a length would read past
      /// the body. ProcessInStream catches ArgumentException and reports it as illegal data.
      /// </summary>
      private const string ERROR_FORMAT = "Format Error";

      /// <summary>
      /// Passed to GetRawHeader to pick the arrow in the SML header line. Together with IsEquipment
      /// it decides whether H-&gt;E or E-&gt;H is printed.
      /// </summary>
      private const int DIRECTION_INCOMING = 1;      //!< Header direction of a received message
      private const int DIRECTION_OUTGOING = 2;      //!< Header direction of a sent message

      /// <summary>
      /// Compared with SECsTransaction.DirectionId in ProcessNextTransaction. SEND and ASYNC both
      /// go to ProcessOutStream and differ only in the sync flag, while REPLY goes to
      /// ReplyOutStream. A queued transaction with any other DirectionId is dequeued and dropped
      /// without an error.
      /// </summary>
      private const int TRANSACTION_SEND = 1;        //!< Queued transaction to send
      private const int TRANSACTION_REPLY = 2;       //!< Queued transaction to reply
      private const int TRANSACTION_ASYNC = 3;       //!< Queued transaction to send waiting for the reply


      #region Events

      /// <summary>
      /// Each event is raised through its On_ helper, which does nothing when no handler is
      /// attached. Handlers run on whatever thread triggered them; for example, a 'No Active
      /// Connection' error from a queued send is raised on the queue timer's thread.
      /// </summary>
      public event SECsManagerEventHandler SECsCommNotification = null;		//!< CommState event
      public event SECsManagerEventHandler SECsPrimaryNotification = null;		//!< Primary event
      public event SECsManagerEventHandler SECsSecondaryNotification = null;	//!< Secondary event
      public event SECsErrorEventHandler SECsErrorNotification = null;		//!< Error event
      public event SECsLoggerEventHandler SECsLoggerNotification = null;               //!< Logger Notification event

      #endregion

      /// <summary>
      /// The constructor replaces both defaults with 'SECS-' or 'SML-' followed by the caller's log
      /// file name.
      /// </summary>
      string logSecsFileName = "TxSECsServer.log";   //!< Bacjup file for processing SECS Messages
      string logSmlFileName = "TxSmlSECs.log";       //!< Backup file for processing Sml SECS Messages

      #region IStream Members

      /// <summary>
      /// Receives the incoming Raw Messages from the server
      /// </summary>
      /// <param name="rawMessage"></param>
      private void OnIncomingStream(RawMessage rawMessage)
      {
         // Subscribed to the server's IncomingStreamNotification in the constructor. All inbound
         // decoding and event raising happen inside this call.
         ProcessInStream(rawMessage);
      }

      #endregion

      #region Class Implementation
      /// <summary>
      /// Built by SECsFactory from the port type, connection mode and properties. Every send,
      /// connection change and transaction-id request goes through it.
      /// </summary>
      ISECsServer secsServer = null;

      /// <summary>
      /// These strings are placed in SECsErrorEventArgs.Source so error handlers can tell a
      /// timeout, a body that failed to decode and a foreign device id apart.
      /// </summary>
      string transactionTimeOut = "TransactionTimeOut";
      string illegalData = "IllegalData";
      string unrecognizedDeviceId = "UnrecognizedDeviceId";


      /// <summary>
      /// GetRawOutStream adds a transaction here through RegisterTransaction. Its id is removed
      /// when the matching secondary arrives or ProcessTimeOutError runs. A secondary whose id is
      /// not here is reported as 'Transaction Aborted'.
      /// </summary>
      Hashtable transactions;		//!< Open transactions Hashtable  <message id, transaction obj>
      /// <summary>
      /// Filled by ProcessInStream only for transactions sent with sync = true. GetReply drains it;
      /// nothing else removes entries.
      /// </summary>
      Hashtable sync;			//!< Sync Hashtable <transaction id, secondary message>
      /// <summary>
      /// ProcessInStream fills this when a primary arrives, and ReplyOutStream removes the entry
      /// when it answers. An id missing here makes ReplyOutStream treat the reply as a duplicate
      /// and skip it.
      /// </summary>
      Hashtable primaryMessage;		//!< Primary Hashtable  <transaction id, primary message>

      /// <summary>
      /// Both loggers are always created by the constructor, active or not, so the Activate methods
      /// only toggle them. The SML logger also receives the indented item text written while
      /// encoding and decoding.
      /// </summary>
      SECsLogger logger = null;			//!< Logger processing SECS Messages
      SECsLogger smlLogger = null;			//!< Logger processing Sml SECS Messages

      SECsConnectionMode mode;                 //!< PassiveNoReconnect, PassiveReconnect, ActivePersist, and ActiveReconnect
      SECsHSMS hsms = null;                    //!< Passive or Active

      /// <summary>
      /// Marker for an empty item. Decoding stores it as the Value of any zero-length item, and
      /// encoding turns a Value whose text equals it back into null, so the item goes out as a
      /// zero-length item again.
      /// </summary>
      string nullmsg = "*null*";

      SECsPortType portType;                   //!< Serial or TCP 
      /// <summary>
      /// Written into bytes 0-1 of every outgoing header and compared with bytes 0-1 of every
      /// incoming header. With the default 0, messages carrying any other device id are dropped
      /// with an UnrecognizedDeviceId error.
      /// </summary>
      short deviceId = 0;            //!< SECS Device Id
      /// <summary>
      /// Wrapped by Queue.Synchronized so EnqueueTransaction callers and the timer thread can use
      /// it at the same time. Entries are SECsTransaction objects.
      /// </summary>
      Queue transactionQueue;                  //!< Queue to process a next transaction

      System.Timers.Timer timerQueue;

      /// <summary>
      /// Read by timerQueue_Elapsed. When false, a queued transaction waits until no transaction is
      /// open; when true, up to maxOpenTransactions may be open at once.
      /// </summary>
      bool multipleOpen = false;
      int maxOpenTransactions = 0;


      /// <summary>
      /// Only affects the direction arrow in SML header lines written by GetRawHeader.
      /// </summary>
      bool isEquipment = false;

      #endregion

      #region Constructor

      /// <summary>
      /// Initialize all structures, events and create the Server or Client object
      /// </summary>
      /// <param name="portType">Select Serual port or TCP/IP port type</param>
      /// <param name="mode">Select Passive No Reconnect, Passive Reconnect, Active Preserve, Active No Preserve connection mode</param>
      /// <param name="connectionProperties">Set the properties required for the selected connection</param>
      /// <param name="logfileName">Name used for the log files</param>
      /// <param name="activateSecsLog">Enable the log for the SECS Messages</param>
      /// <param name="activateSmlLog">Enable the log for the Sml SECS Messages</param>
      /// <param name="baseLogPath">Set the path to save the local log </param>
      public SECsCompiler(SECsPortType portType, SECsConnectionMode mode, object connectionProperties, string logfileName, bool activateSecsLog, bool activateSmlLog, string baseLogPath)
      {
         // Only fields and helpers are set up here. The connection is not opened until Connect is
         // called, though the queue timer already starts at the end of this constructor.
         this.portType = portType;
         this.mode = mode;
         // The base path and file name are joined with a backslash; for example, base 'logs' and
         // name 'a.log' give 'logs\SECS-a.log'.
         logSecsFileName = "SECS-" + logfileName;
         // Both branches construct the logger, so it exists even when logging is off and
         // ActivateSecsLogger can switch it on later. The flag is passed to the logger and also
         // set on Active.
         if (activateSecsLog)
         {
            logger = new SECsLogger(baseLogPath + @"\" + logSecsFileName, true);
         }
         else
         {
            logger = new SECsLogger(baseLogPath + @"\" + logSecsFileName, false);
         }


         logger.PadRight = 3;
         logger.Active = activateSecsLog;

         logSmlFileName = "SML-" + logfileName;
         if (activateSmlLog)
         {
            smlLogger = new SECsLogger(baseLogPath + @"\" + logSmlFileName, true);
         }
         else
         {
            smlLogger = new SECsLogger(baseLogPath + @"\" + logSmlFileName, false);
         }
         smlLogger.Active = activateSmlLog;
         // Text the SML logger reports through LogMonitorNotification is re-raised to the
         // application as SECsLoggerNotification.
         smlLogger.LogMonitorNotification += new SECsLogger.LogMonitorHandler(smlLogger_LogMonitorNotification);


         // The connectionProperties object is passed through untyped, so the type it must have
         // depends on the portType and mode chosen here.
         SECsFactory factory = new SECsFactory(portType, mode, connectionProperties, logger);


         //Create a Server object
         secsServer = factory.GetServer();
         // Initialize receives this instance, which implements ICommCallback. Only afterwards is
         // OnIncomingStream attached, so inbound frames reach ProcessInStream.
         secsServer.Initialize(this);
         secsServer.IncomingStreamNotification += new ProcessInStreamDelegate(OnIncomingStream);


         // The tables and the queue must exist before InitTransactionQueue starts the timer,
         // because the first tick reads transactionQueue and any incoming message uses the tables.
         primaryMessage = new Hashtable();
         transactions = new Hashtable();
         sync = new Hashtable();

         // Queue.Synchronized returns a wrapper whose members lock internally, so an Enqueue from
         // a caller and a Dequeue on the timer thread cannot interleave.
         transactionQueue = Queue.Synchronized(new Queue());

         // Polling begins at once. A transaction enqueued before Connect is still dequeued on a
         // tick; with no connection it is reported through SECsErrorNotification and is not queued
         // again.
         InitTransactionQueue();
      }

      #endregion

      #region Public Properties

      /// <summary>
      /// Read on every queue tick, so a change takes effect on the next tick.
      /// </summary>
      public bool MultipleOpen
      {
         get { return multipleOpen; }
         set { multipleOpen = value; }
      }

      /// <summary>
      /// Only consulted when MultipleOpen is true and a transaction is already open. A value below
      /// 1 is rewritten to 1 by timerQueue_Elapsed, which then allows no second transaction.
      /// </summary>
      public int MaxOpenTransactions
      {
         get { return maxOpenTransactions; }
         set { maxOpenTransactions = value; }
      }

      /// <summary>
      /// Set true when this side is the equipment, so logged headers show E-&gt;H for sent messages
      /// and H-&gt;E for received ones.
      /// </summary>
      public bool IsEquipment
      {
         get { return isEquipment; }
         set { isEquipment = value; }
      }

      /// <summary>
      /// The setter only changes the stored value; the server object was already chosen from the
      /// mode in the constructor.
      /// </summary>
      public SECsConnectionMode ConnectionMode
      {
         get { return mode; }
         set { mode = value; }
      }

      /// <summary>
      /// Only stored here and cleared by Dispose; nothing else in this class reads it.
      /// </summary>
      public SECsHSMS HSMS
      {
         get { return hsms; }
         set { hsms = value; }
      }

      /// <summary>
      /// Returns null after Dispose, which closes the logger and clears the field.
      /// </summary>
      public SECsLogger SECsLogger
      {
         get { return logger; }
      }

      public SECsLogger SMLLogger
      {
         get { return smlLogger; }
      }

      /// <summary>
      /// Like ConnectionMode, the setter changes only the field, not the server built in the
      /// constructor.
      /// </summary>
      public SECsPortType PortType
      {
         get { return portType; }
         set { portType = value; }
      }

      /// <summary>
      /// Must equal the device id the peer puts in its headers, or ValidateDeviceId drops every
      /// incoming message. It is also written into each outgoing header.
      /// </summary>
      public short DeviceId
      {
         get { return deviceId; }
         set { deviceId = value; }
      }

      #endregion

      #region Public Methods

      /// <summary>
      /// System.Timers.Timer raises Elapsed on thread-pool threads, and AutoReset keeps it firing
      /// every 5 ms until Dispose. The Synchronized attribute on the handler keeps ticks from
      /// running at the same time.
      /// </summary>
      void InitTransactionQueue()
      {
         timerQueue = new System.Timers.Timer();
         timerQueue.Interval = 5;
         timerQueue.AutoReset = true;
         timerQueue.Elapsed += new ElapsedEventHandler(timerQueue_Elapsed);
         timerQueue.Start();
      }

      /// <summary>
      /// Bridges the SML logger's monitor callback to the public SECsLoggerNotification event,
      /// passing the text through unchanged.
      /// </summary>
      void smlLogger_LogMonitorNotification(string data)
      {
         SECsLoggerEventArgs e = new SECsLoggerEventArgs(data);
         On_LogNotification(e);
      }


      /// <summary>
      /// Process next transaction from the wait queue, one pass at a time
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      void timerQueue_Elapsed(object sender, ElapsedEventArgs e)
      {
         // MethodImplOptions.Synchronized locks this instance for the whole call, the same monitor
         // SendSECsData takes, so a tick and a direct SendSECsData never send together. An empty
         // queue returns at once.
         if (transactionQueue.Count > 0)
         {

            // The server's T3Manager count is taken as the number of transactions waiting for
            // replies. Whatever the count, at most one transaction is dequeued per tick.
            int currentOpenTransactions = secsServer.T3Manager.Count;
            SECsTracer.Verbose("Open Transactions: " + currentOpenTransactions.ToString());

            //Check for current Open transactions
            if (currentOpenTransactions > 0)
            {
               // With MultipleOpen false, the next transaction waits for every open one to finish;
               // the queue is left untouched.
               if (!MultipleOpen)
               {
                  SECsTracer.Verbose("MultipleOpen: false. No Open Transaction: " + currentOpenTransactions.ToString());
                  return;
               }

               // Worked case: MultipleOpen is true, MaxOpenTransactions is 0 and one transaction
               // is open. The limit becomes 1, the test 1 < 1 fails, and nothing is sent until the
               // open one completes.
               if (MaxOpenTransactions < 1)
               {
                  MaxOpenTransactions = 1;
               }

               // With a limit of 3, the next transaction is sent when 2 are open; when 3 are open
               // it waits for a later tick.
               if (currentOpenTransactions < MaxOpenTransactions)
               {
                  ProcessNextTransaction();
               }
               else
               {
                  SECsTracer.Verbose("Total Open Transactions: " + currentOpenTransactions.ToString() + " exceed: " + MaxOpenTransactions.ToString());
               }
            }
            else
            {
               SECsTracer.Verbose("Current Transactions: " + currentOpenTransactions.ToString());
               // With nothing open, the next transaction goes out whatever MultipleOpen says.
               ProcessNextTransaction();
            }
         }
      }

      /// <summary>
      /// Dequeues one transaction and dispatches it by DirectionId on the timer thread. Any
      /// exception thrown while encoding escapes to the timer's Elapsed handler, not to the code
      /// that enqueued it.
      /// </summary>
      void ProcessNextTransaction()
      {
         // The count is checked again before Dequeue because Dequeue on an empty Queue throws
         // InvalidOperationException.
         if (transactionQueue.Count > 0)
         {
            SECsTransaction transaction = (SECsTransaction)transactionQueue.Dequeue();
            SECsTracer.Verbose("Dequeue Transaction: " + transaction.Id.ToString());
            SECsTracer.Verbose("Transaction Direction: " + transaction.DirectionId.ToString());
            // Queued sends never ask the server for a new id (autoGenerateTransactionId is false),
            // so transaction.Id must already be set, for example from NewTransactionId.
            if (transaction.DirectionId == TRANSACTION_SEND)
            {
               ProcessOutStream(transaction, false, false);
            }
            else if (transaction.DirectionId == TRANSACTION_REPLY)
            {
               // A queued reply needs an Id that matches a received primary still in
               // primaryMessage. The caller must also have set Secondary.Stream and
               // Secondary.Function.
               ReplyOutStream(transaction);
            }
            else if (transaction.DirectionId == TRANSACTION_ASYNC)
            {
               // With sync = true the reply is kept for GetReply instead of raising
               // SECsSecondaryNotification.
               ProcessOutStream(transaction, true, false);
            }
         }
      }

      /// <summary>
      /// Only queues the transaction; it is sent on a later timer tick. No error reaches this
      /// caller: a missing connection comes back through SECsErrorNotification.
      /// </summary>
      public void EnqueueTransaction(SECsTransaction transaction)
      {
         transactionQueue.Enqueue(transaction);
      }

      /// <summary>
      ///	Overwrites the current settings has whether to log Sml messages or no, it also can be sued for Sml files only.<br>
      ///	If false, Bah, no log will be enabled.</br>
      /// </summary>
      /// <param name="activate">Flag to enable the log.</param>
      public void ActivateSmlLogger(bool activate)
      {
         // The null check makes this a no-op after Dispose, which sets the loggers to null.
         if (smlLogger != null)
         {
            smlLogger.Active = activate;
         }
      }

      /// <summary>
      /// Delegates entirely to the server. The transactions, sync and primaryMessage tables kept
      /// here are left as they are.
      /// </summary>
      public void ClearOpenTransaction()
      {
         //Delete all transactions current processing
         secsServer.ClearOpenTransaction();
      }

      /// <summary>
      ///	Overwrites the current settings has whether to log SECs messages or no.<br>
      ///	If false, Bah, no log will be enabled.</br>
      /// </summary>
      /// <param name="activate">Flag to enable the log.</param>
      public void ActivateSecsLogger(bool activate)
      {
         // Same guard as ActivateSmlLogger: after Dispose the SECS logger is null and nothing
         // happens.
         if (logger != null)
         {
            logger.Active = activate;
         }
      }

      /// <summary>
      /// Connect to the Equipment
      /// </summary>
      public void Connect()
      {
         try
         {
            // Only ApplicationException is turned into an error event; any other exception from
            // OpenConnection reaches the caller. Connection state changes come separately through
            // OnConnected and the related methods.
            secsServer.OpenConnection();
         }
         catch (ApplicationException e)
         {
            SECsTracer.Error(e.Message);
            SECsErrorEventArgs args = new SECsErrorEventArgs(e.Message);
            On_Error(args);
         }
      }

      /// <summary>
      /// Disconnect from the Equipment
      /// </summary>
      public void Disconnect()
      {
         // Unlike Connect, no exception is caught here.
         secsServer.CloseConnection();
      }

      #endregion

      #region Event Handler Methods

      /// <summary>
      /// Raises CommState event.
      /// </summary>
      /// <param name="args">The events state object.</param>
      private void On_CommState(SECsManagerEventArgs args)
      {
         // Handlers receive this SECsCompiler as the sender, and the state text is in args.
         if (SECsCommNotification != null)
            SECsCommNotification(this, args);
      }

      /// <summary>
      /// Raises Primary event.
      /// </summary>
      /// <param name="args">The events state object.</param>
      private void On_Primary(SECsManagerEventArgs args)
      {
         if (SECsPrimaryNotification != null)
            SECsPrimaryNotification(this, args);
      }

      /// <summary>
      /// Raises Secondary event.
      /// </summary>
      /// <param name="args">The events state object.</param>
      private void On_Secondary(SECsManagerEventArgs args)
      {
         if (SECsSecondaryNotification != null)
            SECsSecondaryNotification(this, args);
      }

      /// <summary>
      /// Raises Error event.
      /// </summary>
      /// <param name="args">The events state object.</param>
      private void On_Error(SECsErrorEventArgs args)
      {
         if (SECsErrorNotification != null)
            SECsErrorNotification(this, args);
      }

      /// <summary>
      /// Raises Log Notification event.
      /// </summary>
      /// <param name="args">The events state object.</param>
      private void On_LogNotification(SECsLoggerEventArgs args)
      {
         if (SECsLoggerNotification != null)
            SECsLoggerNotification(this,
            args);
      }

      /// <summary>
      /// Method to manage connected state events
      /// </summary>
      public void OnConnected()
      {
         // The string passed in is how SECsCommNotification handlers tell states apart:
         // 'Connected' here, and 'Disconnected', 'PortOpen', 'PortClosed' or 'SocketDisposed' in
         // the methods below.
         SECsManagerEventArgs secsManagerArgs = new SECsManagerEventArgs("Connected");
         On_CommState(secsManagerArgs);
      }

      /// <summary>
      /// Method to manage disconnected state events
      /// </summary>
      public void OnDisconnected()
      {
         SECsManagerEventArgs secsManagerArgs = new SECsManagerEventArgs("Disconnected");
         On_CommState(secsManagerArgs);
      }

      public void OnPortOpen()
      {
         SECsManagerEventArgs secsManagerArgs = new SECsManagerEventArgs("PortOpen");
         On_CommState(secsManagerArgs);
      }

      public void OnPortClosed()
      {
         SECsManagerEventArgs secsManagerArgs = new SECsManagerEventArgs("PortClosed");
         On_CommState(secsManagerArgs);
      }

      public void OnDisposed()
      {
         SECsManagerEventArgs secsManagerArgs = new SECsManagerEventArgs("SocketDisposed");
         On_CommState(secsManagerArgs);
      }

      #endregion


      #region Private Methods


      /// <summary>
      /// Produces the SML item tag used in log lines. The four named cases give A, B, Bool and C;
      /// any other format gives its enum name, so SECsFormat.U4 gives 'U4'. Lists never come here;
      /// they are logged as L directly.
      /// </summary>
      private string GetFormatString(SECsFormat format)
      {
         string result;

         switch (format)
         {
            case SECsFormat.Ascii:
               result = "A";
               break;
            case SECsFormat.Binary:
               result = "B";
               break;
            case SECsFormat.Boolean:
               result = "Bool";
               break;
            case SECsFormat.Char:
               result = "C";
               break;
            default:
               result = format.ToString();
               break;
         }
         return result;
      }

      /// <summary>
      /// Encodes one non-list item into three wire parts: the format byte in bFormat, big-endian
      /// length bytes in bLength and value bytes in bData. dataString gets space-separated text for
      /// arrays and the string for Ascii. Formats without a case here, such as Char, leave the ref
      /// arguments as the caller passed them.
      /// </summary>
      private void ConvertOutValue(SECsDataItem dataItem, ref byte[] bFormat, ref byte[] bLength, ref byte[] bData, ref string dataString)
      {

         byte[] formatBytes = null;
         dataString = "";

         switch (dataItem.Format)
         {
            case SECsFormat.Ascii:
               // Each format byte holds the six-bit type code read by GetFormatType in its top
               // bits and 01, meaning one length byte, in its low two bits. For example, 0x41 is
               // 010000 01, the Ascii code. The low bits are corrected below once bData's size is
               // known.
               bFormat = new byte[] { 0x41 };
               formatBytes = bFormat;
               if (dataItem.Value != null)
               {
                  // Value must be a string here; any other type makes the cast throw
                  // InvalidCastException, which the callers rethrow as SECsHostException.
                  // Characters outside ASCII become '?' through Encoding.ASCII.
                  bData = System.Text.Encoding.ASCII.GetBytes((string)dataItem.Value);
                  dataString = dataItem.Value.ToString();
               }
               else
               {
                  bData = new byte[] { };
                  dataString = "";
               }
               break;

            case SECsFormat.Binary:
               bFormat = new byte[] { 0x21 };
               formatBytes = bFormat;
               if (dataItem.Value != null)
               {
                  // Value must already be byte[], and GetMessageHeader and GetMessageData wrap a
                  // lone byte before calling here. The array itself becomes bData without a copy.
                  bData = (byte[])dataItem.Value;

               }
               else
               {
                  bData = new byte[] { };
               }
               break;

            case SECsFormat.Boolean:
               {
                  bFormat = new byte[] { 0x25 };
                  formatBytes = bFormat;
                  // For Boolean, an empty string counts as no value, just like null.
                  if (dataItem.Value != null && dataItem.Value.ToString() != "")
                  {
                     // Array elements go through BitConverter.GetBytes(bool), one byte each: 0x01
                     // for true and 0x00 for false. The scalar branch below writes 0xFF for true
                     // instead. Both read back as true, since BitConverter.ToBoolean treats any
                     // nonzero byte as true.
                     if (dataItem.IsArray)
                     {
                        bool[] mbool = (bool[])dataItem.Value;
                        bData = new byte[mbool.Length];
                        int bdOffset = 0;

                        StringBuilder tempString = new StringBuilder();
                        foreach (bool m in mbool)
                        {
                           if (tempString.Length > 0)
                              tempString.Append(" ");

                           tempString.Append(m.ToString());
                           // bLength is only scratch space inside these loops; its final value is
                           // set after the switch.
                           bLength = System.BitConverter.GetBytes(m);
                           bLength = reverse(bLength);

                           Array.Copy(bLength, 0, bData, bdOffset, 1);
                           bdOffset += 1;
                        }
                        dataString = tempString.ToString();
                     }
                     else
                     {
                        // Convert.ToBoolean accepts bools, the strings 'True' and 'False' in any
                        // letter case, and numbers, where nonzero means true. Other text throws
                        // FormatException.
                        if (Convert.ToBoolean(dataItem.Value) == true)
                        {
                           bData = new byte[] { 0xFF };
                        }
                        else
                        {
                           bData = System.BitConverter.GetBytes(Convert.ToBoolean(dataItem.Value));
                           bData = reverse(bData);
                        }
                     }
                  }
                  else
                  {
                     bData = new byte[] { };
                  }

                  break;
               }

            case SECsFormat.F4:
               {
                  bFormat = new byte[] { 0x91 };
                  formatBytes = bFormat;

                  if (dataItem.Value != null)
                  {
                     // A Value whose text is empty is treated like null and produces a zero-length
                     // item. The same rule repeats in every numeric case below.
                     if (dataItem.Value.ToString() != string.Empty)
                     {
                        // IsArray alone picks the branch, not the runtime type. An array Value
                        // with IsArray false fails in Convert.ToSingle, and a scalar with IsArray
                        // true fails the float[] cast.
                        if (dataItem.IsArray)
                        {
                           float[] mfloat = (float[])dataItem.Value;
                           bData = new byte[4 * mfloat.Length];
                           int bdOffset = 0;

                           StringBuilder tempString = new StringBuilder();
                           foreach (float m in mfloat)
                           {
                              if (tempString.Length > 0)
                                 tempString.Append(" ");

                              tempString.Append(m);
                              // Each element is converted to 4 bytes, reversed to big-endian and
                              // copied at bdOffset, so element k lands at bytes 4k to 4k+3.
                              bLength = System.BitConverter.GetBytes(m);
                              bLength = reverse(bLength);

                              Array.Copy(bLength, 0, bData, bdOffset, 4);
                              bdOffset += 4;
                           }
                           dataString = tempString.ToString();
                        }
                        else
                        {
                           // Convert.ToSingle also parses numeric strings with the current
                           // culture. For example, 1.5 becomes 3F C0 00 00 after reversal.
                           bData = System.BitConverter.GetBytes(Convert.ToSingle(dataItem.Value));
                           bData = reverse(bData);
                        }
                     }
                     else
                     {
                        bData = new byte[] { };
                     }
                  }
                  else
                  {
                     bData = new byte[] { };
                  }
                  break;
               }

            case SECsFormat.F8:
               {
                  bFormat = new byte[] { 0x81 };
                  formatBytes = bFormat;

                  if (dataItem.Value != null)
                  {
                     if (dataItem.Value.ToString() != string.Empty)
                     {
                        if (dataItem.IsArray)
                        {
                           // Same pattern as F4, with 8-byte elements; an array Value must be
                           // double[].
                           double[] mdouble = (double[])dataItem.Value;
                           bData = new byte[8 * mdouble.Length];
                           int bdOffset = 0;

                           StringBuilder tempString = new StringBuilder();
                           foreach (double m in mdouble)
                           {
                              if (tempString.Length > 0)
                                 tempString.Append(" ");

                              tempString.Append(m);
                              bLength = System.BitConverter.GetBytes(m);
                              bLength = reverse(bLength);

                              Array.Copy(bLength, 0, bData, bdOffset, 8);
                              bdOffset += 8;
                           }
                           dataString = tempString.ToString();
                        }
                        else
                        {
                           bData = System.BitConverter.GetBytes(Convert.ToDouble(dataItem.Value));
                           bData = reverse(bData);
                        }
                     }
                     else
                     {
                        bData = new byte[] { };
                     }
                  }
                  else
                  {
                     bData = new byte[] { };
                  }
                  break;
               }

            case SECsFormat.I1:
               {
                  bFormat = new byte[] { 0x65 };
                  formatBytes = bFormat;

                  if (dataItem.Value != null)
                  {
                     if (dataItem.Value.ToString() != string.Empty)
                     {
                        if (dataItem.IsArray)
                        {
                           // An I1 array must be int[], not sbyte[]. Each element keeps only its
                           // low 8 bits, so -1 is sent as 0xFF and 300 as 0x2C. Decoding also
                           // produces int[] for I1, so a received item can be sent again.
                           int[] mint = (int[])dataItem.Value;
                           bData = new byte[mint.Length];
                           int bdOffset = 0;

                           StringBuilder tempString = new StringBuilder();
                           foreach (int m in mint)
                           {
                              if (tempString.Length > 0)
                                 tempString.Append(" ");

                              tempString.Append(m);
                              byte tempByte = (byte)m;
                              bLength = new byte[] { tempByte };
                              // Reversing a one-byte array changes nothing; the step only mirrors
                              // the multi-byte cases.
                              bLength = reverse(bLength);

                              Array.Copy(bLength, 0, bData, bdOffset, 1);
                              bdOffset += 1;
                           }
                           dataString = tempString.ToString();
                        }
                        else
                        {
                           // Scalars pass through Convert.ToInt16 and keep the low byte, so -5
                           // becomes 0xFB. Values outside the Int16 range throw OverflowException.
                           short temp = Convert.ToInt16(dataItem.Value);
                           bData = new byte[] { (byte)temp };
                           bData = reverse(bData);
                        }
                     }
                     else
                     {
                        bData = new byte[] { };
                     }
                  }
                  else
                  {
                     bData = new byte[] { };
                  }
                  break;
               }

            case SECsFormat.I2:
               {
                  bFormat = new byte[] { 0x69 };
                  formatBytes = bFormat;

                  if (dataItem.Value != null)
                  {
                     if (dataItem.Value.ToString() != string.Empty)
                     {
                        if (dataItem.IsArray)
                        {
                           // I2 arrays must be short[]. Each element takes 2 bytes, so 3 elements
                           // give a 6-byte bData.
                           short[] mshort = (short[])dataItem.Value;
                           bData = new byte[2 * mshort.Length];
                           int bdOffset = 0;

                           StringBuilder tempString = new StringBuilder();
                           foreach (short m in mshort)
                           {
                              if (tempString.Length > 0)
                                 tempString.Append(" ");

                              tempString.Append(m);
                              bLength = System.BitConverter.GetBytes(m);
                              bLength = reverse(bLength);

                              Array.Copy(bLength, 0, bData, bdOffset, 2);
                              bdOffset += 2;
                           }
                           dataString = tempString.ToString();
                        }
                        else
                        {
                           bData = System.BitConverter.GetBytes(Convert.ToInt16(dataItem.Value));
                           bData = reverse(bData);
                        }
                     }
                     else
                     {
                        bData = new byte[] { };
                     }
                  }
                  else
                  {
                     bData = new byte[] { };
                  }
                  break;
               }

            case SECsFormat.I4:
               {
                  bFormat = new byte[] { 0x71 };
                  formatBytes = bFormat;

                  if (dataItem.Value != null)
                  {
                     if (dataItem.Value.ToString() != string.Empty)
                     {
                        if (dataItem.IsArray)
                        {
                           // I4 arrays must be int[]; for example, { 1, 256 } gives 00 00 00 01 00
                           // 00 01 00.
                           int[] mint = (int[])dataItem.Value;
                           bData = new byte[4 * mint.Length];
                           int bdOffset = 0;

                           StringBuilder tempString = new StringBuilder();
                           foreach (int m in mint)
                           {
                              if (tempString.Length > 0)
                                 tempString.Append(" ");

                              tempString.Append(m);
                              bLength = System.BitConverter.GetBytes(m);
                              bLength = reverse(bLength);

                              Array.Copy(bLength, 0, bData, bdOffset, 4);
                              bdOffset += 4;
                           }
                           dataString = tempString.ToString();
                        }
                        else
                        {
                           bData = System.BitConverter.GetBytes(Convert.ToInt32(dataItem.Value));
                           bData = reverse(bData);
                        }
                     }
                     else
                     {
                        bData = new byte[] { };
                     }
                  }
                  else
                  {
                     bData = new byte[] { };
                  }
                  break;
               }

            case SECsFormat.I8:
               {
                  bFormat = new byte[] { 0x61 };
                  formatBytes = bFormat;

                  if (dataItem.Value != null)
                  {
                     if (dataItem.Value.ToString() != string.Empty)
                     {
                        if (dataItem.IsArray)
                        {
                           // I8 arrays must be long[], with 8 bytes per element.
                           long[] mlong = (long[])dataItem.Value;
                           bData = new byte[8 * mlong.Length];
                           int bdOffset = 0;

                           StringBuilder tempString = new StringBuilder();
                           foreach (long m in mlong)
                           {
                              if (tempString.Length > 0)
                                 tempString.Append(" ");

                              tempString.Append(m);
                              bLength = System.BitConverter.GetBytes(m);
                              bLength = reverse(bLength);

                              Array.Copy(bLength, 0, bData, bdOffset, 8);
                              bdOffset += 8;
                           }
                           dataString = tempString.ToString();
                        }
                        else
                        {
                           bData = System.BitConverter.GetBytes(Convert.ToInt64(dataItem.Value));
                           bData = reverse(bData);
                        }
                     }
                     else
                     {
                        bData = new byte[] { };
                     }
                  }
                  else
                  {
                     bData = new byte[] { };
                  }
                  break;
               }

            case SECsFormat.U1:
               {
                  bFormat = new byte[] { 0xA5 };
                  formatBytes = bFormat;

                  if (dataItem.Value != null)
                  {
                     if (dataItem.Value.ToString() != string.Empty)
                     {
                        if (dataItem.IsArray)
                        {
                           // U1 arrays must be uint[], the same type GetMultipleValues produces
                           // for U1. Each element keeps its low byte, so 256 is sent as 0x00.
                           uint[] muint = (uint[])dataItem.Value;
                           bData = new byte[muint.Length];
                           int bdOffset = 0;

                           StringBuilder tempString = new StringBuilder();
                           foreach (uint m in muint)
                           {
                              if (tempString.Length > 0)
                                 tempString.Append(" ");

                              tempString.Append(m);
                              byte tempByte = (byte)m;
                              bLength = new byte[] { tempByte };
                              bLength = reverse(bLength);

                              Array.Copy(bLength, 0, bData, bdOffset, 1);
                              bdOffset += 1;
                           }
                           dataString = tempString.ToString();
                        }
                        else
                        {
                           // The scalar passes through Convert.ToInt16, so 200 becomes 0xC8.
                           // Values above 32767 throw OverflowException, and negative values keep
                           // their low byte.
                           short temp = Convert.ToInt16(dataItem.Value);
                           bData = new byte[] { (byte)temp };
                           bData = reverse(bData);
                        }
                     }
                     else
                     {
                        bData = new byte[] { };
                     }
                  }
                  else
                  {
                     bData = new byte[] { };
                  }
                  break;
               }

            case SECsFormat.U2:
               {
                  bFormat = new byte[] { 0xA9 };
                  formatBytes = bFormat;

                  if (dataItem.Value != null)
                  {
                     if (dataItem.Value.ToString() != string.Empty)
                     {
                        if (dataItem.IsArray)
                        {
                           // U2 arrays must be ushort[], with 2 bytes per element.
                           ushort[] mushort = (ushort[])dataItem.Value;
                           bData = new byte[2 * mushort.Length];
                           int bdOffset = 0;

                           StringBuilder tempString = new StringBuilder();
                           foreach (ushort m in mushort)
                           {
                              if (tempString.Length > 0)
                                 tempString.Append(" ");

                              tempString.Append(m);
                              bLength = System.BitConverter.GetBytes(m);
                              bLength = reverse(bLength);

                              Array.Copy(bLength, 0, bData, bdOffset, 2);
                              bdOffset += 2;
                           }
                           dataString = tempString.ToString();
                        }
                        else
                        {
                           bData = System.BitConverter.GetBytes(Convert.ToUInt16(dataItem.Value));
                           bData = reverse(bData);
                        }
                     }
                     else
                     {
                        bData = new byte[] { };
                     }
                  }
                  else
                  {
                     bData = new byte[] { };
                  }
                  break;
               }

            case SECsFormat.U4:
               {
                  bFormat = new byte[] { 0xB1 };
                  formatBytes = bFormat;

                  if (dataItem.Value != null)
                  {
                     if (dataItem.Value.ToString() != string.Empty)
                     {
                        if (dataItem.IsArray)
                        {
                           // U4 arrays must be uint[], with 4 bytes per element.
                           uint[] muint = (uint[])dataItem.Value;
                           bData = new byte[4 * muint.Length];
                           int bdOffset = 0;

                           StringBuilder tempString = new StringBuilder();
                           foreach (uint m in muint)
                           {
                              if (tempString.Length > 0)
                                 tempString.Append(" ");

                              tempString.Append(m);
                              bLength = System.BitConverter.GetBytes(m);
                              bLength = reverse(bLength);

                              Array.Copy(bLength, 0, bData, bdOffset, 4);
                              bdOffset += 4;
                           }
                           dataString = tempString.ToString();
                        }
                        else
                        {
                           bData = System.BitConverter.GetBytes(Convert.ToUInt32(dataItem.Value));
                           bData = reverse(bData);
                        }
                     }
                     else
                     {
                        bData = new byte[] { };
                     }
                  }
                  else
                  {
                     bData = new byte[] { };
                  }
                  break;
               }

            case SECsFormat.U8:
               {
                  bFormat = new byte[] { 0xA1 };
                  formatBytes = bFormat;

                  if (dataItem.Value != null)
                  {
                     if (dataItem.Value.ToString() != string.Empty)
                     {
                        if (dataItem.IsArray)
                        {
                           // U8 arrays must be ulong[], with 8 bytes per element.
                           ulong[] mulong = (ulong[])dataItem.Value;
                           bData = new byte[8 * mulong.Length];
                           int bdOffset = 0;

                           StringBuilder tempString = new StringBuilder();
                           foreach (ulong m in mulong)
                           {
                              if (tempString.Length > 0)
                                 tempString.Append(" ");

                              tempString.Append(m);
                              bLength = System.BitConverter.GetBytes(m);
                              bLength = reverse(bLength);

                              Array.Copy(bLength, 0, bData, bdOffset, 8);
                              bdOffset += 8;
                           }
                           dataString = tempString.ToString();
                        }
                        else
                        {
                           bData = System.BitConverter.GetBytes(Convert.ToUInt64(dataItem.Value));
                           bData = reverse(bData);
                        }
                     }
                     else
                     {
                        bData = new byte[] { };
                     }
                  }
                  else
                  {
                     bData = new byte[] { };
                  }
                  break;
               }
         }

         // Length sizing runs only for a non-null Value. For the formats handled above, a null
         // Value goes out as the format byte set there, one length byte of 0 and an empty bData.
         if (dataItem.Value != null)
         {
            int length;
            int numBytes;
            byte[] intBytes;
            length = bData.Length;

            // On little-endian machines BitConverter gives the length low byte first, so the first
            // numBytes entries are the low-order bytes that matter.
            intBytes = System.BitConverter.GetBytes(length);

            numBytes = intBytes.Length;
            // Worked example: a 300-byte bData needs 2 length bytes. GetBytes(300) is 2C 01 00 00,
            // the first two are 2C 01, and reversing them gives the big-endian 01 2C. Lengths
            // above 65535 take 3 bytes, the most the two count bits can express.
            if (bData.Length <= 255)
            {
               numBytes = 1;
            }
            else if (bData.Length <= 65535)
            {
               numBytes = 2;
            }
            else
            {
               numBytes = 3;
            }

            byte[] rLength = new byte[numBytes];
            Array.Copy(intBytes, 0, rLength, 0, numBytes);

            bLength = rLength;
            bLength = reverse(bLength);

            //set length!
            System.Collections.BitArray formatBits = new System.Collections.BitArray(formatBytes);
            // BitArray index 0 is the least significant bit, so indexes 1 and 0 are the count
            // bits: 10 for two length bytes and 11 for three. One length byte needs no change
            // because every format byte above already ends in 01. For example, Ascii 0x41 with two
            // length bytes becomes 0x42.
            if (numBytes == 2)
            {
               formatBits[0] = false;
               formatBits[1] = true;
            }
            else if (numBytes == 3)
            {
               formatBits[0] = true;
               formatBits[1] = true;
            }

            // GetBitString writes the eight bits most significant first, and Bits.ToInt on that
            // string gives the patched format byte.
            Bits bits = new Bits(GetBitString(formatBits, 0, 8));
            formatBytes = new byte[] { (byte)bits.ToInt() };
            bFormat = formatBytes;
         }
         else
         {
            bLength = new byte[] { 0 };
         }

         // After encoding, a recognized item that has a Tag gets the Tag as its Value. Items
         // decoded by GetPrimaryRawData carry their display text there, so re-sending a decoded
         // scalar turns its Value into that string, and the log lines written after this call show
         // it.
         if (dataItem.Format != SECsFormat.UNRECOGNIZE_FORMAT && dataItem.Tag != null)
         {
            dataItem.Value = dataItem.Tag;
         }
      }

      /// <summary>
      /// Builds a new array instead of reversing in place, so the caller's input is untouched; an
      /// empty array gives an empty result. It is used throughout to switch between BitConverter's
      /// order and the big-endian wire order.
      /// </summary>
      private byte[] reverse(byte[] arg)
      {
         byte[] result = new byte[(arg.Length)];

         for (int i = 0; i < arg.Length; i++)
         {
            // we should swap arg.length - 1 index element ,0 <-> length -1
            // 1 <-> length - 2, 2 <-> length -3 ....
            result[i] = arg[arg.Length - i - 1];
         }
         return result;
      }

      /// <summary>
      /// Guards every read of length or value bytes. Example: a 10-byte body with bodyCursor 8 and
      /// count 4 gives 12 &gt; 10 and throws. The exception unwinds the recursive parse to
      /// ProcessInStream, which raises an IllegalData error.
      /// </summary>
      private void CheckRemaining(byte[] messageBytes, long bodyCursor, long count)
      {
         if (count < 0 || bodyCursor < 0 || bodyCursor + count > messageBytes.Length)
         {
            throw new ArgumentException(ERROR_FORMAT);
         }
      }

      /// <summary>
      /// Reads the stream and function from a 10-byte SECS header. Byte 2 holds the stream, with
      /// its top bit (BitArray index 7) as the reply-expected flag, and byte 3 holds the function.
      /// For example, byte 2 = 0x81 gives needReply = true and a stream of 0x81 - 128 = 1.
      /// </summary>
      private void GetStreamFunction(byte[] header, ref int stream, ref int function, ref bool needReply)
      {
         byte[] streamByte = new byte[] { header[2] };

         System.Collections.BitArray ba = new System.Collections.BitArray(streamByte);
         needReply = ba[7];

         if (needReply)
         {
            stream = header[2] - 128;
         }
         else
         {
            stream = header[2];
         }

         // The function byte is taken whole. ProcessInStream treats odd functions as primaries and
         // even ones as replies.
         function = header[3];
      }
   
      /// <summary>
      /// The header stores the device id high byte first, so swapping bytes 0 and 1 lets
      /// BitConverter.ToInt16 read it on a little-endian machine. For example, header bytes 00 05
      /// give device id 5. A mismatch raises an error carrying the raw header, and ProcessInStream
      /// drops the message undecoded.
      /// </summary>
      private bool ValidateDeviceId(byte[] rawHeader)
      {
         byte[] dId = new byte[] { rawHeader[1], rawHeader[0] };
         short sDeviceId = BitConverter.ToInt16(dId, 0);

         if (sDeviceId != this.DeviceId)
         {
            ProcessDeviceIdError(rawHeader, sDeviceId);
            return false;
         }
         else
            return true;
      }

      /// <summary>
      /// Decodes one non-list, non-Binary value into three slots: display text as a StringBuilder,
      /// the typed value, and an is-array flag. For numeric and Boolean formats, exactly one
      /// element's worth of bytes gives a scalar and any other length goes to GetMultipleValues. A
      /// one-element array sent by the peer therefore arrives with IsArray false.
      /// </summary>
      private object[] ConvertInValue(SECsFormat format, byte[] dataBytes)
      {
         StringBuilder str = new StringBuilder();
         object[] results = new object[3]; //[stringValue, objValue, boolIsArray]
         results[2] = false;

         switch (format)
         {
            case SECsFormat.Ascii:
               // Bytes above 0x7F have no ASCII mapping and decode as '?'.
               object value = System.Text.Encoding.ASCII.GetString(dataBytes);
               str.Append(value);
               results[0] = str;
               results[1] = value.ToString();
               break;

            case SECsFormat.Boolean:
               if (dataBytes.Length == 1)
               {
                  // BitConverter.ToBoolean is true for any nonzero byte, so 0x01 and 0xFF both
                  // read as true.
                  value = System.BitConverter.ToBoolean(dataBytes, 0);
                  str.Append(value);
                  results[0] = str;
                  results[1] = value;
               }
               else
               {
                  results = GetMultipleValues(format, dataBytes, 1);
               }
               break;

            case SECsFormat.F4:
               if (dataBytes.Length == 4)
               {
                  // The wire order is big-endian; reversing first lets BitConverter read it on a
                  // little-endian machine. The same step applies to every multi-byte case below.
                  dataBytes = reverse(dataBytes);
                  value = System.BitConverter.ToSingle(dataBytes, 0);
                  str.Append(value);
                  results[0] = str;
                  results[1] = value;
               }
               else
               {
                  results = GetMultipleValues(format, dataBytes, 4);
               }
               break;

            case SECsFormat.F8:
               if (dataBytes.Length == 8)
               {
                  dataBytes = reverse(dataBytes);
                  value = System.BitConverter.ToDouble(dataBytes, 0);
                  str.Append(value);
                  results[0] = str;
                  results[1] = value;
               }
               else
               {
                  results = GetMultipleValues(format, dataBytes, 8);
               }
               break;

            case SECsFormat.I1:
               if (dataBytes.Length == 1)
               {
                  dataBytes = reverse(dataBytes);
                  byte rawByte = dataBytes[0];
                  int signedValue = 0;
                  // Two's complement done by hand: 0xFB is 251, which is above 127, so 251 - 256
                  // gives -5. The result is kept as int, the type ConvertOutValue expects in I1
                  // arrays.
                  if (rawByte > 127)
                  {
                     signedValue = rawByte - 256;
                  }
                  else
                  {
                     signedValue = rawByte;
                  }
                  str.Append(signedValue);
                  results[0] = str;
                  results[1] = signedValue;
               }
               else
               {
                  results = GetMultipleValues(format, dataBytes, 1);
               }
               break;

            case SECsFormat.I2:
               if (dataBytes.Length == 2)
               {
                  dataBytes = reverse(dataBytes);
                  value = System.BitConverter.ToInt16(dataBytes, 0);
                  str.Append(value);
                  results[0] = str;
                  results[1] = value;
               }
               else
               {
                  results = GetMultipleValues(format, dataBytes, 2);
               }
               break;

            case SECsFormat.I4:
               if (dataBytes.Length == 4)
               {
                  dataBytes = reverse(dataBytes);
                  value = System.BitConverter.ToInt32(dataBytes, 0);
                  str.Append(value);
                  results[0] = str;
                  results[1] = value;
               }
               else
               {
                  results = GetMultipleValues(format, dataBytes, 4);
               }
               break;

            case SECsFormat.I8:
               if (dataBytes.Length == 8)
               {
                  dataBytes = reverse(dataBytes);
                  value = System.BitConverter.ToInt64(dataBytes, 0);
                  str.Append(value);
                  results[0] = str;
                  results[1] = value;
               }
               else
               {
                  results = GetMultipleValues(format, dataBytes, 8);
               }
               break;

            case SECsFormat.U1:
               if (dataBytes.Length == 1)
               {
                  dataBytes = reverse(dataBytes);
                  byte rawByte = dataBytes[0];
                  // U1 values are kept as uint, matching the uint[] that ConvertOutValue expects
                  // for U1 arrays.
                  uint unsignedValue = rawByte;
                  str.Append(unsignedValue);
                  results[0] = str;
                  results[1] = unsignedValue;
               }
               else
               {
                  results = GetMultipleValues(format, dataBytes, 1);
               }
               break;

            case SECsFormat.U2:
               if (dataBytes.Length == 2)
               {
                  dataBytes = reverse(dataBytes);
                  value = System.BitConverter.ToUInt16(dataBytes, 0);
                  str.Append(value);
                  results[0] = str;
                  results[1] = value;
               }
               else
               {
                  results = GetMultipleValues(format, dataBytes, 2);
               }
               break;

            case SECsFormat.U4:
               if (dataBytes.Length == 4)
               {
                  dataBytes = reverse(dataBytes);
                  value = System.BitConverter.ToUInt32(dataBytes, 0);
                  str.Append(value);
                  results[0] = str;
                  results[1] = value;
               }
               else
               {
                  results = GetMultipleValues(format, dataBytes, 4);
               }
               break;

            case SECsFormat.U8:
               if (dataBytes.Length == 8)
               {
                  dataBytes = reverse(dataBytes);
                  value = System.BitConverter.ToUInt64(dataBytes, 0);
                  str.Append(value);
                  results[0] = str;
                  results[1] = value;
               }
               else
               {
                  results = GetMultipleValues(format, dataBytes, 8);
               }
               break;

            case SECsFormat.Char:
               // Only the first two bytes are read, in machine byte order and without reversal;
               // any further bytes are ignored and the array slot stays false.
               value = System.BitConverter.ToChar(dataBytes, 0);
               str.Append(value);
               results[0] = str;
               results[1] = value.ToString();
               break;
         }
         return results;
      }

      /// <summary>
      /// Splits a big-endian payload into elements of elementSize bytes each and sets the isArray slot
      /// to true. If the length is not a multiple of elementSize, Array.Copy throws ArgumentException
      /// on the last partial element, and ProcessInStream reports it as illegal data. For example,
      /// 12 bytes of I4 gives 3 ints.
      /// </summary>
      private object[] GetMultipleValues(SECsFormat format, byte[] dataBytes, long elementSize)
      {
         long i = 0;
         long j = 0;
         object[] results = new object[3];
         results[2] = true;

         StringBuilder str = new StringBuilder();

         bool[] arrayBool = null;
         int[] arrayInt = null;
         short[] arrayShort = null;
         int[] arrayInt4 = null;
         long[] arrayLong = null;
         float[] arraySingle = null;
         double[] arrayDouble = null;

         uint[] arrayByte = null;
         ushort[] arrayUshort = null;
         uint[] arrayUint = null;
         ulong[] arrayUlong = null;

         // i steps through byte offsets in elementSize strides and j counts elements, so 12 bytes
         // of I4 run three passes with i = 0, 4 and 8.
         while (i < dataBytes.Length)
         {
            if (str.Length != 0)
               str.Append(" ");

            byte[] workBytes = new byte[elementSize];
            // The long overload of Array.Copy is used because i and elementSize are long.
            Array.Copy(dataBytes, i, workBytes, 0, elementSize);

            // Each element is reversed on its own, so BitConverter reads it at offset 0.
            workBytes = reverse(workBytes);

            if (format == SECsFormat.I1)
            {
               // The typed array is created on the first pass with Length / elementSize slots.
               // results[1] gets the same array on every pass, so after the loop it refers to the
               // fully filled array.
               if (arrayInt == null)
                  arrayInt = new int[(dataBytes.Length / elementSize)];

               byte rawByte = workBytes[0];
               int signedValue = 0;
               // Same sign conversion as in ConvertInValue: bytes above 127 become negative, so
               // 0xFF gives -1.
               if (rawByte > 127)
               {
                  signedValue = rawByte - 256;
               }
               else
               {
                  signedValue = rawByte;
               }
               str.Append(signedValue);
               arrayInt[(int)j] = signedValue;
               results[1] = arrayInt;
            }

            else if (format == SECsFormat.I2)
            {
               if (arrayShort == null)
                  arrayShort = new short[(dataBytes.Length / elementSize)];

               object value = System.BitConverter.ToInt16(workBytes, 0);
               str.Append(value);
               arrayShort[(int)j] = (short)value;
               results[1] = arrayShort;
            }

            else if (format == SECsFormat.I4)
            {
               if (arrayInt4 == null)
                  arrayInt4 = new int[(dataBytes.Length / elementSize)];

               object value = System.BitConverter.ToInt32(workBytes, 0);
               str.Append(value);
               arrayInt4[(int)j] = (int)value;
               results[1] = arrayInt4;
            }

            else if (format == SECsFormat.I8)
            {
               if (arrayLong == null)
                  arrayLong = new long[(dataBytes.Length / elementSize)];

               object value = System.BitConverter.ToInt64(workBytes, 0);
               str.Append(value);
               arrayLong[(int)j] = (long)value;
               results[1] = arrayLong;
            }

            else if (format == SECsFormat.F4)
            {
               if (arraySingle == null)
                  arraySingle = new float[(dataBytes.Length / elementSize)];

               object value = System.BitConverter.ToSingle(workBytes, 0);
               str.Append(value);
               arraySingle[(int)j] = (float)value;
               results[1] = arraySingle;
            }

            else if (format == SECsFormat.F8)
            {
               if (arrayDouble == null)
                  arrayDouble = new double[(dataBytes.Length / elementSize)];

               object value = System.BitConverter.ToDouble(workBytes, 0);
               str.Append(value);
               arrayDouble[(int)j] = (double)value;
               results[1] = arrayDouble;
            }

            else if (format == SECsFormat.Boolean)
            {
               if (arrayBool == null)
                  arrayBool = new bool[(dataBytes.Length / elementSize)];

               object value = System.BitConverter.ToBoolean(workBytes, 0);
               str.Append(value);
               arrayBool[(int)j] = (bool)value;
               results[1] = arrayBool;
            }

            else if (format == SECsFormat.U1)
            {
               if (arrayByte == null)
                  arrayByte = new uint[(dataBytes.Length / elementSize)];

               byte rawByte = workBytes[0];
               uint unsignedValue = rawByte;
               str.Append(unsignedValue);
               arrayByte[(int)j] = unsignedValue;
               results[1] = arrayByte;
            }

            else if (format == SECsFormat.U2)
            {
               if (arrayUshort == null)
                  arrayUshort = new ushort[(dataBytes.Length / elementSize)];

               object value = System.BitConverter.ToUInt16(workBytes, 0);
               str.Append(value);
               arrayUshort[(int)j] = (ushort)value;
               results[1] = arrayUshort;
            }

            else if (format == SECsFormat.U4)
            {
               if (arrayUint == null)
                  arrayUint = new uint[(dataBytes.Length / elementSize)];

               object value = System.BitConverter.ToUInt32(workBytes, 0);
               str.Append(value);
               arrayUint[(int)j] = (uint)value;
               results[1] = arrayUint;
            }

            else if (format == SECsFormat.U8)
            {
               if (arrayUlong == null)
                  arrayUlong = new ulong[(dataBytes.Length / elementSize)];

               object value = System.BitConverter.ToUInt64(workBytes, 0);
               str.Append(value);
               arrayUlong[(int)j] = (ulong)value;
               results[1] = arrayUlong;
            }

            i = i + elementSize;
            j = j + 1;

         }

         // The display text joins elements with single spaces, so I4 values 1, 2 and 3 give '1 2
         // 3'. GetPrimaryRawData stores this text as the item's Tag.
         results[0] = str;
         return results;
      }

      /// <summary>
      /// Splits a format byte the SECS-II way: the top six bits name the item type and the low two
      /// bits give the number of length bytes that follow. Worked example: 0xB1 is 10110001, so
      /// type bits 101100 give U4 and count bits 01 give byteCount 1.
      /// </summary>
      private SECsFormat GetFormatType(byte formatByte, ref int byteCount)
      {
         byte[] by = new byte[] { formatByte };
         System.Collections.BitArray ba = new System.Collections.BitArray(by);

         // Positions 6 and 7 of the most-significant-first string are bits 1 and 0 of the byte.
         string lengthBits = GetBitString(ba, 6, 8);


         // A count of 00 matches no case and leaves byteCount as the caller passed it in.
         switch (lengthBits)
         {
            case "01":
               byteCount = 1;
               break;
            case "10":
               byteCount = 2;
               break;
            case "11":
               byteCount = 3;
               break;
         }

         string bitsForFormat = GetBitString(ba, 0, 6);
         SECsFormat format = SECsFormat.UNRECOGNIZE_FORMAT;


         switch (bitsForFormat)
         {
            //Lists
            case "000000":
               return SECsFormat.List;

            //Binary
            case "001000":
               return SECsFormat.Binary;

            //Boolean
            case "001001":
               return SECsFormat.Boolean;

            //Strings
            case "010000":
               return SECsFormat.Ascii;

            // JIS-8 comes back as UNRECOGNIZE_FORMAT, but without the log line the default case
            // writes.
            case "010001"://"JIS-8":
               return format;

            case "010010":
               return SECsFormat.Char;

            //Numbers - Signed Integers
            case "011000":
               return SECsFormat.I8;

            case "011001":
               return SECsFormat.I1;

            case "011010":
               return SECsFormat.I2;

            case "011100":
               return SECsFormat.I4;


            //Numbers - Floating Point
            case "100000":
               return SECsFormat.F8;

            case "100100":
               return SECsFormat.F4;


            //Numbers - Unsigned Integers
            case "101000":
               return SECsFormat.U8;

            case "101001":
               return SECsFormat.U1;

            case "101010":
               return SECsFormat.U2;

            case "101100":
               return SECsFormat.U4;

            default:
               // Any other code is logged and returned as unrecognized. Both body parsers then
               // raise an error event and stop reading at that item.
               format = SECsFormat.UNRECOGNIZE_FORMAT;
               logger.WriteLine("Unrecognize format: " + bitsForFormat);
               return format;
         }
      }

      /// <summary>
      /// Position i of the string is bit Length - 1 - i, so for a one-byte array position 0 is the
      /// most significant bit. start is inclusive and end exclusive, so 0..6 gives the top six
      /// bits.
      /// </summary>
      private string GetBitString(System.Collections.BitArray ba, int start, int end)
      {
         System.Text.StringBuilder formatStr = new System.Text.StringBuilder();
         for (int i = start; i < end; i++)
         {
            if (ba.Get(ba.Length - 1 - i) == true)
            {
               formatStr.Append(1);
            }
            else
            {
               formatStr.Append(0);
            }
         }

         return formatStr.ToString();
      }

      /// <summary>
      /// Encodes the top-level items of message.DataItem. It appends byte pieces to outputList in
      /// wire order and adds their sizes to totalLength. Nested list contents go to GetMessageData,
      /// and SML text is written as each item is encoded. The caller later copies the pieces into
      /// the frame in list order.
      /// </summary>
      private void GetMessageHeader(SECsMessage message, ref System.Collections.ArrayList outputList, ref int totalLength)
      {
         byte[] itemHeaderFormat = null;
         byte[] itemHeaderLength = null;
         byte[] itemData = null;
         string itemDataString = "";

         SECsDataItem item = message.DataItem;

         for (int i = 0; i < item.Count; i++)
         {

            // A list adds only its count header here; its children follow straight after in
            // outputList through the recursive call.
            if (item[i].Format == SECsFormat.List)
            {
               // A list is written as format byte 0x01, 0x02 or 0x03, meaning list with one, two
               // or three length bytes, followed by the child count in that many bytes, high first.
               int countBytes = item[i].Count > 65535 ? 3 : item[i].Count > 255 ? 2 : 1;
               itemHeaderFormat = new byte[] { (byte)countBytes };

               byte[] l = new byte[countBytes];
               // Worked example: 300 children need 2 count bytes. Reversed GetBytes(300) is 00 00
               // 01 2C, and copying from index 4 - 2 = 2 takes 01 2C.
               Array.Copy(reverse(BitConverter.GetBytes(item[i].Count)), 4 - countBytes, l, 0, countBytes);
               itemHeaderLength = l;

               outputList.Add(itemHeaderFormat);
               outputList.Add(itemHeaderLength);

               totalLength = totalLength + itemHeaderFormat.Length + itemHeaderLength.Length;

               smlLogger.WriteLine("<L[" + item[i].Count.ToString() + "]");
               SECsTracer.WriteLine("<L[" + item[i].Count.ToString() + "]");

               // The SML logger and the trace are indented for the children and unindented after,
               // so nesting shows in both logs.
               smlLogger.Indent();
               System.Diagnostics.Trace.Indent();
               GetMessageData(item[i], ref outputList, ref totalLength);

               smlLogger.Unindent();
               System.Diagnostics.Trace.Unindent();

               smlLogger.WriteLine(">");
               SECsTracer.WriteLine(">");
            }
            else
            {
               // Conversion errors from ConvertOutValue are caught below and rethrown as
               // SECsHostException with the value and format in the message, so callers see one
               // exception type for a bad item.
               try
               {
                  //ignore the *null* strings and do not transform into value
                  if (item[i].Value != null && item[i].Value.ToString() == nullmsg)
                  {
                     // Clearing the marker makes ConvertOutValue emit a zero-length item, the same
                     // form that decoding turned into '*null*'.
                     item[i].Value = null;
                  }

                  //Convert Binary value from byte to byte[]
                  if (item[i].Format == SECsFormat.Binary)
                  {
                     // Decoding stores a one-byte Binary value as a lone byte. Wrapping it back
                     // into byte[] lets ConvertOutValue's byte[] cast succeed when such an item is
                     // sent again.
                     TypeCode code = Convert.GetTypeCode(item[i].Value);
                     if (code == TypeCode.Byte)
                     {
                        item[i].Value = new byte[] { (byte)item[i].Value };
                     }
                  }
                  //End Convert

                  ConvertOutValue(item[i], ref itemHeaderFormat, ref itemHeaderLength, ref itemData, ref itemDataString);

                  if (item[i].Format == SECsFormat.Ascii)
                  {
                     if (item[i].Value != null)
                     {
                        smlLogger.WriteLine("<" + GetFormatString(item[i].Format) + "[" + item[i].Value.ToString().Length + "] '" + item[i].Value + "'>");
                        SECsTracer.WriteLine("<" + GetFormatString(item[i].Format) + "[" + item[i].Value.ToString().Length + "] '" + item[i].Value + "'>");
                     }
                     else
                     {
                        smlLogger.WriteLine("<" + GetFormatString(item[i].Format) + "[0] '*null*'>");
                        SECsTracer.WriteLine("<" + GetFormatString(item[i].Format) + "[0] '*null*'>");

                     }
                  }
                  else if (item[i].Format == SECsFormat.Binary)
                  {
                     if (item[i].Value != null)
                     {
                        byte[] binaryValue = (byte[])item[i].Value;

                        // Above 100000 bytes only the log text is shortened; the full value is
                        // still encoded and sent.
                        if (binaryValue.Length > 100000) //truncate message if it is too long
                        {
                           smlLogger.WriteLine("<" + GetFormatString(item[i].Format) + "[" + binaryValue.Length.ToString() + "] Message too long (truncated)>");
                           SECsTracer.WriteLine("<" + GetFormatString(item[i].Format) + "[" + binaryValue.Length.ToString() + "] Message too long (truncated)>");
                        }
                        else
                        {
                           smlLogger.WriteLine("<" + GetFormatString(item[i].Format) + "[" + binaryValue.Length.ToString() + "] "
                              + System.BitConverter.ToString(binaryValue).Replace("-", " ") + ">");
                           SECsTracer.WriteLine("<" + GetFormatString(item[i].Format) + "[" + binaryValue.Length.ToString() + "] "
                              + System.BitConverter.ToString(binaryValue).Replace("-", " ") + ">");
                        }
                     }
                     else
                     {
                        smlLogger.WriteLine("<" + GetFormatString(item[i].Format) + "[0] '*null*'>");
                        SECsTracer.WriteLine("<" + GetFormatString(item[i].Format) + "[0] '*null*'>");
                     }
                  }
                  else
                  {
                     if (item[i].Value != null)
                     {
                        if (item[i].IsArray)
                        {
                           smlLogger.WriteLine("<" + GetFormatString(item[i].Format) + "[" + item[i].Value.ToString().Length.ToString() + "] " + itemDataString + ">");
                           SECsTracer.WriteLine("<" + GetFormatString(item[i].Format) + "[" + item[i].Value.ToString().Length.ToString() + "] " + itemDataString + ">");
                        }
                        else
                        {
                           smlLogger.WriteLine("<" + GetFormatString(item[i].Format) + "[" + item[i].Value.ToString().Length.ToString() + "] " + item[i].Value + ">");
                           SECsTracer.WriteLine("<" + GetFormatString(item[i].Format) + "[" + item[i].Value.ToString().Length.ToString() + "] " + item[i].Value + ">");
                        }
                     }
                     else
                     {
                        smlLogger.WriteLine("<" + GetFormatString(item[i].Format) + "[0] '*null*'>");
                        SECsTracer.WriteLine("<" + GetFormatString(item[i].Format) + "[0] '*null*'>");
                     }
                  }
                  // The format byte, length bytes and value bytes are added in that order,
                  // matching how GetPrimaryRawData reads an item back.
                  outputList.Add(itemHeaderFormat);
                  outputList.Add(itemHeaderLength);
                  outputList.Add(itemData);

                  // totalLength is the sum of every piece's length; ReplyOutStream and
                  // GetRawOutStream use it to size the frame and its length prefix.
                  totalLength = totalLength + itemData.Length + (itemHeaderLength.Length + itemHeaderFormat.Length);

               }
               catch (InvalidCastException e)
               {
                  SECsTracer.Error("Invalid Cast! Value: " + item[i].Value.ToString() + " could not be casted to Format: " + item[i].Format.ToString() + ". Details: " + e.Message);
                  throw new SECsHostException("Invalid Cast! Value: " + item[i].Value.ToString() + " could not be casted to Format: " + item[i].Format.ToString());
               }
               catch (OverflowException e)
               {
                  SECsTracer.Error("Overflow! Value: " + item[i].Value.ToString() + " could not be converted to Format: " + item[i].Format.ToString() + ". Details: " + e.Message);
                  throw new SECsHostException("Overflow! Value: " + item[i].Value.ToString() + " could not be converted to Format: " + item[i].Format.ToString());
               }
               catch (FormatException e)
               {
                  SECsTracer.Error("Invalid Format! Value: " + item[i].Value.ToString() + " with an invalid Format: " + item[i].Format.ToString() + ". Details: " + e.Message);
                  throw new SECsHostException("Invalid Format! Value: " + item[i].Value.ToString() + " with an invalid Format: " + item[i].Format.ToString());
               }
               catch (Exception e)
               {
                  SECsTracer.Error(e.Message + " Value: " + item[i].Value.ToString() + " with an invalid Format: " + item[i].Format.ToString());
                  throw new SECsHostException(e.Message + " Value: " + item[i].Value.ToString() + " with an invalid Format: " + item[i].Format.ToString());
               }
            }
         }
      }

      /// <summary>
      /// Encodes the children of one list item the same way GetMessageHeader encodes top-level
      /// items. It recurses for each nested list, so every depth is written child by child in
      /// order.
      /// </summary>
      private void GetMessageData(SECsDataItem item, ref System.Collections.ArrayList outputList, ref int totalLength)
      {
         byte[] itemHeaderFormat = null;
         byte[] itemHeaderLength = null;
         byte[] itemData = null;
         string itemDataString = "";

         for (int i = 0; i < item.Count; i++)
         {

            if (item[i].Format == SECsFormat.List)
            {
               // Same count header as for top-level lists: format byte 1, 2 or 3, followed by that
               // many count bytes, high byte first.
               int countBytes = item[i].Count > 65535 ? 3 : item[i].Count > 255 ? 2 : 1;
               itemHeaderFormat = new byte[] { (byte)countBytes };

               byte[] l = new byte[countBytes];
               Array.Copy(reverse(BitConverter.GetBytes(item[i].Count)), 4 - countBytes, l, 0, countBytes);
               itemHeaderLength = l;

               outputList.Add(itemHeaderFormat);
               outputList.Add(itemHeaderLength);

               totalLength = totalLength + itemHeaderFormat.Length + itemHeaderLength.Length;

               smlLogger.WriteLine("<L[" + item[i].Count.ToString() + "]");
               SECsTracer.WriteLine("<L[" + item[i].Count.ToString() + "]");

               smlLogger.Indent();
               System.Diagnostics.Trace.Indent();
               GetMessageData(item[i], ref outputList, ref totalLength);

               smlLogger.Unindent();
               System.Diagnostics.Trace.Unindent();

               smlLogger.WriteLine(">");
               SECsTracer.WriteLine(">");
            }
            else
            {
               // The messages below say an array Value needs IsArray set to true, because
               // ConvertOutValue chooses the array cast only from IsArray.
               try
               {
                  //empty messages are null
                  if (item[i].Value != null && item[i].Value.ToString() == nullmsg)
                     item[i].Value = null;


                  //Convert Binary value from byte to byte[]
                  if (item[i].Format == SECsFormat.Binary)
                  {
                     TypeCode code = Convert.GetTypeCode(item[i].Value);
                     if (code == TypeCode.Byte)
                     {
                        item[i].Value = new byte[] { (byte)item[i].Value };
                     }
                  }
                  //End Convert


                  ConvertOutValue(item[i], ref itemHeaderFormat, ref itemHeaderLength, ref itemData, ref itemDataString);

                  outputList.Add(itemHeaderFormat);
                  outputList.Add(itemHeaderLength);
                  outputList.Add(itemData);

                  // For a null Value itemData is empty, so adding only the two header parts to
                  // totalLength gives the same total as the general sum.
                  if (item[i].Value == null)
                  {
                     smlLogger.WriteLine("<" + GetFormatString(item[i].Format) + "[0] *null*>");
                     SECsTracer.WriteLine("<" + GetFormatString(item[i].Format) + "[0] *null*>");

                     totalLength = totalLength + itemHeaderLength.Length + itemHeaderFormat.Length;

                  }
                  else
                  {
                     if (item[i].Format == SECsFormat.Ascii)
                     {
                        smlLogger.WriteLine("<" + GetFormatString(item[i].Format) + "[" + item[i].Value.ToString().Length + "] '" + item[i].Value + "'>");
                        SECsTracer.WriteLine("<" + GetFormatString(item[i].Format) + "[" + item[i].Value.ToString().Length + "] '" + item[i].Value + "'>");
                     }
                     else if (item[i].Format == SECsFormat.Binary)
                     {
                        byte[] binaryValue = (byte[])item[i].Value;

                        if (binaryValue.Length > 100000) //truncate message if it is too long
                        {
                           smlLogger.WriteLine("<" + GetFormatString(item[i].Format) + "[" + binaryValue.Length.ToString() + "] Message too long (truncated)>");
                           SECsTracer.WriteLine("<" + GetFormatString(item[i].Format) + "[" + binaryValue.Length.ToString() + "] Message too long (truncated)>");
                        }
                        else
                        {
                           smlLogger.WriteLine("<" + GetFormatString(item[i].Format) + "[" + binaryValue.Length.ToString() + "] "
                              + System.BitConverter.ToString(binaryValue).Replace("-", " ") + ">");
                           SECsTracer.WriteLine("<" + GetFormatString(item[i].Format) + "[" + binaryValue.Length.ToString() + "] "
                              + System.BitConverter.ToString(binaryValue).Replace("-", " ") + ">");
                        }
                     }
                     else
                     {
                        // Arrays are logged with the space-separated text ConvertOutValue
                        // returned, and scalars with their Value.
                        if (item[i].IsArray)
                        {
                           smlLogger.WriteLine("<" + GetFormatString(item[i].Format) + "[" + item[i].Value.ToString().Length.ToString() + "] " + itemDataString + ">");
                           SECsTracer.WriteLine("<" + GetFormatString(item[i].Format) + "[" + item[i].Value.ToString().Length.ToString() + "] " + itemDataString + ">");
                        }
                        else
                        {
                           smlLogger.WriteLine("<" + GetFormatString(item[i].Format) + "[" + item[i].Value.ToString().Length.ToString() + "] " + item[i].Value + ">");
                           SECsTracer.WriteLine("<" + GetFormatString(item[i].Format) + "[" + item[i].Value.ToString().Length.ToString() + "] " + item[i].Value + ">");
                        }
                     }

                     totalLength = totalLength + itemData.Length + (itemHeaderLength.Length + itemHeaderFormat.Length);

                  }
               }
               catch (InvalidCastException e)
               {
                  SECsTracer.Error("Invalid Cast! Value: " + item[i].Value.ToString() + " cannot be casted to Format: " + item[i].Format.ToString() + ". If it is an Array, make sure IsArray is set to true. Details: " + e.Message);
                  throw new SECsHostException("Invalid Cast! Value: " + item[i].Value.ToString() + " cannot be casted to Format: " + item[i].Format.ToString() + ". If it is an Array, make sure IsArray is set to true. Details: " + e.Message);
               }
               catch (OverflowException e)
               {
                  SECsTracer.Error("Overflow! Value: " + item[i].Value.ToString() + " cannot be converted to Format: " + item[i].Format.ToString() + ". If it is an Array, make sure IsArray is set to true. Details: " + e.Message);
                  throw new SECsHostException("Overflow! Value: " + item[i].Value.ToString() + " cannot be converted to Format: " + item[i].Format.ToString() + ". If it is an Array, make sure IsArray is set to true");
               }
               catch (FormatException e)
               {
                  SECsTracer.Error("Invalid Format! Value: " + item[i].Value.ToString() + " cannot be converted to Format: " + item[i].Format.ToString() + ". If it is an Array, make sure IsArray is set to true. Details: " + e.Message);
                  throw new SECsHostException("Invalid Format! Value: " + item[i].Value.ToString() + " cannot be converted to Format: " + item[i].Format.ToString() + ". If it is an Array, make sure IsArray is set to true");
               }
               catch (Exception e)
               {
                  SECsTracer.Error(e.Message + " Value: " + item[i].Value.ToString() + " cannot be converted to Format: " + item[i].Format.ToString() + ". If it is an Array, make sure IsArray is set to true");
                  throw new SECsHostException(e.Message + " Value: " + item[i].Value.ToString() + " cannot be converted to Format: " + item[i].Format.ToString() + ". If it is an Array, make sure IsArray is set to true");
               }
            }
         }
      }

      /// <summary>
      /// Decodes a whole message body into message.DataItem, one top-level item per pass, starting
      /// at offset 0. Each pass begins with bodyCursor on a format byte. Lists go to the recursive
      /// overload, which moves bodyCursor past all their children.
      /// </summary>
      private void GetPrimaryRawData(ref SECsMessage message, byte[] messageBytes)
      {
         long bodyCursor = 0;
         long len = 0;
         // Declared outside the loop and passed by ref, so a format byte whose count bits are 00
         // reuses the previous item's byteCount, which is 1 for the first item.
         int byteCount = 1;

         while (bodyCursor < messageBytes.Length)
         {
            int itemsRead = 0;

            byte formatByte = messageBytes[bodyCursor];

            SECsFormat format = GetFormatType(formatByte, ref byteCount);
            // The cursor moves past the format byte here. For scalars the length bytes are skipped
            // below, and the value bytes at the end of the pass.
            bodyCursor++;

            if (format == SECsFormat.List)
            {
               // The count bytes must fit in the body before they are read; otherwise the
               // ArgumentException ends the parse.
               CheckRemaining(messageBytes, bodyCursor, byteCount);
               // A list header's length is the element count, not a byte count, read from the
               // byteCount big-endian bytes that the format byte gives.
               len = 0;
               for (int b = 0; b < byteCount; b++)
                  len = (len << 8) | messageBytes[bodyCursor + b];

               smlLogger.WriteLine("<L[" + len.ToString() + "]");
               SECsTracer.WriteLine("<L[" + len.ToString() + "]");
               smlLogger.Indent();
               System.Diagnostics.Trace.Indent();

               bodyCursor += byteCount;

               // item.Add() appends an empty child whose Format is then set to List, and the
               // recursion fills that child.
               SECsDataItem item = message.DataItem;
               item.Add();
               item[item.Count - 1].Format = format;
               SECsDataItem dataItem = item[item.Count - 1];
               // The recursion advances bodyCursor past every child and leaves itemsRead equal to
               // the number of children it consumed.
               GetPrimaryRawData(dataItem, messageBytes, ref bodyCursor, ref itemsRead, ref len);

               smlLogger.Unindent();
               System.Diagnostics.Trace.Unindent();
               smlLogger.WriteLine(">");
               SECsTracer.WriteLine(">");
            }
            else
            {
               if (format == SECsFormat.UNRECOGNIZE_FORMAT)
               {
                  // An unknown type code stops decoding of the rest of the body and raises an
                  // error event, but throws nothing. ProcessInStream therefore still raises its
                  // primary or secondary event with the items read so far.
                  SECsTracer.Warning("Unrecognized format [" + formatByte.ToString() + "] sent by equipment in the primary message! Thread is aborted");
                  On_Error(new SECsErrorEventArgs("Unrecognized format [" + formatByte.ToString() + "] sent by equipment in the primary message! Thread is aborted"));
                  return;
               }

               CheckRemaining(messageBytes, bodyCursor, byteCount);
               byte[] lengthBytes = new byte[byteCount];
               Array.Copy(messageBytes, bodyCursor, lengthBytes, 0, byteCount);

               // Length bytes arrive high byte first; after reversal BitConverter reads them on a
               // little-endian machine. Worked example: 01 2C reversed is 2C 01, and ToUInt16
               // gives 300.
               lengthBytes = reverse(lengthBytes);

               if (lengthBytes.Length == 1)
               {
                  len = lengthBytes[0];
               }
               else if (lengthBytes.Length == 2)
               {
                  len = BitConverter.ToUInt16(lengthBytes, 0);
               }
               else if (lengthBytes.Length == 3)
               {
                  // Three bytes are padded with a zero high byte to form an int, so 01 00 00 gives
                  // 65536.
                  byte[] paddedLength = new byte[] { lengthBytes[0], lengthBytes[1], lengthBytes[2], 0 };
                  len = BitConverter.ToInt32(paddedLength, 0);
               }

               // The cursor now points at the value bytes. It is not moved past them here, because
               // the value bytes are skipped at the end of the pass.
               bodyCursor = bodyCursor + byteCount;

               CheckRemaining(messageBytes, bodyCursor, len);
               byte[] valueRaw = new byte[len];
               Array.Copy(messageBytes, bodyCursor, valueRaw, 0, len);

               SECsDataItem item = new SECsDataItem();
               item.Format = format;

               // A zero-length value is stored as the '*null*' marker, which GetMessageHeader and
               // GetMessageData turn back into an empty item if the item is sent.
               if (valueRaw.Length == 0)
               {
                  item.Value = "*null*";

                  smlLogger.WriteLine("<" + GetFormatString(format) + "[" + item.Value.ToString().Length + "] " + item.Value + ">");
                  SECsTracer.WriteLine("<" + GetFormatString(format) + "[" + item.Value.ToString().Length + "] " + item.Value + ">");
               }
               else if (format == SECsFormat.Binary)
               {
                  // A one-byte Binary value is stored as a byte and longer ones as the byte[]
                  // itself. No Tag is set for Binary.
                  if (valueRaw.Length == 1)
                  {
                     item.Value = valueRaw[0];
                  }
                  else
                  {
                     item.Value = valueRaw;
                  }

                  if (valueRaw.Length > 100000) //truncate message if it is too long
                  {
                     smlLogger.WriteLine("<" + GetFormatString(format) + "[" + valueRaw.Length + "] Message too long (truncated)>");
                     SECsTracer.WriteLine("<" + GetFormatString(format) + "[" + valueRaw.Length + "] Message too long (truncated)>");
                  }
                  else
                  {
                     smlLogger.WriteLine("<" + GetFormatString(format) + "[" + valueRaw.Length + "] "
                        + System.BitConverter.ToString(valueRaw).Replace("-", " ") + ">");
                     SECsTracer.WriteLine("<" + GetFormatString(format) + "[" + valueRaw.Length + "] "
                        + System.BitConverter.ToString(valueRaw).Replace("-", " ") + ">");
                  }
               }
               else
               {
                  // Tag keeps the display text and Value the typed result. ConvertOutValue later
                  // copies the Tag into Value after encoding such an item.
                  object[] results = ConvertInValue(format, valueRaw);

                  string value = results[0].ToString();
                  item.Tag = value;
                  item.Value = results[1];
                  item.IsArray = Convert.ToBoolean(results[2]);

                  if (format == SECsFormat.Ascii)
                  {
                     smlLogger.WriteLine("<" + GetFormatString(format) + "[" + value.Length + "] '" + value + "'>");
                     SECsTracer.WriteLine("<" + GetFormatString(format) + "[" + value.Length + "] '" + value + "'>");
                  }
                  else
                  {
                     smlLogger.WriteLine("<" + GetFormatString(format) + "[" + value.Length + "] " + value + ">");
                     SECsTracer.WriteLine("<" + GetFormatString(format) + "[" + value.Length + "] " + value + ">");

                  }
               }

               // Top-level scalars are added straight to message.DataItem in body order.
               message.DataItem.Add(item);
            }

            // This is where a scalar's value bytes are skipped, since itemsRead stays 0 for scalars
            // and the check passes whenever len is nonzero. After a list, itemsRead equals the child
            // count the recursion consumed, which is normally len, so nothing more is skipped.
            if (itemsRead != len)
            {
               bodyCursor += len;
            }

         }
      }

      /// <summary>
      /// Raised when the body failed to decode. Source is 'IllegalData', and the header lets
      /// handlers identify the message.
      /// </summary>
      private void ProcessMessageError(SECsMessage message)
      {
         SECsErrorEventArgs args = new SECsErrorEventArgs("Illegal Data Format");
         args.Source = illegalData;
         args.RawHeader = message.Header;
         On_Error(args);
      }

      /// <summary>
      /// The message names the device id found in the header, for example 'Unrecognized Device ID:
      /// 7', and Source is 'UnrecognizedDeviceId'.
      /// </summary>
      private void ProcessDeviceIdError(byte[] rawHeader, short deviceId)
      {
         SECsErrorEventArgs args = new SECsErrorEventArgs("Unrecognized Device ID: "
            + deviceId.ToString());
         args.Source = unrecognizedDeviceId;
         args.RawHeader = rawHeader;
         On_Error(args);
      }


      //Parses the items of a list
      private void GetPrimaryRawData(SECsDataItem item, byte[] messageBytes, ref long bodyCursor, ref int itemsRead, ref long elements)
      {
         // Reads the children of one list into item until elements children are read or the body
         // ends. itemsRead counts direct children only, and each nested list gets its own
         // subItemsRead. Example: an L[0] child ends its recursion at once, leaving subItemsRead 0
         // equal to len 0, so the cursor is not moved.
         long len = 0;
         int byteCount = 1;

         while (bodyCursor < messageBytes.Length && itemsRead < elements)
         {
            int subItemsRead = 0;

            byte formatByte = messageBytes[bodyCursor];

            // byteCount is local to this call, starts at 1, and is carried from child to child
            // through the ref argument.
            SECsFormat format = GetFormatType(formatByte, ref byteCount);

            if (format == SECsFormat.List)
            {
               // The count bytes are checked and then read high byte first, as in the top-level
               // overload.
               bodyCursor = bodyCursor + 1;
               CheckRemaining(messageBytes, bodyCursor, byteCount);
               len = 0;
               for (int b = 0; b < byteCount; b++)
                  len = (len << 8) | messageBytes[bodyCursor + b];

               bodyCursor = bodyCursor + byteCount;

               smlLogger.WriteLine("<L[" + len.ToString() + "]");
               SECsTracer.WriteLine("<L[" + len.ToString() + "]");
               smlLogger.Indent();
               System.Diagnostics.Trace.Indent();

               item.Add();
               item[item.Count - 1].Format = format;
               SECsDataItem dataItem = item[item.Count - 1];
               GetPrimaryRawData(dataItem, messageBytes, ref bodyCursor, ref subItemsRead, ref len);

               smlLogger.Unindent();
               System.Diagnostics.Trace.Unindent();
               smlLogger.WriteLine(">");
               SECsTracer.WriteLine(">");

               // The nested list counts as a single child of this list, however many items it
               // holds.
               itemsRead = itemsRead + 1;
            }
            else
            {

               if (format == SECsFormat.UNRECOGNIZE_FORMAT)
               {
                  // Only the error event is raised here, with no trace warning. The return ends
                  // this list's loop without an exception.
                  On_Error(new SECsErrorEventArgs("Unrecognized format [" + formatByte.ToString() + "] sent by equipment in the primary message! Thread is aborted"));
                  return;
               }

               // A scalar counts as one child as soon as its format is accepted.
               itemsRead = itemsRead + 1;
               bodyCursor = bodyCursor + 1;

               CheckRemaining(messageBytes, bodyCursor, byteCount);
               byte[] lengthBytes = new byte[byteCount];
               Array.Copy(messageBytes, bodyCursor, lengthBytes, 0, byteCount);
               lengthBytes = reverse(lengthBytes);

               if (lengthBytes.Length == 1)
               {
                  len = lengthBytes[0];
               }
               else if (lengthBytes.Length == 2)
               {
                  // Padding two bytes to four and using ToInt32 gives the same value as ToUInt16
                  // in the top-level overload; for example, reversed 2C 01 gives 300.
                  byte[] paddedLength = new byte[] { lengthBytes[0], lengthBytes[1], 0, 0 };
                  len = System.BitConverter.ToInt32(paddedLength, 0);
               }
               else if (lengthBytes.Length == 3)
               {
                  byte[] paddedLength = new byte[] { lengthBytes[0], lengthBytes[1], lengthBytes[2], 0 };
                  len = BitConverter.ToInt32(paddedLength, 0);
               }

               bodyCursor = bodyCursor + byteCount;

               CheckRemaining(messageBytes, bodyCursor, len);
               byte[] valueRaw = new byte[len];
               Array.Copy(messageBytes, bodyCursor, valueRaw, 0, len);

               SECsDataItem dataItem = new SECsDataItem();

               dataItem.Format = format;

               if (valueRaw.Length == 0)
               {
                  // Same '*null*' marker as at the top level, so an empty child survives being
                  // sent again.
                  dataItem.Value = "*null*";

                  smlLogger.WriteLine("<" + GetFormatString(format) + "[" + dataItem.Value.ToString().Length + "] " + dataItem.Value + ">");
                  SECsTracer.WriteLine("<" + GetFormatString(format) + "[" + dataItem.Value.ToString().Length + "] " + dataItem.Value + ">");
               }
               else if (format == SECsFormat.Binary)
               {
                  if (valueRaw.Length == 1)
                  {
                     dataItem.Value = valueRaw[0];
                  }
                  else
                  {
                     dataItem.Value = valueRaw;
                  }

                  if (valueRaw.Length > 100000) //truncate message if it is too long
                  {
                     smlLogger.WriteLine("<" + GetFormatString(format) + "[" + valueRaw.Length + "] Message too long (truncated)>");
                     SECsTracer.WriteLine("<" + GetFormatString(format) + "[" + valueRaw.Length + "] Message too long (truncated)>");
                  }
                  else
                  {
                     smlLogger.WriteLine("<" + GetFormatString(format) + "[" + valueRaw.Length + "] "
                        + System.BitConverter.ToString(valueRaw).Replace("-", " ") + ">");
                     SECsTracer.WriteLine("<" + GetFormatString(format) + "[" + valueRaw.Length + "] "
                        + System.BitConverter.ToString(valueRaw).Replace("-", " ") + ">");
                  }
               }
               else
               {
                  object[] results = ConvertInValue(format, valueRaw);

                  string value = results[0].ToString();
                  dataItem.Tag = value;
                  dataItem.Value = results[1];
                  dataItem.IsArray = Convert.ToBoolean(results[2]);

                  if (format == SECsFormat.Ascii)
                  {
                     smlLogger.WriteLine("<" + GetFormatString(format) + "[" + value.Length + "] '" + value + "'>");
                     SECsTracer.WriteLine("<" + GetFormatString(format) + "[" + value.Length + "] '" + value + "'>");
                  }
                  else
                  {
                     smlLogger.WriteLine("<" + GetFormatString(format) + "[" + value.Length + "] " + value + ">");
                     SECsTracer.WriteLine("<" + GetFormatString(format) + "[" + value.Length + "] " + value + ">");

                  }
               }
               // Scalar children are appended to this list's item in body order.
               item.Add(dataItem);
            }

            // Scalars leave subItemsRead at 0, so the value's len bytes are skipped here. For a
            // nested list, subItemsRead equals the child count, so nothing more is skipped.
            if (subItemsRead != len)
            {
               bodyCursor += len;
            }
         }
      }

      /// <summary>
      /// Only writes a trace warning; it raises no event and touches no table.
      /// </summary>
      private void ProcessReplyZeroLength()
      {
         SECsTracer.Warning("Reply Zero Length");
      }

      /// <summary>
      /// Raised when a reply's transaction id is not among the open transactions, for example a
      /// reply that arrives after ProcessTimeOutError removed it. Unlike the other errors, it has
      /// no Source and no header.
      /// </summary>
      private void ProcessAbortDuplicateTransactionId()
      {
         SECsErrorEventArgs args = new SECsErrorEventArgs("Transaction Aborted");
         On_Error(args);
      }

      /// <summary>
      /// Hashtable.Add throws ArgumentException when the id is already registered, so an id must
      /// not be reused while its earlier transaction still waits for a reply.
      /// </summary>
      private void RegisterTransaction(SECsTransaction transaction)
      {
         SECsTracer.Verbose("Register TransactionId: " + transaction.Id.ToString());
         transactions.Add(transaction.Id, transaction);
      }

      /// <summary>
      /// Hashtable.Remove does nothing for an absent id, so removing the same transaction twice is
      /// harmless.
      /// </summary>
      private void UnregisterTransaction(SECsTransaction transaction)
      {
         SECsTracer.Verbose("Unregister TransactionId: " + transaction.Id.ToString());
         transactions.Remove(transaction.Id);
      }

      /// <summary>
      /// Writes the SML header line for one message. For example, an outgoing S1F13 from the host
      /// with id 42 that expects a reply reads '&lt;time&gt; [H-&gt;E] S1F13 [00000042] W'.
      /// Incoming messages get the arrow opposite to outgoing ones, and IsEquipment swaps both.
      /// </summary>
      private void GetRawHeader(int direction, int stream, int function, int transactionId, bool reply)
      {
         StringBuilder str = new StringBuilder();
         str.Append(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff"));
         str.Append(" ");

         if (direction == DIRECTION_INCOMING)
         {
            if (IsEquipment)
            {
               str.Append("[H->E]");
            }
            else
            {
               str.Append("[E->H]");
            }
         }
         else
         {
            if (IsEquipment)
            {
               str.Append("[E->H]");
            }
            else
            {
               str.Append("[H->E]");
            }
         }

         str.Append(" ");
         str.Append("S");
         str.Append(stream.ToString());
         str.Append("F");
         str.Append(function.ToString());
         str.Append(" ");
         str.Append("[");
         // Ids are zero-padded to eight digits; longer ids are not shortened.
         str.Append(transactionId.ToString().PadLeft(8, '0'));
         str.Append("]");

         if (reply)
         {
            str.Append(" ");
            str.Append("W");
         }

         smlLogger.WriteSmlHeader(str.ToString());
         SECsTracer.WriteLine(str.ToString());
      }

      /// <summary>
      /// Method to process Inbound messages.
      /// </summary>
      /// <param name="message"> The raw message to process.</param>
      public void ProcessInStream(RawMessage message)
      {
         // Handles one received frame, and the order matters. The device id is checked before
         // anything is logged or decoded. The transaction is chosen before decoding, so items land
         // in its Primary or Secondary. Stream and Function are set only after decoding.
         int stream = 0;
         int function = 0;
         bool needReply = false;
         bool isPrimary = false;

         SECsTransaction transaction = null;
         SECsMessage secsMessage = null;

         GetStreamFunction(message.Header, ref stream, ref function, ref needReply);

         //Validate Device ID
         if (!ValidateDeviceId(message.Header))
            return;

         // The log header is written before decoding, so the item lines follow it in the SML log.
         GetRawHeader(DIRECTION_INCOMING, stream, function, message.TransactionID, needReply);

         //Primary Message
         if ((function % 2) > 0)
         {
            // Odd functions are primaries. A new transaction is created and the received header
            // kept on its Primary, where ReplyOutStream later reads bytes 6-7.
            transaction = new SECsTransaction();
            secsMessage = transaction.Primary;
            secsMessage.Header = message.Header;
            isPrimary = true;

         }
         //Secondary Message
         else
         {
            // Even functions are replies and must match an open transaction that GetRawOutStream
            // registered under this id.
            transaction = (SECsTransaction)transactions[message.TransactionID];
            isPrimary = false;

            if (transaction == null)
            {
               // An unknown id raises 'Transaction Aborted', and the reply is dropped without
               // being decoded.
               ProcessAbortDuplicateTransactionId();

               SECsTracer.Error("Unknown Transaction Id: " + message.TransactionID);
               return;
            }

            secsMessage = transaction.Secondary;
         }

         transaction.Id = message.TransactionID;
         // For replies, this overwrites the stored transaction's NeedReply with the reply's own W
         // bit.
         transaction.NeedReply = needReply;

         try
         {
            smlLogger.Indent();
            System.Diagnostics.Trace.Indent();

            // The recursive decoder appends items to the chosen message's DataItem.
            GetPrimaryRawData(ref secsMessage, message.Body);

            smlLogger.Unindent();
            System.Diagnostics.Trace.Unindent();
            SECsTracer.WriteLine("");
         }
         catch (ArgumentException e)
         {
            // Any ArgumentException from decoding lands here. The error event is raised, but
            // processing continues, so the primary or secondary event still fires with the items
            // decoded before the failure.
            SECsTracer.Error("Illegal Data. Details: " + e.ToString());
            ProcessMessageError(secsMessage);
         }

         smlLogger.WriteSeparator();
         smlLogger.WriteLine("");

         secsMessage.Stream = stream;
         secsMessage.Function = function;

         SECsManagerEventArgs secsManagerArgs = new SECsManagerEventArgs("S" + stream.ToString() + "F" + function.ToString());
         //Set the property message
         secsManagerArgs.RawMessage = message;
         secsManagerArgs.Transaction = transaction;

         if (isPrimary)
         {
            try
            {
               // Recording the primary lets ReplyOutStream answer it exactly once. If the id is
               // already stored, Hashtable.Add throws, the exception is traced, and the earlier
               // primary stays in the table.
               primaryMessage.Add(transaction.Id, transaction.Primary);
            }
            catch (Exception)
            {
               SECsTracer.Error("Error in register the primary Transaction ID: " + transaction.Id.ToString());
            }

            On_Primary(secsManagerArgs);
         }
         else
         {
            transaction.Secondary.Header = message.Header;

            // Sync transactions get no event; the reply waits in sync until GetReply fetches it. A
            // second reply with the same id does not replace the first.
            if (transaction.Sync)
            {
               //Register the Transaction in the Sync Hashtable
               if (!sync.Contains(transaction.Id))
               {
                  sync.Add(transaction.Id, transaction.Secondary);
               }
               UnregisterTransaction(transaction);
            }
            else
            {
               // Handlers run before the transaction leaves the open table.
               On_Secondary(secsManagerArgs);
               UnregisterTransaction(transaction);

            }
         }
      }


      /// <summary>
      /// Builds a TransactionTimeOut error naming the transaction and the timer. If the transaction
      /// is still open, its primary header is attached and it is removed, so a later reply is
      /// reported as 'Transaction Aborted' instead of delivered.
      /// </summary>
      public void ProcessTimeOutError(int transactionId, string timerId)
      {
         SECsErrorEventArgs args = new SECsErrorEventArgs("Transaction: " + transactionId.ToString() + " Timeout [" + timerId.ToString() + "]", "SECS Compiler", transactionId);
         args.Source = transactionTimeOut;

         if (transactions.ContainsKey(transactionId))
         {
            SECsTransaction transaction = (SECsTransaction)transactions[transactionId];
            if (transaction != null)
            {
               args.RawHeader = transaction.Primary.Header;
            }

            UnregisterTransaction(transaction);
         }
         On_Error(args);
      }


      /// <summary>
      /// Reply to a receive primary message from the Equipment
      /// </summary>
      public void ReplyOutStream(SECsTransaction transaction)
      {
         // Each received primary can be answered once, and its entry in primaryMessage is what
         // allows it. An absent id, whether already answered or never received, is logged as a
         // duplicate and skipped.
         if (!primaryMessage.Contains(transaction.Id))
         {
            SECsTracer.Warning("Transaction Id: " + transaction.Id.ToString() + " ignored. Duplicate reply!");
            smlLogger.WriteLine("Transaction Id: " + transaction.Id.ToString() + " ignored. Duplicate reply!");
            return;
         }

         // Frame layout: a 4-byte big-endian length, the 10-byte header, then the encoded items.
         // In the header, bytes 0-1 hold the device id, byte 2 the stream without the reply bit,
         // byte 3 the function, and bytes 4-5 zero.
         byte[] header = new byte[10];
         byte[] lengthPrefix = new byte[4];
         int totalLength = 0;

         byte[] id = BitConverter.GetBytes(this.DeviceId);
         byte[] transactionId = BitConverter.GetBytes(transaction.Id);

         id = reverse(id);
         transactionId = reverse(transactionId);

         header[0] = id[0];
         header[1] = id[1];
         // Stream and function come from transaction.Secondary, which the caller must fill in;
         // each cast keeps only the low byte.
         header[2] = (byte)transaction.Secondary.Stream;
         header[3] = (byte)transaction.Secondary.Function;

         // Byte 4 is never assigned and keeps the zero from allocation.
         header[5] = 0;

         SECsMessage primary = (SECsMessage)primaryMessage[transaction.Id];
         if (primary == null)
         {
            SECsTracer.Verbose("*** primaryMessage=NULL ****");
            header[6] = 0;
            header[7] = 0;
         }
         else
         {
            SECsTracer.Verbose("*** primaryMessage=NOT NULL ****");
            // The reply's bytes 6-7 come from the stored primary's header, and bytes 8-9 from the
            // low 16 bits of transaction.Id.
            header[6] = primary.Header[6];
            header[7] = primary.Header[7];
         }

         header[8] = transactionId[2];
         header[9] = transactionId[3];



         // Removed before encoding, so even when encoding throws or no connection exists, a later
         // reply for this id is treated as a duplicate.
         primaryMessage.Remove(transaction.Id);

         GetRawHeader(DIRECTION_OUTGOING, transaction.Secondary.Stream, transaction.Secondary.Function, transaction.Id, false);

         smlLogger.Indent();
         System.Diagnostics.Trace.Indent();

         System.Collections.ArrayList outList = new System.Collections.ArrayList();
         GetMessageHeader(transaction.Secondary, ref outList, ref totalLength);

         smlLogger.Unindent();
         System.Diagnostics.Trace.Unindent();
         smlLogger.WriteSeparator();
         SECsTracer.WriteLine("");

         // The length prefix counts the header and body but not itself. Worked example: one U1
         // item of value 7 encodes as A5 01 07, so totalLength is 3, the prefix is 00 00 00 0D,
         // and the frame has 17 bytes.
         lengthPrefix = BitConverter.GetBytes((totalLength + header.Length));
         lengthPrefix = reverse(lengthPrefix);

         byte[] frame = new byte[header.Length + lengthPrefix.Length + totalLength];
         Array.Copy(lengthPrefix, 0, frame, 0, lengthPrefix.Length);
         Array.Copy(header, 0, frame, 4, header.Length);

         // Offset 14 is the 4-byte prefix plus the 10-byte header; the body pieces follow in the
         // order GetMessageHeader added them.
         int offset = 14;

         for (int i = 0; i < outList.Count; i++)
         {
            byte[] result = (byte[])outList[i];
            Array.Copy(result, 0, frame, offset, result.Length);
            offset += result.Length;
         }

         RawMessage rawMessage = new RawMessage(frame);

         // transaction.Id is reset to the id that RawMessage reports for the finished frame.
         transaction.Id = rawMessage.TransactionID;


         // Without a connection, the encoded reply is discarded and an error event raised; the
         // reply is not queued again.
         if (secsServer.IsConnected())
         {
            secsServer.SendSECSData(rawMessage);
         }
         else
         {
            SECsTracer.Warning("No Active Connection to process the transaction: " + transaction.Id.ToString());
            SECsErrorEventArgs args = new SECsErrorEventArgs("No Active Connection to process the transaction", "SECS Compiler", transaction.Id);
            On_Error(args);
         }

      }

      /// <summary>
      /// Ids come from the server's counter. Queued transactions need one set on Id beforehand,
      /// because the queue never asks for a new id.
      /// </summary>
      public int NewTransactionId()
      {
         return secsServer.GetNextTransactionID();
      }


      /// <summary>
      /// Builds the frame for a primary and registers the transaction so its reply can be matched.
      /// With autoGenerateTransactionId the server supplies a new id; otherwise transaction.Id is
      /// used as given and must not already be open.
      /// </summary>
      private RawMessage GetRawOutStream(SECsTransaction transaction, bool sync, bool autoGenerateTransactionId)
      {
         byte[] header = new byte[10];
         byte[] lengthPrefix = new byte[4];
         int totalLength = 0;

         byte[] id = BitConverter.GetBytes(this.DeviceId);
         int newTransactionId;

         if (autoGenerateTransactionId)
         {
            newTransactionId = secsServer.GetNextTransactionID();
         }
         else
         {
            newTransactionId = transaction.Id;
         }

         byte[] transactionId = BitConverter.GetBytes(newTransactionId);

         SECsTracer.Verbose("Start TransactionID: " + newTransactionId.ToString());

         id = reverse(id);
         transactionId = reverse(transactionId);

         header[0] = id[0];
         header[1] = id[1];

         if (transaction.NeedReply)
         {
            // Adding 128 sets the top bit of the stream byte, which is the reply-expected flag
            // that GetStreamFunction reads. Streams above 127 would overflow the byte.
            header[2] = (byte)(transaction.Primary.Stream + 128);
         }
         else
         {
            header[2] = (byte)transaction.Primary.Stream;
         }

         header[3] = (byte)transaction.Primary.Function;

         header[5] = 0;
         // All four system bytes hold the id, high byte first, so id 42 gives 00 00 00 2A.
         header[6] = transactionId[0];
         header[7] = transactionId[1];
         header[8] = transactionId[2];
         header[9] = transactionId[3];

         // The header is kept on the Primary so ProcessTimeOutError can attach it to a timeout
         // error.
         transaction.Primary.Header = header;
         transaction.Sync = sync;
         transaction.Id = newTransactionId;

         // Registered before encoding and sending, so a quick reply finds the transaction in the
         // table.
         RegisterTransaction(transaction);

         if (transaction.Primary.Descriptor != null)
            SECsTracer.Info(transaction.Primary.Descriptor);

         GetRawHeader(DIRECTION_OUTGOING, transaction.Primary.Stream, transaction.Primary.Function, newTransactionId, transaction.NeedReply);

         smlLogger.Indent();
         System.Diagnostics.Trace.Indent();

         System.Collections.ArrayList outList = new System.Collections.ArrayList();
         GetMessageHeader(transaction.Primary, ref outList, ref totalLength);

         smlLogger.Unindent();
         System.Diagnostics.Trace.Unindent();
         smlLogger.WriteSeparator();
         SECsTracer.WriteLine("");

         lengthPrefix = BitConverter.GetBytes((totalLength + header.Length));
         lengthPrefix = reverse(lengthPrefix);

         byte[] frame = new byte[header.Length + lengthPrefix.Length + totalLength];
         Array.Copy(lengthPrefix, 0, frame, 0, lengthPrefix.Length);
         Array.Copy(header, 0, frame, 4, header.Length);

         int offset = 14;

         byte[] result;

         for (int i = 0; i < outList.Count; i++)
         {
            result = (byte[])outList[i];

            if (result != null)
            {
               Array.Copy(result, 0, frame, offset, result.Length);
               offset += result.Length;
            }
         }

         RawMessage rawMessage = new RawMessage(frame);

         // Id is read back from the finished RawMessage; the table entry stays under the id
         // registered above.
         transaction.Id = rawMessage.TransactionID;

         SECsTracer.Verbose("End TransactionID: " + transaction.Id.ToString());

         // Only transactions that expect a reply start the server's reply timer, keyed by the
         // final id.
         if (transaction.NeedReply == true)
         {
            secsServer.TriggerTransactionTimer(transaction.Id);
         }

         return rawMessage;
      }

      /// <summary>
      /// Send the request to the Equipment
      /// </summary>
      /// <param name="transaction">Transaction to send</param>
      /// <param name="sync">Keep the reply to be fetched with GetReply</param>
      /// <param name="autoGenerateTransactionId">Get a new transaction id from the server</param>
      public void ProcessOutStream(SECsTransaction transaction, bool sync, bool autoGenerateTransactionId)
      {
         // The connection is checked first. When disconnected, nothing is encoded or registered,
         // and the error event carries the transaction's current Id.
         if (secsServer.IsConnected())
         {
            RawMessage rawMessage = GetRawOutStream(transaction, sync,autoGenerateTransactionId);
            // Every primary sent through this method has NeedSecondaryEvent set on its RawMessage.
            rawMessage.NeedSecondaryEvent = true;
            secsServer.SendSECSData(rawMessage);

         }
         else
         {
            SECsErrorEventArgs args = new SECsErrorEventArgs("No Active Connection to process the transaction", "SECS Compiler", transaction.Id);
            On_Error(args);
         }

      }

      /// <summary>
      /// Send secs message directly
      /// </summary>
      /// <param name="message"></param>
      public void SendSECsData(RawMessage message)
      {
         // Sends an already framed message without registering it. A reply to it finds no open
         // transaction and is reported as 'Transaction Aborted', unless GetRawOutStream registered
         // its id. The lock uses the same monitor as the Synchronized queue handler, so this send
         // and a queued send do not overlap.
         if (secsServer.IsConnected())
         {
            lock (this)
            {
               secsServer.SendSECSData(message);
            }
         }
         else
         {
            SECsErrorEventArgs args = new SECsErrorEventArgs("No Active Connection to process the transaction", "SECS Compiler", message.TransactionID);
            On_Error(args);
         }
      }

      /// <summary>
      /// Get back the reply message
      /// </summary>
      /// <param name="transactionId"></param>
      /// <returns>SECsMessage in the secondary infrastructure</returns>
      public SECsMessage GetReply(int transactionId)
      {
         // Returns null until the reply to a sync transaction has arrived, so callers poll. A
         // returned reply is removed, and a second call for the same id returns null.
         SECsMessage message = (SECsMessage)sync[transactionId];
         if (message != null)
         {
            sync.Remove(transactionId);
         }
         return message;
      }
      #endregion

      #region IDisposable Members

      /// <summary>
      /// Dispose resources
      /// </summary>
      public void Dispose()
      {
         // The timer is disposed first, so no new queue tick starts against the server being
         // closed below.
         timerQueue.Dispose();
         secsServer.CloseConnection();
         secsServer.Dispose();
         secsServer = null;

         // The tables are dropped rather than cleared. After Dispose the Activate methods are
         // no-ops, while members that use the tables or secsServer find them null.
         transactions = null;
         sync = null;
         primaryMessage = null;

         hsms = null;

         if (logger != null)
         {
            logger.Close();
         }

         if (smlLogger != null)
         {
            smlLogger.Close();
         }

         logger = null;
         smlLogger = null;

         // GC.Collect forces a full collection, and SuppressFinalize tells the runtime not to run
         // a finalizer for this object.
         GC.Collect();
         GC.SuppressFinalize(this);
      }

      #endregion
   }
}
