/*
 * Wraps the repeated GenericFile entries; XmlElement on the list puts each one directly under
 * Generic, with no wrapper element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataCollection.Parsers
{
    [XmlRoot("Generic", Namespace = "http://schema.weldevel.com/policy/v1/")]
    public class Generic
    {
        public Generic()
        {
            this.GenericFiles = new List<GenericFile>();
        }

        [XmlElement("GenericFile")]
        public List<GenericFile> GenericFiles { get; set; }
    }
}
