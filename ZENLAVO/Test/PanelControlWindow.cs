/*
 * Code-behind for a control window that steps the bound application state forward or back. It also
 * lists the Color resources of the application's first merged dictionary as editable entries,
 * which are built when the panel loads.
 */
namespace ZENLAVO.Test
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Markup;
    using ZACSCommon;

    /// <summary>
    /// Panelcontrolwindow
    /// </summary>
    public partial class PanelControlWindow : Window
    {
        public PanelControlWindow() => this.InitializeComponent();

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            IStateSettings settings = (IStateSettings)this.DataContext;
            // States wrap within 0 to 19: from 19, 20 % 20 gives 0. The DataContext must implement
            // IStateSettings, or the cast throws.
            int nextState = ((int)settings.ApplicationState + 1) % 20;
            settings.ApplicationState = (smApplicationState)nextState;
        }

        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            IStateSettings settings = (IStateSettings)this.DataContext;
            int previousState = (int)settings.ApplicationState - 1;
            // Stepping back from 0 wraps to 19.
            if (previousState < 0)
            {
                previousState = 19;
            }

            settings.ApplicationState = (smApplicationState)previousState;
        }

        /// <summary>
        /// Get the properties for the resource dictionary
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DependencyPropertyInfo> GetDependencyProperties()
        {
            // Only the first merged dictionary is read, and ElementAt throws if the application
            // has none.
            ResourceDictionary closestDictionary = Application.Current.Resources.MergedDictionaries.ElementAt<ResourceDictionary>(0);
            List<DependencyPropertyInfo> properties = new List<DependencyPropertyInfo>();
            foreach (object keyObject in closestDictionary.Keys)
            {
                try
                {
                    // Only string keys whose value is exactly a Color are listed. Brushes and
                    // other resources are skipped.
                    if (keyObject.GetType() == typeof(string) && closestDictionary.Contains(keyObject) && closestDictionary[keyObject].GetType() == typeof(System.Windows.Media.Color))
                    {
                        properties.Add(new DependencyPropertyInfo((string)keyObject, (System.Windows.Media.Color)closestDictionary[keyObject], closestDictionary));
                    }
                }
                catch (XamlParseException e)
                {
                    // A key whose lookup fails this way is logged and left out, and the loop goes
                    // on with the remaining keys.
                    Logger.Error("Unable to resource named {0} because {1}", keyObject, e.Message);
                }
            }

            return properties.AsEnumerable();
        }

        private void OnLoadPanel(object sender, RoutedEventArgs e) =>
            this.DependancyLister.ItemsSource = this.GetDependencyProperties();
    }
}
