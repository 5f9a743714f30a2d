using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Torrozo.Semi.Application.SecsToHost;
using Torrozo.Semi.Stubs.Host;
using Xunit;

namespace TelmeRio.Tests
{
    /// <summary>
    /// GEMController started from a copy of the shipped tool model on a free port, in a temp
    /// folder that is also the current directory (the spool files are relative), with the host
    /// stand-in connected to it. Edit the model with the callback before the controller loads it.
    /// </summary>
    public sealed class Gem : IDisposable
    {
        public readonly string Dir;
        public readonly string ModelPath;
        public readonly int Port;
        public GEMController Controller;
        public HostStandIn Host;
        private readonly string oldDir;

        public Gem(Action<XmlDocument> edit = null, bool communicate = true, bool online = false, string dir = null)
        {
            // A caller may pass an existing folder instead of a fresh temp one.
            Dir = dir ?? Path.Combine(Path.GetTempPath(), "gem-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            // The current directory is process-wide, so it is saved for Dispose, and test classes
            // using the fixture run in the "Serial" collection.
            oldDir = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Dir;
            Port = FreePort();
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ToolModel.xml"));
            XmlElement hsms = (XmlElement)doc.SelectSingleNode("/Equipment/GemConnection/HSMS");
            hsms.SetAttribute("localPortNumber", Port.ToString());
            // A 3 s T3 and a 1 s establish-communications timeout keep missing replies and S1F13
            // retries quick. The caller's edit runs after these, so it can override them.
            hsms.SetAttribute("T3Timeout", "3");
            SetValue(doc, "ECID", "EstablishCommunicationsTimeout", "1");
            if (edit != null)
                edit(doc);
            ModelPath = Path.Combine(Dir, "ToolModel.xml");
            doc.Save(ModelPath);

            Controller = new GEMController();
            Controller.Initialize(ModelPath, Path.Combine(Dir, "log"));
            Controller.SetRemote();
            // The controller is set remote and enabled before the host connects.
            Controller.SetEnable();
            Host = new HostStandIn("127.0.0.1", Port);
            Host.Settings.HSMST3 = 3;
            // The COMMACK 0 reply is queued before Connect, so the equipment's first S1F13 is
            // accepted.
            if (communicate)
                Host.SetReply("S1F14 <L <B 0> <L>>");
            Assert.True(Host.Connect(), "host stand-in did not select");
            if (communicate)
                Assert.True(WaitUntil(() => Controller.CommunicationState == CommunicationState.EnabledCommunicating), "not communicating");
            if (online)
            {
                // S1F17 takes the controller online; the reply must arrive before the state check.
                Assert.NotNull(Host.Send("S1F17 W"));
                Assert.True(WaitUntil(() => Controller.ControlState == ControlState.OnlineRemote), "not online remote");
            }
        }

        /// <summary>Sets the value attribute of the SVID/ECID/DVID with that logical name.</summary>
        public static void SetValue(XmlDocument doc, string element, string logicalName, string value)
        {
            ((XmlElement)doc.SelectSingleNode("//" + element + "[@logicalName='" + logicalName + "']")).SetAttribute("value", value);
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped so the controller can
            // bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            // The loop polls every 20 ms and returns false at the deadline instead of throwing, so
            // callers wrap it in Assert.True.
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            Host.Dispose();
            Controller.Dispose();
            Environment.CurrentDirectory = oldDir;
        }
    }
}
