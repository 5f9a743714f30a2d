/*
 * Enumerations shared by the GEM controller's events and state properties: primary and secondary
 * message event kinds, trace severity, control, processing and spooling states, and remote command
 * kinds. Each enum is exposed to COM with a fixed GUID. Every member has an explicit value, so the
 * numbers COM clients see stay tied to that value and not to where the member sits in the list. A
 * member renamed or moved keeps its number.
 */
using System;
using System.Runtime.InteropServices;

namespace Torrozo.Semi.Application.SecsToHost
{
    // COM-visible: members keep their values; new members are only ever appended.
    [Guid("2E787472-331C-45FC-87C0-C6CAE4254E95")]
    [ComVisible(true)]
    public enum PrimaryEventType
    {
        /// <summary>
        /// Values run from 0 to 32 with no gaps, in name order.
        /// </summary>
        AlarmCleared = 0,
        AlarmSet = 1,
        AlarmsDisabled = 2,
        AlarmsEnabled = 3,
        AreYouThereRequest = 4,
        Connected = 5,
        CurrentEPPDRequest = 6,
        CustomMessageRequest = 7,
        DateTimeRequest = 8,
        DeleteProcessProgramRequest = 9,
        Disconnected = 10,
        EquipmentConstantNamelistRequest = 11,
        EquipmentConstantRequest = 12,
        EstablishCommunicationRequest = 13,
        EventReport = 14,
        EventsDisabled = 15,
        EventsEnabled = 16,
        GetAttributeRequest = 17,
        HostCommand = 18,
        LinkEventReportRequest = 19,
        NewEquipmentConstantRequest = 20,
        OfflineRequest = 21,
        OnlineRequest = 22,
        ProcessJobAlertNotify = 23,
        ProcessJobEventNotify = 24,
        ProcessProgramLoadInquire = 25,
        ProcessProgramRequest = 26,
        ProcessProgramSend = 27,
        RemoteCommand = 28,
        StatusVariableNamelistRequest = 29,
        StatusVariableRequest = 30,
        TerminalDisplay = 31,
        UnlinkEventReportRequest = 32
    }

    /// <summary>
    /// Values 0 to 45 follow name order; ProcessJobListEnhAck comes last at 46 rather than in its
    /// alphabetical place, so new members go after it with the next free value.
    /// </summary>
    [Guid("9B93738F-74F5-4FB0-829F-609BA9C4E309")]
    [ComVisible(true)]
    public enum SecondaryEventType
    {
        AreYouThereReply = 0,
        ControlJobCmdAck = 1,
        CreateObjectAck = 2,
        CurrentEPPDReply = 3,
        CustomMessageReply = 4,
        DateTimeReply = 5,
        DateTimeSetReply = 6,
        DefineReportsReply = 7,
        DeleteAllReportsReply = 8,
        DeleteObjectAck = 9,
        DisableAlarmReportReply = 10,
        DisableEventReportReply = 11,
        EnableAlarmReportReply = 12,
        EnableEventReportReply = 13,
        EquipmentConstantListReply = 14,
        EquipmentConstantNamelistReply = 15,
        EquipmentStatusVariableNamelistReply = 16,
        EquipmentStatusVariablesReply = 17,
        EstablishCommunicationReply = 18,
        EventReportReply = 19,
        GenericServiceAck = 20,
        GetAttributeDataReply = 21,
        HostCommandReply = 22,
        LinkEventReportsReply = 23,
        ListAlarmsReply = 24,
        ListEnabledAlarmsReply = 25,
        MapDataType2Ack = 26,
        MapDataType2Download = 27,
        MapSetupDataAck = 28,
        MapSetupDataReply = 29,
        MapTransmitGrant = 30,
        NewEquipmentConstantReply = 31,
        ProcessJobCmdAck = 32,
        ProcessJobCreateAck = 33,
        ProcessJobCreateEnhAck = 34,
        ProcessJobSpaceReply = 35,
        ProcessProgramDataReply = 36,
        ProcessProgramDeleteAck = 37,
        ProcessProgramInquireGrant = 38,
        ProcessProgramSendReply = 39,
        RemoteCommandReply = 40,
        RequestOfflineReply = 41,
        RequestOnlineReply = 42,
        SetAttributeDataReply = 43,
        TerminalRequestAck = 44,
        UnlinkEventReportsReply = 45,
        ProcessJobListEnhAck = 46
    }

    [Guid("9128E432-D47C-42FB-B2A4-439C7BDB78C0")]
    [ComVisible(true)]
    public enum Severity
    {
        Info = 0,
        Warning = 1,
        Error = 2
    }

    /// <summary>E30 control states; the value is what the ControlState variable reports.</summary>
    [Guid("8CD8C805-847C-4404-AE51-7AD299AF040B")]
    [ComVisible(true)]
    public enum ControlState
    {
        /// <summary>
        /// Numbering starts at 1, so the default 0 of an unassigned ControlState field names no
        /// member and prints as "0".
        /// </summary>
        EquipmentOffline = 1,
        AttemptOnline = 2,
        HostOffline = 3,
        OnlineLocal = 4,
        OnlineRemote = 5
    }

    /// <summary>
    /// Local is 0 and Remote 1 here, while ControlState uses 4 for OnlineLocal and 5 for
    /// OnlineRemote, so a cast between the two enums does not map one onto the other.
    /// </summary>
    [Guid("8F65DB60-9303-4D1E-BA9C-45BE274C90F8")]
    [ComVisible(true)]
    public enum ControlSubState
    {
        Local = 0,
        Remote = 1
    }

    /// <summary>The value is what the ProcessState variables report.</summary>
    [Guid("F5674231-D179-4BFF-AFAF-C148932EE3B4")]
    [ComVisible(true)]
    public enum ProcessingState
    {
        /// <summary>
        /// Starts at 0 with Init, so an unassigned ProcessingState field reads as Init.
        /// </summary>
        Init = 0,
        Idle = 1,
        Setup = 2,
        Ready = 3,
        Executing = 4,
        Pause = 5
    }

    [Guid("A699FE06-F38D-46EB-939B-7EF8B968E38B")]
    [ComVisible(true)]
    public enum SpoolingState
    {
        /// <summary>
        /// Inactive is 0, so a default SpoolingState reads Inactive.
        /// </summary>
        Inactive = 0,
        Active = 1
    }

    [Guid("14DA2C38-9B28-41E7-A56F-E74007A4CFD2")]
    [ComVisible(true)]
    public enum SpoolingSubState
    {
        /// <summary>
        /// The sub-state values 0 to 3 are independent of SpoolingState; the two are read side by
        /// side, as the example program prints them together.
        /// </summary>
        SpoolLoadNotFull = 0,
        SpoolLoadFull = 1,
        SpoolUnloadNoOutput = 2,
        SpoolUnloadOutputTransmit = 3
    }

    [Guid("4C25493A-CD05-4C70-9330-A8C84561CF77")]
    [ComVisible(true)]
    public enum RemoteCommandType
    {
        /// <summary>
        /// The values 0 to 2 are what COM clients see; the stream and function appear only in the
        /// member names.
        /// </summary>
        S2F21RemoteCommand = 0,
        S2F41HostCommand = 1,
        S2F49EnhancedRemoteCommand = 2
    }
}
