/*
 * Explanation window opened modally from RepairedFileListDialog. OK closes it with DialogResult
 * true, which that caller does not check.
 */
using System.Globalization;
using System.Windows;

namespace ZENLAVO.Modal
{
    /// <summary>
    /// Interaction logic for ExplainRepair.xaml
    /// </summary>
    public partial class ExplainRepair : Window
    {
        public ExplainRepair()
        {
            // Right-to-left UI cultures mirror the whole window, just as in the other dialogs.
            FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            InitializeComponent();
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }
    }
}
