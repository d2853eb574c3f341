/*
 * Overwrites a registry value with Data as an update step and writes BackupData back on rollback,
 * both under the key opened by RegistryHelper.OpenKey_Software_x86(false). It mirrors
 * AddRegistryTask, except that rollback never deletes the value.
 */
using EPNetUtils.Helper;
using System;
using EPNetUtils.Helper.Log;

namespace EPNetUpdater.Entities.Task.Registry
{
    public class UpdateRegistryTask : TaskBase
    {
        #region Construction
        public UpdateRegistryTask(RegistrysTaskXml registry)
        {
            _registry = registry;
        }
        #endregion

        #region Abstract Methods
        protected override bool RunInternal()
        {
            try
            {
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
                // BackupData is written without a null branch, so when no backup was recorded the
                // outcome depends on what SetValueByPath does with null. An exception there is
                // logged and returns false.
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
        readonly Type _source = typeof(UpdateRegistryTask);
        #endregion
    }
}
