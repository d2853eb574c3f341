/*
 * Groups the kinds of data an archive may collect; only Generic is created up front, so
 * ForensicsReport and AntexDump stay null unless they appear in the XML.
 */
using System.Xml.Serialization;
namespace DataCollection.Parsers
{
    [XmlRoot("DataToCollect", Namespace = "http://schema.weldevel.com/policy/v1/")]
    public class DataToCollect
    {
        public DataToCollect()
        {
            this.Generic = new Generic();
        }

        [XmlElement("ForensicsReport")]
        public ForensicsReport ForensicsReport { get; set; }

        [XmlElement("AntexDump")]
        public AntexDump AntexDump { get; set; }

        [XmlElement("Generic")]
        public Generic Generic { get; set; }
    }
}
