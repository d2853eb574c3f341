/*
 * First confirmation before quarantined items are restored. Restore sends a telemetry event and
 * closes with DialogResult true, while NO closes with false.
 */
using System.Globalization;
using System.Windows;

namespace ZENLAVO.Modal
{
    /// <summary>
    /// Interaction logic for Confirm.xaml
    /// </summary>
    public partial class Confirm : Window
    {
        public Confirm()
        {
            FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            InitializeComponent();
        }
        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            // The event is sent as soon as this step is accepted, even if the caller then asks for
            // ConfirmComplex and the user declines it.
            App.TelemSrc.Submit(TelemSubType.Quarantined_Restored, null);
            this.DialogResult = true;
            Close();
        }
        private void NO_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }
    }
}
