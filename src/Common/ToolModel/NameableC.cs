/*
 * Nameable carries the equipment's identity as plain string attributes of a Nameable element,
 * bound through the double-underscore fields. None of them has a Specified flag. XmlSerializer
 * omits an attribute whose string is null and writes an empty string as an empty attribute. The
 * constructor gives id a starting value of "". The other six members start null and stay so unless
 * a file or caller sets them.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torrozo.Semi.Common.ToolModel
{
    /// <summary>
    /// Identity of the equipment. id names the log files; model and softwareRev are sent as MDLN
    /// and SOFTREV.
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "Nameable")]
    [Guid("5BC08A5B-BC68-411F-9813-C28C2C01EA50")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Nameable : INameableModel
    {
        /// <summary>
        /// The constructor's "" is written as an empty id attribute, not omitted.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "id", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __id;

        /// <summary>
        /// alias, description, make and locator have no default, so each is left out of the XML
        /// while null.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "alias", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __alias;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "description", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __description;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "make", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __make;

        /// <summary>
        /// model and softwareRev are written under the same attribute names as the properties, with
        /// no conversion.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "model", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __model;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "locator", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __locator;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "softwareRev", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __softwareRev;

        /// <summary>
        /// XmlSerializer calls this constructor before reading attributes, so a file lacking id
        /// still yields "".
        /// </summary>
        public Nameable()
        {
            // InitializeTracer calls id.Replace, so id is never null.
            __id = "";
        }

        [XmlIgnore]
        public string id
        {
            // Returns the field itself, so reading after a deserialize shows exactly what the file
            // held.
            get { return __id; }
            set { __id = value; }
        }

        [XmlIgnore]
        public string alias
        {
            get { return __alias; }
            set { __alias = value; }
        }

        [XmlIgnore]
        public string description
        {
            get { return __description; }
            set { __description = value; }
        }

        [XmlIgnore]
        public string make
        {
            get { return __make; }
            set { __make = value; }
        }

        [XmlIgnore]
        public string model
        {
            get { return __model; }
            set { __model = value; }
        }

        [XmlIgnore]
        public string locator
        {
            get { return __locator; }
            set { __locator = value; }
        }

        [XmlIgnore]
        public string softwareRev
        {
            get { return __softwareRev; }
            set { __softwareRev = value; }
        }
    }

    /// <summary>
    /// The member order here fixes the COM slot order, so new members belong at the end. Nameable
    /// implements the interface with its properties of the same names.
    /// </summary>
    [ComVisible(true), Guid("7810BA62-50E2-4DB8-B4DD-0F4786564958")]
    public interface INameableModel
    {
        string id { get; set; }
        string alias { get; set; }
        string description { get; set; }
        string make { get; set; }
        string model { get; set; }
        string locator { get; set; }
        string softwareRev { get; set; }
    }
}
