/*
 * Holds the GEM link settings as XML attributes and child elements: the protocol to use, a device
 * id, open-transaction limits, and nested HSMS and RS232 parameter sets. The constructor assigns
 * its defaults through the properties, which also raise the Specified flags, so a fresh instance
 * writes all four attributes. The nested parameter objects are created lazily by their getters.
 */
using System;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torrozo.Semi.Common.ToolModel
{
    /// <summary>
    /// GemConnection Class
    /// </summary>
    [Serializable()]
    [System.Runtime.InteropServices.GuidAttribute("3C2820B3-0DA8-4a51-AEA8-1E1268AD6DCA")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [XmlType(TypeName = "GemConnection")]
    public class GemConnection : IGemConnectionModel
    {
        /// <summary>
        /// XmlSerializer pairs this flag with __protocol by name. When it is false the protocol
        /// attribute is not written, and on load the serializer sets it true if the attribute is
        /// present.
        /// </summary>
        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __protocolSpecified;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "protocol", Form = XmlSchemaForm.Unqualified)]
        public GemConnectionType __protocol;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "deviceId", Form = XmlSchemaForm.Unqualified, DataType = "short")]
        public short __deviceId;

        /// <summary>
        /// No Specified companion, so multipleOpen is always written, false included; the same
        /// holds for __maxOpenTransactions.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "multipleOpen", Form = XmlSchemaForm.Unqualified, DataType = "boolean")]
        public bool __multipleOpen;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "maxOpenTransactions", Form = XmlSchemaForm.Unqualified, DataType = "int")]
        public int __maxOpenTransactions;

        /// <summary>
        /// Plays the same role for __deviceId; the pairing is by name, not by position.
        /// </summary>
        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __deviceIdSpecified;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(HSMS), ElementName = "HSMS", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public HSMS __HSMS;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type = typeof(RS232), ElementName = "RS232", IsNullable = false, Form = XmlSchemaForm.Qualified)]
        public RS232 __RS232;

        /// <summary>
        /// set default values
        /// </summary>
        public GemConnection()
        {
            // Assigned through the properties rather than the fields so that both Specified flags
            // become true; otherwise protocol and deviceId would be dropped on save. XmlSerializer
            // runs this constructor before reading, so any attribute missing from the XML keeps
            // the value set here; for example, a file lacking maxOpenTransactions loads with 3.
            this.protocol = GemConnectionType.Hsms;
            this.deviceId = 0;
            this.maxOpenTransactions = 3;
            this.multipleOpen = false;
        }

        [XmlIgnore]
        public GemConnectionType protocol
        {
            get { return __protocol; }
            set
            {
                // Only this setter raises the flag. Code that writes __protocol directly must also
                // set __protocolSpecified, or the value is not saved.
                __protocol = value;
                __protocolSpecified = true;
            }
        }

        [XmlIgnore]
        public short deviceId
        {
            get { return __deviceId; }
            set
            {
                __deviceId = value;
                __deviceIdSpecified = true;
            }
        }

        [XmlIgnore]
        public bool multipleOpen
        {
            get { return __multipleOpen; }
            set { __multipleOpen = value; }
        }

        [XmlIgnore]
        public int maxOpenTransactions
        {
            get { return __maxOpenTransactions; }
            set { __maxOpenTransactions = value; }
        }

        [XmlIgnore]
        public HSMS HSMS
        {
            get
            {
                // Created on first read with HSMS's own defaults, so a connection loaded without
                // an HSMS element still reports complete settings. The new object is then written
                // on the next save.
                if (__HSMS == null) __HSMS = new HSMS();
                return __HSMS;
            }
            set { __HSMS = value; }
        }

        [XmlIgnore]
        public RS232 RS232
        {
            get
            {
                // RS232 is created lazily in the same way, whichever protocol is selected.
                if (__RS232 == null) __RS232 = new RS232();
                return __RS232;
            }
            set { __RS232 = value; }
        }
    }

    /// <summary>
    /// Gem connection interface
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true), System.Runtime.InteropServices.GuidAttribute("cf9a43e1-8225-4510-ad4c-a24bb7fbf24b")]
    public partial interface IGemConnectionModel
    {
        /// <summary>
        /// To Get and Set connection protocol
        /// </summary>
        GemConnectionType protocol { get; set; }
        /// <summary>
        /// To Get and Set Device Id
        /// </summary>
        short deviceId { get; set; }
        /// <summary>
        /// To Get and Set multipleOpen connection
        /// </summary>
        bool multipleOpen { get; set; }
        /// <summary>
        /// To Set Max Open transaction
        /// </summary>
        int maxOpenTransactions { get; set; }
        /// <summary>
        /// To Get and set HSMS class
        /// </summary>
        HSMS HSMS { get; set; }
        /// <summary>
        /// To Set and Get RS232 class
        /// </summary>
        RS232 RS232 { get; set; }

    }
}
