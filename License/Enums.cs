namespace License
{
    /// <summary>
    /// What a licence may switch on: the gates the application reads, and the device-repair
    /// features of the brands' feature tables.
    /// </summary>
    public enum FeatureIdentifiers
    {
        FID_AntiRansomware,
        AutomaticResponse,
        ANALYTICAL_TELEMETRY,
        ARTelemetry,
        HEART_BEAT,
        GOOGLE_ANALYTICS,
        ESET,
        ICM_CONFIG,
        OFFLINE,
        VBCT,
        TRIAL_NAG,
        TrialToast,
        About,
        DebugMode,
        UiSilent,
        SystemOfRecordUploadFile,
        ManualDownloadMethodRegular,
        ManualDownloadMethodUsb,
        DisplayPrinterMenuButton,
        PrinterInstallationConnectionMethodUsb,
        UploadMethodCaseNumber,
        UploadTransactionIdentification,
        UploadPayloadClientSideLogUpload,
        VideoMethodNormal,
        VideoMethodWebRTC,
        PrintCertificateAndLabel,
        PrintCertificateOnly,
        PrintLabelOnly,
        PrintWorkOrderLabel,
        SettingsMenuButton,
        ImeiEdit,
        FunctionalTestSearch,
        FunctionalTestSearchByHardware,
        FunctionalTestSearchByDeviceType,
        FunctionalTestControlMethodButton,
        FunctionalTestControlMethodButtonAsync,
        FunctionalTestControlMethodDialog,
        FunctionalTestControlMethodButtonHybrid,
        BatteryMeasurementSection,
        BatteryMeasurementControlMethodButton,
        BatteryMeasurementControlMethodDialog,
    }

    /// <summary>
    /// Valid is a subscribed (activated and licensed) client.
    /// </summary>
    public enum LicenseStates
    {
        eLS_Unknown,
        eLS_TrialValid,
        eLS_TrialExpired,
        eLS_Subscribed,
        eLS_Expired,
        Valid = eLS_Subscribed,
    }

    /// <summary>
    /// The licence server's answers; a status text of the server is parsed by name.
    /// </summary>
    public enum CUMULUS_RETURN_CODE
    {
        OK = 0,
        NO_ERROR = OK,
        SUCCESS = OK,
        ERROR_DEFAULT = 1,
        ERROR_EXCEPTION = 2,
        ERROR_NO_USER = 3,
        ERROR_NO_DEVICE = 4,
        ERROR_NETWORK_ACCESS = 5,
        ERROR_VALIDATION_FAILED = 6,
        ERROR_INVALID_PARAMETERS = 7,
        ERROR_INTERNAL = 8,
        ERROR_NOT_AUTHORIZED = 9,
        ERROR_MAX_OTP_REACHED = 10,
        ERROR_INVALID_OTP = 11,
        ERROR_UPDATE_FAILED = 12,
        ERROR_DEVICE = 13,
        ERROR_SEAT_COUNT = 14,
        STATUS_AUTH_FAILED = 15,
        STATUS_DEV_AUTH_ERR = 16
    }
}
