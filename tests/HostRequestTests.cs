using System;
using System.Collections.Concurrent;
using Torrozo.Semi.Application.MessageServices;
using Torrozo.Semi.Application.SecsToHost;
using Torrozo.Semi.Common;
using Torrozo.Semi.Stubs.Host;
using Xunit;

namespace TelmeRio.Tests
{
    /// <summary>
    /// The application builds requests with Services, sends them with Send (decoded reply as a
    /// SecondaryMessageIn event) or SendAndWait (decoded reply returned); the host stand-in answers.
    /// </summary>
    [Collection("Serial")]
    public class HostRequestTests
    {
        /// <summary>
        /// Filled by the SecondaryMessageIn handler. Async takes one event per request with a 10 s
        /// limit, and the malformed-reply test checks that nothing arrives here.
        /// </summary>
        private readonly BlockingCollection<SECsSecondaryInEventArgs> replies = new BlockingCollection<SECsSecondaryInEventArgs>();
        /// <summary>
        /// Holds host-initiated primaries. Connected notices are left out so that a test waiting
        /// for an alarm or event report takes that event and not the connection notice.
        /// </summary>
        private readonly BlockingCollection<SECsPrimaryInEventArgs> primaries = new BlockingCollection<SECsPrimaryInEventArgs>();

        /// <summary>
        /// Creates the fixture, offline unless asked, and attaches both queue handlers before
        /// returning it.
        /// </summary>
        private Gem Start(bool online = false)
        {
            Gem gem = new Gem(online: online);
            gem.Controller.SecondaryMessageIn += (s, e) => replies.Add(e);
            gem.Controller.PrimaryMessageIn += (s, e) => { if (e.EventType != PrimaryEventType.Connected) primaries.Add(e); };
            return gem;
        }

        /// <summary>Registers the host's reply, sends with Send and returns the decoded reply event as "Type: SML".</summary>
        private string Async(Gem gem, SECsMessage request, string reply)
        {
            // The reply must be registered before Send so the host answers this request with the
            // given SML rather than an earlier one.
            gem.Host.SetReply(reply);
            gem.Controller.Send(request);
            SECsSecondaryInEventArgs e;
            // A missing event fails with the request's SML in the message, so the failing call is
            // visible.
            Assert.True(replies.TryTake(out e, 10000), "no reply event for " + HostStandIn.ToSml(request));
            // For example, an empty S1F2 reply gives "AreYouThereReply: S1F2", because an empty
            // list prints no body.
            return e.EventType + ": " + HostStandIn.ToSml(e.Outputs);
        }

        /// <summary>Registers the host's reply and returns the decoded reply of SendAndWait in SML.</summary>
        private static string Sync(Gem gem, SECsMessage request, string reply)
        {
            gem.Host.SetReply(reply);
            // A null result fails the assertion; the malformed-reply test shows SendAndWait
            // returns null when the reply cannot be decoded.
            SECsMessage decoded = gem.Controller.SendAndWait(request, 1);
            Assert.True(decoded != null, "no decoded reply for " + HostStandIn.ToSml(request));
            return HostStandIn.ToSml(decoded);
        }

        /// <summary>
        /// Builds one list item with one child per name, in order. With no names the list is empty.
        /// </summary>
        private static SECsDataItem Names(params string[] names)
        {
            SECsDataItem list = new SECsDataItem();
            foreach (string name in names)
                list.Add(name);
            return list;
        }

        /// <summary>
        /// Each stream 1 request is checked on the path it uses: Async asserts the reply's event
        /// type, and Sync checks only the returned message.
        /// </summary>
        [Fact]
        public void Stream1RequestsGetTheirDecodedReplies()
        {
            using (Gem gem = Start())
            {
                MessageServiceManager services = gem.Controller.Services;
                Assert.Equal("AreYouThereReply: S1F2", Async(gem, services.EquipmentStatus.AreYouThere(), "S1F2 <L>"));
                // Two names are asked for. The host's raw U1 5 comes back quoted as "5", and F4 -1
                // comes back as "NotAvailable".
                Assert.Equal("EquipmentStatusVariablesReply: S1F4 <L <U1 \"5\"> <F4 \"NotAvailable\">>",
                    Async(gem, services.EquipmentStatus.SelectedEquipmentStatus(Names("ControlState", "ChamberPressure")), "S1F4 <L <U1 5> <F4 -1>>"));
                Assert.Equal("EquipmentStatusVariableNamelistReply: S1F12 <L <L <U4 1100> <A \"ChamberPressure\"> <A \"Torr\">>>",
                    Async(gem, services.EquipmentStatus.EquipmentStatusVariableNamelist(Names("ChamberPressure")), "S1F12 <L <L <U4 1100> <A \"ChamberPressure\"> <A \"Torr\">>>"));
                // The host writes <B 0>, and the decoded message prints binary bytes in hex, so
                // the expected text has 0x00.
                Assert.Equal("S1F14 <L <B 0x00> <L <A \"HOST\"> <A \"2.0\">>>",
                    Sync(gem, services.EquipmentStatus.EstablishCommunication("ETCH01", "1.0.0"), "S1F14 <L <B 0> <L <A \"HOST\"> <A \"2.0\">>>"));
                Assert.Equal("RequestOfflineReply: S1F16 <B 0x00>", Async(gem, services.EquipmentStatus.RequestOffline(), "S1F16 <B 0>"));
                Assert.Equal("S1F18 <B 0x02>", Sync(gem, services.EquipmentStatus.RequestOnline(), "S1F18 <B 2>"));
            }
        }

        [Fact]
        public void Stream2RequestsGetTheirDecodedReplies()
        {
            // Stream 2 covers constants, time, remote and host commands, and report setup, mixing
            // Send and SendAndWait.
            using (Gem gem = Start())
            {
                ControlDiagnosticService cd = gem.Controller.Services.ControlDiagnostic;
                Assert.Equal("EquipmentConstantListReply: S2F14 <L <U2 \"10\">>", Async(gem, cd.EquipmentConstantRequest(Names("EstablishCommunicationsTimeout")), "S2F14 <L <U2 10>>"));
                // Names gives a list whose single child is MaxSpoolTransmit. Setting that child's
                // Value to 5 supplies the new value sent with the update.
                SECsDataItem ec = Names("MaxSpoolTransmit");
                ec[0].Value = 5;
                Assert.Equal("NewEquipmentConstantReply: S2F16 <B 0x00>", Async(gem, cd.EquipmentConstantUpdate(ec), "S2F16 <B 0>"));
                Assert.Equal("DateTimeReply: S2F18 <A \"2024061512304500\">", Async(gem, cd.DateTimeRequest(), "S2F18 <A \"2024061512304500\">"));
                Assert.Equal("S2F32 <B 0x00>", Sync(gem, cd.DateTimeSetRequest(new DateTime(2024, 6, 15)), "S2F32 <B 0>"));
                // The U1 acknowledgement stays an unquoted number here, unlike U1 values that
                // decode to text.
                Assert.Equal("RemoteCommandReply: S2F22 <U1 0>", Async(gem, cd.RemoteCommand("Start"), "S2F22 <U1 0>"));
                Assert.Equal("EquipmentConstantNamelistReply: S2F30 <L <L <U4 2001> <A \"EstablishCommunicationsTimeout\"> <U2 1> <U2 120> <U2 10> <A \"s\">>>",
                    Async(gem, cd.EquipmentConstantNamelist(Names("EstablishCommunicationsTimeout")), "S2F30 <L <L <U4 2001> <A \"EstablishCommunicationsTimeout\"> <U2 1> <U2 120> <U2 10> <A \"s\">>>"));
                Assert.Equal("DefineReportsReply: S2F34 <B 0x00>", Async(gem, cd.DefineReports(DefineReportType.DefineReports), "S2F34 <B 0>"));
                Assert.Equal("LinkEventReportsReply: S2F36 <B 0x00>", Async(gem, cd.LinkEventReport(LinkEventReportType.LinkEventReports), "S2F36 <B 0>"));
                Assert.Equal("S2F38 <B 0x00>", Sync(gem, cd.EnableEventReport(Names("ControlStateLocal"), true), "S2F38 <B 0>"));
                // The parameter list comes from the controller for PPSelect. The first two entries
                // are filled by position before the command is sent.
                SECsDataItem parameters = cd.QueryHostCommandParameters("PPSelect");
                parameters[0].Value = "RECIPE1";
                parameters[1].Value = "LOT1";
                // The host reports acknowledge 3 and flags LOTID with code 2, and both bytes are
                // shown decoded in hex.
                Assert.Equal("HostCommandReply: S2F42 <L <B 0x03> <L <L <A \"LOTID\"> <B 0x02>>>>",
                    Async(gem, cd.HostCommand("PPSelect", parameters), "S2F42 <L <B 3> <L <L <A \"LOTID\"> <B 2>>>>"));
            }
        }

        [Fact]
        public void Stream5RequestsGetTheirDecodedRepliesAndAnAlarmReportIsAcknowledged()
        {
            // Online so that the host's S5F1 is accepted and raises an AlarmSet event.
            using (Gem gem = Start(online: true))
            {
                AlarmReportingService alarms = gem.Controller.Services.AlarmReporting;
                Assert.Equal("EnableAlarmReportReply: S5F4 <B 0x00>", Async(gem, alarms.EnableAlarm("DoorOpen", true), "S5F4 <B 0>"));
                // The host's single ALCD byte 0x81 comes back as two items, <A 1> and the category
                // text, so the decoded list has four items per alarm.
                Assert.Equal("ListAlarmsReply: S5F6 <L <L <A 1> <A \"Personal Safety\"> <U4 1> <A \"Chamber door open\">>>",
                    Async(gem, alarms.ListAlarms(), "S5F6 <L <L <B 0x81> <U4 1> <A \"Chamber door open\">>>"));
                Assert.Equal("S5F8 <L <L <A 1> <A \"Personal Safety\"> <U4 1> <A \"Chamber door open\">>>",
                    Sync(gem, alarms.ListEnabledAlarms(), "S5F8 <L <L <B 0x81> <U4 1> <A \"Chamber door open\">>>"));
                Assert.Equal("S5F2 <B 0x00>", HostStandIn.ToSml(gem.Host.Send("S5F1 W <L <B 0x81> <U4 1> <A \"Chamber door open\">>")));
                SECsPrimaryInEventArgs e;
                Assert.True(primaries.TryTake(out e, 10000), "no alarm event");
                Assert.Equal(PrimaryEventType.AlarmSet, e.EventType);
                // In the event's inputs, the alarm id U4 1 is shown as "DoorOpen".
                Assert.Equal("S5F1 <L <A \"Personal Safety\"> <U4 \"DoorOpen\"> <A \"Chamber door open\">>", HostStandIn.ToSml(e.Inputs));
            }
        }

        [Fact]
        public void Stream6EventReportRequestIsDecodedAndAnEventReportIsAcknowledged()
        {
            using (Gem gem = Start(online: true))
            {
                // The same report body serves as the S6F16 reply and as the host's S6F11 primary.
                const string report = "<L <U4 7> <U4 4002> <L <L <U4 100> <L <U1 5> <A \"2024061512304500\">>>>>";
                // Empties the queue so the TryTake below can only get the event raised by the
                // S6F11.
                while (primaries.TryTake(out _)) { }
                // In decoding, CEID 4002 becomes "ControlStateRemote", RPTID 100 becomes
                // "ControlStateReport" and U1 5 becomes "5", while DATAID 7 stays numeric.
                Assert.Equal("EventReportReply: S6F16 <L <U4 7> <U4 \"ControlStateRemote\"> <L <L <U4 \"ControlStateReport\"> <L <U1 \"5\"> <A \"2024061512304500\">>>>>",
                    Async(gem, gem.Controller.Services.DataCollection.EventReportRequest("ControlStateRemote"), "S6F16 " + report));
                Assert.Equal("S6F12 <B 0x00>", HostStandIn.ToSml(gem.Host.Send("S6F11 W " + report)));
                SECsPrimaryInEventArgs e;
                Assert.True(primaries.TryTake(out e, 10000), "no event report event");
                Assert.Equal(PrimaryEventType.EventReport, e.EventType);
                // Decoded items are reached by name, so the report id and the variable value are
                // read from the nested lists by the names RPTID and ControlState.
                Assert.Equal("ControlStateReport", e.Inputs.DataItem["Ln"]["Ln"][0]["RPTID"].Value);
                Assert.Equal("5", e.Inputs.DataItem["Ln"]["Ln"][0]["Ln"]["ControlState"].Value);
            }
        }

        [Fact]
        public void Stream7RequestsGetTheirDecodedReplies()
        {
            using (Gem gem = Start())
            {
                ProcessProgramService pp = gem.Controller.Services.ProcessProgram;
                Assert.Equal("ProcessProgramInquireGrant: S7F2 <B 0x00>", Async(gem, pp.ProcessProgramLoadInquire("PP1", 3), "S7F2 <B 0>"));
                Assert.Equal("ProcessProgramSendReply: S7F4 <B 0x00>", Async(gem, pp.ProcessProgramSend("PP1", new byte[] { 1, 2, 3 }), "S7F4 <B 0>"));
                // The host's bytes 1 2 3 come back as hex in the decoded process program body.
                Assert.Equal("ProcessProgramDataReply: S7F6 <L <A \"PP1\"> <B 0x01 0x02 0x03>>", Async(gem, pp.ProcessProgramRequest("PP1"), "S7F6 <L <A \"PP1\"> <B 1 2 3>>"));
                Assert.Equal("S7F18 <B 0x00>", Sync(gem, pp.DeleteProcessProgram(), "S7F18 <B 0>"));
                Assert.Equal("CurrentEPPDReply: S7F20 <L <A \"PP1\"> <A \"PP2\">>", Async(gem, pp.CurrentEPPDRequest(), "S7F20 <L <A \"PP1\"> <A \"PP2\">>"));
            }
        }

        [Fact]
        public void Stream10TerminalRequestIsAcknowledged()
        {
            using (Gem gem = Start())
            {
                Assert.Equal("TerminalRequestAck: S10F2 <B 0x00>", Async(gem, gem.Controller.Services.TerminalDisplay.TerminalRequest("Door open"), "S10F2 <B 0>"));
                // Fetches the S10F1 the host actually received, with a 5 s limit, to check its W
                // bit, the 0x00 byte and the text.
                SECsMessage sent = gem.Host.WaitFor(10, 1, 5000);
                Assert.Equal("S10F1 W <L <B 0x00> <A \"Door open\">>", HostStandIn.ToSml(sent));
            }
        }

        [Fact]
        public void MalformedReplyIsAnsweredWithS9F7AndFiresNoEvent()
        {
            using (Gem gem = Start())
            {
                // A reply with no body is registered for a request whose reply is expected to
                // carry one.
                gem.Host.SetReply("S1F16");
                gem.Controller.Send(gem.Controller.Services.EquipmentStatus.RequestOffline());
                // Each path has the equipment send S9F7 to the host.
                Assert.NotNull(gem.Host.WaitFor(9, 7, 10000));
                // SendAndWait yields null instead of a message.
                Assert.Null(gem.Controller.SendAndWait(gem.Controller.Services.EquipmentStatus.RequestOffline(), 1));
                Assert.NotNull(gem.Host.WaitFor(9, 7, 10000));
                // A 500 ms window confirms that neither path raised a reply event.
                Assert.False(replies.TryTake(out _, 500));
            }
        }
    }
}
