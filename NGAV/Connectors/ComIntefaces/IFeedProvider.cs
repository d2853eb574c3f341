/*
 * Declares a COM interface based on IUnknown, with four methods that each push one activity
 * record: process, file, network or registry. Every method starts with the same three values: pid,
 * process creation time and operation time. Every method returns void, so the sender gets no
 * result back for a record. Because the interface is IUnknown-based, callers reach the methods by
 * their slot order. The methods must therefore stay in this order, and each keeps its parameter
 * order and types.
 */
using System;
using System.Runtime.InteropServices;

namespace NGAV.Connectors.ComIntefaces
{
    //NGAV Interface Feed Provider from NGAV.Connectors to Standard Agnet
    //insids CPP implementtion COM components
    [ComVisible(true), Guid("5A7A6A6C-2A33-4B62-92C9-4C662C8E8956"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFeedProvider
    {
        /// <summary>
        /// The parent is named by pPid plus pCreationTime, so one record links a process to its
        /// parent. The test factories build RecordPs from these same ten values in this order.
        /// </summary>
        void EfrPsRecord(int pid,
                                long creationTime,
                                long opTime,
                                string path,
                                string args,
                                string md5,
                                string signer,
                                int pPid,
                                long pCreationTime,
                                int operation);

        void EfrFileRecord(int pid,
                                  long creationTime,
                                  long opTime,
                                  long opMask,
                                  string Path,
                                  string newPath);

        void EfrNetRecord(int pid,
                                 long creationTime,
                                 long opTime,
                                 int action,
                                 string url,
                                 uint responseStatusCode,
                                 string referer,
                                 string srcIP,
                                 uint srcPort,
                                 string destIP,
                                 uint destPort);

        void EfrRegRecord(int pid,
                                 long creationTime,
                                 long opTime,
                                 long opMask,
                                 string key,
                                 string value,
                                 string oldData,
                                 string newData);
    }
}
