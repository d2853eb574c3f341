/*
 * Shows repaired files and lets the user start recovery or open an explanation. Recovery closes
 * with DialogResult true for the owner to act on. The explanation opens as a modal ExplainRepair
 * owned by this window, and the list stays open afterwards.
 */
using System.Globalization;
using System.Windows;

namespace ZENLAVO.FileLists
{
    /// <summary>
    /// Interaction logic for RepairedFileListDialog.xaml
    /// </summary>
    public partial class RepairedFileListDialog : Window
    {
        public RepairedFileListDialog()
        {
            FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            InitializeComponent();


        }
        private void Start_Recovery_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void Explain_Click(object sender, RoutedEventArgs e)
        {
            // Owner = this keeps the explanation tied to this dialog, and its DialogResult is not
            // checked.
            Modal.ExplainRepair ll = new Modal.ExplainRepair() { Owner = this };
            ll.ShowDialog();
            ll.Close();
        }



    }
}
