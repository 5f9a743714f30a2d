// Example equipment program: loads the tool model given as argument into a GEMController, prints
// its events, goes enabled (HSMS as the model says) with the remote switch set, and runs until its
// input ends.
using System;
using Torrozo.Semi.Application.SecsToHost;
using Torrozo.Semi.Common;

namespace Torrozo.Semi.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no model path the program prints usage and exits with code 1 before any
            // controller is created.
            if (args.Length < 1)
            {
                Console.WriteLine("usage: Example <tool model xml>");
                return 1;
            }
            GEMController gem = new GEMController();
            // Every handler is attached before Initialize, so events raised while loading, going
            // remote or enabling are printed too; each state handler prints the controller's
            // current property, not data from the event arguments.
            gem.CommunicationStateChanged += (s, e) => Console.WriteLine("Communication state: " + gem.CommunicationState);
            gem.ControlStateChanged += (s, e) => Console.WriteLine("Control state: " + gem.ControlState);
            gem.ProcessingStateChanged += (s, e) => Console.WriteLine("Processing state: " + gem.ProcessingState);
            gem.SpoolingStateChanged += (s, e) => Console.WriteLine("Spooling state: " + gem.SpoolingState + " " + gem.SpoolingSubState);
            // Name turns the message into a suffix: Stream 1, Function 13 gives "Primary in:
            // <type> S1F13 [<id>]", and a null message leaves only the type.
            gem.PrimaryMessageIn += (s, e) => Console.WriteLine("Primary in: " + e.EventType + Name(e.Inputs) + " [" + e.TransactionID + "]");
            gem.SecondaryMessageIn += (s, e) => Console.WriteLine("Secondary in: " + e.EventType + Name(e.Outputs) + " [" + e.TransactionID + "]");
            gem.RemoteCommandIn += (s, e) => Console.WriteLine("Remote command: " + e.CommandType + " " + e.CommandName
                + " (" + e.CommandParameters.Count + " parameters) [" + e.TransactionId + "]");
            gem.MessageActivityTrace += (s, e) => Console.WriteLine("Activity " + e.Severity + ": " + e.Message);

            // Nothing here catches exceptions, so a failure in Initialize ends the program before
            // Dispose runs.
            gem.Initialize(args[0]);
            gem.SetRemote();
            gem.SetEnable();
            Console.WriteLine("Enabled; the program stops when its input ends.");
            // Each input line is read and discarded; the loop ends only when ReadLine returns null
            // at end of input.
            while (Console.ReadLine() != null)
            {
            }
            gem.Dispose();
            return 0;
        }

        private static string Name(SECsMessage message)
        {
            return message == null ? "" : " S" + message.Stream + "F" + message.Function;
        }
    }
}
