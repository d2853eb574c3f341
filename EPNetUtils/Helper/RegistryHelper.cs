using Microsoft.Win32;

namespace EPNetUtils.Helper
{
    /// <summary>
    /// HKLM\SOFTWARE in the 32-bit view.
    /// </summary>
    public static class RegistryHelper
    {
        public static RegistryKey OpenKey_Software_x86(bool writable = false)
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE", writable);
        }

        public static object GetValueByPath(RegistryKey key, string keyPath, string name)
        {
            if (key == null)
                return null;
            using (var sub = key.OpenSubKey(keyPath))
            {
                return sub == null ? null : sub.GetValue(name);
            }
        }

        /// <summary>
        /// Opens the key writable itself, so a key opened read-only may be passed.
        /// </summary>
        public static void SetValueByPath(RegistryKey key, string keyPath, string name, object value)
        {
            using (var sub = OpenWritable(key).CreateSubKey(keyPath))
            {
                sub.SetValue(name, value);
            }
        }

        /// <summary>
        /// Removes the value; a missing key or value is no error.
        /// </summary>
        public static void DeleteValueByPath(RegistryKey key, string keyPath, string name)
        {
            using (var sub = OpenWritable(key).OpenSubKey(keyPath, true))
            {
                if (sub != null)
                    sub.DeleteValue(name, false);
            }
        }

        private static RegistryKey OpenWritable(RegistryKey key)
        {
            var name = key.Name;
            var slash = name.IndexOf('\\');
            var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, key.View);
            return slash < 0 ? baseKey : baseKey.CreateSubKey(name.Substring(slash + 1));
        }
    }
}
