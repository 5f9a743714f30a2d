/*
 * Data variable table of the tool model for XmlSerializer and COM. DataVariables owns a
 * VariableTypeCollection written as repeated DVID elements directly inside DataVariables. Its
 * indexers and Count read through a property that creates the collection on first use.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torrozo.Semi.Common.ToolModel
{
    /// <summary>
    /// The data variables, written as repeated DVID elements of type VariableType.
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "DataVariables")]
    [KnownType(typeof(VariableType))]
    [Guid("CA4BBB2D-6AFD-4A0E-8F01-C7865874BB9C")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DataVariables : IDataVariablesModel
    {
        /// <summary>
        /// The element name is DVID but each element holds a VariableType, and only this field
        /// reaches the XML.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(VariableType), ElementName = "DVID", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public VariableTypeCollection __DVIDCollection;

        [XmlIgnore]
        public VariableType this[int index]
        {
            get { return DVIDCollection[index]; }
        }

        /// <summary>Null when no data variable has the logical name.</summary>
        [XmlIgnore]
        public VariableType this[string logicalName]
        {
            get { return DVIDCollection[logicalName]; }
        }

        [XmlIgnore]
        public int Count
        {
            get { return DVIDCollection.Count; }
        }

        /// <summary>
        /// This lazy creation lets a DataVariables loaded with no DVID elements still answer Count
        /// with 0.
        /// </summary>
        [XmlIgnore]
        public VariableTypeCollection DVIDCollection
        {
            get
            {
                if (__DVIDCollection == null) __DVIDCollection = new VariableTypeCollection();
                return __DVIDCollection;
            }
            set { __DVIDCollection = value; }
        }
    }

    /// <summary>
    /// COM clients reach DataVariables only through this interface.
    /// </summary>
    [ComVisible(true), Guid("0170A13C-14E9-4358-A780-7AF25E796716")]
    public interface IDataVariablesModel
    {
        VariableType this[int index] { get; }
        VariableType this[string logicalName] { get; }
        int Count { get; }
        VariableTypeCollection DVIDCollection { get; set; }
    }
}
