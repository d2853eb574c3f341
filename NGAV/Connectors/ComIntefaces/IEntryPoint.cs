using System;
using System.Runtime.InteropServices;

namespace NGAV.Connectors.ComIntefaces
{
    //NGAV Interface Host Connection API class
    //This is registered class to COM by NGAV witch invoked insid C# implemention COM components
    //e.g CSApp
    [ComVisible(true), Guid("CE83E129-0A98-472C-A843-02DD4220ADF6"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEntryPoint
    {
        void Start();
        void Stop();
        /// <summary>
        /// Init receives the callback that incidents are raised through. The order of Start and
        /// Stop relative to Init is not enforced here.
        /// </summary>
        void Init(IEFRCallback efrCallback);
    }
}
