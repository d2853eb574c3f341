/*
 * Turns objects into XML text that declares UTF-8, and parses XML strings back into the status
 * types, using XmlSerializer. Serialize is an extension method usable on any object. Every Parse
 * method follows the same pattern. It builds a serializer for its one target type and reads the
 * input through a StringReader. The return value reports success, and the object comes back
 * through the out parameter. Any exception thrown inside the try is logged, and the method then
 * returns false with the out value null.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace ZENLAVO
{
    public static class MelreZo
    {
        /// <summary>
        /// The serializer is built from the runtime type rather than T, so a derived instance
        /// passed as its base type is written as the derived type. A null argument throws
        /// NullReferenceException from GetType.
        /// </summary>
        public static string Serialize<T>(this T toSerialize)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(toSerialize.GetType());
            // The UTF-8 writer affects only the XML declaration. The serializer declares whatever
            // encoding the TextWriter reports, and a plain StringWriter reports UTF-16. The
            // returned string itself is still an ordinary .NET string.
            using (StringWriterWithEncoding textWriter = new StringWriterWithEncoding(Encoding.UTF8))
            {
                xmlSerializer.Serialize(textWriter, toSerialize);
                return textWriter.ToString();
            }
        }

        /// <summary>
        /// Returns true with the parsed object, or false with null after logging. An empty string
        /// fails because no root element is found. A root element that does not match
        /// IncidentStatus's XML mapping also fails.
        /// </summary>
        public static bool ParseIncidentStatus(string xml, out IncidentStatus incidentStatus)
        {
            bool result = true;
            // Set before the try so the out parameter is already assigned, as the language
            // requires, when the catch path returns false.
            incidentStatus = null;
            using (var stringReader = new StringReader(xml))
            {
                try
                {
                    // Created inside the try, so an error building the serializer for this type is
                    // also reported as false.
                    var serializer = new XmlSerializer(typeof(IncidentStatus));
                    incidentStatus = (IncidentStatus)serializer.Deserialize(stringReader);
                }
                catch (Exception e)
                {
                    ZACSCommon.Logger.Error("Error parsing incident status", e);
                    result = false;
                }
            }
            return result;
        }


        /// <summary>
        /// Same pattern as ParseIncidentStatus, targeting IncidentTableStatus.
        /// </summary>
        public static bool ParseIncidentTableStatus(string xml, out IncidentTableStatus incidentTableStatus)
        {
            bool result = true;
            incidentTableStatus = null;
            using (var stringReader = new StringReader(xml))
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(IncidentTableStatus));
                    incidentTableStatus = (IncidentTableStatus)serializer.Deserialize(stringReader);
                }
                catch (Exception e)
                {
                    ZACSCommon.Logger.Error("Error parsing IncidentTableStatus", e);
                    result = false;
                }
            }
            return result;
        }


        public static bool ParseFileRestorationStatus(string xml, out FileRestorationStatus fileRestorationStatus)
        {
            bool result = true;
            fileRestorationStatus = null;
            using (var stringReader = new StringReader(xml))
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(FileRestorationStatus));
                    fileRestorationStatus = (FileRestorationStatus)serializer.Deserialize(stringReader);
                }
                catch (Exception e)
                {
                    ZACSCommon.Logger.Error("Error parsing FileRestorationStatus", e);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// The logged text spells the name as AffectedDataFileStatus (singular), so search logs by
        /// that spelling.
        /// </summary>
        public static bool ParseAffectedDataFileStatus(string xml, out AffectedDataFilesStatus af)
        {
            bool result = true;
            af = null;
            using (var stringReader = new StringReader(xml))
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(AffectedDataFilesStatus));
                    af = (AffectedDataFilesStatus)serializer.Deserialize(stringReader);
                }
                catch (Exception e)
                {
                    ZACSCommon.Logger.Error("Error parsing AffectedDataFileStatus", e);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// The log text here also uses the singular, IncidentQuarantinedFileStatus.
        /// </summary>
        public static bool ParseIncidentQuarantinedFilesStatus(string xml, out IncidentQuarantinedFilesStatus iq)
        {
            bool result = true;
            iq = null;
            using (var stringReader = new StringReader(xml))
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(IncidentQuarantinedFilesStatus));
                    iq = (IncidentQuarantinedFilesStatus)serializer.Deserialize(stringReader);
                }
                catch (Exception e)
                {
                    ZACSCommon.Logger.Error("Error parsing IncidentQuarantinedFileStatus", e);
                    result = false;
                }
            }
            return result;
        }

        public static bool ParseRollbackWrongReportedIncidentStatus(string xml, out RollbackWrongReportedIncidentStatus rw)
        {
            bool result = true;
            rw = null;
            using (var stringReader = new StringReader(xml))
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(RollbackWrongReportedIncidentStatus));
                    rw = (RollbackWrongReportedIncidentStatus)serializer.Deserialize(stringReader);
                }
                catch (Exception e)
                {
                    ZACSCommon.Logger.Error("Error parsing RollbackWrongReportedIncidentStatus", e);
                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Same pattern for InstallerPackageExecutionStatus; a new status type follows by copying
        /// this method with its own type and log text.
        /// </summary>
        public static bool ParseInstallerPackageExecutionStatus(string xml, out InstallerPackageExecutionStatus ipes)
        {
            bool result = true;
            ipes = null;
            using (var stringReader = new StringReader(xml))
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(InstallerPackageExecutionStatus));
                    ipes = (InstallerPackageExecutionStatus)serializer.Deserialize(stringReader);
                }
                catch (Exception e)
                {
                    ZACSCommon.Logger.Error("Error parsing InstallerPackageExecutionStatus", e);
                    result = false;
                }
            }
            return result;
        }
    
    }
}
