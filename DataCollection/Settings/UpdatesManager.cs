/*
 * Singleton that reloads one of the two policy files on request while holding
 * Engine.Instance._guard, so a reload cannot run alongside engine code that takes the same lock.
 * Exceptions from the reload are logged here and not passed on to the caller.
 */
using DataCollection.Const;
using DataCollection.Engine;
using EPNetUtils.Helper.Log;
using System;

namespace DataCollection.Settings
{
    public class UpdatesManager
    {
        #region members

        private static Type _source = typeof(UpdatesManager);
        private static readonly UpdatesManager _instance = new UpdatesManager();

        #endregion

        #region properties

        public static UpdatesManager Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion

        #region public method

        public void ReloadPolicyXml(ConfigType configType)
        {
            try
            {
                // ReloadDCpolicy calls Engine.Reload while this lock is held; if Reload takes the
                // same lock, that still works because Monitor locks are re-entrant on the same
                // thread.
                lock (Engine.Engine.Instance._guard)
                {
                    switch (configType)
                    {
                        case ConfigType.InternalPolicy:
                            Policy.Instance.ReloadInternalDCpolicy();
                            break;
                        case ConfigType.Policy:
                            Policy.Instance.ReloadDCpolicy();
                            break;
                        // ConfigType.None, and any value outside the enum, only gets a log entry.
                        default:
                            CallbackLogManager.Instance.ErrorFormat(_source, "Failed to reload xml file name: {0} not correct", configType.ToString());
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Exception occurred during policy xml, Exception: {0}", ex.ToString());
            }
        }

        #endregion


    }
}
