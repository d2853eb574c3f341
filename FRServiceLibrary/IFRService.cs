/*
 * WCF contract with the five operations that FRService exposes to clients;
 * GetFileReputationToString is left out of it and is reachable only by calling the class directly.
 */
using System.ServiceModel;
using FR.Entities.DTOs;

namespace FRService.Library
{
    #region Interfaces

    [ServiceContract]
    public interface IFRService
    {
        [OperationContract]
        FileReputationInfoDTO GetFileReputation(string hash);

        [OperationContract]
        CertificateResultDTO GetCerticateInfo(string filepath);

        [OperationContract]
        bool HasTrustedCertificate(string filepath);
          
        [OperationContract]
        string GetFileReputationRaw(string hash);

        [OperationContract]
        bool IsWhite(string hash);
    }

    #endregion
}
