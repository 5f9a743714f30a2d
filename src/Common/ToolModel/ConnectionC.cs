using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Torrozo.Semi.Common.ToolModel
{
    /// <summary>
    /// The Connection element of Startups. It carries no settings.
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "Connection")]
    [Guid("AFADFC0B-2B25-4975-A13F-7BD29EFF2DA3")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Connection
    {
    }
}
