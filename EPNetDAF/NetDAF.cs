/*
 * Bridges managed callers to a native DafStub library that is loaded at runtime. InitializeDAF
 * finds the library through a registry location, binds each export to a delegate, declares the
 * supported payload response types, calls the native Initialize and registers three callbacks;
 * only then does State become Initialized. The public calls forward strings and codes to the bound
 * exports and turn native return codes into bool or string results, logging failures instead of
 * throwing. Native callbacks build event args and raise the matching event on a separate
 * long-running task. FinalizeDAF calls the native Finalize and frees the library.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using EPNetUtils.Core;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using EPNetUtils.NativeCode;
using System.IO;
using System.Xml.Linq;
using System.Security;
using System.Reflection.Emit;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EPNetDAF
{
    public class NetDAF : IDAF
    {
        /// <summary>
        /// Native callback delegate for PolicyArrivalHandler function
        /// </summary>
        /// <param name="ID">Policy GUID</param>
        /// <param name="policyType">Type of the policy</param>
        /// <param name="policyPac">Policy Pac</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void PolicyArrivalDelegate(Guid ID, Int32 policyType, Int32 policyPac);

        /// <summary>
        /// Callback signature for native activation status changes: an int array plus a count,
        /// forwarded unchanged to subscribers.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ActivationStatusChangedNotificationCallbackDelegate(Int32[] intArr, Int32 pSize);

        /// <summary>
        /// Both BSTR arguments arrive as managed strings. LicenseArrivedChangedNotificationHandler
        /// is the method bound to this signature.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void PayloadResponseCallbackDelegate([MarshalAs(UnmanagedType.BStr)] String payloadType, [MarshalAs(UnmanagedType.BStr)] String payloadResponse);

        /// <summary>
        /// Relative path that ImportFunctions joins with Path.Combine to the Device Agent location
        /// read from the registry.
        /// </summary>
        private static readonly String DAF_STUB_LOCATION = @"bin\DafStub.dll";
        /// <summary>
        /// Module handle from LoadLibrary. Every LoadFunction lookup resolves against it, and
        /// FinalizeDAF frees it.
        /// </summary>
        private IntPtr _DafStublibrary;
        private static readonly ILog m_Log = CallbackLogManager.Instance;
        /// <summary>
        /// Passed as the source on every log call in this class.
        /// </summary>
        protected Type _source = typeof(NetDAF);

        #region Delegates

        /// <summary>
        /// Each delegate type below must match its native export exactly, because LoadFunction
        /// binds by name only and nothing compares the signatures.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 InitializeDelegate(Int32 bladeType);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 FinalizeDelegate();

        /// <summary>
        /// The native side fills policyContent by ref. GetPolicy treats a return of 0 as success.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 GetPolicyDelegate(Int32 policyType, Int32 policyPac, [MarshalAs(UnmanagedType.BStr)] ref String policyContent);

        #region status delegates

        /// <summary>
        /// The caller passes a buffer and its capacity in pSize by ref. GetActivationCode reads
        /// only the first element and ignores any size written back.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 GetActivationStatusDelegate(Int32[] intArr, ref Int32 pSize);

        #endregion

        #region licenses

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 GetLicensesInfoDelegate([MarshalAs(UnmanagedType.BStr)] ref String LicensesContent);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 GetLicensesInfoFromEpsServerDelegate([MarshalAs(UnmanagedType.BStr)] ref String LicensesContent);

        #endregion

        #region Notification handlers

        /// <summary>
        /// SizeParamIndex = 1 makes the marshaller take the array length from
        /// numOfPayloadResponseTypes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 SetSupportedPayloadResponseTypesDelegate([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.BStr, SizeParamIndex = 1)] String[] payloadTypesArr, Int32 numOfPayloadResponseTypes);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 RegisterPolicyArrivalNotificationCallbackDelegate([MarshalAs(UnmanagedType.FunctionPtr)] PolicyArrivalDelegate d);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 RegisterActivationStatusChangedNotificationCallbackDelegate([MarshalAs(UnmanagedType.FunctionPtr)] ActivationStatusChangedNotificationCallbackDelegate d);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 RegisterOnPayloadResponseNotificationCallbackDelegate([MarshalAs(UnmanagedType.FunctionPtr)] PayloadResponseCallbackDelegate d);

        #endregion

        #region CollectLog

        /// <summary>
        /// Expects a pointer to a NUL-terminated UTF-8 buffer plus its length without the
        /// terminator, as SendDataToLogServer builds it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 CollectLogDelegate(IntPtr data, UInt64 size);
        #endregion

        #region Incident

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 ReportIncidentDelegate([MarshalAs(UnmanagedType.BStr)] String IncidentID, Int32 IncidentType,
            [MarshalAs(UnmanagedType.BStr)] String MaliciousPath, [MarshalAs(UnmanagedType.BStr)] String Action,
            [MarshalAs(UnmanagedType.BStr)] String ProtectionName, Int64 TimeStamp, Int32 HitCount, [MarshalAs(UnmanagedType.BStr)] String IncindentXml);
        #endregion

        #region Blade Payload
        /// <summary>
        /// payloadResponse is filled by ref, but SendBladePayload does not return it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 SendBladePayloadDelegate([MarshalAs(UnmanagedType.BStr)] String payloadType, [MarshalAs(UnmanagedType.BStr)] String payloadData, [MarshalAs(UnmanagedType.BStr)] ref String payloadResponse);
        #endregion

        #endregion Delegates

        /// <summary>
        /// Bound by ImportFunctions and null until it has run.
        /// </summary>
        private InitializeDelegate _initizlizeDelegate;
        private FinalizeDelegate _finalizeDelegate;
        private GetPolicyDelegate _getPolicyDelegate;
        private GetActivationStatusDelegate _getActivationStatusDelegate;
        private GetLicensesInfoDelegate _getLicensesInfoDelegate;
        private GetLicensesInfoFromEpsServerDelegate _getLicensesInfoFromEpsServerDelegate;
        private SetSupportedPayloadResponseTypesDelegate _setSupportedPayloadResponseTypesDelegate;
        private CollectLogDelegate _collectLogDelegate;
        private SendBladePayloadDelegate _sendBladePayloadDelegate;
        private RegisterPolicyArrivalNotificationCallbackDelegate _registerPolicyArrivalNotificationCallbackDelegate;
        private RegisterActivationStatusChangedNotificationCallbackDelegate _registerActivationStatusChangedNotificationCallbackDelegate;
        private RegisterOnPayloadResponseNotificationCallbackDelegate _registerOnPayloadResponseNotificationCallbackDelegate;
        private ReportIncidentDelegate _reportIncidentDelegate;

        /// <summary>
        /// Declared to native code by SetSupportedPayloadResponseTypes, and also the only payload
        /// type ParsePayload knows how to read.
        /// </summary>
        private const string _payloadTypeLicense = "UsmLicenseInfoSsm";

        /// <summary>
        /// GetPolicy falls back to First() of this set when the current activation code is not in
        /// it. First() throws on an empty set, and HashSet order decides which element it returns.
        /// </summary>
        private HashSet<ePAC> _supportedActivationStatuses;

       
        /// <summary>
        /// These fields keep the managed delegates handed to native registration reachable for as
        /// long as this object lives. A delegate passed only as a temporary could be garbage
        /// collected while native code still calls it.
        /// </summary>
        private PolicyArrivalDelegate PolicyPointer;
        private ActivationStatusChangedNotificationCallbackDelegate ActivationPointer;
        private PayloadResponseCallbackDelegate PayloadPointer;


        #region Ctor

        /// <summary>
        /// Only creates the callback delegate instances; no native code runs until InitializeDAF.
        /// </summary>
        public NetDAF()
        {
            State = DAFState.UnInitialized;

            PolicyPointer = PolicyArrivalHandler;
            ActivationPointer = ActivationStatusChangedNotificationHandler;
            PayloadPointer = LicenseArrivedChangedNotificationHandler;
        }

        #endregion Ctor

        #region Public API

        /// <summary>
        /// Initializes DAF API. Should be called before any other functions in the API.
        /// </summary>
        /// <param name="bladeType">receive blades from Security management according to blade type</param>
        /// <param name="supportedActivationStatuses">Activation statuses, for which DAF will send Premium or
        /// Trial policy types. For other activation types DAF well send Regular policy.</param>
        public bool InitializeDAF(eBladeType bladeType, HashSet<ePAC> supportedActivationStatuses)
        {
            // A repeated call returns true without reloading or re-registering anything.
            if (State == DAFState.Initialized)
            {
                return true;
            }
            _supportedActivationStatuses = supportedActivationStatuses;

            // On false, State is left as it was, so a later call retries the whole sequence.
            if (ImportFunctions())
            {
                eDafStubRetCode daf_return_code;

                // Must run before the native Initialize. SetSupportedPayloadResponseTypes refuses
                // to act once State is Initialized, and its result does not stop initialization.
                SetSupportedPayloadResponseTypes();

                Int32 ReturnCode = _initizlizeDelegate((Int32)bladeType);
                // If the raw code does not parse as an eDafStubRetCode, the method falls through
                // to return false without logging.
                if (EnumHelper.TryParse<eDafStubRetCode>(ReturnCode, out daf_return_code))
                {
                    if (daf_return_code == eDafStubRetCode.e_DafStub_ERROR_DAF_ADAPTOR_SUCCESS)
                    {
                        // WorkingBlade is set only on a successful native Initialize.
                        WorkingBlade = bladeType;

                        // Callbacks are registered only after native Initialize succeeds, and
                        // their return codes are ignored.
                        _registerPolicyArrivalNotificationCallbackDelegate(PolicyPointer);
                        _registerActivationStatusChangedNotificationCallbackDelegate(ActivationPointer);
                        _registerOnPayloadResponseNotificationCallbackDelegate(PayloadPointer);


                        // State becomes Initialized only after all three registrations have been
                        // made.
                        State = DAFState.Initialized;
                        m_Log.DebugFormat(_source, "DafStub is initialized successfully, Blade:{0}", WorkingBlade.GetEnumDescription());
                        return true;
                    }
                    State = DAFState.UnInitialized;
                    m_Log.ErrorFormat(_source, "DafStub failed to initialize. Error: {0}", daf_return_code.GetEnumDescription());
                }
            }
            return false;
        }

        /// <summary>
        /// Acts only from the Initialized state. Once State is Finalized, InitializeDAF no longer
        /// short-circuits and runs the full load-and-register sequence again.
        /// </summary>
        public void FinalizeDAF()
        {
            if (State == DAFState.Initialized)
            {
                m_Log.Debug(_source, "Calling DafStub.FinalizeDAF()");
                Int32 ReturnCode = _finalizeDelegate();           
                // The raw code is cast to eDafStubRetCode only for the log message; nothing else
                // depends on it.
                m_Log.DebugFormat(_source, "Finalize return code {0}", ((eDafStubRetCode)ReturnCode).GetEnumDescription());
                State = DAFState.Finalized;
                // Frees the module loaded in ImportFunctions, after the native Finalize has
                // returned.
                Kernel32.FreeLibrary(_DafStublibrary);
            }
            else
            {
                m_Log.Error(_source, "DAF is not initialized");
            }
        }

        /// <summary>
        /// Returns an empty string when not initialized or when the activation code is
        /// ePAC_Invalid. Otherwise it returns whatever the native call left in policyContent, even
        /// when the return code signals failure.
        /// </summary>
        public String GetPolicy(ePolicyType policyType)
        {
            String policyContent = String.Empty;
            if (State == DAFState.Initialized)
            {
                m_Log.Debug(_source, "DAF initialized trying to get policy");
                ePAC activationCode;
                activationCode = GetActivationCode();
                m_Log.DebugFormat(_source, "DAF activation code:{0}", activationCode);
                if (activationCode == ePAC.ePAC_Invalid)
                {
                    return String.Empty;
                }
                
                Int32 retValue;

                // Example: if the current code is X and the set holds only Y and Z, the request is
                // made with whichever of Y and Z First() yields.
                if(_supportedActivationStatuses.Contains(activationCode))
                    retValue = _getPolicyDelegate((Int32)policyType, (Int32)activationCode, ref policyContent);
                else
                    retValue = _getPolicyDelegate((Int32)policyType, (Int32)_supportedActivationStatuses.First(), ref policyContent);


                // Compared as a raw int, so only a return of 0 counts as success here.
                if (retValue == 0)
                    m_Log.DebugFormat(_source, "Policy: {0} received successfully", policyType.GetEnumDescription());
                else
                    m_Log.ErrorFormat(_source, "Policy: {0} failure: {1}", policyType.GetEnumDescription(), ((eDafStubRetCode)retValue).GetEnumDescription());
            }
            else
            {
                m_Log.Error(_source, "DAF is not initialize get policy canceled");
            }
            return (policyContent);
        }
        public Boolean ReportIncident(String IncidentID, ForensicsincidentType IncidentType, String MaliciousPath,
            String Action, String ProtectionName, Int64 TimeStamp, Int32 HitCount, String IncindentXml)
        {
            // The guard admits both the Initialized and the Finalized states.
            if (State != DAFState.UnInitialized)
            {
                try
                {
                    // IncidentType is passed as its int value, for example ThreatEmulation as 11.
                    eDafStubRetCode retValue = (eDafStubRetCode)_reportIncidentDelegate(IncidentID, (Int32)IncidentType,
                 MaliciousPath, Action, ProtectionName, TimeStamp, HitCount, IncindentXml);
                    if (retValue == eDafStubRetCode.e_DafStub_ERROR_DAF_ADAPTOR_SUCCESS)
                    {
                        return (true);
                    }
                    m_Log.ErrorFormat(_source, "ReportIncident failed return code: {0}", retValue);
                    return (false);
                }
                catch (Exception e)
                {
                    // Any exception, including one from marshalling, is logged and turned into
                    // false.
                    m_Log.Error(_source, "ReportIncident failed ", e);
                    return (false);
                }
            }
            return false;
        }

        /// <summary>
        /// Builds one record with CPLogBuilder: 21 header fields, each followed by the separator,
        /// then the user data joined by the separator. It passes the record to native CollectLog as
        /// a NUL-terminated UTF-8 buffer in unmanaged memory.
        /// </summary>
        public Boolean SendDataToLogServer(Int32 eventId, String eventTypeString, LogConvertorSeverity severity, String productName, String productDescription, IEnumerable<String> userSpecificData)
        {
            if (State != DAFState.UnInitialized)
            {
                IntPtr pData = IntPtr.Zero;
                try
                {
                    eDafStubRetCode retValue;

                    StringBuilder sb = new StringBuilder();

                    sb.AddHeader(eventId.ToString(), eventTypeString, severity, productName, productDescription);

                    sb.AddBody(userSpecificData);

                    String str = sb.ToSafeString();

                    // The full record is written to the log at Info level.
                    m_Log.InfoFormat(_source, "collect log data: {0}", str);

                    Byte[] bytes = Encoding.UTF8.GetBytes(str);
                    // One extra byte holds the terminator. Example: a 100-byte UTF-8 string gets
                    // 101 bytes, bytes 0 to 99 are copied, 0x00 goes at offset 100, and the size
                    // passed is 100.
                    pData = Marshal.AllocHGlobal(bytes.Length + 1);

                    Marshal.Copy(bytes, 0, pData, bytes.Length);
                    Marshal.WriteByte(pData, bytes.Length, 0x00);

                    retValue = (eDafStubRetCode)_collectLogDelegate(pData, Convert.ToUInt64(bytes.Length));
                    if (retValue == eDafStubRetCode.e_DafStub_ERROR_DAF_ADAPTOR_SUCCESS)
                    {
                        m_Log.DebugFormat(_source, "collect log success {0}", retValue);
                    }
                    else
                    {
                        m_Log.ErrorFormat(_source, "Collect Log failed return code: {0}", retValue);
                    }
                    return retValue == eDafStubRetCode.e_DafStub_ERROR_DAF_ADAPTOR_SUCCESS;
                }
                catch (Exception e)
                {
                    m_Log.Error(_source, "Collect Log failed ", e);
                    return (false);
                }
                finally
                {
                    // Frees the buffer on success, failure and exception alike. The zero check
                    // covers an exception thrown before the allocation.
                    if (pData != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(pData);
                        pData = IntPtr.Zero;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The type is sent as its attribute string, for example IncidentReport as
        /// "INCIDENT_REPORT". Only success or failure is reported back.
        /// </summary>
        public Boolean SendBladePayload(PayloadType payloadType, String payloadData)
        {
            if (State != DAFState.UnInitialized)
            {
                try
                {
                    String payloadResponse = string.Empty;
                    m_Log.DebugFormat(_source, "sending payload data: {0} type {1}", payloadData, payloadType.GetEnumStringAttribute());
                    eDafStubRetCode retValue = (eDafStubRetCode)_sendBladePayloadDelegate(payloadType.GetEnumStringAttribute(),
                 payloadData, ref payloadResponse);

                    if (retValue == eDafStubRetCode.e_DafStub_ERROR_DAF_ADAPTOR_SUCCESS)
                    {
                        return (true);
                    }
                    m_Log.ErrorFormat(_source, "SendBladePayload failed return code: {0} description: {1}", retValue, retValue.GetEnumDescription());
                    return (false);
                }
                catch (Exception e)
                {
                    m_Log.Error(_source, "SendBladePayload failed ", e);
                    return (false);
                }
            }
            return false;
        }

        /// <summary>
        /// On success with a non-blank response, ParsePayload reduces the license XML to one
        /// attribute value. A blank response is returned as received. On a failure code, whatever
        /// the call left in response is returned. On an exception, the result is an empty string.
        /// </summary>
        public String GetLicenses()
        {
            if (State != DAFState.UnInitialized)
            {
                String response = String.Empty;
                try
                {
                    eDafStubRetCode retValue = (eDafStubRetCode)_getLicensesInfoDelegate(ref response);
                    if (retValue == eDafStubRetCode.e_DafStub_ERROR_DAF_ADAPTOR_SUCCESS)
                    {
                        if (response.IsNullOrWhiteSpace())
                        {
                            m_Log.DebugFormat(_source, "GetLicenses: received empty string");
                        }
                        else
                        {                            
                            m_Log.DebugFormat(_source, "GetLicenses: received successfully");

                            response = ParsePayload(_payloadTypeLicense, response);
                        }
                    }
                    else
                    {
                        m_Log.ErrorFormat(_source, "GetLicenses failure: {0}", retValue.GetEnumDescription());
                    }
                }
                catch (Exception e)
                {
                    response = String.Empty;
                    m_Log.Error(_source, "GetLicense failed ", e);
                }

                return (response);
            }
            return String.Empty;
        }

        /// <summary>
        /// Same flow as GetLicenses, but through the GetLicensesInfoFromEpsServer export.
        /// </summary>
        public String GetLicensesFromEpsServer()
        {
            if (State != DAFState.UnInitialized)
            {
                String response = String.Empty;
                try
                {
                    eDafStubRetCode retValue = (eDafStubRetCode)_getLicensesInfoFromEpsServerDelegate(ref response);
                    if (retValue == eDafStubRetCode.e_DafStub_ERROR_DAF_ADAPTOR_SUCCESS)
                    {
                        if (response.IsNullOrWhiteSpace())
                        {
                            m_Log.DebugFormat(_source, "GetLicenseFromEpsServer: received empty string");
                        }
                        else
                        {
                            m_Log.DebugFormat(_source, "GetLicenseFromEpsServer: received successfully");

                            response = ParsePayload(_payloadTypeLicense, response);
                        }
                    }
                    else
                    {
                        m_Log.ErrorFormat(_source, "GetLicenseFromEpsServer failure: {0}", retValue.GetEnumDescription());
                    }
                }
                catch (Exception e)
                {
                    response = String.Empty;
                    m_Log.Error(_source, "GetLicenseFromEpsServer failed ", e);
                }

                return (response);
            }
            return String.Empty;
        }

        public void SendStatus(String StatusXML)
        {
        }

        /// <summary>
        /// Written only inside this class: by the constructor, InitializeDAF and FinalizeDAF.
        /// </summary>
        public DAFState State { get; private set; }

        /// <summary>
        /// Set by InitializeDAF on success. The setter is public, so callers can overwrite it.
        /// </summary>
        public eBladeType WorkingBlade { get; set; }

        /// <summary>
        /// These events are raised from the native callbacks through CallHandlerInADifferentThread,
        /// so handlers run on a task thread, not on the native caller's thread.
        /// </summary>
        public event EventHandler<PolicyReceivedEventArgs> PolicyReceived;
        public event EventHandler<ActivationStatusNotificationEventArgs> ActivationStatusChanged;
        public event EventHandler<PayloadArrivedEventArgs> PayloadArrived;




        public event EventHandler<XMLEventArgs> CommandRecieved;
        #endregion Public API

        #region Internal

        /// <summary>
        /// Reads the Location value from the registry and loads bin\DafStub.dll under it, then
        /// binds each export by name. A missing export makes LoadFunction throw; that exception is
        /// caught here and returns false, leaving the handle loaded and the earlier delegates set.
        /// </summary>
        internal Boolean ImportFunctions()
        {
            try
            {
                m_Log.Debug(_source, "Trying to load DafStab dll from registry");

                String deviceAgentLocation = String.Empty;
                deviceAgentLocation = (string)RegistryHelper.GetValueByPath(RegistryHelper.OpenKey_Software_x86(false), @"WeldeVel\Endpoint Security\Device Agent", "Location");

                if (deviceAgentLocation.IsNullOrWhiteSpace())
                {
                    m_Log.Error(_source, "No Location directory inside Device Agent in the registry");
                    return false;
                }
                
                string dafStubPath = Path.Combine(deviceAgentLocation, DAF_STUB_LOCATION);

                _DafStublibrary = Kernel32.LoadLibrary(dafStubPath);

                // The Win32 error code of the failed load is wrapped in an exception only so it
                // can be logged.
                if (_DafStublibrary == IntPtr.Zero)
                {
                    var e = new Win32Exception(Marshal.GetLastWin32Error());
                    m_Log.Error(_source, "LoadLibrary failed", e);
                    return (false);
                }

                m_Log.DebugFormat(_source, "Dll found :{0} pointer:{1}", dafStubPath, _DafStublibrary);

                // These names must match the native exports exactly. Note that the policy
                // registration export is named RegisterNewPolicyArrivalNotificationCallback.
                _initizlizeDelegate = (InitializeDelegate)LoadFunction<InitializeDelegate>("Initialize");
                _finalizeDelegate = (FinalizeDelegate)LoadFunction<FinalizeDelegate>("Finalize");
                _getPolicyDelegate = (GetPolicyDelegate)LoadFunction<GetPolicyDelegate>("GetPolicy");

                _getActivationStatusDelegate = (GetActivationStatusDelegate)LoadFunction<GetActivationStatusDelegate>("GetActivationStatus");

                _getLicensesInfoDelegate = (GetLicensesInfoDelegate)LoadFunction<GetLicensesInfoDelegate>("GetLicensesInfo");

                _getLicensesInfoFromEpsServerDelegate = (GetLicensesInfoFromEpsServerDelegate)LoadFunction<GetLicensesInfoFromEpsServerDelegate>("GetLicensesInfoFromEpsServer");


                _setSupportedPayloadResponseTypesDelegate = (SetSupportedPayloadResponseTypesDelegate)LoadFunction<SetSupportedPayloadResponseTypesDelegate>("SetSupportedPayloadResponseTypes");

                _collectLogDelegate = (CollectLogDelegate)LoadFunction<CollectLogDelegate>("CollectLog");
                _sendBladePayloadDelegate = (SendBladePayloadDelegate)LoadFunction<SendBladePayloadDelegate>("SendBladePayload");

                _registerPolicyArrivalNotificationCallbackDelegate = (RegisterPolicyArrivalNotificationCallbackDelegate)LoadFunction<RegisterPolicyArrivalNotificationCallbackDelegate>("RegisterNewPolicyArrivalNotificationCallback");

                _registerActivationStatusChangedNotificationCallbackDelegate = (RegisterActivationStatusChangedNotificationCallbackDelegate)LoadFunction<RegisterActivationStatusChangedNotificationCallbackDelegate>
                                                                                ("RegisterActivationStatusChangedNotificationCallback");

                _registerOnPayloadResponseNotificationCallbackDelegate = (RegisterOnPayloadResponseNotificationCallbackDelegate)LoadFunction<RegisterOnPayloadResponseNotificationCallbackDelegate>
                                                                                ("RegisterOnPayloadResponseNotificationCallback");

                _reportIncidentDelegate = (ReportIncidentDelegate)LoadFunction<ReportIncidentDelegate>("ReportIncident");




                return (true);
            }
            catch (Exception e)
            {
                m_Log.Error(_source, "DafStub.dll couldn't be loaded", e);
                return (false);
            }
        }
        /// <summary>
        /// Looks up functionName with GetProcAddress and throws if it is absent. It then wraps the
        /// address in a delegate of type T, rethrowing a MarshalDirectiveException with the
        /// function name added. The result is typed as Delegate, so callers cast it to T.
        /// </summary>
        internal Delegate LoadFunction<T>(string functionName)
        {
            IntPtr functionPtr = Kernel32.GetProcAddress(_DafStublibrary, functionName);
            if (functionPtr == IntPtr.Zero)
            {
                throw (new Exception("Could not find function : " + functionName));
            }

            Delegate d;
            try
            {
                d = Marshal.GetDelegateForFunctionPointer(functionPtr, typeof(T));
                m_Log.DebugFormat(_source, "Function found :{0} pointer:{1}", functionName, functionPtr);
            }
            catch (MarshalDirectiveException e)
            {
                throw (new Exception("Could not marshel function : " + functionName + e.ToString()));
            }
            return (d);
        }


        /// <summary>
        /// Passes a 3-slot buffer with its capacity by ref and casts the first slot to ePAC. Any
        /// other return code, or a State other than Initialized, yields ePAC_Invalid.
        /// </summary>
        internal ePAC GetActivationCode()
        {
            const Int32 arrSize = 3;
            var activationStatuses = new Int32[arrSize];
            var tmpSize = arrSize;

            var retValue = -2;
            if (State == DAFState.Initialized)
            {
                retValue = _getActivationStatusDelegate(activationStatuses, ref tmpSize);

                if (retValue == 0)
                {
                    return (ePAC)activationStatuses[0];
                }
            }
            return (ePAC.ePAC_Invalid);
        }

        /// <summary>
        /// Tells native code that one payload response type, the license type, is supported; the
        /// array length of 1 is passed as the count. The call is made only before State becomes
        /// Initialized, and its result is only logged.
        /// </summary>
        private void SetSupportedPayloadResponseTypes()
        {
            var payloadTypes = new[] { _payloadTypeLicense };
            if (State != DAFState.Initialized)
            {
                var RetValue = _setSupportedPayloadResponseTypesDelegate(payloadTypes, payloadTypes.Length);
                if (RetValue == 0)
                {
                    m_Log.DebugFormat(_source, "SetSupportedPayloadResponseTypes success");
                }
                else
                {
                    m_Log.DebugFormat(_source, "SetSupportedPayloadResponseTypes failure: {0}", ((eDafStubRetCode)RetValue).GetEnumDescription());
                }
            }
            else
            {
                m_Log.Error(_source, "GetActivationCode failure: DAF Communication is initialized, this function should becalled before initialization");
            }
        }


        /// <summary>
        /// Only the license type is parsed; any other type returns an empty string. The method
        /// picks the single bladeMask element whose value attribute equals the TE mask in decimal
        /// ("131072") and returns its ckinfo attribute. Example: value="131072" ckinfo="abc" yields
        /// "abc". No match, several matches, a bladeMask without a value attribute, or bad XML is
        /// logged and yields an empty string.
        /// </summary>
        private String ParsePayload(String payloadType, String payloadResponse)
        {
            String retVal = String.Empty;
            // The whole payload is written to the log at Info level.
            m_Log.InfoFormat(_source, "ParsePayload [{0}]: {1}", payloadType, payloadResponse);

            try
            {
                if (payloadType == _payloadTypeLicense)
                {
                   retVal = XDocument.Parse(payloadResponse).Descendants("bladeMask")
                        .Single(x => x.Attribute("value").Value == ((int)BladeMask.TE).ToString()).Attribute("ckinfo").Value;                   
                }
            }
            catch (Exception e)
            {
                m_Log.Error(_source, "ParsePayload failed", e);
            }

            return (retVal);
        }
        #endregion Internal

        #region notifications


        /// <summary>
        /// A null handler means there are no subscribers, so nothing is queued. The native callback
        /// returns without waiting for the handlers. An exception thrown by a handler stays in its
        /// task and does not reach this caller.
        /// </summary>
        private void CallHandlerInADifferentThread<T>(T args, EventHandler<T> handler) where T : EventArgs
        {
            if (handler != null)
            {
                Task.Factory.StartNew(() => handler(this, args), TaskCreationOptions.LongRunning);
            }
        }


        /// <summary>
        /// Policy notification arrival function
        /// </summary>
        /// <param name="ID">Policy GUID</param>
        /// <param name="policyType">Policy type received</param>
        /// <param name="policyPac">Policy Pac</param>
        internal void PolicyArrivalHandler(Guid ID, Int32 policyType, Int32 policyPac)
        {
            m_Log.DebugFormat(_source, "PolicyArrivalHandler called");

            PolicyReceivedEventArgs args = new PolicyReceivedEventArgs();
            args.PolicyActivationCode = (ePAC) policyPac;
            args.PolicyType = (ePolicyType)policyType;
            args.PolicyGuid = ID;
            // The policy is fetched synchronously inside the native callback, by calling back into
            // native GetActivationStatus and GetPolicy. GetPolicy picks its own activation code,
            // so policyPac is only stored in args and not used for the request.
            args.PolicyXml = this.GetPolicy(args.PolicyType);
            // Copying the event to a local means the value that was logged is the same one handed
            // to CallHandlerInADifferentThread.
            EventHandler<PolicyReceivedEventArgs> policyReceived = this.PolicyReceived;

            m_Log.DebugFormat(_source, "PolicyArrivalHandler - {0}, handler is {1}", args.PolicyXml, policyReceived == null ? "null" : policyReceived.ToString());

            CallHandlerInADifferentThread(args, policyReceived);
        }

        internal void ActivationStatusChangedNotificationHandler(Int32[] intArr, Int32 pSize)
        {
            ActivationStatusNotificationEventArgs args = new ActivationStatusNotificationEventArgs();
            // The array and size are passed to subscribers unchanged, with no validation.
            args.intArr = intArr;
            args.pSize = pSize;
            EventHandler<ActivationStatusNotificationEventArgs> activeStatusChanged = this.ActivationStatusChanged;

            CallHandlerInADifferentThread(args, activeStatusChanged);
        }

        internal void LicenseArrivedChangedNotificationHandler(String payloadType, String payloadResponse)
        {
            PayloadArrivedEventArgs args = new PayloadArrivedEventArgs();
            args.PayloadType = payloadType;
            // For any payload type other than the license type, PayloadResponse becomes an empty
            // string, because ParsePayload only reads license payloads.
            args.PayloadResponse = ParsePayload(payloadType, payloadResponse);
            EventHandler<PayloadArrivedEventArgs> payloadArrived = this.PayloadArrived;

            CallHandlerInADifferentThread(args, payloadArrived);
        }
        #endregion notifications


    }
}
