/*
 * Holds the data handed to the controller's event handlers: incoming primaries, replies to sent
 * primaries, activity log lines, clock changes and remote commands, plus an empty argument type
 * for state changes. Each class fixes what identifies the event in its constructor. Message bodies
 * and command details are settable properties that stay null or zero until assigned.
 */
using System;
using Torrozo.Semi.Common;
using Torrozo.Semi.Common.ToolModel;

namespace Torrozo.Semi.Application.SecsToHost
{
    /// <summary>
    /// State change notification; raised with no data.
    /// </summary>
    public class SECsEventArgs : EventArgs
    {
    }

    /// <summary>
    /// EventType is fixed at construction; Inputs and TransactionID stay null and 0 until assigned.
    /// </summary>
    public class SECsPrimaryInEventArgs : EventArgs
    {
        private PrimaryEventType eventType;
        private SECsMessage inputs;
        private int transactionID;

        public SECsPrimaryInEventArgs(PrimaryEventType eventType)
        {
            this.eventType = eventType;
        }

        public PrimaryEventType EventType
        {
            get { return eventType; }
        }

        public SECsMessage Inputs
        {
            get { return inputs; }
            set { inputs = value; }
        }

        public int TransactionID
        {
            get { return transactionID; }
            set { transactionID = value; }
        }
    }

    /// <summary>
    /// EventType is fixed by the constructor; both messages, the transaction id and Tag are
    /// assigned afterwards. Tag is an untyped slot this class never reads.
    /// </summary>
    public class SECsSecondaryInEventArgs : EventArgs
    {
        private SecondaryEventType eventType;
        private SECsMessage inputs;
        private SECsMessage outputs;
        private int transactionID;
        private object tag;

        public SECsSecondaryInEventArgs(SecondaryEventType eventType)
        {
            this.eventType = eventType;
        }

        public SecondaryEventType EventType
        {
            get { return eventType; }
        }

        /// <summary>The primary message that was sent.</summary>
        public SECsMessage Inputs
        {
            get { return inputs; }
            set { inputs = value; }
        }

        /// <summary>The reply received for it.</summary>
        public SECsMessage Outputs
        {
            get { return outputs; }
            set { outputs = value; }
        }

        public int TransactionID
        {
            get { return transactionID; }
            set { transactionID = value; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }
    }

    /// <summary>
    /// Source, severity and text are set once by the constructor and have no setters, so a handler
    /// can keep the instance unchanged.
    /// </summary>
    public class SECsMessageActivityEventArgs : EventArgs
    {
        private object source;
        private Severity severity;
        private string message;

        public SECsMessageActivityEventArgs(object source, Severity severity, string message)
        {
            this.source = source;
            this.severity = severity;
            this.message = message;
        }

        public object Source
        {
            get { return source; }
        }

        public Severity Severity
        {
            get { return severity; }
        }

        public string Message
        {
            get { return message; }
        }
    }

    public class SECsClockEventArgs : EventArgs
    {
        private bool hostRequest;
        private string errorText;

        /// <summary>
        /// The two values combine: HostRequest true with a non-null ErrorText means the host asked
        /// for a clock change (S2F31) that was not made.
        /// </summary>
        public SECsClockEventArgs(bool hostRequest, string errorText)
        {
            this.hostRequest = hostRequest;
            this.errorText = errorText;
        }

        /// <summary>True when the host asked for the change (S2F31).</summary>
        public bool HostRequest
        {
            get { return hostRequest; }
        }

        /// <summary>Null when the clock was set, otherwise the reason it was not.</summary>
        public string ErrorText
        {
            get { return errorText; }
        }
    }

    /// <summary>
    /// The transaction id and the need-reply flag are fixed at construction. Name, logical name,
    /// command type, DATAID and OBJSPEC are filled through setters and stay null or default until
    /// then.
    /// </summary>
    public class SECsRemoteCommandEventArgs : EventArgs
    {
        private int transactionId;
        private bool needReply;
        private string commandName;
        private string commandLogicalName;
        private RemoteCommandType commandType;
        private string dataId;
        private string objSpec;
        /// <summary>
        /// The collection is created with the instance and exposed without a setter, so
        /// CommandParameters is never null and parameters are added to it rather than replacing it.
        /// </summary>
        private CommandParameterCollection commandParameters = new CommandParameterCollection();

        public SECsRemoteCommandEventArgs(int transactionId, bool needReply)
        {
            this.transactionId = transactionId;
            this.needReply = needReply;
        }

        public int TransactionId
        {
            get { return transactionId; }
        }

        public bool NeedReply
        {
            get { return needReply; }
        }

        public string CommandName
        {
            get { return commandName; }
            set { commandName = value; }
        }

        public string CommandLogicalName
        {
            get { return commandLogicalName; }
            set { commandLogicalName = value; }
        }

        public RemoteCommandType CommandType
        {
            get { return commandType; }
            set { commandType = value; }
        }

        /// <summary>DATAID of an S2F49.</summary>
        public string DataId
        {
            get { return dataId; }
            set { dataId = value; }
        }

        /// <summary>OBJSPEC of an S2F49.</summary>
        public string ObjSpec
        {
            get { return objSpec; }
            set { objSpec = value; }
        }

        public CommandParameterCollection CommandParameters
        {
            get { return commandParameters; }
        }
    }
}
