namespace Torrozo.Semi.Application.SecsToHost
{
    /// <summary>
    /// Logical names of the collection events GEMController sends; they must match the
    /// logicalName of a CEID in the tool model.
    /// </summary>
    public static class GEMEvents
    {
        public const string ControlStateLocal = "ControlStateLocal";
        public const string ControlStateRemote = "ControlStateRemote";
        public const string EquipmentOffline = "EquipmentOffline";
        public const string ProcessingStateChanged = "ProcessingStateChanged";
        public const string EquipmentConstantChanged = "EquipmentConstantChanged";
        public const string SpoolingActivated = "SpoolingActivated";
        public const string SpoolingDeactivated = "SpoolingDeactivated";
        public const string SpoolingFailed = "SpoolingFailed";
    }

    /// <summary>
    /// Logical names of the variables GEMController keeps; they must match the logicalName of
    /// an SVID, ECID or DVID in the tool model.
    /// </summary>
    public static class GEMVariables
    {
        // Status variables
        public const string Clock = "Clock";
        public const string ControlState = "ControlState";
        public const string EventsEnabled = "EventsEnabled";
        public const string AlarmsEnabled = "AlarmsEnabled";
        public const string AlarmsSet = "AlarmsSet";
        public const string SpoolCountActual = "SpoolCountActual";
        public const string SpoolCountTotal = "SpoolCountTotal";
        public const string SpoolStartTime = "SpoolStartTime";
        public const string SpoolFullTime = "SpoolFullTime";
        public const string SpoolState = "SpoolState";
        public const string SpoolSubstate = "SpoolSubstate";
        // Equipment constants
        public const string SpoolEnabled = "SpoolEnabled";
        public const string MaxSpoolCapacity = "MaxSpoolCapacity";
        public const string MaxSpoolTransmit = "MaxSpoolTransmit";
        public const string OverWriteSpool = "OverWriteSpool";
        public const string TimeFormat = "TimeFormat";
        // Data variables
        public const string AlarmID = "AlarmID";
        public const string ECChangedId = "ECChangedId";
    }
}
