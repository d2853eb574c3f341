/*
 * Maps a RequestInfo element holding destination servers and short-named identity fields: DN, UN
 * and MN fill DomainName, UserName and MachineName, next to ID, Environment and CK.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using DataCollection.Const;

namespace DataCollection.Parsers
{
    [XmlRoot(ElementName = "RequestInfo")]
    public class ParserXmlRequestInfo
    {
        /// <summary>
        /// There is no constructor here, so DestServers stays null when the element is absent,
        /// unlike Task.DestServers.
        /// </summary>
        [XmlArray("DestServers"), XmlArrayItem("DestServer")]
        public List<DestServer> DestServers { get; set; }

        [XmlElement("DN")]
        public string DomainName { get; set; }

        [XmlElement("UN")]
        public string UserName { get; set; }
        
        [XmlElement("MN")]
        public string MachineName { get; set; }

        [XmlElement("ID")]
        public string ID { get; set; }

        [XmlElement("Environment")]
        public string Environment { get; set; }

        [XmlElement("CK")]
        public string CK { get; set; }
    }
}
