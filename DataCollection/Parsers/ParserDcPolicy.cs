/*
 * Root of the data collection policy XML (DcPolicy): the enabled flag, two size limits, the upload
 * archives and a list of type values. Policy fills it from DCPolicy.xml or from a pushed string
 * and keeps it in Policy.Info.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using DataCollection.Const;

namespace DataCollection.Parsers
{
    [XmlRoot("DcPolicy", Namespace = "http://schema.weldevel.com/policy/v1/")]
    public class ParserDcPolicy
    {
        public ParserDcPolicy()
        {
            // 100 and 1024 remain in force when the XML omits MaxZipSize or MaxStorageSize.
            MaxZipSize = 100;
            MaxStorageSize = 1024;
            this.UploadConfig = new UploadConfig();
            this.ObfuscationTypes = new List<ObfuscationTypes>();
        }

        [XmlElement(ElementName = "MaxZipSize")]
        public int MaxZipSize { get; set; }

        [XmlElement(ElementName = "MaxStorageSize")]
        public int MaxStorageSize { get; set; }

        [XmlElement(ElementName = "UploadConfig")]
        public UploadConfig UploadConfig { get; set; }

        /// <summary>
        /// The constructor does not set Enabled, so a missing attribute reads as false.
        /// </summary>
        [XmlAttribute(AttributeName = "enabled")]
        public bool Enabled { get; set;}

        [XmlArrayItem("type")]
        [XmlArray("ObfuscationTypes")]
        public List<ObfuscationTypes> ObfuscationTypes { get; set; }
    }
}
