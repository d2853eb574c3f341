/*
 * Lists quarantined files and lets the user restore them only after two confirmations in a row.
 * The owner reads the outcome from DialogResult: true only after both Confirm and ConfirmComplex
 * are accepted, and false when the user closes through OK.
 */
using System.Globalization;
using System.Windows;

namespace ZENLAVO.FileLists
{
    /// <summary>
    /// Interaction logic for QuarantineFileListDialog.xaml
    /// </summary>
    public partial class QuarantineFileListDialog : Window
    {
        public QuarantineFileListDialog()
        {
            FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            InitializeComponent();
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // False tells the owner to restore nothing.
            DialogResult = false;
            Close();
        }

        private void Start_Restore_Click(object sender, RoutedEventArgs e)
        {
            // Declining either confirmation leaves this list open, so the user can try again or
            // leave through OK.
            Modal.Confirm ll = new Modal.Confirm() { Owner = this };
            ll.ShowDialog();
            if (ll.DialogResult == true)
            {
                Modal.ConfirmComplex nn = new Modal.ConfirmComplex() { Owner = this };
                nn.ShowDialog();
                if (nn.DialogResult == true)
                {
                    this.DialogResult = true;
                    Close();
                }
            }
        }
    }
}
