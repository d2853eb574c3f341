/*
 * Builds telemetry requests from caller-supplied data plus machine and user details read from the
 * registry, environment variables, hardware queries and network interfaces. BuildTelemetryRequest
 * starts from a shared template of per-machine fields that is built on first use. It then fills in
 * the client key, a timestamp, a hardware-derived machine id and the caller's numeric, string and
 * metadata fields. The client key, the template, the hardware id and part of the disclosure
 * decision are computed once and kept in static fields for the life of the process. Machine and
 * user names are sent in clear only when disclosure is enabled, otherwise as MD5 hashes.
 */
using System;
using System.Linq;
using System.Text;
using EPNetUtils.Core;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using System.Net.NetworkInformation;

namespace Telemetry.Core
{
    class EPTelemetryHelper
    {
        /// <summary>
        /// Null until the first disclosure check that gets past the domain comparison; from then on
        /// it holds the combined environment-variable and registry decision.
        /// </summary>
        private static bool? _shouldDisclosePrivateInformation = null;

        private static readonly string logonUserNameNotFoundStr = "__user_not_found";

        private static readonly string weldeVelDomainName = "ad.corp.example";

        //list of banned mac addresses according to https://standards.ieee.org/faqs/regauth.html
        private static readonly string[] bannedMacs = new string[]{    
                                                                     "00059A3C78", "000569", "000C29", "005056", "444553544200", "000044455354", "0000C5", "000000000001",
                                                                     "00FFFF000000", "0060A1000000", "0020E073BF", "08002B", "00C045", "020000000100", "444553547777", "545543445200"
                                                                  };
        

        internal static readonly ILog _logger = CallbackLogManager.Instance;

        internal static readonly Type _source = typeof(EPTelemetryHelper);

        /// <summary>
        /// Stays null while every hardware query returns nothing, so a later call tries again.
        /// </summary>
        private static string _uniqueMachineId;

        //Client key in registery
        internal static string _Ck;

        /// <summary>
        /// Built on first access by CommonDetaitls; afterwards only the logged-on user field is
        /// ever refreshed.
        /// </summary>
        private static TelemetryRequest _commonDetaitls;

        /// <summary>
        /// Once a key is cached it is returned directly, so after the first call the ck argument
        /// has no effect. On the first call, a non-empty ck that differs from the registry value is
        /// written to the registry and cached. For example, ck "abc" with registry "xyz" stores and
        /// returns "abc". A null ck returns "xyz", or the empty string when the registry has no
        /// value.
        /// </summary>
        internal static string GetCK(string ck)
        {
            string defValueStr = string.Empty;
            //check mem cache
            if(_Ck != null)
            {
                return _Ck;
            }

            string registeryCk = (string)RegistryHelper.GetValueByPath(RegistryHelper.OpenKey_Software_x86(), @"WeldeVel\Endpoint Security\TPCommon", "CK");

            //client request asks us to override CK
            if((!String.IsNullOrEmpty(ck)) && (ck != registeryCk))
            {
                _Ck = ck;
                RegistryHelper.SetValueByPath(RegistryHelper.OpenKey_Software_x86(), @"WeldeVel\Endpoint Security\TPCommon", "CK", _Ck);
                return _Ck;
            }
            _Ck = (registeryCk != null) ? registeryCk : defValueStr;
            return _Ck;
        }

        /// <summary>
        /// Template fields come first and the per-request fields are set on top. str_field5 carries
        /// the hardware-based id, while unique_client in the template carries the MAC-based one.
        /// </summary>
        public static TelemetryRequest BuildTelemetryRequest(TelemetryData data)
        {
            TelemetryRequest request = CommonDetaitls.Clone();
            request.ck = GetCK(data.ck);
            // Seconds since the Unix epoch in UTC, narrowed to int.
            request.int_field1 = (int)DateTimeExtensions.ToUnixTime(DateTime.UtcNow);
            request.type = Convert.ToInt32(data.type);
            request.str_field5 = GetUniqueMachineId(false); 
            request.int_field2 = data.intField2;
            request.int_field3 = data.intField3;
            request.int_field4 = data.intField4;
            request.int_field5 = data.intField5;
            request.int_field6 = data.intField6;
            request.int_field7 = data.intField7;
            request.int_field8 = data.intField8;
            request.int_field9 = data.intField9;
            request.int_field10 = data.intField10;
            request.str_field6 = data.strField6;
            request.str_field7 = data.strField7;
            request.str_field8 = data.strField8;
            request.str_field9 = data.strField9;
            request.str_field10 = data.strField10;
            request.meta_data1 = data.metaData1;
            request.meta_data2 = data.metaData2;
            return request;
        }


        /// <summary>
        /// The first access computes every shared field in one pass. Later accesses only re-read
        /// the user name while the stored value is still the not-found placeholder, raw or hashed,
        /// so a user who logs on after the first request is picked up.
        /// </summary>
        private static TelemetryRequest CommonDetaitls
        {
            get
            {
                if(_commonDetaitls == null)
                {
                    _commonDetaitls = new TelemetryRequest();
                    _commonDetaitls.organizational_identifier = DomainHelper.GetOrganizationDomain();
                    _commonDetaitls.unique_client = GetUniqueMachineId(true);
                    // The HMAC covers the organization identifier and the MAC-based client id
                    // joined by an underscore. Reading CommonDetaitls here re-enters the getter,
                    // which now finds the template non-null and returns the fields just set.
                    _commonDetaitls.hmac = CryptoHelper.CalculateHMACMD5("<HMAC_KEY>", CommonDetaitls.organizational_identifier + "_" + CommonDetaitls.unique_client);
                    // POC mode also puts the organization domain into list_of_files and reports
                    // client version 0.4 instead of 1.4.
                    _commonDetaitls.list_of_files = IsInPocMode()? DomainHelper.GetOrganizationDomain(): "";
                    _commonDetaitls.protocol_version = "2.0";
                    _commonDetaitls.client_version = IsInPocMode()? "0.4" : "1.4";
                    _commonDetaitls.str_field1 = GetEPVersion();
                    _commonDetaitls.str_field2 = GetMachineName();
                    _commonDetaitls.str_field3 = GetLogonUserName();
                    _commonDetaitls.str_field4 = ProcessHelper.GetVersion(System.Diagnostics.Process.GetCurrentProcess());
                }
                else if(_commonDetaitls.str_field3 == logonUserNameNotFoundStr || _commonDetaitls.str_field3 == StringHelper.StringToMD5(logonUserNameNotFoundStr)) //handle finding username after first TelemetryRequest
                {
                    _commonDetaitls.str_field3 = GetLogonUserName();
                }
                return _commonDetaitls;
            }
        }

        private static string GetEPVersion()
        {
            try
            {
                // A missing subkey makes OpenSubKey return null, so GetValue throws and the catch
                // returns the fixed marker. A key that exists but has no Version value returns
                // null instead.
                return (string)RegistryHelper.OpenKey_Software_x86().OpenSubKey(@"WeldeVel\Endpoint Security").GetValue("Version");
            }
            catch 
            {
                return "EPSInstallerNumberIsMissing";
            }
        }

        private static string GetMachineName()
        {
            if(ShouldDisclosePrivateInformation())
            {
                return Environment.MachineName;
            }
            return StringHelper.StringToMD5(Environment.MachineName);
        }

        /// <summary>
        /// return the logon username if exists. if not or we are a service, return static string
        /// </summary>
        private static string GetLogonUserName()
        {
            string loggedUser = EnvironmentHelper.GetLogonUserName();
            if (StringHelper.IsNullOrWhiteSpace(loggedUser))
            {
                // The placeholder goes through the same hashing as a real name, so when names are
                // hashed the getter compares against the hashed logonUserNameNotFoundStr too.
                loggedUser = logonUserNameNotFoundStr;
            }
            if(ShouldDisclosePrivateInformation())
            {
                return loggedUser;
            }

            return StringHelper.StringToMD5(loggedUser);
        }

        /// <summary>
        /// Passing true gives the MAC-based id, which is recomputed on every call. Passing false
        /// gives the MD5 of the first drive serial, CPU serial and BIOS UUID concatenated, which is
        /// cached after the first non-empty result.
        /// </summary>
        internal static string GetUniqueMachineId(bool legacyAlgorithm)
        {
            if(legacyAlgorithm)
            {
                string macAddress = GetTelemetryMacAddress();
                // An empty MAC result, whether from no adapters or from every address being
                // filtered out, becomes a fixed fallback string, so unique_client and the HMAC
                // input are not empty.
                return String.IsNullOrEmpty(macAddress) ? "unkown" : macAddress;
            }
            else
            {
                //return cache if available.
                if(_uniqueMachineId != null)
                {
                    return _uniqueMachineId;
                }

                StringBuilder strBuilder = new StringBuilder();
                //start building the unique_machine_id with the first logical drive serial number.
                string driveSerial = ComputerInfoHelper.GetFirstLogicalSerialNumber();
                strBuilder.Append(driveSerial);
                //get serial num from cpu and append to builder
                string cpuSerialNum = ComputerInfoHelper.GetFirstCpuSerial();
                strBuilder.Append(cpuSerialNum);
                //get uuid from the bios and append to builder
                string uuid = ComputerInfoHelper.GetFirstUniversalUniqueIdentifier();
                strBuilder.Append(uuid);
                // in case no bios details were found and there is nothing in the string builder 
                if(!String.IsNullOrEmpty(strBuilder.ToString()))
                {
                    // Hashing gives a fixed-length id whichever serials were found; a machine that
                    // reports only a BIOS UUID hashes just that UUID.
                    _uniqueMachineId = StringHelper.StringToMD5(strBuilder.ToString());
                    return _uniqueMachineId;
                }
                // This result is not cached, so each call queries the hardware again until some
                // serial is found.
                return "__@@_failed_to_get_machine_id";
            }
        }

        /// <summary>
        /// Only Ethernet and Gigabit Ethernet adapters are considered. PhysicalAddress.ToString
        /// yields uppercase hex digits with no separators, such as "001A2B3C4D5E", which is the
        /// form the prefix list matches against.
        /// </summary>
        private static string GetTelemetryMacAddress()
        {
            String  retMac = String.Empty;

            // 1. Get all interfaces's MAC addresses
            var allMacs = from x in NetworkInterface.GetAllNetworkInterfaces()
                          where (x.NetworkInterfaceType == NetworkInterfaceType.Ethernet || x.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet )
                          select x.GetPhysicalAddress().ToString();
            // Sorting ascending makes the choice independent of the order in which interfaces are
            // enumerated, so the same adapter is picked on each run.
            var noDupmacs = allMacs.OrderBy(x => x);

            if (noDupmacs.Count() == 0)
                return retMac;

            // 2. remove all unwelcome macs ( doesn't contain empty mac address )
            var macs = noDupmacs.Where(x =>
                       {
                           // An address is dropped when it starts with any listed prefix. For
                           // example, "000C29ABCDEF" is dropped because it begins with "000C29".
                           foreach(string bannedMac in bannedMacs)
                           {
                               if(x.StartsWith(bannedMac))
                                   return false;
                           }
                           return true;
                       });

            // 3. Use the first mac in the sorted list                  
            retMac = macs.Count() == 0 ? String.Empty : StringHelper.StringInsertString(macs.First(), "-", 5, 2);
            return retMac;
        }

        private static bool IsInPocMode()
        {
            object val = RegistryHelper.GetValueByPath(RegistryHelper.OpenKey_Software_x86(), @"WeldeVel\Endpoint Security\Telemetry", "POC");
            // Only a string value of exactly "1" enables POC mode; a missing value, a numeric
            // value or any other string leaves it off.
            return ((val as string)=="1");
        }

        /// <summary>
        /// Indicates whether private strings should be disclosed unmasked.
        /// </summary>
        /// <returns>True if deobfuscate, false otherwise.</returns>
        private static bool ShouldDisclosePrivateInformation()
        {
            // Always return true for R&D.
            if (DomainHelper.GetOrganizationDomain() == weldeVelDomainName)
            {
                return true;
            }

            // The domain match above is evaluated on every call and bypasses this cache; only the
            // environment variable and registry lookups are cached.
            if (_shouldDisclosePrivateInformation == null)
            {
                string envVar = Environment.GetEnvironmentVariable("FORCE_TELEMETRY_PID");
                string regVar = (string) RegistryHelper.GetValueByPath(RegistryHelper.OpenKey_Software_x86(), @"WeldeVelRW\Endpoint Security\Telemetry", "SuppressObfuscation");

                // Either source set to the string "1" enables disclosure; if both are absent or
                // hold other values, names are hashed.
                _shouldDisclosePrivateInformation = (envVar == "1" || regVar == "1");
            }

            return (bool) _shouldDisclosePrivateInformation;
        }
    }
}
