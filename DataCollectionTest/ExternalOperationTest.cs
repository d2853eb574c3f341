/*
 * Drives the collector through its COM interface, as an outside host would, using one
 * DataCollectionEntryPoint per test-class instance. The only test method calls Start every ten
 * minutes in an endless loop, so it never finishes by itself. PushPolicy and Stop are helpers that
 * it does not call.
 */
using DataCollection.ComInterface;
using DataCollection.Engine;
using DataCollection.Settings;
using EPNetUtils.Helper.Log;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Threading;

namespace DataCollectionTest
{
    [TestClass]
    public class ExternalOperationTest
    {
        IDataCollectionEntryPoint iDataCollectionEntryPoint = new DataCollectionEntryPoint();

        [TestMethod]
        public void StartAndStopAppTest()
        {
            while (true)
            {
                Start();
                Thread.Sleep(TimeSpan.FromMinutes(10));
            }
        }

        private void Start()
        {
            iDataCollectionEntryPoint.Start();
        }

        private void PushPolicy()
        {
            Policy.Instance.IsDebug = true;
            iDataCollectionEntryPoint.PushPolicy("");
        }


        private void Stop()
        {
            iDataCollectionEntryPoint.Stop();
        }
    }
}
