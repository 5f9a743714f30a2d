/*
 * Builds SECS stream 6 data collection messages from the equipment model's event, report and
 * variable definitions. Event reports (S6F11) are assembled by two private builders, one keyed by
 * event name and one by event id, and the S6F16 methods reuse them and rewrite only the header.
 * Each report's values come from GetReportList, which resolves every variable id through
 * TraceGetVariableById across status variables, equipment constants and data variables in that
 * order. The public lookup methods scan the model's collections linearly and signal a miss with
 * null or -1.
 */
#region

using Torrozo.Semi.Application;
using Torrozo.Semi.Application.Exceptions;
using Torrozo.Semi.Application.MessageServices;
using Torrozo.Semi.Common;
using System;
using System.Runtime.InteropServices;
using Torrozo.Semi.Common.ToolModel;

#endregion

namespace Torrozo.Semi.Application.MessageServices
{
    /// <summary>
    /// Registered for COM under a fixed GUID with no generated class interface, so COM clients
    /// reach these methods through the interfaces the class implements.
    /// </summary>
    [Guid("8856321D-0F3A-4a88-AD05-E234063B737D")]
    [ClassInterface(ClassInterfaceType.None)] 
    [Serializable]
    public class DataCollectionService : MessageBase, ICOMDataCollectionService
    {
        //! Methods

        #region Constructors

        public DataCollectionService(Equipment equipmentModel) : base(equipmentModel)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds S6F1 with a reply expected. The body is a list of TRID, SMPLN and STIME followed
        /// by a nested list of samples. TRID and SMPLN take the formats configured in the model,
        /// while STIME is always sent as ASCII.
        /// </summary>
        public SECsMessage TraceDataSend(string traceId, int sampleNumber, string sampleTime, SECsDataItem data)
        {
            var message = CreateMessage(true, 6, 1);
            message.DataItem.AddList();
            message.DataItem[0].Add("TRID", traceId, (SECsFormat)EquipmentModel.SecsItemFormats.trid);
            message.DataItem[0].Add("SMPLN", sampleNumber, (SECsFormat)EquipmentModel.SecsItemFormats.smpln);
            message.DataItem[0].Add("STIME", sampleTime, SECsFormat.Ascii);
            message.DataItem[0].AddList();
            // Each child of data is copied by its name, value and format; a data with no children
            // leaves the nested list empty.
            for (var i = 0; i < data.Count; i++)
                message.DataItem[0]["Ln"].Add(data[i].Name, data[i].Value, data[i].Format);
            return message;
        }

        /// <summary>
        /// Yields null when no event has this logical name or when building the report fails,
        /// because the name-based builder catches every exception.
        /// </summary>
        public SECsMessage EventReportSend(string eventName)
        {
            return EventReportSendImpl(eventName);
        }

        /// <summary>
        /// Never yields null: an id that matches no event still produces S6F11 with that id and an
        /// empty report list.
        /// </summary>
        public SECsMessage EventReportSend(long eventId)
        {
            return EventReportSendImpl(eventId);
        }

        public SECsMessage EventReportRequest(string eventName)
        {
            // S6F15 expects a reply; its body is the single CEID item added below, not wrapped in
            // a list.
            var message = CreateMessage(true, 6, 15);

            // Calls the base class lookup explicitly rather than the method of the same name
            // declared below; a result of -1 throws EventNotDefinedException.
            var eventId = base.GetCeIdByLogicalName(eventName);
            if (eventId == -1)
                throw new EventNotDefinedException(eventName);

            var requiredData = message.DataItem;
            requiredData.Add("CEID");
            requiredData["CEID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.ceid;
            requiredData["CEID"].Value = eventId;

            return message;
        }

        public SECsMessage EventReportData(long eventId)
        {
            // Reuses the S6F11 body, including the DATAID taken from GetDataId, and turns the
            // header into S6F16 with no reply, so an unknown id still gives a message with an
            // empty report list.
            var message = EventReportSendImpl(eventId);
            message.Stream = 6;
            message.Function = 16;
            message.NeedReply = false;

            return message;
        }

        /// <summary>
        /// An unknown name, for which the impl returns null, throws EventNotDefinedException.
        /// </summary>
        public SECsMessage EventReportData(string eventName)
        {
            var message = EventReportSendImpl(eventName);
            if (message == null)
                throw new EventNotDefinedException(eventName);
            message.Stream = 6;
            message.Function = 16;
            message.NeedReply = false;

            return message;
        }

        public SECsMessage IndividualReportData(long reportId)
        {
            // S6F20 is built without the reply flag; its body is one list holding each variable of
            // the report. When no report has this id, GetReportList gives null and the list stays
            // empty.
            var message = CreateMessage(false, 6, 20);
            message.DataItem.AddList();

            var list = GetReportList(reportId);
            if (list != null)
                foreach (var mem in list)
                {
                    // Each value item is named by the variable id as text (id 1001 becomes the
                    // item "1001"), and that name is used to reach the item on the following
                    // lines.
                    message.DataItem["Ln"].Add(mem.id.ToString());
                    // Enum.Parse matches the valueType text to a SECsFormat member ignoring case,
                    // so "ascii" maps to SECsFormat.Ascii; text with no matching member throws
                    // ArgumentException.
                    var svidFormat = (SECsFormat) Enum.Parse(typeof (SECsFormat), mem.valueType.ToString(), true);

                    if (svidFormat != SECsFormat.List)
                    {
                        message.DataItem["Ln"][mem.id.ToString()].Format = svidFormat;
                        message.DataItem["Ln"][mem.id.ToString()].Value = mem.value;
                    }

                    else
                    {
                        message.DataItem["Ln"][mem.id.ToString()].Format = SECsFormat.List;
                        // List variables keep their prebuilt value in tag; the cast requires a
                        // SECsDataItem or null, and any other type throws InvalidCastException.
                        message.DataItem["Ln"][mem.id.ToString()] = (SECsDataItem) mem.tag;
                    }
                }

            return message;
        }

        /// <summary>
        /// Scans the model's events in order and returns the first one with this id, or null when
        /// none matches.
        /// </summary>
        public CEID GetCeIdById(long ceid)
        {
            for (var i = 0; i < EquipmentModel.DataCollections.CEIDs.Count; i++)
                if (EquipmentModel.DataCollections.CEIDs[i].id == ceid)
                    return EquipmentModel.DataCollections.CEIDs[i];
            return null;
        }

        /// <summary>
        /// Same scan, matched on logical name with case-sensitive string equality; returns the
        /// first match or null.
        /// </summary>
        public CEID GetCeIdObjectByLogicalName(string logicalName)
        {
            for (var i = 0; i < EquipmentModel.DataCollections.CEIDs.Count; i++)
                if (EquipmentModel.DataCollections.CEIDs[i].logicalName == logicalName)
                    return EquipmentModel.DataCollections.CEIDs[i];
            return null;
        }

        /// <summary>
        /// Returns the id of the first event whose logical name equals the argument, or -1 when
        /// none does.
        /// </summary>
        public long GetCeIdByLogicalName(string logicalName)
        {
            for (var i = 0; i < EquipmentModel.DataCollections.CEIDs.Count; i++)
                if (EquipmentModel.DataCollections.CEIDs[i].logicalName == logicalName)
                    return EquipmentModel.DataCollections.CEIDs[i].id;
            return -1;
        }

        /// <summary>
        /// Returns the first report in the model with this id, or null.
        /// </summary>
        public RPTID GetReportById(long rptid)
        {
            for (var i = 0; i < EquipmentModel.DataCollections.RPTIDs.Count; i++)
                if (EquipmentModel.DataCollections.RPTIDs[i].id == rptid)
                    return EquipmentModel.DataCollections.RPTIDs[i];
            return null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Collects the variables of the report with this id, in the order the report lists them.
        /// No match gives null, and because the loop does not stop at a match, the last of several
        /// reports sharing an id decides the result.
        /// </summary>
        private VariableType[] GetReportList(long reportId)
        {
            VariableType[] svidList = null;
            for (var i = 0; i < EquipmentModel.DataCollections.RPTIDs.Count; i++)
            {
                var report = EquipmentModel.DataCollections.RPTIDs[i];
                if (report.id == reportId)
                {
                    svidList = new VariableType[report.ReportVariableCollection.Count];
                    for (var j = 0; j < report.ReportVariableCollection.Count; j++)
                    {
                        var variable = report.ReportVariableCollection[j];
                        // Each entry is whatever the lookup returns: null for an id no variable has.
                        svidList[j] = TraceGetVariableById(variable.id);
                    }
                }
            }

            return svidList;
        }

        /// <summary>
        /// Builds S6F11 for the first event whose logical name equals eventName and returns null
        /// when none does. Any exception while building, such as an unparseable value type or a
        /// report id absent from the model, is also turned into null, so callers cannot tell a
        /// failure from an unknown name.
        /// </summary>
        private SECsMessage EventReportSendImpl(string eventName)
        {
            CEID reportingCeid = null;
            for (var j = 0; j < EquipmentModel.DataCollections.CEIDs.Count; j++)
                if (EquipmentModel.DataCollections.CEIDs[j].logicalName == eventName)
                {
                    reportingCeid = EquipmentModel.DataCollections.CEIDs[j];
                    if (reportingCeid != null)
                    {
                        try
                        {
                            // The body is L{DATAID, CEID, L{reports}}, where each report is
                            // L{RPTID, L{values}}. An event with two reports yields two such
                            // entries, reached by index because every nested list is named Ln.
                            var message = new SECsMessage(true, 6, 11);
                            message.DataItem.Add("Ln");
                            message.DataItem["Ln"].Format = SECsFormat.List;
                            message.DataItem["Ln"].Add("DATAID");
                            message.DataItem["Ln"]["DATAID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.dataid;
                            message.DataItem["Ln"]["DATAID"].Value = GetDataId();
                            message.DataItem["Ln"].Add("CEID");
                            message.DataItem["Ln"]["CEID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.ceid;
                            message.DataItem["Ln"]["CEID"].Value = reportingCeid.id;
                            message.DataItem["Ln"]["CEID"].Tag = reportingCeid.id;
                            message.DataItem["Ln"].Add("Ln");
                            message.DataItem["Ln"]["Ln"].Format = SECsFormat.List;
                            for (var i = 0; i < reportingCeid.RPTIDCollection.Count; i++)
                            {
                                message.DataItem["Ln"]["Ln"].Add("Ln");
                                message.DataItem["Ln"]["Ln"][i].Format = SECsFormat.List;
                                message.DataItem["Ln"]["Ln"][i].Add("RPTID");
                                message.DataItem["Ln"]["Ln"][i][0].Format = (SECsFormat)EquipmentModel.SecsItemFormats.rptid;
                                var rptidObject = reportingCeid.RPTIDCollection[i];
                                message.DataItem["Ln"]["Ln"][i][0].Value = rptidObject.id;
                                message.DataItem["Ln"]["Ln"][i][0].Tag = rptidObject.id;
                                message.DataItem["Ln"]["Ln"][i].Add("Ln");
                                message.DataItem["Ln"]["Ln"][i]["Ln"].Format = SECsFormat.List;
                                // A report id not defined in the model gives null here; the
                                // foreach then throws NullReferenceException, and the catch below
                                // turns that into a null result.
                                var list = GetReportList(rptidObject.id);

                                foreach (
                                    var mem in
                                        list
                                    )
                                {
                                    message.DataItem["Ln"]["Ln"][i]["Ln"].Add(mem.id.ToString());
                                    var svidFormat = (SECsFormat) Enum.Parse(typeof (SECsFormat), mem.valueType.ToString(),
                                        true);

                                    if (svidFormat != SECsFormat.List)
                                    {
                                        message.DataItem["Ln"]["Ln"][i]["Ln"][mem.id.ToString()].Format = svidFormat;
                                        message.DataItem["Ln"]["Ln"][i]["Ln"][mem.id.ToString()].Value = mem.value;
                                    }

                                    else
                                    {
                                        message.DataItem["Ln"]["Ln"][i]["Ln"][mem.id.ToString()].Format = SECsFormat.List;
                                        // A list variable with no tag still gets an empty list
                                        // item, so its value slot appears in the report.
                                        if (mem.tag != null)
                                            message.DataItem["Ln"]["Ln"][i]["Ln"][mem.id.ToString()] =
                                                (SECsDataItem) mem.tag;
                                        else
                                            message.DataItem["Ln"]["Ln"][i]["Ln"][mem.id.ToString()] =
                                                new SECsDataItem(SECsFormat.List);
                                    }
                                }
                            }

                            return message;
                        }

                        catch (Exception)
                        {
                            return null;
                        }
                    }

                    else
                        throw new EventNotDefinedException("Event: " + eventName + " is not defined in the Tool Model");
                }
            // Reached when no event has the logical name, including when the event collection is
            // empty.
            return null;
        }

        /// <summary>
        /// Builds S6F11 for an event id. Unlike the name-based builder it catches nothing, so a
        /// failure while filling reports propagates to the caller.
        /// </summary>
        private SECsMessage EventReportSendImpl(long eventId)
        {
            CEID reportingCeid = null;
            for (var j = 0; j < EquipmentModel.DataCollections.CEIDs.Count; j++)
                if (EquipmentModel.DataCollections.CEIDs[j].id == eventId)
                {
                    reportingCeid = EquipmentModel.DataCollections.CEIDs[j];
                    break;
                }
            // The message is built whether or not an event matched; without a match the report
            // list stays empty, but the CEID still carries the requested id.
            var message = new SECsMessage(true, 6, 11);
            message.DataItem.Add("Ln");
            message.DataItem["Ln"].Format = SECsFormat.List;
            message.DataItem["Ln"].Add("DATAID");
            message.DataItem["Ln"]["DATAID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.dataid;
            message.DataItem["Ln"]["DATAID"].Value = GetDataId();
            message.DataItem["Ln"].Add("CEID");
            message.DataItem["Ln"]["CEID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.ceid;
            message.DataItem["Ln"]["CEID"].Value = eventId;
            message.DataItem["Ln"]["CEID"].Tag = eventId;
            message.DataItem["Ln"].Add("Ln");
            message.DataItem["Ln"]["Ln"].Format = SECsFormat.List;
            if (reportingCeid != null)
            {
                for (var i = 0; i < reportingCeid.RPTIDCollection.Count; i++)
                {
                    message.DataItem["Ln"]["Ln"].Add("Ln");
                    message.DataItem["Ln"]["Ln"][i].Format = SECsFormat.List;
                    message.DataItem["Ln"]["Ln"][i].Add("RPTID");
                    message.DataItem["Ln"]["Ln"][i][0].Format = (SECsFormat)EquipmentModel.SecsItemFormats.rptid;
                    var rptidObject = reportingCeid.RPTIDCollection[i];
                    message.DataItem["Ln"]["Ln"][i][0].Value = rptidObject.id;
                    message.DataItem["Ln"]["Ln"][i][0].Tag = rptidObject.id;
                    message.DataItem["Ln"]["Ln"][i].Add("Ln");
                    message.DataItem["Ln"]["Ln"][i]["Ln"].Format = SECsFormat.List;
                    // Null here, for a report id absent from the model, makes the foreach throw
                    // NullReferenceException out of this method.
                    var list = GetReportList(rptidObject.id);

                    foreach (
                        var mem in
                            list
                        )
                    {
                        message.DataItem["Ln"]["Ln"][i]["Ln"].Add(mem.id.ToString());
                        var svidFormat = (SECsFormat) Enum.Parse(typeof (SECsFormat), mem.valueType.ToString(), true);

                        if (svidFormat != SECsFormat.List)
                        {
                            message.DataItem["Ln"]["Ln"][i]["Ln"][mem.id.ToString()].Format = svidFormat;
                            message.DataItem["Ln"]["Ln"][i]["Ln"][mem.id.ToString()].Value = mem.value;
                        }

                        else
                        {
                            message.DataItem["Ln"]["Ln"][i]["Ln"][mem.id.ToString()].Format = SECsFormat.List;
                            // The tag must be a SECsDataItem or null, otherwise the cast throws
                            // InvalidCastException; unlike the name-based builder, a null tag gets
                            // no empty-list substitute here.
                            message.DataItem["Ln"]["Ln"][i]["Ln"][mem.id.ToString()] = (SECsDataItem) mem.tag;
                        }
                    }
                }

                return message;
            }

            return message;
        }

        /// <summary>
        /// Resolves a variable id by searching status variables, then equipment constants, then
        /// data variables, and returns the first match. An id defined in more than one collection
        /// resolves to the status variable, and an unknown id gives null.
        /// </summary>
        private VariableType TraceGetVariableById(long variableId)
        {
            VariableType variable = null;

            //!  Looking the SVID collection
            var statusVariables = EquipmentModel.StatusVariables.SVIDCollection;
            for (var i = 0; i < statusVariables.Count; i++)
            {
                variable = statusVariables[i];
                if (variable.id == variableId)
                    return variable;
            }

            //!  Looking in the EC collection
            var equipmentConstants = EquipmentModel.EquipmentConstants.ECIDCollection;
            for (var i = 0; i < equipmentConstants.Count; i++)
            {
                variable = equipmentConstants[i];
                if (variable.id == variableId)
                    return variable;
            }

            //!  Looking in the DV collection
            var dataVariables = EquipmentModel.DataVariables.DVIDCollection;
            for (var i = 0; i < dataVariables.Count; i++)
            {
                variable = dataVariables[i];
                if (variable.id == variableId)
                    return variable;
            }

            return null;
        }

        #endregion
    }
}
