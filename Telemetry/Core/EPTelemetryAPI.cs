/*
 * Sends telemetry records to a web endpoint as XML and turns the outcome into a TelemetryResult.
 * PostTelemetry serializes a TelemetryRequest through its ToString, which first shortens oversized
 * fields, and hands the XML to PostTelemetryString. PostTelemetryString posts the XML with
 * WebClient to the address from RequestUri and passes the reply to HandleResponse, which reads the
 * status element. Network errors, a rejecting reply and other failures map to distinct results, so
 * a caller can decide whether to keep the message for a later attempt. TelemetryRequest and
 * TelemetryResponse are the data contracts for the outgoing and incoming XML.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using EPNetUtils.Core;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;

namespace Telemetry.Core
{
    public class EPTelemetryAPI
    {
        /// <summary>
        /// Posts an already serialized request and reports send or reply errors as results rather
        /// than exceptions. A WebException gives NetIoFailure. A reply that cannot be read, or
        /// whose status is not SUCCESS, gives ServerReject. Any other exception gives OtherFailure.
        /// </summary>
        public static TelemetryResult PostTelemetryString(string xml)
        {
            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/xml;charset=utf-8";
            client.Headers[HttpRequestHeader.UserAgent] = "SandblastAgent";
            client.Proxy = ProxyHelper.GetDefaultUserProxy();
            try
            {
				// UploadString sends the body with POST and blocks until the reply body has been
				// read, so the whole round trip runs on the caller's thread.
				var response = client.UploadString(RequestUri, xml);
                if (HandleResponse(response, xml))
                    return TelemetryResult.Success;
                else
                {
                    return TelemetryResult.ServerReject;
                }
            }
            catch (WebException webException)
            {
                logger.Error(source, webException);
                return TelemetryResult.NetIoFailure;
            }
            catch (Exception ex)
            {
                // The request XML is logged only in this branch, so a failure outside the network
                // can be matched to the message that caused it.
                logger.Error(source, xml, ex);
                return TelemetryResult.OtherFailure;
            }
        }

        /// <summary>
        /// Turns a request into XML and posts it. PostTelemetryString handles its own errors, so
        /// these catches mainly see failures from req.ToString(). A SerializationException maps to
        /// SerializationFailure and any other exception maps to OtherFailure.
        /// </summary>
        public static TelemetryResult PostTelemetry(TelemetryRequest req)
        {
            try
            {

                // ToString truncates the long fields of req in place before serializing, so req
                // keeps the shortened values after this call.
                String xml = req.ToString();

                return PostTelemetryString(xml);
            }
            catch (SerializationException ex)
            {
                logger.Error(source, ex);
                return TelemetryResult.SerializationFailure;
            }
            catch (Exception ex)
            {
                logger.Error(source, ex);
                return TelemetryResult.OtherFailure;
            }

        }

        /// <summary>
        /// Read anew on every post, so a change to the registry value takes effect on the next send
        /// without a restart.
        /// </summary>
        private static string RequestUri
        {
            get
            {
                // The as cast yields null when the value is missing or is not a string, and that
                // null falls through to the default address below.
                string uri = RegistryHelper.GetValueByPath(RegistryHelper.OpenKey_Software_x86(false), @"WeldeVelRW\Endpoint Security\Telemetry", "URL") as string;

                // A null, empty or whitespace-only value selects the built-in default endpoint.
                if (StringHelper.IsNullOrWhiteSpace(uri))
                {
                    return "https://events.telemetry.example/gwstats/services/antimalware/1_0_0/log";
                }

                return uri;
            }
        }

        /// <summary>
        /// Returns true only when the reply deserializes into TelemetryResponse and its status
        /// equals SUCCESS. Each outcome is logged together with the request XML, so a given send
        /// can be traced.
        /// </summary>
        private static bool HandleResponse(string responseXml, string requestXml)
        {
            TelemetryResponse response = null;
            try
            {
                response = responseXml.DataContractDeserializeObject<TelemetryResponse>();
            }
            catch (Exception ex)
            {
                // A reply that is not the expected response element ends here as false, which the
                // caller reports as ServerReject.
                logger.ErrorFormat(source, "Failed to read the telemetry response. request '{0}' ; response: '{1}' ; Exeption: {2}",
                    requestXml, responseXml, ex);
                return false;
            }

            // String == is an ordinal, case-sensitive comparison, so a status of "success" or a
            // missing status counts as a failure.
            if (response.status == "SUCCESS")
            {
                logger.InfoFormat(source, "Successed to send telemetry. request '{0}'", requestXml);
                return true;
            }
            logger.ErrorFormat(source, "Failed to send telemetry. status '{0}' description '{1}' request '{2}'",
                response.status, response.description, requestXml);
            return false;
        }

        internal static readonly ILog logger = CallbackLogManager.Instance;
        internal static readonly Type source = typeof(EPTelemetryAPI);
    }

    /// <summary>
    /// The root element is "request" with an empty namespace. String members marked
    /// EmitDefaultValue = false are left out of the XML when null, while the int members are always
    /// written, zeros included.
    /// </summary>
    [DataContract(Name = "request", Namespace = "")]
    public class TelemetryRequest : ICloneable
    {
        /// <summary>
        /// Length caps, in characters, applied by ToString. The 4000 cap covers meta_data1,
        /// meta_data2 and str_field4 to str_field10. The 2000 cap covers str_field1 to str_field3.
        /// The 250 cap covers organizational_identifier and list_of_files. Fields outside these
        /// groups, such as hmac or ck, are never shortened.
        /// </summary>
        private int maxFieldLengthLimit = 4000;

        private int medFieldLengthLimit = 2000;

        private int minFieldLengthLimit = 250;

        [DataMember(EmitDefaultValue = false)]
        public string organizational_identifier { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string unique_client { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string hmac { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string protocol_version { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string client_version { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string ck { get; set; }

        [DataMember]
        public int type { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string list_of_files { get; set; }

        [DataMember]
        public int int_field1 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string str_field1 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string str_field2 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string str_field3 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string str_field4 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string str_field5 { get; set; }

        [DataMember]
        public int int_field2 { get; set; }

        [DataMember]
        public int int_field3 { get; set; }

        [DataMember]
        public int int_field4 { get; set; }

        [DataMember]
        public int int_field5 { get; set; }

        [DataMember]
        public int int_field6 { get; set; }

        [DataMember]
        public int int_field7 { get; set; }

        [DataMember]
        public int int_field8 { get; set; }

        [DataMember]
        public int int_field9 { get; set; }

        [DataMember]
        public int int_field10 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string str_field6 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string str_field7 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string str_field8 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string str_field9 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string str_field10 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string meta_data1 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string meta_data2 { get; set; }

        /// <summary>
        /// Cuts each capped field to its first N characters, then serializes this instance to XML.
        /// For example, a 5000-character meta_data1 is replaced by its first 4000 characters, and a
        /// 300-character list_of_files by its first 250. Values at or under their cap are left as
        /// they are. Because the properties themselves are reassigned, the instance stays shortened
        /// after the call.
        /// </summary>
        public override string ToString()
        {
            if (meta_data1.ToSafeString().Length > maxFieldLengthLimit)
                meta_data1 = meta_data1.Substring(0, maxFieldLengthLimit);

            if (meta_data2.ToSafeString().Length > maxFieldLengthLimit)
                meta_data2 = meta_data2.Substring(0, maxFieldLengthLimit);

            if (str_field1.ToSafeString().Length > medFieldLengthLimit)
                str_field1 = str_field1.Substring(0, medFieldLengthLimit);

            if (str_field2.ToSafeString().Length > medFieldLengthLimit)
                str_field2 = str_field2.Substring(0, medFieldLengthLimit);

            if (str_field3.ToSafeString().Length > medFieldLengthLimit)
                str_field3 = str_field3.Substring(0, medFieldLengthLimit);

            if (str_field4.ToSafeString().Length > maxFieldLengthLimit)
                str_field4 = str_field4.Substring(0, maxFieldLengthLimit);

            if (str_field5.ToSafeString().Length > maxFieldLengthLimit)
                str_field5 = str_field5.Substring(0, maxFieldLengthLimit);

            if (str_field6.ToSafeString().Length > maxFieldLengthLimit)
                str_field6 = str_field6.Substring(0, maxFieldLengthLimit);

            if (str_field7.ToSafeString().Length > maxFieldLengthLimit)
                str_field7 = str_field7.Substring(0, maxFieldLengthLimit);

            if (str_field8.ToSafeString().Length > maxFieldLengthLimit)
                str_field8 = str_field8.Substring(0, maxFieldLengthLimit);

            if (str_field9.ToSafeString().Length > maxFieldLengthLimit)
                str_field9 = str_field9.Substring(0, maxFieldLengthLimit);

            if (str_field10.ToSafeString().Length > maxFieldLengthLimit)
                str_field10 = str_field10.Substring(0, maxFieldLengthLimit);

            if (organizational_identifier.ToSafeString().Length > minFieldLengthLimit)
                organizational_identifier = organizational_identifier.Substring(0, minFieldLengthLimit);

            if (list_of_files.ToSafeString().Length > minFieldLengthLimit)
                list_of_files = list_of_files.Substring(0, minFieldLengthLimit);

            return XMLHelper.DataContractSerialize(this, false);
        }

        #region ICloneable implementation

        /// <summary>
        /// MemberwiseClone copies each property's value. Strings are immutable and ToString
        /// reassigns rather than edits them, so truncating a clone's fields leaves the original
        /// untouched.
        /// </summary>
        public TelemetryRequest Clone()
        {
            return (TelemetryRequest)MemberwiseClone();
        }

        /// <summary>
        /// The explicit ICloneable member returns the same typed copy as an object.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion ICloneable implementation
    }

    /// <summary>
    /// Reads the server reply. The element names "status" and "description" in the empty namespace
    /// must match the reply, and a member missing from the reply stays null.
    /// </summary>
    [DataContract(Name = "response", Namespace = "")]
    class TelemetryResponse
    {
        [DataMember(Name = "description")]
        public string description { get; set; }

        [DataMember(Name = "status")]
        public string status { get; set; }
    }
}
