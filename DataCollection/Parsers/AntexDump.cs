/*
 * Maps the AntexDump element; its only data is the boolean AllDumps attribute, false when absent.
 */
using System.Xml.Serialization;

namespace DataCollection.Parsers
{
    [XmlRoot(ElementName = "AntexDump")]
    public class AntexDump
    {
        [XmlAttribute(AttributeName = "AllDumps")]
        public bool AllDumps { get; set; }
    }
}
