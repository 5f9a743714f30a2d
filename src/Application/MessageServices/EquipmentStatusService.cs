using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

using Torrozo.Semi.Common;
using Torrozo.Semi.Common.ToolModel;
using Torrozo.Semi.Application.Exceptions;

namespace Torrozo.Semi.Application.MessageServices
{
    /// <summary>
    /// Equipment side services related to equipment status.
    /// </summary>
    [Serializable]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("53DE2E55-3126-4544-B82E-5123A706E8DA")]
    public class EquipmentStatusService : MessageBase, ICOMEquipmentStatusService
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EquipmentStatusService(Equipment equipmentModel)
            : base(equipmentModel)
        {
        }
        #region S1F1 - Are You There Request

        /// <summary>
        /// Message S1F1.
        /// AreYouThere Request.
        /// </summary>
        /// <returns></returns>
        public SECsMessage AreYouThere()
        {
            // The first argument is true on every request built here and false on every reply.
            SECsMessage s1f1 = CreateMessage(true, 1, 1);

            s1f1.Name = "Are You There Request";
            return s1f1;
        }
        #endregion

        #region S1F2 - On Line Data
        /// <summary>
        /// S1F2, online data from equipment
        /// </summary>
        /// <param name="mdln">MDLN</param>
        /// <param name="softRevision">Software version</param>
        /// <returns></returns>
        public SECsMessage OnlineData(string mdln, string softRevision)
        {
            SECsMessage s1f2 = CreateMessage(false, 1, 2);

            s1f2.Name = "Online Data";
            s1f2.DataItem.AddList();
            // The wire formats of MDLN and SOFTREV come from the tool model, not from the string
            // values.
            s1f2.DataItem["Ln"].Add("MDLN", mdln, (SECsFormat)this.EquipmentModel.SecsItemFormats.mdln);
            s1f2.DataItem["Ln"].Add("SOFTREV", softRevision, (SECsFormat)this.EquipmentModel.SecsItemFormats.softrev);

            return s1f2;
        }
        #endregion

        #region S1F3 - Status Variables Data Request.
        /// <summary>
        /// S1F3, Single status variables data request message, returns all status variables.
        /// </summary>
        /// <returns></returns>
        public SECsMessage SelectedEquipmentStatus()
        {
            SECsMessage s1f3 = CreateMessage(true, 1, 3);

            s1f3.Name = "Selected Equipment Status Request";

            //the first dimension of the list contains one item: the list of status variables
            SECsDataItem item = s1f3.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;

            //add all status variables with format and name
            for (int i = 0; i < this.EquipmentModel.StatusVariables.Count; i++)
            {
                // Each pass appends exactly one child, so the new child is always at index i and
                // item[0][i] addresses it.
                item[0].Add();

                item[0][i].Format = (SECsFormat)this.EquipmentModel.SecsItemFormats.svid;
                item[0][i].Name = this.EquipmentModel.StatusVariables[i].logicalName;
                // The request carries the configured id under its logical name. Values are filled
                // by the reply.
                item[0][i].Value = this.EquipmentModel.StatusVariables[i].id;
            }//for

            return s1f3;
        }

        /// <summary>
        /// S1F3, Single status variables data request message, returns only specified status variables.
        /// </summary>
        /// <returns></returns>
        public SECsMessage SelectedEquipmentStatus(SECsDataItem svList)
        {
            SECsMessage s1f3 = CreateMessage(true, 1, 3);

            s1f3.Name = "Selected Equipment Status Request";

            //the first dimension of the message contains one item: the list of status variables
            SECsDataItem item = s1f3.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;

            // An empty request list is rejected before any entries are added.
            if (svList.Count == 0)
                throw new EmptyListException("svList is empty list");

            //add status variables from svList
            for (int i = 0; i < svList.Count; i++)
            {
                item[0].Add();

                item[0][i].Format = (SECsFormat)this.EquipmentModel.SecsItemFormats.svid;
                long id = GetSvIdByLogicalName(svList[i].Name);
                item[0][i].Name = svList[i].Name;
                item[0][i].Value = id.ToString();

                // A result of -1 from the name lookup is treated as an undefined status variable.
                // The throw abandons the message built so far, so the caller gets no partial
                // request.
                if (id == -1)
                    throw new ItemNotDefinedException("Status Variables", svList[i].Name);
            }//for

            return s1f3;
        }
        #endregion

        #region S1F4 - Status Variables Data Send
        /// <summary>
        /// S1F4 - Single status variables data reply message, returns all status variables.
        /// </summary>
        /// <returns></returns>
        public SECsMessage SelectedEquipmentStatusData()
        {
            SECsMessage s1f4 = CreateMessage(false, 1, 4);

            s1f4.Name = "Selected Equipment Status Data";

            SECsDataItem item = s1f4.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;

            for (int i = 0; i < this.EquipmentModel.StatusVariables.Count; i++)
            {
                // Appending before the lookup keeps item[0][i] in step with the loop index, even
                // when the slot is later replaced.
                item[0].Add();

                VariableType variable = this.EquipmentModel.StatusVariables[i];

                if (variable.valueType == SECSFormats.List)
                {
                    item[0][i].Format = SECsFormat.List;                    
                    if (variable.tag != null)
                        item[0][i] = (SECsDataItem)variable.tag; 
                    else
                        item[0][i] = new SECsDataItem(SECsFormat.List); 
                }
                else if (variable.valueType == SECSFormats.Binary)
                {
                    // Enum.Parse matches the model's format name against SECsFormat by name,
                    // ignoring case. A model format with no same-named SECsFormat member throws
                    // ArgumentException.
                    item[0][i].Format = (SECsFormat)Enum.Parse(typeof(SECsFormat), this.EquipmentModel.StatusVariables[i].valueType.ToString(), true);
                    // Binary status values are always sent as a single byte. Convert.ToByte throws
                    // OverflowException for values outside 0..255 (for example 300) and
                    // FormatException for a non-numeric string.
                    item[0][i].Value = new byte[1] { Convert.ToByte(this.EquipmentModel.StatusVariables[i].value) };
                }
                else
                {
                    item[0][i].Format = (SECsFormat)Enum.Parse(typeof(SECsFormat), this.EquipmentModel.StatusVariables[i].valueType.ToString(), true);
                    item[0][i].Value = this.EquipmentModel.StatusVariables[i].value;
                }
            }//for
            // item already refers to s1f4.DataItem. Assigning it again leaves the message
            // unchanged.
            s1f4.DataItem = item;
            return s1f4;
        }

        /// <summary>
        /// S1F4 - Single status variables data reply message, returns only specified status variables.
        /// </summary>
        /// <returns></returns>
        public SECsMessage SelectedEquipmentStatusData(SECsDataItem svList)
        {
            SECsMessage s1f4 = CreateMessage(false, 1, 4);

            s1f4.Name = "Selected Equipment Status Data";

            SECsDataItem item = s1f4.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;         

            for (int i = 0; i < svList.Count; i++)
            {
                item[0].Add();

                // Ids are looked up one per requested entry, so the reply holds exactly one item
                // per request item, in the same order.
                VariableType variable = GetSvById(svList[i].ToLong());

                if (variable != null)
                {
                    if (variable.valueType == SECSFormats.List)
                    {
                        item[0][i].Format = SECsFormat.List; 
                        // When a List-typed variable has no tag, the slot stays an empty list.
                        if(variable.tag != null)
                            item[0][i] = (SECsDataItem)variable.tag;                       
                    }
                    else if (variable.valueType == SECSFormats.Binary)
                    {
                        item[0][i].Format = (SECsFormat)Enum.Parse(typeof(SECsFormat), variable.valueType.ToString(), true);
                        item[0][i].Value = new byte[1] { Convert.ToByte(variable.value) };
                    }
                    else
                    {
                        item[0][i].Format = (SECsFormat)Enum.Parse(typeof(SECsFormat), variable.valueType.ToString(), true);
                        item[0][i].Value = variable.value;
                    }
                }
                else
                {
                    item[0][i].Format = (SECsFormat)this.EquipmentModel.SecsItemFormats.svid;
                    // An unknown id still takes its slot, with the SVID format and a null value.
                    // This keeps positions aligned with the request.
                    item[0][i].Value = null;
                }
            }//for

            // item already refers to s1f4.DataItem. Assigning it again leaves the message
            // unchanged.
            s1f4.DataItem = item;
            return s1f4;
        }
        #endregion

        #region S1F11 - Status variable namelist request
        /// <summary>
        /// S1F11, Status variable namelist request message, returns all status variables.
        /// </summary>
        /// <returns></returns>
        public SECsMessage EquipmentStatusVariableNamelist()
        {
            SECsMessage s1f11 = CreateMessage(true, 1, 11);

            s1f11.Name = "Status Variable Namelist Request";

            //the first dimension of the list contains one item: the list of status variables
            SECsDataItem item = s1f11.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;

            //add all status variables with format and name
            for (int i = 0; i < this.EquipmentModel.StatusVariables.Count; i++)
            {
                item[0].Add();

                // The SVID format is taken from the model so that ids match the format the host
                // expects.
                item[0][i].Format = (SECsFormat)this.EquipmentModel.SecsItemFormats.svid;
                item[0][i].Name = this.EquipmentModel.StatusVariables[i].logicalName;
                item[0][i].Value = this.EquipmentModel.StatusVariables[i].id;

            }//for

            return s1f11;
        }

        /// <summary>
        /// S1F11, Status variable namelist request message, returns only specified status variables.
        /// </summary>
        /// <returns></returns>
        public SECsMessage EquipmentStatusVariableNamelist(SECsDataItem svList)
        {
            SECsMessage s1f11 = CreateMessage(true, 1, 11);

            s1f11.Name = "Status Variable Namelist Request";

            //the first dimension of the list contains one item: the list of status variables
            SECsDataItem item = s1f11.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;

            if (svList.Count == 0)
                throw new EmptyListException("svList is empty list");

            //add status variables from svList 
            for (int i = 0; i < svList.Count; i++)
            {
                item[0].Add();

                item[0][i].Format = (SECsFormat)this.EquipmentModel.SecsItemFormats.svid;
                long id = GetSvIdByLogicalName(svList[i].Name);
                item[0][i].Name = svList[i].Name;
                item[0][i].Value = id.ToString();

                if (id == -1)
                    throw new ItemNotDefinedException("Status Variables", svList[i].Name);            
            }//for

            return s1f11;
        }
        #endregion

        #region S1F12 - Status Variable Namelist Reply
        /// <summary>
        /// S1F12, Status variable namelist reply, this message returns the ids, units and names of all status variables.
        /// </summary>
        /// <returns></returns>
        public SECsMessage EquipmentStatusVariableNamelistReply()
        {
            SECsMessage s1f12 = CreateMessage(false, 1, 12);

            s1f12.Name = "Status Variable Namelist Reply";

            //first dimension contains one item; the list of status variables
            SECsDataItem item = s1f12.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;
            
            // This walks SVIDCollection, while the other builders index StatusVariables directly.
            for (int i = 0; i < this.EquipmentModel.StatusVariables.SVIDCollection.Count; i++)
            {                
                SVID sv = this.EquipmentModel.StatusVariables.SVIDCollection[i]; 

                // Each status variable becomes an L[3] of SVID, SVNAME and UNITS. Names and units
                // are always sent as ASCII.
                item[0].AddList();
                item[0][i].Add("SVID", sv.id, (SECsFormat)this.EquipmentModel.SecsItemFormats.svid);
                item[0][i].Add("SVNAME", sv.logicalName, SECsFormat.Ascii);
                item[0][i].Add("UNITS", sv.units, SECsFormat.Ascii);
            }//for

            return s1f12;
        }

        /// <summary>
        /// S1F12, Status variable namelist reply, this message returns the ids, units and names os specified status variables.
        /// </summary>
        /// <returns></returns>
        public SECsMessage EquipmentStatusVariableNamelistReply(SECsDataItem svList)
        {
            SECsMessage s1f12 = CreateMessage(false, 1, 12);

            s1f12.Name = "Status Variable Namelist Reply";

            //first dimension contains one item; the list of status variables
            SECsDataItem item = s1f12.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;

            //<L[n]
            //  <L[2]
            //    <U4[1]_n[1] SVID statusVariableId>
            //    <A[11] SVNAME statusVariableName>
            //    <A[0] UNITS units>
            //  >
            //  : 
            //>
            for (int i = 0; i < svList.Count; i++)
            {
                // The result is null when no configured status variable has this id.
                SVID sv = GetStatusVariableById(svList[i].ToLong());

                item[0].AddList();
                if (sv != null)
                {
                    item[0][i].Add("SVID", sv.id, (SECsFormat)this.EquipmentModel.SecsItemFormats.svid);
                    item[0][i].Add("SVNAME", sv.logicalName, SECsFormat.Ascii);
                    item[0][i].Add("UNITS", sv.units, SECsFormat.Ascii);
                }
                else
                {
                    // An unknown id is echoed back with empty SVNAME and UNITS, so every requested
                    // id gets an L[3] entry in request order.
                    item[0][i].Add("SVID", svList[i].ToLong(), (SECsFormat)this.EquipmentModel.SecsItemFormats.svid);
                    item[0][i].Add("SVNAME", "", SECsFormat.Ascii);
                    item[0][i].Add("UNITS", "", SECsFormat.Ascii);
                }
            }//for

            return s1f12;
        }
        #endregion
                        
        #region S1F13-14 - Establish Communication.
        /// <summary>
        /// S1F13 - Establish Communication Request.
        /// </summary>
        /// <returns>SECsMessage</returns>
        public SECsMessage EstablishCommunication()
        {
            SECsMessage s1f13 = CreateMessage(true, 1, 13);

            s1f13.Name = "Establish Communication Request";

            // This is the host-style form with an empty list body: no MDLN or SOFTREV.
            s1f13.DataItem.Add("Ln");
            s1f13.DataItem.Items("Ln").Format = SECsFormat.List;
            s1f13.DataItem.Items("Ln").Name = "Ln";
           
            return s1f13;
        }

        /// <summary>
        /// S1F13 - Establish Communication Request.
        /// </summary>
        /// <returns>SECsMessage</returns>
        public SECsMessage EstablishCommunication(string mdln, string softRevision)
        {
            SECsMessage s1f13 = CreateMessage(true, 1, 13);

            s1f13.Name = "Establish Communication Request";
            
            s1f13.DataItem.Add("Ln");
            s1f13.DataItem.Items("Ln").Format = SECsFormat.List;
            s1f13.DataItem.Items("Ln").Name = "Ln";
            // The "Ln" indexer resolves to the list item named on the line above.
            s1f13.DataItem["Ln"].Add("MDLN", mdln, (SECsFormat)this.EquipmentModel.SecsItemFormats.mdln);
            s1f13.DataItem["Ln"].Add("SOFTREV", softRevision, (SECsFormat)this.EquipmentModel.SecsItemFormats.softrev);
           
            return s1f13;
        }

        /// <summary>
        /// S1F14 - Establish Communication reply.
        /// </summary>
        /// <param name="commAck">COMMACK</param>
        /// <param name="mdln">MDLN</param>
        /// <param name="softRevision">SOFTREV</param>
        /// <returns>SECsMessage</returns>
        public SECsMessage EstablishCommunicationReply(byte commAck, string mdln, string softRevision)
        {
            SECsMessage s1f14 = CreateMessage(false, 1, 14);

            s1f14.Name = "Establish Communication Reply";

            // Body layout: L[2] holding COMMACK as a one-byte binary, then L[2] with MDLN and
            // SOFTREV.
            s1f14.DataItem.AddList();
            s1f14.DataItem["Ln"].Add("COMMACK");
            // Index 0 is COMMACK because it is the first child added to the outer list.
            s1f14.DataItem["Ln"][0].Format = SECsFormat.Binary;
            s1f14.DataItem["Ln"][0].Value = new byte[1] { commAck };
            s1f14.DataItem["Ln"].AddList();
            // The second "Ln" lookup reaches the inner list added just above, not the outer one.
            s1f14.DataItem["Ln"]["Ln"].Add("MDLN", mdln, (SECsFormat)this.EquipmentModel.SecsItemFormats.mdln);
            s1f14.DataItem["Ln"]["Ln"].Add("SOFTREV", softRevision, (SECsFormat)this.EquipmentModel.SecsItemFormats.softrev);

            return s1f14;
        }
        #endregion 

        #region S1F15 - Request OFF-LINE.
        /// <summary>
        /// S1F15 - Request OFF-LINE.
        /// </summary>
        /// <returns>SECsMessage</returns>
        public SECsMessage RequestOffline()
        {
            // This request carries no body.
            SECsMessage s1f15 = CreateMessage(true, 1, 15);

            s1f15.Name = "Offline Request";
            
            return s1f15;
        }
        #endregion 

        #region S1F17 - Change ONLINE Mode.
        /// <summary>
        /// S1F17 - Request ON-LINE(change to ONLINE Mode).
        /// </summary>
        /// <returns>SECsMessage</returns>
        public SECsMessage RequestOnline()
        {
            // This request carries no body.
            SECsMessage s1f17 = CreateMessage(true, 1, 17);           
            s1f17.Name = "Online Request";
            
            return s1f17;
        }

        /// <summary>
        /// S1F18 - Online (Local or Offline) Acknowledge.
        /// </summary>
        /// <param name="ONLACK">ONLACK</param>
        /// <returns>SECsMessage</returns>
        public SECsMessage OnlineAcknowledgement(byte ONLACK)
        {
            SECsMessage s1f18 = CreateMessage(false, 1, 18);

            s1f18.Name = "Online Acknowledge";

            //Returns SECsMessage object.
            s1f18.DataItem.Add("ONLACK");
            // The acknowledge code is sent as a one-byte binary item, with no enclosing list.
            s1f18.DataItem["ONLACK"].Format = SECsFormat.Binary;
            s1f18.DataItem["ONLACK"].Value = new byte[1] { ONLACK };

            return s1f18;
        }
        #endregion 

        #region S1F16 - OFF-LINE Acknowledge.
        /// <summary>
        /// S1F16 - Offline Acknowledgement
        /// </summary>
        /// <param name="OFLACK">OFLACK</param>
        /// <returns>SECsMessage</returns>
        public SECsMessage OfflineAcknowledgement(byte OFLACK)
        {
            SECsMessage s1f16 = CreateMessage(false, 1, 16);
            s1f16.Name = "Offline Acknowledge";
            s1f16.DataItem.Add("OFLACK");
            // The acknowledge code is sent as a one-byte binary item, with no enclosing list.
            s1f16.DataItem["OFLACK"].Format = SECsFormat.Binary;
            s1f16.DataItem["OFLACK"].Value = new byte[1] { OFLACK };

            return s1f16;
        }
        #endregion

        #region Public function
        /// <summary>
        /// A linear scan that returns the first status variable with a matching id, or null when
        /// none matches. Duplicate ids resolve to the earliest entry.
        /// </summary>
        public SVID GetStatusVariableById(long svid)
        {
            for (int i = 0; i < this.EquipmentModel.StatusVariables.Count; i++)
            {
                if (this.EquipmentModel.StatusVariables[i].id == svid)
                {
                    return this.EquipmentModel.StatusVariables[i];                    
                }
            }
            return null;
        }
        #endregion
    }//EquipmentStatusService

}
