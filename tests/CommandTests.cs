/*
 * Tests a GEMController on the equipment side against HostStandIn acting as host: the host sends
 * SML primaries and each test compares the one-line SML of the replies as plain strings. Handlers
 * hooked to RemoteCommandIn, PrimaryMessageIn and SecondaryMessageIn answer through SendReply with
 * the event's transaction id, so the reply goes back on the host's open transaction. Where no
 * handler answers, the tests check what the controller replies by itself. The Serial collection
 * keeps xUnit from running these tests in parallel with others in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Torrozo.Semi.Application.Exceptions;
using Torrozo.Semi.Application.SecsToHost;
using Torrozo.Semi.Common;
using Torrozo.Semi.Compiler.Common;
using Torrozo.Semi.Stubs.Host;
using Xunit;

namespace TelmeRio.Tests
{
    /// <summary>Issue 8: remote commands, terminal, process programs, raw messages and stream 9.</summary>
    [Collection("Serial")]
    public class CommandTests
    {
        /// <summary>
        /// A null message stays null, so a Send that timed out fails the comparison with null
        /// instead of throwing inside ToSml.
        /// </summary>
        private static string Sml(SECsMessage m) { return m == null ? null : HostStandIn.ToSml(m); }

        // S2F49 PROCESS also takes a list parameter WAFERS.
        private static void AddListParameter(XmlDocument doc)
        {
            XmlElement p = doc.CreateElement("Parameter");
            p.SetAttribute("name", "WAFERS");
            p.SetAttribute("logicalName", "Wafers");
            p.SetAttribute("parameterType", "List");
            // SelectSingleNode gives null when no RemoteCommand/S2F49 element exists, and
            // AppendChild then throws, so the edited document must already define S2F49.
            doc.SelectSingleNode("//RemoteCommand/S2F49").AppendChild(p);
        }

        [Fact]
        public void RemoteCommandsReachTheApplicationWhichAcknowledgesThem()
        {
            using (Gem gem = new Gem(AddListParameter, online: true))
            {
                GEMController c = gem.Controller;
                List<SECsRemoteCommandEventArgs> commands = new List<SECsRemoteCommandEventArgs>();
                List<PrimaryEventType> primaries = new List<PrimaryEventType>();
                c.PrimaryMessageIn += (s, e) => { lock (primaries) primaries.Add(e.EventType); };
                c.RemoteCommandIn += (s, e) =>
                {
                    commands.Add(e);
                    // Each command kind gets its own acknowledge. The 0 comes back as S2F22 <U4
                    // 0>. The 4 with a null parameter list comes back as <B 0x04> followed by an
                    // empty <L>, as the next asserts show.
                    c.SendReply(e.CommandType == RemoteCommandType.S2F21RemoteCommand ? c.Services.ControlDiagnostic.RemoteCommandAcknowledge(0)
                        : e.CommandType == RemoteCommandType.S2F41HostCommand ? c.Services.ControlDiagnostic.HostCommandAcknowledge(e.CommandLogicalName, 4, null)
                        : c.Services.ControlDiagnostic.EnhancedRemoteCommandAcknowledge(e.CommandLogicalName, 4, null), e.TransactionId);
                };
                Assert.Equal("S2F22 <U4 0>", Sml(gem.Host.Send("S2F21 W <A \"START\">")));
                // The wire name START arrives as the logical name Start.
                Assert.Equal("Start", commands[0].CommandLogicalName);

                Assert.Equal("S2F42 <L <B 0x04> <L>>", Sml(gem.Host.Send("S2F41 W <L <A \"PP-SELECT\"> <L <L <A \"PPID\"> <A \"RCP1\">> <L <A \"LOTID\"> <A \"LOT7\">>>>")));
                SECsRemoteCommandEventArgs hc = commands[1];
                Assert.Equal("PP-SELECT/PPSelect", hc.CommandName + "/" + hc.CommandLogicalName);
                // Parameters keep the order they were sent in, and each one carries the wire name,
                // the logical name and the value, e.g. PPID, RecipeName and RCP1.
                Assert.Equal("PPID RecipeName RCP1, LOTID LotId LOT7", string.Join(", ", Enumerable.Range(0, hc.CommandParameters.Count)
                    .Select(i => hc.CommandParameters[i].name + " " + hc.CommandParameters[i].logicalName + " " + hc.CommandParameters[i].value)));

                // The S2F49 body is DATAID 9, OBJSPEC CH1, command PROCESS, then SLOT as a U1 and
                // WAFERS as a list of two U1 items.
                Assert.Equal("S2F50 <L <B 0x04> <L>>", Sml(gem.Host.Send("S2F49 W <L <U4 9> <A \"CH1\"> <A \"PROCESS\"> <L <L <A \"SLOT\"> <U1 3>> <L <A \"WAFERS\"> <L <U1 1> <U1 2>>>>>")));
                SECsRemoteCommandEventArgs er = commands[2];
                Assert.Equal("Process 9 CH1 S2F49EnhancedRemoteCommand", er.CommandLogicalName + " " + er.DataId + " " + er.ObjSpec + " " + er.CommandType);
                Assert.Equal("Slot 3", er.CommandParameters[0].logicalName + " " + er.CommandParameters[0].value);
                // A list parameter delivers its items through valueList, here 1 and 2, rather than
                // through value.
                Assert.Equal("Wafers 1 2", er.CommandParameters[1].logicalName + " " + string.Join(" ", er.CommandParameters[1].valueList.ToArray()));
                // Only one RemoteCommand and one HostCommand primary event were seen, in send
                // order. The S2F49 adds neither type.
                lock (primaries)
                    Assert.Equal(new[] { PrimaryEventType.RemoteCommand, PrimaryEventType.HostCommand }, primaries.Where(p => p == PrimaryEventType.RemoteCommand || p == PrimaryEventType.HostCommand).ToArray());
            }
        }

        [Fact]
        public void UnknownCommandsAndBadParametersAreRefusedWithoutTheApplication()
        {
            using (Gem gem = new Gem(online: true))
            {
                int fired = 0;
                gem.Controller.RemoteCommandIn += (s, e) => fired++;
                // In SEMI E5, code 1 here means the command does not exist.
                Assert.Equal("S2F22 <U4 1>", Sml(gem.Host.Send("S2F21 W <A \"JUMP\">")));
                Assert.Equal("S2F42 <L <B 0x01> <L>>", Sml(gem.Host.Send("S2F41 W <L <A \"JUMP\"> <L>>")));
                Assert.Equal("S2F50 <L <B 0x01> <L>>", Sml(gem.Host.Send("S2F49 W <L <U4 1> <A \"\"> <A \"JUMP\"> <L>>")));
                // HCACK 3 (a parameter is invalid) comes with one CPACK per bad parameter: PPID
                // sent as U1 instead of ASCII gives 3 (illegal format), and the unknown COLOR
                // gives 1 (no such parameter).
                Assert.Equal("S2F42 <L <B 0x03> <L <L <A \"PPID\"> <B 0x03>> <L <A \"COLOR\"> <B 0x01>>>>",
                    Sml(gem.Host.Send("S2F41 W <L <A \"PP-SELECT\"> <L <L <A \"PPID\"> <U1 5>> <L <A \"COLOR\"> <A \"red\">>>>")));
                // SLOT sent as ASCII "3" instead of a number is refused with CPACK 3.
                Assert.Equal("S2F50 <L <B 0x03> <L <L <A \"SLOT\"> <B 0x03>>>>",
                    Sml(gem.Host.Send("S2F49 W <L <U4 1> <A \"\"> <A \"PROCESS\"> <L <L <A \"SLOT\"> <A \"3\">>>>")));
                // None of the refused commands raised RemoteCommandIn.
                Assert.Equal(0, fired);
            }
        }

        [Fact]
        public void TerminalTextIsDisplayedAndTheApplicationCanRequestTheOperator()
        {
            using (Gem gem = new Gem(online: true))
            {
                GEMController c = gem.Controller;
                string shown = null;
                SECsSecondaryInEventArgs ack = null;
                c.PrimaryMessageIn += (s, e) =>
                {
                    if (e.EventType != PrimaryEventType.TerminalDisplay) return;
                    shown = e.Inputs.DataItem[0]["TEXT"].ToString();
                    // The 0 given to TerminalDisplayAcknowledge reaches the host as S10F4 <B
                    // 0x00>.
                    c.SendReply(c.Services.TerminalDisplay.TerminalDisplayAcknowledge(0), e.TransactionID);
                };
                c.SecondaryMessageIn += (s, e) => { if (e.EventType == SecondaryEventType.TerminalRequestAck) ack = e; };
                Assert.Equal("S10F4 <B 0x00>", Sml(gem.Host.Send("S10F3 W <L <B 1> <A \"hello\">>")));
                Assert.Equal("hello", shown);

                // Registered before the send, so the host answers S10F1 with this body rather than
                // an empty S10F2.
                gem.Host.SetReply("S10F2 <B 0>");
                c.Send(c.Services.TerminalDisplay.TerminalRequest(2, "door open"));
                // The terminal id 2 passed to TerminalRequest travels as <B 0x02>.
                Assert.Equal("S10F1 W <L <B 0x02> <A \"door open\">>", Sml(gem.Host.WaitFor(10, 1, 5000)));
                Assert.True(Gem.WaitUntil(() => ack != null), "no TerminalRequestAck");
                // The host's S10F2 reaches the application as a TerminalRequestAck whose Outputs
                // hold that reply.
                Assert.Equal("S10F2 <B 0x00>", Sml(ack.Outputs));

                shown = null;
                // The text is a U1 instead of ASCII. With timeout 0, HostStandIn.Send ends its
                // wait loop at once, because no S10F4 comes back.
                gem.Host.Send("S10F3 W <L <B 1> <U1 5>>", 0);
                // The equipment answers the malformed S10F3 with S9F7 carrying a 10-byte item.
                // That matches the 10-byte message header.
                Assert.Equal(10, ((byte[])gem.Host.WaitFor(9, 7, 5000).DataItem[0].Value).Length);
                // The malformed message never reached the application's handler.
                Assert.Null(shown);
            }
        }

        [Fact]
        public void ProcessProgramsAreLoadedStoredServedListedAndDeleted()
        {
            using (Gem gem = new Gem(online: true))
            {
                GEMController c = gem.Controller;
                string folder = Path.Combine(gem.Dir, "pp");
                Directory.CreateDirectory(folder);
                c.SetProcessProgramPath(folder);
                c.PrimaryMessageIn += (s, e) =>
                {
                    SECsMessage reply = null;
                    if (e.EventType == PrimaryEventType.ProcessProgramLoadInquire)
                        reply = c.Services.ProcessProgram.ProcessProgramLoadGrant(0);
                    else if (e.EventType == PrimaryEventType.ProcessProgramSend)
                    {
                        c.SaveProcessProgramToDisk(e.Inputs.DataItem[0]["PPID"].ToString(), (byte[])e.Inputs.DataItem[0]["PPBODY"].Value);
                        reply = c.Services.ProcessProgram.ProcessProgramAcknowledge(0);
                    }
                    else if (e.EventType == PrimaryEventType.ProcessProgramRequest)
                    {
                        string ppid = e.Inputs.DataItem[0].ToString();
                        reply = c.Services.ProcessProgram.ProcessProgramData(ppid, File.ReadAllBytes(Path.Combine(folder, ppid)));
                    }
                    if (reply != null)
                        c.SendReply(reply, e.TransactionID);
                };
                // This S7F3 comes before any S7F1 grant and is answered 0x01, not with the
                // handler's 0.
                Assert.Equal("S7F4 <B 0x01>", Sml(gem.Host.Send("S7F3 W <L <A \"RCP1\"> <B 1 2 3>>")));
                // After the handler grants the 3-byte load, the same S7F3 is saved under the name
                // RCP1 and acknowledged with 0.
                Assert.Equal("S7F2 <B 0x00>", Sml(gem.Host.Send("S7F1 W <L <A \"RCP1\"> <U4 3>>")));
                Assert.Equal("S7F4 <B 0x00>", Sml(gem.Host.Send("S7F3 W <L <A \"RCP1\"> <B 1 2 3>>")));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "RCP1")));
                // The program body sent as B 1 2 3 comes back as bytes, which ToSml prints in hex.
                Assert.Equal("S7F6 <L <A \"RCP1\"> <B 0x01 0x02 0x03>>", Sml(gem.Host.Send("S7F5 W <A \"RCP1\">")));

                // The save does not create the missing subfolder.
                Assert.Throws<DirectoryNotFoundException>(() => c.SaveProcessProgramToDisk(Path.Combine("missing", "RCP3"), new byte[] { 1 }));
                // The string overload writes the text as the file's content.
                c.SaveProcessProgramToDisk("RCP2", "step 1");
                Assert.Equal("step 1", File.ReadAllText(Path.Combine(folder, "RCP2")));
                SECsDataItem list = gem.Host.Send("S7F19 W").DataItem[0];
                // The order of the listed names is not fixed, so they are sorted before comparing.
                Assert.Equal("RCP1 RCP2", string.Join(" ", Enumerable.Range(0, list.Count).Select(i => list[i].ToString()).OrderBy(n => n)));
                Assert.Equal("S7F18 <B 0x00>", Sml(gem.Host.Send("S7F17 W <L <A \"RCP1\">>")));
                Assert.Equal(new[] { "RCP2" }, Directory.GetFiles(folder).Select(Path.GetFileName));
                // If any name in the list is missing, the reply is 4 and nothing is deleted, not
                // even RCP2, which exists.
                Assert.Equal("S7F18 <B 0x04>", Sml(gem.Host.Send("S7F17 W <L <A \"RCP2\"> <A \"NOPE\">>")));
                Assert.True(File.Exists(Path.Combine(folder, "RCP2")));
                // An empty list deletes every program in the folder.
                Assert.Equal("S7F18 <B 0x00>", Sml(gem.Host.Send("S7F17 W <L>")));
                Assert.Empty(Directory.GetFiles(folder));

                c.SetCurrentSelectedProgram("RCP2");
                // The S1F3 request for 1005 returns the program name just set.
                Assert.Equal("S1F4 <L <A \"RCP2\">>", Sml(gem.Host.Send("S1F3 W <L <U4 1005>>")));
            }
        }

        [Fact]
        public void WithoutAProcessProgramPathSavingThrowsAndTheHostIsDenied()
        {
            using (Gem gem = new Gem(online: true))
            {
                // A folder that does not exist is refused, and the path stays unset, so the saves
                // below throw the same exception.
                Assert.Throws<ProcessProgramPathNotSetException>(() => gem.Controller.SetProcessProgramPath(Path.Combine(gem.Dir, "missing")));
                Assert.Throws<ProcessProgramPathNotSetException>(() => gem.Controller.SaveProcessProgramToDisk("RCP1", new byte[] { 1 }));
                Assert.Throws<ProcessProgramPathNotSetException>(() => gem.Controller.SaveProcessProgramToDisk("RCP1", "x"));
                // Without a path, a delete is refused with 1 and the listing is an empty list.
                Assert.Equal("S7F18 <B 0x01>", Sml(gem.Host.Send("S7F17 W <L>")));
                Assert.Equal("S7F20 <L>", Sml(gem.Host.Send("S7F19 W")));
            }
        }

        [Fact]
        public void WithoutAutoHandlingTheProgramListGoesToTheApplication()
        {
            // With autoHandleS7F19 off, S7F19 raises CurrentEPPDRequest, and the host sees
            // whatever list the handler replies with.
            using (Gem gem = new Gem(doc => ((XmlElement)doc.SelectSingleNode("//ProcessProgram")).SetAttribute("autoHandleS7F19", "false"), online: true))
            {
                GEMController c = gem.Controller;
                c.PrimaryMessageIn += (s, e) =>
                {
                    if (e.EventType == PrimaryEventType.CurrentEPPDRequest)
                        c.SendReply(c.Services.ProcessProgram.CurrentEPPDReply(Body("A")), e.TransactionID);
                };
                Assert.Equal("S7F20 <L <A \"A\">>", Sml(gem.Host.Send("S7F19 W")));
            }
        }

        [Fact]
        public void RawMessagesGoOutAndUnhandledOnesReachTheApplication()
        {
            using (Gem gem = new Gem(online: true))
            {
                GEMController c = gem.Controller;
                List<SECsSecondaryInEventArgs> replies = new List<SECsSecondaryInEventArgs>();
                c.SecondaryMessageIn += (s, e) => { lock (replies) replies.Add(e); };
                c.PrimaryMessageIn += (s, e) =>
                {
                    // A message the controller does not handle arrives as CustomMessageRequest.
                    // Only ones that expect a reply are echoed on function + 1.
                    if (e.EventType == PrimaryEventType.CustomMessageRequest && e.Inputs.NeedReply)
                        c.SendReply(c.Services.CustomMessage.CreateMessage(e.Inputs.Stream, e.Inputs.Function + 1, false, Body("ECHO " + e.Inputs.DataItem[0])), e.TransactionID);
                };
                Assert.Equal("S64F2 <A \"ECHO hi\">", Sml(gem.Host.Send("S64F1 W <A \"hi\">")));

                // Created with needReply false, the message arrives at the host as S64F3 without
                // W.
                c.Send(c.Services.CustomMessage.CreateMessage(64, 3, false, Body("one-way")));
                Assert.Equal("S64F3 <A \"one-way\">", Sml(gem.Host.WaitFor(64, 3, 5000)));

                gem.Host.SetReply("S64F6 <A \"pong\">");
                // The host answers from the reply registered just above, and SendAndWait returns
                // that secondary.
                Assert.Equal("S64F6 <A \"pong\">", Sml(c.SendAndWait(c.Services.CustomMessage.CreateMessage(64, 5, true, Body("ping")), 1)));

                gem.Host.SetReply("S5F2 <B 0>");
                c.Send(c.Services.CustomMessage.CreateMessage(5, 1, true, Body("alarm")));
                Assert.True(Gem.WaitUntil(() => { lock (replies) return replies.Any(r => r.Outputs.Stream == 5); }), "no CustomMessageReply");
                lock (replies)
                    Assert.Equal(SecondaryEventType.CustomMessageReply, replies.First(r => r.Outputs.Stream == 5).EventType);
            }
        }

        [Fact]
        public void Stream9ReportsErrorsToTheHostWithTheHeader()
        {
            using (Gem gem = new Gem(online: true))
            {
                GEMController c = gem.Controller;
                byte[] header = null;
                c.PrimaryMessageIn += (s, e) => { if (e.EventType == PrimaryEventType.CustomMessageRequest) header = e.Inputs.Header; };
                // S64F7 has no W, so Send returns at once. The header is captured from the
                // CustomMessageRequest event instead.
                gem.Host.Send("S64F7", 0);
                Assert.True(Gem.WaitUntil(() => header != null), "no CustomMessageRequest");
                // UnrecognizedStream sends S9F3 and UnrecognizedFunction sends S9F5, each carrying
                // the given header as its binary item.
                c.UnrecognizedStream(header);
                Assert.Equal(header, (byte[])gem.Host.WaitFor(9, 3, 5000).DataItem[0].Value);
                c.UnrecognizedFunction(header);
                Assert.Equal(header, (byte[])gem.Host.WaitFor(9, 5, 5000).DataItem[0].Value);

                gem.Host.Silent = true;
                // With Silent set, the host never answers this primary, so the equipment's reply
                // timer expires and it sends S9F9 with the header of the message it sent. That is
                // why the wait below is longer.
                c.Send(c.Services.CustomMessage.CreateMessage(64, 9, true, Body("no answer")));
                byte[] sent = gem.Host.WaitFor(64, 9, 5000).Header;
                Assert.Equal(sent, (byte[])gem.Host.WaitFor(9, 9, 10000).DataItem[0].Value);
                // Turned off again so the later raw sends are unaffected.
                gem.Host.Silent = false;

                // A U4 item with one of its four bytes, then a message for device 7.
                Assert.Equal(SendRaw(gem, 0, 64, 1, 1, 1, 0xA5, 4, 0), (byte[])gem.Host.WaitFor(9, 7, 5000).DataItem[0].Value);
                // Each SendRaw returns the header it built, so these asserts check that the S9
                // messages echo exactly those ten bytes.
                Assert.Equal(SendRaw(gem, 7, 1, 1), (byte[])gem.Host.WaitFor(9, 1, 5000).DataItem[0].Value);
            }
        }

        /// <summary>Sends one HSMS data message as raw bytes and returns its header.</summary>
        private static byte[] SendRaw(Gem gem, byte deviceId, byte stream, byte function, params byte[] body)
        {
            // The HSMS header holds the session id in bytes 0-1 (device id in the low byte) and
            // the stream in byte 2. With its high W bit clear, 64 means no reply is wanted. Byte 3
            // is the function, bytes 4-5 are 0 for a data message, and bytes 6-9 are the system
            // bytes, here 99.
            byte[] header = { 0, deviceId, stream, function, 0, 0, 0, 0, 0, 99 };
            // The 4-byte length prefix counts header plus body, e.g. 10 + 7 = 17 for the first raw
            // call. Only its lowest byte is set.
            gem.Host.Compiler.SendSECsData(new RawMessage(new byte[] { 0, 0, 0, (byte)(10 + body.Length) }.Concat(header).Concat(body).ToArray()));
            return header;
        }

        private static SECsDataItem Body(string text)
        {
            SECsDataItem body = new SECsDataItem();
            // One ASCII child named TEXT. The host receives it as a single A item, as the SML
            // asserts show.
            body.Add("TEXT", text, SECsFormat.Ascii);
            return body;
        }
    }
}
