/*
 * Holds the HSMS parameter set as XML attributes: connection mode, link-test interval, local and
 * remote address and port, and five timeout values. Each non-string value has a bool Specified
 * flag that XmlSerializer looks up by name to decide whether to write the attribute, and each
 * property setter raises its flag. The constructor assigns every default through those setters, so
 * a new instance writes all eleven attributes. Values are stored exactly as given.
 */
using System;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torrozo.Semi.Common.ToolModel
{
    /// <summary>
    /// HSMS class holds HSMS parameters
    /// </summary>
    [Serializable()]
    [System.Runtime.InteropServices.GuidAttribute("056632F7-AE6F-4458-9FEE-F87DBA32D3DB")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [XmlType(TypeName = "HSMS")]
    public class HSMS : IHSMSModel
    {
        /// <summary>
        /// Written only while __connectionModeSpecified is true; the enum value is written by its
        /// member name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "connectionMode", Form = XmlSchemaForm.Unqualified)]
        public HsmsConnectionMode __connectionMode;

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __connectionModeSpecified;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "linktestInterval", Form = XmlSchemaForm.Unqualified, DataType = "int")]
        public int __linktestInterval;

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __linktestIntervalSpecified;

        /// <summary>
        /// Strings have no Specified flag. A null address is simply omitted, and an empty one is
        /// written as an empty attribute.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "localIPAddress", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __localIPAddress;

        /// <summary>
        /// When the XML lacks localPortNumber, the serializer leaves the constructor value 5001 in
        /// this field.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "localPortNumber", Form = XmlSchemaForm.Unqualified, DataType = "int")]
        public int __localPortNumber;

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __localPortNumberSpecified;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "remoteIPAddress", Form = XmlSchemaForm.Unqualified, DataType = "string")]
        public string __remoteIPAddress;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "remotePortNumber", Form = XmlSchemaForm.Unqualified, DataType = "int")]
        public int __remotePortNumber;

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __remotePortNumberSpecified;

        /// <summary>
        /// The five timeout fields share one pattern: an int attribute plus a Specified flag that
        /// the matching property setter raises.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "T3Timeout", Form = XmlSchemaForm.Unqualified, DataType = "int")]
        public int __T3Timeout;

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __T3TimeoutSpecified;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "T5Timeout", Form = XmlSchemaForm.Unqualified, DataType = "int")]
        public int __T5Timeout;

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __T5TimeoutSpecified;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "T6Timeout", Form = XmlSchemaForm.Unqualified, DataType = "int")]
        public int __T6Timeout;

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __T6TimeoutSpecified;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "T7Timeout", Form = XmlSchemaForm.Unqualified, DataType = "int")]
        public int __T7Timeout;

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __T7TimeoutSpecified;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "T8Timeout", Form = XmlSchemaForm.Unqualified, DataType = "int")]
        public int __T8Timeout;

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __T8TimeoutSpecified;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public HSMS()
        {
            this.connectionMode = HsmsConnectionMode.Active;
            this.linktestInterval = 60;
            this.localIPAddress = "127.0.0.1";
            this.localPortNumber = 5001;
            this.remoteIPAddress = "127.0.0.1";
            this.remotePortNumber = 5000;
            this.T3Timeout = 45;
            this.T5Timeout = 10;
            this.T6Timeout = 5;
            this.T7Timeout = 10;
            this.T8Timeout = 5;
        }

        [XmlIgnore]
        public HsmsConnectionMode connectionMode
        {
            get { return __connectionMode; }
            set
            {
                // Raising the flag in the setter is what lets a value assigned in code reach the
                // XML; writing the field alone would leave it unsaved if the flag were false.
                __connectionMode = value;
                __connectionModeSpecified = true;
            }
        }

        [XmlIgnore]
        public int linktestInterval
        {
            get { return __linktestInterval; }
            set
            {
                __linktestInterval = value;
                __linktestIntervalSpecified = true;
            }
        }

        [XmlIgnore]
        public string localIPAddress
        {
            // Returns whatever was loaded or set, null included; the address is not parsed.
            get { return __localIPAddress; }
            set { __localIPAddress = value; }
        }

        [XmlIgnore]
        public int localPortNumber
        {
            get { return __localPortNumber; }
            set
            {
                __localPortNumber = value;
                __localPortNumberSpecified = true;
            }
        }

        [XmlIgnore]
        public string remoteIPAddress
        {
            get { return __remoteIPAddress; }
            set { __remoteIPAddress = value; }
        }

        [XmlIgnore]
        public int remotePortNumber
        {
            get { return __remotePortNumber; }
            set
            {
                // Assigning any value, even the current one, marks the attribute for output;
                // nothing clears the flag again except writing it directly.
                __remotePortNumber = value;
                __remotePortNumberSpecified = true;
            }
        }

        [XmlIgnore]
        public int T3Timeout
        {
            get { return __T3Timeout; }
            set
            {
                __T3Timeout = value;
                __T3TimeoutSpecified = true;
            }
        }

        [XmlIgnore]
        public int T5Timeout
        {
            get { return __T5Timeout; }
            set
            {
                __T5Timeout = value;
                __T5TimeoutSpecified = true;
            }
        }

        [XmlIgnore]
        public int T6Timeout
        {
            get { return __T6Timeout; }
            set
            {
                __T6Timeout = value;
                __T6TimeoutSpecified = true;
            }
        }

        [XmlIgnore]
        public int T7Timeout
        {
            get { return __T7Timeout; }
            set
            {
                __T7Timeout = value;
                __T7TimeoutSpecified = true;
            }
        }

        [XmlIgnore]
        public int T8Timeout
        {
            get { return __T8Timeout; }
            set
            {
                // As with the other timeouts, a value loaded from XML goes straight to the field.
                // The serializer sets the flag itself, so this setter is only used by code.
                __T8Timeout = value;
                __T8TimeoutSpecified = true;
            }
        }

    }

    /// <summary>
    /// HSMS interface
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true), System.Runtime.InteropServices.GuidAttribute("fc27afad-9442-4309-98a8-aaf7e9fa5794")]
    public partial interface IHSMSModel
    {
        /// <summary>
        /// To Get and Set connectionMode
        /// </summary>
        HsmsConnectionMode connectionMode { get; set; }
        /// <summary>
        /// To Get and Set linktestInterval
        /// </summary>
        int linktestInterval { get; set; }
        /// <summary>
        /// To Get and Set localIPAddress
        /// </summary>
        string localIPAddress { get; set; }
        /// <summary>
        /// To Get and Set localPortNumber
        /// </summary>
        int localPortNumber { get; set; }
        /// <summary>
        /// To Get and Set remoteIPAddress
        /// </summary>
        string remoteIPAddress { get; set; }
        /// <summary>
        /// To Get and Set remotePortNumber
        /// </summary>
        int remotePortNumber { get; set; }
        /// <summary>
        /// To Get and Set T3Timeout
        /// </summary>
        int T3Timeout { get; set; }
        /// <summary>
        /// To Get and Set T5Timeout
        /// </summary>
        int T5Timeout { get; set; }
        /// <summary>
        /// To Get and Set T6Timeout
        /// </summary>
        int T6Timeout { get; set; }
        /// <summary>
        /// To Get and Set T7Timeout
        /// </summary>
        int T7Timeout { get; set; }
        /// <summary>
        /// To Get and Set T8Timeout
        /// </summary>
        int T8Timeout { get; set; }

    }
}
