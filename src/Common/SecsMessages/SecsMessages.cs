/*
 * Integer constants naming SECS-II stream and function numbers, so message code can use names
 * instead of bare numbers.
 */
namespace Torrozo.Semi.Common.SecsMessages
{
    /// <summary>
    /// Stream numbers, passed as int to CreateMessage.
    /// </summary>
    public static class eStream
    {
        /// <summary>
        /// Stream 2 carries equipment control and diagnostic messages such as S2F13 and S2F41.
        /// </summary>
        public const int Stream2_EquipmentControlDiagnostic = 2;
    }

    /// <summary>
    /// Function numbers, passed as int to CreateMessage.
    /// </summary>
    public static class eFunction
    {
        /// <summary>
        /// Each reply is its request's number plus one: S2F13 asks for equipment constants and
        /// S2F14 returns them, while S2F15 sets them and S2F16 acknowledges.
        /// </summary>
        public const int Function13_EquipmentConstantRequest = 13;
        public const int Function14_EquipmentConstantData = 14;
        public const int Function15_NewEquipmentConstant = 15;
        public const int Function16_NewEquipmentConstantAcknowledge = 16;
        public const int Function17_DateTimeRequest = 17;
        public const int Function18_DateTimeData = 18;
        public const int Function21_RemoteCommandSend = 21;
        public const int Function22_RemoteCommandAcknowledge = 22;
        public const int Function24_TraceInitializeAcknowledge = 24;
        public const int Function29_EquipmentConstantNamelist = 29;
        public const int Function30_EquipmentConstantNamelist = 30;
        public const int Function31_DateTimeSetRequest = 31;
        public const int Function32_DateTimeSetReply = 32;
        /// <summary>
        /// S2F33 defines reports and S2F35 links them to collection events, and 34 and 36
        /// acknowledge each.
        /// </summary>
        public const int Function33_DefineReports = 33;
        public const int Function34_DefineReportAcknowledge = 34;
        public const int Function35_LinkEventReport = 35;
        public const int Function36_LinkEventReportAcknowledge = 36;
        public const int Function37_EnableDisableEventReport = 37;
        public const int Function38_EnableDisableEventReportAcknowledge = 38;
        public const int Function41_HostCommandsend = 41;
        public const int Function42_HostCommandAcknowledge = 42;
        public const int Function50_EHostCommandAcknowledge = 50;
    }
}
