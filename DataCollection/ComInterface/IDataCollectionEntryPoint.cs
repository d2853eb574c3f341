/*
 * COM-visible, IUnknown-based contract through which a native host starts and stops the collector
 * and hands it a policy string or a command line.
 */
using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace DataCollection.ComInterface
{
    [Guid("2A49E937-80B3-465F-8C94-434627653D25")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface IDataCollectionEntryPoint
    {
        void Start();

        void Stop();

        void PushPolicy(string policy);

        void PushCliCommand(string command);

    }
}
