using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Torrozo.Semi.Application.SecsToHost;
using Torrozo.Semi.Common;
using Torrozo.Semi.Stubs.Host;
using Xunit;

namespace TelmeRio.Tests
{
    /// <summary>Issue 6: communication and control state, variables, equipment constants, clock, processing state, model persistence.</summary>
    [Collection("Serial")]
    public class ControlTests
    {
        private static string Ask(Gem gem, string sml)
        {
            // A missing reply gives null, so a timeout shows up as a failed string comparison.
            SECsMessage reply = gem.Host.Send(sml);
            return reply == null ? null : HostStandIn.ToSml(reply);
        }

        /// <summary>The next S6F11 the equipment sent for that CEID (others are skipped), or null.</summary>
        private static string Event(Gem gem, int ceid)
        {
            // Each WaitFor waits up to 5 s for the next S6F11. S6F11 messages for other CEIDs are
            // consumed and lost to later calls. The trailing " <L" keeps a DATAID with the same
            // number from matching, because a DATAID is followed by another U4.
            for (SECsMessage m; (m = gem.Host.WaitFor(6, 11, 5000)) != null; )
                if (HostStandIn.ToSml(m).Contains("<U4 " + ceid + "> <L"))
                    return HostStandIn.ToSml(m);
            return null;
        }

        private static void Persistent(XmlDocument doc)
        {
            // Passed as the edit callback so the saved model has persistence turned on before the
            // controller loads it.
            doc.DocumentElement.SetAttribute("persistence", "true");
        }

        [Fact]
        public void EquipmentRetriesS1F13UntilCommAckZeroAndFollowsEnableDisable()
        {
            // With communicate false, the fixture queues no S1F14 reply and does not wait for the
            // communicating state, so this test drives the handshake itself.
            using (Gem gem = new Gem(communicate: false))
            {
                List<CommunicationState> states = new List<CommunicationState>();
                gem.Controller.CommunicationStateChanged += (s, e) => { lock (states) states.Add(gem.Controller.CommunicationState); };
                // COMMACK 1 is a refusal, so the equipment must send S1F13 again. Seeing two S1F13
                // messages shows it retries at the 1 s EstablishCommunicationsTimeout the fixture
                // writes.
                gem.Host.SetReply("S1F14 <L <B 1> <L>>");
                Assert.NotNull(gem.Host.WaitFor(1, 13, 5000));
                Assert.NotNull(gem.Host.WaitFor(1, 13, 5000));
                gem.Host.SetReply("S1F14 <L <B 0> <L>>");
                Assert.True(Gem.WaitUntil(() => gem.Controller.CommunicationState == CommunicationState.EnabledCommunicating));
                // Waiting longer than one retry period checks that the state stays communicating
                // once COMMACK 0 has been accepted.
                Thread.Sleep(1500);
                Assert.Equal(CommunicationState.EnabledCommunicating, gem.Controller.CommunicationState);
                // The handler runs on the controller's thread, so the list is read under the same
                // lock it is written under.
                lock (states)
                    Assert.Contains(CommunicationState.WaitCRA, states);
                // Disabling must also drop the HSMS connection. The 15 s wait after re-enabling
                // allows for the connection and the S1F13 handshake to be established again.
                gem.Controller.SetDisable();
                Assert.True(Gem.WaitUntil(() => gem.Controller.CommunicationState == CommunicationState.Disabled && !gem.Host.IsConnected));
                gem.Controller.SetEnable();
                Assert.True(Gem.WaitUntil(() => gem.Controller.CommunicationState == CommunicationState.EnabledCommunicating, 15000));
            }
        }

        [Fact]
        public void ControlStateFollowsTheApplicationAndTheHost()
        {
            using (Gem gem = new Gem())
            {
                int changes = 0;
                gem.Controller.ControlStateChanged += (s, e) => Interlocked.Increment(ref changes);
                // Each check polls with WaitUntil's default 10 s limit.
                Func<ControlState, bool> reached = state => Gem.WaitUntil(() => gem.Controller.ControlState == state);
                gem.Controller.SetOnline();
                // SetOnline makes the equipment send S1F1 before the state reaches OnlineRemote.
                Assert.NotNull(gem.Host.WaitFor(1, 1, 5000));
                Assert.True(reached(ControlState.OnlineRemote));
                // While online remote, the report for CEID 4002 is expected to carry U1 5. Once
                // local, the ControlState variable reads "4", and after the host takes it offline
                // it reads "3".
                Assert.Contains("<U4 4002> <L <L <U4 100> <L <U1 5>", Event(gem, 4002));
                gem.Controller.SetLocal();
                Assert.True(reached(ControlState.OnlineLocal));
                Assert.NotNull(Event(gem, 4001));
                Assert.Equal("4", gem.Controller.GetAttribute("ControlState", AttributeType.SV));
                gem.Controller.SetRemote();
                Assert.True(reached(ControlState.OnlineRemote));
                // S1F17 while already online gets ONLACK 2. S1F15 returns OFLACK 0 and moves the
                // state to HostOffline. A later S1F17 gets 0 and restores OnlineRemote.
                Assert.Equal("S1F18 <B 0x02>", Ask(gem, "S1F17 W"));
                Assert.Equal("S1F16 <B 0x00>", Ask(gem, "S1F15 W"));
                Assert.True(reached(ControlState.HostOffline));
                Assert.NotNull(Event(gem, 4003));
                Assert.Equal("3", gem.Controller.GetAttribute("ControlState", AttributeType.SV));
                Assert.Equal("S1F18 <B 0x00>", Ask(gem, "S1F17 W"));
                Assert.True(reached(ControlState.OnlineRemote));
                // Offline entered by the equipment reports CEID 4003, just as host offline does.
                gem.Controller.SetOffline();
                Assert.True(reached(ControlState.EquipmentOffline));
                Assert.NotNull(Event(gem, 4003));
                // The count must reach seven, one more than the six states this test waits for.
                Assert.True(Gem.WaitUntil(() => changes >= 7), "ControlStateChanged fired " + changes + " times");
            }
        }

        [Fact]
        public void OfflineAbortsPrimariesAndLocalRefusesRemoteCommands()
        {
            using (Gem gem = new Gem())
            {
                // The fixture was not taken online here, so the controller answers these primaries
                // with function 0.
                Assert.Equal("S1F0", Ask(gem, "S1F3 W <L>"));
                Assert.Equal("S2F0", Ask(gem, "S2F13 W <L>"));
                // Once local, the remote commands S2F21, S2F41 and S2F49 are aborted, while the
                // S2F13 read below still gets a real S2F14.
                gem.Controller.SetLocal();
                Assert.True(Gem.WaitUntil(() => gem.Controller.ControlState == ControlState.OnlineLocal));
                Assert.Equal("S2F0", Ask(gem, "S2F21 W <A \"START\">"));
                Assert.Equal("S2F0", Ask(gem, "S2F41 W <L <A \"PP-SELECT\"> <L>>"));
                Assert.Equal("S2F0", Ask(gem, "S2F49 W <L <U4 1> <A \"\"> <A \"PROCESS\"> <L>>"));
                Assert.StartsWith("S2F14 ", Ask(gem, "S2F13 W <L>"));
                // With processing state Executing and the controller local, an S2F15 is expected
                // to be aborted too.
                gem.Controller.ProcessingState = ProcessingState.Executing;
                Assert.Equal("S2F0", Ask(gem, "S2F15 W <L <L <U4 2005> <U4 5>>>"));
            }
        }

        [Fact]
        public void HostAreYouThereGetsModelAndRevision()
        {
            using (Gem gem = new Gem(online: true))
            {
                PrimaryEventType? fired = null;
                // The handler keeps the event type of the last incoming primary the controller
                // reports.
                gem.Controller.PrimaryMessageIn += (s, e) => fired = e.EventType;
                Assert.Equal("S1F2 <L <A \"ETCH01\"> <A \"1.0.0\">>", Ask(gem, "S1F1 W"));
                Assert.Equal(PrimaryEventType.AreYouThereRequest, fired);
            }
        }

        [Fact]
        public void VariablesAreReadBySvidAndSetByTheApplication()
        {
            using (Gem gem = new Gem(online: true))
            {
                GEMController c = gem.Controller;
                // The unknown SVID 9999 gets an empty U4 in its slot, so reply positions still
                // line up with the request.
                Assert.Equal("S1F4 <L <U1 5> <L <U4 1>> <U4>>", Ask(gem, "S1F3 W <L <U4 1002> <U4 1013> <U4 9999>>"));
                // An empty S1F3 list asks for every status variable; the model used here has 15.
                Assert.Equal(15, gem.Host.Send("S1F3 W <L>").DataItem[0].Count);
                // A list of more than 255 items takes two length bytes, both ways.
                Assert.Equal(300, gem.Host.Send("S1F3 W <L" + string.Concat(System.Linq.Enumerable.Repeat(" <U4 1002>", 300)) + ">").DataItem[0].Count);
                // S1F11 returns the variable's ID, name and units.
                Assert.Equal("S1F12 <L <L <U4 1100> <A \"ChamberPressure\"> <A \"Torr\">>>", Ask(gem, "S1F11 W <L <U4 1100>>"));
                // Changing the value produces CEID 4200 only because PressureChanged is enabled
                // first.
                c.ActivateEventReport("PressureChanged", true);
                c.SetAttribute("ChamberPressure", AttributeType.SV, "2.5");
                Assert.NotNull(Event(gem, 4200));
                Assert.Equal("2.5", c.GetAttribute("ChamberPressure", AttributeType.SV));
                // The string "2.5" set by the application goes out in the variable's F4 format.
                Assert.Equal("S1F4 <L <F4 2.5>>", Ask(gem, "S1F3 W <L <U4 1100>>"));
                c.SetAttribute("AlarmID", AttributeType.DV, "7");
                Assert.Equal("7", c.GetAttribute("AlarmID", AttributeType.DV));
                Assert.Equal("1", c.GetAttribute("TimeFormat", AttributeType.EC));
                SECsDataItem list = new SECsDataItem(SECsFormat.List);
                list.Add("a", "x", SECsFormat.Ascii);
                c.SetListAttribute("AlarmsSet", AttributeType.SV, list);
                // Assert.Same shows the stored list is the very instance passed in, so later edits
                // to that object change the variable.
                Assert.Same(list, c.GetListAttribute("AlarmsSet", AttributeType.SV));
                Assert.Equal("S1F4 <L <L <A \"x\">>>", Ask(gem, "S1F3 W <L <U4 1012>>"));
                // The tool value -1 of ChamberPressure maps to its logical value in a decoded S1F4.
                gem.Host.SetReply("S1F4 <L <F4 -1>>");
                SECsDataItem ask = new SECsDataItem(SECsFormat.List);
                ask.Add("ChamberPressure", "", SECsFormat.U4);
                Assert.Equal("NotAvailable", c.SendAndWait(c.Services.EquipmentStatus.SelectedEquipmentStatus(ask)).DataItem[0][0].Value);
            }
        }

        [Fact]
        public void HostReadsAndSetsEquipmentConstants()
        {
            using (Gem gem = new Gem(Persistent, online: true))
            {
                bool fired = false;
                // The flag is OR-ed so that later primaries of other types cannot clear it.
                gem.Controller.PrimaryMessageIn += (s, e) => fired |= e.EventType == PrimaryEventType.NewEquipmentConstantRequest;
                // Initial values from the model are read back before S2F15 changes them.
                Assert.Equal("S2F14 <L <U1 1> <U4 0>>", Ask(gem, "S2F13 W <L <U4 2002> <U4 2005>>"));
                // S2F30 lists ID, name, minimum, maximum, default and units for each requested
                // constant.
                Assert.Equal("S2F30 <L <L <U4 2001> <A \"EstablishCommunicationsTimeout\"> <U4 1> <U4 120> <U2 1> <A \"s\">>>", Ask(gem, "S2F29 W <L <U4 2001>>"));
                // Both constants in one S2F15 are accepted with EAC 0 and raise
                // NewEquipmentConstantRequest.
                Assert.Equal("S2F16 <B 0x00>", Ask(gem, "S2F15 W <L <L <U4 2005> <U4 50>> <L <U4 2002> <U1 0>>>"));
                Assert.True(fired);
                Assert.Equal("S2F14 <L <U1 0> <U4 50>>", Ask(gem, "S2F13 W <L <U4 2002> <U4 2005>>"));
                // The clock text in S2F18 is 12 characters long, matching the yymmddhhmmss
                // timeFormat found in the saved model.
                Assert.Equal(12, Ask(gem, "S2F17 W").Length - "S2F18 <A \"\">".Length);
                XmlDocument saved = new XmlDocument();
                // The new value reaches the model file only because the Persistent callback turned
                // persistence on.
                saved.Load(gem.ModelPath);
                Assert.Equal("50", saved.SelectSingleNode("//ECID[@logicalName='MaxSpoolCapacity']/@value").Value);
                Assert.Equal("yymmddhhmmss", saved.SelectSingleNode("/Equipment/Clock/@timeFormat").Value);
                gem.Controller.SetAttribute("MaxSpoolTransmit", AttributeType.EC, "9");
                // A change made by the application reports CEID 4005, whose report 101 names the
                // changed ECID 2006.
                Assert.Contains("<U4 4005> <L <L <U4 101> <L <U4 2006>>>>", Event(gem, 4005));
            }
        }

        [Fact]
        public void BadEquipmentConstantsGetTheirEac()
        {
            using (Gem gem = new Gem(online: true))
            {
                // A bad value and a wrong format both get EAC 3, and an unknown ECID gets 1. The
                // S2F13 below shows neither rejected value was stored.
                Assert.Equal("S2F16 <B 0x03>", Ask(gem, "S2F15 W <L <L <U4 2002> <U2 300>>>"));
                Assert.Equal("S2F16 <B 0x03>", Ask(gem, "S2F15 W <L <L <U4 2001> <A \"x\">>>"));
                Assert.Equal("S2F16 <B 0x01>", Ask(gem, "S2F15 W <L <L <U4 9999> <U4 1>>>"));
                Assert.Equal("S2F14 <L <U2 1> <U1 1>>", Ask(gem, "S2F13 W <L <U4 2001> <U4 2002>>"));
            }
        }

        [Fact]
        public void HostReadsAndSetsTheClock()
        {
            using (Gem gem = new Gem(online: true))
            {
                List<SECsClockEventArgs> changes = new List<SECsClockEventArgs>();
                gem.Controller.ClockChanged += (s, e) => changes.Add(e);
                // The helper parses the first 14 digits as yyyyMMddHHmmss and returns seconds from
                // local now. The ±5 s range allows for a slow run.
                Func<string, double> offset = t => (DateTime.ParseExact(t.Substring(0, 14), "yyyyMMddHHmmss", null) - DateTime.Now).TotalSeconds;
                Assert.InRange(offset(gem.Host.Send("S2F17 W").DataItem[0].Value.ToString()), -5, 5);
                Assert.InRange(offset(gem.Controller.GetAttribute("Clock", AttributeType.SV)), -5, 5);
                // Trace: "2024061512304500" sets 2024-06-15 12:30:45 with centiseconds 00. The
                // stub writes this to clock-stub.txt in the fixture folder, which is also the
                // current directory.
                Assert.Equal("S2F32 <B 0x00>", Ask(gem, "S2F31 W <A \"2024061512304500\">"));
                Assert.Equal("2024-06-15 12:30:45.000", File.ReadAllText(Path.Combine(gem.Dir, "clock-stub.txt")).Trim());
                // Exactly one ClockChanged must fire, and it must carry no error.
                Assert.True(changes.Count == 1 && changes[0].ErrorText == null);
            }
        }

        [Fact]
        public void MalformedOrInvalidTimeGetsTiackOne()
        {
            using (Gem gem = new Gem(online: true))
            {
                List<SECsClockEventArgs> changes = new List<SECsClockEventArgs>();
                gem.Controller.ClockChanged += (s, e) => changes.Add(e);
                // A 12-digit time is rejected with TIACK 1 and raises no ClockChanged.
                Assert.Equal("S2F32 <B 0x01>", Ask(gem, "S2F31 W <A \"240615123045\">"));
                Assert.Empty(changes);
                // A 16-digit time with month 13 raises ClockChanged with ErrorText but still gets
                // TIACK 1, and the clock stub is never written.
                Assert.Equal("S2F32 <B 0x01>", Ask(gem, "S2F31 W <A \"2024136512304500\">"));
                Assert.True(changes.Count == 1 && changes[0].ErrorText != null);
                Assert.False(File.Exists(Path.Combine(gem.Dir, "clock-stub.txt")));
            }
        }

        [Fact]
        public void ProcessingStateUpdatesVariablesAndReportsTheChange()
        {
            using (Gem gem = new Gem(online: true))
            {
                bool fired = false;
                gem.Controller.ProcessingStateChanged += (s, e) => fired = true;
                // Moving to Ready updates ProcessState to "3" and PreviousProcessState to "1",
                // then reports CEID 4004.
                gem.Controller.ProcessingState = ProcessingState.Ready;
                Assert.True(fired);
                Assert.Equal("3", gem.Controller.GetAttribute("ProcessState", AttributeType.SV));
                Assert.Equal("1", gem.Controller.GetAttribute("PreviousProcessState", AttributeType.SV));
                Assert.NotNull(Event(gem, 4004));
            }
        }

        [Fact]
        public void ModelPersistsReinitializeReopensAndDisposeEndsConnectionAndTimers()
        {
            GEMController c;
            int port;
            using (Gem gem = new Gem(Persistent))
            {
                c = gem.Controller;
                port = gem.Port;
                c.SetAttribute("PPExecName", AttributeType.SV, "RecipeA");
                // PersistEquipmentModel writes the application-set value into the model file.
                c.PersistEquipmentModel();
                Assert.Contains("value=\"RecipeA\"", File.ReadAllText(gem.ModelPath));
                // ReInitialize leaves the controller disabled and disconnected, so SetEnable is
                // needed before it communicates again.
                c.ReInitialize(Path.Combine(gem.Dir, "log"));
                Assert.True(Gem.WaitUntil(() => c.CommunicationState == CommunicationState.Disabled && !gem.Host.IsConnected));
                c.SetEnable();
                Assert.True(Gem.WaitUntil(() => c.CommunicationState == CommunicationState.EnabledCommunicating, 15000));
            }
            // TcpListener.Start throws if the port is still bound, so getting past it shows
            // Dispose closed the controller's listening socket.
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            listener.Stop();
            Thread.Sleep(200);
            // The Clock variable, read 1.2 s apart after Dispose, must not change.
            string clock = c.GetAttribute("Clock", AttributeType.SV);
            Thread.Sleep(1200);
            Assert.Equal(clock, c.GetAttribute("Clock", AttributeType.SV));
        }
    }
}
