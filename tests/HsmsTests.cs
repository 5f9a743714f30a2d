/*
 * Runs two SECsCompiler instances over HSMS on loopback, a passive equipment side and an active
 * host side that share one free port. The tests check round trips of every data format, T3
 * timeouts, reject-before-select, linktest loss, and separate with reconnect. NewPeer routes each
 * compiler's four notification events into per-peer queues and lets a test answer primaries
 * through OnPrimary. Send builds and enqueues a transaction as the controller does, and Take and
 * Expect pull events with 5 s limits. One test writes raw HSMS frames over its own TcpClient to
 * check the equipment's answers byte by byte.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torrozo.Semi.Common;
using Torrozo.Semi.Compiler;
using Torrozo.Semi.Compiler.Protocols;
using Xunit;

namespace TelmeRio.Tests
{
    /// <summary>
    /// Two SECsCompilers (equipment passive, host active) over HSMS on 127.0.0.1, wired the way
    /// EquipmentController wires its compiler.
    /// </summary>
    [Collection("Serial")]
    public class HsmsTests : IDisposable
    {
        /// <summary>
        /// Picked once per test instance. Both peers use it as local and remote port, so the
        /// passive side listens on it and the active side connects to it.
        /// </summary>
        private readonly int port = FreePort();
        /// <summary>
        /// Every compiler created by NewPeer is listed here so Dispose can release it, including
        /// those from failed tests.
        /// </summary>
        private readonly List<Peer> peers = new List<Peer>();

        public void Dispose()
        {
            foreach (Peer peer in peers)
                peer.C.Dispose();
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the system choose an unused port, which is read back and
            // released before the compilers use it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>
        /// Per-side state: the compiler plus one queue per notification kind, each filled from its
        /// event handler.
        /// </summary>
        private class Peer
        {
            public SECsCompiler C;
            public BlockingCollection<string> Comm = new BlockingCollection<string>();
            public BlockingCollection<SECsManagerEventArgs> Primary = new BlockingCollection<SECsManagerEventArgs>();
            public BlockingCollection<SECsManagerEventArgs> Secondary = new BlockingCollection<SECsManagerEventArgs>();
            public BlockingCollection<SECsErrorEventArgs> Errors = new BlockingCollection<SECsErrorEventArgs>();
            /// <summary>
            /// A no-op by default. NewPeer calls it after the primary is queued, so a test can
            /// reply from inside the notification.
            /// </summary>
            public Action<SECsManagerEventArgs> OnPrimary = e => { };

            /// <summary>
            /// Takes the next communication event in order. An unexpected event name fails here,
            /// just as a missing one does after 5 s.
            /// </summary>
            public void Expect(string eventName)
            {
                string got;
                Assert.True(Comm.TryTake(out got, 5000), "no " + eventName);
                Assert.Equal(eventName, got);
            }
        }

        /// <summary>
        /// The equipment side is passive and the host side is active. The T3 default of 10 applies
        /// unless a test gives a shorter value, and linkTest 0 is the default.
        /// </summary>
        private Peer NewPeer(bool equipment, int t3 = 10, int linkTest = 0)
        {
            SECsHSMS hsms = new SECsHSMS();
            hsms.IPAddressLocal = hsms.IPAddressRemote = "127.0.0.1";
            hsms.TCPPortLocal = hsms.TCPPortRemote = port;
            hsms.HSMST3 = t3;
            hsms.HSMST5 = hsms.HSMST6 = hsms.HSMST8 = 1;
            hsms.HSMST7 = 2;
            hsms.LinkTest = linkTest;
            Peer p = new Peer();
            // Only the role decides the connection mode and name; the remaining arguments are the
            // same for both sides.
            p.C = new SECsCompiler(SECsPortType.HSMS, equipment ? SECsConnectionMode.Passive : SECsConnectionMode.Active, hsms,
                equipment ? "EQ" : "HOST", false, false, Path.GetTempPath());
            p.C.IsEquipment = equipment;
            p.C.SECsCommNotification += (s, e) => p.Comm.Add(e.EventName);
            p.C.SECsPrimaryNotification += (s, e) => { p.Primary.Add(e); p.OnPrimary(e); };
            p.C.SECsSecondaryNotification += (s, e) => p.Secondary.Add(e);
            p.C.SECsErrorNotification += (s, e) => p.Errors.Add(e);
            peers.Add(p);
            return p;
        }

        private void ConnectBoth(Peer eq, Peer host)
        {
            // The passive equipment is connected before the host, and both must then report
            // Connected.
            eq.C.Connect();
            host.C.Connect();
            eq.Expect("Connected");
            host.Expect("Connected");
        }

        // As EquipmentController.CreateTransaction and Send (direction 1) / SendAndWait (direction 3).
        private static SECsTransaction Send(Peer from, int stream, int function, SECsDataItem body, int direction)
        {
            // NeedReply is always set. The body is added only when one is given, so a null body
            // sends an empty primary such as S1F1.
            SECsTransaction t = new SECsTransaction();
            t.NeedReply = true;
            t.Primary.Stream = stream;
            t.Primary.Function = function;
            if (body != null)
                t.Primary.DataItem.Add(body);
            // The id comes from the sending compiler, so tests can match it against GetReply and
            // against error events.
            t.Id = from.C.NewTransactionId();
            t.DirectionId = direction;
            from.C.EnqueueTransaction(t);
            return t;
        }

        private static SECsManagerEventArgs Take(BlockingCollection<SECsManagerEventArgs> queue, string eventName)
        {
            SECsManagerEventArgs e;
            Assert.True(queue.TryTake(out e, 5000), "no " + eventName);
            Assert.Equal(eventName, e.EventName);
            return e;
        }

        /// <summary>
        /// IsArray is set for arrays other than byte[], so a byte array is sent as one binary value
        /// while int[] or float[] are sent as arrays.
        /// </summary>
        private static SECsDataItem Item(SECsFormat format, object value)
        {
            SECsDataItem item = new SECsDataItem(format);
            item.Value = value;
            item.IsArray = value is Array && !(value is byte[]);
            return item;
        }

        // Each entry: format, value sent, value the receiver must decode.
        private static object[][] AllFormats(string text)
        {
            // The decoded value expected for entries sent as null or as an empty array, for
            // example the null Ascii, null Binary, empty ushort[] and null U4 entries.
            const string Null = "*null*";
            // The expected decoded type can differ from the sent one. U1 200 is sent as int and
            // must decode as uint 200u, and the 300-character string needs more than one length
            // byte.
            return new[]
            {
                new object[] { SECsFormat.Ascii, text, text },
                new object[] { SECsFormat.Ascii, new string('x', 300), new string('x', 300) },
                new object[] { SECsFormat.Ascii, null, Null },
                new object[] { SECsFormat.Binary, new byte[] { 0, 1, 255 }, new byte[] { 0, 1, 255 } },
                new object[] { SECsFormat.Binary, (byte)7, (byte)7 },
                new object[] { SECsFormat.Binary, null, Null },
                new object[] { SECsFormat.Boolean, true, true },
                new object[] { SECsFormat.Boolean, false, false },
                new object[] { SECsFormat.Boolean, new[] { true, false, true }, new[] { true, false, true } },
                new object[] { SECsFormat.I1, -5, -5 },
                new object[] { SECsFormat.I1, new[] { -128, 127 }, new[] { -128, 127 } },
                new object[] { SECsFormat.I2, (short)-300, (short)-300 },
                new object[] { SECsFormat.I2, new short[] { short.MinValue, short.MaxValue }, new short[] { short.MinValue, short.MaxValue } },
                new object[] { SECsFormat.I4, -70000, -70000 },
                new object[] { SECsFormat.I4, new[] { int.MinValue, int.MaxValue }, new[] { int.MinValue, int.MaxValue } },
                new object[] { SECsFormat.I8, -5000000000L, -5000000000L },
                new object[] { SECsFormat.I8, new[] { long.MinValue, long.MaxValue }, new[] { long.MinValue, long.MaxValue } },
                new object[] { SECsFormat.U1, 200, 200u },
                new object[] { SECsFormat.U1, new uint[] { 0, 255 }, new uint[] { 0, 255 } },
                new object[] { SECsFormat.U2, (ushort)60000, (ushort)60000 },
                new object[] { SECsFormat.U2, new ushort[] { 0, ushort.MaxValue }, new ushort[] { 0, ushort.MaxValue } },
                new object[] { SECsFormat.U2, new ushort[0], Null },
                new object[] { SECsFormat.U4, 4000000000u, 4000000000u },
                new object[] { SECsFormat.U4, new uint[] { 1, uint.MaxValue }, new uint[] { 1, uint.MaxValue } },
                new object[] { SECsFormat.U4, null, Null },
                new object[] { SECsFormat.U8, ulong.MaxValue, ulong.MaxValue },
                new object[] { SECsFormat.U8, new ulong[] { 0, ulong.MaxValue }, new ulong[] { 0, ulong.MaxValue } },
                new object[] { SECsFormat.F4, 1.5f, 1.5f },
                new object[] { SECsFormat.F4, new[] { -0.25f, 3e38f }, new[] { -0.25f, 3e38f } },
                new object[] { SECsFormat.F8, -2.25, -2.25 },
                new object[] { SECsFormat.F8, new[] { 1e-300, 1e300 }, new[] { 1e-300, 1e300 } },
            };
        }

        // L[n+2] { every item of AllFormats, L[0], L[1] { U4 9 } }
        private static SECsDataItem Body(string text)
        {
            // With 31 format entries, the list holds 33 items: the entries, an empty list and a
            // list holding U4 9.
            SECsDataItem list = new SECsDataItem(SECsFormat.List);
            foreach (object[] entry in AllFormats(text))
                list.Add(Item((SECsFormat)entry[0], entry[1]));
            list.Add(new SECsDataItem(SECsFormat.List));
            SECsDataItem inner = new SECsDataItem(SECsFormat.List);
            inner.Add(Item(SECsFormat.U4, 9u));
            list.Add(inner);
            return list;
        }

        private static void AssertBody(string text, SECsMessage message)
        {
            // The message must hold exactly the one list built by Body.
            Assert.Equal(1, message.DataItem.Count);
            SECsDataItem list = message.DataItem[0];
            object[][] expected = AllFormats(text);
            Assert.Equal(SECsFormat.List, list.Format);
            Assert.Equal(expected.Length + 2, list.Count);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal((SECsFormat)expected[i][0], list[i].Format);
                // The runtime type is compared as well as the value, so a U2 decoded as int
                // instead of ushort fails even when the numbers match.
                Assert.Equal(expected[i][2].GetType(), list[i].Value.GetType());
                Assert.Equal(expected[i][2], list[i].Value);
            }
            Assert.Equal(SECsFormat.List, list[expected.Length].Format);
            Assert.Equal(0, list[expected.Length].Count);
            Assert.Equal(9u, list[expected.Length + 1][0].Value);
        }

        [Fact]
        public void HostAndEquipmentExchangeEveryFormatBothWays()
        {
            Peer eq = NewPeer(true), host = NewPeer(false);
            // Each primary is answered with function plus one. S1F1 gets the Ascii "MDLN", and any
            // other primary gets the full body, so formats are also checked from equipment to
            // host.
            eq.OnPrimary = e =>
            {
                // As the EquipmentController handlers: fill Secondary and reply on the transaction.
                e.Transaction.Secondary = new SECsMessage(false, e.Transaction.Primary.Stream, e.Transaction.Primary.Function + 1);
                if (e.EventName == "S1F1")
                    e.Transaction.Secondary.DataItem.Add(Item(SECsFormat.Ascii, "MDLN"));
                else
                    e.Transaction.Secondary.DataItem.Add(Body("E->H"));
                // The reply is sent on the same transaction, so it carries the primary's id back
                // to the host.
                eq.C.ReplyOutStream(e.Transaction);
            };
            ConnectBoth(eq, host);

            // S1F1 W, reply kept for GetReply (SendAndWait path).
            SECsTransaction s1f1 = Send(host, 1, 1, null, 3);
            Assert.True(Take(eq.Primary, "S1F1").Transaction.NeedReply);
            SECsMessage reply = null;
            for (int i = 0; i < 50 && reply == null; i++)
            {
                Thread.Sleep(100);
                reply = host.C.GetReply(s1f1.Id);
            }
            Assert.NotNull(reply);
            Assert.Equal(2, reply.Function);
            Assert.Equal("MDLN", reply.DataItem[0].Value);

            // A primary holding every format; the reply comes back through SECsSecondaryNotification.
            // With MultipleOpen false it is sent only if the S1F2 stopped its T3.
            Send(host, 64, 1, Body("H->E"), 1);
            AssertBody("H->E", Take(eq.Primary, "S64F1").Transaction.Primary);
            AssertBody("E->H", Take(host.Secondary, "S64F2").Transaction.Secondary);
            // Both sides must have raised no error during either exchange.
            Assert.Equal(0, host.Errors.Count + eq.Errors.Count);
        }

        [Fact]
        public void UnansweredPrimaryTimesOutAfterT3UnlessCleared()
        {
            // The host gets T3 1, and the equipment has no OnPrimary reply, so neither S1F1 is
            // ever answered.
            Peer eq = NewPeer(true), host = NewPeer(false, 1);
            ConnectBoth(eq, host);

            SECsTransaction cleared = Send(host, 1, 1, null, 1);
            Take(eq.Primary, "S1F1");
            // Clearing after the first primary is delivered must stop its T3, so only the second
            // transaction may time out.
            host.C.ClearOpenTransaction();
            SECsTransaction unanswered = Send(host, 1, 1, null, 1);
            Take(eq.Primary, "S1F1");

            SECsErrorEventArgs error;
            // One TransactionTimeOut must arrive within 3 s, carrying the unanswered transaction's
            // id and the raw header.
            Assert.True(host.Errors.TryTake(out error, 3000));
            Assert.Equal("TransactionTimeOut", error.Source);
            Assert.Equal(unanswered.Id, error.TransactionId);
            Assert.NotNull(error.RawHeader);
            // Another second with no error shows that the cleared transaction did not time out
            // later.
            Assert.False(host.Errors.TryTake(out error, 1000), "cleared transaction " + cleared.Id + " timed out");
        }

        /// <summary>
        /// Loops because a socket read may return fewer bytes than asked. A zero-byte read means
        /// the peer closed, and the method returns null.
        /// </summary>
        private static byte[] Read(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int done = 0; done < count; )
            {
                int n = stream.Read(buffer, done, count - done);
                if (n == 0)
                    return null;
                done += n;
            }
            return buffer;
        }

        /// <summary>
        /// Builds a 14-byte HSMS control frame: a length of 10, session 0xFFFF, the SType in byte 9
        /// and the system number in the last byte.
        /// </summary>
        private static byte[] Control(int sType, int system)
        {
            return new byte[] { 0, 0, 0, 10, 0xFF, 0xFF, 0, 0, 0, (byte)sType, 0, 0, 0, (byte)system };
        }

        [Fact]
        public void EquipmentRejectsDataBeforeSelectAndDropsAPeerThatStopsAnsweringLinktests()
        {
            // Only the equipment runs here, with linktests enabled, and the test plays the host
            // over a raw socket.
            Peer eq = NewPeer(true, linkTest: 1);
            eq.C.Connect();
            using (TcpClient raw = new TcpClient("127.0.0.1", port))
            {
                NetworkStream stream = raw.GetStream();
                stream.ReadTimeout = 5000;

                // Header byte 6 is 0x81, the W bit with stream 1, and the system bytes end in 7.
                stream.Write(new byte[] { 0, 0, 0, 10, 0, 0, 0x81, 1, 0, 0, 0, 0, 0, 7 }, 0, 14);    // S1F1 W, not selected
                byte[] reject = Read(stream, 14);
                // The answer must have SType 7 and reason byte 4, and it must echo the system
                // bytes 0 0 0 7.
                Assert.Equal(new byte[] { 7, 4, 0, 0, 0, 7 }, new[] { reject[9], reject[7], reject[10], reject[11], reject[12], reject[13] });

                stream.Write(Control(1, 8), 0, 14);
                byte[] select = Read(stream, 14);
                // Answering the frame with SType 1 and system 8, the equipment returns SType 2
                // with status 0 and echoes 8, after which it reports Connected.
                Assert.Equal(new byte[] { 2, 0, 8 }, new[] { select[9], select[7], select[13] });
                eq.Expect("Connected");

                Assert.Equal(5, Read(stream, 14)[9]);       // Linktest.req, left unanswered
                eq.Expect("Disconnected");                  // after T6
                // A null read means the equipment closed the socket.
                Assert.Null(Read(stream, 1));
            }
            // No primary reached the equipment application, so the S1F1 sent before select was not
            // delivered.
            Assert.Empty(eq.Primary);
        }

        [Fact]
        public void SeparateEndsTheSessionAndTheActiveSideReconnects()
        {
            Peer eq = NewPeer(true), host = NewPeer(false);
            // Every primary gets an S1F2, so the exchange after reconnecting can complete.
            eq.OnPrimary = e =>
            {
                e.Transaction.Secondary = new SECsMessage(false, 1, 2);
                eq.C.ReplyOutStream(e.Transaction);
            };
            ConnectBoth(eq, host);

            eq.C.Disconnect();                              // Separate.req
            eq.Expect("Disconnected");
            // The equipment reports Disconnected before PortClosed, and the host sees
            // Disconnected.
            eq.Expect("PortClosed");
            host.Expect("Disconnected");
            // A second Disconnect after the session has ended must raise no further event.
            eq.C.Disconnect();
            Assert.Empty(eq.Comm);

            eq.C.Connect();                                 // the same port again, at once
            eq.Expect("Connected");
            // The host is not asked to connect again; its Connected comes from the active side
            // reconnecting by itself.
            host.Expect("Connected");
            Send(host, 1, 1, null, 1);
            Take(host.Secondary, "S1F2");
            Assert.Equal(0, host.Errors.Count + eq.Errors.Count);
        }
    }
}
