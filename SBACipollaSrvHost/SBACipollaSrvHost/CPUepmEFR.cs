/*
 * XML-bound types for the EFR policy: an EFRPolicy root wrapping one Updatability element that
 * carries update settings. SbaUpdater.SetPolicy calls EFRPolicy.LoadPolicyFromString on the pushed
 * policy text and reads only IntervalHours, Destination and License from the result; the nullable
 * members let it tell an absent element from a false or zero value.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace SBACipollaSrvHost
{
    [XmlRoot(ElementName = "Updatability", Namespace = "http://schema.checkpoint.com/policy/v1/")]
    public class Updatability
    {
        [XmlElement(ElementName = "Enabled", Namespace = "http://schema.checkpoint.com/policy/v1/")]
        public bool? Enabled { get; set; }
        [XmlElement(ElementName = "IntervalHours", Namespace = "http://schema.checkpoint.com/policy/v1/")]
        public int? IntervalHours { get; set; }
        [XmlElement(ElementName = "Destination", Namespace = "http://schema.checkpoint.com/policy/v1/")]
        public string Destination { get; set; }
        [XmlElement(ElementName = "PublicKey", Namespace = "http://schema.checkpoint.com/policy/v1/")]
        public string PublicKey { get; set; }
        [XmlElement(ElementName = "IfFirstUpdateFailsflag", Namespace = "http://schema.checkpoint.com/policy/v1/")]
        public bool? IfFirstUpdateFailsflag { get; set; }
        [XmlElement(ElementName = "EfrUpdates", Namespace = "http://schema.checkpoint.com/policy/v1/")]
        public string EfrUpdates { get; set; }
        [XmlElement(ElementName = "EfrUpdatesIfFirstUpdateFails", Namespace = "http://schema.checkpoint.com/policy/v1/")]
        public string EfrUpdatesIfFirstUpdateFails { get; set; }
        [XmlElement(ElementName = "License", Namespace = "http://schema.checkpoint.com/policy/v1/")]
        public string Licence { get; set; }
     }

    [XmlRoot(ElementName = "EFRPolicy", Namespace = "http://schema.checkpoint.com/policy/v1/")]
    public class EFRPolicy
    {
        [XmlElement(ElementName = "Updatability", Namespace = "http://schema.checkpoint.com/policy/v1/")]
        public Updatability Updatability { get; set; }
        [XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }

        /// <summary>
        /// Same conversion as CPSettings.LoadPolicyFromString; malformed XML or a wrong root raises
        /// InvalidOperationException to the caller.
        /// </summary>
        public static EFRPolicy LoadPolicyFromString(string xmlString)
        {
            Byte[] xmlBytes = System.Text.Encoding.ASCII.GetBytes(xmlString);
            System.IO.MemoryStream stream = new System.IO.MemoryStream(xmlBytes);
            XmlSerializer serializer = new XmlSerializer(typeof(EFRPolicy));
            return (EFRPolicy)serializer.Deserialize(stream);
        }
    }
}
