using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ZACSCommon
{
    /// <summary>
    /// Scripts the database is built from, sorted by key.
    /// </summary>
    public interface ISQLScripts
    {
        Dictionary<string, string> SortedScripts { get; }
    }

    /// <summary>
    /// Text resources embedded in registered assemblies, found by the registration key and the
    /// resource's name within the assembly ("SQL.za-count.sql" in assembly ZAData is the manifest
    /// resource "ZAData.SQL.za-count.sql").
    /// </summary>
    public abstract class Embeddedstore
    {
        public const string NullString = null;
        public static readonly int? NullInt = null;

        private static readonly Dictionary<string, Assembly> Assemblies = new Dictionary<string, Assembly>();

        protected void AddAssembly(string key, Assembly assembly)
        {
            lock (Assemblies)
                Assemblies[key] = assembly;
        }

        protected string Get(string key, string resource, string defaultValue)
        {
            Assembly assembly;
            lock (Assemblies)
                if (!Assemblies.TryGetValue(key, out assembly))
                    return defaultValue;
            using (var stream = assembly.GetManifestResourceStream(assembly.GetName().Name + "." + resource))
            {
                if (stream == null)
                    return defaultValue;
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }

        protected T? Get<T>(string key, string resource, T? defaultValue) where T : struct
        {
            return ValueText.Read(Get(key, resource, NullString)?.Trim(), defaultValue);
        }

        protected T Get<T>(string key, string resource, T defaultValue) where T : class
        {
            return ValueText.Read(Get(key, resource, NullString), defaultValue);
        }
    }
}
