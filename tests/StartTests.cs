/*
 * Drives equipment start-up from the host side. The Gem fixture is built with communicate: false,
 * so each test sends the start-up requests itself and then checks the controller's communication
 * and control states. Both tests are in the "Serial" xUnit collection, so they do not run in
 * parallel with other tests in that collection.
 */
using System.Collections.Generic;
using Torrozo.Semi.Application.SecsToHost;
using Torrozo.Semi.Stubs.Host;
using Xunit;

namespace TelmeRio.Tests
{
    [Collection("Serial")]
    public class StartTests
    {
        [Fact]
        public void HostEstablishesCommunicationAndBringsTheEquipmentOnlineRemote()
        {
            using (Gem gem = new Gem(communicate: false))
            {
                List<string> control = new List<string>();
                // Each control state is recorded as text when it changes, so the later check can
                // find OnlineRemote even if the state has moved on by then.
                gem.Controller.ControlStateChanged += (s, e) => control.Add(gem.Controller.ControlState.ToString());
                // The equipment's own S1F13 must arrive, with a 5000 timeout, before the host
                // sends its request.
                Assert.NotNull(gem.Host.WaitFor(1, 13, 5000));
                Assert.Equal("S1F14 <L <B 0x00> <L <A \"ETCH01\"> <A \"1.0.0\">>>", HostStandIn.ToSml(gem.Host.Send("S1F13 W <L>")));
                Assert.True(Gem.WaitUntil(() => gem.Controller.CommunicationState == CommunicationState.EnabledCommunicating), "comm " + gem.Controller.CommunicationState);
                Assert.Equal("S1F18 <B 0x00>", HostStandIn.ToSml(gem.Host.Send("S1F17 W")));
                Assert.True(Gem.WaitUntil(() => control.Contains("OnlineRemote")), "control " + gem.Controller.ControlState + string.Join(",", control));
                Assert.Equal("S1F2 <L <A \"ETCH01\"> <A \"1.0.0\">>", HostStandIn.ToSml(gem.Host.Send("S1F1 W")));
                Assert.Equal("S1F4 <L <U1 5>>", HostStandIn.ToSml(gem.Host.Send("S1F3 W <L <U4 1002>>")));
            }
        }

        [Fact]
        public void OnlyS1F13IsServedBeforeCommunication()
        {
            // The model is edited so that EstablishCommunicationsTimeout is 60 while communication
            // is still not established.
            using (Gem gem = new Gem(doc => Gem.SetValue(doc, "ECID", "EstablishCommunicationsTimeout", "60"), communicate: false))
            {
                List<string> trace = new List<string>();
                gem.Controller.MessageActivityTrace += (s, e) => { lock (trace) trace.Add(e.Message); };
                // Before communication is established, S1F1 gets no answer within 1500, so Send
                // returns null; the trace then shows that the message was discarded.
                Assert.Null(gem.Host.Send("S1F1 W", 1500));
                lock (trace)
                    Assert.Contains(trace, m => m.StartsWith("Discard message S1F1"));
                Assert.NotEqual(CommunicationState.EnabledCommunicating, gem.Controller.CommunicationState);
            }
        }
    }
}
