/*
 * A Newtonsoft JObject that carries a provider's raw JSON payload together with typed metadata:
 * provider, HTTP status, status text and a retry flag. Constructors take an existing JObject for
 * the payload and set whichever metadata they receive. The class uses opt-in serialization, so
 * only members marked JsonProperty reach the JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using ReputationProvider.Entities.Core.Enum;
using System;
using System.Net;

namespace ReputationProvider.Entities.Core
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JRepObject : JObject
    {
        #region Properties

        [JsonProperty("providerName")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ReputationProviderType ProviderName { get; set; }

        [JsonProperty("statusCode")]
        [JsonConverter(typeof(StringEnumConverter))]
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Has no JsonProperty, so under opt-in serialization it never appears in serialized
        /// output.
        /// </summary>
        public bool Retry { get; set; }

        [JsonProperty("statusText")]
        public string StatusText { get; set; }

        #endregion

        #region Public methods

        public JRepObject()
        {
        }
        public JRepObject(JObject obj, ReputationProviderType providerName, HttpStatusCode statusCode, string statusText, bool retry) : base(obj)
        {
            ProviderName = providerName;
            StatusCode = statusCode;
            StatusText = statusText;
            Retry = retry;
        }

        public JRepObject(JObject obj, ReputationProviderType providerType) : base(obj)
        {
            ProviderName = providerType;
        }

        public JRepObject(ReputationProviderType providerType)
        {
            ProviderName = providerType;
        }

        /// <summary>
        /// Parses the payload text and this object's opt-in serialization, then merges the second
        /// into the first, so non-null typed properties replace payload keys of the same name.
        /// </summary>
        public String ToString(Formatting formatting = Formatting.None)
        {
            var toObj = JObject.Parse(base.ToString());
            var fromObj = JObject.Parse(JsonConvert.SerializeObject(this));
            toObj.Merge(fromObj);
            return toObj.ToString(formatting);
        }


        #endregion
    }    
}
