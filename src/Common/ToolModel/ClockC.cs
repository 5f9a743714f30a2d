/*
 * Tool-model element holding the Clock format as a single timeFormat attribute, with an XmlIgnore
 * property and a COM interface over the same field.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torrozo.Semi.Common.ToolModel
{
    /// <summary>
    /// Format of the Clock variable; kept in step with the TimeFormat equipment constant by S2F15.
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "Clock")]
    [Guid("4BF7A563-C47B-4B16-94F3-3074EECA133F")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Clock : IClockModel
    {
        /// <summary>
        /// Written as the TimeFormatType member name. With no attribute present, it keeps the
        /// enum's default value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlAttribute(AttributeName = "timeFormat", Form = XmlSchemaForm.Unqualified)]
        public TimeFormatType __timeFormat;

        [XmlIgnore]
        public TimeFormatType timeFormat
        {
            get { return __timeFormat; }
            set { __timeFormat = value; }
        }
    }

    /// <summary>
    /// COM clients reach Clock only through this interface.
    /// </summary>
    [ComVisible(true), Guid("12E9886F-1AC5-4CB1-9365-702A1B290362")]
    public interface IClockModel
    {
        TimeFormatType timeFormat { get; set; }
    }
}
