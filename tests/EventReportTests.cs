/*
 * These tests cover host-defined reports, event links and enables, collection events, alarms and
 * traces against a live controller built by the Gem fixture. Ask sends a primary and returns the
 * reply; Sent waits for a primary from the equipment. Both pass the result through Sml, which
 * turns it into one-line SML and masks the DATAID so report messages compare as fixed strings.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml;
using Torrozo.Semi.Application.Exceptions;
using Torrozo.Semi.Application.SecsToHost;
using Torrozo.Semi.Common;
using Torrozo.Semi.Stubs.Host;
using Xunit;

namespace TelmeRio.Tests
{
    /// <summary>Issue 7: event reports (S2F33/35/37), collection events (S6F11/15/19), alarms (S5F1/3/5/7), trace (S2F23/S6F1).</summary>
    [Collection("Serial")]
    public class EventReportTests
    {
        private static string Ask(Gem gem, string sml)
        {
            return Sml(gem.Host.Send(sml));
        }

        private static string Sent(Gem gem, int stream, int function, int ms = 5000)
        {
            return Sml(gem.Host.WaitFor(stream, function, ms));
        }

        // One-line SML with the DATAID of an event report masked.
        private static string Sml(SECsMessage message)
        {
            // The pattern matches only the start of an S6F11 or S6F16 and replaces the first U4
            // inside the outer list. For example, "S6F11 W <L <U4 17> <U4 4200> ..." becomes
            // "S6F11 W <L <U4 *> <U4 4200> ...".
            return message == null ? null : Regex.Replace(HostStandIn.ToSml(message), @"^(S6F1[16]( W)? <L )<U4 \d+>", "$1<U4 *>");
        }

        [Fact]
        public void HostDefinesAndDeletesReports()
        {
            using (Gem gem = new Gem(online: true))
            {
                // S6F19 returns the report's values in definition order: VID 1002 as U1 5 and 3001
                // as U4 0.
                Assert.Equal("S2F34 <B 0x00>", Ask(gem, "S2F33 W <L <U4 1> <L <L <U4 200> <L <U4 1002> <U4 3001>>>>>"));
                Assert.Equal("S6F20 <L <U1 5> <U4 0>>", Ask(gem, "S6F19 W <U4 200>"));
                // Redefining an existing RPTID gets DRACK 3, and an unknown VID gets DRACK 4.
                Assert.Equal("S2F34 <B 0x03>", Ask(gem, "S2F33 W <L <U4 2> <L <L <U4 200> <L <U4 1002>>>>>"));
                Assert.Equal("S2F34 <B 0x04>", Ask(gem, "S2F33 W <L <U4 3> <L <L <U4 201> <L <U4 9999>>>>>"));
                // An empty VID list deletes report 200, so S6F19 then returns an empty list.
                Assert.Equal("S2F34 <B 0x00>", Ask(gem, "S2F33 W <L <U4 4> <L <L <U4 200> <L>>>>"));
                Assert.Equal("S6F20 <L>", Ask(gem, "S6F19 W <U4 200>"));
                // After deletion the same RPTID can be defined again.
                Assert.Equal("S2F34 <B 0x00>", Ask(gem, "S2F33 W <L <U4 5> <L <L <U4 200> <L <U4 1004>>>>>"));
                Assert.Equal("S6F20 <L <U1 0>>", Ask(gem, "S6F19 W <U4 200>"));
                // An empty report list deletes every report, including RPTID 100 from the model,
                // which can then be redefined.
                Assert.Equal("S2F34 <B 0x00>", Ask(gem, "S2F33 W <L <U4 6> <L>>"));
                Assert.Equal("S6F20 <L>", Ask(gem, "S6F19 W <U4 100>"));
                Assert.Equal("S2F34 <B 0x00>", Ask(gem, "S2F33 W <L <U4 7> <L <L <U4 100> <L <U4 1004>>>>>"));
            }
        }

        [Fact]
        public void HostLinksAndUnlinksReports()
        {
            using (Gem gem = new Gem(online: true))
            {
                // Synchronized because the handler is called from the controller's thread.
                ArrayList events = ArrayList.Synchronized(new ArrayList());
                gem.Controller.PrimaryMessageIn += (s, e) => events.Add(e.EventType);
                Assert.Equal("S2F34 <B 0x00>", Ask(gem, "S2F33 W <L <U4 1> <L <L <U4 200> <L <U4 1002>>>>>"));
                // Unknown CEID 9999 gets LRACK 4, and unknown RPTID 999 gets LRACK 5.
                Assert.Equal("S2F36 <B 0x00>", Ask(gem, "S2F35 W <L <U4 2> <L <L <U4 4200> <L <U4 200> <U4 101>>>>>"));
                Assert.Equal("S2F36 <B 0x04>", Ask(gem, "S2F35 W <L <U4 3> <L <L <U4 9999> <L <U4 200>>>>>"));
                Assert.Equal("S2F36 <B 0x05>", Ask(gem, "S2F35 W <L <U4 4> <L <L <U4 4003> <L <U4 999>>>>>"));
                // S6F15 returns the linked reports in link order, 200 then 101.
                Assert.Equal("S6F16 <L <U4 *> <U4 4200> <L <L <U4 200> <L <U1 5>>> <L <U4 101> <L <U4 0>>>>>", Ask(gem, "S6F15 W <U4 4200>"));
                // An empty report list unlinks every report from CEID 4200.
                Assert.Equal("S2F36 <B 0x00>", Ask(gem, "S2F35 W <L <U4 5> <L <L <U4 4200> <L>>>>"));
                Assert.Equal("S6F16 <L <U4 *> <U4 4200> <L>>", Ask(gem, "S6F15 W <U4 4200>"));
                // WaitUntil allows for the PrimaryMessageIn handler having not run yet when the
                // reply arrives.
                Assert.True(Gem.WaitUntil(() => events.Contains(PrimaryEventType.UnlinkEventReportRequest)));
                Assert.Contains(PrimaryEventType.LinkEventReportRequest, events.ToArray());
            }
        }

        [Fact]
        public void HostAndApplicationEnableEvents()
        {
            using (Gem gem = new Gem(online: true))
            {
                // CEED FALSE with an empty list disables every event, and SV 1014 then lists no
                // CEIDs.
                Assert.Equal("S2F38 <B 0x00>", Ask(gem, "S2F37 W <L <BOOLEAN FALSE> <L>>"));
                Assert.Equal("S1F4 <L <L>>", Ask(gem, "S1F3 W <L <U4 1014>>"));
                Assert.Equal("S2F38 <B 0x00>", Ask(gem, "S2F37 W <L <BOOLEAN TRUE> <L <U4 4200> <U4 4001>>>"));
                // The CEIDs come back in ascending order, not in the order they were sent.
                Assert.Equal("S1F4 <L <L <U4 4001> <U4 4200>>>", Ask(gem, "S1F3 W <L <U4 1014>>"));
                // One unknown CEID gets ERACK 1.
                Assert.Equal("S2F38 <B 0x01>", Ask(gem, "S2F37 W <L <BOOLEAN TRUE> <L <U4 9999>>>"));
                Assert.Equal(new[] { "ControlStateLocal", "PressureChanged" }, gem.Controller.GetAllEnabledEvents().ToArray());
                gem.Controller.ActivateEventReport("PressureChanged", false);
                Assert.Equal("S1F4 <L <L <U4 4001>>>", Ask(gem, "S1F3 W <L <U4 1014>>"));
                // Enabling all events leaves 11 enabled in this model.
                gem.Controller.ActivateEventReport(true);
                Assert.Equal(11, gem.Controller.GetAllEnabledEvents().Count);
            }
        }

        [Fact]
        public void CollectionEventSendsLinkedReportsOnlyWhenEnabled()
        {
            // The edit sets ChamberPressure's value in the model to 1.5 before the controller
            // loads it.
            using (Gem gem = new Gem(doc => Gem.SetValue(doc, "SVID", "ChamberPressure", "1.5"), online: true))
            {
                // A queued S6F12 acknowledges the S6F11 the equipment sends.
                gem.Host.SetReply("S6F12 <B 0>");
                Assert.Equal("S2F34 <B 0x00>", Ask(gem, "S2F33 W <L <U4 1> <L <L <U4 200> <L <U4 1100> <U4 1002>>>>>"));
                Assert.Equal("S2F36 <B 0x00>", Ask(gem, "S2F35 W <L <U4 2> <L <L <U4 4200> <L <U4 200>>>>>"));
                // The event is still disabled, so no S6F11 may arrive within 1 s.
                gem.Controller.SendCollectionEvent("PressureChanged");
                Assert.Null(Sent(gem, 6, 11, 1000));
                gem.Controller.ActivateEventReport("PressureChanged", true);
                gem.Controller.SendCollectionEvent("PressureChanged");
                // Report 200 carries VID 1100 as F4 1.5 and 1002 as U1 5. S6F15 returns the same
                // body, and S6F19 reads the report's current values.
                const string body = "<L <U4 *> <U4 4200> <L <L <U4 200> <L <F4 1.5> <U1 5>>>>>";
                Assert.Equal("S6F11 W " + body, Sent(gem, 6, 11));
                Assert.Equal("S6F16 " + body, Ask(gem, "S6F15 W <U4 4200>"));
                Assert.Equal("S6F20 <L <F4 1.5> <U1 5>>", Ask(gem, "S6F19 W <U4 200>"));
                // An event name absent from the model throws instead of returning empty data.
                Assert.Throws<EventNotDefinedException>(() => gem.Controller.Services.DataCollection.EventReportData("NoSuchEvent"));
            }
        }

        [Fact]
        public void ApplicationSetsAndClearsAlarms()
        {
            using (Gem gem = new Gem(online: true))
            {
                // Both acknowledgements are queued before SetAlarm, because setting an alarm sends
                // an S5F1 and then an S6F11.
                gem.Host.SetReply("S5F2 <B 0>");
                gem.Host.SetReply("S6F12 <B 0>");
                gem.Controller.SetAlarm("DoorOpen");
                // When the alarm is set, ALCD is 0x82, followed by CEID 4101. When it is cleared,
                // ALCD is 0x02, followed by CEID 4102. SV 1012 lists the alarm IDs that are
                // currently set.
                Assert.Equal("S5F1 W <L <B 0x82> <U4 1> <A \"Chamber door open\">>", Sent(gem, 5, 1));
                Assert.Equal("S6F11 W <L <U4 *> <U4 4101> <L <L <U4 102> <L <U4 1>>>>>", Sent(gem, 6, 11));
                Assert.True(gem.Controller.IsAlarmSet("DoorOpen"));
                Assert.Equal(new[] { "DoorOpen" }, gem.Controller.GetAllSetAlarms().ToArray());
                Assert.Equal("S1F4 <L <L <U4 1>>>", Ask(gem, "S1F3 W <L <U4 1012>>"));
                gem.Controller.ClearAlarm("DoorOpen");
                Assert.Equal("S5F1 W <L <B 0x02> <U4 1> <A \"Chamber door open\">>", Sent(gem, 5, 1));
                Assert.Equal("S6F11 W <L <U4 *> <U4 4102> <L <L <U4 102> <L <U4 1>>>>>", Sent(gem, 6, 11));
                Assert.False(gem.Controller.IsAlarmSet("DoorOpen"));
                Assert.Equal("S1F4 <L <L>>", Ask(gem, "S1F3 W <L <U4 1012>>"));
            }
        }

        [Fact]
        public void DisabledOrUnknownAlarmSendsNothing()
        {
            using (Gem gem = new Gem(online: true))
            {
                ArrayList trace = ArrayList.Synchronized(new ArrayList());
                gem.Controller.MessageActivityTrace += (s, e) => trace.Add(e.Severity + " " + e.Message);
                // A disabled alarm sends nothing and is not marked set. An unknown alarm is
                // reported only through MessageActivityTrace.
                gem.Controller.ActivateAlarmReport("DoorOpen", false);
                gem.Controller.SetAlarm("DoorOpen");
                gem.Controller.SetAlarm("NoSuchAlarm");
                Assert.Null(Sent(gem, 5, 1, 1000));
                Assert.False(gem.Controller.IsAlarmSet("DoorOpen"));
                Assert.Contains("Error Alarm: NoSuchAlarm is not defined in the tool model. Alarm notification will not be sent", trace.ToArray());
            }
        }

        [Fact]
        public void HostEnablesAndListsAlarms()
        {
            using (Gem gem = new Gem(online: true))
            {
                const string alarm = "<L <B 0x02> <U4 1> <A \"Chamber door open\">>";
                // ALED 0 for ALID 1 disables it, so SV 1013 and S5F7 both list nothing.
                Assert.Equal("S5F4 <B 0x00>", Ask(gem, "S5F3 W <L <B 0x00> <U4 1>>"));
                Assert.Equal("S1F4 <L <L>>", Ask(gem, "S1F3 W <L <U4 1013>>"));
                Assert.Equal("S5F8 <L>", Ask(gem, "S5F7 W"));
                Assert.Empty(gem.Controller.GetAllEnabledAlarms());
                // ALED 0x80 with an empty ALID enables every alarm.
                Assert.Equal("S5F4 <B 0x00>", Ask(gem, "S5F3 W <L <B 0x80> <U4>>"));
                Assert.Equal("S1F4 <L <L <U4 1>>>", Ask(gem, "S1F3 W <L <U4 1013>>"));
                Assert.Equal("S5F8 <L " + alarm + ">", Ask(gem, "S5F7 W"));
                // An empty ALID, or ALID 1, lists the alarm. Unknown ALID 5 comes back as an empty
                // B, U4 5 and an empty A.
                Assert.Equal("S5F6 <L " + alarm + ">", Ask(gem, "S5F5 W <U4>"));
                Assert.Equal("S5F6 <L " + alarm + ">", Ask(gem, "S5F5 W <U4 1>"));
                Assert.Equal("S5F6 <L " + alarm + " <L <B> <U4 5> <A>>>", Ask(gem, "S5F5 W <U4 1 5>"));
                // ActivateAlarmReport with false disables every alarm; re-enabling one by name
                // shows up in GetAllEnabledAlarms.
                gem.Controller.ActivateAlarmReport(false);
                Assert.Equal("S5F8 <L>", Ask(gem, "S5F7 W"));
                gem.Controller.ActivateAlarmReport("DoorOpen", true);
                Assert.Equal(new[] { "DoorOpen" }, gem.Controller.GetAllEnabledAlarms().ToArray());
            }
        }

        [Fact]
        public void HostTraceSendsSamplesEveryPeriod()
        {
            using (Gem gem = new Gem(doc => Gem.SetValue(doc, "SVID", "ChamberPressure", "1.5"), online: true))
            {
                gem.Host.SetReply("S6F2 <B 0>");
                // A 4-digit DSPER is refused with TIAACK 3, while the 6-digit "000001" is
                // accepted.
                Assert.Equal("S2F24 <B 0x03>", Ask(gem, "S2F23 W <L <U4 7> <A \"0001\"> <U4 3> <U4 2> <L <U4 1002>>>"));
                Assert.Equal("S2F24 <B 0x00>", Ask(gem, "S2F23 W <L <U4 7> <A \"000001\"> <U4 3> <U4 2> <L <U4 1002> <U4 1100>>>"));
                // Three samples in groups of two: SMPLN 2 carries two samples of both SVIDs, SMPLN
                // 3 carries the last one, and then no S6F1 may arrive.
                string first = Sent(gem, 6, 1, 6000), last = Sent(gem, 6, 1, 6000);
                Assert.Matches("^S6F1 W <L <U4 7> <U4 2> <A \"\\d{16}\"> <L <U1 5> <F4 1.5> <U1 5> <F4 1.5>>>$", first);
                Assert.Matches("^S6F1 W <L <U4 7> <U4 3> <A \"\\d{16}\"> <L <U1 5> <F4 1.5>>>$", last);
                Assert.Null(Sent(gem, 6, 1, 1500));
            }
        }

        [Fact]
        public void HostTraceWithAnUnknownSvidIsRefusedAndNotRun()
        {
            using (Gem gem = new Gem(online: true))
            {
                gem.Host.SetReply("S6F2 <B 0>");
                // One unknown SVID refuses the whole trace with TIAACK 4, and no S6F1 follows.
                Assert.Equal("S2F24 <B 0x04>", Ask(gem, "S2F23 W <L <U4 7> <A \"000001\"> <U4 3> <U4 1> <L <U4 1100> <U4 9999>>>"));
                Assert.Null(Sent(gem, 6, 1, 2500));
            }
        }

        [Fact]
        public void ReportVariableUnknownToTheModelSendsNoOtherVariablesValue()
        {
            // The edit adds a ReportVariable with id 9999 to RPTID 100 in the model before it
            // loads.
            Action<XmlDocument> edit = doc =>
            {
                XmlElement variable = doc.CreateElement("ReportVariable");
                variable.SetAttribute("id", "9999");
                variable.SetAttribute("varType", "StatusVariable");
                doc.SelectSingleNode("//RPTIDs/RPTID[@id='100']").AppendChild(variable);
            };
            using (Gem gem = new Gem(edit, online: true))
            {
                gem.Host.SetReply("S6F12 <B 0>");
                gem.Controller.SendCollectionEvent("ControlStateLocal");
                gem.Controller.SendCollectionEvent("EquipmentOffline");
                // The first S6F11 must be for CEID 4003 with an empty report list, so no other
                // variable's value takes the unknown one's place.
                Assert.Equal("S6F11 W <L <U4 *> <U4 4003> <L>>", Sent(gem, 6, 11));
            }
        }
    }
}
