using System.Xml.Serialization;

namespace NGAV.Core.SuspiciousEvent.Parser
{
    /// <summary>
    /// SignaturesSE.xml: the process names whose near-copies (within a Levenshtein distance) count
    /// as camouflage.
    /// </summary>
    [XmlRoot("Se")]
    public class Se
    {
        public Se()
        {
            Camouflage = new Camouflage();
        }

        public Camouflage Camouflage { get; set; }
    }

    public class Camouflage
    {
        public Camouflage()
        {
            Process = new CamouflageProcess[0];
        }

        [XmlElement("Process")]
        public CamouflageProcess[] Process { get; set; }
    }

    public class CamouflageProcess
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string LevenshteinDistanceLessThen { get; set; }
    }
}
