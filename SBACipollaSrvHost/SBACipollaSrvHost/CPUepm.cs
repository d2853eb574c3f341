/*
 * XML-bound types for a settings policy whose CPSettings root holds a policy-info element, a
 * telemetry element and two root attributes. LoadPolicyFromString turns an XML string into a
 * CPSettings object graph through XmlSerializer, filling each nested element from the child of the
 * same name and namespace.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace SBACipollaSrvHost
{
    [XmlRoot(ElementName = "UepmPolicyInfo", Namespace = "http://schema.checkpoint.com/policy/v1/")]
    public class UepmPolicyInfo
    {
        [XmlAttribute(AttributeName = "policyName")]
        public string PolicyName { get; set; }
        [XmlAttribute(AttributeName = "policyDescription")]
        public string PolicyDescription { get; set; }
        [XmlAttribute(AttributeName = "enforcementType")]
        public string EnforcementType { get; set; }
        [XmlAttribute(AttributeName = "securityLevel")]
        public string SecurityLevel { get; set; }
        [XmlAttribute(AttributeName = "policyVersion")]
        public int  PolicyVersion { get; set; }
        [XmlAttribute(AttributeName = "installedOn")]
        public string InstalledOn { get; set; }
      
    }

    [XmlRoot(ElementName = "telemetry", Namespace = "http://schema.checkpoint.com/policy/v1/")]
    public class TelemetryControl
    {
        /// <summary>
        /// Parsed as xs:boolean, so only "true", "false", "1" or "0" are accepted; a missing
        /// attribute leaves the property false.
        /// </summary>
        [XmlAttribute(AttributeName = "AllowTelemetry")]
        public bool AllowTelemetry { get; set; }     
    }


    [XmlRoot(ElementName = "CPSettings", Namespace = "http://schema.checkpoint.com/policy/v1/")]
    public class CPSettings
    {
        [XmlElement(ElementName = "UepmPolicyInfo", Namespace = "http://schema.checkpoint.com/policy/v1/")]
        public UepmPolicyInfo UepmPolicyInfo { get; set; }
        [XmlElement(ElementName = "telemetry", Namespace = "http://schema.checkpoint.com/policy/v1/")]
        public TelemetryControl Telemetry { get; set; }
     
        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }
        [XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }

        /// <summary>
        /// The string is re-encoded to bytes and read back from a memory stream by a serializer
        /// built for CPSettings.
        /// </summary>
        public static CPSettings LoadPolicyFromString(string xmlString)
        {
            Byte[] xmlBytes = System.Text.Encoding.ASCII.GetBytes(xmlString);
            System.IO.MemoryStream stream = new System.IO.MemoryStream(xmlBytes);
            XmlSerializer serializer = new XmlSerializer(typeof(CPSettings));
            // Deserialize throws InvalidOperationException when the XML is malformed or its root
            // element does not match the CPSettings name and namespace.
            return (CPSettings)serializer.Deserialize(stream);
        }

    }

}
