/*
 * Receives the report overview fields by name from Json.NET. Keys missing from the input leave the
 * empty-string defaults in place.
 */
using System.Runtime.Serialization.Json;

namespace DataCollection.Parsers
{
    public class OverviewJson
    {
        public string trigger = string.Empty;
        public string trigger_app = string.Empty;
        public string user_name = string.Empty;
        public string machine_name = string.Empty;
        public string domain_name = string.Empty;

    }
   
}
