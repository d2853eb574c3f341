using System;
using System.Runtime.InteropServices;

namespace NGAV.Connectors.ComIntefaces
{
    //NGAV Interface Host Connection Callback class invocated from NGAV.Connectors
    //insid C# implemention COM components
    [ComVisible(true), Guid("FB0D7649-CBE1-4209-B979-579014F84D6F"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEFRCallback
    {
        /// <summary>
        /// pidCreationTime identifies a process as a pid plus its creation time, not as a bare pid.
        /// </summary>
        void TriggerIncident(string pidCreationTime, string mode, string componentType, string path, string IncidentID, string protectionName, string description);
    }
}
