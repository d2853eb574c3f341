/*
 * Maintains two files. One is a marker file that exists only while the license is expired; after
 * HandleICMPackage subscribes, license-check events keep it in step. The other is a shared JSON
 * config listing installed products, which UpdateICMConfig rewrites with this application's entry.
 * That update reads the file, replaces this app's entry and writes the whole file back, so entries
 * for other products are kept. Product details come from an ICMSettings instance created on first
 * use.
 */
using ZACSCommon;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using ZENLAVO.Properties;
using License;

namespace ZENLAVO.Utils
{
    public class ICM
    {
        /// <summary>
        /// Create and delete only test whether this file exists; its content is never read here.
        /// </summary>
        static readonly string ExpirationFilePath = string.Format(@"{0}\licXp.dat", ZACSCommon.EnvironmentSettings.Common.DataDirectory);
        static readonly string ExpirationFileContents = "~";
        static IICMSettings _Settings = null;


        // wrapper class to act as container : {}
        private class ConfigFile
        {
            /// <summary>
            /// Serialized as the JSON "Products" array, e.g. {"Products":[{...}]}.
            /// </summary>
            public List<RawClientInfo> Products;

            public void RemoveClient(string ClientExeName)
            {
                if (Products == null || Products.Count == 0)
                {
                    return;
                }

                // Entries are matched by exact, case-sensitive executable name.
                for (int i = 0; i < Products.Count; i++)
                {
                    if (Products[i].ClientExecutableName.Equals(ClientExeName))
                    {
                        Products.Remove(Products[i]);
                    }
                }
            }

            public void AddClient(RawClientInfo Client)
            {
                // A file without a Products array deserializes with a null list, so the list is
                // created on first add.
                if (Products == null)
                {
                    Products = new List<RawClientInfo>();
                }

                Products.Add(Client);
            }

        }

        private class RawClientInfo
        {
            /// <summary>
            /// Json.NET writes every public field under its own name, including empty strings and
            /// false flags.
            /// </summary>
            public bool IsTelco;
            public bool IsBundle;
            public string Product = string.Empty;
            public string Oem = string.Empty;
            public string Sku = string.Empty;
            public string InstalledOn = string.Empty;
            public string Language = string.Empty;
            public string Guid = string.Empty;
            public string Version = string.Empty;
            public string Expiration = string.Empty;
            public string ClientExecutableName = string.Empty;
            public string LicenseType = string.Empty;
            public string License = string.Empty;
            public string ExpirationFilePath = string.Empty;
        }


        public static void HandleICMPackage()
        {
            // Removing the handler before adding it keeps a single subscription on repeated calls;
            // removing a handler that is not attached does nothing.
            License.LicenseManager.Manager.OnLicenseCheck -= LicenseEventTriggered;
            License.LicenseManager.Manager.OnLicenseCheck += LicenseEventTriggered;
        }

        private static void LicenseEventTriggered(object sender, License.LicenseChangedEventArgs e)
        {
            // Only the expired subscription state creates the marker; every other state, including
            // trial expired, removes it.
            if (e.CurrentEventState == License.LicenseStates.eLS_Expired)
            {
                CreateExpirationFile();
                return;
            }

            DeleteExpirationFile();
        }

        private static void DeleteExpirationFile()
        {
            // The existence check means repeated events do not delete again; I/O failures are only
            // logged.
            if (!System.IO.File.Exists(ExpirationFilePath))
            {
                return;
            }

            try
            {
                System.IO.File.Delete(ExpirationFilePath);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to delete exp file", ex);
            }
        }

        private static void CreateExpirationFile()
        {
            if (System.IO.File.Exists(ExpirationFilePath))
            {
                return;
            }

            try
            {
                System.IO.File.WriteAllText(ExpirationFilePath, ExpirationFileContents);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to create exp file", ex);
            }
        }
        
        /// <summary>
        /// Config.json in the ICM data directory; it also holds entries for other products.
        /// </summary>
        private static readonly string IcmConfigFilePath = string.Format(@"{0}\{1}", EnvironmentSettings.ZENLAVO.ICMDataDirectory, "Config.json");

        /// <summary>
        /// When the ICM_CONFIG feature is off the file is left as it is, including any entry
        /// written earlier.
        /// </summary>
        public static void UpdateICMConfig()
        {
            // Don't add if feature gated
            if (!License.LicenseManager.Manager.IsFeatureEnabled(FeatureIdentifiers.ICM_CONFIG))
            {
                Logger.Info("GATED: Not writing icm config");
                return;
            }

            ConfigFile configfile = GetConfigFile();
            // Remove then add replaces this app's entry, keyed by App.AppName, instead of
            // appending a duplicate on each run.
            configfile.RemoveClient(App.AppName);
            configfile.AddClient(GetZenlavoInfo());

            WriteConfigFile(configfile);
        }

        // dump the client details in icm format
        private static RawClientInfo GetZenlavoInfo()
        {
            RawClientInfo product = new RawClientInfo();

            product.Product = App.AppName;
            product.Oem = Settings.BrandID;
            product.InstalledOn = Settings.InstalledZENLAVOOnString;
            // Language follows the brand: brand "BI" gives "he", any other brand "en".
            if (Settings.BrandID.Equals("BI"))
            {
                product.Language = "he";
            }
            else
            {
                product.Language = "en";
            }

            product.Guid = Settings.DeviceGUID;
            product.Version = ZACSCommon.EnvironmentSettings.Common.ApplicationVersionStr;
            product.ClientExecutableName = App.AppName;

            // Subscribed and expired states report SUBSCRIPTION with key and SKU; trial states
            // report TRIAL with empty license and SKU; any other state leaves LicenseType empty.
            switch (License.LicenseManager.Manager.LicenseState)
            {
                case LicenseStates.eLS_Subscribed:
                case LicenseStates.eLS_Expired:
                    product.LicenseType = "SUBSCRIPTION";
                    product.License = License.LicenseManager.Manager.Key;
                    product.Sku = License.LicenseManager.Manager.SKU;
                    break;
                case LicenseStates.eLS_TrialValid:
                case LicenseStates.eLS_TrialExpired:
                    product.LicenseType = "TRIAL";
                    break;
            }

            product.ExpirationFilePath = ExpirationFilePath;
            product.IsBundle = StateManager.Instance.Settings.IsBundle;
            product.IsTelco = StateManager.Instance.Settings.IsBundleForTelco;

            return product;
        }


        private static ConfigFile GetConfigFile()
        {
            ConfigFile configFile = new ConfigFile();

            if (!System.IO.File.Exists(IcmConfigFilePath))
            {
                // A missing or unreadable file yields an empty container; the next write then
                // replaces the file with only this app's entry.
                return configFile;
            }

            try
            {
                return JsonConvert.DeserializeObject<ConfigFile>(System.IO.File.ReadAllText(IcmConfigFilePath));
            }
            catch (Exception e)
            {
                Logger.Warning("Could not process", e);
                return configFile;
            }
        }

        private static void WriteConfigFile(ConfigFile config)
        {
            try
            {
                // Json.NET defaults apply, so the file is written as compact JSON.
                string content = JsonConvert.SerializeObject(config);
                System.IO.File.WriteAllText(IcmConfigFilePath, content);
            }
            catch (Exception e)
            {
                Logger.Warning(string.Format("Unable to write to icm config file: {0}", IcmConfigFilePath), e);
            }
        }

        private static IICMSettings Settings
        {
            get
            {
                // Created on first access and reused by every later call.
                if (_Settings == null)
                {
                    _Settings = new ICMSettings();
                }
                return _Settings;
            }
        }
    }
}
