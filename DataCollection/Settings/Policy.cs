/*
 * Process-wide singleton holding the two parsed policies: Info (DcPolicy, read from DCPolicy.xml
 * or from a pushed string) and InternalInfo (read from DCInternalPolicy.xml in the application's
 * base directory). Init() loads both from disk only while Info is null. Init(string) loads
 * InternalInfo if it is missing and replaces Info only when the pushed XML differs from the
 * current one. The Reload methods always re-read their file, and ReloadDCpolicy also reloads the
 * engine. UpdatesManager calls the Reload methods while holding the engine's guard lock; the Init
 * methods take no lock themselves.
 */
using DataCollection.Const;
using DataCollection.Parsers;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using System;
using System.IO;

namespace DataCollection.Settings
{
    public class Policy
    {
        #region members

        /// <summary>
        /// Identifies this class in every log entry it writes.
        /// </summary>
        static Type _source = typeof(Policy);
        private static readonly Policy _instance = new Policy();
        public DataCollection.Parsers.ParserDcPolicy Info;
        public DataCollection.Parsers.DCInternalPolicy InternalInfo;
        /// <summary>
        /// Both XML files are looked up in this directory.
        /// </summary>
        private static string _currentExeDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Public and set from outside; nothing in this class reads it.
        /// </summary>
        public bool IsDebug = false;

        #endregion

        #region properties

        public static Policy Instance
        {
            get
            {
                return Policy._instance;
            }
        }

        #endregion

        #region public method

        public void Init()
        {
            // Once Info is set, for example by Init(string), this whole load is skipped, including
            // InternalInfo, so DCPolicy.xml on disk is not read.
            if (Info == null)
            {
                CallbackLogManager.Instance.Error(_source, "Init policy from file");
                InternalInfo = XMLHelper.XMLDeserializeObjectFromPath<DataCollection.Parsers.DCInternalPolicy>(Path.Combine(_currentExeDir, "DCInternalPolicy.xml"));
                // Logs the reserialized object rather than the raw file, so the log shows what was
                // parsed, including values filled in by defaults.
                string internalPolicy = XMLHelper.XMLSerialize<DataCollection.Parsers.DCInternalPolicy>(InternalInfo, false, true);
                CallbackLogManager.Instance.ErrorFormat(_source, "Internal policy: {0}", internalPolicy);

                Info = XMLHelper.XMLDeserializeObjectFromPath<ParserDcPolicy>(Path.Combine(_currentExeDir, "DCPolicy.xml"));
                string policy = XMLHelper.XMLSerialize<DataCollection.Parsers.ParserDcPolicy>(Info, false, true);
                CallbackLogManager.Instance.ErrorFormat(_source, "Policy: {0}", policy);
            }
        }

        public InitPolicy Init(string policy)
        {
            CallbackLogManager.Instance.Error(_source, "Init policy from server");
            try
            {
                // Reads the internal policy from disk only if no earlier call has loaded it.
                if (InternalInfo == null)
                {
                    InternalInfo = XMLHelper.XMLDeserializeObjectFromPath<DataCollection.Parsers.DCInternalPolicy>(Path.Combine(_currentExeDir, "DCInternalPolicy.xml"));
                    string internalPolicy = XMLHelper.XMLSerialize<DataCollection.Parsers.DCInternalPolicy>(InternalInfo, false, true);
                    CallbackLogManager.Instance.InfoFormat(_source, "Internal policy: {0}", internalPolicy);
                }
                CallbackLogManager.Instance.ErrorFormat(_source, "Policy: {0}", policy);

                if (Info == null)
                {
                    Info = XMLHelper.XMLDeserializeObject<ParserDcPolicy>(policy);
                }
                else
                {
                    // Detects changes by serializing the current Info with the same helper and
                    // comparing it with the pushed string, ignoring case. Any other difference in
                    // whitespace, attribute order or XML declaration counts as a change and leads
                    // to a reparse.
                    string tempPolicy = XMLHelper.XMLSerialize<DataCollection.Parsers.ParserDcPolicy>(Info, false, true);

                    if (tempPolicy.ToLower() != policy.ToLower())
                    {
                        // If the new XML fails to parse, the exception is caught below and Info
                        // keeps its previous value.
                        Info = XMLHelper.XMLDeserializeObject<ParserDcPolicy>(policy);
                    }
                    else
                    {
                        CallbackLogManager.Instance.Error(_source, "DCpolicy.xml will not be reloaded, no changes was made");
                        return InitPolicy.SamePolicy;
                    }
                }
                return InitPolicy.Succeeded;
            }
            catch (Exception ex)
            {
                // Every exception ends here and becomes Faile: a missing internal policy file,
                // unparsable XML, or a null policy string hitting ToLower when Info is already
                // set.
                CallbackLogManager.Instance.ErrorFormat(_source, "Exception occurred during reload policy: {0}", ex.ToString());
                return InitPolicy.Faile;
            }
        }

        public void ReloadDCpolicy()
        {
            CallbackLogManager.Instance.Error(_source, "Reloading dc policy");
            // Replaces Info without comparing; if reading or parsing throws, Info is unchanged,
            // the engine is not reloaded and the exception goes to the caller.
            Info = XMLHelper.XMLDeserializeObjectFromPath<DataCollection.Parsers.ParserDcPolicy>(Path.Combine(_currentExeDir, "DCPolicy.xml"));
            string policy = XMLHelper.XMLSerialize<DataCollection.Parsers.ParserDcPolicy>(Info, false, true);
            CallbackLogManager.Instance.ErrorFormat(_source, "Policy: {0}", policy);
            // Runs only after the new Info is in place.
            Engine.Engine.Instance.Reload();
        }

        public void ReloadInternalDCpolicy()
        {
            CallbackLogManager.Instance.Error(_source, "Reloading internal dc policy");
            // Unlike ReloadDCpolicy, this does not reload the engine; code that reads InternalInfo
            // afterwards, such as EvnoNiaServer.DynamicComfiguration, gets the new value.
            InternalInfo = XMLHelper.XMLDeserializeObjectFromPath<DataCollection.Parsers.DCInternalPolicy>(Path.Combine(_currentExeDir, "DCInternalPolicy.xml"));
            string internalPolicy = XMLHelper.XMLSerialize<DataCollection.Parsers.DCInternalPolicy>(InternalInfo, false, true);
            CallbackLogManager.Instance.ErrorFormat(_source, "Internal policy: {0}", internalPolicy);
        }

        #endregion
    }
}
