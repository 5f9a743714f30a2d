using System;
using System.Collections.Generic;
using System.Text;
using Torrozo.Semi.Common;
using System.Runtime.InteropServices;
using Torrozo.Semi.Application.Exceptions;
using Torrozo.Semi.Common.ToolModel;

namespace Torrozo.Semi.Application.MessageServices
{
	/// <summary>
	/// S7, Process Program Management
	/// 
	/// This class implements the methods for the Process Program service.
	/// </summary>
	[Serializable]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("035B4E49-693B-4277-9F11-5238050FD892")]
	public class ProcessProgramService : MessageBase, ICOMProcessProgramService
    {        
        #region Initialization Methods

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="equipmentModel">A reference object to Equipment</param>
		/// 
		public ProcessProgramService(Equipment equipmentModel)
			: base(equipmentModel)
		{
		}

		#endregion
     
		/// <summary>
		/// S7 F1, Process program load inquire (PPLOADINQUIRE), H->E
		/// </summary>
		/// <param name="ppid">Process program identifier</param>
		/// <param name="length">Process program length</param>
		/// <returns>S7F1 message</returns>
		public SECsMessage ProcessProgramLoadInquire(string ppid, long length)
		{
			SECsMessage sxfy_m = MessageBase.CreateMessage(true, 7, 1);
			sxfy_m.Name = "Process Program Load Inquire";

			SECsDataItem msg = sxfy_m.DataItem;

			msg.AddList();

            msg[0].Add("PPID", ppid, (SECsFormat)EquipmentModel.SecsItemFormats.ppid);
            // The length takes its format from the equipment model, so it must fit that type.
            msg[0].Add("LENGTH", length, (SECsFormat)EquipmentModel.SecsItemFormats.length);
            
			return (sxfy_m);
		}

		/// <summary>
		/// S7 F2, Process program load grant (PPLOADGRANT), E<- H
		/// </summary>
		/// <param name="ppGrant">Grant for the transaction</param>
		/// <returns>S7F2 message</returns>
		public SECsMessage ProcessProgramLoadGrant(long ppGrant)
		{
			SECsMessage sxfy_m = MessageBase.CreateMessage(false, 7, 2);
			sxfy_m.Name = "Process Program Load Grant";

			SECsDataItem msg = sxfy_m.DataItem;
			// The grant is sent as binary, built from the long passed in.
			msg.Add("PPGNT", ppGrant, SECsFormat.Binary);

			return (sxfy_m);
		}

		/// <summary>
		/// S7 F4, Process program acknowledge (PPACK), H->E
		/// </summary>
		/// <param name="ackc7">Acknowledge code</param>
		/// <returns>S7F4 message</returns>
		public SECsMessage ProcessProgramAcknowledge(byte ackc7)
		{
			SECsMessage sxfy_m = MessageBase.CreateMessage(false, 7, 4);
			sxfy_m.Name = "Process Program Acknowledge";

			SECsDataItem msg = sxfy_m.DataItem;
			msg.Add("ACKC7");
			msg[0].Format = SECsFormat.Binary;
			// The acknowledge code is sent as a one-byte binary item.
			msg[0].Value = new byte[] { ackc7 };

			return (sxfy_m);
		}

        /// <summary>
        /// S7 F6, Process program data (PPDATA), H->E
        /// GEM2.0 uses BINARY instead of Object
        /// </summary>
        /// <param name="ppId">Process program identifier</param>
        /// <param name="ppBody">Process program body </param>
        /// <returns>S7F6 message</returns>
        public SECsMessage ProcessProgramData(string ppId, object ppBody)
        {
            SECsMessage sxfy_m = MessageBase.CreateMessage(false, 7, 6);
            sxfy_m.Name = "Process Program Data";

            SECsDataItem msg = sxfy_m.DataItem;
            msg.AddList();
            // With a null body the reply is an empty list, with no PPID either.
            if (ppBody != null)
            {
                
                // The list added above is reached by the name "Ln".
                msg["Ln"].Add("PPID");
                msg["Ln"]["PPID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.ppid;
                msg["Ln"]["PPID"].Value = ppId;
                msg["Ln"].Add("PPBODY");
                msg["Ln"]["PPBODY"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.ppbody;
                msg["Ln"]["PPBODY"].Value = ppBody;
            }

            return (sxfy_m);
        }

        /// <summary>
        /// S7 F6, Process program data (PPDATA), H->E
        /// GEM2.0 uses BINARY instead of Object for PPBODY
        /// </summary>
        /// <param name="ppId">Process program identifier</param>
        /// <param name="ppBody">Process program body </param>
        /// <returns>S7F6 message</returns>
        public SECsMessage ProcessProgramData(string ppId, byte[] ppBody)
        {
            SECsMessage sxfy_m = MessageBase.CreateMessage(false, 7, 6);
            sxfy_m.Name = "Process Program Data";

            SECsDataItem msg = sxfy_m.DataItem;
            msg.AddList();
            if (ppBody != null)
            {

                msg["Ln"].Add("PPID");
                msg["Ln"]["PPID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.ppid;
                msg["Ln"]["PPID"].Value = ppId;
                msg["Ln"].Add("PPBODY");
                msg["Ln"]["PPBODY"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.ppbody;
                msg["Ln"]["PPBODY"].Value = ppBody;
            }

            return (sxfy_m);
        }

		/// <summary>
		/// S7 F3, Process program send (PPSEND), E<->H
		/// </summary>
		/// <param name="ppid">Process program identifier</param>
		/// <param name="ppbody">Process program body</param>
		/// <returns>S7F3 message</returns>
		public SECsMessage ProcessProgramSend(string ppid, byte[] ppbody)
		{
			SECsMessage sxfy_m = MessageBase.CreateMessage(true, 7, 3);
			sxfy_m.Name = "Process Program Send";

			SECsDataItem msg = sxfy_m.DataItem;
			
            msg.Add("Ln");
            msg["Ln"].Format = SECsFormat.List;
			msg["Ln"].Add("PPID");
            msg["Ln"]["PPID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.ppid;
            msg["Ln"]["PPID"].Value = ppid;
			msg["Ln"].Add("PPBODY");
			// The byte[] overload always sends the body as Binary. The object overload uses the
			// body format from the equipment model.
			msg["Ln"]["PPBODY"].Format = SECsFormat.Binary;
			msg["Ln"]["PPBODY"].Value = ppbody;
           

			return (sxfy_m);
		}

        /// <summary>
        /// S7 F3, Process program send (PPSEND), Object support
        /// </summary>
        /// <param name="ppid">Process program identifier</param>
        /// <param name="ppbody">Process program body</param>
        /// <returns>S7F3 message</returns>
        public SECsMessage ProcessProgramSend(string ppid, object ppbody)
        {
            SECsMessage sxfy_m = MessageBase.CreateMessage(true, 7, 3);
            sxfy_m.Name = "Process Program Send";

            SECsDataItem msg = sxfy_m.DataItem;

            msg.Add("Ln");
            msg["Ln"].Format = SECsFormat.List;
            msg["Ln"].Add("PPID");
            msg["Ln"]["PPID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.ppid;
            msg["Ln"]["PPID"].Value = ppid;
            msg["Ln"].Add("PPBODY");
            // The body format comes from the tool, so ppbody must match that type.
            msg["Ln"]["PPBODY"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.ppbody;
            msg["Ln"]["PPBODY"].Value = ppbody;


            return (sxfy_m);
        }

		/// <summary>
		/// S7 F5, Process program request (PPREQ), E<-->H 
		/// </summary>
		/// <param name="ppid">Process program identifier</param>
		/// <returns>S7F5 message</returns>
		public SECsMessage ProcessProgramRequest(string ppid)
		{
			SECsMessage sxfy_m = MessageBase.CreateMessage(true, 7, 5);
			sxfy_m.Name = "Process Program Request";

			SECsDataItem msg = sxfy_m.DataItem;

			msg.Add("PPID");
			msg["PPID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.ppid;
			msg["PPID"].Value = ppid;

			return (sxfy_m);
		}

		/// <summary>
		/// S7 F17, Delete process program (PPDELETE), E<->H
		/// </summary>
		/// <returns>S7F17 message</returns>
		public SECsMessage DeleteProcessProgram()
		{
			SECsMessage sxfy_m = MessageBase.CreateMessage(true, 7, 17);
			sxfy_m.Name = "Delete Process Program";

			SECsDataItem msg = sxfy_m.DataItem;
			// An empty list asks the tool to delete every process program in its storage.
			msg.Add("Ln");
            msg["Ln"].Format = SECsFormat.List;

			return (sxfy_m);
        }

        /// <summary>
        /// S7 F17, Delete process program (PPDELETE), E<->H
        /// </summary>
        /// <param name="ppList">List of process program identifier</param>
        /// <returns>S7F17 message</returns>
        public SECsMessage DeleteProcessProgram(SECsDataItem ppList)
        {
            // An empty list would mean delete all, so it is refused here and callers are sent to
            // the parameterless overload.
            if (ppList.Count == 0)
            {
                throw new EmptyListException("ppList is empty! To delete all process program in equipment storage, " +
                    "use DeleteProcessProgram() method instead");
            }
            SECsMessage sxfy_m = MessageBase.CreateMessage(true, 7, 17);
            sxfy_m.Name = "Delete Process Program";

            SECsDataItem msg = sxfy_m.DataItem;
            msg.Add("Ln");
            msg["Ln"].Format = SECsFormat.List;

            for (int i = 0; i < ppList.Count; i++)
            {
                // Each entry's Name is used as both item name and PPID value; the entries' own
                // values are ignored.
                msg["Ln"].Add(ppList[i].Name);
                msg["Ln"][i].Format = (SECsFormat)EquipmentModel.SecsItemFormats.ppid;
                msg["Ln"][i].Value = ppList[i].Name;
            }
            
            return (sxfy_m);
        }

		/// <summary>
		/// S7 F18, Delete process program acknowledge (PPDELETE), H->E
		/// </summary>
		/// <param name="ackc7">Acknowledge code</param>
		/// <returns>S7F18 message</returns>
		public SECsMessage DeleteProcessProgramAcknowledge(byte ackc7)
		{
			SECsMessage sxfy_m = MessageBase.CreateMessage(false, 7, 18);
			sxfy_m.Name = "Delete Process Program Acknowledge";

			SECsDataItem msg = sxfy_m.DataItem;
			msg.Add("ACKC7");
			msg[0].Format = SECsFormat.Binary;
			msg[0].Value = new byte[] { ackc7 };

			return (sxfy_m);
		}

		/// <summary>
		/// S7 F19, Current EPPD request, E->H
		/// </summary>
		/// <returns>S7F19 message</returns>
		public SECsMessage CurrentEPPDRequest()
		{
			SECsMessage sxfy_m = MessageBase.CreateMessage(true, 7, 19);
			sxfy_m.Name = "Current EPPD Request";

			// No data items
			return (sxfy_m);
		}

		/// <summary>
		/// S7 F20, Current EPPD reply, E<-H
		/// </summary>
		/// <param name="ppList">List of process program identifier</param>
		/// <returns>S7F20 message</returns>
		public SECsMessage CurrentEPPDReply(SECsDataItem ppList)
		{
			// Null and empty lists are rejected with different exception types.
			if(ppList == null)
			{
				throw new NullReferenceException("Null reference for object ppList");
			}
			if(ppList.Count == 0)
			{
				throw new InvalidOperationException("Object ppList must have at least one item in the list");
			}
			SECsMessage sxfy_m = MessageBase.CreateMessage(false, 7, 20);
			sxfy_m.Name = "Current EPPD Data";

			sxfy_m.DataItem.AddList();
			for (int i = 0; i < ppList.Count; i++)
			{
				// Each item's ToString result serves as both name and ASCII value.
				sxfy_m.DataItem[0].Add(ppList[i].ToString(), ppList[i].ToString(), SECsFormat.Ascii);
			}

			return (sxfy_m);
		}
	}
}
