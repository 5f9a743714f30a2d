using System;
using System.IO;
using System.Xml.Serialization;
using Torrozo.Semi.Common.ToolModel;

namespace Torrozo.Semi.Application.SecsToHost
{
    /// <summary>
    /// Reads and writes the XML tool model.
    /// </summary>
    public class SECsSerializer
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Equipment));

        /// <summary>
        /// Builds the equipment model from the XML text of a tool model (not a path).
        /// </summary>
        public Equipment Deserialize(string xmlText)
        {
            using (StringReader reader = new StringReader(xmlText))
            {
                return (Equipment)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Writes the equipment model to the tool model file.
        /// </summary>
        public void Serialize(Equipment equipmentModel, string filePath)
        {
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                serializer.Serialize(writer, equipmentModel);
            }
        }
    }
}
