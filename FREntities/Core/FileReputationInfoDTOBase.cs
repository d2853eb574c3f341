using FR.Entities.DTOs;
using ReputationProvider.Entities.Core;
using System;
using System.Net;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ReputationProvider.Entities.Core.Enum;

namespace FR.Entities.Core
{
    /// <summary>
    /// Class FileReputationInfoDTOBase.
    /// </summary>
    [DataContract(Namespace = "")]
    [XmlInclude(typeof(FileReputationInfoDTO))]
    public abstract class FileReputationInfoDTOBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether [diagnostics].
        /// </summary>
        /// <value><c>true</c> if [diagnostics]; otherwise, <c>false</c>.</value>
        public Boolean IsDiagnostics = false;

        /// <summary>
        /// The _diagnostics
        /// </summary>
        List<FileReputationDiagnosticDTO> _Diagnostics;

        /// <summary>
        /// Gets or sets the resource.
        /// </summary>
        /// <value>The resource.</value>
        [DataMember(Order = 1)]
        public string Resource { get; set; }
        /// <summary>
        /// Gets or sets the response code.
        /// </summary>
        /// <value>The response code.</value>
        [DataMember]
        public ResponseCode ResponseCode { get; set; }

        /// <summary>
        /// Gets the diagnostics.
        /// </summary>
        /// <value>The diagnostics.</value>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public List<FileReputationDiagnosticDTO> Diagnostics
        {
            // When IsDiagnostics is false the getter returns null, so with EmitDefaultValue =
            // false the Diagnostics element is left out even if _Diagnostics holds entries. When
            // true, an empty list is created on first read.
            get { return (IsDiagnostics) ? _Diagnostics ?? (_Diagnostics = new List<FileReputationDiagnosticDTO>()) : null; }
            // The setter always stores the value, but readers still get null while IsDiagnostics
            // is false.
            set { _Diagnostics = value; }
        }

        /// <summary>
        /// Gets the response code.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <returns>ResponseCode.</returns>
        public ResponseCode GetResponseCode(IEnumerable<HttpStatusCode> status)
        {
            // Precedence is OK, then NoContent, then NotFound, then failure. For example,
            // {NotFound, NoContent} gives Being_Analyzed, and {500, OK} gives OK.
            bool foundOK = false, foundNoContent = false, foundNotFound = false;
            foreach (HttpStatusCode s in status)
            {
                if (s == HttpStatusCode.OK)
                {
                    // Once OK is seen the result is fixed, so the loop stops early.
                    foundOK = true; break;
                }
                else if (s == HttpStatusCode.NoContent)
                {
                    foundNoContent = true;
                }
                else if (s == HttpStatusCode.NotFound)
                {
                    foundNotFound = true;
                }
            }
            if (foundOK) return ResponseCode.OK;
            if (foundNoContent) return ResponseCode.Being_Analyzed;
            if (foundNotFound) return ResponseCode.Unknown;
            // Also the result for an empty sequence, or when only other codes such as 500 appear.
            return ResponseCode.ServiceFailure;
        }

        public FileReputationInfoDTOBase(){ }

        public FileReputationInfoDTOBase(string resource)
        {
            Resource = resource;
        }
    }

    /// <summary>
    /// Class Diagnostic.
    /// </summary>
    [DataContract(Name="Diagnostic", Namespace = "")]
    public class FileReputationDiagnosticDTO
    {
        /// <summary>
        /// Gets or sets the provider.
        /// </summary>
        /// <value>The provider.</value>
        [DataMember]
        public ReputationProviderType Provider { get; set; }
        /// <summary>
        /// Gets or sets the status description.
        /// </summary>
        /// <value>The status description.</value>
        [DataMember]
        public string StatusDescription { get; set; }
        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        /// <value>The status code.</value>
        [DataMember]
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileReputationDiagnosticDTO"/> class.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="statusDescription">The status description.</param>
        /// <param name="statusCode">The status code.</param>
        public FileReputationDiagnosticDTO(ReputationProviderType provider, string statusDescription, HttpStatusCode statusCode)
        {
            // Each entry records one provider's HTTP outcome. There is no parameterless
            // constructor; DataContractSerializer does not need one.
            Provider = provider;
            StatusDescription = statusDescription;
            StatusCode = statusCode;
        }
    }
}
