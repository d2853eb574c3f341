/*
 * Answers file reputation and code-signing questions over WCF, delegating the reputation lookups
 * to FileReputation and the signature checks to CertificateHelper and the certificate repository.
 * The static constructor runs once before any member is used: it registers an assembly directory
 * and, when no debugger is attached, hooks a process-wide handler for unhandled exceptions.
 * IsWhite, HasTrustedCertificate and GetFileReputationToString build on GetFileReputation and
 * GetCerticateInfo rather than querying on their own. Failures are logged and sent as telemetry
 * through the shared _source tag instead of being thrown to the caller, except in
 * GetFileReputationRaw.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using EPNetUtils.Helper;
using EPNetUtils.Helper.FailureHandling;
using FR.DAL.DTOs;
using FR.Entities.DTOs;
using FR.Entities.Enum;
using FR.Entities.Telemetry;
using ReputationProvider.Entities.Core;
using ReputationProvider.Entities.TC.Enum;
using FR.WAL;
using Telemetry;

namespace FRService.Library
{
    /// <summary>
    /// An extension of <see cref="IFRService"/> with additional (non-WCF) functionalities
    /// </summary>
    public class FRService : IFRService
    {
        #region Constants

        public const string InstallDirRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\ExampleVendor\Endpoint Security\Reputation";
        /// <summary>
        /// Registry value name that the static constructor reads under the TPCommon key, not under
        /// InstallDirRegistryPath.
        /// </summary>
        public const string InstallDirRegistryName = "InstallDir";

        #endregion

        #region Members

        /// <summary>
        /// Passed to every log and telemetry call so entries can be traced to this class.
        /// </summary>
        private static readonly Type _source = typeof (FRService);

        #endregion

        #region Construction

        static FRService()
        {
            // Runs before any lookup, so that assemblies in the directory stored under the
            // TPCommon key can be resolved when the reputation and certificate code loads.
            AssemblyResolverHelper.AddDirectoryFromSoftwareRegistry(Constants.TPCommonInstallDirRegistryPath, InstallDirRegistryName);

            // Set the exception handler
            if (!Debugger.IsAttached)
            {
                // Left unhooked under a debugger so that the debugger, not the handler, sees the
                // exception first.
                AppDomain.CurrentDomain.UnhandledException += OnCurrentDomain_UnhandledException;                
            }
        }
      
        private static void OnCurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // General catch for exceptions that were not handled properly elsewhere
            UnhandledExceptionHelper.HandleUnhandledException(e, Constants.DataDirectory, Constants.ApplicationName);
            LogExceptionTelemetryExtension.ErrorUnhandled(Log.CallbackLogManager.Instance, _source, $"Unhandled exception occurred in {Constants.ApplicationName}", e, TelemetryTypes.FRServ_UnhandledException);
        }

        #endregion

        #region Methods

        public FileReputationInfoDTO GetFileReputation(string hash)
        {
            // Stays null if the lookup itself throws, and that null is what callers such as
            // IsWhite and GetFileReputationToString then test for.
            FileReputationInfoDTO reputationInfo = null;
            try
            {
                Log.CallbackLogManager.Instance.InfoFormat(_source, "GetFileReputation(hash='{0}')", hash);
                // NOT_FOUND is only logged at debug level, while FAIL is also reported as
                // telemetry; in both cases the DTO is still returned to the caller.
                reputationInfo = FileReputation.GetFileReputation(hash);
                // Not found
                if (reputationInfo.ResponseCode == ResponseCode.NOT_FOUND)
                {
                    Log.CallbackLogManager.Instance.DebugFormat(_source, "GetFileReputation(hash='{0}') - Unable to find hash in file scan providers", hash);
                }
                else if (reputationInfo.ResponseCode == ResponseCode.FAIL)
                {
                    var ex = $"GetFileReputation(hash='{hash}') - A fatal error occured while trying to find hash in file scan providers";
                    LogAndSendTelemetry("GetFileReputation Exception", new Exception(ex), TelemetryTypes.FRServ_GeneralError);
                }
                Log.CallbackLogManager.Instance.InfoFormat(_source, "GetFileReputation(hash='{0}') - ReputationInfo={1}", hash, reputationInfo.ToString());
            }
            catch (Exception exception)
            {
                // Attaches the hash to the exception so the logged telemetry identifies which
                // lookup failed.
                exception.Data["hash"] = hash;
                LogAndSendTelemetry("GetFileReputation Exception", exception, TelemetryTypes.FRServ_GeneralError);
            }

            return reputationInfo;
        }

        /// <summary>
        /// Determines whether the file classification of the specified file hash is white.
        /// </summary>
        /// <param name="hash">The file hash.</param>
        /// <returns><c>true</c> if the file classification of the specified file hash is white; otherwise, <c>false</c>.</returns>
        public bool IsWhite(string hash)
        {
            var result = false;

            Log.CallbackLogManager.Instance.InfoFormat(_source, "IsWhite(hash='{0}')", hash);

            // Reuses GetFileReputation, so a failed or thrown lookup arrives here as null or a
            // non-SUCCESS code and yields false.
            var reputationInfo = GetFileReputation(hash);
            if (reputationInfo != null && reputationInfo.ResponseCode == ResponseCode.SUCCESS)
            {
                // CLEAN needs at least MEDIUM confidence: CLEAN with HIGH gives true, while CLEAN
                // with LOW, or any other classification, gives false.
                if (reputationInfo.Classification == FileClassification.CLEAN &&
                    (reputationInfo.Confidence == Confidence.HIGH || reputationInfo.Confidence == Confidence.MEDIUM))
                {
                    result = true;
                }
            }
            else
            {
                result = false; 
            }

            Log.CallbackLogManager.Instance.InfoFormat(_source, "IsWhite(hash='{0}') - result={1}", hash, result);

            return result;
        }

        /// <summary>
        /// Provides the raw response of any of the providers we use
        /// </summary>
        /// <param name="hash">the file to check the response for</param>
        /// <returns>string representing the raw response</returns>
        public string GetFileReputationRaw(string hash)
        {
            // Passes straight through with no logging or catch, so an exception from the provider
            // reaches the caller.
            return FileReputation.GetFileReputationRaw(hash);
        }

        public CertificateResultDTO GetCerticateInfo(string file)
        {
            // The helper is disposed when the method returns, including on the early return for a
            // missing file.
            using (var wowObject = new WowHelper(file))
            {
                // Created before the try block so that an exception still returns a DTO holding
                // whatever flags and fields were set before the failure.
                var certificateInfo = new CertificateResultDTO(file);
                try
                {
                    // The chain counts as valid if these three flags are its only problems, so an
                    // expired certificate or an unreachable revocation server does not by itself
                    // lead to SelfSigned.
                    const X509ChainStatusFlags flagsToIgnore = X509ChainStatusFlags.NotTimeValid | X509ChainStatusFlags.RevocationStatusUnknown | X509ChainStatusFlags.OfflineRevocation;

                    Log.CallbackLogManager.Instance.DebugFormat(_source, "GetCerticateInfo | file='{0}'", certificateInfo.FilePath);

                    if (!File.Exists(file))
                    {
                        // A missing file returns at once with only FileNotFoundOnDisk, skipping
                        // the trust flag and the final debug log.
                        certificateInfo = new CertificateResultDTO(file);
                        certificateInfo.AddProcessFlag(CertificateProcessFlags.FileNotFoundOnDisk);
                        return certificateInfo;
                    }

                    var certificate = CertificateHelper.GetCertificate(file);

                    // This file is signed by a certificate
                    if (certificate != null)
                    {
                        var subjectCommonName = certificate.GetNameInfo(X509NameType.SimpleName, false);
                        certificateInfo.SubjectCommonName = subjectCommonName;
                        certificateInfo.ChainStatusFlags = CertificateHelper.BuildChain(certificate);
                        // Any chain problem outside flagsToIgnore classifies the file as
                        // SelfSigned, and the database is not consulted.
                        if (!CertificateHelper.ValidateByIgnoringFlags(certificateInfo.ChainStatusFlags.Value, flagsToIgnore))
                        {
                            certificateInfo.Category = CertificateCategory.SelfSigned;
                        }
                        else
                        {
                            certificateInfo.AddProcessFlag(CertificateProcessFlags.ChainVerifiedByCertificate);
                            // Both the subject name and the thumbprint are passed, so the database
                            // match can reach VerifiedByThumbprint.
                            var processFlagsDbCategoryTulpe = GetCertificateDBInfo(file, subjectCommonName, certificate.GetCertHashString());
                            certificateInfo.AddProcessFlag(processFlagsDbCategoryTulpe.Item1);
                            certificateInfo.Category = processFlagsDbCategoryTulpe.Item2;
                        }
                    }
                    // This file might be signed but the signing certificate was not stored
                    else
                    {
                        // check if file is signed by some signer
                        var fileSigner = CertificateHelper.GetFileSigner(file);
                        if (!fileSigner.IsNullOrWhiteSpace())
                        {
                            certificateInfo.AddProcessFlag(CertificateProcessFlags.ChainVerifiedByCertificate);
                            certificateInfo.SubjectCommonName = fileSigner;
                            // No certificate object exists on this path, so the thumbprint is null
                            // and the lookup can match only by signer name.
                            var processFlagsDbCategoryTulpe = GetCertificateDBInfo(file, fileSigner, null);
                            certificateInfo.AddProcessFlag(processFlagsDbCategoryTulpe.Item1);
                            certificateInfo.Category = processFlagsDbCategoryTulpe.Item2;
                        }
                        else
                        {
                            Log.CallbackLogManager.Instance.DebugFormat(_source, "GetCerticateInfo | file='{0}' | The file is not signed",  file);
                            // Merges FileNotCertified into any flags already set instead of
                            // replacing them.
                            certificateInfo.ProcessFlags = certificateInfo.ProcessFlags.HasValue
                                ? certificateInfo.ProcessFlags | CertificateProcessFlags.FileNotCertified
                                : CertificateProcessFlags.FileNotCertified;
                        }
                    }

                    // Evaluated after the category and flags are set, so IsTrusted reflects the
                    // outcome of whichever path above was taken.
                    if (certificateInfo.IsTrusted)
                    {
                        certificateInfo.AddProcessFlag(CertificateProcessFlags.IsCertificateTrusted);
                    }
                }
                catch (Exception e)
                {
                    e.Data["filepath"] = file;
                    LogAndSendTelemetry("GetCerticateInfo Exception", e, TelemetryTypes.FRServ_GeneralError);
                }

                Log.CallbackLogManager.Instance.DebugFormat(_source, "GetCerticateInfo | file='{0}' | CerticateInfo='{1}'", file, certificateInfo.ToString());
                return certificateInfo;
            }
        }

        private static void LogAndSendTelemetry(string message, Exception ex, Enum telemetryType)
        {
            LogExceptionTelemetryExtension.Error(Log.CallbackLogManager.Instance, _source, message, ex, telemetryType);
        }

        private static Tuple<CertificateProcessFlags, CertificateCategory> GetCertificateDBInfo(string file, string subjectCommonName, string thumbprint)
        {
            // Looks up candidate certificates by subject name first; the thumbprint only narrows
            // that result.
            var dbCertificates = CertificateDTORepository.GetByName(subjectCommonName);
            if (!dbCertificates.SafeAny())
            {
                Log.CallbackLogManager.Instance.DebugFormat(_source, "GetCerticateInfo | file='{0}' | Unable to find the certificate in the database ", file);
                // No record with this name gives Unknown, together with the
                // CertificateNamesDoNotMatch flag.
                return new Tuple<CertificateProcessFlags, CertificateCategory>(CertificateProcessFlags.CertificateNamesDoNotMatch, CertificateCategory.Unknown);
            }

            // Case-insensitive comparison, so "AB12" and "ab12" match; with a null thumbprint,
            // only records whose stored thumbprint is also null compare equal.
            var dbCertificateWithMatchingThumbprint = dbCertificates.Where(i => String.Compare(i.fld_Thumbprint, thumbprint, true) == 0);

            if (dbCertificateWithMatchingThumbprint.SafeAny())
            {
                Log.CallbackLogManager.Instance.DebugFormat(_source, "GetCerticateInfo | file='{0}' | Found {1} certificate(s) where {2}",
                                        file, dbCertificates.Count(), CertificateProcessFlags.CertificateExistInDBVerifiedByThumbprint.GetEnumDescription());
                // A thumbprint match sets both the thumbprint and the name flags, and takes the
                // category of the first matching record.
                return new Tuple<CertificateProcessFlags, CertificateCategory>(CertificateProcessFlags.CertificateExistInDBVerifiedByThumbprint | CertificateProcessFlags.CertificateExistInDBVerifiedByName, dbCertificateWithMatchingThumbprint.FirstOrDefault().fld_CertificateCategoryId);

            }

            Log.CallbackLogManager.Instance.DebugFormat(_source, "GetCerticateInfo | file='{0}' | Found {1} certificate(s) where {2}", 
                                        file, dbCertificates.Count(), CertificateProcessFlags.CertificateExistInDBVerifiedByName.GetEnumDescription());
            // A name match alone takes the category of the first record returned for that name.
            return new Tuple<CertificateProcessFlags, CertificateCategory>(CertificateProcessFlags.CertificateExistInDBVerifiedByName, dbCertificates.FirstOrDefault().fld_CertificateCategoryId);
        }

        /// <summary>
        /// Runs the full GetCerticateInfo, including logging and telemetry, and keeps only its
        /// trust result.
        /// </summary>
        public bool HasTrustedCertificate(string filepath)
        {
            var certificateInfo = this.GetCerticateInfo(filepath);
            return certificateInfo.IsTrusted;
        }

        public string GetFileReputationToString(string hash)
        {
            string result = null;
            // Null from GetFileReputation, which happens when the lookup throws, yields a null
            // string instead of an exception.
            var reputation = GetFileReputation(hash);
            if(reputation != null)
                result = reputation.ToString(false);
            return result;
        }

        #endregion
    }
}
