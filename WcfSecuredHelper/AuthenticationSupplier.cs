/*
 * Fetches a shared authentication string from a local named pipe and caches it until Reset clears
 * it. The pipe is named by the endpoint name passed in. The first read of AuthenticationString
 * after construction or Reset connects once. If that attempt fails, the cache stays null and the
 * next read tries again.
 */
using System;
using System.IO;
using System.IO.Pipes;

namespace WcfSecuredHelper
{
    public class AuthenticationSupplier
    {
        private readonly string _endpointAddress;
        /// <summary>
        /// Null means not yet fetched or cleared by Reset. A read can also store null when the
        /// server closes the pipe before sending a line, and then every read of the property
        /// reconnects.
        /// </summary>
        private string _AuthenticationString;

        public AuthenticationSupplier(string endpointAddress)
        {
            _endpointAddress = endpointAddress;
        }

        public string AuthenticationString
        {
            get
            {
                if (_AuthenticationString == null)
                {
                    RetrieveAuthenticationString();
                }
                return _AuthenticationString;
            }
        }

        public void Reset()
        {
            _AuthenticationString = null;
        }

        private void RetrieveAuthenticationString()
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(
                        ".",
                        _endpointAddress,
                        PipeDirection.InOut,
                        PipeOptions.None
                        ))
                {

                    // A zero timeout makes the connect a single immediate attempt. If no server
                    // instance is free it throws TimeoutException, which is swallowed and leaves
                    // the cache null.
                    client.Connect(0);

                    var authenticationString = String.Empty;
                    using (StreamReader reader = new StreamReader(client))
                    {
                        // Waiting for the pipe to drain is only supported on Windows, so other
                        // platforms go straight to reading.
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                            client.WaitForPipeDrain();
                        // The server writes one line; that line, without its terminator, becomes
                        // the token, and ReadLine gives null if the stream ends first.
                        authenticationString = reader.ReadLine();
                    }
                    _AuthenticationString = authenticationString;
                    
                }
            }
            catch(TimeoutException)
            {

            }catch(Exception)
            {
                // getting token failed
            }
        }
    }
}
