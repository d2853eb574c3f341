/*
 * Describes one item to collect generically: the path attribute, whether it names a directory, and
 * names to exclude. The constructor sets an empty path, false and an empty list, so missing XML
 * parts never leave nulls.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataCollection.Parsers
{
    [XmlRoot("GenericFile", Namespace = "http://schema.weldevel.com/policy/v1/")]
    public class GenericFile
    {
        public GenericFile()
        {
            this.ExcludedFile = new List<string>();
            Path = string.Empty;
            IsDirectory = false;
        }

        [XmlArrayItem("ExcludedFile")]
        [XmlArray("ExcludedFiles")]
        public List<string> ExcludedFile { get; set; }

        [XmlAttribute(AttributeName = "path")]
        public string Path { get; set; }

        /// <summary>
        /// IsDirectory tells whether Path names a folder rather than a single file.
        /// </summary>
        [XmlAttribute(AttributeName = "IsDirectory")]
        public bool IsDirectory { get; set; }
    }
}
