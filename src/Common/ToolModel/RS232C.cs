/*
 * RS232 holds the SECS-I port settings and timeouts. Each of the seven values has a bound field,
 * an XmlIgnore Specified flag, and a property whose setter stores the value and raises the flag.
 * Since the constructor assigns through those setters, every attribute is written even at its
 * default. A file that lacks an attribute keeps the constructor's value, because XmlSerializer
 * runs the constructor first.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torrozo.Semi.Common.ToolModel
{
    /// <summary>
    /// SECS-I (RS232) parameters, read when GemConnection.protocol is not Hsms. t1 to t4 are in
    /// seconds; EquipmentController multiplies them by 1000.
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "RS232")]
    [Guid("3855B43B-F27B-47B6-A78C-03C59A7CC5C8")]
    [ClassInterface(ClassInterfaceType.None)]
    public class RS232 : IRS232Model
    {
        /// <summary>
        /// Stored as given. The class does no range check on the port number.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "commPort", Form = XmlSchemaForm.Unqualified, DataType = "int")]
        public int __commPort;

        /// <summary>
        /// XmlSerializer pairs each such flag with its field by name, as __commPort plus Specified.
        /// False leaves the attribute out on write, and reading the attribute sets it true.
        /// </summary>
        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __commPortSpecified;

        /// <summary>
        /// Any int is accepted. The class checks nothing against standard baud rates.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "baudRate", Form = XmlSchemaForm.Unqualified, DataType = "int")]
        public int __baudRate;

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __baudRateSpecified;

        /// <summary>
        /// A count kept as an int. This class sets no lower or upper limit.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "retry", Form = XmlSchemaForm.Unqualified, DataType = "int")]
        public int __retry;

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __retrySpecified;

        /// <summary>
        /// In seconds and may be fractional. The default 0.5 becomes 500 ms once multiplied by
        /// 1000.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "t1", Form = XmlSchemaForm.Unqualified, DataType = "double")]
        public double __t1;

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __t1Specified;

        /// <summary>
        /// The default 10 seconds becomes 10000 ms.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "t2", Form = XmlSchemaForm.Unqualified, DataType = "double")]
        public double __t2;

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __t2Specified;

        /// <summary>
        /// The default 45 seconds becomes 45000 ms.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "t3", Form = XmlSchemaForm.Unqualified, DataType = "double")]
        public double __t3;

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __t3Specified;

        /// <summary>
        /// Same default as t3: 45 seconds, or 45000 ms.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "t4", Form = XmlSchemaForm.Unqualified, DataType = "double")]
        public double __t4;

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __t4Specified;

        /// <summary>
        /// Defaults: port 1, 9600 baud, 3 retries and the E4 timeouts. They go through the
        /// properties, so every Specified flag starts true.
        /// </summary>
        public RS232()
        {
            // No setter reads another value, so the order of these seven assignments does not
            // matter.
            this.commPort = 1;
            this.baudRate = 9600;
            this.retry = 3;
            // Fractional seconds are allowed here because the timeouts are doubles.
            this.t1 = 0.5;
            this.t2 = 10;
            this.t3 = 45;
            this.t4 = 45;
        }

        [XmlIgnore]
        public int commPort
        {
            get { return __commPort; }
            // Every assignment raises the flag, even one that restores the default. Only writing
            // __commPortSpecified directly lowers it.
            set
            {
                __commPort = value;
                __commPortSpecified = true;
            }
        }

        [XmlIgnore]
        public int baudRate
        {
            get { return __baudRate; }
            set
            {
                __baudRate = value;
                __baudRateSpecified = true;
            }
        }

        /// <summary>
        /// Uses the same store-then-flag pattern as commPort and baudRate.
        /// </summary>
        [XmlIgnore]
        public int retry
        {
            get { return __retry; }
            set
            {
                __retry = value;
                __retrySpecified = true;
            }
        }

        /// <summary>
        /// The timeout properties follow the same pattern, with double values in seconds.
        /// </summary>
        [XmlIgnore]
        public double t1
        {
            get { return __t1; }
            set
            {
                __t1 = value;
                __t1Specified = true;
            }
        }

        [XmlIgnore]
        public double t2
        {
            get { return __t2; }
            set
            {
                __t2 = value;
                __t2Specified = true;
            }
        }

        [XmlIgnore]
        public double t3
        {
            get { return __t3; }
            set
            {
                __t3 = value;
                __t3Specified = true;
            }
        }

        [XmlIgnore]
        public double t4
        {
            get { return __t4; }
            set
            {
                __t4 = value;
                __t4Specified = true;
            }
        }
    }

    /// <summary>
    /// COM clients reach the RS232 settings only through this interface. The member order fixes the
    /// COM slot order.
    /// </summary>
    [ComVisible(true), Guid("8ABA5F98-2407-4003-B793-D7AE4EB5AA45")]
    public interface IRS232Model
    {
        int commPort { get; set; }
        int baudRate { get; set; }
        int retry { get; set; }
        double t1 { get; set; }
        double t2 { get; set; }
        double t3 { get; set; }
        double t4 { get; set; }
    }
}
