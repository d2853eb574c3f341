/*
 * Writes a registry value as an update step and undoes it on rollback. Key is resolved under the
 * key returned by RegistryHelper.OpenKey_Software_x86(false), and Value names the entry that
 * receives Data. Exceptions are logged with the key and turned into a false result.
 */
using EPNetUtils.Helper;
using System;
using EPNetUtils.Helper.Log;

namespace EPNetUpdater.Entities.Task.Registry
{
    public class AddRegistryTask : TaskBase
    {
        #region Construction
        public AddRegistryTask(RegistrysTaskXml registry)
        {
            _registry = registry;
        }
        #endregion

        #region Abstract Methods  
        protected override bool RunInternal()
        {
            try
            {
                // Key, Value and Data are used as stored, without the environment-variable
                // expansion that file paths get.
                RegistryHelper.SetValueByPath(RegistryHelper.OpenKey_Software_x86(false), _registry.Key, _registry.Value, _registry.Data);
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "An exception occurred during task execution, key:{0} {1}", _registry.Key, ex.ToString());
                return false;
            }
            return true;
        }

        protected override bool RollBackInternal()
        {
            try
            {
                // Only null selects deletion. Any non-null BackupData, even an empty string, is
                // written back, while null removes the value.
                if (_registry.BackupData != null)
                    RegistryHelper.SetValueByPath(RegistryHelper.OpenKey_Software_x86(false), _registry.Key, _registry.Value, _registry.BackupData);
                else
                    RegistryHelper.DeleteValueByPath(RegistryHelper.OpenKey_Software_x86(false), _registry.Key, _registry.Value);
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "An exception occurred during task rollback, key:{0} {1}", _registry.Key, ex.ToString());
                return false;
            }
            return true;
        }
        #endregion

        #region Properties
        readonly RegistrysTaskXml _registry;
        readonly Type _source = typeof(AddRegistryTask);
        #endregion
    }
}
