/*
 * Declares the contracts for driving the equipment-side SECS/GEM controller. IEquipmentController
 * covers tool-model loading, logging, connecting and exchanging SECS messages. IGEMController
 * extends it with GEM states, state-switching commands, alarms, collection events, process
 * programs, spooling and wafer maps. ICOMGEMControllerEvents repeats all nine controller events
 * (three here, six there) as dispatch methods so COM clients can sink them. The event delegate
 * types belong to EquipmentController and GEMController, and each interface carries a fixed Guid,
 * so any signature change here must be matched in the implementing classes and in registered COM
 * clients.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Torrozo.Semi.Common;
using Torrozo.Semi.Common.ToolModel;
using Torrozo.Semi.Application.MessageServices;

namespace Torrozo.Semi.Application.SecsToHost
{
    /// <summary>
    /// Public face of EquipmentController.
    /// </summary>
    [Guid("574F57DE-6642-46C6-AAE4-C457725D4997")]
    public interface IEquipmentController : IDisposable
    {
        bool ShowTrialMessageBox { get; set; }
        bool IsConnected { get; set; }
        object Tag { get; set; }
        string LogfilePath { get; }
        bool SmlLogger { get; set; }
        bool SecsLogger { get; set; }
        string LoggerTimeFormat { get; set; }
        string ToolModelXmlFile { get; set; }
        Equipment EquipmentModel { get; set; }
        MessageServiceManager Services { get; }
        bool IsInitialized { get; }
        string EquipmentId { get; }
        string Alias { get; }
        string Description { get; }
        string Make { get; }
        string Model { get; }
        string Locator { get; }
        string SoftwareRevision { get; }

        event EquipmentController.SECsPrimaryInEventHandler PrimaryMessageIn;
        event EquipmentController.SECsSecondaryInEventHandler SecondaryMessageIn;
        event EquipmentController.SECsMessageActivityEventHandler MessageActivityTrace;

        void Initialize(String equipmentModelPath);
        void Initialize(String equipmentModelPath, String baseLogPath);
        void ReInitialize();
        void ReInitialize(String baseLogPath);
        void PersistEquipmentModel();
        void Connect();
        void Disconnect();
        void Send(SECsMessage message);
        SECsMessage SendAndWait(SECsMessage message);
        SECsMessage SendAndWait(SECsMessage message, int maxWait);
        /// <summary>
        /// transactionId picks the primary being answered: the same value
        /// SECsPrimaryInEventArgs.TransactionID and SECsRemoteCommandEventArgs.TransactionId hand
        /// to event handlers.
        /// </summary>
        void SendReply(SECsMessage reply, int transactionId);
        string GetAttribute(string name, AttributeType type);
        SECsDataItem GetListAttribute(string name, AttributeType type);
        /// <summary>
        /// The value always arrives as text, whatever the attribute's type; list-valued attributes
        /// go through SetListAttribute as an item tree instead.
        /// </summary>
        Torrozo.Semi.Common.ToolModel.VariableType SetAttribute(string name, AttributeType type, string value);
        void SetListAttribute(string name, AttributeType type, SECsDataItem value);
    }

    /// <summary>
    /// Public face of GEMController.
    /// </summary>
    [Guid("48033406-B959-4695-AC83-B469CB6A8EC6")]
    public interface IGEMController : IEquipmentController
    {
        bool AutoPPDataReply { get; set; }
        string ProcessProgramPath { get; }
        string CurrentSelectedProgram { get; }
        CommunicationState CommunicationState { get; }
        ControlState PreviousControlState { get; }
        ControlState ControlState { get; }
        /// <summary>
        /// ProcessingState is the only GEM state with a setter; the communication, control and
        /// spooling states are read-only through this interface.
        /// </summary>
        ProcessingState ProcessingState { get; set; }
        SpoolingState SpoolingState { get; }
        SpoolingSubState SpoolingSubState { get; }
        /// <summary>
        /// SpoolData and SpoolStreamFunction have the types that QueueSerializer and
        /// ArrayListSerializer persist: a Queue of SECsMessage and an ArrayList of SxFy keys. Both
        /// are untyped, so readers must cast each element.
        /// </summary>
        Queue SpoolData { get; }
        ArrayList SpoolStreamFunction { get; }
        ControlSubState ControlRemoteSwitch { get; }

        event EquipmentController.SECsEventHandler CommunicationStateChanged;
        event EquipmentController.SECsEventHandler ControlStateChanged;
        event EquipmentController.SECsEventHandler ProcessingStateChanged;
        event EquipmentController.SECsEventHandler SpoolingStateChanged;
        event GEMController.SECsClockEventHandler ClockChanged;
        event GEMController.SECsRemoteCommandEventHandler RemoteCommandIn;

        void SetEnable();
        void SetDisable();
        void SetRemote();
        void SetLocal();
        void SetOnline();
        void SetOffline();
        void SetProcessProgramPath(string path);
        void SaveProcessProgramToDisk(string filename, byte[] body);
        void SaveProcessProgramToDisk(string filename, string body);
        void SetCurrentSelectedProgram(string selectedProgramName);
        /// <summary>
        /// Alarms and events are addressed by logicalName, which must match a logicalName in the
        /// tool model; GEMEvents holds the collection event names.
        /// </summary>
        void SetAlarm(string logicalName);
        void ClearAlarm(string logicalName);
        void SendCollectionEvent(string logicalName);
        bool IsAlarmSet(string logicalName);
        ArrayList GetAllSetAlarms();
        void UnrecognizedFunction(byte[] header);
        void UnrecognizedStream(byte[] header);
        /// <summary>
        /// This SetAttribute hides the inherited one that returns VariableType. Both have the same
        /// parameters, so an implementing class must implement at least one explicitly. A caller
        /// typed as IGEMController gets the VariableType result only by casting to
        /// IEquipmentController.
        /// </summary>
        new void SetAttribute(string name, AttributeType type, string value);
        /// <summary>
        /// Each Activate pair has an overload for all items at once and one for a single
        /// logicalName; the matching GetAllEnabled methods return untyped ArrayLists.
        /// </summary>
        void ActivateEventReport(bool enabled);
        void ActivateEventReport(string logicalName, bool enabled);
        ArrayList GetAllEnabledEvents();
        void ActivateAlarmReport(bool enabled);
        void ActivateAlarmReport(string logicalName, bool enabled);
        ArrayList GetAllEnabledAlarms();
        bool WaferMapDownloadRequest(WaferMappingService.S12WaferMap wafermap);
        void WaferMapUpload(WaferMappingService.S12WaferMap wafermap);
    }

    /// <summary>
    /// COM source interface of the controller events; each method is named after its event.
    /// </summary>
    [Guid("D43E3554-94D1-4EBD-A9F1-6D52B93D5BB1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMGEMControllerEvents
    {
        /// <summary>
        /// Late-bound COM clients bind to dispatch ids 1 to 9, so these numbers must stay fixed
        /// even if methods are reordered or added.
        /// </summary>
        [DispId(1)]
        void PrimaryMessageIn(object sender, SECsPrimaryInEventArgs e);
        [DispId(2)]
        void SecondaryMessageIn(object sender, SECsSecondaryInEventArgs e);
        [DispId(3)]
        void MessageActivityTrace(object sender, SECsMessageActivityEventArgs e);
        [DispId(4)]
        void CommunicationStateChanged(object sender, SECsEventArgs e);
        [DispId(5)]
        void ControlStateChanged(object sender, SECsEventArgs e);
        [DispId(6)]
        void ProcessingStateChanged(object sender, SECsEventArgs e);
        [DispId(7)]
        void SpoolingStateChanged(object sender, SECsEventArgs e);
        [DispId(8)]
        void ClockChanged(object sender, SECsClockEventArgs e);
        [DispId(9)]
        void RemoteCommandIn(object sender, SECsRemoteCommandEventArgs e);
    }
}
