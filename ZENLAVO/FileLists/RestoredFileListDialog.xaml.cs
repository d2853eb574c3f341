/*
 * Shows restored files in a window that mirrors its layout for right-to-left UI cultures, and its
 * OK button closes it.
 */
using System.Globalization;
using System.Windows;

namespace ZENLAVO.FileLists
{
    /// <summary>
    /// Interaction logic for RestoredFileListDialog.xaml
    /// </summary>
    public partial class RestoredFileListDialog : Window
    {
        public RestoredFileListDialog()
        {
            FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            InitializeComponent();
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Closing through OK returns true from ShowDialog, while closing by other means, such
            // as the title bar, returns false.
            this.DialogResult = true;
            Close();
        }

        private void Explain_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
