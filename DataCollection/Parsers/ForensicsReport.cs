/*
 * Describes which forensics reports to collect and how to filter the files they reference: file
 * names to exclude, reputations and extensions to include, and triggers to skip. The constructor
 * makes every list empty, so a missing XML array leaves an empty list rather than null.
 */
using DataCollection.Const;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataCollection.Parsers
{
    [XmlRoot("ForensicsReport", Namespace = "http://schema.weldevel.com/policy/v1/")]
    public class ForensicsReport
    {
        public ForensicsReport()
        {
            this.ExcludedFile = new List<string>();
            this.IncludedFilesByReputation = new List<Reputation>();
            this.ExcludedTriggers = new List<TriggerType>();
            this.IncludedFilesByExtentions = new List<string>();
        }

        [XmlArrayItem("ExcludedFile")]
        [XmlArray("ExcludedFiles")]
        public List<string> ExcludedFile { get; set; }

        [XmlArrayItem("Reputation")]
        [XmlArray("FilesByReputation")]
        public List<Reputation> IncludedFilesByReputation { get; set; }

        /// <summary>
        /// Trigger items are matched by TriggerType member name; a name that is not a member makes
        /// deserialization throw.
        /// </summary>
        [XmlArrayItem("Trigger")]
        [XmlArray("ExcludedTriggers")]
        public List<TriggerType> ExcludedTriggers { get; set; }

        [XmlArray("FilesByExtentions")]
        [XmlArrayItem("Extention")]
        public List<string> IncludedFilesByExtentions { get; set; }

        /// <summary>
        /// AllReports is false when the attribute is absent.
        /// </summary>
        [XmlAttribute(AttributeName = "AllReports")]
        public bool AllReports { get; set; }
    }
}
