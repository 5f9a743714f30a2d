/*
 * Two booleans, bound as XML attributes and read through IProcessProgramModel. No constructor sets
 * them, so both start false, and the library passes S7F17 and S7F19 on unless the file says true.
 * With no Specified flags, both attributes are always written.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torrozo.Semi.Common.ToolModel
{
    /// <summary>
    /// Whether the library answers S7F17 (delete) and S7F19 (directory) itself; false passes them
    /// to the application.
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "ProcessProgram")]
    [Guid("C149DFAF-9EF7-4C48-923D-4DEB56A19DF0")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ProcessProgram : IProcessProgramModel
    {
        /// <summary>
        /// If the attribute is absent, the value stays false. A model file must set it to true for
        /// the library to answer S7F17 itself.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "autoHandleS7F17", Form = XmlSchemaForm.Unqualified, DataType = "boolean")]
        public bool __autoHandleS7F17;

        /// <summary>
        /// Same default as autoHandleS7F17: absent means false, so S7F19 goes to the application.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "autoHandleS7F19", Form = XmlSchemaForm.Unqualified, DataType = "boolean")]
        public bool __autoHandleS7F19;

        [XmlIgnore]
        public bool autoHandleS7F17
        {
            get { return __autoHandleS7F17; }
            set { __autoHandleS7F17 = value; }
        }

        [XmlIgnore]
        public bool autoHandleS7F19
        {
            get { return __autoHandleS7F19; }
            set { __autoHandleS7F19 = value; }
        }
    }

    /// <summary>
    /// COM clients reach ProcessProgram's two settings only through this interface, as its class
    /// interface is turned off.
    /// </summary>
    [ComVisible(true), Guid("903CC97A-4FA7-423E-B0F9-007BA09E402F")]
    public interface IProcessProgramModel
    {
        bool autoHandleS7F17 { get; set; }
        bool autoHandleS7F19 { get; set; }
    }
}
