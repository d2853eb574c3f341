/*
 * Holds the Archive entries inside an Archives wrapper element; the constructor leaves an empty
 * list when the XML gives none.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataCollection.Parsers
{
    [XmlRoot(ElementName = "UploadConfig", Namespace = "http://schema.weldevel.com/policy/v1/")]
    public class UploadConfig
    {
        public UploadConfig()
        {
            this.Archives = new List<Archive>();
        }

        [XmlArrayItem("Archive")]
        [XmlArray("Archives")]
        public List<Archive> Archives { get; set; }
    }
}
