using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace CipollaServiceLibrary
{
    /// <summary>
    /// What both sides of the hub share in the process: the policies set and the registered
    /// blades and UI stubs, each reached through its callback channel.
    /// </summary>
    static class Hub
    {
        public static readonly object Lock = new object();
        public static readonly Dictionary<int, Tuple<string, string>> Policies = new Dictionary<int, Tuple<string, string>>();
        public static readonly Dictionary<ICipollaCallback, int> Blades = new Dictionary<ICipollaCallback, int>();
        public static readonly Dictionary<ICipollaRootCallback, string> Roots = new Dictionary<ICipollaRootCallback, string>();

        /// <summary>
        /// Calls each listener; one whose channel has gone is dropped.
        /// </summary>
        private static void Send<T>(IEnumerable<T> listeners, Action<T> call, Action<T> drop)
        {
            foreach (var listener in listeners.ToList())
            {
                try { call(listener); }
                catch (Exception) { lock (Lock) drop(listener); }
            }
        }

        public static List<ICipollaCallback> BladeList() { lock (Lock) return Blades.Keys.ToList(); }
        public static List<ICipollaRootCallback> RootList() { lock (Lock) return Roots.Keys.ToList(); }
        public static void ToBlades(Action<ICipollaCallback> call) { Send(BladeList(), call, b => Blades.Remove(b)); }
        public static void ToRoots(Action<ICipollaRootCallback> call) { Send(RootList(), call, r => Roots.Remove(r)); }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Cipolla : ICipolla
    {
        private ICipollaCallback _callback;

        public void RegisterBlade(int bladeId)
        {
            _callback = OperationContext.Current.GetCallbackChannel<ICipollaCallback>();
            lock (Hub.Lock) Hub.Blades[_callback] = bladeId;
            OperationContext.Current.Channel.Closed += (s, e) => UnregisterBlade();
            OperationContext.Current.Channel.Faulted += (s, e) => UnregisterBlade();
        }

        public void UnregisterBlade()
        {
            if (_callback != null)
                lock (Hub.Lock) Hub.Blades.Remove(_callback);
        }

        public int GetPolicy(int policyId, out string policyData, out string policyMetaData)
        {
            Tuple<string, string> policy;
            lock (Hub.Lock) Hub.Policies.TryGetValue(policyId, out policy);
            policyData = policy == null ? null : policy.Item1;
            policyMetaData = policy == null ? null : policy.Item2;
            return policy == null ? 0 : 1;
        }

        public void SendStatus(string statusXml)
        {
            Hub.ToRoots(r => r.OnStatusReceived(statusXml));
        }

        public void ReportIncident(string incidentXml)
        {
            Hub.ToRoots(r => r.OnStatusReceived(incidentXml));
            Hub.ToBlades(b => { if (b != _callback) b.OnIncidentReported(incidentXml); });
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CipollaRoot : ICipollaRoot
    {
        private ICipollaRootCallback _callback;

        public void RegisterSBAStub(string name)
        {
            _callback = OperationContext.Current.GetCallbackChannel<ICipollaRootCallback>();
            lock (Hub.Lock) Hub.Roots[_callback] = name;
            OperationContext.Current.Channel.Closed += (s, e) => UnregisterSBAStub();
            OperationContext.Current.Channel.Faulted += (s, e) => UnregisterSBAStub();
        }

        public void UnregisterSBAStub()
        {
            if (_callback != null)
                lock (Hub.Lock) Hub.Roots.Remove(_callback);
        }

        /// <summary>
        /// Keeps the policy for blades that ask later and pushes it to those registered now.
        /// </summary>
        public void SetPolicy(int policyId, string policyData, string policyMetaData)
        {
            lock (Hub.Lock) Hub.Policies[policyId] = Tuple.Create(policyData, policyMetaData);
            Hub.ToBlades(b => b.SetPolicy(policyId, policyData, policyMetaData));
        }

        public void SendCommand(string commandXml)
        {
            Hub.ToBlades(b => b.OnCommandReceived(commandXml));
        }

        public void AskForInitialStatus()
        {
            Hub.ToBlades(b => b.OnAskingForInitialStatus());
        }
    }
}
