using System;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;
using ZACSCommon;

namespace ZENLAVO
{
    /// <summary>
    /// Displays a Windows 8.1 style Toast Notification on the machine UI!
    /// </summary>
    class ToastSender
    {
        /// <summary>
        /// Cached on the first toast that has an empty ExeDir and reused for later image paths.
        /// </summary>
        static private string ExeDir = null;
        /// <summary>
        /// Holds the last toast shown so that it can be hidden before the next one appears. Only
        /// one toast from this class is visible at a time.
        /// </summary>
        static private ToastNotification Toast = null;
        /// <summary>
        /// Created when the type is initialised, using App.APP_ID. Toasts are tied to that
        /// application id.
        /// </summary>
        static private ToastNotifier Notifier = ToastNotificationManager.CreateToastNotifier(App.APP_ID);
        /// <summary>
        /// C# has no octal literals, so 071 is decimal 71.
        /// </summary>
        private static readonly uint TOAST_SIZE_SMALL_100 = 071; // 71px images

        public static void ShowToast(string imageName, string boldedText, string secondLine)
        {
            try
            {
                // The previous toast is hidden first so that a new status replaces the old one
                // instead of stacking.
                if (null != Toast && null != Notifier)
                {
                    Logger.Info("Hiding previous toast.");
                    Notifier.Hide(Toast);
                    Toast = null;
                }
                Logger.Info("Showing toast. img: {0}. bold: {1}. sec: {2}", imageName, boldedText, secondLine);
                // This string controls the content (visually speaking) of the toast

                ToastTemplateType type = ToastTemplateType.ToastImageAndText02;
                   
                // ToastImageAndText02 has a bold line plus a wrapped second line.
                // ToastImageAndText03 is used when there is only one line of text.
                if (string.IsNullOrEmpty(secondLine))
                {
                    type = ToastTemplateType.ToastImageAndText03;
                }
 
                XmlDocument toastXml = ToastNotificationManager.GetTemplateContent(type);

                // We get the list of all the toast strings
                XmlNodeList toastTextElements = toastXml.GetElementsByTagName("text");
                
                // Adding some params (just text)
                if (!string.IsNullOrEmpty(boldedText))
                {
                   ((XmlElement)toastTextElements[0]).AppendChild(toastXml.CreateTextNode(boldedText));
                }
                // Only the two-text template is used when secondLine is non-empty, so text element
                // [1] exists here.
                if (!string.IsNullOrEmpty(secondLine))
                {
                   ((XmlElement)toastTextElements[1]).AppendChild(toastXml.CreateTextNode(secondLine));
                }

                // We have to use a URI to alert where is the image. I have looked all around and haven't been able to determine
                // if there is an existing API in .NET for converting a relative path (in our case to the exe for the services)
                // to a fully qualified URI, so we piece it together manually. It is basically:
                //
                // file:///[PATH_TO_EXE]/[ASSET]
                //
                // NOTE: This requires the file system to have the images. The build process will need to place the
                // images resources (Multiple sizes) in the set directory against the installation

                if (string.IsNullOrEmpty(ExeDir))
                {
                    // The image URI below needs an absolute directory.
                    ExeDir = EnvironmentSettings.Common.ApplicationExcecutionPath;
                }

                if (!string.IsNullOrEmpty(imageName))
                {
                    // For example, "toast_check-{0}.png" becomes "toast_check-71.png".
                    String imgNameFinal = String.Format(imageName, GetToastPixelSize());
                    String imageSource = String.Format("file:///{0}\\toast_img\\{1}", ExeDir, imgNameFinal);

                    // we set the icon
                    XmlElement toastImage = (XmlElement)toastXml.GetElementsByTagName("image")[0];                
                    // Every template used here has one image element whose src attribute is
                    // replaced.
                    toastImage.Attributes.GetNamedItem("src").NodeValue = imageSource;
                }

                // We instance the new toast with the XML
                Toast = new ToastNotification(toastXml);
                // we append a callback for the event "ToastActivated" for every time user engages with the toast, even closes it
                // we append a callback for the event "ToastDismissed" for every time user/machine closes it by any means, for example close button is clicked or timeout reached
                // we append a callback for the event "ToastFailed" for every time it fails to create or somethign bad happens, in this case all the checks are logged
                Toast.Activated += Toast_Activated;
                Toast.Dismissed += Toast_Dismissed;
                Toast.Failed += Toast_Failed;

                // And eventually, we show the toast by passing the notifer
                Notifier.Show(Toast);

            }
            catch (Exception gen)
            {
                // Any failure, including a missing notifier, is logged and swallowed so that a
                // toast problem never reaches the caller.
                Logger.Error("Caught exception in toasts", gen);
            }

        }


        private static void Toast_Activated(ToastNotification sender, object args)
        {
            Logger.Info("Toast Activated");
        }

        private static void Toast_Dismissed(ToastNotification sender, ToastDismissedEventArgs args)
        {
            Logger.Info("Toast dismissed: {0}", args.Reason.ToString());
        }


        private static void Toast_Failed(ToastNotification sender, ToastFailedEventArgs args)
        {
            // Failures after Show are reported only through this event, not through the catch
            // above.
            Logger.Error("Toast Failed: {0}", args.ErrorCode.ToString());
        }

        /// <summary>
        /// Always returns the 71px size. The image file names depend on this value.
        /// </summary>
        private static uint GetToastPixelSize()
        {

            return TOAST_SIZE_SMALL_100;

        }

    }
}
