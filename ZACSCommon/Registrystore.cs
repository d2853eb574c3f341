using System;
using System.Collections.Concurrent;
using Microsoft.Win32;

namespace ZACSCommon
{
    /// <summary>
    /// Typed values under full registry key paths ("HKEY_LOCAL_MACHINE\..."). Numbers and flags
    /// are kept as DWORD/QWORD, other values as strings. A subclass that caches keeps the values
    /// read until ResetCache.
    /// </summary>
    public abstract class Registrystore
    {
        public static readonly int? NullInt = null;
        public static readonly long? NullLong = null;
        public static readonly DateTime? NullDate = null;

        private readonly ConcurrentDictionary<string, object> _cache = new ConcurrentDictionary<string, object>();

        protected string Get(string keyPath, string valueName, string defaultValue)
        {
            var value = Read(keyPath, valueName);
            return value == null ? defaultValue : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        protected Version Get(string keyPath, string valueName, Version defaultValue)
        {
            return ValueText.Read(Get(keyPath, valueName, (string)null), defaultValue);
        }

        protected T? Get<T>(string keyPath, string valueName, T? defaultValue) where T : struct
        {
            var value = Read(keyPath, valueName);
            if (value == null)
                return defaultValue;
            if (value is string text)
                return ValueText.Read(text, defaultValue);
            try
            {
                var type = typeof(T);
                if (type == typeof(bool))
                    return (T)(object)(Convert.ToInt64(value) != 0);
                return (T)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Logger.Error("Registry value {0}\\{1} is no {2}: {3}", keyPath, valueName, typeof(T).Name, e.Message);
                return defaultValue;
            }
        }

        protected void Set(string keyPath, string valueName, bool value) { Write(keyPath, valueName, value ? 1 : 0, RegistryValueKind.DWord); }
        protected void Set(string keyPath, string valueName, DateTime? value) { Write(keyPath, valueName, ValueText.ToText(value), RegistryValueKind.String); }
        protected void Set(string keyPath, string valueName, Version value) { Write(keyPath, valueName, ValueText.ToText(value), RegistryValueKind.String); }

        private object Read(string keyPath, string valueName)
        {
            object value;
            if (DoesCache() && _cache.TryGetValue(keyPath + "\n" + valueName, out value))
                return value;
            try
            {
                value = Registry.GetValue(keyPath, valueName, null);
            }
            catch (Exception e)
            {
                Logger.Error("Unable to read {0}\\{1}: {2}", keyPath, valueName, e.Message);
                value = null;
            }
            if (DoesCache())
                _cache[keyPath + "\n" + valueName] = value;
            return value;
        }

        private void Write(string keyPath, string valueName, object value, RegistryValueKind kind)
        {
            if (value == null)
            {
                var root = keyPath.Substring(0, keyPath.IndexOf('\\'));
                var baseKey = root == "HKEY_CURRENT_USER" ? Registry.CurrentUser : Registry.LocalMachine;
                using (var key = baseKey.OpenSubKey(keyPath.Substring(root.Length + 1), true))
                    key?.DeleteValue(valueName, false);
            }
            else
                Registry.SetValue(keyPath, valueName, value, kind);
            _cache[keyPath + "\n" + valueName] = value;
        }

        protected virtual void ResetCache(object sender, EventArgs e)
        {
            _cache.Clear();
        }

        protected virtual bool DoesCache()
        {
            return true;
        }
    }
}
