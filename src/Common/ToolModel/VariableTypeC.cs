/*
 * VariableType holds one SECS variable: a numeric id, a logical name, its SECS format, its value
 * as text, an event trigger and a list of tool-to-host value mappings, all bound to XML through
 * the double-underscore fields. ECID adds min, max and units as strings. ECIDCollection plugs
 * ECID's id and logicalName into IndexedCollection, which gives lookup by both keys and throws on
 * a repeated id. tag and the mapping list's lazy creation exist only at run time and are never
 * written.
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
    /// A status variable, equipment constant or data variable (the DVID element uses this type
    /// directly; SVID and ECID derive from it).
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "VariableType")]
    [Guid("41E62CA5-B38E-4F66-9993-363F0ADDADE7")]
    [ClassInterface(ClassInterfaceType.None)]
    public class VariableType : IVariableTypeModel
    {
        /// <summary>
        /// The key ECIDCollection indexes. If the attribute is missing, it stays 0, so two
        /// constants both lacking an id make the second Add throw.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "id", Form = XmlSchemaForm.Unqualified, DataType = "long")]
        public long __id;

        /// <summary>
        /// The second lookup key in ECIDCollection. A null name is never indexed, so this[null]
        /// returns null.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "logicalName", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __logicalName;

        /// <summary>List means the value is kept at run time in tag, not in value.</summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "valueType", Form = XmlSchemaForm.Unqualified)]
        public SECSFormats __valueType;

        /// <summary>
        /// Held as text whatever valueType says. A U4 of 42 is stored as "42".
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "value", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __value;

        /// <summary>Logical name of the CEID sent when the value changes; "" for none.</summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "eventTrigger", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __eventTrigger;

        /// <summary>
        /// MappingValue elements sit directly under the variable's element, with no wrapper, and
        /// are read in document order.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(MappingValue), ElementName = "MappingValue", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public MappingValueCollection __MappingValueCollection;

        /// <summary>
        /// XmlSerializer runs this before reading attributes, so a file lacking eventTrigger leaves
        /// it as "".
        /// </summary>
        public VariableType()
        {
            // SetAttribute calls eventTrigger.Trim(), so it is never null.
            __eventTrigger = "";
        }

        /// <summary>
        /// No check is made here. Uniqueness is enforced only when the item is added to an
        /// ECIDCollection.
        /// </summary>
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
        public SECSFormats valueType
        {
            get { return __valueType; }
            set { __valueType = value; }
        }

        [XmlIgnore]
        public string value
        {
            get { return __value; }
            set { __value = value; }
        }

        [XmlIgnore]
        public string eventTrigger
        {
            get { return __eventTrigger; }
            set { __eventTrigger = value; }
        }

        /// <summary>The SECsDataItem of a List variable; never written to the XML.</summary>
        [XmlIgnore]
        public object tag { get; set; }

        [XmlIgnore]
        public MappingValueCollection MappingValueCollection
        {
            get
            {
                // Created on first read, so a variable without MappingValue elements reports an
                // empty collection.
                if (__MappingValueCollection == null) __MappingValueCollection = new MappingValueCollection();
                return __MappingValueCollection;
            }
            set { __MappingValueCollection = value; }
        }
    }

    /// <summary>
    /// The member order fixes the COM slot order. tag is left out, so COM clients cannot reach it
    /// through this interface.
    /// </summary>
    [ComVisible(true), Guid("79E94F80-49A7-4415-9698-75BF870B63CB")]
    public interface IVariableTypeModel
    {
        long id { get; set; }
        string logicalName { get; set; }
        SECSFormats valueType { get; set; }
        string value { get; set; }
        string eventTrigger { get; set; }
        MappingValueCollection MappingValueCollection { get; set; }
    }

    /// <summary>Maps a value reported by the tool to the value sent to the host.</summary>
    [Serializable()]
    [XmlType(TypeName = "MappingValue")]
    [Guid("9824E069-C18B-48B6-9BE4-A6761E93BE14")]
    [ClassInterface(ClassInterfaceType.None)]
    public class MappingValue : IMappingValueModel
    {
        /// <summary>
        /// Compared as text. No case or format conversion is made in this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "toolValue", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __toolValue;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "logicalValue", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __logicalValue;

        [XmlIgnore]
        public string toolValue
        {
            get { return __toolValue; }
            set { __toolValue = value; }
        }

        [XmlIgnore]
        public string logicalValue
        {
            get { return __logicalValue; }
            set { __logicalValue = value; }
        }
    }

    [ComVisible(true), Guid("AD51A93D-52F5-437F-8A40-BB8758BD3D21")]
    public interface IMappingValueModel
    {
        string toolValue { get; set; }
        string logicalValue { get; set; }
    }

    /// <summary>
    /// Offers only lookup by position. Finding the mapping for a given toolValue means scanning the
    /// list.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class MappingValueCollection : ArrayList
    {
        public MappingValue Add(MappingValue obj)
        {
            base.Add(obj);
            return obj;
        }

        public new MappingValue this[int index]
        {
            get { return (MappingValue)base[index]; }
        }
    }

    /// <summary>An equipment constant: a variable with limits and units.</summary>
    [Serializable()]
    [XmlType(TypeName = "ECID")]
    [KnownType(typeof(ECID))]
    [Guid("6F2DDFF9-55F3-4A9A-BE04-06CA6F724794")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ECID : VariableType, IECIDModel
    {
        /// <summary>
        /// min and max stay text, like value. Nothing in this class compares them with value or
        /// with each other.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "min", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __min;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "max", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __max;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "units", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __units;

        [XmlIgnore]
        public string min
        {
            get { return __min; }
            set { __min = value; }
        }

        [XmlIgnore]
        public string max
        {
            get { return __max; }
            set { __max = value; }
        }

        [XmlIgnore]
        public string units
        {
            get { return __units; }
            set { __units = value; }
        }
    }

    /// <summary>
    /// Has only the three ECID-specific members. A COM client needs IVariableTypeModel, which ECID
    /// also implements through its base, for id, value and the rest.
    /// </summary>
    [ComVisible(true), Guid("041A91DF-329E-4E30-8112-320A8368D15A")]
    public interface IECIDModel
    {
        string min { get; set; }
        string max { get; set; }
        string units { get; set; }
    }

    [Serializable()]
    [KnownType(typeof(ECID))]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ECIDCollection : IndexedCollection
    {
        /// <summary>
        /// Casts without checking. Through AddItem only ECIDs arrive here, because Add takes an
        /// ECID.
        /// </summary>
        protected override long IdOf(object obj) { return ((ECID)obj).id; }

        protected override string LogicalNameOf(object obj) { return ((ECID)obj).logicalName; }

        /// <summary>
        /// A repeated id throws ArgumentException. For example, id 5 twice gives "ECID id 5 is
        /// defined twice", since the type name ECIDCollection loses "Collection".
        /// </summary>
        public ECID Add(ECID obj)
        {
            return (ECID)AddItem(obj);
        }

        public new ECID this[int index]
        {
            // Position lookup goes straight to ArrayList and does not use the index.
            get { return (ECID)base[index]; }
        }

        /// <summary>Null when no constant has the logical name.</summary>
        public ECID this[string logicalName]
        {
            // Find goes through the Hashtable. It returns null for an unknown name and for null,
            // and the cast of null to ECID gives null.
            get { return (ECID)Find(logicalName); }
        }
    }
}
