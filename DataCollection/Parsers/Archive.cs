/*
 * Maps one Archive entry of the upload configuration: the task that drives it, the data to gather,
 * and a FileToCollect element with no explicit name mapping. The constructor sets every member, so
 * none of them is null when the XML leaves it out.
 */
using System.Xml.Serialization;

namespace DataCollection.Parsers
{
    [XmlRoot(ElementName = "Archive", Namespace = "http://schema.weldevel.com/policy/v1/")]
    public class Archive
    {
        public Archive()
        {
            this.Task = new Task();
            this.DataToCollect = new DataToCollect();
            FileToCollect = string.Empty;
        }

        [XmlElement("Task")]
        public Task Task { get; set; }

        [XmlElement("DataToCollect")]
        public DataToCollect DataToCollect { get; set; }

        public string FileToCollect { get; set; }
    }
}
