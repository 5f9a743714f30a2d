/*
 * Carries HSMS traffic over one TCP socket at a time. A session starts in one of two ways: passive
 * mode accepts it through OnAccept, and active mode opens it through Connect and OnConnect; either
 * way it passes through StartSession. OnReceive then reads frames and hands each one to Process,
 * which answers control messages with SendControl and passes data messages through Deliver to
 * IncomingStreamNotification. Session state is shared by the socket callbacks and the timer
 * callbacks under stateLock. Each of them first checks that its socket is still the current one,
 * so events from a dropped session are ignored. Initialize must be called before OpenConnection,
 * because the state changes call callback without a null check.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Torrozo.Semi.Common;
using Torrozo.Semi.Compiler.Common;

namespace Torrozo.Semi.Compiler.Protocols
{
    /// <summary>
    /// HSMS-SS (SEMI E37) transport over TCP. Passive mode listens on the local address and port
    /// and keeps one session; active mode connects to the remote one and retries every T5 until
    /// CloseConnection. A session goes NOT CONNECTED, NOT SELECTED, SELECTED; only SELECTED
    /// carries data messages. The SECsHSMS timers are seconds: T3 reply, T5 connect separation,
    /// T6 control transaction, T7 not selected, T8 between the bytes of one message, LinkTest
    /// interval (0 turns a timer off).
    /// </summary>
    public class HSMSServer : ISECsServer, ITransaction
    {
        /// <summary>
        /// Values of state; only Selected lets data messages through, both ways.
        /// </summary>
        private const int NotConnected = 0, NotSelected = 1, Selected = 2;
        /// <summary>
        /// The limit counts the 10 header bytes plus the body but not the 4 length bytes; 0x4000000
        /// is 64 MiB.
        /// </summary>
        private const long MaxMessageLength = 0x4000000;    // longer frames are taken as corrupt

        /// <summary>
        /// Raised only from Deliver under deliverLock, so handlers run one at a time; their
        /// exceptions are logged and swallowed.
        /// </summary>
        public event ProcessInStreamDelegate IncomingStreamNotification;

        private SECsConnectionMode mode;
        private SECsHSMS hsms;
        private SECsLogger logger;
        private ICommCallback callback;
        /// <summary>
        /// Reports its expiries back to TimeOut, because this object is passed to it as the
        /// ITransaction; every access to it goes through t3Lock.
        /// </summary>
        private T3Manager t3Manager;

        private object stateLock = new object();    // session state and its timers
        private object sendLock = new object();     // one frame at a time on the socket
        private object deliverLock = new object();  // incoming messages and T3 expiries reach the owner one by one
        private object t3Lock = new object();       // the T3Manager table
        private object idLock = new object();

        private Socket listener;
        /// <summary>
        /// Volatile because SendSECSData, Process and OnReceive read it without stateLock; a null
        /// value means no session.
        /// </summary>
        private volatile Socket socket;
        private volatile int state = NotConnected;
        /// <summary>
        /// True from a successful OpenConnection until CloseConnection; Connect, StartSession and
        /// Reconnect check it, so no new session starts after a close.
        /// </summary>
        private bool opened;
        private bool disposed;
        private IPEndPoint remote;
        private int lastTransactionId;
        /// <summary>
        /// Link test and Select.req share this slot, so at most one control request waits under T6
        /// at a time.
        /// </summary>
        private int pendingControl;                 // system bytes of the control request under T6, 0 if none
        /// <summary>
        /// One-shot timers, null while not running; the session object they carry is the socket
        /// they were armed for.
        /// </summary>
        private Timer t5, t6, t7, t8, linktest;

        public HSMSServer(SECsConnectionMode mode, SECsHSMS hsms, SECsLogger logger)
        {
            // The logger may be null; Log and LogFrame then write nothing.
            if (hsms == null)
                throw new SECsHostException("HSMS connection properties (SECsHSMS) are missing");
            this.mode = mode;
            this.hsms = hsms;
            this.logger = logger;
            t3Manager = new T3Manager(this, hsms.HSMST3);
        }

        public T3Manager T3Manager
        {
            get { return t3Manager; }
        }

        public void Initialize(ICommCallback callback)
        {
            this.callback = callback;
        }

        public bool IsConnected()
        {
            // A TCP connection still in NOT SELECTED counts as not connected.
            return state == Selected;
        }

        public int GetNextTransactionID()
        {
            lock (idLock)
            {
                // Cycles 1..65535 and never gives 0, which pendingControl uses as "none": 0 gives
                // 1, and 65535 gives 65535 % 65535 + 1 = 1.
                lastTransactionId = lastTransactionId % 65535 + 1;
                return lastTransactionId;
            }
        }

        public void TriggerTransactionTimer(int transactionId)
        {
            lock (t3Lock)
            {
                // A transaction already under T3 gets its timer renewed instead of being
                // registered a second time.
                if (t3Manager.IsTransactionExist(transactionId))
                    t3Manager.RenewTimer(transactionId);
                else
                    t3Manager.Register(transactionId);
            }
        }

        public void ClearOpenTransaction()
        {
            lock (t3Lock)
                t3Manager.Clear();
        }

        /// <summary>
        /// T3 expiry from the T3Manager, passed on to the owner as a timeout error.
        /// </summary>
        public void TimeOut(int transactionId, string timerId)
        {
            Log(timerId + " timeout, transaction " + transactionId);
            // Expiries are only logged unless the callback also implements IStream; deliverLock
            // keeps them from interleaving with Deliver.
            IStream owner = callback as IStream;
            if (owner != null)
                lock (deliverLock)
                    owner.ProcessTimeOutError(transactionId, timerId);
        }

        public void OpenConnection()
        {
            lock (stateLock)
            {
                // A second call while already open does nothing.
                if (opened)
                    return;
                try
                {
                    // Active mode only resolves the endpoint here; Connect creates a new socket
                    // for each attempt.
                    if (mode == SECsConnectionMode.Active)
                        remote = new IPEndPoint(IPAddress.Parse(hsms.IPAddressRemote), hsms.TCPPortRemote);
                    else
                    {
                        // An empty local address binds all interfaces.
                        IPAddress ip = string.IsNullOrEmpty(hsms.IPAddressLocal) ? IPAddress.Any : IPAddress.Parse(hsms.IPAddressLocal);
                        listener = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        listener.Bind(new IPEndPoint(ip, hsms.TCPPortLocal));
                        listener.Listen(1);
                        listener.BeginAccept(OnAccept, listener);
                    }
                }
                catch (Exception e)
                {
                    // The listener is closed so the port is released; opened stays false, so the
                    // call can be retried.
                    if (listener != null)
                        listener.Close();
                    listener = null;
                    throw new SECsHostException("Unable to open the HSMS connection: " + e.Message, e);
                }
                opened = true;
            }
            // Connect is started after stateLock is released; it takes the lock itself.
            if (mode == SECsConnectionMode.Active)
            {
                Log("Active, connecting to " + remote);
                Connect(null);
            }
            else
                Log("Passive, listening on " + hsms.IPAddressLocal + ":" + hsms.TCPPortLocal);
        }

        /// <summary>
        /// Ends the session (Separate.req when SELECTED), stops listening and connecting and clears
        /// the open transactions. Later calls do nothing.
        /// </summary>
        public void CloseConnection()
        {
            Socket s, l;
            bool wasSelected;
            lock (stateLock)
            {
                if (!opened)
                    return;
                // Cleared first, under the lock, so a pending accept, connect or T5 callback sees
                // the close and stops.
                opened = false;
                s = socket;
                socket = null;
                l = listener;
                listener = null;
                wasSelected = state == Selected;
                state = NotConnected;
                StopSessionTimers();
                // T5 is stopped as well, so no reconnect follows the close.
                Disarm(ref t5);
            }
            // Sent on the socket taken out above; if the write fails, Drop finds socket already
            // null and does nothing.
            if (wasSelected)
                SendControl(s, SType.SeparateReq, 0, 0, GetNextTransactionID());
            if (s != null)
                Close(s);
            if (l != null)
                l.Close();
            // Clears the open transactions, so no T3 timeout is reported after the close.
            ClearOpenTransaction();
            Log("Connection closed");
            if (wasSelected)
                callback.OnDisconnected();
            callback.OnPortClosed();
        }

        public void Dispose()
        {
            // Later calls skip both the close and OnDisposed.
            if (disposed)
                return;
            disposed = true;
            CloseConnection();
            callback.OnDisposed();
        }

        public void SendSECSData(RawMessage message)
        {
            // The socket is read once into s, so a concurrent Drop cannot null it between the
            // check and the send.
            Socket s = socket;
            if (s == null || state != Selected)
            {
                // The message is only logged and discarded here, with no exception to the caller.
                Log("Not selected, message " + message.TransactionID + " not sent");
                return;
            }
            Send(s, message.RawBuffer);
        }

        #region Connection

        /// <summary>
        /// The parameter lets T5 call this method directly as its TimerCallback.
        /// </summary>
        private void Connect(object unused)
        {
            Socket s;
            lock (stateLock)
            {
                // Nothing is done after a close or while a session already exists.
                if (!opened || socket != null)
                    return;
                s = new Socket(remote.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            }
            try
            {
                s.BeginConnect(remote, OnConnect, s);
            }
            catch (Exception e)
            {
                s.Close();
                Log("Connect failed: " + e.Message);
                // A failure to start the connect schedules another attempt after T5.
                Reconnect();
            }
        }

        private void OnConnect(IAsyncResult ar)
        {
            Socket s = (Socket)ar.AsyncState;
            try
            {
                s.EndConnect(ar);
            }
            catch (Exception e)
            {
                s.Close();
                Log("Connect failed: " + e.Message);
                Reconnect();
                return;
            }
            // False when the connection was closed or another session already exists; the socket
            // has then been closed.
            if (!StartSession(s))
                return;
            int id = GetNextTransactionID();
            lock (stateLock)
            {
                // The session may have been dropped between StartSession and here, so no
                // Select.req is sent then.
                if (s != socket)
                    return;
                // pendingControl and T6 are set before sending, so a quick Select.rsp finds its
                // request in EndControl.
                pendingControl = id;
                Arm(ref t6, OnT6, s, hsms.HSMST6);
            }
            SendControl(s, SType.SelectReq, 0, 0, id);
        }

        private void Reconnect()
        {
            // Only active mode reconnects; with T5 at 0 Arm makes no timer, so no further attempt
            // is made.
            lock (stateLock)
                if (opened && mode == SECsConnectionMode.Active)
                    Arm(ref t5, Connect, null, hsms.HSMST5);
        }

        private void OnAccept(IAsyncResult ar)
        {
            Socket l = (Socket)ar.AsyncState, s = null;
            try
            {
                s = l.EndAccept(ar);
            }
            catch (Exception e)
            {
                // EndAccept fails once the listener is closed; if the listener has been replaced
                // or cleared, accepting stops quietly.
                if (l != listener)
                    return;
                Log("Accept failed: " + e.Message);
            }
            try
            {
                // Accepting goes on so that later connections are received and then closed by
                // StartSession while a session exists; a closed listener throws here and is
                // ignored.
                l.BeginAccept(OnAccept, l);
            }
            catch (Exception)
            {
            }
            if (s != null)
                StartSession(s);
        }

        /// <summary>
        /// Makes s the session (NOT SELECTED) and starts reading it; a second connection is closed.
        /// </summary>
        private bool StartSession(Socket s)
        {
            lock (stateLock)
            {
                // A connection that arrives after a close, or while a session exists, is refused
                // by closing it.
                if (!opened || socket != null)
                {
                    Close(s);
                    Log("Extra connection closed");
                    return false;
                }
                socket = s;
                state = NotSelected;
                // Only passive mode waits for Select.req under T7; active mode arms T6 for its own
                // Select.req in OnConnect instead.
                if (mode != SECsConnectionMode.Active)
                    Arm(ref t7, OnT7, s, hsms.HSMST7);
            }
            Log("TCP connected, NOT SELECTED");
            // Reading starts with a packet sized for the 4 length bytes.
            Receive(NewPacket(s, 4));
            return true;
        }

        /// <summary>
        /// Ends session s if it is still the current one: NOT CONNECTED, "Disconnected" if it was
        /// SELECTED, and in active mode a new connect after T5.
        /// </summary>
        private void Drop(Socket s, string reason)
        {
            bool wasSelected;
            lock (stateLock)
            {
                // Stale and null sockets are ignored, so each session is dropped once even when
                // several paths fail on it.
                if (s == null || s != socket)
                    return;
                socket = null;
                wasSelected = state == Selected;
                state = NotConnected;
                StopSessionTimers();
            }
            Log(reason + ", NOT CONNECTED");
            Close(s);
            if (wasSelected)
                callback.OnDisconnected();
            // Passive mode keeps its listener, so it needs no reconnect.
            Reconnect();
        }

        private static void Close(Socket s)
        {
            try
            {
                // Shutdown throws on a socket that is no longer connected; that is ignored so
                // Close still runs.
                s.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            s.Close();
        }

        #endregion

        #region Receive

        private static CSocketPacket NewPacket(Socket s, long size)
        {
            CSocketPacket packet = new CSocketPacket(size);
            packet.thisSocket = s;
            // The cast fits because OnReceive never asks for more than 4 + MaxMessageLength bytes.
            packet.messageSize = (int)size;
            return packet;
        }

        private void Receive(CSocketPacket packet)
        {
            try
            {
                // Asks only for the bytes still missing; OnReceive copies them to ReceivedBuffers
                // at offset bytesReceived.
                packet.thisSocket.BeginReceive(packet.DataBuffer, 0, packet.messageSize - packet.bytesReceived, SocketFlags.None, OnReceive, packet);
            }
            catch (Exception e)
            {
                Drop(packet.thisSocket, "Receive failed: " + e.Message);
            }
        }

        /// <summary>
        /// A 4-byte packet reads the length, then a packet of 4 + length bytes reads the whole
        /// frame; T8 runs while a frame is incomplete.
        /// </summary>
        private void OnReceive(IAsyncResult ar)
        {
            CSocketPacket packet = (CSocketPacket)ar.AsyncState;
            Socket s = packet.thisSocket;
            int count;
            try
            {
                count = s.EndReceive(ar);
            }
            catch (Exception e)
            {
                Drop(s, "Receive failed: " + e.Message);
                return;
            }
            // A read of zero bytes is the remote end closing the connection.
            if (count <= 0)
            {
                Drop(s, "Connection closed by the remote entity");
                return;
            }
            Array.Copy(packet.DataBuffer, 0, packet.ReceivedBuffers, packet.bytesReceived, count);
            packet.bytesReceived += count;
            if (packet.bytesReceived < packet.messageSize)
            {
                // Arm restarts T8 on every partial read, so T8 limits the gap between chunks
                // rather than the whole frame.
                SetT8(s, true);
                Receive(packet);
                return;
            }
            if (packet.messageSize == 4)
            {
                byte[] b = packet.ReceivedBuffers;
                // The length is big-endian. The Linktest.req frame 00 00 00 0A gives 10, so the
                // next packet is 14 bytes.
                long length = ((long)b[0] << 24) | ((long)b[1] << 16) | ((long)b[2] << 8) | b[3];
                // Below 10 bytes there is no complete header.
                if (length < 10 || length > MaxMessageLength)
                {
                    Drop(s, "Invalid message length " + length);
                    return;
                }
                CSocketPacket frame = NewPacket(s, 4 + length);
                // The length bytes are kept at the start of the frame buffer, so RawMessage gets
                // the same layout that SendControl writes.
                Array.Copy(b, frame.ReceivedBuffers, 4);
                frame.bytesReceived = 4;
                SetT8(s, true);
                Receive(frame);
                return;
            }
            SetT8(s, false);
            packet.Message = new RawMessage(packet.ReceivedBuffers);
            LogFrame("Rx", packet.ReceivedBuffers);
            Process(s, packet.Message);
            // Reading continues only if Process did not drop or replace this session.
            if (s == socket)
                Receive(NewPacket(s, 4));
        }

        private void Process(Socket s, RawMessage message)
        {
            byte[] h = message.Header;
            // Header holds the 10 header bytes without the length prefix: h[3] is the function or
            // status byte, h[4] is the PType and h[5] is the SType, followed by the big-endian
            // system bytes.
            int system = (h[6] << 24) | (h[7] << 16) | (h[8] << 8) | h[9];
            bool wasSelected;
            if (s != socket)
                return;
            switch (message.SECsSessionType)
            {
                case SType.DataMessage:
                    // A nonzero PType is rejected with reason 2 and the PType echoed in byte 2;
                    // data received outside SELECTED gets reason 4.
                    if (h[4] != 0)
                        SendControl(s, SType.RejectReq, h[4], 2, system);        // PType not supported
                    else if (state != Selected)
                        SendControl(s, SType.RejectReq, 0, 4, system);           // entity not selected
                    else
                        Deliver(message);
                    break;
                case SType.SelectReq:
                    lock (stateLock)
                    {
                        if (s != socket)
                            return;
                        wasSelected = state == Selected;
                        Select(s);
                    }
                    // Status 1 answers a Select.req that arrives while already SELECTED; only the
                    // first select reports Connected.
                    SendControl(s, SType.SelectRsp, 0, wasSelected ? 1 : 0, system);
                    if (!wasSelected)
                        Connected();
                    break;
                case SType.SelectRsp:
                    // A Select.rsp is used only if it answers the request waiting under T6; status
                    // byte 3 other than 0 means refused.
                    if (!EndControl(system))
                        break;
                    if (h[3] != 0)
                    {
                        Drop(s, "Select refused, status " + h[3]);
                        break;
                    }
                    lock (stateLock)
                    {
                        if (s != socket)
                            return;
                        Select(s);
                    }
                    Connected();
                    break;
                case SType.DeselectReq:
                    lock (stateLock)
                    {
                        if (s != socket)
                            return;
                        wasSelected = state == Selected;
                        state = NotSelected;
                        Disarm(ref linktest);
                        // Unlike StartSession, T7 is armed here in both modes.
                        Arm(ref t7, OnT7, s, hsms.HSMST7);
                    }
                    SendControl(s, SType.DeselectRsp, 0, 0, system);
                    Log("NOT SELECTED");
                    if (wasSelected)
                        callback.OnDisconnected();
                    break;
                case SType.DeselectRsp:
                case SType.LinktestRsp:
                    // Only ends the matching control request and its T6; the state stays the same.
                    EndControl(system);
                    break;
                case SType.LinktestReq:
                    SendControl(s, SType.LinktestRsp, 0, 0, system);
                    break;
                case SType.RejectReq:
                    Log("Reject.req received, reason " + h[3]);
                    // Drops the session only when the reject refers to the control request still
                    // waiting under T6.
                    if (EndControl(system))
                        Drop(s, "Control request rejected");
                    break;
                case SType.SeparateReq:
                    Drop(s, "Separate.req received");
                    break;
                default:
                    // Unknown STypes are rejected with reason 1 and the SType echoed in byte 2.
                    SendControl(s, SType.RejectReq, h[5], 1, system);            // SType not supported
                    break;
            }
        }

        /// <summary>
        /// Hands a data message to the owner; a reply first stops the T3 of its transaction.
        /// </summary>
        private void Deliver(RawMessage message)
        {
            lock (deliverLock)
            {
                try
                {
                    // An even function is a reply, so its transaction's T3 is stopped: S1F2 has
                    // function 2 and ends the T3 of its transaction.
                    if (message.Header[3] % 2 == 0)
                        lock (t3Lock)
                            if (t3Manager.IsTransactionExist(message.TransactionID))
                                t3Manager.Unregister(message.TransactionID);
                    // The delegate is copied to a local first, so a concurrent unsubscribe cannot
                    // null it between the check and the call.
                    ProcessInStreamDelegate handler = IncomingStreamNotification;
                    if (handler != null)
                        handler(message);
                }
                catch (Exception e)
                {
                    // The exception is only logged, so the read loop continues.
                    Log("Incoming message " + message.TransactionID + " not processed: " + e.Message);
                }
            }
        }

        // Called under stateLock.
        private void Select(Socket s)
        {
            state = Selected;
            Disarm(ref t7);
            // With LinkTest at 0 no link test runs.
            Arm(ref linktest, OnLinktest, s, hsms.LinkTest);
        }

        private void Connected()
        {
            Log("SELECTED");
            callback.OnConnected();
        }

        private bool EndControl(int system)
        {
            lock (stateLock)
            {
                // A system value of 0 never matches, since transaction ids start at 1.
                if (pendingControl == 0 || pendingControl != system)
                    return false;
                pendingControl = 0;
                Disarm(ref t6);
                return true;
            }
        }

        #endregion

        #region Timers

        private void OnLinktest(object session)
        {
            Socket s = (Socket)session;
            int id;
            lock (stateLock)
            {
                // Stops when the session was dropped or left SELECTED; the timer is then not
                // re-armed.
                if (s != socket || state != Selected)
                    return;
                // Re-armed first, so the interval continues even when this round sends nothing.
                Arm(ref linktest, OnLinktest, s, hsms.LinkTest);
                // A control request is already waiting, so this round is skipped and the next
                // interval tries again.
                if (pendingControl != 0)
                    return;
                id = GetNextTransactionID();
                pendingControl = id;
                Arm(ref t6, OnT6, s, hsms.HSMST6);
            }
            SendControl(s, SType.LinktestReq, 0, 0, id);
        }

        private void OnT6(object session)
        {
            lock (stateLock)
            {
                // The session is compared by reference with the current socket.
                if (session != socket)
                    return;
                pendingControl = 0;
            }
            Drop((Socket)session, "T6 timeout");
        }

        private void OnT7(object session)
        {
            lock (stateLock)
                if (session != socket || state == Selected)
                    return;
            Drop((Socket)session, "T7 timeout");
        }

        private void OnT8(object session)
        {
            // No check is needed here, because Drop ignores a socket that is no longer current.
            Drop((Socket)session, "T8 timeout");
        }

        private void SetT8(Socket s, bool run)
        {
            lock (stateLock)
            {
                if (s != socket)
                    return;
                if (run)
                    Arm(ref t8, OnT8, s, hsms.HSMST8);
                else
                    Disarm(ref t8);
            }
        }

        // Called under stateLock.
        private void StopSessionTimers()
        {
            // T5 is left running, so the Reconnect in Drop can still arm it.
            pendingControl = 0;
            Disarm(ref t6);
            Disarm(ref t7);
            Disarm(ref t8);
            Disarm(ref linktest);
        }

        private static void Arm(ref Timer timer, TimerCallback expired, object session, int seconds)
        {
            Disarm(ref timer);
            // One-shot, with no period; for example, HSMST7 = 10 fires once after 10,000 ms, and 0
            // or less leaves the timer null.
            if (seconds > 0)
                timer = new Timer(expired, session, seconds * 1000, Timeout.Infinite);
        }

        private static void Disarm(ref Timer timer)
        {
            // Dispose does not wait for a callback that is already running; the session callbacks
            // re-check the socket.
            if (timer != null)
                timer.Dispose();
            timer = null;
        }

        #endregion

        #region Send and log

        private void SendControl(Socket s, SType type, int byte2, int byte3, int system)
        {
            // Always 14 bytes: length 10, session id 0xFFFF, byte 2, byte 3, PType 0, SType, then
            // the system bytes. Linktest.req with system 7 is 00 00 00 0A FF FF 00 00 00 05 00 00
            // 00 07.
            byte[] frame = { 0, 0, 0, 10, 0xFF, 0xFF, (byte)byte2, (byte)byte3, 0, (byte)type,
                (byte)(system >> 24), (byte)(system >> 16), (byte)(system >> 8), (byte)system };
            Send(s, frame);
        }

        /// <summary>
        /// Writes one frame; a failed write ends the session instead of throwing.
        /// </summary>
        private bool Send(Socket s, byte[] frame)
        {
            try
            {
                // sendLock keeps frames from different threads from interleaving on the socket.
                lock (sendLock)
                {
                    s.Send(frame);
                    LogFrame("Tx", frame);
                }
                return true;
            }
            catch (Exception e)
            {
                // Drop runs after sendLock has been released.
                Drop(s, "Send failed: " + e.Message);
                return false;
            }
        }

        private void Log(string text)
        {
            if (logger != null && logger.Active)
                logger.WriteLine(DateTime.Now.ToString(logger.DateTimeFormat) + " " + text);
        }

        private void LogFrame(string direction, byte[] frame)
        {
            if (logger == null || !logger.Active)
                return;
            StringBuilder hex = new StringBuilder();
            foreach (byte b in frame)
                hex.Append(b.ToString("X2").PadRight(logger.PadRight));
            // frame[9] is the SType byte, so data frames are logged as DataMessage, and an
            // undefined value prints as a number.
            Log(direction + " " + (SType)frame[9] + ": " + hex);
        }

        #endregion
    }
}
