using System;
using System.Collections.Generic;
using System.IO;

namespace BackupAndRestoration.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The file's extension, without its dot when withoutDot is set.
        /// </summary>
        public static string GetFileExtenssion(this string fileName, bool withoutDot)
        {
            var extension = Path.GetExtension(fileName ?? string.Empty);
            return withoutDot ? extension.TrimStart('.') : extension;
        }

        /// <summary>
        /// The text with what comes before the first separator replaced ("Documents\a" with the
        /// separator '\' and "C:\Docs" gives "C:\Docs\a"); all of it when there is no separator.
        /// </summary>
        public static string ReplaceFirstEntry(this string value, char separator, string replacement)
        {
            var index = value.IndexOf(separator);
            return index < 0 ? replacement : replacement + value.Substring(index);
        }
    }

    public static class RandomExtensions
    {
        private static readonly Dictionary<string, string[]> Synonyms = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Documents", new[] { "Papers", "Files", "Records" } },
            { "Pictures", new[] { "Photos", "Images", "Snapshots" } },
            { "Music", new[] { "Songs", "Audio", "Tracks" } },
            { "Videos", new[] { "Movies", "Clips", "Films" } },
            { "Desktop", new[] { "Workspace", "Worktop" } },
        };

        /// <summary>
        /// Another word for the folder name, so a decoy folder looks like a sibling of it; a name
        /// it has no words for gets a leading underscore, which sorts it first.
        /// </summary>
        public static string RandomSynonymWords(this Random random, string word)
        {
            string[] words;
            return Synonyms.TryGetValue(word, out words) ? words[random.Next(words.Length)] : "_" + word;
        }
    }
}
