/*
 * A singleton that watches the policy file in the current directory and has the engine reapply
 * policy when the file changes. Initialize sets up and starts the watcher. Each change event turns
 * further events off, waits five seconds, calls the engine's ApplyPolicy, then turns events back
 * on. Writes made during that window raise no events of their own.
 */
using System;
using System.IO;
using System.Threading;
using EPNetUtils;
using NGAV.Const;
using NGAV.Logging;

namespace NGAV.Connectors
{
    public class PolicyConnector
    {
        #region Private Members
        private static Type _source = typeof(PolicyConnector);
        private static readonly PolicyConnector _instance = new PolicyConnector();
        private FileWatcher _fw;
        #endregion
        #region Public Members
        public static PolicyConnector Instance { get { return _instance; } }

        private PolicyConnector()
        {
        }

        public void Initialize()
        {
            var filePath = Path.Combine(Constants.CurrenDirectory, Constants.NgavPolicy);
            _fw = new FileWatcher();
            // Filter and Path are split from one combined path, so the watcher reacts only to that
            // single file name.
            _fw.Instance.Filter = Path.GetFileName(filePath);
            _fw.Instance.Path = Path.GetDirectoryName(filePath);
            _fw.Instance.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            _fw.Instance.Changed += OnPolicyReceived;
            _fw.Start();
            Logger.Instance.Log(LogLevel.Info, _source, "Policy connector initialized");
        }


        private  void OnPolicyReceived(object sender, FileSystemEventArgs e)
        {
            try
            {
                Logger.Instance.Log(LogLevel.Info, _source, "Policy arrived from user");
                _fw.Instance.EnableRaisingEvents = false;
                // The pause gives the writer time to finish before the policy is read, while
                // events stay off.
                Thread.Sleep(TimeSpan.FromSeconds(5));
                Core.Engine.Instance.ApplyPolicy();
            }
            catch(Exception ex)
            {
                Logger.Instance.Log(LogLevel.Error, _source, ex.ToString());
            }
            // This sits outside the try, so events resume even when ApplyPolicy throws.
            _fw.Instance.EnableRaisingEvents = true;
        }


        public void Deinitialize()
        {
            // _fw is still null when Initialize never ran.
            if(_fw != null)
            {
                _fw.Stop();
            }
            Logger.Instance.Log(LogLevel.Info, _source, "Policy connector deinitialized");
        }



        #endregion
    }
}
