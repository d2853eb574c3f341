using System;
using System.Collections.Generic;
using BackupAndRestoration.Entities.Policy;
using BackupAndRestoration.Entities.Rank;
using static BackupAndRestoration.Globals.Enumeratios;

namespace BackupAndRestoration.Entities.Rank
{
    /// <summary>
    /// From Min to Max, both included; no Max means no upper end.
    /// </summary>
    public class Range<T> where T : struct, IComparable<T>
    {
        public T Min { get; set; }
        public T? Max { get; set; }

        public bool ContainsValue(T value)
        {
            return value.CompareTo(Min) >= 0 && (Max == null || value.CompareTo(Max.Value) <= 0);
        }
    }

    /// <summary>
    /// The rank a count inside the range earns.
    /// </summary>
    public class RangRank<T> where T : struct, IComparable<T>
    {
        public RangRank(T min, T? max, int rank)
        {
            Range = new Range<T> { Min = min, Max = max };
            Rank = rank;
        }

        public Range<T> Range { get; set; }
        public int Rank { get; set; }
    }

    /// <summary>
    /// The points a change in a folder of the group earns.
    /// </summary>
    public class SpecificFolderRank
    {
        public ShellFoldersGroup Group { get; set; }
        public int Points { get; set; }
    }
}

namespace BackupAndRestoration.Entities.Policy
{
    /// <summary>
    /// A detection's policy: the ranks it adds to its manager's total, the count at which it fires
    /// by itself, and its mode.
    /// </summary>
    public class BaseDetectionPolicy<R>
    {
        public BaseDetectionPolicy()
        {
            RangeRanks = new List<R>();
            Mode = DetectionMode.DetectAsThreat;
        }

        public List<R> RangeRanks { get; set; }
        public int MaxValueFromPolicy { get; set; }
        public DetectionMode Mode { get; set; }
    }

    public class MBRPolicy : BaseDetectionPolicy<RangRank<int>> { }

    public class ModifiedDifferentFileTypesPolicy : BaseDetectionPolicy<RangRank<int>> { }

    public class ModifiedFilesPerMinutePolicy : BaseDetectionPolicy<RangRank<int>> { }

    public class TotalModifiedFilesPolicy : BaseDetectionPolicy<RangRank<int>> { }

    /// <summary>
    /// Decoy file types to plant per folder; a folder may be a path (with environment variables)
    /// or start with a shell-folder group's name.
    /// </summary>
    public class DummyPotFilesFilesPolicy : BaseDetectionPolicy<RangRank<int>>
    {
        public DummyPotFilesFilesPolicy()
        {
            PolicyExtensionsPerPath = new Dictionary<string, List<Extension>>(StringComparer.OrdinalIgnoreCase);
        }

        public Dictionary<string, List<Extension>> PolicyExtensionsPerPath { get; set; }
    }

    public class ModifiedSpecificFileTypePolicy : BaseDetectionPolicy<RangRank<int>>
    {
        public ModifiedSpecificFileTypePolicy()
        {
            Extenssions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Extensions without the dot.
        /// </summary>
        public HashSet<string> Extenssions { get; set; }
    }

    public class ModifiedSpecificFoldersPolicy : BaseDetectionPolicy<SpecificFolderRank> { }

    /// <summary>
    /// The total of ranks at which a manager reports the process, and its mode.
    /// </summary>
    public class RankingPolicy
    {
        public RankingPolicy()
        {
            Mode = DetectionMode.DetectAsThreat;
        }

        public int MaxValueFromPolicy { get; set; }
        public DetectionMode Mode { get; set; }
    }
}

namespace BackupAndRestoration.Policy
{
    public class DetectionsPolicy
    {
        public DummyPotFilesFilesPolicy DummyPotFiles { get; set; }
        public MBRPolicy MBR { get; set; }
        public ModifiedDifferentFileTypesPolicy ModifiedDifferentFileTypes { get; set; }
        public ModifiedFilesPerMinutePolicy ModifiedFilesPerMinute { get; set; }
        public ModifiedSpecificFileTypePolicy ModifiedSpecificFileType { get; set; }
        public TotalModifiedFilesPolicy TotalModifiedFiles { get; set; }
        public RankingPolicy Ranking { get; set; }
    }

    public class SilentDetectionsPolicy
    {
        public ModifiedSpecificFileTypePolicy ModifiedSpecificFileType { get; set; }
        public ModifiedSpecificFoldersPolicy ModifiedSpecificFolders { get; set; }
        public TotalModifiedFilesPolicy TotalModifiedFiles { get; set; }
        public RankingPolicy Ranking { get; set; }
    }

    /// <summary>
    /// The anti-ransomware policy in force; starts with the defaults below until a policy is set.
    /// </summary>
    public class ARPolicy
    {
        private static readonly string[] DocumentTypes = { "doc", "docx", "xls", "xlsx", "pdf", "jpg", "png", "txt" };
        private static readonly ARPolicy _instance = new ARPolicy();

        private ARPolicy()
        {
            AntiRansomewareEnabled = true;
            Detections = DefaultDetections();
            SilentDetections = DefaultSilentDetections();
        }

        public static ARPolicy Instance
        {
            get { return _instance; }
        }

        public DetectionsPolicy Detections { get; private set; }
        public SilentDetectionsPolicy SilentDetections { get; private set; }
        public bool AntiRansomewareEnabled { get; private set; }

        public event Action PolicyChangedEvent;

        /// <summary>
        /// Puts a new policy in force (null keeps a section) and tells the detections.
        /// </summary>
        public void SetPolicy(DetectionsPolicy detections, SilentDetectionsPolicy silentDetections, bool antiRansomewareEnabled)
        {
            Detections = detections ?? Detections;
            SilentDetections = silentDetections ?? SilentDetections;
            AntiRansomewareEnabled = antiRansomewareEnabled;
            var handler = PolicyChangedEvent;
            if (handler != null)
                handler();
        }

        private static List<RangRank<int>> Ranks(int low, int middle, int high)
        {
            return new List<RangRank<int>> { new RangRank<int>(low, middle - 1, 3), new RangRank<int>(middle, high - 1, 5), new RangRank<int>(high, null, 10) };
        }

        public static DetectionsPolicy DefaultDetections()
        {
            return new DetectionsPolicy
            {
                DummyPotFiles = new DummyPotFilesFilesPolicy
                {
                    MaxValueFromPolicy = 1,
                    RangeRanks = { new RangRank<int>(1, null, 10) },
                    PolicyExtensionsPerPath =
                    {
                        { ShellFoldersGroup.Documents.ToString(), new List<Extension> { Extension.docx, Extension.xlsx, Extension.pdf } },
                        { ShellFoldersGroup.Pictures.ToString(), new List<Extension> { Extension.jpg, Extension.png } }
                    }
                },
                MBR = new MBRPolicy { MaxValueFromPolicy = 1 },
                ModifiedDifferentFileTypes = new ModifiedDifferentFileTypesPolicy { MaxValueFromPolicy = 20, RangeRanks = Ranks(5, 10, 20) },
                ModifiedFilesPerMinute = new ModifiedFilesPerMinutePolicy { MaxValueFromPolicy = 100, RangeRanks = Ranks(30, 60, 100) },
                ModifiedSpecificFileType = new ModifiedSpecificFileTypePolicy { MaxValueFromPolicy = 6, RangeRanks = Ranks(2, 4, 6), Extenssions = new HashSet<string>(DocumentTypes, StringComparer.OrdinalIgnoreCase) },
                TotalModifiedFiles = new TotalModifiedFilesPolicy { MaxValueFromPolicy = 500, RangeRanks = Ranks(100, 300, 500) },
                Ranking = new RankingPolicy { MaxValueFromPolicy = 10 }
            };
        }

        public static SilentDetectionsPolicy DefaultSilentDetections()
        {
            return new SilentDetectionsPolicy
            {
                ModifiedSpecificFileType = new ModifiedSpecificFileTypePolicy { MaxValueFromPolicy = 6, RangeRanks = Ranks(2, 4, 6), Extenssions = new HashSet<string>(DocumentTypes, StringComparer.OrdinalIgnoreCase) },
                ModifiedSpecificFolders = new ModifiedSpecificFoldersPolicy
                {
                    MaxValueFromPolicy = 10,
                    RangeRanks =
                    {
                        new SpecificFolderRank { Group = ShellFoldersGroup.Documents, Points = 3 },
                        new SpecificFolderRank { Group = ShellFoldersGroup.Pictures, Points = 3 },
                        new SpecificFolderRank { Group = ShellFoldersGroup.Desktop, Points = 3 },
                        new SpecificFolderRank { Group = ShellFoldersGroup.Others, Points = 0 }
                    }
                },
                TotalModifiedFiles = new TotalModifiedFilesPolicy { MaxValueFromPolicy = 500, RangeRanks = Ranks(100, 300, 500) },
                Ranking = new RankingPolicy { MaxValueFromPolicy = 10 }
            };
        }
    }
}
