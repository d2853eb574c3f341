/*
 * Maps the internal policy XML document onto properties. Its root element is DCInternalPolicy in
 * the namespace given on the attribute.
 */
using System.Xml.Serialization;

namespace DataCollection.Parsers
{
    [XmlRoot(ElementName = "DCInternalPolicy", Namespace = "http://schema.weldevel.com/policy/v1/")]
    public class DCInternalPolicy
    {
        [XmlElement(ElementName = "ID")]
        public string ID { get; set; }
        [XmlElement(ElementName = "SBAURI")]
        public string SBAURI { get; set; }
        [XmlElement(ElementName = "ZAURI")]
        public string ZAURI { get; set; }
        [XmlElement(ElementName = "Key")]
        public string Key { get; set; }
        [XmlElement(ElementName = "RetrayInerval")]
        public int RetrayInerval { get; set; }


        /// <summary>
        /// XmlSerializer runs this constructor before reading, so these defaults remain only for
        /// elements absent from the document.
        /// </summary>
        public DCInternalPolicy()
        {
            RetrayInerval = 480;
            SBAURI = @"https://forensics-report.example/upload";
            ZAURI = @"http://lockup.example/upload";
        }
    }
}
