/*
 * Defines the application-wide state shared across the program: device and brand identity, the
 * current smApplicationState and update state, activation and license details, version numbers,
 * and the current incident with its file lists and counts. It also holds timestamps and counters
 * for trial popups, ZUP runs and heartbeats. Identity, license and version values are read-only
 * here, while state, incident and file-list values can be set.
 */
using ZENLAVO.SBA;
using License;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using ZENLAVO.FileLists;

namespace ZENLAVO
{
    /// <summary>
    /// This interface extends INotifyPropertyChanged, so implementations can raise PropertyChanged
    /// when a settable value such as ApplicationState changes.
    /// </summary>
    public interface IStateSettings : INotifyPropertyChanged
    {
        ARController ARController { get; set; }

        string DeviceGUID { get; }
        string BrandID { get; }
        bool IsBundle { get; }
        bool IsBundleForTelco { get; }
        string ProductName { get; }
        string BrandName { get; }

        /// <summary>
        /// Takes the smApplicationState values declared alongside this interface.
        /// </summary>
        smApplicationState ApplicationState { get; set; }
        bool AreBladesEnabled { get; set; }

        CUMULUS_RETURN_CODE ActivateStatus { get; set; }
        IncidentStatus CurrentIncident { get; set; }
        int TrialDaysLeft { get; }
        string ActivationKey { get; set; }
        string ActivationUserEmail { get; set; }
        string LicenseKey { get; }
        string LicenseUserId { get; }
        string LicenseEmail { get; }
        string LicenseDevice { get; }
        bool IsClientActivated { get; }

        smUpdateState UpdateState { get; set; }
        bool DoNotForceCulture { get; set; }

        bool ShutdownPermitted { get; }
        string Pixel { get; }
        string CGID { get; }
        string MID { get; }

        bool NewVersionAvailable { get; set; }

        string LastUpdateReason { get; set; }
        Version LastLoadedVersion { get; set; }
        System.Version EngineVersion { get; }
        System.Version CposfwVersionStr { get; }
        System.Version CurrentVersion { get; }

        RestoredFile[] RepairedFiles { get; set; }
        QuarantinedFile[] RestoredFiles { get; set; }
        List<FileData> AffectedFiles { get; set; }
        List<FileData> QuarantinedFiles { get; set; }
        List<FileData> IncidentFiles { get; set; }
        int RepairedFileCount { get; }
        int RestoredFileCount { get; }
        int AffectedFileCount { get; }
        int QuarantinedFileCount { get; }
        DateTime? LastTrialPopupDateTime { get; set; }
        DateTime? LastZupDate { get; set; }
        string LastZupReason { get; set; }
        int HeartBeatAttempts { get; set; }
    }
}
