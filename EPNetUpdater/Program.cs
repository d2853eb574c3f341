/*
 * Entry point that drives the engine singleton through a fixed sequence. Logging is set up first
 * so later steps can log, then remote dependencies are resolved and the arguments go to Init.
 * Start runs only after Init succeeds. The process ends through Stop with SUCCESS or ERROR, chosen
 * by the engine's final status, and any exception is logged and also ends in Stop with ERROR.
 */
using System;
using System.Reflection;
using CommandLine.Text;
using EPNetUpdater.Config;
using EPNetUpdater.Engine;
using EPNetUpdater.Entities;
using EPNetUpdater.Helper;
using EPNetUpdater.Parser;
using EPNetUpdater.ServicesManager;
using EPNetUpdater.WAL;
using EPNetUtils.Helper.Log;
using ManagedFDT;

namespace EPNetUpdater
{
    public class Program
    {
        private static Type _source = typeof (Program);

        /// <summary>
        /// The name and version come from the running assembly; EngineSettings.GetUsage puts this
        /// heading at the top of the help text.
        /// </summary>
        internal static readonly HeadingInfo headingInfo = new HeadingInfo(
            Assembly.GetExecutingAssembly().GetName().Name,
            Assembly.GetExecutingAssembly().GetName().Version.ToString());



        private static void Main(string[] args)
        {
            try
            {
                Engine.Engine.Instance.InitLogging();
                Engine.Engine.Instance.ResolveRemoteDependencies();

                if (!Engine.Engine.Instance.Init(args))
                {
                    Engine.Engine.Instance.Stop(ErrorCode.ERROR);
                    return;
                }

                
                
                Engine.Engine.Instance.Start();

                if (Engine.Engine.Instance._status == EngineStatus.Succeeded)
                {
                    Engine.Engine.Instance.Stop(ErrorCode.SUCCESS);
                }
                else
                {
                    Engine.Engine.Instance.Stop(ErrorCode.ERROR);
                }
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "An exception occurred in Main {0}", ex.ToString());
                Engine.Engine.Instance.Stop(ErrorCode.ERROR);
            }
        }


    }
}
