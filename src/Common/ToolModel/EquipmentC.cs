/*
 * Holds the root of an equipment configuration that XmlSerializer reads and writes as an Equipment
 * element, with two attributes and one child element per sub-model. Each part is stored in a
 * public double-underscore field that carries the XML mapping. A same-named property marked
 * XmlIgnore wraps that field, so the serializer works only on the fields while code goes through
 * the properties. The getters for sub-models create an empty instance when the field is null, so
 * reading one never returns null, but it does make that element appear on the next save. No class
 * interface is generated, so COM callers use IEquipmentModel.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torrozo.Semi.Common.ToolModel
{
    /// <summary>
    /// Equipment class holds equipment constants, data variables, status variables etc.,
    /// </summary>
    [XmlRoot(ElementName = "Equipment", IsNullable = false)]
    [Serializable()]
    [System.Runtime.InteropServices.GuidAttribute("3B735889-FDEE-4da6-9A8E-8F539B9F49DF")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class Equipment : IEquipmentModel
    {
        /// <summary>
        /// Written as the persistence attribute. A bool here has no Specified companion, so the
        /// attribute is always written, false included.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "persistence", Form = XmlSchemaForm.Unqualified, DataType = "boolean")]
        public bool __persistence;

        /// <summary>
        /// Raw schemaVersion attribute. A null value is left out of the XML, while the
        /// SchemaVersion getter fills in 1.0.0 when it is read.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "schemaVersion", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __schemaVersion;

        /// <summary>
        /// Child elements use IsNullable false. A null field writes no element at all, and a file
        /// without the element leaves the field null after loading. The property getters below then
        /// cover that by creating an empty instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(License), ElementName = "License", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public License __License;

        /// <summary>
        /// Reached through the Nameable property of this class; IEquipmentModel declares no member
        /// for it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(Nameable), ElementName = "Nameable", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public Nameable __Nameable;

        /// <summary>
        /// A GemConnection made lazily still gets its defaults from its own constructor, so it is
        /// usable without further setup.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(GemConnection), ElementName = "GemConnection", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public GemConnection __GemConnection;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(Startups), ElementName = "Startups", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public Startups __Startups;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(SecsItemFormats), ElementName = "SecsItemFormats", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public SecsItemFormats __SecsItemFormats;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(Logger), ElementName = "Logger", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public Logger __Logger;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(Clock), ElementName = "Clock", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public Clock __Clock;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(RemoteCommand), ElementName = "RemoteCommand", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public RemoteCommand __RemoteCommand;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(StatusVariables), ElementName = "StatusVariables", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public StatusVariables __StatusVariables;

        /// <summary>
        /// Holds the ECID list. An EquipmentConstants created here also creates its inner
        /// ECIDCollection on first use, so enumerating or counting works on a fresh model.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(EquipmentConstants), ElementName = "EquipmentConstants", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public EquipmentConstants __EquipmentConstants;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(DataVariables), ElementName = "DataVariables", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public DataVariables __DataVariables;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(DataCollections), ElementName = "DataCollections", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public DataCollections __DataCollections;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(Alarms), ElementName = "Alarms", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public Alarms __Alarms;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(ProcessProgram), ElementName = "ProcessProgram", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public ProcessProgram __ProcessProgram;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(WaferMapping), ElementName = "WaferMapping", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public WaferMapping __WaferMapping;

        /// <summary>
        /// Plain pass-through with no lazy default; the bool field is false until it is set or
        /// loaded.
        /// </summary>
        [XmlIgnore]
        public bool Persistence
        {
            get { return __persistence; }
            set { __persistence = value; }
        }

        [XmlIgnore]
        public string SchemaVersion
        {
            get
            {
                // Normalizes null or empty to 1.0.0 and stores it, so the first read changes the
                // field. For example, after loading XML without schemaVersion the field is null, a
                // read returns 1.0.0, and a later save writes schemaVersion="1.0.0".
                if (__schemaVersion == "" || __schemaVersion == null)
                {
                    __schemaVersion = "1.0.0";
                }
                return __schemaVersion;
            }
            // Accepts null or empty; the next read turns either one back into 1.0.0.
            set { __schemaVersion = value; }
        }

        [XmlIgnore]
        public License License
        {
            get
            {
                // License's constructor sets nothing, so a License created here starts with both
                // attributes null, and they are omitted when saved.
                if (__License == null) __License = new License();
                return __License;
            }
            // Setting null is allowed; the next read replaces it with a fresh empty instance.
            set { __License = value; }
        }

        [XmlIgnore]
        public Nameable Nameable
        {
            get
            {
                if (__Nameable == null) __Nameable = new Nameable();
                return __Nameable;
            }
            set { __Nameable = value; }
        }

        [XmlIgnore]
        public GemConnection GemConnection
        {
            get
            {
                // A GemConnection made here comes with protocol Hsms, device id 0,
                // maxOpenTransactions 3 and multipleOpen false from its constructor.
                if (__GemConnection == null) __GemConnection = new GemConnection();
                return __GemConnection;
            }
            set { __GemConnection = value; }
        }

        [XmlIgnore]
        public Startups Startups
        {
            get
            {
                // Side effect of reading: after this getter runs, a Startups element is written on
                // save even if nothing in it was changed.
                if (__Startups == null) __Startups = new Startups();
                return __Startups;
            }
            set { __Startups = value; }
        }

        [XmlIgnore]
        public SecsItemFormats SecsItemFormats
        {
            get
            {
                if (__SecsItemFormats == null) __SecsItemFormats = new SecsItemFormats();
                return __SecsItemFormats;
            }
            set { __SecsItemFormats = value; }
        }

        [XmlIgnore]
        public Logger Logger
        {
            get
            {
                if (__Logger == null) __Logger = new Logger();
                return __Logger;
            }
            set { __Logger = value; }
        }

        [XmlIgnore]
        public Clock Clock
        {
            get
            {
                if (__Clock == null) __Clock = new Clock();
                return __Clock;
            }
            set { __Clock = value; }
        }

        [XmlIgnore]
        public RemoteCommand RemoteCommand
        {
            get
            {
                if (__RemoteCommand == null) __RemoteCommand = new RemoteCommand();
                return __RemoteCommand;
            }
            set { __RemoteCommand = value; }
        }

        [XmlIgnore]
        public StatusVariables StatusVariables
        {
            get
            {
                if (__StatusVariables == null) __StatusVariables = new StatusVariables();
                return __StatusVariables;
            }
            set { __StatusVariables = value; }
        }

        [XmlIgnore]
        public EquipmentConstants EquipmentConstants
        {
            get
            {
                // Reading Count on a brand-new model passes through two lazy steps. This getter
                // creates EquipmentConstants, whose ECIDCollection getter then creates the empty
                // list, so Count returns 0 instead of failing on null.
                if (__EquipmentConstants == null) __EquipmentConstants = new EquipmentConstants();
                return __EquipmentConstants;
            }
            // Assigning null drops the element from the next save, until a later read recreates an
            // empty one.
            set { __EquipmentConstants = value; }
        }

        [XmlIgnore]
        public DataVariables DataVariables
        {
            get
            {
                if (__DataVariables == null) __DataVariables = new DataVariables();
                return __DataVariables;
            }
            set { __DataVariables = value; }
        }

        [XmlIgnore]
        public DataCollections DataCollections
        {
            get
            {
                if (__DataCollections == null) __DataCollections = new DataCollections();
                return __DataCollections;
            }
            set { __DataCollections = value; }
        }

        [XmlIgnore]
        public Alarms Alarms
        {
            get
            {
                if (__Alarms == null) __Alarms = new Alarms();
                return __Alarms;
            }
            set { __Alarms = value; }
        }

        [XmlIgnore]
        public ProcessProgram ProcessProgram
        {
            get
            {
                if (__ProcessProgram == null) __ProcessProgram = new ProcessProgram();
                return __ProcessProgram;
            }
            set { __ProcessProgram = value; }
        }

        [XmlIgnore]
        public WaferMapping WaferMapping
        {
            get
            {
                // Because the field keeps the very instance returned here, edits a caller makes to
                // the returned object are included when the Equipment is saved.
                if (__WaferMapping == null) __WaferMapping = new WaferMapping();
                return __WaferMapping;
            }
            set { __WaferMapping = value; }
        }

        /// <summary>
        /// Leaves every child field null and __persistence false. Children appear only when their
        /// getters are read or the XML supplies them.
        /// </summary>
        public Equipment()
        {
        }
    }

    /// <summary>
    /// IEquipment interface for Equipment
    /// </summary>
    [ComVisible(true)]
    [Guid("33A776D6-1A0B-4e78-ADE6-73464EB7EEE5")]
    public interface IEquipmentModel
    {
        /// <summary>
        /// Property To SaveToolVariables is True
        /// </summary>
        bool Persistence { get; set; }
        /// <summary>
        /// Schema version of xml file
        /// </summary>
        string SchemaVersion { get; set; }
        /// <summary>
        /// License property of IEquipment
        /// </summary>
        License License { get; set; }

        /// <summary>
        /// COM callers reach this part only through this interface member, because Equipment
        /// declares ClassInterfaceType.None. The getter behind it creates an empty
        /// EquipmentConstants on first read.
        /// </summary>
        EquipmentConstants EquipmentConstants { get; set; }

        /// <summary>
        /// Gem connection of IEquipment
        /// </summary>
        GemConnection GemConnection { get; set; }
        /// <summary>
        /// Startups of IEquipment
        /// </summary>
        Startups Startups { get; set; }
        /// <summary>
        /// SecsItemFormats of IEquipment
        /// </summary>
        SecsItemFormats SecsItemFormats { get; set; }
        /// <summary>
        /// Logger of IEquipment
        /// </summary>
        Logger Logger { get; set; }
        /// <summary>
        /// Clock of IEquipment
        /// </summary>
        Clock Clock { get; set; }
        /// <summary>
        /// RemoteCommand component in IEquipment
        /// </summary>
        RemoteCommand RemoteCommand { get; set; }
        /// <summary>
        /// StatusVariables collection in IEquipment
        /// </summary>
        StatusVariables StatusVariables { get; set; }

        /// <summary>
        /// DataVariables collection in IEquipment
        /// </summary>
        DataVariables DataVariables { get; set; }
        /// <summary>
        /// DataCollections collection in IEquipment
        /// </summary>
        DataCollections DataCollections { get; set; }
        /// <summary>
        /// Alarms in IEquipment
        /// </summary>
        Alarms Alarms { get; set; }
        /// <summary>
        /// ProcessProgram of IEquipment
        /// </summary>
        ProcessProgram ProcessProgram { get; set; }

        /// <summary>
        /// Getters behind this interface never return null. Assigning null only clears the field
        /// until the next read creates a fresh WaferMapping.
        /// </summary>
        WaferMapping WaferMapping { get; set; }
    }
}
