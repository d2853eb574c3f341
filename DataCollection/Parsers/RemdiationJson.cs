/*
 * Shapes the remediation list that JsonsHelper builds. Json.NET fills the public fields by name,
 * and keys missing from the input leave the empty-string defaults.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Json;

namespace DataCollection.Parsers
{
    public class RemediationJson
    {
        public List<remediationFiles> remediationFiles { get; set; }
    }
    public class remediationFiles
    {
        public string res = string.Empty;
        public string src = string.Empty;
        public string file_path = string.Empty;
        public string md5 = string.Empty;
        public string reputation = string.Empty;
        public string remediation = string.Empty;
    }
}
