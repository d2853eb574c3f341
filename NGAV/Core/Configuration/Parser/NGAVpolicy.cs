/*
 * An XML-serializable model of the policy file. The root ngavPolicy element holds process
 * exclusions, enforcement action names for each confidence level, rule exclusion names and a
 * detection mode string. The constructors fill in empty lists and strings, so a document that
 * lacks an element or attribute still gives non-null members, except DetectionMode. Policy turns
 * this raw model into working exclusions and enforcement settings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NGAV.Core.Configuration.Parser
{
    [XmlRoot(ElementName = "processExclusion")]
    public class ProcessExclusion
    {

        private string _path;
        private string _md5;
        private string _signer;

        /// <summary>
        /// The setter lowercases the value, so comparisons against Path, Signer and Md5 need
        /// lowercase input. Assigning null throws.
        /// </summary>
        [XmlAttribute(AttributeName = "path")]
        public string Path { get { return _path; } set { _path = value.ToLower(); } }

        [XmlAttribute(AttributeName = "signer")]
        public string Signer { get { return _signer; } set { _signer = value.ToLower(); } }

        [XmlAttribute(AttributeName = "md5")]
        public string Md5 { get { return _md5; } set {_md5 = value.ToLower(); } }

        /// <summary>
        /// These defaults keep attributes that are missing from the XML as empty strings rather
        /// than null.
        /// </summary>
        public ProcessExclusion()
        {
            _path = string.Empty;
            _md5 = string.Empty;
            _signer = string.Empty;

            Path = string.Empty;
            Md5 = string.Empty;
            Signer = string.Empty;
        }
    }

    /// <summary>
    /// Action names stay as raw strings here; Policy converts them to enum values.
    /// </summary>
    [XmlRoot(ElementName = "enforcementActions")]
    public class EnforcementActions
    {
        [XmlElement(ElementName = "low")]
        public string Low { get; set; }
        [XmlElement(ElementName = "medium")]
        public string Medium { get; set; }
        [XmlElement(ElementName = "high")]
        public string High { get; set; }

        public EnforcementActions()
        {
            Low = string.Empty;
            Medium = string.Empty;
            High = string.Empty;
        }
    }



    [XmlRoot(ElementName = "ngavPolicy")]
    public class NGAVpolicy
    {
        /// <summary>
        /// XmlArray names the wrapper element and XmlArrayItem names each repeated child inside it.
        /// </summary>
        [XmlArrayItem(ElementName = "processExclusion")]
        [XmlArray(ElementName = "processExclusions")]
        public List<ProcessExclusion> ProcessExclusions { get; set; }

        [XmlElement(ElementName = "enforcementActions")]
        public EnforcementActions EnforcementActions { get; set; }

        [XmlArrayItem(ElementName = "rulesExclusion")]
        [XmlArray(ElementName = "rulesExclusions")]
        public List<string> RulesExclusions { get; set; }


        /// <summary>
        /// The constructor does not set this, so it stays null when the element is missing.
        /// </summary>
        [XmlElement(ElementName = "detectionMode")]
        public string DetectionMode { get; set; }

        public NGAVpolicy()
        {
            ProcessExclusions = new List<ProcessExclusion>();
            RulesExclusions = new List<string>();
            EnforcementActions = new EnforcementActions();
        }
    }
}
