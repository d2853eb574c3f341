/*
 * Pairs installed Windows services with an associated process name. Service.GetStatus refreshes
 * the controller before reading Status, because ServiceController otherwise reports a cached
 * value. ServiceCollection.Add looks the service up by exact, case-sensitive name among the
 * installed services and adds nothing when none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;

namespace EPNetUpdater.ServicesManager
{
    public class Service
    {
        public String ProcName { get; set; }
        public ServiceController Instance { get; set; }

        public Service(ServiceController src, String procName)
        { 
            this.ProcName = procName;
            this.Instance = src;
        }

        public ServiceControllerStatus GetStatus()
        {
            this.Instance.Refresh();
            return this.Instance.Status;
        }
    }
    public class ServiceCollection : List<Service> 
    {
        public void Add(String name, String procName)
        {
            ServiceController srv = ServiceController.GetServices().FirstOrDefault(service => service.ServiceName == name);

            if (srv != null)
            {
                this.Add(new Service(srv, procName));
            }
        }
    }
}
