using System;
using System.Runtime.InteropServices;
using DataCollection.ComInterface;
using DataCollection.Const;
using DataCollection.Helper;
using DataCollection.Settings;
using EPNetUtils.Helper.Log;

namespace DataCollection.Engine
{
    /// <summary>
    /// The class the native host creates: it starts and stops the engine, hands on the policies
    /// and CLI commands it receives, and the notices of updated policy files.
    /// </summary>
    [ComVisible(true)]
    [Guid("6C1D3B52-7E0B-4E8B-9E55-2F4A1C8D7B10")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DataCollectionEntryPoint : IDataCollectionEntryPoint, IUpdateNotification
    {
        private static readonly Type _source = typeof(DataCollectionEntryPoint);

        public void Start()
        {
            Engine.Instance.Start();
        }

        public void Stop()
        {
            Engine.Instance.Stop();
        }

        /// <summary>
        /// A policy that differs from the one in force replaces it and restarts the tasks.
        /// </summary>
        public void PushPolicy(string policy)
        {
            InitPolicy result;
            lock (Engine.Instance._guard)
            {
                result = Policy.Instance.Init(policy);
            }
            CallbackLogManager.Instance.InfoFormat(_source, "Pushed policy: {0}", result);
            if (result == InitPolicy.Succeeded)
                Engine.Instance.Reload();
        }

        public void PushCliCommand(string command)
        {
            Engine.Instance.CliCommand(command);
        }

        public void ReloadConfig(string fileName)
        {
            UpdatesManager.Instance.ReloadPolicyXml(EnumsHelper.FromStringToConfigTypeEnum(fileName));
        }
    }
}
