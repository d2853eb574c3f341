/*
 * A COM-visible object that lets a native host control the engine. Init stores the host's
 * forensics callback for reporting, and Start and Stop forward to the engine singleton.
 */
using System;
using System.Runtime.InteropServices;
using NGAV.Core.Reporting;

namespace NGAV.Connectors.ComIntefaces
{
    [ComVisible(true)]
    [Guid("528A27B2-DEED-42F9-99C5-EA8DF0974B44")]
    [ClassInterface(ClassInterfaceType.None)]
    public class EntryPoint : IEntryPoint
    {
        #region Interface
        public void Start()
        {
            Core.Engine.Instance.Start();
        }


        public void Stop()
        {
            Core.Engine.Instance.Stop();
        }


        public void Init(IEFRCallback efrCallback)
        {
            // The assignment is static, so the callback is shared across the whole process and a
            // later Init call replaces it.
            ReporteringForensics.EFRCallback = efrCallback;
        }


        #endregion
    }
}
