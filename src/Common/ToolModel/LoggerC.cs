/*
 * Logger holds the logging settings as XML attributes of a Logger element. XmlSerializer reads and
 * writes the public double-underscore fields. The same-named properties are XmlIgnore wrappers
 * that code and COM clients use through ILoggerModel. The rolloverSize setter also raises
 * __rolloverSizeSpecified, which XmlSerializer checks before it writes that attribute.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torrozo.Semi.Common.ToolModel
{
    /// <summary>
    /// Logging settings: SECS and SML logs, the log file size before it rolls over, and the level.
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "Logger")]
    [Guid("4E2AC7CA-A121-4B5E-BB8C-796B03254654")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Logger : ILoggerModel
    {
        /// <summary>
        /// The fields are public only so XmlSerializer can reach them. EditorBrowsable Advanced
        /// keeps them out of ordinary IntelliSense lists.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "secsLogEnabled", Form = XmlSchemaForm.Unqualified, DataType = "boolean")]
        public bool __secsLogEnabled;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "smlLogEnabled", Form = XmlSchemaForm.Unqualified, DataType = "boolean")]
        public bool __smlLogEnabled;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "rolloverSize", Form = XmlSchemaForm.Unqualified, DataType = "long")]
        public long __rolloverSize;

        /// <summary>
        /// XmlSerializer pairs this flag with __rolloverSize by name. When it is false, the
        /// rolloverSize attribute is left out on write. Reading a file that has the attribute sets
        /// it true.
        /// </summary>
        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __rolloverSizeSpecified;

        /// <summary>
        /// Has no Specified flag, so it is always written. If the attribute is missing on read, the
        /// value stays Error, the enum's zero member.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "logLevel", Form = XmlSchemaForm.Unqualified)]
        public LogLevelType __logLevel;

        /// <summary>
        /// XmlSerializer runs this constructor before it applies attributes. A file without
        /// rolloverSize therefore keeps 10000000, and the flag is already true.
        /// </summary>
        public Logger()
        {
            // The same default as SECsTracer's maximum file length.
            this.rolloverSize = 10000000;
        }

        [XmlIgnore]
        public bool secsLogEnabled
        {
            get { return __secsLogEnabled; }
            set { __secsLogEnabled = value; }
        }

        [XmlIgnore]
        public bool smlLogEnabled
        {
            get { return __smlLogEnabled; }
            set { __smlLogEnabled = value; }
        }

        [XmlIgnore]
        public long rolloverSize
        {
            get { return __rolloverSize; }
            // Any assignment, even of 0, marks the size as specified.
            set
            {
                __rolloverSize = value;
                __rolloverSizeSpecified = true;
            }
        }

        [XmlIgnore]
        public LogLevelType logLevel
        {
            get { return __logLevel; }
            set { __logLevel = value; }
        }
    }

    /// <summary>
    /// With ClassInterfaceType.None on Logger, COM clients reach its members only through this
    /// interface.
    /// </summary>
    [ComVisible(true), Guid("D096CED9-D90C-4DED-843E-7BAF74123331")]
    public interface ILoggerModel
    {
        bool secsLogEnabled { get; set; }
        bool smlLogEnabled { get; set; }
        long rolloverSize { get; set; }
        LogLevelType logLevel { get; set; }
    }
}
