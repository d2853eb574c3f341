using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace EPNetUtils.Helper
{
    /// <summary>
    /// Resolves assemblies the runtime cannot find from a list of extra folders.
    /// </summary>
    public static class AssemblyResolverHelper
    {
        private static readonly List<string> _directories = new List<string>();

        static AssemblyResolverHelper()
        {
            AppDomain.CurrentDomain.AssemblyResolve += Resolve;
        }

        public static void AddDirectory(string directory)
        {
            lock (_directories)
            {
                if (!string.IsNullOrEmpty(directory) && !_directories.Contains(directory))
                    _directories.Add(directory);
            }
        }

        /// <summary>
        /// Adds the folder named by a registry value; the key is under HKLM\SOFTWARE or given in
        /// full. A missing key or value adds nothing.
        /// </summary>
        public static void AddDirectoryFromSoftwareRegistry(string keyPath, string valueName)
        {
            const string hklm = @"HKEY_LOCAL_MACHINE\SOFTWARE\";
            if (keyPath.StartsWith(hklm, StringComparison.OrdinalIgnoreCase))
                keyPath = keyPath.Substring(hklm.Length);
            using (var software = RegistryHelper.OpenKey_Software_x86())
                AddDirectory(RegistryHelper.GetValueByPath(software, keyPath, valueName) as string);
        }

        private static Assembly Resolve(object sender, ResolveEventArgs args)
        {
            var fileName = new AssemblyName(args.Name).Name + ".dll";
            string[] directories;
            lock (_directories) { directories = _directories.ToArray(); }
            foreach (var directory in directories)
            {
                var path = Path.Combine(directory, fileName);
                if (File.Exists(path))
                    return Assembly.LoadFrom(path);
            }
            return null;
        }
    }
}
