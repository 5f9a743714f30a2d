/*
 * Groups the message-service builders behind one COM-visible object that hands each one out on
 * demand. Every property getter creates its service on first access, passing the Equipment given
 * to the constructor. It then stores the service in a field and returns that same instance on
 * later reads. As a result, all services from one manager share one equipment model.
 */
using System;
using System.Runtime.InteropServices;

using Torrozo.Semi.Common.ToolModel;

namespace Torrozo.Semi.Application.MessageServices
{
    /// <summary>
    /// The fixed Guid is the class identity that COM clients register against, so changing it
    /// breaks existing registrations. ClassInterfaceType.None exposes only
    /// ICOMMessageServiceManager to COM rather than a generated class interface.
    /// </summary>
    [Serializable]
    [Guid("B408F5C4-3DA5-4404-ABC3-77E6E099DA95")]
    [ClassInterface(ClassInterfaceType.None)]
    public class MessageServiceManager : ICOMMessageServiceManager
    {
        /// <summary>
        /// The single equipment model passed to every service this manager creates. It is assigned
        /// only in the constructor.
        /// </summary>
        private Equipment equipment;
        /// <summary>
        /// Each service field stays null until its property is first read, and only that property's
        /// getter assigns it.
        /// </summary>
        private EquipmentStatusService equipmentStatusService;
        private ControlDiagnosticService controlDiagnosticService;
        private AlarmReportingService alarmReportingService;
        private DataCollectionService dataCollectionService;
        private ProcessProgramService processProgramService;
        private WaferMappingService waferMappingService;
        private GenericObjectService genericObjectService;
        private ProcessingManagementService processingManagementService;
        private TerminalService terminalService;
        private CustomMessageService customMessageService;

        public MessageServiceManager(Equipment equipmentModel)
        {
            this.equipment = equipmentModel;
        }

        /// <summary>
        /// Returns the constructor's equipment model, which every getter below uses when creating a
        /// service.
        /// </summary>
        protected Equipment EquipmentModel
        {
            get { return this.equipment; }
        }

        /// <summary>
        /// The first read builds the service and later reads return the cached instance, so state
        /// held by the service persists across calls on this manager.
        /// </summary>
        public EquipmentStatusService EquipmentStatus
        {
            get
            {
                if (this.equipmentStatusService == null)
                    this.equipmentStatusService = new EquipmentStatusService(EquipmentModel);

                return equipmentStatusService;
            }
        }

        public ControlDiagnosticService ControlDiagnostic
        {
            get
            {
                if (controlDiagnosticService == null)
                    controlDiagnosticService = new ControlDiagnosticService(EquipmentModel);

                return controlDiagnosticService;
            }
        }

        public AlarmReportingService AlarmReporting
        {
            get
            {
                if (this.alarmReportingService == null)
                    this.alarmReportingService = new AlarmReportingService(EquipmentModel);

                return this.alarmReportingService;
            }
        }

        public DataCollectionService DataCollection
        {
            get
            {
                if (dataCollectionService == null)
                    dataCollectionService = new DataCollectionService(EquipmentModel);

                return dataCollectionService;
            }
        }

        public ProcessProgramService ProcessProgram
        {
            get
            {
                if (processProgramService == null)
                    processProgramService = new ProcessProgramService(EquipmentModel);

                return processProgramService;
            }
        }

        public WaferMappingService WaferMapping
        {
            get
            {
                if (waferMappingService == null)
                    waferMappingService = new WaferMappingService(EquipmentModel);

                return waferMappingService;
            }
        }

        /// <summary>
        /// Exposes the GenericObjectService, the stream 14 object-service builder, under the name
        /// ObjectService, created and cached like the other services.
        /// </summary>
        public GenericObjectService ObjectService
        {
            get
            {
                if (genericObjectService == null)
                    genericObjectService = new GenericObjectService(EquipmentModel);

                return genericObjectService;
            }
        }

        public ProcessingManagementService ProcessingManagement
        {
            get
            {
                if (processingManagementService == null)
                    processingManagementService = new ProcessingManagementService(EquipmentModel);

                return processingManagementService;
            }
        }

        public TerminalService TerminalDisplay
        {
            get
            {
                if (terminalService == null)
                    terminalService = new TerminalService(EquipmentModel);

                return terminalService;
            }
        }

        public CustomMessageService CustomMessage
        {
            get
            {
                if (customMessageService == null)
                    customMessageService = new CustomMessageService(EquipmentModel);

                return customMessageService;
            }
        }
    }
}
