/*
 * Alarm table of the tool model, laid out for XmlSerializer and exposed to COM. Alarms owns an
 * ALIDCollection written as repeated ALID elements directly inside Alarms. Each ALID stores its
 * settings as XML attributes in public double-underscore fields, and the plain properties, marked
 * XmlIgnore, read and write those same fields for code and COM clients. ALIDCollection builds on
 * IndexedCollection, giving it each alarm's id and logical name and casting results back to ALID.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torrozo.Semi.Common.ToolModel
{
    [Serializable()]
    [XmlType(TypeName = "Alarms")]
    [KnownType(typeof(ALID))]
    [Guid("2F792BBF-EF18-4F00-ABD4-993368A19164")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Alarms : IAlarmsModel
    {
        /// <summary>
        /// Only these double-underscore fields reach the XML, and with no wrapper element each ALID
        /// sits directly under Alarms.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(ALID), ElementName = "ALID", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public ALIDCollection __ALIDCollection;

        [XmlIgnore]
        public ALID this[int index]
        {
            get { return ALIDCollection[index]; }
        }

        /// <summary>Null when no alarm has the logical name.</summary>
        [XmlIgnore]
        public ALID this[string logicalName]
        {
            get { return ALIDCollection[logicalName]; }
        }

        [XmlIgnore]
        public int Count
        {
            get { return ALIDCollection.Count; }
        }

        /// <summary>
        /// Created empty on first read, so a deserialized Alarms with no ALID elements still
        /// indexes and counts without a null check. The field itself stays null until then.
        /// </summary>
        [XmlIgnore]
        public ALIDCollection ALIDCollection
        {
            get
            {
                if (__ALIDCollection == null) __ALIDCollection = new ALIDCollection();
                return __ALIDCollection;
            }
            set { __ALIDCollection = value; }
        }
    }

    /// <summary>
    /// COM clients reach Alarms through this interface, since ClassInterfaceType.None gives the
    /// class no interface of its own.
    /// </summary>
    [ComVisible(true), Guid("2F2B96F7-ADCC-4A07-9958-A242DF9D4FA6")]
    public interface IAlarmsModel
    {
        ALID this[int index] { get; }
        ALID this[string logicalName] { get; }
        int Count { get; }
        ALIDCollection ALIDCollection { get; set; }
    }

    /// <summary>
    /// An alarm. description is sent as ALTX; eventSet and eventClear are the ids of the CEIDs
    /// sent when the alarm is set and cleared.
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "ALID")]
    [Guid("36D3E855-C79C-4FB8-97B0-53C90DF9E247")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ALID : IALIDModel
    {
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "id", Form = XmlSchemaForm.Unqualified, DataType = "long")]
        public long __id;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "logicalName", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __logicalName;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "description", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __description;

        /// <summary>
        /// Enums are written by member name, so renaming a SECsAlarmCategory member makes files
        /// that use the old name unreadable.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "category", Form = XmlSchemaForm.Unqualified)]
        public SECsAlarmCategory __category;

        /// <summary>
        /// A missing attribute leaves the field at its default, which is false for enabled and 0
        /// for the ids.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "enabled", Form = XmlSchemaForm.Unqualified, DataType = "boolean")]
        public bool __enabled;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "eventSet", Form = XmlSchemaForm.Unqualified, DataType = "long")]
        public long __eventSet;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "eventClear", Form = XmlSchemaForm.Unqualified, DataType = "long")]
        public long __eventClear;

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
        public string description
        {
            get { return __description; }
            set { __description = value; }
        }

        [XmlIgnore]
        public SECsAlarmCategory category
        {
            get { return __category; }
            set { __category = value; }
        }

        [XmlIgnore]
        public bool enabled
        {
            get { return __enabled; }
            set { __enabled = value; }
        }

        [XmlIgnore]
        public long eventSet
        {
            get { return __eventSet; }
            set { __eventSet = value; }
        }

        [XmlIgnore]
        public long eventClear
        {
            get { return __eventClear; }
            set { __eventClear = value; }
        }
    }

    /// <summary>
    /// Property surface COM clients use for a single alarm. It mirrors the XmlIgnore properties of
    /// ALID.
    /// </summary>
    [ComVisible(true), Guid("E08BBCB8-5885-4BF6-A704-BE185F8EF6D4")]
    public interface IALIDModel
    {
        long id { get; set; }
        string logicalName { get; set; }
        string description { get; set; }
        SECsAlarmCategory category { get; set; }
        bool enabled { get; set; }
        long eventSet { get; set; }
        long eventClear { get; set; }
    }

    [Serializable()]
    [KnownType(typeof(ALID))]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ALIDCollection : IndexedCollection
    {
        /// <summary>
        /// The casts mean only ALID items may go into this collection, and any other type throws
        /// InvalidCastException when these run.
        /// </summary>
        protected override long IdOf(object obj) { return ((ALID)obj).id; }

        protected override string LogicalNameOf(object obj) { return ((ALID)obj).logicalName; }

        public ALID Add(ALID obj)
        {
            return (ALID)AddItem(obj);
        }

        /// <summary>
        /// Hides the inherited indexer so callers get ALID without casting.
        /// </summary>
        public new ALID this[int index]
        {
            get { return (ALID)base[index]; }
        }

        /// <summary>Null when no alarm has the logical name.</summary>
        public ALID this[string logicalName]
        {
            // A null from Find casts to null without throwing.
            get { return (ALID)Find(logicalName); }
        }
    }
}
