/*
 * Serves the host's authentication string over a named pipe on several background threads. On
 * Windows each thread creates a message-mode instance that everyone can read and write, and waits
 * for a client. It then finds the executable of the client's process and writes the string only if
 * that file passes both signature checks. The signer's simple name must also equal the configured
 * name. A failed round discards the instance and creates a new one, while other platforms run a
 * simpler loop that writes the string to each connecting client.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Threading;

namespace WcfSecuredHelper
{
    class RawPipeProcessSelector
    {
        /// <summary>
        /// Compared by exact, case-sensitive string equality with the certificate's simple name; no
        /// other certificate field is checked.
        /// </summary>
        static readonly string WeldeVelCN = "Northwind Trusted Publisher Inc";

        string _authentication;
        string _pipeAddress;

        /// <summary>
        /// Returns false on failure, in which case getNamedPipeClientProcID yields 0.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GetNamedPipeClientProcessId(IntPtr Pipe, out uint ClientProcessId);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        static extern int WinVerifyTrust(IntPtr hwnd, [In] ref Guid pgActionID, [In] ref WINTRUST_DATA pWVTData);

        private static bool IsFileSignatureValid(string path)
        {
            // The struct is copied into unmanaged memory because WINTRUST_DATA refers to it by
            // pointer.
            var fileInfo = new WINTRUST_FILE_INFO { cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)), pcwszFilePath = path };
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            Marshal.StructureToPtr(fileInfo, pFile, false);
            try
            {
                // No UI, file-based subject, generic Authenticode verification.
                var data = new WINTRUST_DATA { cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)), dwUIChoice = 2, dwUnionChoice = 1, pFile = pFile };
                Guid action = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
                // Only a zero result counts as a valid signature; any error code, including the
                // one for an unsigned file, gives false.
                return WinVerifyTrust(IntPtr.Zero, ref action, ref data) == 0;
            }
            finally
            {
                // DestroyStructure frees the unmanaged copy of the path string that StructureToPtr
                // allocated, which FreeHGlobal alone would leave behind.
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFile);
            }
        }

        public RawPipeProcessSelector(string authentication, string pipeAddress)
        {
            _authentication = authentication;
            _pipeAddress = pipeAddress;
        }
        /// <summary>
        /// Every thread serves its own pipe instance under the same name, so up to numOfThreads
        /// clients can be answered at once.
        /// </summary>
        public void Start(int numOfThreads)
        {
            // Create the worker threads.
            for (var i = 0; i < numOfThreads; i++)
            {
                Thread worker = new Thread(new ParameterizedThreadStart(RawPipeThread));
                worker.Start(_pipeAddress);
            }
        }

        private void RawPipeThread(Object parm)
        {
            // As background threads, the workers do not keep the process alive after its
            // foreground threads end.
            Thread.CurrentThread.IsBackground = true;
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                UnixPipeThread((string)parm);
                return;
            }

            StreamWriter writer = null;
            try
            {
                // Create a security identifier for the Everyone account.
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

                // Translate the SID into a username.
                IdentityReference acc = sid.Translate(typeof(NTAccount));

                // Create the pipe security object.
                PipeSecurity ps = new PipeSecurity();

                // Allow for the Everyone account read/write access.
                ps.AddAccessRule(new PipeAccessRule(acc, PipeAccessRights.ReadWrite, AccessControlType.Allow));

                // Allow the account running this host full access, so it can create further pipe instances.
                using (WindowsIdentity current = WindowsIdentity.GetCurrent())
                {
                    ps.AddAccessRule(new PipeAccessRule(current.User, PipeAccessRights.FullControl, AccessControlType.Allow));
                }

                var pipeName = parm as String;
                // The instance cap of 254 is shared by all threads using this name.
                NamedPipeServerStream pipeServer =
                    new NamedPipeServerStream(pipeName, PipeDirection.InOut, 254, PipeTransmissionMode.Message,
                        PipeOptions.Asynchronous, int.MaxValue, int.MaxValue, ps, HandleInheritability.None);

                writer = new StreamWriter(pipeServer);
                while (true)
                {
                    try
                    {
                        pipeServer.WaitForConnection();

                        int pid = (int)getNamedPipeClientProcID(pipeServer);

                        // Reading MainModule of another process can throw, for example when access
                        // is denied, and any throw abandons the round like a failed check.
                        var path = Process.GetProcessById(pid).MainModule.FileName;

                        string subjectName = null;
                        try
                        {
                            // CreateFromSignedFile throws for an unsigned file; the empty catch
                            // then leaves subjectName null, so the comparison below rejects the
                            // client.
                            X509Certificate2 certFile = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
                            // Both must pass: WinVerifyTrust validates the file's Authenticode
                            // signature, and Verify builds and checks a chain for the signing
                            // certificate.
                            if (IsFileSignatureValid(path) && certFile.Verify())
                            {
                                subjectName = certFile.GetNameInfo(X509NameType.SimpleName, false);
                            }
                        }
                        catch { }
                        // Throwing skips the write and moves to the catch, which replaces this
                        // instance without sending anything to the client.
                        if (subjectName != WeldeVelCN)
                            throw new Exception("Unauthorized access detected.");

                        writer.AutoFlush = true;
                        writer.WriteLine(_authentication);
                        // Waits until the client has read the line, so disconnecting does not
                        // discard unread data.
                        pipeServer.WaitForPipeDrain();

                        if (pipeServer.IsConnected)
                        {
                            pipeServer.WaitForPipeDrain();
                            // Disconnecting frees this instance for the next WaitForConnection in
                            // the loop.
                            pipeServer.Disconnect();
                        }
                    }
                    catch (Exception)
                    {
                        // A new instance with the same settings replaces the one that failed.
                        // Disposing the old writer also closes the old pipe stream it wraps, and
                        // the new writer targets the new stream.
                        pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 254,
                            PipeTransmissionMode.Message, PipeOptions.Asynchronous, int.MaxValue, int.MaxValue,
                            ps, HandleInheritability.None);
                        if (writer != null)
                            writer.Dispose();
                        writer = new StreamWriter(pipeServer);
                    }
                }
            }
            catch(Exception)
            {
            }
            finally
            {
                if (writer != null)
                    writer.Dispose();
            }
        }

        /// <summary>
        /// Off Windows a pipe is a socket file that only this user's processes can open, which
        /// stands for the signer check; there is no message mode, ACL or drain.
        /// </summary>
        private void UnixPipeThread(string pipeName)
        {
            // Each pass creates a fresh instance, serves one client and disposes it. Closing the
            // stream after the write ends the data, so the client's ReadLine returns the line.
            while (true)
            {
                try
                {
                    using (var pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 254, PipeTransmissionMode.Byte, PipeOptions.None))
                    {
                        pipeServer.WaitForConnection();
                        using (var writer = new StreamWriter(pipeServer) { AutoFlush = true })
                            writer.WriteLine(_authentication);
                    }
                }
                catch (Exception)
                {
                    // The pause before retrying keeps a repeating failure from spinning this
                    // thread.
                    Thread.Sleep(100);
                }
            }
        }

        static uint getNamedPipeClientProcID(NamedPipeServerStream pipeServer)
        {
            uint processId;
            // DangerousGetHandle returns the raw handle without taking a reference, so the pipe
            // must stay open during the call.
            var safePipeHandle = pipeServer.SafePipeHandle.DangerousGetHandle();
            return
                GetNamedPipeClientProcessId(safePipeHandle, out processId)
                    ? processId
                    : 0; 
        }
    }
}
