/*
 * Removes a registry value as an update step and, on rollback, writes BackupData back under the
 * same Key and Value. Both directions open the base key through
 * RegistryHelper.OpenKey_Software_x86(false), and any exception is logged with the key and yields
 * false.
 */
using EPNetUtils.Helper;
using System;
using EPNetUtils.Helper.Log;

namespace EPNetUpdater.Entities.Task.Registry
{
    internal class DeleteRegistryTask : TaskBase
    {
        #region Construction
        public DeleteRegistryTask(RegistrysTaskXml registry)
        {
            _registry = registry;
        }
        #endregion

        #region Abstract Methods  
        protected override bool RunInternal()
        {
            try
            {
                RegistryHelper.DeleteValueByPath(RegistryHelper.OpenKey_Software_x86(false), _registry.Key, _registry.Value);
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
                // Unlike AddRegistryTask, there is no null check: BackupData is written whatever
                // it holds, so the restore depends on it having been recorded before the delete.
                RegistryHelper.SetValueByPath(RegistryHelper.OpenKey_Software_x86(false), _registry.Key, _registry.Value, _registry.BackupData);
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
        readonly Type _source = typeof(DeleteRegistryTask);
        #endregion
    }
}
