// A stand-in for the factory host. The real host is a server that commands the equipment; this
// one connects to the equipment over HSMS (active) with the project's own SECsCompiler in the host
// role, sends SML messages typed one per line, prints what the equipment sends, and answers each
// equipment primary with the reply registered for it on a "reply" line (else a reply with no body).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Torrozo.Semi.Common;
using Torrozo.Semi.Compiler;
using Torrozo.Semi.Compiler.Protocols;

namespace Torrozo.Semi.Stubs.Host
{
    public class HostStandIn : IDisposable
    {
        private SECsCompiler compiler;
        private readonly Hashtable replies = new Hashtable();          // "S6F11" -> reply SML text
        private readonly List<SECsMessage> received = new List<SECsMessage>();
        private readonly ManualResetEvent selected = new ManualResetEvent(false);

        public event Action<SECsMessage> MessageReceived;   // every message the equipment sends
        public event Action<string> Notice;                 // communication changes and errors

        public HostStandIn(string address, int port, short deviceId = 0)
        {
            Settings = new SECsHSMS();
            Settings.IPAddressRemote = address;
            Settings.TCPPortRemote = port;
            Settings.HSMST5 = 2;
            DeviceId = deviceId;
        }

        /// <summary>HSMS settings (seconds); change them before Connect.</summary>
        public SECsHSMS Settings { get; private set; }
        public short DeviceId { get; set; }
        public SECsCompiler Compiler { get { return compiler; } }
        public bool IsConnected { get { return selected.WaitOne(0); } }
        /// <summary>While set, equipment primaries get no reply (the equipment's T3 then expires).</summary>
        public bool Silent { get; set; }

        /// <summary>Starts connecting (retried every T5) and waits until the session is selected.</summary>
        public bool Connect(int timeoutMs = 10000)
        {
            compiler = new SECsCompiler(SECsPortType.HSMS, SECsConnectionMode.Active, Settings, "HOST", false, false, ".");
            compiler.DeviceId = DeviceId;
            compiler.IsEquipment = false;
            compiler.SECsCommNotification += (s, e) =>
            {
                if (e.EventName == "Connected") selected.Set();
                if (e.EventName == "Disconnected" || e.EventName == "PortClosed") selected.Reset();
                Say(e.EventName);
            };
            compiler.SECsErrorNotification += (s, e) => Say("Error: " + e.Message);
            compiler.SECsPrimaryNotification += OnPrimary;
            compiler.SECsSecondaryNotification += (s, e) => Receive(e.Transaction.Secondary, false);
            compiler.Connect();
            return selected.WaitOne(timeoutMs);
        }

        /// <summary>Sends a primary given in SML; with W it waits for the reply and returns it (null on timeout).</summary>
        public SECsMessage Send(string sml, int timeoutMs = -1)
        {
            return Send(Parse(sml), timeoutMs);
        }

        public SECsMessage Send(SECsMessage message, int timeoutMs = -1)
        {
            SECsTransaction transaction = new SECsTransaction();
            transaction.Primary = message;
            transaction.NeedReply = message.NeedReply;
            transaction.Id = compiler.NewTransactionId();
            transaction.DirectionId = message.NeedReply ? 3 : 1;
            compiler.EnqueueTransaction(transaction);
            if (!message.NeedReply)
                return null;
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs < 0 ? Settings.HSMST3 * 1000 + 1000 : timeoutMs);
            while (DateTime.Now < end)
            {
                Thread.Sleep(20);
                SECsMessage reply = compiler.GetReply(transaction.Id);
                if (reply != null)
                    return reply;
            }
            return null;
        }

        /// <summary>Registers the reply for a primary: "S6F12 &lt;B 0&gt;" answers S6F11 (a leading "reply" is allowed).</summary>
        public void SetReply(string sml)
        {
            sml = Regex.Replace(sml.Trim(), @"^reply\s+", "", RegexOptions.IgnoreCase);
            SECsMessage reply = Parse(sml);
            lock (replies)
                replies["S" + reply.Stream + "F" + (reply.Function - 1)] = sml;
        }

        /// <summary>Takes the first received message of that stream and function, waiting up to timeoutMs; null if none.</summary>
        public SECsMessage WaitFor(int stream, int function, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (received)
            {
                while (true)
                {
                    SECsMessage found = received.FirstOrDefault(m => m.Stream == stream && m.Function == function);
                    if (found != null)
                    {
                        received.Remove(found);
                        return found;
                    }
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0)
                        return null;
                    Monitor.Wait(received, left);
                }
            }
        }

        public void Close()
        {
            if (compiler != null)
            {
                compiler.Disconnect();
                compiler.Dispose();
                compiler = null;
            }
            selected.Reset();
        }

        public void Dispose()
        {
            Close();
        }

        private void OnPrimary(object sender, SECsManagerEventArgs e)
        {
            SECsTransaction transaction = e.Transaction;
            Receive(transaction.Primary, transaction.NeedReply);
            if (!transaction.NeedReply || Silent)
                return;
            string sml;
            lock (replies)
                sml = (string)replies[e.EventName];
            transaction.Secondary = sml != null ? Parse(sml)
                : new SECsMessage(false, transaction.Primary.Stream, transaction.Primary.Function + 1);
            transaction.DirectionId = 2;
            compiler.ReplyOutStream(transaction);
        }

        private void Receive(SECsMessage message, bool needReply)
        {
            message.NeedReply = needReply;
            lock (received)
            {
                received.Add(message);
                Monitor.PulseAll(received);
            }
            Action<SECsMessage> handler = MessageReceived;
            if (handler != null)
                handler(message);
        }

        private void Say(string text)
        {
            Action<string> handler = Notice;
            if (handler != null)
                handler(text);
        }

        #region SML

        /// <summary>Parses "S1F3 W &lt;L &lt;U4 1001&gt;&gt;": items L, A, B, BOOLEAN, I1-I8, U1-U8, F4, F8; several values make an array, none an empty item.</summary>
        public static SECsMessage Parse(string sml)
        {
            Match m = Regex.Match(sml.Trim().TrimEnd('.'), @"^S(\d+)F(\d+)(\s+W)?\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success)
                throw new FormatException("Not an SML message: " + sml);
            SECsMessage message = new SECsMessage(m.Groups[3].Success, int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
            string body = m.Groups[4].Value;
            int pos = 0;
            while (SkipSpace(body, ref pos) < body.Length)
                message.DataItem.Add(ParseItem(body, ref pos));
            return message;
        }

        private static int SkipSpace(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
            return pos;
        }

        private static SECsDataItem ParseItem(string s, ref int pos)
        {
            if (SkipSpace(s, ref pos) >= s.Length || s[pos] != '<')
                throw new FormatException("Expected '<' at " + pos + ": " + s);
            int start = ++pos;
            while (pos < s.Length && char.IsLetterOrDigit(s[pos])) pos++;
            SECsDataItem item = new SECsDataItem(FormatOf(s.Substring(start, pos - start)));
            if (SkipSpace(s, ref pos) < s.Length && s[pos] == '[')          // optional [count]
                pos = s.IndexOf(']', pos) + 1;
            if (item.Format == SECsFormat.List)
            {
                while (SkipSpace(s, ref pos) < s.Length && s[pos] != '>')
                    item.Add(ParseItem(s, ref pos));
            }
            else if (item.Format == SECsFormat.Ascii)
            {
                StringBuilder text = new StringBuilder();
                while (SkipSpace(s, ref pos) < s.Length && (s[pos] == '"' || s[pos] == '\''))
                {
                    int close = s.IndexOf(s[pos], pos + 1);
                    text.Append(s, pos + 1, close - pos - 1);
                    pos = close + 1;
                }
                if (text.Length == 0)
                {
                    int close = s.IndexOf('>', pos);
                    text.Append(s.Substring(pos, close - pos).Trim());
                    pos = close;
                }
                item.Value = text.Length > 0 ? text.ToString() : null;
            }
            else
            {
                int close = s.IndexOf('>', pos);
                string[] values = s.Substring(pos, close - pos).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                pos = close;
                SetValues(item, values);
            }
            if (SkipSpace(s, ref pos) >= s.Length || s[pos] != '>')
                throw new FormatException("Expected '>' at " + pos + ": " + s);
            pos++;
            return item;
        }

        private static SECsFormat FormatOf(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "L": return SECsFormat.List;
                case "A": return SECsFormat.Ascii;
                case "B": return SECsFormat.Binary;
                case "BOOL":
                case "BOOLEAN": return SECsFormat.Boolean;
            }
            SECsFormat format;
            if (Regex.IsMatch(name, @"^[IUF]\d$", RegexOptions.IgnoreCase) && Enum.TryParse(name.ToUpperInvariant(), out format))
                return format;
            throw new FormatException("Unknown item type: " + name);
        }

        // The encoder takes arrays of exact types: I1 and I4 int[], U1 and U4 uint[], and so on.
        private static void SetValues(SECsDataItem item, string[] v)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            Array values;
            switch (item.Format)
            {
                case SECsFormat.Binary:
                    item.Value = v.Length == 0 ? null : v.Select(x => x.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                        ? byte.Parse(x.Substring(2), NumberStyles.HexNumber) : byte.Parse(x, c)).ToArray();
                    return;
                case SECsFormat.Boolean: values = v.Select(x => x.ToUpperInvariant() == "T" || x.ToUpperInvariant() == "TRUE" || x == "1").ToArray(); break;
                case SECsFormat.I1: values = v.Select(x => (int)sbyte.Parse(x, c)).ToArray(); break;
                case SECsFormat.I2: values = v.Select(x => short.Parse(x, c)).ToArray(); break;
                case SECsFormat.I4: values = v.Select(x => int.Parse(x, c)).ToArray(); break;
                case SECsFormat.I8: values = v.Select(x => long.Parse(x, c)).ToArray(); break;
                case SECsFormat.U1: values = v.Select(x => (uint)byte.Parse(x, c)).ToArray(); break;
                case SECsFormat.U2: values = v.Select(x => ushort.Parse(x, c)).ToArray(); break;
                case SECsFormat.U4: values = v.Select(x => uint.Parse(x, c)).ToArray(); break;
                case SECsFormat.U8: values = v.Select(x => ulong.Parse(x, c)).ToArray(); break;
                case SECsFormat.F4: values = v.Select(x => float.Parse(x, c)).ToArray(); break;
                default: values = v.Select(x => double.Parse(x, c)).ToArray(); break;
            }
            item.IsArray = values.Length > 1;
            item.Value = values.Length == 0 ? null : values.Length == 1 ? values.GetValue(0) : values;
        }

        /// <summary>Prints a message on one line in the SML that Parse reads.</summary>
        public static string ToSml(SECsMessage message)
        {
            StringBuilder sml = new StringBuilder("S" + message.Stream + "F" + message.Function + (message.NeedReply ? " W" : ""));
            for (int i = 0; i < message.DataItem.Count; i++)
                AppendItem(sml.Append(' '), message.DataItem[i]);
            return sml.ToString();
        }

        private static void AppendItem(StringBuilder sml, SECsDataItem item)
        {
            switch (item.Format)
            {
                case SECsFormat.List: sml.Append("<L"); break;
                case SECsFormat.Ascii: sml.Append("<A"); break;
                case SECsFormat.Char: sml.Append("<C"); break;
                case SECsFormat.Binary: sml.Append("<B"); break;
                case SECsFormat.Boolean: sml.Append("<BOOLEAN"); break;
                default: sml.Append("<" + item.Format); break;
            }
            if (item.Format == SECsFormat.List)
            {
                for (int i = 0; i < item.Count; i++)
                    AppendItem(sml.Append(' '), item[i]);
            }
            else if (item.Value != null && !"*null*".Equals(item.Value))      // the decoder's empty item
            {
                IEnumerable values = item.Value is Array ? (IEnumerable)item.Value : new object[] { item.Value };
                foreach (object value in values)
                {
                    sml.Append(' ');
                    if (value is string) sml.Append('"').Append(value).Append('"');
                    else if (value is byte) sml.Append("0x").Append(((byte)value).ToString("X2"));
                    else if (value is bool) sml.Append((bool)value ? "TRUE" : "FALSE");
                    else sml.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                }
            }
            sml.Append('>');
        }

        #endregion

        /// <summary>Console: HostStandIn address port [deviceId]; one SML message or "reply ..." line per input line.</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: HostStandIn <address> <port> [deviceId]");
                return 1;
            }
            using (HostStandIn host = new HostStandIn(args[0], int.Parse(args[1]), args.Length > 2 ? short.Parse(args[2]) : (short)0))
            {
                host.Notice += text => Console.WriteLine("** " + text);
                host.MessageReceived += m => Console.WriteLine("E->H " + ToSml(m));
                Console.WriteLine("** connecting to " + args[0] + ":" + args[1]);
                host.Connect(Timeout.Infinite);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                        continue;
                    try
                    {
                        if (line.StartsWith("reply", StringComparison.OrdinalIgnoreCase))
                        {
                            host.SetReply(line);
                            continue;
                        }
                        SECsMessage message = Parse(line);
                        Console.WriteLine("H->E " + ToSml(message));
                        SECsMessage reply = host.Send(message);
                        if (message.NeedReply)
                            Console.WriteLine(reply != null ? "E->H " + ToSml(reply) : "** no reply");
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("** " + e.Message);
                    }
                }
            }
            return 0;
        }
    }
}
