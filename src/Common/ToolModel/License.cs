/*
 * Holds a license id and path as two string attributes of a License element, read and written by
 * XmlSerializer through public fields with pass-through properties.
 */
using System.ComponentModel;
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torrozo.Semi.Common.ToolModel
{
    /// <summary>
    /// Create a New Class to store License Information
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "License")]
    public class License
    {
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "licenseId", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __licenseId;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "licensePath", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __licensePath;

        [XmlIgnore]
        public string licenseId
        {
            get { return __licenseId; }
            set { __licenseId = value; }
        }

        [XmlIgnore]
        public string licensePath
        {
            get { return __licensePath; }
            set { __licensePath = value; }
        }

        /// <summary>
        /// Sets nothing, so both strings stay null and are left out of the XML until assigned.
        /// </summary>
        public License()
        {
        }
    }
}
