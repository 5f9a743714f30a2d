/*
 * Declares the COM-facing surface of the message services: late-bound IDispatch interfaces whose
 * methods mostly return a SECsMessage, a manager interface that exposes each service as a
 * property, wafer-map and reference-point interfaces, and COM-visible copies of the two report
 * enums. Every member of the service and manager interfaces carries an explicit DispId, which
 * fixes the number a late-bound caller binds to; the wafer-map and reference-point interfaces
 * declare none. Overloads get separate DispIds because IDispatch resolves a member by name or id,
 * not by parameter types, so changing or reusing an id breaks existing late-bound callers.
 */
using System;
using System.Runtime.InteropServices;
using Torrozo.Semi.Application.Common;
using Torrozo.Semi.Common;
using Torrozo.Semi.Common.ToolModel;

namespace Torrozo.Semi.Application.MessageServices
{
    /// <summary>
    /// This enum has the same GUID and member order as the COM-hidden enum in Application.Common,
    /// so DeleteReports is 0 and DefineReports is 1 in both. Reordering either one would make the
    /// shared GUID describe two different layouts.
    /// </summary>
    [Guid("7330CACF-A131-405f-A702-B6AEDBFDE8EE")]
    [ComVisible(true)]
    public enum DefineReportType
    {
        DeleteReports,
        DefineReports
    }

    /// <summary>
    /// Mirrors the Application.Common enum with the same GUID: UnlinkEventReports is the implicit 0
    /// and LinkEventReports the implicit 1, so the order must stay as it is.
    /// </summary>
    [ComVisible(true)]
    [Guid("D0B96F2E-FB32-41f4-8E68-AA854648704A")]
    public enum LinkEventReportType
    {
        UnlinkEventReports,
        LinkEventReports
    }

    /// <summary>
    /// Alarm operations with DispIds 1 to 6 in declaration order. EnableAlarm takes the alarm as a
    /// string plus a flag that chooses enable or disable, so one id covers both directions.
    /// </summary>
    [Guid("8A8A5544-6539-477b-B095-3EBB3D5F658B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMAlarmReportingService
    {
        [DispId(1)]
        SECsMessage EnableAlarm(string alarm, bool isToEnable);

        [DispId(2)]
        SECsMessage EnableAlarmAcknowledge(Byte ackc5);

        [DispId(3)]
        SECsMessage ListAlarmData(SECsDataItem alList);

        [DispId(4)]
        SECsMessage ListAlarms();
        [DispId(5)]
        SECsMessage ListEnabledAlarms();
        [DispId(6)]
        SECsMessage ListEnabledAlarmsData(SECsDataItem alList);
    }

    /// <summary>
    /// Control and diagnostic operations. Several names appear twice, with and without a
    /// SECsDataItem list, and each pair holds consecutive DispIds (9 and 10, 11 and 12, 13 and 14,
    /// 15 and 16), so a late-bound caller picks the overload by id.
    /// </summary>
    [Guid("BBBE3FC8-0535-4dd9-B847-9D248B46EB84")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMControlDiagnosticService
    {
        [DispId(1)]
        SECsMessage DateTimeData();

        [DispId(2)]
        SECsMessage DateTimeRequest();
        [DispId(3)]
        SECsMessage DateTimeSetReply(Byte TIACK);
        [DispId(4)]
        SECsMessage DateTimeSetRequest();
        [DispId(5)]
        SECsMessage DefineReportAcknowledge(Byte DRACK);
        /// <summary>
        /// Takes the COM-visible DefineReportType from this namespace, not the Application.Common
        /// one, so a COM caller passes 0 to delete or 1 to define.
        /// </summary>
        [DispId(6)]
        SECsMessage DefineReports(DefineReportType defineReportType);
        [DispId(7)]
        SECsMessage EnableEventReport(SECsDataItem eventList, bool isEnabled);
        [DispId(8)]
        SECsMessage EnableEventReportAcknowledgement(Byte ERACK);
        [DispId(9)]
        SECsMessage EquipmentConstantData();
        [DispId(10)]
        SECsMessage EquipmentConstantData(SECsDataItem ecList);
        [DispId(11)]
        SECsMessage EquipmentConstantNamelist();
        [DispId(12)]
        SECsMessage EquipmentConstantNamelist(Torrozo.Semi.Common.SECsDataItem ecNameList);
        [DispId(13)]
        SECsMessage EquipmentConstantNamelistReply();
        [DispId(14)]
        SECsMessage EquipmentConstantNamelistReply(Torrozo.Semi.Common.SECsDataItem ecList);
        [DispId(15)]
        SECsMessage EquipmentConstantRequest();
        [DispId(16)]
        SECsMessage EquipmentConstantRequest(Torrozo.Semi.Common.SECsDataItem ecList);
        [DispId(17)]
        SECsMessage EquipmentConstantUpdate(Torrozo.Semi.Common.SECsDataItem ecList);
        [DispId(18)]
        SECsMessage HostCommand(string commandName,
                Torrozo.Semi.Common.SECsDataItem commandParameters);

        /// <summary>
        /// Also uses this namespace's enum: 0 unlinks and 1 links.
        /// </summary>
        [DispId(19)]
        SECsMessage LinkEventReport(LinkEventReportType linkEventReportType);

        [DispId(20)]
        SECsMessage LinkEventReportAcknowledge(Byte LRACK);

        [DispId(21)]
        SECsMessage NewEquipmentConstantAcknowledge(Byte eac);

        /// <summary>
        /// The only member here that returns a SECsDataItem rather than a message; it is looked up
        /// by command name.
        /// </summary>
        [DispId(22)]
        SECsDataItem QueryHostCommandParameters(string commandName);

        [DispId(23)]
        SECsMessage RemoteCommand(string commandName);
        /// <summary>
        /// Takes its acknowledge code as an int, while the other acknowledge methods take a Byte.
        /// </summary>
        [DispId(24)]
        SECsMessage RemoteCommandAcknowledge(int cmda);
        /// <summary>
        /// Has the same parameter list as EnhancedRemoteCommandAcknowledge at DispId 26, so only
        /// the name and id tell the two apart for a late-bound caller.
        /// </summary>
        [DispId(25)]
        SECsMessage HostCommandAcknowledge(string logicalName, byte HCACK, CommandParameterCollection invalidParameters);
        [DispId(26)]
        SECsMessage EnhancedRemoteCommandAcknowledge(string logicalName, byte HCACK, CommandParameterCollection invalidParameters);
    }

    [Guid("B3D9B38B-DCCE-4c19-8672-74CF772992F8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMCustomMessageService
    {
        /// <summary>
        /// Generic entry point: the caller supplies the stream and function numbers and whether a
        /// reply is expected, instead of calling a named operation.
        /// </summary>
        [DispId(1)]
        SECsMessage CreateMessage(int stream, int function,bool needReply);
    }


    [Guid("9099652A-7437-43fa-89A8-75A67FD65D8B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMDataCollectionService
    {
        /// <summary>
        /// Events are addressed either by a long id or by name, and each form has its own DispId: 1
        /// and 2 for EventReportData, 4 and 5 for EventReportSend.
        /// </summary>
        [DispId(1)]
        SECsMessage EventReportData(long eventId);
        [DispId(2)]
        SECsMessage EventReportData(string eventName);
        [DispId(3)]
        SECsMessage EventReportRequest(string eventName);
        [DispId(4)]
        SECsMessage EventReportSend(long eventId);
        [DispId(5)]
        SECsMessage EventReportSend(string eventName);

        [DispId(6)]
        SECsMessage IndividualReportData(long reportId);
    }

    [Guid("A3D8D3B1-9634-4b91-BADB-F3F69F8704BD")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMEquipmentStatusService
    {
        [DispId(1)]
        SECsMessage AreYouThere();
        [DispId(2)]
        SECsMessage EquipmentStatusVariableNamelist();

        [DispId(3)]
        SECsMessage EquipmentStatusVariableNamelist(SECsDataItem svList);
        [DispId(4)]
        SECsMessage EquipmentStatusVariableNamelistReply();
        [DispId(5)]
        SECsMessage EquipmentStatusVariableNamelistReply(SECsDataItem svList);

        /// <summary>
        /// The no-argument form holds DispId 6 and the form taking mdln and softRevision holds 7.
        /// The reply form at 8 puts a Byte code before the same two strings.
        /// </summary>
        [DispId(6)]
        SECsMessage EstablishCommunication();
        [DispId(7)]
        SECsMessage EstablishCommunication(string mdln, string softRevision);
        [DispId(8)]
        SECsMessage EstablishCommunicationReply(Byte commAck, string mdln, string softRevision);
        [DispId(9)]
        SECsMessage OfflineAcknowledgement(Byte OFLACK);
        [DispId(10)]
        SECsMessage OnlineAcknowledgement(Byte ONLACK);

        [DispId(11)]
        SECsMessage OnlineData(string mdln, string softRevision);
        [DispId(12)]
        SECsMessage RequestOffline();
        [DispId(13)]
        SECsMessage RequestOnline();
        [DispId(14)]
        SECsMessage SelectedEquipmentStatus();

        [DispId(15)]
        SECsMessage SelectedEquipmentStatus(SECsDataItem svList);

        [DispId(16)]
        SECsMessage SelectedEquipmentStatusData();
        [DispId(17)]
        SECsMessage SelectedEquipmentStatusData(SECsDataItem svList);

    }

    [Guid("F80EB339-FF1F-4b9a-9C65-73FDD9D6A681")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMMessageServiceManager
    {
        /// <summary>
        /// Each get-only property returns the concrete service class rather than its ICOM
        /// interface. The terminal service is exposed under the name TerminalDisplay.
        /// </summary>
        [DispId(1)]
        AlarmReportingService AlarmReporting
        {
            get;
        }
        [DispId(2)]
        ControlDiagnosticService ControlDiagnostic
        {
            get;
        }
        [DispId(3)]
        CustomMessageService CustomMessage
        {
            get;
        }
        [DispId(4)]
        DataCollectionService DataCollection
        {
            get;
        }
        [DispId(5)]
        EquipmentStatusService EquipmentStatus
        {
            get;
        }
        [DispId(6)]
        ProcessProgramService ProcessProgram
        {
            get;
        }
        [DispId(7)]
        TerminalService TerminalDisplay
        {
            get;
        }
        [DispId(8)]
        WaferMappingService WaferMapping
        {
            get;
        }
    }

    [Guid("653E8D26-211E-493f-98D7-F9FF63C5B7C5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMProcessProgramService
    {
        [DispId(1)]
        SECsMessage CurrentEPPDRequest();
        [DispId(2)]
        SECsMessage CurrentEPPDReply(SECsDataItem ppList);
        [DispId(3)]
        SECsMessage DeleteProcessProgram();
        [DispId(4)]
        SECsMessage DeleteProcessProgram(SECsDataItem ppList);

        [DispId(5)]
        SECsMessage DeleteProcessProgramAcknowledge(Byte ackc7);

        [DispId(6)]
        SECsMessage ProcessProgramAcknowledge(Byte ackc7);

        /// <summary>
        /// ProcessProgramData and ProcessProgramSend each accept the body as either object or
        /// byte[]. The byte[] form of ProcessProgramData sits at DispId 13, apart from its object
        /// form at 7.
        /// </summary>
        [DispId(7)]
        SECsMessage ProcessProgramData(String ppId, object ppBody);
        [DispId(8)]
        SECsMessage ProcessProgramLoadGrant(long ppGrant);

        [DispId(9)]
        SECsMessage ProcessProgramLoadInquire(string ppid, long length);
        [DispId(10)]
        SECsMessage ProcessProgramRequest(string ppid);
        [DispId(11)]
        SECsMessage ProcessProgramSend(string ppid, byte[] ppbody);
        [DispId(12)]
        SECsMessage ProcessProgramSend(string ppid, object ppbody);

        [DispId(13)]
        SECsMessage ProcessProgramData(String ppId, byte[] ppBody);
    }

    /// <summary>
    /// Wafer-map header fields are read-write properties, and map cells are read and written as
    /// strings through ReadMap and WriteMap by row and column. No member declares a DispId, so
    /// dispatch ids come from the default assignment rather than fixed numbers.
    /// </summary>
    [Guid("7C7568DF-2A92-4598-998E-5435D8DBAC2B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMS12WaferMap
    {
        string BCEQU
        {
            get;
            set;
        }
        int COLCT
        {
            get;
            set;
        }
        string DUTMS
        {
            get;
            set;
        }
        WaferMapFFROT FFROT
        {
            get;
            set;
        }
        WaferMapFNLOC FNLOC
        {
            get;
            set;
        }
        WaferMapIDTYP IDTYP
        {
            get;
            set;
        }
        WaferMapFT MapFT
        {
            get;
            set;
        }
        string MID
        {
            get;
            set;
        }
        byte MLCL
        {
            get;
            set;
        }
        string NULBC
        {
            get;
            set;
        }
        WaferMapORLOC ORLOC
        {
            get;
            set;
        }
        WaferMapPRAXI PRAXI
        {
            get;
            set;
        }
        int PRDCT
        {
            get;
            set;
        }
        string ReadMap(int row, int col);
        int ROWCT
        {
            get;
            set;
        }
        int RPSEL
        {
            get;
            set;
        }
        void WriteMap(int row, int col, string value);
        int XDIES
        {
            get;
            set;
        }
        int YDIES
        {
            get;
            set;
        }
        /// <summary>
        /// This property is get-only, so callers change reference points through the returned
        /// collection's Add and indexer instead of replacing the collection.
        /// </summary>
        WaferMappingService.REFPCollection REFPCollection
        {
            get;
        }
    }

    [Guid("993013A2-D9BD-4e13-AA9F-2F2252EBC94E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMTerminalService
    {
        /// <summary>
        /// Two overloads: DispId 1 takes only the message, and DispId 2 also names a terminal by an
        /// Int32 id.
        /// </summary>
        [DispId(1)]
        SECsMessage TerminalRequest(string message);
        [DispId(2)]
        SECsMessage TerminalRequest(Int32 terminalId, string message);

        [DispId(3)]
        SECsMessage TerminalDisplayAcknowledge(Byte ackc10);
    }

    [Guid("657DD1AA-3254-4475-BE2C-4FF2408BCC02")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMWaferMappingService
    {
        [DispId(1)]
        SECsMessage MapDataRequestType2(string mid, WaferMapIDTYP idtyp);
    }

    /// <summary>
    /// A reference point stored as an integer X and Y pair; IREFPCollection.Add takes the same two
    /// values.
    /// </summary>
    [Guid("9B83FBB7-37A3-495e-A651-86F82EBCF881")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IREFP
    {
        int XPoint
        {
            get;
            set;
        }
        int YPoint
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Offers Count, an Add(x, y) that returns a REFP, and a read-write int indexer. Like IREFP, it
    /// declares no DispIds.
    /// </summary>
    [Guid("9366B584-9916-4a9b-A506-0D43014DA87D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IREFPCollection
    {
        int Count
        {
            get;
        }
        WaferMappingService.REFP Add(int x, int y);
        WaferMappingService.REFP this[int index]
        {
            get;
            set;
        }
    }
}
