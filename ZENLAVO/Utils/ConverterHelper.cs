/*
 * Holds shared objects for the value converters, each created on first access and then reused.
 * Also turns a license feature name into a Visibility, so converters share one lookup and one way
 * of handling failures.
 */
using ZENLAVO.Backup;
using ZACSCommon;
using System;
using System.Windows;
using ZENLAVO.Properties;
using License;
using System.ComponentModel;

namespace ZENLAVO.Utils
{
    class ConverterHelper
    {
        private static Resources _ConverterResources;
        public static Resources ConverterResources
        {
            get
            {
                // The instance is built on the first read and then reused by every converter that
                // reads string resources.
                if (_ConverterResources == null)
                {
                    _ConverterResources = new Resources();
                }
                return _ConverterResources;
            }
        }

        private static ProductData _ProductData;
        public static ProductData ProductData
        {
            get
            {
                if (_ProductData == null)
                {
                    _ProductData = new ProductData();
                }
                return _ProductData;
            }
        }



        // helper function so we don't have to duplicate try catch enum stuff, used in main window converters
        public static Visibility FeatureVisibilityCheck(string featureName)
        {
            try
            {
                FeatureIdentifiers featureId;
                // The name must match a FeatureIdentifiers member, e.g. "TRIAL_NAG"; an unmatched
                // name skips the lookup and falls through to Collapsed.
                if (Enum.TryParse(featureName, out featureId))
                {
                    return License.LicenseManager.Manager.GetFeature(featureId).Visibility;  
                }
            }
            catch (Exception ex)
            {
                // When running in design mode, visually show the menu to ease of development
                if (DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject()))
                {
                    // In the XAML designer a failed lookup shows the element and is not logged; at
                    // runtime it is logged, and the element is Collapsed.
                    return Visibility.Visible;
                }

                Logger.Error("Converter has an error in runtime.", ex);
            }
            // Collapsed is the result for unknown names and for runtime failures, so an unresolved
            // feature hides its element.
            return Visibility.Collapsed;
        }


    }
}
