/*
 * Answers file-hash reputation queries by fanning out to the hash-info providers found through
 * Autofac. A static constructor builds the container once. GetHashInfos resolves the providers and
 * keeps only those selected by a flag, polling each one until it stops asking for a retry.
 * GetFileReputation sends the TotalCloud response to Calculator, with a diagnostics switch read
 * from configuration. GetFileReputationRaw merges every provider's JSON into one compact string.
 */
using Autofac;
using FR.Entities.DTOs;
using FR.Entities.Enum;
using ReputationProvider.Core;
using ReputationProvider.Entities.Core;
using ReputationProvider.Entities.Core.Enum;
using ReputationProvider.Entities.TC;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FR.Entities.Core;
using EPNetUtils.Helper;

namespace FR.WAL
{
    using Newtonsoft.Json;

    public static class FileReputation
    {
        /// <summary>
        /// Built once per AppDomain, so types in that assembly must be loaded when the class is
        /// first touched.
        /// </summary>
        private static IContainer _container;

        static FileReputation()
        {
            var builder = new ContainerBuilder();
            // Every type in the assembly holding IProvider is registered under each interface it
            // implements, so all IHashInfoProvider implementations there are found.
            builder.RegisterAssemblyTypes(typeof(IProvider).Assembly).AsImplementedInterfaces();
            _container = builder.Build();
        }

        internal static IEnumerable<JRepObject> GetHashInfos(string hash, ReputationProviderType flag = ReputationProviderType.All)
        {
            List<JRepObject> result = new List<JRepObject>();
            // Resolved providers are disposed with the scope, so results are collected into a list
            // before it closes.
            using (var scope = _container.BeginLifetimeScope())
            {
                var iProvider = scope.Resolve<IEnumerable<IHashInfoProvider>>();
                foreach (var provider in iProvider)
                {
                    // A provider is queried only if its Provider value is among the flags set in
                    // flag.
                    if (flag.HasFlag(provider.Provider))
                    {
                        JRepObject tcInfo;
                        
                        // Calls GetHashInfo again with no delay or limit for as long as the
                        // returned object has Retry set.
                        while ((tcInfo = provider.GetHashInfo(hash)).Retry)
                        {
                        }

                        if (!tcInfo.Retry)
                        {
                            result.Add(tcInfo);
                        }
                    }
                }
            }

            return result;
        }


        public static FileReputationInfoDTO GetFileReputation(string hash)
        {           
            // The configuration file is located from the calling assembly's path, and
            // IsDiagnostics defaults to false when absent.
            EPNetUtils.Helper.ConfigurationManagerHelper configuration = new EPNetUtils.Helper.ConfigurationManagerHelper(EPNetUtils.Helper.ConfigurationManagerHelper.GetConfigurationFile(EPNetUtils.Helper.AssemblyHelper.GetCallingAssemblyPath()));

            var result = Calculator.CalculateReputation(hash, GetHashInfos(hash, ReputationProviderType.TotalCloud), configuration.GetAppSetting("IsDiagnostics", false));
            return result;
        }

        public static string GetFileReputationRaw(string hash)
        {
            var result = new JRepObject();
                
            // Uses the default flag, so every registered provider is queried and merged in
            // resolution order.
            foreach (var info in GetHashInfos(hash))
            {
                JsonHelper.Merge(result, info);
            }

            return result.ToString(Formatting.None);
        }
    }
}
