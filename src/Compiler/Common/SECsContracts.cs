using System;

namespace Torrozo.Semi.Compiler.Common
{
    /// <summary>
    /// HSMS session types (E37), read from header byte 5.
    /// </summary>
    public enum SType : byte
    {
        DataMessage = 0,
        SelectReq = 1,
        SelectRsp = 2,
        DeselectReq = 3,
        DeselectRsp = 4,
        LinktestReq = 5,
        LinktestRsp = 6,
        RejectReq = 7,
        SeparateReq = 9
    }

    /// <summary>
    /// Receives the expiry of a transaction timer (T3Manager reports "T3").
    /// </summary>
    public interface ITransaction
    {
        void TimeOut(int transactionId, string timerId);
    }

    public delegate void ProcessInStreamDelegate(RawMessage message);

    /// <summary>
    /// Connection state notifications from a server to its owner.
    /// </summary>
    public interface ICommCallback
    {
        void OnConnected();
        void OnDisconnected();
        void OnPortOpen();
        void OnPortClosed();
        void OnDisposed();
    }

    /// <summary>
    /// Incoming messages and reply timeouts from a server to its owner.
    /// </summary>
    public interface IStream
    {
        void ProcessInStream(RawMessage message);
        void ProcessTimeOutError(int transactionId, string timerId);
    }

    /// <summary>
    /// The transport under SECsCompiler.
    /// </summary>
    public interface ISECsServer : IDisposable
    {
        event ProcessInStreamDelegate IncomingStreamNotification;
        T3Manager T3Manager { get; }
        void Initialize(ICommCallback callback);
        void OpenConnection();
        void CloseConnection();
        bool IsConnected();
        void SendSECSData(RawMessage message);
        int GetNextTransactionID();
        void TriggerTransactionTimer(int transactionId);
        void ClearOpenTransaction();
    }

    /// <summary>
    /// A byte given as 8 '0'/'1' characters, most significant bit first ("01000010" is 0x42).
    /// </summary>
    public class Bits
    {
        private int value;

        public Bits(string bits)
        {
            value = Convert.ToInt32(bits, 2);
        }

        public int ToInt()
        {
            return value;
        }
    }
}
