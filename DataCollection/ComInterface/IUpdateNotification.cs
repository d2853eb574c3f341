/*
 * COM-visible IUnknown interface that lets a host ask the collector to reload a named
 * configuration file.
 */
using System.Runtime.InteropServices;

namespace DataCollection.ComInterface
{
    [Guid("51E2CFC3-168E-48A3-BD0F-FFF147C0A5BF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface IUpdateNotification
    {
        void ReloadConfig(string fileName);
    }
}
