/*
 * Maps each kind of product notification to an image and two localized text lines, and shows it as
 * a Windows toast. SendToast first checks that the licensed feature is on and that the OS is
 * Windows 8 or later. It then looks the message type up in a dictionary that is built lazily on
 * first use. Finally it passes the image name, bold text and second line to ToastSender.ShowToast.
 * The dictionary and its localized strings are built once and reused, so a later change to a
 * resource string is not seen by this process.
 */
using System;
using System.Collections.Generic;
using License;
using Windows.UI.Notifications;
using ZACSCommon;

namespace ZENLAVO
{

    public class ToastManager
    {
        /// <summary>
        /// Every value needs an entry in LoadToastMap. For a value without one, the lookup in
        /// SendToast throws; the exception is logged and no toast appears.
        /// </summary>
        public enum ToastMessageType
        {
            ZENLAVO_ENABLED,
            ZENLAVO_DISABLED_LIC_SERVER_ERR,
            ZENLAVO_DISABLED_ACT_KEY_EXP,
            ZENLAVO_DISABLED_ACT_KEY_INV,
            ZENLAVO_DISABLED_LIC_EXP,
            ZENLAVO_DISABLED_LIC_SEAT_ERR,
            ZENLAVO_REMINDER_FILE_REPAIR,
            ZENLAVO_RW_ATTACK,
            ZENLAVO_REPAIRING_FILES,
            ZENLAVO_FILES_REPAIRED,
            ZENLAVO_INSUFF_DISK_SPACE,
            ZENLAVO_ONGOING_TREATMENT,
            ZENLAVO_CFU_UPTODATE,
            ZENLAVO_ZUP_COLLECTING,
            ZENLAVO_ZUP_UPLOADED,
            ZENLAVO_ZUP_FAILED,
        }

        /// <summary>
        /// Stays null until the first SendToast call that passes both gates; the ToastMap property
        /// fills it.
        /// </summary>
        static private Dictionary<ToastMessageType, ToastMessageContent> _ToastMap = null;

        /// <summary>
        /// The lookup and the display both catch and log their own exceptions. A missing or broken
        /// message therefore ends in a log entry rather than an exception from this method.
        /// </summary>
        public static void SendToast(ToastMessageType type)
        {
            // The license check comes first, so while the feature is off the map is never even
            // built.
            if (!LicenseManager.Manager.IsFeatureEnabled(FeatureIdentifiers.VBCT))
            {
                Logger.Info("System Toast suppressed. Feature is not enabled.");
                return;
            }
				// Returns without logging on older Windows, where toast notifications do not
				// exist.
				if (!IsWindows8OrAbove())
					return;
            ToastMessageContent value = null;
            try
            {
                // The getter can throw here in two ways. A duplicate key while building the map
                // throws ArgumentException; _ToastMap then stays null, so the build is retried on
                // the next call. An unmapped type throws KeyNotFoundException.
                value = ToastMap[type];
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Caught exception trying to find toast message of type: {0}", type.ToString()), e);
                return;
            }
            // LoadToastMap creates a non-null content object for every entry, so this branch is
            // reached only if an entry is given a null value.
            if (null == value)
            {
                Logger.Error("Failed to find key: {0}", type);
                return;
            }
            // When secondLine is empty, ToastSender picks the ToastImageAndText03 template and
            // fills only the first text element. Otherwise it uses ToastImageAndText02 with both
            // lines.
            ToastSender.ShowToast(value.image, value.boldText, value.secondLine);
        }

        /// <summary>
        /// Data holder for one map entry; image is a file-name pattern, not a full path.
        /// </summary>
        private class ToastMessageContent
        {
            public string image;
            public string boldText;
            public string secondLine;
        }

        /// <summary>
        /// Header properties format the loaded string with BrandName as {0} and ProductName as {1}.
        /// Their resource text must not use a placeholder above {1}, or string.Format throws
        /// FormatException. Footer properties return the loaded string unchanged.
        /// </summary>
        private class Resources : Resourcestore
        {
            public string ToastAREnabled
            {
                get { return string.Format(LoadString("IDS_TOAST_HEADER_ENABLED"), BrandName, ProductName); }
            }

            public string ToastARDisabled
            {
                get { return string.Format(LoadString("IDS_TOAST_HEADER_DISABLED"), BrandName, ProductName); }
            }

            public string ToastLicenseNetworkError
            {
                get { return LoadString("IDS_TOAST_FOOTER_LIC_NET_ERR"); }
            }

            public string ToastLicenseKeyExpired
            {
                get { return LoadString("IDS_TOAST_FOOTER_ACT_KEY_EXP"); }
            }

            public string ToastLicenseKeyInvalid
            {
                get { return LoadString("IDS_TOAST_FOOTER_ACT_KEY_INV"); }
            }

            public string ToastLicenseExpired
            {
                get { return LoadString("IDS_TOAST_FOOTER_LIC_EXP"); }
            }

            public string ToastLicenseSeatCountError
            {
                get { return LoadString("IDS_TOAST_FOOTER_LIC_SEAT_ERR"); }
            }

            public string ToastHeaderRemind
            {
                get { return string.Format(LoadString("IDS_TOAST_HEADER_REMIND"), BrandName, ProductName); }
            }

            public string ToastHeaderRWAttack
            {
                get { return string.Format(LoadString("IDS_TOAST_HEADER_RW_ATTACK"), BrandName, ProductName); }
            }

            public string ToastHeaderRepairFiles
            {
                get { return string.Format(LoadString("IDS_TOAST_HEADER_REPAIR_FILES"), BrandName, ProductName); }
            }

            public string ToastHeaderFileRepaired
            {
                get { return string.Format(LoadString("IDS_TOAST_HEADER_FILES_REPAIRED"), BrandName, ProductName); }
            }

            public string ToastHeaderSpaceError
            {
                get { return string.Format(LoadString("IDS_TOAST_HEADER_SPACE_ERR"), BrandName, ProductName); }
            }

            public string ToastHeaderTitle
            {
                get { return string.Format(LoadString("IDS_TOAST_HEADER_TITLE"), BrandName, ProductName); }
            }

            public string ToastHeaderUpToDate
            {
                get { return string.Format(LoadString("IDS_CFU_TOAST_UPTODATE"), BrandName, ProductName); }
            }

            public string ToastFooterFileRepair
            {
                get { return LoadString("IDS_TOAST_FOOTER_FILE_REPAIR"); }
            }

            public string ToastFooterOngoingTreatment
            {
                get { return LoadString("IDS_TOAST_FOOTER_ONGOING_TREATMENT"); }
            }

            public string ToastZUPCollecting
            {
                get { return LoadString("IDS_ZUP_TOAST_COLLECTING"); }
            }

            public string ToastZUPSuccess
            {
                get { return LoadString("IDS_ZUP_TOAST_UPLOADED"); }
            }

            public string ToastZUPFailed
            {
                get { return LoadString("IDS_ZUP_TOAST_FAILED"); }
            }
        }

        /// <summary>
        /// ToastSender fills the {0} with its pixel size, 71. For example, TOAST_ENABLE becomes
        /// toast_enable-71.png, loaded from the toast_img folder under the application execution
        /// path.
        /// </summary>
        private static readonly string TOAST_ENABLE = "toast_enable-{0}.png";
        private static readonly string TOAST_DISABLE = "toast_disable-{0}.png";
        private static readonly string TOAST_NOTIFICATION = "toast_notification-{0}.png";
        private static readonly string TOAST_DETECTED = "toast_detected-{0}.png";
        /// <summary>
        /// The only animated asset, shared by the file-repair and data-collection messages.
        /// </summary>
        private static readonly string TOAST_REPAIRING = "toast_repairing-{0}.gif";
        private static readonly string TOAST_CHECK = "toast_check-{0}.png";
        private static readonly string TOAST_DISK = "toast_disk-{0}.png";

        private static Dictionary<ToastMessageType, ToastMessageContent> ToastMap
        {
            get
            {
                if (null == _ToastMap)
                {
                    _ToastMap = LoadToastMap();
                }

                return _ToastMap;
            }
        }

        /// <summary>
        /// Resolves every localized string once, when the map is built, and gives each of the 16
        /// message types exactly one entry. Entries whose secondLine is empty show only the bold
        /// line.
        /// </summary>
        private static Dictionary<ToastMessageType, ToastMessageContent> LoadToastMap()
        {
            Resources resource = new Resources();
            return new Dictionary<ToastMessageType, ToastMessageContent> {
                { ToastMessageType.ZENLAVO_ENABLED, new ToastMessageContent { image = TOAST_ENABLE, boldText = resource.ToastAREnabled, secondLine = "" } },
                { ToastMessageType.ZENLAVO_DISABLED_LIC_SERVER_ERR, new ToastMessageContent { image = TOAST_DISABLE, boldText = resource.ToastARDisabled, secondLine = resource.ToastLicenseNetworkError } },
                { ToastMessageType.ZENLAVO_DISABLED_ACT_KEY_EXP, new ToastMessageContent { image = TOAST_DISABLE, boldText = resource.ToastARDisabled, secondLine = resource.ToastLicenseKeyExpired } },
                { ToastMessageType.ZENLAVO_DISABLED_ACT_KEY_INV, new ToastMessageContent { image = TOAST_DISABLE, boldText = resource.ToastARDisabled, secondLine = resource.ToastLicenseKeyInvalid } },
                { ToastMessageType.ZENLAVO_DISABLED_LIC_EXP, new ToastMessageContent { image = TOAST_DISABLE, boldText = resource.ToastARDisabled, secondLine = resource.ToastLicenseExpired } },
                { ToastMessageType.ZENLAVO_DISABLED_LIC_SEAT_ERR, new ToastMessageContent { image = TOAST_DISABLE, boldText = resource.ToastARDisabled, secondLine = resource.ToastLicenseSeatCountError } },
                { ToastMessageType.ZENLAVO_REMINDER_FILE_REPAIR, new ToastMessageContent { image = TOAST_NOTIFICATION, boldText = resource.ToastHeaderRemind, secondLine = resource.ToastFooterFileRepair } },
                { ToastMessageType.ZENLAVO_RW_ATTACK, new ToastMessageContent { image = TOAST_DETECTED, boldText = resource.ToastHeaderRWAttack, secondLine = "" } },
                { ToastMessageType.ZENLAVO_REPAIRING_FILES, new ToastMessageContent { image = TOAST_REPAIRING, boldText = resource.ToastHeaderRepairFiles, secondLine = "" } },
                { ToastMessageType.ZENLAVO_FILES_REPAIRED, new ToastMessageContent { image = TOAST_CHECK, boldText = resource.ToastHeaderFileRepaired, secondLine = "" } },
                { ToastMessageType.ZENLAVO_INSUFF_DISK_SPACE, new ToastMessageContent { image = TOAST_DISK, boldText = resource.ToastHeaderSpaceError, secondLine = "" } },
                { ToastMessageType.ZENLAVO_ONGOING_TREATMENT, new ToastMessageContent { image = TOAST_DETECTED, boldText = resource.ToastHeaderTitle, secondLine = resource.ToastFooterOngoingTreatment } },
                { ToastMessageType.ZENLAVO_CFU_UPTODATE, new ToastMessageContent { image = TOAST_CHECK, boldText = resource.ToastHeaderUpToDate, secondLine = ""} },
                { ToastMessageType.ZENLAVO_ZUP_COLLECTING, new ToastMessageContent { image = TOAST_REPAIRING, boldText = resource.ToastZUPCollecting, secondLine = ""} },
                { ToastMessageType.ZENLAVO_ZUP_UPLOADED, new ToastMessageContent { image = TOAST_CHECK, boldText = resource.ToastZUPSuccess, secondLine = ""} },
                { ToastMessageType.ZENLAVO_ZUP_FAILED, new ToastMessageContent { image = TOAST_DISABLE, boldText = resource.ToastZUPFailed, secondLine = ""} },
            };
        }

     //return true if it is windows 8 and above
        static private bool IsWindows8OrAbove()
        {

            // Windows 8 reports version 6.2. So 6.1 (Windows 7) gives false, while 6.2, 6.3 and
            // 10.0 give true; a non-NT platform always gives false.
            OperatingSystem OSInfo = Environment.OSVersion;

            return (OSInfo.Platform == PlatformID.Win32NT
                && ((OSInfo.Version.Major > 6)
                    || ((OSInfo.Version.Major == 6) && OSInfo.Version.Minor >= 2)));
        }
    }
}
