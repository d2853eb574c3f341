/*
 * Reads forensics report files that are not plain JSON by trimming a fixed wrapper and
 * deserializing the rest with Json.NET. A missing file yields an empty object.
 */
using DataCollection.Parsers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;

namespace DataCollection.Helper
{
    public class JsonsHelper
    {
        public static RemediationJson DeserializeForensicsRemediation(string path)
        {
            if (!File.Exists(path))
            {
                return new RemediationJson();
            }

            // Drops the first three and last three lines, then wraps the rest as the
            // remediationFiles array. A ten-line file keeps lines four to seven, and fewer than
            // six lines makes RemoveRange throw ArgumentOutOfRangeException.
            List<string> lines =  File.ReadAllLines(path).Skip(3).ToList();

            lines.Insert(0, "{\"remediationFiles\":");
            lines.RemoveRange(lines.Count - 3, 3);

            lines.Add("]");
            lines.Add("}");

            string json = String.Join("", lines.ToArray());

            return JsonConvert.DeserializeObject<RemediationJson>(json);

        }

        public static OverviewJson DeserializeForensicsOverview(string path)
        {
            if (!File.Exists(path))
            {
                return new OverviewJson();
            }

            List<string> lines = File.ReadAllLines(path).Skip(3).ToList();

            lines.RemoveRange(lines.Count - 3, 3);

            lines.Add("}");

            string json = String.Join("", lines.ToArray());

            return JsonConvert.DeserializeObject<OverviewJson>(json);
        }
    }
}
