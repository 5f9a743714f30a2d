/*
 * RemoteCommand groups the command definitions by message into three ArrayList-derived
 * collections. XmlSerializer fills them through the double-underscore fields, and the getters
 * create an empty collection whenever a field is null. Because XmlElement is placed on a
 * collection member, repeated S2F21, S2F41 or S2F49 elements sit directly under RemoteCommand with
 * no wrapper. S2F41Command inherits name and logicalName from S2F21Command and adds parameters,
 * and S2F49Command adds nothing. These collections only append; unlike IndexedCollection, they
 * neither index nor reject duplicates.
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
    /// The remote commands the equipment accepts: S2F21 commands, S2F41 host commands and S2F49
    /// enhanced remote commands. name is the RCMD on the wire, logicalName the application's name.
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "RemoteCommand")]
    [Guid("04565911-E57F-4B65-9F84-2188ACC045C2")]
    [ClassInterface(ClassInterfaceType.None)]
    public class RemoteCommand : IRemoteCommandModel
    {
        /// <summary>
        /// The Type argument makes XmlSerializer build an S2F21Command for each S2F21 element.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(S2F21Command), ElementName = "S2F21", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public S2F21CommandCollection __S2F21;

        /// <summary>
        /// Each S2F41 element becomes an S2F41Command, including its nested Parameter elements.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(S2F41Command), ElementName = "S2F41", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public S2F41CommandCollection __S2F41;

        /// <summary>
        /// Each S2F49 element becomes an S2F49Command, which has the same shape as an S2F41Command.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(S2F49Command), ElementName = "S2F49", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public S2F49CommandCollection __S2F49;

        [XmlIgnore]
        public S2F21CommandCollection S2F21
        {
            get
            {
                // Lazy creation means callers can Add without first checking for null.
                if (__S2F21 == null) __S2F21 = new S2F21CommandCollection();
                return __S2F21;
            }
            // Assigning null is allowed. The next get replaces it with a new empty collection.
            set { __S2F21 = value; }
        }

        [XmlIgnore]
        public S2F41CommandCollection S2F41
        {
            get
            {
                // Same lazy creation as S2F21, so the getter never returns null.
                if (__S2F41 == null) __S2F41 = new S2F41CommandCollection();
                return __S2F41;
            }
            set { __S2F41 = value; }
        }

        [XmlIgnore]
        public S2F49CommandCollection S2F49
        {
            get
            {
                // Same lazy creation as S2F21, so the getter never returns null.
                if (__S2F49 == null) __S2F49 = new S2F49CommandCollection();
                return __S2F49;
            }
            set { __S2F49 = value; }
        }
    }

    [ComVisible(true), Guid("82C688C1-A664-4916-B0AB-657F936C7FB7")]
    public interface IRemoteCommandModel
    {
        /// <summary>
        /// The setters let a COM client replace a whole collection at once.
        /// </summary>
        S2F21CommandCollection S2F21 { get; set; }
        S2F41CommandCollection S2F41 { get; set; }
        S2F49CommandCollection S2F49 { get; set; }
    }

    /// <summary>A remote command without parameters (S2F21).</summary>
    [Serializable()]
    [XmlType(TypeName = "S2F21Command")]
    [Guid("7E5175F3-7854-47C3-ADA0-B171FF190109")]
    [ClassInterface(ClassInterfaceType.None)]
    public class S2F21Command : IS2F21CommandModel
    {
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "name", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __name;

        /// <summary>
        /// Not sent on the wire. It is kept next to name so the application can work with its own
        /// name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "logicalName", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __logicalName;

        [XmlIgnore]
        public string name
        {
            get { return __name; }
            set { __name = value; }
        }

        [XmlIgnore]
        public string logicalName
        {
            get { return __logicalName; }
            set { __logicalName = value; }
        }
    }

    [ComVisible(true), Guid("12065223-C737-47FB-B535-FA52C560066B")]
    public interface IS2F21CommandModel
    {
        string name { get; set; }
        string logicalName { get; set; }
    }

    /// <summary>
    /// A host command (S2F41) and its parameters. Incoming parameters are matched to these by
    /// position, then by name and format.
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "S2F41Command")]
    [KnownType(typeof(CommandParameter))]
    [Guid("61941DB8-F161-43F9-8C7E-91F6653D03B4")]
    [ClassInterface(ClassInterfaceType.None)]
    public class S2F41Command : S2F21Command, IS2F41CommandModel
    {
        /// <summary>
        /// Parameter elements nested in an S2F41 or S2F49 element are read into this collection in
        /// document order. That order is the position used for matching.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(CommandParameter), ElementName = "Parameter", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public CommandParameterCollection __parameters;

        [XmlIgnore]
        public CommandParameterCollection parameters
        {
            // Created on first read, so a command with no Parameter elements reports an empty
            // collection and never null.
            get
            {
                if (__parameters == null) __parameters = new CommandParameterCollection();
                return __parameters;
            }
            set { __parameters = value; }
        }
    }

    /// <summary>
    /// It repeats name and logicalName instead of extending IS2F21CommandModel, so a COM client
    /// holding this interface reaches all three members. S2F41Command implements the two with the
    /// properties it inherits.
    /// </summary>
    [ComVisible(true), Guid("09889A28-95F9-480F-89D8-230B283EF604")]
    public interface IS2F41CommandModel
    {
        string name { get; set; }
        string logicalName { get; set; }
        CommandParameterCollection parameters { get; set; }
    }

    /// <summary>An enhanced remote command (S2F49); same shape as S2F41Command.</summary>
    [Serializable()]
    [XmlType(TypeName = "S2F49Command")]
    [Guid("944A2725-5AE9-4AA7-B37A-CFAC79883DF9")]
    [ClassInterface(ClassInterfaceType.None)]
    public class S2F49Command : S2F41Command
    {
    }

    /// <summary>
    /// KnownType is read only by DataContractSerializer. XmlSerializer takes the item type from the
    /// XmlElement Type on the owning field.
    /// </summary>
    [Serializable()]
    [KnownType(typeof(S2F21Command))]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class S2F21CommandCollection : ArrayList
    {
        /// <summary>
        /// An overload beside ArrayList.Add(object), which returns an index. This one returns the
        /// item it was given.
        /// </summary>
        public S2F21Command Add(S2F21Command obj)
        {
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Hides ArrayList's indexer but has only a getter. Assigning by index through this type
        /// therefore does not compile, and a non-S2F21Command stored through an ArrayList reference
        /// throws InvalidCastException here.
        /// </summary>
        public new S2F21Command this[int index]
        {
            get { return (S2F21Command)base[index]; }
        }
    }

    [Serializable()]
    [KnownType(typeof(S2F41Command))]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class S2F41CommandCollection : ArrayList
    {
        /// <summary>
        /// S2F49Command derives from S2F41Command, so this Add accepts it too.
        /// </summary>
        public S2F41Command Add(S2F41Command obj)
        {
            base.Add(obj);
            return obj;
        }

        public new S2F41Command this[int index]
        {
            // The cast succeeds for an S2F49Command, since it derives from S2F41Command.
            get { return (S2F41Command)base[index]; }
        }
    }

    [Serializable()]
    [KnownType(typeof(S2F49Command))]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class S2F49CommandCollection : ArrayList
    {
        public S2F49Command Add(S2F49Command obj)
        {
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Casts each item. Anything other than an S2F49Command or a type derived from it throws
        /// InvalidCastException.
        /// </summary>
        public new S2F49Command this[int index]
        {
            get { return (S2F49Command)base[index]; }
        }
    }

    /// <summary>
    /// A command parameter. name, logicalName and parameterType come from the tool model; value,
    /// valueList and ack are filled at run time for a received command and are not written.
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "CommandParameter")]
    [Guid("91C580CD-B919-455F-ABF6-8E62415E6233")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CommandParameter : ICommandParameterModel
    {
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "name", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __name;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "logicalName", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __logicalName;

        /// <summary>
        /// No DataType is given, so XmlSerializer writes the member name, such as Ascii, not its
        /// number 16. If the attribute is missing, the value stays List, the zero member.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "parameterType", Form = XmlSchemaForm.Unqualified)]
        public SECSFormats __parameterType;

        [XmlIgnore]
        public string name
        {
            get { return __name; }
            set { __name = value; }
        }

        [XmlIgnore]
        public string logicalName
        {
            get { return __logicalName; }
            set { __logicalName = value; }
        }

        [XmlIgnore]
        public SECSFormats parameterType
        {
            get { return __parameterType; }
            set { __parameterType = value; }
        }

        /// <summary>
        /// value, valueList and ack are XmlIgnore and have no bound field. Each instance starts
        /// with value null, an empty list of its own, and ack 0.
        /// </summary>
        [XmlIgnore]
        public string value { get; set; }

        /// <summary>The values of an array or List parameter.</summary>
        [XmlIgnore]
        public ArrayList valueList { get; set; } = new ArrayList();

        /// <summary>CPACK/CPEACK of a rejected parameter (1 unknown name, 3 wrong format).</summary>
        [XmlIgnore]
        public int ack { get; set; }
    }

    /// <summary>
    /// Also exposes the run-time members, so a COM client can read value, valueList and ack of a
    /// received command.
    /// </summary>
    [ComVisible(true), Guid("2C40DDA0-96AB-4E16-AFD0-81AD7CC8E0F4")]
    public interface ICommandParameterModel
    {
        string name { get; set; }
        string logicalName { get; set; }
        SECSFormats parameterType { get; set; }
        string value { get; set; }
        ArrayList valueList { get; set; }
        int ack { get; set; }
    }

    [Serializable()]
    [KnownType(typeof(CommandParameter))]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class CommandParameterCollection : ArrayList
    {
        /// <summary>
        /// Appends without checking for a repeated name, as received parameters may repeat one.
        /// </summary>
        public CommandParameter Add(CommandParameter obj)
        {
            base.Add(obj);
            return obj;
        }

        public new CommandParameter this[int index]
        {
            get { return (CommandParameter)base[index]; }
        }

        /// <summary>
        /// The first parameter with the logical name, or null. A plain search, since received
        /// parameters may repeat a name or have none.
        /// </summary>
        public CommandParameter this[string logicalName]
        {
            // A linear search from the start. Passing null returns the first parameter whose
            // logicalName is also null, because == on two null strings is true.
            get
            {
                foreach (CommandParameter parameter in this)
                {
                    // string == compares ordinally and is case-sensitive, so "Run" does not find
                    // "run".
                    if (parameter.logicalName == logicalName) return parameter;
                }
                return null;
            }
        }
    }
}
