/*
 * A singleton that works out, from an update definition, which services must be restarted and
 * which must only reload, and then drives both. Init records each service's strongest action
 * across all archive tasks and registry entries. It then splits the services into
 * ServicesToRestart, combining their blade masks, and ServicesToReload, and builds the reload
 * message. Stop, start and monitor use only the restart list; SendMsg, WaitForMsg and GetMsg use
 * only the reload list and the message, so all of them depend on Init having run. Clear empties
 * the lists and lets Init run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using EPNetUpdater.Config;
using EPNetUpdater.Entities;
using EpNetUpdater.Entities;
using EPNetUpdater.Exceptions;
using EPNetUpdater.Helper;
using EPNetUtils.Helper.Log;
using EPNetUtils.ServicesHelper;

namespace EPNetUpdater.ServicesManager
{
    public class ScManager
    {
        /// <summary>
        /// Maps each service name to the strongest action requested for it anywhere in the
        /// definition.
        /// </summary>
        private readonly Dictionary<string, ServiceActionXml> _servicesAction = new Dictionary<string, ServiceActionXml>();
        /// <summary>
        /// Set at the start of Init, so further Init calls do nothing until Clear resets it.
        /// </summary>
        private bool _initiated;
        /// <summary>
        /// Bitwise OR of the blade masks of all restart services, written to the registry when they
        /// are stopped.
        /// </summary>
        private int _bladesMask;
        /// <summary>
        /// Set by Init only when there are services to reload. SendMsg and GetMsg read it only in
        /// that case.
        /// </summary>
        private MessageXML _reloadMsg;
        public ServiceCollection ServicesToRestart = new ServiceCollection();
        public ServiceCollection ServicesToReload = new ServiceCollection();
        private static readonly ScManager _instance = new ScManager();
        private static Type _source = typeof(ScManager);

        public static ScManager Instance
        {
            get
            {
                return _instance;
            }
        }

        public void Init(UpdateXml update)
        {
            // If FillServicesAction throws, _initiated stays true, so a retry of Init returns at
            // once unless Clear is called first.
            if (_initiated)
                return;
            _initiated = true;

            CallbackLogManager.Instance.Debug(_source, "Services manager Init");
            update.Archives.ForEach(archive =>
            {
                archive.Tasks.ForEach(fileTask =>
                {
                    CalcServiceAction(fileTask.Services);
                });
            });

            update.Registries.ForEach(Registry =>
            {
                CalcServiceAction(Registry.Services);
            });

            FillServicesAction();
            // A message is built only when reload services exist. Its ID is assigned later by
            // SendMsg.
            if (ServicesToReload.Count != 0)
            {
                _reloadMsg = XMLHelper.CreateMsg(update, ServicesToReload.Select(service => service.Instance.ServiceName));
            }
        }

        public void Clear()
        {
            CallbackLogManager.Instance.Debug(_source, "Clear services to restart/reload");
            _bladesMask = 0;
            _initiated = false;
            _servicesAction.Clear();
            ServicesToRestart.Clear();
            ServicesToReload.Clear();
        }

        public bool Monitor()
        {
            // With nothing restarted there is nothing to watch, so monitoring counts as success.
            if (ServicesToRestart.Count == 0)
                return true;

            CallbackLogManager.Instance.Debug(_source, "Checking if services crashing");
            // Checks the restart services' processes over a four-minute window and reports false
            // if they crash.
            var res = EPNetUtils.Helper.ProcessHelper.CheckProcsPulse(
                ServicesToRestart.Select(service => service.ProcName).ToList(),
                TimeSpan.FromMinutes(4));

            if (res)
                CallbackLogManager.Instance.Info(_source, "All service running");
            else
                CallbackLogManager.Instance.Warn(_source, "There is a problem, Services are crashing");
            return res;
        }

        public void StartRelevantServices()
        {
            try
            {
                if (ServicesToRestart.Count == 0)
                    return;

                CallbackLogManager.Instance.Info(_source, "Starting services");
                ServicesToRestart.ForEach(service =>
                {
                    StartService(service);
                });
            }
            catch (Exception e)
            {
                // Any failure, including one from StartService's one-minute start, surfaces as
                // StartServiceException. The finally block still runs.
                throw new StartServiceException(e.Message, e);
            }
            finally
            {
                // The finally block also runs after the early return when nothing was restarted.
                // The stop flag is therefore always cleared and the blade mask reset to
                // "0:<seconds>".
                ServicesHelper.SetRegStopServices(false);
                // Seconds since the Unix epoch, rounded to a whole number by Convert.ToUInt64. For
                // example, the value written looks like "0:<seconds>".
                RegistryHelper.SetBladeMask("0:" + Convert.ToUInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds));
            }
        }

        private void StartService(Service service)
        {
            CallbackLogManager.Instance.DebugFormat(_source, "Try start ----> {0}", service.Instance.ServiceName);
            ServicesHelper.StartService(service.Instance, TimeSpan.FromMinutes(1));
            CallbackLogManager.Instance.InfoFormat(_source, "{0} started", service.ProcName);

        }

        public void StopRelevantServices()
        {
            try
            {
                if (ServicesToRestart.Count == 0)
                    return;

                CallbackLogManager.Instance.Info(_source, "Stopping services");
                ServicesHelper.SetRegStopServices(true);
                // Records which blades are being updated and when. For example, services with
                // masks 1 and 4 give "5:<seconds>".
                RegistryHelper.SetBladeMask(Convert.ToString(_bladesMask) + ":" + Convert.ToUInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds));

                CallbackLogManager.Instance.Debug(_source, "Wait for UI Syc");
                // The stop sequence sleeps 45 s here, then 15 s and 30 s more, so it takes at
                // least 90 s whenever there is something to stop.
                Thread.Sleep(TimeSpan.FromSeconds(45));

                ServicesToRestart.ForEach(service =>
                {
                    StopService(service);
                });

                // StopService swallows failures. After this pause, any restart-service process
                // still running is killed by name.
                Thread.Sleep(TimeSpan.FromSeconds(15));

                ServicesToRestart.ForEach(service =>
                {
                    ProcessHelper.KillProcIfRunning(service.ProcName);
                });

                CallbackLogManager.Instance.Debug(_source, "Checking if services not starting unexpectedly");
                // Waits before taking the snapshot. A service process that has reappeared by then
                // fails the whole stop.
                Thread.Sleep(TimeSpan.FromSeconds(30));

                // Expect service processes not exist
                List<System.Diagnostics.Process> services = EPNetUtils.Helper.ProcessHelper.TakeProcsSnapshot(ServicesToRestart.Select(service => service.ProcName).ToList());
                if (services.Count != 0)
                {
                    throw new StopServiceException("Services starting unexpectedly after stopping");
                }

                CallbackLogManager.Instance.Info(_source, "All services stopped");
            }
            catch (Exception e)
            {
                // Every exception, including the StopServiceException thrown just above, is
                // rewrapped with its full ToString text. There is no finally here, so a failed
                // stop leaves the stop flag and blade mask set.
                throw new StopServiceException(e.ToString());
            }
        }

        private void StopService(Service service)
        {
            try
            {
                CallbackLogManager.Instance.DebugFormat(_source, "Try stop ----> {0}", service.Instance.ServiceName);
                ServicesHelper.StopService(service.Instance, TimeSpan.FromMinutes(1), 157);
            }
            catch (Exception)
            {
                // A failed stop is only logged. StopRelevantServices kills the process afterwards.
                CallbackLogManager.Instance.WarnFormat(_source, "Cannot stop {0}, needs to kill the process {1}", service.Instance.ServiceName, service.ProcName);
            }
        }

        private void FillServicesAction()
        {
            CallbackLogManager.Instance.Debug(_source, "Setting services action");
            foreach (var service in _servicesAction)
            {
                CallbackLogManager.Instance.DebugFormat(_source, "{0} action: {1}", service.Key, service.Value.ToString());
                string procName;
                // Every service named in the definition must be present in ServiceToProcess,
                // otherwise Init fails with this exception.
                if (!ConfigurationManager.Instance.ServiceToProcess.TryGetValue(service.Key, out procName))
                {
                    throw new Exception(string.Format("SetServicesAction, {0} not found, check update definition file", service.Key));
                }
                if (service.Value == ServiceActionXml.Restart)
                {
                    int bladeMask = 0;

                    // TryGetValue leaves bladeMask at 0 when a service has no entry, so such a
                    // service adds no bits.
                    ConfigurationManager.Instance.BladeMask.TryGetValue(service.Key, out bladeMask);
                    // Masks are OR-ed, so two services sharing a bit set that bit only once.
                    _bladesMask |= bladeMask;
                    // A service whose action is neither Restart nor Reload is added to neither
                    // list.
                    ServicesToRestart.Add(service.Key, procName);
                }
                else if (service.Value == ServiceActionXml.Reload)
                {
                    ServicesToReload.Add(service.Key, procName);
                }
            }
        }

        private void CalcServiceAction(System.Collections.Generic.List<ServiceXml> ServicesField)
        {
            foreach (var serviceField in ServicesField)
            {
                if (!_servicesAction.ContainsKey(serviceField.Name))
                {
                    // The first occurrence of a service sets its action.
                    _servicesAction[serviceField.Name] = serviceField.ServiceAction;
                }
                else
                {
                    ServiceActionXml servAction = _servicesAction[serviceField.Name];
                    // On repeats, the action with the larger enum value wins. A service listed by
                    // several tasks or registry entries therefore ends up in at most one list.
                    if (serviceField.ServiceAction > servAction)
                    {
                        _servicesAction[serviceField.Name] = serviceField.ServiceAction;
                    }
                }

            }
        }

        public bool SendMsg()
        {
            try
            {
                if (ServicesToReload.Count == 0)
                    return true;

                CallbackLogManager.Instance.Debug(_source, "Send message");
                // The ID is the current Unix time in seconds, so each send gets a new ID. GetMsg
                // accepts only replies that echo it.
                _reloadMsg.ID = Convert.ToUInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString();
                // Old replies are emptied before the new message is written, so GetMsg cannot read
                // an earlier answer left in the registry.
                RegistryHelper.ClearServiceMsg(ServicesToReload.Select(src => src.Instance.ServiceName));
                RegistryHelper.SendUpdaterMsg(_reloadMsg.ToString());
                return true;
            }
            catch (Exception e)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Exception occurred during sending service message: {0}", e.ToString());
                return false;
            }
        }

        public bool WaitForMsg()
        {
            try
            {
                if (ServicesToReload.Count == 0)
                    return true;

                // The one-minute wait happens only when no services were restarted. In every case
                // the replies are read once, with no polling.
                if (ServicesToRestart.Count == 0)
                {
                    CallbackLogManager.Instance.Debug(_source, "Wait for services to reload configuration files");
                    Thread.Sleep(TimeSpan.FromMinutes(1));
                }

                if (GetMsg())
                {                    
                    CallbackLogManager.Instance.Info(_source, "All services succeeded to reload configuration files");
                    return true;
                }
                CallbackLogManager.Instance.Error(_source, "Services filed to reload configuration files");
                return false;
            }
            catch (Exception e)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Exception occurred during waiting for services response: {0}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns false only when a reply carrying the current ID reports "failed", compared
        /// case-insensitively. Missing, empty, malformed or mismatched replies are logged and
        /// skipped, and so do not fail the check.
        /// </summary>
        private bool GetMsg()
        {
            CallbackLogManager.Instance.DebugFormat(_source, "Handlling services messages");
            var serviceMsgs = RegistryHelper.GetServiceMsg(ServicesToReload.Select(src => src.Instance.ServiceName));
            foreach (var serviceMsg in serviceMsgs)
            {
                string service = serviceMsg.Key;
                string msg = serviceMsg.Value;

                if (string.IsNullOrEmpty(msg))
                {
                    CallbackLogManager.Instance.WarnFormat(_source, "No response {0}", service);
                    continue;
                }
                CallbackLogManager.Instance.DebugFormat(_source, "{0} notify {1}", service, msg);

                // A valid reply has exactly one underscore, as in "<id>_ok". A reply such as
                // "a_b_c" splits into three tokens and is skipped.
                string[] msgTokens = msg.Split(new char[] { '_' });
                if (msgTokens.Length != 2)
                {
                    CallbackLogManager.Instance.WarnFormat(_source, "Wrong message tokens lenght {0}", msgTokens.Length);
                    continue;
                }
                string id = msgTokens[0];
                string status = msgTokens[1];

                // IDs are compared case-insensitively. A reply to an earlier message carries an
                // older ID and is ignored.
                if (_reloadMsg.ID.ToLower() != id.ToLower())
                {
                    CallbackLogManager.Instance.WarnFormat(_source, "Wrong response ID {0}", id);
                    continue;
                }
                if (status.ToLower() == "failed")
                {
                    CallbackLogManager.Instance.ErrorFormat(_source, "{0} failed to reload", service);
                    return false;
                }
                CallbackLogManager.Instance.InfoFormat(_source, "{0} succeed to reload", service);
            }
            return true;
        }  
    }
}
