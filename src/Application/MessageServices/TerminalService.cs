using System;
using System.Text;
using Torrozo.Semi.Common;
using System.Runtime.InteropServices;
using Torrozo.Semi.Common.ToolModel;

namespace Torrozo.Semi.Application.MessageServices
{
    /// <summary>
    /// S10, Terminal Services
    /// 
    /// This class implements the methods for the terminal service.
	/// </summary>
	[Serializable]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("DC98FEA8-2127-474c-8128-ACD603B8AB32")]
    public class TerminalService : MessageBase, ICOMTerminalService
    {
		#region Initialization Methods

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="equipmentModel">A reference object to Equipment</param>
		/// 
		public TerminalService(Equipment equipmentModel)
			: base(equipmentModel)
		{
		}

		#endregion

		/// <summary>
		/// Shared by both TerminalRequest overloads so the S10F1 layout is built in one place.
		/// </summary>
		private SECsMessage PrepareTerminalMessage(int terminalId, string message)
		{
			SECsMessage sxfy_m = MessageBase.CreateMessage(true, 10, 1);
			sxfy_m.Name = "Terminal Message Request";

			SECsDataItem msg = sxfy_m.DataItem;

			msg.AddList();

            // The terminal ID goes out as binary, so callers keep it within 0 to 255.
            msg[0].Add("TID", terminalId, SECsFormat.Binary);
            msg[0].Add("TEXT", message, SECsFormat.Ascii);

			return (sxfy_m);
		}

        /// <summary>
        /// S10 F1, Terminal message request (VTR/VTN)
        /// </summary>
        /// <param name="message">Message to display</param>
        /// <returns>S10F1 message</returns>
		public SECsMessage TerminalRequest(string message)
        {
			// With no terminal given, terminal 0 is used.
			return PrepareTerminalMessage(0, message);
        }

		/// <summary>
		/// S10 F1, Terminal message request (VTR/VTN)
		/// </summary>
		/// <param name="terminalId">Terminal Id number(0-255)</param>
		/// <param name="message">Message to display</param>
		/// <returns>S10F1 message</returns>
		public SECsMessage TerminalRequest(int terminalId, string message)
		{
			return PrepareTerminalMessage(terminalId, message);
		}

	    /// <summary>
	    /// S10 F4, Terminal display acknowledge (VTA)
	    /// </summary>
	    /// <param name="ackc10">Acknowledge code</param>
	    /// <returns>S10F4 message</returns>
        public SECsMessage TerminalDisplayAcknowledge(byte ackc10)
        {
            // Unlike the other messages here, this reply gets no Name.
            SECsMessage sxfy_m = MessageBase.CreateMessage(false, 10, 4);

            sxfy_m.DataItem.Add("ACKC10");
            sxfy_m.DataItem["ACKC10"].Format = SECsFormat.Binary;
            // The acknowledge code is sent as a one-byte binary item.
            sxfy_m.DataItem["ACKC10"].Value = new byte[] { ackc10 };

            return (sxfy_m);
        }
    }
}
