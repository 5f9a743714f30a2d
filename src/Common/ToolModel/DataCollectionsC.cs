/*
 * Data collection part of the tool model: collection events, reports and the variables each report
 * carries, shaped for XmlSerializer and exposed to COM. DataCollections holds one CEIDs and one
 * RPTIDs element. CEIDs lists CEID elements, each carrying its linked reports as nested RPTID
 * elements, and RPTIDs lists the defined reports, each listing its ReportVariable elements. Every
 * collection property creates its list on first read, so callers never see null, and the typed
 * collections cast items back from their untyped bases.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torrozo.Semi.Common.ToolModel
{
    /// <summary>
    /// Collection events (CEIDs) and reports (RPTIDs). A report linked to an event is written in
    /// full under its CEID as well, since the event report is built from that copy.
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "DataCollections")]
    [Guid("A0BE7748-2D87-473E-950C-F91E6039220B")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DataCollections : IDataCollectionsModel
    {
        /// <summary>
        /// Unlike the ALID list, CEIDs and RPTIDs are each written as one wrapper element under
        /// DataCollections, with their items inside.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(CEIDs), ElementName = "CEIDs", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public CEIDs __CEIDs;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(RPTIDs), ElementName = "RPTIDs", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public RPTIDs __RPTIDs;

        [XmlIgnore]
        public CEIDs CEIDs
        {
            // A first read after a load with no CEIDs element creates an empty one, so a later
            // save writes an empty CEIDs element.
            get
            {
                if (__CEIDs == null) __CEIDs = new CEIDs();
                return __CEIDs;
            }
            set { __CEIDs = value; }
        }

        /// <summary>
        /// The two lists are separate objects, and nothing here keeps a report in RPTIDs and its
        /// copy under a CEID in step.
        /// </summary>
        [XmlIgnore]
        public RPTIDs RPTIDs
        {
            get
            {
                if (__RPTIDs == null) __RPTIDs = new RPTIDs();
                return __RPTIDs;
            }
            set { __RPTIDs = value; }
        }
    }

    /// <summary>
    /// COM view of DataCollections, through which either list can be replaced wholesale via the
    /// setters.
    /// </summary>
    [ComVisible(true), Guid("47AE42CA-84CC-45AD-8B1F-88EA4483CB05")]
    public interface IDataCollectionsModel
    {
        CEIDs CEIDs { get; set; }
        RPTIDs RPTIDs { get; set; }
    }

    [Serializable()]
    [XmlType(TypeName = "CEIDs")]
    [KnownType(typeof(CEID))]
    [Guid("220B9F54-0A0A-4735-9A02-264602F99725")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CEIDs : ICEIDsModel
    {
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(CEID), ElementName = "CEID", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public CEIDCollection __CEIDCollection;

        /// <summary>
        /// Items are reached by position only here, and lookup by logical name goes through
        /// CEIDCollection[string].
        /// </summary>
        [XmlIgnore]
        public CEID this[int index]
        {
            get { return CEIDCollection[index]; }
        }

        [XmlIgnore]
        public int Count
        {
            get { return CEIDCollection.Count; }
        }

        [XmlIgnore]
        public CEIDCollection CEIDCollection
        {
            get
            {
                if (__CEIDCollection == null) __CEIDCollection = new CEIDCollection();
                return __CEIDCollection;
            }
            set { __CEIDCollection = value; }
        }
    }

    /// <summary>
    /// COM view of CEIDs, which like the class offers no name lookup.
    /// </summary>
    [ComVisible(true), Guid("D3C6C7E7-951A-4FD1-847E-20DB7DFE2030")]
    public interface ICEIDsModel
    {
        CEID this[int index] { get; }
        int Count { get; }
        CEIDCollection CEIDCollection { get; set; }
    }

    /// <summary>A collection event with the reports linked to it.</summary>
    [Serializable()]
    [XmlType(TypeName = "CEID")]
    [KnownType(typeof(RPTID))]
    [Guid("F85121AC-57D7-4E6A-834C-69EB53A20DEA")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CEID : ICEIDModel
    {
        /// <summary>
        /// CEIDCollection reads this through IdOf, and ALID.eventSet and eventClear name events by
        /// this id.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "id", Form = XmlSchemaForm.Unqualified, DataType = "long")]
        public long __id;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "logicalName", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __logicalName;

        /// <summary>
        /// Defaults to false when the attribute is absent, since CEID sets no value of its own.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "enabled", Form = XmlSchemaForm.Unqualified, DataType = "boolean")]
        public bool __enabled;

        /// <summary>
        /// The reports linked to this event, held in full as nested RPTID elements rather than as
        /// references into RPTIDs.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(RPTID), ElementName = "RPTID", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public RPTIDCollection __RPTIDCollection;

        [XmlIgnore]
        public long id
        {
            get { return __id; }
            set { __id = value; }
        }

        [XmlIgnore]
        public string logicalName
        {
            get { return __logicalName; }
            set { __logicalName = value; }
        }

        [XmlIgnore]
        public bool enabled
        {
            get { return __enabled; }
            set { __enabled = value; }
        }

        [XmlIgnore]
        public RPTIDCollection RPTIDCollection
        {
            // An event with no links writes no RPTID children, whether the field is null or empty.
            get
            {
                if (__RPTIDCollection == null) __RPTIDCollection = new RPTIDCollection();
                return __RPTIDCollection;
            }
            set { __RPTIDCollection = value; }
        }
    }

    /// <summary>
    /// COM view of one event, with the same members as the CEID properties.
    /// </summary>
    [ComVisible(true), Guid("E3224DA2-9B83-4CDE-8FFD-73FA32CB3768")]
    public interface ICEIDModel
    {
        long id { get; set; }
        string logicalName { get; set; }
        bool enabled { get; set; }
        RPTIDCollection RPTIDCollection { get; set; }
    }

    [Serializable()]
    [KnownType(typeof(CEID))]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class CEIDCollection : IndexedCollection
    {
        /// <summary>
        /// The casts restrict this collection to CEID items, and anything else throws
        /// InvalidCastException when these run.
        /// </summary>
        protected override long IdOf(object obj) { return ((CEID)obj).id; }

        protected override string LogicalNameOf(object obj) { return ((CEID)obj).logicalName; }

        public CEID Add(CEID obj)
        {
            return (CEID)AddItem(obj);
        }

        /// <summary>
        /// Hides the inherited indexer so callers get CEID directly.
        /// </summary>
        public new CEID this[int index]
        {
            get { return (CEID)base[index]; }
        }

        /// <summary>Null when no event has the logical name.</summary>
        public CEID this[string logicalName]
        {
            get { return (CEID)Find(logicalName); }
        }
    }

    [Serializable()]
    [XmlType(TypeName = "RPTIDs")]
    [KnownType(typeof(RPTID))]
    [Guid("17DDC819-DD3B-4E3D-AD68-5AA7355AB4CF")]
    [ClassInterface(ClassInterfaceType.None)]
    public class RPTIDs : IRPTIDsModel
    {
        /// <summary>
        /// Every defined report, written as RPTID elements inside the RPTIDs wrapper.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(RPTID), ElementName = "RPTID", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public RPTIDCollection __RPTIDCollection;

        /// <summary>
        /// Goes through the lazy property, so adding to a fresh RPTIDs first creates the
        /// collection. The result is whatever RPTIDCollection.Add returns.
        /// </summary>
        public RPTID Add(RPTID obj)
        {
            return RPTIDCollection.Add(obj);
        }

        /// <summary>
        /// Clearing a never-used RPTIDs creates an empty collection and then clears it.
        /// </summary>
        public void Clear()
        {
            RPTIDCollection.Clear();
        }

        [XmlIgnore]
        public RPTID this[int index]
        {
            get { return RPTIDCollection[index]; }
        }

        [XmlIgnore]
        public int Count
        {
            get { return RPTIDCollection.Count; }
        }

        [XmlIgnore]
        public RPTIDCollection RPTIDCollection
        {
            get
            {
                if (__RPTIDCollection == null) __RPTIDCollection = new RPTIDCollection();
                return __RPTIDCollection;
            }
            set { __RPTIDCollection = value; }
        }
    }

    /// <summary>
    /// COM view of RPTIDs, adding Add and Clear, which the CEIDs interface lacks.
    /// </summary>
    [ComVisible(true), Guid("C9AC579C-29D7-433C-AC6D-66A2ADF31420")]
    public interface IRPTIDsModel
    {
        RPTID Add(RPTID obj);
        void Clear();
        RPTID this[int index] { get; }
        int Count { get; }
        RPTIDCollection RPTIDCollection { get; set; }
    }

    /// <summary>A report: an id and the variables it carries. The element class is RPTID.</summary>
    [Serializable()]
    [XmlType(TypeName = "RPTIDType")]
    [Guid("68AADACB-D129-4150-A20A-971FDBF23EAE")]
    [ClassInterface(ClassInterfaceType.None)]
    public class RPTIDType : IRPTIDTypeModel
    {
        /// <summary>
        /// RPTIDCollection reads this id through IdOf.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "id", Form = XmlSchemaForm.Unqualified, DataType = "long")]
        public long __id;

        /// <summary>
        /// XmlSerializer builds reports through the parameterless constructor, so a report loaded
        /// without this attribute keeps the "" set there rather than null.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "logicalName", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __logicalName;

        /// <summary>
        /// The report's variables in order, one ReportVariable element each.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(ReportVariable), ElementName = "ReportVariable", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public ReportVariableCollection __ReportVariableCollection;

        public RPTIDType()
        {
            // S2F33 names a host-defined report only when logicalName is still "".
            __logicalName = "";
        }

        [XmlIgnore]
        public long id
        {
            get { return __id; }
            set { __id = value; }
        }

        [XmlIgnore]
        public string logicalName
        {
            get { return __logicalName; }
            set { __logicalName = value; }
        }

        [XmlIgnore]
        public ReportVariable this[int index]
        {
            get { return ReportVariableCollection[index]; }
        }

        /// <summary>
        /// Reading Count creates the variable list if it was null, so it returns 0 rather than
        /// throwing.
        /// </summary>
        [XmlIgnore]
        public int Count
        {
            get { return ReportVariableCollection.Count; }
        }

        [XmlIgnore]
        public ReportVariableCollection ReportVariableCollection
        {
            get
            {
                if (__ReportVariableCollection == null) __ReportVariableCollection = new ReportVariableCollection();
                return __ReportVariableCollection;
            }
            set { __ReportVariableCollection = value; }
        }
    }

    /// <summary>
    /// COM view of a report, which RPTID inherits through RPTIDType.
    /// </summary>
    [ComVisible(true), Guid("9737BE2C-ECF1-4265-8BCE-6F295F5C44E6")]
    public interface IRPTIDTypeModel
    {
        long id { get; set; }
        string logicalName { get; set; }
        ReportVariable this[int index] { get; }
        int Count { get; }
        ReportVariableCollection ReportVariableCollection { get; set; }
    }

    /// <summary>
    /// It adds no members, and its XmlType gives the name RPTID where the base type carries
    /// RPTIDType.
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "RPTID")]
    [KnownType(typeof(RPTID))]
    [Guid("F1A2DC66-DECA-45E5-8235-362B160B26E5")]
    [ClassInterface(ClassInterfaceType.None)]
    public class RPTID : RPTIDType
    {
    }

    /// <summary>
    /// Typed list of RPTID used by both RPTIDs and each CEID. Unlike CEIDCollection, it has no name
    /// indexer.
    /// </summary>
    [Serializable()]
    [KnownType(typeof(RPTID))]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class RPTIDCollection : IndexedCollection
    {
        /// <summary>
        /// The casts mean a plain RPTIDType that is not an RPTID throws InvalidCastException when
        /// these run.
        /// </summary>
        protected override long IdOf(object obj) { return ((RPTID)obj).id; }

        protected override string LogicalNameOf(object obj) { return ((RPTID)obj).logicalName; }

        public RPTID Add(RPTID obj)
        {
            return (RPTID)AddItem(obj);
        }

        public new RPTID this[int index]
        {
            get { return (RPTID)base[index]; }
        }
    }

    /// <summary>A variable in a report; varType tells which collection holds id.</summary>
    [Serializable()]
    [XmlType(TypeName = "ReportVariable")]
    [Guid("02AE5463-F7DE-4B0D-8C26-3E6212D68DAD")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ReportVariable : IReportVariableModel
    {
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "id", Form = XmlSchemaForm.Unqualified, DataType = "long")]
        public long __id;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "logicalName", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __logicalName;

        /// <summary>
        /// Written by SecsVariableType member name, and when absent it keeps the enum's default.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "varType", Form = XmlSchemaForm.Unqualified)]
        public SecsVariableType __varType;

        [XmlIgnore]
        public long id
        {
            get { return __id; }
            set { __id = value; }
        }

        [XmlIgnore]
        public string logicalName
        {
            get { return __logicalName; }
            set { __logicalName = value; }
        }

        [XmlIgnore]
        public SecsVariableType varType
        {
            get { return __varType; }
            set { __varType = value; }
        }
    }

    [ComVisible(true), Guid("013880C9-8911-457A-8827-0B46625CC10B")]
    public interface IReportVariableModel
    {
        long id { get; set; }
        string logicalName { get; set; }
        SecsVariableType varType { get; set; }
    }

    /// <summary>
    /// ArrayList keeps insertion order, which is also the order the variables are written to XML.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ReportVariableCollection : ArrayList
    {
        /// <summary>
        /// Returns the argument itself so calls can be chained. An argument typed only as object
        /// binds to ArrayList.Add instead, and a non-ReportVariable stored that way makes the typed
        /// indexer throw InvalidCastException.
        /// </summary>
        public ReportVariable Add(ReportVariable obj)
        {
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Hides ArrayList's object indexer with a read-only typed one, while setting by index
        /// still works through a base ArrayList reference.
        /// </summary>
        public new ReportVariable this[int index]
        {
            get { return (ReportVariable)base[index]; }
        }
    }
}
