using System.Globalization;
using System.Windows;
using ZENLAVO.Resources;

namespace ZENLAVO
{
    /// <summary>
    /// The product's version, the engine's, the licence and the last log upload; whether a
    /// newer version is available.
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                var settings = DataContext as IStateSettings;
                if (settings != null)
                    AvailableVersion.Text = settings.NewVersionAvailable ? LocRes.IDS_ABOUT_AVAILABLE_VERSION_STALE : LocRes.IDS_ABOUT_AVAILABLE_VERSION_CURRENT;
            };
        }
    }
}
