/*
 * A findings record built on JRepObject that adds scanner counts and file details. Its typed
 * equality compares only these added fields, not the inherited payload or metadata.
 */
using ReputationProvider.Entities.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ReputationProvider.Entities.TC.Enum
{
    public class JFindingsDataDTO : JRepObject,IEquatable<JFindingsDataDTO>
    {
        public int TotalScanners { get; set; }

        public int DetectByScanners { get; set; }

        public string OriginalFileName { get; set; }

        public string FileType { get; set; }

        public long FileSize { get; set; }

        public string FileVersion { get; set; }

        public string Company { get; set; }

        public IEnumerable<string> SignedBy { get; set; }

        public string FirstSeen { get; set; }

        public bool Equals(JFindingsDataDTO other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // Strings compare by value; SignedBy counts as equal only when both are null or both
            // hold the same items in the same order, so [A, B] and [B, A] differ.
            return TotalScanners == other.TotalScanners
                && DetectByScanners == other.DetectByScanners
                && OriginalFileName == other.OriginalFileName
                && FileType == other.FileType
                && FileSize == other.FileSize
                && FileVersion == other.FileVersion
                && Company == other.Company
                && FirstSeen == other.FirstSeen
                && (SignedBy == null ? other.SignedBy == null : other.SignedBy != null && SignedBy.SequenceEqual(other.SignedBy));
        }
    }
}
