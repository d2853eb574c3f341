/*
 * Maps a Task element: the type and info attributes plus the list of destination servers. The
 * defaults are TaskType.None, an empty info string and an empty list, and they apply when the XML
 * leaves those parts out.
 */
using DataCollection.Const;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataCollection.Parsers
{
    [XmlRoot("Task", Namespace= "http://schema.weldevel.com/policy/v1/")]
    public class Task
    {
        public Task()
        {
            this.DestServers = new List<DestServer>();
            Type = TaskType.None;
            Info = string.Empty;
        }

        [XmlArray("DestServers"),XmlArrayItem("DestServer")]
        public List<DestServer> DestServers { get; set; }

        [XmlAttribute(AttributeName = "type")]
        public TaskType Type { get; set; }

        [XmlAttribute(AttributeName = "info")]
        public string Info { get; set; }
    }
}
