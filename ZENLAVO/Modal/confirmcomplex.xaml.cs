/*
 * Second confirmation that QuarantineFileListDialog shows after Confirm is accepted. Unlike
 * Confirm, it sends no telemetry and only reports the choice through DialogResult.
 */
using System.Globalization;
using System.Windows;

namespace ZENLAVO.Modal
{
    /// <summary>
    /// Interaction logic for ConfirmComplex.xaml
    /// </summary>
    public partial class ConfirmComplex : Window
    {
        public ConfirmComplex()
        {
            FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            InitializeComponent();

        }
        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            // Only a true result here lets QuarantineFileListDialog close with its own true
            // result.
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
