/*
 * Holds per-receive state for a socket read: the socket, the parsed message, two byte arrays sized
 * to the expected length, and counters for bytes received and message size.
 */
using System;
using System.Net.Sockets;
using Torrozo.Semi.Common;
using Torrozo.Semi.Compiler.Common;

namespace Torrozo.Semi.Compiler.Protocols
{
    internal class CSocketPacket
    {
        public System.Net.Sockets.Socket thisSocket;        

        public RawMessage Message;

        public byte[] DataBuffer;
        public byte[] ReceivedBuffers;

        public int bytesReceived = 0;
        public int messageSize = 0;

        public CSocketPacket(long messageLength)
        {
            DataBuffer = new Byte[messageLength];
            ReceivedBuffers = new Byte[messageLength];
        }
    }
}
