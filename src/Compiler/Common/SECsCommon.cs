/*
 * Supplies message parsing and timing pieces for a SECS link. RawMessage splits a received frame
 * into a 4-byte length prefix, a 10-byte header and a body, decoding the big-endian length, the
 * transaction ID and the session type byte. T3Manager keeps one single-shot SECsTimer per
 * transaction ID in a synchronized table; Register starts it, RenewTimer restarts it, Unregister
 * stops it, and on expiry the entry is removed and the ITransaction is told the transaction timed
 * out on T3.
 */
using System;
using System.IO.Ports;
using System.Collections;
using Torrozo.Semi.Common;

namespace Torrozo.Semi.Compiler.Common
{
    public class IEquipment
    {

    }

    public class RawMessage
    {
        private SType sessionType;
        private byte[] lengthByte;
        private byte[] header;
        private byte[] body;
        private int transactionID;
        private long messageLength;
        private bool needSecondaryEvent;
        private byte[] rawBuffer;

        /// <summary>
        /// Keeps the passed array itself and parses it at once; the buffer must be at least 14
        /// bytes, or the body array gets a negative size and the allocation throws
        /// OverflowException.
        /// </summary>
        public RawMessage(byte[] buffer)
        {
            rawBuffer = buffer;
            ParseBuffer();
        }

        public long MessageLength
        {
            get { return messageLength; }
        }

        public int TransactionID
        {
            get { return transactionID; }
        }

        public SType SECsSessionType
        {
            get { return sessionType; }
        }

        public byte[] RawBuffer
        {
            get { return rawBuffer; }
        }

        public byte[] LengthByte
        {
            set { lengthByte = value; }
            get { return lengthByte; }
        }

        public byte[] Header
        {
            set { header = value; }
            get { return header; }
        }

        public byte[] Body
        {
            set { body = value; }
            get { return body; }
        }

        public bool NeedSecondaryEvent
        {
            set { needSecondaryEvent = value; }
            get { return needSecondaryEvent; }
        }

        private void ParseBuffer()
        {
            byte[] theBufferLength = new byte[4];
            byte[] theHeaderBuffer = new byte[10];
            // Body size is whatever follows the 4-byte length and 10-byte header: a 24-byte buffer
            // gives 10 bytes, a 14-byte buffer gives none.
            byte[] theSecsBuffer = new byte[this.rawBuffer.Length - theHeaderBuffer.Length - theBufferLength.Length];
            byte[] theTransIDBuffer = new byte[2];
            byte[] theMsgLengthBuffer = new byte[4];
            Array.Copy(this.rawBuffer, theBufferLength, theBufferLength.Length);
            Array.Copy(this.rawBuffer, theBufferLength.Length, theHeaderBuffer, 0, theHeaderBuffer.Length);

            // A header-only frame skips the copy and leaves Body as a zero-length array.
            if (theSecsBuffer.Length > 0)
            {
                Array.Copy(this.rawBuffer, theHeaderBuffer.Length + theBufferLength.Length, theSecsBuffer, 0, theSecsBuffer.Length);
            }
            
            lengthByte = theBufferLength;
            Array.Copy(lengthByte, 2, theMsgLengthBuffer, 0, 2);
            // The length bytes arrive most significant first; reversing them lets BitConverter on
            // a little-endian host read 00 00 00 0A as 10.
            theMsgLengthBuffer = ReverseByte(lengthByte);
            header = theHeaderBuffer;
            body = theSecsBuffer;

            //set the system address (transactionID)
            Array.Copy(header, 8, theTransIDBuffer, 0, 2);
            // Header bytes 8 and 9 hold the transaction ID high byte first, so 01 02 reverses to
            // 02 01 and decodes as 258.
            theTransIDBuffer = ReverseByte(theTransIDBuffer);

            this.transactionID = BitConverter.ToUInt16(theTransIDBuffer, 0);
            this.messageLength = BitConverter.ToInt32(theMsgLengthBuffer, 0);
            // Header byte 5 is cast straight to SType; a value with no named member still converts
            // without error.
            this.sessionType = (SType)theHeaderBuffer[5];
        }

        /// <summary>
        /// Returns a new reversed array and leaves the input untouched.
        /// </summary>
        private byte[] ReverseByte(byte[] buffer)
        {
            byte[] theRevertByte = new byte[buffer.Length];
            for (int i = 0; i < buffer.Length; i++)
            {
                theRevertByte[i] = buffer[buffer.Length - i - 1];
            }
            return theRevertByte;
        }
    }
    public class SECsParser
    {
        protected byte[] ReverseByte(byte[] buffer)
        {
            byte[] theRevertByte = new byte[buffer.Length];

            for (int i = 0; i < buffer.Length; i++)
            {
                theRevertByte[i] = buffer[buffer.Length - i - 1];
            }

            return theRevertByte;
        }
    }
    /// <summary>
    /// Stores serial settings with defaults of port "1", 9600 baud, 3 retries and timer values 10,
    /// 25, 30 and 45; setters do no checks.
    /// </summary>
    public class SECsRS232
    {
        private string serialPort = "1";
        private int baudRate = 9600;
        private int retry = 3;
        private double t1 = 10;
        private double t2 = 25;
        private double t3 = 30;
        private double t4 = 45;

        public string SerialPort
        {
            get { return serialPort; }
            set { serialPort = value; }
        }

        public int BaudRate
        {
            get { return baudRate; }
            set { baudRate = value; }
        }

        public int Retry
        {
            get { return retry; }
            set { retry = value; }
        }

        public double RS232T1
        {
            get { return t1; }
            set { t1 = value; }
        }

        public double RS232T2
        {
            get { return t2; }
            set { t2 = value; }
        }

        public double RS232T3
        {
            get { return t3; }
            set { t3 = value; }
        }

        public double RS232T4
        {
            get { return t4; }
            set { t4 = value; }
        }
    }

    /// <summary>
    /// Carries the transaction ID so the shared Elapsed handler can tell from sender which entry
    /// expired.
    /// </summary>
    public class SECsTimer : System.Timers.Timer
    {
        private int transactionID = 0;                                      //transaction ID

        public SECsTimer(int transactionID)
        {
            this.transactionID = transactionID;
        }

        public int TransactionID
        {
            set { transactionID = value; }
            get { return transactionID; }
        }
    }

    public class T3Manager
    {
        /// <summary>
        /// Transaction ID to SECsTimer; synchronized because timer callbacks remove entries on
        /// thread-pool threads while callers register and unregister.
        /// </summary>
        private Hashtable timers;
        /// <summary>
        /// Seconds; multiplied by 1000 for Timer.Interval, so 45 becomes 45000 ms.
        /// </summary>
        private int timeoutInterval;
        private ITransaction transaction;

        public T3Manager(ITransaction pTransaction, int timeoutInterval)
        {
            timers = Hashtable.Synchronized(new Hashtable());
            this.timeoutInterval = timeoutInterval;
            transaction = pTransaction;
        }
        public bool IsTransactionExist(int transactionID)
        {
            return timers.ContainsKey(transactionID);
        }

        public IEnumerator GetKeyEnumerator()
        {
            // Enumerates the live key collection, not a snapshot; a change to the table during
            // enumeration makes the enumerator throw.
            return timers.Keys.GetEnumerator();
        }

        public void Clear()
        {
            foreach (SECsTimer secsTimer in timers.Values)
                secsTimer.Dispose();
            timers.Clear();
        }

        public int Count
        {
            get { return timers.Count; }
        }

        /// <summary>
        /// The ID must not already be registered, since Hashtable.Add throws on a duplicate key.
        /// </summary>
        public void Register(int transactionID)
        {
            SECsTimer secsTimer = new SECsTimer(transactionID);
            secsTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerElapsed);
            // Fires once; after expiry the entry is removed, so the same ID can be registered
            // again.
            secsTimer.AutoReset = false;
            secsTimer.Interval = timeoutInterval * 1000;
            secsTimer.Enabled = true;
            secsTimer.Start();
            timers.Add(transactionID, secsTimer);
            SECsTracer.Verbose("Register T3: " + transactionID);
        }
        /// <summary>
        /// Restarts the countdown from the full interval regardless of time already spent; an
        /// unregistered ID makes the lookup return null and the call throw NullReferenceException.
        /// </summary>
        public void RenewTimer(int transactionID)
        {
            SECsTimer secsTimer = (SECsTimer)timers[transactionID];
            secsTimer.Enabled = false;
            secsTimer.Stop();
            secsTimer.Interval = timeoutInterval * 1000;
            secsTimer.Enabled = true;
            secsTimer.Start();
            SECsTracer.Verbose("Renewing T3: " + transactionID);
        }

        /// <summary>
        /// Same precondition as RenewTimer: the ID must be registered.
        /// </summary>
        public void Unregister(int transactionID)
        {
            SECsTimer secsTimer = (SECsTimer)timers[transactionID];
            secsTimer.Enabled = false;
            secsTimer.Stop();
            timers.Remove(transactionID);
            SECsTracer.Verbose("Unregister T3: " + transactionID);
        }

        /// <summary>
        /// Runs on a thread-pool thread; the entry is removed before TimeOut is called, so during
        /// that call IsTransactionExist already reports false for the ID.
        /// </summary>
        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            SECsTimer secsTimer = (SECsTimer)sender;
            secsTimer.Enabled = false;
            secsTimer.Stop();
            timers.Remove(secsTimer.TransactionID);
            transaction.TimeOut(secsTimer.TransactionID, "T3");
        }
    }
}
