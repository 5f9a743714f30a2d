/*
 * Exercises spooling of host-bound messages through the Gem fixture. SpoolingGem sets the spool
 * equipment constants. LoseHost has the host request spooling of all of stream 6 with S2F43 and
 * then closes the connection. The tests then check the controller's SpoolData queue, its spooling
 * state and the SpoolData.bin file, and reconnect to unload or purge with S6F23. Spooled and
 * Received reduce messages to their CEIDs for comparison. Settle waits after state changes because
 * the file is written afterwards.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Torrozo.Semi.Application.SecsToHost;
using Torrozo.Semi.Common;
using Torrozo.Semi.Stubs.Host;
using Xunit;

namespace TelmeRio.Tests
{
    /// <summary>
    /// In the Serial collection like the other test classes, so xunit runs these tests one at a
    /// time; they read spool files by relative name.
    /// </summary>
    [Collection("Serial")]
    public class SpoolingTests
    {
        private static Gem SpoolingGem(string capacity = "0", string overWrite = "False", string transmit = "0")
        {
            return new Gem(doc =>
            {
                Gem.SetValue(doc, "ECID", "SpoolEnabled", "True");
                Gem.SetValue(doc, "ECID", "OverWriteSpool", overWrite);
                Gem.SetValue(doc, "ECID", "MaxSpoolCapacity", capacity);
                Gem.SetValue(doc, "ECID", "MaxSpoolTransmit", transmit);
            }, online: true);
        }

        // Host asks to spool all of S6, then goes away: spooling activates.
        private static void LoseHost(Gem gem)
        {
            // Stream 6 is given with an empty function list, and the acknowledgement is 0 with an
            // empty error list.
            Assert.Equal("S2F44 <L <B 0x00> <L>>", HostStandIn.ToSml(gem.Host.Send("S2F43 W <L <L <U1 6> <L>>>")));
            gem.Host.Close();
            // After the host goes away one message is spooled, CEID 4006 in the expected arrays
            // below, and the test waits for it.
            Assert.True(Gem.WaitUntil(() => gem.Controller.SpoolData.Count == 1), "spooling " + gem.Controller.SpoolingState);
            Settle();   // SpoolingActivated is queued; let its SpoolData.bin write end
            // Drains, without waiting, the S6F11 messages the host received before closing, so
            // Received only sees unloaded ones.
            while (gem.Host.WaitFor(6, 11, 0) != null) { }      // the events sent before
        }

        private static long Ceid(SECsMessage m)
        {
            // The second item of an S6F11 body is its CEID. A missing message yields 0, so a
            // timeout shows up as 0 in the compared arrays.
            return m == null ? 0 : m.DataItem[0][1].ToLong();
        }

        private static void Reconnect(Gem gem)
        {
            Assert.True(gem.Host.Connect(), "host did not reconnect");
            Assert.True(Gem.WaitUntil(() => gem.Controller.CommunicationState == CommunicationState.EnabledCommunicating), "not communicating");
        }

        // The spool file is written after the state changes, unlocked: a second writer or a reader meanwhile gets a sharing violation.
        private static void Settle()
        {
            Thread.Sleep(300);
        }

        private static long[] Spooled(Gem gem)
        {
            return gem.Controller.SpoolData.ToArray().Select(m => Ceid((SECsMessage)m)).ToArray();
        }

        private static long[] Received(Gem gem, int count)
        {
            // Waits up to 10 s for each of count S6F11 messages, in arrival order.
            return Enumerable.Range(0, count).Select(i => Ceid(gem.Host.WaitFor(6, 11, 10000))).ToArray();
        }

        private static int SpoolFileCount()
        {
            // Counts the messages stored in the spool file, which can differ from SpoolData until
            // the write ends.
            return new QueueSerializer().Deserialize("SpoolData.bin").Count;
        }

        [Fact]
        public void S2F43ListIsAcknowledgedSavedAndReloaded()
        {
            string dir;
            using (Gem gem = new Gem(online: true))
            {
                dir = gem.Dir;
                // The stream 6 entry names function 11 and the stream 5 entry names none. The list
                // is saved to SpoolSF.bin.
                Assert.Equal("S2F44 <L <B 0x00> <L>>", HostStandIn.ToSml(gem.Host.Send("S2F43 W <L <L <U1 6> <L <U1 11>>> <L <U1 5> <L>>>")));
                Assert.True(File.Exists("SpoolSF.bin"));
            }
            using (Gem gem = new Gem(dir: dir))
                Assert.Equal(new object[] { "S6F11", "S5F*" }, gem.Controller.SpoolStreamFunction.ToArray());
        }

        [Fact]
        public void S2F43RefusesStream1AndEvenFunctionsPerEntry()
        {
            using (Gem gem = new Gem(online: true))
            {
                // Stream 1 is refused with 0x01 and the even function 12 with 0x04, with the
                // refused function listed. S5 and S6F11 are still accepted, in entry order.
                Assert.Equal("S2F44 <L <B 0x00> <L <L <U1 1> <B 0x01> <L>> <L <U1 6> <B 0x04> <L <U1 12>>>>>",
                    HostStandIn.ToSml(gem.Host.Send("S2F43 W <L <L <U1 1> <L>> <L <U1 5> <L>> <L <U1 6> <L <U1 11> <U1 12>>>>")));
                Assert.Equal(new object[] { "S5F*", "S6F11" }, gem.Controller.SpoolStreamFunction.ToArray());
            }
        }

        [Fact]
        public void DisabledEventIsNotSpooled()
        {
            using (Gem gem = SpoolingGem())
            {
                LoseHost(gem);
                gem.Controller.SendCollectionEvent("PressureChanged");
                // PressureChanged is sent both as a collection event and as an event report, and
                // neither is spooled. Only ProcessingStateChanged, 4004, joins the 4006 from
                // LoseHost.
                gem.Controller.SendAndWait(gem.Controller.Services.DataCollection.EventReportSend("PressureChanged"), 1);
                gem.Controller.SendCollectionEvent("ProcessingStateChanged");
                Assert.Equal(new long[] { 4006, 4004 }, Spooled(gem));
            }
        }

        [Fact]
        public void LosingTheHostSpoolsAndS6F23TransmitsInOrder()
        {
            // Capacity 3 with overwrite, and at most two messages sent per S6F23.
            using (Gem gem = SpoolingGem(capacity: "3", overWrite: "True", transmit: "2"))
            {
                int changes = 0;
                gem.Controller.SpoolingStateChanged += (s, e) => changes++;
                LoseHost(gem);
                Assert.True(changes > 0);
                Assert.Equal("1", gem.Controller.GetAttribute("SpoolState", AttributeType.SV));
                Assert.NotEqual("", gem.Controller.GetAttribute("SpoolStartTime", AttributeType.SV));
                gem.Controller.SendCollectionEvent("ProcessingStateChanged");
                gem.Controller.SetAlarm("DoorOpen");                         // S5F1 is not listed, its S6F11 is
                // The queue was 4006, 4004 and 4101, so this fourth message, 4003, drops 4006,
                // leaving 3 spooled out of a total of 4.
                gem.Controller.SendCollectionEvent("EquipmentOffline");     // fourth: the oldest goes
                Assert.Equal(3, gem.Controller.SpoolData.Count);
                Assert.Equal("3", gem.Controller.GetAttribute("SpoolCountActual", AttributeType.SV));
                Assert.Equal("4", gem.Controller.GetAttribute("SpoolCountTotal", AttributeType.SV));
                Assert.Equal(3, SpoolFileCount());

                Reconnect(gem);
                Assert.Equal("S6F24 <B 0x00>", HostStandIn.ToSml(gem.Host.Send("S6F23 W <B 0>")));
                // The first unload sends 4004 and 4101, leaving one message in the file.
                Assert.Equal(new long[] { 4004, 4101 }, Received(gem, 2));         // MaxSpoolTransmit 2
                Assert.True(Gem.WaitUntil(() => gem.Controller.SpoolingSubState == SpoolingSubState.SpoolUnloadNoOutput));
                Settle();
                Assert.Equal(1, SpoolFileCount());
                Assert.Equal(SpoolingState.Active, gem.Controller.SpoolingState);
                Assert.Equal("S6F24 <B 0x00>", HostStandIn.ToSml(gem.Host.Send("S6F23 W <B 0>")));
                // 4003 is the message left, and 4007 follows once unloading ends.
                Assert.Equal(new long[] { 4003, 4007 }, Received(gem, 2));         // the rest, then SpoolingDeactivated
                Settle();
                Assert.Equal(SpoolingState.Inactive, gem.Controller.SpoolingState);
                Assert.Equal(0, SpoolFileCount());
            }
        }

        [Fact]
        public void SpooledMessagesAreReloadedByTheNextInitialize()
        {
            string dir;
            using (Gem gem = SpoolingGem())
            {
                dir = gem.Dir;
                LoseHost(gem);
                gem.Controller.SendCollectionEvent("ProcessingStateChanged");
            }
            // With communication off, the spool file alone restores the Active state and the two
            // messages in order.
            using (Gem gem = new Gem(dir: dir, communicate: false))
            {
                Assert.Equal(SpoolingState.Active, gem.Controller.SpoolingState);
                Assert.Equal(new long[] { 4006, 4004 }, Spooled(gem));
            }
        }

        [Fact]
        public void S6F23PurgesAndWithNothingSpooledIsDenied()
        {
            using (Gem gem = SpoolingGem(capacity: "1"))
            {
                LoseHost(gem);
                // Capacity is 1 without overwrite, so 4006 stays, 4004 is discarded and the
                // sub-state is SpoolLoadFull.
                gem.Controller.SendCollectionEvent("ProcessingStateChanged");     // full, no overwrite: the new one goes
                Assert.Equal(new long[] { 4006 }, Spooled(gem));
                Assert.Equal(SpoolingSubState.SpoolLoadFull, gem.Controller.SpoolingSubState);
                Reconnect(gem);
                // <B 1> purges and is acknowledged with 0. The next <B 0> finds nothing spooled
                // and is answered with 0x02.
                Assert.Equal("S6F24 <B 0x00>", HostStandIn.ToSml(gem.Host.Send("S6F23 W <B 1>")));
                Assert.Equal("S6F24 <B 0x02>", HostStandIn.ToSml(gem.Host.Send("S6F23 W <B 0>")));
                Assert.Equal(SpoolingState.Inactive, gem.Controller.SpoolingState);
                Assert.Equal(0, SpoolFileCount());
                // No S6F11 arrives within 500 ms, so the purge sent nothing to the host.
                Assert.Null(gem.Host.WaitFor(6, 11, 500));
            }
        }
    }
}
