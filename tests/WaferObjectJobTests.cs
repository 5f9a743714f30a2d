using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Torrozo.Semi.Application.Exceptions;
using Torrozo.Semi.Application.MessageServices;
using Torrozo.Semi.Application.Objects.ObjectService;
using Torrozo.Semi.Application.Objects.ProcessManagement;
using Torrozo.Semi.Application.SecsToHost;
using Torrozo.Semi.Common;
using Torrozo.Semi.Stubs.Host;
using Xunit;

namespace TelmeRio.Tests
{
    [Collection("Serial")]
    public class WaferObjectJobTests
    {
        /// <summary>
        /// Call this before sending the request: a reply raised before the handler is attached is
        /// never recorded.
        /// </summary>
        private static List<SECsSecondaryInEventArgs> Replies(Gem gem)
        {
            List<SECsSecondaryInEventArgs> replies = new List<SECsSecondaryInEventArgs>();
            gem.Controller.SecondaryMessageIn += (s, e) => { lock (replies) replies.Add(e); };
            return replies;
        }

        private static SECsSecondaryInEventArgs WaitReply(List<SECsSecondaryInEventArgs> replies, SecondaryEventType type)
        {
            SECsSecondaryInEventArgs found = null;
            // found is set inside the predicate, so the matching event is kept once WaitUntil sees
            // it; if the wait ends without a match, found stays null and the assert lists the
            // event types that did arrive.
            Gem.WaitUntil(() => { lock (replies) return (found = replies.FirstOrDefault(e => e.EventType == type)) != null; });
            Assert.True(found != null, "no " + type + " among " + string.Join(",", replies.Select(e => e.EventType)));
            return found;
        }

        private static string Sent(Gem gem, int stream, int function)
        {
            // Waits up to 10000 for the equipment to send SxFy and fails, naming the stream and
            // function, if nothing came.
            SECsMessage message = gem.Host.WaitFor(stream, function, 10000);
            Assert.True(message != null, "equipment sent no S" + stream + "F" + function);
            return HostStandIn.ToSml(message);
        }

        private static string SentWithDataId(Gem gem, int stream, int function)
        {
            // The data id in the first U4 changes from run to run, so it is replaced by the
            // literal id: "S14F19 W <L <U4 42> ..." becomes "S14F19 W <L <U4 id> ...". Only a
            // message that starts with the wait bit and a list matches.
            return Regex.Replace(Sent(gem, stream, function), @"^(\S+ W <L) <U4 \d+>", "$1 <U4 id>");
        }

        // The host's S12F4 for map W1: 2 rows by 3 columns, bin codes in U1.
        private const string Setup = "S12F4 <L <A \"W1\"> <B 2> <U2 0> <B 2> <U1 0> <L> <A \"um\"> <U4 10> <U4 10> <U4 2> <U4 3> <U1 6> <U1> <U1 0> <U8 6>>";

        [Fact]
        public void WaferMapDownloadDeliversTheHostsMapRows()
        {
            using (Gem gem = new Gem())
            {
                List<SECsSecondaryInEventArgs> replies = Replies(gem);
                // Two replies are set: the setup answer to S12F3 and the map data for S12F15, in
                // the order the equipment asks for them.
                gem.Host.SetReply(Setup);
                gem.Host.SetReply("S12F16 <L <A \"W1\"> <B 2> <I2 0 0> <U1 1 2 3 4 5 6>>");
                // The map starts empty; its size of 2 rows comes from the host's setup reply, as
                // the ROWCT check shows.
                WaferMappingService.S12WaferMap map = gem.Controller.Services.WaferMapping.CreateS12WaferMap("W1", 0, 0);
                Assert.True(gem.Controller.WaferMapDownloadRequest(map));
                Assert.Equal("S12F3 W <L <A \"W1\"> <B 0x02> <B 0x01> <U2 0> <U2> <B 0x02> <B 0x00> <U1> <U1 0>>", Sent(gem, 12, 3));
                Assert.Equal("S12F15 W <L <A \"W1\"> <B 0x02>>", Sent(gem, 12, 15));
                WaferMappingService.S12WaferMap got = (WaferMappingService.S12WaferMap)WaitReply(replies, SecondaryEventType.MapDataType2Download).Outputs.DataItem.Value;
                Assert.Equal(2, got.ROWCT);
                // The six U1 bins fill the map row by row: row 0 is 1 2 3 and row 1 is 4 5 6, so
                // columns 0 to 2 of row 1 read 4, 5, 6.
                Assert.Equal(new[] { "4", "5", "6" }, Enumerable.Range(0, 3).Select(c => got.ReadMap(1, c)));
            }
        }

        [Fact]
        public void WaferMapDownloadWithBinsNeitherU1NorAsciiIsRejectedOnce()
        {
            using (Gem gem = new Gem())
            {
                List<SECsSecondaryInEventArgs> replies = Replies(gem);
                gem.Host.SetReply(Setup);
                // The same data with U2 bins, a format that the download does not accept.
                gem.Host.SetReply("S12F16 <L <A \"W1\"> <B 2> <I2 0 0> <U2 1 2 3 4 5 6>>");
                gem.Controller.WaferMapDownloadRequest(gem.Controller.Services.WaferMapping.CreateS12WaferMap("W1", 0, 0));
                // The equipment reports the refusal to the host with an S9F7.
                Assert.NotNull(gem.Host.WaitFor(9, 7, 10000));
                // The pause gives a second delivery time to show up, so the count below checks
                // that the rejected map is reported exactly once.
                System.Threading.Thread.Sleep(500);
                lock (replies)
                    Assert.Equal(1, replies.Count(e => e.EventType == SecondaryEventType.MapDataType2Download));
            }
        }

        [Fact]
        public void WaferMapDownloadStopsOnAnUnknownOrInconsistentSetupReply()
        {
            using (Gem gem = new Gem())
            {
                List<SECsSecondaryInEventArgs> replies = Replies(gem);
                // Three unusable setup answers: an empty list, a setup for map W9 when W1 was
                // asked for, and the row count sent as U2 instead of U4.
                string[] setups = { "S12F4 <L>", Setup.Replace("W1", "W9"), Setup.Replace("<U4 2>", "<U2 2>") };
                for (int i = 0; i < setups.Length; i++)
                {
                    gem.Host.SetReply(setups[i]);
                    gem.Controller.WaferMapDownloadRequest(gem.Controller.Services.WaferMapping.CreateS12WaferMap("W1", 0, 0));
                    // The loop index counts the setup replies already seen, so each pass waits for
                    // that count to reach i + 1 before setting the next answer.
                    Assert.True(Gem.WaitUntil(() => { lock (replies) return replies.Count(e => e.EventType == SecondaryEventType.MapSetupDataReply) == i + 1; }), setups[i]);
                }
                // No setup was usable, so no S12F15 map request may follow within 500.
                Assert.Null(gem.Host.WaitFor(12, 15, 500));
            }
        }

        private static WaferMappingService.S12WaferMap Map(Gem gem)
        {
            // The upload tests use this map, which holds two bins, 1 and 7, in row 0; they later
            // appear in S12F9 as U1 1 7.
            WaferMappingService.S12WaferMap map = gem.Controller.Services.WaferMapping.CreateS12WaferMap("W2", 1, 2);
            map.WriteMap(0, 0, "1");
            map.WriteMap(0, 1, "7");
            return map;
        }

        [Fact]
        public void WaferMapUploadSendsSetupInquireAndData()
        {
            using (Gem gem = new Gem())
            {
                List<SECsSecondaryInEventArgs> replies = Replies(gem);
                gem.Host.SetReply("S12F2 <B 0>");
                gem.Host.SetReply("S12F6 <B 0>");
                gem.Host.SetReply("S12F10 <B 0>");
                // The three host answers set above accept setup, transmit grant and data in turn,
                // so the upload runs through all three exchanges.
                gem.Controller.WaferMapUpload(Map(gem));
                Assert.StartsWith("S12F1 W <L <A \"W2\"> <B 0x02> <U2 0> <U2> <B 0x02> <U1 0> <L>", Sent(gem, 12, 1));
                Assert.Equal("S12F5 W <L <A \"W2\"> <B 0x02> <B 0x01> <U8 2>>", Sent(gem, 12, 5));
                // Type 2 map data goes out as a starting point, here I2 0 0, followed by the bins.
                Assert.Equal("S12F9 W <L <A \"W2\"> <B 0x02> <I2 0 0> <U1 1 7>>", Sent(gem, 12, 9));
                Assert.Equal("S12F10 <B 0x00>", HostStandIn.ToSml(WaitReply(replies, SecondaryEventType.MapDataType2Ack).Outputs));
            }
        }

        [Fact]
        public void WaferMapDataWithBinsNeitherU1NorAsciiIsRefusedNotSentEmpty()
        {
            // The document callback sets nulbc_binlt_bcequ to U2 in the model before start-up, so
            // MapDataSendType2 throws a WaferMappingException instead of sending an empty bin
            // list.
            using (Gem gem = new Gem(doc => ((System.Xml.XmlElement)doc.SelectSingleNode("//SecsItemFormats")).SetAttribute("nulbc_binlt_bcequ", "U2")))
                Assert.Throws<WaferMappingException>(() => gem.Controller.Services.WaferMapping.MapDataSendType2(Map(gem)));
        }

        [Fact]
        public void WaferMapUploadStopsWhereTheHostRefuses()
        {
            using (Gem gem = new Gem())
            {
                List<SECsSecondaryInEventArgs> replies = Replies(gem);
                // A nonzero S12F2 acknowledgement ends the upload after setup; the test waits for
                // MapSetupDataAck before the next attempt so that the two runs do not overlap.
                gem.Host.SetReply("S12F2 <B 1>");
                gem.Controller.WaferMapUpload(Map(gem));
                WaitReply(replies, SecondaryEventType.MapSetupDataAck);
                gem.Host.SetReply("S12F2 <B 0>");
                // In the second run, setup is accepted but the grant is refused with 2, so exactly
                // one S12F5 is sent and no S12F9 may follow.
                gem.Host.SetReply("S12F6 <B 2>");
                gem.Controller.WaferMapUpload(Map(gem));
                WaitReply(replies, SecondaryEventType.MapTransmitGrant);
                Assert.NotNull(gem.Host.WaitFor(12, 5, 1000));
                Assert.Null(gem.Host.WaitFor(12, 5, 500));
                Assert.Null(gem.Host.WaitFor(12, 9, 500));
            }
        }

        [Fact]
        public void ObjectServicesAnswerTheHostAndDecodeItsReplies()
        {
            using (Gem gem = new Gem(online: true))
            {
                List<SECsSecondaryInEventArgs> replies = Replies(gem);
                GAR asked = null;
                // Answers the host's S14F1 in the handler: the first requested object and
                // attribute are echoed with the ASCII value 25 and ObjAck 0. The reply goes under
                // the request's TransactionID so that the host's waiting Send receives it.
                gem.Controller.PrimaryMessageIn += (s, e) =>
                {
                    if (e.EventType != PrimaryEventType.GetAttributeRequest) return;
                    asked = (GAR)e.Inputs.DataItem.Value;
                    GAD gad = new GAD();
                    gad.Objects.Add(asked.Objects[0], new OSAttributeCollection()).Attributes.Add(asked.Attributes[0], "25", SECsFormat.Ascii);
                    gad.Acknowledgement.ObjAck = "0";
                    gem.Controller.SendReply(gem.Controller.Services.ObjectService.GetAttributeData(gad), e.TransactionID);
                };
                // The request carries a qualifier list, Slots with two U1 values, which is decoded
                // into ObjectQualifiers but not echoed in the reply.
                Assert.Equal("S14F2 <L <L <L <A \"C1\"> <L <L <A \"Capacity\"> <A \"25\">>>>> <L <U1 0> <L>>>",
                    HostStandIn.ToSml(gem.Host.Send("S14F1 W <L <A \"OBJ\"> <A \"Carrier\"> <L <A \"C1\">> <L <L <A \"Slots\"> <U1 25> <U1 0>>> <L <A \"Capacity\">>>")));
                Assert.Equal("Carrier", asked.ObjType);
                Assert.Equal("Slots", asked.ObjectQualifiers[0].Id);

                GenericObjectService os = gem.Controller.Services.ObjectService;
                GAR gar = new GAR("OBJ", "Carrier");
                gar.Objects.Add("C1");
                gar.Attributes.Add("Capacity");
                // From here on the equipment is the requester: each host reply is set before Send,
                // and the decoded result is read from the matching reply event.
                gem.Host.SetReply("S14F2 <L <L <L <A \"C1\"> <L <L <A \"Capacity\"> <U1 25>>>>> <L <U1 0> <L>>>");
                gem.Controller.Send(os.GetAttributeRequest(gar));
                // No qualifiers were added to gar, so the fourth element goes out as an empty
                // list.
                Assert.Equal("S14F1 W <L <A \"OBJ\"> <A \"Carrier\"> <L <A \"C1\">> <L> <L <A \"Capacity\">>>", Sent(gem, 14, 1));
                GAD gad2 = (GAD)WaitReply(replies, SecondaryEventType.GetAttributeDataReply).Outputs.DataItem.Value;
                Assert.Equal("C1", gad2.Objects[0].ObjId);
                Assert.Equal("Capacity", gad2.Objects[0].Attributes[0].Id);

                SAR sar = new SAR("OBJ", "Carrier");
                sar.Objects.Add("C1");
                sar.Attributes.Add("Capacity", 20, SECsFormat.U1);
                // A refusal with ObjAck 1 and one error report, code 5 with the text busy, checks
                // that error lists are decoded.
                gem.Host.SetReply("S14F4 <L <L> <L <U1 1> <L <L <U1 5> <A \"busy\">>>>>");
                gem.Controller.Send(os.SetAttributeRequest(sar));
                Assert.Equal("S14F3 W <L <A \"OBJ\"> <A \"Carrier\"> <L <A \"C1\">> <L <L <A \"Capacity\"> <U1 20>>>>", Sent(gem, 14, 3));
                SAD sad = (SAD)WaitReply(replies, SecondaryEventType.SetAttributeDataReply).Outputs.DataItem.Value;
                Assert.Equal("1", sad.Acknowledgement.ObjAck);
                Assert.Equal("busy", sad.Acknowledgement.ErrorReports[0].ErrorText);

                COR cor = new COR("OBJ", "Job");
                cor.Attributes.Add("Id", "J1", SECsFormat.Ascii);
                gem.Host.SetReply("S14F10 <L <A \"OBJ:J1\"> <L <L <A \"Id\"> <A \"J1\">>> <L <U1 0> <L>>>");
                gem.Controller.Send(os.CreateObjectRequest(cor));
                Assert.Equal("S14F9 W <L <A \"OBJ\"> <A \"Job\"> <L <L <A \"Id\"> <A \"J1\">>>>", Sent(gem, 14, 9));
                COA coa = (COA)WaitReply(replies, SecondaryEventType.CreateObjectAck).Outputs.DataItem.Value;
                Assert.Equal("OBJ:J1", coa.ObjSpec);
                Assert.Equal("J1", coa.Attributes[0].Data);

                gem.Host.SetReply("S14F12 <L <L> <L <U1 0> <L>>>");
                gem.Controller.Send(os.DeleteObjectRequest(new DOR("OBJ:J1")));
                Assert.Equal("S14F11 W <L <A \"OBJ:J1\"> <L>>", Sent(gem, 14, 11));
                Assert.Equal("0", ((DOA)WaitReply(replies, SecondaryEventType.DeleteObjectAck).Outputs.DataItem.Value).Acknowledgement.ObjAck);

                GSR gsr = new GSR(1, "OBJ", "Clean");
                gsr.Parameters.Add("Mode", "Fast", SECsFormat.Ascii);
                // The reply's U4 7 becomes LinkId, and its parameter list comes back as SPVal
                // values.
                gem.Host.SetReply("S14F20 <L <U1 0> <U4 7> <L <L <A \"Mode\"> <A \"Fast\">>>>");
                gem.Controller.Send(os.GenericServiceRequest(gsr));
                // GSR(1, "OBJ", "Clean") puts U1 1 after the data id, followed by the object spec
                // and the service name.
                Assert.Equal("S14F19 W <L <U4 id> <U1 1> <A \"OBJ\"> <A \"Clean\"> <L <L <A \"Mode\"> <A \"Fast\">>>>", SentWithDataId(gem, 14, 19));
                GSA gsa = (GSA)WaitReply(replies, SecondaryEventType.GenericServiceAck).Outputs.DataItem.Value;
                Assert.Equal(7, gsa.LinkId);
                Assert.Equal("Fast", gsa.Parameters[0].SPVal);
            }
        }

        [Fact]
        public void ProcessAndControlJobRequestsGoOutAndRepliesAndNotificationsAreDecoded()
        {
            using (Gem gem = new Gem(online: true))
            {
                List<SECsSecondaryInEventArgs> replies = Replies(gem);
                ProcessingManagementService pm = gem.Controller.Services.ProcessingManagement;
                PRJCR create = new PRJCR();
                create.Materials.Add("M1");
                create.Recipe.PRRecipeMethod = PRRecipeMethodType.RecipeWithVariableTuning;
                create.Recipe.RcpSpec = "RCP1";
                create.Recipe.RcpParameters.Add("Temp", 5, SECsFormat.U2);
                create.ProcessStart = true;
                gem.Host.SetReply("S16F4 <L <A \"PJ1\"> <L <BOOLEAN TRUE> <L>>>");
                gem.Controller.Send(pm.ProcessJobCreateRequest(create));
                // RecipeWithVariableTuning goes out as U1 2, the material format that was not set
                // goes out as B 0x0E, and ProcessStart true is sent as the final BOOLEAN TRUE.
                Assert.Equal("S16F3 W <L <U4 id> <B 0x0E> <L <A \"M1\">> <L <U1 2> <A \"RCP1\"> <L <L <A \"Temp\"> <U2 5>>>> <BOOLEAN TRUE>>", SentWithDataId(gem, 16, 3));
                PRJCA created = (PRJCA)WaitReply(replies, SecondaryEventType.ProcessJobCreateAck).Outputs.DataItem.Value;
                Assert.True(created.PRJobId == "PJ1" && created.Acknowledgement.ACKA);

                PRJCMDR command = new PRJCMDR();
                command.PRJobId = "PJ1";
                command.PRCmdName = "START";
                // The refusal's error pair, U4 3 with the text bad state, decodes to ACKA false
                // and ErrorReports[0].ErrorCode 3.
                gem.Host.SetReply("S16F6 <L <A \"PJ1\"> <L <BOOLEAN FALSE> <L <L <U4 3> <A \"bad state\">>>>>");
                gem.Controller.Send(pm.ProcessJobCommandRequest(command));
                Assert.Equal("S16F5 W <L <U4 id> <A \"PJ1\"> <A \"START\"> <L>>", SentWithDataId(gem, 16, 5));
                PRJCMDA refused = (PRJCMDA)WaitReply(replies, SecondaryEventType.ProcessJobCmdAck).Outputs.DataItem.Value;
                Assert.False(refused.Acknowledgement.ACKA);
                Assert.Equal(3, refused.Acknowledgement.ErrorReports[0].ErrorCode);

                PRJCREnh enh = new PRJCREnh();
                enh.PRJobId = "PJ2";
                enh.MF = MaterialFormatType.QuantityInCarriers;
                // Carriers.Add returns the carrier entry so its slots can be filled: carrier C1
                // with slot 3 is sent as <L <A "C1"> <L <U1 3>>>.
                enh.Carriers.Add("C1").Slots.Add(3);
                enh.Recipe.RcpSpec = "RCP2";
                // Only the pause event's value is sent, as <L <U4 7>>; the name CEID does not
                // appear in the message.
                enh.PauseEvent.Add("CEID", 7u, SECsFormat.U4);
                gem.Host.SetReply("S16F12 <L <A \"PJ2\"> <L <BOOLEAN TRUE> <L>>>");
                gem.Controller.Send(pm.ProcessJobCreateEnh(enh));
                // QuantityInCarriers is sent as B 0x0D, the recipe method not set here as U1 1,
                // and ProcessStart, left unset, as FALSE.
                Assert.Equal("S16F11 W <L <U4 id> <A \"PJ2\"> <B 0x0D> <L <L <A \"C1\"> <L <U1 3>>>> <L <U1 1> <A \"RCP2\"> <L>> <BOOLEAN FALSE> <L <U4 7>>>", SentWithDataId(gem, 16, 11));
                Assert.Equal("PJ2", ((PRJCA)WaitReply(replies, SecondaryEventType.ProcessJobCreateEnhAck).Outputs.DataItem.Value).PRJobId);

                gem.Host.SetReply("S16F20 <L <L <A \"PJ2\"> <U1 2>>>");
                gem.Controller.Send(pm.GetAllProcessJobs());
                Assert.Equal("S16F19 W", Sent(gem, 16, 19));
                PRJOBS jobs = (PRJOBS)WaitReply(replies, SecondaryEventType.ProcessJobListEnhAck).Outputs.DataItem.Value;
                // Each job entry decodes to a PRJobState, with the reply's U1 2 as PRState.
                Assert.Equal(2, ((PRJobState)jobs[0]).PRState);

                gem.Host.SetReply("S16F22 <U2 4>");
                gem.Controller.Send(pm.GetProcessJobSpace());
                Assert.Equal("S16F21 W", Sent(gem, 16, 21));
                Assert.Equal("S16F22 <U2 4>", HostStandIn.ToSml(WaitReply(replies, SecondaryEventType.ProcessJobSpaceReply).Outputs));

                CJCMDR cj = new CJCMDR();
                cj.CTLJobId = "CJ1";
                cj.CTLJobCmd = 1;
                gem.Host.SetReply("S16F28 <L <BOOLEAN FALSE> <L <U4 7> <A \"no job\">>>");
                gem.Controller.Send(pm.ControlJobCommandRequest(cj));
                Assert.Equal("S16F27 W <L <A \"CJ1\"> <U1 1> <L>>", Sent(gem, 16, 27));
                CJCMDA cjAck = (CJCMDA)WaitReply(replies, SecondaryEventType.ControlJobCmdAck).Outputs.DataItem.Value;
                // CJCMDA holds one ErrorReport rather than a list, filled from the U4 7 and "no
                // job" pair.
                Assert.True(!cjAck.ACKA && cjAck.ErrorReport.ErrorText == "no job");

                List<object> notices = new List<object>();
                // Each notification is added to notices before it is confirmed with S16F8 or
                // S16F10 under its TransactionID.
                gem.Controller.PrimaryMessageIn += (s, e) =>
                {
                    if (e.EventType != PrimaryEventType.ProcessJobAlertNotify && e.EventType != PrimaryEventType.ProcessJobEventNotify) return;
                    lock (notices) notices.Add(e.Inputs.DataItem.Value);
                    gem.Controller.SendReply(e.EventType == PrimaryEventType.ProcessJobAlertNotify ? pm.ProcessJobAlertConfirm() : pm.ProcessJobEventConfirm(), e.TransactionID);
                };
                // The handler adds each notice before replying, so notices can be read right after
                // these Sends without waiting.
                Assert.Equal("S16F8", HostStandIn.ToSml(gem.Host.Send("S16F7 W <L <A \"2024010112000000\"> <A \"PJ1\"> <U1 4> <L <BOOLEAN TRUE> <L>>>")));
                Assert.Equal("S16F10", HostStandIn.ToSml(gem.Host.Send("S16F9 W <L <A \"PE1\"> <A \"2024010112000000\"> <A \"PJ1\"> <L <L <U4 1> <A \"x\">>>>")));
                PRJA alert = (PRJA)notices[0];
                // Milestone 4 decodes with the text Job Complete, which is not in the message and
                // so comes from the decoder.
                Assert.True(alert.PRJobMilestone == 4 && alert.PRJobMilestoneText == "Job Complete" && alert.Acknowledgement.ACKA);
                PRJE prEvent = (PRJE)notices[1];
                Assert.True(prEvent.PREventId == "PE1" && ((PRVariable)prEvent.Variables[0]).Value == "x");
            }
        }
    }
}
