using System.Collections.Generic;

namespace NGAV.Core.Signatures.Parser
{
    /// <summary>
    /// A rule's *_info.json: what it detects, how sure and how severe, and the engine versions it
    /// is for.
    /// </summary>
    public class RuleMetadata
    {
        public RuleMetadata()
        {
            versions = new List<Version>();
            protectionTypes = new List<string>();
            categories = new List<string>();
            malwareFamilies = new List<string>();
        }

        public string uid { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public List<Version> versions { get; set; }
        public List<string> protectionTypes { get; set; }
        public List<string> categories { get; set; }
        public List<string> malwareFamilies { get; set; }
        public double severity { get; set; }
        public double confidence { get; set; }
        public bool silent { get; set; }

        public override string ToString()
        {
            return string.Format("uid: {0}, name: {1}, description: {2}, versions: {3}, severity: {4}, confidence: {5}, silent: {6}",
                uid, name, description, string.Join(" ", versions), severity, confidence, silent);
        }
    }

    /// <summary>
    /// The engine versions a rule is for; a max of 0 has no upper bound.
    /// </summary>
    public class Version
    {
        public string engine { get; set; }
        public double min { get; set; }
        public double max { get; set; }

        public override string ToString()
        {
            return string.Format("{0} {1}-{2}", engine, min, max);
        }
    }
}
