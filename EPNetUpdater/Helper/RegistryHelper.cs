/*
 * Reads and writes updater state under Contoso\Endpoint Security\TPCommon\Updater in the key
 * returned by OpenKey_Software_x86. Status, product version and update version are stored per
 * product: the static constructor selects SBA, whose values sit directly in the Updater key. Call
 * SetProduct first to target another product's subkey. The proxy, blade mask, updater path and the
 * message exchange with services are shared by all products. The updater writes one message under
 * UpdaterMsg, and services reply under ServiceMsg with one value per service name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using EPNetUpdater.Engine;
using EPNetUpdater.Helper;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using EPNetUpdater.Config;

namespace EPNetUpdater.Helper
{
    public class RegistryHelper
    {
        private static Type _source = typeof(RegistryHelper);
        /// <summary>
        /// Runs before the first use of the class, so every per-product method targets SBA until
        /// SetProduct is called.
        /// </summary>
        static RegistryHelper()
        {
            SetProduct (Constants.Product.SBA);
        }

        private static Constants.Product _product;
        private static string _productRoot;
        public static void SetProduct(Constants.Product product)
        {
            _product = product;
            // Path.Combine with an empty second part returns the first part unchanged. So SBA uses
            // "...\Updater" itself, while any other product uses "...\Updater\<enum name>".
            _productRoot = (product == Constants.Product.SBA) ? "" : product.ToString();
        }

        public static void SetStatus(EngineStatus status)
        {
            CallbackLogManager.Instance.InfoFormat(_source, "Application status for product {0}: {1}", _product.ToString(), status);
            EPNetUtils.Helper.RegistryHelper.SetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), Path.Combine("Contoso\\Endpoint Security\\TPCommon\\Updater", _productRoot), "Status", status.GetEnumStringAttribute());
        }

        public static EngineStatus GetStatus()
        {
            string status = (string)EPNetUtils.Helper.RegistryHelper.GetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), Path.Combine("Contoso\\Endpoint Security\\TPCommon\\Updater", _productRoot), "Status");
            // A missing Status value is reported as Succeeded. A present value is converted back
            // through the same enum string attribute that SetStatus writes.
            if (status != null)
                return status.GetEnumFromString<EngineStatus>();
            return EngineStatus.Succeeded;
        }

        public static void SetProductVersion(string version)
        {
            CallbackLogManager.Instance.DebugFormat(_source, "Product version set to: {0}", version);
            EPNetUtils.Helper.RegistryHelper.SetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), Path.Combine("Contoso\\Endpoint Security\\TPCommon\\Updater", _productRoot), "ProductVersion", version);
        }

        public static string GetProductVersion()
        {
            string version = (string)EPNetUtils.Helper.RegistryHelper.GetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), Path.Combine("Contoso\\Endpoint Security\\TPCommon\\Updater", _productRoot), "ProductVersion");
            // Fallback chain: the product's ProductVersion, then ReleaseName under
            // "Contoso\Endpoint Security", then null. Any string returned is lower-cased.
            if (string.IsNullOrEmpty(version))
                return GetDefaultProductVersion();
            return version.ToLower();
        }

        public static string GetDefaultProductVersion()
        {
            string version = (string)EPNetUtils.Helper.RegistryHelper.GetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), "Contoso\\Endpoint Security", "ReleaseName");
            if (string.IsNullOrEmpty(version))
                return null;
            return version.ToLower();
        }

        public static void SetDefinitionVersion(string version)
        {
            CallbackLogManager.Instance.DebugFormat(_source, "Update version set to: {0}", version);
            EPNetUtils.Helper.RegistryHelper.SetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), Path.Combine("Contoso\\Endpoint Security\\TPCommon\\Updater", _productRoot), "UpdateVersion", version);
        }

        public static string GetUpdateDefinitionVersion()
        {
            // Returned as stored, without lower-casing, and null when the value is absent.
            // DirectoryHelper.CleanFolders treats null, empty and "0" alike.
            return (string)EPNetUtils.Helper.RegistryHelper.GetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), Path.Combine("Contoso\\Endpoint Security\\TPCommon\\Updater", _productRoot), "UpdateVersion");
        }

        public static string GetLastWorkingProxy()
        {
            // Proxy values use the fixed Updater key, not _productRoot, so every product shares
            // one remembered proxy.
            return (string)EPNetUtils.Helper.RegistryHelper.GetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), "Contoso\\Endpoint Security\\TPCommon\\Updater", "LastWorkingProxy");
        }

        public static void SetLastWorkingProxy(string proxy)
        {
            EPNetUtils.Helper.RegistryHelper.SetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), "Contoso\\Endpoint Security\\TPCommon\\Updater", "LastWorkingProxy", proxy);
        }

        public static void ClearLastWorkingProxy()
        {
            EPNetUtils.Helper.RegistryHelper.DeleteValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), "Contoso\\Endpoint Security\\TPCommon\\Updater", "LastWorkingProxy");
        }

        public static void SetBladeMask(string timeAndbladesMask)
        {
            CallbackLogManager.Instance.DebugFormat(_source, "Set SBA BladeMask and time to: {0}", String.IsNullOrEmpty(timeAndbladesMask) ? "None" : timeAndbladesMask);
            EPNetUtils.Helper.RegistryHelper.SetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), "Contoso\\Endpoint Security\\TPCommon\\Updater", "UpdatingBlades", timeAndbladesMask);
        }

        /// <summary>
        /// Get response from service
        /// </summary>
        /// <param name="servicesName"></param>
        /// <returns>Messages by service name</returns>
        public static Dictionary<string, string> GetServiceMsg(IEnumerable<string> servicesName)
        {
            CallbackLogManager.Instance.DebugFormat(_source, "Getting services messages");
            Dictionary<string, string> serverMsgs = new Dictionary<string, string>();
            foreach (var serviceName in servicesName)
            {
                string msg = (string)EPNetUtils.Helper.RegistryHelper.GetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), "Contoso\\Endpoint Security\\TPCommon\\Updater\\ServiceMsg", serviceName);
                // Services with no value are left out of the dictionary. An empty string, as
                // written by ClearServiceMsg, is included. A service name repeated in the input
                // makes Dictionary.Add throw.
                if (msg != null)
                {
                    serverMsgs.Add(serviceName, msg);
                }
            }
            return serverMsgs;
        }

        public static void ClearServiceMsg(IEnumerable<string> serviceNames)
        {
            CallbackLogManager.Instance.DebugFormat(_source, "Clearing old services messages");
            
            foreach (var serviceName in serviceNames)
            {
                // Replies are reset to an empty string rather than deleted. ScManager.GetMsg
                // therefore sees "" and logs "No response" until the service writes a reply.
                EPNetUtils.Helper.RegistryHelper.SetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), "Contoso\\Endpoint Security\\TPCommon\\Updater\\ServiceMsg", serviceName, "");
            }
        }

        public static void SendUpdaterMsg(string msg)
        {
            CallbackLogManager.Instance.DebugFormat(_source, "Set updater notification message: {0}", msg);
            // There is a single Message value, so each call overwrites the previous updater
            // message.
            EPNetUtils.Helper.RegistryHelper.SetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), "Contoso\\Endpoint Security\\TPCommon\\Updater\\UpdaterMsg", "Message", msg);
        }

        public static void NotifyTEAboutUpdaterExecution()
        {
            // %ProgramFiles% is expanded with the current process's environment.
            string updaterPath = Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\Contoso\Endpoint Security\TPCommon\Updater\Updater\EPNetUpdater.exe");

            CallbackLogManager.Instance.InfoFormat(_source, "Setting updater execution path to {0}", updaterPath);
            EPNetUtils.Helper.RegistryHelper.SetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), "Contoso\\Endpoint Security\\TPCommon\\Updater", "UpdaterExecutePath", updaterPath);
        }
    }
}
