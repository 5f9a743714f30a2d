using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Torrozo.Semi.Common;
using Torrozo.Semi.Common.ToolModel;

using Torrozo.Semi.Application.Exceptions;

namespace Torrozo.Semi.Application.MessageServices 
{
    /// <summary>
    /// Represents the S5 alarm reporting service.
    /// </summary>
    [Serializable]
    [ClassInterface(ClassInterfaceType.None),
    Guid("DB9E23D4-17A9-4eac-9EE3-58E17A572E8E")]    
    public class AlarmReportingService : MessageBase, ICOMAlarmReportingService
    {
        #region Constructor
        /// <summary>
        /// Creates a new alarm reporting service class
        /// <para>Only usable in Equipment and HSMS class construction</para>
        /// </summary>
        /// <param name="equipmentModel">Hosting equipment model</param>

        public AlarmReportingService(Equipment equipmentModel) : base(equipmentModel) { }
        #endregion

        #region Public Methods
        /// <summary>
        /// Creates an S5.F1 message structure based on the specified alarm info and its status
        /// </summary>
        /// <param name="alarm">Specifies the alarm object</param>
        /// <param name="alarmSet">Specifies the alarm status, true for set/false for clear</param>
        /// <returns>Returns a new created alarm report message structure</returns>
        public SECsMessage AlarmReportSend(ALID alarm, bool alarmSet)
        {
            // S5.F1 is a primary message, so it asks for a reply (S5.F2).
            SECsMessage alarmReportMessage = CreateMessage(true, 5, 1);

            byte alcd;
            if (alarmSet)
            {
                // Bit 8 (128) of ALCD marks the alarm as set, while the low bits keep the
                // category; for example, category 2 set gives 130 and category 2 cleared gives 2.
                // A category above 127 would overflow the byte, and Convert.ToByte would throw.
                alcd = Convert.ToByte((SECsAlarmCategory)(128 + (int)alarm.category));
            }
            else
            {
                alcd = Convert.ToByte(alarm.category);
            }

            // The body is built as L[ALCD, ALID, ALTX], in this order, so the index 0 below refers
            // to ALCD.
            alarmReportMessage.DataItem.AddList();
            alarmReportMessage.DataItem[0].Add("ALCD");

            alarmReportMessage.DataItem[0][0].Format = SECsFormat.Binary;
            alarmReportMessage.DataItem[0][0].Value = new byte[] { alcd };

            // ALID and ALTX use the formats configured in the equipment model rather than fixed
            // formats.
            alarmReportMessage.DataItem[0].Add("ALID", alarm.id, (SECsFormat)EquipmentModel.SecsItemFormats.alid);
            alarmReportMessage.DataItem[0].Add("ALTX", alarm.description, (SECsFormat)EquipmentModel.SecsItemFormats.altx);

            return alarmReportMessage;
        }

        /// <summary>
        /// Creates an S5.F3 message structure with alarm report status.
        /// </summary>
        /// <param name="isToEnable">Status to enable the alarm report. True if 'enable',false/'disable' to all</param>
        /// <returns>Returns the SECs message structure</returns>
        public SECsMessage EnableAlarm(bool isToEnable)
        {
            SECsMessage enableAlarmMessage = CreateMessage(true, 5, 3);
            byte[] aled;
            if (isToEnable)
            {
                // For ALED, 128 enables the alarm and 0 disables it.
                aled = new Byte[] { 128 };
                enableAlarmMessage.Name = "Enable Alarm Report";
            }
            else
            {
                aled = new Byte[] { 0 };
                enableAlarmMessage.Name = "Disable Alarm Report";
            }

            SECsDataItem structure = enableAlarmMessage.DataItem;
            structure.Add();
            structure[0].Format = SECsFormat.List;

            structure[0].Add("ALED");
            structure[0]["ALED"].Format = SECsFormat.Binary;
            structure[0]["ALED"].Value = aled;
            // The ALID is left without a value; an empty ALID here is meant to apply the enable or
            // disable to every alarm.
            structure[0].Add("ALID");
            structure[0]["ALID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.alid;

            return enableAlarmMessage;
        }

        /// <summary>
        /// Creates a new S5.F4 message structure with alarm acknowledge data.
        /// </summary>
        /// <param name="ackc5">Alarm acknowledge code</param>
        /// <returns>Returns the SECs message structure</returns>
        public SECsMessage EnableAlarmAcknowledge(byte ackc5)
        {
            // S5.F4 is a reply, so it never asks for one in return.
            SECsMessage message = CreateMessage(false, 5, 4);
            message.Name = "Enable/Disable Alarm";

            message.DataItem.Add("ackc5");
            message.DataItem["ackc5"].Format = SECsFormat.Binary;
            message.DataItem["ackc5"].Value = new byte[] { ackc5 };

            return message;
        }

        /// <summary>
        /// Creates an S5.F3 message structure with alarm report status.
        /// </summary>
        /// <param name="alarm">Alarm logical name</param>
        /// <param name="isToEnable">Status to enable the alarm report. True if 'enable'</param>
        /// <returns>Returns the SECs message structure</returns>
        public SECsMessage EnableAlarm(string alarm, bool isToEnable)
        {
            SECsMessage enableAlarmMessage = CreateMessage(true, 5, 3);
            string alarmID = GetAlarmIdByLogicalName(alarm);
            // An unknown logical name is rejected before any body is built, so no partial message
            // leaves this method.
            if (alarmID == string.Empty)
            {
                throw new AlarmNotDefinedException("Requested alarm is not defined in the model! Thread is aborted");
            }

            byte[] aled;
            if (isToEnable)
            {
                aled = new Byte[] { 128 };
                enableAlarmMessage.Name = "Enable Alarm Report";
            }
            else
            {
                aled = new Byte[] { 0 };
                enableAlarmMessage.Name = "Disable Alarm Report";
            }

            SECsDataItem structure = enableAlarmMessage.DataItem;
            structure.Add();
            structure[0].Format = SECsFormat.List;

            structure[0].Add("ALED");
            structure[0]["ALED"].Format = SECsFormat.Binary;
            structure[0]["ALED"].Value = aled;
            structure[0].Add("ALID");
            structure[0]["ALID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.alid;
            // The id is assigned as its decimal string and then formatted by the configured ALID
            // format.
            structure[0]["ALID"].Value = alarmID;


            return enableAlarmMessage;
        }

        /// <summary>
        /// Creates an S5.F5 message structure which requests a list of alarms from equipment.
        /// </summary>
        /// <returns>Returns the SECs message structure</returns>
        public SECsMessage ListAlarms()
        {
            // S5.F5 with an empty body asks for every alarm.
            SECsMessage message = CreateMessage(true, 5, 5);
            message.Name = "List All Alarms";
            return message;
        }

        /// <summary>
        /// Creates an S5.F6 message structure contains alarm data.
        /// </summary>
        /// <param name="alList">Empty SECSDataItem type variable, or list of ALIDs</param>
        /// <returns>Returns the SECs message structure</returns>
        public SECsMessage ListAlarmData(SECsDataItem alList)
        {
            SECsMessage message = CreateMessage(false, 5, 6);
            message.Name = "List Alarm Data (LAD)";

            message.DataItem.AddList();
            // An empty request list means the reply carries every alarm in the model.
            if (alList.Count == 0)
            {
                int i;
                for ( i = 0; i < EquipmentModel.Alarms.Count; i++)
                {
                    ALID alarm = EquipmentModel.Alarms[i];

                    message.DataItem[0].AddList();
                    message.DataItem[0][i].Add("ALCD");
                    message.DataItem[0][i]["ALCD"].Format = SECsFormat.Binary;
                    // Convert.ToByte throws if a category does not fit in a byte.
                    message.DataItem[0][i]["ALCD"].Value = new byte[] { Convert.ToByte(alarm.category) };
                    message.DataItem[0][i].Add("ALID", alarm.id.ToString(), (SECsFormat)EquipmentModel.SecsItemFormats.alid);
                    message.DataItem[0][i].Add("ALTX", alarm.description, SECsFormat.Ascii);
                }
            }
            else
            {
                int i;
                for (i = 0; i < alList.Count; i++)
                {
                    // One entry is added per requested id, even unknown ones, so index i in the
                    // reply stays aligned with index i in the request.
                    message.DataItem[0].AddList();

                    // ToLong is called on each requested item; an item that cannot convert fails
                    // here.
                    long alarmId = alList[i].ToLong();
                    ALID alarm = GetAlarmById(alarmId);
                    if (alarm != null)
                    {
                        message.DataItem[0][i].Add("ALCD");
                        message.DataItem[0][i]["ALCD"].Format = SECsFormat.Binary;
                        message.DataItem[0][i]["ALCD"].Value = new byte[] { Convert.ToByte(alarm.category) };
                        message.DataItem[0][i].Add("ALID", alarm.id.ToString(), (SECsFormat)EquipmentModel.SecsItemFormats.alid);
                        message.DataItem[0][i].Add("ALTX", alarm.description, SECsFormat.Ascii);
                    }
                    else
                    { //send the unregistered alm that host multi-send to us
                        // Unknown ids are echoed back with an empty ALCD and ALTX, so the host can
                        // still see which ids were not recognized.
                        message.DataItem[0][i].Add("ALCD");
                        message.DataItem[0][i]["ALCD"].Format = SECsFormat.Binary;
                        message.DataItem[0][i].Add("ALID", alarmId.ToString(), (SECsFormat)EquipmentModel.SecsItemFormats.alid);
                        message.DataItem[0][i].Add("ALTX");
                        message.DataItem[0][i]["ALTX"].Format = SECsFormat.Ascii;
                    }
                }
            }

            return message;
        }

        /// <summary>
        /// Creates an S5.F5 message structure which requests for specific alarm list from equipment.
        /// <para>ArrayList type is not supported in order to achieve high compatibility between C++.NET objects</para>
        /// </summary>
        /// <param name="alList">SECSDataItem type list of alarm logical names</param>
        /// <returns>Returns the SECs message structure</returns>
        public SECsMessage ListAlarms(SECsDataItem alList)
        {
            // An empty list would produce the same message as ListAlarms(), so this overload
            // refuses it.
            if (alList.Count == 0)
            {
                throw new EmptyListException("alList is empty! To List all available alarms use ListAlarm() method instead");
            }

            SECsMessage message = CreateMessage(true, 5, 5);
            message.Name = "List Alarms";

            SECsDataItem structure = message.DataItem;
            
            for (int i = 0; i < alList.Count; i++)
            {
                // The item name holds the logical name; the item value is ignored.
                string alarmId = GetAlarmIdByLogicalName(alList[i].Name);
                if (alarmId == string.Empty)
                {
                    // Any unknown name aborts the whole request, so no partial list is sent.
                    throw new AlarmNotDefinedException(alList[i].Name);
                }
                // The ALIDs are added as top-level items with no wrapping list, and each item
                // keeps its logical name as its Name.
                structure.Add();
                structure[i].Format = (SECsFormat)EquipmentModel.SecsItemFormats.alid;
                structure[i].Name = alList[i].Name;
                structure[i].Value = alarmId;
            }

            return message;
        }

        /// <summary>
        /// Creates an S5.F7 message structure which requests for enabled alarm list from equipment.
        /// </summary>
        /// <returns>Returns the SECs message structure</returns>
        public SECsMessage ListEnabledAlarms()
        {
            SECsMessage message = CreateMessage(true, 5, 7);
            message.Name = "List All Enabled Alarms";
            return message;
        }

        /// <summary>
        /// Creates an S5.F8 message structure contains enabled alarm data.
        /// </summary>
        /// <param name="alList">Equipment specific alarm list</param>
        /// <returns>Returns the SECs message structure</returns>
        public SECsMessage ListEnabledAlarmsData(SECsDataItem alList)
        {
            SECsMessage message = CreateMessage(false, 5, 8);
            message.Name = "List Enabled Alarm Data (LEAD)";

            message.DataItem.AddList();
            // Each id in alList produces exactly one entry, in the same order; an empty alList
            // gives an empty list.
            for (int i = 0; i < alList.Count; i++)
            {
                message.DataItem[0].AddList();

                long alarmId = alList[i].ToLong();
                ALID alarm = GetAlarmById(alarmId);
                //if alarm found, then send the alarm data
                if (alarm != null)
                {
                    message.DataItem[0][i].Add("ALCD");
                    message.DataItem[0][i]["ALCD"].Format = SECsFormat.Binary;
                    message.DataItem[0][i]["ALCD"].Value = new byte[] { Convert.ToByte(alarm.category) };
                    message.DataItem[0][i].Add("ALID", alarm.id.ToString(), (SECsFormat)EquipmentModel.SecsItemFormats.alid);
                    message.DataItem[0][i].Add("ALTX", alarm.description, SECsFormat.Ascii);
                }
                else
                { //send the unregistered alm that host multi-send to us
                    // As in ListAlarmData, an unknown id keeps its slot with an empty ALCD and
                    // ALTX.
                    message.DataItem[0][i].Add("ALCD");
                    message.DataItem[0][i]["ALCD"].Format = SECsFormat.Binary;
                    message.DataItem[0][i].Add("ALID", alarmId.ToString(), (SECsFormat)EquipmentModel.SecsItemFormats.alid);
                    message.DataItem[0][i].Add("ALTX");
                    message.DataItem[0][i]["ALTX"].Format = SECsFormat.Ascii;
                }
            }
            return message;
        }

        /// <summary>
        /// Returns the registered ALID which matches the passed logical name
        /// </summary>
        /// <param name="logicalName">ALID logical name</param>
        /// <returns>Store ALID object which matches the logical name. Returns null if object is not found</returns>
        public ALID GetAlarmByLogicalName(string logicalName)
        {
            
            // This goes through the collection's name indexer; whether it returns null or throws
            // on a miss depends on Alarms.
            return EquipmentModel.Alarms[logicalName];
        }

        /// <summary>
        /// Returns the registered ALID which matches the passed ALID number.
        /// </summary>
        /// <param name="alarmId">Alarm id number</param>
        /// <returns>Store ALID object which matches the id number. Returns null if object is not found</returns>
        public ALID GetAlarmById(long alarmId)
        {

            // Linear scan; if ids are duplicated, the first alarm in model order is returned.
            for (int i = 0; i < EquipmentModel.Alarms.Count;i++)
            {
                ALID aid = EquipmentModel.Alarms[i];
                if (aid.id == alarmId)
                {
                    return aid;
                }
            }
            return null;
              
        }

        /// <summary>
        /// Returns the alarm category description which matches the passed id number.
        /// </summary>
        /// <param name="categoryId">Alarm category id</param>
        /// <returns>Alarm category description (The description is not in a form of numeric)</returns>
        public string GetAlarmCategory(int categoryId)
        {
            // Only categories 0 to 8 have names; any other value, including a negative one or one
            // with the set bit (128+) still on, gives "Other categories".
            switch (categoryId)
            {
                case 0:
                    return "Not used";
                case 1:
                    return "Personal Safety";
                case 2:
                    return "Equipment Safety";
                case 3:
                    return "Parameter control warning";
                case 4:
                    return "Parameter control error";
                case 5:
                    return "Irrecoverable error";
                case 6:
                    return "Equipment status warning";
                case 7:
                    return "Attention flags";
                case 8:
                    return "Data integrity";
                default:
                    return "Other categories";
            }
        }

        /// <summary>
        /// Returns the alarm id which matches the passed logical name.
        /// </summary>
        /// <param name="logicalName">ALID logical name</param>
        /// <returns>Alarm id in string type. Returns string.Empty if object is not found</returns>
        public string GetAlarmIdByLogicalName(string logicalName)
        {

            for (int i = 0; i < EquipmentModel.Alarms.Count; i++)
            {
                if (EquipmentModel.Alarms[i].logicalName == logicalName)
                {
                    // The id is returned as a decimal string so it can be assigned directly as an
                    // item value.
                    return EquipmentModel.Alarms[i].id.ToString();
                }
            }
            // An empty string is the "not found" sentinel that EnableAlarm and ListAlarms test
            // for.
            return string.Empty;
        }

        /// <summary>
        /// Returns the Alarm logical name which matches the passed alarm id.
        /// </summary>
        /// <param name="alarmId">Alarm id</param>
        /// <returns>Alarm logical name. Returns string.Empty if object is not found</returns>
        public string GetAlarmLogicalName(string alarmId)
        {
            for (int i = 0; i < EquipmentModel.Alarms.Count; i++)
            {
                // String comparison, so the id must be passed in the same decimal form that
                // ToString produces.
                if (EquipmentModel.Alarms[i].id.ToString() == alarmId)
                {
                    return EquipmentModel.Alarms[i].logicalName;
                }
            }
            return string.Empty;

        }
        #endregion
    }
}
