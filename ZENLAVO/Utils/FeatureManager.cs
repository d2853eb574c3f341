/*
 * Builds fixed feature lists for three product variants and a default. Each entry pairs a feature
 * identifier with a WPF Visibility and a boolean flag. Each call returns a new FeatureList, so
 * changes to one returned list do not reach another. SetLicenseManager in EnvironmentSettings
 * hands the ZA, Telco or BI list to a CumulusLicenseManager according to brand and bundle flags.
 * In every entry Visible goes with true and Hidden with false, except SystemOfRecordUploadFile,
 * which is Hidden with true in all four lists.
 */
using License;
using System.Windows;

namespace ZENLAVO.Utils
{
  /// <summary>
  /// All members are static builders that keep no state between calls.
  /// </summary>
  public class FeatureManager
  {
    /// <summary>
    /// ZA list, used as the fallback when no brand or bundle branch matches. It has the most
    /// visible entries of the three lists SetLicenseManager uses, 15 of 26. Visible entries include
    /// regular manual download, transaction identification, client-side log upload, normal video,
    /// label and work-order printing, IMEI edit, search by device type, and three functional-test
    /// control methods.
    /// </summary>
    public static FeatureList GenerateFeatureListZA()
    {
      FeatureList cdFeatures = new FeatureList();
      // Hidden yet true, the one pairing where visibility and flag disagree; the same pairing
      // recurs in every list.
      cdFeatures.Add(new Feature(FeatureIdentifiers.SystemOfRecordUploadFile, Visibility.Hidden, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.ManualDownloadMethodRegular, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.ManualDownloadMethodUsb, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.DisplayPrinterMenuButton, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrinterInstallationConnectionMethodUsb, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.UploadMethodCaseNumber, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.UploadTransactionIdentification, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.UploadPayloadClientSideLogUpload, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.VideoMethodNormal, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.VideoMethodWebRTC, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrintCertificateAndLabel, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrintCertificateOnly, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrintLabelOnly, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrintWorkOrderLabel, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.SettingsMenuButton, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.ImeiEdit, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestSearch, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestSearchByHardware, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestSearchByDeviceType, Visibility.Visible, true));
      // Button, ButtonAsync and Dialog are all visible here, whereas Telco shows only the hybrid
      // method and BI pairs Button with hybrid.
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestControlMethodButton, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestControlMethodButtonAsync, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestControlMethodDialog, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestControlMethodButtonHybrid, Visibility.Hidden, false));
      // The battery section is visible while neither battery control method is shown.
      cdFeatures.Add(new Feature(FeatureIdentifiers.BatteryMeasurementSection, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.BatteryMeasurementControlMethodButton, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.BatteryMeasurementControlMethodDialog, Visibility.Hidden, false));
      return cdFeatures;
    }

    /// <summary>
    /// Telco list, chosen when no brand matches and the product is flagged IsBundleForTelco but not
    /// IsBundle. Only 7 of 26 entries are visible: printer menu, case-number upload, normal video,
    /// label-only printing, hybrid functional-test control, the battery section and its dialog
    /// method. Manual download, transaction identification, log upload, IMEI edit and all
    /// functional-test search entries are hidden.
    /// </summary>
    public static FeatureList GenerateFeatureListTelco()
    {
      FeatureList cdFeatures = new FeatureList();
      cdFeatures.Add(new Feature(FeatureIdentifiers.SystemOfRecordUploadFile, Visibility.Hidden, true));
      // Unlike ZA, regular manual download is hidden here, so both manual download methods are
      // off.
      cdFeatures.Add(new Feature(FeatureIdentifiers.ManualDownloadMethodRegular, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.ManualDownloadMethodUsb, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.DisplayPrinterMenuButton, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrinterInstallationConnectionMethodUsb, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.UploadMethodCaseNumber, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.UploadTransactionIdentification, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.UploadPayloadClientSideLogUpload, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.VideoMethodNormal, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.VideoMethodWebRTC, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrintCertificateAndLabel, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrintCertificateOnly, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrintLabelOnly, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrintWorkOrderLabel, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.SettingsMenuButton, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.ImeiEdit, Visibility.Hidden, false));
      // Every functional-test search entry is hidden, and of the control methods only the hybrid
      // one below is shown.
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestSearch, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestSearchByHardware, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestSearchByDeviceType, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestControlMethodButton, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestControlMethodButtonAsync, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestControlMethodDialog, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestControlMethodButtonHybrid, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.BatteryMeasurementSection, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.BatteryMeasurementControlMethodButton, Visibility.Hidden, false));
      // This is the only list that makes a battery control method visible.
      cdFeatures.Add(new Feature(FeatureIdentifiers.BatteryMeasurementControlMethodDialog, Visibility.Visible, true));
      return cdFeatures;
    }

    /// <summary>
    /// BI list, selected when the brand or override is exactly BI, before any bundle check. 10 of
    /// 26 entries are visible. It is the only list that shows PrintCertificateAndLabel. It hides
    /// both video methods, the plain FunctionalTestSearch entry, and the async and dialog control
    /// methods, keeping Button and hybrid.
    /// </summary>
    public static FeatureList GenerateFeatureListBI()
    {
      FeatureList cdFeatures = new FeatureList();
      cdFeatures.Add(new Feature(FeatureIdentifiers.SystemOfRecordUploadFile, Visibility.Hidden, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.ManualDownloadMethodRegular, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.ManualDownloadMethodUsb, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.DisplayPrinterMenuButton, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrinterInstallationConnectionMethodUsb, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.UploadMethodCaseNumber, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.UploadTransactionIdentification, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.UploadPayloadClientSideLogUpload, Visibility.Hidden, false));
      // With WebRTC also hidden on the next line, no video method is visible in this list.
      cdFeatures.Add(new Feature(FeatureIdentifiers.VideoMethodNormal, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.VideoMethodWebRTC, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrintCertificateAndLabel, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrintCertificateOnly, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrintLabelOnly, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrintWorkOrderLabel, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.SettingsMenuButton, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.ImeiEdit, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestSearch, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestSearchByHardware, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestSearchByDeviceType, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestControlMethodButton, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestControlMethodButtonAsync, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestControlMethodDialog, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestControlMethodButtonHybrid, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.BatteryMeasurementSection, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.BatteryMeasurementControlMethodButton, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.BatteryMeasurementControlMethodDialog, Visibility.Hidden, false));
      return cdFeatures;
    }

    /// <summary>
    /// Default list whose visible set matches ZA except that VideoMethodNormal and
    /// FunctionalTestControlMethodButtonAsync are hidden. Its entries also come in a different
    /// order.
    /// </summary>
    public static FeatureList GenerateFeatureListDefault()
    {
      FeatureList cdFeatures = new FeatureList();
      cdFeatures.Add(new Feature(FeatureIdentifiers.SystemOfRecordUploadFile, Visibility.Hidden, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.ManualDownloadMethodRegular, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.ManualDownloadMethodUsb, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.DisplayPrinterMenuButton, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestSearchByDeviceType, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrinterInstallationConnectionMethodUsb, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.UploadMethodCaseNumber, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.UploadTransactionIdentification, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.UploadPayloadClientSideLogUpload, Visibility.Visible, true));
      // Hidden here, though ZA and Telco show it.
      cdFeatures.Add(new Feature(FeatureIdentifiers.VideoMethodNormal, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestSearchByHardware, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.VideoMethodWebRTC, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrintCertificateAndLabel, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrintCertificateOnly, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrintLabelOnly, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.PrintWorkOrderLabel, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.SettingsMenuButton, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.ImeiEdit, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestSearch, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestSearchByHardware, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestSearchByDeviceType, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestControlMethodButton, Visibility.Visible, true));
      // Hidden here while ZA shows it; Button and Dialog remain the visible control methods.
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestControlMethodButtonAsync, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestControlMethodDialog, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.FunctionalTestControlMethodButtonHybrid, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.BatteryMeasurementSection, Visibility.Visible, true));
      cdFeatures.Add(new Feature(FeatureIdentifiers.BatteryMeasurementControlMethodButton, Visibility.Hidden, false));
      cdFeatures.Add(new Feature(FeatureIdentifiers.BatteryMeasurementControlMethodDialog, Visibility.Hidden, false));
      return cdFeatures;
    }
  }
}
