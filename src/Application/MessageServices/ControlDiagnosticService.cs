using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

using Torrozo.Semi.Common;
using Torrozo.Semi.Common.ToolModel;
using Torrozo.Semi.Application.Exceptions;
using Torrozo.Semi.Common.SecsMessages;

namespace Torrozo.Semi.Application.MessageServices
{
    /// <summary>
    /// Defines methods for messages send/receive for stream two messages
    /// </summary>
    [Serializable()]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("8E431B13-1083-4164-8A37-0C5F48318F88")]
    public class ControlDiagnosticService : MessageBase, ICOMControlDiagnosticService
    {       
        /// <summary>
        /// Control Diagnostic Service
        /// </summary>
        /// <param name="equipmentModel">An instance of Equipment Model will be used to exchange equipment common information</param>
        public ControlDiagnosticService(Equipment equipmentModel)
            : base(equipmentModel)
        { 
        }        

        /// <summary>    	    
        /// Equipment automatically creates SECS messages using the identifiers stored in the Equipment Constant tables.<br/>
        /// Host may request any or all ECs<br/>
        /// Equipment responds with S2F14 message
        /// </summary>
        /// <returns>SECsMessage object</returns>
        public SECsMessage EquipmentConstantRequest()
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(true, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function13_EquipmentConstantRequest);
            secsMessage.Name = "Selected Equipment Status Request";
            SECsDataItem item = secsMessage.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;

            // Sends every configured constant in list order, named by its logical name.
            for (int i = 0; i < base.EquipmentModel.EquipmentConstants.Count; i++)
            {
                item[0].Add();
                item[0][i].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.ecid;
                item[0][i].Name = base.EquipmentModel.EquipmentConstants[i].logicalName;                
                item[0][i].Value = base.EquipmentModel.EquipmentConstants[i].id;
            }
            return secsMessage;
        }

        /// <summary>    	    
        /// Sends the ECIDs to the Equipment to fetch the list of ECDs.<br/>
        /// Equipment replies with S2F14.
        /// </summary>
        /// <param name="ecList">SECsDataItemCollection that contains Equipment constant names for which the values are to be retrieved</param>
        /// <returns>SECsMessage object</returns>
        public SECsMessage EquipmentConstantRequest(SECsDataItem ecList)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(true, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function13_EquipmentConstantRequest);
            secsMessage.Name = "Status Variable Namelist Request";
            SECsDataItem item = secsMessage.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;

            // An empty list would ask for every constant. That case belongs to the parameterless
            // overload, so it is refused here.
            if (ecList.Count == 0)
            {
                throw new EmptyListException("ecList is empty list");
            }

            for (int i = 0; i < ecList.Count; i++)
            {
                item[0].Add();
                item[0][i].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.ecid;
                SECsFormat secsFormat;
                // The lookup returns -1 for a name it does not know. The item is filled before the
                // check, but the exception drops the whole message.
                long id = base.GetEcIdByLogicalName(ecList[i].Name, out secsFormat);
                item[0][i].Name = ecList[i].Name;
                item[0][i].Value = id.ToString();

                // One unknown constant name aborts the whole request. No partial message is
                // returned.
                if (id == -1)
                {
                    throw new ItemNotDefinedException("Equipment Constant", ecList[i].Name);
                }
            }

            return secsMessage;
        }

        /// <summary>    	    
        /// Provides a list of the Equipment Constant values, one for each UD or LCL indicated by the EC#.<br/>
        /// Replys the S2F13 message.
        /// </summary>
        /// <returns>SECsMessage object</returns>
        public SECsMessage EquipmentConstantData()
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(false, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function14_EquipmentConstantData);
            secsMessage.Name = "Selected Equipment Status Data";
            SECsDataItem item = secsMessage.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;

            for (int i = 0; i < base.EquipmentModel.EquipmentConstants.Count; i++)
            {
                item[0].Add();
                VariableType ec = base.EquipmentModel.EquipmentConstants[i];
                // The item format comes from the constant's own value type, matched to SECsFormat
                // by name without regard to case. A value type with no SECsFormat of the same name
                // makes Enum.Parse throw.
                if ((ec.valueType == SECSFormats.List))
                {
                    item[0][i].Format = SECsFormat.List;
                    if (ec.tag != null)
                    {
                        // A list-typed constant keeps its prebuilt item in tag, and that item
                        // replaces the placeholder. With no tag, an empty list is sent.
                        item[0][i] = (SECsDataItem)ec.tag;
                    }
                }
                else if (ec.valueType == SECSFormats.Binary)
                {
                    // Binary constants are sent as a single byte, so Convert.ToByte throws when
                    // the stored value lies outside 0 to 255 or is not numeric.
                    item[0][i].Format = (SECsFormat) System.Enum.Parse(typeof(SECsFormat), ec.valueType.ToString(), true);
                    // For example, a stored value of "7" becomes the one-byte array { 7 }.
                    item[0][i].Value = new byte[] { Convert.ToByte(ec.value) };
                }
                else
                {
                    item[0][i].Format = (SECsFormat)System.Enum.Parse(typeof(SECsFormat), ec.valueType.ToString(), true);
                    item[0][i].Value = ec.value;
                }
            }
            secsMessage.DataItem = item;

            return secsMessage;
        }


        /// <summary>    	    
        /// Eqipment constant values are sent to host against the provided ecid.<br/>
        /// Equipment replies with EquipmentConstantData.
        /// </summary>
        /// <param name="ecList">A collection of neEqipmentConst type containing ECs as obtained from S2F13</param>
        /// <returns>SECsMessage object</returns>
        public SECsMessage EquipmentConstantData(SECsDataItem ecList)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(false, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function14_EquipmentConstantData);
            secsMessage.Name = "Equipment Constant Data (ECD)";

            SECsDataItem item = secsMessage.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;

            for (int i = 0; i < ecList.Count; i++)
            {
                item[0].Add();
                // Each incoming item is read as a numeric ECID, and the reply keeps the request
                // order, one entry per requested id.
                VariableType ec = base.GetEcById(ecList[i].ToLong());

                if (ec != null)
                {
                    if (ec.valueType == SECSFormats.List)
                    {
                        item[0][i].Format = SECsFormat.List;
                        if (ec.tag != null)
                        {
                            item[0][i] = (SECsDataItem)ec.tag;
                        }
                    }
                    else if (ec.valueType == SECSFormats.Binary)
                    {
                        item[0][i].Format = (SECsFormat)System.Enum.Parse(typeof(SECsFormat), ec.valueType.ToString(), true);
                        item[0][i].Value = new byte[] { Convert.ToByte(ec.value) };
                    }
                    else
                    {
                        item[0][i].Format = (SECsFormat) System.Enum.Parse(typeof(SECsFormat), ec.valueType.ToString(), true);
                        item[0][i].Value = ec.value;
                    }
                }
                else
                {
                    // This is the only branch that uses the ECID format instead of the constant's
                    // value type.
                    item[0][i].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.ecid;
                    item[0][i].Value = null;
                }
            }
            secsMessage.DataItem = item;

            return secsMessage;
        }




        /// <summary>    	    
        /// Equipment Constant values are sent to host against the provided ecid<br/>
        /// Equipment replies with S2F16.
        /// </summary>
        /// <param name="ecList">SECsDataItemCollection is added containing Equipment constant names in the Name property and new values in the Tag property</param>
        /// <returns>SECsMessage object</returns>
        public SECsMessage EquipmentConstantUpdate(SECsDataItem  ecList)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(true, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function15_NewEquipmentConstant);
            secsMessage.Name = "New Equipment Constant";

            // Refused before any item is built, since an update with no constants has no meaning.
            if (ecList.Count == 0)
            {
                throw new EmptyListException("ecList is empty");
            }

            SECsDataItem item = secsMessage.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;

            for (int i = 0; i < ecList.Count; i++)
            {
                // Each entry is a two-item list: the ECID in the configured ECID format, then the
                // new value in the format the lookup reports for that constant.
                SECsFormat format = (SECsFormat)base.EquipmentModel.SecsItemFormats.ecid;
                item[0].Add();
                item[0][i].Format = SECsFormat.List;
                item[0][i].Add();
                item[0][i][0].Format = format;
                item[0][i][0].Name = ecList[i].Name;

                SECsFormat secsFormat;
                // The lookup also supplies the format for the new value. The value is written only
                // after the id is known to be valid.
                long id = base.GetEcIdByLogicalName(ecList[i].Name, out secsFormat);
              
                if (id == -1)
                {
                    throw new ItemNotDefinedException("Equipment Constant", ecList[i].Name);
                }

                item[0][i][0].Value = id;
                item[0][i].Add();
                // The value's text is also kept as the item name. ecList[i].Value must not be
                // null, or ToString throws here.
                item[0][i][1].Name = ecList[i].Value.ToString();
                item[0][i][1].Format = secsFormat;
                item[0][i][1].Value = ecList[i].Value; 
            }

            return secsMessage;
        }



        /// <summary>
        /// New Equipment Constant Acknowledge Message (S2F16)
        /// </summary>
        /// <param name="eac">New Equipment Constant Acknowledge code</param>
        /// <returns>SECsMessage object</returns>
        public SECsMessage NewEquipmentConstantAcknowledge(byte eac)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(false, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function16_NewEquipmentConstantAcknowledge);
            secsMessage.Name = "New Equipment Constant Acknowledge (ECA)";
            SECsDataItem item = secsMessage.DataItem;
            item.Add();
            item[0].Format = SECsFormat.Binary;
            // The acknowledge code is sent as a one-byte binary item.
            item[0].Value = new byte[] { eac };

            return secsMessage;
        }

        /// <summary>    	    
        /// Sent from the Host to the Equipment and expects an S2F18 response message.
        /// </summary>
        /// <returns>SECsMessage object</returns>
        public SECsMessage DateTimeRequest()
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(true, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function17_DateTimeRequest);
            secsMessage.Name = "Date Time Request";
            return secsMessage;
        }

        /// <summary>    	    
        /// Response to S2F17
        /// Secs Element will Contain Equipment time.
        /// </summary>
        /// <returns>SECsMessage object</returns>
        public SECsMessage DateTimeData()
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(false, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function18_DateTimeData);
            secsMessage.Name = "Date and Time set request";

            SECsDataItem item = secsMessage.DataItem;
            item.Add("TIME");

            item["TIME"].Format = SECsFormat.Ascii;
            StringBuilder sb = new StringBuilder();
            DateTime now = DateTime.Now;

            // The 16-digit form, for example 2024061512304500, ends in a fixed "00" for the
            // centiseconds. Otherwise a 12-digit two-digit-year form such as 240615123045 is used.
            if (base.EquipmentModel.Clock.timeFormat == TimeFormatType.yyyymmddhhmmsscc)
            {
                // Every part comes from the one reading above, and the parts are concatenated
                // with no separators.
                sb.Append(now.ToString("yyyy"));
                sb.Append(now.ToString("MM"));
                sb.Append(now.ToString("dd"));
                // HH gives the 24-hour clock, so afternoon times are not confused with morning
                // ones.
                sb.Append(now.ToString("HH"));
                sb.Append(now.ToString("mm"));
                sb.Append(now.ToString("ss"));
                sb.Append("00");
            }
            else
            {
                sb.Append(now.ToString("yy"));
                sb.Append(now.ToString("MM"));
                sb.Append(now.ToString("dd"));
                sb.Append(now.ToString("HH"));
                sb.Append(now.ToString("mm"));
                sb.Append(now.ToString("ss"));
            }

            item["TIME"].Value = sb.ToString();

            return secsMessage;
        }

        /// <summary>    	    
        /// Remote commands for which no response is specified nor desired.
        /// Reply is Remote Command Acknowledge.
        /// </summary>
        /// <param name="commandName">Remote Command Name as defined in RemoteCommand XML</param>
        /// <returns>SECsMessage object</returns>
        public SECsMessage RemoteCommand(string commandName)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(true, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function21_RemoteCommandSend);

            // An empty string from the lookup means the logical name is not in the S2F21 list.
            string cmdId = GetRcmdIdByLogicalName(commandName);

            if (cmdId == string.Empty)
            {
                throw new CommandNotDefinedException(commandName); 
            }

            secsMessage.Name = "Remote Command Send";
            SECsDataItem item = secsMessage.DataItem;
            item.Add();
            item[0].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.rcmd;
            item[0].Value = GetRcmdIdByLogicalName(commandName);
            // The logical name is carried in Tag, while Value holds the configured command id that
            // is actually sent.
            item[0].Tag = commandName;

            return secsMessage;
        }

        /// <summary>    	    
        /// Acknowledge for S2F21.
        /// </summary>
        /// <param name="cmda">Command Acknowledge</param>
        /// <returns>SECsMessage object</returns>
        public SECsMessage RemoteCommandAcknowledge(int cmda)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(false, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function22_RemoteCommandAcknowledge);
            secsMessage.Name = "Remote Command Send";
            secsMessage.DataItem.Add("CMDA");
            // Unlike the other acknowledges, CMDA is sent as a U4 integer, not a single binary
            // byte.
            secsMessage.DataItem["CMDA"].Format = SECsFormat.U4;
            secsMessage.DataItem["CMDA"].Value = cmda;

            return secsMessage;
        }

        /// <summary>
        /// Trace Initialize Acknowledge
        /// </summary>
        /// <param name="tiaack">tiaack</param>
        /// <returns>SECsMessage object</returns>
        public SECsMessage TraceInitializeAcknowledge(byte tiaack)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(false, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function24_TraceInitializeAcknowledge);
            secsMessage.Name = "Trace Initialize Acknowledge (TIA";
            SECsDataItem item = secsMessage.DataItem;
            item.Add();
            item[0].Format = SECsFormat.Binary;
            item[0].Value = new byte[] { tiaack };

            return secsMessage;
        }

        /// <summary>    	    
        /// Host uses this message to ask Equipment for configuration description of the particular Equipment.<br/>
        /// Response is S2F30,If ECIDs are not provided in SECsDataItem then return all the ECDs.
        /// </summary>
        /// <returns>SECsMessage object</returns>
        public SECsMessage EquipmentConstantNamelist()
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(true, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function29_EquipmentConstantNamelist);
            secsMessage.Name = "Equipment Constant Namelist Request";
            SECsDataItem item = secsMessage.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;

            for (int i = 0; i < base.EquipmentModel.EquipmentConstants.Count; i++)
            {
                item[0].Add();
                item[0][i].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.ecid;
                item[0][i].Name = base.EquipmentModel.EquipmentConstants[i].logicalName;                
                item[0][i].Value = base.EquipmentModel.EquipmentConstants[i].id;
            }
            return secsMessage;
        }


        /// <summary>    	    
        /// This message is used by the Host to fetch description about the EC provided. <br/>
        /// Response is S2F30.
        /// </summary>
        /// <param name="ecNameList">SECsDataItemCollection containing ECIDs.</param>
        /// <returns>SECsMessage object</returns>
        public SECsMessage EquipmentConstantNamelist(SECsDataItem ecNameList)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(true, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function29_EquipmentConstantNamelist);
            secsMessage.Name = "Equipment Constant Namelist Request";

            SECsDataItem item = secsMessage.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;

            // The check runs after the outer list is added. That order makes no difference,
            // because the exception discards the message.
            if (ecNameList.Count == 0)
            {
                throw new EmptyListException("ecNameList is empty");
            }

            for (int i = 0; i < ecNameList.Count; i++)
            {
                item[0].Add();
                item[0][i].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.ecid;
                SECsFormat secsFormat;
                long id = base.GetEcIdByLogicalName(ecNameList[i].Name, out secsFormat);
                item[0][i].Name = ecNameList[i].Name;
                item[0][i].Value = id.ToString();

                if (id == -1)
                {
                    throw new ItemNotDefinedException("Equipment Constants", ecNameList[i].Name);
                }
            }

            return secsMessage;
        }


        /// <summary>    	    
        /// This message is used to send the details of requested ECs.The details are<br/>
        /// ECID,ECNAME,ECMIN,ECMAX,ECDEF,UNIT.
        /// </summary>
        /// <returns>SECsMessage object</returns>
        public SECsMessage EquipmentConstantNamelistReply()
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(false, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function30_EquipmentConstantNamelist);
            secsMessage.Name = "Equipment Constant Namelist (ECN)";
            SECsDataItem item = secsMessage.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;

            // This walks ECIDCollection, the typed ECID entries, instead of the constant list used
            // by the other builders, so ECMIN, ECMAX and UNITS are available.
            for (int i = 0; i < base.EquipmentModel.EquipmentConstants.ECIDCollection.Count; i++)
            {
                var ecid = base.EquipmentModel.EquipmentConstants.ECIDCollection[i];
                // Each entry keeps the fixed order ECID, ECNAME, ECMIN, ECMAX, ECDEF, UNITS.
                item[0].AddList();
                item[0][i].Add("ECID", ecid.id, (SECsFormat)base.EquipmentModel.SecsItemFormats.ecid);
                item[0][i].Add("ECNAME", ecid.logicalName, SECsFormat.Ascii);
                item[0][i].Add("ECMIN", ecid.min, (SECsFormat)base.EquipmentModel.SecsItemFormats.ecmin);
                item[0][i].Add("ECMAX", ecid.max, (SECsFormat)base.EquipmentModel.SecsItemFormats.ecmax);
                // The default is sent in the constant's own value type. The min and max use the
                // formats configured for them.
                item[0][i].Add("ECDEF", ecid.value, (SECsFormat) System.Enum.Parse(typeof(SECsFormat), ecid.valueType.ToString(), true));
                item[0][i].Add("UNITS", ecid.units, SECsFormat.Ascii);
            }

            return secsMessage;
        }


        /// <summary>    	    
        /// This message is used to send the details of requested ECs.The details are<br/>
        /// ECID,ECNAME,ECMIN,ECMAX,ECDEF,UNIT.
        /// </summary>
        /// <param name="ecList">Contains ECIDs for which details are required</param>
        /// <returns>SECsMessage object</returns>
        public SECsMessage EquipmentConstantNamelistReply(SECsDataItem ecList)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(false, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function30_EquipmentConstantNamelist);
            secsMessage.Name = "Equipment Constant Namelist (ECN)";

            SECsDataItem item = secsMessage.DataItem;
            item.Add();
            item[0].Format = SECsFormat.List;

            for (int i = 0; i < ecList.Count; i++)
            {
                // Looks up each requested ECID as a number. A miss returns null, not an exception.
                ECID ec = GetEquipmentConstantById(ecList[i].ToLong());
                item[0].AddList();

                if (ec != null)
                {
                    item[0][i].Add("ECID", ec.id, (SECsFormat)base.EquipmentModel.SecsItemFormats.ecid);
                    item[0][i].Add("ECNAME", ec.logicalName, SECsFormat.Ascii);
                    item[0][i].Add("ECMIN", ec.min, (SECsFormat)base.EquipmentModel.SecsItemFormats.ecmin);
                    item[0][i].Add("ECMAX", ec.max, (SECsFormat)base.EquipmentModel.SecsItemFormats.ecmax);
                    item[0][i].Add("ECDEF", ec.value, (SECsFormat)System.Enum.Parse(typeof(SECsFormat), ec.valueType.ToString(), true));
                    item[0][i].Add("UNITS", ec.units, SECsFormat.Ascii);
                }
                else
                {
                    item[0][i].Add("ECID", ecList[i].ToLong(), (SECsFormat)base.EquipmentModel.SecsItemFormats.ecid);
                    item[0][i].Add("ECNAME", "", SECsFormat.Ascii);
                    item[0][i].Add("ECMIN", "", SECsFormat.Ascii);
                    item[0][i].Add("ECMAX", "", SECsFormat.Ascii);
                    item[0][i].Add("ECDEF", "", SECsFormat.Ascii);
                    item[0][i].Add("UNITS", "", SECsFormat.Ascii);
                }
            }

            return secsMessage;
        }

        /// <summary>    	    
        /// Sent from the Host to the Equipment to synchronize the Equipment time of day clock to the Host.<br/>
        /// Response is S2F32.
        /// </summary>
        /// <returns>SECsMessage object</returns>
        public SECsMessage DateTimeSetRequest()
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(true, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function31_DateTimeSetRequest);
            secsMessage.Name = "Date and Time set request";

            #region Fill Data for DateTimeSetRequest

            SECsDataItem item = secsMessage.DataItem;
            item.Add("TIME");

            item["TIME"].Format = SECsFormat.Ascii;
            StringBuilder sb = new StringBuilder();
            DateTime now = DateTime.Now;

            if (base.EquipmentModel.Clock.timeFormat == TimeFormatType.yyyymmddhhmmsscc)
            {
                sb.Append(now.ToString("yyyy"));
                sb.Append(now.ToString("MM"));
                sb.Append(now.ToString("dd"));
                sb.Append(now.ToString("HH"));
                sb.Append(now.ToString("mm"));
                sb.Append(now.ToString("ss"));
                sb.Append("00");
            }
            else
            {
                sb.Append(now.ToString("yy"));
                sb.Append(now.ToString("MM"));
                sb.Append(now.ToString("dd"));
                sb.Append(now.ToString("HH"));
                sb.Append(now.ToString("mm"));
                sb.Append(now.ToString("ss"));
            }

            item["TIME"].Value = sb.ToString();

            #endregion //Fill Data for DateTimeSetRequest

            return secsMessage;
        }

        /// <summary>    	    
        /// This message is used by Host as a response for S2F41 command.
        /// </summary>
        /// <param name="HCACK">The command acknowledge of a Host Command</param>
        /// <param name="invalidParameters">CommandParameterCollection containing invalid command parameters of the Host Command</param>
        /// <returns>SECsMessage object</returns>
        [Obsolete("Replaced with HostCommandAcknowledge(string logicalName, byte HCACK, CommandParameterCollection invalidParameters)")]
        public SECsMessage HostCommandAcknowledge(byte HCACK, CommandParameterCollection  invalidParameters)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(false, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function42_HostCommandAcknowledge);
            secsMessage.Name = "Host Command Acknowledge (HCA)";
            SECsDataItem item = secsMessage.DataItem;
            // Body layout: L[ HCACK, L[ L[CPNAME, CPACK] ... ] ]. The inner list is sent empty
            // when invalidParameters is null or has no entries.
            item.AddList();
            item["Ln"].Add("HCACK");
            item["Ln"]["HCACK"].Format = SECsFormat.Binary;
            item["Ln"]["HCACK"].Value = new byte[] { HCACK };

            item["Ln"].AddList();

            if (invalidParameters != null)
            {
                for (int i = 0; i < invalidParameters.Count; i++)
                {
                    CommandParameter parameter = invalidParameters[i];
                    item["Ln"]["Ln"].AddList();
                    item["Ln"]["Ln"][i].Add("CPNAME", parameter.name, (SECsFormat)base.EquipmentModel.SecsItemFormats.cpname);
                    item["Ln"]["Ln"][i].Add("CPACK");
                    item["Ln"]["Ln"][i]["CPACK"].Format = SECsFormat.Binary;
                    // Convert.ToByte throws when ack does not fit in a byte, which aborts the
                    // message.
                    item["Ln"]["Ln"][i]["CPACK"].Value = new byte[] { Convert.ToByte(parameter.ack) };
                }
            }

            return secsMessage;
        }

        /// <summary>    	    
        /// This message is used by Host as a response for S2F41 command.
        /// </summary>
        /// <param name="logicalName">Logical name of the command</param>
        /// <param name="HCACK">The command acknowledge of a Host Command</param>
        /// <param name="invalidParameters">CommandParameterCollection containing invalid command parameters of the Host Command</param>
        /// <returns></returns>
        public SECsMessage HostCommandAcknowledge(string logicalName, byte HCACK, CommandParameterCollection invalidParameters)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(false, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function42_HostCommandAcknowledge);
            secsMessage.Name = "Host Command Acknowledge (HCA)";
            SECsDataItem item = secsMessage.DataItem;
            item.AddList();
            item["Ln"].Add("HCACK");
            item["Ln"]["HCACK"].Format = SECsFormat.Binary;
            item["Ln"]["HCACK"].Value = new byte[] { HCACK };

            item["Ln"].AddList();

            // Used to turn each invalid parameter's logical name into the wire name configured for
            // this command.
            S2F41Command command = GetHcmdByLogicalName(logicalName);

            if (invalidParameters != null)
            {
                for (int i = 0; i < invalidParameters.Count; i++)
                {
                    // The parameter is looked up by logical name in the configured command, if any.
                    CommandParameter parameter = command?.parameters[invalidParameters[i].logicalName];
                    item["Ln"]["Ln"].AddList();

                    if (parameter != null)
                    {
                        item["Ln"]["Ln"][i].Add("CPNAME", parameter.name, (SECsFormat)base.EquipmentModel.SecsItemFormats.cpname);
                    }
                    else
                    {
                        item["Ln"]["Ln"][i].Add("CPNAME", invalidParameters[i].logicalName, (SECsFormat)base.EquipmentModel.SecsItemFormats.cpname);
                    }
                    
                    item["Ln"]["Ln"][i].Add("CPACK");
                    item["Ln"]["Ln"][i]["CPACK"].Format = SECsFormat.Binary;
                    item["Ln"]["Ln"][i]["CPACK"].Value = new byte[] { Convert.ToByte(invalidParameters[i].ack) };
                }
            }

            return secsMessage;
        }

        /// <summary>
        /// This message is used by Host as a response for S2F49 remote command.
        /// </summary>
        /// <param name="commandLogicalName">Command logical name</param>
        /// <param name="HCACK">The command acknowledge of a Host Command</param>
        /// <param name="invalidParameters">CommandParameterCollection containing invalid command parameters of the Host Command</param>
        /// <returns></returns>
        public SECsMessage EnhancedRemoteCommandAcknowledge(string commandLogicalName, byte HCACK, CommandParameterCollection invalidParameters)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(false, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function50_EHostCommandAcknowledge);
            secsMessage.Name = "Host Command Acknowledge (HCA)";
            SECsDataItem item = secsMessage.DataItem;
            item.AddList();
            item["Ln"].Add("HCACK");
            item["Ln"]["HCACK"].Format = SECsFormat.Binary;
            item["Ln"]["HCACK"].Value = new byte[] { HCACK };

            item["Ln"].AddList();

            // Same structure as the S2F42 acknowledge, but the parameters come from the S2F49 list
            // and each status is named CPEACK.
            S2F49Command command = GetEnRcmdByLogicalName(commandLogicalName);

            if (invalidParameters != null)
            {
                for (int i = 0; i < invalidParameters.Count; i++)
                {
                    CommandParameter parameter = command?.parameters[invalidParameters[i].logicalName];
                    item["Ln"]["Ln"].AddList();

                    if (parameter != null)
                    {
                        item["Ln"]["Ln"][i].Add("CPNAME", parameter.name, (SECsFormat)base.EquipmentModel.SecsItemFormats.cpname);
                    }
                    else
                    {
                        item["Ln"]["Ln"][i].Add("CPNAME", invalidParameters[i].logicalName, (SECsFormat)base.EquipmentModel.SecsItemFormats.cpname);
                    }

                    item["Ln"]["Ln"][i].Add("CPEACK");
                    item["Ln"]["Ln"][i]["CPEACK"].Format = SECsFormat.Binary;
                    item["Ln"]["Ln"][i]["CPEACK"].Value = new byte[] { Convert.ToByte(invalidParameters[i].ack) };
                }
            }

            return secsMessage;
        }

        /// <summary>    	    
        /// Message used to acknowledge the request message S2F31.
        /// </summary>
        /// <param name="TIACK">Time and Date Acknowledge Code</param>
        /// <returns>
        /// Always true if the parameter is provided, otherwise returns message with empty Dataitem.<br/>
        /// TIACK=0, [Command Performed Ok],Time Set, receiving Time set ok.<br/>
        /// TIACK=1, [Permission does not allow Time Set for equipment]<br/>
        /// TIACK=2, [Equipment uncable of setting Time]
        /// </returns>
        public SECsMessage DateTimeSetReply(byte TIACK)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(false, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function32_DateTimeSetReply);
            secsMessage.Name = "Acknowledge the receipt of time and date.";

            #region FillData for DateTimeSetReply

            SECsDataItem item = secsMessage.DataItem;
            item.Add("TIACK");
            item["TIACK"].Format = SECsFormat.Binary;
            item["TIACK"].Value = new byte[] { TIACK };

            #endregion //FillData for DateTimeSetReply

            return secsMessage;
        }

        #region Overloaded DateTimeSetRequest

        /// <summary>
        /// Sent from the Host to the Equipment to synchronize the Equipment time of day clock to the Host.
        /// Response is S2F32.
        /// </summary>
        /// <param name="dateTime">provides the date and time to synchronize</param>
        /// <returns>SECsMessage object</returns>
        public SECsMessage DateTimeSetRequest(DateTime dateTime)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(true, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function31_DateTimeSetRequest);
            secsMessage.Name = "Date and Time set request";

            #region Fill Data for DateTimeSetRequest

            SECsDataItem item = secsMessage.DataItem;
            item.Add("TIME");

            item["TIME"].Format = SECsFormat.Ascii;
            StringBuilder sb = new StringBuilder();

            // Same layout as the parameterless overload, except every part comes from one
            // DateTime. The parts therefore always agree with each other.
            if (base.EquipmentModel.Clock.timeFormat == TimeFormatType.yyyymmddhhmmsscc)
            {
                sb.Append(dateTime.ToString("yyyy"));
                sb.Append(dateTime.ToString("MM"));
                sb.Append(dateTime.ToString("dd"));
                sb.Append(dateTime.ToString("HH"));
                sb.Append(dateTime.ToString("mm"));
                sb.Append(dateTime.ToString("ss"));
                // The caller's milliseconds are dropped, and centiseconds are always sent as "00".
                sb.Append("00");
            }
            else
            {
                sb.Append(dateTime.ToString("yy"));
                sb.Append(dateTime.ToString("MM"));
                sb.Append(dateTime.ToString("dd"));
                sb.Append(dateTime.ToString("HH"));
                sb.Append(dateTime.ToString("mm"));
                sb.Append(dateTime.ToString("ss"));
            }

            item["TIME"].Value = sb.ToString();

            #endregion //Fill Data for DateTimeSetRequest

            return secsMessage;
        }

        #endregion //Overloaded Method

        /// <summary>    	    
        /// Host sends all the reports ID and related Variables ID.  For the Event Notifications defined.
        /// </summary>
        /// <param name="defineReportType"></param>
        /// <returns>SECsMessage object</returns>
        public SECsMessage DefineReports(DefineReportType defineReportType)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(true, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function33_DefineReports);

            // Both branches build the same header. Only the define branch fills the report list.
            if (defineReportType == DefineReportType.DeleteReports)
            {
                secsMessage.Name = "Delete All Reports";
                SECsDataItem item = secsMessage.DataItem;
                item.Add();
                item[0].Format = SECsFormat.List;

                item[0].Add("DATAID");
                item[0]["DATAID"].Format =  (SECsFormat)base.EquipmentModel.SecsItemFormats.dataid;
                item[0]["DATAID"].Value = base.GetDataId();
                // An empty report list with a DATAID asks the equipment to delete all reports.
                item[0].Add("Ln");
                item[0]["Ln"].Format = SECsFormat.List;
            }
            else
            {
                secsMessage.Name = "Define All Reports";
                SECsDataItem item = secsMessage.DataItem;
                item.Add();
                item[0].Format = SECsFormat.List;

                item[0].Add("DATAID");
                item[0]["DATAID"].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.dataid;
                item[0]["DATAID"].Value = base.GetDataId();
                item[0].Add("Ln");
                item[0]["Ln"].Format = SECsFormat.List;

                // Every configured report is sent as L[RPTID, L[VID ...]], in the order of the
                // RPTID collection.
                for (int i = 0; i < base.EquipmentModel.DataCollections.RPTIDs.Count; i++)
                {
                    item[0]["Ln"].Add();
                    item[0]["Ln"][i].Format = SECsFormat.List;
                    string tag = "RPTID" + i.ToString();
                    item[0]["Ln"][i].Add(tag);
                    item[0]["Ln"][i][0].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.rptid;
                    item[0]["Ln"][i][0].Value = base.EquipmentModel.DataCollections.RPTIDs[i].id;
                    item[0]["Ln"][i].Add();
                    item[0]["Ln"][i][1].Format = SECsFormat.List;

                    for (int j = 0; j < base.EquipmentModel.DataCollections.RPTIDs[i].ReportVariableCollection.Count; j++)
                    {
                        ReportVariable reportVariable = base.EquipmentModel.DataCollections.RPTIDs[i].ReportVariableCollection[j];
                        item[0]["Ln"][i][1].Add();

                        // Each variable ID is encoded in the format configured for its kind:
                        // status variable, equipment constant, or otherwise data variable.
                        if (reportVariable.varType == SecsVariableType.StatusVariable)
                        {
                            item[0]["Ln"][i][1][j].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.svid;
                        }
                        else if(reportVariable.varType == SecsVariableType.EquipmentConstant)
                        {
                            item[0]["Ln"][i][1][j].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.ecid;
                        }
                        else
                        {
                            item[0]["Ln"][i][1][j].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.ddid;
                        }

                        // The id is passed as text, and the item format set above decides its
                        // encoding.
                        item[0]["Ln"][i][1][j].Value = reportVariable.id.ToString();
                    }
                }
            }

            return secsMessage;
        }



        /// <summary>    	    
        /// Empty acknowledgement message.
        /// </summary>
        /// <param name="DRACK">Define Report Acknowledge Code</param>
        /// <returns>
        /// Always true if the parameter is provided, otherwise returns message with empty Dataitem.<br/>
        /// DRACK=0, Defines Reports performed Ok<br/>
        /// DRACK=1 Insufficient space to define new report<br/>
        /// DRACK=2 Invalid format<br/>
        /// DRACK=3 At least one RPTID is already defined<br/>
        /// DRACK=4 At least one VID is already defined<br/>
        /// DRACK=5 Command Failed(Unknown RPTID)<br/>
        /// DRACK=6 Command Failed(Unknown VID)<br/>
        /// DRACK=64 Busy, Command Declined
        /// </returns>
        public SECsMessage DefineReportAcknowledge(byte DRACK)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(false, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function34_DefineReportAcknowledge);
            secsMessage.Name = "Define Report Acknowledge (DRA)";
            secsMessage.DataItem.Add("DRACK");
            // The acknowledge code is sent as a one-byte binary item.
            secsMessage.DataItem[0].Format = SECsFormat.Binary;
            secsMessage.DataItem[0].Value = new byte[] { DRACK };

            return secsMessage;
        }

        /// <summary>    	    
        /// Host sends all the report IDs which are to be associated with the Collection Events ID.
        /// </summary>
        /// <param name="linkEventReportType">Enumeration for LinkEventReport operation to perform</param>
        /// <returns>SECsMessage object</returns>
        public SECsMessage LinkEventReport(LinkEventReportType linkEventReportType)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(true, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function35_LinkEventReport);

            if (linkEventReportType == LinkEventReportType.UnlinkEventReports)
            {
                secsMessage.Name = "Unlink Event Report";
                SECsDataItem item = secsMessage.DataItem;
                item.Add();
                item[0].Format = SECsFormat.List;

                item[0].Add("DATAID");
                item[0]["DATAID"].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.dataid;
                // Every define, link and unlink message takes a DATAID from the base class.
                item[0]["DATAID"].Value = base.GetDataId();

                item[0].Add("Ln");
                item[0]["Ln"].Format = SECsFormat.List;

                // Unlinking sends every configured CEID with an empty RPTID list, which clears its
                // links.
                for (int i = 0; i < base.EquipmentModel.DataCollections.CEIDs.Count; i++)
                {
                    item[0]["Ln"].Add();
                    item[0]["Ln"][i].Format = SECsFormat.List;

                    item[0]["Ln"][i].Add("CEID" + i.ToString());
                    item[0]["Ln"][i][0].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.ceid;
                    item[0]["Ln"][i][0].Value = base.EquipmentModel.DataCollections.CEIDs[i].id;
                    item[0]["Ln"][i].Add();
                    item[0]["Ln"][i][1].Format = SECsFormat.List;
                }
            }
            else
            {
                secsMessage.Name = "Link Event Report";
                SECsDataItem item = secsMessage.DataItem;
                item.Add();
                item[0].Format = SECsFormat.List;

                item[0].Add("DATAID");
                item[0]["DATAID"].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.dataid;
                item[0]["DATAID"].Value = base.GetDataId();

                item[0].Add("Ln");
                item[0]["Ln"].Format = SECsFormat.List;

                for (int i = 0; i < base.EquipmentModel.DataCollections.CEIDs.Count; i++)
                {
                    item[0]["Ln"].Add();
                    item[0]["Ln"][i].Format = SECsFormat.List;

                    item[0]["Ln"][i].Add("CEID" + i.ToString());
                    item[0]["Ln"][i][0].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.ceid;
                    item[0]["Ln"][i][0].Value = base.EquipmentModel.DataCollections.CEIDs[i].id;
                    item[0]["Ln"][i].Add();
                    item[0]["Ln"][i][1].Format = SECsFormat.List;

                    // Each CEID is sent with every RPTID from its own collection, in collection
                    // order.
                    for (int j = 0; j < base.EquipmentModel.DataCollections.CEIDs[i].RPTIDCollection.Count; j++)
                    {
                        RPTIDType rptid = base.EquipmentModel.DataCollections.CEIDs[i].RPTIDCollection[j];
                        item[0]["Ln"][i][1].Add();
                        item[0]["Ln"][i][1][j].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.rptid;
                        item[0]["Ln"][i][1][j].Value = rptid.id;
                    }
                }
            }

            return secsMessage;
        }

        /// <summary>    	    
        /// Empty acknowledgement message.
        /// </summary>
        /// <param name="LRACK">Collection Event acknowledge Code</param>
        /// <returns>
        /// Always true if the parameter is provided, otherwise returns message with empty Dataitem.<br/>
        /// LRACK=0 Linked Event Reports successfully<br/>
        /// LRACK=1 Unlinked Event Reports successfully<br/> 
        /// LRACK=2 Insufficient space to link new event reports<br/>
        /// LRACK=3 At least one CEID is already defined<br/>
        /// LRACK=4 Command Failed(Unknown CEID)<br/>
        /// LRACK=5 Command Failed(Unknown RPTID)<br/>
        /// LRACK=64 Busy, Command Declined
        /// </returns>
        public SECsMessage LinkEventReportAcknowledge(byte LRACK)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(false, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function36_LinkEventReportAcknowledge);
            secsMessage.Name = "Link Event Report Acknowledge (LERA)";
            secsMessage.DataItem.Add("LRACK");
            secsMessage.DataItem[0].Format = SECsFormat.Binary;
            secsMessage.DataItem[0].Value = new byte[] { LRACK };

            return secsMessage;
        }

        /// <summary>    	    
        /// To enable all the Event Reports the parameter isEnabled should be set to true.<br/>
        /// To disable all the Event Reports the parameter isEnabled should be set to false.
        /// </summary>
        /// <param name="isEnabled">Flag for enabling/disabling Event Report</param>
        /// <returns>SECsMessage object</returns>
        public SECsMessage EnableEventReport(bool isEnabled)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(true, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function37_EnableDisableEventReport);

            if (isEnabled)
            {
                secsMessage.Name = "Enable all Event Reports";
            }
            else
            {
                secsMessage.Name = "Disable all Event Reports";
            }

            SECsDataItem item = secsMessage.DataItem;
            item.Add("Ln");
            item["Ln"].Format = SECsFormat.List;
            item["Ln"].Add("CEED");
            item["Ln"]["CEED"].Format = SECsFormat.Boolean;
            item["Ln"]["CEED"].Value = isEnabled;
            // An empty CEID list means the CEED flag applies to every collection event.
            item["Ln"].Add("Ln");
            item["Ln"]["Ln"].Format = SECsFormat.List;

            return secsMessage;
        }

        /// <summary>    	    
        /// To enable the event notifications provide adequate eventList, so for particular CEid it is going to send the reports which ar e defined.<br/>
        /// To disable the event notifications provide adequate eventList, so for particular CEid it is going to send the reports which ar e defined.
        /// </summary>
        /// <param name="eventList">BCollection of enabled/disabled collection events, each item containing Name as the Collection Event Logical Name
        /// and value translating to 1(Bool Value true) or 0(Bool Value false)</param>
        /// <param name="isEnabled">Flag for enabling/disabling Event Report</param>
        /// <returns>SECsMessage object</returns>
        public SECsMessage EnableEventReport(SECsDataItem eventList, bool isEnabled)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(true, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function37_EnableDisableEventReport);

            // An empty list here would act on all events. That is left to EnableEventReport(bool),
            // so it is refused.
            if (eventList.Count == 0)
            {
                throw new EmptyListException("eventList contains an empty list! To enable/disable all alarm use EnableEventReport(bool) method instead");
            }

            if (isEnabled)
            {
                secsMessage.Name = "Enable Event Reports";
            }
            else
            {
                secsMessage.Name = "Disable Event Reports";
            }

            SECsDataItem item = secsMessage.DataItem;
            item.Add("Ln");
            item["Ln"].Format = SECsFormat.List;
            item["Ln"].Add("CEED");
            item["Ln"]["CEED"].Format = SECsFormat.Boolean;
            item["Ln"]["CEED"].Value = isEnabled;
            item["Ln"].Add("Ln");
            item["Ln"]["Ln"].Format = SECsFormat.List;

            for(int i = 0; i < eventList.Count; i++)
            {
                item["Ln"]["Ln"].Add();
                item["Ln"]["Ln"][i].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.ceid;
                // Returns -1 for an unknown event. The exception below then discards the message.
                long ceid = base.GetCeIdByLogicalName(eventList[i].Name);
                item["Ln"]["Ln"][i].Name = eventList[i].Name;
                item["Ln"]["Ln"][i].Value = ceid.ToString();

                if (ceid == -1)
                {
                    throw new EventNotDefinedException(eventList[i].Name);
                }
            }

            return secsMessage;
        }

        /// <summary>    	    
        /// Empty acknowledgement message.
        /// </summary>
        /// <param name="ERACK">Event Report Acknowledge Code</param>
        /// <returns>
        /// Always true if the parameter is provided, otherwise returns message with empty Dataitem.<br/>
        /// ERACK=0 Enabled Event Reports successfully<br/>
        /// ERACK=1 Disabled Event Reports successfully<br/> 
        /// ERACK=2 Command Failed (Unknown CEID)<br/>
        /// ERACK=64 Busy, Command Declined
        /// </returns>
        public SECsMessage EnableEventReportAcknowledgement(byte ERACK)
        {
            SECsMessage secsMessage = MessageBase.CreateMessage(false, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function38_EnableDisableEventReportAcknowledge);
            secsMessage.Name = "Enable/Disable Event Report Acknowledge (EERA)";
            secsMessage.DataItem.Add("ERACK");
            secsMessage.DataItem["ERACK"].Format = SECsFormat.Binary;
            secsMessage.DataItem["ERACK"].Value = new byte[] { ERACK };

            return secsMessage;
        }

        /// <summary>    	    
        /// Used to invoke the Host Command, getting the parameters from the commandParameters Collection.
        /// </summary>
        /// <param name="logicalName">Host Command Logical Name to invoke</param>
        /// <param name="commandParameters">Collection containing Command Parameters (Name Collection is instance of ExecutableCommandParameterCollection)
        /// to execute the Host Command</param>
        /// <returns>SECsMessage object</returns>
        public SECsMessage HostCommand(string logicalName, SECsDataItem commandParameters)
        {
            // The command must exist in the S2F41 list. Otherwise the id lookup would yield an
            // empty RCMD.
            if (!QueryHostCommand(logicalName))
            {
                throw new CommandNotDefinedException(logicalName);
            }

            SECsMessage secsMessage = MessageBase.CreateMessage(true, eStream.Stream2_EquipmentControlDiagnostic, eFunction.Function41_HostCommandsend);
            string hostCmd = GetHcmdIdByLogicalName(logicalName);
            secsMessage.Name = "Host Command Send";
            SECsDataItem item = secsMessage.DataItem;
            item.Add("Ln");
            item[0].Format = SECsFormat.List;

            item[0].Add("RCMD");
            item[0][0].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.rcmd;
            item[0][0].Value = hostCmd;
            item[0][0].Tag = logicalName;
            item[0].Add("Ln");
            item[0][1].Format = SECsFormat.List;

            // Each parameter becomes L[CPNAME, CPVAL]. The wire name comes from the input Tag, the
            // logical name goes into the new Tag, and CPVAL keeps the caller's format.
            for (int i = 0; i < commandParameters.Count; i++)
            {
                item[0][1].Add("Ln");
                item[0][1][i].Format = SECsFormat.List;
                item[0][1][i].Add("CPNAME");
                item[0][1][i][0].Format = (SECsFormat)base.EquipmentModel.SecsItemFormats.cpname;
                item[0][1][i][0].Tag = commandParameters[i].Name;
                item[0][1][i][0].Value = commandParameters[i].Tag;
                item[0][1][i].Add("CPVAL");
                item[0][1][i][1].Format = commandParameters[i].Format; 
                item[0][1][i][1].Value = commandParameters[i].Value;
            }

            return secsMessage;
        }

        /// <summary>
        /// Matches on logical name, not on the configured command name.
        /// </summary>
        private bool QueryHostCommand(string commandName)
        {
            for (int i = 0; i < base.EquipmentModel.RemoteCommand.S2F41.Count; i++)
            {
                if (base.EquipmentModel.RemoteCommand.S2F41[i].logicalName == commandName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check whether command exists in S2F21
        /// </summary>
        /// <param name="commandName">Command Name</param>
        /// <returns></returns>
        private bool QueryRemoteCommand(string commandName)
        {
            for (int i = 0; i < base.EquipmentModel.RemoteCommand.S2F21.Count; i++)
            {
                if (base.EquipmentModel.RemoteCommand.S2F21[i].name == commandName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns existing command name and the required parameters for the Particular Command.
        /// </summary>
        /// <param name="commandName">CommandParameterName</param>
        /// <returns>S2F41 Host Command list.For eg:For EQUIP DOWN,it returns.<br/>
        /// SC: SC, [SYSTEM_LOCAL][RECIPE_INCOMPLETE][RECIPE_SKIP_WAFER]<br/>
        /// CONTROL_TYPE	: 1076<br/>
        /// RECIPE_FORMATTING	: C:\Destination\Afb_Amber.Rcp<br/>
        /// RECIPE_INCOMPLETE	: 0<br/>
        /// RECIPE_SKIP_WAFER	: 0
        /// </returns>
        public SECsDataItem QueryHostCommandParameters(string commandName)
        {
            // Returns null when no command has this logical name, and an empty item when the
            // command has no parameters.
            for (int i = 0; i < base.EquipmentModel.RemoteCommand.S2F41.Count; i++)
            {
                if (base.EquipmentModel.RemoteCommand.S2F41[i].logicalName == commandName)
                {
                    SECsDataItem item = new SECsDataItem();
                    for (int j = 0; j < base.EquipmentModel.RemoteCommand.S2F41[i].parameters.Count; j++)
                    {
                        CommandParameter parameter = base.EquipmentModel.RemoteCommand.S2F41[i].parameters[j];
                        // Each entry is named by logical name and carries the wire name in Tag.
                        // This is the shape HostCommand expects as its commandParameters input.
                        item.Add(parameter.logicalName);
                        item[j].Tag = parameter.name;
                        item[j].Format = (SECsFormat)parameter.parameterType;
                    }

                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieve ECID object by searching in predefined EC list.
        /// </summary>
        /// <param name="ecid">The Equipment Constant Id</param>
        /// <returns>The ECID object by searching in predefined EC list</returns>
        public ECID GetEquipmentConstantById(long ecid)
        {
            // The first match wins, so duplicate ids in the list hide all later entries.
            for (int i = 0; i < base.EquipmentModel.EquipmentConstants.Count; i++)
            {
                if (base.EquipmentModel.EquipmentConstants[i].id == ecid)
                {
                    return base.EquipmentModel.EquipmentConstants[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Fetch RCMDid based on logicalname from S2F21(Remote Commands)
        /// </summary>
        /// <param name="logicalName">Command logical name</param>
        /// <returns>Command Name(String Value)</returns>
        public string GetRcmdIdByLogicalName(string logicalName)
        {
            // Returns an empty string when nothing matches, and callers test for exactly that
            // value.
            for (int i = 0; i < base.EquipmentModel.RemoteCommand.S2F21.Count; i++)
            {
                if (base.EquipmentModel.RemoteCommand.S2F21[i].logicalName == logicalName)
                {
                    return base.EquipmentModel.RemoteCommand.S2F21[i].name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Fetch Command Logical Name from S2F21 (Commands)
        /// </summary>
        /// <param name="commandId">Command Name</param>
        /// <returns>Command Logical Name</returns>
        public string GetRcmdLogicalById(string commandId)
        {
            for (int i = 0; i < base.EquipmentModel.RemoteCommand.S2F21.Count; i++)
            {
                if (base.EquipmentModel.RemoteCommand.S2F21[i].name == commandId)
                {
                    return base.EquipmentModel.RemoteCommand.S2F21[i].logicalName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// To fetch the corresponding command name in S2F41 based on logical name
        /// </summary>
        /// <param name="logicalName">Command Logical Name</param>
        /// <returns>Command Name</returns>
        public string GetHcmdIdByLogicalName(string logicalName)
        {
            // An empty string means the logical name was not found. The first match wins when
            // names repeat.
            for (int i = 0; i < base.EquipmentModel.RemoteCommand.S2F41.Count; i++)
            {
                if (base.EquipmentModel.RemoteCommand.S2F41[i].logicalName == logicalName)
                {
                    return base.EquipmentModel.RemoteCommand.S2F41[i].name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Fetch Object S2F41Command by name.
        /// </summary>
        /// <param name="commandId">SECSI Command Name</param>
        /// <returns>S2F41Command Object</returns>
        public S2F41Command GetHcmdById(string commandId)
        {
            for (int i = 0; i < base.EquipmentModel.RemoteCommand.S2F41.Count; i++)
            {
                if (base.EquipmentModel.RemoteCommand.S2F41[i].name == commandId)
                {
                    return base.EquipmentModel.RemoteCommand.S2F41[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves Host Command from SECSI using Logical Name
        /// </summary>
        /// <param name="logicalName">Command Logical Name</param>
        /// <returns>S2F41Command Object</returns>
        public S2F41Command GetHcmdByLogicalName(string logicalName)
        {
            // Returns null when nothing matches. HostCommandAcknowledge reads parameters from the
            // result.
            for (int i = 0; i < base.EquipmentModel.RemoteCommand.S2F41.Count; i++)
            {
                if (base.EquipmentModel.RemoteCommand.S2F41[i].logicalName == logicalName)
                {
                    return base.EquipmentModel.RemoteCommand.S2F41[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves Enhanced Remote Command from S2F49 using Name
        /// </summary>
        /// <param name="commandId">Command Name</param>
        /// <returns>S2F49Command Object</returns>
        public S2F49Command GetEnRcmdById(string commandId)
        {
            for (int i = 0; i < base.EquipmentModel.RemoteCommand.S2F49.Count; i++)
            {
                if (base.EquipmentModel.RemoteCommand.S2F49[i].name == commandId)
                {
                    return base.EquipmentModel.RemoteCommand.S2F49[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves Enhanced Remote Command from SECSI using Logical Name
        /// </summary>
        /// <param name="logicalName">Command Logical Name</param>
        /// <returns>S2F49Command Object</returns>
        public S2F49Command GetEnRcmdByLogicalName(string logicalName)
        {
            // Returns null when nothing matches. EnhancedRemoteCommandAcknowledge reads parameters
            // from the result.
            for (int i = 0; i < base.EquipmentModel.RemoteCommand.S2F49.Count; i++)
            {
                if (base.EquipmentModel.RemoteCommand.S2F49[i].logicalName == logicalName)
                {
                    return base.EquipmentModel.RemoteCommand.S2F49[i];
                }
            }

            return null;
        }

    }
}
